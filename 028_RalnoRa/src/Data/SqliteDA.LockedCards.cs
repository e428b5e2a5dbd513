/*
 * Maps rows of a SQLite database to and from entity objects for X64 connections, reports, locked
 * cards, load/unload places and transaction history, as part of the partial SqliteDA class. Reads
 * go through GetDataRow or GetDataTable, and each column is converted into an entity property,
 * usually after an IsNull check. Writes fill a SqliteParameter array in declaration order and pass
 * the query to ExecuteCommand, returning its integer result unchanged. Two bulk statements copy
 * the sale-zone area objects referenced by TmpDocumentsTables into LockedCards and
 * CustomersBlackList. Most methods log failures with Log.Write and rethrow them.
 * LoadUnloadPlaceSelectAll instead logs and returns null.
 */
using System;
using System.Collections.Generic;

using Mono.Data.Sqlite;
using System.Data;


namespace RalnoRa.Data
{
	public	partial class SqliteDA
	{				
		/// <summary>
		/// Reads the connection whose IDX64 equals the argument and returns null when GetDataRow
		/// yields no row. The left join keeps a connection whose IDSalesMan matches no user, and in
		/// that case Name stays unset because the joined column is NULL.
		/// </summary>
		public	RalnoRa.Entities.X64ConectionBE X64ConectionSelect( int  x64ConectionIDX64 )
		{				
			// The integer id is formatted into the SQL text here rather than bound as a parameter
			// as in the other selects of this class.
			string query = "select DB.Id as Id, DB.IDX64 as IDX64, DB.IDSalesMan as IDSalesMan, DB.IsLoged, Users.Name as Name from X64Conections as DB left join Users on DB.IDSalesMan = Users.Id " +
								"Where IDX64 = " + x64ConectionIDX64 + ";";
			
			try
			{
				DataRow row = GetDataRow(query);
					
				if (row != null)
				{
					RalnoRa.Entities.X64ConectionBE x64Conection = new RalnoRa.Entities.X64ConectionBE();
					
					// Each column is tested with IsNull before conversion, because DBNull turns
					// into an empty string and Convert.ToInt32("") throws FormatException. Going
					// through ToString lets a value stored as an integer or as numeric text
					// convert the same way.
					if (!row.IsNull("Id"))
						x64Conection.Id = System.Convert.ToInt32(row["Id"].ToString());
					
					if (!row.IsNull("IDX64"))
						x64Conection.IDX64 =  System.Convert.ToInt32(row["IDX64"].ToString());
						
					if (!row.IsNull("IDSalesMan"))
						x64Conection.IDSalesMan = System.Convert.ToInt32(row["IDSalesMan"].ToString()); 
					
					if (!row.IsNull("Name"))
						x64Conection.Name = row["Name"].ToString();	
							
					// Only a stored value of exactly 1 gives true. For example, 0, 2 or NULL all
					// give false. Text that is not an integer throws FormatException and ends in
					// the catch below.
					if (!row.IsNull("IsLoged"))
						if (Convert.ToInt32(row["IsLoged"].ToString()) == 1)
							x64Conection.IsLoged = true ;
						else
							x64Conection.IsLoged = false;
					else
						x64Conection.IsLoged = false;
				
					return x64Conection;
				}
				else
					return null;					
			}
			catch (Exception ex)
			{
				// The exception is logged first and then rethrown, so the caller still sees the
				// failure and the log keeps a record of it.
				RalnoRa.Utils.Log.Write(ex);							
				throw ex;
			}			
		}

