/*
 * A mutable holder for one selectable choice: an integer id, a text and whether it is currently
 * selected.
 */
namespace RalnoRa.Framework
{
    public class MessageMultipleOption
    {
        public MessageMultipleOption(int id, bool selected, string option)
        {
            Id = id;
            Selected = selected;
            Option = option;
        }

        public int Id { get; set; }
        public bool Selected { get; set; }
        public string Option { get; set; }
    }
}
