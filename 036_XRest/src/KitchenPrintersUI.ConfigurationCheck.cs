/*
 * Validates and supports a grid of twenty kitchen printer rows. Each row has a txtDescr, txtTerm
 * and txtLayout entry, a combobox and a cmbPort combo entry. VerifyPrintersConfiguration checks
 * the descriptions and the terminal entries, then blanks the terminal of any row whose combobox is
 * at index 0. FillDriversOnCombos rebuilds a port list from a driver combo's index.
 * ActivateKeyboardEvents wires focus handlers so that ActivateKeyboard records the focused field
 * in currentFocusedObject, which OpenKeyboard later reads. TestPrinter sends a test page for one
 * row, reporting any exception in an error dialog.
 */
using Gtk;
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Linq;
using RalnoRa.Business;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
    public partial class KitchenPrintersUI : Gtk.Window
    {
        /// <summary>
        /// Closing goes through OnDeleteEvent with null event args, so the close button and the
        /// window's own delete path share one handler, and that handler receives no event data
        /// here.
        /// </summary>
        protected void OnButtonCloseClicked(XDctrButtonWT sender)
        {
            this.OnDeleteEvent(this, null);
        }

        /// <summary>
        /// Stops at the first failed rule, shows an exclamation and returns false, leaving every
        /// entry untouched. The blanking of terminal entries runs only after all twenty rows pass,
        /// so a true result means the window's entries may have been changed.
        /// </summary>
        public bool VerifyPrintersConfiguration()
        {
            // Finds description entries by the "txtDescr" name prefix among the direct children of
            // table1 only. Every match is then cast to Gtk.Entry, so a non-Entry child with that
            // prefix would throw.
            Gtk.Widget[] wid = new List<Gtk.Widget>(this.table1.Children).FindAll(w => w.Name.StartsWith("txtDescr")).ToArray<Gtk.Widget>();
            // The limit is 15 characters of Text.Length, counted in UTF-16 chars: a 15-character
            // description passes, a 16-character one fails.
            if (wid.Any(w => ((Gtk.Entry)w).Text.Length > 15))
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(45512));
                return false;
            }
            // Active > 0 means an item after the first is chosen; index 0 and -1 (no selection)
            // both skip the check. Trim makes a whitespace-only terminal count as empty. Rows are
            // checked from 1 to 20 and only the first failing one is reported, with its number
            // appended, for example " 3.". Unlike the description message, these dialogs get a
            // null parent.
            if (txtTerm1.Text.Trim() == "" && combobox1.Active > 0)
            {
                MessageDG.ShowExclamation(null, Constant.ApplicationName, Language.Translate(4026) + " 1.");
                return false;
            }
            if (txtTerm2.Text.Trim() == "" && combobox2.Active > 0)
            {
                MessageDG.ShowExclamation(null, Constant.ApplicationName, Language.Translate(4026) + " 2.");
                return false;
            }
            if (txtTerm3.Text.Trim() == "" && combobox3.Active > 0)
            {
                MessageDG.ShowExclamation(null, Constant.ApplicationName, Language.Translate(4026) + " 3.");
                return false;
            }
            if (txtTerm4.Text.Trim() == "" && combobox4.Active > 0)
            {
                MessageDG.ShowExclamation(null, Constant.ApplicationName, Language.Translate(4026) + " 4.");
                return false;
            }
            if (txtTerm5.Text.Trim() == "" && combobox5.Active > 0)
            {
                MessageDG.ShowExclamation(null, Constant.ApplicationName, Language.Translate(4026) + " 5.");
                return false;
            }
            if (txtTerm6.Text.Trim() == "" && combobox6.Active > 0)
            {
                MessageDG.ShowExclamation(null, Constant.ApplicationName, Language.Translate(4026) + " 6.");
                return false;
            }
            if (txtTerm7.Text.Trim() == "" && combobox7.Active > 0)
            {
                MessageDG.ShowExclamation(null, Constant.ApplicationName, Language.Translate(4026) + " 7.");
                return false;
            }
            if (txtTerm8.Text.Trim() == "" && combobox8.Active > 0)
            {
                MessageDG.ShowExclamation(null, Constant.ApplicationName, Language.Translate(4026) + " 8.");
                return false;
            }
            if (txtTerm9.Text.Trim() == "" && combobox9.Active > 0)
            {
                MessageDG.ShowExclamation(null, Constant.ApplicationName, Language.Translate(4026) + " 9.");
                return false;
            }
            if (txtTerm10.Text.Trim() == "" && combobox10.Active > 0)
            {
                MessageDG.ShowExclamation(null, Constant.ApplicationName, Language.Translate(4026) + " 10.");
                return false;
            }
            if (txtTerm11.Text.Trim() == "" && combobox11.Active > 0)
            {
                MessageDG.ShowExclamation(null, Constant.ApplicationName, Language.Translate(4026) + " 11.");
                return false;
            }
            if (txtTerm12.Text.Trim() == "" && combobox12.Active > 0)
            {
                MessageDG.ShowExclamation(null, Constant.ApplicationName, Language.Translate(4026) + " 12.");
                return false;
            }
            if (txtTerm13.Text.Trim() == "" && combobox13.Active > 0)
            {
                MessageDG.ShowExclamation(null, Constant.ApplicationName, Language.Translate(4026) + " 13.");
                return false;
            }
            if (txtTerm14.Text.Trim() == "" && combobox14.Active > 0)
            {
                MessageDG.ShowExclamation(null, Constant.ApplicationName, Language.Translate(4026) + " 14.");
                return false;
            }
            if (txtTerm15.Text.Trim() == "" && combobox15.Active > 0)
            {
                MessageDG.ShowExclamation(null, Constant.ApplicationName, Language.Translate(4026) + " 15.");
                return false;
            }
            if (txtTerm16.Text.Trim() == "" && combobox16.Active > 0)
            {
                MessageDG.ShowExclamation(null, Constant.ApplicationName, Language.Translate(4026) + " 16.");
                return false;
            }
            if (txtTerm17.Text.Trim() == "" && combobox17.Active > 0)
            {
                MessageDG.ShowExclamation(null, Constant.ApplicationName, Language.Translate(4026) + " 17.");
                return false;
            }
            if (txtTerm18.Text.Trim() == "" && combobox18.Active > 0)
            {
                MessageDG.ShowExclamation(null, Constant.ApplicationName, Language.Translate(4026) + " 18.");
                return false;
            }
            if (txtTerm19.Text.Trim() == "" && combobox19.Active > 0)
            {
                MessageDG.ShowExclamation(null, Constant.ApplicationName, Language.Translate(4026) + " 19.");
                return false;
            }
            if (txtTerm20.Text.Trim() == "" && combobox20.Active > 0)
            {
                MessageDG.ShowExclamation(null, Constant.ApplicationName, Language.Translate(4026) + " 20.");
                return false;
            }
            // Reached only when every row passed. A row whose combobox sits at index 0 ends with
            // an empty terminal whatever was typed. A row at -1 keeps its text, because it matches
            // neither this test nor the checks above.
            if (combobox1.Active == 0)
            {
                txtTerm1.Text = "";
            }
            if (combobox2.Active == 0)
            {
                txtTerm2.Text = "";
            }
            if (combobox3.Active == 0)
            {
                txtTerm3.Text = "";
            }
            if (combobox4.Active == 0)
            {
                txtTerm4.Text = "";
            }
            if (combobox5.Active == 0)
            {
                txtTerm5.Text = "";
            }
            if (combobox6.Active == 0)
            {
                txtTerm6.Text = "";
            }
            if (combobox7.Active == 0)
            {
                txtTerm7.Text = "";
            }
            if (combobox8.Active == 0)
            {
                txtTerm8.Text = "";
            }
            if (combobox9.Active == 0)
            {
                txtTerm9.Text = "";
            }
            if (combobox10.Active == 0)
            {
                txtTerm10.Text = "";
            }
            if (combobox11.Active == 0)
            {
                txtTerm11.Text = "";
            }
            if (combobox12.Active == 0)
            {
                txtTerm12.Text = "";
            }
            if (combobox13.Active == 0)
            {
                txtTerm13.Text = "";
            }
            if (combobox14.Active == 0)
            {
                txtTerm14.Text = "";
            }
            if (combobox15.Active == 0)
            {
                txtTerm15.Text = "";
            }
            if (combobox16.Active == 0)
            {
                txtTerm16.Text = "";
            }
            if (combobox17.Active == 0)
            {
                txtTerm17.Text = "";
            }
            if (combobox18.Active == 0)
            {
                txtTerm18.Text = "";
            }
            if (combobox19.Active == 0)
            {
                txtTerm19.Text = "";
            }
            if (combobox20.Active == 0)
            {
                txtTerm20.Text = "";
            }
            return true;
        }

        /// <summary>
        /// Both arguments are typed object and converted with as. If either is not the expected
        /// combo type, the method returns without touching anything. Otherwise it swaps in a fresh
        /// model, fills it according to the driver index, and puts the typed port text back.
        /// </summary>
        public void FillDriversOnCombos(object comboDrivers, object comboPorts)
        {
            ComboBox cbDriver = comboDrivers as ComboBox;
            ComboBoxEntry cbPort = comboPorts as ComboBoxEntry;
            if (cbDriver == null || cbPort == null)
            {
                return;
            }
            // Read before the renderer and model are replaced, and written back at the end, so the
            // user's port text survives the rebuild.
            String port = cbPort.ActiveText;
            // Clear drops the existing cell renderers before one new text renderer is packed and
            // bound to column 0. Repeated calls therefore do not stack renderers.
            cbPort.Clear();
            Gtk.CellRendererText cell = new Gtk.CellRendererText();
            cbPort.PackStart(cell, false);
            cbPort.AddAttribute(cell, "text", 0);
            // A new single-string ListStore replaces the old model, so entries from a previous
            // driver choice disappear.
            Gtk.ListStore storeport = new Gtk.ListStore(typeof(string));
            cbPort.Model = storeport;
            // The driver's Active index is looked up in two GlobalVars sets. An index in both gets
            // both lists appended; an index in neither leaves the port list empty.
            if (GlobalVars.KitchenPrintersOSDependable.Contains(cbDriver.Active))
            {
                // Adds the names of the printers installed on this machine, as reported by
                // System.Drawing.Printing.
                for (int i = 0; i < System.Drawing.Printing.PrinterSettings.InstalledPrinters.Count; i++)
                {
                    cbPort.AppendText(System.Drawing.Printing.PrinterSettings.InstalledPrinters[i]);
                }
            }
            if (GlobalVars.KitchenPrintersDirectDependable.Contains(cbDriver.Active))
            {
                // Each listComPorts element is cast to string as it is appended; these come before
                // the fixed names below.
                for (int i = 0; i < listComPorts.Length; i++)
                {
                    cbPort.AppendText((string)listComPorts[i]);
                }
                // The test treats Win32NT, value 0 (Win32S), Win32Windows and WinCE as Windows;
                // any other platform takes the device-path branch.
                if (Environment.OSVersion.Platform == PlatformID.Win32NT || (int)Environment.OSVersion.Platform == 0 || Environment.OSVersion.Platform == PlatformID.Win32Windows || Environment.OSVersion.Platform == PlatformID.WinCE)
                {
                    // Windows names start at 1: i=0 gives "LPT1" and "USB001", i=4 gives "LPT5"
                    // and "USB005".
                    for (int i = 0; i < 5; i++)
                    {
                        cbPort.AppendText("LPT" + (i + 1));
                    }
                    for (int i = 0; i < 5; i++)
                    {
                        cbPort.AppendText("USB00" + (i + 1));
                    }
                }
                else
                {
                    // Device paths start at 0: the three loops yield /dev/usb/lp0–4, /dev/usb0–4
                    // and /dev/lp0–4, fifteen entries in that order.
                    for (int i = 0; i < 5; i++)
                    {
                        cbPort.AppendText("/dev/usb/lp" + i);
                    }
                    for (int i = 0; i < 5; i++)
                    {
                        cbPort.AppendText("/dev/usb" + i);
                    }
                    for (int i = 0; i < 5; i++)
                    {
                        cbPort.AppendText("/dev/lp" + i);
                    }
                }
            }
            // Restores the saved text into the inner entry, whether or not it matches an item in
            // the new list.
            cbPort.Entry.Text = port;
        }

        /// <summary>
        /// The keyboard button starts disabled and becomes usable only after ActivateKeyboard sees
        /// a focused field. This subscribes eighty fields: twenty each of description, terminal,
        /// port and layout. Each call adds a further subscription to every one of them.
        /// </summary>
        private void ActivateKeyboardEvents()
        {
            this.keyboardButton.Sensitive = false;
            this.keyboardButton.Clicked += this.OpenKeyboard;
            this.txtDescr1.FocusInEvent += this.ActivateKeyboard;
            this.txtDescr2.FocusInEvent += this.ActivateKeyboard;
            this.txtDescr3.FocusInEvent += this.ActivateKeyboard;
            this.txtDescr4.FocusInEvent += this.ActivateKeyboard;
            this.txtDescr5.FocusInEvent += this.ActivateKeyboard;
            this.txtDescr6.FocusInEvent += this.ActivateKeyboard;
            this.txtDescr7.FocusInEvent += this.ActivateKeyboard;
            this.txtDescr8.FocusInEvent += this.ActivateKeyboard;
            this.txtDescr9.FocusInEvent += this.ActivateKeyboard;
            this.txtDescr10.FocusInEvent += this.ActivateKeyboard;
            this.txtDescr11.FocusInEvent += this.ActivateKeyboard;
            this.txtDescr12.FocusInEvent += this.ActivateKeyboard;
            this.txtDescr13.FocusInEvent += this.ActivateKeyboard;
            this.txtDescr14.FocusInEvent += this.ActivateKeyboard;
            this.txtDescr15.FocusInEvent += this.ActivateKeyboard;
            this.txtDescr16.FocusInEvent += this.ActivateKeyboard;
            this.txtDescr17.FocusInEvent += this.ActivateKeyboard;
            this.txtDescr18.FocusInEvent += this.ActivateKeyboard;
            this.txtDescr19.FocusInEvent += this.ActivateKeyboard;
            this.txtDescr20.FocusInEvent += this.ActivateKeyboard;
            this.txtTerm1.FocusInEvent += this.ActivateKeyboard;
            this.txtTerm2.FocusInEvent += this.ActivateKeyboard;
            this.txtTerm3.FocusInEvent += this.ActivateKeyboard;
            this.txtTerm4.FocusInEvent += this.ActivateKeyboard;
            this.txtTerm5.FocusInEvent += this.ActivateKeyboard;
            this.txtTerm6.FocusInEvent += this.ActivateKeyboard;
            this.txtTerm7.FocusInEvent += this.ActivateKeyboard;
            this.txtTerm8.FocusInEvent += this.ActivateKeyboard;
            this.txtTerm9.FocusInEvent += this.ActivateKeyboard;
            this.txtTerm10.FocusInEvent += this.ActivateKeyboard;
            this.txtTerm11.FocusInEvent += this.ActivateKeyboard;
            this.txtTerm12.FocusInEvent += this.ActivateKeyboard;
            this.txtTerm13.FocusInEvent += this.ActivateKeyboard;
            this.txtTerm14.FocusInEvent += this.ActivateKeyboard;
            this.txtTerm15.FocusInEvent += this.ActivateKeyboard;
            this.txtTerm16.FocusInEvent += this.ActivateKeyboard;
            this.txtTerm17.FocusInEvent += this.ActivateKeyboard;
            this.txtTerm18.FocusInEvent += this.ActivateKeyboard;
            this.txtTerm19.FocusInEvent += this.ActivateKeyboard;
            this.txtTerm20.FocusInEvent += this.ActivateKeyboard;
            // For the port combos, the inner Entry is subscribed rather than the combo, so the
            // sender seen by ActivateKeyboard is a Gtk.Entry.
            this.cmbPort1.Entry.FocusInEvent += this.ActivateKeyboard;
            this.cmbPort10.Entry.FocusInEvent += this.ActivateKeyboard;
            this.cmbPort11.Entry.FocusInEvent += this.ActivateKeyboard;
            this.cmbPort12.Entry.FocusInEvent += this.ActivateKeyboard;
            this.cmbPort13.Entry.FocusInEvent += this.ActivateKeyboard;
            this.cmbPort14.Entry.FocusInEvent += this.ActivateKeyboard;
            this.cmbPort15.Entry.FocusInEvent += this.ActivateKeyboard;
            this.cmbPort16.Entry.FocusInEvent += this.ActivateKeyboard;
            this.cmbPort17.Entry.FocusInEvent += this.ActivateKeyboard;
            this.cmbPort18.Entry.FocusInEvent += this.ActivateKeyboard;
            this.cmbPort19.Entry.FocusInEvent += this.ActivateKeyboard;
            this.cmbPort2.Entry.FocusInEvent += this.ActivateKeyboard;
            this.cmbPort20.Entry.FocusInEvent += this.ActivateKeyboard;
            this.cmbPort3.Entry.FocusInEvent += this.ActivateKeyboard;
            this.cmbPort4.Entry.FocusInEvent += this.ActivateKeyboard;
            this.cmbPort5.Entry.FocusInEvent += this.ActivateKeyboard;
            this.cmbPort6.Entry.FocusInEvent += this.ActivateKeyboard;
            this.cmbPort7.Entry.FocusInEvent += this.ActivateKeyboard;
            this.cmbPort8.Entry.FocusInEvent += this.ActivateKeyboard;
            this.cmbPort9.Entry.FocusInEvent += this.ActivateKeyboard;
            this.txtLayout1.FocusInEvent += this.ActivateKeyboard;
            this.txtLayout2.FocusInEvent += this.ActivateKeyboard;
            this.txtLayout3.FocusInEvent += this.ActivateKeyboard;
            this.txtLayout4.FocusInEvent += this.ActivateKeyboard;
            this.txtLayout5.FocusInEvent += this.ActivateKeyboard;
            this.txtLayout6.FocusInEvent += this.ActivateKeyboard;
            this.txtLayout7.FocusInEvent += this.ActivateKeyboard;
            this.txtLayout8.FocusInEvent += this.ActivateKeyboard;
            this.txtLayout9.FocusInEvent += this.ActivateKeyboard;
            this.txtLayout10.FocusInEvent += this.ActivateKeyboard;
            this.txtLayout11.FocusInEvent += this.ActivateKeyboard;
            this.txtLayout12.FocusInEvent += this.ActivateKeyboard;
            this.txtLayout13.FocusInEvent += this.ActivateKeyboard;
            this.txtLayout14.FocusInEvent += this.ActivateKeyboard;
            this.txtLayout15.FocusInEvent += this.ActivateKeyboard;
            this.txtLayout16.FocusInEvent += this.ActivateKeyboard;
            this.txtLayout17.FocusInEvent += this.ActivateKeyboard;
            this.txtLayout18.FocusInEvent += this.ActivateKeyboard;
            this.txtLayout19.FocusInEvent += this.ActivateKeyboard;
            this.txtLayout20.FocusInEvent += this.ActivateKeyboard;
        }

        /// <summary>
        /// Disables the button first, then re-enables it only when the sender's exact runtime type
        /// is Gtk.Entry, TextView or FormatedEntryWT and that widget has focus. Because GetType is
        /// compared for equality, other subclasses do not match. currentFocusedObject is not reset
        /// on a miss, so it keeps the last matching field.
        /// </summary>
        protected void ActivateKeyboard(object sender, FocusInEventArgs args)
        {
            this.keyboardButton.Sensitive = false;
            if (sender.GetType() == typeof(Gtk.Entry) && (sender as Gtk.Entry).IsFocus)
            {
                this.currentFocusedObject = sender;
                this.keyboardButton.Sensitive = true;
            }

            if (sender.GetType() == typeof(TextView) && (sender as TextView).IsFocus)
            {
                this.currentFocusedObject = sender;
                this.keyboardButton.Sensitive = true;
            }

            if (sender.GetType() == typeof(FormatedEntryWT) && (sender as FormatedEntryWT).IsFocus)
            {
                this.currentFocusedObject = sender;
                this.keyboardButton.Sensitive = true;
            }
        }

        /// <summary>
        /// Does nothing when no field has been recorded yet. The checks use exact-type equality,
        /// the same as ActivateKeyboard.
        /// </summary>
        protected void OpenKeyboard(XDctrButtonWT sender)
        {
            if (this.currentFocusedObject != null)
            {
                if (this.currentFocusedObject.GetType() == typeof(Gtk.Entry))
                {
                    Gtk.Entry firstEntry = this.currentFocusedObject as Gtk.Entry;
                    // Only an entry whose widget name is exactly "XDctrNumbersEntry" gets the
                    // numeric keyboard. Its Run result is unboxed to decimal and written back with
                    // ToString in the current culture, for example 12.5 becoming "12.5" or "12,5".
                    if (firstEntry.Name.ToString().Equals("XDctrNumbersEntry"))
                    {
                        XDctrNumericKeyboardWT keyboard2 = new XDctrNumericKeyboardWT(this, "", false, "");
                        decimal num = (decimal)keyboard2.Run();
                        firstEntry.Text = num.ToString();
                    }
                    else
                    {
                        Gtk.Entry firstEntry2 = this.currentFocusedObject as Gtk.Entry;
                        // Any other Entry is handed by ref to the text keyboard, and the window is
                        // shown again afterwards with ShowAll.
                        KeyboardWT keyboard = new KeyboardWT(this, ref firstEntry2, false, true);
                        this.ShowAll();
                    }
                }
                if (this.currentFocusedObject.GetType() == typeof(TextView))
                {
                    // A TextView gets the same text keyboard, created with Modal set to true.
                    TextView firstTextView = this.currentFocusedObject as TextView;
                    (new KeyboardWT(this, ref firstTextView, false, true)).Modal = true;
                }
            }
        }

        /// <summary>
        /// Returns silently when the combo index is 0 or below, when the terminal text is empty, or
        /// when it is not a positive integer. TryParse leaves 0 on failure, so "3a" gives 0 and
        /// stops here, while "2" gives 2 and proceeds.
        /// </summary>
        protected void TestPrinter(int printerId, Gtk.ComboBox comboDriver, Gtk.Entry entryTerminal, Gtk.ComboBox comboPort)
        {
            if (comboDriver.Active <= 0)
            {
                return;
            }
            if (String.IsNullOrEmpty(entryTerminal.Text))
            {
                return;
            }
            int terminal = 0;
            int.TryParse(entryTerminal.Text, out terminal);
            if (terminal <= 0)
            {
                return;
            }
            try
            {
                // When the row's terminal differs from this machine's IniFile.Terminal, an info
                // message is shown first, but the test page is still attempted.
                if (IniFile.Terminal != terminal)
                {
                    MessageDG.ShowInfo(this, Constant.ApplicationName, Language.Translate(38545));
                }
                // Passes this machine's terminal, the row's terminal, printerId, the driver string
                // PrinterFixedBO returns for the combo index, the index itself, and the port
                // combo's active text.
                XCPrintSystem.PrintTestPage(IniFile.Terminal, terminal, printerId,
                    PrinterFixedBO.GetInstance().GetPrinterDriverString(comboDriver.Active),
                    comboDriver.Active, comboPort.ActiveText);
            }
            catch (Exception ex)
            {
                // Any exception from the print call is shown as the translated message followed by
                // a newline and the exception's own message, and is not rethrown.
                MessageDG.ShowError((Gtk.Window)this,
                    Constant.ApplicationName,
                    Language.Translate(2011) + "\n" + ex.Message);
            }
        }
    }
}
