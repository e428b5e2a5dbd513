using System;
using System.Collections.Generic;
using System.Data;
using RalnoRa.Entities;

namespace RalnoRa.Data
{
    /// <summary>
    /// The folders of the digital archive (table DigitalArchiveDirectory). The kind of object a
    /// folder holds files of is kept by its type name.
    /// </summary>
    public class DigitalArchiveDirectoryProvider
    {
        private const string Select = "SELECT Id, FolderIdentifier, Name, IdParent, Path, Type, CreationUserId, PermissionType, Caption FROM DigitalArchiveDirectory ";

        private readonly DbUniversal _currentDb;

        public DigitalArchiveDirectoryProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }

        public DigitalArchiveDirectoryProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        public DigitalArchiveDirectory Get(int id)
        {
            return Read("WHERE Id = @p_id;", _currentDb.CreateParameter("@p_id", id));
        }

        public DigitalArchiveDirectory Get(Guid folderIdentifier)
        {
            return Read("WHERE FolderIdentifier = @p_folderIdentifier;", _currentDb.CreateParameter("@p_folderIdentifier", folderIdentifier));
        }

        /// <summary>
        /// The folder of that name and caption that holds files of the given kind.
        /// </summary>
        public DigitalArchiveDirectory Get(string name, Type type, string caption)
        {
            return Read("WHERE Name = @p_name AND Type = @p_type AND Caption = @p_caption;",
                _currentDb.CreateParameter("@p_name", name),
                _currentDb.CreateParameter("@p_type", TypeName(type)),
                _currentDb.CreateParameter("@p_caption", caption));
        }

        /// <summary>
        /// The folder of that name under the given parent (0: a root folder) that holds files of
        /// the given kind.
        /// </summary>
        public DigitalArchiveDirectory Get(string name, int idParent, Type type)
        {
            return Read("WHERE Name = @p_name AND IdParent = @p_idParent AND Type = @p_type;",
                _currentDb.CreateParameter("@p_name", name),
                _currentDb.CreateParameter("@p_idParent", idParent),
                _currentDb.CreateParameter("@p_type", TypeName(type)));
        }

        /// <summary>
        /// The folder with that caption under the given parent.
        /// </summary>
        public DigitalArchiveDirectory Get(int idParent, string caption)
        {
            return Read("WHERE IdParent = @p_idParent AND Caption = @p_caption;",
                _currentDb.CreateParameter("@p_idParent", idParent),
                _currentDb.CreateParameter("@p_caption", caption));
        }

        /// <summary>
        /// The folders of the given kind of object that the entity's files use: the kind's root
        /// folder (IdParent 0) first, then the entity's own folder (named by its key), where they
        /// exist; only folders of the system (CreationUserId -1) or of the user are listed.
        /// </summary>
        public List<DigitalArchiveDirectory> GetEntityList(Type type, string keyId, int userId, int groupId)
        {
            DataTable table = _currentDb.GetDataTable(Select + "WHERE Type = @p_type AND (IdParent = 0 OR Name = @p_name) AND (CreationUserId = -1 OR CreationUserId = @p_userId) ORDER BY IdParent, Id;",
                _currentDb.CreateParameter("@p_type", TypeName(type)),
                _currentDb.CreateParameter("@p_name", keyId),
                _currentDb.CreateParameter("@p_userId", userId));
            var list = new List<DigitalArchiveDirectory>();
            if (table != null)
                foreach (DataRow row in table.Rows)
                    list.Add(FromRow(row));
            return list;
        }

        /// <summary>
        /// A new folder keeps the Id it was given (see GetNextSugestedId) or else gets one from
        /// the table; an existing one is written over by Id.
        /// </summary>
        /// <summary>The user's folders: the shared ones (made by the program, -1) and the user's own.</summary>
        public List<DigitalArchiveDirectory> GetAll(int userId, int groupId)
        {
            return List("WHERE CreationUserId = -1 OR CreationUserId = @p_userId OR CreationUserId = 0 ORDER BY IdParent, Id;", _currentDb.CreateParameter("@p_userId", userId));
        }

        /// <summary>The user's folders of a kind (the objects of one type).</summary>
        public List<DigitalArchiveDirectory> GetEntityListByType(Type type, int userId, int groupId)
        {
            return List("WHERE Type = @p_type AND (CreationUserId = -1 OR CreationUserId = @p_userId OR CreationUserId = 0) ORDER BY IdParent, Id;",
                _currentDb.CreateParameter("@p_type", TypeName(type)), _currentDb.CreateParameter("@p_userId", userId));
        }

