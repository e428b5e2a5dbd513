/*
 * Builds a grid view bound to three data-context properties: a collection shown as rows, a
 * selected item and column info. The grid's generic type argument is the selected property's
 * declared type, found by reflection on the data context. The grid is therefore created, bound and
 * wired entirely through reflection. Selection changes are pushed back to the selected property,
 * and the height defaults to 150.
 */
using System;
using System.Collections;
using System.Reflection;
using Gtk;
using XRest.UI_Widget.Bindable.WidgetSettings;

namespace XRest.UI_Widget.Bindable.WidgetGenerator;
internal class GridViewGenerator : BaseWidgetGenerator
{
    public override Gtk.Widget Generate(BaseWidgetSettings settings)
    {
        if (settings is not GridViewSettings gridSettings)
            throw new ArgumentNullException(nameof(settings));

        var gridView = GenerateBoundGridView(BindingControl, gridSettings.BindCollectionTo, gridSettings.BindSelectedTo, gridSettings.BindColumnsTo);

        PositioningHelper.SetHeight(BindingControl, gridSettings, gridView, 150);

        return gridView;
    }

    /// <summary>
    /// Both type lookups give null when a name matches no public property of the data context, and
    /// that ends in a NullReferenceException below.
    /// </summary>
    private static XDctrGridView GenerateBoundGridView(IBindingControl bindingControl, string dataPropCollectionName, string dataPropSelectedName, string dataPropColumnsName)
    {
        Type? dataPropSelectedType = bindingControl.GetDataContext().GetType()
                                                            .GetProperty(dataPropSelectedName)?.PropertyType;
        Type? dataPropCollectionType = bindingControl.GetDataContext().GetType()
                                                            .GetProperty(dataPropCollectionName)?.PropertyType;
        IEnumerable source = bindingControl.GetPropertyValue(dataPropCollectionName);
        object columnInfo = bindingControl.GetPropertyValue(dataPropColumnsName);

        if (dataPropSelectedType == null || dataPropCollectionType == null)
        {
            throw new NullReferenceException("Could not obtain the required property types for binding.");
        }

        Type grdGenType = typeof(XDctrGridView<>);
        Type[] typeArgs = new Type[] { dataPropSelectedType };
        Type grdTyped = grdGenType.MakeGenericType(typeArgs);
        // The constructor arguments are the source collection, null, the column info and two false
        // flags, matched by position to an XDctrGridView<T> constructor.
        object grd = Activator.CreateInstance(grdTyped, source, null, columnInfo, false, false);

        //  Set binding from grid to view
        PropertyInfo? gridSelectedItemInfo = grd.GetType().GetProperty("SelectedItem", dataPropSelectedType);
        // GetProperty with a return type picks the grid property whose type matches the bound
        // model property, so each binding joins two properties of the same type.
        PropertyInfo? bindableSource = grd.GetType().GetProperty("BindableSource", dataPropCollectionType);
        bindingControl.BindWidgetProperty((Gtk.Widget)grd, gridSelectedItemInfo, dataPropSelectedName);
        bindingControl.BindWidgetProperty((Gtk.Widget)grd, bindableSource, dataPropCollectionName);

        //  Set the event from gtk grid to call the data binding object
        var eventSelected = grd.GetType().GetEvent("SelectedItemChanged");
        Type eventTypeSel = eventSelected.EventHandlerType;
        // Skips propagation when the grid has no SelectedItem property of the selected type.
        Action<object, object> selectedHandler = (_, _) =>
        {
            if (gridSelectedItemInfo is not null)
            {
                bindingControl.PropagateUiChange(dataPropSelectedName, gridSelectedItemInfo.GetValue(grd));
            }
        };

        // Converts the lambda to the event's declared handler type so it can be passed to the
        // event's add accessor.
        Delegate selEventHandlerDelegate = Delegate.CreateDelegate(eventTypeSel, selectedHandler.Target, selectedHandler.Method);
        var changeEventSel = eventSelected.GetAddMethod();
        changeEventSel.Invoke(grd, new object[] { selEventHandlerDelegate });

        WidgetHandlers.Register((Gtk.Widget)grd, "SelectedItemChanged", bindingControl);

        return (XDctrGridView)grd;
    }
}
