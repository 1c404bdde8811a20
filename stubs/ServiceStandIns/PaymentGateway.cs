// Stand-in for the payment gateways (Authorize.Net, Verisign, Braintree, PayPal) that refund the site's
// cancelled orders. It answers each refund from its input as the bridges read it: "Approved: <refund id>" for a
// well-formed transaction id (6 to 40 letters and digits) and, where an amount is given, a positive amount;
// otherwise "Declined: <why>". No money moves.

using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

static class PaymentGateway
{
    public static string Refund(string gateway, string transactionId, string amount)
    {
        if (string.IsNullOrEmpty(gateway))
            return "Declined: no gateway named";
        if (transactionId == null || !Regex.IsMatch(transactionId, "^[A-Za-z0-9]{6,40}$"))
            return "Declined: invalid transaction id";
        if (amount != null && !(double.TryParse(amount, NumberStyles.Float, CultureInfo.InvariantCulture, out double value) && value > 0))
            return "Declined: the amount must be positive";
        string refundId = "R" + Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(gateway + "|" + transactionId + "|" + amount)))[..12];
        return $"Approved: {refundId} ({gateway}, {transactionId}{(amount == null ? ", in full" : ", " + amount)})";
    }
}
