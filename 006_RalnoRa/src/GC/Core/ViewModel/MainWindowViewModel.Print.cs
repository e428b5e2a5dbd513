using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using RalnoRa.Utils.Printing;

namespace RalnoRa.GC.Core.ViewModel
{
    public partial class MainWindowViewModel
    {
        /// <summary>Asks for the print options of an object of the type (its layouts, the printers).</summary>
        public static PrintLayoutOptsRequestEventArgs OnPrintLayoutOptsRequest(Type modelType, object document, object sender = null, int instances = 0, PrintLayoutControls controls = null)
        {
            var args = new PrintLayoutOptsRequestEventArgs(modelType == null ? string.Empty : Utils.Extensions.GetLayoutPath(modelType));
            args.ModelType = modelType;
            args.Document = document;
            if (instances == 0 && document is Document doc && doc.TypeEntity != null)
                instances = doc.TypeEntity.Instances;
            return OnPrintLayoutOptsRequest(modelType, sender, instances, controls, args);
        }

        /// <summary>Asks for the print options of the document type's print configurations, one job each.</summary>
        public static PrintLayoutOptsRequestEventArgs OnPrintLayoutOptsRequest(Type modelType, object sender, List<DocPrintConfig> printConfigs, PrintLayoutControls controls)
        {
            var args = new PrintLayoutOptsRequestEventArgs(modelType == null ? string.Empty : Utils.Extensions.GetLayoutPath(modelType));
            var layouts = new LayoutProvider();
            args.ModelType = modelType;
            args.DocPrintConfigs = printConfigs;
            args.PrintLayoutOpts = printConfigs.Select(x => new PrintLayoutOpt(x, layouts.Get(x.LayoutId), layouts.Get(x.LayoutHTMLId))).ToList();
            return OnPrintLayoutOptsRequest(modelType, sender, 0, controls, args);
        }

        /// <summary>Asks for the print options among the layouts given.</summary>
        public static PrintLayoutOptsRequestEventArgs OnPrintLayoutOptsRequest(List<Layout> layouts, object sender)
        {
            return OnPrintLayoutOptsRequest(null, sender, 1, null, new PrintLayoutOptsRequestEventArgs(new ObservableCollection<Layout>(layouts)));
        }

        /// <summary>Asks for the print options of a request already made up.</summary>
        public static PrintLayoutOptsRequestEventArgs OnPrintLayoutOptsRequest(object sender, PrintLayoutOptsRequestEventArgs args)
        {
            return OnPrintLayoutOptsRequest(args.ModelType, sender, args.Instances, args.Controls, args);
        }

        /// <summary>
        /// Fills what the request offers and is not filled yet (the layouts of its path, the
        /// default layout, the printers, the coupon printers of this terminal) and asks.
        /// </summary>
        public static PrintLayoutOptsRequestEventArgs OnPrintLayoutOptsRequest(Type modelType, object sender, int instances, PrintLayoutControls controls, PrintLayoutOptsRequestEventArgs args)
        {
            args.ModelType = args.ModelType ?? modelType;
            args.ViewModel = args.ViewModel ?? sender;
            if (instances > 0)
                args.Instances = instances;
            if (controls != null)
                args.Controls = controls;
            if (args.LayoutsList == null)
            {
                List<Layout> layouts = string.IsNullOrEmpty(args.LayoutPath) ? new List<Layout>() : new LayoutProvider().GetLayoutsForPath(args.LayoutPath);
                args.LayoutsList = new ObservableCollection<Layout>(layouts.Where(x => x.LayoutType == LayoutTypes.ListAndLabel && !x.Inactive));
                args.HtmlLayoutsList = new ObservableCollection<Layout>(layouts.Where(x => x.LayoutType == LayoutTypes.Html && !x.Inactive));
            }
            if (args.DefaultLayout == null)
                args.DefaultLayout = args.LayoutsList.FirstOrDefault(x => x.IsDefault) ?? args.LayoutsList.FirstOrDefault();
            if (args.PrintersList == null)
                args.PrintersList = new ObservableCollection<string>(System.Drawing.Printing.PrinterSettings.InstalledPrinters.Cast<string>());
            if (args.CupponPrintersList == null)
                args.CupponPrintersList = new ObservableCollection<string>(new DokPrinterProvider().GetAllPrinters()
                    .Where(x => x.TerminalId == IniFile.Terminal || x.TerminalId == 0).Select(x => x.Id.ToString()));
            PrintLayoutOptsRequest?.Invoke(sender, args);
            return args;
        }
    }
}
