/*
 * Declares the COM interfaces for a mapping instance and an XML tree instance. A mapping instance
 * lists its tree instances, takes an output path, executes with validation, optionally through a
 * temp file and a SignatureInstance, and returns ValidateMessage arrays. A tree instance reports
 * its type and id and takes content from bytes, a file path or a placeholder index file.
 */
using System;
using System.Runtime.InteropServices;

namespace BELLERIA.Runtime
{
    [Guid("B34FB0C9-8B03-4ce0-A88E-8301B653E4DE")]
    [ComVisible(true)]
    public interface IMappingInstance
    {
        /// <summary>
        /// Array results are marshaled as SAFEARRAYs of IUnknown so COM callers receive the .NET
        /// objects.
        /// </summary>
        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_UNKNOWN, SafeArrayUserDefinedSubType = typeof(XMLTreeInstance))]
        XMLTreeInstance[] GetTreeInstances();
        string GetOutputTempFilePath();
        void SetOutputPath(string path);

        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_UNKNOWN, SafeArrayUserDefinedSubType = typeof(ValidateMessage))]
        ValidateMessage[] ExecuteAndValidate();

        /// <summary>
        /// The Ex form also takes the temp file flag and a SignatureInstance.
        /// </summary>
        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_UNKNOWN, SafeArrayUserDefinedSubType = typeof(ValidateMessage))]
        ValidateMessage[] ExecuteAndValidateEx(Boolean useTempFile, SignatureInstance signInstance);

        string GetOutputProperty(string name);
    }

    [Guid("5A774451-4DE4-4108-A716-A4B96278CABF")]
    [ComVisible(true)]
    public interface IXMLTreeInstance
    {
        int GetTreeType();
        string GetRptTempFilePath();

        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_UNKNOWN, SafeArrayUserDefinedSubType = typeof(ValidateMessage))]
        ValidateMessage[] SetContent(byte[] XMLfile, Boolean skipInputValidation);

        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_UNKNOWN, SafeArrayUserDefinedSubType = typeof(ValidateMessage))]
        ValidateMessage[] SetContentFromFilePath(string XMLfilePath, bool skipInputValidation);

        string GetId();

        string GetProperty(String name);

        /// <summary>
        /// Unlike the other array results here, this one has no MarshalAs attribute, so default
        /// array marshaling applies for COM callers.
        /// </summary>
        ValidateMessage[] SetContentFilePath(string file);

        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_UNKNOWN, SafeArrayUserDefinedSubType = typeof(ValidateMessage))]
        ValidateMessage[] SetContentWithPlaceHolder(string indexFile);

        Boolean UseHeavyData();
    }
}
