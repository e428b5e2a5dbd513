/*
 * Lets the user pick objects of one type from a grid of checkable rows, as a step of a wizard. The
 * abstract settings object holds the type, the caption, the column setup, the start filter and the
 * Checkable rows. Its generic subclass wraps the typed values into those rows. The slide builds
 * the grid columns from the type's column metadata plus any extra columns. It keeps a three-state
 * header checkbox in step with the row checks, using the shared GridHeaderChangedByCode flag so
 * that changes made by code are not treated as user clicks. The result is the checked objects,
 * returned as a List of the base type.
 */
using DevExpress.Data.Filtering;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Utils;
using RalnoRa.Utils;

namespace RalnoRa.GC.Views.Wizard
{
    public abstract class ObjectsChooserWizardObject : IWizardObject, System.ComponentModel.INotifyPropertyChanged
    {
        private Type _baseType;
        private string _caption;
        private CriteriaOperator _filterCriteria;
        /// <summary>
        /// The key order also sets the column order. FillColumns gives each shown column its
        /// position among the keys as its VisibleIndex.
        /// </summary>
        private Dictionary<string, int> _columnsToShow; // Key fieldname, value width (0 = autowidth)
        private List<GridColumn> _columnsToAdd;
        private bool _showDescription;
        private string _description;
        /// <summary>
        /// The header checkbox value: true means all visible rows are checked, false means none
        /// are, and null means some are.
        /// </summary>
        private bool? _gridHeaderIsChecked = true;

        public ObjectsChooserWizardObject(WizardBarItem barItem, Type baseType, string nextButtonText)
        {
            _baseType = baseType;
            // The caption starts as a translated text followed by the display name of the base
            // type. Callers can replace it through Caption.
            _caption = RalnoRa.Utils.Localization.Language.Translate(44581) + RalnoRa.Framework.Extensions.GetClassDisplayName(_baseType, false); // Standardtekst
            KeyId = barItem.KeyId;
            BarItem = barItem;
            NextButtonText = nextButtonText;
        }

        #region IWizardSlide
        public IWizardSlide CreateNew()
        {
            return new ObjectsChooserWizardSlide(this);
        }
        #endregion

        public Type GetSlideType()
        {
            return typeof(ObjectsChooserWizardSlide);
        }
        #region Properties
        public string KeyId { get; set; }
        public WizardBarItem BarItem { get; set; }
        public string Caption { get { return _caption; } set { _caption = value; } }
        public bool ShowDescription { get { return _showDescription; } set { _showDescription = value; } }
        public string Description { get { return _description; } set { _description = value; } }
        public string NextButtonText { get; private set; }
        public CriteriaOperator FilterCriteria { get { return _filterCriteria; } set { _filterCriteria = value; } }
        public Type BaseType { get { return _baseType; } }
        public List<Checkable> Objects { get; protected set; }
        public Dictionary<string, int> ColumnsToShow { get { return _columnsToShow; } set { _columnsToShow = value; } }
        public List<GridColumn> ColumnsToAdd { get { return _columnsToAdd; } set { _columnsToAdd = value; } }
        public System.Collections.ObjectModel.ObservableCollection<RalnoRa.Framework.DetailDescriptor> MasterDetailDescriptor { get; set; }
        public bool ShowSearchPanel { get; set; }
        public bool? GridHeaderIsChecked
        {
            get { return _gridHeaderIsChecked; }
            set
            {
                _gridHeaderIsChecked = value;
                RaisePropertyChanged(nameof(GridHeaderIsChecked));
            }
        }
        public bool GridHeaderChangedByCode { get; set; }
        #endregion

        /// <summary>
        /// Builds a List&lt;BaseType&gt; through reflection so the result has the element type of
        /// the base type. Any exception is swallowed. If values is null, the foreach throws and the
        /// empty list is returned. If a value cannot be added to the list, the list is returned
        /// filled up to that value.
        /// </summary>
        public IList GetResultList(IEnumerable values)
        {
            IList list = null;
            try
            {
                list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(_baseType));
                foreach (var value in values)
                {
                    list.Add(value);
                }
            }
            catch { }
            return list;
        }

