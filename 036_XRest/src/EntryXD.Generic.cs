/*
 * A typed wrapper over EntryXD that picks the input filter from the type argument and reads the
 * text back as that type. Empty or unconvertible text yields the type's default value.
 */
using System;
using System.ComponentModel;

namespace XRest
{
    [ToolboxItem(true)]
    public class EntryXD<T> : EntryXD
    {
        #region Methods

        /// <summary>
        /// int maps to Integer and decimal to Decimal; every other type, double included, stays
        /// Text.
        /// </summary>
        public static EntryXD<T> Create<T>()
        {
            var newEntryXD = new EntryXD<T>();
            newEntryXD.Format = FormatType.Text;

            if (typeof(T) == typeof(int))
                newEntryXD.Format = FormatType.Integer;

            if (typeof(T) == typeof(decimal))
                newEntryXD.Format = FormatType.Decimal;


            return newEntryXD;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the value tyoed.
        /// </summary>
        public T StrongValue
        {

            get
            {
                return ConvertValue(EditValue, typeof(T));
            }
            set
            {
                EditValue = value;
            }
        }
        #endregion

        #region Methods

        public T ConvertValue(object editValue, Type type)
        {
            if (string.IsNullOrEmpty((string)editValue))
                return default(T);
            try
            {
                // Convert.ChangeType parses with the current culture. Text such as "abc" for int
                // lands in the catch and yields 0.
                return (T)Convert.ChangeType(editValue, type);
            }
            catch
            {
                return default(T);
            }
        }
        #endregion
    }
}