		/// <summary>
		/// Returns every connection, each mapped with the same per-column rules as
		/// X64ConectionSelect. It returns null when GetDataTable gives null and an empty list when
		/// the table has zero rows.
		/// </summary>
		public	List<RalnoRa.Entities.X64ConectionBE> X64ConectionSelectAll()
		{		
			const string query = "select DB.Id as Id, DB.IDX64 as IDX64, DB.IDSalesMan as IDSalesMan, DB.IsLoged as IsLoged, Users.Name as Name from X64Conections as DB left join Users on DB.IDSalesMan = Users.Id ;";
			RalnoRa.Entities.X64ConectionBE x64Conection;
			DataRow row;
			
			List<RalnoRa.Entities.X64ConectionBE> x64ConectionList = new List<RalnoRa.Entities.X64ConectionBE>();
			// GetDataTable runs before the try, so an exception it throws reaches the caller
			// without passing through this method's Log.Write.
			DataTable mytable = GetDataTable(query);
			try
			{													
				if (mytable != null)
				{
					for (int c = 0; c < mytable.Rows.Count; c++)
					{
						// A new entity is created on every pass so that each list entry is a
						// separate object and not the same instance overwritten.
						x64Conection = new RalnoRa.Entities.X64ConectionBE();
						row = mytable.Rows[c];
						if (!row.IsNull("Id"))
							x64Conection.Id = System.Convert.ToInt32(row["Id"].ToString());
					
						if (!row.IsNull("IDX64"))
							x64Conection.IDX64 =  System.Convert.ToInt32(row["IDX64"].ToString());
						
						if (!row.IsNull("IDSalesMan"))
							x64Conection.IDSalesMan = System.Convert.ToInt32(row["IDSalesMan"].ToString()); 
					
						if (!row.IsNull("Name"))
							x64Conection.Name = row["Name"].ToString();	
					
						if (!row.IsNull("IsLoged"))
							if (Convert.ToInt32(row["IsLoged"].ToString()) == 1)
								x64Conection.IsLoged = true ;
							else
								x64Conection.IsLoged = false;
						else
							x64Conection.IsLoged = false;
						
						x64ConectionList.Add(x64Conection);				
					}				
					return x64ConectionList;
				}
				else
					return null;
				
			}
			catch (Exception ex)
			{
				RalnoRa.Utils.Log.Write(ex);							
				throw ex;
			}
		}
		
		public RalnoRa.Entities.ReportBE ReportSelect(int reportId)
		{			
			DataRow row;
			SqliteParameter[] parameters ={ new SqliteParameter("@p_id", DbType.Int32)};
			const string query =
							"Select" +
							"        Name, " +
							"        ReportURI, " +
							"        Visible, " +
							"        Parameters, " +
						    "        TerminalId" +
							"    From Reports" +
							"    Where" +
							"        Id = @p_id;";
							
			
			try
			{
				parameters[0].Value = reportId;
				row = GetDataRow(query,parameters);
				
				if (row != null)
				{
					RalnoRa.Entities.ReportBE report = new RalnoRa.Entities.ReportBE();
					// Fields are read by position, so the select list order Name, ReportURI,
					// Visible, Parameters, TerminalId must change together with these indexes. A
					// NULL text column becomes an empty string here because DBNull's ToString is
					// empty.
					report.Name = row.ItemArray[0].ToString();					
					report.ReportURI = row.ItemArray[1].ToString();
					// Visible and TerminalId have no IsNull check. A NULL Visible makes
					// Convert.ToBoolean throw InvalidCastException, and a NULL TerminalId gives an
					// empty string that Int32.Parse rejects. Either way the call ends in the
					// catch.
					report.Visible = Convert.ToBoolean(row.ItemArray[2]);
					report.Parameters = row.ItemArray[3].ToString();	
					report.TerminalId = Int32.Parse(row.ItemArray[4].ToString());	
								
					return report;
				}
				else
					return null;
			}
			catch (Exception ex)
			{
				RalnoRa.Utils.Log.Write(ex);							
				throw ex;
			}
			
		}
		
		/// <summary>
		/// Binds all six report fields and returns whatever count ExecuteCommand reports. Parameter
		/// indexes 0 to 5 must stay in step with the array order above.
		/// </summary>
		public	int  ReportInsert(RalnoRa.Entities.ReportBE report)
		{		
			SqliteParameter[] parameters ={ new SqliteParameter("@p_id", DbType.Int32),
											new SqliteParameter("@p_name", DbType.String,40),
											new SqliteParameter("@p_reportURI", DbType.String,50),
											new SqliteParameter("@p_visible", DbType.Boolean),
											new SqliteParameter("@p_parameters", DbType.String,500),
											new SqliteParameter("@p_terminalId", DbType.Int32)
										  };

			const string query =
								 "Insert into Reports(" +
								 "    Name, " +
								 "    ReportURI, " +
								 "    Visible, " +
								 "    Parameters, " +
								 "    TerminalId" +
								 "    )values(" +
								 "    @p_name, " +
								 "    @p_reportURI, " +
								 "    @p_visible, " +
								 "    @p_parameters, " +
								 "    @p_terminalId" +
								 "    );";
			
			int result;
						
			try
			{				
				// @p_id is bound, but the insert statement names no Id column, so this call does
				// not supply the new row's Id.
				parameters[0].Value = report.Id;
				parameters[1].Value = report.Name;
				parameters[2].Value = report.ReportURI;
				parameters[3].Value = report.Visible;
				parameters[4].Value = report.Parameters;
				parameters[5].Value = report.TerminalId;
					
				result = ExecuteCommand(query, parameters);
				
			}
			catch (Exception ex)
			{							
				RalnoRa.Utils.Log.Write(ex);	
				throw ex;
			}				
			
			return result;
		}
		
