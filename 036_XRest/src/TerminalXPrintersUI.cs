/*
 * Lets the user tick which of 20 printers apply, labelling each box with its configured name from
 * GlobalVars.GlobalXConfigBE. The choices live in a bool array of 21 slots, in which slot n
 * belongs to box n and slot 0 is unused. The constructor must run Initialize, MyBuild, Load and
 * WireEvents in that order, because Load writes into the boxes that MyBuild creates. OK copies the
 * ticks back into the array and sets Response to Ok. Exit sets Cancel and leaves the array
 * untouched.
 */
using Gtk;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
	public class TerminalXPrintersUI : CommonFormUI
	{
        private CheckButton printer1, printer2, printer3, printer4, printer5, printer6, printer7, printer8, printer9, printer10,
            printer11, printer12, printer13, printer14, printer15, printer16, printer17, printer18, printer19, printer20;

        /// <summary>
        /// The constructor replaces this with the caller's array. The 21 slots leave index 0
        /// unused, so printerN maps to index N.
        /// </summary>
        private bool[] CurrentXPrinters = new bool[21];

        public TerminalXPrintersUI(Window parent, bool[] xprinters) : base(parent, 550, 400, "TerminalXPrintersUI", Language.Translate(4134))
        {
            // Arrays are reference types, so ticks saved on OK reach the caller's own array when
            // it has 21 slots. If it is null or another length, Load swaps in a fresh array and
            // the caller sees no change.
            CurrentXPrinters = xprinters;

            Initialize(FormType.OkCancelForm, false);
            MyBuild();
            Load();
            WireEvents();
        }

        /// <summary>
        /// Lays the 20 boxes out in four columns of five: printers 1-5, 6-10, 11-15 and 16-20.
        /// </summary>
        public void MyBuild()
        {
            // Create hbox, to contain the 4 vertical boxes with 5 checkboxes each
            var hbox = new HBox();
            // Create the vertical boxes
            var vbox1 = new VBox();
            var vbox2 = new VBox();
            var vbox3 = new VBox();
            var vbox4 = new VBox();
            // Create the checkbox's
            printer1 = GetNewCheckBox(string.IsNullOrEmpty(GlobalVars.GlobalXConfigBE.Printer1) ? Language.Translate(510) + "1" : GlobalVars.GlobalXConfigBE.Printer1, -1, true, false);
            // An empty configured name falls back to translated text 510 with the printer number
            // appended, e.g. an unnamed printer 7 shows that text followed by "7".
            printer2 = GetNewCheckBox(string.IsNullOrEmpty(GlobalVars.GlobalXConfigBE.Printer2) ? Language.Translate(510) + "2" : GlobalVars.GlobalXConfigBE.Printer2, -1, true, false);
            printer3 = GetNewCheckBox(string.IsNullOrEmpty(GlobalVars.GlobalXConfigBE.Printer3) ? Language.Translate(510) + "3" : GlobalVars.GlobalXConfigBE.Printer3, -1, true, false);
            printer4 = GetNewCheckBox(string.IsNullOrEmpty(GlobalVars.GlobalXConfigBE.Printer4) ? Language.Translate(510) + "4" : GlobalVars.GlobalXConfigBE.Printer4, -1, true, false);
            printer5 = GetNewCheckBox(string.IsNullOrEmpty(GlobalVars.GlobalXConfigBE.Printer5) ? Language.Translate(510) + "5" : GlobalVars.GlobalXConfigBE.Printer5, -1, true, false);
            printer6 = GetNewCheckBox(string.IsNullOrEmpty(GlobalVars.GlobalXConfigBE.Printer6) ? Language.Translate(510) + "6" : GlobalVars.GlobalXConfigBE.Printer6, -1, true, false);
            printer7 = GetNewCheckBox(string.IsNullOrEmpty(GlobalVars.GlobalXConfigBE.Printer7) ? Language.Translate(510) + "7" : GlobalVars.GlobalXConfigBE.Printer7, -1, true, false);
            printer8 = GetNewCheckBox(string.IsNullOrEmpty(GlobalVars.GlobalXConfigBE.Printer8) ? Language.Translate(510) + "8" : GlobalVars.GlobalXConfigBE.Printer8, -1, true, false);
            printer9 = GetNewCheckBox(string.IsNullOrEmpty(GlobalVars.GlobalXConfigBE.Printer9) ? Language.Translate(510) + "9" : GlobalVars.GlobalXConfigBE.Printer9, -1, true, false);
            printer10 = GetNewCheckBox(string.IsNullOrEmpty(GlobalVars.GlobalXConfigBE.Printer10) ? Language.Translate(510) + "10" : GlobalVars.GlobalXConfigBE.Printer10, -1, true, false);
            printer11 = GetNewCheckBox(string.IsNullOrEmpty(GlobalVars.GlobalXConfigBE.Printer11) ? Language.Translate(510) + "11" : GlobalVars.GlobalXConfigBE.Printer11, -1, true, false);
            printer12 = GetNewCheckBox(string.IsNullOrEmpty(GlobalVars.GlobalXConfigBE.Printer12) ? Language.Translate(510) + "12" : GlobalVars.GlobalXConfigBE.Printer12, -1, true, false);
            printer13 = GetNewCheckBox(string.IsNullOrEmpty(GlobalVars.GlobalXConfigBE.Printer13) ? Language.Translate(510) + "13" : GlobalVars.GlobalXConfigBE.Printer13, -1, true, false);
            printer14 = GetNewCheckBox(string.IsNullOrEmpty(GlobalVars.GlobalXConfigBE.Printer14) ? Language.Translate(510) + "14" : GlobalVars.GlobalXConfigBE.Printer14, -1, true, false);
            printer15 = GetNewCheckBox(string.IsNullOrEmpty(GlobalVars.GlobalXConfigBE.Printer15) ? Language.Translate(510) + "15" : GlobalVars.GlobalXConfigBE.Printer15, -1, true, false);
            printer16 = GetNewCheckBox(string.IsNullOrEmpty(GlobalVars.GlobalXConfigBE.Printer16) ? Language.Translate(510) + "16" : GlobalVars.GlobalXConfigBE.Printer16, -1, true, false);
            printer17 = GetNewCheckBox(string.IsNullOrEmpty(GlobalVars.GlobalXConfigBE.Printer17) ? Language.Translate(510) + "17" : GlobalVars.GlobalXConfigBE.Printer17, -1, true, false);
            printer18 = GetNewCheckBox(string.IsNullOrEmpty(GlobalVars.GlobalXConfigBE.Printer18) ? Language.Translate(510) + "18" : GlobalVars.GlobalXConfigBE.Printer18, -1, true, false);
            printer19 = GetNewCheckBox(string.IsNullOrEmpty(GlobalVars.GlobalXConfigBE.Printer19) ? Language.Translate(510) + "19" : GlobalVars.GlobalXConfigBE.Printer19, -1, true, false);
            printer20 = GetNewCheckBox(string.IsNullOrEmpty(GlobalVars.GlobalXConfigBE.Printer20) ? Language.Translate(510) + "20" : GlobalVars.GlobalXConfigBE.Printer20, -1, true, false);
            // Include the checkbox's in the vbox
            vbox1.PackStart(printer1, false, false, 6);
            // Boxes are packed without expanding or filling, 6 pixels apart, so each column stacks
            // at natural height from the top.
            vbox1.PackStart(printer2, false, false, 6);
            vbox1.PackStart(printer3, false, false, 6);
            vbox1.PackStart(printer4, false, false, 6);
            vbox1.PackStart(printer5, false, false, 6);
            vbox2.PackStart(printer6, false, false, 6);
            vbox2.PackStart(printer7, false, false, 6);
            vbox2.PackStart(printer8, false, false, 6);
            vbox2.PackStart(printer9, false, false, 6);
            vbox2.PackStart(printer10, false, false, 6);
            vbox3.PackStart(printer11, false, false, 6);
            vbox3.PackStart(printer12, false, false, 6);
            vbox3.PackStart(printer13, false, false, 6);
            vbox3.PackStart(printer14, false, false, 6);
            vbox3.PackStart(printer15, false, false, 6);
            vbox4.PackStart(printer16, false, false, 6);
            vbox4.PackStart(printer17, false, false, 6);
            vbox4.PackStart(printer18, false, false, 6);
            vbox4.PackStart(printer19, false, false, 6);
            vbox4.PackStart(printer20, false, false, 6);
            // Include vbox in the hbox, and also include the container in the Window
            hbox.PackStart(vbox1, true, true, 6);
            // The columns expand and fill, so they share the spare width of the hbox.
            hbox.PackStart(vbox2, true, true, 6);
            hbox.PackStart(vbox3, true, true, 6);
            hbox.PackStart(vbox4, true, true, 6);
            // Content is inherited from CommonFormUI and receives the whole grid.
            Content.PackStart(hbox, true, true, 6);
        }

        public void WireEvents()
        {
            // Copies every box into slots 1-20 before destroying the form; slot 0 is never
            // written.
            FormButtonOK.Clicked += (sender) =>
            {
                Response = MessageDG.MessageResponse.Ok;
                CurrentXPrinters[1] = printer1.Active;
                CurrentXPrinters[2] = printer2.Active;
                CurrentXPrinters[3] = printer3.Active;
                CurrentXPrinters[4] = printer4.Active;
                CurrentXPrinters[5] = printer5.Active;
                CurrentXPrinters[6] = printer6.Active;
                CurrentXPrinters[7] = printer7.Active;
                CurrentXPrinters[8] = printer8.Active;
                CurrentXPrinters[9] = printer9.Active;
                CurrentXPrinters[10] = printer10.Active;
                CurrentXPrinters[11] = printer11.Active;
                CurrentXPrinters[12] = printer12.Active;
                CurrentXPrinters[13] = printer13.Active;
                CurrentXPrinters[14] = printer14.Active;
                CurrentXPrinters[15] = printer15.Active;
                CurrentXPrinters[16] = printer16.Active;
                CurrentXPrinters[17] = printer17.Active;
                CurrentXPrinters[18] = printer18.Active;
                CurrentXPrinters[19] = printer19.Active;
                CurrentXPrinters[20] = printer20.Active;
                Destroy();
            };

            FormButtonExit.Clicked += (sender) =>
            {
                // Cancel destroys the form without touching the array, so the values stay as they
                // were passed in.
                Response = MessageDG.MessageResponse.Cancel;
                Destroy();
            };
        }

        /// <summary>
        /// Restores each box from its slot. A null array or one of another length is replaced by 21
        /// false values, so every box starts unticked. Must run after MyBuild, since the boxes are
        /// null until then.
        /// </summary>
        public void Load()
        {
            if (CurrentXPrinters == null || CurrentXPrinters.Length != 21)
                CurrentXPrinters = new bool[21];
            printer1.Active = CurrentXPrinters[1];
            printer2.Active = CurrentXPrinters[2];
            printer3.Active = CurrentXPrinters[3];
            printer4.Active = CurrentXPrinters[4];
            printer5.Active = CurrentXPrinters[5];
            printer6.Active = CurrentXPrinters[6];
            printer7.Active = CurrentXPrinters[7];
            printer8.Active = CurrentXPrinters[8];
            printer9.Active = CurrentXPrinters[9];
            printer10.Active = CurrentXPrinters[10];
            printer11.Active = CurrentXPrinters[11];
            printer12.Active = CurrentXPrinters[12];
            printer13.Active = CurrentXPrinters[13];
            printer14.Active = CurrentXPrinters[14];
            printer15.Active = CurrentXPrinters[15];
            printer16.Active = CurrentXPrinters[16];
            printer17.Active = CurrentXPrinters[17];
            printer18.Active = CurrentXPrinters[18];
            printer19.Active = CurrentXPrinters[19];
            printer20.Active = CurrentXPrinters[20];
        }
    }
}
