// Stand-in for the format runtime's report adapter, which is not in the tree: it loads a layout through the
// Crystal Reports stand-in, runs it on the records of a text file and returns the report's XML export.
using System;
using System.Data;
using System.IO;
using System.Linq;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;

namespace BELLERIA.Data.Adapter
{
    public delegate void LogMethod(string format, params object[] args);

    /// <summary>
    /// Where the adapter sends its log lines; the runtime binds them to its own logger.
    /// </summary>
    public static class RptLogger
    {
        public static LogMethod DebugMethod;
        public static LogMethod InfoMethod;
        public static LogMethod WarningMethod;
        public static LogMethod ErrorMethod;
    }

    /// <summary>
    /// Settings the runtime hands to the adapter: its temp folder, how temp file names are made,
    /// and whether intermediate files are kept.
    /// </summary>
    public static class CRAdapterConfiguration
    {
        public static string TempStorage;
        public static Func<string, string, string> GenerateTempFileMethod;
        public static bool OutputIntermediateFile;
    }

    public class RPTExportHelper
    {
        /// <summary>
        /// Runs the layout with the text file's records as the data of its first table and returns
        /// the export. The text file is tab-separated: the first line names the fields, each further
        /// non-empty line is a record. The export is written to a temp file first, which stays only
        /// when intermediate files are kept.
        /// </summary>
        public string ExportToXML(string rptFileName, string inputTextFile)
        {
            Log(RptLogger.InfoMethod, "+ RPTExportHelper.ExportToXML(rptFileName = {0}, inputTextFile = {1})", rptFileName, inputTextFile);
            string prefix = Path.GetFileNameWithoutExtension(rptFileName);
            string exportFile = CRAdapterConfiguration.GenerateTempFileMethod != null
                ? CRAdapterConfiguration.GenerateTempFileMethod(prefix, "xml")
                : Path.Combine(CRAdapterConfiguration.TempStorage ?? Path.GetTempPath(), prefix + "_" + Guid.NewGuid() + ".xml");
            ReportDocument report = new ReportDocument();
            try
            {
                report.Load(rptFileName);
                DataTable records = ReadRecords(inputTextFile);
                Log(RptLogger.DebugMethod, "{0} records for the table {1}, export to {2}", records.Rows.Count, report.Database.Tables[0].Name, exportFile);
                report.SetDataSource(records);
                report.ExportToDisk(ExportFormatType.Xml, exportFile);
                return File.ReadAllText(exportFile);
            }
            catch (Exception ex)
            {
                Log(RptLogger.ErrorMethod, "RPTExportHelper.ExportToXML({0}) failed: {1}", rptFileName, ex.Message);
                throw;
            }
            finally
            {
                report.Close();
                if (!CRAdapterConfiguration.OutputIntermediateFile && File.Exists(exportFile))
                {
                    File.Delete(exportFile);
                }
                Log(RptLogger.InfoMethod, "- RPTExportHelper.ExportToXML()");
            }
        }

        private static DataTable ReadRecords(string inputTextFile)
        {
            string[] lines = File.ReadAllLines(inputTextFile);
            DataTable records = new DataTable();
            foreach (string field in lines[0].Split('\t'))
            {
                records.Columns.Add(field);
            }
            foreach (string line in lines.Skip(1).Where(l => l.Length > 0))
            {
                records.Rows.Add(line.Split('\t'));
            }
            return records;
        }

        private static void Log(LogMethod method, string format, params object[] args)
        {
            if (method != null)
            {
                method(format, args);
            }
        }
    }
}
