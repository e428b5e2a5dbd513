using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    /// <summary>The customer's weighing screen settings of the terminals.</summary>
    public class CustomerItemWeightManager
    {
        private readonly DbUniversal _currentDb;

        public CustomerItemWeightManager()
            : this(Db.CurrentDatabase)
        {
        }

        public CustomerItemWeightManager(DbUniversal context)
        {
            _currentDb = context;
        }

        /// <summary>The terminal's settings; a terminal never configured gets the defaults.</summary>
        public CustomerItemWeightConfig GetConfig(int terminal)
        {
            var config = new CustomerItemWeightConfig { Terminal = terminal };
            new ConfigProvider(_currentDb).Get(config);
            return config;
        }
    }
}
