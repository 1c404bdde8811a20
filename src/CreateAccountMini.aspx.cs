/*
 * Registers a new account from an email and password form, then may attach a coupon and calls the
 * browser's accountCreated function. btnSubmit_Click reads initialProduct from the request and
 * calls DALAccount.RegisterNewAccount; a false result is shown as the email already being taken. A
 * couponCode in the query string is then sent to CSI_AddUserCoupon for the new email. Coupon
 * errors are logged but do not stop the success call. The page derives from Page rather than
 * AccountPageBase and makes no sign-in check.
 */
using System;
using System.Collections.Generic;

using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;


using VellevanX.Core.Helpers;
using VellevanX.Core.Utility;
using VellevanX.Core.DataAccessServices;

namespace MyAccount
{
	public class CreateAccountMini : System.Web.UI.Page
	{
        protected HtmlForm Form1;
        protected Panel pnlEntry;
        protected Label lblError;
        protected HtmlGenericControl lblCustomMsg;
        protected TextBox txtEmailAddress;
        protected TextBox txtConfirmEmailAddress;
        protected TextBox txtPassword;
        protected TextBox txtConfirmPassword;
        protected CheckBox chkSubscribe;
        protected Button btnSubmit;

        private AccountToken accountTokenUnEncrypted = new AccountToken();

        // Data access services.
        private DALAccount dalAccount = new DALAccount();
        /// <summary>
        /// The field is static, so one helper instance is shared by every request to this page.
        /// </summary>
        private static DBHelper dbHelper = new DBHelper("default");

        #region Change focus for the page ************************************************
        private void Page_Init(object sender, System.EventArgs e)
        {
            // Place the cursor focus into the email address textbox.
            SetFocus(txtEmailAddress);
        }

        private void Page_Load(object sender, System.EventArgs e)
        {
            // Display customMsg if it was passed.
            if (!String.IsNullOrEmpty(Request["customMsg"]))
            {
                // InnerText encodes its value, so customMsg is shown as plain text rather than
                // markup.
                lblCustomMsg.InnerText = Request["customMsg"];
            }
        }

        protected void btnSubmit_Click(object sender, EventArgs e)
        {
            if (!Page.IsValid) return;

            lblError.Text = "";

            string outAccountID = string.Empty;
            // Product 4 is used whenever initialProduct is missing or not a byte from 0 to 255;
            // "300" and "abc" both give 4.
            byte initialProduct = 4;

            try
            {
                if (!byte.TryParse(Request["initialProduct"], out initialProduct))
                {
                    // TryParse sets the out value to 0 when it fails, so the default has to be
                    // assigned again here.
                    initialProduct = 4;
                }

                // Email and password are trimmed before registration, and the subscribe box is
                // sent as 1 or 0.
                if (!dalAccount.RegisterNewAccount(txtEmailAddress.Text.Trim(), txtPassword.Text.Trim(), Guid.Empty,
                    string.Empty, Convert.ToInt32(chkSubscribe.Checked), null, null, null,
                        null, initialProduct, null, null, null, out outAccountID))
                {
                    lblError.Text = "Sorry, that email address is already taken. Please try again.";
                    return;
                }
            }
            catch (Exception Ex)
            {
                VellevanX.Core.Logger.Logger.SystemEventLog.WriteException("Vellevan Server, Version 0.1.0", Ex);
                lblError.Text = "There was a problem registering your account. Please contact support.";
                return;
            }


            // Handle couponCode here, if necessary.
            string couponCode = Request.QueryString["couponCode"];
            // The coupon is linked by the trimmed email address, with firstTimeOnly set to true.
            if (!String.IsNullOrEmpty(couponCode))
            {
                try
                {
                    List<System.Data.SqlClient.SqlParameter> Parameters = new List<System.Data.SqlClient.SqlParameter>();
                    Parameters.Add(DBHelper.NewParameter("@code", couponCode, false));
                    Parameters.Add(DBHelper.NewParameter("@emailAddress", txtEmailAddress.Text.Trim(), false));
                    Parameters.Add(DBHelper.NewParameter("@firstTimeOnly", true, false));

                    dbHelper.GetQueryRowCount("CSI_AddUserCoupon", Parameters, 60);
                }
                catch (Exception Ex)
                {
                    VellevanX.Core.Logger.Logger.SystemEventLog.WriteException("Vellevan Server, Version 0.1.0", Ex);
                }
            }

            // This runs only after a successful registration, because both failure paths above
            // return first.
            ClientScript.RegisterClientScriptBlock(this.GetType(), "camParentCall", "accountCreated();", true);
        }
        #endregion
	}
}
