/*
 * Registers the factories the framework uses to build views, dialogs, wizards, search-result cards
 * and notification cards. View factories are stored in ViewFactoryService under their view-model
 * type. Dialog and wizard factories are stored under string keys. Card factories are stored under
 * the data type they display. Every typed view factory is built with the window itself, which the
 * class implements as IViewManager, and the user-group factory also takes the menu groups passed
 * to the method.
 */
using DevExpress.Xpf.Ribbon;
using Factories;
using System.Windows.Controls;
using RalnoRa.Framework;
using System;
using System.Windows;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.LayoutControl;
using static RalnoRa.Framework.Services;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Entities;
using RalnoRa.GC.Views;
using RalnoRa.GC.Factories;
using RalnoRa.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RalnoRa.GC.Views.Wizard;
using DevExpress.Xpf.Grid;
using System.Windows.Controls.Primitives;
using DevExpress.Data.Filtering;
using System.Reflection.Emit;
using System.Windows.Forms.VisualStyles;
using RalnoRa.GC.Widgets;
using System.IO.Ports;
using RalnoRa.GC.Utils;
using System.ComponentModel.Composition;
using DevExpress.Xpf.Printing;
using Microsoft.Win32;
using System.Drawing.Printing;
using System.Runtime.CompilerServices;
using DevExpress.Xpf.Editors;
using DevExpress.XtraPrinting;
using Microsoft.AspNet.SignalR.Client;
using SolitaireGames;
using RalnoRa.GC.Views.UserControls;
using System.Windows.Ink;
using DevExpress.Xpf.PivotGrid;
using System.Windows.Documents.DocumentStructures;
using System.Windows.Forms.Layout;
using RalnoRa.ViewModel;
using DevExpress.Xpf.Utils;
using RalnoRa.GC.Views.POS;
using DevExpress.Data;
using RalnoRa.GC.Reports.Model;
using RalnoRa.GC.ViewModel;

