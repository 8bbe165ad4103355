namespace IssueRecorder.Properties {
    /// <summary>
    /// The program's texts (GlobalResources.resx).
    /// </summary>
    internal class GlobalResources {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (resourceMan == null) {
                    resourceMan = new global::System.Resources.ResourceManager("IssueRecorder.Properties.GlobalResources", typeof(GlobalResources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static string RemoveAttachmentMessage {
            get { return ResourceManager.GetString("RemoveAttachmentMessage"); }
        }
    }
}
