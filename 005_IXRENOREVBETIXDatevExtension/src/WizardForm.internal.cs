/*
 * This code drives the third wizard pane of an SAP Business One UI API form (item and data source
 * ids starting with "3") for the wizard's current DatevRun. It copies an existing run into a new
 * one, fills the settings fields from a run, enables items by run status, lays out the journal
 * options, and writes edited item values back. Most values go through subUDOConnector by UDO field
 * name; settings fields are copied directly between user data sources and CurrentDatevRun. The
 * shared state is CurrentDatevRun, iCurrentStep, sSetFocusUid and the oPane3Items and
 * oPane3SettingItems dictionaries. Many UI updates are started with Task.Factory.StartNew and
 * never awaited, so the order in which they finish is not fixed relative to the calling code.
 */
namespace IXRENOR.EVBETIX.DatevExtension
{
    using System;
    using System.Threading.Tasks;
    using SAPbouiCOM;

    internal partial class WizardForm
    {
        /// <summary>
        /// Replaces CurrentDatevRun with a new run in preparation that takes its selection criteria
        /// from oSelectedRun. After each property is set, a task pushes that UDO field to the form
        /// through WriteDataSourceValue. The run is then marked as based on an existing one, and
        /// FillDefaultDatevSettings is called last, after every copied field is set.
        /// </summary>
        private void GetCurrentRunBasedOnExisting(Form oForm, DatevRun oSelectedRun)
        {
            try
            {
                // Freezing stops redraws while many fields change; the finally block unfreezes
                // even if a copy throws.
                oForm.Freeze(true);
                // Add mode makes the form treat the copied data as a new record rather than the
                // selected one.
                oForm.Mode = BoFormMode.fm_ADD_MODE;

                this.CurrentDatevRun = new DatevRun();
                this.CurrentDatevRun.ExportDone = false;
                this.CurrentDatevRun.ExportForced = true;
                this.CurrentDatevRun.Status = DatevRunStatus.InPreparation;
                // Each lambda captures oForm and a constant field name. The task is started only
                // after the matching property is assigned, but it may still run after
                // Freeze(false) in the finally block.
                Task.Factory
                    .StartNew(() => this.evbetixEntry.subUDOConnector.WriteDataSourceValue(oForm, "U_STATUS"));
                this.CurrentDatevRun.Description = oSelectedRun.Description;
                Task.Factory
                    .StartNew(() => this.evbetixEntry.subUDOConnector.WriteDataSourceValue(oForm, "U_DESC"));
                this.CurrentDatevRun.GLAccounts = oSelectedRun.GLAccounts;
                Task.Factory
                    .StartNew(() => this.evbetixEntry.subUDOConnector.WriteDataSourceValue(oForm, "U_GLACCOUNTS"));
                this.CurrentDatevRun.Customers = oSelectedRun.Customers;
                Task.Factory
                    .StartNew(() => this.evbetixEntry.subUDOConnector.WriteDataSourceValue(oForm, "U_CUSTOMERS"));
                this.CurrentDatevRun.Suppliers = oSelectedRun.Suppliers;
                Task.Factory
                    .StartNew(() => this.evbetixEntry.subUDOConnector.WriteDataSourceValue(oForm, "U_SUPPLIERS"));
                this.CurrentDatevRun.JournalEntries = oSelectedRun.JournalEntries;
                Task.Factory
                    .StartNew(() => this.evbetixEntry.subUDOConnector.WriteDataSourceValue(oForm, "U_JOURNALS"));
                this.CurrentDatevRun.AllJournalEntries = oSelectedRun.AllJournalEntries;
                Task.Factory
                    .StartNew(() => this.evbetixEntry.subUDOConnector.WriteDataSourceValue(oForm, "U_ALLTYPES"));
                this.CurrentDatevRun.ByDocumentDate = oSelectedRun.ByDocumentDate;
                Task.Factory
                    .StartNew(() => this.evbetixEntry.subUDOConnector.WriteDataSourceValue(oForm, "U_DATETYPE"));
                this.CurrentDatevRun.Start = oSelectedRun.Start;
                Task.Factory
                    .StartNew(() => this.evbetixEntry.subUDOConnector.WriteDataSourceValue(oForm, "U_START"));
                this.CurrentDatevRun.End = oSelectedRun.End;
                Task.Factory
                    .StartNew(() => this.evbetixEntry.subUDOConnector.WriteDataSourceValue(oForm, "U_END"));
                this.CurrentDatevRun.FiscalStart = oSelectedRun.FiscalStart;
                Task.Factory
                    .StartNew(() => this.evbetixEntry.subUDOConnector.WriteDataSourceValue(oForm, "U_STARTFISCAL"));
                this.CurrentDatevRun.JournalSales = oSelectedRun.JournalSales;
                Task.Factory
                    .StartNew(() => this.evbetixEntry.subUDOConnector.WriteDataSourceValue(oForm, "U_SALES"));
                this.CurrentDatevRun.JournalPurchase = oSelectedRun.JournalPurchase;
                Task.Factory
                    .StartNew(() => this.evbetixEntry.subUDOConnector.WriteDataSourceValue(oForm, "U_PURCHASE"));
                this.CurrentDatevRun.JournalManual = oSelectedRun.JournalManual;
                Task.Factory
                    .StartNew(() => this.evbetixEntry.subUDOConnector.WriteDataSourceValue(oForm, "U_MANUAL"));
                this.CurrentDatevRun.RunType = DatevRunType.NewRunBasedOnExisting;
                this.FillDefaultDatevSettings(this.CurrentDatevRun);
            }
            finally
            {
                oForm.Freeze(false);
            }
        }

