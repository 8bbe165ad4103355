using System;
using System.Collections.Generic;

namespace IXRENOR.EVBETIX
{
    /// <summary>
    /// trägt die Informationen zu den Formularcodes zusammen
    /// </summary>
    public class FormCodes
    {
        /// <summary>
        /// der Klassische und generische Name des Formulars
        /// </summary>
        public string FormName { get; set; }

        /// <summary>
        /// die Formular ID, kann auch bis 10 stellige Zahlen beinhalten
        /// </summary>
        public string FormCode { get; set; }
    }



    /// <summary>
    /// eine Klasse die die EventFilter für die EVBETIX Connectorklasse enthält. Die Connectorklasse arbeitet im Eventmanager mit Filtern und löst nur die gefilterten Events aus.
    /// Zusätzlich kann das ganze noch auf Formulartypen beschränkt werden, so werden die Events immer nur für die Formulartypen ausgelöst für die diese Klasse hinter liegt.
    /// </summary>
    public class EventFilters
    {
        /// <summary>
        /// Privateigenschaft zur Eigenschaft EventType
        /// </summary>
        private SAPbouiCOM.BoEventTypes m_EventType;

        /// <summary>
        /// der Eventtype
        /// </summary>
        public SAPbouiCOM.BoEventTypes EventType
        {
            get { return m_EventType; }
            set { m_EventType = value; }
        }


        /// <summary>
        /// Privateigenschaft zu der Eigenschaft FormTypes
        /// </summary>
        private List<string> m_FormTypes;
        
        /// <summary>
        /// eine Liste der Formulartypen zu denen Event ausgelöst werden soll. Ist die Liste leer, dann wird bei jedem Event ausgelöst.
        /// </summary>
        public List<string> FormTypes
        {
            get { return m_FormTypes; }
            set { m_FormTypes = value; }
        }


        /// <summary>
        /// standardkonstruktor
        /// </summary>
        public EventFilters()
        {
            // EventType starts at the enum's default value and FormTypes starts empty. An empty
            // list means the filter applies to every form type.
            this.m_EventType = new SAPbouiCOM.BoEventTypes();
            this.m_FormTypes = new List<string>();
        }

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="EventType">Eventtyp, angegeben wird ein Type BoEventType wie zum Beispiel BoEvent_ItemEvent</param>
        public EventFilters(SAPbouiCOM.BoEventTypes EventType)
            : this()
        {
            this.m_EventType = EventType;
        }


        /// <summary>
        /// Standardkonstruktor
        /// </summary>
        /// <param name="EventType">Eventtyp, angegeben wird ein Type BoEventType wie zum Beispiel BoEvent_ItemEvent</param>
        /// <param name="FormTypes">Liste der Formulartypen die verarbeitet werden sollen, wenn Leer zu allen Formtypen</param>
        public EventFilters(SAPbouiCOM.BoEventTypes EventType, List<string> FormTypes) : this(EventType)
        {
            // The caller's list is stored as is, so later changes to it show up in this filter.
            // Passing null leaves FormTypes null in place of the empty list.
            this.m_FormTypes = FormTypes;
        }

        /// <summary>
        /// Standardkonstruktor
        /// </summary>
        /// <param name="EventType">Eventtyp, angegeben wird ein Type BoEventType wie zum Beispiel BoEvent_ItemEvent</param>
        /// <param name="FormTypes">das kann auch eine Stringaufzählung, oder ein string[] seind ala ("1", "2")Formtypen (Formulartypen Nummer) diese Events werden verarbeitet , wenn leer dann werden hier für alle verarbeitungen durchgeführt</param>
        public EventFilters(SAPbouiCOM.BoEventTypes EventType, params string[] FormTypes)
            : this(EventType)
        {
            // The params array is copied item by item into the list created by this(). Calling
            // without form types leaves it empty. An explicit null array throws here.
            foreach (string s in FormTypes)
            {
                this.m_FormTypes.Add(s);
            }
        }
    }
}
