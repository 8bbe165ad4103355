/*
 * Produces an enveloped XML-DSig signature with ETSI qualifying properties for a Facturae invoice,
 * returning a signed copy rather than altering the input. Three references are signed with SHA-1
 * digests: the etsi:SignedProperties inside a detached ds:Object, the key info, and the whole
 * document through the enveloped-signature transform. The Object is built first so its
 * SignedProperties can be digested. Only after Sign returns are the Object placed inside the
 * signature and the signature appended to the root.
 */
namespace BELLERIA.Runtime
{
    using System;
    using System.Xml;
    using System.Linq;
    using System.Numerics;
    using System.Security.Cryptography;
    using System.Security.Cryptography.Xml;
    using System.Security.Cryptography.X509Certificates;

    public class SignatureInstanceES : SignatureInstance
    {
        private static readonly string NS_ETSI     = "http://uri.etsi.org/01903/v1.3.2#";
        private static readonly string NS_FACTURAE = "http://www.facturae.es/Facturae/2009/v3.2/Facturae";

        #region Protected methods

        protected override XmlDocument OnSign(XmlDocument xmlDoc)
        {
            // Sign document

            string signName = "Signature" + (new Random()).Next(12345678, 99999999);
            Signature signature = new Signature(signName);

            SignatureReference sigDocReference = null;
            SignatureReference sigParamReference = null;

            // Whitespace is preserved in the copy because it is part of what the whole-document
            // reference digests.
            XmlDocument signedDoc = new XmlDocument();
            signedDoc.PreserveWhitespace = true;

            signedDoc.LoadXml(xmlDoc.OuterXml);
            // Declaring ds on the root matters because SignatureReference.GetXml copies the root's
            // namespace declarations into each copy it digests.
            Signature.SetNSPrefix(signedDoc.DocumentElement, "ds", Signature.NS_DS);

            XmlElement qualifiedProperties = null;
            // This value is written when the serial number cannot be parsed, since any exception
            // from parsing is swallowed.
            string x509SerialNumber = "00000000";
            try
            {
                // The certificate serial is a hex string and is written out in decimal, so "0A"
                // parses to 10 and becomes "10".
                BigInteger x509IssuerSerial = BigInteger.Parse(this.SignatureCertificate.SerialNumber, System.Globalization.NumberStyles.HexNumber);
                x509SerialNumber = x509IssuerSerial.ToString("D");
            }
            catch (Exception)
            {
            }
            // The Object is created in signedDoc but left detached until after signing, so it is
            // not inside what the whole-document reference digests.
            qualifiedProperties = signedDoc.CreateElement("ds", "Object", Signature.NS_DS);

            // Set signed properties as ds:Object element to be in enveloped signature

            Signature.SetAttribute(qualifiedProperties, "Id", signName + "-Object");

            // Set namespaces in element to be properly canonicalized

            Signature.SetNSPrefix(qualifiedProperties, "ds"  , Signature.NS_DS);
            Signature.SetNSPrefix(qualifiedProperties, "etsi", SignatureInstanceES.NS_ETSI);

            // Set qualifying properties element as described in EN 319 132  http://www.etsi.org/deliver/etsi_en/319100_319199/31913201/01.01.01_60/en_31913201v010101p.pdf

            qualifiedProperties.InnerXml =
                "<etsi:QualifyingProperties Target=\"#" + signName + "\">" +
                "<etsi:SignedProperties Id=\"" + signName + "-SignedProperties\">" +
                "<etsi:SignedSignatureProperties>" +
                "<etsi:SigningTime>" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz") + "</etsi:SigningTime>" +
                "<etsi:SigningCertificate>" +
                "<etsi:Cert>" +
                "<etsi:CertDigest>" +
                "<ds:DigestMethod Algorithm=\"http://www.w3.org/2000/09/xmldsig#sha1\"></ds:DigestMethod>" +
                "<ds:DigestValue>" + Convert.ToBase64String(HexStringToByteArray(this.SignatureCertificate.Thumbprint)) + "</ds:DigestValue>" +
                "</etsi:CertDigest>" +
                "<etsi:IssuerSerial>" +
                "<ds:X509IssuerName>" + this.SignatureCertificate.IssuerName.Name + "</ds:X509IssuerName>" +
                "<ds:X509SerialNumber>" + x509SerialNumber + "</ds:X509SerialNumber>" +
                "</etsi:IssuerSerial>" +
                "</etsi:Cert>" +
                "</etsi:SigningCertificate>" +
                "<etsi:SignaturePolicyIdentifier>" +
                "<etsi:SignaturePolicyId>" +
                "<etsi:SigPolicyId>" +
                "<etsi:Identifier>http://www.facturae.es/politica_de_firma_formato_facturae/politica_de_firma_formato_facturae_v3_1.pdf</etsi:Identifier>" +
                "<etsi:Description>Política de Firma FacturaE v3.1</etsi:Description>" +
                "</etsi:SigPolicyId>" +
                "<etsi:SigPolicyHash>" +
                "<ds:DigestMethod Algorithm=\"http://www.w3.org/2000/09/xmldsig#sha1\"></ds:DigestMethod>" +
                "<ds:DigestValue>Ohixl6upD6av8N7pEvDABhEL6hM=</ds:DigestValue>" +
                "</etsi:SigPolicyHash>" +
                "</etsi:SignaturePolicyId>" +
                "</etsi:SignaturePolicyIdentifier>" +
                "<etsi:SignerRole>" +
                "<etsi:ClaimedRoles>" +
                "<etsi:ClaimedRole>emisor</etsi:ClaimedRole>" +
                "</etsi:ClaimedRoles>" +
                "</etsi:SignerRole>" +
                "</etsi:SignedSignatureProperties>" +
                "<etsi:SignedDataObjectProperties>" +
                "<etsi:DataObjectFormat ObjectReference=\"#" + signName + "-DocumentReference\">" +
                "<etsi:Description>Factura electrónica</etsi:Description>" +
                "<etsi:MimeType>text/xml</etsi:MimeType>" +
                "</etsi:DataObjectFormat>" +
                "</etsi:SignedDataObjectProperties>" +
                "</etsi:SignedProperties>" +
                "</etsi:QualifyingProperties>";

            // The literal above holds exactly one SignedProperties element in the etsi namespace,
            // so index 0 is that element.
            XmlNodeList qualifiedPropertiesNodes = qualifiedProperties.GetElementsByTagName("SignedProperties", SignatureInstanceES.NS_ETSI);
            // Its Id becomes the reference URI, so signName "Signature12345678" gives
            // "#Signature12345678-SignedProperties".
            sigParamReference = signature.AddDocument(qualifiedPropertiesNodes[0] as XmlElement, qualifiedPropertiesNodes[0].Attributes["Id"].Value);

            // Set additional attributes for reference

            sigParamReference.DigestMethod  = SignatureReference.DgstMethod.SHA1;
            sigParamReference.ID            = signName + "-SignedPropertiesReference";
            // This Type value marks the reference as pointing at signed properties rather than
            // ordinary data.
            sigParamReference.Type          = "http://uri.etsi.org/01903#SignedProperties";

            // Set namespaces in element to be properly canonicalized

            sigParamReference.AddNamespace("ds"   , Signature.NS_DS);
            // GetXml adds these prefixes to the digested copy only when the document's root does
            // not already declare them.
            sigParamReference.AddNamespace("etsi" , SignatureInstanceES.NS_ETSI);
            sigParamReference.AddNamespace("fe"   , SignatureInstanceES.NS_FACTURAE);

            sigParamReference = signature.AddKeyInfoReference();
            // Inclusive C14N that is unpublished: it affects the digest but is not listed in
            // ds:Transforms, and its presence stops GetXml from adding a default one.
            sigParamReference.AddTransform(new XmlDsigC14NTransform(), false);
            sigParamReference.DigestMethod = SignatureReference.DgstMethod.SHA1;
            sigParamReference.ID = signName + "-KeyInfoReference";

            sigParamReference.AddNamespace("ds"   , Signature.NS_DS);
            sigParamReference.AddNamespace("etsi" , SignatureInstanceES.NS_ETSI);
            sigParamReference.AddNamespace("fe"   , SignatureInstanceES.NS_FACTURAE);

            // A null ID gives the reference an empty URI, which stands for the whole document.
            sigDocReference = signature.AddDocument(signedDoc.DocumentElement, null);
            // No canonicalization transform is added here, so GetXml appends an unpublished
            // inclusive C14N after this enveloped-signature transform.
            sigDocReference.AddTransform(new XmlDsigEnvelopedSignatureTransform(), true);
            sigDocReference.DigestMethod = SignatureReference.DgstMethod.SHA1;
            sigDocReference.ID = signName + "-DocumentReference";
            
            sigDocReference.AddNamespace("ds", Signature.NS_DS);
            sigDocReference.AddNamespace("fe", NS_FACTURAE);

            signature.AddNamespace("ds"  , Signature.NS_DS);
            signature.AddNamespace("etsi", SignatureInstanceES.NS_ETSI);
            signature.AddNamespace("fe"  , SignatureInstanceES.NS_FACTURAE);

            // The signature value is RSA-SHA1, matching the SHA-1 digests of all three references.
            signature.SignatureMethod = Signature.SignMethod.RSA_SHA1;

            XmlElement sig = signature.Sign(signedDoc, new XmlDsigC14NTransform(), this.SignatureCertificate);

            // Declaring etsi on the signature keeps the prefix in scope for the
            // QualifyingProperties appended next.
            Signature.SetNSPrefix(sig, "etsi", SignatureInstanceES.NS_ETSI);

            // QualifyingProperties targets "#" plus signName, the same name given to the
            // Signature, and refers to the document reference by the "-DocumentReference" ID set
            // above.
            sig.AppendChild(qualifiedProperties);
            // Appending the signature as the root's last child makes it an enveloped signature.
            signedDoc.DocumentElement.AppendChild(sig);

            return signedDoc;
        }

        private byte[] HexStringToByteArray(string hex)
        {
            // Takes every even index and reads two hex characters, so "0A1F" gives {0x0A, 0x1F};
            // applied to the 40-character SHA-1 Thumbprint, this yields the 20-byte certificate
            // digest.
            return Enumerable.Range(0, hex.Length).Where(x => x % 2 == 0).Select(x => Convert.ToByte(hex.Substring(x, 2), 16)).ToArray();
        }

        private string HexStringToString(string hex)
        {
            return new string(Enumerable.Range(0, hex.Length)
                                        .Where(x => x % 2 == 0)
                                        .Select(x => Convert.ToByte(hex.Substring(x, 2), 16) >= 32 ? Convert.ToChar(Convert.ToByte(hex.Substring(x, 2), 16)) : Convert.ToChar(32))
                                        .ToArray());
        }
        #endregion
    }
}
