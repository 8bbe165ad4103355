/*
 * Holds shared name constants used to build report and template lookups, plus three standalone
 * helpers: finding the temp folder, joining three key parts, and a symmetric string cipher.
 * Encrypt and Decrypt form a pair. Both derive the same Triple DES key from the MD5 hash of the
 * key string, so text round-trips only when both calls get the same key.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace cscB1CRAddIn
{
    public static class Utilities
    {
        //Useful Constants
        public const string STR_EMPTY = "";
        /// <summary>
        /// Prefix and suffix for report tokens; wrapping a name gives "{" + name + "}".
        /// </summary>
        public const string STR_B1RptTokenPrefix = "{";
        public const string STR_B1RptTokenSuffix = "}";
        public const string STR_REPORT_TYPE = "RCRI";
        public const string STR_NODENAME = "node";
        public const string STR_RPTEXTENSION = ".rpt";
        public const string STR_RDOC_TableName = "RDOC";
        public const string STR_Blob_FieldName = "Template";
        public const string STR_DocCode_KeySegmentName = "DocCode";
        public const string STR_LangCode_KeySegmentName = "LangCode";

        #region Common Functions

        /// <summary>
        /// Returns the TEMP environment folder, always ending in a separator, or an empty string
        /// when TEMP is unset or empty.
        /// </summary>
        public static string GetTempFolder()
        {
            string tempFolder = System.Environment.GetEnvironmentVariable("TEMP");
            // An empty result makes callers that prepend it to a file name produce a path relative
            // to the current directory.
            if (string.IsNullOrEmpty(tempFolder))
            {
                return string.Empty;
            }

            // Appends the separator only when it is missing, so "X" becomes "X\" and "X\" stays
            // unchanged, and a file name can be concatenated directly.
            if (!tempFolder.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
            {
                tempFolder += System.IO.Path.DirectorySeparatorChar;
            }

            return tempFolder;
        }

        /// <summary>
        /// MakeKey("a","b","c") gives "a_b_c", and string.Format turns a null part into empty text,
        /// so (null,"b","c") gives "_b_c". Parts that contain underscores can collide:
        /// ("a_b","c","d") and ("a","b_c","d") both give "a_b_c_d".
        /// </summary>
        public static string MakeKey(string key1, string key2, string key3)
        {
            return string.Format("{0}_{1}_{2}", key1, key2, key3);
        }

        //Encrypts a given Password
        public static string Encrypt(string toEncrypt, string key)
        {
            //Convert the plain string pwd into bytes
            byte[] keyArray = Encoding.UTF8.GetBytes(toEncrypt);

            //Hash the key
            MD5CryptoServiceProvider objMD5CryptoService = new MD5CryptoServiceProvider();
            // MD5 yields 16 bytes, a valid two-key Triple DES key length, so any key string,
            // including an empty one, gives a usable key.
            var resultsArray = objMD5CryptoService.ComputeHash(Encoding.UTF8.GetBytes(key));
            objMD5CryptoService.Clear();

            //set the secret key for the tripleDES algorithm
            TripleDESCryptoServiceProvider objTripleDESCryptoService = new TripleDESCryptoServiceProvider();
            objTripleDESCryptoService.Key = resultsArray;
            objTripleDESCryptoService.Mode = CipherMode.ECB;
            objTripleDESCryptoService.Padding = PaddingMode.PKCS7;

            //transform the specified region of bytes array to resultArray
            ICryptoTransform objCrytpoTransform = objTripleDESCryptoService.CreateEncryptor();
            // PKCS7 pads the input to the next multiple of 8 bytes, and always adds at least one
            // byte. A 5-byte input becomes 8 bytes, or 12 Base64 characters, and an 8-byte input
            // becomes 16 bytes, or 24 characters.
            var cryptoResultArray = objCrytpoTransform.TransformFinalBlock(keyArray, 0, keyArray.Length);
            objTripleDESCryptoService.Clear();

            //Return the encrypted data
            return Convert.ToBase64String(cryptoResultArray, 0, cryptoResultArray.Length);
        }

        //Decrypts a given Password
        public static string Decrypt(string cipherString, string key)
        {
            //Convert the encrypted pwd into bytes
            byte[] keyArray = Convert.FromBase64String(cipherString);

            //Hash the key
            MD5CryptoServiceProvider objMD5CryptoService = new MD5CryptoServiceProvider();
            // Must use the same hash and encoding as Encrypt so that the same key string gives the
            // same cipher key.
            var resultsArray = objMD5CryptoService.ComputeHash(Encoding.UTF8.GetBytes(key));
            objMD5CryptoService.Clear();

            //set the secret key for the tripleDES algorithm
            TripleDESCryptoServiceProvider objTripleDESCryptoService = new TripleDESCryptoServiceProvider();
            objTripleDESCryptoService.Key = resultsArray;
            objTripleDESCryptoService.Mode = CipherMode.ECB;
            objTripleDESCryptoService.Padding = PaddingMode.PKCS7;

            //transform the specified region of bytes array to resultArray
            ICryptoTransform objCrytpoTransform = objTripleDESCryptoService.CreateDecryptor();
            // A malformed Base64 input throws FormatException first. A wrong key usually fails the
            // padding check with CryptographicException, and otherwise returns wrong text.
            var cryptoResultArray = objCrytpoTransform.TransformFinalBlock(keyArray, 0, keyArray.Length);
            objTripleDESCryptoService.Clear();

            //Return the decrypted data
            return Encoding.UTF8.GetString(cryptoResultArray);
        }

        #endregion
    }
}
