using System;
using System.Collections.Generic;
using System.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data.Providers
{
    /// <summary>
    /// The locked cards (table LockedCards) of one database context.
    /// </summary>
    public class LockedCardsProvider
    {
        private readonly DbUniversal _currentDb;

        public LockedCardsProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }

        public LockedCardsProvider(DbUniversal currentDb)
        {
            _currentDb = currentDb;
        }

        /// <summary>
        /// The lock of the card with this key, or null when the card is not locked.
        /// </summary>
        public LockedCardsBE VerifyCardIsLocked(string cardKeyId)
        {
            return _currentDb.LockedCardsSelect(cardKeyId);
        }

        /// <summary>
        /// The lock of the card with this key, or null.
        /// </summary>
        public LockedCardsBE Get(string cardKeyId)
        {
            return _currentDb.LockedCardsSelect(cardKeyId);
        }

        /// <summary>
        /// Every locked card, by the date it was locked.
        /// </summary>
        public List<LockedCardsBE> GetAll()
        {
            var list = new List<LockedCardsBE>();
            DataTable table = _currentDb.GetDataTable("SELECT Id, KeyId, Description, LockedDate FROM LockedCards ORDER BY LockedDate, Id;");
            if (table == null)
                return list;
            foreach (DataRow row in table.Rows)
            {
                list.Add(new LockedCardsBE
                {
                    Id = row.GetValueOrFallback<int>("Id"),
                    KeyId = row.GetValueOrFallback<string>("KeyId"),
                    Description = row.GetValueOrFallback<string>("Description"),
                    LockedDate = row.GetValueOrFallback<DateTime>("LockedDate")
                });
            }
            return list;
        }

        /// <summary>
        /// Locks a card; true when the lock was written.
        /// </summary>
        public bool Insert(LockedCardsBE lockedCard)
        {
            return _currentDb.LockedCardsInsert(lockedCard) > 0;
        }

        /// <summary>
        /// Writes the stored lock (by its Id) again, with the card, reason and date it now holds; true when it was found.
        /// </summary>
        public bool Update(LockedCardsBE lockedCard)
        {
            return _currentDb.ExecuteCommand("UPDATE LockedCards SET KeyId = @p_keyId, Description = @p_description, LockedDate = @p_lockedDate WHERE Id = @p_id;",
                _currentDb.CreateParameter("@p_keyId", lockedCard.KeyId), _currentDb.CreateParameter("@p_description", lockedCard.Description),
                _currentDb.CreateParameter("@p_lockedDate", lockedCard.LockedDate), _currentDb.CreateParameter("@p_id", lockedCard.Id)) > 0;
        }

        /// <summary>
        /// Locks every card (table) that still has open lines, as a day close that carries them to
        /// the next day leaves them: a card already locked keeps its lock. Returns how many were
        /// locked.
        /// </summary>
        public int LockOpenCards()
        {
            int locked = 0;
            string description = "Cartão em aberto no fecho do dia " + DateTime.Now.ToString("dd/MM/yyyy");
            foreach (DataRow row in Rows("SELECT DISTINCT SaleZoneAreaObjectId FROM TmpDocumentsTables WHERE SaleZoneAreaObjectId > 0;"))
            {
                if (Lock(row[0].ToString(), description))
                    locked++;
            }
            return locked;
        }

        /// <summary>
        /// Locks the customers of the cards that still have open lines (the customer set on the
        /// card, the consumer "0" left out) with the given description. Returns how many were
        /// locked.
        /// </summary>
        public int LockOpenCardsCustomers(string description)
        {
            int locked = 0;
            foreach (DataRow row in Rows(@"SELECT DISTINCT o.CustomerKeyId FROM XConfigSaleZonesAreaObjects o
                WHERE o.CustomerKeyId IS NOT NULL AND o.CustomerKeyId <> '' AND o.CustomerKeyId <> '0'
                  AND EXISTS (SELECT 1 FROM TmpDocumentsTables t WHERE t.SaleZoneAreaObjectId = o.Id);"))
            {
                if (Lock(row[0].ToString(), description))
                    locked++;
            }
            return locked;
        }

        private bool Lock(string keyId, string description)
        {
            if (string.IsNullOrEmpty(keyId) || Get(keyId) != null)
                return false;
            return Insert(new LockedCardsBE { KeyId = keyId, Description = description, LockedDate = DateTime.Now });
        }

        private IEnumerable<DataRow> Rows(string sql)
        {
            DataTable table = _currentDb.GetDataTable(sql);
            return table == null ? new DataRow[0] : (IEnumerable<DataRow>)System.Linq.Enumerable.Cast<DataRow>(table.Rows);
        }

        /// <summary>
        /// Unlocks a card; true when the lock was removed.
        /// </summary>
        public bool Delete(LockedCardsBE lockedCard)
        {
            return _currentDb.LockedCardsDelete(lockedCard) > 0;
        }
    }
}
