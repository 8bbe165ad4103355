/*
 * Registers a DATEV export plugin with the host framework. Initialize builds the wizard, GoBD, UDO
 * and external connector helpers, registers two form types and adds three menu entries. Whenever
 * exactly five old BD user fields are found, it then offers to copy their values into the native
 * DATEV columns. Host events arrive in the evbetixApp_ handlers, which dispatch by menu UID or
 * form type to the wizard or GoBD form, or start the old-data export. When the shared bValidate
 * flag is cleared, the item, menu and form-data handlers return true without dispatching.
 * InitializeFinal seeds the @DATEV_SACHVERHALTE lookup table on a background task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SAPbobsCOM;
using SAPbouiCOM;
using Company = SAPbobsCOM.Company;
using Conversion = System.Convert;

namespace IXRENOR.EVBETIX.DatevExtension
{
    public class EVBETIXEntry : PluginBase
    {
        /// <summary>
        /// Handed to the base class as DatadefinitionVersion in the constructor.
        /// </summary>
        private const int DataVersion = 12;
        /// <summary>
        /// Menu UIDs are matched in evbetixApp_MenuEvent. MenuUid is also the entry that Dispose
        /// removes.
        /// </summary>
        internal const string MenuUid = "B1DATEV";
        internal const string MenuUidGoBD = "B1DATGOBD";
        internal const string MenuUidOldData = "B1DATOLD";
        internal WizardForm subWizardForm;
        internal GoBD subGoBD;
        internal UDOConnector subUDOConnector;
        internal ExternalConnector subExternalConnector;
        /// <summary>
        /// When false, the item, menu and form-data handlers return true at once without reaching
        /// the sub-forms. The right-click handler does not check it.
        /// </summary>
        internal bool bValidate = true;


        public EVBETIXEntry()
        {
            PluginCode = "SAPDATEV";
            PluginID = "SAP Datev Addon";
            DatadefinitionVersion = DataVersion;
        }

        /// <summary>DATEV settings of the company (defaults of the export runs, @SAPDATEVCONF) for the GoBD form.</summary>
        internal string DatevPath { get { return evbetixRef.EVBETIX_Company.AttachMentPath; } }
        /// <summary>
        /// Both numbers come from the configuration row with Code '1', read again on every access.
        /// The single value returned by the helper is converted with Convert.ToString.
        /// </summary>
        internal string DatevConsultantNumber { get { return Conversion.ToString(evbetixRef.evbetixDI.EVBETIXExecuteCommandSingleValue(@"SELECT [U_CONSID] FROM dbo.[@SAPDATEVCONF] WHERE [Code] = '1'")); } }
        internal string DatevClientNumber { get { return Conversion.ToString(evbetixRef.evbetixDI.EVBETIXExecuteCommandSingleValue(@"SELECT [U_CLIENTID] FROM dbo.[@SAPDATEVCONF] WHERE [Code] = '1'")); } }
        internal DateTime FiscalYearBegin
        {
            get
            {
                // Takes every non-null FinancYear date from OACP that is not after today and picks
                // the latest. For example, with three yearly start dates where the last lies in
                // the future, the middle one is returned.
                var oYears = evbetixRef.evbetixDI.EVBETIXExecuteCommandDataTable(@"SELECT [FinancYear] FROM dbo.[OACP]").Rows.Cast<System.Data.DataRow>()
                    .Where(r => !(r[0] is DBNull)).Select(r => Conversion.ToDateTime(r[0])).Where(d => d <= DateTime.Today).ToList();
                // With no usable row, it falls back to January 1 of the current year.
                return oYears.Count > 0 ? oYears.Max() : new DateTime(DateTime.Today.Year, 1, 1);
            }
        }

        public override void Initialize()
        {
            // The helpers must exist before FormCodes is filled, because FormCode is read from the
            // wizard and GoBD instances.
            subUDOConnector = new UDOConnector(this);
            subExternalConnector = new ExternalConnector(this);
            subWizardForm = new WizardForm(this);
            subGoBD = new GoBD(this, evbetixRef.EVBETIX_Company, evbetixRef.EVBETIX_Application);
            FormCodes.Add(new FormCodes { FormName = WizardForm.FormType, FormCode = subWizardForm.FormCode });
            FormCodes.Add(new FormCodes { FormName = GoBD.FormType, FormCode = subGoBD.FormCode });

            // All three entries go under parent menu 43520 at positions 90 to 92. Their captions
            // are translated and reused by GetUserRights.
            evbetixRef.evbetixUI.CreateMenuItem("43520", BoMenuType.mt_STRING, MenuUid, GetTranslationValue("Datev Lauf ausführen"), 90);
            evbetixRef.evbetixUI.CreateMenuItem("43520", BoMenuType.mt_STRING, MenuUidGoBD, GetTranslationValue("GoBD Export"), 91);
            evbetixRef.evbetixUI.CreateMenuItem("43520", BoMenuType.mt_STRING, MenuUidOldData, GetTranslationValue("DATEV Export (Altdaten)"), 92);

            // Migration is offered only after the menus exist. MoveDatevAcct swallows its own
            // errors, so a failure there does not stop Initialize.
            if (OldDatevInstalled())
                MoveDatevAcct();
        }

        public override List<EventFilters> GetEventFilters()
        {
            var oFilters = new List<EventFilters>();
            // These ten event types are filtered for the wizard form only. The GoBD form receives
            // only ITEM_PRESSED, added below.
            foreach (BoEventTypes oType in new[] { BoEventTypes.et_FORM_RESIZE, BoEventTypes.et_COMBO_SELECT, BoEventTypes.et_KEY_DOWN, BoEventTypes.et_VALIDATE,
                BoEventTypes.et_CHOOSE_FROM_LIST, BoEventTypes.et_CLICK, BoEventTypes.et_FORM_CLOSE, BoEventTypes.et_DOUBLE_CLICK, BoEventTypes.et_FORM_DATA_ADD, BoEventTypes.et_FORM_DATA_LOAD })
                oFilters.Add(new EventFilters { EventType = oType, FormTypes = new List<string> { WizardForm.FormType } });
            oFilters.Add(new EventFilters { EventType = BoEventTypes.et_ITEM_PRESSED, FormTypes = new List<string> { WizardForm.FormType, GoBD.FormType } });
            return oFilters;
        }



        private void MoveDatevAcct()
        {
            try
            {
                // MessageBox returns the 1-based index of the pressed button, so 1 means "Ja". Any
                // other answer leaves the old fields untouched.
                var iretval = evbetixRef.EVBETIX_Application.MessageBox("Initialisierung DATEV AddOn v2:\nWollen Sie die Felder aus dem alten DATEV AddOn übernehmen?", 1, "Ja", "Nein");
                if (iretval == 1)
                {
                    var sResultOcrd = string.Empty;
                    var sResultOact = string.Empty;

                    // The two result strings are "Fehler" or "Erfolgreich" and are shown to the
                    // user unchanged.
                    SetDatevAccounts(out sResultOact, out sResultOcrd);
                    evbetixRef.EVBETIX_Application.MessageBox(
                        $"Datenübernahme DATEV AddOn v2:\n\nGeschäftspartnerfelder: {sResultOcrd}\nKontenfelder: {sResultOact}\n\nBitte überprüfen Sie die weitere Konfiguration des neuen DATEV AddOn v2:\n- Detaildefinition der Steuerkennzeichen für das DATEV-Kennzeichen / Sachverhalte L+L\n- DATEV-Kennzeichen der Projekte und Kostenstellen\n- Belegeinstellungen > Journalbuchung nach Belegzeilen aufteilen: \"Aufgeteilt\"\n\nMehr Informationen: SAP Note 2527459\n");
                }
            }
            catch
            {
            }
        }

        private bool OldDatevInstalled()
        {
            var bRetval = false;
            try
            {
                // Counts user-defined fields on OCRD and OACT whose alias starts with BD. Only a
                // count of exactly five is treated as the old add-on being present. Four or six,
                // for example, returns false.
                var sQry = @"SELECT COUNT('A') FROM ""CUFD"" WHERE (""TableID"" = 'OCRD' OR ""TableID"" = 'OACT') AND ""AliasID"" LIKE 'BD%'";
                
                Recordset oRecSetTest = (Recordset)evbetixRef.EVBETIX_Company.GetBusinessObject(BoObjectTypes.BoRecordset);
                oRecSetTest.DoQuery(sQry);
                oRecSetTest.MoveFirst();
                if (Conversion.ToInt32(oRecSetTest.Fields.Item(0).Value) == 5)
                    bRetval = true;
                // On a query error, the catch returns false.
                System.Runtime.InteropServices.Marshal.ReleaseComObject(oRecSetTest);
            }
            catch { }
            return bRetval;
        }

        /// <summary>
        /// the old DATEV integration saved additional data to the native B1 accounts in UDFs. The new DATEV integration has these columns.
        /// This method moves the data from the UDF columns to the new columns
        /// </summary>
        private void SetDatevAccounts(out string ResultOACT, out string ResultOCRD)
        {
            // Both results start as "Fehler" and are switched to "Erfolgreich" only after the
            // matching UPDATE runs without throwing.
            ResultOACT = "Fehler";
            ResultOCRD = "Fehler";
            try
            {
                // Accounts take only U_BD_Datev values made of digits and shorter than nine
                // characters. For example, "12345678" is cast to INT and copied, while "123456789"
                // or "12A4" is left out. A NULL value fails the LIKE test and is skipped.
                var sQry1 = @"UPDATE ""OACT"" SET ""DatevAcct"" = CAST(""U_BD_Datev"" AS INT), ""DatevFirst"" = ""U_BD_Erst"", ""DatevAutoA"" = ""U_BD_IsAut"" WHERE ""U_BD_Datev"" NOT LIKE '%[^0-9]%' AND LEN(""U_BD_Datev"") < 9";

                // Business partners allow one more digit (fewer than ten characters). DatevFirst
                // is always set to 'Y' rather than copied.
                var sQry2 = @"UPDATE ""OCRD"" SET ""DatevAcct"" = CAST(""U_BD_Datev"" AS INT), ""DatevFirst"" = 'Y' WHERE ""U_BD_Datev"" NOT LIKE '%[^0-9]%' AND LEN(""U_BD_Datev"") < 10";

                // On HANA, LEN becomes LENGTH and the bracket pattern becomes LIKE_REGEXPR
                // '[^0-9]'. That regex matches any non-digit anywhere, so the same digits-only
                // filter holds.
                if (evbetixRef.EVBETIX_Company.DbServerType == BoDataServerTypes.dst_HANADB)
                {
                    sQry1 = sQry1.Replace("LEN", "LENGTH");
                    sQry2 = sQry2.Replace("LEN", "LENGTH");
                    sQry1 = sQry1.Replace("NOT LIKE '%[^0-9]%'", "NOT LIKE_REGEXPR '[^0-9]'");
                    sQry2 = sQry2.Replace("NOT LIKE '%[^0-9]%'", "NOT LIKE_REGEXPR '[^0-9]'");
                }

                Recordset oRecSet = (Recordset)evbetixRef.EVBETIX_Company.GetBusinessObject(BoObjectTypes.BoRecordset);

                // Each UPDATE runs in its own try, so a failing business-partner update still lets
                // the account update run. The business-partner update runs first.
                try
                {
                    oRecSet.DoQuery(sQry2);
                    ResultOCRD = "Erfolgreich";
                }
                catch
                {
                }

                try
                {
                    oRecSet.DoQuery(sQry1);
                    ResultOACT = "Erfolgreich";
                }
                catch
                {
                }
                System.Runtime.InteropServices.Marshal.ReleaseComObject(oRecSet);
            }
            catch
            {
            }
        }

        public override void Dispose()
        {
            try
            {
                // Errors while removing the menu are ignored, so Dispose does not throw.
                evbetixRef.evbetixUI.RemoveMenueItem(MenuUid);
            }
            catch
            {
            }
        }

        public override string GetDatadefinition()
        {
            // The data definition is the embedded DataDefinition resource passed through the base
            // translation helper.
            return GetTranslationDataDefinition(Properties.Resources.DataDefinition);
        }

        public override void InitializeFinal()
        {
            // Keys are the codes stored in @DATEV_SACHVERHALTE. Values are translated captions and
            // become the Name column.
            var oValues = new Dictionary<string, string>();
            oValues.Add("1", GetTranslationMessage("Bezogene Leistungen von im Ausland ansässigem Unternehmer(Nr. 1)"));
            oValues.Add("2", GetTranslationMessage("Lieferung sicherungsübereigneter Gegenstände(Nr. 2)"));
            oValues.Add("3", GetTranslationMessage("Umsätze, die unter das Grunderwerbsteuergesetz fallen(Nr. 3)"));
            oValues.Add("4", GetTranslationMessage("Bauleistungen eines im Inland ansässigen Unternehmers (Nr. 4)"));
            oValues.Add("5", GetTranslationMessage("Lieferung von Gas und Elektrizität von im Ausland ansässigem Unternehmer (Nr. 5)"));
            oValues.Add("7", GetTranslationMessage("Im Inland steuerpflichtige sonst. Leistungen"));
            oValues.Add("8", GetTranslationMessage("Treibhausgasemissionszertifikate(Nr. 6)(gültig ab 01.07.2010)"));
            oValues.Add("9", GetTranslationMessage("Altmetall / Schrott / Plastikabfälle o.ä. (Nr. 7., Anlage 3)(gültig ab 01.01.2011)"));
            oValues.Add("10", GetTranslationMessage("Gebäudereinigung(Nr. 8)(gültig ab 01.01.2011)"));
            oValues.Add("11", GetTranslationMessage("Lieferungen von Gold(Nr. 9)(gültig ab 01.01.2011)"));
            oValues.Add("12", GetTranslationMessage("Lieferungen von Mobilfunkgeräten sowie von integr. Schaltkreisen(Nr. 10)(gültig ab 01.07.2011)"));
            oValues.Add("13", GetTranslationMessage("Lieferungen von Gas / Elektrizität / Wärme / Kälte eines im Inland ansässigen Unternehmers"));
            oValues.Add("16", GetTranslationMessage("Lieferungen der in Anlage 4 bezeichneten Gegenstände"));
            oValues.Add("101", GetTranslationMessage("Übrige steuerpflichtige Umsätze nach § 13b Abs. 1 und 2 UStG"));
            oValues.Add("102", GetTranslationMessage("Steuerpflichtige Lieferungen von Mobilfunkgeräten/ Schaltkreisen, § 13b Abs. 2 Nr. 10 UStG"));

            // Seeding runs on a background task, so InitializeFinal returns before the rows are
            // written.
            Task.Factory.StartNew(() =>
            {
                var stabestring = evbetixRef.evbetixDI.EVBETIXExecuteCommandDataTable(
                                $@"Select [Code], [Name] from dbo.[@DATEV_SACHVERHALTE]");
                // bcheck is false when the table is empty. In that case every key is inserted
                // without searching the DataTable.
                var bcheck = false;
                if (stabestring.Rows.Count > 0)
                    bcheck = true;

                foreach (var sKeys in oValues.Keys)
                {
                    // A code is inserted only if no row with that Code exists yet. Existing rows
                    // keep their Name even if the translation differs. Single quotes in the name
                    // are doubled so they stay inside the SQL string literal.
                    if (!bcheck || !(stabestring.Select($@"Code = '{sKeys}'").Length>0))
                        evbetixRef.evbetixDI.EVBETIXExecuteCommand(
                            $@"INSERT INTO dbo.[@DATEV_SACHVERHALTE] ([Code], [Name]) VALUES ('{sKeys}', '{(oValues[sKeys] ?? string.Empty).Replace("'", "''")}')");
                }
            });
        }

        public override List<string> GetUserRights()
        {
            // The rights reuse the same translated captions as the three menu entries in
            // Initialize.
            return new List<string>
            {
                GetTranslationValue("Datev Lauf ausführen"),
                GetTranslationValue("GoBD Export"),
                GetTranslationValue("DATEV Export (Altdaten)")
            };
        }


        public override bool evbetixApp_ItemEvent(string FormUID, ref ItemEvent pVal)
        {
            if (!bValidate)
                return true;

            var bResult = true;

            // Dispatches on the form type. "SAPDATEV" goes to the wizard and "SAPDATGOBD" to GoBD.
            // Other forms return true.
            switch (pVal.FormTypeEx)
            {
                case "SAPDATEV":
                    bResult = subWizardForm.ItemEvent(FormUID, ref pVal);
                    break;
                case "SAPDATGOBD":
                    bResult = subGoBD.ItemEvent(FormUID, ref pVal);
                    break;
            }

            return bResult;
        }

        public override bool evbetixApp_MenuEvent(ref MenuEvent pVal)
        {
            if (!bValidate)
                return true;

            var bResult = true;
            switch (pVal.MenuUID)
            {
                case MenuUid:
                    // The run menu acts only after the host has processed the click.
                    if (!pVal.BeforeAction)
                    {
                        Recordset oRecSet = (Recordset)evbetixRef.EVBETIX_Company.GetBusinessObject(BoObjectTypes.BoRecordset);
                        // Reads the company setting JeUnGroup. Only "S" (trimmed, any case) opens
                        // the wizard without asking. An empty result also leads to the prompt.
                        oRecSet.DoQuery(@"SELECT ""JeUnGroup"" FROM ""OADM""");
                        string stabvalue = string.Empty;
                        if (oRecSet.RecordCount > 0)
                        {
                            oRecSet.MoveFirst();
                            stabvalue = Conversion.ToString(oRecSet.Fields.Item(0).Value);
                        }

                        if (stabvalue.Trim().ToUpper() != "S")
                        {
                            var iretvalFrage = evbetixRef.EVBETIX_Application.MessageBox("Für eine optimierte Übergabe der Belegdaten im DATEV-Format, ist die Belegeinstellung \"Journalbuchung nach Belegzeilen aufteilen\" notwendig.\nTrotzdem Fortfahren?", 1, "Ja", "Nein");

                            // On "Ja" the wizard opens and break leaves the switch. Any other
                            // answer returns at once and does not open the form.
                            if (iretvalFrage == 1)
                            {
                                subWizardForm.OpenForm();
                                break;
                            }

                            return bResult;
                        }
                                             
                       subWizardForm.OpenForm();    
                        
                    }
                    break;
                case MenuUidGoBD:
                    if (!pVal.BeforeAction)
                    {
                        subGoBD.OpenForm();
                    }
                    break;
                case MenuUidOldData:
                    if (!pVal.BeforeAction)
                    {
                        var iretval3 = evbetixRef.EVBETIX_Application.MessageBox("Die Daten werden im neuen Format gespeichert. Dies kann einige Zeit in Anspruch nehmen. Nach Abschluss des Exports werden Sie benachrichtigt.\n\nExport durchführen?", 1, "Ja", "Nein");
                        if (iretval3 == 1)
                        {
                            // The export is started simply by constructing OldDataExport. The
                            // instance is not kept.
                            new OldDataExport(evbetixRef.EVBETIX_Application, evbetixRef.EVBETIX_Company);
                        }
                    }
                    break;
                // After-action handling for menu 1283. When the active form is the wizard,
                // EntryRemoved runs on a background task. Any error reading the active form is
                // swallowed.
                case "1283":
                    if (pVal.BeforeAction)
                        break;

                    try
                    {
                        var oForm = evbetixRef.EVBETIX_Application.Forms.ActiveForm;
                        switch (oForm.TypeEx)
                        {
                            case "SAPDATEV":
                                Task.Factory.StartNew(() =>
                                {
                                    subWizardForm.EntryRemoved(oForm);
                                });
                                break;
                        }
                    }
                    catch
                    {

                    }
                    break;
                // Before-action handling for menu 1293 on the wizard. bResult becomes false and
                // RemoveEntry runs on a background task with the captured form.
                case "1293":
                    if (pVal.BeforeAction)
                    {
                        var oForm = evbetixRef.EVBETIX_Application.Forms.ActiveForm;
                        switch (oForm.TypeEx)
                        {
                            case "SAPDATEV":
                                bResult = false;
                                Task.Factory.StartNew(() =>
                                {
                                    subWizardForm.RemoveEntry(oForm);
                                });
                                break;
                        }
                    }
                    break;
            }


            return bResult;
        }

        public override bool evbetixApp_FormDataEvent(ref BusinessObjectInfo pVal)
        {
            if (!bValidate)
                return true;

            var brResult = true;
            switch (pVal.FormTypeEx)
            {
                case "SAPDATEV":
                    // Only the wizard form handles data events. Other form types return true.
                    brResult = subWizardForm.DataEvent(ref pVal);
                    break;
            }
            return brResult;
        }

        public override bool evbetixApp_RightClickEvent(ref ContextMenuInfo pVal)
        {
            var bResult = true;

            // Matches on FormUID, not on form type, so only a wizard form whose UID is "SAPDATEV"
            // is affected.
            switch (pVal.FormUID)
            {
                case "SAPDATEV":
                    if (pVal.BeforeAction)
                    {
                        var oForm = evbetixRef.EVBETIX_Application.Forms.Item(pVal.FormUID);
                        // Menu 1293 is enabled only when the right-click lands on item "1table".
                        // Right-clicks elsewhere on that form disable it.
                        oForm.EnableMenu("1293", pVal.ItemUID.Equals("1table"));
                    }
                    break;
            }

            return bResult;
        }

        private void CheckPictures()
        {
        }
    }
}
