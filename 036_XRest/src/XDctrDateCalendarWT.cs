/*
 * A date field: a toggle button showing a calendar icon, the date as yyyy-MM-dd and a down arrow
 * opens a borderless popup with year and month navigation buttons, a Gtk.Calendar and a
 * current-month button. Each opening builds the popup anew from calendarSize and _value, estimates
 * its pixel size, and places it below the button, or above it if it would run past the monitor's
 * bottom. Navigation moves only the calendar and the label; _value follows only a day selection,
 * which also raises EditValueChanged. A button press in the popup calls PopDown, which untoggles
 * the button, destroys the window and raises DateChanged and ValueChanged.
 */
using System;
using Gdk;
using Gtk;
using System.ComponentModel;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
	
	[System.ComponentModel.ToolboxItem(true)]
	public class XDctrDateCalendarWT : BinContainer, IEditorWidgetXD, IWidgetXD
	{
		
		
		/// <summary>
		/// Small, Normal and Big select popup fonts of 10, 16 and 25 scaled by
		/// ViewUtils.scaleHeight; Default falls through to the switch's default and clears the
		/// font. An unset calendarSize field is Small, value 0.
		/// </summary>
		public enum CalendarSizes
		{
			Small = 0,
			Normal,
			Big,
			Default,
		}
		
		/// <summary>
		/// Static, so it is loaded once and shared by every instance.
		/// </summary>
		private static Gdk.Pixbuf _CalImage = new Gdk.Pixbuf(Constant.PathImageControls + "calendar.png");
		
		public delegate void ClickedEvent(object sender, EventArgs args);

		public delegate void DateChangedHandler(DateTime date);

		public delegate void ValueChangedHandler(XDctrDateCalendarWT sender, DateTime date);


		/// <summary>
		/// The getter drops the time of day; the setter only updates _value and the label and
		/// raises no event. With ChangeMinValueToNow true, default(DateTime) is replaced by
		/// DateTime.Now, and its time part is kept in _value.
		/// </summary>
		public System.DateTime Value
		{
			get {return new DateTime(_value.Year, _value.Month, _value.Day,0,0,0);}
			set
			{
				if (_changeMinValueToNow && value == default(DateTime))
				{
					_value = DateTime.Now;
					_lbDate.LabelProp = _value.Date.ToString("yyyy-MM-dd");
				}
				else
				{
					_value = value;
					_lbDate.LabelProp = _value.Date.ToString("yyyy-MM-dd");
				}
			   
			}
		}

		/// <summary>
		/// Defaults to true; only the Value setter reads it, including when it is reached through
		/// EditValue.
		/// </summary>
		public bool ChangeMinValueToNow
		{
			get { return _changeMinValueToNow; }
			set {_changeMinValueToNow = value;}
		}

		/// <summary>
		/// Writes the global bound straight into _value, bypassing ChangeMinValueToNow, and raises
		/// no event.
		/// </summary>
		public void SetMinValue()
		{
			_value = GlobalVars.GlobalMinValueDate;
			_lbDate.LabelProp = _value.Date.ToString("yyyy-MM-dd");
		}
		
		public void SetMaxValue ()
		{
			_value = GlobalVars.GlobalMaxValueDate;
			_lbDate.LabelProp = _value.Date.ToString("yyyy-MM-dd");
		}
		
		
		/// <summary>
		/// Same switch as IsEnabled: both read and write _MainButton.Sensitive.
		/// </summary>
		public bool Enabled
			{
			get{return _MainButton.Sensitive;}
			set{ _MainButton.Sensitive = value;}
		}
		
		/// <summary>
		/// Read only when a popup is built or measured, so a change applies from the next opening.
		/// </summary>
		public CalendarSizes CalendarSize
		{
			get{return this.calendarSize;}
			set{this.calendarSize = value;}
		}

		/// <summary>
		/// Writes the label only; _value keeps its date, and the next Value set or day selection
		/// overwrites this text.
		/// </summary>
		public string Text
		{
			get {return _lbDate.Text;}
			set
			{
				_lbDate.Text = value;
			}
		}

		/// <summary>
		/// GetCalendarPixelSize overwrites _fontSize with a scaled popup size for Small, Normal and
		/// Big without reapplying the label font, so this getter can return that value afterwards.
		/// </summary>
		public int FontSize
		{
			get
				{
					return _fontSize;
				}
			set
				{
					_fontSize = value;
					_lbDate.ModifyFont(Pango.FontDescription.FromString("Arial " + ViewUtils.scaleHeight(_fontSize).ToString()));
				}
		}

		public event DateChangedHandler DateChanged;
		public event ValueChangedHandler ValueChanged;
		public event ClickedEvent Clicked;
		
		private Gtk.ToggleButton _MainButton;
		private Gtk.HBox hbox3;
		private Gtk.Image iconImage;
		private Gtk.Label _lbDate;
		private Gtk.VSeparator vseparator2;
		private Gtk.Arrow _arrow;
		private Gtk.Calendar _calendar;
		/// <summary>
		/// Screen coordinates of the popup, computed in PopUp.
		/// </summary>
		private int X1;
		private int Y1;
		private Gtk.Window calWin;
		
		private DateTime _value;
		private VBox _calVbox = new VBox();
		private HBox _calHbox = new HBox();
		private Label _lbYearAndMoth = new Label();
		/// <summary>
		/// Read by OnButtonPressEvent; every path shown sets it to true.
		/// </summary>
		private bool CanHide;
		/// <summary>
		/// Time of the previous popup press in milliseconds, 0 until the first press; kept across
		/// popups because it belongs to the widget.
		/// </summary>
		int tmpTime;
		private int _fontSize = 12;
		CalendarSizes calendarSize;
		private bool _changeMinValueToNow = true;
		
		
		public XDctrDateCalendarWT()
		{
			
			this.Build();
			
			this.iconImage.Pixbuf = _CalImage;
			// Black text in the normal state, with the default size of 12 scaled.
			this._lbDate.ModifyFg(StateType.Normal,new Gdk.Color (0,0,0));
			this._lbDate.ModifyFont(Pango.FontDescription.FromString("Arial " + RalnoRa.Utils.ViewUtils.scaleHeight(_fontSize).ToString()));
			this.ShowAll();
		}
		
		
		private void Build()
		{
			this.Name = "XRest.XDctrDateCalendarWT";
			// Container child XRest.XDctrDateCalendarWT.Gtk.Container+ContainerChild
			this._MainButton = new Gtk.ToggleButton();
			this._MainButton.CanFocus = true;
			this._MainButton.Name = "_MainButton";
			// Container child _MainButton.Gtk.Container+ContainerChild
			this.hbox3 = new Gtk.HBox();
			this.hbox3.Name = "hbox3";
			this.hbox3.Spacing = 6;
			// Container child hbox3.Gtk.Box+BoxChild
			this.iconImage = new Gtk.Image();
			this.iconImage.Name = "iconImage";
			this.hbox3.Add(this.iconImage);
			// The icon keeps its natural width; only the date label expands.
			Gtk.Box.BoxChild w1 = ((Gtk.Box.BoxChild)(this.hbox3[this.iconImage]));
			w1.Position = 0;
			w1.Expand = false;
			// Container child hbox3.Gtk.Box+BoxChild
			this._lbDate = new Gtk.Label();
			this._lbDate.Name = "_lbDate";
			// Placeholder shown until Value or a selection writes a date.
			this._lbDate.LabelProp = System.String.Format("0000-00-00");
			this.hbox3.Add(this._lbDate);
			Gtk.Box.BoxChild w2 = ((Gtk.Box.BoxChild)(this.hbox3[this._lbDate]));
			w2.Position = 1;
			// Container child hbox3.Gtk.Box+BoxChild
			this.vseparator2 = new Gtk.VSeparator();
			this.vseparator2.Name = "vseparator2";
			this.hbox3.Add(this.vseparator2);
			Gtk.Box.BoxChild w3 = ((Gtk.Box.BoxChild)(this.hbox3[this.vseparator2]));
			w3.Position = 2;
			w3.Expand = false;
			w3.Fill = false;
			// Container child hbox3.Gtk.Box+BoxChild
			this._arrow = new Gtk.Arrow(Gtk.ArrowType.Down, Gtk.ShadowType.None);
			this._arrow.Name = "_arrow";
			this.hbox3.Add(this._arrow);
			Gtk.Box.BoxChild w4 = ((Gtk.Box.BoxChild)(this.hbox3[this._arrow]));
			w4.Position = 3;
			w4.Expand = false;
			this._MainButton.Add(this.hbox3);
			this.Add(this._MainButton);
			if ((this.Child != null)) {
				this.Child.ShowAll();
			}
			this.Hide();
			// Toggled is the only entry point that opens the popup.
			this._MainButton.Toggled += new System.EventHandler(this.OnMainButtonToggled);
		}

		
		/// <summary>
		/// A new popup and a new calendar are built on each open, so the sizing options and _value
		/// apply only from the next open. _calVbox and _calHbox are created anew for every new
		/// popup.
		/// </summary>
		private void BuildCalWin()
		{
			//
			// calendar popup
			//
			this.calWin = new Gtk.Window(Gtk.WindowType.Popup);
			this.calWin.Name = "XDRest.DateDialogDG";
			this.calWin.Title = "DateDialogDG";
			// A Popup-type window with a menu hint, no decoration and no taskbar or pager entry,
			// shown over the parent as a drop-down.
			this.calWin.TypeHint = Gdk.WindowTypeHint.Menu;
			this.calWin.WindowPosition = Gtk.WindowPosition.CenterOnParent;
			this.calWin.BorderWidth = 1;
			this.calWin.Resizable = false;
			this.calWin.AllowGrow = false;
			this.calWin.Decorated = false;
			this.calWin.DestroyWithParent = true;
			this.calWin.SkipPagerHint = true;
			this.calWin.SkipTaskbarHint = true;
			// Fresh boxes for each popup, since PopDown destroyed the previous window and its
			// children.
			this._calVbox = new VBox();
			this._calHbox = new HBox();
			this.calWin.Add(this._calVbox);
			this._calVbox.PackStart(this._calHbox, true, true, 0);
			//
			// HandleBtPreviousYearClicked
			//
			Button _btPreviousYear = new Button();
			_btPreviousYear.Label = "<<";
			_btPreviousYear.Clicked += HandleBtPreviousYearClicked;
			this._calHbox.PackStart(_btPreviousYear, false, true, 0);
			//
			// HandleBtPreviousMonthClicked
			//
			Button _btPreviousMonth = new Button();
			_btPreviousMonth.Label = "  < ";
			_btPreviousMonth.Clicked += HandleBtPreviousMonthClicked;
			this._calHbox.PackStart(_btPreviousMonth, false, true, 0);
			//
			// calendar
			//
			this._calendar = new Gtk.Calendar();
			this._calendar.ShowHeading = false;  
			this._calendar.CanFocus = true;
			this._calendar.DaySelected+=OnCalendarDaySelected;
			
			this._calHbox.PackStart(this._calendar, true, true, 0);
			
						
			// Example: Normal sets Arial at ViewUtils.scaleHeight(16); Default, or any other
			// value, passes null to drop an earlier font override.
			switch (calendarSize)
			{
				case CalendarSizes.Small:
				{
					this._calendar.ModifyFont(Pango.FontDescription.FromString("Arial " + RalnoRa.Utils.ViewUtils.scaleHeight(10).ToString()));
					break;
				}
				case CalendarSizes.Normal:
				{
					this._calendar.ModifyFont(Pango.FontDescription.FromString("Arial " + RalnoRa.Utils.ViewUtils.scaleHeight(16).ToString()));
					break;
				}
				case CalendarSizes.Big:
				{
					this._calendar.ModifyFont(Pango.FontDescription.FromString("Arial " + RalnoRa.Utils.ViewUtils.scaleHeight(25).ToString()));
					break;
				}
				default:
					this._calendar.ModifyFont(null);
					break;
			}
			
			//
			// HandleBtNextMonthClicked
			//
			Button _btNextMonth = new Button();
			_btNextMonth.Label = " >  ";
			_btNextMonth.Clicked += HandleBtNextMonthClicked;
			this._calHbox.PackStart(_btNextMonth, false, true, 0);
			//
			// HandleBtNextYearClicked
			//
			Button _btNextYear = new Button();
			_btNextYear.Label = ">>";
			_btNextYear.Clicked += HandleBtNextYearClicked;
			this._calHbox.PackStart(_btNextYear, false, true, 0);
			
			Button _btCurrentMonth = new Button();
			// Jumps the calendar and the label to today without touching _value, so this date is
			// kept only if a day is then selected.
			_btCurrentMonth.Label = Language.Translate(10405);
			_btCurrentMonth.Clicked += delegate (object sender, EventArgs e)
			{
				this._calendar.Date = DateTime.Now;
				this._lbDate.LabelProp  = this._calendar.Date.ToString("yyyy-MM-dd");
				this._lbYearAndMoth.LabelProp = translateMonth(this._calendar.Date.ToString("MM  'de'  yyyy"));
				
				CanHide = true;
			};
			this._calVbox.PackStart(_btCurrentMonth, true, true, 0);
			
			this._lbYearAndMoth.ModifyFont(Pango.FontDescription.FromString("Arial " + RalnoRa.Utils.ViewUtils.scaleHeight(16).ToString()));
			
			this._lbYearAndMoth.LabelProp = this._calendar.Date.ToString("MM 'de' yyyy");
			
			// Opens on the date held in _value.
			this._calendar.Date = this._value;
	
			// Presses delivered to the popup window go to OnButtonPressEvent, which closes it.
			this.calWin.ButtonPressEvent+= new ButtonPressEventHandler (OnButtonPressEvent);
		}

		/// <summary>
		/// Splits on single spaces, replaces the two-digit month in piece 0 with its translated
		/// name and joins pieces 0, 1 and 2 with spaces. Adjacent spaces produce empty pieces that
		/// count toward those three, and fewer than three pieces throw IndexOutOfRangeException.
		/// Example: "03 x y" yields the text for 10358 followed by " x y".
		/// </summary>
		private string translateMonth(string engMonth)
		{
			string[] spl = engMonth.Split(' ');
			string month = spl[0];
			if (month.Contains("01"))
				month = month.Replace("01",Language.Translate(10356));
			else if (month.Contains("02"))
				month = month.Replace("02",Language.Translate(10357));
			else if (month.Contains("03"))
				month = month.Replace("03",Language.Translate(10358));
			else if (month.Contains("04"))
				month = month.Replace("04",Language.Translate(10359));
			else if (month.Contains("05"))
				month = month.Replace("05",Language.Translate(10360));
			else if (month.Contains("06"))
				month = month.Replace("06",Language.Translate(10361));
			else if (month.Contains("07"))
				month = month.Replace("07",Language.Translate(10362));
			else if (month.Contains("08"))
				month = month.Replace("08",Language.Translate(10363));
			else if (month.Contains("09"))
				month = month.Replace("09",Language.Translate(10364));
			else if (month.Contains("10"))
				month = month.Replace("10",Language.Translate(10365));
			else if (month.Contains("11"))
				month = month.Replace("11",Language.Translate(10366));
			else if (month.Contains("12"))
				month = month.Replace("12",Language.Translate(10367));
				
			return month + " " + spl[1] + " " + spl[2];    
		}

		/// <summary>
		/// The popup is built first, since the size estimate and the placement act on the new
		/// calWin.
		/// </summary>
		private void PopUp()
		{
			BuildCalWin();
			int calWidth, calHeight;
			GetCalendarPixelSize (out calWidth, out calHeight);

			_MainButton.GdkWindow.GetOrigin(out X1, out Y1);
            
			var displayRectangle = Screen.Default.GetMonitorGeometry (
				Screen.Default.GetMonitorAtWindow (_MainButton.GdkWindow));
				
			// Example: origin Y 700, button allocation Y 0, widget height 30 and popup height 200
			// on an 800-pixel-high monitor give 930, which exceeds 800, so Y becomes 700 - 200 -
			// 30 = 470, above the widget.
			if ((Y1 + _MainButton.Allocation.Y + this.Allocation.Height + calHeight) > displayRectangle.Height)
			{

				Y1 = Y1 + _MainButton.Allocation.Y - (calHeight) - this.Allocation.Height;
			}
			else
			{
				Y1 = Y1 + _MainButton.Allocation.Y + this.Allocation.Height;
			}
			

			// When the popup would pass the screen width, the formula reduces to
			// displayRectangle.Width - calWidth; a 1920-pixel monitor and a 300-pixel popup give X
			// 1620, right-aligned to the monitor.
			if ((X1 + _MainButton.Allocation.X + calWidth) > this.Screen.Width)
			{
 
                X1 = X1 + _MainButton.Allocation.X - ((X1 + _MainButton.Allocation.X) - displayRectangle.Width) - (calWidth);
			}
			else
			{
				X1 = X1 + _MainButton.Allocation.X;
				
			}

            // A popup narrower than the widget is widened to match it; a wider one keeps its own
            // width.
            if (this.Allocation.Width > calWidth)
			{
				this.calWin.WidthRequest = this.Allocation.Width;
			}

            
            calWin.Move(X1, Y1);
            calWin.ShowAll();
			// Paired with Graber.FocusOut in PopDown for the popup's lifetime.
			Graber.FocusIn(this.calWin);
		}

		private void PopDown()
		{
			// Untoggling raises Toggled again; with Active false, OnMainButtonToggled only fires
			// Clicked, so no new popup opens.
			_MainButton.Active = false;
			Graber.FocusOut(this.calWin);
			this.calWin.Destroy();
			this.calWin.Dispose();

            // Both events carry _value even when no day was selected, so listeners can receive an
            // unchanged date.
            if (DateChanged != null)
                DateChanged(_value);

			if(ValueChanged != null)
				ValueChanged(this, _value);
		}

		/// <summary>
		/// Estimates the calendar popup size in pixels from the current font size
		/// </summary>
		private void GetCalendarPixelSize(out int width, out int height)
		{
			
			//calculate the width with 3 x 0
		
			switch (calendarSize)
			{
				// Default keeps whatever _fontSize holds, such as a value set through FontSize.
				case CalendarSizes.Small:
				{
					_fontSize = ViewUtils.scaleHeight(10);
					break;
				}
				case CalendarSizes.Normal:
				{
					_fontSize = ViewUtils.scaleHeight(16);
					break;
				}
				case CalendarSizes.Big:
				{
					_fontSize = ViewUtils.scaleHeight(25);
					break;
				}
			}

			height = 0;
			width = 0;
			try
			{
				// Measures "000" in a System.Drawing font of _fontSize under the name given here;
				// the width is 11.4 times that text width and the height is eight font lines.
				// Example: if "000" measures 30 pixels, the width is (int)342.0 = 342.
				var font = new System.Drawing.Font("Arialaaaa", _fontSize);
				using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(new System.Drawing.Bitmap(1, 1)))
				{
					System.Drawing.SizeF fontSize = graphics.MeasureString("000",font);
					width = (int)(fontSize.Width * 11.4);
				}
				height = font.Height * 8;
			}
			catch(Exception e)
			{
				// Any failure in creating or measuring the font is logged, and a fixed 80x42
				// estimate is used.
				Log.Write(e);
				width = 80;
				height = 42;
			}
		}

		/// <summary>
		/// Runs when the calendar reports a day selection; it is the only popup handler that stores
		/// into _value.
		/// </summary>
		private void OnCalendarDaySelected(object sender, EventArgs e)
		{

            DateTime tmpdate = DateTime.Now;
			try
			{
				// If reading the calendar's date throws, the handler returns and leaves _value,
				// the label and CanHide unchanged.
				tmpdate = this._calendar.Date;
			}
			catch
			{
				return;
			}
            
			// On a real change EditValueChanged fires with the old date and then the new one, and
			// fires again after the store with the new date twice; selecting the same day fires it
			// only once.
			if (_value != _calendar.Date)
			{
				if (EditValueChanged != null)
				{
					EditValueChanged(this, new EditValueChangedEventArgs(_value, _calendar.Date));
				}
			}
			this._value = _calendar.Date;
			this._lbDate.LabelProp  = _value.ToString("yyyy-MM-dd");
			this._lbYearAndMoth.LabelProp = translateMonth(_value.ToString("MM  'de'  yyyy"));
			CanHide = true;
			if (EditValueChanged != null){ EditValueChanged(this, new EditValueChangedEventArgs (_value, _calendar.Date)); }
		}



		private void HandleBtNextYearClicked(object sender, EventArgs e)
		{
            DateTime tmpdate = DateTime.Now;
			try
			{
				// The trial AddYears catches ArgumentOutOfRangeException at the DateTime limits,
				// so the calendar stays where it is instead of throwing; the other three
				// navigation handlers use the same guard.
				tmpdate = this._calendar.Date.AddYears(1);
			}
			catch
			{
				return;
			}
            
			// The label follows the calendar here, while _value still holds the last selected day.
			this._calendar.Date = this._calendar.Date.AddYears(1);
			this._lbDate.LabelProp  = _calendar.Date.ToString("yyyy-MM-dd");
			this._lbYearAndMoth.LabelProp = translateMonth(this._calendar.Date.ToString("MM  'de'  yyyy"));
			CanHide = true;
		}


		private void HandleBtPreviousMonthClicked(object sender, EventArgs e)
		{
            DateTime tmpdate = DateTime.Now;
			try
			{
				tmpdate = this._calendar.Date.AddMonths(-1);
			}
			catch
			{
				return;
			}
            
			// AddMonths clamps the day: March 31 moves to the last day of February.
			this._calendar.Date = this._calendar.Date.AddMonths(-1);
			this._lbDate.LabelProp  = _calendar.Date.ToString("yyyy-MM-dd");
			this._lbYearAndMoth.LabelProp = translateMonth(this._calendar.Date.ToString("MM  'de'  yyyy"));
			CanHide = true;
		}

		private void HandleBtPreviousYearClicked(object sender, EventArgs e)
		{
            DateTime tmpdate = DateTime.Now;
			try
			{
				tmpdate = this._calendar.Date.AddYears(-1);
			}
			catch
			{
				return;
			}
            
			this._calendar.Date = this._calendar.Date.AddYears(-1);
			this._lbDate.LabelProp  = _calendar.Date.ToString("yyyy-MM-dd");
			this._lbYearAndMoth.LabelProp = translateMonth(this._calendar.Date.ToString("MM  'de'  yyyy"));
			CanHide = true;
		}

		private void HandleBtNextMonthClicked(object sender, EventArgs e)
		{
            DateTime tmpdate = DateTime.Now;
			try
			{
				tmpdate = this._calendar.Date.AddMonths(1);
			}
			catch
			{
				return;
			}
            
			this._calendar.Date = this._calendar.Date.AddMonths(1);
			this._lbDate.LabelProp  = _calendar.Date.ToString("yyyy-MM-dd");
			this._lbYearAndMoth.LabelProp = translateMonth(this._calendar.Date.ToString("MM  'de'  yyyy"));
			CanHide = true;

		}

		/// <summary>
		/// Opens the popup only on activation; Clicked fires on every toggle, including the
		/// deactivation done by PopDown.
		/// </summary>
		void OnMainButtonToggled (object sender, EventArgs e)
		{
			
			if(this._MainButton.Active)
			{
				PopUp();
				CanHide = true;
			}

			if(this.Clicked != null)
				Clicked(sender, e);			
			
		}


		protected  virtual void OnButtonPressEvent(object o, ButtonPressEventArgs args)
		{
			// Every path shown leaves CanHide true, so a press normally closes the popup at once.
			if (CanHide == true)
				PopDown();
			
			//Foi necessario usar esse controle pois no linux o evento é chamado sempre da segunda vez
			if (tmpTime == 0)
				tmpTime = (int)args.Event.Time;
			else
			{
				// Gdk event times are in milliseconds: a previous time of 5000 and a current time
				// of 5150 give 150, which is under 210, so PopDown runs again.
				int Difftime = (int)args.Event.Time - tmpTime;
				tmpTime = (int)args.Event.Time;
				if (Difftime < 210)
				{
					PopDown();
				}
			}
			// Left true for the next press.
			CanHide = true;
		}

		
		#region IEditorXD Implementation
		
		public event EventHandler<EditValueChangedEventArgs> EditValueChanged;

		public object EditValue
		{
			// The getter returns the date at midnight, so a DateTime with a time part never equals
			// it and always raises the event; the event receives the incoming value first and the
			// current Value second.
			get {return Value;}
			set
			{
				// Compares the values, and the event fires only when they differ. A value that is
				// not a DateTime throws at the cast after the event.
				if(!object.Equals(EditValue, value))
				if (EditValueChanged != null){EditValueChanged(this, new EditValueChangedEventArgs (value, Value));}
				Value = (DateTime)value;
			}
		}
		
		public bool IsEnabled
		{
			get{return _MainButton.Sensitive;}
			set{ _MainButton.Sensitive = value;}
		}
		
		public Widget GetWidget()
		{
			return this;
		}
		
		public Func<object, bool> Validate
		{	get; set; }
		
		#endregion
	
		#region IWidgetXD implementation
		/// <summary>
		/// Explicit interface members forward to the widget's own Name, WidthRequest and
		/// HeightRequest.
		/// </summary>
		string IWidgetXD.Name
		{
			get { return Name;}
			set { Name = value;}
		}

		int IWidgetXD.WidthRequest
		{
			get { return WidthRequest;}
			set { WidthRequest = value;}
		}

		int IWidgetXD.HeightRequest
		{
			get { return HeightRequest;}
			set { HeightRequest = value;}
		}
		#endregion
	}
}
