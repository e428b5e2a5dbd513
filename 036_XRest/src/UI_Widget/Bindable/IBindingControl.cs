using System;
using System.Reflection;
using Widget = Gtk.Widget;
using RalnoRa.Framework;
using XRest.UI_Widget.Bindable.Types;

namespace XRest.UI_Widget.Bindable
{
    /// <summary>
    /// What the widget generators and bindings need of a bindable window (BindableWindow): its view model
    /// (DataContext), the ways to tie a widget to a view model property, the way back from the widget to the
    /// view model, and the window's size and sizing units.
    /// </summary>
    public interface IBindingControl
    {
        int WidthRequest { get; set; }

        int HeightRequest { get; set; }

        SizeUnits WidgetSizing { get; set; }

        BindableBase GetDataContext();

        dynamic GetPropertyValue(string propertyName);

        void BindWidgetProperty(Widget widget, string widgetBindProp, string dataBindProp);

        void BindWidgetProperty(Widget widget, PropertyInfo widgetPInfo, string dataBindProp);

        void BindWidgetPropertyWithFunc<TDataType, TWidgetPropType>(Widget widget, string widgetBindProp, string dataBindProp, Func<TDataType, TWidgetPropType> func);

        void BindWidgetPropertyWithFunc<TDataType, TWidgetPropType>(Widget widget, PropertyInfo widgetPInfo, string dataBindProp, Func<TDataType, TWidgetPropType> func);

        void BindWidgetWithAction<TWidgetType, TDataType>(Widget widget, string dataBindProp, Action<TWidgetType, TDataType> action);

        void BindWidgetEvent(Widget widget, string eventName, string bindTo);

        void PropagateUiChange(string vmProperty, object value);
    }
}
