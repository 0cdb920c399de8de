/*
 * Turns a string into an uppercase hexadecimal MD5 digest, which works as a short, fixed-length
 * fingerprint of the text.
 */
using System.Security.Cryptography;
using System.Text;

namespace GaltaTo.Toolbar.Helpers
{
    public static class Hashing
    {
        public static string GetHash(string input)
        {
            using (var hasher = MD5.Create())
            {
                // Any character outside ASCII is encoded as '?', and a null input throws.
                var inputBytes = Encoding.ASCII.GetBytes(input);
                var hash = hasher.ComputeHash(inputBytes);

                var stringBuilder = new StringBuilder();
                // Each of the 16 digest bytes becomes two uppercase hex digits, so the result is
                // always 32 characters long.
                foreach (var b in hash)
                    stringBuilder.Append(b.ToString("X2"));

                return stringBuilder.ToString();
            }
        }
    }
}
