/*
 * Lists the signature methods and declares the COM interface that returns a SignatureInstance for
 * one of them.
 */
using System;
using System.Runtime.InteropServices;

namespace BELLERIA.Runtime
{
    public enum SignatureMethod
    {
        SPANISH_ELECTRONIC_DOCUMENT,
        COSTA_RICA_ELECTRONIC_DOCUMENT,
        CZECH_EET,
        MEXICO_CFDI,
    }

    [Guid("59DDA447-7CD0-4BF6-8785-843C9791DD01")]
    [ComVisible(true)]
    public interface ISignatureManager
    {
        SignatureInstance GetInstance(SignatureMethod method);
    }

}
