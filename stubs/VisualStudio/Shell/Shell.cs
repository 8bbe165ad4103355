// Stand-in for the Visual Studio shell: loads a package and plays the IDE's part on a solution of project files.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using EnvDTE;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

namespace VisualStudioShell
{
    /// <summary>
    /// Serves the package DTE, IVsSolution, IVsMonitorSelection and IVsSolutionBuildManager, and
    /// raises the events that the IDE raises to the sinks the package advised.
    /// </summary>
    public class Shell : IOleServiceProvider
    {
        private readonly Dictionary<Guid, object> m_services = new Dictionary<Guid, object>();
        private readonly List<IVsSolutionEvents> m_solutionSinks = new List<IVsSolutionEvents>();
        private readonly List<IVsSelectionEvents> m_selectionSinks = new List<IVsSelectionEvents>();
        private readonly List<IVsUpdateSolutionEvents> m_buildSinks = new List<IVsUpdateSolutionEvents>();
        private readonly SolutionImpl m_solution;
        private IVsWindowFrame m_activeFrame;

        /// <summary>
        /// A solution file and its projects: a .csproj path is a project, any other name a solution folder.
        /// </summary>
        public Shell(string solutionFile, params string[] projects)
        {
            m_solution = new SolutionImpl(solutionFile, projects.Select(p => new ProjectImpl(p)));
            m_services[typeof(DTE).GUID] = ComObject.Wrap<DTE>(new DteImpl(ComObject.Wrap<Solution>(m_solution)));
            m_services[typeof(SVsSolution).GUID] = ComObject.Wrap<IVsSolution>(new VsSolutionImpl(this));
            m_services[typeof(SVsShellMonitorSelection).GUID] = ComObject.Wrap<IVsMonitorSelection>(new MonitorSelectionImpl(this));
            m_services[typeof(SVsSolutionBuildManager).GUID] = ComObject.Wrap<IVsSolutionBuildManager>(new BuildManagerImpl(this));
        }

