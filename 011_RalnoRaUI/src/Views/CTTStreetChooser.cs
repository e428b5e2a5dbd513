/*
 * Shows a modal tool window listing the given addresses and returns the street the user picks.
 * ChooseStreet maps the addresses into EnderecoCTT models with MapEnderoCTT, hosts a
 * CTTAddressView on them inside a ToolWindow, then reads the view's selection after the dialog
 * closes.
 */
using System.Collections.Generic;
using System.Windows;
using RalnoRa.Business.AddressSearch;
using RalnoRa.Entities;
using static RalnoRa.Utils.Localization;
using RalnoRa.UI.Views.CustomControls;

namespace RalnoRa.UI.Views
{
    public class CTTStreetChooser : IStreetChooser
    {
        private Window _window;

        public string ChooseStreet(List<EntityAddress> entityAddresses)
        {
            ToolWindow toolWindow = new ToolWindow() { Title = Language.Translate(2504), Owner = _window };

            List<EnderecoCTT> models = MapEnderoCTT(entityAddresses);

            CTTAddressView view = new CTTAddressView(toolWindow, models);

            toolWindow.SetIcon("world_map");
            toolWindow.SetContent(view);

            // A null dialog result becomes false through GetValueOrDefault, so closing the window
            // without confirming also gives an empty string, the same as confirming with no street
            // selected.
            if (toolWindow.ShowDialog().GetValueOrDefault() && !string.IsNullOrEmpty(view.SelectedStreet))
            {
                return view.SelectedStreet;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Copies four fields per address, keeping their order: City to Concelho, State to
        /// Distrito, Address to Arruamento and Neighborhood to Localidade. An empty input gives an
        /// empty list.
        /// </summary>
        public List<EnderecoCTT> MapEnderoCTT(List<EntityAddress> entityAddresses)
        {
            List<EnderecoCTT> retorno = new List<EnderecoCTT>();

            foreach (EntityAddress entityAddress in entityAddresses)
            {
                EnderecoCTT item = new EnderecoCTT();

                item.Concelho = entityAddress.City;
                item.Distrito = entityAddress.State;
                item.Arruamento = entityAddress.Address;
                item.Localidade = entityAddress.Neighborhood;

                retorno.Add(item);
            }

            return retorno;
        }
    }
}
