#region

using System;
using System.Collections.Generic;
using System.Data.Common;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using DbParameter = System.Data.Common.DbParameter;
using IDbDataParameter = System.Data.IDbDataParameter;

#endregion

namespace RalnoRa.Data
{
	/// <summary>
	/// Tax types are keyed by KeyId alone. Every insert and update stamps SyncStamp with the local
	/// time, so GetCloudSyncStatus counts the row as not synced until CloudSyncStamp equals it.
	/// </summary>
	public class TaxTypeProvider : IEntityProvider<XConfigTaxTypeBE>, IEntityProvider<XConfigTaxTypeBE, string>
	{
		private DbUniversal _currentDb;

		/// <summary>
		/// Constructor for this class
		/// </summary>
		public TaxTypeProvider() { _currentDb = Db.CurrentDatabase; }

		public TaxTypeProvider(DbUniversal context) { _currentDb = context; }

		#region IEntityProvider<XConfigTaxTypeBE,string> Members

		/// <summary>
		/// Retrieves the entity with the specified id from the datasource
		/// </summary>
		/// <param name="KeyId"></param>
		/// <returns>the requested entity</returns>
		public XConfigTaxTypeBE Get(string KeyId)
		{
			var parameters = new DbParameter[1];

			// Returns null when no row matches. The selected KeyId column is not read.
			var command = @"select 
                    KeyId, Description
                              from xconfigtaxestypes
                              Where KeyId = @p_keyId          ";
			try
			{
				parameters[0] = _currentDb.CreateParameter("@p_keyId", KeyId);

				System.Data.DataRow result = _currentDb.GetDataRow(command, parameters);

				var taxType = new XConfigTaxTypeBE();

				if (result != null)
				{
					// KeyId comes from the argument, upper-cased. A lookup of "abc" returns "ABC"
					// whatever casing is stored.
					taxType.KeyId = KeyId.ToUpper();
					if (!result.IsNull("Description")) taxType.Description = result["Description"].ToString();
					else taxType.Description                               = "";

					return taxType;
				}

				return null;
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				throw ex;
			}
		}

		/// <summary>
		/// Retrieves all the entities from the datasource
		/// </summary>
		/// <returns>a List of XConfigTaxTypeBE objects, or an empty list</returns>
		public List<XConfigTaxTypeBE> GetAll()
		{
			var taxTypes = new List<XConfigTaxTypeBE>();

			// There is no ORDER BY, so rows come back in whatever order the database returns. A
			// null Description becomes "".
			System.Data.DataTable result =
				_currentDb
					.GetDataTable("select KeyId, Description from XConfigTaxesTypes;");

			XConfigTaxTypeBE taxType = null;

			if (result != null)
				for (var i = 0; i < result.Rows.Count; i++)
				{
					taxType             = new XConfigTaxTypeBE();
					taxType.KeyId       = result.Rows[i]["KeyId"].ToString();
					taxType.Description = result.Rows[i]["Description"].ToString();
					taxTypes.Add(taxType);
				}

			return taxTypes;
		}

		/// <summary>
		/// Deletes the specified taxType
		/// </summary>
		/// <param name="taxType"></param>
		/// <returns>true if successful, false otherwise.</returns>
		public bool Delete(XConfigTaxTypeBE taxType)
		{
			var parameters = new DbParameter[1];

			// No usage check is made before deleting. Returns true whether or not a row matched;
			// only a database error throws.
			var command = @"delete from xconfigtaxestypes Where KeyId = @p_keyId;";
			try
			{
				parameters[0] = _currentDb.CreateParameter("@p_keyId", taxType.KeyId);
				_currentDb.ExecuteCommand(command, parameters);

				return true;
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				throw ex;
			}
		}

		/// <summary>
		/// Saves the specified Entity to the data source
		/// </summary>
		/// <param name="Entity"></param>
		/// <param name="isNew">if true, forces an insert, else does an update.</param>
		public bool Save(XConfigTaxTypeBE Entity, bool isNew)
		{
			try
			{
				if (isNew)
					Insert(Entity);
				else
					Update(Entity);

				return true;
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				throw ex;
			}
		}

