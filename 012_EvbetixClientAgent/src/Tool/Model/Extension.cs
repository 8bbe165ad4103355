/*
 * Holds the metadata of one add-on extension: its identity and vendor data, its executables, its
 * installer, upgrader and uninstaller programs with their signatures, parameters and parameter
 * files, plus silent-mode flags, estimated times, and property and file lists. It is a plain
 * container: every value comes in through one of two constructors. Afterwards only the validities,
 * the three property lists, the two file lists and the platform can be replaced. The first
 * constructor takes the platform as given; the second also fills a directory and a separate x64
 * executable, and derives the platform from which executables are present.
 */
using System;
using System.Collections.Generic;
using Ionic.Zip;
using System.IO;
using Evbetix.Logger;

namespace Tool.Model
{
    public class Extension
    {
        /// <summary>
        /// Both constructors set the name, unlike addonName, which only the second constructor
        /// fills.
        /// </summary>
        private string name;

        public string Name
        {
            get { return name; }
        }
        /// <summary>
        /// Objects built by the first constructor leave this null, because that constructor has no
        /// such parameter.
        /// </summary>
        private string addonName;

        public string AddonName
        {
            get { return addonName; }
        }
        private string version;

        public string Version
        {
            get { return version; }
        }
        private string vendor;

        public string Vendor
        {
            get { return vendor; }
        }

        /// <summary>
        /// Like the other identity strings, it is stored as given; nothing in this class checks or
        /// trims it.
        /// </summary>
        private string partnerNamespace;

        public string PartnerNamespace
        {
            get { return partnerNamespace; }
        }
        private string group;

        public string Group
        {
            get { return group; }
        }
        private string contactData;

        public string ContactData
        {
            get { return contactData; }
        }
        /// <summary>
        /// The type is kept as a raw string; nothing here parses it or ties it to the other fields.
        /// </summary>
        private string type;

        public string Type
        {
            get { return type; }
        }
        /// <summary>
        /// Both constructors store the mode unchanged, and no other member reads it.
        /// </summary>
        private Mode mode;

        public Mode Mode
        {
            get { return mode; }
        }
        /// <summary>
        /// The schema version is kept as text, so comparing versions is left to callers.
        /// </summary>
        private string schemaVersion;

        public string SchemaVersion
        {
            get { return schemaVersion; }
        }

        /// <summary>
        /// This is the 32-bit executable. In the second constructor, whether it is empty decides
        /// the platform together with x64AddonExecutable.
        /// </summary>
        private string addonExecutable;

        public string AddonExecutable
        {
            get { return addonExecutable; }
        }
        /// <summary>
        /// Each program field in this class has a signature partner like this one, stored as text
        /// and never checked here.
        /// </summary>
        private string addonExecutableSignature;

        public string AddonExecutableSignature
        {
            get { return addonExecutableSignature; }
        }

        /// <summary>
        /// Only the second constructor sets this field and the three x64 fields; the first leaves
        /// all four null.
        /// </summary>
        private string addonExecutableDir;

        public string AddonExecutableDir
        {
            get { return addonExecutableDir; }
        }

        /// <summary>
        /// On its own this field does not change the platform: with addonExecutable empty the
        /// result is "X", the same as when no executable is given.
        /// </summary>
        private string x64AddonExecutable;

        public string X64AddonExecutable
        {
            get { return x64AddonExecutable; }
        }

        private string x64AddonExecutableSignature;

        public string X64AddonExecutableSignature
        {
            get { return x64AddonExecutableSignature; }
        }

        /// <summary>
        /// The x64 directory is stored separately from addonExecutableDir, and nothing here checks
        /// that either exists.
        /// </summary>
        private string x64AddonExecutableDir;

        public string X64AddonExecutableDir
        {
            get { return x64AddonExecutableDir; }
        }


        /// <summary>
        /// The installer, upgrader and uninstaller each come as a group of five: program,
        /// signature, parameters, parameter file and that file's signature.
        /// </summary>
        private string installer;

        public string Installer
        {
            get { return installer; }
        }

        private string installerSignature;

        public string InstallerSignature
        {
            get { return installerSignature; }
        }

