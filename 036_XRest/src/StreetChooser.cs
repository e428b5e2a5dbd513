/*
 * Asks the user to pick one street from a list of address search results in a modal dialog.
 * ChooseStreet creates the private dialog, blocks in Run until a button responds, destroys it, and
 * returns the chosen street on Ok or an empty string otherwise. The dialog copies each result into
 * its own Address rows. Its header shows the district, municipality and locality of the first
 * result, and a filterable one-column grid lists the streets. The Ok handler keeps the dialog open
 * until a row is selected, then stores the street and responds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using RalnoRa.Business.AddressSearch;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace XRest
{
    public class StreetChooser : IStreetChooser
    {
        /// <summary>
        /// Run blocks until Respond is called by one of the dialog's buttons, so response is the
        /// value passed there.
        /// </summary>
        public string ChooseStreet(List<EntityAddress> listEntityAddress)
        {
            var wndAddressChooser = new StreetChooserUI(listEntityAddress);
            int response = wndAddressChooser.Run();
            wndAddressChooser.Destroy();
            if (response == (int)ResponseType.Ok)
            {
                // StreetChosen is a plain auto-property, so it can still be read after the widget
                // has been destroyed.
                return wndAddressChooser.StreetChosen;
            }

            // Cancel responds with Close, which also lands here, so the caller cannot tell a
            // cancel from any other non-Ok response.
            return String.Empty;
        }

        /// <summary>
        /// The base constructor sets the active window as the parent, so the dialog is destroyed
        /// together with it.
        /// </summary>
        private sealed class StreetChooserUI : Dialog
        {
            public string StreetChosen { get; set; }
            /// <summary>
            /// These sizes are scaled by ViewUtils before use, both for the window and for its
            /// background.
            /// </summary>
            private int widthRequest = 500;
            private int heightRequest = 400;
            private XDctrGridView _gridview;
            List<Address> _addresses;
            public StreetChooserUI(List<EntityAddress> listEntityAddress)
                : base("Morada", WidgetUtil.GetActiveWindow(), DialogFlags.DestroyWithParent)
            {
                LoadData(listEntityAddress);
                AddComponents();
            }

            /// <summary>
            /// Maps each entity's Address field to Street. The grid binds to these private objects,
            /// not to the entities.
            /// </summary>
            private void LoadData(List<EntityAddress> listEntityAddress)
            {
                _addresses = new List<Address>();

                foreach (var addr in listEntityAddress)
                {
                    Address a = new Address()
                    {
                        City = addr.City,
                        State = addr.State,
                        Street = addr.Address,
                        Neighborhood = addr.Neighborhood,
                    };

                    _addresses.Add(a);
                }
            }

            private void AddComponents()
            {
                WidthRequest = ViewUtils.scale(widthRequest);
                HeightRequest = ViewUtils.scaleHeight(heightRequest);

                Name = "XRest.AddressChooser";
                TypeHint = Gdk.WindowTypeHint.Dialog;
                WindowPosition = WindowPosition.CenterAlways;
                Modal = true;
                Decorated = false;

                // Only the first result fills the district, municipality and locality labels. An
                // empty list leaves location null, so the list must have at least one entry.
                var location = _addresses.FirstOrDefault();

                Fixed fix = new Fixed();
                SkinUtilsUI.Background.SetFixedBackgroundColor(fix, ViewUtils.scale(widthRequest), ViewUtils.scaleHeight(heightRequest));
                // The Fixed holds the background colour, and the whole layout is then placed
                // inside it as one VBox.
                VBox.Add(fix);

                VBox vBox = new VBox();
                vBox.WidthRequest = ViewUtils.scale(widthRequest);
                vBox.HeightRequest = ViewUtils.scaleHeight(heightRequest);

                HBox header = new HBox();

                Label Title = new Label
                {
                    Text = "Morada"
                };

                SkinUtilsUI.Font.SetLabelFont(Title, true, SkinUtilsUI.Font.FontSize.H2);
                SkinUtilsUI.Font.SetLabelFontColor(Title);

                header.PackStart(Title, true, true, 5);
                vBox.PackStart(header, false, false, 10);

                HBox district = new HBox();
                Label districtLabel = new Label
                {
                    Text = "Distrito:"
                };
                SkinUtilsUI.Font.SetLabelFontColor(districtLabel);

                district.PackStart(districtLabel, false, false, 15);
                Label districtLabelValue = new Label()
                {
                    Text = location.State ?? String.Empty
                };

                SkinUtilsUI.Font.SetLabelFontColor(districtLabelValue);
                district.PackStart(districtLabelValue, false, false, 10);
                vBox.PackStart(district, false, false, 5);

                HBox concelho = new HBox();

                Label concelhoLabel = new Label
                {
                    Text = "Concelho:"
                };

                SkinUtilsUI.Font.SetLabelFontColor(concelhoLabel);

                concelho.PackStart(concelhoLabel, false, false, 15);
                Label concelhoLabelvalue = new Label
                {
                    Text = location.City ?? String.Empty
                };

                SkinUtilsUI.Font.SetLabelFontColor(concelhoLabelvalue);
                concelho.PackStart(concelhoLabelvalue, false, false, 10);
                vBox.PackStart(concelho, false, false, 5);

                HBox locality = new HBox();

                Label localityLabel = new Label
                {
                    Text = "Localidade:"
                };

                SkinUtilsUI.Font.SetLabelFontColor(localityLabel);

                locality.PackStart(localityLabel, false, false, 15);
                Label localityLabelValue = new Label
                {
                    Text = location.Neighborhood ?? String.Empty
                };

                SkinUtilsUI.Font.SetLabelFontColor(localityLabelValue);
                locality.PackStart(localityLabelValue, false, false, 10);
                vBox.PackStart(locality, false, false, 5);

                HBox choose = new HBox();
                Label chooseaddress = new Label
                {
                    Text = "Selecione a rua pretendida:"
                };

                SkinUtilsUI.Font.SetLabelFontColor(chooseaddress);

                choose.PackStart(chooseaddress, false, false, 15);
                vBox.PackStart(choose, false, false, 10);
                // The field captions and their values share a single paragraph-size font call
                // after all of them exist.
                SkinUtilsUI.Font.SetLabelsFont(new[] { districtLabel, districtLabelValue, concelhoLabel, concelhoLabelvalue, localityLabel, localityLabelValue, chooseaddress }, true, SkinUtilsUI.Font.FontSize.Paragraph1, false);
                
                var listview = new HBox();
                listview.HeightRequest = ViewUtils.scaleHeight(150);

                List<XDctrGridViewColumn.Settings> columns = new List<XDctrGridViewColumn.Settings>();
                XDctrGridView.settings objSettings = new XDctrGridView.settings();

                objSettings.CanFilter = true;

                // The single column is configured with the name Street, the same name as the
                // Address property, and shows the street of each row.
                columns.Add(new XDctrGridViewColumn.Settings("Street") { Caption = "Arruamentos" });

                // The grid is created with filtering enabled so that the user can narrow a long
                // street list.
                _gridview = new XDctrGridView<Address>(_addresses, objSettings, columns, false, false);
                
                listview.PackStart(_gridview, true, true, 15);
                vBox.PackStart(listview, false, false, 0);
                
                HBox boxButton = new HBox();
                XDctrButtonWT buttonOk = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Ok);
                buttonOk.HeightRequest = 45;
                buttonOk.CanFocus = true;
                buttonOk.Name = "buttonOk";
                buttonOk.Clicked += this.OnButtonOkClicked;
                boxButton.PackEnd(buttonOk, false, true, 15);
                XDctrButtonWT buttonCancel = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Cancelar);
                buttonCancel.HeightRequest = 45;
                buttonCancel.CanFocus = true;
                buttonCancel.Name = "buttonCancel";
                buttonCancel.Clicked += this.OnButtonExitClicked;
                boxButton.PackEnd(buttonCancel, false, true, 0);
                // PackEnd places the button row at the bottom of the VBox, below the grid.
                vBox.PackEnd(boxButton, false, false, 20);
                vBox.ShowAll();

                fix.Put(vBox, -3, 0);
                ShowAll();
            }

            /// <summary>
            /// Responding with Close makes ChooseStreet return an empty string.
            /// </summary>
            private void OnButtonExitClicked(XDctrButtonWT button)
            {
                Respond(ResponseType.Close);
                Destroy();
            }

            private void OnButtonOkClicked(XDctrButtonWT button)
            {
                // Reads the first cell of the selected row, which is the street column. With no
                // selection the null checks yield null.
                string street = _gridview.SelectedItem?[0]?.ToString();
                if (street == null)
                {
                    // The dialog stays open after this message, so Run keeps waiting until a
                    // street is picked or Cancel is pressed.
                    MessageDispatcher.Show("Selecione um endereço.");
                    return;
                }

                // StreetChosen must be set before Respond, because Run returns on Respond and the
                // caller reads it right after.
                StreetChosen = street;
                Respond(ResponseType.Ok);
                Destroy();
            }

            /// <summary>
            /// Row type for the grid. Only Street is shown in a column; the other fields come from
            /// the same search result.
            /// </summary>
            private class Address
            {
                public string Street { get; set; }
                public string City { get; set; }
                public string State { get; set; }
                public string Neighborhood { get; set; }
            }
        }

    
    }
}
