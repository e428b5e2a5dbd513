/*
 * Reads and writes sale-point settings and user rows in MySQL for the partial MySqlDA class. It
 * builds SQL text with named parameters and hands it to the class's GetDataRow and ExecuteCommand
 * helpers. SalePointSelect turns one joined row into a SalePointBE and fills in defaults when
 * optional data is absent. The three user methods share one pattern: fill a parameter array from a
 * UserBE, call SchedulerResourceProvider and ExtendableObjectDataProvider<UserBE> for the user's
 * linked data, then run the Users statement last. Every method logs any exception through
 * Log.Write and rethrows it to the caller.
 */
using System;
using System.Data;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Entities;
using Newtonsoft.Json.Linq;
using System.Linq;

using MySql.Data.MySqlClient;

using RalnoRa.Data.Providers;

namespace RalnoRa.Data
{
	public partial class MySqlDA
	{
		/// <summary>
		/// Builds a SalePointBE for one sale point of one configuration, or returns null when the
		/// lookup gives no row. The description comes from a per-sale-point column of XConfig, and
		/// the default price and payment type come from an optional XConfigSalePoints row.
		/// </summary>
		public SalePointBE SalePointSelect(int salePointId, int configId)
		{
			SalePointBE o;
			DataRow dr;
			MySqlParameter[] myParms = new MySqlParameter[2];

			// The sale point id is spliced into the column name, so salePointId 3 reads
			// XConfig.SalePoint3, and that column must exist or the query fails. The left join
			// keeps the XConfig row even when no XConfigSalePoints row matches. In that case
			// ifnull turns the missing values into 1, so config 5 with no entry for sale point 3
			// gives DefaultRetailPrice 1 and DefaultPaymentType 1.
			string sqlComm = 
				"select " +
				" XConfig.SalePoint" + salePointId.ToString() + " as Description, " +
				" cast(ifnull(XConfigSalePoints.DefaultRetailPrice,1) as signed) as DefaultRetailPrice, " +
				" cast(ifnull(XConfigSalePoints.DefaultPaymentType,1) as signed) as DefaultPaymentType " +
				" from XConfig " +
				" left join XConfigSalePoints on " +
				" 	XConfig.Id = XConfigSalePoints.ConfigId and " +
				" 	@p_id = XConfigSalePoints.Id " +
				" where XConfig.Id = @p_configId; ";

			try
			{
				myParms[0] = new MySqlParameter("@p_id", salePointId);
				myParms[1] = new MySqlParameter("@p_configId", configId);
				// Both parameters are passed and both are used by the query text above.
				dr = GetDataRow(sqlComm, myParms);
				// A null result from GetDataRow is passed on as null rather than as an empty
				// SalePointBE, so callers must check for it.
				if (dr != null)
				{
					// The returned object carries the two ids it was asked for, not values read
					// back from the row.
					o = new SalePointBE();
					o.Id = salePointId;
					o.ConfigId = configId;
					// When the per-sale-point description column is null, the description falls
					// back to translated text 706 followed by a space and the id, for example that
					// text plus " 3".
					if (!dr.IsNull("Description")) o.Description = dr["Description"].ToString();
					else o.Description = Language.Translate(706) + " " + o.Id.ToString();
					// The query casts these values to signed integers, and they are converted into
					// int through their string form.
					if (!dr.IsNull("DefaultRetailPrice")) o.DefaultRetailPrice = Convert.ToInt32(dr["DefaultRetailPrice"].ToString());
					if (!dr.IsNull("DefaultPaymentType")) o.DefaultPaymentType = Convert.ToInt32(dr["DefaultPaymentType"].ToString());
					return o;
				}
				return null;
			}
			catch (Exception ex)
			{
				// Any failure, including a missing SalePointN column, is logged here and then
				// rethrown, so the caller still receives the exception.
				Log.Write(ex);
				throw ex;
			}
		}

