/*
 * Exports journal data from an SAP Business One company into a DATEV booking-batch
 * (Buchungsstapel) file, placed in a time-stamped folder under the company's attachments path. A
 * caller runs GetCounters first, which creates the shared B1Values with the date range and
 * fiscal-year start. DoExport then adds the adviser, client, account-length and currency settings,
 * builds the header and column types, and starts Worker asynchronously. Worker writes one line per
 * query row through Task_WriteFile and blocks on an auto-reset event until the writer reports its
 * file names. The completion callback then raises SendEndOfWork with Worker's result and that
 * list, and caught exceptions go to ErrorOccurred and the log.
 */
using static SAP_Datev_AdddOn.Configuration;
using System;
using System.Collections.Generic;
using System.IO;

using System.Security.AccessControl;
using System.Threading;

namespace SAP_Datev_AdddOn
{
    public class Export_OldData
    {
        public event Action<ErrorType, string> ErrorOccurred;
        public event Action<
            ReturnObject,           // Return Wert von DoExport,
            List<string>            // List der erzeugten Dateien.
            > SendEndOfWork;
        /// <summary>
        /// Kept so that TaskJournalEntries_Finish can call EndInvoke on the same delegate instance
        /// that DoExport started, which yields Worker's ReturnObject.
        /// </summary>
        private Func<string, string, ReturnObject> _MyDelegate_OldData;
        /// <summary>
        /// Starts unsignalled and resets itself after releasing one wait. Worker blocks on it until
        /// Writer_SendFileNames has stored the file list, so the list is set before SendEndOfWork
        /// is raised.
        /// </summary>
        private EventWaitHandle _Waiter = new EventWaitHandle(false, EventResetMode.AutoReset);

        private LogWriter _Log = null;
        private SAPbobsCOM.Company _COMP = null;
        private string[] _HeaderLine = null;
        /// <summary>
        /// Created only by GetCounters when its query returns a row. DoExport and Worker read and
        /// fill it, so GetCounters must have found data first, or the settings assignments in
        /// DoExport fail on null.
        /// </summary>
        private Configuration.B1Values _GUI_Values = null;
        private Types _CType = null;
        /// <summary>
        /// Row count from the head query; stays 0 when that query returns no rows or fails.
        /// </summary>
        private int _DataCount = 0;
        /// <summary>
        /// Filled from the writer's callback. It keeps its previous value, null at first, when
        /// Worker's query returns no rows, because no writer is created then.
        /// </summary>
        private List<string> _ListOfFiles = null;


        /// <summary>
        /// No ErrorOccurred handler can be attached before construction finishes, so a failure here
        /// is only logged, and only if _Log was already created.
        /// </summary>
        public Export_OldData(ref SAPbobsCOM.Company COMP)
        {
            try
            {
                _COMP = COMP;
                _Log = new LogWriter(_COMP.CompanyDB, new Assembly().ModuleName);
                _Log.Write("Start", GetType().Name);
            }
            catch (Exception ex)
            {
                this.ProgramError(ex);
            }
        }

        /// <summary>
        /// Returns the number of exportable rows, or 0 when the query finds none or throws, in
        /// which case _GUI_Values is not created.
        /// </summary>
        public int GetCounters()
        {
            try
            {
                var RSet = new Functions().GetRecordset(ref _COMP, Properties.Resources.SQL_OldData_HeadData);
                if (RSet.RecordCount > 0)
                {
                    this._GUI_Values = new B1Values();
                    RSet.MoveFirst();
                    // Only the first row is read; the query is expected to return one summary row.
                    this._DataCount = Convert.ToInt32(RSet.Fields.Item("Count").Value);
                    this._GUI_Values.DatumVon = Convert.ToDateTime(RSet.Fields.Item("From").Value);
                    this._GUI_Values.DatumBis = Convert.ToDateTime(RSet.Fields.Item("To").Value);
                    this._GUI_Values.Wirtschaftsjahrbeginn = Convert.ToDateTime(RSet.Fields.Item("WJ-Beginn").Value);
                }
            }
            catch (Exception ex)
            {
                this.ProgramError(ex);
            }
            return this._DataCount;
        }

