/*
 * Deletes an item and the rows that refer to it inside one database transaction, and forwards the
 * two-argument Save overload to a three-argument one. A single batch of DELETE statements runs
 * first, keyed on the item's KeyId. On MySQL, scheduler resources, extended fields, pictures and
 * categories are then removed before the commit. Any exception is logged, rolls the transaction
 * back and is rethrown.
 */
using System;
using System.Data;
using System.Data.Common;
using MySql.Data.MySqlClient;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Utils;
using Npgsql;
using RalnoRa.Business;
using RalnoRa.License;

namespace RalnoRa.Data
{
    public partial class ItemProvider : IEntityProvider<ItemBE>
    {

		#region Delete
        public bool Delete(ItemBE Entity)
        {
            // Keeps the item's appointments by passing false.
            return Delete(Entity, false);
        }

    	public bool Delete(ItemBE Entity, bool deleteAppointments)
		{
			try
			{

                DbParameter[] parameters = new DbParameter[1];

                // Complements and compositions are removed whether the item is on either side of
                // the link. The statements reuse the one key parameter.
                var sql = @"
					DELETE FROM Items WHERE KeyId = @p_keyId;
					DELETE FROM ItemsComplements Where ItemKeyId = @p_keyId or ComplementKeyId = @p_keyId;
					DELETE FROM ItemsExtraFields where ItemKeyId = @p_keyId;
					DELETE FROM ItemsBarcodes where ItemKeyId = @p_keyId;
					DELETE FROM ItemsComposition where ItemKeyId = @p_keyId or CompositionKeyId = @p_keyId;
					DELETE FROM ItemsGroupsComplements where ComplementKeyId = @p_keyId;
					DELETE FROM Itemsupplier where ItemId = @p_keyId;
					DELETE FROM ItemTempPrices where ItemKeyId = @p_keyId;
                    DELETE FROM ItemStock where ItemKeyId = @p_keyId;
					DELETE FROM MenuComposition where MenuId = @p_keyid;
                    DELETE FROM CompositeDetail Where ItemKeyId = @p_keyid;
                    DELETE FROM ItemAttributeMapping Where ItemKeyId = @p_keyid;
                    DELETE FROM ItemContractDetail Where ItemKeyId = @p_keyid;
				";

				parameters[0] = _currentDb.CreateParameter("@p_keyId", Entity.KeyId);

				// The commit comes only after the batch and the MySQL-only steps below have all
				// finished without an exception.
				_currentDb.StartTransaction();
				_currentDb.ExecuteCommand(sql, parameters);


				if(_currentDb.DbType == DatabaseType.MySql)
				{
					var scheduleProvider = new SchedulerResourceProvider(_currentDb);
					scheduleProvider.DeleteSchedulerResource(Entity.SchedulerResource, deleteAppointments);

                    // Extended Fields:
                    var itemProvider = new RalnoRa.Data.Providers.ExtendableObjectDataProvider<ItemBE>(this._currentDb);
                    itemProvider.Delete(Entity);

                    // An empty ThumbId skips both picture deletions, including PictureId.
                    if (!Entity.ThumbId.Equals(Guid.Empty))
                    {
                        var pictureManager = new PictureResourceManager();
                        pictureManager.Delete<System.Guid>(Entity.ThumbId);
                        pictureManager.Delete<System.Guid>(Entity.PictureId);
                    }

                    DeleteItemCategories(Entity.KeyId);
				}

				_currentDb.CommitTransaction();
				return true;
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				// Callers never receive false: the method returns true or rethrows after rollback.
				_currentDb.RollbackTransaction();
				throw ex;
			}
		}
		#endregion
		
		#region Save
		
		public bool Save(ItemBE item, bool isNew)
		{
			return Save(item, isNew, false);
		}

        #endregion

    }
}
