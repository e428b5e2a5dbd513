using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.PosDevices;
using RalnoRa.PosDevices.MobilePrinter;
using RalnoRa.Utils;
using RalnoRa.Utils.Printing;

namespace RalnoRa.CupponPrinting
{
    /// <summary>
    /// Prints a coupon layout (a .dok text, such as a card terminal receipt) on one printer through
    /// the core's printer layer. Besides the printer's own variables (PRINTERTYPE) the layout reads
    /// [$PRINTERDRIVER], [$PRINTERDRIVERID] and [$VALUE], the text given to Print. As for the
    /// documents, a printer of this terminal, or of no terminal, prints at once unless the print
    /// spooler is on; otherwise the job is queued (PrinterOrder, PrinterQueue) for the terminal
    /// that prints it.
    /// </summary>
    public class CupponPrinter
    {
        private readonly int _printerId;
        private readonly int _terminalId;
        private readonly string _driver;
        private readonly int _driverId;
        private readonly string _port;
        private readonly string _description;
        private readonly int _copies = 1;
        private readonly object _data;
        private readonly List<PrinterVars> _extraVars = new List<PrinterVars>();

        public CupponPrinter(DokPrinter printer)
        {
            _printerId = printer.Id;
            _terminalId = printer.TerminalId;
            _driver = PrinterFixedBO.GetInstance().GetPrinterDriverString(printer.DriverId);
            _driverId = printer.DriverId;
            _port = printer.Port;
            _description = printer.Description;
        }

        public CupponPrinter(XConfigDocumentsPrintersBE printer)
        {
            _printerId = printer.PrinterId;
            _terminalId = printer.TerminalId;
            _driver = printer.PrinterDriver;
            _driverId = printer.PrinterDriverId;
            _port = printer.PrinterPort;
            _description = printer.FunctionName;
        }

        /// <summary>
        /// The printer named in a back-office print setting (an OS printer), on this terminal.
        /// </summary>
        public CupponPrinter(PrintingSetting settings)
        {
            _terminalId = IniFile.Terminal;
            _port = settings.PrinterName;
            _description = settings.PrinterName;
            _copies = Math.Max(1, settings.CopyNumber);
        }

        /// <summary>
        /// A layout filled with this object's data, for export to a file.
        /// </summary>
        public CupponPrinter(object data)
        {
            _data = data;
        }

        /// <summary>
        /// Values handed to the layout besides its data, read as [$Caption].
        /// </summary>
        public void Add(List<ReportPrintParameter> parameters)
        {
            if (parameters == null)
                return;
            foreach (ReportPrintParameter parameter in parameters)
            {
                if (parameter.Value != null && !IsSimple(parameter.Value.GetType()))
                    _extraVars.AddRange(ObjectVars(parameter.Caption, parameter.Value));
                else
                    _extraVars.Add(new PrinterVars(parameter.Caption, Convert.ToString(parameter.Value)));
            }
        }

        /// <summary>
        /// Prints the layout filled with the object's data: its fields are the variables
        /// [$Type.Field] and its lists the data tables of the layout's DBVAL blocks, in order.
        /// </summary>
        public void Print(string template, object data)
        {
            for (int copy = 0; copy < _copies; copy++)
            {
                Print(template, new MessageLine(), data);
            }
        }

        /// <summary>
        /// Writes the layout filled with the data given at construction to a PDF file.
        /// </summary>
        public bool ExportPdf(string template, string fileName)
        {
            string file = fileName.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase) ? fileName : fileName + ".pdf";
            using (var printer = new PdfImagePrinter(new PrinterOrderBE { Copies = 1 }, file))
            {
                printer.PrintingVars.AddRange(_extraVars);
                AddData(printer, _data);
                printer.Print(template);
            }
            return File.Exists(file);
        }

        public void Print(string template, MessageLine values)
        {
            Print(template, values, null);
        }

