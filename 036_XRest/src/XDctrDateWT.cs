/*
 * Presents a date as three editable text fields (year, month, day) separated by two insensitive
 * "-" entries and laid over an insensitive background entry inside a Fixed, so together they look
 * like one input box. The constructor runs Build, swaps its placeholder entry out of hbox5 for
 * that Fixed, and wires each field's Changed, KeyReleaseEvent and TextInserted handlers. Typed
 * characters are filtered, focus advances when a field fills, and arrow or backspace presses at a
 * field's edge move between fields. Every change re-runs ValidateDate, which sets IsValid and the
 * ok or error picture of ImageFlag, shown in hbox5 while ShowValidationsIcon is true.
 */
using System;
using Gtk;
using Gdk;
using System.ComponentModel;
using RalnoRa.Utils;

namespace XRest
{
	[ToolboxItem(true)]
	public class XDctrDateWT : BinContainer
	{
		
		private Gtk.HBox hbox5;
		private Gtk.Entry entry1;
		private Gtk.Image ImageFlag;
		private Gtk.Fixed _MainFixed = new Fixed();
		private HBox _HBox = new HBox ();
		private Entry _EntryYear = new Entry();
		private Entry _EntryMonth = new Entry();
		private Entry _EntryDay = new Entry();
		private Entry lb1 = new Entry("-");
		private Entry lb2 = new Entry ("-");
		private Gtk.Entry bgEntry;

		public DateTime Value{
			get{
				// Joins the fields as year-month-day and parses with Convert.ToDateTime, which
				// throws a FormatException when the text does not form a date, so read IsValid
				// first.
				return Convert.ToDateTime(_EntryYear.Text+"-"+_EntryMonth.Text+"-"+_EntryDay.Text);
			}
			set{
				// DateTime.MinValue stands for "no date" and shows today instead. Writing the
				// texts fires each field's Changed handler in order day, month, year, so the year
				// write runs last and leaves focus in the month field; a day of 5 is written as
				// "05".
				if(value != DateTime.MinValue)
				{
					_EntryDay.Text = value.Day.ToString("00");
					_EntryMonth.Text = value.Month.ToString("00");
					_EntryYear.Text = value.Year.ToString("0000");
				}
				else
				{
					_EntryDay.Text = DateTime.Now.Day.ToString("00");
					_EntryMonth.Text = DateTime.Now.Month.ToString("00");
					_EntryYear.Text = DateTime.Now.Year.ToString("0000");
				}
			}
		}
		
		/// <summary>
		/// Shared by all three key-release handlers: a field jump happens on the second qualifying
		/// key release, and the count is reset to 0 only when a jump is made.
		/// </summary>
		int flag1=0;
		/// <summary>
		/// Static, so both pictures are loaded once from Constant.PathImageControls and shared by
		/// every instance.
		/// </summary>
		private static Gdk.Pixbuf _okImage = new Pixbuf (Constant.PathImageControls+"wt_ok.png");
		private static Gdk.Pixbuf _ErrorImage = new Pixbuf (Constant.PathImageControls+"wt_error.png");
		
		private bool _showValidationIcon;
		
		public bool ShowValidationsIcon{
			get{return _showValidationIcon;}
			set{
				// Validates before packing so the icon already holds the right picture when it
				// appears; setting the same value again packs and removes nothing but still calls
				// ShowAll.
				if(value && !_showValidationIcon)
				{
					ValidateDate();
					hbox5.PackEnd(ImageFlag);
				}
				else if(!value && _showValidationIcon)
				{
					hbox5.Remove(ImageFlag);
					_showValidationIcon = value;
				}
				_showValidationIcon = value;	
				ShowAll();
			}
		}
		
		/// <summary>
		/// Written only by ValidateDate and false until it first runs.
		/// </summary>
		private bool _isValid;
		
		public bool IsValid{
			get{return _isValid;}
		}

