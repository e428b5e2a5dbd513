using RalnoRa.Utils;

namespace RalnoRa.Business.Brazil.OpenDelivery
{
	/// <summary>
	/// Members have no explicit values, so their order fixes their numbers.
	/// </summary>
	public enum OpenDeliveryOrderEvents
	{
		[EnumDisplayName("Criado")]
		CREATED,
		[EnumDisplayName("Confirmado")]
		CONFIRMED,
		[EnumDisplayName("Despachado")]
		DISPATCHED,
		[EnumDisplayName("Pronto para retirada")]
		READY_FOR_PICKUP,
		[EnumDisplayName("Retirado")]
		PICKED_UP,
		[EnumDisplayName("Entregue")]
		DELIVERED,
		[EnumDisplayName("Concluído")]
		CONCLUDED,
		[EnumDisplayName("Cancelamento solicitado")]
		CANCELLATION_REQUESTED,
		[EnumDisplayName("Cancelado")]
		CANCELLED,
		[EnumDisplayName("Reembolso solicitado")]
		USER_REFUND_REQUEST,
		[EnumDisplayName("Reembolsado")]
		REFUNDED,
		[EnumDisplayName("Falha no reembolso")]
		REFUND_FAILED
	}
}
