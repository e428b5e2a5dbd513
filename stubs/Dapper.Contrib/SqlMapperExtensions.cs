// Stand-in for the package Dapper.Contrib (not served here): the CRUD extensions on IDbConnection and the
// mapping attributes the core uses. An entity maps to the table named by a [Table] attribute (this one or
// any other called TableAttribute, such as DataAnnotations'), else the class name plus "s"; its key is the
// [ExplicitKey] or [Key] property (any attribute called KeyAttribute), else the one named Id; [Write(false)]
// and [Computed] properties are not written. The SQL is built here and run through Dapper.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Dapper.Contrib.Extensions
{
    [AttributeUsage(AttributeTargets.Class)]
    public class TableAttribute : Attribute
    {
        public TableAttribute(string tableName)
        {
            Name = tableName;
        }

        public string Name { get; set; }
    }

    /// <summary>
    /// A key the database makes (auto increment); Insert returns it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class KeyAttribute : Attribute
    {
    }

    /// <summary>
    /// A key the caller sets; it is written like any other column.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ExplicitKeyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class WriteAttribute : Attribute
    {
        public WriteAttribute(bool write)
        {
            Write = write;
        }

        public bool Write { get; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ComputedAttribute : Attribute
    {
    }

    public static class SqlMapperExtensions
    {
        private sealed class Mapping
        {
            public string Table;
            public PropertyInfo Key;
            public bool KeyIsGenerated;
            public List<PropertyInfo> Written;
        }

        private static readonly ConcurrentDictionary<Type, Mapping> Mappings = new ConcurrentDictionary<Type, Mapping>();

        private static Mapping MappingOf(Type type)
        {
            return Mappings.GetOrAdd(type, t =>
            {
                PropertyInfo[] properties = t.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.GetIndexParameters().Length == 0).ToArray();
                PropertyInfo explicitKey = properties.FirstOrDefault(p => p.IsDefined(typeof(ExplicitKeyAttribute), true));
                PropertyInfo key = explicitKey
                    ?? properties.FirstOrDefault(p => p.GetCustomAttributes(true).Any(a => a.GetType().Name == "KeyAttribute"))
                    ?? properties.FirstOrDefault(p => string.Equals(p.Name, "Id", StringComparison.OrdinalIgnoreCase));
                object table = t.GetCustomAttributes(true).FirstOrDefault(a => a.GetType().Name == "TableAttribute");
                string name = table != null
                    ? (string)table.GetType().GetProperty("Name").GetValue(table)
                    : (t.IsInterface && t.Name.StartsWith("I") ? t.Name.Substring(1) : t.Name) + "s";
                bool generated = key != null && explicitKey == null;
                return new Mapping
                {
                    Table = name,
                    Key = key,
                    KeyIsGenerated = generated,
                    Written = properties.Where(p => p.CanRead && p.CanWrite
                        && !(generated && p == key)
                        && !p.IsDefined(typeof(ComputedAttribute), true)
                        && !(p.GetCustomAttribute<WriteAttribute>(true)?.Write == false)).ToList()
                };
            });
        }

        private static PropertyInfo KeyOf(Mapping mapping, Type type)
        {
            if (mapping.Key == null)
            {
                throw new DataException(type.Name + " has no key ([Key], [ExplicitKey] or Id).");
            }

            return mapping.Key;
        }

        public static T Get<T>(this IDbConnection connection, dynamic id, IDbTransaction transaction = null, int? commandTimeout = null) where T : class
        {
            Mapping mapping = MappingOf(typeof(T));
            string sql = $"SELECT * FROM {mapping.Table} WHERE {KeyOf(mapping, typeof(T)).Name} = @id";
            return connection.QueryFirstOrDefault<T>(sql, new { id = (object)id }, transaction, commandTimeout);
        }

        public static IEnumerable<T> GetAll<T>(this IDbConnection connection, IDbTransaction transaction = null, int? commandTimeout = null) where T : class
        {
            return connection.Query<T>($"SELECT * FROM {MappingOf(typeof(T)).Table}", null, transaction, true, commandTimeout);
        }

        /// <summary>
        /// Inserts the entity; for a database-made key, returns it and sets it on the entity.
        /// </summary>
        public static long Insert<T>(this IDbConnection connection, T entityToInsert, IDbTransaction transaction = null, int? commandTimeout = null) where T : class
        {
            Mapping mapping = MappingOf(typeof(T));
            string columns = string.Join(", ", mapping.Written.Select(p => p.Name));
            string values = string.Join(", ", mapping.Written.Select(p => "@" + p.Name));
            string sql = $"INSERT INTO {mapping.Table} ({columns}) VALUES ({values})";
            if (!mapping.KeyIsGenerated)
            {
                return connection.Execute(sql, entityToInsert, transaction, commandTimeout);
            }

            string lastId = IsSqlite(connection) ? "last_insert_rowid()" : "LAST_INSERT_ID()";
            long id = connection.ExecuteScalar<long>($"{sql}; SELECT {lastId};", entityToInsert, transaction, commandTimeout);
            mapping.Key.SetValue(entityToInsert, Convert.ChangeType(id, Nullable.GetUnderlyingType(mapping.Key.PropertyType) ?? mapping.Key.PropertyType));
            return id;
        }

        public static bool Update<T>(this IDbConnection connection, T entityToUpdate, IDbTransaction transaction = null, int? commandTimeout = null) where T : class
        {
            Mapping mapping = MappingOf(typeof(T));
            PropertyInfo key = KeyOf(mapping, typeof(T));
            string sets = string.Join(", ", mapping.Written.Where(p => p != key).Select(p => $"{p.Name} = @{p.Name}"));
            return connection.Execute($"UPDATE {mapping.Table} SET {sets} WHERE {key.Name} = @{key.Name}", entityToUpdate, transaction, commandTimeout) > 0;
        }

        public static bool Delete<T>(this IDbConnection connection, T entityToDelete, IDbTransaction transaction = null, int? commandTimeout = null) where T : class
        {
            Mapping mapping = MappingOf(typeof(T));
            PropertyInfo key = KeyOf(mapping, typeof(T));
            return connection.Execute($"DELETE FROM {mapping.Table} WHERE {key.Name} = @{key.Name}", entityToDelete, transaction, commandTimeout) > 0;
        }

        public static bool DeleteAll<T>(this IDbConnection connection, IDbTransaction transaction = null, int? commandTimeout = null) where T : class
        {
            return connection.Execute($"DELETE FROM {MappingOf(typeof(T)).Table}", null, transaction, commandTimeout) > 0;
        }

        public static Task<T> GetAsync<T>(this IDbConnection connection, dynamic id, IDbTransaction transaction = null, int? commandTimeout = null) where T : class
        {
            object key = id;
            return Task.Run(() => Get<T>(connection, key, transaction, commandTimeout));
        }

        public static Task<IEnumerable<T>> GetAllAsync<T>(this IDbConnection connection, IDbTransaction transaction = null, int? commandTimeout = null) where T : class
        {
            return Task.Run(() => GetAll<T>(connection, transaction, commandTimeout));
        }

        public static Task<long> InsertAsync<T>(this IDbConnection connection, T entityToInsert, IDbTransaction transaction = null, int? commandTimeout = null) where T : class
        {
            return Task.Run(() => Insert(connection, entityToInsert, transaction, commandTimeout));
        }

        public static Task<bool> UpdateAsync<T>(this IDbConnection connection, T entityToUpdate, IDbTransaction transaction = null, int? commandTimeout = null) where T : class
        {
            return Task.Run(() => Update(connection, entityToUpdate, transaction, commandTimeout));
        }

        public static Task<bool> DeleteAsync<T>(this IDbConnection connection, T entityToDelete, IDbTransaction transaction = null, int? commandTimeout = null) where T : class
        {
            return Task.Run(() => Delete(connection, entityToDelete, transaction, commandTimeout));
        }

        private static bool IsSqlite(IDbConnection connection)
        {
            return connection.GetType().Name.IndexOf("Sqlite", StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}

namespace Dapper.Contrib
{
}
