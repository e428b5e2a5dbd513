/*
 * Shows a DataTable in a GTK TreeView inside a ScrolledWindow, either as a flat list or as a
 * parent/child tree, and copies cell edits and toggles back into the table. The flat constructor
 * copies each DataRow into a ListStore and stacks a TreeModelFilter and then a TreeModelSort over
 * it. The tree constructor builds Node objects from a key column and a parent column, writes them
 * into a TreeStore through WriteNode, and stacks a sort model and then the filter over it.
 * Whichever store was created, dataListStore or dataTreeStore, decides the branch each event
 * handler takes, and the add, update, delete and reload methods work on dataListStore only. A
 * column named "LineSensitive" is never shown but sets per-row sensitivity in CellDataFunction,
 * and typing while Searchable is on opens a popup entry whose text filters the rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using Gdk;
using GemBox.Spreadsheet;
using Gtk;
using NLog;
using Pango;
using RalnoRa.Utils;

namespace XRest
{
	public class XDctrListView : ScrolledWindow
	{
		/// <summary>
		/// Maps each shown column's DataTable name to its view column and data type; only the flat
		/// constructor fills it, so SetColumnsVisibility finds its columns only in flat mode.
		/// </summary>
		private Dictionary<string, XDctrListViewColumn> _columns;


		/// <summary>
		/// Table behind the view; onTreeViewRowChange copies store changes into it, and the add and
		/// delete methods change it together with the store.
		/// </summary>
		private DataTable _dt;
		private TreeView _tree;
		/// <summary>
		/// Only one of the two stores is created, by whichever constructor ran, and the handlers
		/// test them for null to tell flat mode from tree mode.
		/// </summary>
		private ListStore dataListStore;
		private TreeStore dataTreeStore;
		/// <summary>
		/// The stacking order differs by mode: flat mode puts sortModel over filter over the
		/// ListStore, and tree mode puts filter over sortModel over the TreeStore.
		/// </summary>
		private TreeModelFilter filter;
		private TreeModelSort sortModel;
		private bool _resizable = false;
		private bool _sortable = false;
		private bool _showLineColor = false;
		private bool _searchable = false;

		/// <summary>
		/// Used both as the row height in text lines by LineSize and as the initial Arial point
		/// size of text cells in the flat constructor.
		/// </summary>
		private int _lineSize = 12;
		private int _fontSize = 12;
		/// <summary>
		/// SortColumnId of the last header clicked; GetDataTable and GetDataRow use it both as a
		/// view column index and as a table column index.
		/// </summary>
		private int _currentColumnId;
		private Gdk.Color _selectedLineColer = new Gdk.Color(10, 150, 200);
		private Gdk.Color _selectedTextColor = new Gdk.Color(255, 255, 255);
		private Gdk.Color _fontColor = new Gdk.Color(0, 0, 0);
		private bool[] _editableColumns;
		/// <summary>
		/// Stays -1 when the table has no "LineSensitive" column; otherwise it holds that column's
		/// table index, read for every rendered cell.
		/// </summary>
		private int _lineSensitiveColumn = -1;
		private bool _appliedToggleValueToChilds;
		private bool _appliedToggleValueToParents;
		/// <summary>
		/// In tree mode these hold the table indexes of the parent-id and id columns;
		/// GetTableColumn skips both when it maps store columns back to table columns.
		/// </summary>
		private int _parentRowColumnId;
		private int _columnRowId;
		/// <summary>
		/// One Node per table row in table order, so an index into this list is also a table row
		/// index; it stays null in flat mode.
		/// </summary>
		private List<Node> nodeList;
		/// <summary>
		/// Format strings keyed by SortColumnId; CellDataFunction passes the cell value as {0}, and
		/// a format found here takes priority over the default date and decimal formats.
		/// </summary>
		private Dictionary<int, string> _columnsFormat = new Dictionary<int, string>();


		private Gtk.Window searchWin;
		private EntryXD searchEntry;

		public bool Sortable
		{
			get
			{
				return _sortable;
			}
			// Sets each header's clickability and registers SortFunc for its SortColumnId on
			// sortModel for either value, so only header clicks are switched on or off.
			set
			{
				_sortable = value;
				for (int i = 0; i < _tree.Columns.Length; i++)
				{
					_tree.Columns[i].Clickable = _sortable;
					sortModel.SetSortFunc(_tree.Columns[i].SortColumnId, SortFunc);
				}
			}
		}



		public bool Resizable
		{
			get
			{
				return _resizable;
			}
			set
			{
				_resizable = value;
				for (int i = 0; i < _tree.Columns.Length; i++)
				{
					_tree.Columns[i].Resizable = _resizable;
				}
			}
		}

		public bool Searchable
		{
			get
			{
				return _searchable;
			}
			set
			{
				_searchable = value;
			}
		}

		public int LineSize
		{
			get
			{
				return _lineSize;
			}
			// FixedHeightFromFont counts text lines, so a value of 2 makes every row two lines
			// tall; only renderers whose exact type is CellRendererText are changed.
			set
			{
				_lineSize = value;
				for (int i = 0; i < _tree.Columns.Length; i++)
				{
					for (int j = 0; j < _tree.Columns[i].Cells.Length; j++)
					{
						if (_tree.Columns[i].Cells[j].GetType() == typeof(CellRendererText))
						{
							(_tree.Columns[i].Cells[j] as CellRendererText).FixedHeightFromFont = _lineSize;
						}
					}
				}
				ShowAll();
			}
		}

		public int FontSize
		{
			get
			{
				return _fontSize;
			}
			// Builds a Pango description such as "Arial 14" for every text renderer of every
			// column.
			set
			{
				_fontSize = value;
				for (int i = 0; i < _tree.Columns.Length; i++)
				{
					for (int j = 0; j < _tree.Columns[i].Cells.Length; j++)
					{
						if (_tree.Columns[i].Cells[j].GetType() == typeof(CellRendererText))
						{
							(_tree.Columns[i].Cells[j] as CellRendererText).FontDesc = FontDescription.FromString("Arial " + _fontSize.ToString());
						}
					}
				}
				ShowAll();
			}
		}

		public bool[] EditableColumns
		{
			// Takes one flag per view column: text cells become editable and toggles activatable.
			// An array of any other length is ignored, though ShowAll still runs.
			set
			{
				if (_tree.Columns.Length == value.Length)
				{
					_editableColumns = value;
					for (int i = 0; i < _editableColumns.Length; i++)
					{
						for (int j = 0; j < _tree.Columns[i].Cells.Length; j++)
						{
							if (_tree.Columns[i].Cells[j].GetType() == typeof(CellRendererText))
							{
								(_tree.Columns[i].Cells[j] as CellRendererText).Editable = _editableColumns[i];
							}
							if (_tree.Columns[i].Cells[j].GetType() == typeof(CellRendererToggle))
							{
								(_tree.Columns[i].Cells[j] as CellRendererToggle).Activatable = _editableColumns[i];
							}
						}
					}
				}
				ShowAll();
			}

		}

		public int SelectedRow
		{
			// Returns the first index of the cursor path, or -1 when there is no cursor. In flat
			// mode that is the row's position after sorting and filtering, and in tree mode it is
			// only the top-level index.
			get
			{
				TreePath selectedPath;
				TreeViewColumn focusColumn;
				_tree.GetCursor(out selectedPath, out focusColumn);

				if (selectedPath != null)
				{
					return selectedPath.Indices[0];
				}
				else
				{
					return -1;
				}
			}
			// Clamps to the last top-level row of the view model: with 5 rows, a value of 9 puts
			// the cursor on row 4; with no rows nothing happens.
			set
			{
				int rowCount = _tree.Model.IterNChildren();
				 if (rowCount > value)
				{
					_tree.SetCursor(new TreePath(value.ToString()), null, false);
				}
				else if(rowCount>0)
				{
					_tree.SetCursor(new TreePath((rowCount - 1).ToString()), null, false);
				}
			}
		}

		public bool MultiSelect
		{
			get
			{
				return _tree.Selection.Mode == SelectionMode.Multiple ? true : false;
			}
			set
			{
				_tree.Selection.Mode = value ? SelectionMode.Multiple : SelectionMode.Single;
			}
		}

		public TreeViewGridLines GrideLines
		{
			get
			{
				return _tree.EnableGridLines;
			}
			set
			{
				_tree.EnableGridLines = value;
			}
		}


		/// <summary>
		/// RulesHint asks the theme to draw alternating row colours.
		/// </summary>
		public bool ShowLineColor
		{
			get
			{
				return _showLineColor;
			}
			set
			{
				_showLineColor = value;
				_tree.RulesHint = value;
			}
		}

		public int SelectedColumn
		{
			// SearchColumn is set by OnCursorChange to the focused column's SortColumnId, so this
			// is a store column id, not a view column index.
			get
			{
				return _tree.SearchColumn;
			}
		}



		// Eventos
		public delegate void RowActivateHandler(int line, TreeViewColumn column);
		/// <summary>
		/// The line is a table row index; the column is the store column id, which equals the table
		/// index in flat mode but not in tree mode.
		/// </summary>
		public delegate void RowChangeHandler(int line, int column, object value);
		/// <summary>
		/// Private delegates behind the two events; the explicit add and remove accessors just
		/// combine and remove handlers on them.
		/// </summary>
		private RowActivateHandler rowActivated = null;
		private RowChangeHandler rowChange = null;
		public event RowActivateHandler RowActivated
		{
			add
			{
				this.rowActivated += value;
			}
			remove
			{
				this.rowActivated -= value;
			}
		}

		public event RowChangeHandler RowChange
		{
			add
			{
				this.rowChange += value;
			}
			remove
			{
				this.rowChange -= value;
			}
		}


		/// <summary>
		/// Null in flat mode; in tree mode each Node also holds its TreeStore iterator after
		/// WriteNode.
		/// </summary>
		public List<Node> NodeList
		{
			get
			{
				return nodeList;
			}
		}

		/// <summary>
		/// When set in tree mode, toggling a check box copies its new value to every descendant
		/// row.
		/// </summary>
		public bool AppliedToggleValueToChilds
		{
			get
			{
				return _appliedToggleValueToChilds;
			}
			set
			{
				_appliedToggleValueToChilds = value;
			}
		}

		/// <summary>
		/// When set in tree mode, switching a check box on also switches on every ancestor row;
		/// switching one off leaves the ancestors as they are.
		/// </summary>
		public bool AppliedToggleValueToParents
		{
			get
			{
				return _appliedToggleValueToParents;
			}
			set
			{
				_appliedToggleValueToParents = value;
			}
		}

		/// <summary>
		/// Flat-mode constructor. Any exception is logged and swallowed, which can leave a partly
		/// built widget.
		/// </summary>
		public XDctrListView(DataTable dt)
		{
			try
			{

				Name = "ScroolBarLarge";

				_dt = dt;
				_tree = new TreeView();
				_tree.RulesHint = _showLineColor;
				// Removing the handler before adding it keeps at most one subscription.
				_tree.RowActivated -= OnTreeRowActivated;
				_tree.RowActivated += OnTreeRowActivated;
				_tree.CursorChanged += OnCursorChange;
				_tree.ModifyBase(StateType.Selected, _selectedLineColer);
				_tree.ModifyBase(StateType.Active, _selectedLineColer);
				_tree.ModifyText(StateType.Selected, _selectedTextColor);
				_tree.ModifyText(StateType.Active, _selectedTextColor);
				_tree.ModifyText(StateType.Normal, new Gdk.Color(0, 0, 0));
				_tree.ModifyFont(FontDescription.FromString("Bold 10"));

				_tree.ModifyCursor(new Gdk.Color(0, 255, 0), new Gdk.Color(0, 0, 255));

				Add(_tree);

				// DataColumnCollection.IndexOf returns -1 when the table has no such column.
				_lineSensitiveColumn = dt.Columns.IndexOf("LineSensitive");


				_columns = new Dictionary<string, XDctrListViewColumn>();

				TreeViewColumn column;
				// Holds the type of every table column, LineSensitive included, so store column i
				// is always table column i.
				Type[] dataTypes = new Type[dt.Columns.Count];
				CellRendererText cellText;
				CellRendererToggle cellBool;

				// The column index in the DataTable is used as the store and sort column. The store
				// keeps every DataTable column, LineSensitive included, so these always line up.
				for (int i = 0; i < dt.Columns.Count; i++)
				{
					dataTypes[i] = dt.Columns[i].DataType;
					if (dt.Columns[i].ColumnName != "LineSensitive")
					{
						column = new TreeViewColumn();
						column.SortColumnId = i;
						column.Clickable = false;
						column.Resizable = false;
						column.Expand = true;
						column.Sizing = TreeViewColumnSizing.Autosize;
						column.Title = dt.Columns[i].ColumnName;
						column.Clicked += OnTreeColumnClicked;

						_tree.AppendColumn(column);


						_columns.Add(dt.Columns[i].ColumnName, new XDctrListViewColumn()
						{
							ColumnName = dt.Columns[i].ColumnName,
							Column = column,
							DataType = dt.Columns[i].DataType
						});
					}
				}

				dataListStore = new ListStore(dataTypes);

				foreach (DataRow row in dt.Rows)
				{
					dataListStore.AppendValues(row.ItemArray);
				}

				// Ordedar colunas, nesca ordem: http://www.mono-project.com/GtkSharp_TreeView_Tutorial#TreeView.2C_TreeModelSort.2C_and_ListStore

				filter = new TreeModelFilter(dataListStore, null);
				_tree.EnableSearch = false;
				// Popup that carries the search entry; it hides itself as soon as it loses focus.
				searchWin = new Gtk.Window(Gtk.WindowType.Toplevel);
				searchWin.TypeHint = Gdk.WindowTypeHint.PopupMenu;
				searchWin.WindowPosition = WindowPosition.CenterOnParent;
				searchWin.FocusOutEvent += (o, args) =>
				{
					searchWin.HideAll();
				};

				searchEntry = new EntryXD();
				// Each change of the search text runs FilterTree over every row again.
				searchEntry.Changed += (o, args) =>
				{
					filter.Refilter();
				};
				searchEntry.SetSizeRequest( ViewUtils.scale(250), ViewUtils.scaleHeight(40));
				searchEntry.FontSize = ViewUtils.scaleHeight(16);
				searchWin.Add(searchEntry);



				_tree.KeyPressEvent += OnTreeViewKeyPress;
				// The filter sits on the store and sortModel sits on the filter, so the flat view
				// shows both the search and the sort.
				filter.VisibleFunc = FilterTree;
				sortModel = new TreeModelSort(filter);
				_tree.Model = sortModel;



				// Colunas
				for (int i = 0; i < dt.Columns.Count; i++)
				{
					if (dt.Columns[i].ColumnName != "LineSensitive")
					{
						// Bool columns get a check box and the rest get a text renderer; text
						// cells stay read-only until EditableColumns turns them on.
						if (dt.Columns[i].DataType.Equals(typeof(bool)))
						{
							cellBool = new CellRendererToggle();

							cellBool.Activatable = true;
							cellBool.Toggled += OnToggleCellToggled;

							_columns[dt.Columns[i].ColumnName].Column.PackStart(cellBool, true);
							_columns[dt.Columns[i].ColumnName].Column.SetCellDataFunc(cellBool, CellDataFunction);

						}
						else
						{
							cellText = new CellRendererText();
							cellText.WrapMode = Pango.WrapMode.Word;
							cellText.ForegroundGdk = _fontColor;
							// The initial font size is taken from _lineSize, not from _fontSize.
							cellText.FontDesc = FontDescription.FromString("Arial " + _lineSize.ToString());
							cellText.Editable = false;
							cellText.Edited += OnCellEdited;

							_columns[dt.Columns[i].ColumnName].Column.PackStart(cellText, true);
							_columns[dt.Columns[i].ColumnName].Column.SetCellDataFunc(cellText, CellDataFunction);
						}
					}
				}


				// changeId counts the LineSensitive columns seen so far, so i - changeId is the
				// view column. With columns A, LineSensitive, B, column B (i = 2) aligns view
				// column 1. Numbers go right, dates and bools go centre and the rest go left, but
				// only when the table has rows.
				if (dt.Rows.Count > 0)
				{
					int changeId = 0;
					for (int i = 0; i < dt.Columns.Count; i++)
					{
						if (dt.Columns[i].ColumnName == "LineSensitive")
						{
							changeId++;
							continue;
						}
						if (dt.Columns[i].DataType.Equals(typeof(decimal)) || dt.Columns[i].DataType.Equals(typeof(int))
							|| dt.Columns[i].DataType.Equals(typeof(Int64)) || dt.Columns[i].DataType.Equals(typeof(Double))
							|| dt.Columns[i].DataType.Equals(typeof(float)))
						{
							_tree.Columns[i - changeId].Cells[0].Xalign = 1;
						}
						else if (dt.Columns[i].DataType.Equals(typeof(DateTime)) || dt.Columns[i].DataType.Equals(typeof(bool)))
						{
							_tree.Columns[i - changeId].Cells[0].Xalign = 0.5f;
						}
						else
						{
							_tree.Columns[i - changeId].Cells[0].Xalign = 0;
						}
					}
				}

				ShowAll();

				// Attached last so that filling the store above does not copy values back into the
				// table.
				dataListStore.RowChanged += onTreeViewRowChange;
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				Console.WriteLine(ex);
			}
		}

		/// <summary>
		/// Tree-mode constructor: columnKeyIndex holds each row's Node.Id and columnNodeLevel its
		/// ParentId. Both, with LineSensitive, are kept out of the store, and a row whose parent id
		/// is 0 or less becomes a root.
		/// </summary>
		public XDctrListView(DataTable dt, int columnKeyIndex, int columnNodeLevel)
		{
			try
			{

				Name = "ScroolBarLarge";

				_parentRowColumnId = columnNodeLevel;
				_columnRowId = columnKeyIndex;


				_dt = dt;
				int changeId = 0;
				nodeList = new List<Node>();
				for (int i = 0; i < dt.Rows.Count; i++)
				{
					Node node = new Node();
					// A DBNull id or parent makes Convert.ToInt32 throw, which the outer catch
					// logs, leaving the view unbuilt.
					node.Id = Convert.ToInt32(dt.Rows[i][_columnRowId]);
					node.ParentId = Convert.ToInt32(dt.Rows[i][_parentRowColumnId]);
					object[] o = new object[dt.Columns.Count - 2];
					// changeId counts the skipped columns so far, moving table column j to content
					// slot j - changeId; it is reset after each row.
					for (int j = 0; j < dt.Columns.Count; j++)
					{
						if (dt.Columns[j].ColumnName == "LineSensitive" || j == _columnRowId || j == _parentRowColumnId)
						{
							changeId++;
							continue;
						}
						o[j - changeId] = dt.Rows[i][j];
					}
					node.Content = o;
					changeId = 0;
					nodeList.Add(node);
				}

				_tree = new TreeView();
				_tree.RulesHint = _showLineColor;
				_tree.RowActivated -= OnTreeRowActivated;
				_tree.RowActivated += OnTreeRowActivated;
				_tree.CursorChanged += OnCursorChange;
				_tree.ModifyBase(StateType.Selected, _selectedLineColer);
				_tree.ModifyBase(StateType.Active, _selectedLineColer);
				_tree.ModifyText(StateType.Selected, _selectedTextColor);
				_tree.ModifyText(StateType.Active, _selectedTextColor);
				_tree.ModifyText(StateType.Normal, new Gdk.Color(0, 0, 0));
				_tree.ModifyFont(FontDescription.FromString("Bold 10"));

				_tree.ModifyCursor(new Gdk.Color(0, 255, 0), new Gdk.Color(0, 0, 255));

				Add(_tree);

				// Number of store columns: the table columns minus the key and parent columns, and
				// minus LineSensitive when it exists.
				int columnsCount = dt.Columns.Count - 2;
				_lineSensitiveColumn = dt.Columns.IndexOf("LineSensitive");
				if (_lineSensitiveColumn >= 0)
				{
					columnsCount--;
				}

				
				TreeViewColumn column;
				Type[] dataTypes = new Type[columnsCount];
				changeId = 0;
				for (int i = 0; i < dt.Columns.Count; i++)
				{
					if (dt.Columns[i].ColumnName == "LineSensitive" || i == _columnRowId || i == _parentRowColumnId)
					{
						changeId++;
						continue;
					}
					column = new TreeViewColumn();
					// Here SortColumnId is the store column, not the table column; GetTableColumn
					// maps it back when edits are written to _dt.
					column.SortColumnId = i-changeId;
					column.Clickable = false;
					column.Resizable = false;
					column.Expand = true;
					column.Sizing = TreeViewColumnSizing.Autosize;
					column.Title = dt.Columns[i].ColumnName;

					column.Clicked += OnTreeColumnClicked;

					_tree.AppendColumn(column);

					dataTypes[i - changeId] = dt.Columns[i].DataType;
				}

				dataTreeStore = new TreeStore(dataTypes);

				// Only roots are written here; WriteNode adds their descendants. A row whose
				// parent id is above 0 but matches no node is never shown.
				for (int i = 0; i < nodeList.Count; i++)
				{
					if (Convert.ToInt32(nodeList[i].ParentId) <= 0)
					{
						WriteNode(nodeList[i]);
					}
				}


				// Ordedar colunas, nesca ordem: http://www.mono-project.com/GtkSharp_TreeView_Tutorial#TreeView.2C_TreeModelSort.2C_and_ListStore

				sortModel = new TreeModelSort(dataTreeStore);
				filter = new TreeModelFilter(sortModel, null);
				filter.VisibleFunc = FilterTree;
				_tree.Model = filter;


				// Colunas
				CellRendererText cellText;
				CellRendererToggle cellBool;
				changeId = 0;

				for (int i = 0; i < dt.Columns.Count; i++)
				{
					if (dt.Columns[i].ColumnName == "LineSensitive" || i == _columnRowId || i == _parentRowColumnId)
					{
						changeId++;
						continue;
					}
					if (dt.Columns[i].DataType.Equals(typeof(bool)))
					{
						cellBool = new CellRendererToggle();

						cellBool.Activatable = true;
						cellBool.Toggled += OnToggleCellToggled;
						// Check boxes are centred here; text cells are aligned below by type,
						// whether or not the table has rows.
						cellBool.Xalign = 0.5f;

						_tree.Columns[i-changeId].PackStart(cellBool, true);
						_tree.Columns[i - changeId].SetCellDataFunc(cellBool, CellDataFunction);
					}
					else
					{
						cellText = new CellRendererText();
						cellText.WrapMode = Pango.WrapMode.Word;
						cellText.ForegroundGdk = _fontColor;
						cellText.Editable = false;
						cellText.Edited += OnCellEdited;

						if (dt.Columns[i].DataType.Equals(typeof(decimal)) || dt.Columns[i].DataType.Equals(typeof(int))
						|| dt.Columns[i].DataType.Equals(typeof(Int64)) || dt.Columns[i].DataType.Equals(typeof(Double))
						|| dt.Columns[i].DataType.Equals(typeof(float)))
						{
							cellText.Xalign = 1;
						}
						else
						{
							cellText.Xalign = 0;
						}

						_tree.Columns[i - changeId].PackStart(cellText, true);
						_tree.Columns[i - changeId].SetCellDataFunc(cellText, CellDataFunction);
					}
				}


				ShowAll();

				// Attached after WriteNode has filled the store, so building the tree does not
				// copy values back.
				dataTreeStore.RowChanged += onTreeViewRowChange;
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				Console.WriteLine(ex);
			}
		}

		/// <summary>
		/// Runs for every store row change, including toggles and edits. RowChangedArgs names no
		/// column, so the cursor's column is taken as the changed one; the value is converted to
		/// the table column's type, written to _dt and passed to RowChange.
		/// </summary>
		protected void onTreeViewRowChange(object o, RowChangedArgs args)
		{
			TreeViewColumn focusColumn;
			TreePath pathAtual;
			_tree.GetCursor(out pathAtual, out focusColumn);
			if (focusColumn != null)
			{
				if (dataListStore != null)
				{
					// A null store value leaves the table unchanged and raises no event.
					if (dataListStore.GetValue(args.Iter, focusColumn.SortColumnId) == null)
					{
						return;
					}
					object value = Convert.ChangeType(dataListStore.GetValue(args.Iter, focusColumn.SortColumnId), _dt.Columns[focusColumn.SortColumnId].DataType);
					if (value != null)
					{
						// args.Path is a ListStore path, whose rows follow the table, so its first
						// index is the table row.
						_dt.Rows[args.Path.Indices[0]][focusColumn.SortColumnId] = value;
						if (rowChange != null)
							rowChange(args.Path.Indices[0], focusColumn.SortColumnId, value);
					}
				}
				else if (dataTreeStore != null)
				{
					if (dataTreeStore.GetValue(args.Iter, focusColumn.SortColumnId) == null)
					{
						return;
					}
					// In tree mode the store column must be mapped to its table column both for
					// the target type and for the write below.
					object value = Convert.ChangeType(dataTreeStore.GetValue(args.Iter, focusColumn.SortColumnId), _dt.Columns[GetTableColumn(focusColumn.SortColumnId)].DataType);
					if (value != null)
					{
						int line = getInxedFromPathIndices(args.Path.Indices);
						_dt.Rows[line][GetTableColumn(focusColumn.SortColumnId)] = value;

						if (rowChange != null)
							rowChange(line, focusColumn.SortColumnId, value);
					}
				}
			}
		}

		/// <summary>
		/// Example: roots with Ids 1 and 2, where Id 2 has children 5 and 6 in nodeList order; path
		/// [1, 1] reaches root 2, then child 6, and returns its index in nodeList. This holds
		/// because WriteNode appends roots and children in nodeList order.
		/// </summary>
		private int getInxedFromPathIndices(int[] indices)
		{
			// The first path index picks a root, in the order WriteNode added them. Each later
			// path index picks a child of the node reached so far.
			Node temp = nodeList.FindAll(x => x.ParentId <= 0)[indices[0]];
			List<Node> lastList = nodeList.FindAll(x => (x.ParentId == temp.Id));

			for (int i = 1; i < indices.Length; i++)
			{
				temp = lastList[indices[i]];
				lastList = nodeList.FindAll(x => (x.ParentId == temp.Id));
			}
			return nodeList.IndexOf(temp);
		}

		/// <summary>
		/// Maps a path of the flat view (sortModel over filter) back to the ListStore, whose rows
		/// follow the table.
		/// </summary>
		private TreePath GetStorePath(TreePath viewPath)
		{
			return filter.ConvertPathToChildPath(sortModel.ConvertPathToChildPath(viewPath));
		}

		/// <summary>
		/// Counts only the columns kept in the store. With columns Id(0), Parent(1), Name(2),
		/// Qty(3) and keys 0 and 1, store column 1 maps to table column 3; an id past the last one
		/// returns -1.
		/// </summary>
		private int GetTableColumn(int treeColumnId)
		{
			int count = -1;
			for (int i = 0; i < _dt.Columns.Count; i++)
			{
				if (_dt.Columns[i].ColumnName == "LineSensitive" || i == _columnRowId || i == _parentRowColumnId)
				{
					continue;
				}
				count++;
				if (count == treeColumnId)
				{
					return i;
				}
			}
			return -1;
		}


		protected void OnTreeViewKeyPress(object o, KeyPressEventArgs args)
		{
			// Each key press while searchable appends that key's character to the entry and shows
			// the popup modally, placed at fixed offsets from the tree window's origin.
			if (_searchable)
			{
				int originX, originY, x, y, positionX, positionY;
				this.GdkWindow.GetOrigin(out originX, out originY);
				_tree.GdkWindow.GetPosition(out positionX, out positionY);
				x = originX + positionX + (497 - ViewUtils.scale(250) / 2);
				y = originY + positionY + (75 - ViewUtils.scaleHeight(40) / 2);
				searchEntry.Text += KeyboardMapper.GetCharFromKey(args.Event.KeyValue);
				searchWin.Move(x, y);
				searchWin.Modal = true;
				searchWin.ShowAll();
				searchWin.Focus = searchEntry;
			}
		}


		/// <summary>
		/// The store column comes from the cursor's column, not from the renderer that was clicked,
		/// so the toggled column is the one the cursor is on.
		/// </summary>
		protected void OnToggleCellToggled(object o, ToggledArgs args)
		{
			TreeIter iter;

			TreeViewColumn focusedColumn;
			TreePath focusedPath;
			_tree.GetCursor(out focusedPath, out focusedColumn);

			// args.Path is a view path, so in flat mode it is mapped through sortModel and filter
			// to the ListStore row.
			if (dataListStore != null && dataListStore.GetIter(out iter, GetStorePath(new TreePath(args.Path))))
			{
				bool value = (bool)dataListStore.GetValue(iter, focusedColumn.SortColumnId);
				dataListStore.SetValue(iter, focusedColumn.SortColumnId, !value);
			}
			else if (dataTreeStore != null && dataTreeStore.GetIter(out iter, new TreePath(args.Path)))
			{
				bool value = (bool)dataTreeStore.GetValue(iter, focusedColumn.SortColumnId);
				dataTreeStore.SetValue(iter, focusedColumn.SortColumnId, !value);
				if (AppliedToggleValueToChilds)
					ValueToChilds(iter, focusedColumn.SortColumnId, !value);

				// value holds the state before the toggle, so parents are switched on only when
				// the box has just been checked.
				if (value == false && AppliedToggleValueToParents)
					ToggleParents(iter, focusedColumn.SortColumnId);
			}
			ShowAll();
		}

		/// <summary>
		/// Finds the Node by the TreeStore iterator that WriteNode saved, sets the parent's column
		/// to true, and repeats upward while the parent's ParentId matches another node. Exceptions
		/// are logged, not thrown.
		/// </summary>
		private void ToggleParents(TreeIter iter, int sortColumnId)
		{
			try
			{
				Node node = NodeList.FirstOrDefault(x => x.Iter.Equals(iter));
				Node parentNode = nodeList.FirstOrDefault(x => x.Id == node.ParentId);
				dataTreeStore.SetValue(parentNode.Iter, sortColumnId, true);
				if (nodeList.Any(x => x.Id == parentNode.ParentId))
				{
					ToggleParents(parentNode.Iter, sortColumnId);
				}
			}
			catch (Exception ex)
			{
				Log.Write(ex);
			}
		}

		/// <summary>
		/// Depth first: each direct child gets the value, then its own children, until no node
		/// lists the current one as its parent.
		/// </summary>
		private void ValueToChilds(TreeIter iter, int sortColumnId, bool v)
		{
			try
			{
				Node node = NodeList.FirstOrDefault(x => x.Iter.Equals(iter));
				List<Node> list = nodeList.FindAll(x => x.ParentId == node.Id);
				foreach (Node temp in list)
				{
					dataTreeStore.SetValue(temp.Iter, sortColumnId, v);
					if (nodeList.Any(x => x.ParentId == temp.Id))
					{
						ValueToChilds(temp.Iter, sortColumnId, v);
					}
				}
			}
			catch (Exception ex)
			{
				Log.Write(ex);
			}
		}

		protected void OnTreeColumnClicked(object sender, EventArgs e)
		{
			// Stores the store column id, which in flat mode equals the table column index.
			_currentColumnId = (sender as TreeViewColumn).SortColumnId;
		}

		protected void OnCursorChange(object sender, EventArgs e)
		{
			// Keeping SearchColumn on the focused column makes the search popup filter on the
			// column under the cursor.
			TreeViewColumn focusColumn;
			TreePath focusedPath;
			_tree.GetCursor(out focusedPath, out focusColumn);
			if (focusColumn != null)
			{
				_tree.SearchColumn = focusColumn.SortColumnId;
			}
		}

		protected void OnTreeRowActivated(object o, RowActivatedArgs args)
		{
			// Handlers receive the first index of the view path, which is the position after any
			// sorting and filtering.
			if (rowActivated != null)
				rowActivated(args.Path.Indices[0], args.Column);
		}

		/// <summary>
		/// Converts the typed text to the table column's type; text that does not convert, such as
		/// "abc" for an int column, throws and is swallowed, so the store keeps its old value. Only
		/// the flat store is written, and the table follows through onTreeViewRowChange.
		/// </summary>
		protected void OnCellEdited(object o, EditedArgs args)
		{
			TreeIter iter;
			TreeViewColumn focusedColumn;
			TreePath focusedPath;
			_tree.GetCursor(out focusedPath, out focusedColumn);
			try
			{
				object value = Convert.ChangeType(args.NewText, _dt.Columns[focusedColumn.SortColumnId].DataType);
				if (dataListStore.GetIter(out iter, GetStorePath(new TreePath(args.Path))) && (value != null))
				{
					dataListStore.SetValue(iter, focusedColumn.SortColumnId, value);
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Roots are appended at the top level and others under the ParentIter set by their
		/// parent's call, so a whole subtree is written depth first in nodeList order.
		/// </summary>
		private void WriteNode(Node node)
		{
			if (node.ParentId <= 0)
			{
				node.Iter = dataTreeStore.AppendValues(node.Content);
			}
			else
			{
				node.Iter = dataTreeStore.AppendValues(node.ParentIter, node.Content);
			}
			// ToList runs the Select first, so every child has ParentIter set to this node's
			// iterator before any child is written.
			foreach (Node value in nodeList.Where(o => o.ParentId == node.Id).Select(o =>
			{
				o.ParentIter = node.Iter;
				return o;
			}).ToList())
			{
				WriteNode(value);
			}
		}

		/// <summary>
		/// Called by GTK each time a cell is drawn; it reads the value from the model at the
		/// column's SortColumnId and sets the text or the check state. A null value leaves the
		/// renderer as it was last set.
		/// </summary>
		private void CellDataFunction(TreeViewColumn column, CellRenderer cell, TreeModel model, TreeIter iter)
		{
			try
			{
				// Para atualizar os dados da Listview
				object val = model.GetValue(iter, column.SortColumnId);
				string text = "";
				if (val != null)
				{
					if (cell.GetType() == typeof(CellRendererText))
					{
						string format;
						if (_columnsFormat.TryGetValue(column.SortColumnId, out format))
						{
							text = String.Format(format, val);
						}
						else
						{
							if (val.GetType().Equals(typeof(DateTime)))
							{
								// Dates are shown as yyyy-MM-dd, and decimals go through
								// StringToDecimal and then "N2", which gives two decimals with
								// group separators in the current culture.
								text = Convert.ToDateTime(val).ToString("yyyy-MM-dd");
							}
							else if (val.GetType().Equals(typeof(decimal)))
							{
								text = val.StringToDecimal().ToString("N2");
							}
							else
							{
								text = Convert.ToString(val);
							}
						}


						(cell as CellRendererText).Text = text;
					}
					else if (cell.GetType() == typeof(CellRendererToggle))
					{
						(cell as CellRendererToggle).Active = Convert.ToBoolean(val);
					}

					if (_lineSensitiveColumn >= 0)
					{
						// In the flat view the view path is mapped back to the store, whose rows
						// follow the table. In the tree view the row is found through nodeList.
						TreePath linePath = _tree.Model.GetPath(iter);
						// Works out the table row for this cell so that the row's LineSensitive
						// value can be read.
						int line = dataListStore != null ? GetStorePath(linePath).Indices[0] : getInxedFromPathIndices(linePath.Indices);

						// A false value greys the cell out, and a check box also stops responding
						// to clicks.
						bool treePath = Convert.ToBoolean(_dt.Rows[line][_lineSensitiveColumn]);
						cell.Sensitive = treePath;
						if (cell.GetType() == typeof(CellRendererToggle))
						{
							(cell as CellRendererToggle).Activatable = cell.Sensitive;
						}


					}

				}
			}
			catch (Exception ex)
			{
				// Errors are logged and the cell is drawn with whatever the renderer held before.
				Log.Write("Error trying to fill a cell in the list");
				Log.Write(ex);
			}
		}

		private bool FilterTree(TreeModel model, TreeIter iter)
		{

			// When search is on, a row is shown if the search text is empty or appears
			// case-sensitively in the value at the current search column. A null value hides the
			// row even when the search text is empty.
			if (_searchable)
			{
				object valueObject = model.GetValue(iter, _tree.SearchColumn);
				if (valueObject != null)
				{
					string value = valueObject.ToString();
					if (string.IsNullOrEmpty(searchEntry.Text))
					{
						return true;
					}
					else if (value.IndexOf(searchEntry.Text) > -1)
					{
						return true;
					}
					else
					{
						return false;
					}
				}
				else
				{
					return false;
				}
			}
			else
			{
				return true;
			}
		}

		/// <summary>
		/// The column comes from sortModel's current sort column, not from the call. Both values
		/// are compared as trimmed strings, with null treated as an empty string.
		/// </summary>
		private int SortFunc(TreeModel model, TreeIter tia, TreeIter tib)
		{
			string stringA = null;
			string stringB = null;
			TreeViewColumn focusColumn;
			TreePath focusedPath;
			_tree.GetCursor(out focusedPath, out focusColumn);
			int sortColumnId;
			SortType sortOrder;
			sortModel.GetSortColumnId(out sortColumnId, out sortOrder);
			object valueObjectA = model.GetValue(tia, sortColumnId);
			object valueObjectB = model.GetValue(tib, sortColumnId);
			if (valueObjectA != null)
			{
				stringA = valueObjectA.ToString();
			}
			if (valueObjectB != null)
			{
				stringB = valueObjectB.ToString();
			}
			if (stringA == null)
			{
				stringA = string.Empty;
			}
			if (stringB == null)
			{
				stringB = string.Empty;
			}
			return Compare(stringA, stringB);
		}

		private int Compare(string valA, string valB)
		{

			// Trimming lets " 12" read as a number; a mixed pair such as "5" and "abc" falls back
			// to the string comparison.
			valA = valA.Trim();
			valB = valB.Trim();
			double doubleA;
			double doubleB;
			// If both values read as numbers, they are compared as numbers, so "10" comes after
			// "9". Otherwise they are compared as strings.
			if (valA.TryGetDouble(out doubleA) && valB.TryGetDouble(out doubleB))
			{
				return doubleA.CompareTo(doubleB);
			}
			else
			{
				return string.Compare(valA, valB);
			}
		}

		private float GetAlignment(string txAlignment)
		{

			// Case-insensitive, so "Right" gives 1.0; any unknown word gives left alignment.
			switch (txAlignment.ToLower())
			{
				case "center":
					return 0.5f;
				case "left":
					return 0.0f;
				case "right":
					return 1.0f;
				default:
					return 0.0f;
			}
		}

		public void SetActiveRowColor(Gdk.Color LineColor, Gdk.Color TextColor)
		{
			// Colours of selected and active rows; this overrides the colours set in the
			// constructors.
			_tree.ModifyBase(StateType.Selected, LineColor);
			_tree.ModifyBase(StateType.Active, LineColor);
			_tree.ModifyText(StateType.Selected, TextColor);
			_tree.ModifyText(StateType.Active, TextColor);

			ShowAll();
		}

		public void SetScrollBarPolicy(PolicyType vPolicy, PolicyType hPolicy)
		{
			SetPolicy(vPolicy, hPolicy);
		}

		/// <summary>
		/// Flat mode only: clears and refills the ListStore from dt, whose columns must match the
		/// types the constructor gave the store. RowChanged is detached during the refill so the
		/// rows loaded are not copied back into the table, and it is attached again afterwards even
		/// if an exception was logged.
		/// </summary>
		public void ModifyDataTable(DataTable dt)
		{
			try
			{

				_dt = dt;
				dataListStore.RowChanged -= onTreeViewRowChange;

				dataListStore.Clear();

				if (dt.Rows.Count > 0)
				{
					int changeId;
					for (int i = 0; i < dt.Rows.Count; i++)
					{
						dataListStore.AppendValues(dt.Rows[i].ItemArray);
					}

					changeId = 0;
					// Same alignment pass as the flat constructor, run again because dt may have
					// different column types.
					for (int i = 0; i < dt.Columns.Count; i++)
					{
						if (dt.Columns[i].ColumnName == "LineSensitive")
						{
							changeId++;
							continue;
						}
						if (dt.Columns[i].DataType.Equals(typeof(decimal)) || dt.Columns[i].DataType.Equals(typeof(int))
							|| dt.Columns[i].DataType.Equals(typeof(Int64)) || dt.Columns[i].DataType.Equals(typeof(Double))
							|| dt.Columns[i].DataType.Equals(typeof(float)))
						{
							_tree.Columns[i - changeId].Cells[0].Xalign = 1;
						}
						else if (dt.Columns[i].DataType.Equals(typeof(DateTime)) || dt.Columns[i].DataType.Equals(typeof(bool)))
						{
							_tree.Columns[i - changeId].Cells[0].Xalign = 0.5f;
						}
						else
						{
							_tree.Columns[i - changeId].Cells[0].Xalign = 0;
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				Console.WriteLine(ex);
			}

			dataListStore.RowChanged += onTreeViewRowChange;
		}

		public void AddRow(DataRow newRow)
		{
			// ImportRow copies the row into _dt, so the table and the store each get the row at
			// their end and stay in the same order.
			_dt.ImportRow(newRow);
			object[] items = newRow.ItemArray;
			dataListStore.AppendValues(items);
		}

		/// <summary>
		/// line is a ListStore path, which matches the table row, not the sorted view position.
		/// Only the store is written here; the table changes only as far as onTreeViewRowChange
		/// copies the value in the cursor's column.
		/// </summary>
		public void UpdateRow(int line, object[] dataRow)
		{
			TreeIter iter;
			if (dataListStore.GetIter(out iter, new TreePath(line.ToString())))
			{
				dataListStore.SetValues(iter, dataRow);
			}
		}

		/// <summary>
		/// Public entry point that passes the call to the overridable OnSetValue.
		/// </summary>
		public virtual void SetValue(int line, int column, object value)
		{
			OnSetValue(line, column, value);
		}

		protected virtual void OnSetValue(int line, int column, object value)
		{
			TreeIter iter;
			if (dataListStore.GetIter(out iter, new TreePath(line.ToString())))
			{
				dataListStore.SetValue(iter, column, value);
			}
		}

		public void DeleteRow(DataRow row)
		{
			// The index is read before the row is removed, because afterwards the row is no longer
			// in the table.
			int index = _dt.Rows.IndexOf(row);
			_dt.Rows.Remove(row);
			TreePath focusedPath;
			// Store rows follow the table order, so the table index is also the store path.
			focusedPath = new TreePath(index.ToString());
			if(focusedPath!=null)
			{
				TreeIter iter;
				dataListStore.GetIter(out iter, focusedPath);
				dataListStore.Remove(ref iter);
			}
		}

		/// <summary>
		/// Removes the row under the cursor from both the ListStore and the table; with no cursor
		/// it does nothing.
		/// </summary>
		public void DeleteSelectedRow()
		{
			TreePath selectedPath;
			TreeViewColumn focusColumn;
			_tree.GetCursor(out selectedPath, out focusColumn);
			if (selectedPath != null)
			{
				// Update on TreeView
				TreeIter iter;
				selectedPath = GetStorePath(selectedPath);
				dataListStore.GetIter(out iter, selectedPath);
				dataListStore.Remove(ref iter);
				// The cursor path is mapped back to the store, whose rows follow the table order,
				// so the same index removes the table row.
				_dt.Rows.RemoveAt(selectedPath.Indices[0]);
			}
		}

		public DataTable GetDataTable()
		{
			// When sortable, the table's DefaultView gets the sort shown by the last clicked
			// header, for example "Name DESC" for a descending Name column, or no sort when the
			// header has no indicator; ToTable returns a sorted copy, not _dt.
			if (_sortable)
			{
				TreeViewColumn column = _tree.Columns[_currentColumnId];
				string columnName = _dt.Columns[_currentColumnId].ColumnName;
				string filter = column.SortIndicator ? columnName + " " + (column.SortOrder == SortType.Ascending ? "ASC" : "DESC") : string.Empty;
				_dt.DefaultView.Sort = filter;
				return _dt.DefaultView.ToTable();
			}
			else
			{
				return _dt;
			}
		}

		public DataRow GetDataRow()
		{
			// Applies the same sort as GetDataTable and indexes the copy by SelectedRow, so the
			// row returned belongs to a new table; changing it does not change _dt.
			if (_sortable)
			{
				TreeViewColumn column = _tree.Columns[_currentColumnId];
				string columnName = _dt.Columns[_currentColumnId].ColumnName;
				string filter = column.SortIndicator ? columnName + " " + (column.SortOrder == SortType.Ascending ? "ASC" : "DESC") : string.Empty;
				_dt.DefaultView.Sort = filter;
				return _dt.DefaultView.ToTable().Rows[SelectedRow];
			}
			else
			{
				return _dt.Rows[SelectedRow];
			}
		}


		/// <summary>
		/// Setting MinWidth and MaxWidth to the same value with Fixed sizing pins view column id to
		/// that width.
		/// </summary>
		public void SetColumnWidth(int id, int width)
		{
			_tree.Columns[id].Expand = false;
			_tree.Columns[id].Sizing = TreeViewColumnSizing.Fixed;
			_tree.Columns[id].MaxWidth = width;
			_tree.Columns[id].MinWidth = width;
			ShowAll();
		}

		public void SetColumnsFormat(Dictionary<int, String> columnsFormat)
		{
			// Replaces the whole dictionary; keys are store column ids and values are
			// String.Format patterns such as "{0:N0}".
			_columnsFormat = columnsFormat;
		}

		public void SetColumnsVisibility(String columnName, bool visibility)
		{

			// Names not found in _columns are ignored.
			if (_columns.ContainsKey(columnName))
			{
				_columns[columnName].Column.Visible = visibility;
			}

		}

		/// <summary>
		/// Each entry sets view column i from comma-separated fields "title,x,alignment[,width]":
		/// "Qty,x,right,80" gives the title Qty, right alignment and a fixed width of 80. Only
		/// fields 1, 3 and 4 are read, and entries with other counts set only the title.
		/// </summary>
		public void SetColumnsProperties(string[] columnsProps)
		{
			try
			{
				for (int i = 0; i < columnsProps.Length; i++)
				{
					string[] texColumnProps = columnsProps[i].Trim().Split(',');

					if (texColumnProps.Length == 3)
					{
						_tree.Columns[i].Title = texColumnProps[0];
						_tree.Columns[i].Cells[0].Xalign = GetAlignment(texColumnProps[2]);
					}
					else if (texColumnProps.Length == 4)
					{
						_tree.Columns[i].Title = texColumnProps[0];
						_tree.Columns[i].Cells[0].Xalign = GetAlignment(texColumnProps[2]);

						_tree.Columns[i].Expand = false;
						_tree.Columns[i].Sizing = TreeViewColumnSizing.Fixed;
						_tree.Columns[i].MaxWidth = int.Parse(texColumnProps[3]);
						_tree.Columns[i].MinWidth = int.Parse(texColumnProps[3]);
					}
					else
					{
						_tree.Columns[i].Title = texColumnProps[0];
					}
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine("Error on the table");
				// A width that does not parse, or more entries than columns, ends here: the
				// message is written and the exception is thrown again to the caller.
				throw ex;

			}
		}

		public void ExpandAll()
		{
			// Only has an effect in tree mode, where rows have children.
			_tree.ExpandAll();
		}

	}
}
