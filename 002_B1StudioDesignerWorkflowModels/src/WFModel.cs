/*
 * Models a workflow process diagram and the elements it contains. CallableElementModel adds a name
 * to a root element and raises a status-change notification only when the name really changes.
 * ProcessModel stores every child in a dictionary keyed by ID. It copies flow elements into a
 * second dictionary, and puts their WFIDs in a list that GenerateID searches for a free number.
 * Connections between elements are kept as ordered ID pairs in InternalPairCollection. The
 * constructors register the process with a DefinitionsModel, and Init then builds the collections,
 * a default user resource, a timestamped name and the version; geometry and view-model work is
 * handed to a BaseVisualModelImp.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Drawing.Design;
using B1Studio.Designer.Editor;
using B1Studio.Designer.Core.Resource;
using System.Windows.Controls;
using B1Studio.Designer.Framework.Interface;
using B1Studio.Designer.Core.Interface;
using B1Studio.Designer.Core.Dialog;
using B1Studio.Designer.Core.Service;

namespace B1Studio.Designer.Workflow.Models
{
    /// <summary>
    /// Base for root elements that carry a name serialized as the "name" XML attribute.
    /// </summary>
    public abstract class CallableElementModel : RootElementModel
    {
        private string m_Name = string.Empty;

        #region public properties

        /// <summary>
        /// process name
        /// </summary>
        [Category("General")]
        [WFXmlAttribute("name")]
        [Browsable(true)]
        public string Name
        {
            get
            {
                return m_Name;
            }
            set
            {
                // The old value is captured before assignment so the notification can report both
                // values; assigning the same string raises nothing.
                string old = m_Name;
                m_Name = value;
                if (!old.Equals(m_Name))
                {
                    NotifyStatusChangedService.NotifyStatusChanged("Name", old, m_Name);
                }
            }
        }
        #endregion
    }
    /// <summary>
    /// Business Process Diagram input model.
    /// 
    /// 一张图对应一个Process
    /// </summary>
    /// <remarks>
    /// <para>A Business Process Diagram (BPD) is made up of a set of graphical elements.  These elements enable the creation of simple diagrams that will look 
    /// familiar to most business analysts, since these elements are a subset of the most common types of diagramming elements used in 
    /// many "flow charting" techniques.  The four basic categories of elements are <b>Flow Objects</b>, <b>Connecting Objects</b>, 
    /// <b>Swimlanes</b>, and <b>Artifacts</b>. </para>
    /// </remarks>
    [WFXmlNode("process")]
    public class ProcessModel : CallableElementModel, FlowElementContainer, ICompositeModel, IVisualModel
    {
        /// <summary>
        /// Starting number used the first time GenerateID sees a type.
        /// </summary>
        private const int DefaultIDValue = 1;
        #region internal and private members

        /// <summary>
        /// All children, keyed by model ID rather than WFID; AddChild rejects an ID already present
        /// here.
        /// </summary>
        private Dictionary<string, IBaseModel> m_elements = new Dictionary<string, IBaseModel>();
        /// <summary>
        /// Connection pairs whose first key is always the source and second key the target (see
        /// AddIncomingConnection and AddOutgoingConnection).
        /// </summary>
        private InternalPairCollection m_diagramRelations = new InternalPairCollection();

        #region Validation
        /// <summary>
        /// Created in Init, then emptied and refilled on each CheckValidation call.
        /// </summary>
        private Queue<IValidationRule> m_rules;

        private void RegisterRules()
        {
            Rules.Enqueue(new ElementValidate(this));
            Rules.Enqueue(new ProcessValidate(this));
            Rules.Enqueue(new DuplicateIDValidate(this));
            Rules.Enqueue(new BaseOnValidate(this));
        }

        [Browsable(false)]
        public Queue<IValidationRule> Rules
        {
            get { return m_rules; }
        }

        /// <summary>
        /// Rules are cleared and registered again each time, so the queue never accumulates copies.
        /// Combining with &amp;= rather than &amp;&amp; runs every rule even after one fails, for
        /// example ProcessValidate still runs when ElementValidate returns false; the result is
        /// true only if all four pass.
        /// </summary>
        public bool CheckValidation()
        {
            Rules.Clear();
            RegisterRules();
            bool ret = true;
            foreach (var item in Rules)
            {
                ret &= item.Check();
            }
            return ret;
        }
        #endregion

        #region button element handle
        /// <summary>
        /// WFIDs of flow elements currently in the process; AddChild, RemoveChild and RenameWFID
        /// keep it current, and GenerateID checks it.
        /// </summary>
        private List<string> m_IDList = new List<string>();
        /// <summary>
        /// Per type, the number GenerateID last returned, used as the start of the next search.
        /// </summary>
        private Dictionary<Type, int> m_IDPool = new Dictionary<Type, int>();

        internal Dictionary<string, IBaseModel> Elements
        {
            get { return m_elements; }
        }

        internal InternalPairCollection DiagramRelations
        {
            get
            {
                return m_diagramRelations;
            }
        }

        public struct PairObject
        {
            internal Core.Model.BaseModel modelObject;
            internal Type modelType;
        }

        /// <summary>
        /// Yields KeyValuePair&lt;string, IBaseModel&gt; entries of the element dictionary, not the
        /// models themselves.
        /// </summary>
        public System.Collections.IEnumerator GetEnumerator()
        {
            return m_elements.GetEnumerator();
        }

        #endregion



        private string m_Version = string.Empty;
        private List<ResourceModel> m_Resources;
        private DefinitionsModel m_Definitions;

        /// <summary>
        /// Subset of m_elements holding only FlowElementModel children, under the same ID keys.
        /// </summary>
        private Dictionary<string, FlowElementModel> m_FlowElements;
        private string m_outputImagePath;


        #endregion

        /// <summary>
        /// 按类型生成一个未被占用的ID
        /// </summary>
        /// <returns>类型的节点名加序号</returns>
        internal string GenerateID(Type type)
        {
            // The prefix is the type's XML node name as reported by ElementManager.
            string Prefix = ElementManager.GetXmlNodeName(type);
            if (!m_IDPool.ContainsKey(type))
            {
                m_IDPool.Add(type, DefaultIDValue);
            }
            int ID = m_IDPool[type];
            // Counts up from the pooled number until prefix plus number is absent from m_IDList.
            // With prefix "task", pool 1 and list {task1, task2}, it returns task3 and stores 3.
            // Because the found number itself is stored and GenerateID adds nothing to the list,
            // two calls without an AddChild between them return the same ID. Numbers below the
            // stored one are never revisited.
            while (m_IDList.Contains(Prefix + ID))
            {
                ID++;
            }
            m_IDPool[type] = ID;
            return Prefix + ID;
        }

        /// <summary>
        /// Set by AddChild to the most recently added model.
        /// </summary>
        private IBaseModel lastObject;
        [Browsable(false)]
        public IBaseModel GetLastObject { get { return lastObject; } }

        #region BaseModel Members

        /// <summary>
        /// Throws DuplicateIDException when the ID is already present. Flow elements are also
        /// recorded in m_FlowElements and their WFID in m_IDList. Container is set only when empty,
        /// so a model that already has a container keeps it.
        /// </summary>
        public void AddChild(IBaseModel model)
        {
            if (!IDExist(model.ID))
            {
                m_elements.Add(model.ID, model);
                if (model as FlowElementModel != null)
                {
                    m_FlowElements.Add(model.ID, model as FlowElementModel);
                    m_IDList.Add((model as FlowElementModel).WFID);
                }
                if (model.Container == null)
                {
                    model.Container = this;
                }
                lastObject = model;
            }
            else
            {
                throw new Exceptions.DuplicateIDException(model.ID + " has existed");
            }
        }

        /// <summary>
        /// Unknown IDs are ignored. Connection pairs that mention the ID stay in
        /// m_diagramRelations, and lastObject is left unchanged.
        /// </summary>
        public void RemoveChild(string modelID)
        {
            if (m_elements.ContainsKey(modelID))
            {
                m_elements.Remove(modelID);
            }
            if (m_FlowElements.ContainsKey(modelID))
            {
                m_IDList.Remove(m_FlowElements[modelID].WFID);
                m_FlowElements.Remove(modelID);
            }
        }

        /// <summary>
        /// Only the presence of modelID is checked. The list is updated whether or not the model is
        /// a flow element, and oldValue is removed only if it is present.
        /// </summary>
        public void RenameWFID(string modelID, string oldValue, string newValue)
        {
            if (!m_elements.ContainsKey(modelID))
            {
                return;
            }
            m_IDList.Remove(oldValue);
            m_IDList.Add(newValue);
        }

        /// <summary>
        /// Requires equal IDs, otherwise it throws. Removing and then adding puts newObj in place
        /// of oldObj in both dictionaries and makes it lastObject.
        /// </summary>
        public void UpdateObject(BaseElementModel newObj, BaseElementModel oldObj)
        {
            if (newObj.ID != oldObj.ID)
            {
                throw new Exception("Object ID are not equal");
            }
            RemoveChild(oldObj.ID);
            AddChild(newObj);
        }

        public void AddIncomingConnection(BaseElementModel host, BaseElementModel incomingFlow)
        {
            // Stored as (flow, host): the flow is the source of an incoming connection.
            InternalPair fn = new InternalPair(incomingFlow.ID, host.ID);
            m_diagramRelations.AddPair(fn);
        }

        /// <summary>
        /// 增加事件连接，关系是从Element到flow
        /// </summary>
        public void AddOutgoingConnection(BaseElementModel host, BaseElementModel outgoingFlow)
        {
            // Stored as (host, flow): the host is the source of an outgoing connection.
            InternalPair fn = new InternalPair(host.ID, outgoingFlow.ID);
            m_diagramRelations.AddPair(fn);
        }


        /// <summary>
        /// 该方法已失效
        /// </summary>
        [Obsolete]
        public void UpdateIncomingConnection(FlowModel incomingFlow, BaseElementModel fromObj, BaseElementModel toObj)
        {
        }

        /// <summary>
        /// 该方法已失效
        /// </summary>
        [Obsolete]
        public void UpdateOutgoingConnection(FlowModel outgoingFlow, BaseElementModel fromObj, BaseElementModel toObj)
        {
        }

        /// <summary>
        /// host的FlowElement有Out关系
        /// </summary>
        public void RemoveOutgoingConnection(BaseElementModel host, BaseElementModel flow)
        {
            // Removal builds a new pair and matches it by equality, so the IDs must come in the
            // same order they were added.
            m_diagramRelations.RemoveByKeys(host.ID, flow.ID);
        }

        /// <summary>
        /// host的FlowElement有in关系
        /// </summary>
        public void RemoveIncomingConnection(BaseElementModel flow, BaseElementModel host)
        {
            // Argument order is (flow, host) to match the pair stored by AddIncomingConnection.
            m_diagramRelations.RemoveByKeys(flow.ID, host.ID);
        }

        /// <summary>
        /// Counts every element whose type is BaseElementModel or derives from it, by going through
        /// GetNodeByType.
        /// </summary>
        [Browsable(false)]
        public int Count { get { return GetNodeCountByType(typeof(BaseElementModel)); } }

        [Browsable(false)]
        public int ElementCount { get { return GetNodeCountByType(typeof(FlowNodeModel)); } }

        [Browsable(false)]
        public int FlowCount { get { return GetNodeCountByType(typeof(FlowModel)); } }



        /// <summary>
        /// 返回所有满足类型的元素的WFID
        /// </summary>
        public IEnumerable<String> GetNodeByType(Type t)
        {
            foreach (var item in m_elements)
            {
                // Matches the exact type or a subclass. Because IsSubclassOf does not match
                // interfaces, passing an interface type yields nothing.
                if (item.Value.GetType() == t || item.Value.GetType().IsSubclassOf(t))
                {
                    yield return (item.Value as BaseElementModel).WFID;
                }
            }
        }

        /// <summary>
        /// 返回所有满足类型的BaseElement
        /// </summary>
        public IEnumerable<BaseElementModel> GetElementByType(Type t)
        {
            foreach (var item in m_elements)
            {
                if (item.Value.GetType() == t || item.Value.GetType().IsSubclassOf(t))
                {
                    yield return item.Value as BaseElementModel;
                }
            }
        }

        public int GetNodeCountByType(Type t)
        {
            // The always-true predicate makes Count enumerate and count every match.
            return this.GetNodeByType(t).Count(p => true);
        }

        public bool IDExist(string ID)
        {
            return m_elements.ContainsKey(ID);
        }

        /// <summary>
        /// Returns null for an unknown ID instead of throwing.
        /// </summary>
        public IBaseModel FindElement(string ID)
        {
            if (this.IDExist(ID))
            {
                return m_elements[ID];
            }
            return null;
        }

        public Type FindElementType(string ID)
        {
            if (this.IDExist(ID))
            {
                return m_elements[ID].GetType();
            }
            return null;
        }


        /// <summary>
        /// The same node name that the WFXmlNode attribute gives the class.
        /// </summary>
        public static string ObjectBPMNType()
        {
            return "process";
        }
        #endregion

        #region Internal Pair
        /// <summary>
        /// An ordered pair of element IDs that records one connection.
        /// </summary>
        public class InternalPair
        {
            private string m_key1 = string.Empty;
            private string m_key2 = string.Empty;
            internal InternalPair(string key1, string key2)
            {
                m_key1 = key1;
                m_key2 = key2;
            }

            internal string FirstKey
            {
                get { return m_key1; }
                set { m_key1 = value; }
            }

            internal string SecondKey
            {
                get { return m_key2; }
                set { m_key2 = value; }
            }

            public bool Flag;

            internal bool Contains(string ID)
            {
                if (m_key1 == ID || m_key2 == ID)
                {
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Equality compares the hash of the joined keys. A freshly built pair with the same
            /// keys therefore matches a stored one in List.Contains and List.Remove.
            /// </summary>
            public override bool Equals(object obj)
            {
                return GetHashCode() == obj.GetHashCode();
            }

            public override int GetHashCode()
            {
                return (m_key1 + m_key2).GetHashCode();
            }
        }

        /// <summary>
        /// Ordered list of pairs; AddPair skips a pair equal to one already stored.
        /// </summary>
        public class InternalPairCollection
        {
            private List<InternalPair> inter = new List<InternalPair>();

            /// <summary>
            /// Returns a sequence rather than an enumerator, so callers iterate the result of
            /// GetEnumerator() instead of using foreach on the collection itself.
            /// </summary>
            public IEnumerable<InternalPair> GetEnumerator()
            {
                foreach (var item in inter)
                {
                    yield return item;
                }
            }

            internal void AddPair(InternalPair p)
            {
                if (!inter.Contains(p))
                {
                    inter.Add(p);
                }
            }

            internal void Remove(InternalPair p)
            {
                if (inter.Contains(p))
                {
                    inter.Remove(p);
                }
            }

            internal void RemoveByKeys(string FirstKey, string secondKey)
            {
                InternalPair p = new InternalPair(FirstKey, secondKey);
                this.Remove(p);
            }

            internal int Count
            {
                get
                {
                    return inter.Count;
                }
            }

            /// <summary>
            /// isFirstKey chooses whether Key is matched as source or target. With pairs (A,F1) and
            /// (F1,B), key F1 with true yields (F1,B), and with false yields (A,F1).
            /// </summary>
            internal IEnumerable<InternalPair> GetEnumerableByFirstKey(string Key, bool isFirstKey)
            {
                foreach (var item in inter)
                {
                    if (isFirstKey)
                    {
                        if (item.FirstKey == Key)
                        {
                            yield return item;
                        }
                    }
                    else
                    {
                        if (item.SecondKey == Key)
                        {
                            yield return item;
                        }
                    }
                }
            }

            /// <summary>
            /// Distinct IDs in first-seen order, taking the first key before the second in each
            /// pair. (A,F1) and (F1,B) give A, F1, B.
            /// </summary>
            internal IEnumerable<string> GetUniqueID()
            {
                List<string> retField = new List<string>();
                foreach (var item in this.inter)
                {
                    if (!retField.Contains(item.FirstKey))
                    {
                        retField.Add(item.FirstKey);
                    }
                    if (!retField.Contains(item.SecondKey))
                    {
                        retField.Add(item.SecondKey);
                    }
                }
                return retField;
            }
        }
        #endregion

        /// <summary>
        /// Creates its own DefinitionsModel and registers itself as one of its root elements.
        /// </summary>
        public ProcessModel() :
            base()
        {
            m_Definitions = new DefinitionsModel();
            m_Definitions.RootElements.Add(this);
            Init();
        }

        /// <summary>
        /// Adds this process to the given definitions' root elements instead of creating new ones.
        /// </summary>
        public ProcessModel(DefinitionsModel definitions)
        {
            m_Definitions = definitions;
            definitions.RootElements.Add(this);
            Init();
        }


        /// <summary>
        /// m_Resources must exist before InitResources adds to it. The name is WFID followed by the
        /// current time in yyyyMMddHHmm form, 12 digits to the minute.
        /// </summary>
        private void Init()
        {
            IsExecutable = true;
            this.m_visualModelImp = new Core.Model.BaseVisualModelImp(this);
            m_FlowElements = new Dictionary<string, FlowElementModel>();
            m_Resources = new List<ResourceModel>();
            InitResources();
            this.Name = WFID + DateTime.Now.ToString("yyyyMMddHHmm");
            this.Version = "1.0";
            m_rules = new Queue<IValidationRule>();
        }

        /// <summary>
        /// Adds the default B1UserList resource, which has a required "b1:array" parameter named
        /// IDs.
        /// </summary>
        private void InitResources()
        {
            ResourceModel users = new ResourceModel();
            users.WFID = "B1UserList";
            users.Name = "Business One User ID List";

            ResourceParameterModel usersIds = new ResourceParameterModel();
            usersIds.WFID = "IDs";
            usersIds.Name = "User IDs";
            usersIds.IsRequired = true;
            usersIds.Type = "b1:array";

            users.Parameters.Add(usersIds);

            this.Resources.Add(users);
        }

        #region process base info
        /// <summary>
        /// 流程版本
        /// </summary>
        [WFXmlAttribute("version")]
        [DisplayName("Process Version")]
        [Category("General")]
        [Browsable(true)]
        public string Version
        {
            get { return m_Version; }
            set { m_Version = value; }
        }

        /// <summary>
        /// 流程名称
        /// </summary>
        [DisplayName("Process Name")]
        [WFXmlAttribute("name")]
        public new string Name { get { return base.Name; } set { base.Name = value; } }


        /// <summary>
        /// 流程描述
        /// </summary>
        [DisplayName("Process Description")]
        public new string Description { get { return base.Description; } set { base.Description = value; } }

        /// <summary>
        /// 流程ID
        /// </summary>
        [DisplayName("Process ID")]
        public new string ID { get { return base.ID; } }


        [Browsable(false)]
        [Category("General")]
        public List<ResourceModel> Resources
        {
            get { return m_Resources; }
        }
        #endregion

        [Browsable(false)]
        [WFXmlOutputable(false)]
        public DefinitionsModel Definitions
        {
            get
            {
                return m_Definitions;
            }
        }

        [Browsable(false)]
        [WFXmlOutputable(false)]
        public Dictionary<string, FlowElementModel> FlowElements
        {
            get { return m_FlowElements; }
        }

        [Browsable(false)]
        public string OutputImagePath
        {
            get { return m_outputImagePath; }
            // The value is passed to the notification as both old and new value, then the field is
            // cleared, so the getter returns an empty string after any assignment.
            set
            {
                m_outputImagePath = value;
                NotifyStatusChangedService.NotifyStatusChanged("OutputImagePath", m_outputImagePath, m_outputImagePath);
                m_outputImagePath = string.Empty;
            }
        }

        [Browsable(false)]
        [WFXmlAttribute("isExecutable")]
        public bool IsExecutable { get; set; }

        #region Common visual model

        /// <summary>
        /// Created in Init; every geometry property and view-model method below forwards to it.
        /// </summary>
        B1Studio.Designer.Core.Model.BaseVisualModelImp m_visualModelImp;

        [Browsable(false)]
        public virtual System.Drawing.Rectangle Bounds
        {
            get
            {
                return m_visualModelImp.Bounds;
            }
            set
            {
                m_visualModelImp.Bounds = value;
            }
        }
        [Browsable(false)]
        public System.Drawing.Size DefaultSize
        {
            get
            {
                return m_visualModelImp.DefaultSize;
            }
            set
            {
                m_visualModelImp.DefaultSize = value;
            }
        }
        [Browsable(false)]
        public virtual System.Drawing.Point Location
        {
            get
            {
                return m_visualModelImp.Location;
            }
            set
            {
                m_visualModelImp.Location = value;
            }
        }
        [Browsable(false)]
        public System.Drawing.Size Size
        {
            get
            {
                return m_visualModelImp.Size;
            }
            set
            {
                m_visualModelImp.Size = value;
            }
        }
        [Browsable(false)]
        public System.Drawing.Size MinSize
        {
            get
            {
                return m_visualModelImp.MinSize;
            }
            set
            {
                m_visualModelImp.MinSize = value;
            }
        }

        /// <summary>
        /// Sends status notifications to the visual implementation instead of the base model.
        /// </summary>
        public override void NotifyStatusChanged(string propertyName, object oldValue, object newValue)
        {
            m_visualModelImp.NotifyStatusChanged(propertyName, oldValue, newValue);
        }

        /// <summary>
        /// The as-cast needs viewModel to be a Framework.Model.ViewModel; it then records this
        /// process's ID as the view model's root.
        /// </summary>
        public virtual void AddToViewModel(Core.Model.BaseViewModel viewModel)
        {
            m_visualModelImp.AddToViewModel(viewModel);
            (viewModel as Framework.Model.ViewModel).RootID = this.ID;
        }

        public virtual void RemoveFromViewModel(Core.Model.BaseViewModel viewModel)
        {
            m_visualModelImp.RemoveFromViewModel(viewModel);
        }

        public virtual IVisualModel CopyToViewModel(Core.Model.BaseViewModel viewModel)
        {
            return m_visualModelImp.CopyToViewModel(viewModel);
        }

        #endregion

        [Browsable(false)]
        public bool IsRendered { get; set; }
    }
}
