/*
 * Asks for a file name and description in a topmost dialog that binds to itself. NameFile and
 * Description wrap the two fields. OK accepts only a non-empty name without invalid file-name
 * characters; otherwise it shows a warning and leaves the dialog open. The result is reported
 * through DialogResult.
 */
using System.ComponentModel;
using System.IO;
using System.Windows;
using RalnoRa.Framework;
using RalnoRa.GC.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views
{

    public partial class DigitalArchiveRenameFileView : INotifyPropertyChanged
    {
        private string _name;
        private string _description;

        public DigitalArchiveRenameFileView(string name)
        {
            new DXToolWindow(this, new DXToolWindowStyle
            {
                IconPath = @"pack://application:,,,/RalnoRa.Resources;component/Images/16x16/archive-add.png",
                IconPathType = System.UriKind.Absolute
            });
            _name = name;
            _description = "";

            // DataContext is set before InitializeComponent. The two PropertyChanged calls below
            // then make the loaded bindings read the initial values.
            this.DataContext = this;

            InitializeComponent();

            // The property setters raise nothing, so these two calls are the only notifications
            // the class sends.
            RaisePropertyChanged("NameFile");
            RaisePropertyChanged("Description");
            this.Topmost = true;
        }

        public string NameFile
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }
        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                _description = value;
            }
        }

        private void btOk_Click(object sender, RoutedEventArgs e)
        {
            // Checks _name, which the NameFile binding writes into. For example, "report?.pdf"
            // contains '?', one of Windows' invalid file-name characters, so IndexOfAny returns a
            // non-negative index and the warning is shown. Description is not checked.
            if (!string.IsNullOrEmpty(_name) && _name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0)
            {
                // In WPF, assigning DialogResult on a window shown with ShowDialog closes it and
                // makes ShowDialog return this value.
                this.DialogResult = true;
            }
            else
            {
                // The warning uses translated texts 41299 and 41300; DialogResult is untouched, so
                // the user can correct the name.
                MessageDispatcher.ViewMessage(RalnoRa.Framework.ViewMessageImage.Warning, RalnoRa.Utils.Localization.Language.Translate(41299), RalnoRa.Utils.Localization.Language.Translate(41300));
            }
        }

        private void btCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Uses the standard null check so raising works with no subscribers.
        /// </summary>
        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

    }

}
