using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using DevExpress.Data;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Newtonsoft.Json;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// The sort dialog of a grid (report, list): the columns it is sorted by, in order, each
    /// ascending or descending. OK sorts the grid so and keeps the sorting in the applied view
    /// (the default view under defaultViewKey, a saved view in its FilterAndViewSettings).
    /// </summary>
    public partial class SortColumnsView : DXWindow
    {
        public class SortItem
        {
            public string FieldName { get; set; }
            public ColumnSortOrder SortOrder { get; set; } = ColumnSortOrder.Ascending;
        }

        private readonly GridControl _grid;
        private readonly string _defaultViewKey;
        private readonly RalnoRa.GC.Core.Model.LayoutView _view;

        public SortColumnsView(GridControl grid, string defaultViewKey, RalnoRa.GC.Core.Model.LayoutView view)
        {
            InitializeComponent();
            _grid = grid;
            _defaultViewKey = defaultViewKey;
            _view = view;
            Title = Language.Translate(30366);
            uiAdd.Content = "+";
            uiRemove.Content = "-";
            uiOk.Content = "OK";
            uiCancel.Content = Language.Translate(30354);
            Columns = grid.Columns.ToDictionary(c => c.FieldName, c => c.HeaderCaption?.ToString() ?? c.FieldName);
            Items = new ObservableCollection<SortItem>(view != null && view.ColumnsSort.Count > 0
                ? view.ColumnsSort.Select(s => new SortItem { FieldName = s.Key, SortOrder = s.Value })
                : grid.Columns.Where(c => c.SortOrder != ColumnSortOrder.None).Select(c => new SortItem { FieldName = c.FieldName, SortOrder = c.SortOrder }));
            DataContext = this;
        }

        public Dictionary<string, string> Columns { get; }

        public ColumnSortOrder[] Orders { get; } = { ColumnSortOrder.Ascending, ColumnSortOrder.Descending };

        public ObservableCollection<SortItem> Items { get; }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            Items.Add(new SortItem { FieldName = Columns.Keys.FirstOrDefault(k => Items.All(i => i.FieldName != k)) });
        }

        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            if (uiSortList.SelectedItem is SortItem item)
                Items.Remove(item);
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            var sorting = new Dictionary<string, ColumnSortOrder>();
            foreach (SortItem item in Items.Where(i => i.FieldName != null && !sorting.ContainsKey(i.FieldName)))
                sorting.Add(item.FieldName, item.SortOrder);
            _grid.ClearSorting();
            foreach (var sort in sorting)
                _grid.SortBy(_grid.Columns[sort.Key], sort.Value);
            if (_view != null)
            {
                _view.ColumnsSort = sorting;
                if (_view.ViewID == RalnoRa.GC.Core.Model.LayoutView.DefaultViewId)
                {
                    ConfigHelper.Save(_defaultViewKey, _view, SecondaryIdMode.User);
                }
                else
                {
                    var presenter = new FilterAndViewSettingsPresenter();
                    FilterAndViewSettings stored = presenter.Get(_view.ViewID);
                    if (stored != null)
                    {
                        stored.FilterAndViewData = JsonConvert.SerializeObject(_view);
                        presenter.Save(stored, false);
                    }
                }
            }
            DialogResult = true;
        }
    }
}
