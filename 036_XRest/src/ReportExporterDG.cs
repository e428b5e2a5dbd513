/*
 * Lets the user export a DataTable to an XLS or PDF file. The constructor shows a small modal
 * window with two format buttons; either button records the extension, closes that window and
 * calls SaveFile. SaveFile asks for a path with a save dialog, writes the table with ExcelDocument
 * or PDFGenerate2, and reports success or failure through MessageDG. The caller only constructs
 * the object, and the button clicks drive everything after that.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.IO;
using System.Globalization;

using Gtk;
using Gdk;

using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using XLSExport;

namespace XRest
{
    public class ReportExporterDG
    {
        private string _repotExtencion;
        private Gtk.Window       FileExtencionChouser;
        private Gtk.Button       pdfExtencionButton;
        private Gtk.Button       xlsExtencionButton;

        private Gtk.Window    _ParentWindow;
        private DataTable _dtExport;
        /// <summary>
        /// The column layout passed to the PDF generator. It is null when the caller gives none,
        /// and XLS output does not use it.
        /// </summary>
        private List<BasicColumn> _pdfColumns = null;
        
        /// <summary>
        /// Only builds and shows the format chooser; nothing is written until a button is clicked.
        /// </summary>
        public ReportExporterDG(Gtk.Window ParentWindow, DataTable dtExport, List<BasicColumn> pdfColumns = null)
        {
            _ParentWindow     = ParentWindow;
            _dtExport         = dtExport;
            _pdfColumns       = pdfColumns;

			FileExtencionChouser             = new Gtk.Window(Gtk.WindowType.Toplevel);
			
			FileExtencionChouser.WindowPosition  = WindowPosition.CenterAlways;
			FileExtencionChouser.Modal           = true;
			FileExtencionChouser.TransientFor    = _ParentWindow;
			FileExtencionChouser.TypeHint        = Gdk.WindowTypeHint.Dialog;
			FileExtencionChouser.Decorated       = false;
			FileExtencionChouser.HideAll();

            FileExtencionChouser.WidthRequest    = ViewUtils.scale(220);
			FileExtencionChouser.HeightRequest   = ViewUtils.scaleHeight(120);
			
			Fixed mainFix = new Fixed();
			FileExtencionChouser.Add(mainFix);
            SkinUtilsUI.Background.SetFixedBackgroundColor(mainFix, ViewUtils.scale(220), ViewUtils.scaleHeight(120));
				
			pdfExtencionButton           = new Button(new Label("PDF"));
			pdfExtencionButton.Children[0].ModifyFont(Pango.FontDescription.FromString("Arial " + ViewUtils.scale(18)));
			pdfExtencionButton.WidthRequest     = ViewUtils.scale(80);
			pdfExtencionButton.HeightRequest    = ViewUtils.scaleHeight(80);
			pdfExtencionButton.Clicked          += HandlePdfExtencionButtonClicked;
			mainFix.Put(pdfExtencionButton,ViewUtils.scale(20),ViewUtils.scaleHeight(20));
			
			xlsExtencionButton           = new Button(new Label("XLS"));
			xlsExtencionButton.Children[0].ModifyFont(Pango.FontDescription.FromString("Arial " + ViewUtils.scale(18)));
			xlsExtencionButton.WidthRequest     = ViewUtils.scale(80);
			xlsExtencionButton.HeightRequest    = ViewUtils.scaleHeight(80);
			xlsExtencionButton.Clicked          += HandleXlsExtencionButtonClicked;
			mainFix.Put(xlsExtencionButton,ViewUtils.scale(120),ViewUtils.scaleHeight(20));
			
			FileExtencionChouser.ShowAll();
        }
        
        /// <summary>
        /// The extension must be set before SaveFile runs, since SaveFile uses it for the default
        /// name, the suffix check and the choice of writer.
        /// </summary>
        protected void HandleXlsExtencionButtonClicked(object sender, EventArgs e)
        {
            _repotExtencion = ".xls";
            
			FileExtencionChouser.Destroy();
			FileExtencionChouser.Dispose();
			
			SaveFile();
        }
        
        protected void HandlePdfExtencionButtonClicked(object sender, EventArgs e)
        {
            _repotExtencion = ".pdf";
            
			FileExtencionChouser.Destroy();
			FileExtencionChouser.Dispose();
			
			SaveFile();
        }
        
        /// <summary>
        /// Runs the save dialog modally through Run and reads the chosen name before destroying the
        /// dialog. The default is the table name plus the extension, for example Sales.pdf, in the
        /// Desktop folder.
        /// </summary>
        private void SaveFile()
        {
            Gtk.FileChooserDialog filechooser =
                    new Gtk.FileChooserDialog(Language.Translate(34711), //Save File
                        _ParentWindow,
                        FileChooserAction.Save,
                        FileChooserAction.Save);
                
                filechooser.SetCurrentFolderUri(Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
                filechooser.CurrentName = _dtExport.TableName + _repotExtencion;
                
                filechooser.AddButton(Language.Translate(31),ResponseType.Ok);
                filechooser.AddButton(Language.Translate(21),ResponseType.Cancel);
                filechooser.WindowPosition  = WindowPosition.CenterAlways;
						
                ResponseType result = (ResponseType)filechooser.Run ();
                string fileName   = filechooser.Filename;
				// The suffix check ignores case, so report.PDF stays as it is while report becomes
				// report.pdf. A cancelled dialog can leave the name null, which skips this step.
				if (fileName != null && !fileName.ToLower().EndsWith(_repotExtencion))
					fileName += _repotExtencion;
					
				filechooser.Destroy();
				filechooser.Dispose();
				
                if (result == ResponseType.Ok)
                {

					// A null name gives a null directory, so Directory.Exists returns false and
					// the missing-directory message is shown instead of writing.
					if (System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(fileName)))
					{
						try
						{
							#region XLS
				                if (_repotExtencion == ".xls")
				                {
                                    // Text is encoded with the current culture's ANSI code page.
                                    var doc = new ExcelDocument()
                                    {
                                        UserName = "RalnoRa",
                                        CodePage = CultureInfo.CurrentCulture.TextInfo.ANSICodePage
                                    };
                                    doc.WriteDataTabel(_dtExport, true);
                                    // FileMode.Create truncates an existing file.
                                    doc.Save(fileName, FileMode.Create);
                                }
							#endregion
							
							#region PDF
                        	else {
                                // The PDF uses horizontal pages, with the table name as its title
                                // and the optional column layout passed through unchanged.
                                var generate = new PDFGenerate2(PDFGenerate2.PageOrientation.Horizontal);
                                generate.AddDocumentTitle(_dtExport.TableName, null);
                                generate.AddDataTable(_dtExport, string.Empty, _pdfColumns);
                                generate.Save(fileName);
                            	}
							#endregion
							
							MessageDG.ShowSuccess(_ParentWindow, Language.Translate(34724), Language.Translate(34725));
						}
						catch (Exception ex)
						{
							// Any write failure is logged and reported with a generic translated
							// message rather than the exception text.
							MessageDG.ShowError(_ParentWindow, Language.Translate(34724), Language.Translate(34726));
							Log.Write(ex);
						}
					}
					else
						MessageDG.ShowError(_ParentWindow, Constant.ApplicationName, Language.Translate(42435)); //Saving directory doesn't exist.
                }
		}
    }
}
