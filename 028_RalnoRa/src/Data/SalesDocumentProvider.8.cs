using System;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;
using RalnoRa.Data.Providers;
using RalnoRa.Utils;
using RalnoRa.Utils.EntityUtils;
using RalnoRa.Framework;
using RalnoRa.Entities;

namespace RalnoRa.Data
{
	public partial class SalesDocumentProvider
	{
		public int DocumentBodyUpdate(DocumentBodyBE documentBody, string dataTable)
		{
			// The array length must equal the number of parameters filled below (indexes 0 to 70).
			// Any new column needs both a SET entry and a slot here.
			DbParameter[] dbParameters = new DbParameter[71];
			// dataTable is put into the SQL as written, so it must name a table with all of these
			// columns. It is used with both the live and the cancelled bodies tables.
			string           cmdTxt =
				"Update " + dataTable + "    Set"
				+ "         Session = @p_session, Shift = @p_shift, SaleZoneAreaObjectId = @p_saleZoneAreaObjectId"
				+ "        , SerieId = @p_serieId, Number = @p_number, SessionDate = @p_sessionDate, CreationUserId = @p_creationUserId, CreationDate = @p_creationDate"
				+ "        , CloseUserId = @p_closeUserId, CloseDate = @p_closeDate, SortNumber = @p_sortNumber, SortLevel = @p_sortLevel, EntityKeyId = @p_entityKeyId"
				+ "        , ItemKeyId = @p_itemKeyId, ItemGroupId = @p_itemGroupId, ItemDescription = @p_itemDescription, ItemType = @p_itemType"
				+ "        , Quantity = @p_quantity, RetailPrice = @p_retailPrice, TaxId = @p_taxId, TaxValue = @p_taxValue, Discount = @p_discount"
				+ "        , DiscountValue = @p_discountValue, TotalIncome = @p_totalIncome, TotalTaxes = @p_totalTaxes, TotalDiscounts = @p_totalDiscounts"
				+ "        , Total = @p_total, PaymentType = @p_paymentType, Deleted = @p_deleted, DeletedDate = @p_deletedDate, OrderNumber = @p_orderNumber"
				+ "        , Terminal = @p_terminal "
				+ ", NumDocCX = @p_numDocCX, Bar = @p_bar "
				+ ", DocumentTypeId = @p_documentTypeId, IdShop = @p_idShop ";
			cmdTxt += 		"\t\t , ReasonsCancellation = @p_reasonsCancellation, Observation = @p_observation, IsOffer = @p_isOffer, SortKey = @p_sortKey "
				+ "        , HoldingTaxValue = @p_holdingTaxValue, TotalHoldingTaxes = @p_totalHoldingTaxes, CurrencyId = @p_currencyId, CurrencyRate = @p_currencyRate "
				+ "        , PaymentDivisionDiscount = @p_paymentDivisionDiscount, ServiceTaxValue = @p_serviceTaxValue, ServiceTaxUserId = @p_serviceTaxUserId"
				+ "        , DocumentGuid = @p_documentGuid, Guid = @p_guid, ParentGuid = @p_parentGuid, NetPrice = @p_netPrice, OriginWarehouse = @p_originWarehouse"
				+ "        , DestinationWarehouse = @p_destinationWarehouse, DiscountPercent1 = @p_discountPercent1, DiscountPercent2 = @p_discountPercent2, DiscountPercent3 = @p_discountPercent3 "
				+ "        , TotalNetAmount = @p_totalNetAmount, TotalTaxAmount = @p_totalTaxAmount, TotalAmount = @p_totalAmount, TaxPointDate = @p_taxPointDate, HeaderDiscountAmount = @p_headerDiscountAmount "
				+ "        , Commission = @p_commission "
				+ "        , StockFlow = @p_stockFlow, StockBehavior = @p_stockBehavior, LastCostPrice = @p_lastCostPrice, AverageCostPrice = @p_averageCostPrice, VolumeCount = @p_volumeCount "
				+ "        , Measure1 = @p_measure1, Measure2 = @p_measure2, Measure3 = @p_measure3 "
				+ "    Where"
				+ "         id =@p_id;";

			int result;
			try
			{
				dbParameters[0] = _currentDb.CreateParameter("@p_Id",                     documentBody.Id);
				dbParameters[1] = _currentDb.CreateParameter("@p_Session",                documentBody.Session);
				dbParameters[2] = _currentDb.CreateParameter("@p_Shift",                  documentBody.Shift);
				dbParameters[3] = _currentDb.CreateParameter("@p_Terminal",               documentBody.Terminal);
				dbParameters[4] = _currentDb.CreateParameter("@p_NumDocCX",               documentBody.NumDocCX);
				dbParameters[5] = _currentDb.CreateParameter("@p_SaleZoneAreaObjectId",   documentBody.SaleZoneAreaObjectId);
				dbParameters[6] = _currentDb.CreateParameter("@p_SerieId",                documentBody.SerieId);
				dbParameters[7] = _currentDb.CreateParameter("@p_Number",                 documentBody.Number);
				dbParameters[8] = _currentDb.CreateParameter("@p_OrderNumber",            documentBody.OrderNumber);
				dbParameters[9] = _currentDb.CreateParameter("@p_SessionDate",            documentBody.SessionDate);
				dbParameters[10] = _currentDb.CreateParameter("@p_CreationUserId",        documentBody.CreationUserId);
				dbParameters[11] = _currentDb.CreateParameter("@p_CreationDate",          documentBody.CreationDate);
				dbParameters[12] = _currentDb.CreateParameter("@p_CloseUserId",           documentBody.CloseUserId);
				dbParameters[13] = _currentDb.CreateParameter("@p_CloseDate",             documentBody.ClosedDate);
				dbParameters[14] = _currentDb.CreateParameter("@p_SortNumber",            documentBody.SortNumber);
				dbParameters[15] = _currentDb.CreateParameter("@p_SortLevel",             documentBody.SortLevel);
				dbParameters[16] = _currentDb.CreateParameter("@p_EntityKeyId",           documentBody.EntityKeyId);
				dbParameters[17] = _currentDb.CreateParameter("@p_ItemKeyId",             documentBody.ItemKeyId);
				dbParameters[18] = _currentDb.CreateParameter("@p_ItemGroupId",           documentBody.ItemGroupId);
				dbParameters[19] = _currentDb.CreateParameter("@p_ItemDescription",       documentBody.ItemDescription);
				dbParameters[20] = _currentDb.CreateParameter("@p_ItemType",              documentBody.ItemType);
				dbParameters[21] = _currentDb.CreateParameter("@p_Quantity",              documentBody.Quantity);
				dbParameters[22] = _currentDb.CreateParameter("@p_RetailPrice",           documentBody.RetailPrice);
				dbParameters[23] = _currentDb.CreateParameter("@p_TaxId",                 documentBody.TaxId);
				dbParameters[24] = _currentDb.CreateParameter("@p_TaxValue",              documentBody.TaxValue);
				dbParameters[25] = _currentDb.CreateParameter("@p_Discount",              documentBody.Discount);
				dbParameters[26] = _currentDb.CreateParameter("@p_DiscountValue",         documentBody.DiscountValue);
				dbParameters[27] = _currentDb.CreateParameter("@p_TotalIncome",           documentBody.TotalIncome);
				dbParameters[28] = _currentDb.CreateParameter("@p_TotalTaxes",            documentBody.TotalTaxes);
				dbParameters[29] = _currentDb.CreateParameter("@p_TotalDiscounts",        documentBody.TotalDiscounts);
				dbParameters[30] = _currentDb.CreateParameter("@p_Total",                 documentBody.Total);
				dbParameters[31] = _currentDb.CreateParameter("@p_PaymentType",           documentBody.PaymentType);
				dbParameters[32] = _currentDb.CreateParameter("@p_Deleted",               documentBody.Deleted);
				dbParameters[33] = _currentDb.CreateParameter("@p_DeletedDate",           documentBody.DeletedDate);
				dbParameters[34] = _currentDb.CreateParameter("@p_Bar",                   documentBody.Bar);
				dbParameters[35] = _currentDb.CreateParameter("@p_DocumentTypeId",        documentBody.DocumentTypeId);
				dbParameters[36] = _currentDb.CreateParameter("@p_IdShop",                documentBody.IdShop);
				dbParameters[37] = _currentDb.CreateParameter("@p_ReasonsCancellation",   documentBody.ReasonsCancellation);
				dbParameters[38] = _currentDb.CreateParameter("@p_Observation", 		  documentBody.Observation);
				dbParameters[39] = _currentDb.CreateParameter("@p_sortKey",               documentBody.SortKey);
				dbParameters[40] = _currentDb.CreateParameter("@p_isOffer",               documentBody.IsOffer);
				dbParameters[41] = _currentDb.CreateParameter("@p_holdingTaxValue",       documentBody.HoldingTaxValue);
				dbParameters[42] = _currentDb.CreateParameter("@p_totalHoldingTaxes",     documentBody.TotalHoldingTaxes);
				dbParameters[43] = _currentDb.CreateParameter("@p_currencyId",            documentBody.CurrencyId);
				dbParameters[44] = _currentDb.CreateParameter("@p_currencyRate",          documentBody.CurrencyRate);
				dbParameters[45] = _currentDb.CreateParameter("@p_paymentDivisionDiscount",     documentBody.PaymentDivisionDiscount);
				dbParameters[46] = _currentDb.CreateParameter("@p_serviceTaxValue",       documentBody.ServiceTaxValue);
				dbParameters[47] = _currentDb.CreateParameter("@p_serviceTaxUserId",      documentBody.ServiceTaxUserId);
				dbParameters[48] = _currentDb.CreateParameter("@p_documentGuid",          documentBody.DocumentGuid);
				dbParameters[49] = _currentDb.CreateParameter("@p_guid",                  documentBody.Guid);
				dbParameters[50] = _currentDb.CreateParameter("@p_parentGuid",            documentBody.ParentGuid);
				dbParameters[51] = _currentDb.CreateParameter("@p_netPrice",              documentBody.NetPrice);
				dbParameters[52] = _currentDb.CreateParameter("@p_originWarehouse",       documentBody.OriginWarehouse);
				dbParameters[53] = _currentDb.CreateParameter("@p_destinationWarehouse",  documentBody.DestinationWarehouse);
				dbParameters[54] = _currentDb.CreateParameter("@p_discountPercent1",      documentBody.DiscountPercent1);
				dbParameters[55] = _currentDb.CreateParameter("@p_discountPercent2",      documentBody.DiscountPercent2);
				dbParameters[56] = _currentDb.CreateParameter("@p_discountPercent3",      documentBody.DiscountPercent3);
				dbParameters[57] = _currentDb.CreateParameter("@p_totalNetAmount",        documentBody.TotalNetAmount);
				dbParameters[58] = _currentDb.CreateParameter("@p_totalTaxAmount",        documentBody.TotalTaxAmount);
				dbParameters[59] = _currentDb.CreateParameter("@p_totalAmount",           documentBody.TotalAmount);
				dbParameters[60] = _currentDb.CreateParameter("@p_taxPointDate",          documentBody.TaxPointDate);
				dbParameters[61] = _currentDb.CreateParameter("@p_headerDiscountAmount",  documentBody.HeaderDiscountAmount);
				dbParameters[62] = _currentDb.CreateParameter("@p_commission",  		  documentBody.Commission);
				dbParameters[63] = _currentDb.CreateParameter("@p_stockFlow",             documentBody.StockFlow);
				dbParameters[64] = _currentDb.CreateParameter("@p_stockBehavior",         documentBody.StockBehavior);
				dbParameters[65] = _currentDb.CreateParameter("@p_lastCostPrice",         documentBody.LastCostPrice);
				dbParameters[66] = _currentDb.CreateParameter("@p_averageCostPrice",      documentBody.AverageCostPrice);
				dbParameters[67] = _currentDb.CreateParameter("@p_volumeCount",           documentBody.VolumeCount);
				dbParameters[68] = _currentDb.CreateParameter("@p_measure1",              documentBody.Measure1);
				dbParameters[69] = _currentDb.CreateParameter("@p_measure2",              documentBody.Measure2);
				dbParameters[70] = _currentDb.CreateParameter("@p_measure3",              documentBody.Measure3);
				// Returns the affected row count, which is 0 when no row has this id.
				result           = _currentDb.ExecuteCommand(cmdTxt, dbParameters);
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				throw ex;
			}
			return result;
		}

