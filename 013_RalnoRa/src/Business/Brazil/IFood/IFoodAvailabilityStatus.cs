namespace RalnoRa.Business.Brazil.IFood
{
	public enum IFoodAvailabilityStatus
	{
		// Filtering out items on condition that the availability status is AVAILABLE.
		AVAILABLE,
		// Filtering out items on condition that the availability status is UNAVAILABLE.
		UNAVAILABLE
	}
}
