/*
 * Fills the wizard's saved-runs grid, the run-status combo, the error-type column of the error
 * grids and the summary matrices of the pane views. LoadSavedTable also writes each shown run's
 * grid row back into DatevRun.FrontEndTableRow, so a selected row can be matched to its run. The
 * summary setters turn a run's monthly sums, posting journal, bank reference and ZD numbers into
 * label/value pairs, optionally as bars. All of them end in AddMatrixLines, which appends rows to
 * a matrix.
 */
using System.Collections.Generic;
using System.Linq;
using Interop = SAPbouiCOM;

namespace IXRENOR.EVBETIX.DatevExtension
{
    internal partial class WizardForm
    {
        /// <summary>
        /// Fills the saved-runs grid (1table, DT_SAVED) from DatevRuns: open runs, and finished runs too when
        /// "1chfinish" is checked; grouped by status when "1cogroup" is "1". Each shown run keeps its table row.
        /// </summary>
        private void LoadSavedTable(Interop.Form oForm)
        {
            bool bFinished = oForm.DataSources.UserDataSources.Item("1finish").ValueEx.Equals("Y");
            bool bGroup = oForm.DataSources.UserDataSources.Item("1group").ValueEx.Equals("1");
            List<DatevRun> oRuns = DatevRuns.ToList();
            // Reset first, so runs filtered out below keep -1 and never point at a stale row.
            oRuns.ForEach(r => r.FrontEndTableRow = -1);
            // Sorted by status only when grouping, then newest DocEntry first; a run without a
            // DocEntry sorts last.
            oRuns = oRuns.Where(r => bFinished || r.Status != DatevRunStatus.Finished)
                .OrderBy(r => bGroup ? (int)r.Status : 0).ThenByDescending(r => r.DocEntry).ToList();
            try
            {
                // The form is frozen while filling and unfrozen in finally, even when a SetValue
                // throws.
                oForm.Freeze(true);
                Interop.DataTable oTable = oForm.DataSources.DataTables.Item("DT_SAVED");
                // Clearing and then adding Count rows sizes the table to exactly the shown runs
                // before values are set by index.
                oTable.Rows.Clear();
                oTable.Rows.Add(oRuns.Count);
                for (int i = 0; i < oRuns.Count; i++)
                {
                    oRuns[i].FrontEndTableRow = i;
                    oTable.SetValue("Status", i, evbetixEntry.GetTranslationValue(StatusText(oRuns[i].Status)));
                    // A run without a DocEntry is shown with 0.
                    oTable.SetValue("DocEntry", i, oRuns[i].DocEntry ?? 0);
                    oTable.SetValue("DocNum", i, oRuns[i].RunId);
                    oTable.SetValue("U_DESC", i, oRuns[i].Description);
                    oTable.SetValue("U_START", i, oRuns[i].Start.HasValue ? evbetixRef.evbetixHelp.GetEVBETIXDataSourceDate(oRuns[i].Start.Value) : "");
                    oTable.SetValue("U_END", i, oRuns[i].End.HasValue ? evbetixRef.evbetixHelp.GetEVBETIXDataSourceDate(oRuns[i].End.Value) : "");
                }
                Interop.Grid oGrid = (Interop.Grid)oForm.Items.Item("1table").Specific;
                // CollapseLevel follows the same grouping flag as the sort.
                oGrid.CollapseLevel = bGroup ? 1 : 0;
                oGrid.Columns.Item("DocEntry").Visible = false;
                oGrid.Rows.SelectedRows.Clear();
                oGrid.AutoResizeColumns();
            }
            finally
            {
                oForm.Freeze(false);
            }
        }

        /// <summary>
        /// The callers pass these German texts through GetTranslationValue; InPreparation and any
        /// other value fall to the default.
        /// </summary>
        private static string StatusText(DatevRunStatus eStatus)
        {
            switch (eStatus)
            {
                case DatevRunStatus.Activ: return "Aktiv";
                case DatevRunStatus.Obsolete: return "Obsolet";
                case DatevRunStatus.InRevision: return "In Überarbeitung";
                case DatevRunStatus.Finished: return "Abgeschlossen";
                default: return "In Vorbereitung";
            }
        }

        /// <summary>The status combo (3cbstatus) offers the run states; a finished state is set only by Finish.</summary>
        private void FillStatusCombo(Interop.Form oForm)
        {
            Interop.ComboBox oCombo = (Interop.ComboBox)oForm.Items.Item("3cbstatus").Specific;
            // Removing index 0 until the combo is empty clears old values, so calling this again
            // does not duplicate entries.
            while (oCombo.ValidValues.Count > 0)
                oCombo.ValidValues.Remove(0, Interop.BoSearchKey.psk_Index);
            foreach (DatevRunStatus eStatus in new[] { DatevRunStatus.Activ, DatevRunStatus.InPreparation, DatevRunStatus.Obsolete, DatevRunStatus.InRevision, DatevRunStatus.Finished })
                oCombo.ValidValues.Add(((int)eStatus).ToString(), evbetixEntry.GetTranslationValue(StatusText(eStatus)));
        }