        /// <summary>
        /// Starts one task per settings field, pairing each user data source id with the run value
        /// and its declared type. Nullable ints such as ConsultantId are boxed, so a run with no
        /// consultant id passes null and FillSettingsPanelField leaves that field unchanged.
        /// </summary>
        private void FillSettingsPanelFields(Form oForm, DatevRun currentDatevRun)
        {
            Task.Factory.StartNew(() => this.FillSettingsPanelField(oForm, "3books", currentDatevRun.SetOfBooks, typeof(string)));
            Task.Factory.StartNew(() => this.FillSettingsPanelField(oForm, "3conid", (object)currentDatevRun.ConsultantId, typeof(int)));
            Task.Factory.StartNew(() => this.FillSettingsPanelField(oForm, "3cname", currentDatevRun.ConsultantName, typeof(string)));
            Task.Factory.StartNew(() => this.FillSettingsPanelField(oForm, "3clid", (object)currentDatevRun.ClientId, typeof(int)));
            Task.Factory.StartNew(() => this.FillSettingsPanelField(oForm, "3gllen", (object)currentDatevRun.GLAccountLength, typeof(int)));
            Task.Factory.StartNew(() => this.FillSettingsPanelField(oForm, "3intacc", currentDatevRun.InterimAccount, typeof(string)));
            Task.Factory.StartNew(() => this.FillSettingsPanelField(oForm, "3dim", currentDatevRun.CostAccountDimension, typeof(string)));
        }

