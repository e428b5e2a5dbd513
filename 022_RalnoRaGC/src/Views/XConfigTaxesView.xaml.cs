/*
 * A WPF user control edits a tax entity in a docking layout. It also lets the user maintain the
 * list of tax exemption reasons in a separate dialog. The layout built by InitializeComponent is
 * recorded as default settings, and the Loaded handler attached once in the constructor runs
 * OnViewLoaded and then restores the saved layout. Close shuts the hosting DocumentPanel, detaches
 * the view model's presenter from SubscriberManager, then notifies the view model and ViewClosed
 * listeners.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Xpf.Docking;
using RalnoRa.GC.Views.CustomControls;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using RalnoRa.Utils;
using RalnoRa.Presenter;

namespace RalnoRa.GC.Views
{
  /// <summary>
  /// Interaction logic for XConfigTaxesView.xaml
  /// </summary>
  public partial class XConfigTaxesView : UserControl, IView<XConfigTaxesViewModel>, IViewConfig
  {
    private XConfigTaxesViewModel _viewModel;
    /// <summary>
    /// Default layout snapshot from the constructor, used by LoadSettings and exposed through
    /// DefaultSettings.
    /// </summary>
    private EntityModelSettings _defaultSettings;

    public XConfigTaxesView(XConfigTaxesViewModel ViewModel)
    {
      InitializeComponent();
      this._viewModel = ViewModel;

      // Establecemos los valores por defecto del Layout
      MemoryStream stream = new MemoryStream();
      // Taken before the Loaded handler restores settings, so it holds the XAML layout.
      this.uiLayoutManager.SaveLayoutToStream(stream);
      this._defaultSettings = EntityModelSettings.SaveDefaultSettings(Convert.ToBase64String(stream.ToArray()),
        uiLayoutManager.GetPanelsName(), uiLayoutManager.GetPanelsCount());

      this.Loaded += View_Loaded;
    }

    private void View_Loaded(object sender, RoutedEventArgs e)
    {
      // Unsubscribing first keeps the restore to the first load only.
      this.Loaded -= View_Loaded;
      _viewModel.OnViewLoaded();
      LoadSettings();
    }

    public void SetBinding()
    {
      this.DataContext = this._viewModel;
    }

    public XConfigTaxesViewModel ViewModel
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
      // The entity must be an XConfigTaxesBE or the cast throws; null is assigned unchanged.
      _viewModel.Taxe = (XConfigTaxesBE)Entity;
      this.Visibility = Visibility.Visible;
    }

    public void Show()
    {
      SetBinding();
      this.Visibility = Visibility.Visible;
      // The command parameter names the Taxe property that Show(object) sets.
      _viewModel.NewEntity(new CommandParameter("Taxe"));
    }

    public void Close()
    {
      // Failures while finding the DocumentPanel are swallowed, so the detach and notifications
      // still run.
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

      // The presenter is detached before the view model and listeners learn of the close.
      SubscriberManager.Detach(this._viewModel.Presenter);
      this._viewModel.OnViewClosed();
      this.OnViewClosed();
    }

    private void OnViewClosed()
    {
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
      // Return advances focus with FocusNext without marking the key handled.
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
      // Reports cannot be included from this view.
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
        // The current layout is saved as Base64 through SaveViewSettings; exceptions are ignored.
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
        // Restores with the requested mode, default All, passing the constructor snapshot;
        // exceptions are ignored.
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

    #endregion

    private void uiReasonExemptionEdit_Click(object sender, RoutedEventArgs e)
    {
      // The presenter is kept in a local so the exemption list can be reread from it after the
      // dialog closes.
      var presenter = new TaxExemptionsPresenter();
      var viewmodel = new GenericCrudViewModel<TaxExemption>(presenter);
      var view = new GenericCrudView(viewmodel);
      // ShowDialog blocks until the CRUD dialog is closed.
      view.ShowDialog();
      // The list is reloaded on every close, whatever the dialog result, so additions or edits
      // made in the dialog appear.
      _viewModel.ReasonExemption = presenter.GetAllTaxExemptions();
      if (viewmodel.SelectedObject != null)
      {
        // The selected exemption's Description becomes the ExemptionKeyId. With no selection the
        // key is left as it was.
        _viewModel.ExemptionKeyId = viewmodel.SelectedObject.Description;
        // The change notification is raised explicitly by property name so bindings on
        // ExemptionKeyId refresh.
        _viewModel.RaisePropertyChanged("ExemptionKeyId");
      }
    }

  }
}
