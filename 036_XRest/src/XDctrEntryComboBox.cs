/*
 * A text entry with a drop-down arrow button; its popup window lists string items as flat buttons,
 * filtered by the entry text. _contentList holds every item, and ExecuteFilter rebuilds the
 * popup's VBox from it whenever the popup opens or a letter, digit or Backspace is typed. PopUp
 * places the popup below the entry when the entry sits in the upper half of the screen, otherwise
 * above it, and sizes the scrolled area to fit. PopDown hides it and returns focus to the entry.
 * Clicking an item copies its label into the entry and raises XDComboBoxChage with that button's
 * position among the shown buttons.
 */
using System;
using System.Collections.Generic;
using Gdk;
using Gtk;

using RalnoRa.Utils;

namespace XRest
{
	[System.ComponentModel.ToolboxItem (true)]
	public class XDctrEntryComboBox : BinContainer
	{
		private Gtk.HBox _hBox1;
		private Gtk.Entry _entry;
		private Gtk.Button _popButton;
		private Gtk.Arrow _popArrow;
		private Gtk.Window _popWindow;
		private Gtk.ScrolledWindow _scrWindow;
		private Gtk.Viewport _vp;
		private Gtk.VBox _popVBox;
		/// <summary>
		/// -1 means no selection; the field starts at 0 until Active, ListButtonClicked or
		/// ClearList sets it.
		/// </summary>
		private int _selectedIndex;

		public delegate void XDComboChage (int newIndex);
		public event XDComboChage XDComboBoxChage;
		public delegate void XDComboClicked (object sender, EventArgs args);
		public event XDComboClicked XDComboBoxClicked;

		/// <summary>
		/// Counts within the popup's current buttons, not _contentList, so after a filter it
		/// indexes the shown subset.
		/// </summary>
		public int Active {
			get
			{
				return _selectedIndex;
			}
			set
			{
				// With 3 buttons, Active = 1 shows the second label and stores 1, while Active = 5
				// or -2 clears the text and stores -1. With no buttons, any value clears.
				if ( value >= 0 && _popVBox.Children.Length > 0 )
				{
					if ( value < _popVBox.Children.Length )
					{
						_entry.Text = ( _popVBox.Children [ value ] as Button )?.Label;
						_selectedIndex = value;
					}
					else
					{
						_entry.Text = "";
						_selectedIndex = -1;
					}
				}
				else
				{
					_entry.Text = "";
					_selectedIndex = -1;
				}
			}
		}

		public string ActiveText {
			get
			{
				return _entry.Text;
			}
			set
			{
				// A string not in the full list gives IndexOf -1, which Active turns into empty
				// text and index -1.
				Active = _contentList.IndexOf (value);
			}
		}

		public Entry Entry {
			get {
				return _entry;
			}
			set {
				_entry = value;
			}
		}

		/// <summary>
		/// _contentList is the full item list; _tmpContentList only holds the latest prefix-filter
		/// result.
		/// </summary>
		private List<string> _contentList = new List<string> ();
		private List<string> _tmpContentList = new List<string> ();

		/// <summary>
		/// Applies to the entry and the pop button together so both keep the same height; the
		/// container's own request is untouched.
		/// </summary>
		public virtual int HeightRequest {
			get {
				return _entry.HeightRequest;
			}
			set {
				_entry.HeightRequest = value;
				_popButton.HeightRequest = value;
			}
		}

		public XDctrEntryComboBox ()
		{
			Build ();
			// The popup window is built once and reused. Items live in _popVBox inside a viewport
			// and scrolled window, between two arrow buttons that scroll by a fixed step. The
			// later Dialog type hint replaces the Menu hint.
			_popWindow = new Gtk.Window (Gtk.WindowType.Popup);
			_popWindow.TypeHint = Gdk.WindowTypeHint.Menu;
			_popWindow.WindowPosition = WindowPosition.CenterOnParent;
			_popWindow.BorderWidth = 1;
			_popWindow.Resizable = false;
			_popWindow.AllowGrow = false;
			_popWindow.Decorated = false;
			_popWindow.DestroyWithParent = true;
			_popWindow.SkipPagerHint = true;
			_popWindow.SkipTaskbarHint = true;
			_popWindow.HeightRequest = -1;
			_popWindow.Modal = true;
			_popWindow.TypeHint = WindowTypeHint.Dialog;

			VBox vb = new VBox ();
			Button btnUp = new Button (new Arrow (ArrowType.Up, ShadowType.None));
			btnUp.HeightRequest = 20;
			btnUp.CanFocus = false;
			btnUp.Clicked += UpArrowButtonClicked;
			vb.PackStart (btnUp, false, true, 0);

			_scrWindow = new ScrolledWindow ();
			_scrWindow.ShadowType = ShadowType.None;
			_scrWindow.HscrollbarPolicy = PolicyType.Automatic;
			_scrWindow.VscrollbarPolicy = PolicyType.Automatic;
			vb.PackStart (_scrWindow, true, true, 0);

			_vp = new Viewport ();
			_scrWindow.Add (_vp);
			_popVBox = new VBox ();
			_vp.Add (_popVBox);

			Button btnDown = new Button (new Arrow (ArrowType.Down, ShadowType.None));
			btnDown.CanFocus = false;
			btnDown.HeightRequest = 20;
			btnDown.Clicked += DownArrowButtonClicked;
			vb.PackStart (btnDown, false, true, 0);
			_popWindow.Add (vb);

			AddWidgetsEvents ();
			// Shows the combo itself; the popup is a separate toplevel and stays hidden until
			// PopUp.
			ShowAll ();
		}

