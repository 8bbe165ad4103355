/*
 * Starts named-pipe listening by registering NamedPipeHandler's message handler with B1SysForm.
 * Nothing starts while the current solution is empty, so a later call can still start it. Once
 * started, further calls return at once.
 */
using System.Windows.Forms;
using B1Studio.Designer.B1SysForm;
using B1Studio.Designer.FormPackage;
using  B1Studio.Common.Logging;
using B1Studio.Designer.FileManager;
using B1Studio.Designer.MessageDispatcher;
using B1Studio.Designer.Core;
using B1Studio.Designer.Framework.ToolBox;
using B1Studio.Designer.UI;

namespace B1Studio.VSIntegration.B1DesignerVSPackage.Utilities
{
    static class B1NamepipeHelper
    {
        /// <summary>
        /// Static and set only after BeginPipeListeningB1 returns; it is never cleared here.
        /// </summary>
        static bool namePipeStarted;        

        internal static void StartNamepipe()
        {
            if (namePipeStarted)
            {
                return;
            }
            if (ProjectItemGenerator.IsCurSolutionEmpty())
            {
                return;
            }
           
            B1Studio.Common.B1Connection.B1PipeMessageHandler callback = NamedPipeHandler.B1PipeMessageHandler;
            B1SysForm.BeginPipeListeningB1(callback);
            namePipeStarted = true;
        }      
    }
}
