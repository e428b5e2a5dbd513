namespace RalnoRa.Business.Brazil.OpenDelivery
{
	public enum OpenDeliveryDiscountType
	{
		MERCHANT, MARKETPLACE, CHAIN
	}
}
