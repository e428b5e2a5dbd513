/*
 * Builds and holds the column layouts for one report's grid as four lists: default view columns,
 * working view columns, and default and working print columns. The constructor picks the default
 * columns from the report's kind, then gives each of the other three lists its own Clone() of
 * every default, in the same order. VerifyColumns is called later to pick up changes in the
 * report's columns and reset the view columns to match. Through IConfig, the working view and
 * print lists are saved to JSON and read back under a key built from the report and the terminal.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using static XRest.XDctrGridViewColumn;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Utils;

namespace XRest
{
	public class SyvoVanViewModel : IConfig
	{

		private ReportBase _report;
		/// <summary>
		/// Filled only for a DynamicReport and null for every other report kind, so AddColumn must
		/// not get an entity type unless the report is dynamic.
		/// </summary>
		private Dictionary<string, PresenterBase> _presenters;
		private List<Settings> _gridViewColumns;
		private List<Settings> _gridPrintColumns;
		/// <summary>
		/// For a SyvoVanBase report this is the report's own GridColumns list object, not a copy.
		/// VerifyColumns relies on that and compares the two by reference.
		/// </summary>
		private List<Settings> _gridDefaultViewColumns;
		private List<Settings> _gridDefaultPrintColumns;

		public SyvoVanViewModel(ReportBase report)
		{
			_report = report;
			_presenters = null;			
			
			if (_report != null)
			{
				// Checked in this order, the first match wins: SyvoVanBase, DynamicReport,
				// explicit Columns, then columns read from ValuesType.
				if (_report is SyvoVanBase)
				{
					_gridDefaultViewColumns = ((SyvoVanBase)_report).GridColumns;
				}
				else if (_report is DynamicReport)
				{
					_presenters = new Dictionary<string, PresenterBase>();
					_gridDefaultViewColumns = new List<Settings>();

					foreach (var field in ((DynamicReport)_report).Data.Fields)
					{
						// Values are not loaded yet, so typeof(object) stands in for the column
						// type. AddColumn uses it only when field.FieldType is null, and
						// VerifyColumns later replaces it with the real DataColumn type.
						AddColumn(field.Name, field.Caption, typeof(object), field.FieldType, field.EntityType, field.Formatting);
					}
				}
				else if (_report.Columns != null)
				{
					_gridDefaultViewColumns = _report.Columns.Select(x => (Settings)x).ToList();
				}
				else if (_report.ValuesType != null)
				{
					_gridDefaultViewColumns = _report.ValuesType.GetColumns().Select(x => (Settings)x).ToList();
				}

				// Reached when no branch matched or the matched source was null, so the lists
				// below are never null for a non-null report.
				if (_gridDefaultViewColumns == null)
				{
					_gridDefaultViewColumns = new List<Settings>();
				}

				_gridViewColumns = new List<Settings>();

				_gridDefaultPrintColumns = new List<Settings>();
				_gridPrintColumns = new List<Settings>();

				foreach (var defaultColumn in _gridDefaultViewColumns)
				{
					_gridViewColumns.Add(defaultColumn.Clone());
					_gridDefaultPrintColumns.Add(defaultColumn.Clone());
					_gridPrintColumns.Add(defaultColumn.Clone());
				}
			}
			else
			{
				// With no report, all four lists are empty; Serialize then returns null and
				// Deserialize returns false.
				_gridDefaultViewColumns = new List<Settings>();
				_gridViewColumns = new List<Settings>();
				_gridDefaultPrintColumns = new List<Settings>();
				_gridPrintColumns = new List<Settings>();
			}
		}

		/// <summary>
		/// Relatório carregado
		/// </summary>
		public ReportBase Report
		{
			get
			{
				return _report;
			}
		}

		/// <summary>
		/// Lista de presenters das colunas que serão exibidas na grade
		/// </summary>
		public Dictionary<string, PresenterBase> Presenters
		{
			get
			{
				return _presenters;
			}
		}		
		
		/// <summary>
		/// Colunas da grade de visualização.
		/// </summary>
		/// <value>The columns.</value>
		public List<Settings> GridViewColumns
		{
			get
			{
				return _gridViewColumns;
			}
			set
			{
				_gridViewColumns = value;
			}
		}

		/// <summary>
		/// Colunas da grade de impressão.
		/// </summary>
		/// <value>The columns.</value>
		public List<Settings> GridPrintColumns
		{
			get
			{
				return _gridPrintColumns;
			}
			set
			{
				_gridPrintColumns = value;
			}
		}

		/// <summary>
		/// Colunas padrão da grade de visualização
		/// </summary>
		/// <value>The grid default columns.</value>
		public List<Settings> GridDefaultViewColumns
		{
			get
			{
				return _gridDefaultViewColumns;
			}
		}

		/// <summary>
		/// Colunas padrão da grade de impressão.
		/// </summary>
		/// <value>The grid default columns.</value>
		public List<Settings> GridDefaultPrintColumns
		{
			get
			{
				return _gridDefaultPrintColumns;
			}
		}

		/// <summary>
		/// Verifica e atualiza as colunas do relatório
		/// </summary>
		/// <returns><c>true</c>, if the report columns changed, <c>false</c> otherwise.</returns>
		public bool VerifyColumns()
		{
			if (_report != null)
			{
				if (_report is SyvoVanBase)
				{
					var report = (SyvoVanBase)_report;

					// A reference comparison: it is true only when the report has swapped in a
					// different list object, not when items were added to the same list.
					if (_gridDefaultViewColumns != report.GridColumns)
					{
						_gridDefaultViewColumns = report.GridColumns;
						_gridViewColumns = _gridDefaultViewColumns.Select(x => x.Clone()).ToList();

						return true;
					}
					else
					{
						return report.VerifyColumns;
					}
				}
				else if (_report is DynamicReport)
				{
					var dynReport = (DynamicReport)_report;

					// Nothing is checked until the values table exists, because the rebuild below
					// takes column types from it.
					if (dynReport.ValuesTable != null)
					{
						bool changedColumns = false;

						foreach (var field in dynReport.Data.Fields)
						{
							var column = _gridDefaultViewColumns.FirstOrDefault(x => x.Field == field.Name);

							if (column != null)
							{
								// Example: field Total has no FieldType, so it was first built as
								// object. Once ValuesTable is loaded this triggers a rebuild, and
								// Total takes the table's column type, such as decimal.
								if ((field.FieldType == null) && column.DataType.Equals(typeof(object)))
								{
									changedColumns = true;

									break;
								}
							}
							else
							{
								changedColumns = true;

								break;
							}
						}

						if (changedColumns)
						{
							_presenters = new Dictionary<string, PresenterBase>();
							_gridDefaultViewColumns = new List<Settings>();

							// The rebuild follows the order of the table's columns. Table columns
							// with no matching field are skipped, and fields missing from the
							// table are dropped.
							foreach (DataColumn sourceColumn in dynReport.ValuesTable.Columns)
							{
								var field = dynReport.Data.Fields.FirstOrDefault(x => x.Name == sourceColumn.ColumnName);

								if (field != null)
								{
									AddColumn(field.Name, field.Caption, sourceColumn.DataType, field.FieldType, field.EntityType, field.Formatting);
								}
							}

							_gridViewColumns = _gridDefaultViewColumns.Select(x => x.Clone()).ToList();

							return true;
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Adiciona uma nova coluna no relatório
		/// </summary>
		/// <param name="name">Name.</param>
		/// <param name="caption">Caption.</param>
		/// <param name="columnType">Column type.</param>
		/// <param name="fieldType">Field type.</param>
		/// <param name="fieldEntityType">Field entity type.</param>
		public void AddColumn(string name, string caption, Type columnType, Type fieldType, Type fieldEntityType, string formatting)
		{
			_gridDefaultViewColumns.Add(new Settings(name, (fieldType == null) ? columnType : fieldType, true, false)
			{
				Caption = caption,
				Format = formatting
			});

			if (fieldEntityType != null)
			{
				var presenter = Services.EntityLookupService.GetService(fieldEntityType);

				if (presenter != null)
				{
					_presenters.Add(name, presenter);

					foreach (var column in fieldEntityType.GetColumns())
					{
						// Example: name Customer and entity column Code give the field name
						// Customer.Code.
						column.FieldName = name + "." + column.FieldName;
						column.Visible = false;//Considera-se que apenas as colunas que estão no relatório devem aparecer.

						_gridDefaultViewColumns.Add((Settings)column);
					}
				}
			}
		}

		#region IConfig implementation

		public string Id
		{
			get
			{
				// Dynamic reports are told apart by their Data.Guid, other reports by their class
				// name. Without a report the key is the prefix alone.
				return "XDGridColumnsSettings_" + ((_report != null) ? (_report is DynamicReport ? ((DynamicReport)_report).Data.Guid : _report.GetType().Name) : "");
			}
		}

		public string SecondaryId
		{
			get
			{
				// Stores the settings separately for each terminal.
				return IniFile.Terminal.ToString();
			}
		}

		/// <summary>
		/// Serializa as configurações das colunas do relatório
		/// </summary>
		/// <returns>Colunas de visualização e impressão serializadas em JSON</returns>
		public string Serialize()
		{
			if (_report != null)
			{
				// Only the working view and print lists are stored; the defaults are always
				// rebuilt from the report.
				return Newtonsoft.Json.JsonConvert.SerializeObject(new XDGridConfig(_gridViewColumns, _gridPrintColumns));
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Any exception while parsing or applying the JSON, including null input, is swallowed and
		/// reported as false. GetGridColumns gets the two working lists by ref, so it may replace
		/// them.
		/// </summary>
		public bool Deserialize(string objectString)
		{
			if (_report != null)
			{
				try
				{
					var gridConfig = Newtonsoft.Json.JsonConvert.DeserializeObject<XDGridConfig>(objectString);

					return gridConfig.GetGridColumns(ref _gridViewColumns, ref _gridPrintColumns);
				}
				catch { }
			}

			return false;
		}

		#endregion
	}
}
