using System;
using System.IO;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    /// <summary>
    /// Files kept in the digital archive: the folders of an object's files (DigitalArchiveDirectory,
    /// made on first use, each holding files of one kind of object) and the files saved into them
    /// (DigitalArchive, tied to their folder by the folder's Path).
    /// </summary>
    public class DigitalArchiveManager
    {
        private const char PathSeparator = '/';
        private readonly DbUniversal _context;

        public DigitalArchiveManager() : this(null)
        {
        }

        public DigitalArchiveManager(DbUniversal context)
        {
            _context = context ?? Db.CurrentDatabase;
        }

        /// <summary>
        /// The folder at path ("Entidades/C001/Documents/EInvoicing"), for files of objects of kind T,
        /// made (with the folders above it) when it does not exist. ownerKeyId is the key of the
        /// object the files belong to: the folder named after it is the object's own folder, the
        /// one its files are looked up from.
        /// </summary>
        public DigitalArchiveDirectory GetFolder<T>(string path, string ownerKeyId)
        {
            string[] names = (path ?? string.Empty).Split(new[] { PathSeparator, '\\' }, StringSplitOptions.RemoveEmptyEntries);
            if (names.Length == 0)
            {
                names = new[] { string.IsNullOrEmpty(ownerKeyId) ? typeof(T).Name : ownerKeyId };
            }

            var provider = new DigitalArchiveDirectoryProvider(_context);
            DigitalArchiveDirectory parent = null;
            foreach (string name in names)
            {
                int idParent = parent?.Id ?? 0;
                DigitalArchiveDirectory folder = provider.Get(name, idParent, typeof(T));
                if (folder == null)
                {
                    folder = new DigitalArchiveDirectory
                    {
                        Name = name,
                        Caption = name,
                        IdParent = idParent,
                        Type = typeof(T),
                        FolderIdentifier = Guid.NewGuid(),
                        CreationUserId = CurrentUserId(),
                        PermissionType = 0,
                        SystemFolder = true,
                        Path = parent == null ? name : parent.Path + PathSeparator + name
                    };
                    provider.Save(folder, true);
                    folder = provider.Get(name, idParent, typeof(T)) ?? folder;
                }

                parent = folder;
            }

            return parent;
        }

        /// <summary>
        /// Saves the file into the folder (its content kept in the archive), as a file the program
        /// made; with move the file is then deleted from where it was. The archived file, or null
        /// when the file is not there or could not be saved.
        /// </summary>
        public DigitalArchive SaveDocument(string filePath, DigitalArchiveDirectory folder, bool move, string description = "")
        {
            if (string.IsNullOrEmpty(filePath) || folder == null || !File.Exists(filePath))
            {
                return null;
            }

            DateTime now = DateTime.Now;
            var archive = new DigitalArchive
            {
                Guid = Guid.NewGuid(),
                Name = Path.GetFileNameWithoutExtension(filePath),
                Extension = Path.GetExtension(filePath),
                Description = description ?? string.Empty,
                Path = folder.Path,
                Content = File.ReadAllBytes(filePath),
                SystemArchive = true,
                CreationDate = now,
                LastChange = now,
                LastUserChange = now,
                CreationUserId = CurrentUserId()
            };

            if (!new DigitalArchiveProvider(_context).Save(archive, true))
            {
                return null;
            }

            if (move)
            {
                try
                {
                    File.Delete(filePath);
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                }
            }

            return archive;
        }

        private static int CurrentUserId()
        {
            return SystemSettings.CurrentUser?.Id ?? GlobalVars.GlobalEmployeeNumber;
        }
    }
}
