/*
 * A custom button widget built from nested containers. An outer event box's background shows as
 * the border, and an inner event box's border width sets that border's thickness. A no-window
 * Fixed layer inside stacks a background image, a vertical box holding an image and the label, and
 * a separate centre label. Pointer press and release switch the colours between the resting set
 * and the click-effect set, and release raises Clicked unless the pointer left while pressed. Size
 * allocation re-wraps the label and resizes the inner children and background image, and the
 * setters write straight into child widgets that MyBuild creates.
 */
using System;
using System.ComponentModel;
using Gtk;

using Pango;
using Font=Pango.Font;
using System.Drawing;
using Gdk;
using RalnoRa;
using RalnoRa.Utils;
using System.Collections.Generic;
using System.Linq;

namespace XRest
{
	[ToolboxItem(true)]
	public class ButtonXD : ButtonContainer
	{
		public delegate void ClickedEventHandler(ButtonXD button);
		public event ClickedEventHandler Clicked;
		/// <summary>
		/// On shows click-effect colours for a press; Off returns to resting colours, or flips and
		/// shows the toggle state on toggle buttons (see ModifyButtonColor).
		/// </summary>
		protected enum ColorMode {
			On,
			Off
		}

		/// <summary>
		/// LabelPosition converts these to a box slot with Convert.ToInt32, so Top is 0, Buttom 2
		/// and Default 3; Center instead uses the overlaid CenterLabel.
		/// </summary>
		public enum Position {
			Top, Center, Buttom, Default
		}

		private Gtk.EventBox EvBoxBorderColor;
		private Gtk.EventBox EvBoxBackgroundColor;
		private Gtk.Fixed MainFixed;
		private Gtk.Image BackgroundImage;
		private Gtk.VBox MainVbox;
		private Gtk.Label ButtonLabel;
		private Gtk.Label CenterLabel;
		private Gtk.Image ButtonImage;
		private Gtk.Box.BoxChild LabelBoxProp;
		private Gtk.Box.BoxChild ImageBoxProp;

		#region propriedades
		public override RalnoRa.Utils.BindingKey BindingKey {
			// The key text is prepended in small markup only when the label, with line breaks
			// removed, does not already contain it, so assigning the same key twice does not stack
			// copies.
			set {
				base.BindingKey = value;
				if(value != null && !String.IsNullOrEmpty(value.KeyText) && !Label.Replace("\n","").Contains(value.KeyText)){
					Label = "<span size=\"x-small\">" + value.KeyText + "</span>\n" + Label;
				}
			}
		}
		private Boolean _isToggleButton;
		private Boolean _toggleValue;
		/// <summary>
		/// Set when a press had to add a temporary 3-pixel border because the border width was
		/// zero; release puts the width back to zero.
		/// </summary>
		private Boolean _restorBorde;
		/// <summary>
		/// Holds twice the per-side inner border width, i.e. both sides together, which
		/// OnSizeAllocated subtracts from the allocation; 10 matches the 5 set in MyBuild.
		/// </summary>
		private int _border = 10;
		private String _backgroundPath;
		private String _text = "";
		/// <summary>
		/// The unwrapped text last given to Label, kept so a resize can re-wrap from the raw value;
		/// _text holds the wrapped result, possibly with the key prefix.
		/// </summary>
		private String _originalText = "";
		private Boolean _buttonPressed;
		/// <summary>
		/// Cleared when the pointer leaves during a press so the release does not raise Clicked,
		/// and set again on re-entry and after every release.
		/// </summary>
		private Boolean _canActivateClickEvent = true;

		private Boolean _resizeImage = true;