		/// <summary>
		/// Overwrites all five data columns of the report whose Id matches. Properties left unset
		/// on the entity are written as well, so a partial entity replaces stored values.
		/// </summary>
		public	int  ReportUpdate(RalnoRa.Entities.ReportBE report)
		{		
			SqliteParameter[] parameters ={ new SqliteParameter("@p_id", DbType.Int32),
											new SqliteParameter("@p_name", DbType.String,40),
											new SqliteParameter("@p_reportURI", DbType.String,50),
											new SqliteParameter("@p_visible", DbType.Boolean),
											new SqliteParameter("@p_parameters", DbType.String,500),
											new SqliteParameter("@p_terminalId", DbType.Int32)
										  };
			
			const string query =
							"Update Reports" +
							"    Set" +
							"         Name = @p_name, " +
							"         ReportURI = @p_reportURI, " +
							"         Visible = @p_visible, " +
							"         Parameters = @p_parameters, " +
							"         TerminalId = @p_terminalId" +
							"    Where" +
							"         Id = @p_id;";
			
			int result;
						
			try
			{				
				parameters[0].Value = report.Id;
				parameters[1].Value = report.Name;
				parameters[2].Value = report.ReportURI;
				parameters[3].Value = report.Visible;
				parameters[4].Value = report.Parameters;
				parameters[5].Value = report.TerminalId;
					
				result = ExecuteCommand(query, parameters);
				
			}
			catch (Exception ex)
			{							
				RalnoRa.Utils.Log.Write(ex);	
				throw ex;
			}				
			
			return result;
		}

		public	int  ReportDelete(RalnoRa.Entities.ReportBE report)
		{					
			SqliteParameter[] parameters ={ new SqliteParameter("@p_id", DbType.Int32),
											new SqliteParameter("@p_name", DbType.String,40),
											new SqliteParameter("@p_reportURI", DbType.String,50),
											new SqliteParameter("@p_visible", DbType.Boolean),
											new SqliteParameter("@p_parameters", DbType.String,500),
											new SqliteParameter("@p_terminalId", DbType.Int32)
										  };
			
			const string query = "Delete from Reports" +
								 "    Where" +
								 "        Id = @p_id;";
			
			int result;
						
			try
			{				
				parameters[0].Value = report.Id;
				parameters[1].Value = report.Name;
				parameters[2].Value = report.ReportURI;
				parameters[3].Value = report.Visible;
				parameters[4].Value = report.Parameters;
				parameters[5].Value = report.TerminalId;
					
				result = ExecuteCommand(query, parameters);
				
			}
			catch (Exception ex)
			{							
				RalnoRa.Utils.Log.Write(ex);	
				throw ex;
			}				
			
			return result;
		}

		/// <summary>
		/// Inserts KeyId, Description and LockedDate with the declared sizes 30 and 4000. As in
		/// ReportInsert, the bound Id is not part of the statement.
		/// </summary>
		public	int  LockedCardsInsert (RalnoRa.Entities.LockedCardsBE lockedCard)
		{		
			SqliteParameter[] parameters ={ new SqliteParameter("@p_id", DbType.Int32),
											new SqliteParameter("@p_keyId", DbType.String,30),
											new SqliteParameter("@p_description", DbType.String,4000),
											new SqliteParameter("@p_lockedDate", DbType.DateTime)
										  };

			const string query =
								"Insert into LockedCards(" +
								"    KeyId, " +
								"    Description, " +
								"    LockedDate" +
								"    )values(" +
								"    @p_keyId, " +
								"    @p_description, " +
								"    @p_lockedDate" +
								"    );";
			
			int result;
						
			try
			{				
				parameters[0].Value = lockedCard.Id;
				parameters[1].Value = lockedCard.KeyId;
				parameters[2].Value = lockedCard.Description;
				// LockedDate comes from the entity as given, whereas LockOpenCards stamps its rows
				// with SQLite's own clock.
				parameters[3].Value = lockedCard.LockedDate;
						
				result = ExecuteCommand(query, parameters);
				
			}
			catch (Exception ex)
			{							
				RalnoRa.Utils.Log.Write(ex);	
				throw ex;
			}				
			
			return result;
		}
		
