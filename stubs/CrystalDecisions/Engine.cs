// Stand-in for Crystal Reports' CrystalDecisions.CrystalReports.Engine: a report is an XML file of its own format
// (<report title subject orientation paperSize savedData> with <connection>, <table>, <page> and <subreport> elements).
// A connection's password is not saved: it stays in memory for the run, as set by SetConnection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using CrystalDecisions.Shared;

namespace CrystalDecisions.CrystalReports.Engine
{
    public class ReportDocument
    {
        internal readonly List<Table> tables = new List<Table>();
        internal readonly List<List<PageObject>> pages = new List<List<PageObject>>();
        readonly List<ReportDocument> subreports = new List<ReportDocument>();

        public SummaryInfo SummaryInfo { get; } = new SummaryInfo();
        public FormatEngine FormatEngine { get; } = new FormatEngine();
        public Database Database { get; }
        public bool HasSavedData { get; private set; }
        public bool IsSubreport { get; private set; }
        public string Name { get; private set; } = String.Empty;
        internal bool IsLoaded { get; private set; }

        public ReportDocument()
        {
            Database = new Database(this);
        }

        /// <summary>The distinct connections of the report's tables, in table order.</summary>
        public DataSourceConnections DataSourceConnections
        {
            get { return new DataSourceConnections(tables.Select(t => t.connection).Distinct().ToList()); }
        }

        public Subreports Subreports
        {
            get { return new Subreports(subreports); }
        }

        public void Load(string filename)
        {
            XElement root = XDocument.Load(filename).Root;
            Close();
            Read(root);
            IsLoaded = true;
        }

        public void SaveAs(string filename)
        {
            SaveAs(filename, HasSavedData);
        }

        public void SaveAs(string filename, bool saveDataWithReport)
        {
            if (IsSubreport)
            {
                throw new InvalidOperationException("A subreport is saved with its main report.");
            }
            HasSavedData = saveDataWithReport;
            new XDocument(Write(new XElement("report"))).Save(filename);
        }

        /// <summary>The rows become the data of the report's first table.</summary>
        public void SetDataSource(DataTable dataTable)
        {
            tables[0].data = dataTable;
        }

        /// <summary>
        /// Runs the report on its tables' data and writes the result as XML (the only export of the stand-in):
        /// &lt;report title subject&gt; with a &lt;table name&gt; for each table, a &lt;record&gt; for each row, an element for each field.
        /// </summary>
        public void ExportToDisk(ExportFormatType formatType, string fileName)
        {
            // formatType is ignored, so every export is this XML, while Crystal Reports writes the
            // file in the format asked for, such as PDF.
            XElement result = new XElement("report", new XAttribute("title", SummaryInfo.ReportTitle), new XAttribute("subject", SummaryInfo.ReportSubject));
            foreach (Table t in tables)
            {
                XElement table = new XElement("table", new XAttribute("name", t.Name));
                foreach (DataRow row in t.data == null ? new DataRow[0] : t.data.Rows.Cast<DataRow>())
                {
                    table.Add(new XElement("record", row.Table.Columns.Cast<DataColumn>()
                        .Select(c => new XElement(XmlConvert.EncodeLocalName(c.ColumnName), row[c]))));
                }
                result.Add(table);
            }
            new XDocument(result).Save(fileName);
        }

        public void Close()
        {
            tables.Clear();
            pages.Clear();
            subreports.Clear();
            SummaryInfo.ReportTitle = SummaryInfo.ReportSubject = String.Empty;
            FormatEngine.PrintOptions.PaperOrientation = PaperOrientation.DefaultPaperOrientation;
            FormatEngine.PrintOptions.PaperSize = PaperSize.DefaultPaperSize;
            HasSavedData = false;
            IsLoaded = false;
        }

