/*
 * Runs a modal quick-filter window for a DevExpress grid. The user picks a column, a condition and
 * one or two values, and that single condition is combined with whatever the embedded filter
 * editor holds, then written back to the grid's FilterCriteria. The constructor seeds the first
 * value from the selected or current row, and fillform builds the condition tables and the column
 * lists. After InitializeComponent, the column-change handler picks the editor kind and condition
 * set through ComboColumnType and shows the matching controls through ComboCodition. On OK,
 * FilterCriteriaComposer turns the stored state into a CriteriaOperator. If the grid has no
 * columns or no items, the window closes itself once loaded and shows a warning instead.
 */
using DevExpress.Data.Filtering;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors.Filtering;
using DevExpress.Xpf.Grid;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views.CustomControls;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using Key = System.Windows.Input.Key;

namespace RalnoRa.GC.Views
{
    public partial class FastFilterView : DXWindow, System.ComponentModel.INotifyPropertyChanged
    {
        #region Variabili

        /// <summary>
        /// The grid whose columns are offered, whose current filter seeds the filter editor, and
        /// whose FilterCriteria is replaced on OK.
        /// </summary>
        GridControl _grid;

        /// <summary>
        /// Columns handed to the embedded filter editor, added by subRotineFillForm in grid column
        /// order.
        /// </summary>
        ObservableCollection<FilterColumn> _filterColumns;

        /// <summary>
        /// FieldName to header caption; these are the items of the column combo. Because entries
        /// are set through the indexer, a repeated field name keeps the last caption instead of
        /// throwing.
        /// </summary>
        Dictionary<string, string> _comboColumns;

        /// <summary>
        /// FieldName to value type, read by FilterFieldType, which throws KeyNotFoundException if
        /// FilterFieldName has no entry here.
        /// </summary>
        Dictionary<string, Type> _comboColumnsType;

        /// <summary>
        /// Row used to seed the first filter value: the selected item, else the current item, else
        /// null.
        /// </summary>
        object _row;

        /// <summary>
        /// Runtime type of _row, used to look up each column's value type by property name; when no
        /// row was found it stays null and the column's own FieldType is used instead.
        /// </summary>
        Type _itemType;

        /// <summary>
        /// Entity type from the caller; ComboColumnType reads a CellTemplateAttribute from its
        /// property named FilterFieldName.
        /// </summary>
        Type _entityType;

        /// <summary>
        /// Non-null only when the value is chosen from a combo. It holds either an enum type taken
        /// from a cell_enum attribute, or one of the two parameter types used as markers for list
        /// and dictionary sources.
        /// </summary>
        Type _enum;

        /// <summary>
        /// Value type after unwrapping Nullable&lt;T&gt;, or the type given by the cell attribute;
        /// the null, notnull and between branches of FilterCriteriaComposer test it.
        /// </summary>
        Type _columnType;

        /// <summary>
        /// True for nullable value types and for strings. When true, getTypedFieldValue passes
        /// values through unconverted and the check box offers a third, indeterminate state.
        /// </summary>
        bool _columnTypeNullable;

        /// <summary>
        /// Source of combo items; only meaningful while _enum is the list marker type.
        /// </summary>
        ListCellTemplateAttributeParameters _enumList;

        /// <summary>
        /// Source of combo items; only meaningful while _enum is the dictionary marker type.
        /// </summary>
        DictionaryCellTemplateAttributeParameters _enumDic;

        /// <summary>
        /// Editor in which the value is typed; ComboCodition shows only the controls of this kind.
        /// </summary>
        enum _filterFieldDesignType
        {
            TextBox = 1,
            CheckBox = 2,
            DatePicker = 3,
            ComboBox = 4
        }

        /// <summary>
        /// Recomputed by ComboColumnType on every column change.
        /// </summary>
        _filterFieldDesignType _filterFieldDesign;

        //Proprietà dinamiche
        object _filterValue1;

        /// <summary>
        /// Upper bound of a between or notbetween range, shared by the second text box and the
        /// second date picker.
        /// </summary>
        object _filterValue2;

        //Dinamico
        Dictionary<string, string> _allConditions;

        /// <summary>
        /// Because ComboColumnType selects index 0, the first key of each subset becomes the
        /// default condition: contain for strings, equal for numbers, lessthan for dates.
        /// </summary>
        Dictionary<string, string> _conditionString;

        Dictionary<string, string> _conditionInt;

        Dictionary<string, string> _conditionBool;

        /// <summary>
        /// Date columns offer no null or notnull condition.
        /// </summary>
        Dictionary<string, string> _conditionDate;

        Dictionary<string, string> _conditionEnum;

        #endregion Variabili

        #region Costruttori

