/*
 * Picks the online postal-code lookup for a country code, and hands the shared street chooser only
 * to the Portugal search.
 */
namespace RalnoRa.Business.AddressSearch
{
    public class AddressSearchFactory
    {
        IStreetChooser _streetChooser;
        public AddressSearchFactory(IStreetChooser streetChooser)
        {
            _streetChooser = streetChooser;
        }

        public IOnlineAddressSearch Create(string countryISOAcronym)
        {
            // The match is exact and case-sensitive, so "br", "" or any other code returns null
            // and callers must check for it.
            return countryISOAcronym switch
            {
                "BR" => new BrazilAddressSearch(),
                "PT" => new PortugalAddressSearch(_streetChooser),
                _ => null,
            };
        }
    }
}
