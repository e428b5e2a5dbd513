using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using RalnoRa.Entities;
using RalnoRa.Framework;

namespace RalnoRa.Plugins
{
    /// <summary>
    /// InheritedExport exports every implementer through MEF. The date-range GetOrders overload
    /// pairs with CanSyncByDate, and SyncItems pairs with CanSyncItems. AcknowledgeOrder needs the
    /// Guid of the document generated from the order, so it can only be called after that document
    /// exists. ShowConfiguration takes the parent as a plain object.
    /// </summary>
    [InheritedExport(typeof(IOnlineShopClient))]
    public interface IOnlineShopClient
    {
        /// <summary>
        ///     Unique ID of the client service
        /// </summary>
        string ServiceId { get; }

        /// <summary>
        ///     Description of the client service
        /// </summary>
        string Description { get; }

        /// <summary>
        ///     Requires configuration.
        /// </summary>
        bool NeedsConfiguration { get; }

        /// <summary>
        ///     Can sync items by dates.
        /// </summary>
        bool CanSyncByDate { get; }

        /// <summary>
        ///     Supports items synchronization to the web.
        /// </summary>
        bool CanSyncItems { get; }
        
        /// <summary>
        ///     Shows the configuration window.
        /// </summary>
        void ShowConfiguration(object parent);

        /// <summary>
        ///     Gets a list of available orders that can be downloaded.
        /// </summary>
        /// <returns>A list of available orders.</returns>
        List<OnlineShopOrder> GetOrders();

        /// <summary>
        ///     Gets a list of available orders that can be downloaded,
        ///     between the given range dates
        /// </summary>
        /// <returns>A list of available orders.</returns>
        List<OnlineShopOrder> GetOrders(DateTime startDate, DateTime endDate);

        /// <summary>
        ///     Acknowledges an order that has been downloaded.
        /// </summary>
        /// <param name="order">The order downloaded.</param>
        /// <param name="documentGuid">The GUID of the document that has been generated.</param>
        void AcknowledgeOrder(OnlineShopOrder order, Guid documentGuid);
        
        /// <summary>
        ///     Synchronizes the given items.
        /// </summary>
        void SyncItems(List<ItemBE> items, OnlineShopIntegrationSettings settings);
    }

}
