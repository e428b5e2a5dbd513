/*
 * Lets the user pick a time of day. A toggle button shows a clock icon, the current value as
 * HH:mm:ss and an arrow; turning it on opens a popup with up and down buttons for hours, minutes
 * and seconds. Each arrow click shifts _value by one unit and refreshes the button label and the
 * popup labels together. The popup window is rebuilt on every opening and torn down in PopDown,
 * which reuses the same _hoursHbox of columns and then raises HourChanged and ValueChanged with
 * the final value. Setting Value or calling SetMaxValue or SetMinValue updates the label but
 * raises no event.
 */
using System;
using SysGlobalization = System.Globalization;
using Gtk;
using Gdk;
using RalnoRa.Utils;
using Pango;

namespace XRest {
	[System.ComponentModel.ToolboxItem(true)]
	public class HourPickerXD : BinContainer {
		#region eventos
		public event HourChangedHandler HourChanged;
		public event ValueChangedHandler ValueChanged;
		#endregion

		#region Variaveis
		private DateTime _value;
		/// <summary>
		/// A default DateTime is replaced by the current time, so assigning new DateTime() yields
		/// now rather than DateTime.MinValue. The popup column labels are not touched here;
		/// BuildHourWin fills them when the popup next opens.
		/// </summary>
		public DateTime Value {
			set {
				if (value == new DateTime()) {
					_value = DateTime.Now;
					_lbHours.LabelProp = _value.ToString("HH:mm:ss");
				} else {
					_value = value;
					_lbHours.LabelProp = _value.ToString("HH:mm:ss");
				}
			}
			get {
				return _value;
			}
		}
		/// <summary>
		/// Both this and SetMinValue copy a value from GlobalVars and update only the button label;
		/// no event is raised.
		/// </summary>
		public void SetMaxValue() {
			_value = GlobalVars.GlobalMaxValueHour;
			_lbHours.LabelProp = _value.ToString("HH:mm:ss");
		}
		public void SetMinValue() {
			_value = GlobalVars.GlobalMinValueHour;
			_lbHours.LabelProp = _value.ToString("HH:mm:ss");
		}

		/// <summary>
		/// Screen position of the popup, computed in PopUp.
		/// </summary>
		private int X1,Y1;

		/// <summary>
		/// Lets a press on the popup close it. It is set true in OnMainButtonToggled and after
		/// every press, and nothing in this class sets it back to false.
		/// </summary>
		private bool CanHide;
		#endregion
			
		#region Components
		private Gtk.Button _upHourButton;
		private Gtk.Button _upMinuteButton;
		private Gtk.Button _upSecondButton;
		private Gtk.Button _downHourButton;
		private Gtk.Button _downMinuteButton;
		private Gtk.Button _downSecondButton;
		Gtk.Window hourWin;
		Gtk.ToggleButton mainButton;
		Gtk.HBox buttonHBox;
			
		// icone do controle
		Gtk.Image clockIcon;
		Gtk.Arrow buttonArrow;

		Gtk.Label _lbHours;
			
		/// <summary>
		/// Column container built once and moved into each new popup window, so it must be removed
		/// from a window before that window is destroyed.
		/// </summary>
		private Gtk.HBox _hoursHbox = new Gtk.HBox();	
		private Gtk.VBox _hourVbox = new Gtk.VBox();
		private Gtk.VBox _minutesVbox = new Gtk.VBox();
		private Gtk.VBox _sevondsVbox = new Gtk.VBox();
		Gtk.Label _hourLable;
		Gtk.Label _minuteLable;
		Gtk.Label _secondLable;

		int _fontSize = 12;
		#endregion

