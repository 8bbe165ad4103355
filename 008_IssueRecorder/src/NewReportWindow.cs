using IssueRecorder.Model;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace IssueRecorder {
    /// <summary>
    /// Starts recording a new scenario, in the folder of the given one (a cancelled recording) or the recordings folder.
    /// </summary>
    public class NewReportWindow : Window {
        public NewReportWindow(Scenario previous) {
            Title = "New report";
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Style = (Style)FindResource(typeof(Window));
            String root = previous != null ? Path.GetDirectoryName(previous.GetFullDirectoryPath()) : App.ScenariosDirectory;
            var start = new Button { Content = "Start recording", Margin = new Thickness(10), Padding = new Thickness(10, 2, 10, 2) };
            start.Click += (s, e) => {
                new RunningScenarioWindow(new Scenario(root)).Show();
                Close();
            };
            Content = start;
        }
    }
}
