/*
 * Loads a customer's sales documents and turns each stored header, with its body rows if asked,
 * into a typed document object. Headers are read first. For each header, body rows are then read
 * from "DocumentsBodys" and combined through BuildFromOldEntities. An exception at any step is
 * logged and makes the whole call return null, never a partial list.
 */
using Npgsql;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
public partial class SalesDocumentProvider
{
        
        




        /// <summary>
        /// Returns null on any failure. A customer with no headers gets an empty list instead, so
        /// callers can tell the two apart.
        /// </summary>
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
                // When loadDetails is false, this empty list is what reaches the builder.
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


                // This instance is replaced by the builder's result.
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




}
}
