using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using RalnoRa.Entities;

namespace RalnoRa.Data
{
    /// <summary>
    /// The changes the advanced discounts made to documents (table AdvancedDiscountSettings): one
    /// row per change, by its Id, with the line or document it changed and the change as JSON.
    /// </summary>
    public class AdvancedDiscountSettingsProvider
    {
        private readonly DbUniversal _currentDb;

        public AdvancedDiscountSettingsProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }

        public AdvancedDiscountSettingsProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        /// <summary>
        /// Stores each change as a new row; a change without an Id gets one.
        /// </summary>
        public void SaveAllNew(List<AdvancedDiscountSettings> settings)
        {
            if (settings == null)
                return;

            foreach (AdvancedDiscountSettings setting in settings)
            {
                if (setting.Id == Guid.Empty)
                    setting.Id = Guid.NewGuid();

                _currentDb.ExecuteCommand("INSERT INTO AdvancedDiscountSettings (Id, AffectedObjectId, AffectedObjectType, Changes, Amount, Data) VALUES (@p_id, @p_affectedObjectId, @p_affectedObjectType, @p_changes, @p_amount, @p_data);",
                    _currentDb.CreateParameter("@p_id", setting.Id),
                    _currentDb.CreateParameter("@p_affectedObjectId", setting.AffectedObjectId),
                    _currentDb.CreateParameter("@p_affectedObjectType", (int)setting.AffectedObjectType),
                    _currentDb.CreateParameter("@p_changes", (int)setting.Changes),
                    _currentDb.CreateParameter("@p_amount", setting.Amount),
                    _currentDb.CreateParameter("@p_data", JsonConvert.SerializeObject(setting)));
            }
        }
    }
}
