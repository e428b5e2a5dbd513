using RalnoRa.Entities;

namespace RalnoRa.DataSync
{
    /// <summary>
    /// A kitchen order that reaches this terminal is passed on to the kitchen displays, with the
    /// operation it came with.
    /// </summary>
    public class MobileKitchenOrderInjector : ISyncInjector
    {
        public void Inject(SyncMessage message)
        {
            var order = message.Object as MobileKitchenOrder;
            if (order == null) return;

            if (message.Operation == SyncMessage.OperationType.Delete)
                MobileKitchenMessenger.OnDeleteKitchen(order);
            else if (message.Operation == SyncMessage.OperationType.Update)
                MobileKitchenMessenger.OnUpdateKitchen(order);
            else
                MobileKitchenMessenger.OnCreateKitchen(order);
        }
    }
}
