using System;

namespace RalnoRa.Utils
{
    /// <summary>
    /// A request entry with a value of type T (text, number, date, check box, or an Action for a button).
    /// </summary>
    public class RequestItem<T> : DataRequestItem
    {
        public RequestItem() : this(string.Empty, default(T))
        {
        }

        public RequestItem(string caption, T value) : base(caption, value)
        {
        }

        public new T Value
        {
            get
            {
                var value = base.Value;
                if (value == null)
                {
                    return default(T);
                }

                if (value is T typed)
                {
                    return typed;
                }

                // The screens may hand back the edited text; it is converted to the entry's type.
                return (T)Convert.ChangeType(value, typeof(T));
            }
            set { base.Value = value; }
        }

        public override Type ValueType
        {
            get { return typeof(T); }
        }
    }
}
