namespace WebSite
{
    public partial class LormerixPrint
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
