/*
 * Opens a window with a pivot grid that shows the top N values of one model field, sorted against
 * a second field. The constructor copies each model field whose caption matches the row or column
 * name into the grid, placing it in the row or column area. It then calls SetFieldTop, which must
 * run after those fields exist because it searches the grid's own field list. SetFieldTop sorts
 * the row field in descending order by the column field and cuts it to the top N. Finally, a
 * right-click hook is added only when configuration enables it.
 */
using RalnoRa.GC.Core.ViewModel;
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Security.Policy;
using System.Windows;
using System.Windows.Input;
using RalnoRa.GC.Utils;

namespace RalnoRa.GC.Views
{
    public partial class PivotTableTopValues
    {
        string _rowAreaField;
        string _columnAreaField;
        /// <summary>
        /// Kept as decimal but turned into an int when applied; Convert.ToInt32 rounds half to
        /// even, so 2.5 gives 2 and 3.5 gives 4, and values beyond the int range throw
        /// OverflowException.
        /// </summary>
        decimal _numberTop;
        bool _showOthers;

        public PivotTableTopValues(
            PivotReportViewModel _viewModel,
            string rowAreaField,
            string columnAreaField,
            decimal numberTop,
            bool showOthers)
        {
            new DXToolWindow(this, new DXToolWindowStyle
            {
                IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/diverse/stats.png",
                IconPathType = UriKind.Absolute
            });
            this.InitializeComponent();
            this.DataContext = _viewModel;
            this._rowAreaField = rowAreaField;
            this._columnAreaField = columnAreaField;
            this._numberTop = numberTop;
            this._showOthers = showOthers;
            // The title is two translated text pieces joined with the top count and both field
            // captions, e.g. a count of 10 appears as "10".
            this.Title = RalnoRa.Utils.Localization.Language.Translate(35457) + this._numberTop.ToString() + " - " + this._rowAreaField + RalnoRa.Utils.Localization.Language.Translate(35456) + this._columnAreaField;

            PivotGridFieldAreaToDXType pivottableAreaToDxArea = new PivotGridFieldAreaToDXType();

            // BeginUpdate and EndUpdate wrap the field additions so the grid applies them as one
            // change.
            this.uiPivotGrid.BeginUpdate();
            // Captions are matched by exact, case-sensitive equality. A model field whose caption
            // equals both names is added twice, once in each area.
            foreach (RalnoRa.Framework.PivotGridField item in _viewModel.Model.Fields)
            {
                if (item.Caption == this._rowAreaField)
                {
                    DevExpress.Xpf.PivotGrid.PivotGridField fieldRow = new DevExpress.Xpf.PivotGrid.PivotGridField
                    {
                        Name = item.Name,
                        Caption = item.Caption,
                        FieldName = item.FieldName,
                        Area = pivottableAreaToDxArea.Convert(RalnoRa.Framework.PivotFieldArea.RowArea)
                    };

                    this.uiPivotGrid.Fields.Add(fieldRow);
                }

                if (item.Caption == this._columnAreaField)
                {
                    DevExpress.Xpf.PivotGrid.PivotGridField fieldColumn = new DevExpress.Xpf.PivotGrid.PivotGridField
                    {
                        Name = item.Name,
                        Caption = item.Caption,
                        FieldName = item.FieldName,
                        Area = pivottableAreaToDxArea.Convert(RalnoRa.Framework.PivotFieldArea.Column)
                    };

                    this.uiPivotGrid.Fields.Add(fieldColumn);
                }
            }

            this.uiPivotGrid.EndUpdate();

            this.SetFieldTop();

            this.VerifySpyPlugin();
        }

        private void VerifySpyPlugin()
        {
            // The settings come from the .config file belonging to the executing assembly's
            // location.
            var configFile = ConfigurationManager.OpenExeConfiguration(System.Reflection.Assembly.GetExecutingAssembly().Location);

            bool hasSpyEnable = false;
            try
            {
                // A missing key leaves the flag false. A value Convert.ToBoolean cannot parse,
                // such as "yes", throws and is caught below, which also gives false.
                if (configFile.AppSettings.Settings.AllKeys.Contains("Spy Enable"))
                    hasSpyEnable = Convert.ToBoolean(configFile.AppSettings.Settings["Spy Enable"].Value);
            }
            catch
            {
                hasSpyEnable = false;
            }

            if (hasSpyEnable)
            {
                // The relative path is resolved against the current working directory, not the
                // executable's folder.
                if (File.Exists("plugins" + System.IO.Path.DirectorySeparatorChar + "RalnoRa.Localize.Custom.dll"))
                {
                    // At click time, the handler casts the main window's DataContext to
                    // MainWindowViewModel; any other DataContext type throws InvalidCastException
                    // there.
                    this.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(
                    (object a, MouseButtonEventArgs b)
                        =>
                    {
                        ((MainWindowViewModel)(App.Current.MainWindow.DataContext)).SpyEvent.MouseDown();
                    });
                }
            }
        }

        private void SetFieldTop()
        {
            // This guard returns early, without touching any field, when the named grid element is
            // absent.
            if (this.uiPivotGrid == null)
                return;

            this.uiPivotGrid.BeginUpdate();

            foreach (DevExpress.Xpf.PivotGrid.PivotGridField item in this.uiPivotGrid.Fields)
            {
                if (item.Caption == this._rowAreaField)
                {
                    item.Visible = true;
                    item.SortOrder = DevExpress.Xpf.PivotGrid.FieldSortOrder.Descending;

                    // Every grid field with the column caption gets width 350. If several match,
                    // the last one becomes the sort key.
                    foreach (DevExpress.Xpf.PivotGrid.PivotGridField c in this.uiPivotGrid.Fields)
                    {
                        if (c.Caption == this._columnAreaField)
                        {
                            c.Width = 350;
                            item.SortByField = c;
                        }
                    }

                    // TopValueCount is set only on the row field, so the N limit applies to row
                    // values ranked by the column field.
                    item.TopValueCount = Convert.ToInt32(this._numberTop);
                    item.TopValueShowOthers = this._showOthers;
                }
                else
                {
                    // Every other field gets a count of 0, so only the row field carries a
                    // top-value setting.
                    item.TopValueCount = 0;
                }
            }

            this.uiPivotGrid.EndUpdate();
        }
    }
}
