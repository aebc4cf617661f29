/*
 * Renders, as HTML strings pulled in by the page markup, an editor where a customer administrator
 * ticks which fields of a module appear in its filter. The module is found from the route value
 * "BSMID". GetData lists that module's fields as table rows whose checkboxes call the client
 * function ffChanged with the module id and field id. The other helpers read the page module from
 * the base page to choose the save button, the module's detail script and the delete confirmation
 * text.
 */
using BSDAL;
using BSDAL.common;
using BSDAL.entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace WebSite
{
    public partial class EditFieldsFilter : hlBasePage
    {
        /// <summary>
        /// Nothing runs at load; all output is produced when the markup calls the public helpers.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {

        }

        public string GetModuleDescription()
        {
            // int.Parse throws when BSMID is missing or not a number.
            int routeModuleBSModuleId = int.Parse(this.Page.RouteData.Values["BSMID"].ToString());
            eModule moduleRoute = new hlDAL().GetModuleByBSModuleID(routeModuleBSModuleId);
            return moduleRoute.Description;
        }

        public string GetData()
        {
            if (hlLoggedUser.getInstance().IsCustomerAdmin)
            {
                int routeModuleBSModuleId = int.Parse(this.Page.RouteData.Values["BSMID"].ToString());
                eModule module = new hlDAL().GetModuleByBSModuleID(routeModuleBSModuleId);
                var sb = new StringBuilder();

                // The first column holds a 1-based row number; the header row has an empty first
                // cell above it.
                sb.Append("<table class=\"table table-first-column-number\"><thead><tr><th></th><th>#Field Name</th><th>Show In Filter</th></tr></thead><tbody>");
                List<eModuleField> moduleFields = new hlDAL().GetModuleFields(hlLoggedUser.getInstance(), module);
                int rowCounter = 1;
                foreach (var field in moduleFields)
                {
                    // Format slots: {0} header text, {1} field id used both as the element id and
                    // as the ffChanged argument, {2} module id, {3} "checked" when the field is
                    // already a filter, {4} row number; e.g. field 12 of module 3 yields
                    // ffChanged(this, 3, 12).
                    sb.Append(string.Format("<tr><td>{4}</td><td>{0}</td><td><input type=\"checkbox\" id=\"{1}\" onclick=\"ffChanged(this, {2}, {1});\" {3} /></td></tr>", field.FieldHeaderText, field.ID, module.ID, field.IsFilter ? "checked" : "", rowCounter));
                    rowCounter++;
                }

                sb.Append("</tbody></table>");

                return sb.ToString();
            }
            else
            {
                return "<div class=\"alert-danger\">Only Customer Administrators can manage fields!</div>";
            }
        }

        public string GetSaveButton()
        {
            // Access levels of 1 or lower get no button; any level above 1 gets the same Save
            // button, which calls SaveFilterFields.
            if (GetPageModule().AccessLevel > 1)
            {
                if (GetPageModule().AccessLevel > 3)
                {
                    return "<button type=\"button\" class=\"btn btn-success\" onclick=\"SaveFilterFields();\">Save</button>";
                }
                else
                {
                    return "<button type=\"button\" class=\"btn btn-success\" onclick=\"SaveFilterFields();\">Save</button>";
                }
            }
            else
            {
                return string.Empty;
            }
        }

        public string GetModuleScriptCode()
        {
            var module = GetPageModule();
            if (module != null)
            {
                return GetPageModule().ScriptCodeDetail;
            }

            return string.Empty;
        }

        public string GetDeleteMessage()
        {
            // Any failure, such as a null module or route name, falls back to the generic
            // confirmation text.
            try
            {
                if (GetPageModule().RouteName.Equals("employeeholiday"))
                    return "You are about the delete this holiday, all jobs affected will need to be changed manually.";
                return "Are you sure you want to DELETE this record?";
            }
            catch (Exception)
            {
                return "Are you sure you want to DELETE this record?";
            }
        }
    }
}
