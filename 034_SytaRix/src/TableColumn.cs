/*
 * Wraps a Gtk TreeViewColumn and its CellRendererText as one configurable table column. Settings
 * made before the Gtk objects exist are kept in nullable fields. Once Iniciar builds the objects,
 * each property writes through to Gtk and most getters read back from it. Iniciar runs either
 * straight from the index constructor or from Bind, which looks up the column index by source
 * name. Renderer edit and cancel events, plus key and focus handlers that callers wire in, are
 * relayed to subscribers behind a guard flag. Compare and SortFunc order rows numerically or as
 * text.
 */
using System;
using Gtk;
namespace SytaRix
{
	public class TableColumn : ICloneable
	{
		private TreeViewColumn tVColumn;
		private CellRendererText cellRend;
		string headerText;
		private int sourceColumn;
		private readonly string sourceColumnName;
		/// <summary>
		/// Null means never set, so Bind can replay only the settings a caller actually chose onto
		/// the new Gtk objects.
		/// </summary>
		private bool? editable=null, sortable=null, editEnabled=null;
		private bool? reorderable = null, expandable = null, visible = null;
		private int? minWidth = null, maxWidth = null;
		private float? horizontalAlign = null;
		/// <summary>
		/// Bind returns without doing anything while this is true, so the Gtk objects are built at
		/// most once through Bind.
		/// </summary>
		private bool inited = false;

		private KeyPressEventHandler keyPressed;
		private EditedHandler edited;
		private EventHandler editCancel;
		private CellFocusReceivedHandler focusReceived;
		/// <summary>
		/// Set for the length of a relayed handler, so an event that handler raises again is not
		/// relayed a second time.
		/// </summary>
		private bool disableEvents;

		public TreeViewColumn TVColumn {
			get { return tVColumn; }
		}
		public CellRendererText CellRend {
			get { return cellRend; }
			set { cellRend = value; }
		}

		public bool Inited {
			get { return inited; }
			set { inited = value; }
		}

		/// <summary>
		/// The setter doubles every underscore and the getter collapses doubles back, so
		/// "Unit_Price" is stored as the title "Unit__Price" and read as "Unit_Price".
		/// </summary>
		public string HeaderText {
			get {
				if (tVColumn == null) return headerText;
				else return tVColumn.Title.Replace("__", "_"); 
			}
			set {
				headerText = value;
				if (tVColumn == null) return;
				if (value == null || value == string.Empty) {
					tVColumn.Title = string.Empty;
				} else {
					tVColumn.Title = value.Replace("_", "__"); 
				}
			}
		}

		internal TreeViewColumn TreeViewColumn {
			get { return tVColumn; }
			set { tVColumn = value; }
		}

		public int SourceColumn {
			get { return sourceColumn; }
		}

		public string SourceColumnName {
			get { return sourceColumnName; }
		}

		/// <summary>
		/// The renderer becomes editable only when both Editable and EditEnabled are true, and
		/// either setter re-evaluates this. Setting Editable to true while EditEnabled is unset
		/// leaves cells read-only.
		/// </summary>
		public bool Editable {
			get { 
				if (editable == null) return false;
				else return (bool)editable;
			}
			set { 
				editable = value;
				if (cellRend == null) return;
				if (value && EditEnabled) cellRend.Editable = true;
				else cellRend.Editable = false;
			}
		}

		public bool EditEnabled {
			get { 
				if (editEnabled == null) return false;
				else return (bool)editEnabled;
			}
			set { 
				editEnabled = value;
				if (cellRend == null) return;
				if (value && Editable) cellRend.Editable = true;
				else cellRend.Editable = false;
			}
		}

		/// <summary>
		/// Once bound, sortability is derived from SortColumnId: -1 means off, and turning it on
		/// sorts by sourceColumn.
		/// </summary>
		public bool Sortable {
			get { 
				if (tVColumn == null) {
					if (sortable == null) return false;
					else return (bool)sortable;
				} else return !(tVColumn.SortColumnId == -1);
			}
			set { 
				sortable = value;
				if (tVColumn == null) return;
				if (value) tVColumn.SortColumnId = sourceColumn;
				else tVColumn.SortColumnId = -1;
			}
		}

