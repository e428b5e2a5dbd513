/*
 * Builds and sets up the widgets of the MenuConfigDG window that Gtk designer code does not
 * already set. LoadItemButtons fills eight child tables of tableLinesRigth with eight cells each.
 * Each cell gets a delete, a plu and a fam button, and all of them feed the single
 * ItemActionButton handler. Translate sets the window title and label texts from numeric text ids
 * through Language.Translate. ConfigureWidgets gives the header and line event boxes one shared
 * background, routes clicks on the eight line boxes to ActionCleanLine, and adds a help icon when
 * its image file is present.
 */
namespace XRest {
    
    
    public partial class MenuConfigDG : Gtk.Window {

        /// <summary>
        /// Creates 64 cell containers and 192 buttons, eight cells for each of eight tables.
        /// Nothing here removes an earlier set, so each call attaches a fresh set of containers and
        /// handler subscriptions.
        /// </summary>
        private void LoadItemButtons() {
            Gtk.HBox wt_Container;
            XDctrButtonWT wt_Btdel;
            XDctrButtonWT wt_btPlu;
            XDctrButtonWT wt_btFam;
            Gtk.Table wt_lineItem;
            // Counts the tables visited, starting at 1. Because the outer loop runs backwards,
            // this number rises while the child index falls.
            int wt_indexLine = 0;

            for (int i = 7; i >= 0; i--) {
                wt_lineItem = (Gtk.Table) tableLinesRigth.Children [i];
                wt_indexLine++;
                // j runs from 1 to 8 so it can serve as the 1-based column number in button names.
                // It becomes the 0-based table column j-1 when the container is attached.
                for (int j = 1; j <= 8; j++) {
                    //Container
                    wt_Container = new Gtk.HBox (false, 6);
                    // Fixes the strip height so the three buttons keep one row height in every
                    // cell.
                    wt_Container.HeightRequest = 23;
                    // Places the container in column j-1 and in the row band from 3 to 4 of the
                    // line table. Shrink on both axes keeps the cell from stretching when the
                    // table grows.
                    wt_lineItem.Attach (wt_Container, (uint)j - 1, (uint)j, 3, 4, Gtk.AttachOptions.Shrink, Gtk.AttachOptions.Shrink, 0, 0);

                    //BtDel
                    wt_Btdel = new XDctrButtonWT (RalnoRa.Utils.ButtonType.Delete);
                    // The name encodes the visited-table number and the column, so the shared
                    // handler can tell which cell was clicked. For example, the third table
                    // visited (i = 5) and column 5 give "btDel_3_5".
                    wt_Btdel.Name = "btDel_" + wt_indexLine.ToString () + "_" + j.ToString ();
                    // Shows no caption on the delete button, which is built with the Delete button
                    // type.
                    wt_Btdel.Text = "";
                    // Every button in every cell subscribes to the same handler, which can only
                    // tell them apart by the sender's Name.
                    wt_Btdel.Clicked += ItemActionButton;                    
                    wt_Container.PackStart (wt_Btdel, false, false, 0);

                    //BtPlu
                    wt_btPlu = new XDctrButtonWT ();
                    // Uses the same line and column suffix as the delete button, so all three
                    // buttons in one cell share it and differ only in their prefix.
                    wt_btPlu.Name = "btPlu_" + wt_indexLine.ToString () + "_" + j.ToString ();
                    // Gets its caption from text id 14043, so the button follows the current
                    // language.
                    wt_btPlu.Text = RalnoRa.Utils.Localization.Language.Translate (14043);
                    wt_btPlu.Clicked += ItemActionButton;                    
                    wt_Container.PackStart (wt_btPlu, false, false, 0);

                    //BtFam
                    wt_btFam = new XDctrButtonWT ();
                    wt_btFam.Name = "btFam_" + wt_indexLine.ToString () + "_" + j.ToString ();
                    // Gets its caption from text id 72. It is packed last, so it sits to the right
                    // of the plu button.
                    wt_btFam.Text = RalnoRa.Utils.Localization.Language.Translate (72);
                    wt_btFam.Clicked += ItemActionButton;                    
                    wt_Container.PackStart (wt_btFam, false, false, 0);

                }
            }
        }

