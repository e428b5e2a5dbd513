using System;
using System.Collections;

namespace RalnoRa.Utils
{
    /// <summary>
    /// A request entry whose value is chosen from a list. DisplayMember and ValueMember name the
    /// properties of the list's objects that are shown and taken as the value (empty: the object itself).
    /// </summary>
    public class RequestItemOptions : DataRequestItem
    {
        public RequestItemOptions(string caption, object value, IEnumerable values, string displayMember = "", string valueMember = "") : base(caption, value)
        {
            Values = values;
            DisplayMember = displayMember;
            ValueMember = valueMember;
        }

        public IEnumerable Values { get; set; }

        public string DisplayMember { get; set; }

        public string ValueMember { get; set; }

        public override Type ValueType
        {
            get { return Value == null ? typeof(object) : Value.GetType(); }
        }
    }
}
