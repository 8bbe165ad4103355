/*
 * Turns one row of a SAPbobsCOM Fields set into a JournalLine that holds a ledger line's keys,
 * amounts, tax grouping, memo and reference values. The Fields constructor reads each column by
 * name, pads the account number, maps Y/N flags to bool and turns the sentinel values of
 * SourceLine, DocArr and DocLine into null. The Debit and Credit setters round anything with more
 * than two decimal places and raise Rounded. Amount picks Debit or Credit by DebCred, and
 * GrossAmount adds the VAT of the TAX1 entries after aligning their sign with this line's side.
 */
namespace SAP_Datev_AdddOn
{
    using SAPbobsCOM;
    using System;
    using System.Linq;

    public class JournalLine : JLineBase
    {
        #region Feldindex
        /// EbeneVonF2
        ///
        /// Int32
        /// </summary>
        private int mTransId;

        
        /// EbeneVonF2
        ///
        /// Int32
        /// </summary>
        public int TransId
        {
            get
            {
                return this.mTransId;
            }
            set
            {
                this.mTransId = value;
            }
        }

        /// EbeneVonF2
        ///
        /// Int32
        /// </summary>
        private int mLine_ID;

        /// EbeneVonF2
        ///
        /// Int32
        /// </summary>
        public int Line_ID
        {
            get
            {
                return this.mLine_ID;
            }
            set
            {
                this.mLine_ID = value;
            }
        }

        /// EbeneVonF2
        ///
        /// DateTime
        /// </summary>
        private DateTime mDueDate;

        /// EbeneVonF2
        ///
        /// DateTime
        /// </summary>
        public DateTime DueDate
        {
            get
            {
                return this.mDueDate;
            }
            set
            {
                this.mDueDate = value;
            }
        }

        /// EbeneVonF2
        ///
        /// Decimal
        /// </summary>
        private decimal mDebit;

        /// EbeneVonF2
        /// Debit
        /// Decimal
        /// </summary>
        public decimal Debit
        {
            get
            {
                return this.mDebit;
            }
            set
            {
                // When GetDecimalPlaces reports more than two places, Math.Round with its default
                // midpoint-to-even rule is used, so 10.125 becomes 10.12 and 10.135 becomes 10.14.
                // Rounded is only ever set to true here and never cleared, so one rounded amount
                // marks the whole line.
                if (this.GetDecimalPlaces(value) > 2)
                {
                    this.Rounded = true;
                    this.mDebit = Math.Round(value, 2);
                }
                else
                {
                    this.mDebit = value;
                }
            }
        }

        /// EbeneVonF2
        ///
        /// Decimal
        /// </summary>
        private decimal mCredit;

        
        /// EbeneVonF2
        /// Credit
        /// Decimal
        ///
        /// </summary>
        public decimal Credit
        {
            get
            {
                return this.mCredit;
            }
            set
            {
                // Same rule as Debit: a value such as 5.005 is stored as 5.00 (midpoint to even),
                // and Rounded turns true.
                if (this.GetDecimalPlaces(value) > 2)
                {
                    this.Rounded = true;
                    this.mCredit = Math.Round(value, 2);
                }
                else
                {
                    this.mCredit = value;
                }
            }
        }

        /// EbeneVonF2
        ///
        /// Boolean
        /// </summary>
        private bool mVatLine;

        /// EbeneVonF2
        ///
        /// Boolean
        /// </summary>
        public bool VatLine
        {
            get
            {
                return this.mVatLine;
            }
            set
            {
                this.mVatLine = value;
            }
        }

        /// EbeneVonF2
        ///
        /// String
        /// </summary>
        private string mVatGroup;

        /// EbeneVonF2
        ///
        /// String
        /// </summary>
        public string VatGroup
        {
            get
            {
                return this.mVatGroup;
            }
            set
            {
                this.mVatGroup = value;
            }
        }

        /// EbeneVonF2
        ///
        /// String
        /// </summary>
        private string mContraAct;

        /// EbeneVonF2
        ///
        /// String
        /// </summary>
        public string ContraAct
        {
            get
            {
                return this.mContraAct;
            }
            set
            {
                this.mContraAct = value;
            }
        }

        /// <summary>
        /// Null means the row had no usable source line, either because the column was database
        /// null or because its text began with -99.
        /// </summary>
        private int? mSourceLine = null;
        public int? SourceLine
        {
            get { return this.mSourceLine; }
            set { this.mSourceLine = value; }
        }

        /// EbeneVonF2
        ///
        /// decimal
        /// </summary>
        private decimal mBaseSum;

        /// EbeneVonF2
        ///
        /// Decimal
        /// </summary>
        public decimal BaseSum
        {
            get
            {
                return this.mBaseSum;
            }
            set
            {
                this.mBaseSum = value;
            }
        }

