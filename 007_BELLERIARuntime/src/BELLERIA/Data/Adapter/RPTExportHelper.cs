// Stand-in for the Crystal Reports data adapter: the report engine is a host program that is not
// rebuilt here, so exporting a report refuses with a clear error; the settings it reads are kept.
using System;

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
        /// Would run the report with the text file as its data and return the exported XML.
        /// </summary>
        public string ExportToXML(string rptFileName, string inputTextFile)
        {
            if (RptLogger.ErrorMethod != null)
            {
                RptLogger.ErrorMethod("RPTExportHelper.ExportToXML({0}): no Crystal Reports engine", rptFileName);
            }
            throw new NotSupportedException("Exporting a Crystal report needs the Crystal Reports engine, which is not available.");
        }
    }
}
