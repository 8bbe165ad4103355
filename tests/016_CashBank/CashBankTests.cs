using System;
using System.Diagnostics;
using System.IO;
using CashBank;
using Xunit;

namespace CashBank.Tests
{
    /// <summary>The add-on started once in this process, on the client stand-in, with its user fields in place (as after an earlier start).</summary>
    public class CashBankFixture
    {
        public readonly SAPbouiCOM.Application App;
        public readonly SAPbobsCOM.Company Company;

        public CashBankFixture()
        {
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("B1_COMPANY_DB")))
                Environment.SetEnvironmentVariable("B1_COMPANY_DB", Path.Combine(Path.GetTempPath(), "cb_" + Guid.NewGuid().ToString("N") + ".db"));
            new frmBP_CashBank_new();
            App = modCashAndBank.oApp;
            Company = modCashAndBank.oCmp;
            modCashAndBank.CheckUserFields(ref Company);
            mod67Update.Add67UDF();
            mod67Update.Add68UDF();
            // The client's other open windows: the line menus act only when more than three forms are open.
            App.Forms.Add("CBT_" + Guid.NewGuid().ToString("N"));
            App.Forms.Add("CBT_" + Guid.NewGuid().ToString("N"));
        }
    }

    public class CashBankTests : IClassFixture<CashBankFixture>
    {
        private readonly CashBankFixture m_F;
        private readonly string m_Account = "C" + Guid.NewGuid().ToString("N").Substring(0, 10);

        public CashBankTests(CashBankFixture f) { m_F = f; }

        private string Run(string sCommand) { return m_F.App.ExecuteCommand(sCommand); }

        private SAPbouiCOM.Matrix Matrix { get { return (SAPbouiCOM.Matrix)m_F.App.Forms.Item(modCashAndBank.sFormIdentifier).Items.Item("BP_Matrix").Specific; } }

        private string CellValue(string sColumn, int iRow) { return ((SAPbouiCOM.EditText)Matrix.Columns.Item(sColumn).Cells.Item(iRow).Specific).Value; }

        private string Sql(string sQuery)
        {
            var oRS = (SAPbobsCOM.Recordset)m_F.Company.GetBusinessObject(SAPbobsCOM.BoObjectTypes.BoRecordset);
            oRS.DoQuery(sQuery);
            var sb = new System.Text.StringBuilder();
            for (; !oRS.EoF; oRS.MoveNext())
                for (int i = 0; i < oRS.Fields.Count; i++) sb.Append(oRS.Fields.Item(i).Value).Append(i + 1 < oRS.Fields.Count ? "|" : ";");
            return sb.ToString();
        }

        /// <summary>Opens the statement form on the account (with the given lines in OBNK); returns its UID.</summary>
        private string Open(int nLines)
        {
            for (int i = 1; i <= nLines; i++)
                Sql("INSERT INTO OBNK (AcctCode, Sequence, DueDate, Ref, DebAmount, CredAmnt) VALUES ('" + m_Account + "', " + i + ", '2024010" + i + "', 'R" + i + "', " + (10 * i) + ", 0)");
            Run("menu BP_CBMenu");
            string sUID = modCashAndBank.sFormIdentifier;
            Assert.StartsWith("BP_CBFrm", sUID);
            Run("set " + sUID + " BP_EGlAcc " + m_Account);
            return sUID;
        }

        private static Process Start(string sArguments, string sInput)
        {
            var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CashBank.exe") + "\" " + sArguments)
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true
            };
            psi.EnvironmentVariables["B1_COMPANY_DB"] = Path.Combine(Path.GetTempPath(), "cb_" + Guid.NewGuid().ToString("N") + ".db");
            Process p = Process.Start(psi);
            p.StandardInput.Write(sInput);
            p.StandardInput.Flush();
            return p;
        }

        [Fact]
        public void Start_BuildsMenu_RebuildsItOnLanguageChange_EndsOnCompanyChange()
        {
            using (Process p = Start("0030002C0030", "menus\nlang English\nmenus\ncompany\n"))
            {
                string sOut = p.StandardOutput.ReadToEnd();
                Assert.True(p.WaitForExit(60000));
                Assert.Equal(0, p.ExitCode);
                Assert.Contains("MENU:     BP_CBMenu  Kassen- und Bankauszug", sOut);
                Assert.Contains("MENU:     BP_CBMenu  Cash and Bank Statement", sOut);
                Assert.Equal(2, sOut.Split(new[] { "BP_CBMenu" }, StringSplitOptions.None).Length - 1);
            }
        }

        [Fact]
        public void Start_WithoutConnectionString_Fails()
        {
            using (Process p = Start("", "menus\n"))
            {
                string sOut = p.StandardOutput.ReadToEnd();
                Assert.True(p.WaitForExit(60000));
                Assert.NotEqual(0, p.ExitCode);
                Assert.DoesNotContain("BP_CBMenu", sOut);
            }
        }

        [Fact]
        public void StatementForm_ShowsLines_AddsAndSavesOne_RemovesOneOnYesOnly()
        {
            string sUID = Open(3);
            try
            {
                Assert.Equal(3, Matrix.RowCount);
                Assert.Equal("2", CellValue("BP_MId", 2));
                Assert.Equal("20", CellValue("BP_MOut", 2));

                Run("menu 1292");
                Assert.Equal(4, Matrix.RowCount);
                Assert.Equal(SAPbouiCOM.BoFormMode.fm_UPDATE_MODE, m_F.App.Forms.Item(sUID).Mode);
                Run("cell " + sUID + " BP_Matrix BP_MIn 4 75.5");
                Run("cell " + sUID + " BP_Matrix BP_MGLAcc 4 6000");
                Run("press " + sUID + " 1");
                Assert.Equal("4", CellValue("BP_MId", 4));
                Assert.Equal("0|75.5|6000;", Sql("SELECT DebAmount, CredAmnt, U_BP_GLAcc FROM OBNK WHERE AcctCode = '" + m_Account + "' AND Sequence = 4"));

                Run("click " + sUID + " BP_Matrix BP_MOut 2");
                string sNo = Run("menu 1293");
                Assert.Contains("-> 2 &No", sNo);
                Assert.Equal(4, Matrix.RowCount);
                Run("answer 1");
                Run("menu 1293");
                Assert.Equal(3, Matrix.RowCount);
                Assert.Equal("1;3;4;", Sql("SELECT Sequence FROM OBNK WHERE AcctCode = '" + m_Account + "' ORDER BY Sequence"));
                Assert.Equal("3", CellValue("BP_MId", 2));
                Assert.Equal("2", CellValue("BP_MSeq", 2));
            }
            finally { Run("close " + sUID); }
        }

        [Fact]
        public void NewLine_IsAddedOnce_IsNotRemoved_AndIsNotSavedWithoutAccount()
        {
            Run("menu BP_CBMenu");
            string sUID = modCashAndBank.sFormIdentifier;
            try
            {
                Run("menu 1292");
                Run("menu 1292");
                Assert.Equal(1, Matrix.RowCount);
                Run("click " + sUID + " BP_Matrix BP_MOut 1");
                string sOut = Run("menu 1293");
                Assert.DoesNotContain("MESSAGE", sOut);
                Assert.Equal(1, Matrix.RowCount);
                sOut = Run("press " + sUID + " 1");
                Assert.Contains("no account", sOut);
                Assert.Equal(SAPbouiCOM.BoFormMode.fm_UPDATE_MODE, m_F.App.Forms.Item(sUID).Mode);
                Assert.Equal("", CellValue("BP_MId", 1));
            }
            finally { Run("close " + sUID); }
        }

        [Fact]
        public void ShiftTab_InMatrix_MovesToTheOtherAmountOrTheAccount()
        {
            string sUID = Open(1);
            string sClicked = null;
            SAPbouiCOM.ItemEventHandler h = (string f, ref SAPbouiCOM.ItemEvent e, out bool b) =>
            {
                b = true;
                if (e.EventType == SAPbouiCOM.BoEventTypes.et_CLICK && e.BeforeAction) sClicked = e.ColUID;
            };
            m_F.App.ItemEvent += h;
            try
            {
                Run("key " + sUID + " BP_Matrix BP_MOut 1 9 shift");
                Assert.Equal("BP_MGLAcc", sClicked);
                Run("key " + sUID + " BP_Matrix BP_MGLAcc 1 9 shift");
                Assert.Equal("BP_MOut", sClicked);
                Run("cell " + sUID + " BP_Matrix BP_MOut 1 0");
                Run("key " + sUID + " BP_Matrix BP_MOut 1 9 shift");
                Assert.Equal("BP_MIn", sClicked);
                sClicked = null;
                Run("key " + sUID + " BP_Matrix BP_MOut 1 9");
                Assert.Null(sClicked);
            }
            finally
            {
                m_F.App.ItemEvent -= h;
                Run("close " + sUID);
            }
        }
    }
}