		/// <summary>
		/// Rewrites KeyId, Description and LockedDate of the locked card whose Id matches.
		/// </summary>
		public	int  LockedCardsUpdate(RalnoRa.Entities.LockedCardsBE lockedCard)
		{		
			SqliteParameter[] parameters ={ new SqliteParameter("@p_id", DbType.Int32),
											new SqliteParameter("@p_keyId", DbType.String,30),
											new SqliteParameter("@p_description", DbType.String,4000),
											new SqliteParameter("@p_lockedDate", DbType.DateTime)
										  };
			
			const string query =
							"Update LockedCards" +
							"    Set" +
							"         KeyId = @p_keyId, " +
							"         Description = @p_description, " +
							"         LockedDate = @p_lockedDate" +
							"    Where" +
							"         Id = @p_id;";
			
			int result;
						
			try
			{				
				parameters[0].Value = lockedCard.Id;
				parameters[1].Value = lockedCard.KeyId;
				parameters[2].Value = lockedCard.Description;
				parameters[3].Value = lockedCard.LockedDate;
					
				result = ExecuteCommand(query, parameters);
				
			}
			catch (Exception ex)
			{							
				RalnoRa.Utils.Log.Write(ex);	
				throw ex;
			}				
			
			return result;
		}

		/// <summary>
		/// Deletes by Id alone, and the entity's other properties are ignored.
		/// </summary>
		public	int  LockedCardsDelete(RalnoRa.Entities.LockedCardsBE lockedCard)
		{					
			SqliteParameter[] parameters ={ new SqliteParameter("@p_id", DbType.Int32)};
			
			const string query = "Delete from LockedCards" +
								 "    Where" +
								 "        Id = @p_id;";
			
			int result;
						
			try
			{				
				parameters[0].Value = lockedCard.Id;
					
				result = ExecuteCommand(query, parameters);
				
			}
			catch (Exception ex)
			{							
				RalnoRa.Utils.Log.Write(ex);	
				throw ex;
			}				
			
			return result;
		}
		
		/// <summary>
		/// Loads a locked card by numeric Id. The select list omits Id, so the returned object
		/// takes its Id from the argument instead.
		/// </summary>
		public RalnoRa.Entities.LockedCardsBE LockedCardsSelect(int lockedCardId)
		{			
			DataRow row;
			SqliteParameter[] parameters ={ new SqliteParameter("@p_id", DbType.Int32)};
			const string query =
							"Select" +
							"        KeyId, " +
							"        Description, " +
							"        LockedDate" +
							"    From LockedCards" +
							"    Where" +
							"        Id = @p_id;";
								
			
			try
			{
				parameters[0].Value = lockedCardId;
				row = GetDataRow(query,parameters);
				
				if (row != null)
				{
					RalnoRa.Entities.LockedCardsBE  lockedCard = new RalnoRa.Entities.LockedCardsBE();
					lockedCard.Id = lockedCardId;
					
					if (!row.IsNull("KeyId"))
						lockedCard.KeyId = row["KeyId"].ToString();
					
					if (!row.IsNull("Description"))
						lockedCard.Description = row["Description"].ToString();
				
					// The stored value is turned into a string and parsed with Convert.ToDateTime,
					// which uses the current culture. Text in the 'YYYY-MM-DD HH:MM:SS' shape
					// written by LockOpenCards is what this parse receives from those rows.
					if (!row.IsNull("LockedDate"))
						lockedCard.LockedDate = Convert.ToDateTime(row["LockedDate"].ToString());				
					
					return lockedCard;
				}
				else
					return null;
			}
			catch (Exception ex)
			{
				RalnoRa.Utils.Log.Write(ex);							
				throw ex;
			}
			
		}
		/// <summary>
		/// This overload looks up a locked card by its KeyId string. Here Id is read from the row,
		/// and KeyId is copied from the argument.
		/// </summary>
		public RalnoRa.Entities.LockedCardsBE LockedCardsSelect(string lockedCardKeyId)
		{			
			DataRow row;
			SqliteParameter[] parameters ={ new SqliteParameter("@p_KeyId", DbType.String,30)};
			const string query =
							"Select" +
							"        Id, " +
							"        KeyId, " +
							"        Description, " +
							"        LockedDate" +
							"    From LockedCards" +
							"    Where" +
							"        KeyId = @p_KeyId;";
								
			
			try
			{
				parameters[0].Value = lockedCardKeyId;
				row = GetDataRow(query,parameters);
				
				if (row != null)
				{
					RalnoRa.Entities.LockedCardsBE  lockedCard = new RalnoRa.Entities.LockedCardsBE();
					
					if (!row.IsNull("Id"))
						lockedCard.Id = Convert.ToInt32(row["Id"].ToString());
					
					lockedCard.KeyId = lockedCardKeyId;
					
					if (!row.IsNull("Description"))
						lockedCard.Description = row["Description"].ToString();
				
					if (!row.IsNull("LockedDate"))
						lockedCard.LockedDate = Convert.ToDateTime(row["LockedDate"].ToString());				
					
					return lockedCard;
				}
				else
					return null;
			}
			catch (Exception ex)
			{
				RalnoRa.Utils.Log.Write(ex);							
				throw ex;
			}
			
		}

