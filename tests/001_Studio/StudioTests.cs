/*
 * Drives the designer package through an in-process Shell object and through a separately started
 * shell process, then checks what builds, solution events, the named pipe, the outline window and
 * event binding leave in files and package state. Each test writes its own solution into a fresh
 * temp folder with Write. Solution builds the common two-project layout and loads a
 * B1DesignerPackage into the Shell. In-process tests share one pipe name that the static
 * constructor puts into the environment, while StartShell gives each child process a name of its
 * own. Results are read back from the written .b1s and code files as XML or text.
 */
using System;
using System.CodeDom;
using System.ComponentModel;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using B1Studio.Designer.Core.Interface;
using B1Studio.Designer.MessageDispatcher;
using B1Studio.VSIntegration.B1DesignerVSPackage;
using VisualStudioShell;
using Xunit;

namespace Tests.Studio
{
    public class StudioTests
    {
        /// <summary>
        /// Project id under which a package file keeps original system forms; a build carries this
        /// project into each project's output package, and the tests leave it out when they collect
        /// per-project ids.
        /// </summary>
        private const string SystemForms = "{50CF7EFA-1C26-431D-8A65-B043E3CC0271}";
        /// <summary>
        /// One name per loaded test class, so the in-process package's pipe server does not meet a
        /// server from another run; PipeHandsClientMessagesToTheDesigner connects to it.
        /// </summary>
        private static readonly string Pipe = "b1studio_test_" + Guid.NewGuid().ToString("N");
        /// <summary>
        /// An instance field: xUnit creates a new instance for each test, so every test writes into
        /// a folder of its own.
        /// </summary>
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Runs before any instance exists, so the variable is set before any test loads a package;
        /// the package takes its pipe name from B1STUDIO_PIPE.
        /// </summary>
        static StudioTests()
        {
            Environment.SetEnvironmentVariable("B1STUDIO_PIPE", Pipe);
        }

        // A solution of two projects and a solution folder, with its package holding one original system form.
        private Shell Solution(out B1DesignerPackage package)
        {
            // The SystemForms project holds file 139, an escaped Application document that adds
            // form S1 (FormType 139) with item 1 at left 5; a build compares Sys.b1f against this
            // original.
            Write("S.b1s", "<b1s><project id='" + SystemForms + "' type='SystemForms'><file id='139' type='SystemForm'>" +
                           "&lt;Application&gt;&lt;forms&gt;&lt;action type='add'&gt;&lt;form FormType='139' uid='S1'&gt;&lt;items&gt;&lt;action type='add'&gt;" +
                           "&lt;item uid='1' left='5'/&gt;&lt;/action&gt;&lt;/items&gt;&lt;/form&gt;&lt;/action&gt;&lt;/forms&gt;&lt;/Application&gt;</file></project></b1s>");
            // AssemblyName and OutputPath put the output at A/bin/Debug/AppA.b1s; the code file
            // tied to Form1.b1f by DependentUpon is the one whose FormAttribute the build
            // rewrites.
            Write("A/A.csproj", "<Project><PropertyGroup><AssemblyName>AppA</AssemblyName><OutputPath>bin\\Debug\\</OutputPath></PropertyGroup><ItemGroup>" +
                                "<None Include='Form1.b1f'/><Compile Include='Form1.b1f.cs'><DependentUpon>Form1.b1f</DependentUpon></Compile>" +
                                "<None Include='Forms\\Sys.b1f'/></ItemGroup></Project>");
            Write("A/Form1.b1f", "<form uid='F1' FormType='F1' type='UserForm'><item uid='1' left='5'/></form>");
            // The attribute starts with the uid "Old"; a build replaces it with the form's uid F1.
            Write("A/Form1.b1f.cs", "[FormAttribute(\"Old\", \"Form1.b1f\")] class Form1 { }");
            // Same uid and FormType as the original in S.b1s: item 1 matches it and item 2 is new,
            // so the build emits an update that holds only item 2.
            Write("A/Forms/Sys.b1f", "<form uid='S1' FormType='139' type='SystemForm'><item uid='1' left='5'/><item uid='2' left='9'/></form>");
            // Without AssemblyName or OutputPath, the output lands at B/bin/Debug/B.b1s, named
            // after the project file.
            Write("B/B.csproj", "<Project><ItemGroup><None Include='Udo.b1f'/><None Include='Form3.b1f'/></ItemGroup></Project>");
            // A UDOForm, which the build leaves out of B's VSIcreated project.
            Write("B/Udo.b1f", "<form uid='U1' type='UDOForm'/>");
            // An empty form file; tests that need it give it content before they build or open.
            Write("B/Form3.b1f", "");
            // Shell entries in order: the solution file, project A, the solution folder "Docs"
            // given by name only, and project B.
            var shell = new Shell(Path.Combine(m_dir, "S.sln"), Path.Combine(m_dir, "A/A.csproj"), "Docs", Path.Combine(m_dir, "B/B.csproj"));
            package = new B1DesignerPackage();
            // With a solution already present, loading the package starts its pipe server, and
            // PipeHandsClientMessagesToTheDesigner depends on that server.
            shell.LoadPackage(package);
            return shell;
        }

