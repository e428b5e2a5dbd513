/*
 * Builds one DbUniversal from the main controller's configuration and hands that same instance to
 * every later caller.
 */
using AlriMex.Controller;
using AlriMex.Model;
using RalnoRa.Data;
using Enums = DiscoCardVerification.Enums;

namespace AlriMex
{
	public class DatabaseToDbUniversalConverter
	{

		private static DbUniversal _dbUniversalInstance;
		private ConfigurationModel config = MainController.Singleton.Configuration;

		/// <summary>
		/// The first call fixes the instance. If the type is MYSQL, it is built with the MySQL
		/// credentials, host and port and 1 as the first argument; otherwise with DatabaseURI and
		/// 2. Later configuration changes are not picked up.
		/// </summary>
		public static DbUniversal GetUniversalDb()
		{
			if(_dbUniversalInstance != null)
				return _dbUniversalInstance;

			var config = MainController.Singleton.Configuration;
			if(config.DatabaseType == Enums.DatabaseType.MYSQL) {
				_dbUniversalInstance = new DbUniversal(1, config.MysqlUsername, config.MysqlPassword, config.MysqlDatabaseName, config.MysqlHost, config.MysqlPort, "", "");
				_dbUniversalInstance.InitConnectionString();
				return _dbUniversalInstance;
			}

			_dbUniversalInstance = new DbUniversal(2, "", "", config.DatabaseURI, "", 0, "", "");
			_dbUniversalInstance.InitConnectionString();
			return _dbUniversalInstance;
		}
	}
}