        #region INotifyPropertyChanged
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }

    public class ObjectsChooserWizardObject<T> : ObjectsChooserWizardObject
    {
        #region Constructor
        private readonly Func<T, Checkable> _factory;

        public ObjectsChooserWizardObject(WizardBarItem barItem, string nextButtonText = null) : base(barItem, typeof(T), nextButtonText)
        {

        }

        /// <summary>The rows of the values are made by the factory (null: each value a checked row).</summary>
        public ObjectsChooserWizardObject(WizardBarItem barItem, Func<T, Checkable> factory, string nextButtonText = null) : this(barItem, nextButtonText)
        {
            _factory = factory;
        }
        #endregion

        #region Properties
        public List<T> Values
        {
            // Unwraps each row's Object and casts it to T. This throws if Objects has not been set
            // yet.
            get { return Objects.Select(x => x.Object).Cast<T>().ToList(); }
            // Every value starts checked unless the factory makes its row. Assigning null throws.
            set { Objects = value.Select(x => _factory != null ? _factory(x) : new Checkable(x, true)).ToList(); }
        }
        #endregion
    }

    public partial class ObjectsChooserWizardSlide : UserControl, IWizardSlide
    {
        private ObjectsChooserWizardObject _obj;
        /// <summary>
        /// Only the first SlideLoaded applies the default filter and header state; later calls just
        /// refresh the grid.
        /// </summary>
        private bool _loadDefaults = true; // Bruges til at initialiserer SlideLoaded

        public ObjectsChooserWizardSlide(ObjectsChooserWizardObject obj)
        {
            KeyId = obj.KeyId;
            _obj = obj;
            InitializeComponent();

            if (_obj.ShowSearchPanel)
            {
                MainGrid.View.ShowSearchPanelMode = DevExpress.Xpf.Grid.ShowSearchPanelMode.Always;
            }
            FillColumns();
        }

        #region Methods
        private void FillColumns()
        {
            MainGrid.Columns.BeginUpdate();
            List<string> widths = null;
            if (_obj.ColumnsToShow != null)
            {
                // widths holds the keys of ColumnsToShow in dictionary order. For example, keys
                // {Name: 0, Code: 80} put Name at index 0 with auto width and Code at index 1 with
                // width 80.
                widths = _obj.ColumnsToShow.Keys.ToList();
            }

            var convert = new RalnoRa.GC.Utils.CellTemplateAtributeToColumnEditSettings();
            foreach (var column in _obj.BaseType.GetColumns())
            {
                // The rows are Checkable wrappers, so each column binds through Object to the
                // wrapped value. Generated columns start hidden.
                var gridColumn = new GridColumn
                {
                    Binding = new Binding("Object." + column.FieldName),
                    FieldName = column.FieldName,
                    Header = column.FieldCaption,
                    Visible = false
                };

                if (column.CellTemplateAttribute != null)
                {
                    gridColumn.EditSettings = (DevExpress.Xpf.Editors.Settings.BaseEditSettings)convert.Convert(new object[] { column.CellTemplateAttribute, column.HorizontalContentAlignment, gridColumn }, null, null, null);
                }

                // Only columns listed in ColumnsToShow become visible, and they are read-only.
                if (_obj.ColumnsToShow != null && _obj.ColumnsToShow.ContainsKey(gridColumn.FieldName))
                {
                    gridColumn.Visible = true;
                    gridColumn.AllowEditing = DevExpress.Utils.DefaultBoolean.False;

                    if (_obj.ColumnsToShow[gridColumn.FieldName] != 0)
                    {
                        gridColumn.Width = _obj.ColumnsToShow[gridColumn.FieldName];
                    }

                    gridColumn.VisibleIndex = widths.IndexOf(gridColumn.FieldName);
                }

                MainGrid.Columns.Add(gridColumn);
            }
            if (_obj.ColumnsToAdd != null && _obj.ColumnsToAdd.Count > 0)
            {
                foreach (var column in _obj.ColumnsToAdd)
                {
                    MainGrid.Columns.Add(column);
                }
            }
            // Hvis der er duplikatere, så fjerne den anden
            var set = new HashSet<string>();
            // The loop runs from the end and keeps the first name it meets, so the last column
            // with a given field name survives. A column in ColumnsToAdd therefore replaces a
            // generated column with the same field name.
            for (int i = MainGrid.Columns.Count - 1; i >= 0; i--)
            {
                if (set.Contains(MainGrid.Columns[i].FieldName))
                {
                    MainGrid.Columns.RemoveAt(i);
                }
                else
                {
                    set.Add(MainGrid.Columns[i].FieldName);
                }
            }

            if (_obj.MasterDetailDescriptor != null)
            {
                MainGrid.DetailDescriptor = new RalnoRa.GC.Utils.DetailDescriptorConstructor().Convert(_obj.MasterDetailDescriptor, null, null, null) as DevExpress.Xpf.Grid.DetailDescriptorBase;
            }
            MainGrid.Columns.EndUpdate();
        }
        #endregion

        #region Properties
        public bool LoadDefaults { get { return _loadDefaults; } set { _loadDefaults = value; } }

        /// <summary>
        /// Setting any value queues a recount of the checked rows on the dispatcher. The recount is
        /// made to look like a change to the first column, so it only runs when that column's field
        /// name is IsChecked. The flag is set around the call so that the header change it causes
        /// is not applied back to the rows.
        /// </summary>
        public object UpdateGridHeaderCheckAfterSearch
        {
            set
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    _obj.GridHeaderChangedByCode = true;
                    TableView_CellValueChanging(null, new CellValueChangedEventArgs(null, null, 0, MainGrid.Columns[0], null, true));
                    _obj.GridHeaderChangedByCode = false;
                }));
            }
        }
        public ObjectsChooserWizardObject Obj => _obj;
        #endregion

        #region IWizardSlide
        public string KeyId { get; set; }
        public string NextButtonText => _obj.NextButtonText;
        /// <summary>
        /// Includes every checked row, not only the visible ones. If Objects is null, GetResultList
        /// gets null and returns an empty list.
        /// </summary>
        public object Result => _obj.GetResultList(_obj.Objects?.Where(x => x.IsChecked).Select(x => x.Object));
        public List<Button> ExtraButtons => null;

        public event EventHandler RequestPreviousSlide;
        public event EventHandler RequestNextSlide;
        public event EventHandler RequestFinishWizard;
        public event EventHandler RequestNextButtonFocus;
        #endregion

        #region IWizardSlide
        public void SlideLoaded()
        {
            // The start filter is applied only once, so changes the user makes to the filter
            // survive coming back to this slide. Setting the header to false and then to true
            // raises two notifications, so anything bound to it sees the header become checked
            // even if it was already true.
            if (_loadDefaults)
            {
                _loadDefaults = false;
                MainGrid.FilterCriteria = _obj.FilterCriteria;
                _obj.GridHeaderIsChecked = false;
                _obj.GridHeaderIsChecked = true;
            }
            else
            {
                MainGrid.RefreshData();
            }
        }
        public void SlideUnLoaded()
        {
        }
        public bool CanNavigatePreviousSlide()
        {
            return true;
        }
        /// <summary>
        /// At least one row in the whole list must be checked, including rows the filter hides. An
        /// empty list or a list with no checked row shows a warning and blocks the step. If Objects
        /// is null, the step is blocked without a message.
        /// </summary>
        public bool CanNavigateNextSlide()
        {
            if (_obj.Objects != null)
            {
                if (_obj.Objects.Count > 0)
                {
                    if (_obj.Objects.Where(x => x.IsChecked).Count() > 0)
                    {
                        return true;
                    }
                    else
                    {
                        MessageBox.Show(RalnoRa.Utils.Localization.Language.Translate(44582), RalnoRa.Utils.Localization.Language.Translate(32275), MessageBoxButton.OK, MessageBoxImage.Warning);
                        return false;
                    }
                }
                else
                {
                    MessageBox.Show(RalnoRa.Utils.Localization.Language.Translate(44583), RalnoRa.Utils.Localization.Language.Translate(32275), MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }
            }
            return false;
        }
        #endregion

        private void CheckBoxColumnHeader_ValueChanged(object sender, EditValueChangedEventArgs e)
        {
            // Only a user change to true or false is applied. A null (partial) value, a change
            // made by code, or an empty grid leaves the rows as they are. Pending edits are
            // committed first, then only the visible rows get the new value. The flag is cleared
            // afterwards in every case.
            if (!_obj.GridHeaderChangedByCode && e.NewValue is bool && MainGrid.VisibleRowCount > 0)
            {
                MainGrid.View.CommitEditing();
                for (int i = 0; i < MainGrid.VisibleRowCount; i++)
                {
                    var book = MainGrid.GetRow(MainGrid.GetRowHandleByVisibleIndex(i)) as Checkable;
                    if (book != null)
                    {
                        book.IsChecked = (bool)e.NewValue;
                    }
                }
            }
            _obj.GridHeaderChangedByCode = false;
        }

        /// <summary>
        /// Recounts the checked visible rows after a check cell changes and sets the header from
        /// the count. For example, with 3 visible rows, 3 checked gives true, 0 gives false and 2
        /// gives null. With no visible rows, a count of 0 equals the row count of 0, so the header
        /// becomes true.
        /// </summary>
        private void TableView_CellValueChanging(object sender, CellValueChangedEventArgs e)
        {
            if (e.Column.FieldName == nameof(Checkable.IsChecked))
            {
                // Commits the edit so the row being changed is counted with its new IsChecked
                // value.
                MainGrid.View.CommitEditing();

                int count = 0;
                if (MainGrid.VisibleRowCount > 0)
                {
                    for (int i = 0; i < MainGrid.VisibleRowCount; i++)
                    {
                        var book = MainGrid.GetRow(MainGrid.GetRowHandleByVisibleIndex(i)) as Checkable;
                        if (book != null)
                        {
                            if (book.IsChecked)
                            {
                                count++;
                            }
                        }
                    }
                }
                if (count == MainGrid.VisibleRowCount)
                {
                    // The header is set only when its value differs. The flag is raised first so
                    // the header's change handler leaves the rows alone.
                    if (!_obj.GridHeaderIsChecked.GetValueOrDefault())
                    {
                        _obj.GridHeaderChangedByCode = true;
                        _obj.GridHeaderIsChecked = true;
                    }
                }
                else if (count == 0)
                {
                    if (_obj.GridHeaderIsChecked != false)
                    {
                        _obj.GridHeaderChangedByCode = true;
                        _obj.GridHeaderIsChecked = false;
                    }
                }
                else
                {
                    if (_obj.GridHeaderIsChecked.HasValue)
                    {
                        _obj.GridHeaderChangedByCode = true;
                        _obj.GridHeaderIsChecked = null;
                    }
                }
            }
        }

        /// <summary>
        /// This is a Preview handler, so it runs before the view handles the press. It clears
        /// keyboard focus from whatever element holds it.
        /// </summary>
        private void TableViewPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            Keyboard.ClearFocus();
        }

        /// <summary>
        /// The search box gets focus as soon as it loads, but only when the search panel is on.
        /// </summary>
        private void SearchBoxEditorLoaded(object sender, RoutedEventArgs e)
        {
            if (_obj.ShowSearchPanel)
            {
                if (sender != null && sender is FrameworkElement)
                {
                    ((FrameworkElement)sender).Focus();
                }
            }
        }
    }
}
