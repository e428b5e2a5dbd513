using System.Collections.Generic;
using Newtonsoft.Json;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>
    /// One added field of a grid as it is stored: a Config row under the grid's id (ConfigId) and
    /// the field's guid, with who may see it (all users, its author, or the groups in GroupsId).
    /// </summary>
    public class DynamicGridFieldConfiguration : IConfigExtended
    {
        public string ConfigId { get; set; }

        public DynamicGridField DynamicField { get; set; } = new DynamicGridField();

        public List<int> GroupsId { get; set; } = new List<int>();

        public string Description { get => DynamicField.Description; set => DynamicField.Description = value; }

        public PermissionTypes PermissionType { get; set; }

        public int UserId { get; set; }

        [JsonIgnore]
        public string Id => ConfigId;

        [JsonIgnore]
        public string SecondaryId => DynamicField.Guid.ToString();

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        public bool Deserialize(string objectString)
        {
            JsonConvert.PopulateObject(objectString, this);
            return true;
        }
    }
}
