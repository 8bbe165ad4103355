/*
 * Uninstalls a lightweight add-on synchronously by deleting its installation folder and everything
 * in it. Result 0 is set only when the folder existed and was deleted. A failed delete becomes
 * Result 600 with the exception text.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace Evbetix.ClientAgent
{
    public class UnInstallLWAddonOperation : SynchronousUpdateOperation
    {
        private string installationPath;

        public UnInstallLWAddonOperation(List<string> parameters)
        {
            installationPath = parameters[0];
        }

        protected override void Do()
        {
            try
            {
                if (Directory.Exists(installationPath))
                {
                    Directory.Delete(installationPath, true);
                    Result = 0;
                    Description = "B1 Light weight addon uninstalled successfully";
                }
            }
            catch (Exception e)
            {
                Result = 600;
                Description = e.Message;
                return;
            }
            
            
        }
    }
}
