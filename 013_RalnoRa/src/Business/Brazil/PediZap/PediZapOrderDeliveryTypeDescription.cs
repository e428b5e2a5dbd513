/*
 * Lists the delivery types of a PediZap order; unknown is the default value.
 */
namespace RalnoRa.Business.Brazil.PediZap
{
	public enum PediZapOrderDeliveryTypeDescription
	{
		unknown,
		Motoboy
	}
}
