/*
 * Displays a personal-data file as read-only text and offers four actions on it: copying to the
 * clipboard, printing, saving as PDF and saving as JSON. The constructor stores the file only when
 * it is not null. Each action checks that stored field when clicked, so with no file the text
 * stays empty and the buttons do nothing. Build runs before the file is stored, which works
 * because the click handlers read the field at click time rather than when they are created.
 */
using System;
using System.Collections.Generic;

namespace XRest
{
    public class GDPRShowDataUI : CommonFormUI
    {
        /// <summary>
        /// Shows the file's ToString text. It is read-only because the displayed text is not
        /// written back to the file.
        /// </summary>
        private Gtk.TextView textView;        
        /// <summary>
        /// Set only when a file is given. Every button handler tests it before acting.
        /// </summary>
        private RalnoRa.Framework.PersonalDataFile _personalDataFile;
        public GDPRShowDataUI(Gtk.Window parent, RalnoRa.Framework.PersonalDataFile personalDataFile) : base(parent, 800, 600, "XRest.GDPRShowDataUI", RalnoRa.Utils.Localization.Language.Translate(42709))
        {
            base.Initialize(CommonFormUI.FormType.ExitOnlyForm, false);
            this.Build();

            if (personalDataFile != null)
            {
                this.textView.Buffer.Text = personalDataFile.ToString();                
                this._personalDataFile = personalDataFile;
            }
        }

