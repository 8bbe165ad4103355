// Stand-in for the listeners of the source-only Visual Studio project library (Microsoft.VisualStudio.Project).
using System;
using Microsoft.VisualStudio.Shell.Interop;
using ShellServiceProvider = Microsoft.VisualStudio.Shell.ServiceProvider;

namespace Microsoft.VisualStudio.Project
{
    /// <summary>
    /// Receives the solution's events (IVsSolutionEvents) once advised to IVsSolution.
    /// </summary>
    public abstract class SolutionListener : IVsSolutionEvents
    {
        /// <summary>
        /// Only stores the provider. The library's SolutionListener fetches IVsSolution in its
        /// constructor and advises itself in Init, but nothing here subscribes, so events arrive
        /// only once a caller advises this listener itself.
        /// </summary>
        protected SolutionListener(IServiceProvider serviceProvider)
        {
            ServiceProvider = serviceProvider;
        }

        protected IServiceProvider ServiceProvider { get; private set; }

        public virtual int OnAfterOpenProject(IVsHierarchy hierarchy, int added) { return VSConstants.S_OK; }
        public virtual int OnQueryCloseProject(IVsHierarchy hierarchy, int removing, ref int cancel) { return VSConstants.S_OK; }
        public virtual int OnBeforeCloseProject(IVsHierarchy hierarchy, int removed) { return VSConstants.S_OK; }
        public virtual int OnAfterLoadProject(IVsHierarchy stubHierarchy, IVsHierarchy realHierarchy) { return VSConstants.S_OK; }
        public virtual int OnQueryUnloadProject(IVsHierarchy realHierarchy, ref int cancel) { return VSConstants.S_OK; }
        public virtual int OnBeforeUnloadProject(IVsHierarchy realHierarchy, IVsHierarchy stubHierarchy) { return VSConstants.S_OK; }
        public virtual int OnAfterOpenSolution(object reserved, int newSolution) { return VSConstants.S_OK; }
        public virtual int OnQueryCloseSolution(object reserved, ref int cancel) { return VSConstants.S_OK; }
        public virtual int OnBeforeCloseSolution(object reserved) { return VSConstants.S_OK; }
        public virtual int OnAfterCloseSolution(object reserved) { return VSConstants.S_OK; }
    }

    /// <summary>
    /// Receives the shell's selection events (IVsSelectionEvents) once advised to IVsMonitorSelection.
    /// </summary>
    public abstract class SelectionListener : IVsSelectionEvents
    {
        /// <summary>
        /// Likewise, IVsMonitorSelection is neither fetched nor advised here.
        /// </summary>
        protected SelectionListener(ShellServiceProvider serviceProvider)
        {
            ServiceProvider = serviceProvider;
        }

        protected ShellServiceProvider ServiceProvider { get; private set; }

        public virtual int OnCmdUIContextChanged(uint cmdUICookie, int active) { return VSConstants.S_OK; }
        public virtual int OnElementValueChanged(uint elementid, object varValueOld, object varValueNew) { return VSConstants.S_OK; }
        public virtual int OnSelectionChanged(IVsHierarchy oldHierarchy, uint oldItemid, IVsMultiItemSelect oldMis, ISelectionContainer oldSc,
                                              IVsHierarchy newHierarchy, uint newItemid, IVsMultiItemSelect newMis, ISelectionContainer newSc)
        { return VSConstants.S_OK; }
    }

    /// <summary>
    /// Receives the solution build's events (IVsUpdateSolutionEvents) once advised to IVsSolutionBuildManager.
    /// </summary>
    public abstract class UpdateSolutionEventsListener : IVsUpdateSolutionEvents
    {
        /// <summary>
        /// The library's listener advises itself to the solution build manager when it is
        /// constructed; this one is never advised here.
        /// </summary>
        protected UpdateSolutionEventsListener(IServiceProvider serviceProvider)
        {
            ServiceProvider = serviceProvider;
        }

        protected IServiceProvider ServiceProvider { get; private set; }

        public virtual int UpdateSolution_Begin(ref int cancelUpdate) { return VSConstants.S_OK; }
        public virtual int UpdateSolution_Done(int succeeded, int modified, int cancelCommand) { return VSConstants.S_OK; }
        public virtual int UpdateSolution_StartUpdate(ref int cancelUpdate) { return VSConstants.S_OK; }
        public virtual int UpdateSolution_Cancel() { return VSConstants.S_OK; }
        public virtual int OnActiveProjectCfgChange(IVsHierarchy hierarchy) { return VSConstants.S_OK; }
    }
}
