using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RalnoRa.Entities;

namespace RalnoRa.Utils.Printing
{
    /// <summary>
    /// The options of one print of a document: the layout, the printer, the instances (original,
    /// duplicate...) and whether it is printed, e-mailed (with its e-mail layout) or kept as PDF.
    /// The print options screen fills the lists it offers (layouts, printers).
    /// </summary>
    public class PrintLayoutOpt
    {
        /// <summary>Whom a document sent by e-mail goes to.</summary>
        public enum EmailSendContactsOption
        {
            RepCustomer = 1,
            CustomerContact = 2,
            CustomerContact2 = 4
        }

        public PrintLayoutOpt(int instances, Layout layout = null, string printer = null, bool printToPrinter = true, bool sendToMail = false, bool printToPdf = false, Layout htmlLayout = null, bool savePrinterSettingChanges = true)
        {
            Instances = instances;
            Layout = layout;
            Printer = printer;
            PrintToPrinter = printToPrinter;
            SendToMail = sendToMail;
            PrintToPdf = printToPdf;
            HtmlLayout = htmlLayout;
            SavePrinterSettingChanges = savePrinterSettingChanges;
            ChekedInstances = new ObservableCollection<CheckHelper>(Enumerable.Range(1, Math.Max(0, instances)).Select(i => new CheckHelper { IsChecked = true, Description = i.ToString() }));
        }

        /// <summary>The options of a document type's print configuration.</summary>
        public PrintLayoutOpt(DocPrintConfig config, Layout layout, Layout htmlLayout)
            : this(config.NumCopies, layout, config.Printer, config.PrintToPrinter, config.SendEmail, config.ExportPDF, htmlLayout)
        {
            if (config.ChekedInstances != null && config.ChekedInstances.Count > 0)
                ChekedInstances = new ObservableCollection<CheckHelper>(config.ChekedInstances.Select(x => new CheckHelper { IsChecked = x.IsChecked, Description = x.Description }));
        }

        public Guid Guid { get; set; } = Guid.NewGuid();
        public int Instances { get; set; }
        public Layout Layout { get; set; }
        public Layout HtmlLayout { get; set; }
        public string Printer { get; set; }
        public bool PrintToPrinter { get; set; }
        public bool SendToMail { get; set; }
        public bool PrintToPdf { get; set; }
        public bool SavePrinterSettingChanges { get; set; }
        public int LabelOffset { get; set; }

        /// <summary>Added to the PDF file name when one print makes several files.</summary>
        public string LayoutNameSuffix { get; set; }

        /// <summary>The instances can be chosen one by one.</summary>
        public bool AllowInstances { get; set; } = true;

        public ObservableCollection<CheckHelper> ChekedInstances { get; set; }

        /// <summary>The numbers of the instances chosen (1 the original, 2 the duplicate...).</summary>
        public List<int> ChekedInstancesList => ChekedInstances == null ? new List<int>() :
            ChekedInstances.Select((x, i) => new { x.IsChecked, Number = i + 1 }).Where(x => x.IsChecked).Select(x => x.Number).ToList();

        /// <summary>The job's title and the object it prints, as the print options screen shows them.</summary>
        public string JobHeader { get; set; }
        public object JobData { get; set; }

        public ObservableCollection<Layout> LayoutsList { get; set; }
        public ObservableCollection<Layout> HtmlLayoutsList { get; set; }
        public ObservableCollection<string> PrintersList { get; set; }
        public ObservableCollection<string> CupponPrintersList { get; set; }

        /// <summary>The printers offered for the chosen layout: the coupon printers for a text (.dok) layout.</summary>
        public ObservableCollection<string> PrintersToShow => Layout != null && Layout.ContentType == LayoutProjectType.Document ? CupponPrintersList : PrintersList;

        /// <summary>Options of this print besides the standard ones (e.g. attach the CIUS-PT file).</summary>
        public ObservableCollection<PrintLayoutOptFlag> AdicionalFlags { get; set; }

        /// <summary>
        /// The print engine settings of these options in the given mode (to the file layoutName
        /// when exporting).
        /// </summary>
        public PrintingSetting ToSettings(PrintingMode mode, string layoutName = null)
        {
            return new PrintingSetting
            {
                PrintMode = mode,
                LayoutName = layoutName,
                PrinterName = Printer,
                CopyNumber = Math.Max(1, Instances),
                ChekedInstancesList = ChekedInstancesList,
                LabelOffset = LabelOffset
            };
        }

        /// <summary>
        /// The print engine settings of these options: printed to Printer with the chosen
        /// instances, or exported (PDF) when only the PDF is asked for. pdf, printer and email say
        /// which outputs the caller allows.
        /// </summary>
        public PrintingSetting ToSettings(bool pdf, bool printer, bool email)
        {
            bool toPrinter = printer && PrintToPrinter;
            bool toFile = (pdf && PrintToPdf) || (email && SendToMail);
            return new PrintingSetting
            {
                PrintMode = !toPrinter && toFile ? PrintingMode.Export : PrintingMode.Print,
                PrinterName = Printer,
                CopyNumber = Math.Max(1, Instances),
                ChekedInstancesList = ChekedInstancesList,
                LabelOffset = LabelOffset,
                AllowPrint = printer,
                AllowExport = pdf || email
            };
        }
    }

    /// <summary>A yes/no option of a print, by its id.</summary>
    public class PrintLayoutOptFlag
    {
        public int OptionId { get; set; }
        public string Description { get; set; }
        public bool Value { get; set; }

        public PrintLayoutOptFlag Clone()
        {
            return (PrintLayoutOptFlag)MemberwiseClone();
        }
    }
}
