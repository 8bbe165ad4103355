/*
 * Holds the state of one journal line: account and count, project, profit code, the DebCred
 * character, optional document line and array positions, a tax-line count with two VAT totals, and
 * replacement accounts. The class inherits BaseFunctions, so each line also carries the Rounded
 * flag and GetDecimalPlaces. Every property stores its value without checks.
 */
using System.Collections.Generic;
using System.Globalization;
using SAPbobsCOM;

namespace SAP_Datev_AdddOn
{
    public class JLineBase : BaseFunctions
    {
        private string account;
        public string Account
        {
            get { return account; }
            set { account = value; }
        }

        private int acctcount;
        public int AcctCount
        {
            get { return acctcount; }
            set { acctcount = value; }
        }
        private bool datevautoa;

        public bool DatevAutoA
        {
            get { return datevautoa; }
            set { datevautoa = value; }
        }

        private string project;

        public string Project
        {
            get { return project; }
            set { project = value; }
        }

        private string profitcode;

        public string ProfitCode
        {
            get { return profitcode; }
            set { profitcode = value; }
        }

        private char debCred;

        public char DebCred
        {
            get { return debCred; }
            set { debCred = value; }
        }

        /// <summary>
        /// Nullable, so DocLine and DocArr stay null until assigned, while the int fields here
        /// start at 0.
        /// </summary>
        private int? docline;

        public int? DocLine
        {
            get { return docline; }
            set { docline = value; }
        }


        private int? docarr;

        public int? DocArr
        {
            get { return docarr; }
            set { docarr = value; }
        }

        /// <summary>
        /// Read once when the instance is created, so later changes to the thread culture don't
        /// affect it. GetDecimalPlaces uses en-US instead.
        /// </summary>
        internal System.Globalization.CultureInfo ThisCulture = System.Globalization.CultureInfo.CurrentCulture;



        private int taxLines;
        public int TaxLinesCount 
        {
            get { return taxLines; }
            set { taxLines = value; }
        }

        /// <summary>
        /// Both VAT totals start at 0 and change only through their setters.
        /// </summary>
        private decimal taxLinesVat_DebCred;
        public decimal TaxLinesVat_DebCred 
        {
            get { return taxLinesVat_DebCred; }
            set { taxLinesVat_DebCred = value; }
        }

        private decimal taxLinesVat_NotDebCred;
        public decimal TaxLinesVat_NotDebCred
        {
            get { return taxLinesVat_NotDebCred; }
            set { taxLinesVat_NotDebCred = value; }
        }





        private string newAccount;
        public string NewAccount
        {
            get { return newAccount; }
            set { newAccount = value; }
        }

        private string newContraAccount;
        public string NewContraAccount
        {
            get { return newContraAccount; }
            set { newContraAccount = value; }
        }

        private bool gotTo9999;
        public bool GoTo9999
        {
            get { return gotTo9999; }
            set { gotTo9999 = value; }
        }










        /// <summary>
        /// Each instance gets its own empty list, so callers can add tax entries without a null
        /// check.
        /// </summary>
        public List<JournalLineTax> TAX1 = new List<JournalLineTax>();

        /// <summary>
        /// A public field, false until a caller sets it.
        /// </summary>
        public bool SetNewAccount = false;


    }
}
