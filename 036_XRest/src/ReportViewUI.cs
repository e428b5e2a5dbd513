/*
 * Shows a DataTable in a borderless modal window with a title, a search bar, an on-screen keyboard
 * button, an XLS export button and a close button. The search bar combines a column choice, an
 * and/or choice and a contains/starts-with choice with the typed text. DataTableFilter turns these
 * into a DataTable.Select expression over the stored table and copies the matching rows into an
 * empty clone. The view shows that clone, so the stored table is never filtered in place.
 * Filtering runs from the search button, the keyboard's Enter, the entry's key release or any
 * combo change while text is present.
 */
using System;
using System.Linq;
using System.Data;
using Gtk;
using XLSExport;
using RalnoRa;
using RalnoRa.Data;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
	public class ReportViewUI : Window 
	{
		/// <summary>
		/// The unfiltered source. Every filter starts again from this table, not from what the view
		/// currently shows.
		/// </summary>
		DataTable _dataTable;
		XDctrListView _dataListDataTable;
		string _title;
		int _width, _height;

		/// <summary>
		/// The property filter's index 0 means all columns; index n selects column n - 1. Index 0
		/// of the other two means OR and contains, as DataTableFilter reads them.
		/// </summary>
		Gtk.ComboBox _cbPropertyFilter, _cbPropertyCondition, _cbAndOrCondiction;
		Entry _entrySearch;
		
		public ReportViewUI(Window parent, string title, DataTable dataTable, int width = 800, int height = 600) : base(string.Empty)
		{
			this.Decorated = false;
			this.Modal = true;
			this.TransientFor = parent;
			this.WindowPosition = WindowPosition.CenterOnParent;
			
			_width = RalnoRa.Utils.ViewUtils.scale(width);
			_height = RalnoRa.Utils.ViewUtils.scaleHeight(height);
			
			_title = title;
			_dataTable = dataTable;

			if (_dataTable == null)
			{
				_dataTable = new DataTable();
			}

			MyBuild();
			FillComboFilters();
		}
		
		/// <summary>
		/// Replaces the source table used for later filtering and shows the given table in the
		/// view.
		/// </summary>
		public void SetDataSource(DataTable dataTable)
		{
			_dataTable = dataTable ?? new DataTable();
			_dataListDataTable.ModifyDataTable(dataTable);
		}
		
		/// <summary>
		/// Each parameter is read as comma-separated fields whose first field is the text shown in
		/// the column combo, as MyBuild builds "Caption,ColumnName,left". The combo's model is
		/// rebuilt with the all-columns entry first. DataTableFilter maps a combo position to a
		/// column by index, so the parameters must follow the table's column order.
		/// </summary>
		public void SetColumnsProperties(string[] param)
		{
			_dataListDataTable.SetColumnsProperties(param);

			_cbPropertyFilter.Clear();
			CellRendererText cell = new CellRendererText();
			_cbPropertyFilter.PackStart(cell, false);
			_cbPropertyFilter.AddAttribute(cell, "text", 0);

			ListStore store = new ListStore(typeof(string));
			_cbPropertyFilter.Model = store;

			store.AppendValues(Language.Translate(4223));
			try
			{
				for(int i = 0; i < param.Length; i++)
				{
					store.AppendValues(param[i].Trim().Split(',')[0]);
				}
			}catch(Exception ex)
			{
				Log.Write(ex);
			}
			_cbPropertyFilter.Active = 0;
		}

		private void MyBuild()
		{
			_dataListDataTable = new XDctrListView (_dataTable); 
            _dataListDataTable.SetActiveRowColor (SkinUtilsUI.LoadedSkin.SkinButton.LabelBackgroundColorMouseOut, SkinUtilsUI.LoadedSkin.SkinButton.LabelFontColor);
			_dataListDataTable.ShowLineColor = true;
			_dataListDataTable.Resizable = true;
			_dataListDataTable.KeyReleaseEvent += _dataListDataTable_KeyReleaseEvent;

			System.Data.DataColumnCollection columns = _dataTable.Columns;
			string[] cols = new string[columns.Count];
			for (int i = 0; i < columns.Count; i++)
			{
				// Formats each column as "Caption,ColumnName,left" for the list view.
				cols[i] = columns[i].Caption + "," + columns[i].ColumnName + ",left";
			}
			// Column properties are applied only when the table has columns; a null source was
			// replaced by an empty table in the constructor.
			if (_dataTable.Columns.Count > 0)
			{
				_dataListDataTable.SetColumnsProperties(cols);
			}
			
			_dataListDataTable.Sortable  = true;

			this.SetSizeRequest(_width, _height);
			
			Fixed fixedBack = new Fixed ();
			SkinUtilsUI.Background.SetFixedBackgroundColor (fixedBack, _width, _height);
			
			VBox mainVbox = new VBox();
			mainVbox.BorderWidth = (uint)ViewUtils.scale(15);
			mainVbox.SetSizeRequest(this._width, _height);
			
			HBox searchHbox = new HBox();
			
			XDctrButtonWT btSearch = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Search);
			btSearch.Clicked += BtSearch_Clicked;
			
			_cbPropertyFilter = Gtk.ComboBox.NewText ();
			_cbPropertyFilter.Changed += Combo_Changed;
			
			_entrySearch = new Gtk.Entry();
			_entrySearch.HeightRequest = ViewUtils.scaleHeight (40);
			_entrySearch.KeyReleaseEvent += EntrySearch_KeyRelease;
			
			_cbAndOrCondiction = Gtk.ComboBox.NewText ();
			_cbAndOrCondiction.Changed += Combo_Changed;
			
			_cbPropertyCondition = Gtk.ComboBox.NewText ();
			_cbPropertyCondition.Changed += Combo_Changed;
			
			searchHbox.PackStart(btSearch, false, false, 5);
			searchHbox.PackStart(_cbPropertyFilter, false, false, 5);
			searchHbox.PackStart(_entrySearch, true, true, 5);
			searchHbox.PackStart(_cbAndOrCondiction, false, false, 5);
			searchHbox.PackStart(_cbPropertyCondition, false, false, 5);
			
			HBox buttonBox = new HBox();
			
			Label _titleGridView = new Label(_title);
            _titleGridView.Xalign = 0.5f;
            SkinUtilsUI.Font.SetLabelFont (_titleGridView, true, SkinUtilsUI.Font.FontSize.H1);
			var btKeyBoard = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Teclado);
			var btClose = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Exit);
			
			var btXLS = new XDctrButtonWT();
			btXLS.WidthRequest = ViewUtils.scale(40);
			if (System.IO.File.Exists(Constant.PathStyleImageIcon + "spreadsheet.png"))
			{	
				btXLS.Image = new Gdk.Pixbuf(Constant.PathStyleImageIcon + "spreadsheet.png", ViewUtils.scale(35), ViewUtils.scaleHeight(35), false);
			}
			
			btKeyBoard.Clicked += BtKeyBoard_Clicked;
			btClose.Clicked += BtClose_Clicked;
			btXLS.Clicked += BtXLS_Export;
			
			
			mainVbox.PackStart(_titleGridView, false, true, 5);
			mainVbox.PackStart(searchHbox, false, true, 5);
			mainVbox.PackStart(_dataListDataTable, true, true, 5);
			
			buttonBox.PackStart(btKeyBoard, false, false, 5);
			buttonBox.PackStart(btXLS, false, false, 5);

			buttonBox.PackEnd(btClose, false, false, 5);
			
			mainVbox.PackEnd(buttonBox, false, true, 5);

			fixedBack.Put (mainVbox, 0, 0);
			this.Add (fixedBack);
			this.ShowAll();
		}
		
		/// <summary>
		/// Must run after MyBuild, which creates the combos. Setting Active fires Combo_Changed,
		/// which does nothing while the search entry is still empty.
		/// </summary>
		private void FillComboFilters()
		{
			_cbPropertyFilter.AppendText(Language.Translate(4223));
			for(int i = 0; i < _dataTable.Columns.Count; i++)
			{
				_cbPropertyFilter.AppendText(_dataTable.Columns[i].ColumnName);
			}

			_cbAndOrCondiction.AppendText(Language.Translate(37715));
			_cbAndOrCondiction.AppendText(Language.Translate(37716));

			_cbPropertyCondition.AppendText(Language.Translate(33145));
			_cbPropertyCondition.AppendText(Language.Translate(33149));
			
			_cbPropertyFilter.Active = 0;
			_cbAndOrCondiction.Active = 0;
			_cbPropertyCondition.Active = 0;
		}

		void BtKeyBoard_Clicked(XDctrButtonWT button)
		{
			// The type check is exact, so the keyboard opens only when the focused widget is a
			// plain Gtk.Entry and not a subclass of it.
			if(this.Focus != null && this.Focus.GetType() == typeof(Gtk.Entry))
			{
				Entry entry = (Entry)this.Focus;
				KeyboardWT kyb = new KeyboardWT(this, ref entry, true, true);
				kyb.OnEnterKeyPress += Keyboard_OnEnterKeyPress;
			}
		}

		void Keyboard_OnEnterKeyPress()
		{
			// Filters with the search entry's text, whichever entry the keyboard was editing.
			this._dataListDataTable.ModifyDataTable(DataTableFilter(_entrySearch.Text));
			return;
		}

		void BtSearch_Clicked(XDctrButtonWT button)
		{
			this._dataListDataTable.ModifyDataTable(DataTableFilter(_entrySearch.Text));
		}

		void EntrySearch_KeyRelease (object sender, Gtk.KeyReleaseEventArgs e)
		{
			if ((int) e.Event.Key == 65293 || (int) e.Event.Key == 65421) // 65421 - Keypad
			{
				this._dataListDataTable.ModifyDataTable(DataTableFilter(_entrySearch.Text));
			}
		}
		
		void _dataListDataTable_KeyReleaseEvent (object o, KeyReleaseEventArgs args)
		{
			if (_dataListDataTable.SelectedColumn >= 0)
			{
				string element = _dataTable.Columns[_dataListDataTable.SelectedColumn].ColumnName;
			}
		}
		
		/// <summary>
		/// Re-filters when any of the three combos changes, but only if there is search text; with
		/// an empty entry the current view stays as it is.
		/// </summary>
		private void Combo_Changed(object sender, EventArgs args)
		{
			if(!string.IsNullOrEmpty(_entrySearch.Text))
			{
				this._dataListDataTable.ModifyDataTable(DataTableFilter(_entrySearch.Text));
			}
		}

		private void BtClose_Clicked(XDctrButtonWT button)
		{
			this.Destroy ();
		}

		/// <summary>
		/// Exports the table the view is showing, so an active filter limits what gets written. The
		/// dialog is destroyed before its response is checked, so the file name is read first; a
		/// missing .xls suffix is added. An empty or missing table shows a warning instead.
		/// </summary>
		private void BtXLS_Export(XDctrButtonWT button)
		{
			DataTable exportTable = _dataListDataTable.GetDataTable();
			if(exportTable != null && exportTable.Rows.Count > 0)
			{
				FileChooserDialog fileChooser = new FileChooserDialog(RalnoRa.Utils.Localization.Language.Translate(31), this, FileChooserAction.Save, FileChooserAction.Save);
				fileChooser.SetCurrentFolderUri(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop));
				fileChooser.CurrentName = exportTable.TableName + ".xls";
				fileChooser.AddButton(RalnoRa.Utils.Localization.Language.Translate(31), ResponseType.Ok);
				fileChooser.AddButton(RalnoRa.Utils.Localization.Language.Translate(2112), ResponseType.Cancel);
				fileChooser.WindowPosition = WindowPosition.CenterAlways;
				ResponseType response = (ResponseType)fileChooser.Run();
				string fileName = fileChooser.Filename;
                if (fileName != null && !fileName.ToLower().EndsWith(".xls"))
                    fileName += ".xls";

				fileChooser.Destroy();
				fileChooser.Dispose();
				
				if (response != ResponseType.Ok)
					return;
				
				try 
				{
					// Text is encoded with the ANSI code page of the current culture.
					ExcelDocument document = new ExcelDocument { UserName = "Example Vendor", CodePage = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ANSICodePage };
					document.WriteDataTabel(exportTable, true);
					document.WriteTreeTabel(exportTable, true, 0, 1);
					document.Save(fileName, System.IO.FileMode.OpenOrCreate);
					MessageDG.ShowSuccess(this, RalnoRa.Utils.Localization.Language.Translate(14391), RalnoRa.Utils.Localization.Language.Translate(14390));
				}catch (Exception ex)
				{
					MessageDG.ShowError(this, RalnoRa.Utils.Localization.Language.Translate(14391), RalnoRa.Utils.Localization.Language.Translate(14392));
					Log.Write(ex);
				}
			}else
			{
				MessageDG.ShowExclamation(this, RalnoRa.Utils.Constant.ApplicationName, RalnoRa.Utils.Localization.Language.Translate(14388));
			}
		}
		
		/// <summary>
		/// Makes text fit inside a quoted LIKE pattern. Quotes are doubled, and wildcard and
		/// bracket characters are wrapped in brackets so they match literally. For example, O'Neil
		/// becomes O''Neil and 50% becomes 50[%].
		/// </summary>
		private static string EscapeFilterValue(string value)
		{
			System.Text.StringBuilder escaped = new System.Text.StringBuilder(value.Length);
			foreach (char ch in value)
			{
				if (ch == '\'')
					escaped.Append("''");
				else if (ch == '*' || ch == '%' || ch == '[' || ch == ']')
					escaped.Append('[').Append(ch).Append(']');
				else
					escaped.Append(ch);
			}
			return escaped.ToString();
		}
		
		/// <summary>
		/// Returns a clone that has the source table's columns and only the rows that match. For
		/// example, with all columns, OR and contains selected, the text "ab" and columns Name and
		/// Qty, the expression is "Convert(Name,'System.String') like '%ab%' or
		/// Convert(Qty,'System.String') like '%ab%'". Empty text produces '%%', which matches any
		/// row whose value converts to a string. If the table has no columns, the expression is
		/// empty and Select returns every row. Exceptions are logged and the clone is returned with
		/// any rows imported before the failure.
		/// </summary>
		private DataTable DataTableFilter(string filter)
		{
			DataTable filteredTable = this._dataTable.Clone();
			try{
				string strFilter = string.Empty;
				string strOrderBy = string.Empty;

				string columnFilter = this._cbPropertyFilter.Active > 0 ? this._dataTable.Columns[this._cbPropertyFilter.Active - 1].ColumnName : string.Empty;
				for(int k = 0; k < this._dataTable.Columns.Count; k++)
				{
					if(!string.IsNullOrEmpty(columnFilter))
					{
						if(this._dataTable.Columns[k].ColumnName != columnFilter)
						{
							continue;
						}
					}
					
					// DateTime columns ignore the and/or and contains/starts-with choices. They
					// get a clause only when the whole text parses as a date, matched through its
					// short date form; otherwise they are skipped.
					if(this._dataTable.Columns[k].DataType == typeof(DateTime))
					{
						DateTime _tmpParseDate;
						if(DateTime.TryParse(string.Format("{0:yyyy-MM-dd}", filter), out _tmpParseDate))
						{
							if(!string.IsNullOrEmpty(strFilter)) strFilter += " or ";
							strFilter += "Convert(" + this._dataTable.Columns[k].ColumnName + ",'System.String') like '%" + _tmpParseDate.Date.ToString("d") + "%'";
						}
						continue;
					}

					if(this._cbAndOrCondiction.Active == 0) //OR
					{	
						if(!string.IsNullOrEmpty(strFilter)) strFilter += " or ";
						if(this._cbPropertyCondition.Active == 0) //FILTER LIKE
						{
							strFilter += "Convert(" + this._dataTable.Columns[k].ColumnName + ",'System.String') like '%" + EscapeFilterValue(filter) + "%'";
						}
						else //STARTS WITH
						{
							strFilter += "Convert(" + this._dataTable.Columns[k].ColumnName + ",'System.String') like '" + EscapeFilterValue(filter) + "%'";
						}
					}
					else //AND
					{
						// The text is split on single spaces and each word gets its own clause.
						string[] tmpFilter = filter.Split(' ');
						if(tmpFilter != null && tmpFilter.Length > 0)
						{
							foreach(string _tmpFilter in tmpFilter)
							{
								if(!string.IsNullOrEmpty(strFilter)) strFilter += " or ";
								if(this._cbPropertyCondition.Active == 0) //FILTER LIKE
								{
									strFilter += "Convert(" + this._dataTable.Columns[k].ColumnName + ",'System.String') like '%" + EscapeFilterValue(_tmpFilter) + "%'";
								}
								else //STARTS WITH
								{
									strFilter += "Convert(" + this._dataTable.Columns[k].ColumnName + ",'System.String') like '" + EscapeFilterValue(_tmpFilter) + "%'";
								}
							}
						}	
					}	
				}
				
				// No sort order is set, so rows keep the order Select returns.
				DataRow[] dataRows = this._dataTable.Select(strFilter, strOrderBy);
				for (int i = 0; i < dataRows.Length; i++)
				{
					filteredTable.ImportRow(dataRows[i]);
				}
			}catch(Exception ex)
			{
				RalnoRa.Utils.Log.Write(ex);
			}
		
			return filteredTable;
		}
	}
}
