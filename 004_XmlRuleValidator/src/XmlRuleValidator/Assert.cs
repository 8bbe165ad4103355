/*
 * Holds one rule constraint: the expression to test, a name, a message with an optional translated
 * form, a severity, and an optional translation key and uid. The XmlAttribute mappings let it be
 * serialised as attributes.
 */
using System;
using System.Xml.Serialization;
using BELLERIA.Runtime.Formula;

namespace XmlRuleValidator
{
    public class Assert
    {
        private string test = String.Empty;
        private string name = String.Empty;
        private string message = String.Empty;
        private long severity;
        private string m_translatedMessage = null;

        /// <summary>
        /// This property is serialised under the attribute name expression, not test.
        /// </summary>
        [XmlAttribute("expression")]
        public string Test
        {
            get { return test; }
            set { this.test = value; }
        }

        [XmlAttribute("name")]
        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }

        [XmlAttribute("message")]
        public string Message
        {
            get { return this.message; }
            set { this.message = value; }
        }

        [XmlAttribute("translatedMessage")]
        public string TranslatedMessage
        {
            // Falls back to Message when no translated text is set or it is only whitespace.
            // Callers therefore get the plain message whenever no real translation exists.
            get
            {
                if (m_translatedMessage == null || m_translatedMessage.Trim() == "")
                {
                    return message;
                }
                return m_translatedMessage;
            }
            set
            {
                m_translatedMessage = value;
            }
        }

        [XmlAttribute("severity")]
        public long Severity
        {
            get
            {
                return severity;
            }
            set
            {
                severity = value;
            }
        }

        [XmlAttribute("translationKey")]
        public string TranslationKey
        {
            get;
            set;
        }

        [XmlAttribute("uid")]
        public string Uid
        {
            get;
            set;
        }

    }
}