namespace RalnoRa.GC
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : DXRibbonWindow, IViewManager
    {
        /// <summary>
        /// Fills the framework's factory registries for this window. It returns nothing, and its
        /// only effects are the provider assignment and the Register calls below. Menu is used
        /// once, by the user-group factory, so no other registration depends on it. A second call
        /// would run every Register call again with fresh factory instances; how a registry treats
        /// a repeated key is decided by that registry, not here.
        /// </summary>
        private void WireViewsToViewModels(MenuGroups Menu)
        {
            // The generic provider is set before any type-specific registration in this method. It
            // is the only factory here stored by assignment rather than through Register, so it is
            // not tied to one view-model type. Like the typed view factories, it receives the
            // window.
            ViewFactoryService.GenericServiceProvider = new GenericViewFactory(this);
            // Typed registrations key the factory by the generic argument. A request for a
            // TestViewModel is matched to TestViewFactory by that type, not by the factory's name.
            ViewFactoryService.Register<TestViewModel>(new TestViewFactory(this));

            // Dialog factories are keyed by plain strings instead of types, and none of them
            // receive the window. This key is a literal, so callers must pass exactly
            // "GenericDialog" to reach this factory.
            GenericDialogFactoryService.Register("GenericDialog", new GenericDialogFactory() );

            // The key comes from typeof(...).Name, the dialog class's short name, so renaming
            // PeriodicIvaDeclarationDialog renames the key with it. One dialog instance is
            // constructed here, during wiring, and handed to SpecificDialogFactory, rather than
            // being built when the dialog is requested.
            GenericDialogFactoryService.Register(typeof(PeriodicIvaDeclarationDialog).Name,
               new SpecificDialogFactory( new PeriodicIvaDeclarationDialog() ) );

            // The key is a literal again, and the factory is the nested Factory class of
            // ReportParameterConfigView, written with its full namespace.
            GenericDialogFactoryService.Register("ReportParameterConfig", new RalnoRa.GC.Views.ReportParameterConfigView.Factory());


            // Wizard factories are keyed by the short Name of the wizard manager type, without
            // namespace, and the value is the matching wizard factory. For example, this entry
            // stores AssignCovenantToCustomersWizardFactory under the string
            // "AssignCovenantToCustomersWizardManager". No wizard factory in this list receives
            // the window.
            WizardFactoryService.Register(typeof(AssignCovenantToCustomersWizardManager).Name, new AssignCovenantToCustomersWizardFactory());
            WizardFactoryService.Register(typeof(ClientSupplierMatchingAccountsWizardManager).Name, new ClientSupplierMatchingAccountsWizardFactory());
            WizardFactoryService.Register(typeof(GenerateMBReferencesReceiptsWizardManager).Name, new GenerateMBReferencesReceiptsWizardFactory());
            WizardFactoryService.Register(typeof(ImportSaftDataWizardManager).Name, new ImportSaftDataWizardFactory());
            WizardFactoryService.Register(typeof(ItemsImportFromReportWizardManager).Name, new ItemsImportFromReportWizardFactory());
            WizardFactoryService.Register(typeof(ItemsImportWizardManager).Name, new ItemsImportWizardFactory());
            WizardFactoryService.Register(typeof(MBReferenceManualValidationWizardManager).Name, new MBReferenceManualValidationWizardFactory());
            WizardFactoryService.Register(typeof(ProductionOrders_From_NE_WizardManager).Name, new ProductionOrders_From_NE_WizardFactory());
            WizardFactoryService.Register(typeof(ProductionOrdersDetails_To_NEF_WizardManager).Name, new ProductionOrdersDetails_To_NEF_WizardFactory());
            WizardFactoryService.Register(typeof(UpdateSaftWizardManager).Name, new UpdateSaftWizardFactory());
            WizardFactoryService.Register(typeof(DistributeCostsWizardManager).Name, new DistributeCostsWizardFactory());
            WizardFactoryService.Register(typeof(UpdateAOSeriesAndTaxesWizardManager).Name, new UpdateAOSeriesAndTaxesWizardFactory());
            WizardFactoryService.Register(typeof(B2bNewSubscriptionWizardManager).Name, new B2bNewSubscriptionWizardFactory());

            // Every typed view factory from here to the end of this block is constructed with the
            // window (this). Only the user-group factory takes an extra argument.
            ViewFactoryService.Register<ReportViewModel>(new ReportViewFactory(this));
            ViewFactoryService.Register<UserViewModel>(new UserViewFactory(this));
            ViewFactoryService.Register<EntityListViewModel>(new EntityListViewFactory(this));
            ViewFactoryService.Register<CustomerViewModel>(new CustomerViewFactory(this));
            ViewFactoryService.Register<DashboardViewModel>(new DashboardViewFactory(this));
            ViewFactoryService.Register<SalesDocumentViewModel>(new SalesDocumentViewFactory(this));
            ViewFactoryService.Register<CurrencyViewModel>(new CurrencyViewFactory(this));
            ViewFactoryService.Register<LayoutViewModel>(new LayoutViewFactory(this));
            ViewFactoryService.Register<SearchViewModel>(new SearchViewFactory(this));
            ViewFactoryService.Register<PaymentTypeViewModel>(new PaymentTypeViewFactory(this));
            ViewFactoryService.Register<PaymentModeViewModel>(new PaymentModeViewFactory(this));

            ViewFactoryService.Register<LoadUnloadAddressViewModel>(new LoadUnloadAddressViewFactory(this));
            // This is the only registration that takes the Menu parameter next to the window, so
            // this factory depends on the MenuGroups passed to the method.
            ViewFactoryService.Register<UserGroupViewModel>(new UserGroupViewFactory(this, Menu));
            ViewFactoryService.Register<ReceiptDocumentViewModel>(new ReceiptDocumentViewFactory(this));
            ViewFactoryService.Register<ItemViewModel>(new ItemViewFactory(this));
            ViewFactoryService.Register<FamiliesViewModel>(new FamiliesViewFactory(this));
            ViewFactoryService.Register<CampaignsViewModel>(new CampaignsViewFactory(this));
            ViewFactoryService.Register<PaymentDetailsViewModel>(new PaymentDetailsViewFactory(this));
            // Factory class names need not mirror the view-model name, as
            // XConfigDocumentsSeriesFacory and XConfigDocumentsCounterFactory show. Lookups go
            // only by the type argument, so these spellings matter only where the classes are
            // declared.
            ViewFactoryService.Register<XConfigDocumentsSeriesViewModel>(new XConfigDocumentsSeriesFacory(this));
            ViewFactoryService.Register<XConfigDocumentsCountersViewModel>(new XConfigDocumentsCounterFactory(this));
            ViewFactoryService.Register<XConfigViewModel>(new XConfigViewFactory(this));
            ViewFactoryService.Register<XConfigDocumentsTypesViewModel>(new XConfigDocumentsTypesFactory(this));
            ViewFactoryService.Register<TerminalViewModel>(new TerminalViewFactory(this));
            ViewFactoryService.Register<CancelReasonsViewModel>(new CancelReasonsViewFactory(this));
            // CustomerMailingViewModel is served by CustomerDueDocumentsFactory. This line alone
            // sets that pairing, so changing which view opens for that view model means editing
            // the factory argument here.
            ViewFactoryService.Register<CustomerMailingViewModel>(new CustomerDueDocumentsFactory(this));
            ViewFactoryService.Register<SaftViewModel>(new SaftViewFactory(this));
            ViewFactoryService.Register<TransportDocumentsViewModel>(new TransportDocumentsViewFactory(this));
            ViewFactoryService.Register<BackupManagerViewModel>(new BackupManagerViewFactory(this));
            ViewFactoryService.Register<CrmViewModel>(new CrmViewFactory(this));
            ViewFactoryService.Register<CountriesViewModel>(new CountriesViewFactory(this));
            ViewFactoryService.Register<RegionsViewModel>(new RegionsViewFactory(this));
            ViewFactoryService.Register<XConfigTaxesCodeViewModel>(new XConfigTaxesCodeViewFactory(this));

            ViewFactoryService.Register<XConfigTaxesViewModel>(new XConfigTaxesViewFactory(this));
            ViewFactoryService.Register<XConfigTaxGroupViewModel>(new XConfigTaxGroupViewFactory(this));
            ViewFactoryService.Register<LicenseViewModel>(new LicenseViewFactory(this));
            ViewFactoryService.Register<CrmQueryViewModel>(new CrmQueryViewFactory(this));
            ViewFactoryService.Register<CrmEditViewModel>(new CrmEditViewFactory(this));
            ViewFactoryService.Register<CrmCategoryViewModel>(new CrmCategoryViewFactory(this));
            ViewFactoryService.Register<CrmPriorityViewModel>(new CrmPriorityViewFactory(this));
            ViewFactoryService.Register<CrmStateViewModel>(new CrmStateViewFactory(this));

            ViewFactoryService.Register<BulkPrintViewModel>(new BulkPrintViewFactory(this));
            ViewFactoryService.Register<NetworkMapViewModel>(new NetworkMapViewFactory(this));
            ViewFactoryService.Register<DynamicReportViewModel>(new DynamicReportViewFactory(this));
            ViewFactoryService.Register<MapControlViewModel>(new MapControlViewFactory(this));
            ViewFactoryService.Register<BusinessAccountViewModel>(new BusinessAccountViewFactory(this));
            // EntityContactsViewModel maps to CustomerContactsFactory, and EntityAddressViewModel
            // maps to EntityAddressFactory. As with all typed entries, the view-model type is the
            // key and the factory is the value.
            ViewFactoryService.Register<EntityContactsViewModel>(new CustomerContactsFactory(this));
            ViewFactoryService.Register<EntityAddressViewModel>(new EntityAddressFactory(this));
            ViewFactoryService.Register<ScriptViewModel>(new ScriptViewFactory(this));
            ViewFactoryService.Register<AccountHeadingViewModel>(new AccountHeadingViewFactory(this));
            ViewFactoryService.Register<AccountTypeViewModel>(new AccountTypeViewFactory(this));
            ViewFactoryService.Register<AccountCategoriesViewModel>(new AccountCategoriesViewFactory(this));
            ViewFactoryService.Register<AboutViewModel>(new AboutViewFactory(this));
            ViewFactoryService.Register<PivotReportViewModel>(new PivotReportViewFactory(this));
            ViewFactoryService.Register<ChartReportViewModel>(new ChartReportViewFactory(this));
            ViewFactoryService.Register<BusinessAccountLedgerViewModel>(new BusinessAccountLedgerViewFactory(this));
            ViewFactoryService.Register<CashierManagementViewModel>(new CashierManagementViewFactory(this));
            // DynamicChartViewModel is paired with DynamicChartConfigViewFactory, a factory named
            // for configuration rather than for the view model.
            ViewFactoryService.Register<DynamicChartViewModel>(new DynamicChartConfigViewFactory(this));
            ViewFactoryService.Register<CrmSalesViewModel>(new CrmSalesViewFactory(this));
            ViewFactoryService.Register<CRMWebViewModel>(new CRMWebViewFactory(this));
            ViewFactoryService.Register<ExtraFieldsViewModel>(new ExtraFieldsViewFactory(this));
            ViewFactoryService.Register<CrmPaymentsViewModel>(new CrmPaymentsViewFactory(this));
            ViewFactoryService.Register<XDfreeViewModel>(new XDfreeViewFactory(this));
            ViewFactoryService.Register<FixedExpensesAndRevenuesViewModel>(new FixedExpensesAndRevenuesViewFactory(this));
            ViewFactoryService.Register<SpreadSheetViewModel>(new SpreadSheetFactory(this));
            ViewFactoryService.Register<ExpenseAndRevenueProcessingViewModel>(new ExpenseAndRevenueProcessingViewFactory(this));
            ViewFactoryService.Register<CrmSummaryViewModel>(new CrmSummaryViewFactory(this));
            ViewFactoryService.Register<DataBaseAccessViewModel>(new DataBaseAccessViewFactory(this));
            // These keys are closed generic types, so the type argument is part of the key passed
            // to Register. ViewModelBase<ReportBase> and ViewModelBase<ChartReport> are registered
            // separately, each with its own entity report factory.
            ViewFactoryService.Register<ViewModelBase<ReportBase>>(new EntityReportViewFactory(this));
            ViewFactoryService.Register<ViewModelBase<ChartReport>>(new EntityChartReportViewFactory(this));
            ViewFactoryService.Register<CovenantsAgreementGenericViewModel>(new CovenantsAgreementGenericViewFactory(this));

            ViewFactoryService.Register<CovenantsAgreementViewModel>(new CovenantsAgreementViewFactory(this));
            ViewFactoryService.Register<CovenantsAgreementDebitViewModel>(new CovenantsAgreementDebitViewFactory(this));
            ViewFactoryService.Register<SalesZoneViewModel>(new SalesZoneViewFactory(this));
            ViewFactoryService.Register<XConfigWarehousesViewModel>(new XConfigWarehousesViewFactory(this));
            ViewFactoryService.Register<CasinoViewModel>(new CasinoViewFactory(this));
            ViewFactoryService.Register<CalcViewModel>(new CalcViewFactory(this));
            ViewFactoryService.Register<EntityTypesViewModel>(new EntityTypesViewFactory(this));

            // The same generic view model is registered twice, closed over SalesDocument and over
            // PurchaseDocument. Each gets a DocsConverterViewFactory closed over the same document
            // type, so key and factory agree. Adding another document type needs its own pair of
            // lines like these.
            ViewFactoryService.Register<DocsConverterViewModel<SalesDocument>>(new DocsConverterViewFactory<SalesDocument>(this));
            ViewFactoryService.Register<DocsConverterViewModel<PurchaseDocument>>(new DocsConverterViewFactory<PurchaseDocument>(this));
            ViewFactoryService.Register<PrintLabelsViewModel>(new PrintLabelsViewFactory(this));
            ViewFactoryService.Register<ItemCostChangesViewModel>(new ItemCostChangesViewFactory(this));
            ViewFactoryService.Register<TreasuryConfigViewModel>(new TreasuryConfigViewFactory(this));
            ViewFactoryService.Register<ItemPricesSchedulingViewModel>(new ItemPricesSchedulingViewFactory(this));
            ViewFactoryService.Register<BankAccountViewModel>(new BankAccountViewFactory(this));
            ViewFactoryService.Register<BankReceiptViewModel>(new BankReceiptViewFactory(this));
            ViewFactoryService.Register<BankRemittanceViewModel>(new BankRemittanceViewFactory(this));
            ViewFactoryService.Register<EntityGroupsViewModel>(new EntityGroupsViewFactory(this));
            ViewFactoryService.Register<PointsViewModel>(new PointsViewFactory(this));
            ViewFactoryService.Register<PointsDiscountViewModel>(new PointsDiscountViewFactory(this));
            ViewFactoryService.Register<BudgetViewModel>(new BudgetViewFactory(this));
            ViewFactoryService.Register<CrmHistoryViewModel>(new CrmHistoryViewFactory(this));
            ViewFactoryService.Register<DigitalArchiveViewModel>(new DigitalArchiveViewFactory(this));
            ViewFactoryService.Register<ItemUnitsViewModel>(new ItemUnitsViewFactory(this));
            ViewFactoryService.Register<ItemEcoTaxViewModel>(new ItemEcoTaxViewFactory(this));
            ViewFactoryService.Register<ServiceOrderViewModel>(new ServiceOrderViewFactory(this));
            ViewFactoryService.Register<EquipmentTypeViewModel>(new EquipmentTypeViewFactory(this));
            ViewFactoryService.Register<EquipmentBrandViewModel>(new EquipmentBrandViewFactory(this));
            ViewFactoryService.Register<EquipmentModelViewModel>(new EquipmentModelViewFactory(this));
            ViewFactoryService.Register<ServiceOrderStateViewModel>(new ServiceOrderStateViewFactory(this));
            ViewFactoryService.Register<ServiceOrderPriorityViewModel>(new ServiceOrderPriorityViewFactory(this));
            ViewFactoryService.Register<ServiceOrderTasksViewModel>(new ServiceOrderTasksViewFactory(this));
            ViewFactoryService.Register<RMAViewModel>(new RMAViewFactory(this));
            ViewFactoryService.Register<EquipmentViewModel>(new EquipmentViewFactory(this));
            ViewFactoryService.Register<EntityContractViewModel>(new EntityContractViewFactory(this));
            ViewFactoryService.Register<EntityContractGroupViewModel>(new EntityContractGroupViewFactory(this));
            ViewFactoryService.Register<EntityContractTypeViewModel>(new EntityContractTypeViewFactory(this));
            ViewFactoryService.Register<ServiceOrderAssistanceTypeViewModel>(new ServiceOrderAssistanceTypeViewFactory(this));
            ViewFactoryService.Register<ChartTableReportViewModel>(new ChartTableReportViewFactory(this));
            ViewFactoryService.Register<ServiceOrderConfigurationViewModel>(new ServiceOrderConfigurationViewFactory(this));
            ViewFactoryService.Register<ManualCheckingAccountViewModel>(new ManualCheckingAccountViewFactory(this));
            ViewFactoryService.Register<QuameVelViewModel>(new QuameVelViewFactory(this));

            ViewFactoryService.Register<ItemTaxChangeViewModel>(new ItemTaxChangeViewFactory(this));
            ViewFactoryService.Register<ItemTaxChangeScheduleViewModel>(new ItemTaxChangeScheduleViewFactory(this));
            ViewFactoryService.Register<ConfigureScalesViewModel>(new ConfigureScalesViewFactory(this));
            ViewFactoryService.Register<OfflineConfigurationViewModel>(new OfflineConfigurationViewFactory(this));
            ViewFactoryService.Register<InterventionMainViewModel>(new InterventionMainViewFactory(this));
            ViewFactoryService.Register<SchedulerReportViewModel>(new SchedulerReportViewFactory(this));
            // DefaultGenericDashboardViewModel uses the dynamic dashboard viewer factory, while
            // GenericDashboardViewModel, two lines below, gets GenericDashboardViewFactory. The
            // two dashboard view models are separate keys.
            ViewFactoryService.Register<DefaultGenericDashboardViewModel>(new DynamicDashboardViewerViewFactory(this));
            ViewFactoryService.Register<DynamicDashboardConfigViewModel>(new DynamicDashboardConfigViewFactory(this));
            ViewFactoryService.Register<GenericDashboardViewModel>(new GenericDashboardViewFactory(this));
            ViewFactoryService.Register<ItemAttributeViewModel>(new ItemAttributeViewFactory(this));
            ViewFactoryService.Register<BatchTypeViewModel >(new BatchTypeViewFactory(this));
            ViewFactoryService.Register<SerialNumberTypeViewModel>(new SerialNumberTypeViewFactory(this));
            ViewFactoryService.Register<AdvancedDiscountViewModel>(new AdvancedDiscountViewFactory(this));
            ViewFactoryService.Register<ProductionOrderViewModel>(new ProductionOrderViewFactory(this));
            ViewFactoryService.Register<ItemPriceTableViewModel>(new ItemPriceTableViewFactory(this));
            ViewFactoryService.Register<GDPRManagerViewModel>(new GDPRManagerViewFactory(this));
            // InterventionViewModel is served by a factory named for a dialog,
            // InterventionDialogViewFactory, yet it is registered with the view factories, not
            // with GenericDialogFactoryService.
            ViewFactoryService.Register<InterventionViewModel>(new InterventionDialogViewFactory(this));
            ViewFactoryService.Register<CloudDashboardViewModel>(new CloudDashboardViewFactory(this));
            ViewFactoryService.Register<SmartConnectionsViewModel>(new SmartConnectionsViewFactory(this));
            ViewFactoryService.Register<ExcelDocumentGenerationViewModel>(new ExcelDocumentGenerationViewFactory(this) );
			ViewFactoryService.Register<B2BConsoleViewModel>(new B2BConsoleViewFactory(this));
			ViewFactoryService.Register<XDCloudConsoleViewModel>(new XDCloudConsoleViewFactory(this));
			ViewFactoryService.Register<EmailConfigurationViewModel>(new EmailConfigurationViewFactory( this ) );
            // XDTaskSchedulerViewModel is paired with TaskSchedulerWizardViewFactory through the
            // view registry, not through WizardFactoryService. It is therefore looked up by type
            // rather than by a manager-name string.
            ViewFactoryService.Register<XDTaskSchedulerViewModel>(new TaskSchedulerWizardViewFactory(this));
            ViewFactoryService.Register<IAQueryGeneratorViewModel>(new IAQueryGeneratorViewFactory(this));
            // The partial name Core.ViewModel resolves inside the enclosing RalnoRa.GC namespace,
            // so the key is RalnoRa.GC.Core.ViewModel.PasswordSelectionViewModel. Several imported
            // namespaces end in ViewModel, and the prefix fixes which one is meant.
            ViewFactoryService.Register<Core.ViewModel.PasswordSelectionViewModel>(new PasswordSelectionViewFactory(this));
            // DocumentImporterIAViewModel opens through QRCodeViewFactory. The factory name gives
            // no hint of the view model it serves, so trace this pairing by the view-model type.
            ViewFactoryService.Register<DocumentImporterIAViewModel>(new QRCodeViewFactory(this));
            ViewFactoryService.Register<IADocumentImporterAccountRecoveryViewModel>(new IADocumentImporterAccountRecoveryViewFactory(this));
            ViewFactoryService.Register<SecondScreenConfigViewModel>(new SecondScreenConfigurationViewFactory(this));
            // SecondScreenConfigViewModel and SecondScreenViewModel are different keys. The first
            // gets the configuration factory and the second gets the point-of-sale second-screen
            // factory.
            ViewFactoryService.Register<SecondScreenViewModel>(new PointOfSaleSecondScreenViewFactory(this));
            

            // Search result cards are keyed by the result's data type, such as Entity or ItemBE,
            // and their factories take no window. This block writes RalnoRa.Framework.Services in
            // full, although the static import of that type at the top also reaches its members by
            // short name.
            RalnoRa.Framework.Services.SearchItemCardFactoryService.Register<Entity>(new EntitySearchCardFactory());
            RalnoRa.Framework.Services.SearchItemCardFactoryService.Register<EntityContactsBE>(new EntityContactSearchCardFactory());
            RalnoRa.Framework.Services.SearchItemCardFactoryService.Register<EntityAddress>(new EntityAddressSearchCardFactory());
            RalnoRa.Framework.Services.SearchItemCardFactoryService.Register<ItemBE>(new ItemBESearchCardFactory());
            RalnoRa.Framework.Services.SearchItemCardFactoryService.Register<ItemGroupBE>(new ItemGroupBESearchCardFactory());
            RalnoRa.Framework.Services.SearchItemCardFactoryService.Register<UserBE>(new UserBESearchCardFactory());
            // The fully qualified RalnoRa.Utils.Printing.Layout makes the printing layout class
            // the key. The file also imports System.Windows.Forms.Layout and
            // DevExpress.Xpf.LayoutControl, so the full name leaves no doubt which Layout is
            // meant.
            RalnoRa.Framework.Services.SearchItemCardFactoryService.Register<RalnoRa.Utils.Printing.Layout>(new LayoutSearchCardFactory());
            RalnoRa.Framework.Services.SearchItemCardFactoryService.Register<DigitalArchive>(new DigitalArchiveSearchCardFactory());
            
            // Notification cards use a separate registry keyed by notification type.
            // TextNotification is the only notification type registered in this method.
            RalnoRa.Framework.Services.NotificationCardFactoryService.Register<TextNotification>(new TextNotificationCardFactory());

        }
    }
}
