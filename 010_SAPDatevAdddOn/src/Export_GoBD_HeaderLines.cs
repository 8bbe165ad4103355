/*
 * Holds the German column header rows for seven GoBD export data sets as private string arrays,
 * one for each GoBDType member. Each row begins with a "#" column.
 */
using SAPbobsCOM;

namespace SAP_Datev_AdddOn
{
    class Export_GoBD_HeaderLines
    {
        //  GoBD Export
        string[] GOBD_Accounts = { "#", "Konto Code", "Kontoname", "Kontokategorie", "Kontowährung" };
        string[] GOBD_DistributionRules = { "#", "Auft.Code", "Auft.Name", "Kostenstellen Code", "Prozent", "Prozent Max", "Direkt" };
        /// <summary>
        /// Twenty-one columns including "#"; a column added here changes the width of every journal
        /// header row.
        /// </summary>
        string[] GOBD_Journal = { "#", "Transaktionsnummer", "Zeilen Nr. JE", "GP/Kontocode", "Abstimmkonto", "Originalbelegtyp", "Originalbeleg Nr.", "Buchungsdatum", "Erstellungsdatum", "Belegdatum", "Zeilendetails", "Sollbetrag", "Habenbetrag", "Steuerkz", "Basisbetrag", "Gegenkonto", "Abstimmungsdatum", "Periodencode", "Ausgleichsbuchung", "Manuelle Transaktion sperren", "Aufteilungsregel" };
        string[] GOBD_ProjectCodes = { "#", "Projekt Code", "Projekt Name" };
        string[] GOBD_Taxesgroups = { "#", "Code", "Name", "Gueltig ab", "Prozentsatz", "EU", "ErwerbRueckbuchung", "Steuerkonto", "Erwerbsteuerkonto", "Nicht abzugsf Kto" };
        string[] GODB_Customers = { "#", "GP-Code", "GP-Name", "Fremdspr. Name", "Straße", "Länderkennzeichen", "Postleitzahl", "Ort", "UID Nr." };
        /// <summary>
        /// Same nine columns as the customer row, but it is a separate array, so editing one leaves
        /// the other unchanged.
        /// </summary>
        string[] GODB_Suppliers = { "#", "GP-Code", "GP-Name", "Fremdspr. Name", "Straße", "Länderkennzeichen", "Postleitzahl", "Ort", "UID Nr." }; 

        /// <summary>
        /// Field initializers fill every header array before this empty body runs.
        /// </summary>
        public Export_GoBD_HeaderLines()
        {
        }

        private void Init()
        {
        }
    }
}
