/*
 * Loads, saves and deletes user-defined dynamic reports through database providers, and tells
 * attached subscribers about each change. Save runs in one transaction: it writes the report,
 * replaces its stored entity-type rows with the distinct type names found in its parameters and
 * fields, commits, and only then notifies. Delete refuses a report that other reports reference,
 * may ask for confirmation, and after removal clears permissions, layouts and filter/view settings
 * before notifying and refreshing menus. ValidSQLQuery runs a query on a cloned local database or
 * on an external connection, then builds field and parameter lists from the result columns and the
 * @p_ tokens in the SQL.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using System.Text.RegularExpressions;
using System.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Data;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Reports.Model;
using RalnoRa.GC.Reports.Data;
using RalnoRa.GC.Core;

namespace RalnoRa.Presenter
{
	/// <summary>
	/// Acts both as the presenter for DynamicReportData and as an IProvider that pushes create,
	/// update and delete events to its own subscriber list.
	/// </summary>
	public class DynamicReportPresenter : PresenterBase<DynamicReportData>, IProvider
	{
		/// <summary>
		/// Set once in the constructor and shared by both providers, so the transaction Save opens
		/// on it also covers the type-row writes.
		/// </summary>
		private DbUniversal _currentDb;
		private DynamicReportTypesProvider _typesProvider;
		private DynamicReportProvider<DynamicReportData> _provider;
		private FilterAndViewSettingsPresenter _filterAndViewsPresenter;

		/// <summary>
		/// A new GUID per instance, exposed through ProviderKey, so each presenter instance has its
		/// own key.
		/// </summary>
		private string _providerKey = Guid.NewGuid().ToString();
		/// <summary>
		/// Attach keeps this list free of entries with the same SubscriberKey, and Notify walks it.
		/// </summary>
		private List<ISubscriber> _subscribers = new List<ISubscriber>();
		/// <summary>
		/// Only DynamicReportData is advertised, and this is the type every Notify call in this
		/// class passes.
		/// </summary>
		private List<Type> _providingTypes = new List<Type>() { typeof(DynamicReportData) };


		#region Constructor

		/// <summary>
		/// Builds a list provider
		/// </summary>
		public DynamicReportPresenter()
			: this(true)
		{
		}

		/// <summary>
		/// Builds a list provider
		/// </summary>
		/// <param name="attach">True if the provider is attached, otherwise is false</param>
		public DynamicReportPresenter(bool attach)
		{
			// The database is captured at construction time, so a later change of
			// Db.CurrentDatabase does not affect this instance.
			_currentDb = Db.CurrentDatabase;
			_typesProvider = new DynamicReportTypesProvider(_currentDb);
			_provider = new DynamicReportProvider<DynamicReportData>(_currentDb);

			// Only an attached instance is registered with SubscriberManager; the parameterless
			// constructor always attaches.
			if (attach == true)
			{
				SubscriberManager.Attach(this);
			}
		}

		#endregion

		#region Destructor

		/// <summary>
		/// Runs at garbage collection, so detaching happens at an unspecified time after the last
		/// reference is dropped.
		/// </summary>
		~DynamicReportPresenter()
		{
			SubscriberManager.Detach(this);
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Gets the entity collection
		/// </summary> 
		/// <returns>A entity collection</returns>
		public override List<DynamicReportData> GetEntityList(bool LoadFullData = false)
		{
			// Results are concatenated in the order pivot reports, plain dynamic reports, then
			// extra-table reports, each filtered by the current user's id and group.
			var pList = _provider.GetAll((int)GCReportType.DynamicPivotReport, SystemSettings.CurrentUser.Id, SystemSettings.CurrentUser.GroupId);
			pList.AddRange(_provider.GetAll((int)GCReportType.DynamicReport, SystemSettings.CurrentUser.Id, SystemSettings.CurrentUser.GroupId));
			pList.AddRange(_provider.GetAll((int)GCReportType.ExtraTablesDynamicReport, SystemSettings.CurrentUser.Id, SystemSettings.CurrentUser.GroupId));
			return pList;

		}

		/// <summary>
		/// Saves a new or changed entity in the database
		/// </summary> 
		/// <param name="value">A reference of the entity</param>
		/// <param name="isNew">True if the entity is new, otherwise is false</param>
		/// <returns>True if record was saved, otherwise is false</returns>
		public override bool Save(DynamicReportData value, bool isNew)
		{
			// The whole save, including notifications, runs inside the DbWrapper context.
			return DbWrapper.WrapWithContext(() =>
			{
				bool result = false;

				try
				{
					// The transaction starts before the report row is written, so a failure while
					// saving type rows also undoes the report save.
					_currentDb.StartTransaction();

					_provider.Save(value, isNew);

					//Delete the entity types this query has
					_typesProvider.Delete(value.Guid);

					//Insert this query entity types
					HashSet<string> types = new HashSet<string>();
					// The HashSet ensures each entity type name is stored once. For example,
					// parameters typed ItemBE and fields typed ItemBE and UserBE produce two rows.
					// A null Parameters or Fields collection is skipped.
					if (value.Parameters != null)
					{
						foreach (DynamicReportParameter param in value.Parameters)
						{
							if ((param.EntityType != null) && (!types.Contains(param.EntityType.Name)))
							{
								types.Add(param.EntityType.Name);
							}
						}
					}

					if (value.Fields != null)
					{
						foreach (DynamicReportField currField in value.Fields)
						{
							if ((currField.EntityType != null) && (!types.Contains(currField.EntityType.Name)))
							{
								types.Add(currField.EntityType.Name);
							}
						}
					}


					// One type row is saved per distinct name, keyed by the report Guid, after the
					// old rows were deleted above.
					foreach (string type in types)
					{
						_typesProvider.Save(value.Guid, type);
					}

					// Set before the commit; if CommitTransaction throws, the catch resets it to
					// false and rolls back.
					result = true;

					_currentDb.CommitTransaction();

					// Subscribers are told only after the commit succeeds, so they never see an
					// update that was rolled back.
					if (isNew)
					{
						Notify(typeof(DynamicReportData), value, NotifyingAction.Create);
					}
					else
					{
						Notify(typeof(DynamicReportData), value, NotifyingAction.Update);
					}
				}
				catch (Exception ex)
				{
					// Any exception is logged and turned into a false return instead of reaching
					// the caller.
					result = false;
					Log.Write(ex);

					_currentDb.RollbackTransaction();					
				}

				return result;
			});
		}

		/// <summary>
		/// Deletes a specific list from database 
		/// </summary>
		/// <param name="value">A reference of the entity</param>
		/// <returns>True if was deleted, otherwise is false</returns>
		public override bool Delete(DynamicReportData value)
		{					    
			#region Check Model References

			// Each reference pairs a referencing report name (Key) with its report type (Value); a
			// non-empty result blocks deletion.
			var references = _provider.GetReportReferences(value.Guid);

			if (references.Count == 0)
			{  
				#endregion

				var result = MessageResult.None;

				// When confirmation is off, result stays None, but the second clause of the next
				// check still lets the delete go ahead.
				if (SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
					result = MessageDispatcher.Show(Language.Translate(34771), Language.Translate(34772), MessageButton.YesNo, MessageImage.Question);

				if (result == MessageResult.Yes || !SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
				{
					if (_provider.Delete(value))
					{
						// The Guid is copied before clean-up so the later deletes use a value
						// taken right after the provider delete.
						var guid = string.Copy(value.Guid);

						AssetsGroupsPermissionsProvider.Delete(guid);

						//Delete layouts
						try
						{
							// Layout removal is wrapped so that any failure here is ignored and
							// the rest of the clean-up and the notifications still run.
							var layoutPresenter = new LayoutPresenter();

							string layoutPath = value.GetReportsLayoutPath();

							layoutPresenter.Delete(layoutPath);
						}
						catch { }

						//Delete filter and view settings in FilterAndViewSettings table
						_filterAndViewsPresenter = new FilterAndViewSettingsPresenter();
						// Filter and view settings are stored under the report Guid as their type
						// name.
						_filterAndViewsPresenter.DeleteFromTypeName(guid);

						//Notify observers
						Notify(typeof(DynamicReportData), value, NotifyingAction.Delete);

						//Notify menu changes
						MainWindowViewModel.OnMenuChanged(this, "DynamicReportsGroup");
						// Three menu groups are refreshed because the deleted report may have
						// appeared under any of these groups.
						MainWindowViewModel.OnMenuChanged(this, "DynamicPivotReportsGroup");
						MainWindowViewModel.OnMenuChanged(this, "AllExtraReportsGroup");

						return true;
					}
					else
						return false;
				}

				// Reached when the user declined the confirmation dialog.
				return false;
			}
			else
			{
				// Only extra-table references are listed, one per line. References of other types
				// still block the delete but do not appear in the message.
				string list = string.Empty;
				foreach (var row in references)
				{
					if (row.Value == GCReportType.ExtraTablesDynamicReport)
					{
						list += Language.Translate(34773) + row.Key + "\n";
					}
				}

				MessageDispatcher.ViewMessage(Language.Translate(34774), Language.Translate(34775), Language.Translate(34776), Utils.MessageValidation.Message(list), ViewMessageImage.Warning);
				return false;
			}
		}

		/// <summary>
		/// Gets the entity collection
		/// </summary> 
		/// <returns>A entity collection</returns>
		public override IList GetAll(bool LoadFullData = false)
		{
			// Delegates to GetEntityList, so the result covers all three report types for the
			// current user.
			return GetEntityList(true);
		}

		/// <summary>
		/// Gets the entity collection by type
		/// </summary> 		
		/// <param name="reportType">The report type</param>
		/// <returns>A entity collection</returns>
		public List<DynamicReportData> GetAll(GCReportType reportType)
		{
			// Unlike the other overloads, this one passes no user or group, so it is not filtered
			// by the current user.
			return _provider.GetAll((int)reportType);
		}

		/// <summary>
		/// Gets all extra reports for the type passed as first parameter
		/// </summary> 
		/// <returns>A list of reports</returns>
		public List<DynamicReportData> GetAllExtraReports(string typeName)
		{
			// Extra reports come from the extra-table configuration provider, not from _provider.
			var provider = new ExtraTableReportConfigProvider();

			return provider.GetAllDynamicReportData(typeName);
		}
        
        /// <summary>
        /// Gets the entity collection
        /// </summary> 
        /// <returns>A entity collection</returns>
        public List<DynamicReportData> GetAll(int userId, int groupId)
        {
            // Returns only pivot and plain dynamic reports for the given user and group;
            // extra-table reports are left out, unlike in GetEntityList.
            List<DynamicReportData> pList = _provider.GetAll((int)GCReportType.DynamicPivotReport, userId, groupId);
            pList.AddRange(_provider.GetAll((int)GCReportType.DynamicReport, userId, groupId));
            return pList;
        }

		/// <summary>
		/// Get the specific data with base GUID
		/// </summary>
		/// <param name="guid">GUID record</param>
		/// <returns>A Dynamic Report</returns>
		public DynamicReportData Get(string guid)
		{
			return _provider.Get(guid);
		}

		#endregion

		public override bool Save(object value, bool isNew)
		{
			// The cast throws if value is not a DynamicReportData.
			return Save((DynamicReportData)value, isNew);
		}

		public override bool Delete(object value)
		{
			return Delete((DynamicReportData)value);
		}

		public FunctionResponse ValidateSave(DynamicReportData value)
		{
			// Always returns success and does not inspect value.
			return new FunctionResponse() { Success = true };
		}

		/// <summary>
		/// Validates a report query and gets its fields and parameters
		/// </summary>
		public bool ValidSQLQuery(ReportQuery value, out string errorMessage, out List<DynamicReportField> field, out List<DynamicReportParameter> parameters, DynamicReportData reportData)
		{
			// The out values are set before the try, so on failure the caller gets an error
			// message and two empty lists.
			errorMessage = string.Empty;
			field = new List<DynamicReportField>();
			parameters = new List<DynamicReportParameter>();

			// Works on a clone so that replacing Parameters below does not change the caller's
			// report.
			var dynamicReportDataAux = (DynamicReportData)reportData.Clone();

			var sqlQuery = value.FinalQuery;

			try
			{
				var sqlSelect = sqlQuery.Trim();
				DataTable dt = null;

				// An empty DataAccess, or one equal to the translated default label, selects the
				// local database.
				if(string.IsNullOrEmpty(dynamicReportDataAux.DataAccess) || dynamicReportDataAux.DataAccess.Equals(Language.Translate(34698)))
				{
					// A cloned connection runs the query in its own transaction, and the rollback
					// in finally discards any effect whether the query succeeds or throws.
					var db = Db.CurrentDatabase.Clone();
					try
					{
						db.StartTransaction();

						dt = db.GetDataTable(sqlSelect);
					}
					finally
					{
						db.RollbackTransaction();
					}
				}
				else if (GlobalVars.GlobalDictionaryExtConn.ContainsKey(dynamicReportDataAux.DataAccess))
				{
					// Gathers the distinct @p_ tokens for the external query, each typed as
					// string. For example, "a=@p_From AND b=@p_From OR c=@p_To" gives @p_From and
					// @p_To. Matching ignores case, but the duplicate check uses exact text.
					Regex regex = new Regex(@"@p_\w+", RegexOptions.IgnoreCase);

					Match match = regex.Match(sqlQuery);

					List<DynamicReportParameter> auxList = new List<DynamicReportParameter>();

					while (match.Success)
					{
						if(!auxList.Any(x => x.Name.Equals(match.Value)))
							auxList.Add(new DynamicReportParameter() { Name = match.Value, ParameterType = typeof(string) } );
						match = match.NextMatch();
					}

					dynamicReportDataAux.Parameters = auxList;

					var dynReport = new DynamicReport(dynamicReportDataAux);
				
					// Each parameter goes into a group whose caption is the display name of its
					// entity type, or of its parameter type when there is none. A missing group is
					// created; an existing group gets the parameter only if it has no parameter
					// with the same name or placeholder.
					for (int i = 0; i < dynamicReportDataAux.Parameters.Count; i++)
					{
						var currentParam = dynamicReportDataAux.Parameters[i];

						if (currentParam.EntityType != null)
						{
							if (dynReport.ParameterGroups.Any(x => x.Caption == currentParam.EntityType.GetClassDisplayName()))
							{
								var rp = GetReportParameter(currentParam, dynReport.ParameterGroups);

								var paramGroup = dynReport.ParameterGroups.FirstOrDefault(x => x.Caption == currentParam.ParameterType.GetClassDisplayName());
								
								if (!paramGroup.Parameters.Any(x => x.Name == rp.Name))
									paramGroup.Parameters.Add(rp);
							}

							else
							{
								var newParamGroup = new ReportParameterGroup(currentParam.EntityType.GetClassDisplayName());
								newParamGroup.Parameters = new List<ReportParameter>();
								newParamGroup.Parameters.Add(GetReportParameter(currentParam, dynReport.ParameterGroups));

								dynReport.ParameterGroups.Add(newParamGroup);
							}
						}
						else
						{
							if (dynReport.ParameterGroups.Any(x => x.Caption == currentParam.ParameterType.GetClassDisplayName()))
							{
								var rp = GetReportParameter(currentParam, dynReport.ParameterGroups);

								var paramGroup = dynReport.ParameterGroups.FirstOrDefault(x => x.Caption == currentParam.ParameterType.GetClassDisplayName());

								if (!paramGroup.Parameters.Any(x => x.ParamHolder == rp.ParamHolder))
									paramGroup.Parameters.Add(rp);
							}
							else
							{
								var newParamGroup = new ReportParameterGroup(currentParam.ParameterType.GetClassDisplayName());
								newParamGroup.Parameters = new List<ReportParameter>();
								newParamGroup.Parameters.Add(GetReportParameter(currentParam, dynReport.ParameterGroups));

								dynReport.ParameterGroups.Add(newParamGroup);
							}
						}
					}

					// All values are blanked so the external query runs with empty parameter
					// values.
					foreach (var item in dynReport.ParameterGroups)
					{
						foreach (var param in item.Parameters)
						{
							param.ParamValue = "";
						}
					}

					// The connection settings are looked up by the same DataAccess key that was
					// checked above.
					var extConnConfig = GlobalVars.GlobalDictionaryExtConn[dynamicReportDataAux.DataAccess];

					dt = ReportDataProvider.GetInstance().ExecuteExternalQuery(value, dynReport.ParameterGroups, extConnConfig);
				}

				// If DataAccess named neither the local database nor a known external connection,
				// dt is still null here and the exception ends up in errorMessage. Otherwise one
				// field is made per result column, using its name and data type.
				for (int i = 0; i < dt.Columns.Count; i++)
				{
					field.Add(new DynamicReportField() { Name = dt.Columns[i].ColumnName, FieldType = dt.Columns[i].DataType });
				}

				// The returned parameters come from the original SQL text, not from the groups
				// built above, and each is typed as string.
				Regex regex2 = new Regex(@"@p_\w+", RegexOptions.IgnoreCase);

				Match match2 = regex2.Match(sqlQuery);
				
				while (match2.Success)
				{
					if (parameters.FirstOrDefault(x => x.Name.Equals(match2.Value)) == null)
						parameters.Add(new DynamicReportParameter() { Name = match2.Value, ParameterType = typeof(string) });
					match2 = match2.NextMatch();
				}

				return true;
			}
			catch (Exception ex)
			{
				// Only the exception message is reported; the method returns false instead of
				// rethrowing.
				errorMessage = ex.Message;
				return false;				
			}
		}

		/// <summary>
		/// Builds a typed report parameter from an entity type name or a CLR type name. An unlisted
		/// type name returns null.
		/// </summary>
		private ReportParameter GetReportParameter(DynamicReportParameter param, List<ReportParameterGroup> paramGroups)
		{
			try
			{
				int count;
				ReportParameter reportParameter = null;

				if (param.EntityType != null)
				{
					switch (param.EntityType.Name)
					{
						case "Entity":
							// The number suffix is the count of groups that already have this
							// caption plus one. For example, with no Customer group yet this gives
							// "Customer1".
							count = paramGroups.Count(x => x.Caption == param.EntityType.GetClassDisplayName()) + 1;
							reportParameter = new ReportParameterLookup<string, Entity>() { Name = "Customer" + count.ToString(), Caption = Language.Translate(34682) + count.ToString(), Value = "0" , ParamHolder = param.Name, Dynamic = false };
							break;
						case "ItemBE":
							count = paramGroups.Count(x => x.Caption == param.EntityType.GetClassDisplayName()) + 1;
							reportParameter = new ReportParameterLookup<string, ItemBE>() { Name = "Item" + count.ToString(), Caption = Language.Translate(34683) + count.ToString(), Value = "0", ParamHolder = param.Name, Dynamic = false };
							break;
						case "UserBE":
							count = paramGroups.Count(x => x.Caption == param.EntityType.GetClassDisplayName()) + 1;
							reportParameter = new ReportParameterLookup<int, UserBE>() { Name = "User" + count.ToString(), Caption = Language.Translate(34684).Trim() + " " + count.ToString(), Value = 0 , ParamHolder = param.Name, Dynamic = false };
							break;
						case "ItemGroupBE":
							count = paramGroups.Count(x => x.Caption == param.EntityType.GetClassDisplayName()) + 1;
							reportParameter = new ReportParameterLookup<int, ItemGroupBE>() { Name = "Family" + count.ToString(), Caption = Language.Translate(35113) + count.ToString(), Value = 0, ParamHolder = param.Name, Dynamic = false };
							break;
					}
				}
				else
				{
						switch (param.ParameterType.Name)
						{
							case "Int32":
							case "Int64":
							case "Int":
								count = paramGroups.Count(x => x.Caption == param.ParameterType.GetClassDisplayName()) + 1;
								reportParameter = new ReportParameter<int>() { Name = "Int " +count.ToString(), Caption = Language.Translate(34686) + count.ToString()+1, Value = 0, ParamHolder = param.Name, Dynamic = false };
								break;
							case "Date":
							case "DateTime":
								count = paramGroups.Count(x => x.Caption == param.ParameterType.GetClassDisplayName()) + 1;
								reportParameter = new ReportParameter<Date>() { Name = "Date" + count.ToString(), Caption = Language.Translate(34687) + count.ToString(), Value = Date.Today, ParamHolder = param.Name, Dynamic = false };
								break;
							case "decimal":
							case "Decimal":
								count = paramGroups.Count(x => x.Caption == param.ParameterType.GetClassDisplayName()) + 1;
								reportParameter = new ReportParameter<decimal>() { Name = "Decimal" + count.ToString(), Caption = Language.Translate(34688) + count.ToString(), Value = 1.0m, ParamHolder = param.Name, Dynamic = false };
								break;
							case "String":
								count = paramGroups.Count(x => x.Caption == param.ParameterType.GetClassDisplayName()) + 1;
								reportParameter = new ReportParameter<string>() { Name = "String" + count.ToString(), Caption = Language.Translate(34685) + count.ToString(), Value = "", ParamHolder = param.Name, Dynamic = false };
								break;
							case "bool":
							case "Boolean":
							case "boolean":
							case "Bool":
								count = paramGroups.Count(x => x.Caption == param.ParameterType.GetClassDisplayName()) + 1;
								reportParameter = new ReportParameter<bool>() { Name = "Bool" + count.ToString(), Caption = Language.Translate(34689) + count.ToString(), Value = false, ParamHolder = param.Name, Dynamic = false };
								break;
						}
				}

				// The caption set in the switch is replaced by the placeholder without its @p_
				// prefix, so "@p_From" becomes "From".
				if (reportParameter != null)
				{
					reportParameter.Caption = param.Name.Replace("@p_", "");
				}

				return reportParameter;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		public override bool CanCreateNew(object value)
		{
			// Creating and saving are both turned off in consultation mode.
			return !GlobalVars.ConsultationMode;
		}

		public override bool CanSave(object value)
		{
			return !GlobalVars.ConsultationMode;
		}

		/// <summary>
		/// Returns null when no report has this Guid; otherwise it builds the report, refreshes it
		/// and returns its Values.
		/// </summary>
		public IList GetValues(string guid)
		{
			IList result = null;

			var reportDataModel = Get(guid);
			if (reportDataModel != null)
			{
				var report = new DynamicReport(reportDataModel);
				report.Refresh();
				result = report.Values;
			}

			return result;
		}

		/// <summary>
		/// Works like GetValues but returns the refreshed report's Columns, so each call runs the
		/// report again.
		/// </summary>
		public IEnumerable<Column> GetColumns(string guid)
		{
			IEnumerable<Column> result = null;

			var reportDataModel = Get(guid);
			if (reportDataModel != null)
			{
				var report = new DynamicReport(reportDataModel);
				report.Refresh();
				result = report.Columns;
			}

			return result;
		}

		#region IProvider Members

		public string ProviderKey
		{
			get { return _providerKey; }
		}

		public IList<ISubscriber> Subscribers
		{
			get { return _subscribers; }
			// The setter casts to List<ISubscriber>, so any other IList implementation throws.
			set { _subscribers = (List<ISubscriber>)value; }
		}

		public IEnumerable<Type> ProvidingTypes
		{
			get { return _providingTypes; }
		}

		/// <summary>
		/// Notifies to Subscribers
		/// </summary>
		/// <param name="notifyingType">The type of notifies</param>
		/// <param name="entity">A new, updated or deleted entity</param>
		/// <param name="action">The action done</param>
		public void Notify(Type notifyingType, object entity, NotifyingAction action)
		{
			// Only subscribers whose SubscribingTypes contains notifyingType are updated, in the
			// order they were attached.
			foreach (ISubscriber subscriber in _subscribers)
			{
				if (subscriber.SubscribingTypes.Contains(notifyingType))
				{
					subscriber.Update(notifyingType, entity, action);
				}
			}
		}

		/// <summary>
		/// Attaches subscribers to the list
		/// </summary>
		/// <param name="subscriber">The subscriber entity implements ISubscriber</param>
		public void Attach(ISubscriber subscriber)
		{
			// Duplicates are detected by SubscriberKey, not by reference, so a second object with
			// the same key is ignored.
			if (!_subscribers.Exists(x => x.SubscriberKey == subscriber.SubscriberKey))
			{
				_subscribers.Add(subscriber);
			}
		}

		/// <summary>
		/// Detaches subscribers from the list
		/// </summary>
		/// <param name="subscriber">The subscriber entity implements ISubscriber</param>
		public void Detach(ISubscriber subscriber)
		{
			// Removal uses List.Remove, which matches by Equals rather than by SubscriberKey as
			// Attach does.
			_subscribers.Remove(subscriber);
		}

		#endregion
	}
}
