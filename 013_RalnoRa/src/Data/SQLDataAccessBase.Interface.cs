/*
 * Declares the contract for a SQL data-access object. Connection settings are settable properties,
 * and InitConnectionString, Open, Close and GetNew handle connections. Queries return a scalar, an
 * affected-row count, a DataSet, DataTable, DbDataReader or single DataRow. Schema probes cover
 * databases, tables, views, columns and indexes. Setup members (CreateDatabase, VerifyDatabase,
 * InitializeDatabase, ClearAllData) sit beside Start, Commit and Rollback transaction calls.
 */
using MessagePack;
using Microsoft.AspNetCore.SignalR.Client;
using Newtonsoft.Json.Linq;
using RalnoRa.License;
using RalnoRa.Utils;
using RestSharp;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using RalnoRa.Data.UpdateScript;
using System.Runtime.CompilerServices;

namespace RalnoRa.Data
{
	public interface ISqlDA
	{
		int DatabaseType { get; }

		string UserName { get; set; }

		string Password { get; set; }

		string Database { get; set; }

		string Server { get; set; }

		int Port { get; set; }

		string ExtraOptions { get; set; }

		bool HasActiveTransactions();

		IDbConnection GetNew();

		void Open();

		void InitConnectionString();

		void Close();

		string CurrentDatabase();

		IDbConnection CurrentConnection();
		
		void SetCurrentDatabase(string databaseName);

		/// <summary>
		/// None of the transaction members takes or returns a transaction object, so
		/// HasActiveTransactions is the way to query that state.
		/// </summary>
		void StartTransaction();

		void CommitTransaction();

		void RollbackTransaction();

		DbParameter CreateParameter(string parameterName, object parameterValue);

		object ExecuteScalarCommand(string sqlCommandText);

		/// <summary>
		/// Each query shape has two overloads: plain SQL text, or SQL text plus an IDbDataParameter
		/// array; a DbParameter from CreateParameter fits that array because DbParameter implements
		/// IDbDataParameter.
		/// </summary>
		object ExecuteScalarCommand(string sqlCommandText, IDbDataParameter[] parameters);

		int ExecuteCommand(string sqlCommandText);

		int ExecuteCommand(string sqlCommandText, IDbDataParameter[] parameters);

		void CreateDatabase(string databaseName);

		DataSet GetDataSet(string sqlCommandText);

		DataSet GetDataSet(string sqlCommandText, IDbDataParameter[] parameters);

		DataTable GetDataTable(string sqlCommandText);

		DataTable GetDataTable(string sqlCommandText, IDbDataParameter[] parameters);

        DbDataReader GetDataReader(string sqlCommandText);

		DbDataReader GetDataReader(string sqlCommandText, IDbDataParameter[] parameters);

		DataRow GetDataRow(string sqlCommandText);

		DataRow GetDataRow(string sqlCommandText, IDbDataParameter[] parameters);

		bool DatabaseExists(string databaseName);

		bool ColumnExists(string tableName, string columnName);

		bool TableExists(string tableName);
		bool ViewExists(string viewName);

		bool IndexExists(string tableName, string indexName);

        List<string> GetTableColumns(string tableName);

		void VerifyDatabase();

		void ClearAllData(bool keepCounters, bool keepATSeries);

		void InitializeDatabase(ILogicUI logicUI);

		/// <summary>
		/// Adds a skip flag, an XDProg program, a country code and a client VAT string to the
		/// ILogicUI-only overload.
		/// </summary>
		void InitializeDatabase(ILogicUI logicUI, bool skipWindows, XDProg program, CountryCode countryCode, string clientVat);
	}
}
