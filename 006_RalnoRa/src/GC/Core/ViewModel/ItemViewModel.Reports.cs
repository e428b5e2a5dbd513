using HtmlAgilityPack;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Reports.Model;
using RalnoRa.GC.Reports.Reports;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The item's reports: the ribbon's report buttons and the traceability reports. They wait
    /// with the report classes of the back office's report menu.
    /// </summary>
    public partial class ItemViewModel
    {
        partial void CreateReportsMenu()
        {
            var reports = new List<MenuButton>();

            //Create tab with All Item related reports
            MenuButton btnItemIssuedReport = CreateMenuButton(
                "IssuedSalesDetails",
                Language.Translate(30045),
                new CommandParameter(typeof(DetailSalesReport)) { ExtraData = EDocumentType.NotDefined },
                 "16x16/report_open.png", "32x32/report_open.png", ShowReportView);
            reports.Add(btnItemIssuedReport);

            MenuButton btnItemMovementReport = CreateMenuButton(
                nameof(ItemMovementReport),
                Language.Translate(32183),
                new CommandParameter(typeof(ItemMovementReport)),
                 "16x16/report_open.png", "32x32/report_open.png", ShowReportView);
            reports.Add(btnItemMovementReport);
            // The stock map report is offered only when the GC_Retail module is licensed. Its
            // ExtraData is a factory, so the report is built when it is opened.
            if (SolroMex.IsModuleActive(License.LicenseModules.GC_Retail))
            {
                MenuButton btnItemIssuedStockMapReportNew = CreateMenuButton(
                nameof(ItemIssueStockMapReportNew),
                Language.Translate(46622),
                new CommandParameter(typeof(ItemIssueStockMapReportNew)) { ExtraData = new Func<ReportBase>(NewItemIssueStockMapReport) },
                 "16x16/report_open.png", "32x32/report_open.png", ShowReportView);
                reports.Add(btnItemIssuedStockMapReportNew);
            }
            AddToReportsMenu(reports, true);
        }

        private ReportBase NewItemIssueStockMapReport()
        {
            return MainWindowViewModel.NewItemIssueStockMapReport();
        }

        public void ShowItemTraceability()
        {
            // Traceability reports need a saved item, so nothing is shown for a new one.
            if (!_isnew)
            {
                var cp = new CommandParameter(typeof(ItemTraceabilityReport));

                ShowReportView(cp);
            }
        }

        public void ShowItemSerialNumberTraceability()
        {
            if (!_isnew)
            {
                var cp = new CommandParameter(typeof(ItemSerialNumberTraceabilityReport));

                ShowReportView(cp);
            }
        }

    }
}
