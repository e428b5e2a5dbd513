/*
 * Holds a checked flag paired with a description, with no logic.
 */
namespace RalnoRa.Entities
{
    public class CheckHelper
    {
        public CheckHelper()
        {
        }

        public bool IsChecked { get; set; }
        public string Description { get; set; }
    }
}
