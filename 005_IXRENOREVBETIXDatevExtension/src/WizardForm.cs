/*
 * Holds the state and the SAP Business One UI event handling for a multi-step wizard form that
 * works on DATEV runs. ItemEvent dispatches on event type and then on item UID. Most reactions are
 * handed to Task.Factory.StartNew so the handler can return at once, while step changes, pane
 * switching, confirm write-backs and the OK-button bookkeeping run synchronously. Shared fields
 * such as iCurrentStep, CurrentDatevRun, DatevRuns, bCurrentRunIsWorking, bButton2Pressed and the
 * two view counters carry state between events. DataEvent records the DocEntry of a newly added
 * record, and the later OK-button after-action in add mode uses it to load the run and add it to
 * DatevRuns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SAPbouiCOM;

namespace IXRENOR.EVBETIX.DatevExtension
{
    partial class WizardForm
    {
        /// <summary>
        /// Read through evbetixEntry on every access rather than cached, so it reflects whatever
        /// evbetixRef the entry holds at that moment; it needs the entry passed to the constructor.
        /// </summary>
        private ISBORef evbetixRef
        {
            get
            {
                return this.evbetixEntry.evbetixRef;
            }
        }

        /// <summary>
        /// FormType is a compile-time constant, while FormCode is read from the project resources
        /// when the instance is created, which is why it is an instance field rather than a const.
        /// </summary>
        internal const string FormType = "SAPDATEV";
        internal string FormCode = Properties.Resources.SAPDATEV;

        /// <summary>
        /// The leading "@" is the SAP Business One prefix for user-defined tables.
        /// </summary>
        internal const string TableNameDefinition = "@SAPDATEVCONF";

        private int iMaxSteps = 4;
        /// <summary>
        /// Wizard position, starting at 0; the "next" and "prev" buttons change it and then apply
        /// it through SetStep.
        /// </summary>
        internal int iCurrentStep = 0;

        private bool bFormLoad = false;

        #region runs
        /// <summary>
        /// Runs known to the form; the OK-button handler appends CurrentDatevRun here after a
        /// successful add.
        /// </summary>
        internal List<DatevRun> DatevRuns = new List<DatevRun>();

        /// <summary>
        /// Run the form is currently working on; the series combobox writes its Series and the copy
        /// button reads its Attachments, so it must be set before either of those events fires.
        /// </summary>
        internal DatevRun CurrentDatevRun = null;
        private UDODefinition CurrentUdo = null;

        #endregion

        internal int iCurrentPercentRun = 0;

        internal List<string> sCheckFolderUids = new List<string>();

        /// <summary>
        /// Maps settings-pane item UIDs to data source or field names; VALIDATE uses its keys to
        /// decide whether WriteBackPane3Data runs. Two radio pairs share one field each
        /// ("3raall"/"3ratype" to U_ALLTYPES and "3radocd"/"3rapost" to U_DATETYPE), and "3chedit"
        /// maps to "3edit" rather than to a U_ field.
        /// </summary>
        private Dictionary<string, string> oPane3Items = new Dictionary<string, string>();
        /// <summary>
        /// Maps settings edit-field UIDs to user data source names; one of them, "3intacc", is also
        /// filled by the CFL_24 choose-from-list handler.
        /// </summary>
        private Dictionary<string, string> oPane3SettingItems = new Dictionary<string, string>();

        private string sRightClickItem = "";
        private int iRightClickRow = -1;

        private string sSetFocusUid = "";

        /// <summary>
        /// While true, a before-action resize is cancelled and the form cannot be closed.
        /// </summary>
        internal bool bCurrentRunIsWorking = false;
        /// <summary>
        /// Set in the before-action of the Cancel button "2"; FORM_CLOSE reads it to tell a close
        /// that came through Cancel from any other close.
        /// </summary>
        private bool bButton2Pressed = false;

        private EVBETIXEntry evbetixEntry;

        /// <summary>
        /// Counters for which sub-view is shown on the export pane ("5") and the error pane ("6").
        /// Both start at 1 and are compared with the trailing digit of the clicked counter item.
        /// </summary>
        private int iCurrentExportedDataView = 1;
        private int iCurrentErrorDataView = 1;

        /// <summary>
        /// -1 means no record has been added. DataEvent sets it on a successful add, and the
        /// OK-button after-action consumes it and resets it to -1.
        /// </summary>
        private int iAddedDocEntry = -1;

        #region ini


        /// <summary>
        /// Stores the entry and fills both UID maps. Dictionary.Add throws on a duplicate key, so
        /// each item UID can appear only once per map.
        /// </summary>
        public WizardForm(EVBETIXEntry oEntry)
        {
            this.evbetixEntry = oEntry;

            this.oPane3Items.Add("3cbstatus", "U_STATUS");
            this.oPane3Items.Add("3cbseries", "Series");
            this.oPane3Items.Add("3eddesc", "U_DESC");
            this.oPane3Items.Add("3chgl", "U_GLACCOUNTS");
            this.oPane3Items.Add("3chcust", "U_CUSTOMERS");
            this.oPane3Items.Add("3chsupp", "U_SUPPLIERS");
            this.oPane3Items.Add("3chjournal", "U_JOURNALS");
            this.oPane3Items.Add("3raall", "U_ALLTYPES");
            this.oPane3Items.Add("3ratype", "U_ALLTYPES");
            this.oPane3Items.Add("3radocd", "U_DATETYPE");
            this.oPane3Items.Add("3rapost", "U_DATETYPE");
            this.oPane3Items.Add("3edstart", "U_START");
            this.oPane3Items.Add("3edend", "U_END");
            this.oPane3Items.Add("3edfiscal", "U_STARTFISCAL");
            this.oPane3Items.Add("3cbsales", "U_SALES");
            this.oPane3Items.Add("3cbpurch", "U_PURCHASE");
            this.oPane3Items.Add("3cbmanual", "U_MANUAL");

            this.oPane3Items.Add("3chedit", "3edit");

            this.oPane3SettingItems.Add("3edcid", "3conid");
            this.oPane3SettingItems.Add("3edcname", "3cname");
            this.oPane3SettingItems.Add("3edclid", "3clid");
            this.oPane3SettingItems.Add("3eddfv", "3dfv");
            this.oPane3SettingItems.Add("3edgllen", "3gllen");
            this.oPane3SettingItems.Add("3edintacc", "3intacc");
            this.oPane3SettingItems.Add("3eddim", "3dim");
        }

        #endregion

        #region events
        /// <summary>
        /// Returns BubbleEvent. For before-action events, false tells SAP to cancel its own
        /// processing. The resize branch returns false directly instead of going through
        /// BubbleEvent.
        /// </summary>
        internal bool ItemEvent(string FormUID, ref ItemEvent pVal)
        {
            bool BubbleEvent = true;

            switch (pVal.EventType)
            {
                #region FORM_RESIZE
                #region BeforeAction
                case BoEventTypes.et_FORM_RESIZE:
                    if (pVal.BeforeAction == true)
                    {
                        // Blocks a resize while a run is working; the after-action never arrives
                        // because the resize is cancelled here.
                        if (this.bCurrentRunIsWorking == true)
                        {
                            return false;
                        }
                    }
                    if (pVal.BeforeAction == false)
                    {
                        // After the resize has happened, the form is fetched by UID and laid out
                        // again through ResizeForm.
                        Form activeForm = evbetixRef.EVBETIX_Application.Forms.Item(FormUID);
                        this.ResizeForm(activeForm);
                    }
                    break;
                #endregion
                #endregion
                #region ITEM_PRESSED
                case BoEventTypes.et_ITEM_PRESSED:
                    switch (pVal.ItemUID)
                    {
                        #region next
                        #region BeforeAction
                        case "next":
                            if (pVal.BeforeAction == false)
                            {
                                Form oForm = this.evbetixRef.EVBETIX_Application.Forms.Item(FormUID);

                                // ResetRun is started in the background, so it can overlap with
                                // the synchronous step check and the step change that follow.
                                Task.Factory.StartNew(() =>
                                {
                                    this.ResetRun(oForm);
                                });

                                // If CheckCurrentStep rejects the current step, iCurrentStep stays
                                // unchanged and SetStep is not called. Example: at step 1 a
                                // passing check moves to step 2, then SetStep applies step 2.
                                if (!this.CheckCurrentStep(oForm))
                                {
                                    break;
                                }

                                this.iCurrentStep++;

                                this.SetStep(oForm);
                            }
                            break;
                        #endregion
                        #endregion
                        #region prev
                        #region BeforeAction
                        case "prev":
                            if (pVal.BeforeAction == false)
                            {
                                Form oForm = this.evbetixRef.EVBETIX_Application.Forms.Item(FormUID);

                                Task.Factory.StartNew(() =>
                                {
                                    this.ResetRun(oForm);
                                });

                                // Unlike "next", going back has no check: the step is decremented
                                // and applied directly.
                                this.iCurrentStep--;

                                this.SetStep(oForm);
                            }
                            break;
                        #endregion
                        #endregion
                        #region run type/radio
                        #region BeforeAction
                        // The four run-type radio buttons share one handler, and SetFormByRunType
                        // runs on a background task.
                        case "1rbnew":
                        case "1rbsaved":
                        case "1rbfinish":
                        case "1rbdelta":
                            if (pVal.BeforeAction == false)
                            {
                                Form oForm = this.evbetixRef.EVBETIX_Application.Forms.Item(FormUID);

                                Task.Factory.StartNew(() =>
                                {
                                    this.SetFormByRunType(oForm);
                                });
                            }
                            break;
                        #endregion
                        #endregion
                        #region finish checkbox
                        #region BeforeAction
                        case "1chfinish":
                            if (pVal.BeforeAction == false)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    // Here the form is looked up inside the task rather than
                                    // before it, unlike most other branches.
                                    Form oForm = this.evbetixRef.EVBETIX_Application.Forms.Item(FormUID);

                                    this.LoadSavedTable(oForm);
                                });
                            }
                            break;
                        #endregion
                        #endregion

                        #region edit matrix
                        #region BeforeAction
                        case "3chedit":
                            if (pVal.BeforeAction == false)
                            {
                                Form oForm = this.evbetixRef.EVBETIX_Application.Forms.Item(FormUID);

                                Task.Factory.StartNew(() =>
                                {
                                    // Ticking the edit checkbox hands off to
                                    // EnableSettingsPanelSettingsItems on a background task.
                                    this.EnableSettingsPanelSettingsItems(oForm);
                                });
                            }
                            break;
                        #endregion
                        #endregion
                        #region journals radio
                        #region BeforeAction
                        case "3ratype":
                        case "3raall":
                            if (pVal.BeforeAction == false)
                            {
                                Form oForm = this.evbetixRef.EVBETIX_Application.Forms.Item(FormUID);

                                Task.Factory.StartNew(() =>
                                {
                                    // Both calls run in the same task, so ReadDataSourceValue for
                                    // U_ALLTYPES always finishes before
                                    // SetSettingsPanelJournalTypesVisible starts.
                                    this.evbetixEntry.subUDOConnector.ReadDataSourceValue(oForm, "U_ALLTYPES");

                                    this.SetSettingsPanelJournalTypesVisible(oForm);
                                });
                            }
                            break;
                        #endregion
                        #endregion

                        #region checkboxes settings panel
                        #region BeforeAction
                        case "3chgl":
                        case "3chcust":
                        case "3chsupp":
                        case "3chjournal":

                        case "3radocd":
                        case "3rapost":

                        case "3cbsales":
                        case "3cbpurch":
                        case "3cbmanual":
                            if (pVal.BeforeAction == false)
                            {
                                Form oForm = this.evbetixRef.EVBETIX_Application.Forms.Item(FormUID);
                                // pVal is a ref parameter, and C# lambdas cannot capture ref
                                // parameters, so the item UID is copied into a local before the
                                // task is started.
                                string sUid = pVal.ItemUID;

                                Task.Factory.StartNew(() =>
                                {
                                    // Checkbox and radio toggles write back at once instead of
                                    // waiting for a VALIDATE event.
                                    this.WriteBackPane3Data(oForm, sUid);
                                });
                            }
                            break;
                        #endregion
                        #endregion

                        #region panes
                        #region BeforeAction
                        case "folder4":
                        case "folder5":
                        case "folder6":
                        case "folder7":
                            if (pVal.BeforeAction == false)
                            {
                                Form oForm = this.evbetixRef.EVBETIX_Application.Forms.Item(FormUID);

                                Task.Factory.StartNew(() =>
                                {
                                    this.ResetRun(oForm);
                                });

                                // The pane level comes from the folder UID's suffix, for example
                                // "folder6" gives pane 6. It is set synchronously while ResetRun
                                // runs in the background.
                                oForm.PaneLevel = int.Parse(pVal.ItemUID.Replace("folder", ""));
                            }
                            break;
                        #endregion
                        #endregion

                        #region cancel button
                        #region BeforeAction
                        case "2":
                            if (pVal.BeforeAction == true)
                            {
                                // Only recorded here. The FORM_CLOSE before-action checks this
                                // flag to let the resulting close go through.
                                this.bButton2Pressed = true;                                
                            }
                            break;
                        #endregion
                        #endregion
                        #region ok button
                        #region BeforeAction
                        case "1":
                            if (pVal.BeforeAction == false)
                            {
                                Form oForm = this.evbetixRef.EVBETIX_Application.Forms.Item(FormUID);

                                // Only in add mode, and only when DataEvent captured a DocEntry
                                // during the add, is the new run loaded by that key and appended
                                // to DatevRuns.
                                if (oForm.Mode == BoFormMode.fm_ADD_MODE)
                                {
                                    if (this.iAddedDocEntry != -1)
                                    {
                                        this.evbetixEntry.subUDOConnector.GetExistingDatevRun(oForm, this.iAddedDocEntry);
                                        this.DatevRuns.Add(this.CurrentDatevRun);
                                    }
                                }

                                // Reset whether or not a run was added, so a stale DocEntry cannot
                                // be reused by a later OK press.
                                this.iAddedDocEntry = -1;
                            }
                            break;
                        #endregion
                        #endregion

                        #region saved documents matrix, selsy, summary matrix, error matrices
                        #region BeforeAction
                        //saved documents
                        case "6gr1":
                        case "6gr2":
                        case "6gr3":
                        case "6gr4":
                            // Reacts only to clicks on data rows of the U_CONFIRM column. The
                            // header click (Row -1) is handled in DOUBLE_CLICK instead.
                            if (pVal.ColUID.Equals("U_CONFIRM") && pVal.Row > -1 && pVal.BeforeAction == false)
                            {
                                Form oForm = this.evbetixRef.EVBETIX_Application.Forms.Item(FormUID);

                                Grid oMat = ((Grid)oForm.Items.Item(pVal.ItemUID).Specific);

                                // The visual grid row is converted to a data table row index,
                                // because grid rows and data table rows need not line up, for
                                // example when rows are grouped or sorted.
                                Int32 iSapRow = oMat.GetDataTableRowIndex(pVal.Row);

                                this.WriteBackConfirm(oForm, pVal.ItemUID, iSapRow);
                            }
                            break;
                        #endregion
                        #endregion
                        #region totals copy button
                        #region BeforeAction
                        case "7copy":
                            if (pVal.BeforeAction == false)
                            {
                                // An empty result from the folder prompt cancels the copy without
                                // any message.
                                String sPath = this.evbetixRef.evbetixHelp.GetDirectoryPath("");
                                if (String.IsNullOrEmpty(sPath))
                                {
                                    break;
                                }


                                try
                                {
                                    // Each attachment is copied under its own file name into the
                                    // chosen folder, overwriting any existing file. Example:
                                    // U_PATH "C:\x\a.pdf" becomes "<chosen folder>\a.pdf". The
                                    // first exception stops the loop, leaving files copied before
                                    // it in place, and shows the error text.
                                    foreach (DatevAttachments oAttach in this.CurrentDatevRun.Attachments)
                                    {
                                        File.Copy(oAttach.U_PATH, Path.Combine(sPath, Path.GetFileName(oAttach.U_PATH)), true);
                                    }
                                    this.evbetixRef.EVBETIX_Application.StatusBar.SetText(this.evbetixEntry.GetTranslationMessage("Dateien erfolgreich kopiert."), BoMessageTime.bmt_Short, BoStatusBarMessageType.smt_Success);
                                }
                                catch (Exception e)
                                {
                                    this.evbetixRef.EVBETIX_Application.StatusBar.SetText(this.evbetixEntry.GetTranslationMessage("Fehler beim kopieren: ") + e.Message, BoMessageTime.bmt_Short, BoStatusBarMessageType.smt_Error);
                                    break;
                                }

                            }
                            break;
                        #endregion
                        #endregion
                    }
                    break;
                #endregion
                #region COMBO_SELECT
                case BoEventTypes.et_COMBO_SELECT:
                    switch (pVal.ItemUID)
                    {
                        #region showview combobox
                        #region BeforeAction
                        case "1cogroup":
                            if (pVal.BeforeAction == false)
                            {
                                Form oForm = this.evbetixRef.EVBETIX_Application.Forms.Item(FormUID);

                                Task.Factory.StartNew(() =>
                                {
                                    // Changing the view combobox reloads the saved table in the
                                    // background.
                                    this.LoadSavedTable(oForm);
                                });
                            }
                            break;
                        #endregion
                        #endregion

                        #region detail panel combobox
                        #region BeforeAction
                        case "3cbseries":
                            if (pVal.BeforeAction == false)
                            {
                                Form oForm = this.evbetixRef.EVBETIX_Application.Forms.Item(FormUID);

                                // The series is stored on the current run synchronously, before
                                // the task starts, so SetNextDocNumBySeries sees the new value. A
                                // null CurrentDatevRun would throw here.
                                this.CurrentDatevRun.Series = oForm.DataSources.UserDataSources.Item("3series").ValueEx;

                                Task.Factory.StartNew(() =>
                                {
                                    this.SetNextDocNumBySeries(oForm);
                                });
                            }
                            break;
                        #endregion
                        #endregion

                        #region settigns combobox
                        #region BeforeAction
                        case "3edcurr":
                        case "3edbooks":
                        case "3eddim":
                        case "3cbstatus":
                            if (pVal.BeforeAction == false)
                            {
                                Form oForm = this.evbetixRef.EVBETIX_Application.Forms.Item(FormUID);
                                // Copied to a local because the ref parameter pVal cannot be used
                                // inside the lambda.
                                string sItemUID = pVal.ItemUID;

                                Task.Factory.StartNew(() =>
                                {
                                    this.WriteBackPane3Data(oForm, sItemUID);
                                });
                            }
                            break;
                        #endregion

                        #endregion

                    }
                    break;
                #endregion
                #region KEY_DOWN
                case BoEventTypes.et_KEY_DOWN:
                    switch (pVal.ItemUID)
                    {
                        #region filter search
                        #region BeforeAction
                        case "1edfilter":
                            if (pVal.BeforeAction == false)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    Form oForm = this.evbetixRef.EVBETIX_Application.Forms.Item(FormUID);

                                    // Each key press in the filter field starts its own
                                    // FindLineByFilter task; several presses can therefore have
                                    // tasks running at the same time.
                                    this.FindLineByFilter(oForm);
                                });
                            }
                            break;
                        #endregion
                        #endregion
                    }
                    break;
                #endregion
                #region VALIDATE
                #region BeforeAction
        case BoEventTypes.et_VALIDATE:
                    if (pVal.BeforeAction == false)
                    {
                        #region detail panel
                        // Only UIDs in either settings map trigger a write-back, so both the field
                        // map and the setting map must list any new settings item.
                        if (this.oPane3Items.ContainsKey(pVal.ItemUID) || this.oPane3SettingItems.ContainsKey(pVal.ItemUID))
                        {
                            Form oForm = this.evbetixRef.EVBETIX_Application.Forms.Item(FormUID);

                            string sItemUID = pVal.ItemUID;

                            Task.Factory.StartNew(() =>
                            {
                                this.WriteBackPane3Data(oForm, sItemUID);
                            });
                        }
                        #endregion
                        #region attachments
                        // The attachment title and comment fields are written back through
                        // WriteBackAttachmentInfo instead of the settings write-back.
                        if (pVal.ItemUID.Equals("7edtitle") || pVal.ItemUID.Equals("7edcomm"))
                        {
                            Form oForm = this.evbetixRef.EVBETIX_Application.Forms.Item(FormUID);
                            string sUid = pVal.ItemUID;

                            Task.Factory.StartNew(() =>
                            {
                                this.WriteBackAttachmentInfo(oForm, sUid);
                            });
                        }
                        #endregion
                    }
                    break;
                #endregion
                #endregion
                #region CHOOSE_FROM_LIST
                #region BeforeAction
                case BoEventTypes.et_CHOOSE_FROM_LIST:
                    if (pVal.BeforeAction == false)
                    {
                        IChooseFromListEvent oCFL = ((IChooseFromListEvent)(pVal));

                        string sCFLUID = oCFL.ChooseFromListUID;

                        Form oForm = this.evbetixRef.EVBETIX_Application.Forms.Item(FormUID);

                        DataTable oDataTable = oCFL.SelectedObjects;

                        // A selection can arrive with no data table, or with a table that has no
                        // columns or no rows, so these checks come before reading row 0.
                        if (oDataTable != null)
                        {
                            if (oDataTable.Columns.Count > 0)
                            {
                                if (oDataTable.Rows.Count > 0)
                                {
                                    switch (sCFLUID)
                                    {
                                        #region GL account
                                        #region BeforeAction
                                        case "CFL_24":
                                            UserDataSource oDataSourceCFL = oForm.DataSources.UserDataSources.Item("3intacc");

                                            // Only the first selected row's AcctCode is taken; any
                                            // further selected rows are ignored.
                                            oDataSourceCFL.ValueEx = oDataTable.GetValue("AcctCode", 0).ToString();
                                            break;
                                        #endregion
                                        #endregion
                                    }
                                }
                            }
                        }
                    }
                    break;
                #endregion
                #endregion
                #region CLICK
                #region BeforeAction
                case BoEventTypes.et_CLICK:
                    switch (pVal.ItemUID)
                    {
                        #region selection change
                        #region BeforeAction
                        case "1table":
                            if (pVal.BeforeAction == false)
                            {
                                System.Action oAction = null;
                                System.Action oActionDouble = null;

                                // Row -1 is the column header and is ignored, and the row index is
                                // captured in a local for the delayed actions.
                                if (pVal.Row > -1)
                                {
                                    Int32 iRow = pVal.Row;

                                    if (!pVal.ColUID.Equals("RowsHeader"))
                                    {
                                        #region delay
                                        oAction = () =>
                                        {
                                            Form oForm = this.evbetixRef.EVBETIX_Application.Forms.Item(FormUID);

                                            Grid oGrid = (Grid)oForm.Items.Item("1table").Specific;

                                            SelectedRows oRows = oGrid.Rows.SelectedRows;

                                            // A click on a cell selects the row unless it is
                                            // already the first selected row. A non-leaf row such
                                            // as a group header selects the row below it instead,
                                            // for example a click on group row 3 selects row 4.
                                            if (oRows.Count == 0 || oRows.Item(0, BoOrderType.ot_RowOrder) != iRow)
                                            {
                                                if (!oGrid.Rows.IsLeaf(iRow))
                                                {
                                                    oRows.Add(iRow + 1);
                                                }
                                                else
                                                {
                                                    oRows.Add(iRow);
                                                }
                                            }
                                        };
                                        #endregion
                                    }
                                    else
                                    {
                                        #region delay
                                        oActionDouble = () =>
                                        {
                                            Form oForm = this.evbetixRef.EVBETIX_Application.Forms.Item(FormUID);

                                            Grid oGrid = (Grid)oForm.Items.Item("1table").Specific;

                                            SelectedRows oRows = oGrid.Rows.SelectedRows;

                                            // A click on the row header only adds the row below,
                                            // and only when some rows are already selected and the
                                            // clicked row is not a leaf.
                                            if (oRows.Count > 0 && !oGrid.Rows.IsLeaf(iRow))
                                            {
                                                oRows.Add(iRow + 1);
                                            }
                                        };
                                        #endregion
                                    }

                                    #region start continue
                                    if (oAction != null)
                                    {
                                        Task.Factory.StartNew(oAction);
                                    }

                                    if (oActionDouble != null)
                                    {
                                        Task.Factory.StartNew(oActionDouble);
                                    }
                                    #endregion
                                }
                            }
                            break;
                        #endregion
                        #endregion

                        #region attachments selection change
                        #region BeforeAction
                        case "7gr":
                            if (pVal.BeforeAction == false)
                            {
                                Int32 iRow = pVal.Row;

                                Form oForm = this.evbetixRef.EVBETIX_Application.Forms.Item(FormUID);

                                Grid oGrid = (Grid)oForm.Items.Item("7gr").Specific;

                                SelectedRows oRows = oGrid.Rows.SelectedRows;

                                // A header click (Row -1) clears the attachment selection.
                                // Otherwise the clicked row is added unless it is already the
                                // first selected row.
                                if (pVal.Row == -1)
                                {
                                    oRows.Clear();
                                }
                                else
                                {
                                    if (oRows.Count == 0 || oRows.Item(0, BoOrderType.ot_RowOrder) != iRow)
                                    {
                                        oRows.Add(iRow);
                                    }
                                }

                                #region delay
                                // FillAttachmentFields runs after the selection has been updated,
                                // including after it was cleared.
                                System.Action oAction = () =>
                                {
                                    this.FillAttachmentFields(oForm);
                                };

                                Task.Factory.StartNew(oAction);
                                #endregion
                            }
                            break;
                        #endregion
                        #endregion

                        #region total counters switch
                        #region BeforeAction
                        // Matches counter items on the export ("5…") and error ("6…") panes whose
                        // UID contains "arr" or "line".
                        case string s when (s.StartsWith("5") || s.StartsWith("6")) && (s.Contains("arr") || s.Contains("starr") || s.Contains("line")):
                            if (pVal.BeforeAction == false)
                            {
                                // The view number is the UID's last character, for example
                                // "5line3" gives 3. int.Parse throws if that character is not a
                                // digit.
                                Int32 iTotalCounter = int.Parse(pVal.ItemUID.Substring(pVal.ItemUID.Length - 1, 1));

                                //exports
                                if (pVal.ItemUID.StartsWith("5"))
                                {
                                    // The pane is redrawn only when the view actually changes, so
                                    // clicking the counter that is already active does nothing.
                                    if (iTotalCounter != this.iCurrentExportedDataView)
                                    {
                                        this.iCurrentExportedDataView = iTotalCounter;

                                        Form oForm = this.evbetixRef.EVBETIX_Application.Forms.Item(FormUID);

                                        Task.Factory.StartNew(() =>
                                        {
                                            this.SetPaneView(oForm, "5");
                                        });
                                    }
                                }
                                else
                                {
                                    //errors
                                    if (iTotalCounter != this.iCurrentErrorDataView)
                                    {
                                        this.iCurrentErrorDataView = iTotalCounter;

                                        Form oForm = this.evbetixRef.EVBETIX_Application.Forms.Item(FormUID);

                                        Task.Factory.StartNew(() =>
                                        {
                                            this.SetPaneView(oForm, "6");
                                        });
                                    }
                                }
                            }
                            break;
                        #endregion
                        #endregion
                    }
                    break;
                #endregion
                #endregion
                #region FORM_CLOSE
                #region BeforeAction
                case BoEventTypes.et_FORM_CLOSE:
                    if (pVal.BeforeAction == true)
                    {
                        // A close is refused while a run is working.
                        if (this.bCurrentRunIsWorking == true)
                        {
                            BubbleEvent = false;
                        }
                        else
                        {
                            // Any close that did not come through Cancel is refused and replaced
                            // by a background click on "2". That click sets bButton2Pressed in its
                            // before-action, so the close it causes passes this check and bubbles.
                            if (this.bButton2Pressed == false)
                            {
                                BubbleEvent = false;

                                System.Action oAction = () =>
                                {
                                    Form oForm = this.evbetixRef.EVBETIX_Application.Forms.Item(FormUID);

                                    ((Item)oForm.Items.Item("2")).Click(BoCellClickType.ct_Regular);
                                };

                                Task.Factory.StartNew(oAction);
                            }
                        }
                    }
                    break;
                #endregion
                #endregion
                #region DOUBLE_CLICK
                #region BeforeAction
                case BoEventTypes.et_DOUBLE_CLICK:
                    switch (pVal.ItemUID)
                    {
                        #region main grid - next step
                        #region BeforeAction
                        case "1table":
                            // Only data rows react to a double-click; Row -1 (the header) is
                            // skipped.
                            if (pVal.BeforeAction == false && pVal.Row > -1)
                            {
                                Form oForm = this.evbetixRef.EVBETIX_Application.Forms.Item(FormUID);

                                Grid oGrid = (Grid)oForm.Items.Item("1table").Specific;

                                SelectedRows oRows = oGrid.Rows.SelectedRows;
                                try
                                {
                                    // The form is frozen only when the selection has to change,
                                    // but Freeze(false) in the finally block always runs, even
                                    // when nothing was frozen.
                                    if (oRows.Count == 0 || !oRows.Item(0, BoOrderType.ot_RowOrder).Equals(pVal.Row))
                                    {
                                        oForm.Freeze(true);
                                        oRows.Clear();
                                        oRows.Add(pVal.Row);
                                    }

                                    // Double-clicking a leaf row acts as a press of "next", which
                                    // runs that button's step check and step change. Group rows
                                    // only get selected.
                                    if (oGrid.Rows.IsLeaf(pVal.Row))
                                    {
                                        ((Item)oForm.Items.Item("next")).Click(BoCellClickType.ct_Regular);
                                    }
                                }
                                finally
                                {
                                    oForm.Freeze(false);
                                }
                            }
                            break;
                        #endregion

                        #endregion

                        #region saved docs/selsy matrix - confirm
                        #region BeforeAction
                        case "6gr1":
                        case "6gr2":
                        case "6gr3":
                        case "6gr4":
                            // A double-click on the U_CONFIRM header (Row -1) passes -1 straight
                            // to WriteBackConfirm without any data table row conversion.
                            if (pVal.ColUID.Equals("U_CONFIRM") && pVal.Row == -1 && pVal.BeforeAction == false)
                            {
                                Form oForm = this.evbetixRef.EVBETIX_Application.Forms.Item(FormUID);

                                this.WriteBackConfirm(oForm, pVal.ItemUID, pVal.Row);
                            }
                            break;
                        #endregion
                        #endregion
                    }
                    break;
                    #endregion
                    #endregion
            }

            return BubbleEvent;
        }
        #endregion

        #region DataEvent
        /// <summary>
        /// Handles business-object data events; the returned BubbleEvent is always true here, so
        /// nothing is cancelled.
        /// </summary>
        internal bool DataEvent(ref BusinessObjectInfo pVal)
        {
            bool BubbleEvent = true;

            switch (pVal.EventType)
            {
                #region FORM_DATA_ADD
                case BoEventTypes.et_FORM_DATA_ADD:
                    // Only a successful after-action add records the key.
                    if(pVal.BeforeAction == false && pVal.ActionSuccess == true)
                    {
                        // ObjectKey is XML text, and the DocEntry is the text between its DocEntry
                        // tags; for example "<DocEntry>12</DocEntry>" gives 12. If the text is
                        // empty, iAddedDocEntry stays unchanged. Otherwise int.Parse throws on a
                        // non-numeric value.
                        string sDocEntry = this.evbetixRef.evbetixHelp.GetSubstringBetween("<DocEntry>", "</DocEntry>", pVal.ObjectKey);
                        if (String.IsNullOrEmpty(sDocEntry) == false)
                        {
                            this.iAddedDocEntry = int.Parse(sDocEntry);
                        }
                    }
                    break;
                #endregion

                #region FORM_DATA_LOAD
                case BoEventTypes.et_FORM_DATA_LOAD:
                    if (pVal.BeforeAction == false && pVal.ActionSuccess == true)
                    {
                        Form oForm = evbetixRef.EVBETIX_Application.Forms.Item(pVal.FormUID);

                        // After a record is loaded, GetExistingDatevRun is called with -1 instead
                        // of a DocEntry, unlike the OK-button path, which passes the added key.
                        this.evbetixEntry.subUDOConnector.GetExistingDatevRun(oForm, -1);
                    }
                    break;
                #endregion
            }

            return BubbleEvent;
        }
        #endregion

    }
}
