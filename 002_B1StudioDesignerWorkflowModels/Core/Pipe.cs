using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;

namespace B1Studio.Common.B1Connection
{
    /// <summary>
    /// Handles one message that the running client sends over the pipe.
    /// </summary>
    public delegate void B1PipeMessageHandler(string message);
}

namespace B1Studio.Designer.B1SysForm
{
    /// <summary>
    /// The designer's link to the running client: a named pipe that the client writes lines to.
    /// </summary>
    public static class B1SysForm
    {
        /// <summary>
        /// The pipe's name: the setting B1STUDIO_PIPE, else "B1StudioPipe".
        /// </summary>
        public static string PipeName
        {
            get { return Environment.GetEnvironmentVariable("B1STUDIO_PIPE") ?? "B1StudioPipe"; }
        }

        /// <summary>
        /// Listens on a background thread; each line a client sends is handed to the handler.
        /// </summary>
        public static void BeginPipeListeningB1(B1Studio.Common.B1Connection.B1PipeMessageHandler handler)
        {
            string name = PipeName;
            var thread = new Thread(() =>
            {
                while (true)
                {
                    using (var server = new NamedPipeServerStream(name, PipeDirection.In))
                    {
                        // Waited for asynchronously: a listener blocked in the pipe's accept keeps the process
                        // from ending under Mono (its socket cannot be closed then).
                        server.WaitForConnectionAsync().Wait();
                        var reader = new StreamReader(server);
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            handler(line);
                        }
                    }
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }
    }
}

namespace B1Studio.Designer.MessageDispatcher
{
    /// <summary>
    /// Dispatches the client's pipe messages to the parts of the designer that subscribe.
    /// </summary>
    public static class NamedPipeHandler
    {
        public static event Action<string> MessageReceived;

        public static void B1PipeMessageHandler(string message)
        {
            MessageReceived?.Invoke(message);
        }
    }
}
