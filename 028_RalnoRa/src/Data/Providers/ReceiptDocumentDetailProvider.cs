/*
 * Reads and writes receipt body rows in the receiptsbodys table through a DbUniversal connection,
 * turning them into ReceiptDocumentDetail or ReceiptBodyBE objects. On reads, each DataRow passes
 * through ReceiptBodyFill, which gives a default to most null columns. ReceiptDocumentDetailFill
 * then copies that body onto a ReceiptDocumentDetail and resolves its currency. Every read
 * left-joins DocumentsHeaders on type, series and number to pick up the invoice Guid, extra
 * reference and notes. Writes go through ReceiptBodyInsert, which also stores the body's tax
 * details, and an update is a delete followed by a fresh insert.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using RalnoRa.Entities;
using RalnoRa.Utils;
using System.Data;
using static RalnoRa.Utils.Localization;
using System.Linq;

namespace RalnoRa.Data.Providers
{
    /// <summary>
    /// Implements IEntityProvider for ReceiptDocumentDetail; the interface's parameterless GetAll
    /// and its Fill throw NotSupportedException here.
    /// </summary>
    public class ReceiptDocumentDetailProvider : IEntityProvider<ReceiptDocumentDetail>
    {
        /// <summary>
        /// Connection used by every command in this class, and handed to the
        /// ReceiptTaxDetailProvider instances created in Delete, ReceiptBodyInsert and
        /// ReceiptDocumentDetailFill.
        /// </summary>
        DbUniversal _currentDb;

        public ReceiptDocumentDetailProvider()
        {
            // Without a context, the shared Db.CurrentDatabase is used.
            _currentDb = Db.CurrentDatabase;
        }

        public ReceiptDocumentDetailProvider(DbUniversal context)
        {
            this._currentDb = context;
        }

        /// <summary>
        /// Removes the body row whose Guid matches the detail, then its tax details. Any failure is
        /// logged and rethrown, so the method either returns true or throws.
        /// </summary>
        public bool Delete(ReceiptDocumentDetail receiptDocumentDetail)
        {
            DbParameter[] dbParameters = new DbParameter[1];
            string commandText = @"delete from receiptsbodys
                    Where Guid = @p_guid;";
            

            try
            {
                // The Guid is passed in its string form, the same form every Guid parameter in
                // this class uses.
                dbParameters[0] = _currentDb.CreateParameter("@p_guid", receiptDocumentDetail.Guid.ToString());

                _currentDb.ExecuteCommand(commandText, dbParameters);
                // Tax details are removed after the body row, on the same connection.
                new ReceiptTaxDetailProvider(_currentDb).Delete(receiptDocumentDetail);

                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Same delete as the ReceiptDocumentDetail overload, keyed by the ReceiptBodyBE's Guid.
        /// ReceiptBodyUpdate relies on it to clear a body and its taxes before reinserting.
        /// </summary>
        public bool Delete(ReceiptBodyBE receiptBody)
        {
            DbParameter[] dbParameters = new DbParameter[1];
            string commandText = @"delete from receiptsbodys
                    Where Guid = @p_guid;";

            try
            {
                dbParameters[0] = _currentDb.CreateParameter("@p_guid", receiptBody.Guid.ToString());

                _currentDb.ExecuteCommand(commandText, dbParameters);
                new ReceiptTaxDetailProvider(_currentDb).Delete(receiptBody);

                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Loads one body by its row Guid and maps it to a ReceiptDocumentDetail. When fullData is
        /// set, it also loads the tax rows and builds tax values from them.
        /// </summary>
        public ReceiptDocumentDetail Get(Guid guid, bool fullData)
        {
            DbParameter[] parameters = new DbParameter[1];
            DataRow dr;

            // The left join keeps body rows that have no matching DocumentsHeaders row.
            // ExtraDocReference, InvoiceGuid and Obs are then null, and ReceiptBodyFill turns them
            // into an empty string or Guid.Empty.
            string SQL = @"select 
                    receiptsbodys.Id,
                    receiptsbodys.Guid, receiptsbodys.DocumentGuid, receiptsbodys.IdHeader, 
					receiptsbodys.DocumentTypeId, receiptsbodys.SerieId, receiptsbodys.Number, 
					receiptsbodys.DocumentTypeDescription, receiptsbodys.CreationDate,
					receiptsbodys.CurrencyId, receiptsbodys.CurrencyRate, receiptsbodys.DueDate, receiptsbodys.Total, receiptsbodys.DueValue, receiptsbodys.NetAmount,
                    receiptsbodys.TotalIncome, receiptsbodys.TotalTaxes, receiptsbodys.HoldingTaxValue, receiptsbodys.TotalHoldingTaxes,
                    dh.ExtraDocReference, dh.Guid as InvoiceGuid, dh.Obs
		          from receiptsbodys Left join DocumentsHeaders as dh on receiptsbodys.DocumentTypeId=dh.DocumentTypeId
                  and receiptsbodys.SerieId=dh.SerieId and receiptsbodys.number=dh.number
		          Where receiptsbodys.Guid = @p_guid";

            try
            {
                parameters[0] = _currentDb.CreateParameter("@p_guid", guid.ToString());
                
                dr = _currentDb.GetDataRow(SQL, parameters);
                // A null row gives a null result from the fill rather than an exception.
                return ReceiptDocumentDetailFill(dr, fullData);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Maps a row in two steps: ReceiptBodyFill parses the columns, then the body's fields are
        /// copied across under their detail names. Returns null for a null row, or when building
        /// the DocumentIdentifier throws.
        /// </summary>
        private ReceiptDocumentDetail ReceiptDocumentDetailFill(DataRow dr, bool fullData)
        {
            if (dr != null)
            {
                ReceiptBodyBE rb = ReceiptBodyFill(dr, fullData);

                if (rb != null)
                {
                    ReceiptDocumentDetail rd = new ReceiptDocumentDetail();
                    // A failure here is logged and becomes a null result, not an exception, so
                    // GetAll can receive null items.
                    try
                    {
                        rd.Document = new DocumentIdentifier();
                        rd.Document.Type = rb.DocumentTypeId;
                        rd.Document.Series = rb.SerieId;
                        rd.Document.Number = rb.Number;
                    }
                    catch (Exception ex)
                    {
                        Log.Write(ex);
                        return null;
                    }

                    rd.DocumentGuid = rb.DocumentGuid;
                    rd.InvoiceGuid = rb.InvoiceGuid;
                    rd.CreationDate = rb.CreationDate;
                    rd.DocumentTypeDescription = rb.DocumentTypeDescription;
                    rd.DueDate = rb.DueDate;
                    rd.DueValue = rb.DueValue;
                    // The Guid is the stored row Guid.
                    rd.Guid = rb.Guid;
                    rd.HeaderId = rb.IdHeader;
                    // Amounts are renamed on the way: TotalHoldingTaxes becomes HoldingTaxAmount,
                    // HoldingTaxValue becomes the percentage, NetAmount becomes PaidAmount,
                    // TotalIncome becomes PaidNetAmount and TotalTaxes becomes PaidTaxAmount. Save
                    // maps the paid amounts and the percentage back.
                    rd.HoldingTaxAmount = rb.TotalHoldingTaxes;
                    rd.HoldingTaxPercentage = rb.HoldingTaxValue;
                    // Default currency, replaced below whenever CurrencyId is not negative.
                    rd.Currency = GlobalVars.GlobalActualCurrency;
                    // SystemEntryDate and CreationDate both take the stored CreationDate.
                    rd.SystemEntryDate = rb.CreationDate;
                    rd.Total = rb.Total;
                    rd.PaidAmount = rb.NetAmount;
                    rd.PaidNetAmount = rb.TotalIncome;
                    rd.PaidTaxAmount = rb.TotalTaxes;
                    rd.ExtraDocReference = rb.ExtraDocReference;
                    rd.DocumentObs = rb.DocumentObs;

                    // ReceiptBodyFill turns a null CurrencyId into 0, so rows without a currency
                    // also take this branch. Example: CurrencyId 2 with rate 1.5 uses currency 2
                    // from GlobalCurrencyList if it is there, and sets its EuroConvertionRate to
                    // 1.5.
                    if (rb.CurrencyId >= 0)
                    {
                        // SingleOrDefault throws if the list holds two currencies with this Id. A
                        // match is the list's own instance, so setting its rate below changes the
                        // object held in GlobalCurrencyList.
                        DocumentCurrencyBE currency = GlobalVars.GlobalCurrencyList.SingleOrDefault(x => x.Id == rb.CurrencyId);
                        if (currency != null)
                        {
                            rd.Currency = currency;
                            rd.Currency.EuroConvertionRate = rb.CurrencyRate;
                        }
                        else
                        {
                            // An Id missing from the list still yields a currency object, carrying
                            // only the Id and the stored rate.
                            rd.Currency = new DocumentCurrencyBE();
                            rd.Currency.Id = rb.CurrencyId;
                            rd.Currency.EuroConvertionRate = rb.CurrencyRate;
                        }
                    }

                    // Tax values are built only when the body loaded its tax detail list, which
                    // ReceiptBodyFill does only under fullData.
                    if (fullData && rb.ReceiptTaxDetailList != null)
                    {
                        rd.TaxValues = new ReceiptTaxDetailProvider(_currentDb).BuildTaxesFromTaxDetail(rb.ReceiptTaxDetailList);
                    }

                    return rd;
                }
            }

            return null;
        }

        /// <summary>
        /// Copies each column of a receiptsbodys row into a ReceiptBodyBE. Null columns become 0,
        /// an empty string, DateTime.MinValue or Guid.Empty, except Id, Guid and DocumentGuid,
        /// which are left unset. Numbers pass through ToString before Convert or
        /// StringUtils.StringToDecimal parses them.
        /// </summary>
        private ReceiptBodyBE ReceiptBodyFill(DataRow dr, bool fullData)
        {
            if (dr != null)
            {
                ReceiptBodyBE rb = new ReceiptBodyBE();

                if (!dr.IsNull("Id"))
                {
                    rb.Id = Convert.ToInt32(dr["Id"].ToString());
                }

                if (!dr.IsNull("Guid"))
                {
                    rb.Guid = new Guid(dr["Guid"].ToString());
                }

                if (!dr.IsNull("DocumentGuid"))
                {
                    rb.DocumentGuid = new Guid(dr["DocumentGuid"].ToString());
                }

                if (!dr.IsNull("IdHeader"))
                {
                    rb.IdHeader = Convert.ToInt32(dr["IdHeader"].ToString());
                }
                else
                {
                    rb.IdHeader = 0;
                }

                if (!dr.IsNull("DocumentTypeId"))
                {
                    rb.DocumentTypeId = Convert.ToInt32(dr["DocumentTypeId"].ToString());
                }
                else
                {
                    rb.DocumentTypeId = 0;
                }

                if (!dr.IsNull("SerieId"))
                {
                    rb.SerieId = Convert.ToInt32(dr["SerieId"].ToString());
                }
                else
                {
                    rb.SerieId = 0;
                }

                if (!dr.IsNull("Number"))
                {
                    rb.Number = Convert.ToInt32(dr["Number"].ToString());
                }
                else
                {
                    rb.Number = 0;
                }

                if (!dr.IsNull("DocumentTypeDescription"))
                {
                    rb.DocumentTypeDescription = dr["DocumentTypeDescription"].ToString();
                }
                else
                {
                    rb.DocumentTypeDescription = "";
                }

                if (!dr.IsNull("CreationDate"))
                {
                    rb.CreationDate = Convert.ToDateTime(dr["CreationDate"].ToString());
                }
                else
                {
                    // A null date becomes DateTime.MinValue rather than staying null.
                    rb.CreationDate = DateTime.MinValue;
                }

                if (!dr.IsNull("CurrencyId"))
                {
                    rb.CurrencyId = Convert.ToInt32(dr["CurrencyId"].ToString());
                }
                else
                {
                    rb.CurrencyId = 0;
                }

                if (!dr.IsNull("CurrencyRate"))
                {
                    rb.CurrencyRate = StringUtils.StringToDecimal(dr["CurrencyRate"].ToString());
                }
                else
                {
                    rb.CurrencyRate = 0;
                }

                if (!dr.IsNull("Total"))
                {
                    rb.Total = StringUtils.StringToDecimal(dr["Total"].ToString());
                }
                else
                {
                    rb.Total = 0;
                }

                if (!dr.IsNull("DueValue"))
                {
                    rb.DueValue = StringUtils.StringToDecimal(dr["DueValue"].ToString());
                }
                else
                {
                    rb.DueValue = 0;
                }

                if (!dr.IsNull("NetAmount"))
                {
                    rb.NetAmount = StringUtils.StringToDecimal(dr["NetAmount"].ToString());
                }
                else
                {
                    rb.NetAmount = 0;
                }

                if (!dr.IsNull("DueDate"))
                {
                    rb.DueDate = Convert.ToDateTime(dr["DueDate"].ToString());
                }
                else
                {
                    rb.DueDate = DateTime.MinValue;
                }

                if (!dr.IsNull("TotalIncome"))
                {
                    rb.TotalIncome = StringUtils.StringToDecimal(dr["TotalIncome"].ToString());
                }
                else
                {
                    rb.TotalIncome = 0;
                }

                if (!dr.IsNull("TotalTaxes"))
                {
                    rb.TotalTaxes = StringUtils.StringToDecimal(dr["TotalTaxes"].ToString());
                }
                else
                {
                    rb.TotalTaxes = 0;
                }

                if (!dr.IsNull("HoldingTaxValue"))
                {
                    rb.HoldingTaxValue = StringUtils.StringToDecimal(dr["HoldingTaxValue"].ToString());
                }
                else
                {
                    rb.HoldingTaxValue = 0;
                }

                if (!dr.IsNull("TotalHoldingTaxes"))
                {
                    rb.TotalHoldingTaxes = StringUtils.StringToDecimal(dr["TotalHoldingTaxes"].ToString());
                }
                else
                {
                    rb.TotalHoldingTaxes = 0;
                }

                if (!dr.IsNull("ExtraDocReference"))
                {
                    rb.ExtraDocReference = dr["ExtraDocReference"].ToString();
                }
                else
                {
                    rb.ExtraDocReference = "";
                }

                if (!dr.IsNull("Obs"))
                {
                    rb.DocumentObs = dr["Obs"].ToString();
                }
                else
                {
                    rb.DocumentObs = "";
                }

                // IsNullOrNotExists also accepts a row that has no InvoiceGuid column at all.
                if(!dr.IsNullOrNotExists("InvoiceGuid"))
                {
                    rb.InvoiceGuid = new Guid(dr["InvoiceGuid"].ToString());
                }
                else
                {
                    rb.InvoiceGuid = Guid.Empty;
                }

                // With fullData, the body's tax detail list is loaded through
                // ReceiptTaxDetailProvider.GetAll.
                if (fullData)
                {
                    rb.ReceiptTaxDetailList = new ReceiptTaxDetailProvider().GetAll(rb);
                }
                return rb;
            }
            return null;
        }

        /// <summary>
        /// Returns the details of every body whose DocumentGuid equals the document's Guid, in the
        /// order the table returns them. An empty or null table gives an empty list, and a row
        /// whose fill fails adds a null entry.
        /// </summary>
        public List<ReceiptDocumentDetail> GetAll(ReceiptDocument document, bool fullData)
        {
            List<ReceiptDocumentDetail> detailItemList = new List<ReceiptDocumentDetail>();
            DbParameter[] parameters = new DbParameter[1];
            string SQL = @"select 
                    receiptsbodys.Id,
					receiptsbodys.Guid, receiptsbodys.DocumentGuid, receiptsbodys.IdHeader, 
					receiptsbodys.DocumentTypeId, receiptsbodys.SerieId, receiptsbodys.Number, 
					receiptsbodys.DocumentTypeDescription, receiptsbodys.CreationDate,
					receiptsbodys.CurrencyId, receiptsbodys.CurrencyRate, receiptsbodys.DueDate, receiptsbodys.Total, receiptsbodys.DueValue, receiptsbodys.NetAmount,
                    receiptsbodys.TotalIncome, receiptsbodys.TotalTaxes, receiptsbodys.HoldingTaxValue, receiptsbodys.TotalHoldingTaxes,
                    dh.ExtraDocReference, dh.Guid as InvoiceGuid, dh.Obs
		          from receiptsbodys Left join DocumentsHeaders as dh on receiptsbodys.DocumentTypeId=dh.DocumentTypeId
                  and receiptsbodys.SerieId=dh.SerieId and receiptsbodys.number=dh.number
		          Where receiptsbodys.DocumentGuid = @p_guid";
            DataRow dr;
            DataTable dt = null;

            try
            {
                parameters[0] = _currentDb.CreateParameter("@p_guid", document.Guid.ToString());

                dt = _currentDb.GetDataTable(SQL, parameters);
                if (dt != null)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        dr = dt.Rows[i];
                        detailItemList.Add(ReceiptDocumentDetailFill(dr, fullData));
                    }
                }

                return detailItemList;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Same query as the ReceiptDocument overload, keyed by the header's Guid, but returns the
        /// parsed ReceiptBodyBE objects without turning them into details.
        /// </summary>
        public List<ReceiptBodyBE> GetAll(ReceiptHeaderBE receiptsHeader, bool fullData)
        {
            List<ReceiptBodyBE> detailItemList = new List<ReceiptBodyBE>();
            DbParameter[] parameters = new DbParameter[1];
            string SQL = @"select 
                    receiptsbodys.Id,
					receiptsbodys.Guid, receiptsbodys.DocumentGuid, receiptsbodys.IdHeader, 
					receiptsbodys.DocumentTypeId, receiptsbodys.SerieId, receiptsbodys.Number, 
					receiptsbodys.DocumentTypeDescription, receiptsbodys.CreationDate,
					receiptsbodys.CurrencyId, receiptsbodys.CurrencyRate, receiptsbodys.DueDate, receiptsbodys.Total, receiptsbodys.DueValue, receiptsbodys.NetAmount,
                    receiptsbodys.TotalIncome, receiptsbodys.TotalTaxes, receiptsbodys.HoldingTaxValue, receiptsbodys.TotalHoldingTaxes,
                    dh.ExtraDocReference, dh.Guid as InvoiceGuid, dh.Obs
		          from receiptsbodys Left join DocumentsHeaders as dh on receiptsbodys.DocumentTypeId=dh.DocumentTypeId
                  and receiptsbodys.SerieId=dh.SerieId and receiptsbodys.number=dh.number
		          Where receiptsbodys.DocumentGuid = @p_guid";
            DataRow dr;
            DataTable dt = null;

            try
            {
                parameters[0] = _currentDb.CreateParameter("@p_guid", receiptsHeader.Guid.ToString());

                dt = _currentDb.GetDataTable(SQL, parameters);
                if (dt != null)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        dr = dt.Rows[i];
                        detailItemList.Add(ReceiptBodyFill(dr, fullData));
                    }
                }

                return detailItemList;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Builds a ReceiptBodyBE from the detail, then inserts or updates it. detail.Document, its
        /// TypeEntity and detail.Currency must be set, and detail.OldTaxes must be a list because
        /// ReceiptBodyInsert loops over it.
        /// </summary>
        public bool Save(ReceiptDocumentDetail detail, bool isNew)
        {
            ReceiptBodyBE body = new ReceiptBodyBE();
            body.Number = detail.Document.Number;
            body.SerieId = detail.Document.Series;
            body.DocumentTypeId = detail.Document.Type;
            body.DocumentGuid = detail.DocumentGuid;
            body.Guid = detail.Guid;
            body.InvoiceGuid = detail.InvoiceGuid;

            body.ParentGuid = detail.ParentGuid;
            // The tax rows saved with the body come from the detail's OldTaxes list.
            body.ReceiptTaxDetailList = detail.OldTaxes;
            body.NetAmount = detail.PaidAmount;
            body.TotalIncome = detail.PaidNetAmount;
            body.TotalTaxes = detail.PaidTaxAmount;
            body.CurrencyId = detail.Currency.Id;
            body.CurrencyRate = detail.Currency.EuroConvertionRate;
            body.CreationDate = detail.SystemEntryDate;
            body.DueDate = detail.DueDate;
            body.Total = detail.Total;

            body.DueValue = detail.DueValue;

            // The description comes from the document type entity, not from the detail's own
            // DocumentTypeDescription.
            body.DocumentTypeDescription = detail.Document.TypeEntity.Description;
            body.TotalHoldingTaxes = detail.PaidHoldingTaxAmount;
            body.HoldingTaxValue = detail.HoldingTaxPercentage;

            if (isNew)
            {
                return ReceiptBodyInsert(body);
            }
            else
            {
                return ReceiptBodyUpdate(body);
            }
        }

        /// <summary>
        /// Chooses insert or update for a body that is already a ReceiptBodyBE.
        /// </summary>
        public bool Save(ReceiptBodyBE receiptBody, bool isNew)
        {
            if (isNew)
            {
                return ReceiptBodyInsert(receiptBody);
            }
            else
            {
                return ReceiptBodyUpdate(receiptBody);
            }
        }

        /// <summary>
        /// Inserts one body row and its tax details. The table supplies Id, and the trailing select
        /// returns the highest Id, which is taken as the new body's Id. Throws if
        /// ReceiptTaxDetailList is null; errors are logged and rethrown.
        /// </summary>
        public bool ReceiptBodyInsert(ReceiptBodyBE receiptBody)
        {
            DbParameter[] dbParameters = new DbParameter[19];
            string commandText = @"insert into receiptsbodys
		          (
					IdHeader, 
					DocumentTypeId, SerieId, Number, 
					CreationDate, DocumentTypeDescription, 
					CurrencyId, CurrencyRate, 
					DueDate, Total, DueValue, NetAmount,
                    TotalIncome, TotalTaxes, HoldingTaxValue, TotalHoldingTaxes, Guid, DocumentGuid
		          )
		          values
		          (
    				@p_IdHeader, @p_DocumentTypeId, @p_SerieId, @p_Number, @p_CreationDate, @p_DocumentTypeDescription,
                    @p_CurrencyId, @p_CurrencyRate, @p_DueDate, @p_Total, @p_DueValue, @p_NetAmount,
                    @p_totalIncome, @p_totalTaxes, @p_holdingTaxValue, @p_totalHoldingTaxes, @p_guid, @p_documentGuid
		          );
                  select max(Id) as Id from ReceiptsBodys;";

            try
            {
                dbParameters[0] = _currentDb.CreateParameter("@p_Id", receiptBody.Id);
                dbParameters[1] = _currentDb.CreateParameter("@p_IdHeader", receiptBody.IdHeader);
                dbParameters[2] = _currentDb.CreateParameter("@p_DocumentTypeId", receiptBody.DocumentTypeId);
                dbParameters[3] = _currentDb.CreateParameter("@p_SerieId", receiptBody.SerieId);
                dbParameters[4] = _currentDb.CreateParameter("@p_Number", receiptBody.Number);
                dbParameters[5] = _currentDb.CreateParameter("@p_CreationDate", receiptBody.CreationDate);
                dbParameters[6] = _currentDb.CreateParameter("@p_DocumentTypeDescription", receiptBody.DocumentTypeDescription);
                dbParameters[7] = _currentDb.CreateParameter("@p_CurrencyId", receiptBody.CurrencyId);
                dbParameters[8] = _currentDb.CreateParameter("@p_CurrencyRate", receiptBody.CurrencyRate);
                dbParameters[9] = _currentDb.CreateParameter("@p_DueDate", receiptBody.DueDate);
                dbParameters[10] = _currentDb.CreateParameter("@p_Total", receiptBody.Total);
                dbParameters[11] = _currentDb.CreateParameter("@p_DueValue", receiptBody.DueValue);
                dbParameters[12] = _currentDb.CreateParameter("@p_NetAmount", receiptBody.NetAmount);
                dbParameters[13] = _currentDb.CreateParameter("@p_totalIncome", receiptBody.TotalIncome);
                dbParameters[14] = _currentDb.CreateParameter("@p_totalTaxes", receiptBody.TotalTaxes);
                dbParameters[15] = _currentDb.CreateParameter("@p_holdingTaxValue", receiptBody.HoldingTaxValue);
                dbParameters[16] = _currentDb.CreateParameter("@p_totalHoldingTaxes", receiptBody.TotalHoldingTaxes);
                dbParameters[17] = _currentDb.CreateParameter("@p_guid", receiptBody.Guid.ToString());
                // Guids are stored as text, matching the string form used in the Where clauses of
                // the reads and deletes.
                dbParameters[18] = _currentDb.CreateParameter("@p_documentGuid", receiptBody.DocumentGuid.ToString());

                DataRow dr = _currentDb.GetDataRow(commandText, dbParameters);
                int number = Convert.ToInt32(dr[0].ToString());

                // A negative Id from the select is treated as a failed insert.
                if (number < 0)
                {
                    throw new Exception("Invalid Body Id");
                }

                //grava impostos detalhe
                ReceiptTaxDetailProvider receiptTaxDetailProvider = new ReceiptTaxDetailProvider(_currentDb);

                // Example: a body given Id 40 with two tax rows saves both rows with IdBody 40.
                for (int j = 0; j < receiptBody.ReceiptTaxDetailList.Count; j++)
                {
                    receiptBody.ReceiptTaxDetailList[j].IdBody = number;
                    // Each tax detail is saved as new, which is why ReceiptBodyUpdate deletes the
                    // old tax rows first.
                    receiptTaxDetailProvider.Save(receiptBody.ReceiptTaxDetailList[j], true);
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
        /// Updates by deleting the body and its tax rows, then inserting the body again. The Guid
        /// stays the same, but the row receives a new Id, and the tax rows are rewritten from
        /// receiptBody.ReceiptTaxDetailList.
        /// </summary>
        public bool ReceiptBodyUpdate(ReceiptBodyBE receiptBody)
        {
            try
            {
                //apaga impostos detalhe
                if (this.Delete(receiptBody))
                {
                    return ReceiptBodyInsert(receiptBody);
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Takes the Guid as text. Text that does not parse returns null instead of throwing, and a
        /// valid Guid loads with full data.
        /// </summary>
        public ReceiptDocumentDetail Get(string id)
        {
            System.Guid guid;
            return System.Guid.TryParse(id, out guid) ? Get(guid, true) : null;
        }

        /// <summary>
        /// Listing every detail without a parent document is not supported.
        /// </summary>
        public List<ReceiptDocumentDetail> GetAll()
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Filling an existing entity is not supported.
        /// </summary>
        public void Fill(ReceiptDocumentDetail Entity)
        {
            throw new System.NotSupportedException();
        }
    }
}
