/*
 * Produces digital signatures for generated output. Signature builds a detached XML-DSig
 * ds:Signature element: it collects references, builds KeyInfo and then SignedInfo, canonicalizes
 * a standalone copy of SignedInfo, hashes it, RSA-signs the hash and assembles the result.
 * SignatureInstance is a COM-visible base whose Sign reads a MappingInstance's output as XML or
 * raw text, hands it to a virtual OnSign hook and writes the result back as binary output.
 * SetSignatureCertificate must run before Sign, because the hooks read the certificate it loads.
 * SignatureInstanceCR overrides the XML hook to embed a CMS signature and the certificate into
 * FirmaDigital nodes.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Pkcs;
using System.Xml;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace BELLERIA.Runtime {
    /// <summary>
    /// Every message gets the prefix "Signature Exception: " before the caller's text.
    /// </summary>
    public class SignatureException : Exception {
            public SignatureException(string text) :
                base(String.Format("Signature Exception: {0}", text)) {

                }
    }
    /// <summary>
    /// Call order matters: set SignatureMethod, add references with AddDocument or
    /// AddKeyInfoReference, optionally AddNamespace, then call Sign. Sign and GetSignedInfo read
    /// SignatureMethod.Name, Hash and URI.
    /// </summary>
    class Signature {
        public static readonly String  NS_DS = "http://www.w3.org/2000/09/xmldsig#";
        public static readonly string NS_XML = "http://www.w3.org/2000/xmlns/";

        #region Nested Types

        /// <summary>
        /// Each descriptor serves three uses. Name picks the formatter in Sign, Hash is passed to
        /// SetHashAlgorithm and HashAlgorithm.Create, and URI becomes the SignatureMethod Algorithm
        /// attribute. The private constructor limits the set to the three static instances.
        /// </summary>
        public sealed class SignMethod {
            public static readonly SignMethod RSA_SHA1 = new SignMethod("RSA_SHA1", "SHA1",
                "http://www.w3.org/2000/09/xmldsig#rsa-sha1");
            public static readonly SignMethod RSA_SHA256 = new SignMethod("RSA_SHA256", "SHA256",
                "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256");
            public static readonly SignMethod RSA_SHA512 = new SignMethod("RSA_SHA512", "SHA512",
                "http://www.w3.org/2001/04/xmldsig-more#rsa-sha512");

            private SignMethod(string name, string hash, string uri) {
                this.Name = name;
                this.Hash = hash;
                this.URI = uri;
            }

            public string Name { get; private set; }
            public string Hash { get; private set; }
            public string URI { get; private set; }
        }

        #endregion

        #region Fields

        /// <summary>
        /// This becomes the Signature element's Id and the prefix of the derived Ids. For example,
        /// "Sig1" yields "Sig1-KeyInfo", "Sig1-SignedInfo" and "Sig1-SignatureValue".
        /// </summary>
        private string ID;
        readonly string nsPrefixDS = "ds";
        private SignMethod sigMth = SignMethod.RSA_SHA1;
        /// <summary>
        /// GetSignedInfo emits one Reference element per entry, in insertion order.
        /// </summary>
        private List<SignatureReference> signRefList = new List<SignatureReference>();
        /// <summary>
        /// The indexer assignment in AddNamespace means a repeated prefix replaces the earlier
        /// namespace.
        /// </summary>
        private Dictionary<string, string> nsList = new Dictionary<string, string>();
        /// <summary>
        /// This identifies which reference GetSignedInfo must point at the KeyInfo element.
        /// </summary>
        private SignatureReference keyInfoRef;

        #endregion

        public Signature(string signatureID) {
            this.ID = signatureID;
        }

        public SignMethod SignatureMethod { get; set; }

        public SignatureReference AddDocument(XmlElement xmlData, string referenceID=null) {
            SignatureReference refer = new SignatureReference(xmlData, referenceID);
            signRefList.Add(refer);
            return refer;
        }

        /// <summary>
        /// The reference starts with no data and no URI; GetSignedInfo fills both from the built
        /// KeyInfo. Only the last call's reference is remembered, while earlier ones stay in the
        /// list as they are.
        /// </summary>
        public SignatureReference AddKeyInfoReference() {
            SignatureReference refer = new SignatureReference(null, null);
            signRefList.Add(refer);
            keyInfoRef = refer;
            return refer;
        }

        /// <summary>
        /// These declarations are added only to the copy of SignedInfo that gets canonicalized, and
        /// only for prefixes not already in scope there.
        /// </summary>
        public void AddNamespace(string nsPrefix, string ns)
        {
            nsList[nsPrefix] = ns;
        }

        public static void SetAttribute(XmlElement e, string name, string value)
        {
            XmlAttribute attribute = e.OwnerDocument.CreateAttribute(name);
            attribute.Value = value;
            e.Attributes.Append(attribute);
        }

        /// <summary>
        /// Namespace declarations must be created in the reserved xmlns namespace, which produces
        /// an xmlns:prefix="ns" attribute.
        /// </summary>
        public static void SetNSPrefix(XmlElement e, string prefix, string ns)
        {
            XmlAttribute attribute = e.OwnerDocument.CreateAttribute("xmlns",
                prefix, NS_XML);
            attribute.Value = ns;
            e.Attributes.Append(attribute);
        }

        /// <summary>
        /// KeyInfo is built before SignedInfo because the KeyInfo reference needs its Id and
        /// element. The returned Signature element belongs to xmlDoc but is not inserted into it;
        /// placement is left to the caller.
        /// </summary>
        public XmlElement Sign(XmlDocument xmlDoc, Transform canonalizationMethod,
            X509Certificate2 signingCert) {
            XmlElement keyInfo = GetKeyInfo(xmlDoc, signingCert, ID + "-KeyInfo");
            XmlElement signInfo = GetSignedInfo(xmlDoc, canonalizationMethod, signingCert, keyInfo);

            AsymmetricSignatureFormatter formatter = null;

            // The formatter is chosen by name prefix. Any other name leaves it null and triggers
            // the InvalidOperationException below.
            if (this.SignatureMethod.Name.StartsWith("RSA_SHA1"))
            {
                formatter = new RSAPKCS1SignatureFormatter(signingCert.PrivateKey);
            }
            else if (this.SignatureMethod.Name.StartsWith("RSA_SHA256") || 
                this.SignatureMethod.Name.StartsWith("RSA_SHA512"))
            {
                // The certificate's own RSA key, which takes the SHA256 and SHA512 hashes set below
                // on every platform.
                formatter = new RSAPKCS1SignatureFormatter(signingCert.GetRSAPrivateKey());
            }
            if (formatter == null) {
                throw new InvalidOperationException();
            }
            formatter.SetHashAlgorithm(this.SignatureMethod.Hash);

            // SignedInfo is reloaded as its own document so it can be canonicalized alone, keeping
            // whitespace so the bytes match the serialized element.
            XmlDocument sigDoc = new XmlDocument();
            sigDoc.PreserveWhitespace = true;
            sigDoc.LoadXml(signInfo.OuterXml);
            // A standalone copy loses namespaces inherited from xmlDoc, so the root's in-scope
            // declarations are copied onto it. The implicit xml namespace and the SignedInfo
            // element's own prefix are skipped.
            foreach (XmlAttribute ns in xmlDoc.DocumentElement.SelectNodes("namespace::*"))
            {
                if (ns.LocalName == "xml") continue;
                if (ns.Prefix != sigDoc.DocumentElement.Prefix) {
                    sigDoc.DocumentElement.SetAttributeNode(sigDoc.ImportNode(ns, true) as XmlAttribute);
                }
            }
            // Set extra namespaces
            foreach (KeyValuePair<string, string> nm in nsList)
            {
                // Only prefixes not yet in scope are declared, so an entry in nsList never
                // overrides a namespace copied from the document.
                XmlNode nSelected = sigDoc.DocumentElement.SelectSingleNode(string.Format("namespace::{0}", nm.Key));

                if (nSelected == null) {
                    SetNSPrefix(sigDoc.DocumentElement, nm.Key, nm.Value);
                }
            }

            canonalizationMethod.LoadInput(sigDoc);
            // The canonical bytes are taken with ToArray, which requires the output to be a
            // MemoryStream.
            MemoryStream stream = canonalizationMethod.GetOutput(typeof(Stream)) as MemoryStream;

            // The digest is computed separately and then signed by CreateSignature. Both the hash
            // and the formatter's hash name come from SignatureMethod.Hash, so they agree.
            HashAlgorithm md = HashAlgorithm.Create(this.SignatureMethod.Hash);
            byte[] hashVal = md.ComputeHash(stream.ToArray());

            byte[] sigVal = formatter.CreateSignature(hashVal);

            XmlElement sigValue = xmlDoc.CreateElement(nsPrefixDS,
                "SignatureValue",NS_DS);
            sigValue.InnerText = System.Convert.ToBase64String(sigVal);
            SetAttribute(sigValue, "Id", ID + "-SignatureValue");

            // Children are appended in the order SignedInfo, SignatureValue, KeyInfo, which is the
            // XML-DSig element sequence.
            XmlElement signature = xmlDoc.CreateElement(nsPrefixDS,
                "Signature", NS_DS);
            SetAttribute(signature, "Id", ID);
            signature.AppendChild(signInfo);
            signature.AppendChild(sigValue);
            signature.AppendChild(keyInfo);
            return signature;
        }

        /// <summary>
        /// KeyInfo carries the base64 DER certificate in X509Data plus the RSA modulus and exponent
        /// in KeyValue.
        /// </summary>
        private XmlElement GetKeyInfo(XmlDocument xmlDoc,
            X509Certificate2 signingCert, string keyInfoID) 
        {
            XmlElement keyInfo = xmlDoc.CreateElement(nsPrefixDS,
                "KeyInfo", NS_DS);
            SetAttribute(keyInfo, "Id", keyInfoID);

            XmlElement x509Data = xmlDoc.CreateElement(nsPrefixDS,
                "X509Data", NS_DS);

            XmlElement eX509Cert = xmlDoc.CreateElement(nsPrefixDS,
                "X509Certificate", NS_DS);
            eX509Cert.InnerText = System.Convert.ToBase64String(signingCert.RawData);

            x509Data.AppendChild(eX509Cert);

            keyInfo.AppendChild(x509Data);

            System.Security.Cryptography.RSACryptoServiceProvider rsa = signingCert.PrivateKey as RSACryptoServiceProvider;
            // Passing false exports only the public parameters, so no private material reaches the
            // XML.
            RSAParameters rsaParams = rsa.ExportParameters(false);

            XmlElement keyValue = xmlDoc.CreateElement(nsPrefixDS, "KeyValue", NS_DS);
            XmlElement rsaKeyValue = xmlDoc.CreateElement(nsPrefixDS, "RSAKeyValue", NS_DS);
            XmlElement modulus = xmlDoc.CreateElement(nsPrefixDS, "Modulus", NS_DS);
            XmlElement exponent = xmlDoc.CreateElement(nsPrefixDS, "Exponent", NS_DS);
            modulus.InnerText = System.Convert.ToBase64String(rsaParams.Modulus);
            exponent.InnerText = System.Convert.ToBase64String(rsaParams.Exponent);
            rsaKeyValue.AppendChild(modulus);
            rsaKeyValue.AppendChild(exponent);
            keyValue.AppendChild(rsaKeyValue);

            keyInfo.AppendChild(keyValue);

            return keyInfo;
        }

        /// <summary>
        /// SignedInfo holds CanonicalizationMethod with the transform's Algorithm URI,
        /// SignatureMethod with the chosen URI, then each reference's XML from
        /// SignatureReference.GetXml.
        /// </summary>
        private XmlElement GetSignedInfo(XmlDocument xmlDoc,
            Transform canonalizationMethod, X509Certificate2 signingCert,
            XmlElement elKeyInfo) 
        {
            XmlElement signedInfo = xmlDoc.CreateElement(nsPrefixDS,
                "SignedInfo", NS_DS);

            SetAttribute(signedInfo, "Id", ID + "-SignedInfo");

            XmlElement canonMethod = xmlDoc.CreateElement(nsPrefixDS,
                "CanonicalizationMethod", NS_DS);
            XmlAttribute attr = xmlDoc.CreateAttribute("Algorithm");
            attr.Value = canonalizationMethod.Algorithm;
            canonMethod.Attributes.Append(attr);
            signedInfo.AppendChild(canonMethod);

            XmlElement signMethod = xmlDoc.CreateElement(nsPrefixDS,
                "SignatureMethod", NS_DS);
            attr = xmlDoc.CreateAttribute("Algorithm");
            attr.Value =  this.SignatureMethod.URI;
            signMethod.Attributes.Append(attr);
            signedInfo.AppendChild(signMethod);

            foreach (var item in signRefList.Select((value, i) => new { i, value })) {
                SignatureReference signRef = item.value;
                // The KeyInfo reference is resolved here because the KeyInfo Id and element exist
                // only once GetKeyInfo has run.
                if (signRef == keyInfoRef) {
                    signRef.URI = "#" + elKeyInfo.Attributes["Id"].Value;
                    signRef.Data = elKeyInfo;
                }
                signedInfo.AppendChild(signRef.GetXml(xmlDoc));
            }
            return signedInfo;
        }
    }

    public class CertificateNotFoundException : Exception {
        /// <summary>
        /// The hash is argument {0} but is printed last in the message.
        /// </summary>
        public CertificateNotFoundException(string keyHash, StoreName storeName, StoreLocation storeLocation) :
            base(String.Format("Certificate not found! StoreName: {1}, StoreLocation: {2}, Hash: {0}", keyHash, storeName.ToString(), storeLocation.ToString())) {
            
        }
    }
    public class CertificateWithoutPKException : Exception {
        public CertificateWithoutPKException(string keyHash, StoreName storeName, StoreLocation storeLocation) :
            base(String.Format("Certificate has no Private Key! StoreName: {1}, StoreLocation: {2}, Hash: {0}", keyHash, storeName.ToString(), storeLocation.ToString())) {

        }
    }

    /// <summary>
    /// Sign dispatches on the output's tree type to one of two OnSign hooks. The default hooks
    /// return their input unchanged, so in the XML case the base class only re-serializes the
    /// document.
    /// </summary>
    [ComVisible(true)]
    [ProgId("FD.Runtime.SignatureInstance.1")]
    [Guid("E19403D6-33AC-4A77-9BF2-113FED6FD4FE")]
    [ClassInterface(ClassInterfaceType.None)]
    abstract public class SignatureInstance: ISignatureInstance {
        private X509Certificate2 signCert = null;
        public X509Certificate2 SignatureCertificate { get { return signCert; } }

        [ComVisible(true)]
        public void SetSignatureCertificate(string certHash, bool currentUser) {
            // Delegating to a virtual hook lets subclasses change how the certificate is located.
            OnSetSignatureCertificate(certHash, currentUser);
        }

        [ComVisible(true)]
        public void Sign(MappingInstance instance) {
            if (instance.Output.Type == TreeType.XML) {
                // 0-XML
                XmlDocument xmlDoc = new XmlDocument();
                // With whitespace preservation off, insignificant whitespace is dropped on load
                // and never reaches the re-serialized output.
                xmlDoc.PreserveWhitespace = false;
                xmlDoc.Load(instance.Output.XmlContent);
                xmlDoc = OnSign(xmlDoc);
                // The document is written into a fresh stream as UTF-8 with empty newline
                // characters. CloseOutput false keeps that stream open after the writer is
                // disposed.
                instance.Output.XmlContent = new MemoryStream();
                var settings = new XmlWriterSettings { CloseOutput = false, Encoding = Encoding.UTF8, CheckCharacters = false, NewLineChars = string.Empty };
                using (XmlWriter xw = System.Xml.XmlWriter.Create(instance.Output.XmlContent, settings)) {
                    xmlDoc.Save(xw);
                    xw.Flush();
                }
                // Only the XML and TXT types reach a branch that sets BinaryOutput; any other type
                // leaves the output untouched.
                instance.Output.BinaryOutput = true;
            } else if (instance.Output.Type == TreeType.TXT) {
                // The buffer is sized to the full stream length, and the signed bytes replace the
                // output stream as a new MemoryStream.
                byte [] txtBytes = new byte[instance.Output.XmlContent.Length];
                instance.Output.XmlContent.Read(txtBytes, 0, txtBytes.Count());
                byte[] signedBytes = OnSign(txtBytes);
                instance.Output.XmlContent = new MemoryStream(signedBytes);
                instance.Output.BinaryOutput = true;
            }
        }

        protected virtual XmlDocument OnSign(XmlDocument xmlDoc) {
            return xmlDoc;
        }

        protected virtual byte[] OnSign(byte [] txtDoc) {
            return txtDoc;
        }

        /// <summary>
        /// The certificate is looked up in the personal ("My") store, for the current user or the
        /// local machine.
        /// </summary>
        protected virtual void OnSetSignatureCertificate(string certHash, bool currentUser=true) {
            signCert = GetCertificate(StoreName.My, 
                (currentUser? StoreLocation.CurrentUser : StoreLocation.LocalMachine),
                certHash);
        }

        protected X509Certificate2 GetCertificate(StoreName storeName, StoreLocation storeLocation, string certHash) {
            X509Store prMyStore = new X509Store(storeName, storeLocation);
            prMyStore.Open(OpenFlags.ReadOnly);
            // Passing false as validOnly lets expired or unverified certificates match the
            // thumbprint. The first match is used and must carry a private key.
            X509Certificate2Collection certs = prMyStore.Certificates.Find(X509FindType.FindByThumbprint, certHash, false);
            prMyStore.Close();
            if (certs.Count == 0) {
                throw new CertificateNotFoundException(certHash, storeName, storeLocation);
            }
            if (!certs[0].HasPrivateKey) {
                throw new CertificateWithoutPKException(certHash, storeName, storeLocation);
            }
            return certs[0];
        }
    }

    /// <summary>
    /// The firma and x509Certificado text nodes are blanked, the whole document's UTF-8 bytes are
    /// CMS-signed with them empty, and the nodes are then refilled with the base64 CMS and
    /// certificate. A node without an existing text child is never selected and stays empty.
    /// </summary>
    class SignatureInstanceCR: SignatureInstance {
        protected override XmlDocument OnSign(XmlDocument xmlDoc) {

            XmlNamespaceManager nsManager = new XmlNamespaceManager(xmlDoc.NameTable);
            // Because "hd" is bound to the root's namespace, FirmaDigital must share that
            // namespace to be found.
            nsManager.AddNamespace("hd", xmlDoc.DocumentElement.NamespaceURI);

            XmlNode firmaNode = xmlDoc.SelectSingleNode("//hd:FirmaDigital/hd:firma/text()", nsManager);
            XmlNode x509Node = xmlDoc.SelectSingleNode("//hd:FirmaDigital/hd:x509Certificado/text()", nsManager);

            if (firmaNode != null)
                firmaNode.Value = "";
            if (x509Node != null)
                x509Node.Value = "";

            var data = System.Text.UTF8Encoding.UTF8.GetBytes(xmlDoc.OuterXml);
            // The ContentInfo is not marked detached, so the encoded CMS embeds the signed
            // document bytes.
            var content = new ContentInfo(data);
            SignedCms cms = new SignedCms(content);
            CmsSigner signer = new CmsSigner(SignatureCertificate);
            signer.Certificates.Add(SignatureCertificate);
            // No chain certificates are added automatically; the one explicitly added to
            // signer.Certificates is what gets included.
            signer.IncludeOption = X509IncludeOption.None;
            cms.ComputeSignature(signer);

            if (firmaNode != null)
                firmaNode.Value = System.Convert.ToBase64String(cms.Encode());
            if (x509Node != null)
                x509Node.Value = System.Convert.ToBase64String(SignatureCertificate.GetRawCertData());

            return xmlDoc;
        }
    }
}
