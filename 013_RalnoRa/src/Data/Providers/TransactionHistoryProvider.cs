using System;
using System.Collections.Generic;
using RalnoRa.Entities;

namespace RalnoRa.Data.Providers
{
    /// <summary>
    /// The history of table operations (table TransactionHistory: lines moved from one table to
    /// another, by whom and when), kept when XConfig.TransactionHistory is on.
    /// </summary>
    public class TransactionHistoryProvider
    {
        private readonly DbUniversal _currentDb;

        public TransactionHistoryProvider() : this(Db.CurrentDatabase)
        {
        }

        public TransactionHistoryProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        public int Insert(TransactionHistoryBE transactionHistory)
        {
            return _currentDb.TransactionHistoryInsert(transactionHistory);
        }

        public int Update(TransactionHistoryBE transactionHistory)
        {
            return _currentDb.TransactionHistoryUpdate(transactionHistory);
        }

        public int Delete(TransactionHistoryBE transactionHistory)
        {
            return _currentDb.TransactionHistoryDelete(transactionHistory);
        }

        /// <summary>The record with this id, or null.</summary>
        public TransactionHistoryBE Get(int id)
        {
            return _currentDb.TransactionHistorySelect(id);
        }

        /// <summary>The records dated from initialDate up to finalDate.</summary>
        public List<TransactionHistoryBE> GetAll(DateTime initialDate, DateTime finalDate)
        {
            return _currentDb.TransactionHistorySelectAll(initialDate, finalDate);
        }
    }
}
