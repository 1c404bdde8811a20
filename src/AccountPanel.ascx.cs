/*
 * Lets a signed-in user view and edit their name, email address and email-signup choice. Page_Load
 * checks the session and fills the form from the account row only on the first request. On a
 * postback, btnSubmit_Click runs after Page_Load and writes the trimmed values back in one
 * SubmitChanges. The error and form panels are switched on whether lblError holds text.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using VellevanX;
using VellevanX.Core;
using VellevanX.Core.DBContext;
using VellevanX.Core.Helpers;
using VellevanX.Core.Logger;
using VellevanX.Core.Objects;
using VellevanX.Core.Utility;

namespace MyAccount
{
    public partial class AccountPanel : AccountPageBase
    {
        /// <summary>
        /// Session lifetime in minutes, read from the AccountSessionTimeoutInMin setting; "45"
        /// gives 45, while a value that does not parse as an integer, such as "abc", falls back to
        /// 30.
        /// </summary>
        protected int SessionTimeoutMin
        {
            get
            {
                int timeout;
                if (int.TryParse(Pilot.Access["AccountSessionTimeoutInMin"], out timeout))
                {
                    return timeout;
                }

                return 30;
            }
        }

        #region ⦁ Events ⦁
        protected void Page_Load(object sender, EventArgs e)
        {
            lblError.Text = "";
            pnlSuccess.Visible = false;

            if (Authenticate(SessionTimeoutMin))
            {
                // Filling the form only on the first request keeps the user's posted edits from
                // being overwritten before the click handler reads them.
                if (!Page.IsPostBack)
                {
                    PopulateFields();
                }
            }
            else
            {
                lblError.Text = "Your session has expired. Please sign in again.";
            }

            // This runs after PopulateFields, so a load failure as well as an expired session
            // shows the error panel and hides the form.
            pnlError.Visible = lblError.Text != "";
            pnlAuthenticated.Visible = lblError.Text == "";
        }
        #endregion

        #region ⦁ Methods ⦁
        protected void PopulateFields()
        {
            try
            {
                using (var db = VellevanXDataContext.GetInstance())
                {
                    var account = db.Accounts.First(a => a.id == accountToken.token.accountID);
                    txtFirstName.Text = account.firstName;
                    txtLastName.Text = account.lastName;
                    txtEmail.Text = account.emailAddress;
                    chkEmailSignup.Checked = account.emailSignup;
                }
            }
            catch (Exception ex)
            {
                Logger.SystemEventLog.WriteException(ex);
                lblError.Text = "There was a problem retrieving your account information. Please try again or contact support.";
            }
        }
        protected void btnSubmit_Click(object sender, EventArgs e)
        {
            // Stops on failed validators or an unauthenticated session; pnlSuccess stays hidden
            // because Page_Load already cleared it.
            if (!IsValid || !isAuthenticated) return;

            // The trimmed values are written back to the text boxes so the page shows what was
            // saved.
            txtFirstName.Text = txtFirstName.Text.Trim();
            txtLastName.Text = txtLastName.Text.Trim();
            txtEmail.Text = txtEmail.Text.Trim();

            try
            {
                using (var db = VellevanXDataContext.GetInstance())
                {
                    var account = db.Accounts.First(a => a.id == accountToken.token.accountID);
                    account.firstName = txtFirstName.Text.Trim();
                    account.lastName = txtLastName.Text.Trim();
                    account.emailAddress = txtEmail.Text.Trim();
                    // Collaboration requests that name this account as team user keep their own
                    // copy of the first and last name. They are updated here so the copies match,
                    // and all changes commit together.
                    var teamRequests = db.UserProjectCollaborationRequests.Where(x => x.teamUserID == account.id);
                    foreach (var request in teamRequests)
                    {
                        request.firstName = account.firstName;
                        request.lastName = account.lastName;
                    }

                    account.emailSignup = chkEmailSignup.Checked;

                    db.SubmitChanges();
                }
                pnlSuccess.Visible = true;
            }
            catch (Exception ex)
            {
                Logger.SystemEventLog.WriteException(ex);
                // Page_Load has already set panel visibility for this request, so the error panel
                // is shown directly here.
                lblError.Text = "There was a problem updating your account. Please contact support.";
                pnlError.Visible = true;
            }
        }
        #endregion
    }
}
