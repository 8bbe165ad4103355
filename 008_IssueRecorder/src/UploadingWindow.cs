using IssueRecorder.Model;
using Microsoft.VisualBasic.FileIO;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace IssueRecorder {
    /// <summary>
    /// Copies the scenarios' folders to the share on a worker thread and marks them uploaded.
    /// </summary>
    public class UploadingWindow : Window {
        public UploadingWindow(List<Scenario> scenarios) {
            Title = "Uploading";
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Style = (Style)FindResource(typeof(Window));
            Content = new Label { Content = "Uploading " + scenarios.Count + " scenario(s)...", Margin = new Thickness(10) };
            Show();
            String share = App.formatNetworkPath(App.b1shareParams.sharePath);
            var worker = new BackgroundWorker();
            worker.DoWork += (s, e) => {
                foreach (var scenario in scenarios) {
                    FileSystem.CopyDirectory(scenario.GetFullDirectoryPath(), Path.Combine(share, scenario.guid.ToString()), true);
                }
            };
            worker.RunWorkerCompleted += (s, e) => {
                if (e.Error != null) {
                    new MessageWindow(e.Error.Message, MessageWindowButton.Ok, MessageWindowImage.Warning).ShowDialog();
                } else {
                    foreach (var scenario in scenarios) {
                        scenario.isAlreadyUploaded = true;
                        scenario.SaveToXml();
                    }
                }
                Application.Current.Windows.OfType<MainWindow>().FirstOrDefault()?.refresh();
                Close();
            };
            worker.RunWorkerAsync();
        }
    }
}
