/*
 * Combines a calendar date widget with hour, minute and optional second drop-downs into one
 * horizontal widget that reads and writes a DateTime. Each combo's selected index equals its
 * numeric value, so Value maps directly between indices and time parts. Every sub-widget's change
 * goes through the RaiseValueChanged overloads into one ValueChanged event.
 */
using System;
using Gtk;

namespace XRest
{
    public class XDctrDateTimeWT : HBox
    {
        XDctrDateCalendarWT dateWidget;
        ComboBox comboHours;
        ComboBox comboMinutes;
        ComboBox comboSeconds;

        /// <summary>
        /// When false, the seconds combo is still built and kept at index 0 but is never packed or
        /// subscribed.
        /// </summary>
        bool _showSeconds;

        public event EventHandler ValueChanged;
        public XDctrDateTimeWT(bool showSeconds= false)
        {
            _showSeconds = showSeconds;
            Build();
            ShowAll();
        }

        public void Build()
        {
            dateWidget = new XDctrDateCalendarWT();
            PackStart(dateWidget, false, false, 0);
            dateWidget.ValueChanged += RaiseValueChanged;

            comboHours = ComboBox.NewText();
            for (int i = 0; i <= 23; i++)
            {
                comboHours.AppendText(i.ToString("00"));
            }
            // Selecting index 0 keeps Active from being -1, which would make the Value getter's
            // DateTime constructor throw.
            comboHours.Active = 0;
            PackStart(comboHours, false, false, 0);
            comboHours.Changed += RaiseValueChanged;

            comboMinutes = ComboBox.NewText();
            for (int i = 0; i <= 59; i++)
            {
                comboMinutes.AppendText(i.ToString("00"));
            }
            comboMinutes.Active = 0;
            PackStart(comboMinutes, false, false, 0);
            comboMinutes.Changed += RaiseValueChanged;

            comboSeconds = ComboBox.NewText();
            for (int i = 0; i <= 59; i++)
            {
                comboSeconds.AppendText(i.ToString("00"));
            }
            comboSeconds.Active = 0;
            if (_showSeconds)
            {
                PackStart(comboSeconds, false, false, 0);
                comboSeconds.Changed += RaiseValueChanged;
            }
        }

        public DateTime Value
        {
            get
            {
                // Indices are used directly as values: hour index 13 holds "13", giving 13:00.
                return new DateTime(dateWidget.Value.Year, dateWidget.Value.Month, dateWidget.Value.Day, comboHours.Active, comboMinutes.Active, comboSeconds.Active);
            }
            set
            {
                dateWidget.Value = value;
                comboHours.Active = value.Hour;
                comboMinutes.Active = value.Minute;
                // This is set even when the seconds combo is hidden, so the getter returns the
                // assigned second.
                comboSeconds.Active = value.Second;
            }
        }

        /// <summary>
        /// Adapts the date widget's event signature to the shared raise path.
        /// </summary>
        void RaiseValueChanged(XDctrDateCalendarWT sender, DateTime date)
        {
            RaiseValueChanged();
        }

        void RaiseValueChanged(object sender, EventArgs e)
        {
            RaiseValueChanged();
        }

        void RaiseValueChanged()
        {
            if (ValueChanged != null)
            {
                ValueChanged(this, new EventArgs());
            }
        }
    }
}
