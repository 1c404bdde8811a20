/*
 * Loads a yearbook pre-order and its item rows, and cancels it, refunding each charge through the
 * payment bridge and recording every refund attempt. GetPreOrder must run first: it sets the
 * private pre-order number, the totals, the gateway and the item list that Cancel, RefundAndRecord
 * and CancelTax read. Cancel checks status and child pre-orders, then cancels through a stored
 * procedure with refunds turned off there. It then refunds the main total, each finalized
 * personalized section and the cover stamp itself. Last, it cancels the tax when the pre-order
 * used the tax service.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using VellevanX.Core.Helpers;
using VellevanX.Core.Utility;

namespace VellevanX.Core.Objects
{
    /// <summary>A yearbook pre-order (tables PreOrder and PreOrderItem) and its cancellation.</summary>
    public class UserProjectStorePreOrder
    {
        /// <summary>Statuses that stop a cancellation (see table PreOrder).</summary>
        public enum PreOrderStatus { ChildCanceled = 3, AdviserCanceled = 4 }

        private static readonly DBHelper db = new DBHelper("VellevanX", "default");

        /// <summary>
        /// Set only by GetPreOrder; every later query and refund call keys on it.
        /// </summary>
        private string preOrderNumber;
        /// <summary>
        /// Read from the pre-order row and exposed through UseTaxService.
        /// </summary>
        private bool usesTaxService;

        public int? ProjectPK { get; private set; }
        public List<UserProjectStorePreOrderItem> PreOrderItems { get; private set; }
        public float? CoverStampPrice { get; private set; }
        public string CoverStampPaymentResult { get; private set; }
        public bool isYearbookPaymentProcessor { get; private set; }
        public DateTime CreationTimeStamp { get; private set; }
        public string ProjectTitle { get; private set; }
        public int? BrandID { get; private set; }
        public string ShipToFirstName { get; private set; }
        public string ShipToLastName { get; private set; }
        public float PreOrderShippingTotal { get; private set; }
        public float PreOrderTaxTotal { get; private set; }
        public float PreOrderInternationalSurchargeTotal { get; private set; }
        public float CouponDiscount { get; private set; }
        public float PicabucksAmount { get; private set; }
        public float PromotionDiscount { get; private set; }
        public float GiftCardAmount { get; private set; }
        public float PreOrderTotal { get; private set; }
        public string PaymentGateway { get; private set; }
        public string AccountID { get; private set; }

        public float GetSubTotal()
        {
            // Only item price times quantity is summed; shipping, tax, surcharge, discounts and
            // personalized prices are left out. Throws until GetPreOrder has filled PreOrderItems.
            return PreOrderItems.Sum(item => item.ItemTotal);
        }

        /// <summary>Loads the pre-order and its items; false when there is no such pre-order.</summary>
        public bool GetPreOrder(string preOrderNumber)
        {
            DataRow row = db.GetQueryDataRow("PreOrderGet", Number(preOrderNumber));
            if (row == null)
                return false;
            this.preOrderNumber = preOrderNumber;
            // The as-casts give null when a column is DBNull or of another type, while the direct
            // casts below throw on DBNull, so those columns must hold values.
            ProjectPK = row["projectPK"] as int?;
            CoverStampPrice = row["coverStampPrice"] as float?;
            CoverStampPaymentResult = row["coverStampPaymentResult"] as string;
            isYearbookPaymentProcessor = (bool)row["isYearbookPaymentProcessor"];
            usesTaxService = (bool)row["usesTaxService"];
            CreationTimeStamp = (DateTime)row["creationTimestamp"];
            ProjectTitle = row["projectTitle"] as string;
            BrandID = row["brandID"] as int?;
            ShipToFirstName = row["shipToFirstName"] as string;
            ShipToLastName = row["shipToLastName"] as string;
            // Unboxing to float needs the column to come back as a single-precision value; a
            // double would throw.
            PreOrderShippingTotal = (float)row["shippingTotal"];
            PreOrderTaxTotal = (float)row["taxTotal"];
            PreOrderInternationalSurchargeTotal = (float)row["internationalSurchargeTotal"];
            CouponDiscount = (float)row["couponDiscount"];
            PicabucksAmount = (float)row["picabucksAmount"];
            PromotionDiscount = (float)row["promotionDiscount"];
            GiftCardAmount = (float)row["giftCardAmount"];
            PreOrderTotal = (float)row["preOrderTotal"];
            PaymentGateway = (string)row["paymentGateway"];
            AccountID = (string)row["accountID"];
            // Items come from a second query; each row becomes a UserProjectStorePreOrderItem.
            PreOrderItems = db.GetQueryDataTable("PreOrderItemsGet", Number(preOrderNumber)).Rows.Cast<DataRow>()
                .Select(item => new UserProjectStorePreOrderItem(item)).ToList();
            return true;
        }

        /// <summary>Whether the pre-order's tax was worked out by the tax service (and so must be cancelled there).</summary>
        public bool UseTaxService()
        {
            return usesTaxService;
        }

        /// <summary>Tells the tax service (the TaxServiceURL setting) that the pre-order's tax is cancelled.</summary>
        public bool CancelTax()
        {
            // The WebClient is disposed after the one upload; a failed request throws out of
            // UploadValues rather than making this return false.
            using (WebClient client = new WebClient())
            {
                // The total is formatted with two decimals and the invariant culture, so 12.5 is
                // sent as "12.50" whatever the server's culture.
                client.UploadValues(Pilot.Access["TaxServiceURL"], new System.Collections.Specialized.NameValueCollection
                {
                    { "document", preOrderNumber }, { "total", PreOrderTotal.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) }
                });
            }
            return true;
        }

        /// <summary>
        /// Cancels the pre-order (through the orders API) unless its status or an open child pre-order stops it, refunds
        /// what was charged (the pre-order, finalized personalized sections, the cover stamp) and cancels its tax.
        /// </summary>
        public ServiceResult Cancel(int cancellationReasonID, string reason)
        {
            // Any row with a stopping status or a non-empty child pre-order ends the cancellation
            // before anything is changed.
            DataTable check = db.GetQueryDataTable("AcctMgmt_PreOrderCancelCheck", Number(preOrderNumber));
            // The status column is read as a 16-bit value and compared with the enum values 3 and
            // 4.
            if (check.Rows.Cast<DataRow>().Any(row => (short)row["status"] == (int)PreOrderStatus.ChildCanceled || (short)row["status"] == (int)PreOrderStatus.AdviserCanceled))
                return new ServiceResult { Success = false, Message = "This pre-order can no longer be cancelled." };
            if (check.Rows.Cast<DataRow>().Any(row => (string)row["childPreOrder"] != string.Empty))
                return new ServiceResult { Success = false, Message = "Cancel the pre-orders made for this one first." };

            // Refunds are off in the procedure (pDoRefund false) because this method refunds each
            // charge below. The free-text reason is sent only for reason ID 7, otherwise null.
            List<SqlParameter> parameters = new List<SqlParameter>
            {
                DBHelper.NewParameter("@pOrderNumber", preOrderNumber),
                DBHelper.NewParameter("@pComment", "User-submitted cancelation."),
                DBHelper.NewParameter("@pOverride", false),
                DBHelper.NewParameter("@pDoRefund", false),
                DBHelper.NewParameter("@pReasonID", cancellationReasonID.ToString()),
                DBHelper.NewParameter("@pOtherReason", cancellationReasonID == 7 ? reason : null, true)
            };
            // A non-zero result code stops before any refund is tried.
            if (db.GetQueryResultCode("CSI_SetPreOrderCancel", parameters) != 0)
                return new ServiceResult { Success = false, Message = "Pre-order " + preOrderNumber + " could not be cancelled." };

            // The payment result and card number used for every refund come from this row, read
            // after the cancellation, not from GetPreOrder.
            DataRow final = db.GetQueryDataRow("AcctMgmt_PreOrderCancelFinalInfo", Number(preOrderNumber));
            string paymentResult = (string)final["paymentResult"], ccNumber = (string)final["ccNumber"];
            // `&=` evaluates its right side even once refunded is false, so every later refund is
            // still attempted after one fails.
            bool refunded = true;
            // Totals under 0.009 count as nothing charged, so 0.005 is not refunded; payment
            // results starting with "Vellevan" are skipped too.
            if (!(PreOrderTotal < 0.009 || paymentResult.StartsWith("Vellevan")))
                refunded &= RefundAndRecord(paymentResult, ccNumber, PreOrderTotal, cancellationReasonID);
            // Only sections with a finalized date and a positive personalized price are refunded,
            // each with its own payment result.
            foreach (UserProjectStorePreOrderItem item in PreOrderItems.Where(i => i.FinalizedDate.HasValue && i.PersonalizedPrice > 0))
                refunded &= RefundAndRecord(item.PersonalizedPaymentResult, ccNumber, item.PersonalizedPrice, cancellationReasonID);
            // A null CoverStampPrice makes the lifted comparison false, so no stamp refund is
            // tried.
            if (CoverStampPrice > 0)
                refunded &= RefundAndRecord(CoverStampPaymentResult, ccNumber, CoverStampPrice.Value, cancellationReasonID);
            // The tax is cancelled whatever the refunds came to, since the pre-order is already
            // cancelled.
            if (UseTaxService())
                CancelTax();
            // Success false here means the pre-order is cancelled but a refund failed, unlike the
            // earlier returns where nothing was changed.
            return new ServiceResult
            {
                Success = refunded,
                Message = refunded ? "Pre-order " + preOrderNumber + " is cancelled." : "Pre-order " + preOrderNumber + " is cancelled, but a refund failed."
            };
        }

        /// <summary>
        /// Refunds one charge through the payment bridge, always as a yearbook product, then writes
        /// the outcome to the refund record: status A on success, F on failure. A failed attempt is
        /// therefore recorded too.
        /// </summary>
        private bool RefundAndRecord(string paymentResult, string ccNumber, float amount, int cancellationReasonID)
        {
            string refundResult;
            bool refunded = GetPaymentBridge.Refund(PaymentGateway, paymentResult, ccNumber, amount, (short)ProductType.Yearbook,
                isYearbookPaymentProcessor, preOrderNumber, out refundResult);
            db.GetQueryRowCount("CSI_SetPreOrderTotalRefund", new List<SqlParameter>
            {
                DBHelper.NewParameter("@pOrderNumber", preOrderNumber),
                DBHelper.NewParameter("@pComment", "User-submitted cancelation."),
                DBHelper.NewParameter("@pChargeable", false),
                DBHelper.NewParameter("@pRefundResult", refundResult),
                DBHelper.NewParameter("@pStatus", refunded ? "A" : "F"),
                DBHelper.NewParameter("@pCancellationReasonID", cancellationReasonID.ToString())
            });
            return refunded;
        }

        /// <summary>
        /// Returns a new list on each call, so no two queries share parameter objects.
        /// </summary>
        private static List<SqlParameter> Number(string preOrderNumber)
        {
            return new List<SqlParameter> { DBHelper.NewParameter("@preOrderNumber", preOrderNumber) };
        }
    }

    /// <summary>
    /// One pre-order item row; its price stays private and shows only through GetItemPrice and
    /// ItemTotal.
    /// </summary>
    public class UserProjectStorePreOrderItem
    {
        private readonly float itemPrice;

        internal UserProjectStorePreOrderItem(DataRow row)
        {
            // FinalizedDate and PersonalizedPaymentResult may be null; the other columns are cast
            // directly and throw on DBNull.
            FinalizedDate = row["finalizedDate"] as DateTime?;
            PersonalizedPrice = (float)row["personalizedPrice"];
            PersonalizedPaymentResult = row["personalizedPaymentResult"] as string;
            ProductDescription = (string)row["productDescription"];
            ItemQuantity = (int)row["itemQuantity"];
            itemPrice = (float)row["itemPrice"];
        }

        public DateTime? FinalizedDate { get; private set; }
        public float PersonalizedPrice { get; private set; }
        public string PersonalizedPaymentResult { get; private set; }
        public string ProductDescription { get; private set; }
        public int ItemQuantity { get; private set; }

        public float GetItemPrice()
        {
            return itemPrice;
        }

        /// <summary>
        /// Price times quantity: 2 copies at 39.95 give 79.90; PersonalizedPrice is not included.
        /// </summary>
        public float ItemTotal { get { return itemPrice * ItemQuantity; } }
    }
}
