using RalnoRa.Utils;

namespace RalnoRa.Business.Brazil.OpenDelivery
{
	/// <summary>
	/// The events of the Open Delivery protocol, then the states the delivery screens add (timed out,
	/// rejected...). Members have no explicit values, so their order fixes their numbers; the names
	/// after Unknown are other names of earlier members.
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
		REFUND_FAILED,
		[EnumDisplayName("Tempo esgotado")]
		TIMEDOUT,
		[EnumDisplayName("Rejeitado")]
		REJECTED,
		[EnumDisplayName("Aceite")]
		TAKEN,
		[EnumDisplayName("Provável duplicado")]
		PROBABLE_DUPLICATE,
		[EnumDisplayName("Desconhecido")]
		Unknown,

		// The delivery screens name an order waiting for acceptance "placed".
		PLACED = CREATED,
		PLACED_NEW = CREATED,
		Created = CREATED,
		Confirmed = CONFIRMED,
		Cancelled = CANCELLED
	}
}
