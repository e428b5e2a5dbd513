using System;
using System.ComponentModel;
using System.Globalization;
using RalnoRa.Framework;

namespace RalnoRa.GC.Reports.Model
{
    /// <summary>
    /// A value the user gives a report before it runs. It reaches the report's SQL as the parameter named by ParamHolder
    /// (ReportDataProvider.ExecuteQuery); ParamValue is its text, as the parameter screens show and edit it.
    /// </summary>
    public abstract class ReportParameter : INotifyPropertyChanged
    {
        public enum ParameterViewType
        {
            None,
            ComboBox,
            ListBox,
            Lookup,
            Dynamic,
            Query,
            TabView,
            Auto,
            Combo,
            List,
            Text,
            Numeric,
            Date,
            TextBoxControl,
            TextBoxWithRange,
            MultiSelector,
            MultiSelectWithSelectAll,
            BooleanRadioButton
        }

        private bool _isVisible = true;
        private bool _isEnabled = true;
        private bool _isReadOnly;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Raised by the screens when the user picks another value (and by the report's own handlers).</summary>
        public EventHandler SelectionChanged { get; set; }

        /// <summary>Runs SelectionChanged when a screen's selection changes.</summary>
        public ICommand<CommandParameter> SelectedChanged { get; }

        protected ReportParameter()
        {
            SelectedChanged = new DelegateCommand<CommandParameter>("SelectedChanged", p => SelectionChanged?.Invoke(this, EventArgs.Empty));
        }

        public string Name { get; set; }

        public string Description { get; set; }

        public string Caption { get; set; }

        public double CaptionWidth { get; set; }

        public double ValueWidth { get; set; } = 150;

        /// <summary>
        /// The screen the report is shown in changed its entity (its BaseModelUpdated): a parameter whose Tag names a
        /// property of the entity takes that property's value.
        /// </summary>
        public void UpdateParameter(object sender, EventArgs e)
        {
            object model = (sender as ViewModelBase)?.BaseModel;
            var property = string.IsNullOrEmpty(Tag) ? null : model?.GetType().GetProperty(Tag);
            if (property != null)
                SetParameterValue(property.GetValue(model), true);
        }

        /// <summary>The name of the SQL parameter, e.g. "@initialDate".</summary>
        public string ParamHolder { get; set; }

        public bool Dynamic { get; set; }

        public bool ShowOnWidget { get; set; }

        public bool IsVisibleOnWidget { get; set; }

        /// <summary>Whether a visible parameter may be given a value of its own in a widget's set-up (CloudDashboardView).</summary>
        public bool AllowConfig { get; set; } = true;

        public bool IsVisible
        {
            get { return _isVisible; }
            set { _isVisible = value; OnPropertyChanged(nameof(IsVisible)); }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { _isEnabled = value; OnPropertyChanged(nameof(IsEnabled)); }
        }

        public bool IsReadOnly
        {
            get { return _isReadOnly; }
            set { _isReadOnly = value; OnPropertyChanged(nameof(IsReadOnly)); }
        }

        public ParameterViewType ViewType { get; set; }

        public bool AllowMultipleSelection { get; set; }

        /// <summary>The input mask of the value's editor.</summary>
        public string Mask { get; set; }

        /// <summary>Text a screen keeps with the parameter (the chosen items of a multiple selection).</summary>
        public string Tag { get; set; }

        /// <summary>The type of the value.</summary>
        public abstract Type ParameterType { get; }

        public abstract object GetParameterValue();

        /// <summary>
        /// Sets the value from a value of the parameter's type or from its text; reverseParameter (the name the
        /// widget set-up calls it by: the value goes back to the screens) raises PropertyChanged.
        /// </summary>
        public abstract void SetParameterValue(object value, bool reverseParameter);

        /// <summary>The value as text: dates as yyyy-MM-dd, numbers in the invariant culture.</summary>
        public string ParamValue
        {
            get { return ToText(GetParameterValue()); }
            set { SetParameterValue(value, true); }
        }

        /// <summary>The value as the user reads it.</summary>
        public virtual string ValueHolder
        {
            get
            {
                object value = GetParameterValue();
                return value is Date date ? date.ToString() : value is DateTime time ? time.ToString() : ToText(value);
            }
        }

        /// <summary>The value given to the SQL parameter.</summary>
        public virtual object SqlValue
        {
            get
            {
                object value = GetParameterValue();
                if (value is Date date)
                    return date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                if (value != null && value.GetType().IsEnum)
                    return Convert.ToInt32(value);
                return value ?? DBNull.Value;
            }
        }

        internal static string ToText(object value)
        {
            switch (value)
            {
                case null: return string.Empty;
                case Date date: return date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                case DateTime time: return time.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                default: return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>Converts a value (or its text) to the given type; null or empty text gives the type's default.</summary>
        internal static object ConvertValue(object value, Type type)
        {
            if (value == null || value is DBNull || (value is string s && s.Length == 0 && type != typeof(string)))
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value))
                return value;
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (target == typeof(Date))
                return value is DateTime time ? (Date)time : (Date)DateTime.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
            if (value is Date d)
                value = d.DateTimeValue;
            if (target == typeof(DateTime) && value is string text)
                return DateTime.Parse(text, CultureInfo.InvariantCulture);
            if (target.IsEnum)
                return value is string name ? Enum.Parse(target, name) : Enum.ToObject(target, value);
            if (target == typeof(decimal) && value is string number)
                return decimal.Parse(number.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture);
            return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>A report parameter whose value is of type T.</summary>
    public class ReportParameter<T> : ReportParameter
    {
        private T _value;

        public virtual T Value
        {
            get { return _value; }
            set { _value = value; OnPropertyChanged(nameof(Value)); }
        }

        public override Type ParameterType => typeof(T);

        public override object GetParameterValue()
        {
            return Value;
        }

        public override void SetParameterValue(object value, bool notify)
        {
            _value = (T)ConvertValue(value, typeof(T));
            if (notify)
                OnPropertyChanged(nameof(Value));
        }
    }
}
