using System;
using System.Windows.Forms;
using SAPbobsCOM;

namespace IXRENOR.EVBETIX
{
    /// <summary>
    /// Object manager: shows the company's data definition objects, the user tables with their
    /// user fields and the user-defined objects (what ObjectManager creates from the plugins'
    /// EvbetixObjectDefinition).
    /// </summary>
    public class Main : System.Windows.Forms.Form
    {
        private SAPbobsCOM.Company m_evbetixCompany;
        private bool bHana;
        private ListBox lstTables = new ListBox();
        private ListView lstFields = new ListView();
        private ListView lstObjects = new ListView();
        private Button btnClose = new Button();

        public Main(SAPbobsCOM.Company evbetixCompany, bool Hana)
        {
            m_evbetixCompany = evbetixCompany;
            bHana = Hana;

            Text = "Objektmanager";
            ClientSize = new System.Drawing.Size(700, 460);
            StartPosition = FormStartPosition.CenterScreen;

            lstTables.SetBounds(8, 8, 220, 250);
            lstTables.SelectedIndexChanged += (s, e) => LoadFields();
            lstFields.SetBounds(236, 8, 456, 250);
            lstFields.View = View.Details;
            lstFields.Columns.Add("Feld", 140);
            lstFields.Columns.Add("Beschreibung", 180);
            lstFields.Columns.Add("Typ", 50);
            lstFields.Columns.Add("Größe", 60);
            lstObjects.SetBounds(8, 266, 684, 156);
            lstObjects.View = View.Details;
            lstObjects.Columns.Add("Objekt", 140);
            lstObjects.Columns.Add("Name", 240);
            lstObjects.Columns.Add("Tabelle", 180);
            lstObjects.Columns.Add("Typ", 60);
            btnClose.SetBounds(612, 430, 80, 23);
            btnClose.Text = "Schließen";
            btnClose.Click += (s, e) => Close();
            Controls.AddRange(new Control[] { lstTables, lstFields, lstObjects, btnClose });

            LoadObjects();
        }

        private Recordset Query(string sSQL, string sHanaSQL)
        {
            Recordset oRS = (Recordset)m_evbetixCompany.GetBusinessObject(BoObjectTypes.BoRecordset);
            oRS.DoQuery(bHana ? sHanaSQL : sSQL);
            return oRS;
        }

        private void LoadObjects()
        {
            Recordset oRS = Query("SELECT TableName FROM OUTB ORDER BY TableName", "SELECT \"TableName\" FROM \"OUTB\" ORDER BY \"TableName\"");
            for (oRS.MoveFirst(); !oRS.EoF; oRS.MoveNext())
                lstTables.Items.Add("@" + oRS.Fields.Item(0).Value.ToString());

            oRS = Query("SELECT Code, Name, TableName, Type FROM OUDO ORDER BY Code", "SELECT \"Code\", \"Name\", \"TableName\", \"Type\" FROM \"OUDO\" ORDER BY \"Code\"");
            for (oRS.MoveFirst(); !oRS.EoF; oRS.MoveNext())
                lstObjects.Items.Add(new ListViewItem(new string[] { oRS.Fields.Item(0).Value.ToString(), oRS.Fields.Item(1).Value.ToString(), oRS.Fields.Item(2).Value.ToString(), oRS.Fields.Item(3).Value.ToString() }));
        }

        private void LoadFields()
        {
            lstFields.Items.Clear();
            if (lstTables.SelectedItem == null)
                return;
            Recordset oRS = Query("SELECT TableID, AliasID, Descr, TypeID, EditSize FROM CUFD ORDER BY FieldID",
                "SELECT \"TableID\", \"AliasID\", \"Descr\", \"TypeID\", \"EditSize\" FROM \"CUFD\" ORDER BY \"FieldID\"");
            for (oRS.MoveFirst(); !oRS.EoF; oRS.MoveNext())
                if (oRS.Fields.Item(0).Value.ToString() == lstTables.SelectedItem.ToString())
                    lstFields.Items.Add(new ListViewItem(new string[] { "U_" + oRS.Fields.Item(1).Value.ToString(), oRS.Fields.Item(2).Value.ToString(), oRS.Fields.Item(3).Value.ToString(), oRS.Fields.Item(4).Value.ToString() }));
        }
    }
}
