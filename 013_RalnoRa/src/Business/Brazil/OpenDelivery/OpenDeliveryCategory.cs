/*
 * Store categories (food, grocery, drugstore, pet store), valued 0 to 3.
 */
namespace RalnoRa.Business.Brazil.OpenDelivery
{
	public enum OpenDeliveryCategory
	{
		FOOD,
		GROCERY,
		DRUGSTORE,
		PETSTORE
	}
}
