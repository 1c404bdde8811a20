using System.Web;

namespace LandaLin.Core.Helpers
{
    public static class SiteID
    {
        /// <summary>The site a request comes from: its "siteID" value, 0 when it has none.</summary>
        public static int GetSiteID(HttpRequest request)
        {
            int siteID;
            return int.TryParse(request["siteID"], out siteID) ? siteID : 0;
        }
    }
}
