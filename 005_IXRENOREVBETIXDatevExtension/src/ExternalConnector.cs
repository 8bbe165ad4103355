/*
 * Runs one export of the SAP_Datev_AdddOn engine for an SAP Business One wizard form and stores
 * every result the engine reports in user tables. CallCountFunction and CallExportFunction start
 * the engine. It reports back through four handlers: ExportCountersEvent gives the expected
 * counts, ExportTaskState gives batches of per-item results, ExportEndOfWork gives the written
 * files per export type, and ExportErrorOccurred gives failures. Batches go into one queue per
 * type. SaveAccounts, SaveJournals and SavePartners empty those queues on background tasks with
 * SQL inserts, and CalculateProgressBar moves the form's bar as they go. When the last selected
 * type ends, ExportEndOfWork waits for the queues to empty, writes a Log.txt summary, records each
 * file as an attachment row and hands the form back to the wizard. The shared flag
 * bExceptionThrown, set by any failure, makes the waits, handlers and save loops give up.
 */
using SAP_Datev_AdddOn;
using SAPbouiCOM;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace IXRENOR.EVBETIX.DatevExtension
{
    partial class ExternalConnector
    {
        /// <summary>
        /// The EVBETIX connection references are read through the entry object on every access, so this
        /// property always reflects the entry's current reference.
        /// </summary>
        private ISBORef evbetixRef
        {
            get
            {
                return evbetixEntry.evbetixRef;
            }
        }
        /// <summary>
        /// Engine object used by GetCounters, DoExport and SetExportFlag. FinishRun uses it without
        /// calling InitializeConnector itself.
        /// </summary>
        SAP_Datev_AdddOn.Export oExport;
        Form oForm;
        DatevRun CurrentDatevRun;

        /// <summary>
        /// True from the start of CallExportFunction until the run ends or the engine reports an
        /// error. While it is true, a count request returns at once, and arriving counts are
        /// neither written into the form nor used to enable the finish button.
        /// </summary>
        internal bool bExportStarted;
        bool bSetCountersToForm;

        /// <summary>
        /// Expected totals per type, set by ExportCountersEvent. Their sum is the denominator of
        /// the progress percentage in CalculateProgressBar.
        /// </summary>
        internal int iExpectedAccounts;
        internal int iExpectedPartners;
        internal int iExpectedJournals;

        /// <summary>
        /// Results handled so far per type. Each is raised in the finally block of its save loop,
        /// so a result whose insert failed still counts toward progress.
        /// </summary>
        int iActualAccounts;
        int iActualPartners;
        int iActualJournals;

        /// <summary>
        /// Set as each type's count arrives. CallExportFunction polls all three before it calls
        /// DoExport, and in count mode the finish button is enabled once all three are set.
        /// </summary>
        bool bCounterFinishedAccounts;
        bool bCounterFinishedPartners;
        bool bCounterFinishedJournals;

        /// <summary>
        /// Pending results per type. ExportTaskState appends to them and the matching save loop
        /// takes items from the front. ExportEndOfWork waits until all three are empty before it
        /// builds the log.
        /// </summary>
        List<ProcessInformation> oProcessAccounts = new List<ProcessInformation>();
        List<ProcessInformation> oProcessPartners = new List<ProcessInformation>();
        List<ProcessInformation> oProcessJournals = new List<ProcessInformation>();

        /// <summary>
        /// Results already written to the database, kept only for the per-level summary that
        /// SaveAttachments writes to Log.txt.
        /// </summary>
        List<ProcessInformation> oLogAccounts = new List<ProcessInformation>();
        List<ProcessInformation> oLogPartners = new List<ProcessInformation>();
        List<ProcessInformation> oLogJournals = new List<ProcessInformation>();

        /// <summary>
        /// True while a type selected for the run has not yet reported end of work. A save loop
        /// keeps polling an empty queue while its flag is true. Types that were not selected start
        /// as false, so they never hold up the end check.
        /// </summary>
        bool bExportAccountsStarted;
        bool bExportPartnersStarted;
        bool bExportJournalsStarted;
        /// <summary>
        /// Makes sure the closing steps in ExportEndOfWork run only once per export, even if
        /// several types end at nearly the same moment.
        /// </summary>
        bool bRunEnded;

        /// <summary>
        /// Files reported by the engine plus the log file. SaveAttachments turns each one into a
        /// row of the attachment table.
        /// </summary>
        List<Attachment> sAttachments = new List<Attachment>();

        /// <summary>
        /// dtStart is taken after all counts have arrived, dtEnd when the last type ends and
        /// dtSaved when the queues are empty. The start and end times give the duration printed in
        /// Log.txt.
        /// </summary>
        DateTime dtStart = DateTime.MinValue;
        DateTime dtEnd = DateTime.MinValue;
        DateTime dtSaved = DateTime.MinValue;

        /// <summary>
        /// Running row numbers for the six child tables, one per type and table. Each insert uses
        /// counter + 1 as LineId and the counter as VisOrder, so the first row gets LineId 1 and
        /// VisOrder 0.
        /// </summary>
        int iLineIdAccounts;
        int iLineIdPartners;
        int iLineIdJournals;
        int iLineIdAccountErrors;
        int iLineIdPartnerErrors;
        int iLineIdJournalErrors;

        /// <summary>
        /// Directory returned by DoExport. It is the first choice of location for Log.txt.
        /// </summary>
        string sCurrentExportPath = "";

        /// <summary>
        /// Set by any caught exception or by an engine error report. Once set, the counter wait and
        /// queue wait end early, the engine handlers drop their input, the save loops return and
        /// SaveAttachments writes nothing.
        /// </summary>
        bool bExceptionThrown;

        private EVBETIXEntry evbetixEntry;

        /// <summary>
        /// Keeps the entry object, which supplies the wizard form, the database connector, logging,
        /// translations and the connection references used throughout.
        /// </summary>
        public ExternalConnector(EVBETIXEntry oEntry)
        {
            this.evbetixEntry = oEntry;
        }

        /// <summary>
        /// Count-only mode. This asks the export component for the expected counts. If bSetToForm
        /// is true, ExportCountersEvent writes each count into the form fields as it arrives. The
        /// "next" button stays disabled until SetFinishButton is called once all three counts are
        /// in. Counts and exports share the engine (its configuration is static), so they run one
        /// at a time; a count that comes while an export runs is left out, as it would replace the
        /// export's engine and subscribe its events a second time (every result saved twice).
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void CallCountFunction(Form oForm, DatevRun currentDatevRun, bool bSetToForm)
        {
            // An export in progress is left undisturbed. Because of the Synchronized attribute the
            // whole method holds the instance lock, so it never overlaps CallExportFunction.
            if (this.bExportStarted) return;
            this.bExportStarted = false;
            this.bSetCountersToForm = bSetToForm;
            this.oForm = oForm;
            this.CurrentDatevRun = currentDatevRun;
            // Stays disabled until ExportCountersEvent has seen all three counts and calls
            // SetFinishButton.
            this.oForm.Items.Item("next").Enabled = false;

            // The three count fields are reset to 0 so they do not keep showing a previous count
            // while the new values arrive one by one.
            this.oForm.DataSources.UserDataSources.Item("4cust").ValueEx = "0";
            this.oForm.DataSources.UserDataSources.Item("4jour").ValueEx = "0";
            this.oForm.DataSources.UserDataSources.Item("4glacc").ValueEx = "0";
            this.oForm.Items.Item("next").Enabled = false;

            try
            {
                // In count mode a failure is only written to the log and flagged. Nothing is shown
                // on the status bar, unlike in the export path.
                InitializeConnector();
                this.oExport.GetCounters();
            }
            catch (System.Exception Ex)
            {
                this.bExceptionThrown = true;
                this.evbetixEntry.LogOnly(LogType.Error, "CallCountFunction" + Ex.Message);
            }

        }

        /// <summary>
        /// Starts a full export. It resets all per-run state, requests the counts, waits until all
        /// three have arrived, clears the run's child tables and calls DoExport. Results keep
        /// arriving afterwards through the handlers. The instance lock taken by this attribute is
        /// the same monitor that ExportEndOfWork takes with lock(this). If that handler runs on
        /// another thread while this method is still inside DoExport, its end check waits until
        /// this method returns.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void CallExportFunction(Form oForm, DatevRun currentDatevRun)
        {
            this.evbetixRef.EVBETIX_Application.StatusBar.SetText(this.evbetixEntry.GetTranslationMessage("Exportlauf wurde gestartet ..."), SAPbouiCOM.BoMessageTime.bmt_Long, SAPbouiCOM.BoStatusBarMessageType.smt_Warning);

            this.oForm = oForm;
            // Set before the counts are requested, so ExportCountersEvent neither writes them into
            // the form nor enables the finish button during an export.
            this.bExportStarted = true;
            this.bSetCountersToForm = false;
            this.oForm = oForm;
            this.CurrentDatevRun = currentDatevRun;

            this.iActualAccounts = 0;
            this.iActualPartners = 0;
            this.iActualJournals = 0;

            // A type not selected in the run starts as already ended, and partners cover customers
            // and suppliers together. For example, with only GLAccounts selected, only the
            // accounts flag is true, so the end of the accounts work alone ends the run.
            this.bExportAccountsStarted = currentDatevRun.GLAccounts;
            this.bExportPartnersStarted = currentDatevRun.Customers || currentDatevRun.Suppliers;
            this.bExportJournalsStarted = currentDatevRun.JournalEntries;
            this.bRunEnded = false;

            // New lists for each run, so results from an earlier run on this instance are neither
            // saved again nor counted in this summary.
            this.oProcessAccounts = new List<ProcessInformation>();
            this.oProcessPartners = new List<ProcessInformation>();
            this.oProcessJournals = new List<ProcessInformation>();

            this.oLogAccounts = new List<ProcessInformation>();
            this.oLogJournals = new List<ProcessInformation>();
            this.oLogPartners = new List<ProcessInformation>();

            this.sAttachments = new List<Attachment>();

            // Row numbering restarts at 0 for each run. The run's child rows are cleared below
            // before the engine writes any new ones.
            this.iLineIdAccounts = 0;
            this.iLineIdPartners = 0;
            this.iLineIdJournals = 0;
            this.iLineIdAccountErrors = 0;
            this.iLineIdPartnerErrors = 0;
            this.iLineIdJournalErrors = 0;

            try
            {
                InitializeConnector();
                this.oExport.GetCounters();

                // Polls every 200 ms until every count is in, because the expected totals must be
                // known before progress can be computed. Only an engine error ends the wait early;
                // otherwise it has no time limit.
                while (!(bCounterFinishedAccounts && bCounterFinishedJournals && bCounterFinishedPartners))
                {
                    if (this.bExceptionThrown)
                    {
                        break;
                    }
                    Thread.Sleep(200);
                }

                this.dtStart = DateTime.Now;

                if (!this.bExceptionThrown)
                {
                    // Rows from an earlier export of this run are removed first, so the new rows,
                    // numbered again from LineId 1, are the only ones stored for the run.
                    this.evbetixEntry.subUDOConnector.ClearChildTables(this.CurrentDatevRun.DocEntry.Value);
                    // The returned path is kept for SaveAttachments, which writes Log.txt into
                    // that directory.
                    this.sCurrentExportPath = this.oExport.DoExport();
                }

                // Engine errors do not throw here; they only set the flag, either during the count
                // wait or inside DoExport. This check reports them on the status bar.
                if (this.bExceptionThrown)
                {
                    this.evbetixRef.EVBETIX_Application.StatusBar.SetText(evbetixEntry.GetTranslationMessage("Fehler bei Ausführung!"), SAPbouiCOM.BoMessageTime.bmt_Short, SAPbouiCOM.BoStatusBarMessageType.smt_Error);
                }
            }
            catch (System.Exception ex)
            {

                this.bExceptionThrown = true;
                this.evbetixRef.EVBETIX_Application.StatusBar.SetText(this.evbetixEntry.GetTranslationMessage("Fehler bei Ausführung: ") + ex.Message, SAPbouiCOM.BoMessageTime.bmt_Short, SAPbouiCOM.BoStatusBarMessageType.smt_Error);
                this.evbetixEntry.LogOnly(LogType.Error, "CallCountFunction" + ex.Message);
            }

        }

        /// <summary>
        /// Sets oForm and CurrentDatevRun, then returns unchanged whatever the engine's
        /// SetExportFlag reports. bReturnValue starts as true but is always replaced by that
        /// result.
        /// </summary>
        internal bool FinishRun(Form oForm, DatevRun currentDatevRun)
        {
            bool bReturnValue = true;
            this.CurrentDatevRun = currentDatevRun;
            this.oForm = oForm;

            bReturnValue = this.oExport.SetExportFlag();
            return bReturnValue;

        }

        //Call by DATEV AddOn
        private void ExportTaskState(ExportType arg1, TaskState arg2, int arg3, System.Collections.Generic.List<ProcessInformation> arg4)
        {
            // After an error, further result batches are dropped rather than queued.
            if (this.bExceptionThrown)
            {
                return;
            }
            // The save loops run until the type's end of work, which the engine raises only after
            // this callback has returned, so each loop runs on its own task.
            switch (arg1)
            {
                case ExportType.Debitor_Kreditor:
                    // Both customers and suppliers arrive as ExportType.Debitor_Kreditor and share one
                    // partner queue.
                    lock (this.oProcessPartners)
                    {
                        this.oProcessPartners.AddRange(arg4);
                    }

                    if (arg2 == TaskState.Finish)
                    {
                        System.Threading.Tasks.Task.Factory.StartNew(SavePartners);
                    }
                    break;
                case ExportType.Kontenbeschriftung:
                    this.oProcessAccounts.AddRange(arg4);

                    if (arg2 == TaskState.Finish)
                    {
                        System.Threading.Tasks.Task.Factory.StartNew(SaveAccounts);
                    }
                    break;
                case ExportType.Buchungsstapel:
                    this.oProcessJournals.AddRange(arg4);

                    if (arg2 == TaskState.Finish)
                    {
                        System.Threading.Tasks.Task.Factory.StartNew(SaveJournals);
                    }
                    break;
                default:
                    break;
            }
        }

        //Call by DATEV AddOn
        private void ExportEndOfWork(ExportType arg1, System.Collections.Generic.List<string> arg2, System.Boolean arg3, System.Int32 arg4)
        {
            // Clearing a type's started flag lets its save loop exit once its queue is empty, and
            // it counts toward the end-of-run check below.
            switch (arg1)
            {
                case ExportType.Debitor_Kreditor:
                    this.bExportPartnersStarted = false;

                    // The file paths of a type become attachments only when arg3 is true. With
                    // false, the paths are passed in but not recorded.
                    if (arg3)
                    {
                        foreach (string k in arg2)
                        {
                            this.sAttachments.Add(new Attachment()
                            {
                                Path = k,
                                Type = DatevAttachmentType.CustomersFile
                            });
                        }
                    }
                    break;
                case ExportType.Kontenbeschriftung:
                    this.bExportAccountsStarted = false;

                    if (arg3)
                    {
                        foreach (string k in arg2)
                        {
                            this.sAttachments.Add(new Attachment()
                            {
                                Path = k,
                                Type = DatevAttachmentType.GLAccountsFile
                            });
                        }
                    }

                    break;
                case ExportType.Buchungsstapel:
                    this.bExportJournalsStarted = false;

                    if (arg3)
                    {
                        foreach (string path in arg2)
                        {
                            this.sAttachments.Add(new Attachment()
                            {
                                Path = path,
                                Type = DatevAttachmentType.JournalEntriesFile
                            });
                        }
                    }
                    break;
                default:
                    break;
            }

            // All selected types have ended. Wait until the Save loops have written every queued
            // result before the log is built, otherwise the summary would miss entries.
            // The types end on their own threads: only the one that sees them all ended first finishes the run.
            bool bLast;
            // This is the same monitor that the Synchronized attribute takes on CallCountFunction
            // and CallExportFunction, so the check also waits while either of those methods is
            // running.
            lock (this)
            {
                // Example: accounts and journals are selected and journals end first; accounts are
                // still started, so bLast is false. When accounts end, all flags are false and
                // bRunEnded is still false, so bLast is true. bRunEnded is then set, and any later
                // end call does nothing.
                bLast = !this.bRunEnded && !this.bExportPartnersStarted && !this.bExportAccountsStarted && !this.bExportJournalsStarted;
                if (bLast) this.bRunEnded = true;
            }
            if (bLast)
            {
                this.dtEnd = DateTime.Now;
                // Polls every 500 ms until all three queues are empty or an error is flagged.
                // After an error, SaveAttachments returns without writing the log or any
                // attachment rows.
                while (!(this.bExceptionThrown || (this.oProcessAccounts.Count.Equals(0) && this.oProcessJournals.Count.Equals(0) && this.oProcessPartners.Count.Equals(0))))
                {
                    Thread.Sleep(500);
                }

                this.dtSaved = DateTime.Now;

                // Cleared before the form is refreshed, so a later count request is accepted again
                // and the wizard no longer treats the run as working.
                this.bExportStarted = false;
                this.evbetixEntry.subWizardForm.bCurrentRunIsWorking = false;

                // One more recalculation after every result has been saved. It uses the final
                // totals even when the last save fell below the 5-point update step.
                this.CalculateProgressBar();

                // Writes Log.txt and the attachment rows before GetExistingDatevRun loads the run
                // into the form.
                this.SaveAttachments();

                this.evbetixEntry.subUDOConnector.GetExistingDatevRun(this.oForm, this.CurrentDatevRun.DocEntry.Value);

                // The "next" button is reused as the closing button with a new caption.
                Button ButtonCancel = (Button)this.oForm.Items.Item("next").Specific;
                ButtonCancel.Caption = this.evbetixEntry.GetTranslationValue("&Beenden");

                this.evbetixEntry.subWizardForm.SetButtons(this.oForm, true);
                this.evbetixEntry.subWizardForm.SetFolders(this.oForm, true);

                this.evbetixEntry.subWizardForm.CurrentDatevRun.ExportDone = true;
                this.evbetixEntry.subWizardForm.FillOverviewPane(this.oForm);

                // The form's UniqueID is added to sCheckFolderUids only once, however many runs
                // finish on the same form.
                if (!this.evbetixEntry.subWizardForm.sCheckFolderUids.Contains(this.oForm.UniqueID))
                {
                    this.evbetixEntry.subWizardForm.sCheckFolderUids.Add(this.oForm.UniqueID);
                }

                this.evbetixRef.EVBETIX_Application.StatusBar.SetText(this.evbetixEntry.GetTranslationMessage("Exportlauf wurde beendet."), SAPbouiCOM.BoMessageTime.bmt_Short, SAPbouiCOM.BoStatusBarMessageType.smt_Success);
            }
        }

        //Call by DATEV AddOn
        private void ExportErrorOccurred(ErrorType arg1, System.String arg2)
        {
            // An error type not listed below leaves the heading empty, so an empty text is logged
            // and shown.
            string sErrorHead = "";
            switch (arg1)
            {
                case ErrorType.ProgramFail:
                    sErrorHead = string.Format("Die DATEV Schnittstelle hat einen Programmfehler ausgelöst: {0}", arg2);
                    break;
                case ErrorType.Exportdirectory:
                    sErrorHead = string.Format("Die DATEV Schnittstelle hat einen Verzeichnisfehler ausgelöst: {0}", arg2);
                    break;
                case ErrorType.NothingToDo:
                    sErrorHead = string.Format("Die DATEV Schnittstelle hat einen Leerlauffehler ausgelöst: {0}", arg2);
                    break;
                case ErrorType.GetCounterNotExecuted:
                    sErrorHead = string.Format("Die DATEV Schnittstelle hat einen Verzeichnisfehler ausgelöst: {0}", arg2);
                    break;
                default:
                    break;
            }

            // This flag ends the waits in CallExportFunction and ExportEndOfWork, stops each save
            // loop at its next pass and makes ExportTaskState and ExportCountersEvent ignore later
            // calls.
            this.bExceptionThrown = true;
            this.bExportStarted = false;
            this.evbetixEntry.subWizardForm.bCurrentRunIsWorking = false;
            this.evbetixEntry.subWizardForm.SetButtons(this.oForm, true);

            this.evbetixEntry.LogOnly(LogType.Error, sErrorHead);

            // Shows the heading in a message box with a single button, after the form's buttons
            // have been enabled again.
            this.evbetixRef.EVBETIX_Application.MessageBox(sErrorHead, 1, "", "", "");
        }

        //Call by DATEV AddOn
        private void ExportCountersEvent(ExportType arg1, System.Int32 arg2)
        {
            // After an error, counts are ignored. A count flag that was never set then leaves the
            // wait in CallExportFunction to the error flag.
            if (this.bExceptionThrown)
            {
                return;
            }
            switch (arg1)
            {
                case ExportType.Debitor_Kreditor:
                    this.iExpectedPartners = arg2;
                    this.bCounterFinishedPartners = true;

                    break;

                case ExportType.Buchungsstapel:
                    this.iExpectedJournals = arg2;
                    this.bCounterFinishedJournals = true;
                    break;

                case ExportType.Kontenbeschriftung:
                    this.iExpectedAccounts = arg2;
                    this.bCounterFinishedAccounts = true;
                    break;
                default:
                    break;
            }

            // Counts reach the form only in count mode with bSetToForm. Partners go to "4cust",
            // accounts to "4glacc" and journals to "4jour".
            if (!this.bExportStarted && this.bSetCountersToForm)
            {
                switch (arg1)
                {
                    case ExportType.Debitor_Kreditor:
                        this.oForm.DataSources.UserDataSources.Item("4cust").ValueEx = arg2.ToString();
                        break;
                    case ExportType.Kontenbeschriftung:
                        this.oForm.DataSources.UserDataSources.Item("4glacc").ValueEx = arg2.ToString();
                        break;
                    case ExportType.Buchungsstapel:
                        this.oForm.DataSources.UserDataSources.Item("4jour").ValueEx = arg2.ToString();
                        break;
                    default:
                        break;
                }
            }

            // Once all three flags are set, every further count event outside an export calls
            // SetFinishButton again.
            if (this.bCounterFinishedPartners && this.bCounterFinishedJournals && this.bCounterFinishedAccounts && !this.bExportStarted)
            {
                this.evbetixEntry.subWizardForm.SetFinishButton(this.oForm);
            }
        }

        /// <summary>
        /// Returns "" for null. Otherwise it doubles each single quote so the text fits inside a
        /// quoted SQL literal, and replaces square brackets with braces. Example: a'[b] becomes
        /// a''{b}. It also formats the Log.txt lines, where the doubled quotes and braces appear as
        /// written.
        /// </summary>
        string ReplaceSigns(object oValue)
        {
            if (oValue == null)
            {
                return "";
            }

            string sValue = oValue.ToString();

            //Replace Single Quotes
            sValue = sValue.Replace("'", "''");

            //Replace opening square Bracket
            sValue = sValue.Replace("[", "{");

            //Replace closing square bracket
            sValue = sValue.Replace("]", "}");

            return sValue;
        }

        /// <summary>
        /// Returns "" for null and otherwise only doubles single quotes; brackets are kept.
        /// Example: ab'c becomes ab''c. It is used for ids, the user name and the client name
        /// inside SQL literals.
        /// </summary>
        string EscapeQuotes(object oValue)
        {
            if (oValue == null)
            {
                return "";
            }

            return oValue.ToString().Replace("'", "''");
        }

        /// <summary>
        /// Empties the accounts queue into the database until the accounts type has ended and
        /// nothing is pending. It is started by ExportTaskState on its own task and stops as soon
        /// as an error is flagged.
        /// </summary>
        private void SaveAccounts()
        {
            if (this.bExceptionThrown)
            {
                return;
            }
            // The loop continues while accounts are still being exported, even with an empty
            // queue, because more batches may still arrive.
            while (this.bExportAccountsStarted || this.oProcessAccounts.Count > 0)
            {
                if (this.bExceptionThrown)
                {
                    return;
                }
                // When the queue is empty it sleeps 200 ms before checking again.
                if (this.oProcessAccounts.Count.Equals(0))
                {
                    Thread.Sleep(200);
                }
                else
                {
                    // The item stays at the front of the queue until the finally block removes it,
                    // so the queue count also covers the row being written. ExportEndOfWork relies
                    // on that count.
                    ProcessInformation oProcess = (ProcessInformation)this.oProcessAccounts.First();
                    try
                    {
                        string sCommand = "";
                        // Info results go to the lines table. Warnings and errors go to the error
                        // table with U_CONFIRM 'N' and U_TYPE 'E' for errors, otherwise 'W'.
                        if (oProcess.Level == InformationLevel.Info)
                        {
                            sCommand = string.Format(@"INSERT INTO dbo.[{0}]
                 ([DocEntry]
                 ,[LineId]
                 ,[VisOrder]
                 ,[Object]
                 ,[U_INTACCOUNT]
                 ,[U_TEXT]
                 ,[U_DETAIL])
              VALUES
                  ({1}
                  ,{2}
                  ,{3}
                  ,'SAPDATEVRUN'
                  ,'{4}'
                  ,'{5}'
                  ,'{6}')", "@SAPDATEVLINES2", this.CurrentDatevRun.DocEntry.Value, iLineIdAccounts + 1, iLineIdAccounts, this.EscapeQuotes(oProcess.Id), this.ReplaceSigns(oProcess.Msg), this.ReplaceSigns(oProcess.InnerMsg));
                            // The counter is raised before the insert runs, so a failed insert
                            // still uses up its LineId. For example, a failure at LineId 3 makes
                            // the next row LineId 4.
                            this.iLineIdAccounts += 1;
                        }
                        else
                        {
                            sCommand = string.Format(@"INSERT INTO dbo.[{0}]
                 ([DocEntry]
                 ,[LineId]
                 ,[VisOrder]
                 ,[Object]
                 ,[U_CONFIRM]
                 ,[U_INTACCOUNT]
                 ,[U_TEXT]
                 ,[U_DETAIL]
                 ,[U_TYPE])
              VALUES
                  ({1}
                  ,{2}
                  ,{3}
                  ,'SAPDATEVRUN'
                  ,'N'
                  ,'{4}'
                  ,'{5}'
                  ,'{6}'
                  ,'{7}')", "@SAPDATEVERROR2", this.CurrentDatevRun.DocEntry.Value, iLineIdAccountErrors + 1, iLineIdAccountErrors, this.EscapeQuotes(oProcess.Id), ReplaceSigns(oProcess.Msg), ReplaceSigns(oProcess.InnerMsg), oProcess.Level == InformationLevel.Error ? "E" : "W");
                            this.iLineIdAccountErrors += 1;
                        }

                        this.evbetixRef.evbetixDI.EVBETIXExecuteCommand(sCommand);
                    }
                    catch (System.Exception ex)
                    {
                        // A failed insert is only logged. The finally block still counts the item,
                        // moves it to the log list and removes it from the queue, so the loop
                        // never stalls on one item.
                        this.evbetixEntry.LogOnly(LogType.Error, "SaveAccounts:" + ex.Message);
                    }
                    finally
                    {
                        // Progress and the summary count every handled result, whether or not its
                        // row was stored.
                        this.iActualAccounts += 1;

                        this.oLogAccounts.Add(oProcess);
                        this.oProcessAccounts.Remove(oProcess);
                        this.CalculateProgressBar();
                    }
                }
            }
        }

        private void SaveJournals()
        {
            if (this.bExceptionThrown)
            {
                return;
            }
            while (this.bExportJournalsStarted || this.oProcessJournals.Count > 0)
            {
                if (this.bExceptionThrown)
                {
                    return;
                }
                if (this.oProcessJournals.Count.Equals(0))
                {
                    Thread.Sleep(200);
                }
                else
                {
                    ProcessInformation oProcess = this.oProcessJournals.First();
                    try
                    {
                        string sCommand = "";
                        if (oProcess.Level == InformationLevel.Info)
                        {
                            sCommand = string.Format(@"INSERT INTO dbo.[{0}]
                 ([DocEntry]
                 ,[LineId]
                 ,[VisOrder]
                 ,[Object]
                 ,[U_JOURNALENTRY]
                 ,[U_TEXT]
                 ,[U_DETAIL])
              VALUES
                  ({1}
                  ,{2}
                  ,{3}
                  ,'SAPDATEVRUN'
                  ,'{4}'
                  ,'{5}'
                  ,'{6}')", "@SAPDATEVLINES", this.CurrentDatevRun.DocEntry.Value, iLineIdJournals + 1, iLineIdJournals, this.EscapeQuotes(oProcess.Id), ReplaceSigns(oProcess.Msg), ReplaceSigns(oProcess.InnerMsg));
                            this.iLineIdJournals += 1;
                        }
                        else
                        {
                            sCommand = string.Format(@"INSERT INTO dbo.[{0}]
                 ([DocEntry]
                 ,[LineId]
                 ,[VisOrder]
                 ,[Object]
                 ,[U_CONFIRM]
                 ,[U_JOURNALENTRY]
                 ,[U_TEXT]
                 ,[U_DETAIL]
                 ,[U_TYPE])
              VALUES
                  ({1}
                  ,{2}
                  ,{3}
                  ,'SAPDATEVRUN'
                  ,'N'
                  ,'{4}'
                  ,'{5}'
                  ,'{6}'
                  ,'{7}')", "@SAPDATEVERROR", this.CurrentDatevRun.DocEntry.Value, iLineIdJournalErrors + 1, iLineIdJournalErrors, this.EscapeQuotes(oProcess.Id), ReplaceSigns(oProcess.Msg), this.ReplaceSigns(oProcess.InnerMsg), oProcess.Level == InformationLevel.Error ? "E" : "W");
                            this.iLineIdJournalErrors += 1;
                        }

                        this.evbetixRef.evbetixDI.EVBETIXExecuteCommand(sCommand);
                    }
                    catch (System.Exception ex)
                    {
                        this.evbetixEntry.LogOnly(LogType.Error, "SaveJournals:" + ex.Message);
                    }
                    finally
                    {
                        this.iActualJournals += 1;
                        this.oLogJournals.Add(oProcess);
                        this.oProcessJournals.Remove(oProcess);
                        this.CalculateProgressBar();
                    }
                }
            }
        }

        /// <summary>
        /// Same steps as SaveAccounts for partner results, with the shared partner queue read and
        /// changed only under its lock. The result Id is stored as U_CARDCODE.
        /// </summary>
        private void SavePartners()
        {
            if (this.bExceptionThrown)
            {
                return;
            }
            while (this.bExportPartnersStarted || this.oProcessPartners.Count > 0)
            {
                if (this.bExceptionThrown)
                {
                    return;
                }
                if (this.oProcessPartners.Count.Equals(0))
                {
                    Thread.Sleep(200);
                }
                else
                {
                    ProcessInformation oProcess;
                    // Locked because ExportTaskState may be adding to this list from the engine's
                    // thread at the same moment.
                    lock (this.oProcessPartners)
                    {
                        oProcess = this.oProcessPartners.First();
                    }
                    try
                    {
                        string sCommand = "";
                        if (oProcess.Level == InformationLevel.Info)
                        {
                            // CardName and CardType are filled by subqueries on OCRD with the Id
                            // as CardCode. If no partner has that code, both columns become NULL
                            // and the insert still succeeds.
                            sCommand = string.Format(@"INSERT INTO dbo.[{0}]
                 ([DocEntry]
                 ,[LineId]
                 ,[VisOrder]
                 ,[Object]
                 ,[U_CARDCODE]
                 ,[U_CARDNAME]
                 ,[U_CARDTYPE]
                 ,[U_TEXT]
                 ,[U_DETAIL])
              VALUES
                  ({1}
                  ,{2}
                  ,{3}
                  ,'SAPDATEVRUN'
                  ,'{4}'
                  ,(SELECT [CardName] from dbo.[OCRD] WHERE [CardCode] = '{4}')
                  ,(SELECT [CardType] from dbo.[OCRD] WHERE [CardCode] = '{4}')
                  ,'{5}'
                  ,'{6}')", "@SAPDATEVLINES3", this.CurrentDatevRun.DocEntry.Value, iLineIdPartners + 1, iLineIdPartners, this.EscapeQuotes(oProcess.Id), ReplaceSigns(oProcess.Msg), ReplaceSigns(oProcess.InnerMsg));
                            this.iLineIdPartners += 1;
                        }
                        else
                        {
                            sCommand = string.Format(@"INSERT INTO dbo.[{0}]
                 ([DocEntry]
                 ,[LineId]
                 ,[VisOrder]
                 ,[Object]
                 ,[U_CONFIRM]
                 ,[U_CARDCODE]
                 ,[U_CARDNAME]
                 ,[U_CARDTYPE]
                 ,[U_TEXT]
                 ,[U_DETAIL]
                 ,[U_TYPE])
              VALUES
                  ({1}
                  ,{2}
                  ,{3}
                  ,'SAPDATEVRUN'
                  ,'N'
                  ,'{4}'
                  ,(SELECT [CardName] from dbo.[OCRD] WHERE [CardCode] = '{4}')
                  ,(SELECT [CardType] from dbo.[OCRD] WHERE [CardCode] = '{4}')
                  ,'{5}'
                  ,'{6}'
                  ,'{7}')", "@SAPDATEVERROR3", this.CurrentDatevRun.DocEntry.Value, iLineIdPartnerErrors + 1, iLineIdPartnerErrors, this.EscapeQuotes(oProcess.Id), ReplaceSigns(oProcess.Msg), ReplaceSigns(oProcess.InnerMsg), oProcess.Level == InformationLevel.Error ? "E" : "W");
                            this.iLineIdPartnerErrors += 1;
                        }

                        this.evbetixRef.evbetixDI.EVBETIXExecuteCommand(sCommand);
                    }
                    catch (System.Exception ex)
                    {
                        this.evbetixEntry.LogOnly(LogType.Error, "SavePartners:" + ex.Message);
                    }
                    finally
                    {
                        this.iActualPartners += 1;
                        this.oLogPartners.Add(oProcess);
                        // Removal is locked like the read, for the same reason.
                        lock (this.oProcessPartners)
                        {
                            this.oProcessPartners.Remove(oProcess);
                        }
                        this.CalculateProgressBar();
                    }
                }
            }
        }

        /// <summary>
        /// Builds the run summary, writes it as Log.txt and inserts one attachment row per recorded
        /// file. The sections come in the order journals, accounts, partners, and each is written
        /// only when that type has logged results. It does nothing after an error.
        /// </summary>
        private void SaveAttachments()
        {
            if (this.bExceptionThrown)
            {
                return;
            }
            StringBuilder sbLog = new StringBuilder();

            sbLog.AppendLine(this.evbetixEntry.GetTranslationMessage("Export DATEV gestartet: ") + this.dtStart.ToString());
            sbLog.AppendLine(this.evbetixEntry.GetTranslationMessage("Export DATEV beendet: ") + this.dtEnd.ToString());

            // Only the hour, minute and second parts are printed, each padded to two digits.
            // Example: 3725 seconds gives Hour 1, Minute 2, Second 5, printed as 01:02:05.
            TimeSpan Duration = this.dtEnd - this.dtStart;
            DateTime Dur = new DateTime(Duration.Ticks);
            string durValue = string.Format("{0}{1}:{2}{3}:{4}{5}", Dur.Hour < 10 ? "0" : "", Dur.Hour, Dur.Minute < 10 ? "0" : "", Dur.Minute, Dur.Second < 10 ? "0" : "", Dur.Second);

            sbLog.AppendLine(this.evbetixEntry.GetTranslationMessage("Export DATEV Dauer (hh:MM:ss): ") + durValue);
            sbLog.AppendLine();

            if (this.oLogJournals.Count > 0)
            {
                sbLog.AppendLine(this.evbetixEntry.GetTranslationMessage("Export Journalbuchungen"));
                sbLog.AppendLine();

                //Error Journals        
                sbLog.AppendLine(this.evbetixEntry.GetTranslationMessage("Fehler"));
                try
                {
                    // Every error entry is listed. If one entry throws while being formatted, the
                    // rest of this list is skipped and the exception is logged.
                    foreach (ProcessInformation oProcess in this.oLogJournals.Where(j => j.Level == InformationLevel.Error))
                    {
                        sbLog.AppendLine(string.Format("Journalbuchung: {0} - {1} - {2}", oProcess.Id, ReplaceSigns(oProcess.Msg), ReplaceSigns(oProcess.InnerMsg)));
                    }
                }
                catch (System.Exception ex)
                {
                    this.evbetixEntry.LogOnly(LogType.Error, ex.Message);
                }

                // The count groups by Id, so several messages for one Id count once. Example: two
                // errors for Id 100 and one for Id 101 give three listed lines but a count of 2.
                List<ProcessInformation> Error = this.oLogJournals.Where(j => j.Level == InformationLevel.Error).GroupBy(p => new GroupKey<string>(p.Id)).Select(g => g.First()).ToList();
                sbLog.AppendLine(string.Format("{0}: {1}", this.evbetixEntry.GetTranslationMessage("Anzahl mit Fehler"), Error.Count));
                sbLog.AppendLine();



                //Warning Journals
                sbLog.AppendLine(this.evbetixEntry.GetTranslationMessage("Warnungen"));
                try
                {
                    foreach (ProcessInformation oProcess in this.oLogJournals.Where(j => j.Level == InformationLevel.Warning))
                    {
                        sbLog.AppendLine(string.Format("Journalbuchung: {0} - {1} - {2}", oProcess.Id, ReplaceSigns(oProcess.Msg), ReplaceSigns(oProcess.InnerMsg)));
                    }
                }
                catch (System.Exception ex)
                {
                    this.evbetixEntry.LogOnly(LogType.Error, ex.Message);
                }

                List<ProcessInformation> Warning = this.oLogJournals.Where(j => j.Level == InformationLevel.Warning).GroupBy(p => new GroupKey<string>(p.Id)).Select(g => g.First()).ToList();
                sbLog.AppendLine(string.Format("{0}: {1}", this.evbetixEntry.GetTranslationMessage("Anzahl mit Warnungen"), Warning.Count));
                sbLog.AppendLine();



                //Ok Journals
                sbLog.AppendLine(this.evbetixEntry.GetTranslationMessage("Erfolgreich"));
                try
                {
                    foreach (ProcessInformation oProcess in this.oLogJournals.Where(j => j.Level == InformationLevel.Info))
                    {
                        sbLog.AppendLine(string.Format("Journalbuchung: {0} - {1} - {2}", oProcess.Id, ReplaceSigns(oProcess.Msg), ReplaceSigns(oProcess.InnerMsg)));
                    }
                }
                catch (System.Exception ex)
                {
                    this.evbetixEntry.LogOnly(LogType.Error, ex.Message);
                }

                List<ProcessInformation> Ok = this.oLogJournals.Where(j => j.Level == InformationLevel.Info).GroupBy(p => new GroupKey<string>(p.Id)).Select(g => g.First()).ToList();
                sbLog.AppendLine(string.Format("{0}: {1}", this.evbetixEntry.GetTranslationMessage("Anzahl erfolgreich exportiert"), Ok.Count));
                sbLog.AppendLine();


                // The total groups over all levels. An Id with both a warning and an info line is
                // counted once here, while it appears in both the warning and the success counts.
                List<ProcessInformation> All = this.oLogJournals.GroupBy(p => new GroupKey<string>(p.Id)).Select(g => g.First()).ToList();
                sbLog.AppendLine(string.Format("{0}: {1}", this.evbetixEntry.GetTranslationMessage("Anzahl Journalbuchungen"), All.Count));
                sbLog.AppendLine();
                sbLog.AppendLine();
            }

            if (this.oLogAccounts.Count > 0)
            {
                sbLog.AppendLine(this.evbetixEntry.GetTranslationMessage("Export Konten"));
                sbLog.AppendLine();

                //Error Accounts        
                sbLog.AppendLine(this.evbetixEntry.GetTranslationMessage("Fehler"));
                try
                {
                    foreach (ProcessInformation oProcess in this.oLogAccounts.Where(j => j.Level == InformationLevel.Error))
                    {
                        sbLog.AppendLine(string.Format("Konto: {0} - {1} - {2}", oProcess.Id, ReplaceSigns(oProcess.Msg), ReplaceSigns(oProcess.InnerMsg)));
                    }
                }
                catch (System.Exception ex)
                {
                    this.evbetixEntry.LogOnly(LogType.Error, ex.Message);
                }

                List<ProcessInformation> Error = this.oLogAccounts.Where(j => j.Level == InformationLevel.Error).GroupBy(p => new GroupKey<string>(p.Id)).Select(g => g.First()).ToList();
                sbLog.AppendLine(string.Format("{0}: {1}", this.evbetixEntry.GetTranslationMessage("Anzahl mit Fehler"), Error.Count));
                sbLog.AppendLine();


                //Warning Accounts
                sbLog.AppendLine(this.evbetixEntry.GetTranslationMessage("Warnungen"));
                try
                {
                    foreach (ProcessInformation oProcess in this.oLogAccounts.Where(j => j.Level == InformationLevel.Warning))
                    {
                        sbLog.AppendLine(string.Format("Konto: {0} - {1} - {2}", oProcess.Id, ReplaceSigns(oProcess.Msg), ReplaceSigns(oProcess.InnerMsg)));
                    }
                }
                catch (System.Exception ex)
                {
                    this.evbetixEntry.LogOnly(LogType.Error, ex.Message);
                }

                List<ProcessInformation> Warning = this.oLogAccounts.Where(j => j.Level == InformationLevel.Warning).GroupBy(p => new GroupKey<string>(p.Id)).Select(g => g.First()).ToList();
                sbLog.AppendLine(string.Format("{0}: {1}", this.evbetixEntry.GetTranslationMessage("Anzahl mit Warnungen"), Warning.Count));
                sbLog.AppendLine();



                //Ok Accounts
                sbLog.AppendLine(this.evbetixEntry.GetTranslationMessage("Erfolgreich"));
                try
                {
                    foreach (ProcessInformation oProcess in this.oLogAccounts.Where(j => j.Level == InformationLevel.Info))
                    {
                        sbLog.AppendLine(string.Format("Konto: {0} - {1} - {2}", oProcess.Id, ReplaceSigns(oProcess.Msg), ReplaceSigns(oProcess.InnerMsg)));
                    }
                }
                catch (System.Exception ex)
                {
                    this.evbetixEntry.LogOnly(LogType.Error, ex.Message);
                }

                List<ProcessInformation> Ok = this.oLogAccounts.Where(j => j.Level == InformationLevel.Info).GroupBy(p => new GroupKey<string>(p.Id)).Select(g => g.First()).ToList();
                sbLog.AppendLine(string.Format("{0}: {1}", this.evbetixEntry.GetTranslationMessage("Anzahl erfolgreich exportiert"), Ok.Count));
                sbLog.AppendLine();


                List<ProcessInformation> All = this.oLogAccounts.GroupBy(p => new GroupKey<string>(p.Id)).Select(g => g.First()).ToList();
                sbLog.AppendLine(string.Format("{0}: {1}", this.evbetixEntry.GetTranslationMessage("Anzahl Konten"), All.Count));
                sbLog.AppendLine();
                sbLog.AppendLine();
            }

            if (this.oLogPartners.Count > 0)
            {
                sbLog.AppendLine(this.evbetixEntry.GetTranslationMessage("Export Geschäftspartner"));
                sbLog.AppendLine();

                //Error Partners        
                sbLog.AppendLine(this.evbetixEntry.GetTranslationMessage("Fehler"));
                try
                {
                    foreach (ProcessInformation oProcess in this.oLogPartners.Where(j => j.Level == InformationLevel.Error))
                    {
                        sbLog.AppendLine(string.Format("Geschäftspartner: {0} - {1} - {2}", oProcess.Id, ReplaceSigns(oProcess.Msg), ReplaceSigns(oProcess.InnerMsg)));
                    }
                }
                catch (System.Exception ex)
                {
                    this.evbetixEntry.LogOnly(LogType.Error, ex.Message);
                }

                List<ProcessInformation> Error = this.oLogPartners.Where(j => j.Level == InformationLevel.Error).GroupBy(p => new GroupKey<string>(p.Id)).Select(g => g.First()).ToList();
                sbLog.AppendLine(string.Format("{0}: {1}", this.evbetixEntry.GetTranslationMessage("Anzahl mit Fehler"), Error.Count));
                sbLog.AppendLine();


                //Warning Partners
                sbLog.AppendLine(this.evbetixEntry.GetTranslationMessage("Warnungen"));
                try
                {
                    foreach (ProcessInformation oProcess in this.oLogPartners.Where(j => j.Level == InformationLevel.Warning))
                    {
                        sbLog.AppendLine(string.Format("Geschäftspartner: {0} - {1} - {2}", oProcess.Id, ReplaceSigns(oProcess.Msg), ReplaceSigns(oProcess.InnerMsg)));
                    }
                }
                catch (System.Exception ex)
                {
                    this.evbetixEntry.LogOnly(LogType.Error, ex.Message);
                }

                List<ProcessInformation> Warning = this.oLogPartners.Where(j => j.Level == InformationLevel.Warning).GroupBy(p => new GroupKey<string>(p.Id)).Select(g => g.First()).ToList();
                sbLog.AppendLine(string.Format("{0}: {1}", this.evbetixEntry.GetTranslationMessage("Anzahl mit Warnungen"), Warning.Count));
                sbLog.AppendLine();



                //Ok Partners
                sbLog.AppendLine(this.evbetixEntry.GetTranslationMessage("Erfolgreich"));
                try
                {
                    foreach (ProcessInformation oProcess in this.oLogPartners.Where(j => j.Level == InformationLevel.Info))
                    {
                        sbLog.AppendLine(string.Format("Geschäftspartner: {0} - {1} - {2}", oProcess.Id, ReplaceSigns(oProcess.Msg), ReplaceSigns(oProcess.InnerMsg)));
                    }
                }
                catch (System.Exception ex)
                {
                    this.evbetixEntry.LogOnly(LogType.Error, ex.Message);
                }

                List<ProcessInformation> Ok = this.oLogPartners.Where(j => j.Level == InformationLevel.Info).GroupBy(p => new GroupKey<string>(p.Id)).Select(g => g.First()).ToList();
                sbLog.AppendLine(string.Format("{0}: {1}", this.evbetixEntry.GetTranslationMessage("Anzahl erfolgreich exportiert"), Ok.Count));
                sbLog.AppendLine();


                List<ProcessInformation> All = this.oLogPartners.GroupBy(p => new GroupKey<string>(p.Id)).Select(g => g.First()).ToList();
                sbLog.AppendLine(string.Format("{0}: {1}", this.evbetixEntry.GetTranslationMessage("Anzahl Geschäftspartner"), All.Count));
                sbLog.AppendLine();
                sbLog.AppendLine();
            }

            if (sbLog.Length > 0)
            {
                string sDirectory = "";
                // Log.txt goes into the path returned by DoExport. If that is empty, it goes into
                // the directory of the first attachment. If both are missing, Combine gives just
                // "Log.txt", a path relative to the current directory.
                if (!string.IsNullOrEmpty(this.sCurrentExportPath))
                {
                    sDirectory = this.sCurrentExportPath;
                }
                else if (this.sAttachments.Count > 0)
                {
                    sDirectory = System.IO.Path.GetDirectoryName(this.sAttachments.FirstOrDefault().Path);
                }

                try
                {
                    string sLogFile = System.IO.Path.Combine(sDirectory, "Log.txt");
                    System.IO.File.WriteAllText(sLogFile, sbLog.ToString(), Encoding.UTF8);
                    this.sAttachments.Add(new Attachment()
                    {
                        Type = DatevAttachmentType.LogFile,
                        Path = sLogFile
                    });
                }
                catch (System.Exception Ex)
                {
                    // A log that cannot be written is reported on the status bar and gets no
                    // attachment row. The engine's files are still inserted below.
                    this.evbetixRef.EVBETIX_Application.StatusBar.SetText(this.evbetixEntry.GetTranslationMessage("Logdatei konnte nicht gespeichert werden: ") + Ex.Message, SAPbouiCOM.BoMessageTime.bmt_Short, SAPbouiCOM.BoStatusBarMessageType.smt_Error);
                }
            }

            // Attachment rows are numbered from 0 like the other child tables: LineId is i + 1 and
            // VisOrder is i.
            int i = 0;
            foreach (Attachment oAttachment in this.sAttachments)
            {
                string path = oAttachment.Path;

                // info.Length reads the size from disk, so each path must exist when this runs.
                System.IO.FileInfo info = new System.IO.FileInfo(path);

                string sCommand = "";

                // U_SIZE is the size in whole kilobytes, rounded down; for example, 2500 bytes
                // gives 2. U_CLIENT takes the CLIENTNAME environment variable ("" when unset) and
                // U_TYPE the attachment type's enum name. Note that placeholder {10} fills U_TYPE
                // and {9} fills U_CLIENT.
                sCommand = string.Format(@"INSERT INTO dbo.[{0}]
                 ([DocEntry]
                 ,[LineId]
                 ,[VisOrder]
                 ,[Object]
                 ,[U_COMMENT]
                 ,[U_CREATED]
                 ,[U_CREATEDBY]
                 ,[U_FILENAME]
                 ,[U_PATH]
                 ,[U_SIZE]
                 ,[U_TITLE]
                 ,[U_TYPE]
                 ,[U_CLIENT])
           VALUES
                 ({1}
                 ,{2}
                 ,{3}
                 , 'SAPDATEVRUN'
                 , NULL
                 , '{4}'
                 , '{5}'
                 , '{6}'
                 , '{7}'
                 , {8}
                 , NULL
                 , '{10}'
                 , '{9}')", "@SAPDATEVATTACH", this.CurrentDatevRun.DocEntry.Value, i + 1, i, this.evbetixRef.evbetixHelp.GetEVBETIXDataSourceDate(System.DateTime.Today), this.EscapeQuotes(this.evbetixRef.EVBETIX_Company.UserName), this.ReplaceSigns(System.IO.Path.GetFileName(path)), this.ReplaceSigns(path), info.Length / 1024, this.EscapeQuotes(System.Environment.GetEnvironmentVariable("CLIENTNAME")), oAttachment.Type.ToString());
                i += 1;
                // Each attachment is inserted separately with no catch here, so an exception ends
                // the loop and leaves the later attachments unrecorded.
                this.evbetixRef.evbetixDI.EVBETIXExecuteCommand(sCommand);
            }
        } //end of method SaveAttachments

        /// <summary>
        /// Turns handled results against expected counts into a percentage and pushes it to the
        /// wizard only on a noticeable change. Any exception is logged and the bar stays as it was.
        /// </summary>
        private void CalculateProgressBar()
        {
            try
            {
                int iExpected = this.iExpectedAccounts + this.iExpectedJournals + this.iExpectedPartners;
                // With no expected items, the divisor becomes 1 so the division cannot fail.
                if (iExpected == 0)
                    iExpected = 1;

                int iActual = this.iActualAccounts + this.iActualJournals + this.iActualPartners;
                // Integer arithmetic, rounded down. Example: 13 handled of 200 expected gives 1300
                // / 200 = 6.
                int iPercent = 100 * iActual / iExpected;

                // Capped at 100 because the handled count can exceed the expected total.
                if (iPercent > 100)
                    iPercent = 100;

                // The bar updates only when the value rises more than 5 points above the last
                // shown value, or first reaches 100. Example: from 0, a value of 5 is skipped and
                // a value of 6 is shown.
                if ((iPercent - this.evbetixEntry.subWizardForm.iCurrentPercentRun > 5) || (iPercent.Equals(100) && !this.evbetixEntry.subWizardForm.iCurrentPercentRun.Equals(100)))
                {
                    this.evbetixEntry.subWizardForm.iCurrentPercentRun = iPercent;
                    this.evbetixEntry.subWizardForm.SetProgressBar(this.oForm);
                }
            }
            catch (System.Exception ex)
            {
                this.evbetixEntry.LogOnly(LogType.Error, "CalculateProgressBar:" + ex.Message);
            }

        }

        /// <summary>
        /// Pairs a file path with its attachment type; SaveAttachments stores both in the
        /// attachment table.
        /// </summary>
        class Attachment
        {
            public string Path { get; set; }
            public DatevAttachmentType Type { get; set; }
        }
    }
}
