using System;
using System.Collections.Generic;
using System.Data;
using Newtonsoft.Json;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    /// <summary>
    /// The files of the digital archive (table DigitalArchive). A file belongs to the folder whose
    /// Path it carries; its content is kept in the row, its outside references (e.g. the id of the
    /// image in an online shop) as JSON.
    /// </summary>
    public class DigitalArchiveProvider
    {
        private const string Select = "SELECT Guid, Name, Extension, Description, Path, CreationDate, LastChange, LastUserChange, HashTag, CreationUserId, SystemArchive, ExternalReferences, Content FROM DigitalArchive ";

        private readonly DbUniversal _currentDb;

        public DigitalArchiveProvider()
            : this(Db.CurrentDatabase)
        {
        }

        public DigitalArchiveProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        /// <summary>Stores the file: a new row (a new guid when it has none) or over the row of its guid.</summary>
        public bool Save(DigitalArchive archive, bool isNew)
        {
            if (isNew && archive.Guid == Guid.Empty)
                archive.Guid = Guid.NewGuid();

            string command = isNew
                ? @"INSERT INTO DigitalArchive (Guid, Name, Extension, Description, Path, CreationDate, LastChange, LastUserChange, HashTag, CreationUserId, SystemArchive, ExternalReferences, Content)
                    VALUES (@p_guid, @p_name, @p_extension, @p_description, @p_path, @p_creationDate, @p_lastChange, @p_lastUserChange, @p_hashTag, @p_creationUserId, @p_systemArchive, @p_externalReferences, @p_content);"
                : @"UPDATE DigitalArchive SET Name = @p_name, Extension = @p_extension, Description = @p_description, Path = @p_path, CreationDate = @p_creationDate,
                    LastChange = @p_lastChange, LastUserChange = @p_lastUserChange, HashTag = @p_hashTag, CreationUserId = @p_creationUserId, SystemArchive = @p_systemArchive,
                    ExternalReferences = @p_externalReferences, Content = @p_content WHERE Guid = @p_guid;";

            return _currentDb.ExecuteCommand(command, new IDbDataParameter[]
            {
                _currentDb.CreateParameter("@p_guid", archive.Guid.ToString()),
                _currentDb.CreateParameter("@p_name", archive.Name ?? string.Empty),
                _currentDb.CreateParameter("@p_extension", archive.Extension ?? string.Empty),
                _currentDb.CreateParameter("@p_description", archive.Description),
                _currentDb.CreateParameter("@p_path", archive.Path),
                _currentDb.CreateParameter("@p_creationDate", archive.CreationDate),
                _currentDb.CreateParameter("@p_lastChange", archive.LastChange),
                _currentDb.CreateParameter("@p_lastUserChange", archive.LastUserChange),
                _currentDb.CreateParameter("@p_hashTag", archive.HashTag),
                _currentDb.CreateParameter("@p_creationUserId", archive.CreationUserId),
                _currentDb.CreateParameter("@p_systemArchive", archive.SystemArchive),
                _currentDb.CreateParameter("@p_externalReferences", JsonConvert.SerializeObject(archive.ExternalReferences ?? new Dictionary<string, string>())),
                _currentDb.CreateParameter("@p_content", (object)archive.Content ?? DBNull.Value)
            }) > 0;
        }

        /// <summary>Stores the file, as a new row when its guid is not stored yet.</summary>
        public bool Save(DigitalArchive archive)
        {
            bool exists = archive.Guid != Guid.Empty && _currentDb.GetDataRow("SELECT Guid FROM DigitalArchive WHERE Guid = @p_guid;",
                new IDbDataParameter[] { _currentDb.CreateParameter("@p_guid", archive.Guid.ToString()) }) != null;
            return Save(archive, !exists);
        }

        public bool Delete(DigitalArchive archive)
        {
            return _currentDb.ExecuteCommand("DELETE FROM DigitalArchive WHERE Guid = @p_guid;",
                new IDbDataParameter[] { _currentDb.CreateParameter("@p_guid", archive.Guid.ToString()) }) > 0;
        }

        public bool UpdateDigitalArchiveExternalReferences(DigitalArchive archive)
        {
            return _currentDb.ExecuteCommand("UPDATE DigitalArchive SET ExternalReferences = @p_externalReferences WHERE Guid = @p_guid;",
                new IDbDataParameter[]
                {
                    _currentDb.CreateParameter("@p_externalReferences", JsonConvert.SerializeObject(archive.ExternalReferences ?? new Dictionary<string, string>())),
                    _currentDb.CreateParameter("@p_guid", archive.Guid.ToString())
                }) > 0;
        }

        /// <summary>
        /// The folders right below a folder, by their identifier, each with its files: guid and
        /// whether the file is a system file (one the program made and may replace).
        /// </summary>
        public Dictionary<Guid, Dictionary<Guid, bool>> GetDocGuidsTree(int directoryId)
        {
            var tree = new Dictionary<Guid, Dictionary<Guid, bool>>();
            var rows = _currentDb.GetDataTable(
                @"SELECT DAD.FolderIdentifier, DA.Guid, DA.SystemArchive FROM DigitalArchiveDirectory AS DAD
                  LEFT JOIN DigitalArchive AS DA ON DA.Path = DAD.Path WHERE DAD.IdParent = @p_idParent;",
                new IDbDataParameter[] { _currentDb.CreateParameter("@p_idParent", directoryId) });

            foreach (DataRow row in rows.Rows)
            {
                var folder = row.GetGuidOrFallback("FolderIdentifier");
                if (!tree.ContainsKey(folder))
                    tree[folder] = new Dictionary<Guid, bool>();
                if (!row.IsNullOrNotExists("Guid"))
                    tree[folder][row.GetGuidOrFallback("Guid")] = row.GetValueOrFallback<bool>("SystemArchive");
            }
            return tree;
        }

        /// <summary>
        /// The files of an object's folder (the folder of that kind named after the object's key)
        /// and of the folders below it, whose hashtag holds <paramref name="hashTag"/> (any, when
        /// empty). The folders carry no per-user permissions, so the user and group do not narrow
        /// the result.
        /// </summary>
        public List<DigitalArchive> GetAllFilesFromFolderAndSubfolders(Type type, int userId, int groupId, string keyId, string hashTag)
        {
            var folder = _currentDb.GetDataRow("SELECT Path FROM DigitalArchiveDirectory WHERE Type = @p_type AND Name = @p_name;",
                new IDbDataParameter[]
                {
                    _currentDb.CreateParameter("@p_type", type.FullName),
                    _currentDb.CreateParameter("@p_name", keyId)
                });
            if (folder == null)
                return new List<DigitalArchive>();

            string path = folder.GetValueOrFallback<string>("Path") ?? string.Empty;
            return Read("WHERE (Path = @p_path OR Path LIKE @p_subPath) AND IFNULL(HashTag, '') LIKE @p_hashTag;",
                _currentDb.CreateParameter("@p_path", path),
                _currentDb.CreateParameter("@p_subPath", path + "/%"),
                _currentDb.CreateParameter("@p_hashTag", "%" + (hashTag ?? string.Empty) + "%"));
        }

        /// <summary>The files of the folders the user sees (the folders carry no per-user permissions on files).</summary>
        public List<DigitalArchive> GetAll(int userId, int groupId)
        {
            return Read("ORDER BY Name;");
        }

        public Tuple<List<DigitalArchiveDirectory>, List<DigitalArchive>> GetAllFilesAndFolders(int userId, int groupId)
        {
            return Tuple.Create(new DigitalArchiveDirectoryProvider(_currentDb).GetAll(userId, groupId), GetAll(userId, groupId));
        }

        /// <summary>The folders of a kind (the objects of one type) and their files.</summary>
        public Tuple<List<DigitalArchiveDirectory>, List<DigitalArchive>> GetAllFilesAndFolders(Type entityType, int userId, int groupId)
        {
            var folders = new DigitalArchiveDirectoryProvider(_currentDb).GetEntityListByType(entityType, userId, groupId);
            return Tuple.Create(folders, GetAll(userId, groupId).FindAll(x => folders.Exists(f => f.Path == x.Path)));
        }

        public DigitalArchive Get(Guid guid)
        {
            return Read("WHERE Guid = @p_guid;", _currentDb.CreateParameter("@p_guid", guid.ToString())).Find(x => true);
        }

        /// <summary>Reads the file's content when it has none yet.</summary>
        public void FillContent(ref DigitalArchive archive)
        {
            if (archive.Content == null)
                archive.Content = Get(archive.Guid)?.Content;
        }

        /// <summary>The files of an object's folder and the folders below it (of every object of the type when no key is given).</summary>
        public List<DigitalArchive> GetListDigitalArchive(Type type, int userId, int groupId, string keyId = null)
        {
            return keyId != null ? GetAllFilesFromFolderAndSubfolders(type, userId, groupId, keyId, null) : GetAllFilesAndFolders(type, userId, groupId).Item2;
        }

        public List<DigitalArchive> GetFolderListDigitalArchive(string path)
        {
            return Read("WHERE Path = @p_path ORDER BY Name;", _currentDb.CreateParameter("@p_path", path));
        }

        public bool UpdateDigitalArchiveName(DigitalArchive archive)
        {
            return Update(archive, "Name = @p_value", archive.Name);
        }

        public bool UpdateDigitalArchiveDescription(DigitalArchive archive)
        {
            return Update(archive, "Description = @p_value", archive.Description);
        }

        public bool UpdateSelectedDigitalArchiveHashTag(DigitalArchive archive)
        {
            return Update(archive, "HashTag = @p_value", archive.HashTag);
        }

        /// <summary>True when the folder already holds a file of that name and extension.</summary>
        public bool VerifyIfFileExists(string name, string extension, string path)
        {
            return _currentDb.GetDataRow("SELECT Guid FROM DigitalArchive WHERE Name = @p_name AND Extension = @p_extension AND Path = @p_path;", new IDbDataParameter[]
            {
                _currentDb.CreateParameter("@p_name", name), _currentDb.CreateParameter("@p_extension", extension), _currentDb.CreateParameter("@p_path", path)
            }) != null;
        }

        private bool Update(DigitalArchive archive, string column, string value)
        {
            return _currentDb.ExecuteCommand("UPDATE DigitalArchive SET " + column + ", LastChange = @p_lastChange WHERE Guid = @p_guid;", new IDbDataParameter[]
            {
                _currentDb.CreateParameter("@p_value", value), _currentDb.CreateParameter("@p_lastChange", archive.LastChange), _currentDb.CreateParameter("@p_guid", archive.Guid.ToString())
            }) > 0;
        }

        private List<DigitalArchive> Read(string where, params IDbDataParameter[] parameters)
        {
            var result = new List<DigitalArchive>();
            foreach (DataRow row in _currentDb.GetDataTable(Select + where, parameters).Rows)
            {
                string references = row.GetValueOrFallback<string>("ExternalReferences");
                result.Add(new DigitalArchive
                {
                    Guid = row.GetGuidOrFallback("Guid"),
                    Name = row.GetValueOrFallback<string>("Name"),
                    Extension = row.GetValueOrFallback<string>("Extension"),
                    Description = row.GetValueOrFallback<string>("Description"),
                    Path = row.GetValueOrFallback<string>("Path"),
                    CreationDate = row.GetValueOrFallback<DateTime>("CreationDate"),
                    LastChange = row.GetValueOrFallback<DateTime>("LastChange"),
                    LastUserChange = row.GetValueOrFallback<DateTime>("LastUserChange"),
                    HashTag = row.GetValueOrFallback<string>("HashTag"),
                    CreationUserId = row.GetValueOrFallback<int>("CreationUserId"),
                    SystemArchive = row.GetValueOrFallback<bool>("SystemArchive"),
                    ExternalReferences = string.IsNullOrWhiteSpace(references) ? new Dictionary<string, string>() : JsonConvert.DeserializeObject<Dictionary<string, string>>(references),
                    Content = row.IsNullOrNotExists("Content") ? null : (byte[])row["Content"]
                });
            }
            return result;
        }
    }
}
