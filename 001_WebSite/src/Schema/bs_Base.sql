-- bs_Base: customers, users, per-customer user records and groups.
CREATE TABLE tblBSCustomers (ID int IDENTITY(1,1) PRIMARY KEY, Name nvarchar(100), DBName nvarchar(100) NOT NULL, RootDirectoryPath nvarchar(500));
CREATE TABLE ctUser (ID int IDENTITY(1,1) PRIMARY KEY, BSID int NOT NULL DEFAULT 0, CustomerID int REFERENCES tblBSCustomers(ID), Email nvarchar(200) NOT NULL, UserName nvarchar(100), Password nvarchar(100), Phone nvarchar(50), IsCustomerAdmin bit NOT NULL DEFAULT 0);
CREATE TABLE tblBSUser (ID int IDENTITY(1,1) PRIMARY KEY, UserID int NOT NULL, CustomerID int NOT NULL, Signature varbinary(max), SignatureTyped nvarchar(500));
CREATE TABLE tblGroup (ID int IDENTITY(1,1) PRIMARY KEY, CustomerID int, Name nvarchar(100) NOT NULL);
CREATE TABLE tblUserGroup (UserID int NOT NULL, GroupID int NOT NULL REFERENCES tblGroup(ID), PRIMARY KEY (UserID, GroupID));
