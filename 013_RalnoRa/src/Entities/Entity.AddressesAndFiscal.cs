using System;
using System.Collections.Generic;
using System.Linq;

namespace RalnoRa.Entities
{
    /// <summary>
    /// The delivery address details of an entity (street number, neighbourhood, complement,
    /// reference, region), its Brazilian fiscal identification, and its loyalty subscription.
    /// </summary>
    public partial class Entity
    {
        public string AddressLine2 { get; set; }

        public string PortNumber { get; set; }

        public string Neighborhood { get; set; }

        public string Complement { get; set; }

        public string Reference { get; set; }

        public int DeliveryRegionId { get; set; }

        /// <summary>
        /// IBGE code of the entity's municipality (Brazil).
        /// </summary>
        public int MunicipalCode { get; set; }

        /// <summary>
        /// How the entity's state registration is given on an NF-e (indIEDest).
        /// </summary>
        public int IdentificationNumberInd { get; set; }

        public bool QeroSubscriber { get; set; }

        public DateTime QeroSubscriptionDate { get; set; }

        /// <summary>
        /// The customer receives its documents electronically (no paper copy is printed).
        /// </summary>
        public bool ElectronicInvoice { get; set; }

        /// <summary>
        /// Brazil: 0 when the customer's sales are issued as NF-e, -1 otherwise.
        /// </summary>
        public int DocumentType { get; set; } = -1;

        /// <summary>
        /// Portugal: the broker through which documents of a public entity are submitted (FEAP; 0 or 1: none).
        /// </summary>
        public int FEAPBroker { get; set; }

        /// <summary>
        /// The country that issued the customer's identification document (ISO 3166-1 alpha-2).
        /// </summary>
        public string IdentificationIssuerCountry { get; set; }

        /// <summary>
        /// The tax number by which the entity's account is known: its VAT number.
        /// </summary>
        public string TaxAccount => Vat;

        /// <summary>
        /// Where the customer's consent to the keeping of personal data stands, and the reason it gave
        /// when it asked to be forgotten.
        /// </summary>
        public Utils.EntityConsentmentState EntityConsentmentStatus { get; set; }

        public string ForgetfulnessReason { get; set; }

        /// <summary>
        /// The main address followed by the other addresses of the entity.
        /// </summary>
        public List<EntityAddress> AllAddressList
        {
            get
            {
                var all = new List<EntityAddress> { new EntityAddress(this) };
                if (AddressList != null) {
                    all.AddRange(AddressList);
                }
                return all;
            }
        }

        /// <summary>
        /// Makes the given address the entity's main address.
        /// </summary>
        public void SetAddress(EntityAddress address)
        {
            Address = address.AddressLine1;
            AddressLine2 = address.AddressLine2;
            PostalCode = address.PostalCode;
            City = address.City;
            State = address.State;
            Country = address.Country;
            PortNumber = address.PortNumber;
            Neighborhood = address.Neighborhood;
            Complement = address.Complement;
            Reference = address.Reference;
            DeliveryRegionId = address.DeliveryRegionId;
            Latitude = address.Latitude;
            Longitude = address.Longitude;
        }

        /// <summary>
        /// Gives the entity this one type, as its only type.
        /// </summary>
        public void SetDefinitionsEntityType(EntityTypes entityType)
        {
            Types = new Dictionary<int, EntityTypes> { { entityType.Id, entityType } };
            EntityType = entityType.Id;
        }

        /// <summary>
        /// With allow, the balance data of the entity is read (pending documents included) for
        /// its key; without, the entity carries none.
        /// </summary>
        public void AllowBalanceCalculation(bool allow)
        {
            if (!allow) {
                BalanceData = null;
            } else if (BalanceData == null) {
                BalanceData = new EntityBalance(KeyId);
            }
        }
    }
}
