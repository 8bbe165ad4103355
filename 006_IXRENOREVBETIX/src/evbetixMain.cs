/*
 * Hosts the add-on core inside the desktop client. It holds the UI application and DI company
 * handles, loads plugin modules, and routes UI events to them in EventStep order. The startup
 * helpers connect DI, check the database, build the menu, load plugins, register event filters,
 * install the drag-drop hook and check data definitions. Each helper appends a timestamped step
 * line and " -- OK" to one log string passed by ref. Item, menu, form-data and right-click events
 * get core handling first, then go to plugins until one returns false, which cancels the event. A
 * company change disposes everything and reloads, and a shutdown disconnects and ends the process.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;

using SAPbouiCOM;
using SAPbobsCOM;

using IXRENOR.EVBETIX.Interface;
using IXRENOR.EVBETIX.DragDrop;

namespace IXRENOR.EVBETIX
{
    public partial class evbetixMain : IDisposable, ISBORef
    {
        #region Properties
        private int iNewLineCode = -1;
        /// <summary>
        /// The menu entry and the settings form use the same string. evbetixApp_MenuEvent matches
        /// it as a menu UID to open the dialog. evbetixApp_ItemEvent matches it as a form UID and
        /// hands that form's events to Settings_ItemEvent.
        /// </summary>
        private const string strMenuUIDSettingsForm = "E999_5";
        private const string strFormUIDSettingsForm = "E999_5";
        /// <summary>
        /// Fixed UID of the plugin settings dialog. OpenPluginSettings reuses an open instance by
        /// this UID. Item events of this form go to PluginSettings_ItemEvent, and its return value
        /// becomes BubbleEvent without any plugin dispatch.
        /// </summary>
        private const string strFormUIDPluginSettingsForm = "PlugSett";
        private SAPbouiCOM.Application m_evbetixApplication = null;
        private Configuration m_clsConfig = null;
        private EvbetixUI m_clsUI = null;
        private EvbetixDI m_clsDI = null;

        private EvbetixHelp m_clsHelp = null;
        /// <summary>
        /// The constructor replaces this instance with its argument, and ConnectToDI replaces it
        /// again with the DI company taken from the UI session. Shutdown releases the COM object
        /// and sets the field to null.
        /// </summary>
        private SAPbobsCOM.Company m_evbetixCompany = new SAPbobsCOM.CompanyClass();
        private EVBETIXErrorLog m_clsErrorLog = null;
        private EVBETIXMessage m_clsMessages = null;
        private Translations m_clsTranslation = null;
        private IXRENOR.EVBETIX.Authentication.Authentication m_clsAuthentication = null;
        private string strStartupMessage = string.Empty;
        private string strAddonName = string.Empty;
        private string m_sLicenseKey;
        private string m_sLastFormUID = "";
        /// <summary>
        /// Maps a plugin code to the data-definition SQL of each plugin whose stored version is
        /// lower than its own. CheckDataDefinitions fills it, UpdateDataDefinition runs it, and
        /// DisposeAll replaces it with an empty table before a reload.
        /// </summary>
        private Hashtable oUpdatePlugins = new Hashtable();
        /// <summary>
        /// When false, the before-action handling of menu 5890 in evbetixApp_MenuEvent skips the
        /// matrix request. The item handler sets it false only around its own activation of that
        /// menu.
        /// </summary>
        private bool bShowSettingsForm = true;
        private string m_strFrameWorkCode = "SAP";
        /// <summary>
        /// Besides naming the framework, this value is the UniqueID of the popup menu that
        /// CreateMainMenu adds and DeleteMainMenu removes. It is also the text of the E000 entry in
        /// the plugin settings combo.
        /// </summary>
        private string m_strFrameWorkName = "B1Framework";
        /// <summary>
        /// Becomes true after the first subscription to the hook's drag-drop event. It stays true
        /// across DisposeAll, so a later LoadDragDropForms only reinstalls the hook.
        /// </summary>
        private Boolean DragDropEnabled = false;
        /// <summary>
        /// Copy of the last drop's down and up positions. HandleMouseDragDrop writes it before
        /// starting the thread, and the CheckDragDrop thread reads it.
        /// </summary>
        private IXRENOR.EVBETIX.DragDrop.EvbetixMouseDragDropHook.MouseDragDropEventArgs dragDropArguments;
        /// <summary>
        /// True while CheckDragDrop runs. HandleMouseDragDrop returns at once while it is set, so a
        /// drag-drop that arrives during a check is dropped, not queued.
        /// </summary>
        private Boolean dragDropWorking = false;
        public static bool IsDbConnectionConfirmed;
        public static bool DbUseRecordSet;
        public bool RestartInvoked;
        /// <summary>
        /// Menu UID under which the framework popup is added by CreateMainMenu and removed by
        /// DeleteMainMenu.
        /// </summary>
        internal const string EvbetixModulesMenuUID = "43520";
        #endregion

        #region Interface parameters
        public SAPbouiCOM.Application EVBETIX_Application
        {
            get { return m_evbetixApplication; }
        }

        public SAPbobsCOM.Company EVBETIX_Company
        {
            get { return m_evbetixCompany; }
        }

        public IConfig Config
        {
            get { return m_clsConfig; }
        }

        public ISBOUI evbetixUI
        {
            get { return m_clsUI; }
        }

        public ISBODI evbetixDI
        {
            get { return m_clsDI; }
        }

        public ISBOHelp evbetixHelp
        {
            get { return m_clsHelp; }
        }

        public ISBOErrorLog evbetixErrorLog
        {
            get { return m_clsErrorLog; }
        }
        public ISBOMessages evbetixMessages
        {
            get { return m_clsMessages; }
        }

        public Translations Translation
        {
            get { return m_clsTranslation; }
        }

        #region Dynamic Authority
        public ISBOAuthentication evbetixAuthentication
        {
            get { return m_clsAuthentication; }
        }

        /// <summary>
        /// Loads the plugin assemblies named by the constructor's file list and owns PluginList.
        /// Every dispatch loop in this class sorts that list by EventStep before calling plugins.
        /// </summary>
        private Base.plugins m_Plugins = new Base.plugins();

        /// <summary>
        /// The event filters each plugin declared, keyed by plugin instance. LoadEvents rebuilds
        /// it. The item and form-data handlers consult it to decide whether a plugin receives an
        /// event.
        /// </summary>
        private Dictionary<IPlugin, List<EventFilters>> m_EventsTable = new Dictionary<IPlugin, List<EventFilters>>();

        public List<IPlugin> PluginList
        {
            get { return m_Plugins.PluginList; }
        }
        #endregion
        public EVBETIXCompanys CRMDataBase
        {
            get { return m_CRMDataBase; }
        }
        /// <summary>
        /// Set by CheckDBConnections and SetDBConnections. Its ConnectionString is passed to plugin
        /// loading and used by SavePluginSetting for config updates.
        /// </summary>
        public EVBETIXCompanys ActualDataBase
        {
            get { return m_ActualDataBase; }
        }

        public bool bHana { get; set; }
        #endregion

        /// <summary>
        /// Runs a query on the user table on every access, for the logged-on user's signature, and
        /// compares the SUPERUSER column with Y ignoring case. The HANA branch quotes identifiers
        /// and passes the signature as a string literal. It throws when no row exists, so
        /// LoadPlugins, CheckDBConnections and Settings_Show stop at that point for such a user.
        /// </summary>
        private Boolean bIsSuperUser
        {
            get
            {
                Boolean bResult = false;
                SAPbobsCOM.Recordset oRecordSet = (SAPbobsCOM.Recordset)EVBETIX_Company.GetBusinessObject(SAPbobsCOM.BoObjectTypes.BoRecordset);
                if (!bHana)
                    oRecordSet.DoQuery("SELECT SUPERUSER FROM OUSR WHERE USERID = " + EVBETIX_Company.UserSignature);
                else
                    oRecordSet.DoQuery("SELECT \"SUPERUSER\" FROM \"OUSR\" WHERE \"USERID\" = '" + EVBETIX_Company.UserSignature + "'");
                if (oRecordSet.RecordCount > 0)
                    bResult = oRecordSet.Fields.Item(0).Value.ToString().Equals("Y", StringComparison.OrdinalIgnoreCase);
                else
                    throw new Exception("Show settings dialog failed: User does not exist in OUSR");
                // The recordset COM object is released right after use, then a collection is
                // forced, so no recordset wrapper waits for the finalizer after each check.
                if (Marshal.IsComObject(oRecordSet)) Marshal.ReleaseComObject(oRecordSet);
                GC.Collect();
                return bResult;
            }
        }

        public bool ShowSettingsForm
        {
            get { return bShowSettingsForm; }
            set { bShowSettingsForm = value; }
        }

        public string FrameWorkCode
        {
            get { return m_strFrameWorkCode; }
        }
        public string FrameWorkName
        {
            get { return m_strFrameWorkName; }
        }

        /// <summary>
        /// Maps a plugin code to the form types that plugin wants drag-drop for. A non-empty
        /// dictionary means the mouse hook was installed, so Dispose, DisposeAll and shutdown
        /// unhook only in that case. Adding the same code twice throws, which is why DisposeAll
        /// clears it.
        /// </summary>
        private Dictionary<string, List<string>> m_DragDropForms = new Dictionary<string, List<string>>();
        /// <summary>
        /// In-memory copy of the user/plugin rights table. Settings_Show loads it, SaveSettings
        /// edits it row by row, and Settings_Save writes it back as a whole.
        /// </summary>
        private System.Data.DataTable oERWPLUGINDataTable = new System.Data.DataTable();
        /// <summary>
        /// These three fields pass the definition, plugin code and version to ImportDataDefinition.
        /// The settings handler sets them on the UI thread just before it starts the import thread.
        /// </summary>
        private string sDataDefinition = string.Empty;
        private string sDataDefinitionPlugin = string.Empty;
        private string sDataDefinitionVersion = string.Empty;
        public bool TestRelease { get; set; }

        /// <summary>
        /// Stores the handles, the add-on name and the plugin file list, then runs
        /// LoadApplication(true). A false result aborts construction with EXIT_ON_INIT, so the host
        /// has to catch that exception. TestRelease stays false here, so plugin errors are only
        /// logged and never shown in the status bar.
        /// </summary>
        public evbetixMain(SAPbouiCOM.Application evbetixApplication, SAPbobsCOM.Company evbetixCompany, string StartupMessage, string[] LoadRuntimes, Boolean bHana)
        {
            this.TestRelease = false;
            m_evbetixApplication = evbetixApplication;
            m_evbetixCompany = evbetixCompany;
            strStartupMessage = StartupMessage;
            strAddonName = Settings.AddonName;
            this.bHana = bHana;
            m_Plugins.LoadPluginFileNames = LoadRuntimes;
            bool bResult = LoadApplication(true);
            if (!bResult)
                throw new Exception("EXIT_ON_INIT");
        }

        /// <summary>
        /// Same steps as the first overload. TestVersion sets TestRelease, which also shows plugin
        /// and event errors in the status bar.
        /// </summary>
        public evbetixMain(SAPbouiCOM.Application evbetixApplication, SAPbobsCOM.Company evbetixCompany, string StartupMessage, string[] LoadRuntimes, Boolean bHana, bool TestVersion)
        {
            this.TestRelease = TestVersion;
            m_evbetixApplication = evbetixApplication;
            m_evbetixCompany = evbetixCompany;
            strStartupMessage = StartupMessage;
            strAddonName = Settings.AddonName;
            this.bHana = bHana;
            m_Plugins.LoadPluginFileNames = LoadRuntimes;
            bool bResult = LoadApplication(true);
            if (!bResult)
                throw new Exception("EXIT_ON_INIT");
        }
        /// <summary>
        /// Sets the framework code and name before loading, so the popup menu UID and the E000
        /// combo entry use the given name from the first menu build on.
        /// </summary>
        public evbetixMain(SAPbouiCOM.Application evbetixApplication, SAPbobsCOM.Company evbetixCompany, string StartupMessage, string[] LoadRuntimes, Boolean bHana, bool TestVersion, string sFrameWorkCode, string sFrameworkName)
        {
            m_strFrameWorkCode = sFrameWorkCode;
            m_strFrameWorkName = sFrameworkName;
            this.TestRelease = TestVersion;
            m_evbetixApplication = evbetixApplication;
            m_evbetixCompany = evbetixCompany;
            strStartupMessage = StartupMessage;
            strAddonName = Settings.AddonName;
            this.bHana = bHana;
            m_Plugins.LoadPluginFileNames = LoadRuntimes;
            bool bResult = LoadApplication(true);
            if (!bResult)
                throw new Exception("EXIT_ON_INIT");
        }
        /// <summary>
        /// Runs on the finalizer thread and calls DeleteMainMenu, which disposes every plugin and
        /// removes the framework popup menus. A failure is only logged, and the log text is
        /// discarded.
        /// </summary>
        ~evbetixMain()
        {
            try
            {
                string oResult = string.Empty;
                DeleteMainMenu(ref oResult);
            }
            catch (Exception ex)
            {
                evbetixErrorLog.Log(LogType.Error, ex.Message);
            }
        }
        #region EVBETIX Startup

        public event StartInitializeFinal StartFinal;

        /// <summary>
        /// Only removes the global mouse hook, and only when drag-drop forms were registered.
        /// Plugins and menus are disposed elsewhere, in DeleteMainMenu or DisposeAll.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (m_DragDropForms.Count > 0)
                    EvbetixMouseDragDropHook.Unhook();
            }
            catch (Exception ex)
            {
                evbetixErrorLog.Log(LogType.Error, ex.Message);
            }
        }

        private void evbetixMain_RefreshEvent(string FormUID, int FormTyp)
        {
        }

        private void evbetixMain_CreateEvent()
        {
        }

        /// <summary>
        /// Timer whose elapsed handler checks, on a background task, whether the UI application
        /// still answers.
        /// </summary>
        private System.Timers.Timer oCheckTimer = new System.Timers.Timer();

        /// <summary>
        /// Each tick starts a task that reads the desktop width only as a probe. If that COM call
        /// throws, the client connection is treated as lost. The task then tries a WinForms exit
        /// and then Environment.Exit(0), each in its own try, so a failure of the first still
        /// reaches the second.
        /// </summary>
        private void OCheckTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    //Check if STA active
                    if (EVBETIX_Application.Desktop.Width == 0) ;
                }
                catch
                {
                    try
                    {
                        System.Windows.Forms.Application.Exit();
                    }
                    catch
                    { }
                    try
                    {
                        Environment.Exit(0);
                    }
                    catch
                    { }
                }
            });
        }
        /// <summary>
        /// Starts the translation of form codes on a background task, then calls InitializeFinal on
        /// each plugin in EventStep order on the calling thread. A plugin that throws is logged,
        /// and the remaining plugins still run.
        /// </summary>
        private void evbetixMain_StartFinal()
        {
            Task.Factory.StartNew(() =>
            {
                LoadTranslationForms();
            });
            var oPlugins = from p in PluginList
                           orderby p.EventStep
                           select p;
            foreach (var oPlugin in oPlugins)
                try
                {
                    oPlugin.InitializeFinal();
                }
                catch (Exception ex)
                {
                    evbetixErrorLog.Log(LogType.Error, ex.Message);
                }
        }
        /// <summary>
        /// Polls every 200 ms until a running translation save ends, so form codes are not read
        /// during a save. Each plugin form code is passed by ref through Translation.GetForm and
        /// the result is written back into the plugin's FormCode entry.
        /// </summary>
        private void LoadTranslationForms()
        {
            while (this.Translation.SaveStarted == true)
                Thread.Sleep(200);
            var oPlugins = from p in PluginList
                           orderby p.EventStep
                           select p;
            foreach (var oPlugin in oPlugins)
            {
                try
                {
                    // One try covers a whole plugin, so an exception skips that plugin's remaining
                    // forms but not the later plugins.
                    foreach (var FormCode in oPlugin.FormCodes)
                    {
                        var sFormCode = FormCode.FormCode;
                        this.Translation.GetForm(oPlugin.PluginCode, ref sFormCode);
                        FormCode.FormCode = sFormCode;
                    }
                }
                catch (Exception ex)
                {
                    evbetixErrorLog.Log(LogType.Error, ex.Message);
                }
            }
        }

        /// <summary>
        /// Adds the menu entries that are missing while form type 169 is frozen. It returns true if
        /// anything was added, which tells the language-change caller to update and refresh that
        /// form. Errors are logged, not thrown, and the finally always unfreezes the form.
        /// </summary>
        private Boolean CreateMainMenu(ref string CurrentLog)
        {
            Boolean UIReload = false;
            try
            {
                m_evbetixApplication.Forms.GetFormByTypeAndCount(169, 1).Freeze(true);
                CurrentLog += string.Format("{0} - {1}\r\n", DateTime.Now, "Extend user interface");
                MenuCreationParams objMenuCreationParams = (MenuCreationParams)m_evbetixApplication.CreateObject(BoCreatableObjectType.cot_MenuCreationParams);
                objMenuCreationParams.Type = BoMenuType.mt_POPUP;
                objMenuCreationParams.UniqueID = FrameWorkName;

                // Reads the caption from the Menuname row of the E000 config. A null or empty
                // result falls back to strAddonName, so without that row the popup shows the
                // add-on name.
                object sValue = evbetixDI.EVBETIXExecuteCommandSingleValue("SELECT [U_VALUE] FROM dbo.[@B1FCONFIG] WHERE [U_ID] = 'E000' AND [U_KEY] = 'Menuname'");
                objMenuCreationParams.String = sValue != null && !string.IsNullOrEmpty(sValue.ToString()) ? sValue.ToString() : strAddonName;
                objMenuCreationParams.Enabled = true;

                if (Settings.UseLogo)
                {
                    sValue = evbetixDI.EVBETIXExecuteCommandSingleValue("SELECT [U_VALUE] FROM dbo.[@B1FCONFIG] WHERE [U_ID] = 'E000' AND [U_KEY] = 'Menuimage'");
                    // The image file lies next to the executing assembly. A Menuimage value of
                    // "a.bmp" gives "<assembly folder>\a.bmp", and without that value Logo.bmp is
                    // used.
                    objMenuCreationParams.Image = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\" + (sValue != null && !string.IsNullOrEmpty(sValue.ToString()) ? sValue.ToString() : "Logo.bmp");

                }
                objMenuCreationParams.Position = 99;

                MenuItem objMenu = m_evbetixApplication.Menus.Item(EvbetixModulesMenuUID);
                Menus oMenus = objMenu.SubMenus;
                // Each entry is added only when its UID is missing, so a second call does not
                // duplicate entries. UIReload records whether any entry was created.
                if (!oMenus.Exists(FrameWorkName))
                {
                    UIReload = true;
                    oMenus.AddEx(objMenuCreationParams);
                }

                // The SAPAdmin popup is created under menu 43523 at position 90 with the add-on
                // name. The settings string entry goes under it at position 1, with its caption
                // translated from "Einstellungen".
                if (!oMenus.Exists("SAPAdmin"))
                {
                    UIReload = true;
                    m_clsUI.CreateMenuItem("43523", BoMenuType.mt_POPUP, "SAPAdmin", strAddonName, 90);
                }
                if (!oMenus.Exists(strMenuUIDSettingsForm))
                {
                    UIReload = true;
                    m_clsUI.CreateMenuItem("SAPAdmin", BoMenuType.mt_STRING, strMenuUIDSettingsForm, m_clsTranslation.GetText("E000", TranslationFieldTyp.Value, "Einstellungen"), 1);
                }

                CurrentLog += " -- OK\r\n";
            }
            catch (Exception ex)
            {
                evbetixErrorLog.Log(LogType.Error, ex.Message);
            }
            finally
            {
                m_evbetixApplication.Forms.GetFormByTypeAndCount(169, 1).Freeze(false);
            }
            return UIReload;
        }

        /// <summary>
        /// Disposes plugins in descending EventStep, the reverse of their start order, with each
        /// failure logged separately. It then removes the framework popup from the modules menu and
        /// from UOAdmin where present. One outer try covers both removals, so an error skips the
        /// rest but " -- OK" is still appended. PluginList itself is not cleared here.
        /// </summary>
        public void DeleteMainMenu(ref string CurrentLog)
        {
            CurrentLog += string.Format("{0} - {1}\r\n", DateTime.Now, "Reconnect UI");
            try
            {
                foreach (IPlugin oPlugin in PluginList.OrderByDescending(p => p.EventStep))
                    try { oPlugin.Dispose(); }
                    catch (Exception ex) { evbetixErrorLog.Log(LogType.Error, ex.Message); }
                MenuItem objMenu = m_evbetixApplication.Menus.Item(EvbetixModulesMenuUID);
                Menus oMenus = objMenu.SubMenus;
                if (oMenus.Exists(FrameWorkName))
                    oMenus.RemoveEx(FrameWorkName);

                objMenu = m_evbetixApplication.Menus.Item("UOAdmin");
                oMenus = objMenu.SubMenus;
                if (oMenus.Exists(FrameWorkName))
                    oMenus.RemoveEx(FrameWorkName);
            }
            catch (Exception ex)
            {
                evbetixErrorLog.Log(LogType.Error, ex.Message);
            }
            CurrentLog += " -- OK\r\n";
        }

        /// <summary>
        /// Clears the plugin list and reads the licences. It then lets m_Plugins load modules for
        /// the current connection string, user name and superuser flag, and m_Plugins appends its
        /// own log text to sAddon and may replace m_clsDI by ref. After that, each plugin gets
        /// evbetixRef and Initialize in EventStep order while form type 169 is frozen, and a
        /// failing plugin is logged without stopping the others.
        /// </summary>
        private void LoadPlugins(ref string CurrentLog)
        {
            m_Plugins.PluginList.Clear();
            CurrentLog += string.Format("{0} - {1}\r\n", DateTime.Now, "Load plugin modules");
            GetLicence();
            string sAddon = "";
            // bIsSuperUser runs its query here. If the user is missing from the user table it
            // throws, and plugin loading stops before any Initialize.
            m_Plugins.LoadPlugins(ActualDataBase.ConnectionString, m_evbetixApplication.Company.UserName,bIsSuperUser,ref sAddon,ref m_clsDI);
            CurrentLog += sAddon;

            // Initialize all plugin modules ...
            try
            {
                m_evbetixApplication.Forms.GetFormByTypeAndCount(169, 1).Freeze(true);
                var oPlugins = from p in PluginList
                               orderby p.EventStep
                               select p;

                foreach (IPlugin oPlugin in oPlugins)
                {
                    try
                    {
                        // evbetixRef is set before Initialize so that plugins can use the core during
                        // initialization.
                        oPlugin.evbetixRef = this;
                        oPlugin.Initialize();
                    }
                    catch (Exception ex)
                    {
                        evbetixErrorLog.Log(LogType.Error, ex.Message);
                    }
                }
            }
            finally
            {
                m_evbetixApplication.Forms.GetFormByTypeAndCount(169, 1).Freeze(false);
            }
            CurrentLog += " -- OK\r\n";
        }

        /// <summary>
        /// Builds one UI event filter for the whole add-on. A fixed set of event types and form
        /// types used by the core dialogs is merged with the filters every plugin declares. Only
        /// the event and form-type pairs registered here reach the handlers below, so a plugin that
        /// does not declare an event never receives it.
        /// </summary>
        private void LoadEvents(ref string CurrentLog)
        {
            CurrentLog += string.Format("{0} - {1}\r\n", DateTime.Now, "Register core and module events");
            m_EventsTable.Clear();

            // Plugin Events
            foreach (IPlugin oPlugin in PluginList.OrderBy(p => p.EventStep))
            {
                // The table is cleared first. A plugin instance listed twice would make Add throw.
                m_EventsTable.Add(oPlugin, oPlugin.GetEventFilters());
            }

            Dictionary<BoEventTypes, List<string>> oFilters = new Dictionary<BoEventTypes, List<string>>();
            oFilters.Add(BoEventTypes.et_ITEM_PRESSED, new List<string>() { "2000000012", "2000000013", "2000000015", "2000000016" });
            // FORM_ACTIVATE starts with no core form types. Plugin form types for it are merged in
            // below, and the item handler passes activation to every plugin anyway.
            oFilters.Add(BoEventTypes.et_FORM_ACTIVATE, new List<string>());
            oFilters.Add(BoEventTypes.et_VALIDATE, new List<string>() { "2000000015" });
            oFilters.Add(BoEventTypes.et_MATRIX_LINK_PRESSED, new List<string>() { "198", "2000000013" });
            oFilters.Add(BoEventTypes.et_GOT_FOCUS, new List<string>() { "2000000013" });
            oFilters.Add(BoEventTypes.et_LOST_FOCUS, new List<string>() { "2000000013" });
            oFilters.Add(BoEventTypes.et_COMBO_SELECT, new List<string>() { "2000000015" });
            oFilters.Add(BoEventTypes.et_CHOOSE_FROM_LIST, new List<string>() { "2000000012" });
            oFilters.Add(BoEventTypes.et_FORM_RESIZE, new List<string>() { "2000000013", "2000000015" });
            oFilters.Add(BoEventTypes.et_FORM_CLOSE, new List<string>() { "951" });

            foreach (List<EventFilters> oPluginFilters in m_EventsTable.Values)
                foreach (var oFilter in oPluginFilters)
                {
                    // For an event type already present, the plugin's form types are unioned in
                    // without duplicates; a filter for ITEM_PRESSED on form type "X" adds "X" to
                    // the four core entries. An unknown event type gets a new copy of the plugin's
                    // list, so later merges never change the plugin's own FormTypes.
                    if (oFilters.ContainsKey(oFilter.EventType))
                    {
                        List<string> oFormTypes = oFilters[oFilter.EventType];
                        foreach (string sFormType in oFilter.FormTypes)
                        {
                            if (!oFormTypes.Contains(sFormType)) { oFormTypes.Add(sFormType); }
                        }
                    }
                    else
                        oFilters.Add(oFilter.EventType, new List<string>(oFilter.FormTypes));
                }

            SAPbouiCOM.EventFilters oEventFilters = new SAPbouiCOM.EventFiltersClass();

            foreach (BoEventTypes BoType in oFilters.Keys)
            {
                SAPbouiCOM.EventFilter oFilter = oEventFilters.Add(BoType);
                foreach (string sFormType in oFilters[BoType])
                {
                    try
                    {
                        // A form type the UI API rejects is logged and skipped, and the other form
                        // types of the same event still register.
                        oFilter.AddEx(sFormType);
                    }
                    catch (Exception ex)
                    {
                        evbetixErrorLog.Log(LogType.Error, ex.Message);
                    }
                }
            }

            // MENU_CLICK is added after the loop without form types, so evbetixApp_MenuEvent
            // receives menu clicks independent of the lists above.
            oEventFilters.Add(BoEventTypes.et_MENU_CLICK);
            // Replaces the application's event filter with the one just built. DisposeAll resets
            // it before a reload.
            m_evbetixApplication.SetFilter(oEventFilters);
            CurrentLog += " -- OK\r\n";
        }

        /// <summary>
        /// Collects, per plugin in EventStep order, the form types it wants drag-drop for. If any
        /// plugin returns some, the global mouse hook is installed through SetHookProc(10).
        /// </summary>
        private void LoadDragDropForms(ref string sLog)
        {
            // Load Forms for DragDrop ...
            foreach (IPlugin oPlugin in PluginList.OrderBy(p => p.EventStep))
            {
                var oFormTypes = oPlugin.GetDragDropForms();
                // Plugins that return an empty list are not stored, so the count alone tells
                // whether the hook is needed.
                if (oFormTypes.Count > 0) { m_DragDropForms.Add(oPlugin.PluginCode, oFormTypes); }
            }

            // Start DragDrop if minimal one plugin used ...
            if (m_DragDropForms.Count > 0)
            {
                // Subscribed once: a restart of the framework loads the forms again.
                if (!DragDropEnabled)
                    EvbetixMouseDragDropHook.OnDragDop += new EventHandler<EvbetixMouseDragDropHook.MouseDragDropEventArgs>((s, e) => HandleMouseDragDrop(e));
                DragDropEnabled = true;
                EvbetixMouseDragDropHook.SetHookProc(10);
            }
        }

        /// <summary>
        /// Called from the mouse hook for each drag-drop. It copies the down and up positions into
        /// a field and starts CheckDragDrop on a new STA thread, so the hook callback does not wait
        /// for the COM calls that follow.
        /// </summary>
        private void HandleMouseDragDrop(EvbetixMouseDragDropHook.MouseDragDropEventArgs e)
        {
            if (dragDropWorking == true)
                return;
            try
            {
                dragDropArguments = new EvbetixMouseDragDropHook.MouseDragDropEventArgs();
                dragDropArguments.DownPosition = e.DownPosition;
                dragDropArguments.UpPosition = e.UpPosition;

                Thread oThread = new Thread(CheckDragDrop);
                oThread.SetApartmentState(ApartmentState.STA);
                oThread.Start();
            }
            catch (System.Exception ex)
            { evbetixErrorLog.Log(LogType.Error, ex.Message); }
        }

        /// <summary>
        /// Acts only when the active form's type is registered by some plugin and the button went
        /// down and up in the same window. DragDopEVBETIXInfo then resolves the form and item UIDs
        /// under both positions, and if any of the four is empty the drop is ignored. Each plugin
        /// registered for that form type receives DragDropEvent, provided GetPluginByCode still
        /// finds it.
        /// </summary>
        private void CheckDragDrop()
        {
            try
            {
                dragDropWorking = true;
                IXRENOR.EVBETIX.DragDrop.EvbetixMouseDragDropHook.MouseDragDropEventArgs e = dragDropArguments;
                Form oActualForm = m_evbetixApplication.Forms.ActiveForm;
                string sFormType = oActualForm.TypeEx;

                if (m_DragDropForms.Any(p => p.Value.Contains(sFormType)))
                {
                    // The window handles of both positions are compared. A drag that ends in
                    // another window gives null, and nothing is dispatched.
                    Form oSelectedForm = ((IntPtr)e.DownPosition.WindowHandle) == e.UpPosition.WindowHandle ? oActualForm : null;
                    if (oSelectedForm != null)
                    {
                        Desktop oDesktop = m_evbetixApplication.Desktop;

                        IXRENOR.EVBETIX.DragDrop.DragDopEVBETIXInfo oDragDropInfo = new IXRENOR.EVBETIX.DragDrop.DragDopEVBETIXInfo();

                        oDragDropInfo.EVBETIXForm = oSelectedForm;
                        oDragDropInfo.GetDragDropInfo(m_evbetixApplication, e);

                        // Plausibilitaetscheck ...

                        if (String.IsNullOrEmpty(oDragDropInfo.DownFormUID) || String.IsNullOrEmpty(oDragDropInfo.DownItemUID) || String.IsNullOrEmpty(oDragDropInfo.UpFormUID) || String.IsNullOrEmpty(oDragDropInfo.UpItemUID))
                            return;

                        foreach (var oForm in m_DragDropForms)
                        {
                            if (!oForm.Value.Contains(oActualForm.TypeEx))
                                continue;

                            IPlugin oDlg = GetPluginByCode(oForm.Key);
                            if (oDlg != null)
                                oDlg.DragDropEvent(oDragDropInfo);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from the check and from plugin handlers are logged at debug level only.
                evbetixErrorLog.Log(LogType.Debug, "DragDropEvent: " + ex.Message);
            }
            finally
            {
                // The flag is cleared in finally, so a failed check never blocks later drag-drops.
                dragDropWorking = false;
            }
        }

        /// <summary>
        /// Compares each plugin's DatadefinitionVersion above 0 with the version stored in config
        /// under its plugin code, and queues the plugin's SQL when the stored one is lower. If
        /// anything is queued, it waits for a translation save, asks the user and, on yes, runs
        /// UpdateDataDefinition, which calls evbetixMain_StartFinal at its end. On no, or with
        /// nothing queued, evbetixMain_StartFinal is called directly.
        /// </summary>
        private void CheckDataDefinitions(ref string CurrentLog)
        {
            CurrentLog += string.Format("{0} - {1}\r\n", DateTime.Now, "Register core and module events");

            // Plugin DataDefintions
            foreach (IPlugin oPlugin in PluginList.OrderBy(p => p.EventStep))
            {
                if (oPlugin.DatadefinitionVersion > 0)
                {
                    int iVersion = -1;
                    // TryParse overwrites the initial -1 with 0 when parsing fails. A missing
                    // entry therefore counts as version 0, so plugin version 3 with nothing stored
                    // queues an update.
                    Int32.TryParse(m_clsConfig.Get(oPlugin.PluginCode, "DatadefinitionVersion"), out iVersion);
                    if (iVersion < oPlugin.DatadefinitionVersion)
                    {
                        string sSQL = oPlugin.GetDatadefinition();
                        // An empty definition queues nothing. Hashtable.Add throws on a code
                        // already queued, and only DisposeAll empties the queue.
                        if (!String.IsNullOrEmpty(sSQL))
                            oUpdatePlugins.Add(oPlugin.PluginCode, sSQL);
                    }
                }
            }
            if (oUpdatePlugins.Count > 0)
            {
                // Polls once a second until a translation save finishes, before the modal question
                // is shown.
                while (Translation.SaveStarted == true)
                    Thread.Sleep(1000);
                // Button 1 is the translated "Ja". The prompt names the add-on and warns that
                // logged-on users will get an update notice.
                if (EVBETIX_Application.MessageBox(String.Format(m_clsTranslation.GetText("E000", TranslationFieldTyp.Message, "{0} muss neue Datendefinitionen einspielen. Soll dies jetzt durchgeführt werden? (ACHTUNG angemeldete Benutzer erhalten Aktualisierungsmeldung)"), Settings.AddonName), 1, m_clsTranslation.GetText("E000", TranslationFieldTyp.Value, "Ja"), m_clsTranslation.GetText("E000", TranslationFieldTyp.Value, "Nein")) == 1)
                {
                    try
                    {
                        UpdateDataDefinition();
                    }
                    catch (System.Exception ex)
                    {
                        evbetixErrorLog.Log(LogType.Error, ex.Message);
                        EVBETIX_Application.StatusBar.SetText(m_clsTranslation.GetText("E000", TranslationFieldTyp.Message, "Fehler beim Einspielen der Datendefinition: ") + ex.Message + "Source: " + ex.Source, BoMessageTime.bmt_Short, BoStatusBarMessageType.smt_Error);

                    }
                }
                else
                    evbetixMain_StartFinal();
            }
            else
                evbetixMain_StartFinal();
            CurrentLog += " -- OK\r\n";
        }

        #endregion
        /// <summary>
        /// Applies each queued plugin's SQL through ObjectManager, which reports problems in the
        /// static ObjectmanagerException string. The string is cleared first. If it is set after
        /// the first run, the same definition is applied once more, and if it is still set the text
        /// goes to the status bar. The version is stored after these attempts whether or not the
        /// string is set; only an exception skips storing it.
        /// </summary>
        private void UpdateDataDefinition()
        {
            var oObjectmanager = new ObjectManager() { bHana = this.bHana };
            foreach (string sPluginCode in oUpdatePlugins.Keys)
            {
                try
                {
                    ObjectManager.ObjectmanagerException = String.Empty;
                    oObjectmanager.UpdateDatadefinition(sPluginCode, oUpdatePlugins[sPluginCode].ToString(), ref m_evbetixApplication, ref m_evbetixCompany);
                    if (!String.IsNullOrEmpty(ObjectManager.ObjectmanagerException))
                        oObjectmanager.UpdateDatadefinition(sPluginCode, oUpdatePlugins[sPluginCode].ToString(), ref m_evbetixApplication, ref m_evbetixCompany);
                    if (!String.IsNullOrEmpty(ObjectManager.ObjectmanagerException))
                    {
                        EVBETIX_Application.StatusBar.SetText(m_clsTranslation.GetText("E000", TranslationFieldTyp.Message, "Fehler beim Einspielen der Datendefinition: ") + ObjectManager.ObjectmanagerException, BoMessageTime.bmt_Short, BoStatusBarMessageType.smt_Error);
                    }
                    // Looks the plugin up again by code to read its current version. An exception
                    // in this step is caught for that plugin and leaves its stored version
                    // unchanged.
                    m_clsConfig.Set(sPluginCode, "DatadefinitionVersion", GetPluginByCode(sPluginCode).DatadefinitionVersion.ToString(), UserType.All);
                }
                catch (System.Exception ex)
                {
                    evbetixErrorLog.Log(LogType.Error, ex.Message);
                    EVBETIX_Application.StatusBar.SetText(m_clsTranslation.GetText("E000", TranslationFieldTyp.Message, "Fehler beim Einspielen der Datendefinition: ") + ex.Message + "Source: " + ex.Source, BoMessageTime.bmt_Short, BoStatusBarMessageType.smt_Error);

                }
            }
            // InitializeFinal for all plugins runs after every queued update, so plugins start
            // with the new data definitions in place.
            evbetixMain_StartFinal();
        }
        #region Plugin Module
        /// <summary>
        /// Returns the plugin per ID
        /// </summary>
        /// <param name="ID">Plugin ID</param>
        /// <returns>IPlugin</returns>
        public IPlugin GetPluginByID(string ID)
        {
            // Linear search. The first plugin whose PluginID equals ID exactly is returned, and
            // null when none matches.
            foreach (IPlugin oPlugin in m_Plugins.PluginList)
            {
                if (oPlugin.PluginID == ID) return oPlugin;
            }
            return null;
        }
        /// <summary>
        /// Same search on PluginCode, with an exact, case-sensitive comparison. A code without a
        /// loaded plugin yields null, which callers check.
        /// </summary>
        public IPlugin GetPluginByCode(string ID)
        {
            foreach (IPlugin oPlugin in m_Plugins.PluginList)
            {
                if (oPlugin.PluginCode == ID) return oPlugin;
            }
            return null;
        }
        #endregion

        /// <summary>
        /// Gathers the user-right definitions of all plugins and creates them in one call. Nothing
        /// is called when no plugin declares any.
        /// </summary>
        private void CreatePermissions()
        {
            List<string> oRights = new List<string>();
            foreach (IPlugin oPlugin in PluginList)
                oRights.AddRange(oPlugin.GetUserRights());
            if (oRights.Count > 0)
                m_clsAuthentication.CreatePermission(oRights);
        }

        /// <summary>
        /// Handles every filtered item event: first the core forms, then the plugins. A
        /// double-click on a grid or matrix row, or on any item when the DI version is below
        /// 910000, opens the text editor after the action. The TxtEdit editor closes on its OK
        /// button and appends choose-from-list text to its "meldung" source. Link presses on form
        /// type 198 go to the message handler, form type 951 goes to authentication, and form type
        /// 2000000016 applies a chosen matrix to its opener. The two settings forms are handled
        /// here and return without plugin dispatch.
        /// </summary>
        private void evbetixApp_ItemEvent(string FormUID, ref ItemEvent pVal, out bool BubbleEvent)
        {
            string sLog = pVal.EventType.ToString();

            Boolean oResult = true;
            try
            {
                if ((pVal.EventType == BoEventTypes.et_DOUBLE_CLICK))
                {
                    int iEVBETIXVersion = m_evbetixCompany.Version;
                    SAPbouiCOM.Form oForm = m_evbetixApplication.Forms.Item(FormUID);
                    SAPbouiCOM.Item oItem = oForm.Items.Item(pVal.ItemUID);
                    // The version is compared as an integer. A version of 900055 is below 910000,
                    // so the editor opens for any item type, while from 910000 on only grids and
                    // matrices qualify.
                    if (oItem.Type == BoFormItemTypes.it_GRID || oItem.Type == BoFormItemTypes.it_MATRIX || iEVBETIXVersion < 910000)
                    {
                        if (!pVal.Before_Action && pVal.Row > -1)
                            m_clsUI.OpenEditor(FormUID, pVal.ItemUID, pVal.ColUID, pVal.Row);
                    }
                }
                #region Messages
                if (FormUID == "TxtEdit")
                {
                    if (!pVal.Before_Action)
                    {
                        if (pVal.EventType == BoEventTypes.et_ITEM_PRESSED)
                        {
                            if (pVal.ItemUID == "10") //OK
                            {
                                m_clsUI.CloseEditor();
                            }
                        }
                        else
                            if (pVal.EventType == BoEventTypes.et_CHOOSE_FROM_LIST)
                            {
                                SAPbouiCOM.ChooseFromListEvent oCFL = ((SAPbouiCOM.ChooseFromListEvent)(pVal));
                                String sChoosedUID = ((SAPbouiCOM.IChooseFromListEvent)oCFL).ChooseFromListUID;
                                DataTable oSelectedObjects = ((SAPbouiCOM.IChooseFromListEvent)oCFL).SelectedObjects;
                                if (oSelectedObjects != null)
                                {
                                    // Only the Text column of the first selected row is used. With
                                    // "meldung" holding "abc" and "xyz" chosen, it becomes
                                    // "abcxyz".
                                    if ((((SAPbouiCOM.IDataTable)oSelectedObjects).Columns.Count > 0) && (((SAPbouiCOM.IDataTable)oSelectedObjects).Rows.Count > 0))
                                    {
                                        string sValue = ((SAPbouiCOM.IDataTable)oSelectedObjects).GetValue("Text", 0).ToString();
                                        SAPbouiCOM.Form oMessageForm = m_evbetixApplication.Forms.Item(FormUID);
                                        SAPbouiCOM.UserDataSource oUserDataSource = ((SAPbouiCOM.IUserDataSources)oMessageForm.DataSources.UserDataSources).Item("meldung");
                                        ((SAPbouiCOM.IUserDataSource)oUserDataSource).Value = ((SAPbouiCOM.IUserDataSource)oUserDataSource).Value + sValue;
                                    }
                                }
                            }
                    }
                }
                else

                    if (pVal.FormType == 198)
                    {
                        if (!pVal.BeforeAction && pVal.EventType == BoEventTypes.et_MATRIX_LINK_PRESSED)
                        {
                            m_clsMessages.MatrixLinkEvent(FormUID, ref pVal);
                        }
                    }
                    else
                    {
                        // Events of the settings form are handled by the core alone. Plugins never
                        // see them, and BubbleEvent stays true even after a failed save.
                        if (pVal.FormUID == strFormUIDSettingsForm)
                        {
                            Settings_ItemEvent(ref pVal);
                            BubbleEvent = oResult;
                            return;
                        }
                        if (pVal.FormUID == strFormUIDPluginSettingsForm)
                        {
                            // The plugin settings handler decides BubbleEvent, and plugins are
                            // skipped for this form.
                            BubbleEvent = PluginSettings_ItemEvent(ref pVal);
                            return;
                        }
                        // Authentication handles form type 951 first, and the plugins still get
                        // the same event afterwards.
                        if (pVal.FormTypeEx.Equals("951"))
                        {
                            m_clsAuthentication.evbetixApp_ItemEvent(FormUID, ref pVal);

                        }
                        if (pVal.FormTypeEx == "2000000016")
                        {
                            // The "use" button belongs to the dialog built by ShowSettingsRequest.
                            // "Selected" holds the ValOn of the chosen option, which is a matrix
                            // item UID, and "FormUID" holds the opener form.
                            if (pVal.EventType == BoEventTypes.et_ITEM_PRESSED && !pVal.Before_Action && pVal.ItemUID == "use")
                            {
                                SAPbouiCOM.Form oForm = m_evbetixApplication.Forms.Item(FormUID);
                                String sMatrixUID = ((SAPbouiCOM.IUserDataSources)oForm.DataSources.UserDataSources).Item("Selected").ValueEx;
                                // With no option chosen, nothing happens and the dialog stays
                                // open.
                                if (sMatrixUID != "")
                                {
                                    var sUserFormUID = ((SAPbouiCOM.IUserDataSources)oForm.DataSources.UserDataSources).Item("FormUID").ValueEx;
                                    oForm.Close();
                                    oForm = m_evbetixApplication.Forms.Item(sUserFormUID);
                                    oForm.Select();
                                    try
                                    {
                                        oForm.Freeze(true);
                                        // The opener's form settings are pointed at the chosen
                                        // matrix before menu 5890 is activated for it.
                                        oForm.Settings.MatrixUID = sMatrixUID;
                                        // The flag suppresses the settings-request handling in
                                        // evbetixApp_MenuEvent while the form's settings menu is
                                        // opened from code. It is reset right after, so a manual
                                        // click still shows the request.
                                        bShowSettingsForm = false;
                                        EVBETIX_Application.ActivateMenuItem("5890");
                                        bShowSettingsForm = true;
                                    }
                                    finally
                                    {
                                        oForm.Freeze(false);
                                    }
                                }
                            }
                        }
                        #endregion
                    }

                var oPlugins = from p in PluginList
                               orderby p.EventStep
                               select p;

                foreach (IPlugin oPlugin in oPlugins)
                {
                    // Once a plugin returns false, later plugins are skipped and the event is
                    // cancelled through BubbleEvent. Form activation goes to every plugin without
                    // a filter check. Other events reach only plugins whose filter lists this
                    // event type and the exact FormTypeEx string.
                    if (oResult)
                    {
                        //ItemEvents
                        if (pVal.EventType == BoEventTypes.et_FORM_ACTIVATE)
                        {
                            try
                            {
                                oResult = oPlugin.evbetixApp_ItemEvent(FormUID, ref pVal);
                            }
                            catch (System.Exception ex)
                            {
                                string sMessage = ex.Message;
                                // Plugin errors appear in the status bar only in test releases and
                                // are always logged with the stack trace. oResult keeps its
                                // previous value, so later plugins still run.
                                if (TestRelease)
                                    EVBETIX_Application.StatusBar.SetText(String.Format("Pluginfehler ({0}) FormUID ({2}) Event({3}) : {1}", oPlugin.PluginID, ex.Message, FormUID, pVal.EventType.ToString()), BoMessageTime.bmt_Short, BoStatusBarMessageType.smt_Error);
                                evbetixErrorLog.Log(LogType.Error, "Pluginfehler(" + oPlugin.PluginID + ")" + ex.Message);
                                evbetixErrorLog.Log(LogType.Error, "StackTrace: " + ex.StackTrace);
                            }
                        }
                        else
                            if (m_EventsTable.ContainsKey(oPlugin))
                            {
                                foreach (var oFilter in m_EventsTable[oPlugin])
                                {
                                    if (oFilter.EventType == pVal.EventType)
                                    {
                                        foreach (string sFormType in oFilter.FormTypes)
                                        {
                                            if (sFormType == pVal.FormTypeEx)
                                            {
                                                sLog += string.Format("-{0}-", oPlugin.GetType().FullName);
                                                try
                                                {
                                                    oResult = oPlugin.evbetixApp_ItemEvent(FormUID, ref pVal);
                                                }
                                                catch (System.Exception ex)
                                                {
                                                    string sMessage = ex.Message;
                                                    if (TestRelease)
                                                        EVBETIX_Application.StatusBar.SetText(String.Format("Pluginfehler ({0}) FormUID ({2}) Event({3}) : {1}", oPlugin.PluginID, ex.Message, FormUID, pVal.EventType.ToString()), BoMessageTime.bmt_Short, BoStatusBarMessageType.smt_Error);
                                                    evbetixErrorLog.Log(LogType.Error, "Pluginfehler(" + oPlugin.PluginID + ")" + ex.Message);
                                                    evbetixErrorLog.Log(LogType.Error, "StackTrace: " + ex.StackTrace);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // An error in the core handling is logged, and BubbleEvent keeps whatever oResult
                // held at that point.
                if (TestRelease)
                    EVBETIX_Application.StatusBar.SetText(String.Format("Allgemeiner Eventfehler: {0}", ex.Message), BoMessageTime.bmt_Short, BoStatusBarMessageType.smt_Error);

                evbetixErrorLog.Log(LogType.Error, "Allgemeiner Eventfehler: " + ex.Message);
                evbetixErrorLog.Log(LogType.Error, "StackTrace: " + ex.StackTrace);
            }

            try
            {
                // Every after-action event ends by unfreezing form type 169. Errors in this step
                // are only logged.
                if (!pVal.Before_Action)
                    EVBETIX_Application.Forms.GetFormByTypeAndCount(169, 1).Freeze(false);
            }
            catch (System.Exception ex)
            { evbetixErrorLog.Log(LogType.Error, ex.Message); }

            BubbleEvent = oResult;

        }

        /// <summary>
        /// After the action, the settings menu entry opens the settings dialog. Before the action,
        /// menu 1283 asks for confirmation, and button 2 ("Nein") cancels it. For menu 5890 on a
        /// non-system form, unless suppressed, the active form's XML is read and items of types 127
        /// and 128 whose description is not -1 are collected by UID. Plugins then receive the menu
        /// event in EventStep order while the result stays true.
        /// </summary>
        private void evbetixApp_MenuEvent(ref MenuEvent pVal, out bool BubbleEvent)
        {
            Boolean oResult = true;
            if (!pVal.BeforeAction)
            {
                if (pVal.MenuUID.Equals(strMenuUIDSettingsForm))
                {
                    string sResult = string.Empty;
                    Settings_Show(ref sResult);
                }
            }
            else
            {
                if (pVal.MenuUID == "1283")
                {
                    if (EVBETIX_Application.MessageBox(m_clsTranslation.GetText("E000", TranslationFieldTyp.Message, "Wollen Sie diesen Datensatz wirklich löschen?"), 2, m_clsTranslation.GetText("E000", TranslationFieldTyp.Value, "Ja"), m_clsTranslation.GetText("E000", TranslationFieldTyp.Value, "Nein")) == 2)
                    {
                        oResult = false;
                    }
                }
                else
                    if (pVal.MenuUID == "5890")
                    {
                        if (bShowSettingsForm)
                            if (!EVBETIX_Application.Forms.ActiveForm.IsSystem)
                            {
                                System.Xml.XmlDocument xmlSource = new System.Xml.XmlDocument();
                                // With no resolver set, loading the form XML resolves no external
                                // references.
                                xmlSource.XmlResolver = null;
                                EVBETIX_Application.Forms.ActiveForm.GetAsXML();
                                xmlSource.LoadXml(EVBETIX_Application.Forms.ActiveForm.GetAsXML());
                                System.Xml.XmlNodeList oTextFields = xmlSource.SelectNodes("/Application/forms/action/form/items/action/item[attribute::type='127']");
                                Dictionary<string, string> sObjectKeys = new Dictionary<string, string>();
                                foreach (System.Xml.XmlNode oNode in oTextFields)
                                {
                                    // Items whose description is -1 are skipped. The description
                                    // becomes the option caption in the request dialog, and the
                                    // UID becomes its value.
                                    if (oNode.Attributes["description"].InnerText != "-1")
                                        sObjectKeys.Add(oNode.Attributes["uid"].InnerText, oNode.Attributes["description"].InnerText);
                                }
                                oTextFields = xmlSource.SelectNodes("/Application/forms/action/form/items/action/item[attribute::type='128']");
                                foreach (System.Xml.XmlNode oNode in oTextFields)
                                {
                                    if (oNode.Attributes["description"].InnerText != "-1")
                                        sObjectKeys.Add(oNode.Attributes["uid"].InnerText, oNode.Attributes["description"].InnerText);
                                }
                                // With two or more candidates, the user picks a matrix and the
                                // menu is cancelled here; the "use" button activates it again
                                // later. With one candidate or none, the menu proceeds without a
                                // question.
                                if (sObjectKeys.Count > 1)
                                {
                                    ShowSettingsRequest(sObjectKeys, EVBETIX_Application.Forms.ActiveForm.UniqueID);
                                    oResult = false;
                                }

                            }
                    }
            }

            var oPlugins = from p in PluginList
                           orderby p.EventStep
                           select p;
            foreach (IPlugin oPlugin in oPlugins)
            {

                try
                {
                    if (oResult)
                        oResult = oPlugin.evbetixApp_MenuEvent(ref pVal);
                }
                catch (System.Exception ex)
                {
                    string sMessage = ex.Message;
                    if (TestRelease)
                        EVBETIX_Application.StatusBar.SetText("Pluginfehler (" + oPlugin.PluginID + "): " + ex.Message, BoMessageTime.bmt_Short, BoStatusBarMessageType.smt_Error);
                    evbetixErrorLog.Log(LogType.Error, "Pluginfehler(" + oPlugin.PluginID + ")" + ex.Message);
                    evbetixErrorLog.Log(LogType.Error, "StackTrace: " + ex.StackTrace);
                }
            }

            BubbleEvent = oResult;
        }
        /// <summary>
        /// Follows the item-event pattern for business-object events. Only plugins whose filter
        /// matches the event type and FormTypeEx are called, in EventStep order, until one returns
        /// false. There is no form-activation exception here, and a plugin failure logs the object
        /// key, the action flags and the stack trace.
        /// </summary>
        private void m_evbetixApplication_FormDataEvent(ref BusinessObjectInfo BusinessObjectInfo, out bool BubbleEvent)
        {
            Boolean oResult = true;

            try
            {
                var oPlugins = from p in PluginList
                               orderby p.EventStep
                               select p;
                foreach (IPlugin oPlugin in oPlugins)
                {
                    if (oResult)
                        if (m_EventsTable.ContainsKey(oPlugin))
                        {
                            foreach (var oFilter in m_EventsTable[oPlugin])
                            {
                                if (oFilter.EventType == BusinessObjectInfo.EventType)
                                {
                                    foreach (string sFormType in oFilter.FormTypes)
                                    {
                                        if (sFormType == BusinessObjectInfo.FormTypeEx)
                                        {
                                            try
                                            {
                                                oResult = oPlugin.evbetixApp_FormDataEvent(ref BusinessObjectInfo);
                                            }
                                            catch (System.Exception ex)
                                            {
                                                if (TestRelease)
                                                {
                                                    string sMessage = ex.Message;
                                                    EVBETIX_Application.StatusBar.SetText("Pluginfehler (" + oPlugin.PluginID + "): " + ex.Message, BoMessageTime.bmt_Short, BoStatusBarMessageType.smt_Error);
                                                }
                                                evbetixErrorLog.Log(LogType.Error, String.Format("evbetixApp_FormDataEvent (Plugin {0}): {1}", oPlugin.PluginID, ex.Message));
                                                evbetixErrorLog.Log(LogType.Error, String.Format("evbetixApp_FormDataEvent Details: FormTypeEx: {3}, EventType: {2}, Type: {4}, BeforeAction: {0}, ActionSuccess: {1}", BusinessObjectInfo.BeforeAction, BusinessObjectInfo.ActionSuccess, BusinessObjectInfo.EventType, BusinessObjectInfo.FormTypeEx, BusinessObjectInfo.Type));
                                                evbetixErrorLog.Log(LogType.Error, String.Format("evbetixApp_FormDataEvent Details: ObjectKey: {0}", BusinessObjectInfo.ObjectKey));
                                                evbetixErrorLog.Log(LogType.Error, "evbetixApp_FormDataEvent Details: StackTrace = " + ex.StackTrace);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                }
            }
            catch (System.Exception ex)
            {
                if (TestRelease)
                    EVBETIX_Application.StatusBar.SetText(String.Format("Allgemeiner Eventfehler: {0}", ex.Message), BoMessageTime.bmt_Short, BoStatusBarMessageType.smt_Error);

                evbetixErrorLog.Log(LogType.Error, "Allgemeiner Eventfehler: " + ex.Message);
                evbetixErrorLog.Log(LogType.Error, "StackTrace: " + ex.StackTrace);
            }
            BubbleEvent = oResult;
        }
        /// <summary>
        /// Every plugin gets right-click events in EventStep order, without a filter check, until
        /// one returns false. A throwing plugin is logged, and the chain continues.
        /// </summary>
        private void m_evbetixApplication_RightClickEvent(ref ContextMenuInfo eventInfo, out bool BubbleEvent)
        {
            Boolean oResult = true;

            var oPlugins = from p in PluginList
                           orderby p.EventStep
                           select p;

            foreach (IPlugin oPlugin in oPlugins)
                try
                {
                    if (oResult)
                        oResult = oPlugin.evbetixApp_RightClickEvent(ref eventInfo);
                }
                catch (System.Exception ex)
                {
                    string sMessage = ex.Message;
                    if (TestRelease)
                        EVBETIX_Application.StatusBar.SetText("Pluginfehler (" + oPlugin.PluginID + "): " + ex.Message, BoMessageTime.bmt_Short, BoStatusBarMessageType.smt_Error);
                    evbetixErrorLog.Log(LogType.Error, "Pluginfehler(" + oPlugin.PluginID + ")" + ex.Message);
                    evbetixErrorLog.Log(LogType.Error, "StackTrace: " + ex.StackTrace);
                }

            BubbleEvent = oResult;
        }

        /// <summary>
        /// Shutdown and server termination close open windows, disconnect and release the DI
        /// company, remove the hook and end the process. A company change closes the windows and
        /// restarts the framework. A language change rebuilds the menus and runs every plugin's
        /// Initialize again while form type 169 is frozen.
        /// </summary>
        private void evbetixApp_AppEvent(BoAppEventTypes EventType)
        {
            if (EventType == BoAppEventTypes.aet_ShutDown || EventType == BoAppEventTypes.aet_ServerTerminition)
            {
                // An open object manager (its own thread) is closed there before anything else.
                Main.CloseOpenWindows();
                // After this release the field is null, so nothing later in this path may touch
                // the company.
                if (m_evbetixCompany.Connected)
                    m_evbetixCompany.Disconnect();

                if (m_evbetixCompany != null)
                    if (Marshal.IsComObject(m_evbetixCompany)) Marshal.ReleaseComObject(m_evbetixCompany);
                m_evbetixCompany = null;

                // The forced collection and the wait for pending finalizers let the released COM
                // wrappers be cleaned up before the process exits.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                try
                {
                    try
                    {
                        if (m_DragDropForms.Count > 0)
                            EvbetixMouseDragDropHook.Unhook();
                    }
                    catch
                    { }
                    try
                    {
                        System.Windows.Forms.Application.Exit();
                    }
                    catch
                    { }
                    try
                    {
                        Environment.Exit(0);
                    }
                    catch
                    { }
                }
                catch (Exception ex)
                {
                    throw new Exception(strAddonName + m_clsTranslation.GetText("E000", TranslationFieldTyp.Message, " kann nicht korrekt beendet werden:") + "\r\n" + ex.Message);
                }
            }
            else if (EventType == BoAppEventTypes.aet_CompanyChanged)
            {
                Main.CloseOpenWindows();
                // RestartFramework disposes plugins, filters and the hook, then calls
                // LoadApplication(false) for the new company.
                RestartFramework();
            }
            else if (EventType == BoAppEventTypes.aet_LanguageChanged)
            {
                string sResult = "";
                DeleteMainMenu(ref sResult);
                bool oResult = false;
                try
                {
                    m_evbetixApplication.Forms.GetFormByTypeAndCount(169, 1).Freeze(true);
                    // oResult is true only when menu entries were missing and had to be added. In
                    // that case form type 169 is updated and refreshed after unfreezing. Plugins
                    // keep the evbetixRef from their first load, and only Initialize runs again,
                    // so plugin Initialize code must handle a second call.
                    oResult = CreateMainMenu(ref sResult);
                    var oPlugins = from p in PluginList
                                   orderby p.EventStep
                                   select p;

                    foreach (IPlugin pl in oPlugins)
                    {
                        pl.Initialize();
                    }
                }
                finally
                {
                    m_evbetixApplication.Forms.GetFormByTypeAndCount(169, 1).Freeze(false);
                    if (oResult)
                    {
                        m_evbetixApplication.Forms.GetFormByTypeAndCount(169, 1).Update();
                        m_evbetixApplication.Forms.GetFormByTypeAndCount(169, 1).Refresh();
                    }
                }
            }
        }

        /// <summary>
        /// Gets the DI company from the current UI session. It first asks the UI company for its DI
        /// company by late binding to GetDICompany. If that fails, it logs the previously held
        /// object in with the session's connection context and connects it. Each failure code shows
        /// a status message and throws with the DI error text.
        /// </summary>
        private void ConnectToDI(ref string CurrentLog)
        {
            // Connect to EVBETIX Data Interface
            CurrentLog += string.Format("{0} - {1}\r\n", DateTime.Now, "Connect data interface");
            EVBETIX_Application.StatusBar.SetText(strAddonName + " is connecting (DI). Please wait ...", BoMessageTime.bmt_Long, BoStatusBarMessageType.smt_Warning);

            // The cookie comes from the old company object and is turned into a context before
            // Disconnect, because the fallback path logs that same object in again.
            string sContextCoockie = m_evbetixCompany.GetContextCookie();
            string sConnectionContext = m_evbetixApplication.Company.GetConnectionContext(sContextCoockie);
            if (m_evbetixCompany.Connected)
                m_evbetixCompany.Disconnect();
            try
            {
                // InvokeMember resolves the method by name at run time, ignoring case. Any
                // failure, including a missing member, leads into the catch.
                m_evbetixCompany = (SAPbobsCOM.Company)m_evbetixApplication.Company.GetType().InvokeMember("GetDICompany", BindingFlags.IgnoreCase | BindingFlags.InvokeMethod | BindingFlags.OptionalParamBinding, null, m_evbetixApplication.Company, null);
            }
            catch
            {
                int nRetCode = m_evbetixCompany.SetEvbetixLoginContext(sConnectionContext);
                if (nRetCode != 0)
                {
                    // The message is the DI error description followed by the return code in
                    // parentheses, for example "text (-1)".
                    string sMessage = m_evbetixCompany.GetLastErrorDescription() + " (" + nRetCode + ")";
                    EVBETIX_Application.StatusBar.SetText(strAddonName + " could not be connected via DI: " + sMessage, BoMessageTime.bmt_Medium, BoStatusBarMessageType.smt_Error);
                    throw new Exception(sMessage);
                }

                nRetCode = m_evbetixCompany.Connect();
                if (nRetCode != 0)
                {
                    string sMessage = m_evbetixCompany.GetLastErrorDescription() + " (" + nRetCode + ")";
                    EVBETIX_Application.StatusBar.SetText(strAddonName + " could not be connected via DI: " + sMessage, BoMessageTime.bmt_Medium, BoStatusBarMessageType.smt_Error);
                    throw new Exception(sMessage);
                }
            }
            CurrentLog += " -- OK\r\n";
            EVBETIX_Application.StatusBar.SetText(strAddonName + " initializing. Please wait...", BoMessageTime.bmt_Long, BoStatusBarMessageType.smt_Warning);
        }

        /// <summary>
        /// Returns true when Windows reports an internet connection. The flag value placed in Desc
        /// is not used.
        /// </summary>
        [DllImport("wininet.dll")]
        private static extern bool InternetGetConnectedState(out int Description, int ReservedValue);

        public static bool IsConnectedToInternet()
        {
            int Desc;
            return InternetGetConnectedState(out Desc, 0);
        }

        /// <summary>
        /// Win32 call that sets the minimum and maximum working set of a process handle.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        static extern bool SetProcessWorkingSetSize(IntPtr procHandle, int min, int max);

        /// <summary>
        /// Passing -1 for both limits asks Windows to trim the current process's working set as far
        /// as it can.
        /// </summary>
        public void SetProcessWorkingSetSize()
        {
            try
            {
                Process proc = Process.GetCurrentProcess();
                SetProcessWorkingSetSize(proc.Handle, -1, -1);
            }
            catch (Exception ex)
            {
                // Failures are shown in a WinForms message box, not written to the error log.
                System.Windows.Forms.MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Reads the global config. If ADM.Context is set, it decrypts to domain|user|password, and
        /// when the user part is not empty that account is impersonated during the call. Decrypted
        /// "d|u|p" gives ImpersonateUtil("u", "p", "d"). DynamicInvoke passes the delegate's return
        /// value through and wraps its exceptions in TargetInvocationException.
        /// </summary>
        public object RunAsAdmin(Delegate del, params object[] args)
        {
            ImpersonateUtil oImpersonateUsert = null;
            var oValues = m_clsConfig.GetByRecordSet(m_clsConfig.GlobalCode);

            if (!String.IsNullOrEmpty(oValues["ADM.Context"]))
            {
                string[] oDBLogin = m_clsHelp.Decrypt(oValues["ADM.Context"]).Split("|".ToCharArray());
                if (!string.IsNullOrEmpty(oDBLogin[1]))
                    oImpersonateUsert = new ImpersonateUtil(oDBLogin[1], oDBLogin[2], oDBLogin[0]);
            }
            // The delegate runs under the impersonated account when one was created. Afterwards
            // the impersonation is undone, also when the delegate throws.
            try
            {
                return del.DynamicInvoke(args);
            }
            finally
            {
                if (oImpersonateUsert != null)
                {
                    oImpersonateUsert.Undo();
                    oImpersonateUsert.Dispose();
                }
            }
        }
        /// <summary>
        /// Counter shared by every request dialog. Each dialog takes one value for its form UID and
        /// one value per option button, so UIDs never repeat within a session. The first dialog is
        /// FormSett1 with options opt2 and opt3, and the next dialog is FormSett4.
        /// </summary>
        private int iFormCounter = 1;

        /// <summary>
        /// Builds the matrix-choice dialog from the formularsettings resource, translated through
        /// GetForm, and stores the opener UID. It adds one option button per candidate, sorted by
        /// description, 15 points apart from top 25, all bound to "Selected" and grouped with the
        /// first. Buttons "use" and "2" move below the last option: three options end at iTop 70,
        /// so the buttons sit at 80 and the form height is 150.
        /// </summary>
        private void ShowSettingsRequest(Dictionary<string, string> sItems, string OpenerUID)
        {
            string sResourceForm = Properties.Resources.formularsettings;
            m_clsTranslation.GetForm("E000", ref sResourceForm);
            Form oForm = m_evbetixApplication.Forms.Item(evbetixUI.CreateForm(sResourceForm, "FormSett" + iFormCounter.ToString()));
            iFormCounter++;
            oForm.Freeze(true);
            oForm.DataSources.UserDataSources.Item("FormUID").ValueEx = OpenerUID;
            int iTop = 25;
            SAPbouiCOM.Item oItem = null;
            SAPbouiCOM.OptionBtn oOptionBtn = null;
            String sOptionGroup = "";

            foreach (var Item in sItems.OrderBy(j => j.Value))
            {
                oItem = oForm.Items.Add("opt" + iFormCounter.ToString(), SAPbouiCOM.BoFormItemTypes.it_OPTION_BUTTON);
                oItem.Left = 11;
                oItem.Width = 250;
                oItem.Top = iTop;
                iTop += 15;

                oOptionBtn = (SAPbouiCOM.OptionBtn)oItem.Specific;
                // An empty description falls back to the UID followed by a space as the caption.
                if (!string.IsNullOrEmpty(Item.Value))
                    oOptionBtn.Caption = Item.Value;
                else
                    oOptionBtn.Caption = Item.Key + " " + Item.Value;
                // The item UID is the option's ValOn value. It lands in "Selected" when chosen and
                // is read by the "use" handler in evbetixApp_ItemEvent.
                oOptionBtn.ValOn = Item.Key;
                oOptionBtn.ValOff = "";
                oOptionBtn.DataBind.SetBound(true, "", "Selected");
                if (sOptionGroup != "")
                    oOptionBtn.GroupWith(sOptionGroup);
                else
                    sOptionGroup = "opt" + iFormCounter.ToString();
                iFormCounter++;
            }
            oForm.Items.Item("use").Top = oForm.Items.Item("2").Top = iTop + 10;
            oForm.Height = iTop + 80;

            oForm.Freeze(false);

        }


        /// <summary>
        /// DBVariablen
        /// </summary>
        private EVBETIXCompanys m_CRMDataBase = null;
        private EVBETIXCompanys m_ActualDataBase = null;

        /// <summary>
        /// Decides how the add-on reaches the company database and builds m_ActualDataBase. Without
        /// a DB.UseTrusted entry, it writes defaults from the application settings, with DB.Connect
        /// holding the encrypted user and an empty password. Otherwise it reads both flags, plus
        /// the user and password from DB.Connect, or uses sa with an empty password. A failed
        /// connection shows a hint to super users, opens the settings later in update mode and
        /// returns false.
        /// </summary>
        private Boolean CheckDBConnections(ref string CurrentLog, ref bool bDbUseRecordSet)
        {
            Boolean bResult = true;
            CurrentLog += string.Format("{0} - {1}\r\n", DateTime.Now, "Connect to database ---");
            CurrentLog += string.Format(" -> {0}\r\n", "read application settings");
            Boolean bDbUseTrusted = Settings.DbUseTrusted;
            string sDbUserName = Settings.DbUserName;
            string sDbUserPassword = string.Empty;

            CurrentLog += string.Format(" -> {0}\r\n", "read settings table");
            NameValueCollection sValues = m_clsConfig.GetByRecordSet(m_clsConfig.GlobalCode);
            if (sValues["DB.UseTrusted"] == null)
            {
                //Add DB.UseTrusted to settingstable with default value true
                CurrentLog += string.Format(" -> {0}\r\n", "use default connection information");
                NameValueCollection sDBValues = new NameValueCollection();
                sDBValues.Add("DB.UseTrusted", bDbUseTrusted ? "True" : "False");
                sDBValues.Add("DB.UseRecordSet", bDbUseRecordSet ? "True" : "False");
                sDBValues.Add("DB.Connect", (m_clsHelp.Encrypt(sDbUserName + "|" + sDbUserPassword)));
                m_clsConfig.Set(m_clsConfig.GlobalCode, sDBValues, UserType.All);
            }
            else
            {
                bDbUseTrusted = sValues["DB.UseTrusted"] == "True";
                // bDbUseRecordSet is a ref parameter, so the stored flag flows back to the caller.
                // Only the exact text "True" counts as set.
                bDbUseRecordSet = sValues["DB.UseRecordSet"] == "True";

                //Overwrite SystemDBUserName and System DBPassword with Encrypted Values from Settingstable if available ...
                if (sValues["DB.Connect"] != null && sValues["DB.Connect"].Length > 0)
                {
                    CurrentLog += string.Format(" -> {0}\r\n", "use trusted connection: false");
                    string[] sDBConnectValues = m_clsHelp.Decrypt(sValues["DB.Connect"]).Split("|".ToCharArray());
                    // DB.Connect decrypts to user|password. For example, "u|p" gives user u and
                    // password p.
                    sDbUserName = sDBConnectValues[0];
                    sDbUserPassword = sDBConnectValues[1];
                }
                else
                {
                    CurrentLog += string.Format(" -> {0}\r\n", "use trusted connection: true");
                    sDbUserName = "sa";
                    sDbUserPassword = "";
                }
            }

            CurrentLog += string.Format(" -> {0}\r\n", "create company database object");
            if (bDbUseTrusted)
                m_ActualDataBase = new EVBETIXCompanys("Current", m_evbetixCompany.CompanyName, m_evbetixCompany.CompanyDB, m_evbetixCompany.Server, bHana, bDbUseRecordSet);
            else
                m_ActualDataBase = new EVBETIXCompanys("Current", m_evbetixCompany.CompanyName, m_evbetixCompany.CompanyDB, m_evbetixCompany.Server, sDbUserName, sDbUserPassword, bHana, bDbUseRecordSet);

            CurrentLog += string.Format(" -> {0}\r\n", "check database connection state");
            if (!m_ActualDataBase.Connected)
            {
                if (bIsSuperUser)
                    EVBETIX_Application.MessageBox("The database connection is not set or incorrect." + System.Environment.NewLine + "Please check '" + strAddonName + "' settings.");
                bSettingsShowOnInit = true;
                bResult = false;
            }
            CurrentLog += string.Format(" -> {0}\r\n", "update settings table");
            // This runs even after a failed connection check, so the config, DI and UI helpers
            // always receive a database object.
            SetDBConnections(bDbUseTrusted, sDbUserName, sDbUserPassword, bDbUseRecordSet);
            CurrentLog += " -- OK\r\n";
            return bResult;
        }

        /// <summary>
        /// Builds a new database object, either trusted or with the given credentials. The same
        /// instance goes to the config, DI and UI helpers, so all three share one connection
        /// description.
        /// </summary>
        internal void SetDBConnections(Boolean UseTrusted, string UserName, string UserPassword, bool bUseRecordSet)
        {
            if (UseTrusted)
                m_ActualDataBase = new EVBETIXCompanys("Current", m_evbetixCompany.CompanyName, m_evbetixCompany.CompanyDB, m_evbetixCompany.Server, bHana, bUseRecordSet);
            else
                m_ActualDataBase = new EVBETIXCompanys("Current", m_evbetixCompany.CompanyName, m_evbetixCompany.CompanyDB, m_evbetixCompany.Server, UserName, UserPassword, bHana, bUseRecordSet);

            m_clsConfig.ActualDataBase = m_ActualDataBase;
            m_clsDI.ActualDataBase = m_ActualDataBase;
            m_clsUI.ActualDataBase = m_ActualDataBase;
        }


        /// <summary>
        /// Set by a failed database check, and cleared by a successful Settings_Save. While set,
        /// Settings_Show opens the dialog in update mode.
        /// </summary>
        private Boolean bSettingsShowOnInit = false;


        /// <summary>
        /// Tears down the plugin, event, drag-drop and filter state, then runs
        /// LoadApplication(false) for the current company.
        /// </summary>
        private void RestartFramework()
        {
            DisposeAll();
            LoadApplication(false);
        }



        /// <summary>
        /// Unhooks drag-drop and disposes plugins in descending EventStep. Only then does it clear
        /// the plugin list, the event table and the drag-drop forms, reset the UI filter and
        /// replace the update queue. The object is then ready for a new LoadApplication, while the
        /// menus are left in place.
        /// </summary>
        private void DisposeAll()
        {
            try
            {
                if (m_DragDropForms.Count > 0)
                    EvbetixMouseDragDropHook.Unhook();
            }
            catch (System.Exception ex)
            {
                evbetixErrorLog.Log(LogType.Error, ex.Message);
            }

            //Dispose Plugins ...
            var oPlugins = from p in PluginList
                           orderby p.EventStep descending
                           select p;

            foreach (IPlugin oPlugin in oPlugins)
            {
                try
                {
                    oPlugin.Dispose();
                }
                catch (System.Exception ex)
                {
                    evbetixErrorLog.Log(LogType.Error, ex.Message);
                }
            }
            m_Plugins.PluginList.Clear();

            m_EventsTable.Clear();
            // LoadDragDropForms adds each plugin's forms again.
            m_DragDropForms.Clear();

            // Reset empties the application's event filter until LoadEvents sets a new one.
            m_evbetixApplication.GetFilter().Reset();
            oUpdatePlugins = new Hashtable();
        }
        /// <summary>
        /// True while GetTranslations refills the translation grid. The VALIDATE handler for the
        /// "trans" matrix ignores events during that time, so loaded values are not stored as
        /// edits.
        /// </summary>
        private Boolean bLoadTranslation = false;

        /// <summary>
        /// Selects the open settings form, or creates it from the translated Einstellungen resource
        /// when Forms.Item throws. Super users land on the first tab; other users get tabs 1 and 3
        /// disabled and start on tab 2. The method then fills the user data sources from the global
        /// config, decrypting the combined values, and lists the plugins with their licence limits.
        /// Finally it loads the rights table into memory and sets which fields are enabled.
        /// </summary>
        private void Settings_Show(ref string CurrentLog)
        {
            SAPbouiCOM.Form oForm;
            CurrentLog += string.Format("{0} - {1}\r\n", DateTime.Now, "Show settings dialog");
            try
            {
                m_evbetixApplication.Forms.Item(strFormUIDSettingsForm).Select();
                oForm = m_evbetixApplication.Forms.Item(strFormUIDSettingsForm);
            }
            catch
            {
                string sResourceForm = Properties.Resources.Einstellungen;
                m_clsTranslation.GetForm("E000", ref sResourceForm);
                oForm = m_evbetixApplication.Forms.Item(m_clsUI.CreateForm(sResourceForm, strFormUIDSettingsForm));
            }

            #region Plugin Management
            oForm.Freeze(true);
            if (bIsSuperUser)
                oForm.Items.Item("fold_1").Click();
            else
            {
                oForm.Items.Item("fold_1").Enabled = false;
                oForm.Items.Item("fold_3").Enabled = false;
                oForm.Items.Item("fold_2").Click();
            }
            #endregion

            #region Load Configuration
            var sValues = m_clsConfig.GetByRecordSet(m_clsConfig.GlobalCode);
            // Boolean config values are stored as "True" or "False" text and shown as Y/N check
            // boxes. Any other value, or a missing one, shows N.
            oForm.DataSources.UserDataSources.Item("usetool").Value = ((sValues["UseToolBox"] != null && sValues["UseToolBox"] == "True") ? "Y" : "N");
            var oDbAuth = (OptionBtn)oForm.Items.Item("dbauthsql").Specific;
            oDbAuth.GroupWith("dbauthwin");
            oForm.DataSources.UserDataSources.Item("dbauth").Value = ((sValues["DB.UseTrusted"] != null && sValues["DB.UseTrusted"] == "True") ? "Y" : "N");
            oForm.DataSources.UserDataSources.Item("users").Value = ((sValues["DB.UseRecordSet"] != null && sValues["DB.UseRecordSet"] == "True") ? "Y" : "N");

            // The language combo is filled on a background task, so the dialog can appear before
            // the list is complete. The task uses the same form object as the rest of this method.
            Task.Factory.StartNew(() =>
            {
                List<ComboBoxValidValues> oValidValues = new List<ComboBoxValidValues>();
                oValidValues.Add(new ComboBoxValidValues("", m_clsTranslation.GetText("E000", TranslationFieldTyp.Value, "Default System Language")));
                foreach (string sLang in Enum.GetNames(typeof(BoLanguages)))
                    oValidValues.Add(new ComboBoxValidValues(sLang, sLang));

                m_clsUI.FillComboBoxXML(ref oForm, "cmblang", oValidValues);
                var oCombo = (ComboBox)oForm.Items.Item("cmblang").Specific;
                oCombo.ExpandType = BoExpandType.et_DescriptionOnly;
            });
            #endregion

            #region Aufbereitung von Gespeicherten Werten
            String[] sArray;
            if (!string.IsNullOrEmpty(sValues["DB.Connect"]))
            {
                // DB.Connect decrypts to user|password. Without it, the user field shows sa and
                // the password stays as it was.
                sArray = m_clsHelp.Decrypt(sValues["DB.Connect"]).Split("|".ToCharArray());
                oForm.DataSources.UserDataSources.Item("dbuser").Value = sArray[0];
                oForm.DataSources.UserDataSources.Item("dbpass").Value = sArray[1];
            }
            else
            {
                oForm.DataSources.UserDataSources.Item("dbuser").Value = "sa";
            }
            if (!string.IsNullOrEmpty(sValues["ADM.Context"]))
            {
                // ADM.Context decrypts to domain|user|password in that order, the same order
                // Settings_Save writes and RunAsAdmin reads.
                sArray = m_clsHelp.Decrypt(sValues["ADM.Context"]).Split("|".ToCharArray());
                oForm.DataSources.UserDataSources.Item("admdomain").Value = sArray[0];
                oForm.DataSources.UserDataSources.Item("admuser").Value = sArray[1];
                oForm.DataSources.UserDataSources.Item("admpass").Value = sArray[2];
            }


            oForm.DataSources.UserDataSources.Item("useproxy").Value = ((sValues["UseProxy"] != null && sValues["UseProxy"] == "True") ? "Y" : "N");
            oForm.DataSources.UserDataSources.Item("proxy").Value = (sValues["Proxy"] != null ? sValues["Proxy"] : "");
            oForm.DataSources.UserDataSources.Item("proxypor").Value = (sValues["ProxyPort"] != null ? sValues["ProxyPort"] : "");
            oForm.DataSources.UserDataSources.Item("language").Value = (sValues["Language"] != null ? sValues["Language"] : "");

            oForm.DataSources.UserDataSources.Item("mailprov").Value = sValues["Mail.Provider"] != null ? sValues["Mail.Provider"] : "MAPI";
            if (sValues["Mail.SMTP"] != null && sValues["Mail.SMTP"].Length > 0)
            {
                // Mail.SMTP decrypts to server|port|user|password. When it is absent, only the
                // port gets the default 25.
                sArray = m_clsHelp.Decrypt(sValues["Mail.SMTP"]).Split("|".ToCharArray());
                oForm.DataSources.UserDataSources.Item("smtpsrv").Value = sArray[0];
                oForm.DataSources.UserDataSources.Item("smtpport").Value = sArray[1];
                oForm.DataSources.UserDataSources.Item("smtpuser").Value = sArray[2];
                oForm.DataSources.UserDataSources.Item("smtppass").Value = sArray[3];
            }
            else
                oForm.DataSources.UserDataSources.Item("smtpport").Value = "25";
            if (sValues["User.Signature"] != null)
                oForm.DataSources.UserDataSources.Item("usersign").Value = sValues["User.Signature"].ToString();
            #endregion

            #region Load Configuration plugins
            // Licence records come from GetLicence. A plugin without a record, or with a count of
            // 0, leaves UserLimit blank.
            var oLic = GetLicence();
            DataTable oDT = (DataTable)oForm.DataSources.DataTables.Item("DT_0");
            // An open dialog is filled again, so the plug-in list starts empty.
            oDT.Rows.Clear();
            foreach (IPlugin oPlugin in PluginList)
            {
                oDT.Rows.Add(1);
                oDT.SetValue("Code", oDT.Rows.Count - 1, oPlugin.PluginCode);
                oDT.SetValue("Name", oDT.Rows.Count - 1, oPlugin.PluginID);
                try
                {
                    // Codes are compared in lower case on both sides. SingleOrDefault returns null
                    // when nothing matches, so reading Licenses throws and the empty catch leaves
                    // the limit blank. Two records with the same code also land there.
                    var oResult = oLic.SingleOrDefault<License>(p => p.Code.ToLower() == oPlugin.PluginCode.ToLower());
                    if (oResult.Licenses != 0)
                    {
                        oDT.SetValue("UserLimit", oDT.Rows.Count - 1, oResult.Licenses.ToString());
                    }
                }
                catch { }
            }
            Matrix oMat = (Matrix)oForm.Items.Item("33").Specific;
            oMat.LoadFromDataSource();
            #endregion
            try
            {
                // The whole rights table is loaded into memory. Code and Name accept null because
                // SaveSettings adds rows without them, and Settings_Save numbers all rows again
                // when it writes.
                oERWPLUGINDataTable = m_clsDI.EVBETIXExecuteCommandDataTable(String.Format("SELECT * FROM dbo.[@B1FPLUGIN]"));
                if (oERWPLUGINDataTable != null && oERWPLUGINDataTable.Columns.Count > 0)
                {
                    oERWPLUGINDataTable.Columns["Code"].AllowDBNull = true;
                    oERWPLUGINDataTable.Columns["Name"].AllowDBNull = true;
                }
            }
            catch { }
            oForm.Freeze(false);
            oForm.Update();
            SetFieldsEnabled(oForm);
            if (bSettingsShowOnInit)
                oForm.Mode = BoFormMode.fm_UPDATE_MODE;
            CurrentLog += " -- OK";
        }


        /// <summary>
        /// The local flag here reads the "users" record-set check box, not the user's role. When it
        /// is checked, both authentication options and the credential fields are disabled. With
        /// Windows authentication alone, only the credential fields are disabled. Focus moves to
        /// "dummy" first in either case. For users=N and dbauth=N, everything is enabled.
        /// </summary>
        private void SetFieldsEnabled(SAPbouiCOM.Form oForm)
        {
            bool bIsSuperUser = ((SAPbouiCOM.IUserDataSource)((SAPbouiCOM.IUserDataSources)oForm.DataSources.UserDataSources).Item("users")).ValueEx.Equals("Y");
            var bDbAuth = ((SAPbouiCOM.IUserDataSource)((SAPbouiCOM.IUserDataSources)oForm.DataSources.UserDataSources).Item("dbauth")).ValueEx.Equals("Y");

            oForm.Items.Item("dbauthwin").Enabled = oForm.Items.Item("dbauthsql").Enabled = !bIsSuperUser;

            if (bDbAuth || bIsSuperUser)
                oForm.Items.Item("dummy").Click();
            oForm.Items.Item("dbuser").Enabled = oForm.Items.Item("dbpass").Enabled = (!bIsSuperUser && !bDbAuth);
        }
        /// <summary>
        /// The E000 entry LIC gives the number of key parts. Parts LIC1 to LICn are joined, for
        /// example LIC1 and LIC2 when LIC is 2. The joined key is decrypted and split on "#" into
        /// records of the form code|count|valid-to. Any parsing error ends the loop and returns the
        /// records read so far, or an empty list.
        /// </summary>
        private List<License> GetLicence()
        {
            List<License> oResult = new List<License>();
            //Check Licsense Key ...
            try
            {
                string sCount = m_clsConfig.Get("E000", "LIC");
                if (String.IsNullOrEmpty(sCount))
                    return oResult;

                int iCount = Int32.Parse(sCount);
                string sFullLicKey = "";
                for (int i = 1; i <= iCount; i++) { sFullLicKey += m_clsConfig.Get("E000", "LIC" + i.ToString()); }
                if (!String.IsNullOrEmpty(sFullLicKey))
                {
                    string[] sKeys = m_clsHelp.Decrypt(sFullLicKey).Split('#');
                    foreach (string sKey in sKeys)
                    {
                        var oData = sKey.Split('|');
                        oResult.Add(new License() { Code = oData[0].ToLower(), Licenses = Int32.Parse(oData[1]), ValidTo = evbetixHelp.GetDateFromEVBETIXDataSource(oData[2]) });
                    }
                }
            }
            catch { }
            return oResult;
        }

        /// <summary>
        /// Validates before it writes. The chosen database settings must connect, an entered admin
        /// account must impersonate, and with the proxy on, the port must parse as an integer. Each
        /// failure shows a status message and returns false. The global values are then saved for
        /// all users, mail settings and signature for the current user, and the rights table is
        /// rewritten. Changed connection settings need a restart, and the user is told so.
        /// </summary>
        private Boolean Settings_Save()
        {
            SAPbouiCOM.Form oForm;
            oForm = m_evbetixApplication.Forms.Item(strFormUIDSettingsForm);
            EVBETIXCompanys oDB;
            Boolean bDbUseRecordSet = ((IUserDataSource)((IUserDataSources)oForm.DataSources.UserDataSources).Item("users")).ValueEx.Equals("Y");
            if (oForm.DataSources.UserDataSources.Item("dbauth").Value == "Y")
                oDB = new EVBETIXCompanys("Current", m_evbetixCompany.CompanyName, m_evbetixCompany.CompanyDB, m_evbetixCompany.Server, bHana, bDbUseRecordSet);
            else
                oDB = new EVBETIXCompanys("Current", m_evbetixCompany.CompanyName, m_evbetixCompany.CompanyDB, m_evbetixCompany.Server, oForm.DataSources.UserDataSources.Item("dbuser").Value, oForm.DataSources.UserDataSources.Item("dbpass").Value, bHana, bDbUseRecordSet);
            if (!oDB.Connected)
            {
                EVBETIX_Application.SetStatusBarMessage(m_clsTranslation.GetText("E000", TranslationFieldTyp.Message, "Datenbankverbindung inkorrekt!"), BoMessageTime.bmt_Short, true);
                return false;
            }

            SetDBConnections(oDB.UseTrusted, oDB.DbUser, oDB.DbPassword, bDbUseRecordSet);
            bSettingsShowOnInit = false;

            //Check Administration Context Property
            if (!string.IsNullOrEmpty(oForm.DataSources.UserDataSources.Item("admuser").Value))
            {
                try
                {
                    ImpersonateUtil oImpersonateUser = new ImpersonateUtil(oForm.DataSources.UserDataSources.Item("admuser").Value, oForm.DataSources.UserDataSources.Item("admpass").Value, oForm.DataSources.UserDataSources.Item("admdomain").Value);
                    // The impersonation only checks the credentials and is undone at once. A wrong
                    // account throws, and the save stops there.
                    oImpersonateUser.Undo();
                }
                catch (Exception ex)
                {
                    EVBETIX_Application.SetStatusBarMessage(m_clsTranslation.GetText("E000", TranslationFieldTyp.Message, "Administrations-Konto inkorrekt: ") + ex.Message, BoMessageTime.bmt_Short, true);
                    return false;

                }
            }

            #region Save Configuration
            string sDBAuth = oForm.DataSources.UserDataSources.Item("dbauth").Value;
            sDBAuth = sDBAuth.Equals("N") ? "False" : "True";
            string sCurrentDBAuth = m_clsConfig.Get(m_clsConfig.GlobalCode, "DB.UseTrusted");
            string sDBCon = m_clsHelp.Encrypt(oForm.DataSources.UserDataSources.Item("dbuser").Value + "|" + oForm.DataSources.UserDataSources.Item("dbpass").Value);
            string sCurrentDBCon = m_clsConfig.Get(m_clsConfig.GlobalCode, "DB.Connect");
            // A restart is needed when the stored trusted flag or the encrypted credentials differ
            // from the new ones. For example, switching dbauth from Y to N compares "False" with
            // the stored "True".
            bool bRestart = ((sDBAuth != sCurrentDBAuth) || (sDBCon != sCurrentDBCon));
            NameValueCollection sValues = new NameValueCollection();
            sValues.Add("DB.UseTrusted", (oForm.DataSources.UserDataSources.Item("dbauth").Value == "Y" ? "True" : "False"));
            sValues.Add("DB.UseRecordSet", (bDbUseRecordSet ? "True" : "False"));
            sValues.Add("DB.Connect", m_clsHelp.Encrypt(oForm.DataSources.UserDataSources.Item("dbuser").Value + "|" + oForm.DataSources.UserDataSources.Item("dbpass").Value));
            sValues.Add("ADM.Context", m_clsHelp.Encrypt(oForm.DataSources.UserDataSources.Item("admdomain").Value + "|" + oForm.DataSources.UserDataSources.Item("admuser").Value + "|" + oForm.DataSources.UserDataSources.Item("admpass").Value));
            sValues.Add("UseToolBox", (oForm.DataSources.UserDataSources.Item("usetool").Value == "Y" ? "True" : "False"));

            if (oForm.DataSources.UserDataSources.Item("useproxy").Value == "Y")
            {
                int iPort;
                if (String.IsNullOrEmpty(oForm.DataSources.UserDataSources.Item("proxypor").Value) || !Int32.TryParse(oForm.DataSources.UserDataSources.Item("proxypor").Value, out iPort))
                {
                    EVBETIX_Application.SetStatusBarMessage(m_clsTranslation.GetText("E000", TranslationFieldTyp.Message, "Proxy-Port ist nicht korrekt."), BoMessageTime.bmt_Short, true);
                    return false;
                }
            }

            sValues.Add("UseProxy", (oForm.DataSources.UserDataSources.Item("useproxy").Value == "Y" ? "True" : "False"));
            sValues.Add("Proxy", (oForm.DataSources.UserDataSources.Item("proxy").Value == "" ? "" : oForm.DataSources.UserDataSources.Item("proxy").Value));
            sValues.Add("ProxyPort", (oForm.DataSources.UserDataSources.Item("proxypor").Value == "" ? "" : oForm.DataSources.UserDataSources.Item("proxypor").Value));
            sValues.Add("Language", (oForm.DataSources.UserDataSources.Item("language").Value == "" ? "" : oForm.DataSources.UserDataSources.Item("language").Value));

            m_clsConfig.Set(m_clsConfig.GlobalCode, sValues, UserType.All);
            #endregion
            #region Save Configuration for user
            sValues = new NameValueCollection();
            sValues.Add("Mail.Provider", oForm.DataSources.UserDataSources.Item("mailprov").Value);
            sValues.Add("Mail.SMTP", m_clsHelp.Encrypt(oForm.DataSources.UserDataSources.Item("smtpsrv").Value + "|" + oForm.DataSources.UserDataSources.Item("smtpport").Value + "|"
                + oForm.DataSources.UserDataSources.Item("smtpuser").Value + "|" + oForm.DataSources.UserDataSources.Item("smtppass").Value));
            sValues.Add("User.Signature", oForm.DataSources.UserDataSources.Item("usersign").Value);
            // Stored with UserType.Current, so each user keeps their own mail provider, SMTP data
            // and signature.
            m_clsConfig.Set(m_clsConfig.GlobalCode, sValues, UserType.Current);
            #endregion
            #region Save Config-Table...
            try
            {

                String sSQL = "";
                // The rights table is rewritten completely from the in-memory copy, with codes
                // renumbered from 1 and Name equal to Code, in one transaction: a failed insert, or
                // a copy that was not loaded, rolls the delete back and the save is refused.
                m_clsDI.LastSQLErrorMessage = "";
                m_clsDI.EVBETIXExecuteBeginTransaktion();
                sSQL = "DELETE FROM dbo.[@B1FPLUGIN]";
                m_clsDI.EVBETIXExecuteCommand(sSQL);
                int iCode = 1;
                // Three rows in memory are written with Code and Name "1", "2" and "3", whatever
                // codes they had when loaded.
                foreach (System.Data.DataRow oRow in oERWPLUGINDataTable.Rows)
                {
                    sSQL = String.Format("INSERT INTO dbo.[@B1FPLUGIN] ([Code], [Name], [U_USER], [U_PLUGIN], [U_USE]) Values ('{0}', '{0}', '{1}', '{2}', '{3}')", iCode.ToString(), oRow["U_USER"].ToString().Replace("'", "''"), oRow["U_PLUGIN"].ToString().Replace("'", "''"), oRow["U_USE"].ToString().Replace("'", "''"));
                    if (!m_clsDI.EVBETIXExecuteCommand(sSQL) || m_clsDI.LastSQLErrorMessage != "")
                        throw new System.Exception(m_clsDI.LastSQLErrorMessage);
                    iCode++;
                }
                m_clsDI.EVBETIXExecuteCommitTransaktion();
            }
            catch (System.Exception ex)
            {
                m_clsDI.EVBETIXExecuteRollbackTransaktion();
                EVBETIX_Application.SetStatusBarMessage(m_clsTranslation.GetText("E000", TranslationFieldTyp.Message, "Fehler: ") + ex.Message, BoMessageTime.bmt_Short, true);
                return false;
            }

            #endregion
            if (bRestart)
                EVBETIX_Application.MessageBox(m_clsTranslation.GetText("E000", TranslationFieldTyp.Message, "You have changed the Connection Settings. Addon must be restarted!"));
            return true;
        }
        /// <summary>
        /// Reacts after the action only. OK saves, and a failed save puts the form back in update
        /// mode. The folder buttons set the pane from the "folder" data source. The row selector of
        /// plugin matrix 33 loads that plugin's users, and the use column of matrix 34 records a
        /// single choice. "yes" and "no" set all users of the selected plugin, and "objmang" opens
        /// the object manager on an STA thread. A link on a plugin code opens its settings, and a
        /// resize redoes the layout.
        /// </summary>
        private void Settings_ItemEvent(ref ItemEvent pVal)
        {
            if (!pVal.Before_Action)
            {
                if (pVal.EventType == BoEventTypes.et_ITEM_PRESSED)
                {

                    if (pVal.ItemUID == "1") //OK
                    {
                        SAPbouiCOM.Form oForm = m_evbetixApplication.Forms.Item(strFormUIDSettingsForm);

                        if (!Settings_Save())
                            m_evbetixApplication.Forms.Item(strFormUIDSettingsForm).Mode = BoFormMode.fm_UPDATE_MODE;
                        SetFieldsEnabled(oForm);
                    }
                    else
                        if (pVal.ItemUID == "fold_1" || pVal.ItemUID == "fold_2" || pVal.ItemUID == "fold_3")
                        {
                            SAPbouiCOM.Form oForm = m_evbetixApplication.Forms.Item(pVal.FormUID);
                            oForm.PaneLevel = Convert.ToInt32(((SAPbouiCOM.IUserDataSources)oForm.DataSources.UserDataSources).Item("folder").Value);
                            SetFieldsEnabled(oForm);
                        }
                        else
                            if (pVal.ItemUID == "33")
                            {
                                if (pVal.ColUID == "V_-1")
                                {
                                    SelectPlugin(ref pVal);
                                }
                            }
                            else if (pVal.ItemUID == "34")
                            {
                                if (pVal.ColUID == "V_0")
                                {
                                    // Row 0 is ignored. Matrix rows start at 1, so Row - 1 indexes
                                    // the data table.
                                    if (pVal.Row > 0)
                                        SaveUsing(ref pVal);
                                }
                            }
                            else if (pVal.ItemUID == "yes")
                            {
                                SetSelectAll(ref pVal, "Y");
                            }
                            else if (pVal.ItemUID == "no")
                            {
                                SetSelectAll(ref pVal, "N");
                            }
                            else
                                if (pVal.ItemUID == "objmang")
                                {
                                    System.Threading.Thread thr = new System.Threading.Thread(OpenObjectmanager);
                                    thr.SetApartmentState(System.Threading.ApartmentState.STA);
                                    thr.Start();
                                }
                    // Changing the record-set option or the authentication option updates the
                    // field states at once, independent of the branches above.
                    if ((pVal.ItemUID.Equals("users") || pVal.ItemUID.Equals("dbauthwin") || pVal.ItemUID.Equals("dbauthsql")) && !pVal.BeforeAction)
                    {
                        SAPbouiCOM.Form oForm = m_evbetixApplication.Forms.Item(pVal.FormUID);
                        SetFieldsEnabled(oForm);
                    }
                }
                else

                    if (pVal.EventType == BoEventTypes.et_MATRIX_LINK_PRESSED)
                    {
                        if (pVal.ItemUID == "33" && pVal.ColUID == "V_0")
                        {
                            DataTable oDT = ((SAPbouiCOM.IForm)m_evbetixApplication.Forms.ActiveForm).DataSources.DataTables.Item("DT_0");
                            // The active form is this settings form when its link is pressed. The
                            // row is 1-based, hence Row - 1 into DT_0.
                            string sPluginCode = oDT.GetValue("Code", pVal.Row - 1).ToString().Trim();
                            OpenPluginSettings(sPluginCode);
                        }
                    }
                    else if (pVal.EventType == BoEventTypes.et_FORM_RESIZE)
                    {
                        if (!pVal.BeforeAction)
                        {
                            SAPbouiCOM.Form oForm = m_evbetixApplication.Forms.Item(pVal.FormUID);
                            ResizeSettingsForm(ref oForm);
                        }

                    }
            }
        }

        /// <summary>
        /// Sets Use to the given Y or N for every user row of the plugin selected in matrix 33, and
        /// records each choice in the in-memory rights table. Without a selection, it only reloads
        /// matrix 34. An OK-mode form switches to update mode, so OK saves the change.
        /// </summary>
        private void SetSelectAll(ref ItemEvent pVal, string sValue)
        {
            SAPbouiCOM.Form oForm = m_evbetixApplication.Forms.Item(pVal.FormUID);
            SAPbouiCOM.Matrix oMat = (SAPbouiCOM.Matrix)oForm.Items.Item("33").Specific;
            DataTable oDT = ((DataTable)oForm.DataSources.DataTables.Item("DT_0"));
            DataTable oDTUse = ((DataTable)oForm.DataSources.DataTables.Item("DT_1"));
            if (oForm.Mode == BoFormMode.fm_OK_MODE)
                oForm.Mode = BoFormMode.fm_UPDATE_MODE;
            int iRow = oMat.GetNextSelectedRow(0, BoOrderType.ot_RowOrder);
            if (iRow > 0)
            {
                //Geklickter Plugin
                String sClickPlugin = oDT.GetValue("Code", iRow - 1).ToString().Trim();
                for (int i = 0; i < oDTUse.Rows.Count; i++)
                {
                    String sCode = oDTUse.GetValue("User", i).ToString().Trim();
                    oDTUse.SetValue("Use", i, sValue);

                    SaveSettings(sClickPlugin, sCode, sValue);
                }
            }
            oMat = (SAPbouiCOM.Matrix)oForm.Items.Item("34").Specific;
            oMat.LoadFromDataSource();

        }

        /// <summary>
        /// Flushes matrix 34 into DT_1 so the clicked check box value is current, then records that
        /// user's choice for the plugin selected in matrix 33. An empty value is stored as N.
        /// </summary>
        private void SaveUsing(ref ItemEvent pVal)
        {
            SAPbouiCOM.Form oForm = m_evbetixApplication.Forms.Item(pVal.FormUID);
            SAPbouiCOM.Matrix oMat = (SAPbouiCOM.Matrix)oForm.Items.Item("33").Specific;
            SAPbouiCOM.Matrix oMatUse = (SAPbouiCOM.Matrix)oForm.Items.Item("34").Specific;
            oMatUse.FlushToDataSource();

            DataTable oDTPlug = ((DataTable)oForm.DataSources.DataTables.Item("DT_0"));
            DataTable oDTUse = ((DataTable)oForm.DataSources.DataTables.Item("DT_1"));

            String sPlugCode = oDTPlug.GetValue("Code", oMat.GetNextSelectedRow(0, BoOrderType.ot_RowOrder) - 1).ToString().Trim();

            String sClickPlugUser = oDTUse.GetValue("User", pVal.Row - 1).ToString().Trim();
            String sClickUse = oDTUse.GetValue("Use", pVal.Row - 1).ToString().Trim();
            String sClickUseValue = (sClickUse == "") ? "N" : sClickUse;

            SaveSettings(sPlugCode, sClickPlugUser, sClickUseValue);
        }

        /// <summary>
        /// Updates the first rights row for this plugin and user, or appends a new one without Code
        /// or Name. Nothing reaches the database until Settings_Save.
        /// </summary>
        private void SaveSettings(String sPluginCode, String sUserCode, String sSelected)
        {
            System.Data.DataRow[] dataRow = oERWPLUGINDataTable.Select(String.Format("U_PLUGIN = '{0}' AND U_USER = '{1}'", sPluginCode, sUserCode));
            if (dataRow.Length > 0)
                dataRow[0]["U_USE"] = sSelected;
            else
            {
                System.Data.DataRow tmpRow = oERWPLUGINDataTable.NewRow();
                tmpRow["U_PLUGIN"] = sPluginCode;
                tmpRow["U_USER"] = sUserCode;
                tmpRow["U_USE"] = sSelected;
                oERWPLUGINDataTable.Rows.Add(tmpRow);
            }

        }

        /// <summary>
        /// Rebuilds DT_1 for the clicked plugin row, with one row per user whose group is not 99,
        /// ordered by user code. Use is taken from the in-memory rights table. Users without a row
        /// there default to N when the plugin has a user limit and to Y otherwise, so with a limit
        /// of 5 everyone starts unticked.
        /// </summary>
        private void SelectPlugin(ref ItemEvent pVal)
        {
            SAPbouiCOM.Form oForm = m_evbetixApplication.Forms.Item(pVal.FormUID);
            SAPbouiCOM.Matrix oMat = (SAPbouiCOM.Matrix)oForm.Items.Item("34").Specific;
            DataTable oDTPlug = ((DataTable)oForm.DataSources.DataTables.Item("DT_0"));
            DataTable oDTUse = ((DataTable)oForm.DataSources.DataTables.Item("DT_1"));
            oDTUse.Rows.Clear();
            // A row outside the plugin list leaves the user list empty and reloads the empty
            // matrix.
            if (pVal.Row > 0 && pVal.Row <= oDTPlug.Rows.Count)
            {
                String sPluginCode = oDTPlug.GetValue("Code", pVal.Row - 1).ToString().Trim();
                String sPluginLimit = oDTPlug.GetValue("UserLimit", pVal.Row - 1).ToString().Trim();
                System.Data.DataTable oDT = m_clsDI.EVBETIXExecuteCommandDataTable("SELECT [USER_CODE] FROM dbo.[OUSR] WHERE [GROUPS] <> '99' order by [USER_CODE]");
                foreach (System.Data.DataRow oRow in oDT.Rows)
                {
                    oDTUse.Rows.Add(1);
                    oDTUse.SetValue("Plugin", oDTUse.Rows.Count - 1, sPluginCode);
                    oDTUse.SetValue("User", oDTUse.Rows.Count - 1, oRow["USER_CODE"].ToString());

                    System.Data.DataRow[] dataRow = oERWPLUGINDataTable.Select(String.Format("U_PLUGIN = '{0}' AND U_USER = '{1}'", sPluginCode, oRow["USER_CODE"].ToString()));
                    if (dataRow.Length > 0)
                        oDTUse.SetValue("Use", oDTUse.Rows.Count - 1, dataRow[0]["U_USE"].ToString());
                    else
                        oDTUse.SetValue("Use", oDTUse.Rows.Count - 1, (!String.IsNullOrEmpty(sPluginLimit)) ? "N" : "Y");
                }
            }
            oMat.LoadFromDataSource();
        }

        /// <summary>
        /// Lays the form out again after a resize. Frame 13 fills the space between the tabs and
        /// the buttons, and the proxy items stack below label t132 with fixed gaps. Matrices 33 and
        /// 34 share the frame width: frame left 6 and width 575 give iMaxWidth 284. Layout errors
        /// are swallowed, and the form is always unfrozen.
        /// </summary>
        private void ResizeSettingsForm(ref SAPbouiCOM.Form oForm)
        {
            try
            {
                oForm.Freeze(true);
                Item oItemTabs = oForm.Items.Item("fold_1");
                Item oItemButtons = oForm.Items.Item("1");
                Item oItemErg = oForm.Items.Item("t101");

                Item oItemFrame = oForm.Items.Item("13");
                oItemFrame.Top = oItemTabs.Top + oItemTabs.Height - 1;
                oItemFrame.Left = 6;
                oItemFrame.Width = oForm.Width - 25;
                oItemFrame.Height = oItemButtons.Top - oItemTabs.Top - oItemTabs.Height - 12;

                Item oItemLabel = oForm.Items.Item("t132");
                Item oItemInput = oForm.Items.Item("admpass");
                Item oItemLast = oForm.Items.Item("t102");
                int iTop = oItemLabel.Top + oItemLabel.Height + 20;

                Item oItem = oForm.Items.Item("39");
                oItem.Left = oItemLast.Left;
                oItem.Top = iTop;
                iTop += oItem.Height + 10;
                oItem = oForm.Items.Item("40");
                oItem.Left = oItemInput.Left;
                oItem.Top = iTop;
                iTop += oItem.Height + 1;

                oItem = oForm.Items.Item("useproxy");
                oItem.Left = oItemInput.Left;
                oItem.Top = iTop;
                iTop += oItem.Height + 1;
                oItem = oForm.Items.Item("txt123");
                oItem.Left = oItemLabel.Left;
                oItem.Top = iTop;
                oItem = oForm.Items.Item("proxy");
                oItem.Left = oItemInput.Left;
                oItem.Top = iTop;
                iTop += oItem.Height + 1;
                oItem = oForm.Items.Item("txt124");
                oItem.Left = oItemLabel.Left;
                oItem.Top = iTop;
                oItem = oForm.Items.Item("proxypor");
                oItem.Left = oItemInput.Left;
                oItem.Top = iTop;
                iTop += oItem.Height + 1;

                oItemInput = oForm.Items.Item("smtpsrv");
                oItem = oForm.Items.Item("smtpport");
                oItem.Left = oItemInput.Left + oItemInput.Width + 1;
                oItem.Top = oItemInput.Top;

                int iMaxWidth = (oItemFrame.Width - oItemFrame.Left) / 2;
                oItemLabel = oForm.Items.Item("35");
                Item oItemTable = oForm.Items.Item("33");
                oItemTable.Left = oItemFrame.Left + 5;
                oItemTable.Top = oItemLabel.Top + oItemLabel.Height + 5;
                oItemTable.Width = iMaxWidth - oItemTable.Left - 5;
                oItemTable.Height = oItemFrame.Top + oItemFrame.Height - oItemTable.Top - 5;
                oItemTable = oForm.Items.Item("34");
                oItemTable.Left = iMaxWidth + 5;
                oItemTable.Top = oItemLabel.Top + oItemLabel.Height + 5;
                oItemTable.Width = oItemFrame.Left + oItemFrame.Width - iMaxWidth - 10;
                oItemTable.Height = oItemFrame.Top + oItemFrame.Height - oItemTable.Top - 5;

                oItemTable = oForm.Items.Item("36");
                oItemTable.Left = iMaxWidth + 5;
                oItemTable.Top = oItemLabel.Top;


                Matrix oMat = (Matrix)oForm.Items.Item("33").Specific;
                oMat.AutoResizeColumns();

                oMat = (Matrix)oForm.Items.Item("34").Specific;
                oMat.AutoResizeColumns();
            }
            catch
            { }
            finally
            {
                oForm.Freeze(false);
            }

        }

        /// <summary>
        /// An open dialog is only brought to the front and keeps its current plugin. Otherwise it
        /// is created from the translated pluginsettings resource, and its plugin combo gets E000
        /// for the framework plus every plugin. The translation tab is enabled only when
        /// translation rows exist. Then the requested code is selected, and an unknown code is
        /// ignored.
        /// </summary>
        private void OpenPluginSettings(string sSelectedPluginCode)
        {
            SAPbouiCOM.Form oForm;
            try
            {
                oForm = m_evbetixApplication.Forms.Item(strFormUIDPluginSettingsForm);
                oForm.Select();
            }
            catch
            {
                string sResourceForm = Properties.Resources.pluginsettings;
                m_clsTranslation.GetForm("E000", ref sResourceForm);

                oForm = m_evbetixApplication.Forms.Item(m_clsUI.CreateForm(sResourceForm, strFormUIDPluginSettingsForm));

                List<ComboBoxValidValues> oValidValues = new List<ComboBoxValidValues>();
                oValidValues.Add(new ComboBoxValidValues("E000", FrameWorkName));
                foreach (IPlugin oPlugin in PluginList)
                    oValidValues.Add(new ComboBoxValidValues(oPlugin.PluginCode, oPlugin.PluginID));

                m_clsUI.FillComboBoxXML(ref oForm, "plugin", oValidValues);
                //Load Translations
                List<ComboBoxValidValues> oValues;
                if (bExistTranslation())
                {
                    //Load Languages
                    oValues = new List<ComboBoxValidValues>();
                    foreach (string sLang in System.Enum.GetNames(typeof(BoLanguages)))
                        oValues.Add(new ComboBoxValidValues(sLang, ""));
                    evbetixUI.FillComboBoxXML(ref oForm, "lang", oValues);
                    // The language defaults to the client's language, and all four category
                    // filters start checked before the first GetTranslations.
                    oForm.DataSources.UserDataSources.Item("lang").ValueEx = EVBETIX_Application.Language.ToString();
                    oForm.DataSources.UserDataSources.Item("form").ValueEx = oForm.DataSources.UserDataSources.Item("defin").ValueEx = oForm.DataSources.UserDataSources.Item("values").ValueEx = oForm.DataSources.UserDataSources.Item("mess").ValueEx = "Y";
                    GetTranslations(ref oForm);
                }
                else
                {
                    oForm.Items.Item("folder2").Enabled = false;
                }

                try
                {
                    SAPbouiCOM.ComboBox oCombo = (SAPbouiCOM.ComboBox)oForm.Items.Item("plugin").Specific;
                    oCombo.SelectExclusive(sSelectedPluginCode, BoSearchKey.psk_ByValue);
                }
                catch
                { }
                oForm.Items.Item("folder1").Click();
            }
        }

        /// <summary>
        /// Counts the rows of the translation table. Any error, such as a missing table or a null
        /// result, counts as no translations.
        /// </summary>
        private Boolean bExistTranslation()
        {
            Boolean bResult = false;
            try
            {
                Object oResult = m_clsDI.EVBETIXExecuteCommandSingleValue("SELECT Count(1) FROM dbo.[@B1FTRANS]");
                if (oResult.ToString() != "0")
                    bResult = true;
            }
            catch
            {
            }

            return bResult;
        }
        /// <summary>
        /// Needs both a plugin and a language. From the in-memory translations it takes rows whose
        /// property starts with the plugin code, in the original or the chosen language. It drops
        /// each category whose check box is off and, with a text filter, keeps only originals that
        /// contain it. For each remaining original, sorted by text, the grid shows code, property,
        /// original and the matching translation if one exists.
        /// </summary>
        private void GetTranslations(ref SAPbouiCOM.Form oForm)
        {
            string sPlugin = ((SAPbouiCOM.IUserDataSource)((SAPbouiCOM.IUserDataSources)oForm.DataSources.UserDataSources).Item("plugin")).ValueEx;
            string sLanguage = ((SAPbouiCOM.IUserDataSource)((SAPbouiCOM.IUserDataSources)oForm.DataSources.UserDataSources).Item("lang")).ValueEx;
            if (String.IsNullOrEmpty(sPlugin) || String.IsNullOrEmpty(sLanguage))
                return;
            bLoadTranslation = true;
            var oRows = Translation.oERWTRANSDataTable.Where(j => j.Property.StartsWith(sPlugin) && (j.Language.Equals("_ORIG_") || j.Language.Equals(sLanguage)));
            //Filter1
            if (((IUserDataSource)oForm.DataSources.UserDataSources.Item("form")).ValueEx != "Y")
                oRows = oRows.Where(j => !j.Property.Contains(TranslationFieldTyp.FormItem.ToString()));
            if (((IUserDataSource)oForm.DataSources.UserDataSources.Item("defin")).ValueEx != "Y")
                oRows = oRows.Where(j => !j.Property.Contains(TranslationFieldTyp.DataDefinition.ToString()));
            if (((IUserDataSource)oForm.DataSources.UserDataSources.Item("values")).ValueEx != "Y")
                oRows = oRows.Where(j => !j.Property.Contains(TranslationFieldTyp.Value.ToString()));
            if (((IUserDataSource)oForm.DataSources.UserDataSources.Item("mess")).ValueEx != "Y")
                oRows = oRows.Where(j => !j.Property.Contains(TranslationFieldTyp.Message.ToString()));
            //Filter2
            string sFilter = ((IUserDataSource)oForm.DataSources.UserDataSources.Item("filter")).Value;
            if (!String.IsNullOrEmpty(sFilter))
            {
                // The filter is wrapped in % signs and then trimmed again before Contains. For
                // example, "rech" becomes "%rech%" and matches originals that contain "rech".
                sFilter = sFilter.Replace("*", "%");
                if (!sFilter.StartsWith("%")) sFilter = "%" + sFilter;
                if (!sFilter.EndsWith("%")) sFilter = sFilter + "%";
                // The filter picks the originals; their translations stay, so the grid shows them.
                if (sFilter != "")
                    oRows = oRows.Where(j => !j.Language.Equals("_ORIG_") || j.Value.Contains(sFilter.Trim('%')));
            }

            ((IDataTables)oForm.DataSources.DataTables).Item("DT_1");
            System.Data.DataTable oDT = new System.Data.DataTable();
            oDT.Columns.Add("Code", typeof(string));
            oDT.Columns.Add("Prop", typeof(string));
            oDT.Columns.Add("Orig", typeof(string));
            oDT.Columns.Add("Value", typeof(string));

            try
            {
                oForm.Freeze(true);
                System.Data.DataRow oDRow;
                foreach (var oRow in (from p in oRows where p.Language == "_ORIG_" orderby p.Value select p))
                {
                    oDRow = oDT.NewRow();
                    oDRow["Code"] = oRow.Code.ToString();
                    oDRow["Prop"] = oRow.Property;
                    oDRow["Orig"] = oRow.Value;
                    var oTransRow = oRows.FirstOrDefault(j => j.Language.Equals(sLanguage) && j.Property.Equals(oRow.Property));
                    if (oTransRow != null)
                        oDRow["Value"] = oTransRow.Value;
                    oDT.Rows.Add(oDRow);
                }
                m_clsUI.GetTableContentFromDataTable(oDT, "DT_1", ref oForm);
            }
            finally
            {
                oForm.Freeze(false);
            }

            bLoadTranslation = false;
        }

        /// <summary>
        /// Returns BubbleEvent for the plugin settings form. Before a plugin combo change, the
        /// current plugin's values are saved; after it, the grid reloads that plugin's global
        /// config rows and its translations. Buttons switch panes, save and close, apply a data
        /// definition on a thread, refilter, store edited translations in memory, and import or
        /// export key files. A validated translation cell is stored, and a resize redoes the
        /// layout. Only an import file without the chosen language returns false.
        /// </summary>
        private Boolean PluginSettings_ItemEvent(ref ItemEvent pVal)
        {
            Boolean bResult = true;
            SAPbouiCOM.Form oForm = m_evbetixApplication.Forms.Item(pVal.FormUID);
            switch (pVal.EventType)
            {
                case BoEventTypes.et_COMBO_SELECT:
                    switch (pVal.ItemUID)
                    {
                        case "plugin":
                            if (pVal.Before_Action)
                            {
                                SavePluginSetting(ref oForm, false);
                                return bResult;
                            }
                            else
                            {
                                DataTable oDT = ((IDataTables)oForm.DataSources.DataTables).Item("DT_0");
                                Matrix oMatrix = (Matrix)oForm.Items.Item("sett").Specific;
                                // Rows with a NULL or empty U_USER are the plugin's global values.
                                // On HANA the statement is converted before DT_0 runs it.
                                String sSQL = String.Format("SELECT [U_KEY], [U_VALUE] FROM dbo.[@B1FCONFIG] WHERE [U_ID] = '{0}' AND ([U_USER] IS NULL OR [U_USER] = '') ORDER BY [U_KEY]", ((IUserDataSource)((IUserDataSources)oForm.DataSources.UserDataSources).Item("plugin")).Value.Trim().Replace("'", "''"));
                                if (bHana)
                                    sSQL = m_clsDI.ConvertCommandToHana(sSQL);
                                oDT.ExecuteQuery(sSQL);
                                oMatrix.LoadFromDataSource();
                                if (bExistTranslation())
                                    GetTranslations(ref oForm);
                            }
                            break;
                        case "lang":
                            if (!pVal.Before_Action)
                                GetTranslations(ref oForm);
                            break;
                        default: break;
                    }
                    break;
                case BoEventTypes.et_ITEM_PRESSED:
                    if (!pVal.Before_Action)
                    {
                        switch (pVal.ItemUID)
                        {
                            #region Settings
                            case "folder1":
                                oForm.PaneLevel = 1;
                                break;
                            case "folder2":
                                oForm.PaneLevel = 2;
                                break;
                            case "save":
                                SavePluginSetting(ref oForm, true);
                                oForm.Close();
                                break;
                            case "datadef":
                                string sCode = ((SAPbouiCOM.IUserDataSource)((SAPbouiCOM.IUserDataSources)((SAPbouiCOM.IForm)oForm).DataSources.UserDataSources).Item("plugin")).Value.Trim();
                                IPlugin oPlugin = GetPluginByCode(sCode);

                                // The framework's own entry (E000) is no plug-in and has no data definition.
                                if (oPlugin == null || oPlugin.DatadefinitionVersion <= 0)
                                    break;
                                // The values go into fields because the thread entry takes no
                                // arguments. ImportDataDefinition reads them on the new thread.
                                sDataDefinition = oPlugin.GetDatadefinition();
                                sDataDefinitionPlugin = sCode;
                                sDataDefinitionVersion = oPlugin.DatadefinitionVersion.ToString();
                                if (!String.IsNullOrEmpty(sDataDefinition))
                                {

                                    System.Threading.Thread thr = new System.Threading.Thread(ImportDataDefinition);
                                    thr.SetApartmentState(System.Threading.ApartmentState.STA);
                                    thr.Start();
                                }
                                break;
                            #endregion
                            #region Translations
                            case "form":
                            case "values":
                            case "mess":
                            case "defin":
                                GetTranslations(ref oForm);
                                break;
                            case "10": //Save
                                DataTable oDT = (DataTable)oForm.DataSources.DataTables.Item("DT_1");
                                for (int iRow = 0; iRow < oDT.Rows.Count; iRow++)
                                {
                                    String sProp = oDT.GetValue("Prop", iRow).ToString().Trim();
                                    // The edited translation is kept; a row without one takes the original text.
                                    String sValue = oDT.GetValue("Value", iRow).ToString().Trim();
                                    // An edited translation is kept, and an empty one takes the
                                    // original text. Each row is stored in memory for the chosen
                                    // language, and nothing reaches the database until a save with
                                    // translations.
                                    String sOrig = sValue != "" ? sValue : oDT.GetValue("Orig", iRow).ToString().Trim();

                                    SetTranslationValue(((IUserDataSource)oForm.DataSources.UserDataSources.Item("lang")).ValueEx, sOrig, sProp);
                                }
                                GetTranslations(ref oForm);
                                break;
                            case "imp":
                                String sPluginLoad = ((IUserDataSource)((IUserDataSources)oForm.DataSources.UserDataSources).Item("plugin")).ValueEx;
                                String sLanguage = ((IUserDataSource)((IUserDataSources)oForm.DataSources.UserDataSources).Item("lang")).ValueEx;

                                // A keys file is DataSet XML with one table per language. Each row
                                // holds a type key, Original and the translated text, in the
                                // layout the export writes.
                                string sKeysFile = m_clsHelp.GetOpenFilePath("Keys-File|*.keys", "");
                                if (String.IsNullOrEmpty(sKeysFile)) break;
                                try
                                {
                                    var ds = new System.Data.DataSet(sPluginLoad);

                                    using (System.IO.StreamReader sr = new System.IO.StreamReader(sKeysFile, System.Text.Encoding.UTF8))
                                    using (System.Xml.XmlReader xr = System.Xml.XmlReader.Create(sr, new System.Xml.XmlReaderSettings() { DtdProcessing = System.Xml.DtdProcessing.Prohibit, XmlResolver = null }))
                                    {
                                        ds.ReadXml(xr);
                                    }
                                    if (!ds.Tables.Contains(sLanguage))
                                    {
                                        EVBETIX_Application.StatusBar.SetText(m_clsTranslation.GetText("E000", TranslationFieldTyp.Message, "Datei beinhaltet nicht die gewählte Sprache!"), BoMessageTime.bmt_Short, BoStatusBarMessageType.smt_Error);
                                        return false;
                                    }
                                    System.Data.DataTable dtNew = ds.Tables[sLanguage];
                                    try
                                    {
                                        m_clsDI.LastSQLErrorMessage = "";
                                        EVBETIX_Application.StatusBar.SetText(m_clsTranslation.GetText("E000", TranslationFieldTyp.Message, "Importiere ..."), BoMessageTime.bmt_Long, BoStatusBarMessageType.smt_Warning);
                                        m_clsDI.EVBETIXExecuteBeginTransaktion();

                                        m_clsDI.EVBETIXExecuteCommand(String.Format(@"DELETE FROM dbo.[@B1FTRANS] 
                                                      WHERE [U_LANGUAGE] = '{1}' AND [U_PROP] LIKE '{0}|%'", sPluginLoad.Replace("'", "''"), sLanguage.Replace("'", "''")));
                                        // Inside the transaction, the chosen language's rows for
                                        // this plugin have just been deleted. Each file row is
                                        // inserted only when its type and original match an
                                        // existing original, and unmatched rows are dropped. New
                                        // codes continue after the highest code in memory, so a
                                        // maximum of 120 gives 121, 122 and so on.
                                        Int32 iMaxCode = Translation.oERWTRANSDataTable.Max(j => j.Code) + 1;
                                        foreach (System.Data.DataRow oRow in dtNew.Rows)
                                        {
                                            TranslationLine oLine = Translation.oERWTRANSDataTable.FirstOrDefault(j =>
                                                j.Property.StartsWith(String.Format("{0}|{1}|", sPluginLoad, oRow[0].ToString()))
                                                && j.Language.Equals("_ORIG_") &&
                                                j.Value.Equals(oRow["Original"].ToString()));
                                            if (oLine != null)
                                            {
                                                String sSXL = String.Format(@"INSERT INTO dbo.[@B1FTRANS]
                                                        ([Code], [Name] ,[U_PROP] ,[U_LANGUAGE] ,[U_VALUE])
                                                  VALUES 
                                                        ('{0}', '{0}' 
                                                        ,'{1}', '{3}'
                                                        ,N'{2}')", iMaxCode, oLine.Property.Replace("'", "''"), oRow[2].ToString().Replace("'", "''"), sLanguage.Replace("'", "''"));
                                                if (!m_clsDI.EVBETIXExecuteCommand(sSXL) || m_clsDI.LastSQLErrorMessage != "")
                                                {
                                                    throw new System.Exception(m_clsDI.LastSQLErrorMessage);
                                                }
                                                iMaxCode++;
                                            }
                                        }
                                        m_clsDI.EVBETIXExecuteCommitTransaktion();
                                        // Reloads the translations from the database after the
                                        // commit. A null result keeps the previous in-memory list.
                                        Translation.oERWTRANSDataTable = Translation.LoadTranslations() ?? Translation.oERWTRANSDataTable;
                                        GetTranslations(ref oForm);
                                        EVBETIX_Application.StatusBar.SetText(m_clsTranslation.GetText("E000", TranslationFieldTyp.Message, "Importiert."), BoMessageTime.bmt_Short, BoStatusBarMessageType.smt_Success);
                                    }
                                    catch (System.Exception ex)
                                    {
                                        m_clsDI.EVBETIXExecuteRollbackTransaktion();
                                        EVBETIX_Application.StatusBar.SetText(m_clsTranslation.GetText("E000", TranslationFieldTyp.Message, "Fehler: ") + ex.Message, BoMessageTime.bmt_Short, BoStatusBarMessageType.smt_Error);

                                    }

                                }
                                catch (System.Exception ex)
                                {
                                    EVBETIX_Application.StatusBar.SetText(m_clsTranslation.GetText("E000", TranslationFieldTyp.Message, "Fehler: ") + ex.Message, BoMessageTime.bmt_Short, BoStatusBarMessageType.smt_Error);

                                }
                                break;
                            case "exp":
                                String sPluginSave = ((IUserDataSource)((IUserDataSources)oForm.DataSources.UserDataSources).Item("plugin")).ValueEx;
                                String sLangSave = ((IUserDataSource)((IUserDataSources)oForm.DataSources.UserDataSources).Item("lang")).ValueEx;
                                // The default file name is "<plugin>.<language>.keys", for example
                                // "E000.<language>.keys" for the framework entry.
                                String sKeysSaveFile = m_clsHelp.GetSaveFilePath("Keys-File|*.keys", "", String.Format("{0}.{1}.keys", sPluginSave, sLangSave));
                                if (String.IsNullOrEmpty(sKeysSaveFile)) break;
                                try
                                {
                                    var ds = new System.Data.DataSet(sPluginSave);
                                    // For each original of the plugin, Translated holds the chosen
                                    // language's text, or the original itself through isnull when
                                    // no translation exists.
                                    System.Data.DataTable oDTExport = m_clsDI.EVBETIXExecuteCommandDataTable(String.Format(@"select T0.[U_PROP] as [Type], T0.[U_VALUE] as [Original], 
                                            isnull((select [U_VALUE] FROM dbo.[@B1FTRANS] T1 where T1.[U_PROP] = T0.[U_PROP] AND T1.[U_LANGUAGE] = '{1}'), T0.[U_VALUE]) as [Translated]
                                            from dbo.[@B1FTRANS] T0 where [U_PROP] like '{0}|%' and [U_LANGUAGE] = '_ORIG_'", sPluginSave.Replace("'", "''"), sLangSave.Replace("'", "''")));
                                    oDTExport.TableName = sLangSave;
                                    foreach (System.Data.DataRow oRow in oDTExport.Rows)
                                    {
                                        // Only the second "|" segment of the property is kept as
                                        // Type. "P1|Form1|x" exports "Form1", which the import
                                        // matches again as the prefix "P1|Form1|".
                                        oRow["Type"] = oRow["Type"].ToString().Split('|')[1];
                                    }
                                    ds.Tables.Add(oDTExport);
                                    using (System.Xml.XmlTextWriter sr = new System.Xml.XmlTextWriter(sKeysSaveFile, System.Text.Encoding.UTF8))
                                    {
                                        ds.WriteXml(sr);
                                        sr.Close();
                                    }
                                    EVBETIX_Application.StatusBar.SetText(m_clsTranslation.GetText("E000", TranslationFieldTyp.Message, "Exportiert."), BoMessageTime.bmt_Short, BoStatusBarMessageType.smt_Success);
                                }
                                catch (System.Exception ex)
                                {
                                    EVBETIX_Application.StatusBar.SetText(m_clsTranslation.GetText("E000", TranslationFieldTyp.Message, "Fehler: ") + ex.Message, BoMessageTime.bmt_Short, BoStatusBarMessageType.smt_Error);

                                }
                                break;
                            #endregion
                            default: break;
                        }
                    }
                    break;
                case BoEventTypes.et_VALIDATE:
                    if (pVal.ItemUID == "trans" && !pVal.Before_Action)
                    {
                        if (!bLoadTranslation)
                        {
                            DataTable oDT = ((IDataTables)oForm.DataSources.DataTables).Item("DT_1");
                            int iRow = pVal.Row;
                            String sProp = oDT.GetValue("Prop", iRow).ToString().Trim();
                            String sValue = oDT.GetValue("Value", iRow).ToString().Trim();

                            SetTranslationValue(((IUserDataSource)oForm.DataSources.UserDataSources.Item("lang")).ValueEx, sValue, sProp);
                        }
                    }
                    else if (pVal.ItemUID == "17" && !pVal.Before_Action)
                    {
                        // Changing item 17 filters the grid again with the current filter text.
                        GetTranslations(ref oForm);

                    }
                    break;
                case BoEventTypes.et_FORM_RESIZE:
                    if (!pVal.Before_Action)
                    {
                        ResizePluginSettings(ref oForm);
                    }
                    break;
                default: break;
            }
            return bResult;
        }
        /// <summary>
        /// Updates the in-memory line for this language and property, or appends one with the next
        /// code after the current maximum. Max throws on an empty list.
        /// </summary>
        private void SetTranslationValue(string sLanguage, string sValue, string sProp)
        {
            TranslationLine oTransLine = Translation.oERWTRANSDataTable.FirstOrDefault(j => j.Language.Equals(sLanguage) && j.Property.Equals(sProp));
            if (oTransLine != null)
                oTransLine.Value = sValue;
            else
            {
                Int32 iMaxCode = Translation.oERWTRANSDataTable.Max(j => j.Code) + 1;
                Translation.oERWTRANSDataTable.Add(new TranslationLine() { Code = iMaxCode, Property = sProp, Language = sLanguage, Value = sValue });
            }
        }

        private void ImportDataDefinition()
        {
            // The hand-off fields are copied into locals first, so a later data-definition request
            // that sets them again does not change this running import.
            string sPluginID = sDataDefinitionPlugin;
            string sPluginVersion = sDataDefinitionVersion;
            // The import runs on a thread of its own, so an error is reported here instead of
            // ending the program.
            try
            {
                var oObjectmanager = new ObjectManager() { bHana = this.bHana };
                // ObjectmanagerException is not checked here, so the version is stored unless
                // UpdateDatadefinition throws.
                oObjectmanager.UpdateDatadefinition(sPluginID, sDataDefinition, ref m_evbetixApplication, ref m_evbetixCompany);

                m_clsConfig.Set(sPluginID, "DatadefinitionVersion", sPluginVersion, UserType.All);
            }
            catch (System.Exception ex)
            {
                evbetixErrorLog.Log(LogType.Error, ex.Message);
                EVBETIX_Application.StatusBar.SetText(m_clsTranslation.GetText("E000", TranslationFieldTyp.Message, "Fehler beim Einspielen der Datendefinition: ") + ex.Message, BoMessageTime.bmt_Short, BoStatusBarMessageType.smt_Error);
            }
        }

        /// <summary>
        /// For a chosen plugin, flushes the grid and updates each key's value in the config table
        /// through the current connection string. Rows are only updated, never inserted, and
        /// per-row errors are ignored. With WithTranslations and existing translation rows,
        /// SaveTranslations runs on a background task. LoadTranslationForms and
        /// CheckDataDefinitions poll Translation.SaveStarted before they read.
        /// </summary>
        private void SavePluginSetting(ref SAPbouiCOM.Form oForm, Boolean WithTranslations = false)
        {
            string sPluginID = ((SAPbouiCOM.IUserDataSource)((SAPbouiCOM.IUserDataSources)oForm.DataSources.UserDataSources).Item("plugin")).Value.Trim();

            if (sPluginID != "")
            {
                SAPbouiCOM.DataTable oDT = ((SAPbouiCOM.IDataTables)((SAPbouiCOM.IDataSource)oForm.DataSources).DataTables).Item("DT_0");
                SAPbouiCOM.Matrix oMatrix = (SAPbouiCOM.Matrix)oForm.Items.Item("sett").Specific;

                oMatrix.FlushToDataSource();
                for (int iRow = 0; iRow < oDT.Rows.Count; iRow++)
                {
                    string sKey = ((SAPbouiCOM.IDataTable)oDT).GetValue(0, iRow).ToString().Trim();
                    string sValue = ((SAPbouiCOM.IDataTable)oDT).GetValue(1, iRow).ToString().Trim();
                    {
                        try
                        {
                            m_clsDI.EVBETIXExecuteCommand(m_ActualDataBase.ConnectionString, String.Format("UPDATE dbo.[@B1FCONFIG] SET [U_VALUE] = N'{0}' WHERE [U_ID] = '{1}' AND [U_KEY] = '{2}'", sValue.Replace("'", "''"), sPluginID.Replace("'", "''"), sKey.Replace("'", "''")));
                        }
                        catch { }
                    }
                }

                if (bExistTranslation())
                {
                    if (WithTranslations == true)
                        Task.Factory.StartNew(() =>
                        {
                            Translation.SaveTranslations();
                        });
                }
            }

        }

        /// <summary>
        /// Frame 9 spans from the tabs to the save button, and item 17 sits right of the "defin"
        /// check box. Both matrices then resize their columns. Errors are swallowed, and the form
        /// is always unfrozen.
        /// </summary>
        private void ResizePluginSettings(ref SAPbouiCOM.Form oForm)
        {
            try
            {
                oForm.Freeze(true);
                Item oItemTabs = oForm.Items.Item("folder1");
                Item oItemButtons = oForm.Items.Item("save");

                Item oItem = oForm.Items.Item("9");

                oItem.Top = oItemTabs.Top + oItemTabs.Height - 1;
                oItem.Left = 6;
                oItem.Width = oForm.Width - 25;
                oItem.Height = oItemButtons.Top - oItemTabs.Top - oItemTabs.Height - 7;

                Item oItemImport = oForm.Items.Item("17");
                Item oItemImportLabel = oForm.Items.Item("defin");
                oItemImport.Top = oItemImportLabel.Top;
                oItemImport.Left = oItemImportLabel.Left + oItemImportLabel.Width + 2;

                Matrix oMat = (Matrix)oForm.Items.Item("trans").Specific;
                oMat.AutoResizeColumns();

                oMat = (Matrix)oForm.Items.Item("sett").Specific;
                oMat.AutoResizeColumns();
            }
            catch
            { }
            finally
            {
                oForm.Freeze(false);
            }

        }

        /// <summary>
        /// Runs on the STA thread started from the settings dialog and blocks that thread until the
        /// modal window closes. Shutdown and company change close it through Main.CloseOpenWindows.
        /// </summary>
        private void OpenObjectmanager()
        {
            Main oForm = new Main(m_evbetixCompany, bHana);
            oForm.ShowDialog();
        }

    }
}
