using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    /// <summary>
    /// Reads and writes tables, cards and other sale zone objects (XConfigSaleZonesAreaObjects):
    /// the rows themselves, which terminal holds a table exclusively (ExclusiveTerminal), and the
    /// sort keys and levels of the lines open on a table (TmpDocumentsTables).
    /// </summary>
    public class SaleZoneAreaObjectProvider : IEntityProvider<SaleZoneAreaObjectBE>, IEntityProvider<SaleZoneAreaObjectBE, int>
    {
        private const string OpenLinesTable = "TmpDocumentsTables";

        private readonly DbUniversal _currentDb;

        public SaleZoneAreaObjectProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }

        public SaleZoneAreaObjectProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        public SaleZoneAreaObjectBE Get(int id)
        {
            return _currentDb.SaleZoneAreaObjectSelect(id);
        }

        public SaleZoneAreaObjectBE Get(string id)
        {
            int number;
            return int.TryParse(id, out number) ? Get(number) : null;
        }

        public List<SaleZoneAreaObjectBE> GetAll()
        {
            List<SaleZoneAreaObjectBE> objects = new List<SaleZoneAreaObjectBE>();
            DataTable table = _currentDb.GetDataTable("SELECT Id FROM XConfigSaleZonesAreaObjects ORDER BY Id;");

            if (table != null)
            {
                foreach (DataRow row in table.Rows)
                {
                    SaleZoneAreaObjectBE saleZoneAreaObject = Get(Convert.ToInt32(row["Id"]));
                    if (saleZoneAreaObject != null)
                    {
                        objects.Add(saleZoneAreaObject);
                    }
                }
            }
            return objects;
        }

        public void Fill(SaleZoneAreaObjectBE entity)
        {
            throw new NotSupportedException();
        }

        public bool Save(SaleZoneAreaObjectBE saleZoneAreaObject)
        {
            return Save(saleZoneAreaObject, !Exists(saleZoneAreaObject.Id));
        }

        public bool Save(SaleZoneAreaObjectBE saleZoneAreaObject, bool isNew)
        {
            return (isNew ? _currentDb.SaleZoneAreaObjectInsert(saleZoneAreaObject) : _currentDb.SaleZoneAreaObjectUpdate(saleZoneAreaObject)) > 0;
        }

        public bool Delete(SaleZoneAreaObjectBE saleZoneAreaObject)
        {
            return _currentDb.SaleZoneAreaObjectDelete(saleZoneAreaObject) > 0;
        }

        public bool Exists(int id)
        {
            return Scalar("SELECT COUNT(*) FROM XConfigSaleZonesAreaObjects WHERE Id = @p_id;", id) > 0;
        }

        public bool IsBoardInactive(int id)
        {
            return Scalar("SELECT COUNT(*) FROM XConfigSaleZonesAreaObjects WHERE Id = @p_id AND Inactive = 1;", id) > 0;
        }

        /// <summary>
        /// Makes sure the table has a row, named after its number; an existing row stays as it is.
        /// </summary>
        public void TouchTable(int id)
        {
            _currentDb.ExecuteCommand(@"INSERT INTO XConfigSaleZonesAreaObjects (Id, SaleZoneAreaId, Description, Status, Total)
                SELECT @p_id, 1, @p_description, 0, 0 WHERE NOT EXISTS (SELECT 1 FROM XConfigSaleZonesAreaObjects WHERE Id = @p_id);",
                _currentDb.CreateParameter("@p_id", id),
                _currentDb.CreateParameter("@p_description", id.ToString()));
        }

        public void UpdateStatus(int id, int status)
        {
            _currentDb.ExecuteCommand("UPDATE XConfigSaleZonesAreaObjects SET Status = @p_status WHERE Id = @p_id;",
                _currentDb.CreateParameter("@p_status", status),
                _currentDb.CreateParameter("@p_id", id));
        }

        /// <summary>
        /// Puts the customer on the table; with NameTableWithCustomer the table also takes the
        /// customer's name (its number again for customer "0").
        /// </summary>
        public void UpdateTableCustomer(int id, string customerKeyId, string customerName)
        {
            TouchTable(id);

            if (IniFile.TerminalConfiguration?.TerminalMisc != null && IniFile.TerminalConfiguration.TerminalMisc.NameTableWithCustomer)
            {
                string description = customerKeyId == "0" ? string.Empty : StringUtils.GetFormattedCustomerName(customerName);
                _currentDb.ExecuteCommand("UPDATE XConfigSaleZonesAreaObjects SET CustomerKeyId = @p_customerKeyId, Description = @p_description WHERE Id = @p_id;",
                    _currentDb.CreateParameter("@p_customerKeyId", customerKeyId),
                    _currentDb.CreateParameter("@p_description", string.IsNullOrEmpty(description) ? id.ToString() : description),
                    _currentDb.CreateParameter("@p_id", id));
            }
            else
            {
                _currentDb.ExecuteCommand("UPDATE XConfigSaleZonesAreaObjects SET CustomerKeyId = @p_customerKeyId WHERE Id = @p_id;",
                    _currentDb.CreateParameter("@p_customerKeyId", customerKeyId),
                    _currentDb.CreateParameter("@p_id", id));
            }
        }

        /// <summary>
        /// The terminal that holds the table exclusively, 0 when none does.
        /// </summary>
        public int VerifiyBoardExclusivity(int boardNumber)
        {
            object terminal = _currentDb.ExecuteScalarCommand("SELECT ExclusiveTerminal FROM XConfigSaleZonesAreaObjects WHERE Id = @p_id;", _currentDb.CreateParameter("@p_id", boardNumber));
            return terminal == null || terminal == DBNull.Value ? 0 : Convert.ToInt32(terminal);
        }

        /// <summary>
        /// Gives the table to the terminal unless another terminal holds it (or, without
        /// allowReentrantLock, this one already does). Before that the terminal can let go of the
        /// other tables it holds, except those in keepLocks.
        /// </summary>
        public bool MarkBoardExclusivity(int boardNumber, int terminal, bool releaseAllLocksForTerminalBeforeSettingNewLock, List<int> keepLocks, bool allowReentrantLock)
        {
            if (releaseAllLocksForTerminalBeforeSettingNewLock)
            {
                MarkBoardExclusivityClearAllLocksForThisTerminal(terminal, (keepLocks ?? new List<int>()).Where(b => b != boardNumber).ToList());
            }

            TouchTable(boardNumber);

            string free = allowReentrantLock ? "(ExclusiveTerminal IS NULL OR ExclusiveTerminal = 0 OR ExclusiveTerminal = @p_terminal)" : "(ExclusiveTerminal IS NULL OR ExclusiveTerminal = 0)";
            return _currentDb.ExecuteCommand("UPDATE XConfigSaleZonesAreaObjects SET ExclusiveTerminal = @p_terminal WHERE Id = @p_id AND " + free + ";",
                _currentDb.CreateParameter("@p_terminal", terminal),
                _currentDb.CreateParameter("@p_id", boardNumber)) > 0;
        }

        public void MarkBoardExclusivityReleaseLock(int boardNumber)
        {
            _currentDb.ExecuteCommand("UPDATE XConfigSaleZonesAreaObjects SET ExclusiveTerminal = 0 WHERE Id = @p_id;", _currentDb.CreateParameter("@p_id", boardNumber));
        }

        /// <summary>Releases the lock of each of the boards.</summary>
        public void MarkBoardExclusivityReleaseLock(List<int> boardNumbers)
        {
            foreach (int boardNumber in boardNumbers)
                MarkBoardExclusivityReleaseLock(boardNumber);
        }

        /// <summary>
        /// Lets go of every table the terminal holds, except those in keepLocks.
        /// </summary>
        public void MarkBoardExclusivityClearAllLocksForThisTerminal(int terminal, List<int> keepLocks)
        {
            List<IDbDataParameter> parameters = new List<IDbDataParameter> { _currentDb.CreateParameter("@p_terminal", terminal) };
            string keep = string.Empty;

            if (keepLocks != null && keepLocks.Count > 0)
            {
                keep = " AND Id NOT IN (" + string.Join(", ", keepLocks.Select((b, i) => "@p_keep" + i)) + ")";
                parameters.AddRange(keepLocks.Select((b, i) => (IDbDataParameter)_currentDb.CreateParameter("@p_keep" + i, b)));
            }

            _currentDb.ExecuteCommand("UPDATE XConfigSaleZonesAreaObjects SET ExclusiveTerminal = 0 WHERE ExclusiveTerminal = @p_terminal" + keep + ";", parameters.ToArray());
        }

        /// <summary>
        /// A sort level no open line uses: above all menu levels (at least 2), or for pizzas below
        /// all pizza levels (at most -1). Level 1 is that of plain lines.
        /// </summary>
        public int EnsureUniqueSortLevelInTempTables(bool isPizza = false)
        {
            return isPizza
                ? Math.Min(-1, ScalarOrDefault("SELECT MIN(SortLevel) FROM " + OpenLinesTable + ";", 0) - 1)
                : Math.Max(2, ScalarOrDefault("SELECT MAX(SortLevel) FROM " + OpenLinesTable + ";", 0) + 1);
        }

        /// <summary>
        /// The next sort key of the lines of this table in the given lines table.
        /// </summary>
        public int EnsureNewSortKeyOnTable(int saleZoneAreaObjectId, string tableName)
        {
            return ScalarOrDefault("SELECT MAX(SortKey) FROM " + tableName + " WHERE SaleZoneAreaObjectId = @p_id;", 0, saleZoneAreaObjectId) + 1;
        }

        public int EnsureNewPizzaSortLevelOnTable(int saleZoneAreaObjectId, string tableName)
        {
            return Math.Min(-1, ScalarOrDefault("SELECT MIN(SortLevel) FROM " + tableName + " WHERE SaleZoneAreaObjectId = @p_id;", 0, saleZoneAreaObjectId) - 1);
        }

        public int EnsureNewMenuSortLevelOnTable(int saleZoneAreaObjectId, string tableName)
        {
            return Math.Max(2, ScalarOrDefault("SELECT MAX(SortLevel) FROM " + tableName + " WHERE SaleZoneAreaObjectId = @p_id;", 0, saleZoneAreaObjectId) + 1);
        }

        private long Scalar(string sql, int id)
        {
            object value = _currentDb.ExecuteScalarCommand(sql, _currentDb.CreateParameter("@p_id", id));
            return value == null || value == DBNull.Value ? 0 : Convert.ToInt64(value);
        }

        private int ScalarOrDefault(string sql, int defaultValue, int? id = null)
        {
            object value = id.HasValue
                ? _currentDb.ExecuteScalarCommand(sql, _currentDb.CreateParameter("@p_id", id.Value))
                : _currentDb.ExecuteScalarCommand(sql);
            return value == null || value == DBNull.Value ? defaultValue : Convert.ToInt32(value);
        }
    }
}
