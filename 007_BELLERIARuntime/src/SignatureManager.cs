/*
 * Chooses the country-specific signer for a SignatureMethod value through a COM-visible manager,
 * and raises SignatureMethodNotFound for any value it does not map.
 */
namespace BELLERIA.Runtime
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Exception for SignatureMethod not found.
    /// </summary>
    public class SignatureMethodNotFound : Exception 
    {
        /// <summary>
        /// The message shows the enum's name, or its number when the value has no defined name.
        /// </summary>
        public SignatureMethodNotFound(SignatureMethod method) 
            : base(string.Format("Invalid signature method! method: {0}", method))
        {
        }
    };

    /// <summary>
    /// Manager for signatures.
    /// </summary>
    [ProgId("BELLERIA.Runtime.SignatureManager.1")]  
    [Guid("009DCFC0-DC5E-4FC7-9950-71B4610C7CA9")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class SignatureManager : ISignatureManager
    {
        /// <summary>
        /// Each call builds a new signer, with nothing cached or shared between calls, and only the
        /// four listed methods are accepted.
        /// </summary>
        public SignatureInstance GetInstance(SignatureMethod method)
        {
            SignatureInstance instance = null;
            if (method == SignatureMethod.SPANISH_ELECTRONIC_DOCUMENT)
            {
                instance = new SignatureInstanceES();
            }
            else if (method == SignatureMethod.COSTA_RICA_ELECTRONIC_DOCUMENT)
            {
                instance = new SignatureInstanceCR();
            }
            else if (method == SignatureMethod.CZECH_EET)
            {
                instance = new SignatureInstanceCZ();
            }
            else if (method == SignatureMethod.MEXICO_CFDI)
            {
                instance = new SignatureInstanceMX();
            }
            else
            {
                throw new SignatureMethodNotFound(method);
            }
            return instance;
        }
    }
}
