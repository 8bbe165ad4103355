/*
 * Maps an extension type to its installer, and the one-argument overload turns status updates on.
 * Only the three add-on types are handled; any other type, such as XApp or EVBETIXScript, makes
 * Create throw a plain Exception.
 */
using System;

namespace Evbetix.ClientAgent
{
    class ExtensionInstallerFactory
    {
        public static ExtensionInstaller Create(ExtensionType type)
        {
            return Create(type, true);
        }

        public static ExtensionInstaller Create(ExtensionType type, bool updatingStatus)
        {
            switch (type)
            {
            case ExtensionType.TraditionalAddOn:
                return new CompatibleAddOnInstaller(updatingStatus);
            case ExtensionType.LightweightAddOn:
                return new LightweightAddOnInstaller(updatingStatus);
            case ExtensionType.MultipleVersionAddOn:
                return new MultipleVersionAddOnInstaller(updatingStatus);
            default:
                throw new Exception();
            }
        }
    }
}
