/*
 * When an order is fulfilled: instantly, at a scheduled time, or on demand.
 */
namespace RalnoRa.Business.Brazil.OpenDelivery
{
	public enum OpenDeliveryOrderTiming
	{
		INSTANT,
		SCHEDULED,
		ONDEMAND
	}
}
