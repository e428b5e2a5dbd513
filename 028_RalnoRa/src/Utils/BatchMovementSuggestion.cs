/*
 * Batch pick orders numbered 1 to 4, so 0 has no member.
 */
using System.ComponentModel;

namespace RalnoRa.Utils
{
    [TypeConverter(typeof(EnumTypeConverter))]
    public enum BatchMovementSuggestion {
		FIFO = 1,
		LIFO = 2,
		FEFO = 3,
		LEFO = 4
	}
}
