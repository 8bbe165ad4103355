/*
 * Holds one tax-bearing journal line built from an SAP Business One `SAPbobsCOM` `Fields` row. The
 * `Fields` constructor converts each column and rounds sums to two decimals. It flips the sign and
 * debit/credit side when the VAT sum exactly cancels the JDT1 amount, and turns null or sentinel
 * base and source values into -9999 or null. The `SrcArrType` and `SrcLineNum` getters then pick
 * either the base-document values or the stored source values, and the copy constructor carries
 * over all of this state.
 */
using System;
using System.Windows.Forms;
using SAPbobsCOM;
using System.Globalization;

namespace SAP_Datev_AdddOn
{
    public class JournalLineTax : BaseFunctions
    {        
        /// <summary>
        /// Culture used by the `Fields` constructor to parse `BaseSum`, `VatSum` and `JDT1_Amount`;
        /// it is captured when the object is created.
        /// </summary>
        internal CultureInfo ThisCulture = CultureInfo.CurrentCulture;
        /// <summary>
        /// When true, `SrcArrType` and `SrcLineNum` return their stored values instead of the base
        /// values.
        /// </summary>
        public bool IsIterim76 = false;
        public TaxCode TaxData;

        #region Variables
        public int TransId { get; private set; }
        private decimal mBaseSum;
        public decimal BaseSum
        {
            get { return mBaseSum; }
            set
            {
                // `GetDecimalPlaces` and `Rounded` come from `BaseFunctions`; `Math.Round` without
                // a mode rounds half to even, so 10.125 becomes 10.12, and `Rounded` is set.
                if (GetDecimalPlaces(value) > 2)
                {
                    Rounded = true;
                    mBaseSum = Math.Round(value, 2);
                }
                else
                    mBaseSum = value;
            }
        }
        private decimal mVatSum;
        public decimal VatSum
        {
            get { return mVatSum; }
            set
            {
                // Same two-decimal rule as `BaseSum`, e.g. 1.005 is stored as 1.00.
                if (GetDecimalPlaces(value) > 2)
                {
                    Rounded = true;
                    mVatSum = Math.Round(value, 2);
                }
                else
                    mVatSum = value;
            }
        }
        public string TaxCodeSAP { get; private set; }
        public bool AcqstnRvrs { get; private set; }
        public string VatGroupDatevAccount { get; private set; }
        public string CashDisAcc { get; private set; }
        public string TransAcct { get; private set; }
        public char CrditDebit { get; set; }
        public bool Cancelled  { get; set; }
        public string TaxAcct { get; private set; }
        public int JDT1_Line_ID { get; private set; }
        public string JDT1_DebCred { get; private set; }
        public decimal JDT1_Amount { get; private set; }
        public string SrcObjType { get; private set; }
        public int SrcObjAbs { get; private set; }
        public int BaseArrTyp { get; private set; }
        public int BaseLinNum { get; private set; }
        private int? _SrcArrType;
        public int? SrcArrType
        {
            get
            {
                // Example: with `SrcObjType` "24", `BaseArrTyp` 1 and `IsIterim76` false this
                // returns 1; with `BaseArrTyp` -9999 it returns `_SrcArrType`, which may be null.
                if (BaseArrTyp != -9999 && (SrcObjType == "24" || SrcObjType == "46") && IsIterim76 == false)
                    return BaseArrTyp;
                else return _SrcArrType;
            }
            set { _SrcArrType = value; }
        }
        private int _SrcLineNum;
        public int SrcLineNum
        {
            get
            {
                // Same choice as `SrcArrType`, made independently from `BaseLinNum`.
                if (BaseLinNum != -9999 && (SrcObjType == "24" || SrcObjType == "46") && IsIterim76 == false)
                    return BaseLinNum;
                else return _SrcLineNum;
            }
            set { _SrcLineNum = value; }
        }
        #endregion

        #region Copy Constructor
        public JournalLineTax(JournalLineTax ToCopy)
        {
            TransId = ToCopy.TransId;
            // Values copied from an existing instance already have at most two decimals, so these
            // setters do not round again.
            BaseSum = ToCopy.BaseSum;
            VatSum = ToCopy.VatSum;
            TaxCodeSAP = ToCopy.TaxCodeSAP;
            AcqstnRvrs = ToCopy.AcqstnRvrs;
            VatGroupDatevAccount = ToCopy.VatGroupDatevAccount;
            CashDisAcc = ToCopy.CashDisAcc;
            TransAcct = ToCopy.TransAcct;
            CrditDebit = ToCopy.CrditDebit;
            Cancelled = ToCopy.Cancelled;
            TaxAcct = ToCopy.TaxAcct;
            JDT1_Amount = ToCopy.JDT1_Amount;
            JDT1_DebCred = ToCopy.JDT1_DebCred;
            JDT1_Line_ID = ToCopy.JDT1_Line_ID;
            SrcObjType = ToCopy.SrcObjType;
            SrcObjAbs = ToCopy.SrcObjAbs;
            BaseArrTyp = ToCopy.BaseArrTyp;
            BaseLinNum = ToCopy.BaseLinNum;
            // The stored fields and IsIterim76 are copied directly, so the getters on the copy
            // apply the same rule as on ToCopy.
            IsIterim76 = ToCopy.IsIterim76;
            _SrcLineNum = ToCopy._SrcLineNum;
            _SrcArrType = ToCopy._SrcArrType;
        }
        #endregion

