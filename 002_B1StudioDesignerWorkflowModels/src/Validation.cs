using System.Collections.Generic;
using System.Linq;
using B1Studio.Designer.Framework.Interface;

namespace B1Studio.Designer.Workflow.Models
{
    /// <summary>
    /// Each flow is connected at both ends: one pair leads into it and one out of it.
    /// </summary>
    public class ElementValidate : IValidationRule
    {
        private readonly ProcessModel m_process;
        public ElementValidate(ProcessModel process) { m_process = process; }

        public bool Check()
        {
            var relations = m_process.DiagramRelations;
            return m_process.GetElementByType(typeof(FlowModel)).All(flow =>
                relations.GetEnumerableByFirstKey(flow.ID, false).Count() == 1 &&
                relations.GetEnumerableByFirstKey(flow.ID, true).Count() == 1);
        }
    }

    /// <summary>
    /// A process has a name and an id and holds at least one node.
    /// </summary>
    public class ProcessValidate : IValidationRule
    {
        private readonly ProcessModel m_process;
        public ProcessValidate(ProcessModel process) { m_process = process; }

        public bool Check()
        {
            return !string.IsNullOrEmpty(m_process.Name) && !string.IsNullOrEmpty(m_process.WFID) && m_process.ElementCount > 0;
        }
    }

    /// <summary>
    /// No two elements of a process, nor an element and the process, share a workflow id.
    /// </summary>
    public class DuplicateIDValidate : IValidationRule
    {
        private readonly ProcessModel m_process;
        public DuplicateIDValidate(ProcessModel process) { m_process = process; }

        public bool Check()
        {
            var ids = new HashSet<string> { m_process.WFID };
            return m_process.GetElementByType(typeof(BaseElementModel)).All(e => ids.Add(e.WFID));
        }
    }

    /// <summary>
    /// Every connection is based on elements that the process holds.
    /// </summary>
    public class BaseOnValidate : IValidationRule
    {
        private readonly ProcessModel m_process;
        public BaseOnValidate(ProcessModel process) { m_process = process; }

        public bool Check()
        {
            return m_process.DiagramRelations.GetUniqueID().All(m_process.IDExist);
        }
    }
}
