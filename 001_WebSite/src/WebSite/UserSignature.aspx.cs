/*
 * Lets a customer administrator or BS administrator view and replace the signature of a user
 * chosen by the route value "ID". On first load it resolves that user and finds the user's record
 * for the logged-in user's customer. It fills the typed-signature box and sets SIGNATURE_IMAGE to
 * an img tag pointing at a "/signature/{record id}" URL. btnSave_Click stores the uploaded file
 * and the typed text through hlDAL.StoreSignature, then on success reloads the record to refresh
 * both.
 */
using BSDAL;
using BSDAL.common;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace WebSite
{
    public partial class UserSignature : hlBasePage
    {
        /// <summary>
        /// Public so the markup can write out the img tag; it starts empty on each request and
        /// stays empty when no record is found.
        /// </summary>
        public string SIGNATURE_IMAGE = string.Empty;
        
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                // Without admin rights only a warning script is registered and nothing is loaded
                // into the form.
                if (!hlLoggedUser.getInstance().IsCustomerAdmin && !hlLoggedUser.getInstance().IsBSAdmin)
                {
                    ClientScript.RegisterClientScriptBlock(GetType(), "ShowError", "ShowMessage(enumNotificationType.warning, 'You don\\'t have permissions required for this action.', true, 10);", true);
                }
                else
                {
                    int userBSID = -1;
                    if (int.TryParse(this.RouteData.Values["ID"].ToString(), out userBSID))
                    {
                        // Get User
                        BSDAL.ctUser user =
                            new BSDAL.entities.ModuleDataLayer().GetUserByID(new hlDAL().ConStringBS, userBSID);

                        // Customer user record
                        var cUser = new tblBSUser().GetByUserIDCustomerID(user.BSID, hlLoggedUser.getInstance().CustomerID);

                        // The customer record is looked up by the resolved user's BSID, not by the
                        // route id.
                        if (cUser != null)
                        {
                            txtSignatureTyped.Text = cUser.SignatureTyped;

                            SIGNATURE_IMAGE = string.Format("<img src='{0}/signature/{1}' />", Request.Url.AbsoluteUri.Replace(Request.Url.AbsolutePath, ""), cUser.ID);
                        }
                        else
                        {
                            ClientScript.RegisterClientScriptBlock(GetType(), "ShowError", "ShowMessage(enumNotificationType.warning, 'User not found!.', true, 10);", true);
                        }
                    }
                    else
                    {
                        ClientScript.RegisterClientScriptBlock(GetType(), "ShowError", "ShowMessage(enumNotificationType.warning, 'Required parameter is missing!', true, 10);", true);
                    }
                }
            }
        }
        
        protected void btnSave_Click(object sender, EventArgs e)
        {
            // Only the uploaded stream and the typed text are passed to StoreSignature.
            if(new hlDAL().StoreSignature(afuSignature.FileContent, txtSignatureTyped.Text))
            {
                ClientScript.RegisterClientScriptBlock(GetType(), "ShowSuccess", "ShowMessage(enumNotificationType.success, 'Signature was successfully stored.', true, 10);", true);

                int userBSID = -1;
                if (int.TryParse(this.RouteData.Values["ID"].ToString(), out userBSID))
                {
                    
                    // Customer user record
                    var cUser = new tblBSUser().GetByUserIDCustomerID(userBSID, hlLoggedUser.getInstance().CustomerID);

                    if (cUser != null)
                    {
                        txtSignatureTyped.Text = cUser.SignatureTyped;

                        // After a save the image URL is built from the host alone with a fixed
                        // http scheme, so no port is carried over, unlike the Page_Load version.
                        SIGNATURE_IMAGE = string.Format("<img src='http://{0}/signature/{1}' />", Request.Url.Host, cUser.ID);
                    }
                    else
                    {
                        ClientScript.RegisterClientScriptBlock(GetType(), "ShowError", "ShowMessage(enumNotificationType.warning, 'User not found!.', true, 10);", true);
                    }
                }
                else
                {
                    ClientScript.RegisterClientScriptBlock(GetType(), "ShowError", "ShowMessage(enumNotificationType.warning, 'Required parameter is missing!', true, 10);", true);
                }
            }
            else
            {
                // On a failed save SIGNATURE_IMAGE stays empty for this postback, so no image is
                // rendered.
                ClientScript.RegisterClientScriptBlock(GetType(), "ShowError", "ShowMessage(enumNotificationType.warning, 'Signature was not stored!', true, 10);", true);
            }
        }
    }
}
