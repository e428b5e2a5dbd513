/*
 * Binding that links a named widget member to a data member through the control's event binding.
 */
using Gtk;

namespace XRest.UI_Widget.Bindable.Types
{
    public class BindableEvent : BindableData
    {
        /// <summary>
        /// The propertyName argument is stored as ControlMember.
        /// </summary>
        public BindableEvent(string propertyName, string dataMember)
        {
            ControlMember = propertyName;
            DataMember = dataMember;
        }

        public string ControlMember { get; set; }

        public override void Bind(IBindingControl control, Widget widget)
        {
            control.BindWidgetEvent(widget, ControlMember, DataMember);
        }
    }
}