        public void Build()
        {
            this.textView = this.GetNewEntryTextMultiLine("", -1, -1, 500, true);
            // Makes the view read-only while still letting the user select and copy text.
            textView.Editable = false;

            this.Content.PackStart(textView, true, true, 6);

            var btnCopy = this.GetNewButton(RalnoRa.Utils.Localization.Language.Translate(14084), -1, RalnoRa.Utils.ButtonType.Copy);
            btnCopy.Clicked += delegate(XDctrButtonWT a) 
            { 
                if (this._personalDataFile != null)
                {
                    XRest.Function.ClipboardSetText(this._personalDataFile.ToString());
                    XRest.MessageDG.ShowSuccess(this, RalnoRa.Utils.Constant.ApplicationName, RalnoRa.Utils.Localization.Language.Translate(42711));
                }
            };

            var btnPrint = this.GetNewButton(RalnoRa.Utils.Localization.Language.Translate(30115), -1, RalnoRa.Utils.ButtonType.Print);
            btnPrint.Clicked += delegate(XDctrButtonWT a) 
            {
                if (this._personalDataFile != null)
                {
                    // The whole text is passed as one printer variable named GDPR_DATA, which the
                    // gdpr_data.dok template fills in for this terminal.
                    var printerVar = new RalnoRa.Entities.PrinterVars("GDPR_DATA", this._personalDataFile.ToString());

                    var printerVars = new List<RalnoRa.Entities.PrinterVars>();
                    printerVars.Add(printerVar);

                    XCPrintSystem.PrintFunctionPRINTDOK(RalnoRa.Utils.IniFile.Terminal, "gdpr_data.dok", null, printerVars, null);
                }
            };

            var btnPdf = this.GetNewButton(RalnoRa.Utils.Localization.Language.Translate(31164), -1, RalnoRa.Utils.ButtonType.ExportPdf);
            btnPdf.Clicked += delegate(XDctrButtonWT a) 
            {
                if (this._personalDataFile != null)
                {
                    var fileChooser = new Gtk.FileChooserDialog(RalnoRa.Utils.Localization.Language.Translate(31), this, Gtk.FileChooserAction.Save);
                    fileChooser.SetCurrentFolderUri(Environment.GetFolderPath(Environment.SpecialFolder.Desktop));

                    // The suggested name carries the time of day. At 14:05:09 it reads
                    // sensitivedata_140509.pdf, so saves made in different seconds get different
                    // names.
                    var name = "sensitivedata_" + DateTime.Now.ToString("HHmmss") + ".pdf";
                    fileChooser.CurrentName = name;
                    fileChooser.AddButton(RalnoRa.Utils.Localization.Language.Translate(31), Gtk.ResponseType.Ok);
                    fileChooser.AddButton(RalnoRa.Utils.Localization.Language.Translate(21), Gtk.ResponseType.Cancel);
                    fileChooser.WindowPosition = Gtk.WindowPosition.CenterAlways;

                    var response = (Gtk.ResponseType)fileChooser.Run();
                    // The file name is read before the dialog is destroyed, because it cannot be
                    // read afterwards.
                    var filename = fileChooser.Filename;

                    fileChooser.Destroy();
                    fileChooser.Dispose();

                    // Any result other than Ok, including closing the dialog, ends the handler
                    // without writing anything.
                    if (response != Gtk.ResponseType.Ok)
                    {
                        return;
                    }

                    try
                    {
                        var pdfGenerate = new XRest.PDFGenerate(RalnoRa.Utils.Localization.Language.Translate(42714), RalnoRa.Utils.Constant.ApplicationName, RalnoRa.Utils.Localization.Language.Translate(42718), DateTime.Now, DateTime.Now.ToString("yyyy-MM-dd"));

                        foreach (var field in this._personalDataFile.Fields)
                        {
                            // Writes each field as its own "Name: Value" line in Helvetica Bold at
                            // size 11. This output is built from Fields, not from the ToString
                            // text that the view shows.
                            pdfGenerate.AddString(field.Name + ": " + field.Value, sharpPDF.Enumerators.predefinedFont.csHelveticaBold, 11);
                        }

                        pdfGenerate.generatePDFDocument().createPDF(filename);

                        // Opens the PDF with the system's default handler, but only if the file
                        // was actually written.
                        if (System.IO.File.Exists(filename))
                        {
                            System.Diagnostics.Process.Start(filename);
                        }
                    }
                    catch (Exception e)
                    {
                        // On failure the full exception is logged and the user sees an error
                        // message.
                        RalnoRa.Utils.Log.Write(e);

                        XRest.MessageDG.ShowError(this, RalnoRa.Utils.Localization.Language.Translate(65), RalnoRa.Utils.Localization.Language.Translate(42719));
                    }
                }
            };

            var btnExportTextFile = this.GetNewButton(RalnoRa.Utils.Localization.Language.Translate(42722), -1, RalnoRa.Utils.ButtonType.ExportPdf);
            btnExportTextFile.Clicked += delegate(XDctrButtonWT a) 
            {
                if (this._personalDataFile != null)
                {
                    var fileChooser = new Gtk.FileChooserDialog(RalnoRa.Utils.Localization.Language.Translate(31), this, Gtk.FileChooserAction.Save);
                    fileChooser.SetCurrentFolderUri(Environment.GetFolderPath(Environment.SpecialFolder.Desktop));

                    // Uses the same time-based naming as the PDF export, but with a .json
                    // extension.
                    var name = "sensitivedata_" + DateTime.Now.ToString("HHmmss") + ".json";
                    fileChooser.CurrentName = name;
                    fileChooser.AddButton(RalnoRa.Utils.Localization.Language.Translate(31), Gtk.ResponseType.Ok);
                    fileChooser.AddButton(RalnoRa.Utils.Localization.Language.Translate(21), Gtk.ResponseType.Cancel);
                    fileChooser.WindowPosition = Gtk.WindowPosition.CenterAlways;

                    var response = (Gtk.ResponseType)fileChooser.Run();
                    var filename = fileChooser.Filename;

                    fileChooser.Destroy();
                    fileChooser.Dispose();

                    if (response != Gtk.ResponseType.Ok)
                    {
                        return;
                    }

                    try
                    {
                        // The second argument overwrites, so choosing an existing file replaces
                        // its current contents with the JSON.
                        using (System.IO.StreamWriter file = new System.IO.StreamWriter(filename, false))
                        {
                            // Serializes the whole file object, not the displayed text.
                            file.WriteLine(RalnoRa.Utils.Extensions.ToJson(this._personalDataFile));
                        }
                    }
                    catch (Exception e)
                    {
                        // Unlike the PDF export, a failure here only logs the message and shows
                        // nothing to the user.
                        RalnoRa.Utils.Log.Write(e.Message);
                    }
                }
            };

            // The order of packing sets the order of the buttons in the button row.
            this.ContentButtons.PackStart(btnCopy, false, false, 6);
            this.ContentButtons.PackStart(btnPrint, false, false, 6);
            this.ContentButtons.PackStart(btnPdf, false, false, 6);
            this.ContentButtons.PackStart(btnExportTextFile, false, false, 6);

            this.ShowAll();
        }
    }
}
