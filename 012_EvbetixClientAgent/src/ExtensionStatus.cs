/*
 * Translates installation statuses between InstallationStatus values and their text names, which
 * are identical to the enum member names. Parse and ToString are exact inverses over the thirteen
 * statuses, and both throw ArgumentOutOfRangeException on anything else rather than guess.
 */
using System;

namespace Evbetix.ClientAgent
{
    class ExtensionStatus
    {
        #region statuses

        /// <summary>
        /// The installer, uninstaller and upgrader classes write the -ing states while work runs,
        /// and Installed, Uninstalled or a Failed state when it ends. PlatformMismatched is written
        /// instead of InstallationFailed when an installer rejects the binary for the client's
        /// bitness.
        /// </summary>
        public const string ToInstall = "ToInstall";
        public const string Installing = "Installing";
        public const string Installed = "Installed";
        public const string ToUpgrade = "ToUpgrade";
        public const string Upgrading = "Upgrading";
        public const string Upgraded = "Upgraded";
        public const string ToUninstall = "ToUninstall";
        public const string Uninstalling = "Uninstalling";
        public const string Uninstalled = "Uninstalled";
        public const string InstallationFailed = "InstallationFailed";
        public const string UpgradeFailed = "UpgradeFailed";
        public const string UninstallationFailed = "UninstallationFailed";
        public const string PlatformMismatched = "PlatformMismatched";

        #endregion

        /// <summary>
        /// Matching is exact and case-sensitive: "installed", null, or any name not listed above
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public static InstallationStatus Parse(string value)
        {
            switch (value)
            {
                case ToInstall:
                    return InstallationStatus.ToInstall;
                case Installing:
                    return InstallationStatus.Installing;
                case Installed:
                    return InstallationStatus.Installed;
                case ToUpgrade:
                    return InstallationStatus.ToUpgrade;
                case Upgrading:
                    return InstallationStatus.Upgrading;
                case Upgraded:
                    return InstallationStatus.Upgraded;
                case ToUninstall:
                    return InstallationStatus.ToUninstall;
                case Uninstalling:
                    return InstallationStatus.Uninstalling;
                case Uninstalled:
                    return InstallationStatus.Uninstalled;
                case InstallationFailed:
                    return InstallationStatus.InstallationFailed;
                case UpgradeFailed:
                    return InstallationStatus.UpgradeFailed;
                case UninstallationFailed:
                    return InstallationStatus.UninstallationFailed;
                case PlatformMismatched:
                    return InstallationStatus.PlatformMismatched;
                default:
                    throw new ArgumentOutOfRangeException("value");
            }
        }

        /// <summary>
        /// Each result equals the member's name, so for any listed status it matches the enum's own
        /// ToString output. An unlisted value, for example a cast integer, throws.
        /// </summary>
        public static string ToString(InstallationStatus status)
        {
            switch (status)
            {
                case InstallationStatus.ToInstall:
                    return ToInstall;
                case InstallationStatus.Installing:
                    return Installing;
                case InstallationStatus.Installed:
                    return Installed;
                case InstallationStatus.ToUpgrade:
                    return ToUpgrade;
                case InstallationStatus.Upgrading:
                    return Upgrading;
                case InstallationStatus.Upgraded:
                    return Upgraded;
                case InstallationStatus.ToUninstall:
                    return ToUninstall;
                case InstallationStatus.Uninstalling:
                    return Uninstalling;
                case InstallationStatus.Uninstalled:
                    return Uninstalled;
                case InstallationStatus.InstallationFailed:
                    return InstallationFailed;
                case InstallationStatus.UpgradeFailed:
                    return UpgradeFailed;
                case InstallationStatus.UninstallationFailed:
                    return UninstallationFailed;
                case InstallationStatus.PlatformMismatched:
                    return PlatformMismatched;
                default:
                    throw new ArgumentOutOfRangeException("status");
            }
        }
    }
}
