/*
 * A dialog bound to a CashierManagementMovementsViewModel that prints the selected cashier
 * movement, choosing the route by movement type. Openings print straight away to the terminal's
 * closure printer using the Miverio ledger layout. Withdrawals and deposits open a
 * PrintingOptionsView, where the user chooses among the ledger layouts that GetDefinedLayouts
 * collects. A closing prints through CashierSessionClosingPrinter, using the session Id. Cancel
 * only sets DialogResult to false.
 */
using DevExpress.Xpf.Core;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using RalnoRa.Data;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using RalnoRa.ViewModel;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils.Printing;
using RalnoRa.GC.Printing;
using RalnoRa.Entities;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Lógica de interacción para CashierManagementMovementsView.xaml
    /// </summary>
    public partial class CashierManagementMovementsView : DXWindow
    {
        private CashierManagementMovementsViewModel _viewModel;
        private DXToolWindow _dXTool;

        public CashierManagementMovementsView(CashierManagementMovementsViewModel viewModel)
        {
            _dXTool = new DXToolWindow(this, new DXToolWindowStyle
            {
                IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/account_book-edit.png",
                IconPathType = UriKind.Absolute,
            });

            InitializeComponent();
            _viewModel = viewModel;
            this.DataContext = _viewModel;
        }

        private void BtCancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window and makes ShowDialog return false. WPF allows
            // this only when the window was opened with ShowDialog, and otherwise throws
            // InvalidOperationException.
            this.DialogResult = false;
        }

        private void BtPrintMovement_Click(object sender, RoutedEventArgs e)
        {
            // A movement must be selected, because its MovementType is read without a null check.
            // Any type not listed falls to the default case, which throws with the type's display
            // name as the message.
            switch (_viewModel.SelectedCashierMovement.MovementType)
            {
                case CashierMovementType.Opening:
                    PrintOpening();
                    break;
                case CashierMovementType.Withdraw:
                case CashierMovementType.Deposit:
                case CashierMovementType.DepositForSpecialOrder:
                    PrintMovement();
                    break;
                case CashierMovementType.Closing:
                    // A closing is printed from the Id of CashierAccountSession, not from the
                    // selected movement object.
                    var closePrinter = new CashierSessionClosingPrinter();
                    closePrinter.DoPrint(_viewModel.CashierAccountSession.Id);
                    break;
                default:
                    throw new ArgumentNullException(_viewModel.SelectedCashierMovement.MovementType.GetEnumDisplayName());
            }
        }

        private void PrintOpening()
        {
            // Opening movements go straight to the terminal's closure printer with no dialog,
            // using the Miverio ledger layout.
            PrintingSetting printSetting = new PrintingSetting
            {
                PrinterName = IniFile.TerminalConfiguration.TerminalMisc.ClosurePrinterName,
                PrintMode = PrintingMode.Immediately,
                ShowPrintDialog = false,
            };

            var layoutPresenter = new LayoutPresenter();
            Layout layout = layoutPresenter.GetLayout(typeof(BusinessAccountLedgerBE), LayoutProjectType.Miverio);
            // Exceptions from this call are not caught here, while the per-layout prints in
            // DoMovementPrintWork catch them.
            PrintEngine.Print(_viewModel.SelectedCashierMovement, layout, printSetting);
        }

        private void PrintMovement()
        {
            // The options dialog lists the ledger layouts with PrintToPrinter preset to true. The
            // email, PDF and print checkboxes are hidden.
            PrintLayoutOptsRequestEventArgs pAccR = new PrintLayoutOptsRequestEventArgs(new ObservableCollection<Layout>(GetDefinedLayouts()))
            {
                PrintToPrinter = true,
                Controls = new PrintLayoutControls()
                {
                    HideSendEmailCheck = true,
                    HidePdfCheck = true,
                    HidePrintCheck = true,
                }
            };

            PrintingOptionsView pAcc = new PrintingOptionsView(pAccR);
            pAcc.ShowDialog();

            // Nothing prints unless the options dialog marked the request Handled. Closing the
            // dialog any other way ends the method here.
            if (pAccR.Handled)
            {
                string folder = string.Empty;
                // If any selected option asks for PDF, the folder dialog is shown only once. The
                // folder stays empty if the user does not confirm with OK or the chosen path is
                // empty.
                if (pAccR.PrintLayoutOpts.FirstOrDefault(x => x.PrintToPdf.Equals(true)) != null)
                {

                    FolderBrowserEventArgs args = new FolderBrowserEventArgs()
                    {
                        ShowNewFolderButton = true,
                        Description = Language.Translate(34029)
                    };

                    var res = MainWindowViewModel.ShowFolderBrowserDialog(this, args);

                    if (res.DialogResult == Core.ViewModel.DialogResult.OK)
                        if (!string.IsNullOrEmpty(res.SelectedPath))
                            folder = res.SelectedPath;
                }
                foreach (PrintLayoutOpt pAccOpt in pAccR.PrintLayoutOpts)
                {
                    var printSetting = pAccOpt.ToSettings(false, true, true);
                    Layout layout = pAccOpt.Layout;

                    // Listed layouts may have no content loaded yet. FillContent takes the local
                    // variable by ref, so it can fill or replace the layout that is printed below.
                    if (layout.Content == null)
                    {
                        LayoutProvider pLayP = new LayoutProvider();
                        pLayP.FillContent(ref layout);
                    }

                    // Only options with PrintToPrinter set are printed, each forced to Immediately
                    // mode. Every other option is skipped in this loop.
                    if (pAccOpt.PrintToPrinter)
                    {
                        printSetting.PrintMode = PrintingMode.Immediately;
                        DoMovementPrintWork(layout, printSetting);
                    }
                }
            }
        }

        /// <summary>
        /// An error on one layout is shown as an error message and does not stop the loop over the
        /// remaining options.
        /// </summary>
        private void DoMovementPrintWork(Layout layout, PrintingSetting printingSetting)
        {
            try
            {
                //ejecutar la impresion.
                PrintEngine.Print(_viewModel.SelectedCashierMovement, layout, printingSetting);
            }
            catch (Exception ex)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(30393), ex.Message);
            }
        }

        /// <summary>
        /// Obtener los l ayouts para un entidad definida
        /// </summary>
        /// <returns></returns>
        private List<Layout> GetDefinedLayouts()
        {
            LayoutProvider layoutProvider = new LayoutProvider();
            List<Layout> lstLayouts = new List<Layout>();

            Type type = typeof(BusinessAccountLedgerBE);

            var lsttemporal = layoutProvider.GetLayoutsForPath(type.GetListingsLayoutPath(),
                searchDefaults: false, searchCompany: true, searchAll: true, searchLocal: true);

            lsttemporal.AddRange(layoutProvider.GetLayoutsForPath(typeof(System.Collections.Generic.List<BusinessAccountLedgerBE>).GetReportsLayoutPath()
                    , searchDefaults: false, searchCompany: true, searchAll: true, searchLocal: true));

            return lsttemporal;
        }
    }
}
