/*
 * Lets a signed-in account change its email address and its optional first and last names.
 * Page_Load authenticates with a 30 argument and redirects to login when that fails. On first load
 * it fills the form from the GetEmail query for the current account. btnSubmit_Click trims the
 * inputs and sends them to AcctMgmt_ChangeEmail. A row count of zero or less is reported as the
 * address already being in use; otherwise the entry panel is swapped for the result panel.
 * Unexpected errors are logged and the request is transferred to the error page with a fixed
 * message.
 */
using System;
using System.Collections.Generic;
using System.Web.UI.WebControls;
using System.Data;
using System.Data.SqlClient;

using VellevanX.Core.Helpers;

namespace MyAccount
{
    public class ChangeEmail : AccountPageBase
    {
        protected Panel pnlResult;
        protected Panel pnlEntry;
        protected Panel pnlError;
        protected Label lblError;
        protected TextBox txtOldEmail;
        protected TextBox txtEmail;
        protected TextBox txtFirstName;
        protected TextBox txtLastName;
        protected Button btnSubmit;

        /// <summary>
        /// A single helper serves both the lookup in Page_Load and the update in btnSubmit_Click.
        /// </summary>
        protected DBHelper dbHelper = new DBHelper("default");

        #region Page Lifecycle Events ************************************************
        protected void Page_Init(object sender, EventArgs e)
        {
            SetFocus(txtEmail);
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            #region Check if login is valide.
            try
            {
                if (!this.Authenticate(30))
                {
                    // Passing true ends the response by throwing ThreadAbortException, which the
                    // next catch swallows so a redirect is not logged as an error.
                    Response.Redirect(VellevanX.Core.Utility.Pilot.Access["LoginURL"] + "?LoginType=ChangeEmail", true);
                }
            }
            catch (System.Threading.ThreadAbortException) { /* Raised by a Response.Redirect(). No exception to log. */ }
            catch (Exception Ex)
            {
                VellevanX.Core.Logger.Logger.SystemEventLog.WriteException("Vellevan Server, Version 0.1.0", "Error logging in to ChangeEmail.\n" + Ex.ToString(), Ex);
                string Message = @"There was a problem logging in to change your email address. Please contact support.";
                Context.Server.Transfer(@"ErrorPage.aspx?msg=" + Message);
            }
            #endregion

            // The fields are filled only on the first request, so a postback keeps what the user
            // typed.
            if (!IsPostBack)
            {
                #region Get old email address.
                try
                {
                    List<System.Data.SqlClient.SqlParameter> Parameters = new List<System.Data.SqlClient.SqlParameter>();
                    Parameters.Add(new System.Data.SqlClient.SqlParameter("@accountID", accountToken.token.accountID));

                    // Columns are read by position. Column 0, the current email, is cast directly.
                    // Columns 1 and 2, the names, pass through NullIfDBNull and fall back to an
                    // empty string when that yields null.
                    DataRow result = dbHelper.GetQueryDataRow("GetEmail", Parameters, 60);
                    txtOldEmail.Text = (string)result[0];
                    txtFirstName.Text = result[1].NullIfDBNull<string>() ?? "";
                    txtLastName.Text = result[2].NullIfDBNull<string>() ?? "";
                }
                catch (Exception Ex)
                {
                    VellevanX.Core.Logger.Logger.SystemEventLog.WriteException("Vellevan Server, Version 0.1.0", "Error getting account info in ChangeEmail.\n" + Ex.ToString(), Ex);
                    string Message = @"There was a problem accessing your account information. Please contact support.";
                    Context.Server.Transfer(@"ErrorPage.aspx?msg=" + Message);
                }
                #endregion
            }
        }

        #endregion

        #region Change Email Functions ************************************************
        protected void btnSubmit_Click(object sender, EventArgs e)
        {
            if (!Page.IsValid) return;

            pnlError.Visible = false;

            // The trimmed values are written back so the boxes show exactly what is sent to the
            // database.
            txtEmail.Text = txtEmail.Text.Trim();
            txtFirstName.Text = txtFirstName.Text.Trim();
            txtLastName.Text = txtLastName.Text.Trim();

            try
            {
                // Names left blank after trimming are passed to NewParameter as null rather than
                // as empty strings.
                string firstName = txtFirstName.Text != "" ? txtFirstName.Text : null;
                string lastName = txtLastName.Text != "" ? txtLastName.Text : null;

                List<System.Data.SqlClient.SqlParameter> Parameters = new List<System.Data.SqlClient.SqlParameter>();
                Parameters.Add(new System.Data.SqlClient.SqlParameter("@oldAccountID", accountToken.token.accountID));
                Parameters.Add(new System.Data.SqlClient.SqlParameter("@newEmailAddress", txtEmail.Text.Trim()));
                Parameters.Add(DBHelper.NewParameter<string>("@firstName", firstName, true));
                Parameters.Add(DBHelper.NewParameter<string>("@lastName", lastName, true));

                // A count of zero or less means no row was changed, which the page reports as the
                // email belonging to another account.
                if (dbHelper.GetQueryRowCount("AcctMgmt_ChangeEmail", Parameters, 60) <= 0)
                {
                    lblError.Text = string.Format("Sorry, the email Address {0} is already associated with a Vellevan account. Please try again.", txtEmail.Text.Trim());
                    pnlError.Visible = true;
                }
                else
                {
                    pnlEntry.Visible = false;
                    pnlResult.Visible = true;
                }
            }
            catch (Exception Ex)
            {
                VellevanX.Core.Logger.Logger.SystemEventLog.WriteException("Vellevan Server, Version 0.1.0", "Error submitting change ChangeEmail.\n" + Ex.ToString(), Ex);
                string Message = @"There was a problem changing your email address. Please contact support.";
                Context.Server.Transfer(@"ErrorPage.aspx?msg=" + Message);
            }
        }
        #endregion
    }
}
