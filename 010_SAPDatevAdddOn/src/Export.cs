using System;
using System.Collections.Generic;
using System.IO;
using System.Security.AccessControl;
using SAPbobsCOM;

namespace SAP_Datev_AdddOn
{
    /// <summary>
    /// The type of errors
    /// </summary>
    public enum ErrorType
    {
        /// <summary>
        /// Exports folder does not exists / permissions does not given
        /// </summary>
        Exportdirectory,
        /// <summary>
        /// Attachmentsfolder does ot exists/ permissions does not given
        /// </summary>
        AttachmentFolderMissing,
        /// <summary>
        /// No export type given
        /// </summary>
        NothingToDo,
        /// <summary>
        /// A fail in soubroutines
        /// </summary>
        ProgramFail,
        /// <summary>
        /// A nullable field could not be formated corrected
        /// </summary>
        FormatFail,
        /// <summary>
        /// SqlQuery Fail
        /// </summary>
        SqlQuery,
        /// <summary>
        /// No Counters by getCounter is called
        /// </summary>
        GetCounterNotExecuted
    }
    /// <summary>
    /// main class to process the DATEV exports
    /// </summary>
    public class Export
    {
        /// <summary>
        /// writes the logfile
        /// </summary>
        private LogWriter _Log = null;
        /// <summary>
        /// holds a SAP Business One Company COM object to query data 
        /// </summary>
        private SAPbobsCOM.Company _COMP = null; 
        /// <summary>
        /// option values of user form configuration
        /// </summary>
        private Configuration.B1Values _GUI_Values = null;
        /// <summary>
        /// DateTmeStamp of the method call, Format yyyyMMdd_HHmmsss
        /// </summary>
        private string _DateForFiles = string.Empty;
        /// <summary>
        /// Gets the data by main routine
        /// </summary>
        private Export_DataMain _GetSpecificData_Accounts = null;
        /// <summary>
        /// Gets the data by main routine
        /// </summary>
        private Export_DataMain _GetSpecificData_BusinessPartners = null;
        /// <summary>
        /// Gets the data by main routine
        /// </summary>
        private Export_DataJournal _GetSpecificData_JournalEntries = null;

        /// <summary>
        /// delegate for main routine to export business partners
        /// </summary>
        private Func<ExportType, TaskResult> _MyDelegate_BusinessPartners;
        /// <summary>
        /// delegate for main routine to export chart of accounts
        /// </summary>
        private Func<ExportType, TaskResult> _MyDelegate_Accounts;
        /// <summary>
        /// delegate for main routine to export journal entries
        /// </summary>
        private Func<ExportType, TaskResult> _MyDelegate_JournalEntries;
        /// <summary>
        /// The export process (main routines) have a counter to determine the end of the export process. each started process increment the counter, each finished process decrement the counter
        /// </summary>
        private int TaskCounter = 0;
        /// <summary>
        /// Event to send errors
        /// </summary>
        public event Action<ErrorType, string> ErrorOccurred;
        /// <summary>
        /// Event to send Counters. procedure to visualize a progres bar
        /// </summary>
        public event Action<ExportType, int> SendCounters;
        /// <summary>
        /// Event to send informations about the current processstate to visualize a progres bar
        /// </summary>
        public event Action<ExportType, TaskState, int, List<ProcessInformation>> SendTaskState;
        /// <summary>
        /// Event to send informations about the export process, if the last process is ready
        /// </summary>
        public event Action<ExportType, List<string>, bool, int> SendEndOfWork;
        /// <summary>
        /// makes Types object static, to transfer the Types information to main routines. only in Export class
        /// </summary>
        private static Configuration.Types _TConf = null;
        /// <summary>
        /// BusinessPartners, which will be exported. storage to set the debitor / creditor flag in SAP Busines One after finishing the export
        /// </summary>
        private List<string> _ExportedBusinssPartners = null;
        /// <summary>
        /// Accounts, which will be exported. storage to set the account flag in SAP Busines One after finishing the export
        /// </summary>
        private List<string> _ExportedAccounts = null;
        /// <summary>
        /// True if GetCounter succeeded. Needed to verify if DoExport is called inside of process and not outside
        /// </summary>
        private bool GetCounterExecuted = false;
        /// <summary>
        /// Class need values to connect to Database, with a Active Company Object and from B1UserForm which export options the user gives
        /// </summary>
        /// <param name="COMP">the actual active company object</param>
        /// <param name="GUI_Values">B1Form Rows to properties </param>
        /// <param name="ExpTypes">witch export type should be executed</param>
        public Export(ref SAPbobsCOM.Company COMP, Configuration.B1Values GUI_Values, Configuration.ExportTypes ExpTypes)
        {
            try
            {
                _COMP = COMP;
                // A failure here, for example a null company, is sent to ProgramError, which skips
                // logging while _Log is null. The instance remains half-built.
                _Log = new LogWriter(_COMP.CompanyDB, new Configuration.Assembly().ModuleName);                
                _Log.Write("Start", GetType().Name);
                _GUI_Values = GUI_Values;

                // The Types instance is static, so a second Export instance replaces the
                // configuration of the first.
                _TConf = new Configuration.Types(ref _Log);
                _TConf.Error += new Action<string,string>(_TConf_Error);

                _TConf.GenerateTypes(ExpTypes, _GUI_Values, ref _COMP, false);

                _ExportedBusinssPartners = new List<string>();
                _ExportedAccounts = new List<string>();
            }
            catch (Exception ex)
            {
                ProgramError(ex);
            }
        }
    
