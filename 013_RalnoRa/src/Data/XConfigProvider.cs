using System;
using System.Collections.Generic;
using System.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    /// <summary>
    /// Reads and writes the store configuration (XConfig, one row per configuration id) and the
    /// schema version kept in it. XConfig.Version holds the schema version in its first three
    /// decimals and the last update script run in the next three: 2.437440 is schema 2.437 with
    /// update scripts up to 440.
    /// </summary>
    public class XConfigProvider : IEntityProvider<XConfigBE, int>
    {
        private readonly DbUniversal _currentDb;

        public XConfigProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }

        public XConfigProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        /// <summary>
        /// The configuration with this id, or null when there is none, with its other settings
        /// (XConfigMisc, kept in Config; their defaults when none are stored): the sale, stock and
        /// synchronization code reads them from the loaded configuration.
        /// </summary>
        public XConfigBE Get(int id)
        {
            XConfigBE config = _currentDb.XConfigSelect(id);
            if (config != null)
            {
                var otherConfigurations = new XConfigMisc();
                new ConfigProvider(_currentDb).Get(otherConfigurations);
                config.OtherConfigurations = otherConfigurations;
            }
            return config;
        }

        public List<XConfigBE> GetAll()
        {
            var list = new List<XConfigBE>();
            foreach (DataRow row in _currentDb.GetDataTable("select Id from XConfig order by Id;").Rows)
            {
                list.Add(Get(Convert.ToInt32(row[0])));
            }
            return list;
        }

        public bool Delete(XConfigBE entity)
        {
            return _currentDb.XConfigDelete(entity) >= 0;
        }

        public bool Save(XConfigBE entity)
        {
            return Save(entity, _currentDb.XConfigSelect(entity.Id) == null);
        }

        public bool Save(XConfigBE entity, bool isNew)
        {
            if (isNew)
            {
                _currentDb.XConfigInsert(entity);
            }
            else
            {
                _currentDb.XConfigUpdate(entity);
            }
            // Its other settings are kept in Config, where Get reads them.
            if (entity.OtherConfigurations != null)
                new ConfigProvider(_currentDb).Save(entity.OtherConfigurations);
            return true;
        }

        /// <summary>
        /// Raises the order counter in the database and returns its new value.
        /// </summary>
        public int GetAndIncrementOrderCounter()
        {
            var config = new XConfigBE { Id = IniFile.ConfigID };
            return _currentDb.XConfigIncrementCounter(config, CounterType.OrderCounter).OrderCounter;
        }

        /// <summary>
        /// The schema version of the configuration (three decimals), with the last update script
        /// run in detail. Both are -1 when the configuration has no row or no version.
        /// </summary>
        public decimal GetVersion(int configId, ref int detail)
        {
            object value = _currentDb.ExecuteScalarCommand("select Version from XConfig where Id = @p_id;",
                new IDbDataParameter[] { _currentDb.CreateParameter("@p_id", configId) });
            if (value == null || value == DBNull.Value)
            {
                detail = -1;
                return -1;
            }
            decimal stored = Convert.ToDecimal(value);
            decimal version = Math.Truncate(stored * 1000m) / 1000m;
            detail = (int)Math.Round((stored - version) * 1000000m);
            return version;
        }

        /// <summary>
        /// Stores the schema version, keeping the update script part.
        /// </summary>
        public void UpdateVersion(int configId, decimal version)
        {
            int detail = 0;
            GetVersion(configId, ref detail);
            WriteVersion(configId, Math.Truncate(version * 1000m) / 1000m, Math.Max(detail, 0));
        }

        /// <summary>
        /// Stores the last update script run, keeping the schema version.
        /// </summary>
        public void UpdateVersionDetail(int configId, int detail)
        {
            int oldDetail = 0;
            decimal version = GetVersion(configId, ref oldDetail);
            WriteVersion(configId, Math.Max(version, 0), detail);
        }

        private void WriteVersion(int configId, decimal version, int detail)
        {
            _currentDb.ExecuteCommand("update XConfig set Version = @p_version where Id = @p_id;",
                new IDbDataParameter[]
                {
                    _currentDb.CreateParameter("@p_version", version + detail / 1000000m),
                    _currentDb.CreateParameter("@p_id", configId)
                });
        }
    }
}
