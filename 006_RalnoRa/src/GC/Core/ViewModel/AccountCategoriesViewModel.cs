/*
 * Backs an editor for account categories shown as a tree: the constructor builds the family tree
 * from the presenter's entity list and loads the print layouts stored for this model type.
 * Selecting a node or an id loads the category, its picture and whether any documents reference
 * it. Save and delete run permission, field and tree-position checks, write through the presenter,
 * update the tree, then start a blank category through NewEntity. A print group with preview,
 * print and layout-design buttons is added to the menu from the layout list the first time the
 * menu is read, and it is rebuilt after a new layout is stored. The fields _isnew, selectedNode,
 * _whithoutDocuments and _loadedPicsFromResource carry state between selection, validation, image
 * saving and deletion.
 */
namespace RalnoRa.GC.Core.ViewModel
{
    #region References

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Linq;

    using RalnoRa.Business;
    using RalnoRa.Data;
    using RalnoRa.Entities;
    using RalnoRa.Framework;    
    using RalnoRa.GC.Core.Utils;
    using RalnoRa.GC.Core.Presenter;
    using RalnoRa.GC.Printing;
    using RalnoRa.Resources;
    using RalnoRa.Utils;
    using static RalnoRa.Utils.Localization;
    using RalnoRa.Utils.Printing;    
  

    #endregion References

    /// <summary>
    /// Entity view model for AccountCategoriesBE; it also implements IDataErrorInfo so bindings to
    /// the name and description fields can show validation messages.
    /// </summary>
    public class AccountCategoriesViewModel : EntityViewModel<AccountCategoriesBE>, IDataErrorInfo
    {
        #region Variables

        /// <summary>
        /// The category being edited. It is null until a category is selected or NewEntity runs,
        /// and members such as AccountCategoryId, ModelKeyString and DeleteImage read it without a
        /// null check.
        /// </summary>
        private AccountCategoriesBE _accountCategorie;
        private AccountCategoriesPresenter _presenter = new AccountCategoriesPresenter();
        private MenuGroups _menu;
        /// <summary>
        /// True when no documents reference the current category or node. The AccountCategory and
        /// SelectedNode setters recompute it and NewEntity sets it back to true; CanDeleteCategory
        /// refuses deletion while it is false.
        /// </summary>
        private bool _whithoutDocuments = true;
        /// <summary>
        /// Produces FamilyTree. SaveEntity later adds or renames nodes through it and DeleteEntity
        /// removes them, so the tree follows edits without being rebuilt.
        /// </summary>
        private TreeBuilder _treeBuilder = new TreeBuilder(false);
        /// <summary>
        /// Tree node picked in the view. It gives new categories their parent (IdParent) and gives
        /// DeleteEntity the id to remove; while it is null, both saving and deleting are refused.
        /// </summary>
        private Node selectedNode;
        private ObservableCollection<Node> _familyTree;
        /// <summary>
        /// Filled only by LoadListData. Layout commands use its runtime type as the layout
        /// EntityType and pass it as design data, so LoadListData must run before any design, print
        /// or preview command.
        /// </summary>
        private IEnumerable _entityList;
        /// <summary>
        /// Starts equal to the entity list, but PrintLayout and PreviewLayout overwrite it with the
        /// global category list before printing.
        /// </summary>
        private IEnumerable _visibleData;
        private Stream _categoryPicture;
        private Bitmap _categoryBitmap;
        /// <summary>
        /// True when the current picture is the one already stored (loaded from resources or just
        /// saved), which makes SaveImageResources return without touching storage. Assigning
        /// CategoryPicture clears it so the new image gets saved.
        /// </summary>
        private bool _loadedPicsFromResource;
        /// <summary>
        /// Raised by NewPrintLayoutDesign so the view can ask the user for a layout name and
        /// project type; a handler signals acceptance through the event args' Handled flag.
        /// </summary>
        public EventHandler<NewPrintLayoutEventArgs> NewPrintLayoutRequest = null;
        /// <summary>
        /// True after NewEntity and false after an existing category is selected. It selects the
        /// insert or update path in SaveEntity and the permission checked there.
        /// </summary>
        private bool _isnew;
        /// <summary>
        /// Layouts for this model's listing path. Loaded at construction and reloaded after a new
        /// layout is inserted; the print and design menus create one sub-item per entry.
        /// </summary>
        private List<RalnoRa.Utils.Printing.Layout> _layouts;
        #endregion Variables

        #region Constructors

        /// <summary>
        /// One permission check on "AccountCategorie" grants edit, new and delete together. The
        /// tree and layout list are loaded here, so both are ready before the view first binds.
        /// </summary>
        public AccountCategoriesViewModel()
        {
            this.Permission.Edit = RalnoRa.Framework.SystemSettings.CurrentUser.CheckActionPermission("AccountCategorie");
            this.Permission.New = this.Permission.Edit;
            this.Permission.Delete = this.Permission.Edit;
            this.AllowMultipleInstances = true;
            _familyTree = _treeBuilder.BuilderTreeAccountCategories(_presenter.GetEntityList(false));
            _layouts = GetDefinedLayouts();
            // Edit mode is switched on only when the user holds at least one of the three
            // permissions.
            if (this.Permission.Any)
            { this.IsBeingEdited = true; }

        }

