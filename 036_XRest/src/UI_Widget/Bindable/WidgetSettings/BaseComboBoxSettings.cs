/*
 * Holds the combo box bindings: a collection member, a selected member and an optional display
 * member. The generators shown test for ComboBoxSettings, which does not derive from this class.
 */
namespace XRest.UI_Widget.Bindable.WidgetSettings
{
    public class BaseComboBoxSettings: BaseWidgetSettings
    {
        public string BindCollectionTo { get; set; }
        public string BindSelectedTo { get; set; }
        public string DisplayMember { get; set; }

        public BaseComboBoxSettings(string bindCollectionTo, string bindSelectedTo, string displayMember = "")
        {
            BindCollectionTo = bindCollectionTo;
            BindSelectedTo = bindSelectedTo;
            DisplayMember = displayMember;
        }
    }
}
