using System;
using cscB1CRAddIn.Resources;

namespace cscB1CRAddIn
{
    /// <summary>
    /// Class for UnknownException.
    /// </summary>
    public class UnknownException : System.Exception
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public UnknownException(string msg)
            : base(msg) { }
    }
}
