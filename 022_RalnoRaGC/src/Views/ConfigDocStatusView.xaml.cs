/*
 * Code-behind for a window that edits a list of document statuses in a grid, with its view model
 * set as DataContext. Handlers forward to the view model: Return or the editor button saves the
 * typed status, double-click edits the selected row, the up and down buttons reorder, and OK saves
 * everything before closing. On the first grid selection change, the Status column's editor is
 * replaced with one whose apply button deletes through the view model.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Grid;
using System;
using System.Windows;
using System.Windows.Input;
using RalnoRa.GC.Utils;
using RalnoRa.ViewModel;
using static RalnoRa.Utils.Localization;
using Key = System.Windows.Input.Key;

namespace RalnoRa.GC.Views
{
	public partial class ConfigDocStatusView : DXWindow
	{
		/// <summary>
		/// Set once the Status column editor has been swapped, so later selection changes keep that
		/// editor instead of building another.
		/// </summary>
		private bool _flag;
		private readonly ConfigDocStatusViewModel _viewModel = new ConfigDocStatusViewModel();

		public ConfigDocStatusView()
		{
			new DXToolWindow(this, new DXToolWindowStyle
			{
				IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/status.png",
				IconPathType = UriKind.Absolute
			});
			InitializeComponent();
			DataContext = _viewModel;
			uiDocStatusValue.Focus();
		}

		private void btInfo_Click(object sender, RoutedEventArgs e)
		{
			_viewModel.Delete();
		}

		private void gcDocStatus_SelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
		{
			if (!_flag)
			{
				TextEditSettings textEditSettings = new TextEditSettings();
				GridColumn columnByName = gcDocStatus.Columns.GetColumnByName("Status");
				// The mask settings come from the column's existing text editor when it has one;
				// otherwise the defaults of a fresh TextEditSettings are used.
				if (columnByName != null && (object)columnByName.EditSettings != null && (object)columnByName.EditSettings is TextEditSettings settings)
				{
					textEditSettings = settings;
				}
				ButtonInfo item = new ButtonInfo
				{
					GlyphKind = GlyphKind.Apply,
					Content = Language.Translate(35549)
				};
				item.Click += btInfo_Click;
				ButtonEditSettings editSettings = new ButtonEditSettings
				{
					AllowDefaultButton = false,
					IsTextEditable = false,
					Mask = textEditSettings.Mask,
					MaskType = textEditSettings.MaskType,
					MaskUseAsDisplayFormat = textEditSettings.MaskUseAsDisplayFormat,
					Buttons = 
					{
						item
					}
				};
				columnByName.EditSettings = editSettings;
				_flag = true;
			}
		}

		private void uiValueValue_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			// Focus returns to the status field only when the save reports success, so a failed
			// save leaves the cursor here.
			if (e.Key == Key.Return && _viewModel.SaveDocStatus())
			{
				uiDocStatusValue.Focus();
			}
		}

		private void gcDocStatus_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			_viewModel.EditSelectedStatus();
		}

		private void uiDocStatusValue_EventButtonClick(object sender, RoutedEventArgs e)
		{
			_viewModel.SaveDocStatus();
		}

		private void uiDocStatusValue_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				_viewModel.SaveDocStatus();
			}
		}

		private void btCancel_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void btOk_Click(object sender, RoutedEventArgs e)
		{
			_viewModel.SaveAll();
			Close();
		}

		private void MoveUp_Click(object sender, RoutedEventArgs e)
		{
			_viewModel.MoveToUp();
			// Reselecting the view model's selected row keeps the grid highlight on the moved
			// item.
			gcDocStatus.SelectedItem = _viewModel.SelectedRowDocStatus;
			gcDocStatus.CurrentItem = _viewModel.SelectedRowDocStatus;
		}

		private void MoveDown_Click(object sender, RoutedEventArgs e)
		{
			_viewModel.MoveToDown();
			gcDocStatus.SelectedItem = _viewModel.SelectedRowDocStatus;
			gcDocStatus.CurrentItem = _viewModel.SelectedRowDocStatus;
		}
	}
}
