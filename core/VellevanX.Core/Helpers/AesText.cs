using System;
using System.Security.Cryptography;
using System.Text;

namespace VellevanX.Core.Helpers
{
    /// <summary>AES-CBC for short texts: base64 of a random IV and the cipher text, with the key hashed from a setting.</summary>
    internal static class AesText
    {
        public static string Encrypt(string plainText, string key)
        {
            using (Aes aes = Create(key))
            {
                aes.GenerateIV();
                byte[] plain = Encoding.UTF8.GetBytes(plainText);
                byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
                byte[] result = new byte[16 + cipher.Length];
                aes.IV.CopyTo(result, 0);
                cipher.CopyTo(result, 16);
                return Convert.ToBase64String(result);
            }
        }

        /// <summary>The plain text; throws FormatException, ArgumentException or CryptographicException for one that doesn't decrypt.</summary>
        public static string Decrypt(string encrypted, string key)
        {
            byte[] data = Convert.FromBase64String(encrypted);
            using (Aes aes = Create(key))
            {
                byte[] iv = new byte[16];
                Array.Copy(data, iv, 16);
                aes.IV = iv;
                return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(data, 16, data.Length - 16));
            }
        }

        private static Aes Create(string key)
        {
            Aes aes = Aes.Create();
            using (SHA256 sha = SHA256.Create())
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key ?? ""));
            return aes;
        }
    }
}
