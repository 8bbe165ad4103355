/*
 * COM view of a validation message: its text, severity number, tree id and exception text.
 */
using System.Runtime.InteropServices;

namespace BELLERIA.Runtime
{
    [ComVisible(true)]
    [Guid("B2B6A2C3-28BB-4288-887F-ADD26337CF35")]
    public interface IValidateMessage
    {
        string GetText();
        int GetSeverity();
        string GetTreeUID();
        string GetExceptionMessage();
    }

}
