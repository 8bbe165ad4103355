/*
 * Declares three internal enums that classify field formats, file kinds and GoBD export data sets;
 * none sets explicit values, so each starts at 0 in declared order.
 */
namespace SAP_Datev_AdddOn
{
    internal enum FieldType
    {
        Keiner,
        Betrag_Tausender_Dezimal,
        Betrag_Dezimal,
        Betrag,
        Datum_TTMMJJJJ,
        Datum_TTMM,
        Text,
        Text_CRLF,
        Sachkonten,
        Sachkonten_DebCred
    }

    internal enum FileType
    {
        Buchungsstapel,
        Wiederkehrende,
        Buchungstextkonstanten,
        Sachkontenbeschriftungen,
        Kontonotizen,
        DebitKreditoren,
        Textschluessel,
        Zahlungsbedingungen,
        DivAdressen,
        VorlageAnlagenbuchfuehrung,
        FilialenAnlagenbuchfuehrung
    }

    /// <summary>
    /// The members line up, in order, with the seven header arrays in Export_GoBD_HeaderLines, from
    /// Accounts to Suppliers.
    /// </summary>
    internal enum GoBDType
    {
        Accounts,
        DistributionRules,
        Journal,
        ProjectCodes,
        Taxesgroups,
        Customers,
        Suppliers
    }
}
