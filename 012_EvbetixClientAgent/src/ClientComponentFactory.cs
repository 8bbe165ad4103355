/*
 * Builds the client components in a fixed order, a new B1Client and then a new B1Addon, returning
 * a fresh list on every call.
 */
using System.Collections.Generic;

namespace Evbetix.ClientAgent
{
    public class ClientComponentFactory
    {
        private IServiceController m_serviceController;

        public ClientComponentFactory(IServiceController serviceController)
        {
            m_serviceController = serviceController;
        }

        public List<ClientComponent> CreateClientComponents()
        {
            return new List<ClientComponent>() { new B1Client(), new B1Addon() };
        }
    }
}
