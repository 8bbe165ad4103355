/*
 * Exercises the DATEV export engine end to end against a throwaway company database. NewCompany
 * points the company at a fresh temporary folder, connects, and loads CompanyData through Run,
 * while Settings supplies run parameters whose values reappear in the file headers. The export
 * classes finish their work through events, so each test subscribes first, starts the run, then
 * blocks on a wait handle until SendEndOfWork fires before reading the files with Lines and
 * Fields. The Export tests call GetCounters before DoExport and SetExportFlag only after the files
 * exist; the other tests cover the GoBD and old-data exports, setter validation and error
 * reporting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using SAP_Datev_AdddOn;
using Xunit;

namespace SAP_Datev_AdddOn.Tests
{
    /// <summary>
    /// The DATEV engine (010) as the DATEV plug-in calls it, on a small company database that the tests fill:
    /// accounts, customers, suppliers, tax codes and journal entries with tax lines in January and February 2024.
    /// </summary>
    public class DatevEngineTests
    {
        /// <summary>
        /// The export files are read back as Windows-1252, so umlauts such as the ö in "Erlöse" or
        /// "München" compare equal to the expected strings.
        /// </summary>
        private static readonly Encoding Cp1252 = Encoding.GetEncoding(1252);

        /// <summary>A new company file with its attachment folder; returns the connected company.</summary>
        private static SAPbobsCOM.Company NewCompany(bool bWithData = true)
        {
            // A new GUID folder per call keeps every test on its own database and attachment
            // folder; the "N" format gives 32 hex digits without hyphens.
            string sDir = Path.Combine(Path.GetTempPath(), "datev_" + Guid.NewGuid().ToString("N"));
            // Both paths are set before the Company is created and connected, and both lie under
            // the fresh folder; the first test expects its export folder beneath
            // oCompany.AttachMentPath.
            Environment.SetEnvironmentVariable("B1_COMPANY_DB", Path.Combine(sDir, "company.db"));
            Environment.SetEnvironmentVariable("B1_ATTACHMENTS", Path.Combine(sDir, "attachments"));
            var oCompany = new SAPbobsCOM.Company();
            // Connect returns 0 on success, so any other code fails the test here before data is
            // loaded.
            Assert.Equal(0, oCompany.Connect());
            // Passing false gives an empty company, used where a test builds its own tables or
            // needs no journal data.
            if (bWithData) Run(oCompany, CompanyData);
            return oCompany;
        }

        /// <summary>
        /// Splits the script only where a ';' ends a line, so semicolons inside a line stay in
        /// their statement; the last statement needs no ';', and blank pieces are skipped. One
        /// recordset runs every statement in order.
        /// </summary>
        private static void Run(SAPbobsCOM.Company oCompany, string sSql)
        {
            var oRS = (SAPbobsCOM.Recordset)oCompany.GetBusinessObject(SAPbobsCOM.BoObjectTypes.BoRecordset);
            foreach (string s in sSql.Split(new[] { ";\n" }, StringSplitOptions.RemoveEmptyEntries))
                if (s.Trim().Length > 0) oRS.DoQuery(s);
        }

        /// <summary>
        /// Returns the first column of the first row as a string, e.g. "8" for a COUNT(*) result.
        /// </summary>
        private static string Scalar(SAPbobsCOM.Company oCompany, string sSql)
        {
            var oRS = (SAPbobsCOM.Recordset)oCompany.GetBusinessObject(SAPbobsCOM.BoObjectTypes.BoRecordset);
            oRS.DoQuery(sSql);
            return Convert.ToString(oRS.Fields.Item(0).Value);
        }

        // The plug-in's field on the tax codes (Sachverhalt L+L), then the company's data.
        private const string CompanyData = @"ALTER TABLE OVTG ADD U_SachverhaltLL NVARCHAR(10);
INSERT INTO OACT (AcctCode, AcctName, Postable, ActType, ActCurr, DatevAcct, DatevAutoA, VatGroup, DatevFirst) VALUES
 ('1200', 'Bank', 'Y', 'N', 'EUR', 1200, 'N', NULL, 'Y'), ('1400', 'Forderungen aLuL', 'Y', 'N', 'EUR', NULL, 'N', NULL, 'Y'),
 ('1600', 'Verbindlichkeiten aLuL', 'Y', 'N', 'EUR', NULL, 'N', NULL, 'Y'), ('1576', 'Vorsteuer 19%', 'Y', 'N', 'EUR', 1576, 'N', NULL, 'Y'),
 ('1776', 'Umsatzsteuer 19%', 'Y', 'N', 'EUR', 1776, 'N', NULL, 'Y'), ('1771', 'Umsatzsteuer 7%', 'Y', 'N', 'EUR', 1771, 'N', NULL, 'Y'),
 ('3400', 'Wareneingang 19%', 'Y', 'E', 'EUR', 3400, 'N', 'V1', 'Y'), ('8400', 'Erlöse 19%', 'Y', 'I', 'EUR', 8400, 'N', 'A1', 'Y'),
 ('8300', 'Erlöse 7%', 'Y', 'I', 'EUR', 8300, 'N', 'A2', 'Y'), ('8200', 'Erlöse Automatik', 'Y', 'I', 'EUR', 8200, 'Y', 'A1', 'Y'),
 ('4900', 'Sonstige Aufwendungen', 'Y', 'E', 'EUR', NULL, 'N', NULL, 'Y');
INSERT INTO OCRD (CardCode, CardName, CardFName, CardType, LicTradNum, Street, ZipCode, City, Country, Phone1, DatevAcct, DatevFirst) VALUES
 ('C001', 'Kunde A GmbH', 'Customer A', 'C', 'DE123456789', 'Hauptstr. 5', '10115', 'Berlin', 'DE', '030 111', 10000, 'Y'),
 ('C002', 'Kunde ohne DATEV', NULL, 'C', NULL, NULL, NULL, 'Bonn', 'DE', NULL, NULL, 'Y'),
 ('S001', 'Lieferant B AG', NULL, 'S', 'DE987654321', 'Ring 2', '80331', 'München', 'DE', NULL, 70000, 'Y');
INSERT INTO OVTG (Code, Name, Category, Rate, EffecDate, Account, AcqstnRvrs, DatevCode, U_SachverhaltLL) VALUES
 ('A1', 'USt 19%', 'O', 19, '20070101', '1776', 'N', 3, NULL), ('A2', 'USt 7%', 'O', 7, '20070101', '1771', 'N', 2, NULL),
 ('V1', 'VSt 19%', 'I', 19, '20070101', '1576', 'N', 9, NULL);
INSERT INTO VTG1 (Code, EffecDate, Rate) VALUES ('A1', '20070101', 19), ('A2', '20070101', 7), ('V1', '20070101', 19);
INSERT INTO OPRJ (PrjCode, PrjName, Active) VALUES ('P1', 'Projekt Eins', 'Y');
INSERT INTO OOCR (OcrCode, OcrName, DimCode, Active, OcrTotal, Direct) VALUES ('KST1', 'Vertrieb', 1, 'Y', 100, 'Y');
INSERT INTO OCR1 (OcrCode, PrcCode, PrcAmount) VALUES ('KST1', 'V100', 100);
INSERT INTO OJDT (TransId, TransType, CreatedBy, Ref1, RefDate, TaxDate, DueDate, LocTotal, AutoVAT, CreateDate) VALUES
 (1, '13', 1, 'RE1001', '20240115', '20240115', '20240214', 119, 'N', '20240115'),
 (2, '18', 1, 'ER2001', '20240120', '20240120', '20240219', 119, 'N', '20240120'),
 (3, '13', 2, 'RE1002', '20240205', '20240205', '20240306', 172.5, 'N', '20240205'),
 (4, '24', 1, 'ZE1', '20240210', '20240210', '20240210', 119, 'N', '20240210'),
 (5, '30', 5, 'MJ1', '20240212', '20240212', '20240212', 50, 'N', '20240212'),
 (6, '30', 6, 'MJ2', '20240220', '20240220', '20240220', 10, 'N', '20240220'),
 (7, '30', 7, 'MJ3', '20240305', '20240305', '20240305', 20, 'N', '20240305');
INSERT INTO JDT1 (TransId, Line_ID, Account, ShortName, ContraAct, Debit, Credit, DebCred, DueDate, RefDate, TaxDate, LineMemo, Ref1, VatGroup, VatLine, BaseSum, DocArr, DocLine, ProfitCode) VALUES
 (1, 0, '1400', 'C001', '8400', 119, 0, 'D', '20240214', '20240115', '20240115', 'Rechnung 1001', 'RE1001', NULL, 'N', 0, NULL, NULL, NULL),
 (1, 1, '8400', '8400', 'C001', 0, 100, 'C', '20240214', '20240115', '20240115', 'Rechnung 1001', 'RE1001', 'A1', 'N', 0, 1, 0, 'KST1'),
 (1, 2, '1776', '1776', 'C001', 0, 19, 'C', '20240214', '20240115', '20240115', 'Rechnung 1001', 'RE1001', 'A1', 'Y', 100, NULL, NULL, NULL),
 (2, 0, '1600', 'S001', '3400', 0, 119, 'C', '20240219', '20240120', '20240120', 'Eingangsrechnung 2001', 'ER2001', NULL, 'N', 0, NULL, NULL, NULL),
 (2, 1, '3400', '3400', 'S001', 100, 0, 'D', '20240219', '20240120', '20240120', 'Eingangsrechnung 2001', 'ER2001', 'V1', 'N', 0, 1, 0, NULL),
 (2, 2, '1576', '1576', 'S001', 19, 0, 'D', '20240219', '20240120', '20240120', 'Eingangsrechnung 2001', 'ER2001', 'V1', 'Y', 100, NULL, NULL, NULL),
 (3, 0, '1400', 'C001', '8400', 172.5, 0, 'D', '20240306', '20240205', '20240205', 'Rechnung 1002', 'RE1002', NULL, 'N', 0, NULL, NULL, NULL),
 (3, 1, '8400', '8400', 'C001', 0, 100, 'C', '20240306', '20240205', '20240205', 'Rechnung 1002', 'RE1002', 'A1', 'N', 0, 1, 0, NULL),
 (3, 2, '8300', '8300', 'C001', 0, 50, 'C', '20240306', '20240205', '20240205', 'Rechnung 1002', 'RE1002', 'A2', 'N', 0, 1, 1, NULL),
 (3, 3, '1776', '1776', 'C001', 0, 19, 'C', '20240306', '20240205', '20240205', 'Rechnung 1002', 'RE1002', 'A1', 'Y', 100, NULL, NULL, NULL),
 (3, 4, '1771', '1771', 'C001', 0, 3.5, 'C', '20240306', '20240205', '20240205', 'Rechnung 1002', 'RE1002', 'A2', 'Y', 50, NULL, NULL, NULL),
 (4, 0, '1200', '1200', 'C001', 119, 0, 'D', '20240210', '20240210', '20240210', 'Zahlung', 'ZE1', NULL, 'N', 0, NULL, NULL, NULL),
 (4, 1, '1400', 'C001', '1200', 0, 119, 'C', '20240210', '20240210', '20240210', 'Zahlung', 'ZE1', NULL, 'N', 0, NULL, NULL, NULL),
 (5, 0, '1200', '1200', '8200', 50, 0, 'D', '20240212', '20240212', '20240212', 'Barverkauf', 'MJ1', NULL, 'N', 0, NULL, NULL, NULL),
 (5, 1, '8200', '8200', '1200', 0, 50, 'C', '20240212', '20240212', '20240212', 'Barverkauf', 'MJ1', NULL, 'N', 0, NULL, NULL, NULL),
 (6, 0, '4900', '4900', '1200', 10, 0, 'D', '20240220', '20240220', '20240220', 'Gebühr', 'MJ2', NULL, 'N', 0, NULL, NULL, NULL),
 (6, 1, '1200', '1200', '4900', 0, 10, 'C', '20240220', '20240220', '20240220', 'Gebühr', 'MJ2', NULL, 'N', 0, NULL, NULL, NULL),
 (7, 0, '1200', '1200', '8400', 20, 0, 'D', '20240305', '20240305', '20240305', 'März', 'MJ3', NULL, 'N', 0, NULL, NULL, NULL),
 (7, 1, '8400', '8400', '1200', 0, 20, 'C', '20240305', '20240305', '20240305', 'März', 'MJ3', NULL, 'N', 0, NULL, NULL, NULL);
INSERT INTO OTAX (AbsEntry, SrcObjType, SrcObjAbs, TransId, DocDate, Cancelled) VALUES (1, '13', 1, 1, '20240115', 'N'), (2, '18', 1, 2, '20240120', 'N'), (3, '13', 2, 3, '20240205', 'N');
INSERT INTO TAX1 (AbsEntry, LineSeq, SrcLineNum, SrcArrType, TaxCode, TaxRate, BaseSum, VatSum, TaxAcct, TransAcct, CrditDebit, AcqstnRvrs) VALUES
 (1, 0, 0, 1, 'A1', 19, 100, 19, '1776', '8400', 'C', 'N'), (2, 0, 0, 1, 'V1', 19, 100, 19, '1576', '3400', 'D', 'N'),
 (3, 0, 0, 1, 'A1', 19, 100, 19, '1776', '8400', 'C', 'N'), (3, 1, 1, 1, 'A2', 7, 50, 3.5, '1771', '8300', 'C', 'N');
INSERT INTO ORCT (DocEntry, DocNum, DocDate, CardCode, DocTotal, TransId, Canceled) VALUES (1, 1, '20240210', 'C001', 119, 4, 'N');
INSERT INTO RCT2 (DocNum, InvoiceId, DocEntry, InvType, SumApplied) VALUES (1, 0, 1, '13', 119)";

        /// <summary>
        /// The error handler is attached before any property is set, so every setter's validation
        /// message reaches the list; the first Settings test expects it to stay empty.
        /// </summary>
        private static Configuration.B1Values Settings(List<string> errors)
        {
            var oValues = new Configuration.B1Values();
            oValues.ErrorOccurred += (f, m) => errors.Add(f + ": " + m);
            oValues.Beraternummer = "1001";
            oValues.Mandantennummer = "1";
            // The account length must be set before DatevIterim: the settings test shows
            // DatevIterim set first is rejected, and "1590" passes only because its four digits
            // match this length.
            oValues.Sachkontennummernlaenge = "4";
            oValues.DatevIterim = "1590";
            oValues.WKZ = "EUR";
            oValues.Bezeichnung = "Jan-Feb";
            oValues.DatumVon = new DateTime(2024, 1, 1);
            // The range ends with February, so journal entry 7, booked in March, never reaches the
            // batch.
            oValues.DatumBis = new DateTime(2024, 2, 29);
            oValues.Wirtschaftsjahrbeginn = new DateTime(2024, 1, 1);
            oValues.ExportDatumstyp = ExportDateType.Belegdatum;
            // A New run needs none of the plug-in's run tables; the last test shows a Delta run
            // failing without them.
            oValues.ExportConfiguration = new Configuration.RunConfiguration(TypeOfExport.New, "1");
            return oValues;
        }

        /// <summary>
        /// Reads the whole file at once; each element is one header, column or data line.
        /// </summary>
        private static string[] Lines(string sFile) { return File.ReadAllLines(sFile, Cp1252); }

        /// <summary>The fields of a line; a ';' inside quotes stays in its field.</summary>
        private static string[] Fields(string sLine) { return System.Text.RegularExpressions.Regex.Split(sLine, ";(?=(?:[^\"]*\"[^\"]*\")*[^\"]*$)"); }

        /// <summary>
        /// One run writes three files (partners, account labels, booking batch), checks their
        /// content field by field, then flags what was exported.
        /// </summary>
        [Fact]
        public void Export_WritesPartnersAccountLabelsAndBookingBatch()
        {
            var oCompany = NewCompany();
            var errors = new List<string>();
            // Partners, labels and the booking batch are switched on together, so three parts
            // report their end of work.
            var oTypes = new Configuration.ExportTypes { Debitoren = true, Kreditoren = true, Kontobeschriftungen = true, Stapeldetails = new Configuration.ExportTypes.Buchungsstapel(true) };
            var oExport = new Export(ref oCompany, Settings(errors), oTypes);
            var counters = new Dictionary<ExportType, int>();
            var info = new List<ProcessInformation>();
            var files = new List<string>();
            // One signal per SendEndOfWork; if any of the three parts never reports, the wait
            // below times out after 30 seconds.
            var done = new CountdownEvent(3);
            oExport.ErrorOccurred += (t, m) => errors.Add(t + ": " + m);
            oExport.SendCounters += (t, n) => counters[t] = n;
            // The task-state and end-of-work handlers lock their lists because the parts report
            // while the test thread is waiting.
            oExport.SendTaskState += (t, s, n, p) => { lock (info) info.AddRange(p); };
            oExport.SendEndOfWork += (t, f, ok, left) => { lock (files) files.AddRange(f); done.Signal(); };

            // Called before DoExport; the last test calls DoExport first and gets
            // GetCounterNotExecuted.
            oExport.GetCounters();
            // Two of three partners: C002, the only one without DatevAcct, is neither counted nor
            // written and keeps DatevFirst 'Y' below.
            Assert.Equal(2, counters[ExportType.Debitor_Kreditor]);
            // Eight labels: of the eleven accounts, 1400, 1600 and 4900 have no DatevAcct.
            Assert.Equal(8, counters[ExportType.Kontenbeschriftung]);
            // The counter counts journal entries in range, 1 to 6, including entry 6, which is
            // later rejected. The file gets seven lines because entries 3 and 5 each become two.
            Assert.Equal(6, counters[ExportType.Buchungsstapel]);
            // Returns the target folder at once; the files exist only once all three end-of-work
            // events have fired.
            string sDir = oExport.DoExport();
            Assert.True(done.Wait(30000), "the export did not end");
            Assert.Empty(errors);
            Assert.StartsWith(Path.Combine(oCompany.AttachMentPath, "Datev_Export"), sDir);
            Assert.Equal(3, files.Count);

            // Partners: header, column line, customer then supplier
            string[] gp = Lines(files.Single(f => Path.GetFileName(f).StartsWith("EXTF_GP_Stamm_")));
            // Every file starts with the EXTF marker followed by its own numbers and name (16/4
            // here, 20/2 for labels, 21/7 for the batch).
            Assert.StartsWith("\"EXTF\";510;16;\"Debitoren/Kreditoren\";4;", gp[0]);
            // Traced from Settings: 1001 is Beraternummer, 1 is Mandantennummer, 20240101 is
            // Wirtschaftsjahrbeginn as yyyyMMdd and 4 is Sachkontennummernlaenge.
            Assert.Contains(";\"DA\";;;1001;1;20240101;4;", gp[0]);
            Assert.StartsWith("Konto;Name (Adressattyp Unternehmen);", gp[1]);
            // Four lines: header, column names and the two partners with a DATEV account, customer
            // first.
            Assert.Equal(4, gp.Length);
            // A plain split on ';' is enough here because no partner value contains a semicolon.
            string[] c001 = gp[2].Split(';');
            Assert.Equal(47, c001.Length);
            Assert.Equal(new[] { "10000", "\"Kunde A GmbH\"", "\"\"" }, c001.Take(3));
            // The VAT id "DE123456789" is split into its two-letter country prefix and the
            // remaining digits.
            Assert.Equal(new[] { "\"2\"", "\"C001\"", "\"DE\"", "\"123456789\"" }, c001.Skip(6).Take(4));
            Assert.Equal(new[] { "\"Hauptstr. 5\"", "\"\"", "\"10115\"", "\"Berlin\"", "\"DE\"" }, c001.Skip(15).Take(5));
            Assert.StartsWith("70000;\"Lieferant B AG\";", gp[3]);
            // Checks that the umlaut survives the Windows-1252 round trip.
            Assert.Contains("\"München\"", gp[3]);

            // Account labels: every G/L account with a four-digit DATEV number
            string[] kb = Lines(files.Single(f => Path.GetFileName(f).StartsWith("EXTF_SKBeschrift_")));
            Assert.StartsWith("\"EXTF\";510;20;\"Kontenbeschriftungen\";2;", kb[0]);
            Assert.Equal("Konto;Kontenbeschriftung;Sprach-ID", kb[1]);
            // Sorted by account number, not by insert order: 1771 comes before 1776 although
            // CompanyData inserts 1776 first. The automatic account 8200 is labelled like any
            // other.
            Assert.Equal(new[] { "1200;\"Bank\";\"de-DE\"", "1576;\"Vorsteuer 19%\";\"de-DE\"", "1771;\"Umsatzsteuer 7%\";\"de-DE\"", "1776;\"Umsatzsteuer 19%\";\"de-DE\"",
                "3400;\"Wareneingang 19%\";\"de-DE\"", "8200;\"Erlöse Automatik\";\"de-DE\"", "8300;\"Erlöse 7%\";\"de-DE\"", "8400;\"Erlöse 19%\";\"de-DE\"" }, kb.Skip(2));

            // Booking batch: one DATEV line per balanced booking, the tax key from the tax code
            string[] bs = Lines(files.Single(f => Path.GetFileName(f).StartsWith("EXTF_Buchungsstapel_")));
            Assert.StartsWith("\"EXTF\";510;21;\"Buchungsstapel\";7;", bs[0]);
            // After adviser, client, fiscal-year start and account length come DatumVon and
            // DatumBis as yyyyMMdd and Bezeichnung "Jan-Feb"; WKZ appears further on.
            Assert.EndsWith(";\"DA\";;;1001;1;20240101;4;20240101;20240229;Jan-Feb;;1;0;0;EUR;;;;;;;;;", bs[0]);
            Assert.StartsWith("Umsatz (ohne Soll/Haben-Kz);Soll/Haben-Kennzeichen;WKZ Umsatz;", bs[1]);
            // Fields rather than Split is needed because a quoted value may hold ';', such as
            // "RE1001;" in the payment line.
            var rows = bs.Skip(2).Select(Fields).ToList();
            Assert.All(rows, r => Assert.Equal(116, r.Length));
            // Picks amount, debit/credit flag, account, contra account, tax key, day and month as
            // DDMM, and Belegfeld 1. The tax key is the tax code's DatevCode: A1 gives 3, V1 gives
            // 9, A2 gives 2.
            Func<string[], string> key = r => string.Join("|", r[0], r[1], r[6], r[7], r[8], r[9], r[10]);
            // Tax lines fold into their revenue line as gross amounts: entry 3 becomes 100+19=119
            // on 8400 and 50+3.5=53,5 on 8300, together its total of 172.5. Entry 6 is absent
            // because 4900 has no DATEV number.
            Assert.Equal(new[]
            {
                "119|\"S\"|10000|8400|3|1501|\"RE1001\"",      // sales invoice
                "119|\"H\"|70000|3400|9|2001|\"ER2001\"",      // purchase invoice
                "119|\"S\"|10000|8400|3|0502|\"RE1002\"",      // sales invoice on two revenue accounts: one line each
                "53,5|\"S\"|10000|8300|2|0502|\"RE1002\"",
                "119|\"S\"|1200|10000||1002|\"RE1001\"",       // payment: the settled invoice's number
                "50|\"S\"|1200|1590||1202|\"MJ1\"",            // automatic account without VAT line: both sides to the interim account
                "50|\"H\"|8200|1590|40|1202|\"MJ1\"",
            }, rows.Select(key));
            // Field 11 holds the line's due date as ddMMyy.
            Assert.Equal("\"140224\"", rows[0][11]);
            // Field 13 joins the TransId and the line memo with " - ".
            Assert.Equal("\"1 - Rechnung 1001\"", rows[0][13]);
            // The cost centre comes from the revenue line's ProfitCode.
            Assert.Equal("\"KST1\"", rows[0][36]);
            Assert.Equal("\"DE123456789\"", rows[0][39]);
            // The payment line names the invoices it settled: RCT2 links it to invoice 1, whose
            // journal entry carries Ref1 RE1001, and each number is followed by ';'.
            Assert.Equal(new[] { "\"Belegnummern\"", "\"RE1001;\"" }, rows[4].Skip(20).Take(2));

            // The entry with an account without DATEV number is reported and left out; the interim one warned
            Assert.Contains(info, p => p.Id == "6" && p.Level == InformationLevel.Error && p.Msg.StartsWith("DATEV Konto"));
            Assert.Contains(info, p => p.Id == "5" && p.Level == InformationLevel.Warning && p.Msg == "Interim - Ref1: MJ1");
            Assert.Contains(info, p => p.Id == "C001" && p.Msg == "ok");

            // Finish: exported partners and accounts are flagged
            Assert.True(oExport.SetExportFlag());
            Assert.Equal("N", Scalar(oCompany, "SELECT DatevFirst FROM OCRD WHERE CardCode = 'S001'"));
            Assert.Equal("Y", Scalar(oCompany, "SELECT DatevFirst FROM OCRD WHERE CardCode = 'C002'"));
            Assert.Equal("8", Scalar(oCompany, "SELECT COUNT(*) FROM OACT WHERE DatevFirst = 'N'"));
        }

        /// <summary>
        /// Writes the GoBD query files for February into an existing folder and checks several of
        /// them plus the index.
        /// </summary>
        [Fact]
        public void GoBDExport_WritesSevenFilesIndexAndDtd()
        {
            var oCompany = NewCompany();
            string sTarget = Path.Combine(oCompany.AttachMentPath, "GoBD");
            // The target folder is created here before DoExport is given it.
            Directory.CreateDirectory(sTarget);
            // The program runs in its own folder, where the index template and the DTD lie.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            // Uses the posting date, and the range covers February only.
            var oExport = new Export_GoBD(ref oCompany, ExportDateType.Buchungsdatum, new DateTime(2024, 2, 1), new DateTime(2024, 2, 29));
            var errors = new List<string>();
            GoBD_ReturnObject result = null;
            var done = new ManualResetEventSlim();
            oExport.ErrorOccurred += (t, m) => errors.Add(t + ": " + m);
            oExport.SendEndOfWork += r => { result = r; done.Set(); };

            oExport.DoExport(sTarget);
            Assert.True(done.Wait(30000), "the GoBD export did not end");
            Assert.Empty(errors);
            Assert.Empty(result.FilesNotCreated);
            // Nine files: seven query files plus the index and its DTD; the next line proves
            // nothing else lands in the folder.
            Assert.Equal(9, result.FilesCreated.Count);
            Assert.Equal(result.FilesCreated.OrderBy(f => f), Directory.GetFiles(sTarget).Select(Path.GetFileName).OrderBy(f => f));

            string[] journal = File.ReadAllLines(Path.Combine(sTarget, "04_GoBD_Abfrage_Journalbuchungen.txt"));
            // Each journal line has 22 tab-separated columns, counting the empty ones.
            Assert.Equal(22, journal[0].Split('\t').Length);
            // Unlike the DATEV batch, entry 6 is included: entries 3, 4, 5 and 6 give 5+2+2+2
            // lines.
            Assert.Equal(12, journal.Length);  // header and the 11 lines of the four February entries
            // Running number first, then TransId and line; dates are written dd.MM.yyyy and
            // amounts with a decimal comma and two places, 172.5 becoming "172,50".
            Assert.Equal("1\t3\t0\t0\tC001\t1400\t13\t\t05.02.2024\t05.02.2024\t05.02.2024\tRechnung 1002\t172,50\t0,00\t\t0,00\t8400\t\t\t0\t\t", journal[1]);
            // Only the supplier is listed; customers never appear in this file.
            Assert.Equal(new[] { "#\tGP-Code\tGP-Name\tFremdspr. Name\tStraße\tLänderkennzeichen\tPostleitzahl\tOrt\tUID Nr.", "1\tS001\tLieferant B AG\t\tRing 2\tDE\t80331\tMünchen\tDE987654321" },
                File.ReadAllLines(Path.Combine(sTarget, "02_GoBD_Abfrage_Lieferantendaten.txt")));
            Assert.Equal("1\tA1\tUSt 19%\t01.01.2007\t19,00\t\tN\t1776\t\t", File.ReadAllLines(Path.Combine(sTarget, "05_GoBD_Abfrage_Steuergruppendetails.txt"))[1]);
            Assert.Equal("1\tKST1\tVertrieb\tV100\t100,00\t100,00\tY", File.ReadAllLines(Path.Combine(sTarget, "06_GoBD_Abfrage_Kostenstellendetails.txt"))[1]);

            // With no resolver, loading does not resolve the DTD referenced by the index.
            var index = new System.Xml.XmlDocument { XmlResolver = null };
            index.Load(Path.Combine(sTarget, "index.xml"));
            Assert.Equal("Demo GmbH", index.SelectSingleNode("/DataSet/DataSupplier/Name").InnerText);
            Assert.Equal("Berlin", index.SelectSingleNode("/DataSet/DataSupplier/Location").InnerText);
            // One Table element per query file, seven in all.
            Assert.Equal(7, index.SelectNodes("/DataSet/Media/Table").Count);
        }

        /// <summary>
        /// Reads stored bookings and setup values from the company's own tables and writes them as
        /// one booking batch.
        /// </summary>
        [Fact]
        public void OldDataExport_TurnsStoredBookingsIntoBookingBatch()
        {
            var oCompany = NewCompany(false);
            // The setup rows supply adviser 2002, company 7, account length 4 and EUR for the
            // header; the two bookings cover a negative amount with an empty due date and tax key.
            Run(oCompany, @"CREATE TABLE ""@BD_SETUP"" (Code NVARCHAR(50), Name NVARCHAR(100), U_Name NVARCHAR(50), U_Val NVARCHAR(50));
INSERT INTO ""@BD_SETUP"" VALUES ('1', '1', 'Beraternummer', '2002'), ('2', '2', 'Firmennummer', '7'), ('3', '3', 'Sachkontenlaenge', '4'), ('4', '4', 'Waehrung', 'EUR');
CREATE TABLE ""@BD_BUCHUNGEN"" (Code NVARCHAR(50), Name NVARCHAR(100), U_Betrag NUMERIC(19,6), U_Faellig NVARCHAR(10), U_BUSchl NVARCHAR(4), U_Konto INT, U_GegKonto INT, U_Beleg NVARCHAR(20), U_Datum DATETIME, U_Text NVARCHAR(60), U_KOST1 NVARCHAR(8));
INSERT INTO ""@BD_BUCHUNGEN"" VALUES ('1', '1', 238, '15.04.2023', '3', 10000, 8400, 'R-17', '20230316', 'Rechnung 17', 'KST1'), ('2', '2', -45.5, '', '', 1200, 4900, 'K-3', '20230102', 'Kasse', '');
INSERT INTO OACP (PeriodCat, FinancYear, Year) VALUES ('2022', '20220101', 2022), ('2023', '20230101', 2023)");
            var oExport = new Export_OldData(ref oCompany);
            var errors = new List<string>();
            ReturnObject result = null;
            List<string> files = null;
            var done = new ManualResetEventSlim();
            oExport.ErrorOccurred += (t, m) => errors.Add(t + ": " + m);
            oExport.SendEndOfWork += (r, f) => { result = r; files = f; done.Set(); };

            // GetCounters returns the number of stored bookings.
            Assert.Equal(2, oExport.GetCounters());
            string sDir = oExport.DoExport();
            Assert.True(done.Wait(30000), "the old-data export did not end");
            Assert.Empty(errors);
            Assert.Equal(2, result.ExportedLines);
            Assert.Equal(Path.GetDirectoryName(files.Single()), sDir);
            string[] bs = Lines(files.Single());
            Assert.StartsWith("\"EXTF\";510;21;\"Buchungsstapel\";7;", bs[0]);
            // DatumVon/DatumBis become the earliest and latest booking dates, the fiscal-year
            // start comes from the 2023 period in OACP, and the description stays empty.
            Assert.EndsWith(";\"DA\";;;2002;7;20230101;4;20230102;20230316;;;1;0;0;EUR;;;;;;;;;", bs[0]);
            // Four lines: header, column names and one line per booking.
            Assert.Equal(4, bs.Length);
            var first = bs[2].Split(';');
            // Lines follow booking date, not insert order, so K-3 comes first. Its -45.5 is
            // written as 45,5 with "H", and the empty due date and tax key stay empty.
            Assert.Equal(new[] { "45,5", "\"H\"", "1200", "4900", "", "0201", "\"K-3\"", "\"\"", "", "\"Kasse\"" }, new[] { 0, 1, 6, 7, 8, 9, 10, 11, 12, 13 }.Select(i => first[i]));
            var second = bs[3].Split(';');
            // The stored due date "15.04.2023" becomes ddMMyy "150423", the tax key 3 passes
            // through and U_KOST1 lands in field 36.
            Assert.Equal(new[] { "238", "\"S\"", "10000", "8400", "3", "1603", "\"R-17\"", "\"150423\"", "\"KST1\"" }, new[] { 0, 1, 6, 7, 8, 9, 10, 11, 36 }.Select(i => second[i]));
        }

        /// <summary>
        /// Each setter checks its value and reports through ErrorOccurred, then either clears the
        /// field or keeps the old value.
        /// </summary>
        [Fact]
        public void Settings_RejectWrongInputAndKeepOrClearTheValue()
        {
            var errors = new List<string>();
            var oValues = Settings(errors);
            Assert.Empty(errors);
            oValues.Beraternummer = "10A1";
            oValues.Mandantennummer = "123456";
            oValues.DatevIterim = "15900";
            oValues.Buchungstyp = "3";
            // Messages arrive in the order the setters ran; DatevIterim "15900" is rejected for
            // not matching the account length of 4.
            Assert.Equal(new[] { "Beraternummer: Darf nur Ziffern enthalten.", "Mandantennummer: Falsche Länge. Erwartet max. = 5", "DATEV-Iterim: Falsche Länge. Erwartet 4", "Buchungstyp: Falscher Wert. Erwartet 1 oder 2" }, errors);
            // Beraternummer is cleared on error, while DatevIterim and Buchungstyp keep their
            // previous values.
            Assert.Equal("", oValues.Beraternummer);
            Assert.Equal("1590", oValues.DatevIterim);
            Assert.Equal("1", oValues.Buchungstyp);
            oValues.Bezeichnung = "Buchungen Januar bis Februar 2024";
            // The description is cut to its first 30 characters.
            Assert.Equal("Buchungen Januar bis Februar 2", oValues.Bezeichnung);
            errors.Clear();
            var oFresh = new Configuration.B1Values();
            oFresh.ErrorOccurred += (f, m) => errors.Add(f + ": " + m);
            oFresh.DatevIterim = "1590";
            oFresh.Sachkontennummernlaenge = "12";
            // A fresh instance has no account length yet, so DatevIterim is rejected; the length
            // must lie between 4 and 9.
            Assert.Equal(new[] { "DATEV-Iterim: Erst Sachkontennummernlänge setzten!", "Sachkontennummernlaenge: Falsche Länge. Erwartet zwischen 4 und 9" }, errors);
        }

        /// <summary>
        /// Runs the engine on an empty company to check the errors it raises instead of exporting.
        /// </summary>
        [Fact]
        public void Export_ReportsMissingTypesMissingCountersAndJournalErrors()
        {
            var oCompany = NewCompany(false);
            var errors = new List<ErrorType>();
            var oNothing = new Export(ref oCompany, Settings(new List<string>()), new Configuration.ExportTypes());
            oNothing.ErrorOccurred += (t, m) => errors.Add(t);
            // With no export type chosen, DoExport returns an empty path instead of a folder.
            Assert.Equal("", oNothing.DoExport());
            oNothing.GetCounters();
            Assert.Equal(new List<ErrorType> { ErrorType.GetCounterNotExecuted, ErrorType.NothingToDo }, errors);

            // A delta run needs the plug-in's run tables; without them the journal part reports its failures.
            var messages = new List<string>();
            var oSettings = Settings(new List<string>());
            oSettings.ExportConfiguration = new Configuration.RunConfiguration(TypeOfExport.Delta, "2");
            // Delta run "2" with only the booking batch enabled.
            var oJournal = new Export(ref oCompany, oSettings, new Configuration.ExportTypes { Stapeldetails = new Configuration.ExportTypes.Buchungsstapel(true) });
            oJournal.ErrorOccurred += (t, m) => messages.Add(t + ": " + m);
            oJournal.GetCounters();
            // The journal part reports two ProgramFail errors: loading from @SAPDATEVLINES, then
            // counting the journal records.
            Assert.Contains(messages, m => m.StartsWith("ProgramFail: GetData - LoadSQLData") && m.Contains("@SAPDATEVLINES"));
            Assert.Contains(messages, m => m.StartsWith("ProgramFail: Export_DataJournal - GetRecordsAndCount"));
        }
    }
}
