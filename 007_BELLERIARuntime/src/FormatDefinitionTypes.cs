using System;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace BELLERIA.Runtime
{
    /// <summary>
    /// The root of Flow.xml: the format's attributes, its properties and its flow of mappings.
    /// </summary>
    [Serializable()]
    [XmlType(AnonymousType = true, Namespace = "urn:SAPBusinessOne:schemas:formatdefinition")]
    [XmlRoot(Namespace = "urn:SAPBusinessOne:schemas:formatdefinition", IsNullable = false)]
    public class FormatDefinition
    {
        [XmlElement("property")]
        public complexPropertyType[] property { get; set; }

        public flowType flow { get; set; }

        [XmlAttribute()]
        public string name { get; set; }

        [XmlAttribute()]
        public string version { get; set; }

        [XmlAttribute()]
        public string schema_version { get; set; }

        [XmlAttribute()]
        public string evbetix_version { get; set; }

        [XmlAttribute()]
        public FormatDefinitionCategory category { get; set; }
    }

    /// <summary>
    /// One mapping of the flow: its input trees and the outputs its rules make, in order.
    /// </summary>
    [Serializable()]
    [XmlType(Namespace = "urn:SAPBusinessOne:schemas:formatdefinition")]
    public class mappingType
    {
        [XmlElement("input")]
        public inputType[] input { get; set; }

        [XmlElement("output")]
        public outputType[] output { get; set; }

        [XmlAttribute(DataType = "positiveInteger")]
        public string id { get; set; }

        [XmlAttribute()]
        public string name { get; set; }
    }

    /// <summary>
    /// One input tree of a mapping. Its schema and report files lie in the package as
    /// PackageHelper.GetFilePathForXSD/GetFilePathForRPT name them.
    /// </summary>
    [Serializable()]
    [XmlType(Namespace = "urn:SAPBusinessOne:schemas:formatdefinition")]
    public class inputType
    {
        [XmlElement("property")]
        public complexPropertyType[] property { get; set; }

        [XmlAttribute()]
        public inputTypeType type { get; set; }

        [XmlAttribute(DataType = "positiveInteger")]
        public string id { get; set; }

        [XmlAttribute()]
        public string name { get; set; }

        [XmlAttribute()]
        public bool heavyData { get; set; }
    }

    /// <summary>
    /// A named value: text, base64 text, or XML content.
    /// </summary>
    [Serializable()]
    [XmlType(Namespace = "urn:SAPBusinessOne:schemas:formatdefinition")]
    public class complexPropertyType
    {
        public complexPropertyType()
        {
            type = complexPropertyTypeType.@string;
            encoding = complexPropertyTypeEncoding.utf8;
        }

        [XmlAttribute()]
        public string name { get; set; }

        [XmlAttribute()]
        public complexPropertyTypeType type { get; set; }

        [XmlAttribute()]
        public complexPropertyTypeEncoding encoding { get; set; }

        [XmlText()]
        public string[] Text { get; set; }

        [XmlAnyElement()]
        public XmlElement[] Any { get; set; }

        /// <summary>
        /// The value: the markup of an xml property, else its text, decoded when it is base64.
        /// </summary>
        [XmlIgnore]
        public string InnerText
        {
            get
            {
                if (type == complexPropertyTypeType.xml)
                {
                    return Any == null ? string.Empty : string.Concat(Any.Select(e => e.OuterXml));
                }
                string text = Text == null ? string.Empty : string.Concat(Text);
                return encoding == complexPropertyTypeEncoding.base64
                    ? System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(text.Trim())) : text;
            }
        }

        internal static string Find(complexPropertyType[] properties, string name)
        {
            complexPropertyType p = properties == null ? null : properties.FirstOrDefault(x => x.name == name);
            return p == null ? null : p.InnerText;
        }
    }
}
