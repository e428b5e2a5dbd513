/*
 * Shows a modal GTK prompt in one of two forms: a single number or text entry, or a form built
 * from a dictionary of RequestUIParameter with one editable row per entry. Each constructor builds
 * its widgets inside a Fixed and then hosts that Fixed in either a Dialog or a toplevel Window, as
 * chosen by WindowMode. Run and GetDataParameters show the Dialog and block inside Dlg.Run. In
 * Normal mode the caller uses ShowWin instead and gets the result only through OnEnterPressEvent.
 * In the form mode, change handlers find a widget's row through the widget's Name, which holds the
 * parameter key, and write edits straight into _parameters.
 */
using System;
using Gdk;
using Gtk;
using System.Collections.Generic;
using RalnoRa.Utils;
using RalnoRa.Entities;
using System.Linq;

namespace XRest
{
	public class RequestWindowDG
	{
		/// <summary>
		/// Receives the final text when Enter or an OK button closes the window; in the parameter
		/// form that text is always the empty _Value.
		/// </summary>
		public delegate void OnEnterPress(String Value);
		public event OnEnterPress OnEnterPressEvent;
		/// <summary>
		/// Picks which single entry is built and whether the keyboard button opens the numeric
		/// keyboard or the text keyboard.
		/// </summary>
		public enum TextEntryFormar
		{
			NumbersOnly = 0,
			DecimalValues = 1,
			Text = 2
		}
		public enum WindowMode
		{
			Dialog = 0,
			Normal = 1
		}

		/// <summary>
		/// Only one of Win and Dlg is created, matching _windowMode, and the close handlers use the
		/// matching one.
		/// </summary>
		private Gtk.Window Win = null;
		private Dialog Dlg = null;

		Fixed MainFixed = null;
		Label TitleLabel = null;
		XDctrButtonWT KBButton, OkButton;
		EntryXD MainNumberEntry = null;
		EntryXD MainTextEntry = null;
		/// <summary>
		/// Only the single-value constructor sets this, so in the parameter form it keeps the
		/// default NumbersOnly and the keyboard button takes the numeric path.
		/// </summary>
		TextEntryFormar _textEntryFormat;
		WindowMode _windowMode;
		private Gtk.Window _ParentWin = null;
		VBox mainVBox = null;

		private String _Title = "";
		/// <summary>
		/// Set only from the single entry on Enter or OK, so Escape and the parameter form leave it
		/// empty.
		/// </summary>
		private String _Value = "";

		/// <summary>
		/// Base size of the single-value layout; the parameter form adds one row height per
		/// parameter to windowHeight.
		/// </summary>
		private Int32 windowWidth = ViewUtils.scale(400);
		private Int32 windowHeight = ViewUtils.scaleHeight(230);

		/// <summary>
		/// Reads or writes whichever single entry exists; in the parameter form both are null, so
		/// get returns "" and set does nothing.
		/// </summary>
		public String SugestionValue
		{
			get
			{
				if (MainNumberEntry != null)
					return MainNumberEntry.Text;

				if (MainTextEntry != null)
					return MainTextEntry.Text;

				return "";
			}
			set
			{
				if (MainNumberEntry != null)
					MainNumberEntry.Text = value;
				else if (MainTextEntry != null)
					MainTextEntry.Text = value;
			}
		}

		private Dictionary<string, RequestUIParameter> _parameters;

		public RequestWindowDG(Gtk.Window ParentWin, WindowMode windowMode, String Title,
			Dictionary<string, RequestUIParameter> parameters)
		{
			_ParentWin = ParentWin;
			_windowMode = windowMode;
			_Title = Title;
			// The dictionary is copied but its RequestUIParameter objects are shared, so edits to
			// their Value or CurrentValue also reach the caller's objects.
			_parameters = new Dictionary<string, RequestUIParameter>(parameters);
			// For example, three parameters add 3 × scaleHeight(29), one row each, matching the
			// row height set below.
			windowHeight += (_parameters.Count * ViewUtils.scaleHeight(29));
			BuildParameterWindow();
		}

