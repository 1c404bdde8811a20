/*
 * Reads userID and clientID from the query string and requires a signed-in account whose ID
 * matches userID. It then calls ResetAutoGenerateFlag for that user and client and redirects to
 * the web client address. A visitor who is not signed in goes to the login page with the current
 * URL in the path parameter. Any failure, including a missing parameter, a different account or a
 * non-success return code, is logged and turned into a redirect to the error page.
 */
using System;
using VellevanX.Core;
using VellevanX.Core.DataAccessServices;

namespace MyAccount
{
    public class AddToLibrary : AccountPageBase
    {
        protected DALUserProject dalUserProject = new DALUserProject();

        protected string userID;
        protected string clientID;

        protected string WebClientURL
        {
            get { return VellevanX.Core.Utility.Pilot.Access["WebClientURL"]; }
        }

        protected void Page_Load(object sender, System.EventArgs e)
        {
            try
            {
                userID = Request.QueryString["userID"]; if (string.IsNullOrEmpty(userID)) throw new Exception("Missing userID");
                clientID = Request.QueryString["clientID"]; if (string.IsNullOrEmpty(clientID)) throw new Exception("Missing clientID");

                // Only the signed-in user's own project is changed; a visitor signs in first and comes back.
                if (!Authenticate())
                {
                    // Redirecting with false lets the request keep running, so the return is what
                    // stops a visitor from reaching the project change.
                    Response.Redirect(VellevanX.Core.Utility.Pilot.Access["LoginURL"] + "?path=" + System.Web.HttpUtility.UrlEncode(Request.Url.AbsoluteUri), false);
                    return;
                }
                // accountToken is only filled once Authenticate succeeds, so this check must come
                // after it. The match ignores case, so "ABC" and "abc" count as the same account.
                if (!string.Equals(userID, accountToken.token.accountID, StringComparison.OrdinalIgnoreCase)) throw new Exception("userID is not the signed-in account");

                ReturnCodes returnCode = ReturnCodes.RETCODE_UNKNOWN;
                dalUserProject.ResetAutoGenerateFlag(userID, clientID, out returnCode);
                if (returnCode != ReturnCodes.RETCODE_SUCCESS) throw new Exception("ResetAutoGenerateFlag returned code " + returnCode.ToString());

                // The false argument ends the response without aborting the thread, so no
                // ThreadAbortException reaches the catch block below.
                Response.Redirect(WebClientURL, false);
            }
            catch (Exception Ex)
            {
                VellevanX.Core.Logger.Logger.SystemEventLog.WriteException("Vellevan Server, Version 0.1.0", Ex);
                Response.Redirect("ErrorPage.aspx?msg=There was a problem adding the project to your Library. Please contact support.", false);
                return;
            }
        }
    }
}
