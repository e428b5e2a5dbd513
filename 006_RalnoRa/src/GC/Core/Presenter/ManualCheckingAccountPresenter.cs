/*
 * Drives manual checking-account documents (invoice type "CC") through a
 * ManualCheckingAccountManager. The manager holds one current document, and every save, void,
 * validate and import call works on that shared state, so the caller sets CurrentDocument before
 * acting on it. Lookups create a new provider for each call and return an empty list or null when
 * an exception is logged. The view supplies payment details and a status reason by handling the
 * two request events. The ISwiftImport members turn DataRow rows into documents through Parse and
 * describe the grid columns.
 */
using System;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using RalnoRa.Framework;
using RalnoRa.Entities;
using RalnoRa.Utils;
using RalnoRa.Data;
using RalnoRa.Business;

namespace RalnoRa.GC.Core.Presenter
{
/// <summary>
/// Acts both as a document presenter and as an import target.
/// </summary>
public class ManualCheckingAccountPresenter : PresenterBase<ManualCheckingAccount>, ISwiftImport
{
	#region Private Variables

	ManualCheckingAccountManager _manager;

	#endregion

	#region Events

	/// <summary>
	/// Raised by OnDocumentStatusReasonRequest; a handler must set Handled, or an empty reason is
	/// returned.
	/// </summary>
	public EventHandler<DocumentStatusReasonRequestEventArgs> DocumentStatusReasonRequest;
	/// <summary>
	/// Raised by ShowPaymentDetails; a handler sets Handled, the PaymentDetails and a ViewModel
	/// that carries the cashier account.
	/// </summary>
	public EventHandler<DocumentPaymentDetailsRequestEventArgs> DocumentPaymentDetailsRequest;

	#endregion

	#region Constructor

	public ManualCheckingAccountPresenter()
	{
		_manager = new ManualCheckingAccountManager();
		_manager.Init();
	}

	/// <summary>
	/// Passes entityType to the manager's Init along with true; the parameterless constructor uses
	/// the manager's default Init.
	/// </summary>
	public ManualCheckingAccountPresenter(int entityType)
	{
		_manager = new ManualCheckingAccountManager();
		_manager.Init(true, entityType);
	}

	#endregion

	#region Properties

	public ManualCheckingAccountManager Manager
	{
		get
		{
			return _manager;
		}
	}

	public ManualCheckingAccount CurrentDocument
	{
		get
		{
			return _manager.CurrentDocument;
		}
	}

	#endregion

	#region Methods

	public List<XConfigDocumentsSeriesBE> GetDocumentSeriesList()
	{
		// Keeps non-rectifying series whose Offline flag matches the current mode; in offline mode
		// a series must also be listed in the terminal's offline series.
		return GlobalVars.GlobalListXConfigDocumentsSeries.Where(x => !x.Rectifying && x.Offline == GlobalVars.IsOffline && 
			(GlobalVars.IsOffline ? IniFile.TerminalConfiguration.TerminalMisc.ListOfflineSeries.Contains(x.Id) : true)).ToList();
	}

	public List<XConfigDocumentsSeriesBE> GetDocumentSeriesListForNew()
	{
		// Same filter as GetDocumentSeriesList, except inactive series are dropped unless the
		// user's ShowInactiveSeriesInDocuments preference is set.
		return GlobalVars.GlobalListXConfigDocumentsSeries.Where(x => !x.Rectifying && (!x.Inactive || SystemSettings.CurrentUser.Preferences.ShowInactiveSeriesInDocuments) && x.Offline == GlobalVars.IsOffline &&
			(GlobalVars.IsOffline ? IniFile.TerminalConfiguration.TerminalMisc.ListOfflineSeries.Contains(x.Id) : true)).ToList();
	}

	public List<XConfigDocumentsTypesBE> GetDocumentsTypesList(int entityType)
	{
		// entityType 0 excludes types whose default entity type is 1, entityType 1 excludes those
		// defaulting to 0, and any other value keeps every active "CC" type.
		if(entityType == 0)
			return GlobalVars.GlobalListXConfigDocumentsTypes.Where(x => x.InvoiceType.Equals("CC") && x.DefaultEntityType != 1 && x.Inactive == false).ToList();
		else if (entityType == 1)
			return GlobalVars.GlobalListXConfigDocumentsTypes.Where(x => x.InvoiceType.Equals("CC") && x.DefaultEntityType != 0 && x.Inactive == false).ToList();
		else
			return GlobalVars.GlobalListXConfigDocumentsTypes.Where(x => x.InvoiceType.Equals("CC") &&x.Inactive == false).ToList();
	}

