/*
 * Wraps a GTK text column and its cell renderer so a table can set options before the widgets
 * exist. Until Iniciar builds the TreeViewColumn and CellRendererText, each setter only stores its
 * value in a nullable field. Bind then looks up the model column index by source name, builds the
 * widgets and replays every stored option. After that, setters write straight to the widgets and
 * getters read back from them. Edit, cancel, key and focus events are re-raised through private
 * events guarded by one shared re-entry flag.
 */
using System;
using Gtk;

namespace DalnoTo
{
	/// <summary>
	/// Class that represents a table column.
	/// </summary>
	public class TableColumn: ICloneable
	{
		TreeViewColumn tVColumn;
		CellRendererText cellRend;

		/// <summary>
		/// Null means "never set": getters then report a default, and Bind skips replaying that
		/// option.
		/// </summary>
		bool? editable  = null;
		bool? editEnabled  = null;
		bool? sortable = null;
		bool? reorderable = null;
		bool? expandable  = null;
		bool? visible = null;
		int? minWidth = null;
		int? maxWidth = null;
		float? horizontalAlign = null;
		string headerText;

		/// <summary>
		/// Model column index, known only once Iniciar runs; sourceColumnName is the name Bind
		/// resolves to it.
		/// </summary>
		int sourceColumn;
		readonly string sourceColumnName;

		bool inited = false;

		event Gtk.KeyPressEventHandler keyPressed;
		event Gtk.EditedHandler edited;
		event EventHandler editCancel;
		event CellFocusReceivedHandler focusReceived;

		/// <summary>
		/// Shared by all four event forwarders, so while any handler runs, every nested raise from
		/// this column is dropped.
		/// </summary>
		bool disableEvents;

		/// <summary>
		/// Builds the widgets at once, so a column made this way is already inited and a later Bind
		/// does nothing.
		/// </summary>
		public TableColumn(int sourceIndex, string name)
		{
			this.headerText = name;
			Iniciar(sourceIndex, name);
			this.HorizontalAlign = 0F;


			
		}
		public TableColumn(string sourceName, string name) 
		{
			this.sourceColumnName = sourceName;
			this.headerText = name;
		}

		/// <summary>
		/// The alignment must be exactly "center", "left" or "right"; any other text leaves it
		/// unset, so it reads back as 0.
		/// </summary>
		public TableColumn(string sourceName, string name, string aligment) 
		{
			this.sourceColumnName = sourceName;
			this.headerText = name;

			switch(aligment)
			{
			case "center":
				this.HorizontalAlign = 0.5F;
				break;
			case "left":
				this.HorizontalAlign = 0F;
				break;
			case "right":
				this.HorizontalAlign = 1;
				break;
			}
		}
		/// <summary>
		/// A célula foi modificada.
		/// </summary>
		public event EditedHandler Edited {
			add { edited += value; }
			remove { edited -= value; }
		}


		/// <summary>
		/// A célula foi editada, mas as alterações cancelas.
		/// </summary>
		public event EventHandler EditingCancelled {
			add { editCancel += value; }
			remove { editCancel -= value; }
		}

		/// <summary>
		/// Uma tecla foi pressionada.
		/// </summary>
		public event Gtk.KeyPressEventHandler KeyPress {
			add { keyPressed += value; }
			remove { keyPressed -= value; }
		}

		/// <summary>
		/// A célula ganhou o focus.
		/// </summary>
		public event CellFocusReceivedHandler CellFocusReceived {
			add { focusReceived += value; }
			remove { focusReceived -= value; }
		}

		/// <summary>
		/// Invoked by the cell data function that Iniciar installs, after the "text" attribute has
		/// filled the cell.
		/// </summary>
		TreeCellDataFunc cellRendererFunc;

		/// <summary>
		/// Runs for each cell of the column as it is drawn (after its text is set), to change how it looks.
		/// </summary>
		public event TreeCellDataFunc OnCellRendererFunc {
			add { cellRendererFunc += value; }
			remove { cellRendererFunc -= value; }
		}
		
		/// <summary>
		/// Gets the control column.
		/// </summary>
		/// <value>
		/// The control column.
		/// </value>
		public TreeViewColumn TVColumn {
			get { return tVColumn; }
		}

		/// <summary>
		/// Gets the control.
		/// </summary>
		/// <value>
		/// The control.
		/// </value>
		public CellRendererText CellRend {
			get { return cellRend; }
			set { cellRend = value; }
		}

		public bool Inited
		{
			get { return inited; }
			set { inited = value; }
		}

