/*
 * eGroup adds or removes the row linking a user to a group in the tblUserGroup table of whichever
 * database the connection string names. ModuleDataLayer reads one ctUser by ID, or null, through a
 * base-database context opened on the given connection string.
 */
using BSDAL.common;
using System.Linq;

namespace BSDAL.entities
{
    public class eGroup
    {
        public int ID { get; set; }
        public string Name { get; set; }

        public void UserAddGroup(string conString, int userID, int groupID)
        {
            DB.Execute(conString, "INSERT INTO tblUserGroup (UserID, GroupID) VALUES (@p0, @p1)", userID, groupID);
        }

        public void UserRemoveGroup(string conString, int userID, int groupID)
        {
            DB.Execute(conString, "DELETE FROM tblUserGroup WHERE UserID = @p0 AND GroupID = @p1", userID, groupID);
        }
    }

    public class ModuleDataLayer
    {
        public ctUser GetUserByID(string conString, int userID)
        {
            using (var db = new bs_BaseEntities(conString))
            {
                return db.ctUsers.FirstOrDefault(u => u.ID == userID);
            }
        }
    }
}
