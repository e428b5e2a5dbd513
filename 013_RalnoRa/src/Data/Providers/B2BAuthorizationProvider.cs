/*
 * Reads, inserts and deletes rows of the xdb2bauthorizations table keyed by KeyId, working through
 * the DbUniversal instance given at construction, with Db.CurrentDatabase as the default.
 * Single-row lookups and full scans both map rows through GetFromDataRow. The list-taking Save and
 * Delete wrap the per-item calls in one transaction, so an exception from any item rolls back the
 * whole batch. Every database method logs a caught exception and rethrows it unchanged, so callers
 * still see the original error.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using RalnoRa.Entities.B2B;
using RalnoRa.Utils;

namespace RalnoRa.Data.Providers
{
  public class B2BAuthorizationProvider : IEntityProvider<B2BAuthorization, string>
  {
    private readonly DbUniversal _currentDb;

    private const string _selectQueryBase = "SELECT * FROM xdb2bauthorizations";

    public B2BAuthorizationProvider() : this(Db.CurrentDatabase)
    {
    }

    public B2BAuthorizationProvider(DbUniversal context) => _currentDb = context;

    public B2BAuthorization Get(string keyId)
    {
      string q = $"{_selectQueryBase} WHERE KeyId = @p_keyId;";

      IDbDataParameter[] ps = new IDbDataParameter[]
        {
          _currentDb.CreateParameter("@p_keyId", keyId),
        };

      try
      {
        // If GetDataRow yields null because no row matches, GetFromDataRow turns that into a null
        // result rather than an exception.
        var dr = _currentDb.GetDataRow(q, ps);
        return GetFromDataRow(dr);
      }
      catch (Exception ex)
      {
        Log.Write(ex);
        throw;
      }
    }

    public List<B2BAuthorization> GetAll()
    {
      // There is no ORDER BY, so the list comes back in whatever order the database returns it.
      string q = $"{_selectQueryBase};";

      try
      {
        var dt = _currentDb.GetDataTable(q);
        return GetaFromDataTable(dt);
      }
      catch (Exception ex)
      {
        Log.Write(ex);
        throw;
      }
    }

    public void Save(List<B2BAuthorization> authorizations)
    {
      // An empty list still opens and commits a transaction with no statements. A failing item is
      // logged once by the single-item Save and again here after the rollback.
      _currentDb.StartTransaction();
      try
      {
        foreach (B2BAuthorization a in authorizations)
          Save(a);

        _currentDb.CommitTransaction();
      }
      catch (Exception ex)
      {
        _currentDb.RollbackTransaction();
        Log.Write(ex);
        throw;
      }
    }

    /// <summary>
    /// Records here are insert-only. When isNew is false no SQL runs and true is returned, so an
    /// existing authorization cannot be changed through this method.
    /// </summary>
    public bool Save(B2BAuthorization authorization, bool isNew) => !isNew || Save(authorization);

    private bool Save(B2BAuthorization authorization)
    {
      string q =
        @"INSERT INTO xdb2bauthorizations
                           (KeyId, Vat, CreationDate)
                           VALUES
                           (@p_KeyId, @p_Vat, @p_CreationDate); ";

      // CreationDate is taken from the clock at insert time, and any CreationDate already on the
      // entity is not used.
      IDbDataParameter[] ps = new IDbDataParameter[]
      {
        _currentDb.CreateParameter("@p_KeyId", authorization.KeyId),
        _currentDb.CreateParameter("@p_Vat", authorization.Vat),
        _currentDb.CreateParameter("@p_CreationDate", DateTime.Now)
      };

      try
      {
        return _currentDb.ExecuteCommand(q, ps) > 0;
      }
      catch (Exception ex)
      {
        Log.Write(ex);
        throw;
      }
    }

    public void Delete(List<B2BAuthorization> authorizations)
    {
      _currentDb.StartTransaction();
      try
      {
        // The bool from each Delete is ignored. A KeyId with no matching row does not abort or
        // roll back the batch; only an exception does.
        foreach (B2BAuthorization a in authorizations)
          Delete(a);
        
        _currentDb.CommitTransaction();
      }
      catch (Exception ex)
      {
        _currentDb.RollbackTransaction();
        Log.Write(ex);
        throw;
      }
    }

    public bool Delete(B2BAuthorization authorization)
    {
      string q = "DELETE FROM xdb2bauthorizations WHERE KeyId = @p_keyId;";

      IDbDataParameter[] ps = new IDbDataParameter[]
        {
          _currentDb.CreateParameter("@p_keyId", authorization.KeyId),
        };

      try
      {
        int nrRowsAffected = _currentDb.ExecuteCommand(q, ps);
        return nrRowsAffected > 0;
      }
      catch (Exception ex)
      {
        Log.Write(ex);
        throw;
      }
    }

    private List<B2BAuthorization> GetaFromDataTable(DataTable dt)
    {
      List<B2BAuthorization> list = new List<B2BAuthorization>();
      if (dt != null && dt.Rows.Count > 0)
      {
        foreach (DataRow dr in dt.Rows)
        {
          B2BAuthorization a = GetFromDataRow(dr);
          // This null check is defensive, because GetFromDataRow returns null only for a null row.
          if(a != null) list.Add(a);
        }
      }
      
      return list;
    }

    private B2BAuthorization GetFromDataRow(DataRow dr)
    {
      if (dr == null)
        return null;

      B2BAuthorization auth = new B2BAuthorization()
      {
        KeyId = dr.GetValueOrFallback<string>("KeyId"),
        Vat = dr.GetValueOrFallback<string>("Vat"),
        CreationDate = dr.GetValueOrFallback<DateTime>("CreationDate"),
      };

      return auth;
    }
  }
}