		#region Users
		/// <summary>
		/// Inserts one Users row from the UserBE, after first creating its linked scheduler
		/// resource and saving its extendable-object data. Returns the value that ExecuteCommand
		/// reports for the insert.
		/// </summary>
		public int UserInsert(UserBE user)
		{
			// The array holds exactly 70 parameters, indices 0 to 69, one for each placeholder in
			// the statement. Adding a column means growing this size, the column list, the values
			// list and the assignments together.
			MySqlParameter[] myParms = new MySqlParameter[70];

			string sqlComm = "Insert into Users(" +
				"    Id, GroupId, Name, Password, DefaultSerieId, DefaultDocumentTypeId, Address, PostalCode, City, State, Country, Vat, BI, LastSale, Limits, Commission," +
				"BirthDate, Phone, MobilePhone, Email, Obs, RegisterChange, RegisterCancel, Transfers, Supervisor, OpenDrawer, Discount, CloseAccount, PartialPayments, ImagePath, LastLogin, Logins, ChangePassword, " +
				"    XPrinter1, XPrinter2, XPrinter3, XPrinter4, XPrinter5, XPrinter6, XPrinter7, XPrinter8, XPrinter9, XPrinter10, " +
				"    XPrinter11, XPrinter12, XPrinter13, XPrinter14, XPrinter15, XPrinter16, XPrinter17, XPrinter18, XPrinter19, XPrinter20, " +
				"    SContaPrinterId, FContaPrinterId, Navigate, Manager, MaxDiscount, SalesKeyId, DeliveryMan, SyncStamp, InternalConsumption, ICCustomerKeyId, StartupPasswordRequest, IsAdmin, PictureId, ThumbId, SchedulerResource, IsPublicRelations, SchedulerOwnEvents " +
				" )" +
				"values(" +
				"    @p_id, @p_groupId, @p_name, @p_password, @p_defaultSerieId, @p_defaultDocumentTypeId, @p_address, @p_postalcode, @p_city, @p_state, @p_country, @p_vat, @p_bi, @p_lastSale, @p_limits, @p_commission," +
				"@p_birthDate, @p_phone, @p_mobilePhone, @p_email, @p_obs, @p_registerChange, @p_registerCancel, @p_transfers, @p_supervisor, @p_openDrawer, @p_discount, @p_closeAccount, @p_partialPayments, @p_imagePath, @p_lastLogin, @p_logins, @p_changePassword, " +
				"    @p_xPrinter1, @p_xPrinter2, @p_xPrinter3, @p_xPrinter4, @p_xPrinter5, @p_xPrinter6, @p_xPrinter7, @p_xPrinter8, @p_xPrinter9, @p_xPrinter10, " +
				"    @p_xPrinter11, @p_xPrinter12, @p_xPrinter13, @p_xPrinter14, @p_xPrinter15, @p_xPrinter16, @p_xPrinter17, @p_xPrinter18, @p_xPrinter19, @p_xPrinter20, " +
				"    @p_sContaPrinterId, @p_fContaPrinterId, @p_navigate, @p_manager, @p_maxDiscount, @p_salesKeyId, @p_deliveryMan, @p_syncStamp, @p_internalConsumption, @p_icCustomerKeyId, @p_startupPasswordRequest, @p_isAdmin, @p_pictureId, @p_thumbid, @p_schedulerResource, @p_isPublicRelations, @p_schedulerOwnEvents " +
				" );";

			try
			{
				int i;
				// Parameters are bound to placeholders by name, so the order of this array does
				// not follow the column order of the statement.
				myParms[0] = new MySqlParameter("@p_Id", user.Id);
				myParms[1] = new MySqlParameter("@p_GroupId", user.GroupId);
				myParms[2] = new MySqlParameter("@p_Name", user.Name);
				myParms[3] = new MySqlParameter("@p_Password", user.Password);
				myParms[4] = new MySqlParameter("@p_Address", user.Address);
				myParms[5] = new MySqlParameter("@p_PostalCode", user.PostalCode);
				myParms[6] = new MySqlParameter("@p_Vat", user.Vat);
				myParms[7] = new MySqlParameter("@p_BI", user.BI);
				myParms[8] = new MySqlParameter("@p_LastSale", user.LastSale);
				myParms[9] = new MySqlParameter("@p_Limits", user.Limits);
				myParms[10] = new MySqlParameter("@p_Commission", user.Commission);
				myParms[11] = new MySqlParameter("@p_BirthDate", user.BirthDate);
				myParms[12] = new MySqlParameter("@p_Phone", user.Phone);
				myParms[13] = new MySqlParameter("@p_MobilePhone", user.MobilePhone);
				myParms[14] = new MySqlParameter("@p_Email", user.Email);
				myParms[15] = new MySqlParameter("@p_Obs", user.Obs);
				myParms[16] = new MySqlParameter("@p_DefaultSerieId", user.DefaultSerieId);
				myParms[17] = new MySqlParameter("@p_RegisterChange", user.RegisterChange);
				myParms[18] = new MySqlParameter("@p_RegisterCancel", user.RegisterCancel);
				myParms[19] = new MySqlParameter("@p_Country", user.Country);
				myParms[20] = new MySqlParameter("@p_City", user.City);
				myParms[21] = new MySqlParameter("@p_State", user.State);
				myParms[22] = new MySqlParameter("@p_Transfers", user.Transfers);
				myParms[23] = new MySqlParameter("@p_Supervisor", user.Supervisor);
				myParms[24] = new MySqlParameter("@p_OpenDrawer", user.OpenDrawer);
				myParms[25] = new MySqlParameter("@p_Discount", user.Discount);
				myParms[26] = new MySqlParameter("@p_CloseAccount", user.CloseAccount);
				myParms[27] = new MySqlParameter("@p_PartialPayments", user.PartialPayments);
				myParms[28] = new MySqlParameter("@p_ImagePath", user.ImagePath);
				myParms[29] = new MySqlParameter("@p_LastLogin", user.LastLogin);
				myParms[30] = new MySqlParameter("@p_Logins", user.Logins);
				myParms[31] = new MySqlParameter("@p_ChangePassword", user.ChangePassword);
				myParms[32] = new MySqlParameter("@p_XPrinter1", user.XPrinter1);
				myParms[33] = new MySqlParameter("@p_XPrinter2", user.XPrinter2);
				myParms[34] = new MySqlParameter("@p_XPrinter3", user.XPrinter3);
				myParms[35] = new MySqlParameter("@p_XPrinter4", user.XPrinter4);
				myParms[36] = new MySqlParameter("@p_XPrinter5", user.XPrinter5);
				myParms[37] = new MySqlParameter("@p_XPrinter6", user.XPrinter6);
				myParms[38] = new MySqlParameter("@p_XPrinter7", user.XPrinter7);
				myParms[39] = new MySqlParameter("@p_XPrinter8", user.XPrinter8);
				myParms[40] = new MySqlParameter("@p_XPrinter9", user.XPrinter9);
				myParms[41] = new MySqlParameter("@p_XPrinter10", user.XPrinter10);
				myParms[42] = new MySqlParameter("@p_XPrinter11", user.XPrinter11);
				myParms[43] = new MySqlParameter("@p_XPrinter12", user.XPrinter12);
				myParms[44] = new MySqlParameter("@p_XPrinter13", user.XPrinter13);
				myParms[45] = new MySqlParameter("@p_XPrinter14", user.XPrinter14);
				myParms[46] = new MySqlParameter("@p_XPrinter15", user.XPrinter15);
				myParms[47] = new MySqlParameter("@p_XPrinter16", user.XPrinter16);
				myParms[48] = new MySqlParameter("@p_XPrinter17", user.XPrinter17);
				myParms[49] = new MySqlParameter("@p_XPrinter18", user.XPrinter18);
				myParms[50] = new MySqlParameter("@p_XPrinter19", user.XPrinter19);
				myParms[51] = new MySqlParameter("@p_XPrinter20", user.XPrinter20);
				myParms[52] = new MySqlParameter("@p_SContaPrinterId", user.SContaPrinterId);
				myParms[53] = new MySqlParameter("@p_FContaPrinterId", user.FContaPrinterId);
				myParms[54] = new MySqlParameter("@p_DefaultDocumentTypeId", user.DefaultDocumentTypeId);
				myParms[55] = new MySqlParameter("@p_Navigate", user.Navigate);
				myParms[56] = new MySqlParameter("@p_Manager", user.Manager);
				myParms[57] = new MySqlParameter("@p_MaxDiscount", user.MaxDiscount);
				myParms[58] = new MySqlParameter("@p_salesKeyId", user.SalesKeyId);
				myParms[59] = new MySqlParameter("@p_deliveryMan", user.DeliveryMan);
				// SyncStamp is set to the current local time at the moment of the call, not to a
				// value taken from the user object.
				myParms[60] = new MySqlParameter("@p_syncStamp", DateTime.Now);
				myParms[61] = new MySqlParameter("@p_internalConsumption", user.InternalConsumption);
				myParms[62] = new MySqlParameter("@p_icCustomerKeyId", user.ICCustomerKeyId);
				myParms[63] = new MySqlParameter("@p_startupPasswordRequest", user.StartupPasswordRequest);
				myParms[64] = new MySqlParameter("@p_isAdmin", user.IsAdmin);
				myParms[65] = new MySqlParameter("@p_pictureId", user.PictureId);
				myParms[66] = new MySqlParameter("@p_thumbId", user.ThumbId);
				myParms[67] = new MySqlParameter("@p_schedulerResource", user.SchedulerResource);
				myParms[68] = new MySqlParameter("@p_isPublicRelations", user.IsPublicRelations);
				myParms[69] = new MySqlParameter("@p_schedulerOwnEvents", user.SchedulerOwnEvents);
				
				// A scheduler resource is created only when IsSchedulerResource is set. It
				// receives the user's SchedulerResource, name, thumbnail id and the UserBE type.
				if(user.IsSchedulerResource)
				{
					new SchedulerResourceProvider().InsertSchedulerResource(user.SchedulerResource, user.Name, user.ThumbId, typeof(UserBE));
				}

				// The linked extendable data is saved before the Users row is inserted. This
				// method opens no transaction, so these earlier writes are separate from the
				// insert that follows.
				new ExtendableObjectDataProvider<UserBE>().Save(user,false);

				// The Users statement runs last, and an exception it throws is logged and rethrown
				// like any other.
				i = ExecuteCommand(sqlComm, myParms);
				return i;
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				throw ex;
			}
		}

