namespace RalnoRa.Business.Brazil.OpenDelivery
{
	public enum OpenDeliveryCancellationMode
	{
		/// <summary>
		/// Tells whether the order may be cancelled without the operator.
		/// </summary>
		AUTO, // Order can be automatically cancelled
		MANUAL // Order must be manually cancelled
	}
}
