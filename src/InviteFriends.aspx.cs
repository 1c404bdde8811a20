/*
 * Fills the invite-friends form for an account identified by a query-string token under 30 minutes
 * old, and redirects to login otherwise. GetAccountInviteInfo supplies the name fields and the
 * invite URL for two share boxes. The page also sets a fixed share message and an API key from
 * configuration. A failed lookup redirects to the error page; any other exception is logged and
 * the request moves there.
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
    public  class InviteFriends : System.Web.UI.Page
    {
        protected System.Web.UI.HtmlControls.HtmlHead Head1;
        protected System.Web.UI.HtmlControls.HtmlForm inviteFriendsEmailForm;
        protected System.Web.UI.HtmlControls.HtmlTextArea personalMessage;
        protected System.Web.UI.HtmlControls.HtmlInputText firstName;
        protected System.Web.UI.HtmlControls.HtmlInputText lastName;
        protected System.Web.UI.HtmlControls.HtmlInputText shareLink;
        protected System.Web.UI.HtmlControls.HtmlTextArea shareMessage;
        protected System.Web.UI.HtmlControls.HtmlInputText shareLink2;
        protected System.Web.UI.HtmlControls.HtmlInputHidden app_id;

        protected void Page_Load(object sender, EventArgs e)
        {
            bool hasAccountToken = false;
            try
            {
                if (Request.QueryString["token"] != null)
                {
                    accountTokenUnEncrypted = Account.GetDecryptedToken(Request.QueryString["token"]);
                    // The token must decrypt and be less than half an hour old. One created 29
                    // minutes ago passes; one created 31 minutes ago does not.
                    if(accountTokenUnEncrypted != null && accountTokenUnEncrypted.token.creationTimestamp > System.DateTime.Now.AddHours(-0.5))
                    {
                        hasAccountToken = true;
                    }
                }

                if (hasAccountToken == false)
                {
                    // The redirect ends the response by throwing ThreadAbortException. The empty
                    // catch below lets that pass without logging.
                    Response.Redirect(Pilot.Access["LoginURL"] + "?path=" + HttpUtility.UrlEncode(Pilot.Access["InviteFriendsURL"]) + "?x=1"); //add the &x=1 for login not to send sso cookie if we were logged in from a dirty store.
                }

                string inviteURL = string.Empty;
                string inviteLink = string.Empty;
                string fName = String.Empty;
                string lName = String.Empty;

                DALAccount account = new DALAccount();
                // All four values come back through ref parameters and stay empty strings if they
                // are not set. false means the account could not be read.
                bool ret = account.GetAccountInviteInfo(accountTokenUnEncrypted.token.accountID, ref inviteURL, ref inviteLink, ref fName, ref lName);
                if(ret == false)
                {
                    // Like the login redirect, this ends the response at once, so the fields below
                    // are not filled.
                    Response.Redirect("ErrorPage.aspx?msg=There was an error retrieving your account. Please contact support for help");
                }

                firstName.Value = fName;
                lastName.Value = lName;

                shareLink.Value = inviteURL;
                // Both share boxes show the same invite URL.
                shareLink2.Value = inviteURL;
                
                shareMessage.Value = "Vellevan + my digital photos = love. It's free, try it.";

                // app_id takes its value from the apiKey access setting.
                app_id.Value = Pilot.Access["apiKey"];
            }
            catch (System.Threading.ThreadAbortException)
            {

            }
            catch (Exception ex)
            {
                Logger.SystemEventLog.WriteException("Vellevan Server, Version 0.1.0", "Error logging in to InviteFriends.\n" + ex.ToString(),
                    ex, System.Diagnostics.EventLogEntryType.Error, (int)VellevanX.Core.Constant.EventID.General_Issue, (short)VellevanX.Core.Constant.EventCategory.General);
                string errorMsg = "There was a problem logging in to invite friends. Please contact support.";
                // Server.Transfer keeps the browser's URL and hands the request to the error page
                // with the message in its query.
                Context.Server.Transfer("ErrorPage.aspx?msg=" + errorMsg);
            }
        }

        private AccountToken accountTokenUnEncrypted = new AccountToken();
    }
}
