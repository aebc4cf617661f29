namespace WebSite
{
    public partial class BSCustomers
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.WebControls.HyperLink hlBrand;
        protected global::System.Web.UI.WebControls.Panel containerSearchResults;
    }
}
