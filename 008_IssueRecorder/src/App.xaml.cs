using IssueRecorder.Model;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Resources;
using System.Windows;

namespace IssueRecorder {
    /// <summary>
    /// The share the scenarios are reported to.
    /// </summary>
    public class B1ShareParams {
        public String sharePath;
        public bool isB1SHRLogEnabled;
    }

    /// <summary>
    /// The program: its texts, the open scenario windows, the recorded scenarios and the report share.
    /// </summary>
    public partial class App : Application {
        public static ResourceManager ResGlobal = IssueRecorder.Properties.GlobalResources.ResourceManager;
        public static List<Window> scenarioWindows = new List<Window>();
        public static List<Scenario> recordedScenarios = new List<Scenario>();
        public static B1ShareParams b1shareParams = new B1ShareParams {
            sharePath = ConfigurationManager.AppSettings["B1SharePath"],
            isB1SHRLogEnabled = ConfigurationManager.AppSettings["B1SHRLogEnabled"] == "true"
        };
        public static bool netConnected;
        /// <summary>Why reporting is not possible, null when it is.</summary>
        public static String ReportMessage;
        public static bool IsAbleToReport;

        /// <summary>Folder of the recordings.</summary>
        public static readonly String ScenariosDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "IssueRecorder");

        protected override void OnStartup(StartupEventArgs e) {
            netConnected = connectToShare();
            IsAbleToReport = netConnected;
            ReportMessage = IsAbleToReport ? null : ResGlobal.GetString("ShareNotAvailable");
            base.OnStartup(e);
        }

        /// <summary>The share path without surrounding blanks and trailing separators.</summary>
        public static String formatNetworkPath(String path) {
            return (path ?? "").Trim().TrimEnd('\\', '/');
        }

        /// <summary>Opens the share with the user's credentials; true when it is reachable.</summary>
        public static bool connectToShare() {
            String share = formatNetworkPath(b1shareParams.sharePath);
            return share.Length > 0 && Directory.Exists(share);
        }
    }
}
