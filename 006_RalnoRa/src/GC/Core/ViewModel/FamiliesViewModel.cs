/*
 * Backs the editor for item groups (families). It keeps a flat list of every group, with a
 * synthetic entry of Id 0 placed first. It tracks the group picked in the tree (_selectedFamily)
 * apart from the record on the form (_itemGroup), which is loaded as a JSON copy so that edits
 * stay off the tree node until a save. SelectedFamilyId and SetFamilySelected load a group, turn
 * its stored terminal ids into IncludedTerminals and call SetModel. SaveEntity writes
 * IncludedTerminals back into ExtraConfigData before the presenter saves. The menu is built on
 * first read and adds extra-description, print, preview, layout-design, budget and import actions,
 * several of which are handed to the view through events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Entities.TaxFree;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.Printing;
using RalnoRa.License;
using RalnoRa.Utils;
using RalnoRa.Utils.Exceptions;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils.Printing;

namespace RalnoRa.GC.Core.ViewModel
{
    public class FamiliesViewModel : EntityViewModel<ItemGroupBE>
    {
        /// <summary>
        /// The record bound to the form. Selection fills it with a JSON copy of the stored group,
        /// and NewEntity or an unknown ItemGroupId fills it with a fresh ItemGroupBE. The ItemGroup
        /// setter stores whatever instance it is given.
        /// </summary>
        private ItemGroupBE _itemGroup;
        private MenuGroups _menu;
        private FamiliesPresenter _presenter = new FamiliesPresenter();
        private List<Layout> _layouts;
        public EventHandler<NewPrintLayoutEventArgs> NewPrintLayoutRequest;
        /// <summary>
        /// Every group from the presenter plus an entry with Id 0 at index 0. That entry acts as
        /// the top-level parent, so a new group saved while it is selected gets IdParent 0.
        /// </summary>
        private ObservableCollection<ItemGroupBE> _allFamilies;
        /// <summary>
        /// The node picked in the tree, which is an instance from _allFamilies and not a copy. It
        /// becomes the parent of a new group on save and the filter for the budget view.
        /// </summary>
        private ItemGroupBE _selectedFamily;
        private IEnumerable _entityList;
        private IEnumerable _visibleData;
        private Type _viewModelType;
        /// <summary>
        /// Set by NewEntity or by an ItemGroupId with no stored group, and cleared on selection or
        /// a successful save. It chooses the .new or .edit permission and the insert path in
        /// SaveEntity.
        /// </summary>
        private bool _isnew;
        private bool _isModel;
        /// <summary>
        /// Holds terminal ids as boxed values. FillItemGroupTerminals turns each one into its
        /// ToString form when saving.
        /// </summary>
        private List<object> _includedTerminals;
        public event EventHandler<EventArgs> ShowSwiftImportRequest;
        public event EventHandler ScrollToSelectedRequest;
        public event EventHandler ShowExtraDescriptionsRequest;

        public FamiliesViewModel()
        {
            // One action permission gates edit, new and delete alike. SaveEntity and DeleteEntity
            // check the finer FamiliesViewModel.new, .edit and .delete actions again when clicked.
            Permission.Edit = SystemSettings.CurrentUser.CheckActionPermission("Families");
            Permission.New = Permission.Edit;
            Permission.Delete = Permission.Edit;
            AllowMultipleInstances = true;
            this._viewModelType = typeof(ItemGroupBE);
            this._allFamilies = new ObservableCollection<ItemGroupBE>(_presenter.GetEntityList(false));
            // The Id 0 entry is built here and again in RebuildFamilyTree the same way, so both
            // lists start with the same root.
            _allFamilies.Insert(0, new ItemGroupBE() { Id = 0, Description = Language.Translate(30317) });
            this._includedTerminals = new List<object>();
            // CreatePrintLayoutMenu and CreatePrintLayoutDesignMenu add one sub-entry per layout
            // in _layouts, so the layouts must be loaded before CreateMenu runs.
            this._layouts = this.GetDefinedLayouts();
            if (Permission.Any)
            {
                IsBeingEdited = true;
            }

            // The casts take the base menu's first group as holding a MenuGroup whose first three
            // buttons are new, edit and delete, in that order. Only their icons are replaced. A
            // different base layout would make a cast or an index fail here.
            var itemsGroups = (MenuGroup)base.Menu.Items[0].Items[0];
            var menuNewItemGroup = (MenuButton)itemsGroups.Items[0];
            menuNewItemGroup.SmallIcon = Resources.ResourceManager.GetImage("16x16/item_group_add.png");
            menuNewItemGroup.Icon = Resources.ResourceManager.GetImage("32x32/item_group_add.png");
            var menuEditItemGroup = (MenuButton)itemsGroups.Items[1];
            menuEditItemGroup.SmallIcon = Resources.ResourceManager.GetImage("16x16/item_group_edit.png");
            menuEditItemGroup.Icon = Resources.ResourceManager.GetImage("32x32/item_group_edit.png");
            var menuDeleteItemGroup = (MenuButton)itemsGroups.Items[2];
            menuDeleteItemGroup.SmallIcon = Resources.ResourceManager.GetImage("16x16/item_group_delete.png");
            menuDeleteItemGroup.Icon = Resources.ResourceManager.GetImage("32x32/item_group_delete.png");

            // The extra-menu items are appended only after the icons are set, so indexes 0 to 2
            // above still reach the base buttons.
            base.Menu.Items[0].Items.AddRange(base.EntityListExtraMenu.Items);
        }

        /// <summary>
        /// When the object is finalized, drops the handlers held by NewPrintLayoutRequest,
        /// ShowSwiftImportRequest and ShowExtraDescriptionsRequest.
        /// </summary>
        ~FamiliesViewModel()
        {
            this.NewPrintLayoutRequest = null;
            this.ShowSwiftImportRequest = null;
            this.ShowExtraDescriptionsRequest = null;
        }

        /// <summary>
        /// Replaces the collection instance rather than editing it, so bindings pick up the change
        /// only through the AllFamilies notification. _selectedFamily still refers to an instance
        /// from the old collection until a group is selected again.
        /// </summary>
        public void RebuildFamilyTree()
        {
            this._allFamilies = new ObservableCollection<ItemGroupBE>(_presenter.GetEntityList(false));
            _allFamilies.Insert(0, new ItemGroupBE() { Id = 0, Description = Language.Translate(30317) });
            RaisePropertyChanged("AllFamilies");
        }

        public void LoadListData()
        {
            // Casts to PresenterBase to call the non-generic GetAll. EntityList supplies the data
            // and the runtime type for designing layouts.
            EntityList = ((PresenterBase)_presenter).GetAll(false);
        }

        private List<Layout> GetDefinedLayouts()
        {
            var layoutProvider = new LayoutProvider();
            // Reads the layouts stored under the listing path of ItemGroupBE. The flags are passed
            // to LayoutProvider as they stand.
            return layoutProvider.GetLayoutsForPath(ModelType.GetListingsLayoutPath(false), false, true, true, true, true);
        }

        /// <summary>
        /// The setter keeps the given instance as it is, without the JSON copy that selection
        /// makes, and leaves _isnew untouched. SetModel runs after the notifications.
        /// </summary>
        public ItemGroupBE ItemGroup
        {
            get { return this._itemGroup; }
            set
            {
                SetProperty(ref _itemGroup, value);
                RaisePropertyChanged("ItemGroupId");
                RaisePropertyChanged("TaxFreeClassification");

                SetModel(_itemGroup);
            }
        }

        /// <summary>
        /// An id that exists loads that group through SelectedFamilyId, and any other value starts
        /// a new record with that id. For example, entering 57 when no group 57 is stored gives a
        /// new ItemGroupBE with Id 57, every terminal included and _isnew true, and then OnCreate
        /// is raised.
        /// </summary>
        public int ItemGroupId
        {
            get { return this._itemGroup.Id; }
            set {
                // The store is queried here and again inside SelectedFamilyId for the same id.
                if (_presenter.GetItemGroupByid(value) != null)
                {
                    SelectedFamilyId(value);
                }
                else
                {
                    // Unlike NewEntity, this path does not ask CanCloseRecord first, and it calls
                    // NewExtraFieldsRegistries before SetModel instead of after.
                    this._itemGroup = new ItemGroupBE();
                    this._itemGroup.Id = value;
                    this.IncludedTerminals = GlobalVars.GlobalListTerminals.Select(x => (object)x.Id).ToList();
                    _isnew = true;
                    RaisePropertyChanged("ItemGroup");
                    RaisePropertyChanged("ItemGroupId");
                    RaisePropertyChanged("TaxFreeClassification");
                    RaisePropertyChanged("IsNew");
                    NewExtraFieldsRegistries();
                    SetModel(_itemGroup);
                
                    OnCreate(_itemGroup);
                }
            }
        }

        /// <summary>
        /// Reads and writes straight through to _itemGroup. It raises no notification of its own;
        /// the ItemGroup and ItemGroupId paths raise it.
        /// </summary>
        public TaxFreeClassification TaxFreeClassification
        {
            get { return this._itemGroup.TaxFreeClassification; }
            set {
                this._itemGroup.TaxFreeClassification = value;
            }
        }

        /// <summary>
        /// Loads the group already set in _selectedFamily, with no store lookup. The JSON round
        /// trip copies its serialized properties, so form edits do not reach the tree node until a
        /// save replaces it.
        /// </summary>
        public void SetFamilySelected()
        {
            // Editing is switched off first. CheckModelEdition then runs only when the user has
            // some permission and decides the edit state for this id.
            IsBeingEdited = false;
            _isnew = false;
            this._itemGroup = JsonConvert.DeserializeObject<ItemGroupBE>(JsonConvert.SerializeObject(_selectedFamily));

            if (Permission.Any)
            {
                CheckModelEdition(this._itemGroup.Id);
            }

            // Terminal ids are stored as strings. When the list exists they are parsed to int and
            // boxed, so ["3","7"] becomes [3, 7]. With no ExtraConfigData or no list, every
            // terminal in GlobalListTerminals is included. int.Parse throws on an entry that is
            // not numeric.
            if (this._itemGroup.ExtraConfigData != null
                && this._itemGroup.ExtraConfigData.TerminalIdList != null
                && this._itemGroup.ExtraConfigData.TerminalIdList.Count >= 0)
            {
                List<int> terminalIdList = this._itemGroup.ExtraConfigData.TerminalIdList.Select(int.Parse).ToList();
                this.IncludedTerminals = terminalIdList.Select(x => (object)x).ToList();
            }
            else
            {
                this.IncludedTerminals = GlobalVars.GlobalListTerminals.Select(x => (object)x.Id).ToList();
            }
        
            // The notifications follow the assignment of _itemGroup and IncludedTerminals, so the
            // bound fields read the new record.
            RaisePropertyChanged("ItemGroup");
            RaisePropertyChanged("ItemGroupId");
            RaisePropertyChanged("TaxFreeClassification");
            RaisePropertyChanged("IsNew");

            SetModel(_itemGroup);
        }

        /// <summary>
        /// Unlike SetFamilySelected, this fetches the group from the presenter by id, moves
        /// _selectedFamily to the matching tree entry and asks the view to scroll to it. For an
        /// unknown id only the edit state and _isnew change.
        /// </summary>
        public void SelectedFamilyId(int id)
        {
            IsBeingEdited = false;
            
            if (Permission.Any)
            {
                CheckModelEdition(id);
            }

            _isnew = false;
            var itemGroup = this._presenter.GetItemGroupByid(id);

            if (itemGroup != null)
            {
                // This is null when the store has the id but the list loaded earlier does not. The
                // record is still loaded.
                this._selectedFamily = _allFamilies.FirstOrDefault(x => x.Id == id);

                this._itemGroup = JsonConvert.DeserializeObject<ItemGroupBE>(JsonConvert.SerializeObject(itemGroup));

                if (this._itemGroup.ExtraConfigData != null
                    && this._itemGroup.ExtraConfigData.TerminalIdList != null
                    && this._itemGroup.ExtraConfigData.TerminalIdList.Count >= 0)
                {
                    List<int> terminalIdList = this._itemGroup.ExtraConfigData.TerminalIdList.Select(int.Parse).ToList();
                    this.IncludedTerminals = terminalIdList.Select(x => (object)x).ToList();
                }
            
                else
                {
                    this.IncludedTerminals = GlobalVars.GlobalListTerminals.Select(x => (object)x.Id).ToList();
                }

                RaisePropertyChanged("ItemGroup");
                RaisePropertyChanged("ItemGroupId");
                RaisePropertyChanged("TaxFreeClassification");
                RaisePropertyChanged("IsNew");
                RaisePropertyChanged("SelectedFamily");

                SetModel(_itemGroup);

                // Raised with null event args, once the record and selection are set.
                ScrollToSelectedRequest?.Invoke(this, null);
            }
        }

        public ObservableCollection<ItemGroupBE> AllFamilies { get { return _allFamilies; } }

        /// <summary>
        /// Setting it raises no notification. The methods that change the selection raise
        /// SelectedFamily themselves.
        /// </summary>
        public ItemGroupBE SelectedFamily
        {   
            get { return _selectedFamily; }
            set { _selectedFamily = value; }
        }

        /// <summary>
        /// Set by LoadListData. New and edited layouts take their EntityType from the runtime type
        /// of this value.
        /// </summary>
        public IEnumerable EntityList {
            get { return this._entityList; }
            set { this._entityList = value; }
        }

        /// <summary>
        /// Overwritten with GlobalListItemGroups by PrintLayout and PreviewLayout just before
        /// printing.
        /// </summary>
        public IEnumerable VisibleData {
            get { return this._visibleData; }
            set { this._visibleData = value; }
        }

        /// <summary>
        /// NewPrintLayoutDesign replaces this list after storing a layout, and the menu is then
        /// rebuilt from it.
        /// </summary>
        public List<Layout> Layouts { get { return _layouts; } }

        /// <summary>
        /// Built on first read. NewPrintLayoutDesign calls CreateMenu again and raises Menu so the
        /// new layout appears.
        /// </summary>
        public override MenuGroups Menu
        {
            get
            {
                if(_menu == null)
                {
                    CreateMenu();
                }

                return _menu;
            }
        }

        /// <summary>
        /// Adds four groups to the first base group in order: others (extra descriptions), print
        /// (preview, print, design), budget and import. The actions "itemGroupExtraDescription" and
        /// "showBudget" given here are the ones CanExecute switches on.
        /// </summary>
        private void CreateMenu()
        {
            _menu = base.Menu;
            MenuGroup itemGroupsGroup = _menu.Items[0];

            MenuGroup othersGroup = new MenuGroup("ItemGroupsOthersGroup", Language.Translate(32351));
            othersGroup.Items.Add(CreateMenuButton("itemGroupExtraDescription", Language.Translate(40690), "itemGroupExtraDescription", "16x16/item_group_info.png", "32x32/item_group_info.png", ShowItemGroupExtraDescriptionConfig));

            itemGroupsGroup.Items.Add(othersGroup);

            MenuGroup printGroup = new MenuGroup("PrintGroup", Language.Translate(30334));
            // The preview button passes true, so its caption also gets the PreviewLayout shortcut
            // and its sub-entries call PreviewLayout.
            printGroup.Items.Add(CreatePrintLayoutMenu("layoutPreview", Language.Translate(30345), true));
            printGroup.Items.Add(CreatePrintLayoutMenu("layoutPrint", Language.Translate(30344), false));
            printGroup.Items.Add(CreatePrintLayoutDesignMenu("layoutDesign", Language.Translate(30343)));
            itemGroupsGroup.Items.Add(printGroup);

            MenuGroup budgetsGroup = new MenuGroup("Budget", Language.Translate(37691));
            budgetsGroup.Items.Add(CreateMenuButton("FamiliesBudget", Language.Translate(37691) + " " + Language.Translate(4138),
                                                "showBudget",
                                                "16x16/report_graph.png",
                                                "32x32/report_graph.png",
                                                ShowBudgetView));
            itemGroupsGroup.Items.Add(budgetsGroup);


            MenuGroup importGroup = new MenuGroup("Import", Language.Translate(40707));
            importGroup.Items.Add(CreateMenuButton("swiftImport", Language.Translate(40706),
                                                    new CommandParameter("swiftImport"),
                                                    "16x16/export_to_xls.png",
                                                    "32x32/export_to_xls.png",
                                                    OpenSwiftImport));
            itemGroupsGroup.Items.Add(importGroup);
        }

        /// <summary>
        /// Extra descriptions need a group with an Id above 0. The Id 0 root gets a warning
        /// instead. The view does the work when ShowExtraDescriptionsRequest is raised. CanExecute
        /// also disables this button while the record is new.
        /// </summary>
        private void ShowItemGroupExtraDescriptionConfig(CommandParameter obj)
        {
            if (_itemGroup != null && _itemGroup.Id > 0)
            {
                ShowExtraDescriptionsRequest?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning,
                    Language.Translate(32284),
                    Language.Translate(40705));
            }
        }

        /// <summary>
        /// Sends the re-parenting straight to the presenter. _allFamilies and the selection are not
        /// touched here; RebuildFamilyTree reloads the list.
        /// </summary>
        public void UpdateIdFamily(int sourceId,int parentId)
        {
            _presenter.UpdateIdParent(sourceId, parentId);
        }

        /// <summary>
        /// The split button's own command is registered for this view. When clicked, it only warns
        /// if design permission is missing. Each sub-entry carries a layout Guid string as its
        /// action, which EditLayoutDesign reads back.
        /// </summary>
        private SplitMenuButton CreatePrintLayoutDesignMenu(string key, string caption)
        {
            SplitMenuButton menu = new SplitMenuButton(key, caption);
            menu.CommandID = key;
            menu.SmallIcon = Resources.ResourceManager.GetImage("16x16/report-design.png");
            menu.Icon = Resources.ResourceManager.GetImage("32x32/report-design.png");
            menu.CommandParameter = new CommandParameter(key, "PrintGroup");

            CommandBroker.RegisterViewCommand(this.ViewId, new DelegateCommand<CommandParameter>(key, DesignLayoutDummy, CanPrintLayoutDesign));

            int index = 0;
            // Internal layouts are left out, and the index counts only listed ones, so keys have
            // no gaps. For example, layouts [A internal, B, C] give layout0 = B and layout1 = C.
            foreach (Layout printLayout in this._layouts)
            {
                if (!printLayout.Internal)
                {
                    menu.Items.Add(CreateMenuButton("layout" + index, printLayout.Name, printLayout.Guid.ToString(), "", "", EditLayoutDesign));
                    index++;
                }
            }

            // The last entry opens NewPrintLayoutDesign to create a layout from scratch.
            menu.Items.Add(CreateMenuButton("newLayout", "<" + Language.Translate(30356) + ">", new CommandParameter("newLayout", "PrintGroup"), "", "", NewPrintLayoutDesign));
            return menu;
        }

        /// <summary>
        /// The key is built from the model type name, for example "ItemGroupBE.layoutDesign".
        /// </summary>
        private bool CanPrintLayoutDesign(CommandParameter arg)
        {
            return SystemSettings.CurrentUser.CheckActionPermission(this._viewModelType.Name + ".layoutDesign");
        }

        /// <summary>
        /// Unlike the design menu, this lists internal layouts too. Keys are prefixed PreviewLayout
        /// or PrintLayout by mode, and each action is the layout's Guid string.
        /// </summary>
        private SplitMenuButton CreatePrintLayoutMenu(string key, string caption, bool preview)
        {
            SplitMenuButton menu;

            if (preview)
            {
                menu = new SplitMenuButton(key, caption + Utils.Utils.GetCommandShortcutCaption(WindowTypes.None, "PreviewLayout"));
            }
            else
            {
                menu = new SplitMenuButton(key, caption);
            }

            menu.CommandID = key;
            if (preview)
            {
                menu.SmallIcon = Resources.ResourceManager.GetImage("16x16/print_preview.png");
                menu.Icon = Resources.ResourceManager.GetImage("32x32/print_preview.png");
            }
            else
            {
                menu.SmallIcon = Resources.ResourceManager.GetImage("16x16/print.png");
                menu.Icon = Resources.ResourceManager.GetImage("32x32/print.png");
            }

            menu.CommandParameter = new CommandParameter(key, "PrintGroup");

            // CanExecuteOption disables the whole split button, sub-entries included as far as the
            // host follows it, when there are no layouts or no print permission.
            CommandBroker.RegisterViewCommand(this.ViewId, new DelegateCommand<CommandParameter>(key, PrintLayoutDummy, CanExecuteOption));

            int index = 0;
            foreach(Layout printLayout in this._layouts)
            {
                if (preview)
                {
                    menu.Items.Add(CreateMenuButton("PreviewLayout" + index, printLayout.Name, printLayout.Guid.ToString(), "", "", PreviewLayout));
                }
                else
                {
                    menu.Items.Add(CreateMenuButton("PrintLayout" + index, printLayout.Name, printLayout.Guid.ToString(), "", "", PrintLayout));
                }

                index++;
            }
            return menu;
        }

        /// <summary>
        /// Import is blocked with a warning when SolroMex reports its protection as expired.
        /// Otherwise the view handles it through ShowSwiftImportRequest.
        /// </summary>
        private void OpenSwiftImport(CommandParameter parameter)
        {
            if (SolroMex.IsActiveProtectionExpired)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32290),
                                                SolroMex.GetActiveProtectionRestrictionMessage(null));
                return;
            }
            ShowSwiftImportRequest?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Both rules must pass: at least one layout, and the layoutPrint action for ItemGroupBE.
        /// </summary>
        private bool CanExecuteOption(CommandParameter arg)
        {
            if(this._layouts.Count <= 0)
            {
                return false;
            }

            if (!SystemSettings.CurrentUser.CheckActionPermission(this._viewModelType.Name + ".layoutPrint"))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The view supplies the name and project type through NewPrintLayoutRequest and sets
        /// Handled. With no subscriber, or if the request is not handled, nothing happens. The
        /// layout is stored only when the designer reports success; then the layouts are reread and
        /// the menu is rebuilt and announced.
        /// </summary>
        private void NewPrintLayoutDesign(CommandParameter param)
        {
            if (SystemSettings.CurrentUser.CheckActionPermission(this.ModelType.Name + ".layoutDesign"))
            {
                if (NewPrintLayoutRequest != null)
                {
                    Layout layout = new Layout();
                    NewPrintLayoutEventArgs args = new NewPrintLayoutEventArgs();
                    NewPrintLayoutRequest(this, args);
                    if (args.Handled)
                    {
                        layout.Name = args.Name;
                        layout.ContentType = args.ProjectType;
                        layout.Guid = Guid.NewGuid();
                        // Needs EntityList to be set, normally by LoadListData, since its runtime
                        // type becomes the layout's EntityType and GetType on null throws.
                        layout.EntityType = _entityList.GetType();
                        layout.Path = ModelType.GetListingsLayoutPath(false);
                        // The designer gets the current EntityList as sample data. Creation user
                        // and dates are filled in only after it returns success.
                        bool success = PrintEngine.Design(layout, _entityList);
                        if (success)
                        {
                            layout.CreationUser = SystemSettings.CurrentUser;
                            layout.CreationDate = DateTime.Now;
                            layout.LastChange = DateTime.Now;
                            LayoutProvider layoutProvider = new LayoutProvider();
                            layoutProvider.Insert(layout);
                            this._layouts = this.GetDefinedLayouts();
                            CreateMenu();
                            RaisePropertyChanged("Menu");
                        }
                    }
                }
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(40697), Language.Translate(40698));
            }
        }

        /// <summary>
        /// param.Action holds the Guid string set when the menu was built. A layout with no
        /// EntityType gets the current list type before the designer opens. On success only
        /// LastChange is stamped before Update.
        /// </summary>
        private void EditLayoutDesign(CommandParameter param)
        {
            LayoutProvider layoutProvider = new LayoutProvider();
            Layout layout = layoutProvider.Select(new Guid(param.Action));
            if (layout.EntityType == null)
            {
                layout.EntityType = this._entityList.GetType();
            }
            bool success = PrintEngine.Design(layout, _entityList);
            if (success)
            {
                layout.LastChange = DateTime.Now;
                layoutProvider.Update(layout);
            }
        }

        /// <summary>
        /// Prints GlobalListItemGroups, not EntityList, and keeps it in VisibleData. EntityList
        /// only supplies a type when the layout has none. Print errors are caught and shown as a
        /// warning with the exception message.
        /// </summary>
        private void PrintLayout(CommandParameter param)
        {
            LayoutProvider layoutProvider = new LayoutProvider();
            Layout layout = layoutProvider.Select(new Guid(param.Action));

            if (layout.EntityType == null)
            {
                layout.EntityType = this._entityList.GetType();
            }

            // The data printed is the global group list at the moment of the click, whatever the
            // tree or EntityList currently shows.
            _visibleData = GlobalVars.GlobalListItemGroups;

            try
            {
                PrintEngine.Print(_visibleData, layout, new PrintingSetting() { PrintMode = PrintingMode.Direct });
            }
            catch (Exception ex)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(30393), ex.Message);
            }
        }

        /// <summary>
        /// Same steps as PrintLayout, but in Preview mode, so the output opens in a preview.
        /// </summary>
        private void PreviewLayout(CommandParameter param)
        {
            LayoutProvider layoutProvider = new LayoutProvider();
            Layout layout = layoutProvider.Select(new Guid(param.Action));

            if (layout.EntityType == null)
            {
                layout.EntityType = this._entityList.GetType();
            }

            _visibleData = GlobalVars.GlobalListItemGroups;

            try
            {
                PrintEngine.Print(_visibleData, layout, new PrintingSetting() { PrintMode = PrintingMode.Preview });
            }
            catch (Exception ex)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(30393), ex.Message);
            }
        }

        /// <summary>
        /// Builds an empty List&lt;ItemGroupBE&gt; through reflection, typed from ModelType.
        /// </summary>
        public IList GetNewListInstance()
        {
            Type type = this.ModelType;
            return (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(type));
        }

        /// <summary>
        /// Runs when the print or preview split button itself is clicked rather than a sub-entry.
        /// It checks permission before the layout count and shows the matching warning; when both
        /// pass it does nothing.
        /// </summary>
        private void PrintLayoutDummy(CommandParameter param)
        {
            if (!SystemSettings.CurrentUser.CheckActionPermission(this.ModelType.Name + ".layoutPrint"))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(40700), Language.Translate(40702));
                return;
            }

            if (this._layouts.Count == 0)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(40700), Language.Translate(40701));
                return;
            }
        }

        /// <summary>
        /// Runs for a click on the design split button itself, and only warns when design
        /// permission is missing.
        /// </summary>
        private void DesignLayoutDummy(CommandParameter param)
        {
            if (!SystemSettings.CurrentUser.CheckActionPermission(this.ModelType.Name + ".layoutDesign"))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(40697), Language.Translate(40699));
                return;
            }
        }

        /// <summary>
        /// Opens the view registered for BudgetViewModel, filtered to the selected group unless
        /// nothing or the Id 0 root is selected. A new view is created when both the model and the
        /// user's preference allow multiple views, or when no view with that ViewId exists;
        /// otherwise the existing one is shown.
        /// </summary>
        private void ShowBudgetView(CommandParameter parameter)
        {
            try
            {
                ViewFactory viewer = Services.ViewFactoryService.GetService(typeof(BudgetViewModel));

                if (viewer != null)
                {
                    FamiliesBudgetViewModel model;

                    // Id 0 is the synthetic root, so it is treated like no selection and gives an
                    // unfiltered budget model.
                    if (_selectedFamily != null && _selectedFamily.Id != 0)
                        model = new FamiliesBudgetViewModel(_selectedFamily.Id);
                    else
                        model = new FamiliesBudgetViewModel();

                    if ((model.AllowMultipleInstances && SystemSettings.CurrentUser.Preferences.AllowMultipleViews) ||
                       !viewer.ViewManager.ViewExists(model.ViewId))
                        viewer.CreateOrAppendView(model).Show();
                    else
                        viewer.ViewManager.ShowView(model.ViewId, null);
                }
            }
            catch (Exception e)
            {
                // When an inner exception is present it is the one logged and shown. An
                // XDGeneralException with both a help link and an action command gets a message
                // that offers them; any other gets a plain warning with its text.
                if (e.InnerException != null)
                {
                    Log.Write(e.InnerException);

                    if (e.InnerException is RalnoRa.Utils.Exceptions.XDGeneralException)
                    {
                        RalnoRa.Utils.Exceptions.XDGeneralException exEvolutionTransact = e.InnerException as RalnoRa.Utils.Exceptions.XDGeneralException;

                        if (!string.IsNullOrEmpty(exEvolutionTransact.HelpLink) && exEvolutionTransact.ActionCommand != null)
                        {
                            MessageDispatcher.ViewMessage(Language.Translate(32284),
                                           exEvolutionTransact.Message,
                                           exEvolutionTransact.HelpLink,
                                           exEvolutionTransact.ActionCommand,
                                           ViewMessageImage.Warning
                                       );
                        }
                        else
                        {
                            MessageDispatcher.ViewMessage(ViewMessageImage.Warning,
                                            Language.Translate(32284),
                                            Language.Translate(32758) + ":\n" + exEvolutionTransact.Message);
                        }
                    }
                    else
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning,
                                            Language.Translate(32284),
                                            Language.Translate(32758) + ":\n" + e.InnerException.Message);
                    }
                }
                else
                {
                    Log.Write(e);
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning,
                                    Language.Translate(32284),
                                    Language.Translate(32758) + ":\n" + e.Message);
                }
            }
        }

        /// <summary>
        /// Steps in order: new or edit permission, CanSaveFamily, confirmation for edits, the
        /// 30-character limit, then validation and the presenter save. Each failing step shows a
        /// message and returns, leaving _isnew and _allFamilies as they were.
        /// </summary>
        public override void SaveEntity(CommandParameter param)
        {
            try
            {
                //check permisos
                if (_isnew)
                {
                    if (!SystemSettings.CurrentUser.CheckActionPermission(typeof(FamiliesViewModel).Name + ".new"))
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning,
                                                        Language.Translate(32302),
                                                        Language.Translate(32417));
                        return;
                    }
                }
                else
                {
                    if (!SystemSettings.CurrentUser.CheckActionPermission(typeof(FamiliesViewModel).Name + ".edit"))
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning,
                                                        Language.Translate(32302),
                                                        Language.Translate(32417));
                        return;
                    }
                }

                if (!CanSaveFamily())
                {
                    return;
                }

                //preguntar si quiere grabar
                MessageResult result = MessageResult.Yes;
                string extraAction = string.Empty;

                try
                {
                    // Reading ExtraData is wrapped so that any failure leaves extraAction empty.
                    // The value "onClose" marks a save made while closing.
                    if (param != null && param.ExtraData != null)
                    {
                        extraAction = (param.ExtraData).ToString();
                    }
                }
                catch { }

                // New records never ask. Edits ask only when the user's preference is on and the
                // save did not come from closing.
                if (!_isnew && SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation && extraAction != "onClose")
                {
                    result = MessageDispatcher.Show(
                        Language.Translate(32465),
                        Language.Translate(32466),
                        MessageButton.YesNo,
                        MessageImage.Question);
                }

                if (extraAction == "onClose")
                {
                    result = MessageResult.Yes;
                }


                // Goes ahead for new records, for a Yes answer, or when confirmation is off. For
                // example, an edit with the preference on and a No answer saves nothing and shows
                // no further message.
                if (_isnew || result == MessageResult.Yes || !SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
                {

                    // Descriptions longer than 30 characters are refused before validation; 31
                    // characters gives the warning and returns. CanSaveFamily has already refused
                    // an empty Description.
                    if (_itemGroup.Description.Length > 30)
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning,
                        Language.Translate(32296), Language.Translate(40703));

                        return;
                    }
                    if (_isnew)
                    {
                        // A new group needs a selected tree node, whose Id becomes its IdParent.
                        if (_selectedFamily != null)
                        {
                            var response = this.Validate(param);

                            if (response.Success)
                            {

                                _itemGroup.IdParent = _selectedFamily.Id;
                                // Terminals are copied into ExtraConfigData before the empty check
                                // and the save. An empty list only shows a notice, and the save
                                // still goes ahead.
                                FillItemGroupTerminals();
                                if(_itemGroup.ExtraConfigData.TerminalIdList.Count == 0)//Si no hay terminales al guardar mostrara el siguiente mensaje.
                                {
                                    MessageDispatcher.Show(Language.Translate(46123), Language.Translate(32296), MessageButton.Ok);
                                }

                                if (_presenter.Save(_itemGroup, _isnew))
                                {
                                    MessageDispatcher.ViewMessage(Language.Translate(32296), Language.Translate(32467) + " \"" + _itemGroup.Description + "\" " + Language.Translate(32468));
                                    SetModel(_itemGroup);
                                    _isnew = false;
                                    // The saved instance itself is added to the list and selected,
                                    // so the tree node and the form record are now the same
                                    // object.
                                    _allFamilies.Add(_itemGroup);
                                    _selectedFamily = _itemGroup;
                                    OnEntitySaved(_itemGroup);
                                    RaisePropertyChanged("AllFamilies");
                                    RaisePropertyChanged("SelectedFamily");
                                }
                                else
                                {
                                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning,
                                        Language.Translate(32296),
                                        Language.Translate(32469));
                                }
                            }
                            else
                            {
                                OnResponseUnsuccess(response);
                            }
                        }
                        else
                        {
                            MessageDispatcher.ViewMessage(ViewMessageImage.Warning,
                                                            Language.Translate(32296),
                                                            Language.Translate(30421));
                        }
                    }
                    else
                    {
                        // Validation runs first, but its result is checked only after the
                        // terminals are filled and the empty-terminal notice is shown. That notice
                        // can therefore appear even when validation then fails.
                        var response = this.Validate(param);
                        FillItemGroupTerminals();
                        if (_itemGroup.ExtraConfigData.TerminalIdList.Count == 0)//Si no hay terminales al guardar mostrara el siguiente mensaje.
                        {
                            MessageDispatcher.Show(Language.Translate(46123), Language.Translate(32296), MessageButton.Ok);
                        }

                        if (response.Success && this._presenter.Save(_itemGroup, _isnew))
                        {
                            OnResponseSuccess();
                            // The list entry with the same Id is replaced by the edited instance.
                            // If there is none, the list is left as it is.
                            var index = _allFamilies.IndexOf(_allFamilies.FirstOrDefault(x => x.Id == _itemGroup.Id));
                            if (index > -1) { _allFamilies[index] = _itemGroup; }
                            RaisePropertyChanged("AllFamilies");
                            RaisePropertyChanged("SelectedFamily");
                            MessageDispatcher.ViewMessage(Language.Translate(32296), Language.Translate(32467) + " \"" + _itemGroup.Description + "\" " + Language.Translate(32470));
                            SetModel(_itemGroup);
                            _isnew = false;
                            OnEntitySaved(_itemGroup);
                        }
                        else
                        {
                            OnResponseUnsuccess(response);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Goes ahead only if CanCloseRecord allows leaving the current record. The id is the
        /// presenter's next free id, every terminal is included by default, and SetModel runs
        /// before NewExtraFieldsRegistries here. The selected tree node is kept and becomes the
        /// parent on save.
        /// </summary>
        public override void NewEntity(CommandParameter param)
        {
            if (this.CanCloseRecord())
            {
                try
                {
                    _itemGroup = new ItemGroupBE();
                    _itemGroup.Id = this._presenter.GetNextFreeItemGroupId();
                    this.IncludedTerminals = GlobalVars.GlobalListTerminals.Select(x => (object)x.Id).ToList();

                    _isnew = true;
                    RaisePropertyChanged("ItemGroup");
                    RaisePropertyChanged("ItemGroupId");
                    RaisePropertyChanged("TaxFreeClassification");
                    RaisePropertyChanged("IsNew");

                    SetModel(_itemGroup);
                    NewExtraFieldsRegistries();
                    OnCreate(_itemGroup);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Checks run in order: delete permission, a stored record, no child groups, then
        /// CanDeleteFamily with messages. For example, deleting group 5 while group 9 has IdParent
        /// 5 stops with a warning.
        /// </summary>
        public override void DeleteEntity(CommandParameter param)
        {
            try
            {
                //check permisos
                if (!SystemSettings.CurrentUser.CheckActionPermission(typeof(FamiliesViewModel).Name + ".delete"))
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning,
                                                    Language.Translate(32302),
                                                    Language.Translate(32417));
                    return;
                }

                if (_itemGroup != null && !_isnew)
                {
                    // Children are looked up by IdParent in the in-memory list only.
                    if (_allFamilies.FirstOrDefault(x => x.IdParent == _itemGroup.Id) != null)
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning,
                            Language.Translate(40700),
                            Language.Translate(32472));
                        return;
                    }

                    // With messages on, this also refuses a group that any item in
                    // GlobalListItemBE uses.
                    if (!CanDeleteFamily())
                    {
                        return;
                    }

                    // After a successful delete, the extra fields, the tree entry and the budgets
                    // stored under both "ItemsGroups" and "UserFamilies" are removed, and a
                    // selection on the deleted family moves to its parent. A new family is then
                    // started, so the form never shows the deleted record.
                    if (_itemGroup != null && _presenter.Delete(_itemGroup))
                    {
                        DeleteExtraFieldsRegistries();
                        var index = _allFamilies.IndexOf(_allFamilies.FirstOrDefault(x => x.Id == _itemGroup.Id));
                        if (index > -1) { _allFamilies.RemoveAt(index); }
                        if (_selectedFamily != null && _selectedFamily.Id == _itemGroup.Id) { _selectedFamily = _allFamilies.FirstOrDefault(x => x.Id == _itemGroup.IdParent); }
                        var budgetPresenter = new FamiliesBudgetPresenter();
                        budgetPresenter.DeleteByDescriptionEntityId(_itemGroup.Id, "ItemsGroups");
                        budgetPresenter.DeleteByDescriptionEntityId(_itemGroup.Id, "UserFamilies");
                        RaisePropertyChanged("AllFamilies");
                        RaisePropertyChanged("SelectedFamily");
                        CommandParameter nParam = new CommandParameter("new");
                        this.NewEntity(nParam);
                    }
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        public override ItemGroupBE Model
        {
            get { return this._itemGroup; }
        }

        public override PresenterBase<ItemGroupBE> Presenter
        {
            get { return this._presenter; }
        }

        public override Type ModelType
        {
            get { return typeof(ItemGroupBE); }
        }

        public override string Title
        {
            get { return Language.Translate(30423); }
        }

        /// <summary>
        /// A null parameter or an unlisted action is enabled. The checks run with showMessage
        /// false, since they set button state and must not pop up messages.
        /// itemGroupExtraDescription is enabled only for a record with an Id above 0 that is not
        /// new; otherwise it breaks out to false.
        /// </summary>
        protected override bool CanExecute(CommandParameter param)
        {
            if (param == null)
            {
                return true;
            }

            switch (param.Action)
            {
                case "delete":
                    return this.CanDeleteFamily(false);

                case "save":
                    return this.CanSaveFamily(false);

                case "showBudget":
                    return this.CanshowBudget(false);

                // The Id check comes first, so a null _itemGroup or the root falls through to the
                // final false.
                case "itemGroupExtraDescription":
                    if (_itemGroup != null && _itemGroup.Id > 0)
                    { 
                        return !_isnew;
                    }
                    break;

                default:
                    return true;

            }

            return false;
        }

        /// <summary>
        /// The budget view needs a selected node other than the Id 0 root.
        /// </summary>
        private bool CanshowBudget(bool showMessage = true)
        {
            string message = "";
            if (_selectedFamily == null || _selectedFamily.Id == 0)
                message = message + Language.Translate(32473) + "\n";

            if (message != "")
            {
                if (showMessage)
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning,
                                                    Language.Translate(32301),
                                                    message);

                return false;
            }
            return true;
        }

        /// <summary>
        /// Collects every reason into one message rather than stopping at the first.
        /// </summary>
        private bool CanDeleteFamily(bool showMessage = true)
        {
            // Configurar Mensajes
            string message = "";

            if (_isnew)
                message = message + Language.Translate(40704) + "\n";

            if (_itemGroup == null)
                message = message + Language.Translate(32471) + "\n";

            if (GlobalVars.IsOffline)
                message += Language.Translate(38543);

            // The search of GlobalListItemBE for items using this group runs only when messages
            // are shown. CanExecute may therefore enable delete for a group in use, and the click
            // then refuses it.
            if (showMessage)
            {
                //se comprueba si hay productos asociados a esa familia 
                var item = GlobalVars.GlobalListItemBE.FirstOrDefault(x => x.GroupId == this._itemGroup.Id);
                if (item != null)
                {
                    message = message + Language.Translate(38654);
                }
            }

            if (message != "")
            {
                if (showMessage)
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning,
                                                    Language.Translate(32305),
                                                    message);

                return false;
            }

            return true;
        }

        /// <summary>
        /// Requires a selected tree node, a non-empty description and being online. Each reason
        /// adds a line to a single warning.
        /// </summary>
        private bool CanSaveFamily(bool showMessage = true)
        {
            // Configurar Mensajes
            string message = "";

            if (_selectedFamily == null)
                message = message + Language.Translate(32473) + "\n";

            if (ItemGroup != null && string.IsNullOrEmpty(ItemGroup.Description))
                message = message + Language.Translate(32474) + "\n";

            if (GlobalVars.IsOffline)
                message += Language.Translate(38543);

            if (message != "")
            {
                if (showMessage)
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning,
                                                    Language.Translate(32301),
                                                    message);

                return false;
            }

            return true;
        }

        public override PresenterBase BasePresenter
        {
            get { return _presenter; }
        }

        public override object BaseModel => _itemGroup;

        /// <summary>
        /// KeyId is cast to string; any exception, including a failed cast, gives false. The result
        /// is true only for a stored record whose id text equals KeyId, and only when the user has
        /// some permission.
        /// </summary>
        public override bool EntityIsBeingEdited(object KeyId)
        {
            try
            {
                var value = (string)KeyId;
                var itemGroupIdStr = _itemGroup.Id.ToString();
                return (_itemGroup != null && !_isnew) && (itemGroupIdStr == value) && Permission.Any;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// A numeric Id never gives an empty string, so the [""] result appears only when Model is
        /// null.
        /// </summary>
        public override string[] BindingEntityKeysValues {
            get {
                if (this.Model != null)
                {
                    if (!string.IsNullOrEmpty(this.Model.Id.ToString()))
                    {
                        return new string[] { this.Model.Id.ToString() };
                    }
                }

                return new string[] { "" };
            }
        }

        public override Type ModelKeyType { get { return this.Model.Id.GetType(); } }

        public override string ModelKeyString { get { return this.Model.Id.ToString(); } }

        protected override bool AllowExtraFieldsConfig
        {
            get { return true; }
        }

        public override bool IsNew
        {
            get => _isnew;
            protected set => _isnew = value;
        }

        public override bool AllowEntityModel => true;

        /// <summary>
        /// Other types are ignored. The ItemGroup setter runs notifications and SetModel, and
        /// isEntityModel is kept in _isModel.
        /// </summary>
        public override void UpdateModel(object model, bool isEntityModel)
        {
            if (model is ItemGroupBE)
            {
                ItemGroup = (ItemGroupBE)model;
                _isModel = isEntityModel;
            }
        }

        /// <summary>
        /// Read from the licence module on each access, not cached.
        /// </summary>
        public bool ShowTaxFree
        {
            get { return SolroMex.IsModuleActive(LicenseModules.TaxFreeEnabled); }
        }

        /// <summary>
        /// Only replacing the whole list raises the change; adding to or removing from the current
        /// list does not.
        /// </summary>
        public List<Object> IncludedTerminals
        {
            get => this._includedTerminals;
            set 
            {
                _includedTerminals = value;
                RaisePropertyChanged("IncludedTerminals");
            }
        }

        /// <summary>
        /// Makes sure ExtraConfigData and its list exist, then replaces the list with the string
        /// form of each included terminal, or empties it when IncludedTerminals is null. For
        /// example, [2, 5] becomes ["2", "5"]. A newly created ExtraConfigData takes the group's Id
        /// as a string.
        /// </summary>
        private void FillItemGroupTerminals()
        {
            if(_itemGroup.ExtraConfigData == null)
            {
                _itemGroup.ExtraConfigData = new ItemGroupExtraConfigData();
                _itemGroup.ExtraConfigData.Id = _itemGroup.Id.ToString();
            }

            if (_itemGroup.ExtraConfigData.TerminalIdList == null)
            {
                _itemGroup.ExtraConfigData.TerminalIdList = new List<string>();
            }

            if (_includedTerminals != null)
            {
                _itemGroup.ExtraConfigData.TerminalIdList = _includedTerminals.Select(s => s.ToString()).ToList();
            }
            else
            {
                _itemGroup.ExtraConfigData.TerminalIdList.Clear();
            }
        }
        /// <summary>
        /// Climbs from targetFamily through IdParent in _allFamilies and returns true when
        /// movedFamily is the target's parent or any ancestor of it. The climb stops at the Id 0
        /// root or at a parent missing from the list. For example, with 1 above 4 above 8, checking
        /// 1 against 8 reads 8's parent 4, then 4's parent 1, and returns true.
        /// </summary>
        public bool VerifyIfToParent(ItemGroupBE movedFamily, ItemGroupBE targetFamily)
        {
            bool verificationResult = false;

            if(movedFamily.Id == targetFamily.IdParent)
            {
                verificationResult = true;
            }
            else if(targetFamily.Id != 0)
            {
                ItemGroupBE parentTargetFamily = _allFamilies.FirstOrDefault(x => x.Id == targetFamily.IdParent);
                if(parentTargetFamily != null)
                {
                    verificationResult = VerifyIfToParent(movedFamily, parentTargetFamily);
                }
            }

            return verificationResult;
        }
    }
}
