using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using RalnoRa.Entities;
using RalnoRa.Utils;
using RalnoRa.Utils.Printing;

namespace RalnoRa.Data
{
    /// <summary>
    /// The print, e-mail and SMS layouts: those shipped with the program (BaseLayoutList, loaded at
    /// start) and those the users make, stored in EntityLayouts. A layout's Path says where it is
    /// offered (e.g. "Documents.SalesDocument"); its EntityType what it lays out.
    /// </summary>
    public class LayoutProvider
    {
        private static List<Layout> _baseLayoutList = new List<Layout>();
        private readonly DbUniversal _currentDb;

        public LayoutProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }

        public LayoutProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        /// <summary>The layouts shipped with the program.</summary>
        public static List<Layout> BaseLayoutList => _baseLayoutList;

        public static void LoadBaseLayoutList(List<Layout> layouts)
        {
            _baseLayoutList = layouts ?? new List<Layout>();
        }

        /// <summary>Adds a plug-in's own shipped layouts (those not there yet, by Guid).</summary>
        public static void AddCustomLayoutsToResources(List<Layout> layouts)
        {
            _baseLayoutList.AddRange(layouts.Where(x => !_baseLayoutList.Exists(b => b.Guid == x.Guid)));
        }

        /// <summary>Every stored layout, without content.</summary>
        public List<Layout> GetAll()
        {
            return Read("SELECT * FROM EntityLayouts", false);
        }

        /// <summary>The layouts of an entity type: the shipped ones when asked, then the stored ones.</summary>
        public List<Layout> GetAll(Type entityType, bool loadFullData = false, bool searchDefaults = true, bool includeInactive = true)
        {
            var layouts = new List<Layout>();
            if (searchDefaults)
                layouts.AddRange(_baseLayoutList.Where(x => x.EntityType == entityType));
            layouts.AddRange(Read("SELECT * FROM EntityLayouts WHERE EntityType = @p_type", loadFullData, _currentDb.CreateParameter("@p_type", TypeName(entityType))));
            return layouts.Where(x => includeInactive || !x.Inactive).ToList();
        }

        /// <summary>
        /// The layouts offered at a path: the shipped ones (searchDefaults) and the stored ones
        /// (searchCompany, searchAll or searchLocal); loadFullData reads their content too.
        /// </summary>
        public List<Layout> GetLayoutsForPath(string path, bool loadFullData = false, bool searchDefaults = true, bool searchCompany = true, bool searchAll = true, bool searchLocal = true)
        {
            var layouts = new List<Layout>();
            if (searchDefaults)
                layouts.AddRange(_baseLayoutList.Where(x => x.Path == path));
            if (searchCompany || searchAll || searchLocal)
                layouts.AddRange(Read("SELECT * FROM EntityLayouts WHERE Path = @p_path", loadFullData, _currentDb.CreateParameter("@p_path", path)));
            return layouts;
        }

        /// <summary>The layouts of one kind (print, e-mail, SMS) offered at a path, with their content.</summary>
        public List<Layout> GetLayoutsForPath(string path, LayoutTypes layoutType, bool searchDefaults = true, bool searchCompany = true, bool searchAll = true, bool searchLocal = true)
        {
            return GetLayoutsForPath(path, true, searchDefaults, searchCompany, searchAll, searchLocal).Where(x => x.LayoutType == layoutType).ToList();
        }

        /// <summary>The default layout of a kind at a path: a stored one first, else a shipped one.</summary>
        public Layout GetDefaultLayout(string path, LayoutTypes layoutType)
        {
            Layout layout = Read("SELECT * FROM EntityLayouts WHERE Path = @p_path AND LayoutType = @p_layoutType AND IsDefault = 1", true,
                _currentDb.CreateParameter("@p_path", path), _currentDb.CreateParameter("@p_layoutType", (int)layoutType)).FirstOrDefault();
            return layout ?? _baseLayoutList.FirstOrDefault(x => x.Path == path && x.LayoutType == layoutType && x.IsDefault);
        }

        /// <summary>A layout by its Guid, with its content: a shipped one or a stored one.</summary>
        public Layout Get(Guid guid)
        {
            return _baseLayoutList.FirstOrDefault(x => x.Guid == guid) ?? Select(guid);
        }

        /// <summary>A stored layout by its Guid, with its content; null when there is none.</summary>
        public Layout Select(Guid guid)
        {
            return Read("SELECT * FROM EntityLayouts WHERE Guid = @p_guid", true, _currentDb.CreateParameter("@p_guid", guid.ToString())).FirstOrDefault();
        }

