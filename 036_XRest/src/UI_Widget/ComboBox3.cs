/*
 * Shows a picker made of a label and a down arrow; releasing the mouse on it opens a borderless
 * popup list of TEntity rows, and choosing a row closes it and updates the label. Collection fills
 * a ListStore whose rows hold the entities themselves. Selected, the label and the popup's start
 * row are kept in step through SetActiveIter, which records the matching row in _popupTargetPath.
 * Each PopUp builds a fresh window and TreeView. PopDown reads the row under the cursor, assigns
 * it to Selected and raises Changed when the row index differs from the previous selection.
 */
using System.Collections.Generic;
using System;
using Gtk;
using Gdk;
using Pango;
using System.Linq;
using Label = Gtk.Label;
using RalnoRa.Utils;
using System.Timers;

namespace XRest.UI_Widget
{
	/// <summary>
	/// Row text is the DisplayMember property of the entity when that property exists, otherwise
	/// its ToString().
	/// </summary>
	public class ComboBox3<TEntity> : BinContainer
	{
		public delegate void RowActivatedEventHandler(object o, RowActivatedArgs args);

		private EventBox mainEvBox, arrowBt;
		private Label mainLabel;
		private HBox mainHBox;
		private Arrow arrow;
		private Gtk.Window calWin;
		private Gtk.TreeView _tree;
		private ScrolledWindow sw;
		private System.Timers.Timer scrollTimer;
		private FontDescription _font;
		/// <summary>
		/// Chooses which pair of border colours the press and release handlers paint.
		/// </summary>
		private readonly bool _useSecondBorderLineColor;
		/// <summary>
		/// Row under the popup tree's cursor; OnTreeCursorChange keeps it current and PopDown reads
		/// it.
		/// </summary>
		private TreePath _currentPath;
		private TreeIter _currentIter;
		private int X1, Y1;
		private bool CanHide;
		/// <summary>
		/// Row index shown by the label; -1 means nothing has been chosen yet.
		/// </summary>
		private int _currentIndex = -1;
		/// <summary>
		/// Event time of the previous press on the popup, used to detect two presses in quick
		/// succession.
		/// </summary>
		private int tmpTime;
		public int MaxStringWidth { get; private set; }
		public string DisplayMember { get; set; }
		private List<TEntity> _content;

		public List<TEntity> Collection
		{
			get
			{
				return this._content;
			}
			set
			{
				// Each row stores the entity object in column 0; the cell data function turns it
				// into text when a row is drawn.
				_content = value;
				dataListStore = new ListStore(typeof(TEntity));
				foreach (var entity in _content)
					dataListStore.AppendValues(entity);

				// Created here only when no tree exists, so that SetActiveIter has a tree to
				// expand; PopUp replaces it each time.
				if (_tree == null)
					_tree = new TreeView(dataListStore);
				// An empty list makes this index throw. The assignment only takes effect once
				// DisplayMember is set.
				Selected = _content[0];
			}
		}

		public TEntity Selected
		{
			// Reads the row at _popupTargetPath, which Collection sets and Selected moves when a
			// row matches.
			get
			{
				dataListStore.GetIter(out _currentIter, _popupTargetPath);
				return (TEntity)dataListStore.GetValue(_currentIter, 0);
			}
			set
			{
				SetActiveIter(value);
			}
		}
		private ListStore dataListStore;
		private int scrollValue;
		private TreePath _popupTargetPath;

		public event RowActivatedEventHandler RowActivated;

		public event EventHandler Changed;

		private Gdk.Color _borderLines = new Gdk.Color(255, 255, 255);
		private Gdk.Color _borderLines2 = new Gdk.Color(24, 63, 92);
		private Gdk.Color _labelBackgroundColor = new Gdk.Color(0, 147, 204);
		private Gdk.Color _fontColor = new Gdk.Color(255, 255, 255);

		private Gdk.Color _fontColorOver = new Gdk.Color(0, 0, 0);
		private Gdk.Color _borderLinesOver = new Gdk.Color(255, 255, 255);
		private Gdk.Color _borderLinesOver2 = new Gdk.Color(24, 63, 92);
		private Gdk.Color _labelBackgroundColorOver = new Gdk.Color(0, 147, 204);