        /// <summary>
        /// Returns the export directory path, or an empty string on early failure. The export
        /// itself goes on in the background after this returns, and its end is reported only
        /// through SendEndOfWork.
        /// </summary>
        public string DoExport()
        {
            var rtn = string.Empty;
            try
            {
                // Zielverzeichnis bestimmen.
                if (string.IsNullOrWhiteSpace(_COMP.AttachMentPath))
                {
                    ErrorOccurred?.Invoke(ErrorType.AttachmentFolderMissing, "Kein Anlagenverzeichnis vorhanden");
                    return rtn;
                }

                // The same stamp names the run folder and is passed to Worker for the subfolder
                // name, so all files of one run share it.
                var Dir_DatumAnsatz = DateTime.Now.ToString("yyyyMMdd_HHmmsss");
                if (!this.CreateDirectory(Dir_DatumAnsatz, out rtn))
                {
                    return rtn;
                }


                // Einstellungen der SETUP-Werte aus B1 lesen uns nach den "typischen" Feldern speichern.
                var RSet = new Functions().GetRecordset(ref _COMP, Properties.Resources.SQL_OldData_Settings);
                // Keys not listed here are ignored; if a key appears twice, the later row
                // overwrites the earlier value.
                if (RSet.RecordCount > 0)
                {
                    RSet.MoveFirst();
                    string Key = string.Empty;
                    while (!RSet.EoF)
                    {
                        Key = Convert.ToString(RSet.Fields.Item("U_Name").Value);
                        if (Key == "Beraternummer")
                        {
                            this._GUI_Values.Beraternummer = Convert.ToString(RSet.Fields.Item("U_Val").Value);
                        }
                        if (Key == "Firmennummer")
                        {
                            this._GUI_Values.Mandantennummer = Convert.ToString(RSet.Fields.Item("U_Val").Value);
                        }
                        if (Key == "Sachkontenlaenge")
                        {
                            this._GUI_Values.Sachkontennummernlaenge = Convert.ToString(RSet.Fields.Item("U_Val").Value);
                        }
                        if (Key == "Waehrung")
                        {
                            this._GUI_Values.WKZ = Convert.ToString(RSet.Fields.Item("U_Val").Value);
                        }
                        RSet.MoveNext();
                    }
                }

                // Exportierbare Dateien generieren.
                var ExpFiles = new Export_HeaderLine(ref _Log);
                // The header is built once and handed to the writer, which uses it for the files
                // it creates.
                this._HeaderLine = ExpFiles.Create(FileType.Buchungsstapel, this._GUI_Values);
                var ExpType = new ExportTypes();
                ExpType.Debitoren = false;
                ExpType.Kreditoren = false;
                ExpType.Kontobeschriftungen = false;
                // Only the booking batch is enabled, so GenerateTypes sets up just the column
                // types that Worker reads from _CType.Buchungsstapel.
                ExpType.Stapeldetails = new ExportTypes.Buchungsstapel(true);
                this._CType = new Types(ref _Log);
                this._CType.GenerateTypes(ExpType, this._GUI_Values, ref _COMP, true);

                // Datentransfer in Task starten.
                System.AsyncCallback Task_Back = new AsyncCallback(this.TaskJournalEntries_Finish);
                this._MyDelegate_OldData = new Func<string, string, ReturnObject>(Worker);
                // rtn, the created directory, becomes Worker's ExportDirectory, and the stamp
                // becomes DateForFiles. Files therefore land in
                // AttachMentPath\Datev_Export\<stamp>\EXTF_Buchungsstapel_<stamp>.
                this._MyDelegate_OldData.BeginInvoke(rtn, Dir_DatumAnsatz, Task_Back, null);
            }
            catch (Exception ex)
            {
                this.ProgramError(ex);
            }
            return rtn;
        }

        /// <summary>
        /// Runs on a background thread. With no rows it returns at once with ExportedLines 0 and
        /// SubFolder unset, without waiting on _Waiter.
        /// </summary>
        private ReturnObject Worker(string ExportDirectory, string DateForFiles)
        {
            ReturnObject rtn = new ReturnObject();
            rtn.ExportedLines = 0;

            try
            {

                var RSet = new Functions().GetRecordset(ref _COMP, Properties.Resources.SQL_OldData_GetData);
                if (RSet.RecordCount > 0)
                {
                    RSet.MoveFirst();
                    var WriterForFiles = new List<string[]>();

                    rtn.SubFolder = $"EXTF_Buchungsstapel_{DateForFiles}";
                    var Writer = new Task_WriteFile(
                        ExportType.Buchungsstapel,
                        Path.Combine(ExportDirectory, rtn.SubFolder),
                        _HeaderLine,
                        this._CType.Buchungsstapel.Description);
                    Writer.SendFileNames += Writer_SendFileNames;

                    while (!RSet.EoF)
                    {
                        var DZ = new DatevLine(ref _Log, this._CType.Buchungsstapel, this._GUI_Values);
                        var Amount = Convert.ToDecimal(RSet.Fields.Item("Amount").Value);
                        // The amount is written unsigned and the sign goes into the debit/credit
                        // field: -125.50 becomes 125.50 with 'H', while 0 and positive amounts
                        // keep 'S'.
                        var SH = 'S';
                        if (Amount < 0)
                        {
                            Amount = Amount * -1;
                            SH = 'H';
                        }
                        var DatumFaell = Convert.ToString(RSet.Fields.Item("Datum_Faellig").Value);
                        // An empty due date leaves field 12 unset. Otherwise it is parsed with the
                        // German culture and written as six digits: day, month, two-digit year.
                        if (!string.IsNullOrWhiteSpace(DatumFaell))
                        {
                            var DatumF = Convert.ToDateTime(RSet.Fields.Item("Datum_Faellig").Value, new Configuration.File().CultureDE);
                            DZ.SetValue(DatumF.ToString("ddMMyy"), 12);
                        }
                        DZ.SetValue(Amount, 1);
                        DZ.SetValue(SH, 2);
                        DZ.SetValue(RSet.Fields.Item("BookKey").Value, 9);
                        DZ.SetValue(RSet.Fields.Item("Account").Value, 7);
                        DZ.SetValue(RSet.Fields.Item("ContraAcct").Value, 8);
                        DZ.SetValue(RSet.Fields.Item("Ursprung").Value, 11);
                        DZ.SetValue(RSet.Fields.Item("Datum").Value, 10);
                        DZ.SetValue(RSet.Fields.Item("Bemerkung").Value, 14);
                        DZ.SetValue(RSet.Fields.Item("Dim1").Value, 37);
                        WriterForFiles.Add(DZ.ThisLine);
                        RSet.MoveNext();
                        // MoveNext runs before this call so that EoF tells the writer whether this
                        // row was the last.
                        Writer.WriteLine(WriterForFiles, RSet.EoF);

                        rtn.ExportedLines++;
                        // Cleared so each WriteLine call receives exactly one line.
                        WriterForFiles.Clear();
                    }
                    // Worker waits here for the file names from the writer, so
                    // TaskJournalEntries_Finish does not run before _ListOfFiles is set.
                    this._Waiter.WaitOne();
                }
            }
            catch (Exception ex)
            {
                this.ProgramError(ex);
            }
            return rtn;
        }


