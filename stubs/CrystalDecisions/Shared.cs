// Stand-in for Crystal Reports' CrystalDecisions.Shared: connection and logon types, name/value attributes, print options.
using System;
using System.Collections.Generic;

namespace CrystalDecisions.Shared
{
    public class NameValuePair2
    {
        public object Name { get; set; }
        public object Value { get; set; }

        public NameValuePair2(object name, object value)
        {
            Name = name;
            Value = value;
        }
    }

    /// <summary>Ordered name/value list; names compare as strings.</summary>
    public class NameValuePairs2 : List<NameValuePair2>
    {
        public void Set(object name, object value)
        {
            NameValuePair2 pair = LookupNameValuePair(name);
            if (pair == null)
            {
                Add(new NameValuePair2(name, value));
            }
            else
            {
                pair.Value = value;
            }
        }

        public bool ContainsKey(object name)
        {
            return LookupNameValuePair(name) != null;
        }

        public NameValuePair2 LookupNameValuePair(object name)
        {
            return Find(p => String.Equals(Convert.ToString(p.Name), Convert.ToString(name)));
        }

        public object Lookup(object name)
        {
            NameValuePair2 pair = LookupNameValuePair(name);
            return pair == null ? null : pair.Value;
        }
    }

    public class DbConnectionAttributes
    {
        public NameValuePairs2 Collection { get; set; } = new NameValuePairs2();

        internal DbConnectionAttributes Clone()
        {
            DbConnectionAttributes copy = new DbConnectionAttributes();
            foreach (NameValuePair2 pair in Collection)
            {
                DbConnectionAttributes inner = pair.Value as DbConnectionAttributes;
                copy.Collection.Add(new NameValuePair2(pair.Name, inner != null ? inner.Clone() : pair.Value));
            }
            return copy;
        }
    }

    public interface IConnectionInfo
    {
        string ServerName { get; set; }
        string DatabaseName { get; set; }
        string UserID { get; set; }
        string Password { get; set; }
        bool IntegratedSecurity { get; set; }
        DbConnectionAttributes Attributes { get; set; }
        void SetConnection(string server, string database, bool integratedSecurity);
        void SetConnection(string server, string database, string user, string password);
        void SetLogonProperties(NameValuePairs2 logonProperties);
    }

    public class ConnectionInfo : IConnectionInfo
    {
        public string ServerName { get; set; } = String.Empty;
        public string DatabaseName { get; set; } = String.Empty;
        public string UserID { get; set; } = String.Empty;
        public string Password { get; set; } = String.Empty;
        public bool IntegratedSecurity { get; set; }
        public DbConnectionAttributes Attributes { get; set; } = new DbConnectionAttributes();

        public void SetConnection(string server, string database, bool integratedSecurity)
        {
            ServerName = server;
            DatabaseName = database;
            IntegratedSecurity = integratedSecurity;
            if (integratedSecurity)
            {
                UserID = Password = String.Empty;
            }
        }

        public void SetConnection(string server, string database, string user, string password)
        {
            ServerName = server;
            DatabaseName = database;
            UserID = user;
            Password = password;
            IntegratedSecurity = false;
        }

        /// <summary>Merges the given pairs into the QE_LogonProperties attribute.</summary>
        public void SetLogonProperties(NameValuePairs2 logonProperties)
        {
            DbConnectionAttributes logon = Attributes.Collection.Lookup("QE_LogonProperties") as DbConnectionAttributes;
            if (logon == null)
            {
                logon = new DbConnectionAttributes();
                Attributes.Collection.Set("QE_LogonProperties", logon);
            }
            foreach (NameValuePair2 pair in logonProperties)
            {
                logon.Collection.Set(pair.Name, pair.Value);
            }
        }

        internal ConnectionInfo Clone()
        {
            ConnectionInfo copy = (ConnectionInfo)MemberwiseClone();
            copy.Attributes = Attributes.Clone();
            return copy;
        }
    }

    public class TableLogOnInfo
    {
        public ConnectionInfo ConnectionInfo { get; set; } = new ConnectionInfo();

        /// <summary>Deep copy: changing the copy leaves the table as it is.</summary>
        public object Clone()
        {
            return new TableLogOnInfo { ConnectionInfo = ConnectionInfo.Clone() };
        }
    }

    public enum ExportFormatType
    {
        /// <summary>
        /// This stub's ExportFormatType names only Xml, while the Crystal Reports enum also names
        /// formats such as PortableDocFormat and Excel.
        /// </summary>
        Xml
    }

    public enum PaperOrientation
    {
        DefaultPaperOrientation = 0,
        Portrait = 1,
        Landscape = 2
    }

    /// <summary>Numbered as the printer paper kinds (Letter 1, A4 9, ...).</summary>
    public enum PaperSize
    {
        /// <summary>
        /// Only a few of the paper sizes in the Crystal Reports PaperSize enum are named in this
        /// stub.
        /// </summary>
        DefaultPaperSize = 0,
        PaperLetter = 1,
        PaperLegal = 5,
        PaperA3 = 8,
        PaperA4 = 9,
        PaperA5 = 11
    }
}
