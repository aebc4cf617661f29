using BSDAL.common;
using BSDAL.entities;
using System.Collections.Generic;
using System.Web.Services;

namespace WebSite.WebAPI
{
    /// <summary>
    /// The site's web API for its scripts; a customer administrator edits the fields of the customer's modules.
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    public class Data : WebService
    {
        static string CustomerAdminConString()
        {
            hlLoggedUserBase U = hlLoggedUser.getInstance();
            return U != null && U.IsCustomerAdmin ? new hlDAL().ConStringBSForUser(U) : null;
        }

        /// <summary>Stores a field's Show In Filter (IsFilter) or Show In Grid (IsGrid) tick.</summary>
        [WebMethod(EnableSession = true)]
        public bool SaveField(int moduleID, int fieldID, string setting, bool value)
        {
            string conString = CustomerAdminConString();
            return conString != null && (setting == "IsFilter" || setting == "IsGrid")
                && DB.Execute(conString, "UPDATE tblModuleField SET [" + setting + "] = @p0 WHERE ID = @p1 AND ModuleID = @p2", value, fieldID, moduleID) > 0;
        }

        /// <summary>Moves a field one place up or down in the module's field order.</summary>
        [WebMethod(EnableSession = true)]
        public bool MoveField(int moduleID, int fieldID, bool up)
        {
            string conString = CustomerAdminConString();
            if (conString == null)
            {
                return false;
            }
            List<eModuleField> fields = new hlDAL().GetModuleFields(hlLoggedUser.getInstance(), new eModule { ID = moduleID, ConString = conString }).FindAll(f => f.FieldName != "ID");
            int i = fields.FindIndex(f => f.ID == fieldID), j = up ? i - 1 : i + 1;
            if (i < 0 || j < 0 || j >= fields.Count)
            {
                return false;
            }
            fields.Reverse(System.Math.Min(i, j), 2);
            for (int k = 0; k < fields.Count; k++)
            {
                DB.Execute(conString, "UPDATE tblModuleField SET FieldOrder = @p0 WHERE ID = @p1", k + 1, fields[k].ID);
            }
            return true;
        }
    }
}
