// Stand-in for starting Visual Studio: loads the studio's package into the shell stand-in and raises the IDE's events by command.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using B1Studio.Designer.MessageDispatcher;
using Microsoft.VisualStudio.Shell.Interop;

namespace VisualStudioShell
{
    public static class Program
    {
        /// <summary>
        /// VisualStudioShell.exe solution.sln project.csproj|folder-name ...; then one command a line on
        /// standard input: add project.csproj, open, build, remove N (the project's index), close, quit.
        /// The lines that the client sends over the studio's pipe are printed as "pipe: line".
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: VisualStudioShell.exe <solution.sln> [<project.csproj>|<folder>] ...");
                return 1;
            }
            var shell = new Shell(args[0], args.Skip(1).ToArray());
            string dir = Path.GetDirectoryName(typeof(Program).Assembly.Location);
            var package = (IVsPackage)Assembly.LoadFrom(Path.Combine(dir, "B1Studio.VSIntegration.B1DesignerVSPackage.dll"))
                .CreateInstance("B1Studio.VSIntegration.B1DesignerVSPackage.B1DesignerPackage");
            NamedPipeHandler.MessageReceived += message => Console.WriteLine("pipe: " + message);
            shell.LoadPackage(package);
            Console.WriteLine("package loaded");
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                string[] words = line.Trim().Split(' ');
                switch (words[0])
                {
                    case "add": shell.AddProject(words[1]); break;
                    case "open": shell.OpenSolution(); break;
                    case "build": shell.Build(); break;
                    case "remove": shell.RemoveProject(int.Parse(words[1])); break;
                    case "close": shell.CloseSolution(); break;
                    default: Console.WriteLine("unknown command: " + line); continue;
                }
                Console.WriteLine("done: " + line.Trim());
            }
            return 0;
        }
    }
}
