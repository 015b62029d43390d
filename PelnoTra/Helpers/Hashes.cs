/*
 * Returns the MD5 of a string as 32 uppercase hex characters. Input is encoded as ASCII, so
 * non-ASCII characters become '?' before hashing, and null input throws.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace PelnoTra.Helpers
{
    public static class Hashes
    {
        public static string CreateMD5(string input)
        {
            // Use input string to calculate MD5 hash
            using (MD5 md5 = System.Security.Cryptography.MD5.Create())
            {
                byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
                byte[] hashBytes = md5.ComputeHash(inputBytes);

                // Convert the byte array to hexadecimal string
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < hashBytes.Length; i++)
                {
                    // "X2" pads each byte to two digits, so 10 becomes "0A".
                    sb.Append(hashBytes[i].ToString("X2"));
                }
                return sb.ToString();
            }
        }
    }
}