		/// <summary>
		/// Locks, in one statement, every sale-zone area object referenced by TmpDocumentsTables
		/// that has no LockedCards entry yet. Description is empty, and LockedDate is SQLite's
		/// 'now', which SQLite gives in UTC. OR IGNORE skips rows that would violate a table
		/// constraint instead of failing the whole insert. It returns ExecuteCommand's result.
		/// </summary>
		public int LockOpenCards()
		{					
			// The WHERE on LockedCards.KeyId IS NULL keeps only unlocked objects, and GROUP BY
			// collapses repeated documents into one row. For example, documents on objects 5, 5
			// and 7, with 7 already locked, leave a single row to insert for object 5.
			const string query = 
				"INSERT OR IGNORE INTO LockedCards ( \n" + 
				"    KeyId, \n" + 
				"    Description, \n" + 
				"    LockedDate \n" + 
				") \n" + 
				"SELECT xt.Id, \n" + 
				"       '', \n" + 
				"       strftime('%Y-%m-%d %H:%M:%S', 'now') \n" + 
				"\n" + 
				" FROM TmpDocumentsTables \n" + 
				"       LEFT JOIN XConfigSaleZonesAreaObjects AS xt \n" + 
				"              ON TmpDocumentsTables.SaleZoneAreaObjectId = xt.Id \n" + 
				"       LEFT JOIN LockedCards \n" + 
				"              ON xt.Id = LockedCards.KeyId \n" + 
				"WHERE LockedCards.KeyId IS NULL \n" + 
				"GROUP BY TmpDocumentsTables.SaleZoneAreaObjectId;";
			
			int result;
						
			try
			{										
				result = ExecuteCommand(query);				
			}
			catch (Exception ex)
			{							
				RalnoRa.Utils.Log.Write(ex);	
				throw ex;
			}				
			
			return result;
		}

		/// <summary>
		/// Adds the customer of each area object in TmpDocumentsTables to CustomersBlackList, with
		/// StartDate set to SQLite's 'now', EndDate set to a fixed literal, and Reason taken from
		/// lockDescription. It returns ExecuteCommand's result.
		/// </summary>
		public int LockOpenCardsCustomers(string lockDescription)
		{					
			SqliteParameter[] parameters ={ new SqliteParameter("@p_description", DbType.String)};
			// An object is skipped when the blacklist already has an entry for that
			// SaleZoneAreaObjectId, whatever customer that entry names. It is also skipped when
			// its CustomerKeyId is NULL, empty or '0'. For example, an object whose key is '0'
			// adds nothing, while an unlisted object with key 'C12' adds one row even if several
			// documents reference it.
			string query = 
				"INSERT OR IGNORE INTO CustomersBlackList ( \n" + 
				"    CustomerKeyId, \n" + 
				"    SaleZoneAreaObjectId, \n" + 
				"    StartDate, \n" + 
				"    EndDate, \n" + 
				"    Reason \n" + 
				") \n" + 
				"SELECT xt.CustomerKeyId, \n" + 
				"       xt.Id, \n" + 
				"       strftime( '%Y-%m-%d %H:%M:%S', 'now' ), \n" + 
				"       '1900-01-01 00:00:00', \n" + 
				"       @p_description \n" + 
				"  FROM TmpDocumentsTables \n" + 
				"       LEFT JOIN XConfigSaleZonesAreaObjects AS xt \n" + 
				"              ON TmpDocumentsTables.SaleZoneAreaObjectId = xt.Id \n" + 
				"       LEFT JOIN CustomersBlackList \n" + 
				"              ON xt.Id = CustomersBlackList.SaleZoneAreaObjectId \n" + 
				"WHERE CustomersBlackList.CustomerKeyId IS NULL \n" + 
				"       AND \n" + 
				"       xt.CustomerKeyId <> '0' \n" + 
				"       AND \n" + 
				"       xt.CustomerKeyId IS NOT NULL \n" + 
				"       AND \n" + 
				"       xt.CustomerKeyId <> '' \n" + 
				"GROUP BY TmpDocumentsTables.SaleZoneAreaObjectId; ";
			
			int result;
						
			try
			{										
				// A null description is bound as an empty string, so Reason receives text rather
				// than NULL.
				parameters[0].Value = lockDescription ?? string.Empty;
				result = ExecuteCommand(query, parameters);				
			}
			catch (Exception ex)
			{							
				RalnoRa.Utils.Log.Write(ex);	
				throw ex;
			}				
			
			return result;
		}


