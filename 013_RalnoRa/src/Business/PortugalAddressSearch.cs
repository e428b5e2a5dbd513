/*
 * Looks up a postal code online and returns a single EntityAddress inside a FunctionResponse.
 * GetAddressFromPostalCode trims the code into PostalCode, GetPostalCodeOnline fetches and
 * deserializes the JSON list into AddressObjects, and MapOnlineAddressToEntityAddress converts
 * that list. These two fields carry data between the steps, so the fetch must run after PostalCode
 * is set and before mapping. When several entries come back, the injected street chooser picks one
 * street name for all of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json;
using RalnoRa.Business.AddressSearch;
using RalnoRa.Entities;
using RalnoRa.Exceptions;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Business
{
    public class PortugalAddressSearch : IOnlineAddressSearch
    {
        /// <summary>
        /// Holds the entries from the latest fetch. Each fetch resets it to null first, so a failed
        /// lookup never maps an earlier code's results.
        /// </summary>
        private List<EnderecoCTT> AddressObjects;

        private string PostalCode = "";

        private readonly IStreetChooser _streetChooser;

        public PortugalAddressSearch(IStreetChooser streetChooser)
        {
            _streetChooser = streetChooser;

            // Construction throws when SolroMex reports the protection expired, so no usable
            // instance exists in that state.
            if (SolroMex.IsActiveProtectionExpired)
            {
                throw new ActiveProtectionExpiredException();
            }
        }

        public FunctionResponse<EntityAddress> GetAddressFromPostalCode(string postalCode)
        {
            var response = new FunctionResponse<EntityAddress>(true)
            {
                //set default value
                CanShowErrorMessage = true
            };

            try
            {
                if (string.IsNullOrEmpty(postalCode))
                {
                    response.AppendError(Language.Translate(10495));
                    return response;
                }

                PostalCode = postalCode.Trim();

                //request online postal code information
                GetPostalCodeOnline();

                // Null stands for both a failed fetch and an empty list, so both end as a failure
                // with the generic error below.
                List<EntityAddress> addresses = MapOnlineAddressToEntityAddress();

                if (addresses == null)
                {
                    response.Success = false;
                }

                // With, say, three matches for one code, the chooser returns one street and all
                // three entries get it. Only the first entry's city, district and locality are
                // then returned.
                if (addresses != null && addresses.Count > 1)
                {
                    string selectedAddress = _streetChooser.ChooseStreet(addresses);
                    foreach (var address in addresses)
                    {
                        address.Address = selectedAddress;
                    }
                }

                if (addresses != null)
                {
                    response.ResponseData = addresses.FirstOrDefault();
                }

                if (!response.Success)
                {
                    response.AppendError("Erro ao obter endereço..");
                }
            }
            catch (Exception ex)
            {
                // Exceptions outside the fetch are logged, and their message becomes the response
                // error.
                Log.Write(ex);
                response.AppendError(ex.Message);
            }

            return response;
        }

        #region "Private"

        private List<EntityAddress> MapOnlineAddressToEntityAddress()
        {
            List<EnderecoCTT> addressList = this.AddressObjects;

            if (addressList != null && addressList.Count > 0)
            {
                return AddressObjects.Select(address => new EntityAddress(){
                    City = address.Concelho,
                    State = address.Distrito,
                    Neighborhood = address.Localidade,
                    Address = address.Arruamento

                }).ToList();
            }

            return null;
        }

        private void GetPostalCodeOnline()
        {
            this.AddressObjects = null;

            try
            {
                var client = new HttpClient { BaseAddress = new System.Uri("https://postalcodes.example") };

                 // Wait blocks until the request and deserialization finish. A non-success status
                 // just returns and leaves AddressObjects null. Network or JSON errors reach the
                 // catch below, which shows a warning and swallows them, so the caller sees only a
                 // null result.
                 client.GetAsync("postal-code/" + PostalCode)
                    .ContinueWith((responseTask) =>
                    {
                        if (!responseTask.Result.IsSuccessStatusCode)
                        {
                            return;
                        }

                        //get content of response
                        string JSON = responseTask.Result.Content.ReadAsStringAsync().Result;

                        //map response to Class EnderecoCTT
                        this.AddressObjects = JsonConvert.DeserializeObject<List<EnderecoCTT>>(JSON);

                    }).Wait();
            }
            catch (Exception)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(41007), Language.Translate(41008));
            }
        }

        #endregion
    }
}
