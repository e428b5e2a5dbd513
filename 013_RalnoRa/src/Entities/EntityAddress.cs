using System;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>
    /// An address of a customer or supplier (EntityAddresses): besides the postal lines, the street
    /// number, neighbourhood, complement and reference a delivery needs, and its delivery region.
    /// </summary>
    public class EntityAddress : IEntityGeoLocalize
    {
        public EntityAddress()
        {
        }

        /// <summary>
        /// The main address of an entity, as an address of its own.
        /// </summary>
        public EntityAddress(Entity entity)
        {
            EntityKeyId = entity.KeyId;
            AddressLine1 = entity.Address;
            AddressLine2 = entity.AddressLine2;
            PostalCode = entity.PostalCode;
            City = entity.City;
            State = entity.State;
            Country = entity.Country;
            PortNumber = entity.PortNumber;
            Neighborhood = entity.Neighborhood;
            Complement = entity.Complement;
            Reference = entity.Reference;
            DeliveryRegionId = entity.DeliveryRegionId;
            Latitude = entity.Latitude;
            Longitude = entity.Longitude;
            PrimaryAddress = true;
        }

        public int Id { get; set; }
        public string EntityKeyId { get; set; }

        /// <summary>The sensitive-data levels the address is marked with.</summary>
        public RalnoRa.Utils.Bitwise SensitiveDataLevel { get; set; }
        public AddressEntityType EntityType { get; set; }
        public int AddressType { get; set; }
        public string AddressLine1 { get; set; }
        public string AddressLine2 { get; set; }
        public string PostalCode { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Country { get; set; }
        public string Neighborhood { get; set; }
        public string PortNumber { get; set; }
        public string Complement { get; set; }
        public string Reference { get; set; }
        public int DeliveryRegionId { get; set; }

        /// <summary>
        /// The city's code in Brazil's municipal table (IBGE), 0 when none was chosen.
        /// </summary>
        public int MunicipalCode { get; set; }
        public string Latitude { get; set; }
        public string Longitude { get; set; }
        public bool DefaultShipmentAddress { get; set; }

        /// <summary>
        /// The entity's main address (kept on the entity itself), as opposed to its other addresses.
        /// </summary>
        public bool PrimaryAddress { get; set; }

        /// <summary>
        /// The street, the same value as AddressLine1.
        /// </summary>
        public string Address
        {
            get => AddressLine1;
            set => AddressLine1 = value;
        }

        /// <summary>
        /// The address's texts in capitals (the address screens do it when a looked-up address is
        /// taken with Shift or Caps Lock on).
        /// </summary>
        public void ToUpper()
        {
            AddressLine1 = AddressLine1?.ToUpper();
            AddressLine2 = AddressLine2?.ToUpper();
            PostalCode = PostalCode?.ToUpper();
            City = City?.ToUpper();
            State = State?.ToUpper();
            Country = Country?.ToUpper();
            Neighborhood = Neighborhood?.ToUpper();
            Complement = Complement?.ToUpper();
            Reference = Reference?.ToUpper();
        }

        public Address ToAddress()
        {
            return new Address
            {
                Line1 = AddressLine1,
                Line2 = AddressLine2,
                PostalCode = PostalCode,
                City = City,
                StateOrProvince = State,
                Country = Country
            };
        }

        /// <summary>
        /// Two addresses are the same place when their street, number, complement, postal code,
        /// city and country match (ignoring case and outer spaces).
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as EntityAddress;
            if (other == null) {
                return false;
            }
            return Same(AddressLine1, other.AddressLine1) && Same(PortNumber, other.PortNumber) && Same(Complement, other.Complement)
                && Same(PostalCode, other.PostalCode) && Same(City, other.City) && Same(Country, other.Country);
        }

        public override int GetHashCode()
        {
            return ((AddressLine1 ?? string.Empty).Trim().ToUpperInvariant() + "|" + (PostalCode ?? string.Empty).Trim().ToUpperInvariant()).GetHashCode();
        }

        private static bool Same(string a, string b)
        {
            return string.Equals((a ?? string.Empty).Trim(), (b ?? string.Empty).Trim(), StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// The address as the delivery screens show it: the street, its number (unless none or "0") and the
        /// complement, e.g. "Main St, 12 - apt 3".
        /// </summary>
        public override string ToString()
        {
            return AddressLine1 + (!string.IsNullOrEmpty(PortNumber) && PortNumber != "0" ? ", " + PortNumber : "") + (!string.IsNullOrEmpty(Complement) ? " - " + Complement : "");
        }

        public EntityAddress Clone()
        {
            return (EntityAddress)MemberwiseClone();
        }
    }
}