		public bool Void(ItemTransactionDocument salesDocument)
		{
			if (!salesDocument.Deleted)
			{
				ItemStockProvider itemStockProvider = new ItemStockProvider(_currentDb);
				ItemBatchProvider itemBatchProvider = new ItemBatchProvider(_currentDb, false);
				ItemSerialNumberProvider itemSerialNumberProvider = new ItemSerialNumberProvider(_currentDb);
				_currentDb.StartTransaction();
				DocumentHeaderBE                doc;
				DocumentBodyBE                  docBody;
				List<DocumentBodyBE>            docbodyList  = new List<DocumentBodyBE>();
				// The header and bodies are read from the live tables before anything is moved.
				// The stock reversal below is built from these bodies, so it must be computed
				// while they still exist.
				doc       = this.DocumentHeaderSelect(salesDocument.Number, salesDocument.Series, salesDocument.Type, "DocumentsHeaders");
				docbodyList = this.GetAllDocumentBodyOf(salesDocument.Type, salesDocument.Series, salesDocument.Number, "DocumentsBodys");
				// These early returns happen after StartTransaction has already been called.
				if (doc == null)
				{
					return false;
				}
				if (docbodyList == null)
				{
					return false;
				}
                List<StockOperation> opList = new List<StockOperation>();
                // Processing documents reverse their recorded stock operations. Other stock-moving
                // types rebuild orders from the destination documents' bodies and from this
                // document's own bodies. NoStock types leave opList empty.
                if (salesDocument.TypeEntity.StockFlow == (int)StockFlow.Processing)
                {
                    opList = itemStockProvider.GetStockOperations(salesDocument.Guid, true);
                }
                else if (salesDocument.TypeEntity.StockFlow != (int)StockFlow.NoStock)
                {
                    List<SalesDocumentDetail> opListFormProd = new List<SalesDocumentDetail>();
					List<DocumentBodyBE> documentBodyDest = GetAllDocumentBodyFromDestination(salesDocument.Guid, true);
					opListFormProd.FillFromBodies(salesDocument, documentBodyDest , true, _currentDb);
					opList.AddRange(
                        itemStockProvider.GenerateStockOrders(
                            salesDocument.Guid, opListFormProd, false, salesDocument.TypeEntity, true)
					);
					List<SalesDocumentDetail> opListTo = new List<SalesDocumentDetail>();
					opListTo.FillFromBodies(salesDocument , docbodyList , true, _currentDb);
					List<StockOperation> newStockOrders = itemStockProvider.GenerateStockOrders(
                            salesDocument.Guid, opListTo, true, salesDocument.TypeEntity, true
                    );
                    if (newStockOrders != null && newStockOrders.Count > 0)
                    {
                        for (int i = 0; i < newStockOrders.Count; i ++)
                        {
                            opList.Add(newStockOrders[i]);
                        }
                    }
                    
                }
				try
				{                    
					doc.StatusReason = salesDocument.StatusReason;
					doc.Deleted = true;
					doc.CloseDate = DateTime.Now;
					// The header is copied to the cancelled table before it is deleted from the
					// live one, so it always exists in one of them inside the transaction.
					this.DocumentHeaderInsert(doc, "DocHeadersCanceled");
					this.DocumentHeaderDelete(doc, "DocumentsHeaders");
					// Extra header data is kept only for sales-type documents, so it is removed
					// only for them.
					if (salesDocument.TypeEntity.DocumentType == (int)DocumentType.SalesDocument)
					{
						this.DeleteHeaderExtraData(salesDocument.Guid);
					}
					// The stored stock orders, serial and batch details for this Guid are removed
					// here. The reversal computed earlier in opList is applied after the bodies
					// are moved.
					itemStockProvider.DeleteStockOrders(salesDocument.Guid);
					itemSerialNumberProvider.DeleteDetails(salesDocument.Guid);
					itemBatchProvider.DeleteDetails(salesDocument.Guid);
				}
				catch (Exception ex)
				{
					_currentDb.RollbackTransaction();
					Log.Write(ex);
					return false;
				}
				// Body
				for (int i = 0; i < docbodyList.Count; i++ )
				{
					docBody = docbodyList[i];
					try
					{
						// Each body is flagged deleted before the copy, so the cancelled table
						// keeps the flag. Children and components follow the same
						// delete-then-insert order as their parent line.
						docBody.Deleted = true;
						this.DocumentBodyDelete(docBody, "DocumentsBodys");
						this.DocumentBodyInsert(docBody, "DocBodysCanceled");
						// Child
						for (int j = 0; j < docBody.ChildList.Count; j++)
						{
							docBody.ChildList[j].Deleted = true;
							this.DocumentBodyDelete(docBody.ChildList[j], "DocumentsBodys");
							this.DocumentBodyInsert(docBody.ChildList[j], "DocBodysCanceled");
						}

						if (docBody.Components != null && docBody.Components.Count > 0)
						{
							foreach (SalesDocumentDetailComponent compDetail in docBody.Components)
							{
								// Components are not stored as DocumentBodyBE, so a body row is
								// built from each component and its parent line in order to move
								// it.
								DocumentBodyBE compDocBody = new DocumentBodyBE();
								compDocBody.FillFromBodyComponent(compDetail, docBody);
								compDocBody.Deleted = true;
								this.DocumentBodyDelete(compDocBody, "DocumentsBodys");
								this.DocumentBodyInsert(compDocBody, "DocBodysCanceled");
							}
						}
					}
					catch (Exception ex)
					{
						_currentDb.RollbackTransaction();
						Log.Write(ex);
						return false;
					}
				}
				try
				{
                    ItemStockProvider itemStockP = new ItemStockProvider(_currentDb);
                    // The second argument is true only for Processing documents, matching how
                    // opList was built above.
                    itemStockP.ApplyStockOrders(opList, salesDocument.TypeEntity.StockFlow == (int)StockFlow.Processing);
					DeleteFromCheckingAccount(doc);
					ClearConversionFlag(salesDocument.Guid);
					DocumentReferenceProvider refProvider = new DocumentReferenceProvider(_currentDb);
					refProvider.DeleteAllForDocument(salesDocument.Guid);

					// Extendable object data is removed only on PostgreSQL, and only for these
					// three exact runtime types. Subclasses do not match the typeof comparison.
					if (_currentDb.DbType == DbUniversal.Provider.Npgsql)
					{
						if (salesDocument.GetType() == typeof(SalesDocument))
						{
							ExtendableObjectDataProvider<SalesDocument> salesDocumentProvider
								= new ExtendableObjectDataProvider<SalesDocument>(this._currentDb);
							salesDocumentProvider.Delete((SalesDocument)salesDocument);
							salesDocumentProvider.DeleteAllDetails(salesDocument.Guid);
						}
						else if (salesDocument.GetType() == typeof(PurchaseDocument))
						{
							ExtendableObjectDataProvider<PurchaseDocument> purchaseDocumentProvider
								= new ExtendableObjectDataProvider<PurchaseDocument>(this._currentDb);
							purchaseDocumentProvider.Delete((PurchaseDocument)salesDocument);
							purchaseDocumentProvider.DeleteAllDetails(salesDocument.Guid);
						}
						else if (salesDocument.GetType() == typeof(StockDocument))
						{
							ExtendableObjectDataProvider<StockDocument> stockDocumentProvider
								= new ExtendableObjectDataProvider<StockDocument>(this._currentDb);
							stockDocumentProvider.Delete((StockDocument)salesDocument);
							stockDocumentProvider.DeleteAllDetails(salesDocument.Guid);
						}
					}

					// A failure in points or business account cleanup is logged but does not roll
					// back the void.
					try
					{
						EntityPointsLedgerProvider entityPointsLedgerProvider = new EntityPointsLedgerProvider(_currentDb);
						entityPointsLedgerProvider.SetVoid(salesDocument.Guid);
						BusinessAccountLedgerProvider businessAccountLedgerProvider = new BusinessAccountLedgerProvider(_currentDb);
						businessAccountLedgerProvider.DeleteByDocumentGuid(salesDocument.Guid);
					}
					catch (Exception ex)
					{
						Log.Write(ex);
					}

					if (salesDocument.HasIssuedVoucher)
					{
						new VoucherProvider(_currentDb).SetVoidFromDocGuid(salesDocument.Guid);
					}
					// OnDelete is raised only after a successful commit, so listeners never see a
					// void that was rolled back.
					_currentDb.CommitTransaction();
					DataOperationsManager.OnDelete(salesDocument);
					return true;
				}
				catch (Exception ex)
				{
					_currentDb.RollbackTransaction();
					Log.Write(ex);
					return false;
				}


			}
			else
			{
				// An already deleted document is not voided again and returns false.
				return false;
			}
		}

