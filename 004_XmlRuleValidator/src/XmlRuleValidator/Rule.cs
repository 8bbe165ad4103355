using System.Collections.Generic;
using System.Xml.Serialization;

namespace XmlRuleValidator
{
    /// <summary>
    /// A loaded rule file: its version and its named groups, kept in the order they are added.
    /// </summary>
    [XmlRoot("validation")]
    public class Rule
    {
        private List<Pattern> patterns = new List<Pattern>();

        public void AddPattern(Pattern pattern)
        {
            patterns.Add(pattern);
        }

        [XmlAttribute("version")]
        public string Version { get; set; }

        [XmlElement("group")]
        public List<Pattern> Patterns
        {
            get { return patterns; }
            set { patterns = value; }
        }
    }

    /// <summary>
    /// One constraints block: the context its asserts are evaluated at, with the namespaces they use.
    /// </summary>
    public class Match
    {
        private List<Namespace> namespaces = new List<Namespace>();
        private List<Assert> asserts = new List<Assert>();

        public void AddNamespace(Namespace ns)
        {
            namespaces.Add(ns);
        }

        public void AddAssert(Assert assert)
        {
            asserts.Add(assert);
        }

        [XmlAttribute("context")]
        public string Context { get; set; }

        [XmlElement("namespace")]
        public List<Namespace> Namespaces
        {
            get { return namespaces; }
            set { namespaces = value; }
        }

        [XmlElement("constraint")]
        public List<Assert> Asserts
        {
            get { return asserts; }
            set { asserts = value; }
        }
    }

    public interface IRuleLoader
    {
        Rule LoadRule(System.IO.Stream xmlRule);
    }

    public interface ISchemaLoader
    {
        Rule CreateSchema(System.IO.Stream rule, System.IO.Stream ruleSchema);
    }

    public interface IFunctionInvoker
    {
        string Function { get; set; }
        object Invoke(object[] args);
    }
}
