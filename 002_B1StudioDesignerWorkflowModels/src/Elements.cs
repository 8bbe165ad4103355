using System;
using System.Collections.Generic;
using System.Reflection;
using B1Studio.Designer.Core.Model;

namespace B1Studio.Designer.Workflow.Models
{
    /// <summary>
    /// An element of a workflow definition. WFID is its id in the workflow XML; the element's
    /// process is told when it changes, so its id list stays current.
    /// </summary>
    public abstract class BaseElementModel : BaseModel
    {
        private string m_WFID;

        protected BaseElementModel()
        {
            m_WFID = ElementManager.GetXmlNodeName(GetType()) + 1;
        }

        [WFXmlAttribute("id")]
        public string WFID
        {
            get { return m_WFID; }
            set
            {
                string old = m_WFID;
                m_WFID = value;
                if (old != value)
                {
                    (Container as ProcessModel)?.RenameWFID(ID, old, value);
                    NotifyStatusChanged("WFID", old, value);
                }
            }
        }

        public string Description { get; set; }
    }

    public abstract class RootElementModel : BaseElementModel
    {
    }

    /// <summary>
    /// An element inside a process; made for a process, it takes the next free id of its type there.
    /// </summary>
    public abstract class FlowElementModel : BaseElementModel
    {
        protected FlowElementModel()
        {
        }

        protected FlowElementModel(ProcessModel process)
        {
            WFID = process.GenerateID(GetType());
        }
    }

    /// <summary>
    /// A node of the diagram (task, event, gateway).
    /// </summary>
    public abstract class FlowNodeModel : FlowElementModel
    {
        protected FlowNodeModel() { }
        protected FlowNodeModel(ProcessModel process) : base(process) { }
    }

    /// <summary>
    /// A connection between two nodes; its ends are kept by the process as connection pairs.
    /// </summary>
    [WFXmlNode("sequenceFlow")]
    public class FlowModel : FlowElementModel
    {
        public FlowModel() { }
        public FlowModel(ProcessModel process) : base(process) { }
    }

    public interface FlowElementContainer
    {
        Dictionary<string, FlowElementModel> FlowElements { get; }
    }

    [WFXmlNode("definitions")]
    public class DefinitionsModel
    {
        private readonly List<RootElementModel> m_rootElements = new List<RootElementModel>();

        public List<RootElementModel> RootElements
        {
            get { return m_rootElements; }
        }
    }

    public static class ElementManager
    {
        /// <summary>
        /// The XML node name of an element type: its WFXmlNode name, else the type name.
        /// </summary>
        public static string GetXmlNodeName(Type type)
        {
            var node = (WFXmlNodeAttribute)Attribute.GetCustomAttribute(type, typeof(WFXmlNodeAttribute), true);
            return node != null ? node.Name : type.Name;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class WFXmlNodeAttribute : Attribute
    {
        public WFXmlNodeAttribute(string name) { Name = name; }
        public string Name { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class WFXmlAttributeAttribute : Attribute
    {
        public WFXmlAttributeAttribute(string name) { Name = name; }
        public string Name { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class WFXmlOutputableAttribute : Attribute
    {
        public WFXmlOutputableAttribute(bool outputable) { Outputable = outputable; }
        public bool Outputable { get; private set; }
    }
}

namespace B1Studio.Designer.Workflow.Models.Exceptions
{
    public class DuplicateIDException : Exception
    {
        public DuplicateIDException(string message) : base(message) { }
    }
}

// WFModel.cs imports these designer namespaces and uses none of their types.
namespace B1Studio.Designer.Editor { }
namespace B1Studio.Designer.Core.Dialog { }
