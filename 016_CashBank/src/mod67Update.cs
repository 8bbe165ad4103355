// The user fields that versions 6.7 and 6.8 of the cash-and-bank add-on added to the bank statement lines (OBNK).
using System;

namespace CashBank
{
    internal static class mod67Update
    {
        /// <summary>Version 6.7: the line's VAT group. 0 when present, 1 when added, -1 when it can't be added.</summary>
        internal static int Add67UDF()
        {
            return AddField(modCashAndBank.oCmp, "BP_VatGrp", "VAT group", SAPbobsCOM.BoFieldTypes.db_Alpha, 8, SAPbobsCOM.BoFldSubTypes.st_None);
        }

        /// <summary>Version 6.8: the line's VAT amount. 0 when present, 1 when added, -1 when it can't be added.</summary>
        internal static int Add68UDF()
        {
            return AddField(modCashAndBank.oCmp, "BP_VatSum", "VAT amount", SAPbobsCOM.BoFieldTypes.db_Float, 0, SAPbobsCOM.BoFldSubTypes.st_Sum);
        }

        /// <summary>An amount field that lacks the sum sub type gets it.</summary>
        internal static void UpdateUDFSubTypes()
        {
            SAPbobsCOM.Recordset oRS = (SAPbobsCOM.Recordset)modCashAndBank.oCmp.GetBusinessObject(SAPbobsCOM.BoObjectTypes.BoRecordset);
            oRS.DoQuery("SELECT " + modTools.Q("FieldID") + " FROM CUFD WHERE " + modTools.Q("TableID") + " = @p0 AND " + modTools.Q("AliasID") + " = @p1 AND " + modTools.Q("EditType") + " <> @p2", "OBNK", "BP_VatSum", "S");
            if (oRS.RecordCount == 0)
                return;
            SAPbobsCOM.UserFieldsMD oField = (SAPbobsCOM.UserFieldsMD)modCashAndBank.oCmp.GetBusinessObject(SAPbobsCOM.BoObjectTypes.oUserFields);
            if (oField.GetByKey("OBNK", Convert.ToInt32(oRS.Fields.Item(0).Value)))
            {
                oField.SubType = SAPbobsCOM.BoFldSubTypes.st_Sum;
                if (oField.Update() != 0)
                    Failed("BP_VatSum", modCashAndBank.oCmp);
            }
        }

        /// <summary>Adds the user field to OBNK unless it is there: 0 present, 1 added, -1 failed (shown in the status bar).</summary>
        internal static int AddField(SAPbobsCOM.Company oCompany, string sName, string sDescription, SAPbobsCOM.BoFieldTypes nType, int nSize, SAPbobsCOM.BoFldSubTypes nSubType)
        {
            SAPbobsCOM.Recordset oRS = (SAPbobsCOM.Recordset)oCompany.GetBusinessObject(SAPbobsCOM.BoObjectTypes.BoRecordset);
            oRS.DoQuery("SELECT COUNT(*) FROM CUFD WHERE " + modTools.Q("TableID") + " = @p0 AND " + modTools.Q("AliasID") + " = @p1", "OBNK", sName);
            if (Convert.ToInt32(oRS.Fields.Item(0).Value) > 0)
                return 0;
            SAPbobsCOM.UserFieldsMD oField = (SAPbobsCOM.UserFieldsMD)oCompany.GetBusinessObject(SAPbobsCOM.BoObjectTypes.oUserFields);
            oField.TableName = "OBNK";
            oField.Name = sName;
            oField.Description = sDescription;
            oField.Type = nType;
            oField.SubType = nSubType;
            if (nSize > 0)
                oField.EditSize = nSize;
            if (oField.Add() != 0)
            {
                Failed(sName, oCompany);
                return -1;
            }
            return 1;
        }

        private static void Failed(string sName, SAPbobsCOM.Company oCompany)
        {
            modCashAndBank.oApp.StatusBar.SetText("Cash and Bank error: user field U_" + sName + ": " + oCompany.GetLastErrorDescription(), SAPbouiCOM.BoMessageTime.bmt_Short, SAPbouiCOM.BoStatusBarMessageType.smt_Error);
        }
    }
}
