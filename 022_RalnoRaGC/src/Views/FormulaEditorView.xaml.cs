/*
 * FormulaData and DataCategory hold insertable formula items grouped by category.
 * FormulaEditorView is a dialog bound to itself. Built with a type, it lists that type's public
 * int, decimal and float properties in one translated category sorted by display name, and selects
 * the first category on load. Operator buttons and double-clicking an item insert text into
 * Formula at a remembered caret position, then raise PropertyChanged so the text box refreshes.
 * Apply checks Formula with ExpressionEvaluator and closes with DialogResult true only when there
 * are no errors; Cancel clears Formula and closes with false.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Utils;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// One insertable item: DisplayName is what the list shows, and FunctionName is the text
    /// inserted into the formula.
    /// </summary>
    public class FormulaData
    {
        private String _displayName;
        public String DisplayName
        {
            get
            {
                return this._displayName;
            }
            set
            {
                this._displayName = value;
            }
        }
        private String _functionName;
        private Object _defaultvalue;
        private String _description;

        public String Description
        {
            get
            {
                return this._description;

            }
            set
            {
                this._description = value;
            }
        }
        /// <summary>
        /// Stored bare but read in brackets: setting "Amount" reads back "[Amount]", which is what
        /// gets inserted.
        /// </summary>
        public String FunctionName
        {
            get
            {
                return "[" + _functionName + "]";
            }
            set
            {
                this._functionName = value;
            }
        }
        public Object DefaultValue
        {
            get
            {
                return this._defaultvalue;
            }
            set
            {
                this._defaultvalue = value;
            }
        }
    }
    public class DataCategory
    {
        private String _displayname;
        public String DisplayName
        {
            get
            {
                return this._displayname;
            }
            set
            {
                this._displayname = value;
            }
        }
        /// <summary>
        /// Starts as an empty list, so items can be added straight after construction.
        /// </summary>
        private List<FormulaData> _data = new List<FormulaData>();
        public List<FormulaData> Data
        {
            get
            {
                return _data;
            }
            set
            {
                _data = value;
            }
        }

    }

    
    public partial class FormulaEditorView : DevExpress.Xpf.Core.DXWindow, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private List<DataCategory> _categories;
        private DataCategory _selectedCategory;
        private FormulaData _selectedFormulaData;
        private String _formula = "";
        private System.Reflection.PropertyInfo[] _propertiList;
        /// <summary>
        /// Null or empty input is stored as "", keeping _formula non-null for the Insert calls
        /// below, which write the field directly and bypass this setter.
        /// </summary>
        public String Formula
        {
            get
            {
                return this._formula;
            }
            set
            {
                if (!String.IsNullOrEmpty(value))
                {
                    this._formula = value;
                }
                else
                {
                    this._formula = "";
                }
            }
        }

        public List<DataCategory> Categories
        {
            get
            {
                return this._categories;
            }
            set
            {
                if (_categories != value)
                {
                    _categories = value;
                    RaisePropertyChange("Categories");
                }
            }
        }
        public FormulaData SelectedFormulaData
        {
            get
            {
                return this._selectedFormulaData;
            }
            set
            {
                if (this._selectedFormulaData != value)
                {
                    this._selectedFormulaData = value;
                    RaisePropertyChange("SelectedFormulaData");
                }

            }
        }

        public DataCategory SelectedCategory
        {
            get
            {
                return this._selectedCategory;
            }
            set
            {
                if (this._selectedCategory != value)
                {
                    this._selectedCategory = value;
                    RaisePropertyChange("SelectedCategory");
                }

            }
        }
        /// <summary>
        /// Insertion point in _formula. It starts at 0, is captured when the text box loses focus,
        /// and each insert advances it past the inserted text.
        /// </summary>
        int _lastTextIndex;

        /// <summary>
        /// Starts with no categories and no focus hook, so the insertion point moves only through
        /// inserts.
        /// </summary>
        public FormulaEditorView()
        {
            DXToolWindow dxToolWindow = new DXToolWindow(this, new DXToolWindowStyle());
            InitializeComponent();
            this.DataContext = this;
            this.Loaded += FormulaEditorView_Loaded;
            _categories = new List<DataCategory>();
        }
        public FormulaEditorView(Type souceObjectType)
        {
            DXToolWindow dxToolWindow = new DXToolWindow(this, new DXToolWindowStyle());
            InitializeComponent();
            this.DataContext = this;
            this.Loaded += FormulaEditorView_Loaded;
            this.txtFormula.LostKeyboardFocus += TxtFormula_LostKeyboardFocus;
            _categories = new List<DataCategory>();

            DataCategory GCCommand = new DataCategory();
            GCCommand.DisplayName = Language.Translate(30953);

            this._propertiList = souceObjectType.GetProperties();
            FormulaData data;
            // Numbers descriptions in the order GetProperties returns the properties; after the
            // sort below they need not ascend.
            int num = 1;
            Object[] displayNameAttributes;

            foreach (PropertyInfo propye in _propertiList)
            {
              

                // Only these exact types qualify; nullable versions, double and long are left out.
                if (propye.PropertyType == typeof(int) || propye.PropertyType == typeof(decimal) || propye.PropertyType == typeof(float))
                {
                    displayNameAttributes = propye.GetCustomAttributes(typeof(DisplayNameLocalized), false);

                    data = new FormulaData();
                    data.Description = Language.Translate(44066) + " " + (num++).ToString();
                    // Uses the DisplayNameLocalized attribute when present, otherwise the raw
                    // property name.
                    data.DisplayName = displayNameAttributes.Length > 0 ? ((DisplayNameLocalized)displayNameAttributes[0]).DisplayName : propye.Name;

                    data.FunctionName = propye.Name;
                    GCCommand.Data.Add(data);
                }
            }

            GCCommand.Data = GCCommand.Data.OrderBy(x => x.DisplayName).ToList();

            
            
            _categories.Add(GCCommand);

        }
        
        /// <summary>
        /// Selecting the first category on load fills the item list without a user click.
        /// </summary>
        private void FormulaEditorView_Loaded(object sender, RoutedEventArgs e)
        {
            if (_categories.Count > 0)
            {
                this.SelectedCategory = _categories[0];
            }
        }

        /// <summary>
        /// Clicking a button or list takes focus from the text box, so the caret position at that
        /// moment becomes the insertion point.
        /// </summary>
        private void TxtFormula_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            _lastTextIndex = txtFormula.SelectionStart;
        }

        /// <summary>
        /// Inserts the button's Tag padded with spaces. With "[A]" and index 3, "+" gives "[A] + ",
        /// the index becomes 3+1+2=6 and the caret goes to 5. An index past the current length
        /// makes Insert throw, and the catch leaves the formula unchanged.
        /// </summary>
        private void OnOperatorButtonClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                String operatorType = ((FrameworkElement)sender).Tag.ToString();
                if (_lastTextIndex >= 0)
                {
                    _formula = _formula.Insert(_lastTextIndex, " " + operatorType + " ");
                    _lastTextIndex = _lastTextIndex + operatorType.Length + 2;
                    RaisePropertyChange("Formula");

                    txtFormula.SelectionStart = (_lastTextIndex - 1);
                }
            }
            catch (Exception)
            {

            }
        }

        private void ApplyButtonClick(object sender, RoutedEventArgs e)
        {
            // The dialog closes as accepted only if the expression parses; otherwise the
            // evaluator's message is shown and the window stays open.
            ExpressionEvaluator evaluator = new ExpressionEvaluator(_formula);
            if (!evaluator.HasErrors)
            {
                this.DialogResult = true;
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(41349), evaluator.ErrorMessage);
            }
        }

        private void CancelButtonClick(object sender, RoutedEventArgs e)
        {
            // Clearing the field means a caller reading Formula after cancel gets an empty string;
            // no change notification is raised.
            _formula = string.Empty;
            this.DialogResult = false;
        }

        private void OnFomulaDataDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // An index of 0 with existing text appends instead of prefixing: for "[A] +"
                // (length 5), the item goes in at 5.
                if (_lastTextIndex == 0 && _formula.Length > 0)
                {
                    _lastTextIndex = _formula.Length;
                }

                if (_lastTextIndex >= 0)
                {
                    // With no selected item this throws, and the catch leaves the formula as it
                    // was.
                    _formula = _formula.Insert(_lastTextIndex, this._selectedFormulaData.FunctionName);
                    _lastTextIndex = _lastTextIndex + this._selectedFormulaData.FunctionName.Length;
                    RaisePropertyChange("Formula");
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Notifies bindings on this window, which is its own DataContext.
        /// </summary>
        private void RaisePropertyChange(String propertyName)
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