		public List<DocumentIdentifier> GetPaymentDocuments(int DocTypeId, int SeriesId, int Number)
		{
			List<DocumentIdentifier> payDocs = new List<DocumentIdentifier>();
			try
			{
				// DISTINCT collapses a receipt that has several lines for the same document.
				// Deleted receipts are excluded, and results are ordered from oldest to newest
				// receipt.
				string comStr = "SELECT DISTINCT RH.DocumentTypeID, RH.SerieId, RH.Number FROM ReceiptsHeaders AS RH INNER JOIN ReceiptsBodys AS RB ON RH.Id = RB.IdHeader\r\n                                    WHERE RH.Deleted=0 AND RB.DocumentTypeId=@p_documentTypeId AND RB.SerieId=@p_serieId AND RB.Number=@p_number ORDER BY RH.CreationDate";
				DbParameter[] dbParameters = new DbParameter[3];
				dbParameters[0] = _currentDb.CreateParameter("@p_documentTypeId", DocTypeId);
				dbParameters[1] = _currentDb.CreateParameter("@p_serieId", SeriesId);
				dbParameters[2] = _currentDb.CreateParameter("@p_number", Number);
				DataTable result = _currentDb.GetDataTable(comStr, dbParameters);
				for (int i = 0; i < result.Rows.Count; i++)
				{
					DataRow Row = result.Rows[i];
					DocumentIdentifier doc = new DocumentIdentifier();
					doc.Type = (int)Row[0];
					doc.Series = (int)Row[1];
					doc.Number = (int)Row[2];
					payDocs.Add(doc);
				}
			}
			catch { }
			return payDocs;
		}

