/*
 * Reads the embedded XML texts on demand. Each property opens the manifest resource named by this
 * namespace plus the file name and returns its whole content, reading it again on every access.
 */
namespace IXRENOR.EVBETIX.DatevExtension.Properties
{
    /// <summary>The plug-in's texts: the data definition and the form XML, embedded beside this file.</summary>
    internal static class Resources
    {
        internal static string DataDefinition { get { return Read("DataDefinition.xml"); } }
        internal static string SAPDATEV { get { return Read("SAPDATEV.xml"); } }
        internal static string SAPDATGOBD { get { return Read("SAPDATGOBD.xml"); } }

        private static string Read(string sName)
        {
            using (var oStream = typeof(Resources).Assembly.GetManifestResourceStream("IXRENOR.EVBETIX.DatevExtension.Properties." + sName))
            using (var oReader = new System.IO.StreamReader(oStream))
                return oReader.ReadToEnd();
        }
    }
}
