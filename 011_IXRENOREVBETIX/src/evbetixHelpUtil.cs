/*
 * Converts strings to and from Base64 text encrypted with Rijndael, using UTF-16 bytes for the
 * clear text. Both directions build the algorithm through CreateAlgorithm from a fixed passphrase
 * and salt, so only values produced with the same constants decrypt. Main uses Decrypt to read the
 * stored administration context.
 */
using System;
using System.Linq;
using System.Text;
using SAPbouiCOM;
using System.IO;
using System.Security.Cryptography;

namespace IXRENOR.EVBETIX
{
    class evbetixHelpUtil
    {
        internal static string Decrypt(string cipherText)
        {
            // Invalid Base64 throws FormatException here; a mismatched key or bad padding fails
            // when the CryptoStream is closed.
            byte[] cipherBytes = Convert.FromBase64String(cipherText);

            MemoryStream ms = new MemoryStream();
            Rijndael alg = CreateAlgorithm();

            CryptoStream cs = new CryptoStream(ms, alg.CreateDecryptor(), CryptoStreamMode.Write);
            cs.Write(cipherBytes, 0, cipherBytes.Length);
            cs.Close();

            byte[] decryptedData = ms.ToArray();

            return Encoding.Unicode.GetString(decryptedData);
        }

        /// <summary>The same scheme the other way; the framework stores the values that Decrypt reads back.</summary>
        internal static string Encrypt(string clearText)
        {
            byte[] clearBytes = Encoding.Unicode.GetBytes(clearText);

            MemoryStream ms = new MemoryStream();
            CryptoStream cs = new CryptoStream(ms, CreateAlgorithm().CreateEncryptor(), CryptoStreamMode.Write);
            cs.Write(clearBytes, 0, clearBytes.Length);
            cs.Close();

            return Convert.ToBase64String(ms.ToArray());
        }

        private static Rijndael CreateAlgorithm()
        {
            PasswordDeriveBytes pdb = new PasswordDeriveBytes("<DECRYPTION_PASSWORD>",
                new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 });

            Rijndael alg = Rijndael.Create();
            // Key and IV are read in this order from one derived stream, so swapping the calls
            // changes both values.
            alg.Key = pdb.GetBytes(32);
            alg.IV = pdb.GetBytes(16);
            return alg;
        }
    }
}
