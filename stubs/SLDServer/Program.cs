// Stand-in for the landscape server (SLD): its start.
using System;
using System.Threading;

namespace SLDServer
{
    class Program
    {
        /// <summary>
        /// SLDServer.exe DATAFILE [PORT]; the port defaults to the setting SLD_PORT, else 8089.
        /// </summary>
        static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: SLDServer.exe DATAFILE [PORT]");
                return 1;
            }

            int port = int.Parse(args.Length > 1 ? args[1] : Environment.GetEnvironmentVariable("SLD_PORT") ?? "8089");
            new SldServer(args[0], port).Start();
            Console.WriteLine("Landscape server stand-in at http://127.0.0.1:{0}/sld.svc", port);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
