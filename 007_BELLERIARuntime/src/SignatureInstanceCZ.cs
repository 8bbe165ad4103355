/*
 * Turns a bare /eet:Trzba request into a signed SOAP 1.1 message. It first checks the required
 * elements and the six eet:Data attributes. It then signs their pipe-joined values with the
 * certificate's RSA key to fill pkp, and derives bkp from a SHA-1 of that signature. Next it moves
 * Trzba into a new envelope's Body and adds a WS-Security header carrying the certificate. It
 * signs the Body with the shared Signature helper and points ds:KeyInfo at the certificate token,
 * with one random number tying the Body, token and key reference IDs together.
 */
namespace BELLERIA.Runtime
{
    using System;
    using System.IO;
    using System.Xml;
    using System.Text;
    using System.Security.Cryptography;
    using System.Security.Cryptography.Xml;

    /// <summary>
    /// Instance for signing documents according to Czech EET requirements.
 /// </summary>
    internal class SignatureInstanceCZ : SignatureInstance
    {
        private static readonly string NS_EET      = "http://fs.mfcr.cz/eet/schema/v3";
        private static readonly string NS_SOAPENV  = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly string NS_WSSE     = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
        private static readonly string NS_WSU      = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";

        #region Protected methods

        protected override XmlDocument OnSign(XmlDocument xmlDoc)
        {
            // Prefixes bound here serve only the XPath queries in this method and are independent
            // of the prefixes written into the output.
            XmlNamespaceManager xmlns = new XmlNamespaceManager(xmlDoc.NameTable);
            xmlns.AddNamespace("ds", Signature.NS_DS);
            xmlns.AddNamespace("soap", SOAPenv.NS_SOAP11);
            xmlns.AddNamespace("wsse", NS_WSSE);
            xmlns.AddNamespace("wsu", NS_WSU);
            xmlns.AddNamespace("eet", NS_EET);

            // Add `pkp` & `bkp` to request
            XmlElement xmlTrzba = xmlDoc.SelectSingleNode("/eet:Trzba", xmlns) as XmlElement;
            // Trzba must be the document element, because the path is absolute and a Trzba nested
            // deeper is not found.
            if (xmlTrzba == null)
            {
                throw new SignatureException("Missing `/eet:Trzba` element");
            }
            XmlElement xmlData = xmlDoc.SelectSingleNode("/eet:Trzba/eet:Data", xmlns) as XmlElement;
            if (xmlData == null)
            {
                throw new SignatureException("Missing `/eet:Trzba/eet:Data` element");
            }
            XmlElement xmlPkpElement = xmlDoc.SelectSingleNode("/eet:Trzba/eet:KontrolniKody/eet:pkp", xmlns) as XmlElement;
            if (xmlPkpElement == null)
            {
                throw new SignatureException("Missing `/eet:Trzba/eet:KontrolniKody/eet:pkp` element");
            }
            XmlElement xmlBkpElement = xmlDoc.SelectSingleNode("/eet:Trzba/eet:KontrolniKody/eet:bkp", xmlns) as XmlElement;
            if (xmlBkpElement == null)
            {
                throw new SignatureException("Missing `/eet:Trzba/eet:KontrolniKody/eet:bkp` element");
            }
            // Only presence is checked, so an empty value passes and simply adds an empty field to
            // the signed text.
            if (xmlData.Attributes.GetNamedItem("dic_popl") == null)
            {
                throw new SignatureException("Missing `/eet:Trzba/eet:Data` attribute `dic_popl`");
            }
            if (xmlData.Attributes.GetNamedItem("id_provoz") == null)
            {
                throw new SignatureException("Missing `/eet:Trzba/eet:Data` attribute `id_provoz`");
            }
            if (xmlData.Attributes.GetNamedItem("id_pokl") == null)
            {
                throw new SignatureException("Missing `/eet:Trzba/eet:Data` attribute `id_pokl`");
            }
            if (xmlData.Attributes.GetNamedItem("porad_cis") == null)
            {
                throw new SignatureException("Missing `/eet:Trzba/eet:Data` attribute `porad_cis`");
            }
            if (xmlData.Attributes.GetNamedItem("dat_trzby") == null)
            {
                throw new SignatureException("Missing `/eet:Trzba/eet:Data` attribute `dat_trzby`");
            }
            if (xmlData.Attributes.GetNamedItem("celk_trzba") == null)
            {
                throw new SignatureException("Missing `/eet:Trzba/eet:Data` attribute `celk_trzba`");
            }

            // The six values are joined in this fixed order with '|' between them, so attributes
            // a, b, c, d, e, f give "a|b|c|d|e|f"; changing the order or the separator changes
            // pkp.
            string text = "";
            text += xmlData.Attributes["dic_popl"].Value;
            text += "|";
            text += xmlData.Attributes["id_provoz"].Value;
            text += "|";
            text += xmlData.Attributes["id_pokl"].Value;
            text += "|";
            text += xmlData.Attributes["porad_cis"].Value;
            text += "|";
            text += xmlData.Attributes["dat_trzby"].Value;
            text += "|";
            text += xmlData.Attributes["celk_trzba"].Value;

            using (SHA256 sha256 = SHA256.Create())
            {
                byte[] hashdata = sha256.ComputeHash(Encoding.UTF8.GetBytes(text));

                // The certificate's own RSA key, which signs SHA-256 on every platform.
                using (RSA rsa2 = System.Security.Cryptography.X509Certificates.RSACertificateExtensions.GetRSAPrivateKey(SignatureCertificate))
                {
                    // RSA PKCS#1 v1.5 over the precomputed SHA-256 hash; the signature is as long
                    // as the key modulus, for example 256 bytes for a 2048-bit key.
                    byte[] signhashdata = rsa2.SignHash(hashdata, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);

                    string b64SignHash = Convert.ToBase64String(signhashdata);

                    using (SHA1 sha1 = SHA1.Create())
                    {
                        // bkp depends only on the signature bytes, so any change to the six values
                        // changes both codes.
                        byte[] hashdataSha1 = sha1.ComputeHash(signhashdata);
                        string strSha1 = BitConverter.ToString(hashdataSha1).Replace("-", string.Empty);
                        // SHA-1 yields 20 bytes, which BitConverter turns into 40 uppercase hex
                        // characters once its dashes are removed; these are cut into five groups
                        // of eight joined by dashes.
                        string strUUID = string.Format("{0}-{1}-{2}-{3}-{4}",
                            strSha1.Substring(0, 8), strSha1.Substring(8, 8), strSha1.Substring(16, 8), strSha1.Substring(24, 8), strSha1.Substring(32, 8));

                        // Both codes are written into the request before it moves into the Body,
                        // so the Body digest computed later covers them.
                        xmlPkpElement.InnerText = b64SignHash;
                        xmlBkpElement.InnerText = strUUID;
                    }
                }
            }

            // Create SOAP
            XmlElement xmlSoapMessage = SOAPenv.GetMessage11(xmlDoc);
            XmlElement xmlHeader = xmlSoapMessage.SelectSingleNode("soap:Header", xmlns) as XmlElement;
            XmlElement xmlBody = xmlSoapMessage.SelectSingleNode("soap:Body", xmlns) as XmlElement;
            // Appending Trzba moves it out of the document and leaves xmlDoc without a root. This
            // has to happen before the envelope is added, because a document holds only one root
            // element.
            xmlBody.AppendChild(xmlTrzba);
            xmlDoc.AppendChild(xmlSoapMessage);

            // Add `wsu:Id` to `soap:Body`
            string uniqueId = (new Random()).Next(12345678, 99999999).ToString();

            // The Body's wsu:Id is the target of the signature reference, which gets the same
            // "DOC-" value and therefore the URI "#DOC-" plus the number.
            XmlAttribute xatt_WsuId = xmlDoc.CreateAttribute("wsu", "Id", NS_WSU);
            xatt_WsuId.Value = "DOC-" + uniqueId;
            xmlBody.Attributes.Append(xatt_WsuId);

            // Prepare `wsse:Security` element
            XmlElement xmlSecurity = xmlDoc.CreateElement("wsse", "Security", NS_WSSE);
            Signature.SetNSPrefix(xmlSecurity, "wsu", NS_WSU);

            // Prepare wsse:BinarySecurityToken element (containing pulic key part of certificate)
            XmlElement xmlTokenElement = xmlDoc.CreateElement("wsse", "BinarySecurityToken", NS_WSSE);
            xatt_WsuId = xmlDoc.CreateAttribute("EncodingType");
            xatt_WsuId.Value = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary";
            xmlTokenElement.Attributes.Append(xatt_WsuId);
            xatt_WsuId = xmlDoc.CreateAttribute("ValueType");
            xatt_WsuId.Value = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509v3";
            xmlTokenElement.Attributes.Append(xatt_WsuId);
            xatt_WsuId = xmlDoc.CreateAttribute("wsu", "Id", NS_WSU);
            xatt_WsuId.Value = "X509-" + uniqueId;
            xmlTokenElement.Attributes.Append(xatt_WsuId);
            xmlTokenElement.InnerText = Convert.ToBase64String(this.SignatureCertificate.RawData);

            xmlSecurity.AppendChild(xmlTokenElement);
            xmlHeader.AppendChild(xmlSecurity);

            // Sign `soap:Body`
            string signName = "Signature" + (new Random()).Next(12345678, 99999999);
            Signature signature = new Signature(signName);

            SignatureReference sigDocReference = null;
            // The envelope is now the root. SignatureReference.GetXml copies the root's namespace
            // declarations into the Body copy it digests, so declaring ds here makes it part of
            // what is canonicalized.
            Signature.SetNSPrefix(xmlDoc.DocumentElement, "ds", Signature.NS_DS);
            sigDocReference = signature.AddDocument(xmlBody, "DOC-" + uniqueId);
                    
            // Published exclusive canonicalization, so it is listed in ds:Transforms; because a
            // canonicalization transform is present, GetXml adds no default C14N of its own.
            sigDocReference.AddTransform(new XmlDsigExcC14NTransform(), true);
            sigDocReference.DigestMethod = SignatureReference.DgstMethod.SHA256;
            sigDocReference.ID = signName + "-DocumentReference";

            signature.AddNamespace("ds"    , Signature.NS_DS);
            signature.AddNamespace("soap"  , NS_SOAPENV);

            signature.SignatureMethod = Signature.SignMethod.RSA_SHA256;

            // The Body reference is digested from a copy during Sign, so header content added
            // afterwards does not alter that digest.
            XmlElement signEl = (XmlElement)signature.Sign(xmlDoc, new XmlDsigExcC14NTransform(), this.SignatureCertificate);

            // The signature must sit under wsse:Security before the KeyInfo lookup, because that
            // lookup's absolute path runs through it.
            xmlSecurity.AppendChild(signEl);

            // Prepare `wsse:SecurityTokenReference` element (containing certificate issuer name) for `ds:KeyInfo` content
            XmlElement xmlKeyInfo = xmlDoc.SelectSingleNode("/soap:Envelope/soap:Header/wsse:Security/ds:Signature/ds:KeyInfo", xmlns) as XmlElement;

            // Added after signing, this token reference is part of no digest computed by Sign; if
            // the KeyInfo lookup found nothing, the final append throws.
            XmlElement xmlSecTokenRef = xmlDoc.CreateElement("wsse", "SecurityTokenReference", NS_WSSE);
            xatt_WsuId = xmlDoc.CreateAttribute("wsu", "Id", NS_WSU);
            xatt_WsuId.Value = "STR-" + uniqueId;
            xmlSecTokenRef.Attributes.Append(xatt_WsuId);

            XmlElement xmlReference = xmlDoc.CreateElement("wsse", "Reference", NS_WSSE);
            xatt_WsuId = xmlDoc.CreateAttribute("URI");
            xatt_WsuId.Value = "#X509-" + uniqueId;
            xmlReference.Attributes.Append(xatt_WsuId);
            xatt_WsuId = xmlDoc.CreateAttribute("ValueType");
            xatt_WsuId.Value = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509v3";
            xmlReference.Attributes.Append(xatt_WsuId);
            xmlSecTokenRef.AppendChild(xmlReference);
            xmlKeyInfo.AppendChild(xmlSecTokenRef);

            // Returns the same document, now rooted at soap:Envelope rather than eet:Trzba.
            return xmlDoc;
        }

        #endregion
    }
}
