/*
 * Hashes a string's UTF-8 bytes with SHA-256. GetHashString turns the 32-byte digest into 64
 * uppercase hex characters, which gives each user name a fixed pipe name.
 */
using System.Security.Cryptography;
using System.Text;

namespace Welbevik.Archivar.Sage50.Shared
{
    public static class StringHashEx
    {
        public static byte[] GetHash(this string inputString)
        {
            using (var sha256 = SHA256.Create())
                return sha256.ComputeHash(Encoding.UTF8.GetBytes(inputString));
        }

        public static string GetHashString(this string inputString)
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in GetHash(inputString))
            {
                // "X2" pads each byte to two digits, so 10 becomes "0A".
                sb.Append(b.ToString("X2"));
            }

            return sb.ToString();
        }
    }
}