        /// <summary>
        /// Drops the layout-request handler reference when the instance is finalized.
        /// </summary>
        ~AccountCategoriesViewModel()
        {
            NewPrintLayoutRequest = null;
        }

        /// <summary>
        /// Both lists start out as the same full set of categories from the presenter.
        /// </summary>
        public void LoadListData()
        {
            _entityList = ((PresenterBase)_presenter).GetAll(false);
            _visibleData = _entityList;
        }

        /// <summary>
        /// Reads the layouts stored under the listing-layout path of AccountCategoriesBE; the
        /// boolean flags go to the provider unchanged.
        /// </summary>
        private List<RalnoRa.Utils.Printing.Layout> GetDefinedLayouts()
        {
            LayoutProvider p = new RalnoRa.Data.LayoutProvider();
            return p.GetLayoutsForPath(this.ModelType.GetListingsLayoutPath(false), false, true, true, true, true);
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// The setter needs a non-null value, because value.Id is read first to work out the
        /// document flag. It then raises AccountCategoryId and WhithoutDocuments as well, since
        /// both come from the new category.
        /// </summary>
        public AccountCategoriesBE AccountCategory
        {
            get { return _accountCategorie; }
            set
            {
                _whithoutDocuments = !_presenter.HasDocumentsAssociated(value.Id);
                SetProperty(ref _accountCategorie, value);
                RaisePropertyChanged("AccountCategoryId");
                RaisePropertyChanged("WhithoutDocuments");
            }
        }

        /// <summary>
        /// Reading needs a current category. Writing does not store anything directly; it loads the
        /// category with that id through SelectedAccountCategory.
        /// </summary>
        public int AccountCategoryId
        {
            get
            {
                return _accountCategorie.Id;
            }
            set
            {
                SelectedAccountCategory(value);
            }
        }

        /// <summary>
        /// Loads an existing category into the editor. Edit mode is cleared first, and
        /// CheckModelEdition runs only for users with some permission. The category comes from the
        /// presenter, its picture is loaded if it has one, the bound properties are raised, and
        /// SetModel hands the loaded category to the base class last.
        /// </summary>
        public void SelectedAccountCategory(int id)
        {
            IsBeingEdited = false;
            if (Permission.Any)
            {
                this.CheckModelEdition(id);
            }
            _isnew = false;
            AccountCategory = _presenter.GetAccountCategoryByid(id);

            // A non-empty ThumbId means a stored picture exists. Its stream is decoded into a
            // bitmap, and the flag is set so that saving without changing the image does not write
            // it again.
            if (AccountCategory.ThumbId != Guid.Empty)
            {
                _categoryPicture = new PictureResourceManager().GetImageStream(AccountCategory.ThumbId);
                CategoryBitmap = new Bitmap(_categoryPicture);
                if (CategoryBitmap != null)
                {
                    _loadedPicsFromResource = true;
                }
                else
                {
                    _categoryPicture = null;
                }
            }
            else
            {
                // With no stored picture, both the stream and the bitmap are cleared so no image
                // from the previous category stays on screen.
                _categoryPicture = null;
                CategoryBitmap = null;
            }

            RaisePropertyChanged("AccountCategory");
            RaisePropertyChanged("CategoryPicture");
            RaisePropertyChanged("CategoryBitmap");
            RaisePropertyChanged("AccountCategoryName");
            RaisePropertyChanged("AccountCategoryDescription");

            base.SetModel(_accountCategorie);
        }

        /// <summary>
        /// On every read the getter decodes a new bitmap from the stream, rewinding it to 0 before
        /// and after. Both the decoder and the binding consumer therefore start at the beginning of
        /// the data. The setter does not decode; the bitmap updates on the next read.
        /// </summary>
        public Stream CategoryPicture
        {
            get
            {
                if (_categoryPicture != null)
                {
                    _categoryPicture.Position = 0;
                    CategoryBitmap = new Bitmap(_categoryPicture);
                    _categoryPicture.Position = 0;
                }
                return _categoryPicture;
            }
            set
            {
                _categoryPicture = value;
                _loadedPicsFromResource = false;
                RaisePropertyChanged("CategoryPicture");
            }
        }

        /// <summary>
        /// The image SaveImageResources persists: a non-null bitmap is inserted or updated, and
        /// null with a stored ThumbId deletes the stored pictures.
        /// </summary>
        public Bitmap CategoryBitmap
        {
            get { return _categoryBitmap; }
            set
            {

                _categoryBitmap = value;
                RaisePropertyChanged("CategoryBitmap");
            }
        }

        /// <summary>
        /// Method form of the SelectedNode setter, for callers that pass the node directly.
        /// </summary>
        public void setSelectedNode(Node node)
        {
            SelectedNode = node;
        }

        public ObservableCollection<Node> FamilyTree
        {
            get { return _familyTree; }
        }

        /// <summary>
        /// The setter needs a non-null node. IdFamily is converted to int to query document
        /// associations, and only WhithoutDocuments is raised, not SelectedNode.
        /// </summary>
        public Node SelectedNode
        {
            get
            {
                return this.selectedNode;
            }
            set
            {
                _whithoutDocuments = !_presenter.HasDocumentsAssociated(Convert.ToInt32(value.IdFamily));
                this.selectedNode = value;
                RaisePropertyChanged("WhithoutDocuments");
            }
        }

        public TreeBuilder TreeBuilder
        {
            get { return _treeBuilder; }
            set { _treeBuilder = value; }
        }

        /// <summary>
        /// Assigned by LoadListData; read by the layout commands for its runtime type and as design
        /// data.
        /// </summary>
        public IEnumerable EntityList
        {
            get
            {
                return _entityList;
            }
            set
            {
                _entityList = value;
            }
        }
        /// <summary>
        /// Plain storage; the print commands replace it with the global category list.
        /// </summary>
        public IEnumerable VisibleData
        {
            get
            {
                return _visibleData;
            }
            set
            {
                _visibleData = value;
            }
        }

        public List<RalnoRa.Utils.Printing.Layout> Layouts
        {
            get
            {
                return _layouts;
            }
        }

        /// <summary>
        /// The menu is built on first read only. NewPrintLayoutDesign calls CreateMenu again and
        /// raises Menu so new layouts appear.
        /// </summary>
        public override MenuGroups Menu
        {
            get
            {
                if (_menu == null)
                {
                    CreateMenu();
                }
                return _menu;
            }
        }

        /// <summary>
        /// Starts from the base menu and appends the print group to its first group, so the base
        /// menu must have at least one group. The three buttons are preview, print and design, in
        /// that order.
        /// </summary>
        private void CreateMenu()
        {
            _menu = base.Menu;            
            var menu1 = this._menu.Items[0];
            MenuGroup mnuPrintGroup = new MenuGroup("PrintGroup", Language.Translate(30334));
            mnuPrintGroup.Items.Add(this.CreatePrintLayoutMenu("layoutPreview", Language.Translate(30345), true));
            mnuPrintGroup.Items.Add(this.CreatePrintLayoutMenu("layoutPrint", Language.Translate(30344), false));
            mnuPrintGroup.Items.Add(this.CreatePrintLayoutDesignMenu("layoutDesign", Language.Translate(30343)));
            menu1.Items.Add(mnuPrintGroup);

        }

        /// <summary>
        /// Registers a view command under the key and adds one sub-item per non-internal layout.
        /// The index counts only the layouts shown: for layouts [A internal, B, C] the keys are
        /// layout0 for B and layout1 for C. Each item carries the layout Guid as text, which
        /// EditLayoutDesign parses back. A final "newLayout" item opens NewPrintLayoutDesign.
        /// </summary>
        private SplitMenuButton CreatePrintLayoutDesignMenu(string key ,string caption)
        {
            SplitMenuButton button = new SplitMenuButton(key, caption);
            button.CommandID = key;
            button.SmallIcon = RalnoRa.Resources.ResourceManager.GetImage("16x16/report-design.png");
            button.Icon = RalnoRa.Resources.ResourceManager.GetImage("32x32/report-design.png");
            button.CommandParameter = new CommandParameter(key, "PrintGroup");
            CommandBroker.RegisterViewCommand(this.ViewId, new DelegateCommand<CommandParameter>(key, this.DesignLayoutDummy, this.CanPrintLayoutDesign));
            int index = 0;
            foreach (RalnoRa.Utils.Printing.Layout layout in _layouts)
            {
                    //no pintem layouts de systema de disseny..
                    if (!layout.Internal)
                    {
                        button.Items.Add(this.CreateMenuButton("layout" + index.ToString(), layout.Name, layout.Guid.ToString(), "", "", EditLayoutDesign));
                        index ++;
                    }
            }
            button.Items.Add(this.CreateMenuButton("newLayout", "<" + Language.Translate(30356) + ">", new CommandParameter("newLayout", "PrintGroup"), "", "", NewPrintLayoutDesign));            
            return button;
        }

        /// <summary>
        /// The permission key is the model type name plus ".layoutDesign", for example
        /// "AccountCategoriesBE.layoutDesign".
        /// </summary>
        private bool CanPrintLayoutDesign(CommandParameter arg)
        {
            return RalnoRa.Framework.SystemSettings.CurrentUser.CheckActionPermission(this.ModelType.Name + ".layoutDesign");            
        }

        /// <summary>
        /// Preview buttons get the entity-window shortcut text appended to their caption. Unlike
        /// the design menu, internal layouts are listed here too, with keys PreviewLayoutN or
        /// PrintLayoutN, and each item passes the layout Guid text to its handler.
        /// </summary>
        private SplitMenuButton CreatePrintLayoutMenu(string key, string caption, bool preview)
        {
            SplitMenuButton button;
            if (preview)
            {
                button = new SplitMenuButton(key, caption + RalnoRa.GC.Core.Utils.Utils.GetCommandShortcutCaption(WindowTypes.Entity, "PreviewLayout"));
            }
            else
            {
                button = new SplitMenuButton(key, caption);
            }

            button.CommandID = key;

            if (preview)
            {
                button.SmallIcon = RalnoRa.Resources.ResourceManager.GetImage("16x16/print_preview.png");
                button.Icon = RalnoRa.Resources.ResourceManager.GetImage("32x32/print_preview.png");
            }

            else
            {
                button.SmallIcon = RalnoRa.Resources.ResourceManager.GetImage("16x16/print.png");
                button.Icon = RalnoRa.Resources.ResourceManager.GetImage("32x32/print.png");
            }

            button.CommandParameter = new CommandParameter(key, "PrintGroup");
            CommandBroker.RegisterViewCommand(this.ViewId, new DelegateCommand<CommandParameter>(key, this.PrintLayoutDummy, this.CanExecuteOption));
            int index = 0;
            foreach (RalnoRa.Utils.Printing.Layout layout in _layouts)
            {
                if (preview)
                {
                    button.Items.Add(this.CreateMenuButton("PreviewLayout" + index.ToString(), layout.Name, layout.Guid.ToString(), "", "", PreviewLayout));
                }
                else
                {
                    button.Items.Add(this.CreateMenuButton("PrintLayout" + index.ToString(), layout.Name, layout.Guid.ToString(), "", "", PrintLayout));
                }
                index++;
            }
            return button;
        }

        /// <summary>
        /// Command behind the main print button. It only shows a warning, either for a missing
        /// print permission or for an empty layout list; printing itself runs from the sub-items.
        /// </summary>
        private void PrintLayoutDummy(CommandParameter param)
        {
            string thisClass = this.ModelType.Name;

            if (!RalnoRa.Framework.SystemSettings.CurrentUser.CheckActionPermission(thisClass + ".layoutPrint"))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(34198), Language.Translate(34199));
                return ;
            }

