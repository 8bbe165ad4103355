/*
 * The daemon's answer to a request, printed as Result, RequestID and Description.
 */
namespace Evbetix.ClientAgent
{
    public class AgentResponse
    {
        public long RequestID { get; set; }

        public int Result { get; set; }

        public string Description { get; set; }
    }
}
