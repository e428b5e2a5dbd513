// Stand-in for HollyLibrary (not served): a date field with a calendar, written from what the POS (036) calls.
// README: Stand-ins.
using System;
using System.Globalization;
using Gtk;

namespace HollyLibrary
{
    /// <summary>How an HDateEdit writes its date.</summary>
    public enum DateTimeFormatTypeEnum
    {
        /// <summary>By CustomFormat.</summary>
        CustomFormat,
        /// <summary>By CustomFormat (a format with the time).</summary>
        DateTimeCustom,
        /// <summary>yyyy-MM-dd.</summary>
        SQLDate,
        /// <summary>The long date of the current culture.</summary>
        DateWithText,
        /// <summary>yyyy-MM-dd HH:mm.</summary>
        yyyy_MM_dd_HH_mm
    }

    /// <summary>
    /// A date (and time) field: it shows CurrentDate in its format; the button opens a calendar whose chosen day
    /// keeps the time of CurrentDate. A typed text that reads as a date in the format becomes the date.
    /// </summary>
    public class HDateEdit : HBox
    {
        private readonly Entry _entry = new Entry();
        private DateTime _currentDate = DateTime.Now;
        private DateTimeFormatTypeEnum _formatType = DateTimeFormatTypeEnum.SQLDate;
        private string _customFormat = "yyyy-MM-dd";

        public HDateEdit() : base(false, 0)
        {
            var button = new Button(new Arrow(ArrowType.Down, ShadowType.None));
            PackStart(_entry, true, true, 0);
            PackStart(button, false, false, 0);
            button.Clicked += (o, e) => ChooseDay();
            _entry.Changed += (o, e) =>
            {
                DateTime typed;
                if (DateTime.TryParseExact(_entry.Text, Format, CultureInfo.CurrentCulture, DateTimeStyles.None, out typed))
                    _currentDate = typed;
            };
            ShowText();
        }

        public event EventHandler ValueChanged;

        public DateTime CurrentDate
        {
            get { return _currentDate; }
            set
            {
                _currentDate = value;
                ShowText();
                ValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public DateTimeFormatTypeEnum DateTimeFormatType
        {
            get { return _formatType; }
            set { _formatType = value; ShowText(); }
        }

        public string CustomFormat
        {
            get { return _customFormat; }
            set { _customFormat = value; ShowText(); }
        }

        public string Text
        {
            get { return _entry.Text; }
        }

        private string Format
        {
            get
            {
                switch (_formatType)
                {
                    case DateTimeFormatTypeEnum.SQLDate:
                        return "yyyy-MM-dd";
                    case DateTimeFormatTypeEnum.yyyy_MM_dd_HH_mm:
                        return "yyyy-MM-dd HH:mm";
                    case DateTimeFormatTypeEnum.DateWithText:
                        return CultureInfo.CurrentCulture.DateTimeFormat.LongDatePattern;
                    default:
                        return string.IsNullOrEmpty(_customFormat) ? "yyyy-MM-dd" : _customFormat;
                }
            }
        }

        private void ShowText()
        {
            _entry.Text = _currentDate.ToString(Format, CultureInfo.CurrentCulture);
        }

        private void ChooseDay()
        {
            var dialog = new Dialog { TransientFor = Toplevel as Window, Modal = true, Decorated = false };
            var calendar = new Gtk.Calendar { Date = _currentDate.Date };
            dialog.VBox.PackStart(calendar, true, true, 0);
            calendar.DaySelectedDoubleClick += (o, e) => dialog.Respond(ResponseType.Ok);
            dialog.AddButton(Stock.Ok, ResponseType.Ok);
            dialog.AddButton(Stock.Cancel, ResponseType.Cancel);
            dialog.ShowAll();
            if (dialog.Run() == (int)ResponseType.Ok)
                CurrentDate = calendar.Date.Date + _currentDate.TimeOfDay;
            dialog.Destroy();
        }
    }
}
