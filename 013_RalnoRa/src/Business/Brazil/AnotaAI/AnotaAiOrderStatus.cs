/*
 * Order states numbered 0 to 8, each with a display name. The last three members reuse earlier
 * values; for example, Canceled equals CANCELLED (4). Because of that, a switch statement cannot
 * hold case labels for both names of one value.
 */
using RalnoRa.Utils;

namespace RalnoRa.Business.Brazil.AnotaAi
{
	public enum AnotaAiOrderStatus
	{
		[EnumDisplayName("Em análise")]
		INANALYSIS = 0,
		[EnumDisplayName("Em produção")]
		INPRODUCTION = 1,
		[EnumDisplayName("Pronto")]
		READY = 2,
		[EnumDisplayName("Finalizado")]
		FINISHED = 3,
		[EnumDisplayName("Cancelado")]
		CANCELLED = 4,
		[EnumDisplayName("Negado")]
		DENIED = 5,
		[EnumDisplayName("Requisição de cancelamento")]
		REQUESTTOCANCELORDER = 6,
		[EnumDisplayName("Desconhecido")]
		UNKNOWN = 7,
		[EnumDisplayName("Tempo esgotado")]
		Timeout = 8,

		// The delivery screen's names of the same states.
		WaitingConfirmation = INANALYSIS,
		Canceled = CANCELLED,
		CancellationRequested = REQUESTTOCANCELORDER
	}
}
