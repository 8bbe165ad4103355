using System;
using cscB1CRAddIn.Resources;

namespace cscB1CRAddIn
{
    /// <summary>
    /// Class for CancelException.
    /// </summary>
    public class CancelException : System.Exception
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public CancelException() { }
    }
}
