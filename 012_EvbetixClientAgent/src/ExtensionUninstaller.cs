/*
 * Defines the shared steps for removing an installed add-on. The subclass's UninstallInternal runs
 * first, and only after it succeeds is the registration entry removed and Uninstalled reported. On
 * any failure with status updates on, the status becomes UninstallationFailed and the exception is
 * swallowed; otherwise the exception is rethrown.
 */
using System.Collections.Generic;

namespace Evbetix.ClientAgent
{
    abstract class ExtensionUninstaller
    {
        private bool updatingStatus;

        public ExtensionUninstaller(bool updatingStatus)
        {
            this.updatingStatus = updatingStatus;
        }

        public virtual void Uninstall(Model.InstalledAddOn addon)
        {
            if (updatingStatus)
            {
                OData.UpdateStatus(addon.Common.ID, InstallationStatus.Uninstalling);
            }
            try
            {
                UninstallInternal(addon);
                // Remove registration info
                ExtensionRegistration.Remove(addon.Common.ID);
                if (updatingStatus)
                {
                    OData.UpdateStatus(addon.Common.ID, InstallationStatus.Uninstalled);
                }
            }
            catch
            {
                if (updatingStatus)
                {
                    OData.UpdateStatus(addon.Common.ID, InstallationStatus.UninstallationFailed);
                }
                else
                {
                    // A bare throw keeps the original stack trace, which ExtensionUpgrader logs.
                    throw;
                }
            }
        }

        protected abstract void UninstallInternal(Model.InstalledAddOn addon);
    }
}
