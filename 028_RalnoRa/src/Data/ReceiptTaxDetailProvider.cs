/*
 * Reads, writes and deletes rows of the ReceiptsTaxDetails table through one DbUniversal instance,
 * and computes the per-tax amounts still open on a document after its receipts.
 * ReceiptTaxDetailFill maps a row to an entity, and ReceiptDocumentDetailFill wraps it to build
 * TaxValue objects for the GetAll overload that takes a ReceiptDocumentDetail. Save sends new
 * entities to Insert and existing ones to Update, which deletes the row by Guid and inserts it
 * again. The GetDocumentTaxPreviousDetails methods group document lines and receipt tax details by
 * tax, and BuildTaxesFromTaxDetail can turn those entities into TaxValue objects. The query,
 * delete and save methods write any exception to Log and throw it again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;
using S = System.Diagnostics.Trace;
using System.Data;
using RalnoRa.Utils;
using System.Data.Common;

namespace RalnoRa.Data
{
    /// <summary>
    /// Entity provider for receipt tax detail rows, keyed by their Guid or by the Guid of the
    /// receipt body they belong to.
    /// </summary>
    public class ReceiptTaxDetailProvider : IEntityProvider<ReceiptTaxDetailBE>
    {
        /// <summary>
        /// Database used by every query and command here; set only by the constructors.
        /// </summary>
        private DbUniversal _currentDb;
        /// <summary>
        /// Takes Db.CurrentDatabase as it is at construction and keeps that reference, so a later
        /// change to Db.CurrentDatabase does not reach an existing provider.
        /// </summary>
        public ReceiptTaxDetailProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }

        /// <summary>
        /// Uses the given context, so callers can run this provider against the same database
        /// object as their other providers.
        /// </summary>
        public ReceiptTaxDetailProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        public ReceiptTaxDetailBE Get(string KeyId)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Loads one detail row by its own Guid, or returns null when ReceiptTaxDetailFill is
        /// handed a null row.
        /// </summary>
        public ReceiptTaxDetailBE Get(Guid guid)
        {
            DbParameter[] parameters = new DbParameter[1];

            string sql = @"select
                    Id, Guid, BodyGuid, IdBody, TaxId, TaxValue, CurrencyId, CurrencyRate, TotalIncome, TotalTaxes, NetAmount, DueValue, Total
                  from ReceiptsTaxDetails
                  Where Guid = @p_guid";
            try
            { 

                // The Guid is sent as text from Guid.ToString(), which gives 36 lowercase
                // characters with hyphens, so a match depends on the stored value using the same
                // text form.
                parameters[0] = _currentDb.CreateParameter("@p_guid", guid.ToString());

                return ReceiptTaxDetailFill(_currentDb.GetDataRow(sql, parameters)); 
                
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Turns a row into a TaxValue by first filling a ReceiptTaxDetailBE and then copying
        /// fields across; a null row gives null.
        /// </summary>
        private TaxValue ReceiptDocumentDetailFill(DataRow dr)
        {

            if (dr != null)
            {

                ReceiptTaxDetailBE _tempReceiptBodyTax = ReceiptTaxDetailFill(dr);

                if (_tempReceiptBodyTax != null)
                {
                    TaxValue _tempTax = new TaxValue();
                    _tempTax.Id = _tempReceiptBodyTax.TaxId;
                    // TaxValue from the row becomes the rate, TotalIncome the incidence amount,
                    // NetAmount the total amount and TotalTaxes the tax amount.
                    _tempTax.Tax = _tempReceiptBodyTax.TaxValue;
                    _tempTax.TaxIncidenceAmount = _tempReceiptBodyTax.TotalIncome;
                    _tempTax.TaxTotalAmount = _tempReceiptBodyTax.NetAmount;
                    _tempTax.TaxAmount = _tempReceiptBodyTax.TotalTaxes;
                    // ReceiptTaxDetailFill never sets SecondTaxId or SecondTaxValue, so these
                    // carry whatever a new ReceiptTaxDetailBE holds.
                    _tempTax.SecondaryId = _tempReceiptBodyTax.SecondTaxId;
                    _tempTax.SecondaryTax = _tempReceiptBodyTax.SecondTaxValue;

                    return _tempTax;
                }

            }

            return null;
        }

        /// <summary>
        /// Maps the columns selected by Get and GetAll onto a new entity, or returns null for a
        /// null row.
        /// </summary>
        private ReceiptTaxDetailBE ReceiptTaxDetailFill(DataRow dr)
        {

            if (dr != null)
            {

                ReceiptTaxDetailBE _tempReceiptBodyTax = new ReceiptTaxDetailBE();

                // Id, Guid and BodyGuid are left at the entity's initial values when the column is
                // null; every other column gets an explicit 0.
                if (!dr.IsNull("Id"))
                {
                    // Values go through their text form; Convert.ToInt32(string) throws
                    // FormatException on text such as "3.5", so integer columns must hold whole
                    // numbers.
                    _tempReceiptBodyTax.Id = Convert.ToInt32(dr["Id"].ToString());
                }

                if (!dr.IsNull("Guid"))
                {
                    // new Guid(string) throws FormatException if the stored text is not a valid
                    // Guid.
                    _tempReceiptBodyTax.Guid = new Guid(dr["Guid"].ToString());
                }

                if (!dr.IsNull("BodyGuid"))
                {
                    _tempReceiptBodyTax.BodyGuid = new Guid(dr["BodyGuid"].ToString());
                }

                if (!dr.IsNull("IdBody"))
                {
                    _tempReceiptBodyTax.IdBody = Convert.ToInt32(dr["IdBody"].ToString());
                }
                else
                {
                    _tempReceiptBodyTax.IdBody = 0;
                }

                if (!dr.IsNull("TaxId"))
                {
                    _tempReceiptBodyTax.TaxId = Convert.ToInt32(dr["TaxId"].ToString());
                }
                else
                {
                    _tempReceiptBodyTax.TaxId = 0;
                }

                if (!dr.IsNull("TaxValue"))
                {
                    // Decimal columns are parsed from their text by the StringToDecimal extension
                    // rather than by Convert.
                    _tempReceiptBodyTax.TaxValue = dr["TaxValue"].ToString().StringToDecimal();
                }
                else
                {
                    _tempReceiptBodyTax.TaxValue = 0;
                }

                if (!dr.IsNull("CurrencyId"))
                {
                    _tempReceiptBodyTax.CurrencyId = Convert.ToInt32(dr["CurrencyId"].ToString());
                }
                else
                {
                    _tempReceiptBodyTax.CurrencyId = 0;
                }

                if (!dr.IsNull("CurrencyRate"))
                {
                    _tempReceiptBodyTax.CurrencyRate = dr["CurrencyRate"].ToString().StringToDecimal();
                }
                else
                {
                    _tempReceiptBodyTax.CurrencyRate = 0;
                }

                if (!dr.IsNull("TotalIncome"))
                {
                    _tempReceiptBodyTax.TotalIncome = dr["TotalIncome"].ToString().StringToDecimal();
                }
                else
                {
                    _tempReceiptBodyTax.TotalIncome = 0;
                }

                if (!dr.IsNull("TotalTaxes"))
                {
                    _tempReceiptBodyTax.TotalTaxes = dr["TotalTaxes"].ToString().StringToDecimal();
                }
                else
                {
                    _tempReceiptBodyTax.TotalTaxes = 0;
                }

                if (!dr.IsNull("NetAmount"))
                {
                    _tempReceiptBodyTax.NetAmount = dr["NetAmount"].ToString().StringToDecimal();
                }
                else
                {
                    _tempReceiptBodyTax.NetAmount = 0;
                }

                if (!dr.IsNull("DueValue"))
                {
                    _tempReceiptBodyTax.DueValue = dr["DueValue"].ToString().StringToDecimal();
                }
                else
                {
                    _tempReceiptBodyTax.DueValue = 0;
                }

                if (!dr.IsNull("Total"))
                {
                    _tempReceiptBodyTax.Total = dr["Total"].ToString().StringToDecimal();
                }
                else
                {
                    _tempReceiptBodyTax.Total = 0;
                }

               

                return _tempReceiptBodyTax;
            }

            return null;
        }

        public List<ReceiptTaxDetailBE> GetAll()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns every tax row of one receipt document detail, matched on BodyGuid, as TaxValue
        /// objects; no rows give an empty list.
        /// </summary>
        public List<TaxValue> GetAll(ReceiptDocumentDetail detail)
        {

            DbParameter[] parameters = new DbParameter[1];

            List<TaxValue> _listTaxes = new List<TaxValue>();

            string sql = "select Id, Guid, BodyGuid, IdBody, TaxId, TaxValue, CurrencyId, CurrencyRate, TotalIncome, TotalTaxes, NetAmount, DueValue, Total from ReceiptsTaxDetails where BodyGuid = @p_guid;";

            // The parameter is built before the try block, so a null detail throws without being
            // logged here.
            parameters[0] = _currentDb.CreateParameter("@p_guid", detail.Guid.ToString());
            try
            {

                

                DataTable dt = _currentDb.GetDataTable(sql, parameters);

                if (dt != null)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        DataRow dr = dt.Rows[i];

                        // Rows from a DataTable are not null, so each added element is a TaxValue
                        // and not null.
                        _listTaxes.Add(this.ReceiptDocumentDetailFill(dr));
                    }

                }

                return _listTaxes;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Same query as the overload above, keyed by the receipt body's Guid, but keeps the rows
        /// as ReceiptTaxDetailBE entities.
        /// </summary>
        public List<ReceiptTaxDetailBE> GetAll(ReceiptBodyBE body)
        {
            DbParameter[] parameters = new DbParameter[1];

            List<ReceiptTaxDetailBE> _listTaxes = new List<ReceiptTaxDetailBE>();

            string sql = "select Id, Guid, BodyGuid, IdBody, TaxId, TaxValue, CurrencyId, CurrencyRate, TotalIncome, TotalTaxes, NetAmount, DueValue, Total from ReceiptsTaxDetails where BodyGuid = @p_guid;";

            parameters[0] = _currentDb.CreateParameter("@p_guid", body.Guid.ToString());
            try
            {

                DataTable dt = _currentDb.GetDataTable(sql, parameters);

                if (dt != null)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        DataRow dr = dt.Rows[i];

                        _listTaxes.Add(this.ReceiptTaxDetailFill(dr));
                    }

                }

                return _listTaxes;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Deletes the single detail row with the entity's Guid; returns true once the command
        /// runs, whatever the count of rows removed.
        /// </summary>
        public bool Delete(ReceiptTaxDetailBE receiptTaxDetail)
        {

            DbParameter[] parameters = new DbParameter[1];

            string sql = @"delete from ReceiptsTaxDetails
                  Where Guid = @p_guid;";
            try
            { 

                parameters[0] = _currentDb.CreateParameter("@p_guid", receiptTaxDetail.Guid.ToString());

                _currentDb.ExecuteCommand(sql, parameters);

                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }

        }

        /// <summary>
        /// Deletes every tax detail whose BodyGuid is the given document detail's Guid.
        /// </summary>
        public bool Delete(ReceiptDocumentDetail receiptDocumentDetail)
        {
            DbParameter[] parameters = new DbParameter[1];

            string sql = @"delete from ReceiptsTaxDetails
                  Where BodyGuid = @p_guid;";
            try
            {

                parameters[0] = _currentDb.CreateParameter("@p_guid", receiptDocumentDetail.Guid.ToString());

                _currentDb.ExecuteCommand(sql, parameters);

                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Same delete as the overload above, keyed by a receipt body's Guid.
        /// </summary>
        public bool Delete(ReceiptBodyBE receiptBody)
        {
            DbParameter[] parameters = new DbParameter[1];

            string sql = @"delete from ReceiptsTaxDetails
                  Where BodyGuid = @p_guid;";
            try
            {

                parameters[0] = _currentDb.CreateParameter("@p_guid", receiptBody.Guid.ToString());

                _currentDb.ExecuteCommand(sql, parameters);

                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// isNew picks the path: true inserts a row, false replaces the stored row with the same
        /// Guid. Returns true when the chosen path finishes without an exception.
        /// </summary>
        public bool Save(ReceiptTaxDetailBE Entity, bool isNew)
        {
            try
            {
                if (isNew)
                {

                    Insert(Entity);
                }
                else
                {

                    Update(Entity);

                }

                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }


        /// <summary>
        /// Writes all columns except Id; the Id column is not in the insert list, so Entity.Id is
        /// not stored by this statement.
        /// </summary>
        private bool Insert(ReceiptTaxDetailBE receiptTaxDetail)
        {
            DbParameter[] parameters = new DbParameter[13];

            string sql = @"insert into ReceiptsTaxDetails
                  (
                    IdBody, TaxId, TaxValue, CurrencyId, CurrencyRate, TotalIncome, TotalTaxes, NetAmount, DueValue, Total, Guid, BodyGuid
                  )
                  values
                  (
                    @p_IdBody, @p_taxId, @p_taxValue, @p_currencyId, @p_currencyRate, @p_totalIncome, @p_totalTaxes, @p_netAmount, @p_dueValue, @p_total, @p_guid, @p_bodyGuid
                  )";
            try
            {  
                // The array holds thirteen parameters for twelve placeholders in the SQL text, and
                // @p_Id has no placeholder in it.
                parameters[0] = _currentDb.CreateParameter("@p_Id", receiptTaxDetail.Id);
                parameters[1] = _currentDb.CreateParameter("@p_IdBody", receiptTaxDetail.IdBody);
                parameters[2] = _currentDb.CreateParameter("@p_taxId", receiptTaxDetail.TaxId);
                parameters[3] = _currentDb.CreateParameter("@p_taxValue", receiptTaxDetail.TaxValue);
                parameters[4] = _currentDb.CreateParameter("@p_currencyId", receiptTaxDetail.CurrencyId);
                parameters[5] = _currentDb.CreateParameter("@p_currencyRate",receiptTaxDetail.CurrencyRate);
                parameters[6] = _currentDb.CreateParameter("@p_totalIncome", receiptTaxDetail.TotalIncome);
                parameters[7] = _currentDb.CreateParameter("@p_totalTaxes", receiptTaxDetail.TotalTaxes);
                parameters[8] = _currentDb.CreateParameter("@p_netAmount", receiptTaxDetail.NetAmount);
                parameters[9] = _currentDb.CreateParameter("@p_dueValue", receiptTaxDetail.DueValue);
                parameters[10] = _currentDb.CreateParameter("@p_total", receiptTaxDetail.Total);
                // Guid and BodyGuid are stored as Guid.ToString() text, the same form Get, GetAll
                // and Delete match against.
                parameters[11] = _currentDb.CreateParameter("@p_guid", receiptTaxDetail.Guid.ToString());
                parameters[12] = _currentDb.CreateParameter("@p_bodyGuid", receiptTaxDetail.BodyGuid.ToString());

                _currentDb.ExecuteCommand(sql, parameters);

                return true;
            
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
    }

        /// <summary>
        /// Replaces the stored row: deletes by Guid, then inserts the entity again with its current
        /// values.
        /// </summary>
        private bool Update(ReceiptTaxDetailBE receiptTaxDetail)
        {
            try
            {
                // Delete runs first so the insert does not add a second row with the same Guid.
                if (this.Delete(receiptTaxDetail))
                {
                    return this.Insert(receiptTaxDetail);
                }

                return false;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }


        public void Fill(ReceiptTaxDetailBE Entity)
        {
            throw new NotImplementedException();
        }


        /// <summary>
        /// Builds, per tax, what is still open on document number, series and type after
        /// subtracting amounts already recorded on non-deleted receipts for that document.
        /// invertValues swaps which CheckingAccountFlow value gives positive results.
        /// </summary>
        public DataTable GetDocumentTaxPreviousDetailsDataTable(int number, int serieId, int documentTypeId, bool invertValues)
        {
            string sql = string.Empty;

            if (!invertValues)
            {
                // Inner query: document lines supply TotalNetAmount, TotalTaxAmount and Total with
                // zero receipt amounts; receipt tax details supply TotalIncome, TotalTaxes and
                // NetAmount with zero document amounts. Outer query groups by taxid and takes
                // document sum minus the sum of absolute receipt amounts. Example: a line of 100
                // with DiscountValue 10 gives 100 - 100 * (10 / 100.00) = 90; receipts of 30 and
                // -20 count as 50, so TotalIncome is 40, or -40 when the document type's
                // CheckingAccountFlow is 2. Flows other than 1 and 2, or no matching
                // xconfigdocumentstypes row, give 0.
                sql = @" SELECT tabx.taxid AS TaxId,
         tabx.Taxvalue AS TaxValue,
         tabx.currencyid AS CurrencyId,
         tabx.currencyrate AS CurrencyRate,
         CASE
              WHEN xconfigdocumentstypes.CheckingAccountFlow = 1 THEN sum(tabx.TotalNetAmount) - sum(ifnull(Abs(tabx.TotalIncome),0))
              WHEN xconfigdocumentstypes.CheckingAccountFlow = 2 THEN (-1)*(sum(tabx.TotalNetAmount) - sum(ifnull(Abs(tabx.TotalIncome),0)))
                ELSE 0.0000
          END AS TotalIncome,
         CASE
              WHEN xconfigdocumentstypes.CheckingAccountFlow = 1 THEN sum(tabx.TotalTaxAmount) - sum(ifnull(Abs(tabx.TotalTaxes),0))
              WHEN xconfigdocumentstypes.CheckingAccountFlow = 2 THEN (-1)*(sum(tabx.TotalTaxAmount) - sum(ifnull(Abs(tabx.TotalTaxes),0)))
                ELSE 0.0000
          END AS TotalTaxes,
         CASE
              WHEN xconfigdocumentstypes.CheckingAccountFlow = 1 THEN sum(tabx.Total) - sum(ifnull(Abs(tabx.NetAmount),0))
              WHEN xconfigdocumentstypes.CheckingAccountFlow = 2 THEN (-1)*(sum(tabx.Total) - sum(ifnull(Abs(tabx.NetAmount),0)))
                ELSE 0.0000
          END AS DueValue,
         CASE
              WHEN xconfigdocumentstypes.CheckingAccountFlow = 1 THEN sum(tabx.Total)
              WHEN xconfigdocumentstypes.CheckingAccountFlow = 2 THEN (-1) * sum(tabx.Total)
                ELSE 0.0000
          END AS Total
    FROM (
       SELECT documentsbodys.DocumentTypeId,
             documentsbodys.Serieid,
             documentsbodys.Number,
             documentsbodys.Taxid,
             documentsbodys.taxvalue,
             documentsbodys.currencyid,
             documentsbodys.currencyrate,
             documentsbodys.TotalIncome - (documentsbodys.TotalIncome * (documentsbodys.DiscountValue / 100.00)) as TotalNetAmount,
             0 AS TotalIncome,
             documentsbodys.TotalTaxes - (documentsbodys.TotalTaxes * (documentsbodys.DiscountValue / 100.00)) as TotalTaxAmount,
             0 AS TotalTaxes,
             documentsbodys.Total - (documentsbodys.Total * (documentsbodys.DiscountValue / 100.00)) AS Total,
             0 AS netamount
        FROM documentsbodys
       WHERE documentsbodys.number = <<NUMBER>>
             AND
             documentsbodys.serieid = <<SERIEID>>
             AND
             documentsbodys.documenttypeid = <<DOCUMENTTYPEID>>
      UNION ALL
      SELECT receiptsbodys.Documenttypeid,
             receiptsbodys.serieid,
             receiptsbodys.number,
             receiptstaxdetails.taxid,
             receiptstaxdetails.taxvalue,
             receiptstaxdetails.currencyid,
             receiptstaxdetails.currencyrate,
             0 AS TotalNetamount,
             receiptstaxdetails.TotalIncome,
             0 AS TotalTaxAmount,
             receiptstaxdetails.TotalTaxes,
             0 AS total,
             receiptstaxdetails.netamount
        FROM receiptstaxdetails
             LEFT JOIN receiptsbodys
                   ON receiptsbodys.Guid = receiptstaxdetails.BodyGuid
             LEFT JOIN receiptsheaders
                   ON receiptsheaders.Guid = receiptsbodys.DocumentGuid
       WHERE receiptsbodys.number = <<NUMBER>>
             AND
             receiptsbodys.serieid = <<SERIEID>>
             AND
             receiptsbodys.documenttypeid = <<DOCUMENTTYPEID>>
             AND
             ifnull(receiptsheaders.deleted,0) = 0
   )
   AS tabx
        LEFT JOIN xconfigdocumentstypes
               ON xconfigdocumentstypes.id = tabx.DocumentTypeId
   GROUP BY tabx.taxid; ";
            }
            else
            {

                // Same shape as the branch above with flows 1 and 2 swapped. Document amounts come
                // straight from TotalNetAmount, TotalTaxAmount and totalAmount of documentsbodys,
                // with no DiscountValue step as in the other branch.
                sql = @" SELECT tabx.taxid AS TaxId,
         tabx.Taxvalue AS TaxValue,
         tabx.currencyid AS CurrencyId,
         tabx.currencyrate AS CurrencyRate,
         CASE
              WHEN xconfigdocumentstypes.CheckingAccountFlow = 2 THEN sum(tabx.TotalNetAmount) - sum(ifnull(Abs(tabx.TotalIncome),0))
              WHEN xconfigdocumentstypes.CheckingAccountFlow = 1 THEN (-1)*(sum(tabx.TotalNetAmount) - sum(ifnull(Abs(tabx.TotalIncome),0)))
                ELSE 0.0000
          END AS TotalIncome,
         CASE
              WHEN xconfigdocumentstypes.CheckingAccountFlow = 2 THEN sum(tabx.TotalTaxAmount) - sum(ifnull(Abs(tabx.TotalTaxes),0))
              WHEN xconfigdocumentstypes.CheckingAccountFlow = 1 THEN (-1)*(sum(tabx.TotalTaxAmount) - sum(ifnull(Abs(tabx.TotalTaxes),0)))
                ELSE 0.0000
          END AS TotalTaxes,
         CASE
              WHEN xconfigdocumentstypes.CheckingAccountFlow = 2 THEN sum(tabx.Total) - sum(ifnull(Abs(tabx.NetAmount),0))
              WHEN xconfigdocumentstypes.CheckingAccountFlow = 1 THEN (-1)*(sum(tabx.Total) - sum(ifnull(Abs(tabx.NetAmount),0)))
                ELSE 0.0000
          END AS DueValue,
         CASE
              WHEN xconfigdocumentstypes.CheckingAccountFlow = 2 THEN sum(tabx.Total)
              WHEN xconfigdocumentstypes.CheckingAccountFlow = 1 THEN (-1) * sum(tabx.Total)
                ELSE 0.0000
          END AS Total
    FROM (
       SELECT documentsbodys.DocumentTypeId,
             documentsbodys.Serieid,
             documentsbodys.Number,
             documentsbodys.Taxid,
             documentsbodys.taxvalue,
             documentsbodys.currencyid,
             documentsbodys.currencyrate,
             documentsbodys.TotalNetAmount,
             0 AS TotalIncome,
             documentsbodys.TotalTaxAmount,
             0 AS TotalTaxes,
             documentsbodys.totalAmount AS Total,
             0 AS netamount
        FROM documentsbodys
       WHERE documentsbodys.number = <<NUMBER>>
             AND
             documentsbodys.serieid = <<SERIEID>>
             AND
             documentsbodys.documenttypeid = <<DOCUMENTTYPEID>>
      UNION ALL
      SELECT receiptsbodys.Documenttypeid,
             receiptsbodys.serieid,
             receiptsbodys.number,
             receiptstaxdetails.taxid,
             receiptstaxdetails.taxvalue,
             receiptstaxdetails.currencyid,
             receiptstaxdetails.currencyrate,
             0 AS TotalNetamount,
             receiptstaxdetails.TotalIncome,
             0 AS TotalTaxAmount,
             receiptstaxdetails.TotalTaxes,
             0 AS total,
             receiptstaxdetails.netamount
        FROM receiptstaxdetails
             LEFT JOIN receiptsbodys
                   ON receiptsbodys.Guid = receiptstaxdetails.BodyGuid
             LEFT JOIN receiptsheaders
                   ON receiptsheaders.Guid = receiptsbodys.DocumentGuid
       WHERE receiptsbodys.number = <<NUMBER>>
             AND
             receiptsbodys.serieid = <<SERIEID>>
             AND
             receiptsbodys.documenttypeid = <<DOCUMENTTYPEID>>
             AND
             ifnull(receiptsheaders.deleted,0) = 0
   )
   AS tabx
        LEFT JOIN xconfigdocumentstypes
               ON xconfigdocumentstypes.id = tabx.DocumentTypeId
   GROUP BY tabx.taxid; ";
            }

            // The markers are swapped for the integers' text, so only the three values passed in
            // reach the SQL.
            sql = sql.Replace("<<NUMBER>>", number.ToString());
            sql = sql.Replace("<<SERIEID>>", serieId.ToString());
            sql = sql.Replace("<<DOCUMENTTYPEID>>", documentTypeId.ToString());

            return _currentDb.GetDataTable(sql);
        }

        /// <summary>
        /// Same balance query, but the sign follows one flow value passed in: document types whose
        /// CheckingAccountFlow differs from it keep the sign, equal ones are negated. Example with
        /// ReceiptCheckingAccountFlow 1: a type with flow 2 and a balance of 40 gives 40, a type
        /// with flow 1 gives -40.
        /// </summary>
        public DataTable GetDocumentTaxPreviousDetailsDataTable(int number, int serieId, int documentTypeId, int ReceiptCheckingAccountFlow)
        {
            string sql = string.Empty;

            // The ELSE 0.0000 branch is reached only when CheckingAccountFlow is null, as when the
            // LEFT JOIN finds no xconfigdocumentstypes row, because both the <> and = tests are
            // unknown for null.
            sql = @" SELECT tabx.taxid AS TaxId,
         tabx.Taxvalue AS TaxValue,
         tabx.currencyid AS CurrencyId,
         tabx.currencyrate AS CurrencyRate,
         CASE
              WHEN xconfigdocumentstypes.CheckingAccountFlow <> {0} THEN sum(tabx.TotalNetAmount) - sum(ifnull(Abs(tabx.TotalIncome),0))
              WHEN xconfigdocumentstypes.CheckingAccountFlow = {0} THEN (-1)*(sum(tabx.TotalNetAmount) - sum(ifnull(Abs(tabx.TotalIncome),0)))
                ELSE 0.0000
          END AS TotalIncome,
         CASE
              WHEN xconfigdocumentstypes.CheckingAccountFlow <> {0} THEN sum(tabx.TotalTaxAmount) - sum(ifnull(Abs(tabx.TotalTaxes),0))
              WHEN xconfigdocumentstypes.CheckingAccountFlow = {0} THEN (-1)*(sum(tabx.TotalTaxAmount) - sum(ifnull(Abs(tabx.TotalTaxes),0)))
                ELSE 0.0000
          END AS TotalTaxes,
         CASE
              WHEN xconfigdocumentstypes.CheckingAccountFlow <> {0} THEN sum(tabx.Total) - sum(ifnull(Abs(tabx.NetAmount),0))
              WHEN xconfigdocumentstypes.CheckingAccountFlow = {0} THEN (-1)*(sum(tabx.Total) - sum(ifnull(Abs(tabx.NetAmount),0)))
                ELSE 0.0000
          END AS DueValue,
         CASE
              WHEN xconfigdocumentstypes.CheckingAccountFlow <> {0} THEN sum(tabx.Total)
              WHEN xconfigdocumentstypes.CheckingAccountFlow = {0} THEN (-1) * sum(tabx.Total)
                ELSE 0.0000
          END AS Total
    FROM (
       SELECT documentsbodys.DocumentTypeId,
             documentsbodys.Serieid,
             documentsbodys.Number,
             documentsbodys.Taxid,
             documentsbodys.taxvalue,
             documentsbodys.currencyid,
             documentsbodys.currencyrate,
             documentsbodys.TotalNetAmount,
             0 AS TotalIncome,
             documentsbodys.TotalTaxAmount,
             0 AS TotalTaxes,
             documentsbodys.totalAmount AS Total,
             0 AS netamount
        FROM documentsbodys
       WHERE documentsbodys.number = <<NUMBER>>
             AND
             documentsbodys.serieid = <<SERIEID>>
             AND
             documentsbodys.documenttypeid = <<DOCUMENTTYPEID>>
      UNION ALL
      SELECT receiptsbodys.Documenttypeid,
             receiptsbodys.serieid,
             receiptsbodys.number,
             receiptstaxdetails.taxid,
             receiptstaxdetails.taxvalue,
             receiptstaxdetails.currencyid,
             receiptstaxdetails.currencyrate,
             0 AS TotalNetamount,
             receiptstaxdetails.TotalIncome,
             0 AS TotalTaxAmount,
             receiptstaxdetails.TotalTaxes,
             0 AS total,
             receiptstaxdetails.netamount
        FROM receiptstaxdetails
             LEFT JOIN receiptsbodys
                   ON receiptsbodys.Guid = receiptstaxdetails.BodyGuid
             LEFT JOIN receiptsheaders
                   ON receiptsheaders.Guid = receiptsbodys.DocumentGuid
       WHERE receiptsbodys.number = <<NUMBER>>
             AND
             receiptsbodys.serieid = <<SERIEID>>
             AND
             receiptsbodys.documenttypeid = <<DOCUMENTTYPEID>>
             AND
             ifnull(receiptsheaders.deleted,0) = 0
   )
   AS tabx
        LEFT JOIN xconfigdocumentstypes
               ON xconfigdocumentstypes.id = tabx.DocumentTypeId
   GROUP BY tabx.taxid; ";

            // string.Format fills every {0}; any other brace added to this SQL would have to be
            // written as {{ or }}, or Format throws FormatException.
            sql = string.Format(sql, ReceiptCheckingAccountFlow.ToString());

            sql = sql.Replace("<<NUMBER>>", number.ToString());
            sql = sql.Replace("<<SERIEID>>", serieId.ToString());
            sql = sql.Replace("<<DOCUMENTTYPEID>>", documentTypeId.ToString());

            return _currentDb.GetDataTable(sql);
        }

        /// <summary>
        /// Maps the invertValues query to entities, keeping every grouped row, including one with a
        /// null tax. Id, Guid and BodyGuid are not in the result and stay at their initial values.
        /// </summary>
        public List<ReceiptTaxDetailBE> GetDocumentTaxPreviousDetailsList(int number, int serieId, int documentTypeId, bool invertValues)
        {

            DataTable dt = this.GetDocumentTaxPreviousDetailsDataTable(number, serieId, documentTypeId,invertValues);

            List<ReceiptTaxDetailBE> result = new List<ReceiptTaxDetailBE>();

            if (dt != null)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow dr = dt.Rows[i];

                    // Null columns leave the matching property at its initial value, with no
                    // explicit 0 as in ReceiptTaxDetailFill; NetAmount is never read because the
                    // query does not return it.
                    ReceiptTaxDetailBE _tempBE = new ReceiptTaxDetailBE();

                    if (!dr.IsNull("CurrencyId"))
                    {
                        _tempBE.CurrencyId = Convert.ToInt32(dr["CurrencyId"].ToString());
                    }

                    if (!dr.IsNull("CurrencyRate"))
                    {
                        _tempBE.CurrencyRate = dr["CurrencyRate"].ToString().StringToDecimal();
                    }

                    if (!dr.IsNull("TaxId"))
                    {
                        _tempBE.TaxId = Convert.ToInt32(dr["TaxId"].ToString());
                    }

                    if (!dr.IsNull("TaxValue"))
                    {
                        _tempBE.TaxValue = dr["TaxValue"].ToString().StringToDecimal();
                    }

                    if (!dr.IsNull("Total"))
                    {
                        _tempBE.Total = dr["Total"].ToString().StringToDecimal();
                    }

                    if (!dr.IsNull("TotalIncome"))
                    {
                        _tempBE.TotalIncome = dr["TotalIncome"].ToString().StringToDecimal();
                    }

                    if (!dr.IsNull("TotalTaxes"))
                    {
                        _tempBE.TotalTaxes = dr["TotalTaxes"].ToString().StringToDecimal();
                    }

                    if (!dr.IsNull("DueValue"))
                    {
                        _tempBE.DueValue = dr["DueValue"].ToString().StringToDecimal();
                    }

                    result.Add(_tempBE);

                }

            }

            return result;
        }

        /// <summary>
        /// Same mapping for the flow-value query, except that it drops rows whose TaxId is 0.
        /// </summary>
        public List<ReceiptTaxDetailBE> GetDocumentTaxPreviousDetailsList(int number, int serieId, int documentTypeId, int ReceiptCheckingAccountFlow)
        {

            DataTable dt = this.GetDocumentTaxPreviousDetailsDataTable(number, serieId, documentTypeId,ReceiptCheckingAccountFlow);

            List<ReceiptTaxDetailBE> result = new List<ReceiptTaxDetailBE>();

            if (dt != null)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow dr = dt.Rows[i];

                    ReceiptTaxDetailBE _tempBE = new ReceiptTaxDetailBE();

                    if (!dr.IsNull("CurrencyId"))
                    {
                        _tempBE.CurrencyId = Convert.ToInt32(dr["CurrencyId"].ToString());
                    }

                    if (!dr.IsNull("CurrencyRate"))
                    {
                        _tempBE.CurrencyRate = dr["CurrencyRate"].ToString().StringToDecimal();
                    }

                    if (!dr.IsNull("TaxId"))
                    {
                        _tempBE.TaxId = Convert.ToInt32(dr["TaxId"].ToString());
                    }

                    

                    if (!dr.IsNull("TaxValue"))
                    {
                        _tempBE.TaxValue = dr["TaxValue"].ToString().StringToDecimal();
                    }

                    if (!dr.IsNull("Total"))
                    {
                        _tempBE.Total = dr["Total"].ToString().StringToDecimal();
                    }

                    if (!dr.IsNull("TotalIncome"))
                    {
                        _tempBE.TotalIncome = dr["TotalIncome"].ToString().StringToDecimal();
                    }

                    if (!dr.IsNull("TotalTaxes"))
                    {
                        _tempBE.TotalTaxes = dr["TotalTaxes"].ToString().StringToDecimal();
                    }

                    if (!dr.IsNull("DueValue"))
                    {
                        _tempBE.DueValue = dr["DueValue"].ToString().StringToDecimal();
                    }

                    // A null TaxId column leaves the property at its initial value, so such a
                    // group is dropped as well if that value is 0.
                    if (_tempBE.TaxId != 0)
                    {
                        result.Add(_tempBE);
                    }
                }

            }

            return result;
        }

        /// <summary>
        /// Turns detail entities into TaxValue objects, one per entry and in the same order; an
        /// empty list gives an empty result.
        /// </summary>
        public List<TaxValue> BuildTaxesFromTaxDetail(List<ReceiptTaxDetailBE> receiptTaxDetails)
        {
            List<TaxValue> taxesList = new List<TaxValue>();

            foreach (var item in receiptTaxDetails)
            {
                TaxValue tax = new TaxValue();

                tax.Id = item.TaxId;
                tax.Tax = item.TaxValue;
                // Code and type come from the entity's TaxCodeHolder and TaxTypeHolder, which
                // nothing in this provider sets.
                tax.TaxCode = item.TaxCodeHolder;
                tax.TaxType = item.TaxTypeHolder;
                tax.TaxIncidenceAmount = item.TotalIncome;
                // TaxTotalAmount is taken from DueValue here, whereas ReceiptDocumentDetailFill
                // takes it from NetAmount.
                tax.TaxTotalAmount = item.DueValue;
                tax.TaxAmount =  item.TotalTaxes;

                taxesList.Add(tax);
            }

            return taxesList;
        }
    }
}
