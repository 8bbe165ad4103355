/*
 * Fills the summary fields, the exported-data grids and the error grids of the DATEV run wizard
 * from the run held in CurrentDatevRun. FillGeneralData writes counts, attachment flags, dates and
 * users into user data sources and blocks until every one of these writes has finished.
 * FillExportedDataTables and FillErrorDataTables each start four grid fillers in background tasks
 * and return without waiting for them. Each grid filler runs a SQL query on one user table,
 * filtered by the run's DocEntry, into a named form data table. It then captions and links the
 * grid columns and writes a row count into a static text label.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXRENOR.EVBETIX.DatevExtension
{
    internal partial class WizardForm
    {
        /// <summary>
        /// Fills the summary user data sources from the in-memory run object alone, with no
        /// database query, using one task per field.
        /// </summary>
        private void FillGeneralData(SAPbouiCOM.Form oForm)
        {
            // Task.WaitAll blocks until all thirteen field tasks have ended, so the fields are set
            // when the method returns. If any task throws, WaitAll rethrows the failure wrapped in
            // an AggregateException.
            System.Threading.Tasks.Task.WaitAll(
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    // These three fields hold the number of line objects already loaded on the
                    // run, counted per list, as text.
                    oForm.DataSources.UserDataSources.Item("4jour").ValueEx = this.CurrentDatevRun.LineJournal.Count.ToString();
                }),
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    oForm.DataSources.UserDataSources.Item("4glacc").ValueEx = this.CurrentDatevRun.LineAccount.Count.ToString();
                }),
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    oForm.DataSources.UserDataSources.Item("4cust").ValueEx = this.CurrentDatevRun.LinePartner.Count.ToString();
                }),
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    // Each flag is "Y" if at least one attachment of the matching type exists and
                    // "N" otherwise, including when Attachments is empty.
                    oForm.DataSources.UserDataSources.Item("4jefile").ValueEx = this.CurrentDatevRun.Attachments.Any(j => j.U_TYPE == DatevAttachmentType.JournalEntriesFile) ? "Y" : "N";
                }),
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    oForm.DataSources.UserDataSources.Item("4glfile").ValueEx = this.CurrentDatevRun.Attachments.Any(j => j.U_TYPE == DatevAttachmentType.GLAccountsFile) ? "Y" : "N";
                }),
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    oForm.DataSources.UserDataSources.Item("4cufile").ValueEx = this.CurrentDatevRun.Attachments.Any(j => j.U_TYPE == DatevAttachmentType.CustomersFile) ? "Y" : "N";
                }),
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    // Grouping on U_JOURNALENTRY and keeping the first row of each group counts
                    // distinct journal entries rather than error rows. For example, errors on
                    // entries 5, 5 and 7 give two groups, so the field shows "2". The account and
                    // partner counts below work the same way on U_INTACCOUNT and U_CARDCODE.
                    List<DatevErrorJournal> lJournal = this.CurrentDatevRun.ErrorJournal.GroupBy(p => new { p.U_JOURNALENTRY })
                        .Select(g => g.First()).ToList();
                    oForm.DataSources.UserDataSources.Item("4jeerr").ValueEx = lJournal.Count.ToString();                    
                }),
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    List<DatevErrorAccount> lAccount = this.CurrentDatevRun.ErrorAccount.GroupBy(p => new { p.U_INTACCOUNT })
                        .Select(g => g.First()).ToList();
                    oForm.DataSources.UserDataSources.Item("4glerr").ValueEx = lAccount.Count.ToString();
                }),
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    List<DatevErrorPartner> lPartner = this.CurrentDatevRun.ErrorPartner.GroupBy(p => new { p.U_CARDCODE })
                        .Select(g => g.First()).ToList();
                    oForm.DataSources.UserDataSources.Item("4cuerr").ValueEx = lPartner.Count.ToString();
                }),
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    // A missing Created date gives an empty field instead of a formatted date;
                    // GetEVBETIXDataSourceDate converts it to the form the user data source expects.
                    oForm.DataSources.UserDataSources.Item("4creon").ValueEx = this.CurrentDatevRun.Created.HasValue ? this.evbetixRef.evbetixHelp.GetEVBETIXDataSourceDate(this.CurrentDatevRun.Created.Value) : "";
                }),
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    // The changed date follows the same rule as the created date: an empty field
                    // when Changed has no value, otherwise the helper-formatted date.
                    oForm.DataSources.UserDataSources.Item("4chaon").ValueEx = this.CurrentDatevRun.Changed.HasValue ? this.evbetixRef.evbetixHelp.GetEVBETIXDataSourceDate(this.CurrentDatevRun.Changed.Value) : "";
                }),
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    // CreateUser and ChangeUser are written through ToString without a null check.
                    oForm.DataSources.UserDataSources.Item("4creby").ValueEx = this.CurrentDatevRun.CreateUser.ToString();
                }),
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    oForm.DataSources.UserDataSources.Item("4chaby").ValueEx = this.CurrentDatevRun.ChangeUser.ToString();
                })
            );
        }

        /// <summary>
        /// Starts the four exported-data fillers as separate tasks and returns at once. The grids
        /// and their count labels may still be filling after this method returns, and any exception
        /// inside a task is not observed here.
        /// </summary>
        internal void FillExportedDataTables(SAPbouiCOM.Form oForm)
        {
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                this.FillExportedJournals(oForm);
            });
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                this.FillExportedAccounts(oForm);
            });
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                this.FillExportedCustomers(oForm);
            });
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                this.FillExportedSuppliers(oForm);
            });
        }

        /// <summary>
        /// Loads the exported journal-entry lines of the current run into data table DT_EXPJE, then
        /// sets up grid 5gr1 and the count label 5starr1.
        /// </summary>
        private void FillExportedJournals(SAPbouiCOM.Form oForm)
        {
            string self = @"DT_EXPJE";
            // The query takes the table name as argument {0} and the run's DocEntry as {1}. When
            // the run has no DocEntry, it filters on -1 instead. isnull(U_JOURNALENTRY, -1) <> -1
            // drops lines whose journal entry is null or -1. Rows keep their LineId order.
            string query = string.Format(@"SELECT [U_JOURNALENTRY], [U_TEXT]
            , [U_DETAIL] 
          from dbo.[{0}] WHERE [DocEntry] = {1} and isnull(U_JOURNALENTRY, -1) <> -1 order by [LineId]", "@SAPDATEVLINES", this.CurrentDatevRun.DocEntry.HasValue ? this.CurrentDatevRun.DocEntry.Value.ToString() : "-1");
            try
            {
                // The form stays frozen while the data table and grid change, and the finally
                // block always unfreezes it, even when a step throws.
                oForm.Freeze(true);
                SAPbouiCOM.DataTable dataTable = oForm.DataSources.DataTables.Item(self);
                dataTable.ExecuteQuery(evbetixRef.evbetixDI.ConvertCommandToHana(query));
                // Only the last row is checked. If its journal entry reads as empty text or "0",
                // that row is removed, so it is neither shown nor counted. For example, rows with
                // keys 12, 15 and 0 become two rows, and the label shows 2.
                object value = dataTable.GetValue("U_JOURNALENTRY", dataTable.Rows.Count - 1);
                if (value != null)
                {
                    if (string.IsNullOrEmpty(value.ToString()) || value.ToString().Equals("0"))
                        dataTable.Rows.Remove(dataTable.Rows.Count - 1);
                }
                SAPbouiCOM.Grid oGrid = (SAPbouiCOM.Grid)oForm.Items.Item("5gr1").Specific;
                oGrid.Columns.Item("U_JOURNALENTRY").TitleObject.Caption = this.evbetixEntry.GetTranslationValue("Journalbuchung");
                SAPbouiCOM.EditTextColumn oColumns;
                oColumns = ((SAPbouiCOM.EditTextColumn)(oGrid.Columns.Item("U_JOURNALENTRY")));
                // Setting LinkedObjectType on the journal-entry column makes its cells link to the
                // record type with code "30".
                oColumns.LinkedObjectType = "30";
                oGrid.Columns.Item("U_TEXT").TitleObject.Caption = this.evbetixEntry.GetTranslationValue("Meldung");
                oGrid.Columns.Item("U_DETAIL").TitleObject.Caption = this.evbetixEntry.GetTranslationValue("Details");
                oGrid.AutoResizeColumns();
                SAPbouiCOM.StaticText sTextData;
                sTextData = ((SAPbouiCOM.StaticText)(oForm.Items.Item("5starr1").Specific));
                // The count comes from the data table after the trailing-row check, so a removed
                // row is not included in the caption.
                sTextData.Caption = string.Format("{0} ({1})", this.evbetixEntry.GetTranslationForm("{Journalbuchungen}"), dataTable.Rows.Count.ToString());
            }
            finally
            {
                oForm.Freeze(false);
            }
        }

        /// <summary>
        /// Same flow as the journal filler, but for account lines of the run in DT_EXPGL and grid
        /// 5gr2. Empty or null accounts are filtered out in SQL, and the account column links to
        /// type "1".
        /// </summary>
        private void FillExportedAccounts(SAPbouiCOM.Form oForm)
        {
            string self = @"DT_EXPGL";
            string query = string.Format(@"SELECT [U_INTACCOUNT], [U_TEXT]
            , [U_DETAIL] 
          from dbo.[{0}] WHERE [DocEntry] = {1} and isnull(U_INTACCOUNT, '') <> ''  order by [LineId]", "@SAPDATEVLINES2", this.CurrentDatevRun.DocEntry.HasValue ? this.CurrentDatevRun.DocEntry.Value.ToString() : "-1");
            try
            {
                oForm.Freeze(true);
                SAPbouiCOM.DataTable dataTable = oForm.DataSources.DataTables.Item(self);
                dataTable.ExecuteQuery(evbetixRef.evbetixDI.ConvertCommandToHana(query));
                object value = dataTable.GetValue("U_INTACCOUNT", dataTable.Rows.Count - 1);
                if (value != null)
                {
                    if (string.IsNullOrEmpty(value.ToString()) || value.ToString().Equals("0"))
                        dataTable.Rows.Remove(dataTable.Rows.Count - 1);
                }
                SAPbouiCOM.Grid oGrid = (SAPbouiCOM.Grid)oForm.Items.Item("5gr2").Specific;
                // A separate task marks every grid column as sortable. It is not awaited, so it
                // can still be running while the captions below are set or after the form is
                // unfrozen.
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    for (int i = 0; i < oGrid.Columns.Count; i++)
                        oGrid.Columns.Item(i).TitleObject.Sortable = true;
                });
                oGrid.Columns.Item("U_INTACCOUNT").TitleObject.Caption = this.evbetixEntry.GetTranslationValue("Konto");
                SAPbouiCOM.EditTextColumn oColumns;
                oColumns = ((SAPbouiCOM.EditTextColumn)(oGrid.Columns.Item("U_INTACCOUNT")));
                oColumns.LinkedObjectType = "1";
                oGrid.Columns.Item("U_TEXT").TitleObject.Caption = this.evbetixEntry.GetTranslationValue("Meldung");
                oGrid.Columns.Item("U_DETAIL").TitleObject.Caption = this.evbetixEntry.GetTranslationValue("Details");
                oGrid.AutoResizeColumns();
                SAPbouiCOM.StaticText sTextData;
                sTextData = ((SAPbouiCOM.StaticText)(oForm.Items.Item("5starr2").Specific));
                sTextData.Caption = string.Format("{0} ({1})", this.evbetixEntry.GetTranslationForm("{Konten}"), dataTable.Rows.Count.ToString());
            }
            finally
            {
                oForm.Freeze(false);
            }
        }

        /// <summary>
        /// Loads customer lines from the partner line table into DT_EXPCU and grid 5gr3. It shares
        /// that table with the supplier filler, and only the U_CARDTYPE filter separates the two.
        /// </summary>
        private void FillExportedCustomers(SAPbouiCOM.Form oForm)
        {
            string self = @"DT_EXPCU";
            // Only rows with U_CARDTYPE 'C' and a non-empty U_CARDCODE are selected, in LineId
            // order.
            string query = string.Format(@"SELECT [U_CARDCODE], [U_CARDNAME], [U_TEXT]
                  , [U_DETAIL] 
                from dbo.[{0}] WHERE [DocEntry] = {1} and [U_CARDTYPE] = 'C' and isnull(U_CARDCODE, '') <> '' 
                order by [LineId]", "@SAPDATEVLINES3", this.CurrentDatevRun.DocEntry.HasValue ? this.CurrentDatevRun.DocEntry.Value.ToString() : "-1");
            try
            {
                oForm.Freeze(true);
                SAPbouiCOM.DataTable dataTable = oForm.DataSources.DataTables.Item(self);
                dataTable.ExecuteQuery(evbetixRef.evbetixDI.ConvertCommandToHana(query));
                object value = dataTable.GetValue("U_CARDCODE", dataTable.Rows.Count - 1);
                if (value != null)
                {
                    if (string.IsNullOrEmpty(value.ToString()) || value.ToString().Equals("0"))
                        dataTable.Rows.Remove(dataTable.Rows.Count - 1);
                }
                SAPbouiCOM.Grid oGrid = (SAPbouiCOM.Grid)oForm.Items.Item("5gr3").Specific;
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    for (int i = 0; i < oGrid.Columns.Count; i++)
                        oGrid.Columns.Item(i).TitleObject.Sortable = true;
                });
                oGrid.Columns.Item("U_CARDCODE").TitleObject.Caption = this.evbetixEntry.GetTranslationValue("Kundennummer");
                SAPbouiCOM.EditTextColumn oColumns;
                oColumns = ((SAPbouiCOM.EditTextColumn)(oGrid.Columns.Item("U_CARDCODE")));
                // The card-code column links to object type "2". The supplier grid uses the same
                // type for its card codes.
                oColumns.LinkedObjectType = "2";
                oGrid.Columns.Item("U_CARDNAME").TitleObject.Caption = this.evbetixEntry.GetTranslationValue("Kundenname");
                oGrid.Columns.Item("U_TEXT").TitleObject.Caption = this.evbetixEntry.GetTranslationValue("Meldung");
                oGrid.Columns.Item("U_DETAIL").TitleObject.Caption = this.evbetixEntry.GetTranslationValue("Details");
                oGrid.AutoResizeColumns();
                SAPbouiCOM.StaticText sTextData;
                sTextData = ((SAPbouiCOM.StaticText)(oForm.Items.Item("5starr3").Specific));
                sTextData.Caption = string.Format("{0} ({1})", this.evbetixEntry.GetTranslationForm("{Kunden}"), dataTable.Rows.Count.ToString());
            }
            finally
            {
                oForm.Freeze(false);
            }
        }

        /// <summary>
        /// Mirror of the customer filler that selects U_CARDTYPE 'S' into DT_EXPSU. The results go
        /// to grid 5gr4 and label 5starr4, with supplier captions.
        /// </summary>
        private void FillExportedSuppliers(SAPbouiCOM.Form oForm)
        {
            string self = @"DT_EXPSU";
            string query = string.Format(@"SELECT [U_CARDCODE], [U_CARDNAME], [U_TEXT]
                        , [U_DETAIL] 
                      from dbo.[{0}] WHERE [DocEntry] = {1} and [U_CARDTYPE] = 'S' and isnull(U_CARDCODE, '') <> '' 
                      order by [LineId]", "@SAPDATEVLINES3", this.CurrentDatevRun.DocEntry.HasValue ? this.CurrentDatevRun.DocEntry.Value.ToString() : "-1");
            try
            {
                oForm.Freeze(true);
                SAPbouiCOM.DataTable dataTable = oForm.DataSources.DataTables.Item(self);
                dataTable.ExecuteQuery(evbetixRef.evbetixDI.ConvertCommandToHana(query));
                object value = dataTable.GetValue("U_CARDCODE", dataTable.Rows.Count - 1);
                if (value != null)
                {
                    if (string.IsNullOrEmpty(value.ToString()) || value.ToString().Equals("0"))
                        dataTable.Rows.Remove(dataTable.Rows.Count - 1);
                }
                SAPbouiCOM.Grid oGrid = (SAPbouiCOM.Grid)oForm.Items.Item("5gr4").Specific;
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    for (int i = 0; i < oGrid.Columns.Count; i++)
                        oGrid.Columns.Item(i).TitleObject.Sortable = true;
                });
                oGrid.Columns.Item("U_CARDCODE").TitleObject.Caption = this.evbetixEntry.GetTranslationValue("Lieferantennummer");
                SAPbouiCOM.EditTextColumn oColumns;
                oColumns = ((SAPbouiCOM.EditTextColumn)(oGrid.Columns.Item("U_CARDCODE")));
                // Suppliers use the same linked object type as customers, because both come from
                // the same partner column.
                oColumns.LinkedObjectType = "2";
                oGrid.Columns.Item("U_CARDNAME").TitleObject.Caption = this.evbetixEntry.GetTranslationValue("Lieferantenname");
                oGrid.Columns.Item("U_TEXT").TitleObject.Caption = this.evbetixEntry.GetTranslationValue("Meldung");
                oGrid.Columns.Item("U_DETAIL").TitleObject.Caption = this.evbetixEntry.GetTranslationValue("Details");
                oGrid.AutoResizeColumns();
                SAPbouiCOM.StaticText sTextData;
                sTextData = ((SAPbouiCOM.StaticText)(oForm.Items.Item("5starr4").Specific));
                sTextData.Caption = string.Format("{0} ({1})", this.evbetixEntry.GetTranslationForm("{Lieferanten}"), dataTable.Rows.Count.ToString());
            }
            finally
            {
                oForm.Freeze(false);
            }
        }

        /// <summary>
        /// Starts the four error-grid fillers as unawaited tasks, in the same way as
        /// FillExportedDataTables. The method returns before the grids are filled.
        /// </summary>
        internal void FillErrorDataTables(SAPbouiCOM.Form oForm)
        {
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                this.FillErrorJournal(oForm);
            });
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                this.FillErrorAccount(oForm);
            });
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                this.FillErrorCustomers(oForm);
            });
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                this.FillErrorSuppliers(oForm);
            });
        }

        /// <summary>
        /// Loads the error rows for journal entries into DT_ERRJE and grid 6gr1. Only the
        /// confirmation checkbox can be edited there, and only while the run is still open.
        /// </summary>
        private void FillErrorJournal(SAPbouiCOM.Form oForm)
        {
            string self = @"DT_ERRJE";
            // Besides message and detail, the query selects the error type, the confirmation flag
            // and LineId. Sorting first by U_TYPE groups errors of one type together, and LineId
            // orders the rows within each type.
            string query = string.Format(@"SELECT [U_JOURNALENTRY], [U_TEXT]
              , [U_DETAIL], [U_TYPE], [U_CONFIRM], [LineId]
            from dbo.[{0}] WHERE [DocEntry] = {1} and isnull(U_JOURNALENTRY, -1) <> -1 
            order by [U_TYPE], [LineId]", "@SAPDATEVERROR", this.CurrentDatevRun.DocEntry.HasValue ? this.CurrentDatevRun.DocEntry.Value.ToString() : "-1");
            try
            {
                oForm.Freeze(true);
                SAPbouiCOM.DataTable dataTable = oForm.DataSources.DataTables.Item(self);
                dataTable.ExecuteQuery(evbetixRef.evbetixDI.ConvertCommandToHana(query));
                // The same trailing-row rule as in the exported grids applies, here to the
                // U_JOURNALENTRY column.
                object value = dataTable.GetValue("U_JOURNALENTRY", dataTable.Rows.Count - 1);
                if (value != null)
                {
                    if (string.IsNullOrEmpty(value.ToString()) || value.ToString().Equals("0"))
                        dataTable.Rows.Remove(dataTable.Rows.Count - 1);
                }
                SAPbouiCOM.Grid oGrid = (SAPbouiCOM.Grid)oForm.Items.Item("6gr1").Specific;
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    for (int i = 0; i < oGrid.Columns.Count; i++)
                        oGrid.Columns.Item(i).TitleObject.Sortable = true;
                });
                oGrid.Columns.Item("U_JOURNALENTRY").TitleObject.Caption = this.evbetixEntry.GetTranslationValue("Journalbuchung");
                // The journal, message and detail columns are set read-only, so that only the
                // confirmation column can be edited.
                oGrid.Columns.Item("U_JOURNALENTRY").Editable = false;
                SAPbouiCOM.EditTextColumn oColumns;
                oColumns = ((SAPbouiCOM.EditTextColumn)(oGrid.Columns.Item("U_JOURNALENTRY")));
                oColumns.LinkedObjectType = "30";
                oGrid.Columns.Item("U_TEXT").TitleObject.Caption = this.evbetixEntry.GetTranslationValue("Meldung");
                oGrid.Columns.Item("U_TEXT").Editable = false;
                oGrid.Columns.Item("U_DETAIL").TitleObject.Caption = this.evbetixEntry.GetTranslationValue("Details");
                oGrid.Columns.Item("U_DETAIL").Editable = false;
                // SetErrorTypeColumn receives the form and grid in its own unawaited task. It runs
                // alongside the remaining column setup and may finish after this method has
                // returned.
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    this.SetErrorTypeColumn(oForm, oGrid);
                });
                oGrid.Columns.Item("U_CONFIRM").TitleObject.Caption = this.evbetixEntry.GetTranslationValue("Bestätigt");
                // U_CONFIRM is shown as a checkbox column.
                oGrid.Columns.Item("U_CONFIRM").Type = SAPbouiCOM.BoGridColumnType.gct_CheckBox;
                // Confirmations can be edited only when the run status is not Finished and the run
                // is not ReadOnly. If either condition fails, the column is locked.
                oGrid.Columns.Item("U_CONFIRM").Editable = (this.CurrentDatevRun.Status != DatevRunStatus.Finished && !this.CurrentDatevRun.ReadOnly);
                // LineId is hidden but stays in the data table, so each grid row still carries its
                // line number.
                oGrid.Columns.Item("LineId").Visible = false;
                oGrid.AutoResizeColumns();
                SAPbouiCOM.StaticText sTextData;
                sTextData = ((SAPbouiCOM.StaticText)(oForm.Items.Item("6starr1").Specific));
                // The label count is taken after the trailing-row check and counts error rows, not
                // distinct journal entries, unlike the summary field 4jeerr.
                sTextData.Caption = string.Format("{0} ({1})", this.evbetixEntry.GetTranslationForm("{Journalbuchungen}"), dataTable.Rows.Count.ToString());
            }
            finally
            {
                oForm.Freeze(false);
            }
        }

        /// <summary>
        /// Account counterpart of FillErrorJournal, using DT_ERRGL, grid 6gr2 and label 6starr2.
        /// Accounts are filtered as non-empty, and the account column links to type "1".
        /// </summary>
        private void FillErrorAccount(SAPbouiCOM.Form oForm)
        {
            string self = @"DT_ERRGL";
            // As for journals, rows are sorted by error type and then LineId. Only rows with a
            // non-empty U_INTACCOUNT are selected.
            string query = string.Format(@"SELECT [U_INTACCOUNT], [U_TEXT]
              , [U_DETAIL], [U_TYPE], [U_CONFIRM], [LineId]
            from dbo.[{0}] WHERE [DocEntry] = {1} and isnull(U_INTACCOUNT, '') <> '' 
            order by [U_TYPE], [LineId]", "@SAPDATEVERROR2", this.CurrentDatevRun.DocEntry.HasValue ? this.CurrentDatevRun.DocEntry.Value.ToString() : "-1");
            try
            {
                oForm.Freeze(true);
                SAPbouiCOM.DataTable dataTable = oForm.DataSources.DataTables.Item(self);
                dataTable.ExecuteQuery(evbetixRef.evbetixDI.ConvertCommandToHana(query));
                // If the last row's account reads as empty or "0", that row is dropped before the
                // grid is configured.
                object value = dataTable.GetValue("U_INTACCOUNT", dataTable.Rows.Count - 1);
                if (value != null)
                {
                    if (string.IsNullOrEmpty(value.ToString()) || value.ToString().Equals("0"))
                        dataTable.Rows.Remove(dataTable.Rows.Count - 1);
                }
                SAPbouiCOM.Grid oGrid = (SAPbouiCOM.Grid)oForm.Items.Item("6gr2").Specific;
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    for (int i = 0; i < oGrid.Columns.Count; i++)
                        oGrid.Columns.Item(i).TitleObject.Sortable = true;
                });
                oGrid.Columns.Item("U_INTACCOUNT").TitleObject.Caption = this.evbetixEntry.GetTranslationValue("Konto");
                oGrid.Columns.Item("U_INTACCOUNT").Editable = false;
                SAPbouiCOM.EditTextColumn oColumns;
                oColumns = ((SAPbouiCOM.EditTextColumn)(oGrid.Columns.Item("U_INTACCOUNT")));
                oColumns.LinkedObjectType = "1";
                oGrid.Columns.Item("U_TEXT").TitleObject.Caption = this.evbetixEntry.GetTranslationValue("Meldung");
                oGrid.Columns.Item("U_TEXT").Editable = false;
                oGrid.Columns.Item("U_DETAIL").TitleObject.Caption = this.evbetixEntry.GetTranslationValue("Details");
                oGrid.Columns.Item("U_DETAIL").Editable = false;
                oGrid.Columns.Item("U_CONFIRM").TitleObject.Caption = this.evbetixEntry.GetTranslationValue("Bestätigt");
                oGrid.Columns.Item("U_CONFIRM").Type = SAPbouiCOM.BoGridColumnType.gct_CheckBox;
                // The editable rule for confirmations matches the journal grid: the run must be
                // neither Finished nor ReadOnly.
                oGrid.Columns.Item("U_CONFIRM").Editable = (this.CurrentDatevRun.Status != DatevRunStatus.Finished && !this.CurrentDatevRun.ReadOnly);
                oGrid.Columns.Item("LineId").Visible = false;
                // Here the type-column task starts after the confirmation and LineId columns are
                // set up, but it is still not awaited before AutoResizeColumns and the count
                // label.
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    this.SetErrorTypeColumn(oForm, oGrid);
                });
                oGrid.AutoResizeColumns();
                SAPbouiCOM.StaticText sTextData;
                sTextData = ((SAPbouiCOM.StaticText)(oForm.Items.Item("6starr2").Specific));
                // The caption shows the number of account error rows left after the trailing-row
                // check.
                sTextData.Caption = string.Format("{0} ({1})", this.evbetixEntry.GetTranslationForm("{Konten}"), dataTable.Rows.Count.ToString());
            }
            finally
            {
                oForm.Freeze(false);
            }
        }
    }
}
