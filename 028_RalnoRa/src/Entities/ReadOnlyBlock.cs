/*
 * Holds a start offset and a length, neither of which is checked.
 */
namespace RalnoRa.Entities
{
	public class ReadOnlyBlock
	{
		public ReadOnlyBlock ()
		{
		}

		public int StartOffset { get; set; }

		public int Length { get; set; }
	}
}
