/*
 * Code-behind for a WPF address editor control that passes user actions to an
 * EntityAddressViewModel taken from its DataContext. When the DataContext becomes such a view
 * model, the control subscribes to two of its events. Selection changes move the grid's selected
 * row, and binding-refresh requests reload every address editor from its source. A grid
 * double-click or Return copies the selected row into the view model's Address, and the toolbar
 * items call the view model's new, save and delete. Other handlers open dialogs and then reload
 * the view model's lists, fill the address from a postal-code lookup, or open a map in the
 * browser.
 */
using DevExpress.Xpf.Grid;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RalnoRa.Business.AddressSearch;
using RalnoRa.Entities;
using RalnoRa.Exceptions;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using RalnoRa.License;
using RalnoRa.Utils;
using Localization = RalnoRa.Utils.Localization;
using static RalnoRa.Utils.Localization;
using Key = System.Windows.Input.Key;

namespace RalnoRa.GC.Views
{
    public partial class EntityAddressUC : UserControl
    {
        #region Private Properties
        /// <summary>
        /// Set only by the DataContext handler. Every handler below dereferences it, so they throw
        /// NullReferenceException if the DataContext was never an EntityAddressViewModel.
        /// </summary>
        private EntityAddressViewModel _viewModel;
        #endregion

        #region Constructor
        public EntityAddressUC()
        {
            InitializeComponent();
            // Listening for DataContext changes, rather than reading DataContext once, lets the
            // control pick up a view model that is assigned after construction.
            DataContextChanged += EntityAddressUC_DataContextChanged;
        }

        ~EntityAddressUC()
        {
            DataContextChanged -= EntityAddressUC_DataContextChanged;
        }
        #endregion

        #region Events
        private void EntityAddressUC_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Any other value, including null, is ignored, so _viewModel keeps the last view model
            // it received.
            if (e.NewValue is EntityAddressViewModel)
            {
                _viewModel = (EntityAddressViewModel)e.NewValue;
                _viewModel.SelectedAddressChanged += _viewModel_SelectedAddressChanged;
                _viewModel.UpdateBinding += _viewModel_UpdateBinding;
                // For an entity-list view model, the customer address grid panel is taken out of
                // the dock layout, so the address grid is not shown.
                if (_viewModel.IsEntityList)
                    DockLayoutManager.DockController.RemovePanel(CustomerAddressGridPanel);
            }
        }

        /// <summary>
        /// Keeps the grid in step with the view model by selecting the row whose Id equals the
        /// current Address Id. If no row matches, FirstOrDefault returns null and the grid
        /// selection is cleared.
        /// </summary>
        private void _viewModel_SelectedAddressChanged(object sender, EventArgs e)
        {
            if (_viewModel.Address != null)
            {
                if (gc1.ItemsSource != null)
                {
                    // The cast requires ItemsSource to be a List<EntityAddress>; any other
                    // collection type throws InvalidCastException here.
                    List<EntityAddress> lstAddress = (List<EntityAddress>)gc1.ItemsSource;
                    gc1.SelectedItem = lstAddress.FirstOrDefault(x => x.Id == _viewModel.Address.Id);
                }
            }
        }

