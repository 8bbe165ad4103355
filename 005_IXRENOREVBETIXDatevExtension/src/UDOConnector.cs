/*
 * Moves run data between the SAP Business One wizard form, the shared current run object and the
 * run's user tables. GetAllDatevRuns lists run headers straight from SQL and does not touch the
 * form. GetExistingDatevRun does one of two things. It either puts the form into find mode to look
 * up a given DocEntry, or it rebuilds the current run from the header data source field by field
 * through ReadDataSourceValue and then fills its seven child lists in parallel with the Read
 * methods. WriteDataSourceValue copies single fields back the other way, and ClearChildTables
 * deletes a DocEntry's rows from the same seven tables the readers query.
 */
using SAPbouiCOM;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using DataTable = System.Data.DataTable;

namespace IXRENOR.EVBETIX.DatevExtension
{
    /// <summary>
    /// Connects the wizard form to the run object and its user tables: reads run headers by SQL,
    /// copies fields between the form's data source and the current run, and loads or deletes a
    /// run's child rows. All run state is held in evbetixEntry.subWizardForm.CurrentDatevRun, so every
    /// method here reads or writes that single shared object.
    /// </summary>
    class UDOConnector
    {
        #region Table Names
        internal const string ObjectName = "SAPDATEVRUN";
        /// <summary>
        /// Header table of the run. It is both the SQL table for GetAllDatevRuns and the name of
        /// the form's DBDataSource that ReadDataSourceValue and WriteDataSourceValue use.
        /// </summary>
        internal const string TableName = "@SAPDATEVRUN";
        /// <summary>
        /// Each of the seven child tables below holds rows tied to a header by DocEntry and read in
        /// LineId order. Each has one Read method and one DELETE in ClearChildTables.
        /// </summary>
        internal const string TableNameAttachments = "@SAPDATEVATTACH";
        /// <summary>
        /// The three error tables carry U_CONFIRM and U_TYPE columns that the three line tables do
        /// not have.
        /// </summary>
        internal const string TableNameErrorJounnal = "@SAPDATEVERROR";
        internal const string TableNameErrorGL = "@SAPDATEVERROR2";
        internal const string TableNameErrorBp = "@SAPDATEVERROR3";
        internal const string TableNameLinesJournal = "@SAPDATEVLINES";
        internal const string TableNameLinesGL = "@SAPDATEVLINES2";
        internal const string TableNameLinesBp = "@SAPDATEVLINES3";
        #endregion
        #region Variables
        /// <summary>
        /// Entry object that owns the wizard form; CurrentDatevRun and the bValidate flag are
        /// reached through it.
        /// </summary>
        EVBETIXEntry evbetixEntry;
        /// <summary>
        /// Resolved through evbetixEntry on every access rather than stored, and gives access to
        /// the DI command runner, the date helper and the application object.
        /// </summary>
        ISBORef evbetixRef { get { return evbetixEntry.evbetixRef; } }
        #endregion


        /// <summary>
        /// Only stores the entry; no query or form access happens until a method is called.
        /// </summary>
        public UDOConnector(EVBETIXEntry oEntry)
        {
            this.evbetixEntry = oEntry;
        }

