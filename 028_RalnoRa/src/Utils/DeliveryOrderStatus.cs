namespace RalnoRa.Utils
{
	/// <summary>
	/// Order delivery stages. Nothing is 0. The delivery screen names the same stages by the step of
	/// an order: received in the kitchen, checked (ready), on transit, fully delivered, finished;
	/// its filter buttons use the upper-case names. The online-payment stages come after.
	/// </summary>
	public enum DeliveryOrderStatus
	{
		Nothing = 0,
		OnProduction = 1,
		ReadyToDelivery = 2,
		OnDelivery = 3,
		ReadyToClose = 4,
		Closed = 5,
		Canceled = 6,
		TakeAway = 7,
		DeliveryMan = 8,
		Change = 9,
		PaidAccepted = 10,
		PaidError = 11,
		PaymentReRequest = 12,
		Rider = 13,
		Billed = 14,
		All = -1,

		New = Nothing,
		Received = OnProduction,
		Empty = OnProduction,
		CREATED = OnProduction,
		ON_PRODUCTION = OnProduction,
		KitchenChecked = ReadyToDelivery,
		InProgress = ReadyToDelivery,
		CONFIRMED = ReadyToDelivery,
		READY_TO_DELIVERY = ReadyToDelivery,
		OnTransit = OnDelivery,
		Sent = OnDelivery,
		NotDelivered = OnDelivery,
		ON_DELIVERY = OnDelivery,
		FullDelivered = ReadyToClose,
		Delivered = ReadyToClose,
		ToCloseCashier = ReadyToClose,
		READY_TO_CLOSE = ReadyToClose,
		Finished = Closed,
		CLOSED = Closed,
		Cancel = Canceled,
		Cancelled = Canceled,
		CANCEL = Canceled,
		WAITING = TakeAway,
		TAKEAWAY_READY = TakeAway,
		ReadyToPickup = TakeAway,
		DeliverSelected = TakeAway,
		SESSION_PICK = DeliveryMan,
		Delivery = DeliveryMan,
		Wollen = DeliveryMan
	}
}