        /// EbeneVonF2
        ///

        /// Int32
        /// </summary>
        private int mInterimType = 0;

        /// EbeneVonF2
        ///
        /// Int32
        /// </summary>
        public int InterimType
        {
            get
            {
                return this.mInterimType;
            }
            set
            {
                this.mInterimType = value;
            }
        }

        /// EbeneVonF2
        ///
        /// String
        /// </summary>
        private string mLineMemo;

        /// EbeneVonF2
        ///
        /// String
        /// </summary>
        public string LineMemo
        {
            get
            {
                return this.mLineMemo;
            }
            set
            {
                this.mLineMemo = value;
            }
        }

        /// EbeneVonF2
        ///
        /// String
        /// </summary>
        private string mRef1;

        /// EbeneVonF2
        ///
        /// String
        /// </summary>
        public string Ref1
        {
            get
            {
                return this.mRef1;
            }
            set
            {
                this.mRef1 = value;
            }
        }

        /// EbeneVonF2
        ///
        /// DateTime
        /// </summary>
        private DateTime mTaxDate;

        /// EbeneVonF2
        ///
        /// DateTime
        /// </summary>
        public DateTime TaxDate
        {
            get
            {
                return this.mTaxDate;
            }
            set
            {
                this.mTaxDate = value;
            }
        }

        /// EbeneVonF1
        ///
        /// String
        /// </summary>
        private string mDfltVat;

        /// EbeneVonF1
        ///
        /// String
        /// </summary>
        public string DfltVat
        {
            get
            {
                return this.mDfltVat;
            }
            set
            {
                this.mDfltVat = value;
            }
        }

        /// EbeneVonF1
        ///
        /// String
        /// </summary>
        private string mVatGroupDatevAccount;

        /// EbeneVonF1
        ///
        /// String
        /// </summary>
        public string VatGroupDatevAccount
        {
            get
            {
                return this.mVatGroupDatevAccount;
            }
            set
            {
                this.mVatGroupDatevAccount = value;
            }
        }

        /// EbeneVonF1
        ///
        /// String
        /// </summary>
        private string mLicTradNum;

        /// EbeneVonF1
        ///
        /// String
        /// </summary>
        public string LicTradNum
        {
            get
            {
                return this.mLicTradNum;
            }
            set
            {
                this.mLicTradNum = value;
            }
        }

        /// EbeneVonF1
        ///
        /// Int32
        /// </summary>
        private int mLineType;

        /// EbeneVonF1
        ///
        /// Int32
        /// </summary>
        public int LineType
        {
            get
            {
                return this.mLineType;
            }
            set
            {
                this.mLineType = value;
            }
        }

        #endregion

        
        #region Berechnete Felder
        /// EbeneVonF2
        /// GrossAmount
        /// Decimal
        ///
        /// </summary>
        public decimal GrossAmount
        {
            get
            {
                decimal GrossAmount = new decimal(0);

                foreach (JournalLineTax Tax in TAX1)
                {
                    // A tax entry is re-signed when it is booked on the other side from this line,
                    // or when its VatSum and JDT1_Amount cancel out. VatSum and BaseSum are
                    // negated, and CrditDebit is set to DebCred. Reading this property therefore
                    // changes the TAX1 objects themselves, and a later read sees the changed
                    // values.
                    if (Tax.CrditDebit != DebCred || Tax.VatSum + Tax.JDT1_Amount == 0)
                    {
                        Tax.VatSum = Tax.VatSum * new decimal(-1);
                        Tax.BaseSum = Tax.BaseSum * new decimal(-1);
                        Tax.CrditDebit = DebCred;
                    }
                }

                // Example: DebCred 'D', Debit 100, one tax entry with CrditDebit 'C' and VatSum
                // -19. The entry is flipped to 19, so the result is 119. With an empty TAX1, the
                // result is just Amount.
                GrossAmount = TAX1.Sum(x => x.VatSum) + Amount;



                return GrossAmount;
            }
        }

        /// EbeneVonF2
        /// Amount
        /// Decimal
        ///
        /// </summary>
        public decimal Amount
        {
            get
            {
                // Any DebCred other than 'C', including 'D' or an unset char, yields Debit.
                return (DebCred == 'C' ? Credit : Debit);
            }
        }

        #endregion

