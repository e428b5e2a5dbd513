using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace RalnoRa.Business.Brazil.OpenDelivery
{
	/// <summary>
	/// Serialised by name rather than by number, so renaming a member changes the JSON.
	/// </summary>
	[JsonConverter(typeof(StringEnumConverter))]
	public enum OpenDeliveryEntityStatus
	{
		AVAILABLE, // Entity is available
		UNAVAILABLE // Entity is not available
	}
}
