using System;
using System.Security.Cryptography;
using System.Text;

internal static class StringDigest
{
    /// <summary>
    /// One-way keyed digest of the text: HMAC-SHA256 keyed by the number, written as hex. It
    /// cannot be turned back into the text.
    /// </summary>
    public static string Kv35775Qq1(this string text, int key)
    {
        using (HMACSHA256 hmac = new HMACSHA256(BitConverter.GetBytes(key)))
        {
            byte[] digest = hmac.ComputeHash(Encoding.UTF8.GetBytes(text));
            return BitConverter.ToString(digest).Replace("-", "");
        }
    }
}
