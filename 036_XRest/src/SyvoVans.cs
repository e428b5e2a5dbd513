/*
 * Keeps a process-wide catalogue of report types, the current user's dynamic sales reports and
 * that user's favourite reports. Init must run before any other member, since every getter and
 * favourite method reads dictionaries that only Init creates. The first Init call wires entity
 * lookups and builds the static report list and names, and every call rebuilds the dynamic list
 * and favourites. Report instances are created lazily on first request and cached. Favourites are
 * Type ids for static reports or GUID strings for dynamic ones, and they are persisted per user
 * through the nested config class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Reports.Data;
using RalnoRa.GC.Reports.Extendable;
using RalnoRa.GC.Reports.Model;
using RalnoRa.GC.Reports.Reports;
using RalnoRa.Data;
using Newtonsoft.Json;
using XRest.Util.Presenters;
using RalnoRa.Utils;
using RalnoRa.License;
using System.Diagnostics;

namespace XRest
{
	public static class SyvoVans
	{
		/// <summary>
		/// Guards only the one-time part of Init; dynamic reports and favourites reload on every
		/// call.
		/// </summary>
		private static bool _initialized;

		/// <summary>
		/// A null value means the type is registered but not yet instantiated; plugin reports are
		/// stored with their instance already set.
		/// </summary>
		private static Dictionary<Type, ReportBase> _reports;		// key -> report type | value -> report instance
        private static Dictionary<Type, string> _reportsName;       // key -> report type | value -> report description

		/// <summary>
		/// Values stay null until GetDynamicReport first asks for that entry.
		/// </summary>
		private static Dictionary<DynamicReportData, DynamicReport> _dynamicReports;	// key -> DynamicReportData | value -> DynamicReport instance

		private static FavoriteReportsConfig _favoritesConfig;
		/// <summary>
		/// For static reports the key is the Type, but for dynamic reports it is the
		/// DynamicReportData object, not its GUID string.
		/// </summary>
		private static Dictionary<object, string> _favoriteReports;	// key -> report identification | value -> report description

		public static void Init()
		{
			if (!_initialized)
			{
				WireILookup();

				LoadReports(); //precisa vir antes do LoadReportsName e LoadFavorites
                LoadReportsName();

				_initialized = true;
			}

			// These run after the guarded block because LoadFavorites reads both _dynamicReports
			// and _reportsName.
			LoadDinamicReports();
			LoadFavorites();
		}

        public static List<KeyValuePair<Type, string>> Reports
        {
			get
            {
				// Returns a new list each time, so callers cannot change the registry through it.
				return _reportsName.ToList();
            }
        }

        public static List<DynamicReportData> DynamicReports
        {
			get
            {
				return _dynamicReports.Keys.ToList();
            }
        }

		public static List<KeyValuePair<object, string>> FavoriteReports
        {
			get
            {
                return _favoriteReports.ToList();
            }
        }

		/// <summary>
		/// Returns null for types that were never registered, for example when their CanShowReport
		/// check failed. Otherwise it creates the instance once through its parameterless
		/// constructor and returns that cached instance on later calls.
		/// </summary>
		public static ReportBase GetReport(Type reportType)
		{
			if (_reports.ContainsKey(reportType))
			{
				if (_reports[reportType] == null)
				{
					_reports[reportType] = (ReportBase)Activator.CreateInstance(reportType);
				}

				return _reports[reportType];
			}

			return null;
		}

		/// <summary>
		/// Same lazy caching as GetReport, but keyed by report data; a rebuild in Init replaces the
		/// dictionary and drops cached instances.
		/// </summary>
		public static DynamicReport GetDynamicReport(DynamicReportData reportData)
		{
			if (_dynamicReports.ContainsKey(reportData))
			{
				if (_dynamicReports[reportData] == null)
				{
					_dynamicReports[reportData] = new DynamicReport(reportData);
				}

				return _dynamicReports[reportData];
			}

			return null;
		}

		#region Private Methods

		private static void WireILookup()
		{
			Services.EntityLookupService.Register<Entity>(new EntityPresenter());
			Services.EntityLookupService.Register<UserBE>(new UserPresenter());
			Services.EntityLookupService.Register<ItemBE>(new ItemPresenter());
			Services.EntityLookupService.Register<ItemGroupBE>(new FamiliesPresenter());
		}

		/// <summary>
		/// Dictionary.Add throws ArgumentException on a duplicate key, so a plugin report whose
		/// type matches an already added type makes Init fail.
		/// </summary>
		private static void LoadReports()
		{
            _reports = new Dictionary<Type, ReportBase>();

			if (SyvoVanBase.CanShowReport) _reports.Add(typeof(TotalPerDaySyvoVan), null);
			if (TopTableSyvoVan.CanShowReport) _reports.Add(typeof(TopTableSyvoVan), null);
			if (SyvoVanBase.CanShowReport) _reports.Add(typeof(TopRegistryOpenHoursSyvoVan), null);
			if (SyvoVanBase.CanShowReport) _reports.Add(typeof(TopRegistryClosingHoursSyvoVan), null);
			if (SyvoVanBase.CanShowReport) _reports.Add(typeof(TopEmployeeOpeningSyvoVan), null);
			if (SyvoVanBase.CanShowReport) _reports.Add(typeof(TopEmployeeClosingSyvoVan), null);

			if (AverageCapacityTableSyvoVan.CanShowReport) _reports.Add(typeof(AverageCapacityTableSyvoVan), null);
			if (SyvoVanBase.CanShowReport) _reports.Add(typeof(AverageConsumptionByHeadSyvoVan), null);
			if (SyvoVanBase.CanShowReport) _reports.Add(typeof(PLUTotalByYearSyvoVan), null);
			if (SyvoVanBase.CanShowReport) _reports.Add(typeof(PLUTotalByMonthSyvoVan), null);

			if (TotalPerSoneSyvoVan.CanShowReport) _reports.Add(typeof(TotalPerSoneSyvoVan), null);
			if (TotalPerBarSyvoVan.CanShowReport) _reports.Add(typeof(TotalPerBarSyvoVan), null);
			if (SyvoVanBase.CanShowReport) _reports.Add(typeof(TotalByGroupSyvoVan), null);
			if (PLUTotalByBarSyvoVan.CanShowReport) _reports.Add(typeof(PLUTotalByBarSyvoVan), null);

			if (SyvoVanBase.CanShowReport) _reports.Add(typeof(TotalByTerminalSyvoVan), null);
			if (SyvoVanBase.CanShowReport) _reports.Add(typeof(TotalOfferSyvoVan), null);
			if (SyvoVanBase.CanShowReport) _reports.Add(typeof(TotalPLUSyvoVan), null);
			if (SyvoVanBase.CanShowReport) _reports.Add(typeof(TotalBySalesmanSyvoVan), null);

			if (SyvoVanBase.CanShowReport) _reports.Add(typeof(CustomerBalanceSyvoVan), null);

			if (SyvoVanBase.CanShowReport) _reports.Add(typeof(SalesBySalesmanSyvoVan), null);
			if (SyvoVanBase.CanShowReport) _reports.Add(typeof(ServiceTaxReportSyvoVan), null);
			if (SyvoVanBase.CanShowReport) _reports.Add(typeof(EmployeeCheckingSyvoVan), null);
			if (SyvoVanBase.CanShowReport) _reports.Add(typeof(TotalCustomerHoldingTaxesSyvoVan), null);

			if (SyvoVanBase.CanShowReport) _reports.Add(typeof(AgeBalancesSyvoVan), null);
			if (SyvoVanBase.CanShowReport) _reports.Add(typeof(BalanceSheetSyvoVan), null);
			if (SyvoVanBase.CanShowReport) _reports.Add(typeof(DeliveryByDeliveryManSyvoVan), null);
            if (SyvoVanBase.CanShowReport) _reports.Add(typeof(CustomerTotalSummarySyvoVan), null);

            if (SyvoVanBase.CanShowReport) _reports.Add(typeof(AnnulledMovementsByUserSyvoVan), null);
			if (SyvoVanBase.CanShowReport) _reports.Add(typeof(DescountByUserSyvoVan), null);
			if (SyvoVanBase.CanShowReport) _reports.Add(typeof(TotalCashierByPaymentTypeSyvoVan), null);

			if (SyvoVanBase.CanShowReport) _reports.Add(typeof(CurrentStockSyvoVan), null);
			if (SyvoVanBase.CanShowReport) _reports.Add(typeof(TotalByPaymentTypeSyvoVan), null);
			if (SyvoVanBase.CanShowReport) _reports.Add(typeof(CustomerDetailedBalanceSyvoVan), null);
			if (SyvoVanBase.CanShowReport) _reports.Add(typeof(TotalOfferByBarSyvoVan), null);

			if (SyvoVanBase.CanShowReport) _reports.Add(typeof(InternalConsumptionByEmpSyvoVan), null);
			if (SyvoVanBase.CanShowReport) _reports.Add(typeof(InternalConsumptionDetailSyvoVan), null);
			if (SyvoVanBase.CanShowReport) _reports.Add(typeof(CheckingByEmployeeGroupedSyvoVan), null);
			if (SyvoVanBase.CanShowReport) _reports.Add(typeof(CheckingByEmployeeSyvoVan), null);
			if (SyvoVanBase.CanShowReport) _reports.Add(typeof(TotalItemsByItemGroupSyvoVan), null);
			if (SyvoVanBase.CanShowReport) _reports.Add(typeof(DeliveryReportSyvoVan), null);
			if (SyvoVanBase.CanShowReport) _reports.Add(typeof(TotalUserCommissionSyvoVan), null);

			if (TotalByRPSyvoVan.CanShowReport) _reports.Add(typeof(TotalByRPSyvoVan), null);
			if (DetailsByRPSyvoVan.CanShowReport) _reports.Add(typeof(DetailsByRPSyvoVan), null);
			if (SyvoVanBase.CanShowReport) _reports.Add(typeof(BRSalesSatSyvoVan), null);
			if (SyvoVanBase.CanShowReport) _reports.Add(typeof(ItemListSyvoVan), null);
			if (SyvoVanBase.CanShowReport) _reports.Add(typeof(CashierMovementsSyvoVan), null);
			if (SyvoVanBase.CanShowReport) _reports.Add(typeof(SheetCostPriceSyvoVan), null);

			//Reports of EcommerceIntegrations plugin added here in this class to have access to protected fields
			_reports.Add(typeof(TotalPerOnlinePlatformReport), null);
			// These four online platform reports are added with no license or CanShowReport check.
			_reports.Add(typeof(OnlinePlatformIssuedDocumentsReport), null);
			_reports.Add(typeof(OnlinePlatformIssuedDocumentsDetailsReport), null);
			_reports.Add(typeof(OnlinePlatformSalesByTimeReport), null);

			//Reports of XDLog plugin
			if (SolroMex.IsModuleActive(LicenseModules.XDLog))
			{
				// Each log report needs both XDLog and its own module.
				if (SolroMex.IsModuleActive(LicenseModules.Logs))
                {
					_reports.Add(typeof(FunctionLogReport), null);
				}

				if (SolroMex.IsModuleActive(LicenseModules.ModuleXD))
				{
					_reports.Add(typeof(DataOperationLogReport), null);
				}

				if (SolroMex.IsModuleActive(LicenseModules.MDM))
				{
					_reports.Add(typeof(ExportLogReport), null);
				}
			}
			else if (Debugger.IsAttached)
			{
				// With a debugger attached and XDLog inactive, all three log reports are added
				// whatever the sub-modules are.
				_reports.Add(typeof(FunctionLogReport), null);
				_reports.Add(typeof(DataOperationLogReport), null);
				_reports.Add(typeof(ExportLogReport), null);
			}

			if (SolroMex.IsModuleActive(LicenseModules.XDPeopleWorkdeskRD) || Debugger.IsAttached)
			{
				_reports.Add(typeof(ItemContractSalesReport), null);
				_reports.Add(typeof(ItemContractDetailSalesReport), null);
			}

			// Plugin Reports
			if (ReportPlugins.LoadedReports != null && ReportPlugins.LoadedReports.Any())
			{
				foreach (IReportPlugin report in ReportPlugins.LoadedReports.Select(report => report.Value))
				{
					// GetReportBase is called twice, once to get the key type and once to get the
					// stored instance.
					_reports.Add(report.GetReportBase().GetType(), report.GetReportBase());
				}
			}

			if (SyvoVanBase.CanShowReport) _reports.Add(typeof(CashierDeclarationCorrectionSyvoVan), null);
		}

		private static void LoadReportsName()
		{
            _reportsName = new Dictionary<Type, string>();

			foreach (Type reportType in _reports.Keys)
            {
				// Each name is computed from the type itself, so it follows the same set and order
				// of keys as _reports.
				_reportsName.Add(reportType, reportType.GetClassDisplayName(false));
            }
		}

		private static void LoadDinamicReports()
		{
            // A new dictionary on each call, so reports removed or hidden since the last Init
            // disappear.
            _dynamicReports = new Dictionary<DynamicReportData, DynamicReport>();

			// Only Sales-type reports for the current user and group are fetched, and of those
			// only the ones flagged ShowInPos are kept.
			foreach (DynamicReportData reportData in new DynamicReportProvider<DynamicReportData>().GetAll((int)DynamicReportType.Sales, SystemSettings.CurrentUser.Id, SystemSettings.CurrentUser.GroupId))
			{
				if (reportData.ShowInPos)
				{
					_dynamicReports.Add(reportData, null);
				}
			}
		}

		private static void LoadFavorites()
		{
            if (_favoritesConfig == null)
            {
				// Created once and then reused on later Init calls.
				_favoritesConfig = new FavoriteReportsConfig();
			}

            _favoriteReports = new Dictionary<object, string>();

			// ToDictionary throws if two loaded dynamic reports share a Guid.
			Dictionary<string, DynamicReportData> guidDynamicReports = _dynamicReports.Keys.ToDictionary(x => x.Guid, y => y);
			List<object> nonExistentFavorites = new List<object>();

			// Load Saved Favorites Into _favoriteReports
			foreach (object id in _favoritesConfig.Favorites)
			{
				if (id is Type)
				{
					if (_reportsName.ContainsKey((Type)id))
					{
                        _favoriteReports.Add(id, _reportsName[(Type)id]);
					}
					else
					{
						nonExistentFavorites.Add(id);
                    }
				}
				else if (id is string)
				{
					if (guidDynamicReports.ContainsKey((string)id))
					{
						// The key stored here is the DynamicReportData object rather than the GUID
						// string.
						_favoriteReports.Add(guidDynamicReports[(string)id], guidDynamicReports[(string)id].Name);
					}
					else
					{
						nonExistentFavorites.Add(id);
                    }
				}
				else
				{
					nonExistentFavorites.Add(id);
                }
			}

			//Clean Unexistent Favorites

			foreach (var nonExistentFavorite in nonExistentFavorites)
			{
				// Removals are collected first, because changing the list inside the foreach over
				// it would throw InvalidOperationException. The list is changed in place without
				// going through the setter, so nothing is saved here.
				_favoritesConfig.Favorites.Remove(nonExistentFavorite);
			}
		}

		/// <summary>
		/// A dynamic report must be passed as its DynamicReportData object to match, because that
		/// is the key LoadFavorites and SaveFavorites use.
		/// </summary>
		public static bool ContainsFavorite(object id)
		{
			return _favoriteReports.ContainsKey(id);
		}

		/// <summary>
		/// Ids already present, unregistered types, unknown GUIDs and other kinds of objects are
		/// ignored without error.
		/// </summary>
		public static void AddFavorite(object id)
		{
			if (!_favoritesConfig.Favorites.Contains(id))
			{
				if (id is Type)
				{
					if (_reportsName.ContainsKey((Type)id))
					{
						_favoritesConfig.Favorites.Add(id);
						// SaveFavorites rebuilds _favoriteReports and assigns a new list to
						// Favorites, and the setter's save persists the change.
						SaveFavorites(_favoritesConfig.Favorites);
					}
				}
				else if (id is string)
				{
					// A linear search over the loaded dynamic reports by Guid.
					var dynamicReports = _dynamicReports.Keys.FirstOrDefault(x => x.Guid == (string)id);

					if (dynamicReports != null)
					{
						_favoritesConfig.Favorites.Add(id);
						SaveFavorites(_favoritesConfig.Favorites);
					}
				}
			}
		}

		public static void RemoveFavorite(object id)
		{
			if (_favoritesConfig.Favorites.Contains(id))
			{
				_favoritesConfig.Favorites.Remove(id);
				SaveFavorites(_favoritesConfig.Favorites);
			}
		}

		/// <summary>
		/// Filters ids by the same rules as LoadFavorites while building a new list. Because of
		/// that, passing the config's own Favorites list is fine. Example: ids [ReportType,
		/// "unknown-guid"] save only [ReportType].
		/// </summary>
		public static void SaveFavorites(List<object> ids)
		{
			List<object> ObjectIds = new List<object>();
			_favoriteReports = new Dictionary<object, string>();

			Dictionary<string, DynamicReportData> guidDynamicReports = _dynamicReports.Keys.ToDictionary(x => x.Guid, y => y);

			// Load Saved Favorites Into _favoriteReports
			foreach (object id in ids)
			{
				if (id is Type)
				{
					if (_reportsName.ContainsKey((Type)id))
					{
						ObjectIds.Add((Type)id);
						_favoriteReports.Add(id, _reportsName[(Type)id]);
					}
				}
				else if (id is string)
				{
					if (guidDynamicReports.ContainsKey((string)id))
					{
						ObjectIds.Add((string)id);
						_favoriteReports.Add(guidDynamicReports[(string)id], guidDynamicReports[(string)id].Name);
					}
				}
			}

			// Assigning through the setter is what writes the config; Add or Remove on the list
			// alone does not.
			_favoritesConfig.Favorites = ObjectIds;
		}
		#endregion

		#region Private Classes

		private class FavoriteReportsConfig : IConfig
		{
			private List<object> _favorites = new List<object>();
			private readonly ConfigProvider _configProvider = new ConfigProvider();

			public FavoriteReportsConfig()
			{
				// The provider receives this instance; Id and SecondaryId below make the stored
				// entry specific to each user.
				_configProvider.Get(this);
			}

			public List<object> Favorites
			{
				get { return _favorites; }
				set
				{
					// Saves on every assignment, so callers that only mutate the list must
					// reassign it to persist.
					_favorites = value;
					_configProvider.Save(this);
				}
			}

			#region Implementation of IConfig

			public string Id
			{
				get { return "XDFavoriteReports"; }
			}

			public string SecondaryId
			{
				// Uses the current user's Id, so each user has a separate favourites entry.
				get { return SystemSettings.CurrentUser.Id.ToString(); }
			}

			public string Serialize()
			{
				return JsonConvert.SerializeObject(_favorites);
			}

			public bool Deserialize(string objectString)
			{
				try
				{
					// Strings that resolve through Type.GetType become Type ids; other strings are
					// kept as dynamic report GUIDs; nulls and non-string values are dropped.
					List<object> oldList = JsonConvert.DeserializeObject<List<object>>(objectString);
					_favorites = new List<object>();

					foreach (object obj in oldList)
					{
						if (obj != null && obj is string)
						{
							Type reportType = Type.GetType((string)obj);

							if (reportType != null)
							{
								_favorites.Add(reportType);
							}
							else
							{
								_favorites.Add(obj);
							}
						}
					}
					return true;
				}
				catch
				{
					// Any failure, such as null input or the text "null" making oldList null,
					// leaves an empty list and returns false.
					_favorites = new List<object>();

					return false;
				}
			}

			#endregion
		}

		#endregion
	}
}
