/*
 * Names three data context members for a grid: the row collection, the selected row and the
 * columns definition.
 */
namespace XRest.UI_Widget.Bindable.WidgetSettings
{ 
    public class GridViewSettings : BaseWidgetSettings
    {
        public string BindCollectionTo { get; set; }
        public string BindSelectedTo { get; set; }
        public string BindColumnsTo { get; set; }

        public GridViewSettings(string bindCollectionTo, string bindSelectedTo, string bindColumnsTo)
        {
            BindCollectionTo = bindCollectionTo;
            BindSelectedTo = bindSelectedTo;
            BindColumnsTo = bindColumnsTo;
        }
    }
}
