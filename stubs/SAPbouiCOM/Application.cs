// Stand-in for the ERP client's UI API (Interop.SAPbouiCOM): the headless client itself (connection, application, company, status bar, events).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace SAPbouiCOM
{
    public interface IEvbetixGuiApi
    {
        void Connect(string ConnectionStr);
        Application GetApplication(int AppId = -1);
        int GetAppIdFromProcessId(int ProcessId);
    }

    /// <summary>Entry point of an add-on: connects to the (in-process) client and hands out its application.</summary>
    public class EvbetixGuiApi : IEvbetixGuiApi
    {
        private string m_ConnectionString;

        public void Connect(string ConnectionStr)
        {
            if (ConnectionStr == null)
                throw new ArgumentNullException(nameof(ConnectionStr), "Connection string missing");
            // Any non-null string is accepted and only stored, with nothing checked against a
            // running client, whereas the UI API's Connect throws when no running client matches
            // the connection string.
            m_ConnectionString = ConnectionStr;
        }

        public Application GetApplication(int AppId = -1)
        {
            if (m_ConnectionString == null)
                throw new InvalidOperationException("Not connected to the client");
            // AppId is ignored and every call returns the same process-wide client, whereas the UI
            // API uses it to choose among running clients.
            return Application.Instance;
        }

        public int GetAppIdFromProcessId(int ProcessId)
        {
            return ProcessId == System.Diagnostics.Process.GetCurrentProcess().Id ? 1 : -1;
        }
    }

    public class EvbetixGuiApiClass : EvbetixGuiApi { }

    public delegate void ItemEventHandler(string FormUID, ref ItemEvent pVal, out bool BubbleEvent);
    public delegate void MenuEventHandler(ref MenuEvent pVal, out bool BubbleEvent);
    public delegate void AppEventHandler(BoAppEventTypes EventType);
    public delegate void FormDataEventHandler(ref BusinessObjectInfo BusinessObjectInfo, out bool BubbleEvent);
    public delegate void RightClickEventHandler(ref ContextMenuInfo eventInfo, out bool BubbleEvent);

    /// <summary>The client: one per process, built on first use.</summary>
    public class Application
    {
        internal static readonly object Sync = new object();
        private static Application s_Instance;

        internal static Application Instance
        {
            get
            {
                lock (Sync)
                {
                    if (s_Instance == null)
                    {
                        s_Instance = new Application();
                        s_Instance.Start();
                    }
                    return s_Instance;
                }
            }
        }

        public event ItemEventHandler ItemEvent;
        public event MenuEventHandler MenuEvent;
        public event AppEventHandler AppEvent;
        public event FormDataEventHandler FormDataEvent;
        public event RightClickEventHandler RightClickEvent;

        private EventFilters m_Filter;
        private readonly Queue<int> m_Answers = new Queue<int>();
        private int m_NextFormNumber = 1;
        private Commands m_Commands;

        public Forms Forms { get; }
        public Menus Menus { get; }
        public StatusBar StatusBar { get; }
        public Company Company { get; }
        public Desktop Desktop { get; } = new Desktop();
        public int FontHeight { get; set; } = 10;
        /// <summary>
        /// The language starts as German whatever the logged-on user's settings are, whereas the
        /// real client reports the user's own language.
        /// </summary>
        public BoLanguages Language { get; internal set; } = BoLanguages.ln_German;
        public string SkinStyle { get; } = "Headless";

        internal Application()
        {
            Forms = new Forms(this);
            Menus = Menus.CreateMainMenu(this);
            StatusBar = new StatusBar();
            Company = new Company();
        }

        private void Start()
        {
            // The main window (form type 169) that the add-ons freeze and read.
            var main = new Form(this, "169_1", "169", "Main Menu") { IsSystem = true, Visible = true };
            main.Items.Add("8", BoFormItemTypes.it_STATIC).Specific.Caption = "Period [" + DateTime.Today.Year + "]";
            Forms.Register(main);
            // The client's own standing windows, hidden: a real client always has several forms open besides its main window.
            Forms.Register(new Form(this, "198_1", "198", "Messages/Alerts Overview") { IsSystem = true });
            Forms.Register(new Form(this, "Desktop_1", "Desktop", "Desktop") { IsSystem = true });
            Forms.Register(new Form(this, "951_1", "951", "General Authorizations") { IsSystem = true });
            main.Select();
            CrystalReportForm.Install(this);
            m_Commands = new Commands(this);
            m_Commands.StartReader();
        }

        internal string NextFormUID(string prefix) { lock (Sync) return prefix + (m_NextFormNumber++); }

        /// <summary>Runs one command line as if a person had typed it; returns what it printed.</summary>
        public string ExecuteCommand(string CommandLine)
        {
            return m_Commands.Execute(CommandLine);
        }

        /// <summary>
        /// No dialog is shown and nothing waits for a user, unlike the UI API's modal box: the
        /// answer is the next one queued by QueueAnswer or else DefaultBtn, and an answer outside
        /// the shown buttons also becomes DefaultBtn.
        /// </summary>
        public int MessageBox(string Text, int DefaultBtn = 1, string Btn1Caption = "Ok", string Btn2Caption = "", string Btn3Caption = "")
        {
            string[] buttons = new[] { Btn1Caption, Btn2Caption, Btn3Caption };
            int count = buttons.Count(b => !string.IsNullOrEmpty(b));
            if (count == 0) { buttons[0] = "Ok"; count = 1; }
            int answer;
            lock (Sync) answer = m_Answers.Count > 0 ? m_Answers.Dequeue() : DefaultBtn;
            if (answer < 1 || answer > count) answer = DefaultBtn;
            Host.Print("MESSAGE", Text + "  [" + string.Join(" | ", buttons.Where(b => !string.IsNullOrEmpty(b))) + "] -> " + answer + " " + buttons[answer - 1]);
            return answer;
        }

        public void SetStatusBarMessage(string Text, BoMessageTime Seconds = BoMessageTime.bmt_Short, bool IsError = true)
        {
            // Seconds is ignored, and the text is printed as a line instead of being shown in a
            // status bar.
            StatusBar.SetText(Text, Seconds, IsError ? BoStatusBarMessageType.smt_Error : BoStatusBarMessageType.smt_Warning);
        }

        internal void QueueAnswer(int button) { lock (Sync) m_Answers.Enqueue(button); }

        /// <summary>
        /// Only these three object types can be created here, and any other BoCreatableObjectType
        /// throws ArgumentException, although the UI API creates more kinds.
        /// </summary>
        public object CreateObject(BoCreatableObjectType Object)
        {
            switch (Object)
            {
                case BoCreatableObjectType.cot_MenuCreationParams: return new MenuCreationParams();
                case BoCreatableObjectType.cot_FormCreationParams: return new FormCreationParams();
                case BoCreatableObjectType.cot_Conditions: return new Conditions();
            }
            throw new ArgumentException("Object type not supported: " + Object);
        }

        /// <summary>Builds and updates forms from batch XML (Application/forms/action ...).</summary>
        public void LoadBatchActions(ref string XmlStr)
        {
            FormXml.Load(this, XmlStr);
        }

        public void SetFilter(EventFilters oFilters = null)
        {
            lock (Sync) m_Filter = oFilters;
        }

        public EventFilters GetFilter()
        {
            lock (Sync) return m_Filter ?? new EventFilters();
        }

        /// <summary>Opens a menu entry as a click would: menu event before, the client's own action, menu event after.</summary>
        public void ActivateMenuItem(string MenuUID)
        {
            MenuItem item = Menus.Find(MenuUID);
            if (item == null)
                throw new ArgumentException("Menu item not found: " + MenuUID);
            item.Activate();
        }

        internal void RunMenu(MenuItem item)
        {
            if (!item.Enabled)
                throw new InvalidOperationException("Menu item is disabled: " + item.UID);
            var before = new MenuEvent { MenuUID = item.UID, BeforeAction = true };
            if (!RaiseMenu(before))
                return;
            Form active = Forms.ActiveFormOrNull;
            // Only these five menu UIDs get an action of the client's own, so any other entry
            // raises its before and after menu events and does nothing else, unlike the real
            // client.
            switch (item.UID)
            {
                case "1281": if (active != null) active.Mode = BoFormMode.fm_FIND_MODE; break;
                case "1282": if (active != null) active.Mode = BoFormMode.fm_ADD_MODE; break;
                case "1283": if (active != null) active.RemoveRecord(); break;
                case "1286": if (active != null && !active.IsSystem) active.Close(); break;
                case "5890": if (active != null) Host.Print("FORM", "settings of " + active.UniqueID + " for table " + active.Settings.MatrixUID); break;
            }
            RaiseMenu(new MenuEvent { MenuUID = item.UID, BeforeAction = false, ActionSuccess = true });
        }

        #region raising events

        private bool Passes(BoEventTypes type, string formTypeEx)
        {
            EventFilters filter;
            lock (Sync) filter = m_Filter;
            if (filter == null)
                return true;
            EventFilter f = filter.Find(type);
            return f != null && f.Accepts(formTypeEx);
        }

        internal bool RaiseItem(ItemEvent pVal)
        {
            if (!Passes(pVal.EventType, pVal.FormTypeEx))
                return true;
            bool result = true;
            foreach (ItemEventHandler handler in Handlers(ItemEvent))
                Call(() => { bool bubble; handler(pVal.FormUID, ref pVal, out bubble); result &= bubble; });
            return result;
        }

        internal bool RaiseMenu(MenuEvent pVal)
        {
            if (!Passes(BoEventTypes.et_MENU_CLICK, null))
                return true;
            bool result = true;
            foreach (MenuEventHandler handler in Handlers(MenuEvent))
                Call(() => { bool bubble; handler(ref pVal, out bubble); result &= bubble; });
            return result;
        }

        internal bool RaiseFormData(BusinessObjectInfo info)
        {
            if (!Passes(info.EventType, info.FormTypeEx))
                return true;
            bool result = true;
            foreach (FormDataEventHandler handler in Handlers(FormDataEvent))
                Call(() => { bool bubble; handler(ref info, out bubble); result &= bubble; });
            return result;
        }

        internal bool RaiseRightClick(ContextMenuInfo info)
        {
            bool result = true;
            foreach (RightClickEventHandler handler in Handlers(RightClickEvent))
                Call(() => { bool bubble; handler(ref info, out bubble); result &= bubble; });
            return result;
        }

        internal void RaiseApp(BoAppEventTypes type)
        {
            foreach (AppEventHandler handler in Handlers(AppEvent))
                Call(() => handler(type));
        }

        private static IEnumerable<T> Handlers<T>(T handlers) where T : class
        {
            var d = handlers as Delegate;
            return d == null ? Enumerable.Empty<T>() : d.GetInvocationList().Cast<T>();
        }

        private static void Call(Action a)
        {
            try { a(); }
            catch (Exception ex) { Host.Print("ERROR", "event handler failed: " + (ex.InnerException ?? ex).Message); }
        }

        #endregion
    }

    public interface ICompany
    {
        string GetConnectionContext(string Cookie);
    }

    /// <summary>The company the client is logged on to; its data come from the company database.</summary>
    public class Company : ICompany
    {
        private SAPbobsCOM.Company m_DICompany;
        private string m_DIFile;

        public string Localization
        {
            get { return Convert.ToString(Db.Scalar("SELECT \"LawsSet\" FROM CINF")); }
        }

        public string UserName { get { return Db.Company.UserName; } }

        /// <summary>The connection context for the cookie of a data-API company (single sign-on).</summary>
        public string GetConnectionContext(string Cookie)
        {
            // The UI API hands back an opaque context for the data API's login, while this stub
            // returns only the cookie and the user name joined by a bar.
            return Cookie + "|" + UserName;
        }

        /// <summary>A connected data-API company on the same company database.</summary>
        public SAPbobsCOM.Company GetDICompany()
        {
            lock (Application.Sync)
            {
                if (m_DICompany == null || m_DIFile != SAPbobsCOM.Company.DatabaseFile)
                {
                    m_DIFile = SAPbobsCOM.Company.DatabaseFile;
                    m_DICompany = Db.Connect();
                }
                return m_DICompany;
            }
        }
    }

    /// <summary>The mouse over the client's windows, as a system mouse hook sees it: a drag from one screen point to another, each with the window under it.</summary>
    public static class Mouse
    {
        public static event Action<int, int, IntPtr, int, int, IntPtr> Dragged;

        internal static void Drag(int downX, int downY, IntPtr downWindow, int upX, int upY, IntPtr upWindow)
        {
            Dragged?.Invoke(downX, downY, downWindow, upX, upY, upWindow);
        }
    }

    public class Desktop
    {
        /// <summary>
        /// These are fixed values, not the size of the actual screen.
        /// </summary>
        public int Height { get; set; } = 1024;
        public int Width { get; set; } = 1280;
    }

    public class StatusBar
    {
        public void SetText(string Text, BoMessageTime Seconds = BoMessageTime.bmt_Short, BoStatusBarMessageType Type = BoStatusBarMessageType.smt_Error)
        {
            Host.Print("STATUS", "[" + Type.ToString().Substring(4) + "] " + Text);
        }

        public ProgressBar CreateProgressBar(string Text, int Maximum, bool Stoppable)
        {
            // Stoppable is ignored, so no user can stop this bar, unlike a stoppable bar in the
            // client.
            return new ProgressBar(Text, Maximum);
        }
    }

    public class ProgressBar
    {
        private int m_Value;

        internal ProgressBar(string text, int maximum)
        {
            Text = text;
            Maximum = maximum;
            Host.Print("PROGRESS", text + " 0/" + maximum);
        }

        public string Text { get; set; }
        public int Maximum { get; set; }

        public int Value
        {
            get { return m_Value; }
            set { m_Value = value; Host.Print("PROGRESS", Text + " " + value + "/" + Maximum); }
        }

        public void Stop() { Host.Print("PROGRESS", Text + " done"); }
    }

    /// <summary>Output of the client: one line a message, with a prefix.</summary>
    internal static class Host
    {
        [ThreadStatic] internal static System.Text.StringBuilder Capture;

        internal static void Print(string prefix, string text)
        {
            string line = prefix + ": " + (text ?? "").Replace("\r\n", " / ").Replace('\n', ' ').Replace('\r', ' ');
            lock (Application.Sync) Console.WriteLine(line);
            Capture?.AppendLine(line);
        }
    }

    /// <summary>The client's own connection to the company database (through the data API).</summary>
    internal static class Db
    {
        private static SAPbobsCOM.Company s_Company;
        private static string s_File;
        private static readonly object s_Lock = new object();

        internal static SAPbobsCOM.Company Connect()
        {
            var company = new SAPbobsCOM.CompanyClass();
            int rc = company.Connect();
            if (rc != 0)
                throw new InvalidOperationException("Company database: " + company.GetLastErrorDescription() + " (" + rc + ")");
            return company;
        }

        internal static SAPbobsCOM.Company Company
        {
            get
            {
                // The client follows its company setting: another file is another company.
                lock (s_Lock)
                {
                    if (s_Company == null || s_File != SAPbobsCOM.Company.DatabaseFile)
                    {
                        s_File = SAPbobsCOM.Company.DatabaseFile;
                        s_Company = Connect();
                    }
                    return s_Company;
                }
            }
        }

        /// <summary>Runs a query; returns the column names and the rows.</summary>
        internal static List<object[]> Query(string sql, out string[] columns)
        {
            lock (s_Lock)
            {
                var rs = (SAPbobsCOM.Recordset)Company.GetBusinessObject(SAPbobsCOM.BoObjectTypes.BoRecordset);
                rs.DoQuery(sql);
                int n = rs.Fields.Count;
                columns = new string[n];
                for (int i = 0; i < n; i++)
                    columns[i] = rs.Fields.Item(i).Name;
                var rows = new List<object[]>();
                while (!rs.EoF)
                {
                    var row = new object[n];
                    for (int i = 0; i < n; i++)
                        row[i] = rs.Fields.Item(i).Value;
                    rows.Add(row);
                    rs.MoveNext();
                }
                return rows;
            }
        }

        internal static object Scalar(string sql)
        {
            string[] columns;
            var rows = Query(sql, out columns);
            return rows.Count > 0 && columns.Length > 0 ? rows[0][0] : null;
        }
    }
}
