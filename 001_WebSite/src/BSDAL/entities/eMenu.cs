/*
 * Loads a user's menu from tblMenu. MenuSQL computes each item's access level for the user bound
 * to @p0, and each caller appends its own WHERE and ORDER BY. eMenuTree.GetMOBList returns
 * top-level items at any level, including 0. eMenu.GetMOBSubmenuItems returns one parent's
 * children and drops those with level 0. SubMenuItems is not filled here.
 */
using BSDAL.common;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace BSDAL.entities
{
    public class eMenu
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public int? ModuleID { get; set; }
        public int AccessLevel { get; set; }

        // a menu item's access level is the user's level on its module, or the highest of its sub items'
        internal const string MenuSQL = "SELECT m.ID, m.Name, m.ModuleID, m.IsTopMenu, ISNULL((SELECT MAX(a.AccessLevel) FROM tblModuleAccess a JOIN tblMenu c ON c.ModuleID = a.ModuleID WHERE a.UserID = @p0 AND (c.ID = m.ID OR c.ParentID = m.ID)), 0) AS AccessLevel FROM tblMenu m ";

        public List<eMenu> GetMOBSubmenuItems(string conString, int userID, int parentID)
        {
            // @p0 must be the user and @p1 the parent, in that order. Example: child 7 has module
            // 3, where the user has level 2, and a child of 7 has module 5, where the user has
            // level 3. MAX gives 3, so item 7 is kept with level 3. With no access rows, ISNULL
            // gives 0 and the item is filtered out. Only items one level down are counted.
            return DB.Query(conString, MenuSQL + "WHERE m.ParentID = @p1 ORDER BY m.MenuOrder", userID, parentID).Rows.Cast<DataRow>()
                .Select(r => new eMenu { ID = DB.Get<int>(r, "ID"), Name = DB.Get<string>(r, "Name"), ModuleID = DB.Get<int?>(r, "ModuleID"), AccessLevel = DB.Get<int>(r, "AccessLevel") })
                .Where(m => m.AccessLevel > 0).ToList();
        }
    }

    public class eMenuTree
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public int? ModuleID { get; set; }
        public bool IsTopMenu { get; set; }
        public int AccessLevel { get; set; }
        public List<eMenu> SubMenuItems { get; set; }

        public List<eMenuTree> GetMOBList(string conString, int userID)
        {
            // Only @p0 is bound, because this WHERE adds no parameter. Top-level items are not
            // filtered by access level, so callers must check AccessLevel themselves.
            return DB.Query(conString, eMenu.MenuSQL + "WHERE m.ParentID IS NULL ORDER BY m.MenuOrder", userID).Rows.Cast<DataRow>()
                .Select(r => new eMenuTree { ID = DB.Get<int>(r, "ID"), Name = DB.Get<string>(r, "Name"), ModuleID = DB.Get<int?>(r, "ModuleID"), IsTopMenu = DB.Get<bool>(r, "IsTopMenu"), AccessLevel = DB.Get<int>(r, "AccessLevel") })
                .ToList();
        }
    }
}
