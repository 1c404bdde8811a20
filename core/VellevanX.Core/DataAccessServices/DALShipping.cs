using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using VellevanX.Core.Helpers;

namespace VellevanX.Core.DataAccessServices
{
    /// <summary>How an order was shipped.</summary>
    public class DALShipping
    {
        private static readonly DBHelper db = new DBHelper("default");

        /// <summary>The TrackingNumber (element or attribute, any case) in an order item's result XML; empty when it has none.</summary>
        public string GetTrackingNumber(string orderItemResultXML)
        {
            if (string.IsNullOrWhiteSpace(orderItemResultXML))
                return string.Empty;
            try
            {
                XElement root = XElement.Parse(orderItemResultXML);
                string number = root.DescendantsAndSelf().Where(e => e.Name.LocalName.Equals("TrackingNumber", StringComparison.OrdinalIgnoreCase))
                    .Select(e => e.Value)
                    .Concat(root.DescendantsAndSelf().Attributes().Where(a => a.Name.LocalName.Equals("TrackingNumber", StringComparison.OrdinalIgnoreCase)).Select(a => a.Value))
                    .FirstOrDefault(v => !string.IsNullOrWhiteSpace(v));
                return number?.Trim() ?? string.Empty;
            }
            catch (XmlException)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// The order's shipping method and addressee; a partner's order number means a shipping partner
        /// handled the package.
        /// </summary>
        public bool GetShippingViaDescription(string orderNumber, string partnerOrderNumber, string trackingNumber,
            out bool noShippingPartnerUsed, out string sentToName, out string shippingVia)
        {
            noShippingPartnerUsed = string.IsNullOrEmpty(partnerOrderNumber);
            DataRow row = db.GetQueryDataRow("AcctMgmt_GetShippingVia", new List<SqlParameter> { DBHelper.NewParameter("@orderNumber", orderNumber) });
            sentToName = row?["sentToName"] as string ?? string.Empty;
            shippingVia = row?["shippingVia"] as string ?? string.Empty;
            return row != null;
        }
    }
}
