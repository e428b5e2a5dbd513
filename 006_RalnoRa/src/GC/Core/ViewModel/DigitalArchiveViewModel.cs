using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.Utils;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The digital archive (ribbon "DigitalArchive", 022 DigitalArchiveView and DigitalArchiveSimpleView):
    /// folders and the files kept in them (table DigitalArchive, the content in the row). From the
    /// ribbon it shows the whole archive; for a kind of object (an entity list) the folders of that
    /// kind; inside an object's screen (service order, intervention, consent) the object's own folder,
    /// named after its key (CurrentEntity). There the files added are kept in memory and written when
    /// the object is saved (Saved), unless they are added to be stored at once. A system file (one the
    /// program made) is changed only when ForceEditSystemArchives allows it.
    /// </summary>
    public class DigitalArchiveViewModel : ViewModelBase<DigitalArchive>
    {
        private readonly DigitalArchivePresenter _presenter = new DigitalArchivePresenter();
        private readonly DigitalArchiveDirectoryPresenter _folderPresenter = new DigitalArchiveDirectoryPresenter();
        private readonly Type _entityType;
        private readonly bool _embedded;
        private DigitalArchiveEntity _currentEntity;
        private DigitalArchiveDirectory _entityFolder;
        private DigitalArchiveDirectory _selectedFolder;
        private DigitalArchive _digitalArchive;
        private bool _editable = true;
        private bool _systemArchivesEditable;
        private bool _saved;
        private MenuGroups _menu;

        public EventHandler<EventArgs> AddFileRequest;
        public EventHandler<EventArgs> TakePhotoRequest;
        public EventHandler<EventArgs> ScanDocRequest;
        public EventHandler<ExtractFileRequestEventArgs> ExtractFileRequest;

        public DigitalArchiveViewModel() : this((Type)null, false)
        {
        }

        public DigitalArchiveViewModel(Type entityType) : this(entityType, false)
        {
        }

        /// <param name="embedded">Inside an object's screen: the object's folder, once CurrentEntity names it.</param>
        public DigitalArchiveViewModel(Type entityType, bool embedded)
        {
            _entityType = entityType;
            _embedded = embedded;
            AllowMultipleInstances = embedded;
            ViewId = "DigitalArchive" + (entityType == null ? string.Empty : "." + entityType.Name);
            if (!embedded)
                Init();
        }

        /// <summary>One folder, by its identifier.</summary>
        public DigitalArchiveViewModel(Guid folderIdentifier, bool editable, bool systemArchiveEditable)
            : this(new DigitalArchiveDirectoryPresenter().Get(folderIdentifier), null, editable, systemArchiveEditable)
        {
        }

        /// <summary>One folder with the files given (all of them read from it when none are).</summary>
        public DigitalArchiveViewModel(DigitalArchiveDirectory folder, List<DigitalArchive> files, bool editable, bool systemArchiveEditable)
        {
            _embedded = true;
            AllowMultipleInstances = true;
            ViewId = "DigitalArchive.Folder";
            _editable = editable;
            _systemArchivesEditable = systemArchiveEditable;
            _entityFolder = folder;
            _entityType = folder?.Type;
            Folders = new ObservableCollection<DigitalArchiveDirectory>(folder == null ? new DigitalArchiveDirectory[0] : new[] { folder });
            DigitalArchiveList = files ?? (folder == null ? new List<DigitalArchive>() : _presenter.GetFolderListDigitalArchive(folder.Path));
            SelectedDigitalArchiveDirectory = folder;
        }

        public ObservableCollection<DigitalArchiveDirectory> Folders { get; private set; } = new ObservableCollection<DigitalArchiveDirectory>();

        /// <summary>Every file shown, those kept in memory included.</summary>
        public List<DigitalArchive> DigitalArchiveList { get; private set; } = new List<DigitalArchive>();

        /// <summary>The files of the folder chosen (or found by a search).</summary>
        public ObservableCollection<DigitalArchive> DigitalArchivesPreview { get; private set; } = new ObservableCollection<DigitalArchive>();

        public DigitalArchiveDirectory SelectedDigitalArchiveDirectory
        {
            get { return _selectedFolder; }
            set
            {
                _selectedFolder = value;
                RaisePropertyChanged("SelectedDigitalArchiveDirectory");
                ShowFiles(DigitalArchiveList.Where(x => x.Path == value?.Path));
            }
        }

        public DigitalArchive DigitalArchive
        {
            get { return _digitalArchive; }
            set
            {
                _digitalArchive = value;
                if (value != null && value.Content == null)
                    _presenter.FillContent(ref value);
                RaisePropertyChanged("DigitalArchive");
            }
        }

        public bool Editable
        {
            get { return _editable; }
            set
            {
                _editable = value;
                RaisePropertyChanged("Editable");
            }
        }

        public bool ExistCameras => CamerasSettings.LoadCameras().Count > 0;

        public string PanelDescription { get; set; }

        public bool IsNewEntity { get; set; }

        /// <summary>The object is new: files can be added to it, and are kept until it is saved.</summary>
        public bool IsNewEntityEditable { get; set; }

        /// <summary>The object whose folder is shown (its key names the folder).</summary>
        public DigitalArchiveEntity CurrentEntity
        {
            get { return _currentEntity; }
            set
            {
                _currentEntity = value;
                List<DigitalArchive> kept = DigitalArchiveList.Where(x => x.InMemory).ToList();
                _entityFolder = string.IsNullOrEmpty(value?.KeyId) ? null : GetFolder(value.KeyId, value.Description, GetFolder(_entityType.Name, _entityType.Name, null));
                Folders = new ObservableCollection<DigitalArchiveDirectory>(_entityFolder == null ? new List<DigitalArchiveDirectory>() : FolderAndBelow(_entityFolder));
                DigitalArchiveList = _entityFolder == null ? new List<DigitalArchive>() : _presenter.GetListDigitalArchive(_entityType, UserId, GroupId, value.KeyId);
                kept.ForEach(x => x.Path = _entityFolder?.Path);
                DigitalArchiveList.AddRange(kept);
                RaisePropertyChanged("Folders");
                SelectedDigitalArchiveDirectory = _entityFolder;
            }
        }

        /// <summary>Set when the object is saved: the files kept in memory are written to its folder.</summary>
        public bool Saved
        {
            get { return _saved; }
            set
            {
                _saved = value;
                if (!value || _entityFolder == null)
                    return;
                foreach (DigitalArchive archive in DigitalArchiveList.Where(x => x.InMemory).ToList())
                    Store(archive, _entityFolder);
            }
        }

        private static int UserId => SystemSettings.CurrentUser?.Id ?? 0;

        private static int GroupId => SystemSettings.CurrentUser?.GroupId ?? 0;

        /// <summary>Reads the folders and files again.</summary>
        public void Init()
        {
            if (_embedded)
            {
                if (_currentEntity != null)
                    CurrentEntity = _currentEntity;
                return;
            }
            var all = _entityType == null ? _presenter.GetAllFilesAndFolders(UserId, GroupId) : _presenter.GetAllFilesAndFolders(_entityType, UserId, GroupId);
            Folders = new ObservableCollection<DigitalArchiveDirectory>(all.Item1);
            DigitalArchiveList = all.Item2;
            RaisePropertyChanged("Folders");
            SelectedDigitalArchiveDirectory = Folders.FirstOrDefault(x => x.Path == _selectedFolder?.Path) ?? Folders.FirstOrDefault();
        }

        public void SetDigitalArchive(DigitalArchive archive)
        {
            SelectedDigitalArchiveDirectory = Folders.FirstOrDefault(x => x.Path == archive?.Path) ?? _selectedFolder;
            DigitalArchive = archive;
        }

        /// <summary>A subfolder of the object's folder, made when missing, becomes the folder chosen.</summary>
        public void AddFolderToEntity(string name)
        {
            if (_entityFolder == null)
                return;
            DigitalArchiveDirectory folder = GetFolder(name, name, _entityFolder);
            if (!Folders.Contains(folder))
                Folders.Add(folder);
            SelectedDigitalArchiveDirectory = folder;
        }

        /// <param name="inFolder">The file goes into the folder chosen.</param>
        public bool CanAdd(bool inFolder = true)
        {
            return _editable && (!inFolder || _selectedFolder != null || (_embedded && IsNewEntityEditable));
        }

        public bool CanEdit()
        {
            return _editable && _selectedFolder != null && !_selectedFolder.SystemFolder && _selectedFolder != _entityFolder;
        }

        public void ForceEditSystemArchives(bool editable)
        {
            _systemArchivesEditable = editable;
        }

        /// <summary>
        /// A file read from disk into the folder chosen (or the object's subfolder named). Inside an
        /// object's screen it is kept in memory until the object is saved, unless <paramref name="store"/>.
        /// </summary>
        public void NewDigitalArchive(string filePath, string name, string description, string folderName = null, bool store = false)
        {
            if (folderName != null)
                AddFolderToEntity(folderName);
            AddFile(File.ReadAllBytes(filePath), name, description, store);
        }

        public void SavePhoto(Stream photo, string name, string description)
        {
            var content = new MemoryStream();
            photo.Position = 0;
            photo.CopyTo(content);
            AddFile(content.ToArray(), name, description, false);
        }

        private void AddFile(byte[] content, string name, string description, bool store)
        {
            DateTime now = DateTime.Now;
            var archive = new DigitalArchive
            {
                Guid = Guid.NewGuid(), Name = name, Extension = Path.GetExtension(name), Description = description ?? string.Empty, Content = content,
                Path = _selectedFolder?.Path, CreationDate = now, LastChange = now, LastUserChange = now, CreationUserId = UserId, InMemory = true
            };
            DigitalArchiveList.Add(archive);
            if (_selectedFolder != null && (store || !_embedded))
                Store(archive, _selectedFolder);
            SelectedDigitalArchiveDirectory = _selectedFolder;
            DigitalArchive = archive;
        }

        private void Store(DigitalArchive archive, DigitalArchiveDirectory folder)
        {
            archive.Path = archive.Path ?? folder.Path;
            if (_presenter.Save(archive, true))
                archive.InMemory = false;
        }

        /// <summary>The file moves to the folder chosen.</summary>
        public void UpdatePath(DigitalArchive archive)
        {
            if (_selectedFolder == null || archive.Path == _selectedFolder.Path || !CanChange(archive))
                return;
            archive.Path = _selectedFolder.Path;
            archive.LastChange = DateTime.Now;
            if (!archive.InMemory)
            {
                _presenter.FillContent(ref archive);
                _presenter.Save(archive, false);
            }
            SelectedDigitalArchiveDirectory = _selectedFolder;
        }

        private bool CanChange(DigitalArchive archive)
        {
            return _editable && (!archive.SystemArchive || _systemArchivesEditable);
        }

        /// <summary>The files whose name, description or tags hold the text.</summary>
        public void SearchDigitalArchive(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                SelectedDigitalArchiveDirectory = _selectedFolder;
            else
                ShowFiles(DigitalArchiveList.Where(x => (x.Name + " " + x.Description + " " + x.HashTag).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0));
        }

        private void ShowFiles(IEnumerable<DigitalArchive> files)
        {
            DigitalArchivesPreview = new ObservableCollection<DigitalArchive>(files);
            RaisePropertyChanged("DigitalArchivesPreview");
        }

        /// <summary>Opens the file chosen with the program the system has for its kind.</summary>
        public void PreviewDigitalArchive()
        {
            if (_digitalArchive?.Content == null)
                return;
            string file = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(_digitalArchive.Name) + "_" + _digitalArchive.Guid.ToString("N") + _digitalArchive.Extension);
            File.WriteAllBytes(file, _digitalArchive.Content);
            Process.Start(file);
        }

        public void AddNewFolder(DigitalArchiveDirectory folder)
        {
            DigitalArchiveDirectory parent = _selectedFolder ?? _entityFolder;
            if (_folderPresenter.VerifyIfExists(folder.Name, parent?.Id ?? 0, _entityType ?? parent?.Type))
                return;
            folder.IdParent = parent?.Id ?? 0;
            if (NewFolder(folder, parent))
            {
                Folders.Add(folder);
                SelectedDigitalArchiveDirectory = folder;
            }
        }

        private bool NewFolder(DigitalArchiveDirectory folder, DigitalArchiveDirectory parent)
        {
            folder.Id = _folderPresenter.GetNextFreeDigitalArchiveDirectory();
            folder.FolderIdentifier = folder.FolderIdentifier == Guid.Empty ? Guid.NewGuid() : folder.FolderIdentifier;
            folder.Path = (parent == null ? string.Empty : parent.Path + "/") + folder.FolderIdentifier;
            folder.Type = folder.Type ?? _entityType ?? parent?.Type;
            folder.CreationUserId = UserId;
            folder.Caption = folder.Caption ?? folder.Name;
            return _folderPresenter.Save(folder, true);
        }

        /// <summary>The folder of that name below the parent (at the top when none), made when missing.</summary>
        private DigitalArchiveDirectory GetFolder(string name, string caption, DigitalArchiveDirectory parent)
        {
            int idParent = parent?.Id ?? 0;
            DigitalArchiveDirectory folder = _folderPresenter.GetEntityListByType(_entityType, UserId, GroupId).FirstOrDefault(x => x.IdParent == idParent && x.Name == name);
            if (folder == null)
            {
                folder = new DigitalArchiveDirectory { Name = name, Caption = string.IsNullOrEmpty(caption) ? name : caption, IdParent = idParent };
                NewFolder(folder, parent);
            }
            return folder;
        }

        private List<DigitalArchiveDirectory> FolderAndBelow(DigitalArchiveDirectory folder)
        {
            return _folderPresenter.GetEntityListByType(_entityType, UserId, GroupId).Where(x => x.Path == folder.Path || x.Path.StartsWith(folder.Path + "/")).ToList();
        }

        public void EditFolder(DigitalArchiveDirectory folder)
        {
            if (_folderPresenter.UpdateNameAndCaption(folder))
                Init();
        }

        /// <summary>Only an empty folder goes.</summary>
        public void DeleteFolder()
        {
            if (!CanEdit() || DigitalArchiveList.Any(x => x.Path == _selectedFolder.Path) || Folders.Any(x => x.IdParent == _selectedFolder.Id))
                return;
            if (_folderPresenter.Delete(_selectedFolder))
            {
                Folders.Remove(_selectedFolder);
                SelectedDigitalArchiveDirectory = null;
            }
        }

        public void UpdateSelectedDigitalArchiveName(string name)
        {
            if (_digitalArchive == null || string.IsNullOrWhiteSpace(name) || !CanChange(_digitalArchive))
                return;
            _digitalArchive.Name = name;
            if (!_digitalArchive.InMemory)
                _presenter.UpdateDigitalArchiveName(_digitalArchive);
        }

        public void UpdateSelectedDigitalArchiveDescription(string description)
        {
            if (_digitalArchive == null || !CanChange(_digitalArchive))
                return;
            _digitalArchive.Description = description;
            if (!_digitalArchive.InMemory)
                _presenter.UpdateDigitalArchiveDescription(_digitalArchive);
        }

        public void UpdateSelectedDigitalArchiveHashTag(string hashTag)
        {
            if (_digitalArchive == null || !CanChange(_digitalArchive))
                return;
            _digitalArchive.HashTag = hashTag;
            if (!_digitalArchive.InMemory)
                _presenter.UpdateSelectedDigitalArchiveHashTag(_digitalArchive);
        }

        public void AddDigitalArchive(CommandParameter param)
        {
            AddFileRequest?.Invoke(this, EventArgs.Empty);
        }

        private void RemoveDigitalArchive(CommandParameter param)
        {
            var archive = _digitalArchive;
            if (archive == null || !CanChange(archive) || (!archive.InMemory && !_presenter.Delete(archive)))
                return;
            DigitalArchiveList.Remove(archive);
            DigitalArchive = null;
            SelectedDigitalArchiveDirectory = _selectedFolder;
        }

        /// <summary>The file chosen is written to the folder the user picks.</summary>
        private void ExtractDigitalArchive(CommandParameter param)
        {
            var archive = _digitalArchive;
            var request = new ExtractFileRequestEventArgs();
            if (archive?.Content == null || ExtractFileRequest == null)
                return;
            ExtractFileRequest(this, request);
            if (request.Handled)
                File.WriteAllBytes(Path.Combine(request.Path, archive.Name), archive.Content);
        }

        #region ViewModelBase

        public override DigitalArchive Model
        {
            get { return _digitalArchive; }
        }

        public override PresenterBase<DigitalArchive> Presenter
        {
            get { return _presenter; }
        }

        public override PresenterBase BasePresenter
        {
            get { return _presenter; }
        }

        public override object BaseModel
        {
            get { return _digitalArchive; }
        }

        public override Type ModelType
        {
            get { return typeof(DigitalArchive); }
        }

        public override string Title
        {
            get { return string.IsNullOrEmpty(PanelDescription) ? Language.Translate(38775) : PanelDescription; }
        }

        protected override bool CanExecute(CommandParameter param)
        {
            return _editable || param?.Action == "extract" || param?.Action == "preview";
        }

        public override MenuGroups Menu
        {
            get
            {
                if (_menu == null)
                {
                    _menu = new MenuGroups { Caption = Title };
                    var options = new MenuGroup("Options", Language.Translate(30326));
                    var files = new MenuGroup("DigitalArchiveGroup", Language.Translate(38775));
                    files.Items.Add(CreateMenuButton("add", Language.Translate(30426), "add", "16x16/new.png", "32x32/new.png", AddDigitalArchive));
                    files.Items.Add(CreateMenuButton("remove", Language.Translate(30428), "remove", "16x16/delete.png", "32x32/delete.png", RemoveDigitalArchive));
                    files.Items.Add(CreateMenuButton("preview", Language.Translate(37940), "preview", "16x16/archive.png", "32x32/archive.png", p => PreviewDigitalArchive()));
                    files.Items.Add(CreateMenuButton("extract", Language.Translate(36030), "extract", "16x16/export.png", "32x32/export.png", ExtractDigitalArchive));
                    options.Items.Add(files);
                    _menu.Items.Add(options);
                }
                return _menu;
            }
        }

        #endregion
    }
}
