using System;

namespace SAP_Datev_AdddOn
{
    /// <summary>
    /// Five members with the values 0 to 4, declared in numbering order.
    /// </summary>
    public enum Dimensions
    {
        Dimension1,
        Dimension2,
        Dimension3,
        Dimension4,
        Dimension5
    }

    /// <summary>
    /// Selects which document date an export is based on.
    /// </summary>
    public enum ExportDateType
    {
        Belegdatum,
        Buchungsdatum
    }

    /// <summary>
    /// Listed in rising severity, from Info (0) to Error (2).
    /// </summary>
    public enum InformationLevel
    {
        Info,
        Warning,
        Error
    }

    public enum ExportType
    {
        /// <summary>
        /// Der Datentyp "Debitoren Kreditoren" (Stamm/in_out)
        /// </summary>
        Debitor_Kreditor,

        /// <summary>
        /// Der Datentyp "Kontenbeschriftungen" (Stamm/kst)
        /// </summary>
        Kontenbeschriftung,

        /// <summary>
        /// Buchungsstapel (Belege/buchungsstapel)
        /// </summary>
        Buchungsstapel
    }

    /// <summary>
    /// New is 0, so it is the default when no export mode is set.
    /// </summary>
    public enum TypeOfExport
    {
        /// <summary>
        /// Kompletter Export aller Datensätze
        /// </summary>
        New,

        /// <summary>
        /// Exportiert alle Datensätze, aktualisiert dabei vorhandene Datensätze
        /// </summary>
        Existing,

        /// <summary>
        /// Exportiert nur die Datensätze, die noch nicht exportiert wurden
        /// </summary>
        Delta
    }

    /// <summary>
    /// Declared in the order a task passes through, so the numeric values rise as it advances.
    /// </summary>
    public enum TaskState
    {
        Start,
        Progress,
        Finish
    }
}
