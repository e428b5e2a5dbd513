/*
 * Looks up a Brazilian postal code (CEP) online and maps the answer into an EntityAddress. The
 * public method rejects empty input and a missing connection, then GetPostalCodeOnline reduces the
 * input to digits, requires exactly eight, asks ViaCEP first and falls back to BuscaCEP when
 * ViaCEP returns no data. Both mappers pass the service's state abbreviation through GetState,
 * which turns it into the value held in the fiscal configuration's UF table. Failures in the
 * public path are logged and appended to the returned FunctionResponse.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Business.AddressSearch
{
    public class BrazilAddressSearch : IOnlineAddressSearch
    {
        public FunctionResponse<EntityAddress> GetAddressFromPostalCode(string postalCode)
        {
            // CanShowErrorMessage lets the caller display the appended messages as they are.
            var result = new FunctionResponse<EntityAddress>(true) { CanShowErrorMessage = true };

            try
            {
                if (string.IsNullOrEmpty(postalCode))
                {
                    result.AppendError(Language.Translate(10495));
                    return result;
                }

                // Trim removes only surrounding whitespace; separators inside the code, such as
                // "-", are dropped later by the digit extraction.
                postalCode = postalCode.Trim();

                if (!NetworkUtils.CheckForInternetConnection(false))
                {
                    result.AppendError(Language.Translate(13061));
                    return result;
                }

                // Replaces the local response entirely, so from here on all messages and data come
                // from GetPostalCodeOnline.
                result = GetPostalCodeOnline(postalCode);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                // The raw exception message is appended, unlike the translated messages used for
                // the checks above.
                result.AppendError(ex.Message);
            }

            return result;
        }

        private FunctionResponse<EntityAddress> GetPostalCodeOnline(string postalCode)
        {
            var result = new FunctionResponse<EntityAddress>(true) { CanShowErrorMessage = true };
            bool isSuccess = true;

            string digitsOnly = string.Empty;
            // Every run of digits is concatenated in order, e.g. "01310-100" gives "01310" and
            // "100", so digitsOnly becomes "01310100".
            MatchCollection matchResult = Regex.Matches(postalCode, "[0-9]+", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace | RegexOptions.CultureInvariant, TimeSpan.FromSeconds(4));
            for (int i = 0; i < matchResult.Count; i++)
            {
                digitsOnly += matchResult[i].Value;
            }

            // Exactly eight digits are required: "1310-100" gives seven digits and is rejected
            // here before any network call.
            if (!Regex.IsMatch(digitsOnly, "^[0-9]{8}$", RegexOptions.IgnorePatternWhitespace, TimeSpan.FromSeconds(4)))
            {
                result.AppendError("Formato de CEP inválido!");
                return result;
            }

            // Only a null ViaCEP answer (a non-200 status) sets isSuccess to false; an exception
            // here is logged and leaves isSuccess true, so the BuscaCEP fallback is skipped and no
            // data is set.
            try
            {
                var viaCepAPI = new ViaCEPAPI(digitsOnly);
                var viaCEPResponse = viaCepAPI.GetCEP();
                if (viaCEPResponse != null)
                {

                    result.ResponseData = MapEntityAddresFromViaCep(viaCEPResponse);
                }
                else
                {
                    isSuccess = false;
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }

            // If BuscaCEP also returns null, ResponseData stays unset and no error is appended
            // here.
            if (!isSuccess)
            {
                var buscaCEPAPI = new BuscaCEPAPI(digitsOnly);
                var buscaCEPResponse = buscaCEPAPI.GetCEP();
                if (buscaCEPResponse != null)
                {
                    result.ResponseData = MapEntityAddresFromBuscaCep(buscaCEPResponse);
                }
            }

            return result;
        }

        /// <summary>
        /// BuscaCEP gives no complement, so Complement keeps its default on this path.
        /// </summary>
        private EntityAddress MapEntityAddresFromBuscaCep(BuscaCEPResponse response)
        {
            return new EntityAddress()
            {
                Address = response.Address,
                Neighborhood = response.Neighborhood,
                City = response.City,
                State = GetState(response.State),
                PostalCode = response.PostalCode
            };
        }

        private EntityAddress MapEntityAddresFromViaCep(ViaCEPResponse response)
        {
            return new EntityAddress()
            {
                Address = response.Address,
                Neighborhood = response.Neighborhood,
                City = response.City,
                State = GetState(response.UF),
                Complement = response.Complement,
                PostalCode = response.PostalCode
            };
        }

        /// <summary>
        /// Parses the abbreviation into the FederalUnionCode enum, takes its numeric value, and
        /// returns Item2 of the first UFCodes key whose Item1 equals that number. Null or empty
        /// input, or no matching key, gives an empty string. If TryParse fails, uf keeps the enum's
        /// default value and the lookup still runs with that number.
        /// </summary>
        private string GetState(string stateCode)
        {
            if (string.IsNullOrEmpty(stateCode))
            {
                return string.Empty;
            }

            Enum.TryParse(stateCode, out BrazilFiscalConfigBE.FederalUnionCode uf);
            int stateCodeAsNumber = (int)uf;

            return BrazilFiscalConfigBE.UFCodes.Keys.FirstOrDefault(x => x.Item1 == stateCodeAsNumber)?.Item2 ?? string.Empty;
        }
    }
}
