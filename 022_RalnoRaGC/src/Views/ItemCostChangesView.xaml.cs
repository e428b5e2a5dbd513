/*
 * A WPF user control that shows two grids, item cost changes and price lines, and answers requests
 * raised by its view model by refreshing grids, opening modal dialogs and returning the visible
 * rows. The view-model constructor subscribes to those requests and sets the DataContext, and the
 * finalizer removes the same subscriptions. On first Loaded it attaches validation to every cost
 * column, configures the checkbox and colored columns, takes a snapshot of the default dock
 * layout, then calls OnViewLoaded and LoadSettings. Close saves configurations, marks the hosting
 * DocumentPanel closed and raises ViewClosed.
 */
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Docking.Base;
using DevExpress.Xpf.Grid;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Threading.Tasks;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Utils;
using RalnoRa.GC.Utils;
using static RalnoRa.Utils.Localization;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;
using RalnoRa.Entities;
using System.IO;
using RalnoRa.Framework;
using System.Threading.Tasks.Schedulers;

namespace RalnoRa.GC.Views
{
  public partial class ItemCostChangesView : UserControl, IView<ItemCostChangesViewModel>, IViewConfig
  {
    /// <summary>
    /// Null when the parameterless constructor was used; the Loaded handler, Close and most
    /// handlers dereference it without a check, so they expect the view-model constructor.
    /// </summary>
    private ItemCostChangesViewModel _viewModel;
    /// <summary>
    /// Null until the first Loaded; it holds the layout built from XAML, not the restored one, and
    /// is passed to RestoreLayout and exposed through DefaultSettings.
    /// </summary>
    private EntityModelSettings _defaultSettings;

    public ItemCostChangesView()
    {
      InitializeComponent();

      // The handler removes itself when it runs, so column setup and the default-layout snapshot
      // happen once even if Loaded fires again.
      this.Loaded += new RoutedEventHandler(ItemCostChangesView_Loaded);
    }
    
    public ItemCostChangesView(ItemCostChangesViewModel viewModel)
      : this()
    {
      _viewModel = viewModel;
      // Each subscription added here has a matching removal in the finalizer, so a new event needs
      // both lines.
      _viewModel.FilterDataUpdated += _viewModel_FilterDataUpdated;
      _viewModel.ShenenigansRequest += _viewModel_ShenenigansRequest;
      _viewModel.ItemCostDataChanged += _viewModel_ItemCostDataChanged;
      _viewModel.ShowItemPricesSchedulerRequest += _viewModel_ShowItemPricesSchedulerRequest;
      _viewModel.QuickFilterRequest += viewModel_QuickFilterRequest;
      _viewModel.ManageFiltersRequest += viewModel_ManageFiltersRequest;
      _viewModel.GetVisibleDataRequest += viewModel_GetVisibleDataRequest;
      _viewModel.ShowItemPriceChangesProgressDialog += _viewModel_ShowItemPriceChangesProgressDialog;
      _viewModel.RefreshPriceLineRequest += _viewModel_RefreshPriceLineRequest;
      
      _viewModel.SelectItemAttributeRequest += _viewModel_SelectItemAttributeRequest;

      DataContext = _viewModel;
    }

    /// <summary>
    /// With the parameterless constructor, _viewModel is null and there is nothing to
    /// unsubscribe.
    /// </summary>
    ~ItemCostChangesView()
    {
      if (_viewModel == null)
        return;
      _viewModel.FilterDataUpdated -= _viewModel_FilterDataUpdated;
      _viewModel.ShenenigansRequest -= _viewModel_ShenenigansRequest;
      _viewModel.ItemCostDataChanged -= _viewModel_ItemCostDataChanged;
      _viewModel.ShowItemPricesSchedulerRequest -= _viewModel_ShowItemPricesSchedulerRequest;
      _viewModel.QuickFilterRequest -= viewModel_QuickFilterRequest;
      _viewModel.ManageFiltersRequest -= viewModel_ManageFiltersRequest;
      _viewModel.GetVisibleDataRequest -= viewModel_GetVisibleDataRequest;
      _viewModel.ShowItemPriceChangesProgressDialog -= _viewModel_ShowItemPriceChangesProgressDialog;
      _viewModel.RefreshPriceLineRequest -= _viewModel_RefreshPriceLineRequest;

      _viewModel.SelectItemAttributeRequest -= _viewModel_SelectItemAttributeRequest;
    }