		/// <summary>
		/// Without a DisplayMember, assigning Selected or Collection leaves the label unchanged,
		/// because SetActiveIter returns early.
		/// </summary>
		public ComboBox3()
		{
			MyBuild();

			ShowAll();
			LoadEvents();
		}

		public ComboBox3(string displayMember)
		{
			MyBuild();

			DisplayMember = displayMember;
			ShowAll();
			LoadEvents();
		}

		/// <summary>
		/// DisplayMember is set before Collection so that the initial selection can update the
		/// label.
		/// </summary>
		public ComboBox3(string displayMember, List<TEntity> collection)
		{
			this.MyBuild();
			DisplayMember = displayMember;
			Collection = collection;

			this.ShowAll();
			LoadEvents();
		}

		/// <summary>
		/// Skin colours are loaded first because they are used right below. The HBox border lets
		/// mainEvBox's background show as a frame around the label and the arrow.
		/// </summary>
		public void MyBuild()
		{
			this.InicializeColorVars();
			mainEvBox = new Gtk.EventBox();
			mainEvBox.ModifyBg(Gtk.StateType.Normal, this._borderLines);
			this.Add(mainEvBox);

			mainHBox = new HBox();
			mainHBox.BorderWidth = (uint)ViewUtils.scaleHeight(2);
			mainEvBox.Add(mainHBox);

			mainLabel = new Label();
			mainLabel.CanFocus = true;
			mainLabel.Xalign = (float)0;
			mainLabel.ModifyText(Gtk.StateType.Normal, new Gdk.Color(0, 0, 0));
			mainHBox.PackStart(mainLabel);

			arrowBt = new EventBox();
			arrow = new Arrow(ArrowType.Down, ShadowType.None);
			arrow.ModifyFg(Gtk.StateType.Normal, this._borderLines);
			arrowBt.Add(arrow);
			arrowBt.ModifyBg(Gtk.StateType.Normal, _labelBackgroundColor);
			arrowBt.WidthRequest = ViewUtils.scale(25);
			arrowBt.HeightRequest = ViewUtils.scaleHeight(25);
			mainHBox.PackStart(arrowBt, false, false, 0);

		}

		public void SetFont(FontDescription font)
		{
			this._font = font;
			this.mainLabel.ModifyFont(this._font);
		}

		public void InicializeColorVars()
		{
			this._borderLines = SkinUtilsUI.LoadedSkin.SkinButton.BorderColorMouseOut;
			this._borderLines2 = SkinUtilsUI.LoadedSkin.SkinButton.ImageBackgroundColorMouseOut;
			this._labelBackgroundColor = SkinUtilsUI.LoadedSkin.SkinButton.LabelBackgroundColorMouseOut;

			this._fontColor = SkinUtilsUI.LoadedSkin.SkinButton.LabelFontColor;

			this._fontColorOver = SkinUtilsUI.LoadedSkin.SkinButton.LabelFontColorOver;
			this._borderLinesOver = SkinUtilsUI.LoadedSkin.SkinButton.BorderColorMouseOver;
			this._borderLinesOver2 = SkinUtilsUI.LoadedSkin.SkinButton.ImageBackgroundColorMouseOver;
			this._labelBackgroundColorOver = SkinUtilsUI.LoadedSkin.SkinButton.LabelBackgroundColorMouseOver;
		}

