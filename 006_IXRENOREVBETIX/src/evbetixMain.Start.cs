using System;

using SAPbouiCOM;
using SAPbobsCOM;

namespace IXRENOR.EVBETIX
{
    public partial class evbetixMain
    {
        /// <summary>
        /// Start of the framework: connects the DI, creates the helper classes and the framework's
        /// tables, checks the database connection, builds the menus, loads the plugins and their
        /// events, permissions, drag and drop forms and data definitions. The client's events and
        /// the check timer are joined only on the first start (RestartFramework passes false).
        /// A false result ends the start with "EXIT_ON_INIT".
        /// </summary>
        private Boolean LoadApplication(bool bFirstStart)
        {
            string sLog = string.Empty;
            if (m_clsErrorLog == null)
                m_clsErrorLog = new EVBETIXErrorLog(this);
            try
            {
                ConnectToDI(ref sLog);

                m_clsHelp = new EvbetixHelp();
                m_clsConfig = new Configuration(ref m_evbetixApplication, ref m_evbetixCompany, bHana);
                m_clsDI = new EvbetixDI(ref m_evbetixApplication, ref m_evbetixCompany, bHana);
                m_clsUI = new EvbetixUI(ref m_evbetixApplication, ref m_evbetixCompany, bHana, this);

                if (!m_clsConfig.CheckConfigTable(ref sLog))
                    m_clsConfig.CreateConfigTable(ref sLog);
                if (!m_clsConfig.CheckPluginTable(ref sLog))
                    m_clsConfig.CreatePluginTable(ref sLog);

                IsDbConnectionConfirmed = CheckDBConnections(ref sLog, ref DbUseRecordSet);

                m_clsTranslation = new Translations(ref m_evbetixApplication, ref m_evbetixCompany, ref m_clsDI, m_evbetixCompany.Connected, m_clsConfig);
                bool bTranslationCreated;
                m_clsTranslation.CheckTable(out bTranslationCreated);

                m_clsMessages = new EVBETIXMessage(this, ref m_evbetixApplication, ref m_evbetixCompany, ref m_Plugins.PluginList);
                m_clsAuthentication = new IXRENOR.EVBETIX.Authentication.Authentication(this);

                if (bFirstStart)
                {
                    m_evbetixApplication.ItemEvent += evbetixApp_ItemEvent;
                    m_evbetixApplication.MenuEvent += evbetixApp_MenuEvent;
                    m_evbetixApplication.FormDataEvent += m_evbetixApplication_FormDataEvent;
                    m_evbetixApplication.RightClickEvent += m_evbetixApplication_RightClickEvent;
                    m_evbetixApplication.AppEvent += evbetixApp_AppEvent;
                }

                CreateMainMenu(ref sLog);
                LoadPlugins(ref sLog);
                LoadEvents(ref sLog);
                CreatePermissions();
                LoadDragDropForms(ref sLog);
                CheckDataDefinitions(ref sLog);

                if (bFirstStart)
                {
                    oCheckTimer.Interval = 10000;
                    oCheckTimer.Elapsed += OCheckTimer_Elapsed;
                    oCheckTimer.Start();
                }

                // The launcher shows its own start-up message (update result); it is kept in the log.
                if (!string.IsNullOrEmpty(strStartupMessage))
                    sLog += strStartupMessage + "\r\n";
                EVBETIX_Application.StatusBar.SetText(strAddonName + " " + m_clsTranslation.GetText("E000", TranslationFieldTyp.Message, "wurde erfolgreich gestartet."), BoMessageTime.bmt_Short, BoStatusBarMessageType.smt_Success);

                // A failed database check opens the settings dialog, so the connection can be
                // corrected; the start itself has succeeded, so a failure here is only logged.
                if (bSettingsShowOnInit)
                    try { Settings_Show(ref sLog); }
                    catch (Exception ex) { m_clsErrorLog.Log(LogType.Error, ex.Message); }

                m_clsErrorLog.Log(LogType.Info, sLog);
                return true;
            }
            catch (Exception ex)
            {
                m_clsErrorLog.Log(LogType.Fatal, sLog + ex.ToString());
                try
                {
                    EVBETIX_Application.MessageBox(strAddonName + ": " + ex.Message, 1, "Ok", "", "");
                }
                catch { }
                return false;
            }
        }
    }
}
