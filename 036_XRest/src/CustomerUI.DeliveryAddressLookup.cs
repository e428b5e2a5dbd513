/*
 * Handles the address part of the customer window: it checks required address fields, swaps
 * between free-text entries and Brazilian state/city combo boxes depending on the chosen country,
 * fills the city combo from the chosen state, and looks up an address by postal code to fill the
 * form. The state combo's Active index is used directly as an index into
 * BrazilFiscalConfigBE.UFCodes, so the combo rows must follow that collection's enumeration order;
 * the city combo's index is likewise read against the selected state's city list. Every packing
 * helper first removes both the entry and the combo from its HBox and then packs one or both, so
 * callers can switch layouts in any order. CurrentEntityAddress is created empty on demand by the
 * setup methods before they read it.
 */
using System;
using Gtk;
using System.Collections.Generic;
using RalnoRa.Utils;
using System.Linq;
using System.Runtime.CompilerServices;
using Widget = Gtk.Widget;
using System.ComponentModel;
using RalnoRa.Entities.Brazil;
using RalnoRa.Framework;
using static RalnoRa.Utils.Localization;
using RalnoRa.Business.AddressSearch;
using Newtonsoft.Json;

namespace XRest
{
    public partial class CustomerUI : Window
    {
        public delegate void FinishEventHandler(RalnoRa.Entities.Entity customer);