		#region Load
		public HourPickerXD() {
			
			_value = DateTime.Now;

			buttonHBox = new Gtk.HBox(false, 6);

			this.clockIcon = new Gtk.Image();
			this.clockIcon.Pixbuf = new Gdk.Pixbuf(Constant.PathImageCommonControls + "opening-hours-time.png", 16, 16);
			buttonHBox.PackStart(this.clockIcon, false, false, 0);

			//exibe a hora na entries
			_lbHours = new Gtk.Label(_value.ToString("HH:mm:ss"));
			_lbHours.ModifyFg(StateType.Normal, new Gdk.Color(0, 0, 0));
			_lbHours.ModifyFont(Pango.FontDescription.FromString("Arial " + ViewUtils.scaleHeight(_fontSize).ToString()));
			buttonHBox.PackStart(_lbHours, true, true, 0);

			buttonHBox.PackStart(new VSeparator(), false, false, 0);

			this.buttonArrow = new Arrow(ArrowType.Down, ShadowType.EtchedIn);
			buttonHBox.PackStart(this.buttonArrow, false, false, 0);

			mainButton = new Gtk.ToggleButton();
			mainButton.Add(buttonHBox);
			mainButton.Label = null;
			this.Add(mainButton);

			_hoursHbox.PackStart(_hourVbox, true, true, 0);
			_upHourButton = new Gtk.Button(new Gtk.Arrow(Gtk.ArrowType.Up, Gtk.ShadowType.EtchedIn));
			// Arrow buttons take no keyboard focus, neither by Tab nor on click.
			_upHourButton.CanFocus = false;
			_upHourButton.FocusOnClick = false;
			_upHourButton.Relief = ReliefStyle.None;
			_upHourButton.HeightRequest = ViewUtils.scaleHeight(35);
			_hourVbox.PackStart(_upHourButton);

			_hourLable = new Gtk.Label("24");
			_hourLable.ModifyFont(Pango.FontDescription.FromString("Arial " + ViewUtils.scaleHeight(_fontSize).ToString()));
			_hourLable.HeightRequest = ViewUtils.scaleHeight(40);
			_hourVbox.PackStart(_hourLable);

			_downHourButton = new Gtk.Button(new Gtk.Arrow(Gtk.ArrowType.Down, Gtk.ShadowType.EtchedIn));
			_downHourButton.CanFocus = false;
			_downHourButton.FocusOnClick = false;
			_downHourButton.Relief = ReliefStyle.None;
			_downHourButton.HeightRequest = ViewUtils.scaleHeight(35);
			_hourVbox.PackStart(_downHourButton);


			//_minutesVbox
			_hoursHbox.PackStart(_minutesVbox, true, true, 0);
			_upMinuteButton = new Gtk.Button(new Gtk.Arrow(Gtk.ArrowType.Up, Gtk.ShadowType.EtchedIn));
			_upMinuteButton.CanFocus = false;
			_upMinuteButton.FocusOnClick = false;
			_upMinuteButton.Relief = ReliefStyle.None;
			_upMinuteButton.HeightRequest = ViewUtils.scaleHeight(35);
			_minutesVbox.PackStart(_upMinuteButton);

			_minuteLable = new Gtk.Label("59");
			_minuteLable.ModifyFont(Pango.FontDescription.FromString("Arial " + ViewUtils.scaleHeight(_fontSize).ToString()));
			_minuteLable.HeightRequest = ViewUtils.scaleHeight(40);
			_minutesVbox.PackStart(_minuteLable);

			_downMinuteButton = new Gtk.Button(new Gtk.Arrow(Gtk.ArrowType.Down, Gtk.ShadowType.EtchedIn));
			_downMinuteButton.CanFocus = false;
			_downMinuteButton.FocusOnClick = false;
			_downMinuteButton.HeightRequest = ViewUtils.scaleHeight(35);
			_downMinuteButton.Relief = ReliefStyle.None;
			_minutesVbox.PackStart(_downMinuteButton);

			//_sevondsVbox
			_hoursHbox.PackStart(_sevondsVbox, true, true, 0);
			_upSecondButton = new Gtk.Button(new Gtk.Arrow(Gtk.ArrowType.Up, Gtk.ShadowType.EtchedIn));
			_upSecondButton.CanFocus = false;
			_upSecondButton.FocusOnClick = false;
			_upSecondButton.Relief = ReliefStyle.None;
			_upSecondButton.HeightRequest = ViewUtils.scaleHeight(35);
			_sevondsVbox.PackStart(_upSecondButton);

			_secondLable = new Gtk.Label("00");
			_secondLable.ModifyFont(Pango.FontDescription.FromString("Arial " + ViewUtils.scaleHeight(_fontSize).ToString()));
			_secondLable.HeightRequest = ViewUtils.scaleHeight(40);
			_sevondsVbox.PackStart(_secondLable);

			_downSecondButton = new Gtk.Button(new Gtk.Arrow(Gtk.ArrowType.Down, Gtk.ShadowType.EtchedIn));
			_downSecondButton.CanFocus = false;
			_downSecondButton.FocusOnClick = false;
			_downSecondButton.Relief = ReliefStyle.None;
			_downSecondButton.HeightRequest = ViewUtils.scaleHeight(35);
			_sevondsVbox.PackStart(_downSecondButton);

			LoadEvents();
			ShowAll();
		}
		#endregion

		#region constructors/events
		protected void BuildHourWin() {
			// A new popup window is created on each opening, because PopDown destroys the previous
			// one.
			hourWin = new Gtk.Window(Gtk.WindowType.Popup);
			hourWin.WidthRequest = mainButton.Allocation.Width;
			hourWin.TypeHint = Gdk.WindowTypeHint.Menu;
			hourWin.WindowPosition = WindowPosition.CenterOnParent;
			hourWin.BorderWidth = 1;
			hourWin.Resizable = false;
			hourWin.AllowGrow = false;
			hourWin.Decorated = false;
			hourWin.DestroyWithParent = true;
			hourWin.SkipPagerHint = true;
			hourWin.SkipTaskbarHint = true;
				
			// _hoursHbox was removed from the last window in PopDown, so it can be added again
			// here.
			hourWin.Add(_hoursHbox);
				
			_hourLable.LabelProp = _value.ToString("HH");
			_minuteLable.LabelProp = _value.ToString("mm");
			_secondLable.LabelProp = _value.ToString("ss");
				
			hourWin.ButtonPressEvent += OnButtonPressEvent;
		}

