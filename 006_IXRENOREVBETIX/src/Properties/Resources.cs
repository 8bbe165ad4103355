/*
 * Supplies the framework's form XML from resources embedded in the assembly; each property reads
 * its resource again on every get, with nothing cached.
 */
using System.IO;

namespace IXRENOR.EVBETIX.Properties
{
    /// <summary>
    /// The framework's form XML (client batch actions), embedded from the files beside this class.
    /// </summary>
    internal class Resources
    {
        internal static string Einstellungen { get { return Read("Einstellungen"); } }
        internal static string formularsettings { get { return Read("formularsettings"); } }
        internal static string pluginsettings { get { return Read("pluginsettings"); } }
        internal static string TextEditor { get { return Read("TextEditor"); } }

        private static string Read(string sName)
        {
            // The resource name is built from the property's name, so TextEditor reads
            // "IXRENOR.EVBETIX.Properties.TextEditor.xml"; a missing resource yields a null
            // stream, which StreamReader rejects with an exception.
            using (Stream oStream = typeof(Resources).Assembly.GetManifestResourceStream("IXRENOR.EVBETIX.Properties." + sName + ".xml"))
            using (StreamReader oReader = new StreamReader(oStream))
                return oReader.ReadToEnd();
        }
    }
}
