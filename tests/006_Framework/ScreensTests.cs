/*
 * Drives the framework's settings dialog E999_5, the plug-in settings form PlugSett, the
 * translation table and the object manager through the shared FrameworkFixture. Most tests send
 * Run command scripts (close, menu, set, press and so on) and then check stored rows with Scalar
 * or the forms' data sources. Tests in the Framework collection share one fixture and run one
 * after another, so each closes the forms it opens and puts back the rows or settings it changed.
 * Errors are caught by a MemoryAppender attached per test. WinForms windows and file dialogs on
 * other threads are driven through Invoke and a polling thread.
 */
using System;
using System.Linq;
using Xunit;

namespace IXRENOR.EVBETIX.Tests
{
    /// <summary>The framework's screens: settings dialog, plug-in settings, translations, object manager.</summary>
    [Collection("Framework")]
    public class ScreensTests
    {
        private readonly FrameworkFixture m_Framework;
        private readonly log4net.Appender.MemoryAppender m_Log = new log4net.Appender.MemoryAppender();

        public ScreensTests(FrameworkFixture framework)
        {
            m_Framework = framework;
            // Each test instance adds its own memory appender to log4net's root, so Errors sees
            // only events logged since this test began.
            log4net.Config.BasicConfigurator.Configure(m_Log);
        }

        /// <summary>The settings dialog's matrix row (1-based) of the tests' plug-in: the plug-ins in load order.</summary>
        private int PluginRow { get { return m_Framework.Main.PluginList.FindIndex(p => p.PluginCode == "TST") + 1; } }

        /// <summary>
        /// Events of Error level or higher, rendered and joined with newlines; an empty string
        /// means there were none.
        /// </summary>
        private string Errors() { return string.Join("\n", m_Log.GetEvents().Where(e => e.Level >= log4net.Core.Level.Error).Select(e => e.RenderedMessage)); }

        private string Config(string sKey, string sUser = "")
        {
            // Framework settings live under U_ID E000. ifnull turns a missing user into "", so the
            // default "" selects global settings and a user name selects that user's own.
            return Convert.ToString(m_Framework.Scalar("SELECT U_VALUE FROM [@B1FCONFIG] WHERE U_ID = 'E000' AND U_KEY = @p0 AND ifnull(U_USER, '') = @p1", sKey, sUser));
        }

        /// <summary>Open settings (Administration entry), edit, OK: the values land in @B1FCONFIG / @B1FPLUGIN and come back on reopening (each plug-in listed once).</summary>
        [Fact]
        public void Settings_SavesAndReopens()
        {
            // Closing first makes menu open a fresh dialog. The tests' plug-in row is clicked in
            // matrix 33, and V_0 in row 1 of matrix 34 is set to N, which the U_USE check below
            // expects for manager.
            string sOut = m_Framework.Run("close E999_5", "menu E999_5", "set E999_5 users Y", "set E999_5 40 Y", "set E999_5 admdomain WORKGROUP",
                "set E999_5 useproxy Y", "set E999_5 proxy proxy.local", "set E999_5 proxypor 8080", "select E999_5 mailprov SMTP",
                "set E999_5 smtpsrv mail.local", "set E999_5 usersign Viele Gruesse", "click E999_5 33 V_-1 " + PluginRow, "cell E999_5 34 V_0 1 N", "press E999_5 1");
            Assert.DoesNotContain("ERROR", sOut);
            Assert.Equal("True", Config("UseToolBox"));
            Assert.Equal("8080", Config("ProxyPort"));
            // Mail provider and signature are stored per user (manager); the other values are
            // stored globally.
            Assert.Equal("SMTP", Config("Mail.Provider", "manager"));
            Assert.Equal("Viele Gruesse", Config("User.Signature", "manager"));
            Assert.Equal("N", m_Framework.Scalar("SELECT U_USE FROM [@B1FPLUGIN] WHERE U_PLUGIN = 'TST' AND U_USER = 'manager'"));

            // menu runs twice, and a repeated open must not list the plug-ins again, so the row
            // count equals the plug-in count.
            m_Framework.Run("close E999_5", "menu E999_5", "menu E999_5");
            Assert.Equal(m_Framework.Main.PluginList.Count, ((SAPbouiCOM.Matrix)m_Framework.Application.Forms.Item("E999_5").Items.Item("33").Specific).RowCount);
            var oUDS = m_Framework.Application.Forms.Item("E999_5").DataSources.UserDataSources;
            Assert.Equal("proxy.local", oUDS.Item("proxy").Value);
            Assert.Equal("mail.local", oUDS.Item("smtpsrv").Value);
            Assert.Equal("Y", oUDS.Item("usetool").Value);
            Assert.Equal("", Errors());
        }