        /// <summary>
        /// Getting the counter of public event SendCounters
        /// </summary>
        public void GetCounters()
        {
            try
            {
                // Counting is skipped when no export types are configured or the company has no
                // attachment path, since every export is written below that path. DoExport then
                // refuses to run, because GetCounterExecuted stays false.
                if (!_TConf.ExportRequired)
                {
                    if(ErrorOccurred != null) ErrorOccurred(ErrorType.NothingToDo, "Keine Exporttypen vorhanden");
                    return;
                }

                if (String.IsNullOrWhiteSpace(_COMP.AttachMentPath))
                {
                    if(ErrorOccurred != null) ErrorOccurred(ErrorType.AttachmentFolderMissing, "Kein Anlagenverzeichnis vorhanden");
                    return;
                }

                // The list is created here, before any data object raises FormatErrorOccurred;
                // AddFormatErrors would fail on a null list.
                _FormatErrorList = new List<string>();

                if (_TConf.Debitoren_Kreditoren != null)
                {
                    _GetSpecificData_BusinessPartners = new Export_DataMain( ref _COMP,   ref _Log, _GUI_Values, _TConf.Debitoren_Kreditoren);
                    _GetSpecificData_BusinessPartners.FormatErrorOccurred += new Action<string, string>(AddFormatErrors);
                    _GetSpecificData_BusinessPartners.ErrorOccurred += new Action<ErrorType, string>(SpecificData_ErrorOccurred);
                    // The count is kept on the type configuration so DoExport can skip the
                    // background task for types with zero records.
                    _TConf.Debitoren_Kreditoren.RecordCount = _GetSpecificData_BusinessPartners.GetRecordsAndCount();
                    if (SendCounters != null) SendCounters(ExportType.Debitor_Kreditor, _TConf.Debitoren_Kreditoren.RecordCount);
                }
                if (_TConf.Kontobeschriftungen != null)
                {
                    _GetSpecificData_Accounts = new Export_DataMain( ref _COMP,  ref _Log, _GUI_Values, _TConf.Kontobeschriftungen);
                    _GetSpecificData_Accounts.FormatErrorOccurred += new Action<string, string>(AddFormatErrors);
                    _GetSpecificData_Accounts.ErrorOccurred += new Action<ErrorType, string>(SpecificData_ErrorOccurred);
                    _TConf.Kontobeschriftungen.RecordCount = _GetSpecificData_Accounts.GetRecordsAndCount();
                    if (SendCounters != null) SendCounters(ExportType.Kontenbeschriftung, _TConf.Kontobeschriftungen.RecordCount);
                }
                if (_TConf.Buchungsstapel != null)
                {
                    _GetSpecificData_JournalEntries = new Export_DataJournal(ref _COMP,  ref _Log, _GUI_Values, _TConf.Buchungsstapel);
                    _GetSpecificData_JournalEntries.FormatErrorOccurred += new Action<string, string>(AddFormatErrors);
                    _GetSpecificData_JournalEntries.ErrorOccurred += new Action<ErrorType, string>(SpecificData_ErrorOccurred);
                    _TConf.Buchungsstapel.RecordCount = _GetSpecificData_JournalEntries.GetRecordsAndCount();
                    if (SendCounters != null) SendCounters(ExportType.Buchungsstapel, _TConf.Buchungsstapel.RecordCount);

                }
                // This is set only when every counting step ran without an exception; an exception
                // leaves it false, and DoExport then refuses to run.
                GetCounterExecuted = true;
            }
            catch (Exception ex)
            {
                ProgramError(ex);
            }
        }

