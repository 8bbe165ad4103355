/*
 * Signs a Mexican CFDI original string and returns the text followed by its signature. The bytes,
 * minus any UTF-8 byte order mark, are hashed and signed with the certificate's RSA key, and the
 * Base64 signature is appended after a CRLF. Text starting with "||3.3|" is hashed with SHA-256,
 * and any other text with SHA-1.
 */
namespace BELLERIA.Runtime
{
    using System;
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>
    /// Instance for signing documents according to Mexico requirements.
    /// </summary>
    internal class SignatureInstanceMX : SignatureInstance
    {
        #region Protected methods

        protected override byte[] OnSign(byte[] txtDoc)
        {
            // At least three bytes are needed before the BOM check reads indices 0 to 2.
            if (txtDoc.Length < 3)
            {
                throw new SignatureException("Invalid input message");
            }
            string str = Encoding.UTF8.GetString(txtDoc);

            bool hasBom = (txtDoc[0] == 0xEF) && (txtDoc[1] == 0xBB) && (txtDoc[2] == 0xBF);

            byte[] hashdata = null;
            byte[] signhashdata = null;
            if (str.StartsWith("||3.3|"))
            {
                using (SHA256 sha256 = SHA256.Create())
                {
                    // With a BOM the hash skips it, so 100 input bytes are hashed from offset 3
                    // with a count of 97.
                    hashdata = sha256.ComputeHash(txtDoc, hasBom ? 3 : 0, txtDoc.Length - (hasBom ? 3 : 0));

                    // As on the Czech path, the certificate's own RSA key signs the SHA-256 hash.
                    using (RSA rsa2 = System.Security.Cryptography.X509Certificates.RSACertificateExtensions.GetRSAPrivateKey(SignatureCertificate))
                    {
                        signhashdata = rsa2.SignHash(hashdata, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                    }
                }
            }
            else
            {
                using (SHA1 sha1 = SHA1.Create())
                {
                    hashdata = sha1.ComputeHash(txtDoc, hasBom ? 3 : 0, txtDoc.Length - (hasBom ? 3 : 0));

                    RSACryptoServiceProvider rsa = SignatureCertificate.PrivateKey as RSACryptoServiceProvider;
                    signhashdata = rsa.SignHash(hashdata, CryptoConfig.MapNameToOID("SHA1"));
                }
            }

            // The result is the decoded text, a CRLF and the Base64 signature, re-encoded as
            // UTF-8.
            string strSigned = str + "\r\n" + Convert.ToBase64String(signhashdata);
            return Encoding.UTF8.GetBytes(strSigned);
        }
        #endregion
    }
}
