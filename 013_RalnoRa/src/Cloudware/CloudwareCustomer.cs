/*
 * Builds the customer record for Cloudware from an Entity through an implicit conversion. It
 * copies the VAT, name, contact, phone and email fields one to one and assembles an internal
 * CloudwareAddress from the entity's single address field.
 */
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Cloudware
{
    public class CloudwareCustomer
    {
        public string VATNumber { get; set; }

        public string BusinessName { get; set; }

        public string ContactName { get; set; }

        public string PhoneNumber { get; set; }

        public string MobileNumber { get; set; }

        public string Email { get; set; }

        internal CloudwareAddress Address { get; set; }

        /// <summary>
        /// City falls back to State only when City is null or empty. A whitespace-only City is
        /// kept, which then makes the address's HasData false.
        /// </summary>
        public static implicit operator CloudwareCustomer(Entity entity)
        {
            return new CloudwareCustomer
            {
                VATNumber = entity.Vat,

                BusinessName = entity.Name,

                ContactName = entity.ContactName,

                PhoneNumber = entity.ContactPhone,

                MobileNumber = entity.MobilePhone1,

                Email = entity.ContactEmail,

                Address = new CloudwareAddress
                {
                    AddressDetail = entity.Address,

                    City = string.IsNullOrEmpty(entity.City) ? entity.State : entity.City,  

                    Postcode = entity.PostalCode
                }
            };
        }
    }
}
