using SAPbouiCOM;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime;
using System.Windows.Forms;
#if DATEVCONN
using IXRENOR.DateV.DateVConnectLib.EVBETIXAddonCoreStatic.BusinessObjects.DatevConnDI;
using IXRENOR.DateV.DateVConnectLib.EVBETIXAddonCoreStatic.BusinessLogic.DatevConnDI.Helpers_DatevConn;
#endif

using IXRENOR.EVBETIX.DatevExtension;
namespace IXRENOR.EVBETIX.DatevExtension
{
    partial class WizardForm
    {
        private void WriteBackConfirm(SAPbouiCOM.DataTable oTable, bool bConfirm, int row, bool bSetMessage)
        {
            string sLineId = oTable.GetValue("LineId", row).ToString();
            string sType = oTable.GetValue("U_TYPE", row).ToString();

            if (bConfirm && sType.Equals("E"))
            {
                oTable.SetValue("U_CONFIRM", row, "N");
                if (bSetMessage)
                    evbetixRef.EVBETIX_Application.StatusBar.SetText(evbetixEntry.GetTranslationMessage("Fehlermeldungen können nicht bestätigt werden."), BoMessageTime.bmt_Short, BoStatusBarMessageType.smt_Error);
                return;
            }
            
            if(!bSetMessage) oTable.SetValue("U_CONFIRM", row, bConfirm ? "Y" : "N");

            switch (oTable.UniqueID)
            {
                case "DT_ERRJE":
                    evbetixRef.evbetixDI.EVBETIXExecuteCommand(string.Format(@"UPDATE dbo.[{0}] SET [U_CONFIRM] = '{3}'
              WHERE [DocEntry] = {1} and [LineId] = {2}", "@SAPDATEVERROR", CurrentDatevRun.DocEntry.ToString(), sLineId, bConfirm ? "Y" : "N"));
                    CurrentDatevRun.ErrorJournal.FirstOrDefault(j => j.DataSourceRow.Equals(int.Parse(sLineId))).U_CONFIRM = bConfirm;
                    break;
                case "DT_ERRGL":
                    evbetixRef.evbetixDI.EVBETIXExecuteCommand(string.Format(@"UPDATE dbo.[{0}] SET [U_CONFIRM] = '{3}'
              WHERE [DocEntry] = {1} and [LineId] = {2}", "@SAPDATEVERROR2", CurrentDatevRun.DocEntry.ToString(), sLineId, bConfirm ? "Y" : "N"));
                    CurrentDatevRun.ErrorAccount.FirstOrDefault(j => j.DataSourceRow.Equals(int.Parse(sLineId))).U_CONFIRM = bConfirm;
                    break;
                case "DT_ERRCU":
                case "DT_ERRSU":
                    evbetixRef.evbetixDI.EVBETIXExecuteCommand(string.Format(@"UPDATE dbo.[{0}] SET [U_CONFIRM] = '{3}'
              WHERE [DocEntry] = {1} and [LineId] = {2}", "@SAPDATEVERROR3", CurrentDatevRun.DocEntry.ToString(), sLineId, bConfirm ? "Y" : "N"));
                    CurrentDatevRun.ErrorPartner.FirstOrDefault(j => j.DataSourceRow.Equals(int.Parse(sLineId))).U_CONFIRM = bConfirm;
                    break;
                default:
                    break;
            }
        }

        internal void SetFinishButton(SAPbouiCOM.Form oForm)
        {
            if (((SAPbouiCOM.Button)(oForm.Items.Item("next").Specific)).Caption.Equals(evbetixEntry.GetTranslationValue("&Beenden")))
            {
                var errAccCW = CurrentDatevRun.ErrorAccount.Count == 0 || !CurrentDatevRun.ErrorAccount.Any(j => !j.U_CONFIRM);
                var errJouCW = CurrentDatevRun.ErrorJournal.Count == 0 || !CurrentDatevRun.ErrorJournal.Any(j => !j.U_CONFIRM);
                var errPartCW = CurrentDatevRun.ErrorPartner.Count == 0 || !CurrentDatevRun.ErrorPartner.Any(j => !j.U_CONFIRM);

                oForm.Items.Item("next").Enabled = (errAccCW && errJouCW && errPartCW) || CurrentDatevRun.ReadOnly;
                SetFolders(oForm, true);
            }
            else if (((SAPbouiCOM.Button)(oForm.Items.Item("next").Specific)).Caption.Equals(evbetixEntry.GetTranslationValue("&Start")))
            {
                var enableStart = evbetixEntry.subExternalConnector.iExpectedPartners > 0 || evbetixEntry.subExternalConnector.iExpectedJournals > 0 || evbetixEntry.subExternalConnector.iExpectedAccounts > 0;
                oForm.Items.Item("next").Enabled = enableStart || CurrentDatevRun.ReadOnly;
            }
            else
            {
                oForm.Items.Item("next").Enabled = true;
            }
        }

        private void FillAttachmentFields(SAPbouiCOM.Form oForm)
        {
            var oGrid = (SAPbouiCOM.Grid)oForm.Items.Item("7gr").Specific;
            var oAttachmentTable = oForm.DataSources.DataTables.Item("DT_ATTACH");

            var sRows = oGrid.Rows.SelectedRows;

            string sTitle = "", sType = "", sComment = "", sFileName = "", sDate = "", sCreatedBy = "";
            if (sRows.Count > 0)
            {
                var row = sRows.Item(0, BoOrderType.ot_RowOrder);
                oForm.DataSources.UserDataSources.Item("7line").ValueEx = oAttachmentTable.GetValue("LineId", row).ToString();
                oForm.DataSources.UserDataSources.Item("7row").ValueEx = row.ToString();

                var oVal = oAttachmentTable.GetValue("U_TITLE", row);
                if (oVal != null) sTitle = oVal.ToString();
                oVal = oAttachmentTable.GetValue("U_TYPE", row);
                if (oVal != null) sType = oVal.ToString();
                oVal = oAttachmentTable.GetValue("U_COMMENT", row);
                if (oVal != null) sComment = oVal.ToString();
                oVal = oAttachmentTable.GetValue("U_CREATED", row);
                if (oVal != null) sDate = evbetixRef.evbetixHelp.GetEVBETIXDataSourceDate(DateTime.Parse(oVal.ToString()));
                oVal = oAttachmentTable.GetValue("U_CREATEDBY", row);
                if (oVal != null) sCreatedBy = oVal.ToString();
                oVal = oAttachmentTable.GetValue("U_FILENAME", row);
                if (oVal != null) sFileName = oVal.ToString();
            }
            else
            {
                oForm.DataSources.UserDataSources.Item("7line").ValueEx = "";
                oForm.DataSources.UserDataSources.Item("7row").ValueEx = "";
            }

            oForm.DataSources.UserDataSources.Item("7title").ValueEx = sTitle;
            oForm.DataSources.UserDataSources.Item("7type").ValueEx = sType;
            oForm.DataSources.UserDataSources.Item("7comm").ValueEx = sComment;
            oForm.DataSources.UserDataSources.Item("7file").ValueEx = sFileName;
            oForm.DataSources.UserDataSources.Item("7cron").ValueEx = sDate;
            oForm.DataSources.UserDataSources.Item("7crby").ValueEx = sCreatedBy;
        }

        private void WriteBackAttachmentInfo(SAPbouiCOM.Form oForm, string sItemUid)
        {
            string sValue = oForm.DataSources.UserDataSources.Item(sItemUid.Equals("7edtitle") ? "7title" : "7comm").ValueEx;
            string sLineId = oForm.DataSources.UserDataSources.Item("7line").ValueEx;
            string sRowNr = oForm.DataSources.UserDataSources.Item("7row").ValueEx;

            if (!string.IsNullOrEmpty(sRowNr) && !string.IsNullOrEmpty(sLineId))
            {
                evbetixRef.evbetixDI.EVBETIXExecuteCommand(string.Format(@"UPDATE dbo.[{0}] SET [{1}] = '{2}' WHERE [DocEntry] = {3} and [LineId] = {4}", 
                                                                "@SAPDATEVATTACH",
                                                                sItemUid.Equals("7edtitle") ? "U_TITLE" : "U_COMMENT",
                                                                (sValue ?? "").Replace("'", "''"),
                                                                CurrentDatevRun.DocEntry.Value,
                                                                sLineId 
                                                                ));
                try
                {
                    oForm.Freeze(true);

                    var oAttachmentTable = oForm.DataSources.DataTables.Item("DT_ATTACH");
                    oAttachmentTable.SetValue(sItemUid.Equals("7edtitle") ? "U_TITLE" : "U_COMMENT", int.Parse(sRowNr), sValue);
                    var oGrid = (SAPbouiCOM.Grid)oForm.Items.Item("7gr").Specific;
                    oGrid.AutoResizeColumns();

                    var sRows = oGrid.Rows.SelectedRows;
                    sRows.Add(int.Parse(sRowNr));
                }
                finally
                {
                    oForm.Freeze(false);
                }
            }
        }

        internal void EntryRemoved(SAPbouiCOM.Form oForm)
        {
            DatevRuns = evbetixEntry.subUDOConnector.GetAllDatevRuns(false);
            DatevRuns.AddRange(evbetixEntry.subUDOConnector.GetAllDatevRuns(true));

            try
            {
                oForm.Freeze(true);
                oForm.Mode = BoFormMode.fm_ADD_MODE;
                iCurrentStep = 2;
                SetStep(oForm);
            }
            finally
            {
                oForm.Freeze(false);
            }
        }
        
    }
}
