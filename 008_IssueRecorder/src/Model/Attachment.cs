using System.ComponentModel;

namespace IssueRecorder.Model {
    /// <summary>
    /// A file of a scenario, kept in the scenario's attachments folder.
    /// </summary>
    public class Attachment : INotifyPropertyChanged {
        private bool isSelected;

        public event PropertyChangedEventHandler PropertyChanged;

        public Attachment(string name, bool isDeletable) {
            Name = name;
            IsDeletable = isDeletable;
        }

        public string Name { get; private set; }
        /// <summary>Automatic attachments cannot be removed.</summary>
        public bool IsDeletable { get; private set; }
        /// <summary>Marked in the details window, deleted on Save.</summary>
        public bool IsRemoved { get; set; }
        /// <summary>Added in the details window, deleted again on Close.</summary>
        public bool IsAdded { get; set; }

        public bool IsSelected {
            get { return isSelected; }
            set {
                isSelected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsSelected"));
            }
        }
    }
}
