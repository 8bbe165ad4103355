/*
 * Shows a window that lists the company's user tables, the system tables that carry user fields
 * and the user-defined objects. All of them are read once in the constructor, the fields of the
 * selected table are shown, and the checked entries are written to a definition file the user
 * chooses. Reading uses database queries only to collect keys, then loads each object by key
 * through its metadata business object, copies its values into EvbetixObjectDefinition classes and
 * releases each COM object right after use. The list items are those definition objects
 * themselves, so saving only has to sort the checked items by their class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using SAPbobsCOM;

namespace IXRENOR.EVBETIX
{
    /// <summary>
    /// Object manager: reads the company's data definition objects into an EvbetixObjectDefinition
    /// (the user tables with their user fields, the system tables that carry user fields and the
    /// user-defined objects), lists them and saves the checked ones as a data definition file, the
    /// XML that a plugin ships and ObjectManager.UpdateDatadefinition applies.
    /// </summary>
    public class Main : System.Windows.Forms.Form
    {
        private SAPbobsCOM.Company m_evbetixCompany;
        /// <summary>
        /// Selects which of the two SQL spellings Query runs: plain identifiers or double-quoted
        /// ones.
        /// </summary>
        private bool bHana;
        /// <summary>
        /// Captured when the form is constructed, so it is the thread that creates the window, and
        /// CloseOpenWindows waits on it.
        /// </summary>
        private System.Threading.Thread m_Thread = System.Threading.Thread.CurrentThread;
        private CheckedListBox lstObjects = new CheckedListBox();
        private ListView lstFields = new ListView();
        private Button btnSave = new Button();
        private Button btnClose = new Button();

        public Main(SAPbobsCOM.Company evbetixCompany, bool Hana)
        {
            m_evbetixCompany = evbetixCompany;
            bHana = Hana;

            Text = "Objektmanager";
            ClientSize = new System.Drawing.Size(700, 460);
            StartPosition = FormStartPosition.CenterScreen;

            lstObjects.SetBounds(8, 8, 300, 414);
            // Each change of the selected entry rebuilds the field list from that entry.
            lstObjects.SelectedIndexChanged += (s, e) => LoadFields();
            lstFields.SetBounds(316, 8, 376, 414);
            lstFields.View = View.Details;
            lstFields.Columns.Add("Feld", 110);
            lstFields.Columns.Add("Beschreibung", 150);
            lstFields.Columns.Add("Typ", 60);
            lstFields.Columns.Add("Größe", 50);
            btnSave.SetBounds(524, 430, 80, 23);
            btnSave.Text = "Speichern";
            btnSave.Click += (s, e) => SaveChecked();
            btnClose.SetBounds(612, 430, 80, 23);
            btnClose.Text = "Schließen";
            btnClose.Click += (s, e) => Close();
            Controls.AddRange(new Control[] { lstObjects, lstFields, btnSave, btnClose });

            // All reading happens in the constructor, so creating the form waits until every query
            // and metadata load has finished.
            EvbetixObjectDefinition oDefinition = ReadDefinition();
            // The list shows user tables first, then system tables, then user-defined objects, and
            // each section keeps the order of its query.
            lstObjects.Items.AddRange(oDefinition.EvbetixUserTablesMD.ToArray());
            lstObjects.Items.AddRange(oDefinition.EvbetixSystemTablesMD.ToArray());
            lstObjects.Items.AddRange(oDefinition.EvbetixUserObjectsMD.ToArray());
        }

        /// <summary>
        /// Closes the open object manager windows, each on its own thread, and waits until their
        /// threads end, so that the program's end or a company change finds no window of another
        /// thread still running.
        /// </summary>
        public static void CloseOpenWindows()
        {
            // ToList takes a copy first, because closing a form removes it from OpenForms during
            // the loop.
            foreach (Main oForm in Application.OpenForms.OfType<Main>().ToList())
            {
                // Invoke runs Close on the form's own thread and waits until it returns.
                oForm.Invoke(new Action(oForm.Close));
                // Waits at most 10000 ms for that thread to end, then moves on to the next form
                // either way.
                oForm.m_Thread.Join(10000);
            }
        }

        private Recordset Query(string sSQL, string sHanaSQL)
        {
            // The caller owns the returned recordset and releases it, as ReadDefinition does after
            // each loop.
            Recordset oRS = (Recordset)m_evbetixCompany.GetBusinessObject(BoObjectTypes.BoRecordset);
            oRS.DoQuery(bHana ? sHanaSQL : sSQL);
            return oRS;
        }

        private static void Release(object oObject)
        {
            // Anything that is not a COM object is left alone. For COM objects, the wrapper's
            // reference is released now instead of at garbage collection.
            if (System.Runtime.InteropServices.Marshal.IsComObject(oObject)) System.Runtime.InteropServices.Marshal.ReleaseComObject(oObject);
        }

        /// <summary>
        /// The objects as the data API's metadata objects hold them; the keys come from OUTB, CUFD
        /// and OUDO.
        /// </summary>
        private EvbetixObjectDefinition ReadDefinition()
        {
            EvbetixObjectDefinition oDefinition = new EvbetixObjectDefinition();
            List<KeyValuePair<string, int>> oFieldKeys = new List<KeyValuePair<string, int>>();
            // All user field keys are loaded once, sorted by table and field number, and reused
            // for every table instead of running one query per table.
            Recordset oRS = Query("SELECT TableID, FieldID FROM CUFD ORDER BY TableID, FieldID", "SELECT \"TableID\", \"FieldID\" FROM \"CUFD\" ORDER BY \"TableID\", \"FieldID\"");
            for (oRS.MoveFirst(); !oRS.EoF; oRS.MoveNext())
                oFieldKeys.Add(new KeyValuePair<string, int>(oRS.Fields.Item(0).Value.ToString(), Convert.ToInt32(oRS.Fields.Item(1).Value)));
            Release(oRS);

            oRS = Query("SELECT TableName FROM OUTB ORDER BY TableName", "SELECT \"TableName\" FROM \"OUTB\" ORDER BY \"TableName\"");
            for (oRS.MoveFirst(); !oRS.EoF; oRS.MoveNext())
            {
                UserTablesMD oTable = (UserTablesMD)m_evbetixCompany.GetBusinessObject(BoObjectTypes.oUserTables);
                // A table name that does not load by key is skipped without error.
                if (oTable.GetByKey(oRS.Fields.Item(0).Value.ToString()))
                {
                    EvbetixObjectDefinition.EvbetixUserTablesMDClass oUDT = new EvbetixObjectDefinition.EvbetixUserTablesMDClass() { TableName = oTable.TableName, TableDescription = oTable.TableDescription, TableType = oTable.TableType };
                    // User tables appear in the field keys under their name with a leading @. That
                    // is why the @ is added here, and why the system tables below are the keys
                    // without it.
                    oUDT.EvbetixUserFieldsMD = ReadFields("@" + oTable.TableName, oFieldKeys);
                    oDefinition.EvbetixUserTablesMD.Add(oUDT);
                }
                Release(oTable);
            }
            Release(oRS);

            // Each distinct table key without @ becomes one system table entry holding its user
            // fields.
            foreach (string sTable in oFieldKeys.Select(k => k.Key).Where(t => !t.StartsWith("@")).Distinct())
                oDefinition.EvbetixSystemTablesMD.Add(new EvbetixObjectDefinition.EvbetixSystemTablesMDClass() { TableName = sTable, EvbetixUserFieldsMD = ReadFields(sTable, oFieldKeys) });

            oRS = Query("SELECT Code FROM OUDO ORDER BY Code", "SELECT \"Code\" FROM \"OUDO\" ORDER BY \"Code\"");
            for (oRS.MoveFirst(); !oRS.EoF; oRS.MoveNext())
            {
                UserObjectsMD oObject = (UserObjectsMD)m_evbetixCompany.GetBusinessObject(BoObjectTypes.oUserObjectsMD);
                if (oObject.GetByKey(oRS.Fields.Item(0).Value.ToString()))
                    oDefinition.EvbetixUserObjectsMD.Add(ReadObject(oObject));
                Release(oObject);
            }
            Release(oRS);
            return oDefinition;
        }

        private List<EvbetixObjectDefinition.EvbetixUserFieldsMDClass> ReadFields(string sTableID, List<KeyValuePair<string, int>> oFieldKeys)
        {
            List<EvbetixObjectDefinition.EvbetixUserFieldsMDClass> oFields = new List<EvbetixObjectDefinition.EvbetixUserFieldsMDClass>();
            // Scans all keys for each table, and since the keys keep the query's order, the fields
            // come out sorted by field number.
            foreach (KeyValuePair<string, int> oKey in oFieldKeys.Where(k => k.Key == sTableID))
            {
                UserFieldsMD oField = (UserFieldsMD)m_evbetixCompany.GetBusinessObject(BoObjectTypes.oUserFields);
                // A key that fails to load leaves no entry, so the result can be shorter than the
                // matching keys.
                if (oField.GetByKey(oKey.Key, oKey.Value))
                {
                    EvbetixObjectDefinition.EvbetixUserFieldsMDClass oUDF = new EvbetixObjectDefinition.EvbetixUserFieldsMDClass()
                    {
                        FieldID = oKey.Value, Name = oField.Name, Description = oField.Description, Type = oField.Type, SubType = oField.SubType,
                        Size = oField.Size, EditSize = oField.EditSize, DefaultValue = oField.DefaultValue, Mandatory = oField.Mandatory,
                        LinkedTable = oField.LinkedTable, LinkedUDO = oField.LinkedUDO
                    };
                    // An empty list still holds one blank line.
                    for (int i = 0; i < oField.ValidValues.Count; i++)
                    {
                        oField.ValidValues.SetCurrentLine(i);
                        if (oField.ValidValues.Value.Length != 0)
                            oUDF.ValidValues.Add(new EvbetixObjectDefinition.EvbetixValidValuesMDClass() { Value = oField.ValidValues.Value, Description = oField.ValidValues.Description });
                    }
                    oFields.Add(oUDF);
                }
                Release(oField);
            }
            return oFields;
        }

        /// <summary>
        /// Copies the header properties as read, then each of the four line collections, dropping
        /// every line whose key text is empty.
        /// </summary>
        private static EvbetixObjectDefinition.EvbetixUserObjectsMDClass ReadObject(UserObjectsMD oObject)
        {
            EvbetixObjectDefinition.EvbetixUserObjectsMDClass oUDO = new EvbetixObjectDefinition.EvbetixUserObjectsMDClass()
            {
                Code = oObject.Code, Name = oObject.Name, TableName = oObject.TableName, LogTableName = oObject.LogTableName, ExtensionName = oObject.ExtensionName,
                ObjectType = oObject.ObjectType, CanCancel = oObject.CanCancel, CanClose = oObject.CanClose, CanCreateDefaultForm = oObject.CanCreateDefaultForm,
                CanDelete = oObject.CanDelete, CanFind = oObject.CanFind, CanLog = oObject.CanLog, CanYearTransfer = oObject.CanYearTransfer,
                CanArchive = oObject.CanArchive, ManageSeries = oObject.ManageSeries, OverwriteDllfile = oObject.OverwriteDllfile,
                EnableEnhancedForm = oObject.EnableEnhancedForm, RebuildEnhancedForm = oObject.RebuildEnhancedForm, UseUniqueFormType = oObject.UseUniqueFormType,
                FatherMenuID = oObject.FatherMenuID, FormSRF = oObject.FormSRF, MenuCaption = oObject.MenuCaption, MenuItem = oObject.MenuItem, Position = oObject.Position
            };
            // Each line collection holds one blank line when it is empty.
            for (int i = 0; i < oObject.ChildTables.Count; i++)
            {
                oObject.ChildTables.SetCurrentLine(i);
                if (oObject.ChildTables.TableName.Length != 0)
                    oUDO.ChildTables.Add(new EvbetixObjectDefinition.EvbetixUserObjectMD_ChildTables() { TableName = oObject.ChildTables.TableName, LogTableName = oObject.ChildTables.LogTableName });
            }
            for (int i = 0; i < oObject.FindColumns.Count; i++)
            {
                oObject.FindColumns.SetCurrentLine(i);
                if (oObject.FindColumns.ColumnAlias.Length != 0)
                    oUDO.FindColumns.Add(new EvbetixObjectDefinition.EvbetixUserObjectMD_FindColumns() { ColumnAlias = oObject.FindColumns.ColumnAlias, ColumnDescription = oObject.FindColumns.ColumnDescription });
            }
            for (int i = 0; i < oObject.FormColumns.Count; i++)
            {
                oObject.FormColumns.SetCurrentLine(i);
                if (oObject.FormColumns.FormColumnAlias.Length != 0)
                    oUDO.FormColumns.Add(new EvbetixObjectDefinition.EvbetixUserObjectMD_FormColumns() { FormColumnAlias = oObject.FormColumns.FormColumnAlias, FormColumnDescription = oObject.FormColumns.FormColumnDescription, SonNumber = oObject.FormColumns.SonNumber, Editable = oObject.FormColumns.Editable });
            }
            for (int i = 0; i < oObject.EnhancedFormColumns.Count; i++)
            {
                oObject.EnhancedFormColumns.SetCurrentLine(i);
                if (oObject.EnhancedFormColumns.ColumnAlias.Length != 0)
                    oUDO.EnhancedFormColumns.Add(new EvbetixObjectDefinition.EvbetixUserObjectMD_EnhancedFormColumns()
                    {
                        ChildNumber = oObject.EnhancedFormColumns.ChildNumber, ColumnNumber = oObject.EnhancedFormColumns.ColumnNumber, ColumnAlias = oObject.EnhancedFormColumns.ColumnAlias,
                        ColumnDescription = oObject.EnhancedFormColumns.ColumnDescription, ColumnIsUsed = oObject.EnhancedFormColumns.ColumnIsUsed, Editable = oObject.EnhancedFormColumns.Editable
                    });
            }
            return oUDO;
        }

        private void LoadFields()
        {
            lstFields.Items.Clear();
            // A user-defined object, or no selection, gives an empty list, so the field pane is
            // only cleared.
            List<EvbetixObjectDefinition.EvbetixUserFieldsMDClass> oFields = lstObjects.SelectedItem is EvbetixObjectDefinition.EvbetixUserTablesMDClass oUDT ? oUDT.EvbetixUserFieldsMD
                : lstObjects.SelectedItem is EvbetixObjectDefinition.EvbetixSystemTablesMDClass oUST ? oUST.EvbetixUserFieldsMD : new List<EvbetixObjectDefinition.EvbetixUserFieldsMDClass>();
            foreach (EvbetixObjectDefinition.EvbetixUserFieldsMDClass oUDF in oFields)
                lstFields.Items.Add(new ListViewItem(new string[] { "U_" + oUDF.Name, oUDF.Description, oUDF.Type.ToString(), oUDF.Size.ToString() }));
        }

        /// <summary>
        /// The checked objects as one data definition file, named in the system's file dialog.
        /// </summary>
        private void SaveChecked()
        {
            EvbetixObjectDefinition oDefinition = new EvbetixObjectDefinition();
            // OfType sorts the checked items by their class into the three sections. No conversion
            // is needed because the items are the objects that were read.
            oDefinition.EvbetixUserTablesMD.AddRange(lstObjects.CheckedItems.OfType<EvbetixObjectDefinition.EvbetixUserTablesMDClass>());
            oDefinition.EvbetixSystemTablesMD.AddRange(lstObjects.CheckedItems.OfType<EvbetixObjectDefinition.EvbetixSystemTablesMDClass>());
            oDefinition.EvbetixUserObjectsMD.AddRange(lstObjects.CheckedItems.OfType<EvbetixObjectDefinition.EvbetixUserObjectsMDClass>());
            // The dialog runs on its own STA thread through EvbetixHelp and blocks this window
            // until it closes.
            string sFile = new EvbetixHelp().GetSaveFilePath("Datendefinition|*.xml", "", "Datendefinition.xml");
            // Cancelling gives an empty path, and nothing is written.
            if (String.IsNullOrEmpty(sFile)) return;
            EvbetixObjectDefinition.Serialize(sFile, oDefinition);
        }
    }
}
