/*
 * Base class for bindable objects: setters store a new value and raise PropertyChanged only when
 * it differs, and Dispose drops every subscriber.
 */
namespace RalnoRa.Framework
{
    using System;
    using System.ComponentModel;

    public abstract class BindableBase : INotifyPropertyChanged, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// A null current value counts as a change, so going from null to null still assigns,
        /// raises the event and returns true; otherwise Equals on the stored value decides.
        /// </summary>
        public bool SetProperty<T>(ref T storage, T value, string propertyName)
        {
            if (storage == null || !storage.Equals(value))
            {
                storage = value;

                RaisePropertyChanged(propertyName);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Strings compare case-insensitively with the invariant culture, so changing "abc" to
        /// "ABC" returns false and keeps the old casing. Plain string arguments bind to this
        /// overload rather than the generic one.
        /// </summary>
        public bool SetProperty(ref string storage, string value, string propertyName)
        {
            if (storage == null || !storage.Equals(value, StringComparison.InvariantCultureIgnoreCase))
            {
                storage = value;

                RaisePropertyChanged(propertyName);
                return true;
            }

            return false;
        }

        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Only clears the handler list; later setter calls still work but notify no one.
        /// </summary>
        public void Dispose()
        {
            PropertyChanged = null;
        }
    }
}
