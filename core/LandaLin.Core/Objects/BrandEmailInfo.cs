using System.Data;

namespace LandaLin.Core.Objects
{
    /// <summary>VellevanX's brand info with the SelleRo fields the LandaLin pages also show.</summary>
    public class BrandEmailInfo : VellevanX.Core.Objects.BrandEmailInfo
    {
        public string SelleRoCompanyName { get; set; }
        public string SelleRoLogoPath { get; set; }
        public string SelleRoWebURL { get; set; }
        public string SelleRoSupportURL { get; set; }

        /// <summary>The brand with that id, or null when there is none.</summary>
        public BrandEmailInfo GetBrandEmailInfoByID(string id)
        {
            DataRow row = LoadRow(int.Parse(id));
            if (row == null)
                return null;
            BrandEmailInfo info = new BrandEmailInfo();
            info.Fill(row);
            info.SelleRoCompanyName = row["selleRoCompanyName"] as string;
            info.SelleRoLogoPath = row["selleRoLogoPath"] as string;
            info.SelleRoWebURL = row["selleRoWebURL"] as string;
            info.SelleRoSupportURL = row["selleRoSupportURL"] as string;
            return info;
        }
    }
}
