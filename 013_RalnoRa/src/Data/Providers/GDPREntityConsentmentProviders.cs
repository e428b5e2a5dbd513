using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Newtonsoft.Json;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data.Providers
{
    /// <summary>
    /// GDPR consent batches (table GDPRConsentmentBatches, made on first use): the questions are
    /// kept as JSON.
    /// </summary>
    public class GDPREntityConsentmentBatchProvider
    {
        private readonly DbUniversal _currentDb;

        public GDPREntityConsentmentBatchProvider() : this(null)
        {
        }

        public GDPREntityConsentmentBatchProvider(DbUniversal context)
        {
            _currentDb = context ?? Db.CurrentDatabase;
        }

        private void EnsureTable()
        {
            _currentDb.ExecuteCommand("CREATE TABLE IF NOT EXISTS GDPRConsentmentBatches (BatchId VARCHAR(50) NOT NULL PRIMARY KEY, CreationDate DATETIME NULL, " +
                                      "Description VARCHAR(255) NULL, Questions TEXT NULL);");
        }

        public bool Exists(string batchId)
        {
            return Get(batchId) != null;
        }

        public GDPREntityConsentmentBatch Get(string batchId)
        {
            return Read("WHERE BatchId = @p_batchId", _currentDb.CreateParameter("@p_batchId", batchId ?? "")).FirstOrDefault();
        }

        /// <summary>Every batch, newest first.</summary>
        public List<GDPREntityConsentmentBatch> GetAll()
        {
            return Read("ORDER BY CreationDate DESC");
        }

        public bool Save(GDPREntityConsentmentBatch batch, bool isNew)
        {
            EnsureTable();
            string sql = isNew
                ? "INSERT INTO GDPRConsentmentBatches (BatchId, CreationDate, Description, Questions) VALUES (@p_batchId, @p_date, @p_description, @p_questions);"
                : "UPDATE GDPRConsentmentBatches SET CreationDate = @p_date, Description = @p_description, Questions = @p_questions WHERE BatchId = @p_batchId;";
            return _currentDb.ExecuteCommand(sql,
                _currentDb.CreateParameter("@p_batchId", batch.BatchId),
                _currentDb.CreateParameter("@p_date", batch.CreationDate),
                _currentDb.CreateParameter("@p_description", batch.Description),
                _currentDb.CreateParameter("@p_questions", JsonConvert.SerializeObject(batch.Questions ?? new Dictionary<int, string>()))) > 0;
        }

        private List<GDPREntityConsentmentBatch> Read(string clause, params IDbDataParameter[] parameters)
        {
            EnsureTable();
            var list = new List<GDPREntityConsentmentBatch>();
            DataTable table = _currentDb.GetDataTable("SELECT BatchId, CreationDate, Description, Questions FROM GDPRConsentmentBatches " + clause, parameters);
            foreach (DataRow row in (table ?? new DataTable()).Rows)
            {
                string questions = row.GetValueOrFallback<string>("Questions");
                list.Add(new GDPREntityConsentmentBatch
                {
                    BatchId = row.GetValueOrFallback<string>("BatchId"),
                    CreationDate = row.GetValueOrFallback<DateTime>("CreationDate"),
                    Description = row.GetValueOrFallback<string>("Description"),
                    Questions = string.IsNullOrEmpty(questions) ? new Dictionary<int, string>() : JsonConvert.DeserializeObject<Dictionary<int, string>>(questions)
                });
            }
            return list;
        }
    }

    /// <summary>
    /// Entities' answers to GDPR consent batches (table GDPRConsentmentResponses, made on first
    /// use).
    /// </summary>
    public class GDPREntityConsentmentResponseProvider
    {
        private readonly DbUniversal _currentDb;

        public GDPREntityConsentmentResponseProvider() : this(null)
        {
        }

        public GDPREntityConsentmentResponseProvider(DbUniversal context)
        {
            _currentDb = context ?? Db.CurrentDatabase;
        }

        private void EnsureTable()
        {
            _currentDb.ExecuteCommand("CREATE TABLE IF NOT EXISTS GDPRConsentmentResponses (BatchId VARCHAR(50) NOT NULL, EntityId VARCHAR(50) NOT NULL, " +
                                      "EntityType VARCHAR(255) NULL, ConsentmentPath INT NOT NULL DEFAULT 0, Answers INT NOT NULL DEFAULT 0, ResponseDate DATETIME NULL, " +
                                      "DigitalArchiveId VARCHAR(36) NULL);");
        }

        public bool Save(GDPREntityConsentmentResponse response)
        {
            EnsureTable();
            return _currentDb.ExecuteCommand("INSERT INTO GDPRConsentmentResponses (BatchId, EntityId, EntityType, ConsentmentPath, Answers, ResponseDate, DigitalArchiveId) " +
                                             "VALUES (@p_batchId, @p_entityId, @p_entityType, @p_path, @p_answers, @p_date, @p_archive);",
                _currentDb.CreateParameter("@p_batchId", response.BatchId ?? ""),
                _currentDb.CreateParameter("@p_entityId", response.EntityId ?? ""),
                _currentDb.CreateParameter("@p_entityType", response.EntityTypeHolder?.FullName),
                _currentDb.CreateParameter("@p_path", (int)response.Type),
                _currentDb.CreateParameter("@p_answers", response.Answers),
                _currentDb.CreateParameter("@p_date", response.ResponseDate),
                _currentDb.CreateParameter("@p_archive", response.DigitalArchiveId.ToString())) > 0;
        }

        /// <summary>The entity's answers, newest first.</summary>
        public List<GDPREntityConsentmentResponse> GetByEntity(string entityId)
        {
            EnsureTable();
            var list = new List<GDPREntityConsentmentResponse>();
            DataTable table = _currentDb.GetDataTable("SELECT * FROM GDPRConsentmentResponses WHERE EntityId = @p_entityId ORDER BY ResponseDate DESC",
                _currentDb.CreateParameter("@p_entityId", entityId ?? ""));
            foreach (DataRow row in (table ?? new DataTable()).Rows)
            {
                Guid archive;
                Guid.TryParse(row.GetValueOrFallback<string>("DigitalArchiveId"), out archive);
                string typeName = row.GetValueOrFallback<string>("EntityType");
                list.Add(new GDPREntityConsentmentResponse
                {
                    BatchId = row.GetValueOrFallback<string>("BatchId"),
                    EntityId = row.GetValueOrFallback<string>("EntityId"),
                    EntityTypeHolder = string.IsNullOrEmpty(typeName) ? null : typeof(Entity).Assembly.GetType(typeName),
                    Type = (GDPRConsentPaths)row.GetValueOrFallback<int>("ConsentmentPath"),
                    Answers = row.GetValueOrFallback<int>("Answers"),
                    ResponseDate = row.GetValueOrFallback<DateTime>("ResponseDate"),
                    DigitalArchiveId = archive
                });
            }
            return list;
        }
    }
}
