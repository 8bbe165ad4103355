// Stand-in for the ERP's data API (Interop.SAPbobsCOM.dll): the DATEV engine (010) walks a row's fields with foreach.
using System.Collections.Generic;

namespace SAPbobsCOM
{
    /// <summary>Lets foreach walk the fields of a row, in column order, as the data API's Fields collection allows.</summary>
    public static class FieldsEnumeration
    {
        public static IEnumerator<Field> GetEnumerator(this Fields oFields)
        {
            for (int i = 0; i < oFields.Count; i++) yield return oFields.Item(i);
        }
    }
}
