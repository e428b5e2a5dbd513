/*
 * Reads and writes delivery and stock rows in a MySQL database for a partial data-access class. It
 * covers current stock and stock movements for one item in the terminal's default warehouse, an
 * inventory check list, and insert, update, delete and select for delivery items, delivery
 * regions, a phone black list and customer addresses. Each method builds its SQL text, binds
 * values as named MySqlParameters where it has any, and passes the text to an execution helper:
 * ExecuteCommand, GetDataRow, GetDataReader or GetDataTable. The stock and inventory readers log
 * failures and return 0 or null, whereas the write and entity-select methods log and then rethrow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MySql.Data.MySqlClient;
using System.Data;
using RalnoRa.Utils;
using RalnoRa.Exceptions;
using static RalnoRa.Utils.IniFile;
using System.Data.Common;
using RalnoRa.Entities;


namespace RalnoRa.Data
{
	public partial class MySqlDA
	{
		#region Metodos
		
		/// <summary>
		/// Returns the available quantity of one item in the default warehouse by reading the first
		/// column of the row GetDataRow yields and converting its text through
		/// StringUtils.StringToDecimal. In SQL, ifnull turns a NULL quantity into 0.
		/// </summary>
		public decimal GetCurrentStock(string itemKeyId)
		{
			string sqlString = 
				@"
						select 
							ifnull(AvailableQuantity,0) 
							from ItemStock 
							where 
								ItemKeyId = @p_itemKeyId and 
								WarehouseId = @p_warehouseId;";
			
			// The warehouse is read from TerminalConfiguration.DefaultWarehouseId on every call,
			// so stock is reported for the configured warehouse only.
			MySqlParameter[] parameters = new MySqlParameter[2]{
				new MySqlParameter("@p_itemKeyId",itemKeyId),
				new MySqlParameter("@p_warehouseId",TerminalConfiguration.DefaultWarehouseId)
				
			};
			
			// Any exception in the lookup or the conversion is logged and turned into 0, so a
			// caller sees the same value for a failure as for zero stock.
			try
			{
			DataRow dr = Db.CurrentDatabase.GetDataRow(sqlString,parameters);
			return StringUtils.StringToDecimal(dr[0].ToString());
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				return 0;
			}

		}

		/// <summary>
		/// Builds a grid of every item with StockControl = 1, with localized column captions and a
		/// count column, and returns null if the query fails.
		/// </summary>
		public DataTable GetInventoryCheckList()
			{
				
				// The backtick-quoted <<...>> aliases are placeholders that are replaced with
				// translated captions below; backticks keep a caption valid as an alias even if it
				// contains spaces. The count column is a literal signed 0, so each row starts with
				// an integer count of zero. Ordering casts KeyId to a number so numeric keys sort
				// by value, for example '2' before '10'. Where the cast yields NULL, the large
				// constant moves the row to the end, and the raw KeyId orders ties.
				string sqlString = @"
				select
					KeyId as `<<KEYID>>`, 
					Barcode as `<<BARCODE>>`, 
					Description as `<<DESCRIPTION>>` , 
					CurrentStock as `<<CURRENTSTOCK>>`, 
					cast(0 as signed) as `<<COUNT>>`
					from Items
					where
						StockControl = 1
					order by
						ifnull(cast(KeyId as signed),9999999999), KeyId";
				// Each Translate call takes a numeric text id, and its caption replaces every
				// occurrence of the matching placeholder, so the five placeholders must stay
				// distinct.
				sqlString = sqlString.Replace("<<KEYID>>",Localization.Language.Translate(20182));
				sqlString = sqlString.Replace("<<BARCODE>>",Localization.Language.Translate(12325));
				sqlString = sqlString.Replace("<<DESCRIPTION>>",Localization.Language.Translate(13017));
				sqlString = sqlString.Replace("<<CURRENTSTOCK>>",Localization.Language.Translate(20183));
				sqlString = sqlString.Replace("<<COUNT>>",Localization.Language.Translate(13567));

				try
				{
					return GetDataTable(sqlString);
				}
				catch (Exception ex)
				{
					Log.Write(ex);
					return null;
				}
					
			}

		/// <summary>
		/// Lists the stock movements of one item in the default warehouse, newest first, each with
		/// a running total. Because outgoing movements come back negative, each total is the net
		/// quantity from the oldest movement up to that one. Returns null if the reader is null or
		/// on any failure.
		/// </summary>
		public List<DocumentBodyBE> GetBodiesStockMovements(string itemKeyId)
		{
			
			// Rows with StockFlow 2 are negated in SQL, and any other flow keeps its sign. The
			// left join keeps movements that have no matching document header, and those rows come
			// back with NULL KeyId, SerieId and Number.
			string sqlString = @"
				select 
					stock.TaxPointDate as CreationDate,
					dh.DocumentKeyId as KeyId,
					dh.SerieId as SerieId,
					dh.Number as Number,
					stock.ItemKeyId as ItemKeyId,
					case when stock.StockFlow = 2 then
						-1 * stock.Quantity
					else
						stock.Quantity
					end as Quantity
				from itemstockorders as stock
				left join documentsheaders dh on
					stock.DocumentGuid = dh.Guid
				where
					itemKeyId = @p_itemKeyId and
					warehouseId = @p_warehouseid
				order by
					stock.TaxPointdate desc;";

			MySqlParameter[] parameters = new MySqlParameter[2]{
				new MySqlParameter("@p_itemKeyId",itemKeyId),
				new MySqlParameter("@p_warehouseid",TerminalConfiguration.DefaultWarehouseId),
				};
			
			// The reader is declared outside the using block so the catch can still reach it after
			// an exception.
			List<DocumentBodyBE> newList = null;
			DocumentBodyBE obj = null;
			decimal total = 0;
			DbDataReader dr = null;
			
			try
			{
				
				using(dr = GetDataReader(sqlString,parameters))
				{
					if (dr != null)
					{
						// The list is created only once a reader exists, so a null reader leaves
						// newList null, and that is what gets returned.
						newList = new List<DocumentBodyBE>();
					
						while(dr.Read())
						{
							obj = new DocumentBodyBE();
							// CreationDate is read without a null check, so every movement row
							// needs a TaxPointDate.
							obj.CreationDate = dr.GetDateTime(dr.GetOrdinal("CreationDate"));
							// The document key is stored here first and extended with serie and
							// number a few lines below. A missing header gives an empty key and a
							// serie and number of zero.
							obj.DocumentTypeShortDescriptionHolder = dr.IsDBNull(dr.GetOrdinal("KeyId")) ? string.Empty : dr.GetString(dr.GetOrdinal("KeyId"));
							obj.SerieId = dr.IsDBNull(dr.GetOrdinal("SerieId")) ? 0 : dr.GetInt32(dr.GetOrdinal("SerieId"));
							obj.Number = dr.IsDBNull(dr.GetOrdinal("Number")) ? 0 : dr.GetInt32(dr.GetOrdinal("Number"));
							obj.Quantity = dr.GetDecimal(dr.GetOrdinal("Quantity"));
							// Builds the display text as key, space, serie, slash, number, for
							// example 'FT 1/25'. A movement with no header becomes ' 0/0'.
							obj.DocumentTypeShortDescriptionHolder = obj.DocumentTypeShortDescriptionHolder + " " + obj.SerieId + "/" + obj.Number;
							
							newList.Add(obj);
						}
						
						// The reader is closed before the totals are computed, because the rest of
						// the method works only on the list.
						if (!dr.IsClosed)
						{
							dr.Close();
						}
					
						// Totals accumulate from the oldest movement, which is last because the
						// query sorts by date descending. The last element seeds the total with
						// its own quantity.
						if (newList.Count > 0)
						{
							total = newList[newList.Count-1].Quantity;
							newList[newList.Count-1].Total = total;
						}
						
						// Walks back toward the newest row, adding each quantity. Example:
						// quantities 5, -2, 10 (newest to oldest) give totals 13, 8, 10. With an
						// empty list or a single element, the start index is negative and the loop
						// does not run.
						for (int i = newList.Count-2; i >= 0 ; i--)
						{
							total += newList[i].Quantity;
							newList[i].Total = total;
						}
					}
				}
				return newList;
			}
			catch (Exception ex)
			{
				// Logs the failure and returns null, so no partial list is handed back.
				Log.Write(ex);
				if (dr != null && !dr.IsClosed)
				{
					dr.Close();
				}
				return null;
			}
		}
		
		
		/// <summary>
		/// Inserts one delivery item row from the entity's ten fields and returns whatever
		/// ExecuteCommand reports. Errors are logged and then rethrown to the caller.
		/// </summary>
		public int DeliveryItemInsert(DeliveryItemBE entity)
		{
		
			MySqlParameter[] parameters = new MySqlParameter[10];
			
			string sqlString = 
				
				"Insert into DeliveryItem(" +
				"   ItemKeyId ," +
				"Description, " +
				"Quantity, " +
				"Price, " +
				"Type, " +
				"Status, " +
				"OrderNumber, " +
				"GroupNumber, " +
				"DeliveryStatusId, " +
				"ProductionOrder " +
				")" +
				"values(" +
				"   @p_ItemKeyId ," +
				"@p_Description, " +
				"@p_Quantity, " +
				"@p_Price, " +
				"@p_Type, " +
				"@p_Status, " +
				"@p_OrderNumber, " +
				"@p_GroupNumber, " +
				"@p_DeliveryStatusId, " +
				"@p_ProductionOrder " +
				");";
			

				
				try
				{
					
					// Parameter names must match the @p_ placeholders in the text. MySql binds
					// parameters by name, so their order in the array does not matter.
					parameters[0] = new MySqlParameter("@p_ItemKeyId",entity.ItemKeyId);
					parameters[1] = new MySqlParameter("@p_Description",entity.Description);
					parameters[2] = new MySqlParameter("@p_Quantity",entity.Quantity);
					parameters[3] = new MySqlParameter("@p_Price",entity.Price);
					parameters[4] = new MySqlParameter("@p_Type",entity.Type);
					parameters[5] = new MySqlParameter("@p_Status",entity.Status);
					parameters[6] = new MySqlParameter("@p_OrderNumber",entity.OrderNumber);
					parameters[7] = new MySqlParameter("@p_GroupNumber",entity.GroupNumber);
					parameters[8] = new MySqlParameter("@p_DeliveryStatusId",entity.DeliveryStatusId);
					parameters[9] = new MySqlParameter("@p_ProductionOrder",entity.ProductionOrder);
					
					
					
					return ExecuteCommand(sqlString,parameters);
					
				}
				catch(Exception ex)
				{
					Log.Write(ex);
					throw ex;
				}
		}

		/// <summary>
		/// Overwrites all ten columns of the rows that match the entity's ItemKeyId, OrderNumber
		/// and DeliveryStatusId. The key columns are set from the same parameters they are filtered
		/// on, so this update never changes them.
		/// </summary>
		public int DeliveryItemUpdate(DeliveryItemBE entity)
		{
			
			
			MySqlParameter[] parameters = new MySqlParameter[10];
			
			string sqlString = 
				
				"Update DeliveryItem set " +
				"   ItemKeyId = @p_ItemKeyId ," +
				"Description = @p_Description, " +
				"Quantity = @p_Quantity, " +
				"Price = @p_Price, " +
				"   Type = @p_Type, " +
				"Status = @p_Status, " +
				"OrderNumber = @p_OrderNumber, " +
				"GroupNumber = @p_GroupNumber, " +
				"DeliveryStatusId = @p_DeliveryStatusId, " +
				"ProductionOrder = @p_ProductionOrder " +
				" Where " +
				"ItemKeyId = @p_ItemKeyId AND " +
				"	OrderNumber = @p_OrderNumber AND " +
				"	DeliveryStatusId = @p_DeliveryStatusId " +
				";";
			
			
				
				try
				{
					
					parameters[0] = new MySqlParameter("@p_ItemKeyId",entity.ItemKeyId);
					parameters[1] = new MySqlParameter("@p_Description",entity.Description);
					parameters[2] = new MySqlParameter("@p_Quantity",entity.Quantity);
					parameters[3] = new MySqlParameter("@p_Price",entity.Price);
					parameters[4] = new MySqlParameter("@p_Type",entity.Type);
					parameters[5] = new MySqlParameter("@p_Status",entity.Status);
					parameters[6] = new MySqlParameter("@p_OrderNumber",entity.OrderNumber);
					parameters[7] = new MySqlParameter("@p_GroupNumber",entity.GroupNumber);
					parameters[8] = new MySqlParameter("@p_DeliveryStatusId",entity.DeliveryStatusId);
					parameters[9] = new MySqlParameter("@p_ProductionOrder",entity.ProductionOrder);
					
					
					return ExecuteCommand(sqlString,parameters);
					
				}
				catch(Exception ex)
				{
					Log.Write(ex);
					throw ex;
				}
			
		}


		/// <summary>
		/// Removes every DeliveryItem row with the entity's ItemKeyId, whatever its order number or
		/// status. The other fields of the entity are ignored.
		/// </summary>
		public int DeliveryItemDelete(DeliveryItemBE entity)
		{
			
			MySqlParameter[] parameters = new MySqlParameter[1];
			
			string sqlString = 
				
				"Delete from DeliveryItem " +
				" Where " +
				"   ItemKeyId = @p_ItemKeyId;";

			
				try
				{
                    // The parameter is created with an explicit string DbType, and its value is
                    // assigned on the next line.
                    parameters[0] = new MySqlParameter("@p_ItemKeyId",System.Data.DbType.String);
                    parameters[0].Value = entity.ItemKeyId;

					return ExecuteCommand(sqlString,parameters);
					
				}
				catch(Exception ex)
				{
					Log.Write(ex);
					throw ex;
				}
		}
		
		/// <summary>
		/// Loads one delivery item by ItemKeyId through GetDataRow and returns null when no row
		/// comes back. A NULL column leaves the matching property at its default.
		/// </summary>
		public DeliveryItemBE DeliveryItemSelect(string entityId)
		{
			
			MySqlParameter[] parameters = new MySqlParameter[1];
			DeliveryItemBE entity;
			DataRow dr;
			
			string sqlString = 
				
				"SELECT " +
				"  ItemKeyId ," +
				"Description, " +
				"Quantity, " +
				"Price, " +
				"Type, " +
				"Status, " +
				"OrderNumber, " +
				"GroupNumber, " +
				"DeliveryStatusId, " +
				"ProductionOrder " +
				" FROM DeliveryItem" +
				" WHERE ItemKeyId = @p_ItemKeyId;";
			
			
				
				try
				{
					
					parameters[0] = new MySqlParameter("@p_ItemKeyId",System.Data.DbType.String);
					parameters[0].Value = entityId;


					dr = GetDataRow(sqlString,parameters);
	
					if (dr != null)
					{
						entity = new DeliveryItemBE();
					
						if (!dr.IsNull("ItemKeyId")) { entity.ItemKeyId = (string)dr["ItemKeyId"].ToString();}
						if (!dr.IsNull("Description")) { entity.Description = (string)dr["Description"].ToString();}
						// Quantity and Price are kept in text form. The four number columns are
						// parsed with Convert.ToInt32, which throws on non-integer text, and that
						// exception reaches the rethrowing catch.
						if (!dr.IsNull("Quantity")) { entity.Quantity = (string)dr["Quantity"].ToString();}
						if (!dr.IsNull("Price")) { entity.Price = (string)dr["Price"].ToString();}
						if (!dr.IsNull("Type")) { entity.Type = (string)dr["Type"].ToString();}
						if (!dr.IsNull("Status")) { entity.Status = (string)dr["Status"].ToString();}
						if (!dr.IsNull("OrderNumber")) { entity.OrderNumber = Convert.ToInt32(dr["OrderNumber"].ToString());}
						if (!dr.IsNull("GroupNumber")) { entity.GroupNumber = Convert.ToInt32(dr["GroupNumber"].ToString());}
						if (!dr.IsNull("DeliveryStatusId")) { entity.DeliveryStatusId = Convert.ToInt32(dr["DeliveryStatusId"].ToString());}
						if (!dr.IsNull("ProductionOrder")) { entity.ProductionOrder = Convert.ToInt32(dr["ProductionOrder"].ToString());}
					
						return entity;
					}
					
					return null;
					
				}
				catch(Exception ex)
				{
					Log.Write(ex);
					throw ex;
				}			
		}
		
		/// <summary>
		/// Lists delivery items, appending strSelect and strWhere to the SQL exactly as given.
		/// strSelect comes right after ProductionOrder, so it must be empty or start with a comma.
		/// strWhere comes right after the table name, so it must carry its own WHERE keyword. Two
		/// empty strings return all rows.
		/// </summary>
		public List<DeliveryItemBE> DeliveryItemSelectAll(string strSelect,string strWhere)
		{
		
			string sqlString = 
				
				"SELECT " +
				"  ItemKeyId ," +
				"Description, " +
				"Quantity, " +
				"Price, " +
				"Type, " +
				"Status, " +
				"OrderNumber, " +
				"GroupNumber, " +
				"DeliveryStatusId, " +
				"ProductionOrder " +
				strSelect + 				" FROM DeliveryItem " +
				strWhere + 				";";
			

				
				try
				{
					
					// This query takes no parameters, so every value in the where text is part of
					// the SQL itself.
					DataTable dataTable =  Db.CurrentDatabase.GetDataTable(sqlString);
			
					// A null table yields null, while a table with no rows yields an empty list.
					if (dataTable != null)
					{
						List<DeliveryItemBE> newList = new List<DeliveryItemBE>();
					
						for (int i = 0; i < dataTable.Rows.Count ; i++)
						{
							DataRow dr = dataTable.Rows[i];
						
							if (dr != null)
							{
									DeliveryItemBE entity = new DeliveryItemBE();
					
								// Only the ten standard columns are mapped, so any extra columns
								// added through strSelect are present in the table but ignored
								// here.
								if (!dr.IsNull("ItemKeyId")) { entity.ItemKeyId = (string)dr["ItemKeyId"].ToString();}
								if (!dr.IsNull("Description")) { entity.Description = (string)dr["Description"].ToString();}
								if (!dr.IsNull("Quantity")) { entity.Quantity = (string)dr["Quantity"].ToString();}
								if (!dr.IsNull("Price")) { entity.Price = (string)dr["Price"].ToString();}
								if (!dr.IsNull("Type")) { entity.Type = (string)dr["Type"].ToString();}
								if (!dr.IsNull("Status")) { entity.Status = (string)dr["Status"].ToString();}
								if (!dr.IsNull("OrderNumber")) { entity.OrderNumber = Convert.ToInt32(dr["OrderNumber"].ToString());}
								if (!dr.IsNull("GroupNumber")) { entity.GroupNumber = Convert.ToInt32(dr["GroupNumber"].ToString());}
								if (!dr.IsNull("DeliveryStatusId")) { entity.DeliveryStatusId = Convert.ToInt32(dr["DeliveryStatusId"].ToString());}
								if (!dr.IsNull("ProductionOrder")) { entity.ProductionOrder = Convert.ToInt32(dr["ProductionOrder"].ToString());}
								
								newList.Add(entity);
						
							}	

						}
						
						return newList;
					
					}
					
					return null;
					
					
				}
				catch(Exception ex)
				{
					Log.Write(ex);
					throw ex;
				}
		}

		/// <summary>
		/// Inserts a delivery region from its description, value and type. Id is not supplied by
		/// this statement.
		/// </summary>
		public int DeliveryRegionInsert(DeliveryRegionBE entity)
		{
		
			MySqlParameter[] parameters = new MySqlParameter[3];
			
			string sqlString = 
				
				"Insert into DeliveryRegion(" +
				"Description, " +
				"Value, " +
				"Type" +
				")" +
				"values(" +
				"@p_Description, " +
				"@p_Value, " +
				"@p_Type" +
				");";
			

				
				try
				{
					
					parameters[0] = new MySqlParameter("@p_Description",entity.Description);
					parameters[1] = new MySqlParameter("@p_Value",entity.Value);
					parameters[2] = new MySqlParameter("@p_Type",entity.Type);
					
					
					
					return ExecuteCommand(sqlString,parameters);
					
				}
				catch(Exception ex)
				{
					Log.Write(ex);
					throw ex;
				}
		}

		/// <summary>
		/// Rewrites the description, value and type of the region whose Id matches. Id itself is
		/// used only as the filter.
		/// </summary>
		public int DeliveryRegionUpdate(DeliveryRegionBE entity)
		{
			
			
			MySqlParameter[] parameters = new MySqlParameter[4];
			
			string sqlString = 
				
				"Update DeliveryRegion set " +
				"Description = @p_Description, " +
				"Value = @p_Value, " +
				"Type = @p_Type" +
				" Where " +
				"Id = @p_Id " +
				";";
			
			
				
				try
				{
					
					parameters[0] = new MySqlParameter("@p_Id",entity.Id);
					parameters[1] = new MySqlParameter("@p_Description",entity.Description);
					parameters[2] = new MySqlParameter("@p_Value",entity.Value);
					parameters[3] = new MySqlParameter("@p_Type",entity.Type);
					
					
					return ExecuteCommand(sqlString,parameters);
					
				}
				catch(Exception ex)
				{
					Log.Write(ex);
					throw ex;
				}
			
		}


		/// <summary>
		/// Deletes the region with the entity's Id; the other fields of the entity are ignored.
		/// </summary>
		public int DeliveryRegionDelete(DeliveryRegionBE entity)
		{
			
			MySqlParameter[] parameters = new MySqlParameter[1];
			
			string sqlString = 
				
				"Delete from DeliveryRegion " +
				" Where " +
				"Id = @p_Id;";
			

				
				try
				{
					
					parameters[0] = new MySqlParameter("@p_Id",entity.Id);

					
					return ExecuteCommand(sqlString,parameters);
					
				}
				catch(Exception ex)
				{
					Log.Write(ex);
					throw ex;
				}
		}
	
		
		/// <summary>
		/// Loads one region by Id, or returns null when GetDataRow gives no row. Value is parsed
		/// through StringUtils.StringToDecimal, and Id and Type through Convert.ToInt32, each going
		/// via its text form.
		/// </summary>
		public DeliveryRegionBE DeliveryRegionSelect(int Id)
		{
			
			MySqlParameter[] parameters = new MySqlParameter[1];
			DeliveryRegionBE entity;
			DataRow dr;
			
			string sqlString = 
				
				"SELECT " +
				"Id, " +
				"Description, " +
				"Value, " +
				"Type" +
				" FROM DeliveryRegion" +
				" WHERE Id = @p_Id;";
			
			
				
				try
				{
					
					parameters[0] = new MySqlParameter("@p_Id",Id);


					dr = GetDataRow(sqlString,parameters);
	
					if (dr != null)
					{
						entity = new DeliveryRegionBE();
					
						if (!dr.IsNull("Id")) { entity.Id = Convert.ToInt32(dr["Id"].ToString());}
						if (!dr.IsNull("Description")) { entity.Description = (string)dr["Description"].ToString();}
						if (!dr.IsNull("Value")) { entity.Value = StringUtils.StringToDecimal(dr["Value"].ToString());}
						if (!dr.IsNull("Type")) { entity.Type = Convert.ToInt32(dr["Type"].ToString());}
					
						return entity;
					}
					
					return null;
					
				}
				catch(Exception ex)
				{
					Log.Write(ex);
					throw ex;
				}			
		}
		
		/// <summary>
		/// Returns every delivery region in whatever order the database supplies, since there is no
		/// ORDER BY. A null table gives null, and an empty table gives an empty list.
		/// </summary>
		public List<DeliveryRegionBE> DeliveryRegionSelectAll()
		{
		
			string sqlString = 
				
				"SELECT " +
				"Id, " +
				"Description, " +
				"Value, " +
				"Type" +
				" FROM DeliveryRegion" +
				";";
			

				
				try
				{
					
					DataTable dataTable =  Db.CurrentDatabase.GetDataTable(sqlString);
			
					if (dataTable != null)
					{
						List<DeliveryRegionBE> newList = new List<DeliveryRegionBE>();
					
						for (int i = 0; i < dataTable.Rows.Count ; i++)
						{
							DataRow dr = dataTable.Rows[i];
						
							if (dr != null)
							{
									DeliveryRegionBE entity = new DeliveryRegionBE();
					
								if (!dr.IsNull("Id")) { entity.Id = Convert.ToInt32(dr["Id"].ToString());}
								if (!dr.IsNull("Description")) { entity.Description = (string)dr["Description"].ToString();}
								if (!dr.IsNull("Value")) { entity.Value = StringUtils.StringToDecimal(dr["Value"].ToString());}
								if (!dr.IsNull("Type")) { entity.Type = Convert.ToInt32(dr["Type"].ToString());}
								newList.Add(entity);
						
							}	

						}
						
						return newList;
					
					}
					
					return null;
					
					
				}
				catch(Exception ex)
				{
					Log.Write(ex);
					throw ex;
				}
		}


	/// <summary>
	/// Adds a phone number and its description to the delivery black list, returning what
	/// ExecuteCommand reports.
	/// </summary>
	public int DeliveryBlackListInsert(DeliveryBlackListBE entity)
	{
	
		MySqlParameter[] parameters = new MySqlParameter[2];
		
		string sqlString = 
			
			"Insert into DeliveryBlackList(" +
			"Phone, " +
			"Description" +
			")" +
			"values(" +
			"@p_Phone, " +
			"@p_Description" +
			");";
		

			
			try
			{
				
				parameters[0] = new MySqlParameter("@p_Phone",entity.Phone);
				parameters[1] = new MySqlParameter("@p_Description",entity.Description);
				
				
				
				return ExecuteCommand(sqlString,parameters);
				
			}
			catch(Exception ex)
			{
				Log.Write(ex);
				throw ex;
			}
	}

	

	/// <summary>
	/// Updates the phone and description of the black-list entry with the entity's Id.
	/// </summary>
	public int DeliveryBlackListUpdate(DeliveryBlackListBE entity)
	{
		
		
		MySqlParameter[] parameters = new MySqlParameter[3];
		
		string sqlString = 
			
			"Update DeliveryBlackList set " +
			"Phone = @p_Phone, " +
			"Description = @p_Description" +
			" Where " +
			"Id = @p_Id " +
			";";
		
		
			
			try
			{
				
				parameters[0] = new MySqlParameter("@p_Id",entity.Id);
				parameters[1] = new MySqlParameter("@p_Phone",entity.Phone);
				parameters[2] = new MySqlParameter("@p_Description",entity.Description);
				
				
				return ExecuteCommand(sqlString,parameters);
				
			}
			catch(Exception ex)
			{
				Log.Write(ex);
				throw ex;
			}
		
	}
	

	
	/// <summary>
	/// Deletes the black-list entry with the entity's Id; phone and description are ignored.
	/// </summary>
	public int DeliveryBlackListDelete(DeliveryBlackListBE entity)
	{
		
		MySqlParameter[] parameters = new MySqlParameter[1];
		
		string sqlString = 
			
			"Delete from DeliveryBlackList " +
			" Where " +
			"Id = @p_Id;";
		

			
			try
			{
				
				parameters[0] = new MySqlParameter("@p_Id",entity.Id);

				
				return ExecuteCommand(sqlString,parameters);
				
			}
			catch(Exception ex)
			{
				Log.Write(ex);
				throw ex;
			}
	}
	

	
	/// <summary>
	/// Lists black-list entries sorted by description. It returns all of them when phoneNumber is
	/// null or empty, and otherwise only rows whose Phone matches exactly.
	/// </summary>
	public List<DeliveryBlackListBE> DeliveryBlackListSelectAll(string phoneNumber)
	{
	
		string whereclause = "";
		if (!string.IsNullOrEmpty(phoneNumber))
		{
			// The phone number is embedded as a quoted literal after MySqlHelper.EscapeString
			// escapes its special characters, because the table query here takes no parameters.
			whereclause = "  WHERE Phone = '" + MySqlHelper.EscapeString(phoneNumber) + "'";
		}
		string sqlString = 
			
			"SELECT " +
			"Id, " +
			"Phone, " +
			"Description" +
			" FROM DeliveryBlackList " +
			whereclause +
			"  ORDER BY Description" +
			";";
		

			
			try
			{
				
				DataTable dataTable =  Db.CurrentDatabase.GetDataTable(sqlString);
		
				if (dataTable != null)
				{
					List<DeliveryBlackListBE> newList = new List<DeliveryBlackListBE>();
				
					for (int i = 0; i < dataTable.Rows.Count ; i++)
					{
						DataRow dr = dataTable.Rows[i];
					
						if (dr != null)
						{
								DeliveryBlackListBE entity = new DeliveryBlackListBE();
				
							if (!dr.IsNull("Id")) { entity.Id = Convert.ToInt32(dr["Id"].ToString());}
							if (!dr.IsNull("Phone")) { entity.Phone = (string)dr["Phone"].ToString();}
							if (!dr.IsNull("Description")) { entity.Description = (string)dr["Description"].ToString();}
							
							newList.Add(entity);
					
						}	

					}
					
					return newList;
				
				}
				
				return null;
				
				
			}
			catch(Exception ex)
			{
				Log.Write(ex);
				throw ex;
			}
	}

		/// <summary>
		/// Inserts an address for a customer key, linked to a delivery region. Nine fields are
		/// bound, and Id is left out.
		/// </summary>
		public int CustomerAddressInsert(CustomerAddressBE entity)
		{
		
			MySqlParameter[] parameters = new MySqlParameter[9];
			
			string sqlString = 
				
				"Insert into CustomerAddress(" +
				"CustomerKeyId, " +
				"Address, " +
				"Number, " +
				"Complement, " +
				"Neighborhood, " +
				"City, " +
				"ZipCode, " +
				"Reference, " +
				"DeliveryRegionId" +
				")" +
				"values(" +
				"@p_CustomerKeyId, " +
				"@p_Address, " +
				"@p_Number, " +
				"@p_Complement, " +
				"@p_Neighborhood, " +
				"@p_City, " +
				"@p_ZipCode, " +
				"@p_Reference, " +
				"@p_DeliveryRegionId" +
				");";
			

				
			try
			{
					
				parameters[0] = new MySqlParameter("@p_CustomerKeyId",entity.CustomerKeyId);
				parameters[1] = new MySqlParameter("@p_Address",entity.Address);
				parameters[2] = new MySqlParameter("@p_Number",entity.Number);
				parameters[3] = new MySqlParameter("@p_Complement",entity.Complement);
				parameters[4] = new MySqlParameter("@p_Neighborhood",entity.Neighborhood);
				parameters[5] = new MySqlParameter("@p_City",entity.City);
				parameters[6] = new MySqlParameter("@p_ZipCode",entity.ZipCode);
				parameters[7] = new MySqlParameter("@p_Reference",entity.Reference);
				parameters[8] = new MySqlParameter("@p_DeliveryRegionId",entity.DeliveryRegionId);
				
					
					
				return ExecuteCommand(sqlString,parameters);
					
			}
			catch(Exception ex)
			{
				Log.Write(ex);
				throw ex;
			}
		}

		/// <summary>
		/// Overwrites all nine data columns of the address whose Id matches, including
		/// CustomerKeyId, so the address can be reassigned to another customer key.
		/// </summary>
		public int CustomerAddressUpdate(CustomerAddressBE entity)
		{
			
			
			MySqlParameter[] parameters = new MySqlParameter[10];
			
			string sqlString = 
				
				"Update CustomerAddress set " +
				"CustomerKeyId = @p_CustomerKeyId, " +
				"Address = @p_Address, " +
				"Number = @p_Number, " +
				"Complement = @p_Complement, " +
				"Neighborhood = @p_Neighborhood, " +
				"City = @p_City, " +
				"ZipCode = @p_ZipCode, " +
				"Reference = @p_Reference, " +
				"DeliveryRegionId = @p_DeliveryRegionId" +
				" Where " +
				"Id = @p_Id " +
				";";
			
			
				
				try
				{
					
					// Id is bound first even though it appears last in the text, because binding
					// is by name.
					parameters[0] = new MySqlParameter("@p_Id",entity.Id);
					parameters[1] = new MySqlParameter("@p_CustomerKeyId",entity.CustomerKeyId);
					parameters[2] = new MySqlParameter("@p_Address",entity.Address);
					parameters[3] = new MySqlParameter("@p_Number",entity.Number);
					parameters[4] = new MySqlParameter("@p_Complement",entity.Complement);
					parameters[5] = new MySqlParameter("@p_Neighborhood",entity.Neighborhood);
					parameters[6] = new MySqlParameter("@p_City",entity.City);
					parameters[7] = new MySqlParameter("@p_ZipCode",entity.ZipCode);
					parameters[8] = new MySqlParameter("@p_Reference",entity.Reference);
					parameters[9] = new MySqlParameter("@p_DeliveryRegionId",entity.DeliveryRegionId);
					
					
					return ExecuteCommand(sqlString,parameters);
					
				}
				catch(Exception ex)
				{
					Log.Write(ex);
					throw ex;
				}
			
		}


		/// <summary>
		/// Deletes the address with the entity's Id, returning what ExecuteCommand reports; errors
		/// are logged and rethrown.
		/// </summary>
		public int CustomerAddressDelete(CustomerAddressBE entity)
		{
			
			MySqlParameter[] parameters = new MySqlParameter[1];
			
			string sqlString = 
				
				"Delete from CustomerAddress " +
				" Where " +
				"Id = @p_Id;";
			

				
				try
				{
					
					parameters[0] = new MySqlParameter("@p_Id",entity.Id);

					
					return ExecuteCommand(sqlString,parameters);
					
				}
				catch(Exception ex)
				{
					Log.Write(ex);
					throw ex;
				}
		}
			


		#endregion // Metodos
		}	
}