		/// <summary>
		/// Same setup as the parameterless constructor, but it also loads the given items.
		/// </summary>
		public XDctrEntryComboBox (string[] content)
		{
			Build ();
			_popWindow = new Gtk.Window (Gtk.WindowType.Popup);
			_popWindow.TypeHint = Gdk.WindowTypeHint.Menu;
			_popWindow.WindowPosition = WindowPosition.CenterOnParent;
			_popWindow.BorderWidth = 1;
			_popWindow.Resizable = false;
			_popWindow.AllowGrow = false;
			_popWindow.Decorated = false;
			_popWindow.DestroyWithParent = true;
			_popWindow.SkipPagerHint = true;
			_popWindow.SkipTaskbarHint = true;
			_popWindow.HeightRequest = -1;
			_popWindow.Modal = true;
			_popWindow.TypeHint = WindowTypeHint.Dialog;
			_popWindow.ShowAll ();
			_popWindow.HideAll ();

			VBox vb = new VBox ();
			Button btnUp = new Button (new Arrow (ArrowType.Up, ShadowType.None));
			btnUp.HeightRequest = 20;
			btnUp.CanFocus = false;
			btnUp.Clicked += UpArrowButtonClicked;
			vb.PackStart (btnUp, false, true, 0);

			_scrWindow = new ScrolledWindow ();
			_scrWindow.ShadowType = ShadowType.None;
			_scrWindow.HscrollbarPolicy = PolicyType.Automatic;
			_scrWindow.VscrollbarPolicy = PolicyType.Automatic;
			vb.PackStart (_scrWindow, true, true, 0);

			_vp = new Viewport ();
			_scrWindow.Add (_vp);
			_popVBox = new VBox ();
			_vp.Add (_popVBox);

			Button btnDown = new Button (new Arrow (ArrowType.Down, ShadowType.None));
			btnDown.HeightRequest = 20;
			btnDown.CanFocus = false;
			btnDown.Clicked += DownArrowButtonClicked;
			vb.PackStart (btnDown, false, true, 0);

			//Add items to list
			_contentList.Clear ();
			_contentList.AddRange (content);
			// Buttons are added in sorted order, so here button positions match _contentList
			// indices.
			_contentList.Sort ();
			for ( int idx = 0 ; idx < _contentList.Count ; idx++ )
			{
				AddToPopWindow (_contentList [ idx ]);
			}
			_popWindow.Add (vb);

			AddWidgetsEvents ();
			ShowAll ();
		}

		/// <summary>
		/// The entry expands inside the hbox, while the pop button keeps its natural size because
		/// Expand and Fill are false.
		/// </summary>
		private void Build ()
		{
			this.Name = "XRest.XDctrEntryComboBox";
			// Container child XRest.XDctrEntryComboBox.Gtk.Container+ContainerChild
			this._hBox1 = new Gtk.HBox ();
			this._hBox1.Name = "hbox1";
			// Container child hbox1.Gtk.Box+BoxChild
			this._entry = new Gtk.Entry ();
			this._entry.CanFocus = true;
			this._entry.Name = "_Entry";
			this._entry.IsEditable = true;
			this._entry.InvisibleChar = '•';
			this._hBox1.Add (this._entry);
			Gtk.Box.BoxChild w1 = ((Gtk.Box.BoxChild)(this._hBox1 [ this._entry ]));
			w1.Position = 0;
			// Container child hbox1.Gtk.Box+BoxChild
			this._popButton = new Gtk.Button ();
			this._popButton.CanFocus = true;
			this._popButton.Name = "_PopButton";
			// Container child _popButton.Gtk.Container+ContainerChild
			this._popArrow = new Gtk.Arrow (Gtk.ArrowType.Down, Gtk.ShadowType.None);
			this._popArrow.Name = "_PopArrow";
			this._popButton.Add (this._popArrow);
			this._hBox1.Add (this._popButton);
			Gtk.Box.BoxChild w3 = ((Gtk.Box.BoxChild)(this._hBox1 [ this._popButton ]));
			w3.Position = 1;
			w3.Expand = false;
			w3.Fill = false;
			this.Add (this._hBox1);
			if ( ( this.Child != null ) )
			{
				this.Child.ShowAll ();
			}
			// Keeps the combo hidden until the constructor's final ShowAll.
			this.Hide ();
		}