        private void SpecificData_ErrorOccurred(ErrorType arg1, string arg2)
        {
            try
            {
                if (ErrorOccurred != null) ErrorOccurred(arg1, arg2);
            }
            catch (Exception ex)
            {
                ProgramError(ex);
            }
        }

        /// <summary>
        /// Starts the mainroutines to extract the data from the database and write to DATEV files
        /// </summary>
        public string DoExport()
        {
            string ExportDir = string.Empty;
            try
            {
                bool _NoBusinessPartners = false;
                bool _NoAccounts = false;
                bool _NoJournalEntries = false;

                // DoExport depends on the record counts and data objects that GetCounters
                // prepares; without them the RecordCount checks and the Task_MainData constructors
                // would have no data.
                if (!GetCounterExecuted)
                {
                    if (ErrorOccurred != null) ErrorOccurred(ErrorType.GetCounterNotExecuted, "Datensätze müssen erst mit GetCounters ermittelt werden");
                    return ExportDir;
                }

                if (!_TConf.ExportRequired)
                {
                    if(ErrorOccurred != null) ErrorOccurred(ErrorType.NothingToDo, "Keine Exporttypen vorhanden");
                    return ExportDir;
                }

                if (String.IsNullOrWhiteSpace(_COMP.AttachMentPath))
                {
                    if(ErrorOccurred != null) ErrorOccurred(ErrorType.AttachmentFolderMissing, "Kein Anlagenverzeichnis vorhanden");
                    return ExportDir;
                }

                // The timestamp names both the subfolder and every file prefix, so one run's
                // output is kept together. Its format string is used as written.
                _DateForFiles = System.DateTime.Now.ToString("yyyyMMdd_HHmmsss");
                if (!CreateDirectory(_DateForFiles, out ExportDir))
                    return ExportDir;

                if (_TConf.Debitoren_Kreditoren != null)
                {
                    // The counter is raised for every configured export type, even one without
                    // records, so it only reaches zero once every type has reported its end. Types
                    // with no records are decremented further down, after all tasks have been
                    // started.
                    IncreaseTaskCounter();
                    if (_TConf.Debitoren_Kreditoren.RecordCount > 0)
                    {
                        AsyncCallback _CallBackMethod = new AsyncCallback(TaskBusinessPartners_Finish);
                        Task_MainData _BusinessPartners = new Task_MainData(ref _Log, _GetSpecificData_BusinessPartners, Path.Combine(ExportDir, String.Format("EXTF_GP_Stamm_{0}", _DateForFiles)));
                        _BusinessPartners.SendProgress += new Action<ExportType, int, bool, List<ProcessInformation>>(ReceiveProgress);
                        _BusinessPartners.ErrorOccurred += new Action<ErrorType, string>(SpecificData_ErrorOccurred);

                        _MyDelegate_BusinessPartners = _BusinessPartners.StartAction;

                        // The task runs on a thread pool thread through the delegate's
                        // BeginInvoke, and the matching callback must call EndInvoke on the same
                        // delegate field. Because of this, each export type needs its own delegate
                        // field and callback.
                        _MyDelegate_BusinessPartners.BeginInvoke(ExportType.Debitor_Kreditor, _CallBackMethod, null);
                        // The Start state is sent after BeginInvoke, so progress events from the
                        // running task can reach subscribers before this Start event does.
                        if (SendTaskState != null) SendTaskState(ExportType.Debitor_Kreditor, TaskState.Start, 0, new List<ProcessInformation>());
                    }
                    else _NoBusinessPartners = true;
                }

                if (_TConf.Kontobeschriftungen != null)
                {
                    IncreaseTaskCounter();
                    if (_TConf.Kontobeschriftungen.RecordCount > 0)
                    {
                        AsyncCallback _CallBackMethod = new AsyncCallback(TaskAccounts_Finish);
                        Task_MainData _Accounts = new Task_MainData(ref _Log, _GetSpecificData_Accounts, Path.Combine(ExportDir, String.Format("EXTF_SKBeschrift_{0}", _DateForFiles)));
                        _Accounts.SendProgress += new Action<ExportType, int, bool, List<ProcessInformation>>(ReceiveProgress);
                        _Accounts.ErrorOccurred += new Action<ErrorType, string>(SpecificData_ErrorOccurred);

                        _MyDelegate_Accounts = _Accounts.StartAction;

                        _MyDelegate_Accounts.BeginInvoke(ExportType.Kontenbeschriftung, _CallBackMethod, null);
                        if (SendTaskState != null) SendTaskState(ExportType.Kontenbeschriftung, TaskState.Start, 0, new List<ProcessInformation>());
                    }
                    else _NoAccounts = true;
                }

                if (_TConf.Buchungsstapel != null)
                {
                    IncreaseTaskCounter();
                    if (_TConf.Buchungsstapel.RecordCount > 0)
                    {
                        AsyncCallback _CallBackMethod = new AsyncCallback(TaskJournalEntries_Finish);
                        Task_MainData _JournalEntries = new Task_MainData(ref _Log, _GetSpecificData_JournalEntries, Path.Combine(ExportDir, String.Format("EXTF_Buchungsstapel_{0}", _DateForFiles)));
                        _JournalEntries.SendProgress += new Action<ExportType, int, bool, List<ProcessInformation>>(ReceiveProgress);
                        _JournalEntries.ErrorOccurred += new Action<ErrorType, string>(SpecificData_ErrorOccurred);

                        _MyDelegate_JournalEntries = _JournalEntries.StartAction;

                        _MyDelegate_JournalEntries.BeginInvoke(ExportType.Buchungsstapel, _CallBackMethod, null);
                        if(SendTaskState != null) SendTaskState(ExportType.Buchungsstapel, TaskState.Start, 0, new List<ProcessInformation>());
                    }
                    else _NoJournalEntries = true;
                }

                // Empty types are finished only after all real tasks are started, so the counter
                // passed with SendEndOfWork is not zero while a started task is still running. The
                // decrement sits inside the subscriber check, so without a SendEndOfWork
                // subscriber the counter never returns to zero.
                if (_NoBusinessPartners)
                {
                    if (SendEndOfWork != null)
                    {
                        DecreaseTaskCounter();
                        SendEndOfWork(ExportType.Debitor_Kreditor, new List<string>(), true, GetTaskCounter());
                    }
                }
                
                if (_NoAccounts)
                {
                    if(SendEndOfWork != null)
                    {
                        DecreaseTaskCounter();
                        SendEndOfWork(ExportType.Kontenbeschriftung, new List<string>(), true, GetTaskCounter());
                    }
                }
                
                if (_NoJournalEntries)
                {
                    if(SendEndOfWork != null)
                    {
                        DecreaseTaskCounter();
                        SendEndOfWork(ExportType.Buchungsstapel,new List<string>(), true, GetTaskCounter());
                    }
                }
                

            }
            catch (Exception ex)
            {
                ProgramError(ex);
            }
            return ExportDir;
        }

