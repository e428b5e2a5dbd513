using System;
using Gtk;
using RalnoRa.GC.Widgets;

namespace XRest
{
	/// <summary>
	/// Multicombo
	/// </summary>
	[System.ComponentModel.ToolboxItem(true)]
	public class XDCtrMulticombobox : BinContainer
	{
		/// <summary>
		/// The main container box.
		/// </summary>
		private HBox hbox1;

		/// <summary>
		/// The Button's main Entry
		/// </summary>
		private Entry _MainEntry;
	
		/// <summary>
		/// The Button.
		/// </summary>
		private Button _MainButton;
	
		/// <summary>
		/// The Button arrow
		/// </summary>
		private Gtk.Arrow arrow1;
	
		
		/// <summary>
		/// The pop-up Window
		/// </summary>
		private Window Win;
		
		/// <summary>
		/// The widget in the pop-up box.
		/// </summary>
		private Widget ObjectInWin;
	
		/// <summary>
		/// ScroolledWindow
		/// </summary>
		private ScrolledWindow SWin;
		
		/// <summary>
		/// Viewport
		/// </summary>
		private Viewport viewPort;
		
		/// <summary>
		/// X position to display the pop-up box
		/// </summary>
		private int X1;
	
		/// <summary>
		/// Y position to display the pop-up box
		/// </summary>
		private int Y1;
	
		/// <summary>
		/// Container's shold refresh.
		/// </summary>
		bool _refresh = true;
		
		/// <summary>
		/// The pop-up box height.
		/// </summary>
		int _winHeigth;
		
		/// <summary>
		/// The pop-up box width.
		/// </summary>
		int _winWidth;
		
		/// <summary>
		/// Pop-up window content.
		/// </summary>
		public Widget Content
		{
			// Changing the content, WinWidth or WinHeigth only marks the pop-up stale. The window
			// is rebuilt on the next PopUp.
			set{
				_refresh = true;
				ObjectInWin = value;
			}
			get{
				return ObjectInWin;
			}
		}
		
		/// <summary>
		/// Gets the entry string.
		/// </summary>
		/// <value>
		/// string.
		/// </value>
		public string String
		{
			set { _MainEntry.Text = value; }
			get { return _MainEntry.Text;}
		}
		
		/// <summary>
		/// Gets the combo's entry.
		/// </summary>
		/// <value>
		/// Gtk.Entry.
		/// </value>
		public Entry Entry
	    {
			// Setting this replaces only the field. The entry packed by Build stays in the box.
			set { _MainEntry = value;}
			get { return _MainEntry;}
		}
		
		/// <summary>
		/// Gets or sets the height of the pop-up box.
		/// </summary>
		/// <value>
		/// The height of the win.
		/// </value>
		public int WinHeigth {
			get { return _winHeigth; }
			set {
			    _refresh = true;
				_winHeigth = value;
			}	
		}
		
		/// <summary>
		/// Gets or sets the width of the window.
		/// </summary>
		/// <value>
		/// The width of the win.
		/// </value>
		public int WinWidth {
			get { return _winWidth; }
			set {
			    _refresh = true;
				_winWidth = value; 
			}	
		}
		
