/*
 * Builds a brand's details for e-mails and pages from one stored-procedure row. Get calls LoadRow,
 * which runs GetBrandEmailInfo on the "default" connection, then hands the row to Fill, which
 * copies ten text columns into the properties. LoadRow and Fill are also internal, so a caller can
 * fetch the raw row and fill an instance itself.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using VellevanX.Core.Helpers;

namespace VellevanX.Core.Objects
{
    /// <summary>A brand's company details and addresses for the e-mails and pages of that brand (table Brand).</summary>
    public class BrandEmailInfo
    {
        public string CompanyName { get; set; }
        public string AddressLine1 { get; set; }
        public string AddressLine2 { get; set; }
        public string Phone { get; set; }
        public string OrderStatusURL { get; set; }
        public string SupportURL { get; set; }
        public string LogoPath { get; set; }
        public string WebURL { get; set; }
        public string FromEmail { get; set; }
        public string BCCEmail { get; set; }

        /// <summary>The brand's info, or null when there is no such brand.</summary>
        internal static BrandEmailInfo Get(int brandID)
        {
            DataRow row = LoadRow(brandID);
            if (row == null)
                return null;
            BrandEmailInfo info = new BrandEmailInfo();
            info.Fill(row);
            return info;
        }

        /// <summary>The brand's row, or null when there is no such brand.</summary>
        internal static DataRow LoadRow(int brandID)
        {
            List<SqlParameter> parameters = new List<SqlParameter> { DBHelper.NewParameter("@brandID", brandID) };
            // A new DBHelper reads the "default" connection string on each call. Only the first
            // row of the result is used, so any further rows are ignored.
            return new DBHelper("default").GetQueryDataRow("GetBrandEmailInfo", parameters);
        }

        internal void Fill(DataRow row)
        {
            // "as string" turns a NULL column into a null property instead of throwing. A column
            // name missing from the row still throws from the DataRow indexer.
            CompanyName = row["companyName"] as string;
            AddressLine1 = row["addressLine1"] as string;
            AddressLine2 = row["addressLine2"] as string;
            Phone = row["phone"] as string;
            OrderStatusURL = row["orderStatusURL"] as string;
            SupportURL = row["supportURL"] as string;
            LogoPath = row["logoPath"] as string;
            WebURL = row["webURL"] as string;
            FromEmail = row["fromEmail"] as string;
            BCCEmail = row["bccEmail"] as string;
        }
    }
}
