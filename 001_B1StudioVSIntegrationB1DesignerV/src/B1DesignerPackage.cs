using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using EnvDTE;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Project;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using B1Studio.Designer.FileManager;
using B1Studio.VSIntegration.B1DesignerVSPackage.Utilities;
using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

namespace B1Studio.VSIntegration.B1DesignerVSPackage
{
    /// <summary>
    /// The package that Visual Studio creates and sites: it registers the solution, selection and
    /// build listeners with the shell and starts the pipe to the running client. It implements
    /// IVsPackage itself, since the shell library's Package base needs WPF, which Mono lacks.
    /// </summary>
    [Guid("5F2B8A4C-3D1E-4B7A-9C6D-1E2F3A4B5C6D")]
    public sealed class B1DesignerPackage : IVsPackage, IServiceProvider
    {
        private IOleServiceProvider m_site;
        private B1SFileManagerEx m_fileManager;
        private readonly Dictionary<Type, ToolWindowPane> m_toolWindows = new Dictionary<Type, ToolWindowPane>();

        /// <summary>
        /// The sited package, for the helpers that run without one at hand.
        /// </summary>
        internal static B1DesignerPackage Instance { get; private set; }

        public int SetSite(IOleServiceProvider sp)
        {
            m_site = sp;
            if (sp != null)
            {
                Initialize();
            }
            return VSConstants.S_OK;
        }

        private void Initialize()
        {
            Instance = this;
            uint cookie;
            var solution = GetService(typeof(SVsSolution)) as IVsSolution;
            solution?.AdviseSolutionEvents(new B1SolutionEventListener(this), out cookie);
            solution?.AdviseSolutionEvents(new PipeStarter(this), out cookie);
            (GetService(typeof(SVsShellMonitorSelection)) as IVsMonitorSelection)?.AdviseSelectionEvents(
                new B1VSSelectionListener(new ServiceProvider(m_site), this), out cookie);
            (GetService(typeof(SVsSolutionBuildManager)) as IVsSolutionBuildManager)?.AdviseUpdateSolutionEvents(new BuildEventListener(this), out cookie);
            B1NamepipeHelper.StartNamepipe();
        }

        /// <summary>
        /// The open solution's package file (&lt;solution&gt;.b1s), loaded on first use; a solution without
        /// one has an empty package; null when no solution is open.
        /// </summary>
        public B1SFileManagerEx B1sFileManager
        {
            get
            {
                if (m_fileManager == null)
                {
                    string solution = (GetService(typeof(DTE)) as DTE)?.Solution?.FullName;
                    if (!string.IsNullOrEmpty(solution))
                    {
                        m_fileManager = new B1SFileManagerEx { B1sPackageName = Path.ChangeExtension(solution, ".b1s") };
                        m_fileManager.Initialize();
                    }
                }
                return m_fileManager;
            }
        }

        public void InvalidateB1SFileManager()
        {
            m_fileManager = null;
        }

        public ToolWindowPane FindToolWindow(Type toolWindowType, int id, bool create)
        {
            ToolWindowPane pane;
            if (!m_toolWindows.TryGetValue(toolWindowType, out pane) && create)
            {
                pane = m_toolWindows[toolWindowType] = (ToolWindowPane)Activator.CreateInstance(toolWindowType);
            }
            return pane;
        }

        public object GetService(Type serviceType)
        {
            if (m_site == null)
            {
                return null;
            }
            Guid service = serviceType.GUID;
            Guid unknown = VSConstants.IID_IUnknown;
            IntPtr pointer;
            if (m_site.QueryService(ref service, ref unknown, out pointer) != VSConstants.S_OK || pointer == IntPtr.Zero)
            {
                return null;
            }
            try
            {
                return Marshal.GetObjectForIUnknown(pointer);
            }
            finally
            {
                Marshal.Release(pointer);
            }
        }

        public int QueryClose(out int canClose)
        {
            canClose = 1;
            return VSConstants.S_OK;
        }

        public int Close()
        {
            m_site = null;
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Starts the pipe when a solution is opened: a package loaded on an empty solution has not started it.
        /// </summary>
        private sealed class PipeStarter : SolutionListener
        {
            public PipeStarter(IServiceProvider provider) : base(provider) { }

            public override int OnAfterOpenSolution(object reserved, int newSolution)
            {
                B1NamepipeHelper.StartNamepipe();
                return VSConstants.S_OK;
            }
        }

        public int GetAutomationObject(string propName, out object auto) { auto = null; return VSConstants.E_NOTIMPL; }
        public int CreateTool(ref Guid persistenceSlot) { return VSConstants.E_NOTIMPL; }
        public int ResetDefaults(uint flags) { return VSConstants.S_OK; }
        public int GetPropertyPage(ref Guid pageGuid, VSPROPSHEETPAGE[] pages) { return VSConstants.E_NOTIMPL; }
    }
}
