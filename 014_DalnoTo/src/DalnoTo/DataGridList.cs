using System;

using Gtk;

using System.Collections.Generic;

namespace DalnoTo
{
	public class DataGridList<T> : TableComponent
	{
		// The setList
		private List<T> documentList;
		
		// The alignment and the size of the columns
		private TableColumn[] dataGridColumns;
		
		// Handle the modification done
		public EventHandler HandleModificationDone;
		
		// Constructor that saves an List of items
		public DataGridList(List<T> documentList, String[] columns, EventHandler modificationDone)
		{
			// The list is kept by reference, so adds and removes made here are seen by the caller,
			// and changes the caller makes show after the next ReConnectData.
			this.documentList = documentList;
			HandleModificationDone = modificationDone;
			// initialize must run before Behavoir; it throws when the list or column specs are
			// null.
			initialize (columns);
			Behavoir();
			
		}
		
		// Constructor without a modification handler, the columns given one by one ("Header,Source[,align[,width]]")
		public DataGridList(List<T> documentList, params String[] columns)
			: this(documentList, columns, null)
		{
		}

		// Get the Document List
		public List<T> DocumentList
		{
			get { return documentList; }
				}
		
		
		/* Inicializate the the Data table
		From two inform -> The columns to apear on the table
					    -> The SetList who has the information of the columns to appear
		*/
		private void initialize (String[] columns)
		{
			if (documentList == null || columns == null) {
				throw new NullReferenceException("Error on the table");
			}
			
			// set the DataSource as the SetList
			DataSource = documentList;
			
			// Connect with the columnsd in the tableList
			ConnectData(CreateDataGridColumn(columns));
			
			// Disable the search and enable the edition
			SearchEnabled = false;
			EditEnabled = true;
			
						
		}
		
		
		private TableColumn[] CreateDataGridColumn (String[] columns)
		{
			
			DateTime t1 = DateTime.Now;
			this.dataGridColumns = new TableColumn[columns.Length];
			try {
				for (int i = 0; i < columns.Length; i++) {
					int numTypeArgumentos = 0;
					String columnArg = columns[i];
					
					// Create a columns and eliminate the spaces
					String columnArgTemp = columnArg.Trim();
					String[] TypeArgumentos = columnArgTemp.Split(',');
					numTypeArgumentos = TypeArgumentos.Length;
					
					//Check how many arguments there are, because it determines the way to
					//creat the column
					switch (numTypeArgumentos) {
					// Column spec is "name,source[,alignment[,width]]": the first field is the
					// header and the second the source member, so the constructor receives them
					// swapped.
					case 3 :
						// Creat with three arguments
						this.dataGridColumns[i] = new TableColumn(TypeArgumentos[1], TypeArgumentos[0], TypeArgumentos[2]);
						this.dataGridColumns[i].Sortable = false;
						break;
					
					case 4 :
						// Creat with four arguments
						this.dataGridColumns[i] = new TableColumn(TypeArgumentos[1], TypeArgumentos[0], TypeArgumentos[2]);
						this.dataGridColumns[i].Sortable = false;
						// A fourth field fixes the width, since min and max get the same value;
						// for "Phrase,Text,left,200" the column is exactly 200 wide. A non-numeric
						// width throws FormatException here.
						this.dataGridColumns[i].MaxWidth = Int32.Parse(TypeArgumentos[3]);
						this.dataGridColumns[i].MinWidth = Int32.Parse(TypeArgumentos[3]);
						break;
					
					// Any other count, including one field, falls here and indexes field 1, so a
					// spec without a comma throws IndexOutOfRangeException.
					default :
						// Creat with two arguments
						this.dataGridColumns[i] = new TableColumn(TypeArgumentos[1], TypeArgumentos[0]);
						this.dataGridColumns[i].Sortable = false;
						break;
					}
					
					// Check for the Phrase column it will allow the edition
					if (TypeArgumentos[0].Equals("Phrase")) {
						this.dataGridColumns[i].EditEnabled = true;
						this.dataGridColumns[i].Editable = true;
					}
				}
				
			} catch(Exception e) {
				Console.WriteLine("Error on the table");
				throw e;
			}
			DateTime t2 = DateTime.Now;
			Console.WriteLine((t2-t1).ToString());
			return dataGridColumns;
		}
		

