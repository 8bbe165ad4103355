/*
 * Holds one export run in memory as plain fields. Its header values and selection flags are what
 * InitializeConnector turns into the engine's configuration, alongside the DATEV settings and one
 * list per child table, whose rows keep their data-source line number. Error rows extend the line
 * rows with a confirmation flag and an E/W type, which the wizard reads to decide whether Finish
 * can be enabled. GroupKey lets log entries be grouped by an id of any type.
 */
using System;
using System.Collections.Generic;

namespace IXRENOR.EVBETIX.DatevExtension
{
    /// <summary>
    /// One DATEV export run (UDO SAPDATEVRUN): its header values, the DATEV settings it is exported with,
    /// and the rows of its child tables (exported lines, errors and warnings, produced files).
    /// </summary>
    internal class DatevRun
    {
        internal int? DocEntry;
        internal string RunId = "";
        internal string Series = "";
        internal string Description = "";
        /// <summary>
        /// A new run starts in preparation and as a new run; the status drives the saved-runs
        /// filter and grouping.
        /// </summary>
        internal DatevRunStatus Status = DatevRunStatus.InPreparation;
        internal DatevRunType RunType = DatevRunType.NewRun;

        internal DateTime? Start;
        internal DateTime? End;
        internal DateTime? FiscalStart;
        internal DateTime? Created;
        internal DateTime? Changed;
        internal string CreateUser = "";
        internal string ChangeUser = "";

        /// <summary>
        /// Customers or Suppliers select partners, GLAccounts selects accounts, and JournalEntries
        /// gates all journal flags. AllJournalEntries overrides the sales, purchase and manual
        /// choices, and ByDocumentDate switches the export date from posting date to document date.
        /// </summary>
        internal bool GLAccounts;
        internal bool Customers;
        internal bool Suppliers;
        internal bool JournalEntries;
        internal bool AllJournalEntries;
        internal bool JournalSales;
        internal bool JournalPurchase;
        internal bool JournalManual;
        internal bool ByDocumentDate;

        internal bool ExportDone;
        internal bool ExportForced;
        /// <summary>
        /// When set, SetFinishButton enables the next button even with unconfirmed errors or no
        /// expected counts.
        /// </summary>
        internal bool ReadOnly;
        internal int? FinishedDocEntry;

        /// <summary>Row of the run in the saved-runs table (DT_SAVED).</summary>
        internal int FrontEndTableRow = -1;

        // DATEV settings (defaults in @SAPDATEVCONF)
        internal int? ConsultantId;
        internal string ConsultantName;
        internal int? ClientId;
        /// <summary>
        /// Replaces the engine's origin value (Herkunft) only when non-empty.
        /// </summary>
        internal string DFVCode;
        internal int? GLAccountLength;
        internal string InterimAccount;
        /// <summary>
        /// Kept as text; InitializeConnector uses it only when it parses to a number from 1 to 5.
        /// </summary>
        internal string CostAccountDimension;
        internal string SetOfBooks;
        internal bool DefaultSettingsChanged;

        /// <summary>
        /// Child-table rows; WriteBackConfirm finds an error entry by matching its DataSourceRow
        /// with the grid's LineId.
        /// </summary>
        internal List<DatevAttachments> Attachments = new List<DatevAttachments>();
        internal List<DatevErrorJournal> ErrorJournal = new List<DatevErrorJournal>();
        internal List<DatevErrorAccount> ErrorAccount = new List<DatevErrorAccount>();
        internal List<DatevErrorPartner> ErrorPartner = new List<DatevErrorPartner>();
        internal List<DatevLineJournal> LineJournal = new List<DatevLineJournal>();
        internal List<DatevLineAccount> LineAccount = new List<DatevLineAccount>();
        internal List<DatevLinePartner> LinePartner = new List<DatevLinePartner>();

        // Summary views of the panes 5/6 (SetPaneView); a run holds them only when they were computed.
        internal List<KeyValuePair<string, decimal>> monthlySums;
        internal List<KeyValuePair<string, decimal>> postingJournal;
        /// <summary>
        /// A null reference or report value is shown as an empty string in its summary view.
        /// </summary>
        internal string bankStatementReference;
        internal string reportingToBundesbank;
        internal int? ZDSummaryNumberAR;
        internal int? ZDSummaryNumberAP;
    }

    internal class DatevLineJournal
    {
        internal int DataSourceRow;
        internal int U_JOURNALENTRY;
        internal string U_TEXT;
        internal string U_DETAIL;
    }

    internal class DatevLineAccount
    {
        internal int DataSourceRow;
        internal string U_INTACCOUNT;
        internal string U_TEXT;
        internal string U_DETAIL;
    }

    internal class DatevLinePartner
    {
        internal int DataSourceRow;
        internal string U_CARDCODE;
        internal string U_CARDNAME;
        internal DatevCardType U_CARDTYPE;
        internal string U_TEXT;
        internal string U_DETAIL;
    }

    /// <summary>
    /// WriteBackConfirm refuses to confirm an entry of type E, so only W entries can be confirmed.
    /// </summary>
    internal class DatevErrorJournal : DatevLineJournal
    {
        internal bool U_CONFIRM;
        internal DatevErrorType U_TYPE;
    }

    internal class DatevErrorAccount : DatevLineAccount
    {
        internal bool U_CONFIRM;
        internal DatevErrorType U_TYPE;
    }

    internal class DatevErrorPartner : DatevLinePartner
    {
        internal bool U_CONFIRM;
        internal DatevErrorType U_TYPE;
    }

    internal class DatevAttachments
    {
        internal int DataSourceRow;
        internal string U_TITLE;
        internal string U_COMMENT;
        internal DateTime? U_CREATED;
        internal string U_CREATEDBY;
        internal string U_FILENAME;
        internal string U_PATH;
        internal int U_SIZE;
        internal DatevAttachmentType U_TYPE;
    }

    /// <summary>Key for grouping log entries by their id (one count per journal entry, account or partner).</summary>
    internal class GroupKey<T>
    {
        /// <summary>
        /// Equality and hash depend only on this key, via EqualityComparer&lt;T&gt;.Default, so two
        /// GroupKeys over equal ids land in the same group.
        /// </summary>
        private readonly T m_Key;

        internal GroupKey(T key) { m_Key = key; }

        public override bool Equals(object obj)
        {
            var other = obj as GroupKey<T>;
            return other != null && EqualityComparer<T>.Default.Equals(m_Key, other.m_Key);
        }

        /// <summary>
        /// A null key hashes to 0, and two null keys compare equal, so null ids form one group.
        /// </summary>
        public override int GetHashCode() { return m_Key == null ? 0 : EqualityComparer<T>.Default.GetHashCode(m_Key); }
    }
}
