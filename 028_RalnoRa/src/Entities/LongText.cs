/*
 * Class with only an empty constructor; it carries no data or behavior.
 */
namespace RalnoRa.Entities
{
	public class LongText
	{
		public LongText()
		{
		}
	}
}
