/*
 * Describes one ds:Reference of an XML signature and computes its digest. GetXml copies the
 * referenced element into a standalone document. It gives that copy the namespace declarations of
 * the target document's root plus any registered extras, then runs the transform chain. Finally it
 * builds a ds:Reference with the published transforms, the digest method and the Base64 digest.
 * Signers set DigestMethod, ID, Type, transforms and namespaces before the element is built.
 */
namespace BELLERIA.Runtime
{
    using System;
    using System.Xml;
    using System.Security.Cryptography.Xml;
    using System.Security.Cryptography;
    using System.IO;
    using System.Collections.Generic;

    using System.Linq;

    internal class SignatureReference
    {
        private XmlElement xml;
        private String refURI, refID, refType;
        private List<SignatureTransform> transformList = new List<SignatureTransform>();
        /// <summary>
        /// Extra prefix-to-namespace bindings for the digested copy; adding the same prefix twice
        /// keeps the later namespace.
        /// </summary>
        private Dictionary<string, string> nsList = new Dictionary<string, string>();

        /// <summary>
        /// Must be set before GetXml, which uses its Name to create the hash algorithm and its URI
        /// for ds:DigestMethod.
        /// </summary>
        public SignatureReference.DgstMethod DigestMethod { get; set; }

        public XmlElement Data
        {
            get { return xml; }
            set { xml = value; }
        }

        public string URI
        {
            get { return refURI; }
            set { refURI = value; }
        }

        public string ID
        {
            get { return refID; }
            set { refID = value; }
        }

        public string Type
        {
            get { return refType; }
            set { refType = value; }
        }

        public SignatureReference(XmlElement xmlData, string referenceID)
        {
            this.xml   = xmlData;
            this.refID = referenceID;
            // A null ID yields an empty URI meaning the whole document; otherwise "DOC-1" becomes
            // "#DOC-1".
            this.refURI = this.refID != null ? "#" + this.refID : "";
        }

        /// <summary>
        /// A closed set of digest choices, each pairing a hash algorithm name with its XML-DSig
        /// identifier; the private constructor allows no others.
        /// </summary>
        public sealed class DgstMethod
        {
            private DgstMethod(string name, string uri) { Name = name; URI = uri; }

            public static readonly DgstMethod SHA1   = new DgstMethod("SHA1", "http://www.w3.org/2000/09/xmldsig#sha1");
            public static readonly DgstMethod SHA256 = new DgstMethod("SHA256", "http://www.w3.org/2001/04/xmlenc#sha256");
            public static readonly DgstMethod SHA512 = new DgstMethod("SHA512", "http://www.w3.org/2001/04/xmlenc#sha512");

            public string Name { get; private set; }
            public string URI { get; private set; }
        }

        private class SignatureTransform
        {
            private Transform transf;
            public Transform Transform
            {
                get { return this.transf; }
            }

            /// <summary>
            /// Publish decides only whether the transform appears in ds:Transforms; unpublished
            /// transforms still change the digest.
            /// </summary>
            private bool pub = true;
            public bool Publish
            {
                get { return this.pub; }
            }

            public SignatureTransform(Transform transform, bool publish)
            {
                this.transf = transform;
                this.pub = publish;
            }
        }

        public void AddTransform(Transform transform, bool publish = true)
        {
        	transformList.Add(new SignatureTransform(transform, publish));
        }

        public void AddNamespace(string nsPrefix, string ns)
        {
            nsList[nsPrefix] = ns;
        }

