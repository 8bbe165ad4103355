/*
 * Pairs one report with a map from language keys to selection flags, so a caller can record which
 * languages that report should be translated into.
 */
using System.Windows.Forms;
using System.Collections.Generic;

namespace cscB1CRAddIn
{
    /// <summary>
    /// Contains a report and the languages that have been selected for its translation
    /// </summary>
    public class TranslationItem
    {
        private ReportInfo _report;
        /// <summary>
        /// Starts empty rather than null, but the setter can replace it with any dictionary,
        /// including null.
        /// </summary>
        private Dictionary<string, bool> _selLangList = new Dictionary<string, bool>();

        public TranslationItem(ReportInfo report)
        {
            _report = report;
        }

        public ReportInfo Report
        {
            get { return _report; }
        }

        public string ReportName
        {
            get 
            {
                // A null report gives an empty name instead of throwing.
                if (_report != null) return _report.name;
                return string.Empty;
            }
        }

        public Dictionary<string, bool> SelectedLanguages
        {
            get { return _selLangList; }
            set { _selLangList = value; }
        }
    }
}