	/// <summary>
	/// Filters by date range and entity type; if the query fails, the error is logged and an empty
	/// list is returned.
	/// </summary>
	public List<ManualCheckingAccount> GetAll(DateTime initalDate, DateTime finalDate, int entityType)
	{
		try
		{
			ManualCheckingAccountProvider provider = new ManualCheckingAccountProvider();

			DocumentSelectionCriteria selectionCriteria = new DocumentSelectionCriteria();
			selectionCriteria.InitialDate = initalDate;
			selectionCriteria.FinalDate = finalDate;
			selectionCriteria.EntityType = entityType;
			selectionCriteria.InvoiceTypes = new List<string>() { "CC" };

			return provider.GetAll(selectionCriteria);
		}
		catch (Exception ex)
		{
			Log.Write(ex);
			return new List<ManualCheckingAccount>();
		}
	}

	public bool ShowPaymentDetails()
	{
		if (DocumentPaymentDetailsRequest != null)
		{
			DocumentPaymentDetailsRequestEventArgs args = new DocumentPaymentDetailsRequestEventArgs();
			DocumentPaymentDetailsRequest(this, args);

			if (args.Handled)
			{
				// doc is the same object as CurrentDocument, and its payment lines are rebuilt
				// from the handler's details. Lines with a zero or negative Total are dropped.
				ManualCheckingAccount doc=_manager.CurrentDocument;
				doc.PaymentDetails = new List<InvoicePaymentDetailsBE>();
				foreach (InvoicePaymentDetailsBE detail in args.PaymentDetails)
				{
					if (detail.Total>0)
						doc.PaymentDetails.Add(detail); 
				}

				if (doc.PaymentDetails!=null )
				{
					// Each line is converted to base currency with the document's conversion rate,
					// and the sum is rounded to the document currency's decimal places.
					decimal totalPayment = Math.Round(doc.PaymentDetails.Sum(x => x.PaymentType().Currency().ToBaseCurrency(x.Total, CurrentDocument.Currency.EuroConvertionRate)), CurrentDocument.Currency.DecimalPlaces);
					// Overpayment becomes a negative change line. For example, with PaidAmount 100
					// and payments summing to 120, a line with Total -20 and IsChange true is
					// added. Its payment type is the first one with mechanism "NU", or the first
					// payment type when none has that mechanism.
					if (totalPayment > CurrentDocument.PaidAmount)
					{
						doc.PaymentDetails.Add(new InvoicePaymentDetailsBE()
						{
							InvoiceNumber =doc.Number,
							SerieId =doc.Series,
							DocumentTypeId =doc.Type,
							PaymentMechanism =PaymentMechanism.CA.ToString(),
							IsChange = true,
							CurrencyId =GlobalVars.GlobalActualCurrency.Id,
							CurrencyRate =GlobalVars.GlobalActualCurrency.EuroConvertionRate,
							PaymentTypeId = (GlobalVars.GlobalListPaymentType.FirstOrDefault(x => x.PaymentMechanism.Equals("NU")) ?? GlobalVars.GlobalListPaymentType[0]).Id,
							Total = -1 * (totalPayment - doc.PaidAmount),
							BusinessAccountId = args.ViewModel.CashierAccountId
						});
					}
				}

				// Returns true whenever the handler handled the request, even if no change line
				// was needed.
				return true;
			}
		}

		return false;
	}

	public ManualCheckingAccount GetByGuid(Guid guid)
	{
		try
		{
			ManualCheckingAccountProvider provider = new ManualCheckingAccountProvider();
			return provider.Get(guid);
		}
		catch (Exception ex)
		{
			Log.Write(ex);
			return null;
		}
	}

	/// <summary>
	/// error is empty whenever no exception occurs, including when the manager's Validate returns
	/// false; it only holds the exception message after a throw.
	/// </summary>
	public bool Validate(out string error)
	{
		try
		{
			error = string.Empty;
			return _manager.Validate();
		}
		catch (Exception ex)
		{
			error = ex.Message;
			return false;
		}
	}

