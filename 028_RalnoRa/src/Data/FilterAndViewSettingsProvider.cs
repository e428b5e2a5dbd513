/*
 * Reads and writes FilterAndViewSettings rows through a DbUniversal connection, and maps each
 * result row to an entity in GetFromDataRow. The list queries can filter by asset type, or by a
 * visibility rule that joins AssetsGroupPermissions to decide which settings a user or group may
 * see. Deleting by guid also removes the matching group-permission rows. Read errors are logged
 * and then either rethrown or turned into a null result, depending on the method. Write errors are
 * logged and reported as false, except in Insert, which rolls back its transaction and rethrows.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
	public class FilterAndViewSettingsProvider: IEntityProvider<FilterAndViewSettings>
	{		
		#region Constructor

		/// <summary>
		/// Database all queries run against, fixed at construction; the parameterless constructor
		/// takes whichever Db.CurrentDatabase is set at that moment.
		/// </summary>
		private DbUniversal _currentDb;
		public FilterAndViewSettingsProvider ()
		{
			_currentDb = Db.CurrentDatabase;
		}
		
		public FilterAndViewSettingsProvider (DbUniversal context)
		{
			_currentDb = context;
		}
        #endregion
        
        /// <summary>
        /// Returns null when no row has this guid, but rethrows after logging if the query itself
        /// fails.
        /// </summary>
        public FilterAndViewSettings Get (string guid)
		{
			FilterAndViewSettings entity;
			
			DataRow dr;
			String query;
			System.Data.Common.DbParameter[] parameters = new System.Data.Common.DbParameter[1];
			
			query = @"Select     Guid, Description, UserId, AssetsType, PermissionType, FilterAndViewData, TypeName     " +
                    @"From FilterAndViewSettings    Where        Guid = @p_guid;";
			
			try {
				parameters [0] = _currentDb.CreateParameter ("@p_guid", guid);
				
				dr = _currentDb.GetDataRow (query, parameters);
				if (dr != null) {
					entity = GetFromDataRow (dr);
					return entity;
				} else
					return null;
			} catch (Exception ex) {
				Log.Write (ex);
				throw ex;
			}
		}
		
		/// <summary>
		/// Unlike Get, a failure here is logged and yields null rather than an exception, so
		/// callers must handle both null and an empty list.
		/// </summary>
		public List<FilterAndViewSettings> GetAll ()
		{
			try {
				var dt = _currentDb.GetDataTable ("select * from FilterAndViewSettings ;");
				
				var cl = new List<FilterAndViewSettings> ();
				FilterAndViewSettings entity;
				
				for (int iCount = 0; iCount < dt.Rows.Count; iCount++) {
					var dr = dt.Rows [iCount];
					entity = GetFromDataRow (dr);
					cl.Add (entity);
				}
			
				return cl;
			} catch (Exception ex) {
				Log.Write (ex);
				return null;
			}
		}
        #region Extended methods
		
		/// <summary>
		/// The enum value is passed as the parameter value and compared with the stored AssetsType
		/// column, which GetFromDataRow reads back as an integer.
		/// </summary>
		public List<FilterAndViewSettings> GetAll (AssetsType assType)
		{
			try {
				var query = "SELECT * FROM FilterAndViewSettings WHERE AssetsType = @p_assType;";
				
				System.Data.Common.DbParameter[] dbParameters = new System.Data.Common.DbParameter[1];
				dbParameters [0] = _currentDb.CreateParameter ("@p_assType", assType); 
				
				var dt = _currentDb.GetDataTable (query, dbParameters);
				
				var cl = new List<FilterAndViewSettings > ();
				FilterAndViewSettings entity;
				
				for (int iCount = 0; iCount < dt.Rows.Count; iCount++) {
					var dr = dt.Rows [iCount];
					entity = GetFromDataRow (dr);
					cl.Add (entity);
				}
			
				return cl;
			} catch (Exception ex) {
				Log.Write (ex);
				return null;
			}
		}
		
		/// <summary>
		/// A setting is visible when PermissionType is 0 (everyone), 1 with UserId equal to userId,
		/// or 2 with a group-permission row for groupId, restricted here to one TypeName and
		/// AssetsType.
		/// </summary>
		public List<FilterAndViewSettings> GetAllFiltersAndViews(String typeName, AssetsType assetsType, int userId, int groupId)
		{
			List<FilterAndViewSettings> list = new List<FilterAndViewSettings>();
			
			FilterAndViewSettings entity;
			
			DataRow dr;
			String query;
			System.Data.Common.DbParameter[] parameters = new System.Data.Common.DbParameter[4];
			
			// The left join keeps settings that have no group-permission rows, and the DISTINCT
			// subquery collapses the extra rows a setting gets when several groups are linked to
			// it. Example: a PermissionType 0 setting linked to groups 3 and 5 yields two joined
			// rows but one guid, so it is returned once.
			query = "SELECT T1.Guid, T1.Description, T1.FilterAndViewData, T1.UserId, T1.PermissionType, T1.TypeName, T1.AssetsType " +
					"FROM    filterandviewsettings AS T1    INNER JOIN    (Select distinct f.Guid" +
					"        From filterandviewsettings f left join assetsgrouppermissions a on f.Guid = a.Guid" +
					"        Where" +
					"            f.TypeName = @p_typeName and" +
					"            f.AssetsType = @p_assetsType and" +
					"            (PermissionType = 0 or" +
					"            (PermissionType = 1 and f.UserId = @p_userId) or" +
					"            (PermissionType = 2 and a.GroupId = @p_groupId))) AS GUIDS ON T1.Guid = Guids.Guid;";
					
			try {
				parameters[0] = _currentDb.CreateParameter("@p_typeName", typeName);
				parameters[1] = _currentDb.CreateParameter("@p_assetsType", assetsType);
				parameters[2] = _currentDb.CreateParameter("@p_userId", userId);
				parameters[3] = _currentDb.CreateParameter("@p_groupId", groupId);
					
				var dt = _currentDb.GetDataTable (query, parameters);

				for (int iCount = 0; iCount < dt.Rows.Count; iCount++) {
					dr = dt.Rows [iCount];
					entity = GetFromDataRow (dr);
					list.Add(entity);
				}
				
				return list;
			} catch (Exception ex) {
				Log.Write (ex);
				throw ex;
			}
			
		}
		
		/// <summary>
		/// Applies the same visibility rule as the overload above, but across every TypeName and
		/// AssetsType.
		/// </summary>
		public List<FilterAndViewSettings> GetAllFiltersAndViews(int userId, int groupId)
		{
			List<FilterAndViewSettings> list = new List<FilterAndViewSettings>();
			
			FilterAndViewSettings entity;
			
			DataRow dr;
			String query;
			System.Data.Common.DbParameter[] parameters = new System.Data.Common.DbParameter[2];
			
			query = "SELECT T1.Guid, T1.Description, T1.FilterAndViewData, T1.UserId, T1.PermissionType, T1.TypeName, T1.AssetsType " +
					"FROM    filterandviewsettings AS T1    INNER JOIN    (Select distinct f.Guid" +
					"        From filterandviewsettings f left join assetsgrouppermissions a on f.Guid = a.Guid" +
					"        Where" +
					"            (PermissionType = 0 or" +
					"            (PermissionType = 1 and f.UserId = @p_userId) or" +
					"            (PermissionType = 2 and a.GroupId = @p_groupId))) AS GUIDS ON T1.Guid = Guids.Guid;";
					
			try {
				parameters[0] = _currentDb.CreateParameter("@p_userId", userId);
				parameters[1] = _currentDb.CreateParameter("@p_groupId", groupId);
					
				var dt = _currentDb.GetDataTable (query, parameters);

				for (int iCount = 0; iCount < dt.Rows.Count; iCount++) {
					dr = dt.Rows [iCount];
					entity = GetFromDataRow (dr);
					list.Add(entity);
				}
				
				return list;
			} catch (Exception ex) {
				Log.Write (ex);
				throw ex;
			}
			
		}
		
		#endregion
		
		public bool Delete (FilterAndViewSettings Entity)
		{
			System.Data.Common.DbParameter[] parameters = new System.Data.Common.DbParameter[1];
			String query = @"Delete from FilterAndViewSettings Where Guid = @p_guid;" +
						   @"Delete from AssetsGroupPermissions where Guid = @p_guid;";
			
			try {
				parameters [0] = _currentDb.CreateParameter ("@p_guid", Entity.Guid);
				_currentDb.ExecuteCommand (query, parameters);
				return true;
			} catch (Exception ex) {
				Log.Write (ex);
				return false;
			}
		}
		
		#region Extended methods
		
		/// <summary>
		/// Removes only FilterAndViewSettings rows with exactly this TypeName;
		/// AssetsGroupPermissions rows for those guids are left in place. A TypeName saved with a
		/// SaveId prefix will not match the bare name.
		/// </summary>
		public bool DeleteFromTypeName(string typeName)
		{
			System.Data.Common.DbParameter[] parameters = new System.Data.Common.DbParameter[1];
			String query = @"Delete from FilterAndViewSettings Where TypeName = @p_typeName ";
			
			try {
				parameters [0] = _currentDb.CreateParameter ("@p_typeName", typeName);
				_currentDb.ExecuteCommand (query, parameters);
				return true;
			} catch (Exception ex) {
				Log.Write (ex);
				return false;
			}
		}
		
		/// <summary>
		/// Same two-statement delete as the entity overload, for callers that hold only the guid.
		/// </summary>
		public bool Delete(string guid)
		{
			System.Data.Common.DbParameter[] parameters = new System.Data.Common.DbParameter[1];
			String query = @"Delete from FilterAndViewSettings Where Guid = @p_guid;" +
						   @"Delete from AssetsGroupPermissions where Guid = @p_guid;";
			
			try {
				parameters [0] = _currentDb.CreateParameter ("@p_guid", guid);
				_currentDb.ExecuteCommand (query, parameters);
				return true;
			} catch (Exception ex) {
				Log.Write (ex);
				return false;
			}
		}
		#endregion
		
		/// <summary>
		/// isNew chooses between an insert and an update keyed on Guid. The return value does not
		/// check how many rows changed, so an update of a missing guid still returns true when no
		/// exception occurs.
		/// </summary>
		public bool Save (FilterAndViewSettings Entity, bool isNew)
		{
			try {
				System.Data.Common.DbParameter[] parameters = new System.Data.Common.DbParameter[7];
				String query;
				
				if (isNew) {
					query = "insert into FilterAndViewSettings (Guid, Description, UserId, AssetsType, PermissionType, FilterAndViewData, TypeName) values(@p_guid, @p_description, @p_userId, @p_assetsType, @p_permissionType, @p_filterAndViewData, @p_typeName)";
				} else {
					query = @"update FilterAndViewSettings   set        Description = @p_description, UserId = @p_userId, AssetsType = @p_assetsType, PermissionType = @p_permissionType, FilterAndViewData = @p_filterAndViewData, TypeName = @p_typeName    Where         Guid = @p_guid;";
				}
				parameters [0] = _currentDb.CreateParameter ("@p_guid", Entity.Guid);
				parameters [1] = _currentDb.CreateParameter ("@p_description", Entity.Description);
				parameters [2] = _currentDb.CreateParameter ("@p_userId", Entity.UserId);
				parameters [3] = _currentDb.CreateParameter ("@p_assetsType", Entity.AssetsType);
				parameters [4] = _currentDb.CreateParameter ("@p_permissionType", Entity.PermissionType);
				parameters [5] = _currentDb.CreateParameter ("@p_filterAndViewData", Entity.FilterAndViewData);
				// When SaveId is set, it is prefixed to the stored TypeName. Example: SaveId "A1"
				// and TypeName "Grid" store "A1Grid", and GetFromDataRow then returns "A1Grid" as
				// TypeName.
				if (string.IsNullOrEmpty(Entity.SaveId))
					parameters [6] = _currentDb.CreateParameter ("@p_typeName", Entity.TypeName);
				else
					parameters[6] = _currentDb.CreateParameter ("@p_typeName", Entity.SaveId + Entity.TypeName);
				
				_currentDb.ExecuteCommand (query, parameters);
				return true;
			} catch (Exception ex) {
				Log.Write (ex);
				return false;
			}
		}
		
		public void Fill (FilterAndViewSettings Entity)
		{
			throw new NotImplementedException();
		}
		
		#region Extended methods
		
		/// <summary>
		/// Each group-permission row for the guid is resolved to a UserGroupBE through a
		/// UserGroupProvider that shares this connection. Whatever that provider returns is added,
		/// one entry per row.
		/// </summary>
		public ObservableCollection<UserGroupBE> GetGroups (string guid)
		{
			ObservableCollection<UserGroupBE> list = new ObservableCollection<UserGroupBE> ();
			
			DataRow dr;
			String query;
			System.Data.Common.DbParameter[] parameters = new System.Data.Common.DbParameter[1];
			
			query = "select * from assetsgrouppermissions where Guid = @p_guid;";
			
			try {
				parameters [0] = _currentDb.CreateParameter ("@p_guid", guid);
				var dt = _currentDb.GetDataTable (query, parameters);

				for (int iCount = 0; iCount < dt.Rows.Count; iCount++) {
					dr = dt.Rows [iCount];
					
					int GroupId = 0;
					// A null GroupId is looked up as group 0 instead of being skipped.
					if(!dr.IsNull("GroupId"))
						GroupId = Convert.ToInt32(dr["GroupId"].ToString());
					
					UserGroupProvider p = new UserGroupProvider(_currentDb);
					list.Add(p.Get(GroupId));
				}
				return list;
			} catch (Exception ex) {
				Log.Write (ex);
				throw ex;
			}
		}
		
		/// <summary>
		/// Upserts every setting inside one transaction, so a failure on any item rolls back the
		/// whole batch before rethrowing. An empty list only opens and commits the transaction.
		/// </summary>
		public void Insert(List<FilterAndViewSettings> data)
		{		
			_currentDb.StartTransaction();
			
			try {
				foreach (var filterAndView in data) {
					System.Data.Common.DbParameter[] parameters = new System.Data.Common.DbParameter[7];
					// Insert or Update.
					string query = "INSERT INTO FilterAndViewSettings (Guid, Description, UserId, AssetsType, PermissionType, FilterAndViewData, TypeName) "
								 + "VALUES(@p_guid, @p_description, @p_userId, @p_assetsType, @p_permissionType, @p_filterAndViewData, @p_typeName) "
								 + "ON DUPLICATE KEY UPDATE Guid = @p_guid, Description = @p_description, UserId = @p_userId, AssetsType = @p_assetsType, "
								 + "PermissionType = @p_permissionType, FilterAndViewData = @p_filterAndViewData, TypeName = @p_typeName";

					parameters[0] = _currentDb.CreateParameter ("@p_guid", filterAndView.Guid);
					parameters[1] = _currentDb.CreateParameter ("@p_description", filterAndView.Description);
					parameters[2] = _currentDb.CreateParameter ("@p_userId", filterAndView.UserId);
					parameters[3] = _currentDb.CreateParameter ("@p_assetsType", filterAndView.AssetsType);
					parameters[4] = _currentDb.CreateParameter ("@p_permissionType", filterAndView.PermissionType);
					parameters[5] = _currentDb.CreateParameter ("@p_filterAndViewData", filterAndView.FilterAndViewData);
					// TypeName is stored as given; unlike Save, no SaveId prefix is applied here.
					parameters[6] = _currentDb.CreateParameter ("@p_typeName", filterAndView.TypeName);
					_currentDb.ExecuteCommand (query, parameters);
				}
				_currentDb.CommitTransaction();
			} catch (Exception ex)
			{
				_currentDb.RollbackTransaction();
				Log.Write (ex);
				throw ex;
			}
		}
		
		#endregion
		
		/// <summary>
		/// Guid is read without a null check, while every other column is copied only when it is
		/// non-null, so null columns keep the new entity's defaults. Numeric columns go through
		/// ToString and Convert.ToInt32, which throws if a stored value is not an integer string.
		/// </summary>
		private FilterAndViewSettings GetFromDataRow (DataRow dr)
		{
			FilterAndViewSettings entity = new FilterAndViewSettings ();
			
			entity.Guid = dr ["Guid"].ToString ();
			if (!dr.IsNull ("Description"))
				entity.Description = dr ["Description"].ToString ();
			if (!dr.IsNull ("UserId"))
				entity.UserId = Convert.ToInt32 (dr ["UserId"].ToString ());
			if (!dr.IsNull ("AssetsType"))
				entity.AssetsType = (AssetsType) Convert.ToInt32 (dr ["AssetsType"].ToString ());
			if (!dr.IsNull ("PermissionType"))
				entity.PermissionType = Convert.ToInt32 (dr ["PermissionType"].ToString ());
			if (!dr.IsNull ("FilterAndViewData"))
				entity.FilterAndViewData = dr ["FilterAndViewData"].ToString ();
			if (!dr.IsNull ("TypeName"))
				entity.TypeName = dr ["TypeName"].ToString ();
			
			return entity;
		}
	}
    
}
