// Operations on the bank statement form's matrix: new lines, and loading and saving the lines of OBNK.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.VisualBasic;

namespace CashBank
{
    internal static class modCBformOP
    {
        /// <summary>Matrix column, OBNK column and kind (N number, D date yyyyMMdd, T text) of a line; BP_MId holds the stored Sequence.</summary>
        internal static readonly string[,] LineColumns =
        {
            { "BP_MId", "Sequence", "N" }, { "BP_MDate", "DueDate", "D" }, { "BP_MRef", "Ref", "T" }, { "BP_MMemo", "Memo", "T" },
            { "BP_MOut", "DebAmount", "N" }, { "BP_MIn", "CredAmnt", "N" }, { "BP_MGLAcc", "U_BP_GLAcc", "T" },
            { "BP_MVat", "U_BP_VatGrp", "T" }, { "BP_MVatS", "U_BP_VatSum", "N" }
        };

        /// <summary>A row that is not stored yet (its id is empty); false for a row the matrix does not hold.</summary>
        internal static bool IsNewLine(int iRow)
        {
            SAPbouiCOM.Matrix oMatrix = Matrix(modCashAndBank.sBankStatementFormUID);
            if (iRow < 1 || iRow > oMatrix.RowCount)
                return false;
            return Cell(oMatrix, "BP_MId", iRow).Value.Trim().Length == 0;
        }

        /// <summary>Adds an empty line after row iRow, numbered iRow + 1.</summary>
        internal static void AddLineToMatrix(ref string sFormUID, ref short iRow)
        {
            SAPbouiCOM.Matrix oMatrix = Matrix(sFormUID);
            oMatrix.AddRow(1, iRow);
            Cell(oMatrix, "BP_MSeq", iRow + 1).Value = (iRow + 1).ToString();
            modCashAndBank.bAddingNewLine = true;
        }

        /// <summary>Fills the matrix with the OBNK lines of the form's account.</summary>
        internal static void LoadLines(string sFormUID)
        {
            SAPbouiCOM.Form oForm = modCashAndBank.oApp.Forms.Item(sFormUID);
            SAPbouiCOM.Matrix oMatrix = Matrix(sFormUID);
            string sAccount = ((SAPbouiCOM.EditText)oForm.Items.Item("BP_EGlAcc").Specific).Value;
            SAPbobsCOM.Recordset oRS = (SAPbobsCOM.Recordset)modCashAndBank.oCmp.GetBusinessObject(SAPbobsCOM.BoObjectTypes.BoRecordset);
            oRS.DoQuery(modTools.sLinesQuery, sAccount);
            oForm.Freeze(true);
            try
            {
                oMatrix.Clear();
                for (int iRow = 1; !oRS.EoF; iRow++, oRS.MoveNext())
                {
                    oMatrix.AddRow(1, -1);
                    Cell(oMatrix, "BP_MSeq", iRow).Value = iRow.ToString();
                    for (int i = 0; i < LineColumns.GetLength(0); i++)
                        Cell(oMatrix, LineColumns[i, 0], iRow).Value = ToText(oRS.Fields.Item(i).Value);
                }
            }
            finally
            {
                oForm.Freeze(false);
            }
            modCashAndBank.bAddingNewLine = false;
            modCashAndBank.iBankStatementRow = 0;
            oForm.Mode = SAPbouiCOM.BoFormMode.fm_OK_MODE;
        }

