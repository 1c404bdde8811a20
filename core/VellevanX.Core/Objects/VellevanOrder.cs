/*
 * Loads an order and its items and cancels it in one of two ways. CancelOrder reports details
 * through out parameters; Cancel wraps it in a ServiceResult for the orders API. Cancel first asks
 * a check procedure whether the order may still be cancelled, using the order number GetOrder
 * stored. CancelOrder then reloads the order itself, cancels it with a stored procedure, refunds
 * through the payment bridge and records the refund. The private payment fields are set only by
 * GetOrder and read only by CancelOrder.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using VellevanX.Core.Helpers;
using VellevanX.Core.Utility;

namespace VellevanX.Core.Objects
{
    /// <summary>Which gateway takes eCheck payments (the ECheckPaymentGateway setting); eChecks are refunded by finance, not here.</summary>
    public class ECheckPaymentProviderFactory
    {
        /// <summary>
        /// Returns a new, stateless instance on every access.
        /// </summary>
        public static ECheckPaymentProviderFactory Current { get { return new ECheckPaymentProviderFactory(); } }

        /// <summary>
        /// Read from settings on each access rather than kept here.
        /// </summary>
        public string PaymentGateway { get { return Pilot.Access["ECheckPaymentGateway"]; } }
    }

    /// <summary>What a cancellation through the orders API came to.</summary>
    public class ServiceResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
    }

    /// <summary>An order (tables VellevanOrder and VellevanOrderItem) and its cancellation.</summary>
    public class VellevanOrder
    {
        /// <summary>
        /// AcctMgmt_OrderCancelCheck returns this when cancelling may go ahead; Cancel also maps 0
        /// and -1 to their own messages.
        /// </summary>
        private const int CancelCheckOK = 1;
        /// <summary>
        /// One DBHelper for every instance.
        /// </summary>
        private static readonly DBHelper db = new DBHelper("VellevanX", "default");

        /// <summary>
        /// Set by GetOrder; Cancel passes it to the check procedure, so it is null until GetOrder
        /// has succeeded.
        /// </summary>
        private string orderNumber;
        /// <summary>
        /// These private values feed only CancelOrder's refund call and its out parameters.
        /// </summary>
        private string paymentResult;
        private string ccNumber;
        private string billToFirstName;
        private string emailAddress;

        public List<VellevanOrderItem> OrderItems { get; private set; }
        /// <summary>
        /// Same list instance as OrderItems, not a copy.
        /// </summary>
        public List<VellevanOrderItem> OrderItemList { get { return OrderItems; } }
        public int? BrandID { get; private set; }
        public string BrandDisplayName { get; private set; }
        public DateTime CreationTimeStamp { get; private set; }
        public float ShippingTotal { get; private set; }
        public float TaxesTotal { get; private set; }
        public float InternationalSurchargeTotal { get; private set; }
        public float CouponDiscount { get; private set; }
        public float PicabucksAmount { get; private set; }
        public float PromotionDiscount { get; private set; }
        public float GiftCardAmount { get; private set; }
        public float OrderTotal { get; private set; }
        public string PaymentGateway { get; private set; }
        public Guid AccountID { get; private set; }
        public bool isYearbookPaymentProcessor { get; private set; }

        public float GetSubTotal()
        {
            // Items only: price times quantity summed, without shipping, taxes, surcharge or
            // discounts. Throws until GetOrder has loaded items.
            return OrderItems.Sum(item => item.ItemTotal);
        }

        /// <summary>Loads the order and its items; false when there is no such order.</summary>
        public bool GetOrder(string orderNumber)
        {
            List<SqlParameter> parameters = new List<SqlParameter> { DBHelper.NewParameter("@orderNumber", orderNumber) };
            DataRow row = db.GetQueryDataRow("VellevanOrderGet", parameters);
            if (row == null)
                return false;
            // Fields are overwritten on each successful load; a failed load leaves the previous
            // order's values.
            this.orderNumber = orderNumber;
            BrandID = row["brandID"] as int?;
            BrandDisplayName = row["brandDisplayName"] as string;
            CreationTimeStamp = (DateTime)row["creationTimestamp"];
            // Direct casts throw on DBNull and need single-precision columns; only brandID and
            // brandDisplayName may be null.
            ShippingTotal = (float)row["shippingTotal"];
            TaxesTotal = (float)row["taxesTotal"];
            InternationalSurchargeTotal = (float)row["internationalSurchargeTotal"];
            CouponDiscount = (float)row["couponDiscount"];
            PicabucksAmount = (float)row["picabucksAmount"];
            PromotionDiscount = (float)row["promotionDiscount"];
            GiftCardAmount = (float)row["giftCardAmount"];
            OrderTotal = (float)row["orderTotal"];
            PaymentGateway = (string)row["paymentGateway"];
            paymentResult = (string)row["paymentResult"];
            ccNumber = (string)row["ccNumber"];
            billToFirstName = (string)row["billToFirstName"];
            emailAddress = (string)row["emailAddress"];
            // The account id is stored as text; new Guid throws FormatException when it is not a
            // GUID string.
            AccountID = new Guid((string)row["accountID"]);
            isYearbookPaymentProcessor = (bool)row["isYearbookPaymentProcessor"];
            OrderItems = db.GetQueryDataTable("VellevanOrderItemsGet", new List<SqlParameter> { DBHelper.NewParameter("@orderNumber", orderNumber) })
                .Rows.Cast<DataRow>().Select(item => new VellevanOrderItem(item)).ToList();
            return true;
        }

        /// <summary>
        /// Cancels the order with the customer's reason and refunds its payment (nothing to refund when it cost nothing or
        /// was paid with credits: notRefundable). False, with errorMsg, when it could not be cancelled or refunded.
        /// </summary>
        public bool CancelOrder(string orderNumber, string reasonValue, string otherReason, out float promoDiscount, out bool notRefundable,
            out string emailAddress, out string projectTitle, out string firstName, out float orderTotal, out string errorMsg)
        {
            // Every out parameter gets a default first, because the method can return before the
            // order is found.
            promoDiscount = 0;
            notRefundable = false;
            emailAddress = projectTitle = firstName = errorMsg = string.Empty;
            orderTotal = 0;
            // The order is reloaded here, so the instance's fields describe this orderNumber even
            // if the instance held another order before.
            if (!GetOrder(orderNumber))
            {
                errorMsg = "Order " + orderNumber + " was not found.";
                return false;
            }
            // The comment and flags are fixed; only the order number and the two reasons come from
            // the caller.
            List<SqlParameter> parameters = new List<SqlParameter>
            {
                DBHelper.NewParameter("@pOrderNumber", orderNumber),
                DBHelper.NewParameter("@pComment", "User-submitted cancelation."),
                DBHelper.NewParameter("@pChargeable", false),
                DBHelper.NewParameter("@pBeforePrinting", 1),
                DBHelper.NewParameter("@pOverride", false),
                DBHelper.NewParameter("@pDoRefund", true),
                DBHelper.NewParameter("@pReasonID", reasonValue),
                DBHelper.NewParameter("@pOtherReason", otherReason, true)
            };
            // A non-zero result code means the order was not cancelled; nothing is refunded and
            // the outputs keep their defaults.
            if (db.GetQueryResultCode("CSI_SetCancel", parameters) != 0)
            {
                errorMsg = "Order " + orderNumber + " could not be cancelled.";
                return false;
            }
            // The outputs are filled only once the cancellation has gone through.
            promoDiscount = PromotionDiscount;
            emailAddress = this.emailAddress;
            // The project title comes from the first item; an order without items gives an empty
            // title.
            projectTitle = OrderItems.Count > 0 ? OrderItems[0].ProjectTitleDisplay : string.Empty;
            firstName = billToFirstName;
            orderTotal = OrderTotal;
            // Example: a total of 0.005 is under 0.009 and counts as nothing paid; a payment
            // result starting with "Vellevan" also skips the refund.
            notRefundable = OrderTotal < 0.009 || paymentResult.StartsWith("Vellevan");

            string refundResult = string.Empty;
            // `||` skips the gateway call when notRefundable, leaving refundResult empty and
            // refunded true. The product type is Yearbook when SKUUtil.IsYearbook accepts the
            // first item's SKU, otherwise Photo, and also Photo when there are no items.
            bool refunded = notRefundable || GetPaymentBridge.Refund(PaymentGateway, paymentResult, ccNumber, OrderTotal,
                (short)(OrderItems.Count > 0 && SKUUtil.IsYearbook(OrderItems[0].VellevanSKU) ? ProductType.Yearbook : ProductType.Photo),
                isYearbookPaymentProcessor, orderNumber, out refundResult);
            // The refund record is written after every successful cancellation. Its status is A
            // when refunded or when nothing was refundable, and F when the gateway refund failed.
            List<SqlParameter> refund = new List<SqlParameter>
            {
                DBHelper.NewParameter("@pOrderNumber", orderNumber),
                DBHelper.NewParameter("@pComment", "User-submitted cancelation."),
                DBHelper.NewParameter("@pChargeable", false),
                DBHelper.NewParameter("@pRefundResult", refundResult),
                DBHelper.NewParameter("@pStatus", refunded ? "A" : "F"),
                DBHelper.NewParameter("@pCancellationReasonID", reasonValue)
            };
            // Its row count is not checked.
            db.GetQueryRowCount("CSI_SetTotalRefund", refund);
            // The message carries the gateway's refundResult text.
            if (!refunded)
                errorMsg = "Order " + orderNumber + " was cancelled, but its refund failed: " + refundResult;
            // False here means the order stays cancelled; errorMsg tells this apart from a
            // cancellation that did not happen.
            return refunded;
        }

        /// <summary>Cancels the order (through the orders API) when it still may be: in production and under 30 minutes old.</summary>
        public ServiceResult Cancel(int cancellationReasonID, string reason)
        {
            // Uses the stored orderNumber, so GetOrder must have loaded the order first.
            int check = db.GetQueryScalar<int>("AcctMgmt_OrderCancelCheck", new List<SqlParameter> { DBHelper.NewParameter("@orderNumber", orderNumber) });
            if (check != CancelCheckOK)
            {
                // 0 means too late, -1 not found, and any other value besides CancelCheckOK a
                // generic failure.
                return new ServiceResult
                {
                    Success = false,
                    Message = check == 0 ? "This order can no longer be cancelled." : check == -1 ? "This order was not found." : "This order could not be cancelled."
                };
            }
            float promoDiscount, orderTotal;
            bool notRefundable;
            string email, title, first, errorMsg;
            // The free-text reason goes through only for reason ID 7; other IDs send an empty
            // string.
            bool cancelled = CancelOrder(orderNumber, cancellationReasonID.ToString(), cancellationReasonID == 7 ? reason : string.Empty,
                out promoDiscount, out notRefundable, out email, out title, out first, out orderTotal, out errorMsg);
            // CancelOrder's detail outputs are dropped; only success and the message reach the
            // caller.
            return new ServiceResult { Success = cancelled, Message = cancelled ? "Order " + orderNumber + " is cancelled." : errorMsg };
        }
    }

    public class VellevanOrderItem
    {
        /// <summary>
        /// A null projectTitle becomes an empty string, so ProjectTitleDisplay is never null. The
        /// ship-to columns may be null, and the direct casts throw on DBNull.
        /// </summary>
        internal VellevanOrderItem(DataRow row)
        {
            VellevanSKU = (string)row["vellevanSku"];
            ShipToFirstName = row["shipToFirstName"] as string;
            ShipToLastName = row["shipToLastName"] as string;
            ShipToCountry = row["shipToCountry"] as string;
            ProjectTitleDisplay = row["projectTitle"] as string ?? string.Empty;
            ProductDescription = (string)row["productDescription"];
            OrderQuantity = (int)row["orderQuantity"];
            itemPrice = (float)row["itemPrice"];
        }

        /// <summary>
        /// Exposed only through GetItemPrice and ItemTotal.
        /// </summary>
        private readonly float itemPrice;

        public string VellevanSKU { get; private set; }
        public string ShipToFirstName { get; private set; }
        public string ShipToLastName { get; private set; }
        public string ShipToCountry { get; private set; }
        public string ProjectTitleDisplay { get; private set; }
        public string ProductDescription { get; private set; }
        public int OrderQuantity { get; private set; }

        public float GetItemPrice()
        {
            return itemPrice;
        }

        /// <summary>
        /// Price times quantity: 3 prints at 4.50 give 13.50.
        /// </summary>
        public float ItemTotal { get { return itemPrice * OrderQuantity; } }
    }

    public enum SiteID { Yearbook = 2 }

    /// <summary>Product lines, as the gateways are told on a refund.</summary>
    public enum ProductType : short { Photo = 1, Yearbook = 2 }
}