		public List<DocumentIdentifier> GetPaymentDocuments(DocumentIdentifier SalesDocId)
		{
			return GetPaymentDocuments(SalesDocId.Type, SalesDocId.Series, SalesDocId.Number);
		}

		internal bool SetCopiesNumber(int docType, int docSerie, int docNumber, int numberCopies)
		{
			try
			{
				// Sets the count on the live header only. Cancelled documents are not updated, and
				// a missing document still returns true.
				string cmd = "UPDATE DocumentsHeaders SET NumberCopies = @p_numberCopies WHERE " +
							"\tDocumentTypeId = @p_documentTypeId " +
							"\tAND " +
							"\tSerieId = @p_serieId " +
							"\tAND " +
							"\tNUMBER = @p_number;";
				DbParameter[] dbParameters = new DbParameter[4];
				dbParameters[0] = _currentDb.CreateParameter("@p_numberCopies", numberCopies);
				dbParameters[1] = _currentDb.CreateParameter("@p_documentTypeId", docType);
				dbParameters[2] = _currentDb.CreateParameter("@p_serieId", docSerie);
				dbParameters[3] = _currentDb.CreateParameter("@p_number", docNumber);
				_currentDb.ExecuteCommand(cmd, dbParameters);
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				return false;
			}
			return true;
		}


