using LandaLin.Core.Objects;

namespace LandaLin.Core.Helpers
{
    public static class EmailHelper
    {
        /// <summary>The brand's info; brand 1 when none is given.</summary>
        public static BrandEmailInfo GetBrandEmailInfo(int? brandID)
        {
            return new BrandEmailInfo().GetBrandEmailInfoByID((brandID ?? 1).ToString());
        }
    }
}