        /// <summary>
        /// riid is ignored: the IUnknown of the service is returned whatever interface is asked
        /// for, where a Visual Studio service provider hands out the requested interface.
        /// </summary>
        public int QueryService(ref Guid guidService, ref Guid riid, out IntPtr ppvObject)
        {
            ppvObject = IntPtr.Zero;
            object service;
            if (!m_services.TryGetValue(guidService, out service))
            {
                return VSConstants.E_NOINTERFACE;
            }
            ppvObject = Marshal.GetIUnknownForObject(service);
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Sites the package, as the IDE does when it loads it.
        /// </summary>
        public int LoadPackage(IVsPackage package)
        {
            return package.SetSite(this);
        }

        public void OpenSolution()
        {
            // Only OnAfterOpenSolution is raised, with fNewSolution 0; Visual Studio also raises
            // OnAfterOpenProject for each project of the solution.
            m_solutionSinks.ToList().ForEach(s => s.OnAfterOpenSolution(null, 0));
        }

        public void CloseSolution()
        {
            // Only OnAfterCloseSolution is raised, without the query, before-close and per-project
            // events that Visual Studio sends first.
            m_solutionSinks.ToList().ForEach(s => s.OnAfterCloseSolution(null));
        }

        /// <summary>
        /// Adds a project (a .csproj path) or a solution folder to the solution.
        /// </summary>
        public void AddProject(string project)
        {
            // No OnAfterOpenProject is raised, whereas Visual Studio raises it with fAdded set
            // when a project is added.
            m_solution.Items.Add(new ProjectImpl(project));
        }

        /// <summary>
        /// Removes the project with the given index from the solution.
        /// </summary>
        public void RemoveProject(int index)
        {
            ProjectImpl project = m_solution.Items[index];
            m_solutionSinks.ToList().ForEach(s => s.OnBeforeCloseProject(project.Hierarchy, 1));
            m_solution.Items.Remove(project);
        }

        public void Build()
        {
            // Nothing is built, and only UpdateSolution_Done is raised, always reporting success;
            // Visual Studio raises UpdateSolution_Begin and UpdateSolution_StartUpdate first.
            m_buildSinks.ToList().ForEach(s => s.UpdateSolution_Done(1, 1, 0));
        }

        /// <summary>
        /// Activates a window frame that shows the given document view.
        /// </summary>
        public void ActivateWindow(object docView)
        {
            var frame = ComObject.Wrap<IVsWindowFrame>(new FrameImpl(docView));
            IVsWindowFrame old = m_activeFrame;
            m_activeFrame = frame;
            m_selectionSinks.ToList().ForEach(s => s.OnElementValueChanged((uint)VSConstants.VSSELELEMID.SEID_WindowFrame, old, frame));
        }

        public class VsSolutionImpl
        {
            private readonly Shell m_shell;
            public VsSolutionImpl(Shell shell) { m_shell = shell; }

            /// <summary>
            /// There is no UnadviseSolutionEvents here, so a call to it reaches ComObject and fails
            /// with NotImplementedException, as do the other IVsSolution members that this class
            /// does not define.
            /// </summary>
            public int AdviseSolutionEvents(IVsSolutionEvents sink, out uint cookie)
            {
                m_shell.m_solutionSinks.Add(sink);
                cookie = (uint)m_shell.m_solutionSinks.Count;
                return VSConstants.S_OK;
            }

            public int GetProjectOfUniqueName(string uniqueName, out IVsHierarchy hierarchy)
            {
                ProjectImpl project = m_shell.m_solution.Items.FirstOrDefault(p => p.UniqueName == uniqueName);
                hierarchy = project?.Hierarchy;
                return project == null ? VSConstants.E_INVALIDARG : VSConstants.S_OK;
            }

            public int GetGuidOfProject(IVsHierarchy hierarchy, out Guid guid)
            {
                ProjectImpl project = m_shell.m_solution.Items.FirstOrDefault(p => ReferenceEquals(p.Hierarchy, hierarchy));
                guid = project == null ? Guid.Empty : project.Guid;
                return project == null ? VSConstants.E_INVALIDARG : VSConstants.S_OK;
            }
        }

        public class MonitorSelectionImpl
        {
            private readonly Shell m_shell;
            public MonitorSelectionImpl(Shell shell) { m_shell = shell; }

            public int AdviseSelectionEvents(IVsSelectionEvents sink, out uint cookie)
            {
                m_shell.m_selectionSinks.Add(sink);
                cookie = (uint)m_shell.m_selectionSinks.Count;
                return VSConstants.S_OK;
            }
        }

        public class BuildManagerImpl
        {
            private readonly Shell m_shell;
            public BuildManagerImpl(Shell shell) { m_shell = shell; }

            public int AdviseUpdateSolutionEvents(IVsUpdateSolutionEvents sink, out uint cookie)
            {
                m_shell.m_buildSinks.Add(sink);
                cookie = (uint)m_shell.m_buildSinks.Count;
                return VSConstants.S_OK;
            }
        }

        public class FrameImpl
        {
            private readonly object m_docView;
            public FrameImpl(object docView) { m_docView = docView; }

            public int GetProperty(int propid, out object value)
            {
                value = propid == (int)__VSFPROPID.VSFPROPID_DocView ? m_docView : null;
                return VSConstants.S_OK;
            }
        }
    }

    public class DteImpl
    {
        public DteImpl(Solution solution) { Solution = solution; }
        public Solution Solution { get; private set; }
    }

    public class SolutionImpl
    {
        public SolutionImpl(string fullName, IEnumerable<ProjectImpl> projects)
        {
            FullName = Path.GetFullPath(fullName);
            Items = projects.ToList();
            Projects = ComObject.Wrap<Projects>(new CollectionImpl(() => Items.Select(p => p.Project)));
        }

        public string FullName { get; private set; }
        public List<ProjectImpl> Items { get; private set; }
        public Projects Projects { get; private set; }
    }

    /// <summary>
    /// A collection of the solution (projects, project items).
    /// </summary>
    public class CollectionImpl
    {
        private readonly Func<IEnumerable> m_items;
        public CollectionImpl(Func<IEnumerable> items) { m_items = items; }

        public int Count { get { return m_items().Cast<object>().Count(); } }
        public IEnumerator GetEnumerator() { return m_items().GetEnumerator(); }
        /// <summary>
        /// Takes only a 1-based number; the EnvDTE collections also accept a name, which here fails
        /// in Convert.ToInt32.
        /// </summary>
        public object Item(object index) { return m_items().Cast<object>().ElementAt(Convert.ToInt32(index) - 1); }
    }