    private void _viewModel_RefreshPriceLineRequest(object sender, EventArgs e)
    {
      uiPricesLinesGrid.RefreshData();
    }

    private void _viewModel_SelectItemAttributeRequest(object sender, SelectItemAttributeEventArgs e)
    {
      // The dialog must be created on the application dispatcher; when called from another thread,
      // Invoke blocks that thread until the modal dialog closes.
      if (Application.Current.Dispatcher.CheckAccess())
      {
        var itemAttributeView = new SelectItemAttributeView(e);
        itemAttributeView.ShowDialog();
      }
      else
      {
        Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
          var itemAttributeView = new SelectItemAttributeView(e);
          itemAttributeView.ShowDialog();
        }));
      }
    }

    /// <summary>
    /// Shows the progress dialog on a separate STA thread so its ShowDialog loop does not block the
    /// thread raising the event, and hands the view model a CancellationTokenSource through e,
    /// whose cancellation closes the dialog.
    /// </summary>
    private void _viewModel_ShowItemPriceChangesProgressDialog(object sender, ItemPriceProgressEventArgs e)
    {
      // One STA thread, which WPF needs to create and run a window; the dialog gets its own
      // dispatcher on that thread.
      var guiScheduler = new StaTaskScheduler(1);
      Task _task = null;
      ItemPriceChangesProgressDialog dialog = null;
      bool cancelled = false;
      // Runs on the scheduler thread; the progress events are wired to the dialog only while
      // ShowDialog is running and are removed once it returns.
      Action showDialog = () =>
      {
        dialog = new ItemPriceChangesProgressDialog(e);

        _viewModel.ReportProgressRequest += dialog.ViewModel_ProgressChanged;
        _viewModel.SetProgressMaximum += dialog.ViewModel_SetProgressMaximum;

        // If cancellation came before this point, the dialog is built but never shown, and the
        // subscriptions are removed straight away.
        if (!cancelled)
          dialog.ShowDialog();

        _viewModel.ReportProgressRequest -= dialog.ViewModel_ProgressChanged;
        _viewModel.SetProgressMaximum -= dialog.ViewModel_SetProgressMaximum;
      };
      // Runs on whatever thread calls Cancel, so Close is posted to the dialog's own dispatcher
      // instead of being called directly.
      Action closeDialog = () =>
      {
        cancelled = true;
        if (dialog != null)
        {
          dialog.Dispatcher.BeginInvoke(new Action(delegate { dialog.Close(); }), new object[] { });
        }
        else if (_task != null)
        {
          _task.ContinueWith(t => t.Dispose());
        }
      };
      // Only reports failure: a faulted task shows a translated message plus the exception text
      // and is logged; normal completion does nothing.
      Action<Task> onTaskCompleted = (task) =>
      {
        if (task.Exception != null)
        {
          MessageDispatcher.Show(Language.Translate(44135) + " " + task.Exception.Message);
          Log.Write(task.Exception);
        }
      };

      var tokenSource = new CancellationTokenSource();
      var token = tokenSource.Token;

      // Cancelling the token closes the dialog on its own dispatcher. If the dialog hasn't been
      // created yet, it is not shown and the pending task is disposed once it completes.
      token.Register(closeDialog);
      // The view model keeps this source; calling Cancel on it is how the dialog gets dismissed.
      e.CancellationToken = tokenSource;

      _task = new Task(showDialog);
      _task.ContinueWith(onTaskCompleted);
      _task.Start(guiScheduler);
      // Pauses the raising thread for 100 ms after starting the task; progress events raised
      // before showDialog subscribes reach no dialog.
      Thread.Sleep(100);
    }

    private void viewModel_QuickFilterRequest(object sender, EventArgs e)
    {
      // The filter dialog works on the item cost grid directly, together with the view model's
      // model type.
      var filterView = new FastFilterView(uiItemCostGrid, _viewModel.ModelType);

      filterView.ShowDialog();
    }

    private void viewModel_ManageFiltersRequest(object sender, EventArgs e)
    {
      var filterView = new FilterManagerView(_viewModel, false);

      filterView.ShowDialog();
    }

    private void _viewModel_ShowItemPricesSchedulerRequest(object sender, EventArgs e)
    {
      new ItemPricesSchedulerView(_viewModel).ShowDialog();
    }

    private void _viewModel_ItemCostDataChanged(object sender, EventArgs e)
    {
      // Invoke runs the refresh on the grid's thread and waits for it, so the event can be raised
      // from a background thread.
      uiItemCostGrid.Dispatcher.Invoke(new Action(() =>
      {
        uiItemCostGrid.RefreshData();
      }));
    }

    private void _viewModel_FilterDataUpdated(object sender, EventArgs e)
    {
      uiPricesLinesGrid.RefreshData();
    }

    private void _viewModel_ShenenigansRequest(object sender, EventArgs e)
    {
      // Validates the grid's active cell editor, so ItemCostCellValueValidate runs on a value
      // still being edited.
      uiItemCostGrid.View.ValidateEditor();
    }

    void ItemCostChangesView_Loaded(object sender, RoutedEventArgs e)
    {
      var columns = uiItemCostGrid.Columns;

      // Every column, not only the editable ones, sends its validation to
      // ItemCostCellValueValidate.
      foreach (var col in ((System.Collections.ObjectModel.Collection<GridColumn>)columns))
      {
        col.Validate += new GridCellValidationEventHandler(ItemCostCellValueValidate);
      }

      var column = uiItemCostGrid.Columns.GetColumnByFieldName(nameof(ItemCostChange.IgnoreUpdate));
      if (column != null)
      {
        // The checkbox header comes from the grid's resources; the commit helper's attached
        // property is set to true so the checkbox value is committed on change.
        column.HeaderTemplate = (DataTemplate)uiItemCostGrid.FindResource("CheckBoxColumnHeader");
        column.AllowMoving = DevExpress.Utils.DefaultBoolean.True;
        column.AllowSorting = DevExpress.Utils.DefaultBoolean.True;
        column.AllowGrouping = DevExpress.Utils.DefaultBoolean.True;
        column.AllowResizing = DevExpress.Utils.DefaultBoolean.True;
        column.AllowColumnFiltering = DevExpress.Utils.DefaultBoolean.True;
        column.SetValue(GridColumCommitHelper.CommitOnValueChangedProperty, true);
        column.HorizontalHeaderContentAlignment = HorizontalAlignment.Center;
      }
      // The pattern match skips this block when the price lines grid has no IsSelected column.
      if (uiPricesLinesGrid.Columns.GetColumnByFieldName(nameof(ItemPriceLines.IsSelected)) is GridColumn column2)
      {
        column2.HeaderTemplate = (DataTemplate)uiPricesLinesGrid.FindResource("CheckBoxColumnHeader");
        column2.AllowSorting = DevExpress.Utils.DefaultBoolean.True;
        column2.AllowGrouping = DevExpress.Utils.DefaultBoolean.True;
        column2.AllowResizing = DevExpress.Utils.DefaultBoolean.True;
        column2.AllowColumnFiltering = DevExpress.Utils.DefaultBoolean.True;
        column2.AllowColumnFiltering = DevExpress.Utils.DefaultBoolean.True;
        column2.SetValue(GridColumCommitHelper.CommitOnValueChangedProperty, true);
        column2.HorizontalHeaderContentAlignment = HorizontalAlignment.Center;
      }

      var newValueColumn = uiItemCostGrid.Columns.GetColumnByFieldName(nameof(ItemCostChange.NewValue));
      if (newValueColumn != null)
      {
        // The style is looked up in uiBarManager's resources, so it must be defined where that
        // element can reach it.
        newValueColumn.CellStyle = (Style)uiBarManager.FindResource("ColoredCellStyle");
      }
      var percentageValueColumn = uiItemCostGrid.Columns.GetColumnByFieldName(nameof(ItemCostChange.NewValuePercentage));
      if (percentageValueColumn != null)
      {
        percentageValueColumn.CellStyle = (Style)uiBarManager.FindResource("ColoredCellStyle");
      }

      // The layout is serialized to Base64 before LoadSettings runs, so the snapshot records the
      // XAML layout and not the user's saved one.
      MemoryStream stream = new MemoryStream();
      uiLayoutManager.SaveLayoutToStream(stream);

      _defaultSettings = EntityModelSettings.SaveDefaultSettings(Convert.ToBase64String(stream.ToArray()), uiLayoutManager.GetPanelsName(), uiLayoutManager.GetPanelsCount());
      this.Loaded -= new RoutedEventHandler(ItemCostChangesView_Loaded);
      _viewModel.OnViewLoaded();
      LoadSettings();
    }

    /// <summary>
    /// Collects the entities behind all data rows that pass the current filter, including those
    /// inside collapsed groups, in visible order; it runs on the grid's dispatcher, so a background
    /// thread can call it.
    /// </summary>
    private List<ItemCostChange> viewModel_GetVisibleDataRequest(object sender, EventArgs e)
    {
      var entityList = new List<ItemCostChange>();

      uiItemCostGrid.Dispatcher.Invoke(new Action(() =>
      {
        // GetDataRowHandles also calls Dispatcher.Invoke; on the dispatcher's own thread that call
        // runs at once, so the nesting does not deadlock.
        foreach (int handle in GetDataRowHandles())
        {
          var row = (ItemCostChange)uiItemCostGrid.GetRow(handle);
          entityList.Add(row);
        }
      }));

      return entityList;
    }

    private void ApplyMarginBt_Click(object sender, RoutedEventArgs e)
    {
      _viewModel.ApplyMargin();
    }

    #region IView Members

    /// <summary>
    /// Retorna o DataContext como uma instância de um ViewModel.
    /// </summary>
    /// <value>Retorna uma instância de <see cref="ItemCostChangesViewModel" />.</value>
    public ItemCostChangesViewModel ViewModel
    {
      get { return _viewModel; }
    }

    /// <summary>
    /// Retorna a <see cref="RibbonControl" /> membro da instância da View.
    /// </summary>
    /// <value>Retorna uma instância de <see cref="object" /> que representa a propriedade <see cref="RibbonControl" />.</value>
    public object Ribbon
    {
      get { return MainRibbon; }
    }

    /// <summary>
    /// Retorna o identificador único da View.
    /// </summary>
    /// <value>Retorna uma instância de <see cref="string" /> que representa o identificador único da View.</value>
    public string ViewId
    {
      get { return _viewModel.ViewId; }
    }

    /// <summary>
    /// Exibe a View.
    /// </summary>
    public void Show()
    {
      DataContext = _viewModel;

      this.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Exibe a View.
    /// </summary>
    /// <param name="Entity">Entidade.</param>
    public void Show(object Entity)
    {
      DataContext = _viewModel;

      this.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Fecha a View guardando as configurações.
    /// </summary>
    public void Close()
    {

      try
      {
        // Any exception from saving or from the panel lookup is swallowed, so OnViewClosed below
        // still runs.
        _viewModel.SaveConfigurations();

        // The control is expected to sit in a ContentPresenter inside a DocumentPanel; under any
        // other parent, no panel is marked closed.
        DocumentPanel parent = (Parent as ContentPresenter)?.Parent as DocumentPanel;

        if (parent != null)
          parent.Closed = true;
      }
      catch (Exception) { }

      _viewModel.OnViewClosed();
      OnViewClosed();
    }

    private void OnViewClosed()
    {
      // ViewClosed is raised only when something subscribed, with the view model's ViewId in the
      // event args.
      if (ViewClosed != null)
      {
        var args = new ViewClosedEventArgs(_viewModel.ViewId);
        ViewClosed(this, args);
      }
    }
    #endregion

    #region IView Members

    ViewModelBase IView.ViewModel
    {
      get { return _viewModel; }
    }

    public WindowTypes Type
    {
      get { return WindowTypes.Entity; }
    }
    #endregion

    public event EventHandler<ViewClosedEventArgs> ViewClosed;

    /// <summary>
    /// The value is valid unless the view model returns a non-empty error text; if the check
    /// throws, the message is shown and the value still counts as valid.
    /// </summary>
    private void ItemCostCellValueValidate(object sender, GridCellValidationEventArgs e)
    {
      e.IsValid = true;

      try
      {
        var error = _viewModel.ValidateItemCostValue(e.Column.FieldName, e.Value);

        if (!string.IsNullOrEmpty(error))
        {
          e.ErrorContent = error;
          e.IsValid = false;
        }
      }
      catch (Exception ex)
      {
        MessageDispatcher.Show(ex.Message);
      }
    }

    private List<int> GetDataRowHandles()
    {
      List<int> rowHandles = new List<int>();
      uiItemCostGrid.Dispatcher.Invoke(new Action(() =>
      {
        // Example: grouped by one column, group A expanded with 2 rows and group B collapsed with
        // 3; visible rows are A, two data rows and B, giving 2 handles here plus 3 from
        // GetDataRowHandlesInGroup(B), so 5.
        for (int i = 0; i < uiItemCostGrid.VisibleRowCount; i++)
        {
          int rowHandle = uiItemCostGrid.GetRowHandleByVisibleIndex(i);

          if (uiItemCostGrid.IsGroupRowHandle(rowHandle))
          {
            // An expanded group's header is skipped because its children come up later as visible
            // rows; only a collapsed group needs its rows collected.
            if (!uiItemCostGrid.IsGroupRowExpanded(rowHandle))
            {
              rowHandles.AddRange(GetDataRowHandlesInGroup(rowHandle));
            }
          }
          else
          {
            rowHandles.Add(rowHandle);
          }
        }
      }));

      return rowHandles;
    }

    /// <summary>
    /// Recursion takes in every data row under the group at any depth, whether the inner groups are
    /// expanded or not.
    /// </summary>
    private List<int> GetDataRowHandlesInGroup(int groupRowHandle)
    {
      List<int> rowHandles = new List<int>();

      for (int i = 0; i < uiItemCostGrid.GetChildRowCount(groupRowHandle); i++)
      {
        int rowHandle = uiItemCostGrid.GetChildRowHandle(groupRowHandle, i);

        if (uiItemCostGrid.IsGroupRowHandle(rowHandle))
        {
          rowHandles.AddRange(GetDataRowHandlesInGroup(rowHandle));
        }
        else
        {
          rowHandles.Add(rowHandle);
        }
      }

      return rowHandles;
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
        return _defaultSettings;
      }
    }

    public bool AllowIncludeReports
    {
      get { return false; }
    }

    public ViewModelBase ViewModelBase
    {
      get
      {
        return _viewModel;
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
        // The current layout is serialized and saved through Utils.Utils.SaveViewSettings; any
        // failure is ignored and the view keeps working.
        MemoryStream stream = new MemoryStream();
        uiLayoutManager.SaveLayoutToStream(stream);

        Utils.Utils.SaveViewSettings(uiLayoutManager, _viewModel, Convert.ToBase64String(stream.ToArray()));
      }
      catch (Exception) { }
    }

    public void LoadSettings(LoadSettingsMode loadMode = LoadSettingsMode.All)
    {
      try
      {
        // A failed restore is ignored, so the layout from XAML stays in place.
        Utils.Utils.RestoreLayout(uiLayoutManager, _viewModel, loadMode, _defaultSettings);
      }
      catch (Exception) { }
    }

    public string GetSettingsId()
    {
      // Returns an empty settings id; UseViewId below also returns false.
      return string.Empty;
    }

    public bool UseViewId
    {
      get { return false; }
    }

    public object DockLayoutManager
    {
      get { return uiLayoutManager; }
    }

    public object RootGroup
    {
      get { return uiRootGroup; }
    }
    private void ApplyPriceBt_Click(object sender, RoutedEventArgs e)
    {
      _viewModel.ApplyPrice();
    }

    private void uiApplyWarehouseBt_Click(object sender, RoutedEventArgs e)
    {
      _viewModel.ApplyWarehouseFilter();
    }

    /// <summary>
    /// Evento despoletado quando o utilizador faz check no checkbox da selecçao da alteração de taxa
    /// </summary>
    private void EnableChangeTax(object sender, RoutedEventArgs e)
    {
      // The NewTax column must exist, because the result of FirstOrDefault is used without a null
      // check; it is shown at visible position 3.
      GridColumn column = uiItemCostGrid.Columns.FirstOrDefault(x => x.FieldName.Equals(nameof(ItemCostChange.NewTax)));
      column.Visible = true;
      column.VisibleIndex = 3;
    }
    /// <summary>
    /// Evento despoletado quando o utilizador faz uncheck no checkbox da selecçao da alteração de taxa
    /// </summary>
    private void DisableChangeTax(object sender, RoutedEventArgs e)
    {
      var column = uiItemCostGrid.Columns.FirstOrDefault(x => x.FieldName.Equals(nameof(ItemCostChange.NewTax)));
      column.Visible = false;
    }

    private void uiApplyTaxBt_Click(object sender, RoutedEventArgs e)
    {
      _viewModel.ApplyTax();
    }
    private void uiItemCostView_CellValueChanged(object sender, CellValueChangedEventArgs e)
    {
      // Only edits to NewTax are passed on: the view model gets the edited row, then the whole
      // grid is refreshed to show the row's current values.
      if (e.Column.FieldName.Equals(nameof(ItemCostChange.NewTax)))
      {
        _viewModel.ItemCostChange_NewTaxChanged((ItemCostChange)e.Row);
        uiItemCostGrid.RefreshData();
      }
    }
  }
}
