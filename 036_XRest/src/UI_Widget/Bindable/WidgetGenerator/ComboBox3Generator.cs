/*
 * Builds a generic ComboBox3<T> whose T is found only at run time. It reflects on the data context
 * for the property types named by BindCollectionTo and BindSelectedTo. It then binds the combo's
 * Collection and Selected properties to them. The combo's Changed event is hooked through
 * reflection so that the current Selected value is pushed back to the model.
 */
using Gtk;
using System;
using System.Reflection;
using XRest.UI_Widget.Bindable.WidgetSettings;

namespace XRest.UI_Widget.Bindable.WidgetGenerator
{
    class ComboBox3Generator : BaseWidgetGenerator
    {
        public override Widget Generate(BaseWidgetSettings settings)
        {
            if (!(settings is ComboBoxSettings comboSettings))
            {
                throw new ArgumentNullException("settings");
            }
            // The type lookups use the data context's runtime type. A missing property name yields
            // null.
            var viewModelCollectionType = BindingControl.GetDataContext().GetType().GetProperty(comboSettings.BindCollectionTo)?.PropertyType;
            var viewModelSelectedItemType = BindingControl.GetDataContext().GetType().GetProperty(comboSettings.BindSelectedTo)?.PropertyType;

            // For example, a view model with a Customer SelectedCustomer property produces
            // ComboBox3<Customer>.
            var comboGenericType = typeof(ComboBox3<>).MakeGenericType(new Type[]
            {
                viewModelSelectedItemType
            });

            // DisplayMember is passed as the single constructor argument.
            var comboInstance = Activator.CreateInstance(comboGenericType, comboSettings.DisplayMember);
            
            if (viewModelSelectedItemType == null || viewModelCollectionType == null) {
                throw new NullReferenceException("Could not obtain the required property types for binding.");
            }

            // GetProperty with a return type matches only when the combo's property type equals
            // the view model's type exactly. Otherwise it gives null.
            var collectionPropertyInfo = comboInstance.GetType().GetProperty("Collection", viewModelCollectionType);
            var comboSelectedItemInfo = comboInstance.GetType().GetProperty("Selected", viewModelSelectedItemType   );

            BindingControl.BindWidgetProperty((Widget)comboInstance, collectionPropertyInfo, comboSettings.BindCollectionTo);
            BindingControl.BindWidgetProperty((Widget)comboInstance, comboSelectedItemInfo, comboSettings.BindSelectedTo);

            var changedEventInfo = comboInstance.GetType().GetEvent("Changed");
            var eventHandlerType = changedEventInfo.EventHandlerType;
            // The event is reached through reflection because its handler type depends on T. A
            // loosely typed action is adapted to that type.
            Action<object, object> dataPropagationHandlerAction = (o, o2) =>
            {
                if (comboSelectedItemInfo != null)
                {
                    BindingControl.PropagateUiChange(comboSettings.BindSelectedTo, comboSelectedItemInfo.GetValue(comboInstance));
                }
            };

            // CreateDelegate binds the lambda's closure and method to the event's handler type.
            // This needs the handler's signature to be compatible with (object, object).
            var action = Delegate.CreateDelegate(eventHandlerType, dataPropagationHandlerAction.Target, dataPropagationHandlerAction.Method);

            var addMethod = changedEventInfo.GetAddMethod();
            object[] parameters = { action };
            addMethod.Invoke(comboInstance, parameters);
            WidgetHandlers.Register((Widget)comboInstance, "Changed", BindingControl);
            return (Widget)comboInstance;
        }
    }
}
