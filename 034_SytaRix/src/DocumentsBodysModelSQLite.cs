/*
 * Reads temporary document body rows from SQLite, checks whether those rows have changed, and
 * loads item printer settings. GetAllTempDocumentsBodys reloads Items through LoadItems, filters
 * rows by printer flags and merges the result into Cache. IsTempDocumentsBodysChanged compares the
 * highest ids in two tables with the values kept from the previous call. Every query opens and
 * closes the connection around itself and ignores its exceptions, so a failed query leaves the
 * default or previous values in place.
 */
namespace SytaRix
{
	using System;
	using System.Collections.Generic;
	using System.Data;

	using RalnoRa.Entities;

	public class DocumentsBodysModelSQLite : DocumentsBodysModelSQL
	{
		private Database database;

		public DocumentsBodysModelSQLite(Database database)
		{
			this.database = database;
		}

		public override List<DocumentBodyBE> GetAllTempDocumentsBodys(bool cacheable, string terminals, bool showByOrders, bool orderDesc, string excludeTables)
		{
			List<DocumentBodyBE> documentsBodys = new List<DocumentBodyBE>();
			// A cached list is returned as is when the caller allows it and a cache exists, with
			// no database access.
			if (cacheable && Cache != null) {
				documentsBodys = Cache;
			} else {
				LoadItems();
				this.database.OpenConnection();
				string where = "";
				string sql;
				// terminals must not be null. For "3, x,5" the filter becomes " WHERE (0 OR
				// Printer3=1 OR Printer5=1)". Entries that are not numbers are skipped, and if
				// none parse, "(0)" matches no rows.
				if (!terminals.Trim().Equals("")) {
					where = " WHERE (0";
					string[] tTerminals = terminals.Split(',');
					for (int i = 0; i < tTerminals.Length; i++) {
						int terminal;
						if (!int.TryParse(tTerminals [i].Trim(), out terminal))
							continue;
						where += " OR ";
						where += "Printer" + terminal + "=1";
					}
					where += ")";
				}
				sql = "SELECT TT.Id as Id,TT.Guid as Guid,TT.SaleZoneAreaObjectId as SaleZoneAreaObjectId,TT.ItemDescription as " +
				"ItemDescription,TT.ItemKeyId as ItemKeyId,TT.CreationUserId As CreationUserId, TT.Terminal As Terminal,TT.SortKey as Sortkey,TT.Quantity As Quantity" +
				" FROM TmpDocumentsTables AS TT" +
				" LEFT JOIN Items ON ItemKeyId = KeyId" + where;

				try {
					documentsBodys = this.DataTableToList(this.database.GetDataTable(sql), terminals);
				} catch (Exception) {
				}

				this.database.CloseConnection();

				// When the cache already exists and closed requests are shown, rows that match on
				// zone object, item key and sort key update the cached entry in place, and other
				// rows are appended. The returned list is then cleared, so callers get an empty
				// list in this branch.
				if (Cache == null || !MainController.Singleton.Configuration.IsShowingClosedRequests) {
					Cache = documentsBodys;
				} else if (documentsBodys != null) {
					List<DocumentBodyBE> notInCache = new List<DocumentBodyBE> ();
					bool match = false;
					for (int i = 0; i < documentsBodys.Count; i++) {
						match = false;
						foreach (DocumentBodyBE item in Cache) {
							if (item.SaleZoneAreaObjectId == documentsBodys [i].SaleZoneAreaObjectId
								&& item.ItemKeyId == documentsBodys [i].ItemKeyId
								&& item.SortKey == documentsBodys [i].SortKey
							) {
								item.Quantity = documentsBodys [i].Quantity;
								item.ItemDescription = documentsBodys [i].ItemDescription;
								match = true;
								break;
							}
						}
						if (!match)
							notInCache.Add (documentsBodys [i]);
					}
					Cache.AddRange (notInCache);
					documentsBodys.Clear ();
				}
			}
			return documentsBodys;
		}

		public override bool IsTempDocumentsBodysChanged(string terminals, string excludedTables)
		{
			bool result = false;
			// Starting from the stored values means a failed query reports no change.
			int quantityTables = this.PreviousQuantityTables;
			int quantityDeleted = this.PreviousQuantityDeleted;
			this.database.OpenConnection();

			string where = "";
			if (!string.IsNullOrEmpty(excludedTables)) {
				List<string> excludedIds = new List<string>();
				foreach (string excludedId in excludedTables.Split(',')) {
					long id;
					// Only entries that parse as integers go into the NOT IN list, so non-numeric
					// text never reaches the SQL.
					if (long.TryParse(excludedId.Trim(), out id))
						excludedIds.Add(id.ToString());
				}
				if (excludedIds.Count > 0)
					where += string.Format(" where salezoneareaobjectid not in({0}) ", string.Join(",", excludedIds.ToArray()));
			}

			// Each branch yields the highest id of one table, or 0 if it is empty. Summing the two
			// branches gives one row holding both values.
			string sql = @"
				select
					sum(NewItems) as NewItems,
					sum(DeletedItems) as DeletedItems
					from
					(

						select
							ifnull(max(id),0) NewItems,
							0 as DeletedItems
							from tmpdocumentstables
							{0}
						union all
						select
							0 as NewItems,
							ifnull(max(id),0) as DeletedItems
							from documentsbodysdeleted
							{0}
					)tabx
			";
			sql = string.Format(sql, where);

			try {
				DataTable data = this.database.GetDataTable(sql);
				quantityTables = Convert.ToInt32(data.Rows[0]["NewItems"].ToString());
				quantityDeleted = Convert.ToInt32(data.Rows[0]["DeletedItems"].ToString());
			} catch (Exception) {
			}

			this.database.CloseConnection();
			// A new row or a new deletion raises a maximum id, which counts as a change. The new
			// maxima are stored for the next comparison.
			if (quantityTables != this.PreviousQuantityTables || quantityDeleted != this.PreviousQuantityDeleted) {
				result = true;
				this.PreviousQuantityTables = quantityTables;
				this.PreviousQuantityDeleted = quantityDeleted;
			}
			return result;
		}

		public override void LoadItems()
		{
			List<ItemBE> result = new List<ItemBE>();
			string printers = "", sql;

			this.database.OpenConnection();
			// Builds ",Printer1,...,Printer20", so the query expects these twenty columns to exist
			// in Items.
			for (int i = 1; i <= 20; i++) {
				printers += ",Printer" + i;
			}

			sql = "SELECT KeyId,PreparationTime" + printers + " FROM Items";
			try {
				result = this.ItemsDataTableToList(this.database.GetDataTable(sql));
			} catch (Exception) {
			}

			this.database.CloseConnection();

			// If the query fails, Items is replaced with an empty list.
			this.Items = result;
		}
	}
}
