/*
 * Upgrades an add-on by uninstalling the old copy, if there is one, and installing the new one,
 * writing the upgrade status itself. Create builds both helpers with status updates off, so their
 * failures arrive here as exceptions and end in a single UpgradeFailed.
 */
using System;
using Evbetix.Models;
using Evbetix.ClientAgent;
using Evbetix.ClientAgent.Model;

namespace Evbetix.ClientAgent.Service
{
    class ExtensionUpgrader
    {
        private static ILog logger = LogManager.Instance.GetLogger();

        private ExtensionUninstaller uninstaller;
        private ExtensionInstaller installer;

        public ExtensionUpgrader(ExtensionUninstaller uninstaller, ExtensionInstaller installer)
        {
            this.uninstaller = uninstaller;
            this.installer = installer;
        }

        public void Upgrade(InstalledAddOn addon, Extension ext)
        {
            OData.UpdateStatus(ext.ID, InstallationStatus.Upgrading);
            try
            {
                if (addon != null)
                {
                    // If uninstalling succeeds and installing then fails, the old add-on and its
                    // registration are already gone by the time UpgradeFailed is written.
                    uninstaller.Uninstall(addon);
                }
                installer.Install(ext);
                // Success is recorded as Installed, not Upgraded.
                OData.UpdateStatus(ext.ID, InstallationStatus.Installed);
            }
            catch (Exception exp)
            {
                logger.Error(exp.ToString());
                OData.UpdateStatus(ext.ID, InstallationStatus.UpgradeFailed);
            }
        }

        public static ExtensionUpgrader Create(ExtensionType type)
        {
            // Currently all the add-ons are considered as Lightweight add-ons
            ExtensionUninstaller uninstaller = new LightweightUninstaller(false);
            ExtensionInstaller installer = ExtensionInstallerFactory.Create(type, false);
            return new ExtensionUpgrader(uninstaller, installer);
        }
    }
}
