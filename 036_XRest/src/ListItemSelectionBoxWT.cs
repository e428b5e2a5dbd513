/*
 * A GTK list picker that shows either plain strings or a tree of Node objects, kept in a
 * two-column TreeStore that holds a check flag and the item itself. In single-select mode the
 * TreeView's own selection is the state. In multiselect mode a toggle column flips the flag, and
 * the plural selection properties read and write that flag. Each constructor fills the store first
 * and then calls MyBuild, which attaches the model, adds the columns, applies styling and wraps
 * the list between up and down scroll buttons. ValueChanged fires when a box is toggled or the
 * selection changes.
 */
using System;
using System.Linq;
using Gdk;
using Gtk;
using RalnoRa.Utils;
using static XRest.XDctrGridView;

namespace XRest
{
	public class ListItemSelectionBoxWT : BinContainer
	{
        #region private atributes

        /// <summary>
        /// Widest measured width among string items, measured in Arial 12. It only ever grows, and
        /// ModifyList does not reset it.
        /// </summary>
        private int _maxStringWidth;
        /// <summary>
        /// Set once by the constructor. Each selection property checks it, so single-select
        /// properties return -1 or null in multiselect mode, and the reverse also holds.
        /// </summary>
        private bool _isMultiselection;

        /// <summary>
        /// Column 0 is the checked flag, used only in multiselect mode; column 1 is a string or a
        /// Node. CellDataFunction and all the selection properties read these columns by index.
        /// </summary>
        private TreeStore _store = new TreeStore(typeof(bool), typeof(object));
        private TreeView _listView = new TreeView
        {
            HeadersVisible = false,
            EnableSearch = false
		};

        /// <summary>
        /// Colored-frame wrappers built by WithBorder around the arrow event boxes; they are packed
        /// above and below the list.
        /// </summary>
        private Widget _buttonUp;
        private Widget _buttonDown;

        #endregion

        /// <summary>
        /// Horizontal scrolling is disabled, so only vertical scrolling moves the list, whether by
        /// scroll bar or by the arrow buttons.
        /// </summary>
        private ScrolledWindow _listViewContainer = new ScrolledWindow
        {
            Name = "ScroolBarLarge",
            ShadowType = ShadowType.None,
            VscrollbarPolicy = PolicyType.Automatic,
            HscrollbarPolicy = PolicyType.Never
        };

        /// <summary>
        /// Starts with an empty store; ModifyList can fill it later.
        /// </summary>
        public ListItemSelectionBoxWT(bool isMultiselection = false)
		{
			_isMultiselection = isMultiselection;

            MyBuild();
		}

		/// <summary>
		/// Each string is appended unchecked and its width is measured. A null array gives an empty
		/// list. The store is filled before MyBuild attaches it as the model.
		/// </summary>
		public ListItemSelectionBoxWT(string[] content, bool isMultiselection = false)
		{
            _isMultiselection = isMultiselection;

            int width;
            if (content != null)
            {
                for (int i = 0; i < content.Length; i++)
                {
                    _store.AppendValues(false, content[i]);

                    width = (int)Function.MeasureStringWidth(content[i], "Arial", 12);

                    if (width > _maxStringWidth)
                        _maxStringWidth = width;
                }
            }
            MyBuild();
        }

        /// <summary>
        /// Only roots (ParentId &lt;= 0) start the recursion; WriteNode then appends their
        /// descendants under them. A node whose parent id matches no node in the list is never
        /// shown.
        /// </summary>
        public ListItemSelectionBoxWT(System.Collections.Generic.List<Node> nodes, bool isMultiselection = false)
        {
            _isMultiselection = isMultiselection;

            if (nodes != null)
            {
                for (int i = 0; i < nodes.Count; i++)
                    if (nodes[i].ParentId <= 0)
                        WriteNode(nodes, nodes[i]);
            }
            MyBuild();
        }

