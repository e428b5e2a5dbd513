/*
 * Chooses the mobile printer class for the configured printing module. Formatted,
 * UnformattedPrinting and ImagePrinting each get their own printer, built from the same order and
 * port name. Any other value throws NotImplementedException.
 */
namespace RalnoRa.PosDevices.MobilePrinter
{
    using System;
    using RalnoRa.Entities;
    using RalnoRa.Entities.DeviceAuth;

    public class MobilePrinterFactory
    {
        public static OSPrinterMobile Create(MobilePrintingModule mobilePrintingModule, PrinterOrderBE printerOrder, string printerPortName)
        {
            switch (mobilePrintingModule)
            {
                case MobilePrintingModule.Formatted:
                    return new OSPrinterMobile(printerOrder, printerPortName);
                case MobilePrintingModule.UnformattedPrinting:
                    return new UnformattedOSPrinterMobile(printerOrder, printerPortName);
                case MobilePrintingModule.ImagePrinting:
                    return new ImageOSPrinterMobile(printerOrder, printerPortName);
                default:
                    throw new NotImplementedException();
            }
        }
    }
}
