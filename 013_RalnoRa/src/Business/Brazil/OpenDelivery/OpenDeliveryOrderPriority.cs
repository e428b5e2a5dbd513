/*
 * Five priority levels: PRIORITY1 has value 0 and PRIORITY5 value 4.
 */
namespace RalnoRa.Business.Brazil.OpenDelivery
{
	public enum OpenDeliveryOrderPriority
	{
		PRIORITY1, PRIORITY2, PRIORITY3, PRIORITY4, PRIORITY5
	}
}
