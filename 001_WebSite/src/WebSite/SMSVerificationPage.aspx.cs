/*
 * Second step of the administrator login. The page opens only in BSAdminMode for the fixed
 * administrator account, like BSCustomers. btnVerify_Click checks the typed code against three
 * session entries: "BSAVCUN" holds the user name, "BSAVC" plus the name holds the code, and
 * "BSAVC" plus the name plus "Valid" holds its expiry time. On success it issues the forms
 * authentication cookie and moves on to BSCustomers.aspx.
 */
using BSDAL;
using BSDAL.common;
using System;
using System.Configuration;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace WebSite
{
    public partial class SMSVerificationPage : System.Web.UI.Page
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
            if (Request.Url.Host.Contains("clockman.portal.example"))
            {
                return "<img src=\"images/ClockmanLogoBig.png\" alt=\"LantaLio\" />";
            }
            else
            {
                return "<img src=\"images/BSLogo.png\" alt=\"LantaLio\" />";
            }
        }

        protected void btnVerify_Click(object sender, EventArgs e)
        {
            // The keys are built from the user name, e.g. user "a" uses "BSAVCa" for the code and
            // "BSAVCaValid" for the expiry.
            string username = Session["BSAVCUN"]?.ToString();
            string code = Session["BSAVC" + username]?.ToString();
            DateTime codeValidOn = (DateTime)Session["BSAVC" + username + "Valid"];

            // All three must hold: the fixed administrator name, an exact case-sensitive code
            // match, and an expiry that has not passed by local time.
            if (username.Equals("bsadmin@admin.example", StringComparison.InvariantCultureIgnoreCase) && code.Equals(txtVerificationCode.Text, StringComparison.CurrentCulture) && codeValidOn >= DateTime.Now)
            {
                // Issues a persistent cookie; the third argument is the cookie path.
                FormsAuthentication.SetAuthCookie(username, true, ".bcCookie");

                Response.Redirect("BSCustomers.aspx");
            }           
            else
            {
                // Any mismatch or an expired code sends the user back to login with BSAVCFailed=1.
                Response.Redirect("Login.aspx?BSAVCFailed=1");
            }
        }

        public string ConvertRelativeUrlToAbsoluteUrl(string relativeUrl)
        {
            return string.Format("http{0}://{1}{2}", Request.IsSecureConnection ? "s" : "", Request.Url.Authority, this.Page.ResolveUrl(relativeUrl));
        }
    }
}