		public bool Reorderable {
			get { 
				if (tVColumn == null) {
					if (reorderable == null) return false;
					else return (bool)reorderable;
				} else return tVColumn.Reorderable;
			}
			set { 
				reorderable = value;
				if (tVColumn == null) return;
				tVColumn.Reorderable = value;
			}
		}

		public bool Expandable {
			get { 
				if (tVColumn == null) {
					if (expandable == null) return false;
					else return (bool)expandable;
				} else return tVColumn.Expand;
			}
			set { 
				expandable = value;
				if (tVColumn == null) return;
				tVColumn.Expand = value;
			}
		}

		public bool Visible {
			get { 
				if (tVColumn == null) {
					if (visible == null) return false;
					else return (bool)visible;
				} else return tVColumn.Visible;
			}
			set { 
				visible = value;
				if (tVColumn == null) return;
				tVColumn.Visible = value;
			}
		}

		/// <summary>
		/// Before binding, an unset width reads as -1.
		/// </summary>
		public int MinWidth {
			get { 
				if (tVColumn == null) {
					if (minWidth == null) return -1;
					else return (int)minWidth;
				} else return tVColumn.MinWidth;
			}
			set { 
				minWidth = value;
				if (tVColumn == null) return;
				tVColumn.MinWidth = value;
			}
		}

		public int MaxWidth {
			get { 
				if (tVColumn == null) {
					if (maxWidth == null) return -1;
					else return (int)maxWidth;
				} else return tVColumn.MaxWidth;
			}
			set { 
				maxWidth = value;
				if (tVColumn == null) return;
				tVColumn.MaxWidth = value;
			}
		}

		/// <summary>
		/// Only tVColumn is tested before cellRend is used; Iniciar creates both together. Xalign 0
		/// is left, 0.5 centre and 1 right.
		/// </summary>
		public float HorizontalAlign {
			get { 
				if (tVColumn == null) {
					if (horizontalAlign == null) return (float)0;
					else return (float)horizontalAlign;
				} else return cellRend.Xalign;
			}
			set { 
				horizontalAlign = value;
				if (tVColumn == null) return;
				cellRend.Xalign = value;
			}
		}

		/// <summary>
		/// Builds the Gtk objects at once, so a later Bind on this instance returns immediately.
		/// </summary>
		public TableColumn(int sourceIndex, string name)
		{
			headerText = name;
			Iniciar(sourceIndex, name);
			HorizontalAlign = (float)0;
		}

		/// <summary>
		/// Gtk creation waits for Bind; until then sourceColumn stays 0 and setters only record
		/// values.
		/// </summary>
		public TableColumn(string sourceName, string name)
		{
			sourceColumnName = sourceName;
			headerText = name;
		}

		/// <summary>
		/// Any alignment string other than the three listed leaves horizontalAlign null, so Bind
		/// keeps the renderer's own default.
		/// </summary>
		public TableColumn(string sourceName, string name, string aligment)
		{
			sourceColumnName = sourceName;
			headerText = name;
			switch (aligment) {
			case "center":
				HorizontalAlign = 0.5F;
				break;
			case "left":
				HorizontalAlign = 0;
				break;
			case "right":
				HorizontalAlign = 1;
				break;
			}
		}

		/// <summary>
		/// Resolves sourceColumnName through the manager's Columns to get the model index, then
		/// re-applies the stored settings through the property setters.
		/// </summary>
		public void Bind(TableComponentManager bManager)
		{
			if (inited) return;
			Iniciar(bManager.Columns[sourceColumnName].index, headerText);
			if (editable != null) Editable = (bool)editable;
			if (editEnabled != null) EditEnabled = (bool)editEnabled;
			if (sortable != null) Sortable = (bool)sortable;
			if (reorderable != null) Reorderable = (bool)reorderable;
			if (expandable != null) Expandable = (bool)expandable;
			if (visible != null) Visible = (bool)visible;
			if (minWidth != null) MinWidth = (int)minWidth;
			if (maxWidth != null) MaxWidth = (int)maxWidth;
			if (horizontalAlign != null) HorizontalAlign = (float)horizontalAlign;
		}

