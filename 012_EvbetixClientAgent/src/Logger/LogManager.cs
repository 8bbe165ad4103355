/*
 * A single LogManager, created when the class is first used, owns one ConsoleLog, and every
 * GetLogger call returns that same instance, so all callers share it. Each of the four level
 * methods passes its fixed level name to Write, which puts the local time, the level and the
 * message on one line.
 */
using System;

namespace Evbetix.Logger
{
    /// <summary>
    /// Hands out the agent's logger, which writes each entry with its time and level to standard error.
    /// </summary>
    public class LogManager
    {
        private static readonly LogManager instance = new LogManager();
        private readonly ILog logger = new ConsoleLog();

        public static LogManager Instance
        {
            get { return instance; }
        }

        public ILog GetLogger()
        {
            return logger;
        }

        private class ConsoleLog : ILog
        {
            public void Debug(string message) { Write("DEBUG", message); }
            public void Info(string message) { Write("INFO", message); }
            public void Warn(string message) { Write("WARN", message); }
            public void Error(string message) { Write("ERROR", message); }

            private static void Write(string level, string message)
            {
                Console.Error.WriteLine("{0:yyyy-MM-dd HH:mm:ss} {1} {2}", DateTime.Now, level, message);
            }
        }
    }
}
