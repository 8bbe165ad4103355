/*
 * Appends log lines to a file from one background thread. WriteLine queues a line, starts the
 * thread on first use and signals an auto-reset event. The thread wakes, picks the file name,
 * opens the file for appending, drains the whole queue with an optional time prefix and closes the
 * file again. Stop clears the run flag and wakes the thread so its loop can end; the finalizer
 * calls it as well. The file is a daily name in the given folder, or a fixed name when one was
 * passed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;


namespace SAP_Datev_AdddOn
{
    internal class LogWriter_Object
    {
        #region Queues Threads Delegate

        private Thread _writerThread;

        /// <summary>
        /// One queued entry: the text and whether the writer prefixes it with the time.
        /// </summary>
        internal struct OneLineClassic
        {
            internal bool boSetTimeStamp;
            internal string strLine;
        }

        private string _fileName;
        private string _optFileName;

        private string _Path;

        /// <summary>
        /// Auto-reset: several Set calls while the thread is busy merge into one wake-up, which is
        /// enough because each wake-up drains the whole queue.
        /// </summary>
        private EventWaitHandle _waiter = new EventWaitHandle(false, EventResetMode.AutoReset);
        private ConcurrentQueue<OneLineClassic> _queue = new ConcurrentQueue<OneLineClassic>();

        private bool _RunForrestRun = true;

        /// <summary>
        /// Day of the last file name choice; SetFileName compares only its day of month with the
        /// current one.
        /// </summary>
        private DateTime _today = DateTime.Now;

        /// <summary>
        /// Indexed by the priority argument of WriteLine: 0 is Lowest, 2 Normal, 4 Highest. Only
        /// the first call's value matters, since the thread is started once.
        /// </summary>
        private ThreadPriority[] TP = new ThreadPriority[] { ThreadPriority.Lowest, ThreadPriority.BelowNormal, ThreadPriority.Normal, ThreadPriority.AboveNormal, ThreadPriority.Highest };

        #endregion Queues Threads Delegate

        /// <summary>
        /// Log-Writer Konstruktor
        /// </summary>
        /// <param name="strPath">Verzeichnis Pfad für den Log</param>
        internal LogWriter_Object(string strPath, string strFileName = "")
        {
            /// Backslash her entfernen
            if (strPath.EndsWith(@"\"))
            {
                // Only one trailing backslash is removed: "C:\Logs\" becomes "C:\Logs".
                _Path = strPath.Remove(strPath.Length - 1);
            }
            else
            {
                _Path = strPath;
            }

            // With an empty file name, _optFileName stays null and SetFileName falls back to a
            // daily file.
            if (strFileName != string.Empty)
            {
                if(strFileName.Substring(0, 1) == @"\")
                {
                    _optFileName = strFileName.Substring(1);
                }
                else
                {
                    _optFileName = strFileName;
                }
            }
        }

        /// <summary>
        /// Schreibt einen Log-Eintrag
        /// </summary>
        /// <param name="LogLine"></param>
        /// <param name="LeadingTimeStamp"></param>
        /// <param name="intPrio"></param>
        /// <returns></returns>
        internal Boolean WriteLine(string LogLine, Boolean LeadingTimeStamp = true, int intPrio = 2)
        {
            try
            {
                // A null line is ignored but still reported as success.
                if (LogLine == null)
                    return true;

                /// Wenn noch nicht konfiguriert, dann den Schreiber initialisieren
                CheckAndStart(intPrio);

                OneLineClassic L;
                L = new OneLineClassic();

                L.boSetTimeStamp = LeadingTimeStamp;
                L.strLine = LogLine;

                /// Element in die Queue aufnehmen
                _queue.Enqueue(L);

                /// den Thread benachrichtigen
                _waiter.Set();

                return true;
            }
            catch
            {
                return false;
            }
        }

        internal void WriteSeparator(char Char, int intQuantityOfChars = 80, bool boLineFeed = false)
        {
            string strSep = string.Empty;

            // Padding an empty string builds the separator: '-' and 5 give "-----".
            strSep = strSep.PadLeft(intQuantityOfChars, Char);

            // Separators and empty lines are written without a time prefix.
            WriteLine(strSep, false);

            if (boLineFeed)
                WriteEmptyLine(1);

        }

        /// <summary>
        /// Schreibt eine oder mehrere Leerzeilen in den Log
        /// </summary>
        /// <param name="intQuantityOfLines"></param>
        internal void WriteEmptyLine(int intQuantityOfLines = 1)
        {
            for (int i = 0; i < intQuantityOfLines; i++)
            {
                WriteLine(string.Empty, false);
            }
        }

        /// <summary>
        /// Beendet den Logger
        /// </summary>
        internal void Stop()
        {
            // Lines still queued when the thread wakes are written before its loop ends; lines
            // queued after that last drain are not written.
            _RunForrestRun = false;

            _waiter.Set();
        }

        /// <summary>
        /// Startet den Schreib-Thread, falls er noch nicht läuft.
        /// </summary>
        private void CheckAndStart(int Priorität)
        {
            if (_writerThread != null) return;

            _writerThread = new Thread(WriterMethod);
            _writerThread.Priority = TP[Priorität];
            // Background, so the thread does not keep the process alive.
            _writerThread.IsBackground = true;
            _writerThread.Start();
        }

        /// <summary>
        /// Schreibt Einträge in eine Datei
        /// </summary>
        private void WriterMethod()
        {
            while (_RunForrestRun)
            {
                _waiter.WaitOne();
                // An empty queue, as after Stop with nothing pending, goes straight back to the
                // loop check.
                if (_queue.Count == 0)
                {
                    continue;
                }

                // The name is chosen on the writer thread just before each drain, so a day change
                // is picked up with the first line written after it.
                SetFileName();

                try
                {
                    // Opened per wake-up in append mode, so the file is held open only while a
                    // batch is written.
                    using (StreamWriter sw = new StreamWriter(_fileName, true))
                    {
                        OneLineClassic x;

                        while (_queue.TryDequeue(out x))
                        {
                            // The time is taken when the line is written, not when it was queued.
                            sw.WriteLine($"{TimeStamp(x.boSetTimeStamp)}{x.strLine}");
                        }

                        sw.Flush();
                        sw.Close();
                    }
                }
                catch (IOException)
                {
                    // The file is busy; lines not yet written stay queued for the next wake-up.
                }
            }
        }

        private void SetFileName()
        {
            string _targetFolder;
            string strExecutingFilePath;
            string _currentDirectory;
            
            if (string.IsNullOrEmpty(_fileName) || _today.Day != DateTime.Now.Day)
            {
                _today = DateTime.Now;

                strExecutingFilePath = Assembly.GetExecutingAssembly().Location;
                _currentDirectory = Path.GetDirectoryName(strExecutingFilePath);

                if (!string.IsNullOrEmpty(_Path))
                {
                    if (!Directory.Exists(_Path))
                    {
                        Directory.CreateDirectory(_Path);
                    }

                    _targetFolder = _Path;
                }
                else
                {
                    // Without a folder, logs go to a LogFiles folder beside the executing
                    // assembly.
                    if (!Directory.Exists(Path.Combine(_currentDirectory, "LogFiles")))
                    {
                        Directory.CreateDirectory(Path.Combine(_currentDirectory, "LogFiles"));
                    }

                    _targetFolder = Path.Combine(_currentDirectory, "LogFiles");
                }

                if(!string.IsNullOrEmpty(_optFileName))
                {
                    _fileName = Path.Combine(_targetFolder, _optFileName);
                }
                else
                {
                    // The yyyyMMdd pattern gives one file per day, named by its four-digit year,
                    // two-digit month and two-digit day.
                    _fileName = Path.Combine(_targetFolder, _today.ToString("yyyyMMdd") + ".log");
                }
            }
        }

        /// <summary>
        /// Erstellt den Zeitstempel
        /// </summary>
        /// <returns></returns>
        private string TimeStamp(bool SetTimeSTamp)
        {
            // Gives, for example, "[14:05:09] " with a trailing space before the text.
            if (SetTimeSTamp)
                return "[" + DateTime.Now.ToString("HH:mm:ss") + "] ";
            else
                return string.Empty;
        }

        // Aufräumen
        ~LogWriter_Object()
        {
            // Only signals the thread; the file is not touched here.
            Stop();
        }
    }
}
