/*
 * Adds two jobs to the wizard form: removing a saved entry, and loading and storing the DATEV
 * default settings. RemoveEntry works through the form itself. It takes the DocEntry of the
 * selected grid row, finds that record in find mode, and then asks for removal through a menu
 * item. FillDefaultDatevSettings and SaveDatevSettings share one settings row, Code '1', in the
 * table named by TableNameDefinition. Saving updates that row if it exists and inserts it
 * otherwise.
 */
using System;
using System.Data;
using Microsoft.CSharp.RuntimeBinder;
using SAPbobsCOM;
using SAPbouiCOM;

namespace IXRENOR.EVBETIX.DatevExtension
{
    internal partial class WizardForm
    {
        internal void RemoveEntry(SAPbouiCOM.Form oForm)
        {
            Grid oItem = oForm.Items.Item("1table").Specific;
            // Nothing happens when no grid row is selected, and only the first selected row is
            // used.
            if (oItem.Rows.SelectedRows.Count > 0)
            {
                SAPbouiCOM.DataTable dt = oForm.DataSources.DataTables.Item("DT_SAVED");
                // Grid row order need not match the data table order, so the selected row is
                // mapped back to its DT_SAVED index before DocEntry is read.
                int iIndex =
                    oItem.GetDataTableRowIndex(oItem.Rows.SelectedRows.Item(0, BoOrderType.ot_RowOrder));

                string docentry = dt.GetValue("DocEntry", iIndex).ToString();

                try
                {
                    // Freezing holds back redraws while the form changes mode and reloads, and the
                    // finally block unfreezes it even if a step throws.
                    oForm.Freeze(true);
                    // Find mode makes the DocEntry typed into the docentry field act as a search
                    // key when item 1 is clicked, so the record is loaded before removal is
                    // requested.
                    oForm.Mode = BoFormMode.fm_FIND_MODE;
                    //Set document number
                    EditText oDocEntry = oForm.Items.Item("docentry").Specific;
                    oDocEntry.String = docentry;
                    //Find record
                    oForm.Items.Item("1").Click();
                    //Remove
                    evbetixRef.EVBETIX_Application.ActivateMenuItem("1283");
                }
                finally
                {
                    oForm.Freeze(false);
                }
            }
        }



        //Get the default settings
        internal void FillDefaultDatevSettings(DatevRun currentDatevRun)
        {
            //Get table entries
            System.Data.DataTable datevSettingsTable =
                evbetixRef.evbetixDI.EVBETIXExecuteCommandDataTable(string.Format(@"Select * FROM dbo.[{0}] WHERE [Code] = '1'", TableNameDefinition));
            // Without a settings row the run keeps its current values, and blank columns likewise
            // leave the matching run values untouched.
            if (datevSettingsTable.Rows.Count > 0)
            {
                if (!string.IsNullOrEmpty(datevSettingsTable.Rows[0]["U_CONSID"].ToString()))
                    currentDatevRun.ConsultantId = int.Parse(datevSettingsTable.Rows[0]["U_CONSID"].ToString());
                if (!string.IsNullOrEmpty(datevSettingsTable.Rows[0]["U_CONSNAME"].ToString()))
                    currentDatevRun.ConsultantName = datevSettingsTable.Rows[0]["U_CONSNAME"].ToString();
                if (!string.IsNullOrEmpty(datevSettingsTable.Rows[0]["U_CLIENTID"].ToString()))
                    currentDatevRun.ClientId = int.Parse(datevSettingsTable.Rows[0]["U_CLIENTID"].ToString());
                if (!string.IsNullOrEmpty(datevSettingsTable.Rows[0]["U_DFVCODE"].ToString()))
                    currentDatevRun.DFVCode = datevSettingsTable.Rows[0]["U_DFVCODE"].ToString();
                if (!string.IsNullOrEmpty(datevSettingsTable.Rows[0]["U_GLLENGTH"].ToString()))
                    currentDatevRun.GLAccountLength = int.Parse(datevSettingsTable.Rows[0]["U_GLLENGTH"].ToString());
                if (!string.IsNullOrEmpty(datevSettingsTable.Rows[0]["U_INTACC"].ToString()))
                    currentDatevRun.InterimAccount = datevSettingsTable.Rows[0]["U_INTACC"].ToString();
                if (!string.IsNullOrEmpty(datevSettingsTable.Rows[0]["U_COSTDIMENSION"].ToString()))
                    currentDatevRun.CostAccountDimension = datevSettingsTable.Rows[0]["U_COSTDIMENSION"].ToString();
            }
            // Cleared whether or not a settings row was found.
            currentDatevRun.DefaultSettingsChanged = false;
        }
        //Persist the settings
        void SaveDatevSettings(DatevRun currentDatevRun)
        {
            string sInsertUpdate = "";
            //Get table entries
            System.Data.DataTable datevSettingsTable =
                evbetixRef.evbetixDI.EVBETIXExecuteCommandDataTable(string.Format(@"Select * FROM dbo.[{0}] WHERE [Code] = '1'",
                                                                      TableNameDefinition));
            // An existing row is updated in place; otherwise a row with Code and Name '1' is
            // inserted, so the code keeps a single settings row under Code '1'.
            if (datevSettingsTable.Rows.Count > 0)
                sInsertUpdate = string.Format(@"UPDATE dbo.[{0}] SET
                  [U_CONSID] = {1},
                  [U_CONSNAME] = '{2}',
                  [U_CLIENTID] = {3},
                  [U_DFVCODE] = '{4}',
                  [U_GLLENGTH] = {5},
                  [U_INTACC] = '{6}',
                  [U_SETOFBOOKS] = '{7}',
                  [U_COSTDIMENSION] = '{8}'
                  WHERE [Code] = '1'",
                                               TableNameDefinition, currentDatevRun.ConsultantId,
                                               EscapeSql(currentDatevRun.ConsultantName), currentDatevRun.ClientId,
                                               EscapeSql(currentDatevRun.DFVCode), currentDatevRun.GLAccountLength,
                                               EscapeSql(currentDatevRun.InterimAccount), currentDatevRun.SetOfBooks,
                                               EscapeSql(currentDatevRun.CostAccountDimension));
            else
                sInsertUpdate = string.Format(@"INSERT INTO dbo.[{0}] ([Code], [Name]
                  , [U_CONSID], [U_CONSNAME], [U_CLIENTID], [U_DFVCODE], [U_GLLENGTH]
                  , [U_INTACC], [U_SETOFBOOKS], [U_COSTDIMENSION]) 
                  VALUES ('1', '1', {1}, '{2}', {3}, '{4}', {5}, '{6}', '{7}', '{8}')",
                                              TableNameDefinition, currentDatevRun.ConsultantId,
                                              EscapeSql(currentDatevRun.ConsultantName), currentDatevRun.ClientId,
                                              EscapeSql(currentDatevRun.DFVCode), currentDatevRun.GLAccountLength,
                                              EscapeSql(currentDatevRun.InterimAccount), currentDatevRun.SetOfBooks,
                                              EscapeSql(currentDatevRun.CostAccountDimension));

            // The statement is sent as plain SQL text: numeric fields go in unquoted and text
            // fields quoted, and string.Format turns a null text value into an empty string,
            // stored as ''.
            evbetixRef.evbetixDI.EVBETIXExecuteCommand(sInsertUpdate);
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside its SQL string literal, for example
        /// it's becomes it''s; null passes through as null.
        /// </summary>
        static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
