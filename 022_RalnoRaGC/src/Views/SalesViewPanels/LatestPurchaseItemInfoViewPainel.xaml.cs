/*
 * Code-behind for a grid of an item's purchase price information, where the user recomputes and
 * applies new prices and margins through a SalesDocumentViewModel. The view model is captured once
 * on Loaded, and the handlers call into it and then refresh the grid. Editing the new margin
 * recalculates the price, and editing the price recalculates the margin.
 */
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Grid;
using RalnoRa.GC.Core.ViewModel;
using _DocumentItemToCompareViewModel = RalnoRa.Entities.ItemPricesInfo;

namespace RalnoRa.GC.Views.SalesViewPanels
{
	public partial class LatestPurchaseItemInfoViewPainel : UserControl
	{
		#region Vars

		/// <summary>
		/// Set only by the first Loaded event, and stays null if the DataContext is not a
		/// SalesDocumentViewModel at that moment.
		/// </summary>
		private SalesDocumentViewModel _dataContext;

		#endregion

		#region c'tor

		public LatestPurchaseItemInfoViewPainel()
		{
			InitializeComponent();
			Loaded += loaded_lpifp;
		}

		#endregion

		#region methods

		private void loaded_lpifp(object sender, RoutedEventArgs e)
		{
			// Unsubscribing makes the capture one-shot, so later reloads don't re-read
			// DataContext.
			Loaded -= loaded_lpifp;

			if (DataContext is SalesDocumentViewModel)
				_dataContext = (SalesDocumentViewModel)DataContext;
		}
		#endregion

		#region Events

		private void GCCurrentDetail_Loaded(object sender, RoutedEventArgs e)
		{
			// Pins the caption column to the left so it stays visible while scrolling; Columns may
			// be null.
			GridColumn column = GCCurrentDetail.Columns?.GetColumnByFieldName(nameof(_DocumentItemToCompareViewModel.FieldCaption));
			if (column != null)
				column.Fixed = FixedStyle.Left;

			// The custom margin headers need _dataContext already captured and cost price
			// changeable; otherwise the default headers stay.
			if (_dataContext != null && _dataContext.CanChangeCostPrice)
			{
				column = GCCurrentDetail.Columns.GetColumnByFieldName(nameof(_DocumentItemToCompareViewModel.CurrentMargin));
				if (column != null)
					column.HeaderTemplate = (DataTemplate)FindResource("CurrentMarginHeader");

				column = GCCurrentDetail.Columns.GetColumnByFieldName(nameof(_DocumentItemToCompareViewModel.MarginRef));
				if (column != null)
					column.HeaderTemplate = (DataTemplate)FindResource("MarginRefHeader");
			}
		}

		private void TableView_ShowingEditor(object sender, ShowingEditorEventArgs e)
		{
			e.Cancel = _dataContext.CanEditCellPurchaseItemInfo(e.Column.FieldName);
		}

		private void GCCurrentDetail_CustomColumnDisplayText(object sender, CustomColumnDisplayTextEventArgs e)
		{
			if (_dataContext == null)
				return;

			// Blanks row handle 0 for fields the view model flags, except NewPrice, which keeps
			// its text.
			if (e != null
				&& e.Column != null
				&& _dataContext.ChangeDisplayText(e.Column.FieldName)
				&& e.RowHandle == 0
				&& !e.Column.FieldName.Equals(nameof(_DocumentItemToCompareViewModel.NewPrice)))
			{
				e.DisplayText = "";
			}
		}

		private void TableView_CellValueChanged(object sender, CellValueChangedEventArgs e)
		{
			if (e.Column.FieldName == nameof(_DocumentItemToCompareViewModel.NewMargin))
				_dataContext.UpdateNewPrice();
			else if (e.Column.FieldName == nameof(_DocumentItemToCompareViewModel.NewPrice))
				_dataContext.UpdateNewMargin();

			// Refreshes after either update so the dependent column shows the recalculated value.
			GCCurrentDetail.RefreshData();
		}

		#endregion

		private void calculateByCurrentMargin_Click(object sender, RoutedEventArgs e)
		{
			_dataContext.CalculateByCurrentMargin();
			GCCurrentDetail.RefreshData();
		}

		private void calculateByMarginRef(object sender, RoutedEventArgs e)
		{
			_dataContext.CalculateByMarginRef();
			GCCurrentDetail.RefreshData();
		}

		private void CheckEdit_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
		{
			GCCurrentDetail.RefreshData();
		}

		private void ApplyNewPrices_Click(object sender, RoutedEventArgs e)
		{
			_dataContext.ApplyNewPrices();
			GCCurrentDetail.RefreshData();
		}
	}
}
