using System;
using System.Security.Cryptography;
using System.Text;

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

    /// <summary>The token as an encrypted string: a random IV and the AES-encrypted "accountID|installationID|ticks", in base64.</summary>
    public static string Encrypt(TokenData data, string key)
    {
        using (Aes aes = CreateAes(key))
        {
            aes.GenerateIV();
            byte[] plain = Encoding.UTF8.GetBytes(data.accountID + "|" + data.installationID + "|" + data.creationTimestamp.Ticks);
            byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
            byte[] result = new byte[16 + cipher.Length];
            aes.IV.CopyTo(result, 0);
            cipher.CopyTo(result, 16);
            return Convert.ToBase64String(result);
        }
    }

    /// <summary>The token in the encrypted string, or null when it doesn't decrypt.</summary>
    public static AccountToken Decrypt(string value, string key)
    {
        try
        {
            byte[] data = Convert.FromBase64String(value);
            using (Aes aes = CreateAes(key))
            {
                byte[] iv = new byte[16];
                Array.Copy(data, iv, 16);
                aes.IV = iv;
                byte[] plain = aes.CreateDecryptor().TransformFinalBlock(data, 16, data.Length - 16);
                string[] parts = Encoding.UTF8.GetString(plain).Split('|');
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
        }
        catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is CryptographicException || ex is OverflowException)
        {
            return null;
        }
    }

    private static Aes CreateAes(string key)
    {
        Aes aes = Aes.Create();
        using (SHA256 sha = SHA256.Create())
            aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key ?? ""));
        return aes;
    }
}
