/*
 * Web Forms page that lists the signed-in account's billing addresses and deletes one on request.
 * Page_Load checks the tokenData cookie against the session timeout and fills the repeater only on
 * first load. Remove deletes an address and its default marker in one SubmitChanges call, then
 * re-binds. Failures are logged and shown through the error panel.
 */
using MyAccount;
using VellevanX.Core;
using VellevanX.Core.DBContext;
using VellevanX.Core.Logger;
using VellevanX.Core.Objects;
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using VellevanX.Core.Utility;


    namespace MyAccount
{
	public class BillingPanel : AccountPageBase, IAddressPanel
	{
			protected System.Web.UI.HtmlControls.HtmlForm form;
			protected System.Web.UI.WebControls.Panel pnlError;
			protected System.Web.UI.WebControls.Literal litError;
			protected System.Web.UI.WebControls.Panel pnlSuccess;
			protected System.Web.UI.WebControls.Literal litSuccess;
			protected System.Web.UI.WebControls.Image imgPrimary;
			protected System.Web.UI.WebControls.Panel pnlAuthenticated;
			protected System.Web.UI.WebControls.Repeater rptBillingAddress;

			/// <summary>
			/// Minutes a token stays valid after its creation time. A missing or non-integer
			/// AccountSessionTimeoutInMin setting such as "abc" gives 30.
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

			private void Page_Load(object sender, EventArgs e)
		{
			// Every request starts with the message panels hidden. The two visibility lines at the
			// end then follow from whether any error text was set during the load.
			litError.Text = "";
			pnlError.Visible = false;
			pnlSuccess.Visible = false;
			imgPrimary.Visible = true;

			if (Authenticate(SessionTimeoutMin))
			{
				// On postbacks the repeater keeps its view state; Remove re-binds after a change.
				if (!IsPostBack)
				{
					PopulateFields();
				}
			}
			else
			{
				litError.Text = "Your session has expired. Please sign in again.";
			}
			// Exactly one of the error and authenticated panels shows, so an error raised by
			// PopulateFields during this load also hides the address list.
			pnlError.Visible = (litError.Text != "");
			pnlAuthenticated.Visible = (litError.Text == "");
		}

		protected void ShowError(string errorMsg)
		{
				litError.Text = errorMsg;
				pnlError.Visible = true;
				imgPrimary.Visible = false;
    }

		protected void PopulateFields()
		{
			try
			{
				using (var db = VellevanXDataContext.GetInstance())
				{
					// First throws when no account row matches the token's account ID, and the
					// catch turns that into the retrieval error.
					VellevanX.Core.DBContext.Account account = db.Accounts.First(a => a.id == accountToken.token.accountID);
					// The default address sorts first: its count of matching default rows is
					// nonzero, while the others count 0. Ties go newest first, so a default
					// address created earlier still precedes a newer plain one.
					rptBillingAddress.DataSource = account.BillingAddresses
							.OrderByDescending(a => a.Account.AccountDefaultBillingAddresses.Where(d => d.accountAddressID == a.id).Count())
							.ThenByDescending(a => a.creationTimestamp).ToList();
					rptBillingAddress.DataBind();
					imgPrimary.Visible = rptBillingAddress.Items.Count > 0;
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
					// The address is searched only within the token's own account, so an ID from
					// another account is reported as not found and nothing is deleted.
					VellevanX.Core.DBContext.Account account = db.Accounts.First(a => a.id == accountToken.token.accountID);
					VellevanX.Core.DBContext.BillingAddress billingAddress = account.BillingAddresses.FirstOrDefault(a => a.id == addressID);
					if (billingAddress == null)
					{
						ShowError("There was a problem locating your address. Please try again or contact support.");
						return;
					}
					// Any default-billing row pointing at this address is queued for deletion with
					// the address, and both go in the single SubmitChanges call.
					VellevanX.Core.DBContext.AccountDefaultBillingAddress defaultAddress = account.AccountDefaultBillingAddresses.Where(d => d.accountAddressID == billingAddress.id).FirstOrDefault();
					if (defaultAddress != null)
					{
							db.AccountDefaultBillingAddresses.DeleteOnSubmit(defaultAddress);
					}
					db.BillingAddresses.DeleteOnSubmit(billingAddress);
					db.SubmitChanges();
				}
				// Re-binds through a new context after the write context is disposed, so the list
				// no longer shows the removed address.
				PopulateFields();
			}
			catch (Exception ex)
			{
				Logger.SystemEventLog.WriteException(ex);
				ShowError("There was a problem removing your address. Please try again or contact support.");
			}
		}
	}
}
