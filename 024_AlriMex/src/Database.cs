using System;
using System.Data;
using System.Data.Common;
using AlriMex;
using RalnoRa.Entities;
using Functions = RalnoRa.Utils.Functions;

namespace AlriMex
{
	/// <summary>
	/// Owns one shared connection and the per-backend models. The subclasses supply the
	/// provider-specific parts.
	/// </summary>
	public abstract class Database
	{
		private DbConnection connection;
		private DbProviderFactory dbFactory;

		private CustomersBlacklistModel customersBlacklistModel;
		private CardsModel cardsModel;
		private SeriesModel seriesModel;
		private XConfigBE configModel;
		private LockedCardModel lockedCardModel;



		public abstract CardsModel GetCardsModel();

		public abstract CustomersBlacklistModel GetCustomersBlacklistModel();

		public abstract SeriesModel GetSeriesModel();

		protected abstract LockedCardModel GetLockedCardModel();

		/// <summary>
        ///     Gets the cards model.
        /// </summary>
        /// <value> The cards model. </value>
        public CardsModel CardsModel
		{
			get
			{
				return cardsModel;
			}
			set
			{
				cardsModel = value;
			}
		}

		/// <summary>
        ///     Gets the series model.
        /// </summary>
        /// <value> The series model. </value>
        public SeriesModel SeriesModel
		{
			get
			{
				return seriesModel;
			}
			set
			{
				seriesModel = value;
			}
		}


		/// <summary>
        ///     Gets the customers blacklist model.
        /// </summary>
        /// <value> The customers blacklist model. </value>
        public CustomersBlacklistModel CustomersBlacklistModel
		{
			get
			{
				return customersBlacklistModel;
			}
			set
			{
				customersBlacklistModel = value;
			}
		}


		/// <summary>
        ///     Gets the locked cards model.
        /// </summary>
        /// <value> The locked cards model. </value>
        public LockedCardModel LockedCardModel
		{
			get
			{
				return lockedCardModel;
			}
			set
			{
				lockedCardModel = value;
			}
		}

		public XConfigBE ConfigModel
		{
			get { return configModel; }
			set { configModel = value; }
		}

		public DbConnection Connection
		{
			get
			{
				return connection;
			}

			set
			{
				connection = value;
			}
		}


		private string logoURI;
		public string LogoURI
		{
			get { return logoURI; }
			set { logoURI = value; }
		}
		/// <summary>
		/// The abstract factory methods are called from the base constructor, before any subclass
		/// constructor body or field initializer runs. Overrides must not depend on subclass state.
		/// </summary>
		public Database(string connectionString, string providerName)
		{
			dbFactory = DbProviderFactories.GetFactory(providerName);
			connection = dbFactory.CreateConnection();
			connection.ConnectionString = connectionString;
			CardsModel = GetCardsModel();
			CustomersBlacklistModel = GetCustomersBlacklistModel();
			SeriesModel = GetSeriesModel();
			LockedCardModel = GetLockedCardModel();
		}

		/// <summary>
        ///     Opens the database connection.
        /// </summary>
        public void OpenConnection()
		{
			try
			{
				if(connection.State != System.Data.ConnectionState.Open)
				{
					connection.Open();
				}
			}
			catch( Exception e )
			{
				Console.WriteLine( e );
				throw;
			}
		}


		/// <summary>
		/// Calling this when already closed does nothing. Callers open and close around each
		/// operation, so nested use closes the outer caller's connection.
		/// </summary>
		public void CloseConnection()
		{
			try
			{
				if(connection.State != ConnectionState.Closed)
				{
					Connection.Close();
				}
			}
			catch( Exception e )
			{
				throw e;
			}
		}


		/// <summary>
		/// Returns null on any failure or when no table is produced. Callers must check for null.
		/// </summary>
		public DataTable GetDataTable(string sqlCommandText)
		{
			DbCommand cmd = connection.CreateCommand();
			try
			{
				cmd.CommandText = sqlCommandText;
				cmd.Connection = Connection;
				return getDataTable(cmd);
			}
			catch( Exception e )
			{
				Console.WriteLine(e.Message);
				Functions.Log(e);
				return null;
			}
		}


		/// <summary>
		/// Only the first result table is returned. Errors are printed and give null.
		/// </summary>
		private DataTable getDataTable(DbCommand cmd)
		{
			DataSet ds = new DataSet();
			try
			{
				DbDataAdapter adap = dbFactory.CreateDataAdapter();
				adap.SelectCommand = cmd;
				adap.Fill(ds);
				if(ds.Tables.Count > 0)
					return ds.Tables[0];
				return null;
			}
			catch( Exception e )
			{
				Console.WriteLine(e);
				return null;
			}
		}

		/// <summary>
        ///     Executes the command.
        /// </summary>
        /// <returns> The number of affected rows, or -1 on error. </returns>
        /// <param name="sqlCommandText"> Command text.</param>
        public int ExecuteCommand(string sqlCommandText)
		{
			try
			{
				DbCommand cmd = dbFactory.CreateCommand();
				cmd.Connection = connection;
				cmd.CommandText = sqlCommandText;
				return cmd.ExecuteNonQuery();
			}
			catch( Exception e )
			{
				Console.WriteLine(e.Message);
				return -1;
			}
		}

		/// <summary>
        ///     Executes the command.
        /// </summary>
        /// <returns> The number of affected rows, or -1 on error.</returns>
        /// <param name="sqlCommandText"> Command text.</param>
        /// <param name="parameters"> Parameters.</param>
        public int ExecuteCommand(string sqlCommandText, IDbDataParameter[] parameters)
		{
			try
			{
				DbCommand cmd = dbFactory.CreateCommand();
				cmd.Connection = connection;
				cmd.CommandText = sqlCommandText;
				cmd.Parameters.AddRange(parameters);
				return cmd.ExecuteNonQuery();
			}
			catch( Exception e )
			{
				Console.WriteLine(e.Message);
				return -1;
			}
		}
		/// <summary>
		/// Must run on the same open connection as the insert, or it cannot see the new row's id.
		/// </summary>
		public abstract long GetLastInsertId();
	}
}
