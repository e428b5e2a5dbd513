/*
 * Dialog for choosing what to export. It creates its ExportChooserViewModel at construction but
 * binds it only once the window has loaded. On OK it asks that view model whether export can run,
 * then either hands the view model to a progress dialog or shows the reason it returned.
 */
using System;
using System.Windows;
using DevExpress.Xpf.Core;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using System.Windows.Input;
using DevExpress.Xpf.Printing;
using DevExpress.Xpf.Grid;
using RalnoRa.Framework;

namespace RalnoRa.GC.Views
{
	/// <summary>
	/// Lógica interna para ExportChooserView.xaml
	/// </summary>
	public partial class ExportChooserView : DXWindow
	{
		#region Private Members

		private ExportChooserViewModel _viewModel;
        #endregion

        #region Constructors

        public ExportChooserView()
		{
			// Styles the window as a tool window with an absolute pack icon before the XAML
			// content is built.
			new DXToolWindow(this, new DXToolWindowStyle()
            {
                IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/panel_config.png",
				IconPathType = UriKind.Absolute
            });
			InitializeComponent();
			_viewModel = new ExportChooserViewModel();
			Loaded += ExportChooserView_Loaded;
		}
		
		#endregion

		#region Events
		private void ExportChooserView_Loaded(object sender, RoutedEventArgs e)
		{
			// Unsubscribing makes the DataContext assignment happen once, even if Loaded fires
			// again.
			Loaded -= ExportChooserView_Loaded;
			DataContext = _viewModel;
		}

        private void DXWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                Utils.Utils.FocusNext();
            }
        }

        private void btOk_Click(object sender, RoutedEventArgs e)
		{
			string message = String.Empty;
			if (_viewModel.CanExport(out message))
			{
				bool? result = new ExportChooserProgressDialog(_viewModel).ShowDialog();
				// A null or false result leaves DialogResult unset, so this dialog stays open.
				if (result.HasValue && result.Value)
				{
					this.DialogResult = true;
				}
			}
			else
			{
				MessageDispatcher.ViewMessage(RalnoRa.Framework.ViewMessageImage.Information, RalnoRa.Utils.Localization.Language.Translate(37201), message);
			}
		}

		private void btCancel_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
		}

		#endregion

		private void TreeListView_RowDoubleClick(object sender, RowDoubleClickEventArgs e)
		{
			// A double-click toggles the clicked node between expanded and collapsed.
			if (uiAvailableResources.View.GetNodeByRowHandle(e.HitInfo.RowHandle).IsExpanded)
			{
				uiAvailableResources.View.CollapseNode(e.HitInfo.RowHandle);
			}
			else
			{
				uiAvailableResources.View.ExpandNode(e.HitInfo.RowHandle);
			}
		}
	}
}
