/*
 * Keeps widget properties in step with a view model of type T inside a GTK dialog. The bind
 * methods record, per view-model property name, a widget with a compiled setter (optionally with a
 * converter func) or a widget with a custom action. When the view model raises PropertyChanged,
 * each matching entry is given the property's current value, read through a cached compiled
 * getter. PropagateUiChange goes the other way, writing values into the view model through cached
 * compiled setters. DataContext must be assigned before any bind call, since every existence check
 * reflects on it; Close clears all registries, unsubscribes and disposes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Gtk;
using RalnoRa.Framework;
using RalnoRa.Utils;
using XRest.UI_Widget.Bindable.Types;
using Widget = Gtk.Widget;

namespace XRest.UI_Widget.Bindable
{
    public abstract class BindableWindow<T> : Dialog, IBindingControl, RalnoRa.Utils.ISimpleView
        where T : RalnoRa.Framework.BindableBase
    {
        private T _dataContext;
        private readonly object _boundWidgetsLock = new object();
        /// <summary>
        /// Keyed by view-model property name; each entry pairs a widget with a compiled setter
        /// taking (widget, object). The sorted key order is the order InvokeAll refreshes them in.
        /// </summary>
        private readonly SortedDictionary<string, ConcurrentBag<Tuple<Widget, Delegate>>> _boundWidgets = new SortedDictionary<string, ConcurrentBag<Tuple<Widget, Delegate>>>();
        private readonly object _boundWidgetsWithActionLock = new object();
        /// <summary>
        /// Item1 is the widget, Item2 the caller's Action&lt;TWidgetType, TDataType&gt; stored as
        /// object and invoked through dynamic.
        /// </summary>
        private readonly SortedDictionary<string, ConcurrentBag<Tuple<object, object>>> _boundWidgetsWithAction = new SortedDictionary<string, ConcurrentBag<Tuple<object, object>>>();
        private readonly object _boundWidgetsWithFuncLock = new object();
        /// <summary>
        /// Item3 holds the converter Func&lt;TDataType, TWidgetPropType&gt;, applied to the
        /// view-model value before the widget setter runs.
        /// </summary>
        private readonly SortedDictionary<string, ConcurrentBag<Tuple<Widget, Delegate, object>>> _boundWidgetsWithFunc = new SortedDictionary<string, ConcurrentBag<Tuple<Widget, Delegate, object>>>();
        private readonly object _gettersLock = new object();
        /// <summary>
        /// Compiled view-model getters, built lazily per property name by GetPropertyValue.
        /// </summary>
        private readonly SortedDictionary<string, Func<T, object>> _getters = new SortedDictionary<string, Func<T, object>>();
        private readonly object _settersLock = new object();
        /// <summary>
        /// Compiled view-model setters used by PropagateUiChange, cached per property name.
        /// </summary>
        private readonly SortedDictionary<string, Action<T, object>> _setters = new SortedDictionary<string, Action<T, object>>();


        protected BindableWindow()
        {
            // Realize and unrealize keep WidgetUtil's window stack aligned with this dialog.
            Realized += BindableWindow_Realized;
            Unrealized += BindableWindow_Unrealized;
        }
        
        public T DataContext
        {
            get => _dataContext;
            set
            {
                _dataContext = value;
                // The handler is attached at once, so assigning null throws here.
                _dataContext.PropertyChanged += DataContext_PropertyChanged;
            }
        }
        public SizeUnits WidgetSizing { get; set; }
        public BindableBase GetDataContext()
        {
            return _dataContext;
        }
        public void BindWidgetProperty(Widget widget, string widgetBindProp, string dataBindProp)
        {
            // Binding is silently skipped when the view model or the widget lacks the named
            // property.
            if (!DataPropertyExists(dataBindProp)) return;
            var propertyInfo = widget.GetType().GetProperty(widgetBindProp);
            if (propertyInfo == null) return;
            BindWidgetProperty(widget,propertyInfo, dataBindProp);
        }

        public void BindWidgetProperty(Widget widget,  PropertyInfo widgetPInfo, string dataBindProp)
        {
            if (!DataPropertyExists(dataBindProp)) return;
            if (widgetPInfo == null) return;
            lock (_boundWidgetsLock)
            {
                if (_boundWidgets.ContainsKey(dataBindProp))
                {
                    // exists is true only when this widget has no entry yet, so binding the same
                    // widget to the same view-model property twice keeps the first entry, even for
                    // a different widget property.
                    var exists = _boundWidgets[dataBindProp].All(alreadyBound => alreadyBound.Item1 != widget);
                    if (exists)
                        _boundWidgets[dataBindProp]
                            .Add(new Tuple<Widget, Delegate>(widget, GetSetter(widgetPInfo)));
                    return;
                }

                // The first binding for a property name creates its bag.
                _boundWidgets.Add(dataBindProp, new ConcurrentBag<Tuple<Widget, Delegate>>());
                _boundWidgets[dataBindProp]
                    .Add(new Tuple<Widget, Delegate>(widget, GetSetter(widgetPInfo)));
            }
        }
        public void BindWidgetPropertyWithFunc<TDataType, TWidgetPropType>(Widget widget, string widgetBindProp, string dataBindProp, Func<TDataType, TWidgetPropType> func)
        {
            if (!DataPropertyExists(dataBindProp)) return;
            var propertyInfo = widget.GetType().GetProperty(widgetBindProp);
            if (propertyInfo == null) return;
            BindWidgetPropertyWithFunc(widget, propertyInfo, dataBindProp, func);
        }
        public void BindWidgetPropertyWithFunc<TDataType, TWidgetPropType>(Widget widget,  PropertyInfo widgetPInfo, string dataBindProp, Func<TDataType, TWidgetPropType> func)
        {
            if (!DataPropertyExists(dataBindProp)) return;
            if (widgetPInfo == null) return;
            lock (_boundWidgetsWithFuncLock)
            {
                if (_boundWidgetsWithFunc.ContainsKey(dataBindProp))
                {
                    var exists = _boundWidgetsWithFunc[dataBindProp].All(alreadyBound => alreadyBound.Item1 != widget);
                    if (exists)
                        _boundWidgetsWithFunc[dataBindProp]
                            .Add(new Tuple<Widget, Delegate, object>(widget, GetSetter(widgetPInfo), func));
                    return;
                }

                _boundWidgetsWithFunc.Add(dataBindProp, new ConcurrentBag<Tuple<Widget, Delegate, object>>());
                _boundWidgetsWithFunc[dataBindProp]
                    .Add(new Tuple<Widget, Delegate, object>(widget, GetSetter(widgetPInfo), func));
            }
        }
        public void BindWidgetWithAction<TWidgetType, TDataType>(Widget widget, string dataBindProp, Action<TWidgetType, TDataType> action)
        {
            if (!DataPropertyExists(dataBindProp)) return;
            // A null action is ignored rather than stored.
            if (action == null) return;
            lock (_boundWidgetsWithActionLock)
            {
                if (_boundWidgetsWithAction.ContainsKey(dataBindProp))
                {
                    var exists = _boundWidgetsWithAction[dataBindProp].All(alreadyBound => alreadyBound.Item1 != widget);
                    if (exists)
                        _boundWidgetsWithAction[dataBindProp]
                            .Add(new Tuple<object, object>(widget, action));
                    return;
                }

                _boundWidgetsWithAction.Add(dataBindProp, new ConcurrentBag<Tuple<object, object>>());
                _boundWidgetsWithAction[dataBindProp]
                    .Add(new Tuple<object, object>(widget, action));
            }
        }

        private bool DataPropertyExists(string dataBindProp)
        {
            // Uses the runtime type of the data context, so a null DataContext throws here.
            return _dataContext.GetType().GetProperty(dataBindProp) != null;
        }


        /// <summary>
        /// Subscribes to a widget event by name and runs a view-model command property when it
        /// fires, always passing null as the command parameter.
        /// </summary>
        public void BindWidgetEvent(Widget widget, string eventName, string bindTo)
        {
            var eventInfo = widget.GetType().GetEvent(eventName);
            var command = DataContext.GetType().GetProperty(bindTo);
            var delegateType = eventInfo.EventHandlerType;
            // If the property is missing or not an ICommand<CommandParameter>, the attached
            // handler does nothing; an unknown eventName throws on the EventHandlerType access
            // above.
            var delegateCommand = command?.GetValue(DataContext) as ICommand<CommandParameter>;
            Delegate deleg;
            // Button events get a one-argument lambda, other widgets a (sender, args) one, so
            // CreateDelegate finds a signature matching the event's handler type.
            if (widget is XDctrButtonWT)
            {
                Action<object> buttonAction = _ => delegateCommand?.Execute(null);
                deleg = Delegate.CreateDelegate(delegateType, buttonAction.Target, buttonAction.Method);
            }
            else
            {
                Action<object, object> eventAction = (_, _) => delegateCommand?.Execute(null);
                deleg = Delegate.CreateDelegate(delegateType, eventAction.Target, eventAction.Method);
            }
            // The add accessor is invoked directly, which is the same as += on the event.
            var handler = eventInfo.GetAddMethod();
            var parameters = new object[] { deleg };
            handler.Invoke(widget, parameters);
        }
        public void PropagateUiChange(string vmProperty, object? value)
        {
            // Writes from the UI before the dialog is realized never reach the view model.
            if (!IsRealized) return;
            lock (_settersLock)
            {
                if (_setters.TryGetValue(vmProperty, out var setter))
                {
                    setter(DataContext, value);
                    return;
                }

                // An unknown name returns before caching, so it is looked up again on every call.
                setter = GetSetter(vmProperty);
                if (setter == null) return;
                _setters.Add(vmProperty, setter);
                setter(DataContext, value);
            }
        }
        public object GetPropertyValue(string propertyName)
        {
            lock (_gettersLock)
            {
                if (_getters.TryGetValue(propertyName, out var getter)) return getter(DataContext);
                var param = Expression.Parameter(typeof(T));
                // Compiles target => (object)target.Property, boxing value types; an unknown name
                // throws from Expression.Property.
                getter = Expression.Lambda<Func<T, object>>(Expression.Convert(Expression.Property(param, propertyName), typeof(object)), param).Compile();
                _getters.Add(propertyName, getter);
                return getter(DataContext);
            }
        }
        /// <summary>
        /// Registries and caches are emptied before the data context is unsubscribed and disposed,
        /// then the dialog is destroyed and the handlers registered for it in WidgetHandlers are
        /// removed.
        /// </summary>
        public void Close()
        {
            lock (_boundWidgetsLock)
            {
                _boundWidgets.Clear();
            }

            lock (_boundWidgetsWithActionLock)
            {
                _boundWidgetsWithAction.Clear();
            }

            lock (_boundWidgetsWithFuncLock)
            {
                _boundWidgetsWithFunc.Clear();
            }

            lock (_gettersLock)
            {
                _getters.Clear();
            }

            lock (_settersLock)
            {
                _setters.Clear();
            }

            _dataContext.PropertyChanged -= DataContext_PropertyChanged;
            _dataContext.Dispose();
            Destroy();
            Dispose();
            WidgetHandlers.RemoveAllHandlers(this);
        }

        private static Action<T, object>? GetSetter(string propertyName)
        {
            var propertyInfo = typeof(T).GetProperty(propertyName);
            if (propertyInfo == null) return null;
            // as yields null if the compiled delegate cannot be used as Action<T, object>, and
            // PropagateUiChange then skips the value.
            return GetSetter(propertyInfo) as Action<T, object>;
        }
        private static Delegate? GetSetter(PropertyInfo propertyInfo)
        {
            if (propertyInfo == null) return null;
            var exTarget = BuildSetterParameterExpression(propertyInfo, out var exValue, out var exBody);
            // With no explicit delegate type, Expression.Lambda infers Action<DeclaringType,
            // object> from the void call body and the two parameters.
            return Expression.Lambda(exBody, exTarget, exValue).Compile();
        }
        private static ParameterExpression BuildSetterParameterExpression(PropertyInfo propertyInfo, out ParameterExpression exValue, out MethodCallExpression exBody)
        {
            var exDataBoundPropertyType = propertyInfo.DeclaringType;
            // Non-public setters are accepted; a property with no setter gives null here and
            // Expression.Call throws.
            var exSetter = propertyInfo.GetSetMethod(true);
            if (exDataBoundPropertyType == null) throw new InvalidOperationException();
            var exTarget = Expression.Parameter(exDataBoundPropertyType, "target");
            exValue = Expression.Parameter(typeof(object), "parameter");

            // The object argument is cast or unboxed to the property type, so a value of the wrong
            // type throws InvalidCastException when the delegate runs, not when it is built.
            exBody = Expression.Call(exTarget, exSetter,
                Expression.Convert(exValue, propertyInfo.PropertyType));

            return exTarget;
        }
        private void DataContext_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            WidgetUtil.Invoke(this, () =>
            {
                // A null or blank property name means every property may have changed, so every
                // binding is refreshed.
                if (string.IsNullOrWhiteSpace(e.PropertyName))
                {
                    InvokeAll();
                    return;
                }

                // Each registry is locked separately, one after another: plain setters, then
                // funcs, then actions.
                lock (_boundWidgetsLock)
                {
                    if (_boundWidgets.TryGetValue(e.PropertyName, out var widgets))
                        UpdateWidgets(e.PropertyName, widgets);
                }

                lock (_boundWidgetsWithFuncLock)
                {
                    if (_boundWidgetsWithFunc.TryGetValue(e.PropertyName, out var widgetsWithFunc))
                        UpdateWidgetsBoundWithFunc(e.PropertyName, widgetsWithFunc);
                }

                lock (_boundWidgetsWithActionLock)
                {
                    if (_boundWidgetsWithAction.TryGetValue(e.PropertyName, out var widgetsWithAction))
                        UpdateWidgetsBoundWithAction(e.PropertyName, widgetsWithAction);
                }

            });
        }
        /// <summary>
        /// Refreshes every registered binding of all three kinds, taking each registry's lock in
        /// turn.
        /// </summary>
        private void InvokeAll()
        {
            lock (_boundWidgetsLock)
            {
                foreach (var widgets in _boundWidgets)
                {
                    UpdateWidgets(widgets.Key, widgets.Value);

                }
            }

            lock (_boundWidgetsWithFuncLock)
            {
                foreach (var widgetsWithFunc in _boundWidgetsWithFunc)
                {
                    UpdateWidgetsBoundWithFunc(widgetsWithFunc.Key, widgetsWithFunc.Value);
                }
            }

            lock (_boundWidgetsWithActionLock)
            {
                foreach (var widgetsWithAction in _boundWidgetsWithAction)
                {
                    UpdateWidgetsBoundWithAction(widgetsWithAction.Key, widgetsWithAction.Value);
                }
            }
        }
        private void UpdateWidgets(string propertyName, ConcurrentBag<Tuple<Widget, Delegate>> widgets)
        {
            foreach (var widget in widgets)
            {
                // The getter runs once per widget; DynamicInvoke passes the widget as setter
                // target and the boxed value as its argument.
                widget.Item2.DynamicInvoke(widget.Item1, GetPropertyValue(propertyName));
            }
        }
        private void UpdateWidgetsBoundWithFunc(string propertyName, ConcurrentBag<Tuple<Widget, Delegate, object>> widgetsWithFunc)
        {
            foreach (var widget in widgetsWithFunc)
            {
                // dynamic resolves the converter's types at run time: a Func<int, string> bound to
                // an int property receives the unboxed int, and its string result goes to the
                // widget setter.
                widget.Item2.DynamicInvoke(widget.Item1, ((dynamic)widget.Item3).Invoke((dynamic)GetPropertyValue(propertyName)));
            }
        }
        private void UpdateWidgetsBoundWithAction(string propertyName, ConcurrentBag<Tuple<object, object>> widgetsWithAction)
        {
            // The action is called with the widget and the value, both resolved through dynamic to
            // its declared parameter types.
            foreach (var widget in widgetsWithAction)
            {
                ((dynamic)widget.Item2).Invoke((dynamic)widget.Item1, (dynamic)GetPropertyValue(propertyName));
            }
        }
        private void BindableWindow_Realized(object sender, EventArgs e)
        {
            // The child's toplevel window becomes the active window in WidgetUtil.
            if (Child != null)
                WidgetUtil.SetActiveWindow(Child.Toplevel as Window);
        }
        private void BindableWindow_Unrealized(object sender, EventArgs e)
        {
            // The window is popped only when the child's toplevel is a Window that is no longer
            // visible.
            if (Child?.Toplevel is Window window && !Child.Toplevel.Visible)
                WidgetUtil.PopWindowStack(window);
        }
        /// <summary>
        /// Explicit IBindingControl size members forward straight to the Gtk size requests.
        /// </summary>
        int IBindingControl.WidthRequest {
            get {
                return base.WidthRequest;
            }
            set {
                base.WidthRequest = value;
            }
        }
        int IBindingControl.HeightRequest
        {
            get
            {
                return base.HeightRequest;
            }
            set
            {
                base.HeightRequest = value;
            }
        }
        void RalnoRa.Utils.ISimpleView.Show()
        {
            // Inside the explicit implementation, this.Show() binds to the Gtk widget's Show, not
            // back to this method.
            this.Show();
        }

        void RalnoRa.Utils.ISimpleView.Hide()
        {
            this.Hide();
        }
    }
}