		private void BuildParameterWindow()
		{
			MainFixed = new Fixed();
			SkinUtilsUI.Background.SetFixedBackgroundColor(MainFixed, windowWidth, windowHeight);


			mainVBox = new VBox(false, 6);
			mainVBox.BorderWidth = (uint)ViewUtils.scaleHeight(15);
			mainVBox.WidthRequest = windowWidth;
			mainVBox.HeightRequest = windowHeight;
			MainFixed.Put(mainVBox, 0, 0);

			TitleLabel = new Gtk.Label(_Title);
			TitleLabel.WidthRequest = ViewUtils.scale(400);
			TitleLabel.HeightRequest = ViewUtils.scaleHeight(50);
			SkinUtilsUI.Font.SetLabelFont(TitleLabel);
			TitleLabel.ModifyFont(Pango.FontDescription.FromString("Arial " + ViewUtils.scale(15).ToString()));
			mainVBox.PackStart(TitleLabel, false, false, 0);

			// Rows follow the dictionary's enumeration order, and each input widget takes the
			// parameter key as its Name so the change handlers can find the entry.
			foreach(var parameter  in _parameters)
			{
				HBox topHbox = new HBox (false, 6);
				topHbox.HeightRequest = ViewUtils.scaleHeight (29);
				mainVBox.PackStart (topHbox, false, false, 0);

				Label l = new Label(parameter.Value.Caption);
				l.Xalign = 0f;
				l.WidthRequest = 100;
				SkinUtilsUI.Font.SetLabelFontColor(l, "");
				topHbox.PackStart(l, false, false, 0);

				// Dispatches on the runtime type of Value, which must be non-null because GetType
				// is called on it.
				Type tp = parameter.Value.Value.GetType();
				// A DateTime gets an hour picker when ControlType is TimePicker and a calendar
				// otherwise.
				if (tp == typeof (DateTime)) {
					if (parameter.Value.ControlType ==
					    RequestControlTypes.TimePicker ) 
					{
						var tmrPick = new HourPickerXD ();
						tmrPick.Name = parameter.Key;
						tmrPick.Value = Convert.ToDateTime (parameter.Value.Value);
						tmrPick.ValueChanged += TimerPickerChange;
						topHbox.PackStart (tmrPick, true, true, 0);
					} else{
						var calendar = new XDctrDateCalendarWT();
						calendar.Name = parameter.Key;
						calendar.Value = Convert.ToDateTime(parameter.Value.Value);
						calendar.ValueChanged += CalendarDateChange;
						topHbox.PackStart(calendar, true, true, 0);
					}
				}
				else if ( tp == typeof(decimal) || tp == typeof(float)) 
				{
					var entry = new EntryXD();
					entry.Name = parameter.Key;
					entry.AcceptsNegativeSignal = false;
					entry.Format = EntryXD.FormatType.Decimal;
					entry.Text = Convert.ToString(parameter.Value.Value);
					entry.Changed += EntryChange;
					topHbox.PackStart(entry, true, true, 0);
				}
				else if (tp == typeof(int))
				{
					var entry = new EntryXD();
					entry.Name = parameter.Key;
					entry.AcceptsNegativeSignal = false;
					entry.Format = EntryXD.FormatType.Integer;
					entry.Text = Convert.ToString(parameter.Value.Value);
					entry.Changed += EntryChange;
					topHbox.PackStart(entry, true, true, 0);
				}
				else if (tp == typeof(string[]))
				{
					var comboBox = new ComboBoxXD((String[])parameter.Value.Value);
					comboBox.Active = 0;
					comboBox.HasEntry = false;
					comboBox.Name = parameter.Key;
					comboBox.Changed += ComboChange;
					parameter.Value.CurrentValue = 0;
					topHbox.PackStart (comboBox, true, true, 0);
				}
				else if(tp == typeof(Entity))
				{
					var entity = (Entity) parameter.Value.Value;
					var entryText = new EntryXD();
					entryText.Name = parameter.Key;
					entryText.Text = entity.Name;
					entryText.IsEditable = false;
					topHbox.PackStart(entryText, true, true, 0);
					var entityButton =  new XDctrButtonWT (RalnoRa.Utils.ButtonType.Edit);
					// Offers only active entities with EntityType 0 and a KeyId other than "0",
					// with an extra translated entry whose KeyId is null placed first.
					var tempEntityList = RalnoRa.Utils.GlobalVars.GlobalListEntity.Where(x => 
                                                                (!x.Inactive && x.EntityType == 0 && x.KeyId != "0")).ToList ();
					tempEntityList.Insert(0, new Entity() {
                        Name = RalnoRa.Utils.Localization.Language.Translate(34),
                        KeyId = null
                    });

					// Picking an item replaces the parameter's Value with that Entity; a null
					// selection leaves both the text and the value unchanged.
					entityButton.Clicked+=(sender) => {
						var entityListSearchUI = new QuickListSearchUI<Entity>(_ParentWin, tempEntityList, 
							QuickSearchTypes.Customers, 800, 600 ); 
						var resetEntity = entityListSearchUI.GetSelectedItem();
						if(resetEntity != null){
							entryText.Text = resetEntity.Name;
							if(_parameters.ContainsKey (entryText.Name)) {
								_parameters[entryText.Name].Value = resetEntity;
							}
						}

					};
					topHbox.PackStart(entityButton, false, false, 0);
				} 
				else 
				{
					var entry = new EntryXD();
					entry.Name = parameter.Key;
					entry.Text = Convert.ToString(parameter.Value.Value);
					entry.Changed += EntryChange;
					topHbox.PackStart(entry, true, true, 0);
				}
			}

			HBox hbox = new HBox(false, 6);
			// Packed at the end so the buttons sit at the bottom of the VBox, below the parameter
			// rows.
			mainVBox.PackEnd(hbox, false, false, 0);

			KBButton = new XDctrButtonWT(RalnoRa.Utils.ButtonType.KeyboardB);
			KBButton.Image = new Gdk.Pixbuf(Constant.PathImageControls + "keyboard.png", 50, 50, true);
			KBButton.ButtonPressEvent += OnKBButtonClicked;
			hbox.PackStart(KBButton, false, false, 0);

			OkButton = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Sale);
			OkButton.Text = String.Empty;
			OkButton.HeightRequest = ViewUtils.scaleHeight(50);
			OkButton.ButtonPressEvent += OnButtonParameterOkClicked;
			hbox.PackEnd(OkButton, false, false, 0);

