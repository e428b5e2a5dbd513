/*
 * An empty model class with only a parameterless constructor.
 */
namespace RalnoRa.Model
{
    public class SpreadSheet
    {
        public SpreadSheet()
        {
        }
    }
}
