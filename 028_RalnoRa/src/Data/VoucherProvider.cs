using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
  public partial class VoucherProvider : IEntityProvider<Voucher>
  {
    /// <summary>
    /// Every query and command in this class runs against this connection; the parameterless
    /// constructor binds it to Db.CurrentDatabase at construction time, so a later switch of the
    /// current database does not affect an existing provider.
    /// </summary>
    private DbUniversal _currentDb;

    public VoucherProvider()
    {
      _currentDb = Db.CurrentDatabase;
    }

    public VoucherProvider(DbUniversal context)
    {
      _currentDb = context;
    }

    /// <summary>
    /// Gets a Voucher based on its Guid
    /// </summary>
    /// <param name="voucherGuid">The voucher's Guid</param>
    /// <returns>A Voucher</returns>
    public Voucher Get(Guid voucherGuid)
    {
      Voucher voucher = null;

      DbParameter[] parameters = new DbParameter[1];
      // Parameter names must match the placeholders in the SQL text exactly, since the value is
      // bound by name.
      parameters[0] = _currentDb.CreateParameter("@p_guid", voucherGuid);

      string sql = GetSelect() + " WHERE Voucher.Guid = @p_guid";

      DataRow drresult = _currentDb.GetDataRow(sql, parameters);
      if (drresult != null)
      {
        // Only the first row returned is mapped; if several rows match, the rest are ignored.
        voucher = GetVoucher(drresult);
      }
      return voucher;
    }

    /// <summary>
    /// Gets a voucher for the guid of the document the voucher was created with
    /// </summary>
    /// <param name="docGuid">The document's Guid</param>
    /// <returns>A new Voucher</returns>
    public Voucher GetForDocument(Guid docGuid)
    {
      Voucher voucher =null;

      DbParameter[] parameters = new DbParameter[1];
      parameters[0] = _currentDb.CreateParameter("@p_guid", docGuid);

      // A document is expected to carry at most one voucher; if more than one row matches, only
      // the first row returned is used.
      string sql = GetSelect() + " WHERE Voucher.DocGuid = @p_guid";

      DataRow drresult = _currentDb.GetDataRow(sql, parameters);
      if (drresult != null)
      {
        voucher = GetVoucher(drresult);
      }
      return voucher;
    }

    /// <summary>
    /// Gets a voucher based on the Doc Type, Serie and Document Number
    /// </summary>
    /// <param name="type">The voucher's document type</param>
    /// <param name="series">The voucher's document series</param>
    /// <param name="number">The voucher's document number</param>
    /// <returns>A Voucher,if found</returns>
    public Voucher Get(int type, int series, int number)
    {
      Voucher voucher = null;

      DbParameter[] parameters = new DbParameter[3];
      parameters[0] = _currentDb.CreateParameter("@p_docTypeId", type);
      parameters[1] = _currentDb.CreateParameter("@p_SerieId", series);
      parameters[2] = _currentDb.CreateParameter("@p_Number", number);

      // Returns null when no voucher matches this type, series and number; callers must check for
      // it.
      string sql = GetSelect() + " WHERE DocTypeId = @p_docTypeId AND DocSerieId = @p_SerieId AND DocNumber = @p_Number ";

      DataRow drresult = _currentDb.GetDataRow(sql, parameters);
      if (drresult != null)
      {
        voucher = GetVoucher(drresult);
      }
      return voucher;
    }



    /// <summary>
    /// Inserts a new Voucher in the database
    /// </summary>
    /// <param name="voucher">A Voucher entity to insert</param>
    public void VoucherInsert(Voucher voucher)
    {
      // The array size must stay equal to the number of placeholders in the statement; adding a
      // column means growing it and adding a parameter.
      DbParameter[] parameters = new DbParameter[13];
      string sql = @"INSERT INTO Voucher
		          (
		            Guid, DocGuid, DocTypeId, DocSerieId, DocNumber, CreationDate, UsageDate, ExpirationDate, TotalValue, SpentValue, CurrencyId, CurrencyRate, Deleted
		          )
		          VALUES
		          (
		            @p_Guid, @p_DocGuid, @p_DocTypeId, @p_SerieId, @p_Number, @p_CreationDate, @p_UsageDate, @p_ExpirationDate, @p_TotalValue, @p_SpentValue, @p_CurrencyId, @p_CurrencyRate, @p_deleted
		          );";

      parameters[0] = _currentDb.CreateParameter("@p_Guid", voucher.Guid);
      parameters[1] = _currentDb.CreateParameter("@p_DocGuid", voucher.DocGuid);
      parameters[2] = _currentDb.CreateParameter("@p_DocTypeId", voucher.DocTypeId);
      parameters[3] = _currentDb.CreateParameter("@p_SerieId", voucher.DocSerieId);
      parameters[4] = _currentDb.CreateParameter("@p_Number", voucher.DocNumber);
      parameters[5] = _currentDb.CreateParameter("@p_CreationDate", voucher.CreationDate);
      // Only the date part of UsageDate and ExpirationDate is stored, so a voucher expiring at
      // 15:30 is kept as expiring at 00:00 of that day, while CreationDate keeps its time.
      parameters[6] = _currentDb.CreateParameter("@p_UsageDate", voucher.UsageDate.Date);
      parameters[7] = _currentDb.CreateParameter("@p_ExpirationDate", voucher.ExpirationDate.Date);
      parameters[8] = _currentDb.CreateParameter("@p_TotalValue", voucher.TotalValue);
      parameters[9] = _currentDb.CreateParameter("@p_SpentValue", voucher.SpentValue);
      parameters[10] = _currentDb.CreateParameter("@p_CurrencyId", voucher.CurrencyId);
      parameters[11] = _currentDb.CreateParameter("@p_CurrencyRate", voucher.CurrencyRate);
      parameters[12] = _currentDb.CreateParameter("@p_deleted", voucher.Deleted);

      _currentDb.ExecuteCommand(sql, parameters);
    }

    /// <summary>
    /// Updates a voucher in the database
    /// </summary>
    /// <param name="voucher">A Voucher entity to update</param>
    public void VoucherUpdate(Voucher voucher)
    {
      DbParameter[] parameters = new DbParameter[13];
      // Matches on Guid, so the Guid itself is never changed by this update; every other column is
      // overwritten, including Deleted.
      string sql = @"UPDATE Voucher
                    SET 
                        DocGuid = @p_DocGuid,
                        DocTypeId = @p_DocTypeId,
                        DocSerieId = @p_SerieId,
                        DocNumber = @p_Number,
                        CreationDate = @p_CreationDate,
                        UsageDate = @p_UsageDate,
                        ExpirationDate = @p_ExpirationDate, 
                        TotalValue = @p_TotalValue,
                        SpentValue = @p_SpentValue,
                        CurrencyId = @p_CurrencyId,
                        CurrencyRate = @p_CurrencyRate,
                        Deleted = @p_deleted 
                    WHERE Guid = @p_Guid;
                    ";

      parameters[0] = _currentDb.CreateParameter("@p_Guid", voucher.Guid);
      parameters[1] = _currentDb.CreateParameter("@p_DocGuid", voucher.DocGuid);
      parameters[2] = _currentDb.CreateParameter("@p_DocTypeId", voucher.DocTypeId);
      parameters[3] = _currentDb.CreateParameter("@p_SerieId", voucher.DocSerieId);
      parameters[4] = _currentDb.CreateParameter("@p_Number", voucher.DocNumber);
      parameters[5] = _currentDb.CreateParameter("@p_CreationDate", voucher.CreationDate);
      parameters[6] = _currentDb.CreateParameter("@p_UsageDate", voucher.UsageDate.Date);
      parameters[7] = _currentDb.CreateParameter("@p_ExpirationDate", voucher.ExpirationDate.Date);
      parameters[8] = _currentDb.CreateParameter("@p_TotalValue", voucher.TotalValue);
      parameters[9] = _currentDb.CreateParameter("@p_SpentValue", voucher.SpentValue);
      parameters[10] = _currentDb.CreateParameter("@p_CurrencyId", voucher.CurrencyId);
      parameters[11] = _currentDb.CreateParameter("@p_CurrencyRate", voucher.CurrencyRate);
      parameters[12] = _currentDb.CreateParameter("@p_deleted", voucher.Deleted);

      _currentDb.ExecuteCommand(sql, parameters);
    }

    /// <summary>
    /// Updates a Voucher from a document guid
    /// </summary>
    /// <param name="voucher">A Voucher entity to update</param>
    public void UpdateFromDocGuid(Voucher voucher)
    {
      DbParameter[] parameters = new DbParameter[13];
      // Matches on DocGuid and overwrites Guid, so this is the way to move a document's voucher
      // row to a new voucher Guid; every row sharing the DocGuid gets the same values.
      string sql = @"UPDATE Voucher
                    SET
                        Guid = @p_Guid,
                        DocTypeId = @p_DocTypeId,
                        DocSerieId = @p_SerieId,
                        DocNumber = @p_Number,
                        CreationDate = @p_CreationDate,
                        UsageDate = @p_UsageDate,
                        ExpirationDate = @p_ExpirationDate, 
                        TotalValue = @p_TotalValue,
                        SpentValue = @p_SpentValue,
                        CurrencyId = @p_CurrencyId,
                        CurrencyRate = @p_CurrencyRate,
                        Deleted = @p_deleted 
                    WHERE DocGuid = @p_DocGuid;
                    ";

      parameters[0] = _currentDb.CreateParameter("@p_Guid", voucher.Guid);
      parameters[1] = _currentDb.CreateParameter("@p_DocGuid", voucher.DocGuid);
      parameters[2] = _currentDb.CreateParameter("@p_DocTypeId", voucher.DocTypeId);
      parameters[3] = _currentDb.CreateParameter("@p_SerieId", voucher.DocSerieId);
      parameters[4] = _currentDb.CreateParameter("@p_Number", voucher.DocNumber);
      parameters[5] = _currentDb.CreateParameter("@p_CreationDate", voucher.CreationDate);
      parameters[6] = _currentDb.CreateParameter("@p_UsageDate", voucher.UsageDate.Date);
      parameters[7] = _currentDb.CreateParameter("@p_ExpirationDate", voucher.ExpirationDate.Date);
      parameters[8] = _currentDb.CreateParameter("@p_TotalValue", voucher.TotalValue);
      parameters[9] = _currentDb.CreateParameter("@p_SpentValue", voucher.SpentValue);
      parameters[10] = _currentDb.CreateParameter("@p_CurrencyId", voucher.CurrencyId);
      parameters[11] = _currentDb.CreateParameter("@p_CurrencyRate", voucher.CurrencyRate);
      parameters[12] = _currentDb.CreateParameter("@p_deleted", voucher.Deleted);

      _currentDb.ExecuteCommand(sql, parameters);
    }

    /// <summary>
    /// Saves the Voucher entity
    /// </summary>
    /// <param name="Entity">The entity to save</param>
    /// <param name="isNew">A flag that determines if this is a new Voucher, or if it will be updated</param>
    /// <returns>True if save is successful, false if it failed</returns>
    public bool Save(Voucher Entity, bool isNew)
    {
      // The flag alone chooses insert or update; nothing checks whether the row already exists, so
      // a wrong flag either duplicates the key or updates nothing.
      if (isNew)
        VoucherInsert(Entity);
      else
        VoucherUpdate(Entity);

      // Always returns true; a failed command surfaces only as an exception from ExecuteCommand.
      return true;
    }

    /// <summary>
    /// Set a voucher to deleted, instead of physically deleting it, if possible
    /// </summary>
    /// <param name="doGuid">The voucher's Guid</param>
    public void SetVoid(Guid doGuid)
    {
      DbParameter[] parameters = new DbParameter[2];
      // Soft delete: the row stays and only Deleted is set, so history lookups by Guid still find
      // it.
      string sql = "UPDATE Voucher SET Deleted = @p_deleted WHERE Guid = @p_guid; ";
      parameters[0] = _currentDb.CreateParameter("@p_guid", doGuid);
      parameters[1] = _currentDb.CreateParameter("@p_deleted", 1);

      _currentDb.ExecuteCommand(sql, parameters);
    }

    /// <summary>
    /// Set a voucher as deleted from the document guid
    /// </summary>
    /// <param name="docGuid"></param>
    public void SetVoidFromDocGuid(Guid docGuid)
    {
      DbParameter[] parameters = new DbParameter[2];
      // Voids every voucher tied to this document, not just one.
      string sql = "UPDATE Voucher SET Deleted = @p_deleted WHERE DocGuid = @p_DocGuid; ";
      parameters[0] = _currentDb.CreateParameter("@p_DocGuid", docGuid);
      parameters[1] = _currentDb.CreateParameter("@p_deleted", 1);

      _currentDb.ExecuteCommand(sql, parameters);
    }

    #region IEntityProvider implementation

    /// <summary>
    /// Returns all Voucher must use only in vouchers program
    /// </summary>
    /// <param name="nonUsed">FIlter the non used vouchers</param>
    public List<Voucher> GetAll(bool nonUsed)
    {
      // Deleted vouchers are always excluded through this overload.
      return GetAll(false, nonUsed);
    }

    /// <summary>
    /// Returns all Vouchers
    /// </summary>
    /// <returns>A list with all the Vouchers found</returns>
    public List<Voucher> GetAll(bool includeDeleted, bool nonUsed)
    {
      List<Voucher> ret = new List<Voucher>();

      string sql = GetSelect();
      // With includeDeleted true and nonUsed false there is no filter at all; when nonUsed is
      // true, deleted rows are excluded even if includeDeleted was requested.
      if (!includeDeleted && !nonUsed)
      {
        sql += " WHERE Deleted = 0";
      }
      else if (nonUsed)
      {
        // A voucher counts as unused while some value remains, so a voucher with TotalValue 50 and
        // SpentValue 20 is listed, but one with 50 spent is not.
        sql += " WHERE Deleted = 0 AND SpentValue < TotalValue";
      }

      DataTable dbresult = _currentDb.GetDataTable(sql);

      if (dbresult != null)
      {
        for (int n = 0; n < dbresult.Rows.Count; n++)
        {
          DataRow dr = dbresult.Rows[n];
          Voucher voucher = GetVoucher(dr);
          ret.Add(voucher);
        }
      }

      return ret;
    }

    /// <summary>
    /// Gets available vouchers by docTypeId and docSerieId
    /// </summary>
    /// <param name="docTypeId">The document type id</param>
    /// <param name="serieId">The series id</param>
    /// <param name="includeDeleted">Includes deleted vouchers</param>
    /// <returns>A list of vouchers</returns>
    public List<Voucher> GetAll(int docTypeId, int serieId, bool includeDeleted)
    {
      List<Voucher> ret = new List<Voucher>();

      string sql = GetSelect();
      if (!includeDeleted)
      {
        sql += " WHERE DocTypeId = @p_docTypeId AND DocSerieId = @p_serieId AND Deleted = 0";
      }
      else
      {
        sql += " WHERE DocTypeId = @p_docTypeId AND DocSerieId = @p_serieId";  
      }

      // Always appended, so this overload never returns fully spent vouchers; it relies on both
      // branches above ending in a WHERE clause.
      sql += " AND SpentValue < TotalValue";

      DbParameter[] parameters = new DbParameter[2];
      parameters[0] = _currentDb.CreateParameter("@p_docTypeId", docTypeId);
      parameters[1] = _currentDb.CreateParameter("@p_serieId", serieId);

      DataTable dbresult = _currentDb.GetDataTable(sql, parameters);

      if (dbresult != null)
      {
        for (int n = 0; n < dbresult.Rows.Count; n++)
        {
          DataRow dr = dbresult.Rows[n];
          Voucher voucher = GetVoucher(dr);
          ret.Add(voucher);
        }
      }

      return ret;
    }


    #endregion

    /// <summary>
    /// Returns all Vouchers
    /// </summary>
    /// <returns>A list with all the Vouchers found</returns>
    public List<Voucher> GetAll()
    {
      // Passes true as nonUsed, so despite its summary this returns only non-deleted vouchers with
      // a remaining balance.
      return GetAll(true);
    }

    /// <summary>
    /// Gets a Voucher entity given a DataRow
    /// </summary>
    /// <param name="dr">A DataRow with voucher information</param>
    /// <returns>A filled voucher with the information</returns>
    private Voucher GetVoucher(System.Data.DataRow dr)
    {
      Voucher voucher = new Voucher();
      voucher.IsNew = false;

      Guid vguid = new Guid();
      if (!dr.IsNull("Guid"))
      {
        // A value that is not a valid Guid leaves the empty Guid rather than failing.
        Guid.TryParse(dr["Guid"].ToString(), out vguid);
      }
      voucher.Guid = vguid;

      Guid voudocguid = new Guid();
      if (!dr.IsNull("DocGuid"))
      {
        Guid.TryParse(dr["DocGuid"].ToString(), out voudocguid);
      }
      voucher.DocGuid = voudocguid;

      if (!dr.IsNull("DocTypeId"))
        voucher.DocTypeId = Convert.ToInt32(dr["DocTypeId"].ToString());

      if (!dr.IsNull("DocSerieId"))
        voucher.DocSerieId = Convert.ToInt32(dr["DocSerieId"].ToString());

      if (!dr.IsNull("DocNumber"))
        voucher.DocNumber = Convert.ToInt32(dr["DocNumber"].ToString());


      if (!dr.IsNull("CreationDate"))
      {
        voucher.CreationDate = Convert.ToDateTime(dr["CreationDate"].ToString());
      }
      else
      {
        // A NULL date maps to DateTime.MinValue, so callers test against MinValue rather than
        // null.
        voucher.CreationDate = DateTime.MinValue;
      }

      if (!dr.IsNull("ExpirationDate"))
      {
        voucher.ExpirationDate = Convert.ToDateTime(dr["ExpirationDate"].ToString());
      }
      else
      {
        voucher.ExpirationDate = DateTime.MinValue;
      }

      if (!dr.IsNull("UsageDate"))
      {
        voucher.UsageDate = Convert.ToDateTime(dr["UsageDate"].ToString());
      }
      else
      {
        voucher.UsageDate = DateTime.MinValue;
      }

      if (!dr.IsNull("TotalValue"))
        voucher.TotalValue = Utils.StringUtils.StringToDecimal(dr["TotalValue"].ToString());

      if (!dr.IsNull("SpentValue"))
        voucher.SpentValue = Utils.StringUtils.StringToDecimal(dr["SpentValue"].ToString());

      if (!dr.IsNull("CurrencyId"))
      {
        voucher.CurrencyId = Convert.ToInt32(dr["CurrencyId"].ToString());
      }
      else
      {
        // A NULL currency maps to 0.
        voucher.CurrencyId = 0;
      }

      if (!dr.IsNull("CurrencyRate"))
        voucher.CurrencyRate = Utils.StringUtils.StringToDecimal(dr["CurrencyRate"].ToString());

      if (!dr.IsNull("Deleted"))
      {
       voucher.Deleted = DbUtil.GetBoolean(_currentDb.DbType, dr["Deleted"]);
      }

      // TypeEntity is set only when the type is in the cached global list; otherwise it keeps its
      // default, so that list must be loaded before vouchers are read.
      var docType = GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(x => x.Id.Equals(voucher.DocTypeId));
      if (docType != null)
      {
        voucher.TypeEntity = docType;
      }

      return voucher;
    }

    /// <summary>
    /// Gets the SELECT SQL statement for the Vouchers
    /// </summary>
    /// <returns>A SQL SELECT statement to select the Vouchers</returns>
    private string GetSelect()
    {
      // Column names here are the ones GetVoucher reads by name; renaming one means changing both.
      return @"SELECT
	                        Guid,
	                        DocGuid,
                            DocTypeId,
                            DocSerieId,
                            DocNumber,
	                        CreationDate,
                            UsageDate,
	                        ExpirationDate,
	                        TotalValue,
	                        SpentValue,
	                        CurrencyId,
	                        CurrencyRate,
                            Deleted
                        FROM
                            Voucher";
    }

    /// <summary>
    /// Returns a list of Document Types from available voucher types
    /// </summary>
    /// <returns></returns>
    public List<int> GetAvailableDocTypes()
    {
      List<int> ret = new List<int>();
      string sql = "select distinct doctypeid from voucher";

      DataTable dbresult = _currentDb.GetDataTable(sql); ;
      if (dbresult != null)
      {
        for (int n = 0; n < dbresult.Rows.Count; n++)
        {
          // Values are converted through text, so a NULL doctypeid becomes an empty string and
          // Convert.ToInt32 throws.
          ret.Add(Convert.ToInt32(dbresult.Rows[n][0].ToString()));
        }
      }
      return ret;
    }


    /// <summary>
    /// Checks whether a voucher is used
    /// </summary>
    /// <returns>True if the voucher has been used</returns>
    public bool VoucherInUse(Guid documentGuid)
    {
      DbParameter[] parameters = new DbParameter[1];
      parameters[0] = _currentDb.CreateParameter("@p_docguid", documentGuid);
      // Counts payment-detail rows linked to the document's vouchers; any row at all means the
      // voucher was used, whatever the amount.
      string sql = @"SELECT 
                                Count(*)
                            FROM
                                voucher
                                    INNER JOIN
                                voucherPaymentdetail ON voucher.Guid = voucherPaymentdetail.VoucherGuid
                            WHERE
                                voucher.docGuid = @p_docguid;";

      int count = 0;

      object dbresult = _currentDb.ExecuteScalarCommand(sql, parameters);
      // DBNull, null and unparsable results all count as not in use.
      if (dbresult is DBNull)
      {
        count = 0;
      }
      else if (dbresult == null)
      {
        count = 0;
      }
      else
      {
        int.TryParse(dbresult.ToString(), out count);
      }

      return (count > 0);
    }

  }
}