        #region Konstruktoren
        /// <summary>
        /// Assigns nothing itself. TAX1 and Rounded keep whatever JLineBase or the caller gives
        /// them, unlike the Fields constructor, which sets both.
        /// </summary>
        public JournalLine()
        { }
        public JournalLine(SAPbobsCOM.Fields Data, int Sachkontennummernlaenge)
        {
            // Cleared before Debit and Credit are assigned, because their setters can only switch
            // it to true. Resetting it after those assignments would lose the rounding flag.
            Rounded = false;
            // Starts with an empty tax list. GrossAmount iterates it, so tax entries have to be
            // added by the caller after construction.
            TAX1 = new System.Collections.Generic.List<JournalLineTax>();
            
            TransId = Convert.ToInt32(Data.Item("TransId").Value);
            Line_ID = Convert.ToInt32(Data.Item("Line_ID").Value);
            // Left-pads with zeros to the given account length; for example, 1200 with length 8
            // becomes 00001200. A value already at least that long is left as is.
            Account = Convert.ToString(Data.Item("Account").Value).PadLeft(Sachkontennummernlaenge, '0');
            AcctCount = Convert.ToInt32(Data.Item("AcctCount").Value);
            // DueDate and TaxDate use Convert.ToDateTime without a culture, so string values are
            // parsed with the current thread culture.
            DueDate = Convert.ToDateTime(Data.Item("DueDate").Value);
            // Parsed with ThisCulture, so string values use that culture's decimal separator.
            // Assigning through the Debit and Credit setters applies the two-place rounding.
            Debit = Convert.ToDecimal(Data.Item("Debit").Value, ThisCulture);
            Credit = Convert.ToDecimal(Data.Item("Credit").Value, ThisCulture);
            VatLine = ConvertToBool(Data.Item("VatLine").Value);
            VatGroup = Convert.ToString(Data.Item("VatGroup").Value);
            // Convert.ToChar throws unless a string value is exactly one character long. This char
            // later decides Amount and the sign alignment in GrossAmount.
            DebCred = Convert.ToChar(Data.Item("DebCred").Value);
            ContraAct = Convert.ToString(Data.Item("ContraAct").Value);
            BaseSum = Convert.ToDecimal(Data.Item("BaseSum").Value, ThisCulture);
            // The source column is named InterimTyp, not InterimType.
            InterimType = Convert.ToInt32(Data.Item("InterimTyp").Value);
            LineMemo = Convert.ToString(Data.Item("LineMemo").Value);
            Ref1 = Convert.ToString(Data.Item("Ref1").Value);
            TaxDate = Convert.ToDateTime(Data.Item("TaxDate").Value);
            DatevAutoA = ConvertToBool(Data.Item("DatevAutoA").Value);
            DfltVat = Convert.ToString(Data.Item("DfltVat").Value);
            VatGroupDatevAccount = Convert.ToString(Data.Item("VatGroupDatevAccount").Value);
            LicTradNum= Convert.ToString(Data.Item("LicTradNum").Value);
            Project = Convert.ToString(Data.Item("Project").Value);
            ProfitCode= Convert.ToString(Data.Item("ProfitCode").Value);
            LineType = Convert.ToInt32(Data.Item("LineType").Value);
            TaxLinesCount = Convert.ToInt32(Data.Item("TaxLinesCount").Value);
            TaxLinesVat_DebCred = Convert.ToDecimal(Data.Item("TaxLinesVat_DebCred").Value, ThisCulture);
            TaxLinesVat_NotDebCred = Convert.ToDecimal(Data.Item("TaxLinesVat_NotDebCred").Value, ThisCulture);

            GoTo9999 = false;
          
            
            // StartsWith catches -99, -999, -9999 and any other value whose text begins with -99.
            // The (int?) cast unboxes, so the column has to hold a boxed Int32, or the cast throws
            // InvalidCastException.
            if (Data.Item("SourceLine").IsNull() != SAPbobsCOM.BoYesNoEnum.tYES && !(Data.Item("SourceLine").Value + "").StartsWith("-99"))
                SourceLine = (int?)Data.Item("SourceLine").Value;
            else
                SourceLine = null;

            // DocArr treats both -9999 and 0 as no document, so a stored value of 0 also becomes
            // null.
            if (Data.Item("DocArr").IsNull() != SAPbobsCOM.BoYesNoEnum.tYES && (Data.Item("DocArr").Value + "") != "-9999" && (Data.Item("DocArr").Value + "") != "0")            
                DocArr = (int?)Data.Item("DocArr").Value;
            else
                DocArr = null;

            // For DocLine, the no-value markers are -9999 and -1, so a line index of 0 is kept.
            if (Data.Item("DocLine").IsNull() != SAPbobsCOM.BoYesNoEnum.tYES && (Data.Item("DocLine").Value + "") != "-9999" && (Data.Item("DocLine").Value + "") != "-1")                
                DocLine = (int?)Data.Item("DocLine").Value;
            else
                DocLine = null;

        }

        #endregion

        #region Methoden

        private bool ConvertToBool(object Value)
        {
            bool Result = false;

            // Only Y, in either case, counts as true; N, an empty string or any other text gives
            // false. A null Value throws on ToString, so callers pass a field value that is set.
            if (Value.ToString().ToUpper() == "Y")
            {
                Result = true;
            }

            return Result;
        }

        #endregion
    }
}
