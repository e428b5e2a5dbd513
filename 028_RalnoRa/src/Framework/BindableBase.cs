using System;
using System.CodeDom;
using System.ComponentModel;
using Newtonsoft.Json;


namespace RalnoRa.Framework
{
    #region Bindable Base for Models

    public abstract class BindableBase : IDisposable, INotifyPropertyChanged
    {
        protected BindableBase()
        {
        }


        #region Fields

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Methods
        /// <summary>
        /// Checks if a property already matches a desired value. Sets the property and
        /// notifies listeners only when necessary.
        /// </summary>
        /// <typeparam name="T">Type of the property.</typeparam>
        /// <param name="storage">Reference to a property with both getter and setter.</param>
        /// <param name="value">Desired value for the property.</param>
        /// <param name="propertyName">Name of the property used to notify listeners.</param>
        /// <returns>True if the value was changed, false if the existing value matched the
        /// desired value.</returns>
        public bool SetProperty<T>(ref T storage, T value, string propertyName)
        {
            // A null storage always takes the new value and notifies, so setting null over null
            // still raises the event.
            if (storage == null || !storage.Equals(value))
            {
                storage = value;
                RaisePropertyChanged(propertyName);
                return true;
            }

            return false;
        }

        /// <summary>As the three-argument form; <paramref name="changedCallback"/> runs after a change.</summary>
        public bool SetProperty<T>(ref T storage, T value, string propertyName, System.Action changedCallback)
        {
            if (!SetProperty(ref storage, value, propertyName))
                return false;
            changedCallback?.Invoke();
            return true;
        }

        /// <summary>
        /// Checks if a property already matches a desired value. Sets the property
        /// without notifying listeners.
        /// </summary>
        /// <typeparam name="T">Type of the property.</typeparam>
        /// <param name="storage">Reference to a property with both getter and setter.</param>
        /// <param name="value">Desired value for the property.</param>
        /// <returns>True if the value was changed, false if the existing value matched the
        /// desired value.</returns>
        public bool SetProperty<T>(ref T storage, T value)
        {
            if (storage == null || !storage.Equals(value))
            {
                storage = value;
                return true;
            }

            return false;
        }

        /// <summary>
        /// String arguments bind to this overload rather than the generic one, but only in the
        /// three-argument form. The two-argument form stays case-sensitive.
        /// </summary>
        public bool SetProperty(ref string storage, string value, string propertyName)
        {
            // Case-sensitive, so changing only the casing ("abc" to "ABC") stores the new text
            // and raises the event. A null storage always counts as a change, even when the new
            // value is also null.
            if (storage == null || !storage.Equals(value, StringComparison.Ordinal))
            {
                storage = value;
                RaisePropertyChanged(propertyName);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Notifies listeners that a property value has changed.
        /// </summary>
        /// <param name="propertyName">Name of the property used to notify listeners.</param>
        public void RaisePropertyChanged(string propertyName)
        {
            // Copied to a local so a listener removed after the null check cannot cause a null
            // call.
            var eventHandler = this.PropertyChanged;
            if (eventHandler != null)
            {
                eventHandler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Notifies a change of the property the expression names: RaisePropertyChanged(() => Total).
        /// </summary>
        public void RaisePropertyChanged<T>(System.Linq.Expressions.Expression<Func<T>> property)
        {
            var body = property?.Body;
            if (body is System.Linq.Expressions.UnaryExpression unary)
                body = unary.Operand;
            var member = body as System.Linq.Expressions.MemberExpression;
            if (member != null)
                RaisePropertyChanged(member.Member.Name);
        }

        #endregion


        public void Dispose()
        {
            // Only detaches listeners. Setters still store values afterwards but notify no one.
            PropertyChanged = null;
        }
    }

    #endregion
}
