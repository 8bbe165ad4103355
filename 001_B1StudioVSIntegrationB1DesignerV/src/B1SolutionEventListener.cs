/*
 * Reacts to solution and project lifecycle events for the package. Opening a solution converts its
 * files through B1sFileHelper. Closing it invalidates the package's B1S file manager. Closing a
 * project that is being removed deletes that project's Add-on entry, keyed by its GUID, from the
 * file manager.
 */
using System;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Project;
using Microsoft.VisualStudio.Shell.Interop;
using B1Studio.VSIntegration.B1DesignerVSPackage.Utilities;

namespace B1Studio.VSIntegration.B1DesignerVSPackage
{
    class B1SolutionEventListener : SolutionListener
    {
        B1DesignerPackage _package;
        public B1SolutionEventListener(IServiceProvider serviceProviderParameter)
            : base(serviceProviderParameter)
        {
            _package = serviceProviderParameter as B1DesignerPackage;
        }

        public override int OnAfterOpenSolution(object pUnkReserved, int fNewSolution)
        {
            B1sFileHelper.ConvertIntoNoB1sVersion(_package);
            return VSConstants.S_OK;
        }

        public override int OnAfterCloseSolution(object reserved)
        {
            this._package.InvalidateB1SFileManager();
            return base.OnAfterCloseSolution(reserved);
        }

        public override int OnBeforeCloseProject(IVsHierarchy hierarchy, int removed)
        {
            // removed is nonzero when the project is taken out of the solution, not when it closes
            // along with the solution, so only removals delete the entry.
            if (removed != 0)
            {
                Guid guid = VSProject.GetProjectGuid(_package, hierarchy);
                // Format "B" writes the GUID in braces with hyphens, the key form used for the
                // file manager here.
                string projectGuid = guid.ToString("B");
                _package.B1sFileManager.DeleteProject(projectGuid, "Add-on");
            }

            return base.OnBeforeCloseProject(hierarchy, removed);
        }
    }
}
