/*
 * Watches window-frame activation in the shell selection and keeps the designer outline window and
 * designer regions in step. When a frame loses activation and its document view is an EditorPane,
 * the outline window is invalidated unless its current designer editor window is a visible
 * B1DesignerEditor. When a frame gains activation and its view implements IB1StudioRegion, that
 * region is activated. Both checks run on the same change, old frame first.
 */
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Project;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace B1Studio.VSIntegration.B1DesignerVSPackage
{
    /// <summary>
    /// Listens to changes in the selection of the current UI hierarchy.
    /// </summary>
    public class B1VSSelectionListener : SelectionListener
    {
        #region ctors
        B1DesignerPackage _thisPackage;
        public B1VSSelectionListener(ServiceProvider serviceProviderParameter, B1DesignerPackage package)
            : base(serviceProviderParameter)
        {
            this._thisPackage = package;
        }
        #endregion

        #region overriden methods
        /// <summary>
        /// Defines an event handler for when a windowframe is activated.
        /// </summary>
        /// <param name="elementid">VSConstants.SEID_WindowFrame</param>
        /// <param name="varValueOld">Previous active windowframe</param>
        /// <param name="varValueNew">Current active windowframe</param>
        /// <returns>VSConstants.S_OK</returns>		
        public override int OnElementValueChanged(uint elementid, object varValueOld, object varValueNew)
        {

            // Other selection elements are ignored and still answer S_OK.
            if (elementid == (uint)VSConstants.VSSELELEMID.SEID_WindowFrame)
            {
                if (varValueOld is IVsWindowFrame)
                {
                    var oldWindowFrame = varValueOld as IVsWindowFrame;

                    object codeObject;
                    oldWindowFrame.GetProperty((int)__VSFPROPID.VSFPROPID_DocView, out codeObject);
                    // Passing true to FindToolWindow creates the outline window if it does not
                    // exist yet.
                    var dManager = (B1DesignerOutlineWindow)_thisPackage.FindToolWindow(typeof(B1DesignerOutlineWindow), 0, true);
                    if (codeObject is EditorPane && dManager != null)
                    {
                        var be = dManager.CurrentDesignerEditor.Window as B1DesignerEditor;
                        // be is null when the editor's window is not a B1DesignerEditor. In that
                        // case, or when it is hidden, the outline is cleared.
                        if (be == null || !be.Visible)
                        {
                            dManager.Invalidate();
                        }

                    }

                }

                if (varValueNew is IVsWindowFrame)
                {
                    var newWindowFrame = varValueNew as IVsWindowFrame;

                    object codeObject;
                    newWindowFrame.GetProperty((int)__VSFPROPID.VSFPROPID_DocView, out codeObject);
                    // Views that do not implement IB1StudioRegion are left as they are.
                    if (codeObject is IB1StudioRegion)
                    {
                        (codeObject as IB1StudioRegion).Activate();
                    }

                }
            }

            return VSConstants.S_OK;
        }
        #endregion
    }
}