        #region UDO Data Handling
        /// <summary>
        /// Returns the runs that are not cancelled, read straight from the header table without
        /// using the form or CurrentDatevRun. With bFinishedOnly true the operator spliced into the
        /// SQL is "=", giving U_STATUS = '5'. With false it is "&lt;&gt;", so the two calls split
        /// the runs into finished ones and all others. No matching rows give an empty list.
        /// </summary>
        internal List<DatevRun> GetAllDatevRuns(bool bFinishedOnly)
        {
            List<DatevRun> oList = new List<DatevRun>();


            // Only header columns are selected; the child tables are not queried here, so these
            // runs carry header data only.
            DataTable oData = evbetixRef.evbetixDI.EVBETIXExecuteCommandDataTable(string.Format(
                        @"select [DocEntry], [DocNum] ,[Series]
        ,[U_STATUS],[U_DESC],[U_GLACCOUNTS],[U_CUSTOMERS],[U_SUPPLIERS],[U_JOURNALS], [U_ALLTYPES]
        ,[U_SALES],[U_PURCHASE],[U_MANUAL],[U_DATETYPE],[U_START],[U_END],[U_STARTFISCAL]
        from dbo.[{0}] where [Canceled] = 'N' AND [U_STATUS] {1} '5'", TableName, bFinishedOnly ? "=" : "<>"));
            if (oData.Rows.Count > 0)
            {
                foreach (DataRow oRow in oData.Rows)
                {
                    // Empty date columns become DateTime.MinValue here, not null as in
                    // ReadDataSourceValue; WriteDataSourceValue treats MinValue like null and
                    // writes an empty string. DateTime.Parse reads the text with the current
                    // culture. Status goes through Enum.Parse on the raw text, which accepts a
                    // digit string such as "5" as the enum's underlying value. Each flag is true
                    // only for exactly "Y"; "N", empty or any other text gives false.
                    oList.Add(new DatevRun
                    {
                        DocEntry = int.Parse(oRow["DocEntry"].ToString()),
                        Series   = oRow["Series"].ToString(),
                        RunId    = oRow["DocNum"].ToString(),

                        Description = oRow["U_DESC"].ToString(),

                        Start        = !string.IsNullOrEmpty(oRow["U_START"].ToString()) ? DateTime.Parse(oRow["U_START"].ToString()) : DateTime.MinValue,
                        End          = !string.IsNullOrEmpty(oRow["U_END"].ToString()) ? DateTime.Parse(oRow["U_END"].ToString()) : DateTime.MinValue,
                        FiscalStart  = !string.IsNullOrEmpty(oRow["U_STARTFISCAL"].ToString()) ? DateTime.Parse(oRow["U_STARTFISCAL"].ToString()) : DateTime.MinValue,

                        Status = (DatevRunStatus)Enum.Parse(typeof(DatevRunStatus), oRow["U_STATUS"].ToString()),

                        AllJournalEntries = oRow["U_ALLTYPES"].ToString().Equals("Y"),
                        ByDocumentDate    = oRow["U_DATETYPE"].ToString().Equals("Y"),
                        GLAccounts        = oRow["U_GLACCOUNTS"].ToString().Equals("Y"),
                        Customers         = oRow["U_CUSTOMERS"].ToString().Equals("Y"),
                        Suppliers         = oRow["U_SUPPLIERS"].ToString().Equals("Y"),
                        JournalEntries    = oRow["U_JOURNALS"].ToString().Equals("Y"),
                        JournalSales      = oRow["U_SALES"].ToString().Equals("Y"),
                        JournalPurchase   = oRow["U_PURCHASE"].ToString().Equals("Y"),
                        JournalManual     = oRow["U_MANUAL"].ToString().Equals("Y"),
                    });
                }

                        }
            // Runs come back in the order the database returns them, since the query has no ORDER
            // BY.
            return oList;
        }

        /// <summary>
        /// Loads a run into the form and into CurrentDatevRun. Passing a DocEntry performs a find
        /// on the form and returns at once. The default of -1 instead reads the record the form's
        /// data source currently holds and rebuilds CurrentDatevRun from it, including all child
        /// lists.
        /// </summary>
        internal void GetExistingDatevRun(SAPbouiCOM.Form oForm, int iDocEntry = -1)
        {
            // The loading message is shown on both branches, but only the rebuild branch clears it
            // again.
            evbetixRef.EVBETIX_Application.StatusBar.SetText(evbetixEntry.GetTranslationMessage("Lauf wird geladen ..."), BoMessageTime.bmt_Short, BoStatusBarMessageType.smt_Warning);

            // Find branch. The form is searched by DocEntry, and this branch itself neither sets
            // CurrentDatevRun nor reads any child table.
            if (iDocEntry != -1)
            {
                try
                {
                    oForm.Freeze(true);
                    // Find mode is set before the DocEntry is entered, so the value acts as a
                    // search criterion for the button click below rather than as an edit of the
                    // shown record.
                    oForm.Mode = BoFormMode.fm_FIND_MODE;


                    EditText oEdit = ((EditText)oForm.Items.Item("docentry").Specific);
                    oEdit.String = iDocEntry.ToString();

                    // Item "1" is the form's standard OK/Find button; clicking it in find mode
                    // runs the search for the entered DocEntry.
                    oForm.Items.Item("1").Click(BoCellClickType.ct_Regular);
                }
                finally
                {
                    // The unfreeze runs even if setting the mode, the field or the click throws;
                    // this branch has no catch, so such an exception still reaches the caller.
                    oForm.Freeze(false);
                }
                // Returning here skips the rebuild below and leaves the loading message showing.
                return;
            }
            try
                {
                // The freeze and the cleared bValidate set here are undone on both paths: in the
                // continuation after the child reads, or in the catch below.
                oForm.Freeze(true);
                // bValidate stays false for the whole load and is set back to true only after all
                // seven child reads have ended, or when an exception is caught.
                evbetixEntry.bValidate = false;

                //Keep the Run Type and Export Info
                DatevRunType oRunType = (DatevRunType)((int?)evbetixEntry.subWizardForm.CurrentDatevRun?.RunType ?? 1);
                // ExportDone and FinishedDocEntry are copied out before the run is replaced. When
                // there was no current run, they default to false and null, and the run type falls
                // back to the DatevRunType with value 1.
                bool bExport = evbetixEntry.subWizardForm.CurrentDatevRun?.ExportDone ?? false;
                int? iFinishedDocEntry = evbetixEntry.subWizardForm.CurrentDatevRun?.FinishedDocEntry;

                // A fresh DatevRun replaces the old one. Every field that the reads below do not
                // set, and every child list, therefore starts from the DatevRun defaults instead
                // of carrying over from the previous run.
                evbetixEntry.subWizardForm.CurrentDatevRun = new DatevRun();

                evbetixEntry.subWizardForm.CurrentDatevRun.RunType = oRunType;
                evbetixEntry.subWizardForm.CurrentDatevRun.ExportDone = bExport;
                // ExportForced is not carried over like the other kept values but reset to false.
                evbetixEntry.subWizardForm.CurrentDatevRun.ExportForced = false;
                evbetixEntry.subWizardForm.CurrentDatevRun.FinishedDocEntry = iFinishedDocEntry;

                // All of these header reads finish before the child tasks start. This matters
                // because each task filters on the DocEntry set by this first call; an empty
                // DocEntry leaves it null, and the tasks then query with -1.
                ReadDataSourceValue(oForm, "DocEntry");
                ReadDataSourceValue(oForm, "DocNum");
                ReadDataSourceValue(oForm, "Series");
                ReadDataSourceValue(oForm, "CreateDate");
                ReadDataSourceValue(oForm, "UpdateDate");
                ReadDataSourceValue(oForm, "Creator");
                ReadDataSourceValue(oForm, "U_UPDATER");
                // An unknown or empty status leaves Status at the new run's default, since
                // ReadDataSourceValue's status switch has no default case.
                ReadDataSourceValue(oForm, "U_STATUS");
                ReadDataSourceValue(oForm, "U_DESC");
                ReadDataSourceValue(oForm, "U_GLACCOUNTS");
                ReadDataSourceValue(oForm, "U_SUPPLIERS");
                ReadDataSourceValue(oForm, "U_CUSTOMERS");
                ReadDataSourceValue(oForm, "U_JOURNALS");
                ReadDataSourceValue(oForm, "U_ALLTYPES");
                ReadDataSourceValue(oForm, "U_MANUAL");
                ReadDataSourceValue(oForm, "U_PURCHASE");
                ReadDataSourceValue(oForm, "U_SALES");
                ReadDataSourceValue(oForm, "U_DATETYPE");
                ReadDataSourceValue(oForm, "U_START");
                ReadDataSourceValue(oForm, "U_END");
                ReadDataSourceValue(oForm, "U_STARTFISCAL");

                // Runs after every header field is in place and before any child table is read.
                evbetixEntry.subWizardForm.FillDefaultDatevSettings(evbetixEntry.subWizardForm.CurrentDatevRun);

                // Clears the loading message before the child reads start, so the status bar is
                // empty while they run.
                evbetixRef.EVBETIX_Application.StatusBar.SetText("", BoMessageTime.bmt_Short, BoStatusBarMessageType.smt_None);
                // The seven child tables are read on parallel tasks, and this method returns
                // once they have finished (the summary's finish check reads the error lists). Each
                // task adds to a different list on the current run, so none of them writes to the
                // same collection as another.
                Task.Factory.ContinueWhenAll(new Task[] {
                    Task.Factory.StartNew(()=>
                    {
                        // Each lambda reads CurrentDatevRun.DocEntry when its task runs; by then
                        // CurrentDatevRun already points at the run built above.
                        ReadAttachments(evbetixEntry.subWizardForm.CurrentDatevRun.DocEntry);
                    }),
                    Task.Factory.StartNew(()=>
                    {
                        ReadErrorJournals(evbetixEntry.subWizardForm.CurrentDatevRun.DocEntry);
                    }),
                    Task.Factory.StartNew(()=>
                    {
                        ReadErrorAccounts(evbetixEntry.subWizardForm.CurrentDatevRun.DocEntry);
                    }),
                    Task.Factory.StartNew(()=>
                    {
                        ReadErrorPartner(evbetixEntry.subWizardForm.CurrentDatevRun.DocEntry);
                    }),
                    Task.Factory.StartNew(()=>
                    {
                        ReadLineJournals(evbetixEntry.subWizardForm.CurrentDatevRun.DocEntry);
                    }),
                    Task.Factory.StartNew(()=>
                    {
                        ReadLineAccounts(evbetixEntry.subWizardForm.CurrentDatevRun.DocEntry);
                    }),
                    Task.Factory.StartNew(()=>
                    {
                        ReadLinePartner(evbetixEntry.subWizardForm.CurrentDatevRun.DocEntry);
                    }),
                }
                    , (tasks) =>
                    {
                        // The continuation runs once every reader task has ended, whether it
                        // completed or threw, and not necessarily on the caller's thread.
                        try
                        {
                            // Any error from unfreezing is swallowed, so bValidate is still
                            // restored below.
                            oForm.Freeze(false);
                        }
                        catch { }

                        // Wait blocks on this continuation only. Because the continuation itself
                        // finishes normally, a reader task that threw does not make Wait throw,
                        // and that reader's list can be partly filled.
                        evbetixEntry.bValidate = true;
                    }).Wait();
            }
            catch (Exception ex)
            {
                // Only the message is logged and the caller gets no exception; CurrentDatevRun can
                // hold a partly read run at this point.
                evbetixEntry.LogOnly(LogType.Error, "GetExistingDatevRun:" + ex.Message);

                // Same cleanup as in the continuation: unfreeze while ignoring any error, then
                // re-enable validation.
                try
                {
                    oForm.Freeze(false);
                }
                catch { }
                evbetixEntry.bValidate = true;
            }
        }

        /// <summary>
        /// Appends a run's business partner lines to CurrentDatevRun.LinePartner in LineId order. A
        /// null DocEntry is put into the SQL as -1. Rows with an empty U_CARDCODE are skipped.
        /// U_CARDTYPE "S" gives Supplier, and every other value, including empty, gives Customer.
        /// The list is appended to, not cleared, so two calls on one run add the rows twice.
        /// </summary>
        internal void ReadLinePartner(int? iDocEntry)
        {
            DataTable oData = evbetixRef.evbetixDI.EVBETIXExecuteCommandDataTable(string.Format(
@"Select [LineId], [U_CARDCODE], [U_CARDNAME], [U_CARDTYPE]
            , cast([U_TEXT] as nvarchar(max)) as [U_TEXT]
            , cast([U_DETAIL] as nvarchar(max)) as [U_DETAIL]
          from dbo.[{0}] WHERE [DocEntry] = {1} order by [LineId]", TableNameLinesBp, iDocEntry != null ? iDocEntry.Value.ToString() : "-1"));
            if(oData.Rows.Count > 0)
            {
                foreach (DataRow oRow in oData.Rows)
                {
                    // Skipped rows leave gaps in the LineIds that reach the list. For example,
                    // stored rows 1, 2 and 3 with an empty code in row 2 give entries for rows 1
                    // and 3 only.
                    if(!string.IsNullOrEmpty(oRow["U_CARDCODE"].ToString()))
                    {
                        string sLine = oRow["LineId"].ToString();
                        string sCardCode = oRow["U_CARDCODE"].ToString();
                        string sCardName = oRow["U_CARDNAME"].ToString();
                        string sCardType = oRow["U_CARDTYPE"].ToString();
                        string sText = oRow["U_TEXT"].ToString();
                        string sDetail = oRow["U_DETAIL"].ToString();

                        // DataSourceRow keeps the table's LineId, tying the entry back to its
                        // stored row.
                        evbetixEntry.subWizardForm.CurrentDatevRun.LinePartner.Add(new DatevLinePartner
                        {
                            U_DETAIL = sDetail,
                            U_CARDNAME = sCardName,
                            U_CARDCODE = sCardCode,
                            DataSourceRow = int.Parse(sLine),
                            U_TEXT = sText,
                            U_CARDTYPE = sCardType.Equals("S") ? DatevCardType.Supplier : DatevCardType.Customer,
                        });
                    }
                }
            }
        }
        /// <summary>
        /// Same pattern for G/L account lines: appends to LineAccount in LineId order, skipping
        /// rows with an empty U_INTACCOUNT.
        /// </summary>
        internal void ReadLineAccounts(int? iDocEntry)
        {
            DataTable oData = evbetixRef.evbetixDI.EVBETIXExecuteCommandDataTable(string.Format(
@"Select [LineId], [U_INTACCOUNT]
            , cast([U_TEXT] as nvarchar(max)) as [U_TEXT]
            , cast([U_DETAIL] as nvarchar(max)) as [U_DETAIL]
          from dbo.[{0}] WHERE [DocEntry] = {1}  order by [LineId]", TableNameLinesGL, iDocEntry != null ? iDocEntry.Value.ToString() : "-1"));
            if (oData.Rows.Count > 0)
            {
                foreach (DataRow oRow in oData.Rows)
                {
                    if (!string.IsNullOrEmpty(oRow["U_INTACCOUNT"].ToString()))
                    {
                        string sLine = oRow["LineId"].ToString();
                        string sIntAccount = oRow["U_INTACCOUNT"].ToString();
                        // The text column is held in sIntName but is stored in the entry's U_TEXT;
                        // this query has no separate name column.
                        string sIntName = oRow["U_TEXT"].ToString();
                        string sDetail = oRow["U_DETAIL"].ToString();

                        evbetixEntry.subWizardForm.CurrentDatevRun.LineAccount.Add(new DatevLineAccount
                        {
                            U_DETAIL = sDetail,
                            U_INTACCOUNT = sIntAccount,
                            DataSourceRow = int.Parse(sLine),
                            U_TEXT = sIntName,
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Appends journal lines to LineJournal in LineId order, skipping rows with an empty
        /// U_JOURNALENTRY. Unlike ReadErrorJournals, a value of "0" is kept here and parsed as
        /// journal 0.
        /// </summary>
        internal void ReadLineJournals(int? iDocEntry)
        {
            DataTable oData = evbetixRef.evbetixDI.EVBETIXExecuteCommandDataTable(string.Format(
@"Select [LineId], [U_JOURNALENTRY]
            , cast([U_TEXT] as nvarchar(max)) as [U_TEXT]
            , cast([U_DETAIL] as nvarchar(max)) as [U_DETAIL]
          from dbo.[{0}] WHERE [DocEntry] = {1} order by [LineId]", TableNameLinesJournal, iDocEntry != null ? iDocEntry.Value.ToString() : "-1"));
            if(oData.Rows.Count > 0)
            {
                foreach (DataRow oRow in oData.Rows)
                {
                    if(!string.IsNullOrEmpty(oRow["U_JOURNALENTRY"].ToString()))
                    {
                        string sLine = oRow["LineId"].ToString();
                        string sJournal = oRow["U_JOURNALENTRY"].ToString();
                        string sText = oRow["U_TEXT"].ToString();
                        string sDetail = oRow["U_DETAIL"].ToString();

                        // U_JOURNALENTRY must parse as an int, so "1042" becomes 1042; a
                        // non-numeric value throws and ends this reader's task with the rows added
                        // so far.
                        evbetixEntry.subWizardForm.CurrentDatevRun.LineJournal.Add(new DatevLineJournal
                        {
                            U_DETAIL=sDetail,
                            DataSourceRow = int.Parse(sLine),
                            U_JOURNALENTRY = int.Parse(sJournal),
                            U_TEXT = sText,
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Appends partner errors to ErrorPartner in LineId order, skipping rows with an empty
        /// U_CARDCODE. The card type mapping is the same as in ReadLinePartner. U_CONFIRM is true
        /// only for "Y". U_TYPE "W" gives Warning, and anything else, including empty, gives Error.
        /// </summary>
        internal void ReadErrorPartner(int? iDocEntry)
        {
            DataTable oData = evbetixRef.evbetixDI.EVBETIXExecuteCommandDataTable(string.Format(
@"Select [LineId], [U_CARDCODE], [U_CARDNAME], [U_CARDTYPE], [U_CONFIRM]
            , cast([U_TEXT] as nvarchar(max)) as [U_TEXT]
            , cast([U_DETAIL] as nvarchar(max)) as [U_DETAIL], [U_TYPE]
          from dbo.[{0}] WHERE [DocEntry] = {1} order by [LineId]", TableNameErrorBp, iDocEntry != null ? iDocEntry.Value.ToString() : "-1"));
            if(oData.Rows.Count > 0)
            {
                foreach (DataRow oRow in oData.Rows)
                {
                    if(!string.IsNullOrEmpty(oRow["U_CARDCODE"].ToString()))
                    {
                        string sLine = oRow["LineId"].ToString();
                        string sCardCode = oRow["U_CARDCODE"].ToString();
                        string sCardName = oRow["U_CARDNAME"].ToString();
                        string sCardType = oRow["U_CARDTYPE"].ToString();
                        bool bConfirm = oRow["U_CONFIRM"].ToString().Equals("Y");
                        string sText = oRow["U_TEXT"].ToString();
                        string sDetail = oRow["U_DETAIL"].ToString();
                        string sTypeString = oRow["U_TYPE"].ToString();

                        // U_TYPE and U_CARDTYPE are each decided by a single letter test, so a
                        // code such as "X" falls to Error and Customer.
                        evbetixEntry.subWizardForm.CurrentDatevRun.ErrorPartner.Add(new DatevErrorPartner
                        {
                            U_CONFIRM = bConfirm,
                            U_DETAIL = sDetail,
                            U_CARDNAME = sCardName,
                            U_CARDCODE = sCardCode,
                            DataSourceRow = int.Parse(sLine),
                            U_TEXT = sText,
                            U_TYPE = sTypeString.Equals("W") ? DatevErrorType.Warning : DatevErrorType.Error,
                            U_CARDTYPE = sCardType.Equals("S") ? DatevCardType.Supplier : DatevCardType.Customer,
                        });
                    }
                }
            }
        }
        /// <summary>
        /// Appends G/L account errors to ErrorAccount, skipping rows with an empty U_INTACCOUNT.
        /// The confirm and type values follow the same "Y" and "W" tests as ReadErrorPartner.
        /// </summary>
        internal void ReadErrorAccounts(int? iDocEntry)
        {
            DataTable oData = evbetixRef.evbetixDI.EVBETIXExecuteCommandDataTable(string.Format(
@"Select [LineId], [U_INTACCOUNT], [U_CONFIRM]
            , cast([U_TEXT] as nvarchar(max)) as [U_TEXT]
            , cast([U_DETAIL] as nvarchar(max)) as [U_DETAIL], [U_TYPE]
          from dbo.[{0}] WHERE [DocEntry] = {1} order by [LineId]", TableNameErrorGL, iDocEntry != null ? iDocEntry.Value.ToString() : "-1"));
            if(oData.Rows.Count > 0)
            {
                foreach (DataRow oRow in oData.Rows)
                {
                    if(!string.IsNullOrEmpty(oRow["U_INTACCOUNT"].ToString()))
                    {
                        string sLine = oRow["LineId"].ToString();
                        string sIntAccount = oRow["U_INTACCOUNT"].ToString();
                        bool bConfirm = oRow["U_CONFIRM"].ToString().Equals("Y");
                        string sText = oRow["U_TEXT"].ToString();
                        string sDetail = oRow["U_DETAIL"].ToString();
                        string sTypeString = oRow["U_TYPE"].ToString();
                        evbetixEntry.subWizardForm.CurrentDatevRun.ErrorAccount.Add(new DatevErrorAccount
                        {
                            U_CONFIRM = bConfirm,
                            U_DETAIL = sDetail,
                            U_INTACCOUNT = sIntAccount,
                            DataSourceRow = int.Parse(sLine),
                            U_TEXT = sText,
                            U_TYPE = sTypeString.Equals("W") ? DatevErrorType.Warning : DatevErrorType.Error,
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Appends journal errors to ErrorJournal. A row is kept only when U_JOURNALENTRY is
        /// neither empty nor the text "0", so a stored journal number of 0 never reaches the list.
        /// </summary>
        internal void ReadErrorJournals(int? iDocEntry)
        {
            DataTable oData = evbetixRef.evbetixDI.EVBETIXExecuteCommandDataTable(string.Format(
@"Select [LineId], [U_JOURNALENTRY], [U_CONFIRM]
            , cast([U_TEXT] as nvarchar(max)) as [U_TEXT]
            , cast([U_DETAIL] as nvarchar(max)) as [U_DETAIL], [U_TYPE]
          from dbo.[{0}] WHERE [DocEntry] = {1} order by [LineId]", TableNameErrorJounnal, iDocEntry != null ? iDocEntry.Value.ToString() : "-1"));
            if(oData.Rows.Count > 0)
            {
                foreach (DataRow oRow in oData.Rows)
                {
                    if(!string.IsNullOrEmpty(oRow["U_JOURNALENTRY"].ToString()) && !oRow["U_JOURNALENTRY"].ToString().Equals("0"))
                    {
                        string sLine = oRow["LineId"].ToString();
                        string sJournal = oRow["U_JOURNALENTRY"].ToString();
                        bool bConfirm = oRow["U_CONFIRM"].ToString().Equals("Y");
                        string sText = oRow["U_TEXT"].ToString();
                        string sDetail = oRow["U_DETAIL"].ToString();
                        string sTypeString = oRow["U_TYPE"].ToString();

                        evbetixEntry.subWizardForm.CurrentDatevRun.ErrorJournal.Add(new DatevErrorJournal
                        {
                            U_CONFIRM = bConfirm,
                            U_DETAIL = sDetail,
                            U_JOURNALENTRY = int.Parse(sJournal),
                            DataSourceRow = int.Parse(sLine),
                            U_TEXT = sText,
                            U_TYPE = sTypeString.Equals("W") ? DatevErrorType.Warning : DatevErrorType.Error,
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Appends attachment rows to Attachments in LineId order, skipping rows with an empty
        /// U_PATH. U_CREATED goes through the shared date helper and stays null when empty, and an
        /// empty U_SIZE becomes 0.
        /// </summary>
        internal void ReadAttachments(int? iDocEntry)
        {
            DataTable oData = evbetixRef.evbetixDI.EVBETIXExecuteCommandDataTable(string.Format(
@"Select [LineId], [U_PATH], cast([U_COMMENT] as nvarchar(max)) as [U_COMMENT],
            [U_CREATED], [U_CREATEDBY], [U_FILENAME], [U_SIZE], [U_TITLE], [U_TYPE]
          from dbo.[{0}] WHERE [DocEntry] = {1} order by [LineId]", TableNameAttachments, iDocEntry != null ? iDocEntry.Value.ToString() : "-1"));
            if (oData.Rows.Count > 0)
            {
                foreach (DataRow oRow in oData.Rows)
                {
                    if (!string.IsNullOrEmpty(oRow["U_PATH"].ToString()))
                    {
                        string sLine = oRow["LineId"].ToString();
                        string sComment = oRow["U_COMMENT"].ToString();
                        string sCreated = oRow["U_CREATED"].ToString();
                        DateTime? dCreated = null;
                        if(!string.IsNullOrEmpty(sCreated))
                        {
                            dCreated = evbetixRef.evbetixHelp.GetDateFromEVBETIXDataSource(sCreated);
                        }
                        string sCreatedBy = oRow["U_CREATEDBY"].ToString();
                        string sFilename = oRow["U_FILENAME"].ToString();
                        string sSize = oRow["U_SIZE"].ToString();
                        string sTitle = oRow["U_TITLE"].ToString();
                        string sType = oRow["U_TYPE"].ToString();
                        // HeaderFile is the fallback. It is kept for an empty type, for the text
                        // "HeaderFile" and for any name not matched in the switch below.
                        DatevAttachmentType eType = DatevAttachmentType.HeaderFile;

                        if(!string.IsNullOrEmpty(sType))
                        {
                            // Matching is exact and case-sensitive, so "customersfile" stays
                            // HeaderFile.
                            switch(sType)
                            {
                                case "JournalEntriesFile":
                                    eType = DatevAttachmentType.JournalEntriesFile;
                                    break;
                                case "CustomersFile":
                                    eType = DatevAttachmentType.CustomersFile;
                                    break;
                                case "GLAccountsFile":
                                    eType = DatevAttachmentType.GLAccountsFile;
                                    break;
                            }
                        }

                        DatevAttachments oAttach = new DatevAttachments
                        {
                            U_COMMENT = sComment,
                            U_CREATED = dCreated,
                            U_CREATEDBY = sCreatedBy,
                            U_FILENAME = sFilename,
                            U_PATH = oRow["U_PATH"].ToString(),
                            U_SIZE = !string.IsNullOrEmpty(sSize) ? int.Parse(sSize) : 0,
                            U_TITLE = sTitle,
                            DataSourceRow = int.Parse(sLine),
                            U_TYPE = eType,
                        };

                        // The entry is added only after all its fields are converted; a failing
                        // int.Parse on LineId or U_SIZE stops this task before the add.
                        evbetixEntry.subWizardForm.CurrentDatevRun.Attachments.Add(oAttach);
                    }
                }
            }
        }

        /// <summary>
        /// Copies one field of the header data source, at its current Offset, into the matching
        /// property of CurrentDatevRun. The value is trimmed first, so padded text still matches
        /// "Y" and the status digits. A field name not in the switch is read but changes nothing.
        /// CurrentDatevRun must already exist when this is called.
        /// </summary>
        internal void ReadDataSourceValue(Form oForm, string sDataSourceField)
        {
            // The data source is looked up by the header table name, so the form must bind a
            // DBDataSource of that name.
            DBDataSource oSource = oForm.DataSources.DBDataSources.Item(TableName);
            string sValue = oSource.GetValue(sDataSourceField, oSource.Offset).Trim();

            switch (sDataSourceField)
            {
                case "DocEntry":
                    // An empty DocEntry, as on a record not yet added, becomes null, which the
                    // child readers turn into -1.
                    if (!string.IsNullOrEmpty(sValue))
                    {
                        evbetixEntry.subWizardForm.CurrentDatevRun.DocEntry = int.Parse(sValue);
                    }
                    else
                    {
                        evbetixEntry.subWizardForm.CurrentDatevRun.DocEntry = null;
                    }
                    break;
                case "DocNum":
                    evbetixEntry.subWizardForm.CurrentDatevRun.RunId = sValue;
                    break;
                case "Series":
                    evbetixEntry.subWizardForm.CurrentDatevRun.Series = sValue;
                    break;
                case "CreateDate":
                    if (!string.IsNullOrEmpty(sValue))
                    {
                        // Dates are converted by the shared helper from the data source's text
                        // form. An empty value becomes null, unlike the MinValue used by
                        // GetAllDatevRuns.
                        evbetixEntry.subWizardForm.CurrentDatevRun.Created = evbetixRef.evbetixHelp.GetDateFromEVBETIXDataSource(sValue);
                    }
                    else
                    {
                        evbetixEntry.subWizardForm.CurrentDatevRun.Created = null;
                    }
                    break;
                case "UpdateDate":
                    if (!string.IsNullOrEmpty(sValue))
                    {
                        evbetixEntry.subWizardForm.CurrentDatevRun.Changed = evbetixRef.evbetixHelp.GetDateFromEVBETIXDataSource(sValue);
                    }
                    else
                    {
                        evbetixEntry.subWizardForm.CurrentDatevRun.Changed = null;
                    }
                    break;
                case "Creator":
                    evbetixEntry.subWizardForm.CurrentDatevRun.CreateUser = sValue;
                    break;
                case "U_UPDATER":
                    evbetixEntry.subWizardForm.CurrentDatevRun.ChangeUser = sValue;
                    break;
                case "U_STATUS":
                    // The digits map one to one onto statuses, from 1 for Activ to 5 for Finished,
                    // the inverse of the mapping in WriteDataSourceValue. Any other text leaves
                    // Status untouched.
                    switch (sValue)
                    {
                        case "1":
                            evbetixEntry.subWizardForm.CurrentDatevRun.Status = DatevRunStatus.Activ;
                            break;
                        case "2":
                            evbetixEntry.subWizardForm.CurrentDatevRun.Status = DatevRunStatus.InPreparation;
                            break;
                        case "3":
                            evbetixEntry.subWizardForm.CurrentDatevRun.Status = DatevRunStatus.Obsolete;
                            break;
                        case "4":
                            evbetixEntry.subWizardForm.CurrentDatevRun.Status = DatevRunStatus.InRevision;
                            break;
                        case "5":
                            evbetixEntry.subWizardForm.CurrentDatevRun.Status = DatevRunStatus.Finished;
                            break;
                    }
                    break;
                case "U_DESC":
                    evbetixEntry.subWizardForm.CurrentDatevRun.Description = sValue;
                    break;
                case "U_GLACCOUNTS":
                    // Flags are true only for "Y" after trimming; "N" and empty both give false.
                    evbetixEntry.subWizardForm.CurrentDatevRun.GLAccounts = sValue.Equals("Y");
                    break;
                case "U_SUPPLIERS":
                    evbetixEntry.subWizardForm.CurrentDatevRun.Suppliers = sValue.Equals("Y");
                    break;
                case "U_CUSTOMERS":
                    evbetixEntry.subWizardForm.CurrentDatevRun.Customers = sValue.Equals("Y");
                    break;
                case "U_JOURNALS":
                    evbetixEntry.subWizardForm.CurrentDatevRun.JournalEntries = sValue.Equals("Y");
                    break;
                case "U_ALLTYPES":
                    evbetixEntry.subWizardForm.CurrentDatevRun.AllJournalEntries = sValue.Equals("Y");
                    break;
                case "U_MANUAL":
                    evbetixEntry.subWizardForm.CurrentDatevRun.JournalManual = sValue.Equals("Y");
                    break;
                case "U_PURCHASE":
                    evbetixEntry.subWizardForm.CurrentDatevRun.JournalPurchase = sValue.Equals("Y");
                    break;        
                case "U_SALES":
                    evbetixEntry.subWizardForm.CurrentDatevRun.JournalSales = sValue.Equals("Y");
                    break;

                case "U_DATETYPE":
                    evbetixEntry.subWizardForm.CurrentDatevRun.ByDocumentDate = sValue.Equals("Y");
                    break;

                case "U_START":
                    if (!string.IsNullOrEmpty(sValue))
                    {
                        evbetixEntry.subWizardForm.CurrentDatevRun.Start = evbetixRef.evbetixHelp.GetDateFromEVBETIXDataSource(sValue);
                    }
                    else
                    {
                        evbetixEntry.subWizardForm.CurrentDatevRun.Start = null;
                    }
                    break;
                case "U_END":
                    if (!string.IsNullOrEmpty(sValue))
                    {
                        evbetixEntry.subWizardForm.CurrentDatevRun.End = evbetixRef.evbetixHelp.GetDateFromEVBETIXDataSource(sValue);
                    }
                    else
                    {
                        evbetixEntry.subWizardForm.CurrentDatevRun.End = null;
                    }
                    break;
                case "U_STARTFISCAL":
                    if (!string.IsNullOrEmpty(sValue))
                    {
                        evbetixEntry.subWizardForm.CurrentDatevRun.FiscalStart = evbetixRef.evbetixHelp.GetDateFromEVBETIXDataSource(sValue);
                    }
                    else
                    {
                        evbetixEntry.subWizardForm.CurrentDatevRun.FiscalStart = null;
                    }
                    break;
            }
        }

        /// <summary>
        /// Copies one property of CurrentDatevRun into the header data source at its current
        /// Offset, the reverse of ReadDataSourceValue. DocEntry, the create and update dates and
        /// the creator and updater fields are not handled here, so the data source keeps its values
        /// for them.
        /// </summary>
        internal void WriteDataSourceValue(Form oForm, string sDataSourceField)
        {
            // A form in OK mode is switched to update mode before the value changes, so the form
            // treats the record as modified. Find and add modes are left as they are.
            if (oForm.Mode == BoFormMode.fm_OK_MODE)
                oForm.Mode = BoFormMode.fm_UPDATE_MODE;

            DBDataSource oSource = oForm.DataSources.DBDataSources.Item(TableName);

            switch (sDataSourceField)
            {
                case "DocNum":
                    oSource.SetValue("DocNum", oSource.Offset, evbetixEntry.subWizardForm.CurrentDatevRun.RunId);
                    break;
                case "Series":
                    oSource.SetValue("Series", oSource.Offset, evbetixEntry.subWizardForm.CurrentDatevRun.Series);
                    break;
                case "U_STATUS":
                    // A status outside the five mapped values writes nothing and leaves the
                    // previous data source value in place.
                    switch (evbetixEntry.subWizardForm.CurrentDatevRun.Status)
                    {
                        case DatevRunStatus.Activ:
                            oSource.SetValue("U_STATUS", oSource.Offset, "1");
                            break;
                        case DatevRunStatus.InPreparation:
                            oSource.SetValue("U_STATUS", oSource.Offset, "2");
                            break;
                        case DatevRunStatus.Obsolete:
                            oSource.SetValue("U_STATUS", oSource.Offset, "3");
                            break;
                        case DatevRunStatus.InRevision:
                            oSource.SetValue("U_STATUS", oSource.Offset, "4");
                            break;
                        case DatevRunStatus.Finished:
                            oSource.SetValue("U_STATUS", oSource.Offset, "5");
                            break;
                    }
                    break;
                case "U_DESC":
                    oSource.SetValue("U_DESC", oSource.Offset, evbetixEntry.subWizardForm.CurrentDatevRun.Description);
                    break;
                case "U_GLACCOUNTS":
                    // Booleans are stored as "Y" or "N", which ReadDataSourceValue turns back into
                    // true and false.
                    oSource.SetValue("U_GLACCOUNTS", oSource.Offset, evbetixEntry.subWizardForm.CurrentDatevRun.GLAccounts ? "Y" : "N");
                    break;
                case "U_SUPPLIERS":
                    oSource.SetValue("U_SUPPLIERS", oSource.Offset, evbetixEntry.subWizardForm.CurrentDatevRun.Suppliers ? "Y" : "N");
                    break;
                case "U_CUSTOMERS":
                    oSource.SetValue("U_CUSTOMERS", oSource.Offset, evbetixEntry.subWizardForm.CurrentDatevRun.Customers ? "Y" : "N");
                    break;
                case "U_JOURNALS":
                    oSource.SetValue("U_JOURNALS", oSource.Offset, evbetixEntry.subWizardForm.CurrentDatevRun.JournalEntries ? "Y" : "N");
                    break;
                case "U_ALLTYPES":
                    oSource.SetValue("U_ALLTYPES", oSource.Offset, evbetixEntry.subWizardForm.CurrentDatevRun.AllJournalEntries ? "Y" : "N");
                    break;
                case "U_MANUAL":
                    oSource.SetValue("U_MANUAL", oSource.Offset, evbetixEntry.subWizardForm.CurrentDatevRun.JournalManual ? "Y" : "N");
                    break;
                case "U_PURCHASE":
                    oSource.SetValue("U_PURCHASE", oSource.Offset, evbetixEntry.subWizardForm.CurrentDatevRun.JournalPurchase ? "Y" : "N");
                    break;
                case "U_SALES":
                    oSource.SetValue("U_SALES", oSource.Offset, evbetixEntry.subWizardForm.CurrentDatevRun.JournalSales ? "Y" : "N");
                    break;
                case "U_DATETYPE":
                    oSource.SetValue("U_DATETYPE", oSource.Offset, evbetixEntry.subWizardForm.CurrentDatevRun.ByDocumentDate ? "Y" : "N");
                    break;
                case "U_START":
                    // Null and DateTime.MinValue both write an empty string, so a run loaded by
                    // GetAllDatevRuns with an empty date stays empty. Any other date is formatted
                    // by GetEVBETIXDataSourceDate.
                    oSource.SetValue("U_START", oSource.Offset, (evbetixEntry.subWizardForm.CurrentDatevRun.Start != null && evbetixEntry.subWizardForm.CurrentDatevRun.Start != DateTime.MinValue) ? evbetixRef.evbetixHelp.GetEVBETIXDataSourceDate((DateTime)evbetixEntry.subWizardForm.CurrentDatevRun.Start) : "");
                    break;
                case "U_END":
                    oSource.SetValue("U_END", oSource.Offset, (evbetixEntry.subWizardForm.CurrentDatevRun.End != null && evbetixEntry.subWizardForm.CurrentDatevRun.End != DateTime.MinValue) ? evbetixRef.evbetixHelp.GetEVBETIXDataSourceDate((DateTime)evbetixEntry.subWizardForm.CurrentDatevRun.End) : "");
                    break;
                case "U_STARTFISCAL":
                    oSource.SetValue("U_STARTFISCAL", oSource.Offset, (evbetixEntry.subWizardForm.CurrentDatevRun.FiscalStart != null && evbetixEntry.subWizardForm.CurrentDatevRun.FiscalStart != DateTime.MinValue) ? evbetixRef.evbetixHelp.GetEVBETIXDataSourceDate((DateTime)evbetixEntry.subWizardForm.CurrentDatevRun.FiscalStart) : "");
                    break;
            }
        }

        /// <summary>
        /// Deletes every row with the given DocEntry from the seven child tables and leaves the
        /// header row in place. Each DELETE is a separate command in a fixed order: attachments
        /// first, then the three error tables, then the three line tables. A DocEntry with no child
        /// rows deletes nothing.
        /// </summary>
        internal void ClearChildTables(int value)
        {
            evbetixRef.evbetixDI.EVBETIXExecuteCommand(string.Format("DELETE FROM dbo.[{0}] WHERE [DocEntry] = {1}", TableNameAttachments, value));
            evbetixRef.evbetixDI.EVBETIXExecuteCommand(string.Format("DELETE FROM dbo.[{0}] WHERE [DocEntry] = {1}", TableNameErrorBp, value));
            evbetixRef.evbetixDI.EVBETIXExecuteCommand(string.Format("DELETE FROM dbo.[{0}] WHERE [DocEntry] = {1}", TableNameErrorGL, value));
            evbetixRef.evbetixDI.EVBETIXExecuteCommand(string.Format("DELETE FROM dbo.[{0}] WHERE [DocEntry] = {1}", TableNameErrorJounnal, value));
            evbetixRef.evbetixDI.EVBETIXExecuteCommand(string.Format("DELETE FROM dbo.[{0}] WHERE [DocEntry] = {1}", TableNameLinesBp, value));
            evbetixRef.evbetixDI.EVBETIXExecuteCommand(string.Format("DELETE FROM dbo.[{0}] WHERE [DocEntry] = {1}", TableNameLinesGL, value));
            evbetixRef.evbetixDI.EVBETIXExecuteCommand(string.Format("DELETE FROM dbo.[{0}] WHERE [DocEntry] = {1}", TableNameLinesJournal, value));

        }
        #endregion
    }
}
