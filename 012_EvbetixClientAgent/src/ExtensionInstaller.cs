/*
 * Defines the shared steps for installing one extension. Install reports the status, checks that
 * the registration (.ard) file parses, hands off to the subclass's InstallInternal, and finally
 * records the installed add-on. GetExtensionModel parses the .ard file once, first unpacking a
 * .zip package into a fresh temp folder if needed. It then writes the namespace, executable fields
 * and Path back onto the Extension, so subclasses should read those fields only after it has run.
 * With updatingStatus true, outcomes go to OData and failures end quietly; with it false, failures
 * surface as exceptions.
 */
using System;
using Evbetix.Models;
using System.IO;
using Ionic.Zip;

namespace Evbetix.ClientAgent
{
    abstract class ExtensionInstaller
    {
        private static ILog logger = LogManager.Instance.GetLogger();

        /// <summary>
        /// Cache for the parsed .ard model; once it is set, GetExtensionModel returns it for any
        /// Extension passed in, so one instance serves one extension.
        /// </summary>
        private Tool.Model.Extension ext;
        private bool updatingStatus;

        public ExtensionInstaller(bool updatingStatus)
        {
            this.updatingStatus = updatingStatus;
        }

        public virtual void Install(Extension extension)
        {
            if (updatingStatus)
            {
                OData.UpdateStatus(extension.ID, InstallationStatus.Installing);
            }

            string installationPath = null;
            try
            {
                if (!ParseRegisterationFile(extension))
                {
                    // With status updates on, a parse failure is only reported; otherwise it
                    // becomes an exception that the catch below logs and rethrows.
                    if (updatingStatus)
                    {
                        OData.UpdateStatus(extension.ID, InstallationStatus.InstallationFailed);
                        return;
                    }

                    throw new Exception("Parsing ard file failed.");
                }

                installationPath = InstallInternal(extension);
            }
            catch (Exception exp)
            {
                logger.Error(exp.ToString());
                if (updatingStatus)
                {
                    // Subclasses signal a platform mismatch by throwing an Exception whose message
                    // is exactly the status name, so this text match must stay in step with the
                    // throw in LightweightAddOnInstaller.
                    if (exp.Message == InstallationStatus.PlatformMismatched.ToString())
                    {
                        OData.UpdateStatus(extension.ID, InstallationStatus.PlatformMismatched);
                    }
                    else
                    {
                        OData.UpdateStatus(extension.ID, InstallationStatus.InstallationFailed);
                    }

                    return;
                }

                // The exception is rethrown unchanged when status updates are off, so a caller
                // such as ExtensionUpgrader can report its own status.
                throw;
            }

            if (updatingStatus)
            {
                // Installed is reported before registration, so the reported status stays
                // Installed even if registration throws.
                OData.UpdateStatus(extension.ID, InstallationStatus.Installed);
            }

            // Register the add-on
            // The registration of the add-on ISN'T a key action to installation. If registeration
            // fails, it won't affect the add-on.
            try
            {
                Model.InstalledAddOn addon = CreateAddOn(extension);
                addon.Path = installationPath;
                ExtensionRegistration.Register(addon);
            }
            catch
            { }
        }

        protected abstract string InstallInternal(Extension extension);

        private bool ParseRegisterationFile(Extension extension)
        {
            if (GetExtensionModel(extension) == null)
            {
                return false;
            }

            return true;
        }

        protected string GetCommonFolderPath(Extension extension)
        {
            // Gives <client folder>\AddOns\<Namespace>\Common, where the client folder is the
            // directory of the path returned by B1Client.GetB1ClientInstalledFullPath_OD.
            // Namespace must already be filled in by GetExtensionModel.
            string path = Path.GetDirectoryName(B1Client.GetB1ClientInstalledFullPath_OD());
            path = Path.Combine(path, "AddOns");
            path = Path.Combine(path, extension.Namespace);
            path = Path.Combine(path, "Common");
            return path;
        }

