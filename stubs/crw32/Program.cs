// Stand-in for the Crystal Reports designer program (crw32.exe): prints the report file it was started on (with the
// logins of its tables) and its environment, to standard output and, when CRW32_LOG names a file, to that file; then
// it runs the commands given after the file through the report add-in (AddInCommands.cs).
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text;
using CrystalDecisions.CrystalReports.Engine;

namespace crw32
{
    static class Program
    {
        static int Main(string[] args)
        {
            StringBuilder report = new StringBuilder();
            string file = args.Length > 0 ? args[0] : String.Empty;
            report.AppendLine("crw32: file " + file);
            int exitCode = 0;
            try
            {
                ReportDocument doc = new ReportDocument();
                doc.Load(file);
                report.AppendLine("crw32: title " + doc.SummaryInfo.ReportTitle);
                foreach (Table table in doc.Database.Tables)
                {
                    var c = table.LogOnInfo.ConnectionInfo;
                    report.AppendFormat("crw32: table {0} server={1} database={2} user={3} integrated={4}",
                        table.Name, c.ServerName, c.DatabaseName, c.UserID, c.IntegratedSecurity).AppendLine();
                }
            }
            catch (Exception exc)
            {
                report.AppendLine("crw32: cannot open the report: " + exc.Message);
                exitCode = 1;
            }
            foreach (DictionaryEntry e in Environment.GetEnvironmentVariables().Cast<DictionaryEntry>().OrderBy(e => (string)e.Key))
            {
                report.AppendFormat("crw32: env {0}={1}", e.Key, e.Value).AppendLine();
            }
            Console.Write(report);
            string log = Environment.GetEnvironmentVariable("CRW32_LOG");
            if (!String.IsNullOrEmpty(log))
            {
                File.AppendAllText(log, report.ToString());
            }
            if (args.Length > 1)
            {
                AddInCommands.Run(file, args.Skip(1));
            }
            return exitCode;
        }
    }
}