        void Read(XElement e)
        {
            SummaryInfo.ReportTitle = (string)e.Attribute("title") ?? String.Empty;
            SummaryInfo.ReportSubject = (string)e.Attribute("subject") ?? String.Empty;
            FormatEngine.PrintOptions.PaperOrientation = (PaperOrientation)Enum.Parse(typeof(PaperOrientation),
                (string)e.Attribute("orientation") ?? "DefaultPaperOrientation");
            FormatEngine.PrintOptions.PaperSize = (PaperSize)((int?)e.Attribute("paperSize") ?? 0);
            HasSavedData = (bool?)e.Attribute("savedData") ?? false;

            Dictionary<string, ConnectionInfo> connections = new Dictionary<string, ConnectionInfo>();
            foreach (XElement c in e.Elements("connection"))
            {
                connections[(string)c.Attribute("id")] = new ConnectionInfo
                {
                    ServerName = (string)c.Attribute("server") ?? String.Empty,
                    DatabaseName = (string)c.Attribute("database") ?? String.Empty,
                    UserID = (string)c.Attribute("user") ?? String.Empty,
                    IntegratedSecurity = (bool?)c.Attribute("integrated") ?? false,
                    Attributes = ReadAttributes(c)
                };
            }
            foreach (XElement t in e.Elements("table"))
            {
                string id = (string)t.Attribute("connection");
                if (!connections.ContainsKey(id))
                {
                    throw new FormatException("Table " + (string)t.Attribute("name") + " names an unknown connection " + id);
                }
                tables.Add(new Table(this, (string)t.Attribute("name"), connections[id]));
            }
            foreach (XElement p in e.Elements("page"))
            {
                pages.Add(p.Elements().Select(o => new PageObject((string)o, (string)o.Attribute("href"))).ToList());
            }
            foreach (XElement s in e.Elements("subreport"))
            {
                ReportDocument sub = new ReportDocument { IsSubreport = true, IsLoaded = true, Name = (string)s.Attribute("name") ?? String.Empty };
                sub.Read(s);
                subreports.Add(sub);
            }
        }

        XElement Write(XElement e)
        {
            e.Add(new XAttribute("title", SummaryInfo.ReportTitle ?? String.Empty),
                  new XAttribute("subject", SummaryInfo.ReportSubject ?? String.Empty),
                  new XAttribute("orientation", FormatEngine.PrintOptions.PaperOrientation),
                  new XAttribute("paperSize", (int)FormatEngine.PrintOptions.PaperSize),
                  new XAttribute("savedData", HasSavedData));
            if (IsSubreport)
            {
                e.Add(new XAttribute("name", Name));
            }
            List<ConnectionInfo> connections = tables.Select(t => t.connection).Distinct().ToList();
            for (int i = 0; i < connections.Count; i++)
            {
                e.Add(WriteConnection(connections[i], "c" + i));
            }
            foreach (Table t in tables)
            {
                e.Add(new XElement("table", new XAttribute("name", t.Name),
                    new XAttribute("connection", "c" + connections.IndexOf(t.connection))));
            }
            foreach (List<PageObject> page in pages)
            {
                e.Add(new XElement("page", page.Select(o => o.Hyperlink == null
                    ? new XElement("text", o.Text)
                    : new XElement("link", new XAttribute("href", o.Hyperlink), o.Text))));
            }
            foreach (ReportDocument sub in subreports)
            {
                e.Add(sub.Write(new XElement("subreport")));
            }
            return e;
        }

        internal static XElement WriteConnection(ConnectionInfo c, string id)
        {
            XElement e = new XElement("connection");
            if (id != null)
            {
                e.Add(new XAttribute("id", id));
            }
            e.Add(new XAttribute("server", c.ServerName ?? String.Empty),
                  new XAttribute("database", c.DatabaseName ?? String.Empty),
                  new XAttribute("user", c.UserID ?? String.Empty),
                  new XAttribute("integrated", c.IntegratedSecurity));
            WriteAttributes(e, c.Attributes);
            return e;
        }

        static DbConnectionAttributes ReadAttributes(XElement parent)
        {
            DbConnectionAttributes attributes = new DbConnectionAttributes();
            foreach (XElement a in parent.Elements("attribute"))
            {
                object value = a.Attribute("value") != null ? (object)(string)a.Attribute("value") : ReadAttributes(a);
                attributes.Collection.Add(new NameValuePair2((string)a.Attribute("name"), value));
            }
            return attributes;
        }