		void AddWidgetsEvents ()
		{
			// Once realized, the entry is sized to the whole allocation given to the combo.
			Realized += delegate {
				//adjust the entry height according to the widget height
				_entry.HeightRequest = this.Allocation.Height;
				_entry.WidthRequest = this.Allocation.Width;
			};
			_entry.KeyReleaseEvent += EntryKeyRelease;
			_popButton.Clicked += PopButtonClicked;
			_popWindow.ButtonPressEvent += OnButtonPressEvent;
			_popWindow.KeyPressEvent += OnKeyPressEvent;
			_popWindow.KeyReleaseEvent += OnKeyReleaseEvent;
		}

		/// <summary>
		/// Finds the clicked button's position by walking the children until the sender; if the
		/// sender is not found, idx ends equal to the child count.
		/// </summary>
		void ListButtonClicked (object sender, EventArgs e)
		{
			_entry.Text = ( sender as Button )?.Label;
			PopDown ();
			int idx = 0;
			foreach ( Widget wg in _popVBox.Children )
			{
				if ( wg.Equals (sender) )
					break;
				idx++;
			}
			if ( _selectedIndex != idx )
			{
				if ( XDComboBoxChage != null )
				{
					XDComboBoxChage (idx);
					_selectedIndex = idx;
				}
			}
		}

		void EntryKeyRelease (object o, KeyReleaseEventArgs args)
		{
			System.Console.WriteLine ("EntryKeyRelease");
			// Reacts only to unmodified or Shift-only releases of keyvals 48–57 (digits) or 65–122
			// (Latin letters plus the few symbols between Z and a), then refilters and reopens the
			// popup.
			if ( ( ( args.Event.KeyValue >= 65 && args.Event.KeyValue <= 122 ) || ( args.Event.KeyValue >= 48 && args.Event.KeyValue <= 57 ) ) && ( args.Event.State == ModifierType.None || args.Event.State == ModifierType.ShiftMask ) )
			{
				ExecuteFilter ();
				PopUp ();
			}
		}

		void PopButtonClicked (object sender, EventArgs e)
		{
			ExecuteFilter ();
			PopUp ();
			if ( XDComboBoxClicked != null )
				XDComboBoxClicked (this, e);
		}

		void UpArrowButtonClicked (object sender, EventArgs e)
		{
			// Scrolls up by 124, clamped at 0: a value of 100 becomes 0, and 300 becomes 176.
			if ( ( _scrWindow.Vadjustment.Value - 124 ) > 0 )
				_scrWindow.Vadjustment.Value = _scrWindow.Vadjustment.Value - 124;
			else
				_scrWindow.Vadjustment.Value = 0;
			_popWindow.ShowAll ();
		}

		void DownArrowButtonClicked (object sender, EventArgs e)
		{
			// Upper minus PageSize is the largest scroll value, so the downward step stops there.
			if ( ( _scrWindow.Vadjustment.Value + 124 ) < ( _scrWindow.Vadjustment.Upper - _scrWindow.Vadjustment.PageSize ) )
				_scrWindow.Vadjustment.Value = _scrWindow.Vadjustment.Value + 124;
			else
				_scrWindow.Vadjustment.Value = ( _scrWindow.Vadjustment.Upper - _scrWindow.Vadjustment.PageSize );
			_popWindow.ShowAll ();
		}