        /// <summary>
        /// Writes one value into a user data source, formatted by type. A null value, or one whose
        /// text is empty, returns early, so the field keeps its previous content. The switch uses
        /// the lower-cased Type.Name: typeof(int) gives "int32" and typeof(string) gives "string".
        /// A type matching no case writes nothing.
        /// </summary>
        private void FillSettingsPanelField(Form oForm, string DataSourceField, object oValue, Type oType)
        {
            if (oValue == null
                || string.IsNullOrEmpty(oValue.ToString()))
                return;

            switch (oType.Name.ToString().ToLower())
            {
                case "int":
                case "int16":
                case "int32":
                case "string":
                    // Integers and strings are stored as their ToString text, for example ClientId
                    // 1234 becomes "1234".
                    oForm.DataSources.UserDataSources.Item(DataSourceField).ValueEx = oValue == null ? "" : oValue.ToString();
                    break;

                case "decimal":
                    // The value's text is parsed back to decimal and formatted by the helper for
                    // the data source; text that does not parse throws FormatException.
                    oForm.DataSources.UserDataSources.Item(DataSourceField).ValueEx = oValue == null ? "" : this.evbetixRef.evbetixHelp.GetEVBETIXDataSourceDecimal(decimal.Parse(oValue.ToString()));
                    break;

                case "datetime":
                    // DateTime.MinValue counts as "no date" and clears the field; other dates are
                    // formatted by the helper.
                    oForm.DataSources.UserDataSources.Item(DataSourceField).ValueEx = oValue != null && DateTime.Parse(oValue.ToString()) != DateTime.MinValue
                        ? this.evbetixRef.evbetixHelp.GetEVBETIXDataSourceDate(DateTime.Parse(oValue.ToString()))
                        : "";
                    break;

                case "bool":
                case "boolean":
                    // Booleans become the "Y"/"N" flags used by checkbox data sources; bool.Parse
                    // accepts "True"/"False" in any case and throws on other text.
                    oForm.DataSources.UserDataSources.Item(DataSourceField).ValueEx = oValue == null ? "N" : bool.Parse(oValue.ToString()) ? "Y" : "N";
                    break;
            }
        }

        /// <summary>
        /// Refreshes enabled state for the whole pane. Two tasks handle the settings items and the
        /// journal layout. Every pane item except the series combo is then set to bEnableAll, which
        /// is false once the run is finished or read-only. The series combo is enabled only while
        /// the run has no DocEntry.
        /// </summary>
        private void EnableSettingsPanel(Form oForm)
        {
            Task.Factory.StartNew(() => this.EnableSettingsPanelSettingsItems(oForm));
            Task.Factory.StartNew(() => this.SetSettingsPanelJournalTypesVisible(oForm));

            bool bEnableAll = this.CurrentDatevRun.Status != DatevRunStatus.Finished
                            && !this.CurrentDatevRun.ReadOnly;
            bool bEnableSetFocusItems = oForm.DataSources.UserDataSources.Item("3edit").ValueEx.Equals("Y");

            // Focus is moved to the dummy item first so that none of the items about to be
            // disabled holds focus.
            oForm.Items.Item("dummy").Click(BoCellClickType.ct_Regular);

            // Each item gets its own task; the foreach variable is a fresh copy per iteration, so
            // every lambda sets the item it was created for.
            foreach (string item in this.oPane3Items.Keys)
            {
                if (!item.Equals("3cbseries"))
                {
                    Task.Factory.StartNew(() =>
                    {
                        oForm.Items.Item(item).Enabled = bEnableAll;
                    });
                }
            }
            oForm.Items.Item("3cbseries").Enabled = !this.CurrentDatevRun.DocEntry.HasValue;
        }

        /// <summary>
        /// Settings items are enabled only when the run is editable and the "3edit" data source is
        /// "Y". For example, a finished run disables them all whatever "3edit" holds. If
        /// sSetFocusUid names one of these items, it is clicked and the uid is cleared, so the
        /// requested focus is applied only once.
        /// </summary>
        private void EnableSettingsPanelSettingsItems(Form oForm)
        {
            bool bEnableAll = this.CurrentDatevRun.Status != DatevRunStatus.Finished
                            && !this.CurrentDatevRun.ReadOnly;
            bool bEnableSetFocusItems = oForm.DataSources.UserDataSources.Item("3edit").ValueEx.Equals("Y");

            oForm.Items.Item("dummy").Click(BoCellClickType.ct_Regular);

            foreach (string item in this.oPane3SettingItems.Keys)
            {
                oForm.Items.Item(item).Enabled = !bEnableAll
                    ? false
                    : bEnableSetFocusItems;

                // sSetFocusUid must not be null here, or Equals throws.
                if (this.sSetFocusUid.Equals(item))
                {
                    oForm.Items.Item(item).Click(BoCellClickType.ct_Regular);
                    this.sSetFocusUid = "";
                }
            }
        }

