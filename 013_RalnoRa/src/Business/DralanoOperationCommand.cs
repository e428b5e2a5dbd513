/*
 * Runs an accept, reject or discard action on an AirMenu order stored in the online orders log,
 * found by the operation id given at construction. Execute reads the stored order-details JSON,
 * turns it into an Order and passes it to DeliveryExtenderManager.
 */
using System;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Entities.AirMenu;
using RalnoRa.Framework;
using RalnoRa.Utils;
using Newtonsoft.Json;

namespace RalnoRa.Business
{
    public class DralanoOperationCommand : ICommand<DralanoOperationType>
    {
        private string _operationId;
        public DralanoOperationCommand(string operationId)
        {
            this._operationId = operationId;
        }
        public void Execute(DralanoOperationType parameter)
        {
            try
            {
                // Any exception while loading, deserializing or dispatching is written to the log
                // and not rethrown, so callers see no error; enum values without a case do
                // nothing.
                OnlineOrdersLogProvider onlineOrders = new OnlineOrdersLogProvider(Data.Db.CurrentDatabase.Clone());
                var orderBase = onlineOrders.Select("AirMenu", this._operationId);
                IDeliveryOrder delOrder = (Order)JsonConvert.DeserializeObject(orderBase.OrderDetails, typeof(Order));

                switch (parameter)
                {
                    case DralanoOperationType.Accept:
                        DeliveryExtenderManager.AcceptOrder(delOrder, false);
                        break;
                    case DralanoOperationType.Reject:
                        DeliveryExtenderManager.RejectOrder(delOrder, true);
                        break;
                    case DralanoOperationType.Discard:
                        DeliveryExtenderManager.DiscardOrder(delOrder);
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// CanExecute is always true, and CanExecuteChanged is never raised in this class.
        /// </summary>
        public bool CanExecute(DralanoOperationType parameter) => true;

        public event EventHandler CanExecuteChanged;
    }
}
