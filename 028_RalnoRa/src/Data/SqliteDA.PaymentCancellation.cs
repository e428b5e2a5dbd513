/*
 * Reads and changes sales documents in the SQLite store so that a closed payment can be listed and
 * cancelled. GetHeaderDocumentRelationList and GetAllRelationsOf read DocumentsRelations from both
 * sides of a link. GetCancelObjectsList builds one CancelObjectBE per closed document of the
 * session date, and CancelPayment takes such an object, may copy its lines back onto a sale zone
 * table, and then moves its header and lines into DocHeadersCanceled and DocBodysCanceled. Most
 * queries are built as text with <<NAME>> placeholders filled by string Replace, while
 * GetAllRelationsOf and CheckingAccountCardsInsert bind named SqliteParameter values. Shared state
 * read here includes GlobalVars.SessionDate, GlobalVars.GlobalEmployeeNumber, IniFile.Terminal and
 * Constant.ApplicationName.
 */
using System;
using System.Collections.Generic;
using System.Data;
using RalnoRa.Entities;
using Mono.Data.Sqlite;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    /// <summary>
    /// Sqlite da.
    /// </summary>
    public partial class SqliteDA
    {
        #region Public Methods
        

        /// <summary>
        /// Gets the header document relation list.
        /// </summary>
        /// <returns>The header document relation list.</returns>
        /// <param name="number">Number.</param>
        /// <param name="serieId">Serie identifier.</param>
        /// <param name="documentTypeId">Document type identifier.</param>
        public List<DocumentsRelationsBE> GetHeaderDocumentRelationList(int number, int serieId, int documentTypeId)
        {
            // Returned as is when the query finds no rows, so callers get an empty list rather
            // than null.
            List<DocumentsRelationsBE> results = new List<DocumentsRelationsBE>();

            // DHAM stacks the three header tables with UNION ALL, so a document is found whether
            // it is live, manual or cancelled. The join and the WHERE both use the relation's own
            // Number, SerieId and DocumentTypeId, not the Related columns. This means
            // RelatedCreationDate is the creation date of the document passed in. Because the
            // WHERE tests DHAM columns, relations with no matching header in any of the three
            // tables drop out. A document present in two of these tables yields each relation
            // twice.
            String Sql =
                @"SELECT DocumentsRelations.Id AS Id,
						       DocumentsRelations.DocumentTypeId AS DocumentTypeId,
						       DocumentsRelations.SerieId AS SerieId,
						       DocumentsRelations.Number AS Number,
						       RelatedDocumentTypeId,
						       RelatedSerieId,
						       RelatedNumber,
						       KeyId AS RelatedKeyId,
						       DHAM.CreationDate AS RelatedCreationDate
						  FROM DocumentsRelations
						       LEFT JOIN XconfigDocumentsTypes
						              ON XconfigDocumentsTypes.Id = DocumentsRelations.RelatedDocumentTypeId
						       LEFT JOIN (
						    SELECT Number,
						           SerieId,
						           DocumentTypeId,
						           Creationdate
						      FROM DocumentsHeaders
						    UNION ALL
						    SELECT Number,
						           SerieId,
						           DocumentTypeId,
						           Creationdate
						      FROM DocHeadersManual
						    UNION ALL
						    SELECT Number,
						           SerieId,
						           DocumentTypeId,
						           Creationdate
						      FROM DocHeadersCanceled
						)
						AS DHAM
						              ON DHAM.Number = DocumentsRelations.Number
						AND
						DHAM.SerieId = DocumentsRelations.SerieId
						AND
						DHAM.DocumentTypeId = DocumentsRelations.DocumentTypeId
						 WHERE DHAM.Number = '<<NUMBER>>'
						       AND
						       DHAM.SerieId = '<<SERIEID>>'
						       AND
						       DHAM.DocumentTypeId = '<<DOCUMENTTYPEID>>';";

            // The integers are written inside quotes in the query. For example, number 15, serieId
            // 2 and documentTypeId 3 give DHAM.Number = '15' AND DHAM.SerieId = '2' AND
            // DHAM.DocumentTypeId = '3'.
            Sql = Sql.Replace("<<NUMBER>>", number.ToString());
            Sql = Sql.Replace("<<SERIEID>>", serieId.ToString());
            Sql = Sql.Replace("<<DOCUMENTTYPEID>>", documentTypeId.ToString());

            try
            {
                // Runs through this instance's GetDataTable overload without parameters, since all
                // values are already in the text.
                DataTable records = GetDataTable(Sql);

                for (int i = 0; i < records.Rows.Count; i++)
                {
                    DataRow row = records.Rows[i];

                    // A new entity per row, so each relation in the list is a separate object.
                    DocumentsRelationsBE relation = new DocumentsRelationsBE();

                    // Id is converted without a null check. A DBNull here gives an empty string,
                    // which makes Convert.ToInt32 throw, and the exception goes to the catch
                    // below.
                    relation.Id = Convert.ToInt32(row["Id"].ToString());

                    // Each remaining column is assigned only when it is not DBNull, so a null
                    // column leaves that property at its default.
                    if(!row.IsNull("DocumentTypeId"))
                    {
                        relation.DocumentTypeId = Convert.ToInt32(row["DocumentTypeId"].ToString());
                    }

                    if(!row.IsNull("SerieId"))
                    {
                        relation.SerieId = Convert.ToInt32(row["SerieId"].ToString());
                    }

                    if(!row.IsNull("Number"))
                    {
                        relation.Number = Convert.ToInt32(row["Number"].ToString());
                    }

                    if(!row.IsNull("RelatedDocumentTypeId"))
                    {
                        relation.RelatedDocumentTypeId = Convert.ToInt32(row["RelatedDocumentTypeId"].ToString());
                    }

                    if(!row.IsNull("RelatedSerieId"))
                    {
                        relation.RelatedSerieId = Convert.ToInt32(row["RelatedSerieId"].ToString());
                    }

                    if(!row.IsNull("RelatedNumber"))
                    {
                        relation.RelatedNumber = Convert.ToInt32(row["RelatedNumber"].ToString());
                    }

                    if(!row.IsNull("RelatedKeyId"))
                    {
                        // Kept as text, unlike the numeric columns.
                        relation.RelatedKeyId = row["RelatedKeyId"].ToString();
                    }
                    
                    if(!row.IsNull("RelatedCreationDate"))
                    {
                        // The value is turned into text and parsed back with Convert.ToDateTime,
                        // so the text form must be readable in the current culture.
                        relation.RelatedCreationDate = Convert.ToDateTime(row["RelatedCreationDate"].ToString());
                    }

                    // Rows are added in the order GetDataTable returns them; the query has no
                    // ORDER BY.
                    results.Add(relation);
                }

                return results;
            }
            catch(Exception ex)
            {
                // Logs the exception and rethrows it, so callers see the failure instead of a
                // partial list.
                Log.Write(ex);
                throw ex;
            }
        }


        /// <summary>
        /// Gets all relations of.
        /// </summary>
        /// <returns>The all relations of.</returns>
        /// <param name="documentTypeId">Document type identifier.</param>
        /// <param name="serieId">Serie identifier.</param>
        /// <param name="number">Number.</param>
        public List<DocumentsRelationsBE> GetAllRelationsOf(int documentTypeId, int serieId, int number)
        {
            // Looks at links from the other side of GetHeaderDocumentRelationList: it returns the
            // relations whose Related columns point at the given document. Errors are logged and
            // swallowed, so the caller gets a list that may be empty or partial.
            var results = new List<DocumentsRelationsBE>();

            SqliteParameter[] parameters = new SqliteParameter[3];

            // Named parameters carry the three keys, so no text substitution is done here.
            string sql = @"
				select 
					id,DocumentTypeId, SerieId, Number, RelatedDocumentTypeId, RelatedSerieId, RelatedNumber
					from DocumentsRelations
					where
						(RelatedDocumentTypeId = @p_documentTypeId and RelatedSerieId = @p_serieId and RelatedNumber = @p_number);";

            // Each key is bound as Int32; the parameter names match the @p_ placeholders in the
            // WHERE clause.
            parameters[0] = new SqliteParameter("@p_documentTypeId", DbType.Int32);
            parameters[0].Value = documentTypeId;

            parameters[1] = new SqliteParameter("@p_serieId", DbType.Int32);
            parameters[1].Value = serieId;

            parameters[2] = new SqliteParameter("@p_number", DbType.Int32);
            parameters[2].Value = number;

            try
            {
                DataTable data = GetDataTable(sql, parameters);
               
                // Guarded against a null table; when it is null the empty list is returned.
                if(data != null)
                {
                    for (int i = 0; i < data.Rows.Count; i++)
                    {
                        DocumentsRelationsBE relation = new DocumentsRelationsBE();

                        // No IsNull checks here. A null in any of the seven columns makes
                        // Convert.ToInt32 of an empty string throw, and the list keeps only the
                        // rows converted before it.
                        relation.Id = Convert.ToInt32(data.Rows[i]["Id"].ToString());
                        relation.DocumentTypeId = Convert.ToInt32(data.Rows[i]["DocumentTypeId"].ToString());
                        relation.SerieId = Convert.ToInt32(data.Rows[i]["SerieId"].ToString());
                        relation.Number = Convert.ToInt32(data.Rows[i]["Number"].ToString());
                        relation.RelatedDocumentTypeId = Convert.ToInt32(data.Rows[i]["RelatedDocumentTypeId"].ToString());
                        relation.RelatedSerieId = Convert.ToInt32(data.Rows[i]["RelatedSerieId"].ToString());
                        relation.RelatedNumber = Convert.ToInt32(data.Rows[i]["RelatedNumber"].ToString());

                        results.Add(relation);
                    }
                }
            }
            catch(Exception ex)
            {
                // Only logged, not rethrown, which is why this method cannot fail outward.
                Log.Write(ex);
            }
            
            return results;
        }



        /// <summary>
        /// Gets the cancel objects list.
        /// </summary>
        /// <returns>The cancel objects list.</returns>
        /// <param name="terminalOnly">If set to <c>true</c> terminal only.</param>
        /// <param name="userOnly">If set to <c>true</c> user only.</param>
        /// <param name="table">Table.</param>
        public List<CancelObjectBE> GetCancelObjectsList(bool terminalOnly, bool userOnly, int table)
        {
            // Filled in query order and returned even when empty.
            List<CancelObjectBE> list = new List<CancelObjectBE>();
            // Reused for every row. The query below keeps documents from DocumentsHeaders only,
            // closed within the session day, not deleted and with a close user, newest number
            // first. ifnull turns missing descriptions and user names into empty strings.
            CancelObjectBE    cancelObject;

            // Somente vendas normais!!!
            String Sql = "select " +
                      "    DocumentsHeaders.SaleZoneAreaObjectId, " +
                      "    DocumentsHeaders.Number, " +
                      "    DocumentsHeaders.SerieId, " +
                      "    DocumentsHeaders.DocumentTypeId, " +
                      "    ifnull(XConfigDocumentsTypes.Description,'') as DocumentDescription, " +
                      "    DocumentsHeaders.CloseDate, " +
                      "    DocumentsHeaders.Terminal, " +
                      "    ifnull(XConfigTerminals.Description,'') as TerminalDescription, " +
                      "    DocumentsHeaders.CloseUserId, " +
                      "    ifnull(Users.Name,'') as UserName, " +
                      "    EntityKeyId, "+
                      "    DocumentsHeaders.Total " +
                      "    from DocumentsHeaders " +
                      "    left join XConfigTerminals on " +
                      "        DocumentsHeaders.Terminal = XConfigTerminals.Id " +
                      "    left join Users on " +
                      "        DocumentsHeaders.CloseUserId = Users.Id " +
                      "    left join XConfigDocumentsTypes on " +
                      "        DocumentsHeaders.DocumentTypeId = XconfigDocumentsTypes.Id " +
                      "    where " +
                      "        (DocumentsHeaders.CloseDate >= \'<<SESSIONDATE>> 00:00\' and DocumentsHeaders.CloseDate <= \'<<SESSIONDATE>> 23:59:59\') " +
                      "        and DocumentsHeaders.Deleted = 0 " +
                      "        and DocumentsHeaders.CloseUserId is not null " +
                      "		 <<TERMINALONLY>> " +
                      "		 <<USERONLY>> " +
                      "		 <<TABLEID>> " +
                      "    order by Number desc ";

            // Só do terminal??
            if (terminalOnly)
            {
                // The terminal number from IniFile is appended as a literal number, limiting the
                // list to documents closed on this terminal.
                Sql = Sql.Replace("<<TERMINALONLY>>", "        and DocumentsHeaders.Terminal = " + IniFile.Terminal);
            }
            else
            {
                // A blank replaces the placeholder, so the query stays valid and carries no
                // terminal filter.
                Sql = Sql.Replace("<<TERMINALONLY>>", " ");
            }

            // Só do utilizador??
            if (userOnly)
            {
                // Limits the list to documents closed by the employee number held in GlobalVars.
                Sql = Sql.Replace("<<USERONLY>>", "        and DocumentsHeaders.CloseUserId = " + GlobalVars.GlobalEmployeeNumber);
            }
            else
            {
                // A blank removes the user filter in the same way as the terminal one.
                Sql = Sql.Replace("<<USERONLY>>", " ");
            }

            // The date is built by hand as yyyy-MM-dd, so it does not depend on culture. It fills
            // both bounds, giving a text range from "yyyy-MM-dd 00:00" to "yyyy-MM-dd 23:59:59"
            // compared against CloseDate.
            Sql = Sql.Replace("<<SESSIONDATE>>", GlobalVars.SessionDate.Year.ToString("0000") + "-" + GlobalVars.SessionDate.Month.ToString("00") + "-" + GlobalVars.SessionDate.Day.ToString("00"));

            // A table of zero or less means every table. For example, table 7 adds "and
            // DocumentsHeaders.SaleZoneAreaObjectId = 7".
            Sql = Sql.Replace("<<TABLEID>>", (table <= 0) ? " " : "	and DocumentsHeaders.SaleZoneAreaObjectId = " + table.ToString());

            // Runs on Db.CurrentDatabase and is outside any try block, so query errors reach the
            // caller.
            DataTable records = Db.CurrentDatabase.GetDataTable(Sql);
            
            // A null table yields an empty list.
            if (records != null)
            {
                for (int i = 0; i < records.Rows.Count; i++)
                {
                    // Novo
                    cancelObject = new CancelObjectBE();

                    // SaleZoneAreaObjectId, Number, SerieId, DocumentTypeId and Terminal are
                    // converted without null checks. A DBNull in any of them throws. CloseUserId
                    // cannot be null here because the query filters it.
                    cancelObject.TableNumber = System.Convert.ToInt32(records.Rows[i]["SaleZoneAreaObjectId"].ToString());

                    cancelObject.DocumentNumber = System.Convert.ToInt32(records.Rows[i]["Number"].ToString());
                    cancelObject.DocumentSerie = System.Convert.ToInt32(records.Rows[i]["SerieId"].ToString());
                    cancelObject.DocumentType = System.Convert.ToInt32(records.Rows[i]["DocumentTypeId"].ToString());
                    // This column and the other description columns are never null thanks to
                    // ifnull, so ToString gives text or an empty string.
                    cancelObject.DocumentTypeDescription = records.Rows[i]["DocumentDescription"].ToString();

                    // The close date is parsed from its text form with the current culture.
                    cancelObject.DocumentCloseDateTime = Convert.ToDateTime(records.Rows[i]["CloseDate"].ToString());

                    cancelObject.TerminalId = Convert.ToInt32(records.Rows[i]["Terminal"].ToString());
                    cancelObject.TerminalDescription = records.Rows[i]["TerminalDescription"].ToString();

                    cancelObject.CloseUserId = System.Convert.ToInt32(records.Rows[i]["CloseUserId"].ToString());
                    cancelObject.UserName = records.Rows[i]["UserName"].ToString();

                    // The total goes through StringUtils.StringToDecimal on its text form rather
                    // than Convert.ToDecimal.
                    cancelObject.DocumentTotal = StringUtils.StringToDecimal(records.Rows[i]["Total"].ToString());

                    // A null EntityKeyId becomes an empty string, which CancelPayment later places
                    // in the balance update.
                    cancelObject.EntityKeyId = records.Rows[i]["EntityKeyId"].ToString();

                    list.Add(cancelObject);
                }

            }

            return list;
        }

        /// <summary>
        /// Cancels the payment.
        /// </summary>
        /// <param name="cancelObject">Cancel object.</param>
        /// <param name="destinationTable">Destination table.</param>
        /// <param name="sendToTempTable">If set to <c>true</c> send to temporary table.</param>
        public void CancelPayment(CancelObjectBE cancelObject, int destinationTable, bool sendToTempTable)
        {
            // Uses the live header and body tables, so the cancelled document is taken from
            // DocumentsHeaders and DocumentsBodys.
            CancelPayment(cancelObject, destinationTable, "DocumentsHeaders", "DocumentsBodys", sendToTempTable);
        }

        /// <summary>
        /// Cancels the payment.
        /// </summary>
        /// <param name="cancelObject">Cancel object.</param>
        /// <param name="destinationTable">Destination table.</param>
        /// <param name="headerTable">Header table.</param>
        /// <param name="bodyTable">Body table.</param>
        /// <param name="sendToTempTable">If set to <c>true</c> send to temporary table.</param>
        public void CancelPayment(CancelObjectBE cancelObject, int destinationTable, string headerTable, string bodyTable, bool sendToTempTable)
        {
            // Selects where lines moved back to a table are written. When the upper-cased
            // application name contains XDPOS, or when sendToTempTable is true, this is a
            // per-terminal table, for example tmpDocumentsBodys3 on terminal 3; otherwise it is
            // TmpDocumentsTables.
            string MainTable = (Constant.ApplicationName.ToUpper().Contains("XDPOS") || sendToTempTable) ? "tmpDocumentsBodys" + IniFile.Terminal.ToString() : "TmpDocumentsTables";

            // Set Table[destinationTable]
            string Sql = "insert into <<MAINTABLE>> (" +
                "     Session, Shift, SaleZoneAreaObjectId, SerieId, Number, SessionDate, CreationUserId, CreationDate, CloseUserId, CloseDate " +
                "    , SortNumber, SortLevel, EntityKeyId, ItemKeyId, ItemGroupId, ItemDescription, ItemType, Quantity, RetailPrice " +
                "    , TaxId, TaxValue, Discount, DiscountValue, TotalIncome, TotalTaxes, TotalDiscounts, Total, PaymentType " +
                "    , Deleted, DeletedDate, OrderNumber, Terminal, NumDocCX, Bar, DocumentTypeId, IdShop, ReasonsCancellation " +
                "    , Observation, IsOffer, SortKey, HoldingTaxValue, TotalHoldingTaxes, CurrencyId, CurrencyRate, PaymentDivisionDiscount " +
                "    , ServiceTaxValue, ServiceTaxUserId " +
                "    , DocumentGuid, Guid, ParentGuid, NetPrice, OriginWarehouse, DestinationWarehouse, DiscountPercent1, DiscountPercent2, DiscountPercent3, TotalNetAmount, TotalTaxAmount, TotalAmount, TaxPointDate, HeaderDiscountAmount " +
                "    , Commission, StockFlow, StockBehavior, LastCostPrice, AverageCostPrice, Measure1, Measure2, Measure3 " +
                ") select " +
                "     Session, Shift, <<DESTINATIONTABLE>>, SerieId, Number, SessionDate, CreationUserId, CreationDate, CloseUserId, CloseDate " +
                "    , SortNumber, SortLevel, EntityKeyId, ItemKeyId, ItemGroupId, ItemDescription, ItemType, Quantity, RetailPrice " +
                "    , TaxId, TaxValue, Discount, DiscountValue, TotalIncome, TotalTaxes, TotalDiscounts, Total, PaymentType " +
                "    , Deleted, DeletedDate, OrderNumber, Terminal, NumDocCX, Bar, DocumentTypeId, IdShop, ReasonsCancellation " +
                "    , Observation, IsOffer, SortKey, HoldingTaxValue, TotalHoldingTaxes, CurrencyId, CurrencyRate, PaymentDivisionDiscount " +
                "    , ServiceTaxValue, ServiceTaxUserId " +
                "    , DocumentGuid, Guid, ParentGuid, NetPrice, OriginWarehouse, DestinationWarehouse, DiscountPercent1, DiscountPercent2, DiscountPercent3, TotalNetAmount, TotalTaxAmount, TotalAmount, TaxPointDate, HeaderDiscountAmount " +
                "    , Commission, StockFlow, StockBehavior, LastCostPrice, AverageCostPrice, Measure1, Measure2, Measure3 " +
                "    from <<BODYTABLE>> " +
                "    where " +
                "        Number = <<NUMBER>> and " +
                "        SerieId = <<SERIE>> and " +
                "        DocumentTypeId = <<TYPE>> and " +
				"		 ItemKeyId != '9002'; " +

                // Recriar a mesa
                "insert or ignore into xconfigsalezonesareaobjects (Id, SaleZoneAreaId,Description, Status, Total)" +
                "values (<<DESTINATIONTABLE>>,1,'<<DESTINATIONTABLE>>', 0,0);" +

                "update XConfigSaleZonesAreaObjects " +
                "    set " +
                "		 Status = 1, " +
                "        Total = Total + ( select Sum(Total) from <<MAINTABLE>> where SaleZoneAreaObjectId = <<DESTINATIONTABLE>> and Number = <<NUMBER>> and SerieId = <<SERIE>> and DocumentTypeId = <<TYPE>>), " +
                "        NumberPersons = "+cancelObject.NumberPersons+
                "	Where " +
                "        Id = <<DESTINATIONTABLE>>; " +

                // Desconto de 100% nao se vê
                "update <<MAINTABLE>> set DiscountValue = 0 where DiscountValue = 100 and (IsOffer = 0 or IsOffer is null) and SaleZoneAreaObjectId = <<DESTINATIONTABLE>>;" +

                "delete from entitypointsledger where docguid = '<<DOCGUID>>'; ";

			    //apagar o documento
            string CancelSql = "update <<HEADERTABLE>> " +
                "     set " +
                "         Deleted = 1," +
                "         CloseUserId = <<USER>>," +
                "         CloseDate = '<<DATE>>'" +
                "     where " +
                "         Number = <<NUMBER>> and " +
                "         SerieId = <<SERIE>> and " +
                "         DocumentTypeId = <<TYPE>>; " +

                " insert into DocHeadersCanceled (" +
                "      Terminal, Session, Shift, SaleZoneAreaObjectId, SerieId, Number, TotalCustomers, OsDate, CreationDate, CreationUserId " +
                "    , CloseUserId, CloseDate, EntityKeyId, EntityDescription, EntityAddress, EntityPostalCode, EntityCity " +
                "    , EntityState, EntityVat, CurrencyId, CurrencyRate, Discount, DiscountValue, RoundValue, TotalIncome, TotalTaxes " +
                "    , TotalDiscounts, Total, PaymentType, DocumentCopy, Deleted, SignatureHashPT, SignatureVersionPT, SignatureStampPT, NumDocCX, SubTotalReference, DocReference " +
                "    , DocumentTypeId,IdShop, DueDate, LoadPlaceDate, UnloadPlaceDate, LoadPlaceDescription, UnloadPlaceDescription, CarrierDescription, Obs, NumberPersons " +
                "    , HoldingTaxValue, TotalHoldingTaxes, DueValue, ATDocCodeId, StatusReason " +
                "    , EmissionReason, NumberCopies, PaymentModeId, PaymentDivisionDiscount, TotalServiceTax " +
                "    , Guid, HasTaxIncludedPrices, DiscountPercent1, DiscountPercent2, DiscountPercent3, LineDiscountAmount, PaidAmount, AdvancementAmount, TotalNetamount, TotalTaxAmount, EntityAddressId, EntityCountry " +
                "    , ExtraDocReference, CashierFlow, InvoiceType, DocumentKeyId, TaxRegionId, PublicRelationsId, Points, FullyConverted, Closed, ClientVat, CheckSum " +
                ") select " +
                "     Terminal, Session, Shift, SaleZoneAreaObjectId, SerieId, Number, TotalCustomers, OsDate, CreationDate, CreationUserId " +
                "    , CloseUserId, CloseDate, EntityKeyId, EntityDescription, EntityAddress, EntityPostalCode, EntityCity " +
                "    , EntityState, EntityVat, CurrencyId, CurrencyRate, Discount, DiscountValue, RoundValue, TotalIncome, TotalTaxes " +
                "    , TotalDiscounts, Total, PaymentType, DocumentCopy, 1, SignatureHashPT, SignatureVersionPT, SignatureStampPT, NumDocCX, SubTotalReference, DocReference " +
                "    , DocumentTypeId,IdShop, DueDate, LoadPlaceDate, UnloadPlaceDate, LoadPlaceDescription, UnloadPlaceDescription, CarrierDescription, Obs, ifnull(NumberPersons,0) as NumberPersons " +
                "    , ifnull(HoldingTaxValue,0) as HoldingTaxValue, ifnull(TotalHoldingTaxes,0) as TotalHoldingTaxes, ifnull(DueValue,0) as DueValue, ifnull(ATDocCodeId,'') as ATDocCodeId, ifnull(StatusReason,'') as StatusReason " +
                "    , ifnull(EmissionReason,'') as EmissionReason, ifnull(NumberCopies,0) as NumberCopies, ifnull(PaymentModeId,0) as PaymentModeId, PaymentDivisionDiscount, TotalServiceTax " +
                "    , Guid, HasTaxIncludedPrices, DiscountPercent1, DiscountPercent2, DiscountPercent3, LineDiscountAmount, PaidAmount, AdvancementAmount, TotalNetamount, TotalTaxAmount, ifnull(EntityAddressId,0) as EntityAddressId, EntityCountry " +
                "    , ExtraDocReference, CashierFlow, InvoiceType, DocumentKeyId, ifnull(TaxRegionId,1) as TaxRegionId, PublicRelationsId, Points, FullyConverted, Closed, ClientVat, CheckSum " +
                "    from <<HEADERTABLE>> " +
                "    where " +
                "        Number = <<NUMBER>> and " +
                "        SerieId = <<SERIE>> and " +
                "        DocumentTypeId = <<TYPE>>; " +
                "delete from <<HEADERTABLE>> " +
                "     where " +
                "        Number = <<NUMBER>> and " +
                "        SerieId = <<SERIE>> and " +
                "        DocumentTypeId = <<TYPE>>; " +

                // Bodys
                "update <<BODYTABLE>> " +
                "    set Deleted = 1, " +
                "        DeletedDate = '<<DATE>>' " +
                "    where " +
                "        Number = <<NUMBER>> and " +
                "        SerieId = <<SERIE>> and " +
                "        DocumentTypeId = <<TYPE>>; " +

                " insert into DocBodysCanceled (" +
                "     Session, Shift, SaleZoneAreaObjectId, SerieId, Number, SessionDate, CreationUserId, CreationDate, CloseUserId, CloseDate " +
                "    , SortNumber, SortLevel, EntityKeyId, ItemKeyId, ItemGroupId, ItemDescription, ItemType, Quantity, RetailPrice " +
                "    , TaxId, TaxValue, Discount, DiscountValue, TotalIncome, TotalTaxes, TotalDiscounts, Total, PaymentType " +
                "    , Deleted, DeletedDate, OrderNumber, Terminal, NumDocCX, Bar, DocumentTypeId, IdShop, ReasonsCancellation " +
                "    , Observation, IsOffer, SortKey, HoldingTaxValue, TotalHoldingTaxes, CurrencyId, CurrencyRate, PaymentDivisionDiscount " +
                "    , ServiceTaxValue, ServiceTaxUserId " +
                "    , DocumentGuid, Guid, ParentGuid, NetPrice, OriginWarehouse, DestinationWarehouse, DiscountPercent1, DiscountPercent2, DiscountPercent3, TotalNetAmount, TotalTaxAmount, TotalAmount, TaxPointDate, HeaderDiscountAmount " +
                "    , Commission, StockFlow, StockBehavior, LastCostPrice, AverageCostPrice " +
                ") select " +
                "     Session, Shift, SaleZoneAreaObjectId, SerieId, Number, SessionDate, CreationUserId, CreationDate, CloseUserId, CloseDate " +
                "    , SortNumber, SortLevel, EntityKeyId, ItemKeyId, ItemGroupId, ItemDescription, ItemType, Quantity, RetailPrice " +
                "    , TaxId, TaxValue, Discount, DiscountValue, TotalIncome, TotalTaxes, TotalDiscounts, Total, PaymentType " +
                "    , Deleted, DeletedDate, OrderNumber, Terminal, NumDocCX, Bar, DocumentTypeId, IdShop, ReasonsCancellation " +
                "    , Observation, IsOffer, SortKey, HoldingTaxValue, TotalHoldingTaxes, CurrencyId, CurrencyRate, PaymentDivisionDiscount " +
                "    , ServiceTaxValue, ServiceTaxUserId " +
                "    , DocumentGuid, Guid, ParentGuid, NetPrice, OriginWarehouse, DestinationWarehouse, DiscountPercent1, DiscountPercent2, DiscountPercent3, TotalNetAmount, TotalTaxAmount, TotalAmount, TaxPointDate, HeaderDiscountAmount " +
                "    , Commission, StockFlow, StockBehavior, LastCostPrice, AverageCostPrice " +
                "    from <<BODYTABLE>> " +
                "    where " +
                "        Number = <<NUMBER>> and " +
                "        SerieId = <<SERIE>> and " +
                "        DocumentTypeId = <<TYPE>>; " +

                "delete from <<BODYTABLE>> " +
                "    where " +
                "        Number = <<NUMBER>> and " +
                "        SerieId = <<SERIE>> and " +
                "        DocumentTypeId = <<TYPE>>; "+

                "DELETE  FROM checkingAccountCustomers "+
                " WHERE serieid = '<<SERIE>>' "+
                " AND  docnumber = '<<NUMBER>>' "+ 
                " AND  Type = 'D' "+
                " AND date( RegisterDate ) = date('<<DATE>>');"+

                "update Entities "+
                " SET balance = ( "+
                " SELECT sum( CASE "+
                " WHEN Type = 'C' THEN( ( round(Total,2) ) ) "+ 
                " WHEN Type = 'D' THEN( ( -1 ) * ( round(Total,2) ) ) " +
                " ELSE 0.000000" +
                " END )" +
                " AS TotalAccountCredit"+
                " FROM CheckingAccountCustomers AS CAC"+
                " WHERE CAC.CustomerKeyId = '<<ENTITYKEYID>>'" +
                " )"+
                " WHERE KeyId = '<<ENTITYKEYID>>'; " +

                "delete from entitypointsledger where docguid = '<<DOCGUID>>'; ";

            // CancelSql runs in a fixed order: mark the header Deleted with the closing user and
            // date, copy it to DocHeadersCanceled with Deleted forced to 1 and ifnull defaults,
            // then delete it. The lines follow the same mark, copy to DocBodysCanceled and delete
            // pattern. Marking comes before copying so the cancelled copies carry the new flags,
            // and copying must come before deleting or nothing would be left to copy.
            CancelSql = CancelSql.Replace("<<MAINTABLE>>", MainTable);
            CancelSql = CancelSql.Replace("<<BODYTABLE>>", bodyTable);
            CancelSql = CancelSql.Replace("<<HEADERTABLE>>", headerTable);
            // Number, serie and type together identify the document in every statement of both
            // scripts.
            CancelSql = CancelSql.Replace("<<NUMBER>>", cancelObject.DocumentNumber.ToString());
            // Quotes are doubled so the key stays one SQL literal. After the account rows of type
            // 'D' are deleted, the customer's balance is recomputed from all remaining rows: type
            // C adds and type D subtracts, each rounded to two decimals. For example, C rows of
            // 50.00 and 20.00 and a D row of 30.00 give 40.00.
            CancelSql = CancelSql.Replace("<<ENTITYKEYID>>", cancelObject.EntityKeyId.ToString().Replace("'", "''"));
            CancelSql = CancelSql.Replace("<<DESTINATIONTABLE>>", destinationTable.ToString());
            CancelSql = CancelSql.Replace("<<SERIE>>", cancelObject.DocumentSerie.ToString());
            CancelSql = CancelSql.Replace("<<TYPE>>", cancelObject.DocumentType.ToString());
            // The closing user written to the header is taken from the cancel object, not from the
            // current employee.
            CancelSql = CancelSql.Replace("<<USER>>", cancelObject.CloseUserId.ToString());
            CancelSql = CancelSql.Replace("<<TOTAL>>", cancelObject.DocumentTotal.ToString().Replace(",", "."));
            CancelSql = CancelSql.Replace("<<TABLE>>", cancelObject.TableNumber.ToString());
            // Combines the session date with the current clock time, for example "yyyy-MM-dd
            // 14:05:09". It fills CloseDate and DeletedDate. The checking account delete compares
            // only the day part through date(), so only type D rows registered on the session day
            // are removed.
            CancelSql = CancelSql.Replace("<<DATE>>", GlobalVars.SessionDate.Year.ToString("0000") + "-" + GlobalVars.SessionDate.Month.ToString("00") + "-" + GlobalVars.SessionDate.Day.ToString("00") + " " + DateTime.Now.Hour.ToString("00") + ":" + DateTime.Now.Minute.ToString("00") + ":" + DateTime.Now.Second.ToString("00"));
            // Both scripts end by deleting the points ledger rows tied to this document's guid,
            // with quotes doubled as for the entity key.
            CancelSql = CancelSql.Replace("<<DOCGUID>>", cancelObject.DocumentGuid.ToString().Replace("'", "''"));

            // Sql copies the document lines into MainTable with SaleZoneAreaObjectId replaced by
            // the destination table, leaving out ItemKeyId '9002'. It then creates that table
            // object if missing and sets its Status to 1. It adds the sum of the copied totals to
            // the table's Total and sets NumberPersons from the cancel object, which was
            // concatenated when the text was built. Finally, it zeroes a DiscountValue of 100 on
            // lines that are not offers.
            Sql = Sql.Replace("<<MAINTABLE>>", MainTable);
            Sql = Sql.Replace("<<BODYTABLE>>", bodyTable);
            Sql = Sql.Replace("<<HEADERTABLE>>", headerTable);
            // The same substitutions as for CancelSql are repeated because the two scripts are
            // separate strings and Sql may not run at all.
            Sql = Sql.Replace("<<NUMBER>>", cancelObject.DocumentNumber.ToString());
            Sql = Sql.Replace("<<ENTITYKEYID>>", cancelObject.EntityKeyId.ToString().Replace("'", "''"));
            // The destination number is used three ways: as the lines' SaleZoneAreaObjectId, as
            // the new table object Id, and as its quoted Description. For example, 12 gives Id 12
            // and Description '12'.
            Sql = Sql.Replace("<<DESTINATIONTABLE>>", destinationTable.ToString());
            Sql = Sql.Replace("<<SERIE>>", cancelObject.DocumentSerie.ToString());
            Sql = Sql.Replace("<<TYPE>>", cancelObject.DocumentType.ToString());
            Sql = Sql.Replace("<<USER>>", cancelObject.CloseUserId.ToString());
            Sql = Sql.Replace("<<TOTAL>>", cancelObject.DocumentTotal.ToString().Replace(",", "."));
            Sql = Sql.Replace("<<TABLE>>", cancelObject.TableNumber.ToString());
            Sql = Sql.Replace("<<DATE>>", GlobalVars.SessionDate.Year.ToString("0000") + "-" + GlobalVars.SessionDate.Month.ToString("00") + "-" + GlobalVars.SessionDate.Day.ToString("00") + " " + DateTime.Now.Hour.ToString("00") + ":" + DateTime.Now.Minute.ToString("00") + ":" + DateTime.Now.Second.ToString("00"));
            Sql = Sql.Replace("<<DOCGUID>>", cancelObject.DocumentGuid.ToString().Replace("'", "''"));

            // So faz se for para mudar os artigos de mesa
            if (destinationTable > 0)
            {
                // Runs only when a destination table is given, and always before CancelSql.
                // CancelSql deletes the body rows that this script copies from, so running them
                // the other way round would copy nothing.
                Db.CurrentDatabase.ExecuteCommand(Sql);
            }

            // Altera o recibo para a situacao de eliminado / apaga o recibo
            Db.CurrentDatabase.ExecuteCommand(CancelSql);
        }

        /// <summary>
        /// Checkings the account cards insert.
        /// </summary>
        /// <returns>The account cards insert.</returns>
        /// <param name="checkingAccountCard">Checking account card.</param>
        public int CheckingAccountCardsInsert(CheckingAccountCardsBE checkingAccountCard)
        {
            // Assigned only when ExecuteCommand returns, because a failure rethrows before the
            // return.
            int result;

            SqliteParameter[] parameters = new SqliteParameter[7];

            // Six columns are written through named parameters; Id is not in the column list.
            string sql = "Insert into CheckingAccountCards"+
                "(\tCardNumber, CreationDate, Description, Flow, FlowType, Amount)"+
                "values"+
                "(\t@p_cardNumber, @p_creationDate, @p_description, @p_flow, @p_flowType, @p_amount);";

            try
            {
                parameters[0] = new SqliteParameter("@p_id", DbType.Int32);
                parameters[0].Value = checkingAccountCard.Id;

                parameters[1] = new SqliteParameter("@p_cardNumber", DbType.Int32);
                parameters[1].Value = checkingAccountCard.CardNumber;

                parameters[2] = new SqliteParameter("@p_creationDate", DbType.DateTime);
                // The creation date is bound as DateTime, so the provider formats it rather than
                // the text building used elsewhere in this class.
                parameters[2].Value = checkingAccountCard.CreationDate;

                parameters[3] = new SqliteParameter("@p_description", DbType.String);
                parameters[3].Value = checkingAccountCard.Description;
                parameters[3].Size = 40;

                parameters[4] = new SqliteParameter("@p_flow", DbType.Int32);
                parameters[4].Value = checkingAccountCard.Flow;

                parameters[5] = new SqliteParameter("@p_flowType", DbType.String);
                // FlowType is bound as a one-character string.
                parameters[5].Value = checkingAccountCard.FlowType;
                parameters[5].Size = 1;

                parameters[6] = new SqliteParameter("@p_amount", DbType.Decimal);
                parameters[6].Value = checkingAccountCard.Amount;
                parameters[6].Size = 12;

                // Whatever ExecuteCommand returns is passed back to the caller unchanged.
                result = ExecuteCommand(sql, parameters);

            }
            catch (Exception ex)
            {
                // Logs and rethrows, so callers must handle a failed insert themselves.
                Log.Write(ex);
                throw ex;
            }

            return result;

        }

        #endregion
    }
}
