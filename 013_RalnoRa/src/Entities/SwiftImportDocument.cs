/*
 * Describes an imported document for display: header values such as issuer, address, currency,
 * dates, reference and amounts, plus a collection of line details. The attributes give localized
 * display names and column widths, and the amount attributes name the Currency property.
 */
using System;
using System.Collections.ObjectModel;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Entities
{
    [ClassTranslation(32091)] // "Documento"
    public class SwiftImportDocument
    {
        /// <summary>
        /// Details starts as an empty collection so lines can be added without a null check; the
        /// Entity constructor runs this first and then sets the issuer.
        /// </summary>
        public SwiftImportDocument()
        {
            Details = new ObservableCollection<ItemDetailImport>();
        }

        public SwiftImportDocument(Entity entity) : this()
        {
            DocumentIssuer = entity;
        }

        [DisplayNameLocalized(32043)] // "Morada"
        [BrowsableFlags(BrowsableFlagTypes.InQuicksearchesNotDefault)]
        public Address Address { get; set; }

        [DisplayNameLocalized(32031)] // "Moeda"
        public DocumentCurrencyBE Currency { get; set; }

        [DisplayNameLocalized(32030)] // "Data"
        public DateTime Date { get; set; }

        [DisplayNameLocalized(32071)] // "Referência"
        [ColumnWidth(200.0)]
        public string DocReference { get; set; }

        [DisplayNameLocalized(32054)] // "Data de vencimento"
        public DateTime DueDate { get; set; }

        [DisplayNameLocalized(32046)] // "Preços com iva incluido"
        public bool HasTaxIncludedPrices { get; set; }

        [DisplayNameLocalized(32034)] // "Entidade emissora"
        public Entity DocumentIssuer { get; set; }

        [DisplayNameLocalized(32058)] // "Metodo pagamento"
        public PaymentModeBE PaymentMode { get; set; }

        [DisplayNameLocalized(32066)] // "Total de linhas de documento"
        [AmountWithCurrencyFieldCellTemplate("Currency")]
        [ColumnWidth(100.0)]
        public decimal GrossAmount { get; internal set; } // readonly

        [DisplayNameLocalized(32045)] // "Desconto de cabeçalho"
        [AmountWithCurrencyFieldCellTemplate("Currency")]
        [ColumnWidth(100.0)]
        public decimal HeaderDiscountAmount { get; set; }

        [DisplayNameLocalized(30834)] // "Total da linha"
        [AmountWithCurrencyFieldCellTemplate("Currency")]
        [ColumnWidth(100.0)]
        public decimal TotalAmount { get; set; }

        [DisplayNameLocalized(46940)] //Total após calculo da operação
        [AmountWithCurrencyFieldCellTemplate("Currency")]
        [ColumnWidth(100.0)]
        public decimal TotalAmountCalculatedAfterImportOperation { get; set; }

        /// <summary>
        /// The setter is public, so the collection created in the constructor can be replaced,
        /// including with null.
        /// </summary>
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public ObservableCollection<ItemDetailImport> Details { get; set; }
    }
}