		public XDCtrMulticombobox ()
		{
			this.Build ();
			BuildWindow();
		}
		
	
	   protected void Build(){

		this.Name = "XRest.XDCtrMulticombobox";
		// Container child Multicombobox.Gtk.Container+ContainerChild
		this.hbox1 = new global::Gtk.HBox ();
		this.hbox1.Name = "hbox1";
		// Negative spacing lets the arrow button overlap the entry by two pixels.
		this.hbox1.Spacing = -2;
		// Container child hbox1.Gtk.Box+BoxChild
		this._MainEntry = new global::Gtk.Entry ();
		this._MainEntry.CanFocus = true;
		this._MainEntry.Name = "_MainEntry";
		this._MainEntry.IsEditable = true;
		this._MainEntry.InvisibleChar = '●';
		this.hbox1.Add (this._MainEntry);
		global::Gtk.Box.BoxChild w1 = ((global::Gtk.Box.BoxChild)(this.hbox1 [this._MainEntry]));
		w1.Position = 0;
		// Container child hbox1.Gtk.Box+BoxChild
		this._MainButton = new global::Gtk.Button ();
		this._MainButton.CanFocus = true;
		this._MainButton.Name = "_MainButton";
		// The button does not take focus when clicked, so focus stays where it was.
		this._MainButton.FocusOnClick = false;
		// Container child _MainButton.Gtk.Container+ContainerChild
		this.arrow1 = new global::Gtk.Arrow (global::Gtk.ArrowType.Down, global::Gtk.ShadowType.None);
		this.arrow1.Name = "arrow1";
		this._MainButton.Add (this.arrow1);
		this.hbox1.Add (this._MainButton);
		global::Gtk.Box.BoxChild w3 = ((global::Gtk.Box.BoxChild)(this.hbox1 [this._MainButton]));
		w3.Position = 1;
		// Without expand, extra width goes to the entry and the button keeps its natural size.
		w3.Expand = false;
		this.Add (this.hbox1);
		if ((this.Child != null)) {
			this.Child.ShowAll ();
		}
		this.Hide ();
		this._MainButton.Clicked += new global::System.EventHandler (this.OnMainButtonClicked);
		}
		
		
		/// <summary>
		///  Creates or the pop-up window Properties
		/// </summary>
		private void BuildWindow ()
		{
			//Sets the refresh to false
			_refresh=false;
			
		    // A Popup window bypasses the window manager, so it has no decorations and is placed
		    // only by Move in PopUp.
		    this.Win = new Window (WindowType.Popup);
	        this.Win.HideAll ();
			this.Win.Name = "Multicombo.Win";
			this.Win.Title = "";
			this.Win.TypeHint = global::Gdk.WindowTypeHint.Menu;
			this.Win.WindowPosition = global::Gtk.WindowPosition.CenterOnParent;
			this.Win.BorderWidth = ((uint)(1));
			this.Win.Resizable = false;
			this.Win.AllowGrow = false;
			this.Win.Decorated = false;
			this.Win.DestroyWithParent = true;
			this.Win.SkipPagerHint = true;
			this.Win.SkipTaskbarHint = true;
			//Container structure
			SWin = new global::Gtk.ScrolledWindow ();
			this.SWin.ShadowType = global::Gtk.ShadowType.None;
			this.Win.Add (this.SWin);
			//
			this.viewPort = new global::Gtk.Viewport ();
			this.viewPort.ShadowType = global::Gtk.ShadowType.None;
			this.SWin.Add (this.viewPort);
	
			//Sizes
			if (_winWidth != 0) {
				// A zero width or height makes no request, so that dimension follows the content.
				this.Win.WidthRequest = _winWidth;
			}
			if (_winHeigth != 0) {
				this.Win.HeightRequest = _winHeigth;
			}
			
			//Connect ButtonPress Event
			Win.ButtonPressEvent += new ButtonPressEventHandler (WinButtonPressMask);
			
			//Adding content to viewPort (if there's any)
			try {
				// With no content set, a placeholder label is shown. Any failure while adding the
				// content is printed to the console, and the window is still realized.
				if (ObjectInWin == null){
					Label noData = new Gtk.Label ("Sem Dados");
					viewPort.Add(noData);
				}else{
					viewPort.Add(ObjectInWin);
				}
				
			} catch (Exception e) {
				Console.WriteLine (e);
			}

			// Realizing creates the Gdk window before the first PopUp.
			Win.Realize ();
		}
		
	
		/// <summary>
		/// Click event of the main button
		/// </summary>
		protected void OnMainButtonClicked (object sender, EventArgs e)
		{
			PopUp ();
		}
		
		/// <summary>
		/// Button press event in Window
		/// </summary>
		protected virtual void WinButtonPressMask (object o, Gtk.ButtonPressEventArgs args)
		{
			// A press with the pointer inside the pop-up is left to the content; a press outside
			// its bounds closes it.
			if (!CursorInside(Win)) {
				PopDown ();	
			}
		}
		
		/// <summary>
		/// Refresh pop-up window content.
		/// </summary>
		public void RefreshContent ()
		{
			_refresh = true;
		}
		
		/// <summary>
		/// Hides Pop-up window
		/// </summary>
		public void PopDown ()
		{
			Graber.FocusOut(Win);
			Win.HideAll();
		}
		
		/// <summary>
		/// Shows the Pop-up window.
		/// </summary>
		public void PopUp ()
		{
			// A stale window is destroyed and rebuilt before showing, which also applies new sizes
			// and content.
			if (_refresh) {
 			    if (Win != null) {
					if (ObjectInWin != null && ObjectInWin.Parent == viewPort) {
						viewPort.Remove (ObjectInWin);
					}
					Win.Destroy ();
					Win.Dispose ();
				}
 				BuildWindow ();
			}
			_MainEntry.GdkWindow.GetOrigin (out X1, out Y1);
			// The pop-up opens just under the entry, overlapping it by two pixels: origin y 100
			// with entry height 25 puts it at y 123.
			Y1 = Y1 + _MainEntry.Allocation.Height - 2;
		
			Win.Move (X1, Y1);
			Win.ShowAll ();
			// Paired with Graber.FocusOut in PopDown, which runs before the window is hidden.
			Graber.FocusIn(Win);
		}
		
		/// <summary>
		/// Change Main objec's size.
		/// </summary>
		///<param name="Width">
		/// A <see cref="System.Int32"/> object's width.
		///</param>
		///<param name="Heigth">
		/// A <see cref="System.Int32"/> object's height.
		///</param>
		public void SetComboSize (int Width, int Heigth)
		{
			// Only the button's height is set; its width stays natural.
			_MainButton.HeightRequest = Heigth;
			_MainEntry.SetSizeRequest(Width, Heigth);
		}


		/// <summary>
		/// Verify is a Winow has the curso insitede.
		/// </summary>
		///<param name="Window">Gtk.Window</param>
		///<returns>A <see cref="System.Boolean"/>/></returns>
		private bool CursorInside (Window Window)
		{
			int pointerx, pointery;
			Window.GetPointer (out pointerx, out pointery);
			// Coordinates are relative to the window, so the bounds are 0..Width and 0..Height,
			// with both ends counted as inside.
			if (pointerx < 0 | pointery < 0 | pointerx > Window.Allocation.Width | pointery > Window.Allocation.Height) {
				return false;
			}
		
			return true;
		}
	}
}
