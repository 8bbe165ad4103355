using System.IO;

namespace BELLERIA.Runtime
{
    /// <summary>
    /// Stored packages and trace configurations are TripleDES encrypted. The key is not part of this
    /// runtime, so every encrypted input is refused; unpacked packages load through
    /// FlowManager.GetInstance(XmlReader, PackageHelper).
    /// </summary>
    public static class TripleDESCryptoHelper
    {
        public static byte[] DecryptFromFile(string filePath)
        {
            if (!File.Exists(filePath))
            {
                throw new FlowRunTimeException("The package file does not exist: " + filePath);
            }
            using (Stream s = File.OpenRead(filePath))
            {
                return DecryptFromStream(s);
            }
        }

        public static byte[] DecryptFromStream(Stream stream)
        {
            throw new FlowRunTimeException("The package is encrypted and this runtime holds no key to decrypt it; load the unpacked package instead.");
        }
    }
}
