/*
 * Sign-in page. btnLogin_Click checks the email and password through hlLoggedUser.SignIn, which
 * also stores the result in session. It then takes one of four branches: an error message; a
 * six-digit SMS code for the BS admin when the BSAdminMode setting is "true"; a
 * forms-authentication redirect back to ReturnUrl; or setting the auth cookie and showing who is
 * signed in. Page_Load shows a message when the page is reached with BSAVCFailed=1.
 */
using System;
using System.Configuration;
using System.Security.Cryptography;
using System.Web.Security;
using System.Web.UI.WebControls;

namespace WebSite
{
    public partial class Login : System.Web.UI.Page
    {
        protected Literal litMessage;
        protected TextBox txtEmail;
        protected TextBox txtPassword;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack && Request.QueryString["BSAVCFailed"] == "1")
            {
                litMessage.Text = "The verification code was wrong.";
            }
        }

        protected void btnLogin_Click(object sender, EventArgs e)
        {
            // The email is trimmed but the password is not. A failed attempt also stores null as
            // the session user, which signs out anyone signed in earlier in the same session.
            hlLoggedUserBase user = hlLoggedUser.SignIn(txtEmail.Text.Trim(), txtPassword.Text);
            if (user == null)
            {
                // Also reached when either box is blank, because SignIn then returns null without
                // querying.
                litMessage.Text = "Wrong email or password.";
            }
            else if (ConfigurationManager.AppSettings["BSAdminMode"] == "true" && user.IsBSAdmin)
            {
                // BS admin: a code by SMS, checked on SMSVerificationPage
                byte[] random = new byte[4];
                RandomNumberGenerator.Create().GetBytes(random);
                // The remainder is 0 to 899999, and adding 100000 gives a number from 100000 to
                // 999999, so the code always has six digits. For example, 1234567 % 900000 =
                // 334567, which becomes 434567.
                string code = (BitConverter.ToUInt32(random, 0) % 900000 + 100000).ToString();
                // BSAVCUN records whose code is pending. The code and its expiry ten minutes ahead
                // are stored under keys that include that email.
                Session["BSAVCUN"] = user.Email;
                Session["BSAVC" + user.Email] = code;
                Session["BSAVC" + user.Email + "Valid"] = DateTime.Now.AddMinutes(10);
                SmsGateway.SmsSender.Send(user.Phone, "Your verification code: " + code);
                Response.Redirect("SMSVerificationPage.aspx");
            }
            else if (!string.IsNullOrEmpty(Request.QueryString["ReturnUrl"]))
            {
                // Issues a session-only cookie (not persistent) and redirects to the ReturnUrl.
                FormsAuthentication.RedirectFromLoginPage(user.Email, false);
            }
            else
            {
                FormsAuthentication.SetAuthCookie(user.Email, false);
                // HtmlEncode makes the email display as text even if it contains markup
                // characters.
                litMessage.Text = "Signed in as " + Server.HtmlEncode(user.Email) + ".";
            }
        }
    }
}
