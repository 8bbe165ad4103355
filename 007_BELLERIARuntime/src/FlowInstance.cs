/*
 * Wraps one deserialized format definition as a flow object that COM clients can use. The
 * constructor takes the definition and its unpacked package, loads the package's translation XML
 * into a translation controller, and then builds one MappingInstance for each mapping in the flow.
 * Callers read format metadata through GetProperty, fetch the mappings, choose a display language
 * and get a MultipleLanguageInfo that reads this instance's translation controller. Execution
 * state, the current mapping and the current input are only stored here, and they are written
 * through internal setters. Clean releases every mapping and deletes the package folder.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace BELLERIA.Runtime
{
    [GuidAttribute("A2301DF7-7621-41f9-AAEE-57CB1F8C8489")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public class FlowInstance : IFlowInstance
    {
        /// <summary>
        /// The deserialized definition. GetProperty reads its name, versions, category and property
        /// list, and Clean logs its name.
        /// </summary>
        internal FormatDefinition formatDefinition;
        /// <summary>
        /// The flow section of formatDefinition. Its mapping array decides how many
        /// MappingInstances exist.
        /// </summary>
        private flowType flowDefinition;

        /// <summary>
        /// This field and the next are only stored here. Outside the assembly they can only be
        /// read, and only the internal setters change them.
        /// </summary>
        private mappingType currentExecutedMapping;
        private inputType currentExecutedInput;

        private FlowExecutionState state;

        private List<MappingInstance> mappings;

        private PackageHelper helper;

        /// <summary>
        /// Defaults to true. AutoRun reads and writes it, and this class does nothing else with it.
        /// </summary>
        private bool bAutoRun = true;

        public bool AutoRun
        {
            get { return bAutoRun; }
            set { bAutoRun = value; }
        }

        /// <summary>
        /// Sets only DisplayLanguage. The definition, helper, mapping list and translation
        /// controller stay null, so members that use them need the other constructor.
        /// </summary>
        public FlowInstance()
        {
            DisplayLanguage = BELLERIA.Data.Translation.Data.Languages.Code.enUS;
        }
        public FlowInstance(FormatDefinition fd, PackageHelper helper)
        {
            DisplayLanguage = BELLERIA.Data.Translation.Data.Languages.Code.enUS;

            LoggerHelper.GetLogger().Info("FlowInstance created: Name={0}, Category={1}, Version={2}", fd.name, fd.category.ToString(), fd.version);
            formatDefinition = fd;
            flowDefinition = fd.flow;
            this.helper = helper;

            // Sized to the mapping count, because exactly one MappingInstance is added per mapping
            // below.
            mappings = new List<MappingInstance>(flowDefinition.mapping.Length);

            // The translation controller is created before the mappings, so it already exists when
            // each MappingInstance receives this flow. Any failure, including a null helper from
            // the legacy BFP path, is only logged and construction goes on. m_tran then stays as
            // created, possibly empty.
            try
            {
                m_tran = new global::BELLERIA.Data.Translation.Data.TranslationControllerBase();
                // A missing translation file is not an error; the controller just holds no items.
                if (System.IO.File.Exists(helper.TranslationFilePath))
                {
                    m_tran.LoadFromXML(helper.TranslationFilePath, false);
                }
            }
            catch (Exception ex)
            {
                // cannot load the translation xml file, not able to deal with translation
                LoggerHelper.GetLogger().Error("Failed to load translation items from xml file, Details: {0}", ex.ToString());
            }

            foreach (mappingType mt in flowDefinition.mapping)
            {
                mappings.Add(new MappingInstance(this, mt));
            }
        }

        /// <summary>
        /// Returns a new array on each call, marshaled to COM as a SafeArray of IUnknown. Changing
        /// that array does not change the flow's own list.
        /// </summary>
        [ComVisible(true)]
        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UNKNOWN, SafeArrayUserDefinedSubType=typeof(MappingInstance))]
        public MappingInstance[] GetMappingInstances()
        {
            try
            {
                LoggerHelper.GetLogger().Info("+ FlowInstance.GetMappingInstances()");
                return mappings.ToArray();
            }
            finally
            {
                LoggerHelper.GetLogger().Info("- FlowInstance.GetMappingInstances()");
            }
        }

        [ComVisible(true)]
        public void Clean()
        {
            try
            {
                LoggerHelper.GetLogger().Info("+ FlowInstance.Clean() for format name = {0}", formatDefinition.name);
                // Every mapping is cleaned before the package folder is deleted.
                foreach (MappingInstance mi in mappings)
                {
                    mi.Clean();
                }

                // A null Helper, as for a legacy BFP, skips folder removal. Errors from the
                // deletion are swallowed so that Clean still completes.
                if (Helper != null && !string.IsNullOrEmpty(Helper.PackageFolder) && System.IO.Directory.Exists(Helper.PackageFolder))
                {
                    try
                    {
                        LoggerHelper.GetLogger().Info("Cleaning folder {0}", helper.PackageFolder);
                        VALBETRO.XBRL.FileSystemHelper.DeleteDirectory(Helper.PackageFolder);
                    }
                    catch { }
                }
                System.GC.Collect();
            }
            finally
            {
                LoggerHelper.GetLogger().Info("- FlowInstance.Clean()");
            }
        }

        /// <summary>
        /// Lookup runs in three tiers with case-sensitive comparison: names answered for any
        /// category from the property list, then category-specific names, then fixed fields of the
        /// definition. Unknown names log a warning and return null. So do category-specific names
        /// asked of another category, e.g. "menu" on a BSP format.
        /// </summary>
        [ComVisible(true)]
        public string GetProperty(string name)
        {
            try
            {
                LoggerHelper.GetLogger().Info("+ FlowInstance.GetProperty(name = {0})", name);
                if (name.Equals("countries") || name.Equals("description") || name.Equals("EVBETIXVersions"))
                    return GetPropertyByName(name);

                switch (formatDefinition.category)
                {
                    case FormatDefinitionCategory.SEC:
                        if (name.Equals("menu") || name.Equals("module") || name.Equals("ShowWelcomePage") || name.Equals("subtype"))
                            return GetPropertyByName(name);
                        break;
                    // BSP and Payment formats add no names of their own, so only the common and
                    // fixed names answer for them.
                    case FormatDefinitionCategory.BSP:
                    case FormatDefinitionCategory.Payment:
                        break;
                    case FormatDefinitionCategory.Predefined:
                        if (name.Equals("type"))
                            return GetPropertyByName(name);
                        else if (name.Equals("user_type"))
                        {
                            // only the text inside the brackets is returned, not the value as is
                            string temp1 = GetPropertyByName(name);
                            // Null, empty or one-character values give "" without running the
                            // regex.
                            if (temp1 != null && temp1.Length > 1)
                            {
                                // The greedy .* takes everything from the first '(' to the last
                                // ')'. For example, "Standard (A)" gives "A" and "x (a) (b)" gives
                                // "a) (b". A value without brackets gives "" because a failed
                                // Match converts to an empty string.
                                Regex re = new Regex("(?<=\\()(.*)(?=\\))");
                                Match ma = re.Match(temp1);
                                string temp2 = ma.ToString();
                                return temp2;
                            }
                            else
                            {
                                return "";
                            }
                        }
                        break;
                }

                if (name.Equals("name"))
                    return formatDefinition.name;
                else if (name.Equals("version"))
                    return formatDefinition.version;
                else if (name.Equals("schema_version"))
                    return formatDefinition.schema_version;
                else if (name.Equals("evbetix_version"))
                    return formatDefinition.evbetix_version;
                else if (name.Equals("category"))
                    return Enum.GetName(typeof(FormatDefinitionCategory), formatDefinition.category);
                else
                {
                    LoggerHelper.GetLogger().Warning("No property named \"{0}\" is found for format name = {1}", name, formatDefinition.name);
                    return null;
                }
            }
            finally
            {
                LoggerHelper.GetLogger().Info("- FlowInstance.GetProperty(name = {0})", name);
            }
        }

        /// <summary>
        /// Delegates entirely to RPTExportHelper, uses no state of this flow and returns the
        /// helper's result as is.
        /// </summary>
        [ComVisible(true)]
        public string ExportCRToXML(string rptFileName, string inputTextFile)
        {
            try
            {
                LoggerHelper.GetLogger().Info("+ FlowInstance.ExportCRToXML(rptFileName = {0}, inputTextFile={1})", rptFileName, inputTextFile);
                BELLERIA.Data.Adapter.RPTExportHelper exporthelper = new BELLERIA.Data.Adapter.RPTExportHelper();

                return exporthelper.ExportToXML(rptFileName, inputTextFile);
            }
            finally
            {
                LoggerHelper.GetLogger().Info("- FlowInstance.ExportCRToXML()");
            }
        }


        /// <summary>
        /// Hidden from COM; COM clients set it through SetDisplayLanguageUsingB1Language instead.
        /// </summary>
        [ComVisible(false)]
        public BELLERIA.Data.Translation.Data.Languages.Code DisplayLanguage { get; set; }

        [ComVisible(true)]
        public void SetDisplayLanguageUsingB1Language(int p_nLanguageCode)
        {
            try
            {
                LoggerHelper.GetLogger().Info("+ FlowInstance.SetDisplayLanguageUsingB1Language(p_nLanguageCode = {0})", p_nLanguageCode);
                // The numeric result of the B1 conversion is cast straight to Code.
                DisplayLanguage = (BELLERIA.Data.Translation.Data.Languages.Code)BELLERIA.Data.Translation.Data.Languages.ConvertFromB1Language(p_nLanguageCode);
            }
            finally
            {
                LoggerHelper.GetLogger().Info("- FlowInstance.SetDisplayLanguageUsingB1Language()");
            }
        }

        [ComVisible(true)]
        public MultipleLanguageInfo GetMultiLanguageInfo()
        {
            try
            {
                LoggerHelper.GetLogger().Info("+ FlowInstance.GetMultiLanguageInfo()");
                // Each call gives a new wrapper bound to this flow, and the wrapper reads the
                // translation controller live.
                MultipleLanguageInfo mli = new MultipleLanguageInfo(this);
                return mli;
            }
            finally
            {
                LoggerHelper.GetLogger().Info("- FlowInstance.GetMultiLanguageInfo()");
            }
        }

        /// <summary>
        /// Scans the definition's properties in order; the first property whose name matches
        /// exactly wins, and its inner text is returned. Returns null when flowDefinition is null
        /// or no name matches.
        /// </summary>
        private string GetPropertyByName(string propName)
        {
            if (flowDefinition != null)
            {
                foreach (complexPropertyType property in formatDefinition.property)
                {
                    if (property.name.Equals(propName))
                    {
                        return property.InnerText;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Public read and internal write, like the two properties that follow.
        /// </summary>
        public FlowExecutionState State
        {
            get
            {
                return state;
            }
            internal set
            {
                state = value;
            }
        }

        public mappingType CurrentExecutedMapping
        {
            get { return currentExecutedMapping; }
            internal set { currentExecutedMapping = value; }
        }

        public inputType CurrentExecutedInput
        {
            get { return currentExecutedInput; }
            internal set { currentExecutedInput = value; }
        }

        /// <summary>
        /// Exposes the live list rather than a copy, unlike GetMappingInstances.
        /// </summary>
        public IEnumerable<MappingInstance> MappingInstances
        {
            get { return mappings; }
        }

        public PackageHelper Helper
        {
            get { return helper; }
        }

        /// <summary>
        /// Set only by the full constructor; MultipleLanguageInfo reads it through
        /// TranslationController.
        /// </summary>
        private global::BELLERIA.Data.Translation.Data.TranslationControllerBase m_tran;

        public global::BELLERIA.Data.Translation.Data.TranslationControllerBase TranslationController
        {
            get { return m_tran; }
        }
    }
}
