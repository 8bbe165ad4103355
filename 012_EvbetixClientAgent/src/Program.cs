using System;
using System.Text.RegularExpressions;
using Evbetix.ClientAgent.Service;

namespace Evbetix.ClientAgent
{
    /// <summary>
    /// Console start of the agent. In the hosting environment (Settings) it first deploys the extensions that
    /// the landscape server lists; then it reads requests from standard input, one a line: the request name and
    /// up to four arguments, separated by blanks ("double quotes" keep blanks in an argument, "" is empty),
    /// and prints each response as Result, RequestID and Description.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            UpdateDaemon daemon = new UpdateDaemon(null);
            Console.CancelKeyPress += (sender, e) => daemon.StopRunningOperations();

            if (Settings.IsHostingEnvironment())
            {
                // A deployment that fails, such as one whose landscape server cannot be reached, is logged;
                // the agent still serves its requests.
                try
                {
                    ExtensionDeployment.Run();
                }
                catch (Exception e)
                {
                    LogManager.Instance.GetLogger().Error("Deployment failed: " + e.Message);
                }
            }

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                AgentRequest request = ParseRequest(line);
                if (request == null)
                {
                    continue;
                }

                try
                {
                    AgentResponse response = daemon.ProcessRequest(request);
                    Console.WriteLine("Result={0} RequestID={1} Description={2}", response.Result, response.RequestID, response.Description);
                }
                catch (Exception e)
                {
                    Console.WriteLine("Error: " + e.Message);
                }
            }
        }

        public static AgentRequest ParseRequest(string line)
        {
            MatchCollection words = Regex.Matches(line, "\"([^\"]*)\"|(\\S+)");
            if (words.Count == 0)
            {
                return null;
            }

            string[] values = new string[5];
            for (int i = 0; i < words.Count && i < values.Length; i++)
            {
                values[i] = words[i].Groups[1].Success ? words[i].Groups[1].Value : words[i].Groups[2].Value;
            }
            return new AgentRequest() { RequestName = values[0], Argument1 = values[1], Argument2 = values[2], Argument3 = values[3], Argument4 = values[4] };
        }
    }
}
