// Stand-in for the Service Layer / SLD servers: starts them on 127.0.0.1 with the settings file given (default ServiceLayerStandIn.json beside the program).
using System;
using System.IO;
using System.Threading;

namespace ServiceLayerStandIn
{
    static class Program
    {
        static void Main(string[] args)
        {
            var path = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ServiceLayerStandIn.json");
            var server = new Server(Settings.Load(path));
            Console.WriteLine("Listening on " + server.Start());
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
