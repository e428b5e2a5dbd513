/*
 * Lets the user compose an item filter in a DevExpress filter control inside a wizard slide, and
 * keep named filters between sessions. The constructor fills the control's columns from the item
 * entity's columns and loads the stored filters into a popup menu, with one button for each.
 * Picking a button clones that stored filter into the current one. Saving writes the control's
 * criteria back under the current filter's Id, asking for a name the first time, and deleting
 * removes the entry by Id. After each change the slide raises PropertyChanged for FilterCriteria
 * and FilterName, and the wizard reads Result, which is whatever the control holds at that moment.
 */
using DevExpress.Utils;
using DevExpress.Data.Filtering;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors.Filtering;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.LayoutControl;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Utils;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using static DevExpress.Data.Filtering.CriteriaOperator;

namespace RalnoRa.GC.Views.Wizard
{



    /// <summary>
    /// Interaction logic for ItemAdvancedFilterComposerWizardSlide.xaml
    /// </summary>
    public partial class ItemAdvancedFilterComposerWizardSlide : UserControl, IWizardSlide, INotifyPropertyChanged
    {



        ItemAdvancedFilterComposerWizardObject _obj;
        private PopupMenu _filtersPopup = new PopupMenu();
        /// <summary>
        /// Shared by every popup button built in RefreshFilters, so the image is loaded once.
        /// </summary>
        private BitmapImage _filterApplyGlyph = new BitmapImage(new Uri("pack://application:,,,/RalnoRa.Resources;component/Images/16x16/filter-execute.png"));
        /// <summary>
        /// Stored filters as last read by SetFilterMenuBar. DeleteFilter also removes entries from
        /// it so the popup can be rebuilt without rereading storage.
        /// </summary>
        private List<ItemPropertiesFilter> _filters;
        /// <summary>
        /// The filter being edited. A fresh Guid means that saving it creates a new stored entry
        /// rather than overwriting an existing one.
        /// </summary>
        private ItemPropertiesFilter _filter = new ItemPropertiesFilter { Id = Guid.NewGuid() };



        public event EventHandler RequestPreviousSlide;
        public event EventHandler RequestNextSlide;
        public event EventHandler RequestFinishWizard;
        public event EventHandler RequestNextButtonFocus;
        public event PropertyChangedEventHandler PropertyChanged;

        public string KeyId { get; set; }
        public string NextButtonText => null;
        /// <summary>
        /// Read live from the control rather than from _filter, so unsaved edits are included.
        /// </summary>
        public object Result => filterControl.ActualFilterCriteria;
        public List<Button> ExtraButtons => null;
        public CriteriaOperator FilterCriteria => _filter.Filter;
        /// <summary>
        /// Padded and wrapped in parentheses for display: a filter named Stock gives "  (Stock)".
        /// It is null when there is no filter or the filter has no name.
        /// </summary>
        public string FilterName => _filter == null ? null : string.IsNullOrEmpty(_filter.Name) ? null : $"  ({_filter.Name})";


        public ItemAdvancedFilterComposerWizardSlide(ItemAdvancedFilterComposerWizardObject obj)
        {
            _obj = obj;
            KeyId = _obj.KeyId;
            InitializeComponent();
            // InitializeComponent must run first, because both setup calls use the filterControl
            // and FiltersBox elements declared in XAML.
            SetFilterControl();
            SetFilterMenuBar();
        }



        private void NewFilter(object sender, ItemClickEventArgs e)
        {
            // Starts from an empty group with a new Id and no name, so the next save asks for a
            // name and stores a separate entry.
            _filter = new ItemPropertiesFilter { Id = Guid.NewGuid(), Filter = new DevExpress.Data.Filtering.GroupOperator() };
            RaisePropertyChanged(nameof(FilterCriteria));
            RaisePropertyChanged(nameof(FilterName));
        }

