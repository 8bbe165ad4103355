/*
 * Represents one group of a rule: a name and its Match entries, kept in the order added and
 * serialised as constraints elements.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;

namespace XmlRuleValidator
{
    public class Pattern
    {
        private string name = String.Empty;
        private List<Match> rules = new List<Match>();

        public void AddMatch(Match rule)
        {
            rules.Add( rule );
        }

        [XmlAttribute("name")]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        [XmlElement("constraints")]
        public List<Match> Rules
        {
            get { return rules; }
            // The setter replaces the list that AddMatch appends to.
            set { rules = value;}
        }
    }
}
