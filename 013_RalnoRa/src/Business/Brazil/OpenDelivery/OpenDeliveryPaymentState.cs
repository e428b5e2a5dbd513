/*
 * Whether an order's payment was made in advance or is still pending.
 */
namespace RalnoRa.Business.Brazil.OpenDelivery
{
	public enum OpenDeliveryPaymentState
	{
		PREPAID, PENDING
	}
}