        static void WriteAttributes(XElement parent, DbConnectionAttributes attributes)
        {
            foreach (NameValuePair2 pair in attributes.Collection)
            {
                XElement a = new XElement("attribute", new XAttribute("name", Convert.ToString(pair.Name)));
                DbConnectionAttributes inner = pair.Value as DbConnectionAttributes;
                if (inner != null)
                {
                    WriteAttributes(a, inner);
                }
                else
                {
                    a.Add(new XAttribute("value", Convert.ToString(pair.Value)));
                }
                parent.Add(a);
            }
        }
    }

    /// <summary>One text or link on a page; a link has a Hyperlink.</summary>
    internal class PageObject
    {
        public readonly string Text;
        public readonly string Hyperlink;

        public PageObject(string text, string hyperlink)
        {
            Text = text;
            Hyperlink = hyperlink;
        }
    }

    public class SummaryInfo
    {
        public string ReportTitle { get; set; } = String.Empty;
        public string ReportSubject { get; set; } = String.Empty;
    }

    public class FormatEngine
    {
        public PrintOptions PrintOptions { get; } = new PrintOptions();
    }

    public class PrintOptions
    {
        public PaperOrientation PaperOrientation { get; set; }
        public PaperSize PaperSize { get; set; }
    }

    public class Database
    {
        readonly ReportDocument report;

        internal Database(ReportDocument report)
        {
            this.report = report;
        }

        public Tables Tables
        {
            get { return new Tables(report.tables); }
        }
    }

    public class Tables : IEnumerable<Table>
    {
        readonly List<Table> tables;

        internal Tables(List<Table> tables)
        {
            this.tables = tables;
        }

        /// <summary>
        /// Indexed by position only, while Crystal Reports' Tables also takes a table name.
        /// </summary>
        public Table this[int index]
        {
            get { return tables[index]; }
        }

        public IEnumerator<Table> GetEnumerator()
        {
            return tables.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class Table
    {
        readonly ReportDocument report;
        internal ConnectionInfo connection;
        internal DataTable data;

        internal Table(ReportDocument report, string name, ConnectionInfo connection)
        {
            this.report = report;
            Name = name;
            this.connection = connection;
        }

        public string Name { get; private set; }

        /// <summary>The table's live logon info: its ConnectionInfo is shared with the other tables on that connection.</summary>
        public TableLogOnInfo LogOnInfo
        {
            get { return new TableLogOnInfo { ConnectionInfo = connection }; }
        }

        /// <summary>The table moves to a copy of the given connection, or joins a connection of the report that equals it.</summary>
        public void ApplyLogOnInfo(TableLogOnInfo logonInfo)
        {
            Func<ConnectionInfo, string> key = c => ReportDocument.WriteConnection(c, null) + "\n" + c.Password;
            connection = report.tables.Select(t => t.connection)
                .FirstOrDefault(c => key(c) == key(logonInfo.ConnectionInfo))
                ?? ((TableLogOnInfo)logonInfo.Clone()).ConnectionInfo;
        }
    }

    public class DataSourceConnections : IEnumerable<IConnectionInfo>
    {
        readonly List<ConnectionInfo> connections;

        internal DataSourceConnections(List<ConnectionInfo> connections)
        {
            this.connections = connections;
        }

        public int Count
        {
            get { return connections.Count; }
        }

        public IConnectionInfo this[int index]
        {
            get { return connections[index]; }
        }

        public IEnumerator<IConnectionInfo> GetEnumerator()
        {
            return connections.Cast<IConnectionInfo>().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// Only enumerable in this stub, while Crystal Reports' Subreports can also be indexed by
    /// position or by name.
    /// </summary>
    public class Subreports : IEnumerable<ReportDocument>
    {
        readonly List<ReportDocument> reports;

        internal Subreports(List<ReportDocument> reports)
        {
            this.reports = reports;
        }

        public IEnumerator<ReportDocument> GetEnumerator()
        {
            return reports.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