		private bool _enabled = true;
		public bool Enabled{
			get{return _enabled;}
			set{
				_enabled=value;
				// When _enabled is false the entries become insensitive and grey (208,208,208).
				// When it is true they become sensitive and white.
				if(!_enabled)
				{
					_EntryYear.Sensitive = false;
					_EntryMonth.Sensitive = false;
					_EntryDay.Sensitive = false;
					lb1.ModifyBase(StateType.Insensitive, new Gdk.Color (208, 208, 208));
					lb2.ModifyBase(StateType.Insensitive, new Gdk.Color (208, 208, 208));
					bgEntry.ModifyBase(StateType.Insensitive, new Gdk.Color (208, 208, 208));
					_EntryYear.ModifyBase(StateType.Insensitive, new Gdk.Color (208, 208, 208));
					_EntryMonth.ModifyBase(StateType.Insensitive, new Gdk.Color (208, 208, 208));
					_EntryDay.ModifyBase(StateType.Insensitive, new Gdk.Color (208, 208, 208));
				}
				else
				{
					// The separators and bgEntry stay insensitive at all times, so their
					// Insensitive colour is what is set back to white, while the editable fields
					// get white in their Normal state.
					_EntryYear.Sensitive = true;
					_EntryMonth.Sensitive = true;
					_EntryDay.Sensitive = true;
					lb1.ModifyBase(StateType.Insensitive,new Gdk.Color (255, 255, 255));
					lb2.ModifyBase(StateType.Insensitive, new Gdk.Color (255, 255, 255));
					bgEntry.ModifyBase(StateType.Insensitive, new Gdk.Color (255, 255, 255));
					_EntryYear.ModifyBase(StateType.Normal, new Gdk.Color (255, 255, 255));
					_EntryMonth.ModifyBase(StateType.Normal, new Gdk.Color (255, 255, 255));
					_EntryDay.ModifyBase(StateType.Normal, new Gdk.Color (255, 255, 255));
				}
				
			}
		}
		
		public Entry EntryDay {
			get {
				return this._EntryDay;
			}
			// Replacing the field changes only which Entry Value and ValidateDate read; the new
			// Entry is not packed into _HBox and gets none of the handlers wired in the
			// constructor. The same holds for EntryMonth and EntryYear.
			set {
				_EntryDay = value;
			}
		}
		public Entry EntryMonth {
			get {
				return this._EntryMonth;
			}
			set {
				_EntryMonth = value;
			}
		}
		public Entry EntryYear {
			get {
				return this._EntryYear;
			}
			set {
				_EntryYear = value;
			}
		}
		
		public XDctrDateWT ()
		{
			this.Build ();
			// Build's placeholder entry1 is taken out and the Fixed is packed ahead of ImageFlag,
			// keeping the icon to the right of the fields.
			hbox5.Remove (entry1);
			hbox5.Remove (ImageFlag);
			hbox5.PackStart (_MainFixed);
			hbox5.PackStart (ImageFlag);
			
			_EntryYear.WidthRequest = ViewUtils.scale(39);
			_EntryYear.ShadowType = Gtk.ShadowType.None;
			_EntryYear.HasFrame = false;
			_EntryYear.MaxLength = 4;
			_EntryYear.Changed += Handle_EntryYearChanged;
			_EntryYear.KeyReleaseEvent += Handle_EntryYearKeyReleaseEvent;
			_EntryYear.TextInserted += TextInserted;
			
			_EntryMonth.WidthRequest = ViewUtils.scale(24);
			_EntryMonth.HasFrame = false;
			_EntryMonth.ShadowType = Gtk.ShadowType.None;
			_EntryMonth.MaxLength = 2;
			_EntryMonth.Changed += Handle_EntryMonthChanged;
			_EntryMonth.KeyReleaseEvent += Handle_EntryMonthKeyReleaseEvent;
			_EntryMonth.TextInserted += TextInserted;
			
			_EntryDay.WidthRequest = ViewUtils.scale(24);
			_EntryDay.HasFrame = false;
			_EntryDay.MaxLength = 2;
			_EntryDay.ShadowType = Gtk.ShadowType.None;
			_EntryDay.KeyReleaseEvent += Handle_EntryDayKeyReleaseEvent;
			_EntryDay.Changed += Handle_EntryDayChanged;
			_EntryDay.TextInserted += TextInserted;
			
			
			// A read-only entry showing "-", made insensitive with a white base so it blends with
			// the editable fields.
			lb1.WidthRequest = ViewUtils.scale(10);
			lb1.Sensitive = false;
			lb1.ShadowType = Gtk.ShadowType.None;
			lb1.HasFrame = false;
			lb1.ModifyBase(StateType.Insensitive, new Gdk.Color (255, 255, 255));
			
			lb2.WidthRequest = ViewUtils.scale(10);
			lb2.Sensitive = false;
			lb2.ShadowType = Gtk.ShadowType.None;
			lb2.ModifyBase(StateType.Insensitive, new Gdk.Color (255, 255, 255));
			lb2.HasFrame = false;
			
			_HBox.PackStart (_EntryYear);
			_HBox.PackStart (lb1);
			_HBox.PackStart (_EntryMonth);
			_HBox.PackStart (lb2);
			_HBox.PackStart (_EntryDay);

			
			//a label disabled, para dar o aspecto que o objecto esta com sensitive false, como nos outros campos
			bgEntry = new Gtk.Entry ();
			bgEntry.Sensitive = false;
			bgEntry.WidthRequest = ViewUtils.scale(109);
			bgEntry.HeightRequest = ViewUtils.scaleHeight (23);
			bgEntry.ModifyBase(StateType.Insensitive, new Gdk.Color (255, 255, 255));
			
			// bgEntry goes in first at the origin and _HBox at (1,1) on top of it, so bgEntry's
			// frame surrounds the frameless fields; before scaling the field widths add up to
			// 39+10+24+10+24 = 107 against bgEntry's 109.
			_MainFixed.Put (bgEntry, 0,0);
			
			_HBox.BorderWidth = 0;
			_MainFixed.Put (_HBox, 1,1);
			// Removed again so the icon stays hidden until ShowValidationsIcon is set to true.
			hbox5.Remove (this.ImageFlag);
			this.ShowAll();
		}

