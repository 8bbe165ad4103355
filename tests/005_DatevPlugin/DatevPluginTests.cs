using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace IXRENOR.EVBETIX.Tests
{
    /// <summary>
    /// The DATEV plug-in (005) in the shared framework: its start, the export-run wizard, the GoBD form and the
    /// old-data export, driven by the client stand-in's commands on data the tests put into the company.
    /// </summary>
    [Collection("Framework")]
    public class DatevPluginTests
    {
        private readonly FrameworkFixture m_Framework;

        public DatevPluginTests(FrameworkFixture framework) { m_Framework = framework; }

        private string Run(params string[] commands) { return m_Framework.Run(commands); }

        /// <summary>Waits until the condition holds and still holds half a second later: the wizard sets its items on
        /// pool threads and passes through states on the way (the Start button is enabled before the count begins).</summary>
        private static void WaitFor(Func<bool> condition, string what)
        {
            for (int i = 0; i < 600; i++)
            {
                if (condition())
                {
                    Thread.Sleep(500);
                    if (condition()) break;
                }
                Thread.Sleep(100);
            }
            Assert.True(condition(), what);
        }

        private bool Exists(string sFormUID)
        {
            try { m_Framework.Application.Forms.Item(sFormUID); return true; } catch { return false; }
        }

        private void Sql(string sql)
        {
            var oRS = (SAPbobsCOM.Recordset)m_Framework.Main.EVBETIX_Company.GetBusinessObject(SAPbobsCOM.BoObjectTypes.BoRecordset);
            foreach (string s in sql.Split(new[] { ";\n" }, StringSplitOptions.RemoveEmptyEntries)) oRS.DoQuery(s);
        }

        /// <summary>Accounts, partners and two invoices (journal entries with tax lines) in January 2024.</summary>
        private void CompanyData()
        {
            if (Convert.ToInt32(m_Framework.Scalar("SELECT COUNT(*) FROM OJDT WHERE TransId = 901")) > 0) return;
            Sql(@"INSERT INTO OACT (AcctCode, AcctName, Postable, ActType, ActCurr, DatevAcct, DatevAutoA, DatevFirst) VALUES
 ('1400', 'Forderungen', 'Y', 'N', 'EUR', NULL, 'N', 'Y'), ('1776', 'Umsatzsteuer 19%', 'Y', 'N', 'EUR', 1776, 'N', 'Y'), ('8400', 'Erlöse 19%', 'Y', 'I', 'EUR', 8400, 'N', 'Y');
INSERT INTO OCRD (CardCode, CardName, CardType, City, Country, DatevAcct, DatevFirst) VALUES ('C900', 'Kunde Neun', 'C', 'Köln', 'DE', 10900, 'Y');
INSERT INTO OVTG (Code, Name, Category, Rate, EffecDate, Account, AcqstnRvrs, DatevCode) VALUES ('A9', 'USt 19%', 'O', 19, '20070101', '1776', 'N', 3);
INSERT INTO OACP (PeriodCat, FinancYear, Year, F_RefDate, T_RefDate, F_TaxDate, T_TaxDate) VALUES
 ('2024', '20240101', 2024, '20240101', '20241231', '20240101', '20241231'), ('2025', '20250101', 2025, '20250101', '20251231', '20250101', '20251231');
INSERT INTO OJDT (TransId, TransType, CreatedBy, Ref1, RefDate, TaxDate, DueDate, LocTotal, AutoVAT, CreateDate) VALUES
 (901, '13', 1, 'RE901', '20240115', '20240115', '20240214', 119, 'N', '20240115');
INSERT INTO JDT1 (TransId, Line_ID, Account, ShortName, ContraAct, Debit, Credit, DebCred, DueDate, RefDate, TaxDate, LineMemo, Ref1, VatGroup, VatLine, BaseSum) VALUES
 (901, 0, '1400', 'C900', '8400', 119, 0, 'D', '20240214', '20240115', '20240115', 'Rechnung 901', 'RE901', NULL, 'N', 0),
 (901, 1, '8400', '8400', 'C900', 0, 100, 'C', '20240214', '20240115', '20240115', 'Rechnung 901', 'RE901', 'A9', 'N', 0),
 (901, 2, '1776', '1776', 'C900', 0, 19, 'C', '20240214', '20240115', '20240115', 'Rechnung 901', 'RE901', 'A9', 'Y', 100)");
        }

        /// <summary>J17: loaded by the framework, data definition applied, menus created, L+L facts filled.</summary>
        [Fact]
        public void Start_AppliesDataDefinitionAndCreatesMenus()
        {
            foreach (string sMenu in new[] { "B1DATEV", "B1DATGOBD", "B1DATOLD" })
                Assert.True(m_Framework.Application.Menus.Exists(sMenu), sMenu);
            Assert.Equal(10, Convert.ToInt32(m_Framework.Scalar("SELECT COUNT(*) FROM OUTB WHERE TableName LIKE 'SAPDATEV%' OR TableName = 'DATEV_SACHVERHALTE'")));
            Assert.Equal("DATEV_SACHVERHALTE", m_Framework.Scalar("SELECT RTable FROM CUFD WHERE TableID = 'OVTG' AND AliasID = 'SachverhaltLL'"));
            WaitFor(() => Convert.ToInt32(m_Framework.Scalar("SELECT COUNT(*) FROM \"@DATEV_SACHVERHALTE\"")) == 15, "the L+L facts are filled");
        }
    
        /// <summary>With the old add-on's five BD fields, the plug-in's start asks to take over their DATEV numbers; on "Ja" only
        /// numbers made of digits are taken.</summary>
        [Fact]
        public void Start_TakesOverOldAddOnNumbersOfDigitsOnly()
        {
            Sql(@"ALTER TABLE OACT ADD COLUMN U_BD_Datev NVARCHAR(20);
ALTER TABLE OACT ADD COLUMN U_BD_Erst NVARCHAR(1);
ALTER TABLE OACT ADD COLUMN U_BD_IsAut NVARCHAR(1);
ALTER TABLE OCRD ADD COLUMN U_BD_Datev NVARCHAR(20);
INSERT INTO CUFD (TableID, FieldID, AliasID) VALUES ('OACT', 901, 'BD_Datev'), ('OACT', 902, 'BD_Erst'), ('OACT', 903, 'BD_IsAut'), ('OCRD', 901, 'BD_Datev'), ('OCRD', 902, 'BD_Kost');
INSERT INTO OACT (AcctCode, AcctName, U_BD_Datev, U_BD_Erst, U_BD_IsAut) VALUES ('T4711', 'Alt', '4711', 'N', 'Y'), ('T14A0', 'Alt', '14A0', 'N', 'N');
INSERT INTO OCRD (CardCode, CardName, CardType, U_BD_Datev) VALUES ('T10400', 'Alt', 'C', '10400'), ('T104O0', 'Alt', 'C', '104O0')");
            try
            {
                Run("answer 1", "lang English");   // the plug-in is initialized again
                Assert.Equal("T10400=10400Y,T104O0=,T14A0=,T4711=4711Y", m_Framework.Scalar(@"SELECT group_concat(c, ',') FROM (SELECT AcctCode || '=' || IFNULL(DatevAcct || DatevAutoA, '') AS c FROM OACT WHERE AcctCode LIKE 'T%'
 UNION ALL SELECT CardCode || '=' || IFNULL(DatevAcct || DatevFirst, '') FROM OCRD WHERE CardCode IN ('T10400', 'T104O0') ORDER BY 1)"));
            }
            finally
            {
                Sql("DELETE FROM CUFD WHERE FieldID > 900 AND AliasID LIKE 'BD%'");
                Run("lang German");
            }
        }

        /// <summary>Opens the wizard anew and walks it to the scenario step (step 2).</summary>
        private SAPbouiCOM.Form ScenarioStep()
        {
            if (Exists("SAPDATEV")) Run("press SAPDATEV 2");
            WaitFor(() => !Exists("SAPDATEV"), "the wizard closes");
            Run("menu B1DATEV");
            WaitFor(() => Exists("SAPDATEV"), "the wizard opens");
            SAPbouiCOM.Form oForm = m_Framework.Application.Forms.Item("SAPDATEV");
            Run("press SAPDATEV next");
            WaitFor(() => oForm.PaneLevel == 2, "the wizard shows the scenarios");
            return oForm;
        }

        /// <summary>Opens the wizard and walks a new run to the parameter step (step 3).</summary>
        private void NewRunToParameters()
        {
            CompanyData();
            ScenarioStep();
            Run("press SAPDATEV 1rbnew", "press SAPDATEV next");
            WaitFor(() => m_Framework.Application.Forms.Item("SAPDATEV").PaneLevel == 3, "the wizard shows the parameters");
        }

        private SAPbouiCOM.Item Next { get { return m_Framework.Application.Forms.Item("SAPDATEV").Items.Item("next"); } }

        /// <summary>J18: the wizard opens from its menu (after the journal-setting question) and its scenario step leads a new run to the
        /// parameters; the run is saved through the UDO and started, its files and rows are recorded, its warning is confirmed and the run finished.</summary>
        [Fact]
        public void Wizard_NewRunExportsConfirmsWarningAndFinishes()
        {
            CompanyData();
            // Ref1 longer than DATEV's 11 characters: exported with a warning.
            if (Convert.ToInt32(m_Framework.Scalar("SELECT COUNT(*) FROM OJDT WHERE TransId = 902")) == 0)
                Sql(@"INSERT INTO OJDT (TransId, TransType, CreatedBy, Ref1, RefDate, TaxDate, DueDate, LocTotal, AutoVAT, CreateDate) VALUES (902, '30', 1, 'UMBUCHUNG-902', '20240120', '20240120', '20240120', 50, 'N', '20240120');
INSERT INTO JDT1 (TransId, Line_ID, Account, ShortName, ContraAct, Debit, Credit, DebCred, DueDate, RefDate, TaxDate, LineMemo, Ref1, VatLine, BaseSum) VALUES
 (902, 0, '8400', '8400', '1776', 50, 0, 'D', '20240120', '20240120', '20240120', 'Umbuchung', 'UMBUCHUNG-902', 'N', 0), (902, 1, '1776', '1776', '8400', 0, 50, 'C', '20240120', '20240120', '20240120', 'Umbuchung', 'UMBUCHUNG-902', 'N', 0)");
            NewRunToParameters();
            Assert.Equal("1", m_Framework.Application.Forms.Item("SAPDATEV").DataSources.UserDataSources.Item("newrun").ValueEx);
            Run("set SAPDATEV 3eddesc Januar", "set SAPDATEV 3edstart 20240101", "set SAPDATEV 3edend 20240131", "set SAPDATEV 3edfiscal 20240101", "press SAPDATEV 3chedit");
            WaitFor(() => m_Framework.Application.Forms.Item("SAPDATEV").Items.Item("3edcid").Enabled, "the DATEV settings can be edited");
            Run("set SAPDATEV 3edcid 1001", "set SAPDATEV 3edcname Berater", "set SAPDATEV 3edclid 7", "set SAPDATEV 3eddfv AB", "set SAPDATEV 3edgllen 4", "set SAPDATEV 3edintacc 1590");
            Thread.Sleep(1000); // the values are read back into the run on pool threads
            string sOut = Run("press SAPDATEV next");
            string sEntry = Convert.ToString(m_Framework.Scalar("SELECT MAX(DocEntry) FROM \"@SAPDATEVRUN\" WHERE U_DESC = 'Januar'"));
            Assert.True(sEntry != "", sOut);
            WaitFor(() => Next.Enabled && ((SAPbouiCOM.Button)Next.Specific).Caption == "&Start", "the expected data are counted");
            Run("press SAPDATEV next");
            WaitFor(() => ((SAPbouiCOM.Button)Next.Specific).Caption == "&Beenden", "the export runs");

            Assert.Equal("901", Convert.ToString(m_Framework.Scalar("SELECT group_concat(U_JOURNALENTRY) FROM \"@SAPDATEVLINES\" WHERE DocEntry = @p0", sEntry)));
            Assert.Equal("WN", Convert.ToString(m_Framework.Scalar("SELECT group_concat(U_TYPE || U_CONFIRM) FROM \"@SAPDATEVERROR\" WHERE U_JOURNALENTRY = 902 AND DocEntry = @p0", sEntry)));
            string sFile = Convert.ToString(m_Framework.Scalar("SELECT U_PATH FROM \"@SAPDATEVATTACH\" WHERE U_TYPE = 'JournalEntriesFile' AND DocEntry = @p0", sEntry));
            string[] lines = File.ReadAllLines(sFile, System.Text.Encoding.GetEncoding(1252));
            Assert.Contains(";1001;7;20240101;4;20240101;20240131;Januar;", lines[0]);
            Assert.Contains(lines, l => l.StartsWith("119;\"S\";\"\";;;\"\";10900;8400;;1501;\"RE901\""));
            Assert.Contains(lines, l => l.StartsWith("50;\"S\";\"\";;;\"\";8400;1776;;2001;\"UMBUCHUNG-9\""));

            // Finish stays off until the warning is confirmed.
            WaitFor(() => !Next.Enabled, "Finish waits for the warning's confirmation");
            Thread.Sleep(1000); // the summary's grids are refilled on pool threads
            Run("click SAPDATEV 6gr1 U_CONFIRM 0");
            WaitFor(() => Next.Enabled, "the confirmed warning lets the run finish");
            for (int i = 0; i < 3 && Exists("SAPDATEV"); i++) { Run("press SAPDATEV next"); Thread.Sleep(500); }
            Assert.Equal("5", Convert.ToString(m_Framework.Scalar("SELECT U_STATUS FROM \"@SAPDATEVRUN\" WHERE DocEntry = @p0", sEntry)));
            Assert.Equal("Y", m_Framework.Scalar("SELECT U_CONFIRM FROM \"@SAPDATEVERROR\" WHERE U_JOURNALENTRY = 902 AND DocEntry = @p0", sEntry));
        }

        /// <summary>Picks a scenario on step 2 until the saved-runs table lists the run (the wizard reads the runs on a pool
        /// thread as it opens); returns the run's row.</summary>
        private int Listed(SAPbouiCOM.Form oForm, string sScenario, string sEntry)
        {
            SAPbouiCOM.DataTable oSaved = oForm.DataSources.DataTables.Item("DT_SAVED");
            Func<int> Row = () => Enumerable.Range(0, oSaved.Rows.Count).Where(i => Convert.ToString(oSaved.GetValue("DocEntry", i)) == sEntry).DefaultIfEmpty(-1).First();
            WaitFor(() => { Run("press SAPDATEV " + sScenario); Thread.Sleep(1000); return Row() >= 0; }, "run " + sEntry + " is listed");
            return Row();
        }

        /// <summary>J18/J11: a delta run after a finished run (the new run's test) writes only the entries that run did not
        /// write (not its warned entry either); of two filters in a row the second picks the run shown; the saved delta run,
        /// shown again, gives its creator and confirms a partner warning in the partners' table; it is removed from the
        /// wizard only on "Ja".</summary>
        [Fact]
        public void Wizard_DeltaRunLeavesOutWrittenEntriesAndIsRemoved()
        {
            if (Convert.ToInt32(m_Framework.Scalar("SELECT COUNT(*) FROM \"@SAPDATEVRUN\" WHERE U_STATUS = '5'")) == 0)
                Wizard_NewRunExportsConfirmsWarningAndFinishes();
            string sFinished = Convert.ToString(m_Framework.Scalar("SELECT MAX(DocEntry) FROM \"@SAPDATEVRUN\" WHERE U_STATUS = '5'"));
            Sql(@"INSERT INTO OJDT (TransId, TransType, CreatedBy, Ref1, RefDate, TaxDate, DueDate, LocTotal, AutoVAT, CreateDate) VALUES (903, '30', 1, 'UMB903', '20240210', '20240210', '20240210', 30, 'N', '20240210');
INSERT INTO JDT1 (TransId, Line_ID, Account, ShortName, ContraAct, Debit, Credit, DebCred, DueDate, RefDate, TaxDate, LineMemo, Ref1, VatLine, BaseSum) VALUES
 (903, 0, '8400', '8400', '1776', 30, 0, 'D', '20240210', '20240210', '20240210', 'Umbuchung', 'UMB903', 'N', 0), (903, 1, '1776', '1776', '8400', 0, 30, 'C', '20240210', '20240210', '20240210', 'Umbuchung', 'UMB903', 'N', 0)");
            SAPbouiCOM.Form oForm = ScenarioStep();
            Run("press SAPDATEV 1chfinish");
            Run("click SAPDATEV 1table DocNum " + Listed(oForm, "1rbdelta", sFinished), "press SAPDATEV next");   // "Neuer Lauf" (default)
            WaitFor(() => oForm.PaneLevel == 3, "the wizard shows the parameters");
            Thread.Sleep(1000);
            Run("set SAPDATEV 3eddesc Delta", "set SAPDATEV 3edend 20240229");
            Thread.Sleep(1000);
            Run("press SAPDATEV next");
            string sDelta = Convert.ToString(m_Framework.Scalar("SELECT MAX(DocEntry) FROM \"@SAPDATEVRUN\" WHERE U_DESC = 'Delta'"));
            WaitFor(() => Next.Enabled && ((SAPbouiCOM.Button)Next.Specific).Caption == "&Start", "the expected data are counted");
            Run("press SAPDATEV next");
            WaitFor(() => ((SAPbouiCOM.Button)Next.Specific).Caption == "&Beenden", "the export runs");
            string sFile = Convert.ToString(m_Framework.Scalar("SELECT U_PATH FROM \"@SAPDATEVATTACH\" WHERE U_TYPE = 'JournalEntriesFile' AND DocEntry = @p0", sDelta));
            string[] lines = File.ReadAllLines(sFile, System.Text.Encoding.GetEncoding(1252));
            Assert.Contains(lines, l => l.Contains("\"UMB903\""));
            Assert.DoesNotContain(lines, l => l.Contains("\"RE901\"") || l.Contains("\"UMBUCHUNG-9\""));

            // Two filters in a row at step 2 (the runs' table selects one run): "next" opens the run that the second one found.
            oForm = ScenarioStep();
            Run("press SAPDATEV 1chfinish");
            int iDelta = Listed(oForm, "1rbfinish", sDelta), iFinished = Listed(oForm, "1rbfinish", sFinished);
            SAPbouiCOM.SelectedRows oSelected = ((SAPbouiCOM.Grid)oForm.Items.Item("1table").Specific).Rows.SelectedRows;
            Run("set SAPDATEV 1edfilter Delta", "key SAPDATEV 1edfilter - -1 108");
            WaitFor(() => oSelected.Count > 0 && oSelected.Item(oSelected.Count - 1) == iDelta, "the first filter selects the delta run");
            Run("set SAPDATEV 1edfilter Januar", "key SAPDATEV 1edfilter - -1 108");
            WaitFor(() => oSelected.Item(oSelected.Count - 1) == iFinished, "the second filter selects the finished run");
            Run("answer 2", "press SAPDATEV next");   // "Nur Anzeigen"
            WaitFor(() => oForm.PaneLevel == 3 && ((SAPbouiCOM.EditText)oForm.Items.Item("3eddesc").Specific).Value == "Januar", "the finished run is shown");

            // A partner warning of the saved run, stored as the plug-in's partner save writes it, is confirmed in its own table.
            Sql(@"INSERT INTO ""@SAPDATEVERROR"" (DocEntry, LineId, VisOrder, Object, U_CONFIRM, U_JOURNALENTRY, U_TEXT, U_DETAIL, U_TYPE) VALUES (" + sDelta + @", 1, 0, 'SAPDATEVRUN', 'N', 903, 'Warnung', '', 'W');
INSERT INTO ""@SAPDATEVERROR3"" (DocEntry, LineId, VisOrder, Object, U_CONFIRM, U_CARDCODE, U_CARDNAME, U_CARDTYPE, U_TEXT, U_DETAIL, U_TYPE) VALUES (" + sDelta + ", 1, 0, 'SAPDATEVRUN', 'N', 'C900', 'Kunde Neun', 'C', 'Warnung', '', 'W')");
            Func<string> Confirmed = () => Convert.ToString(m_Framework.Scalar("SELECT (SELECT U_CONFIRM FROM \"@SAPDATEVERROR\" WHERE DocEntry = @p0) || (SELECT U_CONFIRM FROM \"@SAPDATEVERROR3\" WHERE DocEntry = @p0)", sDelta));
            oForm = ScenarioStep();
            Run("click SAPDATEV 1table DocNum " + Listed(oForm, "1rbfinish", sDelta), "answer 2", "press SAPDATEV next");   // "Nur Anzeigen"
            WaitFor(() => oForm.PaneLevel == 3, "the wizard shows the run");
            Run("press SAPDATEV next");
            WaitFor(() => oForm.PaneLevel == 4 && oForm.DataSources.DataTables.Item("DT_ERRCU").Rows.Count == 1, "the summary lists the partner warning");
            // Step 4: created by the company user; never changed, so no change date.
            Assert.Equal("manager", oForm.DataSources.UserDataSources.Item("4creby").ValueEx);
            Assert.Equal("", oForm.DataSources.UserDataSources.Item("4chaon").ValueEx);
            Run("press SAPDATEV folder6", "click SAPDATEV 6gr3 U_CONFIRM 0");
            WaitFor(() => Confirmed() == "NY", "the partner warning is confirmed, the journal warning is not");

            // The saved (unfinished) delta run is removed through the run's object on "Ja" only.
            oForm = ScenarioStep();
            int iRow = Listed(oForm, "1rbsaved", sDelta);
            Func<string> Count = () => Convert.ToString(m_Framework.Scalar("SELECT (SELECT COUNT(*) FROM \"@SAPDATEVRUN\" WHERE DocEntry = @p0) || (SELECT COUNT(*) FROM \"@SAPDATEVLINES\" WHERE DocEntry = @p0) || (SELECT COUNT(*) FROM \"@SAPDATEVATTACH\" WHERE DocEntry = @p0)", sDelta));
            string sBefore = Count();
            Assert.StartsWith("11", sBefore);
            Run("click SAPDATEV 1table DocNum " + iRow, "menu 1293");
            Thread.Sleep(2000);
            Assert.Equal(sBefore, Count());
            Run("click SAPDATEV 1table DocNum " + iRow, "answer 1", "menu 1293");
            WaitFor(() => Count() == "000", "the run and its lines are removed");
        }

        /// <summary>J18 mistakes: a period across two fiscal years is reported; a run without description stays on the parameters.</summary>
        [Fact]
        public void Wizard_ReportsPeriodAcrossFiscalYearsAndMissingDescription()
        {
            NewRunToParameters();
            var printed = new StringWriter();
            TextWriter stdout = Console.Out;
            Console.SetOut(TextWriter.Synchronized(printed));
            try
            {
                Run("set SAPDATEV 3edend 20250131", "set SAPDATEV 3edstart 20241201");
                WaitFor(() => printed.ToString().Contains("Start- und Enddatum liegen in unterschiedlichen Geschäftsjahren."), "the period is refused " + printed);
            }
            finally { Console.SetOut(stdout); }
            Assert.Contains("Bitte geben Sie eine Laufbeschreibung ein.", Run("press SAPDATEV next"));
            Assert.Equal(3, m_Framework.Application.Forms.Item("SAPDATEV").PaneLevel);
        }

        /// <summary>J19: the GoBD form exports single documents (type D) and the GoBD files (type G) into the folder.</summary>
        [Fact]
        public void GoBD_ExportsSingleDocumentsAndGoBDFiles()
        {
            CompanyData();
            string sDir = Path.Combine(Path.GetTempPath(), "gobd_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(sDir);
            Run("menu B1DATGOBD");
            WaitFor(() => Exists("SAPDATGOBD"), "the GoBD form opens");
            Thread.Sleep(1000);
            string sOut = Run("set SAPDATGOBD 6 20240101", "set SAPDATGOBD 7 20240131", "set SAPDATGOBD 9 " + sDir, "select SAPDATGOBD 4 D", "press SAPDATGOBD run");
            string sInvoice = Path.Combine(sDir, "13_901_RE901.csv");
            WaitFor(() => File.Exists(sInvoice) && File.ReadAllLines(sInvoice).Length == 4, "the invoice is exported " + sOut);
            string[] lines = File.ReadAllLines(sInvoice);
            Assert.StartsWith("1;8400;8400;0,00;100,00;A9;", lines[2]);

            Run("menu B1DATGOBD");
            Thread.Sleep(1000);
            Run("set SAPDATGOBD 6 20240101", "set SAPDATGOBD 7 20240131", "set SAPDATGOBD 9 " + sDir, "select SAPDATGOBD 4 G", "press SAPDATGOBD run");
            WaitFor(() => Directory.GetFiles(sDir, "*", SearchOption.AllDirectories).Any(f => f.EndsWith("index.xml")), "the GoBD files are written");
        }

        /// <summary>J20: the old-data export turns the previous add-on's bookings into a booking batch.</summary>
        [Fact]
        public void OldDataExport_WritesBookingBatch()
        {
            CompanyData();
            Sql(@"CREATE TABLE IF NOT EXISTS ""@BD_BUCHUNGEN"" (Code NVARCHAR(50), Name NVARCHAR(100), U_Betrag NUMERIC(19,6), U_Faellig NVARCHAR(10), U_BUSchl NVARCHAR(4), U_Konto NVARCHAR(15), U_GegKonto NVARCHAR(15), U_Beleg NVARCHAR(20), U_Datum DATETIME, U_Text NVARCHAR(60), U_KOST1 NVARCHAR(8));
CREATE TABLE IF NOT EXISTS ""@BD_SETUP"" (Code NVARCHAR(50), Name NVARCHAR(100), U_Name NVARCHAR(50), U_Val NVARCHAR(50));
DELETE FROM ""@BD_BUCHUNGEN"";
DELETE FROM ""@BD_SETUP"";
INSERT INTO ""@BD_BUCHUNGEN"" VALUES ('1', '1', 119, '', '', '10900', '8400', 'RE1', '20240115', 'Altbuchung', '');
INSERT INTO ""@BD_SETUP"" VALUES ('1', '1', 'Beraternummer', '1001'), ('2', '2', 'Firmennummer', '1'), ('3', '3', 'Sachkontenlaenge', '4'), ('4', '4', 'Waehrung', 'EUR')");
            string sOut = Run("menu B1DATOLD");
            WaitFor(() => m_Framework.Application.ExecuteCommand("forms") != null && Directory.GetFiles(m_Framework.Main.EVBETIX_Company.AttachMentPath, "EXTF_Buchungsstapel_*.csv", SearchOption.AllDirectories)
                .Any(f => File.ReadAllText(f, System.Text.Encoding.GetEncoding(1252)).Contains("Altbuchung")), "the old bookings are exported " + sOut);
        }
    }
}
