/*
 * A drop-down selector built from an event box that holds an editable entry, or a label, beside an
 * arrow box; each release over it builds a fresh popup window with a tree view bound to a
 * TreeStore, and closing that popup copies the cursor row back into the entry and label. Items
 * come either as a flat string array, where the index is the row position, or as Node objects
 * nested by ParentId, where the index is Node.Id. _currentIndex, _currentPath and _currentIter
 * together hold the selection and are shared by Active, EditValue, the scroll handler and
 * PopUp/PopDown. Changed and EditValueChanged fire when Active or PopDown changes the index and
 * when a Node is chosen by scrolling; ActiveText raises Changed alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using Gtk;
using Pango;
using RalnoRa.Utils;
namespace XRest
{
	public class ComboBoxXD : BinContainer, IEditorWidgetXD
	{
		#region VARIABLES
		public delegate void RowActivatedEventHandler(object o, RowActivatedArgs args);

		/// <summary>
		/// Re-raised from the popup tree's own RowActivated, with the tree view as sender.
		/// </summary>
		public event RowActivatedEventHandler RowActivated;
		public event EventHandler Changed = null;

		/// <summary>
		/// Method to set Combo entry visible, true to visible
		/// </summary>
		public bool HasEntry {
			get {
				// Reports the entry's sensitivity, not whether the entry is currently packed in
				// the box.
				return mainEntry.Sensitive;
			}
			set {
				// Lets OnPupUpClicked move focus to the arrow box when the popup opens.
				arrowBt.CanFocus = true;
				if (value) {
					if (mainHBox.Children.Contains(mainLabel)) {
						mainHBox.Remove(mainLabel);
					}
					
					mainHBox.PackStart(mainEntry, true, true, 3);
					// PackStart appends after the arrow box, so ReorderChild moves the swapped-in
					// widget back to the first slot.
					mainHBox.ReorderChild(mainEntry, 0);
				} else if (mainEntry.Sensitive) {
					if (mainHBox.Children.Contains (mainEntry)) {
						mainHBox.Remove (mainEntry);
					}
					
					mainHBox.PackStart (mainLabel, true, true, 3);
					mainHBox.ReorderChild (mainLabel, 0);
					mainLabel.Show ();
				}
			}
		}

		/// <summary>
		/// Complete entry text
		/// </summary>
		public string ActiveText {
			get { 
				return mainEntry.Text;
			}
			set { 
                // Compared before assignment so Changed fires only when the entry text really
                // differs; the label is updated either way.
                bool changed = mainEntry.Text != value;
				mainLabel.Text = value;
				mainEntry.Text = value;
                if (changed)
                    Changed?.Invoke(this, new EventArgs());
			}
		}

		/// <summary>
		/// -1 means no selection; in string mode it holds the row position in _content, in Node
		/// mode it holds Node.Id.
		/// </summary>
		private int _currentIndex = -1;

		/// <summary>
		/// Gets or sets the active.
		/// </summary>
		/// <value>The active.</value>
		public int Active {
			get { return _currentIndex; }
			set {
                // Computed before the assignment so the events can report the previous value.
                bool changed = (_currentIndex != value);
                int oldValue = _currentIndex;
                _currentIndex = value;
				// A negative value clears both texts and resets the path to the first row.
				if (_currentIndex < 0) {
					_currentIter = new TreeIter ();
					_currentPath = new TreePath ("0");
					mainLabel.Text = "";
					mainEntry.Text = "";
				}else if(Nodes != null){
                    // In Node mode the value is matched against Node.Id; with no match only
                    // _currentIndex changes and the events still fire.
                    Node node = Nodes.FirstOrDefault(n => n.Id == _currentIndex);
                    if(node != null)
                    {
                        _currentIter = node.Iter;
                        _currentPath = dataListStore.GetPath(node.Iter);
                        mainLabel.Text = node.Content[0].ToString();
                        mainEntry.Text = node.Content[0].ToString(); 
                    }
				} else {
					// In string mode the value is a row position, e.g. 2 with {"a","b","c"} gives
					// path "2" and text "c".
					_currentPath = new TreePath (_currentIndex.ToString ());
					dataListStore.GetIter (out _currentIter, _currentPath);
					mainLabel.Text = _content[_currentIndex].ToString ();
					mainEntry.Text = _content[_currentIndex].ToString ();
				}
                if (changed)
                {
                    Changed?.Invoke(this, new EventArgs());
                    // This event carries the new and old ints even in Node mode.
                    EditValueChanged?.Invoke(this, new EditValueChangedEventArgs(_currentIndex, oldValue));
                }
			}
		}

		public Node ActiveNode {
			get
			{
				// Returns null in string mode, because those rows hold strings rather than Nodes.
				var obj = dataListStore?.GetValue(_currentIter, 0);
				if (obj != null && obj.GetType() == typeof(Node))
					return (Node)obj;
				return null;
			}
		}

		/// <summary>
		/// Non-null selects Node mode throughout the class; set by the Node constructor and
		/// ModifyList(List&lt;Node&gt;).
		/// </summary>
		public List<Node> Nodes { get; private set; }
		/// <summary>
		/// True makes PopUp expand every branch; otherwise only the path to the current row is
		/// opened.
		/// </summary>
		public bool ExpandAll { get; set; } = false;

		/// <summary>
		/// Widest item text measured at Arial 12; GetListWindSize adds 20 for the popup width. It
		/// only ever grows, since neither ModifyList resets it.
		/// </summary>
		public int MaxStringWidth { get;  private set; }

		/// <summary>
		/// Defaults that InicializeColorVars overwrites from the loaded skin; the 2 variants are
		/// used when _useSecondBorderLineColor is set.
		/// </summary>
		Gdk.Color _borderLines = new Gdk.Color(255, 255, 255);
		Gdk.Color _borderLines2 = new Gdk.Color(24, 63, 92);

		Gdk.Color _labelBackgroundColor = new Gdk.Color(0, 147, 204);
		Gdk.Color _fontColor = new Gdk.Color (255, 255, 255);

		Gdk.Color _fontColorOver = new Gdk.Color(0, 0, 0);

		Gdk.Color _borderLinesOver = new Gdk.Color(255, 255, 255);
		Gdk.Color _borderLinesOver2 = new Gdk.Color(24, 63, 92);
		Gdk.Color _labelBackgroundColorOver = new Gdk.Color(0, 147, 204);
		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="ComboBoxXD"/> class.
		/// </summary>
		public ComboBoxXD() :base()
		{
			// MyBuild must create the widgets before LoadEvents wires handlers to them; the store
			// stays null until BuildListWindow creates an empty one.
			MyBuild();
			ShowAll();
			LoadEvents();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ComboBoxXD"/> class with a list of texts.
		/// </summary>
		/// <param name='content'>that will show in the list.</param>
		public ComboBoxXD(string[] content) : base()
		{
			_content = content;
			// One string column, so a row's top-level path index equals its array position.
			dataListStore = new TreeStore (typeof(string));

			if (_content != null) {
				for (int i = 0; i < _content.Length; i++) {
					dataListStore.AppendValues (_content [i]);
					int tmpStrSize = (int)Function.MeasureStringWidth( _content[i], "Arial", 12);
					if (tmpStrSize > MaxStringWidth)
						MaxStringWidth = tmpStrSize;
				}
			}
			
			MyBuild();
			ShowAll();
			LoadEvents();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ComboBoxXD"/> class with a tree of nodes.
		/// </summary>
		/// <param name='contentNodes'>that will show in the list.</param>
		public ComboBoxXD(List<Node> contentNodes) : base()
		{
			// Only roots (ParentId <= 0) are written here; WriteNode appends their descendants
			// recursively.
			Nodes = contentNodes;
			dataListStore = new TreeStore (typeof(Node));

			if (Nodes != null) {
				for (int i = 0; i < Nodes.Count; i++) {
					if(Nodes[i].ParentId <= 0)
						WriteNode(Nodes[i]);
				}
			}
			MyBuild();
			ShowAll();
			LoadEvents();
		}

		/// <summary>
		/// Packs entry and arrow box into the hbox inside the event box; the label is created but
		/// only packed when HasEntry is set false.
		/// </summary>
		public void MyBuild()
		{
			//init Colors with skin
			InicializeColorVars();
			
			//EventBox
			mainEvBox = new EventBox ();
			mainEvBox.ModifyBg (StateType.Normal, _borderLines);
			Add (mainEvBox);

			//Box
			mainHBox = new HBox (false, 0);
			mainHBox.BorderWidth = (uint)ViewUtils.scaleHeight (2);
			mainEvBox.Add(mainHBox);
			
			//Entry
			mainEntry = new EntryXD ();
			// Keeps a disabled entry readable as black text on white.
			mainEntry.ModifyBase (StateType.Insensitive, new Gdk.Color (255, 255, 255));
			mainEntry.ModifyText (StateType.Insensitive, new Gdk.Color(0, 0, 0));
			mainHBox.PackStart (mainEntry);
			
			//Texto
			mainLabel = new Label ();
			mainLabel.CanFocus = true;
			mainLabel.Xalign = 0f;
			// Gives the label the entry's requested height so swapping them does not change the
			// combo's height.
			mainLabel.HeightRequest = mainEntry.HeightRequest;
			mainLabel.ModifyText (StateType.Normal, new Gdk.Color(0, 0, 0));
			
			//Button
			arrowBt = new EventBox ();
			arrow = new Arrow (ArrowType.Down, ShadowType.None);
			arrow.ModifyFg(StateType.Normal, _borderLines);
			arrowBt.Add (arrow);
			arrowBt.ModifyBg (StateType.Normal, _labelBackgroundColor);
			arrowBt.WidthRequest = ViewUtils.scale (25);
			arrowBt.HeightRequest = ViewUtils.scaleHeight (25);
			mainHBox.PackStart (arrowBt, false, false, 0);
		}

		///<summary>
		/// Set the combobox font with a pango font description
		///</summary>
		public void SetFont(FontDescription font)
		{
			_font = font;
			mainLabel.ModifyFont (_font);
			mainEntry.ModifyFont (_font);
		}

		///<summary>
		/// Inicializes vars with skin colors.
		///</summary>
		public void InicializeColorVars()
		{
			_borderLines = SkinUtilsUI.LoadedSkin.SkinButton.BorderColorMouseOut;
			_borderLines2 = SkinUtilsUI.LoadedSkin.SkinButton.ImageBackgroundColorMouseOut;

			_labelBackgroundColor = SkinUtilsUI.LoadedSkin.SkinButton.LabelBackgroundColorMouseOut;
			_fontColor = SkinUtilsUI.LoadedSkin.SkinButton.LabelFontColor;

			_fontColorOver = SkinUtilsUI.LoadedSkin.SkinButton.LabelFontColorOver;

			_borderLinesOver = SkinUtilsUI.LoadedSkin.SkinButton.BorderColorMouseOver;
			_borderLinesOver2 = SkinUtilsUI.LoadedSkin.SkinButton.ImageBackgroundColorMouseOver;
			_labelBackgroundColorOver = SkinUtilsUI.LoadedSkin.SkinButton.LabelBackgroundColorMouseOver;
		}

		void LoadEvents()
		{
			// Press shows the mouse-over colours and release restores the normal ones.
			mainEvBox.ButtonPressEvent += (o, args) => {
				if (_useSecondBorderLineColor) {
					mainEvBox.ModifyBg (StateType.Normal, _borderLinesOver2);
				}else
					mainEvBox.ModifyBg (StateType.Normal, _borderLinesOver);
				
				arrowBt.ModifyBg (StateType.Normal, _labelBackgroundColorOver);
				arrow.ModifyFg (StateType.Normal, _fontColorOver);
			};

			mainEvBox.ButtonReleaseEvent += (o, args) => {
				if (_useSecondBorderLineColor) {
					mainEvBox.ModifyBg (StateType.Normal, _borderLines2);
				}else
					mainEvBox.ModifyBg (StateType.Normal, _borderLines);
				
				arrowBt.ModifyBg (StateType.Normal, _labelBackgroundColor);
				arrow.ModifyFg (StateType.Normal, _fontColor);
			};
			// Added after the colour-reset handler, so on release the colours reset before the
			// popup opens.
			mainEvBox.ButtonReleaseEvent += OnPupUpClicked;
			
			mainEvBox.ScrollEvent += OnScrollEvent;

			// Elapsed runs every 50 ms on a thread-pool thread, which is why HandleScrollElapsed
			// marshals onto the GTK thread; the popup's arrow buttons start and stop it.
			scrollTimer = new Timer(50);
			scrollTimer.Elapsed += new ElapsedEventHandler(HandleScrollElapsed);
		}

		///<summary>
		/// Build the list window.
		///</summary>
		private void BuildListWindow ()
		{
			// A new undecorated popup is built on every PopUp and destroyed in PopDown; presses on
			// it go to OnButtonPressEvent.
			calWin = new Window (WindowType.Popup);
			calWin.TypeHint = Gdk.WindowTypeHint.Dialog;
			calWin.BorderWidth = 1;
			
			calWin.Resizable = false;
			calWin.AllowGrow = false;
			calWin.Decorated = false;
			calWin.DestroyWithParent = true;
			calWin.SkipPagerHint = true;
			calWin.SkipTaskbarHint = true;
			calWin.ButtonPressEvent += this.OnButtonPressEvent;
			
			_tree = new TreeView ();
			_tree.HeadersVisible = false;
			_tree.EnableSearch = false;
			_tree.CursorChanged += OnTreeCursorChange;
			// A release in the tree closes the popup unless it lands on an expander arrow.
			_tree.ButtonReleaseEvent += HandleButtonReleaseEvent;

            _tree.RowActivated += (o, args) => {
			    if (this.RowActivated != null)
					this.RowActivated (o, args);
			};
            
            _tree.ModifyBase(StateType.Selected, new Gdk.Color(10, 150, 200));
            _tree.ModifyBase(StateType.Active, new Gdk.Color(10, 150, 200));
            _tree.ModifyText(StateType.Selected, new Gdk.Color(255, 255, 255));
            _tree.ModifyText(StateType.Active, new Gdk.Color(255, 255, 255));
			_tree.ModifyText(StateType.Normal, new Gdk.Color(0, 0, 0));
            
			// The parameterless constructor leaves the store null, so an empty string store is
			// bound and the list shows nothing.
			if (dataListStore == null) {
				dataListStore = new TreeStore (typeof(string));
			}
            
			_tree.Model = dataListStore;
			
			TreeViewColumn col1 = new TreeViewColumn ();
			// CellDataFunction reads the model column from SortColumnId, so this must stay 0, the
			// store's only column.
			col1.SortColumnId = 0;
			col1.Clickable = false;
			col1.Resizable = false;
			col1.Expand = true;
			col1.Title = "col1";
			_tree.AppendColumn (col1);
			
			CellRendererText test = new CellRendererText ();
			test.WrapMode = Pango.WrapMode.Word;
			test.ForegroundGdk = new Gdk.Color(0, 0, 0);
			if (_font != null)
				test.FontDesc = _font;
			else
				test.FontDesc = Pango.FontDescription.FromString ("Arial 12");
			test.SetFixedSize (col1.Width, ViewUtils.scaleHeight (25));
			
			col1.PackStart (test, true);
			
			// One data function renders both string rows and Node rows from the same column.
			col1.SetCellDataFunc (test, CellDataFunction);

            sw = new ScrolledWindow();
			sw.VScrollbar.CanFocus = true;
			sw.Name = "ScroolBarLarge";
			sw.ShadowType = ShadowType.None;
			sw.VscrollbarPolicy = PolicyType.Automatic;

			VBox test2 = new VBox ();
			calWin.Add(test2);

			Button buttonUp = new Button (new Arrow (ArrowType.Up, ShadowType.None));
			buttonUp.Relief = ReliefStyle.None;
			buttonUp.HeightRequest = 25;
			// Hovering an arrow button sets a step of -10 or 10 pixels and starts the timer;
			// leaving sets it to 0 and stops it.
			buttonUp.Entered += (a, b) => {
				scrollValue = -10;
				scrollTimer.Start();
			};

			buttonUp.Left += (a, b) => {
				scrollValue = 0;
				scrollTimer.Stop();
			};

			test2.PackStart(buttonUp, false, false, 0);

			test2.PackStart (sw);

			Button buttonDown = new Button (new Arrow (ArrowType.Down, ShadowType.None));
			buttonDown.Relief = ReliefStyle.None;
			buttonDown.HeightRequest = 25;
			buttonDown.Entered += (a, b) => {
				scrollValue = 10;
				scrollTimer.Start();
			};

			buttonDown.Left += (a, b) => {
				scrollValue = 0;
				scrollTimer.Stop();
			};
			test2.PackStart (buttonDown, false, false, 0);

			sw.Add (_tree);

			calWin.ShowAll ();
			_tree.ShowAll ();
		}

		protected void HandleScrollElapsed (object sender, ElapsedEventArgs e)
		{
			Gtk.Application.Invoke((a, b) => {
				// Going down, the value is capped at Upper - PageSize, the last scroll position:
				// Upper 500, PageSize 320, Value 175 and step 10 give 180 rather than 185.
				if(scrollValue > 0 && sw.Vadjustment.Value + scrollValue > sw.Vadjustment.Upper - sw.Vadjustment.PageSize)
					sw.Vadjustment.Value = sw.Vadjustment.Upper - sw.Vadjustment.PageSize;
				else
					sw.Vadjustment.Value += scrollValue;
				sw.ShowAll();
			});
		}

		EntryXD mainEntry;
		Gtk.EventBox mainEvBox;
		Gtk.Arrow arrow;
		Gtk.EventBox arrowBt;
		Gtk.Window calWin;
		Gtk.TreeView _tree;
		Gtk.HBox mainHBox;
		Gtk.Label mainLabel;
		ScrolledWindow sw;
		Timer scrollTimer;
		Gtk.TreeStore dataListStore;
		int scrollValue;

		/// <summary>
		/// While CanHide is true, the first press closes the popup. tmpTime keeps the previous
		/// press time across popups, 0 meaning none yet; two presses under 210 ms apart also close
		/// it, e.g. at 1000 and 1150.
		/// </summary>
		protected virtual void OnButtonPressEvent (object o, ButtonPressEventArgs args)
		{
			if (CanHide)
				PopDown ();
			if (tmpTime == 0)
				tmpTime = (int)args.Event.Time;
			else {
				int Interval = (int)args.Event.Time - tmpTime;
				tmpTime = (int)args.Event.Time;
				if (Interval < 210) {
					PopDown ();
				}
			}
			CanHide = true;
		}

		/// <summary>
		/// Mouse-wheel steps the position index by one, clamped to 0..count-1. For strings only the
		/// texts change and no events fire; for Nodes the neighbouring node is chosen as in the popup,
		/// with Changed and EditValueChanged carrying the Nodes.
		/// </summary>
		protected void OnScrollEvent(object o, ScrollEventArgs args)
		{
			// Node mode steps through Nodes in list order, not display order, and does nothing at
			// either end. With Ids {5,7,9} and current 7, down picks 9; with no match FindIndex
			// gives -1, so down picks the first node.
			if (_content == null && Nodes != null) {
				int pos = Nodes.FindIndex(n => n.Id == _currentIndex) + (args.Event.Direction == Gdk.ScrollDirection.Down ? 1 : -1);
				if (pos >= 0 && pos < Nodes.Count) {
					Node oldNode = Nodes.FirstOrDefault(n => n.Id == _currentIndex);
					EditValue = Nodes[pos];
					Changed?.Invoke(this, null);
					EditValueChanged?.Invoke(this, new EditValueChangedEventArgs(Nodes[pos], oldNode));
				}
				return;
			}
			// String mode, e.g. three items at index 2: down tries 3, fails the bound and returns
			// to 2.
			if (args.Event.Direction == Gdk.ScrollDirection.Down) {
                _currentIndex++;
				// Counts positions in the string list.
				if (_currentIndex >= (_content != null ? _content.Length : (Nodes?.Count ?? 0)))
                    _currentIndex--;
			}
			else {
                _currentIndex--;
				if (_currentIndex < 0)
                    _currentIndex++;
				// From no selection (-1), up ends at -1 and returns; down from -1 selects 0.
				if (_currentIndex == -1)
					return;
			}
			
			if (_content != null && _currentIndex != -1) {
				mainEntry.Text = _content [_currentIndex];
				mainLabel.Text = _content [_currentIndex];
			}
		}

		protected void HandleButtonReleaseEvent (object o, ButtonReleaseEventArgs args)
		{
			TreePath clickPath;
			TreeViewColumn clickColumn;
			TreeIter clickIter;
			// A click left of the cell of a row with children is on its expander arrow.
			if (_tree.GetPathAtPos ((int)args.Event.X, (int)args.Event.Y, out clickPath, out clickColumn)
				&& args.Event.X < _tree.GetCellArea (clickPath, clickColumn).X
				&& dataListStore.GetIter (out clickIter, clickPath) && dataListStore.IterHasChild (clickIter))
				return;
			// Any other release, including on empty space, applies the cursor row and closes.
			PopDown ();
		}

		protected void OnPupUpClicked (object o, ButtonReleaseEventArgs args)
		{
			if(arrowBt.CanFocus)
				arrowBt.GrabFocus();
			
			// Runs on every release over the combo and builds a new popup each time.
			PopUp ();
			CanHide = true;
		}

		private Pango.FontDescription _font;
		protected void OnTreeCursorChange (object sender, EventArgs e)
		{
			TreeViewColumn col;
			// Keeps _currentPath and _currentIter on the cursor row as the user moves, so PopDown
			// applies the row under the cursor.
			_tree.GetCursor (out _currentPath, out col);
			dataListStore.GetIter (out _currentIter, _currentPath);
		}

		/// <summary>
		/// Chooses the 2 colour set in the press and release handlers.
		/// </summary>
		bool _useSecondBorderLineColor;

		TreePath _currentPath;
		TreeIter _currentIter;

		///<summary>
		/// Show the list window.
		///</summary>
		private void PopUp ()
		{
			BuildListWindow();
			int winHeight, winWidth;
			GetListWindSize (out winWidth, out winHeight);
			
			this.mainEvBox.GdkWindow.GetOrigin (out X1, out Y1);
			
			// The popup opens at the combo's screen origin and is shifted to stay on screen:
			// screen height 1080, Y1 900, height 320 gives Y1 760; horizontal overflow moves it a
			// further 20 px left.
			if (Y1 + winHeight > this.Screen.Height) {
				Y1 -= (Y1 + winHeight) - this.Screen.Height;
			}
			
			if (X1 + winWidth > this.Screen.Width) {
				X1 -= (X1 + winWidth) - this.Screen.Width + 20;
			}
			
			this.calWin.Move (X1, Y1);
			this.calWin.ShowAll ();
			// Paired with Graber.FocusOut in PopDown.
			Graber.FocusIn (this.calWin);
			if(ExpandAll)
				_tree.ExpandAll ();
			else
				_tree.ExpandToPath (_currentPath);
			
			// Set after expanding so the current row is visible; this also fires
			// OnTreeCursorChange.
			_tree.SetCursor (_currentPath, null, false);
			_tree.GrabFocus ();
		}

		/// <summary>
		/// Popup screen position computed in PopUp.
		/// </summary>
		int X1, Y1;
		bool CanHide;
		int tmpTime;
		private string[] _content;

		///<summary>
		/// Close the list window and apply the selection.
		///</summary>
		private void PopDown ()
		{
			Gtk.TreeIter iter;
			// A Node row gives its Id as the new index; a string row gives its top-level position.
			// oldIndex stays 0 when the row holds no value.
			dataListStore.GetIter (out iter, _currentPath);
			object objectTmp = dataListStore.GetValue (iter, 0);
			
			int oldIndex = 0;
			if (objectTmp != null) {
				if (objectTmp.GetType () == typeof(Node)) {
                    oldIndex = _currentIndex;
					_currentIndex = ((Node)objectTmp).Id;
					mainLabel.Text = ((Node)objectTmp).Content [0].ToString ();
					mainEntry.Text = ((Node)objectTmp).Content [0].ToString ();
				}
				else {
                    oldIndex = _currentIndex;
					_currentIndex = _currentPath.Indices [0];
					mainLabel.Text = objectTmp.ToString ();
					mainEntry.Text = objectTmp.ToString ();
				}
			}
			
			Graber.FocusOut (calWin);
			// The window is rebuilt on the next PopUp, so destroying it here is expected.
			calWin.Destroy ();
			calWin.Dispose();
			
            // Events fire after the window is gone; string mode passes new and old indexes.
            if(oldIndex != _currentIndex)
            {
                Changed?.Invoke(this, null);
                // In Node mode the old value is the Node whose Id matches the previous index,
                // and is null when none does.
                EditValueChanged?.Invoke(this, objectTmp?.GetType() == typeof(Node) ? new EditValueChangedEventArgs(objectTmp, Nodes.FirstOrDefault(n => n.Id == oldIndex)) : new EditValueChangedEventArgs(_currentIndex, oldIndex));
            }
		}

		///<summary>
		/// Get the listWindow with and height.
		///</summary>
		///
		/// <param name='winWidth'>
		/// With.
		/// </param>
		/// <param name='winHeight'>
		/// Height.
		/// </param>
		private void GetListWindSize (out int winWidth, out int winHeight)
		{
			// With no items the popup size is zero and calWin's requests are left untouched.
			if (_content == null && Nodes == null) {
				winWidth = 0;
				winHeight = 0;
				return;
			}
			decimal tmpTotalHeight;
			if (_content != null) {
				tmpTotalHeight = (ViewUtils.scaleHeight (27) * _content.Length);
				if (_content.Length == 1)
					tmpTotalHeight = ViewUtils.scaleHeight (50);
			}else {
				tmpTotalHeight = (ViewUtils.scaleHeight (27) * Nodes.Count);
				if (Nodes.Count == 1)
					tmpTotalHeight = ViewUtils.scaleHeight (50);
			}
			
			// Height is fixed at 320 whatever the item count.
			calWin.HeightRequest = 320;
				
			// Width is the widest text plus 20, raised to the combo's width: widest 150 on a combo
			// 200 wide gives 170, so both become 200.
			winWidth = this.MaxStringWidth + 20;
			winHeight = this.calWin.HeightRequest;
			
			int x, y;
			this.mainEvBox.GdkWindow.GetOrigin (out y, out x);
			if (winWidth < this.mainEvBox.Allocation.Width) {
				this.calWin.WidthRequest = this.mainEvBox.Allocation.Width;
				winWidth = this.mainEvBox.Allocation.Width;
			} else
				this.calWin.WidthRequest = winWidth;
		}

		void CellDataFunction (Gtk.TreeViewColumn column, Gtk.CellRenderer cell, Gtk.TreeModel model, Gtk.TreeIter iter)
		{
			try {
				// Shows a Node's first Content item or the row's string; an exception, such as a
				// Node with empty Content, is logged instead of propagating.
				var value = model.GetValue (iter, column.SortColumnId);
				
				if (value.GetType () == typeof(Node)) {
					(cell as CellRendererText).Text = (value as Node).Content [0].ToString ();
				} else {
					(cell as CellRendererText).Text = value.ToString ();
				}
			} catch(Exception e) {
				Log.Write("Error trying to fill a cell in the list");
				Log.Write(e);
			}
		}

		private void WriteNode (Node node)
		{
			// Only a string first item is measured for the popup width.
			if (node.Content != null && node.Content.Length > 0 && node.Content [0] != null && node.Content[0] is string) {
				int tmpStrSize = (int)Function.MeasureStringWidth (node.Content [0].ToString (), "Arial", 12);
				if (tmpStrSize > MaxStringWidth)
					MaxStringWidth = tmpStrSize;
			}

			// Roots go to top level, others under ParentIter; the new iterator is stored back on
			// the node for Active, EditValue and its children. Root 1, child 2 (ParentId 1),
			// grandchild 3 (ParentId 2) gives path 0:0:0.
			if (node.ParentId <= 0)
				node.Iter = dataListStore.AppendValues (node);
			else
				node.Iter = dataListStore.AppendValues (node.ParentIter, new object[]{ node });

			// ToList runs the Select for every child first, so all have ParentIter set before any
			// is written.
			Nodes.Where(o => o.ParentId == node.Id).Select(o => { o.ParentIter = node.Iter; return o; }).ToList().ForEach(o => WriteNode (o));
		}
		
		public void ModifyList (List<Node> newNodes)
		{
			// The popup binds whatever store is current, so the new list appears on the next
			// PopUp; _currentIndex and the texts keep their old values.
			dataListStore = new TreeStore (typeof(Node));
			
			Nodes = new List<Node> ();
			_content = null;

			// Null leaves an empty Nodes list, so the combo stays in Node mode with nothing to
			// show.
			if (newNodes == null)
				return;
			
			Nodes = newNodes;
			for (int i = 0; i < Nodes.Count; i++) {
				if(Nodes[i].ParentId <= 0)
					WriteNode(Nodes[i]);
			}
		}
		
		public void ModifyList (string[] content)
		{
			dataListStore = new TreeStore (typeof(string));
			Nodes = null;
			_content = null;
			// With null content both Nodes and _content are null, and GetListWindSize reports zero
			// size.
			if (content == null)
				return;
			
			int tmpStrSize = 0;
			_content = content;
			for (int i = 0; i < _content.Length; i++) {
				dataListStore.AppendValues (_content [i]);
				tmpStrSize = (int)Function.MeasureStringWidth (_content [i], "Arial", 12);
				if (tmpStrSize > MaxStringWidth)
					MaxStringWidth = tmpStrSize;
			}
		}

        #region Widget
        public event EventHandler<EditValueChangedEventArgs> EditValueChanged;
        public object EditValue 
        {
            get
            {
                // Returns the active Node in Node mode, otherwise the int index.
                if(Nodes != null)
                    return ActiveNode;
                return Active;
            }
            set
            {
				// Null or a negative int clears the selection and execution continues; a null then
				// finds no Node and returns. This setter raises no events.
				if ((value is int intValues && intValues < 0) || value == null)
                {
                    _currentIndex = -1;
                    _currentIter = new TreeIter();
                    _currentPath = new TreePath("0");
                    mainLabel.Text = "";
                    mainEntry.Text = "";
                }
                if (Nodes != null)
                {
                    if (value is Node node && Nodes.Contains(node))
                    {
                        // Like Active, this stores Node.Id.
                        _currentIndex = node.Id;
                        _currentIter = node.Iter;
                        _currentPath = dataListStore.GetPath(node.Iter);
                        mainLabel.Text = node.Content[0].ToString();
                        mainEntry.Text = node.Content[0].ToString();
                        return;
                    }
                    // Without an exact Node, Equals is tried against each node's first Content
                    // item, then its second: new Node(4, 0, "Red", 11) is found by "Red" or by 11.
                    var item = Nodes.FirstOrDefault(x => x.Content.Length != 0 && x.Content[0] != null && x.Content[0].Equals(value)) ??
                    Nodes.FirstOrDefault(x => x.Content.Length > 1 && x.Content[1] != null && x.Content[1].Equals(value));
                    if (item == null)
                        return;
                    _currentIndex = item.Id;
                    _currentIter = item.Iter;
                    _currentPath = dataListStore.GetPath(item.Iter);
                    mainLabel.Text = item.Content[0].ToString();
                    mainEntry.Text = item.Content[0].ToString();
                } 
                else if(_content != null && _content.Contains(value))
                {
                    for (int i = 0; i < _content.Length; i++)
                        if (object.Equals(_content[i], value))
                        {
                            _currentIndex = i;
                            break;
                        }
                    _currentPath = new TreePath(_currentIndex.ToString());
                    dataListStore.GetIter(out _currentIter, _currentPath);
                    mainLabel.Text = _content[_currentIndex];
                    mainEntry.Text = _content[_currentIndex];
                }
            }
        }
        public bool IsEnabled 
        {
            get
            {
                // Maps onto Gtk sensitivity, so a disabled combo ignores input.
                return base.Sensitive;
            }
            set
            {
                base.Sensitive = value;
            }
        }
        public Widget GetWidget() => this;
        public Func<object, bool> Validate { get; set; }

        /// <summary>
        /// Explicit implementations forward IWidgetXD's members to the Gtk.Widget properties of the
        /// same names.
        /// </summary>
        string IWidgetXD.Name
        {
            get => base.Name;
            set => base.Name = value;
        }

        int IWidgetXD.WidthRequest
        {
            get => base.WidthRequest;
            set => base.WidthRequest = value;
        }
        int IWidgetXD.HeightRequest
        {
            get => base.HeightRequest;
            set => base.HeightRequest = value;
        }
        #endregion
    }
}
