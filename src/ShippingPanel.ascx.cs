/*
 * Shows the signed-in user's saved addresses in a repeater and lets one be removed through the
 * public Remove method. Page_Load checks the session and binds the list on the first request;
 * Remove deletes one of this account's addresses and rebinds the list. ShowError is the shared
 * error path: it sets the message, shows the error panel and hides imgPrimary. Page_Load hides the
 * form whenever litError holds text.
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
    public partial class ShippingPanel : AccountPageBase, IAddressPanel
    {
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
            litError.Text = "";
            pnlSuccess.Visible = false;
            pnlError.Visible = false;

            // Shown by default; PopulateFields hides it when the list is empty, and ShowError
            // hides it on any error.
            imgPrimary.Visible = true;

            if (Authenticate(SessionTimeoutMin))
            {
                if (!IsPostBack)
                {
                    PopulateFields();
                }
            }
            else
            {
                ShowError("Your session has expired. Please sign in again.");
            }

            pnlError.Visible = litError.Text != "";
            pnlAuthenticated.Visible = litError.Text == "";
        }
        #endregion

        #region ⦁ Methods ⦁
        protected void ShowError(string errorMsg)
        {
            litError.Text = errorMsg;
            // Setting visibility here keeps the error shown even when this is called after
            // Page_Load has already worked out panel visibility.
            pnlError.Visible = true;
            imgPrimary.Visible = false;
        }

        /// <summary>
        /// Reads the tokenData cookie, decrypts it and treats the session as live while creation
        /// time plus SessionTimeoutMin is later than now. A token created at 10:00 with the
        /// 30-minute default stays valid until just before 10:30. Without the cookie,
        /// isAuthenticated keeps its prior value. Exceptions are logged and reported with a
        /// separate message.
        /// </summary>
        protected void Authenticate()
        {
            try
            {
                var cookie = Request.Cookies["tokenData"];
                if (cookie != null)
                {
                    accountToken = VellevanX.Core.Objects.Account.GetDecryptedToken(cookie.Value);
                    isAuthenticated = accountToken != null
                        ? accountToken.token.creationTimestamp.AddMinutes(SessionTimeoutMin) > DateTime.Now : false;
                }
                if (!isAuthenticated)
                    ShowError("Your session has expired. Please sign in again.");
            }
            catch (Exception ex)
            {
                Logger.SystemEventLog.WriteException(ex);
                ShowError("There was a problem with your session. Please sign in again.");
            }
        }

        protected void PopulateFields()
        {
            try
            {
                using (var db = VellevanXDataContext.GetInstance())
                {
                    var account = db.Accounts.First(a => a.id == accountToken.token.accountID);
                    // The default shipping address sorts first, because true orders before false
                    // when descending; the rest follow newest first.
                    rptShippingAddress.DataSource = account.AccountAddresses.OrderByDescending(a => a.AccountDefaultShippingAddress != null).
                        ThenByDescending(a => a.creationTimestamp).ToList();
                    rptShippingAddress.DataBind();
                    // imgPrimary is shown only when at least one address was bound.
                    imgPrimary.Visible = rptShippingAddress.Items.Count > 0;
                }
            }
            catch (Exception ex)
            {
                Logger.SystemEventLog.WriteException(ex);
                ShowError("There was a problem retrieving your account information. Please try again or contact support.");
            }
        }

        public void Remove(long addressID)
        {
            try
            {
                using (var db = VellevanXDataContext.GetInstance())
                {
                    var account = db.Accounts.First(a => a.id == accountToken.token.accountID);
                    // Searching only this account's addresses means an id that belongs to another
                    // account yields null and takes the error path.
                    var address = account.AccountAddresses.FirstOrDefault(a => a.id == addressID);

                    if (address == null)
                    {
                        ShowError("There was a problem locating your address. Please try again or contact support.");
                        return;
                    }

                    // The default-shipping record that points at this address is deleted in the
                    // same SubmitChanges as the address itself.
                    if (address.AccountDefaultShippingAddress != null)
                    {
                        db.AccountDefaultShippingAddresses.DeleteOnSubmit(address.AccountDefaultShippingAddress);
                    }

                    db.AccountAddresses.DeleteOnSubmit(address);
                    db.SubmitChanges();
                }

                // Rebinding after the commit makes the repeater reflect the removal, since
                // postbacks do not otherwise refresh the list.
                PopulateFields();
            }
            catch (Exception ex)
            {
                Logger.SystemEventLog.WriteException(ex);
                ShowError("There was a problem removing your address. Please try again or contact support.");
            }
        }
        #endregion
    }
}
