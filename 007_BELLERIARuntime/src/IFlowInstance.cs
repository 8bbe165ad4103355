/*
 * Defines the COM interface of a loaded flow, which hands out its mapping instances, reads
 * properties, exports a report file to XML, sets the display language from a language code and
 * returns multi-language info.
 */
using System;
using System.Runtime.InteropServices;

namespace BELLERIA.Runtime
{
    [ComVisible(true)]
    [Guid("F0967844-59DF-42b4-B754-CD78D86A6C9E")]
    public interface IFlowInstance
    {
        /// <summary>
        /// Marshaled as a SAFEARRAY of IUnknown so COM callers receive the MappingInstance objects.
        /// </summary>
        [return: MarshalAs(UnmanagedType.SafeArray,SafeArraySubType=VarEnum.VT_UNKNOWN ,SafeArrayUserDefinedSubType=typeof(MappingInstance))]
        MappingInstance[] GetMappingInstances();
        void Clean();
        String GetProperty(String name);
        string ExportCRToXML(string rptFileName, string inputTextFile); 
        void SetDisplayLanguageUsingB1Language(int p_nLanguageCode);
        MultipleLanguageInfo GetMultiLanguageInfo();
    }
}
