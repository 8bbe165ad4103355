using System;
using System.Collections.Generic;
using System.Linq;

using SAPbouiCOM;
using System.Resources;
using System.Windows.Forms;
using IXRENOR.EVBETIX.DragDrop;

namespace IXRENOR.EVBETIX
{
    /// <summary>
    /// Basisklasse von der alle Plugins abgeleitet sein müssen
    /// </summary>
    public abstract class PluginBase : IDisposable, IPlugin
    {
        // Standardeigenschaften  für alle Plugins 

        /// <summary>
        /// Privateigenschaft zu der Eigenschaft PluginID
        /// </summary>
        private string m_sPluginID;

        /// <summary>
        /// eindeutige Plugin ID
        /// </summary>
        public string PluginID
        {
            get { return m_sPluginID; }
            set { m_sPluginID = value; }
        }

        /// <summary>
        /// Privateigenschaft zu der Eigenschaft m_sPluginCode
        /// </summary>
        private string m_sPluginCode;

        /// <summary>
        /// eindeutiger Plugin Code
        /// </summary>
        public string PluginCode
        {
            get { return m_sPluginCode; }
            set { m_sPluginCode = value; }
        }

        /// <summary>
        /// Privateigenschaft zu der Eigenschaft m_evbetixRef
        /// </summary>
        private ISBORef m_evbetixRef;

        /// <summary>
        /// Referenz auf die Connectorklasse
        /// </summary>
        public ISBORef evbetixRef
        {
            get { return m_evbetixRef; }
            set { m_evbetixRef = value; }
        }

        /// <summary>
        /// eigene Versionsnummer des Plugins, bei einer neuen Datendefinition wird diese Nummer um eins erhöht.
        /// </summary>
        private int m_intDatadefinitionVersion = -1;
        /// <summary>
        /// eigene Versionsnummer des Plugins, bei einer neuen Datendefinition wird diese Nummer um eins erhöht.
        /// </summary>
        public int DatadefinitionVersion
        {
            // Stays -1 until the plugin assigns its own data definition version.
            get { return m_intDatadefinitionVersion; }
            set { m_intDatadefinitionVersion = value; }
        }

        /// <summary>
        /// Privateigenschaft zu der Eigenschaft m_bUseTranslation
        /// </summary>
        private bool m_bUseTranslation;
        /// <summary>
        /// muss auf True gesetzt werden, wenn die Translation in der Connectorklasse aktiviert werden soll
        /// </summary>
        public bool UseTranslation
        {
            get { return m_bUseTranslation; }
            set { m_bUseTranslation = value; }
        }

        /// <summary>
        /// Privateigenschaft zu der Eigenschaft m_iEventstep.
        /// Standardmässig läuft ein Plugin nach der Hauptbearbeitung (1) die eigentlichen Plugins (2)
        /// damit sollen Fehler in der Verarbeitung vermieden werden. 
        /// Es besteht jedoch die Möglichkeit ein Plugin vor der Standardverarbeitung(0)laufen zu lassen. Hierbei könnten jedoch Fehler bei der weiteren Verarbeitung auftreten!!!
        /// </summary>
        private int m_iEventstep = 1;
        /// <summary>
        /// muss auf 2 gesetzt werden , um das Plugin vor der Standardverarbeitung laufen zu lassen 
        /// </summary>
        public int EventStep
        {
            get { return m_iEventstep; }
            set { m_iEventstep = value; }
        }

        /// <summary>
        /// enthält alle Formular Code Merkmale zum Plugin, die per Translation ausgetauscht werden sollen und max. 9 stellige Zahlen sind.
        /// </summary>
        private List<FormCodes> m_FormCodes = new List<FormCodes>();
        /// <summary>
        /// enthält alle Formular Code Merkmale zum Plugin, die per Translation ausgetauscht werden sollen und max. 9 stellige Zahlen sind.
        /// </summary>
        public List<FormCodes> FormCodes
        {
            // Replacing the list swaps the object every lookup uses. Setting null makes
            // GetTranslatedForm and GetTranslationFormByName throw.
            get { return m_FormCodes; }
            set { m_FormCodes = value; }
        }

        /// <summary>
        /// wird direkt nachdem das Plugin geladen wurde ausgelöst
        /// </summary>
        public virtual void Initialize()
        {
        }
        
        /// <summary>
        /// wird effektiv nach der Initialize ausgelöst, so daß hier ein Code nach dem Code in Initialize ausgelöst wird.
        /// </summary>
        public virtual void InitializeFinal()
        { }

        /// <summary>
        /// Wird ausgelöst wenn das Plugin entladen wird
        /// </summary>
        public virtual void Dispose()
        {
        }


