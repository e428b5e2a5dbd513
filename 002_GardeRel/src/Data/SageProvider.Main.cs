using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using GardeRel.Entities;
using GardeRel.Importer;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace GardeRel.Data
{
    /// <summary>
    /// Reads a Sage database (the settings' external connection) into the product's database (the
    /// current one), telling its progress as it goes.
    /// </summary>
    public partial class SageProvider
    {
        private readonly SageConfig _config;
        private readonly DbUniversal _currentDb;
        private string _detailProgress;
        private bool _cancelPending;
        private HashSet<string> _importedDocuments;
        private HashSet<string> _importedReceipts;
        private Dictionary<string, PricesSage> _dicPrices;

        public event ProgressChangedEventHandler ProgressChanged;

        public SageProvider(SageConfig config)
        {
            _config = config;
            _currentDb = Db.CurrentDatabase;
        }

        /// <summary>The running step stops before its next row.</summary>
        public void CancelImport()
        {
            _cancelPending = true;
        }

        /// <summary>
        /// A customer of the product from a Sage customer row (GetCustomer): its CustomerID is the key, a
        /// missing VAT number (empty or "0") becomes 999999990, the postal code runs up to the first letter
        /// and the rest is the city, and the Sage payment (its days) gives the payment mode of as many days.
        /// </summary>
        private void FillCustomer(DataRow row, out Entity entity, Dictionary<int, int> allPayments, Dictionary<int, PaymentModeBE> dictPm, bool isActive)
        {
            entity = NewEntity(row, row["CustomerID"].ToString(), isActive, allPayments, dictPm);
            entity.EntityType = EntityTypes.CUSTOMER;
            entity.Types = new Dictionary<int, EntityTypes> { { EntityTypes.CUSTOMER, EntityTypes.NewCustomerEntityType() } };
            entity.PriceLine = Convert.ToInt32(row["PriceLineID"]);
            entity.SalesMan = Convert.ToInt32(row["SalesmanID"]);
        }

        /// <summary>As FillCustomer, for a Sage supplier row (GetSupplier): the key is SUPPLIER_PREFIX + SupplierID.</summary>
        private void FillSupplier(DataRow row, out Entity entity, Dictionary<int, int> allPayments, Dictionary<int, PaymentModeBE> dictPm, bool isActive)
        {
            entity = NewEntity(row, GardeRel.Utils.Utils.SUPPLIER_PREFIX + row["SupplierID"], isActive, allPayments, dictPm);
            entity.EntityType = EntityTypes.SUPPLIER;
            entity.Types = new Dictionary<int, EntityTypes> { { EntityTypes.SUPPLIER, new EntityTypes { Id = EntityTypes.SUPPLIER, Description = RalnoRa.Utils.Localization.Language.Translate(14366) } } };
        }

        private static Entity NewEntity(DataRow row, string keyId, bool isActive, Dictionary<int, int> allPayments, Dictionary<int, PaymentModeBE> dictPm)
        {
            var entity = new Entity();
            entity.KeyId = keyId;
            entity.Inactive = !isActive;
            entity.Name = row["OrganizationName"].ToString();
            string vat = row["FederalTaxID"].ToString().Replace(" ", "");
            entity.Vat = string.IsNullOrEmpty(vat) || vat == "0" ? "999999990" : vat;
            entity.Phone1 = entity.ContactPhone = row["Telephone1"].ToString();
            entity.Phone2 = row["Telephone2"].ToString();
            entity.Phone3 = row["Telephone3"].ToString();
            entity.Phone4 = row["Telephone4"].ToString();
            entity.MobilePhone1 = row["MobileTelephone1"].ToString();
            entity.MobilePhone2 = row["MobileTelephone2"].ToString();
            entity.Fax1 = row["Fax"].ToString();
            entity.WebSite = row["WebAddress"].ToString();
            entity.Email1 = row["EmailAddress"].ToString();
            entity.Obs = row["Comments"].ToString();
            entity.Country = RalnoRa.Utils.Localization.ConvertToISOAplha2(row["CountryId"].ToString());
            entity.Address = row["AddressLine1"].ToString();
            entity.State = row["AddressLine2"].ToString();
            string postal = row["PostalCode"].ToString();
            int letter = postal.Length;
            for (int i = 0; i < postal.Length; i++)
            {
                if (char.IsLetter(postal[i])) { letter = i; break; }
            }
            entity.PostalCode = postal.Substring(0, letter).Trim().Replace(" ", "");
            if (letter < postal.Length)
                entity.City = postal.Substring(letter);
            if (entity.PostalCode.Length > 4 && !entity.PostalCode.Contains("-"))
                entity.PostalCode = entity.PostalCode.Insert(4, "-");
            int paymentId, days;
            if (int.TryParse(row["PaymentID"].ToString(), out paymentId) && allPayments.TryGetValue(paymentId, out days) && dictPm.ContainsKey(days))
                entity.DefaultPaymentMode = dictPm[days].Id;
            return entity;
        }
    }
}