		/// <summary>
		/// Underscores are doubled in the title and halved on read, so "a_b" is stored as "a__b"
		/// and returned as "a_b".
		/// </summary>
		public string HeaderText {
			get 
			{
				if(tVColumn == null)
					return headerText;
				else
					return tVColumn.Title.Replace("__","_");	
			}
			set 
			{
				headerText = value;
				if(tVColumn == null)
					return;
				
				if(value == null || value == string.Empty)
					tVColumn.Title = string.Empty;
				else
					tVColumn.Title = value.Replace("_","__");
			}
		}
		
		internal TreeViewColumn TreeViewColumn 
		{
			get { return tVColumn; }
			set { tVColumn = value; } 
		}
		
		public int SourceColumn 
		{
			get { return sourceColumn; }
		}

		public string SourceColumnName 
		{
			get { return sourceColumnName; }
		}
		
		/// <summary>
		/// The renderer is editable only when both Editable and EditEnabled are true; each setter
		/// checks the other, so their order does not matter.
		/// </summary>
		public bool Editable 
		{
			get { return editable == null ? false : editable.Value; }
			set { 
				editable = value; 
				if (this.cellRend == null)
					return;
					
				if (value && EditEnabled)
					this.cellRend.Editable = true;
				else
					this.cellRend.Editable = false;
				
			}
		}

		public bool EditEnabled 
		{
			get { return editEnabled == null ? false : editEnabled.Value; }
			set { 
				editEnabled = value; 
				if (this.cellRend == null)
					return;
					
				if (value && Editable)
					this.cellRend.Editable = true;
				else
					this.cellRend.Editable = false;
				
			}
		}
		
		/// <summary>
		/// Once bound, sortability is the column's SortColumnId: this column's own model index, or
		/// -1 for none.
		/// </summary>
		public bool Sortable 
		{
			// Iniciar sets SortColumnId to the index, so a bound column reports sortable until it
			// is set false.
			get { return tVColumn == null ? (sortable == null ? false : sortable.Value)  : tVColumn.SortColumnId != -1; }
			set { 
				sortable = value; 
				if (tVColumn == null)
					return;
				    if(value)
						tVColumn.SortColumnId = this.sourceColumn;
				    else
						tVColumn.SortColumnId = -1;
			}
		}
		
		public bool Reorderable 
		{
			get { return tVColumn == null ? ((reorderable == null) ? false : reorderable.Value) : tVColumn.Reorderable; }
			set { 
				reorderable = value; 
				if (tVColumn == null)
					return;
				tVColumn.Reorderable = value; 
			}
		}

		public bool Expandable 
		{
			get { return tVColumn == null ? ((expandable == null) ? false : expandable.Value) : tVColumn.Expand; }
			set
			{ 
				expandable = value; 
				if (tVColumn == null)
					return;
				tVColumn.Expand = value; 
			}
		}

		public bool Visible 
		{
			get { return  tVColumn == null ? ((visible == null) ? false : visible.Value) : tVColumn.Visible; }
			set { 
				visible = value; 
				if (tVColumn == null)
					return;
				tVColumn.Visible = value; 
			}
		}

		public int MinWidth 
		{
			// -1 means no width was stored and the column is not bound yet.
			get { return tVColumn == null ? ( minWidth == null ? -1 :minWidth.Value) : tVColumn.MinWidth; }
			set { 
				minWidth = value; 
				if (tVColumn == null)
					return;
				tVColumn.MinWidth = value; 
			}
		}
		
		public int MaxWidth 
		{
			get { return tVColumn == null ? (maxWidth == null ? -1 : maxWidth.Value) : tVColumn.MaxWidth;  }
			set { 
				maxWidth = value; 
				if (tVColumn == null)
					return;
				tVColumn.MaxWidth = value; 
			}
		}

		public float HorizontalAlign 
		{
			// Once bound, the value lives on the renderer's Xalign rather than on the column.
			get { return tVColumn == null ? ((horizontalAlign == null) ? 0 : horizontalAlign.Value) : cellRend.Xalign; }
			set { 
				horizontalAlign = value; 
				if (tVColumn == null)
					return;
				this.cellRend.Xalign = value; 
			}
		}

		/// <summary>
		/// Does nothing after the first successful call; the name lookup runs before any option is
		/// applied.
		/// </summary>
		public void Bind(TableComponentManager bManager)
		{
			if (inited)
				return;

			Iniciar(bManager.Columns[sourceColumnName].index, this.headerText);
			// Each replay goes through the public setter, which now reaches the new widgets;
			// Reorderable stays true from Iniciar when it was never set.
			if(editable != null)
				this.Editable = this.editable.Value;
			if(editEnabled != null)
				this.EditEnabled = this.editEnabled.Value;
			if(sortable != null)
				this.Sortable = this.sortable.Value;
			if(reorderable != null)
				this.Reorderable = this.reorderable.Value;
			if(expandable != null)
				this.Expandable = this.expandable.Value;
			if(visible != null)
				this.Visible = this.visible.Value;
			if(minWidth != null)
				this.MinWidth = this.minWidth.Value;
			if(maxWidth != null)
				this.MaxWidth = this.maxWidth.Value;
			if(horizontalAlign != null)
				this.HorizontalAlign = this.horizontalAlign.Value;
		}
		
