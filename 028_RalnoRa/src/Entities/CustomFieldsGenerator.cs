/*
 * Derives custom field definitions from the values currently stored on an extendable object,
 * typing each field by the runtime type of its value.
 */
using System;
using System.Collections.Generic;

namespace RalnoRa.Entities
{
    public static class CustomFieldsGenerator
    {
        #region GenerateCustomFields

        internal static IEnumerable<CustomField> GenerateCustomFields(ExtendableObject instance)
        {
            List<CustomField> result = new List<CustomField>();
            
            foreach (String key in instance.CustomValues.Keys)
            {
                Object val = instance.CustomValues[key];
                // Null values are skipped because they carry no type to describe.
                if (val != null)
                {
                    CustomField field = new CustomField(key, val.GetType());
                    result.Add(field);
                }
            }
            return result;
        }

        #endregion
        
    }
}
