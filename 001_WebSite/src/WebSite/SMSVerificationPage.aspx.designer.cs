namespace WebSite
{
    public partial class SMSVerificationPage
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm login;
        protected global::System.Web.UI.WebControls.TextBox txtVerificationCode;
        protected global::System.Web.UI.WebControls.Button btnVerify;
    }
}
