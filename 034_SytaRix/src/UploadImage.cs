/*
 * Color is 1 and Icon follows as 2, so 0 matches no member.
 */
namespace SytaRix
{
	public enum UploadImage
	{
		Color = 1,
		Icon
	}
}
