/*
 * Builds the 31-field header row that goes ahead of an export file, returned as an array of
 * strings with one entry per header column. Create fills the common leading fields from constants,
 * the current time and the passed configuration values. It fills the trailing fields from the
 * configuration only for a booking batch (Buchungsstapel) and leaves them empty for every other
 * file type. The nested HeaderFormat supplies the category, format name and format version for
 * each file type, and CheckField quotes text fields. Exceptions in the constructor, Create and
 * CheckField are caught and written to the optional log instead of being thrown.
 */
using System;

namespace SAP_Datev_AdddOn
{
    /// <summary>
    /// Class for creation of header information
    /// </summary>
    class Export_HeaderLine
    {
        #region Members

        /// <summary>
        /// Overwritten on each Create call with the file type of the header most recently built.
        /// </summary>
        private FileType _TypeOfHeader;

        private string[] _Values = new string[31];

        private LogWriter _Log;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="Log">Log</param>
        internal Export_HeaderLine(ref LogWriter Log)
        {
            // The log is optional; every log call in this class checks for null, so the class also
            // works without one.
            _Log = Log;

            try
            {
                if (_Log != null)
                {
                    // Records the start in the log under the runtime class name, the same source
                    // name the error entries below use.
                    _Log.Write("Start", this.GetType().Name);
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

        #endregion

        #region Internal functions

        /// <summary>
        /// Creating header information for export
        /// </summary>
        /// <param name="TypeOfHeader">Type of header</param>
        /// <param name="Data">Header definition</param>
        /// <returns>Header information</returns>
        internal String[] Create(FileType TypeOfHeader, Configuration.B1Values Data)
        {
            // On success every one of the 31 slots is assigned, though values copied straight from
            // Data may themselves be null; slots not reached before an exception stay null.
            String[] _HeaderInformation = new String[31];

            try
            {
                _TypeOfHeader = TypeOfHeader;

                //Haeder-Informationen aufbauen

                HeaderFormat _HeaderFormat = new HeaderFormat(TypeOfHeader);

                //Zeichenkette "EXTF" / "DTVF"
                _HeaderInformation[0] = CheckField("EXTF", FieldType.Text);

                //Versionsnummer
                _HeaderInformation[1] = "510";

                //Datenkategorie
                _HeaderInformation[2] = _HeaderFormat.Datenkategorie;

                //Formatname
                _HeaderInformation[3] = CheckField(_HeaderFormat.Formatname, FieldType.Text);

                //Formatversion
                _HeaderInformation[4] = _HeaderFormat.Formatversion;

                //Erzeugt am
                _HeaderInformation[5] = DateTime.Now.ToString("yyyyMMddHHmmssfff");

                //Importiert
                _HeaderInformation[6] = string.Empty;

                //Herkunft
                _HeaderInformation[7] = CheckField("DA", FieldType.Text);

                //Exportiert von
                _HeaderInformation[8] = string.Empty;

                //Importiert von
                _HeaderInformation[9] = string.Empty;

                //Beraternummer
                _HeaderInformation[10] = Data.Beraternummer;

                //Mandantennummer
                _HeaderInformation[11] = Data.Mandantennummer;

                //Wirtschaftsjahr
                _HeaderInformation[12] = Data.Wirtschaftsjahrbeginn.ToString("yyyyMMdd");

                //Sachkontenlänge
                _HeaderInformation[13] = Data.Sachkontennummernlaenge;

                int i;
                // Only a booking batch carries the period, description and booking settings in
                // slots 14 to 30, with DatumVon and DatumBis written as 8-digit yyyyMMdd values.
                // The values taken from Data are copied unquoted, unlike the fields that go
                // through CheckField.
                if (TypeOfHeader == FileType.Buchungsstapel)
                {
                    //Datum von
                    _HeaderInformation[14] = Data.DatumVon.ToString("yyyyMMdd");

                    //Datum bis
                    _HeaderInformation[15] = Data.DatumBis.ToString("yyyyMMdd");

                    //Bezeichnung
                    _HeaderInformation[16] = Data.Bezeichnung;

                    //Dikatatkürzel
                    _HeaderInformation[17] = string.Empty;

                    //Buchungstyp
                    _HeaderInformation[18] = Data.Buchungstyp;

                    //Rechnungslegungszweck
                    _HeaderInformation[19] = Data.Rechnungslegungszweck;

                    //Festschreibung
                    _HeaderInformation[20] = Data.Festschreibung;

                    //WKZ
                    _HeaderInformation[21] = Data.WKZ;

                    //Reserviert
                    _HeaderInformation[22] = string.Empty;
                    _HeaderInformation[23] = string.Empty;
                    _HeaderInformation[24] = string.Empty;

                    //Benutereinstellungen
                    _HeaderInformation[25] = string.Empty;
                    _HeaderInformation[26] = string.Empty;
                    _HeaderInformation[27] = string.Empty;
                    _HeaderInformation[28] = string.Empty;
                    _HeaderInformation[29] = string.Empty;

                    //Anwendungsinformation
                    _HeaderInformation[30] = string.Empty;
                }
                else
                {
                    // For every other file type, including one that HeaderFormat does not
                    // recognise, slots 14 to 30 (17 slots) are set to empty strings so the row
                    // still has 31 columns.
                    for (i = 14; i < 31; i++)
                    {
                        _HeaderInformation[i] = string.Empty;
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure, for example Data being null when slot 10 is read, is logged and not
                // rethrown, so the partly filled array is still returned.
                if (_Log != null)
                {
                    _Log.WriteError(ex, this.GetType().Name, LogWriter.Exceptions.Messages.Handled);
                }
            }

            return _HeaderInformation;
        }

        #endregion

        #region Private functions

        /// <summary>
        /// Returns a header value in its output form. For FieldType.Text it doubles each embedded
        /// double quote and then wraps the result in double quotes, so a"b becomes "a""b" and
        /// Buchungsstapel becomes "Buchungsstapel". Any other type falls through the switch and
        /// yields an empty string. A null Value makes Replace throw, which is logged and also
        /// yields an empty string.
        /// </summary>
        private string CheckField(String Value, FieldType Typ)
        {
            string _ReturnValue = string.Empty;

            try
            {
                switch (Typ)
                {
                    case FieldType.Text:
                        _ReturnValue = Value.Replace("\"", "\"\"");
                        _ReturnValue = string.Format("\"{0}\"", _ReturnValue);
                        break;
                }
            }
            catch (Exception ex)
            {
                if (_Log != null)
                {
                    _Log.WriteError(ex, this.GetType().Name, LogWriter.Exceptions.Messages.Handled);
                }
            }

            return _ReturnValue;
        }

        #endregion

        #region HeaderFormat class

        /// <summary>
        /// Class for creating Header Format
        /// </summary>
        internal class HeaderFormat
        {
            internal String Datenkategorie { get; private set; }

            internal String Formatname { get; private set; }

            internal String Formatversion { get; private set; }

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="Typ">Type</param>
            internal HeaderFormat(FileType Typ)
            {
                // The three values start empty and keep that value for any file type the switch
                // does not list, such as FileType.Keiner; Create then writes an empty category and
                // version and a quoted empty name.
                Datenkategorie = string.Empty;
                Formatname = string.Empty;
                Formatversion = string.Empty;

                // Maps each exported file type to its fixed category, format name and format
                // version strings, which Create writes into slots 2, 3 and 4.
                switch (Typ)
                {
                    case FileType.Buchungsstapel:
                        Datenkategorie = "21";
                        Formatname = "Buchungsstapel";
                        Formatversion = "7";
                        break;

                    case FileType.Wiederkehrende:
                        Datenkategorie = "65";
                        Formatname = "Wiederkehrende Buchungen";
                        Formatversion = "2";
                        break;

                    case FileType.Buchungstextkonstanten:
                        Datenkategorie = "67";
                        Formatname = "Buchungstextkonstanten";
                        Formatversion = "1";
                        break;

                    case FileType.Sachkontenbeschriftungen:
                        Datenkategorie = "20";
                        Formatname = "Kontenbeschriftungen";
                        Formatversion = "2";
                        break;

                    case FileType.Kontonotizen:
                        Datenkategorie = "47";
                        Formatname = "Konto-Notizen";
                        Formatversion = "1";
                        break;

                    case FileType.DebitKreditoren:
                        Datenkategorie = "16";
                        Formatname = "Debitoren/Kreditoren";
                        Formatversion = "4";
                        break;

                    case FileType.Textschluessel:
                        Datenkategorie = "44";
                        Formatname = "Textschlüssel";
                        Formatversion = "2";
                        break;

                    case FileType.Zahlungsbedingungen:
                        Datenkategorie = "46";
                        Formatname = "Zahlungsbedingungen";
                        Formatversion = "2";
                        break;

                    case FileType.DivAdressen:
                        Datenkategorie = "48";
                        Formatname = "Diverse Adressen";
                        Formatversion = "2";
                        break;

                    case FileType.VorlageAnlagenbuchfuehrung:
                        Datenkategorie = "63";
                        Formatname = "Anlagenbuchführung - Buchungssatzvorlagen";
                        Formatversion = "1";
                        break;

                    case FileType.FilialenAnlagenbuchfuehrung:
                        Datenkategorie = "62";
                        Formatname = "Anlagenbuchführung - Filialen";
                        Formatversion = "1";
                        break;
                }
            }
        }

        #endregion
    }
}
