/*
 * Fills a report grid from either a typed object list or a DataTable, and computes per-column
 * summaries over the rows the view shows. The column-settings entry point and VerifyColumns
 * rebuild _columns, _allColumns and the model's column types. The data overloads then turn each
 * item or row into an object[] in _columns order and append it to the data source. Dotted column
 * fields such as "A.B.C" are resolved by reflection, by ExtendableObject custom values and, for
 * tables, by presenters that load an entity from the id in the row. Property lookups are cached
 * once per load and resolved values once per row.
 */
using Gtk;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

using XPeople = RalnoRa;

namespace XRest
{
	using xdGrid = XDctrGridView;
	using xdGridColumn = XDctrGridViewColumn;

	public class XDctrGridViewReport : XDctrGridView
	{

		#region Variables

		/// <summary>
		/// Maps the first segment of a dotted column field to the presenter whose BaseType types
		/// that segment and whose GetEntityById turns the row's id into an entity.
		/// </summary>
		private Dictionary<string, XPeople.Framework.PresenterBase> _presenters;

		#endregion

		#region Constructors & Destructors

		public XDctrGridViewReport(xdGrid.settings _gridSettings)
			: base(_gridSettings, null, XPeople.Utils.IniFile.TerminalConfiguration.TerminalMisc.AutoShowVirtualKeyboard, false)
		{
			try
			{
				// The base tree view is this widget's content. Init runs only after it has been
				// added.
				_content = _tree;
				Add(_content);

				Init();
			}
			catch (Exception ex)
			{
				// A failure here is logged and printed but not rethrown, so the object is still
				// constructed even if Init did not finish.
				XPeople.Utils.Log.Write(ex);
				Console.WriteLine(ex);
			}
		}

		#endregion

		#region Overrides

		/// <summary>
		/// Rebuilds the column set, then refills it with whatever data is still held: the object
		/// list first, then the DataTable, else an empty model and view. With cleanSource all data
		/// and presenters are dropped first, so the empty branch is taken.
		/// </summary>
		public void SetSource(List<xdGridColumn.Settings> columns, bool cleanSource = false, bool verifyColumns = false)
		{
			if (cleanSource)
			{
				_dt = null;
				dqa = null;
				_listType = null;
				_presenters = null;
			}

			// verifyColumns keeps only columns present in the current table, typed by that table's
			// column types. The else branch keeps every visible column with its declared type.
			if (verifyColumns)
				VerifyColumns(_dt, columns);
			else
			{
				_showSummary = false;

				_columns = new List<xdGridColumn>();
				_allColumns = new List<xdGridColumn.Settings>();

				foreach (xdGridColumn column in _tree.Columns)
					_tree.RemoveColumn(column);

				if (columns != null)
				{
					int i = 0;
					foreach (xdGridColumn.Settings col in columns)
					{
						xdGridColumn.Settings clone = col.Clone();
						_allColumns.Add(clone);
						// _allColumns receives every settings entry, hidden ones too. Only visible
						// ones become view columns, numbered consecutively so hidden entries leave
						// no gaps.
						if (col.Visible)
							AppendColumn(i++, clone.DataType, clone);
					}

					// One model type per entry of _columns: a bitwise-combo cell is stored as int,
					// a column without a DataType as string, any other column as its DataType.
					SetDataSource(_columns.Select(x => x.Cell is xdGridColumn.XDCellRendererComboBitwise ? typeof(int) : x.DataType == null ? typeof(string) : x.DataType).ToArray());
				}
				else
				{
					SetDataSource();
				}
			}

			if (_listType != null && dqa != null && dqa.Count > 0)
				SetSource(_listType, dqa);
			else if (_dt != null && _dt.Rows.Count > 0)
				SetSource(_dt, _presenters, false, _masterDetail);
			else
			{
				BuildModel();
				BuildView();
			}
		}

