using System;
using cscB1CRAddIn.Resources;

namespace cscB1CRAddIn
{
    /// <summary>
    /// Class for PermissionException.
    /// </summary>
    public class PermissionException : System.Exception
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public PermissionException() { }
    }
}