        /// <summary>
        /// Sets display text only and changes no layout or state. Several ids repeat across groups
        /// of labels: 12100, 59, 61 and 12290 each go to eight labels, and 10471 goes to
        /// sixty-four.
        /// </summary>
        private void Translate() {
            // The window title comes from the same translation table as the labels.
            this.Title = RalnoRa.Utils.Localization.Language.Translate (4194);
            label3.Text = RalnoRa.Utils.Localization.Language.Translate (10474);
            label4.Text = RalnoRa.Utils.Localization.Language.Translate (10475);
            label6.Text = RalnoRa.Utils.Localization.Language.Translate (12100);
            // The same text id is reused for eight separate labels, so changing that one id
            // changes all of them.
            label20.Text = RalnoRa.Utils.Localization.Language.Translate (12100);
            label30.Text = RalnoRa.Utils.Localization.Language.Translate (12100);
            label44.Text = RalnoRa.Utils.Localization.Language.Translate (12100);
            label54.Text = RalnoRa.Utils.Localization.Language.Translate (12100);
            label68.Text = RalnoRa.Utils.Localization.Language.Translate (12100);
            label78.Text = RalnoRa.Utils.Localization.Language.Translate (12100);
            label92.Text = RalnoRa.Utils.Localization.Language.Translate (12100);
            label7.Text = RalnoRa.Utils.Localization.Language.Translate (59);
            label19.Text = RalnoRa.Utils.Localization.Language.Translate (59);
            label31.Text = RalnoRa.Utils.Localization.Language.Translate (59);
            label43.Text = RalnoRa.Utils.Localization.Language.Translate (59);
            label55.Text = RalnoRa.Utils.Localization.Language.Translate (59);
            label67.Text = RalnoRa.Utils.Localization.Language.Translate (59);
            label79.Text = RalnoRa.Utils.Localization.Language.Translate (59);
            label91.Text = RalnoRa.Utils.Localization.Language.Translate (59);
            label8.Text = RalnoRa.Utils.Localization.Language.Translate (61);
            label18.Text = RalnoRa.Utils.Localization.Language.Translate (61);
            label32.Text = RalnoRa.Utils.Localization.Language.Translate (61);
            label42.Text = RalnoRa.Utils.Localization.Language.Translate (61);
            label56.Text = RalnoRa.Utils.Localization.Language.Translate (61);
            label66.Text = RalnoRa.Utils.Localization.Language.Translate (61);
            label80.Text = RalnoRa.Utils.Localization.Language.Translate (61);
            label90.Text = RalnoRa.Utils.Localization.Language.Translate (61);
            // From here on, 10471 is assigned to eight runs of eight labels, one run per group of
            // label numbers. A label left out of this list keeps its designer text.
            label9.Text = RalnoRa.Utils.Localization.Language.Translate (10471);
            label10.Text = RalnoRa.Utils.Localization.Language.Translate (10471);
            label11.Text = RalnoRa.Utils.Localization.Language.Translate (10471);
            label12.Text = RalnoRa.Utils.Localization.Language.Translate (10471);
            label13.Text = RalnoRa.Utils.Localization.Language.Translate (10471);
            label14.Text = RalnoRa.Utils.Localization.Language.Translate (10471);
            label15.Text = RalnoRa.Utils.Localization.Language.Translate (10471);
            label16.Text = RalnoRa.Utils.Localization.Language.Translate (10471);
            label28.Text = RalnoRa.Utils.Localization.Language.Translate (10471);
            label27.Text = RalnoRa.Utils.Localization.Language.Translate (10471);
            label26.Text = RalnoRa.Utils.Localization.Language.Translate (10471);
            label25.Text = RalnoRa.Utils.Localization.Language.Translate (10471);
            label24.Text = RalnoRa.Utils.Localization.Language.Translate (10471);
            label23.Text = RalnoRa.Utils.Localization.Language.Translate (10471);
            label22.Text = RalnoRa.Utils.Localization.Language.Translate (10471);
            label21.Text = RalnoRa.Utils.Localization.Language.Translate (10471);
            label33.Text = RalnoRa.Utils.Localization.Language.Translate (10471);
            label34.Text = RalnoRa.Utils.Localization.Language.Translate (10471);
            label35.Text = RalnoRa.Utils.Localization.Language.Translate (10471);
            label36.Text = RalnoRa.Utils.Localization.Language.Translate (10471);
            label37.Text = RalnoRa.Utils.Localization.Language.Translate (10471);
            label38.Text = RalnoRa.Utils.Localization.Language.Translate (10471);
            label39.Text = RalnoRa.Utils.Localization.Language.Translate (10471);
            label40.Text = RalnoRa.Utils.Localization.Language.Translate (10471);
            label45.Text = RalnoRa.Utils.Localization.Language.Translate (10471);
            label46.Text = RalnoRa.Utils.Localization.Language.Translate (10471);
            label47.Text = RalnoRa.Utils.Localization.Language.Translate (10471);
            label48.Text = RalnoRa.Utils.Localization.Language.Translate (10471);
            label49.Text = RalnoRa.Utils.Localization.Language.Translate (10471);
            label50.Text = RalnoRa.Utils.Localization.Language.Translate (10471);
            label51.Text = RalnoRa.Utils.Localization.Language.Translate (10471);
            label52.Text = RalnoRa.Utils.Localization.Language.Translate (10471);
            label57.Text = RalnoRa.Utils.Localization.Language.Translate (10471);
            label58.Text = RalnoRa.Utils.Localization.Language.Translate (10471);
            label59.Text = RalnoRa.Utils.Localization.Language.Translate (10471);
            label60.Text = RalnoRa.Utils.Localization.Language.Translate (10471);
            label61.Text = RalnoRa.Utils.Localization.Language.Translate (10471);
            label62.Text = RalnoRa.Utils.Localization.Language.Translate (10471);
            label63.Text = RalnoRa.Utils.Localization.Language.Translate (10471);
            label64.Text = RalnoRa.Utils.Localization.Language.Translate (10471);
            label69.Text = RalnoRa.Utils.Localization.Language.Translate (10471);
            label70.Text = RalnoRa.Utils.Localization.Language.Translate (10471);
            label71.Text = RalnoRa.Utils.Localization.Language.Translate (10471);
            label72.Text = RalnoRa.Utils.Localization.Language.Translate (10471);
            label73.Text = RalnoRa.Utils.Localization.Language.Translate (10471);
            label74.Text = RalnoRa.Utils.Localization.Language.Translate (10471);
            label75.Text = RalnoRa.Utils.Localization.Language.Translate (10471);
            label76.Text = RalnoRa.Utils.Localization.Language.Translate (10471);
            label81.Text = RalnoRa.Utils.Localization.Language.Translate (10471);
            label82.Text = RalnoRa.Utils.Localization.Language.Translate (10471);
            label83.Text = RalnoRa.Utils.Localization.Language.Translate (10471);
            label84.Text = RalnoRa.Utils.Localization.Language.Translate (10471);
            label85.Text = RalnoRa.Utils.Localization.Language.Translate (10471);
            label86.Text = RalnoRa.Utils.Localization.Language.Translate (10471);
            label87.Text = RalnoRa.Utils.Localization.Language.Translate (10471);
            label88.Text = RalnoRa.Utils.Localization.Language.Translate (10471);
            label93.Text = RalnoRa.Utils.Localization.Language.Translate (10471);
            label94.Text = RalnoRa.Utils.Localization.Language.Translate (10471);
            label95.Text = RalnoRa.Utils.Localization.Language.Translate (10471);
            label96.Text = RalnoRa.Utils.Localization.Language.Translate (10471);
            label97.Text = RalnoRa.Utils.Localization.Language.Translate (10471);
            label98.Text = RalnoRa.Utils.Localization.Language.Translate (10471);
            label99.Text = RalnoRa.Utils.Localization.Language.Translate (10471);
            label100.Text = RalnoRa.Utils.Localization.Language.Translate (10471);
            // The last eight labels, label101 to label108, share text id 12290.
            label101.Text = RalnoRa.Utils.Localization.Language.Translate (12290);
            label102.Text = RalnoRa.Utils.Localization.Language.Translate (12290);
            label103.Text = RalnoRa.Utils.Localization.Language.Translate (12290);
            label104.Text = RalnoRa.Utils.Localization.Language.Translate (12290);
            label105.Text = RalnoRa.Utils.Localization.Language.Translate (12290);
            label106.Text = RalnoRa.Utils.Localization.Language.Translate (12290);
            label107.Text = RalnoRa.Utils.Localization.Language.Translate (12290);
            label108.Text = RalnoRa.Utils.Localization.Language.Translate (12290);
        }

