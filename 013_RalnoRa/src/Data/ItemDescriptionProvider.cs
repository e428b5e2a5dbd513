using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    /// <summary>
    /// The translated titles and descriptions of items and families (table itemdescription), one
    /// per key, kind and language.
    /// </summary>
    public class ItemDescriptionProvider
    {
        private const string Select = "SELECT KeyId, Type, IsoCode, Title, Description FROM itemdescription ";

        private readonly DbUniversal _currentDb;

        public ItemDescriptionProvider()
            : this(Db.CurrentDatabase)
        {
        }

        public ItemDescriptionProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        public List<ItemDescription> GetAllItemDescriptions(ExtraDescriptionType type)
        {
            return Read("WHERE Type = @p_type;", _currentDb.CreateParameter("@p_type", (int)type));
        }

        public List<ItemDescription> GetAllItemDescriptionsForKey(string keyId, ExtraDescriptionType type)
        {
            return Read("WHERE KeyId = @p_keyId AND Type = @p_type;", _currentDb.CreateParameter("@p_keyId", keyId), _currentDb.CreateParameter("@p_type", (int)type));
        }

        /// <summary>The language codes that have translations.</summary>
        public List<string> GetAllLanguages()
        {
            return _currentDb.GetDataTable("SELECT DISTINCT IsoCode FROM itemdescription ORDER BY IsoCode;").Rows.Cast<DataRow>()
                .Select(r => r.GetValueOrFallback<string>("IsoCode")).Where(c => !string.IsNullOrEmpty(c)).ToList();
        }

        public void DeleteItemDescriptionsForKeyId(string keyId, ExtraDescriptionType type)
        {
            _currentDb.ExecuteCommand("DELETE FROM itemdescription WHERE KeyId = @p_keyId AND Type = @p_type;",
                _currentDb.CreateParameter("@p_keyId", keyId), _currentDb.CreateParameter("@p_type", (int)type));
        }

        public void SaveItemDescriptions(List<ItemDescription> descriptions)
        {
            foreach (var description in descriptions ?? new List<ItemDescription>())
            {
                _currentDb.ExecuteCommand(
                    @"INSERT INTO itemdescription (KeyId, Type, IsoCode, Title, Description) VALUES (@p_keyId, @p_type, @p_isoCode, @p_title, @p_description);",
                    _currentDb.CreateParameter("@p_keyId", description.KeyId),
                    _currentDb.CreateParameter("@p_type", (int)description.Type),
                    _currentDb.CreateParameter("@p_isoCode", description.IsoCode),
                    _currentDb.CreateParameter("@p_title", description.Title),
                    _currentDb.CreateParameter("@p_description", description.Description));
            }
        }

        private List<ItemDescription> Read(string where, params IDbDataParameter[] parameters)
        {
            return _currentDb.GetDataTable(Select + where, parameters).Rows.Cast<DataRow>().Select(r => new ItemDescription
            {
                KeyId = r.GetValueOrFallback<string>("KeyId"),
                Type = (ExtraDescriptionType)r.GetValueOrFallback<int>("Type"),
                IsoCode = r.GetValueOrFallback<string>("IsoCode"),
                Title = r.GetValueOrFallback<string>("Title"),
                Description = r.GetValueOrFallback<string>("Description")
            }).ToList();
        }
    }
}
