/*
 * Prepares one engine export for the current run. It resets the completion flags and expected
 * counts, then copies the run's DATEV settings and type selection into B1Values and ExportTypes.
 * Finally it creates Export on the company connection and hooks its error, counter, task-state and
 * end-of-work events. Every call starts from a cleared error state and zero expected counts.
 */
using SAP_Datev_AdddOn;

namespace IXRENOR.EVBETIX.DatevExtension
{
    partial class ExternalConnector
    {
        /// <summary>
        /// Builds the engine's export from the current run (its DATEV settings and the selected types) and
        /// subscribes the four engine events. Types that are not selected count as counted, since the engine
        /// sends no counter for them.
        /// </summary>
        private void InitializeConnector()
        {
            DatevRun oRun = this.CurrentDatevRun;
            this.bExceptionThrown = false;
            this.bCounterFinishedPartners = !(oRun.Customers || oRun.Suppliers);
            this.bCounterFinishedAccounts = !oRun.GLAccounts;
            this.bCounterFinishedJournals = !oRun.JournalEntries;
            // SetFinishButton enables Start only when one of these counts is above zero, so until
            // they are raised, Start stays disabled for a run that is not read-only.
            this.iExpectedPartners = 0;
            this.iExpectedAccounts = 0;
            this.iExpectedJournals = 0;

            var oValues = new SAP_Datev_AdddOn.Configuration.B1Values();
            // A configuration error marks the run as failed, writes to the log and shows the field
            // and message in the status bar.
            oValues.ErrorOccurred += (sField, sMessage) =>
            {
                this.bExceptionThrown = true;
                this.evbetixEntry.LogOnly(LogType.Error, sField + ": " + sMessage);
                this.evbetixRef.EVBETIX_Application.StatusBar.SetText(string.Format("{0}: {1}", sField, sMessage), SAPbouiCOM.BoMessageTime.bmt_Short, SAPbouiCOM.BoStatusBarMessageType.smt_Error);
            };
            // Missing numeric settings reach the engine as empty strings.
            oValues.Beraternummer = oRun.ConsultantId?.ToString() ?? "";
            oValues.Mandantennummer = oRun.ClientId?.ToString() ?? "";
            oValues.Sachkontennummernlaenge = oRun.GLAccountLength?.ToString() ?? "";
            oValues.DatevIterim = oRun.InterimAccount ?? "";
            // An empty DFV code leaves Herkunft as B1Values sets it.
            if (!string.IsNullOrEmpty(oRun.DFVCode)) oValues.Herkunft = oRun.DFVCode;
            oValues.WKZ = "EUR";
            oValues.Bezeichnung = oRun.Description ?? "";
            if (oRun.Start.HasValue) oValues.DatumVon = oRun.Start.Value;
            if (oRun.End.HasValue) oValues.DatumBis = oRun.End.Value;
            if (oRun.FiscalStart.HasValue) oValues.Wirtschaftsjahrbeginn = oRun.FiscalStart.Value;
            oValues.ExportDatumstyp = oRun.ByDocumentDate ? ExportDateType.Belegdatum : ExportDateType.Buchungsdatum;
            int iDimension;
            // Only 1 to 5 map to a dimension, shifted to the zero-based enum: "3" gives
            // (Dimensions)2. Any other text leaves ExportDimension unchanged.
            if (int.TryParse(oRun.CostAccountDimension, out iDimension) && iDimension >= 1 && iDimension <= 5)
                oValues.ExportDimension = (Dimensions)(iDimension - 1);
            // ExistingRunDelta maps to Delta and ExitingRunComplete to Existing; any other run
            // type exports as New. The RunId is passed in every case.
            oValues.ExportConfiguration = new SAP_Datev_AdddOn.Configuration.RunConfiguration(
                oRun.RunType == DatevRunType.ExistingRunDelta ? TypeOfExport.Delta : oRun.RunType == DatevRunType.ExitingRunComplete ? TypeOfExport.Existing : TypeOfExport.New,
                oRun.RunId);

            // Stapeldetails is null when journal entries are not selected; with AllJournalEntries,
            // one flag replaces the sales, purchase and manual choices.
            var oTypes = new SAP_Datev_AdddOn.Configuration.ExportTypes
            {
                Debitoren = oRun.Customers,
                Kreditoren = oRun.Suppliers,
                Kontobeschriftungen = oRun.GLAccounts,
                Stapeldetails = !oRun.JournalEntries ? null : oRun.AllJournalEntries
                    ? new SAP_Datev_AdddOn.Configuration.ExportTypes.Buchungsstapel(true)
                    : new SAP_Datev_AdddOn.Configuration.ExportTypes.Buchungsstapel(oRun.JournalSales, oRun.JournalPurchase, oRun.JournalManual)
            };

            // A local copy is needed because a property cannot be passed by ref.
            SAPbobsCOM.Company oCompany = this.evbetixRef.EVBETIX_Company;
            this.oExport = new Export(ref oCompany, oValues, oTypes);
            this.oExport.ErrorOccurred += this.ExportErrorOccurred;
            this.oExport.SendCounters += this.ExportCountersEvent;
            this.oExport.SendTaskState += this.ExportTaskState;
            this.oExport.SendEndOfWork += this.ExportEndOfWork;
        }
    }
}