		/// <summary>
		/// Must run before any setter can reach the widgets; HeaderText is assigned after tVColumn
		/// exists so the title is written.
		/// </summary>
		private void Iniciar(int index, string name)
		{
			cellRend = new CellRendererText();
			
			cellRend.Editable = false;
			
			cellRend.Edited += OnEdited;
			cellRend.EditingCanceled += OnEditingCanceled;
			
			tVColumn = new TreeViewColumn();

			tVColumn.PackStart(cellRend, true);
			// Binds the cell's text to the model column at this index.
			tVColumn.AddAttribute(cellRend,"text",index); 
			// Handlers of OnCellRendererFunc run after the text is set, for each cell drawn.
			tVColumn.SetCellDataFunc(cellRend, (column, cell, model, iter) => cellRendererFunc?.Invoke(column, cell, model, iter));
		
			tVColumn.Reorderable = true;
			tVColumn.SortIndicator = false;
			tVColumn.SortColumnId = index;
			this.sourceColumn = index;
			this.HeaderText = name;
			disableEvents = false;
			inited = true;

			
		}


		public virtual string CellToString(object cellValue) 
		{
			// A null cell shows as an empty string.
			if (cellValue == null)
				cellValue = "";
			return cellValue.ToString ();
		}
		
		public virtual object CellToObject (string cellValue)
		{
			// devolve logo a string porque não necessita de ser
			// tratada para assimilar outro tipo, é uma string
			// nada mais...
			return cellValue;
		}


		/// <summary>
		/// Trimmed values that both parse as double compare as numbers, so "10" comes after "9"; if
		/// either fails, as with "abc" and "5", they compare as text.
		/// </summary>
		public virtual int Compare (string valA, string valB)
		{
			valA = valA.Trim ();
			valB = valB.Trim ();

			double n1;
			double n2;
			bool isNum1 = double.TryParse (valA, out n1);
			bool isNum2 = double.TryParse (valB, out n2);

			if (isNum1 && isNum2)
				return n1.CompareTo (n2);
			else
				return String.Compare (valA, valB);
		}
		
		/// <summary>
		/// Function for ordering columns
		/// </summary>
		/// <param name="model">
		/// A <see cref="TreeModel"/>
		/// </param>
		/// <param name="tia">
		/// A <see cref="TreeIter"/>
		/// </param>
		/// <param name="tib">
		/// A <see cref="TreeIter"/>
		/// </param>
		/// <returns>
		/// A <see cref="System.Int32"/>
		/// </returns>
		public int SortFunc (TreeModel model, TreeIter tia, TreeIter tib)
		{
			// Reads both rows from this column's own model index.
			String valA = (string)model.GetValue (tia, sourceColumn);
			String valB = (string)model.GetValue (tib, sourceColumn);
			return Compare (valA, valB);
		}
		

   		protected virtual void OnEditingCanceled(object sender, EventArgs e)
		{
			if (this.editCancel != null && !this.disableEvents) {
				// The flag stays set while the handler runs, so an edit or cancel it triggers on
				// this column is not forwarded again.
				disableEvents = true;
				this.editCancel(sender,e);
				disableEvents = false;
			}
		}




		protected virtual void OnEdited(object o, Gtk.EditedArgs args)
		{
			if (this.edited != null && !this.disableEvents) {
				disableEvents = true;
				this.edited(o,args);
				disableEvents = false;
			}
		}
		
		internal virtual void OnKeyPressed(object o, Gtk.KeyPressEventArgs args)
		{
			if (this.keyPressed != null && !this.disableEvents) {
				disableEvents = true;
				this.keyPressed(o,args);
				disableEvents = false;
			}
		}
		
		internal virtual void OnCellFocusReceived(object sender, CellFocusReceivedArgs args)
		{
			if (this.focusReceived != null && !this.disableEvents) {
				disableEvents = true;
				this.focusReceived(sender, args);
				disableEvents = false;
			}
		}

		/// <summary>
		/// The copy is built from the model index and is inited at once; only Editable, Sortable,
		/// Reorderable and Expandable are copied, and its alignment starts at 0.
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
