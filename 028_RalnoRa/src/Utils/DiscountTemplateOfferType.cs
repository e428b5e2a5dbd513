/*
 * Offer kinds 0 to 2 with literal display strings. Discount is the default.
 */
namespace RalnoRa.Utils
{
	public enum DiscountTemplateOfferType
	{
		[EnumDisplayName ("Desconto")]
		Discount = 0,
		[EnumDisplayName ("Campanha")]
		Campaign = 1,
		[EnumDisplayName ("Pontos")]
		Points = 2
	}
}
