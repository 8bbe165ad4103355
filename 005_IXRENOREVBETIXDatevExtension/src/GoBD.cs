/*
 * Runs a form in the SAP Business One client that exports accounting data for a date range into a
 * chosen folder. OpenForm brings an already open form to the front, or creates one and sets its
 * defaults. ItemEvent sends button presses to GetPath, which fills the folder field, or to
 * DoExport. DoExport checks the form's inputs, then starts one of two exporters on a background
 * task, picked by the "type" data source, and closes the form without waiting. Both exporters
 * report back through GoBD_ErrorOccurred and GoBD_SendEndOfWork, which write to the status bar or
 * show a message box.
 */
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using SAP_Datev_AdddOn;
using SAPbouiCOM;

namespace IXRENOR.EVBETIX.DatevExtension
{
    internal class GoBD
    {
        internal enum DateType
        {
            DocDate,
            TaxDate
        };

        /// <summary>
        /// OpenForm uses this value both to look up an open form and to create a new one.
        /// </summary>
        internal const string FormType = "SAPDATGOBD";


        internal SAPbobsCOM.Company _COMP;
        internal SAPbouiCOM.Application _APP;

        EVBETIXEntry evbetixEntry;

        /// <summary>
        /// Read through evbetixEntry on every access, so the constructor must get a non-null entry
        /// before any other member runs.
        /// </summary>
        ISBORef evbetixRef { get { return evbetixEntry.evbetixRef; } }

        internal string FormCode = Properties.Resources.SAPDATGOBD;
        public GoBD(EVBETIXEntry oEntry, SAPbobsCOM.Company oComp, SAPbouiCOM.Application oAPP)
        {
            _COMP = oComp;
            _APP = oAPP;
            this.evbetixEntry = oEntry;
        }

        /// <summary>
        /// Returns true in every path, so no event is ever cancelled here.
        /// </summary>
        internal bool ItemEvent(string FormUID, ref SAPbouiCOM.ItemEvent pVal)
        {
            bool bReturn = true;
			
			 Form oForm;

            switch (pVal.EventType)
            {
                case SAPbouiCOM.BoEventTypes.et_ITEM_PRESSED:

                    
                    switch (pVal.ItemUID)
                    {
                        case "10":
                            // Acts only after the client has handled the press (BeforeAction
                            // false), not before it.
                            if (!pVal.BeforeAction)
                            {
                                oForm = evbetixRef.EVBETIX_Application.Forms.Item(FormUID);

                                this.GetPath(oForm);
                            }
                            break;
                        case "run":
                            if (!pVal.BeforeAction)
                            {
                                oForm = evbetixRef.EVBETIX_Application.Forms.Item(FormUID);

                                this.DoExport(oForm);
                            }
                            break;
                    }
                    break;

            }

            return bReturn;
        }

        internal void OpenForm()
        {
            SAPbouiCOM.Form oForm = null;
            try
            {


                // Forms.Item throws when no form with this ID is open; the catch treats that as
                // the signal to create the form.
                oForm = evbetixRef.EVBETIX_Application.Forms.Item(FormType);
                oForm.Select();
            }
            catch
            {
                oForm = evbetixRef.evbetixUI.CreateFormDynamic(evbetixEntry.GetTranslationFormByName(FormType), FormType);
                oForm.Freeze(true);
                // Both setup tasks must finish before the continuation clicks item "6", the item
                // DoExport also focuses when the from date is missing, and unfreezes the form. The
                // form stays frozen until then.
                Task.Factory.ContinueWhenAll(new Task[]
                {
                    Task.Factory.StartNew(() =>
                    {
                        SAPbouiCOM.ComboBox comboName = (SAPbouiCOM.ComboBox)oForm.Items.Item("4").Specific;
                        comboName.ExpandType = SAPbouiCOM.BoExpandType.et_DescriptionOnly;

                    }),
                    Task.Factory.StartNew(() =>
                    {
                        // "D" is the value that sends DoExport down the InvoiceExtensions branch.
                        oForm.DataSources.UserDataSources.Item("type").ValueEx = "D";
                    })
                }, tasks =>
                {
                    oForm.Items.Item("6").Click(BoCellClickType.ct_Regular);
                    oForm.Freeze(false);
                });

            }
        }

        private void GetPath(Form oForm)
        {

            string sPath = this.evbetixRef.evbetixHelp.GetDirectoryPath("");

            // An empty result keeps any path already in the field.
            if (!string.IsNullOrEmpty(sPath))
            {
                oForm.DataSources.UserDataSources.Item("path").ValueEx = sPath;
            }
        }

