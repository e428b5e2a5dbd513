/*
 * A two-state toggle drawn entirely as an image: an event box with no window of its own wraps a
 * Gtk.Image, and the code swaps that image between an on, an off and a pressed picture. The three
 * pictures are loaded in the Realized handler at the widget's allocated size, so they exist only
 * from realization on. That handler also shows the picture that matches _value. A left-button
 * press shows the pressed picture, and the matching left-button release flips _value, shows its
 * picture and raises ValueChange.
 */
using System;
using System.ComponentModel;
using Gdk;
using Gtk;
using RalnoRa.Utils;


namespace XRest
{
	[System.ComponentModel.ToolboxItem(true)]
	public class XDctrCheckBox : BinContainer
	{
		public delegate void ValueChangeEvent(bool NewValue);
		public event ValueChangeEvent ValueChange;
		
		EventBox mainEventBox;
		Gtk.Image img;
		int WHeight;
		int WWidth;
		
		Pixbuf imgON;
		Pixbuf imgOFF;
		Pixbuf imgONOFF;
		

		/// <summary>
		/// Setting Value raises ValueChange even when the new value equals the old one; it swaps in
		/// imgON or imgOFF, which stay null until HandleHandleRealized has run.
		/// </summary>
		public bool Value{
			get{return _value;}
			set { 
	            _value = value;
				if(_value){
	            	img.Pixbuf = imgON;
				}
				else{
	            	img.Pixbuf = imgOFF;					
				}
				this.ShowAll();			
				if(ValueChange!= null){
					ValueChange(_value);	
				}
	        }
		}
		
		/// <summary>
		/// Defaults to true, so the on picture is shown at realization unless Value was set
		/// earlier.
		/// </summary>
		private bool _value = true;
		/// <summary>
		/// Set only by a left-button press on the box, so a release counts as a click only when the
		/// press began here.
		/// </summary>
		private bool _isPressed = false;
		
		
		public XDctrCheckBox()
		{

		
			this.Build();
			// The picture sizes depend on the allocation, which is known only once the widget is
			// realized.
			Realized += HandleHandleRealized;
			
		}
		
		protected void Build()
		{
			this.Name = "XRest.XDctrCheckBox";
			// Container child XRest.XDctrCheckBox.Gtk.Container+ContainerChild
			this.mainEventBox = new EventBox();
			this.mainEventBox.Name = "mainEventBox";
			// With no visible window the box still receives button events but paints no background
			// behind the image.
			this.mainEventBox.VisibleWindow = false;
			// Container child mainEventBox.Gtk.Container+ContainerChild
			this.img = new Gtk.Image();
			this.img.Name = "img";
			this.mainEventBox.Add(this.img);
			this.Add(this.mainEventBox);
			if ((this.Child != null)) {
				this.Child.ShowAll();
			}
			this.Hide();	
			this.mainEventBox.ButtonPressEvent += new ButtonPressEventHandler(OnMainEventBoxButtonPressEvent);
			this.mainEventBox.ButtonReleaseEvent += new ButtonReleaseEventHandler(OnMainEventBoxButtonReleaseEvent);
		}
		
		private void HandleHandleRealized (object sender, EventArgs e)
		{
				// Example: an allocation of 1 pixel gives images of ViewUtils.scale(70) by
				// ViewUtils.scale(30); a 120x40 allocation gives 120x40 images.
				if(this.Allocation.Height == 1){		//Before Resize Allocation is Invalid Then Use a Default
					WHeight = ViewUtils.scale(30);
				}
				else{
					WHeight = this.Allocation.Height;		
				}
				if(this.Allocation.Width == 1){		//Before Resize Allocation is Invalid Then Use a Default
					WWidth = ViewUtils.scale(70);
				}
				else{
					WWidth = this.Allocation.Width;		
				}

				// The false argument stretches each file to exactly WWidth x WHeight without
				// keeping its aspect ratio.
				imgON		= new  Pixbuf(Constant.PathImageControls + "cb_on.png",WWidth,WHeight,false);
				imgOFF		= new  Pixbuf(Constant.PathImageControls + "cb_off.png",WWidth,WHeight,false);
				imgONOFF	= new  Pixbuf(Constant.PathImageControls + "cb_onoff.png",WWidth,WHeight,false);
				
				if(_value){
	           	 img.Pixbuf = imgON;
				}
				else{
	            	img.Pixbuf = imgOFF;					
				}
				
				this.ShowAll();	
		}
		
		protected void OnMainEventBoxButtonPressEvent (object o, Gtk.ButtonPressEventArgs args)
		{
	        if (args.Event.Button != 1)return;
	        _isPressed = true;
            img.Pixbuf = imgONOFF;
			this.ShowAll();	        
		}
		
		protected void OnMainEventBoxButtonReleaseEvent (object o, Gtk.ButtonReleaseEventArgs args)
		{
			if (_isPressed && args.Event.Button == 1){
				_value = !_value;
	            img.Pixbuf = _value ? imgON : imgOFF;
				this.ShowAll();
				if(ValueChange!= null){
					ValueChange(_value);	
				}
			}
	         
            // Cleared after any release, including other buttons, so a later release needs a new
            // left press.
            _isPressed = false;
		}
	}

}
