/*
 * Raises ClockChanged every 30 seconds with flags telling which calendar fields differ from the
 * previous tick; the timer starts when the static fields are initialized.
 */
using System;
using System.Timers;
using RalnoRa.Utils;

namespace XRest
{
	public static class Clock
	{
		public class ClockEventArgs : EventArgs
		{
			public ClockEventArgs(
				bool minuteChanged,
				bool hourChanged,
				bool dayChanged,
				bool monthChanged,
				bool yearChanged)
			{
				this.MinuteChanged = minuteChanged;
				this.HourChanged = hourChanged;
				this.DayChanged = dayChanged;
				this.MonthChanged = monthChanged;
				this.YearChanged = yearChanged;
			}

			public bool MinuteChanged { get; }
			public bool HourChanged { get; }
			public bool DayChanged { get; }
			public bool MonthChanged { get; }
			public bool YearChanged { get; }
		}

		static Timer init()
		{
			Timer t = new Timer();
			t.Interval = 30000; // 30 segundos em milissegundos
			t.Elapsed += delegate
			{
				DateTime now = DateTime.Now;
				// From 12:59:50 to 13:00:20, MinuteChanged and HourChanged are true and the rest
				// false; _date is updated even with no subscribers.
				if (ClockChanged != null)
					ClockChanged(null,
					             new ClockEventArgs(
						             now.Minute != _date.Minute,
						             now.Hour != _date.Hour,
						             now.Day != _date.Day,
						             now.Month != _date.Month,
						             now.Year != _date.Year));
				_date = now;
			};
			t.Enabled = true;
			return t;
		}

		public static EventHandler<ClockEventArgs> ClockChanged;
		
		/// <summary>
		/// Declared before _clock, so it is set before init starts the timer.
		/// </summary>
		static DateTime _date = DateTime.Now;
		static Timer _clock = init();		
	}
}
