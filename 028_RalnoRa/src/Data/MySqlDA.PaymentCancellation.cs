/*
 * Cancels a document and keeps single rows of two other tables, all through ExecuteCommand and
 * GetDataRow of the partial MySqlDA class. CancelPayment builds two multi-statement batches and
 * runs them in a fixed order. The first copies the document's lines onto a destination zone object
 * in a working lines table. The second, run only for a positive destination, archives the header
 * and lines into the canceled tables, removes them and recalculates the customer's balance. The
 * card-account and receipt tax-detail methods each work on one row by Id, and each logs any
 * failure and then rethrows it.
 */
using System;
using System.Data;
using MySql.Data;
using MySql.Data.MySqlClient;
using System.Runtime.InteropServices;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
	public partial class MySqlDA
	{
        /// <summary>
        /// Moves a document's lines onto the sale zone object numbered destinationTable, then
        /// cancels the document itself. headerTable and bodyTable name the source tables, and
        /// cancelObject supplies the document key (number, serie, type), the closing user, the
        /// customer and NumberPersons. No value is returned, and any failure surfaces from
        /// ExecuteCommand. stm3 always runs before stm, because stm deletes the bodyTable rows that
        /// stm3 reads.
        /// </summary>
        public void CancelPayment(CancelObjectBE cancelObject, int destinationTable, string headerTable, string bodyTable, bool sendToTempTable)
        {
            // Working lines table that receives the copied lines. It is a per-terminal table when
            // the application name contains XDPOS or the caller asks for the temp table, and a
            // shared table otherwise.
            string docTable;
            int terminal;
            // ToUpper makes the name test case-insensitive, so an application name such as "xdPos"
            // also matches. With IniFile.Terminal equal to 3, docTable becomes
            // "tmpDocumentsBodys3".
            if (Constant.ApplicationName.ToUpper().Contains("XDPOS") || sendToTempTable)
            {
                terminal = IniFile.Terminal;
                docTable = "tmpDocumentsBodys" + terminal;
            }
            else
            {
                docTable = "TmpDocumentsTables";
            }

            MySqlParameter[] paramArray3 = new MySqlParameter[5];
            // First batch, always run. It copies the document's lines into docTable under the
            // destination as SaleZoneAreaObjectId, leaving out lines whose ItemKeyId is '9002'. It
            // creates the destination's zone object row if there is none. It marks the destination
            // in use (Status = 1) and raises its Total by the sum of the lines just copied for that
            // destination in docTable, not of the lines it already held. It clears a 100
            // DiscountValue on non-offer lines there, and drops the points ledger rows of the
            // cancelled document.
            string stm3 = @"insert into <<MAINTABLE>>
		     (
				Session, Shift, SaleZoneAreaObjectId, SerieId, Number, SessionDate, CreationUserId, CreationDate, CloseUserId, CloseDate
				, SortNumber, SortLevel, EntityKeyId, ItemKeyId, ItemGroupId, ItemDescription, ItemType, Quantity, RetailPrice
				, TaxId, TaxValue, Discount, DiscountValue, TotalIncome, TotalTaxes, TotalDiscounts, Total, PaymentType
				, Deleted, DeletedDate, OrderNumber, Terminal, NumDocCX, Bar, DocumentTypeId, IdShop, ReasonsCancellation 
				, Observation, IsOffer, SortKey, HoldingTaxValue, TotalHoldingTaxes, CurrencyId, CurrencyRate, PaymentDivisionDiscount
				, ServiceTaxValue, ServiceTaxUserId
				, DocumentGuid, Guid, ParentGuid, NetPrice, OriginWarehouse, DestinationWarehouse, DiscountPercent1, DiscountPercent2, DiscountPercent3, TotalNetAmount, TotalTaxAmount, TotalAmount, TaxPointDate, HeaderDiscountAmount 
				, Commission, StockFlow, StockBehavior, LastCostPrice, AverageCostPrice, Measure1, Measure2, Measure3
		     ) select 
				Session, Shift, <<DESTINATIONTABLE>>, SerieId, Number, SessionDate, CreationUserId, CreationDate, CloseUserId, CloseDate
				, SortNumber, SortLevel, EntityKeyId, ItemKeyId, ItemGroupId, ItemDescription, ItemType, Quantity, RetailPrice
				, TaxId, TaxValue, Discount, DiscountValue, TotalIncome, TotalTaxes, TotalDiscounts, Total, PaymentType
				, Deleted, DeletedDate, OrderNumber, Terminal, NumDocCX, Bar, DocumentTypeId, IdShop, ReasonsCancellation 
				, Observation, IsOffer, SortKey, HoldingTaxValue, TotalHoldingTaxes, CurrencyId, CurrencyRate, PaymentDivisionDiscount
				, ServiceTaxValue, ServiceTaxUserId
				, DocumentGuid, Guid, ParentGuid, NetPrice, OriginWarehouse, DestinationWarehouse, DiscountPercent1, DiscountPercent2, DiscountPercent3, TotalNetAmount, TotalTaxAmount, TotalAmount, TaxPointDate, HeaderDiscountAmount 
				, Commission, StockFlow, StockBehavior, LastCostPrice, AverageCostPrice, Measure1, Measure2, Measure3
			from <<BODYTABLE>> 
			where  
				Number = @p_number and 
				SerieId = @p_serieId and
				DocumentTypeId = @p_documentTypeId and
		 ItemKeyId != '9002'; insert ignore into xconfigsalezonesareaobjects (Id, SaleZoneAreaId, Description, Status, Total)values (<<DESTINATIONTABLE>>,1,'<<DESTINATIONTABLE>>', 0,0);
update XConfigSaleZonesAreaObjects 
		     set 
				Status = 1,
				Total = Total + ( select Sum(Total) from <<MAINTABLE>> where SaleZoneAreaObjectId = <<DESTINATIONTABLE>> and Number = @p_number and SerieId = @p_serieId and DocumentTypeId = @p_documentTypeId),
				NumberPersons = " + cancelObject.NumberPersons +
		@"	Where
				Id = <<DESTINATIONTABLE>>;
 update <<MAINTABLE>> set DiscountValue = 0 where DiscountValue = 100 and (IsOffer = 0 or IsOffer is null) and SaleZoneAreaObjectId = <<DESTINATIONTABLE>>;delete from  entitypointsledger where docguid = @p_docguid;  ";

            // The placeholders are replaced as plain text because table names and the destination
            // id sit where MySQL accepts no parameters. With destinationTable 12, every
            // <<DESTINATIONTABLE>> becomes the literal 12, so the zone row gets Id 12 and
            // Description '12'.
            stm3 = stm3.Replace("<<MAINTABLE>>", docTable);
            stm3 = stm3.Replace("<<BODYTABLE>>", bodyTable);
            stm3 = stm3.Replace("<<DESTINATIONTABLE>>", destinationTable.ToString());
            // The three document-key parameters carry the same names as in the second batch. Each
            // batch still gets its own array, because ExecuteCommand is given one array per call.
            paramArray3[0] = new MySqlParameter("@p_number", cancelObject.DocumentNumber);
            paramArray3[1] = new MySqlParameter("@p_serieId", cancelObject.DocumentSerie);
            paramArray3[2] = new MySqlParameter("@p_documentTypeId", cancelObject.DocumentType);
            paramArray3[3] = new MySqlParameter("@p_total", cancelObject.DocumentTotal);
            paramArray3[4] = new MySqlParameter("@p_docguid", cancelObject.DocumentGuid);

            // Parameters of the second batch. Only @p_user, @p_date, the document key and
            // @p_entityKeyId are referenced by its SQL.
            MySqlParameter[] paramArray = new MySqlParameter[7];
            // Second batch. The order of its steps matters. The header is flagged and stamped with
            // the closing user and date before it is copied, so the DocHeadersCanceled row carries
            // them, and Deleted is forced to 1 in the copy as well. The ifnull calls turn NULL
            // header columns into 0, '' or a TaxRegionId of 1. The lines are flagged with
            // DeletedDate before they are copied into DocBodysCanceled. Each delete follows its
            // copy, so moving a delete earlier would archive nothing. Debit movements ('D') for
            // this serie and number are removed only when registered on the same calendar day as
            // @p_date. Entities.balance is then rebuilt from every remaining movement of the
            // customer: credits minus debits, each rounded to two decimals. For example, credits
            // of 10.005 and 5 with a debit of 3 give 10.01 + 5 − 3 = 12.01. When the customer has
            // no movements left, SUM over no rows yields NULL, and that NULL is stored as the
            // balance.
            string stm = @"update <<HEADERTABLE>> 
		     set 
		          Deleted = 1,
		         CloseUserId = @p_user,
		         CloseDate = @p_date
		     where 
		         Number = @p_number and 
		         SerieId = @p_serieId and
		         DocumentTypeId = @p_documentTypeId;
		         
		         insert into DocHeadersCanceled (
								  Terminal, Session, Shift, SaleZoneAreaObjectId, SerieId, Number, TotalCustomers, OsDate, CreationDate, CreationUserId
									, CloseUserId, CloseDate, EntityKeyId, EntityDescription, EntityAddress, EntityPostalCode, EntityCity
									, EntityState, EntityVat, CurrencyId, CurrencyRate, Discount, DiscountValue, RoundValue, TotalIncome, TotalTaxes
									, TotalDiscounts, Total, PaymentType, DocumentCopy, Deleted, SignatureHashPT, SignatureVersionPT, SignatureStampPT, NumDocCX, SubTotalReference, DocReference 
									, DocumentTypeId,IdShop, DueDate, LoadPlaceDate, UnloadPlaceDate, LoadPlaceDescription, UnloadPlaceDescription, CarrierDescription, Obs, NumberPersons 
									, HoldingTaxValue, TotalHoldingTaxes, DueValue, ATDocCodeId, StatusReason 
									, EmissionReason, NumberCopies, PaymentModeId, PaymentDivisionDiscount, TotalServiceTax 
									, Guid, HasTaxIncludedPrices, DiscountPercent1, DiscountPercent2, DiscountPercent3, LineDiscountAmount, PaidAmount, AdvancementAmount, TotalNetamount, TotalTaxAmount, EntityAddressId, EntityCountry 
									, ExtraDocReference, CashierFlow, InvoiceType, DocumentKeyId, TaxRegionId, PublicRelationsId, Points, FullyConverted, Closed, ClientVat, CheckSum 
							  ) select 
									  Terminal, Session, Shift, SaleZoneAreaObjectId, SerieId, Number, TotalCustomers, OsDate, CreationDate, CreationUserId
									, CloseUserId, CloseDate, EntityKeyId, EntityDescription, EntityAddress, EntityPostalCode, EntityCity
									, EntityState, EntityVat, CurrencyId, CurrencyRate, Discount, DiscountValue, RoundValue, TotalIncome, TotalTaxes
									, TotalDiscounts, Total, PaymentType, DocumentCopy, 1, SignatureHashPT, SignatureVersionPT, SignatureStampPT, NumDocCX, SubTotalReference, DocReference 
									, DocumentTypeId,IdShop, DueDate, LoadPlaceDate, UnloadPlaceDate, LoadPlaceDescription, UnloadPlaceDescription, CarrierDescription, Obs, ifnull(NumberPersons,0) as NumberPersons 
									, ifnull(HoldingTaxValue,0) as HoldingTaxValue, ifnull(TotalHoldingTaxes,0) as TotalHoldingTaxes, ifnull(DueValue,0) as DueValue, ifnull(ATDocCodeId,'') as ATDocCodeId, ifnull(StatusReason,'') as StatusReason 
									, ifnull(EmissionReason,'') as EmissionReason, ifnull(NumberCopies,0) as NumberCopies, ifnull(PaymentModeId,0) as PaymentModeId, PaymentDivisionDiscount, TotalServiceTax 
									, Guid, HasTaxIncludedPrices, DiscountPercent1, DiscountPercent2, DiscountPercent3, LineDiscountAmount, PaidAmount, AdvancementAmount, TotalNetamount, TotalTaxAmount, ifnull(EntityAddressId,0) as EntityAddressId, EntityCountry 
									, ExtraDocReference, CashierFlow, InvoiceType, DocumentKeyId, ifnull(TaxRegionId,1) as TaxRegionId, PublicRelationsId, Points, FullyConverted, Closed, ClientVat, CheckSum
								from <<HEADERTABLE>> 
								where 
									  Number = @p_number and 
									  SerieId = @p_serieId and
									  DocumentTypeId = @p_documentTypeId;
		         
		         delete from <<HEADERTABLE>> 
		     where 
		         Number = @p_number and 
		         SerieId = @p_serieId and
		         DocumentTypeId = @p_documentTypeId;
		         
		         
		     update <<BODYTABLE>>
		     set Deleted = 1,
		         DeletedDate = @p_date
		     where 
		         Number = @p_number and 
		         SerieId = @p_serieId and
		         DocumentTypeId = @p_documentTypeId;
		         
		         
		         
		         
		 insert into DocBodysCanceled (
				 Session, Shift, SaleZoneAreaObjectId, SerieId, Number, SessionDate, CreationUserId, CreationDate, CloseUserId, CloseDate
				, SortNumber, SortLevel, EntityKeyId, ItemKeyId, ItemGroupId, ItemDescription, ItemType, Quantity, RetailPrice
				, TaxId, TaxValue, Discount, DiscountValue, TotalIncome, TotalTaxes, TotalDiscounts, Total, PaymentType
				, Deleted, DeletedDate, OrderNumber, Terminal, NumDocCX, Bar, DocumentTypeId, IdShop, ReasonsCancellation 
				, Observation, IsOffer, SortKey, HoldingTaxValue, TotalHoldingTaxes, CurrencyId, CurrencyRate, PaymentDivisionDiscount
				, ServiceTaxValue, ServiceTaxUserId
				, DocumentGuid, Guid, ParentGuid, NetPrice, OriginWarehouse, DestinationWarehouse, DiscountPercent1, DiscountPercent2, DiscountPercent3, TotalNetAmount, TotalTaxAmount, TotalAmount, TaxPointDate, HeaderDiscountAmount 
				, Commission, StockFlow, StockBehavior, LastCostPrice, AverageCostPrice, Measure1, Measure2, Measure3
		     ) select 
				 Session, Shift, SaleZoneAreaObjectId, SerieId, Number, SessionDate, CreationUserId, CreationDate, CloseUserId, CloseDate
				, SortNumber, SortLevel, EntityKeyId, ItemKeyId, ItemGroupId, ItemDescription, ItemType, Quantity, RetailPrice
				, TaxId, TaxValue, Discount, DiscountValue, TotalIncome, TotalTaxes, TotalDiscounts, Total, PaymentType
				, Deleted, DeletedDate, OrderNumber, Terminal, NumDocCX, Bar, DocumentTypeId, IdShop, ReasonsCancellation 
				, Observation, IsOffer, SortKey, HoldingTaxValue, TotalHoldingTaxes, CurrencyId, CurrencyRate, PaymentDivisionDiscount
				, ServiceTaxValue, ServiceTaxUserId
				, DocumentGuid, Guid, ParentGuid, NetPrice, OriginWarehouse, DestinationWarehouse, DiscountPercent1, DiscountPercent2, DiscountPercent3, TotalNetAmount, TotalTaxAmount, TotalAmount, TaxPointDate, HeaderDiscountAmount 
				, Commission, StockFlow, StockBehavior, LastCostPrice, AverageCostPrice, Measure1, Measure2, Measure3
			from <<BODYTABLE>> 
			where 
		         Number = @p_number and 
		         SerieId = @p_serieId and
		         DocumentTypeId = @p_documentTypeId;
		         
		     
		 delete from <<BODYTABLE>> 
		     where 
		         Number = @p_number and 
		         SerieId = @p_serieId and
		         DocumentTypeId = @p_documentTypeId;

DELETE
		 FROM 
		    checkingAccountCustomers
		 WHERE
		  	serieid = @p_serieId AND
		 docnumber = @p_number AND
		 Type = 'D'  AND 
		 date( RegisterDate ) = date(@p_date);
		  
update Entities 
SET balance = 
(
 SELECT
	sum( 
	CASE 
		WHEN Type = 'C' THEN( ( round(Total,2) )  ) 
		WHEN Type = 'D' THEN( ( -1 )  * ( round(Total,2) )  )  
		ELSE 0.000000
	END 
	)  AS TotalAccountCredit
	FROM
	CheckingAccountCustomers AS CAC
	WHERE
	CAC.CustomerKeyId = @p_entityKeyId
 ) WHERE KeyId = @p_entityKeyId;
";

            // The closing user is written into the header before the header is archived.
            paramArray[0] = new MySqlParameter("@p_user", cancelObject.CloseUserId);
            // Combines the session's calendar day with the current wall-clock time. If the session
            // day differs from today and the clock reads 14:05:09, @p_date is the session day at
            // 14:05:09. That same value stamps CloseDate and DeletedDate, and its date part
            // decides which debit movements are removed.
            paramArray[1] = new MySqlParameter("@p_date", new DateTime(GlobalVars.SessionDate.Year, GlobalVars.SessionDate.Month, GlobalVars.SessionDate.Day, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second));
            paramArray[2] = new MySqlParameter("@p_number", cancelObject.DocumentNumber);
            paramArray[3] = new MySqlParameter("@p_serieId", cancelObject.DocumentSerie);
            paramArray[4] = new MySqlParameter("@p_documentTypeId", cancelObject.DocumentType);
            // This key is used only by the balance recalculation. It must match CustomerKeyId in
            // CheckingAccountCustomers and KeyId in Entities.
            paramArray[5] = new MySqlParameter("@p_entityKeyId", cancelObject.EntityKeyId);
            paramArray[6] = new MySqlParameter("@p_total", cancelObject.DocumentTotal);

            stm = stm.Replace("<<MAINTABLE>>", docTable);
            stm = stm.Replace("<<BODYTABLE>>", bodyTable);
            // headerTable and bodyTable are spliced into the SQL as text. They must be real table
            // names with the body columns listed in the copies.
            stm = stm.Replace("<<HEADERTABLE>>", headerTable);
            stm = stm.Replace("<<DESTINATIONTABLE>>", destinationTable.ToString());
            stm = stm.Replace("<<TABLE>>", cancelObject.TableNumber.ToString());
            // The first batch runs even when the second is skipped. With a destinationTable of
            // zero or below, the lines are still copied into docTable under that id, and a zone
            // row with that id is inserted if missing.
            ExecuteCommand(stm3, paramArray3);
            // Only a positive destination cancels the source document. Otherwise the header, the
            // lines and the customer movements stay as they were.
            if (destinationTable > 0)
            {
                ExecuteCommand(stm, paramArray);
            }
        }

        /// <summary>
        /// Insert a new CheckingAccountCardsBE record.  
        /// </summary>
        /// <param name="checkingAccountCard">The CheckingAccountCardsBE to insert.</param>
        /// <returns>Number of rows affected.</returns> 
        public int CheckingAccountCardsInsert(CheckingAccountCardsBE checkingAccountCard)
        {
            // Eight parameters, of which the insert's SQL uses seven. Id is left to the table.
            MySqlParameter[] paramArray2 = new MySqlParameter[8];
            string stm = @"insert into checkingaccountcards
		          (
		CardNumber, CreationDate, Description, Flow, FlowType, Amount, ExpirationDate
		          )
		          values
		          (
		@p_CardNumber, @p_CreationDate, @p_Description, @p_Flow, @p_FlowType, @p_amount, @p_expirationDate
		          )";

            int result;
            try
            {
                paramArray2[0] = new MySqlParameter("@p_Id", checkingAccountCard.Id);
                paramArray2[1] = new MySqlParameter("@p_CardNumber", checkingAccountCard.CardNumber);
                paramArray2[2] = new MySqlParameter("@p_CreationDate", checkingAccountCard.CreationDate);
                paramArray2[3] = new MySqlParameter("@p_Description", checkingAccountCard.Description);
                paramArray2[4] = new MySqlParameter("@p_Flow", checkingAccountCard.Flow);
                paramArray2[5] = new MySqlParameter("@p_FlowType", checkingAccountCard.FlowType);
                paramArray2[6] = new MySqlParameter("@p_amount", checkingAccountCard.Amount);

                // DateTime.MinValue means the card has no expiry and is stored as SQL NULL.
                // CheckingAccountCardsSelect maps NULL back to MinValue, so the value survives a
                // round trip.
                if (checkingAccountCard.ExpirationDate == DateTime.MinValue)
                    paramArray2[7] = new MySqlParameter("@p_ExpirationDate", null);
                else
                    paramArray2[7] = new MySqlParameter("@p_ExpirationDate", checkingAccountCard.ExpirationDate);

                // Returns the rows affected by the single-row insert, so 1 on success. Failures
                // are logged and rethrown to the caller.
                result = ExecuteCommand(stm, paramArray2);
            }
            catch (Exception e)
            {
                Log.Write(e);
                throw e;
            }

            return result;
        }

        /// <summary>
        /// Update a CheckingAccountCardsBE record. 
        /// </summary>
        /// <param name="checkingAccountCard">The CheckingAccountCardsBE to update.</param>
        /// <returns>Number of rows affected.</returns> 
        public int CheckingAccountCardsUpdate(CheckingAccountCardsBE checkingAccountCard)
        {
            // Rewrites every stored column of the card row whose Id matches. Fields left at their
            // defaults overwrite the stored values.
            MySqlParameter[] paramArray2 = new MySqlParameter[8];
            string stm = @"update checkingaccountcards
          set
            CardNumber = @p_CardNumber, CreationDate = @p_CreationDate, Description = @p_Description, Flow = @p_Flow, FlowType = @p_FlowType, Amount = @p_amount, ExpirationDate = @p_expirationDate
          Where Id = @p_Id;";

            int result;
            try
            {
                paramArray2[0] = new MySqlParameter("@p_Id", checkingAccountCard.Id);
                paramArray2[1] = new MySqlParameter("@p_CardNumber", checkingAccountCard.CardNumber);
                paramArray2[2] = new MySqlParameter("@p_CreationDate", checkingAccountCard.CreationDate);
                paramArray2[3] = new MySqlParameter("@p_Description", checkingAccountCard.Description);
                paramArray2[4] = new MySqlParameter("@p_Flow", checkingAccountCard.Flow);
                paramArray2[5] = new MySqlParameter("@p_FlowType", checkingAccountCard.FlowType);
                paramArray2[6] = new MySqlParameter("@p_amount", checkingAccountCard.Amount);

                // Same MinValue-to-NULL rule as the insert. Updating a card whose ExpirationDate
                // is MinValue clears its stored expiry.
                if (checkingAccountCard.ExpirationDate == DateTime.MinValue)
                    paramArray2[7] = new MySqlParameter("@p_ExpirationDate", null);
                else
                    paramArray2[7] = new MySqlParameter("@p_ExpirationDate", checkingAccountCard.ExpirationDate);

                // The result is 0 when no row has the given Id, so callers can tell a missing card
                // from an updated one.
                result = ExecuteCommand(stm, paramArray2);
            }
            catch (Exception e)
            {
                Log.Write(e);
                throw e;
            }

            return result;
        }

        /// <summary>
        /// Delete a CheckingAccountCardsBE record. 
        /// </summary>
        /// <param name="checkingAccountCard">The CheckingAccountCardsBE to delete.</param>
        /// <returns>Number of rows affected.</returns>
        public int CheckingAccountCardsDelete(CheckingAccountCardsBE checkingAccountCard)
        {
            // Only the Id of the passed object is used. Its other fields play no part in the
            // delete.
            MySqlParameter[] paramArray2 = new MySqlParameter[1];
            string stm = @"delete from checkingaccountcards
          Where Id = @p_Id;";

            int result;
            try
            {
                paramArray2[0] = new MySqlParameter("@p_Id", checkingAccountCard.Id);

                // Returns 1 when the row existed and 0 when it did not.
                result = ExecuteCommand(stm, paramArray2);
            }
            catch (Exception e)
            {
                Log.Write(e);
                throw e;
            }

            return result;
        }

        /// <summary>
        /// Select one CheckingAccountCardsBE record. 
        /// </summary>
        /// <param name="id">The id of the record.</param>
        /// <returns>CheckingAccountCardsBE</returns>
        public CheckingAccountCardsBE CheckingAccountCardsSelect(Int32 id)
        {
            // Reads one card by Id and maps each NULL column to a default instead of leaving it
            // unset.
            MySqlParameter[] paramArray = new MySqlParameter[1];
            string stm = @"select 
				CardNumber, CreationDate, Description, Flow, FlowType, Amount, ExpirationDate
		          from checkingaccountcards
		          Where Id = @p_Id;";

            DataRow dr;
            CheckingAccountCardsBE checkingAccountCard;
            try
            {
                paramArray[0] = new MySqlParameter("@p_Id", id);

                // A null DataRow means no card has this Id, and the method then returns null
                // rather than an empty object.
                dr = GetDataRow(stm, paramArray);

                if (dr != null)
                {
                    checkingAccountCard = new CheckingAccountCardsBE();
                    // Id is not among the selected columns, so it is taken from the argument.
                    checkingAccountCard.Id = id;
                    if (!dr.IsNull("CardNumber"))
                        checkingAccountCard.CardNumber = Convert.ToInt32(dr["CardNumber"].ToString());
                    else
                        checkingAccountCard.CardNumber = 0;
                    // Each value is turned into text and parsed back. A NULL CreationDate becomes
                    // the fixed default shown.
                    if (!dr.IsNull("CreationDate"))
                        checkingAccountCard.CreationDate = Convert.ToDateTime(dr["CreationDate"].ToString());
                    else
                        checkingAccountCard.CreationDate = new DateTime(1900, 1, 1);
                    if (!dr.IsNull("Description"))
                        checkingAccountCard.Description = dr["Description"].ToString();
                    else
                        checkingAccountCard.Description = "";
                    if (!dr.IsNull("Flow"))
                        checkingAccountCard.Flow = Convert.ToInt32(dr["Flow"].ToString());
                    else
                        checkingAccountCard.Flow = 0;
                    if (!dr.IsNull("FlowType"))
                        checkingAccountCard.FlowType = dr["FlowType"].ToString();
                    else
                        checkingAccountCard.FlowType = "";
                    if (!dr.IsNull("Amount"))
                        checkingAccountCard.Amount = StringUtils.StringToDecimal(dr["Amount"].ToString());
                    else
                        checkingAccountCard.Amount = 0;
                    // NULL becomes DateTime.MinValue, the same marker the insert and update turn
                    // back into NULL.
                    if (!dr.IsNull("ExpirationDate"))
                        checkingAccountCard.ExpirationDate = Convert.ToDateTime(dr["ExpirationDate"].ToString());
                    else
                        checkingAccountCard.ExpirationDate = DateTime.MinValue;


                    return checkingAccountCard;
                }
                else
                    return null;
            }
            catch (Exception e)
            {
                // The error is logged here and then rethrown. Callers see the exception, not a
                // null result.
                Log.Write(e);
                throw e;
            }
        }

        /// <summary>
        /// Insert a new ReceiptTaxDetailBE record.  
        /// </summary>
        /// <param name="receiptTaxDetail">The ReceiptsTaxDetailsBE to insert.</param>
        /// <returns>Number of rows affected.</returns> 
        public int ReceiptTaxDetailInsert(ReceiptTaxDetailBE receiptTaxDetail)
        {
            // Fifteen parameters for fourteen inserted columns. @p_Id is built but not referenced
            // by the insert, whose Id comes from the table.
            MySqlParameter[] paramArray2 = new MySqlParameter[15];
            string stm = @"insert into ReceiptsTaxDetails
                  (
                    IdBody, TaxId, TaxValue, CurrencyId, CurrencyRate, TotalIncome, TotalTaxes, NetAmount, DueValue, Total, TaxAmount, SecondTaxAmount, SecondTaxId, SecondTaxValue
                  )
                  values
                  (
                    @p_IdBody, @p_taxId, @p_taxValue, @p_currencyId, @p_currencyRate, @p_totalIncome, @p_totalTaxes, @p_netAmount, @p_dueValue, @p_total, @p_taxAmount, @p_secondTaxAmount, @p_secondTaxId, @p_secondTaxValue
                  )";

            int result;
            try
            {
                // Every value is passed through unchanged. The second-tax fields are stored as
                // given even when only one tax applies.
                paramArray2[0] = new MySqlParameter("@p_Id", receiptTaxDetail.Id);
                paramArray2[1] = new MySqlParameter("@p_IdBody", receiptTaxDetail.IdBody);
                paramArray2[2] = new MySqlParameter("@p_taxId", receiptTaxDetail.TaxId);
                paramArray2[3] = new MySqlParameter("@p_taxValue", receiptTaxDetail.TaxValue);
                paramArray2[4] = new MySqlParameter("@p_currencyId", receiptTaxDetail.CurrencyId);
                paramArray2[5] = new MySqlParameter("@p_currencyRate", receiptTaxDetail.CurrencyRate);
                paramArray2[6] = new MySqlParameter("@p_totalIncome", receiptTaxDetail.TotalIncome);
                paramArray2[7] = new MySqlParameter("@p_totalTaxes", receiptTaxDetail.TotalTaxes);
                paramArray2[8] = new MySqlParameter("@p_netAmount", receiptTaxDetail.NetAmount);
                paramArray2[9] = new MySqlParameter("@p_dueValue", receiptTaxDetail.DueValue);
                paramArray2[10] = new MySqlParameter("@p_total", receiptTaxDetail.Total);
                paramArray2[11] = new MySqlParameter("@p_taxAmount", receiptTaxDetail.TaxAmount);
                paramArray2[12] = new MySqlParameter("@p_secondTaxAmount", receiptTaxDetail.SecondTaxAmount);
                paramArray2[13] = new MySqlParameter("@p_secondTaxId", receiptTaxDetail.SecondTaxId);
                paramArray2[14] = new MySqlParameter("@p_secondTaxValue", receiptTaxDetail.SecondTaxValue);

                // Returns the rows affected by the single-row insert. Failures are logged and
                // rethrown.
                result = ExecuteCommand(stm, paramArray2);
            }
            catch (Exception e)
            {
                Log.Write(e);
                throw e;
            }

            return result;
        }

        /// <summary>
        /// Update a ReceiptTaxDetailBE record. 
        /// </summary>
        /// <param name="receiptTaxDetail">The ReceiptsTaxDetailsBE to update.</param>
        /// <returns>Number of rows affected.</returns> 
        public int ReceiptTaxDetailUpdate(ReceiptTaxDetailBE receiptTaxDetail)
        {
            MySqlParameter[] paramArray2 = new MySqlParameter[15];
            // Overwrites all fourteen columns, including IdBody, for the row whose Id matches. A
            // detail can therefore be moved to another body line.
            string stm = @"update ReceiptsTaxDetails
                  set
                    IdBody = @p_IdBody, TaxId = @p_taxId, TaxValue = @p_taxValue, CurrencyId = @p_CurrencyId, 
					CurrencyRate = @p_CurrencyRate, TotalIncome = @p_totalIncome, TotalTaxes = @p_totalTaxes, 
					NetAmount = @p_netAmount, DueValue = @p_dueValue, Total = @p_total, TaxAmount = @p_taxAmount, SecondTaxAmount = @p_secondTaxAmount, 
					SecondTaxId = @p_secondTaxId, SecondTaxValue = @p_secondTaxValue
                  Where Id = @p_Id;";

            int result;
            try
            {
                paramArray2[0] = new MySqlParameter("@p_Id", receiptTaxDetail.Id);
                paramArray2[1] = new MySqlParameter("@p_IdBody", receiptTaxDetail.IdBody);
                paramArray2[2] = new MySqlParameter("@p_taxId", receiptTaxDetail.TaxId);
                paramArray2[3] = new MySqlParameter("@p_taxValue", receiptTaxDetail.TaxValue);
                paramArray2[4] = new MySqlParameter("@p_currencyId", receiptTaxDetail.CurrencyId);
                paramArray2[5] = new MySqlParameter("@p_currencyRate", receiptTaxDetail.CurrencyRate);
                paramArray2[6] = new MySqlParameter("@p_totalIncome", receiptTaxDetail.TotalIncome);
                paramArray2[7] = new MySqlParameter("@p_totalTaxes", receiptTaxDetail.TotalTaxes);
                paramArray2[8] = new MySqlParameter("@p_netAmount", receiptTaxDetail.NetAmount);
                paramArray2[9] = new MySqlParameter("@p_dueValue", receiptTaxDetail.DueValue);
                paramArray2[10] = new MySqlParameter("@p_total", receiptTaxDetail.Total);
                paramArray2[11] = new MySqlParameter("@p_taxAmount", receiptTaxDetail.TaxAmount);
                paramArray2[12] = new MySqlParameter("@p_secondTaxAmount", receiptTaxDetail.SecondTaxAmount);
                paramArray2[13] = new MySqlParameter("@p_secondTaxId", receiptTaxDetail.SecondTaxId);
                paramArray2[14] = new MySqlParameter("@p_secondTaxValue", receiptTaxDetail.SecondTaxValue);

                // The result is 0 when no row has the given Id.
                result = ExecuteCommand(stm, paramArray2);
            }
            catch (Exception e)
            {
                Log.Write(e);
                throw e;
            }

            return result;
        }

        /// <summary>
        /// Delete a ReceiptTaxDetailBE record. 
        /// </summary>
        /// <param name="receiptTaxDetail">The ReceiptsTaxDetailsBE to delete.</param>
        /// <returns>Number of rows affected.</returns>
        public int ReceiptTaxDetailDelete(ReceiptTaxDetailBE receiptTaxDetail)
        {
            // Deletes by Id alone, and the object's other fields are ignored.
            MySqlParameter[] paramArray2 = new MySqlParameter[1];
            string stm = @"delete from ReceiptsTaxDetails
                  Where Id = @p_Id;";

            int result;
            try
            {
                paramArray2[0] = new MySqlParameter("@p_Id", receiptTaxDetail.Id);

                // Returns 1 when the row existed and 0 when it did not. Failures are logged and
                // rethrown.
                result = ExecuteCommand(stm, paramArray2);
            }
            catch (Exception e)
            {
                Log.Write(e);
                throw e;
            }

            return result;
        }
    }
}
