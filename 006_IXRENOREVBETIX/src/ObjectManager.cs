/*
 * Brings the company database in line with a plugin's serialized data definition through the SAP
 * Business One DI API. It creates or updates user tables, user-defined objects and user-defined
 * fields, and adds or updates fields on system tables. UpdateDatadefinition deserializes the
 * definition and walks its tables, then its objects, then its system-table field lists, in that
 * order. Each table's field list goes to UpdateUdf, which first reconciles fields already stored
 * for the table, read from the CUFD metadata table, and then creates every definition field it did
 * not match. Progress and errors go to the client's status bar, and each failure also appends a
 * marker word to the static ObjectmanagerException string, which UpdateDatadefinition resets at
 * the start of every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SAPbobsCOM;
using SAPbouiCOM;

namespace IXRENOR.EVBETIX
{
    /// <summary>
    /// Implements ISBOObjectManager. Callers pass in the UI application and the DI company by ref,
    /// and read the outcome from both the return value and ObjectmanagerException.
    /// </summary>
    public class ObjectManager : ISBOObjectManager
    {
        /// <summary>
        /// Holds the outcome of the last UpdateDatadefinition call, and as a static field it is
        /// shared by all instances. During a run it grows by one appended marker per failure:
        /// 'CreationError', 'UpdateError' or 'ProcessingError'. Two failed adds, for example, give
        /// 'CreationErrorCreationError'. An exception that escapes the inner processing replaces
        /// the whole text with its message and source. An empty string after a run means no failure
        /// was recorded.
        /// </summary>
        public static string ObjectmanagerException = "";
        /// <summary>
        /// Chooses the SQL dialect of the CUFD lookup in UpdateUdf. With false, identifiers are
        /// sent unquoted; with true, they are wrapped in double quotes. It starts false and is not
        /// set anywhere in this class.
        /// </summary>
        public bool bHana = false;
       
       

        #region ISBOObjectManager Members

        /// <summary>
        /// Returns false only when something outside the inner processing block throws, such as
        /// deserialization or a status bar call. Failures on single tables, objects or fields leave
        /// the result true and are recorded only in ObjectmanagerException, so callers need to
        /// check both. sPluginCode appears only in status texts.
        /// </summary>
        public bool UpdateDatadefinition(string sPluginCode, string sDataDefinition, ref SAPbouiCOM.Application evbetixApplication, ref SAPbobsCOM.Company evbetixCompany)
        {
            bool bResult = true;
            // Cleared first, so markers from an earlier call don't mix into this result.
            ObjectmanagerException = "";

            try
            {
                // A definition that cannot be deserialized throws here and lands in the outer
                // catch, before anything is written to the database.
                EvbetixObjectDefinition objDef = EvbetixObjectDefinition.Deserialize(sDataDefinition);
                
                
                evbetixApplication.StatusBar.SetText(String.Format("Datendefinition for Plugin \"{0}\" is creating...", sPluginCode), BoMessageTime.bmt_Short, BoStatusBarMessageType.smt_Warning);
                

                // An exception in the table, object or system-field steps skips all remaining
                // steps and appends 'ProcessingError'. Control still falls through to the success
                // message below, and the method still returns true.
                try
                {
                    
                    evbetixApplication.StatusBar.SetText("Processing custom tables and fields...", BoMessageTime.bmt_Long, BoStatusBarMessageType.smt_Warning);
                    UserTablesMD tUsTabs;
                    bool bTableExists;
                    int iCresult, iUresult;
                    // Tables are handled before objects, so a user object defined on one of these
                    // tables finds that table already created earlier in the same run.
                    foreach (EvbetixObjectDefinition.EvbetixUserTablesMDClass tUDT in objDef.EvbetixUserTablesMD)
                    {
                        // A fresh metadata object is requested for each table and released at the
                        // end of each pass, before the next one is requested.
                        tUsTabs = (UserTablesMD)evbetixCompany.GetBusinessObject(BoObjectTypes.oUserTables);
                        
                        // Stays false only for a table created in this pass. UpdateUdf then skips
                        // reading stored fields and adds every field of the definition.
                        bTableExists = false;
                        // The description is cut to 30 characters, for creation and for the
                        // comparison with an existing table alike. For example, a 45 character
                        // text keeps its first 30 characters.
                        string sDescription = tUDT.TableDescription.Length > 30 ? tUDT.TableDescription.Substring(0, 30) : tUDT.TableDescription;
                        //check Table exists
                        
                        if (!tUsTabs.GetByKey(tUDT.TableName))
                        {
                            // GetByKey found no table, so the same object is filled with the
                            // definition's values and added as a new table.
                            tUsTabs.TableName = tUDT.TableName;
                            tUsTabs.TableDescription = sDescription;
                            tUsTabs.TableType = tUDT.TableType;
                            // Add returns 0 on success. Any other value is an error code, whose
                            // text is read from GetLastErrorDescription.
                            iCresult = tUsTabs.Add();
                            if (iCresult != 0)
                            {
                                evbetixApplication.StatusBar.SetText(String.Format("@{0} Creation error: {1} ({2})", tUDT.TableName, evbetixCompany.GetLastErrorDescription(), iCresult),
                                BoMessageTime.bmt_Long, BoStatusBarMessageType.smt_Error);
                                // The object is released here because continue skips the release
                                // at the end of the loop. Because of the continue, this table's
                                // fields are skipped too, since UpdateUdf is never reached for it.
                                if (System.Runtime.InteropServices.Marshal.IsComObject(tUsTabs)) System.Runtime.InteropServices.Marshal.ReleaseComObject(tUsTabs);
                                System.GC.Collect();
                                ObjectmanagerException = ObjectmanagerException + "CreationError";
                                continue;
                            }
                            evbetixApplication.StatusBar.SetText(String.Format("@{0} created", tUDT.TableName), BoMessageTime.bmt_Long, BoStatusBarMessageType.smt_Warning);
                        }
                        else
                        {
                            // For an existing table only the description is compared; a different
                            // TableType in the definition is not applied.
                            if (tUsTabs.TableDescription != sDescription)
                            {
                                bTableExists = true;
                                tUsTabs.TableDescription = sDescription;
                                iUresult = tUsTabs.Update();
                                if (iUresult != 0)
                                {
                                    evbetixApplication.StatusBar.SetText(String.Format("@{0} Update error: {1} ({2})", tUDT.TableName, evbetixCompany.GetLastErrorDescription(), iUresult),
                                    BoMessageTime.bmt_Long, BoStatusBarMessageType.smt_Error);
                                    // An update failure is recorded, but the table still goes on
                                    // to the field step, because it exists.
                                    ObjectmanagerException = ObjectmanagerException + "UpdateError";
                                }
                                else
                                {
                                    evbetixApplication.StatusBar.SetText(String.Format("@{0} updated", tUDT.TableName), BoMessageTime.bmt_Long, BoStatusBarMessageType.smt_Warning);
                                }
                            }

                            else
                            {
                                // 'actual' reports a table whose description already matches; it
                                // still counts as existing for the field step.
                                evbetixApplication.StatusBar.SetText(String.Format("@{0} actual", tUDT.TableName), BoMessageTime.bmt_Long, BoStatusBarMessageType.smt_Warning);
                                bTableExists = true;
                            }
                        }
                        // Released before UpdateUdf requests its own business objects. GC.Collect
                        // then clears any runtime wrappers left behind.
                        if (System.Runtime.InteropServices.Marshal.IsComObject(tUsTabs)) System.Runtime.InteropServices.Marshal.ReleaseComObject(tUsTabs);
                        System.GC.Collect();
                        // For user tables the name is passed with a leading '@', the same form the
                        // status texts use. The last argument is true here and false for system
                        // tables.
                        UpdateUdf(ref evbetixCompany, ref evbetixApplication, "@" + tUDT.TableName, tUDT.EvbetixUserFieldsMD, bTableExists, true);

                    }

                    // The object step runs after every table, whether or not some table failed.
                    evbetixApplication.StatusBar.SetText("Processing Custom Objects...", BoMessageTime.bmt_Long, BoStatusBarMessageType.smt_Warning);
                   
                    UserObjectsMD objUO;
                    int iUOresultAdd, iUOresultUpd;
                    List<string> existingChildTables;
                    int childTableIndex;
                    bool bSon_ChildtableExists;
                    List<string> existingFindColumns;
                    int findColumnIndex;
                    bool bSon_FindColumnExists;
                    int g;
                    // An object is added when GetByKey finds no object with its code. Otherwise
                    // the loaded object is adjusted property by property and saved with Update.
                    foreach (EvbetixObjectDefinition.EvbetixUserObjectsMDClass tUDO in objDef.EvbetixUserObjectsMD)
                    {
                        objUO = (UserObjectsMD)evbetixCompany.GetBusinessObject(BoObjectTypes.oUserObjectsMD);
                        //check Object exists
                        if (!objUO.GetByKey(tUDO.Code))
                        {
                            objUO.Code = tUDO.Code;
                            // The name is cut to 100 characters; a 120 character name, for
                            // example, keeps its first 100.
                            objUO.Name = tUDO.Name.Length > 100 ? tUDO.Name.Substring(0, 100) : tUDO.Name;
                            objUO.TableName = tUDO.TableName;
                            objUO.CanCancel = tUDO.CanCancel;
                            objUO.CanClose = tUDO.CanClose;
                            objUO.CanCreateDefaultForm = tUDO.CanCreateDefaultForm;
                            objUO.CanDelete = tUDO.CanDelete;
                            objUO.CanFind = tUDO.CanFind;
                            objUO.CanLog = tUDO.CanLog;
                            objUO.CanYearTransfer = tUDO.CanYearTransfer;
                            objUO.ExtensionName = tUDO.ExtensionName;
                            objUO.LogTableName = tUDO.LogTableName;
                            objUO.ManageSeries = tUDO.ManageSeries;
                            objUO.ObjectType = tUDO.ObjectType;
                            objUO.OverwriteDllfile = tUDO.OverwriteDllfile;
                            objUO.CanArchive = tUDO.CanArchive;
                            objUO.EnableEnhancedForm = tUDO.EnableEnhancedForm;
                            objUO.FatherMenuID = tUDO.FatherMenuID;
                            // FormSRF is set only when the definition has one, so an empty value
                            // leaves the new object's default.
                            if (!String.IsNullOrEmpty(tUDO.FormSRF))
                            {
                                objUO.FormSRF = tUDO.FormSRF;
                            }                            
                            objUO.MenuCaption = tUDO.MenuCaption;
                            objUO.MenuItem = tUDO.MenuItem;
                            objUO.RebuildEnhancedForm = tUDO.RebuildEnhancedForm;
                            objUO.Position = tUDO.Position;
                            objUO.UseUniqueFormType = tUDO.UseUniqueFormType;
                            g = 0;
                            foreach (EvbetixObjectDefinition.EvbetixUserObjectMD_ChildTables tOBJ in tUDO.ChildTables)
                            {
                                if (g > 0)
                                {
                                    objUO.ChildTables.Add();
                                }
                                g++;
                                objUO.ChildTables.LogTableName = tOBJ.LogTableName;
                                objUO.ChildTables.TableName = tOBJ.TableName;
                            }
                            g = 0;
                            foreach (EvbetixObjectDefinition.EvbetixUserObjectMD_FindColumns tOBJ in tUDO.FindColumns)
                            {
                                if (g > 0)
                                {
                                    objUO.FindColumns.Add();
                                }
                                g++;
                                objUO.FindColumns.ColumnAlias = tOBJ.ColumnAlias;
                                objUO.FindColumns.ColumnDescription = tOBJ.ColumnDescription;
                            }
                            g = 0;
                            // Form columns and enhanced form columns are written only here, at
                            // creation; the update branch below leaves them as they are.
                            foreach (EvbetixObjectDefinition.EvbetixUserObjectMD_FormColumns tOBJ in tUDO.FormColumns)
                            {
                                if (g > 0)
                                {
                                    objUO.FormColumns.Add();
                                }
                                g++;
                                objUO.FormColumns.FormColumnAlias = tOBJ.FormColumnAlias;
                                objUO.FormColumns.FormColumnDescription = tOBJ.FormColumnDescription;
                                objUO.FormColumns.SonNumber = tOBJ.SonNumber;
                                objUO.FormColumns.Editable = tOBJ.Editable;
                            }
                            g = 0;
                            foreach (EvbetixObjectDefinition.EvbetixUserObjectMD_EnhancedFormColumns tOBJ in tUDO.EnhancedFormColumns)
                            {
                                if (g > 0)
                                {
                                    objUO.EnhancedFormColumns.Add();
                                }
                                g++;
                                objUO.EnhancedFormColumns.ChildNumber = tOBJ.ChildNumber;
                                objUO.EnhancedFormColumns.ColumnAlias = tOBJ.ColumnAlias;
                                objUO.EnhancedFormColumns.ColumnDescription = tOBJ.ColumnDescription;
                                objUO.EnhancedFormColumns.ColumnIsUsed = tOBJ.ColumnIsUsed;
                                objUO.EnhancedFormColumns.ColumnNumber = tOBJ.ColumnNumber;
                                objUO.EnhancedFormColumns.Editable = tOBJ.Editable;
                            }
                            // A failed add is recorded but, unlike the table step, nothing is
                            // skipped: the object is still released below before the next one is
                            // requested.
                            iUOresultAdd = objUO.Add();
                            if (iUOresultAdd != 0)
                            {
                                evbetixApplication.StatusBar.SetText(String.Format("{0} Creation error: {1} ({2})", tUDO.Code, evbetixCompany.GetLastErrorDescription(), iUOresultAdd),
                                BoMessageTime.bmt_Long, BoStatusBarMessageType.smt_Error);
                                
                                ObjectmanagerException = ObjectmanagerException + "CreationError";
                            }
                            else
                            {
                                evbetixApplication.StatusBar.SetText(String.Format("{0} created", tUDO.Code), BoMessageTime.bmt_Long, BoStatusBarMessageType.smt_Warning);
                                
                            }
                        }
                        else
                        {
                            // In this branch each property is assigned only when it differs from
                            // the stored value, and all changes are saved by one Update call at
                            // the end.
                            if (objUO.Code.Equals(tUDO.Code) == false)
                            {
                                objUO.Code = tUDO.Code;
                            }
                            if (objUO.Name.Equals(tUDO.Name) == false)
                            {
                                // A differing name is cut to 100 characters, the same as at
                                // creation.
                                objUO.Name = tUDO.Name.Length > 100 ? tUDO.Name.Substring(0, 100) : tUDO.Name;
                            }
                            if (objUO.TableName.Equals(tUDO.TableName) == false)
                            {
                                objUO.TableName = tUDO.TableName;
                            }
                            if (objUO.CanCancel != tUDO.CanCancel)
                            {
                                objUO.CanCancel = tUDO.CanCancel;
                            }
                            if (objUO.CanClose != tUDO.CanClose)
                            {
                                objUO.CanClose = tUDO.CanClose;
                            }
                            if (objUO.CanCreateDefaultForm != tUDO.CanCreateDefaultForm)
                            {
                                objUO.CanCreateDefaultForm = tUDO.CanCreateDefaultForm;
                            }
                            if (objUO.CanDelete != tUDO.CanDelete)
                            {
                                objUO.CanDelete = tUDO.CanDelete;
                            }
                            if (objUO.CanFind != tUDO.CanFind)
                            {
                                objUO.CanFind = tUDO.CanFind;
                            }
                            if (objUO.CanLog != tUDO.CanLog)
                            {
                                objUO.CanLog = tUDO.CanLog;
                            }
                            if (objUO.CanYearTransfer != tUDO.CanYearTransfer)
                            {
                                objUO.CanYearTransfer = tUDO.CanYearTransfer;
                            }
                            if (objUO.ExtensionName.Equals(tUDO.ExtensionName) == false)
                            {
                                objUO.ExtensionName = tUDO.ExtensionName;
                            }
                            if (objUO.LogTableName.Equals(tUDO.LogTableName) == false)
                            {
                                objUO.LogTableName = tUDO.LogTableName;
                            }
                            if (objUO.ManageSeries != tUDO.ManageSeries)
                            {
                                objUO.ManageSeries = tUDO.ManageSeries;
                            }
                            if (objUO.ObjectType != tUDO.ObjectType)
                            {
                                objUO.ObjectType = tUDO.ObjectType;
                            }
                            if (objUO.OverwriteDllfile != tUDO.OverwriteDllfile)
                            {
                                objUO.OverwriteDllfile = tUDO.OverwriteDllfile;
                            }
                            if (objUO.CanArchive != tUDO.CanArchive)
                            {
                                objUO.CanArchive = tUDO.CanArchive;
                            }
                            if (objUO.EnableEnhancedForm != tUDO.EnableEnhancedForm)
                            {
                                objUO.EnableEnhancedForm = tUDO.EnableEnhancedForm;
                            }
                            if (objUO.FatherMenuID != tUDO.FatherMenuID)
                            {
                                objUO.FatherMenuID = tUDO.FatherMenuID;
                            }
                            // An existing FormSRF is replaced only when both the stored value and
                            // the definition value are non-empty and differ. An object stored
                            // without a form file does not get one here.
                            if (!String.IsNullOrEmpty(objUO.FormSRF) && !String.IsNullOrEmpty(tUDO.FormSRF) && objUO.FormSRF != tUDO.FormSRF)
                            {
                                objUO.FormSRF = tUDO.FormSRF;
                            }                            
                            if (objUO.MenuCaption != tUDO.MenuCaption)
                            {
                                objUO.MenuCaption = tUDO.MenuCaption;
                            }
                            if (objUO.MenuItem != tUDO.MenuItem)
                            {
                                objUO.MenuItem = tUDO.MenuItem;
                            }
                            if (objUO.RebuildEnhancedForm != tUDO.RebuildEnhancedForm)
                            {
                                objUO.RebuildEnhancedForm = tUDO.RebuildEnhancedForm;
                            }
                            if (objUO.Position != tUDO.Position)
                            {
                                objUO.Position = tUDO.Position;
                            }
                            if (objUO.UseUniqueFormType != tUDO.UseUniqueFormType)
                            {
                                objUO.UseUniqueFormType = tUDO.UseUniqueFormType;
                            }
                            //Collect existing child- and findcolumn tables
                            existingChildTables = new List<string>();
                            // Walks every stored child table line, skipping lines with an empty
                            // Code. A line whose TableName matches a definition entry, ignoring
                            // case, takes that entry's LogTableName. The definition's own spelling
                            // of the name is then remembered, so the add step below skips it.
                            // Stored lines with no match in the definition stay unchanged; none
                            // are removed.
                            for (childTableIndex = 0; childTableIndex < objUO.ChildTables.Count; childTableIndex++)
                            {
                                objUO.ChildTables.SetCurrentLine(childTableIndex);
                                if (objUO.ChildTables.Code.Length != 0)
                                {
                                    bSon_ChildtableExists = false;
                                    foreach (EvbetixObjectDefinition.EvbetixUserObjectMD_ChildTables tOBJ in tUDO.ChildTables)
                                    {
                                        if (objUO.ChildTables.TableName.Equals(tOBJ.TableName, StringComparison.OrdinalIgnoreCase))
                                        {
                                            if (!objUO.ChildTables.LogTableName.Equals(tOBJ.LogTableName))
                                            {
                                                objUO.ChildTables.LogTableName = tOBJ.LogTableName;
                                            }
                                            existingChildTables.Add(tOBJ.TableName);
                                            bSon_ChildtableExists = true;
                                            break;
                                        }
                                    }
                                }
                            }
                            foreach (EvbetixObjectDefinition.EvbetixUserObjectMD_ChildTables tOBJ in tUDO.ChildTables)
                            {
                                if (!existingChildTables.Contains(tOBJ.TableName))
                                {
                                    if (objUO.ChildTables.Count == 1)
                                    {
                                        objUO.ChildTables.SetCurrentLine(0);
                                        if (objUO.ChildTables.TableName.Length > 0)
                                        {
                                            objUO.ChildTables.Add();
                                        }
                                    }
                                    else
                                    {
                                        objUO.ChildTables.Add();
                                    }
                                    objUO.ChildTables.LogTableName = tOBJ.LogTableName;
                                    objUO.ChildTables.TableName = tOBJ.TableName;
                                }
                            }
                            // Find columns are reconciled the same way. They are matched by
                            // ColumnAlias ignoring case, and only their description is updated.
                            existingFindColumns = new List<string>();
                            for (findColumnIndex = 0; findColumnIndex < objUO.FindColumns.Count; findColumnIndex++)
                            {
                                objUO.FindColumns.SetCurrentLine(findColumnIndex);
                                if (objUO.FindColumns.Code.Length != 0)
                                {
                                    bSon_FindColumnExists = false;
                                    foreach (EvbetixObjectDefinition.EvbetixUserObjectMD_FindColumns tOBJ in tUDO.FindColumns)
                                    {
                                        if (objUO.FindColumns.ColumnAlias.Equals(tOBJ.ColumnAlias, StringComparison.OrdinalIgnoreCase))
                                        {
                                            if (!objUO.FindColumns.ColumnDescription.Equals(tOBJ.ColumnDescription))
                                            {
                                                objUO.FindColumns.ColumnDescription = tOBJ.ColumnDescription;
                                            }
                                            existingFindColumns.Add(tOBJ.ColumnAlias);
                                            bSon_FindColumnExists = true;
                                            break;
                                        }
                                    }
                                }
                            }
                            foreach (EvbetixObjectDefinition.EvbetixUserObjectMD_FindColumns tOBJ in tUDO.FindColumns)
                            {
                                if (!existingFindColumns.Contains(tOBJ.ColumnAlias))
                                {
                                    if (objUO.FindColumns.Count == 1)
                                    {
                                        objUO.FindColumns.SetCurrentLine(0);
                                        if (objUO.FindColumns.Code.Length > 0)
                                        {
                                            objUO.FindColumns.Add();
                                        }
                                    }
                                    else
                                    {
                                        objUO.FindColumns.Add();
                                    }
                                    objUO.FindColumns.ColumnAlias = tOBJ.ColumnAlias;
                                    objUO.FindColumns.ColumnDescription = tOBJ.ColumnDescription;
                                }
                            }
                            // Saves all changes made above in one call. Update runs even when no
                            // property differed.
                            iUOresultUpd = objUO.Update();
                            if (iUOresultUpd != 0)
                            {
                                // The format indices put the arguments in the order code,
                                // description, number.
                                evbetixApplication.StatusBar.SetText(String.Format("{2} Update Error: {0} ({1})", evbetixCompany.GetLastErrorDescription(), iUOresultUpd, tUDO.Code),
                                    BoMessageTime.bmt_Long, BoStatusBarMessageType.smt_Error);
                                ObjectmanagerException = ObjectmanagerException + "UpdateError";
                            }
                            else
                            {
                                evbetixApplication.StatusBar.SetText(String.Format("{0} updated", tUDO.Code), BoMessageTime.bmt_Long, BoStatusBarMessageType.smt_Warning);
                            }
                        }
                        // Released on both the add path and the update path, before the next
                        // object is requested.
                        if (System.Runtime.InteropServices.Marshal.IsComObject(objUO)) System.Runtime.InteropServices.Marshal.ReleaseComObject(objUO);
                        System.GC.Collect();
                    }

                    evbetixApplication.StatusBar.SetText("Processing fields in system tables...", BoMessageTime.bmt_Long, BoStatusBarMessageType.smt_Warning);
                    
                    // System-table fields always run with bTableExist true, so the table's stored
                    // fields are read and matched first. The table name is passed as given,
                    // without '@'.
                    foreach (EvbetixObjectDefinition.EvbetixSystemTablesMDClass tUST in objDef.EvbetixSystemTablesMD)
                    {                        
                        UpdateUdf(ref evbetixCompany, ref evbetixApplication, tUST.TableName, tUST.EvbetixUserFieldsMD, true, false);
                    }
                }
                catch (Exception ex)
                {
                    // Only the message reaches the status bar; the exception is not rethrown.
                    evbetixApplication.StatusBar.SetText(String.Format("Processing failed: {0}", ex.Message),
                                    BoMessageTime.bmt_Long, BoStatusBarMessageType.smt_Error);
                    ObjectmanagerException = ObjectmanagerException + "ProcessingError";
                }

                // Shown even after the inner block caught an exception, so this text doesn't mean
                // every step worked; ObjectmanagerException tells that.
                evbetixApplication.StatusBar.SetText(String.Format("Datendefinition for Plugin \"{0}\" was created.", sPluginCode), BoMessageTime.bmt_Short, BoStatusBarMessageType.smt_Success);
            }
            catch (Exception ex)
            {
                // Replaces, rather than appends to, any markers collected so far.
                ObjectmanagerException = ex.Message + "Source: " + ex.Source;
                bResult = false;
            }
            return bResult;
        }

        /// <summary>
        /// Reconciles one table's fields with the definition list in two passes. The first matches
        /// stored fields by name and updates them; the second adds every definition field that
        /// found no match. TableID is the table name in the form stored with its fields, with '@'
        /// for user tables. bTableExist false skips the first pass, so every field is added. The
        /// first pass also changes the list's ValidValues, because matched values are removed from
        /// them.
        /// </summary>
        private void UpdateUdf(ref SAPbobsCOM.Company evbetixCompany, ref SAPbouiCOM.Application evbetixApplication, string TableID, List<EvbetixObjectDefinition.EvbetixUserFieldsMDClass> EvbetixUserFieldsMD, bool bTableExist, bool bRemoveUdf)
        {
            // Names of the definition fields found on the table; the second pass adds only names
            // missing here. Entries keep the definition's spelling, so a match that differs only
            // in case still excludes the field from being added.
            List<string> addedUDF = new List<String>();

            #region UDF Target System <> Datendefinititon.xml
            if (bTableExist)
            {
                List<int> udfExists = new List<int>();
                Recordset rsTableUDFS = (Recordset)evbetixCompany.GetBusinessObject(BoObjectTypes.BoRecordset);
                // Single quotes are doubled before the name goes into the SQL literal, and a null
                // TableID becomes an empty name.
                string sqlTableID = (TableID ?? "").Replace("'", "''");
                // The two statements differ only in quoting. HANA folds unquoted names to upper
                // case, so the mixed-case column names are quoted there.
                if (!bHana)
                {
                    rsTableUDFS.DoQuery("SELECT FieldID FROM CUFD WHERE TableID = '" + sqlTableID + "'");
                }
                else
                {
                    rsTableUDFS.DoQuery("SELECT \"FieldID\" FROM \"CUFD\" WHERE \"TableID\" = '" + sqlTableID + "'");
                }
                if (rsTableUDFS.RecordCount > 0)
                {
                    rsTableUDFS.MoveFirst();
                    // Copies the FieldID of each row into udfExists. The recordset is then
                    // released before any field object is requested.
                    for (var rUDF = 0; rUDF < rsTableUDFS.RecordCount; rUDF++)
                    {
                        udfExists.Add((int)rsTableUDFS.Fields.Item(0).Value);
                        rsTableUDFS.MoveNext();
                    }
                }
                if (System.Runtime.InteropServices.Marshal.IsComObject(rsTableUDFS)) System.Runtime.InteropServices.Marshal.ReleaseComObject(rsTableUDFS);
                System.GC.Collect();


                foreach (int udfIndex in udfExists)
                {
                    UserFieldsMD udfSystemUDF = (UserFieldsMD)evbetixCompany.GetBusinessObject(BoObjectTypes.oUserFields);
                    // Loads the field by table and FieldID. If it cannot be loaded it is skipped,
                    // and nothing goes into addedUDF for it, so a definition field with its name
                    // is left for the add pass.
                    if (udfSystemUDF.GetByKey(TableID, udfIndex))
                    {
                        // Compares the stored field against each definition field by name,
                        // ignoring case. The break after the first match means at most one
                        // definition entry is applied to each stored field.
                        foreach (EvbetixObjectDefinition.EvbetixUserFieldsMDClass tUDF in EvbetixUserFieldsMD)
                        {
                            if (udfSystemUDF.Name.Equals(tUDF.Name, StringComparison.OrdinalIgnoreCase))
                            {
                                addedUDF.Add(tUDF.Name);
                                bool updateUDF = false;

                                // Each differing property is copied and sets updateUDF, so Update
                                // runs only when at least one value changed. The test compares the
                                // full definition description, while the stored value is cut to 30
                                // characters.
                                if (!udfSystemUDF.Description.Equals(tUDF.Description))
                                {
                                    udfSystemUDF.Description = tUDF.Description.Length > 30 ? tUDF.Description.Substring(0, 30) : tUDF.Description;
                                    updateUDF = true;
                                }
                                
                                if (udfSystemUDF.Type != tUDF.Type)
                                {
                                    udfSystemUDF.Type = tUDF.Type;
                                    updateUDF = true;
                                }
                                
                                if (udfSystemUDF.SubType != tUDF.SubType)
                                {
                                    udfSystemUDF.SubType = tUDF.SubType;
                                    updateUDF = true;
                                }
                                
                                if (!udfSystemUDF.DefaultValue.Equals(tUDF.DefaultValue))
                                {
                                    udfSystemUDF.DefaultValue = tUDF.DefaultValue;
                                    updateUDF = true;
                                }
                                
                                if (udfSystemUDF.Mandatory != tUDF.Mandatory)
                                {
                                    udfSystemUDF.Mandatory = tUDF.Mandatory;
                                    updateUDF = true;
                                }
                                
                                // Size and EditSize are compared only for non-memo fields. The
                                // type tested is the field's type after the assignment above,
                                // which by then equals the definition's type.
                                if (udfSystemUDF.Type != BoFieldTypes.db_Memo)
                                {
                                    if (udfSystemUDF.Size != tUDF.Size)
                                    {
                                        udfSystemUDF.Size = tUDF.Size;
                                        updateUDF = true;
                                    }
                                    
                                    if (udfSystemUDF.EditSize != tUDF.EditSize)
                                    {
                                        udfSystemUDF.EditSize = tUDF.EditSize;
                                        updateUDF = true;
                                    }
                                }
                                // Each non-empty stored valid value is searched for in the
                                // definition list. A match takes the definition's description, cut
                                // to 254 characters, and is removed from the definition list, so
                                // the add loop below doesn't add it again. A stored value missing
                                // from the definition is only reported and stays on the field. For
                                // example, with A and B stored and B and C defined, B is matched
                                // and removed, A is reported, and C remains to be added.
                                List<string> existingValidValues = new List<string>();
                                for (var validValueIndex = 0; validValueIndex < udfSystemUDF.ValidValues.Count; validValueIndex++)
                                {
                                    udfSystemUDF.ValidValues.SetCurrentLine(validValueIndex);
                                    if (udfSystemUDF.ValidValues.Value.Length != 0)
                                    {
                                        bool bValidValuesExists = false;
                                        // The search runs from the end, which keeps the indices
                                        // valid after RemoveAt. It stops at the first value that
                                        // is equal in a case-sensitive comparison.
                                        for (var vv = tUDF.ValidValues.Count - 1; vv >= 0; vv--)
                                        {
                                            if (udfSystemUDF.ValidValues.Value.Equals(tUDF.ValidValues[vv].Value, StringComparison.Ordinal))
                                            {
                                                if (!udfSystemUDF.ValidValues.Description.Equals(tUDF.ValidValues[vv].Description))
                                                {
                                                    udfSystemUDF.ValidValues.Description = tUDF.ValidValues[vv].Description.Length > 254 ? tUDF.ValidValues[vv].Description.Substring(0, 254) : tUDF.ValidValues[vv].Description;
                                                    updateUDF = true;
                                                }
                                                tUDF.ValidValues.RemoveAt(vv);
                                                bValidValuesExists = true;
                                                break;
                                            }
                                        }
                                        if (!bValidValuesExists)
                                        {
                                            evbetixApplication.StatusBar.SetText(String.Format("{0}.U_{1}: Valid value {2} must be removed manually.", TableID, udfSystemUDF.Name, udfSystemUDF.ValidValues.Value),
                                                BoMessageTime.bmt_Long, BoStatusBarMessageType.smt_Error);
                                        }
                                    }
                                }
                                // Adds the definition values left after matching. When the
                                // collection has a single line with an empty Value, that line is
                                // treated as an unused placeholder and reused; otherwise Add
                                // creates a line first. Each added value sets updateUDF.
                                for (var vv = 0; vv < tUDF.ValidValues.Count; vv++)
                                {
                                    if (udfSystemUDF.ValidValues.Count == 1)
                                    {
                                        if (udfSystemUDF.ValidValues.Value.Length > 0)
                                        {
                                            udfSystemUDF.ValidValues.Add();
                                        }
                                    }
                                    else
                                    {
                                        udfSystemUDF.ValidValues.Add();
                                    }
                                    udfSystemUDF.ValidValues.Value = tUDF.ValidValues[vv].Value;
                                    udfSystemUDF.ValidValues.Description = tUDF.ValidValues[vv].Description;
                                    updateUDF = true;
                                }
                                // LinkedUDO and LinkedTable are assigned when the definition has
                                // them but don't set updateUDF, so they are saved only together
                                // with some other change.
                                if (!String.IsNullOrEmpty(tUDF.LinkedUDO))
                                {
                                    udfSystemUDF.LinkedUDO = tUDF.LinkedUDO;
                                }
                                if (!String.IsNullOrEmpty(tUDF.LinkedTable))
                                {
                                    udfSystemUDF.LinkedTable = tUDF.LinkedTable;
                                }
                                // Update is skipped when nothing differed, so an unchanged field
                                // produces neither a call nor a status text.
                                if (updateUDF)
                                {
                                    int resultUDF = udfSystemUDF.Update();
                                    if (resultUDF != 0)
                                    {
                                        evbetixApplication.StatusBar.SetText(String.Format("{0}.U_{1}: Update Error: {2} ({3})", TableID, udfSystemUDF.Name, evbetixCompany.GetLastErrorDescription(), resultUDF),
                                            BoMessageTime.bmt_Long, BoStatusBarMessageType.smt_Error);
                                        ObjectmanagerException = ObjectmanagerException + "UpdateError";
                                    }
                                    else
                                    {
                                        evbetixApplication.StatusBar.SetText(String.Format("{0}.U_{1}: updated", TableID, udfSystemUDF.Name), BoMessageTime.bmt_Long, BoStatusBarMessageType.smt_Warning);

                                    }
                                }
                                break;
                            }
                        }
                    }
                    // Released for every stored field, whether or not GetByKey succeeded.
                    if (System.Runtime.InteropServices.Marshal.IsComObject(udfSystemUDF)) System.Runtime.InteropServices.Marshal.ReleaseComObject(udfSystemUDF);
                    System.GC.Collect();
                }
            }
            #endregion

            #region UDF in Datendefititon.xml <> Target System
            // Second pass: creates each definition field that was not matched above. With
            // bTableExist false, that is every field in the list.
            foreach (EvbetixObjectDefinition.EvbetixUserFieldsMDClass TUDF in EvbetixUserFieldsMD)
            {
                if (!addedUDF.Contains(TUDF.Name))
                {
                    UserFieldsMD udfSystemUDF = (UserFieldsMD)evbetixCompany.GetBusinessObject(BoObjectTypes.oUserFields);

                    // A new field object takes its table, name, description cut to 30 characters,
                    // type, subtype, default and mandatory flag from the definition, before the
                    // optional settings below.
                    udfSystemUDF.TableName = TableID;
                    udfSystemUDF.Name = TUDF.Name;
                    udfSystemUDF.Description = TUDF.Description.Length > 30 ? TUDF.Description.Substring(0, 30) : TUDF.Description;
                    udfSystemUDF.Type = TUDF.Type;
                    udfSystemUDF.SubType = TUDF.SubType;
                    udfSystemUDF.DefaultValue = TUDF.DefaultValue;
                    udfSystemUDF.Mandatory = TUDF.Mandatory;
                    if (!String.IsNullOrEmpty(TUDF.LinkedUDO))
                    {
                        udfSystemUDF.LinkedUDO = TUDF.LinkedUDO;
                    }
                    // Size and EditSize are set only when non-zero, so a zero leaves the API's
                    // default in place.
                    if (TUDF.Size != 0)
                    {
                        udfSystemUDF.Size = TUDF.Size;
                    }
                    if (TUDF.EditSize != 0)
                    {
                        udfSystemUDF.EditSize = TUDF.EditSize;
                    }
                    if (TUDF.ValidValues.Count > 0)
                    {
                        var indexValidValue = 0;
                        foreach (EvbetixObjectDefinition.EvbetixValidValuesMDClass tValidValue in TUDF.ValidValues)
                        {
                            if (tValidValue.Value.Length != 0)
                            {
                                if (indexValidValue > 0)
                                {
                                    udfSystemUDF.ValidValues.Add();
                                }
                                indexValidValue++;
                                udfSystemUDF.ValidValues.Value = tValidValue.Value;
                                udfSystemUDF.ValidValues.Description = tValidValue.Description.Length > 254 ? tValidValue.Description.Substring(0, 254) : tValidValue.Description;
                            }
                        }
                    }
                    // This Size assignment comes after the one above, so for a linked table it
                    // overrides any Size given in the definition.
                    if (!String.IsNullOrEmpty(TUDF.LinkedTable))
                    {
                        udfSystemUDF.Size = 8;  // necessary because Size value from xml-file is negative
                        udfSystemUDF.LinkedTable = TUDF.LinkedTable;
                    }
                    // A failed add is reported and recorded, and the loop goes on to the next
                    // field either way.
                    int resultUDF = udfSystemUDF.Add();
                    if (resultUDF != 0)
                    {
                        evbetixApplication.StatusBar.SetText(String.Format("{0}.U_{1}: Creation Error: {2} ({3})", TableID, udfSystemUDF.Name, evbetixCompany.GetLastErrorDescription(), resultUDF),
                         BoMessageTime.bmt_Long, BoStatusBarMessageType.smt_Error);
                        ObjectmanagerException = ObjectmanagerException + "CreationError";
                    }
                    else
                    {
                        evbetixApplication.StatusBar.SetText(String.Format("{0}.U_{1}: created", TableID, udfSystemUDF.Name), BoMessageTime.bmt_Long, BoStatusBarMessageType.smt_Warning);
                    }
                    // Each created field object is released before the next one is requested.
                    if (System.Runtime.InteropServices.Marshal.IsComObject(udfSystemUDF)) System.Runtime.InteropServices.Marshal.ReleaseComObject(udfSystemUDF);
                    System.GC.Collect();
                }
            }
            #endregion
        }
        #endregion
    }
}
