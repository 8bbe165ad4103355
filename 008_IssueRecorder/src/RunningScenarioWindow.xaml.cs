/*
 * Shows a small status window for a Scenario that is being recorded, with a localized status text
 * followed by dots that animate. A background worker ticks once a second. Its progress events run
 * on the UI thread, cycle the dots and rebuild the label from the stored message key. Finish
 * disables the buttons and starts a second worker, which stops the scenario and adds its automatic
 * attachments off the UI thread, then opens the details window and closes this one. Cancel and
 * Restart ask for confirmation first and drop Topmost while the prompt is open.
 */
using IssueRecorder.Model;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;
using System.ComponentModel;

namespace IssueRecorder {
    /// <summary>
    /// Interaction logic for RunningScenarioWindow.xaml
    /// </summary>
    public partial class RunningScenarioWindow : Window {
        public Scenario runningScenario;
        /// <summary>
        /// Holds the resource key of the current status, not the translated text, so setTitle can
        /// look it up again on each dot tick.
        /// </summary>
        private String message;
        private BackgroundWorker dotsWorker { get; set; }
        private BackgroundWorker stopWorker { get; set; }
        /// <summary>
        /// Starts at three dots, so the first tick wraps the animation round to one dot.
        /// </summary>
        private String dots = "...";

        public RunningScenarioWindow(Scenario newRecording) {
            runningScenario = newRecording;
            InitializeComponent();
            setTitle("Recording");
            this.Style = (Style)this.FindResource(typeof(Window));

            dotsWorker = new BackgroundWorker();
            dotsWorker.DoWork += new DoWorkEventHandler(dotsWorker_Work);
            dotsWorker.ProgressChanged += new ProgressChangedEventHandler(dotsWorker_ProgressChanged);
            dotsWorker.WorkerReportsProgress = true;
            dotsWorker.WorkerSupportsCancellation = true;
            dotsWorker.RunWorkerAsync();

            stopWorker = new BackgroundWorker();
            stopWorker.DoWork += new DoWorkEventHandler(stopWorker_Work);
            stopWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(stopWorker_Completed);
        }

        /// <summary>
        /// Uses the dots as they stand. Only dotsWorker_ProgressChanged advances them.
        /// </summary>
        private void setTitle(String title) {
            label.Content = App.ResGlobal.GetString(title) + " " + dots;
            message = title;
        }

        public void setAddingFile(String fileName) {
            addingLabel.Content = App.ResGlobal.GetString("s_adding") + " " + fileName;
        }

        /// <summary>
        /// Runs on a worker thread, so the cursor override is read and set through the dispatcher.
        /// Stop and addAutoAttachments run between the two invokes, and the earlier cursor is put
        /// back afterwards. If either call throws, the restore is skipped and the exception goes to
        /// the completed event.
        /// </summary>
        private void stopWorker_Work(object sender, DoWorkEventArgs e) {
            Cursor previousCursor = null;
            Application.Current.Dispatcher.Invoke(new Action(() => {
                previousCursor = Mouse.OverrideCursor;
                Mouse.OverrideCursor = Cursors.Wait;
            }));
            runningScenario.Stop();
            runningScenario.addAutoAttachments();
            Application.Current.Dispatcher.Invoke(new Action(() => {
                Mouse.OverrideCursor = previousCursor;
            }));
        }

        /// <summary>
        /// Runs on the UI thread after stopWorker_Work ends. The new details window is added to
        /// App.scenarioWindows and removes itself when it closes. Cancelling dotsWorker ends its
        /// loop within about a second.
        /// </summary>
        private void stopWorker_Completed(object sender, RunWorkerCompletedEventArgs e) {
            ScenarioDetailsWindow details = new ScenarioDetailsWindow(runningScenario);
            App.scenarioWindows.Add(details);
            details.Show();
            dotsWorker.CancelAsync();
            Close();
        }

        private void dotsWorker_Work(object sender, DoWorkEventArgs e) {
            int progress = 0;
            // ReportProgress raises ProgressChanged on the thread that started the worker, here
            // the UI thread, so labels are only touched there. The progress number is never read.
            while (!dotsWorker.CancellationPending) {
                dotsWorker.ReportProgress(progress++);
                Thread.Sleep(1000);
            }
            e.Cancel = true;
        }

        private void dotsWorker_ProgressChanged(object sender, ProgressChangedEventArgs e) {
            // Advances from the current dot count rather than e.ProgressPercentage. For example,
            // "..." has length 3, so the count becomes 4, wraps to 1, and the label gets ".".
            int progress = dots.Length;
            progress++;
            if (progress > 3) {
                progress = 1;
            }
            switch (progress) {
                case 1: dots = "."; break;
                case 2: dots = ".."; break;
                case 3: dots = "..."; break;
            }
            setTitle(message);
        }

        private void btnCancel_Click(Object sender, RoutedEventArgs e) {
            Topmost = false;
            MessageWindow msgWindow = new MessageWindow(App.ResGlobal.GetString("CancelRecording"), MessageWindowButton.YesNo, MessageWindowImage.Question);
            // Only a Yes answer (true) cancels. The cancelled scenario is then passed to a new
            // NewReportWindow.
            if (msgWindow.ShowDialog() == true) {
                runningScenario.Cancel();
                new NewReportWindow(runningScenario).Show();
                dotsWorker.CancelAsync();
                Close();
            }
            Topmost = true;
        }

        private void btnRestart_Click(Object sender, RoutedEventArgs e) {
            Topmost = false;
            MessageWindow msgWindow = new MessageWindow(App.ResGlobal.GetString("RestartRecordingConf"), MessageWindowButton.YesNo, MessageWindowImage.Question);
            if (msgWindow.ShowDialog() == true) {
                // Restart runs synchronously on the UI thread between the disabled state and
                // enableUI, which sets the status back to Recording.
                disableUI("RestartingRecording");
                runningScenario.Restart();
                enableUI();
            }
            Topmost = true;
        }

        private void btnFinish_Click(Object sender, RoutedEventArgs e) {
            // The buttons are disabled before the worker starts, so a second Finish click cannot
            // call RunWorkerAsync on a busy worker, which would throw InvalidOperationException.
            disableUI("FinalizingRecording");
            stopWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Shows the given status with the blue top bar and greys out all three buttons. enableUI
        /// reverses this with the red bar and the Recording status.
        /// </summary>
        private void disableUI(String message) {
            setTitle(message);
            topBar.Style = (Style)this.FindResource("BlueTopBar");
            setButtons(false);
        }
        private void enableUI() {
            setTitle("Recording");
            topBar.Style = (Style)this.FindResource("RedTopBar");
            setButtons(true);
        }


        private void setButtons(bool enabled) {
            btnFinish.IsEnabled = enabled;
            btnCancel.IsEnabled = enabled;
            btnRestart.IsEnabled = enabled;
        }
    }
}
