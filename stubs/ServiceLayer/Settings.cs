// Stand-in for the Service Layer / SLD servers: who may sign on, the company databases they reach and the service units' addresses.
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;

namespace ServiceLayerStandIn
{
    public class Settings
    {
        /// <summary>0: a free port is chosen</summary>
        public int Port { get; set; }
        public List<User> Users { get; set; } = new List<User>();
        public List<ServiceUnit> ServiceUnits { get; set; } = new List<ServiceUnit>();

        public static Settings Load(string path)
        {
            return JsonConvert.DeserializeObject<Settings>(File.ReadAllText(path));
        }
    }

    /// <summary>a landscape user and the company databases he may open, with his user code in each</summary>
    public class User
    {
        public string Name { get; set; }
        public string Password { get; set; }
        public List<Company> Companies { get; set; } = new List<Company>();
    }

    public class Company
    {
        public string Server { get; set; }
        public string Database { get; set; }
        public string UserCode { get; set; }
    }

    /// <summary>a service unit of the landscape, OP or OD, and its addresses</summary>
    public class ServiceUnit
    {
        public string Name { get; set; }
        public string UnitType { get; set; }
        public string XAppServer { get; set; }
        public string AnalyticServer { get; set; }
        public string ProxyServer { get; set; }
    }
}
