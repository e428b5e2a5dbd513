using System;
using System.Collections.Generic;
using AlriMex;

namespace AlriMex {
    /// <summary>
    /// Card storage: cached and per-session card lists, customer card lookup and card activation.
    /// </summary>
    public interface CardsModel
    {
        List<SaleZoneAreaObjectBE> GetCache();
        /// <summary>
        /// The cache flag selects whether the cached list is returned.
        /// </summary>
        List<SaleZoneAreaObjectBE> GetPresentSessionCards(Boolean cache);
        List<SaleZoneAreaObjectBE> GetPastSessionCards();
        int[] GetCustomerCardNumber(string customerKeyId);
        /// <summary>
        /// Links a card number to a customer key and a card series.
        /// </summary>
        void ActivateCard(int cardNumber, string customerKeyId, int cardSerieId);
    }
}