        /// <summary>
        /// UpdateTarget copies each current source value back into its editor, so address changes
        /// the view model makes are shown even when no property change was raised. Editors whose
        /// EditValue has no binding are skipped by the null checks.
        /// </summary>
        private void _viewModel_UpdateBinding(object sender, EventArgs e)
        {
            // Disposing the WaitCursor at the end of the using block ends the wait state, even if
            // an update throws.
            using (new WaitCursor())
            {
                if (uiAddressLatitudeValue.GetBindingExpression(DevExpress.Xpf.Editors.BaseEdit.EditValueProperty) != null)
                    uiAddressLatitudeValue.GetBindingExpression(DevExpress.Xpf.Editors.BaseEdit.EditValueProperty).UpdateTarget();
                if (uiAddressLongitudeValue.GetBindingExpression(DevExpress.Xpf.Editors.BaseEdit.EditValueProperty) != null)
                    uiAddressLongitudeValue.GetBindingExpression(DevExpress.Xpf.Editors.BaseEdit.EditValueProperty).UpdateTarget();
                if (uiAddress1Value.GetBindingExpression(DevExpress.Xpf.Editors.BaseEdit.EditValueProperty) != null)
                    uiAddress1Value.GetBindingExpression(DevExpress.Xpf.Editors.BaseEdit.EditValueProperty).UpdateTarget();
                if (uiAddress2Value.GetBindingExpression(DevExpress.Xpf.Editors.BaseEdit.EditValueProperty) != null)
                    uiAddress2Value.GetBindingExpression(DevExpress.Xpf.Editors.BaseEdit.EditValueProperty).UpdateTarget();
                if (uiCityValue.GetBindingExpression(DevExpress.Xpf.Editors.BaseEdit.EditValueProperty) != null)
                    uiCityValue.GetBindingExpression(DevExpress.Xpf.Editors.BaseEdit.EditValueProperty).UpdateTarget();
                if (uiPortNumberValue.GetBindingExpression(DevExpress.Xpf.Editors.BaseEdit.EditValueProperty) != null)
                    uiPortNumberValue.GetBindingExpression(DevExpress.Xpf.Editors.BaseEdit.EditValueProperty).UpdateTarget();
                if (uiStateValue.GetBindingExpression(DevExpress.Xpf.Editors.BaseEdit.EditValueProperty) != null)
                    uiStateValue.GetBindingExpression(DevExpress.Xpf.Editors.BaseEdit.EditValueProperty).UpdateTarget();
                if (uiPostalCodeValue.GetBindingExpression(DevExpress.Xpf.Editors.BaseEdit.EditValueProperty) != null)
                    uiPostalCodeValue.GetBindingExpression(DevExpress.Xpf.Editors.BaseEdit.EditValueProperty).UpdateTarget();
                if (CBCountries.GetBindingExpression(DevExpress.Xpf.Editors.BaseEdit.EditValueProperty) != null)
                    CBCountries.GetBindingExpression(DevExpress.Xpf.Editors.BaseEdit.EditValueProperty).UpdateTarget();
                if (uiNeighborhoodValue.GetBindingExpression(DevExpress.Xpf.Editors.BaseEdit.EditValueProperty) != null)
                    uiNeighborhoodValue.GetBindingExpression(DevExpress.Xpf.Editors.BaseEdit.EditValueProperty).UpdateTarget();
                if (uiComplementValue.GetBindingExpression(DevExpress.Xpf.Editors.BaseEdit.EditValueProperty) != null)
                    uiComplementValue.GetBindingExpression(DevExpress.Xpf.Editors.BaseEdit.EditValueProperty).UpdateTarget();
                if (uiReferenceValue.GetBindingExpression(DevExpress.Xpf.Editors.BaseEdit.EditValueProperty) != null)
                    uiReferenceValue.GetBindingExpression(DevExpress.Xpf.Editors.BaseEdit.EditValueProperty).UpdateTarget();
            }
        }

        private void NewAddress(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            _viewModel.NewEntity();
        }

        private void SaveAddress(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            _viewModel.SaveEntity();
        }

        private void DeleteAddress(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            _viewModel.DeleteEntity();
        }

        #endregion

        /// <summary>
        /// A null selection, or one that is not an EntityAddress, leaves the view model's Address
        /// unchanged.
        /// </summary>
        private void Open_Selected_Item()
        {
            EntityAddress selecetedAddress = gc1.SelectedItem as EntityAddress;
            if (selecetedAddress != null)
                _viewModel.Address = selecetedAddress;                
        }

        private void gc1_KeyUp(object sender, KeyEventArgs e)
        {
            // Only Return opens the row; every other released key is ignored.
            if(e.Key == Key.Return)
            {
                Open_Selected_Item();
            }
        }

