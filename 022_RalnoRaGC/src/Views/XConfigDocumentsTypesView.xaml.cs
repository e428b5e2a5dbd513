/*
 * A WPF user control hosts the document-type configuration view model inside a docking layout. It
 * records the layout as built by InitializeComponent as the default settings, then restores or
 * saves the user's layout through the shared Utils helpers. Show binds the DataContext and hooks a
 * one-shot Loaded handler, so OnViewLoaded and the layout restore wait until the control is
 * loaded. The view model raises requests that the view answers: a document-fields dialog, a flags
 * editor dialog and a documents-tab refresh on the main window. Close shuts the hosting
 * DocumentPanel, notifies the view model and then raises ViewClosed.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Ribbon;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using RalnoRa.GC.Views;
using RalnoRa.GC.Views.CustomControls;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views
{
  /// <summary>
  /// Interaction logic for XConfigDocumentsTypesView.xaml
  /// </summary>
  public partial class XConfigDocumentsTypesView : UserControl, IView<XConfigDocumentsTypesViewModel>, IViewConfig
  {
    private XConfigDocumentsTypesViewModel _viewModel;
    /// <summary>
    /// Snapshot of the layout taken in the constructor; it is exposed through DefaultSettings and
    /// passed to every RestoreLayout call.
    /// </summary>
    private EntityModelSettings _defaultSettings;

    public XConfigDocumentsTypesView(XConfigDocumentsTypesViewModel viewModel)
    {
      InitializeComponent();

      this._viewModel = viewModel;

      // Establecemos los valores por defecto del Layout
      MemoryStream stream = new MemoryStream();
      // This runs before any LoadSettings call, so the snapshot holds the layout from XAML rather
      // than a restored user layout.
      this.uiLayoutManager.SaveLayoutToStream(stream);
      // The default settings combine the serialized layout bytes as Base64 with the panel names
      // and panel count of the layout manager.
      this._defaultSettings = EntityModelSettings.SaveDefaultSettings(Convert.ToBase64String(stream.ToArray()),
        uiLayoutManager.GetPanelsName(), uiLayoutManager.GetPanelsCount());

      this._viewModel.RequestDocumentFields += ShowDocumentFieldsConfig;
      // The cast requires Application.Current.MainWindow to be a MainWindow; any other window type
      // makes the constructor throw InvalidCastException.
      this._viewModel.RefreshDocumentsRequest += ((MainWindow)Application.Current.MainWindow).UpdateDocumentsTab;
      this._viewModel.RequestAdvancedSettings += _viewModel_RequestAdvancedSettings;

    }

    // destructor
    ~XConfigDocumentsTypesView()
    {
      // Disposes the view model only when the garbage collector finalizes this control, not when
      // Close is called.
      _viewModel.Dispose();
    }

    public XConfigDocumentsTypesViewModel ViewModel
    {
      get { return this._viewModel; }
    }

    public event EventHandler<ViewClosedEventArgs> ViewClosed;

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
      SetBinding();
      this.Visibility = Visibility.Visible;
      // Starts a new entity; this view passes null as the command parameter.
      _viewModel.NewEntity(null);
    }

    public void Show(object Entity)
    {
      SetBinding();
      // The entity must be an XConfigDocumentsTypesBE or the cast throws; null passes the cast and
      // is assigned as is.
      _viewModel.DocType = (XConfigDocumentsTypesBE)Entity;
      this.Visibility = Visibility.Visible;
    }

    public void Close()
    {
      // Walks up ContentPresenter then DocumentPanel; any failure here is swallowed so the view
      // model and ViewClosed listeners are still notified below.
      try
      {
        ContentPresenter parent = this.Parent as ContentPresenter;
        if (parent != null)
        {
          DocumentPanel documentPanel = parent.Parent as DocumentPanel;
          if (documentPanel != null)
          {
            documentPanel.Closed = true;
          }
        }
      }
      catch (Exception)
      {
      }

      this._viewModel.OnViewClosed();
      this.OnViewClosed();
    }

    public void SetBinding()
    {
      this.DataContext = this._viewModel;
      // Each SetBinding call adds the Loaded handler, and the handler removes itself on first run.
      this.Loaded += View_Loaded;
    }

    private void View_Loaded(object sender, RoutedEventArgs e)
    {
      this.Loaded -= View_Loaded;
      _viewModel.OnViewLoaded();
      // Layout is restored after the view model's OnViewLoaded has run.
      LoadSettings();
    }

    private void OnViewClosed()
    {
      // The null check skips raising when nobody subscribed; the event args carry the view model's
      // ViewId.
      if (ViewClosed != null)
      {
        ViewClosedEventArgs ev = new ViewClosedEventArgs(_viewModel.ViewId);
        this.ViewClosed(this, ev);
      }
    }

    public WindowTypes Type { get { return WindowTypes.Entity; } }

    ViewModelBase IView.ViewModel
    {
      get
      {
        return this._viewModel;
      }
    }

    public IView Iview
    {
      get
      {
        return this;
      }
    }

    public EntityModelSettings DefaultSettings
    {
      get
      {
        return this._defaultSettings;
      }
    }

    public bool AllowIncludeReports
    {
      get { return true; }
    }

    public ViewModelBase ViewModelBase
    {
      get
      {
        return this._viewModel;
      }
    }

    public void SaveSettings()
    {
      try
      {
        // Serializes the current docking layout to Base64 and hands it with the view model to
        // SaveViewSettings; errors are ignored.
        MemoryStream stream = new MemoryStream();
        uiLayoutManager.SaveLayoutToStream(stream);
        Utils.Utils.SaveViewSettings(uiLayoutManager, _viewModel, Convert.ToBase64String(stream.ToArray()));
      }
      catch (Exception)
      {
      }
    }

    public void LoadSettings(LoadSettingsMode loadMode = LoadSettingsMode.All)
    {
      try
      {
        Utils.Utils.RestoreLayout(uiLayoutManager, _viewModel, loadMode, _defaultSettings);
      }
      catch (Exception)
      {
      }
    }

    public string GetSettingsId()
    {
      return string.Empty;
    }

    public bool UseViewId => false;

    /// <summary>
    /// Opens the fields dialog modally with the request's view model. Only a true dialog result
    /// marks the request handled and returns VisibleFields; false or null leaves the args
    /// untouched.
    /// </summary>
    private void ShowDocumentFieldsConfig(object sender, RequestDocumentFieldsEventArgs e)
    {
      DocumentFieldsConfigView _documentFieldsConfigView = new DocumentFieldsConfigView(e.ViewModel);
      if (_documentFieldsConfigView.ShowDialog().GetValueOrDefault())
      {
        e.Handled = true;
        e.VisibleFields = _documentFieldsConfigView.VisibleFields;
      }
    }

    private void ShowAdvancedOptions(object sender, RoutedEventArgs e)
    {
      // The click is routed through the view model, which raises RequestAdvancedSettings back to
      // the handler below.
      _viewModel.OnRequestAdvancedSettings();
    }

    private void _viewModel_RequestAdvancedSettings(object sender, RequestEventArgsViewModel e)
    {
      // The editor receives the flags enum type and the current DocumentsFlags value widened to
      // long.
      BitwiseControl bitwise = new BitwiseControl
      {
        Source = typeof(DocumentsFlags),
        EditValue = (long)_viewModel.DocType.DocumentsFlags
      };

      GenericDialogView dialog = new GenericDialogView(bitwise, RalnoRa.Utils.Localization.Language.Translate(44586), ((dxWindow) =>
      {
        // Runs only when the dialog's accept callback fires; cancelling leaves
        // DocType.DocumentsFlags unchanged and the request unhandled.
        _viewModel.DocType.DocumentsFlags = (DocumentsFlags)bitwise.EditValue;
        dxWindow.DialogResult = true;
        e.Handled = true;
      }), resizable: true);

      // Manual sizing is needed for the fixed 450 by 450 size to take effect instead of sizing to
      // content.
      dialog.SizeToContent = SizeToContent.Manual;
      dialog.Width = 450;
      dialog.Height = 450;

      dialog.ShowDialog();
    }

    public object DockLayoutManager
    {
      get
      {
        return this.uiLayoutManager;
      }
    }

    public object RootGroup
    {
      get
      {
        return this.uiRootGroup;
      }
    }

    public object ExtraFieldsPanel
    {
      // Looks up the docking item by the shared panel name from Utils.
      get { return uiLayoutManager.GetItem(Utils.Utils.ExtraFieldsPanelName); }
    }
  }
}
