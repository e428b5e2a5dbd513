/*
 * Internal lists of the courier API's endpoints and request verbs.
 */
using System.Net.Http;
using RalnoRa.Entities;

namespace RalnoRa.Business.Glovo
{
	internal enum Endpoint
	{
		EstimatePrice,
		CreateOrder,
		CreateOrderReturn,
		CreateMultiplePickUpOrder, 
		CreateMultipleDropOffOrder,
		GetOrder,
		GetOrderTracking,
		GetOrderCourierContact,
		GetOrders,
		CancelOrder
	}
	/// <summary>
	/// Inside this namespace, this enum hides System.Net.Http.HttpMethod, which the using brings
	/// in.
	/// </summary>
	internal enum HttpMethod
	{
		None, GET, POST
	}
}
