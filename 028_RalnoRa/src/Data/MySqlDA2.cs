/*
 * Adds single-row create, read, update and delete operations to the MySqlDA data-access class for
 * four tables: user action configuration (delete and select only), sale zones, sale zone areas and
 * sale zone area objects. Each method builds a fixed SQL string with named @p_ placeholders and
 * fills a MySqlParameter array from the entity or id it receives. It then passes both to
 * ExecuteCommand for writes or to GetDataRow for reads. Select methods copy the requested id and
 * only the non-null columns into a new entity, and return null when no row comes back. Every
 * method logs any exception through Log.Write and then rethrows it, so callers still see the
 * failure. The area object insert and update also read the terminal configuration to decide which
 * customer key is stored, and they stamp SyncStamp with the local clock.
 */
using System;
using System.Data;
using MySql.Data.MySqlClient;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
	public partial class MySqlDA
	{
		/// <summary>
		/// Deletes the UsersActionsConfig row whose Id equals the entity's Id; no other field of
		/// the entity is read. The int from ExecuteCommand is returned unchanged. A null entity
		/// makes the parameter step throw NullReferenceException inside the try, so it is logged
		/// and rethrown like a database error.
		/// </summary>
		public int UserActionConfigDelete (UserActionConfigBE userActionConfig)
		{
			MySqlParameter[] p = new MySqlParameter[1];
			// The id reaches MySQL as a bound parameter and is never concatenated into the SQL
			// text, so its value cannot change the shape of the statement.
			string sql = "Delete from UsersActionsConfig " +
			
			             "  Where        Id = @p_id;";
			
			try 
			{
				p[0] = new MySqlParameter("@p_id", userActionConfig.Id);
				
				return this.ExecuteCommand (sql, p);
			}
			catch (Exception ex) 
			{
				// The exception is logged before it is rethrown, so the entry exists even if a
				// caller further up swallows the exception.
				Log.Write(ex);
				throw ex;
			}
			finally 
			{
				// The finally block runs on both the normal return and the rethrow path.
				p = null;
			}
		}
		
		/// <summary>
		/// Reads one UsersActionsConfig row by id and returns it as a new entity, or null when
		/// GetDataRow gives back no row. The query does not select Id, so Id is copied from the
		/// argument and always equals the id that was asked for.
		/// </summary>
		public UserActionConfigBE UserActionConfigSelect (int userActionConfigId)
		{
			UserActionConfigBE result;
			MySqlParameter[] p = new MySqlParameter[1];
			DataRow row;

			string sql = "Select " +
			             "        GroupId, ActionId, ActionKey " +
			             "  From UsersActionsConfig " +
			             "  Where        Id = @p_id;";
			
			try 
			{
				p[0] = new MySqlParameter("@p_id", userActionConfigId);
				
				// A null row here is the only "not found" signal this method checks; any other
				// failure surfaces as an exception from GetDataRow.
				row = this.GetDataRow(sql, p);
				
				if (row != null) 
				{
					result = new UserActionConfigBE();
					result.Id = userActionConfigId;
					// The column is turned into text and parsed back with Convert.ToInt32, so a
					// stored 7 becomes "7" and then 7. Text that is not a whole number throws
					// FormatException, which is logged and rethrown. A NULL column is skipped and
					// leaves the entity's default value.
					if (!row.IsNull("GroupId")) result.GroupId = Convert.ToInt32(row["GroupId"].ToString());
					if (!row.IsNull("ActionId")) result.ActionId = Convert.ToInt32(row["ActionId"].ToString());
					// ActionKey stays as text. When the column is NULL, the property keeps
					// whatever value the new UserActionConfigBE already holds.
					if (!row.IsNull("ActionKey")) result.ActionKey = row["ActionKey"].ToString();
					
					return result;
				} else return null;
			}
			catch (Exception ex) 
			{
				Log.Write(ex);
				throw ex;
			}
			finally 
			{
				p = null;
			}
		}
		
		/// <summary>
		/// Inserts a sale zone using the Id supplied by the caller; nothing here generates or
		/// checks an id, so the caller must choose it.
		/// </summary>
		public int SaleZoneInsert (SaleZoneBE saleZone)
		{
			// The array size must match the number of slots assigned below. Assigning p[2] into an
			// array of size 2 would throw IndexOutOfRangeException.
			MySqlParameter[] p = new MySqlParameter[2];
			string sql = "Insert into XConfigSaleZones(" +
				"    Id," +
				"Description)" +
			
				"values(" +
				"    @p_id, @p_description);";
			
			try 
			{
				p[0] = new MySqlParameter("@p_id", saleZone.Id);
				p[1] = new MySqlParameter("@p_description", saleZone.Description);
				
				// The value ExecuteCommand returns for the insert is passed back untouched.
				return this.ExecuteCommand (sql, p);
			}
			catch (Exception ex) 
			{
				Log.Write(ex);
				throw ex;
			}
			finally 
			{
				p = null;
			}
		}
		
		/// <summary>
		/// Overwrites only the Description of the zone whose Id matches; the Id itself is never
		/// changed. If no row matches, MySQL runs the UPDATE without error, and the result of
		/// ExecuteCommand is still returned as is.
		/// </summary>
		public int SaleZoneUpdate (SaleZoneBE saleZone)
		{
			MySqlParameter[] p = new MySqlParameter[2];
			string sql = "Update XConfigSaleZones " +
			
			             "  Set " +
			             "        Description = @p_description " +
			
			             "  Where " +
			             "        Id = @p_id;";
			
			try 
			{
				p[0] = new MySqlParameter("@p_id", saleZone.Id);
				p[1] = new MySqlParameter("@p_description", saleZone.Description);
				
				return this.ExecuteCommand (sql, p);
			}
			catch (Exception ex) 
			{
				Log.Write(ex);
				throw ex;
			}
			finally 
			{
				p = null;
			}
		}
		
		/// <summary>
		/// Deletes the sale zone by the entity's Id alone. Rows in other tables that refer to this
		/// zone are not touched here.
		/// </summary>
		public int SaleZoneDelete (SaleZoneBE saleZone)
		{
			MySqlParameter[] p = new MySqlParameter[1];
			string sql = "Delete from XConfigSaleZones " +
			
			             "  Where        Id = @p_id;";
			
			try 
			{
				p[0] = new MySqlParameter("@p_id", saleZone.Id);
				
				return this.ExecuteCommand (sql, p);
			}
			catch (Exception ex) 
			{
				Log.Write(ex);
				throw ex;
			}
			finally 
			{
				p = null;
			}
		}
		
		/// <summary>
		/// Returns a zone built from the argument id and the Description column, or null when no
		/// row is found. A NULL Description leaves the property at its default value.
		/// </summary>
		public SaleZoneBE SaleZoneSelect (int saleZoneId)
		{
			SaleZoneBE result;
			MySqlParameter[] p = new MySqlParameter[1];
			DataRow row;

			string sql = "Select " +
			             "        Description " +
			             "  From XConfigSaleZones " +
			             "  Where        Id = @p_id;";
			
			try 
			{
				p[0] = new MySqlParameter("@p_id", saleZoneId);
				
				// The value GetDataRow returns decides between building an entity and returning
				// null.
				row = this.GetDataRow(sql, p);
				
				if (row != null) 
				{
					result = new SaleZoneBE();
					result.Id = saleZoneId;
					if (!row.IsNull("Description")) result.Description = row["Description"].ToString();
					
					return result;
				} else return null;
			}
			catch (Exception ex) 
			{
				Log.Write(ex);
				throw ex;
			}
			finally 
			{
				p = null;
			}
		}
		
		/// <summary>
		/// Inserts an area that is linked to its sale zone through SaleZoneId, with the Id supplied
		/// by the caller.
		/// </summary>
		public int SaleZoneAreaInsert (SaleZoneAreaBE saleZoneArea)
		{
			MySqlParameter[] p = new MySqlParameter[3];
			// An INSERT pairs the column list with the values list by position, so Id, SaleZoneId
			// and Description must stay in the same order in both lists.
			string sql = "Insert into XConfigSaleZonesAreas(" +
				"    Id," +
				"SaleZoneId, Description)" +

				"values(" +
				"    @p_Id, @p_saleZoneId, @p_description);";
			
			try 
			{
				p[0] = new MySqlParameter("@p_id", saleZoneArea.Id);
				p[1] = new MySqlParameter("@p_saleZoneId", saleZoneArea.SaleZoneId);
				p[2] = new MySqlParameter("@p_description", saleZoneArea.Description);
				
				return this.ExecuteCommand (sql, p);
			}
			catch (Exception ex) 
			{
				Log.Write(ex);
				throw ex;
			}
			finally 
			{
				p = null;
			}
		}
		
		/// <summary>
		/// Overwrites both SaleZoneId and Description, so a single update can move an area into a
		/// different zone. Id appears only in the WHERE clause and is never changed.
		/// </summary>
		public int SaleZoneAreaUpdate (SaleZoneAreaBE saleZoneArea)
		{
			MySqlParameter[] p = new MySqlParameter[3];
			string sql = "Update XConfigSaleZonesAreas " +
			
			             "  Set " +
			             "        SaleZoneId = @p_saleZoneId, Description = @p_description " +
			
			             "  Where " +
			             "        Id = @p_id;";
			
			try 
			{
				p[0] = new MySqlParameter("@p_id", saleZoneArea.Id);
				p[1] = new MySqlParameter("@p_saleZoneId", saleZoneArea.SaleZoneId);
				p[2] = new MySqlParameter("@p_description", saleZoneArea.Description);
				
				return this.ExecuteCommand (sql, p);
			}
			catch (Exception ex) 
			{
				Log.Write(ex);
				throw ex;
			}
			finally 
			{
				p = null;
			}
		}
		
		/// <summary>
		/// Deletes the area by the entity's Id only. Objects that refer to the area through
		/// SaleZoneAreaId are not removed here.
		/// </summary>
		public int SaleZoneAreaDelete (SaleZoneAreaBE saleZoneArea)
		{
			MySqlParameter[] p = new MySqlParameter[1];
			string sql = "Delete from XConfigSaleZonesAreas " +
			
			             "  Where        Id = @p_id;";
			
			try 
			{
				p[0] = new MySqlParameter("@p_id", saleZoneArea.Id);
				
				return this.ExecuteCommand (sql, p);
			}
			catch (Exception ex) 
			{
				Log.Write(ex);
				throw ex;
			}
			finally 
			{
				p = null;
			}
		}
		
		/// <summary>
		/// Builds an area from the argument id and the selected columns, or returns null when no
		/// row matches.
		/// </summary>
		public SaleZoneAreaBE SaleZoneAreaSelect (int saleZoneAreaId)
		{
			SaleZoneAreaBE result;
			MySqlParameter[] p = new MySqlParameter[1];
			DataRow row;

			string sql = "Select " +
			             "        SaleZoneId, Description " +
			             "  From XConfigSaleZonesAreas " +
			             "  Where        Id = @p_id;";
			
			try 
			{
				p[0] = new MySqlParameter("@p_id", saleZoneAreaId);
				
				row = this.GetDataRow(sql, p);
				
				if (row != null) 
				{
					result = new SaleZoneAreaBE();
					result.Id = saleZoneAreaId;
					// SaleZoneId is parsed from its text form, the same way as the ids above. For
					// example, a stored 3 gives "3" and then 3, and a NULL column leaves the
					// default value.
					if (!row.IsNull("SaleZoneId")) result.SaleZoneId = Convert.ToInt32(row["SaleZoneId"].ToString());
					if (!row.IsNull("Description")) result.Description = row["Description"].ToString();
					
					return result;
				} else return null;
			}
			catch (Exception ex) 
			{
				Log.Write(ex);
				throw ex;
			}
			finally 
			{
				p = null;
			}
		}
		
		/// <summary>
		/// Writes one sale zone area object with all of its columns in a single INSERT. Every value
		/// comes from the entity except two: CustomerKeyId, which depends on a terminal setting,
		/// and SyncStamp, which comes from the clock.
		/// </summary>
		public int SaleZoneAreaObjectInsert (SaleZoneAreaObjectBE saleZoneAreaObject)
		{
			// The array size must equal the number of parameters assigned below (52, indexes 0 to
			// 51). A new column needs a larger size here, otherwise assigning its slot throws
			// IndexOutOfRangeException. Slot order does not follow the column order in the SQL,
			// because parameters bind by name.
			MySqlParameter[] p = new MySqlParameter[(52)];
			// Columns and values pair by position, so a new column must go at the same position in
			// both lists. Its parameter name only has to match one of the names assigned in the
			// array.
			string sql = "Insert into XConfigSaleZonesAreaObjects(" +
				"    Id, SaleZoneAreaId, DefaultSerieId, DefaultDocumentTypeId, Description, Status, Total, SubTotalReference," +
				"    XPrinter1, XPrinter2, XPrinter3, XPrinter4, XPrinter5, XPrinter6, XPrinter7, XPrinter8, XPrinter9, XPrinter10, " +
				"    XPrinter11, XPrinter12, XPrinter13, XPrinter14, XPrinter15, XPrinter16, XPrinter17, XPrinter18, XPrinter19, XPrinter20, " +
				"    SContaPrinterId, FContaPrinterId, ServiceTxCanceled, Terminal, Discount, InvoiceObs, NumberPersons, CustomerKeyId, LoginDate, " +
				"    LogoutDate, SyncStamp, FreeTable, CardSerieId, SaleZoneAreaObjectId1, SaleZoneAreaObjectId2, Inactive, BlockTransferTo, BlockTransferFrom, InitialUserOnly, InitialUser, PublicRelationsId, " +
							"	 SchedulerResource, ServiceTxSuspended, PrintOrderOnCloseAccount " +			
				")" +
				
				"values(" +
				"    @p_id, @p_saleZoneAreaId, @p_defaultSerieId,@p_defaultDocumentTypeId, @p_description, @p_status, @p_total, @p_subTotalReference," +
				"    @p_xPrinter1, @p_xPrinter2, @p_xPrinter3, @p_xPrinter4, @p_xPrinter5, @p_xPrinter6, @p_xPrinter7, @p_xPrinter8, @p_xPrinter9, @p_xPrinter10, " +
				"    @p_xPrinter11, @p_xPrinter12, @p_xPrinter13, @p_xPrinter14, @p_xPrinter15, @p_xPrinter16, @p_xPrinter17, @p_xPrinter18, @p_xPrinter19, @p_xPrinter20, " +
				"    @p_sContaPrinterId, @p_fContaPrinterId, @p_serviceTxCanceled, @p_terminal, @p_discount, @p_invoiceObs, @p_numberPersons, @p_customerKeyId, @p_loginDate, " +
				"    @p_logoutDate, @p_syncStamp, @p_freeTable, @p_cardSerieId, @p_saleZoneAreaObjectId1, @p_saleZoneAreaObjectId2, @p_inactive, " +
				"    @p_blockTransferTo, @p_blockTransferFrom, @p_initialUserOnly, @p_initialUser, @p_publicRelationsId, @p_schedulerResource, @p_serviceTxSuspended, @p_printOrderOnCloseAccount "+			

				");";
			
			try 
			{
				p[0] = new MySqlParameter("@p_id", saleZoneAreaObject.Id);
				p[1] = new MySqlParameter("@p_saleZoneAreaId", saleZoneAreaObject.SaleZoneAreaId);
				p[2] = new MySqlParameter("@p_description", saleZoneAreaObject.Description);
				p[3] = new MySqlParameter("@p_status", saleZoneAreaObject.Status);
				p[4] = new MySqlParameter("@p_total", saleZoneAreaObject.Total);
				p[5] = new MySqlParameter("@p_subTotalReference", saleZoneAreaObject.SubTotalReference);
				p[6] = new MySqlParameter("@p_xPrinter1", saleZoneAreaObject.XPrinter1);
				p[7] = new MySqlParameter("@p_xPrinter2", saleZoneAreaObject.XPrinter2);
				p[8] = new MySqlParameter("@p_xPrinter3", saleZoneAreaObject.XPrinter3);
				p[9] = new MySqlParameter("@p_xPrinter4", saleZoneAreaObject.XPrinter4);
				p[10] = new MySqlParameter("@p_xPrinter5", saleZoneAreaObject.XPrinter5);
				p[11] = new MySqlParameter("@p_xPrinter6", saleZoneAreaObject.XPrinter6);
				p[12] = new MySqlParameter("@p_xPrinter7", saleZoneAreaObject.XPrinter7);
				p[13] = new MySqlParameter("@p_xPrinter8", saleZoneAreaObject.XPrinter8);
				p[14] = new MySqlParameter("@p_xPrinter9", saleZoneAreaObject.XPrinter9);
				p[15] = new MySqlParameter("@p_xPrinter10", saleZoneAreaObject.XPrinter10);
				p[16] = new MySqlParameter("@p_xPrinter11", saleZoneAreaObject.XPrinter11);
				p[17] = new MySqlParameter("@p_xPrinter12", saleZoneAreaObject.XPrinter12);
				p[18] = new MySqlParameter("@p_xPrinter13", saleZoneAreaObject.XPrinter13);
				p[19] = new MySqlParameter("@p_xPrinter14", saleZoneAreaObject.XPrinter14);
				p[20] = new MySqlParameter("@p_xPrinter15", saleZoneAreaObject.XPrinter15);
				p[21] = new MySqlParameter("@p_xPrinter16", saleZoneAreaObject.XPrinter16);
				p[22] = new MySqlParameter("@p_xPrinter17", saleZoneAreaObject.XPrinter17);
				p[23] = new MySqlParameter("@p_xPrinter18", saleZoneAreaObject.XPrinter18);
				p[24] = new MySqlParameter("@p_xPrinter19", saleZoneAreaObject.XPrinter19);
				p[25] = new MySqlParameter("@p_xPrinter20", saleZoneAreaObject.XPrinter20);
				p[26] = new MySqlParameter("@p_sContaPrinterId", saleZoneAreaObject.SContaPrinterId);
				p[27] = new MySqlParameter("@p_fContaPrinterId", saleZoneAreaObject.FContaPrinterId);
				p[28] = new MySqlParameter("@p_defaultSerieId", saleZoneAreaObject.DefaultSerieId);
				p[29] = new MySqlParameter("@p_defaultDocumentTypeId", saleZoneAreaObject.DefaultDocumentTypeId);
				p[30] = new MySqlParameter("@p_serviceTxCanceled", saleZoneAreaObject.ServiceTxCanceled);
                p[31] = new MySqlParameter("@p_terminal", saleZoneAreaObject.Terminal);
                p[32] = new MySqlParameter("@p_discount", saleZoneAreaObject.Discount);
                p[33] = new MySqlParameter("@p_invoiceObs", saleZoneAreaObject.InvoiceObs);
                p[34] = new MySqlParameter("@p_numberPersons", saleZoneAreaObject.NumberPersons);
                // The setting is read at the moment of each call, so a change to it affects the
                // next insert. When SaveCustomerOnTables is false, the entity's CustomerKeyId is
                // ignored and the text "0" is stored instead.
                if (IniFile.TerminalConfiguration.SaveCustomerOnTables)
                {
                    p[35] = new MySqlParameter("@p_customerKeyId", saleZoneAreaObject.CustomerKeyId);
                }
                else
                {
                    p[35] = new MySqlParameter("@p_customerKeyId", "0");
                }
                p[36] = new MySqlParameter("@p_loginDate", saleZoneAreaObject.LoginDate);
                p[37] = new MySqlParameter("@p_logoutDate", saleZoneAreaObject.LogoutDate);
                // The entity is not consulted here. SyncStamp always receives DateTime.Now, the
                // local time of this machine at the moment of the call.
                p[38] = new MySqlParameter("@p_syncStamp", DateTime.Now);
                p[39] = new MySqlParameter("@p_freeTable", saleZoneAreaObject.FreeTable);
                p[40] = new MySqlParameter("@p_cardSerieId", saleZoneAreaObject.CardSerieId);
                p[41] = new MySqlParameter("@p_saleZoneAreaObjectId1", saleZoneAreaObject.SaleZoneAreaObjectId1);
                p[42] = new MySqlParameter("@p_saleZoneAreaObjectId2", saleZoneAreaObject.SaleZoneAreaObjectId2);
                p[43] = new MySqlParameter("@p_inactive", saleZoneAreaObject.Inactive);
                p[44] = new MySqlParameter("@p_blockTransferTo", saleZoneAreaObject.BlockTransferTo);
                p[45] = new MySqlParameter("@p_blockTransferFrom", saleZoneAreaObject.BlockTransferFrom);
                p[46] = new MySqlParameter("@p_initialUserOnly", saleZoneAreaObject.InitialUserOnly);
                p[47] = new MySqlParameter("@p_initialUser", saleZoneAreaObject.InitialUser);
                p[48] = new MySqlParameter("@p_publicRelationsId", saleZoneAreaObject.PublicRelationsId);
                p[49] = new MySqlParameter("@p_schedulerResource", saleZoneAreaObject.SchedulerResource);
				p[50] = new MySqlParameter("@p_serviceTxSuspended", saleZoneAreaObject.ServiceTxSuspended);
				p[51] = new MySqlParameter("@p_printOrderOnCloseAccount", saleZoneAreaObject.PrintOrderOnCloseAccount);
				
				// The whole row goes out in one ExecuteCommand call, and the value it returns is
				// handed back unchanged.
				return this.ExecuteCommand (sql, p);
			}
			catch (Exception ex) 
			{
				Log.Write(ex);
				throw ex;
			}
			finally 
			{
				p = null;
			}
		}
		
		/// <summary>
		/// Rewrites every column except Id on the row whose Id matches. A caller that fills only
		/// some properties therefore overwrites the other columns with whatever the entity holds at
		/// the time. To change a few fields and keep the rest, the caller needs an entity that
		/// already carries the current values.
		/// </summary>
		public int SaleZoneAreaObjectUpdate (SaleZoneAreaObjectBE saleZoneAreaObject)
		{
			// Same rule as in the insert: the size must stay equal to the 52 parameters assigned
			// below. Slot order is independent of the SET list, since binding is by name.
			MySqlParameter[] p = new MySqlParameter[(52)];
			// The SET list names each column explicitly, so its order is free. Id appears only in
			// WHERE, so the row's key cannot change through this statement.
			string sql = "Update XConfigSaleZonesAreaObjects " +
			             "  Set " +
			             "        SaleZoneAreaId = @p_saleZoneAreaId, DefaultSerieId = @p_defaultSerieId, DefaultDocumentTypeId = @p_defaultDocumentTypeId, Description = @p_description, Status = @p_status, Total = @p_total, SubTotalReference = @p_subTotalReference, " +
			             "        XPrinter1 = @p_xPrinter1, XPrinter2 = @p_xPrinter2, XPrinter3 = @p_xPrinter3, XPrinter4 = @p_xPrinter4, XPrinter5 = @p_xPrinter5, " +
			             "        XPrinter6 = @p_xPrinter6, XPrinter7 = @p_xPrinter7, XPrinter8 = @p_xPrinter8, XPrinter9 = @p_xPrinter9, XPrinter10 = @p_xPrinter10, " +
			             "        XPrinter11 = @p_xPrinter11, XPrinter12 = @p_xPrinter12, XPrinter13 = @p_xPrinter13, XPrinter14 = @p_xPrinter14, XPrinter15 = @p_xPrinter15, " +
			             "        XPrinter16 = @p_xPrinter16, XPrinter17 = @p_xPrinter17, XPrinter18 = @p_xPrinter18, XPrinter19 = @p_xPrinter19, XPrinter20 = @p_xPrinter20, " +
			             "        SContaPrinterId = @p_sContaPrinterId, FContaPrinterId = @p_fContaPrinterId, ServiceTxCanceled = @p_serviceTxCanceled, Terminal = @p_terminal, Discount = @p_discount, InvoiceObs = @p_invoiceObs, " + 
			             "        NumberPersons = @p_numberPersons, " +
			             "        CustomerKeyId = @p_customerKeyId, " +
			             "        LoginDate = @p_loginDate, " +
			             "        LogoutDate = @p_logoutDate, " +
			             "        SyncStamp = @p_syncStamp, " +
			             "        FreeTable = @p_freeTable, " +
			             "        CardSerieId = @p_cardSerieId, " +
			             "        SaleZoneAreaObjectId1 = @p_saleZoneAreaObjectId1, " +
			             "        SaleZoneAreaObjectId2 = @p_saleZoneAreaObjectId2, " +
			             "        Inactive = @p_inactive, " +
			             "        BlockTransferTo = @p_blockTransferTo, BlockTransferFrom = @p_blockTransferFrom,InitialUserOnly = @p_initialUserOnly , InitialUser = @p_initialUser, " +
			             "        PublicRelationsId = @p_publicRelationsId, SchedulerResource = @p_schedulerResource, ServiceTxSuspended = @p_serviceTxSuspended, PrintOrderOnCloseAccount = @p_printOrderOnCloseAccount "+
			             "    Where " +
			             "        Id = @p_id;";
			
			try 
			{
				p[0] = new MySqlParameter("@p_id", saleZoneAreaObject.Id);
				p[1] = new MySqlParameter("@p_saleZoneAreaId", saleZoneAreaObject.SaleZoneAreaId);
				p[2] = new MySqlParameter("@p_description", saleZoneAreaObject.Description);
				p[3] = new MySqlParameter("@p_status", saleZoneAreaObject.Status);
				p[4] = new MySqlParameter("@p_total", saleZoneAreaObject.Total);
				p[5] = new MySqlParameter("@p_subTotalReference", saleZoneAreaObject.SubTotalReference);
				p[6] = new MySqlParameter("@p_xPrinter1", saleZoneAreaObject.XPrinter1);
				p[7] = new MySqlParameter("@p_xPrinter2", saleZoneAreaObject.XPrinter2);
				p[8] = new MySqlParameter("@p_xPrinter3", saleZoneAreaObject.XPrinter3);
				p[9] = new MySqlParameter("@p_xPrinter4", saleZoneAreaObject.XPrinter4);
				p[10] = new MySqlParameter("@p_xPrinter5", saleZoneAreaObject.XPrinter5);
				p[11] = new MySqlParameter("@p_xPrinter6", saleZoneAreaObject.XPrinter6);
				p[12] = new MySqlParameter("@p_xPrinter7", saleZoneAreaObject.XPrinter7);
				p[13] = new MySqlParameter("@p_xPrinter8", saleZoneAreaObject.XPrinter8);
				p[14] = new MySqlParameter("@p_xPrinter9", saleZoneAreaObject.XPrinter9);
				p[15] = new MySqlParameter("@p_xPrinter10", saleZoneAreaObject.XPrinter10);
				p[16] = new MySqlParameter("@p_xPrinter11", saleZoneAreaObject.XPrinter11);
				p[17] = new MySqlParameter("@p_xPrinter12", saleZoneAreaObject.XPrinter12);
				p[18] = new MySqlParameter("@p_xPrinter13", saleZoneAreaObject.XPrinter13);
				p[19] = new MySqlParameter("@p_xPrinter14", saleZoneAreaObject.XPrinter14);
				p[20] = new MySqlParameter("@p_xPrinter15", saleZoneAreaObject.XPrinter15);
				p[21] = new MySqlParameter("@p_xPrinter16", saleZoneAreaObject.XPrinter16);
				p[22] = new MySqlParameter("@p_xPrinter17", saleZoneAreaObject.XPrinter17);
				p[23] = new MySqlParameter("@p_xPrinter18", saleZoneAreaObject.XPrinter18);
				p[24] = new MySqlParameter("@p_xPrinter19", saleZoneAreaObject.XPrinter19);
				p[25] = new MySqlParameter("@p_xPrinter20", saleZoneAreaObject.XPrinter20);
				p[26] = new MySqlParameter("@p_sContaPrinterId", saleZoneAreaObject.SContaPrinterId);
				p[27] = new MySqlParameter("@p_fContaPrinterId", saleZoneAreaObject.FContaPrinterId);
				p[28] = new MySqlParameter("@p_defaultSerieId", saleZoneAreaObject.DefaultSerieId);
				p[29] = new MySqlParameter("@p_defaultDocumentTypeId", saleZoneAreaObject.DefaultDocumentTypeId);
				p[30] = new MySqlParameter("@p_serviceTxCanceled", saleZoneAreaObject.ServiceTxCanceled);
                p[31] = new MySqlParameter("@p_terminal", saleZoneAreaObject.Terminal);
                p[32] = new MySqlParameter("@p_discount", saleZoneAreaObject.Discount);
                p[33] = new MySqlParameter("@p_invoiceObs", saleZoneAreaObject.InvoiceObs);
                p[34] = new MySqlParameter("@p_numberPersons", saleZoneAreaObject.NumberPersons);
                // With the setting off, an update also replaces the stored CustomerKeyId with "0",
                // even when the row held a customer key before. For example, a row holding 15 ends
                // up holding 0 after any update made while SaveCustomerOnTables is false.
                if (IniFile.TerminalConfiguration.SaveCustomerOnTables)
                {
                    p[35] = new MySqlParameter("@p_customerKeyId", saleZoneAreaObject.CustomerKeyId);
                }
                else
                {
                    p[35] = new MySqlParameter("@p_customerKeyId", "0");
                }
                p[36] = new MySqlParameter("@p_loginDate", saleZoneAreaObject.LoginDate);
                p[37] = new MySqlParameter("@p_logoutDate", saleZoneAreaObject.LogoutDate);
                // Every update refreshes SyncStamp to the current local time, even when no other
                // column actually changes value.
                p[38] = new MySqlParameter("@p_syncStamp", DateTime.Now);
                p[39] = new MySqlParameter("@p_freeTable", saleZoneAreaObject.FreeTable);
                p[40] = new MySqlParameter("@p_cardSerieId", saleZoneAreaObject.CardSerieId);
                p[41] = new MySqlParameter("@p_saleZoneAreaObjectId1", saleZoneAreaObject.SaleZoneAreaObjectId1);
                p[42] = new MySqlParameter("@p_saleZoneAreaObjectId2", saleZoneAreaObject.SaleZoneAreaObjectId2);
                p[43] = new MySqlParameter("@p_inactive", saleZoneAreaObject.Inactive);
                p[44] = new MySqlParameter("@p_blockTransferTo", saleZoneAreaObject.BlockTransferTo);
                p[45] = new MySqlParameter("@p_blockTransferFrom", saleZoneAreaObject.BlockTransferFrom);
                p[46] = new MySqlParameter("@p_initialUserOnly", saleZoneAreaObject.InitialUserOnly);
                p[47] = new MySqlParameter("@p_initialUser", saleZoneAreaObject.InitialUser);
                p[48] = new MySqlParameter("@p_publicRelationsId", saleZoneAreaObject.PublicRelationsId);
                p[49] = new MySqlParameter("@p_schedulerResource", saleZoneAreaObject.SchedulerResource);
				p[50] = new MySqlParameter("@p_serviceTxSuspended", saleZoneAreaObject.ServiceTxSuspended);
				p[51] = new MySqlParameter("@p_printOrderOnCloseAccount", saleZoneAreaObject.PrintOrderOnCloseAccount);
				
				// The result of ExecuteCommand is returned untouched, whether or not a row matched
				// the Id.
				return this.ExecuteCommand (sql, p);
			}
			catch (Exception ex) 
			{
				Log.Write(ex);
				throw ex;
			}
			finally 
			{
				p = null;
			}
		}
		
		/// <summary>
		/// Deletes the area object by the entity's Id only, and no other property is read. The int
		/// from ExecuteCommand is returned unchanged, and any failure is logged and rethrown.
		/// </summary>
		public int SaleZoneAreaObjectDelete (SaleZoneAreaObjectBE saleZoneAreaObject)
		{
			MySqlParameter[] p = new MySqlParameter[1];
			string sql = "Delete from XConfigSaleZonesAreaObjects " +
			
			             "  Where        Id = @p_id;";
			
			try 
			{
				p[0] = new MySqlParameter("@p_id", saleZoneAreaObject.Id);
				
				return this.ExecuteCommand (sql, p);
			}
			catch (Exception ex) 
			{
				Log.Write(ex);
				throw ex;
			}
			finally 
			{
				p = null;
			}
		}
	}
}
