/*
 * Loads the current run's error and attachment rows from user tables into form data tables, then
 * captions, locks and resizes the matching grids, dropping a trailing row whose key column is
 * empty or "0". SetPaneView lays out three matrices per pane and fills them according to that
 * pane's view mode, with disabling and re-enabling of drawing started on separate tasks around
 * that work. DoFinalStep either finishes the run through the external connector and closes the
 * form, or saves the run and restarts the export with buttons and folders locked. SetButtons,
 * SetFolders and the bCurrentRunIsWorking flag share that lock state, and WriteBackConfirm toggles
 * confirmation flags in the error grids before refreshing the finish button. Much of the UI work
 * is started with Task.Factory.StartNew and not awaited, so those parts may finish after the
 * calling method has returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Linq;
using Interop = SAPbouiCOM;

namespace IXRENOR.EVBETIX.DatevExtension
{
    /// <summary>
    /// Wizard Form
    /// </summary>
    internal partial class WizardForm
    {
        #region FillTables

        /// <summary>
        /// Fill the error customer data table
        /// </summary>
        /// <param name="oForm"></param>
        private void FillErrorCustomers(Interop.Form oForm)
        {
            // The query selects rows for the current run's DocEntry, or -1 when the run has none,
            // with card type 'C' and a non-null, non-empty card code, ordered by error type and
            // then LineId. The result goes into this form data table.
            string sDataTableUID = "DT_ERRCU";

            //define query
            string sQuery = string.Format(
              @"SELECT [U_CARDCODE], [U_CARDNAME], [U_TEXT]
              , [U_DETAIL], [U_TYPE], [U_CONFIRM], [LineId]
            from dbo.[{0}] WHERE [DocEntry] = {1} and [U_CARDTYPE] = 'C' and isnull(U_CARDCODE, '') <> '' 
            order by [U_TYPE], [LineId]"
               , "@SAPDATEVERROR3"
               , (CurrentDatevRun.DocEntry.HasValue ? CurrentDatevRun.DocEntry.Value.ToString() : "-1"));

            try
            {
                // The try/finally pairs Freeze(true) with Freeze(false), so the form is unfrozen
                // even if the query or a column lookup throws.
                oForm.Freeze(true);

                //find data table within the form
                Interop.DataTable oDataTable = oForm.DataSources.DataTables.Item(sDataTableUID);
                // The SQL text is passed through ConvertCommandToHana before ExecuteQuery fills
                // the data table with the result.
                oDataTable.ExecuteQuery(evbetixRef.evbetixDI.ConvertCommandToHana(sQuery));

                // remove last empty row
                object oValue = oDataTable.GetValue("U_CARDCODE", oDataTable.Rows.Count - 1);

                // Only the last row is checked. If its card code is empty or the text "0", that
                // row is removed. Example: three rows whose last code is empty leave two rows, and
                // the status caption below then shows 2.
                if (oValue != null)
                {
                    if (string.IsNullOrEmpty(oValue.ToString()) || oValue.ToString().Equals("0"))
                    {
                        oDataTable.Rows.Remove(oDataTable.Rows.Count - 1);
                    }
                }

                //find grid within the form
                Interop.Grid oGrid = (Interop.Grid)oForm.Items.Item("6gr3").Specific;

                //set sortable
                Task.Factory.StartNew(() =>
                {
                    // This loop runs on a separate task that is not awaited, so it can still be
                    // setting Sortable after the method returns and the form is unfrozen.
                    for (int i = 0; i < oGrid.Columns.Count; i++)
                    {
                        oGrid.Columns.Item(i).TitleObject.Sortable = true;
                    }
                });

                //customer number                
                oGrid.Columns.Item("U_CARDCODE").TitleObject.Caption = evbetixEntry.GetTranslationValue("Kundennummer");
                // Captions come from the translation lookup, keyed by the German text. Every
                // column set up here is read-only except the confirm checkbox.
                oGrid.Columns.Item("U_CARDCODE").Editable = false;
                // The cast to EditTextColumn is needed to set LinkedObjectType, which is a member
                // of that column type and not of the base grid column.
                Interop.EditTextColumn oColumn = (Interop.EditTextColumn)oGrid.Columns.Item("U_CARDCODE");
                oColumn.LinkedObjectType = "2";

                //customer name
                oGrid.Columns.Item("U_CARDNAME").TitleObject.Caption = evbetixEntry.GetTranslationValue("Kundenname");
                oGrid.Columns.Item("U_CARDNAME").Editable = false;

                //message
                oGrid.Columns.Item("U_TEXT").TitleObject.Caption = evbetixEntry.GetTranslationValue("Meldung");
                oGrid.Columns.Item("U_TEXT").Editable = false;

                //details
                oGrid.Columns.Item("U_DETAIL").TitleObject.Caption = evbetixEntry.GetTranslationValue("Details");
                oGrid.Columns.Item("U_DETAIL").Editable = false;

                //confirm
                oGrid.Columns.Item("U_CONFIRM").TitleObject.Caption = evbetixEntry.GetTranslationValue("Bestätigt");
                oGrid.Columns.Item("U_CONFIRM").Type = Interop.BoGridColumnType.gct_CheckBox;
                // The checkbox can be edited only while the run is not Finished and not read-only.
                // In every other case the confirmations are shown but locked.
                oGrid.Columns.Item("U_CONFIRM").Editable = CurrentDatevRun.Status != DatevRunStatus.Finished && CurrentDatevRun.ReadOnly == false ? true : false;

                //sort the column by "type"
                Task.Factory.StartNew(() =>
                {
                    // SetErrorTypeColumn gets the form and the grid and runs on its own task, so
                    // its work on the type column can complete after the grid was resized and
                    // unfrozen.
                    SetErrorTypeColumn(oForm, oGrid);
                });

                //hide linkid column
                oGrid.Columns.Item("LineId").Visible = false;

                //for free space
                oGrid.AutoResizeColumns();

                //set the grid status text
                Interop.StaticText oText = (Interop.StaticText)oForm.Items.Item("6starr3").Specific;
                // The count is taken after the trailing row check, so it shows the rows actually
                // left in the grid, for example "label (4)".
                oText.Caption = string.Format("{0} ({1})", evbetixEntry.GetTranslationForm("{Kunden}"), oDataTable.Rows.Count.ToString());
            }
            finally
            {
                oForm.Freeze(false);
            }
        }

        /// <summary>
        /// Fill the error Supplier data table
        /// </summary>
        /// <param name="oForm"></param>
        private void FillErrorSuppliers(Interop.Form oForm)
        {
            // The flow matches FillErrorCustomers, but with card type 'S', data table DT_ERRSU,
            // grid 6gr4 and status text 6starr4.
            string sDataTableUID = "DT_ERRSU";

            //define query
            string sQuery = string.Format(
              @"SELECT [U_CARDCODE], [U_CARDNAME], [U_TEXT]
              , [U_DETAIL], [U_TYPE], [U_CONFIRM], [LineId]
            from dbo.[{0}] WHERE [DocEntry] = {1} and [U_CARDTYPE] = 'S' and isnull(U_CARDCODE, '') <> '' 
            order by [U_TYPE], [LineId]"
               , "@SAPDATEVERROR3"
               , (CurrentDatevRun.DocEntry.HasValue ? CurrentDatevRun.DocEntry.Value.ToString() : "-1"));

            try
            {
                oForm.Freeze(true);

                //find data table within the form
                Interop.DataTable oDataTable = oForm.DataSources.DataTables.Item(sDataTableUID);
                oDataTable.ExecuteQuery(evbetixRef.evbetixDI.ConvertCommandToHana(sQuery));

                // remove last empty row
                object oValue = oDataTable.GetValue("U_CARDCODE", oDataTable.Rows.Count - 1);

                if (oValue != null)
                {
                    // The same trailing-row rule applies: an empty or "0" card code in the last
                    // row removes that row.
                    if (string.IsNullOrEmpty(oValue.ToString()) || oValue.ToString().Equals("0"))
                    {
                        oDataTable.Rows.Remove(oDataTable.Rows.Count - 1);
                    }
                }

                //find grid within the form
                Interop.Grid oGrid = (Interop.Grid)oForm.Items.Item("6gr4").Specific;

                //set sortable
                Task.Factory.StartNew(() =>
                {
                    for (int i = 0; i < oGrid.Columns.Count; i++)
                    {
                        oGrid.Columns.Item(i).TitleObject.Sortable = true;
                    }
                });

                //supplier number                
                oGrid.Columns.Item("U_CARDCODE").TitleObject.Caption = evbetixEntry.GetTranslationValue("Lieferantennummer");
                oGrid.Columns.Item("U_CARDCODE").Editable = false;
                Interop.EditTextColumn oColumn = (Interop.EditTextColumn)oGrid.Columns.Item("U_CARDCODE");
                oColumn.LinkedObjectType = "2";

                //supplier name
                oGrid.Columns.Item("U_CARDNAME").TitleObject.Caption = evbetixEntry.GetTranslationValue("Lieferantenname");
                oGrid.Columns.Item("U_CARDNAME").Editable = false;

                //message
                oGrid.Columns.Item("U_TEXT").TitleObject.Caption = evbetixEntry.GetTranslationValue("Meldung");
                oGrid.Columns.Item("U_TEXT").Editable = false;

                //details
                oGrid.Columns.Item("U_DETAIL").TitleObject.Caption = evbetixEntry.GetTranslationValue("Details");
                oGrid.Columns.Item("U_DETAIL").Editable = false;

                //confirm
                oGrid.Columns.Item("U_CONFIRM").TitleObject.Caption = evbetixEntry.GetTranslationValue("Bestätigt");
                oGrid.Columns.Item("U_CONFIRM").Type = Interop.BoGridColumnType.gct_CheckBox;
                // The checkbox is editable only for a run that is neither Finished nor read-only.
                oGrid.Columns.Item("U_CONFIRM").Editable = CurrentDatevRun.Status != DatevRunStatus.Finished && CurrentDatevRun.ReadOnly == false ? true : false;

                //sort the column by "type"
                Task.Factory.StartNew(() =>
                {
                    // This also runs on an unawaited task, as in the customer grid.
                    SetErrorTypeColumn(oForm, oGrid);
                });

                //hide linkid column
                oGrid.Columns.Item("LineId").Visible = false;

                //for free space
                oGrid.AutoResizeColumns();

                //set the grid status text
                Interop.StaticText oText = (Interop.StaticText)oForm.Items.Item("6starr4").Specific;
                // The supplier count is likewise taken after any trailing row was removed.
                oText.Caption = string.Format("{0} ({1})", evbetixEntry.GetTranslationForm("{Lieferanten}"), oDataTable.Rows.Count.ToString());
            }
            finally
            {
                oForm.Freeze(false);
            }
        }

        #endregion

        #region Attachments

        /// <summary>
        /// fill the attachment tab
        /// </summary>
        internal void FillAttachmentTables(Interop.Form oForm)
        {
            // The whole body runs on a new task, so the method returns before the query runs, and
            // callers cannot rely on the grid being filled at that point.
            Task.Factory.StartNew(() =>
            {
                string sDataTableUID = "DT_ATTACH";

                // The query selects attachment rows of the current run (DocEntry, or -1 when none)
                // that have a non-null, non-empty file name, in LineId order.
                string sQuery = string.Format(
                @"SELECT [U_TITLE], [U_TYPE], [U_CREATED], [U_CREATEDBY], [U_FILENAME], [U_SIZE]
              , [U_COMMENT], [LineId]
            from dbo.[{0}] WHERE [DocEntry] = {1} and isnull([U_FILENAME], '') <> '' order by [LineId]"
               , "@SAPDATEVATTACH"
               , (CurrentDatevRun.DocEntry.HasValue ? CurrentDatevRun.DocEntry.Value.ToString() : "-1"));

                try
                {
                    // Freezing happens inside the task, and the finally block unfreezes even when
                    // the query or a column lookup throws.
                    oForm.Freeze(true);

                    //find data table within the form
                    Interop.DataTable oDataTable = oForm.DataSources.DataTables.Item(sDataTableUID);
                    oDataTable.ExecuteQuery(evbetixRef.evbetixDI.ConvertCommandToHana(sQuery));

                    //remove last empty row
                    object oValue = oDataTable.GetValue("U_FILENAME", oDataTable.Rows.Count - 1);

                    // This is the same trailing-row check as in the error grids, keyed on
                    // U_FILENAME here.
                    if (oValue != null)
                    {
                        if (string.IsNullOrEmpty(oValue.ToString()) || oValue.ToString().Equals("0"))
                        {
                            oDataTable.Rows.Remove(oDataTable.Rows.Count - 1);
                        }
                    }

                    //find grid within the form
                    Interop.Grid oGrid = (Interop.Grid)oForm.Items.Item("7gr").Specific;

                    // Only captions and LineId visibility are set here. This method makes no
                    // column read-only or sortable.
                    oGrid.Columns.Item("U_TITLE").TitleObject.Caption = evbetixEntry.GetTranslationValue("Titel");
                    oGrid.Columns.Item("U_TYPE").TitleObject.Caption = evbetixEntry.GetTranslationValue("Dateityp");
                    oGrid.Columns.Item("U_CREATED").TitleObject.Caption = evbetixEntry.GetTranslationValue("Erstellt am");
                    oGrid.Columns.Item("U_CREATEDBY").TitleObject.Caption = evbetixEntry.GetTranslationValue("Erstellt von");
                    oGrid.Columns.Item("U_FILENAME").TitleObject.Caption = evbetixEntry.GetTranslationValue("Dateiname");
                    oGrid.Columns.Item("U_SIZE").TitleObject.Caption = evbetixEntry.GetTranslationValue("Dateigröße in kb");
                    oGrid.Columns.Item("U_COMMENT").TitleObject.Caption = evbetixEntry.GetTranslationValue("Bemerkung");
                    oGrid.Columns.Item("LineId").Visible = false;

                    //for free space
                    oGrid.AutoResizeColumns();
                }
                finally
                {
                    oForm.Freeze(false);
                }
            });
        }

        #endregion

        #region PanelControl

        /// <summary>
        /// Set the current pane view
        /// </summary>
        /// <param name="oForm"></param>
        /// <param name="sPane"></param>
        private void SetPaneView(Interop.Form oForm, string sPane)
        {
            // The arrow images are looked up in the executing assembly's directory, and the paths
            // are joined with a backslash.
            string sAssemblyLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            // build the picture paths
            string sPathArrowRight = string.Format("{0}\\arrow_right.png", sAssemblyLocation);
            string sPathArrowBottom = string.Format("{0}\\arrow_bottom.png", sAssemblyLocation);

            //set the current view
            int iCurrentView = sPane.Equals("5") ? iCurrentExportedDataView : iCurrentErrorDataView;

            // iCurrentView is fixed before any task starts: pane "5" uses iCurrentExportedDataView
            // and every other pane uses iCurrentErrorDataView. Disabling drawing runs on a task
            // that the layout below does not wait for.
            Task.Factory.StartNew(() =>
            {
                evbetixRef.evbetixUI.DisableFormForDrawing(oForm);
                evbetixRef.evbetixUI.SetFrozenState(oForm.UniqueID, "true");
            });

            // do the right window configurations
            int iMaxRight = oForm.Items.Item("rect4").Left - evbetixRef.evbetixUI.GetDynamicLeftPosition(7);
            int iTop = oForm.Items.Item("rect1").Top + evbetixRef.evbetixUI.GetDynamicTopPosition(5);
            int iBottom = oForm.Items.Item("rect2").Top - evbetixRef.evbetixUI.GetDynamicTopPosition(15);
            // All three matrices share iTop and iMatrixHeight. Only the left and right matrices
            // get a new Left; the body matrix keeps its horizontal position.
            int iMatrixLeft = oForm.Items.Item(sPane + "starr1").Left;
            // Example, if the dynamic helpers returned their inputs unchanged: rect1.Top 100 and
            // rect2.Top 500 give iTop 105, iBottom 485 and a height of 485 - 105 - 70 = 310.
            int iMatrixHeight = iBottom - iTop - evbetixRef.evbetixUI.GetDynamicHeight(70);

            // Item UIDs are built from the pane prefix, so pane "5" uses 5mtx1, 5but1, 5mtx2 and
            // so on.
            Task.Factory.StartNew(() =>
            {
                //Left
                Interop.Matrix oLeftMatrix = (Interop.Matrix)oForm.Items.Item(sPane + "mtx1").Specific;
                Interop.Button oButLeft = (Interop.Button)oForm.Items.Item(sPane + "but1").Specific;

                Task.Factory.StartNew(() =>
                {
                    // The left button is hidden in views 1 and 2 and shown for any other value,
                    // including 0.
                    oButLeft.Item.Visible = iCurrentView == 2 || iCurrentView == 1 ? false : true;
                });

                oLeftMatrix.Item.Height = iMatrixHeight;
                oLeftMatrix.Item.Top = iTop;
                oLeftMatrix.Item.Left = iMatrixLeft;

                // Each matrix is cleared before it is refilled, so rows from the previously shown
                // mode do not remain.
                oLeftMatrix.Clear();

                //Body
                Interop.Matrix oBodyMatrix = (Interop.Matrix)oForm.Items.Item(sPane + "mtx2").Specific;
                Interop.Button oButBody = (Interop.Button)oForm.Items.Item(sPane + "but2").Specific;

                Task.Factory.StartNew(() =>
                {
                    // The body button follows the same rule as the left one.
                    oButBody.Item.Visible = iCurrentView == 2 || iCurrentView == 1 ? false : true;
                });

                oBodyMatrix.Item.Height = iMatrixHeight;
                oBodyMatrix.Item.Top = iTop;

                oBodyMatrix.Clear();

                //Right
                Interop.Matrix oRightMatrix = (Interop.Matrix)oForm.Items.Item(sPane + "mtx3").Specific;
                Interop.Button oButRight = (Interop.Button)oForm.Items.Item(sPane + "but3").Specific;

                Task.Factory.StartNew(() =>
                {
                    // The right button is shown only in view 1.
                    oButRight.Item.Visible = iCurrentView == 1 ? true : false;
                });

                oRightMatrix.Item.Height = iMatrixHeight;
                oRightMatrix.Item.Top = iTop;
                oRightMatrix.Item.Left = iMaxRight;

                oRightMatrix.Clear();

                // View 2 fills the left matrix with monthly sums and the body matrix with the
                // posting journal, each only when its list is non-null and non-empty. The right
                // matrix stays cleared.
                if (iCurrentView == 2)
                {
                    #region Vertical

                    // monthly summaries
                    if (CurrentDatevRun.monthlySums != null && CurrentDatevRun.monthlySums.Count > 0)
                    {
                        SetFolderPicture(oForm, sPane + "mtx1", sPathArrowBottom);
                        SetVerticalMonthlySummaries(oForm, sPane + "mtx1", CurrentDatevRun);
                    }

                    //Body
                    if (CurrentDatevRun.postingJournal != null && CurrentDatevRun.postingJournal.Count > 0)
                    {
                        SetFolderPicture(oForm, sPane + "mtx2", sPathArrowBottom);
                        SetVerticalPostingJournal(oForm, sPane + "mtx2", CurrentDatevRun);
                    }

                    evbetixRef.evbetixUI.AutoResizeMatrixColumns(oForm.UniqueID, sPane + "mtx1");
                    evbetixRef.evbetixUI.AutoResizeMatrixColumns(oForm.UniqueID, sPane + "mtx2");

                    #endregion
                }
                else if (iCurrentView == 1)
                {
                    #region Graphical

                    // View 1 fills both matrices in graphical form when either list has entries,
                    // so an empty list still gets its graphical fill call if the other one is
                    // non-empty.
                    if ((CurrentDatevRun.monthlySums != null && CurrentDatevRun.monthlySums.Count > 0)
                      || CurrentDatevRun.postingJournal != null && CurrentDatevRun.postingJournal.Count > 0)
                    {
                        SetFolderPicture(oForm, sPane + "mtx1", sPathArrowRight);
                        SetFolderPicture(oForm, sPane + "mtx2", sPathArrowRight);

                        SetGraphicalMonthlySums(oForm, sPane + "mtx1", CurrentDatevRun);
                        SetGraphicalPostingJournal(oForm, sPane + "mtx2", CurrentDatevRun);
                    }

                    #endregion
                }
                else if (iCurrentView == 0)
                {
                    #region right

                    //postingJournal
                    if (CurrentDatevRun.postingJournal != null && CurrentDatevRun.postingJournal.Count > 0)
                    {
                        // In view 0, up to three sections are written to the same matrix, mtx3, in
                        // this order: posting journal, central bank report, ZD summary records.
                        // Each section sets mtx3's folder picture again. Any view value other than
                        // 0, 1 or 2 fills no matrix.
                        SetFolderPicture(oForm, sPane + "mtx3", sPathArrowBottom);
                        SetVerticalPostingJournal(oForm, sPane + "mtx3", CurrentDatevRun);
                    }

                    // central bank report
                    if (CurrentDatevRun.bankStatementReference != null || CurrentDatevRun.reportingToBundesbank != null)
                    {
                        // This section is entered when either reference is set; both are not
                        // required.
                        SetFolderPicture(oForm, sPane + "mtx3", sPathArrowBottom);
                        SetVerticalCentralBankReport(oForm, sPane + "mtx3", CurrentDatevRun);
                    }

                    //zd summary record
                    if (CurrentDatevRun.ZDSummaryNumberAR.HasValue || CurrentDatevRun.ZDSummaryNumberAP.HasValue)
                    {
                        // Either summary number having a value is enough to add this section.
                        SetFolderPicture(oForm, sPane + "mtx3", sPathArrowBottom);
                        SetVerticalZDSummaryRecords(oForm, sPane + "mtx3", CurrentDatevRun);
                    }

                    evbetixRef.evbetixUI.AutoResizeMatrixColumns(oForm.UniqueID, sPane + "mtx3");

                    #endregion
                }

                Task.Factory.StartNew(() =>
                {
                    // Drawing is re-enabled as the last step of the layout task, after the
                    // matrices for any view value were filled.
                    evbetixRef.evbetixUI.EnableFormAfterDrawing(oForm);
                    evbetixRef.evbetixUI.SetFrozenState(oForm.UniqueID, "false");
                });
            });
        }

        #endregion

        #region Final

        /// <summary>
        /// DO final step
        /// </summary>
        private void DoFinalStep(Interop.Form oForm)
        {
            // bClose becomes true only when FinishRun succeeds, and it chooses between closing the
            // form and the save-and-export path below.
            bool bClose = false;

            #region FinishRun

            // Finishing is attempted only for a run that is unfinished, writable and already
            // exported.
            if (CurrentDatevRun.Status != DatevRunStatus.Finished && CurrentDatevRun.ExportDone == true && CurrentDatevRun.ReadOnly == false)
            {
                // check confirmation of the errorentries
                if (sCheckFolderUids.Contains(oForm.UniqueID) && oForm.PaneLevel != 7)
                {
                    // If this form's UID is still in sCheckFolderUids and the error pane (level 7)
                    // is not shown, the method opens folder7, removes the UID and stops. The next
                    // call then skips this check and goes to the prompt.
                    oForm.Items.Item("folder7").Click();

                    sCheckFolderUids.Remove(oForm.UniqueID);

                    return;
                }

                // ask for finalize run
                if (evbetixRef.EVBETIX_Application.MessageBox(evbetixEntry.GetTranslationMessage("Der Exportlauf wird abgeschlossen und der Assistent beendet. Möchten Sie fortfahren?")
                    , 1, evbetixEntry.GetTranslationValue("Ja"), evbetixEntry.GetTranslationValue("Nein")) != 1)
                {
                    // Any answer other than the first button ("Ja") returns without any change.
                    return;
                }

                // call finish run function
                bool bCheck = evbetixEntry.subExternalConnector.FinishRun(oForm, CurrentDatevRun);

                // When FinishRun returns false, the status stays unfinished and the method
                // continues to the save-and-export path.
                if (bCheck == true)
                {
                    // set status
                    CurrentDatevRun.Status = DatevRunStatus.Finished;

                    bClose = true;

                    // save values in form
                    evbetixEntry.subUDOConnector.WriteDataSourceValue(oForm, "U_STATUS");

                    // The status is written both to the form data source and directly to the run
                    // table row for this DocEntry. The closing branch below does not call
                    // RequestSaveRun.
                    evbetixRef.evbetixDI.EVBETIXExecuteCommand(string.Format("UPDATE dbo.[{0}] SET [U_STATUS] = 5 where [DocEntry] = {1}",
                    "@SAPDATEVRUN"
                    , CurrentDatevRun.DocEntry));
                }
            }

            #endregion

            #region Update

            //if mode is okay then set this mode to update
            if (CurrentDatevRun.Status != DatevRunStatus.Finished && oForm.Mode == Interop.BoFormMode.fm_OK_MODE && CurrentDatevRun.ReadOnly == false)
            {
                // This switch is skipped once the run is finished, which includes the case right
                // after a successful FinishRun.
                oForm.Mode = Interop.BoFormMode.fm_UPDATE_MODE;
            }

            #endregion

            #region Save Run && Close

            // after the finish run was called
            if (bClose == true)
            {
                oForm.Close();
            }
            else
            {
                // save the run if it is not already done
                RequestSaveRun(oForm, false);

                // if the run is already finished 
                if (CurrentDatevRun.Status == DatevRunStatus.Finished || CurrentDatevRun.ReadOnly == true)
                {
                    // A finished or read-only run is closed right after the save request and never
                    // reaches the export restart.
                    oForm.Close();

                    return;
                }

                // reset export done
                CurrentDatevRun.ExportDone = false;

                // change working status
                bCurrentRunIsWorking = true;

                // set buttons
                SetButtons(oForm, false);

                //call export method
                if (oForm.PaneLevel != 4)
                {
                    //goto the export folder - then start the export
                    oForm.Items.Item("folder4").Click();
                }

                // ExportDone was reset and bCurrentRunIsWorking set before SetButtons, so prev,
                // next and item 2 are disabled whatever bEnable is. Folders 5, 6 and 7 are
                // disabled now, and the export pane (level 4) was opened first if it was not
                // shown.
                SetFolders(oForm, false);

                Task.Factory.StartNew(() =>
                {
                    // The export runs on an unawaited task, so DoFinalStep returns while it may
                    // still be running. The working flag stays set here.
                    evbetixEntry.subExternalConnector.CallExportFunction(oForm, CurrentDatevRun);
                });
            }

            #endregion
        }



        /// <summary>
        /// set buttons
        /// </summary>
        /// <param name="oForm"></param>
        /// <param name="bEnable"></param>
        internal void SetButtons(Interop.Form oForm, bool bEnable)
        {
            try
            {
                // While a run is working, the caller's bEnable is overridden, so every button
                // handled here is disabled.
                if (bCurrentRunIsWorking == true)
                {
                    bEnable = false;
                }

                oForm.Freeze(true);

                // On step 1, prev is always disabled, even when bEnable is true.
                if (iCurrentStep == 1)
                {
                    oForm.Items.Item("prev").Enabled = false;
                }
                else
                {
                    oForm.Items.Item("prev").Enabled = bEnable;
                }

                oForm.Items.Item("next").Enabled = bEnable;
                // next and item 2 follow bEnable in every step.
                oForm.Items.Item("2").Enabled = bEnable;
            }
            finally
            {
                oForm.Freeze(false);
            }
        }

        /// <summary>
        /// set the folders
        /// </summary>
        /// <param name="oForm"></param>
        /// <param name="bEnable"></param>
        internal void SetFolders(Interop.Form oForm, bool bEnable)
        {
            try
            {
                oForm.Freeze(true);

                // folder5 and folder6 simply follow bEnable.
                oForm.Items.Item("folder5").Enabled = bEnable;
                oForm.Items.Item("folder6").Enabled = bEnable;

                //check if error folder should be enabled
                if (bEnable)
                {
                    Interop.Item oItem = oForm.Items.Item("folder7");

                    // folder7 is enabled only when no entry in the journal, account and partner
                    // error lists is unconfirmed. Empty lists count as confirmed because Any
                    // returns false. Example: one unconfirmed partner error keeps folder7
                    // disabled.
                    if (!CurrentDatevRun.ErrorJournal.Any(j => j.U_CONFIRM == false)
                      && !CurrentDatevRun.ErrorAccount.Any(j => j.U_CONFIRM == false)
                      && !CurrentDatevRun.ErrorPartner.Any(j => j.U_CONFIRM == false))
                    {
                        oItem.Enabled = true;
                    }
                    else
                    {
                        oItem.Enabled = false;
                    }
                }
                else
                {
                    // When disabling, all three folders end up disabled.
                    oForm.Items.Item("folder7").Enabled = bEnable;
                }
            }
            finally
            {
                oForm.Freeze(false);
            }
        }

        /// <summary>
        /// Reset run - current run will be set to 0 if no run is 
        /// currently working - in others cases set the current run to current value
        /// </summary>
        /// <param name="oForm"></param>
        private void ResetRun(Interop.Form oForm)
        {
            // reset run
            if (iCurrentPercentRun != 0 && bCurrentRunIsWorking == false)
            {
                // The percentage is cleared only when no run is working, so an export in progress
                // keeps its value.
                iCurrentPercentRun = 0;
            }

            // The bar is refreshed in both cases.
            SetProgressBar(oForm);
        }

        #endregion

        #region Extern

        /// <summary>
        /// Write back confirm
        /// </summary>
        private void WriteBackConfirm(Interop.Form oForm, string itemUID, int row = -1)
        {
            try
            {
                // 6gr1, 6gr2 and 6gr3 map to DT_ERRJE, DT_ERRGL and DT_ERRCU. Any other UID,
                // including 6gr4, uses DT_ERRSU.
                oForm.Freeze(true);

                //get dataview
                Interop.DataTable oDataTable = oForm.DataSources.DataTables.Item(itemUID.Equals("6gr1") ? "DT_ERRJE" :
                itemUID.Equals("6gr2") ? "DT_ERRGL" : itemUID.Equals("6gr3") ? "DT_ERRCU" : "DT_ERRSU");

                //set value
                bool bOk = false;

                // A row of -1 (the default) toggles every row together. Any other row toggles only
                // that row.
                if (row == -1)
                {
                    bool bFirst = true;

                    for (var i = 0; i < oDataTable.Rows.Count; i++)
                    {
                        if (bFirst == true)
                        {
                            // The new value comes from the first row only: "Y" there sets every
                            // row to false, and anything else sets every row to true. Example:
                            // rows Y, N, Y all become false; rows N, Y, Y all become true.
                            bOk = !oDataTable.GetValue("U_CONFIRM", i).ToString().Equals("Y");
                            bFirst = false;
                        }

                        // The last argument is false for the bulk pass and true for a single row.
                        // An empty table makes no calls.
                        WriteBackConfirm(oDataTable, bOk, i, false);
                    }
                }
                else
                {
                    // The single row is flipped: "Y" gives false, and any other value gives true.
                    bOk = !oDataTable.GetValue("U_CONFIRM", row).ToString().Equals("Y");

                    WriteBackConfirm(oDataTable, bOk, row, true);
                }

                //set finish button
                Task.Factory.StartNew(() =>
                {
                    // SetFinishButton runs on its own task after the values are written, so it can
                    // run after the form has been unfrozen.
                    SetFinishButton(oForm);
                });
            }
            finally
            {
                oForm.Freeze(false);
            }
        }

        #endregion
    }
}