		/// <summary>
		/// Rewrites every column of the Users row whose Id equals user.Id, after updating the
		/// linked scheduler resource and extendable data. Because the statement sets all columns,
		/// fields left unset on the object are written as they stand.
		/// </summary>
		public int UserUpdate(UserBE user)
		{
			// Uses the same 70-parameter layout as UserInsert. The two parameter lists must stay
			// in step with each other and with their SQL.
			MySqlParameter[] myParms = new MySqlParameter[70];

			string sqlComm = "Update Users" +
				"    Set " +
				"        GroupId = @p_groupId, Name = @p_name, Password = @p_password, DefaultSerieId = @p_defaultSerieId," +
				"DefaultDocumentTypeId = @p_defaultDocumentTypeId, Address = @p_address, PostalCode = @p_postalCode, City = @p_city, State = @p_state, Country = @p_country, Vat = @p_vat, BI = @p_bi," +
				"LastSale = @p_lastSale, Limits = @p_limits, Commission = @p_commission, BirthDate = @p_birthDate, Phone = @p_phone, MobilePhone = @p_mobilePhone, Email = @p_email, Obs = @p_obs," +
				"RegisterChange = @p_registerChange, RegisterCancel = @p_registerCancel, Transfers = @p_transfers, Supervisor = @p_supervisor, OpenDrawer = @p_openDrawer," +
				"Discount = @p_discount, CloseAccount = @p_closeAccount, PartialPayments = @p_partialPayments, ImagePath = @p_imagePath, LastLogin = @p_lastLogin, Logins = @p_logins, ChangePassword = @p_changePassword, " +
				"        XPrinter1 = @p_xPrinter1, XPrinter2 = @p_xPrinter2, XPrinter3 = @p_xPrinter3, XPrinter4 = @p_xPrinter4, XPrinter5 = @p_xPrinter5, " +
				"        XPrinter6 = @p_xPrinter6, XPrinter7 = @p_xPrinter7, XPrinter8 = @p_xPrinter8, XPrinter9 = @p_xPrinter9, XPrinter10 = @p_xPrinter10, " +
				"        XPrinter11 = @p_xPrinter11, XPrinter12 = @p_xPrinter12, XPrinter13 = @p_xPrinter13, XPrinter14 = @p_xPrinter14, XPrinter15 = @p_xPrinter15, " +
				"        XPrinter16 = @p_xPrinter16, XPrinter17 = @p_xPrinter17, XPrinter18 = @p_xPrinter18, XPrinter19 = @p_xPrinter19, XPrinter20 = @p_xPrinter20, " +
				"        SContaPrinterId = @p_SContaPrinterId, FContaPrinterId = @p_FContaPrinterId, Navigate = @p_navigate, Manager = @p_manager, MaxDiscount = @p_maxDiscount, SalesKeyId = @p_salesKeyId, DeliveryMan = @p_deliveryMan, SyncStamp = @p_syncStamp, " +
				"        InternalConsumption = @p_internalConsumption, ICCustomerKeyId = @p_icCustomerKeyId, StartupPasswordRequest = @p_startupPasswordRequest, IsAdmin = @p_isAdmin, PictureId = @p_pictureId, ThumbId = @p_thumbId, SchedulerResource = @p_schedulerResource, IsPublicRelations = @p_isPublicRelations, SchedulerOwnEvents = @p_schedulerOwnEvents " +
				"    Where " +
				"        Id = @p_id;";

			try
			{
				int i;
				myParms[0] = new MySqlParameter("@p_Id", user.Id);
				myParms[1] = new MySqlParameter("@p_GroupId", user.GroupId);
				myParms[2] = new MySqlParameter("@p_Name", user.Name);
				myParms[3] = new MySqlParameter("@p_Password", user.Password);
				myParms[4] = new MySqlParameter("@p_Address", user.Address);
				myParms[5] = new MySqlParameter("@p_PostalCode", user.PostalCode);
				myParms[6] = new MySqlParameter("@p_Vat", user.Vat);
				myParms[7] = new MySqlParameter("@p_BI", user.BI);
				myParms[8] = new MySqlParameter("@p_LastSale", user.LastSale);
				myParms[9] = new MySqlParameter("@p_Limits", user.Limits);
				myParms[10] = new MySqlParameter("@p_Commission", user.Commission);
				myParms[11] = new MySqlParameter("@p_BirthDate", user.BirthDate);
				myParms[12] = new MySqlParameter("@p_Phone", user.Phone);
				myParms[13] = new MySqlParameter("@p_MobilePhone", user.MobilePhone);
				myParms[14] = new MySqlParameter("@p_Email", user.Email);
				myParms[15] = new MySqlParameter("@p_Obs", user.Obs);
				myParms[16] = new MySqlParameter("@p_DefaultSerieId", user.DefaultSerieId);
				myParms[17] = new MySqlParameter("@p_RegisterChange", user.RegisterChange);
				myParms[18] = new MySqlParameter("@p_RegisterCancel", user.RegisterCancel);
				myParms[19] = new MySqlParameter("@p_Country", user.Country);
				myParms[20] = new MySqlParameter("@p_City", user.City);
				myParms[21] = new MySqlParameter("@p_State", user.State);
				myParms[22] = new MySqlParameter("@p_Transfers", user.Transfers);
				myParms[23] = new MySqlParameter("@p_Supervisor", user.Supervisor);
				myParms[24] = new MySqlParameter("@p_OpenDrawer", user.OpenDrawer);
				myParms[25] = new MySqlParameter("@p_Discount", user.Discount);
				myParms[26] = new MySqlParameter("@p_CloseAccount", user.CloseAccount);
				myParms[27] = new MySqlParameter("@p_PartialPayments", user.PartialPayments);
				myParms[28] = new MySqlParameter("@p_ImagePath", user.ImagePath);
				myParms[29] = new MySqlParameter("@p_LastLogin", user.LastLogin);
				myParms[30] = new MySqlParameter("@p_Logins", user.Logins);
				myParms[31] = new MySqlParameter("@p_ChangePassword", user.ChangePassword);
				myParms[32] = new MySqlParameter("@p_XPrinter1", user.XPrinter1);
				myParms[33] = new MySqlParameter("@p_XPrinter2", user.XPrinter2);
				myParms[34] = new MySqlParameter("@p_XPrinter3", user.XPrinter3);
				myParms[35] = new MySqlParameter("@p_XPrinter4", user.XPrinter4);
				myParms[36] = new MySqlParameter("@p_XPrinter5", user.XPrinter5);
				myParms[37] = new MySqlParameter("@p_XPrinter6", user.XPrinter6);
				myParms[38] = new MySqlParameter("@p_XPrinter7", user.XPrinter7);
				myParms[39] = new MySqlParameter("@p_XPrinter8", user.XPrinter8);
				myParms[40] = new MySqlParameter("@p_XPrinter9", user.XPrinter9);
				myParms[41] = new MySqlParameter("@p_XPrinter10", user.XPrinter10);
				myParms[42] = new MySqlParameter("@p_XPrinter11", user.XPrinter11);
				myParms[43] = new MySqlParameter("@p_XPrinter12", user.XPrinter12);
				myParms[44] = new MySqlParameter("@p_XPrinter13", user.XPrinter13);
				myParms[45] = new MySqlParameter("@p_XPrinter14", user.XPrinter14);
				myParms[46] = new MySqlParameter("@p_XPrinter15", user.XPrinter15);
				myParms[47] = new MySqlParameter("@p_XPrinter16", user.XPrinter16);
				myParms[48] = new MySqlParameter("@p_XPrinter17", user.XPrinter17);
				myParms[49] = new MySqlParameter("@p_XPrinter18", user.XPrinter18);
				myParms[50] = new MySqlParameter("@p_XPrinter19", user.XPrinter19);
				myParms[51] = new MySqlParameter("@p_XPrinter20", user.XPrinter20);
				myParms[52] = new MySqlParameter("@p_SContaPrinterId", user.SContaPrinterId);
				myParms[53] = new MySqlParameter("@p_FContaPrinterId", user.FContaPrinterId);
				myParms[54] = new MySqlParameter("@p_DefaultDocumentTypeId", user.DefaultDocumentTypeId);
				myParms[55] = new MySqlParameter("@p_Navigate", user.Navigate);
				myParms[56] = new MySqlParameter("@p_Manager", user.Manager);
				myParms[57] = new MySqlParameter("@p_MaxDiscount", user.MaxDiscount);
				myParms[58] = new MySqlParameter("@p_salesKeyId", user.SalesKeyId);
				myParms[59] = new MySqlParameter("@p_deliveryMan", user.DeliveryMan);
				// As in the insert, every update refreshes SyncStamp to the current local time, so
				// any change to a user moves its stamp forward.
				myParms[60] = new MySqlParameter("@p_syncStamp", DateTime.Now);
				myParms[61] = new MySqlParameter("@p_internalConsumption", user.InternalConsumption);
				myParms[62] = new MySqlParameter("@p_icCustomerKeyId", user.ICCustomerKeyId);
				myParms[63] = new MySqlParameter("@p_startupPasswordRequest", user.StartupPasswordRequest);
				myParms[64] = new MySqlParameter("@p_isAdmin", user.IsAdmin);
				myParms[65] = new MySqlParameter("@p_pictureId", user.PictureId);
				myParms[66] = new MySqlParameter("@p_thumbId", user.ThumbId);
				myParms[67] = new MySqlParameter("@p_schedulerResource", user.SchedulerResource);
				myParms[68] = new MySqlParameter("@p_isPublicRelations", user.IsPublicRelations);
				myParms[69] = new MySqlParameter("@p_schedulerOwnEvents", user.SchedulerOwnEvents);

				// Unlike the insert, the scheduler provider is always called here and receives
				// IsSchedulerResource as an argument, so the provider decides what happens when
				// the flag is off.
				new SchedulerResourceProvider().UpdateSchedulerResource(user.IsSchedulerResource, user.SchedulerResource, user.Name, user.ThumbId, typeof(UserBE), false);

				new ExtendableObjectDataProvider<UserBE>().Save(user, false);

				// The row is matched only by Id. The Id itself is never changed, because it
				// appears only in the where clause.
				i = ExecuteCommand(sqlComm, myParms);
				return i;
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				throw ex;
			}
		}

		/// <summary>
		/// Removes a user's scheduler resource, extendable data and Users row, in that order. The
		/// scheduler resource is chosen by user.SchedulerResource, and only user.Id selects the
		/// Users row.
		/// </summary>
		public int UserDelete(UserBE user)
		{
			MySqlParameter[] myParms = new MySqlParameter[1];

			string sqlComm = "Delete from Users" +
				"    Where" +
				"        Id = @p_id;";

			try
			{
				int i;

				// The linked data is deleted before the Users row, and no transaction wraps the
				// three deletes.
				new SchedulerResourceProvider().DeleteSchedulerResource(user.SchedulerResource, false);

				new ExtendableObjectDataProvider<UserBE>().Delete(user);

				myParms[0] = new MySqlParameter("@p_id", user.Id);
				// Returns ExecuteCommand's result for the delete. The linked-data deletes have
				// already been attempted even if no Users row matches the Id.
				i = ExecuteCommand(sqlComm, myParms);
				return i;
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				throw ex;
			}
		}
		#endregion
	}
}
