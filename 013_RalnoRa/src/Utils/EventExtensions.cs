using System;
using System.Reflection;
using System.ComponentModel;

namespace RalnoRa.Utils
{
    public static class EventExtensions
    {
        /// <summary>
        /// Remove all event handlers for the specified event, works with not only the controls.
        /// </summary>
        public static void ClearEventHandlers(this Object obj, string eventName)
        {
            // Only the declared type and its base types are searched, through non-public instance
            // and static fields.
            FieldInfo eventField = GetEventField(obj.GetType(), eventName);
            if (eventField == null) // event not found
                return;

            // A key field holds no handlers itself; they sit in the component's handler list under that key.
            if (!typeof(Delegate).IsAssignableFrom(eventField.FieldType))
            {
                PropertyInfo eventsProp = obj.GetType().GetProperty("Events", BindingFlags.NonPublic | BindingFlags.Instance);
                EventHandlerList events = eventsProp == null ? null : eventsProp.GetValue(obj, null) as EventHandlerList;
                if (events != null)
                    events[eventField.GetValue(obj)] = null;
                return;
            }

            // Setting the backing field to null drops every handler at once; nothing happens when
            // no field is found.
            eventField.SetValue(obj, null);
        }

        private static FieldInfo GetEventField(this Type type, String eventName)
        {
            FieldInfo field = null;
            while (type != null)
            {
                field = type.GetField(eventName, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Instance);
                // A field named exactly like the event counts only when its type is a delegate;
                // otherwise the key-field pattern is tried.
                if (field != null && (field.FieldType == typeof(MulticastDelegate) || field.FieldType.IsSubclassOf(typeof(MulticastDelegate))))
                    break; // field found

                // Pattern for " event EventHandler <mouseDown>"
                field = type.GetField("EVENT_" + eventName.ToUpper(), BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Instance);
                if (field != null)
                    break; // field found

                type = type.BaseType; // Try BaseType to see if it has the field
            }
            return field;
        }
    }
}
