/*
 * Shows a list of spreadsheet files so the user can pick one to open or delete one. The caller
 * passes the list and a SpreadSheetViewModel. The actions work on CurrentFile, which no code in
 * this class assigns. Double-click or the confirm button closes the dialog with a true result and
 * leaves the choice in CurrentFile. Removal checks edit state, then ownership, then asks for
 * confirmation, deletes through ConfigProvider and removes the entry from the shared list.
 */
using DevExpress.Xpf.Core;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Utils;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.ViewModel;

namespace RalnoRa.GC.Views.Spreadsheet
{
    /// <summary>
    /// Interaction logic for OpenSpreadsheetView.xaml
    /// </summary>
    public partial class OpenSpreadsheetView : DXWindow, INotifyPropertyChanged
    {
        
        private SpreadsheetFile _currentFile;
        /// <summary>
        /// The constructor replaces this list with the caller's list object through Files, so
        /// removals below change the caller's list too.
        /// </summary>
        private List<SpreadsheetFile> _spreadsheetFiles = new List<SpreadsheetFile>();
        ConfigProvider configProvider = new ConfigProvider();
        SpreadSheetViewModel _viewModel;

        
        public List<SpreadsheetFile> Files
        {
            get => _spreadsheetFiles;
            set
            {
                this._spreadsheetFiles = value;
                // Notifies only when the whole list is replaced; removing an item does not pass
                // through here, which is why Button_Remove refreshes the ListBox itself.
                RaisePropertyChanged("Files");
            }
        }

        
        public SpreadsheetFile CurrentFile
        {
            get => _currentFile;
            // Raises no change notification, unlike Files.
            set => _currentFile = value;
        }



        public OpenSpreadsheetView(List<SpreadsheetFile> fileList, SpreadSheetViewModel viewModel)
        {
            new DXToolWindow(this, new DXToolWindowStyle());
            InitializeComponent();
            Files = fileList;
            _viewModel = viewModel;

        }

        private void lsFiles_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Setting DialogResult on a window opened with ShowDialog closes it and makes
            // ShowDialog return true.
            DialogResult = true;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // Closing without setting DialogResult makes ShowDialog return false.
            this.Close();
        }

        private void Button_Remove(object sender, RoutedEventArgs e)
        {
            if (CurrentFile != null)
            {
                // This call updates IsBeingEditedBase for the file's SecondaryId. When it is set,
                // removal stops here without any message from this method.
                _viewModel.CheckModelEdition(CurrentFile.SecondaryId);
                if (_viewModel.IsBeingEditedBase)
                    return;
                // Só o Administrador ou o Criador da planilha e deletar
                if (SystemSettings.CurrentUser.IsAdmin || CurrentFile.UserId == SystemSettings.CurrentUser.Id)
                {
                    // The dialog's default answer is Yes, and only a Yes answer goes on to delete.
                    if (MessageDispatcher.Show(RalnoRa.Utils.Localization.Language.Translate(39312, CurrentFile.Description), RalnoRa.Utils.Localization.Language.Translate(39313), MessageButton.YesNo, MessageImage.Question, MessageResult.Yes) == MessageResult.Yes)
                    {
                        if (configProvider.Delete(CurrentFile))
                        {
                            // Group permission records are deleted only after the file delete
                            // succeeds, and only for UserGroups files, using the file Id as a
                            // string key.
                            if (CurrentFile.PermissionType == PermissionTypes.UserGroups)
                                AssetsGroupsPermissionsProvider.Delete(CurrentFile.Id.ToString());

                            _spreadsheetFiles.Remove(CurrentFile);

                            // List<T> raises no collection-change events, so the ListBox must be
                            // refreshed by hand to drop the removed row.
                            lsFiles.Items.Refresh();
                        }
                        else
                        {
                            MessageDispatcher.ViewMessage(ViewMessageImage.Error, RalnoRa.Utils.Localization.Language.Translate(39314), RalnoRa.Utils.Localization.Language.Translate(39315));
                        }
                    }
                }
                else
                {
                    // Users who are neither admin nor the file's creator get an error naming the
                    // file.
                    MessageDispatcher.ViewMessage(ViewMessageImage.Error, RalnoRa.Utils.Localization.Language.Translate(39314), RalnoRa.Utils.Localization.Language.Translate(39316, CurrentFile.Description));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Does nothing when no listener is attached.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