		/// <summary>
		/// Inserts a load/unload place and returns ExecuteCommand's result. The bound Id is not
		/// used by the statement.
		/// </summary>
		public	int  LoadUnloadPlaceInsert (RalnoRa.Entities.LoadUnloadPlaceBE loadUnloadPlace)
		{		
			SqliteParameter[] parameters ={ new SqliteParameter("@p_id", DbType.Int32),
											new SqliteParameter("@p_description", DbType.String,255),
											new SqliteParameter("@p_syncStamp", DbType.DateTime),
											new SqliteParameter("@p_city", DbType.String),
											new SqliteParameter("@p_postalCode", DbType.String),
											new SqliteParameter("@p_country", DbType.String),
											new SqliteParameter("@p_warehouseId", DbType.Int32)
										  };

			const string query =
								"Insert into LoadUnloadPlace(" +
								"   Description, " +
								"   SyncStamp, " +
								"   City, " +
								"   Postalcode, " +
								"   Country, " +
								"   WarehouseId " +
								"   )values(" +
								"   @p_description, " +
								"   @p_syncStamp, " +
								"   @p_city, " +
								"   @p_postalCode, " +
								"   @p_country, " +
								"   @p_warehouseId" +
								"   );";
			
			int result;
						
			try
			{				
				parameters[0].Value = loadUnloadPlace.Id;
				parameters[1].Value = loadUnloadPlace.Description;
				// SyncStamp is always the local DateTime.Now at call time, and any SyncStamp
				// already on the entity is not used.
				parameters[2].Value = System.DateTime.Now;
				parameters[3].Value = loadUnloadPlace.City;
				parameters[4].Value = loadUnloadPlace.PostalCode;
				parameters[5].Value = loadUnloadPlace.Country;
				parameters[6].Value = loadUnloadPlace.WarehouseId;
					
				result = ExecuteCommand(query, parameters);
				
			}
			catch (Exception ex)
			{							
				RalnoRa.Utils.Log.Write(ex);	
				throw ex;
			}				
			
			return result;
		}
		
		/// <summary>
		/// Rewrites every column of the place whose Id matches, and refreshes SyncStamp to the
		/// local current time the same way the insert does.
		/// </summary>
		public	int  LoadUnloadPlaceUpdate (RalnoRa.Entities.LoadUnloadPlaceBE loadUnloadPlace)
		{		
			SqliteParameter[] parameters ={ new SqliteParameter("@p_id", DbType.Int32),
											new SqliteParameter("@p_description", DbType.String,255),
											new SqliteParameter("@p_syncStamp", DbType.DateTime),
											new SqliteParameter("@p_city", DbType.String),
											new SqliteParameter("@p_postalCode", DbType.String),
											new SqliteParameter("@p_country", DbType.String),
											new SqliteParameter("@p_warehouseId", DbType.Int32)
										  };
			
			const string query =
							"Update LoadUnloadPlace" +
							"  Set" +
							"        Description = @p_description, " +
							"        SyncStamp = @p_syncStamp, " +
							"        City = @p_city, " +
							"        PostalCode = @p_postalCode, " +
							"        Country = @p_country, " +
							"        WarehouseId = @p_warehouseId" +
							"  Where" +
							"        Id = @p_id;";
			
			int result;
						
			try
			{				
				parameters[0].Value = loadUnloadPlace.Id;
				parameters[1].Value = loadUnloadPlace.Description;
				parameters[2].Value = System.DateTime.Now;
				parameters[3].Value = loadUnloadPlace.City;
				parameters[4].Value = loadUnloadPlace.PostalCode;
				parameters[5].Value = loadUnloadPlace.Country;
				parameters[6].Value = loadUnloadPlace.WarehouseId;
					
				result = ExecuteCommand(query, parameters);
				
			}
			catch (Exception ex)
			{							
				RalnoRa.Utils.Log.Write(ex);	
				throw ex;
			}				
			
			return result;
		}

