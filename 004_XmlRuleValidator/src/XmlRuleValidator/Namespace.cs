/*
 * Holds a prefix and namespace URI pair. DOMRuleLoader_1_0 reads it from a namespace element and
 * adds it to a Match; the XmlAttribute mappings allow serialisation as attributes.
 */
using System.Xml.Serialization;

namespace XmlRuleValidator
{
    public class Namespace
    {
        private string prefix;
        private string valueStr;

        [XmlAttribute("prefix")]
        public string Prefix
        {
            get { return prefix; }
            set { prefix = value; }
        }

        [XmlAttribute("value")]
        public string Value
        {
            get { return valueStr; }
            set { valueStr = value; }
        }
    }
}