        /// <summary>
        /// Each constructor calls this once after filling the store. It appends the columns and
        /// adds _listView to its container.
        /// </summary>
        public void MyBuild()
        {
            _listView.Model = _store;
            var s = new XDctrGridView.settings();
            _listView.EnableGridLines = s.ShowGridLines;
			_listView.ModifyText(StateType.Normal, s.RowFontColor);
			// The font string is family, optional Bold and size joined by spaces, e.g. family
			// "Sans", bold, size 10 gives "Sans Bold 10".
			_listView.ModifyFont(Pango.FontDescription.FromString(s.RowFontFamily + (s.RowFontIsBold ? " Bold " : " ") + s.RowFontSize));

			if (_isMultiselection)
            {
                //checkbox coluna
                var col = new TreeViewColumn
                {
                    SortColumnId = 0,
                    Clickable = false,
                    Resizable = false,
                    Expand = false,
                    Title = "checkBox",
                    FixedWidth = RalnoRa.Utils.ViewUtils.scale(30)
                };
                CellRenderer renderer = new CellRendererToggle();
                col.PackStart(renderer, true);
                // Both columns share CellDataFunction, which tells them apart by SortColumnId.
                col.SetCellDataFunc(renderer, CellDataFunction);
                _listView.AppendColumn(col);
                
                (renderer as CellRendererToggle).Toggled += (sender, e) =>
                {
                    TreeIter toggledIter;
                    // e.Path is the string path of the clicked row. Its flag is inverted in the
                    // store, and ValueChanged is raised even when the path did not resolve to a
                    // row.
                    if (_store.GetIter(out toggledIter, new TreePath(e.Path)))
                        _store.SetValue(toggledIter, 0, !(bool)_store.GetValue(toggledIter, 0));
                    if (ValueChanged != null)
                        ValueChanged(this, new EventArgs());
                };
            }
            else
            {
                // Highlight colors are set only in single-select mode, where the row selection
                // carries the value.
                _listView.ModifyBase(StateType.Selected, s.SelectedRowColor);
                _listView.ModifyBase(StateType.Active, s.SelectedRowColor);
                _listView.ModifyText(StateType.Selected, s.SelectedRowFontColor);
                _listView.ModifyText(StateType.Active, s.SelectedRowFontColor);
                // Fires on every selection change, including those made by the SelectedIndex,
                // SelectedValue and SelectedNode setters.
                _listView.Selection.Changed += (a, b) =>
                  {
                      if (ValueChanged != null)
                          ValueChanged(this, new EventArgs());
                  };
            }
            //column com o conteudo
            var col1 = new TreeViewColumn
            {
                SortColumnId = 1,
                Clickable = false,
                Resizable = false,
                Expand = true,
                Title = "value"
            };

			var renderer1 = new CellRendererText { WrapMode = Pango.WrapMode.Word };
            col1.PackStart(renderer1, true);
            col1.SetCellDataFunc(renderer1, CellDataFunction);
            _listView.AppendColumn(col1);
			_listViewContainer.Add(_listView);

            //UP
            var arrow = new Arrow(ArrowType.Up, ShadowType.None);
            arrow.ModifyFg(StateType.Normal, s.SelectedRowFontColor);
            var evBoxMenu = new EventBox { HeightRequest = ViewUtils.scaleHeight(25) };
            evBoxMenu.Add(arrow);
            evBoxMenu.ModifyBg(StateType.Normal, SkinUtilsUI.LoadedSkin.SkinButton.LabelBackgroundColorMouseOut);
            // Both branches scroll up by one scaled 25-unit step, and only if the whole step fits.
            // With Value 10, Lower 0 and a step of 25, the target is -15, so nothing moves rather
            // than clamping to the top.
            evBoxMenu.ButtonReleaseEvent += (a, b) =>
            {
                if (_isMultiselection)
                {
                    var aux1 = _listView.Vadjustment.Value - ViewUtils.scaleHeight(25);
                    if (aux1 >= _listView.Vadjustment.Lower)
                        _listView.Vadjustment.Value -= ViewUtils.scaleHeight(25);
                }
                else
                {
                    var aux1 = _listView.Vadjustment.Value - ViewUtils.scaleHeight(25);
                    if (aux1 >= _listView.Vadjustment.Lower)
                        _listView.Vadjustment.Value -= ViewUtils.scaleHeight(25);
                }
            };
            //DOWN
            var arrow1 = new Arrow(ArrowType.Down, ShadowType.None);
            arrow1.ModifyFg(StateType.Normal, s.SelectedRowFontColor);
            var evBoxMenu1 = new EventBox { HeightRequest = ViewUtils.scaleHeight(25) };
            evBoxMenu1.Add(arrow1);
            evBoxMenu1.ModifyBg(StateType.Normal, SkinUtilsUI.LoadedSkin.SkinButton.LabelBackgroundColorMouseOut);
            // Scrolls down one step only while the target stays below Upper. With Value 480, Upper
            // 500 and a step of 25, the target is 505, so no move happens.
            evBoxMenu1.ButtonReleaseEvent += (a, b) =>
            {
                if (_isMultiselection)
                {
                    var aux1 = _listView.Vadjustment.Value + ViewUtils.scaleHeight(25);
                    if (aux1 < _listView.Vadjustment.Upper)//neste caso difrinter do meter upper, tem de ser assim pq o page size e 0
                        _listView.Vadjustment.Value += ViewUtils.scaleHeight(25);
                }
                else
                {
                    var aux1 = _listView.Vadjustment.Value + ViewUtils.scaleHeight(25);
                    if (aux1 < _listView.Vadjustment.Upper)//neste caso difrinter do meter upper, tem de ser assim pq o page size e 0
                        _listView.Vadjustment.Value += ViewUtils.scaleHeight(25);
                }
            };
            // Each arrow box gets a 2-unit frame in the selected-row font color.
            _buttonUp = WithBorder(evBoxMenu, 2, s.SelectedRowFontColor);
            _buttonDown = WithBorder(evBoxMenu1, 2, s.SelectedRowFontColor);
			// The list container is padded 2 units left and right inside an event box in the same
			// color, so its sides match the frames drawn around the buttons.
			var b2 = new HBox();//isto e para a border arredodada
			b2.PackStart(_listViewContainer, true, true, (uint)ViewUtils.scale(2));
			var eb = new EventBox { Child = b2 };
			eb.ModifyBg(StateType.Normal, s.SelectedRowFontColor);//cor das bordas
            eb.ModifyBg(StateType.Active, s.SelectedRowFontColor);
            eb.ModifyBg(StateType.Selected, s.SelectedRowFontColor);
            var b = new VBox();//isto e para a border arredodada
            b.PackStart(_buttonUp, false, false, 0);
            b.PackStart(eb, false, false, 0);
            b.PackStart(_buttonDown, false, false, 0);
			this.Add(b);
			ShowAll();
		}