        /// <summary>
        /// In the second constructor the three installer parameter values come before installer and
        /// installerSignature, unlike in the first, so positional callers must follow each
        /// constructor's own order.
        /// </summary>
        private string installerParameters;

        public string InstallerParameters
        {
            get { return installerParameters; }
        }
        private string installerParamsFile;

        public string InstallerParamsFile
        {
            get { return installerParamsFile; }
        }
        private string installerParamsFileSignature;

        public string InstallerParamsFileSignature
        {
            get { return installerParamsFileSignature; }
        }

        /// <summary>
        /// The upgrader group mirrors the installer group field for field and keeps the same
        /// parameter order in both constructors.
        /// </summary>
        private string upgrader;

        public string Upgrader
        {
            get { return upgrader; }
        }
        private string upgraderSignature;

        public string UpgraderSignature
        {
            get { return upgraderSignature; }
        }

        private string upgraderParameters;

        public string UpgraderParameters
        {
            get { return upgraderParameters; }
        }
        private string upgraderParamsFile;

        public string UpgraderParamsFile
        {
            get { return upgraderParamsFile; }
        }
        private string upgraderParamsFileSignature;

        public string UpgraderParamsFileSignature
        {
            get { return upgraderParamsFileSignature; }
        }

        /// <summary>
        /// The uninstaller group also appears in the same order in both constructors.
        /// </summary>
        private string uninstaller;

        public string Uninstaller
        {
            get { return uninstaller; }
        }
        private string uninstallerSignature;

        public string UninstallerSignature
        {
            get { return uninstallerSignature; }
        }

        private string uninstallerParameters;

        public string UninstallerParameters
        {
            get { return uninstallerParameters; }
        }

        private string uninstallerParamsFile;

        public string UninstallerParamsFile
        {
            get { return uninstallerParamsFile; }
        }
        private string uninstallerParamsFileSignature;

        public string UninstallerParamsFileSignature
        {
            get { return uninstallerParamsFileSignature; }
        }

        /// <summary>
        /// Each silent flag is kept next to its program group and never derived from the parameter
        /// strings.
        /// </summary>
        private bool silentInstall;

        public bool SilentInstall
        {
            get { return silentInstall; }
        }
        private bool silentUpgrade;

        public bool SilentUpgrade
        {
            get { return silentUpgrade; }
        }
        private bool silentUninstall;

        public bool SilentUninstall
        {
            get { return silentUninstall; }
        }
        /// <summary>
        /// The estimated times carry no unit in this class and are stored as given; zero or
        /// negative values pass unchecked.
        /// </summary>
        private int installEstimatedTime;

        public int InstallEstimatedTime
        {
            get { return installEstimatedTime; }
        }
        private int upgradeEstimatedTime;

        public int UpgradeEstimatedTime
        {
            get { return upgradeEstimatedTime; }
        }
        private int uninstallEstimatedTime;

        public int UninstallEstimatedTime
        {
            get { return uninstallEstimatedTime; }
        }
        private bool autoAssign;

        public bool AutoAssign
        {
            get { return autoAssign; }
        }
        private bool visible;

        public bool Visible
        {
            get { return visible; }
        }
        /// <summary>
        /// Like multiVersion, this flag is stored as given and takes no part in choosing the
        /// platform.
        /// </summary>
        private bool selfUpgrade;
        public bool SelfUpgrade
        {
            get { return selfUpgrade; }
        }

        private bool multiVersion;
        public bool MultiVersion
        {
            get { return multiVersion; }
        }

        /// <summary>
        /// The caller's list references are stored as they are, so a later change made through
        /// either reference is seen by both; null is kept if passed.
        /// </summary>
        private List<Validity> validities;

        public List<Validity> Validities
        {
            get { return validities; }
            set { validities = value; }
        }

        private List<Property> repositoryProperties;

        /// <summary>
        /// Repository, deployment and assignment properties are three separate lists with the same
        /// element type; nothing merges them or checks them for duplicates.
        /// </summary>
        public List<Property> RepositoryProperties
        {
            get { return repositoryProperties; }
            set { repositoryProperties = value; }
        }
        
        private List<Property> deploymentProperties;