		/// <summary>
		/// Loads a list of objects of dataType. It first resolves every column path to PropertyInfo
		/// objects, then walks each item along those paths to build one row per item. For example,
		/// "Customer.Address.City" caches properties under "Customer", "Customer.Address" and
		/// "Customer.Address.City", and the types of the first two.
		/// </summary>
		public void SetSource(Type dataType, IList list)
		{
			dqa = list;
			_listType = dataType;

			// Existing rows are cleared before the new list is appended.
			if (_dataSource != null)
				DataSourceClear();

			if (dqa != null && _listType != null)
			{
				Dictionary<string, Type> _fieldsTypes = new Dictionary<string, Type>();
				// The empty key maps to the item type itself.
				_fieldsTypes.Add("", dataType);

				Dictionary<string, PropertyInfo> _fieldsProperties = new Dictionary<string, PropertyInfo>();

				foreach (var column in _columns.AsParallel())
				{
					string[] columnFields = column.Field.Split('.');

					// A field with an empty first segment is skipped here; its value is then
					// looked up on the item only at the last step.
					if (columnFields.Length > 0 && !string.IsNullOrEmpty(columnFields[0]))
					{
						PropertyInfo pi = null;
						string field = columnFields[0];

						if (_fieldsProperties.ContainsKey(field))
							pi = _fieldsProperties[field];
						else
						{
							pi = dataType.GetProperty(columnFields[0]);
							if (pi != null)
							{
								_fieldsProperties.Add(field, pi);
								// Types are recorded only for segments that have a further segment
								// after them, because the value walk consults _fieldsTypes only at
								// such prefixes.
								if (columnFields.Length > 1)
									_fieldsTypes.Add(field, pi.PropertyType);
							}
						}

						for (int i = 1; i < columnFields.Length - 1; i++)
						{
							if (!string.IsNullOrEmpty(columnFields[i]))
							{
								field = field + "." + columnFields[i];

								if (_fieldsProperties.ContainsKey(field))
									pi = _fieldsProperties[field];
								else
								{
									// Once a segment fails to resolve, pi stays null and the walk
									// stops. Later prefixes of that path then have no cached
									// property and resolve at value time to null or custom values.
									pi = pi == null ? null : pi.PropertyType.GetProperty(columnFields[i]);
									if (pi == null)
										break;

									_fieldsProperties.Add(field, pi);
									_fieldsTypes.Add(field, pi.PropertyType);
								}
							}
						}

						if (columnFields.Length > 1)
						{
							string cField = columnFields[columnFields.Length - 1];

							if (!string.IsNullOrEmpty(cField))
							{
								field = field + "." + cField;

								if (_fieldsProperties.ContainsKey(field))
									pi = _fieldsProperties[field];
								else if (pi != null)
								{
									pi = pi.PropertyType.GetProperty(cField);
									if (pi != null)
									{
										_fieldsProperties.Add(field, pi);
									}
								}
							}
						}
					}
				}

				foreach (var item in dqa.AsParallel())
				{
					int i = 0; // Column Numbers
					object[] values = new object[_columns.Count];
					// This cache is per item, so columns sharing a prefix, e.g. "Customer.Name"
					// and "Customer.City", read Customer once per row.
					Dictionary<string, object> _objmemory = new Dictionary<string, object>(); // Evita consultar a mesma propriedade mais de uma vez

					foreach (var column in _columns)
					{
						object output = item;
						string[] columnFields = column.Field.Split('.');

						#region 1st

						string field = columnFields[0];
						string bfield = string.Empty;

						// A single-segment field keeps output as the item itself and is read in
						// the last step.
						if (columnFields.Length > 1)
						{
							if (_objmemory.ContainsKey(field))
								output = _objmemory[field];
							else if (_fieldsProperties.ContainsKey(field))
							{
								output = _fieldsProperties[field].GetValue(output, null);
								_objmemory.Add(field, output);
							}
							else if (typeof(XPeople.Entities.ExtendableObject).IsAssignableFrom(dataType))
							{
								XPeople.Entities.ExtendableObject ext = (XPeople.Entities.ExtendableObject)output;
								if (ext.CustomValues.ContainsKey(field))
								{
									output = ext[field];
								}
								else
								{
									output = null;
								}

								_objmemory.Add(field, output);
							}
							else
							{
								output = null;
							}
						}

						#endregion

						#region nNth

						for (int j = 1; j < columnFields.Length - 1; j++)
						{
							if (output == null)
								break;

							bfield = field;
							field = field + "." + columnFields[j];

							#region output

							// A cached prefix is reused. A cached null ends the walk for this
							// column, leaving its cell unset.
							if (_objmemory.ContainsKey(field))
							{
								output = _objmemory[field];
								if (output != null)
									continue;

								break;
							}
							else if (_fieldsProperties.ContainsKey(field))
							{
								output = _fieldsProperties[field].GetValue(output, null);
								_objmemory.Add(field, output);
							}
							else
							{
								if (_fieldsTypes.ContainsKey(bfield))
								{
									// A segment that is not a reflected property is looked up in
									// the parent's custom values when the parent's recorded type
									// is an ExtendableObject. Any other case yields null.
									if (typeof(XPeople.Entities.ExtendableObject).IsAssignableFrom(_fieldsTypes[bfield]))
									{
										XPeople.Entities.ExtendableObject ext = (XPeople.Entities.ExtendableObject)output;

										if (ext.CustomValues.ContainsKey(columnFields[j]))
										{
											output = ext[columnFields[j]];
											_objmemory.Add(field, output);
											continue;
										}

										output = null;
										_objmemory.Add(field, output);
										break;
									}

									output = null;
								}
								else if (typeof(XPeople.Entities.ExtendableObject).IsAssignableFrom(output.GetType()))
								{
									output = null;
								}
								else
								{
									output = null;
								}
							}

							#endregion
						}

						#endregion

						#region Last

						if (output != null)
						{
							// The full path is checked first, so a resolved property wins over
							// custom values. For "Customer.Address.City" this reads City from the
							// Address object reached above.
							if (_fieldsProperties.ContainsKey(column.Field))
							{
								values[i] = _fieldsProperties[column.Field].GetValue(output, null);
							}
							else if (_fieldsTypes.ContainsKey(field))
							{
								if (typeof(XPeople.Entities.ExtendableObject).IsAssignableFrom(_fieldsTypes[field]))
								{
									string lastField = columnFields[columnFields.Length - 1];
									XPeople.Entities.ExtendableObject ext = (XPeople.Entities.ExtendableObject)output;
									if (ext.CustomValues.ContainsKey(lastField))
									{
										values[i] = ext[lastField];
										// The value is cached under the full path.
										_objmemory[column.Field] = values[i];
									}
								}
							}
							else if (typeof(XPeople.Entities.ExtendableObject).IsAssignableFrom(output.GetType()))
							{
								string lastField = columnFields[columnFields.Length - 1];
								XPeople.Entities.ExtendableObject ext = (XPeople.Entities.ExtendableObject)output;
								if (ext.CustomValues.ContainsKey(lastField))
								{
									values[i] = ext[lastField];
								}
							}
						}

						#endregion

						// The column index advances even when no value was found, so the values
						// array stays aligned with _columns and unresolved cells stay null.
						i++;
					}

					DataSourceAppendValues(values);
				}
			}

			// The list path rebuilds the model and refreshes summaries but does not call
			// BuildView.
			BuildModel();
			RefreshSummary();

			if (VisibleDataChanged != null)
				VisibleDataChanged(this, new EventArgs());
		}

