/*
 * A multi-select drop-down widget. The collapsed part shows the current selection as text.
 * Clicking it builds a popup window holding an optional "all" checkbox row and a scrollable tree
 * of checkbox rows. The rows come from either a flat string array or a parent-linked list of Node
 * objects. The private TreeHelper tracks a checked flag per row, writes it into model column 0,
 * and keeps the shared "all" row in step. Toggles only set a dirty flag, so the label is rebuilt
 * and Changed is raised when the popup closes, or at once when SelectedIndexes is assigned.
 */
namespace XRest
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Timers;
	using RalnoRa.Utils;
	using Gdk;
	using Gtk;
	using Pango;

	/// <summary>
	/// The popup window is destroyed on every close and rebuilt on every open. It always binds to
	/// whatever _dataStore holds at that moment.
	/// </summary>
	public class ComboBoxMultiselectionXD : BinContainer
	{
		/// <summary>
		/// The sender is a Tuple&lt;bool, object&gt; holding the row's new checked state and its
		/// column-1 value, a string or a Node. The args are null.
		/// </summary>
		public event EventHandler RowToggled;

		/// <summary>
		/// Raised with an empty EventArgs by the SelectedIndexes setter, and with null args by
		/// PopDown when something was toggled.
		/// </summary>
		public event EventHandler Changed;

		/// <summary>
		/// 1 means rows hold strings and 2 means rows hold Node objects. CalcLabelValue uses it to
		/// pick how selected values become label text.
		/// </summary>
		private int _contentType;

		public bool ShowAllOption { get; set; } = true;

		public string[] Content { get; private set; }

		public List<Node> Nodes { get; private set; }

		/// <summary>
		/// True only after every row was checked, either one by one or through the "all" row.
		/// </summary>
		public bool IsAllSelected
		{
			get { return this._selection != null && this._selection.IsAllSelected; }
		}

		public string Text
		{
			get { return this._mainLabel.Text; }
		}

		/// <summary>
		/// Positions are taken from the row list given to TreeHelper. For Node content, that list
		/// is in depth-first tree order, not the order of Nodes.
		/// </summary>
		public IList<int> SelectedIndexes
		{
			get
			{
				if(this._selection != null)
				{
					return this._selection.SelectedIndexes;
				}

				return null;
			}

			set
			{
				// The label is rebuilt and Changed is raised only when at least one row's checked
				// state actually differs.
				if(this._selection != null && this._selection.SetSelectedIndexes(value))
				{
					this.CalcLabelValue();

					if(this.Changed != null)
					{
						this.Changed(this, new EventArgs());
					}
				}
			}
		}

		/// <summary>
		/// Returns null instead of a list for string content, because the cast to Node fails inside
		/// GetSelectedValues.
		/// </summary>
		public List<Node> SelectedNodes
		{
			get
			{
				if(this._selection != null)
				{
					return this._selection.GetSelectedValues<Node>(1);
				}

				return null;
			}
		}

		/// <summary>
		/// Widest measured item text in pixels. Every write raises it and none lowers it, so after
		/// a list change the popup keeps the widest width seen so far.
		/// </summary>
		public int MaxStringWidth { get; private set; }

		/// <summary>
		/// Index of the item shown by mouse-wheel scrolling. It starts at -1, meaning nothing has
		/// been scrolled to.
		/// </summary>
		private int _currentIndex = -1;

		private TreeHelper _selection;

		/// <summary>
		/// Model for the single "all" row, with a bool column and a text column, shown in the
		/// popup's header tree.
		/// </summary>
		private TreeStore _allIterStore = new TreeStore(typeof(bool), typeof(string));

		/// <summary>
		/// Set by any toggle and cleared by CalcLabelValue. PopDown uses it to decide whether to
		/// rebuild the label and raise Changed.
		/// </summary>
		private bool _changed;

		/// <summary>
		/// Event time, in milliseconds, of the previous button press on the popup window. It is
		/// used to detect two quick presses.
		/// </summary>
		private int tmpTime;

		/// <summary>
		/// Pixels added to the popup's vertical scroll position on each timer tick: -10 for up, 10
		/// for down, 0 when idle.
		/// </summary>
		private int _scrollValue;

		/// <summary>
		/// Set after the popup opens. From then on, a press that reaches the window handler closes
		/// it.
		/// </summary>
		private bool _canHide;

		private Label _mainLabel;

		private Pango.FontDescription _font;

		private System.Timers.Timer scrollTimer;

		private EventBox _mainEvBox;

		private ScrolledWindow _sw;

		private EventBox _arrowBt;

		private Gtk.Window _calWin;

		private TreeView _tree;

		private TreeStore _dataStore;

		#region constructor

		public ComboBoxMultiselectionXD(string[] content)
		{
			_contentType = 1;

			this.Content = content;

			_dataStore = new TreeStore(typeof(bool), typeof(string));

			var allIters = new List<TreeIter>();

			if(content != null)
			{
				var tempMaxWidth = 0;

				for(int i = 0; i < content.Length; i++)
				{
					allIters.Add(_dataStore.AppendValues(false, content[i]));
					// Width is measured in Arial 12, matching the default cell font.
					tempMaxWidth = (int)Function.MeasureStringWidth(content[i], "Arial", 12);

					if(tempMaxWidth > this.MaxStringWidth)
					{
						this.MaxStringWidth = tempMaxWidth;
					}
				}
			}

			// Every row starts unchecked. Column 0 is the toggle column in both the row store and
			// the "all" store.
			this._selection = new TreeHelper(this._dataStore, allIters, this._allIterStore, this._allIterStore.AppendValues(false, "<Todos>"), 0);

			this.MyBuild();
		}

		public ComboBoxMultiselectionXD(List<Node> contentNodes)
		{
			_contentType = 2;

			this.Nodes = contentNodes;

			_dataStore = new TreeStore(typeof(bool), typeof(Node));

			var allIters = new List<TreeIter>();

			if(this.Nodes != null)
			{
				for(int i = 0; i < this.Nodes.Count; i++)
				{
					// Only root nodes start a walk here. WriteNode appends each one's descendants
					// beneath it, so a node whose parent Id matches no node in the list is never
					// shown.
					if(this.Nodes[i].ParentId <= 0)
					{
						allIters.AddRange(this.WriteNode(this.Nodes[i]));
					}
				}
			}

			this._selection = new TreeHelper(this._dataStore, allIters, this._allIterStore, this._allIterStore.AppendValues(false, "<Todos>"), 0);

			this.MyBuild();
		}

		private void MyBuild()
		{
			Gdk.Color borderLines = SkinUtilsUI.LoadedSkin.SkinButton.BorderColorMouseOut;
			Gdk.Color background = SkinUtilsUI.LoadedSkin.SkinButton.ImageBackgroundColorMouseOut;
			Gdk.Color labelBackgroundColor = SkinUtilsUI.LoadedSkin.SkinButton.LabelBackgroundColorMouseOut;
			Gdk.Color fontColor = SkinUtilsUI.LoadedSkin.SkinButton.LabelFontColor;
			Gdk.Color fontColorOver = SkinUtilsUI.LoadedSkin.SkinButton.LabelFontColorOver;
			Gdk.Color borderLinesOver = SkinUtilsUI.LoadedSkin.SkinButton.BorderColorMouseOver;
			Gdk.Color backgroundOver = SkinUtilsUI.LoadedSkin.SkinButton.ImageBackgroundColorMouseOver;
			Gdk.Color labelBackgroundColorOver = SkinUtilsUI.LoadedSkin.SkinButton.LabelBackgroundColorMouseOver;

			_mainEvBox = new EventBox();
			_mainEvBox.ModifyBg(StateType.Normal, borderLines);
			this.Add(_mainEvBox);

			var _containerHb3 = new HBox();
			// The event box's background, shown through this scaled border, draws the frame in the
			// skin's border color.
			_containerHb3.BorderWidth = (uint)ViewUtils.scaleHeight(2);

			_mainEvBox.Add(_containerHb3);

			_mainLabel = new Label();
			_mainLabel.CanFocus = true;
			_mainLabel.Xalign = 0;
			_mainLabel.ModifyText(StateType.Normal, new Gdk.Color(0, 0, 0));

			_containerHb3.PackStart(_mainLabel, true, true, 0);

			_arrowBt = new EventBox();
			var _arrow = new Arrow(ArrowType.Down, ShadowType.None);
			_arrow.ModifyFg(StateType.Normal, borderLines);
			_arrowBt.Add(_arrow);
			_arrowBt.ModifyBg(StateType.Normal, labelBackgroundColor);
			_arrowBt.WidthRequest = ViewUtils.scale(25);
			_arrowBt.HeightRequest = ViewUtils.scaleHeight(25);
			_containerHb3.PackStart(_arrowBt, false, false, 0);

			this.ShowAll();

			// While a button is held, the frame, arrow box and arrow switch to the skin's hover
			// colors. Release restores them.
			this._mainEvBox.ButtonPressEvent += (a, b) =>
			{
				this._mainEvBox.ModifyBg(StateType.Normal, borderLinesOver);
				this._arrowBt.ModifyBg(StateType.Normal, labelBackgroundColorOver);
				_arrow.ModifyFg(StateType.Normal, fontColorOver);
			};

			this._mainEvBox.ButtonReleaseEvent += (a, b) =>
											   {
												   this._mainEvBox.ModifyBg(StateType.Normal, borderLines);
												   this._arrowBt.ModifyBg(StateType.Normal, labelBackgroundColor);
												   _arrow.ModifyFg(StateType.Normal, fontColor);
											   };

			// Subscribed after the colour-restoring handler, so the colours reset before the popup
			// opens.
			this._mainEvBox.ButtonReleaseEvent += this.OnPupUpClicked;
			this._mainEvBox.ScrollEvent += this.OnScrollEvent;

			// 50 ms tick that drives the popup's arrow-button scrolling. It is only started while
			// the pointer is over one of those buttons.
			this.scrollTimer = new System.Timers.Timer(50);
			this.scrollTimer.Elapsed += this.HandleScrollElapsed;
		}
		#endregion

		#region PopUpHelper

		private void BuildListWindow()
		{
			// A new popup window is built on each open, so ShowAllOption, the font and the current
			// _dataStore are read fresh every time.
			this._calWin = new Gtk.Window(Gtk.WindowType.Popup);
			this._calWin.TypeHint = WindowTypeHint.Dialog;
			this._calWin.BorderWidth = 1;
			this._calWin.Resizable = false;
			this._calWin.AllowGrow = false;
			this._calWin.Decorated = false;
			this._calWin.DestroyWithParent = true;
			this._calWin.SkipPagerHint = true;
			this._calWin.SkipTaskbarHint = true;

			// Only presses that reach the window itself arrive here. Clicks handled by the trees
			// and buttons inside do not.
			this._calWin.ButtonPressEvent += this.OnButtonPressEvent;

			#region cabeçalho
			var _cabTree = new TreeView();
			_cabTree.HeadersVisible = false;
			_cabTree.EnableSearch = false;
			_cabTree.Sensitive = true;
			_cabTree.ModifyText(StateType.Normal, new Gdk.Color(0, 0, 0));
			// Header tree showing the single "all" row. Its toggle calls LineAll_Toggled instead
			// of Line_Toggled.
			_cabTree.Model = this._allIterStore;

			var _cabColumn = new TreeViewColumn();
			_cabColumn.MinWidth = ViewUtils.scale(45);
			_cabColumn.MaxWidth = ViewUtils.scale(45);
			// SortColumnId is reused as the model column number that the cell data functions read:
			// 0 for the checkbox, 1 for the text.
			_cabColumn.SortColumnId = 0;
			_cabColumn.Clickable = false;
			_cabColumn.Resizable = false;
			_cabColumn.Expand = false;
			_cabColumn.Title = "col0";
			_cabTree.AppendColumn(_cabColumn);
			var _cabCellRenderer = new CellRendererToggle();
			_cabCellRenderer.SetFixedSize(_cabColumn.Width, ViewUtils.scaleHeight(25));
			_cabCellRenderer.Toggled += this.LineAll_Toggled;
			_cabColumn.PackStart(_cabCellRenderer, true);
			_cabColumn.SetCellDataFunc(_cabCellRenderer, this.CellSelectFunction);

			var cabColumn = new TreeViewColumn();
			cabColumn.SortColumnId = 1;
			cabColumn.Clickable = false;
			cabColumn.Resizable = false;
			cabColumn.Expand = true;
			cabColumn.Title = "col1";
			_cabTree.AppendColumn(cabColumn);
			var cabCellRenderer = new CellRendererText();
			cabCellRenderer.WrapMode = Pango.WrapMode.Word;
			cabCellRenderer.ForegroundGdk = new Gdk.Color(0, 0, 0);
			// Falls back to Arial 12 when no font has been set.
			if(this._font != null)
			{
				cabCellRenderer.FontDesc = this._font;
			}
			else
			{
				cabCellRenderer.FontDesc = Pango.FontDescription.FromString("Arial 12");
			}

			cabCellRenderer.SetFixedSize(cabColumn.Width, ViewUtils.scaleHeight(25));
			cabColumn.PackStart(cabCellRenderer, true);
			cabColumn.SetCellDataFunc(cabCellRenderer, this.CellDataFunction);

			#endregion cabeçalho

			#region Tree
			this._tree = new TreeView();
			this._tree.HeadersVisible = false;
			this._tree.EnableSearch = false;
			this._tree.Sensitive = true;
			this._tree.ModifyText(StateType.Normal, new Gdk.Color(0, 0, 0));
			this._tree.Model = this._dataStore;

			var column = new TreeViewColumn();
			column.MinWidth = ViewUtils.scale(45);
			column.MaxWidth = ViewUtils.scale(45);
			column.SortColumnId = 0;
			column.Clickable = false;
			column.Resizable = false;
			column.Expand = false;
			column.Title = "col0";
			this._tree.AppendColumn(column);
			var cell = new CellRendererToggle();
			cell.SetFixedSize(column.Width, ViewUtils.scaleHeight(25));
			cell.Toggled += this.Line_Toggled;
			column.PackStart(cell, true);
			column.SetCellDataFunc(cell, this.CellSelectFunction);

			var column1 = new TreeViewColumn();
			column1.SortColumnId = 1;
			column1.Clickable = false;
			column1.Resizable = false;
			column1.Expand = true;
			column1.Title = "col1";
			this._tree.AppendColumn(column1);
			var cell1 = new CellRendererText();
			cell1.WrapMode = Pango.WrapMode.Word;
			cell1.ForegroundGdk = new Gdk.Color(0, 0, 0);
			if(this._font != null)
			{
				cell1.FontDesc = this._font;
			}
			else
			{
				cell1.FontDesc = Pango.FontDescription.FromString("Arial 12");
			}

			cell1.SetFixedSize(column1.Width, ViewUtils.scaleHeight(25));
			column1.PackStart(cell1, true);
			column1.SetCellDataFunc(cell1, this.CellDataFunction);
			#endregion Tree

			this._sw = new ScrolledWindow();
			this._sw.VScrollbar.CanFocus = true;
			this._sw.Name = "ScroolBarLarge";

			this._sw.ShadowType = ShadowType.None;
			this._sw.VscrollbarPolicy = PolicyType.Automatic;

			var widgvbox = new VBox();
			this._calWin.Add(widgvbox);

			var upArrow = new Button(new Arrow(ArrowType.Up, ShadowType.None));
			upArrow.Relief = ReliefStyle.None;
			upArrow.HeightRequest = 25;
			// Hovering starts continuous upward scrolling through HandleScrollElapsed. Leaving the
			// button stops it.
			upArrow.Entered += (a, b) =>
			  {
				  this._scrollValue = -10;
				  this.scrollTimer.Start();
			  };

			upArrow.Left += (a, b) =>
				{
					this._scrollValue = 0;
					this.scrollTimer.Stop();
				};

			widgvbox.PackStart(upArrow, false, false, 0);

			// When the option is off, the "all" row is not packed, but TreeHelper still updates
			// its store.
			if(this.ShowAllOption)
			{
				widgvbox.PackStart(_cabTree, false, false, 0);
			}

			widgvbox.PackStart(this._sw, true, true, 0);

			var okButton = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Ok);

			okButton.Clicked += ctrbt =>
				{
					this.PopDown();
				};
			var hbox1 = new HBox(true, 0);
			hbox1.PackStart(new Dummie(), true, true, 0);
			hbox1.PackStart(okButton, true, true, 0);
			hbox1.PackStart(new Dummie(), true, true, 0);
			widgvbox.PackStart(hbox1, false, false, 0);

			var downArrow = new Button(new Arrow(ArrowType.Down, ShadowType.None));
			downArrow.Relief = ReliefStyle.None;
			downArrow.HeightRequest = 25;
			downArrow.Entered += (a, b) =>
				{
					this._scrollValue = 10;
					this.scrollTimer.Start();
				};

			downArrow.Left += (a, b) =>
			 {
				 this._scrollValue = 0;
				 this.scrollTimer.Stop();
			 };

			widgvbox.PackStart(downArrow, false, false, 0);

			this._sw.Add(this._tree);

			this._calWin.ShowAll();
			this._tree.ShowAll();
		}

		private void HandleScrollElapsed(object sender, ElapsedEventArgs e)
		{
			// The timer fires on a worker thread, so the adjustment is changed through
			// Gtk.Application.Invoke on the GTK main loop.
			Gtk.Application.Invoke(delegate
			{
				var maxFinalPosition = this._sw.Vadjustment.Upper - this._sw.Vadjustment.PageSize;

				// Scrolling down is clamped to Upper minus PageSize. For example, Upper 500 and
				// PageSize 320 give a maximum of 180, so a value of 175 plus 10 becomes 180.
				if(this._scrollValue > 0 && this._sw.Vadjustment.Value + this._scrollValue > maxFinalPosition)
				{
					this._sw.Vadjustment.Value = maxFinalPosition;
				}
				else
				{
					this._sw.Vadjustment.Value += this._scrollValue;
				}

				this._sw.ShowAll();
			});
		}

		// Pop down if button outside tree view is pressed.
		private void OnButtonPressEvent(object o, ButtonPressEventArgs args)
		{
			if(this._canHide)
			{
				this.PopDown();
			}

			// The first press only records its time. Later presses less than 210 ms after the
			// previous one close the popup, for example presses at 1000 and 1150 (150 ms apart).
			if(this.tmpTime == 0)
			{
				this.tmpTime = (int)args.Event.Time;
			}
			else
			{
				int controldifsec = (int)args.Event.Time - this.tmpTime;

				this.tmpTime = (int)args.Event.Time;

				if(controldifsec < 210)
				{
					this.PopDown();
				}
			}

			this._canHide = true;
		}

		private void OnScrollEvent(object o, ScrollEventArgs args)
		{
			// T scroll down
			if(args.Event.Direction == ScrollDirection.Down)
			{
				// The index is held between 0 and the item count minus 1. The first scroll down
				// moves it from -1 to 0.
				if(++this._currentIndex >= ((this.Content != null) ? this.Content.Length : this.Nodes.Count))
				{
					this._currentIndex--;
				}
			}

			// T scroll up
			else
			{
				// Para o índice no primeiro elemento, impedindo que ele passe do 0
				if(--this._currentIndex < 0)
				{
					this._currentIndex++;
				}

				if(this._currentIndex == -1)
				{
					return;
				}
			}

			// Se o combo for criado apartir de um array de string
			if(this.Content != null && this._currentIndex != -1)
			{
				this._mainLabel.Text = this.Content[this._currentIndex];
			}

			// Se o combo for criado apartir de um array de objetos
			else if(this.Nodes != null && this._currentIndex != -1 && this.Nodes.Count > this._currentIndex)
			{
				this._mainLabel.Text = this.Nodes[this._currentIndex].Content[0].ToString();
			}
		}

		// Pop up/ pop down on button click
		private void OnPupUpClicked(object o, ButtonReleaseEventArgs args)
		{
			if(this._arrowBt.CanFocus)
			{
				this._arrowBt.GrabFocus();
			}

			this.PopUp();

			this._canHide = true;
		}

		/// <summary>
		/// Places the popup at the combo's screen origin and shifts it up or left if it would
		/// overflow the screen.
		/// </summary>
		private void PopUp()
		{
			this.BuildListWindow();

			int winWidth, winHeight;

			this.GetListWindSize(out winWidth, out winHeight);

			int x, y;

			// is there too much space below combo? use it..
			this._mainEvBox.GdkWindow.GetOrigin(out x, out y);

			// For example, y 900, height 320 and screen height 1080 give 1220, so y moves up by
			// 140 to 760.
			if(y + winHeight > this.Screen.Height)
			{
				y -= (y + winHeight) - this.Screen.Height;
			}

			if(x + winWidth > this.Screen.Width)
			{
				// Overflow to the right also subtracts an extra 20 px margin.
				x -= (x + winWidth) - this.Screen.Width + 20;
			}

			this._calWin.Move(x, y);

			this._calWin.ShowAll();

			Graber.FocusIn(this._calWin);

			this._tree.GrabFocus();
		}

		private void PopDown()
		{
			// The label and the Changed event are only updated when a row or the "all" row was
			// toggled while the popup was open.
			if(this._changed)
			{
				this.CalcLabelValue();

				if(this.Changed != null)
				{
					this.Changed(this, null);
				}
			}

			Graber.FocusOut(this._calWin);
			// Destroying the window here is why PopUp must call BuildListWindow each time.
			this._calWin.Destroy();
			this._calWin.Dispose();
		}

		/// <summary>
		/// Metodo para calcular o tamanho da lista de opções
		/// </summary>
		private void GetListWindSize(out int winWidth, out int winHeight)
		{
			// With no content at all, both sizes are 0 and no size is requested on the window.
			if(this.Content == null && this.Nodes == null)
			{
				winWidth = 0;
				winHeight = 0;
				return;
			}

			#region Calcula a altura
			if(this.Content != null)
			{
				var maxHeight = (decimal)(ViewUtils.scaleHeight(27) * this.Content.Length);
				if(this.Content.Length == 1)
				{
					maxHeight = (decimal)ViewUtils.scaleHeight(50);
				}
			}
			else
			{
				var maxHeight = (decimal)(ViewUtils.scaleHeight(27) * this.Nodes.Count);
				if(this.Nodes.Count == 1)
				{
					maxHeight = (decimal)ViewUtils.scaleHeight(50);
				}
			}

			// The requested height is a fixed 320 whatever the item count, and long lists scroll
			// inside the ScrolledWindow.
			this._calWin.HeightRequest = 320;
			#endregion

			#region Calcula a largura
			// Width is the widest text plus 20, but never less than the combo's own allocated
			// width.
			winWidth = this.MaxStringWidth + 20;
			winHeight = this._calWin.HeightRequest;
			int x, y;
			this._mainEvBox.GdkWindow.GetOrigin(out x, out y);

			if(winWidth < this._mainEvBox.Allocation.Width)
			{
				this._calWin.WidthRequest = this._mainEvBox.Allocation.Width;
				winWidth = this._mainEvBox.Allocation.Width;
			}
			else
			{
				this._calWin.WidthRequest = winWidth;
			}
			#endregion
		}
		#endregion

		#region Cell Functions
		private void LineAll_Toggled(object cell, ToggledArgs args)
		{
			if(this._selection != null)
			{
				this._changed = true;
				// Checks every row unless all are checked, in which case it clears them all. With
				// 2 of 3 checked, all 3 become checked.
				this._selection.ToggleAllIter();
			}
		}

		private void Line_Toggled(object cell, ToggledArgs args)
		{
			if(this._selection != null
				&& cell != null
				&& cell is CellRendererToggle
				&& args != null)
			{
				this._changed = true;

				TreeIter iter;
				// The path string comes from the tree view, which shows _dataStore, so it resolves
				// against that store.
				this._dataStore.GetIter(out iter, new TreePath(args.Path));
				// Returns null for a row TreeHelper does not track, and then no event is raised.
				var result = this._selection.ToggleIter(iter);

				if(result != null)
				{
					var active = result.Value;
					args.RetVal = active;

					if(this.RowToggled != null)
					{
						this.RowToggled(new Tuple<bool, object>(active, this._dataStore.GetValue(iter, 1)), null);
					}
				}
			}
		}

		private void CellSelectFunction(TreeViewColumn column, CellRenderer cell, TreeModel model, TreeIter iter)
		{
			try
			{
				// Both the header tree and the row tree use this function. The model column comes
				// from the column's SortColumnId.
				var _value = model.GetValue(iter, column.SortColumnId);

				if(_value != null && _value.GetType() == typeof(Boolean))
				{
					(cell as CellRendererToggle).Active = (Boolean)_value;
				}
			}
			catch(Exception ex)
			{
				Log.Write("Error trying to fill a cell in the list");
				Log.Write(ex);
			}
		}

		private void CellDataFunction(TreeViewColumn column, CellRenderer cell, TreeModel model, TreeIter iter)
		{
			try
			{
				var _value = model.GetValue(iter, column.SortColumnId);

				if(_value != null)
				{
					// Node rows show their first Content element. Other values show their ToString
					// text.
					if(_value.GetType() == typeof(Node))
					{
						(cell as CellRendererText).Text = ((Node)_value).Content[0].ToString();
					}
					else
					{
						(cell as CellRendererText).Text = _value.ToString();
					}
				}
			}
			catch(Exception ex)
			{
				Log.Write("Error trying to fill a cell in the list");
				Log.Write(ex);
			}
		}
		#endregion

		/// <summary>
		/// Method to write the node in order to make a dropbox
		/// </summary>
		private List<TreeIter> WriteNode(Node node)
		{
			List<TreeIter> _result = new List<TreeIter>();

			// Only nodes whose first Content element is a string widen MaxStringWidth. The
			// checkbox column width is added once the popup tree exists.
			if(node.Content != null && node.Content.Length > 0 && node.Content[0] != null && node.Content[0] is string)
			{
				var tempMaxWidth = (int)Function.MeasureStringWidth(node.Content[0].ToString(), "Arial", 12);

				if(this._tree != null && this._tree.Columns != null && this._tree.Columns.Length > 0)
				{
					tempMaxWidth += this._tree.Columns[0].Width;
				}
				if(tempMaxWidth > this.MaxStringWidth)
				{
					this.MaxStringWidth = tempMaxWidth;
				}
			}

			// Children are appended under ParentIter, which the parent's own WriteNode call set
			// just before recursing.
			if(node.ParentId <= 0)
			{
				node.Iter = this._dataStore.AppendValues(false, node);
			}
			else
			{
				node.Iter = this._dataStore.AppendValues(node.ParentIter, false, node);
			}

			_result.Add(node.Iter);

			// Every child of this node has ParentIter set to this node's row before it is written.
			// The result lists each node before its descendants.
			List<Node> _childrens = this.Nodes.Where(o => o.ParentId == node.Id).Select(o =>
			{
				o.ParentIter = node.Iter;
				return o;
			}).ToList();

			foreach(Node child in _childrens)
			{
				_result.AddRange(this.WriteNode(child));
			}

			return _result;
		}

		/// <summary>
		/// Method to modify the list (if you add or remove element)
		/// </summary>
		public void ModifyList(List<Node> newNodes)
		{
			// Passing the same list instance again does nothing, even if its contents were changed
			// in place.
			if(this.Nodes != newNodes)
			{
				this._dataStore = new TreeStore(typeof(bool), typeof(Node));

				var allIters = new List<TreeIter>();

				this.Nodes = new List<Node>();

				this.Content = null;

				this._contentType = 2;

				// With null, the method returns with Nodes empty, before the selection helper gets
				// a new store.
				if(newNodes == null)
				{
					return;
				}
				this.Nodes = newNodes;

				if(this.Nodes != null)
				{
					for(int i = 0; i < this.Nodes.Count; i++)
					{
						if(this.Nodes[i].ParentId <= 0)
						{
							allIters.AddRange(this.WriteNode(this.Nodes[i]));
						}
					}
				}

				// Resets every row to unchecked and repoints the helper at the new store. An open
				// popup keeps the old store until it is rebuilt.
				this._selection.ChangeStore(this._dataStore, allIters);
			}
		}

		/// <summary>
		/// Method to modify the list (if you add or remove element)
		/// </summary>
		public void ModifyList(string[] content)
		{
			// Passing the same array instance again does nothing.
			if(this.Content != content)
			{
				this._dataStore = new TreeStore(typeof(bool), typeof(string));

				var allIters = new List<TreeIter>();

				// Clearing Nodes makes OnScrollEvent and GetListWindSize fall back to Content.
				// _contentType is set to string content here.
				this.Nodes = null;

				this._contentType = 1;

				this.Content = null;

				if(content == null)
				{
					return;
				}

				this.Content = content;

				var tempMaxWidth = 0;

				for(int i = 0; i < this.Content.Length; i++)
				{
					allIters.Add(this._dataStore.AppendValues(false, this.Content[i]));
					tempMaxWidth = (int)Function.MeasureStringWidth(this.Content[i], "Arial", 12);

					if(this._tree != null && this._tree.Columns != null && this._tree.Columns.Length > 0)
					{
						tempMaxWidth += this._tree.Columns[0].Width;
					}

					if(tempMaxWidth > this.MaxStringWidth)
					{
						this.MaxStringWidth = tempMaxWidth;
					}
				}

				// As with the Node overload, all rows start unchecked in the new store.
				this._selection.ChangeStore(this._dataStore, allIters);
			}
		}

		private void CalcLabelValue()
		{
			// Clearing the flag here keeps the next PopDown from rebuilding the label again unless
			// something else is toggled.
			this._changed = false;

			if(this._selection != null)
			{
				// All checked shows the same text as the "all" row, none checked shows an empty
				// label, and anything else lists the checked items.
				if(this._selection.IsAllSelected)
				{
					this._mainLabel.Text = "<Todos>";
				}
				else if(this._selection.IsAllUnselected)
				{
					this._mainLabel.Text = "";
				}
				else
				{
					if(this._contentType == 1)
					{
						// Checked items "a" and "c" become the text "a;c".
						this._mainLabel.Text = String.Join(";", this._selection.GetSelectedValues<string>(1));
					}
					else if(this._contentType == 2)
					{
						this._mainLabel.Text = String.Join(";", this._selection.GetSelectedValues<Node>(1).Select(x => x.Content[0].ToString()));
					}
				}
			}
		}

		/// <summary>
		/// Keeps one checked flag per row in a dictionary keyed by TreeIter, mirrors it into the
		/// row store's toggle column, and writes the all-checked state into the separate "all" row.
		/// </summary>
		private class TreeHelper
		{
			private int _toggleColumn;
			private TreeIter _allIter;
			private TreeModel _allIterStore;
			private Dictionary<TreeIter, bool> _selectionStatus = new Dictionary<TreeIter, bool>();
			private TreeModel _store;

			/// <summary>
			/// Ordered row list. A row's index in SelectedIndexes and SetSelectedIndexes is its
			/// position in this list.
			/// </summary>
			private List<TreeIter> _selectionIndexes;

			public TreeHelper(TreeModel store, List<TreeIter> list, TreeModel allIterStore, TreeIter allIter, int toggleColumn)
			{
				this._allIter = allIter;
				this._allIterStore = allIterStore;
				this._toggleColumn = toggleColumn;
				this.ChangeStore(store, list);
			}

			public bool IsAllSelected { get; private set; }
			public bool IsAllUnselected { get; private set; }

			/// <summary>
			/// Each checked row is turned into its position in _selectionIndexes through IndexOf.
			/// </summary>
			public List<int> SelectedIndexes { get { return this._selectionStatus.Where(x => x.Value).Select(y => this._selectionIndexes.IndexOf(y.Key)).ToList(); } }

			public List<TreeIter> SelectedIters { get { return this._selectionStatus.Where(x => x.Value).Select(y => y.Key).ToList(); } }

			public List<T> GetSelectedValues<T>(int column)
			{
				var result = new List<T>();

				foreach(var kv in this._selectionStatus)
				{
					if(kv.Value)
					{
						try
						{
							// If any checked value cannot be cast to T, the whole call returns
							// null rather than a partial list. Null values are skipped.
							var val = (T)this._store.GetValue(kv.Key, column);

							if(val != null)
							{
								result.Add(val);
							}
						}
						catch
						{
							return null;
						}
					}
				}

				return result;
			}

			public void ChangeStore(TreeModel store, List<TreeIter> list)
			{
				this._store = store;

				this._selectionIndexes = list;

				// Every row starts unchecked here. The stores passed in are built with false in
				// column 0, so the cells already match.
				this._selectionStatus = this._selectionIndexes.ToDictionary(x => x, y => false);
				this.IsAllSelected = false;
				this.IsAllUnselected = true;
				this.UpdateAllIter();
			}

			public bool SetSelectedIndexes(IList<int> indexes)
			{
				var change = false;

				foreach(var iter in this._selectionIndexes)
				{
					// For example, with three rows and indexes {0, 2}, rows 0 and 2 are checked
					// and row 1 is cleared. Indexes outside the list and repeated indexes have no
					// effect.
					var setSelected = indexes.Contains(this._selectionIndexes.IndexOf(iter));

					if(this._selectionStatus[iter] != setSelected)
					{
						change = true;
						this.UpdateIter(iter, setSelected);
					}
				}

				if(change)
				{
					this.UpdateAll();
				}

				return change;
			}

			public void ToggleAllIter()
			{
				// Based only on IsAllSelected, so a partial selection becomes fully checked.
				this.SelectAllWith(!this.IsAllSelected);
			}

			public bool? ToggleIter(TreeIter iter)
			{
				if(this._selectionStatus.ContainsKey(iter))
				{
					// The dictionary and the store cell are both updated before the summary flags
					// are recomputed.
					this.UpdateIter(iter, !this._selectionStatus[iter]);

					this.UpdateAll();

					return this._selectionStatus[iter];
				}

				return null;
			}

			private void UpdateAll()
			{
				// With an empty row list, both flags become true, because no value is false and
				// none is true.
				this.IsAllSelected = !this._selectionStatus.ContainsValue(false);
				this.IsAllUnselected = !this._selectionStatus.ContainsValue(true);
				this.UpdateAllIter();
			}

			private void UpdateAllIter()
			{
				// Keeps the "all" row's checkbox equal to IsAllSelected.
				this._allIterStore.SetValue(this._allIter, this._toggleColumn, this.IsAllSelected);
			}

			private void UpdateIter(TreeIter iter, bool val)
			{
				this._selectionStatus[iter] = val;
				// The store cell must follow the dictionary so the checkbox renders the tracked
				// state.
				this._store.SetValue(iter, this._toggleColumn, val);
			}

			private void SelectAllWith(bool val)
			{
				// Setting the flags directly avoids a full rescan, since every row receives the
				// same value.
				this.IsAllSelected = val;
				this.IsAllUnselected = !val;
				this._allIterStore.SetValue(this._allIter, this._toggleColumn, val);

				foreach(var iter in this._selectionIndexes)
				{
					this.UpdateIter(iter, val);
				}
			}

		}

	}
}
