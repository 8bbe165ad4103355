/*
 * Shows and edits one recorded Scenario: its title, description and attachment list, with actions
 * to save, report, open its folder or close. Attachment edits are staged on Attachment flags. New
 * files are added to the scenario at once but marked IsAdded, while existing ones chosen for
 * removal are only marked IsRemoved. The grid shows the attachmentsToView items that are not
 * marked removed. Save deletes the removed files, clears the flags, writes the XML and adds the
 * scenario to App.recordedScenarios if it is not already listed. Close deletes the staged
 * additions, and deletes the whole scenario when its folder has no XML file. A mouse hook on the
 * grid's first column keeps IsSelected, SelectedItems, the remove button and the select-all box in
 * step. Uploaded scenarios open read-only.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.ComponentModel;
using System.Configuration;
using System.Collections.ObjectModel;
using System.Windows.Input;
using IssueRecorder.Model;

namespace IssueRecorder {
    /// <summary>
    /// Interaction logic for ScenarioDetailsWindow.xaml
    /// </summary>
    public partial class ScenarioDetailsWindow : Window {
        /// <summary>
        /// These properties are read through bindings, because the constructor sets DataContext to
        /// this window after filling them.
        /// </summary>
        public Scenario editScenario { get; set; }
        public String btnReportTooltip { get; set; }
        public bool btnReportEnable { get; set; }
        public ObservableCollection<Attachment> attachmentsToView { get; set; }
        public String sizeInfo { get; set; }

        public ScenarioDetailsWindow(Scenario scenarioDetails) {
            // A listed scenario that fails isValid is reported with its folder path, dropped from
            // the list, and the main window is refreshed. The constructor then returns before
            // InitializeComponent, so the window is never built and editScenario stays null.
            if (App.recordedScenarios.Contains(scenarioDetails) && !scenarioDetails.isValid())
            {
                MessageWindow msgWindow = new MessageWindow(String.Format(App.ResGlobal.GetString("OneCorruptedMessage"), scenarioDetails.GetFullDirectoryPath() + "\\"), MessageWindowButton.Ok, MessageWindowImage.Warning);
                msgWindow.ShowDialog();
                App.recordedScenarios.Remove(scenarioDetails);
                MainWindow mainWindow = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
                if (mainWindow != null)
                {
                    mainWindow.refresh();
                }
                return;
            }
            
            editScenario = scenarioDetails;
            // The tooltip defaults to App.ReportMessage and is replaced by the generic report
            // tooltip whenever reporting is allowed.
            if (App.ReportMessage != null) {
                btnReportTooltip = App.ReportMessage;
            }
            btnReportEnable = !editScenario.isAlreadyUploaded && App.IsAbleToReport;
            if (btnReportEnable) {
                btnReportTooltip = App.ResGlobal.GetString("ReportTooltip");
            }
            // Reuses the cached size text when there is one, and otherwise measures the scenario
            // file on disk.
            if (editScenario.sizeInfo != null)
            {
                sizeInfo = " (" + editScenario.sizeInfo + ")";
            }
            else
            {
                sizeInfo = " (" + Scenario.GetHumanReadableFileSize(editScenario.GetFullFilePath()) + ")";
            }
            
            InitializeComponent();
            this.Style = (Style)this.FindResource(typeof(Window));
            btnRemoveAttachment.IsEnabled = false;
            DataContext = this;
            if (editScenario != null) {
                // Copies the attachment list into a new collection, so adding to or removing from
                // attachmentsToView leaves editScenario.attachments unchanged. The grid source is
                // a filtering query over this copy, and it is assigned again after each change.
                attachmentsToView = new ObservableCollection<Attachment>(editScenario.attachments);
                dgAttachments.ItemsSource = attachmentsToView.Where(a => !a.IsRemoved);
            }
            if (editScenario.isAlreadyUploaded) {
                edtTitle.IsReadOnly = true;
                txtDescription.IsReadOnly = true;
                btnAddAttachment.IsEnabled = false;
                btnRemoveAttachment.IsEnabled = false;
                btnReport.IsEnabled = false;
                btnReportTooltip = null;
                btnSave.IsEnabled = false;
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Unregisters the window from App.scenarioWindows, where RunningScenarioWindow adds
            // it.
            App.scenarioWindows.Remove(this);
            base.OnClosing(e);
        }

        /// <summary>
        /// Recomputes the report state after the App's reporting state changes. The button is only
        /// ever enabled here, never disabled, but its tooltip is always reapplied.
        /// </summary>
        public void refresh() {
            if (App.ReportMessage != null) {
                btnReportTooltip = App.ReportMessage;
            }
            btnReportEnable = !editScenario.isAlreadyUploaded && App.IsAbleToReport;
            if (btnReportEnable) {
                btnReportTooltip = App.ResGlobal.GetString("ReportTooltip");
                btnReport.IsEnabled = btnReportEnable;
            }
            btnReport.ToolTip = btnReportTooltip;
        }

        private void btnClose_Click(Object sender, RoutedEventArgs e) {
            // Closing discards staged additions by deleting them from the scenario by name.
            // Removal marks are only cleared, so the files marked for removal are kept.
            String[] revertAdditions = attachmentsToView.Where(a => a.IsAdded).Select(a => a.Name).ToArray();
            editScenario.deleteAttachment(revertAdditions);
            resetAttachmentState(editScenario.attachments);

            String xmlPath = System.IO.Path.Combine(editScenario.GetFullDirectoryPath(), ConfigurationManager.AppSettings["DefaultXmlName"]);
            // When the scenario folder has no default XML file, the whole scenario is deleted
            // instead of kept.
            if (!File.Exists(xmlPath)) {
                editScenario.Delete();
            }
            Close();
        }

        private void btnSave_Click(Object sender, RoutedEventArgs e) {
            // Saving commits the staged removals by deleting those attachments by name before the
            // XML is written.
            String[] attachmentsToRemove = attachmentsToView.Where(a => a.IsRemoved).Select(a => a.Name).ToArray();
            editScenario.deleteAttachment(attachmentsToRemove);
            resetAttachmentState(editScenario.attachments);

            editScenario.SaveToXml();
            try {
                // Single throws when no listed scenario has this guid, and the catch adds the
                // scenario to the list. Both branches refresh sizeInfo from the newly written
                // file.
                App.recordedScenarios.Single(i => i.guid == editScenario.guid);
                editScenario.sizeInfo = Scenario.GetHumanReadableFileSize(editScenario.GetFullFilePath());
            } catch {
                editScenario.sizeInfo = Scenario.GetHumanReadableFileSize(editScenario.GetFullFilePath());
                App.recordedScenarios.Add(editScenario);
            }
            // Reuses the open MainWindow, or creates one, so the saved scenario appears in a
            // refreshed list.
            MainWindow window = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
            if (window == null) {
                window = new MainWindow();
            }
            window.refresh();
            window.Show();
            Close();
        }

        private void resetAttachmentState(IEnumerable<Attachment> attachments) {
            foreach (var a in attachments) {
                a.IsRemoved = false;
                a.IsAdded = false;
                a.IsSelected = false;
            }
        }

        private void btnReport_Click(Object sender, RoutedEventArgs e) {
            // Saving first also closes this window. The new UploadingWindow is not kept or shown
            // here.
            btnSave_Click(sender, e);
            List<Scenario> scenariosToUpload = new List<Scenario>() { editScenario };
            new UploadingWindow(scenariosToUpload);
        }

        private void btnShowInFolder_Click(Object sender, RoutedEventArgs e) {
            // Tries connectToShare only when no connection is up, share logging is enabled and the
            // file path starts with the share path, compared without regard to case.
            String shareName = App.formatNetworkPath(App.b1shareParams.sharePath);
            if (!App.netConnected && App.b1shareParams.isB1SHRLogEnabled && editScenario.GetFullFilePath().StartsWith(shareName, true, null)) {
                App.netConnected = App.connectToShare();
            }
            // Explorer's "/select," argument opens the containing folder with the file
            // highlighted.
            String argument = "/select, \"" + editScenario.GetFullFilePath() + "\"";
            Process.Start("explorer.exe", argument);
        }

        private void btnAddAttachments_Click(Object sender, RoutedEventArgs e) {
            System.Windows.Forms.OpenFileDialog fileDialog = new System.Windows.Forms.OpenFileDialog();
            fileDialog.Title = "Add attachments";
            fileDialog.CheckFileExists = true;
            fileDialog.CheckPathExists = true;
            fileDialog.Multiselect = true;
            if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                String[] filePaths = fileDialog.FileNames;
                // Only the attachments that addAttachments returns are flagged IsAdded and shown.
                // Select-all is cleared because the new rows start unselected.
                var addedAttachments = editScenario.addAttachments(filePaths);
                foreach (var a in addedAttachments) {
                    a.IsAdded = true;
                    attachmentsToView.Add(a);
                }
                if (addedAttachments.Count > 0) {
                    chkSelectAll.IsChecked = false;
                }
                dgAttachments.ItemsSource = attachmentsToView.Where(a => !a.IsRemoved);
            }
        }

        private void btnRemoveAttachments_Click(Object sender, RoutedEventArgs e) {
            MessageWindow msgWindow = new MessageWindow(IssueRecorder.Properties.GlobalResources.RemoveAttachmentMessage, MessageWindowButton.YesNo, MessageWindowImage.Question);
            if (msgWindow.ShowDialog() == true) {
                // Copied to a list first, because removing items from attachmentsToView changes
                // the grid that SelectedItems belongs to.
                var itemsToRemove = dgAttachments.SelectedItems.Cast<Attachment>().ToList();
                foreach (var a in itemsToRemove) {
                    // Files added in this session leave the view and, below, are deleted from the
                    // scenario at once. Existing files only get IsRemoved, so Save deletes them
                    // and Close restores them.
                    if (a.IsAdded) {
                        attachmentsToView.Remove(a);
                    } else {
                        a.IsRemoved = true;
                    }
                }
                if (itemsToRemove.Count > 0) {
                    chkSelectAll.IsChecked = false;
                    btnRemoveAttachment.IsEnabled = false;
                    // IsAdded is still true on items taken out of the view, so this picks exactly
                    // the session additions.
                    String[] revertAdditions = itemsToRemove.Where(a => a.IsAdded).Select(a => a.Name).ToArray();
                    editScenario.deleteAttachment(revertAdditions);
                }
                dgAttachments.ItemsSource = attachmentsToView.Where(a => !a.IsRemoved);
            }
        }

        private void dgAttachments_PreviewMouseDown(object sender, MouseButtonEventArgs e) {
            DependencyObject dep = (DependencyObject)e.OriginalSource;
            // Uploaded scenarios swallow every click, so the selection cannot change.
            if (editScenario.isAlreadyUploaded) {
                e.Handled = true;
                return;
            }
            //climb up the tree till we find a DataGridCell
            while ((dep != null) && !(dep is DataGridCell)) {
                dep = VisualTreeHelper.GetParent(dep);
            }
            if (dep != null) {
                //cell identified
                DataGridCell cell = dep as DataGridCell;
                //now climb up to find the row
                while ((dep != null) && !(dep is DataGridRow)) {
                    dep = VisualTreeHelper.GetParent(dep);
                }
                if (dep != null) {
                    DataGridRow row = dep as DataGridRow;
                    Attachment attachmentObj = row.Item as Attachment;
                    //cancel the selection of the cell
                    e.Handled = true;
                    if (cell.Column.DisplayIndex == 0 && attachmentObj.IsDeletable) {
                        attachmentObj.IsSelected = !attachmentObj.IsSelected;
                        if (!attachmentObj.IsSelected) {
                            dgAttachments.SelectedItems.Remove(attachmentObj);
                        } else {
                            dgAttachments.SelectedItems.Add(attachmentObj);
                        }
                        // The remove button is enabled while at least one visible attachment is
                        // selected.
                        if (attachmentsToView.Where(a => !a.IsRemoved && a.IsSelected).Count() > 0) {
                            btnRemoveAttachment.IsEnabled = !editScenario.isAlreadyUploaded;
                        } else {
                            btnRemoveAttachment.IsEnabled = false;
                        }
                        // Select-all ends checked only when every visible attachment, deletable or
                        // not, is selected. Unselecting the clicked row clears it on the first
                        // pass.
                        foreach (var a in attachmentsToView.Where(a => !a.IsRemoved)) {
                            if (attachmentObj.IsSelected == false || a.IsSelected == false) {
                                chkSelectAll.IsChecked = false;
                                return;
                            }
                        }
                        chkSelectAll.IsChecked = true;
                    }
                }
            }
        }

        private void chkSelectAll_Clicked(object sender, RoutedEventArgs e) {
            // Sets IsSelected on every deletable attachment, including those marked removed.
            // SelectedItems is then rebuilt from the rows the grid currently shows.
            foreach (var a in attachmentsToView) {
                if (a.IsDeletable) {
                    a.IsSelected = chkSelectAll.IsChecked.Value;
                }
            }
            if (chkSelectAll.IsChecked.Value) {
                dgAttachments.SelectedItems.Clear();
                foreach (Attachment a in dgAttachments.Items) {
                    if (a.IsDeletable) {
                        dgAttachments.SelectedItems.Add(a);
                    }
                }
                if (dgAttachments.SelectedItems.Count > 0) {
                    btnRemoveAttachment.IsEnabled = true;
                }
            } else {
                // Unchecking clears the grid selection and disables removal. The IsSelected flags
                // were already cleared above.
                dgAttachments.UnselectAllCells();
                btnRemoveAttachment.IsEnabled = false;
            }
        }

    }
}
