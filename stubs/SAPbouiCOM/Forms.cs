// Stand-in for the ERP client's UI API (Interop.SAPbouiCOM): forms and their items, held in memory.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SAPbouiCOM
{
    public class FormCreationParams
    {
        public string UniqueID { get; set; } = "";
        public string FormType { get; set; } = "";
        public string XmlData { get; set; } = "";
        public string ObjectType { get; set; } = "";
    }

    public class Forms
    {
        private readonly Application m_App;
        private readonly List<Form> m_Forms = new List<Form>();

        internal Forms(Application app) { m_App = app; }

        public int Count { get { lock (Application.Sync) return m_Forms.Count; } }

        /// <summary>The selected form: the one last opened or selected, else the main window.</summary>
        public Form ActiveForm
        {
            get
            {
                Form f = ActiveFormOrNull;
                if (f == null) throw new InvalidOperationException("No active form");
                return f;
            }
        }

        internal Form ActiveFormOrNull
        {
            get { lock (Application.Sync) return m_Forms.LastOrDefault(f => f.Selected) ?? m_Forms.LastOrDefault(f => f.Visible); }
        }

        public Form Item(object Index)
        {
            lock (Application.Sync)
            {
                if (Index is int i)
                    return m_Forms[i];
                Form form = Find(Convert.ToString(Index));
                if (form == null)
                    throw new ArgumentException("Form - Invalid Form: " + Index);
                return form;
            }
        }

        public Form GetFormByTypeAndCount(int Type, int Count)
        {
            return GetForm(Type.ToString(), Count);
        }

        public Form GetForm(string Type, int Count)
        {
            lock (Application.Sync)
            {
                Form form = m_Forms.Where(f => f.TypeEx == Type).Skip(Count - 1).FirstOrDefault();
                if (form == null)
                    throw new ArgumentException("Form - Not found: type " + Type + ", count " + Count);
                return form;
            }
        }

        public Form AddEx(FormCreationParams CreationPackage)
        {
            if (!string.IsNullOrEmpty(CreationPackage.XmlData))
            {
                string uid = FormXml.Load(m_App, CreationPackage.XmlData, CreationPackage.UniqueID, CreationPackage.FormType);
                Form f = Item(uid);
                if (!string.IsNullOrEmpty(CreationPackage.ObjectType)) f.BusinessObject.Type = CreationPackage.ObjectType;
                return f;
            }
            string id = string.IsNullOrEmpty(CreationPackage.UniqueID) ? m_App.NextFormUID("F_") : CreationPackage.UniqueID;
            var form = new Form(m_App, id, string.IsNullOrEmpty(CreationPackage.FormType) ? id : CreationPackage.FormType, "");
            form.BusinessObject.Type = CreationPackage.ObjectType;
            Register(form);
            return form;
        }

        internal Form Find(string uid)
        {
            lock (Application.Sync) return m_Forms.FirstOrDefault(f => f.UniqueID == uid);
        }

        internal void Register(Form form)
        {
            lock (Application.Sync)
            {
                if (Find(form.UniqueID) != null)
                    throw new InvalidOperationException("Form - Already exists [" + form.UniqueID + "]");
                foreach (Form f in m_Forms) f.SetSelected(false);
                form.Count = m_Forms.Count(f => f.TypeEx == form.TypeEx) + 1;
                m_Forms.Add(form);
                form.SetSelected(true);
            }
            form.RaiseForm(BoEventTypes.et_FORM_LOAD);
        }

        internal void Unregister(Form form)
        {
            lock (Application.Sync)
            {
                m_Forms.Remove(form);
                Form next = m_Forms.LastOrDefault(f => f.Visible);
                if (next != null && !m_Forms.Any(f => f.Selected)) next.SetSelected(true);
            }
        }

        internal List<Form> All() { lock (Application.Sync) return m_Forms.ToList(); }
    }

    public class FormSettings
    {
        public string MatrixUID { get; set; } = "";
        public bool Enabled { get; set; } = true;
        public bool EnableRowFormat { get; set; }
    }

    public class BusinessObject
    {
        public string Type { get; set; } = "";
        public string Key { get; set; } = "";
    }

    public class DataBrowser
    {
        public string BrowseBy { get; set; } = "";
    }

    public interface IForm
    {
        DataSource DataSources { get; }
    }

    public class Form : IForm
    {
        private readonly Application m_App;
        private BoFormMode m_Mode = BoFormMode.fm_OK_MODE;
        private bool m_Selected;

        internal Form(Application app, string uid, string typeEx, string title)
        {
            m_App = app;
            UniqueID = uid;
            TypeEx = typeEx;
            Title = title;
            Items = new Items(this);
            DataSources = new DataSource(this);
            Menu = new Menus(app, null);
        }

        internal Application App { get { return m_App; } }

        public string UniqueID { get; }
        public string TypeEx { get; }
        public int Type { get { int t; return int.TryParse(TypeEx, out t) ? t : -1; } }
        internal int Count { get; set; } = 1;
        public string Title { get; set; }
        public bool Visible { get; set; }
        public bool IsSystem { get; internal set; }
        public bool Selected { get { return m_Selected; } }
        public int PaneLevel { get; set; } = 1;
        public int Left { get; set; }
        public int Top { get; set; }
        public int Width { get; set; } = 600;
        public int Height { get; set; } = 400;
        public int ClientWidth { get; set; } = 590;
        public int ClientHeight { get; set; } = 370;
        public int SupportedModes { get; set; } = -1;
        public string DefButton { get; set; } = "";
        public bool AutoManaged { get; set; }
        public string ActiveItem { get; set; } = "";
        public Items Items { get; }
        public DataSource DataSources { get; }
        public Menus Menu { get; }
        public FormSettings Settings { get; } = new FormSettings();
        public BusinessObject BusinessObject { get; } = new BusinessObject();
        public DataBrowser DataBrowser { get; } = new DataBrowser();
        public ChooseFromListCollection ChooseFromLists { get; } = new ChooseFromListCollection();

        public BoFormMode Mode
        {
            get { return m_Mode; }
            set { m_Mode = value; }
        }

        internal void SetSelected(bool selected) { m_Selected = selected; }

        /// <summary>
        /// Freeze ignores its argument and does nothing in this stub, unlike the UI API, where
        /// freezing a form suspends its redrawing until it is unfrozen.
        /// </summary>
        public void Freeze(bool newVal) { }

        public void Select()
        {
            lock (Application.Sync)
            {
                foreach (Form f in m_App.Forms.All()) f.SetSelected(false);
                m_Selected = true;
                Visible = true;
            }
            RaiseForm(BoEventTypes.et_FORM_ACTIVATE);
        }

        /// <summary>Closes the form: close event (may be vetoed), then unload.</summary>
        public void Close()
        {
            if (!RaiseForm(BoEventTypes.et_FORM_CLOSE))
                return;
            m_App.Forms.Unregister(this);
            RaiseForm(BoEventTypes.et_FORM_UNLOAD);
        }

        public void Resize(int lWidth, int lHeight)
        {
            ClientWidth = lWidth;
            ClientHeight = lHeight;
            Width = lWidth + 10;
            Height = lHeight + 30;
            RaiseForm(BoEventTypes.et_FORM_RESIZE);
        }

        /// <summary>
        /// Refresh and the Update below have empty bodies in this stub, while in the UI API they
        /// refresh the form's display.
        /// </summary>
        public void Refresh() { }
        public void Update() { }

        /// <summary>
        /// EnableMenu ignores both arguments in this stub, unlike the UI API, where it enables or
        /// disables the given menu entry for this form.
        /// </summary>
        public void EnableMenu(string MenuUID, bool EnableFlag) { }

        public string GetAsXML() { return FormXml.Write(this); }

        internal ItemEvent NewEvent(BoEventTypes type, string itemUID = "", string colUID = "", int row = -1)
        {
            int t = Type;
            return new ItemEvent
            {
                FormUID = UniqueID, FormType = t, FormTypeEx = TypeEx, FormTypeCount = Count, FormMode = Mode,
                ItemUID = itemUID ?? "", ColUID = colUID ?? "", Row = row, EventType = type
            };
        }

        /// <summary>Raises an event before, runs the action unless vetoed, raises it after.</summary>
        internal bool Raise(ItemEvent e, Action action = null)
        {
            if (!m_App.RaiseItem(e.Copy(true)))
                return false;
            action?.Invoke();
            m_App.RaiseItem(e.Copy(false));
            return true;
        }

        internal bool RaiseForm(BoEventTypes type) { return Raise(NewEvent(type)); }

        /// <summary>The service of the user-defined object that the form is bound to; null when it is bound to none.</summary>
        internal SAPbobsCOM.GeneralService ObjectService()
        {
            try { return Db.Company.GetCompanyService().GetGeneralService(BusinessObject.Type); }
            catch (System.Runtime.InteropServices.COMException) { return null; }
        }

        /// <summary>The object's header rows: the form's first DB data source, if it has one.</summary>
        internal DBDataSource HeaderSource { get { return DataSources.DBDataSources.Count > 0 ? DataSources.DBDataSources.Item(0) : null; } }

        /// <summary>Menu 1283 on a form bound to a user-defined object: the record shown (its first DB data source's
        /// current row) is removed with its child rows through the object's service, between the data-delete events.</summary>
        internal void RemoveRecord()
        {
            SAPbobsCOM.GeneralService service = ObjectService();
            DBDataSource source = HeaderSource;
            if (service == null || source == null || source.Size == 0)
                return;
            SAPbobsCOM.GeneralDataParams keys = service.GetDataInterface(SAPbobsCOM.GeneralServiceDataInterfaces.gsGeneralDataParams);
            string objectKey = "";
            foreach (string column in new[] { "DocEntry", "Code" }.Where(source.Columns.Contains))
            {
                string value = source.GetValue(column, source.Offset);
                keys.SetProperty(column, value);
                objectKey += "<" + column + ">" + value + "</" + column + ">";
            }
            var info = new BusinessObjectInfo { FormUID = UniqueID, FormTypeEx = TypeEx, EventType = BoEventTypes.et_FORM_DATA_DELETE, Type = BusinessObject.Type, ObjectKey = objectKey, BeforeAction = true };
            if (!m_App.RaiseFormData(info))
                return;
            service.Delete(keys);
            m_App.RaiseFormData(new BusinessObjectInfo { FormUID = UniqueID, FormTypeEx = TypeEx, EventType = info.EventType, Type = info.Type, ObjectKey = objectKey, ActionSuccess = true });
        }
    }

    public class Items
    {
        private readonly Form m_Form;
        private readonly List<Item> m_Items = new List<Item>();

        internal Items(Form form) { m_Form = form; }

        public int Count { get { lock (Application.Sync) return m_Items.Count; } }

        public Item Item(object Index)
        {
            lock (Application.Sync)
            {
                if (Index is int i)
                    return m_Items[i];
                string uid = Convert.ToString(Index);
                Item item = m_Items.FirstOrDefault(x => x.UniqueID == uid);
                if (item == null)
                    throw new ArgumentException("Item - Invalid item: " + uid + " (form " + m_Form.UniqueID + ")");
                return item;
            }
        }

        public Item Add(string UniqueID, BoFormItemTypes Type)
        {
            lock (Application.Sync)
            {
                if (m_Items.Any(x => x.UniqueID == UniqueID))
                    throw new InvalidOperationException("Item - Already exists: " + UniqueID);
                var item = new Item(m_Form, UniqueID, Type);
                m_Items.Add(item);
                return item;
            }
        }

        internal Item Find(string uid) { lock (Application.Sync) return m_Items.FirstOrDefault(x => x.UniqueID == uid); }

        internal List<Item> All() { lock (Application.Sync) return m_Items.ToList(); }
    }

    public interface IItem
    {
        dynamic Specific { get; }
        void Click(BoCellClickType ClickType = BoCellClickType.ct_Regular);
    }

    /// <summary>Where a value is kept: an item, or a matrix cell.</summary>
    internal interface IValueSlot
    {
        string Get();
        void Set(string value);
        Form Form { get; }
    }

    public class Item : IItem, IValueSlot
    {
        private readonly Form m_Form;
        private object m_Specific;
        private string m_Value = "";

        internal Item(Form form, string uid, BoFormItemTypes type)
        {
            m_Form = form;
            UniqueID = uid;
            Type = type;
            DataBind = new DataBind(form);
        }

        Form IValueSlot.Form { get { return m_Form; } }
        internal Form Form { get { return m_Form; } }

        public string UniqueID { get; }
        public BoFormItemTypes Type { get; }
        public int Left { get; set; }
        public int Top { get; set; }
        public int Width { get; set; } = 80;
        public int Height { get; set; } = 14;
        public bool Visible { get; set; } = true;
        public bool Enabled { get; set; } = true;
        public int FromPane { get; set; }
        public int ToPane { get; set; }
        public string Description { get; set; } = "";
        public string LinkTo { get; set; } = "";
        public bool AffectsFormMode { get; set; } = true;
        public bool DisplayDesc { get; set; }
        internal DataBind DataBind { get; }
        internal string Caption { get; set; } = "";
        internal string ValOn { get; set; } = "Y";
        internal string ValOff { get; set; } = "N";
        internal string Group { get; set; }
        internal ValidValues ValidValues { get; } = new ValidValues();

        /// <summary>The type's own object (EditText, Matrix, Grid ...); callers assign it without a cast.</summary>
        public dynamic Specific
        {
            get
            {
                lock (Application.Sync)
                    return m_Specific ?? (m_Specific = Specifics.Create(this));
            }
        }

        /// <summary>A click as the user makes it: buttons, check boxes, options and folders are pressed.</summary>
        public void Click(BoCellClickType ClickType = BoCellClickType.ct_Regular)
        {
            if (!Enabled || !Visible)
                throw new InvalidOperationException("Item - Can't set focus / not enabled: " + UniqueID);
            if (ClickType == BoCellClickType.ct_Double)
                m_Form.Raise(m_Form.NewEvent(BoEventTypes.et_DOUBLE_CLICK, UniqueID));
            else if (ClickType == BoCellClickType.ct_Right)
                m_Form.App.RaiseRightClick(new ContextMenuInfo { FormUID = m_Form.UniqueID, ItemUID = UniqueID, BeforeAction = true });
            else
                Press();
        }

        internal bool Press()
        {
            m_Form.ActiveItem = UniqueID;
            if (!m_Form.Raise(m_Form.NewEvent(BoEventTypes.et_CLICK, UniqueID)))
                return false;
            switch (Type)
            {
                case BoFormItemTypes.it_BUTTON:
                case BoFormItemTypes.it_BUTTON_COMBO:
                case BoFormItemTypes.it_CHECK_BOX:
                case BoFormItemTypes.it_OPTION_BUTTON:
                case BoFormItemTypes.it_FOLDER:
                case BoFormItemTypes.it_LINKED_BUTTON:
                    break;
                default:
                    return true;
            }
            BoFormMode mode = m_Form.Mode;
            return m_Form.Raise(m_Form.NewEvent(BoEventTypes.et_ITEM_PRESSED, UniqueID), () =>
            {
                if (Type == BoFormItemTypes.it_CHECK_BOX)
                    Set(Get() == ValOn ? ValOff : ValOn);
                else if (Type == BoFormItemTypes.it_OPTION_BUTTON || Type == BoFormItemTypes.it_FOLDER)
                    SelectInGroup();
                else if (Type == BoFormItemTypes.it_BUTTON && UniqueID == "1")
                    DefaultOk(mode);
                else if (Type == BoFormItemTypes.it_BUTTON && UniqueID == "2")
                    m_Form.Close();
                if ((Type == BoFormItemTypes.it_CHECK_BOX || Type == BoFormItemTypes.it_OPTION_BUTTON) && AffectsFormMode && m_Form.Mode == BoFormMode.fm_OK_MODE)
                    m_Form.Mode = BoFormMode.fm_UPDATE_MODE;
            });
        }

        /// <summary>The client's own work for button "1": data event for add/update, then OK mode.</summary>
        private void DefaultOk(BoFormMode mode)
        {
            if (mode == BoFormMode.fm_FIND_MODE && m_Form.DataBrowser.BrowseBy != "")
                Find();
            if (mode != BoFormMode.fm_ADD_MODE && mode != BoFormMode.fm_UPDATE_MODE)
                return;
            BoEventTypes type = mode == BoFormMode.fm_ADD_MODE ? BoEventTypes.et_FORM_DATA_ADD : BoEventTypes.et_FORM_DATA_UPDATE;
            var info = new BusinessObjectInfo { FormUID = m_Form.UniqueID, FormTypeEx = m_Form.TypeEx, EventType = type, Type = m_Form.BusinessObject.Type, BeforeAction = true };
            if (!m_Form.App.RaiseFormData(info))
                return;
            string key = mode == BoFormMode.fm_ADD_MODE ? AddObject() : "";
            m_Form.App.RaiseFormData(new BusinessObjectInfo { FormUID = info.FormUID, FormTypeEx = info.FormTypeEx, EventType = type, Type = info.Type, ObjectKey = key, ActionSuccess = true });
            if (mode == BoFormMode.fm_UPDATE_MODE)
                m_Form.Mode = BoFormMode.fm_OK_MODE;
        }

        /// <summary>A document UDO form adds the header row of its first DB data source through the object; returns its key.</summary>
        private string AddObject()
        {
            SAPbobsCOM.GeneralService service = m_Form.ObjectService();
            DBDataSource source = m_Form.HeaderSource;
            if (service == null || source == null || source.Size == 0 || !source.Columns.Contains("DocEntry"))
                return "";
            SAPbobsCOM.GeneralData data = service.GetDataInterface(SAPbobsCOM.GeneralServiceDataInterfaces.gsGeneralData);
            foreach (string column in source.Columns.Where(c => c != "DocEntry"))
                if (source.GetValue(column, source.Offset) != "")
                    data.SetProperty(column, source.GetValue(column, source.Offset));
            return "<DocEntry>" + service.Add(data).GetProperty("DocEntry") + "</DocEntry>";
        }

        /// <summary>Find mode: loads the record whose browse-by field holds the value entered, then OK mode.</summary>
        private void Find()
        {
            DataBind bind = m_Form.Items.Item(m_Form.DataBrowser.BrowseBy).DataBind;
            DBDataSource source = m_Form.DataSources.DBDataSources.Item(bind.TableName);
            var conditions = new Conditions();
            Condition condition = conditions.Add();
            condition.Alias = bind.Alias;
            condition.CondVal = bind.Read(-1);
            source.Query(conditions);
            if (source.Size == 0)
            {
                m_Form.App.StatusBar.SetText("No matching records found", BoMessageTime.bmt_Short, BoStatusBarMessageType.smt_Error);
                return;
            }
            var info = new BusinessObjectInfo { FormUID = m_Form.UniqueID, FormTypeEx = m_Form.TypeEx, EventType = BoEventTypes.et_FORM_DATA_LOAD, Type = m_Form.BusinessObject.Type, ObjectKey = "<" + bind.Alias + ">" + condition.CondVal + "</" + bind.Alias + ">", BeforeAction = true };
            m_Form.App.RaiseFormData(info);
            m_Form.Mode = BoFormMode.fm_OK_MODE;
            m_Form.App.RaiseFormData(new BusinessObjectInfo { FormUID = info.FormUID, FormTypeEx = info.FormTypeEx, EventType = info.EventType, Type = info.Type, ObjectKey = info.ObjectKey, ActionSuccess = true });
        }

        internal void SelectInGroup()
        {
            if (DataBind.DataBound)
            {
                Set(ValOn);
                return;
            }
            lock (Application.Sync)
            {
                foreach (Item other in m_Form.Items.All())
                    if (other != this && other.Type == Type && other.Group != null && other.Group == Group)
                        other.m_Value = other.ValOff;
                m_Value = ValOn;
            }
        }

        /// <summary>Puts items with GroupWith in one group.</summary>
        internal void JoinGroup(string otherUID)
        {
            lock (Application.Sync)
            {
                Item other = m_Form.Items.Find(otherUID);
                if (other == null) throw new ArgumentException("Item - Invalid item: " + otherUID);
                string group = other.Group ?? other.UniqueID;
                other.Group = group;
                Group = group;
                if (string.IsNullOrEmpty(m_Value)) m_Value = ValOff;
            }
        }

        public string Get()
        {
            if (DataBind.DataBound)
                return DataBind.Read(-1);
            lock (Application.Sync) return Type == BoFormItemTypes.it_STATIC ? Caption : m_Value;
        }

        public void Set(string value)
        {
            if (DataBind.DataBound)
            {
                DataBind.Write(-1, value);
                return;
            }
            lock (Application.Sync)
            {
                if (Type == BoFormItemTypes.it_STATIC) Caption = value ?? "";
                else m_Value = value ?? "";
            }
        }

        internal string Display
        {
            get
            {
                if (Type == BoFormItemTypes.it_BUTTON || Type == BoFormItemTypes.it_FOLDER) return Caption;
                return Get();
            }
        }
    }

    public class DataBind
    {
        private readonly Form m_Form;

        internal DataBind(Form form) { m_Form = form; }

        public bool DataBound { get; private set; }
        public string TableName { get; private set; } = "";
        public string Alias { get; private set; } = "";

        public void SetBound(bool Bound, string TableName = "", string Alias = "")
        {
            DataBound = Bound;
            this.TableName = TableName ?? "";
            this.Alias = Alias ?? "";
            if (Bound && string.IsNullOrEmpty(this.TableName) && m_Form.DataSources.UserDataSources.Find(this.Alias) == null)
                throw new ArgumentException("Data source not found: " + Alias);
        }

        /// <summary>The data table the column is bound to, or null (bound to a DB data source).</summary>
        internal DataTable DataTable { get { return string.IsNullOrEmpty(TableName) ? null : m_Form.DataSources.DataTables.Find(TableName); } }

        /// <summary>Reads the bound value; row -1 means the data source's current row.</summary>
        internal string Read(int row)
        {
            if (string.IsNullOrEmpty(TableName))
                return m_Form.DataSources.UserDataSources.Item(Alias).Value;
            DataTable dt = DataTable;
            if (dt != null)
                return row >= 0 && row < dt.Rows.Count ? Values.ToText(dt.GetValue(Alias, row)) : "";
            DBDataSource ds = m_Form.DataSources.DBDataSources.Item(TableName);
            int r = row < 0 ? ds.Offset : row;
            return r < ds.Size ? ds.GetValue(Alias, r) : "";
        }

        internal void Write(int row, string value)
        {
            if (string.IsNullOrEmpty(TableName))
            {
                m_Form.DataSources.UserDataSources.Item(Alias).Value = value;
                return;
            }
            DataTable dt = DataTable;
            if (dt != null)
            {
                while (dt.Rows.Count <= row) dt.Rows.Add(1);
                dt.SetValue(Alias, row, value);
                return;
            }
            DBDataSource ds = m_Form.DataSources.DBDataSources.Item(TableName);
            int r = row < 0 ? ds.Offset : row;
            if (ds.Size == 0 && r == 0) ds.InsertRecord(0);
            ds.SetValue(Alias, r, value);
        }
    }
}
