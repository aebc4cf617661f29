/*
 * Renders, as HTML strings requested by the page markup, a customer-administrator editor for which
 * fields of a module show in its grid and in what order. The module comes from the route value
 * "BSMID". GetData builds one table row per field except the "ID" field. Each row has a checkbox
 * that calls gfChanged and arrow icons that call gfMoveUp or gfMoveDown with the module id and
 * field id. The first row gets only a down arrow, the last row only an up arrow, and the rows
 * between get both. The remaining helpers use the base page's module for the save button, the
 * detail script and the delete confirmation text.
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
    public partial class EditFieldsGrid : hlBasePage
    {
        /// <summary>
        /// Nothing runs at load; output comes from the helpers the markup calls.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {

        }

        public string GetModuleDescription()
        {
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

                sb.Append("<table class=\"table table-first-column-number\"><thead><tr><th></td><th>#Field Name</th><th>Show In Grid</th><th>Change Order</th></tr></thead><tbody>");
                List<eModuleField> moduleFields = new hlDAL().GetModuleFields(hlLoggedUser.getInstance(), module);

                // The "ID" field is removed before rendering, so it gets no row and is left out
                // when row numbers and first/last positions are counted.
                moduleFields = moduleFields.FindAll((f) => f.FieldName != "ID");

                int rowCounter = 1;
                foreach (var field in moduleFields)
                {
                    string hiddenInGrid = string.Empty;

                    // A grid-hidden field still gets a row, but its checkbox is hidden through an
                    // inline style, so its grid flag cannot be toggled here.
                    if (field.IsGridHidden)
                    {
                        hiddenInGrid = "display: none;";
                    }
                    // Position is decided by comparing FieldName with the first and last items;
                    // with a single field the first branch wins, so that row shows only a down
                    // arrow.
                    if (moduleFields.First().FieldName.Equals(field.FieldName))
                    {
                        // Format slots: {0} header text, {1} field id, {2} module id, {3}
                        // "checked" when the field shows in the grid, {4} row number, {5} the
                        // inline hide style or empty.
                        sb.Append(string.Format("<tr><td>{4}</td><td>{0}</td><td><input type=\"checkbox\" id=\"{1}\" onclick=\"gfChanged(this, {2}, {1});\" {3} style=\"{5}\" /></td><td>&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;<i style=\"cursor: pointer;\" class=\"fa fa-toggle-down fa-2x\" onclick=\"gfMoveDown(this, {2}, {1});\"></i></td></tr>", field.FieldHeaderText, field.ID, module.ID, field.IsGrid ? "checked" : "", rowCounter, hiddenInGrid));
                    }
                    else if (moduleFields.Last().FieldName.Equals(field.FieldName))
                    {
                        // The last row offers only gfMoveUp, since no field follows it.
                        sb.Append(string.Format("<tr><td>{4}</td><td>{0}</td><td><input type=\"checkbox\" id=\"{1}\" onclick=\"gfChanged(this, {2}, {1});\" {3} style=\"{5}\" /></td><td><i style=\"cursor: pointer;\" class=\"fa fa-toggle-up fa-2x\" onclick=\"gfMoveUp(this, {2}, {1});\"></i></td></tr>", field.FieldHeaderText, field.ID, module.ID, field.IsGrid ? "checked" : "", rowCounter, hiddenInGrid));
                    }
                    else
                    {
                        // Middle rows offer both moves; e.g. with three fields, row 2 gets
                        // gfMoveUp and gfMoveDown for its field id.
                        sb.Append(string.Format("<tr><td>{4}</td><td>{0}</td><td><input type=\"checkbox\" id=\"{1}\" onclick=\"gfChanged(this, {2}, {1});\" {3} style=\"{5}\" /></td><td><i style=\"cursor: pointer;\" class=\"fa fa-toggle-up fa-2x\" onclick=\"gfMoveUp(this, {2}, {1});\"></i>&nbsp;&nbsp;<i style=\"cursor: pointer;\" class=\"fa fa-toggle-down fa-2x\" onclick=\"gfMoveDown(this, {2}, {1});\"></i></td></tr>", field.FieldHeaderText, field.ID, module.ID, field.IsGrid ? "checked" : "", rowCounter, hiddenInGrid));
                    }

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
            // Levels above 1 get the Save button, which calls the same SaveFilterFields client
            // function as the filter editor; lower levels get nothing.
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
            // A null module or route name lands in the catch and yields the generic text.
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
