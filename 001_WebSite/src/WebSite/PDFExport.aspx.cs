/*
 * Renders a module report for export into three literals: a title, an optional filter summary and
 * the table HTML. The module comes from the route value "BSMID", which defaults to 19 when absent.
 * ReportFilter parses the sort and filter settings from the "params" request value.
 * hlDAL.LoadPDFExport returns the table and hands back the filter text through an out parameter.
 */
using BSDAL;
using BSDAL.common;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace WebSite
{
    public partial class PDFExport : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                if (!IsPostBack)
                {
                    int routeModuleBSModuleId = 19;
                    if (this.RouteData.Values["BSMID"] != null)
                        routeModuleBSModuleId = int.Parse(this.RouteData.Values["BSMID"].ToString());

                    BSDAL.entities.eModule module = new hlDAL().GetModuleByBSModuleID(routeModuleBSModuleId);

                    ReportFilter reportData = new ReportFilter(Request["params"]);

                    string filterDataText = string.Empty;
                    string table = string.Empty;

                    table = new hlDAL().LoadPDFExport(reportData.sortField, reportData.sortOrder, reportData.filterData, module, out filterDataText);

                    litHeader.Text = module.Module + " Report";
                    // The well box appears only when LoadPDFExport returned non-empty filter text.
                    litFilter.Text = filterDataText.Length > 0 ? "<div class=\"well\">" + filterDataText + "</div>" : string.Empty;
                    litTable.Text = table;

                    return;                    
                }
            }
            catch (Exception ex)
            {
                // Errors are only written to the console, and the literals keep whatever was set
                // before the failure.
                Console.WriteLine(ex.Message);                
            }
            finally
            {
                
            }
        }
    }
}