		/// <summary>
		/// Inserts the Entity into the data source.
		/// </summary>
		/// <param name="taxType"></param>
		private void Insert(XConfigTaxTypeBE taxType)
		{
			var parameters = new DbParameter[3];

			var command = @"insert into xconfigtaxestypes
		          (
					KeyId, Description, SyncStamp
					          )
					          values
					          (
					@p_keyId, @p_description, @p_syncStamp
					          )";
			try
			{
				parameters[0] = _currentDb.CreateParameter("@p_keyId", taxType.KeyId);
				parameters[1] = _currentDb.CreateParameter("@p_description", taxType.Description);
				// DateTime.Now is local time. A new row starts with no CloudSyncStamp, so it
				// counts as not synced.
				parameters[2] = _currentDb.CreateParameter("@p_syncStamp", DateTime.Now);
				
				_currentDb.ExecuteCommand(command, parameters);
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				throw ex;
			}
		}

		/// <summary>
		/// Updates the Entity in the datasource
		/// </summary>
		/// <param name="taxType"></param>
		private void Update(XConfigTaxTypeBE taxType)
		{
			var parameters = new DbParameter[3];

			// KeyId is the match key and cannot itself be changed here. Refreshing SyncStamp marks
			// the row as not synced again.
			var command = @"update xconfigtaxestypes
                          set
                Description = @p_description,
                SyncStamp = @p_syncStamp
                          Where KeyId = @p_keyId;";
			try
			{
				parameters[0] = _currentDb.CreateParameter("@p_keyId", taxType.KeyId);
				parameters[1] = _currentDb.CreateParameter("@p_description", taxType.Description);
				parameters[2] = _currentDb.CreateParameter("@p_syncStamp", DateTime.Now);

				_currentDb.ExecuteCommand(command, parameters);
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				throw ex;
			}
		}

		/// <summary>
		/// Not supported for tax types
		/// </summary>
		/// <param name="Entity"></param>
		public void Fill(XConfigTaxTypeBE Entity) { throw new NotSupportedException(); }

		/// <summary>
		/// Returns the number of tax types
		/// </summary>
		/// <returns></returns>
		private int Count()
		{
			// Any failure is replaced by a translated generic error. The original exception is
			// neither logged nor kept.
			try { return Convert.ToInt32(_currentDb.ExecuteScalarCommand("select count(keyid) from xconfigtaxestypes;")); }
			catch
			{
				throw new Exception(Language.Translate((int)GenericExceptionStringIndex.IMPOSSIBLEOPERATION));
			}
		}
		/// <summary>
		/// Returns the amounts of tax types updated based on the syncstamp to the cloud
		/// </summary>
		/// <returns></returns>
		public Tuple<int,int> GetCloudSyncStatus()
		{
			// Item1 counts synced rows and Item2 counts not-synced rows. A row whose stamps are
			// equal, one with a null CloudSyncStamp and one with different stamps give (1, 2). A
			// row with a null SyncStamp but a set CloudSyncStamp evaluates to NULL in both cases
			// and lands in neither sum.
			var command = @"select
                sum(case when SyncStamp = CloudSyncStamp THEN 1 ELSE 0 END) AS Sync,
                sum(case when SyncStamp != CloudSyncStamp or cloudsyncstamp is null THEN 1 ELSE 0 END) as NotSync
            from xconfigtaxestypes;";
			System.Data.DataRow result = _currentDb.GetDataRow(command);

			// On an empty table both sums are NULL, hence the IsNull checks yielding (0, 0).
			return result != null
				? new Tuple<int, int>(result.IsNull("Sync") ? 0 : Convert.ToInt32(result["Sync"].ToString()), result.IsNull("NotSync") ? 0 : Convert.ToInt32(result["NotSync"].ToString()))
				: new Tuple<int, int>(0, 0);
		}
		#endregion
	}
}
