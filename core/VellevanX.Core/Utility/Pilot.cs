using System.Collections.Specialized;

namespace VellevanX.Core.Utility
{
    /// <summary>The same settings as LandaLin.Core.Utility.Pilot, which Global loads.</summary>
    public static class Pilot
    {
        public static NameValueCollection Access { get { return LandaLin.Core.Utility.Pilot.Access; } }

        public static bool IsTrue(string value)
        {
            return LandaLin.Core.Utility.Pilot.IsTrue(value);
        }
    }
}
