/*
 * Abstract container whose constructor passes itself to every supplied binding, so each binding
 * attaches to the control before any subclass constructor adds content.
 */
using XRest.UI_Widget.Bindable.Types;
using Gtk;

namespace XRest.UI_Widget.Bindable.Custom
{
    public abstract class BindableWidget : BinContainer
    {
        protected BindableWidget(IBindingControl control, BindableData[] bindings)
        {
            foreach (BindableData binding in bindings)
            {
                binding.Bind(control, this);
            }
        }
    }
}
