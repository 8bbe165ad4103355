/*
 * Opens, lays out and steps through a wizard form in the SAP Business One UI for DATEV runs.
 * OpenForm brings an existing form of FormType to the front, or builds a new one from translated
 * XML with image paths chosen by skin, resets the wizard state fields and lays out items in
 * parallel tasks while the form is frozen. ResizeForm repeats most of that layout with sizes from
 * the dynamic size helpers, but returns at once while bFormLoad is set during creation.
 * CheckCurrentStep decides from iCurrentStep whether the wizard may leave the current step,
 * loading or copying a DATEV run into CurrentDatevRun on step 2.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using SAPbobsCOM;
using SAPbouiCOM;
using Form = SAPbouiCOM.Form;

namespace IXRENOR.EVBETIX.DatevExtension
{
    internal partial class WizardForm
    {
        #region Methods

        /// <summary>
        /// Uses an exception from Forms.Item as the test for whether the form exists: anything
        /// thrown inside the try, including by Select, leads to the creation path.
        /// </summary>
        internal void OpenForm()
        {
            Form oForm;
            try
            {
                //Try to show existing Form.
                oForm = evbetixRef.EVBETIX_Application.Forms.Item(FormType);
                oForm.Select();
            }
            catch //Form doesn't exist, we have to create it.
            {
                // Resets run state before building; bFormLoad stays true until creation is done,
                // so any ResizeForm call in that window returns without touching items.
                CurrentDatevRun = null;
                bFormLoad = true;
                bButton2Pressed = false;

                //Load existing DATEV runs, so they can be selected (e.g., for showing).
                Task.Factory.StartNew(() =>
                {
                    // The task is not awaited, so DatevRuns is filled after OpenForm has moved on;
                    // it holds the results for false first, followed by those for true.
                    DatevRuns = evbetixEntry.subUDOConnector.GetAllDatevRuns(false);
                    DatevRuns.AddRange(evbetixEntry.subUDOConnector.GetAllDatevRuns(true));
                });

                // The form XML comes from the translation lookup for FormType; its bracketed
                // placeholders are replaced below with absolute image file paths.
                var sXML = evbetixEntry.GetTranslationFormByName(FormType);

                // Images are looked up in the executing assembly's folder; for a folder D,
                // [BackGroundMain] becomes D\BackGroundMain.jpg.
                var sImagePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                // The skin picks the left and top images: Signature uses _Signature files for
                // both, Fiori uses a _Fiori left image with the plain top image, and every other
                // skin uses the plain files.
                switch (evbetixRef.EVBETIX_Application.SkinStyle.ToString())
                {
                    case "ss_Signature":
                        {
                            sXML =
                                sXML.Replace("[BackGroundMainLeft]",
                                    string.Format("{0}\\BackgroundMainLeft_Signature.jpg", sImagePath));

                            sXML = sXML.Replace("[BackGroundTop]",
                                string.Format("{0}\\BackGroundTop_Signature.jpg", sImagePath));
                            break;
                        }
                    case "ss_Fiori":
                        {
                            sXML = sXML.Replace("[BackGroundMainLeft]",
                                string.Format("{0}\\BackgroundMainLeft_Fiori.jpg", sImagePath));

                            sXML = sXML.Replace("[BackGroundTop]",
                                string.Format("{0}\\BackGroundTop.jpg", sImagePath));
                            break;
                        }
                    default:
                        {
                            sXML =
                                sXML.Replace("[BackGroundMainLeft]",
                                    string.Format("{0}\\BackgroundMainLeft.jpg", sImagePath));

                            sXML = sXML.Replace("[BackGroundTop]",
                                string.Format("{0}\\BackGroundTop.jpg", sImagePath));
                            break;
                        }
                }

                // These two placeholders get the same image whatever the skin.
                sXML = sXML.Replace("[BackGroundMain]", string.Format("{0}\\BackGroundMain.jpg", sImagePath));
                sXML = sXML.Replace("[BackgroundMainSmall]",
                    string.Format("{0}\\BackgroundMainSmall.jpg", sImagePath));

                // The form is created only after all placeholders are replaced, since the XML is
                // passed in as it stands.
                oForm = evbetixRef.evbetixUI.CreateFormDynamic(sXML, FormType);

                // The wizard starts at step 1 with no progress and no run working;
                // bCurrentRunIsWorking false means SetButtons later gets true.
                iCurrentStep = 1;
                iCurrentPercentRun = 0;
                iCurrentPercentRun = 0;
                bCurrentRunIsWorking = false;

                // Both data views start on view 1.
                iCurrentExportedDataView = 1;
                iCurrentErrorDataView = 1;

                //Setting form to freeze during all changes
                oForm.Freeze(true);

                // Cleared before layout so later resize events lay out the form normally.
                bFormLoad = false;

                // ContinueWhenAll runs its continuation once every task has finished, faulted or
                // not, so the form is unfrozen even if a layout task throws; OpenForm itself
                // returns before layout is done.
                Task.Factory.ContinueWhenAll(
                    new[]
                    {
                        Task.Factory.StartNew(() =>
                        {
                            // Header labels get fixed positions: lbl1 at left 400, top 45 in
                            // 16-point font, and lbl2 just below at top 60, wider, in 12-point
                            // font.
                            var oItem = oForm.Items.Item("lbl1");
                            oItem.Left = 400;
                            oItem.Top = 45;
                            oItem.Width = 150;
                            oItem.Height = 13;
                            ((StaticText)oItem.Specific).FontSize = 16;

                            oItem = oForm.Items.Item("lbl2");
                            oItem.Left = 400;
                            oItem.Top = 60;
                            oItem.Width = 300;
                            oItem.Height = 13;
                            ((StaticText)oItem.Specific).FontSize = 12;
                        }),
                        Task.Factory.StartNew(() =>
                        {
                            // Places 3stselec directly above 3stmode with a gap of 3; for a mode
                            // top of 100 and a selec height of 14, selec top becomes 83.
                            var oItemMode = oForm.Items.Item("3stmode");
                            var oItemSelec = oForm.Items.Item("3stselec");
                            oItemSelec.Left = oItemMode.Left;
                            oItemSelec.Top = oItemMode.Top - oItemSelec.Height - 3;
                        }),
                        Task.Factory.StartNew(() =>
                        {
                            // Left-aligns 3ststatus, 3stdocnum, 3stdesc and 3stparam with
                            // 3stgener, reusing one variable for each item in turn.
                            var oItemGener = oForm.Items.Item("3stgener");
                            var oItemStatus = oForm.Items.Item("3ststatus");
                            oItemStatus.Left = oItemGener.Left;
                            oItemStatus = oForm.Items.Item("3stdocnum");
                            oItemStatus.Left = oItemGener.Left;
                            oItemStatus = oForm.Items.Item("3stdesc");
                            oItemStatus.Left = oItemGener.Left;
                            oItemStatus = oForm.Items.Item("3stparam");
                            oItemStatus.Left = oItemGener.Left;
                        }),
                        Task.Factory.StartNew(() =>
                        {
                            // Stacks each created-by item one unit below its created-on partner,
                            // first for the static labels, then for the edit fields.
                            var oItemCreOn = oForm.Items.Item("4stcreon");
                            var oItemCreBy = oForm.Items.Item("4stcreby");
                            oItemCreBy.Left = oItemCreOn.Left;
                            oItemCreBy.Top = oItemCreOn.Top + oItemCreOn.Height + 1;
                            oItemCreOn = oForm.Items.Item("4edcreon");
                            oItemCreBy = oForm.Items.Item("4edcreby");
                            oItemCreBy.Left = oItemCreOn.Left;
                            oItemCreBy.Top = oItemCreOn.Top + oItemCreOn.Height + 1;
                        }),
                        Task.Factory.StartNew(() =>
                        {
                            // The four rect items are drawn as a box outline: rect1 and rect2
                            // become horizontal lines one unit high, rect3 and rect4 vertical
                            // lines one unit wide.
                            var oItemRect1 = oForm.Items.Item("rect1");
                            var oItemRect2 = oForm.Items.Item("rect2");
                            var oItemRect3 = oForm.Items.Item("rect3");
                            var oItemRect4 = oForm.Items.Item("rect4");

                            oItemRect1.Height = 1;
                            oItemRect2.Height = 1;
                            oItemRect3.Width = 1;
                            oItemRect4.Width = 1;

                            // The bottom line sits at the end of the left line and the right line
                            // at the end of the top line; for rect1 at top 50, left 20, width 200
                            // and rect3 height 80, rect2 top is 130 and rect4 left is 220.
                            oItemRect3.Top = oItemRect1.Top;
                            oItemRect2.Top = oItemRect3.Top + oItemRect3.Height;
                            oItemRect4.Top = oItemRect1.Top;
                            oItemRect4.Left = oItemRect1.Left + oItemRect1.Width;
                        }),
                        Task.Factory.StartNew(() =>
                        {
                            // Puts 3stparam under 3stdesc with a gap of 3, sharing its left edge.
                            var oItemDesc = oForm.Items.Item("3stdesc");
                            var oItemParam = oForm.Items.Item("3stparam");
                            oItemParam.Left = oItemDesc.Left;
                            oItemParam.Top = oItemDesc.Top + oItemDesc.Height + 3;
                        }),
                        Task.Factory.StartNew(() => { SetSettingsPanelJournalTypesVisible(oForm); }),
                        Task.Factory.StartNew(() => { SetButtons(oForm, !bCurrentRunIsWorking); })
                    }, tasks => { oForm.Freeze(false); });
            }
        }

        //Dynamic formsize
        private void ResizeForm(Form oForm)
        {
            // Skips layout while OpenForm is still building the form.
            if (bFormLoad)
                return;

            // Only setting up the tasks is covered here; exceptions inside the tasks do not reach
            // this catch and are left to the continuation, which unfreezes anyway.
            try
            {
                oForm.Freeze(true);
                // Besides item layout, the parallel tasks also refresh the journal type panel, the
                // progress bar, the views of panes 5 and 6 and the buttons before the form is
                // unfrozen.
                Task.Factory.ContinueWhenAll(
                    new[]
                    {
                        Task.Factory.StartNew(() =>
                        {
                            // Item 5 is the left strip at the origin; its height is the form
                            // height less GetDynamicHeight(80), and its width is
                            // GetDynamicWidth(112).
                            var oItemLeft = oForm.Items.Item("5");
                            oItemLeft.Height = oForm.Height - evbetixRef.evbetixUI.GetDynamicHeight(80);
                            oItemLeft.Width = evbetixRef.evbetixUI.GetDynamicWidth(112);
                            oItemLeft.Left = 0;
                            oItemLeft.Top = 0;
                        }),
                        Task.Factory.StartNew(() =>
                        {
                            // Item 7 fills the rest to the right of the strip: if
                            // GetDynamicWidth(112) returns w, it is the form width less w wide.
                            var oItemMain = oForm.Items.Item("7");
                            oItemMain.Height = oForm.Height - evbetixRef.evbetixUI.GetDynamicHeight(80);
                            oItemMain.Width = oForm.Width - evbetixRef.evbetixUI.GetDynamicWidth(112);
                            oItemMain.Left = evbetixRef.evbetixUI.GetDynamicLeftPosition(112);
                            oItemMain.Top = 0;
                        }),
                        Task.Factory.StartNew(() =>
                        {
                            // Item 15 is a full-width header band GetDynamicHeight(90) high at the
                            // top.
                            var oItemHeaderLineMain = oForm.Items.Item("15");
                            oItemHeaderLineMain.Height = evbetixRef.evbetixUI.GetDynamicHeight(90);
                            oItemHeaderLineMain.Width = oForm.Width;
                            oItemHeaderLineMain.Left = 0;
                            oItemHeaderLineMain.Top = 0;
                        }),
                        Task.Factory.StartNew(() =>
                        {
                            // Item 16 is a full-width body band starting below the header band,
                            // GetDynamicTopPosition(90) from the top, with the form height less
                            // GetDynamicHeight(165) as its height.
                            var oItemBodyLineMain = oForm.Items.Item("16");
                            oItemBodyLineMain.Height = oForm.Height - evbetixRef.evbetixUI.GetDynamicHeight(165);
                            oItemBodyLineMain.Width = oForm.Width;
                            oItemBodyLineMain.Left = 0;
                            oItemBodyLineMain.Top = evbetixRef.evbetixUI.GetDynamicTopPosition(90);
                        }),
                        Task.Factory.StartNew(() =>
                        {
                            // Same placement as at creation, but with a gap of 5 instead of 3.
                            var oItemMode = oForm.Items.Item("3stmode");
                            var oItemSelec = oForm.Items.Item("3stselec");
                            oItemSelec.Left = oItemMode.Left;
                            oItemSelec.Top = oItemMode.Top - oItemSelec.Height - 5;
                        }),
                        Task.Factory.StartNew(() =>
                        {
                            var oItemGener = oForm.Items.Item("3stgener");
                            var oItemStatus = oForm.Items.Item("3ststatus");
                            oItemStatus.Left = oItemGener.Left;
                            oItemStatus = oForm.Items.Item("3stdocnum");
                            oItemStatus.Left = oItemGener.Left;
                            oItemStatus = oForm.Items.Item("3stdesc");
                            oItemStatus.Left = oItemGener.Left;
                            oItemStatus = oForm.Items.Item("3stparam");
                            oItemStatus.Left = oItemGener.Left;
                        }),
                        Task.Factory.StartNew(() =>
                        {
                            var oItemCreOn = oForm.Items.Item("4stcreon");
                            var oItemCreBy = oForm.Items.Item("4stcreby");
                            oItemCreBy.Left = oItemCreOn.Left;
                            oItemCreBy.Top = oItemCreOn.Top + oItemCreOn.Height + 1;
                            oItemCreOn = oForm.Items.Item("4edcreon");
                            oItemCreBy = oForm.Items.Item("4edcreby");
                            oItemCreBy.Left = oItemCreOn.Left;
                            oItemCreBy.Top = oItemCreOn.Top + oItemCreOn.Height + 1;
                        }),
                        Task.Factory.StartNew(() =>
                        {
                            var oItemRect1 = oForm.Items.Item("rect1");
                            var oItemRect2 = oForm.Items.Item("rect2");
                            var oItemRect3 = oForm.Items.Item("rect3");
                            var oItemRect4 = oForm.Items.Item("rect4");

                            oItemRect1.Height = 1;
                            oItemRect2.Height = 1;
                            oItemRect3.Width = 1;
                            oItemRect4.Width = 1;

                            oItemRect3.Top = oItemRect1.Top;
                            oItemRect2.Top = oItemRect3.Top + oItemRect3.Height;
                            oItemRect4.Top = oItemRect1.Top;
                            oItemRect4.Left = oItemRect1.Left + oItemRect1.Width;
                        }),
                        Task.Factory.StartNew(() =>
                        {
                            // Same as at creation, with a gap of 5 below 3stdesc.
                            var oItemDesc = oForm.Items.Item("3stdesc");
                            var oItemParam = oForm.Items.Item("3stparam");
                            oItemParam.Left = oItemDesc.Left;
                            oItemParam.Top = oItemDesc.Top + oItemDesc.Height + 5;
                        }),
                        Task.Factory.StartNew(() => { SetSettingsPanelJournalTypesVisible(oForm); }),
                        Task.Factory.StartNew(() => { SetProgressBar(oForm); }),
                        Task.Factory.StartNew(() => { SetPaneView(oForm, "5"); }),
                        Task.Factory.StartNew(() => { SetPaneView(oForm, "6"); }),
                        Task.Factory.StartNew(() => { SetButtons(oForm, !bCurrentRunIsWorking); })
                    }, tasks => { oForm.Freeze(false); });
            }
            catch
            {
                // Unfreezes if task setup throws, so the form is not left frozen.
                oForm.Freeze(false);
            }
        }

        /// <summary>
        /// Returns whether the wizard may leave iCurrentStep; on step 2 it may itself advance
        /// iCurrentStep, and steps other than 2, 3 and 4 always pass.
        /// </summary>
        private bool CheckCurrentStep(Form oForm)
        {
            var bRetVal = true;
            switch (iCurrentStep)
            {
                case 2: //Overview -> Settings or ShowRun
                    string sRunType;

                    //Check type of run and proceed as such
                    sRunType = oForm.DataSources.UserDataSources.Item("newrun").ValueEx;

                    // newrun "1" creates a new run and needs no selection; any other value needs a
                    // selected row in grid 1table, otherwise an error goes to the status bar and
                    // the check fails.
                    if (!sRunType.Equals("1")) //1: Create new, nothing to do for us
                    {
                        //Get selected Row
                        var oGrid = (Grid)oForm.Items.Item("1table").Specific;
                        var oSelected = oGrid.Rows.SelectedRows;

                        if (oSelected.Count == 0)
                        {
                            evbetixRef.EVBETIX_Application.StatusBar.SetText(
                                evbetixEntry.GetTranslationMessage("Bitte wählen Sie einen DATEV Lauf aus."),
                                BoMessageTime.bmt_Short,
                                BoStatusBarMessageType.smt_Error);
                            bRetVal = false;
                        }
                    }
                    if (bRetVal)
                    {
                        // A run is only loaded and saved when gtlast is "Y"; otherwise step 2
                        // passes without touching CurrentDatevRun.
                        if (oForm.DataSources.UserDataSources.Item("gtlast").ValueEx.Equals("Y"))
                        {
                            DatevRun oSelectedRun = null;
                            // For sRunType "1" no case matches, so CurrentDatevRun is left as it
                            // is before the settings panel is filled.
                            switch (sRunType)
                            {
                                // Copies the selected run's settings into CurrentDatevRun, then
                                // fills series and status combo in the background without waiting.
                                case "2":
                                    oSelectedRun = GetSelectedRun(oForm);
                                    GetCurrentRunBasedOnExisting(oForm, oSelectedRun);

                                    Task.Factory.StartNew(() => { SetDefaultSeries(oForm); });
                                    Task.Factory.StartNew(() => { FillStatusCombo(oForm); });
                                    break;
                                case "3":
                                case "4":
                                    oSelectedRun = GetSelectedRun(oForm);
                                    // For types 3 and 4 the user chooses between a new run and
                                    // only viewing; MessageBox returns 1 for the first button and
                                    // 2 for the second.
                                    var oMsgResult =
                                        evbetixRef.EVBETIX_Application.MessageBox(
                                            evbetixEntry.GetTranslationMessage("Möchten Sie einen neuen Lauf erstellen oder den vorhandenen Lauf anzeigen?"),
                                            Btn1Caption:
                                                evbetixEntry.GetTranslationValue("Neuer Lauf"),
                                            Btn2Caption:
                                                evbetixEntry.GetTranslationValue("Nur Anzeigen"));
                                    switch (oMsgResult)
                                    {
                                        // New run: settings are copied, the source run's DocEntry
                                        // is kept as FinishedDocEntry, and the type is delta for
                                        // "3" and complete for "4".
                                        case 1: //Copy settings from existing run for new run
                                            GetCurrentRunBasedOnExisting(oForm, oSelectedRun);
                                            CurrentDatevRun.FinishedDocEntry = oSelectedRun.DocEntry;
                                            CurrentDatevRun.RunType = sRunType.Equals("3")
                                            ? DatevRunType.ExistingRunDelta
                                            : DatevRunType.ExitingRunComplete;
                                            Task.Factory.StartNew(() => { SetDefaultSeries(oForm); });
                                            Task.Factory.StartNew(() => { FillStatusCombo(oForm); });
                                            Task.Factory.StartNew(() => { FillStatusCombo(oForm); });
                                            break;
                                        // View only: the existing run is loaded by DocEntry,
                                        // defaults are filled in and the run is marked ReadOnly;
                                        // any other result leaves the run unchanged.
                                        case 2:
                                            evbetixEntry.subUDOConnector.GetExistingDatevRun(oForm, oSelectedRun.DocEntry.Value);
                                            FillDefaultDatevSettings(CurrentDatevRun);
                                            CurrentDatevRun.RunType = sRunType.Equals("3")
                                                ? DatevRunType.ExistingRunDelta
                                                : DatevRunType.ExitingRunComplete;
                                            CurrentDatevRun.ReadOnly = true;
                                            Task.Factory.StartNew(() =>
                                            {
                                                FillStatusCombo(oForm);
                                            });
                                            break;
                                    }
                                    break;

                            }
                            // The settings panel is filled in the background while the check and
                            // save below run.
                            Task.Factory.StartNew(
                                () =>
                                {
                                    FillSettingsPanel(oForm);
                                });
                            // RequestSaveRun runs only if CheckPane3Values passes; when both
                            // succeed step 2 advances iCurrentStep here by one, while the method
                            // still returns true.
                            if (CheckPane3Values(null) && RequestSaveRun(oForm, true))
                            {
                                iCurrentStep++;
                            }
                        }
                    }
                    break;
                // Settings are validated against the form, then saved; a failure at either point
                // keeps the wizard on step 3.
                case 3: //Settings -> Confirm
                    bRetVal = CheckPane3Values(oForm);
                    if (bRetVal)
                    {
                        bRetVal = RequestSaveRun(oForm, true);
                    }
                    break;
                case 4:
                    // Step 4 runs the final step and always reports false, whatever DoFinalStep
                    // does.
                    DoFinalStep(oForm);
                    bRetVal = false;
                    break;
            }
            return bRetVal;
        }
        #endregion
    }
}
