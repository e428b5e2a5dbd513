/*
 * Reads and writes rows of the XConfigExtraPrinters table for the active configuration and maps
 * each row to an XConfigExtraPrintersBE. All SQL runs through the DbUniversal held in _currentDb,
 * which is either Db.CurrentDatabase or one passed to the constructor. GetAll filters by
 * IniFile.ConfigID and builds entities from a DataTable. Save chooses between Insert and Update,
 * and both get their bound values from GetParameters. Both log any database exception and rethrow
 * it.
 */
using System;
using System.Data;
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data.Providers
{
	public class ExtraPrintersProvider : IEntityProvider<XConfigExtraPrintersBE>, IEntityProvider<XConfigExtraPrintersBE, string>
	{
		/// <summary>
		/// Set once by a constructor; every query and parameter in this class goes through it.
		/// </summary>
		DbUniversal _currentDb;
		
		#region constructors
		public ExtraPrintersProvider() {
			// Uses the database shared through Db.CurrentDatabase.
			_currentDb = Db.CurrentDatabase;
		}
		
		public ExtraPrintersProvider(DbUniversal currentDb)	{
			_currentDb = currentDb;
		}
		#endregion
		
		#region get methods
		public XConfigExtraPrintersBE Get(string KeyId) {
			throw new NotImplementedException();
		}
		
		/// <summary>
		/// Never returns null: a missing table yields an empty list, and rows come back grouped by
		/// FunctionName, then ordered by Id.
		/// </summary>
		public List<XConfigExtraPrintersBE> GetAll() {
			List<XConfigExtraPrintersBE> list = new List<XConfigExtraPrintersBE>();
			IDbDataParameter[] parameters = new IDbDataParameter[1];
			parameters[0] = _currentDb.CreateParameter("@ConfigId", IniFile.ConfigID);
			// ifnull turns null text columns into '' and a null PrinterId into 0, so the
			// conversions below get usable values. Id and TerminalId are read unchanged and must
			// hold integers.
			DataTable dbTable = _currentDb.GetDataTable(@"select 
						Id, TerminalId, ifnull(Driver,'') as Driver, ifnull(Port,'') as Port, ifnull(FunctionName,'') as FunctionName
						, ifnull(Report,'') as Report, ifnull(PrinterId, 0) as PrinterId
						from XConfigExtraPrinters Where 
						ConfigId = @ConfigId Order by 
						FunctionName,Id;", parameters);
			
			if (null == dbTable) return list;
			
			for (int i = 0; i < dbTable.Rows.Count; i++) {
				// ConfigId is taken from IniFile.ConfigID instead of the row, which matches
				// because the query returns only that ConfigId. Numbers pass through their string
				// form, so a cell holding 7 becomes "7" and then 7.
				var xConfigExtraPrinter = new XConfigExtraPrintersBE
				{
					Id = Convert.ToInt32(dbTable.Rows[i]["Id"].ToString()),
					ConfigId = IniFile.ConfigID,
					TerminalId = Convert.ToInt32(dbTable.Rows[i]["TerminalId"].ToString()),
					Driver = dbTable.Rows[i]["Driver"].ToString(),
					Port = dbTable.Rows[i]["Port"].ToString(),
					FunctionName = dbTable.Rows[i]["FunctionName"].ToString(),
					Report = dbTable.Rows[i]["Report"].ToString(),
					PrinterId = Convert.ToInt32(dbTable.Rows[i]["PrinterId"].ToString())
				};
				list.Add(xConfigExtraPrinter);
			}
			return list;
		}
		#endregion
		
		#region public methods
		
		#region delete
		public bool Delete(XConfigExtraPrintersBE Entity) {
			throw new NotImplementedException();
		}
		#endregion delete
		
		#region save
		
		public bool Save(XConfigExtraPrintersBE Entity, bool isNew) {
			// isNew true adds a row; false overwrites the row whose Id matches the entity.
			return isNew ? Insert(Entity) : Update(Entity);
		}
		
		public bool Insert(XConfigExtraPrintersBE xConfigExtraPrinter) {
			var pars = GetParameters(xConfigExtraPrinter);
			try {
				// Id is not written, so the @p_id value in the shared array is ignored here. True
				// when at least one row was affected.
				return _currentDb.ExecuteCommand(
					"Insert into XConfigExtraPrinters(" +
						"   ConfigId, TerminalId, Driver, Port, FunctionName, Report, PrinterId " +
						")values(" +
						"   @p_configId, @p_terminalId, @p_driver, @p_port, @p_functionName, @p_report, @p_printerId " +
						");", pars) > 0;
			}
			catch (Exception ex) {
				Log.Write(ex);
				throw;
			}
		}
		
		public bool Update(XConfigExtraPrintersBE xConfigExtraPrinter) {
			var parameters = GetParameters(xConfigExtraPrinter);
			
			try {
				// Rewrites every column except Id. Returns false when no row has the entity's Id,
				// because zero rows are affected.
				return _currentDb.ExecuteCommand(
					" Update XConfigExtraPrinters " +
						"  Set " +
						"       ConfigId = @p_configId, TerminalId = @p_terminalId, Driver = @p_driver, Port = @p_port, FunctionName = @p_functionName, Report = @p_report, PrinterId = @p_printerId " +
						" Where " +
						"       Id = @p_id;", parameters) > 0;
			}
			catch (Exception ex) {
				Log.Write(ex);
				throw;
			}
		}
		
		/// <summary>
		/// One array serves both Insert and Update. Its names must match the placeholders in both
		/// SQL texts.
		/// </summary>
		IDbDataParameter[] GetParameters(XConfigExtraPrintersBE xConfigExtraPrinter)
		{
			return new[]
			{
				_currentDb.CreateParameter("@p_id", xConfigExtraPrinter.Id),
				_currentDb.CreateParameter("@p_configId", xConfigExtraPrinter.ConfigId),
				_currentDb.CreateParameter("@p_terminalId", xConfigExtraPrinter.TerminalId),
				_currentDb.CreateParameter("@p_driver", xConfigExtraPrinter.Driver),
				_currentDb.CreateParameter("@p_port", xConfigExtraPrinter.Port),
				_currentDb.CreateParameter("@p_functionName", xConfigExtraPrinter.FunctionName),
				_currentDb.CreateParameter("@p_report", xConfigExtraPrinter.Report),
				_currentDb.CreateParameter("@p_printerId", xConfigExtraPrinter.PrinterId),
			};
		}
		#endregion save
		
		#endregion
		
		public void Fill(XConfigExtraPrintersBE Entity) {
			throw new NotImplementedException();
		}
	}
}
