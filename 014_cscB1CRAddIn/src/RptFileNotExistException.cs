using System;
using System.Data;
using System.Text;
using cscB1CRAddIn.Resources;

namespace cscB1CRAddIn
{
    /// <summary>
    /// Class for RptFileNotExistException.
    /// </summary>
    public class RptFileNotExistException : System.Exception
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public RptFileNotExistException()
            : base(TranslatorResource.Instance.GetString("EXP_RPTNotFound")) { }
    }
}
