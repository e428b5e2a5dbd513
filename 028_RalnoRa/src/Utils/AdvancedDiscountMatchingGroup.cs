/*
 * A Flags enum, so Line and Document combine: Line | Document is 3.
 */
using System;

namespace RalnoRa.Utils
{
	[Flags]
	public enum AdvancedDiscountMatchingGroup
	{
		Line = 0x01,
		Document = 0x02
	}
}