	public string OnDocumentStatusReasonRequest()
	{
		if (DocumentStatusReasonRequest != null)
		{
			DocumentStatusReasonRequestEventArgs args = new DocumentStatusReasonRequestEventArgs();
			// The view is asked to limit the reason text to 50 characters.
			args.TextMaxLength = 50;
			DocumentStatusReasonRequest(this, args);

			if (args.Handled)
				return args.StatusReason;
		}

		return "";
	}

	/// <summary>
	/// Manager exceptions are turned into Success false with the message in ErrorList, so callers
	/// read the response instead of catching.
	/// </summary>
	public FunctionResponse Save()
	{
		FunctionResponse response = new FunctionResponse();

		try
		{
			response.Success = _manager.Save();
		}
		catch (Exception ex)
		{
			response.Success = false;
			response.ErrorList.Add(ex.Message);
		}

		return response;
	}

	/// <summary>
	/// Deletion voids the current document through the manager; any exception gives false.
	/// </summary>
	public bool Delete()
	{
		try
		{
			return _manager.Void();
		}
		catch (Exception ex)
		{
			return false;
		}
	}

	public bool HasReceipts()
	{
		try
		{
			return _manager.HasReceipts();
		}
		catch (Exception ex)
		{
			return false;
		}
	}

	/// <summary>
	/// isNew is ignored: the value becomes the manager's current document and the manager decides
	/// how to save it.
	/// </summary>
	public override bool Save(object value, bool isNew)
	{
		_manager.CurrentDocument = (ManualCheckingAccount) value;

		return Save().Success;
	}

	public override bool Save(ManualCheckingAccount value, bool isNew)
	{
		return Save((object)value, isNew);
	}

	/// <summary>Voids the given document (it becomes the manager's current one).</summary>
	public override bool Delete(ManualCheckingAccount value)
	{
		_manager.CurrentDocument = value;
		return Delete();
	}

	public override bool Delete(object value)
	{
		return Delete((ManualCheckingAccount)value);
	}

	/// <summary>
	/// LoadFullData is ignored, and true is always passed on.
	/// </summary>
	public override System.Collections.IList GetAll(bool LoadFullData = false)
	{
		return GetEntityList(true);
	}

	public override List<ManualCheckingAccount> GetEntityList(bool LoadFullData = false)
	{
		try
		{
			ManualCheckingAccountProvider provider = new ManualCheckingAccountProvider();

			DocumentSelectionCriteria selectionCriteria = new DocumentSelectionCriteria();
			selectionCriteria.InvoiceTypes = new List<string>() { "CC" };
			// The query is narrowed to the current document's series and type, so CurrentDocument
			// must be set. Otherwise the exception is logged and an empty list is returned.
			selectionCriteria.SeriesId = _manager.CurrentDocument.Series;
			selectionCriteria.TypeId = _manager.CurrentDocument.Type;


			return provider.GetAll(selectionCriteria);
		}
		catch (Exception ex)
		{
			Log.Write(ex);
			return new List<ManualCheckingAccount>();
		}
	}

	public override ManualCheckingAccount GetEntity<K>(K id)
	{
		ManualCheckingAccount entity = null;

		// Only Int32 and Guid keys are looked up; a null key or any other type returns null, as
		// does a failed query.
		if (id != null)
		{
			try
			{
				ManualCheckingAccountProvider provider = new ManualCheckingAccountProvider();

				if (id is Int32)
					entity = provider.Get((Int32)Convert.ChangeType(id, typeof(Int32)));
				else if (id is Guid)
				{
					Guid guid = new Guid(id.ToString());
					entity = provider.Get(guid);
				}
			}
			catch (Exception ex)
			{
				Log.Write(ex);
			}
		}

		return entity;
	}

	public Type ModelType
	{
		get
		{
			return typeof(ManualCheckingAccount);
		}
	}

	public PresenterBase Presenter
	{
		get
		{
			return this;
		}
	}

	/// <summary>
	/// The import mapping; Parse reads its Fields to match columns.
	/// </summary>
	public SwiftImportConfig Config
	{
		get;
		set;
	}

	public SwiftImportDataSource Source
	{
		get;
		set;
	}

	public FunctionResponse Validate(object entity)
	{
		FunctionResponse response = new FunctionResponse();

		try
		{
			// Validation runs on the given entity by making it the manager's current document,
			// which replaces whatever document was there.
			_manager.CurrentDocument = (ManualCheckingAccount)entity;
			response.Success = _manager.Validate();
		}
		catch (Exception ex)
		{
			Log.Write(ex);
			response.Success = false;
			response.ErrorList.Add(ex.Message);
		}

		return response;
	}

