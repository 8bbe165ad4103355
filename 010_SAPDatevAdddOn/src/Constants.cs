namespace SAP_Datev_AdddOn
{
    /// <summary>
    /// Constants shared by the export classes.
    /// </summary>
    internal static class Constants
    {
        /// <summary>
        /// How a logged error is classified; the value is the stack frame that WriteError names.
        /// </summary>
        internal enum LogErrorClassificationC
        {
            /// <summary>An exception caught in the method that logs it.</summary>
            ExceptionOccurred = 2
        }
    }
}
