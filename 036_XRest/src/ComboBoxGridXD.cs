/*
 * A drop-down selector widget: it shows the chosen item of a list as text, either in a label or in
 * an editable entry with autocompletion, and lists all items in a grid inside a popup window.
 * SetItemsSource swaps in a new grid and completion model, while Active and Selected move
 * _currentIndex, refresh the shown text through UpdateValues and GetTextOfSelected, and raise
 * EditValueChanged. Releasing the mouse on the main box calls PopupOpen, which builds the popup
 * once through BuildListWindow. Picking a row in a grid set by SetItemsSource, or clicking the
 * popup, calls PopupClose, which copies the grid's selected index into Active. Hovering the
 * popup's arrow buttons runs a timer that scrolls the grid, and the mouse wheel on the main box
 * steps the selection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Gdk;
using Gtk;
using Newtonsoft.Json.Linq;
using RalnoRa.Utils;
using Timer = System.Timers.Timer;

namespace XRest
{
	public class ComboBoxGridXD : BinContainer,IEditorWidgetXD, IWidgetXD
	{
		#region Private classes & variables
		private static int _defaultHeightRequest = 34;
		/// <summary>
		/// Static, so every grid made by any instance shares these settings: no grid lines,
		/// resizing, sorting or filtering.
		/// </summary>
		private static XDctrGridView.settings _gridSettings = new XDctrGridView.settings()
		{
			ShowGridLines = TreeViewGridLines.None,
			CanResizeColumns = false,
			CanSort = false,
			CanFilter = false,
		};


		private bool _hasEntry = false;
		private bool _hasToMatch = false;
		/// <summary>
		/// -1 means nothing is selected; Selected treats any index outside the list the same way.
		/// </summary>
		private int _currentIndex = -1;
		private string _columnsSeparator = " - ";
		/// <summary>
		/// The list given to SetItemsSource, kept by reference so that passing the same instance
		/// again can be detected.
		/// </summary>
		private IList _items = null;
		private List<XDctrGridViewColumn.Settings> _gridColumns = new List<XDctrGridViewColumn.Settings>();
		private XDctrGridView _grid;
		private EventBox _mainEvBox;
		private BinContainer _mainValue;
		private Label _mainLabel;
		private EntryXD _mainEntry;
		private Gtk.Window _calWin;
		private Timer _scrollTimer;
		/// <summary>
		/// Amount scrolled on each timer tick: negative scrolls up, positive scrolls down, zero
		/// makes the timer do nothing.
		/// </summary>
		private int _scrollValue;
		private int _scrollStep = 10;
		private Gdk.Color _borderLines = new Gdk.Color(255, 255, 255);
		private Gdk.Color _borderLines2 = new Gdk.Color(24, 63, 92);
		private Gdk.Color _labelBackgroundColor = new Gdk.Color(0, 147, 204);
		private Gdk.Color _fontColor = new Gdk.Color(255, 255, 255);
		private Gdk.Color _fontColorOver = new Gdk.Color(0, 0, 0);
		private Gdk.Color _borderLinesOver = new Gdk.Color(255, 255, 255);
		private Gdk.Color _borderLinesOver2 = new Gdk.Color(24, 63, 92);
		private Gdk.Color _labelBackgroundColorOver = new Gdk.Color(0, 147, 204);
		
		/// <summary>
		/// Turns a completion match into the row number of the grid's store and reports it through
		/// Selected.
		/// </summary>
		private class EntryCompletionXD : Gtk.EntryCompletion
		{
			public EventHandler<IndexEventArgs> Selected;

			protected override bool OnMatchSelected(TreeModel model, TreeIter iter)
			{
				if (base.OnMatchSelected(model, iter))
				{
					if (this.Selected != null && model != null && model is TreeModelFilter &&
					    ((TreeModelFilter)model).Model != null && ((TreeModelFilter)model).Model is TreeStore)
					{
						// The completion model is a filter over the grid's TreeStore, so the iter
						// is converted to the store's iter; the first index of its path is the
						// top-level row number.
						this.Selected(this, new IndexEventArgs() {Index = ((TreeModelFilter) model).Model.GetPath(((TreeModelFilter) model).ConvertIterToChildIter(iter)).Indices[0] });
					}

					return true;
				}

				return false;
			}
		}

		private class IndexEventArgs : EventArgs
		{
			public int Index { get; set; }
		}
		#endregion

		/// <summary>
		/// Each key is a field name, and its tuple holds the caption and the fixed width; with null
		/// columns the column list stays null. The first grid has no items.
		/// </summary>
		public ComboBoxGridXD(Dictionary<string, Tuple<string, int>> columns)
		{
			_validate = OnValidate;
			_gridColumns = columns != null ? columns.Select(x => new XDctrGridViewColumn.Settings(x.Key, null, null, true, false) { Caption = x.Value.Item1, FixedWidth = x.Value.Item2 }).ToList() : null;
			_grid = new XDctrGridView(null, _gridSettings, _gridColumns, false, false);
			_grid.ExposeEvent += _grid_ExposeEvent;
			MyBuild();
		}

		#region Public methodss
		public void MyBuild()
		{
			InicializeColorVars();
			//Container main box
			_mainEvBox = new EventBox();
			_mainEvBox.ModifyBg(StateType.Normal, _borderLines);
			this.Add(_mainEvBox);
			// The border lets the event box background show around the value as a frame.
			HBox mainBox = new HBox() { BorderWidth = (uint)ViewUtils.scaleHeight(2),};
			_mainEvBox.Add(mainBox);
			_mainValue = new BinContainer();
			mainBox.PackStart(_mainValue);

			//Main entry widget
			_mainEntry = new EntryXD();
			// Keeps a disabled entry readable: white background, black text.
			_mainEntry.ModifyBase(StateType.Insensitive, new Gdk.Color(255, 255, 255));
			_mainEntry.ModifyText(StateType.Insensitive, new Gdk.Color(0, 0, 0));
			_mainEntry.Completion = new EntryCompletionXD() { TextColumn = 0 };
			_mainEntry.ExposeEvent += _mainEntry_ExposeEvent;

			//Main label widget
			_mainLabel = new Label() { CanFocus = true, Xalign = 0, HeightRequest = _mainEntry.HeightRequest};
			_mainLabel.ModifyText(StateType.Normal, new Gdk.Color(0, 0, 0));
			_mainValue.Add(_mainLabel);


			//Arrow
			Arrow arrow = new Arrow(ArrowType.Down, ShadowType.None);
			arrow.ModifyFg(StateType.Normal, _borderLines);
			EventBox arrowBt = new EventBox() { WidthRequest = ViewUtils.scale(25), HeightRequest = ViewUtils.scaleHeight(25) };
			arrowBt.Add(arrow);
			arrowBt.ModifyBg(StateType.Normal, _labelBackgroundColor);
			mainBox.PackStart(arrowBt, false, false, 0);


			// Press applies the "over" colors and release restores the normal ones, giving click
			// feedback.
			_mainEvBox.ButtonPressEvent += (a,b)=>
			{
				_mainEvBox.ModifyBg(StateType.Normal, _borderLinesOver);
				arrowBt.ModifyBg(StateType.Normal, _labelBackgroundColorOver);
				arrow.ModifyFg(StateType.Normal, _fontColorOver);
			};
			
			_mainEvBox.ButtonReleaseEvent += (a,b)=>
			{
				_mainEvBox.ModifyBg(StateType.Normal, _borderLines);
				arrowBt.ModifyBg(StateType.Normal, _labelBackgroundColor);
				arrow.ModifyFg(StateType.Normal, _fontColor);
			};
			
			// Runs after the color handler on the same release: focus moves to the arrow box if it
			// can take it, then the popup opens.
			_mainEvBox.ButtonReleaseEvent += (a,b)=>
			{
				if (arrowBt.CanFocus)
				{
					arrowBt.GrabFocus();	
				}
				PopupOpen();
			};
			
			_mainEvBox.ScrollEvent += OnWheelScrollEvent;

			// System.Timers.Timer fires on a pool thread, so the scroll is sent to the GTK main
			// loop with Application.Invoke; it ticks every 50 ms while running.
			_scrollTimer = new Timer(50);
			_scrollTimer.Elapsed+= (a,b) =>
			{
				if (_scrollValue != 0)
				{
					Application.Invoke(delegate
					{
						_grid.Scroll(_scrollValue);
					});	
				}
			};
		}

		/// <summary>
		/// Swaps the label and the entry inside _mainValue; the Contains checks keep each one in at
		/// most once.
		/// </summary>
		public bool HasEntry
		{
			get => _hasEntry;
			set
			{
				_hasEntry = value;

				if (_hasEntry)
				{
					if (_mainValue.Children.Contains(_mainLabel))
					{
						_mainValue.Remove(_mainLabel);
					}
					
					if (!_mainValue.Children.Contains(_mainEntry))
					{
						_mainValue.Add(_mainEntry);
					}
				}
				else
				{
					if (_mainValue.Children.Contains(_mainEntry))
					{
						_mainValue.Remove(_mainEntry);
					}
					
					if (!_mainValue.Children.Contains(_mainLabel))
					{
						_mainValue.Add(_mainLabel);
					}
				}
			}

		}

		public bool HasToMatch
		{
			get => _hasToMatch;
			set
			{
				_hasToMatch = value;

				if (_hasToMatch)
				{
					// Switching the flag on with no usable selection, such as a negative index or
					// no items, sets Active to 0, which also raises EditValueChanged.
					if (_currentIndex < 0 || _items == null || _currentIndex > _items.Count)
						this.Active = 0;
				}
			}
		}

		public int AutoCompleteColumn
		{
			get
			{
				return ((EntryCompletionXD) _mainEntry.Completion).TextColumn;
			}
			// Values outside the column range are stored as -1; with 3 columns, 3 becomes -1.
			set
			{
				((EntryCompletionXD) _mainEntry.Completion).TextColumn = value < 0 || value >= _gridColumns.Count ? -1 : value;
			}
		}

		public string ColumnsSeparator
		{
			get => _columnsSeparator;
			set
			{
				// Null is stored as an empty string, and the shown text is rebuilt with the new
				// separator at once.
				_columnsSeparator = value ?? "";
				_mainEntry.Text = _mainLabel.Text = GetTextOfSelected();
			}
		}
		
		public int Active
		{
			get => _currentIndex;
			// UpdateValues runs only when the index changes, but EditValueChanged is raised on
			// every set as (new, old); setting 2 while at 2 raises (2, 2).
			set
			{
				var old = _currentIndex;
				if (_currentIndex != value)
				{
					UpdateValues(value);
				}
				
				EditValueChanged?.Invoke(this, new EditValueChangedEventArgs(_currentIndex, old));
			}
		}

		public object Selected
		{
			get => _currentIndex > -1 && _items != null && _items.Count > _currentIndex ? _items[_currentIndex] : null;
			set
			{
				// Contains and IndexOf use equality, so the first equal item is chosen; null or an
				// unknown value clears the selection.
				if (value != null && _items != null && _items.Contains(value))
				{
					this.Active = _items.IndexOf(value);
				}
				else
				{
					this.Active = -1;
				}
			}
		}
		
		/// <summary>
		/// Passing the same list instance again does nothing. Null clears the items only if a list
		/// was set before.
		/// </summary>
		public void SetItemsSource<T>(List<T> items)
		{
			if (items != null)
			{
				if (!ReferenceEquals(items, _items))
				{
					_items = items;
					
					// The hover-scroll step grows with the list size: for 100 items, 100^1.2 ≈
					// 251.2, divided by 10 and floored gives 25, so the step is 35.
					_scrollStep = 10 + (int) Math.Floor(Math.Pow(items.Count, 1.2) / 10);
					
					ReplaceGrid(new XDctrGridView<T>(items, _gridSettings, _gridColumns, false, false));
					_grid.SelectedItemChanged += (a, b) =>
					{
						this.PopupClose();
					};
					_grid.ExposeEvent += _grid_ExposeEvent;
					
					if (_grid.Children != null && _grid.Children.Count() > 0 && _grid.Children[0] is TreeView)
						((EntryCompletionXD)_mainEntry.Completion).Model = ((TreeView)_grid.Children[0]).Model;
					
					// Keeps the old index against the new list; if it is past the end, Selected is
					// null and the text is empty. No event is raised.
					UpdateValues(_currentIndex);
				}
			}
			else if (_items != null)
			{
				_items = null;
				ReplaceGrid(new XDctrGridView(null, _gridSettings, _gridColumns, false, false));
				_grid.ExposeEvent += _grid_ExposeEvent;
				
				((EntryCompletionXD)_mainEntry.Completion).Model = null;
				// Clearing the items clears the selection.
				UpdateValues(-1);
			}
		}

		/// <summary>
		/// Destroys the old grid and packs the new one into the old grid's box at position 1,
		/// between the popup's arrow buttons; if the popup is not built yet, BuildListWindow packs
		/// it later.
		/// </summary>
		private void ReplaceGrid(XDctrGridView grid)
		{
			var box = _grid.Parent as Box;
			_grid.Destroy();
			_grid = grid;
			if (box != null)
			{
				box.PackStart(_grid, true, true, 0);
				box.ReorderChild(_grid, 1);
			}
		}

		/// <summary>
		/// Replaces the field defaults with the loaded skin's button colors before MyBuild colors
		/// any widget.
		/// </summary>
		private void InicializeColorVars()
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
		#endregion
		
		#region Private methods
		private void UpdateValues(int index)
		{
			_currentIndex = index;
			_mainEntry.Text = _mainLabel.Text = GetTextOfSelected();
		}

		
		/// <summary>
		/// Joins the non-null values of each column's field with the separator; with fields Code =
		/// "7" and Name = "Bolt" and " - ", the result is "7 - Bolt". No selection or no columns
		/// gives "".
		/// </summary>
		private string GetTextOfSelected()
		{
			string value = "";
			object selected = this.Selected;

			if (selected != null && _gridColumns != null)
			{
				List<object> listStrs = new List<object>();
				
				foreach (var column in _gridColumns)
				{
					var prop = selected.GetPropertyValue(column.Field);
					if (prop != null)
						listStrs.Add(prop);
				}

				value = string.Join(_columnsSeparator, listStrs);
			}

			return value;
		}

		private void PopupOpen()
		{
			BuildListWindow();
			// The grid's selection is set before showing, so the current item is highlighted when
			// the popup appears.
			_grid.SelectedIndex = _currentIndex;

			if (!_calWin.Visible)
			{
				_calWin.ShowAll();	
			}
			
			Graber.FocusIn(_calWin);
			_grid.GrabFocus();
		}

		private void PopupClose()
		{
			// Acts only while the popup is shown; Active then takes the grid's index and raises
			// EditValueChanged.
			if (_calWin.Visible)
			{
				_calWin.Hide();
				Graber.FocusOut(_calWin);
				this.Active = _grid.SelectedIndex;

			}
		}

		private void BuildListWindow()
		{
			// The window is built only once and reused; a grid made later by SetItemsSource is put
			// in its place by ReplaceGrid.
			if (_calWin == null)
			{
				// Width is the sum of the fixed column widths plus a scaled 10, and never less
				// than WidthRequest. For columns of 80 and 120 with scale(10) = 10 the width is
				// 210, but with a WidthRequest of 250 it is 250.
				int win_width = _gridColumns?.Count > 0 ? _gridColumns.Sum(x => x.FixedWidth) + ViewUtils.scale(10) : WidthRequest;

				if (win_width < WidthRequest)
					win_width = WidthRequest;

				_calWin = new Gtk.Window(Gtk.WindowType.Popup)
				{
					TransientFor = this.GetParentWindow(),
					WindowPosition = WindowPosition.CenterOnParent,
					Modal = true,
					TypeHint = WindowTypeHint.Dialog,
					BorderWidth = 1,
					Resizable = false,
					AllowGrow = false,
					Decorated = false,
					DestroyWithParent = true,
					SkipPagerHint = true,
					SkipTaskbarHint = true,
					WidthRequest = win_width,
					HeightRequest = ViewUtils.scaleHeight(320),
				};
				
				// Any button press that reaches the popup window closes it.
				_calWin.ButtonPressEvent += (a, b) =>
				{
					this.PopupClose();
				};

				VBox parentBox = new VBox();
				_calWin.Add(parentBox);
				
				Button upperWidget = new Button(new Arrow(ArrowType.Up, ShadowType.None)) { Relief = ReliefStyle.None, HeightRequest = ViewUtils.scaleHeight(25)};
				// While the pointer is over the up arrow the timer scrolls up by the step; leaving
				// stops it.
				upperWidget.Entered += (a, b) =>
				{
					_scrollValue = -_scrollStep;
					_scrollTimer.Start();
				};

				upperWidget.Left += (a, b) =>
				{
					_scrollValue = 0;
					_scrollTimer.Stop();
				};
				
				parentBox.PackStart(
					upperWidget, 
					false, false, 0);
				
				parentBox.PackStart(_grid, true, true, 0);

				Button bottomWidget = new Button(new Arrow(ArrowType.Down, ShadowType.None)) { Relief = ReliefStyle.None, HeightRequest = ViewUtils.scaleHeight(25)};
				bottomWidget.Entered += (a, b) =>
				{
					_scrollValue = _scrollStep;
					_scrollTimer.Start();
				};
				
				bottomWidget.Left += (a, b) =>
				{
					_scrollValue = 0;
					_scrollTimer.Stop();
				};
				
				parentBox.PackStart(
					bottomWidget,
					false, false, 0);
			}
		}
		#endregion
		
		#region Events
		/// <summary>
		/// One-time setup run on the first expose after the grid holds a TreeView; the handler
		/// removes itself, so the wiring below is added once.
		/// </summary>
		private void _mainEntry_ExposeEvent(object o, ExposeEventArgs args)
		{
			if (_grid.Children != null && _grid.Children.Count() > 0 && _grid.Children[0] is TreeView)
			{
				_mainEntry.ExposeEvent -= _mainEntry_ExposeEvent;
				((EntryCompletionXD)_mainEntry.Completion).Model = ((TreeView) _grid.Children[0]).Model;

				((EntryCompletionXD) _mainEntry.Completion).Selected += (sender, e) => this.Active = e.Index;

				_mainEntry.FocusOutEvent += (a, b) =>
				{
					// Text that differs from the selection's text is not kept: the index falls
					// back to 0 when HasToMatch is set and items exist, otherwise to -1.
					// UpdateValues raises no event.
					if (!GetTextOfSelected().Equals(_mainEntry.Text))
					{
						UpdateValues(this.HasToMatch && _items != null && _items.Count > 0 ? 0 : -1);
					}
				};
			}
		}
		
		/// <summary>
		/// Places the popup at the main box's screen origin, raised by the height of the up-arrow
		/// button and kept on screen. With a screen height of 1080, y 900 and a popup height of
		/// 320, 1220 exceeds 1080 and y becomes 760.
		/// </summary>
		private void _grid_ExposeEvent(object o, ExposeEventArgs args)
		{
			this._mainEvBox.GdkWindow.GetOrigin(out int x, out int y);
			y -= ViewUtils.scaleHeight(25);
			
			if (y < 0)
			{
				y = 0;
			}
			if (y + _calWin.HeightRequest > this.Screen.Height)
			{
				y -= (y + _calWin.HeightRequest) - this.Screen.Height;
			}
			if (x + _calWin.WidthRequest > this.Screen.Width)
			{
				// The right edge gets an extra 20-pixel margin.
				x -= (x + _calWin.WidthRequest) - this.Screen.Width + 20;
			}
			
			_calWin.Move(x, y);
			
		}
		
		/// <summary>
		/// Each wheel notch moves the selection one item, stopping at the first and last item;
		/// scrolling up with no selection (-1) does nothing.
		/// </summary>
		private void OnWheelScrollEvent(object o, ScrollEventArgs args)
		{
			if (_items != null)
			{
				if (args.Event.Direction == Gdk.ScrollDirection.Down)
				{
					//Next
					if (_currentIndex + 1 < _items.Count)
						this.Active = _currentIndex + 1;
				}
				else
				{
					if (_currentIndex > 0)
						this.Active = _currentIndex - 1;
				}
			}
		}
		#endregion
		
		#region IEditorWidget Members
		public event System.EventHandler<EditValueChangedEventArgs> EditValueChanged;

		/// <summary>
		/// The edit value is the selected index; any value that is not an int clears the selection.
		/// </summary>
		public object EditValue
		{
			get
			{
				return this.Active;
			}
			set
			{
				this.Active = value is int ? (int) value : -1;
			}
		}

		public bool IsEnabled
		{
			get => this.Sensitive;
			set => this.Sensitive = value;
		}
		
		public Func<object, bool> Validate
		{
			get => _validate;
			set => _validate = value;
		}

		private Func<object, bool> _validate = null;

		/// <summary>
		/// The default validator accepts only an int index that lies inside the current list.
		/// </summary>
		private bool OnValidate(object value)
		{
			return value is int index && index > -1 && _items != null && _items.Count > index;
		}
		#endregion
		
		public Widget GetWidget() => this;
		/// <summary>
		/// Explicit interface members that forward to the widget's own properties.
		/// </summary>
		string IWidgetXD.Name { get => Name; set => Name = value; }
		int IWidgetXD.WidthRequest { get => WidthRequest; set => WidthRequest = value; }
		int IWidgetXD.HeightRequest { get => HeightRequest; set => HeightRequest = value; }
	}
}
