/*
 * Values 0 to 4. Only the first three members carry display names.
 */
namespace RalnoRa.Utils
{
    public enum CompositeDetailType
	{
		[EnumDisplayName (39607)]
		Item = 0,		
		[EnumDisplayName (39398)]
		ItemGroup = 1,		
		[EnumDisplayName (39349)]
		ItemCategory = 2,
		Fixed = 3,
		Variable = 4
		
	}
}