			// A Dialog holds one child, so its default VBox is removed before MainFixed is added.
			if (_windowMode == WindowMode.Dialog)
			{
				Dlg = new Dialog();
				Dlg.Modal = true;
				Dlg.TransientFor = _ParentWin;
				Dlg.TypeHint = WindowTypeHint.Dialog;
				Dlg.Decorated = false;
				Dlg.WindowPosition = WindowPosition.CenterOnParent;

				Dlg.Remove(Dlg.VBox);
				Dlg.Add(MainFixed);
			}
			else
			{
				Win = new Gtk.Window(Gtk.WindowType.Toplevel);
				Win.Modal = true;
				Win.TransientFor = _ParentWin;
				Win.TypeHint = WindowTypeHint.Dialog;
				Win.Decorated = false;
				Win.WindowPosition = WindowPosition.CenterOnParent;
				Win.Add(MainFixed);
			}
		}

		/// <summary>
		/// Each change handler ignores a widget whose Name is not a key of _parameters.
		/// </summary>
		protected void TimerPickerChange(HourPickerXD sender, DateTime date){
			if(_parameters.ContainsKey(sender.Name)) {
				_parameters[sender.Name].Value = date;
			}
		}

		protected void EntryChange(object sender, EventArgs e)
		{
			// If the sender is not an EntryXD, origine is null and ContainsKey would then throw.
			EntryXD origine = sender as EntryXD;
			if(_parameters.ContainsKey(origine.Name)) {
				// Converts the typed text back to the type the parameter started with, so a
				// decimal stays a decimal; text that does not parse in that type leaves the
				// previous value in place.
				try {
					// For example, an int parameter with text "12" becomes 12, while a cleared
					// field ("") throws FormatException and keeps the old number.
					_parameters[origine.Name].Value = Convert.ChangeType (
						origine.Text, _parameters[origine.Name].Value.GetType());
				} catch (FormatException) {
				} catch (OverflowException) {
				}
			}
		}

		protected void ComboChange(object sender, EventArgs e)	
		{
			ComboBoxXD comboBox = sender as ComboBoxXD;
			if(_parameters.ContainsKey(comboBox.Name)) {
				// Stores only the index; the chosen string must be looked up in the array still
				// held in Value.
				_parameters[comboBox.Name].CurrentValue = comboBox.Active;
			}
		}

		protected void CalendarDateChange(XDctrDateCalendarWT sender, DateTime date)
		{
			if(_parameters.ContainsKey(sender.Name)) {
				_parameters[sender.Name].Value = Convert.ToDateTime(date);
			}
		}

		/// <summary>
		/// Single-value form; _parameters stays null, so GetDataParameters on this instance returns
		/// null after the dialog closes.
		/// </summary>
		public RequestWindowDG(Gtk.Window ParentWin, WindowMode windowMode, TextEntryFormar textEntryFormat, String Title)
		{
			_ParentWin = ParentWin;
			_textEntryFormat = textEntryFormat;
			_windowMode = windowMode;

			_Title = Title;
			BuildWindow();
		}

