using System;
using cscB1CRAddIn.Resources;

namespace cscB1CRAddIn
{
    /// <summary>
    /// Class for NotLoggedOnException.
    /// </summary>
    public class NotLoggedOnException : System.Exception
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public NotLoggedOnException() { }
    }
}
