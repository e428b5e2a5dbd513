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
        /// <summary>Whether the type (or the type a Nullable wraps) is a number: integers, decimal, double, float.</summary>
        public static bool IsNumeric(this Type type)
        {
            if (type == null)
                return false;
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsEnum)
                return false;
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Byte:
                case TypeCode.SByte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                case TypeCode.Decimal:
                case TypeCode.Double:
                case TypeCode.Single:
                    return true;
                default:
                    return false;
            }
        }

        public static List<ImportDataField> GetSwiftImportFields(this Type t, bool allProps, bool includeExtraFields)
        {
            List<ImportDataField> fields = RalnoRa.Framework.Extensions.GetSwiftImportFields(t, allProps);
            return includeExtraFields ? fields : fields.Where(x => t.GetProperty(x.FieldName) != null).ToList();
        }
    }
}
