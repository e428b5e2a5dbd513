/*
 * A dialog that asks for a new layout name and lets the user pick the layout type and print type
 * only when opened with just a layout list; otherwise those combos stay disabled and keep the
 * values passed in. The window is its own IDataErrorInfo source, so the bound name is rejected if
 * it matches an existing layout (case-insensitive) or holds invalid file-name characters. Setting
 * LayoutType also forces ProjectType and raises PropertyChanged for it. OK closes with true only
 * when the name box has no validation error.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using DevExpress.Xpf.Charts;
using DevExpress.Xpf.Core;
using RalnoRa.GC.Utils;
using RalnoRa.Utils.Printing;
using static RalnoRa.Utils.Localization;
using DevExpress.Xpf.Editors.Validation;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for LayoutNameRequestView.xaml
    /// </summary>
    public partial class LayoutNameRequestView : DXWindow, IDataErrorInfo, INotifyPropertyChanged
    {
        private string _layoutName;
        private LayoutProjectType _projectType;
        private LayoutTypes _layoutType;
        private List<Layout> _layouts;



        public event PropertyChangedEventHandler PropertyChanged;


        public LayoutNameRequestView(List<Layout> layouts, LayoutProjectType projectType, LayoutTypes printType)
        {
            new DXToolWindow(this, new DXToolWindowStyle()
            {
                IconPath = @"pack://application:,,,/RalnoRa.Resources;component/Images/16x16/report-design.png",
                IconPathType = UriKind.RelativeOrAbsolute
            }); 
            _layouts = layouts;
            _projectType = projectType;
            _layoutType = printType;

            // The fields are assigned before InitializeComponent so that any binding or validation
            // run during initialization already sees the layout list and the chosen types.
            InitializeComponent(); 
            cboLayoutPrintType.IsEnabled = false;
            this.cboLayoutTypeGroup.IsEnabled = false;
        }

        /// <summary>
        /// Chains to the main constructor with Web and Print as starting values, then re-enables
        /// the two combos that constructor disabled.
        /// </summary>
        public LayoutNameRequestView(List<Layout> layouts) : this(layouts, LayoutProjectType.Web, LayoutTypes.Print)
        {
            cboLayoutPrintType.IsEnabled = true;
            this.cboLayoutTypeGroup.IsEnabled = true;
        }


        public string LayoutName
        {
            get
            {
                return this._layoutName;
            }
            set
            {
                this._layoutName = value;
            }
        }
        public int ProjectType
        {
            get
            {
                return (int)this._projectType;
            }
            set
            {
                this._projectType = (LayoutProjectType)value;
            }
        }

        public int LayoutType
        {
            get
            {
                return (int)this._layoutType;
            }
            set
            {
                this._layoutType = (LayoutTypes)value;

                // Print enables the print-type panel and resets the project type to Web; any other
                // type disables the panel and forces Mobile. Only ProjectType is announced, so
                // bindings to it refresh.
                if (this._layoutType == LayoutTypes.Print)
                {
                    stackPanelPrintType.IsEnabled = true;
                    this._projectType = LayoutProjectType.Web;

                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("ProjectType"));
                    }
                }
                else
                {
                    stackPanelPrintType.IsEnabled = false;
                    this._projectType = LayoutProjectType.Mobile;

                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("ProjectType"));
                    }

                }
            }
        }

        

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            if (!Validation.GetHasError(txtLayoutName))
            {
                this._layoutName = txtLayoutName.Text;
                // The combo index is offset by one before it becomes the project type, e.g. index
                // 1 gives enum value 2. This overwrites whatever the LayoutType setter chose.
                this._projectType = (LayoutProjectType)cboLayoutPrintType.SelectedIndex + 1;
                this.DialogResult = true;
                this.Close();
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// Whole-object errors are never reported; all messages come from the per-property indexer.
        /// </summary>
        public string Error => "";

        public string this[string columnName]
        {
            get
            {
                // An empty string means valid, which is the answer for every property other than
                // LayoutName.
                string result = "";

                if (columnName == "LayoutName")
                {
                    Layout existingLayout = null;

                    // A null name matches no layout, since Equals with a null argument returns
                    // false.
                    foreach (Layout l in _layouts)
                    {
                        if (l.Name.Equals(_layoutName, StringComparison.InvariantCultureIgnoreCase))
                        {
                            existingLayout = l;
                            break;
                        }
                    }

                    // A duplicate name takes precedence, and the character check runs only for
                    // names that are not blank.
                    if (existingLayout != null)
                    {
                        result = Language.Translate(34368);
                    }
                    else if (!string.IsNullOrWhiteSpace(_layoutName))
                    {
                        string validColumns = string.Empty;
                        char[] invalidFileNameChars = Path.GetInvalidFileNameChars();
                        char[] layoutNameChars = _layoutName.ToCharArray();

                        // The outer loop walks the invalid-character table and the inner loop the
                        // name, so offending characters are listed in table order and once per
                        // occurrence, e.g. a name containing two '?' adds "??".
                        for (int j = 0; j < invalidFileNameChars.Length; j++)
                        {
                            for (int i = 0; i < layoutNameChars.Length; i++)
                            {
                                if (invalidFileNameChars[j] == layoutNameChars[i])
                                {
                                    validColumns += invalidFileNameChars[j].ToString();
                                }
                            }
                        }

                        if (!string.IsNullOrEmpty(validColumns))
                        {
                            // The translated message is followed by the offending characters found
                            // above.
                            result = Language.Translate(44187) + " " + validColumns;
                        }
                    }
                }
                return result;
            }
        }
    }
}
