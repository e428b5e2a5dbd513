using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Framework;

namespace RalnoRa.Utils
{
    public static partial class Extensions
    {
        /// <summary>
        /// The import fields of a type (see Framework's GetSwiftImportFields); without
        /// includeExtraFields, the extra fields of an extendable type are left out.
        /// </summary>
        public static List<ImportDataField> GetSwiftImportFields(this Type t, bool allProps, bool includeExtraFields)
        {
            List<ImportDataField> fields = RalnoRa.Framework.Extensions.GetSwiftImportFields(t, allProps);
            return includeExtraFields ? fields : fields.Where(x => t.GetProperty(x.FieldName) != null).ToList();
        }
    }
}
