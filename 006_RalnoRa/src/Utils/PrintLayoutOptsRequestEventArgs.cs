using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Utils.Printing;

namespace RalnoRa.Utils
{
    /// <summary>
    /// Asks the screen for the print options of a document or listing: it offers the layouts of the
    /// path (or the list given), the printers and the defaults, and answers with the options chosen
    /// (PrintLayoutOpts, one per print) and Handled.
    /// </summary>
    public class PrintLayoutOptsRequestEventArgs : EventArgs
    {
        public PrintLayoutOptsRequestEventArgs(string layoutPath)
        {
            LayoutPath = layoutPath;
        }

        public PrintLayoutOptsRequestEventArgs(ObservableCollection<Layout> layouts)
        {
            LayoutsList = layouts;
        }

        public string LayoutPath { get; set; }
        public Type ModelType { get; set; }

        /// <summary>The document or object printed.</summary>
        public object Document { get; set; }

        public object ViewModel { get; set; }
        public ObservableCollection<Layout> LayoutsList { get; set; }
        public ObservableCollection<Layout> HtmlLayoutsList { get; set; }
        public ObservableCollection<string> PrintersList { get; set; }
        public ObservableCollection<string> CupponPrintersList { get; set; }

        /// <summary>The print configurations of the document type, one option each.</summary>
        public List<DocPrintConfig> DocPrintConfigs { get; set; }

        public Layout DefaultLayout { get; set; }
        public Layout DefaultHtmlLayout { get; set; }
        public string DefaultPrinter { get; set; }
        public int Instances { get; set; } = 1;
        public bool PrintToPrinter { get; set; } = true;
        public bool SendToMail { get; set; }
        public bool PrintToPdf { get; set; }
        public PrintLayoutControls Controls { get; set; }

        /// <summary>The options chosen, one per print.</summary>
        public List<PrintLayoutOpt> PrintLayoutOpts { get; set; } = new List<PrintLayoutOpt>();

        public bool Handled { get; set; }

        /// <summary>
        /// One print job with the path's default layout (the active layout marked default, else
        /// the first active one, else DefaultLayout) and these args' printer and destinations.
        /// </summary>
        public PrintLayoutOpt GetDefaultPrintLayoutOpt()
        {
            List<Layout> layouts = string.IsNullOrEmpty(LayoutPath) ? null : new GC.Core.Presenter.LayoutPresenter().GetAll(LayoutPath);
            Layout layout = layouts?.FirstOrDefault(x => x.IsDefault && !x.Inactive) ?? layouts?.FirstOrDefault(x => !x.Inactive) ?? DefaultLayout;
            return new PrintLayoutOpt(Instances, layout, DefaultPrinter, PrintToPrinter, SendToMail, PrintToPdf, DefaultHtmlLayout);
        }
    }

    /// <summary>What the print options screen shows and lets change.</summary>
    public class PrintLayoutControls
    {
        public bool ShowJobHeader { get; set; }
        public bool EnableAddButton { get; set; } = true;
        public bool EnableCloseItemButton { get; set; } = true;
        public bool HideAddButton { get; set; }
        public bool HideCloseItemButton { get; set; }
        public bool HidePdfCheck { get; set; }
        public bool HidePrintCheck { get; set; }
        public bool HideSendEmailCheck { get; set; }
        public bool IsFiscalPrintForm { get; set; }
        public List<PrintLayoutOptFlag> AdicionalFlags { get; set; }
    }

    /// <summary>Asks the screen to act for a view model (open a dialog, confirm); Handled tells it did.</summary>
    public class RequestEventArgsViewModel : EventArgs
    {
        public RequestEventArgsViewModel()
        {
        }

        public RequestEventArgsViewModel(object viewModel)
        {
            ViewModel = viewModel;
        }

        public object ViewModel { get; set; }

        /// <summary>What is asked (the ribbon command's action, e.g. "Support").</summary>
        public string Action { get; set; }

        public bool Handled { get; set; }
    }
}
