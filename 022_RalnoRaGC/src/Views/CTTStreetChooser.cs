/*
 * Shows CTTAddressView over a list of entity addresses, mapped field by field into EnderecoCTT
 * items, and returns the street the user picked.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Business.AddressSearch;
using RalnoRa.Entities;
using RalnoRa.GC.Views;

namespace RalnoRa.GC.Views
{
    public class CTTStreetChooser : IStreetChooser
    {

        public string ChooseStreet(List<EntityAddress> entityAddresses)
        {
            CTTAddressView addressView = new CTTAddressView(MapEnderoCTT(entityAddresses));
            addressView.ShowDialog();

            // A cancelled dialog and an empty or null selection both give string.Empty, so callers
            // can't tell them apart.
            if (addressView.DialogResult == true && !string.IsNullOrEmpty(addressView.SelectedStreet))
            {
                return addressView.SelectedStreet;
            }

            return string.Empty;
        }

        public List<EnderecoCTT> MapEnderoCTT(List<EntityAddress> entityAddresses)
        {
            List<EnderecoCTT> cttResult = new List<EnderecoCTT>();

            // City, State, Address and Neighborhood map to Concelho, Distrito, Arruamento and
            // Localidade. Address becomes the street name shown in the list.
            foreach (var endereco in entityAddresses)
            {
                EnderecoCTT enderecoCTT = new EnderecoCTT();
                enderecoCTT.Concelho = endereco.City;
                enderecoCTT.Distrito = endereco.State;
                enderecoCTT.Arruamento = endereco.Address;
                enderecoCTT.Localidade = endereco.Neighborhood;
                              
                cttResult.Add(enderecoCTT);
            }

            return cttResult;
        }
    }
}
