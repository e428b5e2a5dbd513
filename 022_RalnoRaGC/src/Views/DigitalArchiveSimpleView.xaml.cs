/*
 * A WPF grid that shows one folder's digital archives and lets the user add files through a file
 * dialog or a drop from the shell, take photos, scan documents, extract files to a folder, and
 * move selected archives by dragging them onto another view. The host sets FolderIdentifier or
 * FolderDigitalArchive, and their change callbacks build a DigitalArchiveViewModel and assign it
 * as DataContext. OnDataContextChanged then connects the view model's request delegates to the
 * dialog-showing handlers here. Editable and SystemArchiveEditable are passed to the constructor
 * of each new view model, so setting them before the folder property carries their values into it.
 * A preview mouse-down on an already selected item arms _isDragStarted, the next mouse move starts
 * the drag, and the drop handler either imports files or calls UpdatePath for each dragged
 * archive.
 */
using System;
using DevExpress.Xpf.Core.Native;
using Microsoft.Win32;
using System.Collections.ObjectModel;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using static RalnoRa.Utils.Localization;
using DataFormats = System.Windows.DataFormats;
using DragEventArgs = System.Windows.DragEventArgs;
using System.Collections.Generic;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interação lógica para DigitalArchiveSimpleView.xam
    /// </summary>
    public partial class DigitalArchiveSimpleView : Grid
    {
        /// <summary>
        /// The view model whose request delegates currently point at this view. It is kept apart
        /// from DataContext so the handlers can be detached from the previous model when a new one
        /// arrives.
        /// </summary>
        private DigitalArchiveViewModel _viewModel;
        /// <summary>
        /// Armed by a preview mouse-down on an item that is already selected. Cleared by a press
        /// elsewhere, or after one drag attempt in OnViewPreviewMouseMove.
        /// </summary>
        private bool _isDragStarted;

        public DigitalArchiveSimpleView()
        {
            InitializeComponent();

            // Any DigitalArchiveViewModel that becomes the DataContext, whether from the folder
            // callbacks below or from a binding, passes through OnDataContextChanged and gets its
            // request handlers attached.
            DataContextChanged += OnDataContextChanged;
        }

        #region ShowMenu Property
        /// <summary>
        /// Defaults to Collapsed and has no change callback in this class, so the value is only
        /// stored for whatever reads it.
        /// </summary>
        public static DependencyProperty ShowMenuProperty =
            DependencyProperty.Register("ShowMenu", typeof(Visibility), typeof(DigitalArchiveSimpleView),
                new PropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// Mostrar/Ocultar menu do botão direito
        /// </summary>
        public Visibility ShowMenu
        {
            get
            {
                return (Visibility)GetValue(ShowMenuProperty);
            }
            set
            {
                SetValue(ShowMenuProperty, value);
            }
        }
        #endregion ShowMenu Property

        #region Editable Property
        /// <summary>
        /// When the value changes, it is forwarded to the current view model if DataContext is a
        /// DigitalArchiveViewModel. Otherwise it only stays on the dependency property until a
        /// folder callback reads it while building a view model.
        /// </summary>
        public static DependencyProperty EditableProperty =
            DependencyProperty.Register("Editable", typeof(bool), typeof(DigitalArchiveSimpleView),
                new PropertyMetadata(false, (d, e) =>
                {
                    if (d != null && d is DigitalArchiveSimpleView && e.NewValue != null && e.NewValue is bool)
                    {
                        var view = (DigitalArchiveSimpleView)d;
                        if (view.DataContext != null && view.DataContext is DigitalArchiveViewModel)
                            ((DigitalArchiveViewModel)view.DataContext).Editable = (bool)e.NewValue;
                    }
                }));

        /// <summary>
        /// Write-only wrapper; the folder callbacks read the value directly with
        /// GetValue(EditableProperty).
        /// </summary>
        public bool Editable { set { SetValue(EditableProperty, value); } }

        #endregion Editable Property


        #region
        /// <summary>
        /// Same pattern as Editable, except that the new value is applied through
        /// ForceEditSystemArchives instead of a property setter.
        /// </summary>
        public static DependencyProperty SystemArchiveEditableProperty =
        DependencyProperty.Register("SystemArchiveEditable", typeof(bool), typeof(DigitalArchiveSimpleView),
                new PropertyMetadata(false, (d, e) =>
                {
                    if (d != null && d is DigitalArchiveSimpleView && e.NewValue != null && e.NewValue is bool)
                    {
                        var view = (DigitalArchiveSimpleView)d;
                        if (view.DataContext != null && view.DataContext is DigitalArchiveViewModel)
                            ((DigitalArchiveViewModel)view.DataContext).ForceEditSystemArchives((bool)e.NewValue);
                    }
                }));

        public bool SystemArchiveEditable { set { SetValue(SystemArchiveEditableProperty, value); } }

        #endregion Editable Property


        #region FolderIdentifier Property
        /// <summary>
        /// A null value is ignored, so clearing the identifier leaves the current view model in
        /// place.
        /// </summary>
        public static DependencyProperty FolderIdentifierProperty =
            DependencyProperty.Register("FolderIdentifier", typeof(Guid?), typeof(DigitalArchiveSimpleView),
                new PropertyMetadata(null, (d, e) =>
                {
                    if (d != null && d is DigitalArchiveSimpleView && e.NewValue != null && e.NewValue is Guid)
                    {
                        var id = (Guid)e.NewValue;
                        var view = (DigitalArchiveSimpleView)d;

                        // DataContextChanging is true while a view model is being assigned. Any
                        // folder property set during that assignment is therefore ignored, instead
                        // of building a second view model.
                        if (!view.DataContextChanging)
                        {
                            view.DataContextChanging = true;

                            // The flags are read at this moment: with Editable true and
                            // SystemArchiveEditable false, this builds DigitalArchiveViewModel(id,
                            // true, false). Assigning DataContext raises DataContextChanged, so
                            // the handlers are wired before the flag is reset.
                            view.SetValue(FrameworkElement.DataContextProperty, new DigitalArchiveViewModel(id, (bool)d.GetValue(EditableProperty), (bool)d.GetValue(SystemArchiveEditableProperty)));

                            view.DataContextChanging = false;
                        }
                    }
                }));

        /// <summary>
        /// The wrapper takes a non-nullable Guid, so null can only reach the property through
        /// SetValue or a binding, and the callback skips it.
        /// </summary>
        public Guid FolderIdentifier { set { SetValue(FolderIdentifierProperty, value); } }
        #endregion FolderIdentifier Property

        #region FolderDigitalArchive Property
        /// <summary>
        /// Carries a directory together with its archive list, so the view model is built from data
        /// already in hand rather than from an identifier.
        /// </summary>
        public static DependencyProperty FolderDigitalArchiveProperty =
            DependencyProperty.Register("FolderDigitalArchive", typeof(Tuple<DigitalArchiveDirectory, List<DigitalArchive>>), typeof(DigitalArchiveSimpleView),
                new PropertyMetadata((d, e) =>
                {
                    if (d != null && d is DigitalArchiveSimpleView && e.NewValue != null && e.NewValue is Tuple<DigitalArchiveDirectory, List<DigitalArchive>>)
                    {
                        var view = (DigitalArchiveSimpleView)d;
                        var dtgopt = (Tuple<DigitalArchiveDirectory, List<DigitalArchive>>)e.NewValue;

                        // Both tuple items must be non-null; a tuple with either one missing is
                        // silently ignored.
                        if (!view.DataContextChanging && dtgopt.Item1 != null && dtgopt.Item2 != null)
                        {
                            view.DataContextChanging = true;

                            view.SetValue(FrameworkElement.DataContextProperty, new DigitalArchiveViewModel(dtgopt.Item1, dtgopt.Item2, (bool)d.GetValue(EditableProperty), (bool)d.GetValue(SystemArchiveEditableProperty)));

                            view.DataContextChanging = false;
                        }
                    }
                }));
        public Tuple<DigitalArchiveDirectory, List<DigitalArchive>> FolderDigitalArchive { set { SetValue(FolderDigitalArchiveProperty, value); } }
        #endregion FolderIdentifier Property

        /// <summary>
        /// A DataContext that is null or of another type leaves _viewModel and its subscriptions
        /// unchanged.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext != null && DataContext is DigitalArchiveViewModel)
            {
                var viewmodel = (DigitalArchiveViewModel)DataContext;

                if (viewmodel != null)
                {
                    // Desanexa listeners antigos
                    if (_viewModel != null)
                    {
                        // Detaches from the previous model first, so it no longer opens dialogs on
                        // this view after being replaced.
                        _viewModel.AddFileRequest -= _viewModel_AddFileRequest;
                        _viewModel.TakePhotoRequest -= TakePhotoRequest;
                        _viewModel.ScanDocRequest -= ScanRequest;
                        _viewModel.ExtractFileRequest -= _viewModel_ExtractFileRequest;
                    }

                    // Anexa listeners novos
                    _viewModel = viewmodel;

                    // Each handler is added only while the delegate has no subscriber. If
                    // something else already subscribed on this model, this view's handler for
                    // that request is not attached.
                    if (_viewModel.AddFileRequest == null)
                    {
                        _viewModel.AddFileRequest += _viewModel_AddFileRequest;
                    }
                    if (_viewModel.TakePhotoRequest == null)
                    {
                        _viewModel.TakePhotoRequest += TakePhotoRequest;
                    }
                    if (_viewModel.ScanDocRequest == null)
                    {
                        _viewModel.ScanDocRequest += ScanRequest;
                    }
                    if (_viewModel.ExtractFileRequest == null)
                    {
                        _viewModel.ExtractFileRequest += _viewModel_ExtractFileRequest;
                    }
                }
            }
        }

        /// <summary>
        /// Runs when the garbage collector finalizes the view. It removes this view's handlers from
        /// the last attached model, one delegate at a time, skipping delegates that are already
        /// null.
        /// </summary>
        ~DigitalArchiveSimpleView()
        {
            if(_viewModel != null)
            {
                if (_viewModel.AddFileRequest != null)
                {
                    _viewModel.AddFileRequest -= _viewModel_AddFileRequest;
                }
                if (_viewModel.TakePhotoRequest != null)
                {
                    _viewModel.TakePhotoRequest -= TakePhotoRequest;
                }
                if (_viewModel.ScanDocRequest != null)
                {
                    _viewModel.ScanDocRequest -= ScanRequest;
                }
                if (_viewModel.ExtractFileRequest != null)
                {
                    _viewModel.ExtractFileRequest -= _viewModel_ExtractFileRequest;
                }
            }
        }

        /// <summary>
        /// Reentrancy flag shared by the FolderIdentifier and FolderDigitalArchive callbacks; see
        /// their use above.
        /// </summary>
        public bool DataContextChanging { get; set; }

        /// <summary>
        /// Checks run in this order: Editable, then CanAdd(), then the file dialog, then a required
        /// extension, then the rename dialog. For example, C:\docs\report.pdf opens the rename
        /// dialog with "report"; if the user types "contract", NewDigitalArchive receives the full
        /// path, "contract.pdf" and the entered description.
        /// </summary>
        private void _viewModel_AddFileRequest(object sender, EventArgs e)
        {
            if (!_viewModel.Editable)
            {
                MessageDispatcher.ViewMessage(
                            ViewMessageImage.Information,
                            Language.Translate(037797),
                            Language.Translate(041306));
                return;
            }


            if (_viewModel.CanAdd())
            {
                Microsoft.Win32.OpenFileDialog openFile = new Microsoft.Win32.OpenFileDialog();

                // ShowDialog returns a nullable bool, so cancel and close both fail the comparison
                // with true.
                if (openFile.ShowDialog() == true)
                {
                    var filepath = openFile.FileName;
                    var fileName = System.IO.Path.GetFileNameWithoutExtension(filepath);
                    var extension = System.IO.Path.GetExtension(filepath);

                    // Files without an extension are refused with a message, because the stored
                    // name is rebuilt from the typed name plus this extension.
                    if (!string.IsNullOrEmpty(extension))
                    {
                        DigitalArchiveRenameFileView digitalArchiveRenameFileView = new DigitalArchiveRenameFileView(fileName);
                        digitalArchiveRenameFileView.ShowDialog();
                        if (digitalArchiveRenameFileView.DialogResult == true)
                        {
                            // The user edits only the base name, and the original extension is
                            // always appended back.
                            fileName = digitalArchiveRenameFileView.NameFile + extension;               
                            _viewModel.NewDigitalArchive(filepath, fileName, digitalArchiveRenameFileView.Description);
                        }
                    }
                    else
                    {
                        MessageDispatcher.ViewMessage(
                            ViewMessageImage.Information,
                            Language.Translate(037797),
                            Language.Translate(037927));
                    }
                }
            }
            else
            {
                MessageDispatcher.ViewMessage(
                    ViewMessageImage.Information,
                    Language.Translate(037797),
                    Language.Translate(037928));
            }
        }

        /// <summary>
        /// The photo window is opened with Show, not ShowDialog, so this method returns at once.
        /// The two handlers below carry out the rest of the flow later.
        /// </summary>
        public void TakePhotoRequest(object sender, EventArgs e)
        {
            if (_viewModel.ExistCameras)
            {
                if (_viewModel.CanAdd(true))
                {
                    Stream photo = null;

                    TakePhotoView takePhoto = new TakePhotoView();
                    takePhoto.Show();

                    // The captured image is kept in the closure variable photo, and the window is
                    // closed. That close fires the Closed handler, which saves the image.
                    takePhoto.ImageRequest += delegate (object image, EventArgs ev)
                    {
                        photo = (Stream)image;
                        takePhoto.Close();
                    };

                    takePhoto.Closed += delegate (object image, EventArgs ev)
                    {
                        // Only a true Result leads to the rename dialog and SavePhoto. Closing the
                        // window any other way saves nothing.
                        if (takePhoto.Result)
                        {
                            string filename = Language.Translate(037937);

                            DigitalArchiveRenameFileView digitalArchiveRenameFileView = new DigitalArchiveRenameFileView(filename);
                            digitalArchiveRenameFileView.ShowDialog();
                            if (digitalArchiveRenameFileView.DialogResult == true)
                            {
                                // Photos are always saved with a ".jpg" suffix, whatever name the
                                // user enters; the default name comes from a translated text.
                                filename = digitalArchiveRenameFileView.NameFile + ".jpg";
                                _viewModel.SavePhoto(photo, filename , digitalArchiveRenameFileView.Description);
                            }
                        }
                    };
                }
                else
                {
                    MessageDispatcher.ViewMessage(
                        ViewMessageImage.Information,
                        Language.Translate(037797),
                        Language.Translate(037934));
                }
            }
            else
            {
                MessageDispatcher.ViewMessage(
                    ViewMessageImage.Information,
                    Language.Translate(037797),
                    Language.Translate(037938));
            }
        }

        /// <summary>
        /// Same modeless window-then-Closed pattern as TakePhotoRequest, using ScanDocView and no
        /// camera check, with only CanAdd(true) gating it.
        /// </summary>
        public void ScanRequest(object sender, EventArgs e)
        {
            if (_viewModel.CanAdd(true))
            {
                Stream photo = null;

                ScanDocView scanDoc = new ScanDocView();
                scanDoc.Show();

                scanDoc.ImageRequest += delegate (object image, EventArgs ev)
                {
                    photo = (Stream)image;
                    scanDoc.Close();
                };

                scanDoc.Closed += delegate (object image, EventArgs ev)
                {
                    if (scanDoc.Result)
                    {
                        string filename = Language.Translate(038061);

                        DigitalArchiveRenameFileView digitalArchiveRenameFileView = new DigitalArchiveRenameFileView(filename);
                        digitalArchiveRenameFileView.ShowDialog();
                        if (digitalArchiveRenameFileView.DialogResult == true)
                        {
                            filename = digitalArchiveRenameFileView.NameFile + ".jpg";
                            _viewModel.SavePhoto(photo, filename , digitalArchiveRenameFileView.Description);
                        }
                    }
                };
            }
            else
            {
                MessageDispatcher.ViewMessage(
                    ViewMessageImage.Information,
                    Language.Translate(037797),
                    Language.Translate(037934));
            }
        }

        /// <summary>
        /// The chosen folder travels back to whoever raised the request through the event args.
        /// Path is set together with Handled true, and a cancel leaves Path untouched with Handled
        /// false.
        /// </summary>
        private void _viewModel_ExtractFileRequest(object sender, ExtractFileRequestEventArgs e)
        {
            var frmFolderBrowser = new System.Windows.Forms.FolderBrowserDialog();

            frmFolderBrowser.ShowNewFolderButton = true;
            frmFolderBrowser.Description = Language.Translate(037936);


            // This is a Windows Forms dialog, so its result is compared with the Forms
            // DialogResult enum.
            if (frmFolderBrowser.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                e.Path = frmFolderBrowser.SelectedPath;
                e.Handled = true;
                return;
            }

            e.Handled = false;
        }

        /// <summary>
        /// Clears the selection for presses that reach the ListBox unhandled. A press on a selected
        /// item does not get here, because the preview handler marks it handled.
        /// </summary>
        private void OnViewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (sender != null && sender is ListBox)
                ((ListBox)sender).SelectedItem = null;
        }

        private void OnViewPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // A second click of a double-click previews the current archive, and no drag is armed
            // on that press.
            if (e.ClickCount >= 2)
            {
                _viewModel.PreviewDigitalArchive();
            }
            else if (sender != null && sender is ListBox)
            {
                //The following call retrieves the WPF visual object underneath the current mouse cursor:
                var originalSource = InputHitTest(e.GetPosition((ListBox)sender)) as DependencyObject;
                if (originalSource != null)
                {
                    //Then you use the FindParentObject() method to return the next ListBoxItem up the visual tree:
                    var listBoxItem = originalSource.FindParentObject<ListBoxItem>();
                    // Marking the press handled on an already selected item keeps the ListBox from
                    // changing its selection. A multi-item selection therefore survives until the
                    // mouse moves and the drag starts.
                    if (listBoxItem != null && listBoxItem.IsSelected)
                    {
                        _isDragStarted = true;
                        e.Handled = true;
                    }
                    else
                    {
                        // A press on an unselected item disarms the drag and lets the ListBox
                        // select normally.
                        _isDragStarted = false;
                    }
                }
            }
        }

        /// <summary>
        /// A drag starts only when all three hold: the drag is armed, the left button is still
        /// down, and the selection is not empty.
        /// </summary>
        private void OnViewPreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (sender != null && sender is ListBox)
            {
                var listbox = (ListBox)sender;

                if (_isDragStarted)
                {
                    if (e.LeftButton == MouseButtonState.Pressed)
                    {
                        if (listbox.SelectedItems != null && listbox.SelectedItems.Count > 0)
                        {
                            // The selection is copied into a new collection, so later selection
                            // changes do not alter what is being dragged.
                            var listData = new ObservableCollection<object>(listbox.SelectedItems.Cast<object>());

                            if (listData.Count > 0)
                            {
                                // Every selected item is cast to DigitalArchive. If any one is a
                                // system archive, the whole drag is refused.
                                var hasSystemFile = listData.FirstOrDefault(x => (x as DigitalArchive).SystemArchive == true);

                                if (hasSystemFile == null)
                                {
                                    // The payload uses the collection's type as its format key,
                                    // which OnViewDrop asks for by the same type. The source view
                                    // is stored under the "dragSource" key.
                                    var data = new DataObject();

                                    //copiando os dados dos arquivos a serem movidos para a pasta selecionada
                                    data.SetData(typeof(ObservableCollection<object>), listData);

                                    //informando a origem da operação
                                    data.SetData("dragSource", this);

                                    // DoDragDrop blocks until the drop finishes or is cancelled,
                                    // and allows only Move.
                                    DragDrop.DoDragDrop(this, data, DragDropEffects.Move);
                                }
                            }

                            // Disarmed after each attempt, even when a system archive blocked the
                            // drag, so one press yields at most one drag.
                            _isDragStarted = false;
                        }
                    }
                }
            }
        }

        private void OnViewDrop(object sender, DragEventArgs e)
        {
            // CanAdd() gates every kind of drop. Moving archives between views additionally needs
            // CanAdd(true).
            if (_viewModel.CanAdd())
            {
                if (e.Data.GetDataPresent(DataFormats.FileDrop))
                {
                    string[] filesPaths = (string[])e.Data.GetData(DataFormats.FileDrop);

                    // Dropping a single file asks for confirmation and opens the rename dialog,
                    // the same way the file-dialog path does.
                    if (filesPaths.Length == 1)
                    {
                        if (MessageDispatcher.Show(Language.Translate(037930), Language.Translate(035861), MessageButton.YesNo,
                               MessageImage.Question) == MessageResult.Yes)
                        {
                            try
                            {
                                string filepath = filesPaths[0];
                                string fileName = Path.GetFileNameWithoutExtension(filepath);
                                var extension = Path.GetExtension(filepath);

                                if (!string.IsNullOrEmpty(extension))
                                {
                                    DigitalArchiveRenameFileView digitalArchiveRenameFileView = new DigitalArchiveRenameFileView(fileName);
                                    digitalArchiveRenameFileView.ShowDialog();
                                    if (digitalArchiveRenameFileView.DialogResult == true)
                                    {
                                        fileName = digitalArchiveRenameFileView.NameFile + extension;
                                        _viewModel.NewDigitalArchive(filepath, fileName, digitalArchiveRenameFileView.Description);
                                    }
                                }
                                else
                                {
                                    MessageDispatcher.ViewMessage(
                                        ViewMessageImage.Information,
                                        Language.Translate(037797),
                                        Language.Translate(037927));
                                }
                            }
                            catch (Exception ex)
                            {
                                // Any exception while importing this one file is shown together
                                // with its message, instead of propagating out of the drop
                                // handler.
                                MessageDispatcher.ViewMessage(
                                    ViewMessageImage.Information,
                                    Language.Translate(037797),
                                    Language.Translate(037932) + "\n"
                                    + ex.Message);
                            }
                        }

                        // Returns whatever the answer, so a single file never falls through to the
                        // multi-file branch.
                        return;
                    }

                    var hasError = false;

                    // Several files are confirmed once and imported with their full file names and
                    // an empty description, without a rename dialog. For example, dropping a.pdf,
                    // b and c.txt imports a.pdf and c.txt, skips b, and shows a single message
                    // after the loop.
                    if (MessageDispatcher.Show(Language.Translate(037931), Language.Translate(035861), MessageButton.YesNo,
                           MessageImage.Question) == MessageResult.Yes)
                    {
                        foreach (var filepath in filesPaths)
                        {
                            var fileName = Path.GetFileName(filepath);

                            if (!string.IsNullOrEmpty(System.IO.Path.GetExtension(filepath)))
                            {
                                _viewModel.NewDigitalArchive(filepath, fileName, "");
                            }
                            else
                            {
                                hasError = true;
                            }
                        }

                        if (hasError)
                        {
                            MessageDispatcher.ViewMessage(
                                ViewMessageImage.Information,
                                Language.Translate(037797),
                                Language.Translate(037933));
                        }
                    }
                }
                else if (_viewModel.CanAdd(true))
                {
                    // Asks for the same type key that OnViewPreviewMouseMove used, so a drag from
                    // a view of this class is recognised here. A drop without that data does
                    // nothing.
                    var data = e.Data.GetData(typeof(ObservableCollection<object>));

                    if (data != null)
                    {
                        var dragged = (ObservableCollection<object>)data;

                        if (dragged.Count > 0)
                        {
                            // Both branches call UpdatePath once per dragged archive, with this
                            // view's model as the target.
                            if (dragged.Count == 1)
                            {
                                var dataItem = (DigitalArchive)dragged[0];
                                _viewModel.UpdatePath(dataItem);
                            }
                            else if (dragged.Count > 1)
                            {
                                foreach (DigitalArchive item in dragged)
                                {
                                    _viewModel.UpdatePath(item);
                                }
                            }
                        }
                    }
                }
                else
                {
                    MessageDispatcher.ViewMessage(
                        ViewMessageImage.Information,
                        Language.Translate(037797),
                        Language.Translate(037934));
                }
            }
            else
            {
                MessageDispatcher.ViewMessage(
                    ViewMessageImage.Information,
                    Language.Translate(037797),
                    Language.Translate(037928));
            }
        }

        /// <summary>
        /// Shows the Move cursor whenever CanAdd(true) holds, for shell files as well, and None
        /// otherwise. Marking the event handled stops parent elements from changing the effect.
        /// OnViewDrop still runs its own checks.
        /// </summary>
        private void OnViewDragOver(object sender, DragEventArgs e)
        {
            if (_viewModel.CanAdd(true))
                e.Effects = DragDropEffects.Move;
            else
                e.Effects = DragDropEffects.None;

            e.Handled = true;
        }
    }
}
