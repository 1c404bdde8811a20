using VellevanX.Core.Helpers;
using VellevanX.Core.Utility;

namespace VellevanX.Core.Objects
{
    /// <summary>Encrypts sensitive fields (the card number) before they are stored; the key is the CardEncryptionKey setting.</summary>
    public static class VellevanEncryptionModule
    {
        public enum Operations { Encrypt }

        /// <summary>The value encrypted for the application's field (each pair has its own key).</summary>
        public static string processField(string application, string field, string value, Operations operation)
        {
            return AesText.Encrypt(value, Pilot.Access["CardEncryptionKey"] + "|" + application + "|" + field);
        }
    }
}
