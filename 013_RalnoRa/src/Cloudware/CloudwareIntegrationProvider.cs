/*
 * Maps local records to Cloudware ids in the CloudwareIntegrationId table behind a per-type
 * in-memory cache, and stores per-document Cloudware results in DocumentsHeadersExtraData and
 * CloudwareIntegrationPayments. The mapping methods use the database handle given at construction,
 * accept only the five types preset in the cache, and key rows by the type's Name. Get reads the
 * cache before the table, and the writers refresh the cache after a positive write. The document
 * methods, including the payment reader, open a fresh clone of the current database on every call
 * and keep no state.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Cloudware
{
    internal class CloudwareIntegrationProvider
    {
        private DbUniversal _currentDb;
        /// <summary>
        /// Without an argument, the provider works on its own clone of the current database.
        /// </summary>
        internal CloudwareIntegrationProvider(): this(Db.CurrentDatabase.Clone()) { }

        internal CloudwareIntegrationProvider(DbUniversal db)
        {
            _currentDb = db;
        }

        /// <summary>
        /// Cache of local key to Cloudware id for each type. Its keys also decide which types every
        /// mapping method accepts, and each provider instance starts with empty caches.
        /// </summary>
        private Dictionary<Type, Dictionary<string, string>> _types = new Dictionary<Type, Dictionary<string, string>>()
        {
            { typeof(XConfigDocumentsSeriesBE), new Dictionary<string, string>() },
            { typeof(ItemBE), new Dictionary<string, string>() },
            { typeof(Entity), new Dictionary<string, string>() },
            { typeof(ItemUnitBE), new Dictionary<string, string>() },
            { typeof(Address), new Dictionary<string, string>() }
        };

        /// <summary>
        /// Returns every stored mapping for the type and replaces that type's cache with it, but
        /// only when rows come back, so an empty table leaves the cache as it was. An unsupported
        /// or null type, or any database error, yields an empty dictionary. A repeated EntityKeyId
        /// makes Add throw, which ends the load with a partial result and no cache update.
        /// </summary>
        internal Dictionary<string, string> GetAll(Type type)
        {     
            Dictionary<string, string> dicResults = new Dictionary<string, string>();     

            if (type != null && _types.ContainsKey(type))
            {
                try
                {
                    string query = "select EntityKeyId, EntityId from CloudwareIntegrationId where EntityType = @p_type;";
                    DataTable dt = _currentDb.GetDataTable(query, new DbParameter[]
                    {
                        _currentDb.CreateParameter("@p_type", type.Name)
                    });

                    if (dt != null && dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            string keyId = null;
                            string id = null;

                            if (row != null && !row.IsNull("EntityKeyId"))
                                keyId = row["EntityKeyId"].ToString();

                            if (row != null && !row.IsNull("EntityId"))
                                id = row["EntityId"].ToString();

                            if (!string.IsNullOrEmpty(keyId) && !string.IsNullOrEmpty(id))
                                dicResults.Add(keyId, id);
                        }

                        _types[type] = dicResults;
                    }
                }

                catch { }
            }

            return dicResults;
        }

        /// <summary>
        /// Checks the cache first and the table second: a miss is queried, and a non-empty answer
        /// is cached so later calls for the same key skip the database. Null is returned for an
        /// unsupported type, an empty key, no row or a failed query. Misses are not cached, so they
        /// are queried again each time.
        /// </summary>
        internal string Get(Type type, string keyId)
        {
            string result = null;

            if (type != null && _types.ContainsKey(type) && !string.IsNullOrEmpty(keyId))
            {
                if (_types[type].ContainsKey(keyId))
                    result = _types[type][keyId];

                else
                {
                    try
                    {
                        string query = "select EntityId from CloudwareIntegrationId where EntityType = @p_type and EntityKeyId = @p_keyId;";
                        DataRow dr = _currentDb.GetDataRow(query, new DbParameter[]
                        {
                            _currentDb.CreateParameter("@p_type", type.Name),
                            _currentDb.CreateParameter("@p_keyId", keyId)
                        });

                        if (dr != null && !dr.IsNull("EntityId"))
                            result = dr["EntityId"].ToString();
                    }

                    catch { }

                    if (!string.IsNullOrEmpty(result))
                        _types[type][keyId] = result;
                }
            }

            return result;
        }

        /// <summary>
        /// Upserts one mapping, overwriting the id of an existing type and key pair, and caches it
        /// only when the command reports affected rows. Invalid arguments do nothing, and errors
        /// are swallowed, leaving the cache untouched.
        /// </summary>
        internal void SaveId(Type type, string keyId, string id)
        {
            try
            {
                if (type != null && _types.ContainsKey(type) && !string.IsNullOrEmpty(keyId) && !string.IsNullOrEmpty(id))
                {
                    string query = "insert into CloudwareIntegrationId (EntityType, EntityKeyId, EntityId) values" +
                        " (@p_type, @p_keyId, @p_id) on duplicate key update EntityId = @p_id;";

                    int nrRecordsSaved = _currentDb.ExecuteCommand(query, new DbParameter[]
                    {
                        _currentDb.CreateParameter("@p_type", type.Name),
                        _currentDb.CreateParameter("@p_keyId", keyId),
                        _currentDb.CreateParameter("@p_id", id)
                    });

                    if (nrRecordsSaved > 0)
                        _types[type][keyId] = id;
                }
            }

            catch { }
        }

        internal void SaveSync(Type type, Dictionary<string, string> ids)
        {
            if (type != null && _types.ContainsKey(type) && ids != null)
            {
                int i = 0;
                int idsCount = ids.Count;
                // For n entries, the key parameters sit at 0..n-1, the id parameters at n..2n-1
                // and the type at 2n. With two entries that is indexes 0-1, 2-3 and 4, and an
                // empty dictionary sends only the delete.
                DbParameter[] parameters = new DbParameter[idsCount * 2 + 1];

                string query = "delete from CloudwareIntegrationId where EntityType = @p_type;";

                foreach(KeyValuePair<string, string> entry in ids)
                {
                    query += " insert into CloudwareIntegrationId (EntityType, EntityKeyId, EntityId) values (@p_type, @p_keyId" + i.ToString()
                        + ", @p_id" + i.ToString() + ");";

                    parameters[i] = _currentDb.CreateParameter("@p_keyId" + i.ToString(), entry.Key);
                    parameters[idsCount + i] = _currentDb.CreateParameter("@p_Id" + i.ToString(), entry.Value);

                    i++;
                }

                parameters[idsCount * 2] = _currentDb.CreateParameter("@p_type", type.Name);

                // On a positive count, the caller's dictionary object itself becomes the cache, so
                // later changes to it show through Get.
                if (_currentDb.ExecuteCommand(query, parameters) > 0)
                    _types[type] = ids;
            }
        }

        /// <summary>
        /// Returns the Cloudware id stored for the document guid, or 0 when there is no row or no
        /// id. isResume becomes true when the id is positive and the self-join finds it on more
        /// than one row: if the guid's id 57 is also stored for two other guids, Ocorrences is 3.
        /// </summary>
        internal int GetExtraData(string guid, out bool isResume)
        {
            isResume = false;
            DbUniversal db = Db.CurrentDatabase.Clone();
            string query = @"SELECT 
                               Document.CloudWareId AS CloudWareId,
                               Count(Document.CloudWareId) AS Ocorrences
                           FROM
                               DocumentsHeadersExtraData AS Document
                               
                           LEFT JOIN DocumentsHeadersExtraData AS Documents
                           ON Documents.CloudWareId = Document.CloudWareId
                               
                           WHERE
                               Document.Guid = @p_guid
                           GROUP BY Document.CloudWareId;";

            DataRow dr = db.GetDataRow(query, new DbParameter[]
            {
                db.CreateParameter("@p_guid", guid)
            });

            if (dr != null && !dr.IsNull("CloudWareId") && !dr.IsNull("Ocorrences"))
            {
                int cloudwareId = Convert.ToInt32(dr["CloudWareId"]);
                
                if(cloudwareId > 0 && Convert.ToInt32(dr["Ocorrences"]) > 1)
                    isResume = true;

                return cloudwareId;
            }

            else
                return 0;
        }

        internal Dictionary<string, string> GetExtraData(IEnumerable<string> guids)
        {
            int i = 0;
            int dataCount = guids.Count();
            string[] parameters = new string[dataCount];
            DbUniversal db = Db.CurrentDatabase.Clone();
            DbParameter[] dbparameters = new DbParameter[dataCount];

            Dictionary<string, string> results = new Dictionary<string, string>();

            foreach (string guid in guids)
            {
                parameters[i] = "@p_guid" + i.ToString();
                dbparameters[i] = db.CreateParameter(parameters[i], guid);
                i++;
            }

            string query = @"SELECT 
                               Guid,
                               CloudWareId
                           FROM
                               DocumentsHeadersExtraData                    
                           WHERE
                               Guid in (" + string.Join(", ", parameters) + ");";

            DataTable dt = db.GetDataTable(query, dbparameters);
            if(dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow row in dt.Rows)
                {
                    if(!row.IsNull("Guid") && !row.IsNull("CloudWareId"))
                    {
                        var cloudwareId = Convert.ToInt32(row["CloudWareId"]);

                        if (cloudwareId > 0)
                            results.Add(row["Guid"].ToString(), row["CloudWareId"].ToString());
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Upserts the Cloudware id and date for one document. A new row gets an empty
        /// InvoiceEntity, while an existing row keeps its other columns.
        /// </summary>
        internal void SaveExtraData(int comunicatedId, DateTime comunicatedDate, string guid)
        {
            DbUniversal db = Db.CurrentDatabase.Clone();
            string query = @"insert into DocumentsHeadersExtraData 
                                    (Guid, InvoiceEntity, CloudWareId, CloudWareDate) 
                                    VALUES (@p_guid, '', @p_id, @p_date) 
                             on duplicate key update CloudWareId = @p_id, CloudWareDate = @p_date;";

            db.ExecuteCommand(query, new DbParameter[]
            {
                db.CreateParameter("@p_guid", guid),
                db.CreateParameter("@p_id", comunicatedId),
                db.CreateParameter("@p_date", comunicatedDate)
            });
        }

        internal void SaveExtraData(int comunicatedId, DateTime comunicatedDate, IEnumerable<string> guids)
        {
            DbUniversal db = Db.CurrentDatabase.Clone();
            int i = 0;
            string query = "";
            int nrParameters = guids.Count();
            DbParameter[] parameters = new DbParameter[nrParameters + 2];

            foreach (string guid in guids)
            {
                parameters[i] = db.CreateParameter("@p_guid" + i.ToString(), guid);
                query += @"insert into DocumentsHeadersExtraData 
                                    (Guid, InvoiceEntity, CloudWareId, CloudWareDate) 
                                    VALUES (@p_guid" + i.ToString() + @", '', @p_id, @p_date) 
                             on duplicate key update CloudWareId = @p_id, CloudWareDate = @p_date; ";
                i++;
            }

            parameters[nrParameters] = db.CreateParameter("@p_id", comunicatedId);
            parameters[nrParameters + 1] = db.CreateParameter("@p_date", comunicatedDate);

            db.ExecuteCommand(query, parameters);
        }

        /// <summary>
        /// Builds Cloudware receipts from the document's local payment lines, found by document
        /// type key, series and number. Rows whose payment type is missing from
        /// GlobalListPaymentType or has SendToCheckingAccount set are skipped, so the list can be
        /// empty. A null return means there were no rows or an error occurred.
        /// </summary>
        internal List<CloudwareReceipt> GetDocumentPayments(string type, int serie, int number)
        {
            try
            {
                // Maps each document type KeyId to its numeric Id for the query. A repeated KeyId
                // or an unknown type throws, which ends in the null return.
                var dicDocumentTypes = GlobalVars.GlobalListXConfigDocumentsTypes.ToDictionary(x => x.KeyId, y => y.Id);

                DbUniversal db = Db.CurrentDatabase.Clone();
                string query = @"select PaymentTypeId, PaymentMechanism, Total from InvoicePaymentDetails
                        where DocumentTypeId = @p_typeId and SerieId = @p_serie and InvoiceNumber = @p_number;";

                DataTable dt = db.GetDataTable(query, new DbParameter[]
                {
                    db.CreateParameter("@p_typeId", dicDocumentTypes[type]),
                    db.CreateParameter("@p_serie", serie),
                    db.CreateParameter("@p_number", number)
                });

                if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
                {
                    List<CloudwareReceipt> lstPayments = new List<CloudwareReceipt>();

                    foreach (DataRow row in dt.Rows)
                    {
                        if (!row.IsNull("PaymentTypeId"))
                        {
                            // Get the payment type details
                            int paymentTypeId = Convert.ToInt32(row["PaymentTypeId"]);
                            PaymentTypeBE paymentType = GlobalVars.GlobalListPaymentType.FirstOrDefault(x => x.Id == paymentTypeId);

                            // Checking this value, because some types of payment we don't deal with at Cloudware              
                            if (paymentType != null && !paymentType.SendToCheckingAccount)
                            {
                                CloudwareReceipt payment = new CloudwareReceipt();

                                if (!row.IsNull("PaymentMechanism"))
                                    payment.PaymentMechanism = CloudwareClientIntegration.GetCloudwarePaymentMechanism(row["PaymentMechanism"].ToString());

                                if (!row.IsNull("Total"))
                                    payment.Paid = row["Total"].ToString().StringToDecimal();

                                // For type FT, series 1 and number 25, Info reads "FT 1/25".
                                payment.Info = type + " " + serie.ToString() + "/" + number.ToString();

                                lstPayments.Add(payment);
                            }
                        }
                    }

                    return lstPayments;
                }
            }

            catch { }

            return null;
        }

        /// <summary>
        /// Returns the payment ids recorded for the document guid, or null rather than an empty
        /// list when none are stored.
        /// </summary>
        internal List<string> GetDocumentPaymentsIds(string guid)
        {
            DbUniversal db = Db.CurrentDatabase.Clone();
            string query = "select PaymentId from CloudwareIntegrationPayments where DocGuid = @p_guid;";

            DataTable dt = db.GetDataTable(query, new DbParameter[]
            {
                db.CreateParameter("@p_guid", guid)
            });

            if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
            {
                List<string> lstPaymentsIds = new List<string>();

                foreach (DataRow row in dt.Rows)
                {
                    if (row != null && !row.IsNull("PaymentId"))
                        lstPaymentsIds.Add(row["PaymentId"].ToString());
                }

                return lstPaymentsIds;
            }

            else
                return null;
        }

        internal void SaveDocumentPaymentsIds(string guid, IEnumerable<string> comunicatedIds)
        {
            DbUniversal db = Db.CurrentDatabase.Clone();
            int i = 1;
            string query = "delete from CloudwareIntegrationPayments where DocGuid = @p_guid;";
            int nrRecords = comunicatedIds.Count();
            var parameters = new DbParameter[nrRecords + 1];

            parameters[0] = db.CreateParameter("@p_guid", guid);

            foreach (string comunicatedId in comunicatedIds)
            {
                parameters[i] = db.CreateParameter("@p_paymentId" + i.ToString(), comunicatedId);
                query += " insert into CloudwareIntegrationPayments (DocGuid, PaymentId) VALUES (@p_guid, @p_paymentId" + i.ToString() + ");";
                i++;
            }

            db.ExecuteCommand(query, parameters);
        }
    }
}
