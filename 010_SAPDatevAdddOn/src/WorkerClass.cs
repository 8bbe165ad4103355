/*
 * Exports the result of one SAP Business One query to a tab-separated text file on a background
 * thread and reports the outcome through an event. The constructor stores the company connection,
 * the date column, the date range, the log and settings built from the directory and export type.
 * Start runs Work asynchronously through a delegate, and Task_Finish collects Work's ReturnObject
 * with EndInvoke and passes it, with the settings, to SendFilename subscribers. Work writes a
 * header and then one numbered line per record, formatting dates and numbers in German style. A
 * static counter tracks running workers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace SAP_Datev_AdddOn
{
    class WorkerClass
    {
        #region Event

        /// <summary>
        /// Raised from the asynchronous callback, so handlers run on that pool thread rather than
        /// the thread that called Start.
        /// </summary>
        internal event Action<ReturnObject, GoBD_ExportSet> SendFilename;

        #endregion
        #region Delegate

        /// <summary>
        /// Kept in a field so Task_Finish can call EndInvoke on the same delegate instance that
        /// BeginInvoke was called on.
        /// </summary>
        private Func<ReturnObject> _MyDelegate;

        #endregion
        #region Property

        /// <summary>
        /// Shared by all instances: raised in Start and lowered in Task_Finish.
        /// </summary>
        internal static int _ThreadCount;

        #endregion

        #region "Private Variables"

        private SAPbobsCOM.Company _COMP;
        private GoBD_ExportSet _Settings;
        private string _JournalDateColumn = string.Empty;
        private LogWriter _Log;
        private DateTime _DateFrom;
        private DateTime _DateTo;

        #endregion

        internal WorkerClass(ref SAPbobsCOM.Company COMP, GoBDType Type, string Dir, LogWriter Log, string TableColumn, DateTime From, DateTime To)
        {
            _COMP = COMP;
            _Settings = new GoBD_ExportSet(Dir, Type);
            _Log = Log;
            _JournalDateColumn = TableColumn;
            _DateFrom = From;
            _DateTo = To;
        }

        /// <summary>
        /// Work catches its own exceptions, so a failed or empty export still reaches subscribers,
        /// carrying only the lines counted before the failure.
        /// </summary>
        private void Task_Finish(IAsyncResult AR)
        {
            try
            {
                _ThreadCount--;
                ReturnObject RO = _MyDelegate.EndInvoke(AR);
                if (SendFilename != null)
                {
                    SendFilename(RO, _Settings);
                }
            }
            catch (Exception ex)
            {
                ProgramError(ex);
            }
        }

        internal void Start()
        {
            try
            {
                _MyDelegate = new Func<ReturnObject>(Work);
                _MyDelegate.BeginInvoke(new AsyncCallback(Task_Finish), null);
                _ThreadCount++;
            }
            catch (Exception ex)
            {
                ProgramError(ex);
            }
        }

        private ReturnObject Work()
        {
            ReturnObject RO = new ReturnObject();
            RO.ExportedLines = 0;
            try
            {
                SAPbobsCOM.Recordset recsetTemp = null;
                if (_Settings.ExportType == GoBDType.Journal)
                {
                    // For journal exports the query template takes the date column as {0} and the
                    // range bounds as {1} and {2}, each an eight-digit year-month-day string.
                    string query = String.Format(_Settings.Query, _JournalDateColumn, _DateFrom.ToString("yyyyMMdd"), _DateTo.ToString("yyyyMMdd"));
                    _Log.WriteQuery(query, "Work");
                    recsetTemp = new Functions().GetRecordset(ref _COMP, query);
                }
                else
                {
                    _Log.WriteQuery(_Settings.Query, "Work");
                    recsetTemp = new Functions().GetRecordset(ref _COMP, _Settings.Query);
                }

                // File schreiben
                if (recsetTemp.RecordCount > 0)
                {
                    recsetTemp.MoveFirst();

                    // The file is overwritten rather than appended to; with zero records no file
                    // is written and SubFolder and Result are not set.
                    StreamWriter SW = new StreamWriter(Path.Combine(_Settings.ExportDirectory, _Settings.FileName), false);
                    SW.AutoFlush = true;
                    SW.WriteLine(_Settings.HeaderLine);

                    for (int i = 0; i < recsetTemp.RecordCount; i++)
                    {
                        // Each line begins with a 1-based running number, so the third record
                        // starts with "3".
                        List<string> li = new List<string>() { (i + 1).ToString() };

                        for (int k = 0; k < recsetTemp.Fields.Count; k++)
                        {
                            string val = string.Empty;
                            dynamic thisOne = recsetTemp.Fields.Item(k).Value;
                            // Dates before 1900-01-01 are written as empty fields, and later dates
                            // as day.month.year.
                            if (thisOne.GetType() == typeof(DateTime))
                            {
                                if ((DateTime)thisOne < new DateTime(1900, 1, 1))
                                {
                                    val = string.Empty;
                                }
                                else
                                {
                                    val = Convert.ToDateTime(thisOne).ToString("dd.MM.yyyy");
                                }
                            }
                            else if (thisOne.GetType() == typeof(decimal))
                            {
                                // The "#0.00" format has no grouping and uses the German comma, so
                                // 1234.5 becomes "1234,50".
                                val = Convert.ToDecimal(thisOne).ToString("#0.00", System.Globalization.CultureInfo.CreateSpecificCulture("de-DE"));
                            }
                            else if (thisOne.GetType() == typeof(double))
                            {
                                val = Convert.ToDouble(thisOne).ToString("#0.00", System.Globalization.CultureInfo.CreateSpecificCulture("de-DE"));

                            }
                            else
                            {
                                val = Convert.ToString(thisOne);
                            }

                            li.Add(val);
                        }

                        SW.WriteLine(string.Join("\t", li));

                        //move to next row
                        recsetTemp.MoveNext();

                        // Counted only after the line is written, so the total matches the lines
                        // in the file.
                        RO.ExportedLines++;
                    }

                    SW.Flush();
                    SW.Dispose();

                    RO.SubFolder = _Settings.FileName;
                    RO.Result = true;
                }
            }
            catch (Exception ex)
            {
                ProgramError(ex);
            }

            return RO;
        }

        /// <summary>
        /// Errors are only logged, and nothing is logged when no LogWriter was given.
        /// </summary>
        private void ProgramError(Exception ex)
        {
            if (_Log != null)
            {
                _Log.WriteError(ex, this.GetType().Name, 3);
            }
        }
    }
}
