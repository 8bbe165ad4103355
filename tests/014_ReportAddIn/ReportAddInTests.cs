/*
 * Runs the report add-in's commands inside the crw32 designer process and checks what lands in the
 * company database. Each test instance gets its own temp folder and database file, set as
 * B1_COMPANY_DB and TEMP here and in every designer process, and seeded with a second user, clerk,
 * with user id 2. Report writes a minimal XML report with a given title; Designer runs crw32 on it
 * with a list of commands, where dialog entries come before the command whose dialog they fill in,
 * and returns standard output followed by standard error for the tests to search. Sql opens a new
 * connection per call, so each query sees what the designer process wrote.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using cscB1CRAddIn;
using cscB1CRAddIn.CrystalReport;
using CrystalDecisions.CrystalReports.Engine;
using Xunit;

namespace Tests
{
    // J26-J30 of the report add-in (014), run inside the designer stand-in (crw32) as the designer joins them.
    public class ReportAddInTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "ra" + Guid.NewGuid().ToString("N"));
        readonly string db;
        /// <summary>
        /// Captured at field initialisation, before the constructor overwrites them; if a variable
        /// was unset, Dispose passes null, which removes it again.
        /// </summary>
        readonly string oldDb = Environment.GetEnvironmentVariable("B1_COMPANY_DB"), oldTemp = Environment.GetEnvironmentVariable("TEMP");

        public ReportAddInTests()
        {
            Directory.CreateDirectory(dir);
            db = Path.Combine(dir, "company.db");
            // Set before the seeding query, so that connection and every later one use this
            // instance's database file.
            Environment.SetEnvironmentVariable("B1_COMPANY_DB", db);
            Environment.SetEnvironmentVariable("TEMP", dir);
            // Clerk gets user id 2, the UserLink the permission test grants to later.
            Sql("INSERT INTO OUSR (USERID, USER_CODE, U_NAME, SUPERUSER, INTERNAL_K, GROUPS, Locked, Language) VALUES (2, 'clerk', 'Clerk', 'N', 2, 1, 'N', 9)");
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("B1_COMPANY_DB", oldDb);
            Environment.SetEnvironmentVariable("TEMP", oldTemp);
            // Recursive delete removes the database and every report and temp file the designer
            // wrote.
            Directory.Delete(dir, true);
        }

        static SAPbobsCOM.Company Connect()
        {
            var company = new SAPbobsCOM.Company();
            // Asserting the 0 return makes a failed connection stop the test at once.
            Assert.Equal(0, company.Connect());
            return company;
        }

        object Sql(params string[] statements)
        {
            SAPbobsCOM.Company company = Connect();
            SAPbobsCOM.Recordset rs = company.GetBusinessObject(SAPbobsCOM.BoObjectTypes.BoRecordset);
            foreach (string s in statements) rs.DoQuery(s);
            // Only the last statement's recordset is read: the first column of its first row, or
            // null when it has no rows.
            object value = rs.RecordCount > 0 ? rs.Fields.Item(0).Value : null;
            company.Disconnect();
            return value;
        }

        string Report(string title)
        {
            // A GUID name keeps several reports of one test apart in the shared folder.
            string file = Path.Combine(dir, "r" + Guid.NewGuid().ToString("N") + ".rpt");
            // The save-as test expects this layout stored with orientation 1 and paper size A4.
            File.WriteAllText(file, "<report title='" + title + "' orientation='Landscape' paperSize='9'><connection id='c0' server='s' database='d' user='u' /><table name='OINV' connection='c0' /></report>");
            return file;
        }

        // Starts the designer on the file with the client's environment and the add-in commands; returns its output.
        string Designer(string file, IDictionary<string, string> env, params string[] commands)
        {
            // CodeBase is a URI; LocalPath turns it into the file path mono needs.
            string crw32 = new Uri(typeof(crw32.AddInCommands).Assembly.CodeBase).LocalPath;
            // The report file comes first, then the commands, each quoted so spaces in dialog
            // values survive.
            var psi = new ProcessStartInfo("mono", string.Join(" ", new[] { crw32, file }.Concat(commands).Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, RedirectStandardInput = true
            };
            psi.EnvironmentVariables["B1_COMPANY_DB"] = db;
            psi.EnvironmentVariables["TEMP"] = dir;
            // Carries this test process's id to the designer.
            psi.EnvironmentVariables["SAP_B1_ProcessID"] = Process.GetCurrentProcess().Id.ToString();
            // Caller entries are applied last, so they can override the defaults above.
            foreach (var e in env) psi.EnvironmentVariables[e.Key] = e.Value;
            using (Process p = Process.Start(psi))
            {
                // Standard error is drained asynchronously so neither pipe can fill and stall the
                // designer.
                var errors = p.StandardError.ReadToEndAsync();
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                // Standard output comes first, then standard error, in one string.
                return output + errors.Result;
            }
        }

        static Dictionary<string, string> Client(string user, string reportCode)
        {
            return new Dictionary<string, string> { { "B1_USER", user }, { "SAP_B1_ReportCode", reportCode } };
        }

        static ReportDocument Load(byte[] content, string file)
        {
            // ReportDocument loads from a path, so the bytes are written out first.
            File.WriteAllBytes(file, content);
            ReportDocument doc = new ReportDocument();
            doc.Load(file);
            return doc;
        }

        [Fact]
        public void SaveAs_AddsLayoutWithFileAndGuid_SaveUpdatesIt()
        {
            string file = Report("Sales");

            // The two dialog entries answer the save-as dialog with a name and OK; the plain save
            // follows.
            string output = Designer(file, Client("manager", "RCRI0001"), "dialog txtName Sales copy", "dialog OK", "saveas", "save");

            Assert.Contains("crw32: saveas: returned True", output);
            Assert.Contains("crw32: save: returned False", output);
            // One query joins the fields with a pipe and appends COUNT(*), so the trailing 1 also
            // shows that exactly one layout row exists; its code comes from the report code and
            // its author from B1_USER.
            Assert.Equal("RCRI0001|Sales copy|RCRI|manager|1|A4|1", Sql("SELECT DocCode || '|' || DocName || '|' || TypeCode || '|' || Author || '|' || Orientation || '|' || PaperSize || '|' || COUNT(*) FROM RDOC"));
            // The stored template equals the file as saved on disk.
            Assert.Equal(File.ReadAllBytes(file), (byte[])Sql("SELECT Template FROM RDOC"));
            ReportDocument doc = new ReportDocument();
            doc.Load(file);
            Assert.Equal("Sales copy", doc.SummaryInfo.ReportTitle);
            // The subject holds a braced 36-character GUID written into the file by save-as.
            Assert.Matches(@"^\{[0-9a-f-]{36}\}$", doc.SummaryInfo.ReportSubject);
        }

        [Fact]
        public void Save_RefusesSystemLayoutAndUsersWithoutPermission()
        {
            Sql("INSERT INTO RDOC (DocCode, DocName, TypeCode, Category, Author, NumRepArs, Orientation, PaperSize) VALUES ('RCRI0001', 'System', 'RCRI', 1, 'system', 0, 0, 'A4')");
            string file = Report("Sales");

            // Saving over the system-authored RCRI0001 is refused, while save-as takes the next
            // free code, RCRI0002.
            string output = Designer(file, Client("manager", "RCRI0001"), "save", "dialog txtName Mine", "dialog OK", "saveas");
            Assert.Contains("crw32: save: PermissionException", output);
            Assert.Contains("crw32: saveas: returned True", output);
            Assert.Equal("RCRI0002|manager", Sql("SELECT DocCode || '|' || Author FROM RDOC WHERE DocName = 'Mine'"));

            // Clerk has no permission row yet, so both commands are refused.
            output = Designer(file, Client("clerk", "RCRI0002"), "save", "saveas");
            Assert.Contains("crw32: save: PermissionException", output);
            Assert.Contains("crw32: saveas: PermissionException", output);

            // With this row for user 2, the same save goes through.
            Sql("INSERT INTO USR3 (UserLink, PermId, Permission) VALUES (2, '894', 'F')");
            Assert.Contains("crw32: save: returned False", Designer(file, Client("clerk", "RCRI0002"), "save"));
        }

        [Fact]
        public void TranslatedInstance_SaveStoresLanguageVersion()
        {
            Sql("INSERT INTO RDOC (DocCode, DocName, TypeCode, Category, Author, NumRepArs, Orientation, PaperSize) VALUES ('RCRI0001', 'Sales', 'RCRI', 1, 'manager', 0, 0, 'A4')",
                "INSERT INTO RDC1 (DocCode, LangCode, DocName, CreateDate, CreateTime, UpdateDate, UpdateTime) VALUES ('RCRI0001', 9, 'Sales', '20200101', 100000, '20200101', 100000)");
            // The file name joins the layout code, a braced GUID and a _D suffix.
            string file = Path.Combine(dir, "RCRI0001{" + Guid.NewGuid() + "}_D.rpt");
            File.Copy(Report("Verkauf"), file);

            // No user or report code here; only the translator's report code and language are set.
            string output = Designer(file, new Dictionary<string, string> { { "SAPB1_TRANSLATOR_ReportCode", "RCRI0001" }, { "ReportLanguage", "German" } }, "save");

            Assert.Contains("crw32: save: returned True", output);
            // The saved file is stored in the RDC1 row for LangCode 9, not in RDOC.
            Assert.Equal(File.ReadAllBytes(file), (byte[])Sql("SELECT Template FROM RDC1 WHERE DocCode = 'RCRI0001' AND LangCode = 9"));
            // Saving moves the row's update date from the seeded value to today.
            Assert.Equal(DateTime.Today, (DateTime)Sql("SELECT UpdateDate FROM RDC1"));
        }

        [Fact]
        public void Preview_HandsFileToClient_OnlyWhileClientRuns()
        {
            string file = Report("Sales");
            string output = Designer(file, Client("manager", "RCRI0001"), "preview");
            // With no client process running, preview prints this message and hands nothing over.
            Assert.Contains("The report cannot be previewed in SAP Business One.", output);
            Assert.DoesNotContain("PREVIEW:", output);

            string client = Path.Combine(dir, "SAP Business One");
            // A copy of /bin/sleep under the client's executable name gives a process of that name
            // for 60 seconds.
            File.Copy("/bin/sleep", client);
            Process.Start("chmod", "+x \"" + client + "\"").WaitForExit();
            using (Process running = Process.Start(client, "60"))
            {
                try
                {
                    output = Designer(file, Client("manager", "RCRI0001"), "preview");
                }
                finally
                {
                    // Killed in finally, so it never outlives the test even if the designer fails.
                    running.Kill();
                }
            }
            Assert.Contains("PREVIEW: " + file, output);
            Assert.Contains("crw32: preview: done", output);
        }

        [Fact]
        public void Translate_GeneratesLanguageVersion_Logoff_ThenLogInAgain()
        {
            string file = Report("Sales");
            // This first save-as creates RCRI0001, which the translate dialog then selects.
            Designer(file, Client("manager", "RCRI0001"), "dialog txtName Sales", "dialog OK", "saveas");

            // One run answers the translate dialog with language and title pairs, confirms the
            // logoff prompt, then fills the login and save-as dialogs.
            string output = Designer(file, Client("manager", "RCRI0001"),
                "dialog cboReport RCRI0001", "dialog clbLanguages German", "dialog txtTitle Verkauf", "dialog clbLanguages English", "dialog txtTitle Sales report",
                "dialog Generate", "translate",
                "dialog OK", "logoff",
                "dialog txtUserName manager", "dialog OK", "dialog txtName Again", "dialog OK", "save");

            // German is stored under LangCode 9 and carries its own title.
            Assert.Equal("Verkauf", Load((byte[])Sql("SELECT Template FROM RDC1 WHERE DocCode = 'RCRI0001' AND LangCode = 9"), Path.Combine(dir, "de.rpt")).SummaryInfo.ReportTitle);
            Assert.Equal("Verkauf", Sql("SELECT Text FROM EXT2 WHERE LangCode = 9"));
            // English is stored under LangCode 3.
            Assert.Equal("Sales report", Load((byte[])Sql("SELECT Template FROM RDC1 WHERE DocCode = 'RCRI0001' AND LangCode = 3"), Path.Combine(dir, "en.rpt")).SummaryInfo.ReportTitle);
            Assert.Contains("Log off from SAP Business One?", output);
            Assert.Contains("crw32: save: returned True", output);
            // After logging in again, the new layout takes the next free code.
            Assert.Equal("RCRI0002", Sql("SELECT DocCode FROM RDOC WHERE DocName = 'Again'"));
        }

        [Fact]
        public void CompanyUtil_LayoutsLanguageVersionsAndTranslations()
        {
            ICompanyUtil util = CompanyUtilImpl.Instance;
            util.SetCompany(new SAPbobsCOM.Company());
            // A company that never connected makes GetReportList throw NotLoggedOnException.
            Assert.Throws<NotLoggedOnException>(() => util.GetReportList());

            Sql("INSERT INTO RDOC (DocCode, DocName, TypeCode, Category, Author, NumRepArs, Orientation, PaperSize) VALUES ('RCRI0001', 'Sales', 'RCRI', 1, 'manager', 0, 0, 'A4')");
            string file = Report("Sales");
            SAPbobsCOM.Company company = Connect();
            SAPbobsCOM.CompanyService cs = company.GetCompanyService();
            SAPbobsCOM.BlobParams key = cs.GetDataInterface(SAPbobsCOM.CompanyServiceDataInterfaces.csdiBlobParams);
            key.Table = "RDOC";
            key.Field = "Template";
            SAPbobsCOM.BlobTableKeySegment segment = key.BlobTableKeySegments.Add();
            segment.Name = "DocCode";
            segment.Value = "RCRI0001";
            // The template is stored through the blob API as Base64, keyed by DocCode.
            cs.SetBlob(key, new SAPbobsCOM.Blob { Content = Convert.ToBase64String(File.ReadAllBytes(file)) });
            util.SetCompany(company);

            Assert.Equal("RCRI0001 Sales", string.Join(",", util.GetReportList().Select(r => r.code + " " + r.name)));
            Assert.Contains("German", ((ILanguageUtil)util).GetLanguageList());
            // ExportReport returns a file path whose bytes match the stored template.
            Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(util.ExportReport("RCRI0001")));

            string time;
            Assert.Equal(LangReportStatus.NotGenerated, util.GetLangReportStatus("RCRI0001", "German", out time));
            util.UpdateLangReport("RCRI0001", "German", file, true, "Verkauf");
            Assert.Equal(LangReportStatus.Generated, util.GetLangReportStatus("RCRI0001", "German", out time));
            // The generation time string starts with today's short date.
            Assert.StartsWith(DateTime.Today.ToShortDateString(), time);
            Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(util.ExportLangReport("RCRI0001", "German")));
            // Removing the language version resets its status to NotGenerated.
            util.RemoveLangReport("RCRI0001", "German");
            Assert.Equal(LangReportStatus.NotGenerated, util.GetLangReportStatus("RCRI0001", "German", out time));

            ReportModel model = new ReportModel(file);
            model.GetNodeByFullPath("Report/Title").AddTranslation("German", "Verkauf", false);
            // The translation is written from one model; a new model from the same file reads it
            // back, and GetExtendedTranslation returns the languages it found.
            util.AddExtendedTranslation("RCRI0001", model, true);
            ReportModel read = new ReportModel(file);
            Assert.Equal(new[] { "German" }, util.GetExtendedTranslation("RCRI0001", read));
            Assert.Equal("Verkauf", read.GetNodeByFullPath("Report/Title").GetTranslation("German"));
            company.Disconnect();
        }

        [Fact]
        public void Commands_OnMissingReportFile_Throw()
        {
            using (B1CRAddIn addIn = new B1CRAddIn())
            {
                // Save checks the path before anything else and throws with this message.
                Exception e = Assert.Throws<RptFileNotExistException>(() => addIn.Save(Path.Combine(dir, "none.rpt")));
                Assert.Equal("The report file does not exist.", e.Message);
            }
        }
    }
}
