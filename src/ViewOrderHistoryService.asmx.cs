/*
 * Answers account order-history requests with a JSON reply of success and message. It first
 * requires a token that decrypts and validates against the request's installation ID. When the
 * action is "cancel", it checks that the order can be cancelled and belongs to the token's
 * account, then cancels it through a stored procedure. It then refunds the payment through a
 * bridge chosen by the pattern of the stored payment result, records the refund outcome, and
 * queues a confirmation email. The token and originalOrder fields carry state between these steps,
 * so cancelOrder must load originalOrder before the refund and email code reads it.
 */
namespace MyAccount
{
	using System;
	using System.Data;
	using System.Data.SqlClient;
	using System.Diagnostics;
	using System.Globalization;
	using System.Linq;
	using System.Web;
	using System.Web.Services;
	using System.Web.UI;
	using System.Text;
	using System.Text.RegularExpressions;

	using VellevanX.Core;
	using VellevanX.Core.Helpers;
	using VellevanX.Core.Objects;
	using VellevanX.Core.Utility;

	using System.Collections.Generic;

	public class ViewOrderHistoryService : System.Web.UI.Page
	{
		/// <summary>
		/// Order status value that canBeCancelled treats as already cancelled.
		/// </summary>
		private const int ORDER_STATUS_CANCELLED = 210;

		protected VellevanX.Core.Helpers.DBHelper dbHelper = new VellevanX.Core.Helpers.DBHelper("VellevanX", "default");
		protected VellevanX.Core.Objects.VellevanOrder originalOrder = null;
		/// <summary>
		/// Set in Page_Load. Its account ID is compared with the loaded order's owner in
		/// cancelOrder.
		/// </summary>
		private AccountToken token = null;

		protected void Page_Load(object sender, EventArgs e)
		{
			try
			{
				string strOrder = Request["orderNumber"];
				string strAction = Request["action"];

				bool validToken = false;

				string installationID = "";
				try
				{
					// A missing or malformed installationID throws inside Guid and leaves "". A
					// valid one becomes 32 hex digits without hyphens.
					installationID = new Guid(Request.QueryString["installationID"]).ToString("N");
				}
				catch (Exception) { /* do nothing */ }


				//Get the security token from my account (the token contains the account id)
				if (Request.QueryString["token"] != null)
				{
					token = Account.GetDecryptedToken(Request.QueryString["token"]);

					if (Account.IsValidToken(token, installationID, false))
					{
						validToken = true;
					}
				}

				// A missing or invalid token ends the request with a failure message before any
				// order work. A valid token with any action other than "cancel" writes nothing
				// here.
				if (!validToken)
				{
					returnMessage(false, "Your session has expired. Please login again.");
					return;
				}

				//If this is a request to cancel an order from order history
				if (!String.IsNullOrEmpty(strOrder) && strAction == "cancel")
				{
					cancelOrder(strOrder);
				}


			}
			catch (System.Threading.ThreadAbortException) { /* do nothing */ }
			catch (Exception ex)
			{
				// Any other exception from the cancellation path is logged and reported as a
				// generic failure.
				string errorMsg = "There was a problem canceling your order. Please contact support.";
				VellevanX.Core.Logger.Logger.SystemEventLog.WriteException("Vellevan Server, Version 0.1.0", errorMsg, ex);
				returnMessage(false, errorMsg);
			}
		}


