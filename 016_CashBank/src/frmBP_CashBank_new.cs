/*
 * Connects a Windows Forms add-in to a running client and routes the client's application, menu
 * and item events into the Cash and Bank module. SetApplication has to run before the handlers or
 * CreateMenu, because they all reach forms, menus and message boxes through the Application object
 * it stores. The menu handler runs the modCashAndBank and mod67Update checks before opening the
 * statement form, and replaces the client's add-line and remove-line handling on BP_CBFrm forms.
 * The item handler forwards events to modCashAndBank once bHandle is set, and moves focus between
 * matrix columns on Shift+Tab. The shared module fields sBankStatementFormUID, iBankStatementRow,
 * bHandle and sFormIdentifier carry state between these handlers.
 */
using Microsoft.VisualBasic;
using System;
using System.Collections.Generic;
using System.Windows.Forms;



namespace CashBank 
{
    internal partial class frmBP_CashBank_new 
    {
        /// <summary>
        /// Client Application object stored by SetApplication; every handler below reads it.
        /// </summary>
        private SAPbouiCOM.Application EVBETIX_Application;
        /// <summary>
        /// Passed by reference to modCashAndBank.CheckUserFields before the form may open.
        /// </summary>
        private SAPbobsCOM.Company goCmp;
        /// <summary>
        /// Set in CreateMenu to the client language value times 100, so a language value of 3 gives
        /// 300; the same number is copied into modTools.giLanguageOffset.
        /// </summary>
        private int giLanguageOffset;
        /// <summary>
        /// Gate for opening the form in the menu handler; the update steps there only ever clear
        /// it.
        /// </summary>
        private bool ReStartEVBETIX;

        /// Set the form objects
        private void SetApplication()
        {
            // **********************************************************************************
            // 'Set the form objects
            // **********************************************************************************
        
            SAPbouiCOM.EvbetixGuiApi EvbetixGuiApi=null;
            string sConnectionString = null;
        
            EvbetixGuiApi = new SAPbouiCOM.EvbetixGuiApiClass();
            // Index 0 of the command line is the executable, so index 1 is the first argument the
            // client passed; with no argument GetValue(1) throws IndexOutOfRangeException before
            // Connect is reached.
            sConnectionString = Convert.ToString(System.Environment.GetCommandLineArgs().GetValue(1));
        
            EvbetixGuiApi.Connect(sConnectionString); // Connect to the running client
        
            EVBETIX_Application = EvbetixGuiApi.GetApplication(-1); // Obtain an instance of the Application object
        }

        /// **********************************************************************************
        /// Sink to the AppEvent event (shutdown...
        /// **********************************************************************************
        private void EVBETIX_Application_AppEvent(SAPbouiCOM.BoAppEventTypes EventType)
        {
            // Company change, shutdown and server termination all end the add-in's message loop,
            // so only the remaining event types are forwarded to modCashAndBank.
            if (EventType == SAPbouiCOM.BoAppEventTypes.aet_CompanyChanged) {
                Application.Exit();
            } else if (EventType == SAPbouiCOM.BoAppEventTypes.aet_ShutDown || EventType == SAPbouiCOM.BoAppEventTypes.aet_ServerTerminition) {
                Application.Exit();
            } else {
                if (EventType == SAPbouiCOM.BoAppEventTypes.aet_LanguageChanged) {
                    // A language change rebuilds the menu so its caption and giLanguageOffset
                    // follow the new language before the event is forwarded.
                    CreateMenu();
                }
                modCashAndBank.CashAndBank_AppEvent(EventType);
            }
        }

