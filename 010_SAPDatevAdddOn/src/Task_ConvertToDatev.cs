using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace SAP_Datev_AdddOn
{
    /// <summary>
    /// Converts queued journals on one background thread and raises SendResult per journal, with
    /// true only for the last one (or for an empty result when no journal is left at the end).
    /// </summary>
    internal class Task_ConvertToDatev
    {
        internal event Action<List<string[]>, List<ProcessInformation>, bool> SendResult;

        private Thread _WriterThread;

        private EventWaitHandle _waiter = new EventWaitHandle(false, EventResetMode.AutoReset);
        private ConcurrentQueue<Journal> _Queue = new ConcurrentQueue<Journal>();

        private volatile bool _EndOfData = false;

        private ConvertData _Converter;

        internal Task_ConvertToDatev(ConvertData Converter)
        {
            _Converter = Converter;
        }

        internal bool ConvertLine(List<Journal> JEntry_List, bool EoD)
        {
            try
            {
                // An empty end-of-data call does not start the thread, but wakes a running one so
                // that it can send the result with true.
                if (JEntry_List == null || JEntry_List.Count == 0)
                {
                    _EndOfData = EoD;
                    if (EoD && _WriterThread != null)
                        _waiter.Set();
                    return true;
                }

                CheckAndStart();

                foreach (Journal Entry in JEntry_List)
                {
                    _Queue.Enqueue(Entry);
                }

                // Set after the entries are queued so the worker never sees the flag without them.
                _EndOfData = EoD;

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
            // The loop only ends after the result with the end-of-data flag has been sent.
            while (true)
            {
                _waiter.WaitOne();
                if (_Queue.Count == 0)
                {
                    if (!_EndOfData || _Queue.Count != 0)
                        continue;
                    if (SendResult != null)
                        SendResult(new List<string[]>(), new List<ProcessInformation>(), true);
                    break;
                }
                else
                {
                    Journal x = null;
                    List<string[]> lines = null;
                    List<ProcessInformation> procInfo;
                    bool sentEnd = false;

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
                                    sentEnd = true;
                                }
                                else
                                {
                                    SendResult(lines, procInfo, false);
                                }
                            }
                        }
                    }

                    if (sentEnd)
                    {
                        break;
                    }
                }
            }
        }
    }
}
