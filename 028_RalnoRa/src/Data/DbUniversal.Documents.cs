/*
 * Routes document, stock, item and customer data calls to one of two backend objects, _mySql or
 * _sqlite, chosen by the shared _dbType field each time a method runs. Each public method here is
 * a switch on that field. The MYSQL and SQLITE cases pass the arguments on and return the
 * backend's result. The SQLSERVER, POSTGRES and ORACLE cases throw NotImplementedException, and
 * any other value throws an Exception saying the class is not initialized. Four criteria- and
 * inventory-based queries work only on MySQL, and one header query filters SQLite results in
 * memory to accept the same arguments as MySQL.
 */
using System.Collections.Generic;
using RalnoRa.Entities;
using System.Data;
using System;
using RalnoRa.Entities.SAFT;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
	public partial class DbUniversal
	{
		/// <summary>
		/// Returns the ItemBE that the active backend builds for the given barcode. Nothing here
		/// checks the barcode, so an empty or null value reaches the backend as is.
		/// </summary>
		public ItemBE GetAlternativeBarcodes(string barcode)
		{
			try
			{
				// _dbType is read afresh on every call. The matching case decides which backend
				// object gets the call, and that backend's result is returned without change.
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return this._mySql.GetAlternativeBarcodes(barcode);
					case DbTypes.SQLITE:
						return this._sqlite.GetAlternativeBarcodes(barcode);
					case DbTypes.SQLSERVER:
						// SQL Server, PostgreSQL and Oracle are named in DbTypes, but each of
						// these three cases throws NotImplementedException. Only MySQL and SQLite
						// can serve a call, and the same holds in every method of this class.
						throw new NotImplementedException();
					case DbTypes.POSTGRES:
						throw new NotImplementedException();
					case DbTypes.ORACLE:
						throw new NotImplementedException();
					default:
						// Reached when _dbType holds none of the five listed values. The message
						// reports the class as not initialized, so _dbType must hold MYSQL or
						// SQLITE before any method here returns a result.
						throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception ex)
			{
				// Every exception from the try block is thrown on to the caller, including the
				// ones the switch raises itself. Nothing is logged or swallowed, and the same
				// catch closes every method in this class.
				throw ex;
			}
		}

		/// <summary>
		/// Returns the backend's suggested key id as a string. The call takes no arguments, so the
		/// backend works out the key from its own stored data alone.
		/// </summary>
		public string GetNewSugestedKeyIdGenericItem()
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return this._mySql.GetNewSugestedKeyIdGenericItem();
					case DbTypes.SQLITE:
						return this._sqlite.GetNewSugestedKeyIdGenericItem();
					case DbTypes.SQLSERVER:
						throw new NotImplementedException();
					case DbTypes.POSTGRES:
						throw new NotImplementedException();
					case DbTypes.ORACLE:
						throw new NotImplementedException();
					default:
						throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Returns the list of Stock entries from the backend for warehouse WarehouseId up to
		/// endDate. Both values pass through unchanged, so the backend query decides how the date
		/// cut-off and the warehouse id are matched.
		/// </summary>
		public List<Stock> GetAllItemsStock(DateTime endDate, int WarehouseId)
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return this._mySql.GetAllItemsStock(endDate, WarehouseId);
					case DbTypes.SQLITE:
						return this._sqlite.GetAllItemsStock(endDate, WarehouseId);
					case DbTypes.SQLSERVER:
						throw new NotImplementedException();
					case DbTypes.POSTGRES:
						throw new NotImplementedException();
					case DbTypes.ORACLE:
						throw new NotImplementedException();
					default:
						throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Applies a StockActivateOption through the backend and returns nothing. A caller learns
		/// of a failure only through an exception.
		/// </summary>
		public void ActivateStockControl(StockActivateOption option)
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						this._mySql.ActivateStockControl(option);
						// Void calls end their case with break instead of return. Leaving the
						// switch reaches the end of the try, and the method returns normally.
						break;
					case DbTypes.SQLITE:
						this._sqlite.ActivateStockControl(option);
						break;
					case DbTypes.SQLSERVER:
						throw new NotImplementedException();
					case DbTypes.POSTGRES:
						throw new NotImplementedException();
					case DbTypes.ORACLE:
						throw new NotImplementedException();
					default:
						throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		//BD do Documento cabecalho

		//insert
		public int DocumentHeaderInsert(DocumentHeaderBE documentHeader, string dataTable)
		{
			// Inserts the header into the table named by dataTable and returns the backend's int.
			// The table name is a parameter, so the same header type can be written to whichever
			// table the caller names.
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return this._mySql.DocumentHeaderInsert(documentHeader, dataTable);
					case DbTypes.SQLITE:
						return this._sqlite.DocumentHeaderInsert(documentHeader, dataTable);
					case DbTypes.SQLSERVER:
						throw new NotImplementedException();
					case DbTypes.POSTGRES:
						throw new NotImplementedException();
					case DbTypes.ORACLE:
						throw new NotImplementedException();
					default:
						throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		//update
		public int DocumentHeaderUpdate(DocumentHeaderBE documentHeader, string dataTable)
		{
			// Updates a stored header in dataTable. The int result comes straight from the backend
			// and is not checked here, so the caller must interpret it.
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return this._mySql.DocumentHeaderUpdate(documentHeader, dataTable);
					case DbTypes.SQLITE:
						return this._sqlite.DocumentHeaderUpdate(documentHeader, dataTable);
					case DbTypes.SQLSERVER:
						throw new NotImplementedException();
					case DbTypes.POSTGRES:
						throw new NotImplementedException();
					case DbTypes.ORACLE:
						throw new NotImplementedException();
					default:
						throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// A separate backend call from DocumentHeaderUpdate, with the same header and table
		/// arguments. It returns the backend's int unchecked.
		/// </summary>
		public int DocumentHeaderUpdateNumberCopies(DocumentHeaderBE documentHeader, string dataTable)
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return this._mySql.DocumentHeaderUpdateNumberCopies(documentHeader, dataTable);
					case DbTypes.SQLITE:
						return this._sqlite.DocumentHeaderUpdateNumberCopies(documentHeader, dataTable);
					case DbTypes.SQLSERVER:
						throw new NotImplementedException();
					case DbTypes.POSTGRES:
						throw new NotImplementedException();
					case DbTypes.ORACLE:
						throw new NotImplementedException();
					default:
						throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		//delete
		public int DocumentHeaderDelete(DocumentHeaderBE documentHeader, string dataTable)
		{
			// Deletes by a DocumentHeaderBE, not by an id, so the backend picks which of its
			// fields identify the row. The int result is returned as the backend gives it.
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return this._mySql.DocumentHeaderDelete(documentHeader, dataTable);
					case DbTypes.SQLITE:
						return this._sqlite.DocumentHeaderDelete(documentHeader, dataTable);
					case DbTypes.SQLSERVER:
						throw new NotImplementedException();
					case DbTypes.POSTGRES:
						throw new NotImplementedException();
					case DbTypes.ORACLE:
						throw new NotImplementedException();
					default:
						throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		//select by id
		public DocumentHeaderBE DocumentHeaderSelect(int documentHeaderId, string dataTable)
		{
			// First of three DocumentHeaderSelect overloads. C# binds an int argument here, and
			// the id goes to the backend together with the table name.
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return this._mySql.DocumentHeaderSelect(documentHeaderId, dataTable);
					case DbTypes.SQLITE:
						return this._sqlite.DocumentHeaderSelect(documentHeaderId, dataTable);
					case DbTypes.SQLSERVER:
						throw new NotImplementedException();
					case DbTypes.POSTGRES:
						throw new NotImplementedException();
					case DbTypes.ORACLE:
						throw new NotImplementedException();
					default:
						throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// The same lookup keyed by a Guid. The parameter types differ, so a Guid argument always
		/// binds here and never to the int id overload.
		/// </summary>
		public DocumentHeaderBE DocumentHeaderSelect(Guid documentGuid, string dataTable)
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return this._mySql.DocumentHeaderSelect(documentGuid, dataTable);
					case DbTypes.SQLITE:
						return this._sqlite.DocumentHeaderSelect(documentGuid, dataTable);
					case DbTypes.SQLSERVER:
						throw new NotImplementedException();
					case DbTypes.POSTGRES:
						throw new NotImplementedException();
					case DbTypes.ORACLE:
						throw new NotImplementedException();
					default:
						throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Looks up a header by number, serie and document type. For example, number 15, serie 2
		/// and type 4 asks for the header with those three values in dataTable. The order here is
		/// number first, while DocumentAlreadyExistsInDatabase takes the type first and the number
		/// last. All three are int, so swapping them still compiles.
		/// </summary>
		public DocumentHeaderBE DocumentHeaderSelect(int number, int serieId, int documenttypeId, string dataTable)
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return this._mySql.DocumentHeaderSelect(number, serieId, documenttypeId, dataTable);
					case DbTypes.SQLITE:
						return this._sqlite.DocumentHeaderSelect(number, serieId, documenttypeId, dataTable);
					case DbTypes.SQLSERVER:
						throw new NotImplementedException();
					case DbTypes.POSTGRES:
						throw new NotImplementedException();
					case DbTypes.ORACLE:
						throw new NotImplementedException();
					default:
						throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Returns every header in dataTable as the backend builds them, with no filter applied
		/// here.
		/// </summary>
		public List<DocumentHeaderBE> GetAllDocumentHeader(string dataTable)
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return this._mySql.GetAllDocumentHeader(dataTable);
					case DbTypes.SQLITE:
						return this._sqlite.GetAllDocumentHeader(dataTable);
					case DbTypes.SQLSERVER:
						throw new NotImplementedException();
					case DbTypes.POSTGRES:
						throw new NotImplementedException();
					case DbTypes.ORACLE:
						throw new NotImplementedException();
					default:
						throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}


		/// <summary>
		/// The MySQL path filters in its query. The SQLite path calls the three-argument overload
		/// with filterDate set to true and keeps the headers that match documentTypeId, serieId and
		/// entityKeyId, each left out as in MySQL (0 or less, or an empty key, means any).
		/// </summary>
		public List<DocumentHeaderBE> GetAllHeaders(DateTime initialDate, DateTime finalDate, int documentTypeId, int serieId, string entityKeyId)
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return this._mySql.GetAllHeaders(initialDate,finalDate, documentTypeId, serieId, entityKeyId);
					case DbTypes.SQLITE:
						// Example: documentTypeId 0, serieId 3 and entityKeyId "C1" keep headers
						// with SerieId 3 and EntityKeyId "C1" of any document type. The
						// null-conditional call yields null instead of throwing when the backend
						// returns no list, so SQLite callers must allow for null.
						return this._sqlite.GetAllHeaders(initialDate, finalDate, true)?.FindAll(h => (documentTypeId <= 0 || h.DocumentTypeId == documentTypeId) && (serieId <= 0 || h.SerieId == serieId) && (string.IsNullOrEmpty(entityKeyId) || h.EntityKeyId == entityKeyId));
					case DbTypes.SQLSERVER:
						throw new NotImplementedException();
					case DbTypes.POSTGRES:
						throw new NotImplementedException();
					case DbTypes.ORACLE:
						throw new NotImplementedException();
					default:
						throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Passes filterDate to either backend unchanged, so the backend decides what false does
		/// with initialDate and finalDate. The SQLite branch of the five-argument overload above
		/// always sends true.
		/// </summary>
		public List<DocumentHeaderBE> GetAllHeaders(DateTime initialDate, DateTime finalDate, bool filterDate)
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return this._mySql.GetAllHeaders(initialDate, finalDate, filterDate);
					case DbTypes.SQLITE:
						return this._sqlite.GetAllHeaders(initialDate, finalDate, filterDate);
					case DbTypes.SQLSERVER:
						throw new NotImplementedException();
					case DbTypes.POSTGRES:
						throw new NotImplementedException();
					case DbTypes.ORACLE:
						throw new NotImplementedException();
					default:
						throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Only MySQL serves this overload. SQLite throws here, as it does in GetAllHeaderIds,
		/// GetDocumentIdentifiers and GetInventoryCountHeaders.
		/// </summary>
		public List<DocumentHeaderBE> GetAllHeaders(DocumentSelectionCriteria criteria, bool LoadFullData = false)
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return this._mySql.GetAllHeaders(criteria);
					case DbTypes.SQLITE:
						throw new NotImplementedException();
					case DbTypes.SQLSERVER:
						throw new NotImplementedException();
					case DbTypes.POSTGRES:
						throw new NotImplementedException();
					case DbTypes.ORACLE:
						throw new NotImplementedException();
					default:
						throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Returns the int ids of headers matching criteria, from MySQL only. On SQLite it throws
		/// NotImplementedException, unlike the date-based GetAllHeaders overloads.
		/// </summary>
		public List<int> GetAllHeaderIds(DocumentSelectionCriteria criteria)
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return this._mySql.GetAllHeaderIds(criteria);
					case DbTypes.SQLITE:
						throw new NotImplementedException();
					case DbTypes.SQLSERVER:
						throw new NotImplementedException();
					case DbTypes.POSTGRES:
						throw new NotImplementedException();
					case DbTypes.ORACLE:
						throw new NotImplementedException();
					default:
						throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}


		/// <summary>
		/// Gives a list of DocumentIdentifier for criteria, from MySQL only. On SQLite, the
		/// date-based GetAllHeaders overloads are the header queries that work.
		/// </summary>
		public List<DocumentIdentifier> GetDocumentIdentifiers(DocumentSelectionCriteria criteria)
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return this._mySql.GetDocumentIdentifiers(criteria);
					case DbTypes.SQLITE:
						throw new NotImplementedException();
					case DbTypes.SQLSERVER:
						throw new NotImplementedException();
					case DbTypes.POSTGRES:
						throw new NotImplementedException();
					case DbTypes.ORACLE:
						throw new NotImplementedException();
					default:
						throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Takes no arguments, so the backend alone decides which headers are returned. Works on
		/// MySQL only.
		/// </summary>
		public List<DocumentHeaderBE> GetInventoryCountHeaders()
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return this._mySql.GetInventoryCountHeaders();
					case DbTypes.SQLITE:
						throw new NotImplementedException();
					case DbTypes.SQLSERVER:
						throw new NotImplementedException();
					case DbTypes.POSTGRES:
						throw new NotImplementedException();
					case DbTypes.ORACLE:
						throw new NotImplementedException();
					default:
						throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Returns headers of tableName chosen using xconf. Here xconf is passed by value, unlike
		/// in ENVIA, so the backend cannot reassign the caller's variable.
		/// </summary>
		public List<DocumentHeaderBE> GetDayDocumentHeader(string tableName, XConfigBE xconf)
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return this._mySql.GetDayDocumentHeader(tableName, xconf);
					case DbTypes.SQLITE:
						return this._sqlite.GetDayDocumentHeader(tableName, xconf);
					case DbTypes.SQLSERVER:
						throw new NotImplementedException();
					case DbTypes.POSTGRES:
						throw new NotImplementedException();
					case DbTypes.ORACLE:
						throw new NotImplementedException();
					default:
						throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Returns headers of tableName for boardNumber. The int is forwarded unchanged, so zero or
		/// negative values are not rejected here.
		/// </summary>
		public List<DocumentHeaderBE> GetAllDayDocumentHeader(string tableName, int boardNumber)
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return this._mySql.GetAllDayDocumentHeader(tableName, boardNumber);
					case DbTypes.SQLITE:
						return this._sqlite.GetAllDayDocumentHeader(tableName, boardNumber);
					case DbTypes.SQLSERVER:
						throw new NotImplementedException();
					case DbTypes.POSTGRES:
						throw new NotImplementedException();
					case DbTypes.ORACLE:
						throw new NotImplementedException();
					default:
						throw new Exception("DbUniversal not Initialized");
				}
			}

			catch (Exception ex)
			{
				throw ex;
			}
		}


		/// <summary>
		/// Reports whether a document with this type, serie and number is already stored in
		/// tableName. A backend failure arrives as an exception, not as false.
		/// </summary>
		public bool DocumentAlreadyExistsInDatabase(int documentTypeId, int serieId, int number, string tableName)
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return this._mySql.DocumentAlreadyExistsInDatabase(documentTypeId, serieId, number, tableName);
					case DbTypes.SQLITE:
						return this._sqlite.DocumentAlreadyExistsInDatabase(documentTypeId, serieId, number, tableName);
					case DbTypes.SQLSERVER:
						throw new NotImplementedException();
					case DbTypes.POSTGRES:
						throw new NotImplementedException();
					case DbTypes.ORACLE:
						throw new NotImplementedException();
					default:
						throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		//BD do Documento Body

		//insert
		public int DocumentBodyInsert(DocumentBodyBE documentBody, string dataTable)
		{
			// Writes one body line into dataTable and returns the backend's int. Body lines have
			// their own insert, update, delete and select methods, separate from the header ones
			// above.
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return this._mySql.DocumentBodyInsert(documentBody, dataTable);
					case DbTypes.SQLITE:
						return this._sqlite.DocumentBodyInsert(documentBody, dataTable);
					case DbTypes.SQLSERVER:
						throw new NotImplementedException();
					case DbTypes.POSTGRES:
						throw new NotImplementedException();
					case DbTypes.ORACLE:
						throw new NotImplementedException();
					default:
						throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		//update
		public int DocumentBodyUpdate(DocumentBodyBE documentBody, string dataTable)
		{
			// Updates one stored body line in dataTable. As with the header update, the int result
			// is left for the caller to interpret.
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return this._mySql.DocumentBodyUpdate(documentBody, dataTable);
					case DbTypes.SQLITE:
						return this._sqlite.DocumentBodyUpdate(documentBody, dataTable);
					case DbTypes.SQLSERVER:
						throw new NotImplementedException();
					case DbTypes.POSTGRES:
						throw new NotImplementedException();
					case DbTypes.ORACLE:
						throw new NotImplementedException();
					default:
						throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		//delete
		public int DocumentBodyDelete(DocumentBodyBE documentBody, string dataTable)
		{
			// Deletes the body line that the backend identifies from documentBody's fields. The
			// int result is returned unchecked.
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return this._mySql.DocumentBodyDelete(documentBody, dataTable);
					case DbTypes.SQLITE:
						return this._sqlite.DocumentBodyDelete(documentBody, dataTable);
					case DbTypes.SQLSERVER:
						throw new NotImplementedException();
					case DbTypes.POSTGRES:
						throw new NotImplementedException();
					case DbTypes.ORACLE:
						throw new NotImplementedException();
					default:
						throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		//select by id
		public DocumentBodyBE DocumentBodySelect(int documentBodyId, string dataTable, DocumentBodyBE bodyFilter)
		{
			// Passes bodyFilter to the backend along with the id. This class neither reads nor
			// checks it, so a null value reaches the backend as is.
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return this._mySql.DocumentBodySelect(documentBodyId, dataTable, bodyFilter);
					case DbTypes.SQLITE:
						return this._sqlite.DocumentBodySelect(documentBodyId, dataTable, bodyFilter);
					case DbTypes.SQLSERVER:
						throw new NotImplementedException();
					case DbTypes.POSTGRES:
						throw new NotImplementedException();
					case DbTypes.ORACLE:
						throw new NotImplementedException();
					default:
						throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Guid overload of DocumentBodySelect. It takes no filter argument, and its table name
		/// parameter is called table.
		/// </summary>
		public DocumentBodyBE DocumentBodySelect(Guid documentBodyGuid, string table)
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return this._mySql.DocumentBodySelect(documentBodyGuid, table);
					case DbTypes.SQLITE:
						return this._sqlite.DocumentBodySelect(documentBodyGuid, table);
					case DbTypes.SQLSERVER:
						throw new NotImplementedException();
					case DbTypes.POSTGRES:
						throw new NotImplementedException();
					case DbTypes.ORACLE:
						throw new NotImplementedException();
					default:
						throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Returns the body lines of dataTable for boardNumber. Both arguments go to the backend
		/// unchanged.
		/// </summary>
		public List<DocumentBodyBE> GetAllDocumentBody(string dataTable, int boardNumber)
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return this._mySql.GetAllDocumentBody(dataTable, boardNumber);
					case DbTypes.SQLITE:
						return this._sqlite.GetAllDocumentBody(dataTable, boardNumber);
					case DbTypes.SQLSERVER:
						throw new NotImplementedException();
					case DbTypes.POSTGRES:
						throw new NotImplementedException();
					case DbTypes.ORACLE:
						throw new NotImplementedException();
					default:
						throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Here table is an int, while dataTable is the table name. withoutComplements is forwarded
		/// as is, and the backend decides what true changes.
		/// </summary>
		public List<DocumentBodyBE> GetAllTableDocuments(string dataTable, int table, bool withoutComplements)
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return this._mySql.GetAllTableDocuments(dataTable, table, withoutComplements);
					case DbTypes.SQLITE:
						return this._sqlite.GetAllTableDocuments(dataTable, table, withoutComplements);
					case DbTypes.SQLSERVER:
						throw new NotImplementedException();
					case DbTypes.POSTGRES:
						throw new NotImplementedException();
					case DbTypes.ORACLE:
						throw new NotImplementedException();
					default:
						throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		public void GetHeaderAndBodysFromTable(int table, int documentTypeId, int serieId, ref DocumentHeaderBE docHeader, out List<DocumentBodyBE> docBodys, string documentsTable, bool groupOnAccount, List<DocumentBodyBE> listCashMovements)
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						// docHeader is passed by ref, so the backend can replace the caller's
						// header object. docBodys is out, so the backend must assign it. The three
						// throwing cases leave by exception, which is why the compiler accepts
						// them without an assignment.
						this._mySql.GetHeaderAndBodysFromTable(table, documentTypeId, serieId, ref docHeader, out docBodys, documentsTable, groupOnAccount, listCashMovements);
						break;
					case DbTypes.SQLITE:
						this._sqlite.GetHeaderAndBodysFromTable(table, documentTypeId, serieId, ref docHeader, out docBodys, documentsTable, groupOnAccount, listCashMovements);
						break;
					case DbTypes.SQLSERVER:
						throw new NotImplementedException();
					case DbTypes.POSTGRES:
						throw new NotImplementedException();
					case DbTypes.ORACLE:
						throw new NotImplementedException();
					default:
						throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Returns one DocumentBodyBE for itemKeyId in dataTable and the numbered table. What comes
		/// back when no line matches is decided by the backend.
		/// </summary>
		public DocumentBodyBE GetItemDocument(string dataTable, int table, string itemKeyId)
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return this._mySql.GetItemDocument(dataTable, table, itemKeyId);
					case DbTypes.SQLITE:
						return this._sqlite.GetItemDocument(dataTable, table, itemKeyId);
					case DbTypes.SQLSERVER:
						throw new NotImplementedException();
					case DbTypes.POSTGRES:
						throw new NotImplementedException();
					case DbTypes.ORACLE:
						throw new NotImplementedException();
					default:
						throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Returns an int sort key from the backend for an item line described by seven values.
		/// retailPrice is a decimal and discount a string, and all of them pass through unchanged.
		/// </summary>
		public int GetItemSortkey(int tableNumber, int userId, int bar, string itemKeyId, decimal retailPrice, string discount, string tableName)
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return this._mySql.GetItemSortkey(tableNumber, userId, bar, itemKeyId, retailPrice, discount, tableName);
					case DbTypes.SQLITE:
						return this._sqlite.GetItemSortkey(tableNumber, userId, bar, itemKeyId, retailPrice, discount, tableName);
					case DbTypes.SQLSERVER:
						throw new NotImplementedException();
					case DbTypes.POSTGRES:
						throw new NotImplementedException();
					case DbTypes.ORACLE:
						throw new NotImplementedException();
					default:
						throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Lists the body lines of the document given by type, serie and Number in dataTable. The
		/// order is type, serie, number, unlike DocumentHeaderSelect, which starts with the number.
		/// </summary>
		public List<DocumentBodyBE> GetAllDocumentBodyOf(int documentType, int serieId, int Number, string dataTable)
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return this._mySql.GetAllDocumentBodyOf(documentType, serieId, Number, dataTable);
					case DbTypes.SQLITE:
						return this._sqlite.GetAllDocumentBodyOf(documentType, serieId, Number, dataTable);
					case DbTypes.SQLSERVER:
						throw new NotImplementedException();
					case DbTypes.POSTGRES:
						throw new NotImplementedException();
					case DbTypes.ORACLE:
						throw new NotImplementedException();
					default:
						throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Lists body lines linked to destinationDocumentGuid. No table name is passed, so the
		/// backend chooses which table to read.
		/// </summary>
		public List<DocumentBodyBE> GetAllDocumentBodyFromDestination(Guid destinationDocumentGuid)
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return this._mySql.GetAllDocumentBodyFromDestination(destinationDocumentGuid);
					case DbTypes.SQLITE:
						return this._sqlite.GetAllDocumentBodyFromDestination(destinationDocumentGuid);
					case DbTypes.SQLSERVER:
						throw new NotImplementedException();
					case DbTypes.POSTGRES:
						throw new NotImplementedException();
					case DbTypes.ORACLE:
						throw new NotImplementedException();
					default:
						throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}


		/// <summary>
		/// Returns body lines from dataTable matching criteria. Unlike GetAllHeaders with criteria,
		/// this one is served by SQLite as well as MySQL.
		/// </summary>
		public List<DocumentBodyBE> GetAllDayDocumentBody(string dataTable, DocumentSelectionCriteria criteria)
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return this._mySql.GetAllDayDocumentBody(dataTable, criteria);
					case DbTypes.SQLITE:
						return this._sqlite.GetAllDayDocumentBody(dataTable, criteria);
					case DbTypes.SQLSERVER:
						throw new NotImplementedException();
					case DbTypes.POSTGRES:
						throw new NotImplementedException();
					case DbTypes.ORACLE:
						throw new NotImplementedException();
					default:
						throw new Exception("DbUniversal not Initialized");
				}
			}
	
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// MySQL and SQLite. familiesFilter is a raw string whose format is interpreted by the
		/// backend.
		/// </summary>
		public List<DocumentBodyBE> GetKitchenWeightDocumentBody(DateTime currentDate, string familiesFilter)
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return this._mySql.GetKitchenWeightDocumentBody(currentDate, familiesFilter);
					case DbTypes.SQLITE:
						return this._sqlite.GetKitchenWeightDocumentBody(currentDate, familiesFilter);
					case DbTypes.SQLSERVER:
						throw new NotImplementedException();
					case DbTypes.POSTGRES:
						throw new NotImplementedException();
					case DbTypes.ORACLE:
						throw new NotImplementedException();
					default:
						throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Returns the body lines for menuId in datatable. The id and table name go through
		/// unchanged.
		/// </summary>
		public List<DocumentBodyBE> GetMenuComposition(string datatable, int menuId)
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return this._mySql.GetMenuComposition(datatable,menuId);
					case DbTypes.SQLITE:
						return this._sqlite.GetMenuComposition(datatable,menuId);
					case DbTypes.SQLSERVER:
						throw new NotImplementedException();
					case DbTypes.POSTGRES:
						throw new NotImplementedException();
					case DbTypes.ORACLE:
						throw new NotImplementedException();
					default:
						throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}


		//---------------------------------
		//		ROLLBACK
		//---------------------------------

		public DataTable ENVIA(int boardNumber, int userId, string entityKeyId, ref XConfigBE xconf, int terminal)
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						// ENVIA returns a DataTable built by the backend and takes xconf by ref.
						// After the call, the caller's variable may point to a different XConfigBE
						// than before.
						return this._mySql.ENVIA(boardNumber, userId, entityKeyId, ref xconf, terminal);
					case DbTypes.SQLITE:
						return this._sqlite.ENVIA(boardNumber, userId, entityKeyId, ref xconf, terminal);
					case DbTypes.SQLSERVER:
						throw new NotImplementedException();
					case DbTypes.POSTGRES:
						throw new NotImplementedException();
					case DbTypes.ORACLE:
						throw new NotImplementedException();
					default:
						throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Returns the backend's bool for doc, destinationTable, xconfig and docType. A false
		/// result is passed back as is, while an error arrives as an exception.
		/// </summary>
		public bool MoveBodysToFinalTable(DocumentHeaderBE doc, string destinationTable, XConfigBE xconfig, XConfigDocumentsTypesBE docType)
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return this._mySql.MoveBodysToFinalTable(doc, destinationTable, xconfig, docType);
					case DbTypes.SQLITE:
						return this._sqlite.MoveBodysToFinalTable(doc, destinationTable, xconfig, docType);
					case DbTypes.SQLSERVER:
						throw new NotImplementedException();
					case DbTypes.POSTGRES:
						throw new NotImplementedException();
					case DbTypes.ORACLE:
						throw new NotImplementedException();
					default:
						throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}


		/// <summary>
		/// Hands the header, its TaxValue list and tableName to the backend and returns its bool.
		/// The list is passed as an object reference, so any change the backend makes to its
		/// contents is visible to the caller.
		/// </summary>
		public bool AdjustMatchDocumentBody(DocumentHeaderBE header, List<TaxValue> taxValueList, string tableName)
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return this._mySql.AdjustMatchDocumentBody(header, taxValueList, tableName);
					case DbTypes.SQLITE:
						return this._sqlite.AdjustMatchDocumentBody(header, taxValueList, tableName);
					case DbTypes.SQLSERVER:
						throw new NotImplementedException();
					case DbTypes.POSTGRES:
						throw new NotImplementedException();
					case DbTypes.ORACLE:
						throw new NotImplementedException();
					default:
						throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
		/// <summary>
		/// fromTableName comes first and toTableName last. Both are strings, so swapping them would
		/// still compile and send the backend the tables in reverse.
		/// </summary>
		public bool RollBackDocumentsBodys(string fromTableName, DocumentHeaderBE doc, string toTableName)
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return this._mySql.RollBackDocumentsBodys(fromTableName, doc, toTableName);
					case DbTypes.SQLITE:
						return this._sqlite.RollBackDocumentsBodys(fromTableName, doc, toTableName);
					case DbTypes.SQLSERVER:
						throw new NotImplementedException();
					case DbTypes.POSTGRES:
						throw new NotImplementedException();
					case DbTypes.ORACLE:
						throw new NotImplementedException();
					default:
						throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Takes no arguments and returns nothing, so the backend decides which rows are handled.
		/// Failures show up only as exceptions.
		/// </summary>
		public void MoveToDocumentsBodysOpen()
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						this._mySql.MoveToDocumentsBodysOpen();
						break;
					case DbTypes.SQLITE:
						this._sqlite.MoveToDocumentsBodysOpen();
						break;
					case DbTypes.SQLSERVER:
						throw new NotImplementedException();
					case DbTypes.POSTGRES:
						throw new NotImplementedException();
					case DbTypes.ORACLE:
						throw new NotImplementedException();
					default:
						throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Passes only the terminal number. Like the other void calls, its MySQL and SQLite cases
		/// end with break.
		/// </summary>
		public void MoveFromTablesToTmp(int terminal)
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						this._mySql.MoveFromTablesToTmp(terminal);
						break;
					case DbTypes.SQLITE:
						this._sqlite.MoveFromTablesToTmp(terminal);
						break;
					case DbTypes.SQLSERVER:
						throw new NotImplementedException();
					case DbTypes.POSTGRES:
						throw new NotImplementedException();
					case DbTypes.ORACLE:
						throw new NotImplementedException();
					default:
						throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Takes the same four arguments in the same order as GetAllDocumentBodyOf but calls a
		/// separate backend method. Both return a list of DocumentBodyBE.
		/// </summary>
		public List<DocumentBodyBE> GetAllHeaderDocumentBody(int documentType, int serieId, int Number, string dataTable)
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return this._mySql.GetAllHeaderDocumentBody(documentType, serieId, Number, dataTable);
					case DbTypes.SQLITE:
						return this._sqlite.GetAllHeaderDocumentBody(documentType, serieId, Number, dataTable);
					case DbTypes.SQLSERVER:
						throw new NotImplementedException();
					case DbTypes.POSTGRES:
						throw new NotImplementedException();
					case DbTypes.ORACLE:
						throw new NotImplementedException();
					default:
						throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Sends the header and tableName to the backend and returns nothing. Any effect shows only
		/// in stored data or in the document object the caller still holds.
		/// </summary>
		public void UpdateHoldingTaxes(DocumentHeaderBE document, string tableName)
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						this._mySql.UpdateHoldingTaxes(document, tableName);
						break;
					case DbTypes.SQLITE:
						this._sqlite.UpdateHoldingTaxes(document, tableName);
						break;
					case DbTypes.SQLSERVER:
						throw new NotImplementedException();
					case DbTypes.POSTGRES:
						throw new NotImplementedException();
					case DbTypes.ORACLE:
						throw new NotImplementedException();
					default:
						throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		//insert
		public int CustomerInsert(Entity customer)
		{
			// Customer methods take an Entity and no table name, so the backend decides where
			// customers are stored. The int result comes back unchanged.
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return this._mySql.CustomerInsert(customer);
					case DbTypes.SQLITE:
						return this._sqlite.CustomerInsert(customer);
					case DbTypes.SQLSERVER:
						throw new NotImplementedException();
					case DbTypes.POSTGRES:
						throw new NotImplementedException();
					case DbTypes.ORACLE:
						throw new NotImplementedException();
					default:
						throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		//update
		public int CustomerUpdate(Entity customer)
		{
			// Updates the customer through the backend. Like CustomerInsert, it takes only the
			// Entity.
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return this._mySql.CustomerUpdate(customer);
					case DbTypes.SQLITE:
						return this._sqlite.CustomerUpdate(customer);
					case DbTypes.SQLSERVER:
						throw new NotImplementedException();
					case DbTypes.POSTGRES:
						throw new NotImplementedException();
					case DbTypes.ORACLE:
						throw new NotImplementedException();
					default:
						throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		//delete
		public int CustomerDelete(Entity customer)
		{
			// Deletes by Entity, so the backend picks which fields identify the customer row. The
			// int result is returned unchecked.
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return this._mySql.CustomerDelete(customer);
					case DbTypes.SQLITE:
						return this._sqlite.CustomerDelete(customer);
					case DbTypes.SQLSERVER:
						throw new NotImplementedException();
					case DbTypes.POSTGRES:
						throw new NotImplementedException();
					case DbTypes.ORACLE:
						throw new NotImplementedException();
					default:
						throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		//select by id
		public Entity CustomerSelect(int customerId)
		{
			// Looks up a customer by int id and returns the backend's Entity. What a missing id
			// yields is left to the backend.
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return this._mySql.CustomerSelect(customerId);
					case DbTypes.SQLITE:
						return this._sqlite.CustomerSelect(customerId);
					case DbTypes.SQLSERVER:
						throw new NotImplementedException();
					case DbTypes.POSTGRES:
						throw new NotImplementedException();
					case DbTypes.ORACLE:
						throw new NotImplementedException();
					default:
						throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
	}

}
