/*
 * Maps rows of the PriceTableItems table to PriceTableItem objects and back, through parameterized
 * SQL run on a DbUniversal chosen at construction. Each keyed statement takes its parameters from
 * GetParameters. Lookups, updates and single deletes share one four-column where clause, while the
 * table-wide read and delete filter on PriceLineId alone. GetFromDataRow turns each result row
 * into a model. SaveAllFromPriceTable rewrites a whole table's lines: it deletes every row for the
 * table's Id, copies table-level settings onto each line and inserts the lines one by one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Utils;
using System.Data;
using System.Data.Common;

namespace RalnoRa.Data
{
	/// <summary>
	/// Implements IEntityProvider for price table lines; Get(string) and Fill throw because a line
	/// is identified by a composite key rather than one id.
	/// </summary>
	public class PriceTableItemProvider :  IEntityProvider<PriceTableItem>
	{

		/// <summary>
		/// The database every command runs on; a constructor sets it and nothing replaces it
		/// afterwards.
		/// </summary>
		private DbUniversal _currentDb;

		string _insertString = @"
            insert into PriceTableItems (
                PriceLineId, ItemKeyId, ItemAttributeCode, ItemType, PercentageReference, DiscountPercentage1, DiscountPercentage2, DiscountPercentage3,
                NetPrice, TaxIncludedPrice, IsTaxIncludedPrice
            )
            values
            (
                @p_priceLineId, @p_itemKeyId, @p_itemAttributeCode, @p_itemType, @p_percentageReference, @p_discountPercentage1, @p_discountPercentage2,
                @p_discountPercentage3, @p_netPrice, @p_taxIncludedPrice, @p_isTaxIncludedPrice
            )
        ";

		/// <summary>
		/// Sets only the non-key columns and has no filter of its own, so it always runs with
		/// _whereString appended and the key values in the parameters pick the row.
		/// </summary>
		string _updateString = @"
            update PriceTableItems
                set
                    PercentageReference = @p_percentageReference,
                    DiscountPercentage1 = @p_discountPercentage1,
                    DiscountPercentage2 = @p_discountPercentage2,
                    DiscountPercentage3 = @p_discountPercentage3,
                    NetPrice = @p_netPrice,
                    TaxIncludedPrice = @p_taxIncludedPrice,
                    IsTaxIncludedPrice = @p_isTaxIncludedPrice
        ";

		/// <summary>
		/// With no filter this would remove every line of every table, so Delete and
		/// DeleteAllFromPriceTable each append a where clause.
		/// </summary>
		string _deleteString = @"
            delete from PriceTableItems
        ";

		string _selectString = @"
            select
                PriceLineId, ItemKeyId, ItemAttributeCode, ItemType, PercentageReference, DiscountPercentage1, DiscountPercentage2, DiscountPercentage3,
                NetPrice, TaxIncludedPrice, IsTaxIncludedPrice
                from PriceTableItems
        ";

		/// <summary>
		/// A line is identified by these four columns together, so Get, Update and Delete need all
		/// four set on the model they receive.
		/// </summary>
		string _whereString = @"
                where
                    PriceLineId = @p_priceLineId and
                    ItemKeyId = @p_itemKeyId and
                    ItemAttributeCode = @p_itemAttributeCode and
                    ItemType = @p_itemType
        ";
		
		/// <summary>
		/// Constructor PriceTableItemProvider.
		/// </summary>
		public PriceTableItemProvider()
		{
			this._currentDb = Db.CurrentDatabase;
		}

		public PriceTableItemProvider(DbUniversal context)
		{
			this._currentDb = context;
		}

		DbParameter[] GetParameters(PriceTableItem model)
		{
			// One array covering every column serves insert, update, select and delete. A null or
			// empty ItemAttributeCode is sent as an empty string, because a SQL comparison with
			// NULL never matches and the where clause would find no row.
			DbParameter[] parameters = {
												_currentDb.CreateParameter("@p_priceLineId",model.PriceLineId),
												_currentDb.CreateParameter("@p_itemKeyId",model.ItemKeyId),
												_currentDb.CreateParameter("@p_itemAttributeCode",!string.IsNullOrEmpty(model.ItemAttributeCode) ? model.ItemAttributeCode :  string.Empty),
												_currentDb.CreateParameter("@p_itemType",model.ItemType),
												_currentDb.CreateParameter("@p_percentageReference",model.PercentageReference),
												_currentDb.CreateParameter("@p_discountPercentage1",model.Discounts.Percentage1),
												_currentDb.CreateParameter("@p_discountPercentage2",model.Discounts.Percentage2),
												_currentDb.CreateParameter("@p_discountPercentage3",model.Discounts.Percentage3),
												_currentDb.CreateParameter("@p_netPrice",model.Prices.NetPrice),
												_currentDb.CreateParameter("@p_taxIncludedPrice",model.Prices.TaxIncludedPrice),
												_currentDb.CreateParameter("@p_isTaxIncludedPrice",model.IsTaxIncludedPrice),
										   };
			return parameters;
		}

		PriceTableItem GetFromDataRow(DataRow dr)
		{
			PriceTableItem model = null;
			if (dr != null)
			{
				model = new PriceTableItem();
				// Key columns go through ToString before conversion, so a DBNull there throws
				// instead of defaulting; ItemType is read as a small integer and cast to
				// PriceTableItemType.
				model.PriceLineId = Convert.ToInt32(dr["PriceLineId"].ToString());                
				model.ItemKeyId = dr["ItemKeyId"].ToString();
                model.ItemAttributeCode = dr["ItemAttributeCode"].ToString();
				model.ItemType = (PriceTableItemType)Convert.ToInt16(dr["ItemType"].ToString());
                model.IsTaxIncludedPrice = DbUtil.GetBoolean(dr["IsTaxIncludedPrice"]);
                
                // Decimal columns are read with StringToDecimalIgnoreErrors and 0 as the second
                // argument, unlike the key columns above.
                model.PercentageReference = StringUtils.StringToDecimalIgnoreErrors(dr["PercentageReference"], 0);
                model.Discounts = new CommonStructures.DiscountPercentage()
                {
                    Percentage1 = StringUtils.StringToDecimalIgnoreErrors(dr["DiscountPercentage1"], 0),
                    Percentage2 = StringUtils.StringToDecimalIgnoreErrors(dr["DiscountPercentage2"], 0),
                    Percentage3 = StringUtils.StringToDecimalIgnoreErrors(dr["DiscountPercentage3"], 0),
                };

                model.Prices = new CommonStructures.Price()
                {
                    NetPrice = StringUtils.StringToDecimalIgnoreErrors(dr["NetPrice"], 0),
                    TaxIncludedPrice = StringUtils.StringToDecimalIgnoreErrors(dr["TaxIncludedPrice"], 0),
                };
			}
			return model;
		}

		/// <summary>
		/// Insert and Update log any failure and rethrow it, so Save reaching its true result only
		/// means no exception occurred.
		/// </summary>
		private void Insert(PriceTableItem model)
		{
			DbParameter[] parameters = GetParameters(model);
			try
			{
				_currentDb.ExecuteCommand(this._insertString,parameters);
				
			}
			catch (Exception exception)
			{
				Log.Write(exception);
				throw;
			}
		}

		private void Update(PriceTableItem model)
		{
			DbParameter[] parameters = GetParameters(model);
			try
			{
				_currentDb.ExecuteCommand(this._updateString + this._whereString,parameters);
				
			}
			catch (Exception exception)
			{
				Log.Write(exception);
				throw;
			}
		}

		public PriceTableItem Get(int priceLineId, string itemKeyId,PriceTableItemType itemType)
		{
			// Builds a key-only model; the attribute code is not set here, so the lookup uses
			// whatever the new model holds, sent as an empty string when null or empty.
			return Get(new PriceTableItem() { PriceLineId = priceLineId, ItemKeyId = itemKeyId, ItemType = itemType });
		}

		public PriceTableItem Get(PriceTableItem model)
		{
			DbParameter[] parameters = GetParameters(model);
			try
			{
				// The row from GetDataRow goes straight to GetFromDataRow, which returns null when
				// that row is null.
				return GetFromDataRow(_currentDb.GetDataRow(this._selectString + this._whereString, parameters));				
			}
			catch (Exception exception)
			{
				Log.Write(exception);
				throw;
			}						
		}

        //concatena I ou G,id e ATTRIBUTECODE(se existir)
        public Dictionary<string, PriceTableItem> GetAllFromPriceTable(int priceLineId)
		{
            DbParameter[] parameters = { _currentDb.CreateParameter("@p_priceLineId", priceLineId), };

            string whereString = " where PriceLineId = @p_priceLineId ";

            // Keys compare case-insensitively, so "IABC" and "iabc" are the same entry; Add throws
            // on a repeated key, and that exception is logged and rethrown like a database
            // failure.
            Dictionary<string, PriceTableItem> list = new Dictionary<string, PriceTableItem>(StringComparer.InvariantCultureIgnoreCase);
			PriceTableItem model = null;
			
			try
			{
				DataTable dt = _currentDb.GetDataTable(this._selectString + whereString, parameters);
				
				for (int i = 0; i < dt.Rows.Count; i++)
				{
					model = GetFromDataRow(dt.Rows[i]);

                    if (model.ItemType == PriceTableItemType.Item)
                        list.Add("I" + model.UniqueKeyHolder, model);
                    else
                        list.Add("G" + model.UniqueKeyHolder, model);
				}
			}
			catch (Exception exception)
			{
				Log.Write(exception);
                throw;
			}
			return list;
		}


		/// <summary>
		/// Unlike Save, the delete methods catch failures, log them and report them as false.
		/// </summary>
		public bool Delete(PriceTableItem Entity)
		{
			DbParameter[] parameters = GetParameters(Entity);
			try
			{
				_currentDb.ExecuteCommand(this._deleteString + this._whereString, parameters);
				return true;
			}
			catch (Exception exception)
			{
				Log.Write(exception);
			}
			return false;
		}

        public bool DeleteAllFromPriceTable(int priceLineId)
        {
            DbParameter[] parameters = { _currentDb.CreateParameter("@p_priceLineId", priceLineId), };
            try
            {
                _currentDb.ExecuteCommand(this._deleteString + " where PriceLineId = @p_priceLineId ", parameters);
                return true;
            }
            catch (Exception exception)
            {
                Log.Write(exception);
            }
            return false;
        }

        public bool SaveAllFromPriceTable(PriceTable priceTable)
        {
            // A null table or null Items returns true without touching the database.
            if (priceTable != null && priceTable.Items != null)
            {

                // All existing lines are removed first, which is why every line below is saved as
                // new; if the delete fails, nothing is inserted and false is returned.
                if (this.DeleteAllFromPriceTable(priceTable.Id))
                {
                    foreach (KeyValuePair<string,PriceTableItem> itemLine in priceTable.Items)
                    {
                        // The table's settings are written into the caller's own item objects, so
                        // priceTable.Items shows them after the call.
                        itemLine.Value.IsTaxIncludedPrice = priceTable.IsTaxIncludedPrice;

                        // Only relative tables push their three discounts onto each line; other
                        // types leave the lines' discounts as they are.
                        if(priceTable.PriceTableType == Entities.PriceTableType.Relative)
                        {
                            itemLine.Value.Discount1 = priceTable.Discount1;
                            itemLine.Value.Discount2 = priceTable.Discount2;
                            itemLine.Value.Discount3 = priceTable.Discount3;
                        }

                        // Save returns true or throws, so a failed insert leaves this loop through
                        // an exception rather than a false result.
                        this.Save(itemLine.Value, true);                        
                    }
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

		public bool Save(PriceTableItem Entity, bool isNew)
		{
			// The caller picks insert or update; no check is made here whether the row already
			// exists.
			if (isNew){                
				Insert(Entity);
			}else{
				Update(Entity);
			}
			return true;
		}

        /// <summary>
        /// A price table line has no single key: use Get(priceLineId, itemKeyId, itemType).
        /// </summary>
        public PriceTableItem Get(string id)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The lines of every price table.
        /// </summary>
        public System.Collections.Generic.List<PriceTableItem> GetAll()
        {
            System.Collections.Generic.List<PriceTableItem> list = new System.Collections.Generic.List<PriceTableItem>();
            // Reads with no filter and no try/catch, so database errors reach the caller without
            // going through Log.Write; a null table gives an empty list.
            DataTable table = _currentDb.GetDataTable(_selectString);
            if (table != null)
            {
                foreach (DataRow row in table.Rows)
                {
                    list.Add(GetFromDataRow(row));
                }
            }
            return list;
        }

        public void Fill(PriceTableItem Entity)
        {
            // Not supported; every call throws.
            throw new NotSupportedException();
        }
    }
}
