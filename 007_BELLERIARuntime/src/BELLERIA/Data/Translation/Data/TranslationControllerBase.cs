using System.Collections.Generic;
using System.Xml;

namespace BELLERIA.Data.Translation.Data
{
    /// <summary>
    /// The languages a format's texts are translated into. xxXX holds a text's untranslated form.
    /// </summary>
    public static class Languages
    {
        public enum Code
        {
            xxXX, enUS, enGB, deDE, frFR, esES, itIT, nlNL, ptPT, ptBR, ruRU, zhCN, jaJP, koKR,
            csCZ, skSK, plPL, huHU, daDK, fiFI, svSE, noNO, heIL, trTR,
        }

        // The B1 client's language numbers, in the order of Code from enUS on.
        private static readonly int[] b1Numbers = { 3, 8, 9, 22, 23, 13, 16, 19, 29, 24, 15, 30, 28, 26, 27, 5, 14, 11, 17, 20, 12, 1, 35 };

        /// <summary>
        /// A B1 language number without a Code of its own reads as enUS.
        /// </summary>
        public static Code ConvertFromB1Language(int b1Language)
        {
            int i = System.Array.IndexOf(b1Numbers, b1Language);
            return i < 0 ? Code.enUS : (Code)(i + 1);
        }

        /// <summary>
        /// -1 for xxXX, which no B1 language matches.
        /// </summary>
        public static int ConvertToB1Language(Code code)
        {
            return code == Code.xxXX ? -1 : b1Numbers[(int)code - 1];
        }
    }

    /// <summary>
    /// The texts of an item by language; a language without text reads as null.
    /// </summary>
    public class TranslationValues : Dictionary<Languages.Code, string>
    {
        public new string this[Languages.Code code]
        {
            get { string text; return TryGetValue(code, out text) ? text : null; }
            set { base[code] = value; }
        }
    }

    /// <summary>
    /// One translatable text of a format, with its text per language.
    /// </summary>
    public class TranslationItem
    {
        private readonly TranslationValues values = new TranslationValues();

        public TranslationItem(string key, enumItemType type)
        {
            Key = key;
            ItemType = type;
        }

        public string Key { get; private set; }
        public enumItemType ItemType { get; private set; }

        public TranslationValues Values
        {
            get { return values; }
        }
    }

    public class TranslationData
    {
        private readonly Dictionary<string, TranslationItem> items = new Dictionary<string, TranslationItem>();

        public Dictionary<string, TranslationItem> Items
        {
            get { return items; }
        }
    }

    /// <summary>
    /// Holds the translation items of a format, read from its Translation.xml:
    /// &lt;Translation&gt;&lt;Item type="Menu|SCParam|ValidationMsg" [sourceId=".." parameter=".."]
    /// [key=".."]&gt;&lt;Value language="deDE"&gt;text&lt;/Value&gt;...&lt;/Item&gt;&lt;/Translation&gt;.
    /// </summary>
    public class TranslationControllerBase
    {
        private readonly TranslationData data = new TranslationData();

        public event TranslationDataReloadEvent DataReload;

        public TranslationData Data
        {
            get { return data; }
        }

        public static string GenerateMenuItemKey()
        {
            return enumItemType.Menu.ToString();
        }

        public static string GenerateSCParamItemKey(string p_SourceId, string p_ParameterName)
        {
            return enumItemType.SCParam + "|" + p_SourceId + "|" + p_ParameterName;
        }

        /// <summary>
        /// Reads the items of the file; unless p_bMerge, the items held before are dropped first.
        /// Raises DataReload when done.
        /// </summary>
        public void LoadFromXML(string p_filePath, bool p_bMerge)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(p_filePath);
            if (!p_bMerge)
            {
                data.Items.Clear();
            }
            foreach (XmlElement xItem in doc.DocumentElement.SelectNodes("Item"))
            {
                enumItemType type = (enumItemType)System.Enum.Parse(typeof(enumItemType), xItem.GetAttribute("type"));
                string key = type == enumItemType.Menu ? GenerateMenuItemKey()
                    : type == enumItemType.SCParam ? GenerateSCParamItemKey(xItem.GetAttribute("sourceId"), xItem.GetAttribute("parameter"))
                    : type + "|" + xItem.GetAttribute("key");
                TranslationItem item = new TranslationItem(key, type);
                foreach (XmlElement xValue in xItem.SelectNodes("Value"))
                {
                    Languages.Code code = (Languages.Code)System.Enum.Parse(typeof(Languages.Code), xValue.GetAttribute("language"));
                    item.Values[code] = xValue.InnerText;
                }
                data.Items[key] = item;
            }
            if (DataReload != null)
            {
                DataReload(this);
            }
        }
    }
}
