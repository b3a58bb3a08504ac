using System;
using System.Security.Cryptography;
using System.Text;

namespace Welbevik.Archivar.Security
{
    /// <summary>
    /// Encrypts text with the customer key: AES-256 (CBC, PKCS7) with a key derived by SHA-256 from the
    /// key text; the result is Base64 of a random IV followed by the cipher text. A missing key throws.
    /// </summary>
    public static class SymmetricDataManager
    {
        public static string Encrypt(string plainText, string key)
        {
            using (var aes = CreateAes(key))
            {
                aes.GenerateIV();
                var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(plainText), aes.IV);
                var result = new byte[aes.IV.Length + cipher.Length];
                aes.IV.CopyTo(result, 0);
                cipher.CopyTo(result, aes.IV.Length);
                return Convert.ToBase64String(result);
            }
        }

        public static string Decrypt(string cipherText, string key)
        {
            using (var aes = CreateAes(key))
            {
                var data = Convert.FromBase64String(cipherText);
                var ivLength = aes.BlockSize / 8;
                var plain = aes.DecryptCbc(data.AsSpan(ivLength), data.AsSpan(0, ivLength));
                return Encoding.UTF8.GetString(plain);
            }
        }

        private static Aes CreateAes(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentNullException(nameof(key));
            }

            var aes = Aes.Create();
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
            return aes;
        }
    }
}
