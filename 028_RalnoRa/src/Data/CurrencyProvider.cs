/*
 * Reads and writes rows of the XConfigCurrency table as DocumentCurrencyBE objects through a
 * DbUniversal connection fixed at construction. Get maps one row by Id and fills in defaults for
 * missing values, while GetAll maps every row ordered by Id. Save sends the entity to Insert or
 * Update according to the caller's isNew flag. On MySQL, Insert, Update and Delete also pass the
 * entity to ExtendableObjectDataProvider. Each data method writes any exception to Log and
 * rethrows it, so callers still see the failure.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

using RalnoRa.Entities;
using RalnoRa.Utils;
using RalnoRa.Data.Providers;

namespace RalnoRa.Data
{
	/// <summary>
	/// This is an implementation of IEntityProvider<DocumentCurrencyBE>
	/// Database access methods are declared here. Usally there is no need to change this file.
	/// Business logic should be created in corresponding BizObject in Business folder.
	/// </summary>

	public class CurrencyProvider : IEntityProvider<DocumentCurrencyBE> {

		/// <summary>
		/// Connection used by every query in the class; each constructor sets it exactly once.
		/// </summary>
		private DbUniversal _currentDb=null;

		public CurrencyProvider()
		{
			// Takes whatever Db.CurrentDatabase holds at construction; a later reassignment of
			// that property does not reach this instance.
			_currentDb = Db.CurrentDatabase;
		}
		public CurrencyProvider(DbUniversal context)
		{
			// Uses the supplied connection instead of the shared default.
			_currentDb = context;
		}

		#region IEntityProvider<DocumentCurrencyBE> Members

		/// <summary>
		/// Returns null when no row has this Id; otherwise nullable columns are copied only when
		/// present.
		/// </summary>
		public DocumentCurrencyBE Get(int id)
		{
			DocumentCurrencyBE documentCurrency;
			DataRow row=null;
			string cmdText=@" Select 
    Description,
    EuroConvertionRate,
    Symbol,
    SymbolPosition,
    KeyId,
    Date,
    SyncStamp,
    DecimalPlaces,
    DecimalItemPlaces
     From XConfigCurrency
     Where
        Id = @p_id;";
			DbParameter[] p=new DbParameter[1];

			try{

           p[0]= _currentDb.CreateParameter("@p_id",id);
           
				row=_currentDb.GetDataRow(cmdText,p);

				if (row!=null)
				{
					documentCurrency=new DocumentCurrencyBE();

                    // Id comes from the argument because the query does not select the Id column.
                    documentCurrency.Id = id;
					if (!row.IsNull("Description"))
                        documentCurrency.Description = row["Description"].ToString();

					if (!row.IsNull("EuroConvertionRate"))
						documentCurrency.EuroConvertionRate = StringUtils.StringToDecimal(row["EuroConvertionRate"].ToString());

					if (!row.IsNull("Symbol")) 
						documentCurrency.Symbol = row["Symbol"].ToString();

					if (!row.IsNull("SymbolPosition"))
						documentCurrency.SymbolPosition = Convert.ToInt32(row["SymbolPosition"].ToString());

					if (!row.IsNull("KeyId"))
						documentCurrency.KeyId = row["KeyId"].ToString();

					if (!row.IsNull("Date"))
						documentCurrency.Date = Convert.ToDateTime(row["Date"].ToString());

					// A null SyncStamp is replaced with the current local time, so the returned
					// entity always carries a stamp.
					if (!row.IsNull("SyncStamp"))
						documentCurrency.SyncStamp = Convert.ToDateTime(row["SyncStamp"].ToString());
					else
						documentCurrency.SyncStamp = DateTime.Now;

					// Null decimal counts fall back to 2. For example, a row with DecimalPlaces
					// null and DecimalItemPlaces 4 yields 2 and 4.
					if (!row.IsNull("DecimalPlaces"))
						documentCurrency.DecimalPlaces = Convert.ToInt32(row["DecimalPlaces"].ToString());
					else
						documentCurrency.DecimalPlaces = 2;

					if (!row.IsNull("DecimalItemPlaces"))
						documentCurrency.DecimalItemPlaces = Convert.ToInt32(row["DecimalItemPlaces"].ToString());
					else
						documentCurrency.DecimalItemPlaces = 2;

					return documentCurrency;
				}
				return null;
			}
			catch(Exception ex){
				Log.Write(ex);
				throw ex;
			}	
		}

        /// <summary>
        /// Removes every row whose KeyId equals the entity's KeyId; no other field of the entity is
        /// read. Returns the value ExecuteCommand gives back.
        /// </summary>
        public int DocumentCurrencyDeleteByKeyId(DocumentCurrencyBE documentCurrency)
        {
            DbParameter[] p = new DbParameter[1];
            string cmdText = @"Delete from XConfigCurrency
                               Where
                                    KeyId = @p_KeyId;";

            int result = 0;
            try
            {
                p[0] = _currentDb.CreateParameter("@p_KeyId", documentCurrency.KeyId);
                result = _currentDb.ExecuteCommand(cmdText, p);

            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }

            return result;
        }

		public List<DocumentCurrencyBE> GetAll()
		{
			try{
				// No IsNull checks here. Null text cells become empty strings through ToString,
				// and a null numeric cell reaches Convert.ToInt32 as an empty string and throws,
				// which is logged and rethrown. SyncStamp is not selected, so it is left unset.
				DataTable dataTable=_currentDb.GetDataTable(@" Select Id, Description, EuroConvertionRate, Symbol, SymbolPosition, KeyId, Date, 
            DecimalPlaces, DecimalPlaces, DecimalItemPlaces From XConfigCurrency order by id;");
				List<DocumentCurrencyBE> documentCurrencyList=new List<DocumentCurrencyBE>();
				if (dataTable!=null)
				{
					DocumentCurrencyBE documentCurrency;
					for (int i=0;i<dataTable.Rows.Count;i++)
					{
						documentCurrency=new DocumentCurrencyBE();
						documentCurrency.Id = Convert.ToInt32(dataTable.Rows[i]["Id"].ToString());
						documentCurrency.Description = dataTable.Rows[i]["Description"].ToString();
						documentCurrency.EuroConvertionRate = StringUtils.StringToDecimal(dataTable.Rows[i]["EuroConvertionRate"].ToString());
						documentCurrency.Symbol = dataTable.Rows[i]["Symbol"].ToString();
						documentCurrency.SymbolPosition = Convert.ToInt32(dataTable.Rows[i]["SymbolPosition"].ToString());
						documentCurrency.KeyId = dataTable.Rows[i]["KeyId"].ToString();
						DateTime date;
						// TryParse leaves Date at its default when the cell is null or unparsable,
						// instead of failing the whole list.
						if (DateTime.TryParse(dataTable.Rows[i]["Date"].ToString(), out date)) documentCurrency.Date = date;
                        documentCurrency.DecimalPlaces = Convert.ToInt32(dataTable.Rows[i]["DecimalPlaces"].ToString());
                        documentCurrency.DecimalItemPlaces = Convert.ToInt32(dataTable.Rows[i]["DecimalItemPlaces"].ToString());
						documentCurrencyList.Add(documentCurrency);
					}
					return documentCurrencyList;
				}
				// Null is returned only when GetDataTable itself returns null; a table with no
				// rows yields an empty list.
				return null;
				
			}
			catch(Exception ex){
				Log.Write(ex);
				throw ex;
			}		
		}

		/// <summary>
		/// Returns true whenever no exception occurs, even if no row had this Id.
		/// </summary>
		public bool Delete(DocumentCurrencyBE Entity)
		{	
			DbParameter[] p=new DbParameter[1];
			string cmdText=@"Delete from XConfigCurrency
    Where
        Id = @p_id;";

			bool result=false;
			try{

               if(_currentDb.DbType==DbTypes.MySQL)
				{
					// On MySQL the entity is also passed to ExtendableObjectDataProvider.Delete,
					// before the currency row itself is deleted.
					ExtendableObjectDataProvider<DocumentCurrencyBE> dp=new ExtendableObjectDataProvider<DocumentCurrencyBE>(_currentDb);
					dp.Delete(Entity);
				}

				  p[0]=_currentDb.CreateParameter("@p_id",Entity.Id);
				
				_currentDb.ExecuteCommand(cmdText,p);
				result = true;
			}
			catch(Exception ex){
				Log.Write(ex);
				throw ex;
			}
			return result;
		}

		/// <summary>
		/// isNew alone decides between Insert and Update; nothing checks whether the Id already
		/// exists. True is returned only after the chosen call completes.
		/// </summary>
		public bool Save(DocumentCurrencyBE Entity, bool isNew) {
			
			try{
				if (isNew) Insert(Entity);
				else Update(Entity);
				return true;
			}
			catch(Exception ex){
				Log.Write(ex);
				throw ex;
			}
		}

		/// <summary>
		/// Inserts entity to the database and
		/// sets primary key value to entity passed as a parameter
		/// </summary>
		/// <param name="documentCurrency">code entity</param>
		private void Insert(DocumentCurrencyBE documentCurrency) {
			
			// The caller supplies Id. The batch then selects Id back by KeyID and writes it onto
			// the entity, so the entity leaves with the stored key.
			DbParameter[] p=new DbParameter[10];
			string cmdText=@"Insert into XConfigCurrency(
    Id,
    Description,
    EuroConvertionRate,
    Symbol,
    SymbolPosition,
    KeyId,
    Date,
    SyncStamp,
    DecimalPlaces,
    DecimalItemPlaces
)values(
    @p_Id,
    @p_description,
    @p_euroConvertionRate,
    @p_symbol,
    @p_symbolPosition,
    @p_keyId,
    @p_date,
    @p_syncStamp,
    @p_decimalPlaces,
    @p_decimalItemPlaces);
Select Id from XConfigCurrency Where KeyID=@p_keyId;";				

			try{
				p[0]= _currentDb.CreateParameter("@p_id",documentCurrency.Id);
				p[1]= _currentDb.CreateParameter("@p_description",documentCurrency.Description);
				p[2]= _currentDb.CreateParameter("@p_euroConvertionRate",documentCurrency.EuroConvertionRate);
				p[3]= _currentDb.CreateParameter("@p_symbol",documentCurrency.Symbol);
				p[4]= _currentDb.CreateParameter("@p_symbolPosition",documentCurrency.SymbolPosition);
				p[5]= _currentDb.CreateParameter("@p_keyId",documentCurrency.KeyId);
				p[6]= _currentDb.CreateParameter("@p_date",documentCurrency.Date);
				// SyncStamp is always the current time; any value on the entity is ignored.
				p[7]= _currentDb.CreateParameter("@p_syncStamp",DateTime.Now);
				p[8]= _currentDb.CreateParameter("@p_decimalPlaces",documentCurrency.DecimalPlaces);
				p[9]= _currentDb.CreateParameter("@p_decimalItemPlaces",documentCurrency.DecimalItemPlaces);

				DataRow row = _currentDb.GetDataRow(cmdText,p);
				
				// If the trailing select returns no row or a null Id, the entity keeps the Id it
				// came in with.
				if (row!=null && !row.IsNull("Id"))
					documentCurrency.Id = Convert.ToInt32(row["Id"].ToString());

				// The MySQL extra save runs after the insert, once Id is settled, and passes isNew
				// as false.
				if (_currentDb.DbType == DbTypes.MySQL)
				{
					ExtendableObjectDataProvider<DocumentCurrencyBE> dp=new ExtendableObjectDataProvider<DocumentCurrencyBE>(_currentDb);
					dp.Save(documentCurrency,false);
				}

			}
			catch(Exception ex){
				Log.Write(ex);
				throw ex;
			}
		}
		/// <summary>
		/// Matches the row by Id and rewrites every other column, KeyId included.
		/// </summary>
		private void Update(DocumentCurrencyBE documentCurrency) {

			DbParameter[] p=new DbParameter[10];
			string cmdText=@"Update XConfigCurrency
    Set
        Description = @p_description,
        EuroConvertionRate = @p_euroConvertionRate,
        Symbol = @p_symbol,
        SymbolPosition = @p_symbolPosition,
        KeyId = @p_keyId,
        Date = @p_date,
        SyncStamp = @p_syncStamp,
        DecimalPlaces = @p_decimalPlaces,
        DecimalItemPlaces = @p_decimalItemPlaces
             Where 
        Id = @p_id;";				
			try{
  
			    p[0]= _currentDb.CreateParameter("@p_id",documentCurrency.Id);
				p[1]= _currentDb.CreateParameter("@p_description",documentCurrency.Description);
				p[2]= _currentDb.CreateParameter("@p_euroConvertionRate",documentCurrency.EuroConvertionRate);
				p[3]= _currentDb.CreateParameter("@p_symbol",documentCurrency.Symbol);
				p[4]= _currentDb.CreateParameter("@p_symbolPosition",documentCurrency.SymbolPosition);
				p[5]= _currentDb.CreateParameter("@p_keyId",documentCurrency.KeyId);
				p[6]= _currentDb.CreateParameter("@p_date",documentCurrency.Date);
				p[7]= _currentDb.CreateParameter("@p_syncStamp",DateTime.Now);
				p[8]= _currentDb.CreateParameter("@p_decimalPlaces",documentCurrency.DecimalPlaces);
				p[9]= _currentDb.CreateParameter("@p_decimalItemPlaces",documentCurrency.DecimalItemPlaces);

				// Here the MySQL extra save runs before the Update statement executes.
				if (_currentDb.DbType == DbTypes.MySQL)
				{
					ExtendableObjectDataProvider<DocumentCurrencyBE> dp=new ExtendableObjectDataProvider<DocumentCurrencyBE>(_currentDb);
					dp.Save(documentCurrency,false);
				}

				_currentDb.ExecuteCommand(cmdText,p);
			}
			catch(Exception ex){
				Log.Write(ex);
				throw ex;
			}

		}

		#endregion

		/// <summary>
		/// Non-numeric text returns null without querying. For example, "12" loads Id 12, while
		/// "abc" or null returns null.
		/// </summary>
		public DocumentCurrencyBE Get(string id)
		{
		    int number;
		    return int.TryParse(id, out number) ? Get(number) : null;
		}

		public void Fill(DocumentCurrencyBE Entity)
		{
		    // Fill is not supported and always throws NotSupportedException.
		    throw new System.NotSupportedException();
		}
	}
}
