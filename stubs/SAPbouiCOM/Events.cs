// Stand-in for the ERP client's UI API (Interop.SAPbouiCOM): event arguments and event filters.
using System.Collections.Generic;
using System.Linq;

namespace SAPbouiCOM
{
    /// <summary>
    /// Every property here has a setter so that the stub can build its own events. The client's
    /// ItemEvent exposes them read-only to add-on code.
    /// </summary>
    public class ItemEvent
    {
        public string FormUID { get; set; } = "";
        public int FormType { get; set; }
        public string FormTypeEx { get; set; } = "";
        public int FormTypeCount { get; set; } = 1;
        public BoFormMode FormMode { get; set; }
        public string ItemUID { get; set; } = "";
        public string ColUID { get; set; } = "";
        public int Row { get; set; } = -1;
        public BoEventTypes EventType { get; set; }
        public bool BeforeAction { get; set; }
        public bool Before_Action { get { return BeforeAction; } set { BeforeAction = value; } }
        public bool ActionSuccess { get; set; }
        public bool ItemChanged { get; set; }
        public int CharPressed { get; set; }
        public BoModifiersEnum Modifiers { get; set; }

        internal ItemEvent Copy(bool before)
        {
            var e = (ItemEvent)MemberwiseClone();
            e.BeforeAction = before;
            e.ActionSuccess = !before;
            return e;
        }
    }

    public interface IChooseFromListEvent
    {
        string ChooseFromListUID { get; }
        DataTable SelectedObjects { get; }
    }

    public class ChooseFromListEvent : ItemEvent, IChooseFromListEvent
    {
        public string ChooseFromListUID { get; set; } = "";
        public DataTable SelectedObjects { get; set; }
    }

    public class MenuEvent
    {
        public string MenuUID { get; set; } = "";
        public bool BeforeAction { get; set; }
        public bool ActionSuccess { get; set; }
    }

    public class BusinessObjectInfo
    {
        public string FormUID { get; set; } = "";
        public string FormTypeEx { get; set; } = "";
        public BoEventTypes EventType { get; set; }
        public bool BeforeAction { get; set; }
        public bool ActionSuccess { get; set; }
        public string Type { get; set; } = "";
        public string ObjectKey { get; set; } = "";
    }

    public class ContextMenuInfo
    {
        public string FormUID { get; set; } = "";
        public string ItemUID { get; set; } = "";
        public string ColUID { get; set; } = "";
        public int Row { get; set; } = -1;
        public BoEventTypes EventType { get; set; } = BoEventTypes.et_RIGHT_CLICK;
        public bool BeforeAction { get; set; }
        public bool ActionSuccess { get; set; }
    }

    /// <summary>Which events the client raises: only the listed event types, each for the listed form types (none listed: all forms).</summary>
    public class EventFilters
    {
        private readonly List<EventFilter> m_Filters = new List<EventFilter>();

        public EventFilter Add(BoEventTypes EventType)
        {
            lock (m_Filters)
            {
                EventFilter f = Find(EventType);
                if (f == null)
                    m_Filters.Add(f = new EventFilter(EventType));
                return f;
            }
        }

        public void Reset() { lock (m_Filters) m_Filters.Clear(); }

        internal EventFilter Find(BoEventTypes type)
        {
            lock (m_Filters) return m_Filters.FirstOrDefault(f => f.EventType == type || f.EventType == BoEventTypes.et_All_EVENTS);
        }
    }

    public class EventFiltersClass : EventFilters { }

    public class EventFilter
    {
        private readonly List<string> m_FormTypes = new List<string>();

        internal EventFilter(BoEventTypes type) { EventType = type; }

        public BoEventTypes EventType { get; }

        /// <summary>
        /// This stub offers only AddEx, which takes the string form type. The client's EventFilter
        /// also has Add, which takes the numeric form type.
        /// </summary>
        public void AddEx(string FormType)
        {
            if (string.IsNullOrEmpty(FormType))
                throw new System.ArgumentException("Form type missing");
            lock (m_FormTypes)
                if (!m_FormTypes.Contains(FormType)) m_FormTypes.Add(FormType);
        }

        internal bool Accepts(string formTypeEx)
        {
            lock (m_FormTypes) return formTypeEx == null || m_FormTypes.Count == 0 || m_FormTypes.Contains(formTypeEx);
        }
    }
}
