using System;
using System.IO;
using System.Linq;
using Xunit;

namespace IXRENOR.EVBETIX.Tests
{
    /// <summary>
    /// One framework a test process, started as the launcher starts it on a new company file: the client is
    /// one a process, so every test that drives the framework joins this collection.
    /// </summary>
    public class FrameworkFixture
    {
        public readonly SAPbouiCOM.Application Application;
        public readonly evbetixMain Main;

        public FrameworkFixture()
        {
            Environment.SetEnvironmentVariable("B1_COMPANY_DB", Path.Combine(Path.GetTempPath(), "b1f_" + Guid.NewGuid().ToString("N") + ".db"));
            SAPbouiCOM.EvbetixGuiApi oGuiApi = new SAPbouiCOM.EvbetixGuiApiClass();
            oGuiApi.Connect("");
            Application = oGuiApi.GetApplication(-1);
            // The launcher hands over the plug-in files of its folder; the tests' own plug-in (TestPlugin) is one of them.
            string[] plugins = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "IXRENOR.EVBETIX.DatevExtension.dll").Concat(new[] { typeof(TestPlugin).Assembly.Location }).ToArray();
            Main = new evbetixMain(Application, Application.Company.GetDICompany(), null, plugins, false, false, "SAP", "B1Framework");
        }

        /// <summary>Runs stand-in client commands, one a line; returns what they printed.</summary>
        public string Run(params string[] commands)
        {
            string output = "";
            foreach (string command in commands)
                output += Application.ExecuteCommand(command);
            return output;
        }

        /// <summary>The first value of the query; the values are bound as @p0, @p1, ...</summary>
        public object Scalar(string sql, params object[] values)
        {
            SAPbobsCOM.Recordset oRS = (SAPbobsCOM.Recordset)Main.EVBETIX_Company.GetBusinessObject(SAPbobsCOM.BoObjectTypes.BoRecordset);
            oRS.DoQuery(sql, values);
            return oRS.RecordCount > 0 ? oRS.Fields.Item(0).Value : null;
        }
    }

    [CollectionDefinition("Framework")]
    public class FrameworkCollection : ICollectionFixture<FrameworkFixture> { }
}