        /// <summary>
        /// die Liste aller Events die vom Plugin behandelt werden sollen.
        /// </summary>
        /// <returns>Liste von Events die vom Plugin behandelt werden</returns>
        public virtual List<EventFilters> GetEventFilters()
        {
            // A new list is built on every call, so callers may change it without affecting later
            // calls.
            List<EventFilters> oFilters = new List<EventFilters>();
            return oFilters;
        }

        /// <summary>
        /// Wird ausgelöst wenn in der EVBETIX Anwendung  ein ItemEvent ausgelöst wird und das Formular zu den Formtypen des Plugins gehört, die im GetFormTypes zurückgeliefert werden
        /// </summary>
        /// <param name="FormUID">Formular ID</param>
        /// <param name="pVal">Itemevent Parameter</param>
        /// <returns>wenn true wird die Verarbeitung durch das Proxy fortgesetzt, wenn False muss die BubbleEvent Eigenschaft in pVal auf false gesetzt werden</returns>
        public virtual bool evbetixApp_ItemEvent(string FormUID, ref ItemEvent pVal)
        {
           return true;
        }

        /// <summary>
        /// Wird ausgelöst wenn in der EVBETIX Anwendung   ein Menüauswahl Event ausgelöst wird
        /// </summary>
        /// <param name="pVal">Menuevent Parameter</param>
        /// <returns>wenn true wird die Verarbeitung durch das Proxy fortgesetzt, wenn False muss die BubbleEvent Eigenschaft in pVal auf false gesetzt werden</returns>
        public virtual bool evbetixApp_MenuEvent(ref MenuEvent pVal)
        {
            return true;
        }

        /// <summary>
        /// Wird ausgelöst wenn in der EVBETIX Anwendung   ein DatenEvent ausgelöst wird und das Formular zu den Formtypen des Plugins gehört, die im GetFormTypes zurückgeliefert werden
        /// </summary>
        /// <param name="BusinessObjectInfo">BusinessObject Info mit Formular ID, ItemUID, Event Verarbeitungstyp, typ ActionSuccess, BeforeAction, MenuUID</param>
        /// <returns>wenn true wird die Verarbeitung durch das Proxy fortgesetzt, wenn False muss die BubbleEvent Eigenschaft in pVal auf false gesetzt werden</returns>
        public virtual bool evbetixApp_FormDataEvent(ref BusinessObjectInfo BusinessObjectInfo)
        {
            return true;
        }
        
        /// <summary>
        /// Wird ausgelöst wenn in der EVBETIX Anwendung   ein Kontextmenü Rechtsklick ausgelöst wird und das Formular zu den Formtypen des Plugins gehört, die im GetFormTypes zurückgeliefert werden
        /// </summary>
        /// <param name="pVal">Kontextmenüinfo mit Menüitem, Formlar ID, ItemUID  ItemType, usw</param>
        /// <returns>wenn true wird die Verarbeitung durch das Proxy fortgesetzt, wenn False muss die BubbleEvent Eigenschaft in pVal auf false gesetzt werden</returns>
        public virtual bool evbetixApp_RightClickEvent(ref ContextMenuInfo pVal)
        {
            return true;
        }


        /// <summary>
        /// wird ausgelöst wenn eine öffentliche Funktion, praktisch ein öffentlicher Direkttraffic aufgerufen wird
        /// </summary>
        /// <param name="FunctionCode">Code des Direkttraffics</param>
        /// <param name="Params">Parameterliste (Array)</param>
        /// <returns>ein Objekt als Array, wenn der Directtraffic nichts zurückgibt ist das Ergebnis null</returns>
        public virtual object PublicFunction(string FunctionCode, object [] Params)
        {
            // The base handles no function code and returns null for every call.
            return null;
        }

        /// <summary>
        /// Diese Methode wird aufgerufen, wenn ein Drag and Drop auf einem Formular ausgelöst wird und die Forms im DragDropform zurückgegeben werden
        /// </summary>
        /// <param name="oDragDropInfo">Informationen über das Drag and Drop Objekt, Zielformular, Datum usw</param>
        public virtual void DragDropEvent(DragDopEVBETIXInfo oDragDropInfo)
        {
        }


        /// <summary>
        /// eine public Methode die die Datendefintion nach Fußzeilejahr, Mandant und Schalter Abhängigen (DropTable usw) Table zurückgibt. 
        /// </summary>
        /// <returns>die Datendefinition als Text</returns>
        public virtual string GetDatadefinition()
        {
            // The base returns null, so callers must treat null as "no data definition".
            return null;
        }


        /// <summary>
        /// eine Funktion die einen Text aus den Translations zurückgibt. 
        /// Diese Funktion liefert im Grunde nur die Aufhabe den Plugincode mitzugeben, so daß dieser nicht immer übergeben werden muss.
        /// </summary>
        /// <param name="sText">der zu suchende Text</param>
        /// <returns>die Übersetzung oder den übergebenen Text wenn nichts gefunden wird.</returns>
        public string GetTranslationMessage(string sText)
        {
            // Every translation helper goes through evbetixRef.Translation, so evbetixRef must be assigned
            // before any of them runs. Otherwise the call throws a NullReferenceException.
            return evbetixRef.Translation.GetText(PluginCode, TranslationFieldTyp.Message, sText);
        }

