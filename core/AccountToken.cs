using System;
using System.Security.Cryptography;
using VellevanX.Core.Helpers;

/// <summary>
/// The sign-in token: the account, the installation it signed in from and when. It travels as an
/// encrypted string (the tokenData cookie, ?token=); the key is the TokenEncryptionKey setting.
/// </summary>
public class AccountToken
{
    public class TokenData
    {
        public string accountID { get; set; }
        public string installationID { get; set; }
        public DateTime creationTimestamp { get; set; }
    }

    public TokenData token { get; set; }

    /// <summary>The token as an encrypted string of "accountID|installationID|ticks".</summary>
    public static string Encrypt(TokenData data, string key)
    {
        return AesText.Encrypt(data.accountID + "|" + data.installationID + "|" + data.creationTimestamp.Ticks, key);
    }

    /// <summary>The token in the encrypted string, or null when it doesn't decrypt.</summary>
    public static AccountToken Decrypt(string value, string key)
    {
        try
        {
            string[] parts = AesText.Decrypt(value, key).Split('|');
            if (parts.Length != 3)
                return null;
            return new AccountToken
            {
                token = new TokenData
                {
                    accountID = parts[0],
                    installationID = parts[1],
                    creationTimestamp = new DateTime(long.Parse(parts[2]))
                }
            };
        }
        catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is CryptographicException || ex is OverflowException)
        {
            return null;
        }
    }
}
