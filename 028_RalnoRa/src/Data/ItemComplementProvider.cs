/*
 * Reads and writes the links between items and their complements: the itemscomplements table holds
 * one row per link with a type and a quantity, ItemsGroupsComplements links complements to whole
 * item groups, and ItemsComplementsCalculationTypes holds one calculation type per item and
 * complement. Every query runs through the single DbUniversal held in _currentDb. The link readers
 * (Get, GetAll) return ItemComplementBE rows. GetAllComplements and GetAllItemGroupComplement(int)
 * return full ItemBE rows mapped column by column from Items, and can fall back from the item's
 * own links to its group's. The availability helpers filter the cached GlobalVars item list, or a
 * fresh ItemProvider read, against GetAll's links, and ItemComplementCopy builds on GetAll and
 * Save. Failures go to Log.Write and are then either rethrown or turned into a null result,
 * depending on the method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Common;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
	/// <summary>
	/// Keeps no state besides the database handle, so results are not cached between calls and each
	/// method queries again.
	/// </summary>
	public class ItemComplementProvider
	{
		/// <summary>
		/// The connection used by every query here, and handed on to ItemProvider when the cached
		/// item list is missing; it is set once in a constructor and never reassigned.
		/// </summary>
		DbUniversal _currentDb;

		/// <summary>
		/// Takes whatever Db.CurrentDatabase holds at construction time; a later change to
		/// Db.CurrentDatabase does not reach an instance built earlier.
		/// </summary>
		public ItemComplementProvider()
		{
			this._currentDb = Db.CurrentDatabase;
		}

		/// <summary>
		/// Uses the given database for all queries, so a caller can point this provider at a
		/// connection other than the current one.
		/// </summary>
		public ItemComplementProvider(DbUniversal context)
		{
			this._currentDb = context;
		}

		/// <summary>
		/// Returns every link of the item, of any ComplementType. The result is empty, not null,
		/// when the query gives no table or no rows. A database failure is logged and rethrown.
		/// </summary>
		public List<ItemComplementBE> Get(string KeyId)
		{
			DbParameter[] parameters = new DbParameter[1];
			DataTable dataTable;
			List<ItemComplementBE> lista = new List<ItemComplementBE>();


			// ifnull turns a null ComplementKeyId into an empty string, so the IsNull check below
			// sees a value and the entity gets "" rather than keeping its default.
			string sql = @"select 
					  ifnull(ComplementKeyId,'') as ComplementKeyId, ComplementType, Quantity
			          from itemscomplements
			          Where ItemKeyId = @p_itemKeyId          ";
            
			try
			{
				// The item key goes in as a parameter rather than being spliced into the SQL text.
				parameters[0] = this._currentDb.CreateParameter("@p_itemKeyId", KeyId);
				dataTable = this._currentDb.GetDataTable(sql, parameters);
				// A null table skips the loop, so the method returns the empty list created above.
				if (dataTable != null)
				{
					for (int i = 0; i < dataTable.Rows.Count; i++)
					{
						ItemComplementBE anEntity = new ItemComplementBE();
						DataRow dr = dataTable.Rows[i];
						// ItemKeyId is copied from the argument because the query does not select
						// it; every returned entity carries the key that was asked for.
						anEntity.ItemKeyId = KeyId;
						if (!dr.IsNull("ComplementKeyId"))
						{
							anEntity.ComplementKeyId = dr["ComplementKeyId"].ToString();
						}
						if (!dr.IsNull("ComplementType"))
						{
							// The stored value is cast straight to ComplementType here, while
							// GetAll(string, ...) converts it with Convert.ToInt32 first and
							// GetAll() picks the conversion by database type.
							anEntity.ComplementType = (ComplementType)dr["ComplementType"];
						}
						if (!dr.IsNull("Quantity"))
						{
							// Quantity goes through its text form into
							// StringUtils.StringToDecimal; a null Quantity leaves the entity's
							// default.
							anEntity.Quantity = StringUtils.StringToDecimal(dr["Quantity"].ToString());
						}
						lista.Add(anEntity);
					}
				}
				
			}
			catch (Exception ex)
			{
				// Logs and then rethrows, so callers see the exception and get no partial list.
				Log.Write(ex);
				throw ex;
			}
			
			return lista;
		}

		/// <summary>
		/// The link of one complement to the item (its type and quantity), null when the item has no
		/// such complement.
		/// </summary>
		public ItemComplementBE Get(string itemKeyId, string complementKeyId)
		{
			// Reads all the item's links of every type through Get(string) and picks the first
			// whose complement key matches ignoring case, so "abc" finds a row stored as "ABC".
			// When several types link the same pair, the first row the query returned wins.
			return Get(itemKeyId).FirstOrDefault(x => string.Equals(x.ComplementKeyId, complementKeyId, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// Reads every link in the table with its own item key. Nothing here catches exceptions, so
		/// a failed read reaches the caller unlogged.
		/// </summary>
		public List<ItemComplementBE> GetAll()
		{
            // select * means columns are read by name below, so a renamed column surfaces only
            // when a row is read.
            DataTable dataTable = this._currentDb.GetDataTable(@"select * from itemscomplements;");
            List<ItemComplementBE> lista = new List<ItemComplementBE>();
            ItemComplementBE itemComplement = null;

            if (dataTable != null)
            {
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    itemComplement = new ItemComplementBE();
                    // DBNull.ToString() gives an empty string, so null keys become "" instead of
                    // failing.
                    itemComplement.ItemKeyId = dataTable.Rows[i]["ItemKeyId"].ToString();
                    itemComplement.ComplementKeyId = dataTable.Rows[i]["ComplementKeyId"].ToString();
                    // The conversion depends on the global IniFile.DbType, not on this instance's
                    // _currentDb.DbType. Under PostgreSQL the column value is cast directly;
                    // otherwise its text goes through Convert.ToInt32, so a stored "2" becomes
                    // (ComplementType)2.
                    if (IniFile.DbType == DatabaseType.PostgreSQL)
                    {
                        itemComplement.ComplementType = (ComplementType)dataTable.Rows[i]["ComplementType"];
                    }
                    else
                    {
                        itemComplement.ComplementType = (ComplementType)Convert.ToInt32(dataTable.Rows[i]["ComplementType"].ToString());
                    }
                    // This passes the raw column object rather than its string as the other
                    // readers do, so StringUtils.StringToDecimal's object overload decides how a
                    // null quantity is handled.
                    itemComplement.Quantity = StringUtils.StringToDecimal(dataTable.Rows[i]["Quantity"]);
                    lista.Add(itemComplement);
                }
            }
            return lista;
		}

        /// <summary>
        /// Reads the group-level links as GroupId and ComplementKeyId pairs. The other overload
        /// with an int argument returns full items instead.
        /// </summary>
        public List<ItemGroupComplementBE> GetAllItemGroupComplement()
        {
            DataTable dataTable = this._currentDb.GetDataTable(@"select * from itemsgroupscomplements;");
            List<ItemGroupComplementBE> lista = new List<ItemGroupComplementBE>();
            ItemGroupComplementBE itemGroupComplement = null;

            if (dataTable != null)
            {
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    itemGroupComplement = new ItemGroupComplementBE();
                    // A null GroupId makes Convert.ToInt32 throw on DBNull, and nothing in this
                    // method catches it.
                    itemGroupComplement.GroupId = Convert.ToInt32(dataTable.Rows[i]["GroupId"]);
                    itemGroupComplement.ComplementKeyId = dataTable.Rows[i]["ComplementKeyId"].ToString();
                    lista.Add(itemGroupComplement);
                }
            }
            return lista;
        }

		/// <summary>
		/// Returns the item's links whose type is one of those given, each with the calculation
		/// type stored for its complement. An empty list means no table or no matches; failures are
		/// logged and rethrown.
		/// </summary>
		public List<ItemComplementBE> GetAll(string itemKeyId, params ComplementType[] complementType)
		{
            DataTable dataTable;
            List<ItemComplementBE> lista = new List<ItemComplementBE>();
            // The enum values become plain integers, so the IN list is built from numbers only;
            // for example, types whose values are 1 and 3 give "IN ( 1,3 )". With no types passed
            // the list is empty.
            int[] values = complementType.Select(x => (int)x).ToArray();

			string sql = @"select 
					  ifnull(ComplementKeyId,'') as ComplementKeyId, Quantity, ComplementType
			          from itemscomplements
			          Where ItemKeyId = @p_itemKeyId and ComplementType IN ( " + string.Join(",", values) + " )";
            
			try
			{
                DbParameter[] parameters = new DbParameter[1];
                parameters[0] = this._currentDb.CreateParameter("@p_itemKeyId", itemKeyId);
                // The item key is the only bound parameter; the type filter is already part of the
                // SQL text.
                dataTable = this._currentDb.GetDataTable(sql, parameters);
				// The calculation types are read only when the link query returned a table.
				// ToDictionary throws on a repeated ComplementKeyId, and that is logged and
				// rethrown below. Save's delete-then-insert keeps a single row per item and
				// complement for the rows it writes.
				if (dataTable != null)
				{
					// The eco taxes' calculation types of the item, kept beside its complements.
					Dictionary<string, EcoTaxCalculationType> calculationTypes = this._currentDb.GetDataTable("select ComplementKeyId, CalculationType from ItemsComplementsCalculationTypes where ItemKeyId = @p_itemKeyId;",
						this._currentDb.CreateParameter("@p_itemKeyId", itemKeyId)).Rows.Cast<DataRow>().ToDictionary(r => r["ComplementKeyId"].ToString(), r => (EcoTaxCalculationType)Convert.ToInt32(r["CalculationType"]));
					for (int i = 0; i < dataTable.Rows.Count; i++)
					{
						ItemComplementBE anEntity = new ItemComplementBE();
						DataRow dr = dataTable.Rows[i];
						anEntity.ItemKeyId = itemKeyId;
						if (!dr.IsNull("ComplementKeyId"))
						{
							anEntity.ComplementKeyId = dr["ComplementKeyId"].ToString();
						}
						if (!dr.IsNull("ComplementType"))
						{
							// Convert.ToInt32 accepts whichever integer type the provider returns,
							// before the enum cast.
							anEntity.ComplementType = (ComplementType)Convert.ToInt32(dr["ComplementType"]);
						}
						if (!dr.IsNull("Quantity"))
						{
							anEntity.Quantity = StringUtils.StringToDecimal(dr["Quantity"].ToString());
						}
						// The lookup is by complement key only, ignoring the link's type. A
						// complement with no stored row gets default(EcoTaxCalculationType). For
						// example, with rows for "A" only, link "A" gets its stored type and link
						// "B" the default. The ?? guards against a null key, because TryGetValue
						// throws on one.
						calculationTypes.TryGetValue(anEntity.ComplementKeyId ?? string.Empty, out EcoTaxCalculationType calculationType);
						anEntity.CalculationType = calculationType;
						lista.Add(anEntity);
					}
				}
				
			}
			catch (Exception ex)
			{
				// Logs and rethrows the error, whether it came from the link query or the
				// calculation-type query.
				Log.Write(ex);
				throw ex;
			}
			
			return lista;
		}

		/// <summary>
		/// The complements of the item that are still sold (not discontinued).
		/// </summary>
		public List<ItemBE> GetAllActiveComplements(ItemBE itemBE, bool recursive, ComplementType complementType, bool showGroupComplements)
		{
			// Passes the arguments through unchanged and keeps only items whose Discontinued is
			// false. The ?. carries a null from GetAllComplements (unknown item or failed read)
			// out as null rather than throwing.
			return GetAllComplements(itemBE, recursive, complementType, showGroupComplements)?.FindAll(x => !x.Discontinued);
		}

		/// <summary>
		/// The item's own complements proper (ComplementType.Normal, as the pizza's flavours are
		/// linked), an empty list for an unknown item.
		/// </summary>
		public List<ItemBE> GetAllComplements(ItemBE itemBE)
		{
			// The ?? also turns a failed read, which GetAllComplements reports as null, into an
			// empty list, so this overload does not return null.
			return GetAllComplements(itemBE, false, ComplementType.Normal, false) ?? new List<ItemBE>();
		}

		public List<ItemBE> GetAllComplements(string itemKeyId, bool recursive, ComplementType complementType, bool showGroupComplements)
		{
			// The cached GlobalVars.GlobalListItemBE must be loaded, since LINQ throws on a null
			// source. SingleOrDefault throws when two cached items share the key. An unknown key
			// gives null, which the overload below returns as null.
			ItemBE itemBE = GlobalVars.GlobalListItemBE.SingleOrDefault(o => o.KeyId == itemKeyId);
			return GetAllComplements(itemBE, recursive, complementType, showGroupComplements);
		}

		/// <summary>
		/// Loads the Items rows linked to the item as complements of one type, optionally adding
		/// the item group's complements. If there are none and recursive is set, it falls back to
		/// the group's complements. The result is null when itemBE is null or a read fails.
		/// </summary>
		public List<ItemBE> GetAllComplements(ItemBE itemBE, bool recursive, ComplementType complementType, bool showGroupComplements = false)
		{
			// A null item gives null rather than an empty list, which the callers above handle
			// with ?. and ??.
			if (itemBE == null)
			{
				return null;
			}
			// All three parameters are created even when the group clause is left out, so
			// @p_itemGroupId is then bound but unused.
			DbParameter[] parameters = new DbParameter[3];
			List<ItemBE> lista = new List<ItemBE>();

			// The group branch yields rows only when the requested type's integer value is 0,
			// because it compares the literal 0 with @p_complementType; for any other type it adds
			// nothing even when it is spliced in.
			string sqlGroupClause = @"
								union all
								select
									ComplementKeyId
									from ItemsGroupsComplements
									where
										GroupId = @p_itemGroupId and
										0 = @p_complementType
			";

            // The inner distinct and the outer IN each collapse duplicates, so a complement linked
            // both to the item and to its group comes back once.
            string sql = @"
				select 
					* 
					from Items 
					where
						KeyId in (
							select distinct ComplementKeyId from
							(
								select
									ComplementKeyId
									From ItemsComplements
									where 
										ItemKeyId = @p_itemKeyId and
										ComplementType = @p_complementType 
									<<GROUPCOMPLEMENTS>>
							) tab
						);";

			// The placeholder is not valid SQL, so it has to be replaced in both branches before
			// the query runs.
			if (showGroupComplements)
			{
				sql = sql.Replace("<<GROUPCOMPLEMENTS>>", sqlGroupClause);
			}
			else
			{
				sql = sql.Replace("<<GROUPCOMPLEMENTS>>", "");
			}


			// GroupId comes from the passed entity, not from the database, so a stale entity
			// filters by its old group.
			parameters[0] = this._currentDb.CreateParameter("@p_itemKeyId", itemBE.KeyId);
			parameters[1] = this._currentDb.CreateParameter("@p_itemGroupId", itemBE.GroupId);
			parameters[2] = this._currentDb.CreateParameter("@p_complementType", (int)complementType);


			try
			{
				// A null table throws on dt.Rows, and the catch below turns that into a null
				// result.
				DataTable dt = this._currentDb.GetDataTable(sql, parameters);
				for (int i = 0; i < dt.Rows.Count; i++)
				{
					DataRow dr = dt.Rows[i];
					ItemBE anEntity = new ItemBE();
					// Id has no null check: a null Id gives "" from ToString, and Convert.ToInt32
					// then throws, so one such row makes the whole call return null.
					anEntity.Id = Convert.ToInt32(dt.Rows[i]["Id"].ToString());
					// Each nullable column below follows the same rule: a value is converted, and
					// a null becomes "" for text, 0 for numbers or false for flags. A reader
					// therefore never meets nulls in these properties.
					if (!dr.IsNull("KeyId"))
					{
						anEntity.KeyId = dr["KeyId"].ToString();
					}
					else
					{
						anEntity.KeyId = "";
					}
					if (!dr.IsNull("GroupId"))
					{
						anEntity.GroupId = Convert.ToInt32(dr["GroupId"].ToString());
					}
					else
					{
						anEntity.GroupId = 0;
					}
					if (!dr.IsNull("Description"))
					{
						anEntity.Description = dr["Description"].ToString();
					}
					else
					{
						anEntity.Description = "";
					}
					if (!dr.IsNull("ShortName1"))
					{
						anEntity.ShortName1 = dr["ShortName1"].ToString();
					}
					else
					{
						anEntity.ShortName1 = "";
					}
					if (!dr.IsNull("ShortName2"))
					{
						anEntity.ShortName2 = dr["ShortName2"].ToString();
					}
					else
					{
						anEntity.ShortName2 = "";
					}
					if (!dr.IsNull("ShortName3"))
					{
						anEntity.ShortName3 = dr["ShortName3"].ToString();
					}
					else
					{
						anEntity.ShortName3 = "";
					}
					if (!dr.IsNull("ShortName4"))
					{
						anEntity.ShortName4 = dr["ShortName4"].ToString();
					}
					else
					{
						anEntity.ShortName4 = "";
					}
					if (!dr.IsNull("ShortName5"))
					{
						anEntity.ShortName5 = dr["ShortName5"].ToString();
					}
					else
					{
						anEntity.ShortName5 = "";
					}
					if (!dr.IsNull("Barcode"))
					{
						anEntity.Barcode = dr["Barcode"].ToString();
					}
					else
					{
						anEntity.Barcode = "";
					}
					if (!dr.IsNull("RetailPrice1"))
					{
						anEntity.RetailPrice1 = StringUtils.StringToDecimal(dr["RetailPrice1"].ToString());
					}
					else
					{
						anEntity.RetailPrice1 = 0m;
					}
					if (!dr.IsNull("RetailPrice2"))
					{
						anEntity.RetailPrice2 = StringUtils.StringToDecimal(dr["RetailPrice2"].ToString());
					}
					else
					{
						anEntity.RetailPrice2 = 0m;
					}
					if (!dr.IsNull("RetailPrice3"))
					{
						anEntity.RetailPrice3 = StringUtils.StringToDecimal(dr["RetailPrice3"].ToString());
					}
					else
					{
						anEntity.RetailPrice3 = 0m;
					}
					if (!dr.IsNull("RetailPrice4"))
					{
						anEntity.RetailPrice4 = StringUtils.StringToDecimal(dr["RetailPrice4"].ToString());
					}
					else
					{
						anEntity.RetailPrice4 = 0m;
					}
					if (!dr.IsNull("RetailPrice5"))
					{
						anEntity.RetailPrice5 = StringUtils.StringToDecimal(dr["RetailPrice5"].ToString());
					}
					else
					{
						anEntity.RetailPrice5 = 0m;
					}
					if (!dr.IsNull("Tax1"))
					{
						anEntity.Tax1 = Convert.ToInt32(dr["Tax1"].ToString());
					}
					else
					{
						anEntity.Tax1 = 0;
					}
					if (!dr.IsNull("Tax2"))
					{
						anEntity.Tax2 = Convert.ToInt32(dr["Tax2"].ToString());
					}
					else
					{
						anEntity.Tax2 = 0;
					}
					if (!dr.IsNull("Tax3"))
					{
						anEntity.Tax3 = Convert.ToInt32(dr["Tax3"].ToString());
					}
					else
					{
						anEntity.Tax3 = 0;
					}
					if (!dr.IsNull("Tax4"))
					{
						anEntity.Tax4 = Convert.ToInt32(dr["Tax4"].ToString());
					}
					else
					{
						anEntity.Tax4 = 0;
					}
					if (!dr.IsNull("Tax5"))
					{
						anEntity.Tax5 = Convert.ToInt32(dr["Tax5"].ToString());
					}
					else
					{
						anEntity.Tax5 = 0;
					}
					if (!dr.IsNull("ItemType"))
					{
						anEntity.ItemType = Convert.ToInt32(dr["ItemType"].ToString());
					}
					else
					{
						anEntity.ItemType = 0;
					}
					if (!dr.IsNull("UnitOfSale"))
					{
						anEntity.UnitOfSale = Convert.ToInt32(dr["UnitOfSale"].ToString());
					}
					else
					{
						anEntity.UnitOfSale = 0;
					}
					if (!dr.IsNull("CurrentStock"))
					{
						anEntity.CurrentStock = StringUtils.StringToDecimal(dr["CurrentStock"].ToString());
					}
					else
					{
						anEntity.CurrentStock = 0m;
					}
					if (!dr.IsNull("WarningStock"))
					{
						anEntity.WarningStock = StringUtils.StringToDecimal(dr["WarningStock"].ToString());
					}
					else
					{
						anEntity.WarningStock = 0m;
					}
					if (!dr.IsNull("ReplacementItem"))
					{
						anEntity.ReplacementItem = dr["ReplacementItem"].ToString();
					}
					else
					{
						anEntity.ReplacementItem = "";
					}
					if (!dr.IsNull("ProductionWarehouse"))
					{
						anEntity.ProductionWarehouse = Convert.ToInt32(dr["ProductionWarehouse"].ToString());
					}
					else
					{
						anEntity.ProductionWarehouse = 0;
					}
					if (!dr.IsNull("SaleComission"))
					{
						anEntity.SaleComission = StringUtils.StringToDecimal(dr["SaleComission"].ToString());
					}
					else
					{
						anEntity.SaleComission = 0m;
					}
					if (!dr.IsNull("MaxDiscount"))
					{
						anEntity.MaxDiscount = StringUtils.StringToDecimal(dr["MaxDiscount"].ToString());
					}
					else
					{
						anEntity.MaxDiscount = 0m;
					}
					if (!dr.IsNull("OrdersPrintingOrder"))
					{
						anEntity.OrdersPrintingOrder = Convert.ToInt32(dr["OrdersPrintingOrder"].ToString());
					}
					else
					{
						anEntity.OrdersPrintingOrder = 0;
					}
					if (!dr.IsNull("DocumentsPrintingOrder"))
					{
						anEntity.DocumentsPrintingOrder = Convert.ToInt32(dr["DocumentsPrintingOrder"].ToString());
					}
					else
					{
						anEntity.DocumentsPrintingOrder = 0;
					}
					// Flag columns go through DbUtil.GetBoolean with this instance's database
					// type, so the same stored flag is read according to the connection in use.
					if (!dr.IsNull("Printer1"))
					{
						anEntity.Printer1 = DbUtil.GetBoolean(this._currentDb.DbType, dr["Printer1"]);
					}
					else
					{
						anEntity.Printer1 = false;
					}
					if (!dr.IsNull("Printer2"))
					{
						anEntity.Printer2 = DbUtil.GetBoolean(this._currentDb.DbType, dr["Printer2"]);
					}
					else
					{
						anEntity.Printer2 = false;
					}
					if (!dr.IsNull("Printer3"))
					{
						anEntity.Printer3 = DbUtil.GetBoolean(this._currentDb.DbType, dr["Printer3"]);
					}
					else
					{
						anEntity.Printer3 = false;
					}
					if (!dr.IsNull("Printer4"))
					{
						anEntity.Printer4 = DbUtil.GetBoolean(this._currentDb.DbType, dr["Printer4"]);
					}
					else
					{
						anEntity.Printer4 = false;
					}
					if (!dr.IsNull("Printer5"))
					{
						anEntity.Printer5 = DbUtil.GetBoolean(this._currentDb.DbType, dr["Printer5"]);
					}
					else
					{
						anEntity.Printer5 = false;
					}
					if (!dr.IsNull("Printer6"))
					{
						anEntity.Printer6 = DbUtil.GetBoolean(this._currentDb.DbType, dr["Printer6"]);
					}
					else
					{
						anEntity.Printer6 = false;
					}
					if (!dr.IsNull("Printer7"))
					{
						anEntity.Printer7 = DbUtil.GetBoolean(this._currentDb.DbType, dr["Printer7"]);
					}
					else
					{
						anEntity.Printer7 = false;
					}
					if (!dr.IsNull("Printer8"))
					{
						anEntity.Printer8 = DbUtil.GetBoolean(this._currentDb.DbType, dr["Printer8"]);
					}
					else
					{
						anEntity.Printer8 = false;
					}
					if (!dr.IsNull("Printer9"))
					{
						anEntity.Printer9 = DbUtil.GetBoolean(this._currentDb.DbType, dr["Printer9"]);
					}
					else
					{
						anEntity.Printer9 = false;
					}
					if (!dr.IsNull("Printer10"))
					{
						anEntity.Printer10 = DbUtil.GetBoolean(this._currentDb.DbType, dr["Printer10"]);
					}
					else
					{
						anEntity.Printer10 = false;
					}
					if (!dr.IsNull("Printer11"))
					{
						anEntity.Printer11 = DbUtil.GetBoolean(this._currentDb.DbType, dr["Printer11"]);
					}
					else
					{
						anEntity.Printer11 = false;
					}
					if (!dr.IsNull("Printer12"))
					{
						anEntity.Printer12 = DbUtil.GetBoolean(this._currentDb.DbType, dr["Printer12"]);
					}
					else
					{
						anEntity.Printer12 = false;
					}
					if (!dr.IsNull("Printer13"))
					{
						anEntity.Printer13 = DbUtil.GetBoolean(this._currentDb.DbType, dr["Printer13"]);
					}
					else
					{
						anEntity.Printer13 = false;
					}
					if (!dr.IsNull("Printer14"))
					{
						anEntity.Printer14 = DbUtil.GetBoolean(this._currentDb.DbType, dr["Printer14"]);
					}
					else
					{
						anEntity.Printer14 = false;
					}
					if (!dr.IsNull("Printer15"))
					{
						anEntity.Printer15 = DbUtil.GetBoolean(this._currentDb.DbType, dr["Printer15"]);
					}
					else
					{
						anEntity.Printer15 = false;
					}
					if (!dr.IsNull("Printer16"))
					{
						anEntity.Printer16 = DbUtil.GetBoolean(this._currentDb.DbType, dr["Printer16"]);
					}
					else
					{
						anEntity.Printer16 = false;
					}
					if (!dr.IsNull("Printer17"))
					{
						anEntity.Printer17 = DbUtil.GetBoolean(this._currentDb.DbType, dr["Printer17"]);
					}
					else
					{
						anEntity.Printer17 = false;
					}
					if (!dr.IsNull("Printer18"))
					{
						anEntity.Printer18 = DbUtil.GetBoolean(this._currentDb.DbType, dr["Printer18"]);
					}
					else
					{
						anEntity.Printer18 = false;
					}
					if (!dr.IsNull("Printer19"))
					{
						anEntity.Printer19 = DbUtil.GetBoolean(this._currentDb.DbType, dr["Printer19"]);
					}
					else
					{
						anEntity.Printer19 = false;
					}
					if (!dr.IsNull("Printer20"))
					{
						anEntity.Printer20 = DbUtil.GetBoolean(this._currentDb.DbType, dr["Printer20"]);
					}
					else
					{
						anEntity.Printer20 = false;
                    }
                    // Remote1 to Remote5 are read as integers through their text form, with 0 for
                    // null.
                    if (!dr.IsNull("Remote1"))
                    {
                        anEntity.Remote1 = Convert.ToInt32(dr["Remote1"].ToString());
                    }
                    else
                    {
                        anEntity.Remote1 = 0;
                    }
                    if (!dr.IsNull("Remote2"))
                    {
                        anEntity.Remote2 = Convert.ToInt32(dr["Remote2"].ToString());
                    }
                    else
                    {
                        anEntity.Remote2 = 0;
                    }
                    if (!dr.IsNull("Remote3"))
                    {
                        anEntity.Remote3 = Convert.ToInt32(dr["Remote3"].ToString());
                    }
                    else
                    {
                        anEntity.Remote3 = 0;
                    }
                    if (!dr.IsNull("Remote4"))
                    {
                        anEntity.Remote4 = Convert.ToInt32(dr["Remote4"].ToString());
                    }
                    else
                    {
                        anEntity.Remote4 = 0;
                    }
                    if (!dr.IsNull("Remote5"))
                    {
                        anEntity.Remote5 = Convert.ToInt32(dr["Remote5"].ToString());
                    }
                    else
                    {
                        anEntity.Remote5 = 0;
                    }
					if (!dr.IsNull("StockControl"))
					{
						anEntity.StockControl = DbUtil.GetBoolean(this._currentDb.DbType, dr["StockControl"]);
					}
					else
					{
						anEntity.StockControl = false;
					}
					if (!dr.IsNull("ReplacementReports"))
					{
						anEntity.ReplacementReportsIncluded = DbUtil.GetBoolean(this._currentDb.DbType, dr["ReplacementReports"]);
					}
					else
					{
						anEntity.ReplacementReportsIncluded = false;
					}
					if (!dr.IsNull("Calories"))
					{
						anEntity.Calories = StringUtils.StringToDecimal(dr["Calories"].ToString());
					}
					else
					{
						anEntity.Calories = 0m;
					}
					if (!dr.IsNull("Proteins"))
					{
						anEntity.Proteins = StringUtils.StringToDecimal(dr["Proteins"].ToString());
					}
					else
					{
						anEntity.Proteins = 0m;
					}
					if (!dr.IsNull("Fats"))
					{
						anEntity.Fats = StringUtils.StringToDecimal(dr["Fats"].ToString());
					}
					else
					{
						anEntity.Fats = 0m;
					}
					if (!dr.IsNull("CarbonHydrates"))
					{
						anEntity.CarbonHydrates = StringUtils.StringToDecimal(dr["CarbonHydrates"].ToString());
					}
					else
					{
						anEntity.CarbonHydrates = 0m;
					}
					if (!dr.IsNull("Image"))
					{
						anEntity.Image = dr["Image"].ToString();
					}
					else
					{
						anEntity.Image = "";
					}
					if (!dr.IsNull("Video"))
					{
						anEntity.Video = dr["Video"].ToString();
					}
					else
					{
						anEntity.Video = "";
					}
					if (!dr.IsNull("ExtraDescription"))
					{
						anEntity.ExtraDescription = dr["ExtraDescription"].ToString();
					}
					else
					{
						anEntity.ExtraDescription = "";
					}
					if (!dr.IsNull("RequiresQuantity"))
					{
						anEntity.RequiresQuantity = DbUtil.GetBoolean(this._currentDb.DbType, dr["RequiresQuantity"]);
					}
					else
					{
						anEntity.RequiresQuantity = false;
					}
					if (!dr.IsNull("QuantityFromBalance"))
					{
						anEntity.QuantityFromBalance = DbUtil.GetBoolean(this._currentDb.DbType, dr["QuantityFromBalance"]);
					}
					else
					{
						anEntity.QuantityFromBalance = false;
					}
					if (!dr.IsNull("BarcodeType"))
					{
						anEntity.BarcodeType = Convert.ToInt32(dr["BarcodeType"].ToString());
					}
					else
					{
						anEntity.BarcodeType = 0;
					}
					if (!dr.IsNull("ServiceTxAuto"))
					{
						anEntity.ServiceTxAuto = DbUtil.GetBoolean(this._currentDb.DbType, dr["ServiceTxAuto"]);
					}
					else
					{
						anEntity.ServiceTxAuto = false;
					}
					if (!dr.IsNull("GroupOnOrders"))
					{
						anEntity.GroupOnOrders = DbUtil.GetBoolean(this._currentDb.DbType, dr["GroupOnOrders"]);
					}
					else
					{
						anEntity.GroupOnOrders = false;
					}
					if (!dr.IsNull("PurchasePrice"))
					{
						anEntity.PurchasePrice = StringUtils.StringToDecimal(dr["PurchasePrice"].ToString());
					}
					else
					{
						anEntity.PurchasePrice = 0m;
					}
					if (!dr.IsNull("LocalPrinting"))
					{
						anEntity.LocalPrinting = DbUtil.GetBoolean(this._currentDb.DbType, dr["LocalPrinting"]);
					}
					else
					{
						anEntity.LocalPrinting = false;
					}
					if (!dr.IsNull("GroupOnKitchen"))
					{
						anEntity.GroupOnKitchen = DbUtil.GetBoolean(this._currentDb.DbType, dr["GroupOnKitchen"]);
					}
					else
					{
						anEntity.GroupOnKitchen = false;
					}
					if (!dr.IsNull("AskingPrice"))
					{
						anEntity.AskingPrice = DbUtil.GetBoolean(this._currentDb.DbType, dr["AskingPrice"]);
					}
					else
					{
						anEntity.AskingPrice = false;
					}
					if (!dr.IsNull("NotMinConsumption"))
					{
						anEntity.NotMinConsumption = DbUtil.GetBoolean(this._currentDb.DbType, dr["NotMinConsumption"]);
					}
					else
					{
						anEntity.NotMinConsumption = false;
					}
					// PreparationTime has no else branch, so a null leaves whatever value ItemBE
					// starts with.
					if (!dr.IsNull("PreparationTime"))
					{
						anEntity.PreparationTime = StringUtils.StringToDecimal(dr["PreparationTime"].ToString());
					}
					// Each item records which link type it was loaded for, so callers can tell
					// results of different type queries apart.
					anEntity.ComplementTypeHolder = complementType;
					lista.Add(anEntity);
				}
				//Si no hay ningún complemento, hay que buscar arriba
				if (lista.Count == 0)
				{
					if (recursive)
					{
						// Without recursive an empty list comes back as it is. With it, the
						// group's complements replace it, and they may be null if that read fails.
						// Items from this fallback do not get ComplementTypeHolder set.
						lista = GetAllItemGroupComplement(itemBE.GroupId);
					}
				}
				// Returning inside the try means a failure in the fallback is already reported by
				// GetAllItemGroupComplement and is not seen here.
				return lista;
			}
			catch (Exception ex)
			{
				// Failures become null after logging, unlike Get and GetAll, which rethrow.
				Log.Write(ex);
				return null;
			}
		}


		/// <summary>
		/// Returns the full Items rows of every complement linked to the group, whatever link type,
		/// with the same column mapping as GetAllComplements. The result is null on failure.
		/// </summary>
		public List<ItemBE> GetAllItemGroupComplement(int groupId)
		{
			DbParameter[] parameters = new DbParameter[1];
			List<ItemBE> lista = new List<ItemBE>();

			// The query is a single line with tabs, so unlike the method above there is no
			// placeholder to replace.
			string sql = @"select 	* 	from Items 	where 		KeyId in ( 			select  				ComplementKeyId 				From ItemsGroupsComplements 				where 					groupId = @p_groupId 				); ";

			parameters[0] = this._currentDb.CreateParameter("@p_groupId", groupId);

			try
			{
				// A null table or an Id that will not convert lands in the catch below and becomes
				// null.
				DataTable dt = this._currentDb.GetDataTable(sql, parameters);
				for (int i = 0; i < dt.Rows.Count; i++)
				{
					DataRow dr = dt.Rows[i];
					ItemBE anEntity = new ItemBE();
					anEntity.Id = Convert.ToInt32(dt.Rows[i]["Id"].ToString());
					// The mapping below matches GetAllComplements field for field, so a column
					// added to one reader must be added to the other to keep their items alike.
					if (!dr.IsNull("KeyId"))
					{
						anEntity.KeyId = dr["KeyId"].ToString();
					}
					else
					{
						anEntity.KeyId = "";
					}
					if (!dr.IsNull("GroupId"))
					{
						anEntity.GroupId = Convert.ToInt32(dr["GroupId"].ToString());
					}
					else
					{
						anEntity.GroupId = 0;
					}
					if (!dr.IsNull("Description"))
					{
						anEntity.Description = dr["Description"].ToString();
					}
					else
					{
						anEntity.Description = "";
					}
					if (!dr.IsNull("ShortName1"))
					{
						anEntity.ShortName1 = dr["ShortName1"].ToString();
					}
					else
					{
						anEntity.ShortName1 = "";
					}
					if (!dr.IsNull("ShortName2"))
					{
						anEntity.ShortName2 = dr["ShortName2"].ToString();
					}
					else
					{
						anEntity.ShortName2 = "";
					}
					if (!dr.IsNull("ShortName3"))
					{
						anEntity.ShortName3 = dr["ShortName3"].ToString();
					}
					else
					{
						anEntity.ShortName3 = "";
					}
					if (!dr.IsNull("ShortName4"))
					{
						anEntity.ShortName4 = dr["ShortName4"].ToString();
					}
					else
					{
						anEntity.ShortName4 = "";
					}
					if (!dr.IsNull("ShortName5"))
					{
						anEntity.ShortName5 = dr["ShortName5"].ToString();
					}
					else
					{
						anEntity.ShortName5 = "";
					}
					if (!dr.IsNull("Barcode"))
					{
						anEntity.Barcode = dr["Barcode"].ToString();
					}
					else
					{
						anEntity.Barcode = "";
					}
					if (!dr.IsNull("RetailPrice1"))
					{
						anEntity.RetailPrice1 = StringUtils.StringToDecimal(dr["RetailPrice1"].ToString());
					}
					else
					{
						anEntity.RetailPrice1 = 0m;
					}
					if (!dr.IsNull("RetailPrice2"))
					{
						anEntity.RetailPrice2 = StringUtils.StringToDecimal(dr["RetailPrice2"].ToString());
					}
					else
					{
						anEntity.RetailPrice2 = 0m;
					}
					if (!dr.IsNull("RetailPrice3"))
					{
						anEntity.RetailPrice3 = StringUtils.StringToDecimal(dr["RetailPrice3"].ToString());
					}
					else
					{
						anEntity.RetailPrice3 = 0m;
					}
					if (!dr.IsNull("RetailPrice4"))
					{
						anEntity.RetailPrice4 = StringUtils.StringToDecimal(dr["RetailPrice4"].ToString());
					}
					else
					{
						anEntity.RetailPrice4 = 0m;
					}
					if (!dr.IsNull("RetailPrice5"))
					{
						anEntity.RetailPrice5 = StringUtils.StringToDecimal(dr["RetailPrice5"].ToString());
					}
					else
					{
						anEntity.RetailPrice5 = 0m;
					}
					if (!dr.IsNull("Tax1"))
					{
						anEntity.Tax1 = Convert.ToInt32(dr["Tax1"].ToString());
					}
					else
					{
						anEntity.Tax1 = 0;
					}
					if (!dr.IsNull("Tax2"))
					{
						anEntity.Tax2 = Convert.ToInt32(dr["Tax2"].ToString());
					}
					else
					{
						anEntity.Tax2 = 0;
					}
					if (!dr.IsNull("Tax3"))
					{
						anEntity.Tax3 = Convert.ToInt32(dr["Tax3"].ToString());
					}
					else
					{
						anEntity.Tax3 = 0;
					}
					if (!dr.IsNull("Tax4"))
					{
						anEntity.Tax4 = Convert.ToInt32(dr["Tax4"].ToString());
					}
					else
					{
						anEntity.Tax4 = 0;
					}
					if (!dr.IsNull("Tax5"))
					{
						anEntity.Tax5 = Convert.ToInt32(dr["Tax5"].ToString());
					}
					else
					{
						anEntity.Tax5 = 0;
					}
					if (!dr.IsNull("ItemType"))
					{
						anEntity.ItemType = Convert.ToInt32(dr["ItemType"].ToString());
					}
					else
					{
						anEntity.ItemType = 0;
					}
					if (!dr.IsNull("UnitOfSale"))
					{
						anEntity.UnitOfSale = Convert.ToInt32(dr["UnitOfSale"].ToString());
					}
					else
					{
						anEntity.UnitOfSale = 0;
					}
					if (!dr.IsNull("CurrentStock"))
					{
						anEntity.CurrentStock = StringUtils.StringToDecimal(dr["CurrentStock"].ToString());
					}
					else
					{
						anEntity.CurrentStock = 0m;
					}
					if (!dr.IsNull("WarningStock"))
					{
						anEntity.WarningStock = StringUtils.StringToDecimal(dr["WarningStock"].ToString());
					}
					else
					{
						anEntity.WarningStock = 0m;
					}
					if (!dr.IsNull("ReplacementItem"))
					{
						anEntity.ReplacementItem = dr["ReplacementItem"].ToString();
					}
					else
					{
						anEntity.ReplacementItem = "";
					}
					if (!dr.IsNull("ProductionWarehouse"))
					{
						anEntity.ProductionWarehouse = Convert.ToInt32(dr["ProductionWarehouse"].ToString());
					}
					else
					{
						anEntity.ProductionWarehouse = 0;
					}
					if (!dr.IsNull("SaleComission"))
					{
						anEntity.SaleComission = StringUtils.StringToDecimal(dr["SaleComission"].ToString());
					}
					else
					{
						anEntity.SaleComission = 0m;
					}
					if (!dr.IsNull("MaxDiscount"))
					{
						anEntity.MaxDiscount = StringUtils.StringToDecimal(dr["MaxDiscount"].ToString());
					}
					else
					{
						anEntity.MaxDiscount = 0m;
					}
					if (!dr.IsNull("OrdersPrintingOrder"))
					{
						anEntity.OrdersPrintingOrder = Convert.ToInt32(dr["OrdersPrintingOrder"].ToString());
					}
					else
					{
						anEntity.OrdersPrintingOrder = 0;
					}
					if (!dr.IsNull("DocumentsPrintingOrder"))
					{
						anEntity.DocumentsPrintingOrder = Convert.ToInt32(dr["DocumentsPrintingOrder"].ToString());
					}
					else
					{
						anEntity.DocumentsPrintingOrder = 0;
					}
					if (!dr.IsNull("Printer1"))
					{
						anEntity.Printer1 = DbUtil.GetBoolean(this._currentDb.DbType, dr["Printer1"]);
					}
					else
					{
						anEntity.Printer1 = false;
					}
					if (!dr.IsNull("Printer2"))
					{
						anEntity.Printer2 = DbUtil.GetBoolean(this._currentDb.DbType, dr["Printer2"]);
					}
					else
					{
						anEntity.Printer2 = false;
					}
					if (!dr.IsNull("Printer3"))
					{
						anEntity.Printer3 = DbUtil.GetBoolean(this._currentDb.DbType, dr["Printer3"]);
					}
					else
					{
						anEntity.Printer3 = false;
					}
					if (!dr.IsNull("Printer4"))
					{
						anEntity.Printer4 = DbUtil.GetBoolean(this._currentDb.DbType, dr["Printer4"]);
					}
					else
					{
						anEntity.Printer4 = false;
					}
					if (!dr.IsNull("Printer5"))
					{
						anEntity.Printer5 = DbUtil.GetBoolean(this._currentDb.DbType, dr["Printer5"]);
					}
					else
					{
						anEntity.Printer5 = false;
					}
					if (!dr.IsNull("Printer6"))
					{
						anEntity.Printer6 = DbUtil.GetBoolean(this._currentDb.DbType, dr["Printer6"]);
					}
					else
					{
						anEntity.Printer6 = false;
					}
					if (!dr.IsNull("Printer7"))
					{
						anEntity.Printer7 = DbUtil.GetBoolean(this._currentDb.DbType, dr["Printer7"]);
					}
					else
					{
						anEntity.Printer7 = false;
					}
					if (!dr.IsNull("Printer8"))
					{
						anEntity.Printer8 = DbUtil.GetBoolean(this._currentDb.DbType, dr["Printer8"]);
					}
					else
					{
						anEntity.Printer8 = false;
					}
					if (!dr.IsNull("Printer9"))
					{
						anEntity.Printer9 = DbUtil.GetBoolean(this._currentDb.DbType, dr["Printer9"]);
					}
					else
					{
						anEntity.Printer9 = false;
					}
					if (!dr.IsNull("Printer10"))
					{
						anEntity.Printer10 = DbUtil.GetBoolean(this._currentDb.DbType, dr["Printer10"]);
					}
					else
					{
						anEntity.Printer10 = false;
					}
					if (!dr.IsNull("Printer11"))
					{
						anEntity.Printer11 = DbUtil.GetBoolean(this._currentDb.DbType, dr["Printer11"]);
					}
					else
					{
						anEntity.Printer11 = false;
					}
					if (!dr.IsNull("Printer12"))
					{
						anEntity.Printer12 = DbUtil.GetBoolean(this._currentDb.DbType, dr["Printer12"]);
					}
					else
					{
						anEntity.Printer12 = false;
					}
					if (!dr.IsNull("Printer13"))
					{
						anEntity.Printer13 = DbUtil.GetBoolean(this._currentDb.DbType, dr["Printer13"]);
					}
					else
					{
						anEntity.Printer13 = false;
					}
					if (!dr.IsNull("Printer14"))
					{
						anEntity.Printer14 = DbUtil.GetBoolean(this._currentDb.DbType, dr["Printer14"]);
					}
					else
					{
						anEntity.Printer14 = false;
					}
					if (!dr.IsNull("Printer15"))
					{
						anEntity.Printer15 = DbUtil.GetBoolean(this._currentDb.DbType, dr["Printer15"]);
					}
					else
					{
						anEntity.Printer15 = false;
					}
					if (!dr.IsNull("Printer16"))
					{
						anEntity.Printer16 = DbUtil.GetBoolean(this._currentDb.DbType, dr["Printer16"]);
					}
					else
					{
						anEntity.Printer16 = false;
					}
					if (!dr.IsNull("Printer17"))
					{
						anEntity.Printer17 = DbUtil.GetBoolean(this._currentDb.DbType, dr["Printer17"]);
					}
					else
					{
						anEntity.Printer17 = false;
					}
					if (!dr.IsNull("Printer18"))
					{
						anEntity.Printer18 = DbUtil.GetBoolean(this._currentDb.DbType, dr["Printer18"]);
					}
					else
					{
						anEntity.Printer18 = false;
					}
					if (!dr.IsNull("Printer19"))
					{
						anEntity.Printer19 = DbUtil.GetBoolean(this._currentDb.DbType, dr["Printer19"]);
					}
					else
					{
						anEntity.Printer19 = false;
					}
					if (!dr.IsNull("Printer20"))
					{
						anEntity.Printer20 = DbUtil.GetBoolean(this._currentDb.DbType, dr["Printer20"]);
					}
					else
					{
						anEntity.Printer20 = false;
                    }
                    if (!dr.IsNull("Remote1"))
                    {
                        anEntity.Remote1 = Convert.ToInt32(dr["Remote1"].ToString());
                    }
                    else
                    {
                        anEntity.Remote1 = 0;
                    }
                    if (!dr.IsNull("Remote2"))
                    {
                        anEntity.Remote2 = Convert.ToInt32(dr["Remote2"].ToString());
                    }
                    else
                    {
                        anEntity.Remote2 = 0;
                    }
                    if (!dr.IsNull("Remote3"))
                    {
                        anEntity.Remote3 = Convert.ToInt32(dr["Remote3"].ToString());
                    }
                    else
                    {
                        anEntity.Remote3 = 0;
                    }
                    if (!dr.IsNull("Remote4"))
                    {
                        anEntity.Remote4 = Convert.ToInt32(dr["Remote4"].ToString());
                    }
                    else
                    {
                        anEntity.Remote4 = 0;
                    }
                    if (!dr.IsNull("Remote5"))
                    {
                        anEntity.Remote5 = Convert.ToInt32(dr["Remote5"].ToString());
                    }
                    else
                    {
                        anEntity.Remote5 = 0;
                    }
					if (!dr.IsNull("StockControl"))
					{
						anEntity.StockControl = DbUtil.GetBoolean(this._currentDb.DbType, dr["StockControl"]);
					}
					else
					{
						anEntity.StockControl = false;
					}
					if (!dr.IsNull("ReplacementReports"))
					{
						anEntity.ReplacementReportsIncluded = DbUtil.GetBoolean(this._currentDb.DbType, dr["ReplacementReports"]);
					}
					else
					{
						anEntity.ReplacementReportsIncluded = false;
					}
					if (!dr.IsNull("Calories"))
					{
						anEntity.Calories = StringUtils.StringToDecimal(dr["Calories"].ToString());
					}
					else
					{
						anEntity.Calories = 0m;
					}
					if (!dr.IsNull("Proteins"))
					{
						anEntity.Proteins = StringUtils.StringToDecimal(dr["Proteins"].ToString());
					}
					else
					{
						anEntity.Proteins = 0m;
					}
					if (!dr.IsNull("Fats"))
					{
						anEntity.Fats = StringUtils.StringToDecimal(dr["Fats"].ToString());
					}
					else
					{
						anEntity.Fats = 0m;
					}
					if (!dr.IsNull("CarbonHydrates"))
					{
						anEntity.CarbonHydrates = StringUtils.StringToDecimal(dr["CarbonHydrates"].ToString());
					}
					else
					{
						anEntity.CarbonHydrates = 0m;
					}
					if (!dr.IsNull("Image"))
					{
						anEntity.Image = dr["Image"].ToString();
					}
					else
					{
						anEntity.Image = "";
					}
					if (!dr.IsNull("Video"))
					{
						anEntity.Video = dr["Video"].ToString();
					}
					else
					{
						anEntity.Video = "";
					}
					if (!dr.IsNull("ExtraDescription"))
					{
						anEntity.ExtraDescription = dr["ExtraDescription"].ToString();
					}
					else
					{
						anEntity.ExtraDescription = "";
					}
					if (!dr.IsNull("RequiresQuantity"))
					{
						anEntity.RequiresQuantity = DbUtil.GetBoolean(this._currentDb.DbType, dr["RequiresQuantity"]);
					}
					else
					{
						anEntity.RequiresQuantity = false;
					}
					if (!dr.IsNull("QuantityFromBalance"))
					{
						anEntity.QuantityFromBalance = DbUtil.GetBoolean(this._currentDb.DbType, dr["QuantityFromBalance"]);
					}
					else
					{
						anEntity.QuantityFromBalance = false;
					}
					if (!dr.IsNull("BarcodeType"))
					{
						anEntity.BarcodeType = Convert.ToInt32(dr["BarcodeType"].ToString());
					}
					else
					{
						anEntity.BarcodeType = 0;
					}
					if (!dr.IsNull("ServiceTxAuto"))
					{
						anEntity.ServiceTxAuto = DbUtil.GetBoolean(this._currentDb.DbType, dr["ServiceTxAuto"]);
					}
					else
					{
						anEntity.ServiceTxAuto = false;
					}
					if (!dr.IsNull("GroupOnOrders"))
					{
						anEntity.GroupOnOrders = DbUtil.GetBoolean(this._currentDb.DbType, dr["GroupOnOrders"]);
					}
					else
					{
						anEntity.GroupOnOrders = false;
					}
					if (!dr.IsNull("PurchasePrice"))
					{
						anEntity.PurchasePrice = StringUtils.StringToDecimal(dr["PurchasePrice"].ToString());
					}
					else
					{
						anEntity.PurchasePrice = 0m;
					}
					if (!dr.IsNull("LocalPrinting"))
					{
						anEntity.LocalPrinting = DbUtil.GetBoolean(this._currentDb.DbType, dr["LocalPrinting"]);
					}
					else
					{
						anEntity.LocalPrinting = false;
					}
					if (!dr.IsNull("GroupOnKitchen"))
					{
						anEntity.GroupOnKitchen = DbUtil.GetBoolean(this._currentDb.DbType, dr["GroupOnKitchen"]);
					}
					else
					{
						anEntity.GroupOnKitchen = false;
					}
					if (!dr.IsNull("AskingPrice"))
					{
						anEntity.AskingPrice = DbUtil.GetBoolean(this._currentDb.DbType, dr["AskingPrice"]);
					}
					else
					{
						anEntity.AskingPrice = false;
					}
					if (!dr.IsNull("NotMinConsumption"))
					{
						anEntity.NotMinConsumption = DbUtil.GetBoolean(this._currentDb.DbType, dr["NotMinConsumption"]);
					}
					else
					{
						anEntity.NotMinConsumption = false;
					}
					// As above, a null PreparationTime leaves ItemBE's starting value.
					if (!dr.IsNull("PreparationTime"))
					{
						anEntity.PreparationTime = StringUtils.StringToDecimal(dr["PreparationTime"].ToString());
					}
					// No ComplementTypeHolder is set, since group links carry no type in this
					// query.
					lista.Add(anEntity);
				}
				return lista;
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				return null;
			}
		}


		/// <summary>
		/// Deletes the link of the given type (a plain complement when none is given). Returns true
		/// whenever the command runs, even if no row matched. Failures are logged and rethrown
		/// rather than returning false.
		/// </summary>
		public bool Delete(ItemComplementBE itemComplement, ComplementType complementType = ComplementType.Normal)
		{
			DbParameter[] parameters = new DbParameter[3];
			string sql = @"delete from itemscomplements
          				Where ItemKeyId = @p_keyId and ComplementKeyId = @p_complementKeyId and ComplementType = @p_complementType;";
	
			try
			{
				// A null itemComplement throws inside the try, so it is logged and rethrown like a
				// database error.
				parameters[0] = this._currentDb.CreateParameter("@p_keyId", itemComplement.ItemKeyId);
				parameters[1] = this._currentDb.CreateParameter("@p_complementKeyId", itemComplement.ComplementKeyId);
				// The type is the one given, not itemComplement.ComplementType, so only rows of that
				// type are deleted whatever the entity holds.
				parameters[2] = this._currentDb.CreateParameter("@p_complementType", (int)complementType);
				this._currentDb.ExecuteCommand(sql, parameters);
				return true;
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				throw ex;
			}
		}

		/// <summary>
		/// The items that may still be added as complements of the item: those sold (not
		/// discontinued), other than the item itself and not yet linked to it as complements; null
		/// when they cannot be read.
		/// </summary>
		public List<ItemBE> GetAvailableItemComplements(ItemBE item)
		{
			// Reads the item's Normal links, then filters the item list down to items that are not
			// discontinued, are not the item itself, and are not yet linked. Any failure,
			// including a null item, is logged and gives null.
			try
			{
				// Keys are compared exactly through the HashSet's default comparer, unlike
				// Get(itemKeyId, complementKeyId), which ignores case. Only Normal links count as
				// already taken.
				var linked = new HashSet<string>(GetAll(item.KeyId, ComplementType.Normal).Select(x => x.ComplementKeyId));
				// The cached list is used when loaded; otherwise items are read through
				// ItemProvider on the same connection. For example, item "P1" linked to "C1", with
				// items P1, C1, C2 (discontinued) and C3, gives just C3.
				return (GlobalVars.GlobalListItemBE ?? new ItemProvider(_currentDb).GetAll())
					.Where(x => !x.Discontinued && x.KeyId != item.KeyId && !linked.Contains(x.KeyId)).ToList();
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				return null;
			}
		}

		/// <summary>
		/// The available complements (see GetAvailableItemComplements) of one item group.
		/// </summary>
		public List<ItemBE> GetAvailableItemComplementsFromGroup(ItemBE item, ItemGroupBE group)
		{
			// Narrows the available list to items whose GroupId equals group.Id. A null group
			// throws outside any try, while a null from GetAvailableItemComplements is passed on
			// as null.
			return GetAvailableItemComplements(item)?.Where(x => x.GroupId == group.Id).ToList();
		}

		/// <summary>
		/// The other items that have complements configured, whose list can be copied to the item;
		/// null when they cannot be read.
		/// </summary>
		public List<ItemBE> GetAvailableConfiguredItemComplements(ItemBE item)
		{
			try
			{
				// GetAll() reads every link; the Normal filter is applied in memory, and each
				// link's item key marks that item as configured.
				var configured = new HashSet<string>(GetAll().Where(x => x.ComplementType == ComplementType.Normal).Select(x => x.ItemKeyId));
				// Discontinued items are not excluded here. For example, if only "P2" and "P3"
				// have Normal links, asking for "P2" gives just P3.
				return (GlobalVars.GlobalListItemBE ?? new ItemProvider(_currentDb).GetAll())
					.Where(x => x.KeyId != item.KeyId && configured.Contains(x.KeyId)).ToList();
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				return null;
			}
		}

		/// <summary>
		/// Gives the target item the complements of the source item that it does not have yet.
		/// </summary>
		public void ItemComplementCopy(string fromKeyId, string toKeyId)
		{
			var existing = new HashSet<string>(GetAll(toKeyId, ComplementType.Normal).Select(x => x.ComplementKeyId));
			// Skips links that would point the target at itself and complements it already has.
			// For example, with source complements A, B and T, where the target T already has B,
			// only A is copied.
			foreach (var complement in GetAll(fromKeyId, ComplementType.Normal).Where(x => x.ComplementKeyId != toKeyId && !existing.Contains(x.ComplementKeyId)))
			{
				// The entity read for the source is reused, so its Quantity and CalculationType
				// carry over to the new link.
				complement.ItemKeyId = toKeyId;
				// Each Save inserts the link and rewrites its calculation type. An exception from
				// Save stops the loop and is passed to the caller.
				Save(complement);
				// The cached link list is updated only when it is loaded, so memory matches what
				// was just saved.
				GlobalVars.GlobalListItemsComplements?.Add(complement);
			}
		}

		/// <summary>
		/// Removes every link of the given type that names this item as the complement, whichever
		/// item owns the link. It returns ExecuteCommand's result, and nothing here catches a
		/// failure.
		/// </summary>
		public int DeleteAllWhereComplement(string complementKeyId, ComplementType complementType)
		{
			// The links where the item is the complement (the other side of a two-way link).
			return this._currentDb.ExecuteCommand("delete from itemscomplements Where ComplementKeyId = @p_keyId and ComplementType = @p_complementType;",
				new DbParameter[] { this._currentDb.CreateParameter("@p_keyId", complementKeyId), this._currentDb.CreateParameter("@p_complementType", (int)complementType) });
		}

		/// <summary>
		/// Removes all of the item's links of one type, leaving its links of other types in place.
		/// Failures are logged and rethrown.
		/// </summary>
		public int DeleteAll(string ItemKeyId, ComplementType complementType)
		{
			DbParameter[] parameters = new DbParameter[2];
			string sql = @"delete from itemscomplements
          				Where ItemKeyId = @p_keyId and ComplementType = @p_complementType;";

			try
			{
				parameters[0] = this._currentDb.CreateParameter("@p_keyId", ItemKeyId);
				parameters[1] = this._currentDb.CreateParameter("@p_complementType", (int)complementType);
				// The value comes straight from ExecuteCommand, so callers get what that method
				// reports for the delete.
				return this._currentDb.ExecuteCommand(sql, parameters);
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				throw ex;
			}
		}

		/// <summary>
		/// Inserts one link, then replaces that pair's calculation-type row. It returns true on
		/// success; a failure is logged and rethrown, so false is never returned.
		/// </summary>
		public bool Save(ItemComplementBE itemComplement)
		{
			DbParameter[] parameters = new DbParameter[4];
			string sql = @"insert into itemscomplements
					          (
					ItemKeyId, ComplementKeyId, ComplementType, Quantity
					          )
					          values
					          (
					@p_ItemKeyId, @p_ComplementKeyId, @p_complementType, @p_quantity
					          )";
			try
			{
				parameters[0] = this._currentDb.CreateParameter("@p_ItemKeyId", itemComplement.ItemKeyId);
				parameters[1] = this._currentDb.CreateParameter("@p_ComplementKeyId", itemComplement.ComplementKeyId);
				// Unlike Delete, the type stored comes from the entity itself.
				parameters[2] = this._currentDb.CreateParameter("@p_complementType", (int)itemComplement.ComplementType);
				parameters[3] = this._currentDb.CreateParameter("@p_quantity", itemComplement.Quantity);
				// The link is inserted before the calculation type is written, so a failed insert
				// leaves the pair's existing calculation-type row untouched.
				this._currentDb.ExecuteCommand(sql, parameters);
				// Deleting and then inserting in one command leaves a single calculation-type row
				// per item and complement, which the ToDictionary in GetAll(string, ...) relies
				// on. The parameters are named, and each name is used by both statements.
				this._currentDb.ExecuteCommand("delete from ItemsComplementsCalculationTypes where ItemKeyId = @p_ItemKeyId and ComplementKeyId = @p_ComplementKeyId; insert into ItemsComplementsCalculationTypes (ItemKeyId, ComplementKeyId, CalculationType) values (@p_ItemKeyId, @p_ComplementKeyId, @p_calculationType);",
					this._currentDb.CreateParameter("@p_calculationType", (int)itemComplement.CalculationType), this._currentDb.CreateParameter("@p_ItemKeyId", itemComplement.ItemKeyId), this._currentDb.CreateParameter("@p_ComplementKeyId", itemComplement.ComplementKeyId));
				return true;
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				throw ex;
			}
		}
	}
}