        /// **********************************************************************************
        /// EVBETIX_Application_MenuEvent
        /// **********************************************************************************
        private void EVBETIX_Application_MenuEvent(ref SAPbouiCOM.MenuEvent pVal, out bool BubbleEvent)
        {
            // Starts true so the client keeps handling the menu unless the remove-line branch
            // clears it.
            BubbleEvent = true;
            // Any exception in the form-opening steps is swallowed, so the line handling below
            // still runs.
            try {
                // **********************************************************************************
                // Sink to the MenuEvent in this case CASH AND BANK MENU
                // **********************************************************************************
                short nRet = 0;
                short nRet2 = 0;

                if (pVal.MenuUID == "BP_CBMenu" && !pVal.BeforeAction) {
                    // This return leaves the whole method, so the add-line and remove-line
                    // handling below is skipped too.
                    if (modCashAndBank.CheckUserFields(ref goCmp) == false) {
                        ReStartEVBETIX = false;
                        return;
                    }
                    // Return codes decide the flag: 0 then Add68UDF returning 0 leaves it
                    // unchanged, while 1 or -1 from Add68UDF clears it; 1 from Add67UDF
                    // reinitializes the query, runs Add68UDF and always clears it; any other value
                    // clears it.
                    nRet = (short)mod67Update.Add67UDF();
                    if (nRet == 0) {
                        nRet2 = (short)mod67Update.Add68UDF();
                        if (nRet2 == 1) {
                            ReStartEVBETIX = false;
                        } else if (nRet2 == -1) {
                            ReStartEVBETIX = false;
                        }
                    } else if (nRet == 1) {
                        modTools.InitializeQuery();
                        nRet2 = (short)mod67Update.Add68UDF();
                        ReStartEVBETIX = false;
                    } else {
                        ReStartEVBETIX = false;
                    }
                    // Runs on every path that gets past the user-field check, whatever the codes
                    // above returned.
                    mod67Update.UpdateUDFSubTypes();
                    // The form opens only when ReStartEVBETIX is still set; every failing or
                    // field-adding path above clears it and shows message 68 instead.
                    if (ReStartEVBETIX) {
                        // BubbleEvent goes by reference so the module can stop the client's own
                        // handling.
                        modCashAndBank.CashAndBank_MenuEvent(ref pVal, ref BubbleEvent);
                    } else {
                        short @ID = 68;
                        EVBETIX_Application.MessageBox(modTools.LoadMyResString(@ID), 1, "Ok", "", "");
                    }
                }
            } catch (Exception exc) {
                // NOP
            }

            short operand10 = 0;
            SAPbouiCOM.Matrix mx = null;
            SAPbouiCOM.EditText oEditText = null;
            SAPbouiCOM.Form oform = null;
            SAPbouiCOM.Matrix xoMatrix = null;
            SAPbobsCOM.Recordset oRS = null;
            short iRow = 0;
            string sQry = null;
            string sSeq = null;
            int nSeq = 0;

            // Line handling is skipped while three or fewer forms are open.
            if (EVBETIX_Application.Forms.Count > 3)
            {
                // ***** Add next line

                if (pVal.BeforeAction && pVal.MenuUID == "1292") { // ***** add line
                    // Strings.Mid is 1-based, so this compares the first eight characters and
                    // matches any form whose UID starts with BP_CBFrm; the matrix used is then the
                    // one named by sBankStatementFormUID.
                    if (Strings.Mid(EVBETIX_Application.Forms.ActiveForm.UniqueID, 1, 8) == "BP_CBFrm") {
                        mx = EVBETIX_Application.Forms.Item(modCashAndBank.sBankStatementFormUID).Items.Item("BP_Matrix").Specific as SAPbouiCOM.Matrix;
                        iRow = (short)mx.RowCount;

                        // A row is added only when the last row is not already new and no add is
                        // in progress, so repeated add commands give no second blank row.
                        if (!Convert.ToBoolean(modCBformOP.IsNewLine(iRow)) && !modCashAndBank.bAddingNewLine) {
                            modCBformOP.AddLineToMatrix(ref modCashAndBank.sBankStatementFormUID, ref iRow);
                            EVBETIX_Application.Forms.Item(modCashAndBank.sBankStatementFormUID).Mode = SAPbouiCOM.BoFormMode.fm_UPDATE_MODE; // ***** update mode
                            // Puts the cursor in the outgoing cell of the row after the old last
                            // one, so 5 rows before gives a click on row 6.
                            mx.Columns.Item("BP_MOut").Cells.Item(iRow + 1).Click(SAPbouiCOM.BoCellClickType.ct_Regular);
                        }
                    }
                }

                if (pVal.BeforeAction && pVal.MenuUID == "1293") { // ***** remove line
                    if (Strings.Mid(EVBETIX_Application.Forms.ActiveForm.UniqueID, 1, 8) == "BP_CBFrm") {
                        // For a row IsNewLine reports as new, nothing below runs, yet BubbleEvent
                        // is still cleared, so the client does not remove it either.
                        if (!Convert.ToBoolean(modCBformOP.IsNewLine(modCashAndBank.iBankStatementRow))) {
                            short nMsgID = 101;
                            // Button 1 is the first caption, Yes; No leaves the row and the
                            // database untouched.
                            if (EVBETIX_Application.MessageBox(modTools.LoadMyResString(nMsgID), 2, "&Yes", "&No", "") == 1) {
                                oRS = modCashAndBank.oCmp.GetBusinessObject(SAPbobsCOM.BoObjectTypes.BoRecordset) as SAPbobsCOM.Recordset;

                                xoMatrix = EVBETIX_Application.Forms.Item(modCashAndBank.sBankStatementFormUID).Items.Item("BP_Matrix").Specific as SAPbouiCOM.Matrix;
                                oform = EVBETIX_Application.Forms.Item(modCashAndBank.sBankStatementFormUID);

                                // The header account code and the row's BP_MId value together form
                                // the key of the OBNK row to delete.
                                oEditText = oform.Items.Item("BP_EGlAcc").Specific as SAPbouiCOM.EditText;
                                string sArray = oEditText.Value;

                                oEditText = xoMatrix.Columns.Item("BP_MId").Cells.Item(modCashAndBank.iBankStatementRow).Specific as SAPbouiCOM.EditText;
                                sSeq = oEditText.Value;

                                // A BP_MId that is not an integer, such as an empty cell, skips
                                // the database delete, but the matrix row is still removed below.
                                if (int.TryParse(sSeq, out nSeq)) {
                                    // HANA folds unquoted identifiers to upper case, so the
                                    // mixed-case column names are quoted there and left plain for
                                    // other servers.
                                    if (modCashAndBank.oCmp.DbServerType == SAPbobsCOM.BoDataServerTypes.dst_HANADB) {
                                        sQry = "DELETE FROM OBNK WHERE \"AcctCode\" = '" + modTools.SolveSingleQuotation(sArray) + "' AND \"Sequence\" = " + nSeq;
                                    } else {
                                        sQry = "DELETE FROM OBNK WHERE AcctCode = '" + modTools.SolveSingleQuotation(sArray) + "' AND Sequence = " + nSeq;
                                    }
                                    oRS.DoQuery(sQry);
                                }

                                EVBETIX_Application.Forms.Item(EVBETIX_Application.Forms.ActiveForm.UniqueID).ActiveItem =  "BP_EGlAcc";

                                xoMatrix.DeleteRow(modCashAndBank.iBankStatementRow);

                                // ***** Cleanly reset seq#s

                                for (operand10 = 1; operand10 <= xoMatrix.RowCount; operand10++) {
                                    // Renumbers BP_MSeq from 1 so no gap remains; deleting row 2
                                    // of 4 leaves 1, 2, 3.
                                    oEditText = xoMatrix.Columns.Item("BP_MSeq").Cells.Item(operand10).Specific as SAPbouiCOM.EditText;
                                    oEditText.Value = operand10.ToString();
                                }

                                // Once the matrix is empty, the add-line command is enabled again
                                // on the form.
                                if (xoMatrix.RowCount == 0) {
                                    oform.EnableMenu("1292", true);
                                }
                            }
                        }
                        // Cleared for every remove-line command on a BP_CBFrm form, so the
                        // client's own row removal never runs and this branch is the only removal.
                        BubbleEvent = false;
                    }
                }
            }
        }

