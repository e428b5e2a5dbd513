using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    /// <summary>
    /// Reads and writes terminals: the settings that have a column in XConfigTerminals (matched by
    /// name; Bar is DefaultBar), TerminalMisc and the document print settings in Config, the e-mail
    /// settings and the per-document defaults (TerminalDocDefaultsConfig).
    /// </summary>
    public class TerminalProvider
    {
        private readonly DbUniversal _currentDb;

        public TerminalProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }

        public TerminalProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        /// <summary>
        /// The terminal with this number, or null.
        /// </summary>
        public TerminalBE Get(int id)
        {
            DataRow row = _currentDb.GetDataRow("SELECT * FROM XConfigTerminals WHERE Id = @p_id;", _currentDb.CreateParameter("@p_id", id));
            return row == null ? null : Build(row);
        }

        public TerminalBE Get(string id)
        {
            int number;
            return int.TryParse(id, out number) ? Get(number) : null;
        }

        public List<TerminalBE> GetAll()
        {
            List<TerminalBE> terminals = new List<TerminalBE>();
            DataTable table = _currentDb.GetDataTable("SELECT * FROM XConfigTerminals ORDER BY Id;");

            if (table != null)
            {
                foreach (DataRow row in table.Rows)
                {
                    terminals.Add(Build(row));
                }
            }
            return terminals;
        }

        public bool Save(TerminalBE terminal)
        {
            return Save(terminal, Get(terminal.Id) == null);
        }

        public bool Save(TerminalBE terminal, bool isNew)
        {
            _currentDb.StartTransaction();
            try
            {
                ColumnMapper.Save(_currentDb, "XConfigTerminals", terminal, "Id", isNew, column => column.Equals("DefaultBar", StringComparison.OrdinalIgnoreCase) ? "Bar" : column);

                terminal.TerminalMisc.SetSecundaryId(terminal.Id.ToString());
                terminal.ListDocPrintConfig.SetSecundaryId(terminal.Id.ToString());
                ConfigProvider configProvider = new ConfigProvider(_currentDb);
                configProvider.Save(terminal.TerminalMisc);
                configProvider.Save(terminal.ListDocPrintConfig);

                _currentDb.CommitTransaction();
                return true;
            }
            catch (Exception e)
            {
                _currentDb.RollbackTransaction();
                Log.Write(e);
                throw;
            }
        }

        public bool Delete(TerminalBE terminal)
        {
            ConfigProvider configProvider = new ConfigProvider(_currentDb);
            terminal.TerminalMisc.SetSecundaryId(terminal.Id.ToString());
            terminal.ListDocPrintConfig.SetSecundaryId(terminal.Id.ToString());
            configProvider.Delete(terminal.TerminalMisc);
            configProvider.Delete(terminal.ListDocPrintConfig);
            DeleteDocDefaultsConfig(terminal.Id);

            return _currentDb.ExecuteCommand("DELETE FROM XConfigTerminals WHERE Id = @p_id;", _currentDb.CreateParameter("@p_id", terminal.Id)) > 0;
        }

        /// <summary>
        /// How many other terminals open on this table (board) by default.
        /// </summary>
        public int VerifyDefaultObjectId(int terminalId, int defaultObjectId)
        {
            object count = _currentDb.ExecuteScalarCommand("SELECT COUNT(*) FROM XConfigTerminals WHERE Id <> @p_id AND DefaultObjectId = @p_objectId;",
                _currentDb.CreateParameter("@p_id", terminalId),
                _currentDb.CreateParameter("@p_objectId", defaultObjectId));

            return count == null || count == DBNull.Value ? 0 : Convert.ToInt32(count);
        }

        /// <summary>
        /// Tells the other terminals to reload the configuration.
        /// </summary>
        public void NotifyTerminals_Configuration()
        {
            NetworkSyncUtils.SendReloadDataListMessage(typeof(XConfigBE));
        }

        /// <summary>
        /// Tells the other terminals to reload the locked cards.
        /// </summary>
        public void NotifyTerminals_LockedCards()
        {
            NetworkSyncUtils.SendReloadDataListMessage(typeof(LockedCardsBE));
        }

        /// <summary>
        /// The terminal's defaults per document type, by type id.
        /// </summary>
        public Dictionary<int, DocDefaultsConfig> GetAllDocDefaultsConfig(int terminalId)
        {
            Dictionary<int, DocDefaultsConfig> defaults = new Dictionary<int, DocDefaultsConfig>();
            DataTable table = _currentDb.GetDataTable("SELECT * FROM TerminalDocDefaultsConfig WHERE TerminalId = @p_terminalId;",
                _currentDb.CreateParameter("@p_terminalId", terminalId));

            if (table != null)
            {
                foreach (DataRow row in table.Rows)
                {
                    DocDefaultsConfig config = DataRowMapper.Fill<DocDefaultsConfig>(row);
                    defaults[config.DocId] = config;
                }
            }
            return defaults;
        }

        public void DeleteDocDefaultsConfig(int terminalId)
        {
            _currentDb.ExecuteCommand("DELETE FROM TerminalDocDefaultsConfig WHERE TerminalId = @p_terminalId;", _currentDb.CreateParameter("@p_terminalId", terminalId));
        }

        public void SaveDocDefaultsConfig(Dictionary<int, DocDefaultsConfig> defaults, int terminalId)
        {
            foreach (DocDefaultsConfig config in defaults.Values)
            {
                _currentDb.ExecuteCommand(@"INSERT INTO TerminalDocDefaultsConfig (Guid, TerminalId, DocId, SalesmanId, PaymentTypeId, PriceLine, WarehouseId, SerieId, Observations)
                    VALUES (@p_guid, @p_terminalId, @p_docId, @p_salesmanId, @p_paymentTypeId, @p_priceLine, @p_warehouseId, @p_serieId, @p_observations);",
                    _currentDb.CreateParameter("@p_guid", (config.Guid == Guid.Empty ? Guid.NewGuid() : config.Guid).ToString()),
                    _currentDb.CreateParameter("@p_terminalId", terminalId),
                    _currentDb.CreateParameter("@p_docId", config.DocId),
                    _currentDb.CreateParameter("@p_salesmanId", config.SalesmanId),
                    _currentDb.CreateParameter("@p_paymentTypeId", config.PaymentTypeId),
                    _currentDb.CreateParameter("@p_priceLine", config.PriceLine),
                    _currentDb.CreateParameter("@p_warehouseId", config.WarehouseId),
                    _currentDb.CreateParameter("@p_serieId", config.SerieId),
                    _currentDb.CreateParameter("@p_observations", config.Observations));
            }
        }

        private TerminalBE Build(DataRow row)
        {
            TerminalBE terminal = DataRowMapper.Fill<TerminalBE>(row);

            if (row.Table.Columns.Contains("DefaultBar") && row["DefaultBar"] != DBNull.Value)
            {
                terminal.Bar = Convert.ToInt32(row["DefaultBar"]);
            }

            ConfigProvider configProvider = new ConfigProvider(_currentDb);
            configProvider.Get(terminal.TerminalMisc);
            configProvider.Get(terminal.ListDocPrintConfig);
            terminal.TerminalMisc.SetSecundaryId(terminal.Id.ToString());
            terminal.ListDocPrintConfig.SetSecundaryId(terminal.Id.ToString());
            terminal.EmailConfigs = _currentDb.EmailConfigurationSelectAllOfTerminal(terminal.Id);

            return terminal;
        }
    }
}
