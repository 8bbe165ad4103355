using System;
using System.Diagnostics;

namespace B1CrystalReportsBridge
{
    /// <summary>
    /// The bridge's log, written to the trace listeners (add one, or a listener in the host's config, to see it).
    /// </summary>
    static class Logger
    {
        public static void LogInfo(String format, params object[] args)
        {
            Write("INFO", format, args);
        }

        public static void LogError(String format, params object[] args)
        {
            Write("ERROR", format, args);
        }

        public static void LogPerf(String message)
        {
            Write("PERF", "{0} {1:HH:mm:ss.fff}", message, DateTime.Now);
        }

        public static void LogException(String message, Exception exc)
        {
            Write("ERROR", "{0}: {1}", message, exc);
        }

        private static void Write(String level, String format, params object[] args)
        {
            Trace.WriteLine(args.Length == 0 ? format : String.Format(format, args), level);
        }
    }
}