		private void cancelOrder(string orderNumber)
		{
			// canBeCancelled writes its own rejection message, so nothing more is written here.
			if (!canBeCancelled(orderNumber)) return;

			try
			{
				originalOrder = new VellevanX.Core.Objects.VellevanOrder();
				// Only an order of the token's account is cancelled here.
				if (!originalOrder.GetOrder(orderNumber) || originalOrder.AccountID != new Guid(token.token.accountID))
				{
					string message = "There was a problem retrieving your order information (code -2). Please contact support.";
					// Passing false does not end the response at once, so the return right after
					// it is what stops further work. On this path the reply is a redirect, not
					// JSON.
					Response.Redirect("ErrorPage.aspx?msg=" + HttpUtility.HtmlAttributeEncode(message), false);
					return;
				}
			}
			catch (Exception ex)
			{
				string errorMsg = "There was a problem retrieving your order information (code -2). Please contact support.";
				VellevanX.Core.Logger.Logger.SystemEventLog.WriteException("Vellevan Server, Version 0.1.0", errorMsg, ex);
				Response.Redirect("ErrorPage.aspx?msg=" + HttpUtility.HtmlAttributeEncode(errorMsg), false);
				return;
			}

			// retrieving order data from database
			DataRow orderRow;
			try
			{
				var sqlParameters = new List<SqlParameter>();
				sqlParameters.Add(new SqlParameter("@orderNumber", orderNumber));

				orderRow = dbHelper.GetQueryDataRow("AcctMgmt_OrderCancelFinalInfo", sqlParameters);
			}
			catch (Exception ex)
			{
				string errorMsg = "There was a problem retrieving your order information (code -4). Please contact support.";
				VellevanX.Core.Logger.Logger.SystemEventLog.WriteException("Vellevan Server, Version 0.1.0", errorMsg, ex);
				returnMessage(false, errorMsg);
				return;
			}

			// These are direct casts, so a DBNull in any column throws here, outside the local try
			// blocks, and reaches Page_Load's handler.
			var paymentResult = (string)orderRow["paymentResult"];
			var firstName = (string)orderRow["billToFirstName"];
			var projectTitle = (string)orderRow["projectTitle"];
			var orderTotal = (float)orderRow["orderTotal"];
			var emailAddress = (string)orderRow["emailAddress"];
			var paymentGateway = (string)orderRow["paymentGateway"];
			var ccNumber = (string)orderRow["ccNumber"];

			int cancelResult;
			try
			{
				var sqlParameters = new List<SqlParameter>();
				sqlParameters.Add(new SqlParameter("@pOrderNumber", orderNumber));
				sqlParameters.Add(new SqlParameter("@pComment", "User-submitted cancelation."));
				sqlParameters.Add(new SqlParameter("@pChargeable", false) { SqlDbType = SqlDbType.Bit });
				sqlParameters.Add(new SqlParameter("@pBeforePrinting", 1));
				sqlParameters.Add(new SqlParameter("@pOverride", true) { SqlDbType = SqlDbType.Bit });
				sqlParameters.Add(new SqlParameter("@pDoRefund", true) { SqlDbType = SqlDbType.Bit });
				sqlParameters.Add(DBHelper.NewParameter("@pReasonID", "7"));
				sqlParameters.Add(new SqlParameter("@pOtherReason", "IDD"));

				// A result code of 0 is the only value the code below treats as a successful
				// cancel.
				cancelResult = dbHelper.GetQueryResultCode("CSI_SetCancel", sqlParameters);
			}
			catch (Exception ex)
			{
				var errorMsg = string.Format("Error cancelling order {0}", orderNumber);
				VellevanX.Core.Logger.Logger.SystemEventLog.WriteException("Vellevan Server, Version 0.1.0", errorMsg, ex);
				returnMessage(false, errorMsg);
				return;
			}

			// A nonzero code is logged and reported, and no refund is attempted.
			if (cancelResult != 0)
			{
				var errorMsg = "Error cancelling order " + orderNumber + " result code: " + cancelResult + ")";
				VellevanX.Core.Logger.Logger.SystemEventLog.WriteMessage("Vellevan Server, Version 0.1.0", errorMsg, EventLogEntryType.Error);
				returnMessage(false, errorMsg);
			}
			else
			{
				string refundResult = "";
				bool success = false;

				// Orders under a cent, for example a total of 0.00, and payment results that start
				// with the literal prefix checked here count as refunded without calling any
				// gateway.
				if (orderTotal < 0.009 || (!string.IsNullOrEmpty(paymentResult) && paymentResult.StartsWith("Vellevan")))
				{
					success = true;
				}
				else
				{
					// The patterns are tried in the order CC, BT, PP, and the first match decides
					// the bridge. Group 1 of the match is the original transaction id that the
					// refund references. If none matches, success stays false and refundResult
					// stays "".
					Regex CCIdRegex = new Regex(GetPaymentBridge.CCIdRegex);
					Regex PPIdRegex = new Regex(GetPaymentBridge.PPIdRegex);
					Regex BTIdRegex = new Regex(GetPaymentBridge.BTIdRegex);

					string originalId;
					// Reads the first order item, so an order with no items throws here, outside
					// the refund try block.
					bool isYearbook = SKUUtil.IsYearbook(originalOrder.OrderItems[0].VellevanSKU);
					try
					{
						Debug.Assert(paymentResult != null, "paymentResult != null");

						if (CCIdRegex.IsMatch(paymentResult))
						{
							originalId = CCIdRegex.Match(paymentResult).Groups[1].Value;

							PaymentBridge paymentBridge;
							// Gateway "WF" uses AuthorizeNetBridge. Any other value reloads the
							// order so that VerisignBridge receives that order's PaymentGateway.
							switch (paymentGateway)
							{
								case "WF":
									paymentBridge = new AuthorizeNetBridge();
									break;
								default:
									var originalOrderForId = new VellevanOrder();
									originalOrderForId.GetOrder(orderNumber);
									paymentBridge = new VerisignBridge(originalOrderForId.PaymentGateway);
									break;
							}
							// The float total is widened to double, so 19.99f is passed as about
							// 19.989999771.
							paymentBridge.MakeOneTimeRefund(originalId, 30, Convert.ToDouble(orderTotal), ccNumber);
							refundResult = paymentBridge.ResponseMessage;

							// Only a response message beginning with "Approved:" counts as a
							// successful refund.
							success = refundResult.StartsWith("Approved:");
						}
						else if (BTIdRegex.IsMatch(paymentResult))
						{
							originalId = BTIdRegex.Match(paymentResult).Groups[1].Value;
							var btHelper = new BrainTreeBridge(originalOrder.isYearbookPaymentProcessor);

							// Full refund in BrainTree
							success = btHelper.SubmitRefund(originalId, ref refundResult);

							// refundResult is filled by reference with the gateway's response,
							// which is logged as a warning when the refund fails.
							if (!success)
							{
								VellevanX.Core.Logger.Logger.SystemEventLog.WriteMessage("Vellevan Server, Version 0.1.0", "BrainTree refund failure. Response:\r\n" + refundResult, EventLogEntryType.Warning);
							}
						}
						else if (PPIdRegex.IsMatch(paymentResult))
						{
							originalId = PPIdRegex.Match(paymentResult).Groups[1].Value;
							var paypalHelper = new PayPalBridge(originalOrder.isYearbookPaymentProcessor);

							// Full refund in PayPal
							success = paypalHelper.SubmitRefund(originalId, orderNumber, ref refundResult);

							if (!success)
							{
								VellevanX.Core.Logger.Logger.SystemEventLog.WriteMessage("Vellevan Server, Version 0.1.0", "PayPal refund failure. Response:\r\n" + refundResult, EventLogEntryType.Warning);
							}
						}
					}
					catch (Exception ex)
					{
						// A refund exception is logged, not rethrown. The refund is still recorded
						// below with whatever success value was last assigned, which is false if
						// the refund call threw.
						var errorMsg = string.Format("Error submitting refund for order {0}", orderNumber);
						VellevanX.Core.Logger.Logger.SystemEventLog.WriteException("Vellevan Server, Version 0.1.0", errorMsg, ex);
					}
				}

				// The refund outcome is stored whether or not it succeeded, as status "A" or "F",
				// together with the raw response text.
				try
				{
					var sqlParameters = new List<SqlParameter>();
					sqlParameters.Add(new SqlParameter("@pOrderNumber", orderNumber));
					sqlParameters.Add(new SqlParameter("@pComment", "User-submitted cancelation."));
					sqlParameters.Add(new SqlParameter("@pChargeable", false) { SqlDbType = SqlDbType.Bit });
					sqlParameters.Add(new SqlParameter("@pRefundResult", refundResult));
					sqlParameters.Add(new SqlParameter("@pStatus", success ? "A" : "F"));
					sqlParameters.Add(new SqlParameter("@pCancellationReasonID", "7"));

					dbHelper.GetQueryRowCount("CSI_SetTotalRefund", sqlParameters);
				}
				catch (Exception ex)
				{
					string errorMsg = "Error recording refund data for order " + orderNumber + " (refund result: " + refundResult + ")";
					VellevanX.Core.Logger.Logger.SystemEventLog.WriteException("Vellevan Server, Version 0.1.0", errorMsg, ex);
					// If the outcome cannot be recorded, the request is treated as failed, so no
					// confirmation email goes out.
					success = false;
				}

				// The email is sent only after both the cancel and the refund record succeed, and
				// before the success reply is written.
				if (success)
				{
					ConfirmationEmail(orderNumber, emailAddress, firstName, projectTitle, orderTotal);
					returnMessage(true, "Order number is successfully cancelled.");
				}
				else
				{
					returnMessage(false, "Refund processing failed. Please contact support.");
				}
			}
		}