		/// <summary>
		/// Press and release swap the frame and arrow colours. Release also opens the popup, after
		/// the colour restore. The scroll timer is created here and must exist before any popup,
		/// because the popup's arrow buttons start it.
		/// </summary>
		private void LoadEvents()
		{
			this.mainEvBox.ButtonPressEvent += delegate
			{
				if (_useSecondBorderLineColor)
					mainEvBox.ModifyBg(Gtk.StateType.Normal, this._borderLinesOver2);
				else
					mainEvBox.ModifyBg(Gtk.StateType.Normal, this._borderLinesOver);
				arrowBt.ModifyBg(Gtk.StateType.Normal, this._labelBackgroundColorOver);
				this.arrow.ModifyFg(Gtk.StateType.Normal, this._fontColorOver);
			};
			this.mainEvBox.ButtonReleaseEvent += delegate
			{
				if (_useSecondBorderLineColor)
					mainEvBox.ModifyBg(Gtk.StateType.Normal, this._borderLines2);
				else
					mainEvBox.ModifyBg(Gtk.StateType.Normal, this._borderLines);
				this.arrowBt.ModifyBg(Gtk.StateType.Normal, this._labelBackgroundColor);
				this.arrow.ModifyFg(Gtk.StateType.Normal, this._fontColor);
			};
			this.mainEvBox.ButtonReleaseEvent += OnPupUpClicked;
			this.mainEvBox.ScrollEvent += OnScrollEvent;
			this.scrollTimer = new System.Timers.Timer(50);
			scrollTimer.Elapsed += HandleScrollElapsed;
		}

		/// <summary>
		/// Builds a new popup window and tree on every call. If no Collection was set, an empty
		/// string store stands in so the tree has a model. The rows scroll automatically while the
		/// mouse hovers over an arrow button: about 10 units up or down every 50 ms.
		/// </summary>
		private void BuildListWindow()
		{
			this.calWin = new Gtk.Window(Gtk.WindowType.Popup);
			this.calWin.TypeHint = Gdk.WindowTypeHint.Dialog;
			this.calWin.BorderWidth = 1;
			this.calWin.Resizable = false;
			this.calWin.AllowGrow = false;
			this.calWin.Decorated = false;
			this.calWin.DestroyWithParent = true;
			this.calWin.SkipPagerHint = true;
			this.calWin.SkipTaskbarHint = true;
			this.calWin.ButtonPressEvent += OnButtonPressEvent;

			//tree
			this._tree = new TreeView();
			this._tree.HeadersVisible = false;
			this._tree.EnableSearch = false;
			this._tree.CursorChanged += OnTreeCursorChange;
			this._tree.ButtonReleaseEvent += HandleButtonReleaseEvent;
			this._tree.RowActivated += (o, args) =>
			{
				if (RowActivated != null)
					RowActivated(o, args);
			};

			this._tree.ModifyBase(StateType.Selected, new Gdk.Color(10, 150, 200));
			this._tree.ModifyBase(StateType.Active, new Gdk.Color(10, 150, 200));
			this._tree.ModifyText(StateType.Selected, new Gdk.Color(255, 255, 255));
			this._tree.ModifyText(StateType.Active, new Gdk.Color(255, 255, 255));
			this._tree.ModifyText(StateType.Normal, new Gdk.Color(0, 0, 0));
			if (dataListStore == null)
				dataListStore = new ListStore(typeof(string));
			this._tree.Model = dataListStore;

			var col = new TreeViewColumn();
			col.SortColumnId = 0;
			col.Clickable = false;
			col.Resizable = false;
			col.Expand = true;
			col.Title = "col1";
			this._tree.AppendColumn(col);
			var cell = new CellRendererText();
			cell.WrapMode = Pango.WrapMode.Word;
			cell.ForegroundGdk = new Gdk.Color(0, 0, 0);
			if (_font != null)
				cell.FontDesc = _font;
			else
				cell.FontDesc = FontDescription.FromString("Arial 12");
			// Each row has a fixed scaled height of 25.
			cell.SetFixedSize(col.Width, ViewUtils.scaleHeight(25));
			col.PackStart(cell, true);
			col.SetCellDataFunc(cell, CellDataFunction);

			this.sw = new ScrolledWindow();
			this.sw.VScrollbar.CanFocus = true;
			this.sw.Name = "ScroolBarLarge";
			this.sw.ShadowType = ShadowType.None;
			this.sw.VscrollbarPolicy = PolicyType.Automatic;
			var mainVBox = new VBox();
			this.calWin.Add(mainVBox);

			Button boUp = new Button(new Arrow(ArrowType.Up, ShadowType.None));
			boUp.Relief = ReliefStyle.None;
			boUp.HeightRequest = 25;
			boUp.Entered += delegate
			{
				scrollValue = -10;
				scrollTimer.Start();
			};

			boUp.Left += delegate
			{
				scrollValue = 0;
				scrollTimer.Stop();
			};
			mainVBox.PackStart(boUp, false, false, 0);
			mainVBox.PackStart(this.sw);

			Button boDw = new Button(new Arrow(ArrowType.Down, ShadowType.None));
			boDw.Relief = ReliefStyle.None;
			boDw.HeightRequest = 25;
			boDw.Entered += delegate
			{
				scrollValue = 10;
				scrollTimer.Start();
			};

			boDw.Left += delegate
			{
				scrollValue = 0;
				scrollTimer.Stop();
			};
			mainVBox.PackStart(boDw, false, false, 0);
			this.sw.Add(this._tree);
			this.calWin.ShowAll();
			this._tree.ShowAll();
		}