        /// <summary>Reads the content, thumbnail and printer settings of a layout read without them.</summary>
        public void FillContent(ref Layout layout)
        {
            if (layout == null)
                return;
            if (layout.Internal && !layout.LoadedFromDb)
            {
                Guid guid = layout.Guid;
                Layout shipped = _baseLayoutList.FirstOrDefault(x => x.Guid == guid);
                if (shipped != null && shipped.Content != null)
                    layout.Content = shipped.Clone().Content;
                return;
            }
            Layout stored = Select(layout.Guid);
            if (stored == null)
                return;
            layout.Content = stored.Content;
            layout.Thumbnail = stored.Thumbnail;
            layout.PrinterSetting = stored.PrinterSetting;
            layout.MetaData = stored.MetaData;
        }

        public void Insert(Layout layout)
        {
            if (layout.Guid == Guid.Empty)
                layout.Guid = Guid.NewGuid();
            layout.LoadedFromDb = true;
            _currentDb.ExecuteCommand("INSERT INTO EntityLayouts (Guid, Name, EntityType, Path, Content, ContentType, CreationDate, LastChange, CreationUserId, " +
                "HashCode, Thumbnail, LayoutType, PrinterSettings, MetaData, IsDefault, HashTag, inactive, multipleJobPrinting) VALUES (@p_guid, @p_name, " +
                "@p_type, @p_path, @p_content, @p_contentType, @p_creationDate, @p_lastChange, @p_user, @p_hash, @p_thumbnail, @p_layoutType, @p_printer, " +
                "@p_metaData, @p_isDefault, @p_hashTag, @p_inactive, @p_multipleJobs)", Parameters(layout));
        }

        public void Update(Layout layout)
        {
            _currentDb.ExecuteCommand("UPDATE EntityLayouts SET Name = @p_name, EntityType = @p_type, Path = @p_path, Content = @p_content, " +
                "ContentType = @p_contentType, LastChange = @p_lastChange, HashCode = @p_hash, Thumbnail = @p_thumbnail, LayoutType = @p_layoutType, " +
                "PrinterSettings = @p_printer, MetaData = @p_metaData, IsDefault = @p_isDefault, HashTag = @p_hashTag, inactive = @p_inactive, " +
                "multipleJobPrinting = @p_multipleJobs WHERE Guid = @p_guid", Parameters(layout));
        }

        public void UpdateLayoutName(Layout layout)
        {
            SetColumns(layout, "Name = @p_name, LastChange = @p_lastChange");
        }

        public void SetDefaultValue(Layout layout)
        {
            SetColumns(layout, "IsDefault = @p_isDefault");
        }

        public void SetHashTag(Layout layout)
        {
            SetColumns(layout, "HashTag = @p_hashTag");
        }

        public void SetInactive(Layout layout)
        {
            SetColumns(layout, "inactive = @p_inactive");
        }

        public void SetMultipleJobPrinting(Layout layout)
        {
            SetColumns(layout, "multipleJobPrinting = @p_multipleJobs");
        }

        public void Delete(Layout layout)
        {
            _currentDb.ExecuteCommand("DELETE FROM EntityLayouts WHERE Guid = @p_guid", _currentDb.CreateParameter("@p_guid", layout.Guid.ToString()));
        }

        /// <summary>Deletes the stored layouts offered at a path.</summary>
        public void Delete(string path)
        {
            DeleteAll(path);
        }

        public void DeleteAll(string path)
        {
            _currentDb.ExecuteCommand("DELETE FROM EntityLayouts WHERE Path = @p_path", _currentDb.CreateParameter("@p_path", path));
        }

        public void DeleteAll(List<Layout> layouts)
        {
            foreach (Layout layout in layouts)
                Delete(layout);
        }

        private void SetColumns(Layout layout, string columns)
        {
            _currentDb.ExecuteCommand("UPDATE EntityLayouts SET " + columns + " WHERE Guid = @p_guid", Parameters(layout));
        }