        /// **********************************************************************************
        /// EVBETIX_Application_ItemEvent
        /// **********************************************************************************
        private void EVBETIX_Application_ItemEvent(string FormUID, ref SAPbouiCOM.ItemEvent pVal, out bool BubbleEvent)
        {
            // **********************************************************************************
            // Sink to the ItemEvent
            // **********************************************************************************
            SAPbouiCOM.Matrix mx = null;
            short nRowIterator = 0;
            bool bOut = false;
            bool bIn = false;
            bool bInAmount = false;
            bool bHeavyDuty = false;
            int iRow = 0;

            BubbleEvent = true;
            bOut = false; // debit out
            bIn = false; // credit in
            bInAmount = false; // add in amount
            iRow = pVal.Row; // Row
            // Shift marks the navigation shortcut; plain Tab keeps the client's default movement.
            if (pVal.Modifiers == SAPbouiCOM.BoModifiersEnum.mt_SHIFT) {
                bHeavyDuty = true; // shift held
            }
            // Character code 9 is Tab, so Shift+Tab in the outgoing or incoming column sets the
            // matching flag.
            if (Strings.Mid(pVal.FormUID, 1, 8) == "BP_CBFrm" && pVal.ItemUID == "BP_Matrix" && pVal.CharPressed == 9) {
                if (bHeavyDuty) {
                    if (pVal.ColUID == "BP_MOut") {
                        bOut = true;
                    }
                    if (pVal.ColUID == "BP_MIn") {
                        bIn = true;
                    }
                }
            }

            // Shift+Tab in the GL account column asks for a jump back to an amount column.
            if (Strings.Mid(pVal.FormUID, 1, 8) == "BP_CBFrm" && pVal.ItemUID == "BP_Matrix" && pVal.CharPressed == 9 && bHeavyDuty && pVal.ColUID == "BP_MGLAcc") {
                bInAmount = true;
            }

            // The module handler runs before the focus moves below, and only after a form of type
            // 60004 has loaded and set bHandle.
            if (modCashAndBank.bHandle) {
                modCashAndBank.CashAndBank_ItemEvent(FormUID, ref pVal, ref BubbleEvent);
            }

            if (bOut) {
                // Conversion.Val reads the leading number and gives 0 for empty text, so from
                // outgoing an empty or zero amount jumps to incoming, any other amount to the GL
                // account.
                if (Conversion.Val(((EVBETIX_Application.Forms.Item(FormUID).Items.Item("BP_Matrix").Specific as SAPbouiCOM.Matrix).Columns.Item("BP_MOut").Cells.Item(iRow).Specific as SAPbouiCOM.EditText).Value) == 0) {
                    ((EVBETIX_Application.Forms.Item(FormUID).Items.Item("BP_Matrix").Specific as SAPbouiCOM.Matrix).Columns.Item("BP_MIn").Cells.Item(iRow)).Click(SAPbouiCOM.BoCellClickType.ct_Regular); // Focus set on incoming!
                }
                else
                    ((EVBETIX_Application.Forms.Item(FormUID).Items.Item("BP_Matrix").Specific as SAPbouiCOM.Matrix).Columns.Item("BP_MGLAcc").Cells.Item(iRow)).Click(SAPbouiCOM.BoCellClickType.ct_Regular);
            } // Select the GLaccount then for us to fill in

            // From incoming, focus always goes to the GL account.
            if (bIn) {
                ((EVBETIX_Application.Forms.Item(FormUID).Items.Item("BP_Matrix").Specific as SAPbouiCOM.Matrix).Columns.Item("BP_MGLAcc").Cells.Item(iRow)).Click(SAPbouiCOM.BoCellClickType.ct_Regular); // Selct the GLaccount then for us to fill in
            }

            if (bInAmount) {
                // From the GL account, a nonzero incoming amount returns focus to incoming,
                // otherwise to outgoing; In "0" with Out "250" goes to outgoing.
                if (Math.Abs(Conversion.Val(((EVBETIX_Application.Forms.Item(FormUID).Items.Item("BP_Matrix").Specific as SAPbouiCOM.Matrix).Columns.Item("BP_MIn").Cells.Item(iRow).Specific as SAPbouiCOM.EditText).Value)) > 0) {
                    ((EVBETIX_Application.Forms.Item(FormUID).Items.Item("BP_Matrix").Specific as SAPbouiCOM.Matrix).Columns.Item("BP_MIn").Cells.Item(iRow)).Click(SAPbouiCOM.BoCellClickType.ct_Regular); // Focus set on incoming!
                }
                else
                    ((EVBETIX_Application.Forms.Item(FormUID).Items.Item("BP_Matrix").Specific as SAPbouiCOM.Matrix).Columns.Item("BP_MOut").Cells.Item(iRow)).Click(SAPbouiCOM.BoCellClickType.ct_Regular); // Focus set on outgoing
            }

            // Walks the selected rows of matrix "3" in selection order until the next index is -1;
            // the first selected row whose column "1" reads "Payment" closes the tracked form, if
            // any, and ends the add-in.
            if (pVal.FormType == 60059 && pVal.EventType == SAPbouiCOM.BoEventTypes.et_ITEM_PRESSED && pVal.ItemUID == "11") {
                mx = EVBETIX_Application.Forms.Item(FormUID).Items.Item("3").Specific as SAPbouiCOM.Matrix;
                nRowIterator = (short)mx.GetNextSelectedRow(0, SAPbouiCOM.BoOrderType.ot_SelectionOrder);
                while (nRowIterator != -1) {
                    if ((mx.Columns.Item("1").Cells.Item(nRowIterator).Specific as SAPbouiCOM.EditText).String == "Payment") {
                        if (modCashAndBank.sFormIdentifier != "NOFORM") {
                            EVBETIX_Application.Forms.Item(modCashAndBank.sFormIdentifier).Close();
                        }
                        Application.Exit();
                        // Ends the loop once the exit has been requested.
                        nRowIterator = -1;
                    }
                    else {
                        nRowIterator = (short)mx.GetNextSelectedRow(nRowIterator, SAPbouiCOM.BoOrderType.ot_SelectionOrder);
                    }
                }
            }

            // Resets the identifier to "NOFORM", the marker the close step above tests before
            // closing.
            if (pVal.FormType == 60004 && pVal.EventType == SAPbouiCOM.BoEventTypes.et_FORM_UNLOAD) {
                if (modCashAndBank.sFormIdentifier != "NOFORM") {
                    modCashAndBank.sFormIdentifier = "NOFORM";
                }
            }

            // Loading this form type starts forwarding item events to modCashAndBank.
            if (pVal.FormType == 60004 && pVal.EventType == SAPbouiCOM.BoEventTypes.et_FORM_LOAD) {
                modCashAndBank.bHandle = true;
            }

            // Pumps pending Windows messages after each item event.
            Application.DoEvents();
        }