        /// <summary>
        /// Lays out the journal options in two stacked columns below "3stselec". bAllJournals is
        /// true when the run exists, AllJournalEntries is false and the wizard is on step 3.
        /// bJournals is true when JournalEntries is set and on step 3. The sales, purchase and
        /// manual checkboxes show only when both are true; otherwise they move to Top -400 and take
        /// no row.
        /// </summary>
        private void SetSettingsPanelJournalTypesVisible(Form oForm)
        {
            bool bAllJournals = this.CurrentDatevRun != null && !this.CurrentDatevRun.AllJournalEntries && this.iCurrentStep.Equals(3);
            bool bJournals = this.CurrentDatevRun != null && this.CurrentDatevRun.JournalEntries && this.iCurrentStep.Equals(3);
            try
            {
                Item oItem;
                int iMargin, iTop, iHeight, iLeft, iColumnWidth;

                oForm.Freeze(true);

                // Positionen ermitteln
                oItem = oForm.Items.Item("3stselec");
                iTop = oItem.Top;
                // One row is the label height plus one pixel. For example, "3stselec" at Top 100
                // with Height 14 gives iHeight 15, and the first column starts at 120.
                iHeight = oItem.Height + 1;

                // erste Spalte
                iTop += iHeight + 5;

                oItem = oForm.Items.Item("3raall");
                oItem.Top = iTop;
                iColumnWidth = oItem.Width;
                iLeft = oItem.Left;

                oItem = oForm.Items.Item("3stmode");
                oItem.Top = iTop; iTop += iHeight;

                oItem = oForm.Items.Item("3ratype");
                oItem.Top = iTop; iTop += iHeight;

                oItem = oForm.Items.Item("3cbsales");
                oItem.Visible = bAllJournals && bJournals;
                // With all three checkboxes shown in that example, they land at 150, 165 and 180,
                // leaving iTop at 195.
                oItem.Top = !bAllJournals || !bJournals ? -400 : iTop;
                oItem.Width = iColumnWidth;
                oItem.Left = iLeft + 10; oItem.Height = iHeight;
                if (bAllJournals)
                {
                    if (bJournals)
                    {
                        iTop += iHeight;
                    }
                }

                oItem = oForm.Items.Item("3cbpurch");
                oItem.Visible = bAllJournals && bJournals;
                oItem.Top = !bAllJournals || !bJournals ? -400 : iTop;
                oItem.Width = iColumnWidth;
                oItem.Left = iLeft + 10; oItem.Height = iHeight;
                if (bAllJournals)
                {
                    if (bJournals)
                    {
                        iTop += iHeight;
                    }
                }

                oItem = oForm.Items.Item("3cbmanual");
                oItem.Visible = bAllJournals && bJournals;
                oItem.Top = !bAllJournals || !bJournals ? -400 : iTop;
                oItem.Width = iColumnWidth;
                oItem.Left = iLeft + 10; oItem.Height = iHeight;
                if (bAllJournals)
                {
                    if (bJournals)
                    {
                        iTop += iHeight;
                    }
                }

                // Focus moves to the description field before the journal items are hidden, so
                // none of them keeps focus.
                if (!bJournals)
                {
                    oForm.Items.Item("3eddesc").Click(BoCellClickType.ct_Regular);
                }

                oForm.Items.Item("3stmode").Visible = bJournals;
                oForm.Items.Item("3raall").Visible = bJournals;
                oForm.Items.Item("3ratype").Visible = bJournals;
                oForm.Items.Item("3stselec").Visible = bJournals;
                oForm.Items.Item("3stdate").Visible = bJournals;
                oForm.Items.Item("3radocd").Visible = bJournals;
                oForm.Items.Item("3rapost").Visible = bJournals;
                oForm.Items.Item("3stdafrto").Visible = bJournals;
                oForm.Items.Item("3edstart").Visible = bJournals;
                oForm.Items.Item("3sepp").Visible = bJournals;
                oForm.Items.Item("3edend").Visible = bJournals;
                oForm.Items.Item("3stfiscal").Visible = bJournals;
                oForm.Items.Item("3edfiscal").Visible = bJournals;

                // zweite Spalte
                if (!bJournals)
                {
                    // Without journals, iTop has still advanced past the "3raall"/"3ratype" rows,
                    // so the second column restarts one row below "3stselec" (115 in the example,
                    // then 120 after the gap).
                    iTop = oForm.Items.Item("3stselec").Top + iHeight;
                }
                // In the full example the second column starts at 200: the date radios go to 200
                // and 215, the from/to row to 230, and the fiscal row to 245.
                iTop += 5;

                oItem = oForm.Items.Item("3stdate");
                oItem.Top = iTop;

                oItem = oForm.Items.Item("3radocd");
                oItem.Top = iTop; iTop += iHeight;

                oItem = oForm.Items.Item("3rapost");
                oItem.Top = iTop; iTop += iHeight;

                oItem = oForm.Items.Item("3stdafrto");
                oItem.Top = iTop;

                oItem = oForm.Items.Item("3edstart");
                oItem.Top = iTop;

                oItem = oForm.Items.Item("3sepp");
                oItem.Top = iTop;

                oItem = oForm.Items.Item("3edend");
                oItem.Top = iTop; iTop += iHeight;

                oItem = oForm.Items.Item("3stfiscal");
                oItem.Top = iTop;

                oItem = oForm.Items.Item("3edfiscal");
                oItem.Top = iTop; iTop += iHeight;
            }
            finally
            {
                // Buttons are refreshed from the finally block, so this happens even when the
                // layout throws.
                Task.Factory.StartNew(() => this.SetButtons(oForm, true));
                oForm.Freeze(false);
            }
        }

