/*
 * Uses the same <AddOns>/<AddOn> XML shape as the installed list, but for InstallingAddOn entries,
 * also without namespace declarations.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Evbetix.ClientAgent.Model
{
    [XmlRoot("AddOns")]
    public class InstallingAddOnCollection
    {
        [XmlElement("AddOn")]
        public List<InstallingAddOn> AddOns { get; set; }

        [XmlNamespaceDeclarations]
        public XmlSerializerNamespaces Namespaces { get; set; } = NoNamespaces.Create();
    }
}
