// Stand-in for the OData client library: signs the current user in at the service.
using System;

namespace ODataClient
{
    public class SingleSignOn
    {
        private readonly ODataContext context;

        public SingleSignOn(ODataContext context)
        {
            this.context = context;
        }

        /// <summary>
        /// Calls the service's LogIn operation with the current user; true when the service accepts it.
        /// </summary>
        public bool LogIn()
        {
            try
            {
                ODataObject result = context.Call("LogIn")
                    .WithParameter("UserName", Environment.UserName)
                    .WithParameter("UserDomain", Environment.UserDomainName)
                    .Execute();
                return string.Equals(result.ToString(), "true", StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
