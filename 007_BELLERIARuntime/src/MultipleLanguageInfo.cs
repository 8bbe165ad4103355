/*
 * Answers COM queries about translated menu text and SC parameter text for one flow, reading its
 * translation controller on every call. Items are found by keys built by
 * TranslationControllerBase. Language codes cross the interface as B1 integers and are converted
 * to and from Languages.Code. Blank translations count as absent: they are left out of the
 * language lists and returned as null.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using BELLERIA.Data.Translation.Data;
using Code = BELLERIA.Data.Translation.Data.Languages.Code;

namespace BELLERIA.Runtime
{
    [GuidAttribute("025868BC-08CB-45CC-94C5-E097D57E114A")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public class MultipleLanguageInfo : IMultiLanguageInfo
    {
        /// <summary>
        /// Created through FlowInstance.GetMultiLanguageInfo. It holds the flow rather than a copy
        /// of its data, so later translation changes are seen.
        /// </summary>
        internal MultipleLanguageInfo(FlowInstance p_flow)
        {
            m_flow = p_flow;
        }

        #region IMultiLanguageInfo Members

        /// <summary>
        /// Keeps languages whose text is non-null and not only whitespace, drops Code.xxXX and
        /// converts each remaining code to its B1 number. A missing item key returns an empty
        /// array, not null.
        /// </summary>
        public int[] GetTranslatedLanguagedCodeForMenu()
        {
            string itemKey = TranslationControllerBase.GenerateMenuItemKey();
            if (m_flow.TranslationController.Data.Items.ContainsKey(itemKey))
            {
                TranslationItem item = m_flow.TranslationController.Data.Items[itemKey];
                return item.Values.Where(kv => { return kv.Value != null && kv.Value.Trim() != ""; })
                    .Select((kv) => { return kv.Key; }).Where(languageCode => { return languageCode != Code.xxXX; } )
                    .Select((lang) => { return (int)Languages.ConvertToB1Language(lang); }).ToArray();
            }

            return new int[0];
        }

        /// <summary>
        /// The B1 code is converted before the lookup.
        /// </summary>
        public string GetTranslatedTextForMenu(int p_b1LanguageCode)
        {
            string itemKey = TranslationControllerBase.GenerateMenuItemKey();
            if (m_flow.TranslationController.Data.Items.ContainsKey(itemKey))
            {
                TranslationItem item = m_flow.TranslationController.Data.Items[itemKey];
                Code languageCode = (Code)Languages.ConvertFromB1Language(p_b1LanguageCode);
                // Indexes the values directly; a language missing from the item's values reads
                // as null.
                string text = item.Values[languageCode];
                // Whitespace-only text becomes null, so callers see the same result for blank and
                // missing translations.
                if (text != null && text.Trim() == "")
                {
                    return null;
                }

                return text;
            }

            return null;
        }

        /// <summary>
        /// Same filter as the menu list, but the key comes from GenerateSCParamItemKey with the
        /// source id and parameter name, so both must match the stored key.
        /// </summary>
        public int[] GetTranslatedLanguagedCodeForSCParameter(string p_SourceId, string p_ParameterName)
        {
            string itemKey = TranslationControllerBase.GenerateSCParamItemKey(p_SourceId, p_ParameterName);
            if (m_flow.TranslationController.Data.Items.ContainsKey(itemKey))
            {
                TranslationItem item = m_flow.TranslationController.Data.Items[itemKey];
                return item.Values.Where(kv => { return kv.Value != null && kv.Value.Trim() != ""; })
                    .Select((kv) => { return kv.Key; }).Where(languageCode => { return languageCode != Code.xxXX; } )
                    .Select((lang) => { return (int)Languages.ConvertToB1Language(lang); }).ToArray();
            }

            return new int[0];
        }

        /// <summary>
        /// Mirrors GetTranslatedTextForMenu for the SC parameter key. Here the B1 language code is
        /// the first argument.
        /// </summary>
        public string GetTranslationTextForSCParameter(int p_b1languageCode, string p_SourceId, string p_ParameterName)
        {
            string itemKey = TranslationControllerBase.GenerateSCParamItemKey(p_SourceId, p_ParameterName);
            if (m_flow.TranslationController.Data.Items.ContainsKey(itemKey))
            {
                TranslationItem item = m_flow.TranslationController.Data.Items[itemKey];
                Code languageCode = (Code)Languages.ConvertFromB1Language(p_b1languageCode);
                string text = item.Values[languageCode];
                if (text != null && text.Trim() == "")
                {
                    return null;
                }
                return text;
            }

            return null;
        }

        #endregion

        #region Private Member
        private FlowInstance m_flow;
        #endregion
    }
}