        public XmlElement GetXml(XmlDocument xmlDoc)
        {
			XmlElement xe = xmlDoc.CreateElement("ds", "Reference", Signature.NS_DS);
			if (refID != null) Signature.SetAttribute(xe, "Id", refID);
			if (refType != null) Signature.SetAttribute(xe, "Type", refType);
            // some refs can  have empty @URI (filled with '#') to point to whole document, which is created in process
            Signature.SetAttribute(xe, "URI", refURI);

            XmlDocument xsignedInfo = new XmlDocument();
            xsignedInfo.PreserveWhitespace = true;
            MemoryStream ex = null;

			// Working on a copy leaves the original element untouched by the namespace additions
			// and the transforms.
			xsignedInfo.LoadXml(xml.OuterXml);

            // Set namespaces to express value...
            foreach (XmlAttribute nsPrefix in xmlDoc.DocumentElement.SelectNodes("namespace::*")) // https://stackoverflow.com/a/15881002
            {
                if (nsPrefix.LocalName != "xml")
                {
                    xsignedInfo.DocumentElement.SetAttributeNode(xsignedInfo.ImportNode(nsPrefix, true) as XmlAttribute);
                }
            }
            // + namespaces from `nsList`
            foreach (KeyValuePair<string, string> kvp in nsList)
            {
                // A registered prefix is added only when the root does not already bind it, so the
                // document's own binding wins.
                if (xmlDoc.DocumentElement.SelectSingleNode(String.Format("namespace::{0}", kvp.Key)) == null)
                {
                    Signature.SetNSPrefix(xsignedInfo.DocumentElement, kvp.Key, kvp.Value);
                }
            }

            HashAlgorithm hashAlgExc = null;
            HashAlgorithm hashAlg = null;
            byte[] hash = null;

            bool bC14N = false;
            foreach (SignatureTransform tr in transformList)
            {
                if (tr.Transform is XmlDsigC14NTransform
                     || tr.Transform is XmlDsigC14NWithCommentsTransform
                     || tr.Transform is XmlDsigExcC14NTransform
                     || tr.Transform is XmlDsigExcC14NWithCommentsTransform)
                {
                    bC14N = true;
                    break;
                }
            }
            // Ensures some canonicalization runs. The added inclusive C14N is unpublished and
            // stays in the list, so a later call finds it and adds no second one.
            if (bC14N == false)
            {
                this.AddTransform(new XmlDsigC14NTransform(), false);
            }

            XmlElement xtrs = xmlDoc.CreateElement("ds", "Transforms", Signature.NS_DS);
            foreach (SignatureTransform tr in transformList)
            {
                // Each transform reads the last Stream output if one exists, otherwise the current
                // document, so the transforms run as a chain in the order added.
                if (ex != null)
                {
                    tr.Transform.LoadInput(ex);
                }
                else
                {
                    tr.Transform.LoadInput(xsignedInfo);
                }

        		if (tr.Transform.OutputTypes.Contains(typeof(XmlDocument)))
                {
                	// The hash is recomputed after each transform that outputs a document or a
                	// stream, so the digest comes from the last such transform; a document is
                	// hashed as the UTF-8 bytes of its OuterXml.
                	xsignedInfo = tr.Transform.GetOutput() as XmlDocument;

                    hashAlgExc = System.Security.Cryptography.HashAlgorithm.Create(this.DigestMethod.Name);
                    hash = hashAlgExc.ComputeHash(System.Text.Encoding.UTF8.GetBytes(xsignedInfo.OuterXml));
		        }
		        else if (tr.Transform.OutputTypes.Contains(typeof(Stream)))
                {
                	ex = tr.Transform.GetOutput(typeof(Stream)) as MemoryStream;

                    hashAlg = System.Security.Cryptography.HashAlgorithm.Create(this.DigestMethod.Name);
                    // Stream output is hashed as raw bytes and also becomes the input of the next
                    // transform.
                    hash = hashAlg.ComputeHash(ex.ToArray());
		        }
		        else if (tr.Transform.OutputTypes.Contains(typeof(XmlNodeList)))
		        {
		        	tr.Transform.GetOutput(typeof(XmlNodeList));
		        }

                if (tr.Publish == true)
                {
                	XmlElement xtr = xmlDoc.CreateElement("ds", "Transform", Signature.NS_DS);
					Signature.SetAttribute(xtr, "Algorithm", tr.Transform.Algorithm);
					xtrs.AppendChild(xtr);
                }
            }
			// ds:Transforms is written only when at least one transform is published, and it lists
			// them in the order they ran.
			if (xtrs.HasChildNodes) xe.AppendChild(xtrs);

            XmlElement xdigestMethod = xmlDoc.CreateElement("ds", "DigestMethod", Signature.NS_DS);
            Signature.SetAttribute(xdigestMethod, "Algorithm", this.DigestMethod.URI);
            xe.AppendChild(xdigestMethod);

            XmlElement xdigestValue = xmlDoc.CreateElement("ds", "DigestValue", Signature.NS_DS);
            // The digest is written as Base64, so a 32-byte SHA-256 digest becomes 44 characters.
            xdigestValue.InnerText = System.Convert.ToBase64String(hash);
			xe.AppendChild(xdigestValue);

            return xe;
        }
    }
}
