/*
 * Runs the step-by-step wizard for an export run on an SAP Business One UI form, with the shared
 * field iCurrentStep choosing what each step shows. SetStep picks the step texts and loads that
 * step's data. It then sets the captions in parallel tasks and, once they finish, updates the pane
 * level, the navigation buttons and the overview. The "newrun" user data source holds the scenario
 * picked on pane 2. SetFormByRunType uses it to show or hide the saved-runs grid and filter, and
 * FillSettingsPanel uses it to create a new CurrentDatevRun, copy an existing one or open one
 * read-only. FindLineByFilter and GetSelectedRun link grid rows to DatevRuns entries through
 * FrontEndTableRow. Much of the work is queued with Task.Factory.StartNew and not awaited, so
 * those tasks have no fixed order.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using IXRENOR.EVBETIX;

namespace IXRENOR.EVBETIX.DatevExtension {
    internal partial class WizardForm {
        #region Progress
        /// <summary>
        /// Sets the current step of the datev run wizard and formats form.
        /// </summary>
        /// <param name="oForm">SAP Wizard Form</param>
        internal void SetStep(SAPbouiCOM.Form oForm) {
            // The texts start empty, and only steps 2, 3 and 4 set them, so any other step (such
            // as step 1) shows blank title and description captions.
            string sTitle = "";
            string sDescription1 = "";
            string sDescription2 = "";
            string sDescription3 = "";

            switch (iCurrentStep) {
                case 2:
                    #region Step 2
                    // The pane level still holds the previous step here, because the new level is
                    // only assigned in the continuation further down. So the decimal warning
                    // appears only when moving from pane 1 into step 2, not when going back from
                    // step 3.
                    if (oForm.PaneLevel == 1) {
                        //Changes behavior of form according to decimal count
                        SAPbobsCOM.Recordset oMoneyDecimals = (SAPbobsCOM.Recordset)evbetixRef.EVBETIX_Company.GetBusinessObject(SAPbobsCOM.BoObjectTypes.BoRecordset);
                        // Reads the amount decimal setting from the company administration table;
                        // the first field of the first row is used.
                        oMoneyDecimals.DoQuery("SELECT \"SumDec\" FROM \"OADM\"");

                        // Stays 0 when the query returns no rows, which skips the warning.
                        int iMaxSummaryDecimals = 0;
                        if (oMoneyDecimals.RecordCount > 0) {
                            iMaxSummaryDecimals = Convert.ToInt32(oMoneyDecimals.Fields.Item(0).Value);
                        }

                        // For example, a setting of 3 shows the Yes/No box, while 2 or fewer
                        // continues silently.
                        if (Convert.ToInt32(iMaxSummaryDecimals) > 2) {
                            int iResult = evbetixRef.EVBETIX_Application.MessageBox(evbetixEntry.GetTranslationMessage(String.Format("Vorsicht: Sie verwenden nicht DATEV konforme Einstellungen!\n" +
                                                                            "Das System verwendet mehr als zwei Dezimalstellen für Beträge. " +
                                                                            "(Administration > Systeminitialisierung > Allgemeine Einstellungen > Anzeige)\n\n" +
                                                                            "Die Werte können nur gerundet mit zwei Dezimalstellen an DATEV übergeben werden.\n\n" +
                                                                            "Trotzdem fortfahren?")), 2, evbetixEntry.GetTranslationValue("Ja"), evbetixEntry.GetTranslationValue("Nein"), "");

                            //Cancel
                            if (iResult == 2) {
                                // Choosing the second button ("Nein") closes the form and leaves
                                // SetStep at once, so no captions, pane or buttons are updated.
                                oForm.Close();
                                return;
                            }
                        }
                    }

                    sTitle = evbetixEntry.GetTranslationMessage("Szenario Auswahl");
                    sDescription1 = evbetixEntry.GetTranslationMessage("Wählen Sie ein entsprechendes Szenario aus nach dem der Assistent ausgeführt werden soll.");
                    sDescription2 = evbetixEntry.GetTranslationMessage("Delta Export: Exportiert alle Journalbuchung, die sich noch nicht in einem abgeschlossenen Export-Lauf befinden und in dem entsprechenden Zeitraum verbucht wurden.");
                    sDescription3 = "";

                    // The saved runs table is loaded in the background and not awaited, so step 2
                    // can appear before the grid is filled.
                    Task.Factory.StartNew(() => { LoadSavedTable(oForm); });
                    #endregion
                    break;
                case 3:
                    #region Step 3
                    sTitle = evbetixEntry.GetTranslationMessage("Parameter");
                    sDescription1 = "";
                    sDescription2 = evbetixEntry.GetTranslationMessage("Definieren Sie die allgemeinen Parameter für den Datevlauf.");
                    sDescription3 = "";

                    // Blocks until FillSettingsPanel returns, so the run selection is done before
                    // the captions change. Because the pane level is still 2 when coming from step
                    // 2, FillSettingsPanel picks or creates the run here. Coming back from step 4
                    // (pane 4), it only refreshes the fields of the current run.
                    Task.WaitAll(new[] { Task.Factory.StartNew(() => { FillSettingsPanel(oForm); }) });
                    #endregion
                    break;
                case 4:
                    #region Step 4
                    sTitle = evbetixEntry.GetTranslationMessage("Zusammenfassung und Speicherung");
                    sDescription1 = evbetixEntry.GetTranslationMessage("Die Zusammenfassung zeigt die Anzahl der exportierten Journalbuchungen, Konten und Geschäftspartner, die mit diesem Datevlauf erzeugt");
                    sDescription2 = evbetixEntry.GetTranslationMessage("oder simuliert wurden. Fehler und Warnungen, die ein abschließen des Laufes verhindern werden in einem separaten Reiter angezeigt");
                    sDescription3 = evbetixEntry.GetTranslationMessage("und müssen entweder korrigiert bzw. bestätigt werden bevor der Lauf abgeschlossen werden kann.");
                    #endregion
                    break;
            }

            try {
                // Freezing stops redraws during the caption and pane changes. The form is unfrozen
                // at the end of the continuation, or in the catch if starting the tasks throws.
                oForm.Freeze(true);
                // The five caption tasks run in parallel, and the continuation runs once all of
                // them have completed. SetStep itself returns as soon as the continuation is
                // scheduled.
                Task.Factory.ContinueWhenAll(new[] {
                        Task.Factory.StartNew(() => { ((SAPbouiCOM.StaticText)oForm.Items.Item("step").Specific).Caption = string.Format(evbetixEntry.GetTranslationValue("Schritt {0} von {1}"), iCurrentStep, iMaxSteps); }),
                        Task.Factory.StartNew(() => { ((SAPbouiCOM.StaticText)oForm.Items.Item("steptitle").Specific).Caption = sTitle; }),
                        Task.Factory.StartNew(() => { ((SAPbouiCOM.StaticText)oForm.Items.Item("stepdesc1").Specific).Caption = sDescription1; }),
                        Task.Factory.StartNew(() => { ((SAPbouiCOM.StaticText)oForm.Items.Item("stepdesc2").Specific).Caption = sDescription2; }),
                        Task.Factory.StartNew(() => { ((SAPbouiCOM.StaticText)oForm.Items.Item("stepdesc3").Specific).Caption = sDescription3; })}, tasks => {

                    // Back navigation is disabled only on the first step.
                    oForm.Items.Item("prev").Enabled = !(iCurrentStep == 1);
                    SAPbouiCOM.Button btnNext = ((SAPbouiCOM.Button)oForm.Items.Item("next").Specific);
                    // Pane numbers match step numbers, so step n shows the items placed on pane n.
                    oForm.PaneLevel = iCurrentStep;

                    if (iCurrentStep == 4) {
                        // On the summary step the folder4 tab is clicked so that its contents are
                        // the ones displayed.
                        oForm.Items.Item("folder4").Click(SAPbouiCOM.BoCellClickType.ct_Regular);
                    }
                    else if (iCurrentStep == 3) {
                        Task.Factory.StartNew(() => { SetSettingsPanelJournalTypesVisible(oForm); });
                    }


                    // Any step before the last one offers plain forward navigation; on the last
                    // step the caption depends on the run's state.
                    if (iCurrentStep != iMaxSteps) {
                        btnNext.Caption = evbetixEntry.GetTranslationValue("&Weiter");
                        oForm.Items.Item("next").Enabled = true;
                    }
                    else {
                        //if it's the last step but the current run is already finished --> set 'Finished'

                        if (CurrentDatevRun.Status != DatevRunStatus.Finished && !CurrentDatevRun.ReadOnly) {
                            // Only a run that is neither finished nor read-only can be started;
                            // its progress is reset to 0 first.
                            btnNext.Caption = evbetixEntry.GetTranslationValue("&Start");

                            iCurrentPercentRun = 0;
                            SetProgressBar(oForm);
                        }
                        else {
                            // A finished or read-only run can only be closed from the last step.
                            btnNext.Caption = evbetixEntry.GetTranslationValue("&Beenden");
                        }

                        // Waits for the overview pane to be filled before the form is unfrozen.
                        Task.WaitAll(new[] { Task.Factory.StartNew(() => { FillOverviewPane(oForm); }) });
                    }
                oForm.Freeze(false);
                    });
            }
            catch {
                oForm.Freeze(false);
            }
        }
        #endregion

        /// <summary>
        /// Configures the formular according to the inserted DatevRun table row.
        /// </summary>
        ///<param name="oForm">Wizard Form</param>
        private void SetFormByRunType(SAPbouiCOM.Form oForm) {
            // The value "1" is the new-run scenario; any other value works from saved runs and
            // needs the grid and filter.
            string sRunType = oForm.DataSources.UserDataSources.Item("newrun").ValueEx;
            bool bShowExtFilter = !sRunType.Equals("1");

            try {
                oForm.Freeze(true);
                ((SAPbouiCOM.Item)oForm.Items.Item("dummy")).Click(SAPbouiCOM.BoCellClickType.ct_Regular);
                oForm.Items.Item("1stgroup").Visible = bShowExtFilter;
                oForm.Items.Item("1cogroup").Visible = bShowExtFilter;
                oForm.Items.Item("1stfilter").Visible = bShowExtFilter;
                oForm.Items.Item("1edfilter").Visible = bShowExtFilter;
                oForm.Items.Item("1table").Visible = bShowExtFilter;
                // The two check boxes follow the same rule as bShowExtFilter: hidden only for "1".
                oForm.Items.Item("1chfinish").Visible = !sRunType.Equals("1");
                oForm.Items.Item("1chlast").Visible = !sRunType.Equals("1");

                if (bShowExtFilter) {
                    // The table is reloaded in the background only when it is visible.
                    Task.Factory.StartNew(() => LoadSavedTable(oForm));
                }
            }
            finally {
                // Runs even if an item lookup throws, so the form is never left frozen.
                oForm.Freeze(false);
            }
        }

        /// <summary>
        /// Function to show only lines in data table according to the inserted filter.
        /// </summary>
        /// <param name="oForm">Wizard Form</param>
        private void FindLineByFilter(SAPbouiCOM.Form oForm) {
            SAPbouiCOM.EditText oEdit = ((SAPbouiCOM.EditText)oForm.Items.Item("1edfilter").Specific);
            // Both the filter and every compared field are lowercased, so matching ignores case.
            string sFilter = oEdit.String.ToLower();
            SAPbouiCOM.Grid oGrid = ((SAPbouiCOM.Grid)oForm.Items.Item("1table").Specific);

            var selected = false;
            // Non-leaf rows are skipped, so only data rows of a grouped grid are tested.
            for (int i = 0; i < oGrid.Rows.Count; i++) {
                if (oGrid.Rows.IsLeaf(i)) {
                    // Grid row positions can differ from data table rows after sorting or
                    // grouping, so the data table index is used to find the run.
                    int iTableRow = oGrid.GetDataTableRowIndex(i);

                    // A row matches when its run's status, id, description, or start or end date
                    // (short date text) contains the filter. For example, "fin" matches status
                    // Finished. An empty filter matches the first leaf row that has a run.
                    var FilteredRun = DatevRuns.FirstOrDefault(j => {
                        if (j.FrontEndTableRow == iTableRow)
                        {
                            return (((j.Status).ToString().ToLower().Contains(sFilter))
                                    || (j.RunId.ToLower().Contains(sFilter))
                                    || (j.Description.ToLower().Contains(sFilter))
                                    || (j.Start.Value.ToShortDateString().ToLower().Contains(sFilter))
                                    || (j.End.Value.ToShortDateString().ToLower().Contains(sFilter)));
                        }

                        return false;
                    });

                    if (FilteredRun != null)
                    {
                        try {
                            // Selects the first matching row, and the break stops the search
                            // there. If the selection throws, the loop moves on to the next row
                            // instead.
                            oGrid.Rows.SelectedRows.Add(i);
                            selected = true;
                        }
                        catch {
                            continue;
                        }
                        break;
                    }
                }
            }

            // When no row matched, the selection is cleared so that no stale row stays selected.
            if (!selected) {
                oGrid.Rows.SelectedRows.Clear();
            }
        }

        #region Settings Panel

        /// <summary>
        /// Fills the settings panel according to the selected DATEV run
        /// </summary>
        ///<param name="oForm">Wizard Form</param>
        private void FillSettingsPanel(SAPbouiCOM.Form oForm, bool GetRun = true) {
            //Load stored filter
            string sRunType = oForm.DataSources.UserDataSources.Item("newrun").ValueEx;

            //Clear edit mode
            oForm.DataSources.UserDataSources.Item("3edit").ValueEx = "N";

            // A run is only chosen when the call comes from pane 2 with GetRun set; otherwise
            // CurrentDatevRun is kept and only its fields and enablement are refreshed.
            if (oForm.PaneLevel.Equals(2)) {
                if (GetRun) {
                    if (sRunType.Equals("1")) {
                        GetNewRun(oForm);
                    }
                    else if (sRunType.Equals("2")) {
                        // Scenario "2" copies the settings of the selected saved run into a new
                        // current run.
                        DatevRun SelectedRun = GetSelectedRun(oForm);
                        GetCurrentRunBasedOnExisting(oForm, SelectedRun);

                        Task.Factory.StartNew(() => { SetDefaultSeries(oForm); });
                        Task.Factory.StartNew(() => { FillStatusCombo(oForm); });
                    }
                    else if (sRunType.Equals("3") || sRunType.Equals("4")) {

                        DatevRun SelectedRun = GetSelectedRun(oForm);

                        // For scenarios "3" and "4", the user chooses between a new run based on
                        // the selection (button 1) and a read-only view of it (button 2).
                        int iOption = evbetixRef.EVBETIX_Application.MessageBox(evbetixEntry.GetTranslationMessage("Möchten Sie einen neuen Lauf erstellen oder den vorhandenen Lauf anzeigen?"), 1,
                                                                    evbetixEntry.GetTranslationValue("Neuer Lauf"), evbetixEntry.GetTranslationValue("Nur Anzeigen"), "");
                        switch (iOption) {

                            #region Create new run and duplicate settings
                            case 1:
                                GetCurrentRunBasedOnExisting(oForm, SelectedRun);
                                // The new run keeps the selected run's DocEntry as
                                // FinishedDocEntry. Scenario "3" then yields a delta run and "4" a
                                // complete run.
                                CurrentDatevRun.FinishedDocEntry = SelectedRun.DocEntry;

                                CurrentDatevRun.RunType = sRunType.Equals("3") ? DatevRunType.ExistingRunDelta : DatevRunType.ExitingRunComplete;        //Set run type

                                Task.Factory.StartNew(() => { SetDefaultSeries(oForm); });
                                Task.Factory.StartNew(() => { FillStatusCombo(oForm); });
                                Task.Factory.StartNew(() => { FillStatusCombo(oForm); });
                                break;
                            #endregion

                            #region Open docEntry in read-only mode
                            case 2:
                                // Loads the saved run by its DocEntry into the form, and it is
                                // then marked read-only. On the last step this makes the next
                                // button read "Beenden" instead of "Start".
                                evbetixEntry.subUDOConnector.GetExistingDatevRun(oForm, SelectedRun.DocEntry.Value);
                                FillDefaultDatevSettings(CurrentDatevRun);

                                CurrentDatevRun.RunType = sRunType.Equals("3") ? DatevRunType.ExistingRunDelta : DatevRunType.ExitingRunComplete;        //Set run type
                                CurrentDatevRun.ReadOnly = true;                                                                //Read-only mode

                                Task.Factory.StartNew(() => { FillStatusCombo(oForm); });
                                break;
                            #endregion
                        }
                    }
                }
            }

            //Do not wait here to prevent freezing of the UI
            Task.Factory.StartNew(() => { FillSettingsPanelFields(oForm, CurrentDatevRun); });
            // The field filling and the enabling are queued without waiting, so they may run in
            // either order relative to each other and to the tasks queued above.
            Task.Factory.StartNew(() => { EnableSettingsPanel(oForm); });
        }
       
        private void GetNewRun(SAPbouiCOM.Form oForm) {
            // Switches the form to add mode and replaces CurrentDatevRun with a fresh run.
            oForm.Mode = SAPbouiCOM.BoFormMode.fm_ADD_MODE;
            CurrentDatevRun = new DatevRun();

            // The defaults are: status in preparation, no description, no dates, and customers,
            // suppliers, accounts and journal entries included, with the sales, purchase and
            // manual journal subsets off. Each value is followed by a queued write of the matching
            // form data source.
            CurrentDatevRun.Status = DatevRunStatus.InPreparation;
            CurrentDatevRun.ExportDone = false;
            CurrentDatevRun.ExportForced = true;
            Task.Factory.StartNew(() => evbetixEntry.subUDOConnector.WriteDataSourceValue(oForm, "U_STATUS"));

            CurrentDatevRun.Description = "";
            Task.Factory.StartNew(() => evbetixEntry.subUDOConnector.WriteDataSourceValue(oForm, "U_DESC"));

            CurrentDatevRun.AllJournalEntries = true;
            Task.Factory.StartNew(() => evbetixEntry.subUDOConnector.WriteDataSourceValue(oForm, "U_ALLTYPES"));

            CurrentDatevRun.ByDocumentDate = true;
            Task.Factory.StartNew(() => evbetixEntry.subUDOConnector.WriteDataSourceValue(oForm, "U_DATETYPE"));

            CurrentDatevRun.Start = null;
            Task.Factory.StartNew(() => evbetixEntry.subUDOConnector.WriteDataSourceValue(oForm, "U_START"));

            CurrentDatevRun.End = null;
            Task.Factory.StartNew(() => evbetixEntry.subUDOConnector.WriteDataSourceValue(oForm, "U_END"));

            CurrentDatevRun.FiscalStart = null;
            Task.Factory.StartNew(() => evbetixEntry.subUDOConnector.WriteDataSourceValue(oForm, "U_STARTFISCAL"));

            CurrentDatevRun.Customers = true;
            Task.Factory.StartNew(() => evbetixEntry.subUDOConnector.WriteDataSourceValue(oForm, "U_CUSTOMERS"));

            CurrentDatevRun.Suppliers = true;
            Task.Factory.StartNew(() => evbetixEntry.subUDOConnector.WriteDataSourceValue(oForm, "U_SUPPLIERS"));

            CurrentDatevRun.GLAccounts = true;
            Task.Factory.StartNew(() => evbetixEntry.subUDOConnector.WriteDataSourceValue(oForm, "U_GLACCOUNTS"));

            CurrentDatevRun.JournalEntries = true;
            Task.Factory.StartNew(() => evbetixEntry.subUDOConnector.WriteDataSourceValue(oForm, "U_JOURNALS"));

            CurrentDatevRun.JournalSales = false;
            Task.Factory.StartNew(() => evbetixEntry.subUDOConnector.WriteDataSourceValue(oForm, "U_SALES"));

            CurrentDatevRun.JournalPurchase = false;
            Task.Factory.StartNew(() => evbetixEntry.subUDOConnector.WriteDataSourceValue(oForm, "U_PURCHASE"));

            CurrentDatevRun.JournalManual = false;
            Task.Factory.StartNew(() => evbetixEntry.subUDOConnector.WriteDataSourceValue(oForm, "U_MANUAL"));

            CurrentDatevRun.RunType = DatevRunType.NewRun;
            // The run type is set before the default settings are filled in.
            FillDefaultDatevSettings(CurrentDatevRun);

            Task.Factory.StartNew(() => { SetDefaultSeries(oForm); });
            Task.Factory.StartNew(() => { FillStatusCombo(oForm); });
        }

        private DatevRun GetSelectedRun(SAPbouiCOM.Form oForm) {
            //Get selected Table Row of extended filter table
            SAPbouiCOM.Grid oGrid = ((SAPbouiCOM.Grid)oForm.Items.Item("1table").Specific);
            SAPbouiCOM.SelectedRows oSelected = oGrid.Rows.SelectedRows;
            // Takes the first selected row in row order, maps it to its data table index, and
            // returns the run with that FrontEndTableRow, or null when none has it.
            DatevRun SelectedRun = DatevRuns.FirstOrDefault(j => j.FrontEndTableRow.Equals(oGrid.GetDataTableRowIndex(oSelected.Item(0, SAPbouiCOM.BoOrderType.ot_RowOrder))));

            return SelectedRun;
        }
        #endregion
    }
}