		#region public properties

		public event EventHandler ValueChanged;

		/// <summary>
		/// Hides the base property so the list area gets the total minus both button heights. For
		/// example, 300 gives 300 - 50 = 250 when scaleHeight(25) is 25.
		/// </summary>
		public new int HeightRequest
		{
			get { return base.HeightRequest; }
			set
			{
				base.HeightRequest = value;
                _listViewContainer.HeightRequest = value - ViewUtils.scaleHeight(25)*2;
			}
		}

		/// <summary>
		/// Walks only top-level rows with IterNext, so a selected child Node gives -1. Multiselect
		/// mode also gives -1.
		/// </summary>
		public int SelectedIndex
		{
			get
			{
				if (!_isMultiselection)
				{
					int i = 0;
					TreeIter selection;
					TreeIter treeIter;
					if (_listView.Selection.GetSelected(out selection) && _store.GetIterFirst(out treeIter))
					{
						do
						{
							if (treeIter.Equals(selection))
								return i;
							i++;
						} while (_store.IterNext(ref treeIter));
					}
				}
				return -1;
			}
			// Selects the top-level row at that position. A negative or out-of-range index, or
			// multiselect mode, changes nothing.
			set
			{
				if (!_isMultiselection)
				{
					int i = 0;
					TreeIter treeIter;
					if (_store.GetIterFirst(out treeIter))
					{
						do
						{
							if (value == i)
							{
								_listView.Selection.SelectIter(treeIter);
								return;
							}
							i++;
						} while (_store.IterNext(ref treeIter));
					}
				}
			}
		}

		/// <summary>
		/// Returns text only when the selected item is a string; Node rows give null.
		/// </summary>
		public string SelectedValue
		{
			get
			{
				if (!_isMultiselection)
				{
					TreeIter selection;
					if (_listView.Selection.GetSelected(out selection))
					{
						object obj = _store.GetValue(selection, 1);
						if (obj != null && obj is string)
							return obj.ToString();
					}
				}
				return null;
			}
			// Selects the first top-level row whose item equals the value; a null value selects
			// the first row whose item is null. If nothing matches, the selection is left as it
			// was.
			set
			{
				if (!_isMultiselection)
				{
					TreeIter treeIter;
					if (_store.GetIterFirst(out treeIter))
					{
						object obj;
						do
						{
							obj = _store.GetValue(treeIter, 1);
							if (value == null && obj == null)
							{
								_listView.Selection.SelectIter(treeIter);

								return;
							}
							else if (value != null && obj != null && obj is string && value.Equals(obj))
							{
								_listView.Selection.SelectIter(treeIter);

								return;
							}
						} while (_store.IterNext(ref treeIter));
					}
				}
			}
		}

