using System;

namespace RalnoRa.Business
{
	/// <summary>
	/// Common interface async delivery orders
	/// </summary>
	public interface IDeliveryOrder
	{
		/// <summary>
		/// Identifies the order among the others delivered to the point of sale.
		/// </summary>
		string Id { get; }

		string DeliveryType { get; }

		string DeliveryExtenderId { get; }

		DateTime OrderDate { get; }

		DateTime DeliveryDate { get; }
	}
}
