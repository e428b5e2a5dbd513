/*
 * Holds an address for the Cloudware side and builds one implicitly from an Address entity.
 * HasData reports whether the detail, city and postcode are all present.
 */
using RalnoRa.Entities;

namespace RalnoRa.Cloudware
{
    internal class CloudwareAddress
    {
        internal string Id { get; set; }
        internal bool IsPrimary { get; set; }
        internal string AddressDetail { get; set; }
        internal string City { get; set; }
        internal string Postcode { get; set; }

        internal bool HasData
        {
            get
            {
                return !string.IsNullOrWhiteSpace(AddressDetail) && !string.IsNullOrWhiteSpace(City) && !string.IsNullOrWhiteSpace(Postcode);
            }
        }

        public static implicit operator CloudwareAddress(Address address)
        {
            // If Line2 is null, the detail gets a trailing space, and if both lines are null it is
            // " ", which HasData treats as blank. Id and IsPrimary stay unset.
            return new CloudwareAddress()
            {
                 AddressDetail = address.Line1 + " " + address.Line2,

                 City = string.IsNullOrEmpty(address.City) ? address.StateOrProvince : address.City,

                 Postcode = address.PostalCode
            };
        }
    }
}
