/*
 * Maps three tables of the base database to Entity Framework 6 entity classes: customers with
 * their database name and root folder, users with sign-in details and a customer-admin flag, and
 * each user's signature record at one customer. The static constructor turns off database
 * initialization, so the context works against the schema as it already exists.
 * tblBSUser.GetByUserIDCustomerID opens its own context through the configured connection string
 * for every call.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Linq;

namespace BSDAL
{
    /// <summary>
    /// The base database (bs_Base): customers, users and per-customer user records.
    /// </summary>
    public class bs_BaseEntities : DbContext
    {
        static bs_BaseEntities()
        {
            // A null initializer stops Entity Framework from creating or checking the database, so
            // every mapped table and column must already exist.
            Database.SetInitializer<bs_BaseEntities>(null);
        }

        /// <summary>
        /// The "name=" form makes Entity Framework take the connection string of that name from the
        /// configuration file rather than treating the text as a connection string.
        /// </summary>
        public bs_BaseEntities() : base("name=bs_BaseEntities") { }

        public bs_BaseEntities(string nameOrConnectionString) : base(nameOrConnectionString) { }

        public DbSet<tblBSCustomer> tblBSCustomers { get; set; }
        public DbSet<ctUser> ctUsers { get; set; }
        public DbSet<tblBSUser> tblBSUsers { get; set; }
    }

    [Table("tblBSCustomers")]
    public class tblBSCustomer
    {
        public int ID { get; set; }
        public string DBName { get; set; }
        public string RootDirectoryPath { get; set; }
    }

    [Table("ctUser")]
    public class ctUser
    {
        public int ID { get; set; }
        public int BSID { get; set; }
        /// <summary>
        /// Nullable, so a user can have no customer. Sign-in turns a missing value into 0.
        /// </summary>
        public int? CustomerID { get; set; }
        public string Email { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Phone { get; set; }
        public bool IsCustomerAdmin { get; set; }
    }

    /// <summary>
    /// A user's record at one customer: the signature.
    /// </summary>
    [Table("tblBSUser")]
    public class tblBSUser
    {
        public int ID { get; set; }
        public int UserID { get; set; }
        public int CustomerID { get; set; }
        public byte[] Signature { get; set; }
        public string SignatureTyped { get; set; }

        public tblBSUser GetByUserIDCustomerID(int userID, int customerID)
        {
            using (var db = new bs_BaseEntities())
            {
                // Gives null when no row matches the pair. The instance it is called on plays no
                // part in the lookup.
                return db.tblBSUsers.FirstOrDefault(u => u.UserID == userID && u.CustomerID == customerID);
            }
        }
    }
}
