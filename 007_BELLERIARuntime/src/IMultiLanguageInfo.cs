/*
 * COM interface for translation lookups: which language codes have text for the menu or for a
 * parameter given by source id and name, and the text for one code.
 */
using System.Runtime.InteropServices;

namespace BELLERIA.Runtime
{
    [ComVisible(true)]
    [Guid("3EB5D27B-7C5D-4A17-A777-599BCA029BE8")]
    public interface IMultiLanguageInfo
    {
        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_INT)]
        int[] GetTranslatedLanguagedCodeForMenu();
        string GetTranslatedTextForMenu(int p_b1LanguageCode);
        int[] GetTranslatedLanguagedCodeForSCParameter(string p_SourceId, string p_ParameterName);
        string GetTranslationTextForSCParameter(int p_b1LanguageCode, string p_SourceId, string p_ParameterName);
    }
}