        /// <summary>
        /// Checks run in a fixed order: from date, to date, order of the dates, path set, path
        /// exists. The first failure shows an error and returns. Date failures also focus the field
        /// concerned.
        /// </summary>
        private void DoExport(Form oForm)
        {

            string sFrom = oForm.DataSources.UserDataSources.Item("from").ValueEx;
            if (string.IsNullOrEmpty(sFrom))
            {

                evbetixRef.EVBETIX_Application.StatusBar.SetText(this.evbetixEntry.GetTranslationMessage( "Bitte geben Sie das Datum von ein."), SAPbouiCOM.BoMessageTime.bmt_Short, SAPbouiCOM.BoStatusBarMessageType.smt_Error);
                oForm.Items.Item("6").Click(BoCellClickType.ct_Regular);
                return;
            }

            string sTo = oForm.DataSources.UserDataSources.Item("to").ValueEx;
            if (string.IsNullOrEmpty(sTo))
            {

                evbetixRef.EVBETIX_Application.StatusBar.SetText(this.evbetixEntry.GetTranslationMessage("Bitte geben Sie das Datum bis ein."), SAPbouiCOM.BoMessageTime.bmt_Short, SAPbouiCOM.BoStatusBarMessageType.smt_Error);
                oForm.Items.Item("7").Click(BoCellClickType.ct_Regular);
                return;
            }

            DateTime dtFrom = evbetixRef.evbetixHelp.GetDateFromEVBETIXDataSource(sFrom);
            DateTime dtTo = evbetixRef.evbetixHelp.GetDateFromEVBETIXDataSource(sTo);

            // Only a to date strictly earlier than the from date is rejected. Equal dates are
            // accepted, which exports a single day.
            if (dtTo < dtFrom)
            {
                evbetixRef.EVBETIX_Application.StatusBar.SetText(this.evbetixEntry.GetTranslationMessage("Datum bis darf nicht kleiner als Datum von sein."), SAPbouiCOM.BoMessageTime.bmt_Short, SAPbouiCOM.BoStatusBarMessageType.smt_Error);
                oForm.Items.Item("7").Click(BoCellClickType.ct_Regular);
                return;
            }

            string sPath = oForm.DataSources.UserDataSources.Item("path").ValueEx;
            if (string.IsNullOrEmpty(sPath))
            {

                evbetixRef.EVBETIX_Application.StatusBar.SetText(this.evbetixEntry.GetTranslationMessage("Bitte wählen Sie einen Exportpfad aus."), SAPbouiCOM.BoMessageTime.bmt_Short, SAPbouiCOM.BoStatusBarMessageType.smt_Error);
                return;
            }
            if (!System.IO.Directory.Exists(sPath))
            {

                evbetixRef.EVBETIX_Application.StatusBar.SetText(this.evbetixEntry.GetTranslationMessage("Exportpfad existiert nicht."), SAPbouiCOM.BoMessageTime.bmt_Short, SAPbouiCOM.BoStatusBarMessageType.smt_Error);
                return;
            }
            // Read here, before the task starts, because the form is closed right after the task
            // is started.
            string sType = oForm.DataSources.UserDataSources.Item("type").ValueEx;



            // Runs off the UI thread. Any status bar message or message box from the handlers
            // appears after the form has closed.
            Task.Factory.StartNew(() =>
            {
                if (sType.Equals("D"))
                {
                    var GoBD = new InvoiceExtensions(evbetixRef.EVBETIX_Company, _APP, evbetixEntry.DatevPath, evbetixEntry.DatevConsultantNumber,evbetixEntry.DatevClientNumber,evbetixEntry.FiscalYearBegin);
                    GoBD.ErrorOccurred += GoBD_ErrorOccurred;
                    // This export returns its result directly, so the end-of-work handler is
                    // called by hand rather than through an event.
                    var result = GoBD.InvoiceExtSingleDocumentExport(sPath, dtFrom, dtTo);

                    GoBD_SendEndOfWork(result);
                }
                else
                {
                    var oCompany = evbetixRef.EVBETIX_Company;
                    // Always passes Buchungsdatum, whatever the form holds. Results come back only
                    // through the SendEndOfWork event.
                    var GoBD = new SAP_Datev_AdddOn.Export_GoBD(ref oCompany, ExportDateType.Buchungsdatum, dtFrom, dtTo);
                    GoBD.SendEndOfWork += GoBD_SendEndOfWork;
                    GoBD.ErrorOccurred += GoBD_ErrorOccurred;
                    GoBD.DoExport(sPath);
                }
            });

            oForm.Close();
        }

        private void GoBD_ErrorOccurred(SAP_Datev_AdddOn.ErrorType arg1, string arg2)
        {
            // Both arguments are ignored, so every error produces the same generic message.
            evbetixRef.EVBETIX_Application.StatusBar.SetText(this.evbetixEntry.GetTranslationMessage("Fehler beim exportieren."), SAPbouiCOM.BoMessageTime.bmt_Short, SAPbouiCOM.BoStatusBarMessageType.smt_Error);
        }

        private void GoBD_SendEndOfWork(SAP_Datev_AdddOn.GoBD_ReturnObject arg1)
        {
            // Any file that was not created gives a warning and returns, so the list of created
            // files is shown only when every file was created.
            if (arg1.FilesNotCreated.Count > 0)
            {
                evbetixRef.EVBETIX_Application.StatusBar.SetText(this.evbetixEntry.GetTranslationMessage("Es konnten nicht alle Dateien erstellt werden."), SAPbouiCOM.BoMessageTime.bmt_Short, SAPbouiCOM.BoStatusBarMessageType.smt_Warning);
                return;
            }
            else
            {
                evbetixRef.EVBETIX_Application.StatusBar.SetText(this.evbetixEntry.GetTranslationMessage("Export erfolgreich ausgeführt."), SAPbouiCOM.BoMessageTime.bmt_Short, SAPbouiCOM.BoStatusBarMessageType.smt_Success);
            }
            var Message = "GoBD Export abgeschlossen!\nFolgende Dateien wurden erstellt:\n";
            // Each created file name is placed on its own line below the heading.
            Message += string.Join("\n", arg1.FilesCreated);
            evbetixRef.EVBETIX_Application.MessageBox(Message);
        }
    }
}
