/*
 * Builds a GTK box from BoxSettings: an HBox for horizontal orientation and a VBox for any other
 * value, copying only Spacing. A null or differently typed settings object raises
 * ArgumentNullException. BindingControl is never read, so BoundTo is not needed here.
 */
using Gtk;
using XRest.UI_Widget.Bindable.WidgetSettings;

namespace XRest.UI_Widget.Bindable.WidgetGenerator
{
    public class BoxGenerator : BaseWidgetGenerator
    {
        public override Widget Generate(BaseWidgetSettings settings)
        {
            if (!(settings is BoxSettings boxSettings))
            {
                throw new System.ArgumentNullException("settings");
            }

            Box box;

            if(boxSettings.Orientation == ContentOrientation.Horizontal)
            {
                box = new HBox();
            }else
            {
                box = new VBox();
            }

            box.Spacing = boxSettings.Spacing;

            return box;
        }
    }
}