        private void SaveFilter(object sender, ItemClickEventArgs e)
        {
            if (_filter != null)
            {
                // Copies the control's criteria first. A null result means nothing was composed
                // and leads to the warning at the end.
                _filter.Filter = filterControl.ActualFilterCriteria;
                if (_filter.Filter != null)
                {
                    //Obter nome do filtro
                    if (String.IsNullOrEmpty(_filter.Name))
                    {
                        // The name dialog is built in code: a label and text box row sits above a
                        // right-aligned row with the two buttons.
                        TextBox tb = new TextBox { Width = 200, Margin = new Thickness(5, 0, 0, 0) };
                        Grid Dialogo = new Grid { Margin = new Thickness(10) };
                        Dialogo.RowDefinitions.Add(new RowDefinition());
                        Dialogo.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

                        DXWindow NameRequest = new DXWindow { Title = Language.Translate(40846), Content = Dialogo, Width = 350, Height = 150 };
                        // Gives the window the filter-save icon; the returned wrapper object is
                        // not kept.
                        new DXToolWindow(NameRequest, new DXToolWindowStyle() { IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/filter-save.png", IconPathType = UriKind.Absolute });

                        StackPanel spInput = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, HorizontalAlignment = System.Windows.HorizontalAlignment.Center, VerticalAlignment = System.Windows.VerticalAlignment.Center };
                        spInput.Children.Add(new TextBlock { Text = Language.Translate(40847), VerticalAlignment = VerticalAlignment.Center });
                        spInput.Children.Add(tb);

                        Dialogo.Children.Add(spInput);

                        // OK refuses an empty name and keeps the dialog open; only a non-empty
                        // name closes it with DialogResult true.
                        Button btnSuccess = new Button { Content = Language.Translate(40848) }; btnSuccess.Click += delegate (object a, RoutedEventArgs b)
                        {
                            if (String.IsNullOrEmpty(tb.Text))
                            {
                                MessageBox.Show(Language.Translate(40849), Language.Translate(40836), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                return;
                            }

                            NameRequest.DialogResult = true;
                            NameRequest.Close();
                        };

                        Button btnCancel = new Button { Content = Language.Translate(40850), Margin = new Thickness(5, 0, 0, 0) }; btnCancel.Click += delegate (object a, RoutedEventArgs b)
                        {
                            NameRequest.DialogResult = false;
                            NameRequest.Close();
                        };

                        StackPanel spYesNo = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, HorizontalAlignment = System.Windows.HorizontalAlignment.Right };
                        spYesNo.SetValue(Grid.RowProperty, 1);
                        spYesNo.Children.Add(btnSuccess);
                        spYesNo.Children.Add(btnCancel);

                        Dialogo.Children.Add(spYesNo);

                        // ShowDialog blocks until the window closes. Cancel or any other close
                        // leaves the name unset, and then nothing is saved.
                        bool? response = NameRequest.ShowDialog();
                        if (response.GetValueOrDefault())
                            _filter.Name = tb.Text;
                    }
                    // A filter that already has a name, such as one applied from the menu, skips
                    // the dialog and is saved again under the same Id key.
                    if (!String.IsNullOrEmpty(_filter.Name))
                    {
                        // Only the text form goes to storage. Filter is JsonIgnore and is rebuilt
                        // from FilterString by LoadFilter.
                        _filter.FilterString = _filter.Filter.ToString();
                        ConfigHelper.Save<ItemPropertiesFilter>(_filter.Id.ToString(), _filter);
                        // Rereads storage so the popup lists the new filter in name order.
                        SetFilterMenuBar();
                    }
                }
                else
                    MessageBox.Show(Language.Translate(40851), Language.Translate(40836), MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        private void ApplyFilter(object sender, ItemClickEventArgs e)
        {
            // Menu buttons carry their stored filter as Content, as set by RefreshFilters.
            if (sender is BarButtonItem)
            {
                BarButtonItem _o = (BarButtonItem)sender;
                if (_o != null && _o.Content != null && _o.Content is ItemPropertiesFilter)
                {
                    // The clone is shallow: Id and Name are copied and the criteria object is
                    // shared. Renaming or resaving changes the copy, not the menu entry.
                    _filter = ((ItemPropertiesFilter)_o.Content).Clone();
                    // A stored entry with no parsed criteria is deleted through DeleteFilter,
                    // which uses the clone's Id, and the user is warned; the current filter
                    // becomes a fresh empty one.
                    if (Equals(_filter.Filter, null))
                    {
                        DeleteFilter(null, null);
                        MessageBox.Show(Language.Translate(40852), Language.Translate(40836), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }
                    RaisePropertyChanged(nameof(FilterCriteria));
                    RaisePropertyChanged(nameof(FilterName));
                }
            }
        }

        private void DeleteFilter(object sender, ItemClickEventArgs e)
        {
            // Matches by Id, so this works for a clone as well as for the list entry itself.
            // Storage is asked to delete the Id even when no entry matches.
            ItemPropertiesFilter _o = _filters.FirstOrDefault(x => x.Id == _filter.Id);
            if (_o != null)
                _filters.Remove(_o);
            ConfigHelper.Delete<ItemPropertiesFilter>(_filter.Id.ToString());
            // A new Id keeps a later save from recreating the deleted entry.
            _filter = new ItemPropertiesFilter { Id = Guid.NewGuid() };
            RefreshFilters();
            RaisePropertyChanged(nameof(FilterCriteria));
            RaisePropertyChanged(nameof(FilterName));
        }



        private void RefreshFilters()
        {
            // Clearing first stops repeated calls after a save or delete from leaving duplicate
            // buttons.
            _filtersPopup.ItemLinks.Clear();
            //Adicionar os filtros
            foreach (var x in _filters)
            {
                BarButtonItem barButtonItem = new BarButtonItem
                {
                    Content = x,
                    BarItemDisplayMode = BarItemDisplayMode.ContentAndGlyph,
                    Glyph = _filterApplyGlyph
                };
                // All buttons share ApplyFilter, which tells them apart by their Content object.
                barButtonItem.ItemClick += ApplyFilter;
                _filtersPopup.ItemLinks.Add(barButtonItem);
            }
        }



        private void SetFilterControl()
        {

            List<FilterColumn> _filterColumn = new List<FilterColumn>();
            var _helper = new CellTemplateAtributeToColumnEditSettings();

            // One FilterColumn is created for each item entity column, each with its own editor.
            foreach (var _item in typeof(ItemBE).GetColumns())
            {
                BaseEditSettings _editSettings;
                var columnType = _item.GetColumnFieldType(typeof(ItemBE));

                if (_item.FieldName == "TypeHolder")
                {
                    // This column gets a fixed drop-down instead of its cell template. The keys
                    // are ids wrapped in brackets, such as "[5]" for entity type 5, plus one extra
                    // entry keyed "[-1]".
                    Dictionary<string, string> _dataSource = new Dictionary<string, string> { { "[-1]", Language.Translate(40853) } };
                    // Dictionary.Add throws if an id repeats.
                    foreach (var x in new EntityTypesPresenter().GetEntityList(false))
                        _dataSource.Add($"[{x.Id}]", x.Description);

                    // IsTextEditable false limits input to the listed entries.
                    _editSettings = new ComboBoxEditSettings { ItemsSource = _dataSource, ValueMember = "Key", DisplayMember = "Value", IsTextEditable = false };
                }
                else
                {
                    // The cell template attribute is converted first; when that yields no edit
                    // settings, an editor chosen by the column's type is used instead.
                    _editSettings = _helper.Convert(_item.CellTemplateAttribute) as BaseEditSettings;
                    if (_editSettings == null)
                        _editSettings = _helper.GetEditSettingsByPropertyType(columnType);
                }

                _filterColumn.Add(new FilterColumn
                {
                    FieldName = _item.FieldName,
                    ColumnCaption = _item.FieldCaption,
                    ColumnType = columnType,
                    EditSettings = _editSettings
                });

            }
            // Assigned once the list is complete, replacing any columns set earlier.
            filterControl.FilterColumns = _filterColumn;

        }

        private void SetFilterMenuBar()
        {
            ((BarSplitButtonItem)FiltersBox.FindResource("ApplyFilter")).PopupControl = _filtersPopup;
            // LoadFilter parses each FilterString and always returns true, so the Where keeps
            // every entry. Entries left without criteria are only caught later, in ApplyFilter.
            _filters = ConfigHelper.GetAll<ItemPropertiesFilter>().Where(x => x.LoadFilter()).OrderBy(x => x.Name).ToList();
            RefreshFilters();
        }



        public void SlideLoaded()
        {
            // Each time the slide is shown, editing restarts from the wizard object's criteria
            // under a new Id, detached from any stored filter picked earlier.
            _filter = new ItemPropertiesFilter { Id = Guid.NewGuid(), Filter = _obj.FilterCriteria };
            RaisePropertyChanged(nameof(FilterCriteria));
            RaisePropertyChanged(nameof(FilterName));
        }

        public void SlideUnLoaded()
        {
        }

        public bool CanNavigatePreviousSlide()
        {
            return true;
        }

        public bool CanNavigateNextSlide()
        {
            return true;
        }

        public void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class ItemPropertiesFilter
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string FilterString { get; set; }
        [Newtonsoft.Json.JsonIgnore, Browsable(false)]
        public DevExpress.Data.Filtering.CriteriaOperator Filter { get; set; }

        public bool LoadFilter()
        {
            // Replaces Filter from its text on every call.
            Filter = TryParse(FilterString);
            return true;
        }

        public ItemPropertiesFilter Clone()
        {
            return (ItemPropertiesFilter)MemberwiseClone();
        }
    }


    /// <summary>
    /// Used to filter by the specified Item types.
    /// </summary>
    public class ItemTypeFilterColumn : DevExpress.Xpf.Editors.Filtering.FilterColumn
    {

        /// <summary>
        /// Restricts this column to the two list clauses, AnyOf and NoneOf, and rejects every other
        /// clause.
        /// </summary>
        public override bool IsValidClause(DevExpress.Data.Filtering.Helpers.ClauseType clause)
        {
            return clause == DevExpress.Data.Filtering.Helpers.ClauseType.AnyOf || clause == DevExpress.Data.Filtering.Helpers.ClauseType.NoneOf;
        }
    }



}
