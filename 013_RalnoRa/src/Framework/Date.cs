using System;
using System.Globalization;

namespace RalnoRa.Framework
{
    /// <summary>
    /// A calendar day without time (report parameters and grid columns that show only the date).
    /// Converts to and from DateTime; the time part is dropped.
    /// </summary>
    public struct Date : IComparable<Date>, IEquatable<Date>, IFormattable
    {
        /// <summary>The date written in the text (any form DateTime reads, in the current culture).</summary>
        public static Date Parse(string text)
        {
            return DateTime.Parse(text);
        }

        private readonly DateTime _value;

        public Date(DateTime value)
        {
            _value = value.Date;
        }

        public Date(int year, int month, int day)
        {
            _value = new DateTime(year, month, day);
        }

        public DateTime DateTimeValue => _value;

        public int Year => _value.Year;

        public int Month => _value.Month;

        public int Day => _value.Day;

        public static Date Today => new Date(DateTime.Today);

        /// <summary>The earliest date (a series valid from always starts there).</summary>
        public static Date MinValue => new Date(DateTime.MinValue);

        public static int DaysInMonth(int year, int month) => DateTime.DaysInMonth(year, month);

        public Date AddDays(int days)
        {
            return new Date(_value.AddDays(days));
        }

        public Date AddMonths(int months)
        {
            return new Date(_value.AddMonths(months));
        }

        public static implicit operator DateTime(Date date)
        {
            return date._value;
        }

        public static implicit operator Date(DateTime value)
        {
            return new Date(value);
        }

        public int CompareTo(Date other)
        {
            return _value.CompareTo(other._value);
        }

        public bool Equals(Date other)
        {
            return _value == other._value;
        }

        public override bool Equals(object obj)
        {
            return obj is Date other && Equals(other);
        }

        public override int GetHashCode()
        {
            return _value.GetHashCode();
        }

        public static bool operator ==(Date a, Date b) => a.Equals(b);

        public static bool operator !=(Date a, Date b) => !a.Equals(b);

        public static bool operator <(Date a, Date b) => a._value < b._value;

        public static bool operator >(Date a, Date b) => a._value > b._value;

        public static bool operator <=(Date a, Date b) => a._value <= b._value;

        public static bool operator >=(Date a, Date b) => a._value >= b._value;

        /// <summary>The short date of the current culture.</summary>
        public override string ToString()
        {
            return _value.ToString("d", CultureInfo.CurrentCulture);
        }

        public string ToString(string format)
        {
            return ToString(format, CultureInfo.CurrentCulture);
        }

        public string ToString(string format, IFormatProvider formatProvider)
        {
            return _value.ToString(string.IsNullOrEmpty(format) ? "d" : format, formatProvider);
        }
    }
}