		/// <summary>
		/// Creates hbox5 holding the entry1 placeholder and ImageFlag, adds it as this container's
		/// child and hides the container; the constructor then rearranges hbox5.
		/// </summary>
		protected virtual void Build ()
		{
			this.Name = "XRest.XDctrDateWT";
			this.hbox5 = new Gtk.HBox ();
			this.hbox5.Name = "hbox5";
			this.hbox5.Spacing = 3;
			this.entry1 = new Gtk.Entry ();
			this.entry1.WidthRequest = 100;
			this.entry1.CanFocus = true;
			this.entry1.Name = "entry1";
			this.entry1.Text = "0000  -  00  -  00";
			this.entry1.IsEditable = true;
			this.entry1.InvisibleChar = '●';
			this.hbox5.Add (this.entry1);
			Gtk.Box.BoxChild w1 = ((Gtk.Box.BoxChild)(this.hbox5 [this.entry1]));
			w1.Position = 0;
			this.ImageFlag = new Gtk.Image ();
			this.ImageFlag.Name = "ImageFlag";
			this.hbox5.Add (this.ImageFlag);
			Gtk.Box.BoxChild w2 = ((Gtk.Box.BoxChild)(this.hbox5 [this.ImageFlag]));
			w2.Position = 1;
			w2.Expand = false;
			w2.Fill = false;
			this.Add (this.hbox5);
			if ((this.Child != null)) {
				this.Child.ShowAll ();
			}
			this.Hide ();
		}

		private void TextInserted(object o, TextInsertedArgs args)
		{
			// Runs after the insertion, so it checks the character just before the insert position.
			if(!ValidateChar((o as Entry).GetChars(args.Position-1, args.Position)))
				(o as Entry).DeleteText(args.Position-1, args.Position);

		}
		
		/// <summary>
		/// Right at the end of the year (cursor position 4) counts toward flag1; the second such
		/// release moves focus to the start of the month.
		/// </summary>
		void Handle_EntryYearKeyReleaseEvent (object o, KeyReleaseEventArgs args)
		{
			if(args.Event.Key == Gdk.Key.Right && _EntryYear.Position == 4)
			{
				flag1++;
				if(flag1==2)
				{
					flag1 = 0;
					this._EntryMonth.GrabFocus();
					_EntryMonth.Position = 0;
				}
			}
		}
		
		/// <summary>
		/// Right at position 2 counts toward moving to the day; Left or BackSpace at position 0
		/// counts toward moving back to the end of the year.
		/// </summary>
		void Handle_EntryMonthKeyReleaseEvent (object o, KeyReleaseEventArgs args)
		{
			
			if(args.Event.Key == Gdk.Key.Right && _EntryMonth.Position == 2)
			{
				flag1++;
				if(flag1==2)
				{
					flag1 = 0;
					this._EntryDay.GrabFocus();
					_EntryDay.Position = 0;
				}
			}
			else if(_EntryMonth.Position == 0)
			{
				if(args.Event.Key == Gdk.Key.Left || args.Event.Key == Gdk.Key.BackSpace)
				{
					flag1++;
					if(flag1==2)
					{
						flag1 = 0;
						this._EntryYear.GrabFocus();
						_EntryYear.Position = 4;
					}
				}
			}
		}
		
		/// <summary>
		/// Left or BackSpace at the start of the day counts toward moving back to the end of the
		/// month.
		/// </summary>
		void Handle_EntryDayKeyReleaseEvent (object o, KeyReleaseEventArgs args)
		{
			if(_EntryDay.Position==0)
			{
				if(args.Event.Key == Gdk.Key.Left || args.Event.Key == Gdk.Key.BackSpace)
				{
					flag1++;
					if(flag1==2)
					{
						flag1 = 0;
						this._EntryMonth.GrabFocus();
						_EntryMonth.Position = 2;
					}
				}
			}
		}

		void Handle_EntryDayChanged (object sender, EventArgs e)
		{
			ValidateDate();
		}
		
		void Handle_EntryMonthChanged (object sender, EventArgs e)
		{
			ValidateDate();
			// A full two-digit month moves focus to the day automatically, the same way a full
			// year moves to the month below.
			if(_EntryMonth.Text.Length == 2)
			{
				this._EntryDay.GrabFocus();
				_EntryDay.Position = 0;
			}
		}
		
