/*
 * Binding that links a named widget property to a data member, leaving the actual wiring to the
 * control's property binding.
 */
using Gtk;

namespace XRest.UI_Widget.Bindable.Types
{
    public class BindableProperty : BindableData
    {
        /// <summary>
        /// The propertyName argument is stored as ControlMember.
        /// </summary>
        public BindableProperty(string propertyName, string dataMember)
        {
            ControlMember = propertyName;
            DataMember = dataMember;
        }

        public string ControlMember { get; set; }

        public override void Bind(IBindingControl control, Widget widget)
        {
            control.BindWidgetProperty(widget, ControlMember, DataMember);
        }
    }
}
