/*
 * Collects a name, a permission type and optional user groups for saving a spreadsheet. The
 * confirm button closes the dialog only when the name is not blank and SpreadsheetFileProvider
 * does not report it as already taken. After a true result, the values stay in the public
 * properties. The group-picker button is shown only while the group permission radio button is
 * checked.
 */
using DevExpress.Xpf.Core;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Utils;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views.Spreadsheet
{
    /// <summary>
    /// Interaction logic for SaveSpreadsheetView.xaml
    /// </summary>
    public partial class SaveSpreadsheetView : DXWindow, INotifyPropertyChanged
    {
        private int _permissionType;
        private string _fileName;
        private string _actualGuid;

        public SaveSpreadsheetView()
        {
            new DXToolWindow(this, new DXToolWindowStyle());
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // A name made only of spaces counts as missing and shows the empty-name error.
            if (!string.IsNullOrEmpty(_fileName) && !string.IsNullOrWhiteSpace(_fileName))
            {
                // ActualGuid is passed along with the name. When a match is reported, an error is
                // shown and the dialog stays open.
                if (!new SpreadsheetFileProvider().ExistFileName(_fileName, _actualGuid))
                    this.DialogResult = true;
                else
                    MessageDispatcher.ViewMessage(ViewMessageImage.Error, RalnoRa.Utils.Localization.Language.Translate(39314), RalnoRa.Utils.Localization.Language.Translate(39319));
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, RalnoRa.Utils.Localization.Language.Translate(39314), RalnoRa.Utils.Localization.Language.Translate(39320));
            }
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void buttonAddGroups_Click(object sender, RoutedEventArgs e)
        {
            // The chooser starts from the current AccessUsersGroups.
            var view = new UserGroupChooserDialogView(AccessUsersGroups);
            view.Owner = App.Current.MainWindow;

            if (view.ShowDialog() == true)
            {
                // The list is replaced only when the chooser returns true, so cancelling keeps the
                // previous groups. Cast throws if a selected item is not a UserGroupBE.
                AccessUsersGroups = view.SelectedGroups.Cast<UserGroupBE>().ToList();
            }
        }

        public string FileName
        {
            get => _fileName;
            set
            {
                this._fileName = value;
                RaisePropertyChanged("FileName");
            }
        }

        /// <summary>
        /// Stays null until the caller or the group chooser sets it, and raises no change
        /// notification.
        /// </summary>
        public List<UserGroupBE> AccessUsersGroups { get; set; }

        public int PermissionType
        {
            get => _permissionType;
            set
            {
                this._permissionType = value;
                RaisePropertyChanged("PermissionType");
            }
        }

        /// <summary>
        /// Must be set before the user confirms so the duplicate-name check receives it.
        /// </summary>
        public string ActualGuid 
        {
            get => _actualGuid;
            set => _actualGuid = value;

        }

        private void permissionGroupRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // Shown only while group permission is chosen.
            buttonAddGroups.Visibility = Visibility.Visible;
        }

        private void permissionGroupRadioButton_Unchecked(object sender, RoutedEventArgs e)
        {
            // Hidden again when another permission option is picked.
            buttonAddGroups.Visibility = Visibility.Collapsed;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
