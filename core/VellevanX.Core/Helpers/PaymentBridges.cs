using System;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using VellevanX.Core.Objects;
using VellevanX.Core.Utility;

namespace VellevanX.Core.Helpers
{
    /// <summary>
    /// How an order's payment result names the charge's transaction: a card gateway's "Approved: &lt;id&gt;",
    /// "Braintree: &lt;id&gt;" or "PayPal: &lt;id&gt;". Group 1 of each is the transaction id.
    /// </summary>
    public static class GetPaymentBridge
    {
        public const string CCIdRegex = @"^Approved:\s*([^\s;]+)";
        public const string BTIdRegex = @"^Braintree:\s*([^\s;]+)";
        public const string PPIdRegex = @"^PayPal:\s*([^\s;]+)";

        /// <summary>
        /// Refunds a payment as the cancel pages do: nothing for an eCheck; a card through its gateway ("WF" is
        /// Authorize.Net, any other is Verisign), Braintree and PayPal in full. False when it was not refunded.
        /// </summary>
        internal static bool Refund(string paymentGateway, string paymentResult, string ccNumber, double amount, short productType,
            bool isYearbookPaymentProcessor, string orderNumber, out string refundResult)
        {
            refundResult = string.Empty;
            if (paymentGateway == ECheckPaymentProviderFactory.Current.PaymentGateway || paymentResult == null)
                return false;
            Match card = Regex.Match(paymentResult, CCIdRegex), braintree = Regex.Match(paymentResult, BTIdRegex), paypal = Regex.Match(paymentResult, PPIdRegex);
            if (card.Success)
            {
                PaymentBridge bridge = paymentGateway == "WF" ? (PaymentBridge)new AuthorizeNetBridge() : new VerisignBridge(paymentGateway);
                bridge.MakeOneTimeRefund(card.Groups[1].Value, productType, amount, ccNumber);
                refundResult = bridge.ResponseMessage;
                return refundResult.StartsWith("Approved:");
            }
            if (braintree.Success)
                return new BrainTreeBridge(isYearbookPaymentProcessor).SubmitRefund(braintree.Groups[1].Value, ref refundResult);
            if (paypal.Success)
                return new PayPalBridge(isYearbookPaymentProcessor).SubmitRefund(paypal.Groups[1].Value, orderNumber, ref refundResult);
            return false;
        }

        /// <summary>Posts a refund to the gateway at the PaymentGatewayURL setting; its answer is "Approved: …" or "Declined: …".</summary>
        internal static string Post(string gateway, string transactionId, double? amount, string orderNumber, short? productType, string ccNumber)
        {
            NameValueCollection form = new NameValueCollection
            {
                { "gateway", gateway }, { "transactionId", transactionId }, { "orderNumber", orderNumber ?? "" }, { "card", ccNumber ?? "" }
            };
            if (amount.HasValue)
                form.Add("amount", amount.Value.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture));
            if (productType.HasValue)
                form.Add("productType", productType.Value.ToString());
            using (WebClient client = new WebClient())
                return Encoding.UTF8.GetString(client.UploadValues(Pilot.Access["PaymentGatewayURL"], form));
        }
    }

    /// <summary>A card gateway: a refund of an amount on a charge's transaction.</summary>
    public abstract class PaymentBridge
    {
        protected abstract string Gateway { get; }

        public string ResponseMessage { get; private set; }

        public void MakeOneTimeRefund(string transactionId, short productType, double amount, string ccNumber)
        {
            ResponseMessage = GetPaymentBridge.Post(Gateway, transactionId, amount, null, productType, ccNumber);
        }
    }

    public class AuthorizeNetBridge : PaymentBridge
    {
        protected override string Gateway { get { return "AuthorizeNet"; } }
    }

    public class VerisignBridge : PaymentBridge
    {
        private readonly string paymentGateway;

        public VerisignBridge(string paymentGateway)
        {
            this.paymentGateway = paymentGateway;
        }

        protected override string Gateway { get { return "Verisign-" + paymentGateway; } }
    }

    /// <summary>Braintree: full refunds, on the yearbook merchant account or the photo one.</summary>
    public class BrainTreeBridge
    {
        private readonly bool isYearbookPaymentProcessor;

        public BrainTreeBridge(bool isYearbookPaymentProcessor)
        {
            this.isYearbookPaymentProcessor = isYearbookPaymentProcessor;
        }

        public bool SubmitRefund(string transactionId, ref string result)
        {
            result = GetPaymentBridge.Post(isYearbookPaymentProcessor ? "Braintree-Yearbook" : "Braintree", transactionId, null, null, null, null);
            return result.StartsWith("Approved:");
        }
    }

    /// <summary>PayPal: full refunds, on the yearbook merchant account or the photo one.</summary>
    public class PayPalBridge
    {
        private readonly bool isYearbookPaymentProcessor;

        public PayPalBridge(bool isYearbookPaymentProcessor)
        {
            this.isYearbookPaymentProcessor = isYearbookPaymentProcessor;
        }

        public bool SubmitRefund(string transactionId, string orderNumber, ref string result)
        {
            result = GetPaymentBridge.Post(isYearbookPaymentProcessor ? "PayPal-Yearbook" : "PayPal", transactionId, null, orderNumber, null, null);
            return result.StartsWith("Approved:");
        }
    }
}
