/*
 * The kind of entity an address belongs to. Customer is 0, the default.
 */
namespace RalnoRa.Utils
{
	public enum AddressEntityType
	{
		Customer = 0,
		Supplier = 1
	}
}
