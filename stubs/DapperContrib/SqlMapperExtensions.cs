// Replacement for Dapper.Contrib (not served here): the Get/GetAll/Insert/Update/Delete calls
// (and their Async forms) the core uses, written over Dapper. Table: the Name of an attribute
// called TableAttribute on the class, else the class name plus "s". Key: the property marked
// with an attribute called KeyAttribute (this one's or DataAnnotations', as the entities use;
// set from the database after insert) or [ExplicitKey], else the property named Id.
// Columns: the public read/write properties of simple types or of types with a Dapper type handler.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Dapper.Contrib.Extensions
{
    public static class SqlMapperExtensions
    {
        private class TypeMap
        {
            public string Table;
            public PropertyInfo Key;
            public bool KeyIsGenerated;
            public List<PropertyInfo> Columns;
        }

        private static readonly ConcurrentDictionary<Type, TypeMap> Maps = new ConcurrentDictionary<Type, TypeMap>();

        private static TypeMap MapOf(Type type)
        {
            return Maps.GetOrAdd(type, t =>
            {
                var map = new TypeMap();
                object table = t.GetCustomAttributes(true).FirstOrDefault(a => a.GetType().Name == "TableAttribute");
                map.Table = table != null ? (string)table.GetType().GetProperty("Name").GetValue(table) : t.Name + "s";
                var properties = t.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0 && IsSimple(p.PropertyType)).ToList();
                map.Key = properties.FirstOrDefault(p => p.GetCustomAttributes(true).Any(a => a.GetType().Name == "KeyAttribute"));
                map.KeyIsGenerated = map.Key != null;
                map.Key = map.Key ?? properties.FirstOrDefault(p => p.IsDefined(typeof(ExplicitKeyAttribute), true))
                                  ?? properties.FirstOrDefault(p => string.Equals(p.Name, "Id", StringComparison.OrdinalIgnoreCase));
                if (map.Key == null)
                {
                    throw new DataException(t.Name + " has no key property ([Key], [ExplicitKey] or Id).");
                }
                map.Columns = properties;
                return map;
            });
        }

        private static bool IsSimple(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime)
                || type == typeof(DateTimeOffset) || type == typeof(Guid) || type == typeof(TimeSpan) || type == typeof(byte[]) || SqlMapper.HasTypeHandler(type);
        }

        private static DynamicParameters KeyParameter(TypeMap map, object id)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@" + map.Key.Name, id);
            return parameters;
        }

        public static T Get<T>(this IDbConnection connection, object id, IDbTransaction transaction = null) where T : class
        {
            var map = MapOf(typeof(T));
            return connection.QueryFirstOrDefault<T>("select * from " + map.Table + " where " + map.Key.Name + " = @" + map.Key.Name + ";", KeyParameter(map, id), transaction);
        }

        public static IEnumerable<T> GetAll<T>(this IDbConnection connection, IDbTransaction transaction = null) where T : class
        {
            return connection.Query<T>("select * from " + MapOf(typeof(T)).Table + ";", null, transaction);
        }

        /// <summary>
        /// Inserts the row; a [Key] key is read back from the database into the entity. Returns
        /// that key (0 for the other keys).
        /// </summary>
        public static long Insert<T>(this IDbConnection connection, T entity, IDbTransaction transaction = null) where T : class
        {
            var map = MapOf(typeof(T));
            var columns = map.Columns.Where(p => !(map.KeyIsGenerated && p == map.Key)).ToList();
            string sql = "insert into " + map.Table + " (" + string.Join(", ", columns.Select(p => p.Name)) + ") values (" + string.Join(", ", columns.Select(p => "@" + p.Name)) + ");";
            if (!map.KeyIsGenerated)
            {
                connection.Execute(sql, entity, transaction);
                return 0;
            }
            string lastId = connection.GetType().Name.StartsWith("Sqlite", StringComparison.OrdinalIgnoreCase) ? "select last_insert_rowid();" : "select last_insert_id();";
            long id = connection.ExecuteScalar<long>(sql + lastId, entity, transaction);
            map.Key.SetValue(entity, Convert.ChangeType(id, Nullable.GetUnderlyingType(map.Key.PropertyType) ?? map.Key.PropertyType));
            return id;
        }

        /// <summary>
        /// Writes every column of the row with the entity's key; false when no row has it.
        /// </summary>
        public static bool Update<T>(this IDbConnection connection, T entity, IDbTransaction transaction = null) where T : class
        {
            var map = MapOf(typeof(T));
            var columns = map.Columns.Where(p => p != map.Key);
            string sql = "update " + map.Table + " set " + string.Join(", ", columns.Select(p => p.Name + " = @" + p.Name)) + " where " + map.Key.Name + " = @" + map.Key.Name + ";";
            return connection.Execute(sql, entity, transaction) > 0;
        }

        /// <summary>
        /// Deletes the row with the entity's key; false when no row has it.
        /// </summary>
        public static bool Delete<T>(this IDbConnection connection, T entity, IDbTransaction transaction = null) where T : class
        {
            var map = MapOf(typeof(T));
            return connection.Execute("delete from " + map.Table + " where " + map.Key.Name + " = @" + map.Key.Name + ";", KeyParameter(map, map.Key.GetValue(entity)), transaction) > 0;
        }

        public static Task<T> GetAsync<T>(this IDbConnection connection, object id, IDbTransaction transaction = null) where T : class
        {
            return Task.Run(() => Get<T>(connection, id, transaction));
        }

        public static Task<IEnumerable<T>> GetAllAsync<T>(this IDbConnection connection, IDbTransaction transaction = null) where T : class
        {
            return Task.Run(() => GetAll<T>(connection, transaction));
        }

        public static Task<int> InsertAsync<T>(this IDbConnection connection, T entity, IDbTransaction transaction = null) where T : class
        {
            return Task.Run(() => (int)Insert(connection, entity, transaction));
        }

        public static Task<bool> UpdateAsync<T>(this IDbConnection connection, T entity, IDbTransaction transaction = null) where T : class
        {
            return Task.Run(() => Update(connection, entity, transaction));
        }

        public static Task<bool> DeleteAsync<T>(this IDbConnection connection, T entity, IDbTransaction transaction = null) where T : class
        {
            return Task.Run(() => Delete(connection, entity, transaction));
        }
    }
}