        /// <summary>A proxy port that is no number is refused with the code's message; nothing is saved.</summary>
        [Fact]
        public void Settings_RefusesInvalidProxyPort()
        {
            // Captured first, to show that the refused save stored nothing.
            string sBefore = Config("Proxy");
            string sOut = m_Framework.Run("close E999_5", "menu E999_5", "set E999_5 users Y", "set E999_5 useproxy Y", "set E999_5 proxy other.local", "set E999_5 proxypor abc", "press E999_5 1");
            Assert.Contains("Proxy-Port ist nicht korrekt.", sOut);
            Assert.Equal(sBefore, Config("Proxy"));
            // After the refusal the dialog stays open in update mode.
            Assert.Equal(SAPbouiCOM.BoFormMode.fm_UPDATE_MODE, m_Framework.Application.Forms.Item("E999_5").Mode);
        }

        /// <summary>A plug-in's link in the settings dialog opens its settings; an edited value is saved into @B1FCONFIG.</summary>
        [Fact]
        public void PluginSettings_SavesValues()
        {
            SAPbouiCOM.Application oApp = m_Framework.Application;
            SAPbobsCOM.Company oCompany = m_Framework.Main.EVBETIX_Company;
            // Seeds the value through Configuration so the grid has a known row to edit.
            new Configuration(ref oApp, ref oCompany, false).Set("TST", "Export.Path", "/tmp/old", UserType.All);
            m_Framework.Run("close PlugSett", "close E999_5", "menu E999_5", "link E999_5 33 V_0 " + PluginRow);
            var oMatrix = (SAPbouiCOM.Matrix)oApp.Forms.Item("PlugSett").Items.Item("sett").Specific;
            // Row order is not fixed, so the code searches for the 1-based row whose key column
            // V_0 reads Export.Path.
            int iRow = Enumerable.Range(1, oMatrix.RowCount).Single(r => oMatrix.Columns.Item("V_0").Cells.Item(r).Specific.Value == "Export.Path");
            Assert.Equal("/tmp/old", oMatrix.Columns.Item("V_1").Cells.Item(iRow).Specific.Value);
            m_Framework.Run("cell PlugSett sett V_1 " + iRow + " /tmp/new", "press PlugSett save");
            Assert.Equal("/tmp/new", m_Framework.Scalar("SELECT U_VALUE FROM [@B1FCONFIG] WHERE U_ID = 'TST' AND U_KEY = 'Export.Path'"));
            // Saving also closes PlugSett.
            Assert.DoesNotContain("PlugSett", m_Framework.Run("forms"));
            Assert.Equal("", Errors());
        }

        /// <summary>The framework's own entry (E000) has no data definition: its import button does nothing.</summary>
        [Fact]
        public void PluginSettings_FrameworkHasNoDataDefinition()
        {
            // Switches PlugSett to the framework's own entry E000; pressing datadef must log no
            // error.
            m_Framework.Run("close PlugSett", "close E999_5", "menu E999_5", "link E999_5 33 V_0 " + PluginRow, "select PlugSett plugin E000", "press PlugSett datadef", "close PlugSett");
            Assert.Equal("", Errors());
        }