		public bool HasExternalDocumentPrimaryKey(Guid currentDocumentGuid, CommonStructures.ExternalDocumentPrimaryKey externalDocumentPrimaryKey, out string documentIdentifier)
		{
			if (_currentDb.DbType == DbUniversal.Provider.Npgsql)
			{
				// The LIKE search is only a coarse filter. The current document is excluded by
				// Guid, so re-saving a document does not report itself as a duplicate.
				string sqlExternalDocuments = @"SELECT     concat(xdt.KeyId,            ' ',            dh.SerieId,            '/',            dh.Number) as InvoiceNo,    docreference FROM     documentsheaders as dh        left join    xconfigdocumentstypes as xdt ON xdt.id = dh.DocumentTypeId where     DocReference like @p_serieNumber and Guid<>@p_guid";

				try
				{
					documentIdentifier = string.Empty;

					// An invalid key or an empty Series never searches and returns false.
					if (externalDocumentPrimaryKey.IsValid && !string.IsNullOrEmpty(externalDocumentPrimaryKey.Series))
					{
						DbParameter[] dbParameters = new DbParameter[2];
						dbParameters[0] = _currentDb.CreateParameter("@p_guid", currentDocumentGuid);
						// For Series "A" and Number "12" the pattern is "%A;12%", which also
						// matches "A;123". Parsing and comparing every field below removes such
						// false hits.
						dbParameters[1] = _currentDb.CreateParameter("@p_serieNumber", "%" + externalDocumentPrimaryKey.Series + ";" + externalDocumentPrimaryKey.Number + "%");

						DataTable externalDocuments = _currentDb.GetDataTable(sqlExternalDocuments, dbParameters);

						if (externalDocuments != null)
						{
							for (int i = 0; i < externalDocuments.Rows.Count; i++)
							{
								if (!externalDocuments.Rows[i].IsNull("docreference"))
								{
									CommonStructures.ExternalDocumentPrimaryKey documentReferenceValue = new CommonStructures.ExternalDocumentPrimaryKey();
									documentReferenceValue.ConcatenatedString = externalDocuments.Rows[i]["docreference"].ToString();

									// A match needs all of KeyId, Series, Number and InvoiceType
									// to be equal. The first match that has an InvoiceNo wins.
									if(documentReferenceValue.IsValid &&
										documentReferenceValue.KeyId == externalDocumentPrimaryKey.KeyId &&
										documentReferenceValue.Series == externalDocumentPrimaryKey.Series &&
										documentReferenceValue.Number == externalDocumentPrimaryKey.Number &&
										documentReferenceValue.InvoiceType == externalDocumentPrimaryKey.InvoiceType )
									{
										if (!externalDocuments.Rows[i].IsNull("InvoiceNo"))
										{
											documentIdentifier = externalDocuments.Rows[i]["InvoiceNo"].ToString(); 
											break;
										}
									}
								}
							}
						}
					}

					if (string.IsNullOrEmpty(documentIdentifier))
					{
						return false;
					}

					return true;
				}
				catch (Exception ex)
				{
					Log.Write(ex);
					documentIdentifier = string.Empty;
					return false;
				}
			}
			else
			{
				// Only PostgreSQL is supported here. Other providers throw instead of returning
				// false.
				throw new NotImplementedException();
			}

		}

