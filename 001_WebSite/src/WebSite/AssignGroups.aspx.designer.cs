namespace WebSite
{
    public partial class AssignGroups
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.WebControls.Panel plContent;
        protected global::System.Web.UI.WebControls.Literal litUserEmail;
        protected global::System.Web.UI.WebControls.ListBox lbAssignedGroups;
        protected global::System.Web.UI.WebControls.Button btnAdd;
        protected global::System.Web.UI.WebControls.ListBox lbAvailableGroups;
        protected global::System.Web.UI.WebControls.Button btnRemove;
    }
}
