using System;
using System.Collections.Generic;

namespace RalnoRa.Entities
{
    public abstract partial class ExtendableObject
    {
        /// <summary>
        /// The values of one extra table as a record: its Id from "table.Id" (0 when not yet
        /// stored) and one value per field of the table, read from "table.field" (null when the
        /// object has none).
        /// </summary>
        public ExtraTableRecord ConvertToRecord(string tableName, List<EntityExtraField> fields)
        {
            var record = new ExtraTableRecord();

            object id = this[tableName + ".Id"];
            if (id != null && int.TryParse(id.ToString(), out int recordId))
                record.Id = recordId;

            if (fields != null)
            {
                foreach (var field in fields)
                {
                    if (string.IsNullOrEmpty(field?.Name) || field.Name.Equals("Id", StringComparison.InvariantCultureIgnoreCase))
                        continue;

                    record[field.Name] = this[tableName + "." + field.Name];
                }
            }

            return record;
        }
    }
}