        /// <summary>
        ///eine Funktion die einen Wert aus den Translations zurückgibt. 
        ///Diese Funktion liefert im Grunde nur die Aufhabe den Plugincode mitzugeben, so daß dieser nicht immer übergeben werden muss.
        /// </summary>
        /// <param name="sText">der zu suchende Text</param>
        /// <returns>die Übersetzung oder den übergebenen Text wenn nichts gefunden wird.</returns>
        public string GetTranslationValue(string sText)
        {
            return evbetixRef.Translation.GetText(PluginCode, TranslationFieldTyp.Value, sText);
        }

        /// <summary>
        ///eine Funktion die einen Text aus den Translations zurückgibt. 
        ///Diese Funktion liefert im Grunde nur die Aufhabe den Plugincode mitzugeben, so daß dieser nicht immer übergeben werden muss.
        /// </summary>
        /// <param name="sText">der zu suchende Text</param>
        /// <returns>die Übersetzung oder den übergebenen Text wenn nichts gefunden wird.</returns>
        public string GetTranslationForm(string sText)
        {
            // GetForm rewrites only the local copy of the parameter. The caller's string is left
            // untouched, and the result comes back through the return value.
            evbetixRef.Translation.GetForm(PluginCode, ref sText);
            return sText;
        }

        /// <summary>
        ///eine Funktion die einen Text aus den Translations zurückgibt. 
        ///Diese Funktion liefert im Grunde nur die Aufhabe den Plugincode mitzugeben, so daß dieser nicht immer übergeben werden muss.
        /// </summary>
        /// <param name="sFormName">mit diesem Suchnamen wird die FormularID bzw Code gesucht</param>
        /// <returns>die Übersetzung oder den übergebenen Text wenn nichts gefunden wird.</returns>
        public string GetTranslationFormByName(string sFormName)
        {
            string sCode = "";
            // Any already confirmed a match, so FirstOrDefault cannot return null below. If
            // several entries share a name, only the first is used. An entry whose FormName is
            // null throws inside Equals, and an unknown name returns "".
            if (FormCodes.Any(j => j.FormName.Equals(sFormName)))
            {
                sCode = FormCodes.FirstOrDefault(j => j.FormName.Equals(sFormName)).FormCode;
                // Only codes containing "{" are passed to the translation. Other codes are
                // returned exactly as stored. A null FormCode throws here.
                if (sCode.Contains("{"))
                    evbetixRef.Translation.GetForm(PluginCode, ref sCode);
             }
            return sCode;
        }

        /// <summary>
        /// eine Funktion die einen Text aus den Translations zurückgibt. 
        /// Diese Funktion liefert im Grunde nur die Aufhabe den Plugincode mitzugeben, so daß dieser nicht immer übergeben werden muss.
        /// </summary>
        /// <param name="sText">der zu suchende Text, einmal per Referenz</param>
        public void GetTranslationForm(ref string sText)
        {
            evbetixRef.Translation.GetForm(PluginCode, ref sText);
        }


        /// <summary>
        ///gibt einen übertragenen Datendefinitionstext aus den Übersetzungen zurück
        /// </summary>
        /// <param name="sText">einmal den per Referenz übertragenen DatendefinitionsText</param>
        public void GetTranslationDataDefinition(ref string sText)
        {
            // The definition text is replaced in place through the ref parameter, so the caller's
            // variable changes.
            evbetixRef.Translation.GetDataDefinition(PluginCode, ref sText);
        }
        /// <summary>
        /// gibt einen übertragenen Datendefinitionstext aus den Übersetzungen zurück
        /// </summary>
        /// <param name="sText">eine Übersetzung</param>
        /// <returns>der übersetzte Text oder bei Nichtfinden, der übergebene Text</returns>
        public string GetTranslationDataDefinition(string sText)
        {
            evbetixRef.Translation.GetDataDefinition(PluginCode, ref sText);
            return sText;
        }



