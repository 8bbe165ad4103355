// The cash-and-bank module: its user fields, and the events of the bank statement form.
using System;
using System.IO;

namespace CashBank
{
    internal static class modCashAndBank
    {
        internal static SAPbouiCOM.Application oApp;
        internal static SAPbobsCOM.Company oCmp;
        /// <summary>UID of the statement form (sBankStatementFormUID stays after it closes; sFormIdentifier is NOFORM then).</summary>
        internal static string sBankStatementFormUID = "";
        internal static string sFormIdentifier = "NOFORM";
        /// <summary>A new line was added and is not saved yet.</summary>
        internal static bool bAddingNewLine;
        /// <summary>The matrix row last clicked: the line that menu 1293 removes.</summary>
        internal static int iBankStatementRow;
        /// <summary>Item events go on to this module once the statement form has loaded.</summary>
        internal static bool bHandle;

        /// <summary>The user field every version needs (the line's G/L account); false when it is missing and can't be added.</summary>
        internal static bool CheckUserFields(ref SAPbobsCOM.Company oCompany)
        {
            return mod67Update.AddField(oCompany, "BP_GLAcc", "G/L account", SAPbobsCOM.BoFieldTypes.db_Alpha, 15, SAPbobsCOM.BoFldSubTypes.st_None) >= 0;
        }

        /// <summary>Language change: the open statement form takes the new language's title.</summary>
        internal static void CashAndBank_AppEvent(SAPbouiCOM.BoAppEventTypes EventType)
        {
            if (EventType == SAPbouiCOM.BoAppEventTypes.aet_LanguageChanged && sFormIdentifier != "NOFORM")
                SetTitle(oApp.Forms.Item(sFormIdentifier));
        }

        /// <summary>Opens the bank statement form (BP_CBFrm.xml), or brings the open one to the front.</summary>
        internal static void CashAndBank_MenuEvent(ref SAPbouiCOM.MenuEvent pVal, ref bool BubbleEvent)
        {
            if (sFormIdentifier != "NOFORM")
            {
                oApp.Forms.Item(sFormIdentifier).Select();
                return;
            }
            string sXml;
            using (Stream oStream = typeof(modCashAndBank).Assembly.GetManifestResourceStream("CashBank.BP_CBFrm.xml"))
            using (var oReader = new StreamReader(oStream))
                sXml = oReader.ReadToEnd();
            bAddingNewLine = false;
            iBankStatementRow = 0;
            oApp.LoadBatchActions(ref sXml);
            SAPbouiCOM.Form oForm = oApp.Forms.ActiveForm;
            sBankStatementFormUID = sFormIdentifier = oForm.UniqueID;
            SetTitle(oForm);
        }

        /// <summary>The statement form's own events: row choice, account choice (loads its lines), OK in update mode (saves them).</summary>
        internal static void CashAndBank_ItemEvent(string FormUID, ref SAPbouiCOM.ItemEvent pVal, ref bool BubbleEvent)
        {
            if (FormUID != sBankStatementFormUID)
                return;
            if (pVal.ItemUID == "BP_Matrix" && pVal.EventType == SAPbouiCOM.BoEventTypes.et_CLICK && pVal.BeforeAction && pVal.Row > 0)
                iBankStatementRow = pVal.Row;
            else if (pVal.ItemUID == "BP_EGlAcc" && pVal.EventType == SAPbouiCOM.BoEventTypes.et_VALIDATE && !pVal.BeforeAction && pVal.ItemChanged)
                modCBformOP.LoadLines(FormUID);
            else if (pVal.ItemUID == "1" && pVal.EventType == SAPbouiCOM.BoEventTypes.et_ITEM_PRESSED && pVal.BeforeAction && pVal.FormMode == SAPbouiCOM.BoFormMode.fm_UPDATE_MODE)
                BubbleEvent = modCBformOP.SaveLines(FormUID);
            else if (pVal.EventType == SAPbouiCOM.BoEventTypes.et_FORM_UNLOAD && !pVal.BeforeAction)
                bAddingNewLine = false;
        }

        private static void SetTitle(SAPbouiCOM.Form oForm)
        {
            short nID = 26;
            string sTitle = modTools.LoadMyResString(nID);
            if (sTitle.Length > 0)
                oForm.Title = sTitle;
        }
    }
}
