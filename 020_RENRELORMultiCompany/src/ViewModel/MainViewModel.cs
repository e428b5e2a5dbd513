/*
 * Decides at startup whether the program can reach its database and reports the outcome through a
 * single event. Initialize checks for the settings file and probes the server through
 * information_schema. On failure it raises the event with an error detail; on success it goes on
 * to InitializeDatabaseConnection, which creates tables in the configured database and raises the
 * event with the results. ServerViewModel also calls InitializeDatabaseConnection directly after
 * saving new settings. All connection values come from ServerInfoHandler's static properties.
 */
using System;
using RENRELOR.MultiCompany.Data;
using RENRELOR.MultiCompany.Utils;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RENRELOR.MultiCompany.ViewModel
{
	public class MainViewModel : BindableBase
	{
		public event EventHandler<DatabaseInitEventArgs> DatabaseInitializationCompleted;

		public DatabaseInitEventArgs DatabaseEventArgs { get; set; }
		public static EventHandler<System.Windows.RoutedEventArgs> RequestConfigView { get; set; }

		private bool _isConfigFileExists;
		private bool _isConfigFileCreated;
		public MainViewModel()
		{
		}

		public void Initialize()
        {
			LoadXMLConfiguration();
        }

		private void LoadXMLConfiguration()
        {
			_isConfigFileExists = ServerInfoHandler.CheckConfigFile();
			if (!_isConfigFileExists)
			{
				RaiseDatabaseInitError("Arquivo de configuração não encontrado.");
				return;
			}

			// information_schema serves as a probe database; a null helper means that opening the
			// connection or the existence check threw.
			var (databaseHelper, doesDatabaseExist) = CreateDatabaseHelperHandlerAndCheckExistence("information_schema");
			if (databaseHelper == null)
			{
				RaiseDatabaseInitError("Não foi possível conectar ao servidor.");
			}
			else
            {
				if (doesDatabaseExist)
				{
					InitializeDatabaseConnection();
				}
				else
				{
					RaiseDatabaseInitError("Banco de dados não encontrado.");
				}
			}			
        }

		protected virtual void OnDatabaseInitializationCompleted(DatabaseInitEventArgs e)
		{
			DatabaseInitializationCompleted?.Invoke(this, e);
		}

		/// <summary>
		/// If either the probe connection or the connection to the configured database fails, it
		/// returns without raising the event and leaves DatabaseEventArgs unchanged. Other
		/// exceptions are logged and rethrown with their stack intact.
		/// </summary>
		public void InitializeDatabaseConnection()
		{
			try
			{
				var (databaseHelper, doesDatabaseExist) = CreateDatabaseHelperHandlerAndCheckExistence("information_schema");
				if (databaseHelper == null)
				{					
					return; 
				}

				if (!doesDatabaseExist)
				{
					databaseHelper.CreateDatabase();
				}				

				var (databaseHelperSystem, doesDatabaseExistSystem) = CreateDatabaseHelperHandlerAndCheckExistence(ServerInfoHandler.DataBaseName);
				if (databaseHelperSystem == null)
				{		
					return;
				}
				// The CreateTables result replaces the existence flag and is reported as
				// IsDatabaseCreated, while DoesExistDataBase keeps the probe's result.
				doesDatabaseExistSystem = databaseHelperSystem.CreateTables();
				DatabaseEventArgs = new DatabaseInitEventArgs
                {
					IsConfigFileCreated = _isConfigFileCreated,
					IsDatabaseCreated = doesDatabaseExistSystem,
					IsConfigFileExists = _isConfigFileExists,
					DoesExistDataBase = doesDatabaseExist
				};
				OnDatabaseInitializationCompleted(DatabaseEventArgs);
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				throw;
			}			
		}

		/// <summary>
		/// Opens and closes a connection first, so an unreachable server or bad credentials fail
		/// here. Any exception, including one from DoesDatabaseExist, collapses to (null, false).
		/// </summary>
		private (DatabaseHelperHandler databaseHelper, bool doesDatabaseExist) CreateDatabaseHelperHandlerAndCheckExistence(string database)
		{
			try
			{
				var db = new RalnoRa.Data.DbUniversal(1, ServerInfoHandler.User, ServerInfoHandler.Password, database, ServerInfoHandler.ServerName, ServerInfoHandler.Port, string.Empty, string.Empty);
				db.Open();
				db.Close();
				var databaseHelper = new DatabaseHelperHandler(db);
				var doesDatabaseExist = databaseHelper.DoesDatabaseExist();

				return (databaseHelper, doesDatabaseExist);
			}
			catch
            {
				return (null, false);
			}
		}

		/// <summary>
		/// Error outcomes report IsDatabaseCreated and DoesExistDataBase as false and carry the
		/// reason text.
		/// </summary>
		private void RaiseDatabaseInitError(string errorDetail)
        {
			DatabaseEventArgs = new DatabaseInitEventArgs
			{
				IsConfigFileCreated = _isConfigFileCreated,
				IsDatabaseCreated = false,
				IsConfigFileExists = _isConfigFileExists,
				DoesExistDataBase = false,
				DatabaseErrorDetail = errorDetail
			};
			OnDatabaseInitializationCompleted(DatabaseEventArgs);
		}

		public void RaiseDatabaseInitializationCompleted(DatabaseInitEventArgs args)
        {			
			DatabaseInitializationCompleted?.Invoke(this, args);
		}
	}

	public class DatabaseInitEventArgs : EventArgs
	{
		public bool IsConfigFileExists { get; set; }
		public bool IsConfigFileCreated { get; set; }
		public bool IsDatabaseCreated { get; set; }
		public string DatabaseErrorDetail { get; set; }
		public bool DoesExistDataBase { get; set; }
	}
}