        /// <summary>
        ///liefert ein Formular im SAP Code, bereits Übersetzt zurück, wenn mehrere 10Formularcodeauftreten, wird das erste zurückgegeben
        /// </summary>
        /// <param name="FormName">der Formularname aus der Datendefinition oder aus dem Merkmal Formularcodes in der Basisklasse, ansonsten wird ein leeres Formular zurückgegeben.</param>
        /// <returns></returns>
        public string GetTranslatedForm(string FormName)
        {
            string Code = "";
            if (FormCodes.Any(j => j.FormName.Equals(FormName)))
            {
                // This follows the same rule as GetTranslationFormByName: the first matching entry
                // wins, a code without "{" is returned unchanged, and a missing name gives "". The
                // repeated FirstOrDefault calls always resolve to the same entry.
                if (!FormCodes.FirstOrDefault(j => j.FormName.Equals(FormName)).FormCode.Contains("{"))
                    Code = FormCodes.FirstOrDefault(j => j.FormName.Equals(FormName)).FormCode;
                else
                    Code = GetTranslationForm(FormCodes.FirstOrDefault(j => j.FormName.Equals(FormName)).FormCode); 
            }
            return Code;
        }
        /// <summary>
        /// Logt und zeigt eine Nachricht im Statusbereich der Anwendung an.
        /// </summary>
        /// <param name="oType">Log Typ überbestimmt in welcher Art die Anzahl Standard ist</param>
        /// <param name="sMessage">der Text der Loggen zu loggen ist , Plugin und Company (wenn aktiviert) werden automatisch vorangestellt</param>
        /// <param name="bShowAsStatus">Soll Info, Warning, Success, Error Fatal in der Statusbar angezeigt werden</param>
        /// <param name="oTime">wenn in der Statusbar angezeigt, kann die Anzeigezeit angegeben werden</param>
        public void Log(LogType oType, string sMessage, bool bShowAsStatus, BoMessageTime oTime)
        {
            // Debug messages never reach the status bar. Info is shown with the warning style, and
            // Fatal with the error style. The error log receives every level whatever
            // bShowAsStatus is.
            if (bShowAsStatus)
            {
                switch (oType)
                {
                    case LogType.Debug:
                      break;
                    case LogType.Info:
                    case LogType.Warning:
                      evbetixRef.EVBETIX_Application.StatusBar.SetText(sMessage, oTime, BoStatusBarMessageType.smt_Warning);
                      break;
                    case LogType.Success:
                      evbetixRef.EVBETIX_Application.StatusBar.SetText(sMessage, oTime, BoStatusBarMessageType.smt_Success);
                      break;
                    case LogType.Error:
                    case LogType.Fatal:
                      evbetixRef.EVBETIX_Application.StatusBar.SetText(sMessage, oTime, BoStatusBarMessageType.smt_Error);
                      break;
                }
            }
            // The prefix is added after the status bar output, so the user sees the bare text and
            // only the log gets the plugin code. With PluginCode "ABC" and message "Saved", the
            // log line is "Plugin (ABC) : Saved".
            sMessage = string.Format("Plugin ({0}) : {1}", PluginCode,  sMessage);
            evbetixRef.evbetixErrorLog.Log(oType, sMessage);
        }

        /// <summary>
        /// Logt eine Nachricht, ohne sie im Statusbereich der Anwendung anzuzeigen.
        /// </summary>
        /// <param name="oType">Log Typ überbestimmt in welcher Art die Anzahl Standard ist</param>
        /// <param name="sMessage">der Text der Loggen zu loggen ist , Plugin und Company (wenn aktiviert) werden automatisch vorangestellt</param>
        public void LogOnly(LogType oType, string sMessage)
        {
            // bShowAsStatus is false, so the time argument is never read on this path.
            this.Log(oType, sMessage, false, (BoMessageTime)5);
        }

        /// <summary>
        /// Logt und zeigt eine Nachricht im Statusbereich der Anwendung an.
        /// Nachricht wird mit einer 5 Sekunden übergabe angezeigt.
        /// </summary>
        /// <param name="oType">Log Typ überbestimmt in welcher Art die Anzahl Standard ist</param>
        /// <param name="sMessage">der Text der Loggen zu loggen ist , Plugin und Company (wenn aktiviert) werden automatisch vorangestellt</param>
        public void LogWithStatus(LogType oType, string sMessage)
        {
            // The same fixed time value as LogOnly is passed, but here it reaches
            // StatusBar.SetText.
            this.Log(oType, sMessage, true, (BoMessageTime)5);
        }

        /// <summary>
        /// Diese Routine ruft alle Formulartypen zurück, die auf datenbank Events hören sollen
        /// </summary>
        /// <returns>Liste von Strings mit Formularnamen</returns>
        public virtual List<string> GetDragDropForms()
        {
            List<string> Forms = new List<string>();
            return Forms;
        }

        /// <summary>
        /// gibt die Rechte zurück, die ein Plugin benötigt und von der allgemeinen Rechteverwaltung übernommen werden kann.
        /// </summary>
        /// <returns>Liste von Strings. Die Strings sind wie folgt aufgebaut: PluginCode</> für den Vaterknoten "Submenu Caption , Menü Caption, Formularerweiterung, Detail1, ...., Detail29
        /// </returns>
        public virtual List<string> GetUserRights()
        {
            List<string> liste = new List<string>();
            return liste;
        }
    }
}