		private String _fontName = "Arial";
		private int _fontSize = 10;
		/// <summary>
		/// System.Drawing font passed to Function.StringWraper for wrapping; FontName and FontSize
		/// rebuild it together with the Pango description so both stay in step.
		/// </summary>
		private System.Drawing.Font fnt = new System.Drawing.Font(new System.Drawing.FontFamily("Arial"), (float)ViewUtils.scaleHeight(10), System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
		/// <summary>
		/// Pango font string of the form "name size", with the size scaled by
		/// ViewUtils.scaleHeight.
		/// </summary>
		private String _fontDescription;

		private Position _labelPosition = Position.Buttom;
		private ButtonColorsProprertie _colors;
		private ClickEffectColorsProperties _clickEffectColors;
		public ButtonColorsProprertie Colors {
			get { return _colors; }
			// A null value resets both event-box backgrounds to the theme default and paints the
			// label text black.
			set { 
				_colors = value;
				if(_colors != null){
					EvBoxBorderColor.ModifyBg(StateType.Normal, _colors.Border);
					EvBoxBackgroundColor.ModifyBg(StateType.Normal, _colors.Background);
					ButtonLabel.ModifyFg(StateType.Normal, _colors.Text);
					CenterLabel.ModifyFg(StateType.Normal, _colors.Text);	
				}
				else{
					EvBoxBorderColor.ModifyBg(StateType.Normal); 
					EvBoxBackgroundColor.ModifyBg(StateType.Normal);
					ButtonLabel.ModifyFg(StateType.Normal, new Gdk.Color(0,0,0)); 
					CenterLabel.ModifyFg(StateType.Normal, new Gdk.Color(0,0,0));
				}
				this.ShowAll();
			}
		}

		public ClickEffectColorsProperties ClickEffectColors
		{
			get { return _clickEffectColors; }
			// Only stored; the colours appear at the next press, release or ToggleValue
			// assignment.
			set { 
				_clickEffectColors = value;
			}
		}


		public String FontName{
			get{
				return _fontName;
			}
			// Applies the new font to both labels, then re-wraps only whichever label is currently
			// in use for the text.
			set{
				_fontName = value;
				_fontDescription = _fontName + " " +ViewUtils.scaleHeight(_fontSize);
				fnt = new System.Drawing.Font(_fontName, (float)ViewUtils.scaleHeight(_fontSize), System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
				this.CenterLabel.ModifyFont(Pango.FontDescription.FromString(_fontDescription));
				this.ButtonLabel.ModifyFont(Pango.FontDescription.FromString(_fontDescription));
				if (this._labelPosition == Position.Center) {
					Function.StringWraper(CenterLabel, fnt);
				} else {
					Function.StringWraper(ButtonLabel, fnt);
				}
			}
		}
		
		public int FontSize{
			get{
				return _fontSize;
			}
			set{
				_fontSize = value;
				_fontDescription = _fontName + " " + ViewUtils.scaleHeight(_fontSize);
				fnt = new System.Drawing.Font(_fontName, (float)ViewUtils.scaleHeight(_fontSize), System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
				
				this.CenterLabel.ModifyFont(Pango.FontDescription.FromString(_fontDescription));
				this.ButtonLabel.ModifyFont(Pango.FontDescription.FromString(_fontDescription));
				if (this._labelPosition == Position.Center) {
					Function.StringWraper(CenterLabel, fnt);
				} else {
					Function.StringWraper(ButtonLabel, fnt);
				}
			}
		}

		/// <summary>
		/// The getter returns the wrapped text, including any key prefix, not the value that was
		/// set.
		/// </summary>
		public String Label{
			get{
				return _text;
			}
			set{
				_originalText = value;
				// Wraps to the width request minus the inner border width, e.g. 200 - 5 gives 195.
				_text = Function.StringWraper(_originalText, (int)(this.WidthRequest - this.EvBoxBackgroundColor.BorderWidth), fnt);
				if(this.BindingKey != null && !String.IsNullOrEmpty(this.BindingKey.KeyText) && !_text.Replace("\n","").Contains(this.BindingKey.KeyText)){
					_text = "<span size=\"x-small\">" + this.BindingKey.KeyText + "</span>\n" + _text;
				}
				if (this._labelPosition != Position.Center) {
					this.ButtonLabel.LabelProp = _text;
				} else {
					this.CenterLabel.LabelProp = _text;
				}
			}
		}
		public object Tag { get; set; }

		public Gdk.Pixbuf Image
		{
			get{ return ButtonImage.Pixbuf; }
			set{
				// The image slot expands only while it holds a picture, so a null image leaves the
				// space to the label.
				if(value != null){
					this.ImageBoxProp.Expand = true;
					ButtonImage.Pixbuf = value;
				}
				else{
					this.ImageBoxProp.Expand = false;
					ButtonImage.Pixbuf = null;
				}
			}
		}


		public Position LabelPosition {
			get { return _labelPosition; }
			// _labelPosition is updated first in both branches so later Label and font setters
			// target the right label widget.
			set {
				if (value != Position.Center) {
					_labelPosition = value;
					CenterLabel.LabelProp = "";
					
					// ButtonLabel goes back into the vertical box at slot Convert.ToInt32(value)
					// with padding 10; the centre branch takes it out of the box and shows the
					// text in the overlaid CenterLabel.
					MainVbox.Add(this.ButtonLabel);
					ButtonLabel.LabelProp = _text;
					ButtonLabel.ShowAll();
					this.LabelBoxProp.Padding = 10;
					this.LabelBoxProp.Position = Convert.ToInt32(value);
					this.LabelBoxProp.Expand = true;
				} else {
					_labelPosition = value;
					ButtonLabel.LabelProp = "";
					MainVbox.Remove (ButtonLabel);
					CenterLabel.LabelProp = _text;
					this.ImageBoxProp.Expand = true;					
					this.LabelBoxProp.Padding = 0;
					this.LabelBoxProp.Expand = false;
				}
			}
		}
		public Justification LabelJustify {
			// Left alignment also gives ButtonLabel 5 pixels of horizontal padding; the centre
			// label gets no padding.
			set {
				if (_labelPosition != Position.Center) {
					if (value == Justification.Left) {
						this.ButtonLabel.Xalign = 0;
						this.ButtonLabel.SetPadding (5, 0);
					} else if (value == Justification.Right) {
						this.ButtonLabel.Xalign = 1;
					} else {
						this.ButtonLabel.Xalign = 0.5f;				
					}
					this.ButtonLabel.Justify = value;
				} else {
					
					if (value == Justification.Left) {
						this.CenterLabel.Xalign = 0;
					} else if (value == Justification.Right) {
						this.CenterLabel.Xalign = 1;
					} else {
						this.CenterLabel.Xalign = 0.5f;				
					}
					this.CenterLabel.Justify = value;
				}
			}
		}
		public String Background{
			get{
				return _backgroundPath;
			}
			set{
				// The path is only stored here; OnSizeAllocated loads the file scaled to the inner
				// size, while null clears the shown image at once.
				_backgroundPath = value;
				if (_backgroundPath == null) {
					this.BackgroundImage.Pixbuf = null;
				}
				
				this.ShowAll();
			}
		}
		public Gdk.Pixbuf BackgroundPixbuf{
			get{return BackgroundImage.Pixbuf; }
			set{ BackgroundImage.Pixbuf = value; this.ShowAll();}
		}

		public int ButtonBorder {
			// The getter halves the stored total to give the per-side width: setting 4 makes
			// BorderWidth 4, _border 8, and the getter 4.
			get{ return _border /2; }  
			set{
				_border = value;
				if(_border < 0)
					_border = 0;
				EvBoxBackgroundColor.BorderWidth = (uint)_border;
				_border *= 2;
			}
		}
		public Boolean IsToggleButton {
			get{
				return _isToggleButton;
			}
			set{
				this._isToggleButton = value;
			}
		}
		public Boolean ToggleValue {
			get{
				return _toggleValue;
			}
			set{
				// Repaints with click-effect colours when true and resting colours when false,
				// without raising Clicked.
				this._toggleValue = value;
				if (_toggleValue) {
					EvBoxBorderColor.ModifyBg (StateType.Normal, _clickEffectColors.Border);
					EvBoxBackgroundColor.ModifyBg (StateType.Normal, _clickEffectColors.Background);
					ButtonLabel.ModifyFg(StateType.Normal, _clickEffectColors.Text);
					CenterLabel.ModifyFg(StateType.Normal, _clickEffectColors.Text);
				} else {
					EvBoxBorderColor.ModifyBg (StateType.Normal, _colors.Border);
					EvBoxBackgroundColor.ModifyBg (StateType.Normal, _colors.Background);
					ButtonLabel.ModifyFg(StateType.Normal, _colors.Text);
					CenterLabel.ModifyFg(StateType.Normal, _colors.Text);
				}
			}
		}
		public bool ResizeImage
		{
			// When false, OnSizeAllocated never reloads the background from its path.
			get{ return _resizeImage; }
			set{ _resizeImage = value; }
		}
		#endregion
		public ButtonXD()
		{
			// The font description must exist before MyBuild, which applies it to both labels.
			_fontDescription = _fontName + " " + ViewUtils.scaleHeight(_fontSize);

			_colors = new ButtonColorsProprertie();
			_clickEffectColors = new ClickEffectColorsProperties();

			MyBuild();
	
			EvBoxBorderColor.ModifyBg (StateType.Normal, _colors.Border);
			EvBoxBackgroundColor.ModifyBg (StateType.Normal, _colors.Background);
			ButtonLabel.ModifyFg(StateType.Normal, _colors.Text);
			CenterLabel.ModifyFg(StateType.Normal, _colors.Text);
			this.ShowAll();
			// Handlers are attached last, after the children exist and the initial colours are
			// applied.
			LoadEvents();
		}
		
		private void MyBuild(){
			// Default request is 200x200; OnSizeAllocated later sizes the inner children from the
			// real allocation.
			this.SetSizeRequest(200,200);
			
			this.EvBoxBorderColor = new EventBox();
			this.Add(EvBoxBorderColor);	
				
			this.EvBoxBackgroundColor=new EventBox();
			this.EvBoxBackgroundColor.BorderWidth = 5;
			this.EvBoxBorderColor.Add(EvBoxBackgroundColor);

			this.MainFixed = new Gtk.Fixed();

			// Without its own window the Fixed does not paint a background, so the inner event
			// box's colour shows behind the children.
			this.MainFixed.HasWindow = false;
			this.EvBoxBackgroundColor.Add(this.MainFixed);
			this.BackgroundImage = new Gtk.Image();
			this.MainFixed.Add(this.BackgroundImage);

			this.MainVbox = new VBox();
			this.MainFixed.Add(this.MainVbox);
		
			this.ButtonImage = new Gtk.Image();
			this.MainVbox.Add(this.ButtonImage);
			this.ButtonLabel = new Gtk.Label();
			this.ButtonLabel.LabelProp = this._text;
			this.ButtonLabel.SetAlignment(0.5f, 0.5f);
			this.ButtonLabel.UseMarkup = true;
			this.ButtonLabel.Justify = Justification.Center;
			this.ButtonLabel.ModifyFont(Pango.FontDescription.FromString(_fontDescription));
			this.MainVbox.Add(this.ButtonLabel);
		
			this.CenterLabel = new Gtk.Label();
			this.CenterLabel.LabelProp = "";
			this.CenterLabel.Xalign=0.5f;
			this.CenterLabel.Yalign = 0.5f;
			this.CenterLabel.UseMarkup = true;
			this.CenterLabel.Justify = Justification.Center;
			
			// Sized from the allocation at build time; OnSizeAllocated later replaces this with
			// the inner size.
			this.CenterLabel.SetSizeRequest(this.Allocation.Width, this.Allocation.Height);
			this.CenterLabel.ModifyFont(Pango.FontDescription.FromString(_fontDescription));
			this.MainFixed.Add(this.CenterLabel);	
			
			// The image sits at slot 1 and does not expand; the label sits at slot 2, expands,
			// does not fill and has 10 pixels of padding.
			this.ImageBoxProp = ((Gtk.Box.BoxChild)(this.MainVbox[this.ButtonImage]));
			this.ImageBoxProp.Position = 1;
			this.ImageBoxProp.Expand = false;
			this.ImageBoxProp.Fill = true;
			this.LabelBoxProp = ((Gtk.Box.BoxChild)(this.MainVbox[this.ButtonLabel]));
			this.LabelBoxProp.Position = 2;
			this.LabelBoxProp.Expand = true;
			this.LabelBoxProp.Fill = false;
			this.LabelBoxProp.Padding = ((uint)(10));
			this.ShowAll ();
		}
		private void LoadEvents(){
			this.SizeAllocated += OnSizeAllocated;
			this.ButtonPressEvent += OnKeyPressEvent;
			this.ButtonReleaseEvent += OnKeyRealeaseEvent;
			_colors.Change += OnColorsChange;
			// Enter and leave are watched on the inner event box, which covers the area inside the
			// border.
			EvBoxBackgroundColor.LeaveNotifyEvent += OnLeaveNotificationEvent;
			EvBoxBackgroundColor.EnterNotifyEvent += OnEnterNotifyEvent;
		}
		protected void OnKeyPressEvent(object o, ButtonPressEventArgs args){

			// With a zero border the border colour would not be visible, so a 3-pixel border is
			// added for the press and removed on release.
			if(EvBoxBackgroundColor.BorderWidth == 0){
				EvBoxBackgroundColor.BorderWidth = 3;
				_restorBorde = true;
			}
			ModifyButtonColor(ButtonXD.ColorMode.On);
			this._buttonPressed = true;
		}
		
		protected void OnKeyRealeaseEvent(object o, ButtonReleaseEventArgs args){
			if (_restorBorde) {
				EvBoxBackgroundColor.BorderWidth = 0;
				_restorBorde = false;
			}
			
			// For toggle buttons this Off call is where the toggle value flips.
			ModifyButtonColor(ButtonXD.ColorMode.Off);
			
			this._buttonPressed = false;
			
			if(Clicked != null && _canActivateClickEvent){
				Clicked(this);
			}
			// Re-armed for the next press whether or not this release raised Clicked.
			_canActivateClickEvent = true;
		}

		/// <summary>
		/// Raises Clicked directly, with no colour change and no toggle flip.
		/// </summary>
		public override void Click(){
			if(Clicked != null){
				Clicked(this);
			}
		}
		
		
		protected void OnSizeAllocated(object o, Gtk.SizeAllocatedArgs args){
			// Inner size is the allocation minus both border sides, e.g. 200x200 with a per-side
			// border of 5 gives 190x190.
			int height = Allocation.Height - _border;
			int width = Allocation.Width - _border;
			if(Allocation.Width != -1) {
				// The re-wrap check runs before MainVbox.WidthRequest is updated below; after that
				// update the widths would match and a width change would go unnoticed.
				if(width != MainVbox.WidthRequest){
					Label = _originalText; //Recalcula a wrapper caso mude o tamanho do control
				}
			}
			if(Allocation.Height != -1) {
				if(height != MainVbox.HeightRequest){
					MainVbox.HeightRequest = height;
					CenterLabel.HeightRequest = height;
					BackgroundImage.HeightRequest = height;
				}
			}
			if(Allocation.Width != -1) {
				if(width != MainVbox.WidthRequest){
					MainVbox.WidthRequest = width;
					CenterLabel.WidthRequest = width;
					BackgroundImage.WidthRequest = width;
				}
			}
			 
			 if (BackgroundImage.Pixbuf != null || !string.IsNullOrEmpty(_backgroundPath)) {
 		         if (height > 0 && width > 0) {
					// Reloads only when no pixbuf is shown or its size differs from the inner
					// size, so later allocations of the same size do not reload the file.
					if(BackgroundImage.Pixbuf == null || BackgroundImage.Pixbuf.Height != height || BackgroundImage.Pixbuf.Width != width){
						if (!string.IsNullOrEmpty(_backgroundPath) && _resizeImage) {
							// The file is scaled to exactly width by height without keeping its
							// aspect ratio.
							BackgroundImage.Pixbuf = new Gdk.Pixbuf(_backgroundPath, width, height, false);
						}
					}                    
                 }
					
              }
		}
		
		/// <summary>
		/// Called through the Change subscription made in LoadEvents, and applies the same colour
		/// rules as the Colors setter but without ShowAll.
		/// </summary>
		protected void OnColorsChange(){
			if(_colors != null){
				this.EvBoxBorderColor.ModifyBg(StateType.Normal, _colors.Border);
				this.EvBoxBackgroundColor.ModifyBg(StateType.Normal, _colors.Background);
				this.ButtonLabel.ModifyFg(StateType.Normal, _colors.Text);
				this.CenterLabel.ModifyFg(StateType.Normal, _colors.Text);	
			}
			else{
				this.EvBoxBorderColor.ModifyBg(StateType.Normal); 
				this.EvBoxBackgroundColor.ModifyBg(StateType.Normal);
				this.ButtonLabel.ModifyFg(StateType.Normal, new Gdk.Color(0,0,0)); 
				this.CenterLabel.ModifyFg(StateType.Normal, new Gdk.Color(0,0,0));
			}
		}
		
		protected void OnEnterNotifyEvent(object o, EnterNotifyEventArgs args){
			// Re-entering during a press re-arms the click and shows the pressed colours again.
			if(_buttonPressed){
				_canActivateClickEvent = true;
				this.ModifyButtonColor(ButtonXD.ColorMode.On);
			}
		}
		
		protected void OnLeaveNotificationEvent(object o, LeaveNotifyEventArgs args){
			// Off mode flips the toggle value on toggle buttons, so leaving during a press and
			// then releasing flips it twice and leaves it unchanged.
			if(_buttonPressed){
				_canActivateClickEvent = false;
				this.ModifyButtonColor(ButtonXD.ColorMode.Off);
			}
		}
		private void ModifyButtonColor(ColorMode mode){
			// Off: toggle buttons flip _toggleValue and show click-effect colours while it is
			// true, and other buttons return to resting colours. On: only non-toggle buttons
			// change, to the click-effect colours, or to theme defaults and black text when none
			// are set.
			if(mode == ButtonXD.ColorMode.Off){
				if(_isToggleButton){
					this._toggleValue = !this._toggleValue;
					if(_toggleValue){
						EvBoxBorderColor.ModifyBg(StateType.Normal, _clickEffectColors.Border);
						EvBoxBackgroundColor.ModifyBg(StateType.Normal, _clickEffectColors.Background);
						ButtonLabel.ModifyFg(StateType.Normal, _clickEffectColors.Text);
						CenterLabel.ModifyFg(StateType.Normal, _clickEffectColors.Text);
					} else {
						EvBoxBorderColor.ModifyBg(StateType.Normal, _colors.Border);
						EvBoxBackgroundColor.ModifyBg(StateType.Normal, _colors.Background);
						ButtonLabel.ModifyFg(StateType.Normal, _colors.Text);
						CenterLabel.ModifyFg(StateType.Normal, _colors.Text);
					}
				} else {
					EvBoxBorderColor.ModifyBg(StateType.Normal, _colors.Border);
					EvBoxBackgroundColor.ModifyBg(StateType.Normal, _colors.Background);
					ButtonLabel.ModifyFg(StateType.Normal, _colors.Text);
					CenterLabel.ModifyFg(StateType.Normal, _colors.Text);
				}
			}
			else{
				if(!_isToggleButton){
					if(_clickEffectColors != null){
						EvBoxBorderColor.ModifyBg(StateType.Normal, _clickEffectColors.Border);
						EvBoxBackgroundColor.ModifyBg(StateType.Normal, _clickEffectColors.Background);
						ButtonLabel.ModifyFg(StateType.Normal, _clickEffectColors.Text);
						CenterLabel.ModifyFg(StateType.Normal, _clickEffectColors.Text);
					} else{
						EvBoxBorderColor.ModifyBg(StateType.Normal); 
						EvBoxBackgroundColor.ModifyBg(StateType.Normal);
						ButtonLabel.ModifyFg(StateType.Normal, new Gdk.Color(0,0,0)); 
						CenterLabel.ModifyFg(StateType.Normal, new Gdk.Color(0,0,0));
					}
				}
			}
		}
	}
}