		/// <summary>
		/// The renderer shows the model's text at index. The column starts reorderable and sortable
		/// by that same index. HeaderText is assigned after tVColumn exists so the title is
		/// actually written.
		/// </summary>
		private void Iniciar(int index, string name) {
			cellRend = new Gtk.CellRendererText();
			cellRend.Editable = false;
			cellRend.Edited += OnEdited;
			cellRend.EditingCanceled += OnEditingCanceled;

			tVColumn = new TreeViewColumn();
			
			tVColumn.PackStart(cellRend, true);
			tVColumn.AddAttribute(cellRend, "text", index);
			tVColumn.Reorderable = true;
			tVColumn.SortIndicator = false;
			tVColumn.SortColumnId = index;
			sourceColumn = index;
			HeaderText = name;
			disableEvents = false;

			inited = true;
		}

		/// <summary>
		/// A null cell becomes an empty string rather than failing.
		/// </summary>
		public virtual string CellToString(object cellValue) {
			if(cellValue == null){
				cellValue = "";
			}
			return cellValue.ToString();
		}

		public virtual object CellToObject(string cellValue){
			System.Console.WriteLine(cellValue.GetType());
			return cellValue;
		}

		/// <summary>
		/// Both values are trimmed before parsing, so " 7 " and "12" compare as 7 against 12.
		/// </summary>
		public virtual int Compare(string valA, string valB) {
			valA = valA.Trim();
			valB = valB.Trim();
			double da, db;
			bool seA=double.TryParse(valA,out da);
			bool seB=double.TryParse(valB,out db);
			// Both values parse as numbers, so "10" sorts after "9"; if either fails, both are
			// compared as text. NaN sorts before every other number, and infinities sort at the
			// ends.
			if (seA && seB) return da.CompareTo(db);
			else  return string.Compare(valA, valB);
		}

		/// <summary>
		/// Reads both rows' values from sourceColumn as strings and defers to the overridable
		/// Compare.
		/// </summary>
		public int SortFunc(TreeModel model, TreeIter tia, TreeIter tib) {
			string valA = (string)model.GetValue(tia, sourceColumn);
			string valB = (string)model.GetValue(tib, sourceColumn);

			return Compare(valA, valB);
		}

		/// <summary>
		/// This and the following relays invoke subscribers only when some exist and no relay is
		/// already running, then clear the guard afterwards.
		/// </summary>
		protected virtual void OnEditingCanceled(object sender, System.EventArgs e) {
			if (editCancel != null && !disableEvents) {
				disableEvents = true;
				editCancel.Invoke(sender, e);
				disableEvents = false;
			}
		}

		protected virtual void OnEdited(object o, EditedArgs args) {
			if (edited != null && !disableEvents) {
				disableEvents = true;
				edited.Invoke(o, args);
				disableEvents = false;
			}
		}

		internal virtual void OnKeyPressed(object o, KeyPressEventArgs args) {
			if (keyPressed != null && !disableEvents) {
				disableEvents = true;
				keyPressed.Invoke(o, args);
				disableEvents = false;
			}
		}

		internal virtual void OnCellFocusReceived(object sender, CellFocusReceivedArgs args) {
			if (focusReceived != null && !disableEvents) {
				disableEvents = true;
				focusReceived.Invoke(sender, args);
				disableEvents = false;
			}
		}

		public event EditedHandler Edited {
			add { edited += value; }
			remove { edited -= value; }
		}

		public event System.EventHandler EditingCancelled {
			add { editCancel += value; }
			remove { editCancel -= value; }
		}

		public event KeyPressEventHandler KeyPress {
			add { keyPressed += value; }
			remove { keyPressed -= value; }
		}

		public event CellFocusReceivedHandler CellFocusReceived {
			add { focusReceived += value; }
			remove { focusReceived -= value; }
		}

		/// <summary>
		/// The copy gets fresh Gtk objects from the index constructor, and only four settings carry
		/// over. Because EditEnabled is not copied, a copy with Editable true still has read-only
		/// cells.
		/// </summary>
		public virtual object Clone()
		{
			TableColumn tc = new TableColumn(sourceColumn, HeaderText);
			tc.Editable = Editable;
			tc.Sortable = Sortable;
			tc.Reorderable = Reorderable;
			tc.Expandable = Expandable;
			return tc;
		}
	}
}
