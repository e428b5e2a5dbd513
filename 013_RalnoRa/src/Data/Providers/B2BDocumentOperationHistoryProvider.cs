/*
 * Persists document operation history entries in xdb2bdocumentoperationshistory, keyed by an
 * integer id that the database generates. Save sends new entities to Insert, which reads the
 * generated id back into the entity, and sends existing ones to Update. Get, GetAll and
 * GetByDocument all map rows through GetFromDataRow, and the list readers order by OperationDate.
 * Insert and Update share one parameter array from GetParameters. Each public database call logs a
 * message naming the key or document before rethrowing the original exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using RalnoRa.Entities.B2B;
using RalnoRa.Utils;

namespace RalnoRa.Data.Providers
{
  public class B2BDocumentOperationHistoryProvider : IEntityProvider<B2BDocumentOperationHistory, int>
  {
    private readonly DbUniversal _currentDb;
    private const string _selectQueryBase = "SELECT * FROM xdb2bdocumentoperationshistory";

    public B2BDocumentOperationHistoryProvider() : this(Db.CurrentDatabase)
    {
    }

    public B2BDocumentOperationHistoryProvider(DbUniversal context) => _currentDb = context;

    public B2BDocumentOperationHistory Get(int keyId)
    {
      string q = $"{_selectQueryBase} WHERE id = @p_id;";

      IDbDataParameter[] ps = new IDbDataParameter[]
        {
          _currentDb.CreateParameter("@p_id", keyId),
        };

      try
      {
        // When GetDataRow yields null, that null flows through GetFromDataRow and Get returns
        // null.
        var dr = _currentDb.GetDataRow(q, ps);
        return GetFromDataRow(dr);
      }
      catch (Exception ex)
      {
        Log.Write($"B2BDocumentOperationHistoryProvider: Error getting operation history: {keyId}", ex, string.Empty);
        throw;
      }
    }

    public List<B2BDocumentOperationHistory> GetAll()
    {
      string q = $"{_selectQueryBase} ORDER BY OperationDate;";

      try
      {
        var dt = _currentDb.GetDataTable(q);
        return GetFromDataTable(dt);
      }
      catch (Exception ex)
      {
        Log.Write($"B2BDocumentOperationHistoryProvider: Error getting all operation history", ex, string.Empty);
        throw;
      }
    }

    public bool Save(B2BDocumentOperationHistory entity, bool isNew)
    {
      // A null entity is reported as not saved instead of throwing, and Delete follows the same
      // rule.
      if (entity == null) return false;

      try
      {
        // Insert and Update have no try/catch of their own, so their errors are logged once here
        // with a generic message and then rethrown.
        if (isNew)
          return Insert(entity);
        else
          return Update(entity);
      }
      catch (Exception ex)
      {
        Log.Write($"B2BDocumentOperationHistoryProvider: Error saving operation history", ex, string.Empty);
        throw;
      }
    }

    public bool Delete(B2BDocumentOperationHistory entity)
    {
      if (entity == null) return false;

      string q = $"DELETE FROM xdb2bdocumentoperationshistory WHERE id = @p_id;";
      IDbDataParameter[] ps = new IDbDataParameter[]
        {
          _currentDb.CreateParameter("@p_id", entity.Id),
        };

      try
      {
        int nrRowsAffected = _currentDb.ExecuteCommand(q, ps);
        return nrRowsAffected > 0;
      }
      catch (Exception ex)
      {
        Log.Write($"B2BDocumentOperationHistoryProvider: Error deleting operation history id: {entity.Id}", ex, string.Empty);
        throw;
      }
    }

    public List<B2BDocumentOperationHistory> GetByDocument(string documentGuid)
    {
      // Entries for one document come back oldest first, which gives the document's operations in
      // the order they happened.
      string q = $"{_selectQueryBase} WHERE DocumentGuid = @p_documentGuid ORDER BY OperationDate;";

      IDbDataParameter[] ps = new IDbDataParameter[]
        {
          _currentDb.CreateParameter("@p_documentGuid", documentGuid),
        };

      try
      {
        var dt = _currentDb.GetDataTable(q, ps);
        return GetFromDataTable(dt);
      }
      catch (Exception ex)
      {
        Log.Write($"B2BDocumentOperationHistoryProvider: Error getting operations for document {documentGuid}", ex, string.Empty);
        throw;
      }
    }

    private bool Insert(B2BDocumentOperationHistory entity)
    {
      // The id column is left out so the database assigns it. The INSERT and SELECT
      // LAST_INSERT_ID() run as one batch, so the scalar result is the id generated for this row
      // on the same connection. LAST_INSERT_ID is a MySQL function, so this text relies on that
      // dialect.
      string q = $@"   INSERT INTO xdb2bdocumentoperationshistory (DocumentGuid, ExternalDocumentGuid, ExternalDocumentIdentifier, OperationDate, OperationId, StatusId, UserId, TerminalId, EntityKeyId) 
   VALUES (@p_documentGuid, @p_externalDocumentGuid, @p_externalDocumentIdentifier, @p_operationDate, @p_operationId, @p_statusId, @p_userId, @p_terminalId, @p_entityKeyId);
   SELECT LAST_INSERT_ID();";

      // GetParameters is shared with Update, so @p_id is bound here as well even though the INSERT
      // text does not refer to it.
      IDbDataParameter[] ps = GetParameters(entity);

      object o = _currentDb.ExecuteScalarCommand(q, ps);

      // For example, a scalar of 42 sets Id to 42 and the method returns true. A null or
      // non-numeric scalar leaves Id unchanged, and the result then depends on the Id the entity
      // already held.
      if (o != null && int.TryParse(o.ToString(), out int newId))
        entity.Id = newId;

      return entity.Id > 0;
    }

    private bool Update(B2BDocumentOperationHistory entity)
    {
      // OperationDate is not in the SET list, so an update keeps the stored date even though
      // @p_operationDate is bound. The row is matched by @p_id.
      string q = $@"   UPDATE xdb2bdocumentoperationshistory SET 
       DocumentGuid = @p_documentGuid, 
       ExternalDocumentGuid = @p_externalDocumentGuid, 
       ExternalDocumentIdentifier = @p_externalDocumentIdentifier,
       OperationId = @p_operationId, 
       StatusId = @p_statusId,
       UserId = @p_userId,
       TerminalId = @p_terminalId,
       EntityKeyId = @p_entityKeyId
   WHERE id = @p_id;";

      IDbDataParameter[] ps = GetParameters(entity);
      // Returns false when no row carries the entity's Id.
      int nrRowsAffected = _currentDb.ExecuteCommand(q, ps);
      return nrRowsAffected > 0;
    }

    private IDbDataParameter[] GetParameters(B2BDocumentOperationHistory entity)
    {
      // The parameter names here must match both the INSERT and the UPDATE text, since both
      // statements use this one array.
      return new IDbDataParameter []
        {
          _currentDb.CreateParameter("@p_id", entity.Id),
          _currentDb.CreateParameter("@p_documentGuid", entity.DocumentGuid),
          _currentDb.CreateParameter("@p_externalDocumentGuid", entity.ExternalDocumentGuid),
          _currentDb.CreateParameter("@p_externalDocumentIdentifier", entity.ExternalDocumentIdentifier),
          _currentDb.CreateParameter("@p_operationDate", entity.OperationDate),
          _currentDb.CreateParameter("@p_operationId", entity.OperationId),
          _currentDb.CreateParameter("@p_statusId", entity.StatusId),
          _currentDb.CreateParameter("@p_userId", entity.UserId),
          _currentDb.CreateParameter("@p_terminalId", entity.TerminalId),
          _currentDb.CreateParameter("@p_entityKeyId", entity.EntityKeyId),
        };
    }

    /// <summary>
    /// All stored columns are read back here, so entities loaded through this provider can be saved
    /// again without losing values.
    /// </summary>
    private B2BDocumentOperationHistory GetFromDataRow(DataRow dr)
    {
      // A null row maps to null, and GetFromDataTable filters that out.
      if (dr == null) return null;
      // OperationId and StatusId are stored as int and cast to their enums. An int with no named
      // member still casts without error.
      var history = new B2BDocumentOperationHistory()
      {
        Id = dr.GetValueOrFallback<int>("id"),
        DocumentGuid = dr.GetValueOrFallback<string>("DocumentGuid"),
        OperationDate = dr.GetValueOrFallback<DateTime>("OperationDate"),
        OperationId = (B2BDocumentOperationType)dr.GetValueOrFallback<int>("OperationId"),
        StatusId = (B2BDocumentOperationStatus)dr.GetValueOrFallback<int>("StatusId"),
        UserId = dr.GetValueOrFallback<int>("UserId"),
        TerminalId = dr.GetValueOrFallback<int>("TerminalId"),
        ExternalDocumentGuid = dr.GetValueOrFallback<string>("ExternalDocumentGuid"),
        ExternalDocumentIdentifier = dr.GetValueOrFallback<string>("ExternalDocumentIdentifier"),
        EntityKeyId = dr.GetValueOrFallback<string>("EntityKeyId"),
      };
      return history;
    }

    private List<B2BDocumentOperationHistory> GetFromDataTable(DataTable dt)
    {
      List<B2BDocumentOperationHistory> list = new List<B2BDocumentOperationHistory>();
      // A null table gives an empty list, never null.
      if (dt == null)
        return list;

      foreach (DataRow dr in dt.Rows)
      {
        var history = GetFromDataRow(dr);
        if (history != null) list.Add(history);
      }
      return list;
    }
  }
}
