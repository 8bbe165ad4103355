using System.Collections.Generic;

namespace B1Studio.Designer.Core.Resource
{
    /// <summary>
    /// A resource that a process hands to its tasks, such as a list of users, with its parameters.
    /// </summary>
    public class ResourceModel
    {
        private readonly List<ResourceParameterModel> m_parameters = new List<ResourceParameterModel>();

        public string WFID { get; set; }
        public string Name { get; set; }

        public List<ResourceParameterModel> Parameters
        {
            get { return m_parameters; }
        }
    }

    public class ResourceParameterModel
    {
        public string WFID { get; set; }
        public string Name { get; set; }
        public bool IsRequired { get; set; }
        public string Type { get; set; }
    }
}
