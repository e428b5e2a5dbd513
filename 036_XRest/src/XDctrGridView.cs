/*
 * A Gtk grid control that shows a DataTable, or an object list held in dqa, in a TreeView. It
 * supports filtering, sorting, search highlighting, multi-selection checks, master-detail rows and
 * per-column summaries. BuildBase rebuilds everything in order: columns from settings, a ListStore
 * or TreeStore filled from the source, a filter model and a sort model over it, the surrounding
 * view, then the master-detail index. Store row i stays aligned with source row i. Lookups map a
 * view iter down through the sort and filter layers to the store, then to the source row.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Utils;
using Gtk;
using System.Linq;
using Gdk;
using System.Data;
using System.ComponentModel;
using Pango;
using static RalnoRa.Utils.Localization;
using System.Collections;
using Action = System.Action;
namespace XRest
{
    /// <summary>
    /// Classe da grid customizada, em treeview, para o gtk.
    /// </summary>

    public partial class XDctrGridView : ScrolledWindow
    {
        #region Vars
        //semãos para pesquisa e filtros
        private Entry _searchField;
        /// <summary>
        /// Entry of the generic filter bar, set by BuildFilterField and null when ShowGenericFilter
        /// is off. _searchField plays the same part for the search bar.
        /// </summary>
        private Entry _filterField;
        /// <summary>
        /// General filter text. FilterTree keeps a row only when some keyboard-filterable column
        /// contains it, ignoring case.
        /// </summary>
        private string _filterText;
        /// <summary>
        /// True only while Refilter runs, so the sort model's RowsReordered handler does not scroll
        /// to the selection partway through.
        /// </summary>
        private bool _isFiltering;
        /// <summary>
        /// These two flags tell FilterTree which tests to apply. With both false, every row is
        /// visible without any check.
        /// </summary>
        private bool _hasGeneralFilter;
        private bool _hasColumnFilter;
        //opções de constante
        private bool _showKeyboard;
        //summary
        private bool _summaryShowned;
        /// <summary>
        /// One-row table under the tree with one cell per visible column, built by BuildView when
        /// any column has summaries.
        /// </summary>
        private Gtk.Table _summary;
        /// <summary>
        /// Summary cell widget for each ColumnId. Header expose handlers set each cell's width to
        /// its column's width so the summary row lines up.
        /// </summary>
        private Dictionary<int, Widget> _summaries = new Dictionary<int, Widget>();
        /// <summary>
        /// Largest number of summaries on a single column, which is also the number of rows the
        /// Summary property returns.
        /// </summary>
        private int _columnMaxSummaries;
        //multiselecção
        protected bool _multiSelection;
        /// <summary>
        /// Set while code changes checks or the header state, so the handlers those changes trigger
        /// do not recount or rewrite rows in the middle of it.
        /// </summary>
        protected bool _multiSelectionChangingByCode;
        #endregion Vars

        #region Events
        /// <summary>
        /// Raised when the tree's RowActivated fires, as wired in the constructor.
        /// </summary>
        public event EventHandler RowDoubleClicked;
        /// <summary>
        /// Raised through RaiseSelectedItemChanged, which stays silent while
        /// _canFireSelectionChanged is false.
        /// </summary>
        public event EventHandler SelectedItemChanged;

        /// <summary>
        /// Unlike the two events above, these are public delegate fields, so callers can also
        /// replace or invoke them directly.
        /// </summary>
        public EventHandler SelectedItemsChanged;
        public EventHandler VisibleDataChanged;
        public EventHandler SourceChanged;
        public EventHandler SearchChanged;
        public EventHandler FilterChanged;
        #endregion Events

        #region Properties
        public settings Settings
        {
            get { return _settings; }
        }

        /// <summary>
        /// Visible columns only, in display order. Entry i has ColumnId i, which is also the store
        /// column it reads.
        /// </summary>
        public List<XDctrGridViewColumn> Columns
        {
            get { return _columns; }
        }

        /// <summary>
        /// Index of the selected row in the source, whatever the sort or filter order, or -1 when
        /// nothing is selected.
        /// </summary>
        public int SelectedIndex
        {
            get
            {
                TreeIter iter;
                if (_tree.Selection.GetSelected(out iter))
                    return GetRowIndex(iter);
                return -1;
            }
            // Setting a different index clears the selection and selects the new row with
            // selection events held back, then raises SelectedItemChanged once. A negative or
            // out-of-range index only clears the selection: 5 with three rows leaves nothing
            // selected but still raises the event.
            set
            {
                int valor = -1;
                TreeIter iter;

                if (_tree.Selection.GetSelected(out iter))
                    valor = GetRowIndex(iter);

                if (value != valor)
                {
                    _canFireSelectionChanged = false;
                    _tree.Selection.UnselectAll();
                    if (value > -1)
                    {
                        if (_dt != null && _dt.Rows.Count > value)
                            SetRowIndex(value);
                        else if (dqa != null && dqa.Count > value)
                            SetRowIndex(value);
                    }
                    _canFireSelectionChanged = true;
                    RaiseSelectedItemChanged();
                }
            }
        }
        /// <summary>
        /// The getter returns a copy of the selected row inside a new one-row table built by
        /// GetRow. Changing that copy does not change _dt.
        /// </summary>
        public DataRow SelectedItem
        {
            get
            {
                TreeIter iter;
                if (_tree.Selection.GetSelected(out iter))
                    return GetRow(iter);
                return null;
            }
            // The setter finds the row with _dt.Rows.IndexOf, so only rows that belong to _dt can
            // be selected. Any other row, null included, leaves the selection empty. As in
            // SelectedIndex, selection events are held back and one event is raised at the end.
            set
            {
                DataRow valor = SelectedItem;
                if (value != valor)
                {
                    _canFireSelectionChanged = false;
                    _tree.Selection.UnselectAll();
                    if (value != null)
                    {
                        if (_dt != null && _dt.Rows.IndexOf(value) >= 0)
                            SetRowIndex(_dt.Rows.IndexOf(value));
                    }
                    _canFireSelectionChanged = true;
                    RaiseSelectedItemChanged();
                }
            }
        }

        /// <summary>
        /// Checked rows of a multi-selection grid as a new table, in store order. Returns null when
        /// the grid is not in multi-selection mode.
        /// </summary>
        public DataTable SelectedItems
        {
            get
            {
                if (_multiSelection)
                {
                    DataTable returnValue = null;
                    // The source indexes of the rows whose check (store column 0) is on.
                    List<int> checkedRows = new List<int>();
                    TreeIter iter;
                    if (_dataSource != null && _dataSource.GetIterFirst(out iter))
                    {
                        do
                        {
                            object o = _dataSource.GetValue(iter, 0);
                            if (o is bool && (bool)o)
                                checkedRows.Add(_dataSource.GetPath(iter).Indices[0]);
                        } while (_dataSource.IterNext(ref iter));
                    }

                    // With a DataTable, the schema is cloned and each checked row imported. With
                    // an object list, the table's columns are the properties of _listType,
                    // captioned from the matching column settings, with one row per checked
                    // object.
                    if (_dt != null)
                    {
                        returnValue = _dt.Clone();
                        foreach (int index in checkedRows)
                            returnValue.ImportRow(_dt.Rows[index]);
                    }
                    else if (dqa != null && _listType != null)
                    {
                        returnValue = new DataTable() { TableName = _settings.Title };
                        PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(_listType);

                        for (int i = 0; i < properties.Count; i++)
                        {
                            string caption = properties[i].Name;
                            XDctrGridViewColumn.Settings col = _allColumns.FirstOrDefault((x) => x.Field == caption);
                            if (col != null)
                                caption = col.Caption;

                            returnValue.Columns.Add(new DataColumn(properties[i].Name, properties[i].PropertyType) { Caption = caption });
                        }

                        foreach (int index in checkedRows)
                        {
                            object[] line = new object[properties.Count];
                            for (int i = 0; i < line.Length; i++)
                                line[i] = properties[i].GetValue(dqa[index]);
                            returnValue.Rows.Add(line);
                        }
                    }
                    // Copies field columns under their alias names so callers can read values by
                    // either key.
                    SetAliasExtraColumns(returnValue);
                    return returnValue;
                }

                return null;
            }
        }

        /// <summary>
        /// The rows the tree shows, in view order, with one column per visible grid column named by
        /// its GridField. Values come from the store, so they are the converted cell values rather
        /// than the source's. A tree with no rows, or any error, gives null.
        /// </summary>
        public DataTable VisibleData
        {
            get
            {
                try
                {
                    TreeIter iter;

                    if (_tree.Model.GetIterFirst(out iter))
                    {
                        DataTable returnValue = new DataTable() { TableName = _settings.Title };

                        foreach (XDctrGridViewColumn col in _columns)
                        {
                            returnValue.Columns.Add(new DataColumn(col.GridField, col.OriginalDataType) { Caption = col.Caption });
                        }

                        AnalizeVisibleRowsOrNodes(iter, (actualIter) => returnValue.Rows.Add((from cc in _columns select _dataSource.GetValue(GetDataSourceIterByViewIter(actualIter), cc.ColumnId)).ToArray()));
                        return returnValue;
                    }
                }
                catch { }
                return null;
            }
        }

        /// <summary>
        /// Unlike VisibleData, this returns whole source rows with every field, not only the
        /// visible columns, for the rows the tree shows in view order. Alias columns are added at
        /// the end.
        /// </summary>
        public DataTable VisibleRows
        {
            get
            {
                try
                {
                    TreeIter iter;

                    if (_tree.Model.GetIterFirst(out iter))
                    {
                        DataTable returnValue = null;

                        if (_dt != null)
                        {
                            returnValue = _dt.Clone();
                            // GetRowIndex maps each view iter to its source index, so filtering
                            // and sorting choose and order the rows without changing which source
                            // row is copied.
                            AnalizeVisibleRowsOrNodes(iter, (actualIter) => returnValue.ImportRow(_dt.Rows[GetRowIndex(actualIter)]));
                        }
                        else if (dqa != null && _listType != null)
                        {
                            returnValue = new DataTable() { TableName = _settings.Title };
                            PropertyDescriptorCollection props = TypeDescriptor.GetProperties(_listType);

                            for (int i = 0; i < props.Count; i++)
                            {
                                string caption = props[i].Name;
                                XDctrGridViewColumn.Settings col = _allColumns.FirstOrDefault((x) => x.Field == caption);
                                if (col != null)
                                    caption = col.Caption;

                                returnValue.Columns.Add(new DataColumn(props[i].Name, props[i].PropertyType) { Caption = caption });
                            }

                            AnalizeVisibleRowsOrNodes(iter, (actualIter) =>
                            {
                                object[] line = new object[props.Count];
                                object o = dqa[GetRowIndex(actualIter)];
                                for (int i = 0; i < line.Length; i++)
                                    line[i] = props[i].GetValue(o);
                                returnValue.Rows.Add(line);
                            });
                        }

                        SetAliasExtraColumns(returnValue);

                        return returnValue;
                    }
                }
                catch { }

                return null;
            }
        }

        public bool HasVisibleRows
        {
            get
            {
                TreeIter iter;
                return _tree.Model.GetIterFirst(out iter);
            }
        }

        /// <summary>
        /// A master-detail grid uses a TreeStore, shows expanders, and maps nested paths to flat
        /// row indexes.
        /// </summary>
        public bool HasMasterDetail
        {
            get
            {
                return _masterDetail != null;
            }
        }

        /// <summary>
        /// Same shape as VisibleData, but every value is the text the cell shows, produced through
        /// the column's Formatter or Format.
        /// </summary>
        public DataTable VisibleDataFormatted
        {
            get
            {
                try
                {
                    TreeIter iter;

                    if (_tree.Model.GetIterFirst(out iter))
                    {
                        DataTable returnValue = new DataTable() { TableName = _settings.Title };

                        foreach (XDctrGridViewColumn col in _columns)
                        {
                            returnValue.Columns.Add(new DataColumn(col.GridField, typeof(string)) { Caption = col.Caption });
                        }

                        AnalizeVisibleRowsOrNodes(iter, (actualIter) => returnValue.Rows.Add((from cc in _columns select RenderCellValueFormat(_dataSource.GetValue(GetDataSourceIterByViewIter(actualIter), cc.ColumnId), cc, actualIter)).ToArray()));
                        return returnValue;
                    }
                }
                catch { }
                return null;
            }
        }

        /// <summary>
        /// One row per summary slot and one string column per visible column. Cell [j, i] holds the
        /// j-th summary of column i as its label, a colon, a space and the label text. A none entry
        /// still takes its slot but stays empty, so a column with {none, sum} fills only row 1.
        /// Returns null when no column has summaries.
        /// </summary>
        public DataTable Summary
        {
            get
            {
                if (_columnMaxSummaries > 0)
                {
                    DataTable returnValue = new DataTable();
                    foreach (XDctrGridViewColumn col in _columns)
                        returnValue.Columns.Add(new DataColumn(col.GridField, typeof(string)) { Caption = col.Caption });

                    for (int i = 0; i < _columnMaxSummaries; i++)
                        returnValue.Rows.Add(returnValue.NewRow());

                    for (int i = 0; i < _columns.Count; i++)
                    {
                        int j = 0;

                        foreach (KeyValuePair<XDctrGridViewColumn.Summary, Label> kvSummary in _columns[i].Summaries)
                        {
                            if (kvSummary.Key != XDctrGridViewColumn.Summary.none)
                            {
                                string summaryTypeLabel = "";
                                if (XDctrGridViewColumn.SummaryLabels.ContainsKey(kvSummary.Key))
                                    summaryTypeLabel = XDctrGridViewColumn.SummaryLabels[kvSummary.Key] + ": ";

                                returnValue.Rows[j][returnValue.Columns[i].ColumnName] = summaryTypeLabel + kvSummary.Value.Text;
                            }
                            j++;
                        }
                    }
                    return returnValue;
                }
                return null;
            }
        }
        
        public string FilterText
        {
            get
            {
                return _filterText;
            }
            // The long test is true whenever the old and new values are not both empty. Switching
            // between null and "" changes nothing, while "ab" to "" clears the filter. With
            // filtering off the text is stored but never applied. FilterChanged is raised either
            // way.
            set
            {
                if (_filterText != value)
                {
                    if ((!string.IsNullOrEmpty(_filterText) && string.IsNullOrEmpty(value)) || ((string.IsNullOrEmpty(_filterText) && !string.IsNullOrEmpty(value)) || (!string.IsNullOrEmpty(_filterText) && !string.IsNullOrEmpty(value))))
                    {
                        _filterText = value;
                        if (_settings.CanFilter)
                        {
                            _hasGeneralFilter = !string.IsNullOrEmpty(_filterText);
                            Refilter();
                            // After refiltering, the selected row, if still visible, is scrolled
                            // into view.
                            TreeIter iter;

                            if (_tree.Selection.GetSelected(out iter))
                                _tree.ScrollToCell(_tree.Model.GetPath(iter), null, true, 0, 0);
                        }
                        else
                        {
                            _hasGeneralFilter = false;
                        }

                        FilterChanging();
                    }
                }
            }
        }
        
        /// <summary>
        /// The text lives in the tree's SearchEntry, and a null value is stored as "". Cells
        /// containing it are painted with the highlight colour when drawn.
        /// </summary>
        public string SearchText
        {
            get
            {
                return _tree.SearchEntry.Text;
            }
            set
            {
                string newValue = value == null ? "" : value;
                if (_tree.SearchEntry.Text != newValue)
                {
                    // Same not-both-empty test as FilterText. SearchChanged is raised only when
                    // the text really changes.
                    if ((!string.IsNullOrEmpty(_tree.SearchEntry.Text) && string.IsNullOrEmpty(newValue)) || ((string.IsNullOrEmpty(_tree.SearchEntry.Text) && !string.IsNullOrEmpty(newValue)) || (!string.IsNullOrEmpty(_tree.SearchEntry.Text) && !string.IsNullOrEmpty(newValue))))
                    {
                        _tree.SearchEntry.Text = newValue;
                        if (SearchChanged != null)
                            SearchChanged(this, new EventArgs());
                    }
                }
            }
        }
        #endregion Properties

        #region Constructors
        /// <summary>
        /// Constructor para criar uma grid a partir de uma datatable.
        /// </summary>
        /// <param name="dt">Origem os dados.</param>
        /// <param name="settings">Configurações da grid.</param>
        /// <param name="columns">Colunas da grid.</param>
        /// <param name="showKeyboard">Mostrar o teclado caso opte pela opção.</param>
        /// <param name="multiselection">Flag para multiselecção.</param>
        public XDctrGridView(DataTable dt, settings settings = null, List<XDctrGridViewColumn.Settings> columns = null, bool showKeyboard = false, bool multiselection = false) : this(settings, columns, showKeyboard, multiselection)
        {
            // The protected constructor has already set _settings, _allColumns and the flags
            // BuildBase needs. Any exception during the build is logged and written to the
            // console, and the grid may then be only partly built.
            try
            {
                _dt = dt;
                BuildBase();
                Init();
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                Console.WriteLine(ex);
            }
        }
        #endregion Constructors

        #region Render Functions

        /// <summary>
        /// Blank white box that ShowHideGrid(true) puts in place of the content while the grid is
        /// hidden.
        /// </summary>
        private Widget _contentDummie = new EventBox();
        /// <summary>
        /// A single TreeView reused across rebuilds. Its SearchEntry holds SearchText. GTK treats a
        /// true result of SearchEqualFunc as "no match", so the built-in type-ahead search never
        /// moves to a row.
        /// </summary>
        protected TreeViewXD _tree = new TreeViewXD()
        {
            RulesHint = true,
            SearchEntry = new Entry(),
            SearchEqualFunc = (model, column, key, iter) => true
        };

        /// <summary>
        /// Alternates row colour by the last index of the row's path, its position among its
        /// siblings. In a master-detail tree, children alternate on their own: path 2:1 counts as
        /// odd. This must run before RenderCellSearchHighlight, which only ever sets the highlight
        /// and relies on this step to reset it.
        /// </summary>
        private void RenderBackgroudColor(CellRenderer cellRender, TreeModel model, TreeIter iter)
        {
            TreePath path = model.GetPath(iter);
            if (path.Indices[path.Indices.Length - 1] % 2 != 0)
            {
                if (!cellRender.CellBackgroundGdk.Equals(_settings.OddRowBackgroundColor))
                    cellRender.CellBackgroundGdk = _settings.OddRowBackgroundColor;
            }
            else
                cellRender.CellBackgroundGdk = _settings.BackgroundColor;
        }

        /// <summary>
        /// Paints the highlight colour on a cell whose text contains SearchText, using an
        /// invariant, case-insensitive comparison. Empty search text or an empty cell is left
        /// alone.
        /// </summary>
        private void RenderCellSearchHighlight(CellRendererText cellRender)
        {
            if (!string.IsNullOrEmpty(SearchText))
            {
                if (!string.IsNullOrEmpty(cellRender.Text))
                {
                    if (StringUtils.Contains(cellRender.Text, SearchText, StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (!cellRender.CellBackgroundGdk.Equals(_settings.HighlightCellColor))
                        {
                            cellRender.CellBackgroundGdk = _settings.HighlightCellColor;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// ColumnId is both the column's id and its store column index, so one index reads the
        /// value through any model layer.
        /// </summary>
        private object RenderColumnValue(XDctrGridViewColumn column, TreeModel model, TreeIter iter)
        {
            if (column != null)
                return model.GetValue(iter, column.ColumnId);
            return null;
        }

        /// <summary>
        /// Formats without a row context, as summaries do, so a column's Formatter, which needs a
        /// DataRow, is never called for them.
        /// </summary>
        private string RenderCellValueFormat(object value, XDctrGridViewColumn column)
        {
            return RenderCellValueFormat(value, column, TreeIter.Zero);
        }

        private string RenderCellValueFormat(object value, XDctrGridViewColumn column, TreeIter iter)
        {
            // A null value or column gives null. With a row, the column's Formatter gets the full
            // source row from GetRow and takes precedence. Otherwise Format goes into a composite
            // format: Format "0.00" and 3.456 give "{0:0.00}" and "3.46". Without Format, ToString
            // is used.
            if (value != null && column != null)
            {
                if (TreeIter.Zero.Equals(iter))
                {
                    if (string.IsNullOrEmpty(column.Format))
                        return value.ToString();
                    else
                        return string.Format("{0:" + column.Format + "}", value);
                }
                else
                {
                    if (column.Formatter != null)
                        return column.Formatter(GetRow(iter), column);
                    else
                    {
                        if (string.IsNullOrEmpty(column.Format))
                            return value.ToString();
                        else
                            return string.Format("{0:" + column.Format + "}", value);
                    }
                }

            }
            return null;
        }

        /// <summary>
        /// Cell data function for text columns: background first, then formatted text, then the
        /// search highlight.
        /// </summary>
        private void RenderColumnText(TreeViewColumn column, CellRenderer cell, TreeModel model, TreeIter iter)
        {
            RenderBackgroudColor(cell, model, iter);

            XDctrGridViewColumn c = column as XDctrGridViewColumn;
            CellRendererText cellRender = (CellRendererText)cell;

            cellRender.Text = RenderCellValueFormat(RenderColumnValue(c, model, iter), c, iter);

            RenderCellSearchHighlight(cellRender);
        }

        /// <summary>
        /// Toggle cells read their state by parsing the value's text, so a bool or the strings
        /// "True" and "False" both work. A standard toggle shows an inconsistent state for a null
        /// or unparsable value; the custom check box shows unchecked instead.
        /// </summary>
        private void RenderColumnToggle(TreeViewColumn column, CellRenderer cell, TreeModel model, TreeIter iter)
        {
            RenderBackgroudColor(cell, model, iter);

            XDctrGridViewColumn c = column as XDctrGridViewColumn;
            object value = RenderColumnValue(c, model, iter);

            if (cell is CellRendererToggle)
            {
                CellRendererToggle cellRender = (CellRendererToggle)cell;
                if (value != null)
                {
                    bool b;
                    if (bool.TryParse(value.ToString(), out b))
                    {
                        cellRender.Inconsistent = false;
                        cellRender.Active = b;
                    }
                    else
                        cellRender.Inconsistent = true;
                }
                else
                    cellRender.Inconsistent = true;
            }
            else if (cell is XDctrGridViewColumn.XDCellRendererCheckbox)
            {
                XDctrGridViewColumn.XDCellRendererCheckbox cellRender = (XDctrGridViewColumn.XDCellRendererCheckbox)cell;
                bool b;
                if (value != null && bool.TryParse(value.ToString(), out b))
                    cellRender.Active = b;
                else
                    cellRender.Active = false;
            }
        }

        /// <summary>
        /// Accepts a Pixbuf, a Gtk.Image or a System.Drawing.Bitmap, converting the last through an
        /// in-memory PNG. Other types, or a failed conversion, show no image.
        /// </summary>
        private void RenderColumnPixbuf(TreeViewColumn column, CellRenderer cell, TreeModel model, TreeIter iter)
        {
            RenderBackgroudColor(cell, model, iter);

            XDctrGridViewColumn c = column as XDctrGridViewColumn;
            CellRendererPixbuf cellRender = (CellRendererPixbuf)cell;
            object value = RenderColumnValue(c, model, iter);

            if (value != null)
            {
                if (value is Pixbuf)
                    cellRender.Pixbuf = (Pixbuf)value;
                else if (value is Gtk.Image)
                    cellRender.Pixbuf = ((Gtk.Image)value).Pixbuf;
                else if (value is System.Drawing.Bitmap)
                {
                    try
                    {
                        using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
                        {
                            ((System.Drawing.Bitmap)value).Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                            ms.Seek(0, System.IO.SeekOrigin.Begin);
                            cellRender.Pixbuf = new Pixbuf(ms);
                        }
                    }
                    catch
                    {
                        cellRender.Pixbuf = null;
                    }
                }
                else
                    cellRender.Pixbuf = null;

                if (cellRender.Pixbuf != null)
                {
                    // Scales to the row height, keeping the aspect ratio with integer math. A 64
                    // by 32 image with RowHeight 20 becomes 64 * 20 / 32 = 40 wide and 20 high. A
                    // new scaled pixbuf is made each time the cell is drawn.
                    if (cellRender.Pixbuf.Height != _settings.RowHeight)
                        cellRender.Pixbuf = cellRender.Pixbuf.ScaleSimple(cellRender.Pixbuf.Width * _settings.RowHeight / cellRender.Pixbuf.Height, _settings.RowHeight, InterpType.Bilinear);
                }
            }
            else
            {
                cellRender.Pixbuf = null;
            }
        }

        /// <summary>
        /// Combo cells store a key and show SourceValues[key], formatted. A null key, or one absent
        /// from SourceValues, shows an empty cell.
        /// </summary>
        private void RenderColumnCombo(TreeViewColumn column, CellRenderer cell, TreeModel model, TreeIter iter)
        {
            RenderBackgroudColor(cell, model, iter);

            XDctrGridViewColumn c = column as XDctrGridViewColumn;
            CellRendererText cellRender = (CellRendererText)cell;
            object value = RenderColumnValue(c, model, iter);

            cellRender.Text = value != null && c.SourceValues.ContainsKey(value) ? RenderCellValueFormat(c.SourceValues[value], c, iter) : null;
            
            RenderCellSearchHighlight(cellRender);
        }

        /// <summary>
        /// Bitwise cells store an int of flags and show the labels of every SourceValues key whose
        /// bits are all set, joined by ";". With value 5 and keys 1 "A", 2 "B", 4 "C", only 1 and 4
        /// match, giving "A;C". Key 0 always matches, so only an empty label keeps it out. A failed
        /// cast leaves the cell empty.
        /// </summary>
        private void RenderColumnBitwise(TreeViewColumn column, CellRenderer cell, TreeModel model, TreeIter iter)
        {
            RenderBackgroudColor(cell, model, iter);
            XDctrGridViewColumn c = column as XDctrGridViewColumn;
            CellRendererText cellRender = (CellRendererText)cell;
            object value = RenderColumnValue(c, model, iter);
            cellRender.Text = string.Empty;

            if (value != null)
            {
                try
                {
                    int viewValue = (int)value;
                    cellRender.Text = string.Join(";", from x
                                                       in c.SourceValues
                                                       where (!string.IsNullOrEmpty(x.Value) && (viewValue & (int)x.Key) == (int)x.Key)
                                                       select x.Value);

                    RenderCellSearchHighlight(cellRender);
                }
                catch { }
            }
        }

        #endregion Render Functions

        #region Filters TreeView
        /// <summary>
        /// Expose handler for the tree's header buttons. On the first expose after BuildView it
        /// sizes each summary cell to its column. It then unhooks itself from the button and finds
        /// the column whose header widget sits in the button's HBox. It rebuilds that header,
        /// adding the filter control when filtering is on and the column type can be filtered.
        /// </summary>
        private void BuildFilterHeaderButton(object sender, ExposeEventArgs args)
        {
            if (_showSummary && !_summaryShowned)
            {
                _summaryShowned = true;
                foreach (var c in _columns)
                    _summaries[c.ColumnId].WidthRequest = c.Width;
            }


            if (sender != null && sender is Button)
            {
                Button button = (Button)sender;
                // Detached first, so later exposes of the same button skip this work. BuildModel
                // and Init hook it again after a rebuild.
                button.ExposeEvent -= BuildFilterHeaderButton;
                if (button.Child != null && button.Child is HBox)
                {
                    HBox box = (HBox)button.Child;
                    if (box.Children != null && box.Children.Count() > 1 && box.Children[0] is Gtk.Alignment)
                    {
                        Widget widget = ((Gtk.Alignment)box.Children[0]).Child;
                        if (widget != null)
                        {
                            if (widget is Label || widget is CheckBoxNullableXD)
                            {
                                XDctrGridViewColumn column = _columns.FirstOrDefault((x) => x.Widget == widget);
                                if (column != null)
                                {
                                    if (widget is CheckBoxNullableXD)
                                    {
                                        widget.ShowAll();
                                    }
                                    column.UnsetFilterAndSortHeader();
                                    // UnsetFilterAndSortHeader always runs first. The filter
                                    // control is then added only while the box holds exactly two
                                    // children.
                                    if (_settings.CanFilter && _canFilterTypes.Contains(column.DataType) && box.Children.Count() == 2)
                                        column.SetFilterHeader(box, Filter_Clicked);

                                    if (_showSummary)
                                    {

                                        // A lasting handler on the same button keeps the summary
                                        // cell as wide as its column each time the header is
                                        // drawn, so resizing a column also resizes its summary.
                                        button.ExposeEvent += (a, b) =>
                                        {
                                            if (_summaries.ContainsKey(column.ColumnId))
                                                _summaries[column.ColumnId].WidthRequest = column.Width;
                                        };
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sort function set for every column id of the sort model. It sorts by the first column
        /// whose SortIndicator is set, falling back to the column under the tree cursor. Values are
        /// compared as text through Compare, with null treated as an empty string.
        /// </summary>
        private int SortFunc(TreeModel model, TreeIter tia, TreeIter tib)
        {
            string valA = null;
            string valB = null;

            XDctrGridViewColumn column = _columns.FirstOrDefault((x) => x.SortIndicator);
            if (column == null)
            {
                TreePath path;
                TreeViewColumn col;
                _tree.GetCursor(out path, out col);
                column = (XDctrGridViewColumn)col;
      
            }

            object objA = model.GetValue(tia, column.ColumnId);
            object objB = model.GetValue(tib, column.ColumnId);
            if (objA != null)
                valA = objA.ToString();
            if (objB != null)
                valB = objB.ToString();

            if (valA == null)
                valA = string.Empty;
            if (valB == null)
                valB = string.Empty;

            return Compare(valA, valB);
        }

        /// <summary>
        /// Compares two texts after trimming. When both parse through StringUtils.TryGetDouble they
        /// compare as numbers, so "10" comes after " 9". Otherwise string.Compare is used, as for
        /// "10" against "abc".
        /// </summary>
        protected int Compare(string valA, string valB)
        {
            valA = valA.Trim();
            valB = valB.Trim();
            double a, b;
            if (StringUtils.TryGetDouble(valA, out a) && StringUtils.TryGetDouble(valB, out b))
                return a.CompareTo(b);
            else
                return string.Compare(valA, valB);
        }

        /// <summary>
        /// Visibility function of the filter model. The model passed in is the store, and store
        /// column i is _columns[i]. A row passes when every column filter accepts its value and,
        /// with a general filter, the text appears (ignoring case) in a column whose type is in
        /// _canFilterWithKeyboard. With text "ab", a row ("xAbc", 3) matches on column 0. The loop
        /// stops at the first rejecting column filter.
        /// </summary>
        private bool FilterTree(TreeModel model, TreeIter iter)
        {
            if (_hasGeneralFilter || _hasColumnFilter)
            {
                // Without a general filter, found starts true, so only the column filters decide.
                bool found = !_hasGeneralFilter;
                bool passColumns = true;
                for (int i = 0; i < _columns.Count; i++)
                {
                    object value = model.GetValue(iter, i);

                    if (_hasGeneralFilter && !found && _canFilterWithKeyboard.Contains(_columns[i].DataType))
                        found = value != null ? value.ToString().IndexOf(_filterText, StringComparison.InvariantCultureIgnoreCase) >= 0 : false;

                    passColumns &= _columns[i].Filter.Evaluate(value);
                    if (!passColumns)
                        break;
                }
                return found && passColumns;
            }
            else
                return true;
        }
        #endregion Filters TreeView

        #region Public Methods

        /// <summary>
        /// Queued on the GTK main loop, so it may be called from another thread. It focuses the
        /// tree and, when a row is selected, scrolls that row into view and puts the cursor on its
        /// first column.
        /// </summary>
        public void GrabFocus()
             { Application.Invoke((sender, args) =>
        {
            _tree.GrabFocus();
            if (_tree.Columns != null && _tree.Columns.Count() > 0)
            {
                TreeIter iter;
                if (_tree.Selection.GetSelected(out iter))
                {
                    TreePath path = _tree.Model.GetPath(iter);
                    _tree.ScrollToCell(path, _tree.Columns[0], true, 0, 0);
                    _tree.SetCursor(path, _tree.Columns[0], false);
                }
            }
        }); }

        /// <summary>
        /// Rebuilds the grid after a new table, new column settings or both. VerifyColumns merges
        /// the settings into _allColumns, BuildBase rebuilds columns, store, models and view, and
        /// SourceChanged is raised. With both arguments null, nothing happens.
        /// </summary>
        public void SetSource(DataTable dt = null, List<XDctrGridViewColumn.Settings> columns = null)
        {
            if (dt != null)
            {
                _dt = dt;
                if (columns != null)
                    VerifyColumns(columns);

                BuildBase();
                if (SourceChanged != null)
                    SourceChanged(this, new EventArgs());
            }
            else if (columns != null)
            {
                VerifyColumns(columns);

                BuildBase();
                if (SourceChanged != null)
                    SourceChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Applies new settings, or reapplies the current ones when given null, to every column,
        /// then rebuilds the models and the style. BuildModel clears the general filter and the
        /// search text. BuildView is not run, so the search bar, filter bar and summary row keep
        /// their current form.
        /// </summary>
        public void SetSettings(settings settings)
        {
            if (settings != null)
                _settings = settings;

            _columns.ForEach((x) => x.SetSettings(_settings));

            BuildModel();
            SetStyleSettings();
        }

        /// <summary>
        /// Moves the tree's vertical scroll by step, clamped to the adjustment's Lower and Upper:
        /// from 10, a step of -30 lands on Lower.
        /// </summary>
        public void Scroll(int step)
        {
            if (_tree.Vadjustment.Value + step < _tree.Vadjustment.Lower)
            {
                if (_tree.Vadjustment.Value != _tree.Vadjustment.Lower)
                    _tree.Vadjustment.Value = _tree.Vadjustment.Lower;
            }
            else if (_tree.Vadjustment.Value + step > _tree.Vadjustment.Upper)
            {
                if (_tree.Vadjustment.Value != _tree.Vadjustment.Upper)
                    _tree.Vadjustment.Value = _tree.Vadjustment.Upper;
            }
            else
            {
                _tree.Vadjustment.Value += step;
            }
        }

        public void MoveSelectedRowUp()
        {
            MoveSelectedRow(true);
        }

        public void MoveSelectedRowDown()
        {
            MoveSelectedRow(false);
        }

        /// <summary>
        /// Swaps the selected row with its neighbour in the view. The view iters are converted down
        /// through each filter and sort layer to the store. The row is moved next to its neighbour
        /// in the source list or table, then moved the same way in the store, so store and source
        /// indexes stay equal. Errors are swallowed.
        /// </summary>
        private void MoveSelectedRow(bool up)
        {
            try
            {
                TreeIter iter;
                if (_tree.Selection.GetSelected(out iter))
                {
                    bool cando = false;
                    TreeIter toPos = TreeIter.Zero;
                    TreeModel model = _tree.Model;
                    TreePath path = model.GetPath(iter);

                    // Path.Prev fails on the first row, so nothing moves up from there. Next
                    // always succeeds on a path, so moving down relies on GetIter failing past the
                    // last row.
                    if (up && path.Prev() && model.GetIter(out toPos, path))
                    {
                        cando = true;
                    }
                    else if (!up)
                    {
                        path.Next();
                        if (model.GetIter(out toPos, path) && !iter.Equals(toPos))
                            cando = true;
                    }

                    if (cando)
                    {
                        // Peels one model layer per pass until the iters belong to the ListStore
                        // or TreeStore. Any other model type stops the move.
                        while (model != null && !(model is ListStore) && !(model is TreeStore))
                        {
                            if (model is TreeModelFilter)
                            {
                                TreeModelFilter m = (TreeModelFilter)model;
                                iter = m.ConvertIterToChildIter(iter);
                                toPos = m.ConvertIterToChildIter(toPos);
                                model = m.Model;
                            }
                            else if (model is TreeModelSort)
                            {
                                TreeModelSort m = (TreeModelSort)model;
                                iter = m.ConvertIterToChildIter(iter);
                                toPos = m.ConvertIterToChildIter(toPos);
                                model = m.Model;
                            }
                            else
                                model = null;
                        }

                        if (model != null)
                        {
                            if (model is ListStore || model is TreeStore)
                            {
                                int oldIndex = model.GetPath(iter).Indices[0];
                                int newIndex = model.GetPath(toPos).Indices[0];
                                // Indices[0] is the top-level position, which is the source index
                                // for a flat store.
                                if (oldIndex >= 0 && newIndex >= 0)
                                {
                                    cando = false;
                                    if (dqa != null)
                                    {
                                        if (dqa.Count > oldIndex && dqa.Count > newIndex)
                                        {
                                            // The view neighbour need not be next to the row in
                                            // the source when a filter hides rows between them.
                                            // With source A, B, C, B hidden and C moved up, its
                                            // neighbour is A. Removing C and inserting it at
                                            // IndexOf(A) gives C, A, B, and MoveBefore(C, A) gives
                                            // the store the same order.
                                            object oo = dqa[oldIndex];
                                            object no = dqa[newIndex];
                                            dqa.Remove(oo);
                                            if (up)
                                            {
                                                dqa.Insert(dqa.IndexOf(no), oo);
                                                cando = true;
                                            }
                                            else
                                            {
                                                dqa.Insert(dqa.IndexOf(no) + 1, oo);
                                                cando = true;
                                            }
                                        }
                                    }
                                    else if (_dt != null)
                                    {
                                        if (_dt.Rows.Count > oldIndex && _dt.Rows.Count > newIndex)
                                        {
                                            DataRow or = _dt.Rows[oldIndex];
                                            DataRow nr = _dt.Rows[newIndex];
                                            _dt.Rows.Remove(or);
                                            if (up)
                                            {
                                                _dt.Rows.InsertAt(or, _dt.Rows.IndexOf(nr));
                                                cando = true;
                                            }
                                            else
                                            {
                                                _dt.Rows.InsertAt(or, _dt.Rows.IndexOf(nr) + 1);
                                                cando = true;
                                            }
                                        }
                                    }
                                    if (cando)
                                    {
                                        // The store row moves only after the source move
                                        // succeeded, keeping both orders in step.
                                        if (up)
                                        {
                                            if (model is ListStore)
                                                ((ListStore)model).MoveBefore(iter, toPos);
                                            else
                                                ((TreeStore)model).MoveBefore(iter, toPos);
                                        }
                                        else
                                        {
                                            if (model is ListStore)
                                                ((ListStore)model).MoveAfter(iter, toPos);
                                            else
                                                ((TreeStore)model).MoveAfter(iter, toPos);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Remove a linha selecionada.
        /// </summary>
        public void RemoveSelectedRow()
        {
            // The source index is read before the store row is removed, because removing it
            // invalidates the iter. The store row and the source row at that index are then both
            // removed, so they stay aligned.
            try
            {
                TreeIter iter;
                if (_tree.Selection.GetSelected(out iter))
                {
                    int r = GetRowIndex(iter);
                    iter = GetDataSourceIterByViewIter(iter);
                    DataSourceRemove(ref iter);

                    if (r > -1)
                    {
                        if (_dt != null)
                        {
                            if (r < _dt.Rows.Count)
                                _dt.Rows.RemoveAt(r);
                        }
                        else if (dqa != null)
                        {
                            if (r < dqa.Count)
                                dqa.RemoveAt(r);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Popup search box used when no search bar is shown, with clear, entry and find buttons at
        /// least 37 pixels square: a header height of 30 gives 37, and 45 gives 45. Find or Return
        /// sets SearchText and closes, clear resets it, Escape closes, and closing refocuses the
        /// tree.
        /// </summary>
        public void ShowSearch(WindowPosition position = WindowPosition.Mouse, bool withFrame = false)
        {
            if (!_settings.ShowGenericSearch)
            {
                int btnSize = _settings.HeaderHeight > 37 ? _settings.HeaderHeight : 37;


                Gtk.Window windowSearch = new Gtk.Window(Gtk.WindowType.Toplevel)
                {
                    TransientFor = this.GetParentWindow(),
                    Decorated = false,
                    WindowPosition = position,
                    Modal = true,
                    TypeHint = Gdk.WindowTypeHint.Dialog,
                    HeightRequest = btnSize,
                    BorderWidth = 0
                };
                HBox mainBox = new HBox();

                //button clean
                Button clearBtn = new Button(GetIcon("erase", btnSize - 10, btnSize - 10, 0)) { CanFocus = false, WidthRequest = btnSize, HeightRequest = btnSize, BorderWidth = 0 };
                clearBtn.Clicked += (a, e) =>
                {
                    SearchText = null;
                    windowSearch.Destroy();
                };
                mainBox.PackStart(clearBtn, false, false, 0);

                //input
                EntryXD entry = new EntryXD()
                {
                    Text = SearchText,
                    Format = EntryXD.FormatType.Text,
                    WidthRequest = ViewUtils.scale(180 * btnSize / 37),
                    HeightRequest = ViewUtils.scaleHeight(btnSize - 2)
                };
                // Entry font built from the header settings, for example "Arial Bold 10".
                entry.ModifyFont(FontDescription.FromString(_settings.HeaderFontFamily + (_settings.HeaderFontIsBold ? " Bold " : " ") + _settings.HeaderFontSize));
                mainBox.PackStart(entry, true, true, 0);

                //button search
                EventBox eventBoxIcon = new EventBox();
                eventBoxIcon.Child =  GetIcon("find", btnSize - 10, btnSize - 10, 0);
                eventBoxIcon.ModifyBg(StateType.Normal, _settings.SelectedRowColor);
                eventBoxIcon.ModifyBg(StateType.Active, _settings.SelectedRowColor);
                eventBoxIcon.ModifyBg(StateType.Selected, _settings.SelectedRowColor);

                Button searchBtn = new Button(eventBoxIcon) { CanFocus = false, WidthRequest = btnSize, HeightRequest = btnSize, BorderWidth = 0 };
                searchBtn.Clicked += (a, e) =>
                {
                    SearchText = entry.Text;
                    windowSearch.Destroy();
                };
                mainBox.PackStart(searchBtn, false, false, 0);

                windowSearch.KeyReleaseEvent += (sender, args) =>
                {
                    if (args.Event.Key == Gdk.Key.Return)
                    {
                        searchBtn.Click();
                    }
                    else if (args.Event.Key == Gdk.Key.Escape)
                    {
                        windowSearch.Destroy();
                    }
                };
                // With the on-screen keyboard option, a keyboard window opens each time the entry
                // takes focus, and its Enter key presses the find button.
                entry.FocusGrabbed += (a, e) =>
                {
                    if (_showKeyboard)
                    {
                        KeyboardWT KB = new KeyboardWT(windowSearch, ref entry, true);
                        KB.OnEnterKeyPress += () => searchBtn.Click();
                    }
                };
                windowSearch.Add(mainBox);
                windowSearch.Destroyed += (a, e) =>
                {
                    _tree.GrabFocus();
                };
                // With a frame, the fixed height is dropped and the window is shown through
                // ShowWithBackground instead of ShowAll.
                if (withFrame)
                {
                    windowSearch.HeightRequest = -1;
                    windowSearch.ShowWithBackground(7);
                }
                else
                    windowSearch.ShowAll();
                entry.GrabFocus();
            }
        }

        /// <summary>
        /// Popup counterpart of the filter bar, shown only when filtering is on and no filter bar
        /// exists. It mirrors ShowSearch but sets FilterText, which refilters, and scales the
        /// header height before applying the 37-pixel minimum. Closing it calls GrabFocus, which
        /// also scrolls to the selected row.
        /// </summary>
        public void ShowFilter(WindowPosition position = WindowPosition.Mouse, bool withFrame = false)
        {
            if (_settings.CanFilter && !_settings.ShowGenericFilter)
            {
                int height = ViewUtils.scaleHeight(_settings.HeaderHeight);
                int btnSize = height > 37 ? height : 37;

                Gtk.Window windowFilter = new Gtk.Window(Gtk.WindowType.Toplevel)
                {
                    TransientFor = this.GetParentWindow(),
                    Decorated = false,
                    WindowPosition = position,
                    Modal = true,
                    TypeHint = Gdk.WindowTypeHint.Dialog,
                    HeightRequest = btnSize,
                    BorderWidth = 0
                };

                HBox mainBox = new HBox();

                //button clean
                Button clearBtn = new Button(GetIcon("erase", btnSize - 10, btnSize - 10, 0)) { CanFocus = false, WidthRequest = btnSize, HeightRequest = btnSize, BorderWidth = 0 };
                clearBtn.Clicked += (a, e) =>
                {
                    FilterText = null;
                    windowFilter.Destroy();
                };
                mainBox.PackStart(clearBtn, false, false, 0);

                //input
                EntryXD entry = new EntryXD()
                {
                    Text = FilterText,
                    Format = EntryXD.FormatType.Text,
                    WidthRequest =  ViewUtils.scale(180 * btnSize / 37),
                    HeightRequest = ViewUtils.scaleHeight(btnSize - 2)
                };
                entry.ModifyFont(FontDescription.FromString(_settings.HeaderFontFamily + (_settings.HeaderFontIsBold ? " Bold " : " ") + _settings.HeaderFontSize));
                mainBox.PackStart(entry, true, true, 0);

                //button search
                Button searchBtn = new Button(GetIcon("filter", btnSize - 10, btnSize - 10, 0)) { CanFocus = false, WidthRequest = btnSize, HeightRequest = btnSize, BorderWidth = 0 };
                searchBtn.Clicked += (a, e) =>
                {
                    FilterText = entry.Text;
                    windowFilter.Destroy();
                };
                mainBox.PackStart(searchBtn, false, false, 0);

                windowFilter.KeyReleaseEvent += (sender, args) =>
                {
                    if (args.Event.Key == Gdk.Key.Return)
                    {
                        searchBtn.Click();
                    }
                    else if (args.Event.Key == Gdk.Key.Escape)
                    {
                        windowFilter.Destroy();
                    }
                };

                entry.FocusGrabbed += (a, e) =>
                {
                    if (_showKeyboard)
                    {
                        KeyboardWT KB = new KeyboardWT(windowFilter, ref entry, true);
                        KB.OnEnterKeyPress += () => searchBtn.Click();
                    }
                };
                windowFilter.Add(mainBox);
                windowFilter.Destroyed += (a, e) =>
                {
                    GrabFocus();
                };
                if (withFrame)
                {
                    windowFilter.HeightRequest = -1;
                    windowFilter.ShowWithBackground(7);
                }
                else
                    windowFilter.ShowAll();
                entry.GrabFocus();

            }
        }
        
        /// <summary>
        /// Only changes anything for master-detail grids, whose TreeStore rows can have children.
        /// </summary>
        public void ExpandAll()
        {
            if (_tree != null)
                _tree.ExpandAll();
        }

        public void CollapseAll()
        {
            if (_tree != null)
                _tree.CollapseAll();
        }

        public void MultiSelectionSelectAllItems(bool all = true)
        {
            // Sets column 0's header check box to all or none. It acts only in multi-selection
            // mode, outside a code-driven update, and when that header holds a check box.
            if (_multiSelection && !_multiSelectionChangingByCode && _columns.Count > 0 && _columns[0].Widget is CheckBoxNullableXD)
            {
                ((CheckBoxNullableXD)_columns[0].Widget).Value = all;
            }
        }

        public void MultiSelectionSelectItem(int index)
        {
            TreeIter iter;
            // Toggles the selection check of the store row at index. The index is checked against
            // dqa, or against _dt when there is no object list.
            if (_multiSelection && index >= 0 && index < (dqa != null ? dqa.Count : (_dt != null ? _dt.Rows.Count : 0)) && _dataSource.GetIter(out iter, new TreePath(index.ToString())))
            {
                try
                {
                    // Flips the check of that store row. If a general filter or a filter on column
                    // 0 is active, the row may now pass or fail, so the view is refiltered. The
                    // header state is then recounted, which can raise SelectedItemsChanged.
                    object trueOrFalse = _dataSource.GetValue(iter, 0);
                    if (trueOrFalse != null && trueOrFalse is bool)
                    {
                        _dataSource.SetValue(iter, 0, !(bool)trueOrFalse);
                        if (_settings.CanFilter)
                        {
                            if (!string.IsNullOrEmpty(_filterText) || _columns[0].Filter.IsActive)
                            {
                                Refilter();
                            }
                        }
                        MultiSelectionRowViewChanged(0);
                    }
                }
                catch { }
            }
        }

        public void MultiSelectionSelectItem(object item)
        {
            // Finds a DataRow of _dt or an object of dqa and toggles its check by index; anything
            // else is ignored. Like the index overload, this toggles rather than sets.
            if (_multiSelection && item != null)
            {
                if (item is DataRow && _dt != null && _dt.Rows.IndexOf((DataRow)item) >= 0)
                {
                    MultiSelectionSelectItem(_dt.Rows.IndexOf((DataRow)item));
                }
                else if (dqa != null && dqa.Contains(item))
                {
                    MultiSelectionSelectItem(dqa.IndexOf(item));
                }
            }
        }

        public virtual bool HasSelectedHiddenRows()
        {
            throw new NotImplementedException("Test this method befor using it");
        }
      
        /// <summary>
        /// Para obter uma soma de uma coluna de valores
        /// </summary>
        /// <param name="field">Campo da grid que é para efectuar a soma</param>
        /// <returns>O valor da soma ou null caso o campo numérico não exista</returns>
        public object GetSummary(string field, XDctrGridViewColumn.Summary summary)
        {
            if (!string.IsNullOrEmpty(field))
            {
                // Only columns of a summable type give a result. Count comes back as an int, and
                // sum, average, min and max as formatted text. Any other field, type or summary
                // kind gives null.
                XDctrGridViewColumn c = _columns.FirstOrDefault((x) => x.GridField == field);
                if (c != null && _canSum.Contains(c.DataType))
                {
                    return SummarySum(c, summary);
                }
            }
            return null;
        }

        /// <summary>
        /// Para obter uma visão de dados, imprimível, com as linhas visíveis no ecran
        /// </summary>
        /// <param name="columns">Colunas específicas que são para retornar</param>
        /// <returns>Uma tabela com os dados a visualizar</returns>
        public virtual DataTable GetVisibleRowsDataFormattedFromColumns(List<XDctrGridViewColumn.Settings> columns)
        {
            // Builds a text table of the visible rows for the requested columns, ordered as in
            // _allColumns, so columns hidden in the grid can be exported too. Values come from the
            // full source row, alias columns included, formatted by the column's Formatter, else
            // its Format, else ToString. A requested key that matches no entry of _allColumns
            // makes the whole call return null through the catch.
            try
            {
                TreeIter iter;

                if (columns != null && _tree.Model.GetIterFirst(out iter))
                {
                    DataTable returnValue = new DataTable() { TableName = _settings.Title };
                    //get columns
                    Dictionary<string, XDctrGridViewColumn.Settings> cols = columns.ToDictionary((x) => { return string.IsNullOrEmpty(x.FieldAlias) ? x.Field : x.FieldAlias; }, (y) => y);

                    foreach (XDctrGridViewColumn.Settings col in _allColumns)
                    {
                        string field = string.IsNullOrEmpty(col.FieldAlias) ? col.Field : col.FieldAlias;
                        if (cols.ContainsKey(field))
                            returnValue.Columns.Add(new DataColumn(field, typeof(string)) { Caption = col.Caption });
                    }
                    // fill rows
                    AnalizeVisibleRowsOrNodes(iter, (ActualIter) =>
                   {
                       DataRow fullRow = GetRow(ActualIter);
                       DataRow newRow = returnValue.NewRow();
                       foreach (KeyValuePair<string, XDctrGridViewColumn.Settings> kv in cols)
                       {
                           if (kv.Value.Formatter != null)
                               newRow[kv.Key] = kv.Value.Formatter(fullRow, kv.Value);
                           else
                           {
                               object value = fullRow[kv.Key];
                               if (value == null)
                                   newRow[kv.Key] = null;
                               else if (!string.IsNullOrEmpty(kv.Value.Format))
                                   newRow[kv.Key] = string.Format("{0:" + kv.Value.Format + "}", value);
                               else
                                   newRow[kv.Key] = value.ToString();
                           }
                       }
                       returnValue.Rows.Add(newRow);
                   });
                    return returnValue;
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Para obter os sumários das colunas indicadas, calculados sobre as linhas visíveis
        /// </summary>
        /// <param name="columns">Colunas específicas com os sumários a calcular</param>
        /// <returns>Um dicionário de dicionários. As keys da primeira lista são os títulos das colunas. As keys da segunda dizem respeito aos tipos de sumário e os valores aos resultados</returns>
        public virtual Dictionary<string, Dictionary<string, string>> GetSummariesFromColumns(List<XDctrGridViewColumn.Settings> columns)
        {
            try
            {
                TreeIter iter;

                // Copies the top-level rows the view shows from _dt into a clone, so the summaries
                // cover exactly the filtered rows. This works only for a DataTable source;
                // otherwise the result is null.
                if (_dt != null && columns != null && columns.Count > 0 && _tree.Model.GetIterFirst(out iter))
                {
                    DataTable dt = _dt.Clone();
                    do
                    {
                        dt.ImportRow(_dt.Rows[_dataSource.GetPath(GetDataSourceIterByViewIter(iter)).Indices[0]]);
                    } while (_tree.Model.IterNext(ref iter));

                    Dictionary<string, Dictionary<string, string>> returnValue = new Dictionary<string, Dictionary<string, string>>();

                    foreach (XDctrGridViewColumn.Settings column in columns)
                    {
                        if (column.Summaries != XDctrGridViewColumn.Summary.none)
                        {

                            // Expands the flag value into single kinds, so Summaries = sum | max
                            // gives {sum, max}. none is skipped by name because (x & 0) == 0 holds
                            // for every x.
                            HashSet<XDctrGridViewColumn.Summary> summaryTypes = new HashSet<XDctrGridViewColumn.Summary>();
                            foreach (XDctrGridViewColumn.Summary s in Enum.GetValues(typeof(XDctrGridViewColumn.Summary)))
                            {
                                if (s != XDctrGridViewColumn.Summary.none && (column.Summaries & s) == s)
                                    summaryTypes.Add(s);
                            }
                            if (summaryTypes.Count > 0)
                            {
                                Dictionary<string, string> calc = null;
                                // Same type dispatch as SummaryRefresh: numeric types first, then
                                // string, date or time, then bool, then count only.
                                if (_canSum.Contains(column.DataType))
                                {
                                    calc = SummarySum(dt, column, summaryTypes);
                                }
                                else if (_canMinAndMax.Contains(column.DataType))
                                {
                                    calc = SummaryMinAndMax(dt, column, summaryTypes);
                                }
                                else if (typeof(bool).Equals(column.DataType))
                                {
                                    calc = SummaryCheckAndUncheck(dt, column, summaryTypes);
                                }
                                else
                                {
                                    calc = SummaryCount(dt, column, summaryTypes);
                                }

                                // Results are keyed by caption. Two columns with the same caption
                                // make Add throw, and the whole call then returns null.
                                if (calc != null && calc.Count > 0)
                                    returnValue.Add(column.Caption, calc);
                            }
                        }
                    }
                    return returnValue;
                }
            }
            catch
            { }
            return null;
        }

        /// <summary>
        /// Opens the column configuration dialog. The view list it receives clones every entry of
        /// _allColumns, hidden ones included. Visible columns carry their live width as FixedWidth,
        /// their saved width, and an alignment read from the cell's Xalign: 1 is right, 0.5 centre,
        /// anything else left. Without default view columns the list is null, and the dialog shows
        /// only the print tab.
        /// </summary>
        public void ShowColumnsConfig(List<XDctrGridViewColumn.Settings> gridDefaultViewColumns, List<XDctrGridViewColumn.Settings> gridDefaultPrintColumns, List<XDctrGridViewColumn.Settings> gridPrintColumns, Action<List<XDctrGridViewColumn.Settings>, List<XDctrGridViewColumn.Settings>> SaveColumnsConfig)
        {
            
            List<XDctrGridViewColumn.Settings> viewColumns = null;
            if (gridDefaultViewColumns != null)
            {
                viewColumns = new List<XDctrGridViewColumn.Settings>();
                Dictionary<string, XDctrGridViewColumn.Settings> defaultViewCol = null;

                if (gridDefaultViewColumns != null)
                    defaultViewCol = gridDefaultViewColumns.ToDictionary((x) => {return (string.IsNullOrEmpty(x.FieldAlias) ? x.Field : x.FieldAlias) ;});
                
                // GridField values must be unique among visible columns, as ToDictionary throws on
                // a repeated key.
                Dictionary<string, XDctrGridViewColumn> viewCol = _columns.ToDictionary((x) => x.GridField);

                foreach (XDctrGridViewColumn.Settings allCol in _allColumns)
                {
                    XDctrGridViewColumn.Settings newCol = allCol.Clone();
                    string col = string.IsNullOrEmpty(newCol.FieldAlias) ? newCol.Field : newCol.FieldAlias;
                    if (viewCol.ContainsKey(col))
                    {
                        newCol.FixedWidth = viewCol[col].Width;
                        newCol.SavedFixedWidth = viewCol[col].SavedFixedWidth;
                        newCol.HorizontalAlignment = viewCol[col].Cell.Xalign == 1 ? XDctrGridViewColumn.HAlignment.right : (viewCol[col].Cell.Xalign == 0.5 ? XDctrGridViewColumn.HAlignment.center : XDctrGridViewColumn.HAlignment.left);
                    }
                    viewColumns.Add(newCol);
                }
            }

            // ShowHideGrid is passed so the dialog can hide this grid while its save callback
            // runs. The dialog shows itself from its constructor.
            new XDctrGridColumnsConfigView(this.GetParentWindow(), gridDefaultViewColumns, viewColumns, gridDefaultPrintColumns, gridPrintColumns, SaveColumnsConfig, ShowHideGrid, _showKeyboard, _settings.AllowSummary);

        }

        /// <summary>
        /// Runs action with the grid swapped for the blank box, then queues the grid's return on
        /// the main loop. If action throws, the exception passes on and the grid stays hidden.
        /// </summary>
        public void UseGridHideShow(Action action)
        {
            ShowHideGrid(true);
            action();
            ShowHideGrid(false);
        }

        public void SetFocusOnSearchField()
        {
            // Focuses the search bar now, or, if it is not visible yet, once on its next expose.
            if (_searchField != null)
            {
                if (_searchField.Visible)
                    _searchField.GrabFocus();
                else
                    _searchField.ExposeEvent += SetFocusInWidgetOnExposed;
            }
        }

        public void SetFocusOnFilterField()
        {
            if (_filterField != null)
            {
                if (_filterField.Visible)
                    _filterField.GrabFocus();
                else
                    _filterField.ExposeEvent += SetFocusInWidgetOnExposed;
            }
        }

        #endregion Public Methods

        protected XDctrGridView(settings settings, List<XDctrGridViewColumn.Settings> columns, bool showKeyboard, bool multiselection = false)
        {
            // Sets shared state only and builds nothing, so the public constructor, or a derived
            // class, must call BuildBase and then Init. Null settings get the defaults of the
            // settings class.
            _contentDummie.ModifyBg(StateType.Normal, new Gdk.Color(255, 255, 255));
            _contentDummie.ShowAll();
            this.Name = "ScroolBarLarge";
            _allColumns = columns;
            _showKeyboard = showKeyboard;
            _multiSelection = multiselection;
            if (settings == null)
                _settings = new XDctrGridView.settings();
            else
                _settings = settings;

            _tree.RowActivated += (sender, e) =>
            {
                if (RowDoubleClicked != null)
                    RowDoubleClicked(sender, e);
            };
            // F2 and F3 open the filter and search popups.
            this.KeyReleaseEvent += GridKeyReleaseEvent;
        }

        #region Prote Vars

        /// <summary>
        /// Source table. Row i of _dt is row i of the store. Either this or dqa is the source.
        /// </summary>
        protected DataTable _dt;
        /// <summary>
        /// Object list used when _dt is null. Item i matches store row i, and _listType supplies
        /// the properties read from its items.
        /// </summary>
        protected IList dqa;
        protected Type _listType;
        /// <summary>
        /// When not null, turns on master-detail: a TreeStore, expanders and nested-path indexing.
        /// </summary>
        protected Tuple<string, string> _masterDetail;
        /// <summary>
        /// Maps a store path, written as indices joined by ";", to its position in a depth-first
        /// walk. For example "0;1" is the second child of the first row.
        /// </summary>
        protected Dictionary<string, int> _masterDetailIndexes;
        protected settings _settings;

        /// <summary>
        /// Settings of every column, hidden ones included. _columns holds only the visible ones
        /// built from it.
        /// </summary>
        protected List<XDctrGridViewColumn.Settings> _allColumns;
        protected List<XDctrGridViewColumn> _columns;

        /// <summary>
        /// The store the models wrap: _listSource or _treeSource, whichever SetDataSource made; the
        /// other is null.
        /// </summary>
        protected Gtk.TreeModel _dataSource;
        protected Gtk.ListStore _listSource;
        protected Gtk.TreeStore _treeSource;

        /// <summary>
        /// What the grid shows: the tree alone, or a box with bars and the summary row.
        /// ShowHideGrid swaps it with the blank box.
        /// </summary>
        protected Widget _content;
        /// <summary>
        /// False until Init has run once. Later rebuilds use it to remove old tree columns and to
        /// hook the header buttons again.
        /// </summary>
        protected bool _classInitialized;
        /// <summary>
        /// True when any visible column has a summary. BuildBase resets it and AppendColumn sets it
        /// again.
        /// </summary>
        protected bool _showSummary;

        /// <summary>
        /// Types the general filter text is matched against.
        /// </summary>
        private static HashSet<Type> _canFilterWithKeyboard = new HashSet<Type>() { typeof(string), typeof(int), typeof(decimal), typeof(double), typeof(long), typeof(float), typeof(DateTime) };
        private static HashSet<Type> _canFilterBool = new HashSet<Type>() { typeof(bool), typeof(Gdk.Pixbuf), typeof(Gtk.Image), typeof(System.Drawing.Bitmap) };
        /// <summary>
        /// Static initializers run in textual order, so this union must stay below the two sets it
        /// merges.
        /// </summary>
        private static HashSet<Type> _canFilterTypes = MergeHashSet(_canFilterWithKeyboard, _canFilterBool);
        /// <summary>
        /// Types summed as decimals. The next set holds types that get count, min and max only.
        /// </summary>
        protected static HashSet<Type> _canSum = new HashSet<Type>() { typeof(int), typeof(decimal), typeof(double), typeof(long), typeof(float) };
        protected static HashSet<Type> _canMinAndMax = new HashSet<Type>() { typeof(string), typeof(DateTime), typeof(TimeSpan) };

        /// <summary>
        /// Layers over the store: the filter wraps the store and the sort wraps the filter, each
        /// present only when its setting is on.
        /// </summary>
        protected Gtk.TreeModelFilter _filterModel;
        protected Gtk.TreeModelSort _sortModel;

        /// <summary>
        /// Held false while a property changes the selection in several steps, so listeners hear a
        /// single event at the end.
        /// </summary>
        protected bool _canFireSelectionChanged = true;

        #endregion Prote Vars

        #region Protected Methods

        /// <summary>
        /// Recreates the visible columns from _allColumns and _dt. Without settings, one visible
        /// column is made per DataTable column. With settings, only those naming an existing field
        /// are kept, their caption is written to the DataTable, and visible ones get consecutive
        /// ids. Missing DataTypes are filled from the table. Settings A visible, X absent, B
        /// hidden, C visible give A id 0 and C id 1, drop X and keep B hidden.
        /// </summary>
        protected virtual void BuildColumns()
        {
            if (_classInitialized)
            {
                _columns.ForEach((x) => _tree.RemoveColumn(x));
            }


            _columns = new List<XDctrGridViewColumn>();

            if (_dt == null)
            {
                // Without a DataTable, no columns are built here.
                _allColumns = new List<XDctrGridViewColumn.Settings>();
            }
            else
            {
                if (_allColumns == null)
                {
                    _allColumns = new List<XDctrGridViewColumn.Settings>();
                    for (int i = 0; i < _dt.Columns.Count; i++)
                    {
                        _allColumns.Add(new XDctrGridViewColumn.Settings(_dt.Columns[i].ColumnName, _dt.Columns[i].DataType, true, false) { Caption = _dt.Columns[i].Caption });
                        AppendColumn(i, _dt.Columns[i].DataType, _allColumns[i]);
                    }
                }
                else
                {
                    int newColumnId = 0;
                    // Settings whose field is absent are collected and removed after the loop,
                    // because removing from a list during a foreach over it throws.
                    List<XDctrGridViewColumn.Settings> inexistentCol = new List<XDctrGridViewColumn.Settings>();
                    foreach (XDctrGridViewColumn.Settings column in _allColumns)
                    {
                        if (_dt.Columns.Contains(column.Field))
                        {
                            _dt.Columns[column.Field].Caption = column.Caption;
                            if (column.Visible)
                            {
                                AppendColumn(newColumnId++, _dt.Columns[column.Field].DataType, column);
                            }
                            if (column.DataType == null)
                                column.DataType = _dt.Columns[column.Field].DataType;
                        }
                        else
                        {
                            //acaba o ciclo mas ficaremos com uma lista só com as inexistentes
                            inexistentCol.Add(column);
                        }
                    }

                    //removemos as inexistentes
                    inexistentCol.ForEach((x) => _allColumns.Remove(x));
                }
            }
        }

        /// <summary>
        /// Creates a column and wires its sorting, resizing and a cell data function chosen by
        /// renderer type, then adds it to _columns and to the tree. Callers pass ids 0, 1, 2 in
        /// order, so list index and id agree.
        /// </summary>
        protected void AppendColumn(int columnId, Type originalType, XDctrGridViewColumn.Settings col)
        {
            XDctrGridViewColumn column = new XDctrGridViewColumn(columnId, originalType, col, _settings, this);

            //sorting config
            column.SortColumnId = _settings.CanSort ? column.ColumnId : -1;
            // Clickable and SortIndicator both follow CanSort, so every column gets them when
            // sorting is on.
            column.Clickable = column.SortIndicator = _settings.CanSort;

            //resizable config
            column.Resizable = _settings.CanResizeColumns && column.FixedWidth == 1;

            //render type config
            if (column.Cell is CellRendererToggle || column.Cell is XDctrGridViewColumn.XDCellRendererCheckbox)
            {
                column.SetCellDataFunc(column.Cell, RenderColumnToggle);
            }
            else if (column.Cell is CellRendererPixbuf)
            {
                column.SetCellDataFunc(column.Cell, RenderColumnPixbuf);
            }
            else if (column.Cell is XDctrGridViewColumn.XDCellRendererCombo)
            {
                column.SetCellDataFunc(column.Cell, RenderColumnCombo);
            }
            else if (column.Cell is XDctrGridViewColumn.XDCellRendererComboBitwise)
            {
                column.SetCellDataFunc(column.Cell, RenderColumnBitwise);
            }
            else
            {
                column.SetCellDataFunc(column.Cell, RenderColumnText);
            }

            //summary
            _showSummary |= col.Summaries != XDctrGridViewColumn.Summary.none;

            _columns.Add(column);
            _tree.AppendColumn(column);
        }

        
        /// <summary>
        /// Puts the given settings first, in their order, then appends clones of earlier settings
        /// they do not name, marked hidden. With [A, B, C] before and [C, A] given, the result is
        /// C, A, then B hidden. Entries are keyed by alias or field, so a key repeated in
        /// _allColumns makes ToDictionary throw.
        /// </summary>
        protected void VerifyColumns(List<XDctrGridViewColumn.Settings> columns)
        {
            Dictionary<string, XDctrGridViewColumn.Settings> allCol = _allColumns.ToDictionary((x) =>
                                                                              {
                                                                                  return string.IsNullOrEmpty(x.FieldAlias) ? x.Field : x.FieldAlias;
                                                                              }, (y) => y.Clone());

            _allColumns = new List<XDctrGridViewColumn.Settings>();
            foreach (XDctrGridViewColumn.Settings col in columns)
            {
                string fc = string.IsNullOrEmpty(col.FieldAlias) ? col.Field : col.FieldAlias;
                if (allCol.ContainsKey(fc))
                    allCol.Remove(fc);

                _allColumns.Add(col);
            }

            _allColumns.AddRange(allCol.Values.Select((x) => { x.Visible = false; return x; }));
        }

        /// <summary>
        /// Creates the store with one column per visible grid column, typed by DataType, or int for
        /// bitwise columns. It then appends one store row per DataRow in order, keeping store index
        /// and row index equal.
        /// </summary>
        protected virtual void SetDataSource()
        {
            SetDataSource(_columns.Select((x) => (x.Cell is XDctrGridViewColumn.XDCellRendererComboBitwise) ? typeof(int) : x.DataType).ToArray());

            if (_dt != null)
            {
                foreach (DataRow row in _dt.Rows)
                {
                    object[] values = new object[_columns.Count];
                    foreach (XDctrGridViewColumn col in _columns)
                    {
                        object val = row[col.Field];
                        // DBNull or null stays null. A bitwise value is cast to int. A bool column
                        // with a BoolAction takes what that action computes from the value and
                        // row. Other values go through Convert.ChangeType.
                        if (val != null && val != DBNull.Value && col.DataType != null)
                        {
                            try
                            {
                                if (col.Cell is XDctrGridViewColumn.XDCellRendererComboBitwise)
                                    values[col.ColumnId] = (int)val;
                                else if (col.DataType.Equals(typeof(bool)) && col.BoolAction != null)
                                    values[col.ColumnId] = col.BoolAction.Invoke(val, row);
                                else
                                    values[col.ColumnId] = Convert.ChangeType(val, col.DataType);
                            }
                            catch
                            {
                                // A failed conversion blanks the cell and sets the column's
                                // DataType to null. Its later rows are then stored as null, and
                                // type-based filtering and summaries no longer treat the column as
                                // its former type.
                                values[col.ColumnId] = null;
                                col.DataType = null;
                            }
                        }
                        else
                            values[col.ColumnId] = null;
                    }
                    DataSourceAppendValues(values);
                }
            }
        }

        /// <summary>
        /// Wraps the store in the filter and sort layers and attaches the result to the tree. The
        /// tree is detached first so no drawing runs against a half-built model. Any general filter
        /// and search text are cleared, and once the grid is initialized the matching change events
        /// are raised at the end.
        /// </summary>
        protected void BuildModel()
        {
             
            _tree.ShowExpanders = _masterDetail != null;
        
            _tree.Model = null;
            bool g = false;
            if (_hasGeneralFilter)
            {
                _filterText = null;
                g = true;
                _hasGeneralFilter = false;
            }

            bool t = false;
            if (!string.IsNullOrEmpty(_tree.SearchEntry.Text))
            {
                t = true;
                _tree.SearchEntry.Text = "";
            }
            Gtk.TreeModel tm = _dataSource;

            if (_settings.CanFilter)
                tm = _filterModel = new TreeModelFilter(tm, null) { VisibleFunc = FilterTree };
            if (_settings.CanSort)
            {
                tm = _sortModel = new TreeModelSort(tm);
                // The same SortFunc serves every column id; it picks the column itself.
                for (int i = 0; i < _columns.Count; i++)
                {
                    _sortModel.SetSortFunc(i, SortFunc);
                }
                // Keeps the selected row in view after a sort, except while Refilter is running.
                _sortModel.RowsReordered += (a, b) =>
                {
                    TreeIter iter;
                    if(!_isFiltering && _tree.Selection.GetSelected(out iter))
                        _tree.ScrollToCell(_sortModel.GetPath(iter), null, true, 0, 0);
                };
            }
                
            _tree.Model = tm;
         

            if (_columns != null && _columns.Count > 0)
            {
                int cc = 0;
                // In multi-selection mode, column 0 gets only the check-change callback, with no
                // write-back to the source. Editable columns write through SetSourceCellValue, and
                // bool columns also recount their header check box.
                if (_multiSelection)
                {
                    _columns[0].SetDataSource(tm, null, MultiSelectionRowViewChanged);
                    MultiSelectionRowViewChanged(0);
                    cc++;
                }
                if (_columns.Count > cc)
                {
                    for (; cc < _columns.Count; cc++)
                    {
                        if (_columns[cc].CanEdit)
                        {
                            _columns[cc].SetDataSource(tm, SetSourceCellValue, typeof(bool).Equals(_columns[cc].DataType) ? MultiSelectionRowViewChanged : null);
                        }
                        // Sets each column's header check box from its rows; columns without one
                        // are skipped inside the call.
                        MultiSelectionRowViewChanged(_columns[cc].ColumnId);
                    }
                }
            }
            
            
            // After a rebuild of an initialized grid, the header buttons are hooked again and the
            // first row is selected.
            if (_classInitialized)
            {
                foreach (Widget child in _tree.AllChildren)
                {
                    if (child != null && child is Button)
                        ((Button)child).ExposeEvent += BuildFilterHeaderButton;
                }
                try
                {
                    TreeIter iter;
                    if (_tree.Model.GetIterFirst(out iter))
                        _tree.Selection.SelectIter(iter);
                }
                catch
                {
                }

                if (t && SearchChanged != null)
                    SearchChanged(this, new EventArgs());
                if (g)
                    FilterChanging();
             
            }

        }

        /// <summary>
        /// Builds the widgets around _tree without adding them to the grid: optional search and
        /// filter bars, and, when a column has summaries, a one-row table of summary cells under
        /// the tree. The result is kept in _content for ShowHideGrid.
        /// </summary>
        protected void BuildView()
        {
            _searchField = null;
            Widget sField = null;
            if (_settings.ShowGenericSearch)
                sField = BuildSearchField();

            _filterField = null;
            Widget fField = null;
            if (_settings.ShowGenericFilter)
                fField = BuildFilterField();

            _summaryShowned = false;
            // The tree is taken out of its previous container, a ScrolledWindow in every layout
            // built here, so it can be placed again.
            ScrolledWindow parent = (ScrolledWindow)_tree.Parent;
            if (parent != null)
                parent.Remove(_tree);
            if (_showSummary)
            {
                _summaries.Clear();
                _columnMaxSummaries = 0;

                _summary = new Table(1, (uint)_columns.Count, false) {  BorderWidth = 0 };

                foreach (var c in _columns)
                {
                    Widget w;
                    if (c.Summaries.Count > 0)
                    {
                        if (c.Summaries.Count == 1)
                        {
                            VBox box = new VBox(true, 0);
                            var kv = c.Summaries.First();
                            box.PackStart(BuildSummaryType(kv.Key, kv.Value), false, false, 0);
                            w = box;
                            // _columnMaxSummaries ends as the largest summary count over all
                            // columns: 1 when each column has a single summary, more when one has
                            // several.
                            if (_columnMaxSummaries == 0)
                                _columnMaxSummaries = 1;
                        }
                        else
                        {
                            VBox box = new VBox(true, 0);
                            foreach (var kv in c.Summaries)
                            {
                                box.PackStart(BuildSummaryType(kv.Key, kv.Value), true, true, 0);
                            }
                            w = box;
                            if (_columnMaxSummaries < c.Summaries.Count)
                                _columnMaxSummaries = c.Summaries.Count;
                        }

                        _summaries.Add(c.ColumnId, w);
                        SummaryRefresh(c);
                    }
                    else
                    {
                        w = BuildSummaryType(XDctrGridViewColumn.Summary.none, null);
                        _summaries.Add(c.ColumnId, w);
                    }
                    // Table cell i holds column i's summary, so the summary row follows ColumnId
                    // order.
                    _summary.Attach(w, (uint)c.ColumnId, (uint)(c.ColumnId + 1), 0, 1);
                }

                ScrolledWindow wt1 = new ScrolledWindow() { Child = _tree, HscrollbarPolicy = PolicyType.Never, VscrollbarPolicy = PolicyType.Never };
                ScrolledWindow wt2 = new ScrolledWindow()
                {
                    Child = new Viewport() { Child = _summary, ShadowType = ShadowType.None, BorderWidth = 0 },
                    ShadowType = ShadowType.None,
                    BorderWidth = 0,
                    HscrollbarPolicy = PolicyType.Never,
                    VscrollbarPolicy = PolicyType.Never
                };
                // The tree and the summary share one horizontal adjustment, so scrolling the tree
                // sideways scrolls the summary row with it. Neither shows scrollbars of its own.
                wt1.Hadjustment = wt2.Hadjustment;

                VBox vBox = new VBox(false, ViewUtils.scaleHeight(1));

                if (sField != null || fField != null)
                {
                    if (sField != null)
                        vBox.PackStart(sField, false, true, 0);
                    if (fField != null)
                        vBox.PackStart(fField, false, true, 0);

                    VBox vBoxS = new VBox(false, ViewUtils.scaleHeight(1));
                    vBoxS.PackStart(wt1, true, true, 0);
                    vBoxS.PackStart(wt2, false, false, 0);

                    // With bars, an outer scrolled window supplies the scrollbars for the tree and
                    // the summary together.
                    ScrolledWindow wt3 = new ScrolledWindow() { Child = vBoxS };
                    wt3.Hadjustment = wt1.Hadjustment;
                    wt3.Vadjustment = wt1.Vadjustment;

                    vBox.PackStart(wt3, true, true, 0);
                }
                else
                {
                    // Without bars, the grid's own scrollbars drive the tree's adjustments.
                    this.Hadjustment = wt1.Hadjustment;
                    this.Vadjustment = wt1.Vadjustment;
                    vBox.PackStart(wt1, true, true, 0);
                    vBox.PackStart(wt2, false, false, 0);
                }
                _content = vBox;
            }
            else
            {
                if (sField != null || fField != null)
                {
                    VBox box = new VBox(false, ViewUtils.scaleHeight(5));
                    if (sField != null)
                        box.PackStart(sField, false, false, 0);
                    if (fField != null)
                        box.PackStart(fField, false, false, 0);

                    box.PackStart(new ScrolledWindow() { Child = _tree }, true, true, 0);
                    _content = box;
                }
                else
                {
                    _content = _tree;
                }
            }
        }

        private Widget BuildSearchField()
        {
            // Bar height is 1.2 times the header height, floored, then scaled: a header of 30
            // gives 36 before scaling. The entry font is two points larger than the header font.
            int height = ViewUtils.scaleHeight((int)Math.Floor(_settings.HeaderHeight * 1.2));
            HBox box = new HBox(false, 0);
            _searchField = new Entry()
            {
                HeightRequest = height
            };
            _searchField.ModifyFont(FontDescription.FromString(_settings.HeaderFontFamily + " " + (_settings.HeaderFontSize + 2).ToString()));
            // Every keystroke updates SearchText, so the highlighting follows typing.
            _searchField.Changed += (a, b) =>
            {
                SearchText = _searchField.Text;
                //caso perca o foco e passe para a grid, tem que se sincronizar a pesquisa com a atual seleccção
                _tree.GrabFocus();
                _searchField.GrabFocus();
            };

            XDctrButtonWT kb = new XDctrButtonWT(ButtonType.Keyboard)
            {
                HeightRequest = height - ViewUtils.scaleHeight(4)
            };
            // Opens the on-screen keyboard bound to the search entry.
            kb.Clicked += (a) => new KeyboardWT(this.GetParentWindow(), ref _searchField, false, true);


            box.PackStart(new Gtk.Image("gtk-find", IconSize.Dnd) { WidthRequest = height, HeightRequest = height }, false, false, 0);
            box.PackStart(_searchField, true, true, 0);
            box.PackStart(kb, false, false, 0);
            return box;
        }
        private Widget BuildFilterField()
        {
            int height = ViewUtils.scaleHeight((int)Math.Floor(_settings.HeaderHeight * 1.2));
            HBox box = new HBox(false, 0);
            _filterField = new Entry()
            {
                HeightRequest = height
            };
            _filterField.ModifyFont(FontDescription.FromString(_settings.HeaderFontFamily + " " + (_settings.HeaderFontSize + 2).ToString()));
            // Each keystroke sets FilterText, so the view is refiltered as the user types.
            _filterField.Changed += (a, b) => FilterText = _filterField.Text;

            XDctrButtonWT kb = new XDctrButtonWT(ButtonType.Keyboard)
            {
                HeightRequest = height - ViewUtils.scaleHeight(20)
            };
            kb.Clicked += (a) => new KeyboardWT(this.GetParentWindow(), ref _filterField, false, true);


            box.PackStart(GetIcon("filter", height, height, 0), false, false, 0);
            box.PackStart(_filterField, true, true, 0);
            box.PackStart(kb, false, false, 0);
            return box;
        }

        /// <summary>
        /// Numbers every node of the view model depth-first, parents before children, expanded or
        /// not, keyed by store path. With P0 having children C0 and C1, then P1, "0" is 0, "0;0" is
        /// 1, "0;1" is 2 and "1" is 3. The parents list is the stack used to climb back up when a
        /// level runs out.
        /// </summary>
        protected void BuildMasterDetail()
        {
            _masterDetailIndexes = null;
            TreeIter iter;
            if (_tree != null && _masterDetail != null && _tree.Model.GetIterFirst(out iter))
            {
                int index = 0;
                List<TreeIter> parents = new List<TreeIter>();
                _masterDetailIndexes = new Dictionary<string, int>();
                do
                {
                    _masterDetailIndexes[string.Join(";", _dataSource.GetPath(GetDataSourceIterByViewIter(iter)).Indices)] = index++;
                    TreeIter child;
                    if (_tree.Model.IterChildren(out child, iter))
                    {
                        parents.Add(iter);
                        iter = child;
                    }
                    else
                    {
                        if (!_tree.Model.IterNext(ref iter))
                        {
                            bool found = false;
                            while (parents.Count > 0)
                            {
                                iter = parents.Last();
                                parents.Remove(iter);
                                if (_tree.Model.IterNext(ref iter))
                                {
                                    found = true;
                                    break;
                                }
                            }
                            if (!found)
                                break;
                        }
                    }
                }
                while (true);
            }
        }

        /// <summary>
        /// Recomputes every column's summary labels, but only when summary widgets exist.
        /// </summary>
        protected void RefreshSummary()
        {
            if (_summaries.Count > 0)
            {
                foreach (var col in _columns)
                {
                    SummaryRefresh(col);
                }
            }
        }

        /// <summary>
        /// The order matters. Columns must exist before the store is typed from them, the store
        /// before the models that wrap it, and the models before the view and the master-detail
        /// walk. The content is shown last. _showSummary is reset because AppendColumn only ever
        /// sets it.
        /// </summary>
        protected void BuildBase()
        {
            _showSummary = false;
            BuildColumns();
            SetDataSource();
            BuildModel();
            BuildView();
            BuildMasterDetail();

            ShowHideGrid(false);
        }

        /// <summary>
        /// One-time setup after the first BuildBase. It selects the first row, applies the style
        /// and forwards selection changes. After ShowAll it hooks the tree's Button children, which
        /// BuildFilterHeaderButton treats as column headers.
        /// </summary>
        protected void Init()
        {
            if (!_classInitialized)
            {
                
                if (_tree.Model != null)
                {
                    TreeIter iter;
                    if (_tree.Model.GetIterFirst(out iter))
                        _tree.Selection.SelectIter(iter);
                }
                _classInitialized = true;
                SetStyleSettings();
                _tree.ModifyCursor(new Gdk.Color(0, 255, 0), new Gdk.Color(0, 0, 255));
                _tree.Selection.Changed += (o, e) => RaiseSelectedItemChanged();
           
                ShowAll();

                foreach (Widget child in _tree.AllChildren)
                {
                    if (child != null && child is Button)
                        ((Button)child).ExposeEvent += BuildFilterHeaderButton;
                }
            }
        }

        private void SetStyleSettings()
        {
            _tree.EnableGridLines = _settings.ShowGridLines;
            _tree.ModifyText(StateType.Normal, _settings.RowFontColor);
            // Pango description from the row settings: family Arial, not bold, size 10 gives
            // "Arial 10", and bold gives "Arial Bold 10".
            _tree.ModifyFont(FontDescription.FromString(_settings.RowFontFamily + (_settings.RowFontIsBold ? " Bold " : " ") + _settings.RowFontSize));
            _tree.ModifyBase(StateType.Selected, _settings.SelectedRowColor);
            _tree.ModifyBase(StateType.Active, _settings.SelectedRowColor);
            _tree.ModifyText(StateType.Selected, _settings.SelectedRowFontColor);
            _tree.ModifyText(StateType.Active, _settings.SelectedRowFontColor);
        }
        #endregion Protected Methods

        #region Static Methods
        /// <summary>
        /// Union of two sets in a new set; both inputs are left unchanged.
        /// </summary>
        private static HashSet<T> MergeHashSet<T>(HashSet<T> list1, HashSet<T> list2)
        {
            HashSet<T> result = new HashSet<T>();
            foreach (var item in list1)
            {
                result.Add(item);
            }

            foreach (var item in list2)
            {
                result.Add(item);
            }
            return result;
        }

        private static Gtk.Image GetIcon(string imageName, int width, int height, int widthOffSet, bool isStyle = false)
        {
            return new Gtk.Image(GetIcon(imageName, width, height, isStyle)) { WidthRequest = width + widthOffSet };
        }

        /// <summary>
        /// Loads imageName.png from the style or controls folder at the given size. If the file is
        /// absent it falls back to the embedded resource "32x32.&lt;name&gt;.png", scaled. Returns
        /// null when neither exists.
        /// </summary>
        public static Gdk.Pixbuf GetIcon(string imageName, int width = 25, int height = 25, bool isStyle = false)
        {
            Gdk.Pixbuf im;
            string path = (isStyle ? RalnoRa.Utils.Constant.PathStyle : RalnoRa.Utils.Constant.PathImageControls) + imageName + ".png";
            if (System.IO.File.Exists(path))
            {
                im = new Gdk.Pixbuf(path, width, height);
            }
            else
            {
                im = ResourceManagerUtil.GetPixbuf("32x32." + imageName + ".png");
                if (im != null)
                    im = im.ScaleSimple(width, height, Gdk.InterpType.Bilinear);
            }
            return im;
        }
        #endregion Static Methods

        #region Events functions
        private void GridKeyReleaseEvent(object sender, Gtk.KeyReleaseEventArgs args)
        {
            if (args.Event.Key == Gdk.Key.F2)
            {
                ShowFilter(WindowPosition.CenterOnParent, true);
            }
            else if (args.Event.Key == Gdk.Key.F3)
            {
                ShowSearch(WindowPosition.CenterOnParent, true);
            }
        }

        /// <summary>
        /// In multi-selection mode, recounts the header check of column 0, since filtering changes
        /// which rows count, then raises FilterChanged.
        /// </summary>
        private void FilterChanging()
        {
            if (_multiSelection)
                MultiSelectionRowViewChanged(0);

            if (FilterChanged != null)
                FilterChanged(this, new EventArgs());
        }

        /// <summary>Asks the column's filter and applies it.</summary>
        private void Filter_Clicked(XDctrGridViewColumn column)
        {
            column.Filter.ShowFilterDialog(this.GetParentWindow(), (condition, filter1, filter2) => SetFilterClicked(column, condition, filter1, filter2));
        }

        private void SetFilterClicked(XDctrGridViewColumn column, XDGridColumnFilter.FilterType condition = XDGridColumnFilter.FilterType.None, object filter1 = null, object filter2 = null)
        {
            //caso retorne true então FILTRO alterado
            if (column.Filter.SetFilterValues(condition, filter1, filter2))
                _hasColumnFilter = true;
            else
                _hasColumnFilter = _columns.FirstOrDefault((x) => x.Filter.IsActive) != null;

            // _hasColumnFilter is now true when SetFilterValues reported a change, and otherwise
            // only when some column filter is still active. Clearing the last filter therefore
            // lets FilterTree skip the column tests.
            Refilter();
            FilterChanging();
  
        }

        /// <summary>
        /// _filterModel exists only when CanFilter is set, and callers check that first. The flag
        /// around Refilter stops the sort model from scrolling mid-filter. Every summary is then
        /// recomputed over the new visible rows and VisibleDataChanged is raised.
        /// </summary>
        private void Refilter()
        {
            _isFiltering = true;
            _filterModel.Refilter();
            _isFiltering = false;
            _columns.ForEach((x) => SummaryRefresh(x));
            if (VisibleDataChanged != null)
                VisibleDataChanged(this, new EventArgs());
        }

        private void SetFocusInWidgetOnExposed(object o, ExposeEventArgs args)
        {
            // Runs once: it removes itself and focuses the widget that has just been drawn.
            if (o != null && o is Widget)
            {
                Widget w = (Widget)o;
                w.ExposeEvent -= SetFocusInWidgetOnExposed;
                w.GrabFocus();
            }
        }

        #endregion Events functions
        
        #region DataSource
        /// <summary>
        /// Flat ListStore without master-detail, TreeStore with it. Exactly one of the two fields
        /// is set, and _dataSource points to that one.
        /// </summary>
        protected void SetDataSource(Type[] columnsType)
        {
            if (_masterDetail == null)
            {
                _listSource = new Gtk.ListStore(columnsType);
                _dataSource = _listSource;
                _treeSource = null;
            }
            else
            {
                _treeSource = new Gtk.TreeStore(columnsType);
                _dataSource = _treeSource;
                _listSource = null;
            }
        }

        /// <summary>
        /// Appends at top level in either store.
        /// </summary>
        protected Gtk.TreeIter DataSourceAppendValues(object[] values)
        {
            if (_masterDetail == null)
                return _listSource.AppendValues(values);
            else
                return _treeSource.AppendValues(values);
        }

        protected bool DataSourceRemove(ref TreeIter iter)
        {
            if (_masterDetail == null)
                return _listSource.Remove(ref iter);
            else
                return _treeSource.Remove(ref iter);
        }
        protected void DataSourceClear()
        {
            if (_masterDetail == null)
            {
                if (_listSource != null)
                    _listSource.Clear();
            }
            else
            {
                if (_treeSource != null)
                    _treeSource.Clear();
            }
        }
        #endregion DataSource

        #region Virtual Methods

        /// <summary>
        /// Writes an edited cell back to the _dt row at the same top-level index. An int value for
        /// an enum column is stored as is; anything else is converted to the column's DataType.
        /// Returns the DataType on success, and null when there is no _dt, the value is null, or
        /// the conversion fails.
        /// </summary>
        protected virtual Type SetSourceCellValue(XDctrGridViewColumn column, Gtk.TreeIter iter, object value)
        {
            try
            {
                if (_dt != null && _dataSource != null && column != null && value != null)
                {
                    TreePath path = _dataSource.GetPath(iter);
                    if (path != null && path.Indices.Count() > 0)
                    {
                        if (column.DataType.IsEnum && value is int)
                        {
                            _dt.Rows[path.Indices[0]][column.Field] = value;
                        }
                        else
                        {
                            _dt.Rows[path.Indices[0]][column.Field] = Convert.ChangeType(value, column.DataType);
                        }
                        return column.DataType;
                    }
                }
            }
            catch
            {
            }
            return null;
        }

        #endregion Virtual Methods

        #region Row Helper Methods

        /// <summary>
        /// Source index of a view row. For a flat grid it is the top-level store index. In
        /// master-detail it is the depth-first number from _masterDetailIndexes, so path "1;0"
        /// looks up the first child of the second row. Returns -1 when the path is null.
        /// </summary>
        protected int GetRowIndex(TreeIter iter)
        {
            Gtk.TreePath treePath = _dataSource.GetPath(GetDataSourceIterByViewIter(iter));
            if (treePath != null)
            {
                if (HasMasterDetail)
                    return _masterDetailIndexes[string.Join(";", treePath.Indices)];
                else
                    return treePath.Indices[0];
            }
            return -1;
        }

        /// <summary>
        /// Returns a detached copy of the source row in a new one-row table, with alias columns
        /// added. For an object list, the table's columns are the properties of _listType. Any
        /// error, or a negative index, gives null.
        /// </summary>
        private DataRow GetRow(TreeIter iter)
        {
            try
            {
                DataTable dt;
                int rowIndex = GetRowIndex(iter);
                if (rowIndex >= 0)
                {
                    if (_dt != null)
                    {
                        dt = _dt.Clone();
                        dt.ImportRow(_dt.Rows[rowIndex]);
                        SetAliasExtraColumns(dt);
                        return dt.Rows[0];

                    }
                    else if (dqa != null)
                    {
                        dt = new DataTable();
                        PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(_listType);

                        for (int i = 0; i < properties.Count; i++)
                        {
                            string caption = properties[i].Name;
                            XDctrGridViewColumn.Settings col = _allColumns.FirstOrDefault((x) => x.Field == caption);
                            if (col != null)
                                caption = col.Caption;

                            dt.Columns.Add(new DataColumn(properties[i].Name, properties[i].PropertyType) { Caption = caption });
                        }

                        object[] line = new object[properties.Count];
                        object o = dqa[rowIndex];
                        for (int i = 0; i < line.Length; i++)
                            line[i] = properties[i].GetValue(o);

                        dt.Rows.Add(line);

                        SetAliasExtraColumns(dt);

                        return dt.Rows[0];
                    }
                }
            }
            catch
            {
            }
            return null;

        }

        /// <summary>
        /// Selects the store row at index, read as a top-level path, through its view iter. It
        /// always returns true.
        /// </summary>
        protected bool SetRowIndex(int index)
        {
            TreeIter iter;
            _dataSource.GetIterFromString(out iter, index.ToString());
            _tree.Selection.SelectIter(GetViewIterByDataSourceIter(iter));
            return true;
        }
        protected bool SetRow(DataRow row)
        {
            if (row != null && _dt != null && _dt.Rows.Contains(row))
            {
                return SetRowIndex(_dt.Rows.IndexOf(row));
            }
            return false;
        }

        protected bool SetRow(object row)
        {
            if (row != null)
            {
                if (row is DataRow)
                    return SetRow((DataRow)row);
                else if (dqa != null && dqa.Contains(row))
                {
                    return SetRowIndex(dqa.IndexOf(row));
                }
            }
            return false;
        }

        /// <summary>
        /// Pode ser utilizado para selecção de todas as linhas visíveis, ou extracção de um DataTable com as linhas visíveis do datasource ou para anexar linhas à treeview..etc
        /// </summary>
        /// <param name="rowAction">Ação que se pretende executar quando se navega na treeview. Se o projecto não sofreu mudanças na _tree então o índice fica coerente com _dt.Rows. Para navegar pelo datasource usar o _dataSource e GetDataSourceIterByViewIter(iter)</param>
        protected void AnalizeVisibleRowsOrNodes(TreeIter iter, Action<TreeIter> rowAction)
        {
            // Master-detail walk: depth-first like BuildMasterDetail, but it enters a row's
            // children only when that row is expanded, so collapsed children are skipped. The flat
            // walk calls rowAction for iter and each following row. iter must already be a valid
            // first row.
            if (HasMasterDetail)
            {
                List<TreeIter> parents = new List<TreeIter>();
                do
                {
                    rowAction(iter);

                    TreeIter child;
                    if (_tree.GetRowExpanded(_tree.Model.GetPath(iter)) && _tree.Model.IterChildren(out child, iter))
                    {
                        parents.Add(iter);
                        iter = child;
                    }
                    else
                    {
                        if (!_tree.Model.IterNext(ref iter))
                        {
                            bool found = false;
                            while (parents.Count > 0)
                            {
                                iter = parents.Last();
                                parents.Remove(iter);
                                if (_tree.Model.IterNext(ref iter))
                                {
                                    found = true;
                                    break;
                                }
                            }
                            if (!found)
                                break;
                        }
                    }
                }
                while (true);
            }
            else
            {
                do
                {
                    rowAction(iter);
                }
                while (_tree.Model.IterNext(ref iter));
            }
        }

        /// <summary>
        /// Removes the layers from the outside in: sort, then filter. The order must mirror
        /// BuildModel, where the filter wraps the store and the sort wraps the filter.
        /// </summary>
        protected TreeIter GetDataSourceIterByViewIter(TreeIter iter)
        {
            if (_settings.CanSort)
                iter = _sortModel.ConvertIterToChildIter(iter);
            if (_settings.CanFilter)
                iter = _filterModel.ConvertIterToChildIter(iter);
            return iter;
        }

        protected TreeIter GetViewIterByDataSourceIter(TreeIter iter)
        {
            // The reverse path: store to filter to sort.
            if (_settings.CanFilter)
                iter = _filterModel.ConvertChildIterToIter(iter);
            if (_settings.CanSort)
                iter = _sortModel.ConvertChildIterToIter(iter);
            return iter;
        }

        #endregion Row Helper Methods

        #region Multiselection

        /// <summary>
        /// Called when the header check of column col changes. It sets that bool on every visible
        /// row to isChecked and writes it to _dt through SetSourceCellValue. The rows are gathered
        /// first and set afterwards, so the walk over the view ends before any value change could
        /// re-sort or refilter it. The guard stops row callbacks from recounting meanwhile. For
        /// column 0, SelectedItemsChanged is raised once at the end.
        /// </summary>
        protected void MultiSelectionHeaderViewChanged(bool isChecked, int col)
        {
            if (!_multiSelectionChangingByCode && _columns.Count > col && _columns[col].Widget is CheckBoxNullableXD)
            {
                TreeIter iter;
                if (_tree.Model.GetIterFirst(out iter))
                {
                    _multiSelectionChangingByCode = true;
                    List<TreeIter> rows = new List<TreeIter>();
                    AnalizeVisibleRowsOrNodes(iter, (actualIter) =>
                    {
                        TreeIter dataIter = GetDataSourceIterByViewIter(actualIter);
                        object o = _dataSource.GetValue(dataIter, col);
                        if (o != null && o is bool && (bool)o != isChecked)
                        {
                            rows.Add(dataIter);
                        }
                    });

                    foreach (TreeIter activeIter in rows)
                    {
                        _dataSource.SetValue(activeIter, col, isChecked);
                        SetSourceCellValue(_columns[col], activeIter, isChecked);
                    }
                    _multiSelectionChangingByCode = false;

                    if (col == 0)
                        RaiseSelectedItemsChanged();
                }
            }
        }

        /// <summary>
        /// Sets the header check of column col from the visible rows holding a bool: all true gives
        /// true, none true gives false, a mix gives null. Three checked out of five gives null.
        /// With no bool rows both counts are 0, so the header is set true. For column 0,
        /// SelectedItemsChanged is raised directly, without the _canFireSelectionChanged gate.
        /// </summary>
        protected void MultiSelectionRowViewChanged(int col)
        {
            if (!_multiSelectionChangingByCode && _columns.Count > col && _columns[col].Widget is CheckBoxNullableXD)
            {
                CheckBoxNullableXD ck = (CheckBoxNullableXD)_columns[col].Widget;

                TreeIter iter;
                if (_tree.Model != null && _tree.Model.GetIterFirst(out iter))
                {
                    _multiSelectionChangingByCode = true;
                    int selectedItems = 0;
                    int totalItems = 0;
                    AnalizeVisibleRowsOrNodes(iter, (actualIter) =>
                    {
                        object o = _dataSource.GetValue(GetDataSourceIterByViewIter(actualIter), col);
                        if (o != null && o is bool)
                        {
                            totalItems++;
                            if ((bool)o)
                                selectedItems++;
                        }
                    });

                    if (selectedItems == totalItems)
                    {
                        if (ck.Value != true)
                            ck.Value = true;
                    }
                    else if (selectedItems == 0)
                    {
                        if (ck.Value != false)
                            ck.Value = false;
                    }
                    else
                    {
                        if (ck.Value != null)
                            ck.Value = null;
                    }
                    _multiSelectionChangingByCode = false;

                    if (col == 0 && SelectedItemsChanged != null)
                        SelectedItemsChanged(this, new EventArgs());
                }
            }
        }

        #endregion Multiselection

        #region Skin Related Methods

        /// <summary>
        /// Hiding swaps in the blank box at once. Showing removes the current child at once, but
        /// adds _content and shows it on the main loop, so the content appears only after pending
        /// work returns there.
        /// </summary>
        protected void ShowHideGrid(bool hide)
        {
            if (hide)
            {
                if (base.Child != _contentDummie)
                {
                    if (base.Child != null)
                        base.Remove(base.Child);
                    this.Add(_contentDummie);
                }
            }
            else
            {
                if (base.Child != _content)
                {
                    if (base.Child != null)
                        base.Remove(base.Child);

                    Application.Invoke((a, e) =>
                    {
                        this.Add(_content);
                        this.ShowAll();
                    });
                }
                else
                {
                    Application.Invoke((a, e) =>
                    {
                        this.ShowAll();
                    });
                }
            }
            
        }

        protected void RaiseSelectedItemChanged()
        {
            // Both raise helpers fire only when events are allowed and a listener is attached.
            if (_canFireSelectionChanged && SelectedItemChanged != null)
                SelectedItemChanged(this, new EventArgs());
        }

        protected void RaiseSelectedItemsChanged()
        {
            if (_canFireSelectionChanged && SelectedItemsChanged != null)
                SelectedItemsChanged(this, new EventArgs());
        }

        /// <summary>
        /// For each column with an alias, adds a column named by the alias holding the field's
        /// values, unless the table already has it or lacks the field. With field price and alias
        /// price2, each row gets price2 = price, so a lookup by alias or by field finds the value.
        /// </summary>
        protected void SetAliasExtraColumns(DataTable dataTable)
        {
            foreach (XDctrGridViewColumn.Settings col in _allColumns)
            {
                if (!string.IsNullOrEmpty(col.FieldAlias))
                {
                    if (!dataTable.Columns.Contains(col.FieldAlias) && dataTable.Columns.Contains(col.Field))
                    {
                        //guardar
                        dataTable.Columns.Add(new DataColumn(col.FieldAlias, col.DataType != null ? col.DataType : dataTable.Columns[col.Field].DataType) { Caption = col.Caption });
                        foreach (DataRow r in dataTable.Rows)
                            r[col.FieldAlias] = r[col.Field];
                    }
                }
            }
        }
        #endregion Skin Related Methods


        #region Summary Methods

        /// <summary>
        /// Builds one summary cell: a framed 16-pixel icon for the kind, then the label holding its
        /// value. none, or any other kind, gives a plain grey box that fills the cell of a column
        /// without summaries.
        /// </summary>
        private Widget BuildSummaryType(XDctrGridViewColumn.Summary summary, Label value)
        {
            Widget w;
            Gtk.Image image;
            switch (summary)
            {
                case XDctrGridViewColumn.Summary.count:
                    image = new Gtk.Image(GetIcon("summaryCount", 16, 16)) { WidthRequest = 20, HeightRequest = 20 };
                    break;
                case XDctrGridViewColumn.Summary.sum:
                    image = new Gtk.Image(GetIcon("summarySum", 16, 16)) { WidthRequest = 20, HeightRequest = 20 };
                    break;
                case XDctrGridViewColumn.Summary.average:
                    image = new Gtk.Image(GetIcon("summaryAverage", 16, 16)) { WidthRequest = 20, HeightRequest = 20 };
                    break;
                case XDctrGridViewColumn.Summary.min:
                    image = new Gtk.Image(GetIcon("summaryMin", 16, 16)) { WidthRequest = 20, HeightRequest = 20 };
                    break;
                case XDctrGridViewColumn.Summary.max:
                    image = new Gtk.Image(GetIcon("summaryMax", 16, 16)) { WidthRequest = 20, HeightRequest = 20 };
                    break;
                case XDctrGridViewColumn.Summary.countChecked:
                    image = new Gtk.Image(GetIcon("check2", 16, 16, true)) { WidthRequest = 20, HeightRequest = 20 };
                    break;
                case XDctrGridViewColumn.Summary.countUnchecked:
                    image = new Gtk.Image(GetIcon("check1", 16, 16, true)) { WidthRequest = 20, HeightRequest = 20 };
                    break;
                case XDctrGridViewColumn.Summary.custom:
                    image = new Gtk.Image(GetIcon("summaryExpression", 16, 16)) { WidthRequest = 20, HeightRequest = 20 };
                    break;
                default:
                    image = null;
                    break;
            }

            if (image != null)
            {
                HBox box = new HBox(false, 0);
                box.PackStart(new Gtk.Frame() { Child = image, BorderWidth = 4 }, false, false, 0);
                box.PackStart(value, true, true, 0);
                w = box;
            }
            else
            {
                w = new EventBox();
                w.ModifyBg(StateType.Normal, new Gdk.Color(220, 220, 220));
            }
            return w;
        }

        /// <summary>
        /// Dispatches on the column's DataType, as GetSummariesFromColumns does. A null DataType
        /// falls through to count only. If the calculation fails or throws, all of the column's
        /// labels are cleared.
        /// </summary>
        private void SummaryRefresh(XDctrGridViewColumn column)
        {
            bool success = true;
            try
            {
                if (column.Summaries.Count > 0)
                {
                    if (_canSum.Contains(column.DataType))
                    {
                        success = SummarySum(column);
                    }
                    else if (_canMinAndMax.Contains(column.DataType))
                    {
                        success = SummaryMinAndMax(column);
                    }
                    else if (typeof(bool).Equals(column.DataType))
                    {
                        success = SummaryCheckAndUncheck(column);
                    }
                    else
                    {
                        success = SummaryCount(column);
                    }
                }

            }
            catch
            {
                success = false;
            }

            if (!success)
            {
                foreach (var s in column.Summaries.Values)
                    s.Text = null;
            }
        }

        /// <summary>
        /// Walks the top-level visible rows, reading store values as decimals, and the first value
        /// seeds count, total, min and max. Any value that cannot be converted stops the walk and
        /// reports failure, so SummaryRefresh clears the labels. With 3, 7 and 5, count is 3, sum
        /// 15, min 3, max 7 and average 5.
        /// </summary>
        private bool SummarySum(XDctrGridViewColumn column)
        {
            bool success = true;
            TreeIter iter;
            if (_tree.Model.GetIterFirst(out iter))
            {
                IComparable valor;
                if (ObjectConverter.TryParse(_dataSource.GetValue(GetDataSourceIterByViewIter(iter), column.ColumnId) as IComparable, typeof(decimal), out valor))
                {
                    decimal t = (decimal)valor;
                    int c = 1;
                    decimal total = t;
                    decimal min = t;
                    decimal max = t;
                    while (_tree.Model.IterNext(ref iter))
                    {
                        if (ObjectConverter.TryParse(_dataSource.GetValue(GetDataSourceIterByViewIter(iter), column.ColumnId) as IComparable, typeof(decimal), out valor))
                        {
                            c++;
                            t = (decimal)valor;
                            total += t;

                            if (t < min)
                                min = t;
                            else if (t > max)
                                max = t;

                        }
                        else
                        {
                            success = false;
                            break;
                        }
                    }

                    _tree.Model.GetIterFirst(out iter);
                    IComparable v;
                    foreach (KeyValuePair<XDctrGridViewColumn.Summary, Label> kv in column.Summaries)
                    {
                        switch (kv.Key)
                        {
                            case XDctrGridViewColumn.Summary.count:
                                kv.Value.Text = c.ToString();
                                break;
                            case XDctrGridViewColumn.Summary.sum:
                                if (ObjectConverter.TryParse(total, column.DataType, out v))
                                    kv.Value.Text = RenderCellValueFormat(v, column);
                                else
                                    kv.Value.Text = null;
                                break;
                            case XDctrGridViewColumn.Summary.average:
                                // An int average is shown with two decimals, so 1 and 2 give 1.50.
                                // Other types are converted back to the column's type and use its
                                // format.
                                if (typeof(int).Equals(column.DataType))
                                {
                                    if (ObjectConverter.TryParse((decimal)(total / c), typeof(decimal), out v))
                                        kv.Value.Text = string.Format("{0:0.00}", v);
                                    else
                                        kv.Value.Text = null;
                                }
                                else
                                {
                                    if (ObjectConverter.TryParse((decimal)(total / c), column.DataType, out v))
                                        kv.Value.Text = RenderCellValueFormat(v, column);
                                    else
                                        kv.Value.Text = null;
                                }
                                break;
                            case XDctrGridViewColumn.Summary.min:
                                if (ObjectConverter.TryParse(min, column.DataType, out v))
                                    kv.Value.Text = RenderCellValueFormat(v, column);
                                else
                                    kv.Value.Text = null;
                                break;
                            case XDctrGridViewColumn.Summary.max:
                                if (ObjectConverter.TryParse(max, column.DataType, out v))
                                    kv.Value.Text = RenderCellValueFormat(v, column);
                                else
                                    kv.Value.Text = null;
                                break;
                        }
                    }
                }
                else
                    success = false;
            }
            else
                success = false;
            return success;
        }

        /// <summary>
        /// Handles String, DateTime and TimeSpan columns by type name, giving count, min and max
        /// only. Strings compare through Compare, so "10", "9", "100" give min "9" and max "100",
        /// not text order. Any other type name leaves the labels untouched and reports success.
        /// </summary>
        private bool SummaryMinAndMax(XDctrGridViewColumn column)
        {
            bool success = true;
            TreeIter iter;
            if (_tree.Model.GetIterFirst(out iter))
            {
                IComparable valor;
                string t = column.DataType.Name;
                switch (t)
                {
                    case "String":
                        if (ObjectConverter.TryParse(_dataSource.GetValue(GetDataSourceIterByViewIter(iter), column.ColumnId) as IComparable, typeof(string), out valor))
                        {
                            string model;
                            int c = 1;
                            string min = model = (string)valor;
                            string max = model;
                            while (_tree.Model.IterNext(ref iter))
                            {
                                if (ObjectConverter.TryParse(_dataSource.GetValue(GetDataSourceIterByViewIter(iter), column.ColumnId) as IComparable, typeof(string), out valor))
                                {
                                    c++;
                                    model = (string)valor;
                                    if (Compare(model, min) < 0)
                                        min = model;
                                    else if (Compare(model, max) > 0)
                                        max = model;
                                }
                                else
                                {
                                    success = false;
                                    break;
                                }
                            }
                            foreach (KeyValuePair<XDctrGridViewColumn.Summary, Label> kv in column.Summaries)
                            {
                                IComparable v;
                                switch (kv.Key)
                                {
                                    case XDctrGridViewColumn.Summary.count:
                                        kv.Value.Text = c.ToString();
                                        break;
                                    case XDctrGridViewColumn.Summary.min:
                                        if (ObjectConverter.TryParse(min, column.DataType, out v))
                                            kv.Value.Text = RenderCellValueFormat(v, column);
                                        else
                                            kv.Value.Text = null;
                                        break;
                                    case XDctrGridViewColumn.Summary.max:
                                        if (ObjectConverter.TryParse(max, column.DataType, out v))
                                            kv.Value.Text = RenderCellValueFormat(v, column);
                                        else
                                            kv.Value.Text = null;
                                        break;
                                }
                            }
                        }
                        else
                            success = false;
                        break;
                    case "DateTime":
                        if (ObjectConverter.TryParse(_dataSource.GetValue(GetDataSourceIterByViewIter(iter), column.ColumnId) as IComparable, typeof(DateTime), out valor))
                        {
                            DateTime model;
                            int c = 1;
                            DateTime min = model = (DateTime)valor;
                            DateTime max = model;
                            while (_tree.Model.IterNext(ref iter))
                            {
                                if (ObjectConverter.TryParse(_dataSource.GetValue(GetDataSourceIterByViewIter(iter), column.ColumnId) as IComparable, typeof(DateTime), out valor))
                                {
                                    c++;
                                    model = (DateTime)valor;
                                    if (model < min)
                                        min = model;
                                    else if (model > max)
                                        max = model;
                                }
                                else
                                {
                                    success = false;
                                    break;
                                }
                            }
                            IComparable v;
                            foreach (KeyValuePair<XDctrGridViewColumn.Summary, Label> kv in column.Summaries)
                            {
                                switch (kv.Key)
                                {
                                    case XDctrGridViewColumn.Summary.count:
                                        kv.Value.Text = c.ToString();
                                        break;
                                    case XDctrGridViewColumn.Summary.min:
                                        if (ObjectConverter.TryParse(min, column.DataType, out v))
                                            kv.Value.Text = RenderCellValueFormat(v, column);
                                        else
                                            kv.Value.Text = null;
                                        break;
                                    case XDctrGridViewColumn.Summary.max:
                                        if (ObjectConverter.TryParse(max, column.DataType, out v))
                                            kv.Value.Text = RenderCellValueFormat(v, column);
                                        else
                                            kv.Value.Text = null;
                                        break;
                                }
                            }
                        }
                        else
                            success = false;
                        break;
                    case "TimeSpan":
                        if (ObjectConverter.TryParse(_dataSource.GetValue(GetDataSourceIterByViewIter(iter), column.ColumnId) as IComparable, typeof(TimeSpan), out valor))
                        {
                            TimeSpan model;
                            int c = 1;
                            TimeSpan min = model = (TimeSpan)valor;
                            TimeSpan max = model;
                            while (_tree.Model.IterNext(ref iter))
                            {
                                if (ObjectConverter.TryParse(_dataSource.GetValue(GetDataSourceIterByViewIter(iter), column.ColumnId) as IComparable, typeof(TimeSpan), out valor))
                                {
                                    c++;
                                    model = (TimeSpan)valor;
                                    if (model < min)
                                        min = model;
                                    else if (model > max)
                                        max = model;
                                }
                                else
                                {
                                    success = false;
                                    break;
                                }
                            }
                            foreach (KeyValuePair<XDctrGridViewColumn.Summary, Label> kv in column.Summaries)
                            {
                                IComparable v;
                                switch (kv.Key)
                                {
                                    case XDctrGridViewColumn.Summary.count:
                                        kv.Value.Text = c.ToString();
                                        break;
                                    case XDctrGridViewColumn.Summary.min:
                                        if (ObjectConverter.TryParse(min, column.DataType, out v))
                                            kv.Value.Text = RenderCellValueFormat(v, column);
                                        else
                                            kv.Value.Text = null;
                                        break;
                                    case XDctrGridViewColumn.Summary.max:
                                        if (ObjectConverter.TryParse(max, column.DataType, out v))
                                            kv.Value.Text = RenderCellValueFormat(v, column);
                                        else
                                            kv.Value.Text = null;
                                        break;
                                }
                            }
                        }
                        else
                            success = false;
                        break;
                }
            }
            else
                success = false;
            return success;
        }

        /// <summary>
        /// Counts the bool values of the visible rows: five rows with two true give count 5,
        /// checked 2 and unchecked 3. With no rows it returns true without touching the labels, so
        /// they keep their previous text.
        /// </summary>
        private bool SummaryCheckAndUncheck(XDctrGridViewColumn column)
        {
            bool success = true;
            TreeIter iter;
            if (_tree.Model.GetIterFirst(out iter))
            {
                IComparable valor;
                if (ObjectConverter.TryParse(_dataSource.GetValue(GetDataSourceIterByViewIter(iter), column.ColumnId) as IComparable, typeof(bool), out valor))
                {
                    int t = 1;
                    int vtrue = (bool)valor ? 1 : 0;
                    while (_tree.Model.IterNext(ref iter))
                    {
                        if (ObjectConverter.TryParse(_dataSource.GetValue(GetDataSourceIterByViewIter(iter), column.ColumnId) as IComparable, typeof(bool), out valor))
                        {
                            t++;
                            if ((bool)valor)
                                vtrue++;
                        }
                        else
                        {
                            success = false;
                            break;
                        }
                    }

                    foreach (KeyValuePair<XDctrGridViewColumn.Summary, Label> kv in column.Summaries)
                    {
                        switch (kv.Key)
                        {
                            case XDctrGridViewColumn.Summary.count:
                                kv.Value.Text = t.ToString();
                                break;
                            case XDctrGridViewColumn.Summary.countChecked:
                                kv.Value.Text = vtrue.ToString();
                                break;
                            case XDctrGridViewColumn.Summary.countUnchecked:
                                kv.Value.Text = (t - vtrue).ToString();
                                break;
                        }
                    }
                }
                else
                    success = false;
            }
            return success;
        }

        /// <summary>
        /// Counts the top-level visible rows into the count label. With no rows the labels are left
        /// as they were.
        /// </summary>
        private bool SummaryCount(XDctrGridViewColumn column)
        {
            bool success = true;
            TreeIter iter;
            if (_tree.Model.GetIterFirst(out iter))
            {
                int t = 1;
                while (_tree.Model.IterNext(ref iter))
                {
                    t++;
                }

                foreach (KeyValuePair<XDctrGridViewColumn.Summary, Label> kv in column.Summaries)
                {
                    switch (kv.Key)
                    {
                        case XDctrGridViewColumn.Summary.count:
                            kv.Value.Text = t.ToString();
                            break;
                    }
                }
            }
            return success;
        }

        /// <summary>
        /// Single-result variant used by GetSummary. A value that cannot be converted ends the walk
        /// without failing, and the result covers the rows before it: 4, "x", 6 give count 1 and
        /// sum 4. Count is returned as an int; other kinds as formatted text, or null.
        /// </summary>
        private object SummarySum(XDctrGridViewColumn column, XDctrGridViewColumn.Summary summary)
        {
            TreeIter iter;
            if (_tree.Model.GetIterFirst(out iter))
            {
                IComparable valor;
                if (ObjectConverter.TryParse(_dataSource.GetValue(GetDataSourceIterByViewIter(iter), column.ColumnId) as IComparable, typeof(decimal), out valor))
                {
                    decimal t = (decimal)valor;
                    int c = 1;
                    decimal total = t;
                    decimal min = t;
                    decimal max = t;
                    while (_tree.Model.IterNext(ref iter))
                    {
                        if (ObjectConverter.TryParse(_dataSource.GetValue(GetDataSourceIterByViewIter(iter), column.ColumnId) as IComparable, typeof(decimal), out valor))
                        {
                            c++;
                            t = (decimal)valor;
                            total += t;

                            if (t < min)
                                min = t;
                            else if (t > max)
                                max = t;
                        }
                        else
                        {
                            break;
                        }
                    }

                    _tree.Model.GetIterFirst(out iter);
                    IComparable v;
                    switch (summary)
                    {
                        case XDctrGridViewColumn.Summary.count:
                            return c;
                        case XDctrGridViewColumn.Summary.sum:
                            if (ObjectConverter.TryParse(total, column.DataType, out v))
                                return RenderCellValueFormat(v, column);
                            break;
                        case XDctrGridViewColumn.Summary.average:
                            if (typeof(int).Equals(column.DataType))
                            {
                                if (ObjectConverter.TryParse((decimal)(total / c), typeof(decimal), out v))
                                    return string.Format("{0:0.00}", v);
                            }
                            else
                            {
                                if (ObjectConverter.TryParse((decimal)(total / c), column.DataType, out v))
                                    return RenderCellValueFormat(v, column);
                            }
                            break;
                        case XDctrGridViewColumn.Summary.min:
                            if (ObjectConverter.TryParse(min, column.DataType, out v))
                                return RenderCellValueFormat(v, column);
                            break;
                        case XDctrGridViewColumn.Summary.max:
                            if (ObjectConverter.TryParse(max, column.DataType, out v))
                                return RenderCellValueFormat(v, column);
                            break;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// DataTable variant over the rows passed, read by alias or field. Any value that cannot be
        /// converted makes it return null. min and max start from the first row. Results are keyed
        /// by the summary labels. With no rows, count is 0, and asking for an average divides a
        /// decimal by zero, which the catch turns into null.
        /// </summary>
        protected Dictionary<string, string> SummarySum(DataTable dt, XDctrGridViewColumn.Settings column, HashSet<XDctrGridViewColumn.Summary> summaryTypes)
        {
            try
            {
                IComparable valor;
                int c = 0;
                decimal t = default(decimal);
                decimal total = default(decimal);
                decimal min = default(decimal);
                decimal max = default(decimal);

                string field = string.IsNullOrEmpty(column.FieldAlias) ? column.Field : column.FieldAlias;
                foreach (DataRow row in dt.Rows)
                {
                    if (ObjectConverter.TryParse(row[field] as IComparable, typeof(decimal), out valor))
                    {
                        c++;
                        t = (decimal)valor;
                        total += t;

                        if (c == 1)
                            min = max = t;
                        else if (t < min)
                            min = t;
                        else if (t > max)
                            max = t;

                    }
                    else
                    {
                        return null;
                    }
                }

                Dictionary<string, string> returnValue = new Dictionary<string, string>();
                if (summaryTypes.Contains(XDctrGridViewColumn.Summary.count))
                    returnValue.Add(XDctrGridViewColumn.SummaryLabels[XDctrGridViewColumn.Summary.count], c.ToString());

                if (summaryTypes.Contains(XDctrGridViewColumn.Summary.sum))
                    returnValue.Add(XDctrGridViewColumn.SummaryLabels[XDctrGridViewColumn.Summary.sum], SummaryValueFormat(total, column.DataType, column.Format));

                if (summaryTypes.Contains(XDctrGridViewColumn.Summary.average))
                {
                    if (typeof(int).Equals(column.DataType))
                        returnValue.Add(XDctrGridViewColumn.SummaryLabels[XDctrGridViewColumn.Summary.average], SummaryValueFormat((decimal)(total / c), typeof(decimal), "0.00"));
                    else
                        returnValue.Add(XDctrGridViewColumn.SummaryLabels[XDctrGridViewColumn.Summary.average], SummaryValueFormat((decimal)(total / c), column.DataType, column.Format));
                }

                if (summaryTypes.Contains(XDctrGridViewColumn.Summary.min))
                    returnValue.Add(XDctrGridViewColumn.SummaryLabels[XDctrGridViewColumn.Summary.min], SummaryValueFormat(min, column.DataType, column.Format));

                if (summaryTypes.Contains(XDctrGridViewColumn.Summary.max))
                    returnValue.Add(XDctrGridViewColumn.SummaryLabels[XDctrGridViewColumn.Summary.max], SummaryValueFormat(max, column.DataType, column.Format));

                return returnValue;
            }
            catch
            { }
            return null;
        }

        /// <summary>
        /// Min and max over the rows passed, read by alias or field. Null or empty values are
        /// counted but not compared, and an empty min or max string means none seen yet. Any
        /// unconvertible value returns null, and so does a type name outside the three handled
        /// cases.
        /// </summary>
        protected Dictionary<string, string> SummaryMinAndMax(DataTable dt, XDctrGridViewColumn.Settings column, HashSet<XDctrGridViewColumn.Summary> summaryTypes)
        {
            try
            {
                int c = 0;
                IComparable valor;
                string t = column.DataType.Name;
                switch (t)
                {
                    case "String":
                        {
                            string model = string.Empty;
                            string min = model;
                            string max = model;
                            string field = string.IsNullOrEmpty(column.FieldAlias) ? column.Field : column.FieldAlias;
                            foreach (DataRow row in dt.Rows)
                            {
                                if (ObjectConverter.TryParse(row[field] as IComparable, typeof(string), out valor))
                                {
                                    c++;
                                    model = (string)valor;


                                    if (!string.IsNullOrEmpty(model))
                                    {
                                        if (string.IsNullOrEmpty(min))
                                            min = model;
                                        else if (Compare(model, min) < 0)
                                            min = model;

                                        if (string.IsNullOrEmpty(max))
                                            max = model;
                                        else if (Compare(model, max) > 0)
                                            max = model;
                                    }
                                }
                                else
                                {
                                    return null;
                                }
                            }
                            Dictionary<string, string> returnValue = new Dictionary<string, string>();
                            if (summaryTypes.Contains(XDctrGridViewColumn.Summary.count))
                                returnValue.Add(XDctrGridViewColumn.SummaryLabels[XDctrGridViewColumn.Summary.count], c.ToString());

                            if (summaryTypes.Contains(XDctrGridViewColumn.Summary.min))
                                returnValue.Add(XDctrGridViewColumn.SummaryLabels[XDctrGridViewColumn.Summary.min], SummaryValueFormat(min, column.DataType, column.Format));

                            if (summaryTypes.Contains(XDctrGridViewColumn.Summary.max))
                                returnValue.Add(XDctrGridViewColumn.SummaryLabels[XDctrGridViewColumn.Summary.max], SummaryValueFormat(max, column.DataType, column.Format));
                            return returnValue;
                        }
                    case "DateTime":
                        {
                            DateTime? model = null;
                            DateTime? min = null;
                            DateTime? max = null;
                            string field = string.IsNullOrEmpty(column.FieldAlias) ? column.Field : column.FieldAlias;
                            foreach (DataRow row in dt.Rows)
                            {
                                if (ObjectConverter.TryParse(row[field] as IComparable, typeof(DateTime), out valor))
                                {
                                    c++;
                                    model = (DateTime?)valor;
                                    if (model.HasValue)
                                    {
                                        if (!min.HasValue)
                                            min = model;
                                        else if (model < min)
                                            min = model;

                                        if (!max.HasValue)
                                            max = model;
                                        else if (model > max)
                                            max = model;
                                    }

                                }
                                else
                                {
                                    return null;
                                }
                            }

                            Dictionary<string, string> returnValue = new Dictionary<string, string>();
                            if (summaryTypes.Contains(XDctrGridViewColumn.Summary.count))
                                returnValue.Add(XDctrGridViewColumn.SummaryLabels[XDctrGridViewColumn.Summary.count], c.ToString());

                            if (summaryTypes.Contains(XDctrGridViewColumn.Summary.min))
                                returnValue.Add(XDctrGridViewColumn.SummaryLabels[XDctrGridViewColumn.Summary.min], SummaryValueFormat(min, column.DataType, column.Format));

                            if (summaryTypes.Contains(XDctrGridViewColumn.Summary.max))
                                returnValue.Add(XDctrGridViewColumn.SummaryLabels[XDctrGridViewColumn.Summary.max], SummaryValueFormat(max, column.DataType, column.Format));
                            return returnValue;
                        }

                    case "TimeSpan":
                        {
                            TimeSpan? model = null;
                            TimeSpan? min = null;
                            TimeSpan? max = null;
                            string field = string.IsNullOrEmpty(column.FieldAlias) ? column.Field : column.FieldAlias;
                            foreach (DataRow row in dt.Rows)
                            {
                                if (ObjectConverter.TryParse(row[field] as IComparable, typeof(TimeSpan), out valor))
                                {
                                    c++;
                                    model = (TimeSpan?)valor;
                                    if (model.HasValue)
                                    {
                                        if (!min.HasValue)
                                            min = model;
                                        else if (model < min)
                                            min = model;

                                        if (!max.HasValue)
                                            max = model;
                                        else if (model > max)
                                            max = model;
                                    }

                                }
                                else
                                {
                                    return null;
                                }
                            }
                            Dictionary<string, string> returnValue = new Dictionary<string, string>();
                            if (summaryTypes.Contains(XDctrGridViewColumn.Summary.count))
                                returnValue.Add(XDctrGridViewColumn.SummaryLabels[XDctrGridViewColumn.Summary.count], c.ToString());

                            if (summaryTypes.Contains(XDctrGridViewColumn.Summary.min))
                                returnValue.Add(XDctrGridViewColumn.SummaryLabels[XDctrGridViewColumn.Summary.min], SummaryValueFormat(min, column.DataType, column.Format));

                            if (summaryTypes.Contains(XDctrGridViewColumn.Summary.max))
                                returnValue.Add(XDctrGridViewColumn.SummaryLabels[XDctrGridViewColumn.Summary.max], SummaryValueFormat(max, column.DataType, column.Format));
                            return returnValue;
                        }
                }
            }
            catch
            { }
            return null;
        }

        /// <summary>
        /// Counts rows and true values, and derives false values as the difference. Any value that
        /// is not a bool makes it return null.
        /// </summary>
        protected Dictionary<string, string> SummaryCheckAndUncheck(DataTable dt, XDctrGridViewColumn.Settings column, HashSet<XDctrGridViewColumn.Summary> summaryTypes)
        {
            try
            {
                int c = 0;
                int vtrue = 0;

                IComparable valor;
                string field = string.IsNullOrEmpty(column.FieldAlias) ? column.Field : column.FieldAlias;
                foreach (DataRow c1 in dt.Rows)
                {
                    if (ObjectConverter.TryParse(c1[field] as IComparable, typeof(bool), out valor))
                    {
                        c++;
                        if ((bool)valor)
                            vtrue++;
                    }
                    else
                    {
                        return null;
                    }
                }

                Dictionary<string, string> returnValue = new Dictionary<string, string>();
                if (summaryTypes.Contains(XDctrGridViewColumn.Summary.count))
                    returnValue.Add(XDctrGridViewColumn.SummaryLabels[XDctrGridViewColumn.Summary.count], c.ToString());
                if (summaryTypes.Contains(XDctrGridViewColumn.Summary.countChecked))
                    returnValue.Add(XDctrGridViewColumn.SummaryLabels[XDctrGridViewColumn.Summary.countChecked], vtrue.ToString());
                if (summaryTypes.Contains(XDctrGridViewColumn.Summary.countUnchecked))
                    returnValue.Add(XDctrGridViewColumn.SummaryLabels[XDctrGridViewColumn.Summary.countUnchecked], (c - vtrue).ToString());

                return returnValue;
            }
            catch
            { }
            return null;
        }

        /// <summary>
        /// Count is simply the number of rows passed in.
        /// </summary>
        protected Dictionary<string, string> SummaryCount(DataTable dt, XDctrGridViewColumn.Settings column, HashSet<XDctrGridViewColumn.Summary> summaryTypes)
        {
            try
            {
                Dictionary<string, string> returnValue = new Dictionary<string, string>();
                if (summaryTypes.Contains(XDctrGridViewColumn.Summary.count))
                    returnValue.Add(XDctrGridViewColumn.SummaryLabels[XDctrGridViewColumn.Summary.count], dt.Rows.Count.ToString());

                return returnValue;
            }
            catch
            { }
            return null;
        }

        /// <summary>
        /// Converts the value to the column's type, then formats it as RenderCellValueFormat does:
        /// format "N2" builds "{0:N2}", and no format uses ToString.
        /// </summary>
        protected string SummaryValueFormat(IComparable value, Type dataType, string format)
        {
            IComparable valor;
            ObjectConverter.TryParse(value, dataType, out valor);
            if (!string.IsNullOrEmpty(format))
                return string.Format("{0:" + format + "}", valor);
            else
                return valor.ToString();
        }

        #endregion Summary Methods

    }
}
