/*
 * Gives the XML form of the installed add-on list: an <AddOns> root with one <AddOn> element per
 * entry. NoNamespaces.Create maps the empty prefix to the empty namespace, so XmlSerializer writes
 * no xmlns:xsi or xmlns:xsd declarations on the root.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Evbetix.ClientAgent.Model
{
    [XmlRoot("AddOns")]
    public class InstalledAddOnCollection
    {
        [XmlElement("AddOn")]
        public List<InstalledAddOn> AddOns { get; set; }

        [XmlNamespaceDeclarations]
        public XmlSerializerNamespaces Namespaces { get; set; } = NoNamespaces.Create();
    }

    static class NoNamespaces
    {
        /// <summary>
        /// Written documents declare no namespace prefixes.
        /// </summary>
        public static XmlSerializerNamespaces Create()
        {
            XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
            namespaces.Add(string.Empty, string.Empty);
            return namespaces;
        }
    }
}
