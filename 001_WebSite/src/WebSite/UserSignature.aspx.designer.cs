namespace WebSite
{
    public partial class UserSignature
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::AjaxControlToolkit.ToolkitScriptManager scManager;
        protected global::System.Web.UI.UpdatePanel plMain;
        protected global::System.Web.UI.WebControls.Literal litUserEmail;
        protected global::AjaxControlToolkit.AsyncFileUpload afuSignature;
        protected global::System.Web.UI.WebControls.TextBox txtSignatureTyped;
        protected global::System.Web.UI.WebControls.Button btnSave;
    }
}