        /// <summary>Shows the error type column (U_TYPE) of an error grid as "Fehler" (E) or "Warnung" (W).</summary>
        private void SetErrorTypeColumn(Interop.Form oForm, Interop.Grid oGrid)
        {
            // The column is switched to a combo so the stored E or W shows its translated
            // description instead of the code.
            oGrid.Columns.Item("U_TYPE").Type = Interop.BoGridColumnType.gct_ComboBox;
            Interop.ComboBoxColumn oColumn = (Interop.ComboBoxColumn)oGrid.Columns.Item("U_TYPE");
            if (oColumn.ValidValues.Count == 0) // the grids are filled again after each load
            {
                oColumn.ValidValues.Add("E", evbetixEntry.GetTranslationValue("Fehler"));
                oColumn.ValidValues.Add("W", evbetixEntry.GetTranslationValue("Warnung"));
            }
            oColumn.DisplayType = Interop.BoComboDisplayType.cdt_Description;
            oColumn.TitleObject.Caption = evbetixEntry.GetTranslationValue("Typ");
            oColumn.Editable = false;
        }

        #region pane views

        /// <summary>The arrow beside a summary matrix (mtxN → butN) shows whether it is opened (bottom) or closed (right).</summary>
        private void SetFolderPicture(Interop.Form oForm, string sMatrixUid, string sPicture)
        {
            // The button id is the matrix id with mtx replaced by but, so mtx5 gives but5.
            oForm.Items.Item(sMatrixUid.Replace("mtx", "but")).Specific.Image = sPicture;
        }

        private void SetVerticalMonthlySummaries(Interop.Form oForm, string sMatrixUid, DatevRun oRun) { AddMatrixLines(oForm, sMatrixUid, oRun.monthlySums); }

        private void SetVerticalPostingJournal(Interop.Form oForm, string sMatrixUid, DatevRun oRun) { AddMatrixLines(oForm, sMatrixUid, oRun.postingJournal); }

        /// <summary>Graphical view: one line a month with its sum and a bar of '|' relative to the largest sum.</summary>
        private void SetGraphicalMonthlySums(Interop.Form oForm, string sMatrixUid, DatevRun oRun) { AddMatrixLines(oForm, sMatrixUid, Bars(oRun.monthlySums)); }

        private void SetGraphicalPostingJournal(Interop.Form oForm, string sMatrixUid, DatevRun oRun) { AddMatrixLines(oForm, sMatrixUid, Bars(oRun.postingJournal)); }

        private void SetVerticalCentralBankReport(Interop.Form oForm, string sMatrixUid, DatevRun oRun)
        {
            // A missing value shows as an empty string rather than failing.
            AddMatrixLines(oForm, sMatrixUid, new[] { new KeyValuePair<string, string>(evbetixEntry.GetTranslationValue("Kontoauszug"), oRun.bankStatementReference ?? ""),
                new KeyValuePair<string, string>(evbetixEntry.GetTranslationValue("Meldung Bundesbank"), oRun.reportingToBundesbank ?? "") });
        }

        private void SetVerticalZDSummaryRecords(Interop.Form oForm, string sMatrixUid, DatevRun oRun)
        {
            AddMatrixLines(oForm, sMatrixUid, new[] { new KeyValuePair<string, string>(evbetixEntry.GetTranslationValue("ZD Debitoren"), oRun.ZDSummaryNumberAR?.ToString() ?? ""),
                new KeyValuePair<string, string>(evbetixEntry.GetTranslationValue("ZD Kreditoren"), oRun.ZDSummaryNumberAP?.ToString() ?? "") });
        }

        /// <summary>
        /// Bars scale to the largest absolute value at 20 characters, truncated: sums 100, -50 and
        /// 33 give 20, 10 and 6 bars, each followed by the sum in N2. With no lines, or all sums
        /// zero, no bars are drawn.
        /// </summary>
        private static IEnumerable<KeyValuePair<string, string>> Bars(List<KeyValuePair<string, decimal>> oLines)
        {
            decimal dMax = oLines.Count == 0 ? 0 : oLines.Max(l => System.Math.Abs(l.Value));
            return oLines.Select(l => new KeyValuePair<string, string>(l.Key, new string('|', dMax == 0 ? 0 : (int)(20 * System.Math.Abs(l.Value) / dMax)) + " " + l.Value.ToString("N2")));
        }

        private void AddMatrixLines(Interop.Form oForm, string sMatrixUid, List<KeyValuePair<string, decimal>> oLines)
        {
            // Plain view of decimal lines: each value is formatted with N2 before appending.
            AddMatrixLines(oForm, sMatrixUid, oLines.Select(l => new KeyValuePair<string, string>(l.Key, l.Value.ToString("N2"))));
        }

        /// <summary>Appends one matrix row a line: its label in column "text", its value in column "value".</summary>
        private void AddMatrixLines(Interop.Form oForm, string sMatrixUid, IEnumerable<KeyValuePair<string, string>> oLines)
        {
            // This never clears existing rows; a second call adds to them.
            Interop.Matrix oMatrix = (Interop.Matrix)oForm.Items.Item(sMatrixUid).Specific;
            foreach (var oLine in oLines)
            {
                oMatrix.AddRow();
                // AddRow appends at the end, and matrix rows are 1-based, so RowCount addresses
                // the row just added.
                oMatrix.Columns.Item("text").Cells.Item(oMatrix.RowCount).Specific.Value = oLine.Key;
                oMatrix.Columns.Item("value").Cells.Item(oMatrix.RowCount).Specific.Value = oLine.Value;
            }
        }

        #endregion
    }
}
