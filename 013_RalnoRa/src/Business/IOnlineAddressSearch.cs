/*
 * Looks up an address by postal code, wrapped in a function response.
 */
using RalnoRa.Entities;

namespace RalnoRa.Business
{
	public interface IOnlineAddressSearch
	{
		FunctionResponse<EntityAddress> GetAddressFromPostalCode(string postalCode);
	}
}
