/*
 * A DevExpress dialog that lets the user build a list of table columns from the text variables of
 * a given type, then turns them into a block of tagged markup through GetDokCode. Each column has
 * a field, a caption, a width, an alignment and a format, and the table has title, header and line
 * font settings. SelectedRow is the instance held in Columns, while SelectedRecord is a detached
 * clone bound to the form, so edits reach the list only through AddColumn, which either appends
 * the clone or replaces the row whose Id matches. The dialog closes with DialogResult true only
 * from btInsertClick, and only when at least one column exists.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.XtraEditors.DXErrorProvider;
using Newtonsoft.Json;
using RalnoRa.Framework;
using RalnoRa.Utils;
using RalnoRa.Utils.Engines;

namespace RalnoRa.GC.HtmlEngine.EditorHTML
{
	public partial class DokListEdit : DXWindow, INotifyPropertyChanged
	{
		/// <summary>
		/// Table-wide settings. Align values must be keys of _alignments or the lookups in
		/// GetDokCode throw, and a weight of 1 produces FONTBOLD=TRUE.
		/// </summary>
		public class DokTable
		{
			public string Title { get; set; }
			public int TitleAlign { get; set; }
			public int TitleSize { get; set; }
			public int TitleWeight { get; set; }
			public bool InsertHeader { get; set; }
			public int HeaderSize { get; set; }
			public int HeaderWeight { get; set; }
			public string Separator { get; set; }
			public int LinesSize { get; set; }
			public int LinesWeight { get; set; }
		}
		/// <summary>
		/// A column definition. Clones keep the same Id, and AddColumn, btDeleteClick and
		/// ColumnEditLabel compare Ids to tell an edit of an existing row from a new column.
		/// </summary>
		public class DokTableColumn : INotifyPropertyChanged
		{
			private string _id;

			public string Id
			{
				get
				{
					// The GUID is created on the first read and then kept, so a clone made before
					// any read gets its own GUID later.
					if (string.IsNullOrEmpty(_id))
						_id = Guid.NewGuid().ToString();

					return _id;
				}
				set { _id = value; }
			}
			public string FieldName { get; set; }
			public string FieldCaption { get; set; }
			public int Width { get; set; }
			public int Align { get; set; }
			public int Format { get; set; }
			public int Decimals { get; set; }
			public string CustomFormat { get; set; }

			/// <summary>
			/// Shallow copy: the clone shares _id, the string values and the current
			/// PropertyChanged handlers.
			/// </summary>
			public DokTableColumn Clone()
			{
				return (DokTableColumn)this.MemberwiseClone();
			}

			/// <summary>
			/// Only Id, FieldName, FieldCaption and Width are refreshed here. The outer
			/// RaisePropertyChanged(DokTableColumn) calls this after the edited record changes.
			/// </summary>
			public void RaiseProperties()
			{
				RaisePropertyChanged(nameof(Id));
				RaisePropertyChanged(nameof(FieldName));
				RaisePropertyChanged(nameof(FieldCaption));
				RaisePropertyChanged(nameof(Width));
			}

			public event PropertyChangedEventHandler PropertyChanged;
			public void RaisePropertyChanged(string propertyName)
			{
				if (PropertyChanged != null)
					PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}


		/// <summary>
		/// Variables read from a new instance of the edited type, offered in the FindEntity picker.
		/// </summary>
		private List<TextVariable> _properties;
		/// <summary>
		/// The type name. btSearchClick strips it, plus one following character, from picked keys.
		/// </summary>
		private string _objKey;


		private ObservableCollection<DokTableColumn> _columns = new ObservableCollection<DokTableColumn>();
		private DokTable _table = new DokTable()
		{
			TitleAlign = 1,
			TitleWeight = 1,
			TitleSize = 8,
			HeaderSize = 8,
			LinesSize = 8,
			InsertHeader = true,
			Separator = "="
		};
		/// <summary>
		/// GetDokCode treats the two bracketed keys as "nothing" and "blank line". Any other
		/// Separator value is repeated as literal text.
		/// </summary>
		private Dictionary<string, string> _separators = new Dictionary<string, string>() {
					{ "<sem separação>", "<sem separação>" },
					{ "<linha em branco>", "<linha em branco>" },{ "-", "------------------" },{ "=", "===========" } };
		/// <summary>
		/// Key 1 is bold and key 0 is normal, matching the FONTBOLD output in GetDokCode.
		/// </summary>
		private Dictionary<int, string> _weights = new Dictionary<int, string>() { { 0, RalnoRa.Utils.Localization.Language.Translate(45187) }, { 1, RalnoRa.Utils.Localization.Language.Translate(45188) } };
		/// <summary>
		/// Maps an alignment index to the markup keyword (Key) used by GetDokCode and
		/// GenerateCaption, and to a display text.
		/// </summary>
		private Dictionary<int, KeyValuePair<string, string>> _alignments = new Dictionary<int, KeyValuePair<string, string>>() {
					{ 0, new KeyValuePair<string, string>("LEFT", RalnoRa.Utils.Localization.Language.Translate(12310)) },
					{ 1, new KeyValuePair<string, string>("MIDDLE", RalnoRa.Utils.Localization.Language.Translate(45189)) },
					{ 2, new KeyValuePair<string, string>("RIGHT", RalnoRa.Utils.Localization.Language.Translate(12311)) } };
		/// <summary>
		/// In GetDokCode, format 1 adds the decimals argument and format 2 wraps the field in
		/// ABS().
		/// </summary>
		private Dictionary<int, string> _formats = new Dictionary<int, string>() { { 0, RalnoRa.Utils.Localization.Language.Translate(14053) }, { 1, RalnoRa.Utils.Localization.Language.Translate(15030) }, { 2, RalnoRa.Utils.Localization.Language.Translate(45190) } };
		/// <summary>
		/// The instance in _columns that has focus in the grid, or null when a new column is being
		/// entered.
		/// </summary>
		private DokTableColumn _selectedRow;
		/// <summary>
		/// The editable copy bound to the column form. The SelectedRecord setter replaces null with
		/// an empty column.
		/// </summary>
		private DokTableColumn _selectedRecord;
		private List<Column> _searchColumns = new List<Column>()
		{
			new Column("Caption", RalnoRa.Utils.Localization.Language.Translate(103), false, null, 200, true, true),
			new Column("Key", RalnoRa.Utils.Localization.Language.Translate(31662), false, null, 450, true, true)
		};
		/// <summary>
		/// While true, the SelectedRow setter only stores the value, so changes to the collection
		/// don't re-clone the record or reset the grid focus.
		/// </summary>
		private bool _updatingList = false;
		/// <summary>
		/// While true, the Validate handlers accept any value.
		/// </summary>
		private bool _cleanErrors;


		/// <summary>
		/// SetStartupLocation runs before InitializeComponent so the owner and centering are chosen
		/// before the window is built.
		/// </summary>
		public DokListEdit(Type objType)
		{
			if (objType == null)
				DialogResult = false;

			_objKey = objType.Name;
			_properties = new TextVariableGenerator().GetVariables(objType.NewInstance());

			if (_properties == null || _properties.Count == 0)
				DialogResult = false;

			SetStartupLocation();

			InitializeComponent();

			// Once the controls exist, passing null creates an empty record for the form and
			// clears validation errors.
			Loaded += (e, i) =>
			{
				SelectedRecord = null;
			};
		}

		public Dictionary<string, string> Separators
		{
			get { return _separators; }
		}
		public Dictionary<int, string> Weights
		{
			get { return _weights; }
		}
		public DokTable Table
		{
			get { return _table; }
		}
		public Dictionary<int, KeyValuePair<string, string>> Alignments
		{
			get { return _alignments; }
		}
		public Dictionary<int, string> Formats
		{
			get { return _formats; }
		}
		/// <summary>
		/// Reports "selected column" only when the form's record carries the Id of the focused row.
		/// Otherwise the form is entering a new column.
		/// </summary>
		public string ColumnEditLabel
		{
			get
			{
				if (_selectedRow == null || _selectedRecord == null || _selectedRow.Id != _selectedRecord.Id)
					return "Configuração de nova coluna";
				else
					return "Configuração da coluna selecionada";
			}
		}
		/// <summary>
		/// Write-only. Sets the field and fills the caption only when it is empty, so a caption
		/// typed by the user is kept.
		/// </summary>
		public Column ColumnModel
		{
			set
			{
				if (value != null && _selectedRecord != null)
				{
					_selectedRecord.FieldName = value.FieldName;
					if (string.IsNullOrEmpty(_selectedRecord.FieldCaption))
						_selectedRecord.FieldCaption = value.FieldCaption;

					RaisePropertyChanged(SelectedRecord);
				}
			}
		}
		public ObservableCollection<DokTableColumn> Columns
		{
			get { return _columns; }
		}
		/// <summary>
		/// The getter raises ColumnEditLabel on every read, so the label follows each time bindings
		/// read the selection.
		/// </summary>
		public DokTableColumn SelectedRow
		{
			get
			{
				RaisePropertyChanged(nameof(ColumnEditLabel));
				return _selectedRow;
			}
			set
			{
				if (!_updatingList)
				{
					// A value that is not in Columns clears the grid focus and starts an empty
					// record. A real row is edited through a clone, so the row is untouched until
					// AddColumn.
					if (value == null || _columns == null || !_columns.Contains(value))
					{
						uiColumnsGrid.View.FocusedRow = null;
						_selectedRow = null;
						RaisePropertyChanged(SelectedRow);
						SelectedRecord = null;
					}
					else
					{
						_selectedRow = value;
						RaisePropertyChanged(SelectedRow);
						SelectedRecord = _selectedRow.Clone();
					}
				}
				else
				{
					// During list changes the value is only stored and announced.
					_selectedRow = value;
					RaisePropertyChanged(SelectedRow);
				}
			}
		}
		public DokTableColumn SelectedRecord
		{
			get
			{
				RaisePropertyChanged(nameof(ColumnEditLabel));
				return _selectedRecord;
			}
			set
			{
				// Null yields a fresh column and clears errors, so a blank form shows no
				// required-field messages.
				if (value == null)
					_selectedRecord = new DokTableColumn();
				else
					_selectedRecord = value;

				RaisePropertyChanged(SelectedRecord);

				if (value == null)
					CleanErrors();
			}
		}

		/// <summary>
		/// Returns null when there are no columns. lastSize, lastWeight and lastAlign start at -1
		/// and track the current font, so FONTSIZE, FONTBOLD and ALIGN tags are emitted only when
		/// they change. Each FONTSIZE is taken to reset weight to 0. Example: with no title and
		/// header and lines both at size 8, weight 0, only one FONTSIZE=8 is written and no
		/// FONTBOLD at all.
		/// </summary>
		public string GetDokCode()
		{
			if (_columns != null && _columns.Count > 0)
			{
				int lastSize = -1;
				int lastWeight = -1;
				int lastAlign = -1;
				string dok = "<<! ######################################## GENERATED TABLE\n<<FONTNAME=Courier New>>";

				if (!string.IsNullOrEmpty(_table.Title))
				{
					lastSize = _table.TitleSize;
					lastWeight = _table.TitleWeight;
					lastAlign = _table.TitleAlign;

					dok +=
						"\n<<FONTSIZE=" + lastSize.ToString() + ">>" +
						"\n<<FONTBOLD=" + (lastWeight == 1 ? "TRUE" : "FALSE") + ">>" +
						"\n<<ALIGN=" + _alignments[lastAlign].Key + ">>" +
						"\n<<! ################################################## TITLE\n" + _table.Title + "\n";
				}

				if (_table.InsertHeader)
				{
					dok += "\n<<! ################################################# HEADER";

					// Each caption is padded or cut to its column width, so the header line is as
					// long as the sum of the widths.
					var caption = string.Join("", _columns.Select(x => GenerateCaption(x)));

					if (lastSize != _table.HeaderSize)
					{
						lastWeight = 0;
						lastSize = _table.HeaderSize;
						dok += "\n<<FONTSIZE=" + lastSize.ToString() + ">>";
					}
					if (lastWeight != _table.HeaderWeight)
					{
						lastWeight = _table.HeaderWeight;
						dok += "\n<<FONTBOLD=" + (lastWeight == 1 ? "TRUE" : "FALSE") + ">>";
					}

					if (lastAlign != 1)
						dok += "\n<<ALIGN=MIDDLE>>";

					dok += "\n" + caption;

					// Before the separator, the size moves to the line size only when that is
					// larger, and bold drops only when lines are lighter. The TABLE section then
					// applies the exact line settings.
					if (lastSize < _table.LinesSize)
					{
						lastWeight = 0;
						lastSize = _table.LinesSize;
						dok += "\n<<FONTSIZE=" + lastSize.ToString() + ">>";
					}
					if (lastWeight > _table.LinesWeight)
					{
						lastWeight = _table.LinesWeight;
						dok += "\n<<FONTBOLD=" + (lastWeight == 1 ? "TRUE" : "FALSE") + ">>";
					}

					switch (_table.Separator)
					{
						case "<sem separação>":
							break;
						case "<linha em branco>":
							dok += "\n";
							break;
						default:
							// The separator is repeated until it covers the header. For "=" and a
							// 30-character header this gives 30 '=' characters. A longer pattern
							// can overshoot by less than one repeat.
							if (_table.Separator.Length >= caption.Length)
								dok += "\n" + _table.Separator;
							else
							{
								string bar = string.Empty;
								do
								{
									bar += _table.Separator;
								} while (bar.Length < caption.Length);

								dok += "\n" + bar;
							}
							break;
					}
				}

				dok += "\n<<! ################################################## TABLE";

				if (lastSize != _table.LinesSize)
				{
					lastWeight = 0;
					lastSize = _table.LinesSize;
					dok += "\n<<FONTSIZE=" + lastSize.ToString() + ">>";
				}
				if (lastWeight != _table.LinesWeight)
				{
					lastWeight = _table.LinesWeight;
					dok += "\n<<FONTBOLD=" + (lastWeight == 1 ? "TRUE" : "FALSE") + ">>";
				}

				// Each column becomes "[*Field,Width,ALIGN]", with ",Decimals" for format 1,
				// joined by "] [". Example: Name (width 20, align 0, format 0) and Total (width
				// 10, align 2, format 1, 2 decimals) give "[*Name,20,LEFT] [*Total,10,RIGHT,2]".
				// $TABLEPROPERTYNAME is written literally.
				dok +=
					"\n<<LISTVAL = BEGIN,$TABLEPROPERTYNAME>>\n<<!\n" +
					"[" + string.Join("] [",
					_columns.Select(x => "*" + (x.Format == 2 ? "ABS(" + x.FieldName + ")" : x.FieldName) + "," + x.Width.ToString() + "," + _alignments[x.Align].Key + (x.Format == 1 ? "," + x.Decimals.ToString() : "")))
					+ "]\n<<LISTVAL = END>>\n<<LISTVAL = RESET>>\n<<! ################################# END OF GENERATED TABLE";

				return dok;
			}
			else
				return null;
		}

		/// <summary>
		/// The picked key has the type name and one more character removed to get the field name.
		/// The caption is set only if the user left it empty.
		/// </summary>
		private void btSearchClick(object sender, RoutedEventArgs e)
		{
			var ret = MessageDispatcher.FindEntity(_properties, _searchColumns);
			if (ret != null)
			{
				_selectedRecord.FieldName = ret.Key.Substring(_objKey.Length + 1);
				_selectedRecord.RaisePropertyChanged("FieldName");

				if (string.IsNullOrEmpty(_selectedRecord.FieldCaption))
				{
					_selectedRecord.FieldCaption = ret.Caption;
					_selectedRecord.RaisePropertyChanged("FieldCaption");
				}
			}
		}
		/// <summary>
		/// The decimals editor is shown for formats 1 and 3. The custom-format editor stays hidden
		/// in every branch.
		/// </summary>
		private void btFormatEditValueChanged(object sender, RoutedEventArgs e)
		{
			if (_selectedRecord != null)
			{
				switch (_selectedRecord.Format)
				{
					case 1:
						uiColumnDecimals.Visibility = Visibility.Visible;
						uiColumnCustomFormat.Visibility = Visibility.Hidden;
						break;
					case 3:
						uiColumnDecimals.Visibility = Visibility.Visible;
						uiColumnCustomFormat.Visibility = Visibility.Hidden;
						break;
					default:
						uiColumnDecimals.Visibility = Visibility.Hidden;
						uiColumnCustomFormat.Visibility = Visibility.Hidden;
						break;
				}
			}
			else
			{
				uiColumnDecimals.Visibility = Visibility.Hidden;
				uiColumnCustomFormat.Visibility = Visibility.Hidden;
			}
		}
		private void btNewClick(object sender, RoutedEventArgs e)
		{
			// Clearing SelectedRow already installs an empty record. The second assignment resets
			// it again and clears errors.
			SelectedRow = null;
			SelectedRecord = null;

			uiColumnFieldName.Focus();
		}
		private void btAddClick(object sender, RoutedEventArgs e)
		{
			AddColumn(false);
		}
		private void btDeleteClick(object sender, RoutedEventArgs e)
		{
			// Deletes only when the form is editing the focused row itself (the Ids match), not a
			// new column.
			if (_columns != null && _selectedRow != null && _selectedRecord.Id == _selectedRow.Id)
			{
				_updatingList = true;
				_columns.Remove(_selectedRow);
				_updatingList = false;

				SelectedRow = null;
				uiColumnFieldName.Focus();
			}
		}
		/// <summary>
		/// The three validators mark critical errors: NotEmpty needs a non-empty string,
		/// BiggerThenZero needs an int of at least 1, and ZeroOrBiggerThenZero needs an int of at
		/// least 0.
		/// </summary>
		private void ValidateNotEmpty(object sender, ValidationEventArgs e)
		{
			if (!_cleanErrors && e != null)
			{
				if (e.Value == null || !(e.Value is string) || string.IsNullOrEmpty(e.Value.ToString()))
				{
					e.ErrorContent = RalnoRa.Utils.Localization.Language.Translate(43601);
					e.ErrorType = ErrorType.Critical;
					e.IsValid = false;
					e.Handled = true;
				}
			}
		}
		private void ValidateBiggerThenZero(object sender, ValidationEventArgs e)
		{
			if (!_cleanErrors && e != null)
			{
				if (e.Value == null || !(e.Value is int) || (int)e.Value < 1)
				{
					// Message 45186 takes the minimum allowed value as its argument.
					e.ErrorContent = RalnoRa.Utils.Localization.Language.Translate(45186, "1");
					e.ErrorType = ErrorType.Critical;
					e.IsValid = false;
					e.Handled = true;
				}
			}
		}
		private void ValidateZeroOrBiggerThenZero(object sender, ValidationEventArgs e)
		{
			if (!_cleanErrors && e != null)
			{
				if (e.Value == null || !(e.Value is int) || (int)e.Value < 0)
				{
					e.ErrorContent = RalnoRa.Utils.Localization.Language.Translate(45186, "0");
					e.ErrorType = ErrorType.Critical;
					e.IsValid = false;
					e.Handled = true;
				}
			}
		}
		/// <summary>
		/// Only the three size editors are validated here. An empty column list shows
		/// uiNoColumnsIcon instead of closing.
		/// </summary>
		private void btInsertClick(object sender, RoutedEventArgs e)
		{
			uiTableTitleSize.DoValidate();
			uiTableHeaderSize.DoValidate();
			uiTableLinesSize.DoValidate();

			if (!uiTableTitleSize.HasValidationError && !uiTableHeaderSize.HasValidationError && !uiTableLinesSize.HasValidationError)
			{
				if (_columns.Count > 0)
					DialogResult = true;
				else
					uiNoColumnsIcon.Visibility = Visibility.Visible;
			}
		}
		private void btCancelClick(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
		}

		/// <summary>
		/// Every editor is validated, but decimals count only for format 1 and custom format only
		/// for format 3. The first error in the order name, caption, width is returned. A null
		/// record passes.
		/// </summary>
		private bool CanAddColumn(out string error)
		{
			if (_selectedRecord != null)
			{
				uiColumnFieldName.DoValidate();
				uiColumnFieldCaption.DoValidate();
				uiColumnWidth.DoValidate();
				uiColumnDecimals.DoValidate();
				uiColumnCustomFormat.DoValidate();

				if (uiColumnFieldName.HasValidationError)
				{
					error = uiColumnFieldName.ValidationError.ErrorContent.ToString();
					return false;
				}
				if (uiColumnFieldCaption.HasValidationError)
				{
					error = uiColumnFieldCaption.ValidationError.ErrorContent.ToString();
					return false;
				}
				if (uiColumnWidth.HasValidationError)
				{
					error = uiColumnWidth.ValidationError.ErrorContent.ToString();
					return false;
				}
				if (_selectedRecord.Format == 1 && uiColumnDecimals.HasValidationError)
				{
					error = uiColumnDecimals.ValidationError.ErrorContent.ToString();
					return false;
				}
				if (_selectedRecord.Format == 3 && uiColumnCustomFormat.HasValidationError)
				{
					error = uiColumnCustomFormat.ValidationError.ErrorContent.ToString();
					return false;
				}
			}

			error = null;
			return true;
		}
		/// <summary>
		/// Returns false only when validation fails. A record is compared as JSON with a column
		/// holding its own Id, so an untouched blank form adds nothing. With ask true nothing is
		/// committed and the result stays true.
		/// </summary>
		private bool AddColumn(bool ask)
		{
			bool ret = true;

			if (_selectedRecord != null)
			{
				bool doFinish = true;
				if (_selectedRow == null || _selectedRecord.Id != _selectedRow.Id)
				{
					DokTableColumn dummy = new DokTableColumn();
					dummy.Id = _selectedRecord.Id;
					if (JsonConvert.SerializeObject(_selectedRecord) != JsonConvert.SerializeObject(dummy))
					{
						if (ask)
							doFinish = false;

						if (doFinish)
						{
							if (CanAddColumn(out string error))
							{
								uiNoColumnsIcon.Visibility = Visibility.Collapsed;

								_updatingList = true;
								// A clone is stored, so later form edits don't change the list
								// item.
								_columns.Add(_selectedRecord.Clone());
								_updatingList = false;

								SelectedRow = null;
								uiColumnFieldName.Focus();
							}
							else
								ret = false;
						}
					}
				}
				else if (JsonConvert.SerializeObject(_selectedRecord) != JsonConvert.SerializeObject(_selectedRow))
				{
					if (ask)
						doFinish = false;

					if (doFinish)
					{
						if (CanAddColumn(out string error))
						{
							var index = _columns.IndexOf(_selectedRow);
							_updatingList = false;
							_columns[index] = _selectedRecord.Clone();
							_updatingList = false;

							// With the Close behaviour the form resets to a new column. Otherwise
							// the new list item stays selected, set through the field to avoid
							// re-cloning the record.
							if (GlobalVars.GlobalXConfigBE.OtherConfigurations.OnEntitySaveBehavior == EntitySaveBehavior.Close)
								SelectedRow = null;
							else
							{
								_selectedRow = _columns[index];
								RaisePropertyChanged(SelectedRow);
							}

							uiColumnFieldName.Focus();
						}
						else
							ret = false;
					}
				}
			}

			return ret;
		}
		/// <summary>
		/// Clears only the name, caption and width editors, with validators set to accept values
		/// during the call.
		/// </summary>
		private void CleanErrors()
		{
			_cleanErrors = true;

			uiColumnFieldName.ClearError();
			uiColumnFieldCaption.ClearError();
			uiColumnWidth.ClearError();

			_cleanErrors = false;
		}
		/// <summary>
		/// Cuts the caption to the width, or pads it by alignment. MIDDLE example with "Total" and
		/// width 10: midPad = 7, left pad gives "  Total", retEnd = 7 + 10 − 7 = 10, and right pad
		/// gives "  Total   ".
		/// </summary>
		private string GenerateCaption(DokTableColumn column)
		{
			string content = column.FieldCaption;

			if (content.Length > column.Width)
				content = content.Substring(0, column.Width);
			else
				switch (_alignments[column.Align].Key)
				{
					case "RIGHT":
						content = content.PadLeft(column.Width, ' ');
						break;
					case "MIDDLE":
						int midPad = (content.Length + column.Width) / 2;

						content = content.PadLeft(midPad, ' ');
						int retEnd = content.Length + column.Width - midPad;

						content = content.PadRight(retEnd, ' ');
						break;
					default:
						content = content.PadRight(column.Width, ' ');
						break;
				}

			return content;
		}

		/// <summary>
		/// On the UI thread the owner becomes the active window, or the main window if none is
		/// active or the lookup throws. The window centers on its owner, or on the screen when
		/// there is none.
		/// </summary>
		private void SetStartupLocation()
		{
			if (this.Owner == null && Application.Current.Dispatcher.CheckAccess())
			{
				try
				{
					this.Owner = Application.Current.Windows.OfType<Window>().FirstOrDefault(x => x.IsActive);
					if (this.Owner == null)
						this.Owner = Application.Current.MainWindow;
				}
				catch
				{
					this.Owner = Application.Current.MainWindow;
				}
			}

			if (this.Owner == null)
				this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
			else
				this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
		}

		public event PropertyChangedEventHandler PropertyChanged;
		public void RaisePropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
		/// <summary>
		/// Chooses the notification by reference. For the edited record it also refreshes the
		/// column's own bindings. Any other column raises nothing.
		/// </summary>
		private void RaisePropertyChanged(DokTableColumn column)
		{
			if (column == _selectedRow)
				RaisePropertyChanged(nameof(SelectedRow));
			else if (column == _selectedRecord)
			{
				RaisePropertyChanged(nameof(SelectedRecord));
				column.RaiseProperties();
			}
		}
	}
}
