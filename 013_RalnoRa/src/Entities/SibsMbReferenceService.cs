using System;
using System.Collections.Generic;
using RalnoRa.Business;
using RalnoRa.Business.SIBS;
using RalnoRa.Data;
using RalnoRa.Entities.SIBS;

namespace RalnoRa.Entities
{
    /// <summary>
    /// The company's SIBS connection as it was saved (SIBSPayment); an empty one when none is.
    /// </summary>
    public class MBReferenceServiceSIBSConfig
    {
        public MBReferenceServiceSIBSConfig()
        {
            Settings = new SIBSPayment();
            var cp = new ConfigProvider();
            if (cp.ConfigExists(Settings.IConfigId)) cp.Get(Settings);
        }

        public SIBSPayment Settings { get; private set; }
    }

    /// <summary>
    /// Multibanco references issued by the SIBS gateway: a checkout for the amount, then its
    /// reference under the connection's entity. The connection is set up in its own screens.
    /// </summary>
    public class SibsMbReferenceService : IMBReferenceService
    {
        private readonly MBReferenceServiceSIBSConfig _config;

        public SibsMbReferenceService(MBReferenceServiceSIBSConfig config)
        {
            _config = config;
        }

        public string ServiceId { get { return "SIBS"; } }

        public string Description { get { return "SIBS"; } }

        public bool NeedsConfiguration { get { return false; } }

        public void ShowConfiguration(object parentWindow) { }

        /// <summary>An entity is set and the SIBS account is logged in.</summary>
        public bool IsValid { get { return !string.IsNullOrEmpty(Entity) && new SIBSBusinessModel().UserIsLogged; } }

        public string Entity { get { return _config.Settings.Entity; } }

        public string SubEntity { get { return string.Empty; } }

        public bool ServiceGeneratesReferences { get { return true; } }

        /// <summary>
        /// Asks the gateway for the reference of the amount; throws with the gateway's message when
        /// the checkout or the reference is refused.
        /// </summary>
        public void FillReferenceData(MBReference reference, DateTime expirationDate)
        {
            var manager = new SIBSPaymentManager();
            TransactionResponseData checkout = manager.CreateCheckoutAsync(reference.Guid.ToString(), "Multibanco", reference.Amount, "EUR", expirationDate).Result;
            if (!checkout.Success || checkout.Data == null) throw new InvalidOperationException(checkout.ErrorMessage);

            TransactionResponseData mb = manager.GenerateMultibancoReferenceAsync(checkout.Data.TransactionId, checkout.Data.TransactionSignature).Result;
            if (!mb.Success || mb.Data == null || string.IsNullOrEmpty(mb.Data.Reference)) throw new InvalidOperationException(mb.ErrorMessage);

            reference.Entity = int.Parse(string.IsNullOrEmpty(mb.Data.Entity) ? Entity : mb.Data.Entity);
            reference.Reference = int.Parse(mb.Data.Reference.Replace(" ", ""));
            reference.ExpirationDate = expirationDate;
        }

        /// <summary>
        /// The Multibanco references the gateway lists as paid ("Success") between the two dates,
        /// read page by page; the reference's Guid is the merchant transaction id it was created with.
        /// </summary>
        public List<MBReference> GetPayments(DateTime start, DateTime end)
        {
            var result = new List<MBReference>();
            var manager = new SIBSPaymentManager();
            var query = new RalnoRa.Entities.SIBS.GetPayments { UserId = new SIBSBusinessModel().UserId, Page = 1, ItemsPerPage = 100 };
            var filters = new GetPaymentsFilters { StartDate = start, EndDate = end };
            int read = 0;
            while (true)
            {
                TransactionList list = manager.GetPaymentsAsync(query, filters).Result;
                if (list == null || !list.Success || list.Data == null || list.Data.Count == 0) break;
                foreach (TransactionData data in list.Data)
                {
                    int entity, reference;
                    if (data.Status != "Success" || !int.TryParse(data.Entity, out entity)
                        || !int.TryParse((data.Reference ?? string.Empty).Replace(" ", ""), out reference)) continue;
                    Guid guid;
                    Guid.TryParse(data.MerchantTransactionId, out guid);
                    DateTime date = data.CreationDate ?? DateTime.MinValue;
                    result.Add(new MBReference(guid, entity, reference, data.Amount, date, date));
                }
                read += list.Data.Count;
                if (read >= list.TotalItems) break;
                query.Page++;
            }
            return result;
        }
    }
}