		#endregion

		#region Methods

		public void SetSource(DataTable dt)
		{
			// Reuses the current master-detail pair, so a loaded tree layout survives a plain
			// reload.
			SetSource(dt, null, false, _masterDetail);
		}

		public void SetSource(DataTable dt, Dictionary<string, XPeople.Framework.PresenterBase> presenters, bool verifyColumns = false, Tuple<string, string> masterDetail = null)
		{
			if (verifyColumns)
				SetSource(dt, presenters, _allColumns, masterDetail);
			else
				SetSource(dt, presenters, null, masterDetail);
		}

		/// <summary>
		/// Loads a DataTable. Plain fields are copied from the row. Dotted fields start from the
		/// presenter named by the first segment, which loads an entity from the row's value in that
		/// column, e.g. row["Client"] = 42 gives _presenters["Client"].GetEntityById(42), and then
		/// follow properties from there.
		/// </summary>
		public void SetSource(DataTable dt, Dictionary<string, XPeople.Framework.PresenterBase> presenters, List<xdGridColumn.Settings> columns, Tuple<string, string> masterDetail = null)
		{
			_masterDetail = masterDetail;

			// Explicit columns are verified against the new table. A first non-empty table after
			// none is verified against the kept _allColumns. Otherwise only the old rows are
			// cleared.
			if (columns != null)
				VerifyColumns(dt, columns);
			else if (_dt == null && dt != null && dt.Rows != null && dt.Rows.Count > 0 && _columns != null)
				VerifyColumns(dt, _allColumns);
			else if (_dataSource != null)
				DataSourceClear();

			// An empty or row-less table is stored as null, so the fill block below is skipped and
			// an empty model is built.
			_dt = dt != null && dt.Rows != null && dt.Rows.Count > 0 ? dt : null;
			_presenters = presenters;

			if (_presenters == null)
				_presenters = new Dictionary<string, XPeople.Framework.PresenterBase>();
			

			if (_dt != null)
			{
				var _typesOfColumns = new Dictionary<string, Type>(); // Field, Type from _presenters
				var _lastProperties = new Dictionary<string, PropertyInfo>(); // Evita calcular a mesma propriedade mais de 1 vez

				foreach (var column in _columns)
				{
					var columnFields = column.Field.Split('.');

					if (columnFields.Length > 1 && !string.IsNullOrEmpty(columnFields[0]))
					{
						var field = columnFields[0];

						// Path types start from the presenter's BaseType. Without a presenter for
						// the first segment, nothing deeper is typed and those columns resolve
						// only through custom values.
						if (!_typesOfColumns.ContainsKey(field) && _presenters.ContainsKey(field))
							_typesOfColumns.Add(field, _presenters[field].BaseType);

						PropertyInfo pi = null;

						for (int i = 1; i < columnFields.Length - 1; i++)
						{
							if (!string.IsNullOrEmpty(columnFields[i]))
							{
								var pfield = field;
								field = field + "." + columnFields[i];

								if (_lastProperties.ContainsKey(field))
									pi = _lastProperties[field];
								else if (_typesOfColumns.ContainsKey(pfield))
								{
									pi = _typesOfColumns[pfield].GetProperty(columnFields[i]);
									if (pi == null)
										break;

									_lastProperties.Add(field, pi);
									_typesOfColumns.Add(field, pi.PropertyType);
								}

								if (pi == null)
									break;
							}
						}

						var lastField = columnFields[columnFields.Length - 1];

						if (!string.IsNullOrEmpty(lastField) && _typesOfColumns.ContainsKey(field))
						{
							pi = _typesOfColumns[field].GetProperty(lastField);

							// Stored under the full path, which is the key the value step looks up
							// with column.Field.
							if (pi != null)
								_lastProperties.Add(field = field + "." + lastField, pi);
						}
					}
				}

				bool repeatedId = false;
				var _appended = new Dictionary<object, TreeIter>();

				foreach (DataRow item in _dt.Rows.AsParallel())
				{
					int i = 0; // Column Numbers
					object[] values = new object[_columns.Count];
					Dictionary<string, object> _objmemory = new Dictionary<string, object>(); // Evita consultar a mesma propriedade mais de uma vez

					foreach (var column in _columns)
					{
						if (!string.IsNullOrEmpty(column.Field))
						{
							var columnFields = column.Field.Split('.');

							if (columnFields.Length > 1)
							{
								object o = null; // Objeto principal, para economizar consultas a banco na tabela pai
								var field = columnFields[0]; // Para guardar em _objmemory
								var bfield = ""; // Para guardar em _objmemory o valor do ultimo field onde foi chamado _presenters ou _lastProperties

								if (_objmemory.ContainsKey(field))
									o = _objmemory[field];
								else if (_presenters.ContainsKey(field))
								{
									// Only the first segment of each path is loaded by id, and
									// once per row thanks to _objmemory, however many columns
									// share it.
									o = _presenters[field].GetEntityById<object>(item[field]);
									_objmemory.Add(field, o);
								}

								if (o != null)
								{
									for (int j = 1; j < columnFields.Length - 1; j++)
									{
										if (o == null)
											break;

										bfield = field;
										field = field + "." + columnFields[j];

										#region o

										if (_objmemory.ContainsKey(field))
										{
											o = _objmemory[field];
											if (o != null)
												continue;

											break;
										}
										else if (_lastProperties.ContainsKey(field))
										{
											o = _lastProperties[field].GetValue(o, null);
											_objmemory.Add(field, o);
										}
										else
										{
											if (_typesOfColumns.ContainsKey(bfield))
											{
												if (typeof(XPeople.Entities.ExtendableObject).IsAssignableFrom(_typesOfColumns[bfield]))
												{
													XPeople.Entities.ExtendableObject ext = (XPeople.Entities.ExtendableObject)o;

													if (ext.CustomValues.ContainsKey(columnFields[j]))
													{
														o = ext[columnFields[j]];
														_objmemory.Add(field, o);
														continue;
													}

													o = null;
													_objmemory.Add(field, o);
													break;
												}

												o = null;
											}
											else if (typeof(XPeople.Entities.ExtendableObject).IsAssignableFrom(o.GetType()))
											{
												o = null;
											}
											else
											{
												o = null;
											}
										}

										#endregion
									}

									if (o != null)
									{
										if (_lastProperties.ContainsKey(column.Field))
										{
											values[i] = _lastProperties[column.Field].GetValue(o, null);
										}
										else if (_typesOfColumns.ContainsKey(field))
										{
											if (typeof(XPeople.Entities.ExtendableObject).IsAssignableFrom(_typesOfColumns[field]))
											{
												string lastField = columnFields[columnFields.Length - 1];
												XPeople.Entities.ExtendableObject ext = (XPeople.Entities.ExtendableObject)o;
												if (ext.CustomValues.ContainsKey(lastField))
												{
													values[i] = ext[lastField];
													_objmemory[column.Field] = values[i];
												}
											}
										}
										else if (typeof(XPeople.Entities.ExtendableObject).IsAssignableFrom(o.GetType()))
										{
											string lastField = columnFields[columnFields.Length - 1];
											XPeople.Entities.ExtendableObject ext = (XPeople.Entities.ExtendableObject)o;
											if (ext.CustomValues.ContainsKey(lastField))
											{
												values[i] = ext[lastField];
											}
										}
									}
								}
							}
							else
							{
								values[i] = item[column.Field];
							}
						}

						i++;
					}

					// With a master-detail pair, Item1 names the row's id column and Item2 its
					// parent id column. A row goes under its parent only if that parent was
					// appended earlier; otherwise, including when the parent id is null, it goes
					// at top level, so parents must come before their children in the table.
					if (_masterDetail != null)
					{
						object tableId = item[_masterDetail.Item1];

						// Caso tenha repetido o Id o cliente não conseguira acessar os que vem depois
						if (_appended.ContainsKey(tableId))
							repeatedId = true;
						else
						{
							object parentId = item[_masterDetail.Item2];
							if (parentId == null || !_appended.ContainsKey(parentId))
								_appended.Add(tableId, _treeSource.AppendValues(values));
							else
								_appended.Add(tableId, _treeSource.AppendValues(_appended[parentId], values));
						}
					}
					else
						_listSource.AppendValues(values);
				}

				if (repeatedId)
				{
					XPeople.Framework.MessageDispatcher.Show(XPeople.Utils.Localization.Language.Translate(0xADCC),
						XPeople.Utils.Localization.Language.Translate(0x7E13),
						XPeople.Framework.MessageButton.Ok,
						XPeople.Framework.MessageImage.Error);

					XPeople.Utils.Log.Write("Repeated Id in GridViewMasterdetail");
				}
			}

			// The table path always rebuilds model and view and then applies the master-detail
			// layout.
			BuildModel();
			BuildView();
			BuildMasterDetail();

			if (VisibleDataChanged != null)
				VisibleDataChanged(this, new EventArgs());
		}

