/*
 * Checks a country code and VAT number through a checkVat service and turns the reply into an
 * Entity. getData runs the service call with a 5000 limit passed to ActionExtensions.WaitForExit,
 * then copies the reply into the VATCheck properties. GetEntityByVat calls getData first, then
 * splits the returned multi-line Address into address, state, postal code and city.
 */
using System;
using System.Windows.Forms;
using RalnoRa.Entities;
using RalnoRa.Service.Vies;
using RalnoRa.Utils;

namespace XRest
{
    public class VATCheck
    {
        private readonly checkVatService visService;

        public VATCheck(string mCountry, string mVat)
        {
            visService = new checkVatService();
            VATNumber = mVat;
            CountryCode = mCountry;
        }
        public string VATNumber { get; set; }
        public String CountryCode { get; set; }
        public String Address { get; set; }
        public Boolean IsValid { get; set; }
        public String Name { get; set; }
        public string RetDate { get; set; }

        public bool getData()
        {
            // Local copies are needed because checkVat takes country and number by ref; the
            // normalised values are written back afterwards.
            string strVat = VATNumber;
            string strCountry = CountryCode;
            try
            {
                // Reports success only when WaitForExit returns true and the service also marked
                // the number valid.
                return ActionExtensions.WaitForExit(new Action(() =>
                {
                    bool valid;
                    string name;
                    string address;
                    RetDate = visService.checkVat(ref strCountry, ref strVat, out valid, out name, out address);

                    IsValid = valid;
                    Name = name;
                    Address = address;
                    CountryCode = strCountry;
                    VATNumber = strVat;
                }), 5000) && IsValid;
            }
            catch (Exception e)
            {
                // Any exception, including one thrown by the service, is logged and turns into
                // false.
                Log.Write(e);
                Console.WriteLine(e.ToString());
                return false;
            }
        }
    }

    public static class VatCheckExtension
    {
        public static FunctionResponse<Entity> GetEntityByVat(this VATCheck vatCheck)
        {
            FunctionResponse<Entity> funcResponse = new FunctionResponse<Entity>(true) { CanShowErrorMessage = true, };

            bool hasClients = vatCheck.getData();

            Console.WriteLine("Got client? " + hasClients);

            if (!hasClients)
            {
                funcResponse.AppendError("Não foi possivel obter dados sobre este NIF");
                return funcResponse;
            }

            string name = vatCheck.Name;

            //get everything from\nto the end
            string[] addressList = vatCheck.Address.Split('\n');

            string address = String.Empty;
            int count;
            // All but the last three lines are joined with "\n", then the next line is appended.
            // Example: lines A,B,C,"1000-001 Lisboa" give address "A\nB", state "C", postal code
            // "1000-001", city "Lisboa".
            for (count = 0; count < addressList.Length - 3; count++)
            {
                address += addressList[count] + "\n";
            }

            address += addressList[count];

            //get everything after to the end
            string state = addressList.Length > 2 ? addressList[count + 1] : String.Empty;

            string postalCode;
            //Get zip code from the last line of address
            string lastLine = addressList.Length > 1 ? addressList[addressList.Length - 1] : String.Empty;
            // Splits at the first space; with no space the whole last line becomes the postal code
            // and the city stays empty.
            int indexOf = lastLine.IndexOf(" ", StringComparison.Ordinal);
            string cityName = String.Empty;

            if (indexOf >= 0)
            {
                postalCode = lastLine.Substring(0, indexOf);
                cityName = lastLine.Substring(indexOf + 1);
            }
            else
            {
                postalCode = lastLine;
            }

            funcResponse.ResponseData = new Entity
            {
                Name = name,
                Address = address,
                State = state,
                PostalCode = postalCode,
                City = cityName,
                Neighborhood = state
            };

            return funcResponse;
        }
    }
}