        /// <summary>Translations kept in @B1FTRANS (as a .keys import leaves them), loaded as at the start; removed again afterwards (a save renumbers the codes).</summary>
        private void WithTranslations(Action oJob)
        {
            // _ORIG_ rows hold originals, and another language's row with the same U_PROP is their
            // translation. TST gets Kunde (English Customer) and Betrag (no English); E000 gets
            // Einstellungen (English Settings).
            m_Framework.Scalar("INSERT INTO [@B1FTRANS] (Code, Name, U_PROP, U_LANGUAGE, U_VALUE) VALUES ('9001', '9001', 'TST|FormItem|9001', '_ORIG_', 'Kunde'), ('9002', '9002', 'TST|FormItem|9001', 'ln_English', 'Customer'), " +
                "('9003', '9003', 'TST|FormItem|9003', '_ORIG_', 'Betrag'), ('9004', '9004', 'E000|FormItem|9004', '_ORIG_', 'Einstellungen'), ('9005', '9005', 'E000|FormItem|9004', 'ln_English', 'Settings')");
            bool bCreated;
            try
            {
                // CheckTable loads the table as at start-up, so the inserted rows take effect.
                m_Framework.Main.Translation.CheckTable(out bCreated);
                oJob();
            }
            finally
            {
                m_Framework.Run("close PlugSett");
                // Deleted by U_PROP, not by Code, because a save inside oJob may have renumbered
                // the codes; reloading afterwards drops the rows from memory too.
                m_Framework.Scalar("DELETE FROM [@B1FTRANS] WHERE U_PROP IN ('TST|FormItem|9001', 'TST|FormItem|9003', 'E000|FormItem|9004')");
                m_Framework.Main.Translation.CheckTable(out bCreated);
            }
        }

        /// <summary>The translation grid: a language's texts, an edited translation kept by save, the text filter (originals, with their translations).</summary>
        [Fact]
        public void PluginSettings_TranslationGrid()
        {
            WithTranslations(() =>
            {
                m_Framework.Run("close PlugSett", "close E999_5", "menu E999_5", "link E999_5 33 V_0 " + PluginRow, "press PlugSett folder2", "select PlugSett lang ln_English");
                SAPbouiCOM.DataTable oDT = m_Framework.Application.Forms.Item("PlugSett").DataSources.DataTables.Item("DT_1");
                // Only the TST rows in English appear: Kunde with Customer, and Betrag. The E000
                // rows belong to another entry.
                Assert.Equal(2, oDT.Rows.Count);
                // Row order is not fixed, so Kunde's row is found by its original.
                int iRow = oDT.GetValue("Orig", 0).ToString() == "Kunde" ? 0 : 1;
                Assert.Equal("Customer", oDT.GetValue("Value", iRow));
                m_Framework.Run("cell PlugSett trans Value " + iRow + " Client", "press PlugSett 10");
                var oLines = m_Framework.Main.Translation.oERWTRANSDataTable;
                Assert.Equal("Client", oLines.Single(j => j.Property == "TST|FormItem|9001" && j.Language == "ln_English").Value);
                // Betrag has no English text, yet after the save it has an English line that holds
                // the original.
                Assert.Equal("Betrag", oLines.Single(j => j.Property == "TST|FormItem|9003" && j.Language == "ln_English").Value);
                // The text filter in field 17 with "Kun" matches only Kunde, which shows its
                // edited value Client.
                m_Framework.Run("set PlugSett 17 Kun");
                Assert.Equal(1, oDT.Rows.Count);
                Assert.Equal("Client", oDT.GetValue("Value", 0));
            });
            Assert.Equal("", Errors());
        }

        /// <summary>The language chosen in the settings dialog: after a restart (company change) forms and messages show its texts.</summary>
        [Fact]
        public void Translations_FollowSettingsLanguage()
        {
            WithTranslations(() =>
            {
                try
                {
                    // company restarts the framework as a company change would; the settings title
                    // then comes from E000's English translation.
                    m_Framework.Run("close E999_5", "menu E999_5", "set E999_5 users Y", "set E999_5 cmblang ln_English", "press E999_5 1", "company", "close E999_5", "menu E999_5");
                    Assert.Equal("Settings", m_Framework.Application.Forms.Item("E999_5").Title);
                    Assert.Equal("Customer", m_Framework.Main.Translation.GetText("TST", TranslationFieldTyp.FormItem, "Kunde"));
                    // Where no English text exists, GetText returns the original.
                    Assert.Equal("Betrag", m_Framework.Main.Translation.GetText("TST", TranslationFieldTyp.FormItem, "Betrag"));
                }
                finally
                {
                    // Clearing cmblang and restarting puts the language back for later tests, even
                    // after a failed assertion.
                    m_Framework.Run("close E999_5", "menu E999_5", "set E999_5 cmblang", "press E999_5 1", "company");
                }
                m_Framework.Run("close E999_5", "menu E999_5");
                Assert.Equal("Einstellungen", m_Framework.Application.Forms.Item("E999_5").Title);
            });
        }

