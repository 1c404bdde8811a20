/*
 * Lets a signed-in account set a new password. Page_Load authenticates with a 30 argument and
 * sends failures to the login page. On first load it shows the account's email address, read
 * through Account.GetAccountByID. btnSubmit_Click passes the new password to
 * DALAccount.AccountChangePassword, then either swaps the entry panel for the result panel or
 * shows an error. Errors are shown in the error panel on this page rather than by transferring to
 * an error page.
 */
using System;
using System.Web.UI.WebControls;

using VellevanX.Core.DataAccessServices;

namespace MyAccount
{
    public class ChangePassword : AccountPageBase
    {
        protected Panel pnlResult;
        protected Panel pnlEntry;
        protected Panel pnlError;
        protected Label lblError;
        protected TextBox txtEmailAddress;
        protected TextBox txtPassword;
        protected TextBox txtConfirmPassword;
        protected Button btnSubmit;

        #region Change focus for the page ************************************************
        private void Page_Init(object sender, System.EventArgs e)
        {
            // Place the cursor focus in the password textbox
            SetFocus(txtPassword);
        }
        #endregion

        #region Page Life Cycle Event Handlers ************************************************
        /// <summary>
		/// Page_Load event
		/// </summary>
		protected void Page_Load(object sender, System.EventArgs e)
		{
            #region Check if web login is valid.
            try
            {
                if (!this.Authenticate(30))
                {
                    // Redirect without a second argument ends the response with a
                    // ThreadAbortException, which is caught below and ignored.
                    Response.Redirect(VellevanX.Core.Utility.Pilot.Access["LoginURL"] + "?LoginType=ChangePassword");
                }

                if (!IsPostBack)
                {
                    // Get the user's email address.
                    VellevanX.Core.Objects.Account acctInfo = new VellevanX.Core.Objects.Account();
                    acctInfo.GetAccountByID(accountToken.token.accountID);
                    txtEmailAddress.Text = acctInfo.EmailAddress;
                }
            }
            catch (System.Threading.ThreadAbortException) { /* Raised by a Response.Redirect(). No exception to log. */ }
            catch (Exception Ex)
            {
                // When the account can't be loaded, the entry form is hidden and only the error
                // message is shown.
                pnlEntry.Visible = false;
                lblError.Text = @"There was a problem logging in to change your password. Please contact support.<br /><br />";
                pnlError.Visible = true;
                VellevanX.Core.Logger.Logger.SystemEventLog.WriteException("Vellevan Server, Version 0.1.0", Ex);
            }
            #endregion
        }
        #endregion

        #region Change Password Functions ************************************************
        protected void btnSubmit_Click(object sender, EventArgs e)
        {
            if (!Page.IsValid) return;

            pnlError.Visible = false;

            try
            {
                DALAccount dalAccount = new DALAccount();

                // Only the account id and the new password are sent. A false result and a thrown
                // exception each show their own support message, and only the exception is logged.
                if (!dalAccount.AccountChangePassword(accountToken.token.accountID, txtPassword.Text))
                {
                    lblError.Text = "Unable to change password. Please contact support.";
                    pnlError.Visible = true;
                    return;
                }

                pnlEntry.Visible = false;
                pnlResult.Visible = true;
            }
            catch (Exception Ex)
            {
                VellevanX.Core.Logger.Logger.SystemEventLog.WriteException("Vellevan Server, Version 0.1.0", "Error in ChangePassword.\n" + Ex.ToString(), Ex);
                lblError.Text = "There was a problem changing your password. Please contact support.";
                pnlError.Visible = true;
            }
        }
        #endregion
    }
}
