/*
 * Streams the stored signature bytes of a user, chosen by the route value "ID", as the raw
 * response body. The lookup also takes the logged-in user's customer id. Every path clears,
 * flushes and ends the response, so no page markup is rendered. An unparsable ID, a user that is
 * not found or an empty signature all give an empty body.
 */
using BSDAL;
using BSDAL.common;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace WebSite
{
    public partial class GetSignature : hlBasePage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            int userBSID = -1;
            if (int.TryParse(this.RouteData.Values["ID"].ToString(), out userBSID))
            {
                tblBSUser user = new tblBSUser().GetByUserIDCustomerID(userBSID, hlLoggedUser.getInstance().CustomerID);

                if (user != null)
                {
                    Response.Clear();

                    if (user.Signature != null && user.Signature.Length > 0)
                        Response.OutputStream.Write(user.Signature, 0, user.Signature.Length);
                    Response.Flush();
                    // Response.End stops the page life cycle here, so none of the .aspx markup
                    // follows the signature bytes.
                    Response.End();
                }
                else
                {
                    Response.Clear();
                    Response.Flush();
                    Response.End();
                }
            }
            else
            {
                Response.Clear();
                Response.Flush();
                Response.End();
            }

        }
    }
}
