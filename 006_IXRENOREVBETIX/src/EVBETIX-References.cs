/*
 * Declares only contracts, enums and delegates shared between plugins and the host, with no
 * implementations. ISBORef gathers the service interfaces (UI, DI, help, error log, messages,
 * authentication and config) behind read-only properties. Next to them it holds the application
 * and company objects, the plugin list and plugin lookups. IPlugin holds a settable reference to
 * an ISBORef, so a plugin reaches every service through that one object. IPlugin also exposes
 * bool-returning handlers for item, menu, form data and right-click events, plus setup and
 * teardown methods. Most service methods come as overload families that add parameters one or two
 * at a time.
 */
namespace IXRENOR.EVBETIX
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Data;
    using System.Drawing;
    using System.Xml;
    using SAPbobsCOM;
    using SAPbouiCOM;

    /// <summary>
    /// Members are unnumbered, so PDF is 0 and PICTURE_TIFF is 7. Inserting a member anywhere but
    /// the end shifts every later value and changes the meaning of any number already stored or
    /// compared.
    /// </summary>
    public enum ExportFormat
    {
        PDF,
        MHTML,
        HTML,
        RTF,
        XML,
        TXT,
        XLS,
        PICTURE_TIFF
    }

    public interface ISBODI {
        IXRENOR.EVBETIX.EVBETIXVersion Version { get; }

        string LastSQLErrorMessage { get; set; }

        bool bUseSetLanguage { get; set; }

        bool OverwriteTimeout { get; set; }

        bool CreateUserDefinedTable(string sTableName, string sTableDescription, BoUTBTableType oTType);
        /// <summary>
        /// The CreateUserDefinedField overloads vary in two ways: allowed values come either as a
        /// NameValueCollection or as a string naming a table, and a size may or may not be passed.
        /// Every overload returns bool.
        /// </summary>
        bool CreateUserDefinedField(string sTableName, string sFieldName, string sFieldDescription, BoFieldTypes oType, BoFldSubTypes oSubType, NameValueCollection oValidValues);
        bool CreateUserDefinedField(string sTableName, string sFieldName, string sFieldDescription, BoFieldTypes oType, BoFldSubTypes oSubType, NameValueCollection oValidValues, int iSize);
        bool CreateUserDefinedField(string sTableName, string sFieldName, string sFieldDescription, BoFieldTypes oType, BoFldSubTypes oSubType);
        bool CreateUserDefinedField(string sTableName, string sFieldName, string sFieldDescription, BoFieldTypes oType, BoFldSubTypes oSubType, int iSize);
        bool CreateUserDefinedField(string sTableName, string sFieldName, string sFieldDescription, BoFieldTypes oType, BoFldSubTypes oSubType, string oValidValueTable);
        bool CreateUserDefinedField(string sTableName, string sFieldName, string sFieldDescription, BoFieldTypes oType, BoFldSubTypes oSubType, string oValidValueTable, int iSize);

        bool RemoveUserDefinedField(string sTableName, string sFieldName);

        bool RemoveUserDefinedTable(string sTableName);

        bool CheckUserDefinedTable(string sTableName);

        bool CheckUserDefinedField(string sTableName, string sFieldName);
        int GetNextID(string sTableName);

        int GetNextID(string sTableName, bool bLongNumber);

        string GetPluginAttachmentPath(string PluginCode);

        string GetUDFColNames(string TableName);

        Dictionary<string, Type> GetUDFColumns(string TableName);
        /// <summary>
        /// System.Data.DataTable is written out in full here and below because SAPbouiCOM also
        /// declares a DataTable and both namespaces are imported, so the short name would be
        /// ambiguous.
        /// </summary>
        System.Data.DataTable ConvertRecordSetToDataTable(Recordset evbetixRS);

        int GetDocEntry(BoObjectTypes ObjectType, int DocNum);

        int GetLatestDocEntry(int FormType);

        int GetLatestDocNum(int FormType);

        ArrayList GetLinesFromDocument(int iFormtyp, int iDocEntry);

        BoObjectTypes GetObjectType(string Description);

        BoObjectTypes GetObjectType(int FormType);

        NameValueCollection GetParameterValues(string ValueName);

        /// <summary>
        /// Each SQL method comes in a pair, one taking an explicit connection string first and one
        /// without. Results differ by method: bool, a single object, a System.Data.DataTable, or a
        /// list of combo box values.
        /// </summary>
        bool EVBETIXExecuteCommand(string sConnectionString, string sSQLCommand);

        bool EVBETIXExecuteCommand(string sSQLCommand);

        object EVBETIXExecuteCommandSingleValue(string sConnectionString, string sSQLCommand);

        object EVBETIXExecuteCommandSingleValue(string sSQLCommand);

        System.Data.DataTable EVBETIXExecuteCommandDataTable(string sConnectionString, string sSQLCommand);

        System.Data.DataTable EVBETIXExecuteCommandDataTable(string sSQLCommand);

        List<ComboBoxValidValues> EVBETIXExecuteCommandValidValues(string sConnectionString, string sSQLCommand, bool bBlank, string sAddValString);

        List<ComboBoxValidValues> EVBETIXExecuteCommandValidValues(string sSQLCommand, bool bBlank, string sAddValString);

        /// <summary>
        /// Begin, commit and rollback each have one overload with a connection string and one
        /// without, matching the command methods above; all report their outcome as bool.
        /// </summary>
        bool EVBETIXExecuteBeginTransaktion();

        bool EVBETIXExecuteBeginTransaktion(string sConnectionString);

        bool EVBETIXExecuteCommitTransaktion();

        bool EVBETIXExecuteCommitTransaktion(string sConnectionString);

        bool EVBETIXExecuteRollbackTransaktion();

        bool EVBETIXExecuteRollbackTransaktion(string sConnectionString);
        /// <summary>
        /// The quantity is a string while the price comes back as decimal, so callers turn their
        /// numeric quantity into text before calling.
        /// </summary>
        decimal GetItemPrice(string sCardCode, string sItemCode, string sQuantity, DateTime oDate);

        UserPermission GetSystemPermission(string sCode);

        /// <summary>
        /// Both tables are passed by ref and the method returns void, so an implementation can hand
        /// results back by assigning new table objects to the caller's variables.
        /// </summary>
        void GetDataTableBySQL(ref SAPbouiCOM.DataTable oEVBETIXTable, ref System.Data.DataTable oSQLTable);

        /// <summary>
        /// This overload takes an array of rows by value instead of a whole table by ref, so a
        /// subset such as the array DataTable.Select returns can be passed.
        /// </summary>
        void GetDataTableBySQL(ref SAPbouiCOM.DataTable oEVBETIXTable, System.Data.DataRow[] oSQLLines);

        void GetDataTableBySQL(ref SAPbouiCOM.DataTable oTable, ref System.Data.DataTable oShowTable, bool DefinitionBySQLTable, string sTempTableName);

        void GetDataTableBySQL(ref SAPbouiCOM.DataTable oTable, ref System.Data.DataTable oShowTable, bool DefinitionBySQLTable);

        /// <summary>
        /// UpdateUDO takes either one UDODefinition or a header definition with a list of slave
        /// definitions. Each form has a variant with a bWithRemoveLines flag, and all return a
        /// string.
        /// </summary>
        string UpdateUDO(UDODefinition Definition);
        string UpdateUDO(UDODefinition Definition, bool bWithRemoveLines);

        UDODefinition GetUDODefinition(string ObjectName, string CodeOrDocEntry);

        string UpdateUDO(UDOHeaderTableDefinition oHeaderDefinition, List<UDOSlaveTableDefinition> oSlaveDefinition);

        string UpdateUDO(UDOHeaderTableDefinition oHeaderDefinition, List<UDOSlaveTableDefinition> oSlaveDefinition, bool bWithRemoveLines);

        string ConvertCommandToHana(string sSQL);

        /// <summary>
        /// ConvertCommand defaults to true when omitted. C# compiles default values into each
        /// calling assembly, so changing the default here reaches existing callers only when they
        /// are recompiled.
        /// </summary>
        bool CreateHanaProcedure(string sProcedureContent, bool ConvertCommand = true);

        /// <summary>
        /// AddressType defaults to "B" when omitted; like every optional default, that value is
        /// baked into callers at compile time.
        /// </summary>
        string GetAdressFormated(string sCardCode, string sAdressCode, string sContactId, string AddressType = "B");

        bool InsertBulk(System.Data.DataTable oBaseData, string sTargetTableTable);

        /// <summary>
        /// Both UoM entries are nullable, so null may be passed for either. GetBaseUomEntry and
        /// GetUomEntryByCodeOrName return the same int? type, so their results can be passed
        /// straight in.
        /// </summary>
        decimal GetUomQuantity(string sItemCode, decimal dQuantity, int? iBaseUomEntry, int? iTargetUomEntry);

        int? GetBaseUomEntry(string sItemCode);

        int? GetUomEntryByCodeOrName(string sUomCode);

        string GetDefaultItemWarehouse(string sItemCode);

    }

    public interface ISBOUI {
        string CreateFromXML(string sFile, string sUID);
        string CreateFromXML(System.IO.Stream FileStream, string sUID);
        string CreateForm(string XmlString, string UniqueID);
        /// <summary>
        /// The bool flags are positional and share one type, so the compiler cannot catch a swap.
        /// CreateForm(xml, id, true) sets bDeleteFormPosition, while CreateForm(xml, id, true,
        /// false) sets ShowException to true and bDeleteFormPosition to false.
        /// </summary>
        string CreateForm(string XmlString, string UniqueID, bool bDeleteFormPosition);
        string CreateForm(string XmlString, string UniqueID, bool ShowException, bool bDeleteFormPosition);
        string CreateForm(string XmlString, string UniqueID, bool ShowException, bool bDeleteFormPosition, bool bDeleteMatrixParams, bool bDeleteFormColor);

        /// <summary>
        /// These mirror CreateForm's flag overloads but return the Form object instead of a string.
        /// They also add a three-flag version that ends in bDeleteMatrixParams.
        /// </summary>
        Form CreateFormDynamic(string XmlString, string UniqueID);

        Form CreateFormDynamic(string XmlString, string UniqueID, bool bDeleteFormPosition);

        Form CreateFormDynamic(string XmlString, string UniqueID, bool ShowException, bool bDeleteFormPosition);

        Form CreateFormDynamic(string XmlString, string UniqueID, bool ShowException, bool bDeleteFormPosition, bool bDeleteMatrixParams);

        Form CreateFormDynamic(string XmlString, string UniqueID, bool ShowException, bool bDeleteFormPosition, bool bDeleteMatrixParams, bool bDeleteFormColor);

        int GetDynamicTopPosition(int iBase);

        int GetDynamicLeftPosition(int iBase);

        int GetDynamicWidth(int iBase);

        int GetDynamicHeight(int iBase);

        void OpenEVBETIXBeleg(string sMenuID, string sSearch);

        string GetLastOpenedSystemForm();

        string GetLastOpenedUserForm();

        string GetActiveForm();

        void CreateMenuItem(string sBaseItem, BoMenuType oMenuType, string sUID, string sDescription, int iPosition);

        void CreateMenuItem(BoMenuType oMenuType, string sUID, string sDescription, int iPosition);

        void CreateMenuItem(int BaseItem, BoMenuType oMenuType, string sUID, string sDescription, int iPosition);
        string GetMenuFormUID();

        /// <summary>
        /// The string arguments are positional. With one string it is the description; with two the
        /// first is sNewDocNum. A third string is CardCode, and a trailing bool is bDocEntry.
        /// </summary>
        void OpenDraft(string sNewDocNum, string sNewDocDescription);

        void OpenDraft(string sNewDocDescription);

        void OpenDraft(string sNewDocNum, string sNewDocDescription, string CardCode, bool bDocEntry);

        void OpenDraft(string sNewDocNum, string sNewDocDescription, bool bDocEntry);

        void OpenDraft(string sNewDocNum, string sNewDocDescription, string CardCode);

        string GetCurrentPeriod();

        void RemoveMenueItem(string ItemUID);

        /// <summary>
        /// These overloads take the Form by ref, so an implementation can assign a different Form
        /// to the caller's variable. Their string arguments must follow the declared order, since
        /// all are plain strings.
        /// </summary>
        bool GetFormEntry(ref Form Form, string Code, string TableName);

        bool GetFormEntry(ref Form Form, ref EditText Textbox, string Code);

        bool GetFormEntry(ref Form Form, string Code, string Name, string TableName);

        bool GetFormEntry(ref Form Form, ref EditText Textbox, string Code, string Name, string NextNumber);

        bool OpenDefaultForm(string ObjectName);

        /// <summary>
        /// lDefault maps string keys to string values. The overloads without AtEnd leave the choice
        /// of position to the implementation.
        /// </summary>
        void InsertMatrixRow(ref Form oForm, string MatrixUID, bool AtEnd);

        void InsertMatrixRow(ref Form oForm, string MatrixUID, bool AtEnd, Dictionary<string, string> lDefault);

        void DuplicateMatrixRow(ref Form oForm, string MatrixUID, bool AtEnd);
        void InsertMatrixRow(ref Form oForm, string MatrixUID);
        void DuplicateMatrixRow(ref Form oForm, string MatrixUID);

        void RemoveMatrixRow(ref Form oForm, string MatrixUID);

        /// <summary>
        /// Each data source row method has one overload taking the DBDataSource by ref and one
        /// taking its name as a string.
        /// </summary>
        void InsertDataSourceRow(ref Form oForm, ref SAPbouiCOM.DBDataSource oDS, int atPosition);
        void InsertDataSourceRow(ref Form oForm, string DSName, int atPosition);

        void DuplicateDataSourceRow(ref Form oForm, ref SAPbouiCOM.DBDataSource oDS, int iRow, int atPosition);
        void DuplicateDataSourceRow(ref Form oForm, string DSName, int iRow, int atPosition);

        void RemoveDataSourceRow(ref Form oForm, ref SAPbouiCOM.DBDataSource oDS, int iRow);
        void RemoveDataSourceRow(ref Form oForm, string DSName, int iRow);

        /// <summary>
        /// No handle is passed in or returned by these three methods, so the caller cannot choose
        /// which progress bar they act on.
        /// </summary>
        void StartProgressBar(string Message, int MaxLength);

        void IncreaseProgressBar(int Step);

        void StopProgressBar();

        void OpenEditor(string FormUID, string MatrixUID, string ColUID, int RowNum);
        /// <summary>
        /// FillComboBoxXML and GetComboBoxXML take the same inputs. The Get form returns a string;
        /// the Fill form returns nothing and works on the Form passed by ref. The matrix pair below
        /// follows the same split.
        /// </summary>
        void FillComboBoxXML(ref Form oForm, string sItemUID, List<ComboBoxValidValues> lValues);

        string GetComboBoxXML(ref Form oForm, string sItemUID, List<ComboBoxValidValues> lValues);

        void UpdateFormXML(ref Form oForm, string sXMLPart);

        void FillMatrixComboBoxXML(ref Form oForm, string sMatrixUID, string sColumnUID, List<ComboBoxValidValues> lValues);

        string GetMatrixComboBoxXML(ref Form oForm, string sMatrixUID, string sColumnUID, List<ComboBoxValidValues> lValues);

        string ReplaceSigns(string p);
        string GetFormXMLTop(ref Form oForm);

        string GetFormXMLBottom(ref Form oForm);

        void SetItemVisibleXML(ref Form oForm, string sItemUID, bool bVisible);

        string GetItemVisibleXML(string sItemUID, bool bVisible);

        void SetItemEnableXML(ref Form oForm, string sItemUID, bool bEnable);

        string GetItemEnableXML(string sItemUID, bool bEnable);

        void CreateContextEntry(ref Form oForm, string sMenuID, BoMenuType oType, int iPosition, string sText);

        void FillComboButtonXML(ref Form oForm, string sItemUID, List<ComboBoxValidValues> lValues);
        /// <summary>
        /// These take an XmlDocument by ref rather than a Form, so they act on form XML held in
        /// memory, and the callee may replace the caller's document object.
        /// </summary>
        void FillComboBoxInitial(ref XmlDocument oXML, string ItemUID, List<ComboBoxValidValues> lValues);

        void FillMatrixComboBoxInitial(ref XmlDocument oXML, string ItemUID, string ColumnUID, List<ComboBoxValidValues> lValues);

        void SetItemEnableVisible(ref XmlDocument oXML, string ItemUID, bool bVisible, bool bEnable);

        void FillGridComboBoxXML(ref Form oForm, string sGridUID, string sColumnUID, List<ComboBoxValidValues> lValues);

        void FillGridComboBoxInitial(ref XmlDocument oXML, string ItemUID, string ColumnUID, List<ComboBoxValidValues> lValues);
        /// <summary>
        /// Overloads return a string, or a bool when a Form is passed by ref. Each variant accepts
        /// either a whole table or an array of rows.
        /// </summary>
        string GetTableContentFromDataTable(System.Data.DataTable oTable, string sTableName);
        string GetTableContentFromDataTable(System.Data.DataRow[] oRows, string sTableName);
        bool GetTableContentFromDataTable(System.Data.DataTable oTable, string sTableName, ref Form oForm);
        bool GetTableContentFromDataTable(System.Data.DataRow[] oRows, string sTableName, ref Form oForm);
        /// <summary>
        /// The condition input is either a whole System.Data.DataTable plus the column to check, or
        /// a single string value.
        /// </summary>
        void SetCFLCondition(ref Form oForm, System.Data.DataTable oTable, string sCheckColumn, string sCFLName);
        void SetCFLCondition(ref Form oForm, string sValue, string sCheckColumn, string sCFLName);
        /// <summary>
        /// The nullable return lets the method answer with null instead of a number, so callers
        /// must handle that case before using the value.
        /// </summary>
        decimal? GetPriceFieldAsDecimal(EditText oEdit);

        /// <summary>
        /// Unlike most Form methods here, these take the Form without ref, so they cannot replace
        /// the caller's Form variable.
        /// </summary>
        void DisableFormForDrawing(Form oForm);

        void EnableFormAfterDrawing(Form oForm);

        void SetFrozenState(string FormUID, string State);

        void AutoResizeMatrixColumns(string FormUID, string MatrixUID);

    }
    public interface ISBOHelp {
        string Encrypt(string clearText);
        string Decrypt(string cipherText);
        string GetDirectoryPath(string StartPath);

        string GetOpenFilePath(string sFilter, string sStartPath);

        string GetSaveFilePath(string sFilter, string sStartPath);

        string GetSaveFilePath(string sFilter, string sStartPath, string sFileName);

        bool CheckFormTypDocument(int iFormTyp);

        bool CheckDocument(BoObjectTypes ObjectType);

        /// <summary>
        /// Form types, table names and sub-table names can each be looked up from a description
        /// string and from a BoObjectTypes value. Table and sub-table names can also be looked up
        /// from an int form type.
        /// </summary>
        int GetFormType(string Description);

        int GetFormType(BoObjectTypes ObjectType);

        string GetTableName(string Description);

        string GetTableName(int FormType);

        string GetTableName(BoObjectTypes ObjectType);

        /// <summary>
        /// Returns a nullable BoObjectTypes, so a form type string may yield null instead of an
        /// object type.
        /// </summary>
        BoObjectTypes? GetDocumentObject(string sFormTypeEx);

        string[] GetSubTableNames(string sDescription);

        string[] GetSubTableNames(int FormType);

        string[] GetSubTableNames(BoObjectTypes ObjectType);

        string GetMenuIDFromDescription(string sDescription);

        string GetDescriptionFromType(int iType);

        DataRow[] GetDocuments();

        DataRow[] GetDocuments(bool UsableForDI);

        ArrayList GetFormNames();

        System.DateTime GetLastWeekDayDate(System.DayOfWeek WeekDay);

        DateTime GetLastWeekDayDate(System.DayOfWeek WeekDay, string sDate);

        bool IsValidEmail(string Email);

        string GetResourcePath(ResourceImage Image);

        string GetResourcePath(System.IO.Stream ResourceStream, string FileName, bool CreateAsTemp);

        string GetResourcePath(System.IO.Stream ResourceStream, string FileName);

        string GetResourcePath(Bitmap BitmapFile);

        string GetResourcePath(Bitmap BitmapFile, string FileName);

        /// <summary>
        /// Date, double and decimal each have a pair: one method turns the value into its data
        /// source string and one reads it back. Changes to one side of a pair affect what the other
        /// must parse.
        /// </summary>
        string GetEVBETIXDataSourceDate(DateTime Date);
        DateTime GetDateFromEVBETIXDataSource(string Date);

        string GetEVBETIXDataSourceDouble(double dValue);
        double GetDoubleFromEVBETIXDataSource(string sValue);

        string GetEVBETIXDataSourceDecimal(decimal dValue);
        decimal GetDecimalFromEVBETIXDataSource(string sValue);

        /// <summary>
        /// The two overloads differ in return type as well as input: a DateTime gives an int, a
        /// string gives a string.
        /// </summary>
        int GetTimeFormated(DateTime dtDate);

        string GetTimeFormated(string sBase);

        /// <summary>
        /// System.Windows.Forms is not imported in this file, so its Keys type is named in full.
        /// </summary>
        bool IsKeyPressed(System.Windows.Forms.Keys key);

        string GetSubstringBetween(string sStart, string sEnd, string sText);

        string GetSubstringInclusive(string sStart, string sEnd, string sText);
    }

    public interface ISBOObjectManager {
        /// <summary>
        /// Application and company are passed by ref, so the callee can assign new objects to the
        /// caller's variables.
        /// </summary>
        bool UpdateDatadefinition(string sPluginCode, string sDataDefinition, ref SAPbouiCOM.Application evbetixApplication, ref SAPbobsCOM.Company evbetixCompany);
    }

    public interface ISBOErrorLog {
        /// <summary>
        /// SendMessageImmediately is a separate flag from the message text; the bool result reports
        /// the outcome of writing the error.
        /// </summary>
        bool WriteError(string UserName, string ErrorMessage, string ObjectTyp, string ObjectCode, bool SendMessageImmediately);

        void Log(LogType oType, string Message);
    }

    /// <summary>
    /// Central access point handed to every plugin through IPlugin.evbetixRef.
    /// </summary>
    public interface ISBORef {
        SAPbouiCOM.Application EVBETIX_Application { get; }
        SAPbobsCOM.Company EVBETIX_Company { get; }
        IConfig Config { get; }
        ISBOUI evbetixUI { get; }
        ISBODI evbetixDI { get; }
        ISBOHelp evbetixHelp { get; }
        ISBOErrorLog evbetixErrorLog { get; }
        ISBOMessages evbetixMessages { get; }
        ISBOAuthentication evbetixAuthentication { get; }
        List<IPlugin> PluginList { get; }
        EVBETIXCompanys CRMDataBase { get; }
        EVBETIXCompanys ActualDataBase { get; }
        Translations Translation { get; }

        IPlugin GetPluginByID(string ID);

        IPlugin GetPluginByCode(string ID);

        void SetProcessWorkingSetSize();

        /// <summary>
        /// params lets callers list arguments inline, but they arrive as one object array. Value
        /// types are boxed, and nothing checks them against the delegate's parameter types at
        /// compile time.
        /// </summary>
        object RunAsAdmin(Delegate del, params object[] args);

        /// <summary>
        /// StartInitializeFinal takes no arguments and returns void, so subscribers receive no data
        /// from this event.
        /// </summary>
        event StartInitializeFinal StartFinal;

        bool ShowSettingsForm { get; set; }

        /// <summary>
        /// Read-only here, so plugins can query the flag but cannot change it through this
        /// interface.
        /// </summary>
        bool bHana { get; }

        string FrameWorkCode { get; }

        string FrameWorkName { get; }

    }

    public delegate void CreateToolBoxItems();

    public delegate void RefreshToolBoxItems(string FormUID, int FormTyp);

    public interface IPlugin {
        IXRENOR.EVBETIX.ISBORef evbetixRef { get; set; }

        string PluginID { get; set; }

        string PluginCode { get; set; }

        int DatadefinitionVersion { get; set; }

        bool UseTranslation { get; set; }

        int EventStep { get; set; }

        List<FormCodes> FormCodes { get; set; }

        /// <summary>
        /// Each handler receives its event argument by ref and returns a bool to its caller.
        /// </summary>
        bool evbetixApp_ItemEvent(string FormUID, ref SAPbouiCOM.ItemEvent pVal);

        bool evbetixApp_MenuEvent(ref SAPbouiCOM.MenuEvent pVal);

        bool evbetixApp_FormDataEvent(ref SAPbouiCOM.BusinessObjectInfo BusinessObjectInfo);

        bool evbetixApp_RightClickEvent(ref SAPbouiCOM.ContextMenuInfo pVal);

        void Initialize();

        void InitializeFinal();

        void Dispose();

        List<EventFilters> GetEventFilters();

        /// <summary>
        /// As with RunAsAdmin, the params arguments arrive as an untyped object array and the
        /// result is object. Caller and plugin must agree on each FunctionCode's argument order and
        /// types.
        /// </summary>
        object PublicFunction(string FunctionCode, params object[] Params);

        List<string> GetUserRights();

        string GetDatadefinition();

        /// <summary>
        /// This full form takes a display flag and a BoMessageTime, while LogOnly and LogWithStatus
        /// take only the type and message.
        /// </summary>
        void Log(LogType oType, string sMessage, bool bShowAsStatus, BoMessageTime oTime);

        void LogOnly(LogType oType, string sMessage);

        void LogWithStatus(LogType oType, string sMessage);

        List<string> GetDragDropForms();

        void DragDropEvent(IXRENOR.EVBETIX.DragDrop.DragDopEVBETIXInfo oDragDropInfo);
    }

    public interface ITranslation {
        /// <summary>
        /// Despite its name, this property holds a List&lt;TranslationLine&gt;, not a DataTable.
        /// </summary>
        System.Collections.Generic.List<TranslationLine> oERWTRANSDataTable { get; set; }
        /// <summary>
        /// Changed is an out parameter, so every implementation must assign it before returning,
        /// including on paths that return false.
        /// </summary>
        bool CheckTable(out bool Changed);
        string GetText(string sPluginCode, TranslationFieldTyp oType, string sOriginalText);
        /// <summary>
        /// The XML string is passed by ref and the methods return void, so the translated text
        /// comes back by replacing the caller's string.
        /// </summary>
        void GetForm(string sPluginCode, ref string sXML);
        void GetDataDefinition(string sPluginCode, ref string sXML);
        List<TranslationLine> LoadTranslations();
        void SaveTranslations();
    }

    public enum LogType
    {
        /// <summary>
        /// Values are explicit, so reordering members keeps their numbers. Success is 5, above
        /// Fatal, so a numeric threshold such as "at least Warning" also admits Success.
        /// </summary>
        Debug = 0,
        Info = 1,
        Warning = 2,
        Error = 3,
        Fatal = 4,
        Success = 5
    }

    /// <summary>
    /// Unnumbered, so MenuIcon is 0 and Logo is 3; this is the selector taken by the first
    /// GetResourcePath overload.
    /// </summary>
    public enum ResourceImage {
        MenuIcon,
        ToolBarFix,
        ToolBarFree,
        Logo
    }

    public interface ISBOMessages {
        /// <summary>
        /// Overloads take the object code either as one string or as a List&lt;string&gt;. Only the
        /// last overload adds CheckExisting.
        /// </summary>
        void SendMessage(string Recipient, string MessageTitle, string Message, string ObjectCode, string ObjectTyp, bool GenerateLink);

        void SendMessage(string Recipient, string MessageTitle, string Message);

        void SendMessage(string Recipient, string MessageTitle, string Message, List<string> ObjectCode, string ObjectTyp, bool GenerateLink);

        void SendMessage(string Recipient, string MessageTitle, string Message, List<string> ObjectCode, string ObjectTyp, bool GenerateLink, bool CheckExisting);
    }

    public interface IConfig {
        string GlobalCode { get; }

        /// <summary>
        /// Set and Remove take a UserType, but Get and Exist do not, so reads are addressed only by
        /// plugin code and key.
        /// </summary>
        void Set(string PluginCode, string Key, string Value, UserType Type);

        void Set(string PluginCode, NameValueCollection KeyPairs, UserType Type);

        string Get(string PluginCode, string Key);

        NameValueCollection Get(string PluginCode);

        void Remove(string PluginCode);

        void Remove(string PluginCode, UserType Type);

        /// <summary>
        /// Remove narrows step by step: all entries of a plugin, then those of one UserType, then a
        /// single key of one UserType.
        /// </summary>
        void Remove(string PluginCode, string Key, UserType Type);

        bool Exist(string PluginCode, string Key);
    }

    /// <summary>
    /// Unnumbered members, so EVBETIX2004 is 0 and EVBETIX2005 is 1.
    /// </summary>
    public enum EVBETIXVersion
    {
        EVBETIX2004,
        EVBETIX2005
    }
    public delegate void StartInitializeFinal();

    public enum TranslationFieldTyp {
        FormItem,
        Message,
        Value,
        DataDefinition
    }

    public interface ISBOAuthentication {
        bool CreatePermission(List<string> oPermission);
        /// <summary>
        /// GetPermission returns a string, while GetPermissionEx returns the same permission as a
        /// UserPermission value.
        /// </summary>
        string GetPermission(string sPermission);

        UserPermission GetPermissionEx(string sPermission);
    }
    /// <summary>
    /// Write is the first member and so equals 0. default(UserPermission), and any unassigned field
    /// of this type, therefore reads as Write.
    /// </summary>
    public enum UserPermission
    {
        Write,
        Read,
        Non,
        Various,
        Undenfined

    }
    /// <summary>
    /// Current is 0, so default(UserType) and any unassigned field of this type read as Current.
    /// </summary>
    public enum UserType
    {
        Current,
        All
    }
}
