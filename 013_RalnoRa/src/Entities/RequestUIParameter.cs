/*
 * Describes one request input field by its caption, control type, value and current value.
 */
using Ionic.Zip;
using Ionic.Zlib;

namespace RalnoRa.Entities
{
    public abstract class RequestUIParameter
    {
        public string Caption { get; set; }
        public object Value { get; set; }
        public RequestControlTypes ControlType { get; set; }
        public object CurrentValue { get; set; }
    }

    public class RequestUIParameter<T> : RequestUIParameter
    {
        /// <summary>
        /// The getter casts the base object, so if the base holds a value of another type, reading
        /// it throws InvalidCastException.
        /// </summary>
        public new T Value { get => (T) base.Value; set => base.Value = value; }
    }
}