		/// <summary>
		/// Copies the rows currently in the view, in view order, into a clone of the table. Each
		/// row is located by mapping the view iterator to the data-source path's first index.
		/// Summaries are then computed per column and keyed by caption. Only top-level view rows
		/// are visited.
		/// </summary>
		public override Dictionary<string, Dictionary<string, string>> GetSummariesFromColumns(List<xdGridColumn.Settings> columns)
		{
			try
			{
				TreeIter iter;

				if (columns != null && columns.Count > 0 && _tree.Model.GetIterFirst(out iter))
				{
					DataTable dt = _dt.Clone();

					do
					{
						dt.ImportRow(_dt.Rows[_dataSource.GetPath(GetDataSourceIterByViewIter(iter)).Indices[0]]);
					}
					while (_tree.Model.IterNext(ref iter));

					var result = new Dictionary<string, Dictionary<string, string>>();

					foreach (var column in columns)
					{
						if (column.Summaries != xdGridColumn.Summary.none)
						{
							var summary = new HashSet<xdGridColumn.Summary>();

							// Each flag set in the Summaries bit mask, other than none, becomes
							// one requested summary.
							foreach (xdGridColumn.Summary opt in Enum.GetValues(typeof(xdGridColumn.Summary)))
								if (opt != xdGridColumn.Summary.none && (column.Summaries & opt) == opt)
									summary.Add(opt);

							if (summary.Count > 0)
							{
								Dictionary<string, string> data = null;

								// The column's DataType picks the summary family. Summable types
								// are checked before min/max types, then bool, and any other type
								// gets a count.
								if (_canSum.Contains(column.DataType))
									data = SummarySum(dt, column, summary);
								else if (_canMinAndMax.Contains(column.DataType))
									data = SummaryMinAndMax(dt, column, summary);
								else if (typeof(bool).Equals(column.DataType))
									data = SummaryCheckAndUncheck(dt, column, summary);
								else
									data = SummaryCount(dt, column, summary);

								if (data != null && data.Count > 0)
									result.Add(column.Caption, data);
							}
						}

					}

					return result;
				}
			}
			catch { }

			return null;
		}

