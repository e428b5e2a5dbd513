using RalnoRa.Utils;

namespace RalnoRa.Business.Brazil.OpenDelivery
{
	/// <summary>
	/// Service types a merchant offers on the platform; the name is what is sent as serviceType.
	/// </summary>
	public enum OpenDeliveryMerchantService
	{
		[EnumDisplayName("Entrega")]
		DELIVERY,
		[EnumDisplayName("Retirada")]
		TAKEOUT,
		[EnumDisplayName("Consumo no local")]
		INDOOR
	}
}
