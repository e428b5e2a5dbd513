using System;
using System.IO;

namespace RalnoRa.Entities
{
    /// <summary>
    /// What a citizen card (Portuguese identity card) holds: the holder's name, identification and
    /// tax numbers, birth date, photo and address.
    /// </summary>
    public class CitizenCardInfo
    {
        public string Name { get; set; }

        /// <summary>The civil identification number.</summary>
        public string IdentificationNumber { get; set; }

        /// <summary>The tax identification number (NIF).</summary>
        public string Vat { get; set; }

        public DateTime DateOfBirth { get; set; }

        public Stream Photo { get; set; }

        /// <summary>The street part of the address (street, door, floor).</summary>
        public string Address { get; set; }

        public string Neighborhood { get; set; }

        public string City { get; set; }

        public string State { get; set; }

        public string PostalCode { get; set; }

        /// <summary>ISO code of the country of the address (e.g. "PT").</summary>
        public string Country { get; set; }

        /// <summary>The address in one line: street part, neighbourhood, postal code and city.</summary>
        public string FullAddress
        {
            get
            {
                string[] parts = { Address, Neighborhood, (PostalCode + " " + City).Trim() };
                return string.Join(", ", Array.FindAll(parts, p => !string.IsNullOrWhiteSpace(p)));
            }
        }
    }
}
