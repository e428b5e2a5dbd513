/*
 * Shows an imported document for review: a file preview beside an editable grid of its detail
 * lines, both driven by one DocumentImportPreviewViewModel. When the view model raises
 * SelectedDocumentChanged, the control redraws the preview. Stepping between documents, reloading
 * details and the option toggles are passed straight to the view model. Two context menus carry
 * the same toggles, one on the control and one on the details grid, and the grid's menu adds a
 * combo box for the focused line's model. The document's entity is created or chosen in a modal
 * customer window whose saved entity goes back to the view model.
 */
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using RalnoRa.Business.Retail;
using RalnoRa.Entities;
using RalnoRa.Framework;
using MenuItem = System.Windows.Controls.MenuItem;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using RalnoRa.UI.Views;
using RalnoRa.Utils;
using RalnoRa.ViewModel;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for DocumentImportPreview.xaml
    /// </summary>
    public partial class DocumentImportPreview : UserControl, IDisposable
    {
        private readonly DocumentImportPreviewViewModel _viewModel;
        /// <summary>
        /// Kept so the advanced-options button can sync the grid menu's model picker before opening
        /// it, and cleared in Dispose.
        /// </summary>
        private DevExpress.Xpf.Editors.ComboBoxEdit _contextMenuModelsComboBox;

        public DocumentImportPreview(DocumentImportPreviewViewModel viewModel)
        {
            _viewModel = viewModel;
            DataContext = viewModel;
            // DetailsControl, previewControl and the menus are touched only after
            // InitializeComponent, because the named XAML elements exist only once it has run.
            Loaded += DocumentImportPreview_Loaded;
            InitializeComponent();
            DetailsControl.Initialize(viewModel.SalesDocViewModel);
            CreateContextMenu();

            _viewModel.SelectedDocumentChanged += ViewModel_SelectedDocumentChanged;
            DetailsControl.DetailsGrid.CurrentItemChanged += DetailsGrid_CurrentItemChanged;
            // The subscription above catches only later selections, so a document already selected
            // when the control is built is previewed here directly.
            if (_viewModel.SelectedDocumentContent != null)
            {
                ViewModel_SelectedDocumentChanged(this, EventArgs.Empty);
            }

            _viewModel.RaiseProperties();
        }

        /// <summary>
        /// Failures while showing the function response are only logged, so loading the control
        /// goes on.
        /// </summary>
        private void DocumentImportPreview_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                _viewModel.DisplayFunctionResponse();
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Hands the selected file name and content to the preview control. A failing preview is
        /// logged, and the rest of the view stays usable.
        /// </summary>
        void ViewModel_SelectedDocumentChanged(object sender, EventArgs e)
        {
            try
            {
                previewControl.SetPreview(_viewModel.SelectedDocumentFileName, _viewModel.SelectedDocumentContent, true);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        private void PreviousPreview_Button_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.PreviousPreview();
        }

        private void NextPreview_Button_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.NextPreview();
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Undoes what the constructor attached: the view model and details-grid handlers, the
        /// preview panel's resources and the combo box reference.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            _viewModel.SelectedDocumentChanged -= ViewModel_SelectedDocumentChanged;
            previewControl.FilePreviewPanel.Resources.Clear();
            _contextMenuModelsComboBox = null;
            DetailsControl.DetailsGrid.CurrentItemChanged -= DetailsGrid_CurrentItemChanged;
        }

        /// <summary>
        /// Opens a modal, fixed-size window centred on its owner that holds a CustomerView. On a
        /// true dialog result the saved entity is handed to the view model, and any exception
        /// becomes a warning message showing its text.
        /// </summary>
        private void NewEntity_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DXWindow customerWindow = new DXWindow();
                customerWindow.MaxHeight = 2000;
                customerWindow.SizeToContent = SizeToContent.WidthAndHeight;
                customerWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                customerWindow.ResizeMode = ResizeMode.NoResize;


                DXToolWindow toolCustomerWindow = new DXToolWindow(customerWindow, new DXToolWindowStyle { Minimize = false, Maximize = false, Topmost = true });

                CustomerViewModel customerView;
                if(_viewModel.EntityType == DocumentEntityType.Customer)
                    customerView = new CustomerViewModel(false, 1, true);
                else
                    customerView = new CustomerViewModel(false, -1, true);

                //Sa nu se activeze ferestre suplimentare
                customerView.DisplayMessagesWhenInitializing = false;

                var customerWindow1 = new CustomerView(customerWindow, customerView);
                customerWindow.Content = customerWindow1;

                // When the issuer's Id is below 1 (for example 0), the window is set to close
                // right after saving and to open on a new entity. For a customer the new entity
                // starts from the document's issuer; otherwise SetNewEntity(true) is used without
                // it.
                if (_viewModel.Model.DocumentIssuer.Id < 1)
                {
                    customerWindow1.ViewModel.ForceCloseAfterSave = true;
                    if(_viewModel.EntityType == DocumentEntityType.Customer)
                        customerWindow1.ViewModel.SetNewEntity(false, _viewModel.Model.DocumentIssuer);
                    else
                        customerWindow1.ViewModel.SetNewEntity(true);
                }

                //Il activeam la final pentru a se activa si ferestrele secundare
                customerView.DisplayMessagesWhenInitializing = true;

                // ShowDialog returns a nullable bool, and a null result counts as false. The
                // entity is therefore set only when the dialog closed with true.
                if (customerWindow.ShowDialog().GetValueOrDefault())
                {
                    _viewModel.SetEntity(customerWindow1.ViewModel.SavedEntity);
                }
            }
            catch (Exception ex)
            {
                MessageDispatcher.ViewMessage(RalnoRa.Framework.ViewMessageImage.Warning, RalnoRa.Utils.Localization.Language.Translate(41776), ex.Message);
            }
        }

        /// <summary>
        /// Builds the control-wide menu, then the grid's own menu. If CreateCommonContextMenu
        /// throws, no menu is assigned; if SetupItemModels throws, the control menu is already in
        /// place. Either failure is only logged.
        /// </summary>
        private void CreateContextMenu()
        {
            try
            {
                System.Windows.Controls.ContextMenu contextMenu = new System.Windows.Controls.ContextMenu();
                CreateCommonContextMenu(contextMenu);
                this.ContextMenu = contextMenu;
                SetupItemModels();
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Adds the reload item and four checkable toggles to the given menu. Each toggle's check
        /// state is read from the view model once, at creation, and its Checked and Unchecked
        /// events write true or false back to the matching flag.
        /// </summary>
        private void CreateCommonContextMenu(System.Windows.Controls.ContextMenu contextMenu)
        {
            MenuItem updateDocumentData = new MenuItem
            {
                Header = RalnoRa.Utils.Localization.Language.Translate(47086)
            };
            updateDocumentData.Click += ReloadDocumentDetails_Click;
            contextMenu.Items.Add(updateDocumentData);

            //Use incoming item description
            MenuItem useIncomingItemDescription = new MenuItem
            {
                Header = RalnoRa.Utils.Localization.Language.Translate(47085),
                IsCheckable = true,
                IsChecked = _viewModel.UseIncomingDescription
            };
            useIncomingItemDescription.Checked += SetUseIncomingItemDescription;
            useIncomingItemDescription.Unchecked += UnsetUseIncomingItemDescription;
            useIncomingItemDescription.ToolTip = RalnoRa.Utils.Localization.Language.Translate(47098);
            contextMenu.Items.Add(useIncomingItemDescription);

            //Change price when changing product
            MenuItem changePriceWhenChangingProduct = new MenuItem
            {
                Header = RalnoRa.Utils.Localization.Language.Translate(47090),
                IsCheckable = true,
                IsChecked = _viewModel.ChangePriceWhenChangingProduct
            };
            changePriceWhenChangingProduct.Checked += SetChangePriceWhenChangingProduct;
            changePriceWhenChangingProduct.Unchecked += UnsetChangePriceWhenChangingProduct;
            contextMenu.Items.Add(changePriceWhenChangingProduct);

            //Change tax rate when changing product
            MenuItem changeTaxRateWhenChangingProduct = new MenuItem
            {
                Header = RalnoRa.Utils.Localization.Language.Translate(47096),
                IsCheckable = true,
                IsChecked = _viewModel.ChangeTaxRateWhenChangingProduct
            };
            changeTaxRateWhenChangingProduct.Checked += SetChangeTaxRateWhenChangingProduct;
            changeTaxRateWhenChangingProduct.Unchecked += UnsetChangeTaxRateWhenChangingProduct;
            contextMenu.Items.Add(changeTaxRateWhenChangingProduct);

            //Search in document for supplier SKU
            MenuItem searchInDocumentForSupplierSKU = new MenuItem
            {
                Header = RalnoRa.Utils.Localization.Language.Translate(47097),
                IsCheckable = true,
                IsChecked = _viewModel.SearchDocumentForTheSupplierSKU
            };
            searchInDocumentForSupplierSKU.Checked += SetSearchDocumentForTheSupplierSKU;
            searchInDocumentForSupplierSKU.Unchecked += UnsetSearchDocumentForTheSupplierSKU;
            contextMenu.Items.Add(searchInDocumentForSupplierSKU);
        }

        private void SetupItemModels()
        {
            // A second, separate set of the common items is built for the grid's menu, because a
            // WPF element can belong to only one menu. The model picker is appended after them.
            System.Windows.Controls.ContextMenu contextMenu = new System.Windows.Controls.ContextMenu();
            CreateCommonContextMenu(contextMenu);

            MenuItem itemModelMenuItem = new MenuItem
            {
                Header = RalnoRa.Utils.Localization.Language.Translate(37726),
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                ToolTip = RalnoRa.Utils.Localization.Language.Translate(47089),
            };
            contextMenu.Items.Add(itemModelMenuItem);

            //Set item model
            DevExpress.Xpf.Editors.ComboBoxEdit comboBoxEdit = new DevExpress.Xpf.Editors.ComboBoxEdit
            {
                ItemsSource = _viewModel.ItemModels,
                DisplayMember = "Name",
                ValueMember = "Guid",
                ImmediatePopup = true,
                IsTextEditable = false,
                MinWidth = 300,
                Width = 300,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                ToolTip = RalnoRa.Utils.Localization.Language.Translate(47089)
            };

            // The combo box lists each model's Name and uses its Guid as the value, and typing is
            // disabled. The two-way binding with a PropertyChanged trigger writes a pick into
            // CurrentDetailModel as soon as the selection changes, and shows the view model's
            // changes in return.
            comboBoxEdit.SetBinding(DevExpress.Xpf.Editors.ComboBoxEdit.SelectedItemProperty, new Binding("CurrentDetailModel")
            {
                Source = _viewModel,
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });
            itemModelMenuItem.Items.Add(comboBoxEdit);

            DetailsControl.DetailsTableView.ContextMenu = contextMenu;
            DetailsControl.DetailsTableView.ContextMenuOpening += (s, e) =>
            {
                // A negative FocusedRowHandle suppresses the menu by marking the event handled.
                // The combo box is still synced to CurrentDetailModel either way.
                if (DetailsControl.DetailsTableView.FocusedRowHandle < 0)
                {
                    e.Handled = true;
                }

                comboBoxEdit.SelectedItem = _viewModel.CurrentDetailModel;
            };

            _contextMenuModelsComboBox = comboBoxEdit;
        }

        /// <summary>
        /// Acts only on the total-summary menu, where it removes the element named ItemCustomize;
        /// every other menu type is left unchanged.
        /// </summary>
        public void ShowGridMenu(object sender, GridMenuEventArgs e)
        {
            if (e.MenuType.GetValueOrDefault() == GridMenuType.TotalSummary)
            {
                BarManagerActionCollection actions = e.Customizations;
                actions.Add(new RemoveAction { ElementName = "ItemCustomize" });
            }
        }

        private void SetUseIncomingItemDescription(object sender, RoutedEventArgs e)
        {
            _viewModel.UseIncomingDescription = true;
        }

        private void UnsetUseIncomingItemDescription(object sender, RoutedEventArgs e)
        {
            _viewModel.UseIncomingDescription = false;
        }
        
        private void ReloadDocumentDetails_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _viewModel.ReloadDocumentDetails();
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        private void SetChangePriceWhenChangingProduct(object sender, RoutedEventArgs e)
        {
            _viewModel.ChangePriceWhenChangingProduct = true;
        }

        private void UnsetChangePriceWhenChangingProduct(object sender, RoutedEventArgs e)
        {
            _viewModel.ChangePriceWhenChangingProduct = false;
        }

        private void SetChangeTaxRateWhenChangingProduct(object sender, RoutedEventArgs e)
        {
            _viewModel.ChangeTaxRateWhenChangingProduct = true;
        }

        private void UnsetChangeTaxRateWhenChangingProduct(object sender, RoutedEventArgs e)
        {
            _viewModel.ChangeTaxRateWhenChangingProduct = false;
        }

        /// <summary>
        /// Setting IsOpen directly does not raise ContextMenuOpening, so the model picker is synced
        /// here by hand. The focused-row check is also skipped on this path.
        /// </summary>
        private void AdvancedOptions_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_contextMenuModelsComboBox != null)
                {
                    _contextMenuModelsComboBox.SelectedItem = _viewModel.CurrentDetailModel;
                }

                DetailsControl.DetailsTableView.ContextMenu.IsOpen = true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Only rows that are SalesDocumentDetail are acted on. With the supplier-SKU search flag
        /// on, the preview searches for the row's SupplierItemKeyId; a null view model counts as
        /// the flag being off. Exceptions are discarded, so a failed search leaves row navigation
        /// unaffected.
        /// </summary>
        private void DetailsGrid_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            try
            {
                var detail = e.NewItem as SalesDocumentDetail;
                if (detail != null)
                {
                    if (_viewModel?.SearchDocumentForTheSupplierSKU ?? false)
                        previewControl.FindText(detail.SupplierItemKeyId);
                }
            }
            catch (Exception)
            {
            }

        }

        private void SetSearchDocumentForTheSupplierSKU(object sender, RoutedEventArgs e)
        {
            _viewModel.SearchDocumentForTheSupplierSKU = true;
        }

        private void UnsetSearchDocumentForTheSupplierSKU(object sender, RoutedEventArgs e)
        {
            _viewModel.SearchDocumentForTheSupplierSKU = false;
        }
    }
}