		/// <summary>
		/// Evaluates whether an order is eligible for cancellation
		/// Takes into consideration the order date, order status, voucher balance and voucher expiration
		/// </summary>
		/// <param name="orderNumber">The order number</param>
		private bool canBeCancelled(string orderNumber)
		{
			var sqlParameters = new List<SqlParameter>();
			sqlParameters.Add(new SqlParameter("@orderNumber", orderNumber));
			int rows = 0;
			// Every returned row must pass all four checks. The first failing row writes its
			// message and rejects the order.
			using (var dr = dbHelper.GetQueryReader("VellevanX.AcctMgmt_GetIDDOrderForCancel", sqlParameters))
			{
				while (dr.Read())
				{
					rows++;
					var orderDate = (DateTime)dr["creationTimestamp"];
					var orderStatus = (short)dr["orderStatus"];
					var amount = (float)dr["amount"];
					var balance = (float)dr["balance"];

					DateTime expirationDate;
					if (!dr.IsDBNull(dr.GetOrdinal("expirationDate")))
					{
						expirationDate = (DateTime)dr["expirationDate"];
					}
					else
					{
						expirationDate = DateTime.MaxValue;
					}

					// The count is whole days from the order timestamp to today's midnight. An
					// order placed 30 days ago at 15:00 is 29.375 days back, so Days is 29 and it
					// passes. At 31 whole days it is rejected.
					if (DateTime.Today.Subtract(orderDate).Days > 30)
					{
						returnMessage(false, "<strong>This order cannot be cancelled.</strong> Orders must be cancelled within 30 days.");
						return false;
					}

					if (orderStatus == ORDER_STATUS_CANCELLED)
					{
						returnMessage(false, "<strong>This order has already been cancelled.</strong>");
						return false;
					}

					// A balance below the amount means the voucher has been partly spent, for
					// example an amount of 50 with a balance of 49.5.
					if (balance < amount)
					{
						returnMessage(false, "<strong>This order cannot be cancelled.</strong> You have used this voucher.");
						return false;
					}

					// Comparison is against today's midnight, so a voucher expiring today still
					// passes. A null expiration was mapped to DateTime.MaxValue and never fails
					// this check.
					if (expirationDate < DateTime.Today)
					{
						returnMessage(false, "<strong>This order cannot be cancelled.</strong> The voucher is expired.");
						return false;
					}
				}
			}

			// No rows means the procedure found nothing cancellable. The order number is
			// HTML-encoded because the message echoes the request input.
			if (rows == 0)
			{
				returnMessage(false, "Order number " + HttpUtility.HtmlEncode(orderNumber) + " is not eligible for cancellation.");
				return false;
			}

			return true;
		}

