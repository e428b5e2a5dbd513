/*
 * Shows a DataTable through a DataView one page at a time in a GTK tree view, with an optional
 * inline search bar, general filter bar, per-column filter and sort header controls and a strip of
 * page buttons. BuildBase runs in a fixed order: it sizes the paginator from the row count, builds
 * the visible columns, fills a ListStore with only the current page's rows, binds it to the tree
 * and wraps the tree into the displayed content. Filtering and sorting rewrite the DataView's
 * RowFilter and Sort strings, then recompute the page count, rebuild the page store and reselect
 * the previously selected row. Row positions pass through three layers: position in the page
 * store, index in the DataView (page offset added) and index in the underlying DataTable, which is
 * what SelectedIndex exposes. Callers are notified through SelectedItemChanged, SourceChanged,
 * SearchChanged, FilterChanged and RowDoubleClicked, and programmatic selection changes suppress
 * intermediate selection events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.IO;
using System.ComponentModel;
using System.Reflection;
using System.Xml.Linq;
using System.Threading;
using Gtk;
using Gdk;
using Pango;
using RalnoRa.Utils;
using RalnoRa.Framework;
using RalnoRa.Business;
using Widget = Gtk.Widget;
using Action = System.Action;

namespace XRest
{
	public partial class XDctrGridPaginatedView : ScrolledWindow
	{
		/// <summary>
		/// View that paging, sorting and filtering act on; all page offsets index its current
		/// filtered and sorted order. It is null when no table was supplied, which yields a grid
		/// with no columns and zero pages.
		/// </summary>
		protected DataView _dv;
		/// <summary>
		/// Object list consulted by GetRow, SelectedIndex and SetRow when _dv is null; _listType
		/// supplies the property descriptors used to turn one of its items into a DataRow.
		/// </summary>
		protected IList _list;
        protected Type _listType;
		/// <summary>
		/// Widget that ShowHideGrid(false) installs as this window's child: either the bare tree or
		/// a VBox holding the search and filter bars, the tree and the paginator.
		/// </summary>
		protected Widget _content;
		protected XDctrGridView.settings _settings;
		/// <summary>
		/// Every known column setting, hidden ones included, whereas _columns holds only the
		/// visible columns appended to the tree; a visible column's ColumnId is its index in the
		/// ListStore row.
		/// </summary>
		protected List<XDctrGridViewColumn.Settings> _allColumns;
		protected List<XDctrGridViewColumn> _columns;
		protected ListStore _dataSource;
		/// <summary>
		/// Set once by Init; BuildColumns and BuildModel read it to know whether the tree already
		/// holds columns to remove and header buttons to hook.
		/// </summary>
		protected bool _classInitialized;

		/// <summary>
		/// White placeholder that ShowHideGrid(true) swaps in while the grid is hidden, for example
		/// while the columns configuration dialog is open.
		/// </summary>
		private Widget _contentDummie = new EventBox();
		protected TreeViewXD _tree = new TreeViewXD() { 
            RulesHint = true, 
            SearchEntry = new Entry (), 
            SearchEqualFunc = new TreeViewSearchEqualFunc((a, b, c, d) => {
                // GTK treats a true result from the search-equal function as "row does not match",
                // so the tree's built-in interactive search never jumps to a row; the search entry
                // only holds the text used for highlighting.
                return true;
            })
        };
		/// <summary>
		/// Cleared while selection is changed programmatically, so the tree's Selection.Changed
		/// handler does not raise SelectedItemChanged for each intermediate unselect or select; the
		/// setters raise it once afterwards.
		/// </summary>
		protected bool _canFireSelectionChanged = true;

        public EventHandler SelectedItemChanged;
        public event EventHandler RowDoubleClicked;

        public EventHandler SourceChanged;
        public EventHandler SearchChanged;
        public EventHandler FilterChanged;

        private Paginator _paginator;
        private Entry _searchField;
        private Entry _filterField;

        /// <summary>
        /// General filter text set through FilterText; GetFilterString matches it as a substring
        /// against every visible column.
        /// </summary>
        private string _filterText;

        /// <summary>
        /// Guard for SetSortAndFilter: while one pass runs or waits out its delay, further requests
        /// only set _hasToSetSortAndFilter, and the running pass then starts one more pass at its
        /// end.
        /// </summary>
        private bool _isSortingOrFiltering;
        private bool _hasToSetSortAndFilter;
        /// <summary>
        /// Last filter and sort strings applied to _dv, so a pass that computes the same strings
        /// skips rebuilding the page and keeps the selection as it is.
        /// </summary>
        private string _oldViewFilter;
        private string _oldViewSort;
        /// <summary>
        /// Whether a general text filter, any column filter and any column sort are currently
        /// active; GetFilterString and GetSortString emit clauses only for the kinds flagged here.
        /// </summary>
        private bool _hasGeneralFilter;
        private bool _hasColumnFilter;
        private bool _hasColumnSort;
        private bool _showKeyboard;

        /// <summary>
        /// Types whose columns take part in the general text match in FilterTree and also get a
        /// filter header.
        /// </summary>
        private static HashSet<Type> _canFilterWithKeyboard = new HashSet<Type>() { typeof(string), typeof(int), typeof(decimal), typeof(double), typeof(long), typeof(float), typeof(DateTime) };
        /// <summary>
        /// Boolean and image types, shown as toggles or pictures; their columns also get a filter
        /// header in BuildFilterHeaderButton.
        /// </summary>
        private static HashSet<Type> _canFilterBool = new HashSet<Type>() { typeof(bool), typeof(Gdk.Pixbuf), typeof(Gtk.Image), typeof(System.Drawing.Bitmap) };
        private static HashSet<Type> _canFilterTypes = MergeHashSet(_canFilterWithKeyboard, _canFilterBool);

        /// <summary>
        /// DataView.RowFilter templates for text columns: {0} is the column name and {1} the value
        /// with quotes already doubled. Contains on Name with "ab" gives "Name LIKE '%ab%'". Null
        /// and NotNull turn a null into an empty string first, so an empty string counts as null
        /// too.
        /// </summary>
        private static Dictionary<XDGridColumnFilter.FilterType, string> _stringFilterTypeFormat = new Dictionary<XDGridColumnFilter.FilterType, string>() {
            { XDGridColumnFilter.FilterType.Contains, "{0} LIKE '%{1}%'" },
            { XDGridColumnFilter.FilterType.NotContains, "{0} NOT LIKE '%{1}%'" },
            { XDGridColumnFilter.FilterType.Equal, "{0} = '{1}'" },
            { XDGridColumnFilter.FilterType.NotEqual, "{0} <> '{1}'" },
            { XDGridColumnFilter.FilterType.StartsWith, "{0} LIKE '{1}*'" },
            { XDGridColumnFilter.FilterType.EndsWith, "{0} LIKE '*{1}'" },
            { XDGridColumnFilter.FilterType.Null, "CONVERT(Isnull({0},''), System.String) = ''" },
            { XDGridColumnFilter.FilterType.NotNull, "CONVERT(Isnull({0},''), System.String) <> ''" }
        };

        /// <summary>
        /// Numeric templates put the value unquoted; Between uses {2} as an inclusive upper bound,
        /// so Price with 5 and 10 gives "Price &gt;= 5 AND Price &lt;= 10", and NotBetween is its
        /// parenthesised negation.
        /// </summary>
        private static Dictionary<XDGridColumnFilter.FilterType, string> _numericFilterTypeFormat = new Dictionary<XDGridColumnFilter.FilterType, string>() {
            { XDGridColumnFilter.FilterType.Equal, "{0} = {1}" },
            { XDGridColumnFilter.FilterType.NotEqual, "{0} <> {1}" },
            { XDGridColumnFilter.FilterType.GreaterThan, "{0} > {1}" },
            { XDGridColumnFilter.FilterType.LessThan, "{0} < {1}" },
            { XDGridColumnFilter.FilterType.Between, "{0} >= {1} AND {0} <= {2}" },
            { XDGridColumnFilter.FilterType.NotBetween, "({0} < {1} OR {0} > {2})" }
        };

        /// <summary>
        /// Date templates wrap the value in #, which RowFilter expressions use to mark date
        /// literals.
        /// </summary>
        private static Dictionary<XDGridColumnFilter.FilterType, string> _dateOrTimeFilterTypeFormat = new Dictionary<XDGridColumnFilter.FilterType, string>() {
            { XDGridColumnFilter.FilterType.Equal, "{0} = #{1}#" },
            { XDGridColumnFilter.FilterType.NotEqual, "{0} <> #{1}#" },
            { XDGridColumnFilter.FilterType.GreaterThan, "{0} > #{1}#" },
            { XDGridColumnFilter.FilterType.LessThan, "{0} < #{1}#" },
            { XDGridColumnFilter.FilterType.Between, "{0} >= #{1}# AND {0} <= #{2}#" },
            { XDGridColumnFilter.FilterType.NotBetween, "({0} < #{1}# OR {0} > #{2}#)" }
        };

        /// <summary>
        /// Chooses the template table by a column's DataType; GetFilterString skips active column
        /// filters whose type is not a key here.
        /// </summary>
        private static Dictionary<Type, Dictionary<XDGridColumnFilter.FilterType, string>> _typeFilterTypeFormat = new Dictionary<Type, Dictionary<XDGridColumnFilter.FilterType, string>>() {
            { typeof(string), _stringFilterTypeFormat },
            { typeof(int), _numericFilterTypeFormat },
            { typeof(decimal), _numericFilterTypeFormat },
            { typeof(float), _numericFilterTypeFormat },
            { typeof(long), _numericFilterTypeFormat },
            { typeof(Date), _dateOrTimeFilterTypeFormat },
            { typeof(DateTime), _dateOrTimeFilterTypeFormat },
        };

        #region Construction

        /// <summary>
        /// Chains to the protected constructor for settings and event wiring, wraps the table in a
        /// new DataView, then builds and initialises everything. Any exception is logged and
        /// printed and the widget stays as far built as it got.
        /// </summary>
        public XDctrGridPaginatedView(DataTable dt, XDctrGridView.settings settings = null, List<XDctrGridViewColumn.Settings> columns = null, bool showKeyboard = false, bool multiselection = false)
            : this(settings, columns, showKeyboard)
        {
            try {
                _dv = (dt == null ? null : new DataView(dt));
                BuildBase();
                Init();
            } catch(Exception e) {
                Log.Write(e);
                Console.WriteLine(e);
            }			
		}
		
        /// <summary>
        /// Only stores settings and wires events; no data, columns or view are built here, which
        /// the public constructor does afterwards through BuildBase and Init.
        /// </summary>
        protected XDctrGridPaginatedView(XDctrGridView.settings settings, List<XDctrGridViewColumn.Settings> columns, bool showKeyboard, bool multiselection = false)
		{
            _contentDummie.ModifyBg(Gtk.StateType.Normal, new Gdk.Color(255, 255, 255));
            _contentDummie.ShowAll();

			this.Name = "ScroolBarLarge";
			_allColumns = columns;
            _showKeyboard = showKeyboard;
			// Null settings fall back to a default settings object, so later code can read
			// _settings without null checks.
			if (settings == null) {
				_settings = new XDctrGridView.settings();
			} else {
				_settings = settings;
			}
			
			// Row activation on the tree is forwarded as RowDoubleClicked with the tree as sender.
			_tree.RowActivated += (sender, e) => {
				if (RowDoubleClicked != null) {
					RowDoubleClicked(sender, e);
				}
			};
			// F2 opens the filter popup and F3 the search popup, both centred on the parent
			// window.
			KeyReleaseEvent += GridKeyReleaseEvent;	
		}

		/// <summary>
		/// Page count is the ceiling of rows over LinesPerPage, computed in decimal so the division
		/// does not truncate: 25 rows at 10 per page gives 3 pages. A paginator with one page or
		/// none never builds its buttons and is not shown.
		/// </summary>
		protected void BuildPaginator() {
            int pages = 0;
            if (_dv != null) {
                pages = (int)Math.Ceiling((decimal)_dv.Count / _settings.LinesPerPage);
			}
            _paginator = new Paginator(pages, _settings.PagesInPaginator, PaginatorPageButtonClicked);
		}
        /// <summary>
        /// Rebuilds the visible columns from _allColumns, or from the table schema when no settings
        /// list exists. Column ids are assigned consecutively in order, so they match the ListStore
        /// column indexes that SetDataSource and FilterTree rely on.
        /// </summary>
        protected virtual void BuildColumns() {
			if (_classInitialized) {
				// On a rebuild the old columns must leave the tree first, otherwise the new ones
				// would be appended after them.
				_columns.ForEach(x => _tree.RemoveColumn(x));
			}
			_columns = new List<XDctrGridViewColumn>();

            // Without a view there are no columns at all, and the settings list is reset to empty.
            if (_dv == null) {
                _allColumns = new List<XDctrGridViewColumn.Settings>();
                return;
            }

            if (_allColumns == null) {
				_allColumns = new List<XDctrGridViewColumn.Settings>();
                // With no settings list, each table column becomes a visible column whose id
                // equals its table column index.
                for (int i = 0; i < _dv.Table.Columns.Count; i++) {
					_allColumns.Add( new XDctrGridViewColumn.Settings(_dv.Table.Columns[i].ColumnName, _dv.Table.Columns[i].DataType, true, false) {
						Caption = _dv.Table.Columns[i].Caption
					});
                    AppendColumn(i, _dv.Table.Columns[i].DataType, _allColumns[i]);
				}
            } else {
                // Ids increase only for visible columns, so hidden settings leave no gaps in the
                // store layout.
                int id = 0;
                List<XDctrGridViewColumn.Settings> toRemove = new List<XDctrGridViewColumn.Settings>();
                foreach (XDctrGridViewColumn.Settings col in _allColumns) {
                    if (_dv.Table.Columns.Contains(col.Field)) {
						// The setting's caption is written into the table column, so the copies
						// made by GetRow carry it.
						_dv.Table.Columns[col.Field].Caption = col.Caption;
                        if (col.Visible) {
                            AppendColumn(id++, _dv.Table.Columns[col.Field].DataType, col);
                        }
                        // A setting without a DataType takes it from the table column, which the
                        // filter and store code need.
                        if (col.DataType == null) {
                            col.DataType = _dv.Table.Columns[col.Field].DataType;
                        }
                    } else {
                        // Settings whose field is missing from the table are collected and removed
                        // after the loop, because removing from a list during foreach throws.
                        toRemove.Add(col);
                    }
                }
                toRemove.ForEach(x => _allColumns.Remove(x));
			}
		}

		/// <summary>
		/// Header clicks and GTK's own sorting are switched off (SortColumnId -1), so sorting only
		/// happens through the DataView via the header controls installed by
		/// BuildFilterHeaderButton.
		/// </summary>
		protected void AppendColumn(int columnId, Type originalType, XDctrGridViewColumn.Settings col) {
			XDctrGridViewColumn column = new XDctrGridViewColumn(columnId, originalType, col, _settings, this) { 
                Clickable = false, 
                SortIndicator = false ,
                SortColumnId = -1
            };

            // Resizing is allowed only when the settings permit it and the column's FixedWidth
            // equals 1.
            column.Resizable = _settings.CanResizeColumns && column.FixedWidth == 1;

            // Each renderer kind gets its own data function; any renderer not matched here is
            // drawn as text.
            if (column.Cell is CellRendererToggle || column.Cell is XDctrGridViewColumn.XDCellRendererCheckbox) {
                column.SetCellDataFunc(column.Cell, RenderColumnToggle);
            } else if (column.Cell is CellRendererPixbuf) {
                column.SetCellDataFunc(column.Cell, RenderColumnPixbuf);
            } else if (column.Cell is XDctrGridViewColumn.XDCellRendererCombo) {
                column.SetCellDataFunc(column.Cell, RenderColumnCombo);
            } else if (column.Cell is XDctrGridViewColumn.XDCellRendererComboBitwise) {
                column.SetCellDataFunc(column.Cell, RenderColumnBitwise);
            } else {
                column.SetCellDataFunc(column.Cell, RenderColumnText);
            }

            _columns.Add(column);
			_tree.AppendColumn(column);
		}			
		/// <summary>
		/// Makes the given list the new column order and appends each old setting missing from it
		/// as a hidden clone, keyed by FieldAlias or else Field. Old [A,B,C] with new [C,A] yields
		/// [C,A,B hidden]. Duplicate keys among the old settings make ToDictionary throw.
		/// </summary>
		protected void VerifyColumns(List<XDctrGridViewColumn.Settings> columns) {
            Dictionary<string, XDctrGridViewColumn.Settings> allColumns = (from x in _allColumns select x).ToDictionary(x => string.IsNullOrEmpty(x.FieldAlias) ? x.Field : x.FieldAlias, y => y.Clone());

            _allColumns = new List<XDctrGridViewColumn.Settings>();
            foreach (XDctrGridViewColumn.Settings column in columns)
            {
                string key = string.IsNullOrEmpty(column.FieldAlias) ? column.Field : column.FieldAlias;
                if (allColumns.ContainsKey(key))
                {
                    allColumns.Remove(key);
                }
                _allColumns.Add(column);
            }
            _allColumns.AddRange(allColumns.Values.Select(x => {
                x.Visible = false;
                return x;
            }));
		}	

		protected virtual void SetDataSource() {
			// One store column per visible grid column, typed by the column's DataType, except
			// bitwise combos, which store their flags as int.
			_dataSource = new ListStore((from x in _columns select x.Cell is XDctrGridViewColumn.XDCellRendererComboBitwise ? typeof(int) : x.DataType).ToArray());

			if (_dv != null) {
				// Only the current page's rows are loaded: page 2 with 10 lines reads view rows 20
				// to 29, stopping early at the end of the view.
				int @from = _paginator.Page * _settings.LinesPerPage;
				int to = @from + _settings.LinesPerPage;
				for (int i = @from; i < to && i < _dv.Count; i++) {
					System.Data.DataRow row = _dv[i].Row;
					object[] values = new object[_columns.Count];                    
					foreach (XDctrGridViewColumn col in _columns) {
						object value = row[col.Field];
						// Null and DBNull values, and columns whose DataType is null, leave the
						// cell null.
						if (value != null && value!=DBNull.Value && col.DataType != null) {
                            try {
                                if (col.Cell is XDctrGridViewColumn.XDCellRendererComboBitwise) {
                                    values[col.ColumnId] = (int)value;
                                } else if (col.DataType.Equals(typeof(bool)) && col.BoolAction != null) {
                                    // Boolean columns with a BoolAction get its result computed
                                    // from the raw value and the whole row instead of a plain
                                    // conversion.
                                    values[col.ColumnId] = col.BoolAction(value, row);
                                } else {
                                    values[col.ColumnId] = Convert.ChangeType(value, col.DataType);
                                }
                                // Skips the trailing null assignment once a value was stored.
                                continue;
                            } catch {
                                values[col.ColumnId] = null;
                                // After a failed conversion the column's DataType becomes null, so
                                // its remaining rows in this pass take the null branch without
                                // trying again.
                                col.DataType = null;
                                continue;
                            }
				        }
					    values[col.ColumnId] = null;
					}
					_dataSource.AppendValues(values);
				}
			}
		}
		/// <summary>
		/// Binds the freshly built store to the tree and connects editable columns to
		/// SetSourceCellValue for write-back. Any general filter text and search text are cleared;
		/// once initialised it also rehooks header buttons, selects the first row and raises
		/// SearchChanged or FilterChanged for whatever it cleared.
		/// </summary>
		protected void BuildModel() {
            bool changedFilter = false;
            if (_hasGeneralFilter) {
                _filterText = null;
                changedFilter = true;

                _hasGeneralFilter = false;
            }

            bool changedSearch = false;
			// The search entry is cleared directly rather than through SearchText, so
			// SearchChanged is raised only below and only after initialisation.
			if(!string.IsNullOrEmpty(_tree.SearchEntry.Text)) {
                changedSearch = true;
                _tree.SearchEntry.Text = "";
			}

			_tree.Model = _dataSource;
			if (_columns != null && _columns.Count > 0 && _columns.Count  > 0) {
				for (int i = 0; i < _columns.Count; i++) {
					if (_columns[i].CanEdit) {
                        _columns[i].SetDataSource(_dataSource, SetSourceCellValue);
					}
				}
			}
			if (_classInitialized) {
                // Header buttons are children of the tree; hooking their expose event lets
                // BuildFilterHeaderButton add the filter and sort controls when a header is next
                // drawn.
                foreach (Widget container in _tree.AllChildren) {
				    if (container != null) {
                        if (container is Button) {
                            ((Button)container).ExposeEvent += BuildFilterHeaderButton;
					    }
				    }
                }
				TreeIter iter;
                // Selecting the first row may throw for an empty or unusual model, and any failure
                // is ignored.
                try {
					if (_tree.Model.GetIterFirst(out iter)) {
						_tree.Selection.SelectIter(iter);
					}
				} catch {}

                if (changedSearch && SearchChanged != null) {
                    SearchChanged(this, new EventArgs());
                }
                if (changedFilter && FilterChanged != null) {
                    FilterChanged(this, new EventArgs());
                }
			}
		}
		/// <summary>
		/// Assembles _content from the tree plus whichever of the search bar, filter bar and
		/// paginator are present. It does not install it; ShowHideGrid does that.
		/// </summary>
		protected void BuildView() {
            _searchField = null;
			Widget searchField = null;
			if (_settings.ShowGenericSearch) {
				searchField = BuildSearchField();
			}

            _filterField = null;
            Widget filterField = null;
            if (_settings.ShowGenericFilter) {
                filterField = BuildFilterField();
            }

			// On a rebuild the tree still sits inside the ScrolledWindow of the previous box and
			// must be detached before it can be packed into a new one.
			ScrolledWindow container = _tree.Parent as ScrolledWindow;
			if (container != null) {
				container.Remove(_tree);
			}

			// Without a search bar, filter bar or visible paginator the tree itself becomes the
			// content with no wrapping box.
			if (searchField != null || filterField != null || _paginator.CanShow) {
                VBox box = new VBox(false, ViewUtils.scaleHeight(5));
				if (searchField != null) {
					box.PackStart(searchField, false, false, 0);
				}

                if (filterField != null) {
                    box.PackStart(filterField, false, false, 0);
                }

				box.PackStart(new ScrolledWindow() { Child = _tree }, true, true, 0);

                if (_paginator.CanShow) {
                    box.PackStart(_paginator, false, false, 0);
				}

				_content = box;
			} else {
				_content = _tree;
			}
		}
        private Widget BuildSearchField() {
            // Bar height is 1.2 times the header height, floored and then scaled; header height 30
            // gives 36 before scaling.
            int height = ViewUtils.scaleHeight( (int) Math.Floor(_settings.HeaderHeight * 1.2) );

			HBox box = new HBox(false, 0);
            _searchField = new Entry() { 
                HeightRequest = height 
            };
            // The entry font is the header family at header size plus two points.
            _searchField.ModifyFont(FontDescription.FromString(_settings.HeaderFontFamily + " " + (_settings.HeaderFontSize + 2).ToString()));
			// Each keystroke goes through SearchText, which raises SearchChanged and feeds the
			// cell highlight; focus moves to the tree and back to the entry.
			_searchField.Changed += (a, b) => {
				SearchText = _searchField.Text;
                _tree.GrabFocus();
                _searchField.GrabFocus();
			};
            XDctrButtonWT buttonOk = new XDctrButtonWT(ButtonType.Back) { 
                HeightRequest = height - ViewUtils.scaleHeight(4)
            };
            // The button opens the on-screen keyboard KeyboardWT over the parent window, bound to
            // the search entry.
            buttonOk.Clicked += (a) => {
                new KeyboardWT(this.GetParentWindow(), ref _searchField, false, true);
            };
            box.PackStart(new Gtk.Image("gtk-find", IconSize.Dnd) { 
                WidthRequest = height, 
                HeightRequest = height 
            }, false, false, 0);
			box.PackStart(_searchField, true, true, 0);
            box.PackStart(buttonOk, false, false, 0);
			return box;
		}

        private Widget BuildFilterField() {
            int height = ViewUtils.scaleHeight( (int) Math.Floor(_settings.HeaderHeight * 1.2) );

            HBox box = new HBox(false, 0);
            _filterField = new Entry() {
                HeightRequest = height,
            };
            _filterField.ModifyFont(FontDescription.FromString(_settings.HeaderFontFamily + " " + (_settings.HeaderFontSize + 2).ToString()));
            // Each keystroke goes through FilterText, which applies the filter after a one-second
            // delay, so fast typing collapses into few DataView updates.
            _filterField.Changed += (a, b) =>
            {
                FilterText = _filterField.Text;
            };
            XDctrButtonWT buttonOk = new XDctrButtonWT(ButtonType.Back) { 
                HeightRequest = height - ViewUtils.scaleHeight(20)
            };
            buttonOk.Clicked += (a) => {
                new KeyboardWT(this.GetParentWindow(), ref _filterField, false, true);
            };
            box.PackStart(GetIcon("filter", height, height, 0), false, false, 0);
            box.PackStart(_filterField, true, true, 0);
            box.PackStart(buttonOk, false, false, 0);
            return box;
        }
        /// <summary>
        /// Order matters: SetDataSource reads the paginator's page and the columns' ids and types,
        /// BuildModel needs the store, and BuildView needs the paginator to decide on the box.
        /// ShowHideGrid(false) then installs _content on the next main-loop turn.
        /// </summary>
        protected void BuildBase() {
            BuildPaginator();
			BuildColumns();
			SetDataSource();
			BuildModel();
			BuildView();
			ShowHideGrid(false);
		}
        /// <summary>
        /// One-time setup after the first build: selects the first row, applies styles, wires
        /// selection notification, shows everything and hooks header buttons so the filter and sort
        /// controls appear when first drawn.
        /// </summary>
        protected void Init() {
			if (!_classInitialized) {
				TreeIter iter;
                if (_tree.Model != null && _tree.Model.GetIterFirst(out iter)) {
					_tree.Selection.SelectIter(iter);
				}
				_classInitialized = true;
				SetStyleSettings();
				_tree.ModifyCursor(new Gdk.Color(0, 255, 0), new Gdk.Color(0, 0, 255));
				// Selection changes from the user reach SelectedItemChanged only while
				// _canFireSelectionChanged is set.
				_tree.Selection.Changed += (a, b) => {
                    RaiseSelectedItemChanged();
				};

				ShowAll();
                foreach (Widget container in _tree.AllChildren)
                {
                    if (container != null)
                    {
                        if (container is Button)
                        {
                            ((Button)container).ExposeEvent += BuildFilterHeaderButton;
                        }
                    }
                }
			}
		}

		/// <summary>
		/// Applies grid lines, fonts and colours from settings. The font string is family, optional
		/// " Bold ", size: family Sans, bold, 12 gives "Sans Bold 12".
		/// </summary>
		private void SetStyleSettings() {
			_tree.EnableGridLines = _settings.ShowGridLines;
			_tree.ModifyText(StateType.Normal, _settings.RowFontColor);
			_tree.ModifyFont(Pango.FontDescription.FromString(_settings.RowFontFamily + (_settings.RowFontIsBold ? " Bold " : " ") + _settings.RowFontSize.ToString()));
			// Active and Selected get the same colours, so a selected row looks the same whether
			// or not the tree has focus.
			_tree.ModifyBase(StateType.Active, _settings.SelectedRowColor);  
			_tree.ModifyBase(StateType.Selected, _settings.SelectedRowColor);
			_tree.ModifyText(StateType.Active, _settings.SelectedRowFontColor);
			_tree.ModifyText(StateType.Selected, _settings.SelectedRowFontColor);
		}
		#endregion

		#region Rendering, sorting and filtering
		#region Render
		/// <summary>
		/// Stripes rows by their last path index: odd rows take OddRowBackgroundColor and even rows
		/// BackgroundColor, with row 0 counting as even.
		/// </summary>
		private void RenderBackgroudColor(CellRenderer cellRender, TreeModel model, TreeIter iter) {
			TreePath path = model.GetPath(iter);
            if (path != null && path.Indices[path.Indices.Length - 1] % 2 != 0) {
                if (!cellRender.CellBackgroundGdk.Equals(_settings.OddRowBackgroundColor)) {
                    cellRender.CellBackgroundGdk = _settings.OddRowBackgroundColor;
                }
				
			} else {
                cellRender.CellBackgroundGdk = _settings.BackgroundColor;
			}
		}
		/// <summary>
		/// Paints the cell with HighlightCellColor when its text contains SearchText, ignoring
		/// case. It runs after RenderBackgroudColor, which resets the background on every call, so
		/// a highlight does not carry over to the next row drawn by the same renderer.
		/// </summary>
		private void RenderCellSearchHighlight(CellRendererText cellRender) {
            if (!string.IsNullOrEmpty(SearchText) && !string.IsNullOrEmpty(cellRender.Text) && StringUtils.Contains(cellRender.Text, SearchText, StringComparison.InvariantCultureIgnoreCase)) {
				if (!cellRender.CellBackgroundGdk.Equals(_settings.HighlightCellColor)) {
					cellRender.CellBackgroundGdk = _settings.HighlightCellColor;
				}
			}          
        }
		/// <summary>
		/// Formats without row context; TreeIter.Zero makes the next overload skip the row
		/// Formatter.
		/// </summary>
		private string RenderCellValueFormat(object value, XDctrGridViewColumn column) {
            return RenderCellValueFormat(value, column, TreeIter.Zero);
        }
        /// <summary>
        /// With a row, a column Formatter wins and receives a detached copy of the row from GetRow;
        /// otherwise Format is used as a composite spec, so Format "N2" turns 1234.5 into
        /// "1,234.50" in an English culture. A null value or column gives null text.
        /// </summary>
        private string RenderCellValueFormat(object value, XDctrGridViewColumn column, TreeIter iter) {
            if (value != null && column != null) {
                if (TreeIter.Zero.Equals(iter)) {
                    if (string.IsNullOrEmpty(column.Format)) {
                        return value.ToString();
                    } else {
                        return string.Format("{0:" + column.Format + "}", value);
                    }
				} else {
                    if (column.Formatter != null) {
                        return column.Formatter(GetRow(iter), column);
                    }
                    if (string.IsNullOrEmpty(column.Format)) {
                        return value.ToString();
                    } else {
                        return string.Format("{0:" + column.Format + "}", value);
                    }
				}
			}
			return null;
		}
		/// <summary>
		/// Reads the cell from the store column given by ColumnId, which BuildColumns keeps equal
		/// to the store index.
		/// </summary>
		private object RenderColumnValue(XDctrGridViewColumn column, TreeModel model, TreeIter iter) {
			if (column != null) {
				return model.GetValue(iter, column.ColumnId);
			}
			return null;
		}        
        private void RenderColumnText(Gtk.TreeViewColumn column, CellRenderer cell, TreeModel model, TreeIter iter) {
            RenderBackgroudColor(cell, model, iter);

            XDctrGridViewColumn _column = column as XDctrGridViewColumn;
            object value = RenderColumnValue(_column, model, iter);
            CellRendererText cellText = (CellRendererText)cell;
            cellText.Text = RenderCellValueFormat(value, _column, iter);

			RenderCellSearchHighlight(cellText);
		}
		/// <summary>
		/// A value reads as checked when its text parses as a bool, such as "True". A plain toggle
		/// shows an inconsistent state for null or unparseable values, while the custom checkbox
		/// shows unchecked.
		/// </summary>
		private void RenderColumnToggle(Gtk.TreeViewColumn column, CellRenderer cell, TreeModel model, TreeIter iter) {
            RenderBackgroudColor(cell, model, iter);

            XDctrGridViewColumn _column = column as XDctrGridViewColumn;
			object value = RenderColumnValue(_column, model, iter);

            if (cell is CellRendererToggle) {
                CellRendererToggle cellToggle = (CellRendererToggle)cell;
			
			    if (value != null) {
                    bool isActive;
                    if (bool.TryParse(value.ToString(), out isActive)) {
                        cellToggle.Inconsistent = false;
			            cellToggle.Active = isActive;
                    } else {
                        cellToggle.Inconsistent = true;
                    }
				} else {
                    cellToggle.Inconsistent = true;
				}
            } else if (cell is XDctrGridViewColumn.XDCellRendererCheckbox) {
                XDctrGridViewColumn.XDCellRendererCheckbox cellCheckbox = (XDctrGridViewColumn.XDCellRendererCheckbox)cell;

                bool isActive;
                if (value != null && bool.TryParse(value.ToString(), out isActive)) {
                    cellCheckbox.Active = isActive;
                } else {
                    cellCheckbox.Active = false;
                }
            }
		}
		/// <summary>
		/// Accepts a Pixbuf, a Gtk.Image, or a System.Drawing.Bitmap converted through an in-memory
		/// PNG; anything else or a failed conversion shows no image.
		/// </summary>
		private void RenderColumnPixbuf(Gtk.TreeViewColumn column, CellRenderer cell, TreeModel model, TreeIter iter) {
            RenderBackgroudColor(cell, model, iter);
			
			XDctrGridViewColumn _column = column as XDctrGridViewColumn;
            CellRendererPixbuf cellPixbuf = (CellRendererPixbuf)cell;

			object value = RenderColumnValue(_column, model, iter);
			if (value != null) {
				if (value is Gdk.Pixbuf) {
					cellPixbuf.Pixbuf = (Gdk.Pixbuf)value;
                } else if (value is Gtk.Image) {
                    cellPixbuf.Pixbuf = ((Gtk.Image)value).Pixbuf;
                } else if (value is System.Drawing.Bitmap) {
                    try {
                        using (MemoryStream ms = new MemoryStream()) {
                            ((System.Drawing.Bitmap)value).Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                            ms.Seek(0, SeekOrigin.Begin);
                            cellPixbuf.Pixbuf = new Gdk.Pixbuf(ms);
                        }
                    } catch {
                        cellPixbuf.Pixbuf = null;
                    }
                } else {
					cellPixbuf.Pixbuf = null;
				}
				// Images are scaled to RowHeight while keeping their aspect ratio in integer
				// arithmetic: a 64x32 image with RowHeight 24 becomes 48x24.
				if (cellPixbuf.Pixbuf != null && cellPixbuf.Pixbuf.Height != _settings.RowHeight) {
					cellPixbuf.Pixbuf = cellPixbuf.Pixbuf.ScaleSimple(cellPixbuf.Pixbuf.Width * _settings.RowHeight / cellPixbuf.Pixbuf.Height, _settings.RowHeight, InterpType.Bilinear);
				}
			} else {
				cellPixbuf.Pixbuf = null;
			}
		}
		/// <summary>
		/// The stored key is looked up in SourceValues and its display value is formatted; a null
		/// or unknown key leaves the cell empty.
		/// </summary>
		private void RenderColumnCombo(Gtk.TreeViewColumn column, CellRenderer cell, TreeModel model, TreeIter iter) {
            RenderBackgroudColor(cell, model, iter);

            XDctrGridViewColumn _column = column as XDctrGridViewColumn;			
			object value = RenderColumnValue(_column, model, iter);

            CellRendererText cellText = (CellRendererText)cell;
            cellText.Text = (value != null && _column.SourceValues.ContainsKey(value) ? RenderCellValueFormat(_column.SourceValues[value], _column, iter) : null);

			RenderCellSearchHighlight(cellText);
		}
		/// <summary>
		/// Treats the stored int as flags and joins, with ";", the display value of every
		/// SourceValues key whose bits are all set. Value 5 with 1→A, 2→B, 4→C gives "A;C"; a key
		/// of 0 matches every value. Cast failures leave the text empty.
		/// </summary>
		private void RenderColumnBitwise(Gtk.TreeViewColumn column, CellRenderer cell, TreeModel model, TreeIter iter) {
            RenderBackgroudColor(cell, model, iter);

            XDctrGridViewColumn _column = column as XDctrGridViewColumn;
            object value = RenderColumnValue(_column, model, iter);
			
			CellRendererText cellText = (CellRendererText)cell;
			cellText.Text = String.Empty;

			if (value != null) {
				try {
					int viewValue = (int)value;
					cellText.Text = string.Join(";", from x in _column.SourceValues where (!string.IsNullOrEmpty(x.Value)) && (viewValue & (int)x.Key) == (int)x.Key select x.Value);
					RenderCellSearchHighlight(cellText);
				} catch {}
            }
		}		
		/// <summary>
		/// Unhooks itself so it runs once per hook. It finds the grid column whose header widget is
		/// the label inside the button's HBox and, when that HBox still has exactly two children,
		/// adds the filter and sort controls allowed by the settings and the column type.
		/// </summary>
		private void BuildFilterHeaderButton(object sender, ExposeEventArgs args) {
			if (sender != null && sender is Button) {
                Button sectionButton = (Button)sender;
                sectionButton.ExposeEvent -= BuildFilterHeaderButton;

                if (sectionButton.Child != null && sectionButton.Child is HBox) {
                    HBox sectionContainer = (HBox)sectionButton.Child;
                    if (sectionContainer.Children != null && sectionContainer.Children.Count() > 1 && sectionContainer.Children[0] is Gtk.Alignment) {
                        Widget label = ((Gtk.Alignment)sectionContainer.Children[0]).Child;
                        if (label != null && label is Label) {
                            XDctrGridViewColumn cell = _columns.FirstOrDefault(x => x.Widget == label);
                            if (cell != null) {
                                cell.UnsetFilterAndSortHeader();
                                if (sectionContainer.Children.Count() == 2) {
                                    // Filtering needs CanFilter and a DataType in _canFilterTypes;
                                    // columns failing that can still get a sort control alone when
                                    // CanSort is set.
                                    if (_settings.CanFilter && _canFilterTypes.Contains(cell.DataType)) {
                                        if (_settings.CanSort) {
                                            cell.SetFilterAndSortHeader(sectionContainer, Filter_Clicked, Sort_Clicked);
                                        } else {
                                            cell.SetFilterHeader(sectionContainer, Filter_Clicked);
                                        }
                                    } else if (_settings.CanSort) {
                                        cell.SetSortHeader(sectionContainer, Sort_Clicked);
                                    }
                                }
                            }
                        }
                    }
                }
            }
		}
		#endregion

		#region Sort
        /// <summary>
        /// Compares two rows by the column showing a sort indicator or, failing that, the cursor's
        /// column, using the values' string forms with null treated as an empty string.
        /// </summary>
        private int SortFunc(TreeModel model, TreeIter tia, TreeIter tib) {
			string valA = null;
			string valB = null;

            XDctrGridViewColumn column = _columns.FirstOrDefault(x => x.SortIndicator);
            if (column == null) {
                TreePath path;
                TreeViewColumn _column;
                _tree.GetCursor(out path, out _column);
                column = (XDctrGridViewColumn)_column;
            }

            object objA = model.GetValue(tia, column.ColumnId);
            object objB = model.GetValue(tib, column.ColumnId);

			if (objA != null) {
				valA = objA.ToString();
			}
			if (objB != null) {
				valB = objB.ToString();
			}

			if (valA == null) {
				valA = string.Empty;
			}
			if (valB == null) {
				valB = string.Empty;
			}		
			return Compare(valA, valB);
		}
        /// <summary>
        /// Compares as numbers when both trimmed strings parse as doubles, otherwise as strings:
        /// "10" against "9" sorts after it numerically, while "abc" against "5" falls back to the
        /// string order.
        /// </summary>
        protected int Compare(string valA, string valB) {
            valA = valA.Trim();
            valB = valB.Trim();

            double a;
            bool isNumA = StringUtils.TryGetDouble(valA, out a);
            double b;
            bool isNumB = StringUtils.TryGetDouble(valB, out b);

            if (isNumA & isNumB) {
                return a.CompareTo(b);
            } else {
                return string.Compare(valA, valB);
            }
        }
		#endregion
        #region Filter
        /// <summary>
        /// A row passes when it contains _filterText, ignoring case, in at least one
        /// keyboard-filterable column and every column filter's Evaluate accepts its value. With no
        /// general filter, hasGeneral starts true, so only the column filters decide.
        /// </summary>
        private bool FilterTree(TreeModel model, TreeIter iter) {
            if (_hasGeneralFilter || _hasColumnFilter) {
                bool hasGeneral = !_hasGeneralFilter;
                bool hasColumn = true;

                for (int i = 0; i < _columns.Count; i++) {
                    // The loop index serves as both store column and _columns position, which
                    // holds because BuildColumns numbers visible columns consecutively.
                    object value = model.GetValue(iter, i);
                    if (_hasGeneralFilter && !hasGeneral && _canFilterWithKeyboard.Contains(_columns[i].DataType)) {
                        hasGeneral |= value != null && value.ToString().IndexOf(_filterText, StringComparison.InvariantCultureIgnoreCase) >= 0;
                    }
                    hasColumn &= _columns[i].Filter.Evaluate(value);
                    // Stops at the first column filter that rejects the row, since the result is
                    // already false.
                    if (!hasColumn) {
                        break;
                    }
                }

                return hasGeneral && hasColumn;
            }
            return true;
        }
        #endregion
		#endregion

		#region Public properties
        public XDctrGridView.settings Settings { get { return _settings; } }

        public List<XDctrGridViewColumn> Columns { get { return _columns; } }

		/// <summary>
		/// Getter returns the selected row's index in the underlying DataTable, not in the page or
		/// the view, or -1 when nothing is selected. Setter ignores an unchanged value; otherwise
		/// it clears the selection with events suppressed, selects the row (switching page if
		/// needed) and raises SelectedItemChanged once, even when the index is out of range and
		/// nothing ends up selected.
		/// </summary>
		public int SelectedIndex {
			get {
                TreeIter iter;
                if (_tree.Selection.GetSelected(out iter)) {
                    return GetRowDataTableIndex(iter);
				}
                return -1;
			}
			set {
                int _value = -1;
				TreeIter iter;
				if (_tree.Selection.GetSelected(out iter)) {
                    _value = GetRowDataTableIndex(iter);
				}
                if (value != _value) {
                    _canFireSelectionChanged = false;
                    _tree.Selection.UnselectAll();
                    if (value > -1) {
                        if (_dv != null && _dv.Table.Rows.Count > value) {
                            SetRowDataTableIndex(value);
                        } else if (_list != null && _list.Count > value) {
                            SetRowDataTableIndex(value);
                        }
                    }
                    _canFireSelectionChanged = true;
                    RaiseSelectedItemChanged();
                }
			}
		}
		
        /// <summary>
        /// Getter returns a one-row copy built by GetRow, so editing it does not touch the grid's
        /// table. Setter locates the row by reference in the bound table, so it must be a row of
        /// that table; a copy from the getter is not found and leaves nothing selected.
        /// </summary>
        public DataRow SelectedItem {
			get {
				TreeIter iter;
                if (_tree.Selection.GetSelected(out iter)) {
					return GetRow(iter);
				}
				return null;
			}
			set {
                DataRow _value = SelectedItem;
                if (value != _value) {
                    _canFireSelectionChanged = false;
                    _tree.Selection.UnselectAll();
                    if (value != null && _dv != null) {
                        SetRow(value);
                    }
                    _canFireSelectionChanged = true;
                    RaiseSelectedItemChanged();
                }
			}			
		}
        /// <summary>
        /// The long condition holds unless both old and new values are null or empty, so switching
        /// between null and "" does nothing. The general filter is active only when CanFilter is
        /// set and the text is non-empty, and it is applied after the one-second delay.
        /// </summary>
        public string FilterText {
            get { return _filterText; }
            set {
                if (_filterText != value) {
                    if ((!string.IsNullOrEmpty(_filterText) && string.IsNullOrEmpty(value)) || (string.IsNullOrEmpty(_filterText) && !string.IsNullOrEmpty(value)) || (!string.IsNullOrEmpty(_filterText) && !string.IsNullOrEmpty(value))) {
                        _filterText = value;
                        _hasGeneralFilter = _settings.CanFilter && !string.IsNullOrEmpty(_filterText);
                        SetSortAndFilter(true);
                    } 
                }
            }
        }
		/// <summary>
		/// Null is stored as "", and changes between null and "" are ignored. In this class the
		/// text is read only by RenderCellSearchHighlight, so it highlights matching cells rather
		/// than hiding rows.
		/// </summary>
		public string SearchText {
			get { return _tree.SearchEntry.Text; }
			set {
                string __value = (value == null ? "" : value);
                if (_tree.SearchEntry.Text != __value) {
                    if ((!string.IsNullOrEmpty(_tree.SearchEntry.Text) && string.IsNullOrEmpty(__value)) || (string.IsNullOrEmpty(_tree.SearchEntry.Text) && !string.IsNullOrEmpty(__value)) || (!string.IsNullOrEmpty(_tree.SearchEntry.Text) && !string.IsNullOrEmpty(__value))) {
                        _tree.SearchEntry.Text = __value;
                        if (SearchChanged != null) {
                            SearchChanged(this, new EventArgs());
                        }
                    }
                }
			}
		}
		#endregion

        #region Public methods
        /// <summary>
        /// Deferred to the GTK main loop so the focus change and the scroll to the selected row run
        /// after pending events.
        /// </summary>
        public void GrabFocus() {
			Gtk.Application.Invoke( delegate {
				_tree.GrabFocus();
				ScrollToSelectedRow();
			});
		}
		/// <summary>
		/// A new table replaces the view; a column list alone reconfigures the current view.
		/// VerifyColumns runs before BuildBase because BuildColumns reads _allColumns. With both
		/// arguments null nothing happens and SourceChanged is not raised.
		/// </summary>
		public void SetSource(DataTable dt = null, List<XDctrGridViewColumn.Settings> columns = null) {
            if (dt != null) {
                _dv = new DataView(dt);
                if (columns != null) {
                    VerifyColumns(columns);
                }

                BuildBase();
                if (SourceChanged != null) {
                    SourceChanged(this, new EventArgs());
                }
            } else if (columns != null) {
                VerifyColumns(columns);
                BuildBase();
                if (SourceChanged != null) {
                    SourceChanged(this, new EventArgs());
                }
            }			
		}
		/// <summary>
		/// Null keeps the current settings but still reapplies them to columns, model and styles.
		/// The paginator and store are not rebuilt here, and BuildModel clears any general filter
		/// and search text.
		/// </summary>
		public void SetSettings(XDctrGridView.settings settings) {
			if (settings != null) {
				_settings = settings;
			}
			_columns.ForEach(x => x.SetSettings(_settings));
			
            BuildModel();
			SetStyleSettings();
		}

		/// <summary>
		/// Moves the vertical scroll by step, clamped to the adjustment's range: value 10, lower 0
		/// and step -30 end at 0.
		/// </summary>
		public void Scroll(int step) {
			if (_tree.Vadjustment.Value + step < _tree.Vadjustment.Lower) {
				if (_tree.Vadjustment.Value != _tree.Vadjustment.Lower) {
					_tree.Vadjustment.Value = _tree.Vadjustment.Lower;
				}
			} else if (_tree.Vadjustment.Value + step > _tree.Vadjustment.Upper) {
				if (_tree.Vadjustment.Value != _tree.Vadjustment.Upper) {
					_tree.Vadjustment.Value = _tree.Vadjustment.Upper;
				}
			} else {
				_tree.Vadjustment.Value += step;
			}	
		}
        /// <summary>
        /// Opens a modal popup only when there is no inline search bar: the erase button clears the
        /// search, the find button or Enter applies the input, and Escape closes. Closing returns
        /// focus to the tree.
        /// </summary>
        public void ShowSearch(WindowPosition position = WindowPosition.Mouse, bool withFrame=false) {
			if (!_settings.ShowGenericSearch) {
				Gtk.Window window = new Gtk.Window(Gtk.WindowType.Toplevel) { 
					TransientFor = this.GetParentWindow(), 
					Decorated = false,
					WindowPosition = position,
					Modal = true,
					TypeHint = WindowTypeHint.Dialog,
                    HeightRequest = (_settings.HeaderHeight > 37 ? _settings.HeaderHeight : 37),
                    BorderWidth = 0
				};
                // Height is at least 37; the input width scales with it as 180*h/37 in integer
                // math, so h 50 gives 243 before scaling.
                int heightWindowAndSubmit = (_settings.HeaderHeight > 37 ? _settings.HeaderHeight : 37);
				HBox box = new HBox();
				Button clean = new Button(GetIcon("erase", heightWindowAndSubmit - 10, heightWindowAndSubmit - 10, 0)) { CanFocus = false, WidthRequest = heightWindowAndSubmit, HeightRequest = heightWindowAndSubmit, BorderWidth = 0 };
				clean.Clicked += (a, b) => {
					SearchText = null;
					window.Destroy();
				};
				box.PackStart(clean, false, false, 0);
				
                EntryXD input = new EntryXD() { 
                    Text = SearchText, 
                    Format = EntryXD.FormatType.Text, 
                    WidthRequest = ViewUtils.scale((180 * heightWindowAndSubmit / 37)), 
                    HeightRequest = ViewUtils.scaleHeight(heightWindowAndSubmit - 2) 
                };
                input.ModifyFont(FontDescription.FromString(_settings.HeaderFontFamily + (_settings.HeaderFontIsBold ? " Bold " : " ") + _settings.HeaderFontSize.ToString()));
				box.PackStart(input, true, true, 0);
				EventBox eb = new Gtk.EventBox();
				eb.Child = GetIcon("find", heightWindowAndSubmit - 10, heightWindowAndSubmit - 10, 0);
				eb.ModifyBg(Gtk.StateType.Normal, _settings.SelectedRowColor);
				eb.ModifyBg(Gtk.StateType.Selected, _settings.SelectedRowColor);
				eb.ModifyBg(Gtk.StateType.Active, _settings.SelectedRowColor);
                Button submit = new Button(eb) { CanFocus=false, WidthRequest = heightWindowAndSubmit, HeightRequest = heightWindowAndSubmit , BorderWidth = 0};
				submit.Clicked += (a, b) => {
					SearchText = input.Text;
					window.Destroy();
				};
				box.PackStart(submit, false, false, 0);

				window.KeyReleaseEvent += (sender, args) => {
                    if (args.Event.Key == Gdk.Key.Return) {
						submit.Click();
                    } else if (args.Event.Key == Gdk.Key.Escape) {
                        window.Destroy();
                    }
				};
				// With _showKeyboard set, focusing the input opens the on-screen keyboard, whose
				// Enter key submits the popup.
				input.FocusGrabbed += (a, b) => {
                    if (_showKeyboard) {
                        new KeyboardWT(window, ref input, true).OnEnterKeyPress += delegate {
                            submit.Click();
                        };
                    }
					
				};
                window.Add(box);
                window.Destroyed += (a, b) => {
                    _tree.GrabFocus();
                };
                if (withFrame) {
                    window.HeightRequest = -1;
                    window.ShowWithBackground(7);
                } else {
                    window.ShowAll();
				}
				input.GrabFocus();
			}
		}

        /// <summary>
        /// Same popup for the general filter, shown only when filtering is allowed and there is no
        /// inline filter bar. Its height uses the scaled header height with a floor of 37, and on
        /// close GrabFocus refocuses the tree and scrolls to the selection.
        /// </summary>
        public void ShowFilter(WindowPosition position = WindowPosition.Mouse, bool withFrame = false)
        {
            if (_settings.CanFilter && !_settings.ShowGenericFilter) {
                int heightWindowAndSubmit = ViewUtils.scaleHeight(_settings.HeaderHeight) > 37 ? ViewUtils.scaleHeight(_settings.HeaderHeight) : 37;
                Gtk.Window window = new Gtk.Window(Gtk.WindowType.Toplevel)
                {
                    TransientFor = this.GetParentWindow(),
                    Decorated = false,
                    WindowPosition = position,
                    Modal = true,
                    TypeHint = WindowTypeHint.Dialog,
                    HeightRequest = heightWindowAndSubmit,
                    BorderWidth = 0
                };
                
                HBox box = new HBox();
                Button clean = new Button(GetIcon("erase", heightWindowAndSubmit - 10, heightWindowAndSubmit - 10, 0)) { CanFocus = false, WidthRequest = heightWindowAndSubmit, HeightRequest = heightWindowAndSubmit, BorderWidth = 0 };
                clean.Clicked += (a, b) => {
                    FilterText = null;
                    window.Destroy();
                };
                box.PackStart(clean, false, false, 0);

                EntryXD input = new EntryXD()
                {
                    Text = FilterText,
                    Format = EntryXD.FormatType.Text,
                    WidthRequest = ViewUtils.scale((180 * heightWindowAndSubmit / 37)),
                    HeightRequest = ViewUtils.scaleHeight(heightWindowAndSubmit - 2)
                };
                input.ModifyFont(FontDescription.FromString(_settings.HeaderFontFamily + (_settings.HeaderFontIsBold ? " Bold " : " ") + _settings.HeaderFontSize.ToString()));
                box.PackStart(input, true, true, 0);

                Button submit = new Button(GetIcon("filter", heightWindowAndSubmit - 10, heightWindowAndSubmit - 10, 0)) { CanFocus = false, WidthRequest = heightWindowAndSubmit, HeightRequest = heightWindowAndSubmit, BorderWidth = 0 };
                submit.Clicked += (a, b) => {
                    FilterText = input.Text;
                    window.Destroy();
                };
                box.PackStart(submit, false, false, 0);

                window.KeyReleaseEvent += (sender, args) => {
                    if (args.Event.Key == Gdk.Key.Return) {
                        submit.Click();
                    } else if (args.Event.Key == Gdk.Key.Escape) {
                        window.Destroy();
                    }
                };
                input.FocusGrabbed += (a, b) => {
                    if (_showKeyboard) {
                        new KeyboardWT(window, ref input, true).OnEnterKeyPress += delegate {
                            submit.Click();
                        };
                    }
                };
                window.Add(box);
                window.Destroyed += (a, b) => {
                    GrabFocus();
                };

                if (withFrame) {
                    window.HeightRequest = -1;
                    window.ShowWithBackground(7);
                } else {
                    window.ShowAll();
                }
                input.GrabFocus();
            }
        }
		/// <summary>
		/// Prepares clones of all column settings, hidden ones included, copying the current width,
		/// saved width and alignment from the live visible column with the same key, then opens the
		/// configuration dialog. The local _columns shadows the field, and this._columns is the
		/// live grid.
		/// </summary>
		public void ShowColumnsConfig(List<XDctrGridViewColumn.Settings> gridDefaultViewColumns, List<XDctrGridViewColumn.Settings> gridDefaultPrintColumns, List<XDctrGridViewColumn.Settings> gridPrintColumns, Action<List<XDctrGridViewColumn.Settings>, List<XDctrGridViewColumn.Settings>> SaveColumnsConfig) {
			List<XDctrGridViewColumn.Settings> _columns = null;

			if (gridDefaultViewColumns != null) {
				_columns = new List<XDctrGridViewColumn.Settings>();
                var d1 = (from x in gridDefaultViewColumns select x).ToDictionary(x => string.IsNullOrEmpty(x.FieldAlias) ? x.Field : x.FieldAlias, y => y);
				var d2 = (from x in this._columns select x).ToDictionary(x => x.GridField, y => y);
				foreach (XDctrGridViewColumn.Settings settings_column in _allColumns) {
					XDctrGridViewColumn.Settings column = settings_column.Clone();
					string columnKey = (string.IsNullOrEmpty(column.FieldAlias) ? column.Field : column.FieldAlias);
					if (d2.ContainsKey(columnKey)) {
						column.FixedWidth = d2[columnKey].Width;
						column.SavedFixedWidth = d2[columnKey].SavedFixedWidth;
						// Xalign 1 maps to right, 0.5 to center and any other value to left.
						column.HorizontalAlignment = d2[columnKey].Cell.Xalign == 1 ? XDctrGridViewColumn.HAlignment.right : (d2[columnKey].Cell.Xalign == 0.5 ? XDctrGridViewColumn.HAlignment.center : XDctrGridViewColumn.HAlignment.left);
					}

					_columns.Add(column);
				}
			}
            
            // The dialog receives ShowHideGrid as a callback, which lets it hide and restore the
            // grid.
            XDctrGridView.XDctrGridColumnsConfigView gridColumnConfig = new XDctrGridView.XDctrGridColumnsConfigView(this.GetParentWindow(), gridDefaultViewColumns, _columns, gridDefaultPrintColumns, gridPrintColumns, SaveColumnsConfig, ShowHideGrid, _showKeyboard, false);
		}

        /// <summary>
        /// Hides the grid behind the placeholder while the action runs; the content reappears on a
        /// later main-loop turn because ShowHideGrid defers the add.
        /// </summary>
        public void UseGridHideShow(Action action) {
			ShowHideGrid(true);
			action();
			ShowHideGrid(false);
		}

        /// <summary>
        /// If the search entry is not visible yet, focus is deferred to its first expose through a
        /// one-shot handler.
        /// </summary>
        public void SetFocusOnSearchField() {
            if (_searchField != null) {
                if (_searchField.Visible) {
                    _searchField.GrabFocus();
                } else {
                    _searchField.ExposeEvent += SetFocusInWidgetOnExposed;
                }
            }            
        }

        public void SetFocusOnFilterField() {
            if (_filterField != null) {
                if (_filterField.Visible) {
                    _filterField.GrabFocus();
                } else {
                    _filterField.ExposeEvent += SetFocusInWidgetOnExposed;
                }
            }
        }
		#endregion

		#region Protected methods
        /// <summary>
        /// Position of the row within the current page store; a flat ListStore path has a single
        /// index.
        /// </summary>
        private int GetRowViewIndex(TreeIter iter) {
            TreePath path = _dataSource.GetPath(iter);
            if (path != null) {
                return path.Indices[0];
            }
            return -1;
        }
        /// <summary>
        /// Adds the page offset: store row 3 on page 2 with 10 lines per page is view index 23.
        /// </summary>
        private int GetRowDataViewIndex(TreeIter iter) {
            int _viewIndex = GetRowViewIndex(iter);
            if (_viewIndex >= 0) {
                return _viewIndex + (_paginator.Page * _settings.LinesPerPage);
            }
            return -1;
        }
        /// <summary>
        /// Maps the view index to its DataRow and returns that row's position in the table; in a
        /// sorted view, view row 23 may be table row 5.
        /// </summary>
        private int GetRowDataTableIndex(TreeIter iter) {
            int _dataRowIndex = GetRowDataViewIndex(iter);
            if (_dataRowIndex >= 0) {
                return _dv.Table.Rows.IndexOf(_dv[_dataRowIndex].Row);
            }
            return -1;
        }
        /// <summary>
        /// Returns the selected data as a single row in a detached table: a cloned schema with the
        /// row imported, or, for an object list, columns built from property descriptors with
        /// captions from the settings. Alias columns are then added, and any exception yields null.
        /// </summary>
        private DataRow GetRow(TreeIter iter) {
            try
            {
                DataTable table;

                int _dataRowIndex = GetRowDataTableIndex(iter);
                if (_dataRowIndex >= 0) {
                    if (_dv != null) {
                        table = _dv.Table.Clone();
                        table.ImportRow(_dv.Table.Rows[_dataRowIndex]);
                    } else if (_list != null) {
                        table = new DataTable();
                        PropertyDescriptorCollection props = TypeDescriptor.GetProperties(_listType);
						for (int i = 0; i < props.Count; i++) {
                            string caption = props[i].Name;
                            XDctrGridViewColumn.Settings column = _allColumns.FirstOrDefault(x => x.Field == caption);
                            if (column != null) {
                                caption = column.Caption;
                            }
                            table.Columns.Add(new DataColumn(props[i].Name, props[i].PropertyType) { 
                                Caption = caption
                            });
						}
						object[] values = new object[props.Count];
						object obj = _list[_dataRowIndex];
						for (int i = 0; i < values.Length; i++) {
							values[i] = props[i].GetValue(obj);
						}
						table.Rows.Add(values);
					} else {
						return null;
					}

                    SetAliasExtraColumns(table);
                    return table.Rows[0];
				}
			} catch {}
			return null;
		}
		
        /// <summary>
        /// Switches to the page holding a view index: index 23 at 10 lines is (23-3)/10 = page 2.
        /// An out-of-range index goes to page 0, and the store is rebuilt only when the page
        /// actually changes.
        /// </summary>
        protected void SetViewPageOfDataViewSelectedRow(int index) {
            if (_dv != null) {
                int page = 0;
                if (index >= 0 && index < _dv.Count) {
                    page = (index - (index % _settings.LinesPerPage)) / _settings.LinesPerPage;
                }
                if (_paginator.Page != page) {
                    _paginator.Page = page;
                    SetDataSource();
                    _tree.Model = _dataSource;
                }
            }
        }
        /// <summary>
        /// Selects the store row at the given position within the current page, using a path string
        /// such as "3".
        /// </summary>
        protected bool SetRowViewIndex(int index) {
            TreeIter iter;
            _dataSource.GetIterFromString(out iter, index.ToString());
            _tree.Selection.SelectIter(iter);

            return true;
        }
        /// <summary>
        /// Switches to the page holding the view index, then selects it relative to that page: 23
        /// on page 2 becomes store row 3. It returns false when the index still lies before the
        /// current page start, for example when the paginator cannot change page.
        /// </summary>
        protected bool SetRowDataViewIndex(int index) {
            if (index >= 0) {
                SetViewPageOfDataViewSelectedRow(index);
                int fromIndex = _paginator.Page * _settings.LinesPerPage;
                if (index >= fromIndex) {
                    index -= fromIndex;
                    return SetRowViewIndex(index);
                }
            }
            return false;
        }
        /// <summary>
        /// Translates a table index into the view index by a linear search; a row hidden by the
        /// filter gives -1 and the method returns false.
        /// </summary>
        protected bool SetRowDataTableIndex(int index) {
            if (index >= 0 && _dv != null) {
                index = IndexOf(_dv, _dv.Table.Rows[index]);
                if (index >= 0) {
                    return SetRowDataViewIndex(index);
                }
			}
			return false;
		}
        /// <summary>
        /// The row must belong to _dv.Table; any other row gives index -1 and nothing is selected.
        /// </summary>
        protected bool SetRow(DataRow row) {
            return SetRowDataTableIndex( _dv.Table.Rows.IndexOf(row) );
        }
        protected bool SetRow(object row) {
            if (row != null) {
                if (_dv != null && row is DataRow) {
                    return SetRow((DataRow)row);
                } else if (_list != null && _list.Contains(row)) {
                    return SetRowDataTableIndex(_list.IndexOf(row));
                }
            }
            return false;
        }

        /// <summary>
        /// Scrolling is queued on the main loop so it happens after the model and selection changes
        /// made just before.
        /// </summary>
        protected void ScrollViewToSelectedRow() {
            Gtk.Application.Invoke(delegate {
                ScrollToSelectedRow();
            });
        }

        /// <summary>
        /// Scrolls so the selected row sits at the top and moves the cursor to the first column
        /// without starting an edit.
        /// </summary>
        private void ScrollToSelectedRow() {
            TreeIter iter;
            if (_tree.Columns != null && _tree.Columns.Count() > 0 && _tree.Selection.GetSelected(out iter)) {
                TreePath path = _tree.Model.GetPath(iter);
                _tree.ScrollToCell(path, _tree.Columns[0], true, 0f, 0f);
                _tree.SetCursor(path, _tree.Columns[0], false);
            }
        }
		#endregion

        #region Private methods

        private void GridKeyReleaseEvent(object sender, KeyReleaseEventArgs args) {
            if (args.Event.Key == Gdk.Key.F2) {
                ShowFilter(Gtk.WindowPosition.CenterOnParent, true);
            } else if (args.Event.Key == Gdk.Key.F3) {
                ShowSearch(Gtk.WindowPosition.CenterOnParent, true);
            }
        }

        /// <summary>Asks the column's filter and applies it.</summary>
        private void Filter_Clicked(XDctrGridViewColumn column)
        {
            column.Filter.ShowFilterDialog(this.GetParentWindow(), (condition, filter1, filter2) => SetFilterClicked(column, condition, filter1, filter2));
        }

        private void Sort_Clicked(XDctrGridViewColumn column) {
            // SetSortValue receives the highest SortIndex among all columns; when it returns
            // false, the sort flag is recomputed from whether any column still sorts. The change
            // is applied at once, without delay.
            if (column.Sort.SetSortValue(_columns.Max(x => x.Sort.SortIndex))) {
                _hasColumnSort = true;
            } else {
                _hasColumnSort = _columns.FirstOrDefault(x => x.Sort.IsActive) != null;
            }
            SetSortAndFilter();
        }
        private void SetFilterClicked(XDctrGridViewColumn column, XDGridColumnFilter.FilterType condition = XDGridColumnFilter.FilterType.None, object filter1 = null, object filter2 = null) {
            // Column filter changes set the flag directly or recompute it from the remaining
            // active filters, then apply at once.
            if (column.Filter.SetFilterValues(condition, filter1, filter2)) {
                _hasColumnFilter = true;
            } else {
                _hasColumnFilter = _columns.FirstOrDefault(x => x.Filter.IsActive) != null;
            }
            SetSortAndFilter();
        }
        /// <summary>
        /// Applies the current filter and sort to the DataView and rebuilds the page. With
        /// withDelay, a background worker waits one second and then runs the pass on the GTK main
        /// loop, where widgets may be touched; the busy flag is set before the wait, so requests
        /// made meanwhile queue only one extra pass.
        /// </summary>
        private void SetSortAndFilter(bool withDelay = false) {
            if (_dv == null) {
                return;
            }
            if (_isSortingOrFiltering) {
                _hasToSetSortAndFilter = true;
                return;
            }

            _isSortingOrFiltering = true;
            Action action = () => {
                _hasToSetSortAndFilter = false;
                bool hasFilterChanged = false;

                try {
                    string filter = GetFilterString();
                    // Unchanged strings skip everything below, so the selection and page stay as
                    // they are.
                    if (filter != _oldViewFilter) {
                        _oldViewFilter = filter;
                        hasFilterChanged = true;
                    }

                    bool hasSortChanged = false;
                    string sort = GetSortString();
                    if (sort != _oldViewSort) {
                        _oldViewSort = sort;
                        hasSortChanged = true;
                    }

                    if (hasFilterChanged || hasSortChanged) {
                        int dataTableIndex = -1;
                        TreeIter iter;
                        // The selection is remembered by DataTable index because view and page
                        // positions change with the new filter and sort.
                        if (_tree.Selection.GetSelected(out iter)) {
                            dataTableIndex = GetRowDataTableIndex(iter);
                        }

                        _tree.Selection.UnselectAll();
                        _dv.RowFilter = filter;
                        _dv.Sort = sort;
                        // The page count follows the filtered row count: 7 matching rows at 5 per
                        // page gives 2 pages.
                        _paginator.Pages = (int)Math.Ceiling((decimal)_dv.Count / _settings.LinesPerPage);
                        
                        int page = 0;
                        if (dataTableIndex > -1) {
                            int dataViewIndex = IndexOf(_dv, _dv.Table.Rows[dataTableIndex]);
                            if (dataViewIndex >= 0 && dataViewIndex < _dv.Count) {
                                // Lands on the page holding the previously selected row: view
                                // index 17 at 5 per page is page 3.
                                page = (dataViewIndex - (dataViewIndex % _settings.LinesPerPage)) / _settings.LinesPerPage;
                            }
                        }
                        _paginator.Page = page;
                        SetDataSource();
                        _tree.Model = _dataSource;

                        // Falls back to the first row of the page when nothing was selected or the
                        // old row is now filtered out.
                        if (dataTableIndex < 0 || !SetRowDataTableIndex(dataTableIndex)) {
                            SetRowViewIndex(0);
                        }
                        ScrollViewToSelectedRow();
                    }
                } catch (Exception) {
                }

                // The busy flag is reset even after an exception, so later requests are not
                // blocked. FilterChanged is raised only by a pass that is not followed by a queued
                // rerun.
                _isSortingOrFiltering = false;
                if (_hasToSetSortAndFilter) {
                    _hasToSetSortAndFilter = false;
                    SetSortAndFilter(withDelay);
                } else if (hasFilterChanged && FilterChanged != null) {
                    FilterChanged(this, new EventArgs());
                }
            };

            if (withDelay) {
                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork += delegate {
                    Thread.Sleep(1000);
                    Gtk.Application.Invoke( delegate {
                        action();
                    });
                };
                worker.RunWorkerAsync();
            } else {
                action();
            }
        }

        /// <summary>
        /// Builds the RowFilter expression: the general text becomes an OR of Contains clauses over
        /// all visible columns, and each active column filter of a known type is ANDed to it.
        /// Returns null when there is no condition, which clears the view filter when applied.
        /// </summary>
        private string GetFilterString() {
            List<string> ws = new List<string>();
            if (_settings.CanFilter) {
                if (_hasGeneralFilter) {
                    List<string> ws1 = new List<string>();
                    foreach (XDctrGridViewColumn column in _columns) {
                        string format = _stringFilterTypeFormat[XDGridColumnFilter.FilterType.Contains];
                        // Columns whose filter does not offer Contains get their value converted
                        // to string, so "{0} LIKE '%{1}%'" becomes "CONVERT({0}, System.String)
                        // LIKE '%{1}%'" and numbers can be matched as text.
                        if (!column.Filter.FilterConditions.Exists(x => XDGridColumnFilter.FilterType.Contains.Equals(x.Key))) {
                            format = format.Replace("{0}", "CONVERT({0}, System.String)");
                        }
                        // Quotes in the text are doubled: with a Qty column lacking Contains,
                        // "o'k" yields "CONVERT(Qty, System.String) LIKE '%o''k%'".
                        ws1.Add(string.Format(format, column.GridField, _filterText.Replace("'", "''")));
                    }
                    if (ws1.Count > 0) {
                        ws.Add("(" + string.Join(" OR ", ws1) + ")");
                    }
                }
                if (_hasColumnFilter) {
                    foreach (XDctrGridViewColumn column in _columns) {
                        if (column.Filter.IsActive && _typeFilterTypeFormat.ContainsKey(column.DataType)) {
                            ws.Add(string.Format(_typeFilterTypeFormat[column.DataType][column.Filter.FilterCondition], column.GridField, EscapeFilterValue(column.Filter.Filter1), EscapeFilterValue(column.Filter.Filter2)));
                        }
                    }
                }
            }
            if (ws.Count > 0) {
                return string.Join(" AND ", ws);
            }
            return null;
        }
        /// <summary>
        /// Doubles single quotes in string operands so they stay inside the quoted literal;
        /// non-string operands are passed unchanged for string.Format.
        /// </summary>
        private static object EscapeFilterValue(object value) {
            string text = value as string;
            return text != null ? text.Replace("'", "''") : value;
        }
        /// <summary>
        /// Joins, with commas, each actively sorting column's Field and SortOrder name, ordered by
        /// SortIndex so earlier-chosen keys sort first; returns null when nothing sorts.
        /// </summary>
        private string GetSortString() {
            List<string> ws = new List<string>();
            if (_settings.CanSort && _hasColumnSort)
            {
                foreach (XDctrGridViewColumn column in _columns.OrderBy(x => x.Sort.SortIndex))
                {
                    if (column.Sort.IsActive)
                    {
                        ws.Add(column.Field + " " + column.Sort.SortOrder.ToString());
                    }
                }
            }
            if (ws.Count > 0)
            {
                return string.Join(", ", ws);
            }
            return null;
        }
        /// <summary>
        /// The click comes from the inner Button, whose parent PageButton knows the page number;
        /// the new page is loaded and its first row selected.
        /// </summary>
        private void PaginatorPageButtonClicked(object sender, EventArgs e) {
            if (sender != null && sender is Widget) {
                Widget w = (Widget)sender;
                if (w.Parent != null && w.Parent is PageButton) {
                    PageButton pageButton = (PageButton)w.Parent;
                    _paginator.Page = pageButton.Page;
                    this.SetDataSource();
                    _tree.Model = _dataSource;
                    SetRowViewIndex(0);
                }
            }
        }

        #region Manipulate edit/save act methods
        /// <summary>
        /// One-shot handler: detaches itself, then focuses the widget once it is drawn.
        /// </summary>
        private void SetFocusInWidgetOnExposed(object o, ExposeEventArgs args) {
            if (o != null && o is Widget) {
                Widget w = (Widget)o;
                w.ExposeEvent -= SetFocusInWidgetOnExposed;
                w.GrabFocus();
            }
        }

        /// <summary>
        /// Writes an edited value into the DataTable row behind the store row; enum columns take
        /// ints as they are, other values are converted to the column type. It returns the column
        /// type on success and null when any argument is missing or any step fails.
        /// </summary>
        protected virtual Type SetSourceCellValue(XDctrGridViewColumn column, TreeIter iter, object value) {
            try {
                if (_dv != null && _dataSource != null && column != null && value != null) {
                    int index = GetRowDataTableIndex(iter);
                    if (index > -1) {
                        if (column.DataType.IsEnum && value is int) {
                            _dv.Table.Rows[index][column.Field] = value;
                        } else {
                            _dv.Table.Rows[index][column.Field] = Convert.ChangeType(value, column.DataType);
                        }
                        return column.DataType;
                    }
                }
            } catch {}
            return null;
        }

        /// <summary>
        /// Adds a column for each alias not yet present whose field exists, typed by the setting's
        /// DataType or else the field's type, and copies the field's values into it: Field Price
        /// with alias Cost adds Cost with the same values.
        /// </summary>
        protected void SetAliasExtraColumns(DataTable dataTable) {
            foreach (XDctrGridViewColumn.Settings c in _allColumns) {
                if (!string.IsNullOrEmpty(c.FieldAlias) && !dataTable.Columns.Contains(c.FieldAlias) && dataTable.Columns.Contains(c.Field)) {
                    dataTable.Columns.Add(new DataColumn(c.FieldAlias, (c.DataType != null ? c.DataType : dataTable.Columns[c.Field].DataType)) {
                        Caption = c.Caption
                    });
                    foreach (DataRow r in dataTable.Rows) {
                        r[c.FieldAlias] = r[c.Field];
                    }
                }
            }
        }
        #endregion
        /// <summary>
        /// Hiding swaps the placeholder in immediately. Showing removes the current child at once
        /// but adds _content on a later main-loop turn, so between those moments the window has no
        /// child.
        /// </summary>
        protected void ShowHideGrid(bool hide) {
			if (hide) {
				if (base.Child!=_contentDummie) {
					if (Child != null) {
						Remove(base.Child);
					}
					Add(_contentDummie);
				}
			} else {
				if (base.Child!=_content) {
					if (base.Child != null) {
						Remove(base.Child);
					}
					Gtk.Application.Invoke( delegate {
						Add(_content);
						ShowAll();
					});
				} else {
					Gtk.Application.Invoke( delegate {
						ShowAll();
					});
				}
            }
		}
        
		/// <summary>
		/// Raises SelectedItemChanged unless a programmatic selection change has suppressed it.
		/// </summary>
		protected void RaiseSelectedItemChanged() {
			if (_canFireSelectionChanged && SelectedItemChanged != null) {
                SelectedItemChanged(this, new EventArgs());
			}			
        }
        #endregion

        #region Private static Methods
        /// <summary>
        /// Linear search for the row's position in the view; returns -1 when the row is not in the
        /// table or is filtered out of the view.
        /// </summary>
        private static int IndexOf(DataView dv, DataRow dr) {
            int index = -1;
            if (dv != null && dr != null && dv.Table.Rows.IndexOf(dr) >= 0) {
                for (int i = 0; i < dv.Count; i++) {
                    if (dr.Equals(dv[i].Row)) {
                        index = i;
                        break;
                    }
                }
            }
            return index;
        }
        private static HashSet<T> MergeHashSet<T>(HashSet<T> list1, HashSet<T> list2) {
            HashSet<T> merged = new HashSet<T>();
            foreach (T item in list1) {
                merged.Add(item);
            }
            foreach (T item in list2) {
                merged.Add(item);
            }
            return merged;
        }
        /// <summary>
        /// Wraps the icon in an image whose width request adds widthOffSet to the icon width.
        /// </summary>
        private static Gtk.Image GetIcon(string imageName, int width, int height, int widthOffSet, bool isStyle=false) {
            Gtk.Image i = new Gtk.Image(GetIcon(imageName,width,height,isStyle)) { WidthRequest = width + widthOffSet };
            return i;
        }
        /// <summary>
        /// Loads "&lt;name&gt;.png" from the style or controls folder at the requested size;
        /// otherwise takes the embedded "32x32.&lt;name&gt;.png" resource and scales it. When the
        /// resource lookup yields null, null is returned.
        /// </summary>
        public static Gdk.Pixbuf GetIcon(string imageName, int width = 25, int height = 25, bool isStyle = false)
        {
            Gdk.Pixbuf pixBuf;
            string pathImage = (isStyle ? Constant.PathStyle : Constant.PathImageControls) + imageName + ".png";
            if (File.Exists(pathImage)) {
                pixBuf = new Gdk.Pixbuf(pathImage, width, height);
            } else {
                pixBuf = ResourceManagerUtil.GetPixbuf(("32x32." + imageName + ".png"));
                if (pixBuf != null) {
                    pixBuf = pixBuf.ScaleSimple(width, height, Gdk.InterpType.Bilinear);
                }
            }
            return pixBuf;
        }
        #endregion

        #region Private classes
        /// <summary>
        /// Page strip: spacers on both sides centre an optional left arrow, a window of page
        /// buttons, an optional right arrow and a "current/total" label. It is built only for more
        /// than one page; otherwise CanShow stays false and Page ignores changes.
        /// </summary>
        private class Paginator : HBox {
            public Paginator(int pages, int paginatorPages, EventHandler PageButtonClicked) {
                _pages = pages;
                _paginatorPages = paginatorPages;
                if (_pages > 1) {
                    Build(PageButtonClicked);
                }
            }

            public bool CanShow { get; private set; }

            private int _page;
            /// <summary>
            /// Index of the slice of pages the buttons currently show; slice k covers pages
            /// k*_paginatorPages onward.
            /// </summary>
            private int _paginator;
            public int Page {
                get { return _page; } 
                // Example with 10 buttons and 30 pages: page 23 shows label "24/30" and moves the
                // buttons to slice 2, covering pages 20 to 29 labelled 21 to 30.
                set { 
                    if (CanShow && _page != value) {
                        _page = value;
                        _actual.Text = (_page + 1).ToString() + "/" + _pages.ToString();

                        int _firstPageInSliceOfArrangements = (_page % _paginatorPages);
                        int _currentSliceOfPages = (_page - _firstPageInSliceOfArrangements) / _paginatorPages;
                        if (_paginator != _currentSliceOfPages) {
                            _paginator = _currentSliceOfPages;
                            RefreshPaginator();
                        }

                        ShowAll();
                    }
                } 
            }

            private int _pages = 1;
            /// <summary>
            /// Updates the label and button numbers; the number of buttons and arrows stays as
            /// built by the constructor, and a paginator built hidden does not appear.
            /// </summary>
            public int Pages {
                set {
                    if (_pages != value) {
                        _pages = value;
                        if (CanShow) {
                            _actual.Text = (_page + 1).ToString() + "/" + _pages.ToString();
                            RefreshPaginator();
                        }
                    }
                }
            }

            private int _paginatorPages = 10;
            private Label _actual;
            private PageButton[] _pagesButtons;

            /// <summary>
            /// Creates min(_pages, _paginatorPages) buttons, with arrows only when there are more
            /// pages than buttons.
            /// </summary>
            private void Build(EventHandler PageButtonClicked) {
                CanShow = true;
                
                PackStart(new Dummie(), true, true, 0);

                if (_pages > _paginatorPages) {
                    Button leftButton = new Button(new Gtk.Arrow(ArrowType.Left, ShadowType.None)) { WidthRequest = ViewUtils.scale(40), HeightRequest = ViewUtils.scaleHeight(45) };
                    leftButton.Clicked += LeftButtonClicked;
                    PackStart(leftButton, false, false, 0);
                }

                _pagesButtons = new PageButton[(_pages > _paginatorPages ? _paginatorPages : _pages)];
                for (int i = 0; i < _pagesButtons.Length; i++) { 
                    _pagesButtons[i] = new PageButton((i < _pages ? i : -1), PageButtonClicked);
                    PackStart(_pagesButtons[i], false, false, 0);
                }

                if (_pages > _paginatorPages) {
                    Button rightButton = new Button(new Gtk.Arrow(ArrowType.Right, ShadowType.None)) { WidthRequest = ViewUtils.scale(40), HeightRequest = ViewUtils.scaleHeight(45) };
                    rightButton.Clicked += RightButtonClicked;
                    PackStart(rightButton, false, false, 0);
                }

                PackStart(new Dummie(), true, true, 0);

                _actual = new Label() { Text = (_page + 1).ToString() + "/" + _pages.ToString(), Justify = Justification.Center, WidthRequest = ViewUtils.scale(40), HeightRequest = ViewUtils.scaleHeight(40) };
                EventBox eventBox = new EventBox() { Child = _actual };
                eventBox.ModifyBg(StateType.Normal, new Gdk.Color(255, 255, 255));

                VBox box = new VBox();
                box.PackStart(eventBox, false, false, 10);

                PackStart(box, false, false, 0);
            }

            /// <summary>
            /// The arrows move only the slice of visible buttons; the current page stays until a
            /// button is clicked.
            /// </summary>
            private void LeftButtonClicked(object sender, EventArgs e) {
                if (_paginator > 0) {
                    _paginator--;
                    RefreshPaginator();
                }
            }
            private void RightButtonClicked(object sender, EventArgs e) {
                // Bound is the last slice index: 25 pages at 10 per slice gives (25-4)/10 = 2, and
                // 20 pages gives (20-9)/10 = 1.
                if (_paginator < (_pages - ((_pages - 1) % _paginatorPages)) / _paginatorPages) {
                    _paginator++;
                    RefreshPaginator();
                }
            }
            /// <summary>
            /// Button i shows page slice*_paginatorPages + i and is emptied past the last page:
            /// with 25 pages, slice 2 shows pages 20 to 24 and empties the other five.
            /// </summary>
            private void RefreshPaginator() {
                if (CanShow) {
                    for (int i = 0; i < _pagesButtons.Length; i++) {
                        int _page = (_paginator * _paginatorPages) + i;
                        _pagesButtons[i].Page = (_page < _pages ? _page : -1);
                    }
                }
            }
        }
        /// <summary>
        /// Fixed-size slot holding one button labelled with the one-based page number; page -1
        /// removes the button and leaves an empty slot, so the strip keeps its width.
        /// </summary>
        private class PageButton : BinContainer {
            public PageButton(int page = -1, EventHandler Clicked = null) {
                WidthRequest = ViewUtils.scale(50);
                HeightRequest = ViewUtils.scaleHeight(50);
                Page = page;
                if (Clicked != null) {
                    _button.Clicked += Clicked;
                }
            }

            private int _page = -1;
            public int Page {
                get { return _page; } 
                set {
                    _page = value;
                    if (_page > -1) {
                        _button.Label = (_page + 1).ToString();
                        if (Child == null) {
                            Add(_button);
                        } else if (Child != _button) {
                            Remove(Child);
                            Add(_button);
                        }
                        Child = _button;
                    } else if (Child != null) {
                        Remove(Child);
                    }
                    ShowAll();
                }
            }
        
            private Button _button = new Button();
        }
        #endregion
    }
}
