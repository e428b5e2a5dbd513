/*
 * Wraps a REST data protection service behind synchronous calls: each method builds a RestRequest
 * for the shared client, fills route segments or a JSON body, runs it and reduces the response.
 * Writes report success as a bool, while reads return the deserialized data or null. Only status
 * 200 counts as success, so any other status, 201 or 204 included, reads as failure.
 */
using System.Collections.Generic;
using System.Net;
using RestSharp;
using RalnoRa.Entities.DataProtectionService;

namespace RalnoRa.Business.DataProtectionService
{
    public class DataProtectionServiceManager
    {
        /// <summary>The data protection service (a setting; by default this machine).</summary>
        public static string BaseUrl { get; set; } = "http://localhost:8445/api/";

        private readonly RestClient client;

        public DataProtectionServiceManager()
        {
            client = new RestClient(BaseUrl);  
        }


        /// <summary>
        /// The typed Execute deserializes a reply that is then discarded; only the status code
        /// decides the result.
        /// </summary>
        public bool PostSMSBatch(SMSBatch batch)
        {
            var request = new RestRequest("SMSManager", Method.Post);
            request.RequestFormat = RestSharp.DataFormat.Json;
            request.AddBody(batch);
            var response = client.Execute<SMSBatch>(request);

            return response.StatusCode == HttpStatusCode.OK;
        }


        /// <summary>
        /// Returns null on any non-200 status, so callers must tell that apart from an empty list
        /// sent by the service.
        /// </summary>
        public List<CustomerReply> GetRepliesForLicense(string databaseId)
        {
            var request = new RestRequest("CustomerReplies/{databaseId}", Method.Get);
            // The value replaces the {databaseId} placeholder, e.g. "42" gives CustomerReplies/42.
            request.AddUrlSegment("databaseId", databaseId);
            var response = client.Execute<List<CustomerReply>>(request);
            

            if (response.StatusCode == HttpStatusCode.OK)
            {
                return response.Data;
            }
            return null;
        }


        /// <summary>
        /// Narrows the same endpoint by a second segment, with the same null-on-failure rule.
        /// </summary>
        public List<CustomerReply> GetRepliesForLicenseAndBatch(string databaseId, string batchId)
        {
            var request = new RestRequest("CustomerReplies/{databaseId}/{batchId}", Method.Get);
            request.AddUrlSegment("databaseId", databaseId);
            request.AddUrlSegment("batchId", batchId);
            var response = client.Execute<List<CustomerReply>>(request);


            if (response.StatusCode == HttpStatusCode.OK)
            {
                return response.Data;
            }
            return null;
        }


        /// <summary>
        /// Three segments address a single reply, so one object comes back rather than a list.
        /// </summary>
        public CustomerReply GetReplyForLicenseAndBatchAndCustomer(string databaseId, string batchId, string customerId)
        {
            var request = new RestRequest("CustomerReplies/{databaseId}/{batchId}/{customerId}", Method.Get);
            request.AddUrlSegment("databaseId", databaseId);
            request.AddUrlSegment("batchId", batchId);
            request.AddUrlSegment("customerId", customerId);
            var response = client.Execute<CustomerReply>(request);


            if (response.StatusCode == HttpStatusCode.OK)
            {
                return response.Data;
            }
            return null;
        }


        public bool AddQuestion(Question question)
        {
            var request = new RestRequest("Questions", Method.Post);
            request.RequestFormat = RestSharp.DataFormat.Json;
            request.AddBody(question);
            var response = client.Execute<Question>(request);

            return response.StatusCode == HttpStatusCode.OK;
        }

        public bool AddDatabaseConfig(DatabaseConfig config)
        {
            var request = new RestRequest("DatabaseConfig", Method.Post);
            request.RequestFormat = RestSharp.DataFormat.Json;
            request.AddBody(config);
            var response = client.Execute<DatabaseConfig>(request);
            return response.StatusCode == HttpStatusCode.OK;
        }

        public bool UpdateDatabaseConfig(DatabaseConfig config)
        {
            // The route value comes from config.DatabaseID, which must be set before calling.
            var request = new RestRequest("DatabaseConfig/{databaseId}", Method.Put);
            request.AddUrlSegment("databaseId", config.DatabaseID);
            request.RequestFormat = RestSharp.DataFormat.Json;
            request.AddBody(config);
            var response = client.Execute<DatabaseConfig>(request);
            return response.StatusCode == HttpStatusCode.OK;
        }


        public bool ConfirmSyncedList(List<Entities.SyncConfirmation> confirmationList)
        {
            var request = new RestRequest("CustomerReplies/confirm", Method.Post);
            request.RequestFormat = RestSharp.DataFormat.Json;
            request.AddBody(confirmationList);
            // The untyped Execute skips deserializing, since only the status is used.
            var response = client.Execute(request);
            return response.StatusCode == HttpStatusCode.OK;
        }
    }
}
