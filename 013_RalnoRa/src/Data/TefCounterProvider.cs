/*
 * Hands out increasing per-client TEF counters kept in the tefcounter table, one row per
 * TefClientType name. GetNextTefCounter opens the connection if needed and starts a
 * repeatable-read transaction. It then makes sure the client's row exists, increments it and reads
 * the new value back before committing. Any failure rolls back, logs and rethrows.
 */
using System;
using System.Data;
using RalnoRa.Entities.Brazil.Tef;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public class TefCounterProvider
    {
        private readonly DbUniversal _currentDb;

        public TefCounterProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }

        public TefCounterProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        public int GetNextTefCounter(TefClientType tefClientType)
        {
            try
            {
                // Row creation, increment and read-back share one transaction, so the SELECT
                // returns the value this call just wrote.
                BeginTransaction(IsolationLevel.RepeatableRead);
                CreateTefCounterIfNotExists(tefClientType);

                // The row key is the enum's name, and this one parameter object serves both the
                // UPDATE and the SELECT.
                var dbParameter = _currentDb.CreateParameter("@p_tefClient", tefClientType.ToString());
                const string commandText = @"
                    UPDATE tefcounter
                    SET Counter = Counter + 1
                    WHERE TefClient = @p_tefClient;
                ";
                _currentDb.ExecuteCommand(commandText, dbParameter);

                const string commandTextNextValue = @"
                    SELECT Counter 
                    FROM tefcounter
                    WHERE TefClient = @p_tefClient;
                ";
                var nextCounter = (int) _currentDb.ExecuteScalarCommand(commandTextNextValue, dbParameter);
                _currentDb.CommitTransaction();

                return nextCounter;
            }
            catch (Exception e)
            {
                // `throw;` after logging keeps the original stack trace for the caller.
                _currentDb.RollbackTransaction();
                Log.Write(e);
                throw;
            }
        }

        private void CreateTefCounterIfNotExists(TefClientType tefClientType)
        {
            const string commandText = @"
                SELECT EXISTS(
                    SELECT * FROM tefcounter
                    WHERE TefClient = @p_tefClient
                );
            ";
            var dbParameter = _currentDb.CreateParameter("@p_tefClient", tefClientType.ToString());

            // Convert.ToBoolean accepts the EXISTS result as either a number or a boolean; an
            // existing row ends the method here.
            if (Convert.ToBoolean(_currentDb.ExecuteScalarCommand(commandText, dbParameter))) return;

            // Only TefClient is supplied, so Counter starts at the column default and the first
            // GetNextTefCounter returns that default plus one.
            const string commandToInsertTefCounter = @"
                INSERT INTO tefcounter (`TefClient`)
                SELECT @p_tefClient;
            ";
            _currentDb.ExecuteCommand(commandToInsertTefCounter, dbParameter);
        }

        private void BeginTransaction(IsolationLevel isolationLevel)
        {
            var connection = _currentDb.Connection().CurrentConnection();

            if (connection.State != ConnectionState.Open)
            {
                connection.Open();
            }

            connection.BeginTransaction(isolationLevel);
        }
    }
}
