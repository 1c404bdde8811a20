using VellevanX.Core.Utility;

namespace VellevanX.Core.Objects
{
    public class Account
    {
        /// <summary>The token in an encrypted token string, or null when it doesn't decrypt.</summary>
        public static AccountToken GetDecryptedToken(string tokenValue)
        {
            return AccountToken.Decrypt(tokenValue, Pilot.Access["TokenEncryptionKey"]);
        }
    }
}
