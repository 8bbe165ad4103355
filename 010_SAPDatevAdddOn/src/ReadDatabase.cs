/*
 * Turns one SAP Business One result row into an array of strings, placing each column by the
 * sequence number held in its description and formatting it according to the type of the matching
 * field definition. LoadDataToRecordSet runs a query through Functions, and each row's Fields are
 * then passed to GetData, which hands every value to one formatter per field type. The formatters
 * check length, decimal places and mandatory flags, and they report failures through SendError.
 * SendError raises ErrorOccurred with the record ID last read from the column numbered 0. Every
 * method logs and swallows exceptions, so a failure shows up as null, an empty list or an empty
 * string rather than as a thrown exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using SAPbobsCOM;

namespace SAP_Datev_AdddOn
{
    class ReadDatabase
    {

        /// <summary>
        /// Raised by SendError when a value fails validation; the arguments are the current record
        /// ID, the raw field value and its definition. With no subscriber, a failure only leaves
        /// the slot empty.
        /// </summary>
        internal event Action<object, object, FieldDefinition> ErrorOccurred;

        /// <summary>
        /// Replaced by a new list on every GetData call and returned directly, so a list handed out
        /// earlier is not changed by later rows; it holds at most one array.
        /// </summary>
        List<string[]> _Values = null;

        /// <summary>
        /// Maps 1-based sequence numbers to field definitions; GetData needs the keys to run from 1
        /// to the entry count, because SeqId - 1 indexes an array of exactly that size.
        /// </summary>
        Configuration.Types.SingleType _SConf = null;

        Configuration.B1Values _VarGUI = null;

        /// <summary>
        /// Keeps its value across GetData calls and changes only when a column numbered 0 is read,
        /// so errors carry whichever ID was read last.
        /// </summary>
        object ActualID = null;

        LogWriter _Log = null;

        Company _COMP = null;

        /// <summary>
        /// The ref parameters are only copied into fields and never reassigned. Log may be null,
        /// and every method checks it before writing.
        /// </summary>
        internal ReadDatabase(ref Company COMP, ref LogWriter Log,
                                                    Configuration.Types.SingleType SConf,
                                                    Configuration.B1Values VarGUI)
        {
            try
            {
                _COMP = COMP;
                _VarGUI = VarGUI;
                _Log = Log;
                if (_Log != null)
                {
                    _Log.Write("Start", this.GetType().Name);
                }
                _SConf = SConf;
            }
            catch (Exception ex)
            {
                if (_Log != null)
                {
                    _Log.WriteError(ex, this.GetType().Name, LogWriter.Exceptions.Messages.Handled);
                }
            }
        }

        /// <summary>
        /// A blank or whitespace query skips the call and returns null; a failing query is logged
        /// and also yields null, so callers must check for null before reading rows.
        /// </summary>
        internal Recordset LoadDataToRecordSet(string Query)
        {
            Recordset RecSet = null;
            try
            {
                if (!string.IsNullOrWhiteSpace(Query))
                {
                    RecSet = new Functions().GetRecordset(ref _COMP, Query);
                }
            }
            catch (Exception ex)
            {
                if (_Log != null)
                {
                    _Log.WriteError(ex, this.GetType().Name, LogWriter.Exceptions.Messages.Handled);
                }
            }
            return RecSet;
        }

        /// <summary>
        /// The result holds one array with one slot per configured field, ordered by sequence
        /// number. If anything throws, for example a sequence number beyond the array, the array is
        /// never added and an empty list comes back.
        /// </summary>
        internal List<string[]> GetData(SAPbobsCOM.Fields OneRow)
        {
            try
            {
                _Values = new List<string[]>();
                string[] Values = new string[_SConf.Values.Count()];
                for (int Index = 0; Index < _SConf.Values.Count(); Index++)
                {
                    FieldDefinition FD;
                    // Keys are 1-based, hence Index + 1; text slots start as an empty quoted
                    // string so a text field missing from the row still writes quotes, while other
                    // missing slots stay null.
                    if (_SConf.Values.TryGetValue(Index + 1, out FD))
                    {
                        if (FD.FTyp == FieldType.Text)
                        {
                            Values[Index] = "\"\"";
                        }

                    }
                }

                foreach (SAPbobsCOM.Field oneField in OneRow)
                {
                    // A non-numeric description throws here and the whole row is returned as an
                    // empty list; the column numbered 0 is the record ID, which is remembered for
                    // error reports rather than exported.
                    int SeqId = Convert.ToInt32(oneField.Description);
                    if (SeqId == 0)
                    {
                        ActualID = oneField.Value;
                    }
                    else
                    {
                        FieldDefinition FD;
                        // Columns without a definition are ignored, and a type not handled in the
                        // switch leaves its slot as prefilled.
                        if (_SConf.Values.TryGetValue(SeqId, out FD))
                        {
                            switch (FD.FTyp)
                            {
                                case FieldType.Betrag_Tausender_Dezimal:
                                    Values[SeqId - 1] = Numeric_Thousand_Decimal(oneField.Value, FD);
                                    break;
                                case FieldType.Betrag_Dezimal:
                                    Values[SeqId - 1] = Numeric_Decimal(oneField.Value, FD);
                                    break;
                                case FieldType.Betrag:
                                    Values[SeqId - 1] = Numeric(oneField.Value, FD);
                                    break;
                                case FieldType.Datum_TTMMJJJJ:
                                    Values[SeqId - 1] = DateField(oneField.Value, FD, false);
                                    break;
                                case FieldType.Datum_TTMM:
                                    Values[SeqId - 1] = DateField(oneField.Value, FD, true);
                                    break;
                                case FieldType.Text:
                                    Values[SeqId - 1] = TextField(oneField.Value, FD);
                                    break;
                                case FieldType.Sachkonten:
                                    Values[SeqId - 1] = AccountField(oneField.Value, FD);
                                    break;
                            }
                        }

                    }

                }
                _Values.Add(Values);
            }
            catch (Exception ex)
            {
                if (_Log != null)
                {
                    _Log.WriteError(ex, this.GetType().Name, LogWriter.Exceptions.Messages.Handled);
                }
            }
            return _Values;
        }


        /// <summary>
        /// An empty value returns an empty string and is reported only when FPflicht marks the
        /// field as mandatory. Whole numbers (FNKS 0) are checked against FMaxLaenge; decimals are
        /// checked only against the allowed number of places.
        /// </summary>
        string Numeric_Thousand_Decimal(object Value, FieldDefinition FD)
        {
            string RValue = string.Empty;
            try
            {
                string Tmp = Value.ToString().Trim();
                if (string.IsNullOrWhiteSpace(Tmp))
                {
                    if (FD.FPflicht)
                    {
                        SendError(Value, FD);
                    }
                    return RValue;
                }
                else if (FD.FNKS == 0)
                {
                    int FiTmp;
                    if (int.TryParse(Tmp, out FiTmp) && Tmp.Length <= FD.FMaxLaenge)
                    {
                        // The "#,##0" pattern groups thousands without padding, so 12 stays
                        // "12"; the length check runs on the raw text, so a sign counts towards
                        // FMaxLaenge.
                        RValue = FiTmp.ToString("#,##0", new Configuration.File().CultureDE);
                    }
                    else
                    {
                        SendError(Value, FD);
                    }
                }
                else
                {
                    decimal FdTmp;
                    // Only a leading sign and a decimal point are accepted, so values with thousands
                    // separators or a German comma fail to parse and raise an error.
                    if (decimal.TryParse(Tmp, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out FdTmp))
                    {
                        // Bits 16 to 23 of the flags word hold the decimal's scale, which counts
                        // trailing zeros: "1.50" has scale 2, so with FNKS = 1 it is rejected even
                        // though it equals 1.5.
                        int NKS = (decimal.GetBits(FdTmp)[3] & 0x00FF0000) >> 16;
                        if (NKS > FD.FNKS)
                        {
                            SendError(Value, FD);
                        }
                        else
                        {
                            // With FNKS = 3 the pattern is "#,##0.0##", so 1234.5 becomes
                            // "1.234,5" with the German culture: at least one and at most FNKS
                            // decimals.
                            string Format = string.Format("#,##0.{0}", "0".PadRight(FD.FNKS, '#'));
                            RValue = FdTmp.ToString(Format, new Configuration.File().CultureDE);
                        }
                    }
                    else
                    {
                        SendError(Value, FD);
                    }
                }

            }
            catch (Exception ex)
            {
                if (_Log != null)
                {
                    _Log.WriteError(ex, this.GetType().Name, LogWriter.Exceptions.Messages.Handled);
                }
            }
            return RValue;
        }


        /// <summary>
        /// Validates like the thousands variant, but a valid whole number is returned as the
        /// trimmed input text without any formatting.
        /// </summary>
        string Numeric_Decimal(object Value, FieldDefinition FD)
        {
            string RValue = string.Empty;
            try
            {
                string Tmp = Value.ToString().Trim();
                if (string.IsNullOrWhiteSpace(Tmp))
                {
                    if (FD.FPflicht)
                    {
                        SendError(Value, FD);
                    }
                    return RValue;
                }
                else if (FD.FNKS == 0)
                {
                    int FiTmp;
                    if (int.TryParse(Tmp, out FiTmp) && Tmp.Length <= FD.FMaxLaenge)
                    {
                        RValue = Tmp;
                    }
                    else
                    {
                        SendError(Value, FD);
                    }
                }
                else
                {
                    decimal FdTmp;
                    if (decimal.TryParse(Tmp, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out FdTmp))
                    {
                        int NKS = (decimal.GetBits(FdTmp)[3] & 0x00FF0000) >> 16;
                        if (NKS > FD.FNKS)
                        {
                            SendError(Value, FD);
                        }
                        else
                        {
                            // Decimal "G" formatting keeps the parsed scale and adds no grouping,
                            // so "12.50" becomes "12,50" under the German culture.
                            RValue = FdTmp.ToString("G", new Configuration.File().CultureDE);
                        }
                    }
                    else
                    {
                        SendError(Value, FD);
                    }
                }
            }
            catch (Exception ex)
            {
                if (_Log != null)
                {
                    _Log.WriteError(ex, this.GetType().Name, LogWriter.Exceptions.Messages.Handled);
                }
            }
            return RValue;

        }


        /// <summary>
        /// Whole numbers (FNKS 0) are returned as typed; otherwise the scale is validated as in the
        /// other amount formatters before the value is rendered without a decimal separator.
        /// </summary>
        string Numeric(object Value, FieldDefinition FD)
        {
            string RValue = string.Empty;
            try
            {
                string Tmp = Value.ToString().Trim();
                if (string.IsNullOrWhiteSpace(Tmp))
                {
                    if (FD.FPflicht)
                    {
                        SendError(Value, FD);
                    }
                    return RValue;
                }
                else if (FD.FNKS == 0)
                {
                    int FiTmp;
                    if (int.TryParse(Tmp, out FiTmp) && Tmp.Length <= FD.FMaxLaenge)
                    {
                        RValue = Tmp;
                    }
                    else
                    {
                        SendError(Value, FD);
                    }
                }
                else
                {
                    decimal FdTmp;
                    if (decimal.TryParse(Tmp, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out FdTmp))
                    {
                        int NKS = (decimal.GetBits(FdTmp)[3] & 0x00FF0000) >> 16;

                        if (NKS > FD.FNKS)
                        {
                            SendError(Value, FD);
                        }
                        else
                        {
                            // Removing commas from the German output leaves the digits only, so
                            // with two decimals 12.5 becomes "1250"; the field's meaning depends on a fixed number of
                            // decimals agreed with the receiver.
                            RValue = FdTmp.ToString("F" + FD.FNKS, new Configuration.File().CultureDE).Replace(",", "");
                        }
                    }
                    else
                    {
                        SendError(Value, FD);
                    }
                }

            }
            catch (Exception ex)
            {
                if (_Log != null)
                {
                    _Log.WriteError(ex, this.GetType().Name, LogWriter.Exceptions.Messages.Handled);
                }
            }
            return RValue;
        }


        /// <summary>
        /// Short selects "ddMM", which gives four digits (day then month); otherwise "ddMMyyyy"
        /// gives eight digits. Neither form has separators.
        /// </summary>
        string DateField(object Value, FieldDefinition FD, bool Short)
        {
            string RValue = string.Empty;
            try
            {
                string Tmp = Value.ToString().Trim();
                if (string.IsNullOrWhiteSpace(Tmp))
                {
                    if (FD.FPflicht)
                    {
                        SendError(Value, FD);
                    }
                    return RValue;
                }
                else if ((DateTime?)Value != null)
                {
                    DateTime? DTValue = (DateTime?)Value;
                    if (Short)
                    {
                        RValue = DTValue.Value.ToString("ddMM");
                    }
                    else
                    {
                        RValue = DTValue.Value.ToString("ddMMyyyy");
                    }
                }
                else
                {
                    SendError(Value, FD);
                }
            }
            catch (Exception ex)
            {
                if (_Log != null)
                {
                    _Log.WriteError(ex, this.GetType().Name, LogWriter.Exceptions.Messages.Handled);
                }
            }
            return RValue;
        }


        string AccountField(object Value, FieldDefinition FD)
        {
            string RValue = string.Empty;
            try
            {
                string Tmp = Value.ToString().Trim();
                if (string.IsNullOrWhiteSpace(Tmp))
                {
                    if (FD.FPflicht)
                    {
                        SendError(Value, FD);
                    }
                    return RValue;
                }
                int FiTmp;
                // The configured account length is converted on every use; a non-numeric setting
                // throws and is logged, leaving the result empty.
                if (int.TryParse(Tmp, out FiTmp) && Tmp.Length <= Convert.ToInt32(_VarGUI.Sachkontennummernlaenge))
                {
                    // Zero-pads to the configured length: with length 8, "1200" becomes
                    // "00001200".
                    RValue = Tmp.PadLeft(Convert.ToInt32(_VarGUI.Sachkontennummernlaenge), '0');
                }
                else
                {
                    SendError(Value, FD);
                }
            }
            catch (Exception ex)
            {
                if (_Log != null)
                {
                    _Log.WriteError(ex, this.GetType().Name, LogWriter.Exceptions.Messages.Handled);
                }
            }
            return RValue;
        }

        string TextField(object Value, FieldDefinition FD)
        {
            // Starting from an empty quoted string means empty input, mandatory or not, still
            // writes "" once any error has been reported.
            string RValue = "\"\"";
            try
            {
                string Tmp = Value.ToString().Trim();
                if (string.IsNullOrWhiteSpace(Tmp))
                {
                    if (FD.FPflicht)
                    {
                        SendError(Value, FD);
                    }
                    return RValue;
                }
                // Doubling quotes escapes them inside the surrounding quotes; only CRLF pairs
                // become spaces, and a lone line feed or carriage return is kept.
                Tmp = Tmp.Replace("\"", "\"\"").Replace("\r\n", " ");
                // The limit is applied after escaping, so an embedded quote counts twice: with
                // FMaxLaenge 5, ab"cd becomes ab""cd and is cut to ab""c, giving "ab""c".
                if (Tmp.Length > FD.FMaxLaenge)
                {
                    Tmp = Tmp.Remove(FD.FMaxLaenge);
                }
                RValue = string.Format("\"{0}\"", Tmp);
            }
            catch (Exception ex)
            {
                if (_Log != null)
                {
                    _Log.WriteError(ex, this.GetType().Name, LogWriter.Exceptions.Messages.Handled);
                }
            }
            return RValue;
        }


        /// <summary>
        /// An exception thrown by a handler is logged and swallowed here, so the row keeps being
        /// processed and the calling formatter returns its empty result.
        /// </summary>
        void SendError(object Value, FieldDefinition FD)
        {
            try
            {
                if (ErrorOccurred != null)
                {
                    ErrorOccurred(ActualID, Value, FD);
                }
            }
            catch (Exception ex)
            {
                if (_Log != null)
                {
                    _Log.WriteError(ex, this.GetType().Name, LogWriter.Exceptions.Messages.Handled);
                }
            }
        }
    }
}
