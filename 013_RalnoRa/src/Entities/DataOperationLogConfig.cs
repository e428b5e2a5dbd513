using System;
using Newtonsoft.Json;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>
    /// Which operations on one record type are written to the data operation log (a Config row
    /// "DataOperationLog" per type): OperationFlags holds DataOperations bits, FullOperationLog
    /// keeps the whole record with each entry.
    /// </summary>
    public class DataOperationLogConfig : IConfig, IDataOperationLog
    {
        public string EntityTypeName { get; set; }

        [JsonIgnore]
        public Type EntityType
        {
            get { return string.IsNullOrEmpty(EntityTypeName) ? null : typeof(DataOperationLogConfig).Assembly.GetType(EntityTypeName); }
            set { EntityTypeName = value?.FullName; }
        }

        public int OperationFlags { get; set; }

        public bool FullOperationLog { get; set; }

        /// <summary>The record's key as logged: its KeyId, else its Id.</summary>
        [JsonIgnore]
        public Func<object, string> GetKeyId
        {
            get
            {
                return entity =>
                {
                    var property = entity.GetType().GetProperty("KeyId") ?? entity.GetType().GetProperty("Id");
                    return property?.GetValue(entity)?.ToString() ?? string.Empty;
                };
            }
        }

        [JsonIgnore]
        public string Id { get { return "DataOperationLog"; } }

        [JsonIgnore]
        public string SecondaryId { get { return EntityTypeName ?? string.Empty; } }

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        public bool Deserialize(string objectString)
        {
            try
            {
                JsonConvert.PopulateObject(objectString, this);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