        #region New Constructor
        public JournalLineTax(Fields Data)
        {
            TransId = Convert.ToInt32(Data.Item("TransId").Value);
            SrcObjType = Convert.ToString(Data.Item("SrcObjType").Value);
            SrcObjAbs = Convert.ToInt32(Data.Item("SrcObjAbs").Value);
            // This fills `_SrcLineNum` through the setter; reading `SrcLineNum` later may still
            // yield `BaseLinNum`, which is only set further down.
            SrcLineNum = Convert.ToInt32(Data.Item("SrcLineNum").Value);
            BaseSum = Convert.ToDecimal(Data.Item("BaseSum").Value, ThisCulture);
            VatSum = Convert.ToDecimal(Data.Item("VatSum").Value, ThisCulture);
            CrditDebit = Convert.ToChar(Data.Item("CrditDebit").Value);
            JDT1_DebCred = Convert.ToString(Data.Item("JDT1_DebCred").Value);
            // The sign check runs only when a JDT1 debit/credit value is present.
            if(!string.IsNullOrWhiteSpace(JDT1_DebCred))
            {
                JDT1_Amount = Convert.ToDecimal(Data.Item("JDT1_Amount").Value, ThisCulture);
                // Example: `VatSum` 19 and `JDT1_Amount` -19 add up to 0, so `BaseSum` 100 becomes
                // -100, `VatSum` becomes -19 and 'C' becomes 'D'; any side other than 'C' becomes
                // 'C'.
                if (VatSum + JDT1_Amount == 0)
                {
                    BaseSum *= -1;
                    VatSum *= -1;
                    if(CrditDebit == 'C')
                        CrditDebit = 'D';
                    else
                        CrditDebit = 'C';
                }
            }
            TaxCodeSAP = Convert.ToString(Data.Item("TaxCode").Value);
            AcqstnRvrs = ConvertChkBoxToBool(Data.Item("AcqstnRvrs").Value);
            VatGroupDatevAccount = Convert.ToString(Data.Item("VatGroupDatevAccount").Value);
            CashDisAcc = Convert.ToString(Data.Item("CashDisAcc").Value);
            TransAcct = Convert.ToString(Data.Item("TransAcct").Value);
            Cancelled = ConvertChkBoxToBool(Data.Item("Cancelled").Value);
            TaxAcct = Convert.ToString(Data.Item("TaxAcct").Value);
            // Read again unconditionally, so `JDT1_Amount` is set even when `JDT1_DebCred` is
            // blank.
            JDT1_Amount = Convert.ToDecimal(Data.Item("JDT1_Amount").Value, ThisCulture);
            //Add only if not null
            if (Data.Item("SrcArrType").IsNull() == SAPbobsCOM.BoYesNoEnum.tYES || Convert.ToString(Data.Item("SrcArrType").Value) == "-9999")
                SrcArrType = null;
            else
                SrcArrType = (int?)Data.Item("SrcArrType").Value;
            // A null or "-9999" value becomes the -9999 sentinel; otherwise the value is cast
            // directly, so it must be a boxed int.
            if (Data.Item("JDT1_Line_ID").IsNull() == SAPbobsCOM.BoYesNoEnum.tYES || Convert.ToString(Data.Item("JDT1_Line_ID").Value) == "-9999")
                JDT1_Line_ID = -9999;
            else
                JDT1_Line_ID = (int)Data.Item("JDT1_Line_ID").Value;
            // Null, "-9999" and "-1" all become -9999, which makes the `SrcArrType` getter fall
            // back to the stored source value.
            if (Data.Item("BaseArrTyp").IsNull() == SAPbobsCOM.BoYesNoEnum.tYES || Convert.ToString(Data.Item("BaseArrTyp").Value) == "-9999" || Convert.ToString(Data.Item("BaseArrTyp").Value) == "-1")
                BaseArrTyp = -9999;
            else
                BaseArrTyp = (int)Data.Item("BaseArrTyp").Value;
            // Same normalization as `BaseArrTyp`; -9999 makes `SrcLineNum` return the stored
            // source line.
            if (Data.Item("BaseLinNum").IsNull() == SAPbobsCOM.BoYesNoEnum.tYES || Convert.ToString(Data.Item("BaseLinNum").Value) == "-9999" || Convert.ToString(Data.Item("BaseLinNum").Value) == "-1")
                BaseLinNum = -9999;
            else
                BaseLinNum = (int)Data.Item("BaseLinNum").Value;
        }
        #endregion

        #region Private Functions
        private bool ConvertChkBoxToBool(object Value)
        {
            bool Res = false;

            // A null value converts to an empty string and gives false; "y" also counts as true
            // because of `ToUpper`.
            if (Convert.ToString(Value).ToUpper() == "Y")
            {
                Res = true;
            }
            return Res;

        }
        #endregion
    }
}
