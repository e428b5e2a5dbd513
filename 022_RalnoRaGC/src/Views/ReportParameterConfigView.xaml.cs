/*
 * Shows a modal dialog that edits a report's parameters through a ReportParameterConfigViewModel,
 * created either by the dialog factory or directly from a report. Every constructor path ends in
 * the parameterless one, which sets up the tool window and loads the XAML before the view model
 * becomes the DataContext. Apply saves through the view model and closes with true. Cancel closes
 * with false.
 */
using System.Windows;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using RalnoRa.ViewModel;
using System;
using RalnoRa.GC.Utils;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Summary description for ReportParameterConfigView
    /// </summary>
    public partial class ReportParameterConfigView : DXWindow
    {
        private ReportParameterConfigViewModel _viewModel;

        #region public class Factory : RalnoRa.Framework.DialogFactory

        public class Factory : RalnoRa.Framework.DialogFactory
        {
            #region DialogFactory Members

            public override bool? ShowDialog(object info, out object result)
            {
                // The result is always null. The only outcome is the dialog's true, false or null,
                // and info of any other type returns false without showing anything.
                result = null;

                ReportParameterConfigViewModel _info = info as ReportParameterConfigViewModel;
                if (_info == null)
                    return false;

                ReportParameterConfigView view = new ReportParameterConfigView(_info);
                return view.ShowDialog();
            }

            public override bool? ShowDialog(string fullClassName, object info, out object result, string title = null)
            {
                // The class name and title are ignored, so both overloads behave the same.
                return this.ShowDialog(info, out result);
            }

            #endregion	
        }
        #endregion 

        #region Constructors

        /// <summary>
        /// Builds a view model for the report, passing an empty string as its second argument.
        /// </summary>
        public ReportParameterConfigView(RalnoRa.GC.Reports.Model.ReportBase report) : this(new ReportParameterConfigViewModel(report, ""))
        {

        }

        public ReportParameterConfigView(ReportParameterConfigViewModel viewModel) : this()
        {
            _viewModel = viewModel;
            this.DataContext = _viewModel;
        }

        public ReportParameterConfigView()
        {
            new DXToolWindow(this, new DXToolWindowStyle() { IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/gear.png", IconPathType = System.UriKind.Absolute } );
            InitializeComponent();
        }

        #endregion

        private void uiApplyBt_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.Save();
            DialogResult = true;
        }

        private void uiCancelBt_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void ComboBoxEdit_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            // Each change to the edit value is relayed to the selected parameter so it can react
            // to the new value.
            _viewModel.SelectedParameter.FunctionParamValueChanged();
        }
    }
}
