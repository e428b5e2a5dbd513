/*
 * Order kinds. Unlike IFoodOrderType, there is no invalid member, so DELIVERY is 0.
 */
namespace RalnoRa.Business.Brazil.OpenDelivery
{
	public enum OpenDeliveryOrderType
	{
		DELIVERY,
		TAKEOUT,
		INDOOR
	}
}