        /// <summary>Braced texts that follow one another in a form's XML: each is translated, also after a shorter translation.</summary>
        [Fact]
        public void Translations_FormTextsOneAfterAnother()
        {
            // German translations. Summe is shorter than Rechnungsbetrag, so the text after it
            // shifts once the first is replaced.
            m_Framework.Scalar("INSERT INTO [@B1FTRANS] (Code, Name, U_PROP, U_LANGUAGE, U_VALUE) VALUES ('9006', '9006', 'TST|FormItem|9006', '_ORIG_', 'Rechnungsbetrag'), ('9007', '9007', 'TST|FormItem|9006', 'ln_German', 'Summe'), " +
                "('9008', '9008', 'TST|FormItem|9008', '_ORIG_', 'Kunde'), ('9009', '9009', 'TST|FormItem|9008', 'ln_German', 'Partner')");
            bool bCreated;
            try
            {
                m_Framework.Main.Translation.CheckTable(out bCreated);
                string sXml = "<item description=\"{Rechnungsbetrag}{Kunde}\"/>";
                m_Framework.Main.Translation.GetForm("TST", ref sXml);
                // Both braced texts are replaced, so the fixture's current language must be
                // ln_German for this output.
                Assert.Equal("<item description=\"SummePartner\"/>", sXml);
            }
            finally
            {
                m_Framework.Scalar("DELETE FROM [@B1FTRANS] WHERE U_PROP IN ('TST|FormItem|9006', 'TST|FormItem|9008')");
                m_Framework.Main.Translation.CheckTable(out bCreated);
            }
        }

        /// <summary>Rows of a company's query, one line a row.</summary>
        private static string Rows(SAPbobsCOM.Company oCompany, string sSql)
        {
            // Each row's fields are joined with "|"; an empty result gives an empty string.
            var oRS = (SAPbobsCOM.Recordset)oCompany.GetBusinessObject(SAPbobsCOM.BoObjectTypes.BoRecordset);
            oRS.DoQuery(sSql);
            var sRows = new System.Collections.Generic.List<string>();
            for (oRS.MoveFirst(); !oRS.EoF; oRS.MoveNext())
                sRows.Add(string.Join("|", Enumerable.Range(0, oRS.Fields.Count).Select(i => oRS.Fields.Item(i).Value)));
            return string.Join("\n", sRows);
        }

        /// <summary>The object manager (the settings dialog's button) lists the company's objects; the checked ones saved as a
        /// definition file and applied to a new company create the same tables, fields and object there, and nothing else.</summary>
        [Fact]
        public void ObjectManager_SavedDefinitionAppliesToAnotherCompany()
        {
            string sFile = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "b1f_" + Guid.NewGuid().ToString("N") + ".xml");
            string sOtherFile = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "b1f_" + Guid.NewGuid().ToString("N") + ".db");
            string[] sPicked = { "TSTPART - Test partners", "TSTHEAD - Test head", "TSTLINE - Test lines", "OCRD [SYSTEM]", "TSTDOC - Test document" };
            // objmang opens the object manager window; the loop polls up to 100 times at 100 ms
            // for a visible Main.
            m_Framework.Run("close E999_5", "menu E999_5", "press E999_5 objmang");
            Main oMain = null;
            for (int i = 0; i < 100 && oMain == null; i++)
            {
                System.Threading.Thread.Sleep(100);
                oMain = System.Windows.Forms.Application.OpenForms.OfType<Main>().FirstOrDefault(f => f.Visible);
            }
            Assert.NotNull(oMain);
            // The window is modal on its own thread; it is driven and closed there.
            var oList = (System.Windows.Forms.CheckedListBox)oMain.Invoke(new Func<object>(() => oMain.Controls.OfType<System.Windows.Forms.CheckedListBox>().First()));
            // Item texts are read on the window's thread, and items are checked by their index in
            // this list.
            string[] sListed = (string[])oMain.Invoke(new Func<object>(() => oList.Items.Cast<object>().Select(o => o.ToString()).ToArray()));
            oMain.Invoke(new Action(() => { foreach (string sItem in sPicked) oList.SetItemChecked(Array.IndexOf(sListed, sItem), true); }));
            // Started before the click, because the click's Invoke returns only after the save
            // dialog is answered and closed; the answering thread must already be polling.
            var oDialog = AnswerFileDialog(sFile);
            oMain.Invoke(new Action(() => oMain.Controls.OfType<System.Windows.Forms.Button>().First(b => b.Text == "Speichern").PerformClick()));
            oDialog.Join();
            oMain.Invoke(new Action(oMain.Close));
            // B1FCONFIG is listed but not picked, so the other company must not get it.
            Assert.Contains("B1FCONFIG - Configuration B1Framework", sListed);

