/*
 * Builds the settings for one GoBD export from a GoBDType: a tab-separated column header line, the
 * query text read from the project resources, and a fixed output file name. The constructor sets
 * everything, and the properties have private setters, so an instance does not change after it is
 * built. ExportDirectory is stored exactly as passed. A type with no matching case keeps empty
 * HeaderLine and Query and a null FileName.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using SAP_Datev_AdddOn.Properties;

namespace SAP_Datev_AdddOn
{
    internal class GoBD_ExportSet
    {
        /// <summary>
        /// Column captions for each export type, each starting with a "#" column. They are joined
        /// with tabs in the constructor to form HeaderLine.
        /// </summary>
        private string[] _GOBD_Accounts = new[] { "#", "Konto Code", "Kontoname", "Kontokategorie", "Kontowährung" };
        private string[] _GOBD_DistributionRules = new[] { "#", "Auft.Code", "Auft.Name", "Kostenstellen Code", "Prozent", "Prozent Max", "Direkt" };
        /// <summary>
        /// The journal header has 22 columns.
        /// </summary>
        private string[] _GOBD_Journal = new[]{"#","Transaktionsnummer","Zeilen Nr. JE",
            "Quellzeile","GP/Kontocode","Abstimmkonto","Originalbelegtyp",
            "Originalbeleg Nr.","Buchungsdatum","Erstellungsdatum","Belegdatum","Zeilendetails","Sollbetrag","Habenbetrag",
            "Steuerkz","Basisbetrag","Gegenkonto","Abstimmungsdatum","Periodencode","Ausgleichsbuchung","Manuelle Transaktion sperren","Aufteilungsregel"};
        private string[] _GOBD_ProjectCodes = new[] { "#", "Projekt Code", "Projekt Name" };
        private string[] _GOBD_Taxesgroups = new[] { "#", "Code", "Name", "Gueltig ab", "Prozentsatz", "EU",
            "ErwerbRueckbuchung", "Steuerkonto", "Erwerbsteuerkonto","Nicht abzugsf Kto" };
        /// <summary>
        /// Customers and suppliers use identical caption lists, but each is kept in its own array.
        /// </summary>
        private string[] _GODB_Customers = new[] { "#", "GP-Code", "GP-Name", "Fremdspr. Name", "Straße", "Länderkennzeichen", "Postleitzahl", "Ort", "UID Nr." };
        private string[] _GODB_Suppliers = new[] { "#", "GP-Code", "GP-Name", "Fremdspr. Name", "Straße", "Länderkennzeichen", "Postleitzahl", "Ort", "UID Nr." };

        internal GoBDType ExportType;
        internal string ExportDirectory;
        internal string HeaderLine { get; private set; }
        internal string Query { get; private set; }
        internal string FileName { get; private set; }

        /// <summary>
        /// Chooses header, query and file name in one switch on Type.
        /// </summary>
        internal GoBD_ExportSet(string Directory, GoBDType Type)
        {
            ExportDirectory = Directory;
            ExportType = Type;
            // FileName gets no default here, so it is still null when no case matches.
            HeaderLine = string.Empty;
            Query = string.Empty;

            switch (ExportType)
            {
                
                case GoBDType.Accounts:
                    // For example, the five account captions give "#\tKonto
                    // Code\tKontoname\tKontokategorie\tKontowährung": four tabs, five columns.
                    HeaderLine = string.Join("\t", _GOBD_Accounts);
                    Query = Properties.Resources.GOBD_Accounts;
                    // The prefixes 01 to 07 run customers, suppliers, accounts, journal, tax
                    // groups, distribution rules, projects, so sorting the files by name gives
                    // that order.
                    FileName = "03_GoBD_Abfrage_Kontodetails.txt";
                    break;

                case GoBDType.DistributionRules:
                    HeaderLine = string.Join("\t", _GOBD_DistributionRules);
                    Query = Properties.Resources.GOBD_DistributionRules;
                    FileName = "06_GoBD_Abfrage_Kostenstellendetails.txt";
                    break;

                case GoBDType.Journal:
                    HeaderLine = string.Join("\t", _GOBD_Journal);
                    Query = Properties.Resources.GOBD_Journal;
                    FileName = "04_GoBD_Abfrage_Journalbuchungen.txt";
                    break;

                case GoBDType.ProjectCodes:
                    HeaderLine = string.Join("\t", _GOBD_ProjectCodes);
                    Query = Properties.Resources.GOBD_ProjectCodes;
                    FileName = "07_GoBD_Abfrage_Projektdetails.txt";
                    break;

                case GoBDType.Taxesgroups:
                    HeaderLine = string.Join("\t", _GOBD_Taxesgroups);
                    Query = Properties.Resources.GOBD_Taxesgroups;
                    FileName = "05_GoBD_Abfrage_Steuergruppendetails.txt";
                    break;

                case GoBDType.Customers:
                    HeaderLine = string.Join("\t", _GODB_Customers);
                    // The customer and supplier resources are spelled GODB, matching their array
                    // names.
                    Query = Properties.Resources.GODB_Customers;
                    FileName = "01_GoBD_Abfrage_Kundendaten.txt";
                    break;

                case GoBDType.Suppliers:
                    HeaderLine = string.Join("\t", _GODB_Suppliers);
                    Query = Properties.Resources.GODB_Suppliers;
                    FileName = "02_GoBD_Abfrage_Lieferantendaten.txt";
                    break;

            }
        }
    }
}
