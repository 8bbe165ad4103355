/*
 * Holds the list of client components in one settable property.
 */
using System.Collections.Generic;

namespace Evbetix.ClientAgent
{
    public class ClientComponentCenter
    {
        public List<ClientComponent> Components { get; set; }
    }
}
