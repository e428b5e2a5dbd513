using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.GC.Reports.Data;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The groups of the ribbon that follow the database: the documents groups of the sales,
    /// purchases and stock tabs and the dynamic reports the user may see.
    /// The documents groups of the sales, purchases and stock tabs: with the user's
    /// ShowDocumentsByNature a button per nature of the kind of documents (the documents screen
    /// opens on it), else one button opening the screen of the kind. A rebuild refills the same
    /// group, the one its tab holds.
    /// </summary>
    public partial class MainWindowViewModel
    {
        private void BuildSalesDocumentsMenu()
        {
            _saleDocumentsGroup = FillDocumentsGroup(_saleDocumentsGroup, "SalesDocuments", EDocumentType.Sales, ShowSalesDocument);
        }

        private void BuildPurchaseDocumentsMenu()
        {
            _purchaseDocumentsGroup = FillDocumentsGroup(_purchaseDocumentsGroup, "PurchaseDocuments", EDocumentType.Purchase, ShowPurchaseDocument);
        }

        private void BuildStockDocumentsMenu()
        {
            _stockDocumentsGroup = FillDocumentsGroup(_stockDocumentsGroup, "StockDocuments", EDocumentType.Stock, ShowStockDocument);
        }

        /// <summary>The documents groups again (the natures or the preference changed), shown again on the ribbon.</summary>
        public void RefreshDocumentsMenu()
        {
            if (_saleDocumentsGroup != null)
            {
                BuildSalesDocumentsMenu();
                OnMenuChanged(this, _saleDocumentsGroup.Key, _saleDocumentsGroup);
            }
            if (_purchaseDocumentsGroup != null)
            {
                BuildPurchaseDocumentsMenu();
                OnMenuChanged(this, _purchaseDocumentsGroup.Key, _purchaseDocumentsGroup);
            }
            if (_stockDocumentsGroup != null)
            {
                BuildStockDocumentsMenu();
                OnMenuChanged(this, _stockDocumentsGroup.Key, _stockDocumentsGroup);
            }
        }

        private MenuGroup FillDocumentsGroup(MenuGroup group, string key, EDocumentType documentType, System.Action<CommandParameter> show)
        {
            DocumentType type = GlobalVars.GlobalListDocumentTypes2?.FirstOrDefault(x => x.Id == documentType);
            if (group == null)
                group = new MenuGroup(key, type?.Description ?? key);
            group.Items.Clear();
            if (ShowDocumentsByNature && type != null && type.DocumentNatures != null)
            {
                foreach (DocumentNature nature in type.DocumentNatures)
                    group.Items.Add(CreateMenuButton(key + "_" + nature.KeyId, nature.Description, nature.KeyId, "16x16/" + nature.KeyId + ".png", "32x32/" + nature.KeyId + ".png", show));
            }
            else
            {
                group.Items.Add(CreateMenuButton(key, type?.Description ?? key, "", "16x16/invoice.png", "32x32/invoice.png", show));
            }
            return group;
        }

        /// <summary>The sales documents screen (action: the nature), through the view helper's checks and cache.</summary>
        private void ShowSalesDocument(CommandParameter param)
        {
            _viewHelper.ShowSaleDocumentView(param.Action);
        }

        private void ShowPurchaseDocument(CommandParameter param)
        {
            ShowNewView(string.IsNullOrEmpty(param.Action) ? new SalesDocumentViewModel(EDocumentType.Purchase) : new SalesDocumentViewModel(EDocumentType.Purchase, param.Action));
        }

        private void ShowStockDocument(CommandParameter param)
        {
            ShowNewView(string.IsNullOrEmpty(param.Action) ? new SalesDocumentViewModel(EDocumentType.Stock) : new SalesDocumentViewModel(EDocumentType.Stock, param.Action));
        }

        /// <summary>
        /// The dynamic reports the user may see (everyone's, their own, their group's), each a button
        /// opening it on the report screen; from the sixth on they go in a split button.
        /// </summary>
        public void BuildDynamicReportsMenus()
        {
            if (_dynamicReportsGroup == null)
                _dynamicReportsGroup = new MenuGroup("DynamicReportsGroup", Localization.Language.Translate(33126));
            ClearGroup(_dynamicReportsGroup);
            var reports = new DynamicReportProvider<DynamicReportData>().GetAll((int)GCReportType.DynamicReport, SystemSettings.CurrentUser.Id, SystemSettings.CurrentUser.GroupId);
            var buttons = reports.Select(x => CreateMenuButton("dynamicReport_" + x.Guid, x.Name, new CommandParameter(x.Guid) { ExtraData = x }, "16x16/report_open.png", "32x32/report_open.png", ShowDynamicReportView)).ToList();
            foreach (MenuButton button in buttons.Take(5))
                _dynamicReportsGroup.Items.Add(button);
            if (buttons.Count == 6)
                _dynamicReportsGroup.Items.Add(buttons[5]);
            else if (buttons.Count > 6)
            {
                SplitMenuButton more = CreateSplitMenuButton("dynamicReportsButton", Localization.Language.Translate(33127), "16x16/report.png", "32x32/report.png");
                more.Items.AddRange(buttons.Skip(5));
                _dynamicReportsGroup.Items.Add(more);
            }
        }

        /// <summary>The user changed: the group gets the dynamic reports of the new user.</summary>
        public void RefreshDynamicReportsMenu()
        {
            BuildDynamicReportsMenus();
        }

        /// <summary>Empties a group and unregisters the commands of its buttons (those in split buttons too).</summary>
        private static void ClearGroup(MenuGroup group)
        {
            if (group == null)
                return;
            foreach (MenuButton button in group.Items.OfType<MenuButton>().SelectMany(x => x is SplitMenuButton split ? split.Items.OfType<MenuButton>().Concat(new[] { x }) : new[] { x }))
                button.UnregisterCommand();
            group.Items.Clear();
        }

        /// <summary>Opens the dynamic report (action: its guid) on the report screen.</summary>
        private void ShowDynamicReportView(CommandParameter param)
        {
            if (string.IsNullOrEmpty(param.Action))
            {
                MessageDispatcher.Show(Localization.Language.Translate(33128));
                return;
            }
            ShowNewView(new ReportViewModel(param.Action));
        }

        /// <summary>
        /// The POS (XD Retail) reports are named by the button's action: the report class of that name
        /// among the program's reports opens on the report screen.
        /// </summary>
        private void ShowXDRetailReportView(CommandParameter param)
        {
            Type report = RalnoRa.GC.Reports.Utils.ReportManager.FindAllReports().FirstOrDefault(x => x.Name == param.Action);
            if (report == null)
            {
                MessageDispatcher.Show(Localization.Language.Translate(32287));
                return;
            }
            ShowReportView(new CommandParameter(report) { CommandId = param.CommandId });
        }

        /// <summary>The stock map of item issues, made when its button is used (the ribbon and the item screen).</summary>
        public static ReportBase NewItemIssueStockMapReport()
        {
            return new RalnoRa.GC.Reports.Reports.ItemIssueStockMapReportNew();
        }

        /// <summary>The items whose tax changed, made when its button is used.</summary>
        public static ReportBase NewItemTaxChangedReport()
        {
            return new RalnoRa.GC.Reports.Reports.ItemsWithChangedTaxReport();
        }
    }
}