		private void LoadEvents() {
			mainButton.Toggled += OnMainButtonToggled;

			// DateTime arithmetic carries into the next unit: 23:59:59 plus one second shows
			// 00:00:00, and the date part of _value moves on by a day. No event is raised until
			// the popup closes.
			_upHourButton.Clicked += (sender, e) => {
				_value = _value.AddHours(1);
				RefreshLabel();
			};
			_downHourButton.Clicked += (sender, e) => {    
				_value = _value.AddHours(-1);
				RefreshLabel(); 
			};
			_upMinuteButton.Clicked += (sender, e) => {
				_value = _value.AddMinutes(1);
				RefreshLabel();
			};
			_downMinuteButton.Clicked += (sender, e) => {
				_value = _value.AddMinutes(-1);
				RefreshLabel();
			};
			_upSecondButton.Clicked += (sender, e) => {
				_value = _value.AddSeconds(1);
				RefreshLabel();
			};
			_downSecondButton.Clicked += (sender, e) => {
				_value = _value.AddSeconds(-1);
				RefreshLabel();
			};

		}


		protected void OnMainButtonToggled(object sender, EventArgs e) {

			// Only the switch to active opens the popup. PopDown sets Active back to false, which
			// fires Toggled again but does nothing here.
			if (mainButton.Active) {
				PopUp();
				CanHide = true;
			}
		}
			
		private int tmpTime;
		protected virtual void OnButtonPressEvent(object o, ButtonPressEventArgs args) {
			if (CanHide) {
				this.PopDown();
			}


			// Gdk event times are in milliseconds, and 0 means no earlier press was recorded. Two
			// presses less than 210 ms apart, for example at 1000 and 1150 (150 ms), call PopDown.
			if (tmpTime == 0) {
				tmpTime = (int)args.Event.Time;
			}else{
				int tmp = (int)args.Event.Time - tmpTime;
				tmpTime = (int)args.Event.Time;
				if (tmp < 210) {
					PopDown();
				}
			}

			CanHide = true;

		}
		#endregion

		#region methods
		public delegate void HourChangedHandler(DateTime date);
		public delegate void ValueChangedHandler(HourPickerXD sender, DateTime date);

		private void RefreshLabel() {
			_lbHours.LabelProp = _value.ToString("HH:mm:ss");
			_hourLable.LabelProp = _value.ToString("HH");
			_minuteLable.LabelProp = _value.ToString("mm");
			_secondLable.LabelProp = _value.ToString("ss");
		}
		/// <summary>
		/// Height is a fixed 110 pixels and width follows the toggle button, matching the
		/// WidthRequest set in BuildHourWin.
		/// </summary>
		private void GetHourWinSize(out int calWidth, out int calHeight) {
			// width sets to width of button.

			calWidth = mainButton.Allocation.Width;
			calHeight = 110;
		}

		private void PopUp() {
			BuildHourWin();

			int calHeight, calWidth;
			GetHourWinSize(out calWidth, out calHeight);

			this.mainButton.GdkWindow.GetOrigin(out X1, out Y1);
			// Opens below the button unless the popup's bottom would pass the screen height. In
			// that case it is placed calHeight plus 4 pixels above the button's top.
			if ((Y1 + mainButton.Allocation.Y + Allocation.Height + calHeight) > this.Screen.Height) {
				Y1 = Y1 + mainButton.Allocation.Y - calHeight - 4;
			} else {
				Y1 = Y1 + mainButton.Allocation.Y + this.Allocation.Height;
			}

			// On overflow past the right edge, the formula reduces to Screen.Width minus calWidth.
			// Example: origin 1800, button X 0, width 200, screen 1920 gives 1800 - (1800 - 1920)
			// - 200 = 1720, so the right edge sits at 1920.
			if ((X1 + mainButton.Allocation.X + calWidth) > this.Screen.Width) {
				X1 = X1 + mainButton.Allocation.X - ((X1 + mainButton.Allocation.X) - this.Screen.Width) - calWidth;
			} else {
				X1 = X1 + mainButton.Allocation.X;
			}

			this.hourWin.Move(X1,Y1);
			this.hourWin.ShowAll();
			Graber.FocusIn(hourWin);
		}

		private void PopDown() {

			this.mainButton.Active = false;
			Graber.FocusOut(hourWin);

			// Removing _hoursHbox before Destroy keeps it from being destroyed along with the
			// window, so the next PopUp can reuse it.
			hourWin.Remove(_hoursHbox);
			hourWin.Destroy();
			this.hourWin.Dispose();

			// Both events fire on every close with the current _value, whether or not it changed.
			if (HourChanged != null) {
				HourChanged(_value);
			}

			if (ValueChanged != null) {
				ValueChanged(this, _value);
			}
		}
		#endregion

	}
}
