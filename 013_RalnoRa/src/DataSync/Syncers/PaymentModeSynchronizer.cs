/*
 * Keeps the global in-memory payment-mode list in step with incoming changes and notifies
 * subscribers of each one. GetList returns the live global list itself, not a copy, so callers see
 * later edits. The explicit Save, Update and Delete change that list and then call
 * SubscriberManager.Notify with Create, Update or Delete. ReloadList rebuilds the list through
 * GlobalVars.LoadListPaymentModes.
 */
using System;
using System.Collections;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.DataSync.Syncers
{
    public class PaymentModeSynchronizer : InMemoryOperationProvider
    {
        public IEnumerable GetList()
        {
            return GlobalVars.GlobalListPaymentMode;
        }

        /// <summary>
        /// Reachable only through an InMemoryOperationProvider reference. There is no check for an
        /// existing Id, so saving one twice adds two entries. Any exception, including a failed
        /// cast from another entity type, is swallowed and then no notification is sent.
        /// </summary>
        void InMemoryOperationProvider.Save(object entity)
        {
            try
            {
                PaymentModeBE paymentMode = (PaymentModeBE)entity;
                GlobalVars.GlobalListPaymentMode.Add(paymentMode);
                SubscriberManager.Notify(typeof(PaymentModeBE), paymentMode, NotifyingAction.Create);
            }
            catch (Exception)
            {
            }
        }

        void InMemoryOperationProvider.Update(object entity)
        {
            try
            {
                PaymentModeBE paymentMode = (PaymentModeBE)entity;
                int index = GlobalVars.GlobalListPaymentMode.FindIndex(x => x.Id == paymentMode.Id);
                // FindIndex returns -1 when no Id matches. The list is then left as it is, but
                // Notify below still runs, so subscribers hear of an update that changed nothing
                // here.
                if (index >= 0 && index <= GlobalVars.GlobalListPaymentMode.Count - 1)
                {
                    GlobalVars.GlobalListPaymentMode[index] = paymentMode;
                }
                SubscriberManager.Notify(typeof(PaymentModeBE), paymentMode, NotifyingAction.Update);
            }
            catch (Exception)
            {
            }
        }

        void InMemoryOperationProvider.Delete(object entity)
        {
            try
            {
                PaymentModeBE paymentMode = (PaymentModeBE)entity;
                int index = GlobalVars.GlobalListPaymentMode.FindIndex(x => x.Id == paymentMode.Id);
                // With no match the list is unchanged, yet the Delete notification is still sent.
                if (index >= 0 && index <= GlobalVars.GlobalListPaymentMode.Count - 1)
                {
                    GlobalVars.GlobalListPaymentMode.RemoveAt(index);
                }
                SubscriberManager.Notify(typeof(PaymentModeBE), paymentMode, NotifyingAction.Delete);
            }
            catch (Exception)
            {
            }
        }

        public void ReloadList()
        {
            GlobalVars.LoadListPaymentModes();
        }
    }
}
