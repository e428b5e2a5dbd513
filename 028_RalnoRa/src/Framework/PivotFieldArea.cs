/*
 * Pivot field placement. The values 0 to 3 are explicit, so Column is the default.
 */
using RalnoRa.Utils;

namespace RalnoRa.Framework
{
	public enum PivotFieldArea
	{
		[EnumDisplayName (31906)]
		Column = 0,
		[EnumDisplayName (31907)]
		RowArea = 1,
		[EnumDisplayName (31908)]
		DataArea = 2,
		[EnumDisplayName (31909)]
		FilterArea = 3
	}
}
