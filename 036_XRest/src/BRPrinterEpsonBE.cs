/*
 * Result record for one Epson printer command holding command name, printer state, fiscal state,
 * error text and return text, all set to empty strings so none starts null.
 */
using System;
using System.IO.Ports;
using Gtk;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace XRest
{
    public class BRPrinterEpsonBE
    {
        public BRPrinterEpsonBE()
        {
            CommandName = string.Empty;
            PrinterState = string.Empty;
            FiscalState = string.Empty;
            ErrorMessage = string.Empty;
            CommandReturn = string.Empty;
        }

        public String CommandName { get; set; }
        public String PrinterState { get; set; }
        public String FiscalState { get; set; }
        public String ErrorMessage { get; set; }
        public string CommandReturn { get; set; }
    }
}
