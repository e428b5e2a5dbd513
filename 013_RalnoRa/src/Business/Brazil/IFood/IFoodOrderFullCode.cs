namespace RalnoRa.Business.Brazil.IFood
{
	/// <summary>
	/// Members have no explicit values, so inserting one in the middle renumbers every member after
	/// it.
	/// </summary>
	public enum IFoodOrderFullCode
	{
		// Unknown or the merchant has set a duplicated order code
		INVALID,
		// The merchant has successfully placed a valid IFood order
		PLACED,
		// The order was successfully cancelled by the merchant
		CANCELLED,
		// Cancellation requested to the merchant
		CANCELLATION_REQUESTED,
		// Merchant has confirmed the order
		CONFIRMED,
		READY_TO_PICKUP,
		DISPATCHED,
		// The merchant has concluded the order
		CONCLUDED,
		// Delivery failed and returning to origin
		DELIVERY_RETURNING_TO_ORIGIN,
		DELIVERY_RETURN_CODE_REQUESTED,
		// Delivery returned to origin
		DELIVERY_RETURNED_TO_ORIGIN,
		// Pickup code received and is valid
		DELIVERY_PICKUP_CODE_VALIDATION_SUCCESS,
		// The merchant accepted the customer's cancellation request
		CANCELLATION_ACCEPTING,
		// The merchant rejected the order
		ORDER_REJECTED,
		// The order is scheduled for later
		ORDER_TO_BE_POSTPONED,
		ORDER_DELIVERED = CONCLUDED
	}
}
