using System;
using Newtonsoft.Json;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>
    /// A spreadsheet kept in Config (under its Guid as SecondaryId): its name, its content and who
    /// may open it.
    /// </summary>
    public class SpreadsheetFile : IConfig, IConfigExtended
    {
        string IConfig.Id => "SpreadsheetFile";

        public string SecondaryId => Id.ToString();

        public Guid Id { get; set; } = Guid.NewGuid();

        public string Description { get; set; }

        public PermissionTypes PermissionType { get; set; }

        public int UserId { get; set; }

        /// <summary>
        /// The spreadsheet document (an Open XML workbook).
        /// </summary>
        public byte[] Content { get; set; }

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        public bool Deserialize(string objectString)
        {
            try
            {
                var stored = JsonConvert.DeserializeObject<SpreadsheetFile>(objectString);
                if (stored == null)
                    return false;
                Id = stored.Id;
                Description = stored.Description;
                PermissionType = stored.PermissionType;
                UserId = stored.UserId;
                Content = stored.Content;
                return true;
            }
            catch (JsonException)
            {
                return false;
            }
        }
    }
}
