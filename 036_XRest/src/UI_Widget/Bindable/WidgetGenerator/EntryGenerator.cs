/*
 * Builds a typed text entry from EntrySettings, picking the entry's value type from the requested
 * format. It then sets up two-way binding: the model property named by BindTextTo feeds
 * StrongValue, and each Changed event sends StrongValue back through BindingControl. The password
 * format keeps the string type but hides the typed characters.
 */
using System;
using Gtk;
using XRest.UI_Widget.Bindable.WidgetSettings;

namespace XRest.UI_Widget.Bindable.WidgetGenerator;

internal class EntryGenerator : BaseWidgetGenerator
{
    /// <summary>
    /// Holds the last entry built by Generate. SetPasswordConfiguration reads it, so it must be
    /// assigned before that call.
    /// </summary>
    private EntryXD? _entryXD;

    public override Gtk.Widget Generate(BaseWidgetSettings settings)
    {
        if (settings is not EntrySettings entrySettings)
            throw new ArgumentNullException(nameof(settings));

        // Password has no arm of its own, so it falls to string like any unmapped format; for
        // example, Integer gives EntryXD<int>.
        var formatType = entrySettings.Format switch
        {
            EntryXD.FormatType.Integer => typeof(int),
            EntryXD.FormatType.Decimal => typeof(decimal),
            EntryXD.FormatType.Text => typeof(string),
            _ => typeof(string)
        };

        var genericEntryType = typeof(EntryXD<>).MakeGenericType(formatType);
        // Create is looked up as a generic static method, closed over the same type below, then
        // invoked with no arguments.
        var createMethod = genericEntryType.GetMethod("Create", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);

        if(createMethod == null) {
            throw new Exception("Couldn't find a Create method for the current Entry type");
        }

        var createTyped = createMethod.MakeGenericMethod(formatType);
        dynamic entry = createTyped.Invoke(null, null);

        _entryXD = (EntryXD)entry;

        if (entrySettings.Format == EntryXD.FormatType.Password)
        {
            SetPasswordConfiguration();
        }
        PositioningHelper.SetHorizontalAlignment(entrySettings, entry);
        _entryXD.MaxLength = entrySettings.MaxLength;

        BindingControl.BindWidgetProperty(entry, "StrongValue", entrySettings.BindTextTo);

        var changedEvent = entry.GetType().GetEvent("Changed");
        var handlerRegister = changedEvent.EventHandlerType;
        // Reads StrongValue by reflection each time the event fires, so the value sent reflects
        // the entry after the change.
        Action<object, object> method = (_, _) =>
            BindingControl.PropagateUiChange(entrySettings.BindTextTo, genericEntryType.GetProperty("StrongValue")?.GetValue(entry));
        // Rebuilds the lambda as the event's own delegate type, since a plain Action cannot be
        // added to it.
        Delegate eventHandlerDelegate = Delegate.CreateDelegate(handlerRegister, method.Target, method.Method);
        changedEvent.GetAddMethod().Invoke(entry, new object[] { eventHandlerDelegate });

        WidgetHandlers.Register(entry, "Changed", BindingControl);

        return (Gtk.Widget)entry;
    }

    private void SetPasswordConfiguration()
    {
        _entryXD.InvisibleChar = '●';
        _entryXD.Visibility = false;
    }
}
