/*
 * Serves email configurations from a global in-memory dictionary and deletes them from the
 * EmailConfiguration table. The static constructor registers a Dapper handler that stores int
 * arrays as comma-separated strings. GetAll filters the cached entries by each entry's permission
 * type for one user. Both delete methods reuse the current connection while a transaction is
 * active and dispose it otherwise. After a delete they ask the sync service to reload the
 * EmailConfiguration list.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using Dapper;
using RalnoRa.Entities;
using RalnoRa.Data.Providers;
using RalnoRa.Exceptions;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public partial class EmailConfigurationProvider : BaseCacheBackedProvider<EmailConfiguration, Guid>
    {
        /// <summary>
        /// Dapper handlers are registered process-wide, so this mapping applies to every int[] that
        /// Dapper reads or writes, not only to this class.
        /// </summary>
        static EmailConfigurationProvider()
        {
            SqlMapper.AddTypeHandler(new GroupIdsHandler());
        }

        /// <summary>UserGroupIds is kept in its column as the ids separated by commas.</summary>
        private class GroupIdsHandler : SqlMapper.TypeHandler<int[]>
        {
            /// <summary>
            /// A null array is stored as an empty string, and [3, 7] becomes "3,7".
            /// </summary>
            public override void SetValue(IDbDataParameter parameter, int[] value) => parameter.Value = string.Join(",", value ?? Array.Empty<int>());

            /// <summary>
            /// A value that is not a string, such as DBNull, yields an empty array, and "3,,7"
            /// parses to [3, 7]. Any non-numeric piece makes int.Parse throw.
            /// </summary>
            public override int[] Parse(object value) => (value as string ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray();
        }

        public EmailConfigurationProvider(ISqlDA connection) : base(connection)
        {
        }

        /// <summary>
        /// The cache is a global dictionary, so all instances share it, and a set replaces it for
        /// every instance.
        /// </summary>
        protected override Dictionary<Guid, EmailConfiguration> MemoryCache
        {
            get => GlobalVars.GlobalDictionaryEmailConfiguration;
            set => GlobalVars.GlobalDictionaryEmailConfiguration = value;
        }

        public List<EmailConfiguration> GetAll(int userId)
        {
            try
            {
                // An unknown user id throws UserException, which the catch below logs and
                // rethrows.
                var user = GlobalVars.GlobalListEmployee.Find(x => x.Id == userId) ?? throw new UserException($"User Id:{userId} not found.");

                // Null entries are skipped. A UserGroups entry with ids [2, 5] matches a user
                // whose GroupId is 5.
                return [.. MemoryCache.Values.Where(x => x != null
                                                         && (x.PermissionType == PermissionTypes.AllUsers ||
                                                             (x.PermissionType == PermissionTypes.CurrenUser && x.UserId == userId) ||
                                                             (x.PermissionType == PermissionTypes.UserGroups && x.UserGroupIds.Contains(user.GroupId))
                                                             ))];
            }
            catch (Exception e)
            {
                Log.Write(e);
                throw;
            }
        }

        public EmailConfigurationProvider() : this(Db.CurrentDatabase.Connection())
        {
        }

        /// <summary>
        /// An id of 0 returns false without touching the database.
        /// </summary>
        public bool DeleteFromUser(int id)
        {
            if (id == 0) return false;
            try
            {
                // Inside a transaction the connection must stay open, so it is not disposed here.
                if (InternalSqlDA.HasActiveTransactions())
                {
                    InternalSqlDA.CurrentConnection().Execute(@"DELETE FROM EmailConfiguration WHERE UserId = @Id;", new { Id = id });
                }
                else
                {
                    using (var conn = InternalSqlDA.CurrentConnection())
                    {
                        conn.Execute(@"DELETE FROM EmailConfiguration WHERE UserId = @Id;", new { Id = id });
                    }
                }

                // This runs and true is returned even when no rows matched the id.
                GlobalVars.GlobalSyncService.OnReloadDataList(typeof(EmailConfiguration));
                return true;
            }
            catch (Exception e)
            {
                Log.Write(e);
                throw;
            }
        }

        /// <summary>
        /// Same flow as DeleteFromUser, keyed on TerminalId.
        /// </summary>
        public bool DeleteFromTerminal(int id)
        {
            if (id == 0) return false;
            try
            {
                if (InternalSqlDA.HasActiveTransactions())
                {
                    InternalSqlDA.CurrentConnection().Execute(@"DELETE FROM EmailConfiguration WHERE TerminalId = @id;", new { id });
                }
                else
                {
                    using (var conn = InternalSqlDA.CurrentConnection())
                    {
                        conn.Execute(@"DELETE FROM EmailConfiguration WHERE TerminalId = @id;", new { id });
                    }
                }

                GlobalVars.GlobalSyncService.OnReloadDataList(typeof(EmailConfiguration));
                return true;
            }
            catch (Exception e)
            {
                Log.Write(e);
                throw;
            }
        }
    }
}