		public DocumentIdentifier AlreadyExistExtraDocReference(string entityKeyId, string extraDocReference)
		{
			DbParameter[]	dbParameters			= new DbParameter[2];
			DataRow			docExtraReference;
			// Only the first matching header is returned, and only live headers are searched.
			// Cancelled documents are not checked.
			const string	sqlGetExtraDocReference	= "select DocumentTypeId, SerieId, Number from DocumentsHeaders where ExtraDocReference = @p_extraDocReference And EntityKeyId = @p_entityKeyId;";

			try
			{
				dbParameters[0]		= _currentDb.CreateParameter("@p_entityKeyId",		entityKeyId);
				dbParameters[1]		= _currentDb.CreateParameter("@p_extraDocReference",extraDocReference);

				docExtraReference	= _currentDb.GetDataRow(sqlGetExtraDocReference, dbParameters);

				if (docExtraReference != null)
				{
					DocumentIdentifier docIdentifier = new DocumentIdentifier();

					// Null columns leave the identifier's defaults in place.
					if (!docExtraReference.IsNull("DocumentTypeId"))
					{
						docIdentifier.Type			= Convert.ToInt32(docExtraReference["DocumentTypeId"].ToString());
					}

					if (!docExtraReference.IsNull("SerieId"))
					{
						docIdentifier.Series		= Convert.ToInt32(docExtraReference["SerieId"].ToString());
					}

					if (!docExtraReference.IsNull("Number"))
					{
						docIdentifier.Number		= Convert.ToInt32(docExtraReference["Number"].ToString());
					}

					return docIdentifier;
				}
				else
				{
					return null;
				}
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				throw ex;
			}
		}

