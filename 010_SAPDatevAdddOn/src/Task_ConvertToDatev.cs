using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace SAP_Datev_AdddOn
{
    /// <summary>
    /// Converts queued journals on one background thread and raises SendResult per journal, with
    /// true only for the last one.
    /// </summary>
    internal class Task_ConvertToDatev
    {
        internal event Action<List<string[]>, List<ProcessInformation>, bool> SendResult;

        private Thread _WriterThread;

        private EventWaitHandle _waiter = new EventWaitHandle(false, EventResetMode.AutoReset);
        private ConcurrentQueue<Journal> _Queue = new ConcurrentQueue<Journal>();

        private bool _EndOfData = false;

        private ConvertData _Converter;

        internal Task_ConvertToDatev(ConvertData Converter)
        {
            _Converter = Converter;
        }

        internal bool ConvertLine(List<Journal> JEntry_List, bool EoD)
        {
            try
            {
                // Set before the empty-list check so an end-of-data call without entries is still
                // recorded.
                _EndOfData = EoD;

                // An empty end-of-data call neither starts the thread nor wakes it, so no result
                // with true is sent for it.
                if (JEntry_List == null || JEntry_List.Count == 0)
                    return true;

                CheckAndStart();

                foreach (Journal Entry in JEntry_List)
                {
                    _Queue.Enqueue(Entry);
                }

                _waiter.Set();

                return true;
            }
            catch
            {
                return false;
            }
        }

        private void CheckAndStart()
        {
            if (_WriterThread != null)
                return;

            _WriterThread = new Thread(ConvertMethod);
            _WriterThread.Name = "ConvertToDatev";
            _WriterThread.Priority = ThreadPriority.Highest;
            _WriterThread.Start();
        }

        private void ConvertMethod()
        {
            // The loop only ends after a drained batch that follows the end-of-data flag.
            while (true)
            {
                _waiter.WaitOne();
                if (_Queue.Count == 0)
                {
                    continue;
                }
                else
                {
                    Journal x = null;
                    List<string[]> lines = null;
                    List<ProcessInformation> procInfo;

                    while (_Queue.TryDequeue(out x))
                    {
                        lines = _Converter.ConvertToDatevFormat(ref x);

                        procInfo = new List<ProcessInformation>();
                        procInfo.AddRange(x.Status);

                        if (SendResult != null)
                        {
                            if (!_EndOfData)
                            {
                                SendResult(lines, procInfo, false);
                            }
                            else
                            {
                                // The final flag is sent only when the queue is empty after this
                                // journal, so downstream sees true exactly once at the end.
                                if (_Queue.Count == 0)
                                {
                                    SendResult(lines, procInfo, true);
                                }
                                else
                                {
                                    SendResult(lines, procInfo, false);
                                }
                            }
                        }
                    }

                    if (_EndOfData)
                    {
                        break;
                    }
                }
            }
        }
    }
}
