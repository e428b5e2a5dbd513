/*
 * Maps the BarPrices table, which pairs an integer Id with a PriceId, and implements both an
 * int-keyed and a string-keyed entity provider over it. The string Get converts its key and defers
 * to the int Get. Save picks Insert or Update, which both take their values from GetParameters.
 * Insert writes the Id supplied by the caller rather than letting the database create one. Fill is
 * not supported and always throws.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data.Providers
{
  public class BarPricesProvider : IEntityProvider<BarPricesBE>, IEntityProvider<BarPricesBE, string>
  {
    private readonly DbUniversal _currentDb;

    public BarPricesProvider() => _currentDb = Db.CurrentDatabase;

    public BarPricesProvider(DbUniversal currentDb) => _currentDb = currentDb;

    /// <summary>
    /// Convert.ToInt32 throws FormatException for non-numeric text and turns a null string into 0,
    /// which means looking up Id 0.
    /// </summary>
    public BarPricesBE Get(string KeyId) => Get(Convert.ToInt32(KeyId));


    public BarPricesBE Get(int barPriceId)
    {
      IDbDataParameter[] ps = new IDbDataParameter[]
      {
        _currentDb.CreateParameter("@p_id", barPriceId)
      };
      // PriceId is read through DbUtil.CastToInt. Id is not selected because the entity is built
      // from the requested barPriceId.
      string q = "Select" +
        "        " + DbUtil.CastToInt("PriceId", 1) + " as PriceId" +
        "   From BarPrices" +
        "   Where" +
        "       Id = @p_id;";


      try
      {
        var dr = _currentDb.GetDataRow(q, ps);
        if (dr == null)
          return null;

        BarPricesBE e = new BarPricesBE() { Id = barPriceId };

        // A NULL PriceId leaves the property at its default instead of failing the conversion.
        if (!dr.IsNull("PriceId"))
          e.PriceId = Convert.ToInt32(dr["PriceId"].ToString());
        return e;
      }
      catch (Exception ex)
      {
        Log.Write(ex);
        throw;
      }
    }



    public List<BarPricesBE> GetAll()
    {
      // Rows come back ordered by Id. This method has no try/catch, so its errors reach the caller
      // without being logged first.
      DataTable dt = _currentDb.GetDataTable("select Id, PriceId from BarPrices order by Id;");

      List<BarPricesBE> list = new List<BarPricesBE>();
      if (dt == null)
        return list;

      for (int i = 0; i < dt.Rows.Count; i++)
      {
        BarPricesBE el = new BarPricesBE()
        {
          Id = Convert.ToInt32(dt.Rows[i]["Id"].ToString()),
          PriceId = Convert.ToInt32(dt.Rows[i]["PriceId"].ToString()),
        };
        list.Add(el);
      }
      return list;
    }

    public bool Delete(BarPricesBE Entity)
    {
      IDbDataParameter[] ps = new IDbDataParameter[]
      {
        _currentDb.CreateParameter("@p_id", Entity.Id)
      };
      string q =
                   "Delete from BarPrices" +
                   "   Where" +
                   "       Id = @p_id;";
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

    public bool Save(BarPricesBE Entity, bool isNew)
    {
      // Insert and Update are public as well, so callers can also use them directly instead of
      // going through Save.
      return isNew ? Insert(Entity) : Update(Entity);
    }

    public bool Insert(BarPricesBE barPrice)
    {
      IDbDataParameter[] ps = GetParameters(barPrice);

      // The caller supplies the Id, so inserting an Id that already exists is left for the
      // database to accept or reject.
      string q =
   "Insert into BarPrices(" +
            "   Id," +
            " PriceId" +
   ")values(" +
            "   @p_id, " +
            "   @p_priceId);";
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

    public bool Update(BarPricesBE barPrice)
    {
      IDbDataParameter[] ps = GetParameters(barPrice);

      string q =
      "Update BarPrices" +
      "   Set" +
      "        PriceId = @p_priceId" +
      "   Where" +
      "        Id = @p_id;";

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

    private IDbDataParameter[] GetParameters(BarPricesBE barPrice)
    {
      IDbDataParameter[] ps = new IDbDataParameter[]
      {
        _currentDb.CreateParameter("@p_id", barPrice.Id),
        _currentDb.CreateParameter("@p_priceId", barPrice.PriceId),
      };

      return ps;
    }

      /// <summary>
      /// Always throws NotSupportedException, so any caller of Fill must be prepared for that
      /// exception.
      /// </summary>
      public void Fill(BarPricesBE Entity)
      {
          throw new System.NotSupportedException();
      }
  }
}
