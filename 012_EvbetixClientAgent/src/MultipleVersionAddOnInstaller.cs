using System.IO;
using Evbetix.Models;

namespace Evbetix.ClientAgent
{
    /// <summary>
    /// Installs each version of a lightweight add-on in a folder of its own, so versions stand side by side.
    /// </summary>
    class MultipleVersionAddOnInstaller : LightweightAddOnInstaller
    {
        public MultipleVersionAddOnInstaller(bool updatingStatus)
            : base(updatingStatus)
        {
        }

        protected override string GetAddOnInstallationPath(Extension extension)
        {
            return Path.Combine(base.GetAddOnInstallationPath(extension), extension.Version);
        }
    }
}
