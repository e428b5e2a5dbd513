/*
 * A Gtk tree view column built from a column Settings plus grid-wide settings. It picks the header
 * widget, widths, summary labels, filter and sort helpers, and a single cell renderer, chosen
 * first by a values map and otherwise by data type. SetDataSource stores the column, the model and
 * two callbacks in that renderer's Data hashtable. The static edit handlers read them back through
 * GetGridStruct, which unwraps sort and filter models down to the ListStore or TreeStore before
 * writing. Until SetDataSource runs, edits are not written. The header methods pack filter and
 * sort buttons into a caller's HBox, and implicit operators convert between Settings, this column
 * and the framework's BasicColumn.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalnoRa.Framework;
using RalnoRa.Utils;
using Gtk;
using static RalnoRa.Utils.Localization;

namespace XRest
{
    public class XDctrGridViewColumn : Gtk.TreeViewColumn
    {
        /// <summary>
        /// Maps an alignment to a renderer Xalign. HAlignment.none has no entry, so GetXalign falls
        /// back to the caller's default. The conversion back to Settings searches these values for
        /// an exact match.
        /// </summary>
        private static Dictionary<HAlignment, float> _alignments = new Dictionary<HAlignment,float>() 
            { 
                { HAlignment.left, 0f }, 
                { HAlignment.right, 1f }, 
                { HAlignment.center, 0.5f } 
            };
        /// <summary>
        /// One label per summary flag, translated once when the type is initialized. Summary.none
        /// and Summary.custom have no entry.
        /// </summary>
        public static Dictionary<Summary, string> SummaryLabels = new Dictionary<Summary, string>() {
            { Summary.count, Language.Translate(13567) },
            { Summary.sum, Language.Translate(34926) },
            { Summary.average, Language.Translate(34927) },
            { Summary.min, Language.Translate(34930) },
            { Summary.max, Language.Translate(34929) },
            { Summary.countChecked, Language.Translate(44479) },
            { Summary.countUnchecked, Language.Translate(44480) }
        };

        /// <summary>
        /// Index of this column's value in the tree model. It doubles as the sort column id, and
        /// the edit handlers use it for GetValue and SetValue.
        /// </summary>
        private int _columnId;
        private Gtk.Widget _parent;
        private Type _originalDataType;

        private bool _canEdit;
        private HBox _header;
        private XDGridColumnFilter _filter;
        private XDGridColumnSort _sort;
        private Func<object, object, bool> _boolAction;
        /// <summary>
        /// Copied from the settings and only exposed through SavedFixedWidth; the width actually
        /// applied comes from FixedWidth, MinWidth and MaxWidth.
        /// </summary>
        private int _savedFixedWidth;
        private string _format;
        private Func<System.Data.DataRow, Settings, string> _formatter;
        private Gtk.Widget _label;
        /// <summary>
        /// Stored value to display text, taken as given from Settings.Values.
        /// </summary>
        private Dictionary<object, string> _sourceValues;
        /// <summary>
        /// Display text back to stored value. Duplicate texts keep the first key: {1:"A", 2:"A"}
        /// becomes {"A":1}.
        /// </summary>
        private Dictionary<string, object> _viewValues;
        private Dictionary<Summary, Label> _summaries;

        public int ColumnId
        {
            get { return _columnId; }
            set { _columnId = value; }
        }
        
        public Type OriginalDataType
        {
            get { return _originalDataType; }
        }

        /// <summary>
        /// Title holds the field name set by the constructor; the visible header text comes from
        /// Caption instead.
        /// </summary>
        public string Field
        {
            get { return Title; }
        }

        public string FieldAlias { get; private set; }

        /// <summary>
        /// The alias when it is non-empty, otherwise the field. The BasicColumn conversion uses it
        /// as FieldName.
        /// </summary>
        public string GridField { get; private set; }

        public string Caption { get; private set; }

        public Type DataType { get; set; }

        public bool CanEdit
        {
            get { return _canEdit; }
        }

        /// <summary>
        /// Returns null unless exactly one renderer is packed; the constructor packs one.
        /// </summary>
        public CellRenderer Cell
        {
            get
            {
                if (Cells == null || Cells.Count() != 1)
                    return null;
                else
                    return Cells[0];
            }
        }
        
        public int SavedFixedWidth
        {
            get { return _savedFixedWidth; }
        }

        public HBox Header
        {
            get { return _header; }
            set { _header = value; }
        }

        public XDGridColumnFilter Filter
        {
            get { return _filter; }
        }

        public XDGridColumnSort Sort
        {
            get { return _sort; }
        }

        public Func<object, object, bool> BoolAction
        {
            get { return _boolAction; }
        }

        public Dictionary<object, string> SourceValues
        {
            get { return _sourceValues; }
        }

        public Dictionary<string, object> ViewValues
        {
            get { return _viewValues; }
        }

        public string Format
        {
            get { return _format; }
        }

        public Func<DataRow, Settings, string> Formatter
        {
            get { return _formatter; }
        }

        public Dictionary<Summary, Label> Summaries
        {
            get { return _summaries; }
        }

        /// <summary>
        /// The grid's column number columnId (its value's place in the grid's store), built from the column's
        /// settings and the grid's: the title widget (a check box that sets every row for a selection column),
        /// the widths, the filter and sort parts, and the cell renderer for the data type. The grid sets how the
        /// cells are drawn.
        /// </summary>
        public XDctrGridViewColumn(int columnId, Type originalType, Settings settings, XDctrGridView.settings gridSettings, Gtk.Widget parent)
        {
            // SetColumnSettings runs after these assignments and creates _filter and _sort, so the
            // header methods and SetSettings work only on a constructed column.
            _columnId = columnId;
            _originalDataType = originalType;
            _parent = parent;
            _summaries = new Dictionary<Summary, Label>();
            Title = settings.Field;
            FieldAlias = settings.FieldAlias;
            GridField = String.IsNullOrEmpty(settings.FieldAlias) ? settings.Field : settings.FieldAlias;
            _canEdit = settings.CanEdit;
            _savedFixedWidth = settings.SavedFixedWidth;
            _sourceValues = settings.Values;
            // Null when no values map is given; ComboEdited then writes nothing.
            _viewValues = settings.Values?.GroupBy(x => x.Value).ToDictionary(x => x.Key, x => x.First().Key);
            Visible = settings.Visible;

            // A selection column gets a nullable check box header. Only a non-null value is
            // forwarded to HeaderChanged, together with this column's id.
            if (settings is SelectionColumn selection)
            {
                CheckBoxNullableXD check = new CheckBoxNullableXD();
                check.ValueChanged += (sender, e) =>
                {
                    if (check.Value.HasValue)
                        selection.HeaderChanged?.Invoke(check.Value.Value, _columnId);
                };
                _label = check;
            }
            else
            {
                _label = new Label();
            }
            // Replaces Gtk's default title label with the chosen widget.
            Widget = _label;
            _label.Show();

            // Sets DataType and the caption text before the renderer is built and the label
            // styled. RenderCell resolves the same settings.DataType ?? originalType on its own.
            SetColumnSettings(settings, gridSettings);
            PackStart(RenderCell(originalType, settings, gridSettings, parent), true);
            SetStyleSettings(gridSettings);
        }

        /// <summary>
        /// Plain description of a column used to build it. Caption falls back to Field when it is
        /// empty or null.
        /// </summary>
        public class Settings
        {
            private string _caption;
            
            /// <summary>
            /// Leaves DataType null, so the column's original type chooses the renderer.
            /// </summary>
            public Settings(string field, bool visible, bool canEdit = false)
                : this(field, null, null, visible, canEdit)
            { }

            /// <summary>
            /// Delegates to the full constructor with no alias.
            /// </summary>
            public Settings(string field, Type dataType, bool visible = true, bool canEdit = false)
                : this(field, null, dataType, visible, canEdit)
            { }

            public Settings(string field, string fieldAlias = null, Type dataType = null, bool visible = true, bool canEdit = false)
            {
                Field = field;
                FieldAlias = fieldAlias;
                Visible = visible;
                DataType = dataType;
                CanEdit = canEdit;
            }

            public string Field { get; set; }

            public string FieldAlias { get; set; }

            public string Caption
            {
                get { return String.IsNullOrEmpty(_caption) ? Field : _caption; }
                set { _caption = value; }
            }

            public bool Visible { get; set; }

            public Type DataType { get; set; }

            public bool CanEdit { get; set; }

            public Func<object, object, bool> BoolAction { get; set; }

            public int FixedWidth { get; set; }

            public int SavedFixedWidth { get; set; }

            public int MinWidth { get; set; }
            
            public int MaxWidth { get; set; }

            public HAlignment HorizontalAlignment { get; set; }

            public string Format { get; set; }

            public Func<DataRow, Settings, string> Formatter { get; set; }

            public double? MinValue { get; set; }

            public double? MaxValue { get; set; }

            public double? StepValue { get; set; }

            public Dictionary<object, string> Values { get; set; }

            public Func<XDctrGridViewColumn, Dictionary<object, string>> AllowedValues { get; set; }

            public bool IsBitwise { get; set; }

            public Summary Summaries { get; set; }

            /// <summary>
            /// Returns the Xalign for HorizontalAlignment, or for standart when the alignment is
            /// none. For example, none with standart right gives 1. standart itself must be left,
            /// right or center, or the dictionary lookup throws KeyNotFoundException.
            /// </summary>
            public float GetXalign(HAlignment standart)
            {
                return _alignments.ContainsKey(this.HorizontalAlignment)
                    ? _alignments[this.HorizontalAlignment]
                    : _alignments[standart];
            }

            /// <summary>
            /// MemberwiseClone is shallow: Values, AllowedValues, BoolAction and Formatter are
            /// shared with the original.
            /// </summary>
            public Settings Clone()
            {
                return (Settings)this.MemberwiseClone();
            }

            /// <summary>
            /// Editable only when the column is Editable and not ReadOnly. Center maps to center,
            /// Far to right, and anything else to left; format, values, bitwise flag and formatter
            /// come from the XRest.Util.Column helpers.
            /// </summary>
            public static implicit operator Settings(Column column)
            {
                return new Settings(column.FieldName, column.PropertyType, visible: column.Visible, canEdit: column.Editable && !(column.ReadOnly))

                { 
                    Caption = column.FieldCaption,
                    Format = XRest.Util.Column.GetFormat(column),
					Values = XRest.Util.Column.GetComboFormat(column),
					IsBitwise = XRest.Util.Column.GetIsBitwise(column),
                    Formatter = XRest.Util.Column.GetCellFormatter(column),
                    HorizontalAlignment = column.HorizontalContentAlignment == ColumnHorizontalContentAlignment.Center ? HAlignment.center
                                        : column.HorizontalContentAlignment == ColumnHorizontalContentAlignment.Far ? HAlignment.right
                                        : HAlignment.left
                };
            }

            /// <summary>
            /// Converts each column through the implicit operator above, keeping the list's order.
            /// </summary>
            public static List<Settings> FromFrameWorkColumns(List<Column> columns)
            {
                return (from c in columns select (Settings)c).ToList();
            }

            /// <summary>
            /// Width is FixedWidth, so 0 when the column is not fixed. right maps to Far, center to
            /// Center, and left or none to Near; the field name prefers the alias.
            /// </summary>
            public static implicit operator BasicColumn(Settings column)
            {
                return new BasicColumn()
                {
                    FieldName = String.IsNullOrEmpty(column.FieldAlias) ? column.Field : column.FieldAlias,
                    FieldCaption = column.Caption,
                    Width = column.FixedWidth,
                    HorizontalAlignment = column.HorizontalAlignment == HAlignment.right ? ColumnHorizontalContentAlignment.Far
                        : column.HorizontalAlignment == HAlignment.center ? ColumnHorizontalContentAlignment.Center
                        : ColumnHorizontalContentAlignment.Near
                };
            }

        }

        /// <summary>
        /// Only field, alias, data type, visibility and editability are copied from the given
        /// settings. Widths, format, values, summaries and alignment start at their defaults.
        /// </summary>
        public class SelectionColumn : Settings
        {
            Action<bool, int> _headerChanged;

            public SelectionColumn(Settings settings, Action<bool, int> headerChanged)
                : base(settings.Field, settings.FieldAlias, settings.DataType, settings.Visible, settings.CanEdit)
            {
                _headerChanged = headerChanged;
            }

            public Action<bool, int> HeaderChanged
            {
                get { return _headerChanged; }
            }
        }

        /// <summary>
        /// An editable, visible Boolean column with an empty field name, so RenderCell gives it the
        /// check box renderer with the toggle handler.
        /// </summary>
        public class MultiSelectionColumn : SelectionColumn
        {
            public MultiSelectionColumn(Action<bool, int> headerChanged)
                : base(new Settings("", typeof(Boolean), true, true), headerChanged)
            {
            }
        }

        public enum HAlignment
        {
            none, left, right, center
        }

        /// <summary>
        /// Single bits so flags can be combined; for example sum | max is 2 + 16 = 18.
        /// SetColumnSettings creates one summary label per set bit.
        /// </summary>
        public enum Summary { none = 0, count = 1 << 0, sum = 1 << 1, average = 1 << 2, min = 1 << 3, max = 1 << 4, countChecked = 1 << 5, countUnchecked = 1 << 6, custom = 1 << 7 };

        /// <summary>
        /// Reapplies grid-level settings to an existing column; SetColumnSettings must already have
        /// created _filter.
        /// </summary>
        public void SetSettings(XDctrGridView.settings gridSettings)
        {
            if (this.Cell is CellRendererText)
                ((CellRendererText)this.Cell).Height = gridSettings.RowHeight;
            this.SetStyleSettings(gridSettings);
            // Sort id -1 disables the column's own sort when sorting is switched off.
            this.SortColumnId = gridSettings.CanSort ? this._columnId : -1;
            this.SortIndicator = gridSettings.CanSort;
            this.Clickable = gridSettings.CanSort || gridSettings.CanFilter;
            // SetColumnSettings sets FixedWidth to 1 for every column without a fixed width. So
            // only those columns can be resized, and pinned columns never can.
            this.Resizable = gridSettings.CanResizeColumns && this.FixedWidth == 1;



            // Needs a header installed by one of the Set*Header methods. After
            // SetFilterAndSortHeader, the filter header is the same box as the sort header, so
            // turning filtering off also removes the sort button.
            if (this._header != null && this._filter.Header != null)
            {
                if (gridSettings.CanFilter)
                {
                    if (!((HBox)_header).Children.Contains(_filter.Header))
                    {
                        ((HBox)_header).PackStart(this._filter.Header);
                    }
                }
                else
                {
                    if (((HBox)_header).Children.Contains(_filter.Header))
                    {
                        ((HBox)_header).Remove(this._filter.Header);
                    }
                }
            }

        }

        /// <summary>
        /// Keys are Type objects that GetGridStruct looks up. The selection callback is stored
        /// under typeof(SelectionColumn) even when it is null. Clearing first lets a repeated call
        /// replace the model and callbacks. Requires Cell to be non-null.
        /// </summary>
        public void SetDataSource(TreeModel model, Func<XDctrGridViewColumn, TreeIter, object, Type> SetSourceCellValue, Action<int> selectionChanged = null)
        {
            this.Cell.Data.Clear();
            this.Cell.Data.Add(typeof(XDctrGridViewColumn), this);
            this.Cell.Data.Add(typeof(TreeModel), model);
            this.Cell.Data.Add(typeof(Func<XDctrGridViewColumn, TreeIter, object, Type>), SetSourceCellValue);
            this.Cell.Data.Add(typeof(SelectionColumn), selectionChanged);
        }

        /// <summary>
        /// Detaches the header boxes, then takes each image out of its event box. A Gtk widget can
        /// have only one parent, so this must run before a later Set*Header call packs the same
        /// images again.
        /// </summary>
        public void UnsetFilterAndSortHeader()
        {
            if (_header != null)
            {
                if (_filter.Header != null && ((HBox)_header).Children.Contains(_filter.Header))
                {
                    ((HBox)_header).Remove(_filter.Header);
                }
                if (_sort.Header != null && ((HBox)_header).Children.Contains(_sort.Header))
                {
                    ((HBox)_header).Remove(_sort.Header);
                }
            }

            // The image's parent is the event box created by a Set*Header call, not the header box
            // itself.
            if (_filter.FilterImage.Parent != null)
            {
                Container w = _filter.FilterImage.Parent as Container;
                if (w != null)
                {
                    w.Remove(_filter.FilterImage);
                }
            }
            if (_sort.SortImage.Parent != null)
            {
                Container w = _sort.SortImage.Parent as Container;
                if (w != null)
                {
                    w.Remove(_sort.SortImage);
                }
            }

            // Clears the references so SetSettings skips header handling until a header is
            // installed again.
            _header = null;
            _filter.Header = null;
            _sort.Header = null;
        }

        /// <summary>
        /// Expects FilterImage to have no parent. The 35×35 event box has no visible window, so it
        /// only catches button releases over the image. The expanding empty HBox pushes the button
        /// to the right edge.
        /// </summary>
        public void SetFilterHeader(HBox header, Action<XDctrGridViewColumn> Filter_Clicked)
        {
            _header = header;
            EventBox ebFilter = new EventBox() { VisibleWindow = false, HeightRequest = 35, WidthRequest = 35 };
            ebFilter.Add(_filter.FilterImage);
            ebFilter.ButtonReleaseEvent +=
                (a, b) => Filter_Clicked(this);

            _filter.Header = new HBox(false, 0);
            ((HBox)_filter.Header).PackStart(new HBox(), true, true, 0);
            ((HBox)_filter.Header).PackStart(ebFilter, false, false, 0);
            _filter.Header.ShowAll();
            ((HBox)_header).PackStart(_filter.Header);
        }

        /// <summary>
        /// Same layout as SetFilterHeader, built around SortImage and Sort_Clicked.
        /// </summary>
        public void SetSortHeader(HBox header, Action<XDctrGridViewColumn> Sort_Clicked)
        {
            _header = header;
            EventBox ebSort = new EventBox() { VisibleWindow = false, HeightRequest = 35, WidthRequest = 35 };
            ebSort.Add(_sort.SortImage);
            ebSort.ButtonReleaseEvent +=
                (a, b) => Sort_Clicked(this);

            _sort.Header = new HBox(false, 0);
            ((HBox)_sort.Header).PackStart(new HBox(), true, true, 0);
            ((HBox)_sort.Header).PackStart(ebSort, false, false, 0);
            _sort.Header.ShowAll();
            ((HBox)_header).PackStart(_sort.Header);
        }

        /// <summary>
        /// Builds one box holding both buttons, filter first, and records it as both headers. It is
        /// packed into the header only once, through _filter.Header.
        /// </summary>
        public void SetFilterAndSortHeader(HBox header, Action<XDctrGridViewColumn> Filter_Clicked, Action<XDctrGridViewColumn> Sort_Clicked)
        {
            _header = header;
            EventBox ebFilter = new EventBox() { VisibleWindow = false, HeightRequest = 35, WidthRequest = 35 };
            ebFilter.Add(_filter.FilterImage);
            ebFilter.ButtonReleaseEvent +=
                (a, b) => Filter_Clicked(this);

            EventBox ebSort = new EventBox() { VisibleWindow = false, HeightRequest = 35, WidthRequest = 35 };
            ebSort.Add(_sort.SortImage);
            ebSort.ButtonReleaseEvent +=
                (a, b) => Sort_Clicked(this);

            HBox hbox = new HBox(false, 0);
            hbox.PackStart(new HBox(), true, true, 0);
            hbox.PackStart(ebFilter, false, false, 0);
            hbox.PackStart(ebSort, false, false, 0);
            hbox.ShowAll();
            _filter.Header = hbox;
            _sort.Header = hbox;
            ((HBox)_header).PackStart(_filter.Header);
        }

        /// <summary>
        /// Applies the per-column settings; it also recreates _filter and _sort on each call.
        /// </summary>
        private void SetColumnSettings(XDctrGridViewColumn.Settings settings, XDctrGridView.settings gridSettings)
        {
            this.DataType = settings.DataType ?? this._originalDataType;
            this.Caption = settings.Caption;
            this._boolAction = settings.BoolAction;
            this._summaries.Clear();
            
            if (settings.Summaries != Summary.none)
            {
                // Walks every Summary value and keeps the set bits. For example, Summaries = count
                // | sum (3) yields two labels, keyed count and sum.
                foreach (Summary summary in Enum.GetValues(typeof(Summary)))
                {
                    if (summary != Summary.none && (settings.Summaries & summary) == summary)
                    {
                        Label summaryLabel = new Label() { Xalign = 0.0F };
                        // The Pango description string is family, optional Bold and size, such as
                        // "Sans Bold 10".
                        summaryLabel.ModifyFont(Pango.FontDescription.FromString(gridSettings.RowFontFamily + (gridSettings.RowFontIsBold ? " Bold " : " ") + gridSettings.RowFontSize));
                        this._summaries.Add(summary, summaryLabel);
                    }
                }
            }

            // A positive fixed width pins min, max and fixed width to the same value; 80 gives all
            // three 80.
            if (settings.FixedWidth > 0)
            {
                this.MinWidth = this.MaxWidth = this.FixedWidth = settings.FixedWidth;
            }
            else
            {
                // 1 marks the column as not fixed; SetSettings relies on it to allow resizing.
                this.FixedWidth = 1;
                if (settings.MaxWidth > 0)
                    MaxWidth = settings.MaxWidth;
                if (settings.MinWidth > 0)
                {
                    // A minimum is applied only when there is no maximum or it is below it: min 50
                    // with max 40 is ignored.
                    if (settings.MaxWidth <= 0 || (settings.MaxWidth > 0 && settings.MinWidth < settings.MaxWidth))
                        this.MinWidth = settings.MinWidth;
                }
            }
			
			this._format = settings.Format;
            this._formatter = settings.Formatter;

			// Only a plain label gets the caption, padded with one space each side; a selection
			// check box shows no text.
			if (_label != null && _label is Gtk.Label)
			    ((Gtk.Label)_label).Text = " " + this.Caption + " ";

            // The filter is built from the resolved DataType, so an explicit settings type
            // overrides the model's type.
            this._filter = new XDGridColumnFilter(this.DataType, this._format);
            this._sort = new XDGridColumnSort();
        }

        /// <summary>
        /// Styles only label headers; a selection check box keeps its own look.
        /// </summary>
        private void SetStyleSettings(XDctrGridView.settings gridSettings)
        {
            if (_label != null && _label is Label)
            {
                this._label.HeightRequest = gridSettings.HeaderHeight;
                this._label.ModifyFont(Pango.FontDescription.FromString(gridSettings.HeaderFontFamily + (gridSettings.HeaderFontIsBold ? " Bold " : " ") + gridSettings.HeaderFontSize));
                this._label.ModifyFg(StateType.Normal, gridSettings.HeaderFontColor);
                this._label.ModifyFg(StateType.Active, gridSettings.HeaderFontColor);
                this._label.ModifyFg(StateType.Selected, gridSettings.HeaderFontColor);
                this._label.ShowAll();
            }
        }

        /// <summary>
        /// Picks one renderer, first match wins. A values map comes first whatever the type; then
        /// numeric types get a spin, Boolean a check box, DateTime plain text, and image types a
        /// pixbuf. Anything else gets editable-if-allowed text.
        /// </summary>
        private static CellRenderer RenderCell(Type originalType, Settings settings, XDctrGridView.settings gridSettings, Gtk.Widget parent)
        {
            Type dataType = settings.DataType ?? originalType;

            CellRenderer cellRenderer;
            if (settings.Values != null)
            {
                CellRendererText cbcell;
                // With a fixed map the combo follows CanEdit and the alignment, defaulting to
                // center. With AllowedValues, the bitwise renderer is always editable and keeps
                // the default Xalign.
                if (settings.AllowedValues == null)
                {
                    if (settings.IsBitwise)
                        cbcell = new XDCellRendererComboBitwise(settings.Values) { Mode = CellRendererMode.Activatable, Editable = settings.CanEdit, Xalign = settings.GetXalign(HAlignment.center) };
                    else 
                        cbcell = new XDCellRendererCombo(settings.Values) { Mode = CellRendererMode.Activatable, TextColumn = 0, Editable = settings.CanEdit, Xalign = settings.GetXalign(HAlignment.center) };
                }
                else if (settings.IsBitwise)
                    cbcell = new XDCellRendererComboBitwise(settings.AllowedValues) { Mode = CellRendererMode.Activatable, Editable = true };
                else               
                    cbcell = new XDCellRendererCombo(settings.AllowedValues) { Mode = CellRendererMode.Activatable, TextColumn = 0, Editable = settings.CanEdit, Xalign = settings.GetXalign(HAlignment.center) };

                // The combo edit handler is attached only when the renderer is editable.
                if (cbcell.Editable)
                    cbcell.Edited += XDctrGridViewColumn_ComboEdited;
                cellRenderer = cbcell;
            }
            else if (dataType != null && (
            dataType.Equals(typeof(Int32)) || dataType.Equals(typeof(Decimal)) || dataType.Equals(typeof(Double)) || dataType.Equals(typeof(Int64)) || dataType.Equals(typeof(float))))
            {
                // A missing minimum or maximum becomes the double extremes, and a missing step
                // becomes 1; the initial value and both page sizes are 0.
                cellRenderer = new CellRendererSpin { Editable = settings.CanEdit
                    , Adjustment = new Adjustment(0
                            , settings.MinValue.HasValue ? settings.MinValue.Value : Double.MinValue
                            , settings.MaxValue.HasValue ? settings.MaxValue.Value : Double.MaxValue
                            , settings.StepValue.HasValue ? settings.StepValue.Value : 1, 0, 0)
                    , Xalign = settings.GetXalign(HAlignment.right) };
                if (settings.CanEdit)
                    ((CellRendererSpin)cellRenderer).Edited += XDctrGridViewColumn_TextEdited;
            }
            else if (dataType != null && dataType.Equals(typeof(Boolean)))
            {
                cellRenderer = new XDCellRendererCheckbox(gridSettings.RowFontSize) { Xalign = settings.GetXalign(HAlignment.center) };
                if (settings.CanEdit)
                    ((CellRendererToggle)cellRenderer).Toggled += XDctrGridViewColumn_Toggled;
            }
            else if (dataType != null && dataType.Equals(typeof(DateTime)))
            {
                // Text renderer with Editable from settings, but no Edited handler is attached in
                // this branch.
                cellRenderer = new CellRendererText() { Editable = settings.CanEdit, Xalign = settings.GetXalign(HAlignment.center) };
            }
            else if (dataType != null && (dataType.Equals(typeof(Gdk.Pixbuf)) || dataType.Equals(typeof(Gtk.Image)) || dataType.Equals(typeof(System.Drawing.Bitmap))))
            {
                cellRenderer = new CellRendererPixbuf() { Xalign = settings.GetXalign(HAlignment.center) };
            }
            else
            {
                cellRenderer = new CellRendererText() { Editable = settings.CanEdit, Xalign = settings.GetXalign(HAlignment.left) };
                if (settings.CanEdit)
                    ((CellRendererText)cellRenderer).Edited += XDctrGridViewColumn_TextEdited;
            }

            // Combo, bitwise and spin renderers derive from CellRendererText, so they also get the
            // row height when it is positive.
            if (cellRenderer is CellRendererText)
            {
                CellRendererText cr = (CellRendererText)cellRenderer;
                if (gridSettings.RowHeight > 0)
                    cr.Height = gridSettings.RowHeight;
            }

            return cellRenderer;
        }

        /// <summary>
        /// Flips a Boolean cell. A null or non-Boolean current value does nothing.
        /// </summary>
        private static void XDctrGridViewColumn_Toggled(object cell, ToggledArgs args)
        {
            TreeModel dataSource;
            TreeIter iter;
            XDctrGridViewColumn column;
            Func<XDctrGridViewColumn, TreeIter, object, Type> setSourceCellValue;
            Action<int> selectionChanged;
            if (cell != null && cell is CellRendererToggle && args != null && GetGridStruct(((CellRendererToggle)cell).Data, args.Path, out dataSource, out iter, out column, out setSourceCellValue, out selectionChanged))
            {
                object currentValue = dataSource.GetValue(iter, column.ColumnId);
                if (currentValue != null && currentValue is Boolean)
                {
                    Boolean newValue = (Boolean)!((Boolean)currentValue);
                    // With no callback the flip is written directly. Otherwise it is written only
                    // when the callback returns typeof(Boolean).
                    if (setSourceCellValue == null || typeof(Boolean).Equals(setSourceCellValue(column, iter, newValue)))
                    {
                        args.RetVal = newValue;
                        dataSource.SetValue(iter, column.ColumnId, newValue);
                    }
                    // Runs whenever the current value was Boolean, even if the write was refused.
                    if (selectionChanged != null)
                        selectionChanged(column.ColumnId);
                }
            }
        }

        /// <summary>
        /// Writes nothing without a callback. The callback returns the type to convert the text
        /// into: "12" with typeof(int) stores 12. Text that does not parse as that type makes
        /// Convert.ChangeType throw.
        /// </summary>
        private static void XDctrGridViewColumn_TextEdited(object cell, EditedArgs args)
        {
            TreeModel dataSource;
            TreeIter iter;
            XDctrGridViewColumn column;
            Func<XDctrGridViewColumn, TreeIter, object, Type> setSourceCellValue;
            Action<int> selectionChanged;

            if (cell != null && cell is CellRendererText && args != null && GetGridStruct(((CellRendererText)cell).Data, args.Path, out dataSource, out iter, out column, out setSourceCellValue, out selectionChanged))
            {
                if (setSourceCellValue != null)
                {
                    Type parsedType = setSourceCellValue(column, iter, args.NewText);
                    if (parsedType != null)
                        dataSource.SetValue(iter, column.ColumnId, Convert.ChangeType(args.NewText, parsedType));
                }
            }
        }

        /// <summary>
        /// Handles both combo renderers. XDCellRendererCombo derives from CellRendererCombo, so it
        /// takes the first branch; XDCellRendererComboBitwise is a CellRendererText and takes the
        /// second.
        /// </summary>
        private static void XDctrGridViewColumn_ComboEdited(object cell, EditedArgs args)
        {
            if (cell != null && args != null)
            {
                if (cell is CellRendererCombo)
                {
                    TreeModel dataSource;
                    TreeIter iter;
                    XDctrGridViewColumn column;
                    Func<XDctrGridViewColumn, TreeIter, object, Type> setSourceCellValue;
                    Action<int> selectionChanged;
                    // The chosen display text is mapped back through _viewValues, and that stored
                    // value is offered to the callback. It is written only if the callback returns
                    // a non-null type.
                    if (GetGridStruct(((CellRendererCombo)cell).Data, args.Path, out dataSource, out iter, out column, out setSourceCellValue, out selectionChanged) &&
                        setSourceCellValue != null && column._viewValues != null && column._viewValues.ContainsKey(args.NewText))
                    {
                        if (setSourceCellValue(column, iter, column._viewValues[args.NewText]) != null)
                            dataSource.SetValue(iter, column.ColumnId, column._viewValues[args.NewText]);
                    }
                }
                else if (cell is XDCellRendererComboBitwise)
                {
                    XDCellRendererComboBitwise cbcell = (XDCellRendererComboBitwise)cell;

                    int newvalue;
                    // The text is the integer sum produced by the bitwise popup's OK button; any
                    // other text is ignored.
                    if (int.TryParse(args.NewText, out newvalue))
                    {
                        TreeModel dataSource;
                        TreeIter iter;
                        XDctrGridViewColumn column;
                        Func<XDctrGridViewColumn, TreeIter, object, Type> setSourceCellValue;
                        Action<int> selectionChanged;
                        if (GetGridStruct(cbcell.Data, args.Path, out dataSource, out iter, out column, out setSourceCellValue, out selectionChanged) &&
                            setSourceCellValue != null && column._viewValues != null && (setSourceCellValue(column, iter, newvalue) != null))
                        {
                                dataSource.SetValue(iter, column.ColumnId, newvalue);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the entries stored by SetDataSource and finds the writable model row. It fails
        /// when the table, path, column or model is missing, or when the column cannot be edited.
        /// It also fails on an unknown model wrapper and on any exception, which is swallowed.
        /// </summary>
        private static bool GetGridStruct(Hashtable table, string path, out TreeModel dataSource, out TreeIter iter, out XDctrGridViewColumn column, out Func<XDctrGridViewColumn, TreeIter, object, Type> setSourceCellValue, out Action<int> selectionChanged)
        {
            dataSource = null;

            try
            {
                if (table != null && !String.IsNullOrEmpty(path) && table.ContainsKey(typeof(XDctrGridViewColumn)) && table.ContainsKey(typeof(TreeModel)))
                {
                    TreeModel src = table[typeof(TreeModel)] as TreeModel;
                    column = table[typeof(XDctrGridViewColumn)] as XDctrGridViewColumn;

                    if (table.ContainsKey(typeof(Func<XDctrGridViewColumn, TreeIter, object, Type>)))
                    {
                        setSourceCellValue = (table[typeof(Func<XDctrGridViewColumn, TreeIter, object, Type>)] as Func<XDctrGridViewColumn, TreeIter, object, Type>);
                    }
                    else setSourceCellValue = null;

                    if (table.ContainsKey(typeof(SelectionColumn)))
                    {
                        selectionChanged = (table[typeof(SelectionColumn)] as Action<int>);
                    }
                    else selectionChanged = null;

                    if (src != null && column != null && column.CanEdit && src.GetIterFromString(out iter, path))
                    {
                        // Each wrapper converts the iter to its child model's iter. For example, a
                        // TreeModelFilter over a TreeModelSort over a ListStore converts twice and
                        // then stops at the ListStore.
                        do
                        {
                            if (src is ListStore || src is TreeStore)
                            {
                                dataSource = src;
                            }
                            else if (src is TreeModelSort)
                            {
                                iter = ((TreeModelSort)src).ConvertIterToChildIter(iter);
                                src = ((TreeModelSort)src).Model;
                            }
                            else if (src is TreeModelFilter)
                            {
                                iter = ((TreeModelFilter)src).ConvertIterToChildIter(iter);
                                src = ((TreeModelFilter)src).Model;
                            }
                            else
                                return false;
                        }
                        while (src != null && dataSource == null);

                        return dataSource != null;
                    }
                }
            }
            catch { }

            // Failure path: every out parameter gets a default so callers can test only the
            // result.
            iter = new TreeIter();
            column = null;
            setSourceCellValue = null;
            selectionChanged = null;
            return false;
        }

        /// <summary>
        /// The alignment is recovered by exact Xalign match, else left. A resizable column reports
        /// FixedWidth 0 and the rest report the current width. Requires Cell to be non-null.
        /// </summary>
        public static implicit operator Settings(XDctrGridViewColumn column)
        {
            return new Settings(column.Field, column.DataType)
            {
                Caption = column.Caption,
                HorizontalAlignment = _alignments.ContainsValue(column.Cell.Xalign) 
                    ? _alignments.Where(x => x.Value == column.Cell.Xalign).FirstOrDefault().Key 
                    : HAlignment.left,
                Format = column.Format,
                Formatter = column.Formatter,
                FixedWidth = column.Resizable ? 0 : column.Width,
                MinWidth = column.MinWidth,
                MaxWidth = column.MaxWidth
            };
        }

        /// <summary>
        /// ColumnId becomes VisibleIndex. Xalign 1 maps to Far, 0.5 to Center, and any other value
        /// to Near.
        /// </summary>
        public static implicit operator BasicColumn(XDctrGridViewColumn column)
        {
            return new BasicColumn()
            {
                FieldName = column.GridField,
                FieldCaption = column.Caption,
                VisibleIndex = column.ColumnId,
                Width = column.Width,
                HorizontalAlignment = column.Cell.Xalign == 1 ? ColumnHorizontalContentAlignment.Far
                        : column.Cell.Xalign == 0.5f ? ColumnHorizontalContentAlignment.Center
                        : ColumnHorizontalContentAlignment.Near,
                Format = column.Format
            };
        }

        /// <summary>
        /// Check box drawn from images scaled to a size derived from the row font.
        /// </summary>
        public class XDCellRendererCheckbox : CellRendererToggle
        {
            private int _size = 0;

            public XDCellRendererCheckbox(int fontSize)
            {
                using (Gtk.Label sampleText = new Gtk.Label())
                using (Pango.Layout textLayout = new Pango.Layout(sampleText.CreatePangoContext()))
                {
                    // Measures the height of "A" in Arial at the given size. Pango reports it in
                    // units of 1024 per pixel, and the ×8/10000 gives roughly 80% of the pixel
                    // height; for example, 15360 units gives 12.
                    textLayout.FontDescription = Pango.FontDescription.FromString("Arial " + fontSize);
                    textLayout.SetText("A");
                    Int32 width;
                    textLayout.GetSize(out width, out _size);
                    _size = _size * 8 / 10000;
                }
            }

            /// <summary>
            /// Chooses the checked, marked or unchecked image, with the transparent variant on
            /// selected rows. It falls back to Gtk's own drawing when the image is not found.
            /// </summary>
            protected override void Render(Gdk.Drawable window, Gtk.Widget widget, Gdk.Rectangle background_area, Gdk.Rectangle cell_area, Gdk.Rectangle expose_area, CellRendererState flags)
            {
                string resource;
                bool isSelected = flags.HasFlag(CellRendererState.Selected);
                if (base.Active)
                    resource = "checkbox_checked";
                else if (base.Inconsistent) 
                    resource = "checkbox_marked";
                else 
                    resource = "checkbox_unchecked";

                if (isSelected)
                    resource += "_transparent";

                Gdk.Pixbuf pb = ResourceManagerUtil.GetPixbuf("other." + resource + ".png");

                if (pb != null)
                {
                    // Centered uses half the spare width, right alignment leaves 1 px, and
                    // anything else starts 1 px from the left. For example, a 100 px cell with
                    // size 12 centered gives 44; y is centered in the background area.
                    int x_offset = ((base.Xalign == 0.5) ? ((cell_area.Width - _size) / 2) : ((base.Xalign == 1f) ? (cell_area.Width - _size - 1) : 1));
                    int y_offset = (background_area.Height - _size) / 2;
                    var state = !isSelected ? StateType.Normal : (widget.IsFocus ? StateType.Selected : StateType.Active);
                    window.DrawPixbuf(widget.Style.MidGC(state), pb.ScaleSimple(_size, _size, Gdk.InterpType.Bilinear),
                                 0, 0, cell_area.X + x_offset, cell_area.Y + y_offset, _size, _size, Gdk.RgbDither.None, 0, 0);
                }
                else
                    base.Render(window, widget, background_area, cell_area, expose_area, flags);
            }
        }

        /// <summary>
        /// Combo renderer whose option list is rebuilt each time editing starts.
        /// </summary>
        public class XDCellRendererCombo : CellRendererCombo
        {
            private XDctrGridViewColumn _column;
            private Dictionary<object, string> _values;
            private Func<XDctrGridViewColumn, Dictionary<object, string>> _allowedValues;
            public XDCellRendererCombo(Dictionary<object, string> values)
                : base()
            {
                _values = values;
            }
            public XDCellRendererCombo(Func<XDctrGridViewColumn, Dictionary<object, string>> allowedValues)
                : base()
            {
                _allowedValues = allowedValues;
            }
            public override CellEditable StartEditing(Gdk.Event evnt, Gtk.Widget widget, string path, Gdk.Rectangle background_area, Gdk.Rectangle cell_area, CellRendererState flags)
            {
                CellEditable cell = base.StartEditing(evnt, widget, path, background_area, cell_area, flags);
                ((ComboBox)cell).Model = GetListStore(this._values != null ? this._values : this._allowedValues(this._column));
                return cell;
            }
            internal void SetColumn(XDctrGridViewColumn column)
            {
                this._column = column;
            }
            private ListStore GetListStore(Dictionary<object, string> dictionary)
            {
                ListStore model = new ListStore(typeof(string));
                foreach (string value in dictionary.Values)
                    model.AppendValues(value);
                return model;
            }
        }

        /// <summary>
        /// Multi-select editor that turns checked options into the sum of their keys.
        /// </summary>
        public class XDCellRendererComboBitwise : CellRendererText
        {
            private XDctrGridViewColumn _column;
            private Dictionary<object, string> _values;
            private Func<XDctrGridViewColumn, Dictionary<object, string>> _allowedValues;
            public XDCellRendererComboBitwise(Dictionary<object, string> values)
                : base()
            {
                _values = values;
            }
            public XDCellRendererComboBitwise(Func<XDctrGridViewColumn, Dictionary<object, string>> allowedValues)
                : base()
            {
                _allowedValues = allowedValues;
            }
            public override CellEditable StartEditing(Gdk.Event evnt, Gtk.Widget widget, string path, Gdk.Rectangle background_area, Gdk.Rectangle cell_area, CellRendererState flags)
            {
                CellEditable cell = base.StartEditing(evnt, widget, path, background_area, cell_area, flags);
                Entry entry = ((Entry)cell);
                // Typing is blocked; the value changes only through the popup.
                entry.IsEditable = false;
                
                HashSet<string> values = new HashSet<string>();
                // Splits the current text on ';' and pre-checks the options whose display text
                // matches a piece.
                if (!String.IsNullOrEmpty(entry.Text))
                    foreach (string value in entry.Text.Split(';'))
                        if (!values.Contains(value))
                            values.Add(value);

                PopupMenuWT pm = new PopupMenuWT();

                CheckButton all = new CheckButton("<Todos>");
                pm.Add(all);

                Dictionary<object, string> allValues = this._values != null ? this._values : this._allowedValues(this._column);

                Dictionary<CheckButton, object> widgets = new Dictionary<CheckButton, object>();

                // Shared guard so the "all" button and the option buttons do not re-trigger each
                // other while setting Active.
                bool changing = false;

                all.Clicked += (a, b) =>
                {
                    if (!changing)
                    {
                        changing = true;
                        foreach (CheckButton widget1 in widgets.Keys)
                            ((ToggleButton)widget1).Active = ((ToggleButton)all).Active;
                        changing = false;
                    }
                };

                // Options with empty display text are skipped and can never be selected.
                foreach (KeyValuePair<object, string> val in allValues)
                    if (!String.IsNullOrEmpty(val.Value))
                    {
                        CheckButton valueButton = new CheckButton(val.Value) { Active = values.Contains(val.Value) };
                        widgets.Add(valueButton, val.Key);
                        pm.Add(valueButton);
                        valueButton.Clicked += (a, b) =>
                        {
                            if (!changing)
                            {
                                changing = true;
                                ((ToggleButton)all).Active = widgets.Keys.Sum(x => ((ToggleButton)x).Active ? 1 : 0) == widgets.Count;
                                changing = false;
                            }
                        };
                    }

                Button ok = new Button("Ok");
                ok.Clicked += (a, b) =>
                {
                    if (entry != null)
                    {
                        // Unboxing with (int) requires each key to be a boxed int; checked keys 1
                        // and 4 give "5". FinishEditing raises Edited, which ComboEdited handles
                        // in its bitwise branch.
                        entry.Text = widgets.Where(x => ((ToggleButton)x.Key).Active).Sum(y => (int)y.Value).ToString();
                        cell.FinishEditing();
                    }
                    pm.Destroy();
                };
                pm.Add(ok);

                pm.Popup();

                return cell;
            }
            internal void SetColumn(XDctrGridViewColumn column)
            {
                this._column = column;
            }
        }
    }
}
