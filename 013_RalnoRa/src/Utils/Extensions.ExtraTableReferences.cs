using System;
using System.Collections.Generic;
using RalnoRa.Entities;

namespace RalnoRa.Utils
{
    public static partial class Extensions
    {
        /// <summary>
        /// Gives a document or a document line the values under which a linked extra-table record
        /// is shown ("ExtraTableReferences.{table}.{field}", the table named by its type for the
        /// free tables and by its description otherwise), for every extra table allowed in
        /// documents, so that they exist before a record is linked. Values already there stay.
        /// </summary>
        public static void AppendExtraTableReferences(ExtendableObject instance)
        {
            foreach (KeyValuePair<string, Dictionary<string, ExtraFieldsTable>> type in GlobalVars.GlobalDictionaryExtraTablesByType)
            {
                foreach (ExtraFieldsTable table in type.Value.Values)
                {
                    if (!table.AllowInDocuments)
                        continue;

                    string prefix = "ExtraTableReferences." + (type.Key.StartsWith("XDfree", StringComparison.OrdinalIgnoreCase) ? type.Key : table.Description) + ".";
                    if (!instance.CustomValues.ContainsKey(prefix + "Id"))
                        instance.CustomValues.Add(prefix + "Id", 0);

                    Dictionary<string, EntityExtraField> fields;
                    if (!GlobalVars.GlobalDictionaryExtraFieldsByTable.TryGetValue(table.GetFullTableName(), out fields))
                        continue;
                    foreach (EntityExtraField field in fields.Values)
                    {
                        if (!instance.CustomValues.ContainsKey(prefix + field.Name))
                            instance.CustomValues.Add(prefix + field.Name, field.FieldType != null && field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
                    }
                }
            }
        }
    }
}