		/// <summary>
		/// Uses absolute scaled positions: the entry sits at (20,65), and both buttons sit at y 160
		/// with the keyboard button at x 20 and OK at x 320.
		/// </summary>
		private void BuildWindow()
		{
			MainFixed = new Fixed();

			TitleLabel = new Gtk.Label(_Title);
			TitleLabel.WidthRequest = ViewUtils.scale(400);
			TitleLabel.HeightRequest = ViewUtils.scaleHeight(50);
			SkinUtilsUI.Font.SetLabelFont(TitleLabel);
			TitleLabel.ModifyFont(Pango.FontDescription.FromString("Arial " + ViewUtils.scale(25).ToString()));
			MainFixed.Put(TitleLabel, 0,ViewUtils.scaleHeight(10));

			// NumbersOnly and DecimalValues share MainNumberEntry and differ only in its Format.
			if(_textEntryFormat != TextEntryFormar.Text)
			{
				MainNumberEntry = new EntryXD();
				MainNumberEntry.Format = (_textEntryFormat == TextEntryFormar.DecimalValues) ? EntryXD.FormatType.Decimal : EntryXD.FormatType.Integer;
				MainNumberEntry.WidthRequest = ViewUtils.scale(360);
				MainNumberEntry.HeightRequest = ViewUtils.scaleHeight(80);
				MainNumberEntry.FontSize = ViewUtils.scale(42);
				MainFixed.Put(MainNumberEntry, ViewUtils.scale(20), ViewUtils.scaleHeight(65));
				MainNumberEntry.KeyReleaseEvent += OnKeyRelease;
			}
			else
			{
				MainTextEntry = new EntryXD();
				MainTextEntry.Format = EntryXD.FormatType.Text;
				MainTextEntry.WidthRequest = ViewUtils.scale(360);
				MainTextEntry.HeightRequest = ViewUtils.scaleHeight(80);
				MainTextEntry.FontSize = ViewUtils.scale(42);

				
				MainFixed.Put(MainTextEntry, ViewUtils.scale(20), ViewUtils.scaleHeight(65));
				MainTextEntry.KeyReleaseEvent += OnKeyRelease;
			}

			KBButton = new XDctrButtonWT(RalnoRa.Utils.ButtonType.KeyboardB);
			KBButton.Image = new Gdk.Pixbuf(Constant.PathImageControls + "keyboard.png", 50, 50, true);
			KBButton.ButtonPressEvent += OnKBButtonClicked;
			MainFixed.Put(KBButton, ViewUtils.scale(20), ViewUtils.scaleHeight(160));

			OkButton = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Sale);
			OkButton.Text = String.Empty;
			OkButton.HeightRequest = ViewUtils.scaleHeight(50);
			OkButton.ButtonPressEvent += OnOkButtonClicked;
			MainFixed.Put(OkButton, ViewUtils.scale(320), ViewUtils.scaleHeight(160));

			SkinUtilsUI.Background.SetFixedBackgroundColor(MainFixed, windowWidth, windowHeight);