        /// <summary>
        /// Creates missing parent folders first, so nested names such as "A/Forms/Sys.b1f" can be
        /// written; an existing file is overwritten.
        /// </summary>
        private void Write(string name, string text)
        {
            string path = Path.Combine(m_dir, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        private string Read(string name)
        {
            return File.ReadAllText(Path.Combine(m_dir, name));
        }

        /// <summary>
        /// One build writes one package per real project. A's package gets the system-forms project
        /// plus VSIcreated, with F1 as an add and S1 as an update delta. B's package holds only F3.
        /// </summary>
        [Fact]
        public void BuildWritesTheFormPackageOfEachProject()
        {
            var shell = Solution(out _);
            // Form3 gets content only here, so its uid F3 is the one B's VSIcreated project must
            // list.
            Write("B/Form3.b1f", "<form uid='F3' type='UserForm'/>");
            shell.Build();

            // The file name and folder come from A's AssemblyName and OutputPath.
            var a = XElement.Load(Path.Combine(m_dir, "A/bin/Debug/AppA.b1s"));
            Assert.NotNull(a.Elements("project").Single(p => (string)p.Attribute("id") == SystemForms));
            var built = a.Elements("project").Single(p => (string)p.Attribute("id") == "VSIcreated");
            // Each file element's value is itself form XML, hence the second parse.
            var form = XElement.Parse(built.Elements("file").Single(f => (string)f.Attribute("id") == "F1").Value);
            Assert.Equal("add", (string)form.Element("forms").Element("action").Attribute("type"));
            Assert.Equal("1", (string)form.Descendants("item").Single().Attribute("uid"));
            // S1 is a system form, so its entry carries only the difference from the original in
            // S.b1s: item 1 (left 5 in both) drops out and only item 2 remains.
            var delta = XElement.Parse(built.Elements("file").Single(f => (string)f.Attribute("id") == "S1").Value);
            Assert.Equal("update", (string)delta.Element("forms").Element("action").Attribute("type"));
            Assert.Equal(new[] { "2" }, delta.Descendants("item").Select(i => (string)i.Attribute("uid")));
            Assert.Contains("FormAttribute(\"F1\", \"Form1.b1f\")", Read("A/Form1.b1f.cs"));

            // B has no AssemblyName, so the file is named after B.csproj; the UDOForm U1 is absent
            // from the list.
            var b = XElement.Load(Path.Combine(m_dir, "B/bin/Debug/B.b1s"));
            Assert.Equal(new[] { "F3" }, b.Elements("project").Single(p => (string)p.Attribute("id") == "VSIcreated")
                                           .Elements("file").Select(f => (string)f.Attribute("id")));
            // The solution folder produces no output folder.
            Assert.False(Directory.Exists(Path.Combine(m_dir, "Docs")));
        }

        /// <summary>
        /// Open, project removal and close in the Shell each reach the package. Pending file
        /// content is written on open, a removed project leaves S.b1s, and close replaces the file
        /// manager.
        /// </summary>
        [Fact]
        public void SolutionEventsReachThePackage()
        {
            var shell = Solution(out var package);
            shell.Build();
            // Braced ids are per-project ids. Once SystemForms is excluded there are two, one per
            // project; the Docs folder gives none.
            var projects = XElement.Load(Path.Combine(m_dir, "A/bin/Debug/AppA.b1s")).Elements("project")
                                   .Select(p => (string)p.Attribute("id")).Where(id => id.StartsWith("{") && id != SystemForms).ToList();
            Assert.Equal(2, projects.Count);
            package.B1sFileManager.SaveAllFiles();

            package.InvalidateB1SFileManager();
            package.B1sFileManager.CreateNewFile(projects[1], "Form3", "UserForm");
            package.B1sFileManager.SetFileContent(projects[1], "Form3", "<form type='UserForm'/>");
            // InvalidateB1SFileManager replaced the file manager, which was then given Form3 under
            // the second project id. Opening writes that content into B/Form3.b1f, and the
            // assertion ties projects[1] to project B.
            shell.OpenSolution();
            Assert.Equal("<form type='UserForm'/>", Read("B/Form3.b1f"));

            shell.RemoveProject(2);
            // After the removal, S.b1s no longer lists the removed project's id.
            Assert.DoesNotContain(XElement.Load(Path.Combine(m_dir, "S.b1s")).Elements("project"), p => (string)p.Attribute("id") == projects[1]);

            // Kept to prove that CloseSolution installs a new file manager and does not keep this
            // one.
            var loaded = package.B1sFileManager;
            shell.CloseSolution();
            Assert.NotSame(loaded, package.B1sFileManager);
        }

        /// <summary>
        /// Starts the shell stand-in in the solution folder on S.sln and the given projects, with a pipe of its own.
        /// </summary>
        private System.Diagnostics.Process StartShell(params string[] projects)
        {
            // Runs VisualStudioShell.exe from the test output folder under mono. Every argument is
            // quoted so paths with spaces stay whole, and relative project paths resolve against
            // m_dir.
            var start = new System.Diagnostics.ProcessStartInfo("mono", string.Join(" ",
                new[] { Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VisualStudioShell.exe"), "S.sln" }.Concat(projects).Select(a => "\"" + a + "\"")))
            {
                // Redirection needs UseShellExecute false; tests send commands on standard input
                // and read the replies line by line.
                WorkingDirectory = m_dir, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true
            };
            // Keeps the child's server from colliding with the in-process package listening on
            // Pipe; the value set here overrides the one this process would pass down.
            start.EnvironmentVariables["B1STUDIO_PIPE"] = "b1studio_shell_" + Guid.NewGuid().ToString("N");
            return System.Diagnostics.Process.Start(start);
        }

        /// <summary>
        /// The shell process must open, build, remove, close and quit cleanly both when S.b1s is
        /// missing and when it is empty, and must still build F1 into A's package.
        /// </summary>
        [Fact]
        public void SolutionWithoutOrWithAnEmptyPackageFileHasAnEmptyPackage()
        {
            Write("S.sln", "");
            Write("A/A.csproj", "<Project><ItemGroup><None Include='Form1.b1f'/></ItemGroup></Project>");
            Write("A/Form1.b1f", "<form uid='F1' FormType='F1' type='UserForm'><item uid='1' left='5'/></form>");
            foreach (bool empty in new[] { false, true })
            {
                // File.Delete does not throw for a missing file, so the first pass starts without
                // S.b1s and the second with an empty one.
                File.Delete(Path.Combine(m_dir, "S.b1s"));
                if (empty)
                {
                    Write("S.b1s", "");
                }
                using (var shell = StartShell("A/A.csproj", "Docs"))
                {
                    // The whole script is sent and input is closed before reading. ReadToEnd then
                    // drains the output before WaitForExit, so the child cannot block on a full
                    // output pipe.
                    shell.StandardInput.Write("open\nbuild\nremove 0\nclose\nquit\n");
                    shell.StandardInput.Close();
                    string output = shell.StandardOutput.ReadToEnd();
                    Assert.True(shell.WaitForExit(60000));

                    Assert.Equal(0, shell.ExitCode);
                    Assert.Contains("done: close", output);
                    // There is no AssemblyName, so the package is A.b1s.
                    var built = XElement.Load(Path.Combine(m_dir, "A/bin/Debug/A.b1s")).Elements("project").Single(p => (string)p.Attribute("id") == "VSIcreated");
                    Assert.Equal("F1", (string)built.Element("file").Attribute("id"));
                }
            }
        }

        /// <summary>
        /// The child's pipe must refuse connections while only the package is loaded, and must
        /// accept and echo messages once a project is added and the solution is open.
        /// </summary>
        [Fact]
        public void PipeStartsWhenASolutionIsOpenedAfterThePackageLoaded()
        {
            Write("S.sln", "");
            Write("A/A.csproj", "<Project/>");
            using (var shell = StartShell())
            {
                // The child prints this line once its package is loaded, before it reads any
                // command.
                Assert.Equal("package loaded", shell.StandardOutput.ReadLine());
                string pipe = shell.StartInfo.EnvironmentVariables["B1STUDIO_PIPE"];
                using (var client = new NamedPipeClientStream(".", pipe, PipeDirection.Out))
                {
                    // Nothing listens yet, so Connect gives up after 500 ms with TimeoutException.
                    Assert.Throws<TimeoutException>(() => client.Connect(500));
                }

                shell.StandardInput.WriteLine("add A/A.csproj");
                shell.StandardInput.WriteLine("open");
                // Reading both replies first makes sure open has finished before the client
                // connects.
                Assert.Equal("done: add A/A.csproj", shell.StandardOutput.ReadLine());
                Assert.Equal("done: open", shell.StandardOutput.ReadLine());
                using (var client = new NamedPipeClientStream(".", pipe, PipeDirection.Out))
                {
                    client.Connect(5000);
                    var writer = new StreamWriter(client);
                    writer.WriteLine("form F1 opened");
                    writer.Flush();
                }
                // The shell prints each pipe message it receives after the prefix "pipe: ".
                Assert.Equal("pipe: form F1 opened", shell.StandardOutput.ReadLine());

                shell.StandardInput.WriteLine("quit");
                Assert.True(shell.WaitForExit(60000));
                Assert.Equal(0, shell.ExitCode);
            }
        }

        /// <summary>
        /// Activating an editor pane shows its controls' names in the outline. Activating something
        /// else keeps the outline, unless the pane's window has been hidden, in which case the
        /// outline empties.
        /// </summary>
        [Fact]
        public void ActivatedEditorIsOutlinedAndClearedWhenHidden()
        {
            var shell = Solution(out var package);
            var pane = new EditorPane(package);
            ((Control)pane.Window).Controls.Add(new Button { Name = "1" });
            shell.ActivateWindow(pane);
            // create is false, so this finds the outline window the package already made; a null
            // here would fail on the next line.
            var outline = (B1DesignerOutlineWindow)package.FindToolWindow(typeof(B1DesignerOutlineWindow), 0, false);
            Assert.Same(pane, outline.CurrentDesignerEditor);
            Assert.Equal(new[] { "1" }, outline.Outline);

            // A non-editor window keeps the last outline while the pane is still visible.
            shell.ActivateWindow(new object());
            Assert.Equal(new[] { "1" }, outline.Outline);

            shell.ActivateWindow(pane);
            ((Control)pane.Window).Visible = false;
            // With the pane hidden, moving away from it clears the outline.
            shell.ActivateWindow(new object());
            Assert.Empty(outline.Outline);
        }

        /// <summary>
        /// A minimal IBaseModel component; EventIsEditedAsAHandlerName binds its Pressed event, and
        /// its ID is new for each instance.
        /// </summary>
        public class Item : Component, IBaseModel
        {
            public event EventHandler Pressed;
            public string ID { get; } = Guid.NewGuid().ToString();
            public ICompositeModel Container { get; set; }
            public void NotifyStatusChanged(string propertyName, object oldValue, object newValue) { }
        }

        /// <summary>
        /// Site and type-descriptor context in one object. It hands out the event binding service
        /// kept in Holder, and its Name Item1 matches the handler method Item1_Pressed in the test.
        /// </summary>
        private class Site : ISite, ITypeDescriptorContext
        {
            public IEventBindingServiceHolder Holder;
            public object Instance { get; set; }
            public PropertyDescriptor PropertyDescriptor { get; set; }
            public IComponent Component => (IComponent)Instance;
            public IContainer Container => null;
            public bool DesignMode => true;
            public string Name { get; set; } = "Item1";
            /// <summary>
            /// Only IEventBindingService is answered; every other service request gets null.
            /// </summary>
            public object GetService(Type t) => t == typeof(System.ComponentModel.Design.IEventBindingService) ? Holder.Service : null;
            public void OnComponentChanged() { }
            public bool OnComponentChanging() => true;
        }

        private class IEventBindingServiceHolder
        {
            public B1FormCodeDomEventBindingService Service;
        }

        /// <summary>
        /// Over a CodeDom type, the event's property lists only methods that fit the event's
        /// signature. It binds when given a handler name and unbinds when given an empty string.
        /// </summary>
        [Fact]
        public void EventIsEditedAsAHandlerName()
        {
            var form = new CodeTypeDeclaration("Form1");
            var handler = new CodeMemberMethod { Name = "Item1_Pressed" };
            handler.Parameters.Add(new CodeParameterDeclarationExpression(typeof(object), "sender"));
            handler.Parameters.Add(new CodeParameterDeclarationExpression(typeof(EventArgs), "e"));
            form.Members.Add(handler);
            // Load takes no parameters, so it is missing from the standard values.
            form.Members.Add(new CodeMemberMethod { Name = "Load" });
            var service = new B1FormCodeDomEventBindingService(form);
            var item = new Item();
            var site = new Site { Holder = new IEventBindingServiceHolder { Service = service }, Instance = item };
            item.Site = site;

            // The service turns the component's events into properties, and Pressed is looked up
            // by name.
            var property = service.GetEventProperties(TypeDescriptor.GetEvents(item))["Pressed"];
            // The site is the context passed to GetStandardValues and carries the property being
            // edited.
            site.PropertyDescriptor = property;
            Assert.Equal(new[] { "Item1_Pressed" }, property.Converter.GetStandardValues(site).Cast<string>());
            Assert.Null(property.GetValue(item));

            property.SetValue(item, property.Converter.ConvertFrom("Item1_Pressed"));
            Assert.Equal("Item1_Pressed", property.GetValue(item));
            Assert.True(property.ShouldSerializeValue(item));
            // An empty name clears the binding, so the value reads null again.
            property.SetValue(item, property.Converter.ConvertFrom(""));
            Assert.Null(property.GetValue(item));
        }

        /// <summary>
        /// A line written by a pipe client reaches subscribers of NamedPipeHandler.MessageReceived
        /// without its line ending.
        /// </summary>
        [Fact]
        public void PipeHandsClientMessagesToTheDesigner()
        {
            // Loading the package starts its pipe server on Pipe.
            Solution(out _);
            string received = null;
            // The message may arrive on another thread, so the test waits up to 5 s on an event
            // the handler sets.
            var arrived = new ManualResetEventSlim();
            Action<string> handler = m => { received = m; arrived.Set(); };
            NamedPipeHandler.MessageReceived += handler;
            try
            {
                using (var client = new NamedPipeClientStream(".", Pipe, PipeDirection.Out))
                {
                    client.Connect(5000);
                    var writer = new StreamWriter(client);
                    writer.WriteLine("form F1 opened");
                    writer.Flush();
                }
                Assert.True(arrived.Wait(5000));
                Assert.Equal("form F1 opened", received);
            }
            finally
            {
                // MessageReceived is static; unsubscribing keeps this handler from outliving the
                // test.
                NamedPipeHandler.MessageReceived -= handler;
            }
        }
    }
}
