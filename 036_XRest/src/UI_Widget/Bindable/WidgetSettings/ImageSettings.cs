/*
 * Names the member holding the bitmap. The click member is optional and null by default.
 * UseAvailableSpace defaults to false.
 */
namespace XRest.UI_Widget.Bindable.WidgetSettings
{
    public class ImageSettings : BaseWidgetSettings
    {
        public string BindBitmapTo { get; set; }
        public string BindClickedTo { get; set; }
        public override bool UseAvailableSpace { get; set; }

        public ImageSettings(string bindBitmapTo, string bindClickedTo = null)
        {
            BindBitmapTo = bindBitmapTo;
            BindClickedTo = bindClickedTo;
        }
    }
}
