/*
 * Delivery kinds for an order, each with a display name, valued 0 to 3.
 */
using RalnoRa.Utils;

namespace RalnoRa.Business.Brazil.AnotaAi
{
	public enum AnotaAiDeliveryType
	{
		[EnumDisplayName("Take away")]
		TAKE = 0,
		[EnumDisplayName("Delivery")]
		DELIVERY = 1,
		[EnumDisplayName("Local")]
		LOCAL = 2,
		[EnumDisplayName("Desconhecido")]
		UNKNOWN = 3
	}
}
