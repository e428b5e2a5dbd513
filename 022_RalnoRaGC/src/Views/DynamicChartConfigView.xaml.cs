/*
 * Hosts the editor for a dynamic chart and serves as the WPF view for DynamicChartViewModel,
 * reacting to the view model's clear, backup and restore requests. Before any saved settings are
 * applied, the constructor snapshots the docking layout as base64 and keeps it as the default
 * settings. On the first Loaded event it notifies the view model and then restores the saved
 * layout. Backup writes the current chart as JSON to a user-chosen file, and restore reads one
 * back as a fresh, unsaved chart. The IView members give the host the layout manager, ribbon and
 * view model, and closing goes through the view model before ViewClosed is raised.
 */
using DevExpress.Xpf.Docking;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using RalnoRa.UI.Utils;
using System.Windows.Forms;
using Newtonsoft.Json;
using RalnoRa.GC.Reports.Model;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using RalnoRa.Framework;
using System.IO;
using DevExpress.Xpf.Charts;
using RalnoRa.Entities;
using WaitCursor = RalnoRa.GC.Utils.WaitCursor;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for DynamicChartConfigView.xaml
    /// </summary>
    public partial class DynamicChartConfigView : System.Windows.Controls.UserControl, IView, IViewConfig
    {
        private DynamicChartViewModel _viewModel;
        /// <summary>
        /// Layout snapshot taken in the constructor, handed to RestoreLayout on every LoadSettings
        /// call and exposed through DefaultSettings.
        /// </summary>
        private EntityModelSettings _defaultSettings;

        public event EventHandler<ViewClosedEventArgs> ViewClosed;
        public DynamicChartConfigView(DynamicChartViewModel viewModel)
        {
            InitializeComponent();

            _viewModel = viewModel;

            // These handlers let the view model drive UI-only work (chart reset, file dialogs)
            // without referencing WPF or WinForms types itself.
            _viewModel.ClearChartRequest += _viewModel_ClearChartRequest;
            _viewModel.BackupRequest += _viewModel_BackupRequest;
            _viewModel.RestoreRequest += _viewModel_RestoreRequest;

            // LoadSettings runs only on Loaded, so at this point the layout still matches the XAML
            // and the snapshot records the untouched default.
            MemoryStream str = new MemoryStream();
            uiLayoutManager.SaveLayoutToStream(str);
            _defaultSettings = RalnoRa.Framework.EntityModelSettings.SaveDefaultSettings(Convert.ToBase64String(str.ToArray()), uiLayoutManager.GetPanelsName(), uiLayoutManager.GetPanelsCount());

            this.Loaded += View_Loaded;
            this.DataContext = _viewModel;
        }

        /// <summary>
        /// Detaches the three handlers that the constructor attached, and does nothing if no view
        /// model was assigned.
        /// </summary>
        ~DynamicChartConfigView()
        {
            if (_viewModel == null)
            {
                return;
            }
            _viewModel.ClearChartRequest -= _viewModel_ClearChartRequest;
            _viewModel.BackupRequest -= _viewModel_BackupRequest;
            _viewModel.RestoreRequest -= _viewModel_RestoreRequest;
        }

        void View_Loaded(object sender, RoutedEventArgs e)
        {
            // Unhooking first means the startup work runs once, even if the control is removed and
            // added to the visual tree again.
            this.Loaded -= View_Loaded;
            _viewModel.OnViewLoaded();
            // Runs after OnViewLoaded, so the view model is ready before the layout settings are
            // applied.
            LoadSettings(RalnoRa.Framework.LoadSettingsMode.All);
        }


        void _viewModel_BackupRequest(object sender, EventArgs e)
        {
            // Serialized before the dialog opens, so the file holds the chart as it was when the
            // backup was requested.
            var serializable = JsonConvert.SerializeObject(_viewModel.DynamicChart);
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "txt files (*.txt)|*.txt|All files (*.*)|*.*";
            // FilterIndex is 1-based, so 2 preselects the "All files" entry.
            saveFileDialog.FilterIndex = 2;
            saveFileDialog.DefaultExt = "txt";
            saveFileDialog.AddExtension = true;
            saveFileDialog.RestoreDirectory = true;
            using (new WaitCursor())
            {
                if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // WriteAllText replaces an existing file of the same name.
                    System.IO.File.WriteAllText(saveFileDialog.FileName, serializable);
                }
            }
        }

        void _viewModel_RestoreRequest(object sender, EventArgs e)
        {
            OpenFileDialog saveFileDialog = new OpenFileDialog();
            saveFileDialog.Filter = "txt files (*.txt)|*.txt|All files (*.*)|*.*";
            saveFileDialog.FilterIndex = 2;
            saveFileDialog.DefaultExt = "txt";
            saveFileDialog.AddExtension = true;
            saveFileDialog.RestoreDirectory = true;
            using (new WaitCursor())
            {
                if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    DynamicChartData dynamicChart;
                    try
                    {
                        // Only JsonException is caught and shown, while file read errors propagate
                        // to the caller.
                        dynamicChart = JsonConvert.DeserializeObject<DynamicChartData>(System.IO.File.ReadAllText(saveFileDialog.FileName));
                    }
                    catch (JsonException ex)
                    {
                        System.Windows.MessageBox.Show(ex.Message);
                        return;
                    }
                    // Clears the current entity, loads the parsed chart, then marks it as new, so
                    // the restored chart is handled as a new record.
                    _viewModel.NewEntity(null);
                    _viewModel.SetDynamicChart(dynamicChart);
                    _viewModel.SetIsNew();
                }
            }
        }

        void _viewModel_ClearChartRequest(object sender, EventArgs e)
        {
            // Drops the data, diagram, titles and legend so the control shows an empty chart.
            uiChart.DataSource = null;
            uiChart.Diagram = null;
            uiChart.Titles.Clear();
            uiChart.Legend = null;
        }

        #region IView Members

        //IView Members
        public IView Iview
        {
            get
            {
                return this;
            }
        }

        public object RootGroup
        {
            get
            {
                return uiRootGroup;
            }
        }


        public object ExtraFieldsPanel
        {
            get
            {
                // Looks up the extra-fields panel in the layout by its shared name.
                return uiLayoutManager.GetItem(RalnoRa.GC.Utils.Utils.ExtraFieldsPanelName);
            }
        }

        public bool AllowIncludeReports
        {
            get { return true; }
        }

        public object DockLayoutManager
        {
            get { return uiLayoutManager; }
        }

        public ViewModelBase ViewModelBase
        {
            get { return _viewModel; }
        }

        public EntityModelSettings DefaultSettings
        {
            get { return _defaultSettings; }
        }

        /// <summary>
        /// Serializes the live layout the same way as the constructor, and any failure is silently
        /// ignored.
        /// </summary>
        public void SaveSettings()
        {
            try
            {
                MemoryStream str = new MemoryStream();
                uiLayoutManager.SaveLayoutToStream(str);
                RalnoRa.GC.Utils.Utils.SaveViewSettings(uiLayoutManager, _viewModel, Convert.ToBase64String(str.ToArray()));
            }
            catch (Exception)
            {
            }
        }

        public void LoadSettings(RalnoRa.Framework.LoadSettingsMode loadMode =  RalnoRa.Framework.LoadSettingsMode.All)
        {
            try
            {
                // Errors are only written to the console, so a bad stored layout leaves the
                // current layout in place.
                RalnoRa.GC.Utils.Utils.RestoreLayout(uiLayoutManager, _viewModel, loadMode, _defaultSettings);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }

        }

        public string GetSettingsId()
        {
            return string.Empty;
        }

        public bool UseViewId
        {
            get { return false; }
        }

        public void Show()
        {
            // Opening the view without an entity starts a new chart.
            _viewModel.NewEntity(null);
        }

        public void Close()
        {
            try
            {
                ((DocumentPanel)Parent).Closed = true;
            }
            catch (Exception)
            {
            }

            // The view model is notified before listeners receive ViewClosed with its ViewId.
            _viewModel.OnViewClosed();

            if (ViewClosed != null)
            {
                ViewClosed(this, new ViewClosedEventArgs(_viewModel.ViewId));
            }
        }

        public object Ribbon
        {
            get { return MainRibbon; }
        }

        public string ViewId
        {
            get { return _viewModel.ViewId; }
        }

        public void Show(object Entity)
        {
            // A non-DynamicChartData argument throws InvalidCastException here.
            _viewModel.SetDynamicChart((DynamicChartData)Entity);
        }


        public RalnoRa.Utils.WindowTypes Type
        {
            get { return RalnoRa.Utils.WindowTypes.Report; }
        }


        public  ViewModelBase ViewModel
        {
            get { return _viewModel; }
        }
        #endregion IView Members

        private void uiExecuteButton_Click(object sender, RoutedEventArgs e)
        {
            // Renders a chart preview from the current configuration.
            _viewModel.PreviewChart();
        }

        private void uiButtonAddGroups_Click(object sender, RoutedEventArgs e)
        {
            // The dialog opens with the currently saved groups.
            var groupDialog = new UserGroupChooserDialogView(_viewModel.SavedPermissionGroups);
            groupDialog.Owner = System.Windows.Application.Current.MainWindow;
            // Only an OK result replaces SavedPermissionGroups, and a cancel leaves them
            // unchanged.
            if (groupDialog.ShowDialog().GetValueOrDefault() == true)
            {
                _viewModel.SavedPermissionGroups = groupDialog.SelectedGroups.Cast<UserGroupBE>().ToList();
            }
        }

        private void uiExecuteQueryButton_Click(object sender, RoutedEventArgs e)
        {
            // Runs the report query itself, separate from the chart preview button.
            _viewModel.ExecuteReportQuery();
        }
    }
}
