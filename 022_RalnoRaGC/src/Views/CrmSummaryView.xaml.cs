/*
 * Shows a customer's, or a whole document type's, monthly sales and receipts for three yearly
 * series as a chart and as tables of currency text. The static CustomerChanged event on
 * CrmSummaryViewModel drives every refresh; this view raises it itself when it becomes visible and
 * when the tax checkbox changes. Each refresh runs two BackgroundWorkers that build the report
 * models off the UI thread. The completion handlers then write the results into the controls on
 * the UI thread, and a version counter discards the output of any refresh that a newer one has
 * overtaken. Close must be called to detach the view from the static event.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Charts;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Reports;
using RalnoRa.GC.Reports.ChartReports;
using RalnoRa.Utils;
using RalnoRa.GC.Reports.ChartReports;

namespace RalnoRa.GC.Views
{
    public partial class CrmSummaryView : UserControl, IView<CrmSummaryViewModel>
    {
        /// <summary>
        /// Whether sales totals include tax; set by the checkbox handlers and read on the worker
        /// thread when the sales report is built. Receipts reports ignore it.
        /// </summary>
        private bool _withTax;
        /// <summary>
        /// Null when the parameterless constructor is used, in which case no member that reads it
        /// is usable and no refresh subscription exists.
        /// </summary>
        private CrmSummaryViewModel _viewModel;
        /// <summary>
        /// Built on a worker thread inside DoWork and assigned in RunWorkerCompleted on the UI
        /// thread.
        /// </summary>
        private ChartReportViewModel salesChartViewModel;
        /// <summary>
        /// Assigned in the receipts completion handler only when that refresh is still current; no
        /// chart is built from it here, only the receipts tables.
        /// </summary>
        private ChartReportViewModel receiptsChartViewModel;
        /// <summary>
        /// Incremented once per accepted CustomerChanged raise, shared by both workers of that
        /// raise; completion handlers compare their captured copy with it so only the newest
        /// refresh writes to the screen.
        /// </summary>
        private int _refreshVersion;

        /// <summary>
        /// Designer-style constructor: builds the controls only, without a view model and without
        /// subscribing to CustomerChanged.
        /// </summary>
        public CrmSummaryView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runtime constructor: binds the view model, subscribes to the shared refresh event and
        /// adapts captions to the document type. Nothing is loaded here; the first load comes from
        /// the IsVisibleChanged handler raising CustomerChanged.
        /// </summary>
        public CrmSummaryView(CrmSummaryViewModel ViewModel)
        {
            InitializeComponent();

            _viewModel = ViewModel;
            DataContext = _viewModel;

            // CustomerChanged is a static event, so every CrmSummaryView built with a view model
            // hears every raise until it is closed. This includes raises from other instances' checkboxes and
            // visibility changes.
            CrmSummaryViewModel.CustomerChanged += CrmSummaryViewModel_CustomerChanged;

            // Purchase documents reuse this layout, so only the two table captions are swapped
            // for translated text. All the figures come from the same reports.
            if(_viewModel.DocType == EDocumentType.Purchase)
            {
                salesTableLabel.Content = RalnoRa.Utils.Localization.Language.Translate(32097);
                paymentsTableLabel.Content = RalnoRa.Utils.Localization.Language.Translate(33967);
            }
        }

        /// <summary>
        /// Starts one refresh of both reports. The sales and receipts workers run independently and
        /// may finish in either order. Each completion is checked against the same version number,
        /// so a fast second raise discards both halves of the first.
        /// </summary>
        private void CrmSummaryViewModel_CustomerChanged(object sender, EventArgs e)
        {
            // Hidden views skip the work entirely; they pick up the current customer later because
            // becoming visible raises the event again.
            if(IsVisible)
            {
                // Locals captured by the lambdas carry the results from the worker thread to
                // RunWorkerCompleted, which runs on the UI thread, so controls are touched only
                // there.
                System.ComponentModel.BackgroundWorker chartWorker = new System.ComponentModel.BackgroundWorker();
                TotalSalesByMonthForCustomerChartReport model = null;
                ChartReportViewModel salesResult = null;
                // Captured per raise. Example: two raises in quick succession give versions 1 and
                // 2; when the first workers complete, _refreshVersion is already 2, so their
                // results are dropped.
                int version = ++_refreshVersion;
                chartWorker.DoWork += (a, b) => 
                {
                    // A selected customer gives a per-customer report keyed by KeyId. With no
                    // customer, the report is built for the whole document type instead.
                    if(_viewModel.Customer != null)
                    {
                        model = new TotalSalesByMonthForCustomerChartReport(_viewModel.Customer.KeyId, _withTax);
                    }
                    else
                    {
                        model = new TotalSalesByMonthForCustomerChartReport(_viewModel.DocType, _withTax);
                    }
                    // Refresh runs here on the worker thread so the data load does not block the
                    // UI; the wrapper view model is only handed to the UI after completion.
                    salesResult = new ChartReportViewModel(model);
                    salesResult.Model.Refresh();
                };
                chartWorker.RunWorkerAsync();
                chartWorker.RunWorkerCompleted += (a,b) => 
                {
                    // A failed load or an outdated refresh leaves the previous chart and figures
                    // unchanged rather than clearing them.
                    if(b.Error != null || version != _refreshVersion)
                    {
                        return;
                    }
                    // Only the sales data is drawn as a chart; the same series then feeds the
                    // sales table.
                    salesChartViewModel = salesResult;
                    BuildChart(salesChartViewModel);
                    FillSalesFields(model.Series);
                };

                // Second worker for receipts, running in parallel with the sales worker and
                // sharing the same version number.
                System.ComponentModel.BackgroundWorker chartWorkerReceipts = new System.ComponentModel.BackgroundWorker();
                TotalReceiptsByMonthForCustomerChartReport modelReceipts = null;
                ChartReportViewModel receiptsResult = null;
                chartWorkerReceipts.DoWork += (a, b) => 
                {
                    if(_viewModel.Customer != null)
                    {
                        // Receipt reports take no tax flag, so toggling tax reloads receipts with
                        // the same arguments.
                        modelReceipts = new TotalReceiptsByMonthForCustomerChartReport(_viewModel.Customer.KeyId);
                    }
                    else
                    {
                        modelReceipts = new TotalReceiptsByMonthForCustomerChartReport(_viewModel.DocType);
                    }
                    receiptsResult = new ChartReportViewModel(modelReceipts);
                    receiptsResult.Model.Refresh();
                };
                chartWorkerReceipts.RunWorkerAsync();
                chartWorkerReceipts.RunWorkerCompleted += (a, b) => 
                {
                    if(b.Error != null || version != _refreshVersion)
                    {
                        return;
                    }
                    // Stored for later use and rendered only as the receipts table, not as a
                    // chart.
                    receiptsChartViewModel = receiptsResult;
                    FillReceiptsFields(modelReceipts.Series);
                };
            }
        }

        /// <summary>
        /// Writes the receipts table. It expects at least three series, each with at least twelve
        /// TotalReceiptsByMonthForCustomerData values in month order; fewer entries raise an index
        /// error and other value types raise a cast error. Index 0 is the row labelled as the
        /// oldest year, 1 the previous year and 2 the current year.
        /// </summary>
        private void FillReceiptsFields(List<Reports.Model.ChartSeries> series)
        {
            // Month captions are read from series 0 only, on the assumption that all three series
            // list the same months in the same order.
            lbJanuaryReceipt.Content = ((TotalReceiptsByMonthForCustomerData)series[0].Values[0]).Month;
            lbFebruaryReceipt.Content = ((TotalReceiptsByMonthForCustomerData)series[0].Values[1]).Month;
            lbMarchReceipt.Content = ((TotalReceiptsByMonthForCustomerData)series[0].Values[2]).Month;
            lbAprilReceipt.Content = ((TotalReceiptsByMonthForCustomerData)series[0].Values[3]).Month;
            lbMayReceipt.Content = ((TotalReceiptsByMonthForCustomerData)series[0].Values[4]).Month;
            lbJuneReceipt.Content = ((TotalReceiptsByMonthForCustomerData)series[0].Values[5]).Month;
            lbJulyReceipt.Content = ((TotalReceiptsByMonthForCustomerData)series[0].Values[6]).Month;
            lbAugustReceipt.Content = ((TotalReceiptsByMonthForCustomerData)series[0].Values[7]).Month;
            lbSeptemberReceipt.Content = ((TotalReceiptsByMonthForCustomerData)series[0].Values[8]).Month;
            lbOctoberReceipt.Content = ((TotalReceiptsByMonthForCustomerData)series[0].Values[9]).Month;
            lbNovemberReceipt.Content = ((TotalReceiptsByMonthForCustomerData)series[0].Values[10]).Month;
            lbDecemberReceipt.Content = ((TotalReceiptsByMonthForCustomerData)series[0].Values[11]).Month;

            // Year captions come from each series' DisplayName, mapped in reverse index order:
            // series 2 is the current year.
            lbYearReceipt.Content = series[2].DisplayName;
            lbPrevYearReceipt.Content = series[1].DisplayName;
            lbOldYearReceipt.Content = series[0].DisplayName;

            // The format string is assembled at runtime as "{0:" plus the active currency's mask
            // plus "}", so every cell follows the currently selected currency settings. The mask
            // is fetched again for each cell.
            currJanReceipt.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", ((TotalReceiptsByMonthForCustomerData)series[2].Values[0]).Total);
            currFevReceipt.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", ((TotalReceiptsByMonthForCustomerData)series[2].Values[1]).Total);
            currMarReceipt.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", ((TotalReceiptsByMonthForCustomerData)series[2].Values[2]).Total);
            currAbrReceipt.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", ((TotalReceiptsByMonthForCustomerData)series[2].Values[3]).Total);
            currMaiReceipt.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", ((TotalReceiptsByMonthForCustomerData)series[2].Values[4]).Total);
            currJunReceipt.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", ((TotalReceiptsByMonthForCustomerData)series[2].Values[5]).Total);
            currJulReceipt.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", ((TotalReceiptsByMonthForCustomerData)series[2].Values[6]).Total);
            currAgoReceipt.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", ((TotalReceiptsByMonthForCustomerData)series[2].Values[7]).Total);
            currSetReceipt.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", ((TotalReceiptsByMonthForCustomerData)series[2].Values[8]).Total);
            currOutReceipt.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", ((TotalReceiptsByMonthForCustomerData)series[2].Values[9]).Total);
            currNovReceipt.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", ((TotalReceiptsByMonthForCustomerData)series[2].Values[10]).Total);
            currDezReceipt.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", ((TotalReceiptsByMonthForCustomerData)series[2].Values[11]).Total);

            // The yearly total is summed from the raw decimal values, not from the formatted text,
            // so rounding in the display mask does not accumulate. Example: twelve months of 10.50
            // give 126.00. Only the first twelve values are counted, even if a series has more.
            decimal total = 0;
            for(int i = 0; i < 12; i++)
            {
                total += ((TotalReceiptsByMonthForCustomerData)series[2].Values[i]).Total;
            }
            currTotalReceipt.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", total);

            // Previous-year row, same layout and summing as the current-year row but from series
            // 1.
            prevJanReceipt.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", ((TotalReceiptsByMonthForCustomerData)series[1].Values[0]).Total);
            prevFevReceipt.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", ((TotalReceiptsByMonthForCustomerData)series[1].Values[1]).Total);
            prevMarReceipt.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", ((TotalReceiptsByMonthForCustomerData)series[1].Values[2]).Total);
            prevAbrReceipt.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", ((TotalReceiptsByMonthForCustomerData)series[1].Values[3]).Total);
            prevMaiReceipt.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", ((TotalReceiptsByMonthForCustomerData)series[1].Values[4]).Total);
            prevJunReceipt.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", ((TotalReceiptsByMonthForCustomerData)series[1].Values[5]).Total);
            prevJulReceipt.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", ((TotalReceiptsByMonthForCustomerData)series[1].Values[6]).Total);
            prevAgoReceipt.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", ((TotalReceiptsByMonthForCustomerData)series[1].Values[7]).Total);
            prevSetReceipt.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", ((TotalReceiptsByMonthForCustomerData)series[1].Values[8]).Total);
            prevOutReceipt.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", ((TotalReceiptsByMonthForCustomerData)series[1].Values[9]).Total);
            prevNovReceipt.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", ((TotalReceiptsByMonthForCustomerData)series[1].Values[10]).Total);
            prevDezReceipt.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", ((TotalReceiptsByMonthForCustomerData)series[1].Values[11]).Total);
            total = 0;
            for(int i = 0; i < 12; i++)
            {
                total += ((TotalReceiptsByMonthForCustomerData)series[1].Values[i]).Total;
            }
            prevTotalReceipt.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", total);
            

            // Oldest-year row from series 0, the same series whose months supplied the column
            // captions.
            oldJanReceipt.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", ((TotalReceiptsByMonthForCustomerData)series[0].Values[0]).Total);
            oldFevReceipt.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", ((TotalReceiptsByMonthForCustomerData)series[0].Values[1]).Total);
            oldMarReceipt.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", ((TotalReceiptsByMonthForCustomerData)series[0].Values[2]).Total);
            oldAbrReceipt.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", ((TotalReceiptsByMonthForCustomerData)series[0].Values[3]).Total);
            oldMaiReceipt.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", ((TotalReceiptsByMonthForCustomerData)series[0].Values[4]).Total);
            oldJunReceipt.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", ((TotalReceiptsByMonthForCustomerData)series[0].Values[5]).Total);
            oldJulReceipt.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", ((TotalReceiptsByMonthForCustomerData)series[0].Values[6]).Total);
            oldAgoReceipt.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", ((TotalReceiptsByMonthForCustomerData)series[0].Values[7]).Total);
            oldSetReceipt.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", ((TotalReceiptsByMonthForCustomerData)series[0].Values[8]).Total);
            oldOutReceipt.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", ((TotalReceiptsByMonthForCustomerData)series[0].Values[9]).Total);
            oldNovReceipt.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", ((TotalReceiptsByMonthForCustomerData)series[0].Values[10]).Total);
            oldDezReceipt.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", ((TotalReceiptsByMonthForCustomerData)series[0].Values[11]).Total);

            total = 0;
            for(int i = 0; i < 12; i++)
            {
                total += ((TotalReceiptsByMonthForCustomerData)series[0].Values[i]).Total;
            }
            oldTotalReceipt.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", total);
        }

        /// <summary>
        /// Mirror of FillReceiptsFields for the sales table, with the same three-series,
        /// twelve-value expectation. It casts to TotalSalesByMonthForCustomerData, so it must
        /// receive the sales report's series.
        /// </summary>
        private void FillSalesFields(List<Reports.Model.ChartSeries> series)
        {
            // Month captions again come from the oldest series and are assumed to match the other
            // two.
            lbJanuary.Content = ((TotalSalesByMonthForCustomerData)series[0].Values[0]).Month;
            lbFebruary.Content = ((TotalSalesByMonthForCustomerData)series[0].Values[1]).Month;
            lbMarch.Content = ((TotalSalesByMonthForCustomerData)series[0].Values[2]).Month;
            lbApril.Content = ((TotalSalesByMonthForCustomerData)series[0].Values[3]).Month;
            lbMay.Content = ((TotalSalesByMonthForCustomerData)series[0].Values[4]).Month;
            lbJune.Content = ((TotalSalesByMonthForCustomerData)series[0].Values[5]).Month;
            lbJuly.Content = ((TotalSalesByMonthForCustomerData)series[0].Values[6]).Month;
            lbAugust.Content = ((TotalSalesByMonthForCustomerData)series[0].Values[7]).Month;
            lbSeptember.Content = ((TotalSalesByMonthForCustomerData)series[0].Values[8]).Month;
            lbOctober.Content = ((TotalSalesByMonthForCustomerData)series[0].Values[9]).Month;
            lbNovember.Content = ((TotalSalesByMonthForCustomerData)series[0].Values[10]).Month;
            lbDecember.Content = ((TotalSalesByMonthForCustomerData)series[0].Values[11]).Month;

            // Same reverse mapping as the receipts table: the last series is shown as the current
            // year.
            lbYear.Content = series[2].DisplayName;
            lbPrevYear.Content = series[1].DisplayName;
            lbOldYear.Content = series[0].DisplayName;

            currJan.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", ((TotalSalesByMonthForCustomerData)series[2].Values[0]).Total);
            currFev.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", ((TotalSalesByMonthForCustomerData)series[2].Values[1]).Total);
            currMar.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", ((TotalSalesByMonthForCustomerData)series[2].Values[2]).Total);
            currAbr.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", ((TotalSalesByMonthForCustomerData)series[2].Values[3]).Total);
            currMai.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", ((TotalSalesByMonthForCustomerData)series[2].Values[4]).Total);
            currJun.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", ((TotalSalesByMonthForCustomerData)series[2].Values[5]).Total);
            currJul.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", ((TotalSalesByMonthForCustomerData)series[2].Values[6]).Total);
            currAgo.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", ((TotalSalesByMonthForCustomerData)series[2].Values[7]).Total);
            currSet.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", ((TotalSalesByMonthForCustomerData)series[2].Values[8]).Total);
            currOut.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", ((TotalSalesByMonthForCustomerData)series[2].Values[9]).Total);
            currNov.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", ((TotalSalesByMonthForCustomerData)series[2].Values[10]).Total);
            currDez.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", ((TotalSalesByMonthForCustomerData)series[2].Values[11]).Total);

            // Sum of the twelve current-year sales values; it includes tax only when _withTax was
            // set at the time the report was built.
            decimal total = 0;
            for(int i = 0; i < 12; i++)
            {
                total += ((TotalSalesByMonthForCustomerData)series[2].Values[i]).Total;
            }
            currTotal.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", total);

            prevJan.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", ((TotalSalesByMonthForCustomerData)series[1].Values[0]).Total);
            prevFev.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", ((TotalSalesByMonthForCustomerData)series[1].Values[1]).Total);
            prevMar.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", ((TotalSalesByMonthForCustomerData)series[1].Values[2]).Total);
            prevAbr.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", ((TotalSalesByMonthForCustomerData)series[1].Values[3]).Total);
            prevMai.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", ((TotalSalesByMonthForCustomerData)series[1].Values[4]).Total);
            prevJun.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", ((TotalSalesByMonthForCustomerData)series[1].Values[5]).Total);
            prevJul.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", ((TotalSalesByMonthForCustomerData)series[1].Values[6]).Total);
            prevAgo.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", ((TotalSalesByMonthForCustomerData)series[1].Values[7]).Total);
            prevSet.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", ((TotalSalesByMonthForCustomerData)series[1].Values[8]).Total);
            prevOut.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", ((TotalSalesByMonthForCustomerData)series[1].Values[9]).Total);
            prevNov.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", ((TotalSalesByMonthForCustomerData)series[1].Values[10]).Total);
            prevDez.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", ((TotalSalesByMonthForCustomerData)series[1].Values[11]).Total);
            total = 0;
            for(int i = 0; i < 12; i++)
            {
                total += ((TotalSalesByMonthForCustomerData)series[1].Values[i]).Total;
            }
            prevTotal.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", total);
            

            oldJan.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", ((TotalSalesByMonthForCustomerData)series[0].Values[0]).Total);
            oldFev.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", ((TotalSalesByMonthForCustomerData)series[0].Values[1]).Total);
            oldMar.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", ((TotalSalesByMonthForCustomerData)series[0].Values[2]).Total);
            oldAbr.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", ((TotalSalesByMonthForCustomerData)series[0].Values[3]).Total);
            oldMai.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", ((TotalSalesByMonthForCustomerData)series[0].Values[4]).Total);
            oldJun.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", ((TotalSalesByMonthForCustomerData)series[0].Values[5]).Total);
            oldJul.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", ((TotalSalesByMonthForCustomerData)series[0].Values[6]).Total);
            oldAgo.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", ((TotalSalesByMonthForCustomerData)series[0].Values[7]).Total);
            oldSet.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", ((TotalSalesByMonthForCustomerData)series[0].Values[8]).Total);
            oldOut.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", ((TotalSalesByMonthForCustomerData)series[0].Values[9]).Total);
            oldNov.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", ((TotalSalesByMonthForCustomerData)series[0].Values[10]).Total);
            oldDez.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", ((TotalSalesByMonthForCustomerData)series[0].Values[11]).Total);

            total = 0;
            for(int i = 0; i < 12; i++)
            {
                total += ((TotalSalesByMonthForCustomerData)series[0].Values[i]).Total;
            }
            oldTotal.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", total);
        }

        /// <summary>
        /// Turns a chart report model into a MyChart control and replaces whatever is in the
        /// salesChart panel. The parameter shadows the _viewModel field, so inside this method
        /// every _viewModel reference is the chart report, not the CRM view model.
        /// </summary>
        private void BuildChart(Core.ViewModel.ChartReportViewModel _viewModel)
        {
            //Initialize a list of series when loading the chart.
            var seriesCollection = new List<MyChart.MySeries>();

            //Set chart settings.
            var chartSettings = new MyChart.MyChartSetting()
            {
                ShowLegend = _viewModel.Model.ShowLegend,
                Animate = _viewModel.Model.Animated &&
                          SystemSettings.CurrentUser.Preferences.AnimateCharts
                          
            };
            // A single title taken from the report's ChartName.
            var titles = new List<MyChart.MyTitle>() { new MyChart.MyTitle(_viewModel.Model.ChartName) };
            chartSettings.Titles = titles;
            chartSettings.ShowSeriesLabel = _viewModel.Model.ShowSeriesLabel;

            var mySerSetting = new MyChart.MySeriesSettings()
            {
                PointView = _viewModel.Model.MyPointView,
            };

            // One NumericOptions instance is shared by value and argument labels, so both use the
            // report's numeric format.
            var myNumOpt = new NumericOptions
            {
                Format = _viewModel.Model.MyNumericFormat
            };

            mySerSetting.ValueNumOptions = myNumOpt;
            mySerSetting.ArgNumOptions = myNumOpt;


            chartSettings.SeriesSettings = mySerSetting;



            // Each non-null series becomes one chart series bound by member names to its Values
            // list. Null entries are skipped, so the chart may have fewer series than the model
            // while the tables still index all three.
            foreach (var s in _viewModel.Model.Series)
            {
                if (s == null) continue;
                var seriesTemp = new MyChart.MySeries
                {
                    SeriesType = _viewModel.Model.SeriesType,
                    DataSource = s.Values,
                    ArgumentDataMember = _viewModel.Model.ArgumentDataMember,
                    ValueDataMember = _viewModel.Model.ValueDataMember,
                    DisplayName = s.DisplayName
                };
                seriesCollection.Add(seriesTemp);
            }

            // Diagram type, series and settings are all taken from the report model; the border is
            // removed after construction.
            ChartControl chart = new MyChart.MyChartControl(_viewModel.Model.DiagramType, seriesCollection, chartSettings);

            chart.BorderThickness = new System.Windows.Thickness(0);

            // Clearing first keeps exactly one chart in the panel across repeated refreshes.
            salesChart.Children.Clear();
            salesChart.Children.Add(chart);
        }

        /// <summary>
        /// Typed access to the CRM view model; the same instance is exposed through the untyped
        /// IView.ViewModel below.
        /// </summary>
        public CrmSummaryViewModel ViewModel
        {
            get { return _viewModel; }
        }

        /// <summary>
        /// Fires when the IView is closed.
        /// </summary>
        public event EventHandler<ViewClosedEventArgs> ViewClosed;

        /// <summary>
        /// Gets the Ribbon for the view
        /// </summary>
        public object Ribbon { get { return null; } }

        /// <summary>
        /// Gets the View`s unique guid
        /// </summary>
        public string ViewId { get { return _viewModel.ViewId; } }

        /// <summary>
        /// Makes the IView visible.
        /// </summary>
        public void Show()
        {
            // Only toggles visibility; the resulting IsVisibleChanged triggers the data reload.
            Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Makes the IView visible.
        /// </summary>
        /// <param name="Entity"></param>
        public void Show(object Entity)
        {
            // The entity argument is ignored; this behaves exactly like Show().
            Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Closes the View
        /// </summary>
        public void Close()
        {
            // Marks the hosting DocumentPanel as closed. Any exception, for example when the
            // parent is not a DocumentPanel or is null, is swallowed so the rest of the shutdown
            // still runs.
            try
            {
                ((global::DevExpress.Xpf.Docking.DocumentPanel)Parent).Closed = true;
            }
            catch (Exception) { }

            // Removing the handler from the static event is what releases this view; otherwise
            // every later raise from any instance would keep reloading reports for it.
            CrmSummaryViewModel.CustomerChanged -= CrmSummaryViewModel_CustomerChanged;
            // The view model is notified before the view's own ViewClosed event is raised.
            _viewModel.OnViewClosed();
            OnViewClosed();
        }

        /// <summary>
        /// Raises ViewClosed with the view model's ViewId; nothing happens when no handler is
        /// attached.
        /// </summary>
        private void OnViewClosed()
        {
            if (ViewClosed != null)
            {
                var args = new ViewClosedEventArgs(_viewModel.ViewId);
                ViewClosed(this, args);
            }
        }

        /// <summary>
        /// Fixed window category used for this view.
        /// </summary>
        public RalnoRa.Utils.WindowTypes Type
        {
            get { return RalnoRa.Utils.WindowTypes.CRM; }
        }

        /// <summary>
        /// Explicit IView member returning the same CRM view model as the typed property.
        /// </summary>
        ViewModelBase IView.ViewModel
        {
            get { return _viewModel; }
        }

        /// <summary>
        /// Becoming visible is the trigger for the initial load and for reloads after the view was
        /// hidden. Becoming hidden does nothing.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if((bool)e.NewValue)
            {
                // Raising the static event refreshes every visible subscribed summary view, not
                // only this one. Each of them uses its own customer and tax setting.
                CrmSummaryViewModel.OnCustomerChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Both checkbox events route to one handler, which reads the box's current state rather
        /// than assuming which event fired.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            Handle(sender as CheckBox);
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            Handle(sender as CheckBox);
        }

        /// <summary>
        /// Stores the tax choice, then raises the shared refresh event so the sales figures reload.
        /// It expects sender to be a CheckBox whose IsChecked is true or false; a null IsChecked
        /// would throw at .Value.
        /// </summary>
        private void Handle(CheckBox checkBox)
        {
            // The flag is set before the event is raised, because this view's worker reads
            // _withTax when it builds the sales report.
            if (checkBox.IsChecked.Value)
            {
                _withTax = true;
                CrmSummaryViewModel.OnCustomerChanged(this, new EventArgs());
            }
            else
            {
                _withTax = false;
                CrmSummaryViewModel.OnCustomerChanged(this, new EventArgs());
            }
        }
    }
}
