using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Model;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The CRM screen (the ribbon's CRM button, registered with CrmViewFactory): the list of customers, narrowed by a
    /// saved customer query (CrmQueryGeneratorView's "WHERE KEYID IN (...)") and a search text, and beside it the panels
    /// of the chosen customer (CurrentCustomer): the default views of the CRM view models registered in
    /// Services.CrmViewService, then the reports and charts of the CRM panels dialog (CrmViewConfig), in their order.
    /// The panels are handed to the screen (ViewManager) to be built when first shown; each follows CurrentCustomer.
    /// A customer's code changed (on the customer or its contacts) reloads the list under the new code.
    /// </summary>
    public class CrmViewModel : ViewModelBase
    {
        public static event EventHandler<CustomerKeyIdEditedArgs> CustomerKeyIdEdited;

        public static void OnCustomerKeyIdEdited(object sender, CustomerKeyIdEditedArgs args)
        {
            CustomerKeyIdEdited?.Invoke(sender, args);
        }

        private readonly CrmQuery _defaultQuery;
        private readonly List<ViewModelBase> _linkedViews = new List<ViewModelBase>();
        /// <summary>The panels of the configuration shown now: a copy of each stored panel under its view's id.</summary>
        private readonly Dictionary<CrmViewPanel, CrmViewPanel> _configPanels = new Dictionary<CrmViewPanel, CrmViewPanel>();
        private CrmViewConfig _crmViewConfig;
        private CrmQuery _currentCustomerQuery;
        private List<Entity> _queryCustomers = new List<Entity>();
        private ObservableCollection<Entity> _customers = new ObservableCollection<Entity>();
        private Entity _currentCustomer;
        private string _searchText = string.Empty;
        private bool _linkedViewsCreated;

        /// <summary>Asks the screen to put the panel of a view at a place (1: the first).</summary>
        public event EventHandler<CheckPanelOrderArgs> CheckPanelOrder;

        /// <summary>Asks the screen to close the panel of a view.</summary>
        public event EventHandler<ClosePanelArgs> ClosePanel;

        /// <summary>Every panel has been handed to the screen.</summary>
        public event EventHandler ViewsLoaded;

        public CrmViewModel()
        {
            _defaultQuery = new CrmQuery { Description = Language.Translate(34575), Query = "WHERE 1 = 1", Type = CrmQuery.QueryType.ListView };
            _currentCustomerQuery = _defaultQuery;
            _crmViewConfig = ConfigHelper.Load<CrmViewConfig>(SecondaryIdMode.Type) ?? new CrmViewConfig();
            CustomerColumns = LoadCustomerColumns();
            // A screen kept in the cache makes its panels when it is first shown.
            ViewLoaded += (s, e) =>
            {
                if (!_linkedViewsCreated && ViewManager != null)
                    SetupLinkedViews();
            };
            CustomerKeyIdEdited += (s, e) => RefreshList();
            RefreshList();
        }

        #region Properties

        /// <summary>The screen the panels are handed to (PreloadView).</summary>
        public IViewManager ViewManager { get; set; }

        /// <summary>The customer the panels show.</summary>
        public Entity CurrentCustomer
        {
            get { return _currentCustomer; }
            set
            {
                _currentCustomer = value;
                RaisePropertyChanged("CurrentCustomer");
            }
        }

        /// <summary>The customers of the chosen query that match the search text.</summary>
        public ObservableCollection<Entity> Customers
        {
            get { return _customers; }
            private set { _customers = value; RaisePropertyChanged("Customers"); }
        }

        /// <summary>The columns of the customers' list, with the widths the user left them at.</summary>
        public ObservableCollection<Column> CustomerColumns { get; private set; }

        /// <summary>The queries the list may be narrowed by: every customer first, then the saved customer queries.</summary>
        public List<CrmQuery> QueryListCustomers
        {
            get
            {
                var list = new List<CrmQuery> { _defaultQuery };
                try
                {
                    list.AddRange(new CrmQueryProvider().GetAll().Where(x => x.Type == CrmQuery.QueryType.ListView));
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                }
                return list;
            }
        }

        /// <summary>The query the list is narrowed by (null: every customer).</summary>
        public CrmQuery CurrentCustomerQuery
        {
            get { return _currentCustomerQuery; }
            set
            {
                _currentCustomerQuery = value ?? _defaultQuery;
                RaisePropertyChanged("CurrentCustomerQuery");
                RefreshList();
            }
        }

        /// <summary>The CRM panels dialog's configuration (set anew when the dialog saves it).</summary>
        public CrmViewConfig CrmViewConfig
        {
            get { return _crmViewConfig; }
            set { _crmViewConfig = value ?? new CrmViewConfig(); }
        }

        /// <summary>The configured panels shown now, each under the id of its view (the screen's panel tag).</summary>
        public List<CrmViewPanel> CrmViews
        {
            get { return _configPanels.Values.ToList(); }
        }

        #endregion

        #region Customers' list

        /// <summary>Reads the customers of the chosen query again and applies the search text.</summary>
        public void RefreshList()
        {
            List<Entity> all = GlobalVars.GlobalListEntity ?? new List<Entity>();
            HashSet<string> keys = QueryKeys(_currentCustomerQuery);
            _queryCustomers = keys == null ? all.ToList() : all.Where(x => x.KeyId != null && keys.Contains(x.KeyId)).ToList();
            SearchFilter(_searchText);
        }

        /// <summary>The codes of the customers a saved query selects (null: the query selects every customer).</summary>
        private static HashSet<string> QueryKeys(CrmQuery query)
        {
            if (query == null || string.IsNullOrWhiteSpace(query.Query) || query.Query == "WHERE 1 = 1")
                return null;
            var keys = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
            try
            {
                DataTable table = Db.CurrentDatabase.GetDataTable("SELECT KeyId FROM Entities " + query.Query);
                if (table != null)
                    foreach (DataRow row in table.Rows)
                        keys.Add(row[0].ToString());
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
            return keys;
        }

        /// <summary>Shows the customers of the query whose code, name, VAT number, city, phone or e-mail hold the text.</summary>
        public void SearchFilter(string text)
        {
            _searchText = text ?? string.Empty;
            string search = _searchText.Trim();
            IEnumerable<Entity> found = _queryCustomers;
            if (search.Length > 0)
                found = found.Where(x => new[] { x.KeyId, x.Name, x.Vat, x.City, x.Phone1, x.MobilePhone1, x.Email1 }
                    .Any(v => v != null && v.IndexOf(search, StringComparison.InvariantCultureIgnoreCase) >= 0));
            Customers = new ObservableCollection<Entity>(found);
            if (_currentCustomer == null && Customers.Count > 0)
                CurrentCustomer = Customers[0];
        }

        /// <summary>Reloads the saved queries (after one was made) while keeping the one chosen.</summary>
        public void RefreshCustomerQueries()
        {
            RaisePropertyChanged("QueryListCustomers");
        }

        /// <summary>Moves the chosen customer through the list (the customer panel's first, previous, next, last).</summary>
        public void Navigate(CommandParameter param)
        {
            if (Customers.Count == 0 || param == null)
                return;
            int index = _currentCustomer == null ? -1 : Customers.IndexOf(_currentCustomer);
            switch (param.Action)
            {
                case "first":
                    index = 0;
                    break;
                case "previous":
                    index = Math.Max(0, index - 1);
                    break;
                case "next":
                    index = Math.Min(Customers.Count - 1, index + 1);
                    break;
                case "last":
                    index = Customers.Count - 1;
                    break;
                default:
                    return;
            }
            CurrentCustomer = Customers[Math.Max(0, index)];
        }

        /// <summary>The list's columns (as the entity's properties name them): code, name, VAT number, city, phone and e-mail, at their saved widths.</summary>
        private static ObservableCollection<Column> LoadCustomerColumns()
        {
            var columns = new ObservableCollection<Column>();
            foreach (string field in new[] { "KeyId", "Name", "Vat", "City", "Phone1", "Email1" })
            {
                Column column = typeof(Entity).GetProperty(field)?.GetColumn();
                if (column == null)
                    continue;
                column.ReadOnly = true;
                column.VisibleIndex = columns.Count;
                if (column.Width <= 0)
                    column.Width = 100;
                columns.Add(column);
            }
            Dictionary<string, double> widths = ConfigHelper.Load<Dictionary<string, double>>("CrmCustomerColumns", SecondaryIdMode.User);
            if (widths != null)
                foreach (Column column in columns)
                    if (widths.TryGetValue(column.FieldName, out double width) && width > 0)
                        column.Width = width;
            return columns;
        }

        /// <summary>Keeps the columns' widths for the user.</summary>
        public void SaveColumnSettings()
        {
            ConfigHelper.Save("CrmCustomerColumns", CustomerColumns.ToDictionary(x => x.FieldName, x => x.Width), SecondaryIdMode.User);
        }

        /// <summary>Puts the first two columns (code and name) the other way round.</summary>
        public void SwapColumns()
        {
            if (CustomerColumns.Count < 2)
                return;
            CustomerColumns.Move(0, 1);
            for (int i = 0; i < CustomerColumns.Count; i++)
                CustomerColumns[i].VisibleIndex = i;
            RaisePropertyChanged("CustomerColumns");
        }

        /// <summary>Writes the customers shown, in the list's columns, to an Excel workbook.</summary>
        public void ExportExcel(string fileName)
        {
            var excel = new ExcelWrapper();
            var sheet = excel.Workbook.AddWorksheet("CRM");
            List<Column> columns = CustomerColumns.Where(x => x.Visible).OrderBy(x => x.VisibleIndex).ToList();
            for (int c = 0; c < columns.Count; c++)
                sheet.Cell(1, c + 1).Value = columns[c].FieldCaption ?? columns[c].FieldName;
            for (int r = 0; r < Customers.Count; r++)
                for (int c = 0; c < columns.Count; c++)
                    sheet.Cell(r + 2, c + 1).Value = typeof(Entity).GetProperty(columns[c].FieldName)?.GetValue(Customers[r])?.ToString() ?? string.Empty;
            excel.SaveAs(fileName);
        }

        #endregion

        #region Panels

        /// <summary>
        /// Makes the panels anew: closes those shown, hands the screen the default views of the registered CRM view
        /// models and then the configured reports and charts, and tells the screen they are all there.
        /// </summary>
        public void SetupLinkedViews()
        {
            foreach (ViewModelBase view in _linkedViews.ToList())
                ClosePanel?.Invoke(this, new ClosePanelArgs(view.ViewId));
            _linkedViews.Clear();
            _configPanels.Clear();
            _linkedViewsCreated = true;

            foreach (CrmViewModelFactory factory in Services.CrmViewService.ServiceProviders.Values)
            {
                ViewModelBase view = factory.GetNew();
                ICRMView crmView = view as ICRMView;
                if (view == null || (crmView != null && (!crmView.IsDefaultView || crmView.Hide)))
                    continue;
                AddLinkedView(view);
            }
            UpdateLinkedViews();
            ViewsLoaded?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Brings the configured panels in line with CrmViewConfig: closes those no longer in it, adds the new ones and
        /// asks the screen to put each at its place after the default views.
        /// </summary>
        public void UpdateLinkedViews()
        {
            List<CrmViewPanel> panels = _crmViewConfig.Panels ?? new List<CrmViewPanel>();
            foreach (KeyValuePair<CrmViewPanel, CrmViewPanel> shown in _configPanels.ToList())
            {
                if (panels.Any(x => x.Guid == shown.Key.Guid && x.ViewModel == shown.Key.ViewModel))
                    continue;
                ClosePanel?.Invoke(this, new ClosePanelArgs(shown.Value.Guid));
                _linkedViews.RemoveAll(x => x.ViewId == shown.Value.Guid);
                _configPanels.Remove(shown.Key);
            }

            foreach (CrmViewPanel panel in panels.OrderBy(x => x.Order))
            {
                CrmViewPanel stored = _configPanels.Keys.FirstOrDefault(x => x.Guid == panel.Guid && x.ViewModel == panel.ViewModel);
                if (stored != null)
                {
                    _configPanels[stored].Order = panel.Order;
                    continue;
                }
                CrmViewModelFactory factory = panel.ViewModel == null ? null : Services.CrmViewService.GetService(panel.ViewModel);
                ViewModelBase view = factory?.GetNew(panel.Guid);
                if (view == null)
                    continue;
                _configPanels[panel] = new CrmViewPanel { Guid = view.ViewId, Caption = panel.Caption, PanelType = panel.PanelType, ViewModel = panel.ViewModel, Order = panel.Order };
                AddLinkedView(view);
            }

            int defaults = _linkedViews.Count - _configPanels.Count;
            foreach (CrmViewPanel shown in _configPanels.Values.OrderBy(x => x.Order).ToList())
                CheckPanelOrder?.Invoke(this, new CheckPanelOrderArgs(shown.Guid, defaults + shown.Order));
        }

        private void AddLinkedView(ViewModelBase view)
        {
            _linkedViews.Add(view);
            ViewManager?.PreloadView(view, null);
        }

        /// <summary>Stores the configured panels in the order the user left their tabs (CrmViews' Order).</summary>
        public void SaveViewConfig()
        {
            foreach (KeyValuePair<CrmViewPanel, CrmViewPanel> shown in _configPanels)
                shown.Key.Order = shown.Value.Order;
            _crmViewConfig.Panels = (_crmViewConfig.Panels ?? new List<CrmViewPanel>()).OrderBy(x => x.Order).ToList();
            ConfigHelper.Save(_crmViewConfig, SecondaryIdMode.Type);
        }

        #endregion

        #region ViewModelBase (the screen shows the linked views' records: no record, presenter or ribbon of its own)

        public override Type ModelType { get { return typeof(CrmViewModel); } }

        public override string Title
        {
            get { return Language.Translate(30072); }
        }

        public override MenuGroups Menu { get { return null; } }

        public override PresenterBase BasePresenter { get { return null; } }

        public override object BaseModel { get { return _currentCustomer; } }

        protected override bool CanExecute(CommandParameter param)
        {
            return true;
        }

        #endregion
    }

    /// <summary>The place (1: the first) a view's panel should have among the CRM screen's panels.</summary>
    public class CheckPanelOrderArgs : EventArgs
    {
        public CheckPanelOrderArgs(string viewId, int order)
        {
            ViewId = viewId;
            Order = order;
        }

        public string ViewId { get; private set; }

        public int Order { get; private set; }
    }

    /// <summary>The view whose panel the CRM screen should close.</summary>
    public class ClosePanelArgs : EventArgs
    {
        public ClosePanelArgs(string viewId)
        {
            ViewId = viewId;
        }

        public string ViewId { get; private set; }
    }
}
