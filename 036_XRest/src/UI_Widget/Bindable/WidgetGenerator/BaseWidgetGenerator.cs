/*
 * Base for all widget generators; it holds the binding control that subclasses read while building
 * widgets. BoundTo must run before Generate in any subclass that uses BindingControl.
 */
using Gtk;
using XRest.UI_Widget.Bindable.WidgetSettings;

namespace XRest.UI_Widget.Bindable.WidgetGenerator
{
    public abstract class BaseWidgetGenerator: IWidgetGenerator
    {
        public abstract Gtk.Widget Generate(BaseWidgetSettings settings);

        /// <summary>
        /// Set by BoundTo and cleared by Dispose, which drops only this reference.
        /// </summary>
        protected IBindingControl BindingControl;

        public void Dispose()
        {
            BindingControl = null;
        }

        public void BoundTo(IBindingControl bindingControl)
        {
            BindingControl = bindingControl;
        }
    }
}
