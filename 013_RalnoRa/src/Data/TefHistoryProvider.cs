/*
 * Stores TEF payment transactions in the tefhistory table, one row per document guid and NSU pair,
 * with the whole Transaction serialized as JSON in the data column. Save and Delete build
 * parameterized commands and report success only when the command's result is exactly 1. The read
 * methods deserialize that JSON back into Transaction objects. GetTefTotalsByPaymentType instead
 * sums business ledger amounts for documents that have TEF history. Every query runs against the
 * DbUniversal given at construction, which defaults to Db.CurrentDatabase.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using RalnoRa.Entities.Brazil.TEF.TefGeneric;
using RalnoRa.Utils;
using DbParameter = System.Data.Common.DbParameter;
using IDbDataParameter = System.Data.IDbDataParameter;

namespace RalnoRa.Data;

public class TefHistoryProvider : IEntityProvider<Transaction, string>
{
    private readonly DbUniversal _currentDb;

    public TefHistoryProvider() : this(Db.CurrentDatabase)
    {
    }

    public TefHistoryProvider(DbUniversal context)
    {
        _currentDb = context;
    }

    public bool Delete(Transaction Entity)
    {
        const string query = @"
                DELETE FROM tefhistory
                WHERE DocumentGuid = @p_guid
                    AND NSUTEF = @p_nsu;
            ";
        try
        {
            var parameters = new DbParameter[]
            {
                _currentDb.CreateParameter("@p_guid", Entity.DocumentGuid),
                _currentDb.CreateParameter("@p_nsu", Entity.TefNSU),
            };
            // Only a result of exactly 1 counts as success, so 0 (no row with this guid and NSU)
            // and 2 (two rows sharing them) both return false.
            return _currentDb.ExecuteCommand(query, parameters) == 1;
        }
        catch (Exception e)
        {
            Log.Write(e);
            throw;
        }
    }

    /// <summary>
    /// Picks the row with the latest TransactionDate, and LIMIT 1 keeps a single row when several
    /// share that date.
    /// </summary>
    public Transaction? GetLastTransaction()
    {
        const string query = @"
                SELECT data 
                FROM tefhistory 
                WHERE TransactionDate = (SELECT MAX(TransactionDate) FROM tefhistory)
                LIMIT 1;
            ";
        var qResult = _currentDb.GetDataRow(query)?.GetValueOrFallback<string>("data");
        // An empty table or an absent data value ends here with null instead of a deserialization
        // call.
        if (qResult == null) return null;
        return Newtonsoft.Json.JsonConvert.DeserializeObject<Transaction>(qResult);
    }

    public List<Transaction> GetAllForDocument(Guid documentGuid)
    {
        try
        {
            const string query = @"
                    SELECT data 
                    FROM tefhistory 
                    WHERE DocumentGuid = @p_guid;
                ";
            var parameters = new DbParameter[]
            {
                _currentDb.CreateParameter("@p_guid", documentGuid.ToString()),
            };
            var result = _currentDb.GetDataTable(query, parameters);
            var transactions = new List<Transaction>();
            foreach (System.Data.DataRow row in result?.Rows!)
                transactions.Add(Newtonsoft.Json.JsonConvert.DeserializeObject<Transaction>(row["data"].ToString())!);
            return transactions;
        }
        catch (Exception e)
        {
            Log.Write(e);
            throw;
        }
    }

    public bool Save(Transaction Entity, bool isNew)
    {
        // Both statements use the same four parameters, and the UPDATE locates its row by guid and
        // NSU, so those two fields act as the key.
        string GetQuery()
        {
            if (isNew)
                return @"
                            INSERT INTO tefhistory (DocumentGuid, NSUTEF, Data, TransactionDate)
                            VALUES (@p_guid, @p_nsu, @p_data, @transactionDate);
                        ";
            return @"
                        UPDATE tefhistory
                        SET data = @p_data, transactiondate = @transactionDate
                        WHERE documentguid = @p_guid AND nsutef = @p_nsu;
                    ";
        }

        try
        {
            // The full entity goes into data, and only guid, NSU and SessionDate are also stored
            // as separate columns for filtering and ordering.
            var data = Newtonsoft.Json.JsonConvert.SerializeObject(Entity);
            var parameters = new DbParameter[]
            {
                _currentDb.CreateParameter("@p_guid", Entity.DocumentGuid),
                _currentDb.CreateParameter("@p_nsu", Entity.TefNSU),
                _currentDb.CreateParameter("@p_data", data),
                _currentDb.CreateParameter("@transactionDate", Entity.SessionDate),
            };
            // An update that matches no row returns false rather than falling back to an insert.
            return _currentDb.ExecuteCommand(GetQuery(), parameters) == 1;
        }
        catch (Exception e)
        {
            Log.Write(e);
            throw;
        }
    }

    public List<(int PaymentId, decimal Total)> GetTefTotalsByPaymentType()
    {
        // Counts only ledger rows created on or after the start of some cashier session with no
        // EndDate. For example, with an open session started at 09:00, a 10:00 entry is summed and
        // an 08:00 entry is skipped, unless another open session began earlier.
        const string query = @"
                SELECT SUM(b.Amount) as Total, b.PaymentTypeId as PaymentTypeId 
                FROM businessaccountledger b
                WHERE EXISTS (SELECT 1 FROM tefhistory tf WHERE tf.DocumentGuid = b.DocumentGuid)
                    AND EXISTS (SELECT 1 FROM cashieraccountsession c WHERE c.EndDate IS NULL 
                        AND b.CreationDate >= c.StartDate)
                GROUP BY b.PaymentTypeId;
            ";

        var result = _currentDb.GetDataTable(query);
        var tuples = new List<(int PaymentId, decimal Total)>();
        foreach (System.Data.DataRow row in result?.Rows!)
        {
            var paymentTypeId = row.GetValueOrFallback<int>("PaymentTypeId");
            var total = row.GetValueOrFallback<decimal>("Total");
            tuples.Add((paymentTypeId, total));
        }

        return tuples;
    }

    /// <summary>
    /// Transactions are read by document or as the latest one, never as a whole table.
    /// </summary>
    public List<Transaction> GetAll()
    {
        throw new NotSupportedException();
    }

    public Transaction Get(string KeyId)
    {
        throw new NotSupportedException();
    }
}
