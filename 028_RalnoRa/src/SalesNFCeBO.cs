/*
 * Stores, reads and deletes rows of the salesnfce table, which are keyed by a document guid, and
 * builds lists of document headers joined with their salesnfce data. Save runs an update or an
 * insert depending on a flag. The two Delete overloads and Get all match on documentguid, and Get
 * and both GetAll methods that return SalesNFCeBE copy columns into that entity. The
 * criteria-based GetAll builds its column list from two table schemas and takes a WHERE clause
 * from GetHeaderConditions, which also adds entries to a shared parameter list. It then runs one
 * UNION ALL query over active and canceled headers and maps each row through FillHeaderList and
 * FillHeaderRow. Most methods log any exception and rethrow it; GetAll(int) and the criteria
 * GetAll let exceptions pass unlogged.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa
{
    /// <summary>
    /// Holds a single database handle and issues hand-written SQL against it. Instances can come
    /// from the public constructor or from the shared instance in GetInstance.
    /// </summary>
    public class SalesNFCeBO
    {
        /// <summary>
        /// Captured once in the constructor, so this instance keeps using the database that was
        /// current at construction even if Db.CurrentDatabase later points elsewhere.
        /// </summary>
        private RalnoRa.Data.DbUniversal _currentDb;
        /// <summary>
        /// Lazily created by GetInstance and then reused for the life of the process.
        /// </summary>
        private static SalesNFCeBO _instance;

        public SalesNFCeBO()
        {
            // Binds this instance to whatever database is current right now; no connection work is
            // done here.
            _currentDb = RalnoRa.Data.Db.CurrentDatabase;
        }


        /// <summary>
        /// The first call creates the shared instance and binds it to the database current at that
        /// moment. Every later call returns that same object, even if the current database has
        /// changed since.
        /// </summary>
        public static SalesNFCeBO GetInstance()
        {
            if (_instance == null)
                _instance = new SalesNFCeBO();

            return _instance;
        }


        /// <summary>
        /// With isNew true it inserts a new row; with isNew false it updates the row whose
        /// documentguid equals sale.DocumentGuid. It returns whatever ExecuteCommand returns. An
        /// update for a guid that has no row is not treated as an error by this code.
        /// </summary>
        public int Save(SalesNFCeBE sale, bool isNew)
        {
            // Both statements share this array, so all seven values are bound whichever branch
            // runs. The update uses @p_documentguid only in its WHERE clause, which means Save can
            // never change a row's document guid.
            var prms = new System.Data.Common.DbParameter[]
            {
                _currentDb.CreateParameter("@p_documentguid", sale.DocumentGuid),
                _currentDb.CreateParameter("@p_accesskey", sale.AccessKey),
                _currentDb.CreateParameter("@p_receiptNumber", sale.ReceiptNumber),
                _currentDb.CreateParameter("@p_qrcode", sale.QRCode),
                _currentDb.CreateParameter("@p_deliveryDate", sale.DeliveryDate),
                _currentDb.CreateParameter("@p_cancelationDate", sale.CancelationDate),
                _currentDb.CreateParameter("@p_status", sale.Status)
            };

            string sql = null;
            if (!isNew)
            {

                // The update rewrites every non-key column, so callers must pass a fully populated
                // entity; any property left at its default overwrites the stored value.
                sql =
                @"
                update salesnfce
                set
                    accesskey = @p_accesskey,
                    receiptnumber = @p_receiptNumber,
                    qrcode = @p_qrcode,
                    deliverydate = @p_deliverydate,
                    cancelationdate = @p_cancelationdate,
                    status = @p_status
                where
                    documentguid = @p_documentguid;
            ";
            }
            else
            {
                // The insert supplies all seven columns from the same entity, so the entity's
                // DocumentGuid becomes the key used later by Get and Delete.
                sql =
                @"
                insert into salesnfce 
                (
                    documentguid, accesskey, receiptnumber,
                    qrcode,deliverydate, cancelationdate,status
                )
                values
                (
                    @p_documentguid, @p_accesskey, @p_receiptNumber,
                    @p_qrcode, @p_deliverydate, @p_cancelationdate, @p_status

                );
            ";
            }

            // The bare throw after logging rethrows the original exception with its stack trace
            // intact, so callers still see the failure.
            try
            {
                var result = _currentDb.ExecuteCommand(sql, prms);
                return result;
            }
            catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
                throw;
            }

        }

        /// <summary>
        /// Removes every salesnfce row whose documentguid equals the entity's DocumentGuid string,
        /// and returns ExecuteCommand's result.
        /// </summary>
        public int Delete(SalesNFCeBE sale)
        {
            var prms = new System.Data.Common.DbParameter[]
            {
                _currentDb.CreateParameter("@p_documentGuid", sale.DocumentGuid),
            };



            string sql =
                @"
                delete from salesnfce
                where
                    documentguid = @p_documentguid;
            ";

            try
            {
                var result = _currentDb.ExecuteCommand(sql, prms);
                return result;
            }
            catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
                throw;
            }

        }

        /// <summary>
        /// Runs the same delete as the other overload, but takes the key from the sales document's
        /// Guid. Guid.ToString() yields the hyphenated lowercase form, so a row stored with the
        /// guid in another text form may not match.
        /// </summary>
        public int Delete(RalnoRa.Entities.SalesDocument document)
        {
            var prms = new System.Data.Common.DbParameter[]
            {
                _currentDb.CreateParameter("@p_documentGuid",  document.Guid.ToString()),
            };



            string sql =
                @"
                delete from salesnfce
                where
                    documentguid = @p_documentguid;
            ";

            try
            {
                var result = _currentDb.ExecuteCommand(sql, prms);
                return result;
            }
            catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
                throw;
            }

        }

        /// <summary>
        /// Returns null when GetDataRow yields no row; otherwise it copies the row's columns into a
        /// new entity. The guid is compared as text produced by Guid.ToString().
        /// </summary>
        public SalesNFCeBE Get(Guid documentGuid)
        {
            var prms = new System.Data.Common.DbParameter[]
            {
                _currentDb.CreateParameter("@p_documentGuid",  documentGuid.ToString()),
            };

            string sql =
           @"
                select  
                    documentguid, accesskey, receiptnumber,
                    qrcode,deliverydate, cancelationdate,status
                    from salesnfce
                    where
                    documentguid = @p_documentguid;
            ";


            try
            {
                SalesNFCeBE result = null;
                // Dates and status are converted from their string form. A null column becomes an
                // empty string, and Convert.ToDateTime or Convert.ToInt32 then throw
                // FormatException, so one null date makes the whole call fail after logging.
                var row = _currentDb.GetDataRow(sql, prms);
                if (row != null)
                {
                    result = new SalesNFCeBE();
                    result.DocumentGuid =  row["documentguid"].ToString();
                    result.AccessKey = row["accesskey"].ToString();
                    result.ReceiptNumber = row["receiptnumber"].ToString();
                    result.QRCode = row["qrcode"].ToString();
                    // Convert.ToDateTime on a string parses with the current culture, so the
                    // stored text must be readable in that culture.
                    result.DeliveryDate =  Convert.ToDateTime(row["deliverydate"].ToString());
                    result.CancelationDate = Convert.ToDateTime(row["cancelationdate"].ToString());
                    result.Status = Convert.ToInt32(row["status"].ToString());

                }

                return result;
            }
            catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Returns every row with the given status as a list. The list is empty, never null, when
        /// no rows match or the table is null. There is no try/catch here, so conversion or
        /// database errors propagate without being logged.
        /// </summary>
        public List<SalesNFCeBE> GetAll(int status)
        {
            var prms = new System.Data.Common.DbParameter[]
            {
                _currentDb.CreateParameter("@p_status", status),
            };

            string sql =
           @"
                select  
                    documentguid, accesskey, receiptnumber,
                    qrcode,deliverydate, cancelationdate,status
                    from salesnfce
                    where
                    status = @p_status;
            ";


            var table = _currentDb.GetDataTable(sql, prms);
            List<SalesNFCeBE> results = new List<SalesNFCeBE>();

            if (table != null)
            {
                // Rows are converted in table order; a null date or status column throws
                // FormatException just as in Get.
                for (int i = 0; i < table.Rows.Count; i++)
                {
                    var row = table.Rows[i];
                    if (row != null)
                    {
                        SalesNFCeBE result = new SalesNFCeBE();
                        result.DocumentGuid = row["documentguid"].ToString();
                        result.AccessKey = row["accesskey"].ToString();
                        result.ReceiptNumber = row["receiptnumber"].ToString();
                        result.QRCode = row["qrcode"].ToString();
                        result.DeliveryDate = Convert.ToDateTime(row["deliverydate"].ToString());
                        result.CancelationDate = Convert.ToDateTime(row["cancelationdate"].ToString());
                        result.Status = Convert.ToInt32(row["status"].ToString());
                        results.Add(result);
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Returns one entity rather than a list: the row GetDataRow yields for the unfiltered
        /// select, or null when it yields none.
        /// </summary>
        public SalesNFCeBE GetAll()
        {

            string sql =
           @"
                select  
                    documentguid, accesskey, receiptnumber,
                    qrcode,deliverydate, cancelationdate,status
                    from salesnfce;
            ";


            try
            {
                SalesNFCeBE result = null;
                var row = _currentDb.GetDataRow(sql);
                if (row != null)
                {
                    result = new SalesNFCeBE();
                    result.DocumentGuid = row["documentguid"].ToString();
                    result.AccessKey = row["accesskey"].ToString();
                    result.ReceiptNumber = row["receiptnumber"].ToString();
                    result.QRCode = row["qrcode"].ToString();
                    result.DeliveryDate = Convert.ToDateTime(row["deliverydate"].ToString());
                    result.CancelationDate = Convert.ToDateTime(row["cancelationdate"].ToString());
                    result.Status = Convert.ToInt32(row["status"].ToString());

                }

                return result;
            }
            catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Returns document headers from both the documentsheaders and docHeadersCanceled tables,
        /// filtered by the criteria and each carrying its salesnfce fields. Headers with no
        /// salesnfce row are still returned.
        /// </summary>
        public List<DocumentHeaderBE> GetAll(DocumentSelectionCriteria criteria)
        {
            // Reads Data.Db.CurrentDatabase directly rather than the captured _currentDb, so it
            // can query a different database than the rest of this instance.
            var Columns = Data.Db.CurrentDatabase.GetTableColumns("documentsheaders");
            Columns.AddRange(Data.Db.CurrentDatabase.GetTableColumns("salesnfce"));
            var selectedColumns = string.Empty;
            for (int i = 0; i < Columns.Count; i++)
            {
                // Skips only a column named exactly "Id". The comma is written after any column
                // whose index is not the last. Example: [Guid, Id, Number] gives "Guid,Number",
                // because Guid gets a comma, Id is skipped, and Number is last.
                if (Columns[i] == "Id") continue;

                selectedColumns += Columns[i];
                if (i < Columns.Count - 1)
                {
                    selectedColumns += ",";
                }
            }
            var prms = new List<System.Data.Common.DbParameter>();
            // Must run before the query is built, because it fills prms. The same clause text, and
            // therefore the same parameter names, is inserted into both halves of the union, so
            // one set of parameters serves both.
            string headerConditions = GetHeaderConditions(criteria, prms);
            // The column list comes from the documentsheaders schema but is also selected from
            // docHeadersCanceled, so that table must expose the same column names. LEFT JOIN keeps
            // headers without a salesnfce row, with nulls in those columns. UNION ALL keeps
            // duplicates, and the ORDER BY applies to the combined result.
            string QUERY = @"SELECT <<HEADERFIELDS>>
                          FROM documentsheaders
                               LEFT JOIN
                               salesnfce ON documentsheaders.Guid = salesnfce.DocumentGuid " + headerConditions + @"
                        UNION ALL
                        SELECT <<HEADERFIELDS>>
                          FROM docHeadersCanceled
                               LEFT JOIN
                               salesnfce ON docHeadersCanceled.Guid = salesnfce.DocumentGuid " + headerConditions + " order by DocumentTypeId, Serieid, number ";


            // Replace substitutes every occurrence, so both SELECT lists receive the same columns,
            // which keeps the column counts of the union equal.
            QUERY = QUERY.Replace("<<HEADERFIELDS>>", selectedColumns);
            var dt = Data.Db.CurrentDatabase.GetDataTable(QUERY, prms.ToArray());
            // FillHeaderRow reads columns by name, so each name it checks must appear in the
            // selected column list or IsNull throws.
            return FillHeaderList(dt);
        }

        /// <summary>
        /// Produces one header per row, in table order. A null table gives an empty list rather
        /// than null.
        /// </summary>
        internal List<RalnoRa.Entities.DocumentHeaderBE> FillHeaderList(System.Data.DataTable dt)
        {
            var result = new List<RalnoRa.Entities.DocumentHeaderBE>();
            if (dt != null)
            {
                foreach (System.Data.DataRow dr in dt.Rows)
                {
                    result.Add(FillHeaderRow(dr));
                }
            }
            return result;
        }

        /// <summary>
        /// A null row yields a header with default values. Otherwise each column is copied only
        /// when it is not null, so null columns keep the property's default value, except for the
        /// few columns given explicit fallbacks below.
        /// </summary>
        internal RalnoRa.Entities.DocumentHeaderBE FillHeaderRow(System.Data.DataRow dr)
        {
            var documentHeader = new RalnoRa.Entities.DocumentHeaderBE();
            if (dr != null)
            {
                // dr.IsNull(name) throws when the row has no such column, so the row must come
                // from a query that selected every column named in this method.
                if (!dr.IsNull("Terminal"))
                {
                    documentHeader.Terminal = Convert.ToInt32(dr["Terminal"].ToString());
                }

                if (!dr.IsNull("Session"))
                {
                    documentHeader.Session = Convert.ToInt32(dr["Session"].ToString());
                }

                if (!dr.IsNull("Shift"))
                {
                    documentHeader.Shift = Convert.ToInt32(dr["Shift"].ToString());
                }

                if (!dr.IsNull("SaleZoneAreaObjectId"))
                {
                    documentHeader.SaleZoneAreaObjectId = Convert.ToInt32(dr["SaleZoneAreaObjectId"].ToString());
                }

                if (!dr.IsNull("SerieId"))
                {
                    documentHeader.SerieId = Convert.ToInt32(dr["SerieId"].ToString());
                }

                if (!dr.IsNull("Number"))
                {
                    documentHeader.Number = Convert.ToInt32(dr["Number"].ToString());
                }

                if (!dr.IsNull("OsDate"))
                {
                    documentHeader.OsDate = Convert.ToDateTime(dr["OsDate"].ToString());
                }

                if (!dr.IsNull("CreationDate"))
                {
                    documentHeader.CreationDate = Convert.ToDateTime(dr["CreationDate"].ToString());
                }

                if (!dr.IsNull("CreationUserId"))
                {
                    documentHeader.CreationUserId = Convert.ToInt32(dr["CreationUserId"].ToString());
                }

                if (!dr.IsNull("CloseUserId"))
                {
                    documentHeader.CloseUserId = Convert.ToInt32(dr["CloseUserId"].ToString());
                }

                if (!dr.IsNull("CloseDate"))
                {
                    documentHeader.CloseDate = Convert.ToDateTime(dr["CloseDate"].ToString());
                }

                if (!dr.IsNull("EntityKeyId"))
                {
                    documentHeader.EntityKeyId = dr["EntityKeyId"].ToString();
                }

                if (!dr.IsNull("EntityDescription"))
                {
                    documentHeader.EntityDescription = dr["EntityDescription"].ToString();
                }

                if (!dr.IsNull("EntityAddress"))
                {
                    documentHeader.EntityAddress = dr["EntityAddress"].ToString();
                }

                if (!dr.IsNull("EntityPostalCode"))
                {
                    documentHeader.EntityPostalCode = dr["EntityPostalCode"].ToString();
                }

                if (!dr.IsNull("EntityCity"))
                {
                    documentHeader.EntityCity = dr["EntityCity"].ToString();
                }

                if (!dr.IsNull("EntityState"))
                {
                    documentHeader.EntityState = dr["EntityState"].ToString();
                }

                if (!dr.IsNull("EntityVat"))
                {
                    documentHeader.EntityVat = dr["EntityVat"].ToString();
                }

                if (!dr.IsNull("CurrencyId"))
                {
                    documentHeader.CurrencyId = Convert.ToInt32(dr["CurrencyId"].ToString());
                }

                if (!dr.IsNull("CurrencyRate"))
                {
                    // Decimal columns are parsed from their string form through
                    // StringUtils.StringToDecimal rather than Convert, unlike the integer and date
                    // columns.
                    documentHeader.CurrencyRate = StringUtils.StringToDecimal(dr["CurrencyRate"].ToString());
                }

                if (!dr.IsNull("Discount"))
                {
                    documentHeader.Discount = dr["Discount"].ToString();
                }

                if (!dr.IsNull("DiscountValue"))
                {
                    documentHeader.DiscountValue = StringUtils.StringToDecimal(dr["DiscountValue"].ToString());
                }

                if (!dr.IsNull("RoundValue"))
                {
                    documentHeader.RoundValue = StringUtils.StringToDecimal(dr["RoundValue"].ToString());
                }

                if (!dr.IsNull("TotalIncome"))
                {
                    // TotalIncome, TotalTaxes and TotalDiscounts are stored as absolute values, so
                    // a stored -12.50 becomes 12.50 and the sign is not kept on the header.
                    documentHeader.TotalIncome = Math.Abs(StringUtils.StringToDecimal(dr["TotalIncome"].ToString()));
                }

                if (!dr.IsNull("TotalTaxes"))
                {
                    documentHeader.TotalTaxes = Math.Abs(StringUtils.StringToDecimal(dr["TotalTaxes"].ToString()));
                }

                if (!dr.IsNull("TotalDiscounts"))
                {
                    documentHeader.TotalDiscounts = Math.Abs(StringUtils.StringToDecimal(dr["TotalDiscounts"].ToString()));
                }

                if (!dr.IsNull("Total"))
                {
                    // Takes the absolute value first, then rounds to two decimals using
                    // Math.Round's default round-half-to-even. Example: -10.125 becomes 10.125 and
                    // then 10.12, because the 2 is already even.
                    documentHeader.Total = Math.Round(Math.Abs(StringUtils.StringToDecimal(dr["Total"].ToString())), 2);
                }

                if (!dr.IsNull("PaymentType"))
                {
                    documentHeader.PaymentType = Convert.ToInt32(dr["PaymentType"].ToString());
                }

                if (!dr.IsNull("DocumentCopy"))
                {
                    documentHeader.DocumentCopy = RalnoRa.Data.DbUtil.GetBoolean(dr["DocumentCopy"]);
                }

                if (!dr.IsNull("Deleted"))
                {
                    documentHeader.Deleted = RalnoRa.Data.DbUtil.GetBoolean(dr["Deleted"]);
                }

                if (!dr.IsNull("TotalCustomers"))
                {
                    documentHeader.TotalCustomers = Convert.ToInt32(dr["TotalCustomers"].ToString());
                }

                if (!dr.IsNull("SignatureHashPT"))
                {
                    documentHeader.SignatureHashPT = dr["SignatureHashPT"].ToString();
                }

                if (!dr.IsNull("SignatureVersionPT"))
                {
                    documentHeader.SignatureVersionPT = Convert.ToInt32(dr["SignatureVersionPT"].ToString());
                }

                if (!dr.IsNull("SignatureStampPT"))
                {
                    documentHeader.SignatureStampPT = dr["SignatureStampPT"].ToString();
                }

                if (!dr.IsNull("NumDocCX"))
                {
                    documentHeader.NumDocCX = Convert.ToInt32(dr["NumDocCX"].ToString());
                }

                if (!dr.IsNull("SubTotalReference"))
                {
                    documentHeader.SubTotalReference = dr["SubTotalReference"].ToString();
                }

                if (!dr.IsNull("DocReference"))
                {
                    documentHeader.DocReference = dr["DocReference"].ToString();
                }

                if (!dr.IsNull("DocumentTypeId"))
                {
                    documentHeader.DocumentTypeId = Convert.ToInt32(dr["DocumentTypeId"].ToString());
                }

                if (!dr.IsNull("DocumentKeyId"))
                {
                    documentHeader.DocumentKeyId = dr["DocumentKeyId"].ToString();
                }

                if (!dr.IsNull("IdShop"))
                {
                    documentHeader.IdShop = Convert.ToInt32(dr["IdShop"].ToString());
                }

                if (!dr.IsNull("DueDate"))
                {
                    // Converted from the raw value rather than its string, unlike the other date
                    // columns, so the value's own type decides how it is converted.
                    documentHeader.DueDate = Convert.ToDateTime(dr["DueDate"]);
                }

                if (!dr.IsNull("LoadPlaceDate"))
                {
                    documentHeader.LoadPlaceDate = Convert.ToDateTime(dr["LoadPlaceDate"].ToString());
                }

                if (!dr.IsNull("UnloadPlaceDate"))
                {
                    documentHeader.UnloadPlaceDate = Convert.ToDateTime(dr["UnloadPlaceDate"].ToString());
                }

                if (!dr.IsNull("LoadPlaceDescription"))
                {
                    documentHeader.LoadPlaceDescription = dr["LoadPlaceDescription"].ToString();
                }

                if (!dr.IsNull("UnloadPlaceDescription"))
                {
                    documentHeader.UnloadPlaceDescription = dr["UnloadPlaceDescription"].ToString();
                }

                if (!dr.IsNull("CarrierDescription"))
                {
                    documentHeader.CarrierDescription = dr["CarrierDescription"].ToString();
                }

                if (!dr.IsNull("NumberPersons"))
                {
                    documentHeader.NumberPersons = Convert.ToInt32(dr["NumberPersons"].ToString());
                }

                if (!dr.IsNull("HoldingTaxValue"))
                {
                    documentHeader.HoldingTaxValue = StringUtils.StringToDecimal(dr["HoldingTaxValue"].ToString());
                }

                if (!dr.IsNull("TotalHoldingTaxes"))
                {
                    documentHeader.TotalHoldingTaxes = StringUtils.StringToDecimal(dr["TotalHoldingTaxes"].ToString());
                }

                if (!dr.IsNull("DueValue"))
                {
                    documentHeader.DueValue = StringUtils.StringToDecimal(dr["DueValue"].ToString());
                }

                if (!dr.IsNull("ATDocCodeId"))
                {
                    documentHeader.ATDocCodeId = dr["ATDocCodeId"].ToString();
                }

                if (!dr.IsNull("StatusReason"))
                {
                    documentHeader.StatusReason = dr["StatusReason"].ToString();
                }

                if (!dr.IsNull("EmissionReason"))
                {
                    documentHeader.EmissionReason = dr["EmissionReason"].ToString();
                }

                if (!dr.IsNull("InvoiceType"))
                {
                    documentHeader.InvoiceType = dr["InvoiceType"].ToString();
                }

                // A null or non-numeric NumberCopies leaves the count at 0, because TryParse sets
                // its out value to 0 when it fails.
                int numberCopies = 0;
                if (!dr.IsNull("NumberCopies"))
                {
                    int.TryParse(dr["NumberCopies"].ToString(), out numberCopies);
                }
                documentHeader.NumberCopies = numberCopies;

                // Read without a null check: a null column turns into an empty string, TryParse
                // fails, and PaymentModeId becomes 0.
                int paymentModeId;
                int.TryParse(dr["PaymentModeId"].ToString(), out paymentModeId);
                documentHeader.PaymentModeId = paymentModeId;

                if (!dr.IsNull("PaymentDivisionDiscount"))
                {
                    documentHeader.PaymentDivisionDiscount = StringUtils.StringToDecimal(dr["PaymentDivisionDiscount"].ToString());
                }

                if (!dr.IsNull("TotalServiceTax"))
                {
                    documentHeader.TotalServiceTax = StringUtils.StringToDecimal(dr["TotalServiceTax"].ToString());
                }

                // Both null and empty text leave Guid at its default. Non-empty text that is not a
                // valid guid makes new Guid throw FormatException, which aborts the whole list.
                if (!dr.IsNull("Guid") && !String.IsNullOrEmpty(dr["Guid"].ToString()))
                {
                    documentHeader.Guid = new Guid(dr["Guid"].ToString());
                }

                if (!dr.IsNull("HasTaxIncludedPrices"))
                {
                    documentHeader.HasTaxIncludedPrices = RalnoRa.Data.DbUtil.GetBoolean(dr["HasTaxIncludedPrices"]);
                }

                if (!dr.IsNull("DiscountPercent1"))
                {
                    documentHeader.DiscountPercent1 = StringUtils.StringToDecimal(dr["DiscountPercent1"].ToString());
                }

                if (!dr.IsNull("DiscountPercent2"))
                {
                    documentHeader.DiscountPercent2 = StringUtils.StringToDecimal(dr["DiscountPercent2"].ToString());
                }

                if (!dr.IsNull("DiscountPercent3"))
                {
                    documentHeader.DiscountPercent3 = StringUtils.StringToDecimal(dr["DiscountPercent3"].ToString());
                }

                if (!dr.IsNull("LineDiscountAmount"))
                {
                    documentHeader.LineDiscountAmount = StringUtils.StringToDecimal(dr["LineDiscountAmount"].ToString());
                }

                if (!dr.IsNull("PaidAmount"))
                {
                    documentHeader.PaidAmount = StringUtils.StringToDecimal(dr["PaidAmount"].ToString());
                }

                if (!dr.IsNull("AdvancementAmount"))
                {
                    documentHeader.AdvancementAmount = StringUtils.StringToDecimal(dr["AdvancementAmount"].ToString());
                }

                if (!dr.IsNull("TotalNetAmount"))
                {
                    documentHeader.TotalNetAmount = StringUtils.StringToDecimal(dr["TotalNetAmount"].ToString());
                }

                if (!dr.IsNull("TotalTaxAmount"))
                {
                    documentHeader.TotalTaxAmount = StringUtils.StringToDecimal(dr["TotalTaxAmount"].ToString());
                }

                if (!dr.IsNull("EntityAddressId"))
                {
                    documentHeader.EntityAddressId = Convert.ToInt32(dr["EntityAddressId"].ToString());
                }

                if (!dr.IsNull("EntityCountry"))
                {
                    documentHeader.EntityCountry = dr["EntityCountry"].ToString();
                }

                if (!dr.IsNull("ExtraDocReference"))
                {
                    documentHeader.ExtraDocReference = dr["ExtraDocReference"].ToString();
                }

                if (!dr.IsNull("CashierFlow"))
                {
                    documentHeader.CashierFlow = Convert.ToInt32(dr["CashierFlow"].ToString());
                }

                // A null TaxRegionId is replaced with 1 rather than being left at the property's
                // default.
                if (!dr.IsNull("TaxRegionId"))
                {
                    documentHeader.TaxRegionId = Convert.ToInt32(dr["TaxRegionId"].ToString());
                }
                else documentHeader.TaxRegionId = 1;

                if (!dr.IsNull("CheckingAccountFlow"))
                {
                    documentHeader.CheckingAccountFlow = Convert.ToInt32(dr["CheckingAccountFlow"].ToString());
                }

                if (!dr.IsNull("PublicRelationsId"))
                {
                    documentHeader.PublicRelationsId = Convert.ToInt32(dr["PublicRelationsId"].ToString());
                }

                if (!dr.IsNull("Points"))
                {
                    documentHeader.Points = StringUtils.StringToDecimal(dr["Points"].ToString());
                }

                if (!dr.IsNull("ClientVat"))
                {
                    documentHeader.ClientVat = dr["ClientVat"].ToString();
                }

                if (!dr.IsNull("CheckSum"))
                {
                    documentHeader.CheckSum = dr["CheckSum"].ToString();
                }

                // The salesnfce columns from here on are null for headers that have no joined row.
                // Each one gets an empty string or NFCeStatus.None, so these holder properties are
                // never left unset.
                if (!dr.IsNull("AccessKey"))
                {
                    documentHeader.SatAccessKeyHolder = dr["AccessKey"].ToString();
                }
                else documentHeader.SatAccessKeyHolder = string.Empty;

                if (!dr.IsNull("QrCode"))
                {
                    documentHeader.SatQrcodeHolder = dr["QrCode"].ToString();
                }
                else documentHeader.SatQrcodeHolder = string.Empty;
                
                if (!dr.IsNull("ReceiptNumber"))
                {
                    documentHeader.NFCeReceiptNumberHolder =  dr["ReceiptNumber"].ToString();
                }
                else documentHeader.NFCeReceiptNumberHolder = string.Empty;

                if (!dr.IsNull("Status"))
                {
                    // The integer is cast directly to the enum, so any stored number is accepted,
                    // including one that is not a named NFCeStatus value.
                    documentHeader.NFCeStatusHolder = (NFCeStatus)Convert.ToInt32(dr["Status"].ToString()); 
                }
                else documentHeader.NFCeStatusHolder = NFCeStatus.None;
            }
            return documentHeader;
        }


        /// <summary>
        /// Builds a WHERE clause from the non-null criteria, joined with AND, and appends any
        /// parameters it needs to prms. Type, series, number, salesman and date values are
        /// formatted into the SQL text; entity keys and invoice types are bound as parameters. It
        /// returns null when no criterion is set, and a null criteria object throws at the first
        /// check.
        /// </summary>
        internal string GetHeaderConditions(RalnoRa.Entities.DocumentSelectionCriteria criteria, List<System.Data.Common.DbParameter> prms)
        {
            List<string> conditions = new List<string>();

            if (criteria.TypeId != null)
            {
                // The value is inserted with string.Format, so the resulting SQL contains its text
                // form, e.g. TypeId 3 gives "DocumentTypeId=3".
                conditions.Add(string.Format("DocumentTypeId={0}", criteria.TypeId));
            }

            if ((criteria.DocumentType != null))
            {
                // The document type is cast to int, so the condition compares against its numeric
                // value, not its name.
                conditions.Add(string.Format("DocumentType = {0}", (int)criteria.DocumentType));
            }

            if (criteria.SeriesId != null)
            {
                conditions.Add(string.Format("SerieId={0}", criteria.SeriesId));
            }

            // Having both bounds produces an inclusive BETWEEN; having only one produces >= or <=.
            // Example: InitialNumber 10 with no final number gives "Number >= 10".
            if (criteria.InitialNumber != null && criteria.FinalNumber != null)
            {
                conditions.Add(string.Format("Number BETWEEN {0} AND {1}", criteria.InitialNumber, criteria.FinalNumber));
            }
            else if (criteria.InitialNumber != null)
            {
                conditions.Add(string.Format("Number >= {0}", criteria.InitialNumber));
            }
            else if (criteria.FinalNumber != null)
            {
                conditions.Add(string.Format("Number <= {0}", criteria.FinalNumber));
            }

            // Entity bounds follow the same three cases as the number range, but the values are
            // bound as @p_initialEntity and @p_finalEntity rather than formatted into the text.
            if (criteria.InitialEntity != null && criteria.FinalEntity != null)
            {
                prms.Add(_currentDb.CreateParameter("@p_initialEntity", criteria.InitialEntity));
                prms.Add(_currentDb.CreateParameter("@p_finalEntity", criteria.FinalEntity));
                conditions.Add("EntityKeyId BETWEEN @p_initialEntity AND @p_finalEntity");
            }
            else if (criteria.InitialEntity != null)
            {
                prms.Add(_currentDb.CreateParameter("@p_initialEntity", criteria.InitialEntity));
                conditions.Add("EntityKeyId >= @p_initialEntity");
            }
            else if (criteria.FinalEntity != null)
            {
                prms.Add(_currentDb.CreateParameter("@p_finalEntity", criteria.FinalEntity));
                conditions.Add("EntityKeyId <= @p_finalEntity");
            }

            // Salesman bounds filter on CreationUserId using the same inclusive three-case pattern
            // as the number range.
            if (criteria.InitialSalesman != null && criteria.FinalSalesman != null)
            {
                conditions.Add(string.Format("CreationUserId BETWEEN {0} AND {1}", criteria.InitialSalesman, criteria.FinalSalesman));
            }
            else if (criteria.InitialSalesman != null)
            {
                conditions.Add(string.Format("CreationUserId >= {0}", criteria.InitialSalesman));
            }
            else if (criteria.FinalSalesman != null)
            {
                conditions.Add(string.Format("CreationUserId <= {0}", criteria.FinalSalesman));
            }

            // Only the yyyy-MM-dd date part is compared against date(CreationDate), so any time of
            // day in the criteria is ignored and both end days are included in full.
            if (criteria.InitialDate != null && criteria.FinalDate != null)
            {
                var initialDate = criteria.InitialDate.Value;
                var finalDate = criteria.FinalDate.Value;

                conditions.Add(string.Format("date(CreationDate) BETWEEN '{0}' AND '{1}'", initialDate.ToString("yyyy-MM-dd"), finalDate.ToString("yyyy-MM-dd")));
            }
            else if (criteria.InitialDate != null)
            {
                var initialDate = criteria.InitialDate.Value;
                conditions.Add(string.Format("date(CreationDate) >= '{0}'", initialDate.ToString("yyyy-MM-dd")));
            }
            else if (criteria.FinalDate != null)
            {
                var finalDate = criteria.FinalDate.Value;
                conditions.Add(string.Format("date(CreationDate) <= '{0}'", finalDate.ToString("yyyy-MM-dd")));
            }

            //Restriction by options
            if (criteria.InvoiceTypes != null && criteria.InvoiceTypes.Count > 0)
            {
                // Each invoice type gets its own numbered parameter. Example: two types give "
                // InvoiceType IN (@p_invoiceType0,@p_invoiceType1) ". A null or empty collection
                // adds no condition at all.
                string[] invoicesTua = criteria.InvoiceTypes.ToArray();

                var invoiceParameterNames = new List<string>();
                for (int i = 0; i < invoicesTua.Length; i++)
                {
                    string parameterName = "@p_invoiceType" + i;
                    prms.Add(_currentDb.CreateParameter(parameterName, invoicesTua[i]));
                    invoiceParameterNames.Add(parameterName);
                }

                conditions.Add(string.Format(" InvoiceType IN ({0}) ", string.Join(",", invoiceParameterNames.ToArray())));
            }

            if (conditions != null && conditions.Count > 0)
            {
                // The leading space lets the clause be appended straight after the JOIN's ON
                // condition in the query text.
                return " WHERE " + string.Join(" AND ", conditions.ToArray());
            }

            // Null concatenates as an empty string in C#, so the query simply has no WHERE clause
            // when no criterion is set.
            return null;
        }
    }
}
