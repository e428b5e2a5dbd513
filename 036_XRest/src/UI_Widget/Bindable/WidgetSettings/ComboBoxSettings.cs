/*
 * Gives ComboBoxGenerator and ComboBox3Generator their collection, selected-item and display
 * member names. With the default "" display member, items are shown through ToString.
 */
namespace XRest.UI_Widget.Bindable.WidgetSettings
{
    public class ComboBoxSettings: BaseWidgetSettings
    {
        public string BindCollectionTo { get; set; }
        public string BindSelectedTo { get; set; }
        public string DisplayMember { get; set; }

        public ComboBoxSettings(string bindCollectionTo, string bindSelectedTo, string displayMember="")
        {
            BindCollectionTo = bindCollectionTo;
            BindSelectedTo = bindSelectedTo;
            DisplayMember = displayMember;
        }
    }
}
