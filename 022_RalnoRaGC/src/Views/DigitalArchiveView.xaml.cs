/*
 * Drives a WPF user control for browsing and maintaining a digital file archive: a folder tree, a
 * file list, a preview panel and a property grid, all bound to a DigitalArchiveViewModel that does
 * the actual storage work. The view turns user gestures into view-model calls: files dropped from
 * the shell or from mail attachments, or picked in a dialog, become NewDigitalArchive calls; list
 * items dragged onto folders or the list become UpdatePath calls; camera and scanner captures
 * become SavePhoto calls. The view model in turn asks the view for dialogs through request
 * delegates, which the constructor attaches and the finalizer removes. Layout is saved as a Base64
 * default at construction and restored once on Loaded, after which the preview is refreshed. The
 * shared state is _nameEditRejected, which links property-grid validation to selection handling,
 * and photo, which carries a captured image from a capture window to its Closed handler.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.ObjectModel;
using DevExpress.Xpf.Printing;
using RalnoRa.GC.Core.Presenter;
using DevExpress.Xpf.LayoutControl;
using DevExpress.Xpf.Grid;
using sl = System.Linq.Expressions;
using DevExpress.Xpf.Grid.TreeList;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Docking;
using RalnoRa.GC.Utils;
using RalnoRa.Entities;
using System.Windows.Ink;
using DevExpress.Xpf.PropertyGrid;
using RalnoRa.UI;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;

namespace RalnoRa.GC.Views
{
	/// <summary>
	/// Interaction logic for DigitalArchiveView.xaml
	/// </summary>
	public partial class DigitalArchiveView : UserControl, RalnoRa.Framework.IView<RalnoRa.GC.Core.ViewModel.DigitalArchiveViewModel>, RalnoRa.Framework.IView, RalnoRa.Framework.IViewConfig
    {
        /// <summary>
        /// Snapshot of the XAML layout taken in the constructor before any saved settings are
        /// applied; it is passed to RestoreLayout and exposed through DefaultSettings.
        /// </summary>
        RalnoRa.Framework.EntityModelSettings _defaultSettings;
        /// <summary>
        /// Only cleared, never assigned, in the code shown here; when it is null, the clear step
        /// after a layout restore is skipped.
        /// </summary>
        DevExpress.Xpf.Docking.TabbedGroup _reportsPanel;
        RalnoRa.GC.Core.ViewModel.DigitalArchiveViewModel _viewModel;
        /// <summary>
        /// True for every constructor except the single-argument one; an embedded view removes its
        /// own ribbon from the dock panel.
        /// </summary>
        bool _embedded;
        /// <summary>
        /// Set on mouse down and cleared after a drag attempt, so one press starts at most one
        /// DoDragDrop from PreviewMouseMove.
        /// </summary>
        private bool isDragStarted = false;

        /// <summary>
        /// Stand-alone (non-embedded) form: the view keeps its own ribbon.
        /// </summary>
        public DigitalArchiveView(RalnoRa.GC.Core.ViewModel.DigitalArchiveViewModel viewModel)
            : this(viewModel, false)
        {
        }

        /// <summary>
        /// The files panel inside a screen (embedded: the screen's ribbon serves it). The file's properties panel is
        /// shown with loadComplementaryData or in a main (list) screen; showPanelLabel false: the panels show no caption.
        /// </summary>
        public DigitalArchiveView(RalnoRa.GC.Core.ViewModel.DigitalArchiveViewModel viewModel, bool? loadComplementaryData = null, bool showPanelLabel = true, bool isMainView = false)
            : this(viewModel, true)
        {
            // The property panel opens only when complementary data is explicitly requested or the
            // view is a main screen, e.g. (null, isMainView false) gives Closed = true, and (true,
            // false) or (null, true) gives Closed = false.
            propGridPainel.Closed = loadComplementaryData != true && !isMainView;
            // Caption visibility is applied to the three layout panels and the property panel
            // alike.
            foreach (DevExpress.Xpf.Docking.LayoutPanel panel in new[] { LayoutViewPanel, LayoutViewPanel2, LayoutViewPanel3, propGridPainel })
                panel.ShowCaption = showPanelLabel;
        }

        public DigitalArchiveView(RalnoRa.GC.Core.ViewModel.DigitalArchiveViewModel viewModel, bool embedded, bool simpleView = false)
        {
            // InitializeComponent must run first, because the layout manager and panels it creates
            // are read immediately below.
            InitializeComponent();

            _viewModel = viewModel;
            _embedded = embedded;

            // Serialises the untouched designer layout to memory so it can later be stored as
            // Base64 together with the panel names and panel count.
            var fileStream = new System.IO.MemoryStream(); uiLayoutManager.SaveLayoutToStream(fileStream);
            _defaultSettings = RalnoRa.Framework.EntityModelSettings.SaveDefaultSettings(System.Convert.ToBase64String(fileStream.ToArray()), RalnoRa.GC.Utils.Extensions.GetPanelsName(uiLayoutManager), RalnoRa.GC.Utils.Extensions.GetPanelsCount(uiLayoutManager));

            // A handler is attached only when the delegate is still empty, so when several views
            // share one view model, only the first view serves each dialog request.
            if (_viewModel.AddFileRequest == null)
            {
                _viewModel.AddFileRequest += new EventHandler<EventArgs>(_viewModel_AddFileRequest);
            }

            if (_viewModel.TakePhotoRequest == null)
            {
                _viewModel.TakePhotoRequest += new EventHandler<EventArgs>(_viewModel_TakePhotoRequest);
            }

            if (_viewModel.ScanDocRequest == null)
            {
                _viewModel.ScanDocRequest += new EventHandler<EventArgs>(_viewModel_ScanDocRequest);
            }

            if (_viewModel.ExtractFileRequest == null)
            {
                _viewModel.ExtractFileRequest += new EventHandler<ExtractFileRequestEventArgs>(_viewModel_ExtractFileRequest);
            }

            // Layout restore waits for Loaded, when the dock layout manager is part of the visual
            // tree.
            this.Loaded += DigitalArchiveView_Loaded;
            // Set after the handlers are wired, so bindings see a view model that can already
            // raise dialog requests.
            this.DataContext = _viewModel;
            
            if (_embedded)
            {
                // An embedded view relies on its host's ribbon, so it drops its own.
                DockPanel.Children.Remove(MainRibbon);
            }
        }

        /// <summary>
        /// Removes this view's dialog handlers from the view model; a freshly built delegate
        /// matches the attached one because delegate equality compares the target object and the
        /// method.
        /// </summary>
        ~DigitalArchiveView()
        {
            if (_viewModel == null)
            {
                return;
            }
            _viewModel.AddFileRequest -= new EventHandler<EventArgs>(_viewModel_AddFileRequest);
            _viewModel.TakePhotoRequest -= new EventHandler<EventArgs>(_viewModel_TakePhotoRequest);
            _viewModel.ScanDocRequest -= new EventHandler<EventArgs>(_viewModel_ScanDocRequest);
            _viewModel.ExtractFileRequest -= new EventHandler<ExtractFileRequestEventArgs>(_viewModel_ExtractFileRequest);
        }

        void DigitalArchiveView_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded fires each time the control re-enters the visual tree, for example after
            // re-docking; detaching here makes the layout restore run only once.
            this.Loaded -= DigitalArchiveView_Loaded;
            LoadSettings(RalnoRa.Framework.LoadSettingsMode.All);
        }

        public RalnoRa.GC.Core.ViewModel.DigitalArchiveViewModel ViewModel
        {
            get { return _viewModel; }
        }

        public event EventHandler<RalnoRa.Framework.ViewClosedEventArgs> ViewClosed;

        public object Ribbon
        {
            get
            {
                return MainRibbon;
            }
        }

        public string ViewId
        {
            get
            {
                return _viewModel.ViewId;
            }
        }

        public void Show()
        {
            // Init runs before any entity is set, so Show(object) can rely on an initialised view
            // model.
            this.Visibility = System.Windows.Visibility.Visible;
            _viewModel.Init();
        }

        public void Show(object Entity)
        {
            this.Visibility = System.Windows.Visibility.Visible;
            _viewModel.Init();
            // The argument is cast directly, so anything that is not a DigitalArchive (null aside)
            // throws InvalidCastException here.
            _viewModel.SetDigitalArchive((DigitalArchive)Entity);
        }

        public void Close()
        {
            // When the view is not hosted directly in a DocumentPanel, the cast or null access
            // throws and is swallowed, so the view model is still told about the close and
            // ViewClosed is still raised.
            try
            {
                ((DevExpress.Xpf.Docking.DocumentPanel)this.Parent).Closed = true;
            }
            catch
            {
                //Do not do anything just kicking the error
            }
            _viewModel.OnViewClosed();
            // Subscribers receive the view model's ViewId, so a host can tell which view closed.
            if (ViewClosed != null)
            {
                RalnoRa.Framework.ViewClosedEventArgs e = new RalnoRa.Framework.ViewClosedEventArgs(_viewModel.ViewId);
                this.ViewClosed(this, e);
            }
        }

        public RalnoRa.Utils.WindowTypes Type
        {
            get
            {
                // Reports this view as an entity window to the framework.
                return RalnoRa.Utils.WindowTypes.Entity;
            }
        }

        RalnoRa.Framework.ViewModelBase RalnoRa.Framework.IView.ViewModel
        {
            get { return _viewModel; }
        }

        #region IView Members

        public RalnoRa.Framework.IView Iview
        {
            get { return this; }
        }


        public object RootGroup
        {
            get
            {
                return uiRootGroup;
            }
        }


        public RalnoRa.Framework.EntityModelSettings DefaultSettings
        {
            get { return _defaultSettings; }
        }

        public object ExtraFieldsPanel
        {
            // Looks up the extra-fields panel by its registered name in the dock layout manager;
            // the result is null-typed object, and what it holds depends on the loaded layout.
            get { return DevExpress.Xpf.Docking.DockLayoutManagerExtension.GetItem(uiLayoutManager, Utils.Utils.ExtraFieldsPanelName);}
        }
        public bool AllowIncludeReports
        {
            // Report panels are not offered for this view.
            get { return false; }
        }
        public object DockLayoutManager
        {
            get { return uiLayoutManager; }
        }
        
        #endregion

        #region IViewConfig Members

        public RalnoRa.Framework.ViewModelBase ViewModelBase
        {
            get { return _viewModel; }
        }

        public void SaveSettings()
        {
            try
            {
                // The current dock layout is serialised to memory and handed to SaveViewSettings
                // as Base64, the same encoding the constructor uses for the default snapshot.
                var fileStream = new System.IO.MemoryStream();
                uiLayoutManager.SaveLayoutToStream(fileStream);

                Utils.Utils.SaveViewSettings(uiLayoutManager, _viewModel, System.Convert.ToBase64String(fileStream.ToArray()));
            }
            catch (Exception ex)
            {
            }
        }

        public void LoadSettings(RalnoRa.Framework.LoadSettingsMode loadMode = Framework.LoadSettingsMode.All)
        {
            try
            {
                // RestoreLayout is given the loaded mode and the default snapshot; the follow-up
                // work waits for its Completed event, since panels are only in their final state
                // after the restore.
                Utils.Utils.RestoreLayout(uiLayoutManager, _viewModel, loadMode, _defaultSettings).Completed += (sender, e) =>
                {
                    // Report tabs from a previous layout are discarded.
                    if (_reportsPanel != null)
                        _reportsPanel.Items.Clear();
                    if (_viewModel.DigitalArchive != null)
                    {
                        // Re-runs the selection logic with null arguments to refresh the preview
                        // for the file that is already current; this is harmless because that
                        // handler never reads sender or e.
                        DigitalArchiveListBox_SelectionChanged(null, null);
                    }
                };
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// An empty id together with UseViewId false means settings are not keyed per view
        /// instance.
        /// </summary>
        public string GetSettingsId()
        {
            return string.Empty;
        }

        public bool UseViewId
        {
            get { return false; }
        }

        #endregion

        #region Drag and Drop

        #region Folders Drag and Drop
        /// <summary>
        /// Folders accept a drop only when the view model allows adding and the payload is an
        /// internal list drag over a folder row; Explorer file drops carry no such payload and show
        /// the no-drop cursor here.
        /// </summary>
        private void DragArchiveOverFolder(object sender, DragEventArgs e)
        {
            if (_viewModel.CanAdd(true))
            {
                ObservableCollection<object> collItems;
                DigitalArchiveDirectory folder;
                if (ProcessFolderDragEvents(sender, e, out collItems, out folder))
                {
                    e.Effects = DragDropEffects.Move;
                }
                else
                {
                    e.Effects = DragDropEffects.None;
                }
            }
            else
            {
                e.Effects = System.Windows.DragDropEffects.None;
            }
            e.Handled = true;
        }

        private void DragArchiveEnterFolder(object sender, DragEventArgs e)
        {
            ObservableCollection<object> collItems;
            DigitalArchiveDirectory folder;
            // Selecting the folder while the pointer enters gives live feedback on which folder
            // will receive the drop.
            if (ProcessFolderDragEvents(sender, e, out collItems, out folder))
            {
                _viewModel.SelectedDigitalArchiveDirectory = folder;
            }
        }

        private void DropArchiveInFolder(object sender, DragEventArgs e)
        {
            ObservableCollection<object> collItems;
            DigitalArchiveDirectory folder;
            if (ProcessFolderDragEvents(sender, e, out collItems, out folder))
            {
                // The target folder becomes the view model's selection before DropFile, so
                // UpdatePath runs with the drop target selected.
                _viewModel.SelectedDigitalArchiveDirectory = folder;
                DropFile(collItems);
            }
        }

        /// <summary>
        /// Succeeds only when the drag carries a non-empty ObservableCollection&lt;object&gt;, the
        /// sender is a FrameworkElement whose DataContext is a TreeListRowData, and that row is a
        /// DigitalArchiveDirectory; in every other case it returns false and folder stays null.
        /// </summary>
        private bool ProcessFolderDragEvents(object sender, DragEventArgs e, out ObservableCollection<object> items, out DigitalArchiveDirectory folder)
        {
            folder = null;
            // The payload is read by the same type key that CreateDataObject stores it under, so
            // only drags started from this view's list match.
            items = e.Data.GetData(typeof(ObservableCollection<object>)) as ObservableCollection<object>;

            if (items != null && items.Count > 0)
            {
                if (sender != null && sender is FrameworkElement)
                {
                    FrameworkElement s = (FrameworkElement)sender;
                    if (s.DataContext != null && s.DataContext is TreeListRowData)
                    {
                        TreeListRowData data = (TreeListRowData)s.DataContext;
                        if (data.Row != null && data.Row is DigitalArchiveDirectory)
                        {
                            folder = (DigitalArchiveDirectory)data.Row;
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        #endregion

        #region Archive Drag&Drop
        private void DigitalArchiveListBox_Drop(object sender, DragEventArgs e)
        {
            if (_viewModel.CanAdd(false))
            {
                // Three kinds of payload are handled in order: shell files, mail attachments
                // (virtual files with a descriptor and stream contents), then internal list drags.
                if (e.Data.GetDataPresent(DataFormats.FileDrop))
                {
                    // Note that you can have more than one file.
                    string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);

                    //Comprobar si es un documento o varios
                    if (files.Length == 1)
                    {
                        try
                        {
                            // A single file gets a rename dialog prefilled with its name minus the
                            // extension; the extension is re-appended afterwards, so "plan.pdf"
                            // renamed to "budget" is stored as "budget.pdf".
                            string filePath = files[0];

                            string nameFile = System.IO.Path.GetFileNameWithoutExtension(filePath);
                            string extension = System.IO.Path.GetExtension(filePath);
                            // Files without an extension are refused with a message instead of
                            // being stored.
                            if (!String.IsNullOrEmpty(extension))
                            {
                                DigitalArchiveRenameFileView renameView = new DigitalArchiveRenameFileView(nameFile);
                                renameView.ShowDialog();

                                if (renameView.DialogResult.Value)
                                {
                                    nameFile = renameView.NameFile + extension;
                                    //Insert file to database
                                    _viewModel.NewDigitalArchive(filePath, nameFile, renameView.Description);
                                }
                            }
                            else
                            {
                                MessageDispatcher.ViewMessage(ViewMessageImage.Information, RalnoRa.Utils.Localization.Language.Translate(37797), RalnoRa.Utils.Localization.Language.Translate(37927));
                            }


                        }
                        catch (Exception ex)
                        {
                            // Any failure while reading or storing the single file is reported
                            // with the exception text rather than propagated out of the drop
                            // handler.
                            MessageDispatcher.ViewMessage(ViewMessageImage.Information, RalnoRa.Utils.Localization.Language.Translate(37797), RalnoRa.Utils.Localization.Language.Translate(37932) + "\n" + ex.Message);
                        }
                    }
                    else
                    {
                        // Several files share one confirmation and no rename dialog; each keeps
                        // its full file name and an empty description.
                        bool extensionEmpty = false;
                        if (MessageDispatcher.Show(RalnoRa.Utils.Localization.Language.Translate(37931), RalnoRa.Utils.Localization.Language.Translate(35861), MessageButton.YesNo, MessageImage.Question) == MessageResult.Yes)
                        {
                            foreach (string path in files)
                            {
                                string nameFile = System.IO.Path.GetFileName(path);
                                if (!String.IsNullOrEmpty(System.IO.Path.GetExtension(path)))
                                {
                                    _viewModel.NewDigitalArchive(path, nameFile, "");
                                }
                                else
                                {
                                    // Extensionless files are skipped silently in the loop and
                                    // reported once, after all the others have been stored.
                                    extensionEmpty = true;
                                }
                            }
                            if (extensionEmpty)
                            {
                                MessageDispatcher.ViewMessage(ViewMessageImage.Information, RalnoRa.Utils.Localization.Language.Translate(37797), RalnoRa.Utils.Localization.Language.Translate(37933));
                            }
                        }
                    }
                }
                else if (e.Data.GetDataPresent("FileGroupDescriptorW"))
                {
                    // Mail attachments carry no file path, so they are written to the temp
                    // directory first and then stored from there.
                    OutlookDataObject dataObject = new OutlookDataObject(e.Data);

                    string[] names = (string[])dataObject.GetData("FileGroupDescriptorW");
                    string tempPath = Path.GetTempPath();
                    MessageResult result = MessageResult.No;
                    // A single attachment and several attachments get different confirmation
                    // texts; declining ends the drop without storing anything.
                    if (names.Length == 1)
                    {
                        result = MessageDispatcher.Show(RalnoRa.Utils.Localization.Language.Translate(37930), RalnoRa.Utils.Localization.Language.Translate(35861), MessageButton.YesNo, MessageImage.Question);
                    }
                    else
                    {
                        result = MessageDispatcher.Show(RalnoRa.Utils.Localization.Language.Translate(37931), RalnoRa.Utils.Localization.Language.Translate(35861), MessageButton.YesNo, MessageImage.Question);
                    }

                    if (result == MessageResult.Yes)
                    {
                        // FileContents streams are matched to descriptor names by index, so name i
                        // is written from stream i.
                        var streams = (MemoryStream[])dataObject.GetData("FileContents");
                        for (int fileIndex = 0; fileIndex < names.Length; fileIndex++)
                        {
                            // GetFileName strips any directory part from the descriptor name, and
                            // empty, "." or ".." results are skipped, so each write stays directly
                            // inside the temp directory.
                            string fileName = Path.GetFileName(names[fileIndex]);
                            if (String.IsNullOrEmpty(fileName) || fileName == "." || fileName == "..")
                            {
                                continue;
                            }
                            string filePath = Path.Combine(tempPath, fileName);
                            MemoryStream stream = streams[fileIndex];
                            FileStream fileStream = File.Create(filePath);

                            stream.WriteTo(fileStream);

                            fileStream.Close();

                            // The stored name is the attachment's own name with an empty
                            // description; the temp copy is what the view model reads.
                            _viewModel.NewDigitalArchive(filePath, fileName, string.Empty);
                        }
                    }
                    else
                        return;
                }
                else
                {
                    // Anything else is treated as an internal drag of list items; DropFile ignores
                    // a null payload.
                    ObservableCollection<object> collItems = e.Data.GetData(typeof(ObservableCollection<object>)) as ObservableCollection<object>;
                    DropFile(collItems);
                }
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Information, RalnoRa.Utils.Localization.Language.Translate(37797), RalnoRa.Utils.Localization.Language.Translate(37928));
            }
        }

        private void DigitalArchiveListBox_DragOver(object sender, DragEventArgs e)
        {
            if (_viewModel.CanAdd(true))
            {
                // A descriptor payload gets the Copy cursor; everything else, including shell
                // files, shows Move.
                if (e.Data.GetDataPresent("FileGroupDescriptor"))
                {
                    e.Effects = DragDropEffects.Copy;
                }
                else
                {
                    e.Effects = DragDropEffects.Move;
                }
            }
            else
            {
                e.Effects = System.Windows.DragDropEffects.None;
            }
            e.Handled = true;
        }

        private void DigitalArchiveListBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Every press arms a possible drag, and PreviewMouseMove decides whether one actually
            // starts.
            isDragStarted = true;
            if (e.ClickCount >= 2)
            {
                // A double click previews the current file instead of preparing a drag.
                _viewModel.PreviewDigitalArchive();
            }
            else
            {
                ListBox s = (ListBox)sender;
                // Hit-tests the click point up to its ListBoxItem, to know whether the press
                // landed on an item that is already selected.
                var item = DevExpress.Xpf.Core.Native.LayoutHelper.FindParentObject<ListBoxItem>(s.InputHitTest(e.GetPosition(s)) as DependencyObject);
                if (item != null && item.IsSelected)
                {
                    isDragStarted = true;
                    // Marking the press handled on an already selected item stops the ListBox from
                    // collapsing a multi-selection to that one item, so the whole selection can be
                    // dragged.
                    e.Handled = true;
                }
            }
        }

        private void DigitalArchiveListBox_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // A drag starts only while the left button is held after an armed press, and only from
            // the list box.
            if (e.LeftButton == MouseButtonState.Pressed && sender != null && sender is ListBox && DigitalArchiveListBox.SelectedItems != null && isDragStarted)
            {
                ListBox listBox = (ListBox)sender;
                // Cast throws if the list holds anything but DigitalArchive items.
                ObservableCollection<RalnoRa.Entities.DigitalArchive> selec = new ObservableCollection<RalnoRa.Entities.DigitalArchive>(DigitalArchiveListBox.SelectedItems.Cast<RalnoRa.Entities.DigitalArchive>());
                if (selec != null && selec.Count > 0)
                {
                    // If any selected item is a system archive, the whole selection is refused and
                    // no drag starts.
                    if (selec.FirstOrDefault(x => x.SystemArchive == true) == null)
                    {
                        var dataObject = CreateDataObject(selec);
                        // set the drag source
                        dataObject.SetData("dragSource", listBox);
                        // DoDragDrop blocks until the drop completes or is cancelled, so the flag
                        // below is reset only after the drag is over.
                        DragDrop.DoDragDrop(listBox, dataObject, DragDropEffects.Move);
                    }
                    // Cleared even when the drag was refused, so further mouse moves during the
                    // same press start nothing.
                    isDragStarted = false;
                }
            }
        }

        /// <summary>
        /// The items are rewrapped as ObservableCollection&lt;object&gt; and stored under that
        /// type, the key that ProcessFolderDragEvents and the list's drop fallback read back.
        /// </summary>
        private DataObject CreateDataObject(ObservableCollection<RalnoRa.Entities.DigitalArchive> items)
        {
            // create the data object containing the data
            DataObject dataObject = new DataObject();

            ObservableCollection<object> cols = new ObservableCollection<object>();

            foreach (DigitalArchive row in items)
                cols.Add(row);

            dataObject.SetData(typeof(ObservableCollection<object>), cols);

            return dataObject;
        }

        private void DropFile(ObservableCollection<object> collItems)
        {
            if (collItems == null)
            {
                return;
            }
            // Permission is checked again at drop time, because it may differ from when the drag
            // began.
            if (_viewModel.CanAdd(true))
            {
                var coll = collItems;
                // One item and several items both end in UpdatePath per item; an empty collection
                // does nothing.
                if (coll.Count == 1)
                {
                    DigitalArchive item = (DigitalArchive)coll[0];
                    _viewModel.UpdatePath(item);
                }
                else if (coll.Count > 1)
                {
                    foreach (object item in coll)
                    {
                        _viewModel.UpdatePath((DigitalArchive)item);
                    }
                }
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Information, RalnoRa.Utils.Localization.Language.Translate(37797), RalnoRa.Utils.Localization.Language.Translate(37934));
            }
        }
        #endregion Archive Drag&Drop

        private void propertieGridControl_ValidateCell(object sender, DevExpress.Xpf.PropertyGrid.ValidateCellEventArgs args)
        {
            // Only the Name row is validated; other rows pass through unchanged.
            if (args.Row.Path.Equals("Name"))
            { 
                // Names that are null, empty or only whitespace are rejected, as are names with
                // invalid file name characters. _nameEditRejected tells SelectionChanged whether the last Name
                // edit failed.
                if (!string.IsNullOrEmpty(args.NewValue as string) && !string.IsNullOrWhiteSpace(args.NewValue as string))
                {
                    string nameFile = args.NewValue as string;
                    char[] invalidChars = System.IO.Path.GetInvalidFileNameChars();
                    // E.g. "a/b" or "x:y" contain invalid file-name characters and are rejected,
                    // while "report 2" passes.
                    if (nameFile.IndexOfAny(invalidChars) >= 0)

                    {
                        args.ValidationException = new Exception(RalnoRa.Utils.Localization.Language.Translate(37935));
                        args.Handled = false;
                        _nameEditRejected = true;
                        return;
                    }
                    else
                    {
                        args.ValidationException = null;
                        args.Handled = true;
                        _nameEditRejected = false;
                    }
                }
                else
                {
                    // Null, empty or whitespace-only names such as "   " end here with the same
                    // message as invalid characters.
                    args.ValidationException = new Exception(RalnoRa.Utils.Localization.Language.Translate(37935));
                    args.Handled = false;
                    _nameEditRejected = true;
                }
            }
        }

        private bool IsCopyEffect(DragEventArgs e)
        {
            // True when Ctrl was held during the drag, checked by masking KeyStates.
            return (e.KeyStates & DragDropKeyStates.ControlKey) == DragDropKeyStates.ControlKey;
        }

        #endregion Drag and Drop



        #region input events

        private void SearchDigitalArchiveTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter in the search box runs the same search as the search button.
            if (e.Key == Key.Return)
            {
                _viewModel.SearchDigitalArchive(SearchDigitalArchiveTextBox.Text);
            }
        }

        private void searchDigitalArchive_Search(object sender, RoutedEventArgs e)
        {
            _viewModel.SearchDigitalArchive(SearchDigitalArchiveTextBox.Text);
        }

        private void DigitalArchiveListBox_MouseDown(object sender, MouseButtonEventArgs e)
        {
           // Clearing the current file makes the next SelectionChanged take its null branch, which
           // blanks the preview.
           _viewModel.DigitalArchive = null;
        }

        private void newFolder_Click(object sender, RoutedEventArgs e)
        {
            if (_viewModel.CanAdd(false))
            {
                // The dialog is built from the currently selected folder; only an OK result adds
                // the new folder.
                AddNewDirectoryView newDirView = new AddNewDirectoryView(new AddNewDirectoryViewModel(_viewModel.SelectedDigitalArchiveDirectory, true));
                newDirView.ShowDialog();

                if (newDirView.DialogResult.Value)
                {
                    _viewModel.AddNewFolder(newDirView.DigitalArchiveDirectory());
                }
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Information, RalnoRa.Utils.Localization.Language.Translate(37797), RalnoRa.Utils.Localization.Language.Translate(37929));
            }
        }

        private void editFolder_Click(object sender, RoutedEventArgs e)
        {
            if (_viewModel.CanEdit())
            {
                // The dialog edits a clone, so cancelling leaves the live folder untouched, and
                // only an OK result passes the edited copy to EditFolder.
                AddNewDirectoryView editDirView = new AddNewDirectoryView(new AddNewDirectoryViewModel(_viewModel.SelectedDigitalArchiveDirectory.Clone(), false));
                editDirView.ShowDialog();

                if (editDirView.DialogResult.Value)
                {
                    _viewModel.EditFolder(editDirView.DigitalArchiveDirectory());
                }
            }
        }

        private void deleteFolder_Click(object sender, RoutedEventArgs e)
        {
            if (_viewModel.CanEdit())
            {
                // Deletion acts on whatever folder the view model has selected.
                _viewModel.DeleteFolder();
            }
        }

        private void _viewModel_AddFileRequest(object sender, EventArgs e)
        {
            // A read-only view model is refused before the permission check and before any dialog
            // opens.
            if (!_viewModel.Editable)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Information, RalnoRa.Utils.Localization.Language.Translate(37797), RalnoRa.Utils.Localization.Language.Translate(41306));
                return;
            }

            if (_viewModel.CanAdd(true))
            {

                // Configure open file dialog box
                Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
                // Show open file dialog box
                bool? result = dialog.ShowDialog();

                if (result == true)
                {
                    // Open document
                    string filePath = dialog.FileName;
                    // Same naming rule as a single dropped file: the user renames the base name,
                    // and the original extension is appended back.
                    string nameFile = System.IO.Path.GetFileNameWithoutExtension(filePath);
                    string extension = System.IO.Path.GetExtension(filePath);
                    if (!String.IsNullOrEmpty(extension))
                    {
                        DigitalArchiveRenameFileView renameView = new DigitalArchiveRenameFileView(nameFile);
                        renameView.ShowDialog();

                        if (renameView.DialogResult.Value)
                        {
                            nameFile = renameView.NameFile + extension;
                            //Insert file to database
                            _viewModel.NewDigitalArchive(filePath, nameFile, renameView.Description);
                        }
                    }
                    else
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Information, RalnoRa.Utils.Localization.Language.Translate(37797), RalnoRa.Utils.Localization.Language.Translate(37927));
                    }
                }
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Information, RalnoRa.Utils.Localization.Language.Translate(37797), RalnoRa.Utils.Localization.Language.Translate(37928));
            }
        }

        private void TakePhotoCM_Click(object sender, RoutedEventArgs e)
        {
           // The context menu and the view-model request share TakePhoto.
           TakePhoto();
        }

        /// <summary>
        /// Written by ValidateCell and read and reset in SelectionChanged; it carries the outcome
        /// of the last Name edit across those two handlers.
        /// </summary>
        private bool _nameEditRejected = false; 
        private void DigitalArchiveListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // With no current file, the rejection flag is reset and the preview blanked, but only
            // if the preview panel is open.
            if (_viewModel.DigitalArchive == null)
            {
                _nameEditRejected = false;
                if (!((DevExpress.Xpf.Docking.LayoutPanel)this.LayoutViewPanel3).Closed)
                    previewControl.FileName = "";
                return;
            }
            if (!((DevExpress.Xpf.Docking.LayoutPanel)this.LayoutViewPanel3).Closed && _viewModel.DigitalArchive != null)
            {
                // Builds a unique preview file name from name, timestamp and extension, e.g.
                // "report.pdf" with extension ".pdf" becomes "report_" plus the 14-digit
                // MMddyyyyHHmmss stamp plus ".pdf"; Replace removes every occurrence of the
                // extension text in the name.
                string name = _viewModel.DigitalArchive.Name.Replace(_viewModel.DigitalArchive.Extension, "") + "_" + _viewModel.DigitalArchive.CreationDate.ToString("MMddyyyyHHmmss") + _viewModel.DigitalArchive.Extension;
                previewControl.SetPreview(name, _viewModel.DigitalArchive.Content,true);
            }

            // _nameEditRejected is set by ValidateCell when a Name edit is rejected. Clearing
            // DigitalArchive here drops the selection, so the rejected value is not kept on the
            // item.
            if (_nameEditRejected)
            {
                _viewModel.DigitalArchive = null;
                return;
            }
        }

        #endregion

        private void LayoutViewPanel3_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // NewValue arrives as object, so it is type-checked before the bool test; the preview
            // is blanked only when the panel becomes hidden.
            if (e.NewValue is bool && (bool)e.NewValue != true)
            {
                previewControl.FileName = "";
            }
        }

        private void _viewModel_TakePhotoRequest(object sender, EventArgs e)
        {
            TakePhoto();
        }

        void _viewModel_ExtractFileRequest(object sender, ExtractFileRequestEventArgs e)
        {
            // The view model is told the chosen folder through the event arguments: Handled true
            // with Path set on OK, Handled false when the dialog is cancelled.
            System.Windows.Forms.FolderBrowserDialog folder = new System.Windows.Forms.FolderBrowserDialog();

            folder.ShowNewFolderButton = true;
            folder.Description = RalnoRa.Utils.Localization.Language.Translate(37936);
            if (folder.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                e.Path = folder.SelectedPath; e.Handled = true; return;
            }

            e.Handled = false;
        }
        /// <summary>
        /// Holds the last image from either the camera or the scanner window; ImageRequest sets it
        /// just before closing, and the Closed handler then saves it.
        /// </summary>
        Stream photo;
        private void TakePhoto()
        {
            // The camera check applies only to photos; scanning in ScanPhoto checks permission
            // alone.
            if (_viewModel.ExistCameras)
            {
                if (_viewModel.CanAdd(true))
                {
                    // The preview is hidden while the capture window is open and shown again in
                    // Closed whatever the outcome.
                    previewControl.Visibility = Visibility.Hidden;
                    TakePhotoView takePhoto = new TakePhotoView();
                    // Show is non-modal and returns at once, so the handlers below are attached
                    // before the user can capture anything.
                    takePhoto.Show();

                    takePhoto.ImageRequest += (object image, EventArgs ev) =>
                    {
                        photo = image as Stream;
                        takePhoto.Close();
                    };

                    takePhoto.Closed += (object image, EventArgs ev) =>
                    {
                        previewControl.Visibility = Visibility.Visible;
                        // Only a successful capture prompts for a name; the default name is a
                        // translated text, and ".jpg" is always appended to what the user enters.
                        if (takePhoto.Result)
                        {
                            string name = RalnoRa.Utils.Localization.Language.Translate(37937);
                            DigitalArchiveRenameFileView renameView = new DigitalArchiveRenameFileView(name);
                            renameView.ShowDialog();

                            if (renameView.DialogResult.Value)
                            {
                                name = renameView.NameFile + ".jpg";
                                _viewModel.SavePhoto(photo, name, renameView.Description);
                            }
                        }
                    };
                }
                else
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Information, RalnoRa.Utils.Localization.Language.Translate(37797), RalnoRa.Utils.Localization.Language.Translate(37934));
                }
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Information, RalnoRa.Utils.Localization.Language.Translate(37797), RalnoRa.Utils.Localization.Language.Translate(37938));
            }
        }

        private void _viewModel_ScanDocRequest(object sender, EventArgs e)
        {
            ScanPhoto();
        }

        private void ScanPhotoCM_Click(object sender, RoutedEventArgs e)
        {
            ScanPhoto();
        }

        private void ScanPhoto()
        {
            if (_viewModel.CanAdd(true))
            {
                // Same flow as TakePhoto, with the scanner window and a different default name,
                // and sharing the photo field.
                previewControl.Visibility = Visibility.Hidden;
                ScanDocView scanDoc = new ScanDocView();
                scanDoc.Show();

                scanDoc.ImageRequest += (object image, EventArgs ev) =>
                {
                    photo = image as Stream;
                    scanDoc.Close();
                };

                scanDoc.Closed += (object image, EventArgs ev) =>
                {
                    previewControl.Visibility = Visibility.Visible;
                    if (scanDoc.Result)
                    {
                        string name = RalnoRa.Utils.Localization.Language.Translate(38061);
                        DigitalArchiveRenameFileView renameView = new DigitalArchiveRenameFileView(name);
                        renameView.ShowDialog();

                        if (renameView.DialogResult.Value)
                        {
                            name = renameView.NameFile + ".jpg";
                            _viewModel.SavePhoto(photo, name, renameView.Description);
                        }
                    }
                };
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Information, RalnoRa.Utils.Localization.Language.Translate(37797), RalnoRa.Utils.Localization.Language.Translate(37934));
            }
        }

        private void FolderPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Right expands a collapsed folder and Left collapses an expanded one; the event is
            // never marked handled, so the tree's own key handling still runs.
            if (e.Key.Equals(Key.Right))
            {
                if (_viewModel.SelectedDigitalArchiveDirectory != null && !_viewModel.SelectedDigitalArchiveDirectory.IsExpanded)
                {
                    _viewModel.SelectedDigitalArchiveDirectory.IsExpanded = true;
                    return;
                }
            }
            else if (e.Key.Equals(Key.Left))
            {
                if (_viewModel.SelectedDigitalArchiveDirectory != null && _viewModel.SelectedDigitalArchiveDirectory.IsExpanded)
                {
                    _viewModel.SelectedDigitalArchiveDirectory.IsExpanded = false;
                    return;
                }
            }
        }

		private void propertieGridControl_CellValueChanged(object sender, DevExpress.Xpf.PropertyGrid.CellValueChangedEventArgs args)
		{
            // Edits are routed by property path to the matching view-model update; rows other than
            // Name, Description and HashTag are ignored here.
            if (args.Row.Path.Equals("Name"))
            {
                _viewModel.UpdateSelectedDigitalArchiveName(args.NewValue as string);
            }
            else if (args.Row.Path.Equals("Description"))
            {
                _viewModel.UpdateSelectedDigitalArchiveDescription(args.NewValue as string);
            }
            else if (args.Row.Path.Equals("HashTag"))
            {
                _viewModel.UpdateSelectedDigitalArchiveHashTag(args.NewValue as string);
            }
        }
	}
}
