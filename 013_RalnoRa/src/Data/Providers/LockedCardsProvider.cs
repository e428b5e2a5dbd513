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
        /// Unlocks a card; true when the lock was removed.
        /// </summary>
        public bool Delete(LockedCardsBE lockedCard)
        {
            return _currentDb.LockedCardsDelete(lockedCard) > 0;
        }
    }
}
