using Gtk;
using XRest.UI_Widget.Bindable.WidgetSettings;

namespace XRest.UI_Widget.Bindable.WidgetGenerator
{
    /// <summary>Makes the Gtk widget that one kind of widget settings describes, bound to a window.</summary>
    public interface IWidgetGenerator
    {
        Widget Generate(BaseWidgetSettings settings);

        void BoundTo(IBindingControl bindingControl);

        void Dispose();
    }

    /// <summary>The containers a bindable window is built from.</summary>
    public enum ContainerType
    {
        Box,
        Frame,
        TabControl,
        Tab
    }
}