	public List<ImportDataField> GetFields()
	{
		return new List<ImportDataField>(RalnoRa.Utils.Extensions.GetSwiftImportFields(typeof(ManualCheckingAccount), false, true));
	}

	/// <summary>
	/// isNew is always true: every row becomes a fresh document.
	/// </summary>
	public object Parse(DataRow tableRow, out bool isNew)
	{
		isNew = true;

		XConfigDocumentsTypesBE documentType = null;
		var series = 0;
		var salesmanId = 0;

		// Type, series and salesman are saved before Init resets the current document, then
		// applied again. Each imported row therefore starts blank but keeps the settings from the
		// previous document.
		if (_manager.CurrentDocument != null)
		{
			documentType = _manager.CurrentDocument.TypeEntity;
			series = _manager.CurrentDocument.Series;
			salesmanId = _manager.CurrentDocument.SalesmanId;
		}

		_manager.Init();

		if (documentType != null)
		{
			_manager.SetType(documentType.Id);
			_manager.SetSeries(series);
			_manager.SetSalesmanId(salesmanId);
		}

		ManualCheckingAccount value = _manager.CurrentDocument;
		List<ImportDataField> fields=Config.Fields;
		foreach (DataColumn col in tableRow.Table.Columns)
		{
			string colName=col.ColumnName;
			// A column is used only if some configured field has that exact DataHeader; other
			// columns are skipped.
			ImportDataField field = fields.FirstOrDefault(x => x.DataHeader != null && x.DataHeader.Equals(colName));
			if (field != null)
			{
				// Properties are found by field name case-insensitively; names that match no
				// public instance property are skipped.
				PropertyInfo propInfo = ModelType.GetProperty(field.FieldName.ToLower(), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
				if (propInfo != null)
				{
					object tableValue = tableRow[colName];

					// Nullable properties map DBNull to null, decimals go through StringToDecimal,
					// and other types use Convert.ChangeType, which throws on values that cannot
					// be converted.
					if (Nullable.GetUnderlyingType(propInfo.PropertyType) != null)
					{
						if (tableValue is System.DBNull)
							tableValue = null;
						else
							tableValue = Convert.ChangeType(tableValue, Nullable.GetUnderlyingType(propInfo.PropertyType));
					}
					else if (propInfo.PropertyType == typeof(decimal))
						tableValue = tableValue.StringToDecimal();
					else
						tableValue = Convert.ChangeType(tableValue, propInfo.PropertyType);

					// TotalAmount is routed through the manager's SetTotalAmount instead of being
					// assigned directly.
					if (field.FieldName.Equals("TotalAmount"))
						_manager.SetTotalAmount((decimal) tableValue);
					else
						propInfo.SetValue(value, tableValue, null);
				}
			}
		}

		return value;
	}

	public bool ShowMessages
	{
		get
		{
			return true;
		}
	}

	public ObservableCollection<Column> GetColumns()
	{
		ObservableCollection<Column> columns = RalnoRa.Framework.Extensions.GetColumns(typeof(ManualCheckingAccount));
		foreach (Column column in columns)
		{
			string fieldName = column.FieldName;
			switch (fieldName)
			{
				case "Type":
				case "Number":
				case "Series":
				case "PaidAmount":
				case "TotalAmount":
				case "NumbersCopies":
				case "TotalTaxAmount":
				case "TotalNetAmount":
				case "GrossTotalAmount":
				case "HoldingTaxAmount":
				case "PaidAmountExtended":
				case "DocumentIdentifier":
				case "TotalAmountExtended":
				case "GrossTotalNetAmount":
				case "HoldingTaxPercentage":

					// These fields are hidden and pushed to the end of the order.
					column.VisibleIndex = 8;
					column.Visible = false;

					break;

				case "EntityId":

					column.VisibleIndex = 1;

					break;

				case "EntityName":

					column.VisibleIndex = 2;

					break;

				case "ExtraDocReference":

					column.VisibleIndex = 3;

					break;

				case "CreateDate":

					column.VisibleIndex = 4;

					break;

				case "DueDate":

					column.VisibleIndex = 5;

					break;
				case "Observation":

					column.VisibleIndex = 7;

					break;


				// Any unlisted field stays visible at position 8, after the explicitly ordered
				// columns 1 to 5 and 7.
				default:

					column.VisibleIndex = 8;

					break;
			}
		}

		return columns;
	}

	#endregion
}
}
