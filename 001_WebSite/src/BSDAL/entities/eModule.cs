/*
 * Holds one module's settings row, the signed-in user's access level on it, and the connection
 * string of the customer database it came from. Load maps a DataRow through DB.Get, so a missing
 * or null column becomes null, 0 or false rather than raising an error. ConString is set by the
 * caller so that later queries for this module go back to the same database.
 */
using BSDAL.common;
using System.Data;

namespace BSDAL.entities
{
    public class eModule
    {
        public int ID { get; set; }
        public int BSModuleID { get; set; }
        public string Module { get; set; }
        public string Description { get; set; }
        public string ModuleTable { get; set; }
        public int GridRowNum { get; set; }
        public string DefaultSortColumn { get; set; }
        public string DefaultSortOrder { get; set; }
        public int? TemplateID { get; set; }
        public string RouteName { get; set; }
        public string ScriptCodeDetail { get; set; }
        /// <summary>The user's access level: 0 none, 1 read, 2 add, 3 edit.</summary>
        public int AccessLevel { get; set; }
        /// <summary>The customer's database the module was loaded from.</summary>
        public string ConString { get; set; }

        /// <summary>
        /// Example: a row with no AccessLevel column loads with AccessLevel 0, which the property's
        /// own comment reads as no access. A null TemplateID cell stays null, and a null GridRowNum
        /// cell becomes 0.
        /// </summary>
        public static eModule Load(DataRow r, string conString)
        {
            return new eModule
            {
                ID = DB.Get<int>(r, "ID"), BSModuleID = DB.Get<int>(r, "BSModuleID"), Module = DB.Get<string>(r, "Module"),
                Description = DB.Get<string>(r, "Description"), ModuleTable = DB.Get<string>(r, "ModuleTable"), GridRowNum = DB.Get<int>(r, "GridRowNum"),
                DefaultSortColumn = DB.Get<string>(r, "DefaultSortColumn"), DefaultSortOrder = DB.Get<string>(r, "DefaultSortOrder"),
                TemplateID = DB.Get<int?>(r, "TemplateID"), RouteName = DB.Get<string>(r, "RouteName"), ScriptCodeDetail = DB.Get<string>(r, "ScriptCodeDetail"),
                AccessLevel = DB.Get<int>(r, "AccessLevel"), ConString = conString
            };
        }
    }
}
