/*
 * Keeps the global in-memory payment-type list in step with incoming changes and notifies
 * subscribers of each one. GetList hands out the live global list. The explicit Save, Update and
 * Delete change that list and then call SubscriberManager.Notify with Create, Update or Delete.
 * ReloadList reloads the list from the network sync database context.
 */
using System;
using System.Collections;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.DataSync.Syncers
{
    public class PaymentTypeSynchronizer : InMemoryOperationProvider
    {
        public IEnumerable GetList()
        {
            return GlobalVars.GlobalListPaymentType;
        }

        /// <summary>
        /// Reachable only through an InMemoryOperationProvider reference. It appends without
        /// checking for an existing Id, so a repeated save gives duplicate entries. Exceptions,
        /// including a failed cast, are swallowed and no notification is sent.
        /// </summary>
        void InMemoryOperationProvider.Save(object entity)
        {
            try
            {
                PaymentTypeBE PaymentType = (PaymentTypeBE)entity;
                GlobalVars.GlobalListPaymentType.Add(PaymentType);
                SubscriberManager.Notify(typeof(PaymentTypeBE), PaymentType, NotifyingAction.Create);
            }
            catch (Exception)
            {
            }
        }

        void InMemoryOperationProvider.Update(object entity)
        {
            try
            {
                PaymentTypeBE paymentType = (PaymentTypeBE)entity;
                int index = GlobalVars.GlobalListPaymentType.FindIndex(x => x.Id == paymentType.Id);
                // A missing Id gives -1, which leaves the list unchanged, yet the Update
                // notification is still sent.
                if (index >= 0 && index <= GlobalVars.GlobalListPaymentType.Count - 1)
                {
                    GlobalVars.GlobalListPaymentType[index] = paymentType;
                }
                SubscriberManager.Notify(typeof(PaymentTypeBE), paymentType, NotifyingAction.Update);
            }
            catch (Exception)
            {
            }
        }

        void InMemoryOperationProvider.Delete(object entity)
        {
            try
            {
                PaymentTypeBE paymentType = (PaymentTypeBE)entity;
                int index = GlobalVars.GlobalListPaymentType.FindIndex(x => x.Id == paymentType.Id);
                // With no match nothing is removed, but the Delete notification still goes out.
                if (index >= 0 && index <= GlobalVars.GlobalListPaymentType.Count - 1)
                {
                    GlobalVars.GlobalListPaymentType.RemoveAt(index);
                }
                SubscriberManager.Notify(typeof(PaymentTypeBE), paymentType, NotifyingAction.Delete);
            }
            catch (Exception)
            {
            }
        }

        public void ReloadList()
        {
            // Unlike payment modes, this reload is given DbContexts.NetworkSync explicitly, and it
            // runs on the calling thread.
            GlobalVars.LoadListPaymentTypes(DbContexts.NetworkSync);
        }
    }
}