		void Handle_EntryYearChanged (object sender, EventArgs e)
		{
			ValidateDate();
			if(_EntryYear.Text.Length == 4)
			{
				this._EntryMonth.GrabFocus();
				_EntryMonth.Position = 0;
			}
		}

		/// <summary>
		/// Lowercases the character and rejects the listed letters and symbols; anything not
		/// listed, digits included, is accepted.
		/// </summary>
		private bool ValidateChar(string Text)
		{
			Text = Text.ToLower();
			if(Text.Equals("a") ||
			   Text.Equals("b") ||
			   Text.Equals("c") ||
			   Text.Equals("d") ||
			   Text.Equals("e") ||
			   Text.Equals("f") ||
			   Text.Equals("g") ||
			   Text.Equals("h") ||
			   Text.Equals("i") ||
			   Text.Equals("j") ||
			   Text.Equals("k") ||
			   Text.Equals("l") ||
			   Text.Equals("m") ||
			   Text.Equals("n") ||
			   Text.Equals("o") ||
			   Text.Equals("p") ||
			   Text.Equals("q") ||
			   Text.Equals("r") ||
			   Text.Equals("s") ||
			   Text.Equals("t") ||
			   Text.Equals("u") ||
			   Text.Equals("v") ||
			   Text.Equals("w") ||
			   Text.Equals("x") ||
			   Text.Equals("y") ||
			   Text.Equals("z") ||
			   Text.Equals("\\") ||
			   Text.Equals("/") ||
			   Text.Equals("|") ||
			   Text.Equals("!") ||
			   Text.Equals("\"")||
			   Text.Equals("@")||
			   Text.Equals("#")||
			   Text.Equals("`")||
			   Text.Equals("´")||
			   Text.Equals("£")||
			   Text.Equals("$")||
			   Text.Equals("§")||
			   Text.Equals("%")||
			   Text.Equals("€")||
			   Text.Equals("&")||
			   Text.Equals("(")||
			   Text.Equals("{")||
			   Text.Equals("[")||
			   Text.Equals(")")||
			   Text.Equals("]")||
			   Text.Equals("}")||
			   Text.Equals("=")||
			   Text.Equals("?")||
			   Text.Equals("'")||
			   Text.Equals("»")||
			   Text.Equals("«")||
			   Text.Equals("<")||
			   Text.Equals(">")||
			   Text.Equals(",")||
			   Text.Equals(";")||
			   Text.Equals(":")||
			   Text.Equals("_")||
			   Text.Equals("º")||
			   Text.Equals("ª")||
			   Text.Equals("~")||
			   Text.Equals("^")||
			   Text.Equals("+")||
			   Text.Equals("*")||
			   Text.Equals("-")||
			   Text.Equals(".")||Text.Equals("ç"))
            {
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// Only fully typed fields (2, 2 and 4 characters) are checked; anything shorter shows the
		/// error picture and sets IsValid to false.
		/// </summary>
		private void ValidateDate()
		{
			if(_EntryDay.Text.Length == 2 &&
			   _EntryMonth.Text.Length == 2 &&
			   _EntryYear.Text.Length == 4)
			{
				// Text that cannot be parsed as a number, such as a character that ValidateChar
				// did not reject, is shown as an error.
				int day, month, year;
				if(!int.TryParse(_EntryDay.Text, out day) ||
				   !int.TryParse(_EntryMonth.Text, out month) ||
				   !int.TryParse(_EntryYear.Text, out year))
				{
					ImageFlag.Pixbuf = _ErrorImage;
					_isValid = false;
					return;
				}
				bool isValidDate = false;
				bool isLeapYear=DateTime.IsLeapYear(year);
				// Day 0 or month 13 fail the range test; 29 in month 2 fails when the year is not
				// a leap year, while DateTime.IsLeapYear makes a leap year's February accept it;
				// 31 in month 4 fails the thirty-day branch.
				if(day<1 || day>31 || month<1 || month>12) isValidDate = false;
				else if(month==2 && day>28 && !isLeapYear) isValidDate = false;
				else if(month==2 && day>29 && isLeapYear) isValidDate = false;
				else if((month==1 || month==3 || month==5 || month==7 || month==8 || month==10 || month==12) && day>31) isValidDate = false;
				else if((month==6 || month==2 || month==4 || month==9 || month==11) && day>30) isValidDate = false;
				else isValidDate = true;
				
				
				if(isValidDate)
                {
					ImageFlag.Pixbuf = _okImage;
					_isValid = true;
				}
				else
                {
					ImageFlag.Pixbuf = _ErrorImage;
					_isValid = false;
				}
			}
			else
            {
				ImageFlag.Pixbuf = _ErrorImage;
				_isValid = false;
			}
				
			
		}
		
	}
}
