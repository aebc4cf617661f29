/*
 * Lets a customer administrator or BS administrator add groups to one user and remove groups from
 * that user, who is chosen by the route value "ID". On the first load the page checks the caller's
 * rights and the target user's customer, then stores the target user id in session. The session
 * key is built from the logged-in user's own id. The add handler, the remove handler and
 * ReloadGroups all read that session entry back, so Page_Load must have succeeded for the current
 * caller before any button postback works. Each change is written at once and both list boxes are
 * then rebound.
 */
using BSDAL.entities;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace WebSite
{
    public partial class AssignGroups : hlBasePage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                // Rights are checked only on the first request; postbacks go straight to the
                // button handlers.
                if (!hlLoggedUser.getInstance().IsCustomerAdmin && !hlLoggedUser.getInstance().IsBSAdmin)
                {
                    plContent.Visible = false;
                    ClientScript.RegisterClientScriptBlock(GetType(), "ShowError", "ShowMessage(enumNotificationType.warning, 'You don\\'t have permissions required for this action.', true, 10);", true);
                }
                else
                {
                    int userID;
                    // A non-numeric ID leaves user null, which falls into the same
                    // permission-denied branch as a user from another customer.
                    BSDAL.ctUser user = int.TryParse(this.RouteData.Values["ID"].ToString(), out userID) ? new BSDAL.entities.ModuleDataLayer().GetUserByID(new hlDAL().ConStringBS, userID) : null;
                    if (user != null && (hlLoggedUser.getInstance().IsBSAdmin || user.CustomerID == hlLoggedUser.getInstance().CustomerID))
                    {
                        litUserEmail.Text = user.Email;

                        // The key is per logged-in user, e.g. "RP_SK_7" for user 7, so the target
                        // id survives postbacks without being sent to the browser.
                        Session.Add(string.Format("RP_SK_{0}", hlLoggedUser.getInstance().UserID), userID);

                        ReloadGroups();
                    }
                    else
                    {
                        plContent.Visible = false;
                        ClientScript.RegisterClientScriptBlock(GetType(), "ShowError", "ShowMessage(enumNotificationType.warning, 'You don\\'t have permissions required for this action.', true, 10);", true);
                    }
                }
            }
        }

        protected void btnAdd_Click(object sender, EventArgs e)
        {
            int userId = (int)System.Web.HttpContext.Current.Session[string.Format("RP_SK_{0}", hlLoggedUser.getInstance().UserID)];
            if (lbAvailableGroups.SelectedItem != null)
            {
                new eGroup().UserAddGroup(new hlDAL().ConStringBS, userId, Int32.Parse(lbAvailableGroups.SelectedItem.Value));
            }
            // The lists are rebound even when nothing is selected, so both always show the stored
            // state after a click.
            ReloadGroups();
        }

        protected void btnRemove_Click(object sender, EventArgs e)
        {
            int userId = (int)System.Web.HttpContext.Current.Session[string.Format("RP_SK_{0}", hlLoggedUser.getInstance().UserID)];
            if (lbAssignedGroups.SelectedItem != null)
            {
                new eGroup().UserRemoveGroup(new hlDAL().ConStringBS, userId, Int32.Parse(lbAssignedGroups.SelectedItem.Value));
            }
            ReloadGroups();
        }

        protected void ReloadGroups()
        {
            int userId = (int)System.Web.HttpContext.Current.Session[string.Format("RP_SK_{0}", hlLoggedUser.getInstance().UserID)];
            // Assigned and unassigned groups come from separate queries, so a group that was just
            // added or removed moves between the lists on this rebind.
            lbAssignedGroups.DataSource = new hlDAL().GetUserAssignedGroups(userId);
            lbAssignedGroups.DataBind();

            lbAvailableGroups.DataSource = new hlDAL().GetUserUnassignedGroups(userId);
            lbAvailableGroups.DataBind();
        }
    }
}
