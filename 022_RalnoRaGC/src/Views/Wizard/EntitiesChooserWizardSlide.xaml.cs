using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using RalnoRa.Entities;
using RalnoRa.GC.Utils;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views.Wizard
{
    /// <summary>
    /// A wizard step that picks customers or suppliers from a grid with a check column (the covenant assignment, the
    /// matching of customer and supplier accounts and the items import wizards): the entities of its
    /// EntitiesChooserWizardObject, the columns it names, and extra columns that may read each row's Tag.
    /// </summary>
    public partial class EntitiesChooserWizardSlide : UserControl, IWizardSlide, INotifyPropertyChanged
    {
        /// <summary>
        /// Wraps an entity with its check state, a flag the wizard may filter on and values of its own (Tag) that extra
        /// columns show. Rows start checked, so every entity is selected by default.
        /// </summary>
        public class CheckableEntity : INotifyPropertyChanged
        {
            private Entity _entity;
            private bool _isChecked = true;
            private bool _flag;

            public CheckableEntity(Entity entity)
            {
                _entity = entity;
            }

            public bool IsChecked
            {
                get { return _isChecked; }
                set
                {
                    _isChecked = value;
                    RaisePropertyChanged("IsChecked");
                }
            }

            /// <summary>A mark the wizard sets on some rows (to filter the grid by it).</summary>
            public bool Flag
            {
                get { return _flag; }
                set
                {
                    _flag = value;
                    RaisePropertyChanged("Flag");
                }
            }

            [BrowsableFlags(BrowsableFlagTypes.List)]
            public Entity Entity
            {
                get { return _entity; }
            }

            /// <summary>The wizard's own values of the row, by name (bound as Tag[Name]).</summary>
            public Dictionary<string, object> Tag { get; set; } = new Dictionary<string, object>();

            #region INotifyPropertyChanged
            public event PropertyChangedEventHandler PropertyChanged;

            public void RaisePropertyChanged(string propertyName)
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
            #endregion

            /// <summary>A copy of the row with its own Tag (the entity is shared).</summary>
            public CheckableEntity Clone()
            {
                var clone = (CheckableEntity)this.MemberwiseClone();
                clone.Tag = new Dictionary<string, object>(Tag);
                clone.PropertyChanged = null;
                return clone;
            }
        }

        /// <summary>
        /// Marks a header check change made by code, so the header handler does not push it down to the rows.
        /// </summary>
        private bool _gridHeaderChangedByCode = false;
        private EntitiesChooserWizardObject _obj;
        private List<CheckableEntity> _entities;
        private List<Entity> _originEntities;

        public EntitiesChooserWizardSlide(EntitiesChooserWizardObject obj)
        {
            KeyId = obj.KeyId;
            _obj = obj;

            InitializeComponent();

            if (!string.IsNullOrEmpty(_obj.Caption))
            {
                MainGroup.Header = _obj.Caption;
            }

            if (_obj.ShowSearchPanel)
            {
                MainGrid.View.ShowSearchPanelMode = ShowSearchPanelMode.Always;
            }

            FillColumns();
        }

        private void FillColumns()
        {
            MainGrid.Columns.BeginUpdate();

            CellTemplateAtributeToColumnEditSettings cellTemplateAtributeToColumnEditSettings = new CellTemplateAtributeToColumnEditSettings();

            // Columns come from CheckableEntity's List-browsable members: the entity's fields arrive with an "Entity."
            // prefix, which FieldName and Header drop (so "Entity.KeyId" matches the ColumnsToShow key "KeyId"). Columns
            // stay hidden unless listed there.
            var columns = RalnoRa.Framework.Extensions.GetColumns(typeof(CheckableEntity), BrowsableFlagTypes.List);

            foreach (RalnoRa.Framework.Column column in columns)
            {
                GridColumn gridColumn = new GridColumn()
                {
                    Binding = new System.Windows.Data.Binding(column.FieldName),
                    FieldName = column.FieldName.Replace("Entity.", ""),
                    Header = column.FieldCaption.Replace("Entity.", ""),
                    Visible = false
                };
                if (column.CellTemplateAttribute != null)
                {
                    gridColumn.EditSettings = (DevExpress.Xpf.Editors.Settings.BaseEditSettings)cellTemplateAtributeToColumnEditSettings.Convert(new object[] { column.CellTemplateAttribute, column.HorizontalContentAlignment, gridColumn }, null, null, null);
                }
                if (_obj.ColumnsToShow != null && _obj.ColumnsToShow.ContainsKey(gridColumn.FieldName))
                {
                    gridColumn.Visible = true;
                    gridColumn.AllowEditing = DevExpress.Utils.DefaultBoolean.False;
                    if (_obj.ColumnsToShow[gridColumn.FieldName] != 0)
                    {
                        gridColumn.Width = _obj.ColumnsToShow[gridColumn.FieldName];
                    }
                }
                MainGrid.Columns.Add(gridColumn);
            }

            // The flag is a column of its own (hidden), so the grid can filter on it.
            MainGrid.Columns.Add(new GridColumn { FieldName = "Flag", Binding = new System.Windows.Data.Binding("Flag"), Visible = false, ShowInColumnChooser = false });

            if (_obj.ColumnsToAdd != null && _obj.ColumnsToAdd.Count > 0)
            {
                foreach (var col in _obj.ColumnsToAdd)
                {
                    MainGrid.Columns.Add(col);
                }
            }

            MainGrid.Columns.EndUpdate();
        }

        /// <summary>The rows of the grid; the wizard may replace, remove or insert rows.</summary>
        public List<CheckableEntity> Entities
        {
            get { return _entities; }
        }

        public bool LoadDefaults { get { return _loadDefaults; } set { _loadDefaults = value; } }
        bool _loadDefaults = true;

        /// <summary>
        /// True means all visible rows are checked, false means none, and null means only some.
        /// </summary>
        public Nullable<bool> GridHeaderIsChecked
        {
            get { return _gridHeaderIsChecked; }
            set { _gridHeaderIsChecked = value; RaisePropertyChanged("GridHeaderIsChecked"); }
        }
        Nullable<bool> _gridHeaderIsChecked = true;

        public EntitiesChooserWizardObject Obj
        {
            get { return _obj; }
        }

        /// <summary>
        /// Setter-only trigger: the header check is recounted (after the current work) from the visible rows. The
        /// check column must stay the first column.
        /// </summary>
        public object UpdateGridHeaderCheckAfterSearch
        {
            set
            {
                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    _gridHeaderChangedByCode = true;
                    TableView_CellValueChanging(null, new CellValueChangedEventArgs(null, null, 0, MainGrid.Columns[0], null, true));
                    _gridHeaderChangedByCode = false;
                }));
            }
        }

        public event EventHandler RequestPreviousSlide;

        public event EventHandler RequestNextSlide;

        public event EventHandler RequestFinishWizard;

        public event EventHandler RequestNextButtonFocus;

        public string KeyId { get; set; }

        public string NextButtonText
        {
            get { return _obj.NextButtonText; }
        }

        /// <summary>The checked entities (hidden rows included).</summary>
        public object Result
        {
            get { return _entities == null ? new List<Entity>() : _entities.Where(x => x.IsChecked).Select(x => x.Entity).ToList(); }
        }

        public List<Button> ExtraButtons
        {
            get { return null; }
        }

        public void SlideLoaded()
        {
            if (_loadDefaults)
            {
                // The rows are rebuilt when the object's list is another list than the one they were built from.
                if (_entities == null || _obj.Entities != _originEntities)
                {
                    _originEntities = _obj.Entities ?? new List<Entity>();
                    _entities = _originEntities.Select(x => new CheckableEntity(x)).ToList();
                    RaisePropertyChanged("Entities");
                }

                // The filter is applied before the header toggle, so only the rows that pass it end up checked.
                MainGrid.FilterCriteria = _obj.FilterCriteria;
                GridHeaderIsChecked = false;
                GridHeaderIsChecked = true;
            }
            else
            {
                // The wizard changed the rows (Tag values, rows replaced): the grid reads them again.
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
        /// Next is allowed only when at least one row is checked; an empty list and a list with nothing checked each
        /// show their own warning.
        /// </summary>
        public bool CanNavigateNextSlide()
        {
            if (_entities != null)
            {
                if (_entities.Count > 0)
                {
                    if (_entities.Any(x => x.IsChecked))
                    {
                        return true;
                    }
                    MessageBox.Show(Language.Translate(40840), Language.Translate(40836), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                    return false;
                }
                MessageBox.Show(Language.Translate(40841), Language.Translate(40836), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                return false;
            }
            return false;
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Checkbox Column

        /// <summary>
        /// Checking applies only to visible rows. Unchecking applies to every row in ItemsSource,
        /// including rows hidden by the filter.
        /// </summary>
        private void CheckBoxColumnHeader_ValueChanged(object sender, EditValueChangedEventArgs e)
        {
            if (!_gridHeaderChangedByCode)
            {
                if (e.NewValue is bool)
                {
                    // Commits any pending cell edit, so it cannot overwrite the values set below.
                    MainGrid.View.CommitEditing();
                    if ((bool)e.NewValue)
                    {
                        if (MainGrid.VisibleRowCount > 0)
                        {
                            for (int index = 0; index < MainGrid.VisibleRowCount; index++)
                            {
                                CheckableEntity check = MainGrid.GetRow(index) as CheckableEntity;
                                if (check != null)
                                {
                                    check.IsChecked = (bool)e.NewValue;
                                }
                            }
                        }
                    }
                    else
                    {
                        var checkableItems = MainGrid.ItemsSource as List<CheckableEntity>;
                        foreach (var i in checkableItems)
                        {
                            i.IsChecked = (bool)e.NewValue;
                        }
                    }
                }
            }
            // The flag is cleared on every call, so one change made by code suppresses exactly one
            // header event.
            _gridHeaderChangedByCode = false;
            
        }

        /// <summary>
        /// Counts the checked rows among the visible ones and sets the header to match. For
        /// example, 5 visible rows with 2 checked gives null.
        /// </summary>
        private void TableView_CellValueChanging(object sender, CellValueChangedEventArgs e)
        {
            if(e.Column.FieldName == "IsChecked")
            {
                MainGrid.View.CommitEditing();
                int totalChecked = 0;
                if (MainGrid.VisibleRowCount > 0)
                {
                    for (int index = 0; index < MainGrid.VisibleRowCount; index++)
                    {
                        CheckableEntity check = MainGrid.GetRow(index) as CheckableEntity;
                        if (check != null)
                        {
                            if (check.IsChecked)
                            {
                                totalChecked++;
                            }
                        }
                    }
                }

                // With no visible rows, 0 equals 0 and the header becomes true.
                if (totalChecked == MainGrid.VisibleRowCount)
                {
                    // The flag is set only when the value actually changes. Setting the header to
                    // its current value would not reach the header handler that clears the flag.
                    if (GridHeaderIsChecked != true)
                    {
                        _gridHeaderChangedByCode = true;
                        GridHeaderIsChecked = true;
                    }
                }
                else if (totalChecked == 0)
                {
                    if (GridHeaderIsChecked != false)
                    {
                        _gridHeaderChangedByCode = true;
                        GridHeaderIsChecked = false;
                    }
                }
                else
                {
                    if (GridHeaderIsChecked != null)
                    {
                        _gridHeaderChangedByCode = true;
                        GridHeaderIsChecked = null;
                    }
                }
            }
        }

        #endregion

        private void TableViewPreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            System.Windows.Input.Keyboard.ClearFocus();
        }

        private void SearchBoxEditorLoaded(object sender, RoutedEventArgs e)
        {
            // The search box takes focus only when the search panel is switched on.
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
