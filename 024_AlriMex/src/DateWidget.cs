/*
 * Shows a date as three side-by-side fields for day, month and four-digit year, each built from an
 * EntryWidget with KeyboardEnabled off. Key-release handlers check a complete field, store its
 * number and move focus forward. Once all three parts are valid, ParseDate builds the DateTime and
 * raises DateChanged. Partial typing resets that part to -1 and the date to 1 January of year 1,
 * which the Date property also treats as empty.
 */
using System;
using Gtk; 
using RalnoRa.Utils;
using AlriMex.Controller;
using BinContainer = XRest.BinContainer;

namespace AlriMex
{
	[System.ComponentModel.ToolboxItem(true)]
	public class DateWidget : BinContainer
	{
		private Gtk.HBox hbox1;
		private EntryWidget entrywidget1;
		private EntryWidget entrywidget2;
		private EntryWidget entrywidget3;
		public Gtk.Entry Entry;
		/// <summary>
		/// Holds 1 January of year 1 whenever no complete valid date is present; the Date getter
		/// returns it as is.
		/// </summary>
		private DateTime date;
		/// <summary>
		/// Each part stays at -1 (or 0 before any input) until its field holds a valid value, which
		/// keeps ParseDate from building a date from partial input.
		/// </summary>
		private int month;
		private int day;
		private int year;

		protected virtual void Build ()
		{
			this.Name = "AlriMex.DateWidget";
			this.hbox1 = new Gtk.HBox ();
			this.hbox1.Name = "hbox1";
			this.hbox1.Spacing = 6;
			this.entrywidget1 = new EntryWidget ();
			this.entrywidget1.WidthRequest = 35;
			this.entrywidget1.Events = Gdk.EventMask.ButtonPressMask;
			this.entrywidget1.Name = "entrywidget1";
			this.entrywidget1.Value = "";
			this.entrywidget1.HorizontalAlign = 0f;
			this.entrywidget1.KeyboardEnabled = false;
			this.hbox1.Add (this.entrywidget1);
			Gtk.Box.BoxChild w1 = (Gtk.Box.BoxChild)this.hbox1 [this.entrywidget1];
			w1.Position = 0;
			w1.Expand = false;
			this.entrywidget2 = new EntryWidget ();
			this.entrywidget2.WidthRequest = 35;
			this.entrywidget2.Events = Gdk.EventMask.ButtonPressMask;
			this.entrywidget2.Name = "entrywidget2";
			this.entrywidget2.HorizontalAlign = 0f;
			this.entrywidget2.KeyboardEnabled = false;
			this.hbox1.Add (this.entrywidget2);
			Gtk.Box.BoxChild w2 = (Gtk.Box.BoxChild)this.hbox1 [this.entrywidget2];
			w2.Position = 1;
			w2.Expand = false;
			this.entrywidget3 = new EntryWidget ();
			this.entrywidget3.WidthRequest = 65;
			this.entrywidget3.Events = Gdk.EventMask.ButtonPressMask;
			this.entrywidget3.Name = "entrywidget3";
			this.entrywidget3.HorizontalAlign = 0f;
			this.entrywidget3.KeyboardEnabled = false;
			this.hbox1.Add (this.entrywidget3);
			Gtk.Box.BoxChild w3 = (Gtk.Box.BoxChild)this.hbox1 [this.entrywidget3];
			w3.Position = 2;
			w3.Expand = false;
			this.Add (this.hbox1);
			if (this.Child != null) {
				this.Child.ShowAll ();
			}
			this.Hide ();
		}

		public DateWidget ()
		{
			this.Build ();
			// Entry and Value refer to the day field only, not to the whole date.
			this.Entry = entrywidget1.entry;
			// These lengths match the handlers: day and month act at exactly two characters, and
			// the year at four.
			this.Entry.MaxLength = 2;
			entrywidget2.entry.MaxLength = 2;
			entrywidget3.entry.MaxLength = 4;
			entrywidget1.entry.KeyReleaseEvent += HandleKeyReleaseEvent;
			entrywidget2.entry.KeyReleaseEvent += HandleKeyReleaseEvent1;
			entrywidget3.entry.KeyReleaseEvent += HandleKeyReleaseEvent2;

			entrywidget1.entry.FocusInEvent += new FocusInEventHandler(HandleFocusInEvent);
			entrywidget2.entry.FocusInEvent += new FocusInEventHandler(HandleFocusInEvent1);
			entrywidget3.entry.FocusInEvent += new FocusInEventHandler(HandleFocusInEvent2);
		}

		/// <summary>
		/// Selecting all the text on focus lets the next digits typed replace the old value rather
		/// than add to it.
		/// </summary>
		void HandleFocusInEvent2 (object o, FocusInEventArgs args)
		{
			entrywidget3.entry.SelectRegion(0,entrywidget3.entry.Text.Length);
		}

		void HandleFocusInEvent1 (object o, FocusInEventArgs args)
		{
			entrywidget2.entry.SelectRegion(0,entrywidget2.entry.Text.Length);
		}