		/// <summary>
		/// Returns the selected row's Node at any depth, because GetSelected is not limited to
		/// top-level rows.
		/// </summary>
		public Node SelectedNode
		{
			get
			{
				if (!_isMultiselection)
				{
					TreeIter selection;
					if (_listView.Selection.GetSelected(out selection))
					{
						object obj = _store.GetValue(selection, 1);
						if (obj != null && obj is Node)
							return (Node)obj;
					}
				}
				return null;
			}
			// Searches only top-level rows, so a child Node cannot be selected through this
			// setter. Matching uses Node.Equals.
			set
			{
				if (!_isMultiselection)
				{
					TreeIter treeIter;
					if (_store.GetIterFirst(out treeIter))
					{
						object obj;
						do
						{
							obj = _store.GetValue(treeIter, 1);
							if (value == null && obj == null)
							{
								_listView.Selection.SelectIter(treeIter);

								return;
							}
							else if (value != null && obj != null && obj is Node && value.Equals(obj))
							{
								_listView.Selection.SelectIter(treeIter);

								return;
							}
						} while (_store.IterNext(ref treeIter));
					}
				}
			}
		}

		/// <summary>
		/// Returns positions of checked top-level rows, or an empty array when none are checked.
		/// Null comes back in single-select mode, for an empty store, or when any exception is
		/// caught.
		/// </summary>
		public int[] SelectedIndexes
		{
			get
			{
				if (_isMultiselection)
				{
					int i = 0;
					TreeIter treeIter;
					System.Collections.Generic.List<int> result = new System.Collections.Generic.List<int>();

					if (_store.GetIterFirst(out treeIter))
					{
						try
						{
							do
							{
								if ((bool)_store.GetValue(treeIter, 0))
									result.Add(i);
								i++;
							} while (_store.IterNext(ref treeIter));
							return result.ToArray();
						}
						catch { }
					}
				}
				return null;
			}
			// Every top-level row's flag becomes whether its position is in value. A null value
			// throws inside Contains, and the catch leaves the flags unchanged. Child rows are
			// never touched.
			set
			{
				if (_isMultiselection)
				{
					int i = 0;
					TreeIter treeIter;

					if (_store.GetIterFirst(out treeIter))
					{
						try
						{
							do
							{
								_store.SetValue(treeIter, 0, value.Contains(i));
								i++;
							} while (_store.IterNext(ref treeIter));
						}
						catch { }
					}
				}
			}
		}

		/// <summary>
		/// Lists checked top-level rows whose item is a string; checked Node rows are skipped.
		/// </summary>
		public string[] SelectedValues
		{
			get
			{
				if (_isMultiselection)
				{
					int i = 0;
					TreeIter treeIter;
					System.Collections.Generic.List<string> result = new System.Collections.Generic.List<string>();

					if (_store.GetIterFirst(out treeIter))
					{
						try
						{
							object obj;
							do
							{
								if ((bool)_store.GetValue(treeIter, 0))
								{
									obj = _store.GetValue(treeIter, 1);
									if (obj != null && obj is string)
										result.Add(obj.ToString());
								}
								i++;
							} while (_store.IterNext(ref treeIter));
							return result.ToArray();
						}
						catch { }
					}
				}
				return null;
			}
			// Only rows holding strings are updated; other rows keep their flags.
			set
			{
				if (_isMultiselection)
				{
					int i = 0;
					TreeIter treeIter;

					if (_store.GetIterFirst(out treeIter))
					{
						try
						{
							object obj;
							do
							{
								obj = _store.GetValue(treeIter, 1);
								if (obj != null && obj is string)
									_store.SetValue(treeIter, 0, value.Contains(obj));
								i++;
							} while (_store.IterNext(ref treeIter));
						}
						catch { }
					}
				}
			}
		}

		/// <summary>
		/// Collects checked Node items from top-level rows only, so children checked through the
		/// toggle column are not returned.
		/// </summary>
		public System.Collections.Generic.List<Node> SelectedNodes
		{
			get
			{
				if (_isMultiselection)
				{
					int i = 0;
					TreeIter treeIter;
					System.Collections.Generic.List<Node> result = new System.Collections.Generic.List<Node>();

					if (_store.GetIterFirst(out treeIter))
					{
						try
						{
							object obj;
							do
							{
								if ((bool)_store.GetValue(treeIter, 0))
								{
									obj = _store.GetValue(treeIter, 1);
									if (obj != null && obj is Node)
										result.Add((Node)obj);
								}
								i++;
							} while (_store.IterNext(ref treeIter));
							return result;
						}
						catch { }
					}
				}
				return null;
			}
			// List.Contains compares with Node.Equals; top-level rows that are not Nodes keep
			// their flags.
			set
			{
				if (_isMultiselection)
				{
					int i = 0;
					TreeIter treeIter;
					if (_store.GetIterFirst(out treeIter))
					{
						try
						{
							object obj;
							do
							{
								obj = _store.GetValue(treeIter, 1);
								if (obj != null && obj is Node)
									_store.SetValue(treeIter, 0, value.Contains(obj));
								i++;
							} while (_store.IterNext(ref treeIter));
						}
						catch { }
					}
				}
			}
		}

