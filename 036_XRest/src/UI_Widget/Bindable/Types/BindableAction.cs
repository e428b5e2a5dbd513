/*
 * Binding that pairs a data member with a typed callback that takes the widget and a data value.
 */
using System;

namespace XRest.UI_Widget.Bindable.Types
{
    public class BindableAction<TWidgetType, TDataType> : BindableData
    {
        public BindableAction(string dataMember, Action<TWidgetType, TDataType> action)
        {
            DataMember = dataMember;
            Action = action;
        }

        public Action<TWidgetType, TDataType> Action { get; set; }

        /// <summary>
        /// The callback is forwarded as is; the control decides when it runs.
        /// </summary>
        public override void Bind(IBindingControl control, Gtk.Widget widget)
        {
            control.BindWidgetWithAction(widget, DataMember, Action);
        }
    }
}
