/*
 * Nine positions numbered 1 to 9, row by row from the top. Center and MiddleCenter both equal
 * CenterCenter, which is 5.
 */
namespace RalnoRa.Utils
{
	public enum ButtonContentAlignment
	{
		TopLeft = 1,
		TopCenter = 2,
		TopRight = 3,
		CenterLeft = 4,
		CenterCenter = 5,
		CenterRight = 6,
		BottomLeft = 7,
		BottomCenter = 8,
		BottomRight = 9,
		Center = CenterCenter,
		MiddleCenter = CenterCenter
	}
}