        /// **********************************************************************************
        /// CreateMenu
        /// **********************************************************************************
        private void CreateMenu()
        {
            // **********************************************************************************
            // Create the Cash and Bank menu option
            // **********************************************************************************
            SAPbouiCOM.MenuItem oMenu = null;
            SAPbouiCOM.Menus oMenus = null;
            SAPbouiCOM.MenuCreationParams oCreationPackage = null;
            int MenuItemCounter = 0; // General use MenuItem list counter
            int iLocalMenuItemsCount = 0;

            oMenus = EVBETIX_Application.Menus.Item("11008").SubMenus; // Finance menu item
            string oldCreationPackage = "BP_CBMenu";
            // Both offsets must be set before LoadMyResString is called below.
            giLanguageOffset = modTools.giLanguageOffset = (int)EVBETIX_Application.Language * 100;

            iLocalMenuItemsCount = oMenus.Count;
            // Walks backwards so removing an entry does not shift the indexes still to be visited;
            // any existing BP_CBMenu is removed so AddEx can add it again after a language change.
            for (MenuItemCounter = iLocalMenuItemsCount - 1; MenuItemCounter >= 0; MenuItemCounter += -1) {
                if (oMenus.Item(MenuItemCounter).UID == oldCreationPackage) // removal of an existing entry
                {
                    oMenu = oMenus.Item(oldCreationPackage);
                    oMenus.Remove(oMenu);
                }
            }

            string oldMenuText = null;
            // Dutch uses a fixed caption; other languages use resource string 26.
            if (EVBETIX_Application.Language == SAPbouiCOM.BoLanguages.ln_Dutch) {
                oldMenuText = "Kas- en Bankboek";
            }
            else
            {
                short indexLang = 26;
                string sLang = null;
                sLang = modTools.LoadMyResString(indexLang);
                // A null or empty resource string falls back to the English caption.
                if (!(sLang == null || sLang.Length == 0))
                    oldMenuText = sLang;
                else
                    oldMenuText = "Cash and Bank Statement";
            }

            // If creation fails, the error is shown as a short status-bar warning and the menu
            // entry stays absent, because the old one was already removed.
            try {
                oCreationPackage = (SAPbouiCOM.MenuCreationParams)(EVBETIX_Application.CreateObject(SAPbouiCOM.BoCreatableObjectType.cot_MenuCreationParams));
                oCreationPackage.Checked = false;
                oCreationPackage.Enabled = true;
                oCreationPackage.Type = SAPbouiCOM.BoMenuType.mt_STRING;
                oCreationPackage.UniqueID = oldCreationPackage;
                oCreationPackage.String = oldMenuText;
                oMenus.AddEx(oCreationPackage);
            }
            catch (Exception Ex) {
                EVBETIX_Application.StatusBar.SetText("Cash and Bank error: " + Ex.Message, SAPbouiCOM.BoMessageTime.bmt_Short, SAPbouiCOM.BoStatusBarMessageType.smt_Warning);
            }
        }
    }
}