		/// <summary>
		/// Runs on a timer thread, so the adjustment is changed through Application.Invoke on the
		/// GTK thread. Downward moves stop at the end of the list: with Upper 500, PageSize 300 and
		/// Value 195, adding 10 would give 205, which is above 200, so Value becomes 200.
		/// </summary>
		protected void HandleScrollElapsed(object sender, ElapsedEventArgs e)
		{
			Gtk.Application.Invoke(delegate
			{
				if ((scrollValue > 0) && (sw.Vadjustment.Value + scrollValue > sw.Vadjustment.Upper - sw.Vadjustment.PageSize))
					sw.Vadjustment.Value = sw.Vadjustment.Upper - sw.Vadjustment.PageSize;
				else
					sw.Vadjustment.Value += scrollValue;
				sw.ShowAll();
			});
		}

		/// <summary>
		/// A press in the popup closes it once CanHide is set. Two presses less than 210 ms apart
		/// also close it: with times 1000 and 1150 the gap is 150, so PopDown runs.
		/// </summary>
		protected virtual void OnButtonPressEvent(object o, Gtk.ButtonPressEventArgs args)
		{
			if (CanHide)
				PopDown();
			if (tmpTime == 0)
				tmpTime = (int)args.Event.Time;
			else
			{
				int t = (int)args.Event.Time - tmpTime;
				tmpTime = (int)args.Event.Time;
				if (t < 210)
					PopDown();
			}
			CanHide = true;
		}

		/// <summary>
		/// Steps the label through the list with the mouse wheel and stops at either end: with 3
		/// items and index 2, scrolling down raises it to 3, which is out of range, so it drops
		/// back to 2. Only the label text changes, and it uses ToString() rather than
		/// DisplayMember; Selected and Changed are not touched.
		/// </summary>
		protected void OnScrollEvent(object o, Gtk.ScrollEventArgs args)
		{
			if (args.Event.Direction == Gdk.ScrollDirection.Down)
			{
				if (_content != null && ++_currentIndex >= _content.Count) _currentIndex--;
			}
			else
			if (--_currentIndex < 0)
				_currentIndex++;
			if (_currentIndex == -1) return;

			if (_content != null && _currentIndex != -1)
				this.mainLabel.Text = _content.ElementAt(_currentIndex).ToString();

		}
		protected void HandleButtonReleaseEvent(object o, Gtk.ButtonReleaseEventArgs args)
		{
			PopDown();
		}

		protected void OnPupUpClicked(object o, Gtk.ButtonReleaseEventArgs args)
		{
			if (this.arrowBt.CanFocus)
				this.arrowBt.GrabFocus();
			PopUp();
			CanHide = true;
		}

		/// <summary>
		/// Stores the cursor row so that PopDown knows which entity was chosen.
		/// </summary>
		protected void OnTreeCursorChange(object sender, EventArgs e)
		{
			TreeViewColumn column;
			this._tree.GetCursor(out _currentPath, out column);
			dataListStore.GetIter(out _currentIter, _currentPath);

		}