            string sPrevious = Environment.GetEnvironmentVariable("B1_COMPANY_DB");
            // Points a new connection at a new database file. The variable is restored right after
            // Connect, so the shared fixture's later connections use the old database.
            Environment.SetEnvironmentVariable("B1_COMPANY_DB", sOtherFile);
            var oOther = new SAPbobsCOM.Company();
            try { Assert.Equal(0, oOther.Connect()); }
            finally { Environment.SetEnvironmentVariable("B1_COMPANY_DB", sPrevious); }
            try
            {
                SAPbouiCOM.Application oApp = m_Framework.Application;
                Assert.True(new ObjectManager().UpdateDatadefinition("OBJ", System.IO.File.ReadAllText(sFile), ref oApp, ref oOther));
                Assert.Equal("", ObjectManager.ObjectmanagerException);
                // Exactly three user tables exist in the new company.
                Assert.Equal("3", Rows(oOther, "SELECT COUNT(*) FROM OUTB"));
                // Sizes of text fields only: a number field's size 0, as an update of the definition stores it, is created with the type's default.
                foreach (string sSql in new[] {
                    "SELECT TableName, Descr, ObjectType FROM OUTB WHERE TableName LIKE 'TST%' ORDER BY TableName",
                    "SELECT TableID, AliasID, Descr, TypeID, EditType, CASE TypeID WHEN 'A' THEN SizeID END, Dflt, RTable FROM CUFD WHERE TableID LIKE '@TST%' OR TableID = 'OCRD' ORDER BY TableID, AliasID",
                    "SELECT T0.AliasID, T1.FldValue, T1.Descr FROM CUFD T0 JOIN UFD1 T1 ON T1.TableID = T0.TableID AND T1.FieldID = T0.FieldID WHERE T0.TableID = 'OCRD' ORDER BY T0.AliasID, T1.IndexID",
                    "SELECT Code, Name, TableName, TYPE, CanFind FROM OUDO WHERE Code = 'TSTDOC'",
                    "SELECT TableName FROM UDO1 WHERE Code = 'TSTDOC'",
                    "SELECT ColAlias, ColumnDesc FROM UDO2 WHERE Code = 'TSTDOC' ORDER BY ColumnNum" })
                {
                    string sSource = Rows(m_Framework.Main.EVBETIX_Company, sSql);
                    // A non-empty source result keeps the comparison from passing on two empty
                    // results.
                    Assert.NotEqual("", sSource);
                    Assert.Equal(sSource, Rows(oOther, sSql));
                }
            }
            finally
            {
                oOther.Disconnect();
                System.IO.File.Delete(sOtherFile);
                System.IO.File.Delete(sFile);
            }
        }

        /// <summary>Answers the next file dialog (the system's WinForms dialog on its own thread) with a file name.</summary>
        private static System.Threading.Thread AnswerFileDialog(string sPath)
        {
            // Polls every 100 ms, up to 100 times, for an open form whose type name contains
            // DialogForm; if none appears, the thread ends without answering.
            var oThread = new System.Threading.Thread(() =>
            {
                for (int i = 0; i < 100; i++)
                {
                    System.Threading.Thread.Sleep(100);
                    var oDialog = System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().FirstOrDefault(f => f.GetType().FullName.Contains("DialogForm"));
                    if (oDialog == null) continue;
                    oDialog.Invoke(new Action(() =>
                    {
                        var oControls = Controls(oDialog).ToList();
                        // The dialog's second ComboBox takes the file name, and the button
                        // labelled Open or Save confirms it.
                        oControls.OfType<System.Windows.Forms.ComboBox>().ElementAt(1).Text = sPath;
                        oControls.OfType<System.Windows.Forms.Button>().First(b => b.Text == "Open" || b.Text == "Save").PerformClick();
                    }));
                    // Each thread answers one dialog only.
                    return;
                }
            });
            oThread.Start();
            return oThread;
        }

        /// <summary>
        /// Depth-first, with each control yielded before its children.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<System.Windows.Forms.Control> Controls(System.Windows.Forms.Control oParent)
        {
            foreach (System.Windows.Forms.Control oControl in oParent.Controls)
            {
                yield return oControl;
                foreach (var oChild in Controls(oControl)) yield return oChild;
            }
        }

        /// <summary>Export of a language's texts to a .keys file; its import into another language is refused, into its own it replaces the texts, shown and kept by OK.</summary>
        [Fact]
        public void PluginSettings_KeysExportAndImport()
        {
            string sFile = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "b1f_" + Guid.NewGuid().ToString("N") + ".keys");
            WithTranslations(() =>
            {
                m_Framework.Run("close PlugSett", "close E999_5", "menu E999_5", "link E999_5 33 V_0 " + PluginRow, "press PlugSett folder2", "select PlugSett lang ln_English");
                var oDialog = AnswerFileDialog(sFile);
                string sOut = m_Framework.Run("press PlugSett exp");
                oDialog.Join();
                Assert.Contains("Exportiert.", sOut);
                var oKeys = new System.Data.DataSet();
                oKeys.ReadXml(sFile);
                // The .keys file is DataSet XML with one table per language and the columns
                // Original and Translated.
                Assert.Equal("Customer", oKeys.Tables["ln_English"].Select("Original = 'Kunde'")[0]["Translated"]);

                // A file without the chosen language is refused.
                m_Framework.Run("select PlugSett lang ln_German");
                oDialog = AnswerFileDialog(sFile);
                sOut = m_Framework.Run("press PlugSett imp");
                oDialog.Join();
                Assert.Contains("Datei beinhaltet nicht die gewählte Sprache!", sOut);

                // Imported into its own language, the file replaces that language's texts.
                oKeys.Tables["ln_English"].Select("Original = 'Kunde'")[0]["Translated"] = "Client";
                oKeys.WriteXml(sFile);
                m_Framework.Run("select PlugSett lang ln_English");
                oDialog = AnswerFileDialog(sFile);
                sOut = m_Framework.Run("press PlugSett imp");
                oDialog.Join();
                Assert.Contains("Importiert.", sOut);
                // Exactly one English row holds Client, so the import replaced Customer instead of
                // adding a row.
                Assert.Equal(1, Convert.ToInt32(m_Framework.Scalar("SELECT COUNT(*) FROM [@B1FTRANS] WHERE U_LANGUAGE = 'ln_English' AND U_VALUE = 'Client'")));
                // The grid shows the imported texts, and OK (save, which rewrites the table from memory, renumbered) keeps them.
                SAPbouiCOM.DataTable oDT = m_Framework.Application.Forms.Item("PlugSett").DataSources.DataTables.Item("DT_1");
                Assert.Contains("Client", Enumerable.Range(0, oDT.Rows.Count).Select(i => oDT.GetValue("Value", i).ToString()));
                m_Framework.Run("press PlugSett save");
                // Waits up to 10 s until the seeded code 9001 is gone.
                for (int i = 0; i < 100 && Convert.ToInt32(m_Framework.Scalar("SELECT COUNT(*) FROM [@B1FTRANS] WHERE Code = '9001'")) > 0; i++)
                    System.Threading.Thread.Sleep(100);
                // The save deletes the table first and then writes it again; the check waits for the rewrite.
                for (int i = 0; i < 100 && Convert.ToInt32(m_Framework.Scalar("SELECT COUNT(*) FROM [@B1FTRANS] WHERE U_LANGUAGE = 'ln_English' AND U_PROP = 'TST|FormItem|9001'")) == 0; i++)
                    System.Threading.Thread.Sleep(100);
                // group_concat would join duplicate rows with commas, so "Client" proves there is
                // a single row.
                Assert.Equal("Client", m_Framework.Scalar("SELECT group_concat(U_VALUE) FROM [@B1FTRANS] WHERE U_LANGUAGE = 'ln_English' AND U_PROP = 'TST|FormItem|9001'"));
            });
            System.IO.File.Delete(sFile);
            Assert.Equal("", Errors());
        }

    }
}
