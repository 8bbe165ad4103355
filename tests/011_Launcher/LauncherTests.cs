using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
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

        /// <summary>Standard input that stays open without a command, as a terminal where nobody types: the client does not quit.</summary>
        private class OpenInput : TextReader
        {
            public override string ReadLine() { Thread.Sleep(Timeout.Infinite); return null; }
        }

        /// <summary>The launcher run in an application domain of its own (its client apart from the test process's) from a
        /// folder without B1Interface.dll; gives the text of the error window that the failed start shows, closed with its button.</summary>
        public class FailedStart : MarshalByRefObject
        {
            public string Run(string sFolder)
            {
                Console.SetIn(new OpenInput());
                string sShown = null;
                var oWatch = new Thread(() =>
                {
                    for (int i = 0; i < 600 && sShown == null; i++)
                    {
                        Thread.Sleep(100);
                        ExceptionTrace oTrace = System.Windows.Forms.Application.OpenForms.OfType<ExceptionTrace>().FirstOrDefault();
                        if (oTrace != null)
                            oTrace.Invoke(new Action(() =>
                            {
                                sShown = oTrace.Controls.OfType<System.Windows.Forms.TextBox>().Single().Text;
                                oTrace.Controls.OfType<System.Windows.Forms.Button>().Single(b => b.Text == "Close").PerformClick();
                            }));
                    }
                });
                oWatch.Start();
                string sPrevious = Environment.CurrentDirectory;
                Environment.CurrentDirectory = sFolder;
                try { typeof(main).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { new[] { "" } }); }
                finally { Environment.CurrentDirectory = sPrevious; }
                oWatch.Join();
                return sShown;
            }
        }

        /// <summary>A start that fails (no B1Interface.dll in the folder it starts from) shows the error window with the exception's text.</summary>
        [Fact]
        public void Start_FailedShowsTheExceptionText()
        {
            string sFolder = Path.Combine(Path.GetTempPath(), "b1l_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(sFolder);
            string sPrevious = Environment.GetEnvironmentVariable("B1_COMPANY_DB");
            Environment.SetEnvironmentVariable("B1_COMPANY_DB", Path.Combine(sFolder, "company.db"));
            AppDomain oDomain = AppDomain.CreateDomain("launcher", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                var oStart = (FailedStart)oDomain.CreateInstanceAndUnwrap(typeof(FailedStart).Assembly.FullName, typeof(FailedStart).FullName);
                string sShown = oStart.Run(sFolder);
                Assert.Contains("was stopped because of an error:", sShown);
                Assert.Contains("Exception: B1Interface.dll could not be found.", sShown);
            }
            finally
            {
                Environment.SetEnvironmentVariable("B1_COMPANY_DB", sPrevious);
                AppDomain.Unload(oDomain);
            }
        }
    }
}
