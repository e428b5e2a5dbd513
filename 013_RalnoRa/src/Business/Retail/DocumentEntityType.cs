namespace RalnoRa.Business.Retail
{
	/// <summary>
	/// Defines the entity type of an <see cref="ItemDocument"/>.
	/// </summary>
	public enum DocumentEntityType
	{
		/// <summary>
		/// Customer is 0, so the default value means customer.
		/// </summary>
		Customer = 0,
		Supplier = 1
	}
}
