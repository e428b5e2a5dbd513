/*
 * Manages rows of xdb2bsubscriptions, each identified by KeyId and also looked up by VAT number.
 * Save with an isNew flag chooses between the private insert and an update that touches only
 * LastUpdateDate and SubscriptionState. Both build their parameters from GetParameters, which
 * stamps the current time into the date parameters. The list Save runs every item inside one
 * transaction and commits only when all of them succeed. Reads go through GetFromDataTable and
 * GetFromDataRow, which cast the stored state integer back to B2BSubscriptionState.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using RalnoRa.Entities.B2B;
using RalnoRa.Utils;

namespace RalnoRa.Data.Providers
{
  public class B2BSubscriptionProvider : IEntityProvider<B2BSubscription, string>
  {
    private readonly DbUniversal _currentDb;

    private const string _selectQueryBase = "SELECT * FROM xdb2bsubscriptions";

    public B2BSubscriptionProvider() : this(Db.CurrentDatabase)
    {
    }

    public B2BSubscriptionProvider(DbUniversal context) => _currentDb = context;

    public B2BSubscription Get(string keyId)
    {
      string q = $"{_selectQueryBase} WHERE keyId = @p_keyId;";

      IDbDataParameter[] ps = new IDbDataParameter[]
        {
          _currentDb.CreateParameter("@p_keyId", keyId),
        };

      try
      {
        var dr = _currentDb.GetDataRow(q, ps);
        return GetFromDataRow(dr);
      }
      catch (Exception ex)
      {
        Log.Write(ex);
        throw;
      }
    }

    public B2BSubscription GetByVat(string vat)
    {
      string q = $"{_selectQueryBase} WHERE vat = @p_vat;";

      IDbDataParameter[] ps = new IDbDataParameter[]
        {
          _currentDb.CreateParameter("@p_vat", vat.GetAlphaNumeric()),
        };

      try
      {
        // A null from GetDataRow becomes a null subscription.
        var dr = _currentDb.GetDataRow(q, ps);
        return GetFromDataRow(dr);
      }
      catch (Exception ex)
      {
        Log.Write(ex);
        throw;
      }
    }

    public List<B2BSubscription> GetAll()
    {
      string q = $"{_selectQueryBase};";

      try
      {
        var dt = _currentDb.GetDataTable(q);
        return GetFromDataTable(dt);
      }
      catch (Exception ex)
      {
        Log.Write(ex);
        throw;
      }
    }

    public bool Save(List<B2BSubscription> subscriptions)
    {
      // Returns true only after the commit. Any failure rolls back, is logged and is rethrown, so
      // this method never returns false.
      _currentDb.StartTransaction();
      try
      {
        foreach (B2BSubscription ws in subscriptions)
          Save(ws);

        _currentDb.CommitTransaction();
        return true;
      }
      catch (Exception ex)
      {
        _currentDb.RollbackTransaction();
        Log.Write(ex);
        throw;
      }
    }

    public bool Save(B2BSubscription subscription, bool isNew)
    {
      // When isNew is true a full row is inserted. When it is false only the state and
      // LastUpdateDate are updated, and KeyId, Vat and CreationDate stay as stored.
      return isNew ? Save(subscription) : Update(subscription);
    }

    private bool Save(B2BSubscription subscription)
    {
      string q =
        @"INSERT INTO xdb2bsubscriptions (KeyId, Vat, CreationDate, LastUpdateDate, SubscriptionState) VALUES (@p_KeyId, @p_Vat, @p_CreationDate, @p_LastUpdateDate, @p_SubscriptionState); ";

      IDbDataParameter[] ps = GetParameters(subscription);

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

    private bool Update(B2BSubscription subscription)
    {
      string q =
        @"UPDATE xdb2bsubscriptions SET LastUpdateDate = @p_LastUpdateDate, SubscriptionState = @p_SubscriptionState WHERE KeyId = @p_keyId; ";

      IDbDataParameter[] ps = GetParameters(subscription);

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

    private IDbDataParameter[] GetParameters(B2BSubscription subscription)
    {
      // Both dates come from the clock at call time, not from the entity. An insert gets
      // CreationDate and LastUpdateDate equal to now, and an update sets LastUpdateDate to now and
      // ignores the extra parameters.
      IDbDataParameter[] ps = new DbParameter[]
      {
        _currentDb.CreateParameter("@p_KeyId", subscription.KeyId),
        _currentDb.CreateParameter("@p_Vat", subscription.Vat),
        _currentDb.CreateParameter("@p_CreationDate", DateTime.Now),
        _currentDb.CreateParameter("@p_LastUpdateDate", DateTime.Now),
        _currentDb.CreateParameter("@p_SubscriptionState", subscription.SubscriptionState),
      };

      return ps;
    }

    public bool Delete(B2BSubscription subscription)
    {
      string q =
        "DELETE FROM xdb2bsubscriptions WHERE keyId = @p_keyId; ";

      IDbDataParameter[] ps = new IDbDataParameter[]
        {
          _currentDb.CreateParameter("@p_keyId", subscription.KeyId),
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
    private List<B2BSubscription> GetFromDataTable(DataTable dt)
    {
      List<B2BSubscription> list = new List<B2BSubscription>();
      if (dt != null)
      {
        DataRowCollection dr = dt.Rows;
        // Each row is added without a null check, because GetFromDataRow returns null only for a
        // null row.
        if (dr != null && dr.Count > 0)
        {
          foreach (DataRow row in dt.Rows)
            list.Add(GetFromDataRow(row));
        }
      }
      return list;
    }

    private B2BSubscription GetFromDataRow(DataRow dr)
    {
      if (dr == null)
        return null;

      // SubscriptionState is stored as an int and cast back to the enum. Numbers with no named
      // member still cast without error.
      B2BSubscription Ba = new B2BSubscription()
      {
        KeyId = dr.GetValueOrFallback<string>("KeyId"),
        Vat = dr.GetValueOrFallback<string>("Vat"),
        CreationDate = dr.GetValueOrFallback<DateTime>("CreationDate"),
        LastUpdateDate = dr.GetValueOrFallback<DateTime>("LastUpdateDate"),
        SubscriptionState = (B2BSubscriptionState)dr.GetValueOrFallback<int>("SubscriptionState"),
      };
      
      return Ba;
    }
  }
}
