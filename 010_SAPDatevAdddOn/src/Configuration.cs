/*
 * Holds the settings and the export plan for a DATEV export from an SAP Business One company.
 * B1Values validates header values in its property setters and reports bad input through its
 * ErrorOccurred event instead of throwing. ExportTypes and its nested Buchungsstapel record which
 * data sets the user selected. Types.GenerateTypes turns those choices into SingleType entries,
 * each with an SQL query built from resource templates and adjusted for HANA or SQL Server. It
 * then reads the embedded Config resource to attach numbered field definitions to each entry and
 * builds their ordered Description arrays.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Globalization;
using System.Reflection;
using SAPbobsCOM;

namespace SAP_Datev_AdddOn
{
    public class Configuration
    {
        /// <summary>
        /// Validates export header values in its setters. A rejected value raises ErrorOccurred,
        /// and the setter either leaves the field empty or keeps its previous value, depending on
        /// the property.
        /// </summary>
        public class B1Values
        {
            /// <summary>
            /// Carries the run type (New or Delta), which GenerateTypes reads when it builds the
            /// posting-batch query, so it must be set before that call.
            /// </summary>
            public Configuration.RunConfiguration ExportConfiguration;

            string _Beraternummer;
            string _Mandantennummer;
            string _Herkunft = "B1";
            string _Sachkontennummernlaenge;
            string _Stapelbezeichnung;
            string _Buchungstyp = "1";
            string _Rechnungslegungszweck = "0";
            string _Festschreibung = "0";
            string _WKZ;
            string _DatevInterim;


            public event Action<string, string> ErrorOccurred;

            /// <summary>
            /// Numeric copy of Sachkontennummernlaenge, written by that setter and read by
            /// DatevIterim to check the expected length; 0 means no usable length has been parsed
            /// yet.
            /// </summary>
            int _SachkontennummernlaengeAsInt = 0;

            public Dimensions ExportDimension = Dimensions.Dimension1;

            private System.DateTime _Wirtschaftsjahrbeginn;
            public System.DateTime Wirtschaftsjahrbeginn
            {
                get
                {
                    return this._Wirtschaftsjahrbeginn;
                }
                set
                {
                    this._Wirtschaftsjahrbeginn = value;
                }
            }

            private System.DateTime _DatumVon;
            public System.DateTime DatumVon
            {
                get
                {
                    return this._DatumVon;
                }
                set
                {
                    this._DatumVon = value;
                }
            }

            private System.DateTime _DatumBis;
            public System.DateTime DatumBis
            {
                get
                {
                    return this._DatumBis;
                }
                set
                {
                    this._DatumBis = value;
                }
            }

            private ExportDateType _ExportDatumstyp;
            public ExportDateType ExportDatumstyp
            {
                get
                {
                    return this._ExportDatumstyp;
                }
                set
                {
                    this._ExportDatumstyp = value;
                }
            }

            public string Herkunft
            {
                get
                {
                    return this._Herkunft;
                }
                set
                {
                    // The field is cleared first, so a rejected value leaves an empty string
                    // rather than the previous one.
                    this._Herkunft = string.Empty;
                    if (value.Length <= 2)
                        this._Herkunft = value;
                    else
                        SendError("Herkunft", "Falsche Länge. Erwartet max. = 2");
                }
            }

            public string Beraternummer
            {
                get
                {
                    return this._Beraternummer;
                }
                set
                {
                    // Cleared first, so an invalid value leaves an empty string. For example,
                    // "1234567" is kept, "12345678" fails the length check and "12a" fails the
                    // digit check.
                    this._Beraternummer = string.Empty;
                    if (value.Length <= 7)
                    {
                        int iValue;
                        if (int.TryParse(value, out iValue))
                            this._Beraternummer = value;
                        else
                            SendError("Beraternummer", "Darf nur Ziffern enthalten.");
                    }
                    else
                        SendError("Beraternummer", "Falsche Länge. Erwartet max. = 7");
                }
            }

            public string Mandantennummer
            {
                get
                {
                    return this._Mandantennummer;
                }
                set
                {
                    // Same pattern as Beraternummer, with a maximum of 5 characters: "10001" is
                    // kept, "100001" is rejected.
                    this._Mandantennummer = string.Empty;
                    if (value.Length <= 5)
                    {
                        int iValue;
                        if (int.TryParse(value, out iValue))
                            this._Mandantennummer = value;
                        else
                            SendError("Mandantennummer", "Darf nur Ziffern enthalten.");
                    }
                    else
                        SendError("Mandantennummer", "Falsche Länge. Erwartet max. = 5");
                }
            }
            

            public string Sachkontennummernlaenge
            {
                get
                {
                    return this._Sachkontennummernlaenge;
                }
                set
                {
                    this._Sachkontennummernlaenge = string.Empty;
                    // TryParse writes the parsed number straight into the shared int field, and on
                    // failure sets it to 0. After a non-numeric value, DatevIterim therefore
                    // refuses all input until a number is set again.
                    if (int.TryParse(value, out this._SachkontennummernlaengeAsInt))
                    {
                        // Accepted range is 4 to 9 inclusive, for example "4" or "8". The string
                        // field stays empty otherwise.
                        if (this._SachkontennummernlaengeAsInt >= 4 && this._SachkontennummernlaengeAsInt <= 9)
                            this._Sachkontennummernlaenge = value;
                        else
                            SendError("Sachkontennummernlaenge", "Falsche Länge. Erwartet zwischen 4 und 9");
                    }
                    else
                        SendError("Sachkontennummernlaenge", "Darf nur aus einer Ziffer bestehen.");
                }
            }

            public string Bezeichnung
            {
                get
                {
                    return this._Stapelbezeichnung;
                }
                set
                {
                    // Unlike the other setters, this one raises no error; the value is only passed
                    // through CutString with a limit of 30.
                    this._Stapelbezeichnung = new Functions().CutString(value, 30);
                }
            }

            public string Buchungstyp
            {
                get
                {
                    return this._Buchungstyp;
                }
                set
                {
                    // Unlike Herkunft and the number setters, this setter does not clear the
                    // field, so a rejected value keeps the previous one (initially "1").
                    int iValue;
                    if (int.TryParse(value, out iValue))
                    {
                        if (iValue == 1 || iValue == 2)
                            this._Buchungstyp = value;
                        else
                            SendError("Buchungstyp", "Falscher Wert. Erwartet 1 oder 2");
                    }
                    else
                        SendError("Buchungstyp", "Darf nur aus einer Ziffer bestehen.");
                }
            }

            public string Rechnungslegungszweck
            {
                get
                {
                    return this._Rechnungslegungszweck;
                }
                set
                {
                    int iValue;
                    if (int.TryParse(value, out iValue))
                    {
                        // Only these seven codes are accepted; a rejected value keeps the previous
                        // one, initially "0".
                        int[] iAllowed = new int[7] { 0, 50, 30, 64, 40, 11, 12 };
                        if (iAllowed.Contains(iValue))
                            this._Rechnungslegungszweck = value;
                        else
                            SendError("Rechnungslegungszweck", "Falscher Wert.");
                    }
                    else
                        SendError("Rechnungslegungszweck", "Darf nur aus einer Ziffer bestehen.");
                }
            }

            public string Festschreibung
            {
                get
                {
                    return this._Festschreibung;
                }
                set
                {
                    int iValue;
                    if (int.TryParse(value, out iValue))
                    {
                        // Rejected values keep the previous value, initially "0".
                        if (iValue == 0 || iValue == 1)
                            this._Festschreibung = value;
                        else
                            SendError("Festschreibung", "Falscher Wert. Erwartet 0 oder 1");
                    }
                    else
                        SendError("Festschreibung", "Darf nur aus einer Ziffer bestehen.");
                }
            }

            public string WKZ
            {
                get
                {
                    return this._WKZ;
                }
                set
                {
                    // Must be exactly 3 characters. A rejected value keeps the previous one, which
                    // is null until a valid value is set.
                    if (value.Length == 3)
                        this._WKZ = value;
                    else
                        SendError("Währungskennzeichen", "Falsche Länge. Erwartet 3");
                }
            }

            public string DatevIterim
            {
                get
                {
                    return this._DatevInterim;
                }
                set
                {
                    // Order matters: Sachkontennummernlaenge has to be set before this property,
                    // because the value's length is checked against it.
                    if (this._SachkontennummernlaengeAsInt == 0)
                        SendError("DATEV-Iterim", "Erst Sachkontennummernlänge setzten!");
                    else
                    {
                        // For example, with Sachkontennummernlaenge "4", "1590" is accepted and
                        // "15900" is rejected with the message "Erwartet 4".
                        if (value.Length == this._SachkontennummernlaengeAsInt)
                            this._DatevInterim = value;
                        else
                            SendError("DATEV-Iterim", string.Format("Falsche Länge. Erwartet {0}", this._SachkontennummernlaengeAsInt));
                    }
                }
            }

            /// <summary>
            /// Raises ErrorOccurred with the property label and message. With no subscriber,
            /// rejected input is dropped without any notice.
            /// </summary>
            private void SendError(string Type, string Msg)
            {
                if (this.ErrorOccurred != null) this.ErrorOccurred(Type, Msg);
            }
        }

        /// <summary>
        /// Identifies an export run by its type and ID. DeltaOfRunID is not set by the constructor.
        /// </summary>
        public class RunConfiguration
        {
            internal TypeOfExport RunType;
            internal string RunID;
            internal string DeltaOfRunID;

            public RunConfiguration(TypeOfExport Typ, string ID)
            {
                this.RunType = Typ;
                this.RunID = ID;
            }
        }

        public class ExportTypes
        {
            public bool Debitoren = false;
            public bool Kreditoren = false;
            public bool Kontobeschriftungen = false;
            public Buchungsstapel Stapeldetails = null;

            /// <summary>
            /// Records which posting groups are selected. AnyThing turns true as soon as any flag
            /// is set to true, and nothing here sets it back to false.
            /// </summary>
            public class Buchungsstapel
            {
                private bool _Everything = false;
                internal bool All
                {
                    get
                    {
                        return _Everything;
                    }
                    set
                    {
                        _Everything = value;
                        if (value)
                            AnyThing = true;
                    }
                }

                private bool _Ausgang = false;
                internal bool AusgangAll
                {
                    get
                    {
                        return _Ausgang;
                    }
                    set
                    {
                        _Ausgang = value;
                        if (value)
                            AnyThing = true;
                    }
                }

                private bool _Eingang = false;
                internal bool EingangAll
                {
                    get
                    {
                        return _Eingang;
                    }
                    set
                    {
                        _Eingang = value;
                        if (value)
                            AnyThing = true;
                    }
                }

                private bool _MEJE = false;
                internal bool ManuelleJournalEinträgeAll
                {
                    get
                    {
                        return _MEJE;
                    }
                    set
                    {
                        _MEJE = value;
                        if (value)
                            AnyThing = true;
                    }
                }

                internal bool AnyThing = false;

                public Buchungsstapel(bool Alles)
                {
                    // The single-flag form sets only All; the Ausgang, Eingang and manual-entry
                    // flags stay false.
                    All = Alles;
                }

                public Buchungsstapel(bool Ausgang, bool Eingang, bool ManuelleJE)
                {
                    AusgangAll = Ausgang;
                    EingangAll = Eingang;
                    ManuelleJournalEinträgeAll = ManuelleJE;

                    // When all three groups are chosen, All is also set. GenerateTypes then adds
                    // no TransType filter.
                    if (AusgangAll == true && EingangAll == true && ManuelleJournalEinträgeAll == true)
                        All = true;
                }
            }
        }

        /// <summary>
        /// Each instance reads its name, version and directory by reflection from the executing
        /// assembly when it is constructed.
        /// </summary>
        internal class Assembly
        {
            public string ModuleName = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;
            public string Version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            public string AssemblyPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
        }

        internal class File
        {
            public CultureInfo CultureDE = CultureInfo.CreateSpecificCulture("de-DE");
            public CultureInfo CultureUS = CultureInfo.CreateSpecificCulture("en-US");
            public System.Text.Encoding FileFormat = System.Text.Encoding.GetEncoding(1252); // 1252 = Latin-1-Zeichensatz (Westeuropa)

        }

        /// <summary>
        /// Builds the SingleType entries for one export. Errors are written to the optional log and
        /// reported through the Error event, and are not rethrown.
        /// </summary>
        internal class Types
        {
            internal LogWriter _Log;

            public event Action<string, string> Error;

            internal SingleType Debitoren_Kreditoren = null;
            internal SingleType Kontobeschriftungen = null;
            internal SingleType Buchungsstapel = null;
            internal bool ExportRequired = false;

            /// <summary>
            /// Only the reference passed in is stored; a null LogWriter is allowed, because every
            /// logging call checks for null.
            /// </summary>
            internal Types(ref LogWriter Log)
            {
                this._Log = Log;
            }

            /// <summary>
            /// Each data set is built inside its own try block, so one failure leaves only that
            /// entry null while the others are still created. Read runs at the end in every case.
            /// </summary>
            internal void GenerateTypes(ExportTypes Types, B1Values GUI_Values, ref Company COMP, bool IsOldDataConvert = false)
            {
                if (Types.Debitoren || Types.Kreditoren)
                {
                    try
                    {
                        // Collects quoted partner-type codes: with both flags set, the joined list
                        // is "'C','S'", which fills placeholder {0} of the HANA_BP or SQL_BP
                        // template.
                        List<string> iCustomerSuppliers = new List<string>();
                        if (Types.Debitoren)
                            iCustomerSuppliers.Add("'C'");

                        if (Types.Kreditoren)
                            iCustomerSuppliers.Add("'S'");

                        string iBPQuery = string.Empty;
                        if (COMP.DbServerType == BoDataServerTypes.dst_HANADB)
                            iBPQuery = string.Format(Properties.Resources.HANA_BP, string.Join(",", iCustomerSuppliers));
                        else
                            iBPQuery = string.Format(Properties.Resources.SQL_BP, string.Join(",", iCustomerSuppliers));

                        this.Debitoren_Kreditoren = new SingleType(new Dictionary<int, FieldDefinition>(), null, FileType.DebitKreditoren, iBPQuery);
                        // Set only after the entry is created successfully, so an exception above
                        // leaves ExportRequired unchanged.
                        ExportRequired = true;
                    }
                    catch (Exception ex)
                    {
                        if(this._Log != null)
                            this._Log.WriteError(ex, this.GetType().Name, LogWriter.Exceptions.Messages.Handled);
                        if (this.Error != null) this.Error("Create_DebitorKreditor", ex.Message);
                    }
                }

                if (Types.Kontobeschriftungen)
                {
                    try
                    {
                        // The account length fills the template's placeholder. For HANA every
                        // occurrence of the text "LEN" is then replaced with "LENGTH".
                        string iGLQuery = string.Format(Properties.Resources.SQL_KB, GUI_Values.Sachkontennummernlaenge);
                        if (COMP.DbServerType == BoDataServerTypes.dst_HANADB)
                            iGLQuery = iGLQuery.Replace("LEN", "LENGTH");
                        this.Kontobeschriftungen = new SingleType(new Dictionary<int, FieldDefinition>(), null, FileType.Sachkontenbeschriftungen, iGLQuery);
                        ExportRequired = true;
                    }
                    catch (Exception ex)
                    {
                        if (this._Log != null)
                            this._Log.WriteError(ex, this.GetType().Name, LogWriter.Exceptions.Messages.Handled);
                        if (this.Error != null) this.Error("Create_Kontobeschriftungen", ex.Message);
                    }
                }

                if (Types.Stapeldetails != null && Types.Stapeldetails.AnyThing)
                {
                    try
                    {
                        string iBSquery = null;

                        #region not u_convert
                        if (!IsOldDataConvert)
                        {
                            // Selects the date column the period filter applies to: TaxDate by
                            // default, or RefDate when the export date type is Buchungsdatum.
                            string iTime = "TaxDate";
                            if (GUI_Values.ExportDatumstyp == ExportDateType.Buchungsdatum)
                                iTime = "RefDate";

                            string iTransType = string.Empty;
                            List<string> iTypesOfTrans = new List<string>();
                            // When All is set no codes are collected, so iTransType stays empty
                            // and no TransType filter is added.
                            if (!Types.Stapeldetails.All)
                            {
                                if (Types.Stapeldetails.AusgangAll)
                                {
                                    iTypesOfTrans.Add("13");
                                    iTypesOfTrans.Add("14");
                                }

                                if (Types.Stapeldetails.EingangAll)
                                {
                                    iTypesOfTrans.Add("18");
                                    iTypesOfTrans.Add("19");
                                }

                                if (Types.Stapeldetails.ManuelleJournalEinträgeAll)
                                {
                                    iTypesOfTrans.Add("30");
                                }
                            }

                            // For example, with Ausgang and manual entries chosen, this produces "
                            // AND T0.\"TransType\" IN (13,14,30)".
                            if (iTypesOfTrans.Count > 0)
                                iTransType = string.Format(" AND T0.\"TransType\" IN ({0})", string.Join(",", iTypesOfTrans));

                            if (GUI_Values.ExportConfiguration.RunType == TypeOfExport.New)
                            {
                                string SQL_BS_Entries = Properties.Resources.SQL_BS_Entries;
                                // Both period bounds are formatted as yyyyMMdd, for example
                                // 20240131, and fill placeholders {1} and {2} after the date
                                // column.
                                iBSquery = string.Format(SQL_BS_Entries, iTime, GUI_Values.DatumVon.ToString("yyyyMMdd"), GUI_Values.DatumBis.ToString("yyyyMMdd"), iTransType);
                            }

                            if (GUI_Values.ExportConfiguration.RunType == TypeOfExport.Delta)
                            {
                                string SQL_BS_Entries_Delta = Properties.Resources.SQL_BS_Entries_Delta;

                                // The delta template is adjusted for HANA by replacing every
                                // "ISNULL" with "IFNULL".
                                if (COMP.DbServerType == BoDataServerTypes.dst_HANADB)
                                    SQL_BS_Entries_Delta = SQL_BS_Entries_Delta.Replace("ISNULL", "IFNULL");

                                iBSquery = string.Format(SQL_BS_Entries_Delta, iTime, GUI_Values.DatumVon.ToString("yyyyMMdd"), GUI_Values.DatumBis.ToString("yyyyMMdd"), iTransType);
                            }
                        }
                        #endregion

                        // The query is still null here when IsOldDataConvert is true, or when the
                        // run type is neither New nor Delta.
                        this.Buchungsstapel = new SingleType(new Dictionary<int, FieldDefinition>(), null, FileType.Buchungsstapel, iBSquery);
                        ExportRequired = true;
                    }
                    catch (Exception ex)
                    {
                        if (this._Log != null)
                            this._Log.WriteError(ex, this.GetType().Name, LogWriter.Exceptions.Messages.Handled);
                        if (this.Error != null) this.Error("Create_Buchungsstapel", ex.Message);
                    }
                }

                this.Read();
            }

            /// <summary>
            /// Runs after the entries are created: it adds the field definitions from the Config
            /// resource to each entry that exists, then builds each entry's Description in
            /// field-number order.
            /// </summary>
            private void Read()
            {
                try
                {
                    Assembly AssemblyValues = new Assembly();
                    // Carriage returns are removed before splitting on '\n', so files with CRLF
                    // and LF line endings give the same lines.
                    string[] iLines = Properties.Resources.Config.Replace("\r", "").Split('\n');

                    foreach (string Line in iLines)
                    {
                        if (string.IsNullOrWhiteSpace(Line)) continue;
                        // Blank lines are skipped above, so every line here has at least one
                        // character. Lines starting with '#' are comments.
                        if (Line.Substring(0, 1) == "#") continue;

                        this.CreateListOfFieled(Line);
                    }

                    if (this.Debitoren_Kreditoren != null)
                        Sort(this.Debitoren_Kreditoren.Values, out this.Debitoren_Kreditoren.Description);

                    if (this.Kontobeschriftungen != null)
                        Sort(this.Kontobeschriftungen.Values, out this.Kontobeschriftungen.Description);

                    if (this.Buchungsstapel != null)
                        Sort(this.Buchungsstapel.Values, out this.Buchungsstapel.Description);

                }
                catch (Exception ex)
                {
                    if(this._Log != null)
                        this._Log.WriteError(ex, this.GetType().Name, LogWriter.Exceptions.Messages.Handled);
                    if (this.Error != null) this.Error(this.GetType().Name, ex.Message);
                }
            }

            /// <summary>
            /// Description is nulled first, so if ordering fails the entry keeps a null
            /// Description. Otherwise it lists FName values in ascending key order, for example
            /// keys 3, 1, 2 give the names of 1, 2, 3.
            /// </summary>
            private void Sort(Dictionary<int, FieldDefinition> Dict, out string[] Description)
            {
                Description = null;

                try
                {
                    var Temp = from row in Dict
                               orderby row.Key
                               select row.Value.FName;
                    Description = Temp.ToArray();
                }
                catch (Exception ex)
                {
                    if (this._Log != null)
                        this._Log.WriteError(ex, this.GetType().Name, LogWriter.Exceptions.Messages.Handled);
                    if (this.Error != null) this.Error(this.GetType().Name, ex.Message);
                }
            }

            /// <summary>
            /// Expects semicolon-separated lines whose first column is the record type (GP, KB or
            /// BS). The whole array is handed to FieldDefinition.
            /// </summary>
            private void CreateListOfFieled(string Line)
            {
                try
                {
                    string[] lineValues = Line.Split(';');

                    // The definition is built before the type is checked, so every non-comment
                    // line is parsed even when its data set was not selected.
                    FieldDefinition myField = new FieldDefinition(lineValues);
                    int iFNummer = myField.FNummer;

                    switch (lineValues[0])
                    {
                        case "GP":
                            // Dictionary.Add throws on a repeated field number. The catch below
                            // reports it, that line is skipped, and Read continues with the next
                            // line.
                            if (this.Debitoren_Kreditoren != null)
                                this.Debitoren_Kreditoren.Values.Add(iFNummer, myField);
                            break;

                        case "KB":
                            if (this.Kontobeschriftungen != null)
                                this.Kontobeschriftungen.Values.Add(iFNummer, myField);
                            break;

                        case "BS":
                            if (this.Buchungsstapel != null)
                                this.Buchungsstapel.Values.Add(iFNummer, myField);
                            break;

                        // Lines with any other record type are ignored.
                        default:
                            break;
                    }
                }
                catch (Exception ex)
                {
                    if (this._Log != null)
                        this._Log.WriteError(ex, this.GetType().Name, LogWriter.Exceptions.Messages.Handled);
                    if (this.Error != null) this.Error(this.GetType().Name, ex.Message);
                }
            }

            /// <summary>
            /// One export data set: the field definitions keyed by field number, their ordered
            /// names, the file type and the query that supplies the rows. RecordCount starts at 0
            /// and is not changed in this class.
            /// </summary>
            internal class SingleType
            {
                internal Dictionary<int, FieldDefinition> Values;
                internal string[] Description;
                internal FileType Type;
                internal string SQLQuery;
                internal int RecordCount = 0;

                internal SingleType(Dictionary<int, FieldDefinition> Definition, string[] Desc, FileType TypeOfFile, string Query)
                {
                    this.Values = Definition;
                    this.Description = Desc;
                    this.Type = TypeOfFile;
                    this.SQLQuery = Query;
                }

            }
        }
    }
}