		/// <summary>
		/// While the popup is shown, typing is mirrored into the entry. Backspace drops the last
		/// character, Escape closes the popup, and letters and digits are inserted at the end
		/// because pos is the text length. Convert.ToChar works here because these keyvals equal
		/// their ASCII codes.
		/// </summary>
		protected virtual void OnKeyPressEvent (object o, KeyPressEventArgs args)
		{
			int pos = _entry.Text.Length;

			//If is a Backspace Key
			if ( args.Event.Key == Gdk.Key.BackSpace )
			{
				if ( _entry.Text.Length > 0 )
					_entry.Text = _entry.Text.Substring (0, _entry.Text.Length - 1);
			}
			else if ( args.Event.Key == Gdk.Key.Escape )
			{
				PopDown ();
			}

			//If is a number or letter insert text.
			else
			{
				if ( !( ( args.Event.KeyValue < 65 || args.Event.KeyValue > 122 ) && ( args.Event.KeyValue < 48 || args.Event.KeyValue > 57 ) ) )
				{
					_entry.InsertText (Convert.ToChar (args.Event.KeyValue).ToString (), ref pos);
				}
			}
		}

		protected virtual void OnKeyReleaseEvent (object o, KeyReleaseEventArgs args)
		{
			// Only letters, digits and Backspace continue past here; every other key release is
			// ignored.
			if ( ( args.Event.KeyValue < 65 || args.Event.KeyValue > 122 ) )
				if ( ( args.Event.KeyValue < 48 || args.Event.KeyValue > 57 ) )
					if ( args.Event.Key != Gdk.Key.BackSpace )
						return;
			ExecuteFilter ();
			Entry.GdkWindow.GetOrigin (out _x1, out _y1);
			// Re-places the popup in the direction PopUp last chose. For example, with the entry
			// at y = 500, entry height 30 and 20 items, 620 > 500 gives a height of 500 − 30 − 40
			// = 430 and a new y of 500 − 430 − 30 = 40.
			if ( _isUp )
			{
				int headRoom = _y1;
				if ( _popVBox.Children.Length * 31 > headRoom )
					_scrWindow.HeightRequest = headRoom - _entry.Allocation.Height - 40;
				else if ( _popVBox.Children.Length != 0 )
					_scrWindow.HeightRequest = _popVBox.Children.Length * 31;
				else
					_scrWindow.HeightRequest = 31;
				_y1 = ( headRoom - _scrWindow.HeightRequest ) - _entry.Allocation.Height;
			}
			else
			{
				// Below the entry, the popup starts at the entry's bottom edge, and the list
				// height is capped by the room left above the 40-pixel margin.
				_y1 = _y1 + _entry.Allocation.Height;
				int bottomRoom = Screen.Height - _y1 - 40;
				if ( _popVBox.Children.Length * 31 > bottomRoom )
					_scrWindow.HeightRequest = bottomRoom;
				else
					_scrWindow.HeightRequest = _popVBox.Children.Length * 31;
			}
			_popWindow.Move (_x1, _y1);
			// The popup spans the entry plus the pop button, less 3 pixels.
			_popWindow.WidthRequest = _entry.Allocation.Width + _popButton.Allocation.Width - 3;
			_popWindow.ShowAll ();
		}

		protected virtual void OnButtonPressEvent (object o, ButtonPressEventArgs args)
		{
			PopDown ();
		}

		#region Popup
		private int _x1;
		private int _y1;

		private bool _isUp;

		/// <summary>
		/// For 5 items this gives 40 + 5 × 31 = 195.
		/// </summary>
		int GetPopWindowHeight ()
		{
			return 40 + ( _popVBox.Children.Length * 31 );
		}

		/// <summary>
		/// Unlike OnKeyReleaseEvent, this only shrinks the scroll area when it doesn't fit;
		/// otherwise it keeps the height that AddToPopWindow accumulated.
		/// </summary>
		void PopUp ()
		{
			Entry.GdkWindow.GetOrigin (out _x1, out _y1);

			if ( ( Screen.Height - _y1 ) > ( Screen.Height / 2 ) )
			{
				_isUp = false;
				_y1 = _y1 + _entry.Allocation.Height;
				int bottomRoom = Screen.Height - _y1 - 40;
				if ( GetPopWindowHeight () > bottomRoom )
					_scrWindow.HeightRequest = bottomRoom;
			}
			else
			{
				_isUp = true;
				int headRoom = _y1;
				if ( GetPopWindowHeight () > headRoom )
					_scrWindow.HeightRequest = headRoom - _entry.Allocation.Height - 40;
				// Lifts the popup so that its bottom meets the entry's top edge.
				_y1 = ( headRoom - _scrWindow.HeightRequest ) - _entry.Allocation.Height;
			}
			_popWindow.Move (_x1, _y1);
			_popWindow.WidthRequest = _entry.Allocation.Width + _popButton.Allocation.Width - 3;
			_popWindow.ShowAll ();

			Graber.FocusIn (_popWindow);
		}

