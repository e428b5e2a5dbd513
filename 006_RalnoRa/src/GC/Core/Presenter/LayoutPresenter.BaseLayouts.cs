using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.Reports;
using RalnoRa.GC.Reports.Model;
using RalnoRa.GC.Reports.Reports;
using RalnoRa.License;
using RalnoRa.Resources;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils.Printing;

namespace RalnoRa.GC.Core.Presenter
{
    public partial class LayoutPresenter
    {
        /// <summary>
        /// Builds the full catalogue of built-in layouts from embedded resources and hands it to
        /// LayoutProvider. Guids must stay unique across the whole list, and the order of adds
        /// decides which default each type lookup returns.
        /// </summary>
        public static void BuildBaseLayoutInfo()
        {
            List<Layout> layouts = new List<Layout>();

            // Names are translated while the list is built. A later language change does not show
            // in them until this method runs again.
            layouts.Add(CreateLayout(new Guid("D50A27EC-6D58-4492-95FF-7F3108E241C9"), Language.Translate(33188), "SalesDocument.lst", typeof(SalesDocument), 0));
            layouts.Add(CreateLayout(new Guid("88892652-A856-47DF-8871-E28F74492EC4"), Language.Translate(44872), "ShortInvoice.lst", typeof(SalesDocument), 0));
            layouts.Add(CreateLayout(new Guid("98139964-9329-4346-9FA9-AD58EC3B3B59"), Language.Translate(44873), "SalesDocumentWithISP.lst", typeof(SalesDocument), 0));
            // The catalogue depends on the licence state at the time this method runs. Layouts
            // added under these conditions are absent when the condition is false, and lookups by
            // their Guid then go to the provider.
            if (SolroMex.IsPT)
            {
                layouts.Add(CreateLayout(new Guid("764847C7-BB95-49D0-9F18-4C4DBE7551B2"), Language.Translate(44874), "SalesDocumentMBRef.lst", typeof(SalesDocument), 0, LayoutProjectType.List, true));
                layouts.Add(CreateTextLayout(new Guid("6D2D8243-0471-4D0E-A900-17AFE7CCA4EC"), Language.Translate(44875), "eletronicInvoice.xdl", typeof(SalesDocument), 0, LayoutTypes.Html, LayoutProjectType.Card, false));
            }

            if (SolroMex.IsSubscription && SolroMex.IsModuleActive(LicenseModules.Employee))
            {
                // isDefault false keeps these matrix invoices out of the GetLayout(Type, ...)
                // lookups, which only return defaults.
                layouts.Add(CreateLayout(new Guid("C4AFC7DD-2694-45B9-A969-970BA960ED59"), Language.Translate(44876), "AttributesMatrixInvoice.lst", typeof(SalesDocument), 0, LayoutProjectType.List, true, isDefault: false));
                layouts.Add(CreateLayout(new Guid("31E74DEC-A312-42CF-97E0-D35281822B78"), Language.Translate(44876) + " 2", "AttributesDynamicMatrixInvoice.lst", typeof(SalesDocument), 0, LayoutProjectType.List, true, isDefault: false));
            }

            // CreateTextLayout defaults to isDefault false, so this e-mail template is never
            // returned by the default lookups. It is reachable only by Guid or through the
            // provider's lists.
            layouts.Add(CreateTextLayout(new Guid("{53160FF4-7ACF-4A02-8FD8-D4465995D813}"), Language.Translate(44877), "InvoiceMail.xdl", typeof(SalesDocument), 0, LayoutTypes.Html, LayoutProjectType.Card, false));
            if (SolroMex.ClientCountryCode == 34)
                layouts.Add(CreateLayout(new Guid("536590F2-53BC-4823-BF0C-B9BCDCB14421"), Language.Translate(44878), "SalesDocumentRecargo.lst", typeof(SalesDocument), 0));

            layouts.Add(CreateLayout(new Guid("1187B1EC-B716-4F86-A323-99ED9E3A2D11"), Language.Translate(33189), "SalesDocumentA5.lst", typeof(SalesDocument), 0));
            layouts.Add(CreateLayout(new Guid("597CA62F-8C3A-4558-AC1D-1A75C64F722F"), Language.Translate(44879), "SalesDocumentProfitMargin.lst", typeof(SalesDocument), 0));
            // Neither factory sets MultipleJobPrinting, so it is set on the returned layout before
            // it is added.
            Layout _layout = CreateLayout(new Guid("7C595AF4-8B09-48C8-96F0-A61CEC73FD8D"), Language.Translate(38263), "SalesDocumentCupon.lst", typeof(SalesDocument), 0);
            _layout.MultipleJobPrinting = true;
            layouts.Add(_layout);
            _layout = CreateLayout(new Guid("6F5BC761-8805-4264-ABBC-F7E42CE617C2"), Language.Translate(40325), "SalesDocumentCuponText.lst", typeof(SalesDocument), 0);
            _layout.MultipleJobPrinting = true;
            layouts.Add(_layout);


            layouts.Add(CreateLayout(new Guid("0570C901-6A90-4BA1-A7A3-894690A4FECB"), Language.Translate(14119), "ReceiptDocument.lst", typeof(ReceiptDocument), 0));
            _layout = CreateLayout(new Guid("83A19F66-B804-42D1-9421-014C271372B5"), Language.Translate(38279), "ReceiptDocumentCupon.lst", typeof(ReceiptDocument), 0);
            _layout.MultipleJobPrinting = true;
            layouts.Add(_layout);


            layouts.Add(CreateLayout(new Guid("1BE52585-EE56-4945-A1A8-9F9D5A894C04"), Language.Translate(37230), "BankReceiptReport.lbl", typeof(BankReceipt), 0, LayoutProjectType.Label));
            layouts.Add(CreateLayout(new Guid("EF256459-0459-44EE-A034-957A11457421"), Language.Translate(37231), "BankRemittanceReport.lst", typeof(BankRemittance), 0));

            // Path type 2 files these under the listings path of the entity type; 1 is used for
            // reports, 0 for documents and 3 for other layouts.
            layouts.Add(CreateLayout(new Guid("A390ECD4-A40D-4CC0-A4D6-B31252003031"), Language.Translate(33192), "CustomerList.lst", typeof(List<Entity>), 2));
            layouts.Add(CreateLayout(new Guid("4D0808B4-38CD-4857-B705-D85F71AB2513"), Language.Translate(33193), "CustomerPhotoList.lst", typeof(List<Entity>), 2));
            layouts.Add(CreateLayout(new Guid("898BC26D-5B3D-4BE5-A479-F32089FC0B8C"), Language.Translate(33194), "CustomerLabel.lbl", typeof(List<Entity>), 2, LayoutProjectType.Label));
            layouts.Add(CreateLayout(new Guid("C1AA574F-9362-4987-B6E4-6A7666E31AC2"), Language.Translate(33195), "TaxCodeList.lst", typeof(List<XConfigTaxCodeBE>), 2));
            layouts.Add(CreateLayout(new Guid("269A58D1-C5EC-4488-890D-E01218420266"), Language.Translate(33196), "TaxList.lst", typeof(List<XConfigTaxesBE>), 2));
            layouts.Add(CreateLayout(new Guid("7CB4926D-CDFB-415A-BF2A-BF04CFABB01D"), Language.Translate(33197), "CountryList.lst", typeof(List<XConfigCountryBE>), 2));
            layouts.Add(CreateLayout(new Guid("A50B3B9E-426D-496C-B5F2-03BE287907DE"), Language.Translate(33198), "DocumentTypeList.lst", typeof(List<XConfigDocumentsTypesBE>), 2));
            layouts.Add(CreateLayout(new Guid("BD1A102E-F59F-4C89-A5C2-0B17DAEF8F31"), Language.Translate(33199), "RegionList.lst", typeof(List<XConfigRegionBE>), 2));
            layouts.Add(CreateLayout(new Guid("AF69D27F-E8B7-454B-85AC-AC889794A0EA"), Language.Translate(33200), "SalesPromoLists.lst", typeof(List<SalesPromoBE>), 2));
            layouts.Add(CreateLayout(new Guid("6BE5F953-0375-43FD-ADC6-930BC63096C6"), Language.Translate(33201), "DocumentSeriesList.lst", typeof(List<XConfigDocumentsSeriesBE>), 2));
            layouts.Add(CreateLayout(new Guid("A4172464-B983-47DD-BFB5-B9ED38AD415A"), Language.Translate(33202), "DocumentsCountersList.lst", typeof(List<XConfigDocumentsCountersBE>), 2));
            layouts.Add(CreateLayout(new Guid("72D67811-607F-4A64-AC28-BC5D019D8F43"), Language.Translate(33217), "ItemList.lst", typeof(List<ItemBE>), 2));
            layouts.Add(CreateLayout(new Guid("1599763A-F66D-4A43-AAF2-4A6285BE0B0A"), Language.Translate(33203), "ItemsLabel.lbl", typeof(List<ItemBE>), 2, LayoutProjectType.Label));
            layouts.Add(CreateLayout(new Guid("2FEDFF25-4699-4C0B-A75D-7F8301CDFB24"), Language.Translate(33203) + "(62x29)", "ItemsLabel62x29.lbl", typeof(List<ItemBE>), 2, LayoutProjectType.Label));
            layouts.Add(CreateLayout(new Guid("148F0B13-4469-4139-9F0D-1E5100E2E1F3"), Language.Translate(33204), "TaxGroupsList.lst", typeof(List<XConfigTaxGroupBE>), 2));
            layouts.Add(CreateLayout(new Guid("71BE40AC-0470-4910-8E0F-F7BF72B4E5F4"), Language.Translate(33205), "CurrencyList.lst", typeof(List<DocumentCurrencyBE>), 2));
            layouts.Add(CreateLayout(new Guid("222D3BAC-81A8-450F-B6E4-A726D99396C4"), Language.Translate(33206), "AddressList.lst", typeof(List<LoadUnloadPlaceBE>), 2));
            layouts.Add(CreateLayout(new Guid("A56BC64E-D44F-4052-9F42-2B4E5BA4D256"), Language.Translate(33207), "PaymentPeriodList.lst", typeof(List<PaymentModeBE>), 2));
            layouts.Add(CreateLayout(new Guid("A25D615E-AA69-4160-BD46-9DE2385B3FC9"), Language.Translate(33208), "PaymentTypesList.lst", typeof(List<PaymentTypeBE>), 2));
            layouts.Add(CreateLayout(new Guid("5D121C95-79B1-498B-A73C-964E709EA024"), Language.Translate(33215), "GroupList.lst", typeof(List<UserGroupBE>), 2));
            layouts.Add(CreateLayout(new Guid("5EC4CE14-2D2B-4EF0-B4AE-D87F47B81E72"), Language.Translate(33216), "ItemGroupList.lst", typeof(List<ItemGroupBE>), 2));
            layouts.Add(CreateLayout(new Guid("F93E2D0F-E8A4-4793-A23E-10304EAF2E78"), Language.Translate(33225), "UserList.lst", typeof(List<UserBE>), 2));
            layouts.Add(CreateLayout(new Guid("7744B58C-1A09-4DF9-8791-EBCE82A3E6A0"), Language.Translate(33230), "AccountType.lst", typeof(List<AccountTypeBE>), 2));
            layouts.Add(CreateLayout(new Guid("D07AE07A-7393-4EE9-9BAF-A2A9F696841D"), Language.Translate(33231), "AccountHeading.lst", typeof(List<AccountHeadingBE>), 2));
            layouts.Add(CreateLayout(new Guid("98DBB68C-B1B8-4A3C-AC24-42F22C596E0E"), Language.Translate(33232), "BusinessAccount.lst", typeof(List<BusinessAccount>), 2));
            layouts.Add(CreateLayout(new Guid("C7B0A60A-A3C9-4644-9FEF-0CF114E8BFD9"), Language.Translate(33244), "PurchaseDocument.lst", typeof(PurchaseDocument), 0));

            layouts.Add(CreateLayout(new Guid("2281F0AF-DF4F-49AA-ACE4-9C4F5120E3F0"), Language.Translate(33252), "StockDocument.lst", typeof(StockDocument), 0));

            layouts.Add(CreateLayout(new Guid("6F679CC1-FD48-4B53-9D4A-3909BDB1061F"), Language.Translate(33253), "BusinessAccountCategories.lst", typeof(List<AccountCategoriesBE>), 2));
            layouts.Add(CreateLayout(new Guid("85D79642-FDE8-4876-A3D0-0A6C465CF675"), Language.Translate(33254), "FixedExpensesAndRevenues.lst", typeof(List<FixedExpensesAndRevenues>), 2));
            layouts.Add(CreateLayout(new Guid("C24720D7-02D2-4F27-B06B-4F45DFE4C289"), Language.Translate(37229), "PointsDiscountDocument.lst", typeof(PointsDiscountDocument), 0));
            layouts.Add(CreateLayout(new Guid("E4424A4D-A1A2-49E0-9559-83A4DC6300E7"), Language.Translate(44880), "BusinessAccountLedgerCard.crd", typeof(BusinessAccountLedgerBE), 2, LayoutProjectType.Card, isDefault: true));
            layouts.Add(CreateLayout(new Guid("7B74D2A4-C927-461E-9CDD-B2C8AA901768"), Language.Translate(44881), "BusinessAccountLedgerTalon.lst", typeof(BusinessAccountLedgerBE), 2, isDefault: true));
            layouts.Add(CreateLayout(new Guid("54DDF3C3-E1C2-4826-A5AC-3F8A8FF54572"), Language.Translate(44882), "CardOfEntities.crd", typeof(List<Entity>), 2, LayoutProjectType.Card, isDefault: true));
            layouts.Add(CreateLayout(new Guid("5115481F-BA42-4A44-A865-5C76AE4BD0FA"), Language.Translate(44883), "ServiceOrder.lst", typeof(ServiceOrder), 0, isDefault: true));
            layouts.Add(CreateLayout(new Guid("7707ABF6-6FAB-4031-B57E-AD562B3A4806"), Language.Translate(44884), "InterventionOrder.lst", typeof(Intervention), 0, isDefault: true));
            layouts.Add(CreateLayout(new Guid("9FB2B7BD-1B27-479F-8A32-B3F342E4500F"), Language.Translate(44885), "InterventionsReport.lst", typeof(ServiceOrder), 0, isDefault: true));
            layouts.Add(CreateLayout(new Guid("54DDF3C3-E1C2-8826-A5AC-3F8A8FF54572"), Language.Translate(44886), "ServiceOrderAccessoriesLabel.lbl", typeof(ServiceOrderLabel), 0, LayoutProjectType.Label, isDefault: true));
            layouts.Add(CreateLayout(new Guid("60E6A45A-B202-42AF-91CB-79B13C386278"), Language.Translate(44887), "ServiceOrderAccessoriesLabelFull.lbl", typeof(ServiceOrderLabel), 0, LayoutProjectType.Label, isDefault: true));
            layouts.Add(CreateLayout(new Guid("60E6A45A-B202-42AF-92CB-79B13C386278"), Language.Translate(44888), "ServiceOrderAccessoriesLabelStandart.lbl", typeof(ServiceOrderLabel), 0, LayoutProjectType.Label, isDefault: true));
            layouts.Add(CreateLayout(new Guid("69F68118-7315-44D9-B7F8-9549EB8E445E"), Language.Translate(44889), "EquipmentList.lst", typeof(List<Equipment>), 2, isDefault: true));
            layouts.Add(CreateLayout(new Guid("F447FE20-4B41-4EDD-B94B-A93446EDA1C5"), Language.Translate(44890), "ContractsList.lst", typeof(List<EntityContract>), 2, isDefault: true));
            layouts.Add(CreateLayout(new Guid("8DAD7AAF-6427-4408-B27A-FF1D06E8E70D"), Language.Translate(37796), "ManualCheckingAccount.lst", typeof(ManualCheckingAccount), 0));

            layouts.Add(CreateLayout(new Guid("D26A5709-3B3E-485B-ADCF-AD62063E2F83"), Language.Translate(44891), "OfferTicket.lst", typeof(OfferTicketDocument), 0));
            layouts.Add(CreateTextLayout(new Guid("81167B5E-BCED-424A-A971-00286555373B"), Language.Translate(45604), "OfferTicket.dok", typeof(OfferTicketDocument), 0, LayoutTypes.ListAndLabel, LayoutProjectType.Document, false, "dok"));
            layouts.Add(CreateLayout(new Guid("B0259AE4-C5DE-11E6-A712-5404A6B4A243"), Language.Translate(44892), "VoucherTicket.lst", typeof(Voucher), 0));
            layouts.Add(CreateTextLayout(new Guid("4795421B-F55C-4F1B-B9ED-0D5533EB5344"), Language.Translate(45605), "Voucher.dok", typeof(Voucher), 0, LayoutTypes.ListAndLabel, LayoutProjectType.Document, false, "dok"));
            layouts.Add(CreateLayout(new Guid("B0259AE4-C5DE-11E6-A712-5494A6B4A242"), Language.Translate(44893), "UserTask.crd", typeof(UserTask), 0, LayoutProjectType.Card, isDefault: true));
            layouts.Add(CreateLayout(new Guid("B0259AE4-C5DE-11E6-A712-5494A6B4A243"), Language.Translate(44894), "UserTaskList.lst", typeof(List<UserTask>), 0, isDefault: true));
            layouts.Add(CreateLayout(new Guid("B0259AE4-C5DE-11E6-A712-5494A6B4A244"), Language.Translate(44895), "UserTaskResourceProjectList.lst", typeof(List<UserTaskResourceProject>), 0, isDefault: true));
            layouts.Add(CreateLayout(new Guid("B0259AE4-C5DE-11E6-A712-5494A6B4A245"), Language.Translate(44896), "UserTaskResourceDepartmentList.lst", typeof(List<UserTaskResourceDepartment>), 0, isDefault: true));

            layouts.Add(CreateLayout(new Guid("3D48A07E-882D-43E6-A561-34AEEB0E5F65"), Language.Translate(44897), "MaximaTicketList.lst", typeof(List<MaximaTicketHeader>), 1, isDefault: true));
            layouts.Add(CreateLayout(new Guid("AC6C792F-2229-4271-AF83-B2787D50E93B"), Language.Translate(44898), "MaximaTicketTicket.lst", typeof(List<MaximaTicketHeader>), 1, isDefault: true));

            layouts.Add(CreateLayout(new Guid("670A59AC-28DA-4281-9625-113E4BDCBBDB"), Language.Translate(46503), "TotalSalesByEntityReport.lst", typeof(Reports.Model.TotalSalesByEntityReport), 1));
            layouts.Add(CreateLayout(new Guid("79FD8F99-DACE-473B-AAF1-365094A27207"), Language.Translate(46502), "TotalPurchasesByEntityReport.lst", typeof(Reports.Model.TotalPurchasesByEntityReport), 1));

            layouts.Add(CreateLayout(new Guid("C725D5EC-F5F5-47EB-9C6E-0F9118C59AAE"), Language.Translate(33190), "CustomerAccountData.lst", typeof(CustomerAccountReport), 1));
            layouts.Add(CreateLayout(new Guid("6EA0B0FF-21E6-4CE5-A7BD-2547B0805A36"), Language.Translate(37818), "CustomersWithCanceledDocuments.lst", typeof(CustomersWithCanceledDocuments), 1));
            layouts.Add(CreateLayout(new Guid("21B4254B-CD0C-4BD9-AE51-29A6B5E11B2D"), Language.Translate(38010), "ManualCheckingAccountReport.lst", typeof(ManualCheckingAccountReport), 1));
            layouts.Add(CreateLayout(new Guid("06C87961-5A7F-49E3-91A1-5033BCC9EA1C"), Language.Translate(38341), "SalesPendingConversions.lst", typeof(SalesPendingConversionsReport), 1));
            layouts.Add(CreateLayout(new Guid("23F33FB7-132F-49CD-B179-A91B363BB5D8"), Language.Translate(38342), "PurchasePendingConversions.lst", typeof(PurchasePendingConversionsReport), 1));
            layouts.Add(CreateLayout(new Guid("23F33FB7-132F-40CD-B179-A91B363BB5D8"), Language.Translate(38343), "CovenantsAgreement.lst", typeof(CovenantsAgreementReport), 1));
            layouts.Add(CreateLayout(new Guid("254F2677-E1C3-41A2-B216-A7F3126D9806"), Language.Translate(33246), "IssuedReceiptsReport.lst", typeof(IssuedReceiptsReport), 1));
            layouts.Add(CreateLayout(new Guid("02FA39C8-9185-42F3-9200-998613DD0C43"), Language.Translate(33247), "DetailReceiptsReport.lst", typeof(DetailReceiptsReport), 1));
            layouts.Add(CreateLayout(new Guid("6AE16950-1CD7-4FA3-8CBB-195350E1F94F"), Language.Translate(30028), "CustomerDueDocuments.lst", typeof(CustomerDueDocumentsData), 1));
            layouts.Add(CreateLayout(new Guid("D058E9F8-BFD6-4C0E-9FB1-BA86C3E4BAE6"), Language.Translate(37232), "ListingPending.lst", typeof(ListingPendingReport), 1));
            layouts.Add(CreateLayout(new Guid("D8753339-3C55-4F66-BB44-FA85416B2B29"), Language.Translate(37275), "TotalByPostalCode.lst", typeof(TotalByPostalCode), 1));
            layouts.Add(CreateLayout(new Guid("F5AA7438-9CC1-46BB-BC26-E4D51C0B8333"), Language.Translate(37304), "TotalByItemGroupPerYear.lst", typeof(TotalByItemGroupPerYearReport), 1));
            layouts.Add(CreateLayout(new Guid("94247C6F-F7F3-45C1-8D0B-C053EB7E1DAA"), Language.Translate(37321), "XDFreeIssuedSalesReport.lst", typeof(XDFreeIssuedSalesReport), 1));
            layouts.Add(CreateLayout(new Guid("8BA0ABD6-7905-44FF-9A9B-0EF16E2E3DFD"), Language.Translate(37322), "XDFreeDetailSalesReport.lst", typeof(XDFreeDetailSalesReport), 1));
            layouts.Add(CreateLayout(new Guid("8EBC2087-D33A-4546-BA08-A907686D1A4B"), Language.Translate(37347), "AppointmentsByEntitiesReport.lst", typeof(AppointmentsByEntitiesReport), 1));
            layouts.Add(CreateLayout(new Guid("D26A5709-3B0E-485B-ADCF-AD62063E2F83"), Language.Translate(44899), "DayCloseReport.lst", typeof(ClosureSlip), 1));

            layouts.Add(CreateLayout(new Guid("E9DDB9CF-F522-4356-AF47-114C03D6AEF6"), Language.Translate(33191), "AgeBalance.lst", typeof(CustomerAgeBalanceReport), 1));
            layouts.Add(CreateLayout(new Guid("FED63145-D977-42E7-A410-32F5B8882CE9"), Language.Translate(40523), "TotalSalesPerMonthReport.lst", typeof(TotalSalesPerMonthReport), 1, isDefault: true));
            layouts.Add(CreateLayout(new Guid("E1C420D1-49CF-4B91-9921-F9C20396AEF6"), Language.Translate(43295), "TotalSalesPerDay.lst", typeof(TotalPerDayReport), 1, isDefault: true));
            layouts.Add(CreateLayout(new Guid("DD1462E8-7F52-4C1E-812D-7A1B809E8370"), Language.Translate(45412), "TotalSalesPerDayReport.lst", typeof(TotalSalesPerDayReport), 1, isDefault: true));
            layouts.Add(CreateLayout(new Guid("034AD35E-0487-4AC9-9800-158B1A251E2E"), Language.Translate(46304), "TotalPurchasesPerDayReport.lst", typeof(TotalPurchasesPerDayReport), 1, isDefault: true));
            layouts.Add(CreateLayout(new Guid("4ED98655-1E34-43D6-AF3C-D8C487DAEADB"), Language.Translate(44900), "TotalPerOnlinePlatformReport.lst", typeof(TotalPerOnlinePlatformReport), 1, isDefault: true));
            layouts.Add(CreateLayout(new Guid("C949BE96-1E33-4FC6-924D-26158396FA5C"), Language.Translate(44901), "OnlinePlatformIssuedDocumentsReport.lst", typeof(OnlinePlatformIssuedDocumentsReport), 1, isDefault: true));
            layouts.Add(CreateLayout(new Guid("45FCB1CC-EDA7-4311-99BE-E28A14A4881E"), Language.Translate(44902), "OnlinePlatformSalesDocumentsDetailsReport.lst", typeof(OnlinePlatformIssuedDocumentsDetailsReport), 1, isDefault: true));
            layouts.Add(CreateLayout(new Guid("6B6FE2DC-B601-4D98-90C2-E992E022114E"), Language.Translate(33210), "AverageConsumptionPersonReport.lst", typeof(AverageConsumptionByHeadReport), 1));
            layouts.Add(CreateLayout(new Guid("9EFE0069-9463-47B0-8B4A-EFA82321EFDE"), Language.Translate(33211), "BalanceSheetReport.lst", typeof(CustomerBalanceSheetReport), 1));
            layouts.Add(CreateLayout(new Guid("64B135DF-9A21-4780-8126-AB60C784D522"), Language.Translate(33212), "CustomerBalanceReport.lst", typeof(CustomerBalanceReport), 1));
            layouts.Add(CreateLayout(new Guid("4D634CA4-6B11-436E-99F1-E5B682661B6A"), Language.Translate(33213), "CustomerDetailBalanceReport.lst", typeof(CustomerTotalSummaryReport), 1));
            layouts.Add(CreateLayout(new Guid("29209306-F003-4F6E-85F0-632C06F125DF"), Language.Translate(33214), "CustomerHoldingTaxReport.lst", typeof(TotalCustomerHoldingTaxesReport), 1));
            layouts.Add(CreateLayout(new Guid("07BFD6CF-6566-442B-8FD5-48C4C235FF2A"), Language.Translate(33218), "ProfitReport.lst", typeof(ProfitReport), 1));
            layouts.Add(CreateLayout(new Guid("6DD3DEDD-2D12-4F57-87D8-0D1B3B5741FC"), Language.Translate(33219), "SalesByClientReport.lst", typeof(CustomerSalesReport), 1));
            layouts.Add(CreateLayout(new Guid("F33E9BEF-96E3-46FA-9AD6-5873015947E7"), Language.Translate(45451), "TotalSalesByGroupReport.lst", typeof(TotalSalesByGroupReport), 1));
            layouts.Add(CreateLayout(new Guid("F0F3991A-CE9D-4E0D-9123-F1F22659E902"), Language.Translate(45832), "TotalTableReport.lst", typeof(TotalTableReport), 1, isDefault: true));
            layouts.Add(CreateLayout(new Guid("9D91CD64-1EF0-42A5-8FD2-F88325594A8E"), Language.Translate(45833), "TotalSerialCardReport.lst", typeof(Reports.Reports.TotalSerialCard), 1, isDefault: true));
            layouts.Add(CreateLayout(new Guid("BADA7341-879F-4689-960A-6CB6CEEA344C"), Language.Translate(45834), "TotalItemsPerTableReport.lst", typeof(TotalItemsPerTableReport), 1, isDefault: true));
            layouts.Add(CreateLayout(new Guid("15C07B8E-2D7B-4DA4-90D8-402619F24F5C"), Language.Translate(33221), "TotalOffersReport.lst", typeof(TotalOfferReport), 1));
            layouts.Add(CreateLayout(new Guid("35A0BB04-21BA-4E1A-90DE-CBE55789EB4E"), Language.Translate(45461), "TotalSalePLUReport.lst", typeof(TotalSalesPLUReport), 1));
            layouts.Add(CreateLayout(new Guid("AC826A7E-CAE3-454D-AF40-5DD2EF2C53F4"), Language.Translate(46301), "TotalPurchasePLUReport.lst", typeof(TotalPurchasesPLUReport), 1));
            layouts.Add(CreateLayout(new Guid("A59C6A17-818D-42B9-867E-538127B926D7"), Language.Translate(45609), "TotalItemSalesByCustomer.lst", typeof(TotalByItemAndCustomerReport), 1));
            layouts.Add(CreateLayout(new Guid("32E2DC1F-1A6C-44DD-B955-D117C8F5AD32"), Language.Translate(45610), "TotalCustomerSalesByItem.lst", typeof(TotalByItemAndCustomerReport), 1));
            layouts.Add(CreateLayout(new Guid("25EF87E5-19C8-4FB2-AA0E-A6DA483E2088"), Language.Translate(45611), "TotalItemPurchasesBySupplier.lst", typeof(TotalByItemAndSupplierReport), 1));
            layouts.Add(CreateLayout(new Guid("1D6497CB-CF9D-4A1B-8AF4-26C16B863FD0"), Language.Translate(45612), "TotalSupplierPurchasesByItem.lst", typeof(TotalByItemAndSupplierReport), 1));
            layouts.Add(CreateLayout(new Guid("E266DFED-78F5-4D3E-92E2-AA8E4A091866"), Language.Translate(33223), "TotalPaymentTypesReport.lst", typeof(TotalByPaymentTypeReport), 1));
            layouts.Add(CreateLayout(new Guid("9FAE0047-BC76-42AF-A3F7-DBFD69D2013D"), Language.Translate(33224), "TotalTerminalsReport.lst", typeof(TotalByTerminalReport), 1));
            layouts.Add(CreateLayout(new Guid("8693F265-1998-455D-9F57-BF8D3EEF9895"), Language.Translate(31523), "TotalUsersReport.lst", typeof(TotalBySalesmanReport), 1));

            layouts.Add(CreateLayout(new Guid("538B0C5B-AE0C-4985-94B0-1F2C10EC1D52"), Language.Translate(33226), "CurrentStockReport.lst", typeof(CurrentStockReport), 1));
            layouts.Add(CreateLayout(new Guid("41CF2DEE-C321-4364-9C88-8ECAFDB637E4"), Language.Translate(33227), "EmployeeCheckingReport.lst", typeof(EmployeeCheckingReport), 1));
            layouts.Add(CreateLayout(new Guid("0E0F4B5B-5E69-4283-B235-E47F9F53BA0D"), Language.Translate(30044), "IssuedDocumentsReport.lst", typeof(IssuedDocumentsReport), 1));
            layouts.Add(CreateLayout(new Guid("7310275D-9834-4ACC-B535-2485255E8DF8"), Language.Translate(33228), "SalesDocumentReport.lst", typeof(IssuedSalesReport), 1));
            layouts.Add(CreateLayout(new Guid("B4F62EAF-1DFF-41C3-8408-4E3886670E0C"), Language.Translate(39131), "PurchaseDocumentReport.lst", typeof(IssuedPurchasesReport), 1));
            layouts.Add(CreateLayout(new Guid("F6D04BF7-D419-4EEC-97BF-7C0C18425DFA"), Language.Translate(39132), "StockDocumentReport.lst", typeof(IssuedStocksReport), 1));
            layouts.Add(CreateLayout(new Guid("55BCCAE1-3185-4C92-A190-A9FE5BDC9465"), Language.Translate(33229), "SalesDocumentDetailReport.lst", typeof(DetailSalesReport), 1));
            layouts.Add(CreateLayout(new Guid("E548BD6B-0CA6-4203-9A53-7D08A8927869"), Language.Translate(33238), "TotalUsersCommission.lst", typeof(TotalUsersCommissionReport), 1));
            layouts.Add(CreateLayout(new Guid("E763EF83-3EAD-4931-B441-3A18D5F0EB47"), Language.Translate(33239), "DetailedCommission.lst", typeof(DetailedCommissionReport), 1));
            layouts.Add(CreateLayout(new Guid("E548BD6B-0CA6-4203-9A53-7D08A8927870"), Language.Translate(39163), "TotalCommissionByPayment.lst", typeof(TotalCommissionByPaymentReport), 1));
            layouts.Add(CreateLayout(new Guid("390418A6-1492-448A-80EC-CC9D80637796"), Language.Translate(33240), "ATPendingData.lst", typeof(ATPendingReport), 1));
            layouts.Add(CreateLayout(new Guid("EB4C5E5B-4DE7-404C-A19F-62E8C8757289"), Language.Translate(33241), "TotalSalesPluBySalesmanData.lst", typeof(TotalSalesPluBySalesmanReport), 1));
            layouts.Add(CreateLayout(new Guid("943EB904-B3DF-4EE2-B885-56E05868C08D"), Language.Translate(33242), "TotalPerHourData.lst", typeof(TotalPerHourReport), 1));
            layouts.Add(CreateLayout(new Guid("FEC12D4E-AADF-4DE4-9900-DD42A1D0F2F5"), Language.Translate(33243), "SalesBySalesZoneData.lst", typeof(SalesBySalesZoneReport), 1));
            layouts.Add(CreateLayout(new Guid("0009A3EE-F65D-40D3-BD43-6AFEEE6CA12F"), Language.Translate(33255), "BusinessAccountLedger.lst", typeof(List<BusinessAccountLedgerBE>), 1));
            layouts.Add(CreateLayout(new Guid("9F92F145-68E8-45AE-ADE7-E441BCB05867"), Language.Translate(33234), "GlobalAccountancy.lst", typeof(GlobalAccountancyReport), 1));
            layouts.Add(CreateLayout(new Guid("5DADFEC0-DAF0-4921-AE46-181D2325B518"), Language.Translate(33235), "AccountancyByDay.lst", typeof(AccountancyByDayReport), 1));
            layouts.Add(CreateLayout(new Guid("7E6DCACD-81D7-43EF-9D9F-504D2801799D"), Language.Translate(33236), "AccountancyByDocumentSerie.lst", typeof(AccountancyByDocumentSerieReport), 1));
            layouts.Add(CreateLayout(new Guid("F4C23010-934A-44F2-BB44-D462FB2968CF"), Language.Translate(33237), "AccountancyByItemGroup.lst", typeof(AccountancyByItemGroupReport), 1));
            layouts.Add(CreateLayout(new Guid("A95D3377-4599-411E-B7DA-F188436FF54E"), Language.Translate(33248), "CheckingAccountMovements.lst", typeof(ItemMovementReport), 1));
            layouts.Add(CreateLayout(new Guid("9050A877-2D88-42FA-AD42-6758F377495A"), Language.Translate(40317), "ItemMovementGlobal.lst", typeof(ItemMovementGlobalReport), 1));
            layouts.Add(CreateLayout(new Guid("6CDE4EC6-A3AF-4C0B-BCAF-4316D299E8DB"), Language.Translate(44903), "ItemTraceabilityReport.lst", typeof(ItemTraceabilityReport), 1));
            layouts.Add(CreateLayout(new Guid("414F4272-05B4-47EC-819C-2405DDAA292E"), Language.Translate(44134), "BarCodeListing.lst", typeof(BarCodeListing), 1));
            layouts.Add(CreateLayout(new Guid("10DAABF0-7D9C-4073-82A0-732D0BD0F961"), Language.Translate(44904), "BatchStockMapReport.lst", typeof(BatchStockMapReport), 1));
            layouts.Add(CreateLayout(new Guid("CD0561E8-19AE-404F-A7D9-2BC5AADB9EA2"), Language.Translate(39624), "ItemSerialNumberTraceability.lst", typeof(ItemSerialNumberTraceabilityReport), 1));
            layouts.Add(CreateLayout(new Guid("7CC33DA1-2376-48BA-8782-7661B737A22C"), Language.Translate(39648), "SerialNumberReport.lst", typeof(ItemSerialNumberReport), 1));
            layouts.Add(CreateLayout(new Guid("DCB774EF-4070-4CEA-A3AB-9B6E09AF4B69"), Language.Translate(33249), "ItemMovementsByWarehouse.lst", typeof(InventoryByWarehouseExistenceReport), 1));
            layouts.Add(CreateLayout(new Guid("8534FFC8-8AE0-4057-BD72-AE21CCB4014E"), Language.Translate(33250), "GlobalItemMovements.lst", typeof(InventoryGlobalExistenceReport), 1));
            layouts.Add(CreateLayout(new Guid("1EA95CC7-1AB3-4B5D-A7B9-C687E1C4C5FC"), Language.Translate(33251), "CustomerAccountGlobalData.lst", typeof(CustomerAccountGlobalReport), 1));
            layouts.Add(CreateLayout(new Guid("B5E77768-7201-4851-B127-DDE19EC1518A"), Language.Translate(33256), "BusinessAccountLedgerReport.lst", typeof(BusinessAccountReport), 1));
            layouts.Add(CreateLayout(new Guid("7E744328-D4E3-4DD6-97AE-0514379E8C9F"), Language.Translate(38498), "SummaryMap.lst", typeof(SummaryMapReport), 1));
            layouts.Add(CreateLayout(new Guid("66834059-B285-424C-8E5B-66AA456C7CEA"), Language.Translate(38819), "EntityContactsReport.lst", typeof(EntityContactsReport), 1));
            layouts.Add(CreateLayout(new Guid("7F09D270-3E84-4B5F-8FE4-90A71EBBCAFB"), Language.Translate(39160), "UserTaskByUserReport.lst", typeof(UserTaskByUserReport), 1));
            layouts.Add(CreateLayout(new Guid("91A31509-9C16-4BF7-891D-C97C4D7FD336"), Language.Translate(39383), "UserTaskByUserProjectReport.lst", typeof(UserTaskByUserReport), 1));
            layouts.Add(CreateLayout(new Guid("ABEC80B9-EEE0-4934-856D-D30DF13B6C9E"), Language.Translate(39161), "UserTaskByDepartmentReport.lst", typeof(UserTaskByDepartmentReport), 1));
            layouts.Add(CreateLayout(new Guid("759338C7-F8AC-423F-9427-CF8545AF8297"), Language.Translate(39384), "UserTaskByDepartmentProjectReport.lst", typeof(UserTaskByDepartmentReport), 1));
            layouts.Add(CreateLayout(new Guid("894B9E7D-614F-4EBC-BA32-594708838F80"), Language.Translate(39162), "UserTaskByProjectReport.lst", typeof(UserTaskByProjectReport), 1));

            layouts.Add(CreateLayout(new Guid("49E7B426-9167-46FB-8587-7C4BFD565EDF"), Language.Translate(39385), "DetailSalesTreeReport.lst", typeof(DetailSalesTreeReport), 1));
            layouts.Add(CreateLayout(new Guid("C4C4268A-93D5-4395-A89B-FA59BE2B6C7B"), Language.Translate(39388), "TotalPerDayByYearReport.lst", typeof(Reports.Reports.TotalPerDayByYear), 1));
            layouts.Add(CreateLayout(new Guid("5C963C50-23B4-4BF7-BF8F-36400C803981"), Language.Translate(39389), "TotalMonthlyByEntitySalesReport.lst", typeof(Reports.Reports.TotalMonthlyByEntitySalesReport), 1));
            layouts.Add(CreateLayout(new Guid("8D95A8EC-9F02-4A07-838E-9F2EB51C950B"), Language.Translate(39405), "TotalYearlyByEntitySalesReport.lst", typeof(Reports.Reports.TotalYearlyByEntitySalesReport), 1));
            layouts.Add(CreateLayout(new Guid("BCED479E-40DB-49E6-B934-30BB3BD25CA8"), Language.Translate(39400), "TotalMonthlyByItemSalesReport.lst", typeof(Reports.Reports.TotalMonthlyByItemSalesReport), 1));
            layouts.Add(CreateLayout(new Guid("CC662BE7-912E-4A06-9629-B65F5B4FDCB4"), Language.Translate(39401), "TotalYearlyByItemSalesReport.lst", typeof(Reports.Reports.TotalYearlyByItemSalesReport), 1));
            layouts.Add(CreateLayout(new Guid("383D546D-5A7F-4B56-A604-D297BF687C9A"), Language.Translate(39394), "TotalMonthlyByFamilySalesReport.lst", typeof(Reports.Reports.TotalMonthlyByFamilySalesReport), 1));
            layouts.Add(CreateLayout(new Guid("170F4C38-6957-46E5-B9F7-BEB79E9FA297"), Language.Translate(39395), "TotalYearlyByFamilySalesReport.lst", typeof(Reports.Reports.TotalYearlyByFamilySalesReport), 1));
            layouts.Add(CreateLayout(new Guid("29F8C4E6-7618-11E7-A25F-5404A6B4A243"), Language.Translate(20052), "CashierAccountCloseReport.lst", typeof(CashierAccountSlip), 1));

            layouts.Add(CreateLayout(new Guid("21F91E16-F390-4C8A-A0B7-C56164529568"), Language.Translate(44905), "ItemBatchReport.lst", typeof(ItemBatchReport), 1));
            layouts.Add(CreateLayout(new Guid("FA9FB758-D7A1-4994-AE5B-45675E650743"), Language.Translate(44906), "CommandExecutionLog.lst", typeof(FunctionLogReport), 1));
            layouts.Add(CreateLayout(new Guid("FA9FB758-D7A1-5994-AE5B-45675E650744"), Language.Translate(44907), "DataOperationLogReport.lst", typeof(DataOperationLogReport), 1));
            layouts.Add(CreateLayout(new Guid("CE7B1079-93A4-49E2-A352-6C969F9726F1"), Language.Translate(44908), "PersonalDataExportLog.lst", typeof(ExportLogReport), 1));
            layouts.Add(CreateLayout(new Guid("58E896A2-C3E0-4F9B-863A-0E15BC90361D"), Language.Translate(46263), "ItemsWithChangedTaxReport.lst", typeof(ItemsWithChangedTaxReport), 1));
            layouts.Add(CreateLayout(new Guid("7480FE82-6E33-466A-A544-6C6B21C641E1"), Language.Translate(46270), "TotalSalesItemsPerMonthReport.lst", typeof(TotalSalesItemsPerMonthReport), 1));
            layouts.Add(CreateLayout(new Guid("E2237800-CFE4-4348-A933-D815C3150254"), Language.Translate(46271), "TotalPurchasesItemsPerMonthReport.lst", typeof(TotalPurchasesItemsPerMonthReport), 1));
            layouts.Add(CreateLayout(new Guid("7F35586D-F2C9-48DF-8456-544B5E0B7015"), Language.Translate(46314), "TotalCustomerPerMonthReport.lst", typeof(TotalCustomerPerMonthReport), 1));
            layouts.Add(CreateLayout(new Guid("A0E1DF95-4C1F-42D7-AA10-457F327C46C5"), Language.Translate(46316), "TotalSupplierPerMonthReport.lst", typeof(TotalSupplierPerMonthReport), 1));
            layouts.Add(CreateLayout(new Guid("E4001B50-BE68-493A-B7F5-75BE2D5E4C90"), Language.Translate(46295), "TotalPurchasesByGroupReport.lst", typeof(TotalPurchasesByGroupReport), 1));
            layouts.Add(CreateLayout(new Guid("02F08234-E4BC-4F4A-A5E7-9D25830D6071"), Language.Translate(46398), "TotalPurchasesAndSalesReport.lst", typeof(TotalPurchasesAndSalesReport), 1));
            layouts.Add(CreateLayout(new Guid("7FD2FD01-9DC1-48F5-8A83-3F71ED03E0AC"), Language.Translate(46971), "CustomersPointsReport.lst", typeof(CustomersPointsReport), 1));

            layouts.Add(CreateLayout(new Guid("171BAD17-9A63-439B-85FE-604C99C50EAD"), Language.Translate(47253), "EcoTaxReport.lst", typeof(EcoTaxReport), 1));
            layouts.Add(CreateLayout(new Guid("9A930C68-FFF6-4F3B-B805-91CF6CE60D3D"), Language.Translate(36873), "EntityPointsLedger.lst", typeof(EntityPointsLedger), 1));
            layouts.Add(CreateLayout(new Guid("02916AE0-A197-4520-A7DA-7DD550EDEC3C"), Language.Translate(46918), "TaxFeeParafiscalChargesList.lst", typeof(List<ItemEcoTax>), 2));
            layouts.Add(CreateLayout(new Guid("60E6A45A-B202-42AF-93CB-79B13C386278"), Language.Translate(44909), "ServiceOrdersReport.lst", typeof(ServiceOrdersReport), 1));
            layouts.Add(CreateLayout(new Guid("60E6A45A-B202-42AF-94CB-79B13C386278"), Language.Translate(44910), "EquipmentsReport.lst", typeof(EquipmentsReport), 1));

            layouts.Add(CreateLayout(new Guid("5115481F-BA42-4A44-A865-5C76AE4BD0FC"), Language.Translate(44911), "ProductionOrder.lst", typeof(ProductionOrder), 0));
            layouts.Add(CreateLayout(new Guid("5115481F-BA42-4A44-A865-5C76AE4BD0FD"), Language.Translate(44912), "ProductionOrderReport.lst", typeof(ProductionOrderReport), 1));
            layouts.Add(CreateLayout(new Guid("5115481F-BA42-4A44-A864-5C76AE4BD0FF"), Language.Translate(44913), "ProductionOrderDetailsReport.lst", typeof(ProductionOrderDetailReport), 1));

            layouts.Add(CreateLayout(new Guid("A920499F-3B15-42C8-91EE-6E66FB16F7D4"), Language.Translate(45838), "MasterReport.lst", typeof(MasterReport), 1));
            layouts.Add(CreateLayout(new Guid("D9969810-4AB5-458E-9078-766A910E890B"), Language.Translate(45840), "ReceiptsbyEntityReport.lst", typeof(Reports.Reports.ReceiptsbyEntityReport), 1));
            layouts.Add(CreateLayout(new Guid("5D7F36C9-86BE-4E33-80CD-7AF667D93C4C"), Language.Translate(46929), "SheetCostPriceReport.lst", typeof(SheetCostPriceReport), 1));



            layouts.Add(CreateLayout(new Guid("AF58B1B0-4DDD-4520-B1F0-00EEB5449A5E"), Language.Translate(46212), "TotalMonthlyByEntityPurchasesReport.lst", typeof(Reports.Reports.TotalMonthlyByEntityPurchasesReport), 1));
            layouts.Add(CreateLayout(new Guid("4FB23B44-EE29-4176-A63D-A20F2FA51B11"), Language.Translate(46256), "TotalYearlyByEntityPurchaseReport.lst", typeof(Reports.Reports.TotalYearlyByEntityPurchaseReport), 1));
            layouts.Add(CreateLayout(new Guid("A3E15744-9771-4C20-AFD0-E1DBF9CB74A4"), Language.Translate(46211), "TotalMonthlyByItemPurchaseReport.lst", typeof(Reports.Reports.TotalMonthlyByItemPurchaseReport), 1));
            layouts.Add(CreateLayout(new Guid("3A05D5C3-64FC-4E2A-ABAC-03BE72CB835E"), Language.Translate(46214), "TotalYearlyByItemPurchaseReport.lst", typeof(Reports.Reports.TotalYearlyByItemPurchaseReport), 1));
            layouts.Add(CreateLayout(new Guid("12AA0B33-1760-4EBC-931F-C21F0919B67C"), Language.Translate(46220), "TotalMonthlyByFamilyPurchaseReport.lst", typeof(Reports.Reports.TotalMonthlyByFamilyPurchaseReport), 1));
            layouts.Add(CreateLayout(new Guid("67A1D551-CCBC-4D30-8586-F90765FF8C21"), Language.Translate(46221), "TotalYearlyByFamilyPurchaseReport.lst", typeof(Reports.Reports.TotalYearlyByFamilyPurchaseReport), 1));

            layouts.Add(CreateLayout(new Guid("F7D8650D-A54E-4900-8707-80AF5F5DCFBB"), Language.Translate(47298), "XDB2BdocumentOperationsHistory.lst", typeof(B2BDocumentOperationsReport), 1));

            layouts.Add(CreateLayout(new Guid("476292DD-CE19-4014-A1A5-7BF579D16F9C"), Language.Translate(38823), "ManualCashier.lst", typeof(ManualCashierReport), 1));

            _layout = CreateLayout(new Guid("AB7EC4C9-3131-4992-B999-B35FD4A36AE5"), Language.Translate(33245) + " XD", "XDCertify.lst", typeof(LicenceData), 3, contentType: LayoutProjectType.List);
            // Closed must be set after CreateLayout, because CreateLayout always sets Closed to
            // false. ValidateLayout then refuses the layout both for editing and as the base of a
            // new one.
            _layout.Closed = true;
            layouts.Add(_layout);


            _layout = CreateLayout(new Guid("3EC7CF32-5651-4FF6-80B1-12FF69738345"), Language.Translate(44914), "AppInventoryDemoListItems.lst", typeof(List<ItemBE>), 3, contentType: LayoutProjectType.List);
            _layout.Closed = true;
            layouts.Add(_layout);


            _layout = CreateLayout(new Guid("3691FD26-A0C3-4DD8-8B16-5458B360A548"), Language.Translate(44915), "EntityConsentment.lst", typeof(ConsentmentFormData), 3, contentType: LayoutProjectType.List, isDefault: true);
            layouts.Add(_layout);
            // Invoice.dok is a default for SalesDocument but is added after SalesDocument.lst.
            // GetLayout(typeof(SalesDocument)) therefore still returns SalesDocument.lst. Only the
            // content-type overload with LayoutProjectType.Document reaches this one.
            _layout = CreateTextLayout(new Guid("{12360AF4-7ACF-4A02-8FD8-D4465095D813}"), Language.Translate(44916), "Invoice.dok", typeof(SalesDocument), 0, LayoutTypes.ListAndLabel, LayoutProjectType.Document, true, "dok");
            _layout.MultipleJobPrinting = true;
            layouts.Add(_layout);
            _layout = CreateTextLayout(new Guid("{36EC813D-C0DA-4F83-83C2-6E07A870CC08}"), Language.Translate(44917), "InvoiceWithISP.dok", typeof(SalesDocument), 0, LayoutTypes.ListAndLabel, LayoutProjectType.Document, true, "dok");
            _layout.MultipleJobPrinting = true;
            layouts.Add(_layout);
            _layout = CreateTextLayout(new Guid("{42C4AE63-D99B-494C-83A6-CEB111725268}"), Language.Translate(44918), "Receipt.dok", typeof(ReceiptDocument), 0, LayoutTypes.ListAndLabel, LayoutProjectType.Document, true, "dok");
            _layout.MultipleJobPrinting = true;
            layouts.Add(_layout);
            _layout = CreateTextLayout(new Guid("{cd9710b1-c167-4ea2-bd30-d61921ac1056}"), Language.Translate(44919), "CashierOperation.dok", typeof(BusinessAccountLedgerBE), 0, LayoutTypes.ListAndLabel, LayoutProjectType.Document, true, "dok");
            _layout.MultipleJobPrinting = false;
            layouts.Add(_layout);
            _layout = CreateTextLayout(new Guid("{c3a3167e-4d6e-4e34-93bb-f39bc8dffb15}"), Language.Translate(44920), "ClosureSlip.dok", typeof(ClosureSlip), 0, LayoutTypes.ListAndLabel, LayoutProjectType.Document, true, "dok");
            _layout.MultipleJobPrinting = false;
            layouts.Add(_layout);

            // The whole catalogue reaches LayoutProvider in one call at the end. All
            // BaseLayoutList lookups in this class depend on this method having run.
            LayoutProvider.LoadBaseLayoutList(layouts);
        }
    }
}
