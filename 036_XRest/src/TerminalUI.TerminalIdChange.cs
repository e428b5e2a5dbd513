/*
 * Reloads the terminal form whenever the terminal Id value changes: it looks up the terminal, or
 * builds a blank one, and then refreshes the information, printer and device sections, XPrinters,
 * and the cash and Tpa machine sections. Any exception during the refresh is logged and shown in
 * an error dialog instead of escaping the Gtk event handler.
 */
using System;
using System.IO.Ports;
using RalnoRa.Entities;
using RalnoRa.Data;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using Gtk;

namespace XRest
{
    public partial class TerminalUI:  Gtk.Window 
    {
        protected void OnTxtTerminalIdValueChanged(object sender, EventArgs e)
        {
            try 
            {
                // A terminal not stored (the provider answers null) and any exception from the
                // lookup fall back to a blank terminal with the requested Id.
                try 
                {
                    _terminal = _terminalProvider.Get(Convert.ToInt32(txtTerminalId.Value)) ?? throw new System.Collections.Generic.KeyNotFoundException();
                } 
                catch 
                {
                    _terminal = new TerminalBE();
                    _terminal.Id = txtTerminalId.ValueAsInt;
                    _terminal.Description = "";
                    _terminal.TerminalMisc = new TerminalMisc();
                }
            
                FillTerminalInformation();
                FillPrinters();
                FillDevices();
                XPrinters = _terminal.TerminalMisc.XPrinter;
                
                
                // These combo widgets may be null, so each section is refreshed only when its
                // widget exists.
                if (cbCashMachine != null)
                {
                    UpdateCashMachineUI();
                }

                if (cbTpaMachine != null)
                {
                    UpdateTpaMachineUI();
                }
            }
            catch (Exception ex) 
            {
                // Errors from the fill steps end up here; lookup failures are already absorbed by
                // the inner catch.
                Log.Write(ex);
                MessageDG.ShowError(this, Constant.ApplicationName,
                    Language.Translate(4101) + "\n" +
                    ex.Message.ToString() );
            }
        }
    }
}