		void PopDown ()
		{
			Graber.FocusOut (_popWindow);
			_popWindow.HideAll ();
			_entry.GrabFocus ();
		}
		#endregion

		#region PopWindow Methods
		void ClearPopWindow ()
		{
			// Resets the request to -1 (natural size), so the next 4 AddToPopWindow calls bring it
			// to -1 + 124 = 123.
			_scrWindow.HeightRequest = -1;
			foreach ( Widget wg in _popVBox.Children )
			{
				_popVBox.Remove (wg);
			}
		}

		void AddToPopWindow (string value)
		{
			Button btn = new Button ();
			btn.Relief = ReliefStyle.None;
			btn.Xalign = 0f;
			btn.Label = value;
			btn.Clicked += ListButtonClicked;
			_popVBox.PackStart (btn);
			_scrWindow.HeightRequest += 31;
		}

		/// <summary>
		/// Exceptions are passed to Log.Write instead of being raised.
		/// </summary>
		void ExecuteFilter ()
		{
			System.Console.WriteLine ("ExecuteFilter");
			try
			{
				ClearPopWindow ();
				// Blank text or an exact match shows the whole list. Otherwise only items that
				// start with the text are shown; with Apple, apricot and Banana, typing "ap" keeps
				// Apple and apricot.
				if ( _entry.Text.Trim ().Equals ("") || _contentList.Contains (_entry.Text) )
				{
					foreach ( string v in _contentList )
					{
						AddToPopWindow (v);
					}
				}
				else
				{
					// The prefix test ignores case, so an item matches whatever case is typed.
					_tmpContentList = _contentList.FindAll (delegate (string l) {
						return l.StartsWith (_entry.Text, StringComparison.OrdinalIgnoreCase);
					});
					foreach ( string v in _tmpContentList )
					{
						AddToPopWindow (v);
					}
					// With no matches, the popup is emptied again so its height request returns to
					// -1.
					if ( _tmpContentList.Count == 0 )
					{
						ClearPopWindow ();
					}
				}
			}
			catch ( Exception ex )
			{
				Log.Write (ex);
			}
		}
		#endregion

		/// <summary>
		/// Empties both the popup and the item list, but leaves the entry text and the scroll
		/// height request as they were.
		/// </summary>
		public void ClearList ()
		{
			foreach ( Widget wg in _popVBox.Children )
			{
				_popVBox.Remove (wg);
			}
			_contentList.Clear ();
			_selectedIndex = -1;
		}

		/// <summary>
		/// Adds the item to the popup and the list without sorting, and grows the scroll request by
		/// 30.
		/// </summary>
		public void AppendText (string value)
		{
			Button btn = new Button (value);
			btn.Relief = ReliefStyle.None;
			btn.Xalign = 0f;
			btn.Label = value;
			btn.Clicked += ListButtonClicked;
			_popVBox.PackStart (btn);
			_contentList.Add (value);
			_scrWindow.HeightRequest += 30;
		}

		public void PackStart (string value)
		{
			Button btn = new Button ();
			btn.Relief = ReliefStyle.None;
			btn.Xalign = 0f;
			btn.Label = value;
			btn.Clicked += ListButtonClicked;
			_popVBox.PackStart (btn);
			_contentList.Add (value);
			_scrWindow.HeightRequest += 30;
		}

		/// <summary>
		/// The button goes to the end of the VBox, but the value is appended to _contentList. The
		/// next ExecuteFilter rebuilds the popup in list order.
		/// </summary>
		public void PackEnd (string value)
		{
			Button btn = new Button ();
			btn.Relief = ReliefStyle.None;
			btn.Xalign = 0f;
			btn.Label = value;
			btn.Clicked += ListButtonClicked;
			_popVBox.PackEnd (btn);
			_contentList.Add (value);
			_scrWindow.HeightRequest += 30;
		}

		/// <summary>
		/// Sorts the full list and rebuilds the popup, which again aligns button positions with
		/// list indices.
		/// </summary>
		public void AscendingSort ()
		{
			_contentList.Sort ();
			ClearPopWindow ();
			foreach ( string v in _contentList )
			{
				AddToPopWindow (v);
			}
		}

		/// <summary>
		/// Sorts ascending, then reverses the list to give descending order before rebuilding.
		/// </summary>
		public void DescendingSort ()
		{
			_contentList.Sort ();
			_contentList.Reverse ();
			ClearPopWindow ();
			foreach ( string v in _contentList )
			{
				AddToPopWindow (v);
			}
		}

	}
}
