/*
 * Holds a licence check and related types. Lic.LicValid passes the release value and the key
 * through Kv35775Qq1 with different arguments and compares the two results inside SharePoint's
 * elevated-privileges block. Encryption.DecryptString is a Rijndael decryption helper, and
 * LicenseObject is a plain property bag.
 */
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace misaFen
{
    public class Encryption
    {
        /// <summary>
        /// The cipher bytes are written through a decrypting CryptoStream into memory. Close
        /// flushes the final block, so ToArray must come after it.
        /// </summary>
        private static byte[] DecryptString(byte[] cipherData, byte[] Key, byte[] IV)
        {
            MemoryStream ms = new MemoryStream();
            Rijndael alg = Rijndael.Create();
            alg.Key = Key;
            alg.IV = IV;
            CryptoStream cs = new CryptoStream(ms,
                alg.CreateDecryptor(), CryptoStreamMode.Write);
            cs.Write(cipherData, 0, cipherData.Length);
            cs.Close();
            byte[] decryptedData = ms.ToArray();
            return decryptedData;
        }
    }


    public class LicenseObject
    {
        public string key { get; set; }
        public string product { get; set; }
        public string productkey { get; set; }
        public string type { get; set; }
        public string environmentkey { get; set; }
        public string issued { get; set; }
        public string until { get; set; }
        public string expires { get; set; }
    }

    public class Lic
    {
        public static bool LicValid(string key, string released)
        {
            bool ret = false;
            // The delegate runs before RunWithElevatedPrivileges returns, so ret holds the
            // comparison result when it is returned.
            Microsoft.SharePoint.SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                released = released.Kv35775Qq1(38129);
                ret = key.Kv35775Qq1(30880) == released;
            });
            return ret;
        }
    }
}
