namespace SAP_Datev_AdddOn
{
    /// <summary>
    /// returns the result of the export process
    /// </summary>
    public class ReturnObject
    {
        /// <summary>
        /// True if all done, otherwise false
        /// </summary>
        public bool Result;
        /// <summary>
        /// count of exported records
        /// </summary>
        public int ExportedLines;
        /// <summary>
        /// Name of the subdirectory
        /// </summary>
        public string SubFolder;
    }
}
