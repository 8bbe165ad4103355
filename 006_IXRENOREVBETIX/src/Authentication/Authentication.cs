/*
 * Creates and reads a tree of SAP Business One user permissions for the framework and its plugins.
 * When form type 951 is about to close, an item event starts a background thread. That thread
 * collects the rights strings from every plugin, splits each pipe-separated path, and adds any
 * missing node under the framework root through the DI UserPermissionTree object. If anything was
 * created, it asks the user to log in again. GetPermission and GetPermissionEx turn a pipe path
 * back into a node's AbsId by walking OUPT by name, parent and level, then read the current user's
 * level for that node; superusers get write access without that lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SAPbouiCOM;
using SAPbobsCOM;

namespace IXRENOR.EVBETIX.Authentication
{
    public class Authentication : ISBOAuthentication
    {
        /// <summary>
        /// Framework reference that supplies the UI application, the DI company, the plugin list,
        /// translations and the query helper that the methods here go through.
        /// </summary>
        private ISBORef evbetixRef;

        public Authentication(ISBORef FrameWorkRef)
        {
            evbetixRef = FrameWorkRef;
        }

        #region Internal Events

        /// <summary>
        /// Always returns true, so the event is never cancelled. The permission work runs on a
        /// separate thread, so this handler returns without waiting for the DI calls.
        /// </summary>
        internal bool evbetixApp_ItemEvent(string FormUID, ref SAPbouiCOM.ItemEvent pVal)
        {
            bool BubbleEvent = true;

            // Reacts only to the before-action of closing form type 951; every other event passes
            // through without any work.
            if (pVal.FormType == 951 && pVal.BeforeAction == true && pVal.EventType == BoEventTypes.et_FORM_CLOSE)
            {
                System.Threading.Thread thrSec = new System.Threading.Thread(new System.Threading.ThreadStart(CreatePermission));
                thrSec.Start();
            }

            return BubbleEvent;
        }
        #endregion

        #region Permissions
        /// <summary>
        /// Merges the path lists of every plugin into one list before any node is written, then
        /// hands it to the public overload. The status bar text is cleared afterwards whether or
        /// not anything was created.
        /// </summary>
        private void CreatePermission()
        {
            evbetixRef.EVBETIX_Application.StatusBar.SetText(evbetixRef.Translation.GetText("E000", TranslationFieldTyp.Message, "Berechtigungen werden geprüft und erstellt ..."), BoMessageTime.bmt_Medium, SAPbouiCOM.BoStatusBarMessageType.smt_Warning);

            List<string> Permission = new List<string>();
            foreach (IPlugin plugin in evbetixRef.PluginList)
            {
                Permission.AddRange(plugin.GetUserRights());
            }
            {
                bool blnNewPermission = CreatePermission(Permission);
                evbetixRef.EVBETIX_Application.StatusBar.SetText("", BoMessageTime.bmt_Short);
                // The log-in message appears only when at least one node was added in this run.
                if (blnNewPermission)
                {
                    evbetixRef.EVBETIX_Application.MessageBox(evbetixRef.Translation.GetText("E000", TranslationFieldTyp.Message, "Neue Berechtigungen wurden angelegt. Bitte melden Sie sich erneut an um die Änderungen zu übernehmen."), 1, "", "", "");
                }
            }
        }

        /// <summary>
        /// Each entry is a pipe-separated path read from the root downward. For every entry the
        /// framework root is ensured first. Then each segment is added with the previous segment as
        /// its parent, so "A|B" puts A under the root and B under A. Returns true if any Add in the
        /// whole list succeeded, no matter how many later calls found their nodes already present.
        /// </summary>
        public bool CreatePermission(List<string> oPermission)
        {
            bool blnNewPermission = false;
            foreach (string allPermissions in oPermission)
            {
                string[] splitPermissions = allPermissions.Split('|');

                // Ensures the root node, named after the framework and using that name as its ID
                // too, exists before any child is attached to it.
                blnNewPermission = (AddPermission(evbetixRef.FrameWorkName, evbetixRef.FrameWorkName) == true ? true : blnNewPermission);

                // The walk starts at the root; its ID replaces spaces with underscores, the same
                // way the child IDs are built.
                String strLastLabel = evbetixRef.FrameWorkName;
                String strLastID = strLastLabel.Replace(" ", "_");
                // One lookup object is reused for every segment, to check whether an ID already
                // exists and under which parent.
                SAPbobsCOM.UserPermissionTree oExisting = (SAPbobsCOM.UserPermissionTree)evbetixRef.EVBETIX_Company.GetBusinessObject(SAPbobsCOM.BoObjectTypes.oUserPermissionTree);

                for (int i = 0; i < splitPermissions.Length; i++)
                {
                    // IDs use underscores in place of spaces, while names keep the original label.
                    // An ID that already stands under another parent gets the parent's ID behind
                    // it, so the node is created under its own parent. The ternary only ever
                    // raises the flag and never lowers it.
                    string strID = splitPermissions[i].Replace(" ", "_");
                    // Example: the segment "Orders" is already stored under "Sales" and is now met
                    // under "Purchase", so it becomes "Orders_Purchase". The lookup uses the same
                    // 20-character cut as the stored IDs.
                    if (oExisting.GetByKey(strID.Length > 20 ? strID.Substring(0, 20) : strID) && oExisting.ParentID != strLastID)
                        strID = strID + "_" + strLastID;
                    // The ID is cut again because the suffix can push it past 20 characters; for
                    // example 15 + 1 + 10 = 26 characters becomes the first 20.
                    strID = (strID.Length > 20 ? strID.Substring(0, 20) : strID);
                    blnNewPermission = (AddPermission(strLastID, strLastLabel, strID, splitPermissions[i]) == true ? true : blnNewPermission);

                    // The current segment becomes the parent of the next segment in the same path.
                    strLastLabel = splitPermissions[i];
                    strLastID = strID;
                }
            }
            return blnNewPermission;
        }

        /// <summary>
        /// Root-only form. The empty child ID and name make the four-argument overload skip its
        /// child block.
        /// </summary>
        private bool AddPermission(string sMasterID, string sMasterName)
        {
            return AddPermission(sMasterID, sMasterName, "", "");
        }


        /// <summary>
        /// Adds the master node if it is missing, then optionally the child under it, using one
        /// UserPermissionTree object for both. Returns true only if an Add succeeded and no failed
        /// Add left an error description. A node that already exists is neither added nor counted.
        /// </summary>
        private bool AddPermission(string sMasterID, string sMasterName, string sChildID, string sChildName)
        {
            bool sReturn = false;
            int iHandle;
            int ierrCode;
            string sErrDesc = "";

            SAPbobsCOM.UserPermissionTree oUserPermission = (SAPbobsCOM.UserPermissionTree)evbetixRef.EVBETIX_Company.GetBusinessObject(SAPbobsCOM.BoObjectTypes.oUserPermissionTree);

            // 20 chars should be enough otherwise it may cause bigger trouble otherwise
            if (sMasterID.Length > 20)
            {
                sMasterID = sMasterID.Substring(0, 20);
            }

            // 20 chars should be enough otherwise it may cause bigger trouble otherwise
            if (sChildID.Length > 20)
            {
                sChildID = sChildID.Substring(0, 20);
            }

            // An ID already present in OUPT is left exactly as it is, including its name and
            // options.
            if (ExistPermission(sMasterID) == false)
            {
                oUserPermission.PermissionID = sMasterID;
                string strPermNameMaster = sMasterName;
                // A leading "{...}" prefix is removed from the display name. For "{X1}Orders",
                // LastIndexOf("}") is 3, start is 4 and the name becomes "Orders".
                // GetPermissionAbsId strips names the same way, so lookups by name match.
                if (strPermNameMaster.StartsWith("{") == true)
                {
                    int start = strPermNameMaster.LastIndexOf("}") + 1;
                    strPermNameMaster = strPermNameMaster.Substring(start, strPermNameMaster.Length - start);
                }
                oUserPermission.Name = ((strPermNameMaster.Length > 40) ? strPermNameMaster.Substring(0, 40) : strPermNameMaster); // limits on string length must be respected, so cut it down
                // New nodes offer the full, read-only and none levels.
                oUserPermission.Options = BoUPTOptions.bou_FullReadNone;

                iHandle = oUserPermission.Add();

                if (iHandle == 0)
                {
                    sReturn = true;
                }
                else
                {
                    // The error description is kept so that the final return reports false even if
                    // the other Add succeeded.
                    evbetixRef.EVBETIX_Company.GetLastError(out ierrCode, out sErrDesc);
                }
            }

            // Both child ID and name must be non-empty; this is how the two-argument overload
            // skips this block.
            if ((sChildID != "") && (sChildName != ""))
            {
                if (ExistPermission(sChildID) == false)
                {
                    oUserPermission.PermissionID = sChildID;
                    string strPermNameChild = sChildName;
                    if (strPermNameChild.StartsWith("{") == true)
                    {
                        int start = strPermNameChild.LastIndexOf("}") + 1;
                        strPermNameChild = strPermNameChild.Substring(start, strPermNameChild.Length - start);
                    }
                    oUserPermission.Name = ((strPermNameChild.Length > 40) ? strPermNameChild.Substring(0, 40) : strPermNameChild);
                    oUserPermission.Options = BoUPTOptions.bou_FullReadNone;
                    // The parent is the master ID after its 20-character cut, so it matches the ID
                    // stored for the master.
                    oUserPermission.ParentID = sMasterID;
                    iHandle = oUserPermission.Add();

                    if (iHandle == 0)
                    {
                        sReturn = true;
                    }
                    else
                    {
                        evbetixRef.EVBETIX_Company.GetLastError(out ierrCode, out sErrDesc);
                    }
                }
            }
            return (sReturn && (sErrDesc == ""));
        }

        /// <summary>
        /// Liefert true wenn die Permission vorhanden ist
        /// </summary>
        /// <param name="sMasterID"></param>
        /// <returns></returns>
        private bool ExistPermission(string sMasterID)
        {
            // Only a count of exactly one is treated as present; zero rows give false.
            return evbetixRef.evbetixDI.EVBETIXExecuteCommandSingleValue(String.Format("select Count([AbsId]) from dbo.[OUPT] WHERE [AbsId] = '{0}'", EscapeSqlValue(sMasterID))).ToString() == "1";
        }

        /// <summary>
        /// Returns "W", "R" or "N" for the current user's access to a pipe path. Any exception, for
        /// example when the user's internal key can't be parsed, leaves the result at its initial
        /// "N".
        /// </summary>
        public string GetPermission(string sPermission)
        {
            string e = "N";

            try
            {
                string sUserCode = evbetixRef.EVBETIX_Company.UserName.ToString();

                Boolean isSuperUser = false;
                // The internal key links the user to their USR3 permission rows.
                int iUserKey = int.Parse(evbetixRef.evbetixDI.EVBETIXExecuteCommandSingleValue(String.Format(@"SELECT [INTERNAL_K] FROM dbo.[OUSR] WHERE [USER_CODE] = '{0}'", EscapeSqlValue(sUserCode))).ToString());
                // If the superuser lookup throws, the user is handled as a normal user.
                try
                {
                    string sUserIsSuper = evbetixRef.evbetixDI.EVBETIXExecuteCommandSingleValue(String.Format(@"SELECT [SUPERUSER] FROM dbo.[OUSR] WHERE [USER_CODE] = '{0}'", EscapeSqlValue(sUserCode))).ToString();

                    switch (sUserIsSuper)
                    {
                        case "Y":
                            isSuperUser = true;
                            break;

                        case "N":
                            isSuperUser = false;
                            break;
                    }
                }
                catch
                {
                }

                // Superusers skip the tree lookup and get "W".
                if (!isSuperUser)
                {
                    string sPermAbsId = GetPermissionAbsId(sPermission);

                    // Prüfung nur für unteren Leaf möglich, da sonst die Havarie fehlt!!!
                    object oResult = evbetixRef.evbetixDI.EVBETIXExecuteCommandSingleValue(string.Format(@"SELECT [Permission] FROM dbo.[USR3] WHERE [PermId] = '{0}' and [UserLink] = {1}", EscapeSqlValue(sPermAbsId), iUserKey));

                    // A missing or empty USR3 value means the user has no entry for that node and
                    // gets "N".
                    if (oResult != null)
                    {
                        if (!string.IsNullOrEmpty(oResult.ToString()))
                        {
                            // F becomes "W", R and N pass through, and V defers to the node's
                            // direct children through GetTopPermission. Any other value keeps "N".
                            switch (oResult.ToString())
                            {
                                case "F":
                                    {
                                        e = "W";
                                        break;
                                    }
                                case "R":
                                    {
                                        e = "R";
                                        break;
                                    }
                                case "N":
                                    {
                                        e = "N";
                                        break;
                                    }
                                case "V":
                                    {
                                        e = GetTopPermission(iUserKey, sPermAbsId);
                                        break;
                                    }
                            }
                        }
                        else
                        {
                            e = "N";
                        }
                    }
                    else
                    {
                        e = "N";
                    }
                }
                else
                {
                    e = "W";
                }
            }
            catch
            {
            }
            return e;
        }

        /// <summary>
        /// Same user and superuser checks as GetPermission, but returns the enum. For normal users,
        /// GetSystemPermission reads the level of the resolved node; any exception leaves
        /// UserPermission.Non.
        /// </summary>
        public UserPermission GetPermissionEx(string sPermission)
        {
            UserPermission e = UserPermission.Non;

            try
            {
                string sUserCode = evbetixRef.EVBETIX_Company.UserName.ToString();

                Boolean isSuperUser = false;
                int iUserKey = int.Parse(evbetixRef.evbetixDI.EVBETIXExecuteCommandSingleValue(String.Format(@"SELECT [INTERNAL_K] FROM dbo.[OUSR] WHERE [USER_CODE] = '{0}'", EscapeSqlValue(sUserCode))).ToString());
                try
                {
                    string sUserIsSuper = evbetixRef.evbetixDI.EVBETIXExecuteCommandSingleValue(String.Format(@"SELECT [SUPERUSER] FROM dbo.[OUSR] WHERE [USER_CODE] = '{0}'", EscapeSqlValue(sUserCode))).ToString();

                    switch (sUserIsSuper)
                    {
                        case "Y":
                            isSuperUser = true;
                            break;

                        case "N":
                            isSuperUser = false;
                            break;
                    }
                }
                catch
                {
                }

                if (!isSuperUser)
                {
                    // Prüfung nur für unteren Leaf möglich, da sonst die Havarie fehlt!!!
                    e = evbetixRef.evbetixDI.GetSystemPermission(GetPermissionAbsId(sPermission));
                }
                else
                {
                    e = UserPermission.Write;
                }
            }
            catch
            {
            }
            return e;
        }

        /// <summary>
        /// Resolves a pipe path to the AbsId of its last node by descending from the framework
        /// root. The first segment is searched at level 2 with the root as parent, the next at
        /// level 3 under that result, and so on. "Sales|Orders" takes two queries, and the second
        /// uses the AbsId returned by the first.
        /// </summary>
        private string GetPermissionAbsId(string sPermission)
        {
            string[] Permission = sPermission.Split('|');

            string sPermAbsId = evbetixRef.FrameWorkName;

            int iLevel = 2;

            foreach (string allPermissions in Permission)
            {
                string sPermissionName = allPermissions;
                if (sPermissionName.StartsWith("{") == true)
                {
                    int start = sPermissionName.LastIndexOf("}") + 1;
                    sPermissionName = sPermissionName.Substring(start, sPermissionName.Length - start);
                }

                string sSql = string.Format(@"SELECT [AbsId] FROM dbo.[OUPT] WHERE [Name] = '{0}' AND [FathId] = '{1}' AND [Levels] = {2}", EscapeSqlValue(sPermissionName), EscapeSqlValue(sPermAbsId), iLevel);
                sPermAbsId = evbetixRef.evbetixDI.EVBETIXExecuteCommandSingleValue(sSql).ToString();

                iLevel = iLevel + 1;
            }

            return sPermAbsId;
        }

        /// <summary>
        /// Used when a node's own entry is V. Checks only the direct children in OUPT and returns
        /// the strongest level any child grants. Example: children with R, N and F give "W";
        /// children with only N, or with no USR3 rows, give "N".
        /// </summary>
        private string GetTopPermission(int iUserKey, string PermId)
        {
            string sRet = "N";

            System.Data.DataTable dtResult = evbetixRef.evbetixDI.EVBETIXExecuteCommandDataTable(String.Format(@"SELECT [AbsId] FROM dbo.[OUPT] WHERE [FathId] = '{0}'", EscapeSqlValue(PermId)));

            foreach (System.Data.DataRow dtRow in dtResult.Rows)
            {
                // Reads the user's level on each child separately, one query per child.
                object oResult = evbetixRef.evbetixDI.EVBETIXExecuteCommandSingleValue(String.Format(@"SELECT [Permission] FROM dbo.[USR3] WHERE [PermId] = '{0}' AND [UserLink] = {1}", EscapeSqlValue(dtRow[0].ToString()), iUserKey));
                if (oResult != null)
                {
                    if (!string.IsNullOrEmpty(oResult.ToString()))
                    {
                        switch (oResult.ToString())
                        {
                            case "F":
                                {
                                    // The level only ever rises: F lifts N or R to W, R lifts N to
                                    // R, and any other value leaves it unchanged.
                                    if ((sRet == "N") || (sRet == "R"))
                                        sRet = "W";
                                    break;
                                }
                            case "R":
                                {
                                    if (sRet == "N")
                                        sRet = "R";
                                    break;
                                }
                        }
                    }
                }
            }
            return sRet;
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL string literal; null is
        /// returned unchanged.
        /// </summary>
        private static string EscapeSqlValue(string sValue)
        {
            return (sValue == null ? sValue : sValue.Replace("'", "''"));
        }
        #endregion
    }
}
