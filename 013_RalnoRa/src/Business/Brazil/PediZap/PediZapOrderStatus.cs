/*
 * Order states with display names, running from Cancelamento at -1 to Rejected at 8. An unset
 * field is therefore 0 (Desconhecido), not the cancellation state.
 */
using RalnoRa.Utils;

namespace RalnoRa.Business.Brazil.PediZap
{
    public enum PediZapOrderStatus
	{
		[EnumDisplayName("Cancelamento")]
		Cancelamento = -1,
		[EnumDisplayName("Desconhecido")]
		Desconhecido = 0,
		[EnumDisplayName("Aberto")]
		Aberto = 1,
		[EnumDisplayName("Confirmado")]
		Confirmado = 2,
		[EnumDisplayName("Cancelado")]
		Cancelado = 3,
		[EnumDisplayName("Em preparo")]
		Pendente = 4,
		[EnumDisplayName("Saiu para Entrega")]
		Postado = 5,
		[EnumDisplayName("Finalizado")]
		Finalizado = 6,
		[EnumDisplayName("Carrinho")]
		Carrinho = 7,
		[EnumDisplayName("Rejeitado")]
		Rejected = 8,

		// The delivery screen's names of the same states: an open order waits for acceptance.
		Wait = Aberto,
		/// <summary>
		/// These aliases reuse earlier values, so Accepted equals Confirmado (2) and
		/// CancelFromError equals Cancelamento (-1).
		/// </summary>
		Accepted = Confirmado,
		Cancel = Cancelado,
		CancelFromError = Cancelamento,
		Delivered = Finalizado
	}
}