        public List<Property> DeploymentProperties
        {
            get { return deploymentProperties; }
            set { deploymentProperties = value; }
        }

        private List<Property> assignmentProperties;

        public List<Property> AssignmentProperties
        {
            get { return assignmentProperties; }
            set { assignmentProperties = value; }
        }

        private List<FileInfo> installationFiles;
        /// <summary>
        /// The installation and uninstallation file lists are independent; an empty or null list is
        /// stored as passed.
        /// </summary>
        public List<FileInfo> InstallationFiles
        {
            get { return installationFiles; }
            set { installationFiles = value; }
        }
        private List<FileInfo> uninstallationFiles;
        public List<FileInfo> UninstallationFiles
        {
            get { return uninstallationFiles; }
            set { uninstallationFiles = value; }
        }

        private  string platform;
        /// <summary>
        /// The platform is the only scalar with a setter: the first constructor stores it from its
        /// argument, the second computes it, and either value can be replaced afterwards.
        /// </summary>
        public string Platform
        {
            get { return platform; }
            set { platform = value; }
        }

        /// <summary>
        /// Leaves addonName, addonExecutableDir and the three x64 fields null, and takes the
        /// platform from the caller without checking it against the executables.
        /// </summary>
        public Extension(string name, string version, string vendor, string partnerNamespace, string contactData, string group, string type, string schemaVersion, Mode mode, string addonExecutable, string addonExecutableSignature, string installer, string installerSignature, string installerParameters, string installerParamsFile, string installerParamsFileSignature, string upgrader, string upgraderSignature, string upgraderParameters, string upgraderParamsFile, string upgraderParamsFileSignature, string uninstaller, string uninstallerSignature, string uninstallerParameters, string uninstallerParamsFile, string uninstallerParamsFileSignature, bool silentInstall, bool silentUpgrade, bool silentUninstall, int installEstimatedTime, int upgradeEstimatedTime, int uninstallEstimatedTime, bool autoAssign, bool visible, bool selfUpgrade, bool multiVersion, List<Validity> validities, List<Property> repositoryProperties, List<Property> deploymentProperties, List<Property> assignmentProperties, List<FileInfo> installationFiles, List<FileInfo> uninstallationFiles, string platform)
        {
            this.name = name;
            this.version = version;
            this.vendor = vendor;
            this.partnerNamespace = partnerNamespace;
            this.contactData = contactData;
            this.group = group;
            this.type = type;
            this.schemaVersion = schemaVersion;
            this.mode = mode;
            this.addonExecutable = addonExecutable;
            this.addonExecutableSignature = addonExecutableSignature;
            this.installer = installer;
            this.installerSignature = installerSignature;
            this.installerParameters = installerParameters;
            this.installerParamsFile = installerParamsFile;
            this.installerParamsFileSignature = installerParamsFileSignature;
            this.upgrader = upgrader;
            this.upgraderSignature = upgraderSignature;
            this.upgraderParameters = upgraderParameters;
            this.upgraderParamsFile = upgraderParamsFile;
            this.upgraderParamsFileSignature = upgraderParamsFileSignature;
            this.uninstaller = uninstaller;
            this.uninstallerSignature = uninstallerSignature;
            this.uninstallerParameters = uninstallerParameters;
            this.uninstallerParamsFile = uninstallerParamsFile;
            this.uninstallerParamsFileSignature = uninstallerParamsFileSignature;
            this.silentInstall = silentInstall;
            this.silentUpgrade = silentUpgrade;
            this.silentUninstall = silentUninstall;
            this.installEstimatedTime = installEstimatedTime;
            this.upgradeEstimatedTime = upgradeEstimatedTime;
            this.uninstallEstimatedTime = uninstallEstimatedTime;
            this.autoAssign = autoAssign;
            this.visible = visible;
            this.selfUpgrade = selfUpgrade;
            this.multiVersion = multiVersion;
            this.validities = validities;
            this.repositoryProperties = repositoryProperties;
            this.deploymentProperties = deploymentProperties;
            this.assignmentProperties = assignmentProperties;
            this.installationFiles = installationFiles;
            this.uninstallationFiles = uninstallationFiles;
            this.platform = platform;
        }

