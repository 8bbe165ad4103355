/*
 * Reads typed settings from the running program's XML configuration by building an XPath query for
 * one named setting and returning the text of its value node. Each property picks the
 * application-scope or user-scope template. The private lookup puts the setting name into that
 * template, loads the file and runs the query. Typed properties then parse the text with Convert,
 * so malformed text throws from the property getter.
 */
using System;

namespace IXRENOR.EVBETIX
{
    /// <summary>
    /// Every property reads the program's .config file from disk on each access, so no
    /// value is cached and edits to the file show up on the next read.
    /// </summary>
    internal static class Settings
    {
        /// <summary>
        /// The ### placeholder takes the setting name, so "UseLogo" gives
        /// setting[attribute::name='UseLogo']/value under this section.
        /// </summary>
        private const string PathApplicationSettingsTemplate = @"/configuration/applicationSettings/IXRENOR.EVBETIX.Properties.Settings/setting[attribute::name='###']/value";
        private const string PathUserSettingsTemplate = @"/configuration/userSettings/IXRENOR.EVBETIX.Properties.Settings/setting[attribute::name='###']/value";

        internal static string CRMDataBase
        {
            get { return GetConfigValue(PathApplicationSettingsTemplate, "CRMDataBase"); }
        }

        internal static bool UseLogo
        {
            get
            {
                string result = GetConfigValue(PathApplicationSettingsTemplate, "UseLogo");
                // Convert.ToBoolean accepts "True" or "False" in any letter case; any other text
                // throws FormatException.
                return Convert.ToBoolean(result);
            }
        }

        internal static bool UseToolBox
        {
            get
            {
                string result = GetConfigValue(PathApplicationSettingsTemplate, "UseToolBox");
                return Convert.ToBoolean(result);
            }
        }

        internal static string SendErrorMessageTo
        {
            get { return GetConfigValue(PathApplicationSettingsTemplate, "SendErrorMessageTo"); }
        }

        internal static int ErrorNotificationInterval
        {
            get
            {
                string result = GetConfigValue(PathApplicationSettingsTemplate, "ErrorNotificationInterval");
                // The text "30" gives 30; non-numeric text throws FormatException, and values
                // beyond Int32 throw OverflowException.
                return Convert.ToInt32(result);
            }
        }

        internal static string DbUserName
        {
            get { return GetConfigValue(PathUserSettingsTemplate, "DbUserName"); }
        }

        internal static bool DbUseTrusted
        {
            get
            {
                string result = GetConfigValue(PathUserSettingsTemplate, "DbUseTrusted");
                return Convert.ToBoolean(result);
            }
        }

        internal static string UpdatePath
        {
            get { return GetConfigValue(PathUserSettingsTemplate, "UpdatePath"); }
        }

        internal static string AddonName
        {
            // This is the only property with a default, so a missing node yields "Add-on". A node
            // that exists but is empty still returns an empty string.
            get { return GetConfigValue(PathApplicationSettingsTemplate, "AddonName", "Add-on"); }
        }

        private static string GetConfigValue(string TemplateXmlPath, string PropertyName)
        {
            // A null default makes a missing node throw InvalidOperationException.
            return GetConfigValue(TemplateXmlPath, PropertyName, null);
        }

        private static string GetConfigValue(string TemplateXmlPath, string PropertyName, string DefaultValue)
        {
            TemplateXmlPath = TemplateXmlPath.Replace("###", PropertyName);
            // The configuration file of the running program (for the launcher B1Framework.exe.config),
            // a local path on every platform.
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            // Load sits outside the try, so a missing or malformed file propagates instead of
            // falling back to the default.
            doc.Load(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
            try
            {
                // SelectSingleNode returns null when nothing matches, and reading InnerText on
                // null throws into the catch below, which is how a missing node is detected.
                return doc.SelectSingleNode(TemplateXmlPath).InnerText;
            }
            catch
            {
                // An empty default is treated like null, so the lookup throws.
                if (!String.IsNullOrEmpty(DefaultValue))
                {
                    return DefaultValue;
                }
                else
                {
                    throw new InvalidOperationException("Config-Node does not exist: " + TemplateXmlPath);
                }
            }
        }
    }
}
