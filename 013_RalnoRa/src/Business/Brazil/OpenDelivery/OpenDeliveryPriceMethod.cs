/*
 * How prices combine (sum, maximum or average), written to JSON as member names.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace RalnoRa.Business.Brazil.OpenDelivery
{
	[JsonConverter(typeof(StringEnumConverter))]
	public enum OpenDeliveryPriceMethod
	{
		SUM,
		MAX,
		AVG
	}
}
