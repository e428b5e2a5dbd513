/*
 * Where an order came from, valued 0 to 3 in declaration order.
 */
namespace RalnoRa.Business.Brazil.OpenDelivery
{
	public enum OpenDeliveryOrderOriginType
	{
		MARKETPLACE,
		STOREFRONT,
		INTERNAL,
		EXTERNAL
	}
}
