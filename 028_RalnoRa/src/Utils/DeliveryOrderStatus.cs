namespace RalnoRa.Utils
{
	/// <summary>
	/// Order delivery stages. Nothing is 0.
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
		DeliveryMan = 8
	}
}
