/*
 * Holds one validation result: message text, severity and tree id, and for mapping messages also a
 * name, a data value, a mapping id and exception text. The constructors chain, each one filling
 * the previous one's fields and then adding its own. The COM interface exposes the text, severity,
 * tree id and exception message; the other getters and the XML name properties are hidden from COM
 * and serve .NET callers only.
 */
using System;
using System.Runtime.InteropServices;

namespace BELLERIA.Runtime
{
    [Guid("9E721716-3EE0-47c0-98E3-0FCCDA5E5D8D")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class ValidateMessage : IValidateMessage
    {
        /// <summary>
        /// Leaves every field at its default: empty text, null strings, and zero severity and
        /// mapping id.
        /// </summary>
        public ValidateMessage()
        {

        }
        /// <summary>
        /// Severity is a plain int, so the int values of ValidateMessageSeverity (1, 2, 3) can be
        /// stored here but nothing limits it to them.
        /// </summary>
        public ValidateMessage(string s, int severity, string treeUID)
        {
            msg = s;
            this.severity = severity;
            this.treeUID = treeUID;
        }

        public ValidateMessage(string s, int severity, string name, string data, string treeUID, int mappingUID)
            : this(s, severity, treeUID)
        {
            this.data = data;
            this.name = name;
            this.mappingUID = mappingUID;
        }

        /// <summary>
        /// Fills every field except the XML name pair, which stays null until it is set through its
        /// properties.
        /// </summary>
        public ValidateMessage(string s, int severity, string name, string data, string treeUID, int mappingUID, string exception)
            : this(s, severity, name, data, treeUID, mappingUID)
        {
            exceptionMsg = exception;
        }

        int severity;
        string treeUID;
        int mappingUID;
        string name;
        string data;
        string exceptionMsg;
        string m_xmlLocalName = null;
        string m_xmlNamespaceURI = null;

        /// <summary>
        /// Starts empty rather than null, so GetText on a default-built message returns an empty
        /// string.
        /// </summary>
        string msg = string.Empty;

        #region IValidateMessage Members

        [ComVisible(true)]
        public string GetText()
        {
            return msg;
        }

        [ComVisible(true)]
        public int GetSeverity()
        {
            return severity;
        }
        [ComVisible(true)]
        public string GetTreeUID()
        {
            return treeUID;
        }

        /// <summary>
        /// Hidden from COM together with GetName, GetMappingUID and the XML name properties, so
        /// only .NET code can read these values.
        /// </summary>
        [ComVisible(false)]
        public string GetData()
        {
            return data;
        }
        [ComVisible(false)]
        public string GetName()
        {
            return name;
        }

        [ComVisible(false)]
        public int GetMappingUID()
        {
            return mappingUID;
        }

        [ComVisible(true)]
        public string GetExceptionMessage()
        {
            return exceptionMsg;
        }
        [ComVisible(false)]
        public string XmlLocalName
        {
            get
            {
                return m_xmlLocalName;
            }
            set
            {
                m_xmlLocalName = value;
            }
        }
        [ComVisible(false)]
        public string XmlNamespaceURI
        {
            get
            {
                return m_xmlNamespaceURI;
            }
            set
            {
                m_xmlNamespaceURI = value;
            }
        }
        #endregion
    }
}
