using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Printing;
using RalnoRa.Utils.Printing;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Utils
{
    /// <summary>
    /// Prints the closing of a cashier session (the cashier management screens): the session's
    /// closing movement with the default slip layout of the ledger movements, straight to the
    /// terminal's closure printer (the print dialog when the terminal names none).
    /// </summary>
    public class CashierSessionClosingPrinter
    {
        /// <summary>False when the session has no closing movement (it is still open) or printing failed.</summary>
        public bool DoPrint(int cashierAccountSessionId)
        {
            CashierAccountSession session = new CashierAccountSessionProvider().Get(cashierAccountSessionId);
            BusinessAccountLedgerBE closing = session == null ? null : new BusinessAccountLedgerProvider()
                .GetAllMovementsForCashierSessionWithoutSales(session.Guid)
                .LastOrDefault(x => x.MovementType == CashierMovementType.Closing);

            if (closing == null)
            {
                MessageDispatcher.Show(Language.Translate("A sessão de caixa não está fechada."), Language.Translate(63), MessageButton.OK, MessageImage.Warning);
                return false;
            }

            string printerName = IniFile.TerminalConfiguration?.TerminalMisc?.ClosurePrinterName;
            PrintingSetting setting = new PrintingSetting
            {
                PrinterName = printerName,
                PrintMode = PrintingMode.Print,
                ShowPrintDialog = string.IsNullOrWhiteSpace(printerName),
            };

            Layout layout = new LayoutPresenter().GetLayout(typeof(BusinessAccountLedgerBE), LayoutProjectType.List);
            return PrintEngine.Print(closing, layout, setting);
        }
    }
}