        private DbParameter[] Parameters(Layout layout)
        {
            return new[]
            {
                _currentDb.CreateParameter("@p_guid", layout.Guid.ToString()),
                _currentDb.CreateParameter("@p_name", layout.Name ?? string.Empty),
                _currentDb.CreateParameter("@p_type", TypeName(layout.EntityType)),
                _currentDb.CreateParameter("@p_path", layout.Path),
                _currentDb.CreateParameter("@p_content", Bytes(layout.Content) ?? new byte[0]),
                _currentDb.CreateParameter("@p_contentType", (int)layout.ContentType),
                _currentDb.CreateParameter("@p_creationDate", layout.CreationDate == DateTime.MinValue ? DateTime.Now : layout.CreationDate),
                _currentDb.CreateParameter("@p_lastChange", layout.LastChange == DateTime.MinValue ? DateTime.Now : layout.LastChange),
                _currentDb.CreateParameter("@p_user", layout.CreationUser?.Id ?? 0),
                _currentDb.CreateParameter("@p_hash", layout.HashCode),
                _currentDb.CreateParameter("@p_thumbnail", (object)Bytes(layout.Thumbnail) ?? DBNull.Value),
                _currentDb.CreateParameter("@p_layoutType", (int)layout.LayoutType),
                _currentDb.CreateParameter("@p_printer", (object)Bytes(layout.PrinterSetting?.Content) ?? DBNull.Value),
                _currentDb.CreateParameter("@p_metaData", layout.MetaData == null ? null : JsonConvert.SerializeObject(layout.MetaData.Select(x => new { x.Id, x.Name, ContentType = TypeName(x.ContentType) }))),
                _currentDb.CreateParameter("@p_isDefault", layout.IsDefault),
                _currentDb.CreateParameter("@p_hashTag", layout.HashTag),
                _currentDb.CreateParameter("@p_inactive", layout.Inactive),
                _currentDb.CreateParameter("@p_multipleJobs", layout.MultipleJobPrinting)
            };
        }

        private List<Layout> Read(string sql, bool loadFullData, params DbParameter[] parameters)
        {
            var layouts = new List<Layout>();
            DataTable table = _currentDb.GetDataTable(sql, parameters);
            foreach (DataRow row in table.Rows)
            {
                var layout = new Layout
                {
                    Guid = new Guid(row["Guid"].ToString()),
                    Name = row["Name"].ToString(),
                    EntityType = FindType(row["EntityType"].ToString()),
                    Path = row["Path"] as string,
                    ContentType = (LayoutProjectType)Convert.ToInt32(row["ContentType"]),
                    LayoutType = row.IsNull("LayoutType") ? LayoutTypes.ListAndLabel : (LayoutTypes)Convert.ToInt32(row["LayoutType"]),
                    CreationDate = row.IsNull("CreationDate") ? DateTime.MinValue : Convert.ToDateTime(row["CreationDate"]),
                    LastChange = row.IsNull("LastChange") ? DateTime.MinValue : Convert.ToDateTime(row["LastChange"]),
                    CreationUser = new UserBE { Id = row.IsNull("CreationUserId") ? 0 : Convert.ToInt32(row["CreationUserId"]) },
                    HashCode = row["HashCode"] as string,
                    HashTag = row["HashTag"] as string,
                    IsDefault = Convert.ToBoolean(row["IsDefault"]),
                    Inactive = Convert.ToBoolean(row["inactive"]),
                    MultipleJobPrinting = Convert.ToBoolean(row["multipleJobPrinting"]),
                    MetaData = ReadMetaData(row["MetaData"] as string),
                    LoadedFromDb = true
                };
                if (loadFullData)
                {
                    layout.Content = Stream(row["Content"]);
                    layout.Thumbnail = Stream(row["Thumbnail"]);
                    layout.PrinterSetting = new PrinterSetting { Content = Stream(row["PrinterSettings"]) };
                }
                layouts.Add(layout);
            }
            return layouts;
        }

        private static List<LayoutMetaData> ReadMetaData(string json)
        {
            if (string.IsNullOrEmpty(json))
                return null;
            return JsonConvert.DeserializeAnonymousType(json, new[] { new { Id = 0, Name = "", ContentType = "" } })
                .Select(x => new LayoutMetaData { Id = x.Id, Name = x.Name, ContentType = FindType(x.ContentType) }).ToList();
        }

        private static string TypeName(Type type)
        {
            return type == null ? string.Empty : type.AssemblyQualifiedName;
        }

        /// <summary>The type of a stored name; the version of its assembly may have changed since.</summary>
        private static Type FindType(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            Type type = Type.GetType(name, false);
            if (type != null)
                return type;
            string fullName = name.Split(new[] { ", " }, StringSplitOptions.None)[0];
            return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(fullName, false)).FirstOrDefault(t => t != null);
        }

        private static byte[] Bytes(Stream stream)
        {
            if (stream == null)
                return null;
            long position = stream.CanSeek ? stream.Position : 0;
            if (stream.CanSeek) stream.Position = 0;
            var copy = new MemoryStream();
            stream.CopyTo(copy);
            if (stream.CanSeek) stream.Position = position;
            return copy.ToArray();
        }

        private static Stream Stream(object value)
        {
            return value is byte[] bytes ? new MemoryStream(bytes) : null;
        }
    }
}