		/* Sortable Function
		 * If it is sortable the table will permit the user reorder an coloumn, clicking on it*/
		public void SetSortableAndReordenable(bool isSortable, bool isReordenable)
		{
			for(int i = 0; i < dataGridColumns.Length; i++)
			{
				this.dataGridColumns[i].Sortable = isSortable;
				this.dataGridColumns[i].Reorderable = isReordenable;
			}
		}
		
		/* Specific Behavoir when it is open
		 * It enable the modification*/
		public void Behavoir()
		{
			// Wires the handler given to the constructor into the base table's modification event.
			this.ModificationDoneEvent = HandleModificationDone;
		}
		
		/* Get the position from the verticalScrool Bar
		 */
		public double GetVScroolPosition()
		{
			Console.WriteLine (this.TreeView.Children.Length);
			return this.Sw.Vadjustment.Value;
		}
		
		/* Set the position from the verticalScrool Bar
		 *  -> double with the position
		 */
		public void SetVScroolPosition(double val)
		{
			this.Sw.Vadjustment.Value = val;
		}
		
		/* Handle the move of the VerticalScroolBar
		 *  The EventHandler is the delegate
		 */
		public void VScroolBarMovedHandler(EventHandler del)
		{
			this.Sw.Vadjustment.ValueChanged += del;
		}
		
		/* Get the position from the horinzontalScrool Bar
		 */
		public double GetHScroolPosition()
		{
			return this.Sw.Hadjustment.Value;
		}
		
		/* Set the position from the horinzontalScrool Bar
		 *  -> double with the position
		 */
		public void SetHScroolPosition(double val)
		{
			this.Sw.Hadjustment.Value = val;
		}
		
		/* Handle the move of the horinzontalScrool Bar
		 *  The EventHandler is the delegate
		 */
		public void HScroolBarMovedHandler(EventHandler del)
		{
			this.Sw.Hadjustment.ValueChanged += del;
		}
		

		public void SetColumnsResizable(bool resizable)
		{
			foreach (TableColumn dc in dataGridColumns)
				dc.TVColumn.Resizable = resizable;
		}

		public void SetDataGridLines(TreeViewGridLines lines)
		{
			this.TreeView.EnableGridLines = lines;
		}

		// Every row as high as this many lines of the cells' font
		public void SetTextFixedHeight(int lines)
		{
			foreach (TableColumn dc in dataGridColumns)
				dc.CellRend.FixedHeightFromFont = lines;
		}

		// Long texts wrap at this width (in pixels)
		public void SetTextWrapMeasures(int width, Pango.WrapMode mode)
		{
			foreach (TableColumn dc in dataGridColumns)
			{
				dc.CellRend.WrapWidth = width;
				dc.CellRend.WrapMode = mode;
			}
		}

		public void SetScrollBarPolicy(PolicyType horizontal, PolicyType vertical)
		{
			Sw.SetPolicy(horizontal, vertical);
		}
		
