/*
 * Holds one SAP Business One journal entry header, read from a `SAPbobsCOM.Fields` record, and
 * prepares its lines for DATEV export. The constructor copies header values. Callers must then
 * assign `Lines` before calling the line checks or `ResortJournalEntrys`, which drop zero-amount
 * lines and reorder debit/credit blocks through their `Line_ID`s. Each problem found, including a
 * shortened `Ref1`, is appended to `Status` as a `ProcessInformation` tagged with the `TransId`,
 * so the caller can report per journal.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SAP_Datev_AdddOn
{
    /// <summary>
    /// Header values have private setters and are fixed at construction, except `Ref1`, which stays
    /// publicly settable.
    /// </summary>
    public class Journal
    {
        #region Properties/Attributes

        private decimal LocTot;
        public decimal LocTotal
        {
            get { return LocTot; }
            private set { LocTot = value; }
        }

        private int TransID;
        public int TransId
        {
            get { return TransID; }
            private set { TransID = value; }
        }

        private string TransTyp;
        public string TransType
        {
            get { return TransTyp; }
            private set { TransTyp = value; }
        }

        private decimal Cred;
        public decimal Credit
        {
            get { return Cred; }
            private set { Cred = value; }
        }

        private decimal Deb;
        public decimal Debit
        {
            get { return Deb; }
            private set { Deb = value; }
        }

        private bool AV;
        internal bool AutoVAT
        {
            get { return AV; }
            private set { AV = value; }
        }

        private string CB;
        internal string CreatedBy
        {
            get { return CB; }
            private set { CB = value; }
        }

        private bool CAN;
        internal bool Canceled
        {
            get { return CAN; }
            private set { CAN = value; }
        }

        private int CANBY;
        internal int CanceledBy
        {
            get { return CANBY; }
            private set { CANBY = value; }
        }
   
        private bool CANT;
        internal bool Cancelation
        {
            get { return CANT; }
            private set { CANT = value; }
        }

        private int CANTFOR;
        internal int CancelationFor
        {
            get { return CANTFOR; }
            private set { CANTFOR = value; }
        }

        private string ref1;
        internal string Ref1
        {
            get { return ref1; }
            set { ref1 = value; }
        }

        /// <summary>
        /// Holds `Ref1` limited to 11 characters; it stays null until `SetCuttedRef1` runs.
        /// </summary>
        private string cuttedRef1;
        internal string CuttedRef1
        {
            get { return cuttedRef1; }
            private set { cuttedRef1 = value; }
        }

        /// <summary>
        /// Set to true once at least one block of lines has been reordered by
        /// `ResortJournalEntrys`; it is never reset to false.
        /// </summary>
        private bool Resorted;
        internal bool IsResorted
        {
            get { return Resorted; }
            private set { Resorted = value; }
        }

        private List<ProcessInformation> status;
        public List<ProcessInformation> Status
        {
            get { return status; }
            private set { status = value; }
        }

        /// <summary>
        /// `DocEntries` starts empty, but `Lines` is left null by the constructor and must be
        /// filled before the line-based methods run.
        /// </summary>
        internal List<string> DocEntries;
        internal List<JournalLine> Lines;

        #endregion

        #region Constructors

        /// <summary>
        /// Reads each header column by name; flag columns go through `ConvertStringToBool`, so "Y"
        /// becomes true and any other value false.
        /// </summary>
        internal Journal(SAPbobsCOM.Fields Data)
        {
            Status = new List<ProcessInformation>();
            DocEntries = new List<string>();

            LocTotal = Convert.ToDecimal(Data.Item("LocTotal").Value);
            TransId = Convert.ToInt32(Data.Item("TransId").Value);
            TransType = Convert.ToString(Data.Item("TransType").Value);
            Credit = Convert.ToDecimal(Data.Item("Credit").Value);
            Debit = Convert.ToDecimal(Data.Item("Debit").Value);
            AutoVAT = ConvertStringToBool(Data.Item("AutoVAT").Value);
            CreatedBy = Convert.ToString(Data.Item("CreatedBy").Value);
            Canceled = ConvertStringToBool(Data.Item("Canceled").Value);
            CanceledBy = Convert.ToInt32(Data.Item("CanceledBy").Value);
            Cancelation = ConvertStringToBool(Data.Item("Cancelation").Value);
            CancelationFor = Convert.ToInt32(Data.Item("CancelationFor").Value);
            Ref1 = Convert.ToString(Data.Item("Ref1").Value);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Keeps at most the first 11 characters, for example a 13-character reference is cut to
        /// its first 11 and a warning holding both values is logged; shorter values are copied
        /// unchanged.
        /// </summary>
        internal void SetCuttedRef1(string Ref1)
        {
            if (Ref1.Length > 11)
            {
                CuttedRef1 = Ref1.Substring(0, 11);
                AddStatus(string.Format("ok - Ref1: {0}", Ref1), string.Format("Ref1 wurde auf die max. Länge des \"Belegfeld 1\" in DATEV von 11 Zeichen geküzt. ({0} --> {1})",Ref1,CuttedRef1), InformationLevel.Warning);
            }
            else
            {
                CuttedRef1 = Ref1;
            }
        }

        /// <summary>
        /// Only the exact, case-sensitive "Y" maps to true; "N", "y", an empty string or a null
        /// field all give false.
        /// </summary>
        private bool ConvertStringToBool(object Field)
        {
            bool wert = false;

            if (Convert.ToString(Field) == "Y")
            {
                wert = true;
            }

            return wert;
        }

        /// <summary>
        /// Uses the exception message as `Msg` and, if present, the inner exception's message as
        /// `InnerMsg`, which keeps the wrapped DATEV exception's text.
        /// </summary>
        internal void AddStatus(Exception ex, InformationLevel InfLevel)
        {
            ProcessInformation info = new ProcessInformation()
            {
                Id = this.TransId.ToString(),
                Msg = ex.Message,
                Level = InfLevel
            };

            if (ex.InnerException != null)
            {
                info.InnerMsg = ex.InnerException.Message;
            }

            this.Status.Add(info);
        }

        internal void AddStatus(string Message, InformationLevel InfLevel)
        {
            ProcessInformation info = new ProcessInformation()
            {
                Id = this.TransId.ToString(),
                Msg = Message,
                Level = InfLevel
            };

            this.Status.Add(info);
        }

        internal void AddStatus(string Message, string InnerMessange, InformationLevel InfLevel)
        {
            ProcessInformation info = new ProcessInformation()
            {
                Id = this.TransId.ToString(),
                Msg = Message,
                InnerMsg = InnerMessange,
                Level = InfLevel
            };

            this.Status.Add(info);
        }

        #region Test
        /// <summary>
        /// Returns true only when at least one line is flagged `DatevAutoA` and no line at all is a
        /// VAT line.
        /// </summary>
        internal bool DatevAutoWithoutVatLine()
        {
            bool test = false;

            bool ContainDatevAutoA = false;
            bool ContainVatLine = false;

            foreach (var item in Lines)
            {
                if (item.DatevAutoA)
                {
                    ContainDatevAutoA = item.DatevAutoA;
                }
                if (item.VatLine)
                {
                    ContainVatLine = item.VatLine;
                }
            }

            if (ContainDatevAutoA && !ContainVatLine)
            {
                test = true;
            }

            return test;
        }
        #endregion

        #region Resort-Methods

        /// <summary>
        /// Two passes: first zero-amount lines are removed, then debit/credit blocks are reversed
        /// so the balancing line comes first. `Line_ID` is used as the list index, so it must match
        /// each line's position on entry.
        /// </summary>
        internal void ResortJournalEntrys()
        {
            // `CloneLastIndex` is the start of the block being examined; `resortMine` gathers that
            // block's indexes and `mineOldNew` maps old to new `Line_ID`s for all finished blocks.
            int CloneLastIndex = 0;
            bool DebitEqualsCredit = false;
            decimal CreditSum = 0m;
            decimal DebitSum = 0m;
            char lastCreditDebitMine = ' ';
            Dictionary<int, int> mineOldNew = new Dictionary<int, int>();
            List<int> resortMine = new List<int>();

            int countZeroAmounts = Lines.Where(x => (x.Credit + x.Debit) == 0).Count();
            
            // If every line has no amount, the whole entry is unusable: one warning is logged and
            // all lines are dropped, so nothing is exported.
            if (countZeroAmounts == Lines.Count)
            {
                //Buchung ohne Wert-Error
                AddStatus(new DatevMainException(string.Format("0-Block - Ref1: {0}",Lines[0].Ref1), new DatevZeroAmountException(string.Format("Komplette Buchung ohne Wert, dies ist in DATEV nicht zulässig. LineMemo: {0}", Lines[0].LineMemo))), InformationLevel.Warning);
                Lines.Clear();
            }
            else
            {
                if (countZeroAmounts > 0)
                {
                    // Only zero lines that are not VAT lines and carry no tax amounts are removed;
                    // removal runs on descending `Line_ID`s so earlier indexes stay valid while
                    // removing.
                    var removeLines = Lines.Where(x => x.Credit + x.Debit == 0 && !x.VatLine && (x.TaxLinesCount == 0 || (x.TaxLinesVat_DebCred == 0 && x.TaxLinesVat_NotDebCred == 0))).Select(y => y.Line_ID).Select(z => z).OrderByDescending(x => x).ToList();
                    foreach (int x in removeLines)
                    {
                        if (!Lines[x].VatLine)
                        {
                            AddStatus(new DatevMainException(string.Format("0-Line - Ref1: {0}", Lines[x].Ref1), new DatevZeroAmountException(string.Format("Konto ohne Wert bebucht, dies ist in DATEV nicht zulässig. Konto: {0}; Gegenkonto: {1}", Lines[x].Account, Lines[x].ContraAct))), InformationLevel.Warning);
                        }
                        Lines.RemoveAt(x);
                    }
                }

                // Entries with one or two lines are never reordered.
                if (Lines.Count > 2)
                {
                    int i = 0;
                    for (; i < Lines.Count; i++)
                    {
                        // The sums run across the whole entry and are not reset per block; a
                        // finished block leaves them equal, so the next block starts balanced.
                        if (Lines[i].DebCred == 'D')
                        {
                            DebitSum += Lines[i].Debit;
                        }
                        if (Lines[i].DebCred == 'C')
                        {
                            CreditSum += Lines[i].Credit;
                        }

                        // The first line of a block fixes its side; a second line on the same side
                        // marks both for reordering, and each later line is added until the
                        // running sums balance.
                        if (i == CloneLastIndex)
                        {
                            lastCreditDebitMine = Lines[i].DebCred;
                        }
                        else if (i == CloneLastIndex + 1 && Lines[i].DebCred == lastCreditDebitMine)
                        {
                            resortMine.Add(CloneLastIndex);
                            resortMine.Add(i);
                        } 
                        else if (i > CloneLastIndex + 1 && CreditSum != DebitSum)
                        {
                            resortMine.Add(i);
                        }
                        else if (i > CloneLastIndex + 1 && CreditSum == DebitSum)
                        {
                            resortMine.Add(i);

                            // A block is closed only if its first two lines share a side;
                            // otherwise `resortMine` keeps growing and the block continues.
                            if (Lines[CloneLastIndex].DebCred == Lines[CloneLastIndex + 1].DebCred)
                            {
                                DebitEqualsCredit = true;
                            }
                        }

                        // Example: D100, D50, C150 gives `resortMine` [0,1,2], paired with
                        // [2,1,0], so 0→2, 1→1, 2→0 and the order becomes C150, D50, D100.
                        if (DebitEqualsCredit)
                        {
                            List<int> mineOldNewTemp = resortMine.OrderByDescending(x => x).ToList();
                            for (int k = 0; k < resortMine.Count; k++)
                            {
                                mineOldNew.Add(resortMine[k],mineOldNewTemp[k]);
                            }
                            DebitEqualsCredit = false;
                            resortMine.Clear();
                            // The next block starts right after the line that balanced this one.
                            CloneLastIndex = i + 1;
                            IsResorted = true;
                        }
                    }
                }

                if (mineOldNew.Count > 0)
                {
                    foreach (var item in mineOldNew)
                    {
                        Lines[item.Key].Line_ID = item.Value;
                    }
                    // Lines outside any mapping keep their `Line_ID`, so sorting only permutes
                    // lines inside reordered blocks; afterwards `Line_ID` again equals the
                    // position.
                    Lines = Lines.OrderBy(x => x.Line_ID).ToList();
                }
            }
        }

        #endregion

        #endregion
    }
}
