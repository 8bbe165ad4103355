/*
 * COM interface that selects a signing certificate by hash, with a flag for the current user's
 * store, then signs a MappingInstance.
 */
using System;
using System.Runtime.InteropServices;
namespace BELLERIA.Runtime
{
    [Guid("993CD44A-A7E9-444C-A1DC-7749A5ACCEE0")]
    [ComVisible(true)]
    public interface ISignatureInstance
    {
        void SetSignatureCertificate(string certHash, Boolean currentUser);
        void Sign(MappingInstance instance);
    }
}
