/*
 * At application start, registers page routes that each map a URL with one placeholder to an .aspx
 * page. For example, "AssignGroups/12" serves ~/AssignGroups.aspx with route value ID = "12".
 * Pages that read route values by name, such as BSMID, depend on the placeholder names used here.
 */
using System;
using System.Web;
using System.Web.Routing;

namespace WebSite
{
    public class Global : HttpApplication
    {
        protected void Application_Start(object sender, EventArgs e)
        {
            RouteTable.Routes.MapPageRoute("AssignGroups", "AssignGroups/{ID}", "~/AssignGroups.aspx");
            RouteTable.Routes.MapPageRoute("UserSignature", "UserSignature/{ID}", "~/UserSignature.aspx");
            RouteTable.Routes.MapPageRoute("GetSignature", "signature/{ID}", "~/GetSignature.aspx");
            RouteTable.Routes.MapPageRoute("EditFieldsFilter", "EditFieldsFilter/{BSMID}", "~/EditFieldsFilter.aspx");
            RouteTable.Routes.MapPageRoute("EditFieldsGrid", "EditFieldsGrid/{BSMID}", "~/EditFieldsGrid.aspx");
            RouteTable.Routes.MapPageRoute("PDFExport", "PDFExport/{BSMID}", "~/PDFExport.aspx");
        }
    }
}
