using VellevanX.Core.Objects;

namespace VellevanX.Core.Helpers
{
    public static class OrderHelper
    {
        /// <summary>The tax line's label for where the order ships: yearbooks show "Tax:", others the country's tax; empty for other countries.</summary>
        public static string GetTaxLabel(string shipToCountry, bool isYearbook)
        {
            if (isYearbook)
                return "Tax:";
            switch (shipToCountry)
            {
                case "US": return "Sales tax:";
                case "CA": return "GST/HST:";
                case "GB": return "VAT:";
                default: return string.Empty;
            }
        }
    }

    public static class EmailHelper
    {
        /// <summary>The brand's info; brand 1 when none is given.</summary>
        public static BrandEmailInfo GetBrandEmailInfo(int? brandID)
        {
            return BrandEmailInfo.Get(brandID ?? 1);
        }
    }
}
