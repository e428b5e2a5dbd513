/*
 * Binding that links a widget property to a data member through a function that converts the data
 * type to the property's type.
 */
using System;

namespace XRest.UI_Widget.Bindable.Types
{
    public class BindablePropertyWithFunc<TDataType, TWidgetPropType> : BindableData
    {
        public BindablePropertyWithFunc(string controlMember, string dataMember, Func<TDataType, TWidgetPropType> conversionFunc)
        {
            ControlMember = controlMember;
            DataMember = dataMember;
            ConversionFunc = conversionFunc;
        }

        public string ControlMember { get; set; }

        public Func<TDataType, TWidgetPropType> ConversionFunc { get; set; }

        /// <summary>
        /// The conversion function is forwarded untouched, and the control decides when it is
        /// called.
        /// </summary>
        public override void Bind(IBindingControl control, Gtk.Widget widget)
        {
            control.BindWidgetPropertyWithFunc(widget, ControlMember, DataMember, ConversionFunc);
        }
    }
}
