/*
 * Validates the run settings entered on pane 3, fills the number series and the next document
 * number, checks the date range against fiscal years, saves the run, and fills the overview pane.
 * All methods read and write the shared CurrentDatevRun object; a value placed there reaches the
 * form only when subUDOConnector.WriteDataSourceValue is called with the matching field name. Most
 * form work is started on separate tasks, so the callers get their result before the clicks,
 * data-source writes and pane fills have finished. FillOverviewPane keeps the form frozen while
 * its fill tasks run, and unfreezes it only after all of them complete.
 */
using System;
using System.Data;
using System.Globalization;
using System.Threading.Tasks;
using DataTable = System.Data.DataTable;
using SAPbouiCOM;
using IXRENOR.EVBETIX.DatevExtension;

namespace IXRENOR.EVBETIX.DatevExtension
{
    internal partial class WizardForm
    {
        /// <summary>
        /// Runs the checks in a fixed order and stops at the first one that fails: it shows a
        /// translated status-bar error, queues a click on the field that is at fault if a form was
        /// passed, and returns false. The start, end and fiscal start dates are required only when
        /// JournalEntries is set. When every check passes, the default settings are saved if they
        /// changed, and the method returns true; bResult is never set to false.
        /// </summary>
        private bool CheckPane3Values(Form oForm = null)
        {
            bool bResult = true;

            // A finished or read-only run always passes, and no field is checked.
            if (CurrentDatevRun.Status == DatevRunStatus.Finished || CurrentDatevRun.ReadOnly)
            {
                return true;
            }

            if (string.IsNullOrEmpty(CurrentDatevRun.Description))
            {
                evbetixRef.EVBETIX_Application.StatusBar.SetText(evbetixEntry.GetTranslationMessage("Bitte geben Sie eine Laufbeschreibung ein."), BoMessageTime.bmt_Short, BoStatusBarMessageType.smt_Error);
                if (oForm != null)
                {
                    // The click is queued on a task, so the method returns false before the focus
                    // actually moves.
                    Task.Factory.StartNew(() =>
                    {
                        oForm.Items.Item("3eddesc").Click();
                    });
                }
                return false;
            }

            // A date that is null and a date equal to DateTime.MinValue both count as missing.
            if (CurrentDatevRun.JournalEntries && (CurrentDatevRun.Start == null || CurrentDatevRun.Start == DateTime.MinValue))
            {
                evbetixRef.EVBETIX_Application.StatusBar.SetText(evbetixEntry.GetTranslationMessage("Bitte geben Sie ein Startdatum ein."), BoMessageTime.bmt_Short, BoStatusBarMessageType.smt_Error);
                if (oForm != null)
                {
                    Task.Factory.StartNew(() =>
                    {
                        oForm.Items.Item("3edstart").Click();
                    });
                }
                return false;
            }

            if (CurrentDatevRun.JournalEntries && (CurrentDatevRun.End == null || CurrentDatevRun.End == DateTime.MinValue))
            {
                evbetixRef.EVBETIX_Application.StatusBar.SetText(evbetixEntry.GetTranslationMessage("Bitte geben Sie ein Enddatum ein."), BoMessageTime.bmt_Short, BoStatusBarMessageType.smt_Error);
                if (oForm != null)
                {
                    Task.Factory.StartNew(() =>
                    {
                        oForm.Items.Item("3edend").Click();
                    });
                }
                return false;
            }

            // The fiscal start can also be filled by CheckFiscalValues, which looks it up from the
            // start date.
            if (CurrentDatevRun.JournalEntries && (CurrentDatevRun.FiscalStart == null || CurrentDatevRun.FiscalStart == DateTime.MinValue))
            {
                evbetixRef.EVBETIX_Application.StatusBar.SetText(evbetixEntry.GetTranslationMessage("Bitte geben Sie ein Startdatum für das Geschäftsjahr ein"), BoMessageTime.bmt_Short, BoStatusBarMessageType.smt_Error);
                if (oForm != null)
                {
                    Task.Factory.StartNew(() =>
                    {
                        oForm.Items.Item("3edfiscal").Click();
                    });
                }
                return false;
            }

            // A null consultant number and any number below 1 both fail this check.
            if (CurrentDatevRun.ConsultantId == null || CurrentDatevRun.ConsultantId < 1)
            {
                evbetixRef.EVBETIX_Application.StatusBar.SetText(evbetixEntry.GetTranslationMessage("Bitte geben Sie eine Beraternummer ein."), BoMessageTime.bmt_Short, BoStatusBarMessageType.smt_Error);
                if (oForm != null)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // When the "3edit" user data source is not "Y", the field is not clicked
                        // directly. "3edcid" is stored in sSetFocusUid and "3chedit" is clicked
                        // instead; otherwise the consultant number field gets the click.
                        if (!oForm.DataSources.UserDataSources.Item("3edit").ValueEx.Equals("Y"))
                        {
                            sSetFocusUid = "3edcid";
                            oForm.Items.Item("3chedit").Click();
                        }
                        else
                        {
                            oForm.Items.Item("3edcid").Click();
                        }
                    });
                }
                return false;
            }

            if (string.IsNullOrEmpty(CurrentDatevRun.ConsultantName))
            {
                evbetixRef.EVBETIX_Application.StatusBar.SetText(evbetixEntry.GetTranslationMessage("Bitte geben Sie einen Beraternamen ein."), BoMessageTime.bmt_Short, BoStatusBarMessageType.smt_Error);
                if (oForm != null)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // "3chedit" is clicked once and then the "3edit" value is read again. If
                        // that value is now "Y", the name field is clicked directly; if not, the
                        // field is kept in sSetFocusUid and "3chedit" is clicked a second time.
                        // The checks below use the same pattern.
                        if (!oForm.DataSources.UserDataSources.Item("3edit").ValueEx.Equals("Y"))
                        {
                            oForm.Items.Item("3chedit").Click();
                        }
                        if (!oForm.DataSources.UserDataSources.Item("3edit").ValueEx.Equals("Y"))
                        {
                            sSetFocusUid = "3edcname";
                            oForm.Items.Item("3chedit").Click();
                        }
                        else
                        {
                            oForm.Items.Item("3edcname").Click();
                        }
                    });
                }
                return false;
            }

            if (CurrentDatevRun.ClientId == null || CurrentDatevRun.ClientId < 1)
            {
                evbetixRef.EVBETIX_Application.StatusBar.SetText(evbetixEntry.GetTranslationMessage("Bitte geben Sie eine Mandantennummern ein."), BoMessageTime.bmt_Short, BoStatusBarMessageType.smt_Error);
                if (oForm != null)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!oForm.DataSources.UserDataSources.Item("3edit").ValueEx.Equals("Y"))
                        {
                            oForm.Items.Item("3chedit").Click();
                        }
                        if (!oForm.DataSources.UserDataSources.Item("3edit").ValueEx.Equals("Y"))
                        {
                            sSetFocusUid = "3edclid";
                            oForm.Items.Item("3chedit").Click();
                        }
                        else
                        {
                            oForm.Items.Item("3edclid").Click();
                        }
                    });
                }
                return false;
            }

            if (string.IsNullOrEmpty(CurrentDatevRun.DFVCode))
            {
                evbetixRef.EVBETIX_Application.StatusBar.SetText(evbetixEntry.GetTranslationMessage("Bitte geben Sie einen DFV Code ein."), BoMessageTime.bmt_Short, BoStatusBarMessageType.smt_Error);
                if (oForm != null)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!oForm.DataSources.UserDataSources.Item("3edit").ValueEx.Equals("Y"))
                        {
                            oForm.Items.Item("3chedit").Click();
                        }
                        if (!oForm.DataSources.UserDataSources.Item("3edit").ValueEx.Equals("Y"))
                        {
                            sSetFocusUid = "3eddfv";
                            oForm.Items.Item("3chedit").Click();
                        }
                        else
                        {
                            oForm.Items.Item("3eddfv").Click();
                        }
                    });
                }
                return false;
            }

            // A null account number length and any length below 1 both fail this check.
            if (CurrentDatevRun.GLAccountLength == null || CurrentDatevRun.GLAccountLength < 1)
            {
                evbetixRef.EVBETIX_Application.StatusBar.SetText(evbetixEntry.GetTranslationMessage("Bitte geben Sie die Länge der Kontennummern ein."), BoMessageTime.bmt_Short, BoStatusBarMessageType.smt_Error);
                if (oForm != null)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!oForm.DataSources.UserDataSources.Item("3edit").ValueEx.Equals("Y"))
                        {
                            oForm.Items.Item("3chedit").Click();
                        }
                        if (!oForm.DataSources.UserDataSources.Item("3edit").ValueEx.Equals("Y"))
                        {
                            sSetFocusUid = "3edgllen";
                            oForm.Items.Item("3chedit").Click();
                        }
                        else
                        {
                            oForm.Items.Item("3edgllen").Click();
                        }
                    });
                }
                return false;
            }

            if (string.IsNullOrEmpty(CurrentDatevRun.InterimAccount))
            {
                evbetixRef.EVBETIX_Application.StatusBar.SetText(evbetixEntry.GetTranslationMessage("Bitte geben Sie ein Interimskonto an."), BoMessageTime.bmt_Short, BoStatusBarMessageType.smt_Error);
                if (oForm != null)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!oForm.DataSources.UserDataSources.Item("3edit").ValueEx.Equals("Y"))
                        {
                            oForm.Items.Item("3chedit").Click();
                        }
                        if (!oForm.DataSources.UserDataSources.Item("3edit").ValueEx.Equals("Y"))
                        {
                            sSetFocusUid = "3edintacc";
                            oForm.Items.Item("3chedit").Click();
                        }
                        else
                        {
                            oForm.Items.Item("3edintacc").Click();
                        }
                    });
                }
                return false;
            }

            // This is reached only after every check has passed. The save runs on its own task, so
            // it may still be running when true is returned.
            if (CurrentDatevRun.DefaultSettingsChanged)
            {
                Task.Factory.StartNew(() =>
                {
                    SaveDatevSettings(CurrentDatevRun);
                });
            }

            return bResult;

        }

        /// <summary>
        /// Reads the default series for the SAPDATEVRUN object code from ONNM and returns it as
        /// text. A null result or an empty result gives "".
        /// </summary>
        internal string GetDefaultSeries()
        {
            string sResult = "";
            object oResult = evbetixRef.evbetixDI.EVBETIXExecuteCommandSingleValue(string.Format(@"select [DfltSeries]
          from dbo.[ONNM] where [ObjectCode] = '{0}'", "SAPDATEVRUN"));
            if (oResult != null)
            {
                if (!string.IsNullOrEmpty(oResult.ToString()))
                {
                    sResult = oResult.ToString();
                }
            }
            return sResult;
        }

        private void SetNextDocNumBySeries(Form oForm)
        {
            int iSeries;
            // The series is first turned into a string and then parsed with the invariant culture.
            // An empty or non-integer series, such as the "" from GetDefaultSeries, returns here
            // and leaves RunId unchanged.
            if (!int.TryParse(Convert.ToString(CurrentDatevRun.Series), NumberStyles.Integer, CultureInfo.InvariantCulture, out iSeries))
            {
                return;
            }
            // The NextNumber of that series in NNM1 becomes RunId, and it is pushed into the
            // form's "DocNum" data source. If no row is found or the value is empty, nothing
            // changes.
            object oResult = evbetixRef.evbetixDI.EVBETIXExecuteCommandSingleValue(string.Format(@"select T0.[NextNumber]
          from dbo.[NNM1] T0 
          WHERE T0.[ObjectCode] = '{0}' and T0.[Series] = {1}", "SAPDATEVRUN", iSeries.ToString(CultureInfo.InvariantCulture)));
            if (oResult != null)
            {
                if (!string.IsNullOrEmpty(oResult.ToString()))
                {
                    CurrentDatevRun.RunId = oResult.ToString();
                    Task.Factory.StartNew(() =>
                    {
                        evbetixEntry.subUDOConnector.WriteDataSourceValue(oForm, "DocNum");
                    });
                }
            }
        }

        private void SetDefaultSeries(Form oForm)
        {
            // Series is set before the two tasks start, so both of them read the new value. The
            // two tasks are not ordered relative to each other.
            CurrentDatevRun.Series = GetDefaultSeries();
            Task.Factory.StartNew(() =>
            {
                evbetixEntry.subUDOConnector.WriteDataSourceValue(oForm, "Series");
            });
            Task.Factory.StartNew(() =>
            {
                SetNextDocNumBySeries(oForm);
            });
        }

        /// <summary>
        /// Returns false only when the Start to End range covers periods of more than one fiscal
        /// year; it also fills FiscalStart when that is still null. ByDocumentDate picks the
        /// RefDate period columns, otherwise the TaxDate ones. For example, with ByDocumentDate
        /// set, the query compares against F_RefDate and T_RefDate.
        /// </summary>
        private bool CheckFiscalValues(Form oForm)
        {
            bool bResult = true;
            // Only a missing FiscalStart is filled. A FiscalStart that is already set is kept,
            // even after Start changes.
            if (CurrentDatevRun.Start != null && CurrentDatevRun.FiscalStart == null)
            {
                // Finds the posting period whose from/to dates contain Start. The FinancYear of
                // that period is parsed with the current culture and becomes FiscalStart.
                object oResult = evbetixRef.evbetixDI.EVBETIXExecuteCommandSingleValue(string.Format(@"select [FinancYear] from dbo.[OACP]
            where [F_{0}] <= '{1}' and [T_{0}] >= '{1}'", CurrentDatevRun.ByDocumentDate ? "RefDate" : "TaxDate", evbetixRef.evbetixHelp.GetEVBETIXDataSourceDate(CurrentDatevRun.Start.Value)));
                if (oResult != null)
                {
                    if (!string.IsNullOrEmpty(oResult.ToString()))
                    {
                        CurrentDatevRun.FiscalStart = DateTime.Parse(oResult.ToString());
                        evbetixEntry.subUDOConnector.WriteDataSourceValue(oForm, "U_STARTFISCAL");
                    }
                }
            }
            if (CurrentDatevRun.Start != null && CurrentDatevRun.End != null)
            {
                // Selects every period that overlaps the range, meaning it starts on or before End
                // and ends on or after Start. Both dates are formatted by
                // GetEVBETIXDataSourceDate.
                DataTable dtResult = evbetixRef.evbetixDI.EVBETIXExecuteCommandDataTable(string.Format(@"select [FinancYear] from dbo.[OACP]
            where [F_{0}] <= '{2}' and [T_{0}] >= '{1}'", CurrentDatevRun.ByDocumentDate ? "RefDate" : "TaxDate", evbetixRef.evbetixHelp.GetEVBETIXDataSourceDate(CurrentDatevRun.Start.Value), evbetixRef.evbetixHelp.GetEVBETIXDataSourceDate(CurrentDatevRun.End.Value)));
                if (dtResult.Rows.Count > 0)
                {
                    DateTime? dResult = null;
                    // Compares each non-empty FinancYear with the one before it. If the range
                    // spans the last period of one fiscal year and the first period of the next,
                    // the second row differs, so the error is shown and false is returned. If no
                    // row is found, the method returns true.
                    foreach (DataRow dr in dtResult.Rows)
                    {
                        if (!string.IsNullOrEmpty(dr[0].ToString()))
                        {
                            DateTime dtFiscalYear = DateTime.Parse(dr[0].ToString());
                            if (dResult != null)
                            {
                                if (dResult.Value != dtFiscalYear)
                                {
                                    evbetixRef.EVBETIX_Application.StatusBar.SetText(evbetixEntry.GetTranslationMessage("Start- und Enddatum liegen in unterschiedlichen Geschäftsjahren."), BoMessageTime.bmt_Short, BoStatusBarMessageType.smt_Error);
                                    bResult = false;
                                    break;
                                }
                            }
                            dResult = dtFiscalYear;
                        }
                    }
                }
            }
            return bResult;
        }

        /// <summary>
        /// sets the width of the progress bar according to the current percentage
        /// </summary>
        internal void SetProgressBar(SAPbouiCOM.Form oForm)
        {
            Task.Factory.StartNew(() =>
            {
                Item oFirstRectItem = oForm.Items.Item("rect3");
                Item oSecondRectItem = oForm.Items.Item("rect4");
                Item oProcItem = oForm.Items.Item("4proc");

                // The full bar width is the distance between the left edges of rect3 and rect4,
                // minus 10. With left edges of 20 and 430 it is 400, so 25 percent gives a width
                // of 100. Integer division rounds down.
                int iMaxLength = oSecondRectItem.Left - oFirstRectItem.Left - 10;
                // At zero percent the bar is hidden rather than set to a width of 0.
                if (iCurrentPercentRun == 0)
                {
                    oProcItem.Visible = false;
                }
                else
                {
                    oProcItem.Width = (iMaxLength * iCurrentPercentRun) / 100;
                    oProcItem.Visible = true;
                }
            });
        }

        /// <summary>
        /// Saves the run by clicking item "1", but only in add mode or update mode. When bRequest
        /// is set, the user must first confirm a message box. It returns false only when the user
        /// picks the second button, "Nein". In every other case it returns true, including form
        /// modes in which nothing is saved.
        /// </summary>
        private bool RequestSaveRun(Form oForm, bool bRequest)
        {
            bool bResult = false;
            // Modes other than add and update leave bResult false, so no save happens in those
            // modes.
            switch (oForm.Mode)
            {
                case BoFormMode.fm_ADD_MODE:
                    {
                        if (bRequest)
                        {
                            if (evbetixRef.EVBETIX_Application.MessageBox(evbetixEntry.GetTranslationMessage("Ihre Eingaben werden als neuer Lauf gespeichert. Möchten Sie fortfahren?"), 1, evbetixEntry.GetTranslationValue("Ja"), evbetixEntry.GetTranslationValue("Nein"), "") == 2)
                            {
                                return false;
                            }
                        }
                        bResult = true;
                        break;
                    }
                case BoFormMode.fm_UPDATE_MODE:
                    {
                        if (bRequest)
                        {
                            if (evbetixRef.EVBETIX_Application.MessageBox(evbetixEntry.GetTranslationMessage("Ihre Eingaben werden gespeichert. Möchten Sie fortfahren?"), 1, evbetixEntry.GetTranslationValue("Ja"), evbetixEntry.GetTranslationValue("Nein"), "") == 2)
                            {
                                return false;
                            }
                        }
                        bResult = true;
                        break;
                    }
            }

            if (bResult)
            {
                try
                {
                    // The freeze sits inside try/finally, so the form is unfrozen even if setting
                    // the value or the click throws.
                    oForm.Freeze(true);
                    if (oForm.Mode == BoFormMode.fm_UPDATE_MODE)
                    {
                        DBDataSource dataTable = oForm.DataSources.DBDataSources.Item("@SAPDATEVRUN");
                        // In update mode, the current company user is written to U_UPDATER on the
                        // current row before the save.
                        dataTable.SetValue("U_UPDATER", dataTable.Offset, evbetixRef.EVBETIX_Company.UserName);
                    }
                    // ExportForced is set before the click, so anything that runs during the save
                    // can see it.
                    CurrentDatevRun.ExportForced = true;
                    oForm.Items.Item("1").Click();
                }
                finally
                {
                    oForm.Freeze(false);
                }
            }
            return true;
        }

        /// <summary>
        /// Resets the exported-data and error views to their first page and freezes the form. It
        /// then starts seven fill tasks in parallel. ContinueWhenAll runs once all seven have
        /// completed, even if some of them fault; it unfreezes the form and then sets the finish
        /// button.
        /// </summary>
        internal void FillOverviewPane(SAPbouiCOM.Form oForm)
        {
            // On step 4, "folder4" is clicked first so that the overview folder is the active one.
            if (iCurrentStep.Equals(4))
            {
                oForm.Items.Item("folder4").Click();
            }
            try
            {
                oForm.Freeze(true);
                iCurrentExportedDataView = 1;
                iCurrentErrorDataView = 1;
                Task.Factory.ContinueWhenAll(new Task[]
                                             {
                                                 Task.Factory.StartNew(() =>
                                                 {
                                                     SetPane4Folders(oForm);
                                                 }),
                                                 Task.Factory.StartNew(() =>
                                                 {
                                                     FillGeneralData(oForm);

                                                     // Counting is done only for a run that is not
                                                     // finished, not yet exported and not read-only. In
                                                     // this branch the third argument is always true. The
                                                     // caption is chosen from ExportDone as it stands
                                                     // when the inner task runs.
                                                     if (CurrentDatevRun.Status != DatevRunStatus.Finished &&
                                                         !CurrentDatevRun.ExportDone &&
                                                         !CurrentDatevRun.ReadOnly)
                                                     {
                                                         evbetixEntry.subExternalConnector.CallCountFunction(oForm, CurrentDatevRun, !CurrentDatevRun.ExportDone);
                                                         Task.Factory.StartNew(() =>
                                                         {
                                                             ((StaticText)oForm.Items.Item("4streg1").Specific).Caption = !CurrentDatevRun.ExportDone ? evbetixEntry.GetTranslationValue("Erwartete exportierte Daten") : evbetixEntry.GetTranslationValue("Exportierte Daten");
                                                         });
                                                     }
                                                 }),
                                                 Task.Factory.StartNew(() =>
                                                 {
                                                     SetPaneView(oForm, "5");
                                                 }),
                                                 Task.Factory.StartNew(() =>
                                                 {
                                                     SetPaneView(oForm, "6");
                                                 }),
                                                 Task.Factory.StartNew(() =>
                                                 {
                                                     FillExportedDataTables(oForm);
                                                 }),
                                                 Task.Factory.StartNew(() =>
                                                 {
                                                     FillErrorDataTables(oForm);
                                                 }),
                                                 Task.Factory.StartNew(() =>
                                                 {
                                                     FillAttachmentTables(oForm);
                                                 }),
                                             }, tasks =>
                                             {
                                                 oForm.Freeze(false);
                                                 Task.Factory.StartNew(() =>
                                                 {
                                                     SetFinishButton(oForm);
                                                 });
                                             });
            }
            catch
            {
                oForm.Freeze(false);
            }
        }

        /// <summary>
        /// sets the correct folders on the overview pane
        /// </summary>
        /// <param name="oForm"></param>
        internal void SetPane4Folders(Form oForm)
        {
            // Passes true when the run is finished, already exported or read-only. The same three
            // flags keep CheckPane3Values and FillOverviewPane from working on such a run.
            SetFolders(oForm, CurrentDatevRun.Status == DatevRunStatus.Finished || CurrentDatevRun.ExportDone || CurrentDatevRun.ReadOnly);
        }
    }
}
