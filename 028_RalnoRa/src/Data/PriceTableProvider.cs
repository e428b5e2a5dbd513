/*
 * Reads and writes rows of the PriceTables table as PriceTable objects, using parameterized SQL on
 * a DbUniversal fixed at construction. GetParameters supplies the parameter set for every keyed
 * statement, and GetFromDataRow builds models from query results. Rows are identified by Id alone,
 * which the insert takes from the model, so callers assign it first, for example with GetNextId.
 * Insert, Update and Get log and rethrow failures, while Delete and GetAll log them and return
 * false or the list built so far.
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
	public class PriceTableProvider : IEntityProvider<PriceTable>
	{

		/// <summary>
		/// The database every command runs on, taken from Db.CurrentDatabase or from the context
		/// passed to the constructor.
		/// </summary>
		private DbUniversal _currentDb;
	
		string _insertString = @"
            insert into PriceTables 
                (Id, PriceTableType, Description, StartDate, EndDate, AbsolutePriceLineId, PercentageReference, DiscountPercentage1, DiscountPercentage2, DiscountPercentage3,IsTaxIncludedPrice)
            values
                (@p_id, @p_priceTableType, @p_description, @p_startDate, @p_endDate, @p_absolutePriceLineId, @p_percentageReference, @p_discountPercentage1, @p_discountPercentage2, @p_discountPercentage3, @p_isTaxIncludedPrice)
        ";

		/// <summary>
		/// Changes every column except Id and always runs with _whereString appended, so the
		/// model's Id selects the row.
		/// </summary>
		string _updateString = @"
            update PriceTables
                set
                    PriceTableType = @p_priceTableType,
                    Description = @p_description,
                    StartDate = @p_startDate,
                    EndDate = @p_endDate,
                    AbsolutePriceLineId = @p_absolutePriceLineId,
                    PercentageReference = @p_percentageReference,
                    DiscountPercentage1 = @p_discountPercentage1,
                    DiscountPercentage2 = @p_discountPercentage2,
                    DiscountPercentage3 = @p_discountPercentage3,
                    IsTaxIncludedPrice = @p_isTaxIncludedPrice
        ";

		string _deleteString = @"
            delete from PriceTables
        ";

		string _selectString = @"
            select
                Id, PriceTableType, Description, StartDate, EndDate, AbsolutePriceLineId, PercentageReference, DiscountPercentage1, DiscountPercentage2, DiscountPercentage3, IsTaxIncludedPrice
            from PriceTables
        ";

		/// <summary>
		/// Filters on Id, the only key; Get, Update and Delete all depend on it.
		/// </summary>
		string _whereString = @"               
            where Id = @p_id
        ";
		
		/// <summary>
		/// Constructor PriceTableProvider.
		/// </summary>
		public PriceTableProvider()
		{
			this._currentDb = Db.CurrentDatabase;
		}

		public PriceTableProvider(DbUniversal context)
		{
			this._currentDb = context;
		}

		DbParameter[] GetParameters(PriceTable model)
		{
			// The full set is built even for Get(int), whose model carries only an Id; the
			// select's where clause uses just @p_id.
			DbParameter[] parameters = {
												_currentDb.CreateParameter("@p_id",model.Id),
												_currentDb.CreateParameter("@p_priceTableType",model.PriceTableType),
												_currentDb.CreateParameter("@p_description",model.Description),
												_currentDb.CreateParameter("@p_startDate",model.StartDate),
												_currentDb.CreateParameter("@p_endDate",model.EndDate),
												_currentDb.CreateParameter("@p_absolutePriceLineId",model.AbsolutePriceLineId),
												_currentDb.CreateParameter("@p_percentageReference",model.PercentageReference),
												_currentDb.CreateParameter("@p_discountPercentage1",model.Discounts.Percentage1),
												_currentDb.CreateParameter("@p_discountPercentage2",model.Discounts.Percentage2),
												_currentDb.CreateParameter("@p_discountPercentage3",model.Discounts.Percentage3),												
												_currentDb.CreateParameter("@p_isTaxIncludedPrice",model.IsTaxIncludedPrice),
										   };
			return parameters;
		}

		PriceTable GetFromDataRow(DataRow dr)
		{
			PriceTable model = null;
			if (dr != null)
			{
				model = new PriceTable();
				// Values go through ToString before conversion (the type and the absolute line, DECIMAL
				// on MariaDB, are converted as read), so a DBNull in any of these columns throws
				// rather than giving a default.
				model.Id = Convert.ToInt32(dr["Id"].ToString());
                model.PriceTableType = (PriceTableType)Convert.ToInt16(dr["priceTableType"]);                                                                
				model.Description = dr["description"].ToString();
				model.StartDate = Convert.ToDateTime(dr["StartDate"].ToString());
                model.EndDate = Convert.ToDateTime(dr["EndDate"].ToString());
                model.AbsolutePriceLineId = Convert.ToInt32(dr["AbsolutePriceLineId"]);
                // The percentage columns use StringUtils.StringToDecimal, not the IgnoreErrors
                // variant used for price table lines.
                model.PercentageReference = StringUtils.StringToDecimal(dr["PercentageReference"]);
                model.Discounts = new CommonStructures.DiscountPercentage()
                {
                    Percentage1 = StringUtils.StringToDecimal(dr["DiscountPercentage1"]),
                    Percentage2 = StringUtils.StringToDecimal(dr["DiscountPercentage2"]),
                    Percentage3 = StringUtils.StringToDecimal(dr["DiscountPercentage3"]),
                };
				model.IsTaxIncludedPrice = DbUtil.GetBoolean(dr["IsTaxIncludedPrice"]);								
			}
			return model;
		}

		private void Insert(PriceTable model)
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

		private void Update(PriceTable model)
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

		public PriceTable Get(int id)
		{
			// Builds a model holding only the Id, which is all the where clause reads.
			return Get(new PriceTable() { Id = id });
		}

		public PriceTable Get(PriceTable model)
		{
			DbParameter[] parameters = GetParameters(model);
			try
			{
				return GetFromDataRow(_currentDb.GetDataRow(this._selectString + this._whereString, parameters));				
			}
			catch (Exception exception)
			{
				Log.Write(exception);
				throw;
			}						
		}

		/// <summary>
		/// Failures are logged and turned into false instead of an exception.
		/// </summary>
		public bool Delete(PriceTable Entity)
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

		/// <summary>
		/// Returns true or throws: Insert and Update rethrow after logging, and no check is made
		/// that the row exists.
		/// </summary>
		public bool Save(PriceTable Entity, bool isNew)
		{
			if (isNew){                
				Insert(Entity);
			}else{
				Update(Entity);
			}
			return true;
		}
        
		public List<PriceTable> GetAll()
		{
			List<PriceTable> list = new List<PriceTable>();
			PriceTable model = null;
			
			// A failure part way through is logged and the rows converted before it are returned,
			// so an empty list can also follow an error.
			try
			{
				DataTable dt = _currentDb.GetDataTable(this._selectString);
				
				for (int i = 0; i < dt.Rows.Count; i++)
				{
					model = GetFromDataRow(dt.Rows[i]);
					list.Add(model);
				}
			}
			catch (Exception exception)
			{
				Log.Write(exception);
			}
			return list;
		}

        public int GetNextId()
        {
            // ifnull turns the max of an empty table into 0. Ids up to 5 are never handed out: an
            // empty table gives 6, a max of 5 gives 6, and a max of 9 gives 10.
            int id = Convert.ToInt32(this._currentDb.ExecuteScalarCommand("select ifnull(max(id),0) from PriceTables"));            
            
            if (id <= 5)
                return 6;

            return id + 1;
        }

        public PriceTable Get(string id)
        {
            int number;
            // A non-numeric id such as "abc" gives null without a query; "12" becomes Get(12).
            return int.TryParse(id, out number) ? Get(number) : null;
        }

        public void Fill(PriceTable Entity)
        {
            // Not supported; every call throws.
            throw new System.NotSupportedException();
        }
    }
}
