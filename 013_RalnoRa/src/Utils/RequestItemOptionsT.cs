using System;
using System.Collections.Generic;

namespace RalnoRa.Utils
{
    /// <summary>
    /// A request entry whose value of type T is chosen from a list of T.
    /// </summary>
    public class RequestItemOptions<T> : RequestItemOptions
    {
        public RequestItemOptions(string caption, T value, IEnumerable<T> values, string displayMember = "", string valueMember = "") : base(caption, value, values, displayMember, valueMember)
        {
        }

        public new T Value
        {
            get { return base.Value is T typed ? typed : default(T); }
            set { base.Value = value; }
        }

        public override Type ValueType
        {
            get { return typeof(T); }
        }
    }
}
