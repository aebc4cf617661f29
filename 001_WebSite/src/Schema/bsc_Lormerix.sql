-- The Lormerix customer's database: its users, jobs, job contacts and settings (tblSetting 1: the password of mailed PDFs).
CREATE TABLE tblUser (BSUserId int PRIMARY KEY, Name nvarchar(100));
CREATE TABLE tblJobs (Id int IDENTITY(1,1) PRIMARY KEY, UserId int REFERENCES tblUser(BSUserId), QuoteNo nvarchar(50), SiteAddress nvarchar(200), Email nvarchar(200), CustomerName nvarchar(100), Description nvarchar(max), Price decimal(18,2), VatRate decimal(5,2));
CREATE TABLE tblJobContact (Id int IDENTITY(1,1) PRIMARY KEY, JobId int NOT NULL REFERENCES tblJobs(Id), Email nvarchar(200));
CREATE TABLE tblSetting (Id int PRIMARY KEY, value nvarchar(200));
