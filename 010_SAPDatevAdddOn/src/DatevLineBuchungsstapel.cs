/*
 * Builds one row of a Buchungsstapel export from journal data by writing values into numbered
 * field positions through the inherited SetValue and reading them back from ThisLine. The
 * constructor fills the account, dates, reference and text from a journal line. SetContraValues
 * then adds the contra account and cost fields, and SetLineAmount writes the amount and its S/H
 * flag. AddAmount and AddVat build debit and credit totals that CheckAmount and CheckVat compare.
 * SetInfoFields and SetBU_SachV_FunkE add document numbers and tax fields, and OptimizerKey
 * reflects whatever has been written up to the moment it is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SAP_Datev_AdddOn
{
    class DatevLineBuchungsstapel : DatevLine
    {
        /// <summary>
        /// Haben = 'C' oder Soll 'D'
        /// </summary>
        internal char _DebCred;
		/// <summary>
		/// Holds the Line_ID of the journal line the row was created from; only the constructor
		/// sets it, so lines added later through AddAmount do not change it.
		/// </summary>
		internal int _StartLine_ID;
        /// <summary>
        /// Betrag Haben
        /// </summary>
        internal decimal _AmountCreditor = 0;
        /// <summary>
        /// Betrag Soll
        /// </summary>
        internal decimal _AmountDebitor = 0;
        /// <summary>
        /// Steuerbetrag auf Haben
        /// </summary>
        internal decimal _VatCreditor = 0;
        /// <summary>
        /// Steuerbetrag auf Soll
        /// </summary>
        internal decimal _VatDebitor = 0;

        /// <summary>
        /// When set through SetLineAmount this value is never negative, because the sign is moved
        /// into the S/H flag in field 2.
        /// </summary>
        decimal _LineAmount = 0;

        /// <summary>
        /// These three totals sum the signed amounts passed to SetLineAmount, per side and overall;
        /// AddAmount does not touch them.
        /// </summary>
        internal decimal _AmountCreditor_WhtOutModification { get; private set; }
        internal decimal _AmountDebitor_WhtOutModification { get; private set; }
        internal decimal _AmountComplete_WthOutModification { get; private set; }

        internal DatevLineBuchungsstapel(ref LogWriter Log, Configuration.Types.SingleType SConf, Configuration.B1Values VarGUI, JournalLine JLine, Journal JEntry)
            : base(ref Log, SConf, VarGUI)
        {
            // Exceptions are only logged, and only if a log exists, so the row is still created
            // with whatever fields were set before the failure.
            try
            {
                _DebCred = JLine.DebCred;
				_StartLine_ID = JLine.Line_ID;

                _AmountCreditor_WhtOutModification = 0;
                _AmountDebitor_WhtOutModification = 0;

                //KontoNr.
                SetValue(JLine.Account, 7);
                //TaxDate
                SetValue(JLine.TaxDate, 10);
                //Belegnummer
                SetValue(JEntry.CuttedRef1, 11);
                //Fälligkeitsdatum
                SetValue(JLine.DueDate.ToString("ddMMyy"), 12);
                //Buchungstext
                SetValue(JLine.TransId + " - " + JLine.LineMemo, 14);
            }
            catch (Exception exc)
            {
                if (_Log != null) { _Log.WriteError(exc, this.GetType().Name, (int)Constants.LogErrorClassificationC.ExceptionOccurred); }
            }
        }

        /// <summary>
        /// Schreibt den Gegentext in das Objekt
        /// </summary>
        /// <param name="JLine">Enthält die Gegenkontodaten</param>
        internal void SetContraValues(JLineBase JLine, bool Is9999 = false)
        {
            try
            {

                // With Is9999 the contra field gets _VarGUI.DatevIterim and no account swap
                // happens, so field 7 keeps the account from the constructor.
                if (!Is9999)
                {
                    // SetNewAccount replaces both field 7 and field 8, overwriting the account the
                    // constructor wrote.
                    if (JLine.SetNewAccount)
                    {
                        //KontoNr.
                        SetValue(JLine.NewAccount, 7);
                        //Gegenkonto
                        SetValue(JLine.NewContraAccount, 8);
                    }
                    else
                    {
                        SetValue(JLine.Account, 8);
                    }
                }
                else
                {
                    SetValue(_VarGUI.DatevIterim, 8);
                }

                //KOSTEN 1
                SetValue(JLine.ProfitCode, 37);
                //KOSTEN 2
                SetValue(JLine.Project, 38);

            }
            catch (Exception exc)
            {
                if (_Log != null) { _Log.WriteError(exc, this.GetType().Name, (int)Constants.LogErrorClassificationC.ExceptionOccurred); }
            }

        }

        internal void AddAmount(JournalLine JLine, bool GrossAmount = false)
        {
            try
            {
                // Any DebCred other than 'C' counts on the debit side, and GrossAmount switches
                // from Credit or Debit to GrossAmount on the same side; for example, credit lines
                // of 100 and 50 with GrossAmount false give _AmountCreditor 150.
                if (JLine.DebCred == 'C')
                {
                    if (!GrossAmount)
                    {
                        _AmountCreditor = (_AmountCreditor + JLine.Credit);
                    }
                    else
                    {
                        _AmountCreditor = (_AmountCreditor + JLine.GrossAmount);
                    }
                }
                else
                {
                    if (!GrossAmount)
                    {
                        _AmountDebitor = (_AmountDebitor + JLine.Debit);
                    }
                    else
                    {
                        _AmountDebitor = (_AmountDebitor + JLine.GrossAmount);
                    }
                }
            }
            catch (Exception exc)
            {
                if (_Log != null) { _Log.WriteError(exc, this.GetType().Name, (int)Constants.LogErrorClassificationC.ExceptionOccurred); }
            }
        }

        internal void AddVat(JournalLine JLine)
        {
            try
            {
                // Lines that are not VAT lines are skipped, so only tax lines feed the totals that
                // CheckVat compares.
                if (JLine.VatLine)
                {
                    if (JLine.DebCred == 'C')
                    {
                        _VatCreditor = (_VatCreditor + JLine.Credit);
                    }
                    else
                    {
                        _VatDebitor = (_VatDebitor + JLine.Debit);
                    }
                }
            }
            catch (Exception exc)
            {
                if (_Log != null) { _Log.WriteError(exc, this.GetType().Name, (int)Constants.LogErrorClassificationC.ExceptionOccurred); }
            }
        }
        internal decimal LineAmount
        {
            get
            {
                return _LineAmount;
            }

            set
            {
                // The setter also writes the value into field 1, which keeps the stored amount and
                // the field in step.
                _LineAmount = value;
                //Umsatz
                SetValue(value, 1);
            }
        }

        internal void SetLineAmount(char DebCred, decimal Amount)
        {
            try
            {
                // A negative amount is written as a positive value with the side flag flipped; for
                // example, 'C' with -50 gives LineAmount 50 and "S", while the creditor total and
                // the overall total each drop by 50. Zero counts as positive.
                if (DebCred == 'C')
                {
                    _AmountCreditor_WhtOutModification += Amount;

                    if (Amount < 0)
                    {
                        LineAmount = Amount * -1;
                        SetValue("S", 2);
                    }
                    else
                    {
                        LineAmount = Amount;
                        SetValue("H", 2);
                    }
                }
                else
                {
                    _AmountDebitor_WhtOutModification += Amount;

                    if (Amount < 0)
                    {
                        LineAmount = Amount * -1;
                        SetValue("H", 2);
                    }
                    else
                    {
                        LineAmount = Amount;
                        SetValue("S", 2);
                    }
                }

                // The totals grow with each call, but LineAmount and field 2 hold only the last
                // call's values.
                _AmountComplete_WthOutModification += Amount;
            }
            catch (Exception exc)
            {
                if (_Log != null) { _Log.WriteError(exc, this.GetType().Name, (int)Constants.LogErrorClassificationC.ExceptionOccurred); }
            }
        }

        #region Read Only Mapping Felder
        internal string ContraAccount
        {
            get
            {
                // Returns field 7, the position where the constructor and SetContraValues write
                // the account number.
                return ThisLine[7];
            }
        }
        
        internal string OptimizerKey
        {
            get
            {
                // Joins every field from index 1 to the end without separators and leaves out
                // field 0, so rows whose contents match beyond field 0 give the same key.
                return string.Join("", ThisLine, 1, ThisLine.Count() - 1);
            }
        }
        #endregion

        internal bool CheckAmount()
        {
            bool _ret = false;

            try
            {
                // Uses an exact decimal comparison, and both totals start at zero, so a row that
                // never received AddAmount passes.
                if (_AmountDebitor == _AmountCreditor)
                {
                    _ret = true;
                }
            }
            catch (Exception exc)
            {
                if (_Log != null) { _Log.WriteError(exc, this.GetType().Name, (int)Constants.LogErrorClassificationC.ExceptionOccurred); }
            }

            return _ret;
        }

        internal bool CheckVat()
        {
            bool _ret = false;

            try
            {
                // Same exact comparison for the VAT totals, which also start at zero.
                if (_VatCreditor == _VatDebitor)
                {
                    _ret = true;
                }
            }
            catch (Exception exc)
            {
                if (_Log != null) { _Log.WriteError(exc, this.GetType().Name, (int)Constants.LogErrorClassificationC.ExceptionOccurred); }
            }

            return _ret;
        }


        internal void SetInfoFields(ref Journal JEntry)
        {
            // With exactly one document entry, field 11 is written with CuttedRef1 again, just as
            // the constructor does. This method and SetBU_SachV_FunkE have no try/catch, so their
            // exceptions reach the caller.
            if (JEntry.DocEntries.Count == 1)
            {
                SetValue(JEntry.CuttedRef1, 11);
            }

            if (JEntry.DocEntries.Count > 0)
            {
                // Up to 28 buckets of semicolon-terminated document numbers, each of which becomes
                // one pair of info-type and info-content fields.
                List<string>[] _additionalInformation = new List<string>[28];

                _additionalInformation[0] = new List<string>();

                int _count = 0;
                
                for (int i = 0; i < JEntry.DocEntries.Count; i++)
                {
                    //Check ListOf String
                    if (string.Join("", _additionalInformation[_count]).Length + JEntry.DocEntries[i].Length > 209)
                    {
                        _count++;

                        // Once all 28 buckets are used, a warning reports i, the count of numbers
                        // already placed, and the remaining numbers are left out.
                        if (_count == _additionalInformation.Count())
                        {
                            JEntry.AddStatus(new DatevMainException("ReceiptNumbers", new DatevReceiptNumbersException(String.Format("Es können nur {0} Belegnummern von {1} übergeben werden.", i, JEntry.DocEntries.Count))), InformationLevel.Warning);

                            break;
                        }
                        else
                        {
                            _additionalInformation[_count] = new List<string>();
                            _additionalInformation[_count].Add(JEntry.DocEntries[i] + ";");
                        }
                    }
                    else
                    {
                        _additionalInformation[_count].Add(JEntry.DocEntries[i] + ";");
                    }
                }

                //Zusatzinformation Art 1 / Inhalt 1
                int _AddInfoType = 21;
                int _AddInfoContents = 22;
                // Writing stops at the first bucket that is null or empty.
                for (int i = 0; i < _additionalInformation.Count(); i++)
                {
                    if (_additionalInformation[i] != null && _additionalInformation[i].Count > 0)
                    {
                        SetValue("Belegnummern", _AddInfoType);
                        SetValue(string.Join("", _additionalInformation[i]), _AddInfoContents);

                        _AddInfoType += 2;
                        _AddInfoContents += 2;

                        // Buckets 0 to 7 use field pairs 21/22 through 35/36. After bucket 7 the
                        // positions jump to 48/49, so bucket 8 writes 48/49 and bucket 27 writes
                        // 86/87.
                        if (i == 7)
                        {
                            _AddInfoType = 48;
                            _AddInfoContents = 49;
                        }

                    }
                    else
                    {
                        break;
                    }
                }
            }
        }

        internal void SetBU_SachV_FunkE(bool DatevAutoA, JournalLineTax JLineTax = null, bool IsNot9999 = true)
        {
            // Without DatevAutoA, field 9 gets TaxSignDatev only when tax data exists, IsNot9999
            // holds and BaseSum is non-zero; otherwise the field is left unchanged.
            if (!DatevAutoA)
            {
                if (JLineTax != null && JLineTax.TaxData.TaxSignDatev.HasValue && IsNot9999 && (JLineTax.BaseSum != 0))
                {
                    //BU-Schlüssel
                    SetValue(JLineTax.TaxData.TaxSignDatev.Value, 9);
                }
            }
            else
            {
                // With DatevAutoA, field 9 is set to 40 only when there is no tax sign; a tax sign
                // that is present is not written here.
                if(JLineTax == null || !JLineTax.TaxData.TaxSignDatev.HasValue)
                {
                    SetValue(40, 9);
                }
            }

            if (JLineTax != null)
            {
                // The SachverhaltLL and rate fields are filled whatever DatevAutoA and IsNot9999
                // are.
                if (!string.IsNullOrWhiteSpace(JLineTax.TaxData.SachverhaltLL))
                {
                    SetValue(JLineTax.TaxData.SachverhaltLL, 43);

                    if (JLineTax.TaxData.TaxRate.HasValue)
                    {
                        // The rate times ten is truncated to a short, so 19 gives 190, 7.5 gives
                        // 75 and 19.55 gives 195.
                        short _prRate = decimal.ToInt16(JLineTax.TaxData.TaxRate.Value * 10);
                        SetValue(_prRate, 44);
                    }
                }
            }
        }
        
    }
}
