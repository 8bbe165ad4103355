/*
 * Enumerates twelve client data fields, numbered in declared order from 0 (Herkunft) to 11 (WKZ).
 */
namespace SAP_Datev_AdddOn
{
    internal enum ClientDataFields
    {
        Herkunft = 0,
        Beraternummer,
        Mandantennummer,
        Wirtschaftsjahrbeginn,
        Sachkontennummernlaenge,
        DatumVon,
        DatumBis,
        Bezeichnung,
        Buchungstyp,
        Rechnungslegungszweck,
        Festschreibung,
        WKZ
    }
}
