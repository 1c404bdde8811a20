/*
 * Stops invitation emails to one address. It reads the tk token and the email from the query
 * string and passes both to UserEmail.UnsubscribeFromInvitationEmail. A single result label goes
 * into the page's placeholder. A missing parameter and a false result give the same generic
 * problem message, and an exception is logged before the request moves to an error page.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using VellevanX.Core.DataAccessServices;
using VellevanX.Core.Objects;
using VellevanX.Core.Utility;
using VellevanX.Core.Logger;

namespace MyAccount
{
	/**
     * Place this page at the same level as web.config to function properly
    **/
    public class UnsubscribeInvites : System.Web.UI.Page
    {
        protected System.Web.UI.HtmlControls.HtmlHead Head1;
        protected System.Web.UI.WebControls.PlaceHolder PlaceHolder1;

        protected void Page_Load(object sender, EventArgs e)
        {
            string token = Request.QueryString["tk"];
            string email = Request.QueryString["email"];

            try
            {
                Label lbMessage = new Label();

                // Both parameters are required; if either is missing, no unsubscribe call is made.
                if (token != null && email != null)
                {
                    UserEmail oUserEmail = new UserEmail();

                    if (oUserEmail.UnsubscribeFromInvitationEmail(token, email))
                    {
                        // The address comes from the query string and is HTML-encoded because
                        // Label text is rendered as markup.
                        lbMessage.Text = "<span class='unsubscribeTitleBold'>Unsubscribe successful</span><br/><br/><span class='unsubscribeMessageGray'>Your request has been processed to stop invitation emails to " + HttpUtility.HtmlEncode(email) + ".</span>";
                    }
                    else
                    {
                        lbMessage.Text = "There was a problem processing your request.";
                    }
                }
                else
                {
                    lbMessage.Text = "There was a problem processing your request.";
                }

                // Exactly one label is added, whichever branch ran.
                PlaceHolder1.Controls.Add(lbMessage);
            }
            catch (System.Threading.ThreadAbortException)
            {

            }
            catch (Exception ex)
            {
                Logger.SystemEventLog.WriteException("Vellevan Server, Version 0.1.0", "Error logging in to InviteFriends.\n" + ex.ToString(),
                    ex, System.Diagnostics.EventLogEntryType.Error, (int)VellevanX.Core.Constant.EventID.General_Issue, (short)VellevanX.Core.Constant.EventCategory.General);
                string errorMsg = "There was a problem unsubscribing from this event. Please contact support.";
                Context.Server.Transfer("ErrorPage.aspx?msg=" + errorMsg);
            }
        }

        private AccountToken accountTokenUnEncrypted = new AccountToken();
    }
}
