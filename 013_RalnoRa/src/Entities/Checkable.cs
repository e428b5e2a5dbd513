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
}