		void HandleFocusInEvent (object o, FocusInEventArgs args)
		{
			entrywidget1.entry.SelectRegion(0,entrywidget1.entry.Text.Length);
		}

		/// <summary>
		/// Runs only when all three stored parts are positive. An impossible combination such as
		/// day 31, month 2, year 1990 makes the DateTime constructor throw, so the date falls back
		/// to year 1 and all fields are cleared. DateChanged is raised in both cases, so listeners
		/// also receive the empty date.
		/// </summary>
		void ParseDate ()
		{
			if(year > 0 && month > 0 && day > 0)
			{
				try {
					date = new DateTime (year, month, day);
				} catch (Exception) {
					date = new DateTime (1, 1, 1);
					entrywidget1.entry.Text = "";
					entrywidget2.entry.Text = "";
					entrywidget3.entry.Text = "";
				}

				if(DateChanged != null)
					DateChanged(date);
			}
		}

		void HandleKeyReleaseEvent2 (object o, KeyReleaseEventArgs args)
		{
			if(entrywidget3.entry.Text.Length == 4)
			{
				int result;
				if(int.TryParse(entrywidget3.entry.Text, out result))
				{
					// A year is accepted only when it is below the current year, so typing the
					// current year or any later year clears the field.
					if(result < DateTime.Now.Year)
					{
						year = result;
						// ParseDate runs only when the other two fields have text, and the stored
						// parts still guard against partial values.
						if(!string.IsNullOrEmpty(entrywidget2.entry.Text) && !string.IsNullOrEmpty(entrywidget1.entry.Text))
						{
							ParseDate();
						}
					}
					else
					{
						entrywidget3.entry.Text = "";
					}
				}
				else
				{
					entrywidget3.entry.Text = "";
				}
			}
			else if(entrywidget3.entry.Text.Length == 0 && args.Event.Key == Gdk.Key.BackSpace)
			{
				// Backspace in an already empty year field steps focus back to the month field.
				entrywidget2.entry.HasFocus = true;
			}
			else
			{
				date = new DateTime(1, 1, 1);
				year = -1;
			}
		}

		void HandleKeyReleaseEvent1 (object o, KeyReleaseEventArgs args)
		{
			if(entrywidget2.entry.Text.Length == 2)
			{
				int result;
				// Month must parse to 1 through 12, so "13" or "00" clears the field. A valid
				// month moves focus to the year field before ParseDate runs.
				if(int.TryParse(entrywidget2.entry.Text, out result) && result > 0 && result <= 12)
				{
					entrywidget3.entry.HasFocus = true;
					month = result;
					if(!string.IsNullOrEmpty(entrywidget3.entry.Text) && !string.IsNullOrEmpty(entrywidget1.entry.Text))
					{
						ParseDate ();
					}
				}
				else
				{
					entrywidget2.entry.Text = "";
				}
			}
			else if(entrywidget2.entry.Text.Length == 0 && args.Event.Key == Gdk.Key.BackSpace)
			{
				date = new DateTime(1, 1, 1);
				entrywidget1.entry.HasFocus = true;
			}
			else
			{
				date = new DateTime(1, 1, 1);
				month = -1;
			}
		}

		void HandleKeyReleaseEvent (object o, KeyReleaseEventArgs args)
		{
			if(entrywidget1.entry.Text.Length == 2)
			{
				int result;
				// Day is checked only against 1 to 31 here. Whether it fits the month is left to
				// the DateTime constructor in ParseDate.
				if(int.TryParse(entrywidget1.entry.Text, out result) && result > 0 && result <= 31)
				{
					entrywidget2.entry.HasFocus = true;
					day = result;
					if(!string.IsNullOrEmpty(entrywidget3.entry.Text) && !string.IsNullOrEmpty(entrywidget2.entry.Text))
					{
						ParseDate ();
					}
				}
				else
				{
					entrywidget1.entry.Text = "";
				}
			}
			else
			{
				date = new DateTime(1, 1, 1);
				day = -1;
			}
		}

		public delegate void HandleDateChanged(DateTime datetime);
		public event HandleDateChanged DateChanged;

		public DateTime Date 
		{
			get {
				return date;
			}
			set {
				// Year 1 is the empty value: it clears all fields and resets each part to -1.
				// Neither branch calls ParseDate, so setting Date does not raise DateChanged.
				if(value.Year == 1)
				{
					this.date = value;
					day = -1;
					year = -1;
					month = -1;
					entrywidget1.entry.Text = "";
					entrywidget2.entry.Text = "";
					entrywidget3.entry.Text = "";
					return;
				}
				date = value;
				day = date.Day;
				year = date.Year;
				month = date.Month;
				// Day and month are zero padded, so 5 March shows as "05" and "03";
				// the key handlers only act on exactly two characters.
				entrywidget1.entry.Text = date.Day.ToString("00");
				entrywidget2.entry.Text = date.Month.ToString("00");
				entrywidget3.entry.Text = date.Year.ToString();
			}
		}

		public string Value 
		{
			get {
				return this.Entry.Text;
			}
			set {
				this.Entry.Text = value;
			}
		}
	}
}
