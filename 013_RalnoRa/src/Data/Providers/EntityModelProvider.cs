using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Newtonsoft.Json;
using RalnoRa.Entities;

namespace RalnoRa.Data.Providers
{
    /// <summary>
    /// Entity templates (table EntityModels): the data of an entity saved as JSON under a name,
    /// one of them per kind of entity the default, which new entities of that kind start from.
    /// </summary>
    public class EntityModelProvider
    {
        private readonly DbUniversal _currentDb;

        public EntityModelProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }

        public EntityModelProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        public EntityModel Get(Guid guid)
        {
            return GetList("SELECT * FROM EntityModels WHERE Guid = @p_guid;", _currentDb.CreateParameter("@p_guid", guid)).FirstOrDefault();
        }

        public List<EntityModel> GetAll()
        {
            return GetList("SELECT * FROM EntityModels ORDER BY Name;");
        }

        public List<EntityModel> GetAllFromType(Type entityType)
        {
            return GetList("SELECT * FROM EntityModels WHERE EntityType = @p_entityType ORDER BY Name;", _currentDb.CreateParameter("@p_entityType", entityType?.FullName));
        }

        public EntityModel GetDefaultModel(Type entityType)
        {
            return GetList("SELECT * FROM EntityModels WHERE EntityType = @p_entityType AND IsDefault = 1;", _currentDb.CreateParameter("@p_entityType", entityType?.FullName)).FirstOrDefault();
        }

        /// <summary>
        /// No template of the kind stays the default (before another one becomes it).
        /// </summary>
        public void UpdateDefaultModel(Type entityType)
        {
            _currentDb.ExecuteCommand("UPDATE EntityModels SET IsDefault = 0 WHERE EntityType = @p_entityType;", _currentDb.CreateParameter("@p_entityType", entityType?.FullName));
        }

        public bool Save(EntityModel model, bool isNew)
        {
            if (model.Guid == Guid.Empty)
                model.Guid = Guid.NewGuid();

            IDbDataParameter[] parameters =
            {
                _currentDb.CreateParameter("@p_guid", model.Guid),
                _currentDb.CreateParameter("@p_name", model.Name),
                _currentDb.CreateParameter("@p_description", model.Description),
                _currentDb.CreateParameter("@p_entityType", model.EntityType?.FullName),
                _currentDb.CreateParameter("@p_entityData", model.EntityData),
                _currentDb.CreateParameter("@p_isDefault", model.IsDefault)
            };
            string command = isNew
                ? "INSERT INTO EntityModels (Guid, Name, Description, EntityType, EntityData, IsDefault) VALUES (@p_guid, @p_name, @p_description, @p_entityType, @p_entityData, @p_isDefault);"
                : "UPDATE EntityModels SET Name = @p_name, Description = @p_description, EntityType = @p_entityType, EntityData = @p_entityData, IsDefault = @p_isDefault WHERE Guid = @p_guid;";
            return _currentDb.ExecuteCommand(command, parameters) > 0;
        }

        public bool Delete(EntityModel model)
        {
            return _currentDb.ExecuteCommand("DELETE FROM EntityModels WHERE Guid = @p_guid;", _currentDb.CreateParameter("@p_guid", model.Guid)) > 0;
        }

        /// <summary>
        /// The instance with the template's data written over it; an empty template leaves it as
        /// it was.
        /// </summary>
        public T ApplyEntityModel<T>(EntityModel entityModel, T defaultInstance)
        {
            if (entityModel != null && !string.IsNullOrWhiteSpace(entityModel.EntityData) && defaultInstance != null)
                JsonConvert.PopulateObject(entityModel.EntityData, defaultInstance);

            return defaultInstance;
        }

        public void StartTransaction()
        {
            _currentDb.StartTransaction();
        }

        public void CommitTransaction()
        {
            _currentDb.CommitTransaction();
        }

        public void RollbackTransaction()
        {
            _currentDb.RollbackTransaction();
        }

        private List<EntityModel> GetList(string query, params IDbDataParameter[] parameters)
        {
            DataTable table = _currentDb.GetDataTable(query, parameters);
            if (table == null)
                return new List<EntityModel>();

            return table.Rows.Cast<DataRow>().Select(row => new EntityModel
            {
                Guid = Guid.TryParse(row["Guid"].ToString(), out Guid guid) ? guid : Guid.Empty,
                Name = row["Name"] == DBNull.Value ? null : row["Name"].ToString(),
                Description = row["Description"] == DBNull.Value ? null : row["Description"].ToString(),
                EntityType = row["EntityType"] == DBNull.Value ? null : Type.GetType(row["EntityType"].ToString()),
                EntityData = row["EntityData"] == DBNull.Value ? null : row["EntityData"].ToString(),
                IsDefault = row["IsDefault"] != DBNull.Value && Convert.ToInt32(row["IsDefault"]) != 0
            }).ToList();
        }
    }
}
