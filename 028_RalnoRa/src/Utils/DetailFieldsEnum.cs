/*
 * Line amount fields 0 to 4, each with a display name. Quantity is 0, the default.
 */
namespace RalnoRa.Utils
{
	//No need to be type converter
    public enum DetailFieldsEnum
	{
		[EnumDisplayName (36926)]
		Quantity = 0,
		[EnumDisplayName (36927)]
		TaxIncludedPrice = 1,
		[EnumDisplayName (36928)]
		TaxIncludedAmount = 2,
		[EnumDisplayName (36929)]
		NetPrice = 3,
		[EnumDisplayName (36930)]
		NetAmount = 4
	}
}
