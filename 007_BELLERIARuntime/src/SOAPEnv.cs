/*
 * Builds an empty SOAP 1.1 Envelope holding a Header and a Body, all in the SOAP 1.1 namespace
 * under the prefix soap, for the Czech signer to fill.
 */
namespace BELLERIA.Runtime
{
    using System.Xml;

    internal class SOAPenv
    {
        public static readonly string NS_SOAP11 = "http://schemas.xmlsoap.org/soap/envelope/";
        public static readonly string NS_SOAP12 = "http://www.w3.org/2003/05/soap-envelope";

        /// <summary>
        /// The envelope is created by xmlDoc but left detached, so the caller must append it
        /// itself.
        /// </summary>
        public static XmlElement GetMessage11(XmlDocument xmlDoc)
        {
            // Create Envelope
            XmlElement xmlSoapEnv = xmlDoc.CreateElement("soap", "Envelope", NS_SOAP11);

            // Create header
            XmlElement soapHeader = xmlDoc.CreateElement("soap", "Header", NS_SOAP11);
            xmlSoapEnv.AppendChild(soapHeader);

            // Create body
            XmlElement soapBody = xmlDoc.CreateElement("soap", "Body", NS_SOAP11);
            xmlSoapEnv.AppendChild(soapBody);

            return xmlSoapEnv;
        }
    }
}