		/// <summary>
		/// Deletes the place by Id only.
		/// </summary>
		public	int  LoadUnloadPlaceDelete(RalnoRa.Entities.LoadUnloadPlaceBE loadUnloadPlace)
		{					
			SqliteParameter[] parameters ={ new SqliteParameter("@p_id", DbType.Int32)};
			
			const string query = "Delete from LoadUnloadPlace" +
							     "   Where" +
							     "       Id = @p_id;";
			
			int result;
						
			try
			{				
				parameters[0].Value = loadUnloadPlace.Id;
					
				result = ExecuteCommand(query, parameters);
				
			}
			catch (Exception ex)
			{							
				RalnoRa.Utils.Log.Write(ex);	
				throw ex;
			}				
			
			return result;
		}
		
		/// <summary>
		/// Loads one place by Id and returns null when no row is found. Columns that are NULL leave
		/// their properties at the entity's defaults, SyncStamp included.
		/// </summary>
		public RalnoRa.Entities.LoadUnloadPlaceBE LoadUnloadPlaceSelect(int loadUnloadPlaceId)
		{			
			DataRow row;
			SqliteParameter[] parameters ={ new SqliteParameter("@p_id", DbType.Int32)};
			const string query =
							"Select" +
							"        Id, " +
							"        Description, " +
							"        SyncStamp, " +
							"        City, " +
							"        PostalCode, " +
							"        Country, " +
							"        WarehouseId" +
							"    From LoadUnloadPlace" +
							"   Where" +
							"       Id = @p_id;";
			
			try
			{				
				parameters[0].Value = loadUnloadPlaceId;
				row = GetDataRow(query, parameters);
				if (row != null)
				{
					RalnoRa.Entities.LoadUnloadPlaceBE loadUnloadPlace = new RalnoRa.Entities.LoadUnloadPlaceBE();
										
					if (!row.IsNull("Id"))
						loadUnloadPlace.Id = Convert.ToInt32(row["Id"].ToString());
					
					if (!row.IsNull("Description"))
						loadUnloadPlace.Description = row["Description"].ToString();			
				
					if (!row.IsNull("SyncStamp"))
						loadUnloadPlace.SyncStamp = Convert.ToDateTime(row["SyncStamp"].ToString());	
					
					if (!row.IsNull("City"))
						loadUnloadPlace.City = row["City"].ToString();			
				
					if (!row.IsNull("Postalcode"))
						loadUnloadPlace.PostalCode = row["PostalCode"].ToString();	
					
					if (!row.IsNull("Country"))
						loadUnloadPlace.Country = row["Country"].ToString();			
				
					if (!row.IsNull("WarehouseId"))
						loadUnloadPlace.WarehouseId = Convert.ToInt32(row["WarehouseId"].ToString());						
					
					return loadUnloadPlace;
				}
				else
					return null;
			}
			catch (Exception ex)
			{
				RalnoRa.Utils.Log.Write(ex);							
				throw ex;
			}
			
		}
		
