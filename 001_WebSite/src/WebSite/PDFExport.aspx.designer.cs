namespace WebSite
{
    public partial class PDFExport
    {
        protected global::System.Web.UI.WebControls.Literal litHeader;
        protected global::System.Web.UI.WebControls.Literal litFilter;
        protected global::System.Web.UI.WebControls.Literal litTable;
    }
}
