namespace WebSite
{
    public partial class GetSignature
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
