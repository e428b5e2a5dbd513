using Npgsql;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using RalnoRa.Entities;
using RalnoRa.Entities.ViewModel;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
public partial class SalesDocumentProvider
{
        private DbUniversal _currentDb;
        
        internal List<DocumentHeaderBE> GetAllSuspendedHeaders(string whereCondition)
        {
            try
            {
                string stringHeaderFields =
                "   SuspendedDocumentsHeaders.Id as Id,    SuspendedDocumentsHeaders.Terminal as Terminal,    SuspendedDocumentsHeaders.Session as Session,    SuspendedDocumentsHeaders.Shift as Shift, " +
                "	SuspendedDocumentsHeaders.SaleZoneAreaObjectId as SaleZoneAreaObjectId, " +
                "	SuspendedDocumentsHeaders.SerieId as SerieId, " +
                "	SuspendedDocumentsHeaders.Number as Number,    SuspendedDocumentsHeaders.TotalCustomers as TotalCustomers, " +
                "	SuspendedDocumentsHeaders.OsDate as OsDate, " +
                "	SuspendedDocumentsHeaders.CreationDate as CreationDate,    SuspendedDocumentsHeaders.CreationUserId as CreationUserId, " +
                "	SuspendedDocumentsHeaders.CloseUserId as CloseUserId, " +
                "	SuspendedDocumentsHeaders.CloseDate as CloseDate, " +
                "	SuspendedDocumentsHeaders.EntityKeyId as EntityKeyId, " +
                "	SuspendedDocumentsHeaders.EntityDescription as EntityDescription, " +
                "	SuspendedDocumentsHeaders.EntityAddress as EntityAddress, " +
                "	SuspendedDocumentsHeaders.EntityPostalCode as EntityPostalCode,    SuspendedDocumentsHeaders.EntityCity as EntityCity, " +
                "	SuspendedDocumentsHeaders.EntityState as EntityState, " +
                "	SuspendedDocumentsHeaders.EntityVat as EntityVat, " +
                "	SuspendedDocumentsHeaders.CurrencyId as CurrencyId, " +
                "	SuspendedDocumentsHeaders.CurrencyRate as CurrencyRate,    SuspendedDocumentsHeaders.Discount as Discount, " +
                "	SuspendedDocumentsHeaders.DiscountValue as DiscountValue, " +
                "	SuspendedDocumentsHeaders.RoundValue as RoundValue,    SuspendedDocumentsHeaders.TotalIncome as TotalIncome, " +
                "	SuspendedDocumentsHeaders.TotalTaxes as TotalTaxes, " +
                "	SuspendedDocumentsHeaders.TotalDiscounts as TotalDiscounts,    SuspendedDocumentsHeaders.Total as Total, " +
                "	SuspendedDocumentsHeaders.PaymentType as PaymentType, " +
                "	SuspendedDocumentsHeaders.DocumentCopy as DocumentCopy, " +
                "	SuspendedDocumentsHeaders.Deleted as Deleted,    SuspendedDocumentsHeaders.SignatureHashPT as SignatureHashPT,    SuspendedDocumentsHeaders.SignatureVersionPT as SignatureVersionPT, " +
                "	SuspendedDocumentsHeaders.SignatureStampPT as SignatureStampPT, " +
                "	SuspendedDocumentsHeaders.NumDocCX as NumDocCX, " +
                "	SuspendedDocumentsHeaders.SubTotalReference as SubTotalReference, " +
                "	SuspendedDocumentsHeaders.DocReference as DocReference, " +
                "	SuspendedDocumentsHeaders.ExtraDocReference as ExtraDocReference, " +
                "	SuspendedDocumentsHeaders.DocumentTypeId as DocumentTypeId, " +
                "	SuspendedDocumentsHeaders.IdShop as IdShop,    SuspendedDocumentsHeaders.DueDate as DueDate, " +
                "	ifnull(LoadPlaceDate, Creationdate) as LoadPlaceDate, " +
                "	ifnull(UnLoadPlaceDate, Creationdate) as UnLoadPlaceDate, " +
                "	LoadPlaceDescription, " +
                "	UnLoadPlaceDescription, " +
                "	CarrierDescription, " +
                "	XConfigDocumentsTypes.Description as DocumentDescription,    SuspendedDocumentsHeaders.InvoiceType as InvoiceTypeHolder,	XConfigDocumentsTypes.KeyId as DocumentShortDescription,    XConfigDocumentsSeries.Description as SerieDescription,    SuspendedDocumentsHeaders.NumberPersons,    ifnull(SuspendedDocumentsHeaders.HoldingTaxValue,0) as HoldingTaxValue,    ifnull(SuspendedDocumentsHeaders.TotalHoldingTaxes,0) as TotalHoldingTaxes,    ifnull(SuspendedDocumentsHeaders.DueValue,0) as DueValue,    ifnull(SuspendedDocumentsHeaders.ATDocCodeId,'') as ATDocCodeId,    ifnull(SuspendedDocumentsHeaders.StatusReason,'') as StatusReason,   ifnull(SuspendedDocumentsHeaders.EmissionReason,'') as EmissionReason,   SuspendedDocumentsHeaders.DocumentKeyId as DocumentTypeShortDescriptionHolder,    XConfigDocumentsTypes.Description as DocumentTypeDescriptionHolder,    ifnull(SuspendedDocumentsHeaders.NumberCopies,0) as NumberCopies,    ifnull(SuspendedDocumentsHeaders.PaymentModeId, 0) as PaymentModeId,    SuspendedDocumentsHeaders.PaymentDivisionDiscount as PaymentDivisionDiscount,    SuspendedDocumentsHeaders.TotalServiceTax as TotalServiceTax,    SuspendedDocumentsHeaders.Guid as Guid,    SuspendedDocumentsHeaders.HasTaxIncludedPrices as HasTaxIncludedPrices,    SuspendedDocumentsHeaders.DiscountPercent1 as DiscountPercent1,    SuspendedDocumentsHeaders.DiscountPercent2 as DiscountPercent2,    SuspendedDocumentsHeaders.DiscountPercent3 as DiscountPercent3,    SuspendedDocumentsHeaders.LineDiscountAmount as LineDiscountAmount,    SuspendedDocumentsHeaders.PaidAmount as PaidAmount,    SuspendedDocumentsHeaders.AdvancementAmount as AdvancementAmount,    SuspendedDocumentsHeaders.TotalNetamount as TotalNetamount,    SuspendedDocumentsHeaders.TotalTaxAmount as TotalTaxAmount,    SuspendedDocumentsHeaders.EntityCountry as EntityCountry,    SuspendedDocumentsHeaders.CashierFlow as CashierFlow,    SuspendedDocumentsHeaders.Obs,    ifnull(SuspendedDocumentsHeaders.EntityAddressId,0) as EntityAddressId,    ifnull(SuspendedDocumentsHeaders.TaxRegionId,1) as TaxRegionId ";
                
                string query =
                " SELECT * FROM " +
                "   (  SELECT " +
                "   		<<HEADERFIELDS>> " +
                "   		FROM SuspendedDocumentsHeaders " +
                "   	left join XConfigDocumentsTypes on " +
                "   		SuspendedDocumentsHeaders.DocumentTypeId = XConfigDocumentsTypes.Id" +
                "   	left join XConfigDocumentsSeries on " +
                "   		SuspendedDocumentsHeaders.SerieId = XConfigDocumentsSeries.Id" +
                "   		" + whereCondition + "" +
                "   ) as DocHeaders " +
                "  ORDER BY SerieId, Id DESC ";
                
                query = query.Replace("<<HEADERFIELDS>>", stringHeaderFields);

                DataTable dt = this._currentDb.GetDataTable(query);

                List<DocumentHeaderBE> resolvedEntities = new List<DocumentHeaderBE>();

                if (dt != null)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        DocumentHeaderBE entity = new DocumentHeaderBE();
                        
                        DataRow row = dt.Rows[i];

                        entity.Id = Convert.ToInt32(row["Id"]);
                        if ((!row.IsNull("Terminal")))
                        {
                            entity.Terminal = Convert.ToInt32(row["Terminal"].ToString());
                        }
                        if ((!row.IsNull("Session")))
                        {
                            entity.Session = Convert.ToInt32(row["Session"].ToString());
                        }
                        if ((!row.IsNull("Shift")))
                        {
                            entity.Shift = Convert.ToInt32(row["Shift"].ToString());
                        }
                        if ((!row.IsNull("SaleZoneAreaObjectId")))
                        {
                            entity.SaleZoneAreaObjectId = Convert.ToInt32(row["SaleZoneAreaObjectId"].ToString());
                        }
                        if ((!row.IsNull("SerieId")))
                        {
                            entity.SerieId = Convert.ToInt32(row["SerieId"].ToString());
                        }
                        if ((!row.IsNull("Number")))
                        {
                            entity.Number = Convert.ToInt32(row["Number"].ToString());
                        }
                        if ((!row.IsNull("OsDate")))
                        {
                            entity.OsDate = Convert.ToDateTime(row["OsDate"].ToString());
                        }                        
                        if ((!row.IsNull("CreationDate")))
                        {
                            entity.CreationDate = Convert.ToDateTime(row["CreationDate"].ToString());
                        }
                        if ((!row.IsNull("CreationUserId")))
                        {
                            entity.CreationUserId = Convert.ToInt32(row["CreationUserId"].ToString());
                        }
                        if ((!row.IsNull("CloseUserId")))
                        {
                            entity.CloseUserId = Convert.ToInt32(row["CloseUserId"].ToString());
                        }
                        if ((!row.IsNull("CloseDate")))
                        {
                            entity.CloseDate = Convert.ToDateTime(row["CloseDate"].ToString());
                        }
                        if ((!row.IsNull("EntityKeyId")))
                        {
                            entity.EntityKeyId = row["EntityKeyId"].ToString();
                        }
                        if ((!row.IsNull("EntityDescription")))
                        {
                            entity.EntityDescription = row["EntityDescription"].ToString();
                        }
                        if ((!row.IsNull("EntityAddress")))
                        {
                            entity.EntityAddress = row["EntityAddress"].ToString();
                        }
                        if ((!row.IsNull("EntityPostalCode")))
                        {
                            entity.EntityPostalCode = row["EntityPostalCode"].ToString();
                        }
                        if ((!row.IsNull("EntityCity")))
                        {
                            entity.EntityCity = row["EntityCity"].ToString();
                        }
                        if ((!row.IsNull("EntityState")))
                        {
                            entity.EntityState = row["EntityState"].ToString();
                        }
                        if ((!row.IsNull("EntityVat")))
                        {
                            entity.EntityVat = row["EntityVat"].ToString();
                        }
                        if ((!row.IsNull("CurrencyId")))
                        {
                            entity.CurrencyId = Convert.ToInt32(row["CurrencyId"].ToString());
                        }
                        if ((!row.IsNull("CurrencyRate")))
                        {
                            entity.CurrencyRate = StringUtils.StringToDecimal(row["CurrencyRate"].ToString());
                        }
                        if ((!row.IsNull("Discount")))
                        {
                            entity.Discount = row["Discount"].ToString();
                        }
                        if ((!row.IsNull("DiscountValue")))
                        {
                            entity.DiscountValue = StringUtils.StringToDecimal(row["DiscountValue"].ToString());
                        }
                        if ((!row.IsNull("RoundValue")))
                        {
                            entity.RoundValue = StringUtils.StringToDecimal(row["RoundValue"].ToString());
                        }
                        if ((!row.IsNull("TotalIncome")))
                        {
                            entity.TotalIncome = Math.Abs(StringUtils.StringToDecimal(row["TotalIncome"].ToString()));
                        }
                        if ((!row.IsNull("TotalTaxes")))
                        {
                            entity.TotalTaxes = Math.Abs(StringUtils.StringToDecimal(row["TotalTaxes"].ToString()));
                        }
                        if ((!row.IsNull("TotalDiscounts")))
                        {
                            entity.TotalDiscounts = Math.Abs(StringUtils.StringToDecimal(row["TotalDiscounts"].ToString()));
                        }
                        if ((!row.IsNull("Total")))
                        {
                            entity.Total = decimal.Round(Math.Abs(StringUtils.StringToDecimal(row["Total"].ToString())), 2);
                        }
                        if ((!row.IsNull("PaymentType")))
                        {
                            entity.PaymentType = Convert.ToInt32(row["PaymentType"].ToString());
                        }
                        if ((!row.IsNull("DocumentCopy")))
                        {
                            entity.DocumentCopy = DbUtil.GetBoolean(this._currentDb.DbType, row["DocumentCopy"]);
                        }
                        if ((!row.IsNull("Deleted")))
                        {
                            entity.Deleted = DbUtil.GetBoolean(this._currentDb.DbType, row["Deleted"]);
                        }
                        if ((!row.IsNull("TotalCustomers")))
                        {
                            entity.TotalCustomers = Convert.ToInt32(row["TotalCustomers"].ToString());
                        }
                        if ((!row.IsNull("SignatureHashPT")))
                        {
                            entity.SignatureHashPT = row["SignatureHashPT"].ToString();
                        }
                        if ((!row.IsNull("SignatureVersionPT")))
                        {
                            entity.SignatureVersionPT = Convert.ToInt32(row["SignatureVersionPT"].ToString());
                        }
                        if ((!row.IsNull("SignatureStampPT")))
                        {
                            entity.SignatureStampPT = row["SignatureStampPT"].ToString();
                        }
                        if ((!row.IsNull("NumDocCX")))
                        {
                            entity.NumDocCX = Convert.ToInt32(row["NumDocCX"].ToString());
                        }
                        if ((!row.IsNull("SubTotalReference")))
                        {
                            entity.SubTotalReference = row["SubTotalReference"].ToString();
                        }
                        if ((!row.IsNull("DocReference")))
                        {
                            entity.DocReference = row["DocReference"].ToString();
                        }
                        if ((!row.IsNull("DocumentTypeId")))
                        {
                            entity.DocumentTypeId = Convert.ToInt32(row["DocumentTypeId"].ToString());
                        }						
						if(!row.IsNull("DocumentDescription"))
						{
							entity.DocumentTypeDescriptionHolder = row["DocumentDescription"].ToString();
						}
						if(!row.IsNull("DocumentShortDescription"))
						{
							entity.DocumentKeyId = row["DocumentShortDescription"].ToString();
						}
                        if ((!row.IsNull("IdShop")))
                        {
                            entity.IdShop = Convert.ToInt32(row["IdShop"].ToString());
                        }
                        if ((!row.IsNull("DueDate")))
                        {
                            entity.DueDate = Convert.ToDateTime(row["DueDate"]);
                        }   
                        if ((!row.IsNull("LoadPlaceDate")))
                        {
                            entity.LoadPlaceDate = Convert.ToDateTime(row["LoadPlaceDate"].ToString());
                        }  
                        if ((!row.IsNull("UnloadPlaceDate")))
                        {
                             entity.UnloadPlaceDate = Convert.ToDateTime(row["UnloadPlaceDate"].ToString());
                        }
                        if ((!row.IsNull("LoadPlaceDescription")))
                        {
                            entity.LoadPlaceDescription = row["LoadPlaceDescription"].ToString();
                        }
                        if ((!row.IsNull("UnloadPlaceDescription")))
                        {
                            entity.UnloadPlaceDescription = row["UnloadPlaceDescription"].ToString();
                        }   
                        if ((!row.IsNull("CarrierDescription")))
                        {
                            entity.CarrierDescription = row["CarrierDescription"].ToString();
                        }                        			
                        if ((!row.IsNull("NumberPersons")))
                        {
                            entity.NumberPersons = Convert.ToInt32(row["NumberPersons"].ToString());
                        }
                        if ((!row.IsNull("HoldingTaxValue")))
                        {
                            entity.HoldingTaxValue  = StringUtils.StringToDecimal(row["HoldingTaxValue"].ToString());
                        }
                        if ((!row.IsNull("TotalHoldingTaxes")))
                        {
                            entity.TotalHoldingTaxes  = StringUtils.StringToDecimal(row["TotalHoldingTaxes"].ToString());
                        }
                        if(!row.IsNull("DueValue"))
                        {
                           entity.DueValue = StringUtils.StringToDecimal(row["DueValue"].ToString());
                        }
                        if(!row.IsNull("ATDocCodeId"))
                        {
                           entity.ATDocCodeId = row["ATDocCodeId"].ToString();
                        }
                        
                        if(!row.IsNull("StatusReason"))
                        {
                           entity.StatusReason = row["StatusReason"].ToString();
                        }
                        
                        if(!row.IsNull("EmissionReason"))
                        {
                           entity.EmissionReason = row["EmissionReason"].ToString();
                        }
                        						
			if(!row.IsNull("DocumentTypeShortDescriptionHolder"))
			{
				entity.DocumentKeyId = row["DocumentTypeShortDescriptionHolder"].ToString();
			}
			
			if(!row.IsNull("InvoiceTypeHolder"))
			{
				entity.InvoiceType = row["InvoiceTypeHolder"].ToString();
			}
			
			if(!row.IsNull("DocumentTypeDescriptionHolder"))
			{
				entity.DocumentTypeDescriptionHolder = row["DocumentTypeDescriptionHolder"].ToString();
			}
			                        
			int numberCopies = 0;
			if ((!row.IsNull("NumberCopies")))
			{
				int.TryParse(row["NumberCopies"].ToString(), out numberCopies);
			}
			entity.NumberCopies = numberCopies;
			
			int paymentModeId;
			int.TryParse(row["PaymentModeId"].ToString(), out paymentModeId);
			entity.PaymentModeId = paymentModeId;
			
			if(!row.IsNull("PaymentDivisionDiscount"))
			{
				entity.PaymentDivisionDiscount = StringUtils.StringToDecimal(row["PaymentDivisionDiscount"].ToString());
			}
			
			if(!row.IsNull("TotalServiceTax"))
			{
				entity.TotalServiceTax = StringUtils.StringToDecimal(row["TotalServiceTax"].ToString());
			}
			
			if(!row.IsNull("Guid") && !string.IsNullOrEmpty(row["Guid"].ToString())) 
			{
				entity.Guid = new Guid(row["Guid"].ToString());
			}
			
			if(!row.IsNull("HasTaxIncludedPrices"))
			{
				entity.HasTaxIncludedPrices = DbUtil.GetBoolean(this._currentDb.DbType, row["HasTaxIncludedPrices"]);
			}
			else
			{
				entity.HasTaxIncludedPrices = false;
			}
			
			if(!row.IsNull("DiscountPercent1"))
			{
				entity.DiscountPercent1 = StringUtils.StringToDecimal(row["DiscountPercent1"].ToString());
			}
			
			if(!row.IsNull("DiscountPercent2"))
			{
				entity.DiscountPercent2 = StringUtils.StringToDecimal(row["DiscountPercent2"].ToString());
			}
			
			if(!row.IsNull("DiscountPercent3"))
			{
				entity.DiscountPercent3 = StringUtils.StringToDecimal(row["DiscountPercent3"].ToString());
			}
			
			if(!row.IsNull("LineDiscountAmount"))
			{
				entity.LineDiscountAmount = StringUtils.StringToDecimal(row["LineDiscountAmount"].ToString());
			}
			
			if(!row.IsNull("PaidAmount"))
			{
				entity.PaidAmount = StringUtils.StringToDecimal(row["PaidAmount"].ToString());
			}
			
			if(!row.IsNull("AdvancementAmount"))
			{
				entity.AdvancementAmount = StringUtils.StringToDecimal(row["AdvancementAmount"].ToString());
			}
			
			if(!row.IsNull("TotalNetAmount")) 
			{
				entity.TotalNetAmount = StringUtils.StringToDecimal(row["TotalNetAmount"].ToString());
			}
			
			if(!row.IsNull("TotalTaxAmount")) 
			{
				entity.TotalTaxAmount = StringUtils.StringToDecimal(row["TotalTaxAmount"].ToString());
			}

			if(!row.IsNull("EntityAddressId"))
			{
				entity.EntityAddressId = Convert.ToInt32(row["EntityAddressId"].ToString());
			}

			if(!row.IsNull("EntityCountry"))
			{
				entity.EntityCountry = row["EntityCountry"].ToString();
			}
			
			if(!row.IsNull("ExtraDocReference"))
			{
				entity.ExtraDocReference = row["ExtraDocReference"].ToString();
			}
			
			if(!row.IsNull("CashierFlow"))
			{
				entity.CashierFlow = Convert.ToInt32(row["CashierFlow"].ToString());
			}

    		if(!row.IsNull("TaxRegionId"))
			{
    			entity.TaxRegionId = Convert.ToInt32(row["TaxRegionId"].ToString());
			}
			else
			{
                entity.TaxRegionId = 1;
			}
    		
    		if(!row.IsNull("obs"))
			{
				entity.Obs = row["obs"].ToString();
			}

			entity.Number = entity.Id;
						
			resolvedEntities.Add(entity);

                    }
                    return resolvedEntities;
                }
                else
                {
                    return resolvedEntities;
                }

            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
        }
        
        public List<T> GetBetween<T>(DateTime initialDate, DateTime finalDate) where T : ItemTransactionDocument, new()
        {
            List<T> resolvedEntities = new List<T>();
            List<DocumentHeaderBE> headersEntities = new List<DocumentHeaderBE>();
            
            try
            {
                headersEntities = GetAllHeaders(initialDate, finalDate, true);
            }
            catch(Exception ex) 
            {
                Log.Write(ex);
                return null;
            }
            
            foreach (DocumentHeaderBE headerEntity in headersEntities)
            {
                 List<DocumentBodyBE> detailsEntites = new List<DocumentBodyBE>();
                
                try
            	{
                   detailsEntites = GetAllDocumentBodyOf(headerEntity.DocumentTypeId, headerEntity.SerieId, headerEntity.Number, "DocumentsBodys");
            	}
            	catch (Exception ex) 
            	{
            		Log.Write(ex);
               		return null;
           	    }
			
                T resolvedEntity = new T();
   
            	try
            	{
                  resolvedEntity =  BuildFromOldEntities<T>(headerEntity, detailsEntites, true, false);	
            	}
            	catch (Exception ex) 
            	{
            		Log.Write(ex);
               		return null;
           	    }
           	    
                resolvedEntities.Add(resolvedEntity);
            }

            return resolvedEntities;
        }


        public List<DocumentHeaderBE> GetAllDocumentHeaderByCustomer(string customerId)
        {
            return GetAllDocumentHeaderByCustomer(customerId, null);
        }

        public List<DocumentHeaderBE> GetAllDocumentHeaderByCustomer(string customerId, string dataTable)
        {
            try
            {
                string internalHeaderTable = "DocumentsHeaders";
                if (dataTable != null)
                    internalHeaderTable = dataTable;

                DataTable table = _currentDb.GetDataTable("SELECT * FROM " + internalHeaderTable + " WHERE EntityKeyId='" + customerId.ToString().Replace("'", "''") + "' ORDER BY CloseDate DESC;");

                List<DocumentHeaderBE> entries = new List<DocumentHeaderBE>();
                for (int i = 0; i < table.Rows.Count; i++)
                {
                    DocumentHeaderBE entry = new DocumentHeaderBE();
                    entry = DocumentHeaderSelect(Convert.ToInt32(table.Rows[i]["Id"].ToString()), internalHeaderTable);
                    entries.Add(entry);
                }
                return entries;

            }
            catch (System.Exception ex)
            {
                Log.Write(ex);
                return null;
            }
        }

        public List<T> GetForCustomerKeyId<T>(string customerKeyId, bool loadDetails) where T : ItemTransactionDocument, new()
        {
            List<T> resolvedEntities = new List<T>();
            List<DocumentHeaderBE> headersEntities = new List<DocumentHeaderBE>();

            try
            {
                headersEntities = GetAllDocumentHeaderByCustomer(customerKeyId);                
            }
            catch (Exception ex) 
            {
                Log.Write(ex);
                return null;
            }

            if (headersEntities == null)
                return null;

            foreach (DocumentHeaderBE headerEntity in headersEntities)
            {
                List<DocumentBodyBE> detailsEntites = new List<DocumentBodyBE>();

                if (loadDetails)
                {

                    try
                    {
                        detailsEntites = GetAllDocumentBodyOf(headerEntity.DocumentTypeId, headerEntity.SerieId, headerEntity.Number, "DocumentsBodys");
                    }
                    catch (Exception ex)
                    {
                        Log.Write(ex);
                        return null;
                    }
                }


                T resolvedEntity = new T();
                try
                {   
                    resolvedEntity = BuildFromOldEntities<T>(headerEntity,detailsEntites, loadDetails);
                }
                catch (Exception ex) 
                {
                    Log.Write(ex);
                    return null;
                }

                resolvedEntities.Add(resolvedEntity);
            }

            return resolvedEntities;
        }

        public ObservableCollection<SalesDocumentDetail> GetSimpleCrmDetailsForDoc(int documentType, int documentSeries, int documentNumber)
        {
            ObservableCollection<SalesDocumentDetail> resolvedEntities = new ObservableCollection<SalesDocumentDetail>();
            List<DocumentBodyBE> detailsEntites = new List<DocumentBodyBE>();

            try
            {
                detailsEntites = GetAllDocumentBodyOf(documentType, documentSeries, documentNumber, "DocumentsBodys");
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
			
            foreach (DocumentBodyBE detailEntity in detailsEntites)
            {

                SalesDocumentDetail resolvedEntity = new SalesDocumentDetail();
                CommonStructures.DiscountPercentage  discountPercent  = new CommonStructures.DiscountPercentage();
                discountPercent.Percentage1 = detailEntity.DiscountPercent1;
                discountPercent.Percentage2 =  detailEntity.DiscountPercent2;
                discountPercent.Percentage3 =  detailEntity.DiscountPercent3;
                if(! String.IsNullOrEmpty(detailEntity.Discount) && 	!detailEntity.Discount.Equals("0") && detailEntity.DiscountPercent1 == 0 && detailEntity.DiscountPercent2 == 0 && detailEntity.DiscountPercent3 == 0)
                    {
                        decimal  percValue =0;
                        StringUtils.TryGetDecimal(detailEntity.Discount, out percValue);
                        discountPercent.TotalPercentage =percValue;
                    }
                  resolvedEntity.DiscountPercent =   discountPercent;
                  resolvedEntity.Item = new ItemBE();
                  if(detailEntity.ItemDescription != null)
                    resolvedEntity.Item.Description = detailEntity.ItemDescription;


    			CommonStructures.Price price = new CommonStructures.Price();
                    			
    			price.NetPrice = detailEntity.NetPrice;
    			price.TaxIncludedPrice = detailEntity.RetailPrice;
    			
                resolvedEntity.Price = price;
                resolvedEntity.Quantity = detailEntity.Quantity;
                resolvedEntity.TotalAmount = detailEntity.TotalAmount;
                resolvedEntity.ItemKeyId =  detailEntity.ItemKeyId;
                resolvedEntities.Add(resolvedEntity);
            }


            return resolvedEntities;
        }


        public List<T> GetForTypeAndSeries<T>(DocumentSelectionCriteria criteria, bool LoadFullData = false) where T : ItemTransactionDocument, new()
        {
            List<T> resolvedEntities = new List<T>();
            List<DocumentHeaderBE> headersEntities = new List<DocumentHeaderBE>();

            try
            {
                headersEntities = GetAllHeaders(criteria);
            }
            catch (Exception ex) 
            {
                Log.Write(ex);
                return null;
            }
            
             foreach (DocumentHeaderBE headerEntity in headersEntities)
            {   
                T resolvedEntity = new T();
               
                try
                {   
                    resolvedEntity =  BuildFromOldEntities<T>(headerEntity, null,false,false);	
                }
                catch (Exception ex) 
                {
                    Log.Write(ex);
                    return null;
                }
                
                resolvedEntities.Add(resolvedEntity);
            }
          
           return resolvedEntities;
        }

}
}