        public bool UpdateNameAndCaption(DigitalArchiveDirectory directory)
        {
            return _currentDb.ExecuteCommand("UPDATE DigitalArchiveDirectory SET Name = @p_name, Caption = @p_caption WHERE Id = @p_id;",
                _currentDb.CreateParameter("@p_name", directory.Name), _currentDb.CreateParameter("@p_caption", directory.Caption), _currentDb.CreateParameter("@p_id", directory.Id)) > 0;
        }

        /// <summary>True when the parent folder already holds a folder of that name and kind.</summary>
        public bool VerifyIfExists(string name, int idParent, Type type)
        {
            return Get(name, idParent, type) != null;
        }

        private List<DigitalArchiveDirectory> List(string where, params IDbDataParameter[] parameters)
        {
            var list = new List<DigitalArchiveDirectory>();
            DataTable table = _currentDb.GetDataTable(Select + where, parameters);
            if (table != null)
                foreach (DataRow row in table.Rows)
                    list.Add(FromRow(row));
            return list;
        }

        public bool Save(DigitalArchiveDirectory directory, bool isNew = true)
        {
            IDbDataParameter[] parameters =
            {
                _currentDb.CreateParameter("@p_id", directory.Id),
                _currentDb.CreateParameter("@p_folderIdentifier", directory.FolderIdentifier),
                _currentDb.CreateParameter("@p_name", directory.Name),
                _currentDb.CreateParameter("@p_idParent", directory.IdParent),
                _currentDb.CreateParameter("@p_path", directory.Path ?? string.Empty),
                _currentDb.CreateParameter("@p_type", TypeName(directory.Type)),
                _currentDb.CreateParameter("@p_creationUserId", directory.CreationUserId),
                _currentDb.CreateParameter("@p_permissionType", directory.PermissionType),
                _currentDb.CreateParameter("@p_caption", directory.Caption)
            };

            string id = directory.Id > 0 ? "Id, " : string.Empty;
            string idValue = directory.Id > 0 ? "@p_id, " : string.Empty;
            string command = isNew
                ? @"INSERT INTO DigitalArchiveDirectory (" + id + @"FolderIdentifier, Name, IdParent, Path, Type, CreationUserId, PermissionType, Caption)
                    VALUES (" + idValue + @"@p_folderIdentifier, @p_name, @p_idParent, @p_path, @p_type, @p_creationUserId, @p_permissionType, @p_caption);"
                : @"UPDATE DigitalArchiveDirectory SET FolderIdentifier = @p_folderIdentifier, Name = @p_name, IdParent = @p_idParent, Path = @p_path,
                    Type = @p_type, CreationUserId = @p_creationUserId, PermissionType = @p_permissionType, Caption = @p_caption WHERE Id = @p_id;";
            return _currentDb.ExecuteCommand(command, parameters) > 0;
        }

        /// <summary>
        /// The Id the next new folder can take: one above the highest in use.
        /// </summary>
        public int GetNextSugestedId()
        {
            object max = _currentDb.ExecuteScalarCommand("SELECT MAX(Id) FROM DigitalArchiveDirectory;");
            return max == null || max == DBNull.Value ? 1 : Convert.ToInt32(max) + 1;
        }

        /// <summary>
        /// Removes the folder, found by its identifier.
        /// </summary>
        public bool Delete(DigitalArchiveDirectory directory)
        {
            return _currentDb.ExecuteCommand("DELETE FROM DigitalArchiveDirectory WHERE FolderIdentifier = @p_folderIdentifier;",
                _currentDb.CreateParameter("@p_folderIdentifier", directory.FolderIdentifier)) > 0;
        }

        private static string TypeName(Type type)
        {
            return type?.FullName;
        }

        private DigitalArchiveDirectory Read(string where, params IDbDataParameter[] parameters)
        {
            DataRow row = _currentDb.GetDataRow(Select + where, parameters);
            return row == null ? null : FromRow(row);
        }

        private static DigitalArchiveDirectory FromRow(DataRow row)
        {
            return new DigitalArchiveDirectory
            {
                Id = Convert.ToInt32(row["Id"]),
                FolderIdentifier = Guid.TryParse(row["FolderIdentifier"].ToString(), out Guid folderIdentifier) ? folderIdentifier : Guid.Empty,
                Name = row["Name"].ToString(),
                IdParent = Convert.ToInt32(row["IdParent"]),
                Path = row["Path"].ToString(),
                Type = row["Type"] == DBNull.Value ? null : Type.GetType(row["Type"].ToString()),
                CreationUserId = row["CreationUserId"] == DBNull.Value ? 0 : Convert.ToInt32(row["CreationUserId"]),
                PermissionType = row["PermissionType"] == DBNull.Value ? 0 : Convert.ToInt32(row["PermissionType"]),
                Caption = row["Caption"] == DBNull.Value ? null : row["Caption"].ToString()
            };
        }
    }
}
