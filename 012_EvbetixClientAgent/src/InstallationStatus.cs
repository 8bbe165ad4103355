/*
 * States of an extension's deployment: to-do, running and done for install, upgrade and uninstall,
 * plus failures and a platform mismatch.
 */
namespace Evbetix.ClientAgent
{
    public enum InstallationStatus
    {
        ToInstall,
        Installing,
        Installed,
        ToUpgrade,
        Upgrading,
        Upgraded,
        ToUninstall,
        Uninstalling,
        Uninstalled,
        InstallationFailed,
        UpgradeFailed,
        UninstallationFailed,
        PlatformMismatched
    }
}
