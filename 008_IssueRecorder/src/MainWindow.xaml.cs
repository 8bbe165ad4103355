using IssueRecorder.Model;
using System;
using System.Linq;
using System.Windows;

namespace IssueRecorder {
    /// <summary>
    /// The recorded scenarios; starts a new report or opens a scenario's details.
    /// </summary>
    public partial class MainWindow : Window {
        public MainWindow() {
            InitializeComponent();
            this.Style = (Style)this.FindResource(typeof(Window));
            refresh();
        }

        public void refresh() {
            lstScenarios.ItemsSource = App.recordedScenarios.ToList();
        }

        private void btnNewReport_Click(Object sender, RoutedEventArgs e) {
            new NewReportWindow(null).Show();
        }

        private void btnOpen_Click(Object sender, RoutedEventArgs e) {
            Scenario scenario = lstScenarios.SelectedItem as Scenario;
            if (scenario != null) {
                ScenarioDetailsWindow details = new ScenarioDetailsWindow(scenario);
                if (details.editScenario != null) {
                    App.scenarioWindows.Add(details);
                    details.Show();
                }
            }
        }
    }
}