        /// <summary>
        /// Threadsafe decreasing the task counter. After TaskCounter = 0 all main routines are completed
        /// </summary>
        private void DecreaseTaskCounter()
        {
            try
            {
                // Lock on this object, which is shared by the worker callbacks and the calling
                // thread. If the decrement throws, Exit is never called and the monitor stays
                // held.
                System.Threading.Monitor.Enter(this);
                this.TaskCounter--;
                System.Threading.Monitor.Exit(this);
            }
            catch (Exception ex)
            {
                ProgramError(ex);
            }
        }

        /// <summary>
        /// Threadsafe IncreaseTaskCounter counter. Thset TaskCounter value ist set at each new started main routines (max 3)
        /// </summary>
        private void IncreaseTaskCounter()
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                this.TaskCounter++;
                System.Threading.Monitor.Exit(this);
            }
            catch (Exception ex)
            {
                ProgramError(ex);
            }
        }
       
        /// <summary>
        /// Value to determine that all main routines are finished. TaskCounter is reduced in each finish procedure
        /// </summary>
        private int GetTaskCounter()
        {
            int _Result = 0;
            try
            {
                System.Threading.Monitor.Enter(this);
                _Result = this.TaskCounter;
                System.Threading.Monitor.Exit(this);
            }
            catch (Exception ex)
            {
                ProgramError(ex);
            }
            return _Result;
        }
        /// <summary>
        /// sets the flag DatevFirst to "N" for the exported business partners and accounts
        /// </summary>
        public bool SetExportFlag()
        {
            bool Result = false;
            try
            {
                string StrQuery = string.Empty;
                
                //COM Object Handling
                SAPbobsCOM.Recordset RS = (SAPbobsCOM.Recordset)_COMP.GetBusinessObject(SAPbobsCOM.BoObjectTypes.BoRecordset);
                
                #region Set Flag

                //Business partners                  
                if (_ExportedBusinssPartners.Count > 0)
                {
                    // The partner codes are already wrapped in single quotes by ReceiveProgress,
                    // so they are joined as they are; quoting them again would produce an invalid
                    // IN list.
                    StrQuery = string.Format(@"UPDATE OCRD SET ""DatevFirst"" = 'N' WHERE ""CardCode"" IN ({0})", string.Join(",", _ExportedBusinssPartners));                    
                    RS.DoQuery(StrQuery);
                }

                if (_ExportedAccounts.Count > 0)
                {
                    List<string> _ExportedAccLst = new List<string>();
                    foreach (string acc in _ExportedAccounts)
                    {
                        // Account codes are collected raw by ReceiveProgress, so they are escaped
                        // and quoted only here, for example O'Brien becomes 'O''Brien'.
                        _ExportedAccLst.Add(string.Format("'{0}'", EscapeSqlValue(acc)));
                    }
                    StrQuery = string.Format(@"UPDATE OACT SET ""DatevFirst"" = 'N' WHERE ""AcctCode"" IN ({0})", string.Join(",", _ExportedAccLst));
                    RS.DoQuery(StrQuery);
                }

              
                #endregion Set Flag

                new Functions().ReleaseCOM<SAPbobsCOM.Recordset>(ref RS, false);

                Result = true;
            }
            catch (Exception ex)
            {
                ProgramError(ex);
            }
            return Result;
        }

        /// <summary>
        /// Doubles single quotes so a value can be used inside a SQL string literal
        /// </summary>
        private static string EscapeSqlValue(string Value)
        {
            // A null value stays null instead of throwing; inside the quoted format it then
            // becomes an empty literal.
            return Value == null ? null : Value.Replace("'", "''");
        }

        /// <summary>
        /// Submitts the results of a specific file export to a calling programm
        /// </summary>
        private void ReceiveProgress(ExportType ExType, int PackageSize, bool EoF, List<ProcessInformation> ProcInfo)
        {
            try
            {                
                // Only partners and accounts are collected, because SetExportFlag updates only
                // those. Journal entries need no flag, so their ids are not kept.
                switch (ExType)
                {
                    case ExportType.Debitor_Kreditor:
                        // Business partner codes are stored already quoted and escaped here, so
                        // SetExportFlag can join them into the IN list unchanged; account codes
                        // are stored raw and quoted later, so the two lists must not be mixed.
                        foreach (ProcessInformation pi in ProcInfo) _ExportedBusinssPartners.Add("'" + EscapeSqlValue(pi.Id) + "'");
                        break;
                    case ExportType.Kontenbeschriftung:
                        foreach (ProcessInformation pi in ProcInfo) _ExportedAccounts.Add(pi.Id);
                        break;
                }
                // SendTaskState is raised without a null check; with no subscriber the resulting
                // exception goes to ProgramError. This runs on the task's thread, so subscribers
                // must marshal to the UI thread themselves.
                if (!EoF) SendTaskState(ExType, TaskState.Progress, PackageSize, ProcInfo);
                else SendTaskState(ExType, TaskState.Finish, PackageSize, ProcInfo);
            }
            catch (Exception ex)
            {
                ProgramError(ex);
            }
        }

        private void TaskBusinessPartners_Finish(IAsyncResult AR)
        {
            try
            {
                // The counter is decreased before the result is sent, so the value passed to
                // SendEndOfWork is zero for whichever task finishes last. Subscribers use that
                // zero to detect the end of the whole export.
                DecreaseTaskCounter();
                // EndInvoke rethrows any exception from the task. ProgramError then reports it,
                // and no SendEndOfWork is sent for that type, even though the counter was already
                // decreased.
                TaskResult _Result = _MyDelegate_BusinessPartners.EndInvoke(AR);
                if (SendEndOfWork != null) SendEndOfWork(_Result.Type, _Result.ListOfFiles, _Result.Result, GetTaskCounter());
            }
            catch (Exception ex)
            {
                ProgramError(ex);
            }
        }

        private void TaskAccounts_Finish(IAsyncResult AR)
        {
            try
            {
                DecreaseTaskCounter();
                TaskResult _Result = _MyDelegate_Accounts.EndInvoke(AR);
                if (SendEndOfWork != null) SendEndOfWork(_Result.Type,  _Result.ListOfFiles, _Result.Result, GetTaskCounter());
            }
            catch (Exception ex)
            {
                ProgramError(ex);
            }
        }

        private void TaskJournalEntries_Finish(IAsyncResult AR)
        {
            try
            {
                DecreaseTaskCounter();
                TaskResult _Result = _MyDelegate_JournalEntries.EndInvoke(AR);

                if (SendEndOfWork != null) SendEndOfWork(_Result.Type,  _Result.ListOfFiles, _Result.Result, GetTaskCounter());
            }
            catch (Exception ex)
            {
                ProgramError(ex);
            }
        }

        /// <summary>
        /// Tests the filepermissions for the attachmentpath, and try to create a subfolder in the attachmentpath folder
        /// </summary>
        private bool CreateDirectory(string DirName, out string ExportDir)
        {
            bool Result = false;
            ExportDir = string.Empty;
            try
            {
                DirectoryInfo _DirectoryInfo = new DirectoryInfo(_COMP.AttachMentPath);
                DirectorySecurity _DirectorySecurity;

                try
                {
                    // Listing the folder only tests access (Mono reads no ACLs). Any failure here
                    // counts as an unreachable export folder.
                    _DirectoryInfo.GetFileSystemInfos();
                }
                catch
                {
                    // This call, unlike the others, has no null check, so a missing subscriber
                    // throws into the outer catch and reaches ProgramError.
                    ErrorOccurred(ErrorType.Exportdirectory,string.Format(@"Zugriff auf Sammelverzeichnis ""{0}"" für den Export nicht möglich.",  _COMP.AttachMentPath));
                    return Result;
                }
                
                // For example, C:\Att\ gives C:\Att\Datev_Export\20240101_120000...
                ExportDir = Path.Combine(_COMP.AttachMentPath, "Datev_Export", DirName);

                // An existing folder with the same timestamp name is reused without error.
                if (!Directory.Exists(ExportDir))
                {
                    try
                    {
                        DirectoryInfo _NewDir = Directory.CreateDirectory(ExportDir);
                        if(!_NewDir.Exists)
                        {
                            if(ErrorOccurred != null) ErrorOccurred(ErrorType.Exportdirectory,string.Format(@"Sammelverzeichnis {0} für den Export konnte nicht erstellt werden.",ExportDir));
                            return Result;
                        }
                    }
                    catch
                    {
                        if(ErrorOccurred != null) ErrorOccurred(ErrorType.Exportdirectory,string.Format(@"Sammelverzeichnis {0} für den Export konnte nicht erstellt werden.",ExportDir));                        
                        return Result;
                    }
                }
                Result = true;
            }
            catch (Exception ex)
            {
                ProgramError(ex);
            }
            return Result;
        }

        private void _TConf_Error(string arg1, string arg2)
        {
            try
            {
                // No null check here either; without a subscriber the exception is caught and
                // reported again through ProgramError.
                ErrorOccurred(ErrorType.ProgramFail, string.Format("{0} - {1}",arg1,arg2));
            }
            catch (Exception ex)
            {
                ProgramError(ex);
            }
        }

        /// <summary>
        /// Format Errors genereated by main routines
        /// </summary>
        private List<string> _FormatErrorList;

        private void AddFormatErrors(string ID, string Msg)
        {
            try
            {
                string FormatedMsg = string.Format("{0} - {1}", ID, Msg);
                _FormatErrorList.Add(FormatedMsg);
            }
            catch (Exception ex)
            {
                ProgramError(ex);
            }
        }   

        /// <summary>
        /// Logging and submitts results to the calling programm
        /// </summary>
        /// <param name="ex">the exception class of the fail</param>
        private void ProgramError(Exception ex)
        {
            if (ErrorOccurred != null)
            {
                // A depth of 2 skips this method and names the method that caught the exception.
                string Func = new Functions().GetCurrentFunctionName(2);
                ErrorOccurred(ErrorType.ProgramFail, string.Format("{0} - {1}, Msg: {2}", GetType().Name, Func, ex.ToString()));                
            }

            if (_Log != null) _Log.WriteError(ex, GetType().Name, 3);
        }
    }
}
