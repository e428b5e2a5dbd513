/*
 * Presents archived files through DigitalArchiveProvider. As with folders, the parameterless
 * listing returns null and real queries are scoped by user and group ids. The three Update methods
 * stamp LastChange before the provider call and put the old value back if the call throws, so the
 * object does not show a change that was never stored. GetEntityFolder uses
 * DigitalArchiveDirectoryProvider to find an entity's archive folder, or to build one under an
 * "Entidades" root, and returns its path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data;
using System.Web;
using System.Collections;
using RalnoRa.Framework;
using RalnoRa.GC.Core;
using RalnoRa.Entities;
using System.IO;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.Presenter
{
    public class DigitalArchivePresenter : PresenterBase<DigitalArchive>
    {
        private DigitalArchiveProvider _provider = new DigitalArchiveProvider();

        /// <summary>
        /// Returns null, so GetAll(bool) returns null too; use GetAll(userId, groupId) for files.
        /// </summary>
        public override List<DigitalArchive> GetEntityList(bool LoadFullData = false)
        {
            return null;
        }

        /// <summary>
        /// No try/catch here, so provider exceptions reach the caller instead of becoming false.
        /// </summary>
        public override bool Save(DigitalArchive value, bool isNew)
        {
            return _provider.Save(value, isNew);
        }

        public override bool Delete(DigitalArchive value)
        {
            return _provider.Delete(value);
        }

        public override IList GetAll(bool LoadFullData = false)
        {
            return GetEntityList(LoadFullData);
        }

        /// <summary>
        /// The `as` cast passes null to the typed Save when the value is not a DigitalArchive.
        /// </summary>
        public override bool Save(object value, bool isNew)
        {
            return Save(value as DigitalArchive, isNew);
        }

        public override bool Delete(object value)
        {
            return Delete(value as DigitalArchive);
        }

        public List<DigitalArchive> GetAll(int userId, int groupId)
        {
            return _provider.GetAll(userId, groupId);
        }

        /// <summary>
        /// Retorna todos os ficheiros e directorios
        /// </summary>
        /// <param name="userId">Ficheiros visíveis pelo utilizador em questão</param>
        /// <param name="groupId">Ficheiros visíveis pelo grupo em questão</param>
        public Tuple<List<DigitalArchiveDirectory>, List<DigitalArchive>> GetAllFilesAndFolders(int userId, int groupId)
        {
            return _provider.GetAllFilesAndFolders(userId, groupId);
        }

        /// <summary>
        /// Retorna todos os ficheiros e directorios do tipo fornecido
        /// </summary>
        public Tuple<List<DigitalArchiveDirectory>, List<DigitalArchive>> GetAllFilesAndFolders(Type entityType, int userId, int groupId)
        {
            return _provider.GetAllFilesAndFolders(entityType, userId, groupId);
        }

        public DigitalArchive GetDigitalArchive(Guid guid)
        {
            return _provider.Get(guid);
        }

        /// <summary>
        /// The provider receives the reference by ref and can replace the caller's object as well
        /// as fill it.
        /// </summary>
        internal void FillContent(ref DigitalArchive value)
        {
            _provider.FillContent(ref value);
        }

        public List<DigitalArchive> GetListDigitalArchive(Type type, int userId, int groupId, string keyId = null)
        {
            return _provider.GetListDigitalArchive(type, userId, groupId, keyId);
        }

        public List<DigitalArchive> GetFolderListDigitalArchive(string path)
        {
            return _provider.GetFolderListDigitalArchive(path);
        }

        /// <summary>
        /// LastChange is set before the provider call so the stored record carries the new time.
        /// Any exception restores the previous value and returns false.
        /// </summary>
        public bool UpdateDigitalArchiveName(DigitalArchive value)
        {
            var oldDate = value.LastChange;
            try
            {
                value.LastChange = DateTime.Now;
                _provider.UpdateDigitalArchiveName(value);
                return true;
            }
            catch
            {
                value.LastChange = oldDate;
                return false;
            }
        }

        public bool UpdateDigitalArchiveDescription(DigitalArchive value)
        {
            var oldDate = value.LastChange;
            try
            {
                value.LastChange = DateTime.Now;
                _provider.UpdateDigitalArchiveDescription(value);
                return true;
            }
            catch
            {
                value.LastChange = oldDate;
                return false;
            }
        }

        public bool UpdateSelectedDigitalArchiveHashTag(DigitalArchive value)
        {
            var oldDate = value.LastChange;
            try
            {
                value.LastChange = DateTime.Now;
                _provider.UpdateSelectedDigitalArchiveHashTag(value);
                return true;
            }
            catch
            {
                value.LastChange = oldDate;
                return false;
            }
        }

        /// <summary>
        /// Retorna o caminho na pasta para arquivar o ficheiro da entidade do KeyId.
        /// Se caption tiver preenchido, caption será o nome da pasta, caso contrário Keyid é que será o nome.
        /// </summary>
        public string GetEntityFolder(string KeyId, string caption = null)
        {
            // The branch depends on how many folders the provider returns for typeof(Entity), this
            // KeyId and the current user's id and group.
            string path = "";
            Type type = typeof(Entity);
            DigitalArchiveDirectoryProvider provider = new DigitalArchiveDirectoryProvider();
            var folders = provider.GetEntityList(type, KeyId, SystemSettings.CurrentUser.Id, SystemSettings.CurrentUser.GroupId);

            // No folder found: the code creates the root and then a KeyId child, and takes the
            // child's id as root id + 1 without asking the provider again. For example, a
            // suggested id of 40 gives a root with Id 40 and a child with Id 41 and IdParent 40.
            if (folders.Count == 0)
            {
                var folder = new DigitalArchiveDirectory();
                folder.Id = provider.GetNextSugestedId();
                folder.FolderIdentifier = Guid.NewGuid();
                folder.Name = "Entidades";
                folder.Caption = Language.Translate(30017);
                folder.IdParent = 0;
                // The child's path is the root path plus "/" and the child's new Guid, so each
                // level of the path is a Guid.
                folder.Path = "XD - Gestão Comercial/Pasta de Sistema/" + folder.FolderIdentifier.ToString();
                folder.Type = type;
                folder.CreationUserId = -1;

                provider.Save(folder, true);

                var folder2 = new DigitalArchiveDirectory();
                folder2.Id = folder.Id + 1;
                folder2.FolderIdentifier = Guid.NewGuid();
                folder2.Name = KeyId;
                // An empty or null caption falls back to KeyId as the folder caption.
                if (String.IsNullOrEmpty(caption)) folder2.Caption = KeyId; else folder2.Caption = caption;
                folder2.IdParent = folder.Id;
                folder2.Path = folder.Path + "/" + folder2.FolderIdentifier.ToString();
                folder2.Type = type;
                folder2.CreationUserId = -1;
                provider.Save(folder2, true);

                path = folder2.Path;
            }
            else if (folders.Count == 1)
            {
                var folder2 = new DigitalArchiveDirectory();
                folder2.Id = provider.GetNextSugestedId();
                folder2.FolderIdentifier = Guid.NewGuid();
                folder2.Name = KeyId;
                if (String.IsNullOrEmpty(caption)) folder2.Caption = KeyId; else folder2.Caption = caption;
                folder2.IdParent = folders[0].Id;
                folder2.Path = folders[0].Path + "/" + folder2.FolderIdentifier.ToString();
                folder2.Type = type;
                folder2.CreationUserId = -1;
                provider.Save(folder2, true);

                path = folder2.Path;
            }
            else
            {
                var folder2 = folders.FirstOrDefault(x => x.Name.Equals(KeyId, StringComparison.InvariantCultureIgnoreCase));
                path = folder2.Path;
            }

            return path;
        }

        /// <summary>
        /// Verifica que nome e extensão de ficheiro se repetem no path fornecido.
        /// </summary>
        public bool VerifyIfFileExists(string name, string extension, string path)
        {
            // Delegates the name, extension and path check to the provider.
            return _provider.VerifyIfFileExists(name, extension, path);
        }
    }
}
