/*
 * Drives the client agent in-process through UpdateDaemon.ProcessRequest and checks its answer
 * codes, the installers it runs in the background, lightweight add-on unpacking and COM
 * registration, the files it writes beside the client, and deployment driven by a landscape
 * server. The static constructor builds one temporary root holding the client folder, a WINDIR
 * whose regsvr32.exe scripts append their arguments to regsvr32.log, and the single daemon.
 * RegisteredLog reads and empties that log, so a test sees only the calls made since its last
 * read. Serve starts the SLDServer once on a free port and rewrites its JSON data for each
 * deployment test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Evbetix.ClientAgent;
using Evbetix.ClientAgent.Service;
using Ionic.Zip;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.ClientAgent
{
    // The agent keeps the client folder, the server context and its operations in static fields, so all its
    // tests share one client folder and one landscape server and run one after the other.
    public class ClientAgentTests
    {
        /// <summary>
        /// A fresh GUID in the name keeps each run's files apart from those left by earlier runs.
        /// </summary>
        private static readonly string Root = Path.Combine(Path.GetTempPath(), "clientagent-" + Guid.NewGuid().ToString("N"));
        private static readonly string ClientFolder = Path.Combine(Root, "client");
        private static readonly string ServerData = Path.Combine(Root, "sld.json");
        private static readonly UpdateDaemon Daemon;
        /// <summary>
        /// Used wherever a request takes a process id; with a correct verification code but another
        /// id, as 999999 in the first test, the request is answered 300.
        /// </summary>
        private static readonly int ProcessId = System.Diagnostics.Process.GetCurrentProcess().Id;

        /// <summary>
        /// The environment variables are set before the daemon is created at the end, so it is
        /// built with the client path and WINDIR already in place.
        /// </summary>
        static ClientAgentTests()
        {
            Directory.CreateDirectory(ClientFolder);
            // The write requests put their files in the folder of this path, which is why the
            // tests read them from ClientFolder.
            Environment.SetEnvironmentVariable(B1Client.ClientPathVariable, Path.Combine(ClientFolder, "B1Client.exe"));

            // COM registration goes through %WINDIR%\system32\regsvr32.exe; here a script that logs its arguments.
            foreach (string sub in new[] { "system32", "SysWOW64" })
            {
                string folder = Path.Combine(Root, "windir", sub);
                Directory.CreateDirectory(folder);
                // Each script logs its own folder name first, so a log line such as "SysWOW64 /s
                // …/x86/Comp.dll" shows which regsvr32 the agent chose.
                Script(Path.Combine(folder, "regsvr32.exe"), "echo \"" + sub + " $@\" >> \"" + Path.Combine(Root, "regsvr32.log") + "\"");
            }
            Environment.SetEnvironmentVariable("WINDIR", Path.Combine(Root, "windir"));
            Daemon = new UpdateDaemon(null);
        }

        /// <summary>
        /// The shebang lets the file run as a shell script; waiting for chmod makes it executable
        /// before the first request uses it.
        /// </summary>
        private static void Script(string path, string body)
        {
            File.WriteAllText(path, "#!/bin/sh\n" + body + "\n");
            System.Diagnostics.Process.Start("chmod", "+x \"" + path + "\"").WaitForExit();
        }

        private static AgentResponse Request(string name, params string[] args)
        {
            // Pads the arguments to four with null, so Request("GetAgentVersion") sends four null
            // arguments; a fifth argument would be cut off.
            Array.Resize(ref args, 4);
            return Daemon.ProcessRequest(new AgentRequest { RequestName = name, Argument1 = args[0], Argument2 = args[1], Argument3 = args[2], Argument4 = args[3] });
        }

        /// <summary>
        /// Polls CheckResult every 100 ms with the id from a 100 answer until the result is no
        /// longer 110, then returns that final answer.
        /// </summary>
        private static AgentResponse WaitForResult(long requestId)
        {
            AgentResponse response;
            do
            {
                Thread.Sleep(100);
                response = Request("CheckResult", requestId.ToString());
            } while (response.Result == 110);
            return response;
        }

        private static string Base64(string text)
        {
            // Write requests take their text as Base64 of UTF-16 (Encoding.Unicode) bytes; text
            // that is not Base64 makes ProcessRequest throw FormatException, as the end of
            // WriteRequests_WriteTheFilesBesideTheClient shows.
            return Convert.ToBase64String(Encoding.Unicode.GetBytes(text));
        }

        private static string[] RegisteredLog()
        {
            string log = Path.Combine(Root, "regsvr32.log");
            // A missing log reads as no lines, so a call before a step just clears the log.
            string[] lines = File.Exists(log) ? File.ReadAllLines(log) : new string[0];
            File.Delete(log);
            return lines;
        }

        /// <summary>
        /// An add-on package: Demo.ard beside the folder x86 with the executable and a COM file, registered
        /// on installation and unregistered on removal. Both are PE images (i386, or the executable amd64).
        /// </summary>
        private static string MakePackage(string name, bool amd64 = false)
        {
            string folder = Path.Combine(Root, name);
            Directory.CreateDirectory(Path.Combine(folder, "x86"));
            // Copying the agent's own assembly gives both files a real PE image to inspect.
            string image = typeof(UpdateDaemon).Assembly.Location;
            File.Copy(image, Path.Combine(folder, "x86", "Demo.exe"), true);
            File.Copy(image, Path.Combine(folder, "x86", "Comp.dll"), true);
            if (amd64)
            {
                using (FileStream exe = File.Open(Path.Combine(folder, "x86", "Demo.exe"), FileMode.Open))
                {
                    // In the PE format the dword at 0x3C is the offset of the PE signature and the
                    // machine field follows 4 bytes later; writing 0x8664 there marks Demo.exe as
                    // AMD64 while Comp.dll stays i386.
                    exe.Position = 0x3C;
                    exe.Position = new BinaryReader(exe).ReadInt32() + 4;
                    exe.Write(BitConverter.GetBytes((ushort)0x8664), 0, 2);
                }
            }
            // The descriptor has only an x86 section, whose two File entries name the same
            // Comp.dll, one for registering and one for unregistering.
            File.WriteAllText(Path.Combine(folder, "Demo.ard"),
                "<AddOnRegData SchemaVersion='3.0' Type='LightAddOn' Name='Demo' Version='1.0' Vendor='ACME' Namespace='ACME'>" +
                "<x86 Executable='Demo.exe' ExecutableDir='x86'><Installation><Files>" +
                "<File FileName='x86/Comp.dll'><Actions><Register32bit/></Actions></File>" +
                "<File FileName='x86/Comp.dll'><Actions><Unregister32bit/></Actions></File>" +
                "</Files></Installation></x86></AddOnRegData>");
            string zipPath = folder + ".zip";
            // AddDirectory puts the folder's contents at the archive root, so unpacking yields
            // target/Demo.ard beside target/x86.
            using (ZipFile zip = new ZipFile())
            {
                zip.AddDirectory(folder);
                zip.Save(zipPath);
            }
            return zipPath;
        }

        [Fact]
        public void Requests_AnswerUnknownOperationsIdsAndFailedVerificationWithTheirCodes()
        {
            AgentResponse version = Request("GetAgentVersion");
            Assert.Equal(0, version.Result);
            Assert.Equal("1.0", version.Description);

            // An unknown request name is answered 200, an unknown request id 210.
            Assert.Equal(200, Request("NoSuchOperation").Result);
            Assert.Equal(210, Request("CheckResult", "4711").Result);

            string installer = Path.Combine(Root, "verify.sh");
            Script(installer, "exit 0");
            ulong code = ClientComponent.GetVerificationCode(installer);
            // A verification code one off from the file's real code is refused with 300.
            Assert.Equal(300, Request("InstallAddon", installer, "", ProcessId.ToString(), (code + 1).ToString()).Result);
            Assert.Equal(300, Request("UninstallAddon", installer, "", "999999", code.ToString()).Result);
            // With a wrong code the uninstaller is refused and nothing is copied to the
            // destination.
            Assert.Equal(300, Request("DeployAddonUninstallerFile", installer, Path.Combine(Root, "u.sh"), ProcessId.ToString(), "1").Result);
            Assert.False(File.Exists(Path.Combine(Root, "u.sh")));
        }

        [Fact]
        public void InstallAddon_RunsTheVerifiedInstallerInTheBackground()
        {
            string installer = Path.Combine(Root, "setup.sh");
            Script(installer, "echo \"$@\" > \"" + Path.Combine(Root, "setup.log") + "\"; exit 0");

            // Arguments are installer, argument string, process id and verification code; the
            // first answer is 100 and carries the RequestID to poll.
            AgentResponse started = Request("InstallAddon", installer, "/silent /dir x", ProcessId.ToString(), ClientComponent.GetVerificationCode(installer).ToString());

            Assert.Equal(100, started.Result);
            AgentResponse done = WaitForResult(started.RequestID);
            Assert.Equal(0, done.Result);
            Assert.Equal("B1 Addon installed successfully", done.Description);
            // The script wrote the arguments it received, so this checks that the argument string
            // reached the installer unchanged.
            Assert.Equal("/silent /dir x", File.ReadAllText(Path.Combine(Root, "setup.log")).Trim());
        }

        [Fact]
        public void UpgradeB1Client_ReportsTheInstallersFailure()
        {
            string installer = Path.Combine(Root, "client-setup.sh");
            Script(installer, "exit 5");

            // UpgradeB1Client takes no argument string: installer, process id, code.
            AgentResponse started = Request("UpgradeB1Client", installer, ProcessId.ToString(), ClientComponent.GetVerificationCode(installer).ToString());

            Assert.Equal(100, started.Result);
            // The installer's exit status, 5 here, becomes the request's final result.
            Assert.Equal(5, WaitForResult(started.RequestID).Result);
        }

        [Fact]
        public void LightweightAddOn_IsUnzippedRegisteredUnregisteredAndRemoved()
        {
            string zip = MakePackage("lw");
            string target = Path.Combine(Root, "lw-installed");

            // The source is the zip path with "\x86" appended; the assertions show the whole
            // archive unpacked into target, Demo.ard included.
            Assert.Equal(0, Request("InstallLWAddon", target, zip + "\\x86", ProcessId.ToString()).Result);
            Assert.True(File.Exists(Path.Combine(target, "x86", "Comp.dll")));
            Assert.True(File.Exists(Path.Combine(target, "Demo.ard")));

            RegisteredLog();
            string ard = Path.Combine(target, "Demo.ard");
            // "N" selects the x86 section: registration goes through the SysWOW64 regsvr32 with
            // /s, and unregistration adds /u.
            Assert.Equal(0, Request("RegisterLWAddonComponents", ard, "N").Result);
            Assert.Equal(new[] { "SysWOW64 /s " + Path.Combine(target, "x86/Comp.dll") }, RegisteredLog());
            Assert.Equal(0, Request("UnRegisterLWAddonComponents", ard, "N").Result);
            Assert.Equal(new[] { "SysWOW64 /s /u " + Path.Combine(target, "x86/Comp.dll") }, RegisteredLog());
            // The file has no x64 section.
            Assert.Equal(-1, Request("RegisterLWAddonComponents", ard, "Y").Result);

            Assert.Equal(0, Request("UnInstallLWAddon", target).Result);
            Assert.False(Directory.Exists(target));
            // After removal, a source zip that does not exist is answered 600.
            Assert.Equal(600, Request("InstallLWAddon", target, Path.Combine(Root, "missing.zip") + "\\x86", ProcessId.ToString()).Result);
        }

        [Fact]
        public void WriteRequests_WriteTheFilesBesideTheClient()
        {
            string registration = "<AddOns><AddOn><Common><ID>3</ID></Common><Name>Other</Name></AddOn></AddOns>";
            Assert.Equal(0, Request("WriteAddOnsRegistrationFile", Base64(registration), ProcessId.ToString()).Result);
            Assert.Equal(registration, File.ReadAllText(Path.Combine(ClientFolder, "AddOnsLocalRegistration.evbetix")));
            Assert.Equal(0, Request("WriteAddOnsInstallFile", Base64("<AddOns />"), ProcessId.ToString()).Result);
            Assert.Equal("<AddOns />", File.ReadAllText(Path.Combine(ClientFolder, "AddOnsInstall.evbetix")));

            // After the process id come three Base64 texts: the element path, the child's name and
            // its value, giving <Server><Name>srv01</Name> in LocalMachineConfigFile.
            AgentResponse config = Request("WriteB1ClientConfigFile", ProcessId.ToString(), Base64("Configuration/Server"), Base64("Name"), Base64("srv01"));
            Assert.Equal("Write to xml file successfully", config.Description);
            // Removing carriage returns lets the check pass with either line ending; the child is
            // indented by four spaces.
            Assert.Contains("<Server>\n    <Name>srv01</Name>", File.ReadAllText(Path.Combine(ClientFolder, B1Client.LocalMachineConfigFile)).Replace("\r", ""));
            // A path other than Configuration/Server fails with result 1 and the failure
            // description.
            AgentResponse failed = Request("WriteB1ClientConfigFile", ProcessId.ToString(), Base64("Other"), Base64("Name"), Base64("x"));
            Assert.Equal("Failed to write to xml file", failed.Description);
            Assert.Equal(1, failed.Result);

            string uninstaller = Path.Combine(Root, "uninstall.sh");
            Script(uninstaller, "exit 0");
            string dest = Path.Combine(ClientFolder, "uninstallers", "uninstall.sh");
            // The uninstallers folder does not exist beforehand; the request creates it when
            // copying.
            Assert.Equal(0, Request("DeployAddonUninstallerFile", uninstaller, dest, ProcessId.ToString(), ClientComponent.GetVerificationCode(uninstaller).ToString()).Result);
            Assert.True(File.Exists(dest));

            Assert.Throws<FormatException>(() => Request("WriteAddOnsInstallFile", "not base64!", "1"));
        }

        /// <summary>
        /// Stays 0 until the first Serve call; the server started then serves every later
        /// deployment test.
        /// </summary>
        private static int serverPort;

        /// <summary>
        /// Points the agent's hosting settings at a landscape server stand-in that lists one extension.
        /// </summary>
        private static void Serve(string status, string path)
        {
            if (serverPort == 0)
            {
                // Port 0 lets the system pick a free port, which is released again so the server
                // can bind it.
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                serverPort = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                // The data file is written before the server starts so it has something to read.
                WriteServerData(status, path);
                new SLDServer.SldServer(ServerData, serverPort).Start();

                // Keeps Mono's registry under Root; a 64-bit test process writes under
                // Wow6432Node, matching the 32-bit client.
                Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
                string key = @"HKEY_LOCAL_MACHINE\SOFTWARE\" + (IntPtr.Size == 8 ? @"Wow6432Node\" : "") + @"SAP\SAP Manage";
                Registry.SetValue(key, "Hosting", "true");
                Registry.SetValue(key, "SLDAddress", "http://127.0.0.1:" + serverPort + "/sld.svc");
            }
            WriteServerData(status, path);
        }

        /// <summary>
        /// The client is 32 bit.
        /// </summary>
        private static void WriteServerData(string status, string path)
        {
            // ID 7 is what the uninstall test looks for in the registration file; Platform starts
            // as "U" and deployment reports "N".
            JObject extension = new JObject(new JProperty("ID", 7), new JProperty("Name", "Demo"), new JProperty("Vendor", "ACME"),
                new JProperty("Version", "1.0"), new JProperty("Path", path), new JProperty("Platform", "U"),
                new JProperty("SchemaVersion", "3.0"), new JProperty("Type", "LightAddOn"), new JProperty("Status", status));
            File.WriteAllText(ServerData, new JObject(new JProperty("Bitness", 32), new JProperty("Extensions", new JArray(extension))).ToString());
        }

        private static JToken ServerExtension()
        {
            // The server stores status reports in this same file, so reading it shows what the
            // agent reported.
            return JObject.Parse(File.ReadAllText(ServerData))["Extensions"][0];
        }

        [Fact]
        public void Deployment_InstallsAndUninstallsWhatTheServerAsksAndReportsBack()
        {
            // The add-on is expected in ClientFolder/AddOns/<Vendor>/<Name>, here ACME/Demo.
            Serve("ToInstall", MakePackage("deployed"));
            RegisteredLog();
            string installed = Path.Combine(ClientFolder, "AddOns", "ACME", "Demo");

            // Run finishes the whole deployment before returning, so the results are checked right
            // after it.
            ExtensionDeployment.Run();

            Assert.Equal("Installed", (string)ServerExtension()["Status"]);
            Assert.Equal("N", (string)ServerExtension()["Platform"]);
            Assert.True(File.Exists(Path.Combine(installed, "x86", "Demo.exe")));
            Assert.Equal(new[] { "SysWOW64 /s " + Path.Combine(installed, "x86/Comp.dll") }, RegisteredLog());
            Assert.Contains("<Path>" + installed + "</Path>", File.ReadAllText(ExtensionRegistration.InstalledRegFile));

            // No package path is given, as uninstalling works from the installed folder.
            Serve("ToUninstall", "");
            ExtensionDeployment.Run();

            Assert.Equal("Uninstalled", (string)ServerExtension()["Status"]);
            Assert.False(Directory.Exists(installed));
            Assert.Equal(new[] { "SysWOW64 /s /u " + Path.Combine(installed, "x86/Comp.dll") }, RegisteredLog());
            Assert.DoesNotContain("<ID>7</ID>", File.ReadAllText(ExtensionRegistration.InstalledRegFile));
        }

        [Fact]
        public void Agent_LogsAnUnreachableServerAndServesItsRequests()
        {
            // Started the README's way in hosting mode, its registry kept as files, with nothing listening at the address.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string registry = Path.Combine(Root, "unreachable-registry");
            // Mono's file registry keeps lowercased key names and their values in values.xml; in a
            // 32-bit process the empty segment is dropped by Path.Combine.
            string key = Path.Combine(registry, "LocalMachine", "software", IntPtr.Size == 8 ? "wow6432node" : "", "sap", "sap manage");
            Directory.CreateDirectory(key);
            File.WriteAllText(Path.Combine(key, "values.xml"), "<values>\n<value name=\"Hosting\" type=\"string\">true</value>\n" +
                "<value name=\"SLDAddress\" type=\"string\">http://127.0.0.1:" + port + "/sld.svc</value>\n</values>\n");

            var start = new System.Diagnostics.ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Evbetix.ClientAgent.exe") + "\"")
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true
            };
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry;
            using (System.Diagnostics.Process agent = System.Diagnostics.Process.Start(start))
            {
                // Standard error is read in the background so the agent cannot block on a full
                // pipe while standard output is read.
                var log = agent.StandardError.ReadToEndAsync();
                agent.StandardInput.WriteLine("GetAgentVersion");
                // Closing standard input after one request line lets the agent answer it and exit
                // with code 0.
                agent.StandardInput.Close();
                string output = agent.StandardOutput.ReadToEnd();
                Assert.True(agent.WaitForExit(60000));

                Assert.Equal(0, agent.ExitCode);
                Assert.Contains("Failed to get extension list from SLD", log.Result);
                // One answer line per request in the form "Result=… RequestID=… Description=…".
                Assert.Equal("Result=0 RequestID=0 Description=1.0", output.Trim());
            }
        }

        [Fact]
        public void Deployment_RefusesAnAddOnOfTheOtherPlatform()
        {
            // The AMD64 executable does not match the 32-bit client the server describes, so the
            // add-on is refused.
            Serve("ToInstall", MakePackage("mismatched", true));

            ExtensionDeployment.Run();

            Assert.Equal("PlatformMismatched", (string)ServerExtension()["Status"]);
        }
    }
}
