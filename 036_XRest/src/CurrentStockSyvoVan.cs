/*
 * Reports the stock of stock-controlled items in the terminal's default warehouse as of @finalDate
 * and @finalTime. For each item it also gives the quantity needed to reach the warning level, the
 * cost of that quantity and the value of the stock held. GetQuery returns SQL chosen by
 * IniFile.DbType with the warehouse id written into the text. GetTableValuesFromDataTable sorts
 * the returned rows by the first grid column. Initial parameters are hidden because stock is
 * summed from all movements up to the final point.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
	[ClassTranslation (207)]
	public class CurrentStockSyvoVan : SyvoVanBase
	{
		/// <summary>
		/// The first entry, KeyId, is used as the sort key in GetTableValuesFromDataTable, so it
		/// must stay first.
		/// </summary>
		List<XDctrGridViewColumn.Settings> _gridColumns = new List<XDctrGridViewColumn.Settings> ();

		public CurrentStockSyvoVan () : base ()
		{
			_gridColumns.Add (new XDctrGridViewColumn.Settings ("KeyId", typeof(string), true, false) { Caption = Language.Translate

				(10312) });
			_gridColumns.Add (new XDctrGridViewColumn.Settings ("Description", typeof(string), true, false) { Caption =

				Language.Translate (70) });
			_gridColumns.Add (new XDctrGridViewColumn.Settings ("GroupId", typeof(string), true, false) { Caption = Language.Translate

				(72), HorizontalAlignment = XDctrGridViewColumn.HAlignment.right });
			_gridColumns.Add (new XDctrGridViewColumn.Settings ("GroupDescription", typeof(string), true, false) { Caption =

				Language.Translate (103) });
			_gridColumns.Add (new XDctrGridViewColumn.Settings ("CurrentStock", typeof(decimal), true, false) { Caption =

				Language.Translate (10323), Format = QuantityFormat });
			_gridColumns.Add (new XDctrGridViewColumn.Settings ("Restore", typeof(decimal), true, false) { Caption =

				Language.Translate (10390), Format = TotalFormat });
			_gridColumns.Add (new XDctrGridViewColumn.Settings ("Cost", typeof(decimal), true, false) { Caption =

				Language.Translate (10391), Format = TotalFormat });
			_gridColumns.Add (new XDctrGridViewColumn.Settings ("Inventory", typeof(decimal), true, false) { Caption =

				Language.Translate (10202), Format = TotalFormat });
		}

		public override string Name {
			get {
				return Language.Translate (207);
			}
		}

		public override List<XDctrGridViewColumn.Settings> GridColumns {
			get {
				return _gridColumns;
			}
		}

		/// <summary>
		/// Stock is cumulative, so the query has no start bound.
		/// </summary>
		public override bool ShowInitialParameters {
			get {
				return false;
			}
		}

		public override ReportQuery GetQuery ()
		{
			if (IniFile.DbType == DbTypes.SQLITE) {
				return new ReportQuery () {
					Sql = GetSqlLite (), 
				};
			}

			return new ReportQuery () {
				Sql = GetMySql (),
			};
		}


		/// <summary>
		/// CopyToDataTable throws on an empty sequence, so an empty result returns null instead.
		/// Sorting uses string comparison of KeyId, so "10" comes before "9".
		/// </summary>
		protected override DataTable GetTableValuesFromDataTable (DataTable data)
		{
			if (data.Rows.Count > 0) {
				return data.AsEnumerable ().OrderBy (x => x.Field<string> (_gridColumns [0].Field)).CopyToDataTable ();
			}

			return null;
		}

		string GetMySql ()
		{
			return @"
				select
					KeyId,
					Description,
					GroupId,
					GroupDescription,
					round(currentstock,3) as CurrentStock,
					case when currentstock > warningstock then
						0
					else
						round(abs(currentstock - ifnull(warningstock,0)),3)
					end as Restore,
					case when currentstock > warningstock then
						0
					else
						round(abs(currentstock - ifnull(warningstock,0)) * purchasenetprice,3)
					end as Cost,
					round(currentstock * purchasenetprice,3) as Inventory
					from (
							
						select
							keyid,
							description,
							groupid,
							groupdescription,
							sum(quantity) as currentstock,
							warningstock,
							purchasenetprice
							from
							(
							select
								items.KeyId,
								items.Description,
								items.GroupId,
								ig.Description groupdescription,
								case when iso.StockFlow = 2 then
									-1 * iso.Quantity
								else
									iso.Quantity
								end as Quantity,
								items.warningstock,
								items.purchasenetprice
								from itemstockorders iso
								left join items on
									iso.ItemKeyId = items.KeyId
								left join itemsgroups ig on
									items.GroupId = ig.Id
								where
									(date(iso.taxpointdate) < date(@finalDate) or (date(iso.taxpointdate) = date(@finalDate) and time(iso.taxpointdate) <= time(@finalTime))) and items.StockControl = 1
									and iso.warehouseid = " + IniFile.TerminalConfiguration.DefaultWarehouseId.ToString () + @" 
						union all
							select
								items.KeyId,
								items.Description,
								items.groupid,
								ig.description,
								0 as Quantity,
								items.warningstock,
								items.purchasenetprice
								from items
								left join itemsgroups ig on
									items.groupid = ig.id
								where
									items.ItemType in (0,1,2,11) and
									items.StockControl = 1 and
									not (cast(items.KeyId as signed) >= 9000 and cast(items.keyid as signed) <= 9099)
						) tabx
						group by
							keyid,
							description,
							groupid,
							groupdescription
					)taby";
		}

		/// <summary>
		/// Same statement text as GetMySql. A change to either variant has to be repeated in the
		/// other for the two database types to give the same report.
		/// </summary>
		string GetSqlLite ()
		{
			return @"
				select
					KeyId,
					Description,
					GroupId,
					GroupDescription,
					round(currentstock,3) as CurrentStock,
					case when currentstock > warningstock then
						0
					else
						round(abs(currentstock - ifnull(warningstock,0)),3)
					end as Restore,
					case when currentstock > warningstock then
						0
					else
						round(abs(currentstock - ifnull(warningstock,0)) * purchasenetprice,3)
					end as Cost,
					round(currentstock * purchasenetprice,3) as Inventory
					from (
							
						select
							keyid,
							description,
							groupid,
							groupdescription,
							sum(quantity) as currentstock,
							warningstock,
							purchasenetprice
							from
							(
							select
								items.KeyId,
								items.Description,
								items.GroupId,
								ig.Description groupdescription,
								case when iso.StockFlow = 2 then
									-1 * iso.Quantity
								else
									iso.Quantity
								end as Quantity,
								items.warningstock,
								items.purchasenetprice
								from itemstockorders iso
								left join items on
									iso.ItemKeyId = items.KeyId
								left join itemsgroups ig on
									items.GroupId = ig.Id
								where
									(date(iso.taxpointdate) < date(@finalDate) or (date(iso.taxpointdate) = date(@finalDate) and time(iso.taxpointdate) <= time(@finalTime))) and items.StockControl = 1
									and iso.warehouseid = " + IniFile.TerminalConfiguration.DefaultWarehouseId.ToString () + @" 
						union all
							select
								items.KeyId,
								items.Description,
								items.groupid,
								ig.description,
								0 as Quantity,
								items.warningstock,
								items.purchasenetprice
								from items
								left join itemsgroups ig on
									items.groupid = ig.id
								where
									items.ItemType in (0,1,2,11) and
									items.StockControl = 1 and
									not (cast(items.KeyId as signed) >= 9000 and cast(items.keyid as signed) <= 9099)
						) tabx
						group by
							keyid,
							description,
							groupid,
							groupdescription
					)taby";
		}
	}
}