        /// <summary>
        /// Called by the writer with the names of the files it produced. It stores them and
        /// releases the wait in Worker.
        /// </summary>
        private void Writer_SendFileNames(List<string> obj)
        {
            try
            {
                _ListOfFiles = obj;
                _Waiter.Set();
            }
            catch (Exception ex)
            {
                this.ProgramError(ex);
            }
        }

        /// <summary>
        /// Runs as the async callback once Worker returns. EndInvoke returns Worker's result, whose
        /// own exceptions Worker has already caught and reported.
        /// </summary>
        private void TaskJournalEntries_Finish(IAsyncResult AR)
        {
            try
            {
                // Rückgabewert = Delegateaufruf
                var Ret_Value = _MyDelegate_OldData.EndInvoke(AR);
                SendEndOfWork?.Invoke(Ret_Value, _ListOfFiles);
            }
            catch (Exception ex)
            {
                this.ProgramError(ex);
            }
        }
        /// <summary>
        /// Returns true with ExportDir set to the run folder. If the access check fails, ExportDir
        /// stays empty. If creation fails, ExportDir already holds the path, so DoExport returns
        /// that path even though the export did not start.
        /// </summary>
        private bool CreateDirectory(string DirName, out string ExportDir)
        {
            var rtn = false;
            ExportDir = string.Empty;
            try
            {
                // Ordner für Exportdateien immer im Anlagenverzeichnis unter Datev_Export erstellen.
                var Dir = new DirectoryInfo(_COMP.AttachMentPath);
                try
                {
                    // The call only checks that the attachments folder can be read (Mono reads no
                    // ACLs), and any failure is reported as an access error.
                    Dir.GetFileSystemInfos();
                }
                catch
                {
                    ErrorOccurred(ErrorType.Exportdirectory, $"Zugriff auf Sammelverzeichnis \"{_COMP.AttachMentPath}\" für den Export nicht möglich.");
                    return rtn;
                }

                // e.g. "C:\\Att\\" gives "C:\\Att\\Datev_Export\\20240101_120000".
                ExportDir = Path.Combine(_COMP.AttachMentPath, "Datev_Export", DirName);
                // An existing folder with the same name is reused without error.
                if (!Directory.Exists(ExportDir))
                {
                    // Ordner unter Anlagen für den Export kreieren.
                    var DInfo = Directory.CreateDirectory(ExportDir);
                    // Directory.CreateDirectory returns a DirectoryInfo, and this checks its
                    // Exists flag before the folder is accepted.
                    if (!DInfo.Exists)
                    {
                        ErrorOccurred?.Invoke(ErrorType.Exportdirectory, $"Sammelverzeichnis {ExportDir} für den Export konnte nicht erstellt werden.");
                        return rtn;
                    }
                }
                rtn = true;
            }
            catch (Exception ex)
            {
                this.ProgramError(ex);
            }
            return rtn;
        }

        /// <summary>
        /// Forwards two text parts as one ProgramFail message, joined with " - ".
        /// </summary>
        private void _TConf_Error(string arg1, string arg2)
        {
            try
            {
                ErrorOccurred(ErrorType.ProgramFail, $"{arg1} - {arg2}");
            }
            catch (Exception ex)
            {
                this.ProgramError(ex);
            }
        }

        /// <summary>
        /// Raises ErrorOccurred only when a handler is attached and writes to the log only when it
        /// exists, so an error with neither is dropped. The depth arguments 2 and 3 are passed to
        /// the helper calls as they stand.
        /// </summary>
        private void ProgramError(Exception ex)
        {
            if (ErrorOccurred != null)
            {
                var Methode = new Functions().GetCurrentFunctionName(2);
                ErrorOccurred(ErrorType.ProgramFail, $"{GetType().Name} - {Methode}, Msg: {ex.ToString()}");
            }
            if (_Log != null)
            {
                _Log.WriteError(ex, GetType().Name, 3);
            }
        }
    }
}
