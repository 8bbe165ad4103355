/*
 * One request read from a console line: its name and up to four arguments, unsupplied ones null.
 */
namespace Evbetix.ClientAgent
{
    public class AgentRequest
    {
        public string RequestName { get; set; }

        public string Argument1 { get; set; }

        public string Argument2 { get; set; }

        public string Argument3 { get; set; }

        public string Argument4 { get; set; }
    }
}
