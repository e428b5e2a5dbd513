/*
 * Delivery kinds under their integration names. unknown is the default value 0.
 */
namespace RalnoRa.Business.Brazil.PediZap
{
	public enum PediZapOrderDeliveryType
	{
		unknown,
		retirar_loja,
		custom,
		retirar_custom
	}
}
