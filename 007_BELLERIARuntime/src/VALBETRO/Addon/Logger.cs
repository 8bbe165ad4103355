/*
 * Holds one process-wide Logger in a static field: Initialize replaces it, and GetLogger creates
 * one named "Logger" on first use. Write drops messages above the maximum level. Otherwise, under
 * a lock, it rolls the file over once it has reached the maximum size, then appends a timestamped
 * line. Write errors of type IOException are swallowed.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace VALBETRO.Addon
{
    /// <summary>
    /// The runtime's log: lines of "time level message" in &lt;temp folder&gt;/&lt;id&gt;.log, written
    /// up to the maximum level (Warning unless set), rolled over to .1, .2, ... at the maximum size.
    /// </summary>
    public class Logger
    {
        /// <summary>
        /// Replaced by Initialize without a lock; callers holding the old instance keep writing to
        /// its path.
        /// </summary>
        private static Logger current;
        private readonly string filePath;
        /// <summary>
        /// TraceLevel runs Off, Error, Warning, Info, Verbose, so the default drops Info and Debug
        /// messages.
        /// </summary>
        private TraceLevel maxLevel = TraceLevel.Warning;
        /// <summary>
        /// 10 MiB.
        /// </summary>
        private long maxFileSize = 10L * 1024 * 1024;
        /// <summary>
        /// Counts the live file: with 5, the .log file and .1 to .4 are kept.
        /// </summary>
        private int maxFileCount = 5;
        private readonly object sync = new object();

        private Logger(string id)
        {
            filePath = Path.Combine(Path.GetTempPath(), id + ".log");
        }

        public static void Initialize(string id)
        {
            current = new Logger(id);
        }

        public static Logger GetLogger()
        {
            if (current == null)
            {
                Initialize("Logger");
            }
            return current;
        }

        public void SetMaxLogLevel(TraceLevel level) { maxLevel = level; }
        public void SetMaxLogFileSize(long size) { maxFileSize = size; }
        public void SetMaxLogFileCount(int count) { maxFileCount = count; }

        public void Debug(string format, params object[] args) { Write(Format(format, args), TraceLevel.Verbose); }
        public void Info(string format, params object[] args) { Write(Format(format, args), TraceLevel.Info); }
        public void Warning(string format, params object[] args) { Write(Format(format, args), TraceLevel.Warning); }
        public void Error(string format, params object[] args) { Write(Format(format, args), TraceLevel.Error); }

        public void Write(string message, TraceLevel level)
        {
            // With maxLevel Warning, Error passes, while Info and Verbose (Debug) return here.
            if (level == TraceLevel.Off || level > maxLevel)
            {
                return;
            }
            try
            {
                lock (sync)
                {
                    // Size is checked before appending, so the file can exceed the maximum by one
                    // line.
                    if (File.Exists(filePath) && new FileInfo(filePath).Length >= maxFileSize)
                    {
                        Roll();
                    }
                    File.AppendAllText(filePath, string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}{3}", DateTime.Now, level, message, Environment.NewLine));
                }
            }
            catch (IOException)
            {
                // A log that cannot be written never stops the caller.
            }
        }

        private void Roll()
        {
            // With a count of 3, .2 is deleted and .1 becomes .2, then .1 is deleted and the live
            // file becomes .1. With a count of 1 the loop is skipped and the live file is simply
            // deleted.
            for (int i = maxFileCount - 1; i >= 1; i--)
            {
                string older = filePath + "." + i;
                string newer = i == 1 ? filePath : filePath + "." + (i - 1);
                if (File.Exists(older)) File.Delete(older);
                if (File.Exists(newer)) File.Move(newer, older);
            }
            if (File.Exists(filePath)) File.Delete(filePath);
        }

        private static string Format(string format, object[] args)
        {
            // Without args the text is used as it is, so braces in a plain message do not make
            // string.Format throw.
            return args == null || args.Length == 0 ? format : string.Format(format, args);
        }
    }
}
