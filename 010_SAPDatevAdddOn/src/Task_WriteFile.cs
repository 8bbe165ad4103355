/*
 * Writes export lines as semicolon-separated CSV on one thread, splitting the output over several
 * files. The first WriteLine call that is not an empty end opens the first file, writes the header
 * and description lines and starts the thread. Later calls queue batches and signal it. A call
 * with EoF clears the run flag; the thread then drains the queue, closes the file and raises
 * SendFileNames on its own thread with every file it created.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace SAP_Datev_AdddOn
{
    internal class Task_WriteFile
    {
        internal event Action<List<string>> SendFileNames;

        private Thread _WriterThread;
        
        private string _InitFileName;
        private List<string> _ListOfFiles;

        private string _HeaderLine;
        private string _DescriptionLine;

        private StreamWriter _Writer;

        private EventWaitHandle _waiter = new EventWaitHandle(false, EventResetMode.AutoReset);
        private ConcurrentQueue<List<string[]>> _Queue = new ConcurrentQueue<List<string[]>>();

        private bool _RunForrestRun = true;

        /// <summary>
        /// Lines in the current file, counting the two header lines; reset to 2 for each new file.
        /// </summary>
        private int _LineCounter = 1;
        /// <summary>
        /// Suffix of the next split file, starting at 1.
        /// </summary>
        private int _FileCounter = 1;

        private ExportType _ExType;


        internal Task_WriteFile(ExportType ExType, string FileName, string[] HeaderLine, string[] DescriptionLine)
        {
            _InitFileName = FileName;
            _HeaderLine = string.Join(";", HeaderLine);
            _DescriptionLine = string.Join(";", DescriptionLine);
            _ExType = ExType;
        }

        internal bool WriteLine(List<string[]> Lines, bool EoF)
        {
            try
            {
                // An empty batch returns early only when it is the end and nothing was started.
                // Otherwise it goes on like any batch: it may start the writer and is queued, even
                // if empty.
                if (Lines == null || Lines.Count == 0)
                {
                    if (EoF && _WriterThread == null)
                    {
                        // Wenn die Liste nicht ini der CheckAndStart initialisiert wurde und dann 
                        // keine Zeilen zum Schreiben kommen, wird hier auf alle Fälle ein 
                        // leeres Ergebnis an den "SendFileName" gesendet.
                        _ListOfFiles = new List<string>();

                        if (SendFileNames != null)
                        {
                            SendFileNames(_ListOfFiles);
                        }
                        
                        return true;
                    }
                }

                CheckAndStart();
                
                List<string[]> Essay = new List<string[]>();
                if (Lines != null)
                    Essay.AddRange(Lines);

                _Queue.Enqueue(Essay);

                if (EoF)
                {
                    // Cleared after queuing, so the thread's loop still finds the last batch in
                    // the queue before it stops.
                    _RunForrestRun = false;
                }

                _waiter.Set();

                return true;
            }
            catch
            {
                // If the writer never started, the waiting export still receives a result.
                if (EoF && _WriterThread == null && SendFileNames != null)
                {
                    SendFileNames(new List<string>());
                }

                return false;
            }
        }

        private void CheckAndStart()
        {
            if (_WriterThread != null)
                return;
            
            _ListOfFiles = new List<string>();

            // Appends, so an existing file of this name keeps its content and gains another header
            // pair.
            _Writer = new StreamWriter(_InitFileName + ".csv", true, new Configuration.File().FileFormat);
            _Writer.AutoFlush = true;

            _Writer.WriteLine(_HeaderLine);
            _Writer.WriteLine(_DescriptionLine);

            _LineCounter = 2;
            _ListOfFiles.Add(_InitFileName + ".csv");

            _WriterThread = new Thread(WriterMethod);
            _WriterThread.Name = $"Writer_{_ExType.ToString("f")}";
            _WriterThread.Start();

            // Returns only once the new thread reports WaitSleepJoin, which it first reaches while
            // blocked in WaitOne.
            while (_WriterThread.ThreadState != ThreadState.WaitSleepJoin)
            {
                Thread.Sleep(1);
            }
        }

        private void WriterMethod()
        {
            try
            {
                // Keeps going while the flag is set or lines remain, so a batch queued together
                // with EoF is still written.
                while (_RunForrestRun || !_Queue.IsEmpty)
                {
                    _waiter.WaitOne();
                    if (_Queue.Count == 0)
                    {
                        continue;
                    }
                    else
                    {
                        List<string[]> x;

                        while (_Queue.TryDequeue(out x))
                        {
                            foreach (string[] Line in x)
                            {
                                // Checked before every line, so a split can happen in the middle
                                // of a batch.
                                SetFileName();
                                string OneLine = string.Join(";", Line);
                                _Writer.WriteLine(OneLine);

                                _LineCounter++;
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            // Reached after the loop ends or after any exception in it. The file is closed and the
            // names are reported either way, which releases the waiting StartAction.
            try
            {
                _Writer.Close();
                _Writer.Dispose();
            }
            catch
            {
            }

            if (SendFileNames != null)
            {
                SendFileNames(_ListOfFiles);
            }
        }

        private void SetFileName()
        {
            string CurrentFileName = string.Empty;

            // Worked example: the counter is 2 after the headers and rises by one per data line,
            // so 99997 data lines fit. The 99998th line finds 99999 and opens <name>_1.csv, then
            // _2.csv and so on.
            if (_LineCounter == 99999)
            {
                _Writer.Close();
                _Writer.Dispose();

                CurrentFileName = $"{_InitFileName}_{_FileCounter}.csv";

                _Writer = new StreamWriter(CurrentFileName, true, new Configuration.File().FileFormat);
                _Writer.AutoFlush = true;

                _Writer.WriteLine(_HeaderLine);
                _Writer.WriteLine(_DescriptionLine);

                _LineCounter = 2;
                _FileCounter++;

                _ListOfFiles.Add(CurrentFileName);
            }
        }
    }
}
