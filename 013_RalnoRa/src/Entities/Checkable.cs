using System;

namespace RalnoRa.Entities
{
    /// <summary>
    /// A row of a check-box list: the object shown (its columns are bound through Object) and its type.
    /// </summary>
    public abstract class CheckableBase
    {
        protected CheckableBase(object obj)
        {
            Object = obj;
        }

        public object Object { get; }

        public Type BaseType => Object?.GetType();
    }

    /// <summary>An object the user checks or leaves unchecked in a list (the choosers of the wizards).</summary>
    public class Checkable : CheckableBase
    {
        public Checkable(object obj, bool isChecked) : base(obj)
        {
            IsChecked = isChecked;
        }

        public bool IsChecked { get; set; }
    }

    /// <summary>A typed row of a check-box list (Value is the object shown) that tells its bindings when it changes.</summary>
    public class Checkable<T> : RalnoRa.Framework.BindableBase
    {
        private bool _isChecked;

        public Checkable(T value, bool isChecked)
        {
            Value = value;
            _isChecked = isChecked;
        }

        public T Value { get; }

        public bool IsChecked
        {
            get { return _isChecked; }
            set { _isChecked = value; RaisePropertyChanged(nameof(IsChecked)); }
        }
    }

    /// <summary>A row of a check-box list with a third (null) state, for a row whose own rows are partly checked.</summary>
    public class CheckableNullable : RalnoRa.Framework.BindableBase
    {
        private bool? _isChecked;

        public CheckableNullable(bool? isChecked)
        {
            _isChecked = isChecked;
        }

        public bool? IsChecked
        {
            get { return _isChecked; }
            set { _isChecked = value; RaisePropertyChanged(nameof(IsChecked)); }
        }
    }

    /// <summary>As Checkable&lt;T&gt;, with a third (null) state for a row whose own rows are partly checked.</summary>
    public class CheckableNullable<T> : CheckableNullable
    {
        public CheckableNullable(T value, bool? isChecked) : base(isChecked)
        {
            Value = value;
        }

        public T Value { get; }
    }
}