    /// <summary>
    /// A project read from its project file: AssemblyName, OutputPath, ProjectGuid and the items with
    /// an Include (an item with DependentUpon sits below the item it names).
    /// </summary>
    public class ProjectImpl
    {
        public ProjectImpl(string file)
        {
            Project = ComObject.Wrap<Project>(this);
            Hierarchy = ComObject.Wrap<IVsHierarchy>(new object());
            Guid = Guid.NewGuid();
            var items = new List<ProjectItemImpl>();
            if (!file.EndsWith("proj"))
            {
                Name = file;
                ProjectItems = ComObject.Wrap<ProjectItems>(new CollectionImpl(() => items.Select(i => i.Item)));
                return;
            }
            FullName = Path.GetFullPath(file);
            string dir = Path.GetDirectoryName(FullName);
            var xml = XElement.Load(FullName);
            Func<string, string> value = n => xml.Descendants().Where(e => e.Name.LocalName == n).Select(e => e.Value).FirstOrDefault();
            Name = Path.GetFileNameWithoutExtension(FullName);
            Guid = value("ProjectGuid") != null ? new Guid(value("ProjectGuid")) : Guid;
            Properties = Props("AssemblyName", value("AssemblyName") ?? Name);
            var config = new ConfigurationImpl { Properties = Props("OutputPath", (value("OutputPath") ?? "bin/Debug/").Replace('\\', '/')) };
            ConfigurationManager = ComObject.Wrap<ConfigurationManager>(config);
            // Items are listed flat, each named by its file name only, and kinds such as
            // ProjectReference are listed too; Visual Studio nests files below their folder items
            // and keeps references out of ProjectItems.
            var all = xml.Descendants().Where(e => e.Attribute("Include") != null && e.Name.LocalName != "Reference" && e.Name.LocalName != "PackageReference")
                .Select(e => new { Include = e.Attribute("Include").Value.Replace('\\', '/'), Parent = e.Elements().Where(c => c.Name.LocalName == "DependentUpon").Select(c => c.Value).FirstOrDefault() })
                .Select(e => new { e.Parent, Item = new ProjectItemImpl(Path.Combine(dir, e.Include)) }).ToList();
            foreach (var e in all.Where(e => e.Parent != null))
            {
                all.Select(p => p.Item).FirstOrDefault(p => p.Name == e.Parent)?.Children.Add(e.Item);
            }
            items.AddRange(all.Where(e => e.Parent == null).Select(e => e.Item));
            ProjectItems = ComObject.Wrap<ProjectItems>(new CollectionImpl(() => items.Select(i => i.Item)));
        }

        private static Properties Props(string name, string value)
        {
            var property = ComObject.Wrap<Property>(new PropertyImpl { Value = value });
            return ComObject.Wrap<Properties>(new PropertiesImpl(name, property));
        }

        public Project Project { get; private set; }
        public IVsHierarchy Hierarchy { get; private set; }
        public Guid Guid { get; private set; }
        public string Name { get; private set; }
        public string FullName { get; private set; }
        /// <summary>
        /// A full path here; Visual Studio's unique name for a project is its path relative to the
        /// solution's folder.
        /// </summary>
        public string UniqueName { get { return FullName ?? Name; } }
        public Properties Properties { get; private set; }
        public ConfigurationManager ConfigurationManager { get; private set; }
        public ProjectItems ProjectItems { get; private set; }
    }

    public class ConfigurationImpl
    {
        public Properties Properties { get; set; }
        public Configuration ActiveConfiguration { get { return ComObject.Wrap<Configuration>(this); } }
    }

    public class PropertiesImpl
    {
        private readonly string m_name;
        private readonly Property m_property;
        public PropertiesImpl(string name, Property property) { m_name = name; m_property = property; }

        public Property Item(object index)
        {
            if ((string)index != m_name)
            {
                throw new ArgumentException("No property " + index);
            }
            return m_property;
        }
    }

    public class PropertyImpl
    {
        public object Value { get; set; }
    }

    public class ProjectItemImpl
    {
        private readonly string m_path;

        public ProjectItemImpl(string path)
        {
            m_path = path;
            Item = ComObject.Wrap<ProjectItem>(this);
            Children = new List<ProjectItemImpl>();
            ProjectItems = ComObject.Wrap<ProjectItems>(new CollectionImpl(() => Children.Select(c => c.Item)));
            FileCodeModel = ComObject.Wrap<FileCodeModel>(new FileCodeModelImpl { Parent = Item });
        }

        public ProjectItem Item { get; private set; }
        public List<ProjectItemImpl> Children { get; private set; }
        public string Name { get { return Path.GetFileName(m_path); } }
        public ProjectItems ProjectItems { get; private set; }
        public FileCodeModel FileCodeModel { get; private set; }
        public string FileNames(short index) { return m_path; }
    }

    public class FileCodeModelImpl
    {
        public ProjectItem Parent { get; set; }
    }
}
