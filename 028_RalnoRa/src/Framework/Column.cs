/*
 * Describes one grid column: its field name, caption, width, visibility, editability, cell
 * template, sort mode and alignment. It raises PropertyChanged for Visible, Editable and
 * EnterKeyFocusable. Visible, Editable and VisibleIndex each remember their first assigned value
 * as a default, and UpdateDefaultVisility uses these defaults to restore visibility. The
 * CellTemplateAttribute and CustomSortMode setters work together: a template attribute may be
 * moved into CellTemplate and CellTemplateParameters, and the sort mode and alignment are then
 * pushed into those parameters. Static helpers apply a list of visible field names to a set of
 * columns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Newtonsoft.Json;
using RalnoRa.Utils;
using static RalnoRa.Utils.ColumnCustomSort;

namespace RalnoRa.Framework
{
	public class Column : ICloneable, INotifyPropertyChanged
	{
		/// <summary>
		/// Chains to Column(true), so a new column starts visible and editable, and those first
		/// values become its defaults.
		/// </summary>
		public Column() : this(true) {}

		/// <summary>
		/// Null means not yet set. The first assignment to Visible or Editable fills these.
		/// </summary>
		private bool? _visibleDefault = null;
		private bool? _editableDefault = null;
		private string _customSort = "Default";
		/// <summary>
		/// -1 marks the default as not yet set. The first VisibleIndex assignment fills it.
		/// </summary>
		private int _visibleIndexDefault = -1;

		private ColumnHorizontalContentAlignment _horizontalContentAlignment = ColumnHorizontalContentAlignment.Default;

		private bool _sort = true;

		bool _isPhoneNumber = false;
		bool _isEmail = false;
		bool _isMandatoryInGrid = false;
		private string _expression;

		private CellTemplateAttribute _cellTemplateAttribute = null;
		private bool _visible;
		private bool _editable;
		private int _visibleIndex;
		private bool _fixedWidth;
		private ColumnCustomSortMode _customSortMode;
		private bool _enterKeyFocusable;
		private bool _isDynamicGridField;
		private string _fieldCaptionDefault;
		private bool _isLatitude;
		private bool _isLongitude;

		public event PropertyChangedEventHandler PropertyChanged;

		public Column(bool visible = true)
		{
			Visible = visible;
			Editable = true;
		}

		/// <summary>
		/// The caption is also kept as FieldCaptionDefault, and EnterKeyFocusable follows
		/// isEditable.
		/// </summary>
		public Column (string name, string caption, bool readOnly = false, CellTemplateAttribute cellTemplateAttribute = null, double width = 0, bool isVisible = true, bool isEditable = true)
		{
			this.FieldName = name;
			this.FieldCaption = caption;
			this._fieldCaptionDefault = caption;
			this.ReadOnly = readOnly;
			this.CellTemplateAttribute = cellTemplateAttribute;
			this.Width = width;
			this.Visible = isVisible;
			this.Editable = isEditable;
			this.EnterKeyFocusable = isEditable;
		}

		[Browsable(false)] 
		public string FieldName { get; set; }

		[Browsable(false)]
		public double Width { get; set; }

		[Browsable(true)]
		public string FieldCaption { get; set; }

		[Browsable(false)]
		public string FieldCaptionDefault
		{
			get
			{
				return _fieldCaptionDefault;
			}
		}

		[Browsable(false)]
		public int VisibleIndex 
		{
			get
			{
				return _visibleIndex;
			}
			set
			{
				// Only the first value is kept as the default, even if UpdateVisility later sets
				// -2. A first value of -1 leaves the default unset, so the next assignment becomes
				// the default.
				if (_visibleIndexDefault == -1) {
					_visibleIndexDefault = value;
				}
				_visibleIndex = value;
			}
		}

		[Browsable(false)] 
		public int VisibleIndexDefault {
			get
			{
				// Before any VisibleIndex has been assigned, the default reads as 0.
				if (_visibleIndexDefault == -1) {
					return 0;
				}
				return _visibleIndexDefault;
			}
		}

		[Browsable(false)]
		public bool Visible 
		{
			get
			{
				return _visible;
			}
			set 
			{
				if(!_visibleDefault.HasValue)
				{
					_visibleDefault = value;
				}

				_visible = value;
				OnPropertyChanged ("Visible");
			}
		}

		[Browsable(false)] 
		public bool VisibleDefault {
			get
			{
				// A default that was never set reads as false.
				if (_visibleDefault == true && _visibleDefault.HasValue) 
				{
					return true;
				}
				return false;
			}
			set 
			{
				_visibleDefault = value;
			}
		}

		[Browsable(false)] 
		public bool ReadOnly { get; set; }

		[Browsable(false)]
		public bool Editable 
		{
			get
			{
				return _editable;
			}
			set
			{
				if (!_editableDefault.HasValue) {
					_editableDefault = value;
				}
				_editable = value;
				OnPropertyChanged ("Editable");
			}
		}

		[Browsable(false)] 
		public bool EnterKeyFocusable
		{
			get
			{
				return _enterKeyFocusable;
			}
			set
			{
				_enterKeyFocusable = value;
				OnPropertyChanged ("EnterKeyFocusable");
			}
		}

		[Browsable(false)]
		public bool FixedWidth {
			get {
				return _fixedWidth;
			}
			set {
				_fixedWidth = value;
			}
		}

		[Browsable(false)]
		public bool EditableDefault {
			get {
				
				if (_editableDefault == true && _editableDefault.HasValue) 
				{
					return true;
				}
				return false;
			}
		}

		[Browsable(true)]
		[JsonIgnore]
		public string CellTemplate { get; set; }

		[Browsable(true)]
		public object CellTemplateParameters { get; set; }

		[Browsable(false)]
		public Type PropertyType { get; set; }

		[JsonIgnore]
		[Browsable(true)]
		public CellTemplateAttribute CellTemplateAttribute 
		{
			get
			{
				return this._cellTemplateAttribute;
			}
			set 
			{
				// If the attribute has a DataTemplate and IsCellTemplate is true, it is copied
				// into CellTemplateParameters and CellTemplate only where those are empty or still
				// "cell_baseTemplate". The current sort mode and alignment are pushed into the
				// parameters, and the getter then returns null. Any other attribute with a
				// DataTemplate is kept as it is.
				if (value != null && value.DataTemplate != null) 
				{
					// A Default alignment in the attribute leaves the column's current alignment
					// in place.
					if (value.HorizontalContentAlignment != ColumnHorizontalContentAlignment.Default) 
					{
						_horizontalContentAlignment = value.HorizontalContentAlignment;
					}

					if (value.IsCellTemplate) {
						if ((this.CellTemplateParameters == null || this.CellTemplate == "cell_baseTemplate")) {
							this.CellTemplateParameters = value;
						}
						if ((this.CellTemplate == null || this.CellTemplate == "cell_baseTemplate")) {
							this.CellTemplate = value.DataTemplate;
						}
						
						if (this.CellTemplateParameters != null && this.CellTemplateParameters is CellTemplateAttribute) {
							if (_customSortMode != ColumnCustomSortMode.Default) {
								((CellTemplateAttribute)this.CellTemplateParameters).ColumnSortMode = _customSortMode;
							}
							if (_horizontalContentAlignment != ColumnHorizontalContentAlignment.Default) 
							{
								((CellTemplateAttribute)this.CellTemplateParameters).HorizontalContentAlignment = _horizontalContentAlignment;
							}
						}
						_cellTemplateAttribute = null;
					}
					else
					{
						this._cellTemplateAttribute = value;
						
						if(value.DataTemplate == "cell_extendableObject_customValue")
						{
							this.CellTemplateParameters = value;
						}
					}
				}
				else if(value != null && value.DataTemplate == null && value.Parameters != null) {
					this.CellTemplate = null;
					this.CellTemplateParameters = null;
					this._cellTemplateAttribute = null;
					
					if (value.Parameters is ObjectDisplayPropertyParameters)
					{
						ObjectDisplayPropertyParameters param = (ObjectDisplayPropertyParameters)value.Parameters;
						
						if (this.PropertyType != null && this.PropertyType.GetProperties().FirstOrDefault(x => x.Name == param.PropName) != null)
						{
							this.FieldName = string.Format("{0}.{1}", this.FieldName, param.PropName);
						}
					}
				}
				else {
					// A null attribute, or one with neither a template nor parameters, clears all
					// template state.
					this.CellTemplate = null;
					this.CellTemplateParameters = null;
					this._cellTemplateAttribute = null;
				}
			}
		}

		[Browsable(true)]
		public string CustomSort 
		{
			get
			{
				return this._customSort;
			}
		}

		[Browsable(true)]
		public ColumnCustomSortMode CustomSortMode 
		{
			get 
			{
				return this._customSortMode;
			}
			set 
			{
				this._customSortMode = value;
				// Only a non-default mode changes CustomSort to "Custom". Setting Default again
				// leaves CustomSort as it was.
				if (_customSortMode != ColumnCustomSortMode.Default) 
				{
					this._customSort = "Custom";
					
					// For StringNumber, the mode is written into existing template parameters. If
					// there is no template at all, a right-aligned base template attribute is
					// created and routed through the CellTemplateAttribute setter above. In every
					// branch, alignment ends up Right.
					if(_customSortMode == ColumnCustomSortMode.StringNumber)
					{
						if (this.CellTemplateParameters != null && this.CellTemplateParameters is CellTemplateAttribute) {
							((CellTemplateAttribute)this.CellTemplateParameters).ColumnSortMode = _customSortMode;
						}
						else if (this._cellTemplateAttribute == null && this.CellTemplateParameters == null) {
							CustomCellTemplateAttribute cellAttribute = new CustomCellTemplateAttribute("cell_baseTemplate", true);
							cellAttribute.ColumnSortMode = _customSortMode;
							cellAttribute.HorizontalContentAlignment = ColumnHorizontalContentAlignment.Right;
							this.CellTemplateAttribute = cellAttribute;
						}
						else {
							Log.Write ("Erro na atribuição do CustomSortMode na Column.");
						}
						
						_horizontalContentAlignment = ColumnHorizontalContentAlignment.Right;
					}
				}
			}
		}

		[Browsable(true)]
		public ColumnHorizontalContentAlignment HorizontalContentAlignment
		{
			get 
			{
				return _horizontalContentAlignment; 
			}
			set 
			{
				_horizontalContentAlignment = value; 
			}
		}

		[JsonIgnore]
		[Browsable(false)]
		public string UnboundType 
		{
			get 
			{
				// Maps PropertyType to a type name. Null or unlisted types give "Object", and both
				// int and long give "Integer".
				if (this.PropertyType == null) {
					return "Object";
				}
				
				if (this.PropertyType == typeof(decimal) || this.PropertyType == typeof(AmountCellTemplateAttribute)) {
					return "Decimal";
				}
				else if (this.PropertyType == typeof(DateTime) || this.PropertyType == typeof(Date)) {
					return "DateTime";
				}
				else if (this.PropertyType == typeof(bool) || this.PropertyType == typeof(Boolean)) {
					return "Boolean";
				}
				else if (this.PropertyType == typeof(int) || this.PropertyType == typeof(long)) {
					return "Integer";
				}
				else if (this.PropertyType == typeof(string)) {
					return "String";
				}
				else {
					return "Object";
				}
			}
		}

		public object Clone()
		{
			// The copy is shallow, so the clone shares CellTemplateParameters and the current
			// PropertyChanged subscribers with the original.
			return this.MemberwiseClone();
		}

		public static void UpdateVisility(IList<Column> columns, List<string> visibleColumns, bool withSort = false)
		{
			// A null or empty list leaves the columns unchanged. Listed columns become visible
			// with a 1-based VisibleIndex in list order, and all others are hidden with -2.
			// Example: ["B","A"] gives B index 1 and A index 2, and every other column gets -2.
			if(visibleColumns != null && visibleColumns.Count > 0)
			{
				foreach (Column col in columns) {
				
					if (visibleColumns.Contains(col.FieldName))
					{
						col.Visible = true;
						col.VisibleIndex = visibleColumns.IndexOf(col.FieldName) + 1;
					}
					else 
					{
						col.Visible = false;
						col.VisibleIndex = -2;
					}
				}

				if(withSort)
				{
					// sorted_columns is the caller's own list, so it is reordered in place.
					// orderedcol is taken as a snapshot before Clear, and because OrderBy is
					// stable, hidden columns keep their relative order at the front.
					IList<Column> sorted_columns = columns;
					IList<Column> orderedcol = sorted_columns.OrderBy(x => x.VisibleIndex).ToList();
					sorted_columns.Clear();
					foreach(Column col in orderedcol)
					{
						sorted_columns.Add(col);
					}
				}
			}
		}

		public static void UpdateDefaultVisility(IEnumerable columns, List<Column> defaultColumns)
		{
			foreach (Column col in columns) {
				
				// SingleOrDefault throws if defaultColumns holds two columns with the same
				// FieldName. Columns with no match keep their current visibility.
				Column dcol = defaultColumns.SingleOrDefault(c => c.FieldName.Equals(col.FieldName));
				if(dcol != null)
				{
					col.Visible = dcol.VisibleDefault;
				}
			}
		}

		public bool Sort {
			get {
				return this._sort;
			}
			set {
				this._sort = value;
			}
		}

		public bool IsPhoneNumber {
			get {
				return this._isPhoneNumber;
			}
			set {
				this._isPhoneNumber = value;
			}
		}
		
		public bool IsEmail {
			get {
				return this._isEmail;
			}
			set {
				this._isEmail = value;
			}
		}

		public string Expression {
			get {
				return this._expression;
			}
			set {
				this._expression = value;
			}
		}

		[Browsable(false)]
		public bool IsDynamicGridField {
			get {
				return this._isDynamicGridField;
			}
			set {
				this._isDynamicGridField = value;
			}
		}

		[Browsable(false)]
		public bool IsMandatoryInGrid {
			get {
				return this._isMandatoryInGrid;
			}
			set {
				this._isMandatoryInGrid = value;
			}
		}
		
		public bool IsLatitude {
			get {
				return this._isLatitude;
			}
			set {
				this._isLatitude = value;
			}
		}
		
		public bool IsLongitude {
			get {
				return this._isLongitude;
			}
			set {
				this._isLongitude = value;
			}
		}

		private void OnPropertyChanged(string propertyName)
		{
			// take a copy to prevent thread issues
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