		public void CalculateBody(DocumentBodyBE body)
		{
			if (body == null)
				return;
			// Lines with this item key are left untouched, and so is a null body.
			if (body.ItemKeyId == "9017")
				return;
			decimal discount;
			if (string.IsNullOrEmpty(body.Discount))
			{
				discount = 0;
			}else
			{
				// Commas are turned into dots so "12,5" and "12.5" parse alike. If parsing fails,
				// discount is left at whatever TryGetDecimal sets it to.
				StringUtils.TryGetDecimal(body.Discount.Replace(",", "."),out discount);
			}
			// Worked example with 2 decimal places: Quantity 2, RetailPrice 10.00 and Discount
			// "10" give round(20 - 20 * 0.10) = 18.00. Despite its name, this is the line total
			// after the line discount, not the discount itself.
			decimal CalculatedDiscountValue = Math.Round(body.Quantity * body.RetailPrice - body.Quantity * body.RetailPrice * (discount / 100), GlobalVars.GlobalActualCurrency.DecimalPlaces, MidpointRounding.AwayFromZero);
			// The line discount is the rounded gross minus the discounted total, so with the
			// figures above it is 20.00 - 18.00 = 2.00. Rounding both sides first keeps the two
			// values summing exactly to the gross.
			decimal CalculatedTotalDiscounts = Math.Round(body.Quantity * body.RetailPrice, GlobalVars.GlobalActualCurrency.DecimalPlaces, MidpointRounding.AwayFromZero) - CalculatedDiscountValue;

			body.Total = CalculatedDiscountValue;
			body.DiscountPercent1		= discount;
			// NetPrice strips both tax rates from the unit price and is rounded to item decimals,
			// not currency decimals. With 23% tax and no second tax, 10.00 / 1.23 gives 8.1301 at
			// 4 item places.
			body.NetPrice				= Math.Round(body.RetailPrice / (1 + ((body.TaxValue + body.SecondTaxValue) / 100)), GlobalVars.GlobalActualCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero);
			// TotalIncome and TotalTaxes keep 8 decimals so their sum stays close to Total. With
			// Total 18.00 and 23% tax, they are 14.63414634 and 3.36585366.
			body.TotalIncome			= Math.Round(body.Total / (1 + ((body.TaxValue + body.SecondTaxValue) * 0.01m)), 8);
			body.TotalTaxes				= Math.Round((body.Total / (1 + ((body.TaxValue + body.SecondTaxValue) * 0.01m))) * ((body.TaxValue + body.SecondTaxValue) * 0.01m), 8);
			// The global header discount is applied on top of the line discount. With
			// GlobalDiscountPercentage 0, TotalAmount equals Total (18.00).
			body.TotalAmount			= Math.Round(body.Total - (body.Total * (GlobalVars.GlobalDiscountPercentage / 100)), GlobalVars.GlobalActualCurrency.DecimalPlaces, MidpointRounding.AwayFromZero);
			// These are rounded to currency places, unlike TotalIncome: 18.00 / 1.23 becomes
			// 14.63, so TotalTaxAmount below becomes 3.37.
			body.TotalNetAmount			= Math.Round(body.TotalAmount / (1 + ((body.TaxValue + body.SecondTaxValue) * 0.01m)), GlobalVars.GlobalActualCurrency.DecimalPlaces, MidpointRounding.AwayFromZero);
			body.TotalTaxAmount			= (body.TotalAmount - body.TotalNetAmount);
			// TaxAmount uses only the first rate. The second tax is whatever remains of
			// TotalTaxAmount, and Math.Abs keeps it non-negative when rounding pushes TaxAmount
			// above the combined tax.
			body.TaxAmount				= Math.Round(body.TotalAmount - body.TotalAmount / (1 + (body.TaxValue * 0.01m)), GlobalVars.GlobalActualCurrency.DecimalPlaces, MidpointRounding.AwayFromZero);
			body.SecondTaxAmount		= Math.Abs(body.TotalTaxAmount - body.TaxAmount);

			// The header discount is the part removed by the global percentage, so TotalDiscounts
			// covers both line and header discounts.
			body.HeaderDiscountAmount	= body.Total - body.TotalAmount;
			body.TotalDiscounts			= CalculatedTotalDiscounts + body.HeaderDiscountAmount;
		}

