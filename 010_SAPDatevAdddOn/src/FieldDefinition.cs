/*
 * Describes one export field: its number, name, value type, length, decimal places, maximum length
 * and whether it is required. An instance is built either from explicit arguments or from one
 * split definition row. Clear sets -1 and empty sentinels so that unparsed values can be told
 * apart from real ones.
 */
using System;
using System.Linq;

namespace SAP_Datev_AdddOn
{
    /// <summary>
    /// Definition of Fields
    /// </summary>
    class FieldDefinition
    {
        #region Properties

        internal int FNummer { get; private set; }

        internal string FName { get; private set; }

        internal FieldType FTyp { get; private set; }

        internal int FLaenge { get; private set; }

        internal int FNKS { get; private set; }

        internal int FMaxLaenge { get; private set; }

        internal bool FPflicht { get; private set; }

        #endregion

        #region Constructor

        internal FieldDefinition()
        {
            Clear();
        }

        internal FieldDefinition(Int32 Nr, String Name, FieldType Typ, Int32 Laenge, Int32 NKS, Int32 Maximallaenge, Boolean Pflichtfeld = false)
        {
            Clear();
            FNummer = Nr;
            FName = Name;
            FTyp = Typ;
            FLaenge = Laenge;
            FNKS = NKS;
            FMaxLaenge = Maximallaenge;
            FPflicht = Pflichtfeld;
        }

        /// <summary>
        /// Index 0 of the row is ignored; indexes 1 to 7 hold number, name, type code, length,
        /// decimals, maximum length and required flag. For example
        /// {"x","3","Umsatz","B2","13","2","15","Y"} gives number 3, Betrag_Dezimal, length 13, 2
        /// decimals, maximum 15, required. A number that does not parse keeps -1.
        /// </summary>
        internal FieldDefinition(string[] Values)
        {
            // A row with fewer than 8 entries returns before Clear runs, so the properties keep
            // their default values (0, a null name, false) instead of the sentinels.
            if (Values.Count() < 8) { return; }

            Clear();
            Int32 _Value;

            if (Int32.TryParse(Values[1], out _Value))
            {
                FNummer = _Value;
            }

            FName = Values[2];

            // An unlisted type code leaves FTyp at FieldType.Keiner, as set by Clear.
            switch (Values[3])
            {
                case "K1":
                    FTyp = FieldType.Sachkonten;
                    break;

                case "K2":
                    FTyp = FieldType.Sachkonten_DebCred;
                    break;

                case "B1":
                    FTyp = FieldType.Betrag_Tausender_Dezimal;
                    break;

                case "B2":
                    FTyp = FieldType.Betrag_Dezimal;
                    break;

                case "B3":
                    FTyp = FieldType.Betrag;
                    break;

                case "D1":
                    FTyp = FieldType.Datum_TTMMJJJJ;
                    break;

                case "D2":
                    FTyp = FieldType.Datum_TTMM;
                    break;

                case "T1":
                    FTyp = FieldType.Text;
                    break;

                case "T2":
                    FTyp = FieldType.Text_CRLF;
                    break;
            }

            if (Int32.TryParse(Values[4], out _Value))
            {
                FLaenge = _Value;
            }

            if (Int32.TryParse(Values[5], out _Value))
            {
                FNKS = _Value;
            }

            if (Int32.TryParse(Values[6], out _Value))
            {
                FMaxLaenge = _Value;
            }

            // Only Y, in either case, marks the field as required.
            if (Values[7].ToUpper() == "Y")
            {
                FPflicht = true;
            }
        }

        private void Clear()
        {
            FNummer = -1;
            FName = String.Empty;
            FTyp = FieldType.Keiner;
            FLaenge = -1;
            FNKS = -1;
            FMaxLaenge = -1;
            FPflicht = false;
        }

        #endregion
    }
}
