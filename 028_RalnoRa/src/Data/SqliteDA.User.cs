/*
 * Saves a user's data to the SQLite Users table and deletes a user row, as part of the partial
 * SqliteDA data-access class. Each method builds a parameterized SQL statement and a matching
 * SqliteParameter array, passes both to the shared ExecuteCommand helper and returns its result
 * unchanged. Both methods find the row only by the user's Id. Any exception is written through
 * Log.Write and then thrown again, so callers still see every failure, including one raised while
 * reading the UserBE properties.
 */
using System;
using System.Data;
using Mono.Data.Sqlite;
using System.Data.Common;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
	public partial class SqliteDA
	{

		/// <summary>
		/// Overwrites every listed column of the Users row whose Id equals user.Id with the values
		/// the object holds. There is no partial update: a field left at its default in the object
		/// replaces the stored value. Id is not in the Set list, so this method cannot change it.
		/// </summary>
		public int UserUpdate(UserBE user)
		{
			// The length must equal the number of placeholders in q. Here that is 70: 69 Set
			// columns plus the Id in the Where clause. Slots 0 to 69 are each filled once below,
			// so a new column needs a larger array, a new placeholder and a new filled slot.
			SqliteParameter[] p = new SqliteParameter[70];
			// Named placeholders are bound by name, not by position, so the order of the Set list
			// and the order of the array slots need not agree. DefaultDocumentTypeId, for example,
			// comes fifth in the Set list but is filled in slot 54.
			string q = @"Update Users
							Set
								GroupId = @p_groupId,
								Name = @p_name,
								Password = @p_password,
								DefaultSerieId = @p_defaultSerieId,DefaultDocumentTypeId = @p_defaultDocumentTypeId,
								Address = @p_address,
								PostalCode = @p_postalCode,
								City = @p_city,
								State = @p_state,
								Country = @p_country,
								Vat = @p_vat,
								BI = @p_bi,
								LastSale = @p_lastSale,
								Limits = @p_limits,
								Commission = @p_commission,
								BirthDate = @p_birthDate,
								Phone = @p_phone,
								MobilePhone = @p_mobilePhone,
								Email = @p_email,
								Obs = @p_obs,
								RegisterChange = @p_registerChange,
								RegisterCancel = @p_registerCancel,
								Transfers = @p_transfers,
								Supervisor = @p_supervisor,
								OpenDrawer = @p_openDrawer,
								Discount = @p_discount,
								CloseAccount = @p_closeAccount,
								PartialPayments = @p_partialPayments,
								ImagePath = @p_imagePath,
								LastLogin = @p_lastLogin,
								Logins = @p_logins,
								ChangePassword = @p_changePassword,
							    XPrinter1 = @p_xPrinter1,
							    XPrinter2 = @p_xPrinter2,
							    XPrinter3 = @p_xPrinter3,
							    XPrinter4 = @p_xPrinter4,
							    XPrinter5 = @p_xPrinter5,
							    XPrinter6 = @p_xPrinter6,
							    XPrinter7 = @p_xPrinter7,
							    XPrinter8 = @p_xPrinter8,
							    XPrinter9 = @p_xPrinter9,
							    XPrinter10 = @p_xPrinter10,
							    XPrinter11 = @p_xPrinter11,
							    XPrinter12 = @p_xPrinter12,
							    XPrinter13 = @p_xPrinter13,
							    XPrinter14 = @p_xPrinter14,
							    XPrinter15 = @p_xPrinter15,
							    XPrinter16 = @p_xPrinter16,
							    XPrinter17 = @p_xPrinter17,
							    XPrinter18 = @p_xPrinter18,
							    XPrinter19 = @p_xPrinter19,
							    XPrinter20 = @p_xPrinter20,
							    SContaPrinterId = @p_SContaPrinterId,
							    FContaPrinterId = @p_FContaPrinterId,
								Navigate = @p_navigate,
								Manager = @p_manager,
								MaxDiscount = @p_maxDiscount,
								SalesKeyId = @p_salesKeyId,
								DeliveryMan = @p_deliveryMan,
								SyncStamp = @p_syncStamp,
							    InternalConsumption = @p_internalConsumption,
							    ICCustomerKeyId = @p_icCustomerKeyId,
							    StartupPasswordRequest = @p_startupPasswordRequest,
							    IsAdmin = @p_isAdmin,
							    PictureId = @p_pictureId,
							    ThumbId = @p_thumbId,
							    SchedulerResource = @p_schedulerResource,
							    IsPublicRelations = @p_isPublicRelations,
							    SchedulerOwnEvents = @p_schedulerOwnEvents
						    Where
							    Id = @p_id;";
			// r is assigned only inside the try. Because the catch always throws, the compiler
			// accepts the final return, and that return is reached only after ExecuteCommand has
			// returned.
			int r;
			try
			{
				// Slot 0 feeds the Where clause. If no row has this Id, the statement matches
				// nothing and changes nothing. A null user throws here, inside the try, so it is
				// logged and rethrown like a database error.
				p[0] = new SqliteParameter("@p_id", DbType.Int32); p[0].Value = user.Id;
				p[1] = new SqliteParameter("@p_groupId", DbType.Int32); p[1].Value = user.GroupId;
				p[2] = new SqliteParameter("@p_name", DbType.String); p[2].Value = user.Name; p[2].Size = 40;
				p[3] = new SqliteParameter("@p_password", DbType.String); p[3].Value = user.Password; p[3].Size = 200;
				p[4] = new SqliteParameter("@p_defaultSerieId", DbType.Int32); p[4].Value = user.DefaultSerieId;
				p[5] = new SqliteParameter("@p_address", DbType.String); p[5].Value = user.Address; p[5].Size = 200;
				p[6] = new SqliteParameter("@p_vat", DbType.String); p[6].Value = user.Vat; p[6].Size = 20;
				p[7] = new SqliteParameter("@p_bi", DbType.Int32); p[7].Value = user.BI; p[7].Size = 20;
				p[8] = new SqliteParameter("@p_lastSale", DbType.Date); p[8].Value = user.LastSale;
				p[9] = new SqliteParameter("@p_limits", DbType.Decimal); p[9].Value = user.Limits;
				p[10] = new SqliteParameter("@p_commission", DbType.Decimal); p[10].Value = user.Commission;
				p[11] = new SqliteParameter("@p_birthDate", DbType.Date); p[11].Value = user.BirthDate;
				p[12] = new SqliteParameter("@p_phone", DbType.String); p[12].Value = user.Phone; p[12].Size = 20;
				p[13] = new SqliteParameter("@p_mobilePhone", DbType.String); p[13].Value = user.MobilePhone; p[13].Size = 20;
				p[14] = new SqliteParameter("@p_email", DbType.String); p[14].Value = user.Email; p[14].Size = 200;
				p[15] = new SqliteParameter("@p_obs", DbType.String); p[15].Value = user.Obs;
				p[16] = new SqliteParameter("@p_postalCode", DbType.String); p[16].Value = user.PostalCode; p[16].Size = 20;
				p[17] = new SqliteParameter("@p_city", DbType.String); p[17].Value = user.City; p[17].Size = 20;
				p[18] = new SqliteParameter("@p_state", DbType.String); p[18].Value = user.State; p[18].Size = 20;
				p[19] = new SqliteParameter("@p_country", DbType.String); p[19].Value = user.Country; p[19].Size = 20;
				p[20] = new SqliteParameter("@p_registerChange", DbType.Boolean); p[20].Value = user.RegisterChange;
				p[21] = new SqliteParameter("@p_registerCancel", DbType.Boolean); p[21].Value = user.RegisterCancel;
				p[22] = new SqliteParameter("@p_transfers", DbType.Boolean); p[22].Value = user.Transfers;
				p[23] = new SqliteParameter("@p_supervisor", DbType.Boolean); p[23].Value = user.Supervisor;
				p[24] = new SqliteParameter("@p_openDrawer", DbType.Boolean); p[24].Value = user.OpenDrawer;
				p[25] = new SqliteParameter("@p_discount", DbType.Boolean); p[25].Value = user.Discount;
				p[26] = new SqliteParameter("@p_closeAccount", DbType.Boolean); p[26].Value = user.CloseAccount;
				p[27] = new SqliteParameter("@p_partialPayments", DbType.Boolean); p[27].Value = user.PartialPayments;
				p[28] = new SqliteParameter("@p_imagePath", DbType.String); p[28].Value = user.ImagePath;
				p[29] = new SqliteParameter("@p_lastLogin", DbType.DateTime); p[29].Value = user.LastLogin;
				p[30] = new SqliteParameter("@p_logins", DbType.Int32); p[30].Value = user.Logins;
				p[31] = new SqliteParameter("@p_changePassword", DbType.Int32); p[31].Value = user.ChangePassword;
				p[32] = new SqliteParameter("@p_xPrinter1", DbType.Boolean); p[32].Value = user.XPrinter1;
				p[33] = new SqliteParameter("@p_xPrinter2", DbType.Boolean); p[33].Value = user.XPrinter2;
				p[34] = new SqliteParameter("@p_xPrinter3", DbType.Boolean); p[34].Value = user.XPrinter3;
				p[35] = new SqliteParameter("@p_xPrinter4", DbType.Boolean); p[35].Value = user.XPrinter4;
				p[36] = new SqliteParameter("@p_xPrinter5", DbType.Boolean); p[36].Value = user.XPrinter5;
				p[37] = new SqliteParameter("@p_xPrinter6", DbType.Boolean); p[37].Value = user.XPrinter6;
				p[38] = new SqliteParameter("@p_xPrinter7", DbType.Boolean); p[38].Value = user.XPrinter7;
				p[39] = new SqliteParameter("@p_xPrinter8", DbType.Boolean); p[39].Value = user.XPrinter8;
				p[40] = new SqliteParameter("@p_xPrinter9", DbType.Boolean); p[40].Value = user.XPrinter9;
				p[41] = new SqliteParameter("@p_xPrinter10", DbType.Boolean); p[41].Value = user.XPrinter10;
				p[42] = new SqliteParameter("@p_xPrinter11", DbType.Boolean); p[42].Value = user.XPrinter11;
				p[43] = new SqliteParameter("@p_xPrinter12", DbType.Boolean); p[43].Value = user.XPrinter12;
				p[44] = new SqliteParameter("@p_xPrinter13", DbType.Boolean); p[44].Value = user.XPrinter13;
				p[45] = new SqliteParameter("@p_xPrinter14", DbType.Boolean); p[45].Value = user.XPrinter14;
				p[46] = new SqliteParameter("@p_xPrinter15", DbType.Boolean); p[46].Value = user.XPrinter15;
				p[47] = new SqliteParameter("@p_xPrinter16", DbType.Boolean); p[47].Value = user.XPrinter16;
				p[48] = new SqliteParameter("@p_xPrinter17", DbType.Boolean); p[48].Value = user.XPrinter17;
				p[49] = new SqliteParameter("@p_xPrinter18", DbType.Boolean); p[49].Value = user.XPrinter18;
				p[50] = new SqliteParameter("@p_xPrinter19", DbType.Boolean); p[50].Value = user.XPrinter19;
				p[51] = new SqliteParameter("@p_xPrinter20", DbType.Boolean); p[51].Value = user.XPrinter20;
				p[52] = new SqliteParameter("@p_sContaPrinterId", DbType.Int32); p[52].Value = user.SContaPrinterId;
				p[53] = new SqliteParameter("@p_fContaPrinterId", DbType.Int32); p[53].Value = user.FContaPrinterId;
				p[54] = new SqliteParameter("@p_defaultDocumentTypeId", DbType.Int32); p[54].Value = user.DefaultDocumentTypeId;
				p[55] = new SqliteParameter("@p_navigate", DbType.Boolean); p[55].Value = user.Navigate;
				p[56] = new SqliteParameter("@p_manager", DbType.Boolean); p[56].Value = user.Manager;
				p[57] = new SqliteParameter("@p_maxDiscount", DbType.Decimal); p[57].Value = user.MaxDiscount;
				p[58] = new SqliteParameter("@p_salesKeyId", DbType.String); p[58].Value = user.SalesKeyId;
				p[59] = new SqliteParameter("@p_deliveryMan", DbType.Boolean); p[59].Value = user.DeliveryMan;
				// SyncStamp is not read from user. Every update stamps the row with the local
				// clock time at the moment of the call, so repeated saves of the same object write
				// different stamps.
				p[60] = new SqliteParameter("@p_syncStamp", DbType.DateTime); p[60].Value = DateTime.Now;
				p[61] = new SqliteParameter("@p_internalConsumption", DbType.Boolean); p[61].Value = user.InternalConsumption;
				p[62] = new SqliteParameter("@p_icCustomerKeyId", DbType.String); p[62].Value = user.ICCustomerKeyId;
				p[63] = new SqliteParameter("@p_startupPasswordRequest", DbType.Boolean); p[63].Value = user.StartupPasswordRequest;
				// From here on the constructor takes the value directly, with no explicit DbType,
				// so each column's type is inferred from the runtime type of the property; the Guids
				// go as text, the form UserSelect reads back (a Guid parameter is stored as a blob).
				p[64] = new SqliteParameter("@p_isAdmin", user.IsAdmin);
				p[65] = new SqliteParameter("@p_pictureId", user.PictureId.ToString());
				p[66] = new SqliteParameter("@p_thumbId", user.ThumbId.ToString());
				p[67] = new SqliteParameter("@p_schedulerResource", user.SchedulerResource.ToString());
				p[68] = new SqliteParameter("@p_isPublicRelations", user.IsPublicRelations);
				p[69] = new SqliteParameter("@p_schedulerOwnEvents", user.SchedulerOwnEvents);

				// The 70-slot array goes to the shared helper together with q. Whatever the helper
				// returns becomes r and passes straight back to the caller.
				r = ExecuteCommand(q, p);
			}
			catch (Exception ex)
			{
				// The failure is logged before it is thrown again, so it is recorded even if a
				// caller higher up catches and ignores it.
				Log.Write(ex);
				// Throwing again leaves recovery to the caller. This method never returns normally
				// after an error, so r is never read unassigned.
				throw ex;
			}

			return r;
		}

		/// <summary>
		/// Removes the Users row whose Id equals user.Id. Only Id is read from the object, so a
		/// UserBE that carries just the Id is enough for this call.
		/// </summary>
		public int UserDelete(UserBE user)
		{
			// One slot for the single @p_id placeholder in the Where clause.
			SqliteParameter[] p = new SqliteParameter[1];
			string q = @"Delete from Users
						    Where
							    Id = @p_id;";
			int r;
			try
			{
				// A null user throws here, inside the try, and goes through the same log-and-throw
				// path as a database error.
				p[0] = new SqliteParameter("@p_id", DbType.Int32); p[0].Value = user.Id;

				// The same helper as UserUpdate runs the Delete. Its return value is handed back
				// unchanged.
				r = ExecuteCommand(q, p);
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				// The exception is thrown again after logging, so a failed delete is never
				// mistaken for a successful one.
				throw ex;
			}

			// A Delete that matches no row is not an error in SQL. No exception marks that case,
			// so any "did it exist" decision has to rest on this returned value or on the caller.
			return r;
		}
	}
}
