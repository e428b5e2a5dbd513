/*
 * Builds GTK input widgets with consistent sizes and fonts for forms. Most GetNew methods create a
 * fresh widget and take its height from a stored standard. Its width comes from the stored default
 * for that kind when the width argument is negative, or from the caller's value passed through
 * ViewUtils.scale. Entries and combos then get a Sans font sized by ViewUtils.scaleHeight(10). The
 * keyboard button is the exception: it is created once and reused. Changing a Standard property
 * affects only widgets created afterwards.
 */
using System;
using Font = XRest.SkinUtilsUI.Font;
using RalnoRa.Utils;
using Pango;
using Gtk;

namespace XRest
{
	public class CommonUIUtils
	{
		public int StandardEntryHeight 
		{
			get{ return _standardEntryHeight;}
			set {_standardEntryHeight = value;}
		}
		public int StandardCheckBoxHeight 
		{
			get {return _standardCheckBoxHeight;}
			set {_standardCheckBoxHeight = value;}
		}
		public int StandardParagraph1LabelHeight 
		{
			get {return _standardParagraph1LabelHeight;}
			set {_standardParagraph1LabelHeight = value;}
		}
		public int StandardParagraph1LabelWidth 
		{
			get {return _standardParagraph1LabelWidth;}
			set {_standardParagraph1LabelWidth = value;}
		}
		public int StandardCheckBoxWidth 
		{
			get {return _standardCheckBoxWidth;}
			set {_standardCheckBoxWidth = value;}
		}
		public int StandardIntEntryWidth 
		{
			get {return _standardIntEntryWidth;}
			set {_standardIntEntryWidth = value;}
		}
		public int StandardDecimalEntryWidth 
		{
			get {return _standardDecimalEntryWidth;}
			set {_standardDecimalEntryWidth = value;}
		}
		public int StandardComboWidth 
		{
			get {return _standardComboWidth;}
			set {_standardComboWidth = value;}
		}
		public int StandardComboEntryWidth 
		{
			get {return _standardComboEntryWidth;}
			set {_standardComboEntryWidth = value;}
		}
		/// <summary>
		/// Defaults are computed once per instance, already run through ViewUtils.scale for widths
		/// and ViewUtils.scaleHeight for heights, so the GetNew methods use them as is while
		/// caller-supplied sizes are scaled at call time.
		/// </summary>
		private int _standardParagraph1LabelWidth = ViewUtils.scale (80);
		private int _standardParagraph1LabelHeight = ViewUtils.scaleHeight (25);
		private int _standardCheckBoxWidth = ViewUtils.scale (80);
		private int _standardCheckBoxHeight = ViewUtils.scaleHeight (25);
		private int _standardIntEntryWidth = ViewUtils.scale (50);
		private int _standardDecimalEntryWidth = ViewUtils.scale (100);
		/// <summary>
		/// Default width for both single-line and multi-line text entries; unlike most defaults it
		/// has no public property.
		/// </summary>
		private int _standardTextEntryWidth = ViewUtils.scale (100);
		private int _standardEntryHeight = ViewUtils.scaleHeight (25);
		private int _standardComboWidth = ViewUtils.scale (50);
		/// <summary>
		/// Shared by GetNewCombo, the List&lt;Node&gt; overload of GetNewComboXD, and the date,
		/// date-time and hour pickers.
		/// </summary>
		private int _standardComboHeight = ViewUtils.scaleHeight (25);
		/// <summary>
		/// Also the default width for GetNewCombo and both GetNewComboXD overloads, so
		/// StandardComboEntryWidth sets the default width of every combo built here.
		/// </summary>
		private int _standardComboEntryWidth = ViewUtils.scale (50);
		private int _standardComboEntryHeight = ViewUtils.scaleHeight (25);
		/// <summary>
		/// Created lazily by GetNewKeyboardButton and kept for the life of this object.
		/// </summary>
		private XDctrButtonWT keyboardButton;
		private Gtk.Window _objectWindow;
		public CommonUIUtils (Gtk.Window objectWindow)
		{
			_objectWindow = objectWindow;
		}
		/// <summary>
		/// Returns the same button on every call after the first, so all callers share one widget
		/// instance.
		/// </summary>
		public XDctrButtonWT GetNewKeyboardButton()
		{
			if (keyboardButton == null) {
				keyboardButton = new XDctrButtonWT(ButtonType.SmallBlueKeyboard);	
			}
			return keyboardButton;
		}
		/// <summary>
		/// A negative width picks the stored default, while zero or more is scaled; for example,
		/// width 120 becomes ViewUtils.scale(120). With hasSkin false the label keeps the GTK
		/// default font and fontSize has no effect.
		/// </summary>
		public Label GetNewLabel(string text = "", int width = -1, float xAlign = 0.0f, bool hasSkin = true, Font.FontSize fontSize = Font.FontSize.Paragraph1) 
		{
			Gtk.Label label = new Gtk.Label(text);
			if (width < 0){
				label.WidthRequest = StandardParagraph1LabelWidth;
			}else{
				label.WidthRequest = ViewUtils.scale(width);
			}
			label.HeightRequest = _standardParagraph1LabelHeight;
			label.Xalign = xAlign;
			if (hasSkin) {
				Font.SetLabelFont(label, false, fontSize); 
			}
			return label;
		}
		/// <summary>
		/// Configures an integer-format EntryXD; the width follows the same negative-means-default
		/// rule, falling back to StandardIntEntryWidth.
		/// </summary>
		public EntryXD GetNewEntryInt(int currentValue = 0, bool allowNegative = false, int width = -1, bool hasFrame = true)
		{
			EntryXD entry = new EntryXD ();
			entry.Format = EntryXD.FormatType.Integer;
			entry.AcceptsNegativeSignal = allowNegative;
			entry.Text = currentValue.ToString ();
			entry.HasFrame = hasFrame;
			entry.HeightRequest = _standardEntryHeight;
			if (width < 0){
				entry.WidthRequest = StandardIntEntryWidth;
			}else{
				entry.WidthRequest = ViewUtils.scale(width);
			}
			// Produces a Pango description such as "Sans 12" when ViewUtils.scaleHeight(10)
			// returns 12, so text size follows the same height scaling as the widgets.
			FontDescription fontDesc = FontDescription.FromString ("Sans " + ViewUtils.scaleHeight (10).ToString ());
			entry.ModifyFont (fontDesc);
			return entry;
		}
		public EntryXD GetNewEntryDecimal(decimal currentValue = 0, bool allowNegative = false, int width = -1, bool hasFrame = true)
		{
			EntryXD entry = new EntryXD ();
			entry.Format = EntryXD.FormatType.Decimal;
			entry.AcceptsNegativeSignal = allowNegative;
			// decimal.ToString uses the current culture, so the separator in the initial text
			// depends on it; 2.5m can appear as "2,5".
			entry.Text = currentValue.ToString ();
			entry.HasFrame = hasFrame;
			entry.HeightRequest = _standardEntryHeight;
			if (width < 0){
				entry.WidthRequest = StandardDecimalEntryWidth;
			}else{
				entry.WidthRequest = ViewUtils.scale(width);
			}
			FontDescription fontDesc = FontDescription.FromString ("Sans " + ViewUtils.scaleHeight (10).ToString ());
			entry.ModifyFont (fontDesc);
			return entry;
		}
		public EntryXD GetNewEntryText(string currentValue = "", int width = -1, int maxLength = 100, bool hasFrame = true)
		{
			EntryXD entry = new EntryXD ();
			entry.Format = EntryXD.FormatType.Text;
			entry.Text = currentValue;
			// Caps how many characters the entry accepts; the default is 100.
			entry.MaxLength = maxLength;
			entry.HasFrame = hasFrame;
			entry.HeightRequest = _standardEntryHeight;
			if (width < 0){
				entry.WidthRequest = _standardTextEntryWidth;
			}else{
				entry.WidthRequest = ViewUtils.scale(width);
			}
			FontDescription fontDesc = FontDescription.FromString ("Sans " + ViewUtils.scaleHeight (10).ToString ());
			entry.ModifyFont (fontDesc);
			return entry;
		}
		/// <summary>
		/// A negative height falls back to the single-line entry height, so callers wanting several
		/// visible lines should pass one; for example, height 80 gives ViewUtils.scaleHeight(80).
		/// </summary>
		public TextView GetNewEntryTextMultiLine(string currentValue = "", int width = -1, int height = -1, int maxLength = 500, bool hasFrame = true)
		{
			TextView entry = new TextView ();
			entry.Buffer.Text = currentValue;
			if (width < 0){
				entry.WidthRequest = _standardTextEntryWidth;
			}else{
				entry.WidthRequest = ViewUtils.scale(width);
			}
			if (height >= 0) {
				entry.HeightRequest = ViewUtils.scaleHeight (height);
			}else{
				entry.HeightRequest = _standardEntryHeight;
			}
			FontDescription fontDesc = FontDescription.FromString ("Sans " + ViewUtils.scaleHeight (10).ToString ());
			entry.ModifyFont (fontDesc);
			return entry;
		}
		public ComboBox GetNewCombo(int width = -1, bool hasFrame = true)
		{
			ComboBox combo = ComboBox.NewText();
			combo.HasFrame = hasFrame;
			combo.HeightRequest = _standardComboHeight;
			if (width < 0){
				combo.WidthRequest = _standardComboEntryWidth;
			}else{
				combo.WidthRequest = ViewUtils.scale(width);
			}
			FontDescription fontDesc = FontDescription.FromString ("Sans " + ViewUtils.scaleHeight (10).ToString ());
			// The font is set on the combo's Child rather than on the combo itself, as
			// GetNewComboEntry and GetNewComboXD do.
			combo.Child.ModifyFont (fontDesc);
			return combo;
		}
		public ComboBoxEntry GetNewComboEntry(int width = -1, bool hasFrame = true)
		{
			ComboBoxEntry combo = ComboBoxEntry.NewText();
			combo.HasFrame = hasFrame;
			combo.HeightRequest = _standardComboEntryHeight;
			if (width < 0){
				combo.WidthRequest = _standardComboEntryWidth;
			}else{
				combo.WidthRequest = ViewUtils.scale(width);
			}
			FontDescription fontDesc = FontDescription.FromString ("Sans " + ViewUtils.scaleHeight (10).ToString ());
			combo.ModifyFont (fontDesc);
			return combo;
		}
		/// <summary>
		/// A null content builds an empty combo; otherwise the array goes to the ComboBoxXD
		/// constructor. HasEntry and ExpandAll are set afterwards in both cases.
		/// </summary>
		public  ComboBoxXD GetNewComboXD(int width = -1, string[] content = null)
		{
			ComboBoxXD combo = null;
			if (content != null) {
				combo = new ComboBoxXD (content);
			}else{
				combo = new ComboBoxXD ();
			}
			combo.HasEntry = false;
			combo.ExpandAll = true;
			combo.HeightRequest = _standardComboEntryHeight;
			if (width < 0){
				combo.WidthRequest = _standardComboEntryWidth;
			}else{
				combo.WidthRequest = ViewUtils.scale(width);
			}
			FontDescription fontDesc = FontDescription.FromString ("Sans " + ViewUtils.scaleHeight (10).ToString ());
			combo.ModifyFont (fontDesc);
			return combo;
		}
		/// <summary>
		/// Works like the string overload but takes a list of Node items and uses the standard
		/// combo height instead of the combo-entry height; both heights start at
		/// ViewUtils.scaleHeight(25).
		/// </summary>
		public  ComboBoxXD GetNewComboXD(int width = -1, System.Collections.Generic.List<Node> content = null)
		{
			ComboBoxXD combo = null;
			if (content != null) {
				combo = new ComboBoxXD (content);
			}else{
				combo = new ComboBoxXD ();
			}
			combo.HasEntry = false;
			combo.ExpandAll = true;
			combo.HeightRequest = _standardComboHeight;
			if (width < 0){
				combo.WidthRequest = _standardComboEntryWidth;
			}else{
				combo.WidthRequest = ViewUtils.scale(width);
			}
			FontDescription fontDesc = FontDescription.FromString ("Sans " + ViewUtils.scaleHeight (10).ToString ());
			combo.ModifyFont (fontDesc);
			return combo;
		}
		public CheckButton GetNewCheckBox(string text = "", int width = -1, bool hasSkin = true, bool isActive = false)
		{
			Gtk.CheckButton check = new Gtk.CheckButton (text);
			if (width >= 0) {
				check.WidthRequest = ViewUtils.scale (width);
			} else {
				check.WidthRequest = StandardCheckBoxWidth;
			}
			check.HeightRequest = _standardCheckBoxHeight;
			if (hasSkin) {
				// The label text sits in the button's first child. The as cast yields null when
				// that child is not a Label, and the skin font is then skipped instead of failing.
				Label label = check.Children [0] as Gtk.Label;
				if (label != null) {
					Font.SetLabelFont (label, false, Font.FontSize.Paragraph1); 
				}
			}
			check.Active = isActive;
			return check;
		}
		/// <summary>
		/// Passing the Group of an existing radio button joins this one to it, so only one of them
		/// can be active; with no group the button starts its own group.
		/// </summary>
		public RadioButton GetNewRadioButton(string text = "", int width = -1, bool hasSkin = true, bool isActive = false, GLib.SList group = null)
		{
			RadioButton radio = new Gtk.RadioButton(text);
			if (group != null) {
				radio.Group = group;
			}
			// Unlike the check box there is no default width here: a negative width leaves GTK's
			// natural size request.
			if (width >= 0) {
				radio.WidthRequest = ViewUtils.scale (width);
			} 
			if (hasSkin) {
				Label label = radio.Children [0] as Gtk.Label;
				if (label != null) {
					Font.SetLabelFont (label, false, Font.FontSize.Paragraph1); 
				}
			}
			radio.Active = isActive;
			radio.HeightRequest = _standardCheckBoxHeight;
			return radio;
		}
		/// <summary>
		/// Width and height go through ViewUtils.scale and ViewUtils.scaleHeight even at their -1
		/// defaults, and the text is assigned by the object initializer after construction.
		/// </summary>
		public XDctrButtonWT GetNewButton(string text = "", int width = -1, int height = -1, ButtonType buttonType = ButtonType.DefaultButton)
		{
			return new XDctrButtonWT (buttonType, ViewUtils.scale (width), ViewUtils.scaleHeight (height)) { Text = text, };
		}
		/// <summary>
		/// The date, date-time and hour pickers share one pattern: set Value, take the standard
		/// combo height, and change the width only when width is zero or more.
		/// </summary>
		public XDctrDateCalendarWT GetNewDateCalendar(DateTime date, int width = -1)
		{
			XDctrDateCalendarWT calendar = new XDctrDateCalendarWT ();
			calendar.Value = date;
			calendar.HeightRequest = this._standardComboHeight;
			if (width >= 0) {
				calendar.WidthRequest = ViewUtils.scale (width);
			}
			return calendar;
		}
		public XDctrDateTimeWT GetNewDateTimeWT(DateTime dateTime, bool showSeconds = false, int width = -1)
		{
			XDctrDateTimeWT ctr = new XDctrDateTimeWT (showSeconds);
			ctr.Value = dateTime;
			ctr.HeightRequest = this._standardComboHeight;
			if (width >= 0) {
				ctr.WidthRequest = ViewUtils.scale (width);
			}
			return ctr;
		}
		public HourPickerXD GetNewTimeWT(DateTime time, int width = -1)
		{
			var tp = new HourPickerXD();
			tp.Value = time;
			tp.HeightRequest = this._standardComboHeight;
			if (width >= 0) {
				tp.WidthRequest = ViewUtils.scale (width);
			}
			return tp;
		}

	}
}
