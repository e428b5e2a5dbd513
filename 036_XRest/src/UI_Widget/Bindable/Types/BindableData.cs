/*
 * Base for binding descriptions: each names a data member and attaches itself to a control through
 * Bind.
 */
using Gtk;

namespace XRest.UI_Widget.Bindable.Types
{
    public abstract class BindableData
    {
        public abstract void Bind(IBindingControl control, Widget widget);

        public string DataMember { get; set; }
    }
}
