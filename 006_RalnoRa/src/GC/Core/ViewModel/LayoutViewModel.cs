using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using RalnoRa.Data;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Printing;
using RalnoRa.Utils;
using RalnoRa.Utils.Printing;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The layouts screen (ribbon "Layout", 022 LayoutView): the shipped layouts and those stored in
    /// EntityLayouts, shown by path (the view's tree). A new layout is made for the path chosen,
    /// named in the view's dialog, from the path's shipped default, and designed; a stored layout is
    /// designed, renamed, made its path's default, tagged, deactivated or deleted (shipped layouts
    /// are read only). A layout goes to and comes from an .xdl file (its name, kind, path and
    /// content), to be carried to another installation.
    /// </summary>
    public class LayoutViewModel : ViewModelBase<Layout>
    {
        private readonly LayoutPresenter _presenter = new LayoutPresenter();
        private List<Layout> _layoutList;
        private Layout _layout;
        private MenuGroups _menu;

        public event EventHandler<NewPrintLayoutEventArgs> NewPrintLayoutRequest;
        public event EventHandler SelectedLayoutChanged;
        public event EventHandler<ImportExportRequestEventArgs> RequestImportExportFilename;

        /// <summary>What an .xdl file holds.</summary>
        private class LayoutFile
        {
            public string Name { get; set; }
            public LayoutProjectType ContentType { get; set; }
            public LayoutTypes LayoutType { get; set; }
            public string EntityType { get; set; }
            public string Path { get; set; }
            public string HashTag { get; set; }
            public byte[] Content { get; set; }
        }

        public LayoutViewModel()
        {
            ViewId = "LayoutView";
            LoadLayouts();
        }

        /// <summary>The tree's one column: the node's caption.</summary>
        public List<Column> ColumnList { get; } = new List<Column> { new Column { FieldName = "Caption" } };

        public List<Layout> LayoutList
        {
            get { return _layoutList; }
        }

        public List<Layout> LayoutsPreview { get; private set; } = new List<Layout>();

        /// <summary>The type and path of the tree node chosen: where a new or imported layout goes.</summary>
        public Type CurrentPathType { get; set; }

        public string CurrentPath { get; set; }

        public Layout Layout
        {
            get { return _layout; }
            set
            {
                _layout = value;
                RaisePropertyChanged("Layout");
                SelectedLayoutChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private void LoadLayouts()
        {
            _layoutList = LayoutProvider.BaseLayoutList.Concat(_presenter.GetEntityList()).ToList();
            RaisePropertyChanged("LayoutList");
        }

        /// <summary>The layouts of a tree node: its own and those of the nodes below it.</summary>
        public void SetLayoutsPreview(string key)
        {
            LayoutsPreview = _layoutList.Where(x => key == "AllLayouts" || x.VisualPath == key || (x.VisualPath ?? string.Empty).StartsWith(key + ".")).ToList();
            RaisePropertyChanged("LayoutsPreview");
        }

        /// <summary>The layouts whose name or tags hold the text.</summary>
        public List<Layout> SearchLayout(string text)
        {
            return _layoutList.Where(x => string.IsNullOrEmpty(text) || (x.Name + " " + x.HashTag).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
        }

        public void NewLayout(CommandParameter param)
        {
            if (CurrentPathType == null || string.IsNullOrEmpty(CurrentPath))
                return;
            var request = new NewPrintLayoutEventArgs { ProjectType = LayoutProjectType.List, LayoutType = LayoutTypes.ListAndLabel };
            NewPrintLayoutRequest?.Invoke(this, request);
            if (!request.Handled)
                return;
            var layout = new Layout
            {
                Guid = Guid.NewGuid(), Name = request.Name, ContentType = request.ProjectType, LayoutType = request.LayoutType,
                EntityType = CurrentPathType, Path = CurrentPath, CreationUser = SystemSettings.CurrentUser, CreationDate = DateTime.Now, LastChange = DateTime.Now,
                Content = _presenter.GetLayout(CurrentPathType, request.LayoutType)?.Clone().Content
            };
            if (layout.LayoutType == LayoutTypes.ListAndLabel && !PrintEngine.Design(layout))
                return;
            Store(layout, true);
        }

        public void EditLayout(CommandParameter param)
        {
            var layout = _layout;
            if (layout == null || layout.LayoutType != LayoutTypes.ListAndLabel || !_presenter.ValidateLayout(layout))
                return;
            if (PrintEngine.Design(layout))
            {
                layout.LastChange = DateTime.Now;
                Store(layout, false);
            }
        }

        public void DeleteLayout(CommandParameter param)
        {
            if (_layout == null || !_presenter.CanDelete(_layout))
                return;
            if (SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation
                && MessageDispatcher.Show(Language.Translate(39483), Language.Translate(39482), MessageButton.YesNo, MessageImage.Question) != MessageResult.Yes)
                return;
            _presenter.Delete(_layout);
            Layout = null;
            LoadLayouts();
        }

        private void Store(Layout layout, bool isNew)
        {
            _presenter.Save(layout, isNew);
            LoadLayouts();
            Layout = _layoutList.FirstOrDefault(x => x.Guid == layout.Guid);
        }

        private bool CanChangeSelected => _layout != null && !_layout.Internal;

        public void UpdateSelectedLayoutName(string name)
        {
            if (!CanChangeSelected || string.IsNullOrWhiteSpace(name))
                return;
            _layout.Name = name;
            _presenter.UpdateLayoutName(_layout);
        }

        /// <summary>The layout becomes its path's default: the path's other stored defaults stop being it.</summary>
        public void UpdateSelectedDefaultValue(bool? isDefault)
        {
            if (!CanChangeSelected)
                return;
            _layout.IsDefault = isDefault == true;
            var all = new ObservableCollection<Layout>(_layoutList);
            _presenter.SetDefaultvalue(_layout, ref all);
        }

        public void UpdateSelectedHashTag(string hashTag)
        {
            if (!CanChangeSelected)
                return;
            _layout.HashTag = hashTag;
            _presenter.SetHashTag(_layout);
        }

        public void UpdateSelectedInactive(bool? inactive)
        {
            if (!CanChangeSelected)
                return;
            _layout.Inactive = inactive == true;
            _presenter.SetInactive(_layout);
        }

        public void UpdateSelectedMultipleJobPrinting(bool? multipleJobPrinting)
        {
            if (!CanChangeSelected)
                return;
            _layout.MultipleJobPrinting = multipleJobPrinting == true;
            _presenter.SetMultipleJobPrinting(_layout);
        }

        /// <summary>A layout file stored as a new layout of its own path.</summary>
        public void ImportLayout(string filename)
        {
            var file = JsonConvert.DeserializeObject<LayoutFile>(File.ReadAllText(filename));
            var layout = new Layout
            {
                Guid = Guid.NewGuid(), Name = file.Name, ContentType = file.ContentType, LayoutType = file.LayoutType, EntityType = Type.GetType(file.EntityType),
                Path = file.Path, HashTag = file.HashTag, Content = file.Content == null ? null : new MemoryStream(file.Content),
                CreationUser = SystemSettings.CurrentUser, CreationDate = DateTime.Now, LastChange = DateTime.Now
            };
            Store(layout, true);
        }

        public void ImportLayout(CommandParameter param)
        {
            var request = new ImportExportRequestEventArgs { Operation = ImportExportOperation.Import, FileExtension = "xdl" };
            RequestImportExportFilename?.Invoke(this, request);
            if (request.Handled)
                ImportLayout(request.Filename);
        }

        public void ExportLayout(CommandParameter param)
        {
            var layout = _layout;
            if (layout == null)
                return;
            var request = new ImportExportRequestEventArgs { Operation = ImportExportOperation.Export, FileExtension = "xdl", Filename = layout.Name + ".xdl" };
            RequestImportExportFilename?.Invoke(this, request);
            if (!request.Handled)
                return;
            if (layout.Content == null)
                _presenter.FillContent(ref layout);
            var content = new MemoryStream();
            if (layout.Content != null)
            {
                layout.Content.Position = 0;
                layout.Content.CopyTo(content);
            }
            File.WriteAllText(request.Filename, JsonConvert.SerializeObject(new LayoutFile
            {
                Name = layout.Name, ContentType = layout.ContentType, LayoutType = layout.LayoutType, EntityType = layout.EntityType?.AssemblyQualifiedName,
                Path = layout.Path, HashTag = layout.HashTag, Content = content.ToArray()
            }));
        }

        #region ViewModelBase

        public override Layout Model
        {
            get { return _layout; }
        }

        public override PresenterBase<Layout> Presenter
        {
            get { return _presenter; }
        }

        public override PresenterBase BasePresenter
        {
            get { return _presenter; }
        }

        public override object BaseModel
        {
            get { return _layout; }
        }

        public override Type ModelType
        {
            get { return typeof(Layout); }
        }

        public override string Title
        {
            get { return Language.Translate(30093); }
        }

        public override void BaseSetModel(object model)
        {
            Layout = model as Layout;
        }

        protected override bool CanExecute(CommandParameter param)
        {
            return true;
        }

        public override MenuGroups Menu
        {
            get
            {
                if (_menu == null)
                {
                    _menu = new MenuGroups { Caption = Title };
                    var options = new MenuGroup("Options", Language.Translate(30326));
                    var edit = new MenuGroup("EditGroup", Language.Translate(30425));
                    edit.Items.Add(CreateMenuButton("new", Language.Translate(30426), "new", "16x16/new.png", "32x32/new.png", NewLayout));
                    edit.Items.Add(CreateMenuButton("edit", Language.Translate(30339), "edit", "16x16/edit.png", "32x32/edit.png", EditLayout));
                    edit.Items.Add(CreateMenuButton("delete", Language.Translate(30428), "delete", "16x16/delete.png", "32x32/delete.png", DeleteLayout));
                    edit.Items.Add(CreateMenuButton("import", Language.Translate(41347), "import", "16x16/import.png", "32x32/import.png", ImportLayout));
                    edit.Items.Add(CreateMenuButton("export", Language.Translate(36030), "export", "16x16/export.png", "32x32/export.png", ExportLayout));
                    options.Items.Add(edit);
                    _menu.Items.Add(options);
                }
                return _menu;
            }
        }

        #endregion
    }
}
