using System.Globalization;
using cscB1CRAddIn.Resources;

namespace cscB1CRAddIn
{
    /// <summary>
    /// The add-in's numbered messages (resources IDS_&lt;id&gt;) in the user's language, and the dialog captions.
    /// </summary>
    public class StringTable
    {
        public const string SAPBusinessOne = "SAP Business One";
        public const string CrystalReports = "Crystal Reports";

        private static readonly StringTable _instance = new StringTable();

        private StringTable()
        {
        }

        public static StringTable GetInstance()
        {
            return _instance;
        }

        /// <summary>The user interface culture, e.g. en-US.</summary>
        public string CurrentLocale
        {
            get { return CultureInfo.CurrentUICulture.Name; }
        }

        /// <summary>The data API's language code for the current locale (German 9, otherwise English 3).</summary>
        public int CurrentLanguage
        {
            get { return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "de" ? 9 : 3; }
        }

        public string LoadString(int id)
        {
            return TranslatorResource.Instance.GetString("IDS_" + id);
        }
    }
}
