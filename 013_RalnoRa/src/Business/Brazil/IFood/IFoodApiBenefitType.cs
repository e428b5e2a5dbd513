namespace RalnoRa.Business.Brazil.IFood
{
	/// <summary>
	/// The comments give the matching names used by the external service.
	/// </summary>
	public enum IFoodApiBenefitType
	{
		// Unknown
		UNKNOWN,
		// FOR_CART
		CART,
		// FOR_DELIVERY_SERVICE
		DELIVERY_FEE,
		// FOR_ITEM
		ITEM,
		// FOR_PROGRESSIVE_DISCOUNT_ITEM
		PROGRESSIVE_DISCOUNT_ITEM,
		// ITEM_CUSTOMER
		ITEM_CUSTOMER
	}
}