		private void returnMessage(bool success, string message)
		{
			// Builds the JSON by hand. The boolean is written lowercase and the message is escaped
			// for a JavaScript string. For example, returnMessage(false, "Done") writes
			// {"success":false, "message":"Done"}.
			var json = "{" +
				"\"success\":" + success.ToString(CultureInfo.InvariantCulture).ToLowerInvariant() + ", " +
				"\"message\":\"" + HttpUtility.JavaScriptStringEncode(message) + "\"" +
				"}";

			returnJSON(json);
		}

		/// <summary>
		/// Clear discards any buffered page output, so the reply body is only this JSON.
		/// Response.End normally stops the request with a ThreadAbortException, which is rethrown
		/// after this catch block, so code after a returnMessage call usually does not run, and
		/// Page_Load catches that exception.
		/// </summary>
		private void returnJSON(string json)
		{
			try
			{
				Response.Clear();
				Response.ContentType = "application/json; charset=utf-8";
				Response.Write(json);
				Response.End();
			}
			catch (Exception) { /* do nothing */ }
		}



		/// <summary>
		/// Fills the HTML template from originalOrder and the arguments, adds one row per item and
		/// one per discount, and queues the email under the order's account. Any failure is logged
		/// and swallowed, so the cancellation reply is unaffected.
		/// </summary>
		protected virtual void ConfirmationEmail(string orderNumber, string emailAddress, string firstName, string projectTitle, float orderTotal)
		{
			try
			{
				var strb = new StringBuilder(StringHelper.ReadAllText("EmailTemplates/order_cancelation_confirmation_email.htm"));

				// With a brand set, the brand's display name is used. Otherwise the first item's
				// SKU picks one of the two literal names.
				strb.Replace("[company]", originalOrder.BrandID != null ? originalOrder.BrandDisplayName : SKUUtil.IsYearbook(originalOrder.OrderItems[0].VellevanSKU) ? "Vellevan Yearbooks" : "Vellevan");
				// Branded orders get "display: none;", which hides template parts using this
				// token.
				strb.Replace("[whiteLabel]", originalOrder.BrandID != null ? "display: none;" : "");
				// Non-yearbook orders use the fixed link. Yearbook orders read a Pilot key,
				// suffixed with "_" and the BrandID when one is set, for example
				// "YBMyAccountBaseURL_5".
				strb.Replace("[MyAccountURL]", !SKUUtil.IsYearbook(originalOrder.OrderItemList[0].VellevanSKU) ? "https://www.vellevan.example/account/order-history/" : Pilot.Access["YBMyAccountBaseURL" + (originalOrder.BrandID != null ? "_" + originalOrder.BrandID.ToString() : "")]);
				strb.Replace("[first name]", firstName);
				// The template may use either order-number token, so both are filled.
				strb.Replace("%order_number%", orderNumber);
				strb.Replace("[order number]", orderNumber);
				strb.Replace("%album_title%", projectTitle);
				// "F2" always gives two decimals, for example 7.5 becomes "7.50".
				strb.Replace("%order_total%", orderTotal.ToString("F2"));
				strb.Replace("%OrderDate%", originalOrder.CreationTimeStamp.ToLongDateString());
				strb.Replace("%OrderTime%", originalOrder.CreationTimeStamp.ToShortTimeString());

				BrandEmailInfo brandInfo = EmailHelper.GetBrandEmailInfo(originalOrder.BrandID);

				strb.Replace("[company]", brandInfo.CompanyName);
				strb.Replace("[companyLine1]", brandInfo.AddressLine1);
				strb.Replace("[companyLine2]", brandInfo.AddressLine2);
				strb.Replace("[companyPhone]", brandInfo.Phone);
				strb.Replace("[orderStatusURL]", brandInfo.OrderStatusURL);
				strb.Replace("[supportURL]", brandInfo.SupportURL);
				strb.Replace("[logoPath]", brandInfo.LogoPath);
				strb.Replace("[logoURL]", brandInfo.WebURL);

				var itemsStr = new StringBuilder();

				// Each item adds a five-cell row and then a spacer row. Prices are rounded to two
				// places, for example 3.456 shows as "$3.46".
				foreach (var orderItem in originalOrder.OrderItems)
				{
					itemsStr.Append("<tr>");
					itemsStr.Append(string.Format("<td valign=\"top\" align=\"left\"><div style=\"font-family: Arial, serif;color:#666666;font-size:12px;\">{0} {1}</div></td>", orderItem.ShipToFirstName, orderItem.ShipToLastName));
					itemsStr.Append(string.Format("<td valign=\"top\" align=\"left\"><div style=\"font-family: Arial, serif;color:#666666;font-size:12px;\">{0} ({1})</div></td>", orderItem.ProjectTitleDisplay, orderItem.ProductDescription));
					itemsStr.Append(string.Format("<td valign=\"top\" align=\"right\"><div style=\"font-family: Arial, serif;color:#666666;font-size:12px;\">{0}</div></td>", orderItem.OrderQuantity));
					itemsStr.Append(string.Format("<td valign=\"top\" align=\"right\"><div style=\"font-family: Arial, serif;color:#666666;font-size:12px;\">${0}</div></td>", Math.Round(orderItem.GetItemPrice(), 2).ToString("F2")));
					itemsStr.Append(string.Format("<td valign=\"top\" align=\"right\"><div style=\"font-family: Arial, serif;color:#666666;font-size:12px;\">${0}</div></td>", Math.Round(orderItem.ItemTotal, 2).ToString("F2")));
					itemsStr.Append("</tr>");

					itemsStr.Append("<tr><td height=\"10\" colspan=\"6\"></td></tr>");
				}

				strb.Replace("<!-- [Line Items] -->", itemsStr.ToString());

				strb.Replace("[subtotal]", ((double)originalOrder.GetSubTotal()).ToString("0.00"));
				strb.Replace("[shipping]", ((double)originalOrder.ShippingTotal).ToString("0.00"));
				// The tax line combines taxes and the international surcharge into one figure.
				strb.Replace("[tax]", (originalOrder.TaxesTotal + originalOrder.InternationalSurchargeTotal).ToString("0.00"));
				// The label depends on the first item's ship-to country and yearbook status. An
				// empty label falls back to the literal text.
				string taxLabel = OrderHelper.GetTaxLabel(originalOrder.OrderItems[0].ShipToCountry, SKUUtil.IsYearbook(originalOrder.OrderItems[0].VellevanSKU));
				if (!String.IsNullOrEmpty(taxLabel))
					strb.Replace("[taxlabel]", taxLabel);
				else
					strb.Replace("[taxlabel]", "Tax/Intl.charges:");

				// Each positive coupon, Picabucks, promotion or gift card amount adds its own row
				// labelled "Discounts:" and shown as negative, for example a coupon of 5 shows as
				// "-$5.00". With none, the marker is replaced by "".
				var discountStr = new StringBuilder();

				if (originalOrder.CouponDiscount > 0)
				{
					discountStr.Append("<tr>");
					discountStr.Append("<td width=\"80\" valign=\"middle\" align=\"right\">");
					discountStr.Append("<div style=\"font-family: Arial, serif;color:#000000;font-size:12px;margin:2px\">");
					discountStr.Append("Discounts:");
					discountStr.Append("</div>");
					discountStr.Append("</td>");
					discountStr.Append("<td width=\"80\" valign=\"middle\" align=\"right\">");
					discountStr.Append("<div style=\"font-family: Arial, serif;color:#ff0000;font-size:12px;margin:2px\">");
					discountStr.Append("-$");
					discountStr.Append(((double)originalOrder.CouponDiscount).ToString("0.00"));
					discountStr.Append("</div>");
					discountStr.Append("</td>");
					discountStr.Append("</tr>");
				}

				if (originalOrder.PicabucksAmount > 0)
				{
					discountStr.Append("<tr>");
					discountStr.Append("<td width=\"80\" valign=\"middle\" align=\"right\">");
					discountStr.Append("<div style=\"font-family: Arial, serif;color:#000000;font-size:12px;margin:2px\">");
					discountStr.Append("Discounts:");
					discountStr.Append("</div>");
					discountStr.Append("</td>");
					discountStr.Append("<td width=\"80\" valign=\"middle\" align=\"right\">");
					discountStr.Append("<div style=\"font-family: Arial, serif;color:#ff0000;font-size:12px;margin:2px\">");
					discountStr.Append("-$");
					discountStr.Append(((double)originalOrder.PicabucksAmount).ToString("0.00"));
					discountStr.Append("</div>");
					discountStr.Append("</td>");
					discountStr.Append("</tr>");
				}

				if (originalOrder.PromotionDiscount > 0)
				{
					discountStr.Append("<tr>");
					discountStr.Append("<td width=\"80\" valign=\"middle\" align=\"right\">");
					discountStr.Append("<div style=\"font-family: Arial, serif;color:#000000;font-size:12px;margin:2px\">");
					discountStr.Append("Discounts:");
					discountStr.Append("</div>");
					discountStr.Append("</td>");
					discountStr.Append("<td width=\"80\" valign=\"middle\" align=\"right\">");
					discountStr.Append("<div style=\"font-family: Arial, serif;color:#ff0000;font-size:12px;margin:2px\">");
					discountStr.Append("-$");
					discountStr.Append(originalOrder.PromotionDiscount.ToString("0.00"));
					discountStr.Append("</div>");
					discountStr.Append("</td>");
					discountStr.Append("</tr>");
				}

				if (originalOrder.GiftCardAmount > 0)
				{
					discountStr.Append("<tr>");
					discountStr.Append("<td width=\"80\" valign=\"middle\" align=\"right\">");
					discountStr.Append("<div style=\"font-family: Arial, serif;color:#000000;font-size:12px;margin:2px\">");
					discountStr.Append("Discounts:");
					discountStr.Append("</div>");
					discountStr.Append("</td>");
					discountStr.Append("<td width=\"80\" valign=\"middle\" align=\"right\">");
					discountStr.Append("<div style=\"font-family: Arial, serif;color:#ff0000;font-size:12px;margin:2px\">");
					discountStr.Append("-$");
					discountStr.Append(originalOrder.GiftCardAmount.ToString("0.00"));
					discountStr.Append("</div>");
					discountStr.Append("</td>");
					discountStr.Append("</tr>");
				}

				// This marker text must appear exactly like this in the template, or the discount
				// rows are not inserted.
				strb.Replace("<!-- Order Discounts] -->", discountStr.ToString());

				strb.Replace("[total]", originalOrder.OrderTotal.ToString("0.00"));

				var userEmail = new UserEmail();
				var acct = new Account();
				// The account is looked up by the order's AccountID in 32-digit "N" form.
				acct.GetAccountByID(originalOrder.AccountID.ToString("N"));
				var supportEmail = acct.GetPilotKey("supportEmail", acct.brandID);

				userEmail.accountID = acct.ID;
				userEmail.bodyText = strb.ToString();
				userEmail.creationTimestamp = DateTime.Now;
				userEmail.fromAddress = brandInfo.FromEmail;
				userEmail.htmlBody = true;
				userEmail.subject = "Vellevan Order " + orderNumber + " Cancellation";
				userEmail.toAddresses = emailAddress;
				// The global BCC list comes from Pilot. A brand BCC address, if any, is appended
				// after a ";" separator.
				string bccEmails = Pilot.Access["BCCEmail"];

				if (!String.IsNullOrEmpty(brandInfo.BCCEmail))
					bccEmails = string.Join(";", new string[] { bccEmails, brandInfo.BCCEmail });

				userEmail.bccAddresses = bccEmails;
				userEmail.emailType = "orderconf";

				userEmail.QueueEmail();
			}
			catch (Exception ex)
			{
				VellevanX.Core.Logger.Logger.SystemEventLog.WriteException("Vellevan Server, Version 0.1.0", "Error sending cancellation confirmation email", ex);
			}
		}
	}
}