        protected Tool.Model.Extension GetExtensionModel(Extension extension)
        {
            if (ext == null)
            {
                string ardFile = GetArdFile(extension.Path);
                if (ardFile == null)
                {
                    logger.Error("Ard file does not exist");
                    return null;
                }
                
                try
                {
                    Tool.Parser.ArdParser ardParser;

                    // An empty schema version, or one for which compareVersion against "3.0"
                    // returns zero or more, selects NewArdParser. The extension type plays no part
                    // here, unlike in Extension.LoadDataFromRegisterationFile.
                    if (extension.SchemaVersion == "" || 0 <= Tool.Version.VersionUtility.compareVersion(extension.SchemaVersion, "3.0"))
                    {
                        ardParser = new Tool.Parser.NewArdParser();
                    }
                    else
                    {
                        ardParser = new Tool.Parser.ArdParser();
                    }

                    Tool.Model.Extension result = ardParser.parse(ardFile, true);
                    extension.Namespace = result.PartnerNamespace;
                    extension.ExecutableFile = result.AddonExecutable;
                    extension.ExecutableDir = result.AddonExecutableDir;
                    extension.X64ExecutableFile = result.X64AddonExecutable;
                    extension.X64ExecutableDir = result.X64AddonExecutableDir;
                    // Path is repointed to the folder that holds the .ard file; for a .zip package
                    // this is the temp extraction folder, so later copying reads the unpacked
                    // files.
                    extension.Path = Path.GetDirectoryName(ardFile);

                    ext = result;
                }
                catch (Exception exp)
                {
                    logger.Error("Failed to parse ard file");
                    logger.Error(exp.ToString());
                    return null;
                }
            }

            return ext;
        }

        private string GetArdFile(string path)
        {
            string[] files;
            // A path that is an existing file ending in .zip (in any case) is treated as a
            // package; anything else is searched as a directory.
            if (File.Exists(path)
                && path.EndsWith(".zip", StringComparison.InvariantCultureIgnoreCase))
            {
                // extract the binary after package transporting. 
                ZipFile zipFile = new ZipFile(path);

                // GetRandomFileName gives a new name, so each call extracts into a separate folder
                // under the temp path, and that folder is not removed here.
                string tempFileName = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                // The root gets a trailing separator so that a sibling such as "abc2" does not
                // pass a prefix check against "abc".
                string extractRoot = Path.GetFullPath(tempFileName).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                foreach (ZipEntry entry in zipFile)
                {
                    // Every entry is resolved to a full path and checked before anything is
                    // extracted. An entry such as "..\x.dll" resolves outside the root and aborts
                    // the whole package with an IOException.
                    string entryPath = Path.GetFullPath(Path.Combine(tempFileName, entry.FileName));
                    if (!entryPath.StartsWith(extractRoot, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new IOException("Package entry '" + entry.FileName + "' is outside the extraction folder.");
                    }
                }

                zipFile.ExtractAll(tempFileName);

                // Only the top level of the extracted folder is searched, so the .ard file must
                // sit at the package root.
                files = Directory.GetFiles(tempFileName, "*.ard");
                if (files.Length <= 0)
                {
                    return null;
                }
            }
            else
            {
                files = Directory.GetFiles(path, "*.ard");
                if (files.Length <= 0)
                {
                    return null;
                }
            }

            return files[0];
        }

        private Model.InstalledAddOn CreateAddOn(Extension extension)
        {
            Model.InstalledAddOn addon = new Model.InstalledAddOn();
            addon.Common = new Model.CommonData();
            addon.Common.ID = extension.ID;
            addon.Name = extension.Name;
            addon.Version = extension.Version;
            addon.ExecutableFile = extension.ExecutableFile;
            addon.ExecutableDir = extension.ExecutableDir;
            addon.Namespace = extension.Namespace;
            addon.Type = extension.ExtensionType;
            addon.X64ExecutableFile = extension.X64ExecutableFile;
            addon.X64ExecutableDir = extension.X64ExecutableDir;
            addon.Platform = extension.ExtensionPlatform;
            addon.SchemaVersion = extension.SchemaVersion;
            return addon;
        }
    }
}
