using RalnoRa.Entities;

namespace RalnoRa.Business
{
    /// <summary>
    /// A delivery platform connection (AirMenu, iFood, ...): it polls the platform for orders, hands
    /// them to DeliveryExtenderManager and answers the platform for what is done with them.
    /// </summary>
    public interface IDeliveryExtender
    {
        void PlayAlert();

        void StopAlert();

        void StartPooling();

        void StopService();

        void GetNewOrders();

        bool Confirmation(string orderId, bool autoAccept = false);

        bool ReadyToDeliver(string orderId);

        bool Dispatch(string orderId);

        bool DeliveryConfirmed(string orderId);

        bool RequestCancellation(string orderId, Reason reason);

        DeliveryOrderRedirect RedirectTo(string orderId);

        OnlineOrderConfirmationInfo GetAsConfirmationInfo(IDeliveryOrder order);

        string GetOrderJSon(IDeliveryOrder order);

        IDeliveryOrder GetOrderFromJSon(string jsonOrder);
    }
}
