/*
 * Code-behind for a window that edits extra tables, their extra fields and the allowed values of
 * those fields. A tab control holds the steps: index 0 is shown at start and after table back or
 * cancel, index 1 after new or edit table, index 2 for a field, and index 3 for allowed values.
 * Toolbar handlers pass the work to the ExtraFieldsManagerViewModel built in the constructor. They
 * switch tabs only when a selection exists or the view model call returns true. The Closing
 * handler undoes the constructor's setup: it disposes the floating tool window, unhooks the event
 * handlers and clears the view model.
 */
using System;
using System.Configuration;
using System.Linq;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.HtmlEngine;
using RalnoRa.GC.Utils;
using static RalnoRa.Utils.Localization;
using Key = System.Windows.Input.Key;
using System.Reflection;
using System.IO;
using System.Windows;
using System.ComponentModel;
using System.Windows.Input;
using DevExpress.Xpf.Grid;
using RalnoRa.Entities;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for ExtraFieldsManagerView.xaml
    /// </summary>
    public partial class ExtraFieldsManagerView
    {
        #region Objetos Locais

        /// <summary>
        /// Floating tool window owned by this view; it is created in the constructor and disposed
        /// in the Closing handler.
        /// </summary>
        DXToolWindow _dxToolWindow;

        /// <summary>
        /// Instância local do modelo de visualização da tela.
        /// </summary>
        private ExtraFieldsManagerViewModel _viewModel;

        #endregion

        #region Construtor e Destrutor
        /// <summary>
        /// Construtor da classe.
        /// </summary>
        public ExtraFieldsManagerView(IEntityExtraFieldData iEntityExtraField)
        {
            // The tool window is built before InitializeComponent, with an absolute pack URI icon
            // and Topmost off.
            _dxToolWindow = new DXToolWindow(this, new DXToolWindowStyle() { IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/form-gear.png", IconPathType = UriKind.Absolute, Topmost = false });

            InitializeComponent();
            // The view model is set as DataContext after InitializeComponent so the XAML bindings
            // resolve against it.
            _viewModel = new ExtraFieldsManagerViewModel(iEntityExtraField, false);
            this.DataContext = _viewModel;
            
            uiExtraTablesTabControl.SelectedIndex = 0;

            // May attach the right-click handler; Closing detaches it whether or not it was
            // attached.
            VerifySpyPlugin();

            this.Height = 500;

            // Every cleanup step depends on this handler, so removing the subscription would leave
            // the tool window and view model alive after close.
            this.Closing += ExtraFieldsManagerView_Closing;
        }

        ~ExtraFieldsManagerView()
        {
            
        }
        #endregion

        #region Metodos Locais

        //Veridica se existe a dll para ativar a detecção do elemento à quem clicar com botão direito do mouse.
        private void VerifySpyPlugin()
        {
            // Opens the .config file that belongs to the executing assembly's location, not a
            // user-level configuration.
            System.Configuration.Configuration config = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location);
            bool showSpy = false;

            try
            {
                // A missing "Spy Enable" key keeps the feature off.
                if (config.AppSettings.Settings.AllKeys.Contains("Spy Enable"))
                {
                    // Convert.ToBoolean accepts "true" or "false" in any case; any other text
                    // throws FormatException, which the catch turns into false.
                    showSpy = Convert.ToBoolean(config.AppSettings.Settings["Spy Enable"].Value);
                }
                else
                {
                    showSpy = false;
                }
            }
            catch
            {
                showSpy = false;
            }

            if (showSpy)
            {
                // This is a relative path, so File.Exists resolves it against the process's
                // current directory rather than the executable's folder.
                var directoryPath = @"plugins" + Path.DirectorySeparatorChar;

                if (File.Exists(directoryPath + @"RalnoRa.Localize.Custom.dll") == true)
                {
                    // The handler is attached only when the setting is true and the plugin DLL
                    // exists.
                    this.MouseRightButtonDown += ExtraFieldsManagerView_MouseRightButtonDown;
                }
            }
        }

        /// <summary>
        /// Assumes the main window's DataContext is a MainWindowViewModel; any other type makes the
        /// cast throw InvalidCastException.
        /// </summary>
        private void ExtraFieldsManagerView_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            ((MainWindowViewModel)Application.Current.MainWindow.DataContext).SpyEvent.MouseDown();
        }
        #endregion

        #region Eventos

        private void uiTableExit_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog, and that close runs the
            // Closing cleanup below.
            DialogResult = true;
        }

        /// <summary>
        /// Liberta os recursos da janela quando esta é fechada.
        /// </summary>
        private void ExtraFieldsManagerView_Closing(object sender, CancelEventArgs e)
        {
            //
            // Fecha a janela que flutua no lado esquerdo da aplicação
            //
            _dxToolWindow.Dispose();

            //
            // Remove os meteodos do evento Closing
            //
            this.Closing -= ExtraFieldsManagerView_Closing;

            // Removing a handler that was never attached has no effect, so this runs safely when
            // the spy plugin is off.
            this.MouseRightButtonDown -= ExtraFieldsManagerView_MouseRightButtonDown;

            //
            // Libera todos os objetos vinculados com a view model.
            //
            _viewModel.Clear();
        }

        /// <summary>
        /// Altera o sistema para a primeira aba para criar uma nova tabela
        /// </summary>
        private void uiNewTableBt_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            // The tab switches to the table editor before NewTable prepares the new table.
            uiExtraTablesTabControl.SelectedIndex = 1;
            _viewModel.NewTable();
        }

        private void uiTableBackBt_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            // Back and Cancel behave the same: return to tab 0 and discard table edits through
            // CancelTable.
            uiExtraTablesTabControl.SelectedIndex = 0;
            _viewModel.CancelTable();
        }

        private void uiTableSaveBt_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            // The tab stays where it is after saving; only Back or Cancel leave the table editor.
            _viewModel.SaveTable();
        }

        /// <summary>
        /// Altera o sistema para a segunda aba para editar uma tabela existente
        /// </summary>
        private void uiEditTableBt_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            // Editing needs a selected table; without one a translated warning is shown and the
            // tab does not change.
            if (_viewModel.SelectedExtraTable != null)
            {
                uiExtraTablesTabControl.SelectedIndex = 1;
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(31581), Language.Translate(31580));
            }
        }

        private void uiTableCancelBt_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            uiExtraTablesTabControl.SelectedIndex = 0;
            _viewModel.CancelTable();
        }

        /// <summary>
        /// Deleta uma tabela existente
        /// </summary>
        private void uiDeleteTableBt_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            // Delete gets the same selection guard and warning as Edit.
            if (_viewModel.SelectedExtraTable != null)
            {
                _viewModel.DeleteTable();
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(31581), Language.Translate(31580));
            }
        }

        private void uiExtraFieldNew_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            // The field editor opens only when NewExtraField reports success.
            if (_viewModel.NewExtraField() == true)
            {
                uiExtraTablesTabControl.SelectedIndex = 2;
            }
        }

        private void uiExtraFieldEdit_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            // Unlike Delete, Edit with no selected field does nothing and shows no message.
            if (_viewModel.SelectedExtraField != null)
            {
                uiExtraTablesTabControl.SelectedIndex = 2;
            }
        }

        private void uiExtraFieldDelete_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            if (_viewModel.SelectedExtraField != null)
            {
                _viewModel.DeleteExtraField();
            }
            else
            {
                // Field warnings use different translation ids from the table warnings.
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(35607), Language.Translate(31233));
            }
        }

        private void uiExtraFieldSaveBt_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            // On a successful save the view returns to the table editor and refreshes the fields
            // grid so the saved field appears.
            if (_viewModel.SaveExtraField() == true)
            {
                uiExtraTablesTabControl.SelectedIndex = 1;

                uiExtraFieldsGridControl.RefreshData();
            }
        }

        private void uiExtraFieldCancelBt_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            // Cancel returns to the table editor whatever CancelExtraField does.
            uiExtraTablesTabControl.SelectedIndex = 1;
            _viewModel.CancelExtraField();
        }

        /// <summary>
        /// Altera a posição do Campo atual (Sobe Um)
        /// </summary>
        private void uiExtraFieldOrderUpBt_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            // The using block restores the cursor on Dispose, even when the reorder throws.
            using (new WaitCursor())
            {
                _viewModel.ExtraFieldOrderUp();
            }
        }

        /// <summary>
        /// Altera a posição do Campo atual (Desce Um)
        /// </summary>
        private void uiExtraFieldOrderDownBt_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            using (new WaitCursor())
            {
                _viewModel.ExtraFieldOrderDown();
            }
        }

        /// <summary>
        /// Altera a posição da tabela atual selecionada (Sobe Um)
        /// </summary>

        private void uiExtraTableOrderUpBt_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            using (new WaitCursor())
            {
                _viewModel.ExtraTableOrderUp();
            }
        }

        /// <summary>
        /// Altera a posição da tabela atual selecionada (Desce Um)
        /// </summary>
        private void uiExtraTableOrderDownBt_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            using (new WaitCursor())
            {
                _viewModel.ExtraTableOrderDown();
            }
        }

        private void uiListBackBt_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            // UpdateTarget reloads the bound source value into the allowed-values editor, so edits
            // made there are thrown away before returning to tab 1.
            System.Windows.Data.BindingExpression be = uiAllowedValuesList.GetBindingExpression(DevExpress.Xpf.Editors.BaseEdit.EditValueProperty);

            if (be != null)
            {
                be.UpdateTarget();
            }

            uiExtraTablesTabControl.SelectedIndex = 1;
        }

        private void uiListSaveBt_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            // If verification fails, the view stays on tab 3 and shows a warning so the user can
            // correct the values.
            bool verify = _viewModel.VerifyExtraTableSelectedAllowedValues();

            if (verify)
            {
                uiExtraTablesTabControl.SelectedIndex = 1;
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(35502), Language.Translate(36745));                
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The allowed values are filled before tab 3 is shown so the editor opens with current
            // data.
            _viewModel.FillExtraTableSelectedAllowedValues();
            uiExtraTablesTabControl.SelectedIndex = 3;
        }

        #endregion

        private void uiButtonAddGroups_Click(object sender, RoutedEventArgs e)
        {
            // The dialog starts from the groups already saved and is owned by the main window.
            UserGroupChooserDialogView userGroupDialog = new UserGroupChooserDialogView(_viewModel.SavedPermissionGroups);
            userGroupDialog.Owner = Application.Current.MainWindow;

            if (userGroupDialog.ShowDialog() == true)
            {
                // Only a confirmed dialog replaces the whole list; Cast throws if any selected
                // item is not a UserGroupBE.
                _viewModel.SavedPermissionGroups = userGroupDialog.SelectedGroups.Cast<UserGroupBE>().ToList();
            }
        }

        private void DXWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter moves focus to the next control; e.Handled is not set, so the key still
                // reaches the focused element.
                GC.Utils.Utils.FocusNext();
            }
        }

        private void uiExtraValueAdd_EventButtonClick(object sender, RoutedEventArgs e)
        {
            // Returns focus to the value editor so the next value can be typed right away.
            uiExtraFieldValuesValue.Focus();
        }
    }
}
