/*
 * Opens this page only to one configured administrator account. The BSAdminMode app setting must
 * be exactly "true" and the logged-in user's email must match a fixed address, ignoring case;
 * everyone else is redirected to Login.aspx. The public helpers are called from the markup to pick
 * a host-dependent logo, emit the web service URL as a script variable and build absolute URLs.
 */
using BSDAL;
using BSDAL.common;
using BSDAL.entities;
using iTextSharp.text.pdf;
using System;
using System.Configuration;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace WebSite
{
    public partial class BSCustomers : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            hlLoggedUserBase loggedUser = hlLoggedUser.getInstance();
            if (!string.IsNullOrWhiteSpace(ConfigurationManager.AppSettings["BSAdminMode"]) && ConfigurationManager.AppSettings["BSAdminMode"] == "true" &&
                loggedUser != null && loggedUser.Email.Equals("bsadmin@admin.example", StringComparison.InvariantCultureIgnoreCase))
            {
                //In BSAdmin mode
            }
            else
            {
                Response.Redirect("Login.aspx");
            }
        }

        public string GetImage()
        {
            if(Request.Url.Host.Contains("clockman.portal.example"))
            {
                return "<img src=\"images/ClockmanLogoBig.png\" alt=\"LantaLio\" />";
            }
            else
            {
                return "<img src=\"images/BSLogo.png\" alt=\"LantaLio\" />";
            }
        }

        public string GetWebServicePath()
        {
            // The URL is built from the current request's scheme and authority, so client scripts
            // call Data.asmx on the same host that served the page.
            return "<script>webServicePath = '" + Request.Url.Scheme + "://" + Request.Url.Authority + this.Page.ResolveUrl("~/WebApi/Data.asmx") + "';</script>";
        }

        public string ConvertRelativeUrlToAbsoluteUrl(string relativeUrl)
        {
            return string.Format("http{0}://{1}{2}", Request.IsSecureConnection ? "s" : "", Request.Url.Authority, this.Page.ResolveUrl(relativeUrl));
        }
    }
}
