using BSDAL.entities;
using System;

namespace WebSite
{
    /// <summary>
    /// A page for signed-in users; anyone else goes to the sign-in page.
    /// </summary>
    public class hlBasePage : System.Web.UI.Page
    {
        eModule pageModule;

        protected override void OnInit(EventArgs e)
        {
            if (hlLoggedUser.getInstance() == null)
            {
                Response.Redirect("~/Login.aspx");
            }
            base.OnInit(e);
        }

        /// <summary>The module the page's route names ({BSMID}), with the user's access level.</summary>
        public eModule GetPageModule()
        {
            if (pageModule == null && RouteData.Values["BSMID"] != null)
            {
                pageModule = new hlDAL().GetModuleByBSModuleID(int.Parse(RouteData.Values["BSMID"].ToString()));
            }
            return pageModule;
        }
    }
}