		/// <summary>
		/// Rebuilds the columns like the column-settings entry point, but a visible column is kept
		/// only if dt has a column with the same name. Its model type is taken from dt, not from
		/// the settings. With a null dt no view columns are added, while _allColumns still holds
		/// every entry.
		/// </summary>
		private void VerifyColumns(DataTable dt, List<xdGridColumn.Settings> columns)
		{
			_showSummary = false;

			_columns = new List<xdGridColumn>();
			_allColumns = new List<xdGridColumn.Settings>();

			foreach (xdGridColumn column in _tree.Columns)
				_tree.RemoveColumn(column);

			if (columns != null)
			{
				int i = 0;
				List<Type> usedTypes = new List<Type>();

				foreach (xdGridColumn.Settings col in columns)
				{
					xdGridColumn.Settings clone = col.Clone();
					_allColumns.Add(clone);

					if (col.Visible && dt != null && dt.Columns.Contains(col.Field))
					{
						// usedTypes grows in step with the appended columns, so model column i
						// holds the type of view column i.
						usedTypes.Add(dt.Columns[col.Field].DataType);
						AppendColumn(i++, dt.Columns[col.Field].DataType, clone);
					}
				}

				SetDataSource(usedTypes.ToArray());
			}
			else
			{
				SetDataSource();
			}
		}

		/// <summary>
		/// This does not show child widgets; it calls ShowHideGrid with false. It is not declared
		/// override, so which method runs depends on the static type of the reference.
		/// </summary>
		public void ShowAll()
		{
			ShowHideGrid(false);
		}

		#endregion

	}
}
