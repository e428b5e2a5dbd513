/*
 * Reads and writes customer current-account movements in the CheckingAccountCustomers table
 * through one DbUniversal, and getFromDataRow maps each row into a CheckingAccountCustomersBE. The
 * customer lookups feed the extract builders: the GetAllFromCustomer overloads that take a flag or
 * dates hand their rows to RebuildExtractList, which sorts them and computes running debit and
 * credit balances, and the negative-customer reports sum those figures per entity.
 * RebuildEntityCheckingAccount regenerates the InternalNumber 0 movements from documents, bank
 * receipts and receipts in one transaction, then refreshes entity balances in the database and in
 * GlobalVars. SetAccountCustomer stores entries numbered max(InternalNumber)+1, and the rebuild
 * does not delete those.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using RalnoRa.Entities;
using RalnoRa.Utils;
using RalnoRa.Framework;
using System.Text;
using System.Linq;
using MySql.Data.MySqlClient;

namespace RalnoRa.Data
{
	/// <summary>
	/// Implements IEntityProvider for movement entities. Each public method builds its own SQL and
	/// parameters, runs them on _currentDb, and on failure logs the exception and rethrows it. The
	/// private Insert and Update methods rethrow without logging, so Save does the logging for
	/// them.
	/// </summary>
	public class CheckingAccountCustomerProvider : IEntityProvider<CheckingAccountCustomersBE>
	{
		/// <summary>
		/// Every query, command and transaction in this class goes through this object.
		/// GetCsvNegativeCustomers and GetNegativeCustomers also pass it to the EntityProvider
		/// instances they create, so those run on the same database object.
		/// </summary>
		private DbUniversal _currentDb;

		/// <summary>
		/// Construtor Default
		/// </summary>
		public CheckingAccountCustomerProvider() {
			// Without a context the provider uses the database object exposed as
			// Db.CurrentDatabase at construction time.
			_currentDb = Db.CurrentDatabase;
		}

		/// <summary>
		/// Construtor que aceita contexto para partilha de transacções
		/// </summary>
		public CheckingAccountCustomerProvider(DbUniversal context) {
			// Passing the caller's DbUniversal makes this provider's commands run on it, so they
			// join whatever transaction the caller has started there.
			_currentDb = context;
		}


		/// <summary>
		/// Atalho para obtenção duma Entidade dado o seu identificador externo.
		/// </summary>
		/// <param name="KeyId">Identificador externo do cliente.</param>
		public CheckingAccountCustomersBE Get(string KeyId)
		{
			// Matches on CustomerKeyId rather than on Id, so a customer with several movements has
			// several matching rows. Only the row that GetDataRow hands back is mapped into the
			// entity.
			string sqlCmd = @"Select 
                                Id, CustomerKeyId, CustomerName, RegisterDate, ExpirationDate, SerieId, DocNumber, InternalNumber, Description
                                , Total, Type, CurrencyId, DocumentTypeId, CurrencyRate
                                From CheckingAccountCustomers
                                Where
                                    CustomerKeyId = @p_customerKeyId;";
			
			try {
				DbParameter[] parameters = new DbParameter[1];
				parameters[0] = _currentDb.CreateParameter("@p_customerKeyId", KeyId);
				

				// GetDataRow returns null when nothing matches. That null is passed on to the
				// caller as the method's result rather than as an empty entity.
				DataRow dr = _currentDb.GetDataRow(sqlCmd, parameters);
				// The mapping below is the same null-guarded, column-by-column mapping as
				// getFromDataRow. A NULL column leaves that property at the value the new entity
				// starts with.
				if (dr != null) {

					CheckingAccountCustomersBE checkingAccountCustomer = new CheckingAccountCustomersBE();

					if (!dr.IsNull("Id")) {
						checkingAccountCustomer.Id = Convert.ToInt32(dr["Id"].ToString());
					}

					if (!dr.IsNull("CustomerKeyId")) {
						checkingAccountCustomer.CustomerKeyId = dr["CustomerKeyId"].ToString();
					}

					if (!dr.IsNull("CustomerName")) {
						checkingAccountCustomer.CustomerName = dr["CustomerName"].ToString();
					}

					if (!dr.IsNull("RegisterDate")) {
						checkingAccountCustomer.RegisterDate = Convert.ToDateTime(dr["RegisterDate"].ToString());
					}

					if (!dr.IsNull("ExpirationDate")) {
						checkingAccountCustomer.ExpirationDate = Convert.ToDateTime(dr["ExpirationDate"].ToString());
					}

					if (!dr.IsNull("SerieId")) {
						checkingAccountCustomer.SerieId = Convert.ToInt32(dr["SerieId"].ToString());
					}

					if (!dr.IsNull("DocNumber")) {
						checkingAccountCustomer.DocNumber = Convert.ToInt32(dr["DocNumber"].ToString());
					}

					if (!dr.IsNull("InternalNumber")) {
						checkingAccountCustomer.InternalNumber = Convert.ToInt32(dr["InternalNumber"].ToString());
					}

					if (!dr.IsNull("Description")) {
						checkingAccountCustomer.Description = dr["Description"].ToString();
					}

					if (!dr.IsNull("Total")) {
						// Total and CurrencyRate go through StringUtils.StringToDecimal on the
						// column's text, while the integer columns use Convert.ToInt32 on their
						// text.
						checkingAccountCustomer.Total = StringUtils.StringToDecimal(dr["Total"].ToString());
					}

					if (!dr.IsNull("Type")) {
						checkingAccountCustomer.Type = dr["Type"].ToString();
					}

					if (!dr.IsNull("CurrencyId")) {
						checkingAccountCustomer.CurrencyId = Convert.ToInt32(dr["CurrencyId"].ToString());
					}

					if (!dr.IsNull("DocumentTypeId")) {
						checkingAccountCustomer.DocumentTypeId = Convert.ToInt32(dr["DocumentTypeId"].ToString());
					}

					if (!dr.IsNull("CurrencyRate")) {
						checkingAccountCustomer.CurrencyRate = StringUtils.StringToDecimal(dr["CurrencyRate"].ToString());
					}

					return checkingAccountCustomer;
				}

				return null;
				
			} catch( Exception exception ){
				Log.Write(exception);
				// Every failure is written to the log before it reaches the caller, and the method
				// does not return a partial result.
				throw exception;
			}
		}

		/// <summary>
		/// Método que procura entidade pelo Id
		/// </summary>
		/// <param name="id">Identificador interno do documento</param>
		public CheckingAccountCustomersBE Get(int id)
		{
			// Looks up one movement by its internal Id. The row, if present, is mapped through
			// getFromDataRow.
			string sqlCmd = @"Select 
        						Id, CustomerKeyId, CustomerName, RegisterDate, ExpirationDate, SerieId, DocNumber, InternalNumber, Description,
                                Total, Type, CurrencyId, DocumentTypeId, CurrencyRate
                                From CheckingAccountCustomers
                                Where
                                    Id = @p_id;";

			try {

				DbParameter[] parameters = new DbParameter[1];
				parameters[0] = _currentDb.CreateParameter("@p_id", id);

				DataRow dr = _currentDb.GetDataRow(sqlCmd, parameters);

				if (dr != null) {
					// getFromDataRow maps the same fourteen columns this SELECT lists, so the
					// column list and the mapper must change together.
					CheckingAccountCustomersBE checkingAccountCustomerBE = getFromDataRow(dr);

					return checkingAccountCustomerBE;
				}

				return null;
			} catch( Exception exception ){
				Log.Write(exception);
				throw exception;
			}
		}
		
		/// <summary>
		/// Retorna todos os movimentos de conta corrente
		/// </summary>
		/// <returns>Return a list of CheckingAccountCustomerBE entities</returns>
		public List<CheckingAccountCustomersBE> GetAll()
		{
			// Returns every movement of every customer, ordered by Id. The result is an empty list
			// when the table has no rows, and null only when GetDataTable itself returns null.
			CheckingAccountCustomersBE checkingAccountCustomerBE;

			List<CheckingAccountCustomersBE> list = new List<CheckingAccountCustomersBE>();

			string sqlCmd = @"Select 
        						Id, CustomerKeyId, CustomerName, RegisterDate, ExpirationDate, SerieId, DocNumber, InternalNumber, Description,
                                Total, Type, CurrencyId, DocumentTypeId, CurrencyRate
                                From CheckingAccountCustomers order by Id;";
			try {

				// No parameters are needed because the query has no WHERE clause.
				DataTable dt = _currentDb.GetDataTable(sqlCmd);
				if (dt != null) {
					for (int i = 0; i < dt.Rows.Count; i++) {
						DataRow dr = dt.Rows[i];
						checkingAccountCustomerBE = getFromDataRow(dr);
						list.Add(checkingAccountCustomerBE);
					}

					return list;
				}
				return null;
				
			} catch( Exception exception ){
				Log.Write(exception);
				throw exception;
			}
		}

		/// <summary>
		/// Retorna os documentos pela fatura
		/// </summary>
		/// <returns>Return a list of CheckingAccountCustomerBE entities</returns>
		public List<CheckingAccountCustomersBE> GetAll(int documentTypeId, int serieId, int number)
		{
			// Returns all movements booked for one document, identified by the triple of document
			// type, series and number. A document's own movement and any counter-movement share
			// that triple, so both come back, ordered by Id.
			CheckingAccountCustomersBE checkingAccountCustomerBE;

			List<CheckingAccountCustomersBE> list = new List<CheckingAccountCustomersBE>();

			string sqlCmd = @"Select 
    							Id, CustomerKeyId, CustomerName, RegisterDate, ExpirationDate, SerieId, DocNumber, InternalNumber, Description,
                                Total, Type, CurrencyId, DocumentTypeId, CurrencyRate
                                From CheckingAccountCustomers 
                                where DocumentTypeId=@p_documentTypeId and SerieId=@p_serieId and DocNumber=@p_docNumber
                                order by Id;";

			// The parameters are created outside the try block, so a failure while building them
			// skips the logging in the catch.
			DbParameter[] parameters = new DbParameter[3];

			parameters[0] = _currentDb.CreateParameter("@p_documentTypeId", documentTypeId);
			parameters[1] = _currentDb.CreateParameter("@p_serieId", serieId);
			parameters[2] = _currentDb.CreateParameter("@p_docNumber", number);

			try {

				DataTable dt = _currentDb.GetDataTable(sqlCmd, parameters);
				if (dt != null) {
					for (int i = 0; i < dt.Rows.Count; i++) {
						DataRow dr = dt.Rows[i];
						checkingAccountCustomerBE = getFromDataRow(dr);
						list.Add(checkingAccountCustomerBE);
					}

					return list;
				}
				return null;

			} catch (Exception exception) {
				Log.Write(exception);
				throw exception;
			}
		}

		/// <summary>
		/// Método que apaga entidade pelo id da entidade
		/// </summary>
		/// <param name="id">Identificador interno do documento a eliminar</param>
		public bool Delete(int id)
		{
			// Deletes by internal Id and returns true whenever the command runs. The result is
			// true even when no row had that Id.
			DbParameter[] parameters = new DbParameter[1];
		
			string sqlCmd = "Delete from CheckingAccountCustomers Where Id = @p_id;";

			try {
				parameters[0] = _currentDb.CreateParameter("@p_id", id);
				_currentDb.ExecuteCommand(sqlCmd, parameters);
				return true;
			} catch( Exception exception ){
				Log.Write(exception);
				throw exception;
			}
		}

		/// <summary>
		/// Método que apaga entidade
		/// </summary>
		/// <param name="Entity">Documento a eliminar</param>
		public bool Delete(CheckingAccountCustomersBE Entity)
		{
			// A null entity returns false without touching the database; otherwise the call goes
			// through the Id overload.
			if (Entity == null) {
				return false;
			}
			return Delete(Entity.Id);
		}

		/// <summary>
		/// Método que elimina documento dados numero, serie e tipo de documento
		/// </summary>
		/// <param name="number">Número do documento</param>
		/// <param name="serieId">Serie do documento</param>
		/// <param name="documentTypeId">Tipo de documento</param>
		public bool Delete(int number, int serieId, int documentTypeId) {
			DbParameter[] parameters = new DbParameter[3];

			// Removes every movement sharing the document triple. That includes all movements
			// stored under the same type, series and number, not just one.
			string sqlCmd = "Delete from CheckingAccountCustomers" +
				"    Where " +
				"        DocNumber = @p_docNumber and SerieId = @p_serieId and DocumentTypeId = @p_documentTypeId ;";

			try
			{
				parameters[0] = _currentDb.CreateParameter("@p_docNumber", number);
				parameters[1] = _currentDb.CreateParameter("@p_serieId", serieId);
				parameters[2] = _currentDb.CreateParameter("@p_documentTypeId", documentTypeId);
				_currentDb.ExecuteCommand(sqlCmd, parameters);
				return true;
			} catch( Exception exception ){
				Log.Write(exception);
				throw exception;
			}
		}

		/// <summary>
		/// Método que grava ou insere a entidade
		/// </summary>
		/// <param name="Entity">Entidade CheckingAccountCustomersBE</param>
		/// <param name="isNew">Booleano que permite a escolha entre inserir ou gravar</param>
		public bool Save(CheckingAccountCustomersBE Entity, bool isNew)
		{
			try {
				// isNew chooses the path: true inserts a new row, and false updates the row whose
				// Id equals Entity.Id. The method returns true only after the chosen command
				// completes.
				if (isNew) {
					Insert(Entity);
				} else {
					Update(Entity);
				}

				return true;
				
			} catch (Exception exception) {
				Log.Write(exception);
				throw exception;
			}
		}

		/// <summary>
		/// Método que insere um elemento da classe CheckingAccountCustomersBE
		/// </summary>
		/// <param name="checkingAccountCustomer">Elemento a gravar</param>
		private void Insert(CheckingAccountCustomersBE checkingAccountCustomer) {
			DbParameter[] parameters = new DbParameter[15];

			// Id is not in the column list, so the database supplies it, and the entity's Id is
			// not updated afterwards.
			string sqlCmd = @"Insert into CheckingAccountCustomers(
    							CustomerKeyId,
							    CustomerName,
							    RegisterDate,
							    ExpirationDate,
							    SerieId,
							    DocNumber,
							    InternalNumber,
							    Description
							    , Total, Type, CurrencyId, DocumentTypeId, CurrencyRate, SyncStamp 
                            )values(
							    @p_customerKeyId,
							    @p_customerName,
							    @p_registerDate,
							    @p_expirationDate,
							    @p_serieId,
							    @p_docNumber,
							    @p_internalNumber,
								@p_description
							    , @p_total, @p_type, @p_currencyId, @p_documentTypeId, @p_currencyRate, @p_syncStamp );";

			try
			{
				// This parameter's name does not occur in the INSERT text, which uses only the
				// other fourteen placeholders.
				parameters[0] = _currentDb.CreateParameter("@p_id", checkingAccountCustomer.Id);
				parameters[1] = _currentDb.CreateParameter("@p_customerKeyId", checkingAccountCustomer.CustomerKeyId);
				parameters[2] = _currentDb.CreateParameter("@p_customerName", checkingAccountCustomer.CustomerName);
				parameters[3] = _currentDb.CreateParameter("@p_registerDate", checkingAccountCustomer.RegisterDate);
				parameters[4] = _currentDb.CreateParameter("@p_expirationDate", checkingAccountCustomer.ExpirationDate);
				parameters[5] = _currentDb.CreateParameter("@p_serieId", checkingAccountCustomer.SerieId);
				parameters[6] = _currentDb.CreateParameter("@p_docNumber", checkingAccountCustomer.DocNumber);
				parameters[7] = _currentDb.CreateParameter("@p_internalNumber", checkingAccountCustomer.InternalNumber);
				parameters[8] = _currentDb.CreateParameter("@p_description", checkingAccountCustomer.Description);
				parameters[9] = _currentDb.CreateParameter("@p_total", checkingAccountCustomer.Total);
				parameters[10] = _currentDb.CreateParameter("@p_type", checkingAccountCustomer.Type);
				parameters[11] = _currentDb.CreateParameter("@p_currencyId", checkingAccountCustomer.CurrencyId);
				parameters[12] = _currentDb.CreateParameter("@p_documentTypeId", checkingAccountCustomer.DocumentTypeId);
				parameters[13] = _currentDb.CreateParameter("@p_currencyRate", checkingAccountCustomer.CurrencyRate);
				// SyncStamp is set from the local clock at write time, not from any property of
				// the entity. Insert and Update do this alike.
				parameters[14] = _currentDb.CreateParameter("@p_syncStamp", DateTime.Now);

				_currentDb.ExecuteCommand(sqlCmd, parameters);
			} catch (Exception exception) {
				throw exception;
			} 
		}

		/// <summary>
		/// Método que actualiza um elemento da classe CheckingAccountCustomersBE
		/// </summary>
		/// <param name="checkingAccountCustomer">Elemento a gravar</param>
		private void Update(CheckingAccountCustomersBE checkingAccountCustomer)
		{
			DbParameter[] parameters = new DbParameter[15];

			// Overwrites every mapped column of the row chosen by Id with the entity's current
			// values. Properties left unset therefore overwrite stored data with their defaults.
			string sqlCmd = @"Update CheckingAccountCustomers
                                    Set 
                                        CustomerKeyId = @p_customerKeyId,
                                        CustomerName = @p_customerName,
                                        RegisterDate = @p_registerDate,
                                        ExpirationDate = @p_expirationDate,
                                        SerieId = @p_serieId,
                                        DocNumber = @p_docNumber,
                                        InternalNumber = @p_internalNumber,
                                        Description = @p_description
                                        , Total = @p_total, Type = @p_type, CurrencyId = @p_currencyId, DocumentTypeId = @p_documentTypeId, CurrencyRate = @p_currencyRate, SyncStamp = @p_syncStamp 
                                    Where 
                                        Id = @p_id;";
			try {
				parameters[0] = _currentDb.CreateParameter("@p_id", checkingAccountCustomer.Id);
				parameters[1] = _currentDb.CreateParameter("@p_customerKeyId", checkingAccountCustomer.CustomerKeyId);
				parameters[2] = _currentDb.CreateParameter("@p_customerName", checkingAccountCustomer.CustomerName);
				parameters[3] = _currentDb.CreateParameter("@p_registerDate", checkingAccountCustomer.RegisterDate);
				parameters[4] = _currentDb.CreateParameter("@p_expirationDate", checkingAccountCustomer.ExpirationDate);
				parameters[5] = _currentDb.CreateParameter("@p_serieId", checkingAccountCustomer.SerieId);
				parameters[6] = _currentDb.CreateParameter("@p_docNumber", checkingAccountCustomer.DocNumber);
				parameters[7] = _currentDb.CreateParameter("@p_internalNumber", checkingAccountCustomer.InternalNumber);
				parameters[8] = _currentDb.CreateParameter("@p_description", checkingAccountCustomer.Description);
				parameters[9] = _currentDb.CreateParameter("@p_total", checkingAccountCustomer.Total);
				parameters[10] = _currentDb.CreateParameter("@p_type", checkingAccountCustomer.Type);
				parameters[11] = _currentDb.CreateParameter("@p_currencyId", checkingAccountCustomer.CurrencyId);
				parameters[12] = _currentDb.CreateParameter("@p_documentTypeId", checkingAccountCustomer.DocumentTypeId);
				parameters[13] = _currentDb.CreateParameter("@p_currencyRate", checkingAccountCustomer.CurrencyRate);
				parameters[14] = _currentDb.CreateParameter("@p_syncStamp", DateTime.Now);

				_currentDb.ExecuteCommand(sqlCmd, parameters);
				
			} catch (Exception exception) {
				throw exception;
			} 
		}

		/// <summary>
		/// Part of the IEntityProvider contract. This provider does not support it, and any call
		/// throws NotSupportedException.
		/// </summary>
		public void Fill(CheckingAccountCustomersBE Entity)
		{
			throw new NotSupportedException();
		}
		/// <summary>
		/// Método que procura documentos por cliente
		/// </summary>
		/// <param name="customerKeyId">ID do cliente</param>
		public List<CheckingAccountCustomersBE> GetAllFromCustomer(string customerKeyId)
		{
			// Same column list and mapping as the other readers, restricted to one CustomerKeyId.
			// The ORDER BY Id gives the list its insertion order, which GetAllDetailedFromCustomer
			// keeps.
			string cmdText = @"SELECT Id,
        CustomerKeyId,
        CustomerName,
        RegisterDate,
        ExpirationDate,
        SerieId,
        DocNumber,
        InternalNumber,
        Description,
        Total,
        Type,
        CurrencyId,
        DocumentTypeId,
       CurrencyRate
  FROM CheckingAccountCustomers
  WHERE CustomerKeyId = @p_customerKeyId
  ORDER BY Id;";

			DataTable dt;
			CheckingAccountCustomersBE checkingAccountCustomerBE = new CheckingAccountCustomersBE();

			List<CheckingAccountCustomersBE> list = new List<CheckingAccountCustomersBE>();

			try {
				DbParameter[] parameters = new DbParameter[1];
				parameters[0] = _currentDb.CreateParameter("@p_customerKeyId", customerKeyId);

				// A null table yields a null result. Callers such as the overloads below call
				// list.Count directly, so they rely on a non-null list.
				dt = _currentDb.GetDataTable(cmdText, parameters);
				if (dt != null) {
					for (int i = 0; i < dt.Rows.Count; i++) {
						DataRow dr = dt.Rows[i];
						checkingAccountCustomerBE = getFromDataRow(dr);
						list.Add(checkingAccountCustomerBE);
					}
					return list;
				}

				return null;
				
			} catch( Exception exception ){
				Log.Write(exception);
				throw exception;
			}
		}

		/// <summary>
		/// The customer's account movements with each document broken into its lines (the
		/// "detailed" extract): a movement of a stored document becomes one row per line of it
		/// (item, description, quantity, price, terminal and user of the line, the line's total
		/// with the movement's debit or credit); a movement with no lines (a receipt, a manual
		/// entry, a document's counter-movement for what was paid) stays as it is. Ordered as
		/// GetAllFromCustomer.
		/// </summary>
		public List<CheckingAccountCustomersBE> GetAllDetailedFromCustomer(string customerKeyId)
		{
			// The ?? turns a null from GetAllFromCustomer into an empty list, so a customer with
			// no table simply yields no rows.
			List<CheckingAccountCustomersBE> movements = GetAllFromCustomer(customerKeyId) ?? new List<CheckingAccountCustomersBE>();
			var detailed = new List<CheckingAccountCustomersBE>();
			var documentsDone = new HashSet<string>();

			foreach (CheckingAccountCustomersBE movement in movements)
			{
				// The key joins type, series and number, so a document of type 3, series 1 and
				// number 125 gives "3/1/125". Movements of the same document share the key.
				string key = movement.DocumentTypeId + "/" + movement.SerieId + "/" + movement.DocNumber;
				DataTable lines = null;
				// Lines are looked up only for movements that point to a document type above zero
				// and whose document has not yet been expanded. Movements without a document type
				// skip the query and are kept whole.
				if (movement.DocumentTypeId > 0 && !documentsDone.Contains(key))
				{
					DbParameter[] parameters = new DbParameter[3];
					parameters[0] = _currentDb.CreateParameter("@p_documentTypeId", movement.DocumentTypeId);
					parameters[1] = _currentDb.CreateParameter("@p_serieId", movement.SerieId);
					parameters[2] = _currentDb.CreateParameter("@p_number", movement.DocNumber);
					lines = _currentDb.GetDataTable(
						@"SELECT DB.ItemKeyId, DB.ItemDescription, DB.Quantity, DB.RetailPrice, DB.TotalAmount, DB.Terminal, DB.CreationUserId
						  FROM DocumentsBodys AS DB
						  WHERE DB.DocumentTypeId = @p_documentTypeId AND DB.SerieId = @p_serieId AND DB.Number = @p_number
						  ORDER BY DB.Id;", parameters);
				}

				// No lines, or a document already expanded, keeps the movement as a single row. So
				// when a document has both its movement and a counter-movement, only the first in
				// Id order is split, and the second stays whole.
				if (lines == null || lines.Rows.Count == 0)
				{
					detailed.Add(movement);
					continue;
				}

				// The key is recorded only after lines were found, so a document whose lines query
				// returned nothing can be queried again for its next movement.
				documentsDone.Add(key);
				foreach (DataRow line in lines.Rows)
				{
					// Each line becomes its own row built from movement.Clone(). The assignments
					// below then replace the item, description, quantity, price, total, terminal
					// and user fields with those of the line.
					CheckingAccountCustomersBE row = movement.Clone();
					row.ItemKeyId = line.IsNull("ItemKeyId") ? string.Empty : line["ItemKeyId"].ToString();
					row.Description = line.IsNull("ItemDescription") ? string.Empty : line["ItemDescription"].ToString();
					row.Quantity = line.IsNull("Quantity") ? 0m : Convert.ToDecimal(line["Quantity"]);
					row.RetailPrice = line.IsNull("RetailPrice") ? 0m : Convert.ToDecimal(line["RetailPrice"]);
					// Math.Abs stores the line amount without its sign. A line TotalAmount of
					// -12.40 becomes a Total of 12.40, leaving direction to the Type the row takes
					// from the movement.
					row.Total = line.IsNull("TotalAmount") ? 0m : Math.Abs(Convert.ToDecimal(line["TotalAmount"]));
					// NULL line columns fall back to an empty string or zero rather than leaving
					// the cloned movement's value in place.
					row.TerminalId = line.IsNull("Terminal") ? 0 : Convert.ToInt32(line["Terminal"]);
					row.UserId = line.IsNull("CreationUserId") ? 0 : Convert.ToInt32(line["CreationUserId"]);
					detailed.Add(row);
				}
			}
			return detailed;
		}

		/// <summary>
		/// Método que procura documentos por cliente
		/// Rebuild do extrato do cliente
		/// </summary>
		/// <param name="customerKeyId">ID do cliente</param>
		public List<CheckingAccountCustomersBE> GetAllFromCustomer(string customerKeyId, bool rebuildTotals) {

			// Loads the customer's movements and, only when rebuildTotals is true and the list is
			// not empty, replaces them with the recomputed extract. No date filter is applied
			// here.
			List<CheckingAccountCustomersBE> list = GetAllFromCustomer(customerKeyId);
			if (list.Count > 0) {
				if (rebuildTotals) {
					// Passing null for both dates makes RebuildExtractList skip its filter, so
					// every movement is returned with running balances.
					list = RebuildExtractList(list, null, null);
				}
			}
			return list;
		}

		/// <summary>
		/// Método que procura documentos por cliente
		/// Rebuild do extrato do cliente
		/// </summary>
		/// <param name="customerKeyId">ID do cliente</param>
		public List<CheckingAccountCustomersBE> GetAllFromCustomer(string customerKeyId, DateTime startDate, DateTime endDate) {

			// Loads all of the customer's movements first, so the running balances computed below
			// start from the first movement ever. This holds even when the requested period starts
			// later.
			List<CheckingAccountCustomersBE> list = GetAllFromCustomer(customerKeyId);
			if (list.Count > 0) {
				// The dates are passed in reverse order, endDate into the startDate parameter. The
				// filter inside keeps items with RegisterDate <= that first argument and >= the
				// second, so the result covers the caller's startDate..endDate inclusive.
				list = RebuildExtractList(list, endDate, startDate);
			}

			return list;
		}

		/// <summary>
		/// Método que procura todos os documentos registados para os clientes
		/// </summary>
		public List<Entity> GetAllCustomerWithCA()
		{
			// Returns the Entities rows of every customer that has at least one movement. It
			// returns null when there are no movements or when the second query's table is null.
			DataTable dt = null;
			string dtIds = "";
			Entity entity;
			List<Entity> list = new List<Entity>();

			// GROUP BY gives each CustomerKeyId once, in key order, so every key becomes exactly
			// one IN parameter.
			string sqlCmd = @"SELECT CustomerKeyId 
  FROM CheckingAccountCustomers
  GROUP BY CustomerKeyId ORDER BY CustomerKeyId;";

			string cmdText;
			try {
				cmdText = sqlCmd;
				dt = _currentDb.GetDataTable(cmdText);

				if (dt.Rows.Count > 0) {
					List<DbParameter> keyParameters = new List<DbParameter>();
					for (int i = 0; i < dt.Rows.Count; i++) {
						// Parameters are numbered by row index, so three keys give the IN list
						// "@p_keyId0,@p_keyId1,@p_keyId2". Only the parameter names are spliced
						// into the SQL; the key values travel as parameters.
						string parameterName = "@p_keyId" + i;
						keyParameters.Add(_currentDb.CreateParameter(parameterName, Convert.ToString(dt.Rows[i][0])));
						if (dtIds.Length == 0) {//primeira 
							dtIds = parameterName;
						} else {
							dtIds = dtIds + "," + parameterName;
						}
					}

					// The entity SELECT is ordered by Id rather than by KeyId, so the result order
					// differs from the key order of the first query.
					cmdText = @"Select 		
						Id, KeyId, Name, Address, PostalCode, City, State, Country, Vat, BankName, BankIdentifierCode, BankIBAN, BankCardNumber	, Phone1, Phone2, MobilePhone1, MobilePhone2, Fax1, Fax2, Email1, Email2, ContactName, ContactPhone, ContactEmail	, Obs, DefaultRetailPrice, DefaultPaymentType, LimitCredit, LastPurchase, Balance, Discount, DateOfBirth, Password, Latitude, Longitude	FROM Entities 	WHERE KeyId IN (" + dtIds + @")   ORDER by Id ;";

					dt = _currentDb.GetDataTable(cmdText, keyParameters.ToArray());

					if (dt != null) {
						for (int i = 0; i < dt.Rows.Count; i++) {
							DataRow dr = dt.Rows[i];

							entity = new Entity();
							// Id is converted without a NULL check, unlike every other column read
							// here.
							entity.Id = Convert.ToInt32(dr["Id"].ToString());

							if(!dr.IsNull("KeyId")) {
								entity.KeyId = dr["KeyId"].ToString();
							}

							if(!dr.IsNull("Name")) {
								entity.Name = dr["Name"].ToString();
							}

							if(!dr.IsNull("Address")) {
								entity.Address = dr["Address"].ToString();
							}

							if(!dr.IsNull("PostalCode")) {
								entity.PostalCode = dr["PostalCode"].ToString();
							}

							if(!dr.IsNull("City")) {
								entity.City = dr["City"].ToString();
							}

							if(!dr.IsNull("State")) {
								entity.State = dr["State"].ToString();
							}

							if(!dr.IsNull("Country")) {
								entity.Country = dr["Country"].ToString();
							}

							if(!dr.IsNull("Vat")) {
								entity.Vat = dr["Vat"].ToString();
							}

							if(!dr.IsNull("BankName")) {
								entity.BankName = dr["BankName"].ToString();
							}

							if(!dr.IsNull("BankIdentifierCode")) {
								entity.BankIdentifierCode = dr["BankIdentifierCode"].ToString();
							}

							if(!dr.IsNull("BankIBAN")) {
								entity.BankIBAN = dr["BankIBAN"].ToString();
							}

							if(!dr.IsNull("BankCardNumber")) {
								entity.BankCardNumber = dr["BankCardNumber"].ToString();
							}

							if(!dr.IsNull("Phone1")) {
								entity.Phone1 = dr["Phone1"].ToString();
							}

							if(!dr.IsNull("Phone2")) {
								entity.Phone2 = dr["Phone2"].ToString();
							}

							if(!dr.IsNull("MobilePhone1")) {
								entity.MobilePhone1 = dr["MobilePhone1"].ToString();
							}

							if(!dr.IsNull("MobilePhone2")) {
								entity.MobilePhone2 = dr["MobilePhone2"].ToString();
							}

							if(!dr.IsNull("Fax1")) {
								entity.Fax1 = dr["Fax1"].ToString();
							}

							if(!dr.IsNull("Fax2")) {
								entity.Fax2 = dr["Fax2"].ToString();
							}

							if(!dr.IsNull("Email1")) {
								entity.Email1 = dr["Email1"].ToString();
							}

							if(!dr.IsNull("Email2")) {
								entity.Email2 = dr["Email2"].ToString();
							}

							if(!dr.IsNull("ContactName")) {
								entity.ContactName = dr["ContactName"].ToString();
							}

							if(!dr.IsNull("ContactPhone")) {
								entity.ContactPhone = dr["ContactPhone"].ToString();
							}

							if(!dr.IsNull("ContactEmail")) {
								entity.ContactEmail = dr["ContactEmail"].ToString();
							}

							if(!dr.IsNull("Obs")) {
								entity.Obs = dr["Obs"].ToString();
							}

							if(!dr.IsNull("DefaultRetailPrice")) {
								entity.DefaultRetailPrice = Convert.ToInt32(dr["DefaultRetailPrice"].ToString());
							}

							if(!dr.IsNull("DefaultPaymentType")) {
								entity.DefaultPaymentType = Convert.ToInt32(dr["DefaultPaymentType"].ToString());
							}

							if(!dr.IsNull("LimitCredit")) {
								// LimitCredit and Balance go through StringUtils.StringToDecimal,
								// while DefaultRetailPrice, DefaultPaymentType and Discount are
								// read as integers.
								entity.LimitCredit = StringUtils.StringToDecimal(dr["LimitCredit"].ToString());
							}

							if(!dr.IsNull("LastPurchase")) {
								entity.LastPurchase = Convert.ToDateTime(dr["LastPurchase"].ToString());
							}

							if(!dr.IsNull("Balance")) {
								entity.Balance = StringUtils.StringToDecimal(dr["Balance"].ToString());
							}

							if(!dr.IsNull("Discount")) {
								entity.Discount = Convert.ToInt32(dr["Discount"].ToString());
							}

							if(!dr.IsNull("DateOfBirth")) {
								entity.DateOfBirth = Convert.ToDateTime(dr["DateOfBirth"].ToString());
							}

							if(!dr.IsNull("Password")) {
								entity.Password = dr["Password"].ToString();
							}

							if(!dr.IsNull("Latitude")) {
								entity.Latitude = dr["Latitude"].ToString();
							}

							if(!dr.IsNull("Longitude")) {
								entity.Longitude = dr["Longitude"].ToString();
							}

							list.Add(entity);
						}

						return list;
					}
				}

				// Reached when the customer table has no rows or when the entity query returns a
				// null table.
				return null;

			} catch( Exception exception ){
				Log.Write(exception);
				throw exception;
			}

		}

		/// <summary>
		/// Método que apaga todas as contas corrente de cliente
		/// </summary>
		public int DeleteAllCheckingAccountCustomers()
		{
			// Empties the whole movements table for all customers and returns the row count that
			// ExecuteCommand reports.
			string sqlCmd = "DELETE FROM CheckingAccountCustomers;";

			try {
				return _currentDb.ExecuteCommand(sqlCmd);
			} catch( Exception exception ){
				Log.Write(exception);
				throw exception;
			}
		}

		/// <summary>
		/// Método que insere um documento na base de dados
		/// </summary>
		/// <param name="checkingAccountCustomer">Elemento a Inserir</param>
		public int DbInsertCacExtract(CheckingAccountCustomersBE checkingAccountCustomer) {
			// Writes one prepared extract row into cacextract. The balance and total columns
			// receive the entity's *String properties rather than the decimal values.
			DbParameter[] parameters = new DbParameter[24];

			string sqlCmd = @"insert into cacextract
				          (
							Id, CustomerKeyId, CustomerName,RegisterDate,ExpirationDate,SerieId,DocNumber,Description,BalanceCredit,BalanceDebt,MovementCredit,MovementDebt,Type,CurrencyId,TotalMovementCredit,TotalMovementDebt,TotalBalanceCredit,TotalBalanceDebt,LicenseCompanyName,LicenseAdress,LicensePostalCode,LicenseCity,LicenseCountry,LicenseVat
				          )
				          values
				          (
							@p_id, @p_customerKeyId, 
							@p_customerName, 
							@p_registerDate, 
							@p_expirationDate, 
							@p_serieId, 
							@p_docNumber, 
							@p_description, 
							@p_balanceCredit, 
							@p_balanceDebt, 
							@p_movementCredit, 
							@p_movementDebt, 
							@p_type, 
							@p_currencyId, 
							@p_totalMovementCredit, 
							@p_totalMovementDebt, 
							@p_totalBalanceCredit, 
							@p_totalBalanceDebt, 
							@p_licenseCompanyName, 
							@p_licenseAdress, 
							@p_licensePostalCode, 
							@p_licenseCity, 
							@p_licenseCountry, 
							@p_licenseVat
				          )";

			try {

				// The array order differs from the VALUES order: series is last, at index 23.
				// Placeholders are bound by name, so the order of the array does not matter, only
				// the names.
				parameters[0] = _currentDb.CreateParameter("@p_Id", checkingAccountCustomer.Id);
				parameters[1] = _currentDb.CreateParameter("@p_customerKeyId", checkingAccountCustomer.CustomerKeyId);
				parameters[2] = _currentDb.CreateParameter("@p_customerName", checkingAccountCustomer.CustomerName);
				parameters[3] = _currentDb.CreateParameter("@p_registerDate", checkingAccountCustomer.RegisterDate);
				parameters[4] = _currentDb.CreateParameter("@p_expirationDate", checkingAccountCustomer.ExpirationDate);
				parameters[5] = _currentDb.CreateParameter("@p_docNumber", checkingAccountCustomer.DocNumber);
				parameters[6] = _currentDb.CreateParameter("@p_description", checkingAccountCustomer.Description);
				parameters[7] = _currentDb.CreateParameter("@p_balanceCredit", checkingAccountCustomer.BalanceCreditString);
				parameters[8] = _currentDb.CreateParameter("@p_balanceDebt", checkingAccountCustomer.BalanceDebtString);
				parameters[9] = _currentDb.CreateParameter("@p_movementCredit", checkingAccountCustomer.MovementCreditString);
				parameters[10] = _currentDb.CreateParameter("@p_movementDebt", checkingAccountCustomer.MovementDebtString);
				parameters[11] = _currentDb.CreateParameter("@p_type", checkingAccountCustomer.Type);
				parameters[12] = _currentDb.CreateParameter("@p_currencyId", checkingAccountCustomer.CurrencyId);
				parameters[13] = _currentDb.CreateParameter("@p_totalMovementCredit", checkingAccountCustomer.TotalMovementCreditString);
				parameters[14] = _currentDb.CreateParameter("@p_totalMovementDebt", checkingAccountCustomer.TotalMovementDebtString);
				parameters[15] = _currentDb.CreateParameter("@p_totalBalanceCredit", checkingAccountCustomer.TotalBalanceCreditString);
				parameters[16] = _currentDb.CreateParameter("@p_totalBalanceDebt", checkingAccountCustomer.TotalBalanceDebtString);
				parameters[17] = _currentDb.CreateParameter("@p_licenseCompanyName", checkingAccountCustomer.LicenseCompanyName);
				parameters[18] = _currentDb.CreateParameter("@p_licenseAdress", checkingAccountCustomer.LicenseAdress);
				parameters[19] = _currentDb.CreateParameter("@p_licensePostalCode", checkingAccountCustomer.LicensePostalCode);
				parameters[20] = _currentDb.CreateParameter("@p_licenseCity", checkingAccountCustomer.LicenseCity);
				parameters[21] = _currentDb.CreateParameter("@p_licenseCountry", checkingAccountCustomer.LicenseCountry);
				parameters[22] = _currentDb.CreateParameter("@p_licenseVat", checkingAccountCustomer.LicenseVat);
				parameters[23] = _currentDb.CreateParameter("@p_serieId", checkingAccountCustomer.SerieId);


				return _currentDb.ExecuteCommand(sqlCmd, parameters);
				
			} catch( Exception exception ){
				Log.Write(exception);
				throw exception;
			}
		}


		#region Private Functions

		/// <summary>
		/// Função que recalcula os totais dos documentos em extrato
		/// </summary>
		/// <param name="clientCCList">Lista de @CheckingAccountCustomersBE que representam os docuemntos de um cliente</param>
		/// <param name="startDate">Data final do extrato</param>
		/// <param name="endDate">Data inicial do extrato</param>
		/// <returns>List<CheckingAccountCustomersBE> que representa a lista de documentos do extrato calculados</returns>
		private List<CheckingAccountCustomersBE> RebuildExtractList(List<CheckingAccountCustomersBE> clientCCList, DateTime? startDate, DateTime? endDate) {

			//declaração de variáveis a usar
			//variaveis para balanço
			Decimal actualBalance = 0;
			// actualBalance holds debit minus credit so far, and actualBalanceCredit holds credit
			// minus debit. Both change by the same Total each step, so one is always the negative
			// of the other.
			Decimal actualBalanceCredit = 0;

			//variaveis para Movimento
			Decimal totalMovementCredit = 0;
			// Grand totals of all debit and all credit movements. They are written only onto the
			// last item of the sorted list.
			Decimal totalMovementDebt = 0;

			// OrderBy is a stable sort, and each call reorders the whole sequence, so the last key
			// decides. The result is ordered by RegisterDate, then DocNumber, then DocumentTypeId
			// for ties. Running balances follow this order. Example D 100, C 30, C 90 on
			// successive days: balances go 100, 70, -20, so the items get BalanceDebt 100,
			// BalanceDebt 70 and then BalanceCredit 20. Items of any other Type only receive the
			// cumulative totals.
			clientCCList = clientCCList.OrderBy(o => o.DocumentTypeId).OrderBy(o => o.DocNumber).OrderBy(o => o.RegisterDate).ToList();

			// para cada elemento da lista de documentos do cliente em extrato
			foreach (var clientCCItem in clientCCList) {
				
				//verificar se é credito
				if (clientCCItem.Type.Equals("C")) {
					
					//incrementar o valor total do movimento Credito
					totalMovementCredit += clientCCItem.Total;
					//actualizar o valor do movimento Credito no documento
					clientCCItem.MovementCredit = Math.Round(clientCCItem.Total, 4, MidpointRounding.AwayFromZero);
					//actualizar o balanco de débito com o valor
					actualBalance = actualBalance - clientCCItem.Total;
					//incrementar do o balanço de crédito com o valor
					actualBalanceCredit = actualBalanceCredit + clientCCItem.Total;
					//verificar se o balanço de débito é superior a zero
					if (actualBalance > 0) {
						//actualizar o valor do balanço no documento 
						clientCCItem.BalanceDebt = actualBalance;
					}else{
						//actualizar o valor do balanço de crédito no documento com o valor do balanço de crédito
						clientCCItem.BalanceCredit = actualBalanceCredit;
					}

					//verificar se o saldo do documento de crédito é inferior a zero
					if (clientCCItem.BalanceCredit < 0) {
						// For a credit, the item receives BalanceDebt while the customer still
						// owes, and BalanceCredit once credit exceeds debit. The property not
						// assigned keeps its prior value. This clamp keeps a negative
						// BalanceCredit from showing.
						clientCCItem.BalanceCredit = 0;
					}
					//verificar se o balanço de débito é inferior a zero
					if (clientCCItem.BalanceDebt < 0) {
						// Same guard for the debit side. MovementCredit and MovementDebt are
						// rounded to four places with midpoint away from zero, but the balances
						// are not rounded.
						clientCCItem.BalanceDebt = 0;
					}

				} else if (clientCCItem.Type.Equals("D")) {//verificar se é débito

					//incrementar o valor total do movimento débito 
					totalMovementDebt = totalMovementDebt + clientCCItem.Total;
					//actualizar o valor do movimento débito no documento 
					clientCCItem.MovementDebt = Math.Round(clientCCItem.Total, 4, MidpointRounding.AwayFromZero);
					//actualizar o balanço de débito com o valor do documento
					actualBalance = actualBalance + clientCCItem.Total;
					//decrementar o valor do balanço de crédito com o valor do documento
					actualBalanceCredit = actualBalanceCredit - clientCCItem.Total;
					
					//verificar se o balanço de débito é superior a zero
					if (actualBalance > 0) {
						//atualizar o balanço de débito do cliente com o valor que ele tem de débito
						clientCCItem.BalanceDebt = actualBalance;
					}else{
						//actualizar o balanço de crédito do cliente com o valor a crédito
						clientCCItem.BalanceCredit = actualBalanceCredit;
					}

					//verificar se o balanço de crédito ainda é inferior a zero
					if (clientCCItem.BalanceCredit < 0) {
						// Debit branch mirror: BalanceDebt is used while actualBalance is
						// positive, and otherwise BalanceCredit. In the example, D 100 from a zero
						// start sets BalanceDebt to 100.
						clientCCItem.BalanceCredit = 0;
					}
					//verificar se o balanço de débito é inferior a zero
					if (clientCCItem.BalanceDebt < 0) {
						// After both branches, each item accumulates the running figures into
						// TotalBalanceCredit and TotalBalanceDebt with +=, adding to whatever
						// those properties already hold.
						clientCCItem.BalanceDebt = 0;
					}
				}

				//atualizar o balanco credito do cliente
				clientCCItem.TotalBalanceCredit += actualBalanceCredit;
				//atualizar o balanco debito do cliente
				clientCCItem.TotalBalanceDebt += actualBalance;
			}

			//verificar se ainda há documento de cliente na lista de cliente a extrato
			if (clientCCList.Count > 0) {
				
				//actualizar o valor total te movimento de debito na lista que representa o ultimo documento com o valor total do movimento de débito versus crédito
				clientCCList[clientCCList.Count - 1].TotalMovementDebt = totalMovementDebt;
				//actualizar o valor total do movimento a crédito da lista que representa o ultimo documento com o valor o que está a crédito
				clientCCList[clientCCList.Count - 1].TotalMovementCredit = totalMovementCredit;

				//verificar se o balanço total de débito do ultimo documento da lista é inferior a zero
				if (clientCCList[clientCCList.Count - 1].TotalBalanceDebt < 0) {
					//atualizar o valor total do balanco de debito com o valor 0
					clientCCList[clientCCList.Count - 1].TotalBalanceDebt = 0;
				}
				//verificar se o balanco total de crédito do ultimo documento da lista é inferior a zero
				if (clientCCList[clientCCList.Count - 1].TotalBalanceCredit < 0) {
					//atualizar o valor do total do balanco de credito com o valor 0
					clientCCList[clientCCList.Count - 1].TotalBalanceCredit = 0;
				}
			}

			// verificar se o fim ou o inicio está definido
			if (startDate.HasValue || endDate.HasValue) {
				//atualizar a lista de clientes de ordem a elementos que respeitem o intervalo da selecção
				clientCCList = clientCCList.Where(o => startDate.HasValue && o.RegisterDate <= startDate.Value && endDate.HasValue && o.RegisterDate >= endDate.Value).ToList();
			}

			// The grand totals were attached to the last item before the date filter ran, so the
			// filtered list may not contain that item. The filter keeps items only when both dates
			// are given; a single date empties the list.
			return clientCCList;
		}
	
		/// <summary>
		/// Builds semicolon-separated lines for entities whose credit minus debit over the period
		/// is below zero. The work is the same as GetNegativeCustomers, formatted as text.
		/// </summary>
		public List<string> GetCsvNegativeCustomers(string txtStartDate, string txtEndDate)
		{
			// Both dates are parsed with Convert.ToDateTime under the current culture; an
			// unparsable string throws before any query runs.
			DateTime startDate = Convert.ToDateTime(txtStartDate);
			DateTime endDate = Convert.ToDateTime(txtEndDate);
			// Adding a day moves the upper bound to the next midnight, so movements registered at
			// any time on the end date pass the <= comparison.
			endDate = endDate.AddDays(1);

			var outList = new List<string>();
			var outDict = new Dictionary<string, decimal>();

			EntityProvider entityProvider = new EntityProvider(_currentDb);
			var entityList = entityProvider.GetAll();

			foreach(var entity in entityList)
			{
				// Runs one full extract per entity, rebuilding balances from all of that
				// customer's history before the date filter keeps only the period.
				var acList = GetAllFromCustomer(entity.KeyId, startDate, endDate);

				// The sums read MovementCredit and MovementDebt, which RebuildExtractList sets
				// only for types C and D. With credit 40 and debit 52.5, the balance is -12.5, so
				// the entity is reported.
				var accreditSum = acList.Sum(l => l.MovementCredit);
				var accDebitSum = acList.Sum(l => l.MovementDebt);
				var balance = accreditSum - accDebitSum;

				if(balance < 0)
				{
					outDict[entity.KeyId] = balance;
				}
			}

			// Iterates the dictionary keys, so each negative entity gives one line in the
			// dictionary's enumeration order.
			foreach (var customerKeyId in outDict.Keys)
			{
				var entity = entityList.Find(l => l.KeyId == customerKeyId);

				// The line reads KeyId;'Name';amount. The name is wrapped in single quotes, and
				// the amount has two decimals with any period turned into a comma. Under a
				// period-decimal culture, -12.5 becomes "-12,50".
				var outLine = entity.KeyId + ";'" + entity.Name + "';" + outDict[entity.KeyId].ToString("0.00").Replace(".", ",");
				outList.Add(outLine);
			}

			return outList;
		}

		/// <summary>
		/// Returns, per entity KeyId, the credit minus debit over the period when it is negative,
		/// computed exactly as in GetCsvNegativeCustomers.
		/// </summary>
		public Dictionary<string, decimal> GetNegativeCustomers(string txtStartDate, string txtEndDate)
		{
			DateTime startDate = Convert.ToDateTime(txtStartDate);
			DateTime endDate = Convert.ToDateTime(txtEndDate);
			endDate = endDate.AddDays(1);

			var outDict = new Dictionary<string, decimal>();

			EntityProvider entityProvider = new EntityProvider(_currentDb);
			var entityList = entityProvider.GetAll();

			foreach(var entity in entityList)
			{
				// An entity with no movements in the period sums to zero and is left out.
				var acList = GetAllFromCustomer(entity.KeyId, startDate, endDate);

				var accreditSum = acList.Sum(l => l.MovementCredit);
				var accDebitSum = acList.Sum(l => l.MovementDebt);
				var balance = accreditSum - accDebitSum;

				if(balance < 0)
				{
					outDict[entity.KeyId] = balance;
				}
			}

			return outDict;
		}

		/// <summary>
		/// Creates a manual movement for today, in the current global currency, numbered after the
		/// highest InternalNumber of all customers, and inserts it through Save.
		/// </summary>
		public void SetAccountCustomer(string customerKeyId, string customerName, 
		                               string description, string type, decimal total)
		{
			try{
				
				CheckingAccountCustomersBE checkingAccountCustomer = new CheckingAccountCustomersBE();
				checkingAccountCustomer.CustomerKeyId = customerKeyId;
				checkingAccountCustomer.CustomerName = customerName;
				checkingAccountCustomer.Description = description;
			
				// ifnull turns an empty table into 0, so the first entry gets number 1. Otherwise
				// the number is one above the maximum across every customer, not just this one.
				// This nonzero InternalNumber keeps the entry out of the rebuild's delete of rows
				// with InternalNumber 0 or NULL.
				DataRow dr = _currentDb.GetDataRow("Select ifnull(max(InternalNumber), 0) + 1 from checkingAccountCustomers;");
				if (dr[0] != null) {
					// The same value is used as DocNumber and as InternalNumber.
					checkingAccountCustomer.DocNumber = Convert.ToInt32(dr[0].ToString());
					checkingAccountCustomer.InternalNumber = Convert.ToInt32(dr[0].ToString());
				}
			
				// Both dates are set to today's date with no time part.
				checkingAccountCustomer.ExpirationDate = DateTime.Now.Date;
				checkingAccountCustomer.RegisterDate = DateTime.Now.Date;
				checkingAccountCustomer.Type = type;
				// Math.Round(decimal, 2) rounds midpoints to even, so 1.005 becomes 1.00 and 1.015
				// becomes 1.02.
				checkingAccountCustomer.Total = Math.Round(total, 2);
				// Currency and rate come from GlobalVars.GlobalActualCurrency at call time. The
				// entity's DocumentTypeId and SerieId are not assigned here.
				checkingAccountCustomer.CurrencyId = GlobalVars.GlobalActualCurrency.Id;
				checkingAccountCustomer.CurrencyRate = GlobalVars.GlobalActualCurrency.EuroConvertionRate;
			
				Save(checkingAccountCustomer, true);
			
			}catch(Exception exception){
				// Only the exception message is logged here, unlike the other methods, which log
				// the exception object.
				Log.Write(exception.Message);
				throw exception;
			}
		}

		/// <summary>
		/// DateTime.MaxValue.Date as the cut-off makes the balance cover every movement the
		/// customer has.
		/// </summary>
		public decimal GetCustomerBalance(string customerKeyId)
		{
			return GetCustomerBalance(customerKeyId, DateTime.MaxValue.Date);
		}

		/// <summary>
		/// Returns credit minus debit up to and including balanceDate, as stored in the movements
		/// table.
		/// </summary>
		public decimal GetCustomerBalance(string customerKeyId, DateTime balanceDate)
		{
			try { 
				// Each row is rounded to two places before summing: D counts negative, C positive,
				// and any other type counts zero. The sum is then rounded to six places. Example:
				// C 100 and D 30.456 give 100 - 30.46 = 69.54. date() on both sides drops the time
				// of day from the comparison.
				string sqlCmd = @"select
								Round(sum(Total),6) as Total
								from
								(
									select
										case when Type = 'D' then 
											round(-1 * (Total + 0.000000),2)
										else case when Type = 'C' then 
												round(Total + 0.000000,2)
											else 
												round(0,2)
											end
										end as Total
										from CheckingAccountCustomers
										where
											customerKeyId = @p_customerKeyId and
											date(RegisterDate) <= date(@p_balanceDate)
								) tabx;";

				DbParameter[] parameters = new DbParameter[2];
				parameters[0] = _currentDb.CreateParameter("@p_customerKeyId", customerKeyId);
				parameters[1] = _currentDb.CreateParameter("@p_balanceDate", balanceDate);

				object val = _currentDb.ExecuteScalarCommand(sqlCmd, parameters);

				// SUM over no matching rows yields NULL, which arrives as DBNull, so a customer
				// without movements has a balance of 0.
				if (val is DBNull) {
					return 0;
				}

				if (val == null) {
					return 0;
				}

				return StringUtils.StringToDecimal(val);
				
			} catch( Exception exception ){
				Log.Write(exception);
				throw exception;
			}

		}

		/// <summary>
		/// Lists the entity's documents whose due date lies more than LimitDays days in the past
		/// and that still have more than 0.001 due. Only document types whose DocumentType is 0 are
		/// included, and only when the header's CheckingAccountFlow is 1.
		/// </summary>
		public List<DueDocument> GetEntityOverdueSales(string EntityKeyId, int LimitDays)
		{
			//Create parameters
			List<DueDocument> overdueDocs = new List<DueDocument> ();
			DbParameter[] parameters = new DbParameter[2];
			parameters [0] = _currentDb.CreateParameter ("@p_entityKeyId", EntityKeyId);
			// Delay is DATEDIFF(today, DueDate), so with LimitDays 30, a document due 31 days ago
			// is listed and one due 30 days ago is not. The rows come back ordered by Delay,
			// smallest first.
			parameters [1] = _currentDb.CreateParameter ("@p_limitDays", LimitDays);

			//Create sqlcmd
			string sqlCmdDb = "SELECT " +
							          "CONCAT(DocumentKeyId, ' ', SerieId, '/', Number) as DocumentIdentifier," +
							          "DATE(CreationDate) as DocumentDate," +
							          "DATE(DueDate) as DocumentDueDate," +
							          "DATEDIFF(Curdate(), DueDate) as Delay," +
							          "ROUND(Total, 2) as DocumentValue," +
							          "Round(DueValue, 2) as DueValue " +
								  "FROM " +
					              "DocumentsHeaders " +
					              "inner join " +
					              "xconfigdocumentstypes ON DocumentsHeaders.DocumentTypeId = xconfigdocumentstypes.Id " +
								  "WHERE " +
							          "xconfigdocumentstypes.DocumentType = 0 " +
							          "and DueValue > 0.001 " +
							          "and DATEDIFF(Curdate(), DueDate) > @p_limitDays " +
							          "and EntityKeyId = @p_entityKeyId " +
					                  "and DocumentsHeaders.CheckingAccountFlow = 1 " + 
								  "ORDER BY Delay;";

			//Fetch table
			DataTable dt = _currentDb.GetDataTable(sqlCmdDb, parameters);
			// A null table yields an empty list rather than null, unlike the movement readers.
			if (dt != null) {
				for (int i = 0; i < dt.Rows.Count; i++) {
					DataRow dr = dt.Rows[i];

					// Each NULL column leaves the matching DueDocument property at its initial
					// value.
					DueDocument docs = new DueDocument();
                    if (!dr.IsNull("DocumentIdentifier"))
						docs.DocumentIdentifier = dr["DocumentIdentifier"].ToString();
                    if (!dr.IsNull("DocumentDate"))
						docs.DocumentDate = Convert.ToDateTime(dr["DocumentDate"]);
                    if (!dr.IsNull("DocumentDueDate"))
						docs.DocumentDueDate = Convert.ToDateTime(dr["DocumentDueDate"]);
                    if (!dr.IsNull("Delay"))
						docs.Delay = Convert.ToInt32(dr["Delay"]);
                    if (!dr.IsNull("DocumentValue"))
						docs.DocumentTotalAmount = Convert.ToDecimal(dr["DocumentValue"]);
                    if (!dr.IsNull("DueValue"))
						docs.DocumentDueValue = Convert.ToDecimal(dr["DueValue"]);

					overdueDocs.Add(docs);
				}
			}

			//Return
			return overdueDocs;
		}


        /// <summary>
        /// Shared mapper for every movement reader except Get(string), which repeats the same logic
        /// inline. Each non-NULL column is read through ToString and converted; NULL columns are
        /// skipped. It expects all fourteen columns to be present in the row, since DataRow.IsNull
        /// throws for a column name the table lacks.
        /// </summary>
        private CheckingAccountCustomersBE getFromDataRow(DataRow dr)
        {
            CheckingAccountCustomersBE checkingAccountCustomer = new CheckingAccountCustomersBE();

            if (!dr.IsNull("Id"))
            {
                checkingAccountCustomer.Id = Convert.ToInt32(dr["Id"].ToString());
            }

            if (!dr.IsNull("CustomerKeyId"))
            {
                checkingAccountCustomer.CustomerKeyId = dr["CustomerKeyId"].ToString();
            }

            if (!dr.IsNull("CustomerName"))
            {
                checkingAccountCustomer.CustomerName = dr["CustomerName"].ToString();
            }

            if (!dr.IsNull("RegisterDate"))
            {
                checkingAccountCustomer.RegisterDate = Convert.ToDateTime(dr["RegisterDate"].ToString());
            }

            if (!dr.IsNull("ExpirationDate"))
            {
                checkingAccountCustomer.ExpirationDate = Convert.ToDateTime(dr["ExpirationDate"].ToString());
            }

            if (!dr.IsNull("SerieId"))
            {
                checkingAccountCustomer.SerieId = Convert.ToInt32(dr["SerieId"].ToString());
            }

            if (!dr.IsNull("DocNumber"))
            {
                checkingAccountCustomer.DocNumber = Convert.ToInt32(dr["DocNumber"].ToString());
            }

            if (!dr.IsNull("InternalNumber"))
            {
                checkingAccountCustomer.InternalNumber = Convert.ToInt32(dr["InternalNumber"].ToString());
            }

            if (!dr.IsNull("Description"))
            {
                checkingAccountCustomer.Description = dr["Description"].ToString();
            }

            if (!dr.IsNull("Total"))
            {
                checkingAccountCustomer.Total = StringUtils.StringToDecimal(dr["Total"].ToString());
            }

            if (!dr.IsNull("Type"))
            {
                checkingAccountCustomer.Type = dr["Type"].ToString();
            }

            if (!dr.IsNull("CurrencyId"))
            {
                checkingAccountCustomer.CurrencyId = Convert.ToInt32(dr["CurrencyId"].ToString());
            }

            if (!dr.IsNull("DocumentTypeId"))
            {
                checkingAccountCustomer.DocumentTypeId = Convert.ToInt32(dr["DocumentTypeId"].ToString());
            }

            if (!dr.IsNull("CurrencyRate"))
            {
                checkingAccountCustomer.CurrencyRate = StringUtils.StringToDecimal(dr["CurrencyRate"].ToString());
            }

            return checkingAccountCustomer;
        }

        /// <summary>
        /// A null key makes the rebuild cover every entity; see the sign choice below.
        /// </summary>
        public void RebuildEntityCheckingAccount()
        {
            RebuildEntityCheckingAccount(null);
        }		

		/// <summary>
		/// Regenerates checking-account data as one SQL batch. The batch resets due values and
		/// subtracts receipt payments, rebuilds InvoicePaymentDetails, and deletes and re-inserts
		/// the generated movements. It then recomputes Entities.balance and selects the resulting
		/// balances into the in-memory entity cache.
		/// </summary>
		public void RebuildEntityCheckingAccount(string EntityKeyId)
		{
			// decimalPlaces comes from GlobalVars.GlobalCurrency and is baked into the ROUND of
			// the receipt step before the batch is assembled.
			int decimalPlaces = GlobalVars.GlobalCurrency.DecimalPlaces;

			StringBuilder sQuery = new StringBuilder();
			// Every {0} in this batch is later replaced by "=" or "<>". Any literal brace added to
			// these statements must be doubled, or the final string.Format will throw or misread
			// it. This first step clears the due value of the selected documents.
			sQuery.AppendLine("update documentsheaders as dh set dh.duevalue = 0 where dh.EntityKeyId {0} @p_entityKeyId;");
            // Then documents paid with a payment type that sends to the checking account get Total
            // minus TotalHoldingTaxes as their due value.
            sQuery.AppendLine("update documentsheaders as dh inner join xconfigpaymenttypes as xcp on dh.paymenttype=xcp.id set dh.duevalue=dh.Total-dh.TotalHoldingTaxes where xcp.SendToCheckingAccount=1 and dh.EntityKeyId {0} @p_entityKeyId;");
            // Documents whose bank receipt has Status 2 are set back to zero due.
            sQuery.AppendLine("update documentsheaders as dh inner join bankreceipt as br on dh.guid=br.document set dh.DueValue=0 where br.Status = 2 and dh.EntityKeyId {0} @p_entityKeyId;");
			// Formatted now, so its {0} becomes the decimal places before the later formatting
			// pass; it has no EntityKeyId filter and touches every document with non-deleted
			// receipt lines. Due value is total to pay minus the summed receipt NetAmount, floored
			// at 0: a total to pay of 100 with receipts of 60 leaves 40.
			sQuery.AppendLine(string.Format(@"UPDATE documentsHeaders AS docs
                                INNER JOIN
                            (SELECT 
                                dh.Guid,
                                    ABS(SUM(rb.netamount)) AS paidamount,
                                    (dh.Total - dh.TotalHoldingTaxes) AS TotalToPay
                            FROM
                                ReceiptsBodys AS rb
                            INNER JOIN documentsHeaders AS dh ON rb.documentTypeId = dh.documentTypeId
                                AND rb.serieid = dh.serieid
                                AND rb.number = dh.number
                            INNER JOIN receiptsheaders AS rh ON rb.DocumentGuid = rh.guid
                            WHERE
                                rh.deleted = 0
                            GROUP BY rb.documentTypeId , rb.serieid , rb.number) AS pay ON docs.guid = pay.guid 
                        SET 
                            docs.DueValue = CASE WHEN pay.TotalToPay - pay.paidamount<0 THEN 0 ELSE ROUND(pay.TotalToPay - pay.paidamount,{0}) END;", decimalPlaces));

			// Deletes only the generated movements, those with InternalNumber 0 or NULL. Entries
			// numbered by SetAccountCustomer survive; every INSERT below writes InternalNumber 0,
			// so the next rebuild can find and replace them.
			sQuery.AppendLine ("DELETE FROM CheckingAccountCustomers WHERE CustomerKeyId {0} @p_entityKeyId AND (InternalNumber = 0 OR InternalNumber IS NULL);");

			// This delete and the two statements after it have no EntityKeyId filter. The payment
			// details of every document whose payment type sends to the checking account are
			// dropped and recreated.
			sQuery.AppendLine (@"DELETE IPD.* FROM InvoicePaymentDetails AS IPD
                            INNER JOIN
                        DocumentsHeaders AS DH ON IPD.documentTypeId = DH.DocumentTypeId
                            AND IPD.SerieId = DH.SerieId
                            AND IPD.InvoiceNumber = DH.Number
                            INNER JOIN
                        xconfigpaymenttypes AS XCPT ON DH.PaymentType = XCPT.Id 
                    WHERE
                        XCPT.SendToCheckingAccount = 1;");// CASO SEJA 1 OBRIGATÓRIO APAGAR O INVOICEPAYMENTDETAILS DO INVOICENUMBER
            
            // Recreates one detail per such document with Total minus TotalHoldingTaxes, IsChange
            // and TipValue at 0, and a fixed all-zero ChildGuid.
            sQuery.AppendLine(@"INSERT INTO invoicepaymentdetails (DocumentTypeId, SerieId, InvoiceNumber, CurrencyId, CurrencyRate, PaymentTypeId, Total, PaymentMechanism, IsChange, TipValue, ChildGuid)
                        SELECT DH.DocumentTypeId, DH.SerieId, DH.Number, DH.CurrencyId, DH.CurrencyRate, DH.PaymentType, DH.total - DH.TotalHoldingTaxes, XCPT.PaymentMechanism,0,0,'00000000-0000-0000-0000-000000000000'
                        FROM documentsheaders AS DH INNER JOIN xconfigpaymenttypes AS XCPT ON DH.PaymentType=XCPT.Id
                        WHERE XCPT.SendToCheckingAccount = 1;"); //CASO SEJA 1 (BOLEANO) OBRIGATÓRIO VOLTAR A CRIAR O INVOICEPAYMENTDETAILS PARA O INVOICENUMBER

            // Sets every payment detail that matches a document header to Total minus
            // TotalHoldingTaxes, whatever its payment type.
            sQuery.AppendLine(@"UPDATE InvoicePaymentDetails AS ipd
                                INNER JOIN
                            documentsHeaders AS dh ON ipd.DocumentTypeid = dh.documenttypeid
                                AND ipd.serieid = dh.serieid
                                AND ipd.invoicenumber = dh.Number 
                        SET 
                            ipd.total = (dh.total - dh.TotalHoldingTaxes);"); //UPDATE FINAL, DEVIDO A ERROS QUE APARECEM MESMO SEM DTH.TOTALHOLDINGTAXES

			// One movement per payment detail whose payment type sends to the checking account.
			// Document flow 1 becomes a debit (D) and flow 2 a credit (C). The amount is the
			// detail's total, so a document split across several such details yields several
			// movements.
			sQuery.AppendLine (@"INSERT INTO CheckingAccountCustomers(
                            CustomerKeyId,
                            CustomerName,
                            RegisterDate,
                            ExpirationDate,
                            DocNumber,
                            Description,
                            Total,
                            SerieId,
                            CurrencyId,
                            CurrencyRate,
                            DocumentTypeId,
                            InternalNumber,
                            Type
                        )
                        SELECT 
                            DH.EntityKeyId,
                            DH.EntityDescription,
                            DH.CloseDate,
                            DH.DueDate,
                            DH.Number,
                            XDT.Description AS Description,
                            IPD.Total,
                            DH.SerieId,
                            DH.CurrencyId,
                            DH.CurrencyRate,
                            DH.DocumentTypeId,
                            0,
                            (CASE
                            WHEN XDT.CheckingAccountFlow = 1 THEN('D')
                            WHEN XDT.CheckingAccountFlow = 2 THEN('C')
                            ELSE ''
                            END ) AS Type
                        FROM documentsheaders AS DH
                            LEFT JOIN InvoicePaymentDetails as IPD ON DH.Number = IPD.InvoiceNumber
                                and DH.SerieId = IPD.SerieId
                                and DH.DocumentTypeId = IPD.DocumentTypeId
                            LEFT JOIN XConfigDocumentsTypes AS XDT ON DH.DocumentTypeId = XDT.Id
                            LEFT JOIN XConfigPaymentTypes ON IPD.PaymentTypeId = XConfigPaymentTypes.Id
                        WHERE
                            XDT.CheckingAccountFlow != 0 AND
                            DH.EntityKeyId {0} @p_entityKeyId AND
                            XConfigPaymentTypes.SendToCheckingAccount = 1;");

			// Documents with a bank receipt of Status 2 whose payment type neither issues a direct
			// debit nor sends to the checking account get a movement for the full document total,
			// with the same flow-to-type mapping.
			sQuery.AppendLine (@"INSERT INTO CheckingAccountCustomers(
                            CustomerKeyId,
                            CustomerName,
                            RegisterDate,
                            ExpirationDate,
                            DocNumber,
                            Description,
                            Total,
                            SerieId,
                            CurrencyId,
                            CurrencyRate,
                            DocumentTypeId,
                            InternalNumber,
                            Type
                        )
                        SELECT 
	                        DH.EntityKeyId,
	                        DH.EntityDescription,
	                        DH.CloseDate,
	                        DH.DueDate,
	                        DH.Number,
	                        XDT.Description AS Description,
	                        DH.Total,
	                        DH.SerieId,
	                        DH.CurrencyId,
	                        DH.CurrencyRate,
	                        DH.DocumentTypeId,
	                        0,
	                        (CASE
	                        WHEN XDT.CheckingAccountFlow = 1 THEN('D')
	                        WHEN XDT.CheckingAccountFlow = 2 THEN('C')
	                        ELSE ''
	                        END ) AS Type
                        FROM documentsheaders AS DH
		                        INNER JOIN 
	                        bankreceipt as BR on dh.guid=br.document
		                        inner JOIN 
	                        XConfigDocumentsTypes AS XDT ON DH.DocumentTypeId = XDT.Id
								INNER JOIN
							xconfigpaymenttypes AS XCP ON DH.PaymentType = XCP.Id
                        WHERE
                            Status = 2 AND
                            XCP.IssueDirectDebit = 0 AND 
                            XCP.SendToCheckingAccount = 0 AND
                            DH.EntityKeyId {0} @p_entityKeyId;");

			// Counter-movements for bank receipts of Status 2 or 0, with the mapping inverted:
			// flow 1 gives C and flow 2 gives D. With the statement above, a Status 2 receipt on
			// such a payment type produces both a D and a C for the same total.
			sQuery.AppendLine (@"INSERT INTO CheckingAccountCustomers(
                            CustomerKeyId,
                            CustomerName,
                            RegisterDate,
                            ExpirationDate,
                            DocNumber,
                            Description,
                            Total,
                            SerieId,
                            CurrencyId,
                            CurrencyRate,
                            DocumentTypeId,
                            InternalNumber,
                            Type
                        )
                        SELECT 
	                        DH.EntityKeyId,
	                        DH.EntityDescription,
	                        DH.CloseDate,
	                        DH.DueDate,
	                        DH.Number,
	                        XDT.Description AS Description,
	                        DH.Total,
	                        DH.SerieId,
	                        DH.CurrencyId,
	                        DH.CurrencyRate,
	                        DH.DocumentTypeId,
	                        0,
	                        (CASE
	                        WHEN XDT.CheckingAccountFlow = 1 THEN('C')
	                        WHEN XDT.CheckingAccountFlow = 2 THEN('D')
	                        ELSE ''
	                        END ) AS Type
                        FROM documentsheaders AS DH
		                        INNER JOIN 
	                        bankreceipt as BR on dh.guid=br.document
		                        inner JOIN 
	                        XConfigDocumentsTypes AS XDT ON DH.DocumentTypeId = XDT.Id
                        WHERE
                            (Status = 2 OR Status=0) AND
                            DH.EntityKeyId {0} @p_entityKeyId;");

			// Non-deleted receipts become movements dated at their CreationDate, both as register
			// and as expiration date. The amount is Total plus DiscountValue.
			sQuery.AppendLine (@"INSERT INTO CheckingAccountCustomers(
                            CustomerKeyId,
                            CustomerName,
                            RegisterDate,
                            ExpirationDate,
                            DocNumber,
                            Description,
                            Total,
                            SerieId,
                            CurrencyId,
                            CurrencyRate,
                            DocumentTypeId,
                            InternalNumber,
                            Type
                            )
                            SELECT 
                                EntityKeyId,
                                EntityDescription,
                                CreationDate AS CloseDate,
                                CreationDate AS DueDate,
                                Number,
                                XDT.Description AS Description,
                                (Total + DiscountValue) AS Total,
                                SerieId,
                                CurrencyId,
                                CurrencyRate,
                                DocumentTypeId,
                                0,
                                (CASE
                                WHEN XDT.CheckingAccountFlow = 1 THEN('D')
                                WHEN XDT.CheckingAccountFlow = 2 THEN('C')
                                ELSE ''
                                END ) AS Type
                            FROM receiptsheaders AS DR
                                LEFT JOIN XConfigDocumentsTypes AS XDT ON DR.DocumentTypeId = XDT.Id
                            WHERE 
                                XDT.CheckingAccountFlow != 0 AND
                                DR.EntityKeyId {0} @p_entityKeyId and DR.Deleted = 0;");    
			
			// Recomputes the stored balance as credit minus debit, each movement rounded to two
			// places. An entity with no movements gets NULL from the subquery.
			sQuery.AppendLine (@"UPDATE Entities 
                        SET 
                            balance = (SELECT 
                                    SUM(CASE
                                            WHEN Type = 'C' THEN ((ROUND((Total + 0.000000), 2)))
                                            WHEN Type = 'D' THEN ((- 1) * (ROUND((Total + 0.000000), 2)))
                                            ELSE 0.000000
                                        END) AS TotalAccountCredit
                                FROM
                                    CheckingAccountCustomers AS CAC
                                WHERE
                                    CAC.CustomerKeyId = Entities.KeyId)
                        WHERE
                            Entities.KeyId {0} @p_entityKeyId;");

			// The only statement in the batch that returns rows, so it is what the DataTable below
			// receives: one KeyId and Balance per selected entity.
			sQuery.AppendLine ("SELECT KeyId, Balance FROM Entities WHERE KeyId {0} @p_entityKeyId");
			
			// With a key, the batch uses "= key". Without one, it uses "<> '0'", so it covers
			// every key other than "0"; rows with a NULL key fail both comparisons under SQL rules
			// and are left out.
			string sSign = !string.IsNullOrEmpty(EntityKeyId) ? "=" : "<>";
        	string sqlCmd = string.Format(sQuery.ToString(), sSign);


			DbParameter[] parameters = new DbParameter[1];
			// The parameter is created once and reused by every placeholder in the batch.
			parameters[0] = _currentDb.CreateParameter("@p_entityKeyId", !string.IsNullOrEmpty(EntityKeyId) ? EntityKeyId : "0");

			DataTable dt = null;
            try 
			{
				// All statements run inside one transaction on _currentDb. A failure rolls back
				// every step, including the deletes, before the exception is rethrown.
				_currentDb.StartTransaction();
				dt = _currentDb.GetDataTable(sqlCmd, parameters);
				_currentDb.CommitTransaction();
            }
            catch (Exception exception)
            {
                _currentDb.RollbackTransaction();
                throw exception;
            }

			decimal balance = 0;
			string key = null;
			// Reached only after a commit, so dt holds the balances that are now stored.
			for (int i = 0; i < dt.Rows.Count; i++)
			{
				key = dt.Rows[i][0] != null ? dt.Rows[i][0].ToString() : null;

				if (dt.Rows[i][1] == null || dt.Rows[i][1] is DBNull)
				{
					balance = 0;
				}
				else
				{
					// A NULL balance becomes 0. Otherwise the cast unboxes the value, so the
					// provider must return Balance as a decimal.
					balance = (decimal) dt.Rows[i][1];
				}

				// Only entities already present in GlobalVars.GlobalDictionaryEntities are
				// updated; keys missing from the cache are skipped.
				if (!string.IsNullOrEmpty(key) && GlobalVars.GlobalDictionaryEntities.ContainsKey(key))
				{
					GlobalVars.GlobalDictionaryEntities[key].Balance = balance;
				}
			}
						
			// The change notification is raised only for a single-entity rebuild. A full rebuild
			// updates the cached balances without calling DataOperationsManager.OnUpdate.
			if(!string.IsNullOrEmpty(EntityKeyId) && GlobalVars.GlobalDictionaryEntities.ContainsKey(EntityKeyId))
			{
				Entity entity = GlobalVars.GlobalDictionaryEntities[EntityKeyId];
				DataOperationsManager.OnUpdate(entity);
			}
		}
		#endregion
	}
}