		public int CountDocumentTypes(int documentTypeId)
		{
			// The count covers live, cancelled, sub and manual headers, so voided documents still
			// count toward the type.
			string sqlQuery = @"
				select
				    sum(Contagem) as Contagem
				    from 
				    (
				        select
				            ifnull(count(DocumentTypeId),0) as Contagem
				            from DocumentsHeaders
							where DocumentTypeId = @p_documentTypeId
				        union all
				        select
				            ifnull(count(DocumentTypeId),0) as Contagem
				            from DocHeadersCanceled
							where DocumentTypeId = @p_documentTypeId
				        union all
				        select
				            ifnull(count(DocumentTypeId),0) as Contagem
				            from DocumentsHeadersSub
							where DocumentTypeId = @p_documentTypeId
				        union all
				        select
				            ifnull(count(DocumentTypeId),0) as Contagem
				            from DocHeadersManual
							where DocumentTypeId = @p_documentTypeId
				    ) as TableX; ";
			DbParameter[] dbParameters = new DbParameter[1];
			dbParameters[0] = _currentDb.CreateParameter("@p_documentTypeId", documentTypeId);

			DataRow value = _currentDb.GetDataRow(sqlQuery, dbParameters);
			if (value != null)
			{
				return Convert.ToInt32(value[0].ToString());
			}
			else
			{
				// -1 means no row was returned, which is distinct from a real count of 0.
				return -1;
			}
		}
	}
}
