namespace Evbetix.ClientAgent.Model
{
    /// <summary>
    /// An add-on installed from the landscape server, as kept in the local registration file.
    /// </summary>
    public class InstalledAddOn
    {
        public CommonData Common { get; set; }

        public string Name { get; set; }

        public string Version { get; set; }

        public string Namespace { get; set; }

        public string Path { get; set; }

        public string ExecutableFile { get; set; }

        public string ExecutableDir { get; set; }

        public string X64ExecutableFile { get; set; }

        public string X64ExecutableDir { get; set; }

        public ExtensionType Type { get; set; }

        public ExtensionPlatform Platform { get; set; }

        public string SchemaVersion { get; set; }
    }
}