		/// <summary>
		/// Returns all places. Unlike the other readers, it returns an empty list when GetDataTable
		/// gives null, and it returns null when an exception occurs, so callers must handle both
		/// results.
		/// </summary>
		public	List<RalnoRa.Entities.LoadUnloadPlaceBE> LoadUnloadPlaceSelectAll()
		{		
			const string query =
							"Select" +
							"        Id, " +
							"        Description, " +
							"        SyncStamp, " +
							"        City, " +
							"        PostalCode, " +
							"        Country, " +
							"        WarehouseId" +
							"    From LoadUnloadPlace;";
			
			List<RalnoRa.Entities.LoadUnloadPlaceBE> loadUnloadPlaceList = new List<RalnoRa.Entities.LoadUnloadPlaceBE>();
			
			DataRow row;			
			try
			{	
				
				DataTable mytable = GetDataTable(query);
				if (mytable != null)
				{
					for (int c = 0; c < mytable.Rows.Count; c++)
					{
						row = mytable.Rows[c];						
						RalnoRa.Entities.LoadUnloadPlaceBE loadUnloadPlace = new RalnoRa.Entities.LoadUnloadPlaceBE();
										
						if (!row.IsNull("Id"))
							loadUnloadPlace.Id = Convert.ToInt32(row["Id"].ToString());
					
						if (!row.IsNull("Description"))
							loadUnloadPlace.Description = row["Description"].ToString();			
				
						// A NULL SyncStamp is filled with the local current time here, while
						// LoadUnloadPlaceSelect leaves it at its default.
						if (!row.IsNull("SyncStamp"))
							loadUnloadPlace.SyncStamp = Convert.ToDateTime(row["SyncStamp"].ToString());	
						else
							loadUnloadPlace.SyncStamp = System.DateTime.Now;
						
						if (!row.IsNull("City"))
							loadUnloadPlace.City = row["City"].ToString();			
				
						if (!row.IsNull("Postalcode"))
							loadUnloadPlace.PostalCode = row["PostalCode"].ToString();	
					
						if (!row.IsNull("Country"))
							loadUnloadPlace.Country = row["Country"].ToString();			
				
						if (!row.IsNull("WarehouseId"))
							loadUnloadPlace.WarehouseId = Convert.ToInt32(row["WarehouseId"].ToString());	
			
						loadUnloadPlaceList.Add(loadUnloadPlace);		
					}				
					return loadUnloadPlaceList;
					
				}
				else
					return loadUnloadPlaceList;
				
			}
			catch (Exception ex)
			{
				RalnoRa.Utils.Log.Write(ex);							
				// The exception is logged but not rethrown, so failures surface to the caller only
				// as a null list.
				return null;
			}
		}
		
		/// <summary>
		/// Inserts one transaction history row from eleven bound parameters, of which the statement
		/// uses the ten non-Id values. It returns ExecuteCommand's result.
		/// </summary>
		public	int  TransactionHistoryInsert(RalnoRa.Entities.TransactionHistoryBE transactionHistor)
		{		
			SqliteParameter[] parameters ={ new SqliteParameter("@p_id", DbType.Int32),
											new SqliteParameter("@p_initialTable", DbType.Int32),
											new SqliteParameter("@p_finalTable", DbType.Int32),
											new SqliteParameter("@p_employee", DbType.Int32),
											new SqliteParameter("@p_itemKeyId", DbType.String,25),
											new SqliteParameter("@p_date", DbType.Date),
											new SqliteParameter("@p_function", DbType.String),
											new SqliteParameter("@p_quantity", DbType.Decimal),
											new SqliteParameter("@p_transactionValue", DbType.Decimal),
											new SqliteParameter("@p_entityKeyId", DbType.String),
											new SqliteParameter("@p_entityDescription", DbType.String)
										  };

			const string query =
								"Insert into TransactionHistory(" +
								"   InitialTable, " +
								"   FinalTable, " +
								"   Employee, " +
								"   ItemKeyId, " +
								"   Date, " +
								"   Function ," +
								"   Quantity, " +
								"   TransactionValue, " +
								"   EntityKeyId, " +
								"   EntityDescription " +
								"   )values(" +
								"   @p_initialTable, " +
								"   @p_finalTable, " +
								"   @p_employee, " +
								"   @p_itemKeyId, " +
								"   @p_date, " +
								"   @p_function, " +
								"   @p_quantity, " +
								"   @p_transactionValue, " +
								"   @p_entityKeyid, " +
								"   @p_entityDescription " +
								"   );";
			
			int result;
						
			try
			{				
				parameters[0].Value = transactionHistor.Id;
				parameters[1].Value = transactionHistor.InitialTable;
				parameters[2].Value = transactionHistor.FinalTable;
				parameters[3].Value = transactionHistor.Employee;
				parameters[4].Value = transactionHistor.ItemKeyId;
				// @p_date is declared as DbType.Date and not DateTime, and the entity's Date value
				// is bound to it as given.
				parameters[5].Value = transactionHistor.Date;
				parameters[6].Value = transactionHistor.Function;
				parameters[7].Value = transactionHistor.Quantity;
				parameters[8].Value = transactionHistor.TransactionValue;
				parameters[9].Value = transactionHistor.EntityKeyId;
				parameters[10].Value = transactionHistor.EntityDescription;
					
				result = ExecuteCommand(query, parameters);
				
			}
			catch (Exception ex)
			{							
				RalnoRa.Utils.Log.Write(ex);	
				throw ex;
			}				
			
			return result;
		}		
	}
}
