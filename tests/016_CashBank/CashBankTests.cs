/*
 * Each test runs the add-on as a separate mono process on a fresh temporary company file. It feeds
 * the process text commands on standard input and asserts on the printed output and exit code.
 * Stored rows are checked directly through the test's own SAPbobsCOM connection. Prepare seeds
 * OBNK lines and does the first start, which creates the user fields, so a later Open or Run is
 * the start that shows the form. Run stores the exit code in a field, so a test must check it
 * before the next Run.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace CashBank.Tests
{
    /// <summary>The add-on runs as its own program (CashBank.exe on the client stand-in), on a new company file of each test.</summary>
    public class CashBankTests
    {
        private const string Account = "1000'A";
        /// <summary>
        /// A new GUID per test instance gives each test its own file, since xUnit creates a new
        /// class instance for every test.
        /// </summary>
        private readonly string m_File = Path.Combine(Path.GetTempPath(), "cb_" + Guid.NewGuid().ToString("N") + ".db");
        private SAPbobsCOM.Company m_Company;
        /// <summary>
        /// Set by each Run, so it holds the exit code of the most recent process only.
        /// </summary>
        private int m_ExitCode;

        /// <summary>Starts CashBank.exe on the company file with the commands on its standard input; returns its output once it has ended.</summary>
        private string Run(string sArguments, params string[] commands)
        {
            // The exe path is quoted so that a base directory with spaces reaches mono as one
            // argument.
            var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CashBank.exe") + "\" " + sArguments)
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true
            };
            psi.EnvironmentVariables["B1_COMPANY_DB"] = m_File;
            using (Process p = Process.Start(psi))
            {
                // Commands are joined by newlines with a trailing newline. Closing input tells the
                // process no more commands follow, so it can end instead of waiting for more.
                p.StandardInput.Write(string.Join("\n", commands) + "\n");
                p.StandardInput.Close();
                // Output is read to its end before waiting, since waiting first could block if the
                // process fills the output pipe.
                string sOut = p.StandardOutput.ReadToEnd();
                // A process still running after 60 seconds fails the test here.
                Assert.True(p.WaitForExit(60000));
                m_ExitCode = p.ExitCode;
                return sOut;
            }
        }

        private string Open(params string[] commands)
        {
            // Opens the statement form from its menu and sets the account field to Account before
            // the given commands, so every command works on that account's lines.
            return Run("0030002C0030", new[] { "menu BP_CBMenu", "set BP_CBFrm1 BP_EGlAcc " + Account }.Concat(commands).ToArray());
        }

        /// <summary>Runs SQL with its values as parameters on the company file; returns the rows as "a|b;".</summary>
        private string Sql(string sQuery, params object[] values)
        {
            // The connection is made once, on the first query, and reused for the rest of the
            // test.
            if (m_Company == null)
            {
                string sPrevious = Environment.GetEnvironmentVariable("B1_COMPANY_DB");
                // The variable points at m_File only around Connect and is restored in finally,
                // even when Connect fails.
                Environment.SetEnvironmentVariable("B1_COMPANY_DB", m_File);
                m_Company = new SAPbobsCOM.Company();
                try { Assert.Equal(0, m_Company.Connect()); }
                finally { Environment.SetEnvironmentVariable("B1_COMPANY_DB", sPrevious); }
            }
            var oRS = (SAPbobsCOM.Recordset)m_Company.GetBusinessObject(SAPbobsCOM.BoObjectTypes.BoRecordset);
            oRS.DoQuery(sQuery, values);
            var sb = new System.Text.StringBuilder();
            // Fields of a row are joined by "|" and the row ends with ";", so rows (1,0) and (3,0)
            // give "1|0|;3|0|;".
            for (; !oRS.EoF; oRS.MoveNext())
                for (int i = 0; i < oRS.Fields.Count; i++) sb.Append(oRS.Fields.Item(i).Value).Append(i + 1 < oRS.Fields.Count ? "|" : ";");
            return sb.ToString();
        }

        /// <summary>The account's lines 1..n in OBNK, and the add-on's first start, which adds its user fields and asks for a restart; returns that start's output.</summary>
        private string Prepare(int nLines)
        {
            // Line i gets date "2024010"+i, ref "R"+i and debit 10*i, so i=2 gives 20240102, R2
            // and 20. The date stays eight digits only for i up to 9.
            for (int i = 1; i <= nLines; i++)
                Sql("INSERT INTO OBNK (AcctCode, Sequence, DueDate, Ref, DebAmount, CredAmnt) VALUES (@p0, @p1, @p2, @p3, @p4, 0)", Account, i, "2024010" + i, "R" + i, 10 * i);
            // This start is expected to add the user fields and ask for a restart instead of
            // showing the form, as the third test asserts.
            return Run("0030002C0030", "menu BP_CBMenu", "forms");
        }

        [Fact]
        public void Start_BuildsMenu_RebuildsItOnLanguageChange_EndsOnCompanyChange()
        {
            string sOut = Run("0030002C0030", "menus", "lang English", "menus", "company");
            Assert.Contains("MENU:     BP_CBMenu  Kassen- und Bankauszug", sOut);
            Assert.Contains("MENU:     BP_CBMenu  Cash and Bank Statement", sOut);
            // Splitting on the menu ID yields one piece more than there are occurrences, so 2
            // means one listing per language.
            Assert.Equal(2, sOut.Split(new[] { "BP_CBMenu" }, StringSplitOptions.None).Length - 1);
            Assert.Equal(0, m_ExitCode);
        }

        [Fact]
        public void Start_WithoutConnectionString_Fails()
        {
            // Without the argument no menu is built, and the process must end with a nonzero code.
            Assert.DoesNotContain("BP_CBMenu", Run("", "menus"));
            Assert.NotEqual(0, m_ExitCode);
        }

        [Fact]
        public void StatementForm_AddsTheUserFieldsFirst_ThenShowsTheAccountsLines()
        {
            string sFirst = Prepare(3);
            Assert.Contains("Bitte starten Sie das Add-on neu.", sFirst);
            Assert.DoesNotContain("BP_CBFrm", sFirst);
            // Exactly these three user fields exist on OBNK, listed in alias order.
            Assert.Equal("BP_GLAcc;BP_VatGrp;BP_VatSum;", Sql("SELECT AliasID FROM CUFD WHERE TableID = @p0 ORDER BY AliasID", "OBNK"));

            string sOut = Open("show BP_CBFrm1");
            Assert.Contains("title=Kassen- und Bankauszug", sOut);
            Assert.Contains("BP_Matrix (matrix, 3 rows)", sOut);
            Assert.Contains("ROW: 2: 2 | 2 | 20240102 | R2 |  | 20 | 0 |  |  | 0", sOut);
        }

        [Fact]
        public void Lines_NewLineIsSaved_SelectedLineIsRemovedOnYes()
        {
            Prepare(3);
            string sOut = Open("menu 1292", "cell BP_CBFrm1 BP_Matrix BP_MIn 4 75.5", "cell BP_CBFrm1 BP_Matrix BP_MGLAcc 4 6000", "show BP_CBFrm1",
                "press BP_CBFrm1 1", "click BP_CBFrm1 BP_Matrix BP_MOut 2", "answer 1", "menu 1293", "show BP_CBFrm1");
            // Element 0 holds output before the first show, element 1 the first show and element 2
            // the second.
            string[] shown = sOut.Split(new[] { "FORM: BP_CBFrm1" }, StringSplitOptions.None);
            Assert.Contains("mode=fm_UPDATE_MODE", shown[1]);
            Assert.Contains("ROW: 4*: 4 |  |", shown[1]);
            Assert.Contains("-> 1 &Yes", sOut);
            Assert.Contains("BP_Matrix (matrix, 3 rows)", shown[2]);
            Assert.Contains("ROW: 2: 2 | 3 |", shown[2]);
            Assert.Equal("1|0|;3|0|;4|75.5|6000;", Sql("SELECT Sequence, CredAmnt, U_BP_GLAcc FROM OBNK WHERE AcctCode = @p0 ORDER BY Sequence", Account));
        }

        [Fact]
        public void Mistakes_NewLineIsAddedOnceAndNotRemoved_NotSavedWithoutAccount_NoKeepsTheLine()
        {
            Prepare(1);
            // The form opens without an account, so the save fails. The account is set only
            // afterwards, before the removal is asked again.
            string sOut = Run("0030002C0030", "menu BP_CBMenu", "menu 1292", "menu 1292", "click BP_CBFrm1 BP_Matrix BP_MOut 1", "menu 1293",
                "press BP_CBFrm1 1", "show BP_CBFrm1",
                "set BP_CBFrm1 BP_EGlAcc " + Account, "click BP_CBFrm1 BP_Matrix BP_MOut 1", "menu 1293", "show BP_CBFrm1");
            string[] shown = sOut.Split(new[] { "FORM: BP_CBFrm1" }, StringSplitOptions.None);
            Assert.Contains("no account", shown[0]);
            Assert.Contains("mode=fm_UPDATE_MODE", shown[1]);
            Assert.Contains("BP_Matrix (matrix, 1 rows)", shown[1]);
            Assert.Contains("ROW: 1*: 1 |  |", shown[1]);
            Assert.Single(sOut.Split('\n'), l => l.StartsWith("MESSAGE:"));
            // Answering 2, No, to the removal question keeps the line.
            Assert.Contains("-> 2 &No", shown[1]);
            Assert.Contains("ROW: 1*: 1 | 1 |", shown[2]);
            Assert.Equal("1;", Sql("SELECT Sequence FROM OBNK WHERE AcctCode = @p0", Account));
        }
    }
}
