/*
 * Reads the installed add-on registry once, then walks the server's deployed extensions, asking
 * each one's status and acting on it. The registry read holds UpdateDaemon.SynchronizedRoot, so it
 * does not overlap other code that locks the same object, while the installers below run outside
 * that lock. Each extension is handled in its own try block, so one failure is logged and the
 * remaining extensions are still processed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Evbetix.ClientAgent.Model;
using Evbetix.Models;

namespace Evbetix.ClientAgent.Service
{
    /// <summary>
    /// Brings the extensions that the landscape server deploys to this machine into the state the server asks
    /// for: ToInstall installs, ToUpgrade replaces the registered add-on of that ID or name, ToUninstall removes it.
    /// </summary>
    class ExtensionDeployment
    {
        private static ILog logger = LogManager.Instance.GetLogger();

        public static void Run()
        {
            // The snapshot is taken before any change, so an add-on installed earlier in this loop
            // is not found by a later extension's lookup.
            List<InstalledAddOn> installed = GetInstalledAddOns();
            foreach (Extension ext in OData.GetDeployedExtensions())
            {
                try
                {
                    string status = OData.GetStatus(ext.ID);
                    // A null status skips the extension without logging anything.
                    if (status == null)
                    {
                        continue;
                    }

                    // Matches by ID or by name and takes the first such entry; addon is null when
                    // nothing matches, which the ToUninstall case checks.
                    InstalledAddOn addon = installed.Find(a => a.Common.ID == ext.ID || a.Name == ext.Name);
                    // Any other parsed status, such as Installed or a failure state, matches no
                    // case and does nothing.
                    switch (ExtensionStatus.Parse(status))
                    {
                        case InstallationStatus.ToInstall:
                            ExtensionInstallerFactory.Create(ext.ExtensionType).Install(ext);
                            break;
                        case InstallationStatus.ToUpgrade:
                            ExtensionUpgrader.Create(ext.ExtensionType).Upgrade(addon, ext);
                            break;
                        case InstallationStatus.ToUninstall:
                            if (addon != null)
                            {
                                new LightweightUninstaller().Uninstall(addon);
                            }
                            break;
                    }
                }
                catch (Exception exp)
                {
                    // string.Format uses the exception's ToString, so the message carries its
                    // type, text and stack trace, since ILog takes only a string.
                    logger.Error(string.Format("Deployment of extension {0} failed: {1}", ext.ID, exp));
                }
            }
        }

        private static List<InstalledAddOn> GetInstalledAddOns()
        {
            lock (UpdateDaemon.SynchronizedRoot)
            {
                // A missing registry file counts as no add-ons installed.
                if (!File.Exists(ExtensionRegistration.InstalledRegFile))
                {
                    return new List<InstalledAddOn>();
                }

                using (StreamReader reader = new StreamReader(ExtensionRegistration.InstalledRegFile))
                {
                    InstalledAddOnCollection collection = (InstalledAddOnCollection)new XmlSerializer(typeof(InstalledAddOnCollection)).Deserialize(reader);
                    // XmlSerializer leaves AddOns null when the file holds no AddOn element, hence
                    // the empty-list fallback.
                    return collection.AddOns ?? new List<InstalledAddOn>();
                }
            }
        }
    }
}