        /// <summary>
        /// Sets up visual styling and event wiring only. The line handlers added here are separate
        /// from the item buttons built in LoadItemButtons.
        /// </summary>
        private void ConfigureWidgets() {
            // One color value is shared by both header boxes and all eight line boxes, so changing
            // it here recolors all ten together.
            Gdk.Color wt_ColorLine = new Gdk.Color (211, 218, 237);
            // ModifyBg is applied only to the Normal state, so other states such as prelight or
            // active keep the theme's background.
            eventboxHeaderLeft.ModifyBg (Gtk.StateType.Normal, wt_ColorLine);
            eventboxHeaderRight.ModifyBg (Gtk.StateType.Normal, wt_ColorLine);

            eventboxLine1.ModifyBg (Gtk.StateType.Normal, wt_ColorLine);
            eventboxLine2.ModifyBg (Gtk.StateType.Normal, wt_ColorLine);
            eventboxLine3.ModifyBg (Gtk.StateType.Normal, wt_ColorLine);
            eventboxLine4.ModifyBg (Gtk.StateType.Normal, wt_ColorLine);
            eventboxLine5.ModifyBg (Gtk.StateType.Normal, wt_ColorLine);
            eventboxLine6.ModifyBg (Gtk.StateType.Normal, wt_ColorLine);
            eventboxLine7.ModifyBg (Gtk.StateType.Normal, wt_ColorLine);
            eventboxLine8.ModifyBg (Gtk.StateType.Normal, wt_ColorLine);

            // All eight line boxes share ActionCleanLine, which gets the clicked box as its
            // sender. The handler fires on button release, not on press.
            eventboxLine1.ButtonReleaseEvent += ActionCleanLine;
            eventboxLine2.ButtonReleaseEvent += ActionCleanLine;
            eventboxLine3.ButtonReleaseEvent += ActionCleanLine;
            eventboxLine4.ButtonReleaseEvent += ActionCleanLine;
            eventboxLine5.ButtonReleaseEvent += ActionCleanLine;
            eventboxLine6.ButtonReleaseEvent += ActionCleanLine;
            eventboxLine7.ButtonReleaseEvent += ActionCleanLine;
            eventboxLine8.ButtonReleaseEvent += ActionCleanLine;

            // The help icon and its click handler are both inside this check. Without the image
            // file, eventboxQuestion stays empty and clicking it does nothing.
            if (System.IO.File.Exists (RalnoRa.Utils.Constant.PathImageControls + "wt_question.png")) {
                // Loads the image scaled to fit a 20 by 20 box, keeping its aspect ratio.
                Gdk.Pixbuf wt_pixButton = new Gdk.Pixbuf (RalnoRa.Utils.Constant.PathImageControls + "wt_question.png", 20, 20);
                Gtk.Image wt_image = new Gtk.Image ();
                wt_image.Pixbuf = wt_pixButton;
                eventboxQuestion.Add (wt_image);

                // The lambda reads the parent field when the click happens, not when the handler
                // is attached, so the dialog uses whatever parent is set at that moment.
                eventboxQuestion.ButtonReleaseEvent += (o, args) => {
                    // Shows an information dialog titled with the application name, with body text
                    // from id 10467.
                    MessageDG.ShowInfo (parent, RalnoRa.Utils.Constant.ApplicationName, RalnoRa.Utils.Localization.Language.Translate (10467));
                };
            }
        }
    }
}
