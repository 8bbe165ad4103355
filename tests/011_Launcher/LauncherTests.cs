using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace IXRENOR.EVBETIX.Tests
{
    public class LauncherTests
    {
        /// <summary>
        /// A company with another localization than DE: the launcher shows its message box and ends
        /// with exit code 0 before it loads the framework.
        /// </summary>
        [Fact]
        public void Start_RefusesACompanyThatIsNotGerman()
        {
            string sFile = Path.Combine(Path.GetTempPath(), "b1l_" + Guid.NewGuid().ToString("N") + ".db");
            string sPrevious = Environment.GetEnvironmentVariable("B1_COMPANY_DB");
            Environment.SetEnvironmentVariable("B1_COMPANY_DB", sFile);
            try
            {
                SAPbobsCOM.Company oCompany = new SAPbobsCOM.CompanyClass();
                Assert.Equal(0, oCompany.Connect());
                ((SAPbobsCOM.Recordset)oCompany.GetBusinessObject(SAPbobsCOM.BoObjectTypes.BoRecordset)).DoQuery("UPDATE CINF SET LawsSet = 'AT'");
                oCompany.Disconnect();
            }
            finally
            {
                Environment.SetEnvironmentVariable("B1_COMPANY_DB", sPrevious);
            }

            ProcessStartInfo oStart = new ProcessStartInfo("mono", "B1Framework.exe \"\"")
            {
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            oStart.EnvironmentVariables["B1_COMPANY_DB"] = sFile;
            using (Process oProcess = Process.Start(oStart))
            {
                oProcess.StandardInput.Close();
                string sOutput = oProcess.StandardOutput.ReadToEnd();
                Assert.True(oProcess.WaitForExit(60000));
                Assert.Equal(0, oProcess.ExitCode);
                Assert.Contains("MESSAGE: DATEV AddOn: Es wird nur die deutsche Lokalisation unterstützt.", sOutput);
                Assert.DoesNotContain("DI-API", sOutput);
            }
        }
    }
}