		public void SetTextAligment(Pango.Alignment headersAligment, Pango.Alignment rowsAligment, int width)
		{
			foreach(TableColumn dc in dataGridColumns)
			{
				Console.WriteLine (dc.CellRend.Text);
				switch(rowsAligment)
				{
				// Centred rows set the column alignment to 0.5 and also the renderer's Pango
				// alignment, which only Center changes.
				case Pango.Alignment.Center:
					dc.HorizontalAlign = 0.5f;
					dc.CellRend.Alignment = Pango.Alignment.Right;
					break;
					
				case Pango.Alignment.Left:
					dc.HorizontalAlign = 0f;
					break;
					
				case Pango.Alignment.Right:
					dc.HorizontalAlign = 1;
					break;
				}
				
				switch(headersAligment)
				{
				case Pango.Alignment.Center:
					dc.TVColumn.Alignment = 0.5f;
					break;
				
				case Pango.Alignment.Left:
					dc.TVColumn.Alignment = 0f;
					break;
				
				case Pango.Alignment.Right:
					dc.TVColumn.Alignment = 1f;
					break;
				}	
					// The width applies to every cell renderer whatever alignment was chosen.
					dc.CellRend.Width = width;
			}
		}
		
		public void SetTextMargin(int height)
		{
			foreach(TableColumn dc in dataGridColumns)
			{
				dc.CellRend.Height = height;
			}
		}
		
		public void SetTextFont(string font)
		{
			foreach(TableColumn dc in dataGridColumns)
			{
				dc.CellRend.Font = font;
			}
		}
		public void SetBackgroundColor(Gdk.Color color)
		{
			foreach(TableColumn dc in dataGridColumns)
			{
				dc.CellRend.CellBackgroundGdk = color;
			}
		}
		
		public void SetSelectedRowColor(Gdk.Color color)
		{
			this.TreeView.ModifyBase (StateType.Selected, color);
			this.TreeView.ModifyBase (StateType.Active, color);
		}

		// The selected row's background and text colours
		public void SetSelectedRowColor(Gdk.Color color, Gdk.Color textColor)
		{
			SetSelectedRowColor(color);
			this.TreeView.ModifyText (StateType.Selected, textColor);
			this.TreeView.ModifyText (StateType.Active, textColor);
		}
		
		// Add an document to the DataList
		public void AddDocument(T item)
		{
			if (item != null) {
				documentList.Add(item);
				ReConnectData();
				// After refreshing, the new last row is selected, so an added row is always the
				// selected one.
				SelectedRow = documentList.Count - 1;
			}
			
		}
		
		// Add a list of documents to the DataList
		public void AddDocumentList(List<T> item)
		{
			// A null list is ignored; an empty list still refreshes and selects the last row,
			// which is -1 when the table is empty.
			if (item != null) {
				foreach(T document in item)
				{
					documentList.Add(document);
				}
				
				ReConnectData();
				SelectedRow = documentList.Count - 1;
			}
		}
		
		
		// Get the selected document, or the default when no row is selected
		public T GetSelectedDocument()
		{
			return GetDocumentFromIndex(SelectedRow);
		}
		
		// The document of a row, or the default when there is no such row
		public T GetDocumentFromIndex(int index)
		{
			return index >= 0 && index < documentList.Count ? documentList[index] : default(T);
		}

		// Modify an document to the DataList
		public void ModifySelectedDocument(T document)
		{
			// Save the selected row
			int row = SelectedRow;
			
			// Modify the selected Row with the new document
			documentList[SelectedRow] = document;
			
			// Refresh the table
			ReConnectData();

			// The selected row gain the value of the modified document
			SelectedRow = row;
		}
		
		// Remove an document from the DataList
		public void RemoveDocument()
		{
			// Removes the selected row then refreshes; the selection is not restored.
			documentList.RemoveAt(SelectedRow);
			ReConnectData();
		}
		
		// Remove an document from the DataList
		public void RemoveDocument(T document)
		{
			// Removes only the first equal item and does not refresh the table, so the view stays
			// stale until the next ReConnectData.
			if (documentList.Contains (document)) {
				documentList.Remove(document);
			}
		}
		
		public void ModifyList (List<T> list)
		{
			
			// Clears and refills the same list instead of replacing it, so the reference returned
			// by DocumentList stays valid. Passing that same list empties it.
			this.documentList.Clear();
			
			foreach (T document in list) {
				documentList.Add (document);
			}
			
			ReConnectData();
		}
		
	}
}
