/*
 * OnLoad binds the company utility to CurrentCompany and fills the report and language lists.
 * Choosing a report builds a TranslationItem and a ReportModel from the exported layout plus its
 * stored extended translations. The event handlers keep item.SelectedLanguages in step with the
 * check boxes and write title edits into the model's Report/Title node at once, so Generate only
 * has to store the model and render each selected language.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using cscB1CRAddIn.CrystalReport;

namespace cscB1CRAddIn
{
    /// <summary>
    /// Language versions of the company's report layouts: pick a layout, check languages, type the translation
    /// of its title for the selected language; Generate stores the translations and creates (or renews) the
    /// checked language versions, Remove deletes them. The status list shows each language's version.
    /// </summary>
    public class FormTranslate : Form
    {
        /// <summary>
        /// DropDownList allows only listed reports, so the selected index always refers to an entry
        /// added from reports.
        /// </summary>
        private readonly ComboBox cboReport = new ComboBox { Name = "cboReport", DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly CheckedListBox clbLanguages = new CheckedListBox { Name = "clbLanguages", Height = 60, CheckOnClick = true };
        private readonly TextBox txtTitle = new TextBox { Name = "txtTitle" };
        private readonly ListBox lstStatus = new ListBox { Name = "lstStatus", Height = 60 };
        private readonly Label lblConnection = new Label { Name = "lblConnection" };
        /// <summary>
        /// Kept in the same order as cboReport's items, so a selected index maps straight to its
        /// ReportInfo.
        /// </summary>
        private List<ReportInfo> reports = new List<ReportInfo>();
        /// <summary>
        /// Null until a report is chosen; until then Generate, Remove and the ItemCheck handler do
        /// nothing.
        /// </summary>
        private TranslationItem item;
        private ReportModel model;

        public FormTranslate()
        {
            Text = StringTable.CrystalReports;
            FormLayout.Build(this, new Control[] { lblConnection, cboReport, clbLanguages, txtTitle, lstStatus },
                new[] { "Company", "Report", "Languages", "Title", "Status" }, (s, e) => Generate(), "Generate", "Close");
            // Remove sits at the left, on the same row as the button that FormLayout.Build made
            // the CancelButton.
            Button remove = new Button { Name = "btnRemove", Text = "Remove", Left = 10, Top = ((Button)CancelButton).Top };
            remove.Click += (s, e) => Remove();
            Controls.Add(remove);
            cboReport.SelectedIndexChanged += (s, e) => LoadReport();
            // Setting the text here fires TextChanged, which writes the shown value back through
            // AddTranslation, an empty string included when the language has no translation yet.
            clbLanguages.SelectedIndexChanged += (s, e) => txtTitle.Text = Language == null ? string.Empty : TitleNode.GetTranslation(Language) ?? string.Empty;
            // ItemCheck fires before the check state changes, so e.NewValue is read rather than
            // CheckedIndices.
            clbLanguages.ItemCheck += (s, e) => { if (item != null) item.SelectedLanguages[(string)clbLanguages.Items[e.Index]] = e.NewValue == CheckState.Checked; };
            // Every keystroke stores the text as the selected language's title translation in the
            // model; nothing is saved until Generate.
            txtTitle.TextChanged += (s, e) => { if (Language != null && model != null) TitleNode.AddTranslation(Language, txtTitle.Text, false); };
        }

        public SAPbobsCOM.Company CurrentCompany { get; set; }

        public void SetConnectionInfo(string connInfo)
        {
            lblConnection.Text = connInfo;
        }

        /// <summary>
        /// Every call here goes through CompanyUtilImpl.Instance, so the company set in OnLoad is
        /// the one all of them use.
        /// </summary>
        private static ICompanyUtil Util
        {
            get { return CompanyUtilImpl.Instance; }
        }

        /// <summary>
        /// The highlighted language, not the checked ones; null when none is highlighted.
        /// </summary>
        private string Language
        {
            get { return (string)clbLanguages.SelectedItem; }
        }

        private ReportNode TitleNode
        {
            get { return model.GetNodeByFullPath("Report/Title"); }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            Util.SetCompany(CurrentCompany);
            // A label already set by SetConnectionInfo is kept; otherwise it shows the database
            // and the user joined by a semicolon.
            if (lblConnection.Text.Length == 0) lblConnection.Text = CurrentCompany.CompanyDB + ";" + CurrentCompany.UserName;
            reports = Util.GetReportList();
            cboReport.Items.AddRange(reports.Select(r => (object)r.code).ToArray());
            // The explicit cast throws InvalidCastException if the utility does not also implement
            // ILanguageUtil.
            clbLanguages.Items.AddRange(((ILanguageUtil)Util).GetLanguageList().ToArray());
        }

        private void LoadReport()
        {
            item = new TranslationItem(reports[cboReport.SelectedIndex]);
            // The model is built from a freshly exported layout, and then the stored extended
            // translations are loaded into it.
            model = new ReportModel(Util.ExportReport(item.Report.code));
            Util.GetExtendedTranslation(item.Report.code, model);
            // Boxes checked before any report was chosen are copied in here, since ItemCheck
            // records changes only while an item exists.
            foreach (int i in clbLanguages.CheckedIndices) item.SelectedLanguages[(string)clbLanguages.Items[i]] = true;
            ShowStatus();
        }

        private IEnumerable<string> Selected
        {
            // ToList takes a snapshot of the selection before the loops below call the utility.
            get { return item.SelectedLanguages.Where(l => l.Value).Select(l => l.Key).ToList(); }
        }

        private void Generate()
        {
            if (item == null) return;
            // Translations are stored first, so every language version generated below comes from
            // the saved titles.
            Util.AddExtendedTranslation(item.Report.code, model, true);
            foreach (string language in Selected)
            {
                // Each language starts from its own fresh export of the layout.
                string file = Util.ExportReport(item.Report.code);
                model.Apply(file, language);
                Util.UpdateLangReport(item.Report.code, language, file, true, item.ReportName);
            }
            ShowStatus();
        }

        private void Remove()
        {
            if (item == null) return;
            foreach (string language in Selected)
            {
                Util.RemoveLangReport(item.Report.code, language);
            }
            ShowStatus();
        }

        private void ShowStatus()
        {
            lstStatus.Items.Clear();
            // Lists every language, checked or not, so versions created earlier show as well.
            foreach (string language in clbLanguages.Items)
            {
                string time;
                LangReportStatus status = Util.GetLangReportStatus(item.Report.code, language, out time);
                // Trim drops the trailing space when time is empty, so the line ends with the
                // status.
                lstStatus.Items.Add(string.Format("{0}: {1} {2}", language, status, time).Trim());
            }
        }
    }
}
