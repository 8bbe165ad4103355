/*
 * The caller sets CurrentCompany and DefaultReportType before showing the form, because OnLoad
 * queries that company and fills the type box then. After OK the caller reads ReportName and
 * ReportType, both trimmed. FormLayout.Build receives the two boxes, their labels and OnOK.
 */
using System;
using System.Windows.Forms;

namespace cscB1CRAddIn
{
    /// <summary>
    /// Asks the name and report type of a new layout; the types offered are the default one and those the
    /// company's layouts have. OK needs a name.
    /// </summary>
    public class FormSaveAs : Form
    {
        private readonly TextBox txtName = new TextBox { Name = "txtName" };
        private readonly ComboBox cboType = new ComboBox { Name = "cboType" };

        public FormSaveAs()
        {
            Text = StringTable.CrystalReports;
            FormLayout.Build(this, new Control[] { txtName, cboType }, new[] { "Name", "Report type" }, OnOK);
        }

        public SAPbobsCOM.Company CurrentCompany { get; set; }

        public string DefaultReportType { get; set; }

        public string ReportName
        {
            get { return txtName.Text.Trim(); }
            set { txtName.Text = value; }
        }

        public string ReportType
        {
            get { return cboType.Text.Trim(); }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The default goes in as text before the list is filled, so it shows even when no
            // layout has that type, and the combo box stays editable, so a typed type is accepted
            // too.
            cboType.Text = DefaultReportType;
            SAPbobsCOM.Recordset recs = CurrentCompany.GetBusinessObject(SAPbobsCOM.BoObjectTypes.BoRecordset);
            recs.DoQuery("SELECT DISTINCT \"TypeCode\" FROM \"RDOC\"");
            // Walks every row; a query with no rows leaves only the default text.
            for (recs.MoveFirst(); !recs.EoF; recs.MoveNext())
            {
                cboType.Items.Add(recs.Fields.Item(0).Value.ToString());
            }
        }

        private void OnOK(object sender, EventArgs e)
        {
            // Both the trimmed name and the trimmed type must be non-empty; otherwise this handler
            // leaves DialogResult unset.
            if (ReportName.Length > 0 && ReportType.Length > 0)
            {
                DialogResult = DialogResult.OK;
            }
        }
    }
}
