/*
 * Lets a signed-in account change its password after re-entering the current one. Page_Load
 * authenticates with a timeout taken from the AccountSessionTimeoutInMin setting. It then shows
 * either the error panel or the authenticated panel, depending on whether a message was set.
 * btnSubmit_Click checks the length, looks up the account's email and verifies the old password
 * through AccountWebLogin. Only then does it call AccountChangePassword; each failure shows its
 * own message in the error panel.
 */
using System;
using System.Linq;
using System.Web.UI.WebControls;

using VellevanX.Core.Objects;
using VellevanX.Core.DataAccessServices;
using VellevanX.Core.Logger;

namespace MyAccount
{
	public class PasswordPanel : AccountPageBase
	{
        protected Panel pnlError;
        protected Literal litError;
        protected Panel pnlSuccess;
        protected Panel pnlAuthenticated;
        protected TextBox txtOldPassword;
        protected TextBox txtNewPassword;
        protected TextBox txtConfirmPassword;
        protected Button btnSubmit;

        #region Protected properties ********************************************
        /// <summary>
        /// Uses the setting's value when it parses as an int, otherwise 30; a setting of "abc"
        /// gives 30.
        /// </summary>
        protected int SessionTimeoutMin
        {
            get
            {
                int timeoutMin;
                if (Int32.TryParse(VellevanX.Core.Utility.Pilot.Access["AccountSessionTimeoutInMin"], out timeoutMin))
                {
                    return timeoutMin;
                }
                return 30;
            }
        }
        #endregion

        private void Page_Load(object sender, System.EventArgs e)
		{
            // The message and the success panel are reset on every request so an earlier outcome
            // doesn't carry over into this one.
            this.litError.Text = "";
            this.pnlSuccess.Visible = false;

            if (!this.Authenticate(SessionTimeoutMin))
            {
                this.litError.Text = "Your session has expired. Please sign in again.";
            }
            // Any message set above hides the password form and shows the error panel instead.
            this.pnlError.Visible = (this.litError.Text != "");
            this.pnlAuthenticated.Visible = (this.litError.Text == "");
        }

        protected void btnSubmit_Click(object sender, EventArgs e)
        {
            // Both the page validators and the authentication state held by the base class must
            // allow the submit.
            if (!Page.IsValid || !isAuthenticated) return;

            // New passwords shorter than four characters are rejected: "abc" fails and "abcd"
            // passes.
            if (txtNewPassword.Text.Length < 4)
            {
                this.litError.Text = "Password must be at least 4 characters in length.";
                this.pnlError.Visible = true;
                return;
            }

            try
            {
                string userEmail = "";
                using (VellevanX.Core.DBContext.VellevanXDataContext db = VellevanX.Core.DBContext.VellevanXDataContext.GetInstance())
                {
                    // First throws when no account has this id, and the catch below turns that
                    // into the generic message.
                    userEmail = db.Accounts.First(a => a.id == accountToken.token.accountID).emailAddress;
                }

                #region verify current password
                DALAccount dalAccount = new DALAccount();
                string loginMessage = null;
                Account acctInfo = new Account();
                // The current password is checked by a full web login with the stored email and
                // the token's installationID; a failed login stops before any change.
                if (!dalAccount.AccountWebLogin(userEmail, txtOldPassword.Text, accountToken.token.installationID, out acctInfo, out loginMessage))
                {
                    this.litError.Text = "The current password is incorrect.";
                    this.pnlError.Visible = true;
                    return;
                }
                #endregion

                if (!dalAccount.AccountChangePassword(accountToken.token.accountID, txtNewPassword.Text))
                {
                    this.litError.Text = "Failed to update password. Please contact support.";
                    this.pnlError.Visible = true;
                    return;
                }

                this.pnlSuccess.Visible = true;
            }
            catch (Exception Ex)
            {
                Logger.SystemEventLog.WriteException(Ex);
                this.litError.Text = "There was a problem updating your password. Please contact support.";
                this.pnlError.Visible = true;
            }
        }

    }
}