        /// <summary>
        /// Without a populated grid the window only arranges to close itself; with one, it runs
        /// these steps in this order.
        /// </summary>
        public FastFilterView(GridControl grid, Type entityType, ObservableCollection<Framework.Column> filterColumns = null)
        {
            if (grid != null && grid.Columns != null && grid.Columns.Count > 0 && grid.ItemsSource != null && (grid.ItemsSource as System.Collections.ICollection).Count > 0)
            {
                Utils.DXToolWindow toolWindow = new Utils.DXToolWindow(this, new Utils.DXToolWindowStyle { IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/zoom.png", IconPathType = System.UriKind.Absolute });

                _grid = grid;

                // The selected item takes priority over the current item as the row that seeds the
                // value.
                if (_grid.SelectedItem != null && _grid.SelectedItem != null)
                {
                    _row = _grid.SelectedItem;
                }
                else if (_grid.CurrentItem != null)
                {
                    _row = _grid.CurrentItem;
                }

                if (_row != null)
                {
                    // Column value types are resolved from the properties of this runtime type in
                    // subRotineFillForm, so it must be set before fillform runs.
                    _itemType = _row.GetType();
                }

                _entityType = entityType;

                // Runs after _grid, _itemType and _entityType are set, because it reads the grid
                // columns and the row type.
                fillform(filterColumns);

                InitializeComponent();

                // Called with null arguments, which the handler ignores. It needs the named
                // controls created by InitializeComponent, and it seeds the value and editors for
                // the default column.
                ComboColumns_SelectedIndexChanged(null, null);

                filterControl.FilterColumns = _filterColumns;

                // The editor starts from the grid's existing filter; OkClick compares
                // FilterCriteria against ActualFilterCriteria to detect edits made here.
                filterControl.FilterCriteria = _grid.FilterCriteria;

                this.Topmost = true;
            }
            else
            {
                // The close is deferred to Loaded instead of happening in the constructor.
                Loaded += CloseWindow;
            }

            // Runs in both branches, including when the window is about to close itself.
            VerifySpyPlugin();
        }

        /// <summary>
        /// Reads the "Spy Enable" setting from the executing assembly's configuration. A missing
        /// key or any failure while reading or converting it leaves the flag false. When the flag
        /// is true and the plugin DLL exists, a right mouse press is forwarded to the main window
        /// view model's SpyEvent.
        /// </summary>
        private void VerifySpyPlugin()
        {
            var configFile = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Reflection.Assembly.GetExecutingAssembly().Location);
            var flag = false;

            try
            {
                if (configFile.AppSettings.Settings.AllKeys.Contains("Spy Enable"))
                {
                    flag = System.Convert.ToBoolean(configFile.AppSettings.Settings["Spy Enable"].Value);
                }
            }
            catch
            {
                flag = false;
            }

            if (flag)
            {
                // The relative path resolves against the process working directory, not the
                // assembly folder.
                if (System.IO.File.Exists(@"plugins" + System.IO.Path.DirectorySeparatorChar + "RalnoRa.Localize.Custom.dll") == true)
                {
                    // Assumes the main window's DataContext is a MainWindowViewModel; any other
                    // type makes the cast throw on the right click.
                    this.MouseRightButtonDown += (a, b) => ((MainWindowViewModel)Application.Current.MainWindow.DataContext).SpyEvent.MouseDown();
                }
            }
        }

        #endregion Costruttori

        #region Eventi

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        #endregion Eventi

        #region Routines

        /// <summary>
        /// Loaded handler for the empty-grid case: it ends the dialog with a false result, closes
        /// it, then shows a warning message.
        /// </summary>
        void CloseWindow(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            this.Close();
            MessageDispatcher.ViewMessage(ViewMessageImage.Warning, RalnoRa.Utils.Localization.Language.Translate(33143), RalnoRa.Utils.Localization.Language.Translate(33144));
        }

        /// <summary>
        /// Builds the condition tables and the column lists, then chooses a default FilterFieldName
        /// when none is set.
        /// </summary>
        void fillform(ObservableCollection<Framework.Column> filterColumns)
        {
            //Lista generale delle possibili selezioni
            _allConditions = new Dictionary<string, string>();
            _allConditions.Add("contain", RalnoRa.Utils.Localization.Language.Translate(33145));
            _allConditions.Add("notcontain", RalnoRa.Utils.Localization.Language.Translate(33146));
            _allConditions.Add("equal", RalnoRa.Utils.Localization.Language.Translate(33147));
            _allConditions.Add("notequal", RalnoRa.Utils.Localization.Language.Translate(33148));
            _allConditions.Add("startwith", RalnoRa.Utils.Localization.Language.Translate(33149));
            _allConditions.Add("endwith", RalnoRa.Utils.Localization.Language.Translate(33150));
            _allConditions.Add("greaterthan", RalnoRa.Utils.Localization.Language.Translate(33151));
            _allConditions.Add("lessthan", RalnoRa.Utils.Localization.Language.Translate(33152));
            _allConditions.Add("between", RalnoRa.Utils.Localization.Language.Translate(33153));
            _allConditions.Add("notbetween", RalnoRa.Utils.Localization.Language.Translate(33154));
            _allConditions.Add("null", RalnoRa.Utils.Localization.Language.Translate(33155));
            _allConditions.Add("notnull", RalnoRa.Utils.Localization.Language.Translate(33156));

            //Lista delle condizioni stringhe
            _conditionString = new Dictionary<string, string>();
            _conditionString.Add("contain", _allConditions["contain"]);
            _conditionString.Add("notcontain", _allConditions["notcontain"]);
            _conditionString.Add("equal", _allConditions["equal"]);
            _conditionString.Add("notequal", _allConditions["notequal"]);
            _conditionString.Add("startwith", _allConditions["startwith"]);
            _conditionString.Add("endwith", _allConditions["endwith"]);
            _conditionString.Add("null", _allConditions["null"]);
            _conditionString.Add("notnull", _allConditions["notnull"]);

            //Lista delle condizioni interi
            _conditionInt = new Dictionary<string, string>();
            _conditionInt.Add("equal", _allConditions["equal"]);
            _conditionInt.Add("notequal", _allConditions["notequal"]);
            _conditionInt.Add("lessthan", _allConditions["lessthan"]);
            _conditionInt.Add("greaterthan", _allConditions["greaterthan"]);
            _conditionInt.Add("between", _allConditions["between"]);
            _conditionInt.Add("notbetween", _allConditions["notbetween"]);
            _conditionInt.Add("null", _allConditions["null"]);
            _conditionInt.Add("notnull", _allConditions["notnull"]);

            //Lista delle condizioni bool
            _conditionBool = new Dictionary<string, string>();
            _conditionBool.Add("equal", _allConditions["equal"]);
            _conditionBool.Add("notequal", _allConditions["notequal"]);
            _conditionBool.Add("null", _allConditions["null"]);
            _conditionBool.Add("notnull", _allConditions["notnull"]);

            //Lista delle condizioni date
            _conditionDate = new Dictionary<string, string>();
            _conditionDate.Add("lessthan", _allConditions["lessthan"]);
            _conditionDate.Add("greaterthan", _allConditions["greaterthan"]);
            _conditionDate.Add("between", _allConditions["between"]);
            _conditionDate.Add("notbetween", _allConditions["notbetween"]);
            _conditionDate.Add("equal", _allConditions["equal"]);
            _conditionDate.Add("notequal", _allConditions["notequal"]);

            //Lista delle condizioni enum
            _conditionEnum = new Dictionary<string, string>();
            _conditionEnum.Add("equal", _allConditions["equal"]);
            _conditionEnum.Add("notequal", _allConditions["notequal"]);
            _conditionEnum.Add("null", _allConditions["null"]);
            _conditionEnum.Add("notnull", _allConditions["notnull"]);

            _filterColumns = new ObservableCollection<FilterColumn>();
            _comboColumns = new Dictionary<string, string>();
            _comboColumnsType = new Dictionary<string, Type>();//Dizionario caratteristiche ed associazione tipo Type

            // When the caller passes columns, only grid columns whose FieldName appears in that
            // list are offered, in grid order rather than list order.
            if (filterColumns != null && filterColumns.Count > 0)
            {
                foreach (var column in _grid.Columns)
                {
                    var gridColumn = filterColumns.FirstOrDefault(x => x.FieldName == column.FieldName);
                    if (gridColumn != null)
                    {
                        subRotineFillForm(column);
                    }
                }
                // Falls back to the caller's first column; its name must also match a grid column
                // for FilterFieldType to find an entry.
                if (String.IsNullOrEmpty(FilterFieldName))
                {
                    FilterFieldName = filterColumns[0].FieldName;
                }
            }
            else
            {
                foreach (var column in _grid.Columns)
                {
                    subRotineFillForm(column);
                }

                if (String.IsNullOrEmpty(FilterFieldName))
                {
                    // Index 0 exists because the constructor only reaches fillform when the grid
                    // has at least one column.
                    FilterFieldName = _grid.Columns[0].FieldName;
                }
            }
        }

        /// <summary>
        /// Finds the position of _row in ItemsSource, converts that list index to a row handle, and
        /// reads the cell of FilterFieldName, not of the current column. It returns null when there
        /// is no current column, no seeding row, or the row is not found. For example, if _row is
        /// the third item, currentRow is 2 and GetRowHandleByListIndex(2) gives the handle that is
        /// read.
        /// </summary>
        object GetValue()
        {
            object result = null;
            if (_grid.CurrentColumn != null && _row != null)
            {
                var source = _grid.ItemsSource as System.Collections.IEnumerable;
                int currentRow = -1;
                if (source != null)
                {
                    int count = -1;
                    foreach (var row in source)
                    {
                        count++;
                        // For object operands == compares references, so only the same instance
                        // matches, not an equal copy.
                        if (row == _row)
                        {
                            currentRow = count;
                            break;
                        }
                    }

                    if (currentRow > -1)
                    {
                        result = _grid.GetCellValue(_grid.GetRowHandleByListIndex(currentRow), this.FilterFieldName);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Offers a grid column to filter on: in the column combo (by its caption), in the advanced
        /// filter editor, and with the type of its values (the row's property of that name, else
        /// the column's own type).
        /// </summary>
        void subRotineFillForm(GridColumn column)
        {
            // Resolution order: the row's property of that name, then the column's FieldType, then
            // string. A Nullable<int> property stays nullable here and is unwrapped later in
            // ComboColumnType.
            Type type = _itemType?.GetProperty(column.FieldName)?.PropertyType ?? column.FieldType ?? typeof(string);
            string caption = Convert.ToString(column.HeaderCaption);
            _filterColumns.Add(new FilterColumn { FieldName = column.FieldName, ColumnCaption = caption, ColumnType = type, EditSettings = column.EditSettings });
            _comboColumns[column.FieldName] = caption;
            _comboColumnsType[column.FieldName] = type;
        }

        #endregion Routines

        #region Property

        /// <summary>
        /// Items of the column combo, keyed by FieldName with captions as labels.
        /// </summary>
        public Dictionary<string, string> ComboColumns
        {
            get
            {
                return _comboColumns;
            }
        }

        /// <summary>
        /// Chosen column's FieldName. fillform gives it a default, and the column handler and
        /// composer read it as the current column.
        /// </summary>
        public string FilterFieldName { get; set; } = null;

        /// <summary>
        /// Type stored for FilterFieldName; throws KeyNotFoundException when the name was never
        /// added by subRotineFillForm.
        /// </summary>
        public Type FilterFieldType
        {
            get
            {
                return _comboColumnsType[FilterFieldName];
            }
        }

        /// <summary>
        /// Key of the chosen condition, one of the _allConditions keys. It stays null until set,
        /// and a null key makes FilterCriteriaComposer fall to its default branch and return null.
        /// </summary>
        public string FilterCondition { get; set; } = null;

        /// <summary>
        /// Each alias of _filterValue1 raises change notification only under its own name, so
        /// editors bound to the other aliases refresh only when ComboCodition raises their names.
        /// </summary>
        public object FilterTextBoxValue1
        {
            get
            {
                return _filterValue1;
            }
            set
            {
                _filterValue1 = value;
                RaisePropertyChanged("FilterTextBoxValue1");
            }
        }

        public object FilterTextBoxValue2
        {
            get
            {
                return _filterValue2;
            }
            set
            {
                _filterValue2 = value;
                RaisePropertyChanged("FilterTextBoxValue2");
            }
        }

        public object FilterCheckBoxValue
        {
            get
            {
                return _filterValue1;
            }
            set
            {
                _filterValue1 = value;
                RaisePropertyChanged("FilterCheckBoxValue");
            }
        }

        public object FilterDatePickerValue1
        {
            get
            {
                return _filterValue1;
            }
            set
            {
                _filterValue1 = value;
                RaisePropertyChanged("FilterDatePickerValue1");
            }
        }

        public object FilterDatePickerValue2
        {
            get
            {
                return _filterValue2;
            }
            set
            {
                _filterValue2 = value;
                RaisePropertyChanged("FilterDatePickerValue2");
            }
        }

        public object FilterComboBoxValue
        {
            get
            {
                return _filterValue1;
            }
            set
            {
                _filterValue1 = value;
                RaisePropertyChanged("FilterComboBoxValue");
            }
        }

        #endregion Property

        #region Events Forms

        /// <summary>
        /// Order matters. The value is seeded first, then ComboColumnType sets the editor kind and
        /// condition set, then ComboCodition runs with startFilter true so the seeded value is
        /// pushed into the visible editor and focused. The second value is always cleared.
        /// </summary>
        void ComboColumns_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            FilterTextBoxValue1 = GetValue();
            FilterTextBoxValue2 = null;
            ComboColumnType(FilterFieldType);
            ComboCodition(FilterCondition, true);
        }

        /// <summary>
        /// Resets the combo state, then derives _columnType, nullability and editor kind. Only
        /// string or Int32 fields are checked for a cell attribute. For example, an Int32 field
        /// with a cell_enum attribute whose Parameters is an enum type gets _enum set to that type
        /// and the ComboBox design with equal, notequal, null and notnull.
        /// </summary>
        void ComboColumnType(Type fieldType)
        {
            _enum = null;
            _columnType = null;
            _columnTypeNullable = false;

            if (fieldType == typeof(string) || fieldType == typeof(Int32))
            {
                CellTemplateAttribute att = null;
                try
                {
                    // The empty catch also covers a property not found on the entity type, since
                    // GetProperty then returns null; in that case no attribute applies.
                    att = _entityType.GetProperty(FilterFieldName).GetCustomAttributes(typeof(CellTemplateAttribute), false).FirstOrDefault() as CellTemplateAttribute;
                }
                catch (Exception)
                {
                }

                if (att != null && att.DataTemplate != null && att.Parameters != null)
                {
                    if (att.DataTemplate == "cell_enum" && att.Parameters is Type)
                    {

                        _enum = (Type)att.Parameters;
                        _columnType = typeof(Int32);
                    }
                    else if (att.DataTemplate == "cell_list" && att.Parameters is ListCellTemplateAttributeParameters)
                    {
                        _enum = typeof(ListCellTemplateAttributeParameters);
                        _enumList = (ListCellTemplateAttributeParameters)att.Parameters;
                        // A list-backed column is typed by its display property, since that is the
                        // value the list shows.
                        _columnType = _enumList.DisplayProp.PropertyType;
                    }
                    else if (att.DataTemplate == "cell_dic" && att.Parameters is DictionaryCellTemplateAttributeParameters)
                    {
                        _enum = typeof(DictionaryCellTemplateAttributeParameters);
                        _enumDic = (DictionaryCellTemplateAttributeParameters)att.Parameters;
                        _columnType = _enumDic.KeyType;
                    }
                }
            }
            if (_columnType == null)
            {
                // Example: a field of type int? unwraps to int and marks the column nullable.
                Type nullableType = Nullable.GetUnderlyingType(fieldType);
                if (nullableType != null)
                {
                    _columnTypeNullable = true;
                    _columnType = nullableType;
                }
                else
                {
                    _columnType = fieldType;
                }
            }

            if (_enum == null && _columnType == typeof(string))
            {
                // Strings are always treated as nullable, so null is accepted and values are not
                // converted.
                _columnTypeNullable = true;
                _filterFieldDesign = _filterFieldDesignType.TextBox;
                ComboCondition.ItemsSource = _conditionString;
                TextBoxValue1.MaskType = DevExpress.Xpf.Editors.MaskType.None;
                TextBoxValue2.MaskType = DevExpress.Xpf.Editors.MaskType.None;
            }
            else if (_enum == null && (_columnType == typeof(Int32) || _columnType == typeof(Decimal)))
            {
                _filterFieldDesign = _filterFieldDesignType.TextBox;
                ComboCondition.ItemsSource = _conditionInt;
                TextBoxValue1.MaskType = DevExpress.Xpf.Editors.MaskType.Numeric;
                TextBoxValue2.MaskType = DevExpress.Xpf.Editors.MaskType.Numeric;
            }
            else if (_enum == null && _columnType == typeof(Boolean))
            {
                _filterFieldDesign = _filterFieldDesignType.CheckBox;
                ComboCondition.ItemsSource = _conditionBool;
            }
            else if (_enum == null && _columnType == typeof(DateTime))
            {
                _filterFieldDesign = _filterFieldDesignType.DatePicker;
                ComboCondition.ItemsSource = _conditionDate;
            }
            else if (_enum != null)
            {
                _filterFieldDesign = _filterFieldDesignType.ComboBox;
                ComboCondition.ItemsSource = _conditionEnum;
            }
            else
            {
                // Any other type, such as long, double or Guid, uses an unmasked text box with
                // only equal, notequal, null and notnull offered.
                _filterFieldDesign = _filterFieldDesignType.TextBox;
                ComboCondition.ItemsSource = _conditionBool;
                TextBoxValue1.MaskType = DevExpress.Xpf.Editors.MaskType.None;
                TextBoxValue2.MaskType = DevExpress.Xpf.Editors.MaskType.None;
            }
            // Selecting index 0 makes the first key of the chosen subset the default condition.
            ComboCondition.SelectedIndex = 0;
        }

        void ComboCondition_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            ComboCodition(FilterCondition);
        }

        /// <summary>
        /// Hides every value editor, then shows the ones the condition needs for the current editor
        /// kind. startFilter is true only on a column change, when it also re-raises the seeded
        /// value so the editor shows it, and moves focus there.
        /// </summary>
        void ComboCodition(string caseSwitch, bool startFilter = false)
        {
            TextBoxValue1.Visibility = System.Windows.Visibility.Collapsed;
            TextBoxValue2.Visibility = System.Windows.Visibility.Collapsed;
            CheckBoxValue.Visibility = System.Windows.Visibility.Collapsed;
            DatePickerValue1.Visibility = System.Windows.Visibility.Collapsed;
            DatePickerValue2.Visibility = System.Windows.Visibility.Collapsed;
            ComboBoxValue.Visibility = System.Windows.Visibility.Collapsed;
            switch (caseSwitch)
            {
                // null and notnull take no value, so every editor stays hidden.
                case "null":
                case "notnull":
                    //Niente
                    break;

                case "between":
                case "notbetween":
                    if (_filterFieldDesign == _filterFieldDesignType.TextBox)
                    {
                        TextBoxValue1.Visibility = System.Windows.Visibility.Visible;
                        TextBoxValue2.Visibility = System.Windows.Visibility.Visible;
                        // Two text boxes need the wider container width; single-value cases reset
                        // it to Auto.
                        ValueContainer.Width = LabelValueContainer.Width;
                    }
                    else if (_filterFieldDesign == _filterFieldDesignType.DatePicker)
                    {
                        DatePickerValue1.Visibility = System.Windows.Visibility.Visible;
                        DatePickerValue2.Visibility = System.Windows.Visibility.Visible;
                    }
                    // Check box and combo designs show nothing here, but their condition sets
                    // contain neither between nor notbetween.
                    break;

                default:
                    if (_filterFieldDesign == _filterFieldDesignType.TextBox)
                    {
                        TextBoxValue1.Visibility = System.Windows.Visibility.Visible;
                        ValueContainer.Width = GridLength.Auto;

                        if (startFilter)
                        {
                            // Re-raising pushes the value seeded by GetValue into the text box; an
                            // empty value is not re-raised.
                            if ((_filterValue1 != null && !String.IsNullOrEmpty(_filterValue1.ToString())))
                            {
                                RaisePropertyChanged("FilterTextBoxValue1");
                            }

                            TextBoxValue1.Focus();
                            TextBoxValue1.SelectAll();
                        }
                    }
                    else if (_filterFieldDesign == _filterFieldDesignType.CheckBox)
                    {
                        CheckBoxValue.Visibility = System.Windows.Visibility.Visible;
                        CheckBoxValue.IsThreeState = _columnTypeNullable;
                        if (startFilter)
                        {
                            // A non-nullable bool column starts unchecked rather than
                            // indeterminate.
                            if (_filterValue1 == null && _columnTypeNullable == false)
                            {
                                _filterValue1 = false;
                            }
                            RaisePropertyChanged("FilterCheckBoxValue");
                            CheckBoxValue.Focus();
                        }
                    }
                    else if (_filterFieldDesign == _filterFieldDesignType.DatePicker)
                    {
                        DatePickerValue1.Visibility = System.Windows.Visibility.Visible;
                        if (startFilter)
                        {
                            if (_filterValue1 != null)
                            {
                                RaisePropertyChanged("FilterDatePickerValue1");
                            }

                            DatePickerValue1.Focus();
                        }
                    }
                    else if (_filterFieldDesign == _filterFieldDesignType.ComboBox)
                    {
                        ComboBoxValue.Visibility = System.Windows.Visibility.Visible;
                        ValueContainer.Width = GridLength.Auto;
                        // Value-to-label pairs for ComboBoxValue, keyed by the stored value so
                        // EditValue matches a key.
                        Dictionary<object, object> dic = new Dictionary<object, object>();

                        if (_enum == typeof(ListCellTemplateAttributeParameters))//Lista
                        {
                            var list = _enumList.List;
                            for (int i = 0; i < list.Count; i++)
                            {
                                // Dictionary.Add throws ArgumentException if two list items share
                                // the same value.
                                dic.Add(
                                   _enumList.ValueProp.GetValue(list[i], null),
                                   _enumList.DisplayProp.GetValue(list[i], null));
                            }
                        }
                        else if (_enum == typeof(DictionaryCellTemplateAttributeParameters))//Custom Dictionary
                        {
                            // Uses the attribute's own dictionary instance instead of the empty
                            // one created above.
                            dic = _enumDic.Dic;
                        }
                        else
                        {
                            try
                            {
                                // Keys are the enum members cast to int. A member that cannot be
                                // unboxed to int throws, and the empty catch leaves only the
                                // entries added before that point.
                                EnumTypeConverter converter = new RalnoRa.Utils.EnumTypeConverter(_enum);
                                foreach (var e in Enum.GetValues(_enum))
                                {
                                    dic.Add((int)e, new RalnoRa.Utils.EnumMapper(e, converter.GetDisplayName(e)).Description);
                                }
                            }
                            catch { }
                        }

                        if (startFilter)
                        {
                            if (_filterValue1 != null)
                            {
                                // Values of the Sex enum arrive as bool from the row, so false
                                // becomes 0 and true becomes 1 to match the int keys;
                                // FilterCriteriaComposer reverses this mapping.
                                if (_enum == typeof(Sex))
                                {
                                    if ((bool)_filterValue1 == false)
                                    {
                                        _filterValue1 = 0;
                                    }
                                    else if ((bool)_filterValue1 == true)
                                    {
                                        _filterValue1 = 1;
                                    }
                                }
                                ComboBoxValue.EditValue = _filterValue1;
                            }
                            ComboBoxValue.Focus();
                            ComboBoxValue.SelectAll();
                        }

                        // Items are assigned after EditValue, on every call, whether or not
                        // startFilter is set.
                        ComboBoxValue.ItemsSource = dic;
                    }
                    break;
            }
        }

        /// <summary>
        /// Merges the filter editor's criteria with the quick condition. If the editor still holds
        /// its initial criteria, those are kept; otherwise its edited ActualFilterCriteria is used.
        /// A non-null quick condition is then joined with And. For example, an editor holding [A] =
        /// 1 and a quick Contains([B], 'x') give the And of both. When both are null, the grid
        /// filter is cleared.
        /// </summary>
        void OkClick(object sender, RoutedEventArgs e)
        {
            CriteriaOperator result = null;
            // Composed first; it may rewrite _filterValue1 for the Sex enum.
            CriteriaOperator _op_2 = FilterCriteriaComposer();

            if (filterControl.FilterCriteria != null && filterControl.FilterCriteria == filterControl.ActualFilterCriteria)
            {
                result = filterControl.FilterCriteria;
            }
            else
            {
                if (filterControl.ActualFilterCriteria != null && filterControl.FilterCriteria != filterControl.ActualFilterCriteria)
                {
                    result = filterControl.ActualFilterCriteria;
                }
            }

            if (_op_2 != null)
            {
                if (result != null)
                {
                    result = CriteriaOperator.And(result, _op_2);
                }
                else
                {
                    result = _op_2;
                }
            }

            _grid.FilterCriteria = result;

            DialogResult = true;
            this.Close();
        }

        void CancelClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            this.Close();
        }

        void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            Key key = e.Key;
        }

        #endregion Events Forms

        #region Functions

        /// <summary>
        /// Notifies bindings of one property name; with no subscribers nothing happens.
        /// </summary>
        void RaisePropertyChanged(string prop)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(prop));
            }
        }

        /// <returns>CriteriaOperator</returns>
        CriteriaOperator FilterCriteriaComposer()
        {
            if (!(FilterFieldType.IsValueType || (FilterFieldType == typeof(string) || (FilterFieldType == typeof(RalnoRa.Entities.LongText))))) return null;
            if (_columnTypeNullable == false && _filterValue1 == null) return null;

            // Correzione enumeratori sempre true false
            if (_filterFieldDesign == _filterFieldDesignType.ComboBox && _enum == typeof(Sex))
            {
                if (_filterValue1.ToString() == "0")
                {
                    _filterValue1 = false;
                }
                if (_filterValue1.ToString() == "1")
                {
                    _filterValue1 = true;
                }
            }

            switch (FilterCondition)
            {
                case "contain":
                    {
                        // The value is passed as the ? parameter, so it is not parsed as criteria
                        // syntax; a null value becomes an empty string. Only the field name is
                        // placed into the text, inside brackets.
                        var result = CriteriaOperator.TryParse("Contains([" + FilterFieldName + "], ?)", _filterValue1?.ToString() ?? string.Empty);
                        return result;
                    }
                case "notcontain":
                    {
                        var result = CriteriaOperator.TryParse("Not Contains([" + FilterFieldName + "], ?)", _filterValue1?.ToString() ?? string.Empty);
                        return result;
                    }
                case "startwith":
                    {
                        var result = CriteriaOperator.TryParse("StartsWith([" + FilterFieldName + "], ?)", _filterValue1?.ToString() ?? string.Empty);
                        return result;
                    }
                case "endwith":
                    {
                        var result = CriteriaOperator.TryParse("EndsWith([" + FilterFieldName + "], ?)", _filterValue1?.ToString() ?? string.Empty);
                        return result;
                    }
                case "equal":
                    {
                        // For a nullable column with no value, equal becomes an Is Null test
                        // instead of a comparison with null.
                        if (_filterValue1 == null)
                        {
                            var result = CriteriaOperator.TryParse("[" + FilterFieldName + "] Is Null");
                            return result;
                        }
                        else
                        {
                            // The value is converted to the field's type first. For example, on a
                            // non-nullable int column the text "42" becomes the int 42.
                            var result = new BinaryOperator(FilterFieldName, getTypedFieldValue(_filterValue1, FilterFieldType), BinaryOperatorType.Equal);
                            return result;
                        }
                    }
                case "notequal":
                    {
                        if (_filterValue1 == null)
                        {
                            var result = CriteriaOperator.TryParse("[" + FilterFieldName + "] Is Not Null");
                            return result;
                        }
                        else
                        {                            
                            var result = new BinaryOperator(FilterFieldName, getTypedFieldValue(_filterValue1, FilterFieldType), BinaryOperatorType.NotEqual);
                            return result;
                        }
                    }
                case "greaterthan":
                    {
                        // Reached only with a value, since date and numeric columns pass here and
                        // a missing value on a non-nullable column already returned null.
                        var result = new BinaryOperator(FilterFieldName, getTypedFieldValue(_filterValue1, FilterFieldType), BinaryOperatorType.Greater);
                        return result;
                    }
                case "lessthan":
                    {
                        var result = new BinaryOperator(FilterFieldName, getTypedFieldValue(_filterValue1, FilterFieldType), BinaryOperatorType.Less);
                        return result;
                    }
                case "null":
                    // Numeric and bool columns use Is Null; strings and other types use
                    // IsNullOrEmpty, which also matches an empty string.
                    if (_columnType == typeof(Int32) || _columnType == typeof(Decimal) || _columnType == typeof(Boolean))//Numeric, bool, ..
                    {
                        var result = CriteriaOperator.TryParse("[" + FilterFieldName + "] Is Null");
                        return result;
                    }
                    else
                    {
                        var result = CriteriaOperator.TryParse("IsNullOrEmpty([" + FilterFieldName + "])");
                        return result;
                    }
                case "notnull":
                    if (_columnType == typeof(Int32) || _columnType == typeof(Decimal) || _columnType == typeof(Boolean))//Numeric, bool, ..
                    {
                        var result = CriteriaOperator.TryParse("[" + FilterFieldName + "] Is Not Null");
                        return result;
                    }
                    else
                    {
                        var result = CriteriaOperator.TryParse("Not IsNullOrEmpty([" + FilterFieldName + "])");
                        return result;
                    }
                case "between":
                    // A range without its upper bound adds no quick condition.
                    if (_filterValue2 == null) return null;
                    if (_columnType == typeof(string))
                    {
                        // String ranges compare the two text values as parameters, with null
                        // values becoming empty strings.
                        var result2 = CriteriaOperator.TryParse("[" + FilterFieldName + "]" + " Between " + "(?, ?)", _filterValue1?.ToString() ?? string.Empty, _filterValue2?.ToString() ?? string.Empty);
                        return result2;
                    }
                    else
                    {
                        // Both bounds are converted with the same rules as a single value.
                        var result = new BetweenOperator(FilterFieldName, getTypedFieldValue(_filterValue1, FilterFieldType), getTypedFieldValue(_filterValue2, FilterFieldType));
                        return result;
                    }
                case "notbetween":
                    if (_filterValue2 == null) return null;
                    if (_columnType == typeof(string))
                    {
                        var result2 = CriteriaOperator.TryParse("Not" + " [" + FilterFieldName + "]" + " Between " + "(?, ?)", _filterValue1?.ToString() ?? string.Empty, _filterValue2?.ToString() ?? string.Empty);
                        return result2;
                    }
                    else
                    {
                        var v1 = getTypedFieldValue(_filterValue1, FilterFieldType);
                        var v2 = getTypedFieldValue(_filterValue2, FilterFieldType);
                        // Expressed as an Or of two comparisons. For example, 10 and 20 give [F]
                        // < 10 Or [F] > 20.
                        var result = new BinaryOperator(FilterFieldName, v1, BinaryOperatorType.Less) | new BinaryOperator(FilterFieldName, v2, BinaryOperatorType.Greater);
                        return result;
                    }
                default:
                    return null;
            }
        }

        /// <summary>
        /// Converts a filter value to the column type. Nullable columns get the value unchanged.
        /// For DateTime, strings starting with "(IsBirthday)" or "(Now)" are returned as they are.
        /// Everything else goes through Convert.ChangeType, which throws on text it cannot parse.
        /// </summary>
        private object getTypedFieldValue(object value, Type type)
        {
            if (_columnTypeNullable == true)
            {
                return value;
            }
            else if (type == typeof(DateTime))
            {
                if (value != null && value is string)
                {
                    if (value.ToString().StartsWith("(IsBirthday)") || value.ToString().StartsWith("(Now)"))
                        return value;
                }
                return Convert.ChangeType(value, type);
            }
            // Reached only for non-nullable columns, so the target type is never a Nullable<T>,
            // which Convert.ChangeType cannot produce.
            return Convert.ChangeType(value, type);
        }

        #endregion Functions
    }
}
