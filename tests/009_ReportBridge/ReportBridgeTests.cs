/*
 * Tests the report bridge from the client side: EditReport rewrites the database logins inside a
 * layout file, saves it and starts the designer process, and the WinForms viewer shows a loaded
 * document, raises callbacks through native function pointers and prints. Layouts are small XML
 * files written into a folder per test; the designer writes what it received into the log named by
 * CRW32_LOG, which Edit waits for and returns. Logins reads the saved layout back through the
 * engine's ReportDocument to check what was rewritten.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using B1CrystalReportsBridge;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;
using Xunit;

namespace Tests
{
    // J24 (edit a layout in the designer) and J25 (preview window) of the report bridge (009).
    public class ReportBridgeTests : IDisposable
    {
        /// <summary>
        /// The driver name that is expected to yield provider sqlncli11 and server type MSSQL2012
        /// in the rewritten logins.
        /// </summary>
        const string Mssql = "SQL Server Native Client 11.0";
        /// <summary>
        /// Connection c0 with server, database and user values that EditReport has to replace.
        /// </summary>
        const string B1Conn = @"<connection id='c0' server='old' database='OLDDB' user='u0'>
            <attribute name='QE_DatabaseType' value='SAP Business One' /></connection>";
        /// <summary>
        /// c1 is an ODBC connection that also gets the new login; c2 is an ADO.NET (XML)
        /// connection, expected to end with an empty server name.
        /// </summary>
        const string OdbcAndXmlConns = @"<connection id='c1' server='old' database='OLDDB' user='u0'>
            <attribute name='QE_DatabaseType' value='ODBC (RDO)' /></connection>
          <connection id='c2'><attribute name='QE_DatabaseType' value='ADO.NET (XML)' /></connection>";
        /// <summary>
        /// An ODBC connection whose logon properties hold a connection string with the DRIVER entry
        /// in the middle.
        /// </summary>
        const string HanaConn = @"<connection id='c0' server='old' database='OLDDB' user='u0'>
            <attribute name='QE_DatabaseType' value='ODBC (RDO)' />
            <attribute name='QE_LogonProperties'><attribute name='Connection String' value='SERVERNODE=old:30015;DRIVER={HDBODBC32};UID=u0' /></attribute>
          </connection>";

        /// <summary>
        /// Created in the constructor and deleted with its contents in Dispose.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "rb" + Guid.NewGuid().ToString("N"));

        public ReportBridgeTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        string Report(string connections, string body = "<table name='OINV' connection='c0' /><table name='INV1' connection='c0' />")
        {
            // A GUID keeps layouts in one test apart; the file name also contains a space.
            string file = Path.Combine(dir, "layout " + Guid.NewGuid().ToString("N") + ".rpt");
            File.WriteAllText(file, "<report title='Sales'>" + connections + body + "</report>");
            return file;
        }

        // Edits the file as the client does and returns what the designer stand-in reported.
        string Edit(string file, string driver, bool trusted = false, bool tls = false, string server = "srv", string database = "SBODEMO", string user = "manager")
        {
            string log = Path.Combine(dir, "crw32.log");
            // The old log is deleted first, so the wait below only sees a log written for this
            // edit.
            File.Delete(log);
            ICRDesigner designer = new CRDesigner();
            // These values reach the designer's environment; the first test finds
            // SAP_B1_ReportCode in the log.
            designer.SetEnvironment("SAP_B1_ReportCode", "RCRI0007");
            designer.SetEnvironment("CRW32_LOG", log);
            designer.EditReport(file, server, database, user, "secret", driver, trusted, tls);
            // Polls up to 200 times at 100 ms, about 20 seconds, for the log; if it never appears,
            // ReadAllText below throws.
            for (int i = 0; i < 200 && !File.Exists(log); i++)
            {
                Thread.Sleep(100);
            }
            // A further pause so the designer can finish writing after the file appears.
            Thread.Sleep(200);
            return File.ReadAllText(log);
        }

        static IConnectionInfo[] Logins(string file)
        {
            ReportDocument doc = new ReportDocument();
            doc.Load(file);
            // Main report tables come first, then each subreport's; with three tables per report
            // the tests rely on index modulo 3 naming the connection c0, c1 or c2.
            return doc.Database.Tables.Concat(doc.Subreports.SelectMany(s => s.Database.Tables))
                .Select(t => (IConnectionInfo)t.LogOnInfo.ConnectionInfo).ToArray();
        }

        [Fact]
        public void EditReport_RewritesLogins_SavesFile_StartsDesignerWithEnvironment()
        {
            string tables = "<table name='OINV' connection='c0' /><table name='ORDR' connection='c1' /><table name='Rates' connection='c2' />";
            string file = Report(B1Conn + OdbcAndXmlConns, tables + "<subreport name='Lines'>" + B1Conn + OdbcAndXmlConns + tables + "</subreport>");

            // Runs twice on the same file, so the second edit must replace the logins the first
            // one wrote.
            foreach (string[] login in new[] { new[] { "srv", "SBODEMO", "manager" }, new[] { "zweiter", "SBOTEST", "bert" } })
            {
                string designerOutput = Edit(file, Mssql, server: login[0], database: login[1], user: login[2]);

                // The designer is expected to log the file path, each table's login and the
                // environment value it received.
                Assert.Contains("crw32: file " + file, designerOutput);
                Assert.Contains("crw32: table OINV server=" + login[0] + " database=" + login[1] + " user=" + login[2], designerOutput);
                Assert.Contains("crw32: env SAP_B1_ReportCode=RCRI0007", designerOutput);
                IConnectionInfo[] logins = Logins(file);
                Assert.Equal(6, logins.Length);
                // Indexes 0 and 1 of each report, connections c0 and c1, carry the new login;
                // index 2, the XML connection, is checked below to have an empty server.
                Assert.All(logins.Where((c, i) => i % 3 != 2), c =>
                    Assert.Equal(login, new[] { c.ServerName, c.DatabaseName, c.UserID }));
                // Only c0 connections get the logon properties Provider sqlncli11 and Server Type
                // MSSQL2012 from the Mssql driver.
                Assert.All(logins.Where((c, i) => i % 3 == 0), c =>
                {
                    DbConnectionAttributes logon = (DbConnectionAttributes)c.Attributes.Collection.Lookup("QE_LogonProperties");
                    Assert.Equal("sqlncli11", logon.Collection.Lookup("Provider"));
                    Assert.Equal("MSSQL2012", logon.Collection.Lookup("Server Type"));
                });
                Assert.All(logins.Where((c, i) => i % 3 == 2), c => Assert.Equal("", c.ServerName));
                // The password passed to EditReport must not appear anywhere in the saved layout.
                Assert.DoesNotContain("secret", File.ReadAllText(file));
            }
        }

        [Fact]
        public void EditReport_TrustedLogin_SendsNoUserOrPassword()
        {
            string file = Report(B1Conn);

            Edit(file, Mssql, trusted: true);

            IConnectionInfo c = Logins(file)[0];
            // A trusted login uses integrated security and leaves user and password as empty
            // strings.
            Assert.True(c.IntegratedSecurity);
            Assert.Equal("", c.UserID);
            Assert.Equal("", c.Password);
        }

        [Fact]
        public void EditReport_HanaDriver_RewritesDriverInConnectionStringNotFirst()
        {
            string file = Report(HanaConn);

            Edit(file, "HDBODBC32");

            IConnectionInfo c = Logins(file)[0];
            DbConnectionAttributes logon = (DbConnectionAttributes)c.Attributes.Collection.Lookup("QE_LogonProperties");
            // The DRIVER entry is replaced in place, keeping SERVERNODE before it and UID after
            // it, while the server name is still set to srv.
            Assert.Equal("SERVERNODE=old:30015;DRIVER={B1CRHPROXY32};UID=u0", logon.Collection.Lookup("Connection String"));
            Assert.Equal("srv", c.ServerName);
        }

        [Fact]
        public void EditReport_TlsOrSeveralConnections_KeepsLogins_StillStartsDesigner()
        {
            string tlsFile = Report(B1Conn);
            string multiFile = Report(B1Conn + B1Conn.Replace("c0", "c1").Replace("OLDDB", "OTHERDB"),
                "<table name='OINV' connection='c0' /><table name='OCRD' connection='c1' />");

            // Whether TLS is asked for or the layout has two connections, the designer is still
            // started with the file.
            Assert.Contains("crw32: file " + tlsFile, Edit(tlsFile, Mssql, tls: true));
            Assert.Contains("crw32: file " + multiFile, Edit(multiFile, Mssql));

            // In both cases the logins stay as they were, each connection with its own database.
            Assert.Equal("old", Logins(tlsFile)[0].ServerName);
            Assert.Equal(new[] { "OLDDB", "OTHERDB" }, Logins(multiFile).Select(c => c.DatabaseName));
        }

        [Fact]
        public void EditReport_MissingFileOrDesigner_Throws()
        {
            ICRDesigner designer = new CRDesigner();
            // A missing layout file throws FileNotFoundException.
            Assert.Throws<FileNotFoundException>(() =>
                designer.EditReport(Path.Combine(dir, "none.rpt"), "srv", "SBODEMO", "manager", "secret", Mssql, false, false));

            // The designer's path is found once a process, so a client without the designer runs in a child process.
            var psi = new ProcessStartInfo("csharp", "-r:\"" + typeof(CRDesigner).Assembly.Location + "\" -e \"new B1CrystalReportsBridge.CRDesigner();\"")
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
            };
            // The test folder holds no designer, so the one-line csharp script that only
            // constructs CRDesigner fails through its type initializer with @1; both output
            // streams are read before WaitForExit.
            psi.EnvironmentVariables["CR_DESIGNER_PATH"] = dir;
            using (Process p = Process.Start(psi))
            {
                string output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
                p.WaitForExit();
                Assert.Contains("TypeInitializationException", output);
                Assert.Contains("System.Exception: @1", output);
            }
        }

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate void Callback(IntPtr userData);

        [Fact]
        public void Viewer_ShowsReport_FiresPreviewFinishedAndLinkButton()
        {
            // Two main pages, the first with a link whose href carries table and key, and a
            // subreport with its own page.
            string file = Report(B1Conn, @"<table name='OINV' connection='c0' />
                <page><text>Invoices</text><link href='http://$b1$/link?table=OINV&amp;key=17'>Invoice 17</link></page>
                <page><text>Totals</text></page>
                <subreport name='Lines'><page><text>Line 1</text></page></subreport>");
            B1CrystalReportsDocument doc = new B1CrystalReportsDocument();
            doc.Load(file);
            B1CrystalReportsWinViewer form = new B1CrystalReportsWinViewer();
            IB1CrystalReportsViewer viewer = form;
            int finished = 0;
            IntPtr linkData = IntPtr.Zero;
            Callback onFinished = p => finished++;
            Callback onLink = p => linkData = p;
            // PreviewFinished is registered with no user data and LinkButton with 42, which the
            // link callback must get back.
            viewer.SetEvent("PreviewFinished", Marshal.GetFunctionPointerForDelegate(onFinished), IntPtr.Zero);
            viewer.SetEvent("LinkButton", Marshal.GetFunctionPointerForDelegate(onLink), (IntPtr)42);
            viewer.Style = ViewerStyle.Standard;
            // Language 1031 is expected to give the inner viewer the locale de.
            viewer.Language = 1031;

            viewer.SetReportSource(doc);
            viewer.Show();
            // DoEvents lets the form handle its pending messages, so PreviewFinished has fired
            // before the checks.
            Application.DoEvents();

            // One PreviewFinished, and only the two main pages count toward the total.
            Assert.Equal(1, finished);
            Assert.Equal(2, viewer.GetTotalPages());
            Assert.NotEqual(IntPtr.Zero, viewer.PrintPreview());
            // The inner viewer is found by walking all nested controls; with the Standard style
            // its group tree button is hidden.
            var crViewer = All(form).OfType<CrystalDecisions.Windows.Forms.CrystalReportViewer>().Single();
            Assert.Equal("de", crViewer.ProductLocale.Name);
            Assert.False(crViewer.ShowGroupTreeButton);

            LinkLabel link = All(form).OfType<LinkLabel>().Single();
            // OnLinkClicked is not public, so reflection calls it to click the link's first Link.
            typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
            Assert.Equal((IntPtr)42, linkData);
            // GetLinkButtonInfo gives the table and key from the href's query, OINV and 17.
            Assert.Equal("OINV", viewer.GetLinkButtonInfo().InfoTable);
            Assert.Equal("17", viewer.GetLinkButtonInfo().InfoKey);

            Assert.True(viewer.IsMainReportActive());
            // Selecting the second tab, the subreport's, makes IsMainReportActive false.
            All(form).OfType<TabControl>().Single().SelectedIndex = 1;
            Assert.False(viewer.IsMainReportActive());

            TextWriter stdout = Console.Out;
            StringWriter printed = new StringWriter();
            // PrintReport writes the page texts to the console, so stdout is captured and restored
            // in finally even if printing throws.
            Console.SetOut(printed);
            try
            {
                viewer.PrintReport();
            }
            finally
            {
                Console.SetOut(stdout);
            }
            Assert.Contains("Invoice 17", printed.ToString());
            Assert.Contains("Totals", printed.ToString());

            viewer.Close();
            // KeepAlive stops the delegates from being collected while native pointers to them
            // stay registered, up to after Close.
            GC.KeepAlive(onFinished);
            GC.KeepAlive(onLink);
        }

        [Fact]
        public void Viewer_UnknownEventNameThrows_FailedReportStillFinishesPreview()
        {
            B1CrystalReportsWinViewer form = new B1CrystalReportsWinViewer();
            IB1CrystalReportsViewer viewer = form;
            // SetEvent knows only certain event names; Refresh throws KeyNotFoundException.
            Assert.Throws<System.Collections.Generic.KeyNotFoundException>(() =>
                viewer.SetEvent("Refresh", IntPtr.Zero, IntPtr.Zero));

            int finished = 0;
            Callback onFinished = p => finished++;
            viewer.SetEvent("PreviewFinished", Marshal.GetFunctionPointerForDelegate(onFinished), IntPtr.Zero);
            // A document that was never loaded still ends in exactly one PreviewFinished, and the
            // wait cursor is cleared afterwards.
            viewer.SetReportSource(new B1CrystalReportsDocument());
            viewer.Show();
            Application.DoEvents();

            Assert.Equal(1, finished);
            Assert.False(All(form).OfType<CrystalDecisions.Windows.Forms.CrystalReportViewer>().Single().UseWaitCursor);
            viewer.Close();
            GC.KeepAlive(onFinished);
        }

        /// <summary>
        /// Depth-first, pre-order walk yielding every descendant of parent, each control before its
        /// own children.
        /// </summary>
        static System.Collections.Generic.IEnumerable<Control> All(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (Control d in All(c))
                {
                    yield return d;
                }
            }
        }
    }
}