        /// <summary>
        /// Returns true after showing a message for the first empty required field; the address
        /// line is checked before the port number, so only one message appears even when both are
        /// empty.
        /// </summary>
        bool HasInvalidEntrysAddress()
        {
            if (string.IsNullOrEmpty(entryEntityAddress1.Text))
            {
                MessageDG.ShowInfo(this, RalnoRa.Utils.Constant.ApplicationName, Language.Translate(10494));
                return true;
            }
            if (string.IsNullOrEmpty(entryEntityAddressPortNumber.Text))
            {
                MessageDG.ShowInfo(this, RalnoRa.Utils.Constant.ApplicationName, Language.Translate(45868));
                return true;
            }
            return false;
        }
        void HandlerEntityAddressCountryChanged(object sender, EventArgs e)
        {
            // Unlike IsBrasil, this comparison does not accept "BR". When a free-text value is
            // already present, the entry and combo are shown side by side so that text stays
            // visible; otherwise only the combo is shown.
            if (cbEntityAddressCountry.ActiveText == "Brazil" || cbEntityAddressCountry.ActiveText == "Brasil")
            {
                if (string.IsNullOrEmpty(entryEntityAddressCity.Text))
                    PackStartEntityAddressCityWidget(cbEntityAddressCity);
                else
                    PackStartGroupedEntityAddressCityWidgets();

                if (string.IsNullOrEmpty(entryEntityAddressState.Text))
                    PackStartEntityAddressStateWidget(cbEntityAddressState);
                else
                    PackStartGroupedEntityAddressStateWidgets();
            }
            else
            {
                // Outside Brazil the combo selections are cleared and only the free-text entries
                // are shown.
                cbEntityAddressState.Active = -1;
                cbEntityAddressCity.Active = -1;
                PackStartEntityAddressStateWidget(entryEntityAddressState);
                PackStartEntityAddressCityWidget(entryEntityAddressCity);
            }
        }
        void HandlerEntityAddressStateChanged(object sender, EventArgs e)
        {
            // Stays null when no state is selected, so the city list is left as it was in that
            // case.
            List<Tuple<int, string>> city = null;
            cbEntityAddressCity.Sensitive = true;
            if (cbEntityAddressState.Active != -1)
            {
                // ElementAtOrDefault returns a default pair with a null Value when the index is
                // past the end, which also leaves city null.
                city = BrazilFiscalConfigBE.UFCodes.ElementAtOrDefault(cbEntityAddressState.Active).Value;
            }
            if (city != null)
            {
                RaiseEntityAddressCitys(city);
                // The model was just replaced, so the old index would point at an unrelated city
                // in the new list; -1 clears it.
                cbEntityAddressCity.Active = -1;
            }
            // Picking a state from the combo drops any typed state and collapses the row to the
            // combo alone.
            entryEntityAddressState.Text = String.Empty;
            PackStartEntityAddressStateWidget(cbEntityAddressState);
        }
        private void OnChangeCbEntityAddressCity(object sender, EventArgs e)
        {
            // Same pattern as the state handler: a chosen city replaces any typed city and hides
            // the entry.
            entryEntityAddressCity.Text = String.Empty;
            PackStartEntityAddressCityWidget(cbEntityAddressCity);
        }
        void RaiseEntityAddressCitys(List<Tuple<int, string>> city)
        {
            // Clear removes the combo's existing cell renderers, so the two added below do not
            // pile up on repeated calls.
            cbEntityAddressCity.Clear();

            CellRendererText cell1 = new CellRendererText();
            CellRendererText cell2 = new CellRendererText();
            cbEntityAddressCity.PackStart(cell1, false);
            cbEntityAddressCity.PackStart(cell2, false);
            // Column 0 shows the numeric code and column 1 the city name, one renderer each.
            cbEntityAddressCity.AddAttribute(cell1, "text", 0);
            cbEntityAddressCity.AddAttribute(cell2, "text", 1);

            ListStore store = new ListStore(typeof(int), typeof(string));

            // The store is attached before filling; rows appended afterwards appear in the combo.
            cbEntityAddressCity.Model = store;
            if (city != null)
            {
                foreach (Tuple<int, string> c in city)
                {
                    store.AppendValues(c.Item1, c.Item2);
                }
            }
            cbEntityAddressCity.ShowAll();
        }
        void SetupEntityAddressCityWidgets()
        {
            if (CurrentEntityAddress == null)
            {
                CurrentEntityAddress = new RalnoRa.Entities.EntityAddress();
            }
            // A positive MunicipalCode is resolved against the state currently selected in the
            // state combo, so that combo must already be set (SetupEntityAddressStateWidgets does
            // this).
            if (CurrentEntityAddress.MunicipalCode > 0)
            {
                PackStartEntityAddressCityWidget(cbEntityAddressCity);
                var city = BrazilFiscalConfigBE.UFCodes.ElementAtOrDefault(cbEntityAddressState.Active).Value;
                if (city != null)
                {
                    // FindIndex matches on the numeric code; no match yields -1, which leaves the
                    // combo with no selection.
                    cbEntityAddressCity.Active = city.FindIndex(x => x.Item1 == CurrentEntityAddress.MunicipalCode);
                }
                else
                {
                    cbEntityAddressCity.Active = -1;
                }
            }
            else
            {
                // Without a selected state there is no city list to choose from, so the city combo
                // is disabled.
                if (cbEntityAddressState.Active == -1)
                {
                    cbEntityAddressCity.Sensitive = false;
                }
                // A stored city name with no municipal code is kept as free text; in Brazil the
                // entry is shown next to the combo so a proper city can still be picked.
                if (!string.IsNullOrEmpty(CurrentEntityAddress.City))
                {
                    entryEntityAddressCity.Text = CurrentEntityAddress.City;
                    cbEntityAddressCity.Active = -1;
                    if (IsBrasil(cbEntityAddressCountry.ActiveText))
                        PackStartGroupedEntityAddressCityWidgets();
                    else
                        PackStartEntityAddressCityWidget(entryEntityAddressCity);
                }
                else
                {
                    cbEntityAddressCity.Active = -1;
                    entryEntityAddressCity.Text = "";
                    if (cbEntityAddressCountry.ActiveText == "Brasil" || cbEntityAddressCountry.ActiveText == "Brazil" || cbEntityAddressCountry.ActiveText == "BR")
                        PackStartEntityAddressCityWidget(cbEntityAddressCity);
                    else
                        PackStartEntityAddressCityWidget(entryEntityAddressCity);
                }
            }
        }
        private void SetupEntityAddressStateWidgets()
        {
            if (CurrentEntityAddress == null)
            {
                CurrentEntityAddress = new RalnoRa.Entities.EntityAddress();
            }

            // Matches the address's State string against each key's second item; for example a
            // match on the third key gives Active = 2, and no match gives -1.
            cbEntityAddressState.Active = BrazilFiscalConfigBE.UFCodes.Keys.ToList().FindIndex(x => x.Item2 == CurrentEntityAddress.State);

            if (cbEntityAddressState.Active == -1)
            {
                // No combo match but a stored state text means the value is kept in the entry; in
                // Brazil the combo is shown beside it for correction.
                if (!string.IsNullOrEmpty(CurrentEntityAddress.State))
                {
                    entryEntityAddressState.Text = CurrentEntityAddress.State;
                    if (IsBrasil(cbEntityAddressCountry.ActiveText))
                        PackStartGroupedEntityAddressStateWidgets();
                    else
                        PackStartEntityAddressStateWidget(entryEntityAddressState);
                }
                else
                {
                    if (IsBrasil(cbEntityAddressCountry.ActiveText))
                        PackStartEntityAddressStateWidget(cbEntityAddressState);
                    else
                        PackStartEntityAddressStateWidget(entryEntityAddressState);
                }
            }
            else
            {
                if (IsBrasil(cbEntityAddressCountry.ActiveText))
                    PackStartEntityAddressStateWidget(cbEntityAddressState);
                else
                    PackStartEntityAddressStateWidget(entryEntityAddressState);
            }
        }
        bool WidgetIsInsideHbox(Widget widget, HBox hbox)
        {
            // Compares against every child of the box, so it also reports widgets that are
            // currently hidden.
            return hbox.AllChildren.Cast<Widget>().Contains(widget);
        }
        private Tuple<int, string> GetSelectedCityInCbEntityAddressCity()
        {
            // Resolves both combo indexes against UFCodes; a city index of -1 or past the end
            // yields null from the inner ElementAtOrDefault.
            return BrazilFiscalConfigBE.UFCodes.ElementAtOrDefault(cbEntityAddressState.Active).Value.ElementAtOrDefault(cbEntityAddressCity.Active);
        }
        private Tuple<int, string> GetSelectedStateInCbEntityAddressState()
        {
            var state = BrazilFiscalConfigBE.UFCodes.ElementAtOrDefault(cbEntityAddressState.Active);
            // A default pair from an out-of-range or -1 state index has a null Key, which is
            // returned as null.
            if (state.Key != null)
            {
                return state.Key;
            }
            return null;
        }
        void PackStartEntityAddressCityWidget(Widget widget, int widthRequest = 300)
        {
            RemoveEntityAddressCityWidgets();
            // The requested width is scaled with ViewUtils.scaleHeight before use; the widget is
            // packed without expand or fill so it keeps that width.
            widget.WidthRequest = ViewUtils.scaleHeight(widthRequest);
            hboxEntityAddressCity.PackStart(widget, false, false, 5);
            widget.ShowAll();
        }
        void PackStartGroupedEntityAddressCityWidgets()
        {
            RemoveEntityAddressCityWidgets();
            // Width requests are reset to 0 and both widgets pack with expand and fill, so they
            // share the row instead of each claiming the fixed single-widget width.
            entryEntityAddressCity.WidthRequest = 0;
            cbEntityAddressCity.WidthRequest = 0;
            hboxEntityAddressCity.PackStart(entryEntityAddressCity, true, true, 5);
            hboxEntityAddressCity.PackStart(cbEntityAddressCity, true, true, 5);
            hboxEntityAddressCity.ShowAll();
        }
        void RemoveEntityAddressCityWidgets()
        {
            // Remove is only called for a widget that is actually a child of the box, so this
            // works whichever layout is currently shown.
            if (WidgetIsInsideHbox(cbEntityAddressCity, hboxEntityAddressCity))
            {
                hboxEntityAddressCity.Remove(cbEntityAddressCity);
            }
            if (WidgetIsInsideHbox(entryEntityAddressCity, hboxEntityAddressCity))
            {
                hboxEntityAddressCity.Remove(entryEntityAddressCity);
            }
        }
        void PackStartEntityAddressStateWidget(Widget widget, int widthRequest = 300)
        {
            RemoveEntityAddressStateWidgets();
            widget.WidthRequest = ViewUtils.scaleHeight(widthRequest);
            hboxEntityAddressState.PackStart(widget, false, false, 5);
            widget.ShowAll();
        }
        void PackStartGroupedEntityAddressStateWidgets()
        {
            RemoveEntityAddressStateWidgets();
            entryEntityAddressState.WidthRequest = 0;
            cbEntityAddressState.WidthRequest = 0;
            hboxEntityAddressState.PackStart(entryEntityAddressState, true, true, 5);
            hboxEntityAddressState.PackStart(cbEntityAddressState, true, true, 5);
            hboxEntityAddressState.ShowAll();
        }
        void RemoveEntityAddressStateWidgets()
        {
            if (WidgetIsInsideHbox(cbEntityAddressState, hboxEntityAddressState))
            {
                hboxEntityAddressState.Remove(cbEntityAddressState);
            }
            if (WidgetIsInsideHbox(entryEntityAddressState, hboxEntityAddressState))
            {
                hboxEntityAddressState.Remove(entryEntityAddressState);
            }
        }
        private bool IsBrasil(string country)
        {
            return country == "Brazil" || 
                country == "Brasil" || 
                country == "BR";
        }
        private void BindAddressWidgets(RalnoRa.Entities.EntityAddress entityAddress, Entry postalCode, Entry address, Entry neighborhood, ComboBox cbCity, ComboBox cbState, Entry entryState, Entry entryCity)
        {
            // Appends the complement after " - " only when present; for example Address "Rua A"
            // with Complement "Casa 2" gives "Rua A - Casa 2".
            address.Text = $"{entityAddress.Address}{(string.IsNullOrEmpty(entityAddress.Complement) ? string.Empty : " - " + entityAddress.Complement)}";
            cbState.Active = BrazilFiscalConfigBE.UFCodes.Keys.ToList().FindIndex(x => x.Item2 == entityAddress.State);
            // The postal code and city combo are only set when the state matches a UFCodes key;
            // otherwise state and city go into the free-text entries and the postal code field
            // keeps what the user typed.
            if (cbState.Active != -1)
            {
                postalCode.Text = entityAddress.PostalCode;
                List<Tuple<int, string>> city = null;
                // ElementAt is used without a bounds fallback because Active came from FindIndex
                // over the same keys and is not -1 here.
                city = BrazilFiscalConfigBE.UFCodes.ElementAt(cbState.Active).Value;
                // Cities are matched by name, not by code; an unknown name leaves the city combo
                // with no selection.
                cbCity.Active = city.ToList().FindIndex(x => x.Item2 == entityAddress.City);
            }
            else
            {
                entryState.Text = entityAddress.State;
                entryCity.Text = entityAddress.City;
            }
            neighborhood.Text = entityAddress.Neighborhood;
        }
        private void BindCustomerAddresWidgets()
        {
            var entityAddress = GetEntityAddressFromPotalCodeAndCountryCode(entryPostalCode, cbCountry);
            // Null covers both a missing response and a failed one; in the failed case the lookup
            // has already shown the response's own error before this message.
            if (entityAddress == null)
            {
                RalnoRa.Framework.MessageDispatcher.ViewMessage(ViewMessageImage.ERROR, Language.Translate(32290), Language.Translate(40619));
                return;
            }
            BindAddressWidgets(entityAddress, entryPostalCode, entryAddress, entryNeighborhood, cbMunicipalCode, cbState, entryState, entryCity);
        }
        private void BindExtraAddressWidgets()
        {
            var entityAddress = GetEntityAddressFromPotalCodeAndCountryCode(entryEntityAddressPostalCode, cbEntityAddressCountry);
            if (entityAddress == null)
            {
                RalnoRa.Framework.MessageDispatcher.ViewMessage(ViewMessageImage.ERROR, Language.Translate(32290), Language.Translate(40619));
                return;
            }
            // Same lookup as the customer's main address, but bound to the extra-address widgets.
            BindAddressWidgets(entityAddress, entryEntityAddressPostalCode, entryEntityAddress1, entryEntityAddressNeighborhood, cbEntityAddressCity, cbEntityAddressState, entryEntityAddressState, entryEntityAddressCity);
        }
        private XDctrButtonWT GeneratePostalCodeButton(System.Action bindAddressAction, Entry postalCode)
        {
            XDctrButtonWT btn = new XDctrButtonWT(ButtonType.SEARCH)
            {
                HeightRequest = ViewUtils.scaleHeight(35),
                Text = Language.Translate(33547),
                Sensitive = true,
            };
            // The click only runs the supplied action, so the caller decides which set of widgets
            // is filled.
            btn.Clicked += (_btn) =>
            {
                bindAddressAction();
            };
            return btn;
        }
        private RalnoRa.Entities.EntityAddress GetEntityAddressFromPotalCodeAndCountryCode(Entry postalCode, ComboBox comboBoxCountry)
        {
            // A new StreetChooser is created for each lookup and passed into the postal code
            // search.
            IStreetChooser streetChooser = new StreetChooser();
            // The country is taken from the combo's display text and converted to its ISO acronym
            // before the search.
            var country = Localization.GetCountryISOAcronymFromInternationalCountryName(comboBoxCountry.ActiveText);
            var addressFunctionResponse = Localization.GetAddressFromPostalCode(postalCode.Text, streetChooser, country);
            if (addressFunctionResponse == null)
                return null;
            if (!addressFunctionResponse.Success)
            {
                addressFunctionResponse.ShowErrorMessage();
                return null;
            }

            return addressFunctionResponse.ResponseData;
        }
        internal static void SetBoxChildPacking(Gtk.Box parentBox, Gtk.Widget child, int position, bool expand = false, bool fill = false)
        {
            // The box indexer returns the child's packing properties, which are then changed in
            // place.
            var boxChild = (Gtk.Box.BoxChild)parentBox[child];

            boxChild.Position = position;
            boxChild.Expand = expand;
            boxChild.Fill = fill;
        }
        /// <summary>
        /// Appends the child, moves it to the given position and advances position, so consecutive
        /// calls place widgets in order; for example starting at 0, three calls fill positions 0, 1
        /// and 2 and leave position at 3.
        /// </summary>
        internal static void AddToBoxAtPosition(Gtk.Box parentBox, Gtk.Widget child, ref int position, bool expand = false, bool fill = false)
        {
            parentBox.Add(child);
            SetBoxChildPacking(parentBox, child, position, expand, fill);
            position++;
        }

        struct ComboRegionStruct
        {
            public int Id { get; set; }
            public string Description { get; set; }
            public decimal Value { get; set; }
            public int Type { get; set; }
            public int Position { get; set; }
        };
    }
}
