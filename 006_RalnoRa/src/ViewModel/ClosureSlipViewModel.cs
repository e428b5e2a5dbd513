using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.Printing;
using RalnoRa.Utils;
using RalnoRa.Utils.Printing;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.ViewModel
{
    /// <summary>
    /// The closing slip of the back office (ClosureSlipView): for the kind of close and the session
    /// days chosen, the sales, payments, taxes, families, items, documents, cancellations,
    /// discounts and checking-account movements that the day close (DayCloseManager) reads, put
    /// in a ClosureSlip and printed with the default ClosureSlip layout.
    /// </summary>
    public class ClosureSlipViewModel : BindableBase
    {
        public ClosureSlipViewModel(TipoFecho closureType)
        {
            ClosureType = closureType;
        }

        public TipoFecho ClosureType { get; }

        /// <summary>Prints the slip of the session days from..to (every shift, terminal and employee).</summary>
        public void ClosureSlip(DateTime from, DateTime to)
        {
            try
            {
                ClosureSlip slip = BuildClosureSlip(from, to);

                var presenter = new LayoutPresenter();
                Layout layout = presenter.GetDefaultLayout(typeof(ClosureSlip).GetLayoutPath());
                if (layout == null)
                    return;
                if (layout.Content == null)
                    presenter.FillContent(ref layout);

                PrintEngine.Print(slip, layout, new PrintingSetting { PrintMode = PrintingMode.Print });
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(32284), ex.Message);
            }
        }

        /// <summary>The slip's data for the session days from..to.</summary>
        private ClosureSlip BuildClosureSlip(DateTime from, DateTime to)
        {
            const int all = 0;
            var manager = new DayCloseManager();
            var slip = new ClosureSlip
            {
                Title = new EnumTypeConverter(typeof(TipoFecho)).GetDisplayName(ClosureType),
                ClosureDate = to,
                ClosureType = ClosureType
            };

            manager.GetDailyTotals(from, to, ClosureType, all, out decimal totalSales, out decimal totalServices,
                out decimal totalWithoutServices, out decimal totalDeliverySales, out decimal totalDeliveryTaxes);
            slip.TotalSales = totalSales;
            slip.TotalServices = totalServices;
            slip.TotalWithoutServices = totalWithoutServices;
            slip.TotalDeliverySales = totalDeliverySales;
            slip.TotalDeliveryTaxes = totalDeliveryTaxes;
            slip.TotalCahier = manager.TotalSalesCashierDocuments;
            slip.TotalPersons = Rows(manager.GetDailyAveragePeople(from, to, ClosureType, all)).Sum(r => Int(r["NumberPersons"]));

            DataTable payments = manager.GetPaymentResume(from, to, ClosureType, all);
            slip.PaymentResumeByTerminal = Rows(payments).Select(r => new Payments
            {
                TerminalId = Int(r["Terminal"]),
                TerminalDesription = Text(r["TDescription"]),
                PaymentTypeId = Int(r["PaymentTypeId"]),
                PaymentDescription = Text(r["Pagamento"]),
                SubTotal = Dec(r["Total"]),
                Total = Dec(r["Total"])
            }).ToList();
            slip.PaymentResume = Rows(manager.GetPaymentResumeGrouped(payments)).Select(r => new Payments
            {
                PaymentTypeId = Int(r["PaymentTypeId"]),
                PaymentDescription = Text(r["Pagamento"]),
                SubTotal = Dec(r["Total"]),
                Total = Dec(r["Total"])
            }).ToList();
            slip.SalesResumeByTerminal = Rows(manager.GetDailyTotalByTerminals(from, to, ClosureType, all)).Select(r => new Payments
            {
                TerminalId = Int(r["Terminal"]),
                TerminalDesription = Text(r["TDescription"]),
                SubTotal = Dec(r["Total"]),
                Total = Dec(r["Total"])
            }).ToList();

            slip.SalesUserResume = Rows(manager.GetDailyEmployeeTotal(from, to, ClosureType, all)).Select(r => new UserSales
            {
                UserId = Int(r["Numero"]),
                UserName = Text(r["Nome"]),
                TotalServiceTax = Dec(r["TotalServiceTax"]),
                SubTotal = Dec(r["TotalSales"]),
                Total = Dec(r["Total"])
            }).ToList();
            slip.SalesUserCreation = Rows(manager.GetDailyCreationEmployeeTotals(from, to, ClosureType, all)).Select(r => new UserSales
            {
                UserId = Int(r["Numero"]),
                UserName = Text(r["Nome"]),
                SubTotal = Dec(r["Total"]),
                Total = Dec(r["Total"])
            }).ToList();

            slip.TaxResume = Rows(manager.GetDailyInvoiceTaxResume(from, to, ClosureType, all)).Select(r => new TaxValue
            {
                Id = Int(r["TaxId"]),
                TaxCode = Text(r["TaxCode"]),
                Tax = Dec(r["TaxValue"]),
                Description = Text(r["Description"]),
                TaxIncidenceAmount = Dec(r["Incidencia"]),
                TaxAmount = Dec(r["IVA"]),
                TaxTotalAmount = Dec(r["Total"])
            }).ToList();

            slip.ItemGroupSalesResume = Rows(manager.GetDailyTotalByItemGroup(from, to, ClosureType, all)).Select(r => new ItemGroupSales
            {
                GroupId = Int(r["ID"]),
                GroupDescription = Text(r["Familia"]),
                Quantity = Dec(r["QNT"]),
                Total = Dec(r["Total"])
            }).ToList();
            slip.ItemSalesResume = Rows(manager.GetDailyTotalPLU(from, to, ClosureType, all)).Select(r => new ItemSales
            {
                ItemKeyId = Text(r["PLU"]),
                ItemDescription = Text(r["Description"]),
                ItemType = Int(r["ItemType"]),
                Quantity = Dec(r["QNT"]),
                Total = Dec(r["Total"])
            }).ToList();
            slip.ItemOffers = Rows(manager.GetDailyTotalOffers(from, to, ClosureType, all)).Select(r => new ItemSales
            {
                ItemKeyId = Text(r["ItemKeyId"]),
                ItemDescription = Text(r["Description"]),
                Quantity = Dec(r["QNT"]),
                Total = Dec(r["Total"])
            }).ToList();

            slip.DocumentCountersSalesResume = Rows(manager.GetDailyDocumentsSeries(from, to, ClosureType, all)).Select(r => new DocumentCountersSales
            {
                DocumentTypeKeyId = Text(r["KeyId"]),
                SeriesDescription = Text(r["SerieId"]),
                MinNumber = Int(r["FirstNumber"]),
                MaxNumber = Int(r["LastNumber"])
            }).ToList();
            slip.DocumentTotalSalesBySeriesResume = Rows(manager.GetDailyTotalDocumentsBySeries(from, to, ClosureType, all)).Select(r => new ClosureDocument
            {
                DocumentTypeKeyId = Text(r["KeyId"]),
                DocumentTypeDescription = Text(r["Description"]),
                SeriesId = Int(r["SerieId"]),
                SeriesDescription = Text(r["SerieDescription"]),
                Total = Dec(r["Total"])
            }).ToList();
            slip.DocumentCanceledResume = Rows(manager.GetDailyCanceledDocuments(from, to, ClosureType, all)).Select(r => new DocumentCanceled
            {
                UserId = Int(r["UserId"]),
                UserName = Text(r["UserName"]),
                DocumentTypeKeyId = Text(r["DocumentKeyId"]),
                SeriesId = Int(r["SerieId"]),
                Number = Int(r["Number"]),
                CloseDate = DateTime.TryParse(Text(r["CloseDate"]) + " " + Text(r["CloseHour"]), System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.None, out DateTime closeDate) ? closeDate : DateTime.MinValue,
                Total = Dec(r["Total"])
            }).ToList();

            slip.ItemsDiscountByUser = Rows(manager.GetDailyDiscountByUser(from, to, ClosureType, all)).Select(r => new ItemsDiscounts
            {
                UserId = Int(r["UserId"]),
                UserName = Text(r["CloseUserName"]),
                DiscountAmount = Dec(r["TotalDiscounts"]),
                OriginalTotal = Dec(r["OriginalTotal"]),
                Total = Dec(r["Total"])
            }).ToList();
            slip.ItemsCanceled = Rows(manager.GetDailyCanceledProduts(from, to, ClosureType, all)).Select(r => new ItemCanceled
            {
                UserId = Int(r["UserId"]),
                UserName = Text(r["UserName"]),
                ItemKeyId = Text(r["ItemKeyId"]),
                ItemDescription = Text(r["ItemDescription"]),
                Quantity = Dec(r["Quantity"]),
                Total = Dec(r["Total"])
            }).ToList();

            slip.CheckingAccountDebit = CheckingAccountDocuments(manager.GetDailyCheckingAccountDebit(from, to, ClosureType, all, out decimal _));
            slip.CheckingAccountCredit = CheckingAccountDocuments(manager.GetDailyCheckingAccountCredit(from, to, ClosureType, all, out decimal _));
            slip.ManualAccountLedger = new List<ManualAccountLedger>();
            return slip;
        }

        private static List<CheckingAccountDocument> CheckingAccountDocuments(DataTable table)
        {
            return Rows(table).Select(r => new CheckingAccountDocument
            {
                CustomerKeyId = Text(r["CustomerKeyId"]),
                CustomerName = Text(r["CustomerName"]),
                RegisterDate = r["RegisterDate"] is DateTime registerDate ? registerDate : DateTime.MinValue,
                ExpirationDate = r["ExpirationDate"] is DateTime expirationDate ? expirationDate : DateTime.MinValue,
                DocumentTypeKeyId = Text(r["KeyId"]),
                SeriesDescription = Text(r["SeriesDescription"]),
                Number = Int(r["DocNumber"]),
                Total = Dec(r["Total"])
            }).ToList();
        }

        private static IEnumerable<DataRow> Rows(DataTable table)
        {
            return table == null ? Enumerable.Empty<DataRow>() : table.Rows.Cast<DataRow>();
        }

        private static decimal Dec(object value)
        {
            return value == null || value == DBNull.Value ? 0 : Convert.ToDecimal(value);
        }

        private static int Int(object value)
        {
            return value == null || value == DBNull.Value ? 0 : Convert.ToInt32(value);
        }

        private static string Text(object value)
        {
            return value == null || value == DBNull.Value ? string.Empty : value.ToString();
        }
    }
}
