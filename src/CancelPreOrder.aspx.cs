/*
 * Runs the page where a signed-in account holder cancels the pre-order named by the preOrderNumber
 * query value. Page_Load authenticates and runs CheckStatus to decide whether the cancel form is
 * offered. It also loads the pre-order, its project store and its item list into fields that later
 * handlers read. SubmitCancel checks the status again, reads final amounts and calls the cancel
 * procedure. SubmitRefunds then reverses the main payment and each separately charged extra
 * through ReversePayment, storing each attempt with RecordRefund. Confirmation email and the
 * success labels follow only when refunds and their records succeed; errors are logged and end
 * either at ErrorPage.aspx or at a failure label.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using VellevanX.Core.Helpers;
using VellevanX.Core.Logger;
using VellevanX.Core.Objects;
using VellevanX.Core.Utility;
using VellevanX.Core;
using System.Text;
using VellevanX.Core.Schemas.UserProject;
using VellevanX.Core.DataAccessServices;
using System.Text.RegularExpressions;

namespace MyAccount
{
    public partial class CancelPreOrder : AccountPageBase
    {
        /// <summary>
        /// Set from the billing first name in SubmitCancel's final-info row and put into the
        /// email's [first name] marker, so it stays empty until that lookup has run.
        /// </summary>
        protected string firstName;
        protected string projectTitle;
        /// <summary>
        /// Pre-order total read in SubmitCancel; SubmitRefunds uses it to skip a gateway refund for
        /// amounts under one cent and as the amount reversed for the main payment.
        /// </summary>
        protected float orderTotal = 0;
        /// <summary>
        /// Customer address the cancellation email is sent to; set in SubmitCancel before
        /// ConfirmationEmail is called.
        /// </summary>
        protected string emailAddress;
        /// <summary>
        /// Base pre-order number from the final-info row; when it is not empty, the success view
        /// adds a link to cancel that base pre-order separately.
        /// </summary>
        protected string basePreOrderNumber;
        /// <summary>
        /// Loaded in Page_Load on every request, postbacks included. This is how SubmitCancel,
        /// SubmitRefunds and ConfirmationEmail get the items, cover stamp, processor flag and tax
        /// state of the order being canceled.
        /// </summary>
        protected UserProjectStorePreOrder originalPreOrder;
        /// <summary>
        /// Project store found by the pre-order's ProjectPK; ConfirmationEmail adds the re-order
        /// deadline sentence only when this is not null.
        /// </summary>
        private userProjectStore projectStore;
        /// <summary>
        /// One helper per page instance; every stored procedure call in this class goes through it.
        /// </summary>
        protected DBHelper dbHelper = new DBHelper("VellevanX", "default");
        /// <summary>
        /// Rows of AcctMgmt_CancelPreOrderInfo, one per pre-ordered product, with description,
        /// quantity and an isPersonalizedSection flag.
        /// </summary>
        protected DataTable orderList = null;
        /// <summary>
        /// Becomes true when any row in orderList carries the flag as "1"; it switches the page
        /// title and the wording placed into lblCancel0.
        /// </summary>
        private bool isPersonalizedSection = false;
        /// <summary>
        /// Message text built at each failure point and written to the event log; for lookup
        /// failures it is also HTML-attribute-encoded into the ErrorPage.aspx query string.
        /// </summary>
        protected string errorMsg = "";
        /// <summary>
        /// Support address from the Pilot settings, read at the start of every load.
        /// </summary>
        protected string supportEmail;

        /// <summary>
        /// Runs on the first request and on every postback before SubmitCancel, so the fields it
        /// fills are current whenever the cancel button is handled.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            supportEmail = Pilot.Access["supportEmail"];
            try
            {
                // When authentication fails, the user is sent to login with LoginType and the
                // pre-order number, so the login page has what it needs to send them back here.
                if (!Authenticate((int)SiteID.Yearbook))
                {
                    // Redirect with false does not end the response, so the explicit return is
                    // what stops further loading; SubmitCancel checks IsRequestBeingRedirected for
                    // the same reason.
                    Response.Redirect(Pilot.Access["LoginURL"] + "?LoginType=CancelPreOrder&preOrderNumber=" +
                        Request.QueryString["preOrderNumber"], false);
                    return;
                }
            }
            catch (Exception ex)
            {
                errorMsg = "There was a problem logging in to cancel your pre-order. Please contact support.";
                Logger.SystemEventLog.WriteException("Vellevan Server, Version 0.1.0", errorMsg, ex);
                Response.Redirect("ErrorPage.aspx?msg=" + HttpUtility.HtmlAttributeEncode(errorMsg), false);
            }

            // CheckStatus makes its own explanation label visible when cancellation is not
            // allowed, so this branch only hides the confirmation panel.
            if (!CheckStatus())
            {
                ConfirmCancel.Visible = false;
            }
            else
            {

                try
                {
                    // GetPreOrder returns false when the number cannot be loaded. That case and
                    // any exception both end at the error page before orderList or projectStore is
                    // used.
                    originalPreOrder = new UserProjectStorePreOrder();
                    if (!originalPreOrder.GetPreOrder(Request.QueryString["preOrderNumber"]))
                    {
                        errorMsg = "There was a problem retrieving your pre order information (code -2). Please contact support.";
                        Response.Redirect("ErrorPage.aspx?msg=" + HttpUtility.HtmlAttributeEncode(errorMsg), false);
                        return;
                    }

                    DALUserProject service = new DALUserProject();
                    projectStore = service.GetUserProjectStore(originalPreOrder.ProjectPK);

                    // get the product description - also, we need a flag to check if products preordered contains any personalized section

                    List<SqlParameter> queryParameters = new List<SqlParameter>();
                    queryParameters.Add(new SqlParameter("@preOrderNumber", Request.QueryString["preOrderNumber"]));
                    orderList = dbHelper.GetQueryDataTable("AcctMgmt_CancelPreOrderInfo",
                        queryParameters, 60, null, null);

                }
                catch (Exception ex)
                {
                    errorMsg = "There was a problem retrieving your pre-order information (code -2). Please contact support.";
                    Logger.SystemEventLog.WriteException("Vellevan Server, Version 0.1.0", errorMsg, ex);
                    Response.Redirect("ErrorPage.aspx?msg=" + HttpUtility.HtmlAttributeEncode(errorMsg), false);
                    return;
                }

                // change label if personalizedsection.

                if (String.IsNullOrWhiteSpace(ProductDescription.Text))
                {
                    // The labels are filled only while empty because, with view state enabled,
                    // they keep their text across postbacks and would otherwise list each product
                    // twice. Each row adds one line to both labels, e.g. two rows give "Book<br
                    // />Section<br />" and "1<br />1<br />".
                    for (int i = 0; i < orderList.Rows.Count; i++)
                    {
                        // The flag is compared as the string "1", and a single flagged row is
                        // enough to treat the whole order as a personalized section.
                        if (orderList.Rows[i]["isPersonalizedSection"].ToString() == "1") isPersonalizedSection = true;

                        this.ProductDescription.Text += orderList.Rows[i]["productDescription"].ToString() + "<br />";
                        this.OrderQuantity.Text += orderList.Rows[i]["itemQuantity"].ToString() + "<br />";
                    }
                }

                if (isPersonalizedSection)
                {
                    PreOrderTitle.InnerText = "Cancel Personalized Section";
                }

                // Items are bound only when the list is empty, so a postback keeps the reason the
                // user picked instead of rebinding over it.
                if (rblReason.Items.Count == 0)
                {
                    rblReason.DataBind();
                }
            }
        }

        /// <summary>
        /// Returns true only when the pre-order may be canceled. Otherwise it shows one of
        /// NotFound, TooLate or HasChilds and returns false, or redirects to the error page when
        /// the lookup throws. It is called before the form is shown and again just before the
        /// cancel is submitted.
        /// </summary>
        protected bool CheckStatus()
        {
            int status = 0;
            string childPreOrders = String.Empty;

            try
            {
                List<SqlParameter> queryParameters = new List<SqlParameter>();
                DataTable checkStatus = null;

                queryParameters.Add(new SqlParameter("@preOrderNumber", Request.QueryString["preOrderNumber"]));
                checkStatus = dbHelper.GetQueryDataTable("AcctMgmt_PreOrderCancelCheck",
                    queryParameters, 60, null, null);

                // Each row overwrites status, so the checks below use the last row's status, while
                // child links accumulate across all rows.
                foreach (DataRow row in checkStatus.Rows)
                {
                    // The value is unboxed to short, which only works for a 16-bit column; any
                    // other type or DBNull throws and ends in the catch below.
                    status = (short)row["status"];
                    // Each child link carries the current token and encodes the number once for
                    // the URL and once for the HTML text, so the customer can open and cancel each
                    // child pre-order in turn.
                    if (row["childPreOrder"] != String.Empty)
                        childPreOrders += "<a href=\"" + Pilot.Access["CancelPreOrderBaseURL"] + "?preOrderNumber=" 
                            + HttpUtility.UrlEncode(Convert.ToString(row["childPreOrder"])) + "&token=" + HttpUtility.UrlEncode(Request.QueryString["token"])
                            + "\">" + HttpUtility.HtmlEncode(Convert.ToString(row["childPreOrder"])) + "</a><br/>";
                }
            }
            catch (Exception ex)
            {
                errorMsg = "There was a problem retrieving your pre-order information (code -1). Please contact support.";
                Logger.SystemEventLog.WriteException("Vellevan Server, Version 0.1.0", errorMsg, ex);
                Response.Redirect("ErrorPage.aspx?msg=" + HttpUtility.HtmlAttributeEncode(errorMsg), false);
                return false;
            }

            // The order of checks decides which single label appears: child-canceled first, then
            // adviser-canceled, then outstanding child pre-orders.
            if (status == (int)UserProjectStorePreOrder.PreOrderStatus.ChildCanceled)
            {
                NotFound.Visible = true;
                return false;
            }
            else if (status == (int)UserProjectStorePreOrder.PreOrderStatus.AdviserCanceled)
            {
                TooLate.Visible = true;
                return false;
            }
            else if (childPreOrders != String.Empty)
            {
                // The %childPreOrders% marker in the label's own text is replaced by the built
                // link list.
                HasChilds.Text = HasChilds.Text.Replace("%childPreOrders%", childPreOrders);
                HasChilds.Visible = true;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Handles the cancel button in a fixed order: validate input, check status again, read
        /// final amounts, cancel in the database, refund, cancel tax, then email and show the
        /// result. Once CSI_SetPreOrderCancel returns 0 nothing here reverses it; later refund
        /// problems only change which label is shown.
        /// </summary>
        protected void SubmitCancel(object sender, EventArgs e)
        {
            bool isRefundSub = false;
            bool isReorder = false;
            ReasonMsg.Visible = false;

            // Page_Load may already have started a redirect without ending the response, or
            // authentication may not have succeeded; either way the handler stops before touching
            // the order.
            if (Response.IsRequestBeingRedirected || !isAuthenticated) return;

            if (!Page.IsValid)
            {
                return;
            }
            // status = 7 requires the use of a textbox
            if (rblReason.SelectedValue == "7" && string.IsNullOrWhiteSpace(txtReason.Text))
            {
                ReasonMsg.Visible = true;
                return;
            }

            // The form is hidden from here on; each later outcome shows its own label or
            // redirects.
            ConfirmCancel.Visible = false;

            // re-check status here, in case a CSI pushes a product for this pre-order while our customer is viewing this page
            if (!CheckStatus())
                return;

            DataRow row = null;
            string paymentResult = null;
            string paymentGateway = null;
            float totalDiscount = 0;
            string ccNumber = null;

            // get pre-order information
            try
            {
                List<SqlParameter> queryParameters = new List<SqlParameter>();
                queryParameters.Add(new SqlParameter("@preOrderNumber", Request.QueryString["preOrderNumber"]));
                // A single row holds the amounts, payment data, names and addresses needed for the
                // refunds and the email.
                row = dbHelper.GetQueryDataRow("AcctMgmt_PreOrderCancelFinalInfo",
                    queryParameters, 60, null, null);
            }
            catch (Exception ex)
            {
                errorMsg = "There was a problem retrieving your pre-order information (code -4). Please contact support.";
                Logger.SystemEventLog.WriteException("Vellevan Server, Version 0.1.0", errorMsg, ex);
                Response.Redirect("ErrorPage.aspx?msg=" + HttpUtility.HtmlAttributeEncode(errorMsg), false);
                return;
            }

            // These casts unbox, so each column must already have the exact type: string for text
            // and float (SQL real) for the three amounts.
            paymentResult = (string)(row["paymentResult"]);
            firstName = (string)(row["billToFirstName"]);
            projectTitle = (string)(row["projectTitle"]);
            orderTotal = (float)(row["preOrderTotal"]);
            emailAddress = (string)(row["emailAddress"]);
            paymentGateway = (string)(row["paymentGateway"]);
            // Gift card plus promotion discount decides lblPromo below, e.g. 5.00 + 0 = 5.00 shows
            // it and 0 + 0 hides it.
            totalDiscount = (float)(row["giftCardAmount"]) + (float)(row["promotionDiscount"]);
            ccNumber = (string)(row["ccNumber"]);
            basePreOrderNumber = (string)(row["basePreOrderNumber"]);

            // cancel pre-order
            int result = 0;

            try
            {
                List<SqlParameter> queryParameters = new List<SqlParameter>();
                queryParameters.Add(new SqlParameter("@pOrderNumber", Request.QueryString["preOrderNumber"]));
                queryParameters.Add(new SqlParameter("@pComment", "User-submitted cancelation."));
                // Both flags are sent as bits set to false; the refunds are then carried out by
                // this page in SubmitRefunds after the cancel succeeds.
                queryParameters.Add(new SqlParameter("@pOverride", false) { SqlDbType = SqlDbType.Bit });
                queryParameters.Add(new SqlParameter("@pDoRefund", false) { SqlDbType = SqlDbType.Bit });
                // The reason id is the selected radio value; only for "7" is the trimmed free text
                // also sent as @pOtherReason.
                queryParameters.Add(DBHelper.NewParameter<string>("@pReasonID", rblReason.SelectedValue, false));
                // if reason is Other, write the value of the text box in the SP
                if (rblReason.SelectedValue == "7")
                {
                    queryParameters.Add(new SqlParameter("@pOtherReason", txtReason.Text.Trim()));
                }
                // A result code of 0 means the cancel went through; any other code, or an
                // exception, shows CancelFailed and stops before any refund is tried.
                result = dbHelper.GetQueryResultCode("CSI_SetPreOrderCancel",
                    queryParameters, 60, null, null);
            }
            catch (Exception ex)
            {
                CancelFailed.Visible = true;
                errorMsg = "Error cancelling pre-order " + Request.QueryString["preOrderNumber"];
                Logger.SystemEventLog.WriteException(
                    "Vellevan Server, Version 0.1.0",
                    errorMsg, ex);
                return;
            }

            if (result != 0)
            {
                CancelFailed.Visible = true;

                errorMsg = "Error cancelling pre-order " + Request.QueryString["preOrderNumber"] + 
                    " result code: " + result + ")";
                Logger.SystemEventLog.WriteMessage(
                    "Vellevan Server, Version 0.1.0",
                    errorMsg, EventLogEntryType.Error);
                return;
            }

            // submit refunds

            isRefundSub = SubmitRefunds(paymentResult, paymentGateway, ccNumber, out isRefundSub, out isReorder);

            // cancel tax
            if (originalPreOrder.UseTaxService())
            {
                // Tax cancellation runs whenever the order uses the tax service, whatever the
                // refund outcome, since the database cancel has already succeeded by this point.
                originalPreOrder.CancelTax();
            }

            // isRefundSub holds SubmitRefunds' return value, which is true only when every
            // reversal and every refund record succeeded; that assignment replaces the out value
            // written during the call.
            if (isRefundSub)
            {
                // Email goes out only on full refund success; failures inside ConfirmationEmail
                // are logged and do not change what the page shows.
                ConfirmationEmail(Request.QueryString["preOrderNumber"]);

                if (basePreOrderNumber != string.Empty)
                {
                    lblBasePreorder.Visible = true;
                    lblBasePreorder.Text = "<br/><strong>The original pre-ordered yearbook has not been canceled</strong>." +
                        "<br/><br/>To cancel the pre-ordered yearbook click <a href=\"" + Pilot.Access["CancelPreOrderBaseURL"] + "?preOrderNumber=" 
                            + HttpUtility.UrlEncode(basePreOrderNumber) + "&token=" + HttpUtility.UrlEncode(Request.QueryString["token"]) + "\">here</a><br/>";
                }

                // The %preOrderType% marker reads "Personalized section" when
                // isPersonalizedSection was set during this request, otherwise "Pre-Order".
                lblCancel0.Text = lblCancel0.Text.Replace("%preOrderType%", isPersonalizedSection ? "Personalized section" : "Pre-Order");
                lblCancel0.Visible = true;
                // lblRefund stays hidden when SubmitRefunds took its no-refund branch (total under
                // one cent or a payment result starting with "Vellevan").
                lblRefund.Visible = !isReorder;
                // The 0.009 threshold treats float amounts below one cent as zero.
                lblPromo.Visible = totalDiscount > 0.009f;
                lblCancel1.Visible = true;
            }
            else
            {
                // Shown when any reversal or any refund record failed, even though the pre-order
                // itself is already canceled.
                RefundFailed.Visible = true;
            }
        }

        /// <summary>
        /// Refunds the main payment, then each finalized personalized section and the cover stamp
        /// charge, each against its own payment result. Flags are combined with &amp;=, so one
        /// failure, such as a declined section refund after an approved main refund, makes the
        /// method return false while the other refunds stand.
        /// </summary>
        protected bool SubmitRefunds(string paymentResult, string paymentGateway, string ccNumber, out bool isRefundSuccess, out bool isReorder)
        {
            isRefundSuccess = false;
            isReorder = false;
            bool isRecordSub = false;

            // Because && binds tighter than ||, the test is total under one cent, or a non-empty
            // payment result starting with "Vellevan"; either way the main payment gets no
            // reversal and no record and counts as successful.
            if (orderTotal < 0.009 ||
                !String.IsNullOrEmpty(paymentResult) && paymentResult.StartsWith("Vellevan"))
            {
                isReorder = true;
                isRefundSuccess = true;
                isRecordSub = true;
            }
            else
            {
                string refundResult;
                // ReversePayment's out flag lands in isRecordSub, which RecordRefund stores as
                // status "A" or "F"; isRecordSub is then reused for whether that record was
                // written.
                isRefundSuccess = ReversePayment(paymentGateway, paymentResult, ccNumber, orderTotal, out isRecordSub, out refundResult);

                isRecordSub = RecordRefund(refundResult, isRecordSub);
            }

            // submit refunds for all personalized sections that have been finalized
            foreach (UserProjectStorePreOrderItem poItem in originalPreOrder.PreOrderItems)
            {
                // Only items with a finalized date and a positive personalized price carry their
                // own charge, so only those are reversed.
                if (poItem.FinalizedDate.HasValue && poItem.PersonalizedPrice > 0)
                {
                    bool isSectionRefundSuccess;
                    string sectionRefundResult;
                    isRefundSuccess &= ReversePayment(paymentGateway, poItem.PersonalizedPaymentResult, ccNumber, poItem.PersonalizedPrice, out isSectionRefundSuccess, out sectionRefundResult);

                    isRecordSub &= RecordRefund(sectionRefundResult, isSectionRefundSuccess);
                }
            }

            // submit refunds for all personalized covers that have been finalized
            if (originalPreOrder.CoverStampPrice > 0 && originalPreOrder.CoverStampPrice != null)
            {
                bool isCoverRefundSuccess;
                string coverRefundResult;
                // CoverStampPrice is nullable, and a lifted > 0 comparison with null is false, so
                // .Value is read only for a positive price.
                isRefundSuccess &= ReversePayment(paymentGateway, originalPreOrder.CoverStampPaymentResult, ccNumber, originalPreOrder.CoverStampPrice.Value, out isCoverRefundSuccess, out coverRefundResult);

                isRecordSub &= RecordRefund(coverRefundResult, isCoverRefundSuccess);
            }

            return (isRefundSuccess && isRecordSub);
        }

        /// <summary>
        /// Stores one refund attempt through CSI_SetPreOrderTotalRefund with status "A" for an
        /// approved refund and "F" otherwise, plus the gateway response. Returns true whenever the
        /// call completes without an exception, whatever row count it reports. On an exception the
        /// refund result goes into the logged message so the gateway response is still kept.
        /// </summary>
        protected bool RecordRefund(string refundResult, bool isRefundSuccess)
        {
            try
            {
                List<SqlParameter> queryParameters = new List<SqlParameter>();
                queryParameters.Add(new SqlParameter("@pOrderNumber", Request.QueryString["preOrderNumber"]));
                queryParameters.Add(new SqlParameter("@pComment", "User-submitted cancelation."));
                queryParameters.Add(new SqlParameter("@pChargeable", false) { SqlDbType = SqlDbType.Bit });
                queryParameters.Add(new SqlParameter("@pRefundResult", refundResult));
                queryParameters.Add(new SqlParameter("@pStatus", isRefundSuccess ? "A" : "F"));
                queryParameters.Add(new SqlParameter("@pCancellationReasonID", rblReason.SelectedValue));
                dbHelper.GetQueryRowCount("CSI_SetPreOrderTotalRefund",
                    queryParameters, 60, null, null);

                return true;
            }
            catch (Exception ex)
            {
                errorMsg = "Error recording refund data for pre-order " + 
                    Request.QueryString["preOrderNumber"] + " (refund result: " + refundResult + ")";
                Logger.SystemEventLog.WriteException(
                    "Vellevan Server, Version 0.1.0",
                    errorMsg, ex);
                return false;
            }
        }

        /// <summary>
        /// Picks a refund path from the gateway and the shape of paymentResult and returns true
        /// only for a confirmed refund, with the same value in isRefundSuccess and the gateway
        /// response in refundResult. Exceptions are logged and yield false, e.g. a null
        /// paymentResult outside the eCheck case makes Regex.IsMatch throw ArgumentNullException.
        /// </summary>
        protected bool ReversePayment(string paymentGateway, string paymentResult, string ccNumber, float amount, out bool isRefundSuccess, out string refundResult)
        {
            isRefundSuccess = false;
            refundResult = string.Empty;

            // The three patterns come from GetPaymentBridge; the transaction id is capture group 1
            // of whichever pattern matches.
            Regex ccIdRegex = new Regex(GetPaymentBridge.CCIdRegex);
            Regex ppIdRegex = new Regex(GetPaymentBridge.PPIdRegex);
            Regex btIdRegex = new Regex(GetPaymentBridge.BTIdRegex);

            try
            {
                // eCheck payments are checked first and never refunded here; the empty result and
                // false flag are what RecordRefund then stores with status "F".
                if (paymentGateway == ECheckPaymentProviderFactory.Current.PaymentGateway)
                { } // isRefundSuccess already false and refundResult empty

                else if (ccIdRegex.IsMatch(paymentResult))
                {
                    // The card pattern is tried before the BrainTree and PayPal patterns, so a
                    // result that matches several takes the first path. Gateway "WF" uses
                    // AuthorizeNetBridge; every other code goes to VerisignBridge, which receives
                    // that code.
                    PaymentBridge bridge = null;
                    string transactionId = ccIdRegex.Match(paymentResult).Groups[1].Value;

                    switch (paymentGateway)
                    {
                        case "WF":
                            bridge = new AuthorizeNetBridge();
                            break;

                        default:
                            bridge = new VerisignBridge(paymentGateway);
                            break; // load a default bridge as a fallback
                    }

                    bridge.MakeOneTimeRefund(transactionId, (short)ProductType.Yearbook, Convert.ToDouble(amount), ccNumber);
                    refundResult = bridge.ResponseMessage;
                    // A card refund counts as successful only when the bridge response begins with
                    // "Approved:"; the full text is kept for RecordRefund.
                    isRefundSuccess = refundResult.StartsWith("Approved:");
                }
                else if (btIdRegex.IsMatch(paymentResult))
                {
                    string transactionId = btIdRegex.Match(paymentResult).Groups[1].Value;
                    // The pre-order's processor flag is passed to the bridge, and the response
                    // text comes back through refundResult by ref.
                    BrainTreeBridge bridge = new BrainTreeBridge(originalPreOrder.isYearbookPaymentProcessor);
                    isRefundSuccess = bridge.SubmitRefund(transactionId, ref refundResult);

                    // Declined BrainTree and PayPal refunds are logged as warnings with the
                    // response, apart from exceptions, which the catch logs as errors.
                    if (!isRefundSuccess)
                    {
                        Logger.SystemEventLog.WriteMessage(
                            "Vellevan Server, Version 0.1.0",
                            "Braintree refund failure. Response:\r\n" + refundResult,
                            EventLogEntryType.Warning);
                    }
                }
                else if (ppIdRegex.IsMatch(paymentResult))
                {
                    string transactionId = ppIdRegex.Match(paymentResult).Groups[1].Value;
                    PayPalBridge bridge = new PayPalBridge(originalPreOrder.isYearbookPaymentProcessor);
                    // The PayPal bridge also receives the pre-order number along with the
                    // transaction id.
                    isRefundSuccess = bridge.SubmitRefund(transactionId, Request.QueryString["preOrderNumber"], ref refundResult);

                    if (!isRefundSuccess)
                    {
                        Logger.SystemEventLog.WriteMessage(
                            "Vellevan Server, Version 0.1.0",
                            "PayPal refund failure. Response:\r\n" + refundResult,
                            EventLogEntryType.Warning);
                    }
                }
            }
            catch (Exception ex)
            {
                errorMsg = "Error submitting refund for pre-order " + Request.QueryString["preOrderNumber"];
                Logger.SystemEventLog.WriteException(
                    "Vellevan Server, Version 0.1.0",
                    errorMsg, ex);
            }

            // A paymentResult that matches none of the patterns falls through every branch and
            // returns false with an empty refundResult.
            return isRefundSuccess;
        }

        /// <summary>
        /// Builds the HTML cancellation email from a template and queues it for the customer, plus
        /// a second copy for finance on eCheck orders. It relies on firstName, emailAddress and
        /// originalPreOrder being set earlier in the request. StringBuilder.Replace swaps every
        /// occurrence of a marker and does nothing for markers the template lacks. Exceptions are
        /// only logged.
        /// </summary>
        protected virtual void ConfirmationEmail(string orderNumber)
        {
            try
            {
                StringBuilder message = new StringBuilder(StringHelper.ReadAllText("EmailTemplates/preorder_cancellation_confirmation_email.htm"));

                message.Replace("[first name]", firstName);
                message.Replace("[order number]", orderNumber);
                message.Replace("[order date]", originalPreOrder.CreationTimeStamp.ToLongDateString());
                message.Replace("[order time]", originalPreOrder.CreationTimeStamp.ToShortTimeString());
                message.Replace("[project title]", originalPreOrder.ProjectTitle);
                // A non-null BrandID shows the white-label block and hides the default logo
                // through inline display styles; a null BrandID does the reverse.
                message.Replace("[whiteLabel]", (originalPreOrder.BrandID != null)
                    ? "" : "display: none;");
                message.Replace("[logoVisibility]", (originalPreOrder.BrandID != null)
                    ? "display: none;" : "");
                // The deadline sentence fills its marker only when a project store was found;
                // otherwise the marker is replaced with an empty string.
                message.Replace("<!-- deadline info -->", (projectStore != null)
                    ? string.Format("If you plan to re-order, please do so before {0}, which is the estimated order date as set by the book's adviser.", projectStore.preorderDeadline.ToLongDateString())
                    : string.Empty);

                // get brand related info
                BrandEmailInfo brandInfo = EmailHelper.GetBrandEmailInfo(originalPreOrder.BrandID);

                // Brand info supplies the company details, links, logo, and the sender and BCC
                // addresses used further down.
                message.Replace("[company]", brandInfo.CompanyName);
                message.Replace("[companyLine1]", brandInfo.AddressLine1);
                message.Replace("[companyLine2]", brandInfo.AddressLine2);
                message.Replace("[companyPhone]", brandInfo.Phone);
                message.Replace("[orderStatusURL]", brandInfo.OrderStatusURL);
                message.Replace("[supportURL]", brandInfo.SupportURL);
                message.Replace("[logoPath]", brandInfo.LogoPath);
                message.Replace("[logoURL]", brandInfo.WebURL);

                StringBuilder preOrderItems = new StringBuilder();
                // Each item becomes one six-cell row (ship-to name, title with product, finalized
                // state, quantity, unit price, line total) followed by a spacer row whose colspan
                // of 6 matches those cells.
                foreach (UserProjectStorePreOrderItem poItem in originalPreOrder.PreOrderItems)
                {
                    preOrderItems.Append("<tr>");
                    preOrderItems.Append(
                        string.Format(
                            "<td valign=\"top\" align=\"center\"><div style=\"font-family: Arial, serif;color:#666666;font-size:12px;\">{0} {1}</div></td>",
                            originalPreOrder.ShipToFirstName,
                            originalPreOrder.ShipToLastName));
                    preOrderItems.Append(
                        string.Format(
                            "<td valign=\"top\" align=\"center\"><div style=\"font-family: Arial, serif;color:#666666;font-size:12px;\">{0} ({1})</div></td>",
                            originalPreOrder.ProjectTitle, poItem.ProductDescription));
                    preOrderItems.Append(
                        string.Format(
                            "<td valign=\"top\" align=\"center\"><div style=\"font-family: Arial, serif;color:#666666;font-size:12px;\">{0}</div></td>",
                            (poItem.FinalizedDate.HasValue) ? "Finalized" : "Not Finalized"));
                    preOrderItems.Append(
                        string.Format(
                            "<td valign=\"top\" align=\"center\"><div style=\"font-family: Arial, serif;color:#666666;font-size:12px;\">{0}</div></td>",
                            poItem.ItemQuantity));
                    // Prices are rounded to two places and formatted with F2, e.g. 19.5 prints as
                    // "$19.50".
                    preOrderItems.Append(
                        string.Format(
                            "<td valign=\"top\" align=\"center\"><div style=\"font-family: Arial, serif;color:#666666;font-size:12px;\">${0}</div></td>",
                            Math.Round(poItem.GetItemPrice(), 2).ToString("F2")));
                    preOrderItems.Append(
                        string.Format(
                            "<td valign=\"top\" align=\"center\"><div style=\"font-family: Arial, serif;color:#666666;font-size:12px;\">${0}</div></td>",
                            Math.Round(poItem.ItemTotal, 2).ToString("F2")));

                    preOrderItems.Append("</tr>");
                    preOrderItems.Append("<tr><td height=\"10\" colspan=\"6\"></td></tr>");
                }

                message.Replace("<!-- [Line Items] -->", preOrderItems.ToString());

                message.Replace("[subtotal]", originalPreOrder.GetSubTotal().ToString("0.00"));
                message.Replace("[shipping]", originalPreOrder.PreOrderShippingTotal.ToString("0.00"));
                // The tax line adds tax and international surcharge together, which is why the
                // label reads "Tax/Intl.charges:".
                message.Replace("[tax]", (originalPreOrder.PreOrderTaxTotal + originalPreOrder.PreOrderInternationalSurchargeTotal).ToString("0.00"));
                message.Replace("[taxlabel]", "Tax/Intl.charges:");

                // Each positive amount among CouponDiscount, PicabucksAmount, PromotionDiscount
                // and GiftCardAmount adds its own "Discounts:" row shown as a negative; zero
                // amounts add nothing.
                StringBuilder discounts = new StringBuilder();
                if (originalPreOrder.CouponDiscount > 0)
                {
                    discounts.Append("<tr>");
                    discounts.Append("<td width=\"80\" valign=\"middle\" align=\"right\">");
                    discounts.Append("<div style=\"font-family: Arial, serif;color:#000000;font-size:12px;margin:2px\">");
                    discounts.Append("Discounts:");
                    discounts.Append("</div>");
                    discounts.Append("</td>");
                    discounts.Append("<td width=\"80\" valign=\"middle\" align=\"right\">");
                    discounts.Append("<div style=\"font-family: Arial, serif;color:#ff0000;font-size:12px;margin:2px\">");
                    discounts.Append("-$");
                    discounts.Append(originalPreOrder.CouponDiscount.ToString("0.00"));
                    discounts.Append("</div>");
                    discounts.Append("</td>");
                    discounts.Append("</tr>");
                }

                if (originalPreOrder.PicabucksAmount > 0)
                {
                    discounts.Append("<tr>");
                    discounts.Append("<td width=\"80\" valign=\"middle\" align=\"right\">");
                    discounts.Append("<div style=\"font-family: Arial, serif;color:#000000;font-size:12px;margin:2px\">");
                    discounts.Append("Discounts:");
                    discounts.Append("</div>");
                    discounts.Append("</td>");
                    discounts.Append("<td width=\"80\" valign=\"middle\" align=\"right\">");
                    discounts.Append("<div style=\"font-family: Arial, serif;color:#ff0000;font-size:12px;margin:2px\">");
                    discounts.Append("-$");
                    discounts.Append(originalPreOrder.PicabucksAmount.ToString("0.00"));
                    discounts.Append("</div>");
                    discounts.Append("</td>");
                    discounts.Append("</tr>");
                }

                if (originalPreOrder.PromotionDiscount > 0)
                {
                    discounts.Append("<tr>");
                    discounts.Append("<td width=\"80\" valign=\"middle\" align=\"right\">");
                    discounts.Append("<div style=\"font-family: Arial, serif;color:#000000;font-size:12px;margin:2px\">");
                    discounts.Append("Discounts:");
                    discounts.Append("</div>");
                    discounts.Append("</td>");
                    discounts.Append("<td width=\"80\" valign=\"middle\" align=\"right\">");
                    discounts.Append("<div style=\"font-family: Arial, serif;color:#ff0000;font-size:12px;margin:2px\">");
                    discounts.Append("-$");
                    discounts.Append(originalPreOrder.PromotionDiscount.ToString("0.00"));
                    discounts.Append("</div>");
                    discounts.Append("</td>");
                    discounts.Append("</tr>");
                }

                if (originalPreOrder.GiftCardAmount > 0)
                {
                    discounts.Append("<tr>");
                    discounts.Append("<td width=\"80\" valign=\"middle\" align=\"right\">");
                    discounts.Append("<div style=\"font-family: Arial, serif;color:#000000;font-size:12px;margin:2px\">");
                    discounts.Append("Discounts:");
                    discounts.Append("</div>");
                    discounts.Append("</td>");
                    discounts.Append("<td width=\"80\" valign=\"middle\" align=\"right\">");
                    discounts.Append("<div style=\"font-family: Arial, serif;color:#ff0000;font-size:12px;margin:2px\">");
                    discounts.Append("-$");
                    discounts.Append(originalPreOrder.GiftCardAmount.ToString("0.00"));
                    discounts.Append("</div>");
                    discounts.Append("</td>");
                    discounts.Append("</tr>");
                }

                message.Replace("<!-- Order Discounts] -->", discounts.ToString());
                message.Replace("[total]", originalPreOrder.PreOrderTotal.ToString("0.00"));

                UserEmail email = new UserEmail();

                // eCheck is detected by comparing the order's gateway with the current eCheck
                // provider's gateway, the same test ReversePayment uses to skip refunds.
                bool isECheck = (originalPreOrder.PaymentGateway == ECheckPaymentProviderFactory.Current.PaymentGateway);

                Account account = new Account();
                account.GetAccountByID(originalPreOrder.AccountID);

                string supportEmail = account.GetPilotKey("supportEmail", account.brandID);

                email.accountID = Guid.Parse(originalPreOrder.AccountID);
                email.bodyText = message.ToString();
                email.creationTimestamp = DateTime.Now;
                email.fromAddress = brandInfo.FromEmail;
                email.htmlBody = true;
                email.subject = "Order Cancelled";
                email.toAddresses = emailAddress;
                // BCC starts from the YearbookBCCEmail setting, and the brand's BCC is appended
                // with a semicolon when the brand has one.
                string bccAddress = Pilot.Access["YearbookBCCEmail"];
                if(!String.IsNullOrEmpty(brandInfo.BCCEmail))
                    bccAddress = String.Join(";", bccAddress, brandInfo.BCCEmail);
                email.bccAddresses = bccAddress;
                email.emailType = "orderconf";
                email.QueueEmail();

                // The finance notice reuses the same email object, so it keeps the body, sender
                // and BCC of the customer email and changes only subject and recipient.
                if (isECheck)
                {
                    email.subject = "eCheck Order Canceled";
                    email.toAddresses = Pilot.Access["financeEmail"];
                    email.QueueEmail();
                }
            }
            catch (Exception ex)
            {
                Logger.SystemEventLog.WriteException(
                    "Vellevan Server, Version 0.1.0",
                    "Error sending cancellation confirmation email", ex);
            }
        }
    }
}
