/*
 * Shows a small modal, borderless dialog where the user picks a .txt output path and then runs an
 * export through SageExporterBO, which reads records from the database and writes them to that
 * file. The path entry is the only state the handlers share. Browse fills it from a file chooser,
 * while Save reads whatever text it holds, so a path typed by hand works too. Both Save and Exit
 * destroy the window.
 */
using System;
using Gtk;
using System.Collections.Generic;
using RalnoRa.Utils;
using RalnoRa.GC.Widgets;

namespace XRest
{
    public class SageExporterUI : Gtk.Window
    {
        Fixed mainFixed;
        VBox mainVBox;
        HBox windowFooter;
        HBox shopLine;
        HBox terminalLine;
        HBox spacerLine;
        XDctrButtonWT btExit;
        XDctrButtonWT btSave;
        XDctrButtonWT btBrowse;
        Label lbTerminals;
        EntryXD txTerminals;

        /// <summary>
        /// Errors while building the window are logged and not rethrown, so the caller still gets a
        /// window object that may never have been shown.
        /// </summary>
        public SageExporterUI(Gtk.Window parent) : base(WindowType.Toplevel)
        {
            try
            {
                this.Decorated = false;
                this.WidthRequest = ViewUtils.scale(400);
                this.HeightRequest = ViewUtils.scaleHeight(200);
                this.WindowPosition = WindowPosition.CenterAlways;
                this.TypeHint = Gdk.WindowTypeHint.Dialog;
                this.Modal = true;
                this.TransientFor = parent;
                this.Resizable = false;
                this.mainFixed = new Fixed();
                // The background is sized to the same scaled 400 by 200 area as the window, so it
                // covers the whole dialog.
                SkinUtilsUI.Background.SetFixedBackgroundColor(mainFixed, ViewUtils.scale(400), ViewUtils.scaleHeight(200));
                this.Add(mainFixed);

                lbTerminals = new Label();
                lbTerminals.WidthRequest = ViewUtils.scale(100);
                lbTerminals.Text = "Caminho: ";
                lbTerminals.Xalign = 0;
                SkinUtilsUI.Font.SetLabelFont(lbTerminals);
                SkinUtilsUI.Font.SetLabelFontColor(lbTerminals, "");
                txTerminals = new EntryXD();
                txTerminals.Text = "";
                btBrowse = new XDctrButtonWT();
                btBrowse.Text = "Browse";
                btBrowse.Clicked += BrowseClicked;

                terminalLine = new HBox(false, 10);
                terminalLine.PackStart(lbTerminals, false, false, 0);
                terminalLine.PackStart(txTerminals, false, false, 0);
                terminalLine.PackStart(btBrowse, false, false, 0);

                spacerLine = new HBox();

                btSave = new XDctrButtonWT(ButtonType.Save);
                btSave.Clicked += SaveClicked;

                btExit = new XDctrButtonWT(ButtonType.Exit);
                btExit.Clicked += ExitClicked;

                windowFooter = new HBox();
                // PackEnd fills from the right edge, so Save sits rightmost and Exit sits to its
                // left with 5 pixels of padding.
                windowFooter.PackEnd(btSave, false, false, 0);
                windowFooter.PackEnd(btExit, false, false, 5);

                mainVBox = new VBox(false, 10);
                mainVBox.WidthRequest = ViewUtils.scale(400);
                mainVBox.HeightRequest = ViewUtils.scaleHeight(200);
                mainVBox.BorderWidth = (uint)ViewUtils.scale(15);
                mainVBox.PackStart(terminalLine, false, false, 0);
                // Only the spacer expands and fills, which pushes the path row to the top and the
                // button footer to the bottom.
                mainVBox.PackStart(spacerLine, true, true, 0);
                mainVBox.PackStart(windowFooter, false, false, 0);

                mainFixed.Put(mainVBox, 0, 0);

                this.ShowAll();
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        void BrowseClicked(XDctrButtonWT button)
        {
            try
            {

                // The chooser runs in save mode with this window as its parent, so it stays above
                // the modal dialog.
                Gtk.FileChooserDialog fc = new Gtk.FileChooserDialog(RalnoRa.Utils.Constant.ApplicationName, this, FileChooserAction.Save, new object[] { FileChooserAction.Save });
                fc.SetCurrentFolderUri(Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
                fc.CurrentName = "sage_export.txt";
                fc.AddButton("Gravar", Gtk.ResponseType.Ok);
                fc.AddButton("Cancelar", Gtk.ResponseType.Cancel);
                fc.WindowPosition = WindowPosition.CenterAlways;

                Gtk.ResponseType response = (Gtk.ResponseType)fc.Run();
                string filename = fc.Filename;
                // The extension check ignores case. For example, "report" becomes "report.txt",
                // while "DATA.TXT" is kept unchanged. The name is read before the chooser is
                // destroyed.
                if (filename != null && !filename.ToLower().EndsWith(".txt"))
                {
                    filename += ".txt";
                }
                fc.Destroy();
                fc.Dispose();


                // Only the Ok response changes the entry. Cancelling keeps any path already typed.
                if (response == Gtk.ResponseType.Ok)
                {
                    txTerminals.Text = filename;
                }
            }
            catch (Exception Ex)
            {
                Log.Write(Ex);
            }
        }

        void ExitClicked(XDctrButtonWT button)
        {
            this.Destroy();
        }

        void SaveClicked(XDctrButtonWT button)
        {
            try
            {
                // An empty path skips the export with no message, and the window still closes
                // below.
                if (!String.IsNullOrEmpty(txTerminals.Text))
                {
                    // The records are fetched first, and the whole list is then passed to the file
                    // writer.
                    SageExporterBO sageExpo = new SageExporterBO(txTerminals.Text);
                    List<SageObject> itemsToExport = sageExpo.GetObjectsFromDatabase();
                    sageExpo.WriteObjectsToFile(itemsToExport);

                    MessageDG.ShowSuccess(this, Constant.ApplicationName, Localization.Language.Translate(13069));
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                // The user sees the raw exception message, and the same exception is also written
                // to the log.
                MessageDG.ShowError(this, Constant.ApplicationName, ex.Message);
            }

            // Runs whether the export succeeded, failed or was skipped. A failure is logged and
            // shown to the user before the window closes.
            this.Destroy();
        }
    }
}