            if (_layouts.Count == 0)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(34198), Language.Translate(34200));

            }
        }



        /// <summary>
        /// Command behind the main design button; it warns when the user lacks the design
        /// permission.
        /// </summary>
        private void DesignLayoutDummy(CommandParameter param)
        {
            string thisClass = this.ModelType.Name;

            if (!RalnoRa.Framework.SystemSettings.CurrentUser.CheckActionPermission(thisClass + ".layoutDesign"))
            {
                MessageDispatcher.ViewMessage( ViewMessageImage.Warning, Language.Translate(34201), Language.Translate(34202));
                return ;
            }



        }

        /// <summary>
        /// Enables the print and preview buttons only when at least one layout exists and the user
        /// holds the ".layoutPrint" permission for this model type.
        /// </summary>
        private bool CanExecuteOption(CommandParameter arg)
        {
            if (_layouts.Count == 0)
            {
                return false;
            }
            string thisClass = this.ModelType.Name;

            if (!RalnoRa.Framework.SystemSettings.CurrentUser.CheckActionPermission(thisClass + ".layoutPrint"))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Creates a layout in several steps. It checks the design permission, asks the view for
        /// details through NewPrintLayoutRequest, and opens the designer on the entity list. If the
        /// designer keeps the design, it stores the layout and rebuilds the menu. With no handler
        /// attached, nothing happens.
        /// </summary>
        private void NewPrintLayoutDesign(CommandParameter param)
        {
            string thisClass = this.ModelType.Name;

            if (!RalnoRa.Framework.SystemSettings.CurrentUser.CheckActionPermission(thisClass + ".layoutDesign"))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(34201), Language.Translate(34203));
                return;
            }

            if (NewPrintLayoutRequest != null )
            {
                RalnoRa.Utils.Printing.Layout lay = new RalnoRa.Utils.Printing.Layout();
                NewPrintLayoutEventArgs args = new NewPrintLayoutEventArgs();
                NewPrintLayoutRequest(this, args);
                // When Handled is false the request was declined, so no layout is created or
                // stored.
                if (args.Handled)
                {
                    lay.Name = args.Name;
                    lay.ContentType = args.ProjectType;
                    lay.Guid = Guid.NewGuid();
                    // The layout is bound to the runtime type of EntityList, so LoadListData must
                    // have run first.
                    lay.EntityType = this.EntityList.GetType();
                    lay.Path = this.ModelType.GetListingsLayoutPath(false);

                    // Only when Design returns true is the layout stamped with the creator and
                    // times, inserted, and the layout list and menu reloaded; otherwise the new
                    // layout is discarded.
                    if (PrintEngine.Design(lay, this.EntityList))
                    {
                        lay.CreationUser = SystemSettings.CurrentUser;
                        lay.CreationDate = DateTime.Now;
                        lay.LastChange = DateTime.Now;
                        new LayoutProvider().Insert(lay);
                        _layouts = GetDefinedLayouts();
                        CreateMenu();
                        RaisePropertyChanged("Menu");
                    }

                }
            }

        }

        /// <summary>
        /// param.Action holds the layout Guid text put on the menu item. A stored layout without an
        /// EntityType gets EntityList's runtime type, and the layout is updated only when the
        /// designer returns true.
        /// </summary>
        private void EditLayoutDesign(CommandParameter param)
        {
            LayoutProvider p = new  LayoutProvider ();
            RalnoRa.Utils.Printing.Layout lay = p.Select(new Guid (param.Action));
            if (lay.EntityType == null)
            {
                lay.EntityType = this.EntityList.GetType();
            }
            if (PrintEngine.Design(lay, this.EntityList))
            {
                lay.LastChange = DateTime.Now;
                p.Update(lay);
            }
        }

        /// <summary>
        /// Looks up the layout by the Guid in param.Action and prints the global category list with
        /// it. Printing exceptions become a warning message and are not passed on.
        /// </summary>
        private void PrintLayout(CommandParameter param)
        {
            LayoutProvider p = new LayoutProvider();
            RalnoRa.Utils.Printing.Layout lay = p.Select(new Guid(param.Action));

            if (lay.EntityType == null)
            {
                lay.EntityType = this.EntityList.GetType();
            }
            //we set only visible data, because print filter only. it does not make filter
            this._visibleData = GlobalVars.GlobalListAccountCategories;
            try
            {
                PrintEngine.Print(this._visibleData, lay, new PrintingSetting() { PrintMode = PrintingMode.Print });
            }
            catch (Exception e)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(30393), e.Message);
            }

        }

        /// <summary>
        /// Same steps as PrintLayout, but in preview mode: the layout found by Guid text is applied
        /// to the global category list, and errors are shown as a warning.
        /// </summary>
        private void PreviewLayout(CommandParameter param)
        {
            LayoutProvider p = new LayoutProvider();
            RalnoRa.Utils.Printing.Layout lay = p.Select(new Guid(param.Action));
            if (lay.EntityType == null)
            {
                lay.EntityType = this.EntityList.GetType();
            }
            //we set only visible data, because print filter only. it does not make filter
            this._visibleData = GlobalVars.GlobalListAccountCategories;
            try
            {
                PrintEngine.Print(this._visibleData, lay, new PrintingSetting() { PrintMode = PrintingMode.Preview });
            }
            catch (Exception e)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(30393), e.Message);
            }

        }


        /// <summary>
        /// Builds a List&lt;AccountCategoriesBE&gt; by reflection from ModelType and returns it
        /// through the non-generic IList.
        /// </summary>
        public IList GetNewListInstance()
        {
            System.Type typeList = this.ModelType;
            return (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(typeList));

        }
        #endregion

        #region Methods

        /// <summary>
        /// Saves the current category. It checks the permission for new or edit, runs
        /// CanSaveCategory, and may ask for confirmation. New categories are inserted under the
        /// selected node and existing ones are updated; after success the tree is updated and a
        /// blank category is started. The permission keys are built from the
        /// AccountHeadingViewModel type name plus ".new" or ".edit".
        /// </summary>
        public override void SaveEntity(CommandParameter param)
        {
            bool hasPermission = true;
            if (_isnew)
            { hasPermission = RalnoRa.Framework.SystemSettings.CurrentUser.CheckActionPermission(typeof(AccountHeadingViewModel).Name + ".new"); }
            else
            { hasPermission = RalnoRa.Framework.SystemSettings.CurrentUser.CheckActionPermission(typeof(AccountHeadingViewModel).Name + ".edit"); }
            if (hasPermission)
            {
                try
                {
                    MessageResult res = MessageResult.None;
                    string action = string.Empty;
                    try
                    {
                        // ExtraData, when present, carries the action text. Any exception while
                        // reading it is swallowed and the action stays empty.
                        if (param != null && param.ExtraData != null)
                        {
                            action = param.ExtraData.ToString();
                        }
                    }
                    catch (Exception) { }
                    string category_error_message = CanSaveCategory();
                    if (string.IsNullOrEmpty(category_error_message))
                    {
                        // Confirmation is asked only for an existing category, only when the user
                        // preference is on, and never when the save comes from closing.
                        if (!_isnew && RalnoRa.Framework.SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation && action != "onClose")
                            res = MessageDispatcher.Show(Language.Translate(34204), Language.Translate(34205), MessageButton.YesNo, MessageImage.Question);
                        // A save triggered by closing counts as confirmed.
                        if (action == "onClose")
                            res = MessageResult.Yes;
                        // Goes ahead for a new category, a Yes answer, or a user who has turned
                        // confirmation off. Example: an existing category, preference on, the user
                        // answers No, so res is No and nothing is saved or reported.
                        if ((_isnew || res == MessageResult.Yes) || !RalnoRa.Framework.SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
                        {
                            if (_isnew)
                            {
                                // A new category needs a selected node, whose IdFamily becomes its
                                // IdParent; without one a warning is shown instead.
                                if (selectedNode != null)
                                {
                                    _accountCategorie.IdParent = selectedNode.IdFamily;

                                    FunctionResponse response = Validate(param);
                                    if (response.Success)
                                    {
                                        // Images are saved before the entity, so the Guids
                                        // SaveImageResources writes into PictureId and ThumbId are
                                        // stored with the category.
                                        SaveImageResources();
                                        if (_presenter.Save(_accountCategorie, _isnew))
                                        {
                                            OnResponseSuccess();
                                            // The new node is added under the selected parent.
                                            // NewEntity then resets the form to a blank category,
                                            // and the parent selection is kept for the next
                                            // insert.
                                            _treeBuilder.addNodeFamily(selectedNode, _accountCategorie.Id, _accountCategorie.Name);
                                            MessageDispatcher.ViewMessage(Language.Translate(34206), Language.Translate(34207, _accountCategorie.Name));
                                            base.SetModel(_accountCategorie);
                                            NewEntity(new CommandParameter("new"));
                                            OnEntitySaved(_accountCategorie);
                                        }
                                    }
                                    else
                                    { OnResponseUnsuccess(response); }
                                }
                                else
                                {
                                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(34208), Language.Translate(34209));
                                }
                            }
                            else
                            {
                                FunctionResponse response = Validate(param);
                                if (response.Success)
                                {
                                    SaveImageResources();
                                    if (_presenter.Save(_accountCategorie, _isnew))
                                    {
                                        OnResponseSuccess();
                                        // The update path renames the existing tree node instead
                                        // of adding one, then raises FamilyTree so the view
                                        // refreshes.
                                        _treeBuilder.RefreshDescriptionFamily(_accountCategorie.Id, _accountCategorie.Name);
                                        RaisePropertyChanged("FamilyTree");
                                        MessageDispatcher.ViewMessage(Language.Translate(34206), Language.Translate(34210, _accountCategorie.Name));
                                        base.SetModel(_accountCategorie);
                                        NewEntity(new CommandParameter("new"));
                                    }
                                }
                                else
                                { OnResponseUnsuccess(response); }
                            }
                        }
                    }
                    else
                    { MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(34208), category_error_message); }
                }
                catch (Exception ex)
                { throw ex; }
            }
            else
            {
                // The message text differs depending on whether the denied save was an insert or
                // an update.
                if (_isnew)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(34211), Language.Translate(34212));
                }
                else
                { MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(34211), Language.Translate(34213)); }
            }
        }

        /// <summary>
        /// Writes the picture change to resources by case. A stored ThumbId with a bitmap is
        /// updated. No ThumbId with a bitmap is inserted; the returned array gives the picture id
        /// at [0] and the thumbnail id at [1]. A stored ThumbId without a bitmap deletes both and
        /// clears the ids. No ThumbId and no bitmap changes nothing.
        /// </summary>
        private void SaveImageResources()
        {

            if (_loadedPicsFromResource)
                return;

            PictureResourceManager prm = new PictureResourceManager();
            if (AccountCategory.ThumbId != Guid.Empty && CategoryBitmap != null)
            {
                //update
                try
                {
                    prm.UpdatePicture(AccountCategory.PictureId, AccountCategory.ThumbId, CategoryBitmap);
                }
                catch (Exception e)
                {
                    // Update and insert errors are shown and not thrown, so an unusable image does
                    // not stop the category from saving.
                    MessageDispatcher.Show(e.Message, Language.Translate(34198));
                    //prevent error if image is no valid
                }
            }

            else if (AccountCategory.ThumbId == Guid.Empty && CategoryBitmap != null)
            {

                // insertem les noves
                try
                {
                    Guid[] g = prm.SavePicture(CategoryBitmap, false);
                    AccountCategory.PictureId = g[0];
                    AccountCategory.ThumbId = g[1];
                }
                catch (Exception e)
                {
                    MessageDispatcher.Show(e.Message, Language.Translate(34198));
                    //prevent error if image is no valid
                }
            }

            else if (AccountCategory.ThumbId != Guid.Empty && CategoryBitmap == null)
            {
                //delete
                prm.Delete(AccountCategory.ThumbId);
                // Delete errors are not caught here and reach SaveEntity's handler.
                prm.Delete(AccountCategory.PictureId);
                AccountCategory.ThumbId = Guid.Empty;
                AccountCategory.PictureId = Guid.Empty;
            }
            // After one pass the image counts as stored, so a later save without a new picture
            // skips this work.
            _loadedPicsFromResource = true;

        }

        /// <summary>
        /// Runs only if CanCloseRecord allows leaving the current record. DeleteImage writes to the
        /// category's picture ids, so it must come after the new instance is created. The id is
        /// assigned up front from the presenter's next free id.
        /// </summary>
        public override void NewEntity(CommandParameter param)
        {
            if(CanCloseRecord())
            {
                try
                {
                    _accountCategorie = new AccountCategoriesBE();
                    _isnew = true;
                    _whithoutDocuments = true;
                    DeleteImage();
                    _accountCategorie.Id = _presenter.GetNextFreeAccountCategoryId();
                    RaisePropertyChanged("AccountCategory");
                    RaisePropertyChanged("AccountCategoryName");
                    RaisePropertyChanged("AccountCategoryDescription");
                    RaisePropertyChanged("WhithoutDocuments");
                    SetModel(_accountCategorie);
                    NewExtraFieldsRegistries();
                }
                catch (Exception ex)
                { throw ex; }
            }
        }

        /// <summary>
        /// Runs CanDeleteCategory first, then reloads the category by the selected node's IdFamily
        /// and deletes that record. Only after a successful delete are the extra fields and tree
        /// node removed and a blank category started.
        /// </summary>
        public override void DeleteEntity(CommandParameter param)
        {
            try
            {
                string deleteCategoryError = CanDeleteCategory();
                if (string.IsNullOrEmpty(deleteCategoryError))
                {
                    _accountCategorie = _presenter.GetAccountCategoryByid(selectedNode.IdFamily);
                    if (_presenter.Delete(_accountCategorie))
                    {
                        DeleteExtraFieldsRegistries();
                        _treeBuilder.removeNodeFamily(selectedNode);
                        base.SetModel(_accountCategorie);
                        NewEntity(new CommandParameter("new"));
                        SetModel(_accountCategorie);
                    }
                }
                else
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(34214), deleteCategoryError);
                }
            }
            catch (Exception ex)
            { throw ex; }
        }

        #endregion Methods

        #region Mebres de ViewModelEntity

        public override AccountCategoriesBE Model
        {
            get { return _accountCategorie; }
        }

        public override PresenterBase<AccountCategoriesBE> Presenter
        {
            get { return _presenter; }
        }

        public override Type ModelType
        {
            get { return typeof(AccountCategoriesBE); }
        }

        public override string Title
        {
            get
            {
                return Language.Translate(31457);
            }
        }

        /// <summary>
        /// A null parameter always allows the command. "delete" and "save" are blocked while their
        /// check returns a message, and every other action is allowed.
        /// </summary>
        protected override bool CanExecute(CommandParameter param)
        {
            if (param == null)
                return true;
            switch (param.Action)
            {
                case "delete":
                    if (CanDeleteCategory() != string.Empty)
                        return false;
                    break;
                case "save":
                    if (CanSaveCategory() != string.Empty)
                        return false;
                    break;
                default:
                    return true;
            }
            return true;
        }

        #endregion

        /// <summary>
        /// The checks run in a fixed order and the first failure wins: new record, no node
        /// selected, node has children, documents attached. An empty string means deletion is
        /// allowed.
        /// </summary>
        private string CanDeleteCategory()
        {
            if (_isnew)
                return Language.Translate(34215);
            if (selectedNode == null)
                return Language.Translate(34216);
            if (selectedNode.Children.Count != 0)
                return Language.Translate(34217);
            if (_whithoutDocuments == false)
                return Language.Translate(34218);
            return string.Empty;
        }

        /// <summary>
        /// Saving needs a selected node, then non-empty required fields; an empty string means the
        /// save can go ahead.
        /// </summary>
        private string CanSaveCategory()
        {
            //Control de situación on es desa la categoria
            if (selectedNode == null)
                return Language.Translate(34219);

            //Control de camps obligatoris
            string reqFailed = CheckRequiredProperties();
            if (!string.IsNullOrEmpty(reqFailed))
                return reqFailed;
            return string.Empty;
        }

        /// <summary>
        /// Messages are appended, so with both name and description empty the result holds both
        /// texts one after the other.
        /// </summary>
        private string CheckRequiredProperties()
        {
            string retval = string.Empty;
            if (string.IsNullOrEmpty(AccountCategoryName))
                retval += Language.Translate(34220);
            if (string.IsNullOrEmpty(AccountCategoryDescription))
                retval += Language.Translate(34221);
            return retval;
        }

        public override PresenterBase BasePresenter
        {
            get { return _presenter; }
        }

        public override object BaseModel
        {
            get { return this.Model;}
        }

       /// <summary>
       /// Returns true only for an existing, non-new category whose Id text equals KeyId and when
       /// the user holds some permission. A KeyId that is not a string, or a missing category,
       /// throws inside the try and yields false.
       /// </summary>
       public override bool EntityIsBeingEdited(object KeyId)
        {
            try
            {
                string updReg = (string) KeyId;
                string currentReg = _accountCategorie.Id.ToString();
                return (_accountCategorie != null && !_isnew && currentReg == updReg && this.Permission.Any);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// new Guid() equals Guid.Empty, so HavePicture turns false and SaveImageResources sees no
        /// stored picture. The fields are cleared directly, so the change notifications are raised
        /// by hand.
        /// </summary>
        public void DeleteImage()
        {
            _categoryPicture = null;
            _categoryBitmap = null;
            _accountCategorie.PictureId = new Guid();
            _accountCategorie.ThumbId = new Guid();
            RaisePropertyChanged("HavePicture");

            RaisePropertyChanged("CategoryPicture");
            RaisePropertyChanged("CategoryBitmap");
        }

        /// <summary>
        /// Based on PictureId, not on the bitmap, so it shows whether a picture is stored for the
        /// category.
        /// </summary>
        public bool HavePicture
        {
            get
            {
                if(_accountCategorie != null)
                {
                if (_accountCategorie.PictureId != Guid.Empty)
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// A single-element array with the Id text, or one empty string when there is no model.
        /// </summary>
        public override string[] BindingEntityKeysValues
        {
            get
            {
                if(this.Model != null)
                    return new string[] { this.Model.Id.ToString () };

                return new string[] { "" };
            }
        }

        /// <summary>
        /// Reads Model.Id, so a current category must exist.
        /// </summary>
        public override Type ModelKeyType
        {
            get
            {
                return this.Model.Id.GetType();

            }
        }

        public override string ModelKeyString
        {
            get { return this.Model.Id.ToString(); }
        }

        /// <summary>
        /// Reads as an empty string when there is no category. The setter raises the change even
        /// when there is no category to write to.
        /// </summary>
        public string AccountCategoryName
        {
            get { return (_accountCategorie != null) ? _accountCategorie.Name : String.Empty; }
            set
            {
                if (_accountCategorie != null)
                    _accountCategorie.Name = value;
                RaisePropertyChanged("AccountCategoryName");
            }
        }

        /// <summary>
        /// Same pattern as AccountCategoryName, backed by the category's Description.
        /// </summary>
        public string AccountCategoryDescription
        {
            get { return (_accountCategorie != null) ? _accountCategorie.Description : String.Empty; }
            set
            {
                if (_accountCategorie != null)
                    _accountCategorie.Description = value;
                RaisePropertyChanged("AccountCategoryDescription");
            }
        }

		/// <summary>
		/// Turns off extra-field configuration for this view.
		/// </summary>
		protected override bool AllowExtraFieldsConfig
		{
			get { return false; }
		}

        #region Miembros de IDataErrorInfo

        /// <summary>
        /// Reports only the first missing field, name before description. It uses different text
        /// numbers from CheckRequiredProperties.
        /// </summary>
        public string Error
        {
            get
            {
                if (string.IsNullOrEmpty(AccountCategoryName))
                    return Language.Translate(34222);
                if (string.IsNullOrEmpty(AccountCategoryDescription))
                    return Language.Translate(34223);
                return string.Empty;
            }
        }

        /// <summary>
        /// Validates only the two bound field names; any other column gets an empty string, meaning
        /// no error.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string result = string.Empty;
                switch (columnName)
                {
                    case "AccountCategoryName":
                        if (string.IsNullOrEmpty(AccountCategoryName))
                            result = Language.Translate(34222);
                        break;
                    case "AccountCategoryDescription":
                        if (string.IsNullOrEmpty(AccountCategoryDescription))
                            result = Language.Translate(34223);
                        break;
                }
                return result;
            }
        }
        #endregion

        /// <summary>
        /// Backed by the same _isnew flag that SaveEntity uses to choose between insert and update.
        /// </summary>
        public override bool IsNew
        {
            get
            {
                return _isnew;
            }
            protected set
            {
                _isnew = value;
            }
        }

        /// <summary>
        /// A model of any other type is ignored, but the name and description notifications are
        /// still raised. Assigning through AccountCategory recomputes the document flag.
        /// </summary>
        public override void UpdateModel(object model, bool isEntityModel)
        {
            if(model is AccountCategoriesBE)
            {
                this.AccountCategory = (AccountCategoriesBE)model;
            }
            RaisePropertyChanged("AccountCategoryName");
            RaisePropertyChanged("AccountCategoryDescription");
        }

        /// <summary>
        /// Loads the camera settings on every read and returns true when at least one camera is
        /// configured.
        /// </summary>
        public bool ExistCameras
        {
            get
            {
                if (CamerasSettings.LoadCameras().Count > 0)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Asks the scanner helper on each read whether any scanner is present.
        /// </summary>
        public bool ExistScans
        {
            get
            {
                return WIAScanner.HaveScanners();
            }
        }
        /// <summary>
        /// The setter stores the value without raising a change notification, unlike the paths that
        /// recompute it.
        /// </summary>
        public bool WhithoutDocuments
        {
            get { return _whithoutDocuments; }
            set
            {
                _whithoutDocuments = value;
            }
        }
    }
}