        /// <summary>
        /// This constructor has no platform parameter, so the assignments at the end write the
        /// field; every other argument is copied one to one.
        /// </summary>
        public Extension(string name, string addonName, string version, string vendor, string partnerNamespace, string contactData, string group, string type, string schemaVersion, Mode mode, string addonExecutable, string addonExecutableSignature, string addonExecutableDir, string x64AddonExecutable, string x64AddonExecutableSignature, string x64AddonExecutableDir, string installerParameters, string installerParamsFile, string installerParamsFileSignature, string installer, string installerSignature, string upgrader, string upgraderSignature, string upgraderParameters, string upgraderParamsFile, string upgraderParamsFileSignature, string uninstaller, string uninstallerSignature, string uninstallerParameters, string uninstallerParamsFile, string uninstallerParamsFileSignature, bool silentInstall, bool silentUpgrade, bool silentUninstall, int installEstimatedTime, int upgradeEstimatedTime, int uninstallEstimatedTime, bool autoAssign, bool visible, bool selfUpgrade, bool multiVersion, List<Validity> validities, List<Property> repositoryProperties, List<Property> deploymentProperties, List<Property> assignmentProperties, List<FileInfo> installationFiles, List<FileInfo> uninstallationFiles)
        {
            this.name = name;
            this.addonName = addonName;
            this.version = version;
            this.vendor = vendor;
            this.partnerNamespace = partnerNamespace;
            this.contactData = contactData;
            this.group = group;
            this.type = type;
            this.schemaVersion = schemaVersion;
            this.mode = mode;
            this.addonExecutable = addonExecutable;
            this.addonExecutableSignature = addonExecutableSignature;
            this.addonExecutableDir = addonExecutableDir;
            this.x64AddonExecutable = x64AddonExecutable;
            this.x64AddonExecutableSignature = x64AddonExecutableSignature;
            this.x64AddonExecutableDir = x64AddonExecutableDir;
            this.installer = installer;
            this.installerSignature = installerSignature;
            this.installerParameters = installerParameters;
            this.installerParamsFile = installerParamsFile;
            this.installerParamsFileSignature = installerParamsFileSignature;
            this.upgrader = upgrader;
            this.upgraderSignature = upgraderSignature;
            this.upgraderParameters = upgraderParameters;
            this.upgraderParamsFile = upgraderParamsFile;
            this.upgraderParamsFileSignature = upgraderParamsFileSignature;
            this.uninstaller = uninstaller;
            this.uninstallerSignature = uninstallerSignature;
            this.uninstallerParameters = uninstallerParameters;
            this.uninstallerParamsFile = uninstallerParamsFile;
            this.uninstallerParamsFileSignature = uninstallerParamsFileSignature;
            this.silentInstall = silentInstall;
            this.silentUpgrade = silentUpgrade;
            this.silentUninstall = silentUninstall;
            this.installEstimatedTime = installEstimatedTime;
            this.upgradeEstimatedTime = upgradeEstimatedTime;
            this.uninstallEstimatedTime = uninstallEstimatedTime;
            this.autoAssign = autoAssign;
            this.visible = visible;
            this.selfUpgrade = selfUpgrade;
            this.multiVersion = multiVersion;
            this.validities = validities;
            this.repositoryProperties = repositoryProperties;
            this.deploymentProperties = deploymentProperties;
            this.assignmentProperties = assignmentProperties;
            this.installationFiles = installationFiles;
            this.uninstallationFiles = uninstallationFiles;

            // IsNullOrEmpty treats "" like null. For example, "a.exe" with "b.exe" gives "A",
            // "a.exe" with "" gives "N", and "" with "b.exe" or two empty values fall through to
            // "X".
            if (!string.IsNullOrEmpty(addonExecutable) && !string.IsNullOrEmpty(x64AddonExecutable))
            {
                platform = "A";
                // The return keeps the final assignment below from overwriting the value just
                // chosen.
                return;
            }
            else if (!string.IsNullOrEmpty(addonExecutable))
            {
                platform = "N";
                return;
            }
            // This is reached whenever addonExecutable is null or empty, whatever
            // x64AddonExecutable holds.
            platform = "X";
        }
    }
}