		public int MaxStringWidth { get { return _maxStringWidth; } }

		/// <summary>Whether the list shows its vertical scroll bar when needed (the default) or never.</summary>
		public bool ShowVerticalScrollBar
		{
			get { return _listViewContainer.VscrollbarPolicy != PolicyType.Never; }
			set { _listViewContainer.VscrollbarPolicy = value ? PolicyType.Automatic : PolicyType.Never; }
		}

		#endregion

		#region public methods

		/// <summary>
		/// Clears the store and rebuilds it from the root nodes, with the same root rule as the
		/// Node constructor. A null list leaves the store empty.
		/// </summary>
		public void ModifyList(System.Collections.Generic.List<Node> newNodes)
		{
			_store.Clear();
			if (newNodes == null)
				return;
			for (int i = 0; i < newNodes.Count; i++)
			{
				if (newNodes[i].ParentId <= 0)
					WriteNode(newNodes, newNodes[i]);
			}
		}

		#endregion

		#region private methods

		/// <summary>
		/// The column is identified by the SortColumnId assigned in MyBuild: 0 is the toggle column
		/// and 1 is the value column.
		/// </summary>
		private void CellDataFunction(TreeViewColumn column, CellRenderer cell, TreeModel model, TreeIter iter)
		{
			if (column.SortColumnId == 0)
			{
				//checkbox column
				object objVal = model.GetValue(iter, 0);
				if (objVal.GetType() == typeof(bool))
					((cell as CellRendererToggle)).Active = (bool)objVal;
			}
			else if (column.SortColumnId == 1)
			{
				//coluna do valor
				try
				{
					object obj = model.GetValue(iter, 1);
					if (obj != null)
					{
						// The type check is exact, so only Node itself shows Content[0]; any other
						// object shows its ToString. An exception, for example from empty Content,
						// is logged and the cell's text is not set.
						if (obj.GetType() == typeof(Node))
							(cell as CellRendererText).Text = ((Node)obj).Content[0].ToString();
						else
							(cell as CellRendererText).Text = obj.ToString();
					}
				}
				catch (Exception ex) { Log.Write("Error trying to fill a cell in the list"); Log.Write(ex); }
			}
		}

		/// <summary>
		/// Depth-first insertion that mutates the nodes. Each node's new row is stored in
		/// node.Iter, and its children receive that row as ParentIter before they are added.
		/// </summary>
		private void WriteNode(System.Collections.Generic.List<Node> allNodes, Node node)
		{
			int width;
			// Only string first-content values are measured; other nodes are added without
			// changing _maxStringWidth.
			if (node.Content != null && node.Content.Length > 0 && node.Content[0] != null && node.Content[0] is string)
			{
				width = (int)Function.MeasureStringWidth((string)node.Content[0].ToString(), "Arial", 12);

				if (width > _maxStringWidth)
					_maxStringWidth = width;
			}
			// Roots go to the top level; any other node is appended under the ParentIter its
			// parent's call assigned.
			if (node.ParentId <= 0)
				node.Iter = _store.AppendValues(false, node);
			else
				node.Iter = _store.AppendValues(node.ParentIter, false, node);

			// ToList runs the Select side effect, which sets ParentIter on every child, before any
			// child is inserted. Children are added in the order they appear in allNodes.
			foreach (Node subNode in allNodes.Where(o => o.ParentId == node.Id).Select(o => { o.ParentIter = node.Iter; return o; }).ToList())
				WriteNode(allNodes, subNode);
		}

		/// <summary>
		/// Nests the widget in a VBox and an HBox, each padded by the scaled border, inside a
		/// colored event box. The background showing through the padding forms the frame.
		/// </summary>
		private Widget WithBorder(Widget w, int border, Gdk.Color color)
		{
			var b = new VBox(false, 0);

			b.PackStart(w, true, true, (uint)ViewUtils.scaleHeight(border));

			var b2 = new HBox(false, 0);

			b2.PackStart(b, true, true, (uint)ViewUtils.scale(border));

			var eb = new EventBox { Child = b2 };

			eb.ModifyBg(StateType.Normal, color);
			eb.ModifyBg(StateType.Active, color);
			eb.ModifyBg(StateType.Selected, color);

			return eb;
		}
		#endregion
	}
}
