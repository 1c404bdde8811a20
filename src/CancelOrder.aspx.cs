/*
 * Lets a signed-in account holder cancel an order. Page_Load reads the order number from the query
 * string and sends unauthenticated visitors to the login page with that number. It then loads the
 * order object and its line items and fills the product list and the reason options. On submit,
 * SubmitCancel validates the chosen reason, asks CheckStatus whether cancellation is still
 * allowed, then calls the order's CancelOrder, which returns the buyer details through out
 * parameters into this page's fields. ConfirmationEmail reads those fields together with the order
 * loaded in Page_Load, so it only works after both have run on the same request.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using VellevanX.Core.Objects;
using VellevanX.Core.Helpers;
using VellevanX.Core.Utility;
using VellevanX.Core.Logger;

namespace MyAccount
{
	/// <summary>
	/// Authenticate and isAuthenticated come from AccountPageBase; this page only acts on their
	/// boolean results.
	/// </summary>
	public class CancelOrder : AccountPageBase
	{
		protected VellevanX.Core.Helpers.DBHelper dbHelper = new DBHelper("VellevanX");
		/// <summary>
		/// Read from the query string on every request, postbacks included, so SubmitCancel and
		/// CheckStatus always see the same order number as the first load.
		/// </summary>
		protected string orderNumber = null;
		protected DataTable orderList = null;
		/// <summary>
		/// Reloaded in Page_Load on each request; ConfirmationEmail takes items, brand, totals and
		/// timestamps from it rather than from the cancellation result.
		/// </summary>
		protected VellevanX.Core.Objects.VellevanOrder originalOrder = null;
		protected string errorMsg = "";
		/// <summary>
		/// firstName, projectTitle, orderTotal and emailAddress stay unset until CancelOrder in
		/// SubmitCancel fills them through out parameters.
		/// </summary>
		protected string firstName;
		protected string projectTitle;
		protected float orderTotal;
		protected string emailAddress;
		protected string supportEmail;

		protected HtmlGenericControl header;
		protected HtmlForm Form1;
		protected HtmlGenericControl cancelForm;
		protected Panel ConfirmCancel;
		protected RadioButtonList rblReason;
		protected TextBox txtReason;
		protected RequiredFieldValidator RequiredFieldValidator1;
		protected Label ReasonMsg;
		protected Label ProductDescription;
		protected HtmlGenericControl cancelMessages;
		protected Label lblCancel0;
		protected Label lblRefund;
		protected Label lblPromo;
		protected Label lblCancel1;
		protected Label TooLate;
		protected Label NotFound;
		protected Label CancelFailed;
		protected Label RefundFailed;

		#region Web Form Controls and Initialization
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}

		private void InitializeComponent()
		{
		}
		#endregion

		protected void Page_Load(object sender, EventArgs e)
		{
			supportEmail = Pilot.Access["supportEmail"];

			try
			{
				orderNumber = Request.QueryString["orderNumber"];

				if (!Authenticate())
				{
					// Passing false avoids the thread abort that a plain redirect raises. The page
					// lifecycle still runs its later events, which is why SubmitCancel checks
					// IsRequestBeingRedirected before doing anything.
					Response.Redirect(Pilot.Access["LoginURL"] + "?LoginType=CancelOrder&orderNumber=" + orderNumber, false);
					Context.ApplicationInstance.CompleteRequest();
					return;
				}

				if (!Page.IsPostBack)
				{
					// Set only on the first load; the control's visibility is carried in view
					// state across postbacks.
					header.Visible = VellevanX.Core.Utility.Pilot.IsTrue(VellevanX.Core.Utility.Pilot.Access["ShowVellevanBranding"]);
				}
			}
			catch (Exception ex)
			{
				errorMsg = "There was a problem logging in to cancel your order. Please contact support.";
				Logger.SystemEventLog.WriteException("Vellevan Server, Version 0.1.0", errorMsg, ex);
				// No return follows this redirect, so the order loading below still runs in this
				// case.
				Response.Redirect("ErrorPage.aspx?msg=" + HttpUtility.HtmlAttributeEncode(errorMsg), false);
			}

			try
			{
				originalOrder = new VellevanOrder();
				// GetOrder returning false is treated the same as an exception: the code -2 error
				// page.
				if (!originalOrder.GetOrder(orderNumber))
				{
					errorMsg = "There was a problem retrieving your order information (code -2). Please contact support.";
					Response.Redirect("ErrorPage.aspx?msg=" + HttpUtility.HtmlAttributeEncode(errorMsg), false);
					return;
				}

				List<SqlParameter> parameters = new List<SqlParameter>();
				parameters.Add(new SqlParameter("@orderNumber", orderNumber));
				// Each returned row must carry productDescription and orderQuantity columns, which
				// the label loop below reads.
				orderList = dbHelper.GetQueryDataTable("AcctMgmt_CancelOrderInfo", parameters);
			}
			catch (Exception ex)
			{
				errorMsg = "There was a problem retrieving your order information (code -2). Please contact support.";
				Logger.SystemEventLog.WriteException("Vellevan Server, Version 0.1.0", errorMsg, ex);
				Response.Redirect("ErrorPage.aspx?msg=" + HttpUtility.HtmlAttributeEncode(errorMsg), false);
				return;
			}

			// The label's text survives postbacks in view state, so this check stops the list
			// being appended twice. Two rows, for example, give "Album (2)<br />Print (1)<br />".
			if (string.IsNullOrWhiteSpace(ProductDescription.Text))
			{
				for (int i = 0; i < orderList.Rows.Count; i++)
				{
					ProductDescription.Text += orderList.Rows[i]["productDescription"].ToString() + " (" + 
	                                           orderList.Rows[i]["orderQuantity"].ToString() + ")<br />";
				}
			}

			// Binds the reason list once; later postbacks keep its items and selection from view
			// state.
			if (rblReason.Items.Count == 0)
			{
				rblReason.DataBind();
			}

		}

		/// <summary>
		/// Returns false and shows the matching label when the status scalar is -255, -1 or 0; any
		/// other value means the order can still be cancelled. If the query throws, i stays 0, so
		/// the TooLate label is shown and false is returned alongside the error redirect.
		/// </summary>
		protected bool CheckStatus()
		{
			int i = 0;

			try
			{
				List<SqlParameter> parameters = new List<SqlParameter>();
				parameters.Add(new SqlParameter("@orderNumber", orderNumber));

				// Check the order status
				i = dbHelper.GetQueryScalar<int>("AcctMgmt_OrderCancelCheck", parameters);
			}
			catch (Exception ex)
			{
				errorMsg = "There was a problem retrieving your order information (code -1). Please contact support.";
				Logger.SystemEventLog.WriteException("Vellevan Server, Version 0.1.0", errorMsg, ex);
				Response.Redirect("ErrorPage.aspx?msg=" + HttpUtility.HtmlAttributeEncode(errorMsg), false);
			}

			// Depending on status return
			switch (i)
			{
				case -255:
					CancelFailed.Visible = true;
					return false;
				case -1:
					NotFound.Visible = true;
					return false;
				case 0:
					TooLate.Visible = true;
					return false;
			} // switch (i)

			// otherwise, return true indicating the order can be cancelled
			return true;
		}

		protected void SubmitCancel(object sender, EventArgs e)
		{
			ReasonMsg.Visible = false;

			// Guards against running after a redirect set up in Page_Load, or for a visitor who
			// failed authentication.
			if (Response.IsRequestBeingRedirected || !isAuthenticated) return;

			// IsValid reflects the page validators, including RequiredFieldValidator1.
			if (!IsValid) return;

			// Option "7" requires free text. Only for that option is the trimmed text passed to
			// CancelOrder; every other option sends an empty string.
			if (rblReason.SelectedValue == "7" && string.IsNullOrWhiteSpace(txtReason.Text))
			{
				ReasonMsg.Visible = true;
				return;
			}

			// The form is hidden before the status check so that any error label CheckStatus
			// reveals appears in the message area.
			cancelForm.Visible = false;
			cancelMessages.Visible = true;

			if (!CheckStatus()) // this function also shows proper errors based on status
			{
				return;
			}

			VellevanOrder po = new VellevanOrder();
			float PromoDiscount;
			bool notRefundable;

			// The out parameters fill the page fields used by ConfirmationEmail, and errorMsg is
			// overwritten by the result.
			if (po.CancelOrder(orderNumber, rblReason.SelectedValue, 
				rblReason.SelectedValue == "7" ? txtReason.Text.Trim() : string.Empty, 
				out PromoDiscount, out notRefundable, out emailAddress, out projectTitle, out firstName, out orderTotal, out errorMsg))
			{
				// Sends an email to the user, notifying him that their order is cancelled and refunded
				ConfirmationEmail();

				cancelForm.Visible = false;
				cancelMessages.Visible = true;

				lblCancel0.Visible = true;
				lblRefund.Visible = !notRefundable;
				// The cent-sized threshold keeps float noise from showing the promo line. A
				// discount of 0.005 stays hidden; 0.01 is shown.
				lblPromo.Visible = PromoDiscount > 0.009f;
				lblCancel1.Visible = true;
			}
			else
			{
				CancelFailed.Visible = true;
				cancelForm.Visible = false;
				cancelMessages.Visible = true;
				// Only the generic failure label is shown on this path.
				RefundFailed.Visible = false;
			}
		}
		
		/// <summary>
		/// Any exception here is logged and swallowed, so a failed email never undoes or hides a
		/// cancellation that already succeeded. It needs at least one order item; with none, the
		/// index lookups throw and only the log entry remains.
		/// </summary>
		protected virtual void ConfirmationEmail()
		{
			try
			{
				// The first item's SKU selects the yearbook template or the general one, and the
				// same test drives the company name and account URL below.
				StringBuilder orderBody = new StringBuilder(StringHelper.ReadAllText(SKUUtil.IsYearbook(originalOrder.OrderItems[0].VellevanSKU) ? "EmailTemplates/order_cancelation_confirmation_email.htm" :
					"EmailTemplates/pm_order_cancelation_confirmation_email.htm"));

				// This replacement consumes every [company] token, so the later replacement with
				// beInfo.CompanyName finds nothing left and this value is the one that appears.
				orderBody.Replace("[company]", originalOrder.BrandID.HasValue ? originalOrder.BrandDisplayName : (SKUUtil.IsYearbook(originalOrder.OrderItems[0].VellevanSKU) ? "Vellevan Yearbooks" : "Vellevan"));
				orderBody.Replace("[whiteLabel]", !originalOrder.BrandID.HasValue ? "" : "display: none;");
				// Non-yearbook orders get a fixed URL. Yearbook orders read a Pilot key with a
				// brand suffix: brand 12 reads "YBMyAccountBaseURL_12", and no brand reads
				// "YBMyAccountBaseURL".
				orderBody.Replace("[MyAccountURL]", !SKUUtil.IsYearbook(originalOrder.OrderItemList[0].VellevanSKU) ? "https://www.vellevan.com/account/order-history/" :
					Pilot.Access["YBMyAccountBaseURL" + (originalOrder.BrandID.HasValue ? "_" + originalOrder.BrandID.ToString() : "")]);

				orderBody.Replace("[first name]", firstName);

				//Order Cancellation Email (for new HPT templates)
				orderBody.Replace("%order_number%", orderNumber);

				//Order Cancellation Email (for new HPT templates)
				orderBody.Replace("[order number]", orderNumber);

				orderBody.Replace("%album_title%", projectTitle);
				// "F2" always gives two decimals, so 49.5 becomes "49.50".
				orderBody.Replace("%order_total%", orderTotal.ToString("F2"));
				orderBody.Replace("%OrderDate%", originalOrder.CreationTimeStamp.ToLongDateString());
				orderBody.Replace("%OrderTime%", originalOrder.CreationTimeStamp.ToShortTimeString());

				//Order Cancellation Email
				BrandEmailInfo beInfo = EmailHelper.GetBrandEmailInfo(originalOrder.BrandID);
				orderBody.Replace("[company]", beInfo.CompanyName);
				orderBody.Replace("[companyLine1]", beInfo.AddressLine1);
				orderBody.Replace("[companyLine2]", beInfo.AddressLine2);
				orderBody.Replace("[companyPhone]", beInfo.Phone);
				orderBody.Replace("[orderStatusURL]", beInfo.OrderStatusURL);
				orderBody.Replace("[supportURL]", beInfo.SupportURL);
				orderBody.Replace("[logoPath]", beInfo.LogoPath);
				orderBody.Replace("[logoURL]", beInfo.WebURL);

				StringBuilder sbItems = new StringBuilder();

				foreach (VellevanOrderItem poItem in originalOrder.OrderItems)
				{
					sbItems.Append("<tr>");
					// Each item adds a five-cell row, followed by a spacer row spanning six
					// columns.
					sbItems.Append(String.Format("<td valign=\"top\" align=\"left\"><div style=\"font-family: Arial, serif;color:#666666;font-size:12px;\">{0} {1}</div></td>", poItem.ShipToFirstName, poItem.ShipToLastName));
					sbItems.Append(String.Format("<td valign=\"top\" align=\"left\"><div style=\"font-family: Arial, serif;color:#666666;font-size:12px;\">{0} ({1})</div></td>", poItem.ProjectTitleDisplay, poItem.ProductDescription));
					sbItems.Append(String.Format("<td valign=\"top\" align=\"right\"><div style=\"font-family: Arial, serif;color:#666666;font-size:12px;\">{0}</div></td>", poItem.OrderQuantity));
					// The unit price and line total are rounded to cents before formatting. A
					// price of 3.456 shows as "$3.46".
					sbItems.Append(String.Format("<td valign=\"top\" align=\"right\"><div style=\"font-family: Arial, serif;color:#666666;font-size:12px;\">${0}</div></td>", Math.Round(poItem.GetItemPrice(), 2).ToString("F2")));
					sbItems.Append(String.Format("<td valign=\"top\" align=\"right\"><div style=\"font-family: Arial, serif;color:#666666;font-size:12px;\">${0}</div></td>", Math.Round(poItem.ItemTotal, 2).ToString("F2")));
					sbItems.Append("</tr>");
					sbItems.Append("<tr><td height=\"10\" colspan=\"6\"></td></tr>");
				}

				// The marker must match the template text exactly; if it does not, the item rows
				// are silently left out.
				orderBody.Replace("<!-- [Line Items] -->", sbItems.ToString());

				// order total info
				orderBody.Replace("[subtotal]", originalOrder.GetSubTotal().ToString("0.00"));
				orderBody.Replace("[shipping]", originalOrder.ShippingTotal.ToString("0.00"));
				// Tax and international surcharge are shown as one combined amount.
				orderBody.Replace("[tax]", (originalOrder.TaxesTotal + originalOrder.InternationalSurchargeTotal).ToString("0.00"));
				// The tax label depends on the first item's ship-to country and product type, with
				// a generic fallback when the helper returns nothing.
				string taxLabel = OrderHelper.GetTaxLabel(originalOrder.OrderItems[0].ShipToCountry, SKUUtil.IsYearbook(originalOrder.OrderItems[0].VellevanSKU));
				if (!String.IsNullOrEmpty(taxLabel))
					orderBody.Replace("[taxlabel]", taxLabel);
				else
					orderBody.Replace("[taxlabel]", "Tax/Intl.charges:");

				StringBuilder sbDiscounts = new StringBuilder();
				// Coupon, Picabucks, promotion and gift card amounts each get their own row under
				// the same "Discounts:" caption, but only when the amount is positive.
				if (originalOrder.CouponDiscount > 0)
				{
					sbDiscounts.Append("<tr>");
					sbDiscounts.Append("<td width=\"80\" valign=\"middle\" align=\"right\">");
					sbDiscounts.Append("<div style=\"font-family: Arial, serif;color:#000000;font-size:12px;margin:2px\">");
					sbDiscounts.Append("Discounts:");
					sbDiscounts.Append("</div>");
					sbDiscounts.Append("</td>");
					sbDiscounts.Append("<td width=\"80\" valign=\"middle\" align=\"right\">");
					sbDiscounts.Append("<div style=\"font-family: Arial, serif;color:#ff0000;font-size:12px;margin:2px\">");
					sbDiscounts.Append("-$");
					sbDiscounts.Append(originalOrder.CouponDiscount.ToString("0.00"));
					sbDiscounts.Append("</div>");
					sbDiscounts.Append("</td>");
					sbDiscounts.Append("</tr>");
				}
				if (originalOrder.PicabucksAmount > 0)
				{
					sbDiscounts.Append("<tr>");
					sbDiscounts.Append("<td width=\"80\" valign=\"middle\" align=\"right\">");
					sbDiscounts.Append("<div style=\"font-family: Arial, serif;color:#000000;font-size:12px;margin:2px\">");
					sbDiscounts.Append("Discounts:");
					sbDiscounts.Append("</div>");
					sbDiscounts.Append("</td>");
					sbDiscounts.Append("<td width=\"80\" valign=\"middle\" align=\"right\">");
					sbDiscounts.Append("<div style=\"font-family: Arial, serif;color:#ff0000;font-size:12px;margin:2px\">");
					sbDiscounts.Append("-$");
					sbDiscounts.Append(originalOrder.PicabucksAmount.ToString("0.00"));
					sbDiscounts.Append("</div>");
					sbDiscounts.Append("</td>");
					sbDiscounts.Append("</tr>");
				}
				if (originalOrder.PromotionDiscount > 0)
				{
					sbDiscounts.Append("<tr>");
					sbDiscounts.Append("<td width=\"80\" valign=\"middle\" align=\"right\">");
					sbDiscounts.Append("<div style=\"font-family: Arial, serif;color:#000000;font-size:12px;margin:2px\">");
					sbDiscounts.Append("Discounts:");
					sbDiscounts.Append("</div>");
					sbDiscounts.Append("</td>");
					sbDiscounts.Append("<td width=\"80\" valign=\"middle\" align=\"right\">");
					sbDiscounts.Append("<div style=\"font-family: Arial, serif;color:#ff0000;font-size:12px;margin:2px\">");
					sbDiscounts.Append("-$");
					sbDiscounts.Append(originalOrder.PromotionDiscount.ToString("0.00"));
					sbDiscounts.Append("</div>");
					sbDiscounts.Append("</td>");
					sbDiscounts.Append("</tr>");
				}
				if (originalOrder.GiftCardAmount > 0)
				{
					sbDiscounts.Append("<tr>");
					sbDiscounts.Append("<td width=\"80\" valign=\"middle\" align=\"right\">");
					sbDiscounts.Append("<div style=\"font-family: Arial, serif;color:#000000;font-size:12px;margin:2px\">");
					sbDiscounts.Append("Discounts:");
					sbDiscounts.Append("</div>");
					sbDiscounts.Append("</td>");
					sbDiscounts.Append("<td width=\"80\" valign=\"middle\" align=\"right\">");
					sbDiscounts.Append("<div style=\"font-family: Arial, serif;color:#ff0000;font-size:12px;margin:2px\">");
					sbDiscounts.Append("-$");
					sbDiscounts.Append(originalOrder.GiftCardAmount.ToString("0.00"));
					sbDiscounts.Append("</div>");
					sbDiscounts.Append("</td>");
					sbDiscounts.Append("</tr>");
				}

				// As with the line items, only an exact match of this marker text in the template
				// receives the discount rows.
				orderBody.Replace("<!-- Order Discounts] -->", sbDiscounts.ToString());
				orderBody.Replace("[total]", originalOrder.OrderTotal.ToString("0.00"));

				UserEmail emailRow = new UserEmail();
				// eCheck orders also send a second notice to finance after the customer email is
				// queued.
				bool eCheck = originalOrder.PaymentGateway == VellevanX.Core.Objects.ECheckPaymentProviderFactory.Current.PaymentGateway;

				//Get the Brand Pilot Key data, from the Account they ordered D4930
				Account tAccount = new Account();
				tAccount.GetAccountByID(originalOrder.AccountID.ToString("N"));
				string tCustSupportEmail = tAccount.GetPilotKey("supportEmail", tAccount.brandID);

				emailRow.accountID = originalOrder.AccountID;
				emailRow.bodyText = orderBody.ToString();
				emailRow.creationTimestamp = DateTime.Now;
				emailRow.fromAddress = beInfo.FromEmail;
				emailRow.htmlBody = true;
				emailRow.subject = "Vellevan Order " + orderNumber + " Cancellation";
				// The recipient is the address returned by CancelOrder, not one read from the
				// loaded order.
				emailRow.toAddresses = emailAddress;
				//D4930
				string bccEmail = Pilot.Access["BCCEmail"];
				// A brand BCC is appended to the site-wide one, separated by a semicolon, for
				// example "ops@x;brand@y".
				if (!string.IsNullOrEmpty(beInfo.BCCEmail))
					bccEmail = string.Join(";", new[] { bccEmail, beInfo.BCCEmail });
				emailRow.bccAddresses = bccEmail;
				emailRow.emailType = "orderconf";
				// The same object is reused for the finance copy. Only the subject and recipient
				// change, so the body and BCC list carry over.
				emailRow.QueueEmail();

				if (eCheck)
				{
					emailRow.subject = "eCheck Order Canceled";
					emailRow.toAddresses = Pilot.Access["financeEmail"];
					emailRow.QueueEmail();
				}
			}
			catch (Exception ex)
			{
				Logger.SystemEventLog.WriteException("Vellevan Server, Version 0.1.0", "Error sending cancellation confirmation email", ex);
			}
		}
	}
}
