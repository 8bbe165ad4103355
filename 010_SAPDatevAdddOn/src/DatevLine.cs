/*
 * Builds one export record as an array of strings, one slot per configured column, from values
 * read out of SAPbobsCOM fields or passed directly. The constructor stores the log, the column
 * configuration and the settings, then sizes and pre-fills the array. Both SetValue overloads look
 * up the FieldDefinition for a 1-based column number and send the value to the formatter that
 * matches its field type, storing the result at index Column - 1. Each formatter trims the input
 * and checks it against the definition's mandatory flag, maximum length and decimal places,
 * raising ErrorOccurred through SendError when a check fails. Exceptions are caught and written to
 * the log rather than thrown.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.IO;
using System.Windows.Forms;
using System.Linq.Expressions;
using System.IO.Compression;
using System.Resources;
using System.Security.Cryptography.X509Certificates;
using System.Globalization;

using SAPbobsCOM;

using Match = System.Text.RegularExpressions.Match;

namespace SAP_Datev_AdddOn
{
    /// <summary>
    /// Represents a single data record.
    /// </summary>
    internal class DatevLine
    {
        /// <summary>
        /// Raised by SendError with a null sender, the raw value and its definition. When this
        /// fires, the slot keeps the formatter's fallback: an empty string, or an empty quoted pair
        /// for text.
        /// </summary>
        internal event Action<object, object, FieldDefinition> ErrorOccurred;
        /// <summary>
        /// Index i holds column i + 1. It is sized once in LineInit, and only SetValue writes to it
        /// afterwards.
        /// </summary>
        internal string[] ThisLine
        {
            get;
            private set;
        }

        internal LogWriter _Log = null;
        /// <summary>
        /// Its Values map column numbers to FieldDefinitions and decide both the record width and
        /// how each column is formatted; _VarGUI supplies the account number length used in
        /// AccountField.
        /// </summary>
        internal Configuration.Types.SingleType _SConf = null;
        internal Configuration.B1Values _VarGUI = null;

        /// <summary>
        /// Initialize as Datev line.
        /// </summary>
        /// <param name="Log">Log.</param>
        /// <param name="SConf">Single type configuration.</param>
        /// <param name="VarGUI">B1Values.</param>
        internal DatevLine(ref LogWriter Log, Configuration.Types.SingleType SConf, Configuration.B1Values VarGUI)
        {
            // Log is taken by ref but only read here. A failure in LineInit is logged and the
            // object is still created.
            try
            {
                _Log = Log;
                _VarGUI = VarGUI;
                _SConf = SConf;
                // Must run after _SConf is assigned, because the array size comes from its Values.
                LineInit();
            }
            catch (Exception e)
            {
                if (_Log != null)
                    _Log.WriteError(e, this.GetType().Name);
            }
        }

        /// <summary>
        /// Set value in bobsCOM-table.
        /// </summary>
        /// <param name="oField">bobsCOM field.</param>
        /// <param name="Column">Column.</param>
        internal void SetValue(Field oField, int Column)
        {
            try
            {
                FieldDefinition FD;
                // A column with no definition is skipped, so its slot keeps whatever LineInit put
                // there.
                if (_SConf.Values.TryGetValue(Column, out FD))
                {
                    // A field type not listed below writes nothing to the slot.
                    switch (FD.FTyp)
                    {
                        case FieldType.Betrag_Tausender_Dezimal:
                            // The COM field's Value object is handed to the same formatters that
                            // the object overload uses, so both overloads format the same value
                            // identically.
                            ThisLine[Column - 1] = Numeric_Thousand_Decimal(oField.Value, FD);
                            break;
                        case FieldType.Betrag_Dezimal:
                            ThisLine[Column - 1] = Numeric_Decimal(oField.Value, FD);
                            break;
                        case FieldType.Betrag:
                            ThisLine[Column - 1] = Numeric(oField.Value, FD);
                            break;
                        case FieldType.Datum_TTMMJJJJ:
                            ThisLine[Column - 1] = DateField(oField.Value, FD, false);
                            break;
                        case FieldType.Datum_TTMM:
                            ThisLine[Column - 1] = DateField(oField.Value, FD, true);
                            break;
                        case FieldType.Text:
                            ThisLine[Column - 1] = TextField(oField.Value, FD);
                            break;
                        case FieldType.Sachkonten:
                            ThisLine[Column - 1] = AccountField(oField.Value, FD);
                            break;
                        case FieldType.Sachkonten_DebCred:
                            // Debtor and creditor accounts may be one digit longer than the
                            // configured ledger account length.
                            ThisLine[Column - 1] = AccountField(oField.Value, FD, true);
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                if (_Log != null)
                    _Log.WriteError(e, this.GetType().Name);
            }
        }

        /// <summary>
        /// Set value in data row.
        /// </summary>
        /// <param name="Value">Value.</param>
        /// <param name="Column">Column.</param>
        internal void SetValue(Object Value, int Column)
        {
            try
            {
                FieldDefinition FD;
                // Same dispatch as the Field overload, for values taken from somewhere other than
                // a bobsCOM field.
                if (_SConf.Values.TryGetValue(Column, out FD))
                {
                    switch (FD.FTyp)
                    {
                        case FieldType.Betrag_Tausender_Dezimal:
                            ThisLine[Column - 1] = Numeric_Thousand_Decimal(Value, FD);
                            break;
                        case FieldType.Betrag_Dezimal:
                            ThisLine[Column - 1] = Numeric_Decimal(Value, FD);
                            break;
                        case FieldType.Betrag:
                            ThisLine[Column - 1] = Numeric(Value, FD);
                            break;
                        case FieldType.Datum_TTMMJJJJ:
                            ThisLine[Column - 1] = DateField(Value, FD, false);
                            break;
                        case FieldType.Datum_TTMM:
                            ThisLine[Column - 1] = DateField(Value, FD, true);
                            break;
                        case FieldType.Text:
                            ThisLine[Column - 1] = TextField(Value, FD);
                            break;
                        case FieldType.Sachkonten:
                            ThisLine[Column - 1] = AccountField(Value, FD);
                            break;
                        case FieldType.Sachkonten_DebCred:
                            ThisLine[Column - 1] = AccountField(Value, FD, true);
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                if (_Log != null)
                    _Log.WriteError(e, this.GetType().Name);
            }
        }

        /// <summary>
        /// Initialize data record.
        /// </summary>
        private void LineInit()
        {
            // The length equals the number of definitions, so column numbers are expected to run
            // from 1 to Count. A larger column number throws in SetValue, and that exception is
            // logged there.
            ThisLine = new string[_SConf.Values.Count()];
            try
            {
                for (int FN = 0; FN < _SConf.Values.Count(); FN++)
                {
                    FieldDefinition FD;
                    if (_SConf.Values.TryGetValue(FN + 1, out FD))
                        if (FD.FTyp == FieldType.Text)
                            ThisLine[FN] = "\"\"";
                }
            }
            catch (Exception e)
            {
                if (_Log != null)
                    _Log.WriteError(e, this.GetType().Name);
            }
        }

        #region -> Parse-Methods for every field type
        /// <summary>
        /// Parse value with thousand and decimal places, like "9.876.543,21" or "-9.876.543,21",
        /// or with decimal point, like "9876543,21" or "-9876543,21".
        /// </summary>
        /// <param name="Value">Value.</param>
        /// <param name="FD">Field definiton.</param>
        /// <returns>Parsed value.</returns>
        private string Numeric_Thousand_Decimal(Object Value, FieldDefinition FD)
        {
            // Any rejected or failed value returns this empty string.
            string Ret = string.Empty;
            try
            {
                // A null Value throws here. That exception is logged and the method returns empty
                // without raising ErrorOccurred.
                string Wert = Value.ToString().Trim();

                if (string.IsNullOrWhiteSpace(Wert))
                {
                    if (FD.FPflicht)
                        SendError(Value, FD);

                    return Ret;
                }

                // With no decimal places configured, only whole numbers are accepted. The length
                // check counts the trimmed text including a sign, so "-1234" has length 5.
                if (FD.FNKS == 0)
                {
                    int Work = -1;
                    if (int.TryParse(Wert, out Work))
                        if (Wert.Length <= FD.FMaxLaenge)
                            Ret = Work.ToString("#,##0", new Configuration.File().CultureDE);
                        else
                            SendError(Value, FD);
                    else
                        SendError(Value, FD);
                }
                else
                {
                    decimal Work = -1;
                    // Only a leading sign and a decimal point are accepted, so thousands
                    // separators or spaces inside the text make the parse fail. The point is read
                    // as the decimal separator, whatever the current culture is.
                    if (decimal.TryParse(Wert, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out Work))
                    {
                        // Reads the decimal's scale from bits 16 to 23 of the flags word. Trailing
                        // zeros count: "12.340" has scale 3, so with FNKS = 2 it is rejected even
                        // though its value has two decimals.
                        int CountNKS = (decimal.GetBits(Work)[3] & 0x00FF0000) >> 16;
                        if (CountNKS > FD.FNKS)
                            SendError(Value, FD);
                        else
                        {
                            // With FNKS = 3 the format is "#,##0.0##": one decimal place is always
                            // written and at most FNKS are shown.
                            string Format = string.Format("#,##0.{0}", "0".PadRight(FD.FNKS, '#'));
                            // For example, 1234.5 with FNKS = 2 uses "#,##0.0#" and keeps one
                            // decimal place.
                            Ret = Work.ToString(Format, new Configuration.File().CultureDE);
                        }
                    }
                    else
                        SendError(Value, FD);
                }
            }
            catch (Exception e)
            {
                if (_Log != null)
                    _Log.WriteError(e, this.GetType().Name);
            }
            return Ret;
        }

        /// <summary>
        /// Parse value with decimal places, like "9876543,21" or "-9876543,21",
        /// or with decimal point, like "9876543" or "-9876543".
        /// </summary>
        /// <param name="Value">Value.</param>
        /// <param name="FD">Field definiton.</param>
        /// <returns>Parsed value.</returns>
        private string Numeric_Decimal(Object Value, FieldDefinition FD)
        {
            string Ret = string.Empty;
            try
            {
                // A null Value throws here. That exception is logged and the method returns empty
                // without raising ErrorOccurred.
                string Wert = Value.ToString().Trim();

                if (string.IsNullOrWhiteSpace(Wert))
                {
                    if (FD.FPflicht)
                        SendError(Value, FD);

                    return Ret;
                }

                // In the integer case the trimmed text is returned unchanged once it parses and
                // fits FMaxLaenge, without any reformatting.
                if (FD.FNKS == 0)
                {
                    int Work = -1;
                    if (int.TryParse(Wert, out Work))
                        if (Wert.Length <= FD.FMaxLaenge)
                            Ret = Wert;
                        else
                            SendError(Value, FD);
                    else
                        SendError(Value, FD);
                }
                else
                {
                    decimal Work = -1;
                    // Unlike the other numeric formatters, this one parses with the current
                    // culture, so which character counts as the decimal separator depends on the
                    // machine's settings.
                    if (decimal.TryParse(Wert, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.CurrentCulture, out Work))
                    {
                        int CountNKS = (decimal.GetBits(Work)[3] & 0x00FF0000) >> 16;
                        if (CountNKS > FD.FNKS)
                            SendError(Value, FD);
                        else
                            Ret = Work.ToString("G", new Configuration.File().CultureDE);
                    }
                    else
                        SendError(Value, FD);
                }
            }
            catch (Exception e)
            {
                if (_Log != null)
                    _Log.WriteError(e, this.GetType().Name);
            }
            return Ret;
        }

        /// <summary>
        /// Parse value with decimal point, like "9876543,21" or "-9876543,21".
        /// </summary>
        /// <param name="Value">Value.</param>
        /// <param name="FD">Field definiton.</param>
        /// <returns>Parsed value.</returns>
        private string Numeric(Object Value, FieldDefinition FD)
        {
            string Ret = string.Empty;
            try
            {
                // A null Value throws here. That exception is logged and the method returns empty
                // without raising ErrorOccurred.
                string Wert = Value.ToString().Trim();

                if (string.IsNullOrWhiteSpace(Wert))
                {
                    if (FD.FPflicht)
                        SendError(Value, FD);

                    return Ret;
                }

                if (FD.FNKS == 0)
                {
                    int Work = -1;
                    // Whole numbers are returned as typed once they parse and fit FMaxLaenge.
                    if (int.TryParse(Wert, out Work))
                        if (Wert.Length <= FD.FMaxLaenge)
                            Ret = Wert;
                        else
                            SendError(Value, FD);
                    else
                        SendError(Value, FD);
                }
                else
                {
                    decimal Work = -1;
                    if (decimal.TryParse(Wert, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out Work))
                    {
                        int CountNKS = (decimal.GetBits(Work)[3] & 0x00FF0000) >> 16;
                        if (CountNKS > FD.FNKS)
                            SendError(Value, FD);
                        else
                            Ret = Work.ToString("F" + FD.FNKS, new Configuration.File().CultureDE).Replace(",", "");
                    }
                    else
                        SendError(Value, FD);
                }
            }
            catch (Exception e)
            {
                if (_Log != null)
                    _Log.WriteError(e, this.GetType().Name);
            }
            return Ret;
        }

        /// <summary>
        /// Parse date.
        /// </summary>
        /// <param name="Value">Value.</param>
        /// <param name="FD">Field definiton.</param>
        /// <param name="Short">"true", if DDMM, else "false".</param>
        /// <returns>Parsed value.</returns>
        private string DateField(Object Value, FieldDefinition FD, bool Short)
        {
            string Ret = string.Empty;
            try
            {
                // The blank check works on the text form, but the conversion below needs the
                // original object.
                string Wert = Value.ToString().Trim();

                if (string.IsNullOrWhiteSpace(Wert))
                {
                    if (FD.FPflicht)
                        SendError(Value, FD);

                    return Ret;
                }

                // Unboxing only works when Value is a boxed DateTime. A string or any other type
                // throws InvalidCastException, which is logged, and the method returns empty
                // without raising ErrorOccurred.
                var myDate = (DateTime?)Value;
                if (myDate.HasValue)
                {
                    DateTime val = myDate.Value;
                    if (Short)
                        Ret = val.ToString("ddMM");
                    else
                        Ret = val.ToString("ddMMyyyy");
                }
                else
                    SendError(Value, FD);
            }
            catch (Exception e)
            {
                if (_Log != null)
                    _Log.WriteError(e, this.GetType().Name);
            }
            return Ret;
        }

        /// <summary>
        /// Parse account.
        /// </summary>
        /// <param name="Value">Value.</param>
        /// <param name="DebCred">If true, then plus 1 character</param>
        /// <returns>Parsed value.</returns>
        private string AccountField(Object Value, FieldDefinition FD, bool DebCred = false)
        {
            string Ret = string.Empty;
            try
            {
                // A null Value throws here. That exception is logged and the method returns empty
                // without raising ErrorOccurred.
                string Wert = Value.ToString().Trim();

                if (string.IsNullOrWhiteSpace(Wert))
                {
                    if (FD.FPflicht)
                        SendError(Value, FD);

                    return Ret;
                }

                int x = -1;
                // The configured ledger account length is the limit. Convert.ToInt32 throws if the
                // setting is not numeric, which ends up in the catch below.
                int MaxLength = Convert.ToInt32(_VarGUI.Sachkontennummernlaenge);
                if (DebCred)
                    MaxLength++;
                // The text must fit in an int. A leading sign is accepted by the parse, while
                // letters and spaces are rejected.
                if (int.TryParse(Wert, out x))
                    if (Wert.Length <= MaxLength)
                        Ret = Wert.PadLeft(Convert.ToInt32(_VarGUI.Sachkontennummernlaenge), '0');
                    else
                        SendError(Value, FD);
                else
                    SendError(Value, FD);
            }
            catch (Exception e)
            {
                if (_Log != null)
                    _Log.WriteError(e, this.GetType().Name);
            }
            return Ret;
        }

        /// <summary>
        /// Parse value as string.
        /// </summary>
        /// <param name="Value">Value.</param>
        /// <param name="FD">Field definiton.</param>
        /// <returns>Parsed value.</returns>
        private string TextField(Object Value, FieldDefinition FD)
        {
            // Blank, rejected and failed values all fall back to an empty quoted pair rather than
            // an empty string.
            string Ret = "\"\"";
            try
            {
                // Line breaks are removed and tabs become spaces before the length check, so they
                // do not count towards FMaxLaenge.
                string Wert = Value.ToString().Trim().Replace("\n", "").Replace("\r", "").Replace("\t", " ");

                if (string.IsNullOrWhiteSpace(Wert))
                {
                    if (FD.FPflicht)
                        SendError(Value, FD);

                    return Ret;
                }

                // The length is checked before quotes are doubled, so the written field can be
                // longer than FMaxLaenge. For example, Ab"c passes with a limit of 4 and is
                // written as "Ab""c".
                if (Wert.Length <= FD.FMaxLaenge)
                    Ret = string.Format("\"{0}\"", Wert.Replace("\"", "\"\"").Replace("\r\n", " "));
                else
                    SendError(Value, FD);
            }
            catch (Exception e)
            {
                if (_Log != null)
                    _Log.WriteError(e, this.GetType().Name);
            }
            return Ret;
        }
        #endregion

        /// <summary>
        /// Parse error.
        /// </summary>
        /// <param name="Value">Value.</param>
        /// <param name="FD">Field definiton.</param>
        private void SendError(Object Value, FieldDefinition FD)
        {
            try
            {
                // A subscriber that throws is caught and logged, so formatting of the current
                // value still returns its fallback.
                if (ErrorOccurred != null)
                    ErrorOccurred.Invoke(null, Value, FD);
            }
            catch (Exception e)
            {
                if (_Log != null)
                    _Log.WriteError(e, this.GetType().Name);
            }
        }
    }
}