		/// <summary>
		/// The popup is placed at the widget's screen origin and pushed back inside the screen. For
		/// example, with Y1 700, height 320 and screen height 900, Y1 becomes 580; the horizontal
		/// shift leaves 20 extra pixels. The cursor then starts on the current selection.
		/// </summary>
		void PopUp()
		{

			this.BuildListWindow();
			int w, h;
			GetListWindSize(out w, out h);
			mainEvBox.GdkWindow.GetOrigin(out X1, out Y1);
			if (Y1 + h > this.Screen.Height)
				Y1 = (Y1 - ((Y1 + h) - this.Screen.Height));
			if (X1 + w > this.Screen.Width)
				X1 = (X1 - ((X1 + w) - this.Screen.Width + 20));
			this.calWin.Move(X1, Y1);
			this.calWin.ShowAll();
			Graber.FocusIn(calWin);
			this._tree.ExpandToPath(this._popupTargetPath);
			this._tree.SetCursor(this._popupTargetPath, null, false);
			this._tree.GrabFocus();
		}
		void PopDown()
		{
			// The old index is read before Selected changes _popupTargetPath. Changed fires only
			// when the chosen row index differs from it.
			int oldindex = _popupTargetPath.Indices[0];
			TreeIter iter;
			dataListStore.GetIter(out iter, _currentPath);
			object node = dataListStore.GetValue(iter, 0);
			// Assigning Selected runs SetActiveIter, which updates the label and the popup's start
			// row for the next opening.
			this.Selected = (TEntity)node;

			if (node != null)
			{
				_currentIndex = _currentPath.Indices[0];

				this.mainLabel.Text = node.GetType().GetProperty(this.DisplayMember) == null ? node.ToString() : node.GetType().GetProperty(this.DisplayMember)?.GetValue(node).ToString();
			}

			Graber.FocusOut(calWin);
			this.calWin.Destroy();
			this.calWin.Dispose();

			if (oldindex != this._currentIndex)
				this.Changed?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// When no Collection is set, both sizes are 0. Otherwise the height is a scaled 320, and
		/// the width is MaxStringWidth + 20 but never narrower than the widget: MaxStringWidth 100
		/// with a 200-wide widget gives 200.
		/// </summary>
		private void GetListWindSize(out int winWidth, out int winHeight)
		{
			if (this._content == null)
			{
				winWidth = 0;
				winHeight = 0;
				return;
			}

			this.calWin.HeightRequest = ViewUtils.scaleHeight(320);
			winWidth = MaxStringWidth + 20;
			winHeight = calWin.HeightRequest;
			if (winWidth < this.mainEvBox.Allocation.Width)
			{
				calWin.WidthRequest = this.mainEvBox.Allocation.Width;
				winWidth = this.mainEvBox.Allocation.Width;
			}
			else
				calWin.WidthRequest = winWidth;
		}

		/// <summary>
		/// Errors such as a null row value are logged instead of thrown, so one bad row does not
		/// stop the list from drawing.
		/// </summary>
		private void CellDataFunction(TreeViewColumn column, CellRenderer cell, TreeModel model, TreeIter iter)
		{
			try
			{
				object node = model.GetValue(iter, 0);
				(cell as CellRendererText).Text = node.GetType().GetProperty(this.DisplayMember) == null ? node.ToString() : node.GetType().GetProperty(this.DisplayMember)?.GetValue(node).ToString();
			}
			catch (Exception ex)
			{
				RalnoRa.Utils.Log.Write("Error trying to fill a cell in the list");
				RalnoRa.Utils.Log.Write(ex);
			}
		}

		/// <summary>
		/// Scans the top-level rows in order and stops at the first one whose entity Equals the
		/// given object. If no row matches, the label and _popupTargetPath stay as they were.
		/// </summary>
		private void SetActiveIter(TEntity raisedObject)
		{
			if (DisplayMember == null)
			{
				return;
			}

			if (dataListStore == null)
			{
				return;
			}

			// With no parent, IterChildren returns the first row of the list store.
			bool hasRow = dataListStore.IterChildren(out var i);

			while (hasRow)
			{
				var node = dataListStore.GetValue(i, 0);

				if (node.Equals(raisedObject))
				{
					var path = dataListStore.GetPath(i);
					_tree.ExpandToPath(path);

					this.mainLabel.Text = node.GetType().GetProperty(this.DisplayMember) == null ? node.ToString() : node.GetType().GetProperty(this.DisplayMember)?.GetValue(node).ToString();
					this._popupTargetPath = path;
					break;

				}
				hasRow = dataListStore.IterNext(ref i);
			}
		}
	}
}