        private void gc1_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Open_Selected_Item();
        }

        private void uiAddNewAddressType_Click(object sender, RoutedEventArgs e)
        {
            // ShowDialog blocks until the dialog closes, so the refresh on the next lines sees any
            // address types added in it.
            AddressTypeView auc = new AddressTypeView();
            auc.ShowDialog();
            _viewModel.UpdateListAddressTypes();
        }

        private void uiCustomerPostalCodeButton_Click(object sender, RoutedEventArgs e)
        {            
            if (NetworkUtils.CheckForInternetConnection(true))
            {
                try
                {
                    IStreetChooser streetChooser = new CTTStreetChooser();
                    // The display text of the country combo is turned into an ISO acronym, which
                    // is passed to the postal-code lookup along with the street chooser.
                    string countryAcronym = Localization.GetCountryISOAcronymFromInternationalCountryName(CBCountries.Text);
                    FunctionResponse<EntityAddress> response = Localization.GetAddressFromPostalCode(uiPostalCodeValue.Text, streetChooser, countryAcronym);
                    // A null response ends silently, and a failed response shows its own error
                    // message; in both cases the view model is not touched.
                    if (response == null) return;
                    if (!response.Success)
                    {
                        response.ShowErrorMessage();
                        return;
                    }
                    EntityAddress address = response.ResponseData;
                    // Holding either Shift key, or having Caps Lock in exactly the Toggled state,
                    // converts the found address to upper case before it is applied.
                    if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift) || Keyboard.GetKeyStates(Key.Capital) == KeyStates.Toggled) address.ToUpper();
                    _viewModel.SetEntityAddress(address);                    
                }
                catch (ActiveProtectionExpiredException ex)
                {
                    // Only ActiveProtectionExpiredException is caught and shown as a warning; any
                    // other exception from the lookup propagates to the caller.
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32290), ex.Message);
                }
            }
            else MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32290), Language.Translate(13061));
        }

        private void uiEntityAddressButton_Click(object sender, RoutedEventArgs e)
        {
            String addressString = "";

            // A map is opened only when the first address line has text; otherwise a warning is
            // shown.
            if (!string.IsNullOrEmpty(uiAddress1Value.Text))
            {
                // The country text picks the map domain. PT, GB and BR get their own domain, and
                // any other value falls back to the same domain as PT.
                switch (CBCountries.Text)
                {
                    case "PT":
                        addressString = "https://www.google.pt/maps/place/";
                        break;
                    case "GB":
                        addressString = "https://www.google.co.uk/maps/place/";
                        break;
                    case "BR":
                        addressString = "https://www.google.com.br/maps/place/";
                        break;
                    default:
                        addressString = "https://www.google.pt/maps/place/";
                        break;
                }

                // Coordinates are used when both are non-blank. For example, latitude 38.7 and
                // longitude -9.1 give ".../maps/place/38.7,-9.1".
                if (!string.IsNullOrWhiteSpace(uiAddressLatitudeValue.Text) && !string.IsNullOrWhiteSpace(uiAddressLongitudeValue.Text))
                {
                    addressString += uiAddressLatitudeValue.Text + "," + uiAddressLongitudeValue.Text;
                }
                else
                {
                    // Otherwise the text fields are joined with "+" and no encoding. For example,
                    // "Rua A", an empty second line, "1000-001" and "Lisboa" give "Rua
                    // A++1000-001+Lisboa".
                    addressString += uiAddress1Value.Text + "+" + uiAddress2Value.Text + "+" + uiPostalCodeValue.Text + "+" + uiStateValue.Text;
                }               

                // The URL is passed directly to Process.Start, so opening it relies on the shell
                // resolving it to the default browser.
                System.Diagnostics.Process.Start(addressString);
            }
            else
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(36049), Language.Translate(36050));
        }

        private void uiEntityKeyValue_EventButtonClick(object sender, RoutedEventArgs e)
        {
            // ekey stays null when the sender is not a TextButtonBox or its EditValue is null;
            // FindEntity is still called with null in those cases.
            String ekey = null;
            if (sender != null && sender is TextButtonBox)
                if (((TextButtonBox)sender).EditValue != null)
                    ekey = ((TextButtonBox)sender).EditValue.ToString();
            _viewModel.FindEntity(ekey);
        }

        private void uiEntityKeyValue_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                // Enter pushes the typed key text to the bound source at once instead of waiting
                // for the binding's normal update trigger.
                var bindingExpression = uiEntityKeyValue.GetBindingExpression(DevExpress.Xpf.Editors.TextEditBase.TextProperty);
                if (bindingExpression != null)
                    bindingExpression.UpdateSource();
                // Marking Enter handled stops routed handlers further along from reacting to the
                // same key press.
                e.Handled = true;
            }
        }

        private void uiEntityGeoButton_Click(object sender, RoutedEventArgs e)
        {
            // The view model's GeoLocalize receives a CommandParameter built from the fixed string
            // "GeoLocalize".
            _viewModel.GeoLocalize(new CommandParameter("GeoLocalize"));
        }

        private void uiAddNewDeliveryRegion_Click(object sender, RoutedEventArgs e)
        {
            DeliveryRegionView deliveryRegionView = new DeliveryRegionView();
            // The dialog is modal, so UpdateListDeliveryRegion runs only after it closes and picks
            // up any regions added in it.
            deliveryRegionView.ShowDialog();
            _viewModel.UpdateListDeliveryRegion();
        }
    }
}
