/*
 * Installs traditional add-ons: the shared install flow runs unchanged, but InstallInternal copies
 * nothing and returns a null installation path.
 */
using Evbetix.Models;

namespace Evbetix.ClientAgent
{
    class CompatibleAddOnInstaller : ExtensionInstaller
    {
        public CompatibleAddOnInstaller() : this(true)
        { }

        public CompatibleAddOnInstaller(bool updatingStatus) : base(updatingStatus)
        { }

        protected override string InstallInternal(Extension extension)
        {
            return null;
        }
    }
}
