using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace RalnoRa.Business.Brazil.OpenDelivery
{
	[JsonConverter(typeof(StringEnumConverter))]
	public enum OpenDeliveryMerchantStatus
	{
		AVAILABLE, // Store is available
		UNAVAILABLE // Store is not available
	}
}
