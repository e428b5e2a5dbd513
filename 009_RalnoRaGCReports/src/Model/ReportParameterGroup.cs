using System.Collections.Generic;
using System.ComponentModel;

namespace RalnoRa.GC.Reports.Model
{
    /// <summary>Report parameters shown together under a caption.</summary>
    public class ReportParameterGroup : INotifyPropertyChanged
    {
        private bool _isVisible = true;
        private bool _isEnabled = true;

        public ReportParameterGroup()
        {
        }

        public ReportParameterGroup(string caption)
        {
            Caption = caption;
        }

        /// <summary>How a group's parameters are laid out: one under the other (the default), side by side, or not at all.</summary>
        public enum ItemOrientation
        {
            Vertical,
            Horizontal,
            None
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ItemOrientation Orientation { get; set; }

        public string Caption { get; set; }

        public List<ReportParameter> Parameters { get; set; } = new List<ReportParameter>();

        public bool IsVisible
        {
            get { return _isVisible; }
            set { _isVisible = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsVisible))); }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { _isEnabled = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsEnabled))); }
        }
    }
}