        private void Print(string template, MessageLine values, object data)
        {
            bool printNow = (_terminalId == IniFile.Terminal || _terminalId == 0) && !IniFile.PrintSpooler;
            var order = new PrinterOrderBE { PrinterId = _printerId, TerminalId = _terminalId, Copies = 1 };
            var orders = new PrinterOrderBO();
            if (!printNow)
            {
                orders.DbInsert(orders.GetNewId(order));
            }

            using (var printer = new OSPrinter(order, _port))
            {
                printer.PrintToPrinter = printNow;
                printer.PrintToDb = !printNow;
                printer.PrintingVars.Add(new PrinterVars("PRINTERDRIVER", _driver));
                printer.PrintingVars.Add(new PrinterVars("PRINTERDRIVERID", _driverId.ToString()));
                printer.PrintingVars.Add(new PrinterVars("VALUE", values.Value));
                printer.PrintingVars.AddRange(_extraVars);
                AddData(printer, data);
                printer.Print(template);
            }

            // The queued job is handed to the terminal that prints it.
            if (!printNow)
            {
                order.ToPrint = true;
                orders.DbUpdate(order);
            }
        }

        /// <summary>
        /// Prints the printer's name and port.
        /// </summary>
        public void TestPrint()
        {
            Print("[$VALUE]", new MessageLine { Value = _description + " (" + _port + ")" });
        }
    
        private static void AddData(PrinterBase printer, object data)
        {
            if (data == null)
                return;
            printer.PrintingVars.AddRange(ObjectVars(data.GetType().Name, data));
            foreach (PropertyInfo property in Readable(data.GetType()))
            {
                if (Read(property, data) is IEnumerable list && !(list is string) && !IsSimple(property.PropertyType))
                    printer.AddDataTable(ToTable(property.Name, list));
            }
        }

        private static List<PrinterVars> ObjectVars(string prefix, object data)
        {
            var vars = new List<PrinterVars>();
            foreach (PropertyInfo property in Readable(data.GetType()).Where(p => IsSimple(p.PropertyType)))
                vars.Add(new PrinterVars(prefix + "." + property.Name, Convert.ToString(Read(property, data))));
            return vars;
        }

        private static DataTable ToTable(string name, IEnumerable list)
        {
            var table = new DataTable(name);
            foreach (object item in list)
            {
                if (item == null)
                    continue;
                List<PropertyInfo> fields = Readable(item.GetType()).Where(p => IsSimple(p.PropertyType)).ToList();
                foreach (PropertyInfo field in fields.Where(f => !table.Columns.Contains(f.Name)))
                    table.Columns.Add(field.Name, typeof(string));
                DataRow row = table.NewRow();
                foreach (PropertyInfo field in fields)
                    row[field.Name] = Convert.ToString(Read(field, item));
                table.Rows.Add(row);
            }
            return table;
        }

        private static IEnumerable<PropertyInfo> Readable(Type type)
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.GetIndexParameters().Length == 0);
        }

        private static object Read(PropertyInfo property, object source)
        {
            try
            {
                return property.GetValue(source, null);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static bool IsSimple(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(Guid);
        }

        /// <summary>
        /// Renders the layout as the receipt image of the mobile printers and writes it as a PDF page.
        /// </summary>
        private class PdfImagePrinter : ImageOSPrinterMobile
        {
            private readonly string _file;

            public PdfImagePrinter(PrinterOrderBE order, string file) : base(order, string.Empty)
            {
                _file = file;
                _bitmapWidth = 600;
            }

            protected override void SaveOrSendImage()
            {
                using (var png = new MemoryStream())
                {
                    _bitmap.Save(png, ImageFormat.Png);
                    iTextSharp.text.Image image = iTextSharp.text.Image.GetInstance(png.ToArray());
                    image.ScaleToFit(_bitmap.Width * 72f / 203f, _bitmap.Height * 72f / 203f);
                    var document = new iTextSharp.text.Document(new iTextSharp.text.Rectangle(image.ScaledWidth + 36, image.ScaledHeight + 36), 18, 18, 18, 18);
                    using (var stream = new FileStream(_file, FileMode.Create, FileAccess.Write))
                    {
                        iTextSharp.text.pdf.PdfWriter.GetInstance(document, stream);
                        document.Open();
                        document.Add(image);
                        document.Close();
                    }
                }
            }
        }
    }
}