        /// <summary>
        /// Copies the value of a changed pane item back to its source. Most items map to a UDO
        /// field read through ReadDataSourceValue, and some items share one field. Settings items
        /// are parsed from their user data source into CurrentDatevRun and set
        /// DefaultSettingsChanged. Unknown item ids are ignored.
        /// </summary>
        private void WriteBackPane3Data(Form oForm, string ItemUid)
        {
            switch (ItemUid)
            {
                case "3cbstatus":
                    this.evbetixEntry.subUDOConnector.ReadDataSourceValue(oForm, "U_STATUS");
                    break;

                case "3eddesc":
                    this.evbetixEntry.subUDOConnector.ReadDataSourceValue(oForm, "U_DESC");
                    break;

                case "3edbooks":
                    this.CurrentDatevRun.SetOfBooks = oForm.DataSources.UserDataSources.Item("3books").ValueEx;
                    break;

                case "3chgl":
                    this.evbetixEntry.subUDOConnector.ReadDataSourceValue(oForm, "U_GLACCOUNTS");
                    break;

                case "3chcust":
                    this.evbetixEntry.subUDOConnector.ReadDataSourceValue(oForm, "U_CUSTOMERS");
                    break;

                case "3chsupp":
                    this.evbetixEntry.subUDOConnector.ReadDataSourceValue(oForm, "U_SUPPLIERS");
                    break;

                case "3chjournal":
                    this.evbetixEntry.subUDOConnector.ReadDataSourceValue(oForm, "U_JOURNALS");
                    // Changing the journal checkbox can show or hide the journal options, so the
                    // layout is rerun after the new value is read.
                    Task.Factory.StartNew(() => this.SetSettingsPanelJournalTypesVisible(oForm));
                    break;

                case "3raall":
                case "3ratype":
                    // Both radio buttons of a group are bound to the same field, so either one
                    // reads the shared value.
                    this.evbetixEntry.subUDOConnector.ReadDataSourceValue(oForm, "U_ALLTYPES");
                    break;

                case "3radocd":
                case "3rapost":
                    this.evbetixEntry.subUDOConnector.ReadDataSourceValue(oForm, "U_DATETYPE");
                    break;

                case "3cbsales":
                    this.evbetixEntry.subUDOConnector.ReadDataSourceValue(oForm, "U_SALES");
                    break;

                case "3cbpurch":
                    this.evbetixEntry.subUDOConnector.ReadDataSourceValue(oForm, "U_PURCHASE");
                    break;

                case "3cbmanual":
                    this.evbetixEntry.subUDOConnector.ReadDataSourceValue(oForm, "U_MANUAL");
                    break;

                case "3edstart":
                    this.evbetixEntry.subUDOConnector.ReadDataSourceValue(oForm, "U_START");
                    // CheckFiscalValues runs after U_START is read, so it sees the new start date.
                    this.CheckFiscalValues(oForm);
                    break;

                case "3edend":
                    this.evbetixEntry.subUDOConnector.ReadDataSourceValue(oForm, "U_END");
                    break;

                case "3edfiscal":
                    this.evbetixEntry.subUDOConnector.ReadDataSourceValue(oForm, "U_STARTFISCAL");
                    break;

                case "3edcid":
                    string sConsId = oForm.DataSources.UserDataSources.Item("3conid").ValueEx;
                    // Empty text stores 0 rather than null; "1234" stores 1234, and non-numeric
                    // text makes int.Parse throw FormatException.
                    this.CurrentDatevRun.ConsultantId = string.IsNullOrEmpty(sConsId) ? 0 : (int?)int.Parse(sConsId);
                    this.CurrentDatevRun.DefaultSettingsChanged = true;
                    break;

                case "3edcname":
                    this.CurrentDatevRun.ConsultantName = oForm.DataSources.UserDataSources.Item("3cname").ValueEx;
                    this.CurrentDatevRun.DefaultSettingsChanged = true;
                    break;

                case "3edclid":
                    string sClId = oForm.DataSources.UserDataSources.Item("3clid").ValueEx;
                    this.CurrentDatevRun.ClientId = string.IsNullOrEmpty(sClId) ? 0 : (int?)int.Parse(sClId);
                    this.CurrentDatevRun.DefaultSettingsChanged = true;
                    break;

                case "3eddfv":
                    this.CurrentDatevRun.DFVCode = oForm.DataSources.UserDataSources.Item("3dfv").ValueEx;
                    this.CurrentDatevRun.DefaultSettingsChanged = true;
                    break;

                case "3edgllen":
                    string sGlLen = oForm.DataSources.UserDataSources.Item("3gllen").ValueEx;
                    // Follows the same empty-to-0 rule as the consultant and client ids.
                    this.CurrentDatevRun.GLAccountLength = string.IsNullOrEmpty(sGlLen) ? 0 : (int?)int.Parse(sGlLen);
                    this.CurrentDatevRun.DefaultSettingsChanged = true;
                    break;

                case "3edintacc":
                    this.CurrentDatevRun.InterimAccount = oForm.DataSources.UserDataSources.Item("3intacc").ValueEx;
                    this.CurrentDatevRun.DefaultSettingsChanged = true;
                    break;

                case "3eddim":
                    this.CurrentDatevRun.CostAccountDimension = oForm.DataSources.UserDataSources.Item("3dim").ValueEx;
                    this.CurrentDatevRun.DefaultSettingsChanged = true;
                    break;
            }
        }
    }
}
