using System.Collections.Specialized;

namespace ShoppingCart.Core.Helpers
{
    /// <summary>Values the shopping-cart pages share: the site's settings (the pilot file).</summary>
    public class ServerDataCache
    {
        private static readonly ServerDataCache instance = new ServerDataCache();

        public static ServerDataCache Instance { get { return instance; } }

        public NameValueCollection AppValues { get { return VellevanX.Core.Utility.Pilot.Access; } }
    }
}
