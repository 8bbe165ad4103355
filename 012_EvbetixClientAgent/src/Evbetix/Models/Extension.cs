/*
 * Holds one extension's catalogue data and the fields read from its registration (.ard) file. Type
 * and platform can be set from text or numeric codes through ExtensionTypes and
 * ExtensionPlatforms. LoadDataFromRegisterationFile fills the namespace, executable and platform
 * fields from the first .ard file in the Path directory, and it chooses the parser by extension
 * type and schema version. ExtensionInstaller does similar parsing on its own, so changes to
 * either path may need matching changes in the other.
 */
using System;
using System.IO;
using Tool;
using Tool.Version;
using Tool.Parser;

namespace Evbetix.Models
{
    class Extension
    {
        private int id;
        private string name;
        private string vendor;
        private string version;
        private string path;
        private string @namespace;
        private string executableFile;
        private string executableDir;
        private string x64ExecutableFile;
        private string x64ExecutableDir;
        private ClientAgent.ExtensionType extensionType;
        /// <summary>
        /// Starts as Unknown so that LoadDataFromRegisterationFile can tell that no platform was
        /// set yet and take it from the .ard file.
        /// </summary>
        private ClientAgent.ExtensionPlatform extensionPlatform = ClientAgent.ExtensionPlatform.Unknown;
        private string schemaVersion;

        public int ID
        {
            get { return id; }
            set { id = value;}
        }
        
        public string Name
        {
            get { return name; }
            set { name = value;}
        }
        
        public string Vendor
        {
            get { return vendor; }
            set { vendor = value;}
        }
        
        public string Version
        {
            get { return version; }
            set { version = value;}
        }
        
        public string Path
        {
            get { return path; }
            set { path = value;}
        }
        
        public string Namespace
        {
            get { return @namespace; }
            set { @namespace = value;}
        }
        
        public string ExecutableFile
        {
            get { return executableFile; }
            set { executableFile = value;}
        }
        
        public string ExecutableDir
        {
            get { return executableDir; }
            set { executableDir = value; }
        }
        
        public string X64ExecutableFile
        {
            get { return x64ExecutableFile; }
            set { x64ExecutableFile = value; }
        }
        
        public string X64ExecutableDir
        {
            get { return x64ExecutableDir; }
            set { x64ExecutableDir = value; }
        }
        
        public ClientAgent.ExtensionType ExtensionType
        {
            get { return extensionType; }
            set { extensionType = value; }
        }

        /// <summary>
        /// Set the value of type
        /// </summary>
        /// <param name="type">The string value used to set the type.  </param>
        public void SetType(string type)
        {
            // ExtensionTypes.Parse throws ArgumentOutOfRangeException for text or numbers it does
            // not know, so on bad input the type keeps its old value.
            extensionType = ClientAgent.ExtensionTypes.Parse(type);
        }

        public ClientAgent.ExtensionPlatform ExtensionPlatform
        {
            get { return extensionPlatform; }
            set { extensionPlatform = value; }
        }

        public void SetPlatform(string platform)
        {
            // Unlike SetType, this never throws: unknown text or numbers become
            // ExtensionPlatform.Unknown.
            extensionPlatform = ClientAgent.ExtensionPlatforms.Parse(platform);
        }

        public string SchemaVersion
        {
            get { return schemaVersion; }
            set { schemaVersion = value; }
        }
        
        public bool LoadDataFromRegisterationFile()
        {
            // Path must already be an existing directory; a .zip package is not unpacked here,
            // unlike in ExtensionInstaller.GetArdFile.
            if (Path == null || Directory.Exists(Path) == false)
            {
                return false;
            }

            // Get ard file
            string[] ardFiles = Directory.GetFiles(Path, "*.ard");
            // Only the top level of Path is searched, and only the first listed .ard file is used
            // when there are several.
            if (ardFiles.Length > 0)
            {
                try
                {
                    ArdParser ardParser;
                    // Because && binds tighter than ||, NewArdParser is chosen when the type is
                    // not TraditionalAddOn and the schema version is empty, or, for any type, when
                    // VersionUtility.compareVersion(schemaVersion, "3.0") returns zero or more. A
                    // TraditionalAddOn with an empty schema version therefore falls through to the
                    // compareVersion test.
                    if (extensionType != ClientAgent.ExtensionType.TraditionalAddOn && schemaVersion == "" || 0 <= VersionUtility.compareVersion(schemaVersion, "3.0"))
                    {
                        ardParser = new NewArdParser();
                    }
                    else
                    {
                        ardParser = new ArdParser();
                    }

                    Tool.Model.Extension e = ardParser.parse(ardFiles[0], true);

                    Namespace = e.PartnerNamespace;
                    ExecutableFile = e.AddonExecutable;
                    ExecutableDir = e.AddonExecutableDir;
                    X64ExecutableFile = e.X64AddonExecutable;
                    X64ExecutableDir = e.X64AddonExecutableDir;
                    // A platform set earlier, for example through SetPlatform, wins; the .ard
                    // value is used only while the platform is still Unknown.
                    if (string.IsNullOrEmpty(extensionPlatform.ToString()) || extensionPlatform == ClientAgent.ExtensionPlatform.Unknown)
                    {
                        extensionPlatform = ClientAgent.ExtensionPlatforms.Parse(e.Platform);
                    }

                    return true;
                }
                catch (Exception exp)
                {
                    // Parser errors are logged and swallowed, so the caller sees only false.
                    LogManager.Instance.GetLogger().Error(exp.ToString());
                }
            }

            return false;
        }
    }
}