        /// <summary>Stores the matrix lines in OBNK: new lines get the account's next Sequence, the others are updated. False when it fails.</summary>
        internal static bool SaveLines(string sFormUID)
        {
            SAPbouiCOM.Form oForm = modCashAndBank.oApp.Forms.Item(sFormUID);
            SAPbouiCOM.Matrix oMatrix = Matrix(sFormUID);
            string sAccount = ((SAPbouiCOM.EditText)oForm.Items.Item("BP_EGlAcc").Specific).Value.Trim();
            if (sAccount.Length == 0)
            {
                modCashAndBank.oApp.StatusBar.SetText("Cash and Bank error: no account", SAPbouiCOM.BoMessageTime.bmt_Short, SAPbouiCOM.BoStatusBarMessageType.smt_Error);
                return false;
            }
            SAPbobsCOM.Recordset oRS = (SAPbobsCOM.Recordset)modCashAndBank.oCmp.GetBusinessObject(SAPbobsCOM.BoObjectTypes.BoRecordset);
            try
            {
                for (int iRow = 1; iRow <= oMatrix.RowCount; iRow++)
                {
                    // the line's values are the parameters @p0.. (in LineColumns' order), then the account and the Sequence
                    var names = new List<string>();
                    var values = new List<object>();
                    for (int i = 1; i < LineColumns.GetLength(0); i++)
                    {
                        names.Add(modTools.Q(LineColumns[i, 1]));
                        values.Add(Value(LineColumns[i, 2], Cell(oMatrix, LineColumns[i, 0], iRow).Value));
                    }
                    if (IsNewLine(iRow))
                    {
                        oRS.DoQuery("SELECT COALESCE(MAX(" + modTools.Q("Sequence") + "), 0) + 1 FROM OBNK WHERE " + modTools.Q("AcctCode") + " = @p0", sAccount);
                        int nSeq = Convert.ToInt32(oRS.Fields.Item(0).Value);
                        values.Add(sAccount);
                        values.Add(nSeq);
                        oRS.DoQuery("INSERT INTO OBNK (" + string.Join(", ", names) + ", " + modTools.Q("AcctCode") + ", " + modTools.Q("Sequence") + ") VALUES (" + string.Join(", ", values.Select((v, i) => "@p" + i)) + ")", values.ToArray());
                        Cell(oMatrix, "BP_MId", iRow).Value = nSeq.ToString();
                    }
                    else
                    {
                        values.Add(sAccount);
                        values.Add((int)Conversion.Val(Cell(oMatrix, "BP_MId", iRow).Value));
                        oRS.DoQuery("UPDATE OBNK SET " + string.Join(", ", names.Select((n, i) => n + " = @p" + i)) + " WHERE " + modTools.Q("AcctCode") + " = @p" + names.Count + " AND " + modTools.Q("Sequence") + " = @p" + (names.Count + 1), values.ToArray());
                    }
                }
            }
            catch (Exception ex)
            {
                modCashAndBank.oApp.StatusBar.SetText("Cash and Bank error: " + ex.Message, SAPbouiCOM.BoMessageTime.bmt_Short, SAPbouiCOM.BoStatusBarMessageType.smt_Error);
                return false;
            }
            modCashAndBank.bAddingNewLine = false;
            return true;
        }

        private static SAPbouiCOM.Matrix Matrix(string sFormUID)
        {
            return (SAPbouiCOM.Matrix)modCashAndBank.oApp.Forms.Item(sFormUID).Items.Item("BP_Matrix").Specific;
        }

        private static SAPbouiCOM.EditText Cell(SAPbouiCOM.Matrix oMatrix, string sColumn, int iRow)
        {
            return (SAPbouiCOM.EditText)oMatrix.Columns.Item(sColumn).Cells.Item(iRow).Specific;
        }

        /// <summary>A value as the cell shows it: dates yyyyMMdd (none for the empty date), numbers invariant.</summary>
        private static string ToText(object oValue)
        {
            if (oValue is DateTime d)
                return d.Year < 1900 ? "" : d.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
            return oValue is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : Convert.ToString(oValue);
        }

        /// <summary>A cell's text as the value of its kind: a number, the text, or null for the empty date.</summary>
        private static object Value(string sKind, string sText)
        {
            if (sKind == "N")
                return Conversion.Val(sText);
            if (sKind == "D" && sText.Trim().Length == 0)
                return null;
            return sText;
        }
    }
}