			if (_windowMode == WindowMode.Dialog)
			{
				Dlg = new Dialog();
				Dlg.Modal = true;
				Dlg.TransientFor = _ParentWin;
				Dlg.TypeHint = WindowTypeHint.Dialog;
				Dlg.Decorated = false;
				Dlg.WindowPosition = WindowPosition.CenterOnParent;

				Dlg.Remove(Dlg.VBox);
				Dlg.Add(MainFixed);
			}
			else
			{
				Win = new Gtk.Window(Gtk.WindowType.Toplevel);
				Win.Modal = true;
				Win.TransientFor = _ParentWin;
				Win.TypeHint = WindowTypeHint.Dialog;
				Win.Decorated = false;
				Win.WindowPosition = WindowPosition.CenterOnParent;
				Win.Add(MainFixed);
			}
		}

		/// <summary>
		/// Blocks until the dialog closes, then returns what Enter or OK stored; Escape returns "".
		/// In Normal mode it shows nothing and returns "" at once.
		/// </summary>
		public String Run()
		{
			if (Dlg != null)
			{
				Dlg.ShowAll();
				Dlg.Run();

				return _Value;
			}

			return "";
		}

		/// <summary>
		/// Blocks like Run, then returns the working dictionary with the edits the handlers wrote
		/// into it.
		/// </summary>
		public Dictionary<string, RequestUIParameter>  GetDataParameters()
		{
			if (Dlg != null)
			{
				Dlg.ShowAll();
				Dlg.Run();
				return _parameters;
			}

			return null;
		}

		/// <summary>
		/// Non-blocking; a Normal-mode caller must listen to OnEnterPressEvent to get the value.
		/// </summary>
		public void ShowWin()
		{
			
			if (Win != null)
				Win.ShowAll();
		}

		/// <summary>
		/// Attached only to the single entry. Escape closes the window without storing _Value or
		/// raising the event.
		/// </summary>
		protected void OnKeyRelease(object o, Gtk.KeyReleaseEventArgs args)
		{
			if (args.Event.Key == Gdk.Key.Escape)
			{
				if (_windowMode == WindowMode.Dialog)
				{
					Dlg.Destroy();
					Dlg.Dispose();
				}
				else
				{
					Win.Destroy();
					Win.Dispose();
				}
			}

			if (args.Event.Key == Gdk.Key.Return || args.Event.Key == Gdk.Key.KP_Enter)
			{
				if(_textEntryFormat != TextEntryFormar.Text)
				{
					_Value = MainNumberEntry.Text;
				}
				else
				{
					_Value = MainTextEntry.Text;
				}

				if (_windowMode == WindowMode.Dialog)
				{
					Dlg.Destroy();
					Dlg.Dispose();
				}
				else
				{
					Win.Destroy();
					Win.Dispose();
				}

				// Unlike the OK button, Enter raises the event only for non-blank text.
				if (OnEnterPressEvent != null && !_Value.Trim().Equals(""))
				{
					OnEnterPressEvent(_Value);
				}
			}
		}

		/// <summary>
		/// Reads no widget, because the change handlers have already written every edit into
		/// _parameters; the event receives the empty _Value.
		/// </summary>
		protected void OnButtonParameterOkClicked(object o, Gtk.ButtonPressEventArgs args)
		{
		
				
				if (_windowMode == WindowMode.Dialog)
				{
					Dlg.Destroy();
					Dlg.Dispose();
				}
				else
				{
					Win.Destroy();
					Win.Dispose();
				}

				if (OnEnterPressEvent != null)
				{
					OnEnterPressEvent(_Value);
				}
			

			
		}

		/// <summary>
		/// Raises the event even when the text is blank.
		/// </summary>
		protected void OnOkButtonClicked(object o, Gtk.ButtonPressEventArgs args)
		{
			if(_textEntryFormat != TextEntryFormar.Text)
			{

				_Value = MainNumberEntry.Text;


			}
			else
			{
				_Value = MainTextEntry.Text;
			}

			if (_windowMode == WindowMode.Dialog)
			{
				Dlg.Destroy();
				Dlg.Dispose();
			}
			else
			{
				Win.Destroy();
				Win.Dispose();
			}

			if (OnEnterPressEvent != null)
			{
				OnEnterPressEvent(_Value);
			}


		}

		protected void OnKBButtonClicked(object o, Gtk.ButtonPressEventArgs args)
		{
			if (_textEntryFormat != TextEntryFormar.Text)
			{
				// The numeric keyboard takes Win as its parent, which is null in Dialog mode.
				MacEmployeeKeyboardWT keyboard = new MacEmployeeKeyboardWT(Win, _Title, 0);

				keyboard.OnOKClickedEvent += delegate(double Value) {
					int val = 0;
					// The keyboard reports a double; outside decimal mode its ToString of a value with
					// a fraction fails Int32.TryParse, leaving val at 0, so only whole numbers reach the entry.
					Int32.TryParse(Value.ToString(), out val);
					// With a keyboard value of 12.5, DecimalValues gives "12.5" and NumbersOnly
					// gives "0"; with 12, both give "12".
					string txt = (_textEntryFormat == TextEntryFormar.DecimalValues) ? Value.ToString() : val.ToString();
					// Targets the single number entry if it exists; otherwise, in the parameter
					// form, it targets whichever EntryXD has focus in Win or in Dlg.
					if(MainNumberEntry != null)
					{
						MainNumberEntry.Text = txt;
					}
					else if(Win != null && Win.Focus != null && Win.Focus is EntryXD)
					{
						(Win.Focus as EntryXD).Text = txt;
					}
					else if (Dlg != null && Dlg.Focus != null && Dlg.Focus is EntryXD)
					{
						(Dlg.Focus as EntryXD).Text = txt;
					}
				};

				keyboard.ShowAll();
			}
			else
			{
				if (_windowMode == WindowMode.Dialog)
				{
					// The text keyboard is bound by reference to MainTextEntry, and the host
					// window is shown again afterwards.
					KeyboardWT keyboard = new KeyboardWT(Dlg, ref MainTextEntry, false);
					Dlg.ShowAll();
				}
				else
				{
					KeyboardWT keyboard = new KeyboardWT(Win, ref MainTextEntry, false);
					Win.ShowAll();
				}
			}
			
		}
	}
}
