/*
 * A WPF user control edits a tax code entity inside a docking layout. It records the layout as
 * built by InitializeComponent as default settings, then saves or restores user layouts through
 * the shared Utils helpers. The Loaded handler is attached once in the constructor, so
 * OnViewLoaded and the layout restore run on first load, while SetBinding only sets the
 * DataContext. Close shuts the hosting DocumentPanel, notifies the view model and raises
 * ViewClosed.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Xpf.Docking;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using RalnoRa.GC.Views;
using RalnoRa.Utils;

namespace RalnoRa.GC.Views
{
  /// <summary>
  /// Interaction logic for XConfigTaxesCodeView.xaml
  /// </summary>
  public partial class XConfigTaxesCodeView : UserControl, IView<XConfigTaxesCodeViewModel>, IViewConfig
  {
    private XConfigTaxesCodeViewModel _viewModel;
    /// <summary>
    /// Default layout snapshot from the constructor, used by LoadSettings and exposed through
    /// DefaultSettings.
    /// </summary>
    private EntityModelSettings _defaultSettings;

    public XConfigTaxesCodeView(XConfigTaxesCodeViewModel ViewModel)
    {
      InitializeComponent();
      this._viewModel = ViewModel;

      // Establecemos los valores por defecto del Layout
      MemoryStream stream = new MemoryStream();
      // The snapshot is taken before the Loaded handler restores any saved layout, so it reflects
      // the XAML layout.
      this.uiLayoutManager.SaveLayoutToStream(stream);
      this._defaultSettings = EntityModelSettings.SaveDefaultSettings(Convert.ToBase64String(stream.ToArray()),
        uiLayoutManager.GetPanelsName(), uiLayoutManager.GetPanelsCount());

      // Subscribed here rather than in SetBinding, so it fires once however often Show is called.
      this.Loaded += View_Loaded;
    }

    private void View_Loaded(object sender, RoutedEventArgs e)
    {
      // Unsubscribing makes the handler one-shot; if the control is reloaded later, it does not
      // restore the layout again.
      this.Loaded -= View_Loaded;
      _viewModel.OnViewLoaded();
      LoadSettings();
    }

    public void SetBinding()
    {
      this.DataContext = this._viewModel;
    }

    public XConfigTaxesCodeViewModel ViewModel
    {
      get { return this._viewModel; }
    }

    #region IView Members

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

    public void Show(object Entity)
    {
      SetBinding();
      // The entity must be an XConfigTaxCodeBE or the cast throws; null is assigned as is.
      _viewModel.TaxeCode = (XConfigTaxCodeBE)Entity;
      this.Visibility = Visibility.Visible;
    }

    public void Show()
    {
      SetBinding();
      this.Visibility = Visibility.Visible;
      // The command parameter carries the same name as the TaxeCode property set by Show(object).
      _viewModel.NewEntity(new CommandParameter("TaxeCode"));
    }

    public void Close()
    {
      // Parent lookup failures are swallowed so the notifications below always run.
      try
      {
        ContentPresenter parent = this.Parent as ContentPresenter;
        if (parent != null)
        {
          DevExpress.Xpf.Docking.DocumentPanel documentPanel = parent.Parent as DevExpress.Xpf.Docking.DocumentPanel;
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

    private void OnViewClosed()
    {
      // Raised only when there are subscribers, with the view model's ViewId as identifier.
      if (ViewClosed != null)
      {
        ViewClosedEventArgs ev = new ViewClosedEventArgs(_viewModel.ViewId);
        this.ViewClosed(this, ev);
      }
    }

    ViewModelBase IView.ViewModel
    {
      get
      {
        return this._viewModel;
      }
    }

    #endregion

    private void UserControl_KeyDown(object sender, KeyEventArgs e)
    {
      // Return moves focus to the next control; Handled is not set, so the key keeps routing.
      if (e.Key == Key.Return)
      {
        Utils.Utils.FocusNext();
      }
    }


    public WindowTypes Type
    {
      get { return WindowTypes.Entity; }
    }

    #region IView Members

    public IView Iview
    {
      get
      {
        return this;
      }
    }

    #endregion

    #region IViewConfig Members

    public object RootGroup
    {
      get
      {
        return this.uiRootGroup;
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
      // This view does not allow including reports, unlike the document-types view.
      get { return false; }
    }

    public object DockLayoutManager
    {
      get
      {
        return this.uiLayoutManager;
      }
    }

    public ViewModelBase ViewModelBase
    {
      get
      {
        return this._viewModel;
      }
    }

    public object ExtraFieldsPanel
    {
      get { return uiLayoutManager.GetItem(Utils.Utils.ExtraFieldsPanelName); }
    }

    public void SaveSettings()
    {
      try
      {
        // Layout bytes are stored as Base64 together with the view model; any exception is
        // ignored.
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
        // Restores with the given mode, defaulting to All, falling back to the constructor
        // snapshot; errors are ignored.
        Utils.Utils.RestoreLayout(uiLayoutManager, _viewModel, loadMode, _defaultSettings);
      }
      catch (Exception)
      {
      }
    }

    public string GetSettingsId()
    {
      // An empty id together with UseViewId false means no per-view settings key is supplied.
      return string.Empty;
    }

    public bool UseViewId => false;

    #endregion

  }
}
