using System.Web;
using VellevanX.Core.Utility;

namespace VellevanX.Core.Helpers
{
    public static class ShippingHelper
    {
        /// <summary>
        /// The carrier's tracking URL: the setting TrackingURL_{first character of the SKU} (the product line's
        /// carrier), else TrackingURL, with the tracking number as {0}, URL-encoded when asked.
        /// </summary>
        public static string GetShippingURL(string trackingNumber, bool urlEncodeNumber, string skuFirstChar)
        {
            string template = Pilot.Access["TrackingURL_" + skuFirstChar] ?? Pilot.Access["TrackingURL"];
            return string.Format(template, urlEncodeNumber ? HttpUtility.UrlEncode(trackingNumber) : trackingNumber);
        }
    }

    /// <summary>What a product's SKU says about it: YB… are yearbooks, PB… photo books, which may be shared.</summary>
    public static class SKUUtil
    {
        public static bool IsYearbook(string sku)
        {
            return sku != null && sku.StartsWith("YB", System.StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsSKUShareable(string sku)
        {
            return sku != null && sku.StartsWith("PB", System.StringComparison.OrdinalIgnoreCase);
        }
    }
}
