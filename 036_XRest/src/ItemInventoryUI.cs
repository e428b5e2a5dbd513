/*
 * Imports an inventory count from an .xls spreadsheet and turns it into inventory-in documents,
 * inside a modal dialog. The constructor loads inventory document types and series, creating
 * default types when none exist, and MyBuild lays out the pickers and file field.
 * OnButtonOkClicked drives the import: it reads the sheet into DataTables, converts and validates
 * the rows as Stock records in a task, and asks for confirmation. It then creates or updates
 * items, groups rows by calendar day and generates one document per day. When at least one
 * document saves, a BackgroundWorker recalculates item stock, and its completion handler moves the
 * source file aside and closes the dialog.
 */
using System;
using System.Data;
using System.Data.Sql;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.IO;
using System.ComponentModel;

using Gtk;

using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Entities;
using RalnoRa.Entities.SAFT;
using RalnoRa.Data;
using RalnoRa.Business;
using RalnoRa.Framework;
using XRest;
using XRest.Util;
using Stock = RalnoRa.Entities.SAFT.Stock;


namespace XRest
{
    /// <summary>
    /// Modal import dialog. MainWindow.FCONTA_FLAG is set while documents are generated, and it is
    /// cleared again on each exit path after that point, including the BackgroundWorker completion
    /// handler.
    /// </summary>
    public class ItemInventoryUI : Window
    {
        /// <summary>
        /// Window passed to the constructor. It is used as the transient parent and as the owner of
        /// the startup info message.
        /// </summary>
        public Window _parent;
        #region Attributes

        private VBox mainVbox;

        private ComboBox comboEntranceDocuments;
        private ComboBox comboEntranceSeries;
        private XDctrDateCalendarWT comboDate;
        private ComboBox comboHours;
        private ComboBox comboMinutes;
        private EntryXD entryFile;
        private XDctrButtonWT buttonFind;
        private XDctrButtonWT buttonOk;
        private XDctrButtonWT buttonCancel;
        /// <summary>
        /// Unscaled design size of the dialog. MyBuild passes it through ViewUtils.scale and
        /// scaleHeight, and it also sizes the background and the inner VBox.
        /// </summary>
        int _formWidth = 650;
        int _formHeight = 270;

        /// <summary>
        /// Row i of comboEntranceDocuments shows entry i of this list, so OnButtonOkClicked can
        /// index the list with the combo's Active value.
        /// </summary>
        private List<XConfigDocumentsTypesBE> listEntranceDocuments;
        /// <summary>
        /// Indexed by comboEntranceSeries.Active, the same way as listEntranceDocuments.
        /// </summary>
        private List<XConfigDocumentsSeriesBE> listSeries;

        /// <summary>
        /// Status line for each phase of the import. Many writes to it go through
        /// Application.Invoke because some come from worker code.
        /// </summary>
        Gtk.Label labelProgress;

        /// <summary>
        /// Success flag for the stock recalculation. HandleDoWork sets it false first and true only
        /// after UpdateItemStockFromStockOrders returns. HandleRunWorkerCompleted reads it to pick
        /// the failure or success path. Because it is static, every instance of the dialog shares
        /// it.
        /// </summary>
        static bool bgwControl;

        #endregion

        /// <summary>
        /// Opens as a modal dialog over parentWindow. The document type and series lists are loaded
        /// here, before MyBuild fills the combos from them.
        /// </summary>
        public ItemInventoryUI(Window parentWindow) : base(Gtk.WindowType.Toplevel)
        {
            _parent = parentWindow;
            this.TransientFor = parentWindow;
            this.Modal = true;
            this.TypeHint = Gdk.WindowTypeHint.Dialog;

            listEntranceDocuments = new DocumentTypeProvider().GetInventoryDocumentsList();
            listSeries = new DocumentSeriesProvider().GetAll();

            // With no inventory document types configured, defaults are created and the list is
            // reloaded. The user is then shown the key and description of the first reloaded
            // entry, which assumes the reload returned at least one.
            if (listEntranceDocuments.Count == 0)
            {
                new DocumentTypeProvider().CreateDefaultInventoryDocuments();
                listEntranceDocuments = new DocumentTypeProvider().GetInventoryDocumentsList();
                MessageDG.ShowInfo(parentWindow, Constant.ApplicationName, Language.Translate(20177) + "\n" + listEntranceDocuments[0].KeyId + " - " + listEntranceDocuments[0].Description);
            }

            MyBuild();
        }

        /// <summary>
        /// Builds the widget tree. A Gtk.Fixed fills the window and carries the background colour.
        /// A VBox inset 10 scaled units on each side holds the title, document/series row,
        /// date/time row, file row, progress label, a spacer and the button row, in that order.
        /// </summary>
        public void MyBuild()
        {
            this.Name = "ItemInventoryUI";
            this.Title = Language.Translate(20178);
            this.TypeHint = Gdk.WindowTypeHint.Dialog;
            this.WindowPosition = Gtk.WindowPosition.CenterOnParent;
            this.BorderWidth = 3;
            this.Decorated = false;
            this.WidthRequest = ViewUtils.scale(_formWidth);
            this.HeightRequest = ViewUtils.scaleHeight(_formHeight);
            this.AllowGrow = false;
            Gtk.Fixed backgroundFixed = new Gtk.Fixed();
            SkinUtilsUI.Background.SetFixedBackgroundColor(backgroundFixed, ViewUtils.scale(_formWidth), ViewUtils.scaleHeight(_formHeight));
            this.Add(backgroundFixed);

            this.mainVbox = new VBox();
            // The VBox is 20 units narrower and shorter than the window and is placed at (10, 10),
            // which leaves an even 10-unit margin all round.
            this.mainVbox.WidthRequest = ViewUtils.scale(_formWidth) - ViewUtils.scale(20);
            this.mainVbox.HeightRequest = ViewUtils.scaleHeight(_formHeight) - ViewUtils.scaleHeight(20);

            backgroundFixed.Put(this.mainVbox, ViewUtils.scale(10), ViewUtils.scaleHeight(10));

            HBox hboxTitulo = new HBox();

            Label titulo = new Label();
            titulo.LabelProp = Language.Translate(20178); //título
            titulo.Xalign = 0;
            titulo.ModifyFont(Pango.FontDescription.FromString("Sans Bold " + ViewUtils.scale(14).ToString()));
            SkinUtilsUI.Font.SetLabelFontColor(titulo);

            hboxTitulo.PackStart(titulo, false, false, 6);

            this.mainVbox.PackStart(hboxTitulo, false, true, 6);

            HBox hboxSerie = new HBox();
            Gtk.Label labelEntranceDocuments = new Gtk.Label(Language.Translate(20323));
            labelEntranceDocuments.WidthRequest = ViewUtils.scale(150);
            labelEntranceDocuments.Xalign = 0;

            SkinUtilsUI.Font.SetLabelFont(labelEntranceDocuments);
            SkinUtilsUI.Font.SetLabelFontColor(labelEntranceDocuments);

            hboxSerie.PackStart(labelEntranceDocuments, false, false, 6);

            // Entries are appended in list order, so index i matches listEntranceDocuments[i].
            // Active = 0 preselects the first type.
            comboEntranceDocuments = Gtk.ComboBox.NewText();
            for (int i = 0; i < listEntranceDocuments.Count; i++)
            {
                comboEntranceDocuments.AppendText(listEntranceDocuments[i].KeyId + " - " + listEntranceDocuments[i].Description);
            }
            comboEntranceDocuments.WidthRequest = ViewUtils.scale(150);
            comboEntranceDocuments.Active = 0;

            hboxSerie.PackStart(comboEntranceDocuments, false, false, 6);
            
            Gtk.Label labelEntranceSeries = new Gtk.Label(Language.Translate(10449));
            labelEntranceSeries.WidthRequest = ViewUtils.scale(80);

            SkinUtilsUI.Font.SetLabelFont(labelEntranceSeries);
            SkinUtilsUI.Font.SetLabelFontColor(labelEntranceSeries);

            hboxSerie.PackStart(labelEntranceSeries, false, false, 6);

            // Same index alignment as the document combo: entry i is listSeries[i], shown as id
            // and description.
            comboEntranceSeries = Gtk.ComboBox.NewText();
            for (int i = 0; i < listSeries.Count; i++)
            {
                comboEntranceSeries.AppendText(listSeries[i].Id.ToString()+" - "+listSeries[i].Description.ToString());
            }
            comboEntranceSeries.Active = 0;
            comboEntranceSeries.WidthRequest = ViewUtils.scale(150);

            hboxSerie.PackStart(comboEntranceSeries, false, false, 6);

            this.mainVbox.PackStart(hboxSerie, false, false, 6);

            //data
            HBox hboxData = new HBox();
            Gtk.Label labelData = new Gtk.Label(Language.Translate(20173));
            labelData.WidthRequest = ViewUtils.scale(150);

            labelData.Xalign = 0;
            SkinUtilsUI.Font.SetLabelFont(labelData);
            SkinUtilsUI.Font.SetLabelFontColor(labelData);

            hboxData.PackStart(labelData, false, false, 6);

            comboDate = new XDctrDateCalendarWT();
            comboDate.Value = DateTime.Now;
            comboDate.WidthRequest = ViewUtils.scale(150);

            hboxData.PackStart(comboDate, false, false, 6);

            //hora
            Gtk.Label labelHora = new Gtk.Label(Language.Translate(10152));

            SkinUtilsUI.Font.SetLabelFont(labelHora);
            SkinUtilsUI.Font.SetLabelFontColor(labelHora);
            labelHora.WidthRequest = ViewUtils.scale(80);

            hboxData.PackStart(labelHora, false, false, 6);

            comboHours = Gtk.ComboBox.NewText();
            // Hours are appended 00 to 23, so an entry's index equals its hour, and Active =
            // DateTime.Now.Hour selects the current hour.
            for (int i = 0; i <= 23; i++)
            {
                comboHours.AppendText((i).ToString("00"));
            }
            comboHours.Active = DateTime.Now.Hour;

            hboxData.PackStart(comboHours, false, false, 6);

            //minutos

            comboMinutes = Gtk.ComboBox.NewText();
            // Minutes 00 to 59 are added the same way, so an entry's index equals its minute and
            // Active = DateTime.Now.Minute selects the current minute.
            for (int i = 0; i <= 59; i++)
            {
                comboMinutes.AppendText((i).ToString("00"));
            }
            comboMinutes.Active = DateTime.Now.Minute;

            hboxData.PackStart(comboMinutes, false, false, 0);

            HBox hboxFile = new HBox();

            Gtk.Label labelFile = new Gtk.Label(Language.Translate(20174));
            labelFile.WidthRequest = ViewUtils.scale(150);

            labelFile.Xalign = 0;
            SkinUtilsUI.Font.SetLabelFont(labelFile);
            SkinUtilsUI.Font.SetLabelFontColor(labelFile);

            hboxFile.PackStart(labelFile, false, false, 6);

            // Holds the spreadsheet path. OnButtonOkClicked reads it as the input, and
            // HandleRunWorkerCompleted copies and deletes the file at this path once the import
            // succeeds.
            entryFile = new EntryXD();
            hboxFile.PackStart(entryFile, true, true, 6);

            // The Find button uses the Clicked event, whose handler receives the button. OK and
            // Cancel subscribe to ButtonClicked with the (sender, EventArgs) signature instead.
            buttonFind = new XDctrButtonWT(ButtonType.Find);
            buttonFind.Clicked += OnButtonFindClicked;
            hboxFile.PackStart(buttonFind, false, false, 10);

            this.mainVbox.PackStart(hboxFile, false, false, 6);

            HBox hboxProgress = new HBox();

            labelProgress = new Gtk.Label("");
            labelProgress.Xalign = 0;

            SkinUtilsUI.Font.SetLabelFont(labelProgress);
            SkinUtilsUI.Font.SetLabelFontColor(labelProgress);

            hboxProgress.PackStart(labelProgress, false, true, 6);

            this.mainVbox.PackStart(hboxProgress, false, false, 6);

            // An expanding empty row that takes up the spare height, which pushes the button row
            // to the bottom of the VBox.
            HBox hbox22 = new HBox();
            hbox22.PackStart(new Fixed(), true, true, 6);
            this.mainVbox.PackStart(hbox22, true, true, 6);

            //botoes de validações
            HBox hboxButtons = new HBox();
            // An expanding Fixed placed before the buttons pushes Cancel and OK to the right edge.
            hboxButtons.PackStart(new Fixed(), true, true, 6);

            buttonCancel = new XDctrButtonWT(ButtonType.Cancel);
            buttonCancel.HeightRequest = ViewUtils.scaleHeight(50);
            buttonCancel.ButtonClicked += OnButtonCancelClicked;
            hboxButtons.PackStart(buttonCancel, false, false, 6);

            buttonOk = new XDctrButtonWT(ButtonType.Ok);
            buttonOk.HeightRequest = ViewUtils.scaleHeight(50);
            buttonOk.ButtonClicked += OnButtonOkClicked;
            hboxButtons.PackStart(buttonOk, false, false, 6);

            this.mainVbox.PackStart(hboxButtons, false, false, 6);
        }

        /// <summary>
        /// Runs the whole import on the click. Inputs are disabled at the start, and every early
        /// return re-enables them through ControlButtons(true). On the success path they stay
        /// disabled until HandleRunWorkerCompleted re-enables them.
        /// </summary>
        private void OnButtonOkClicked(object sender, EventArgs args)
        {
            ControlButtons(false);

            ItemProvider itemProvider = new ItemProvider();

            List<DataTable> listDatatable = null;
            try
            {
                // Expected type of each sheet column, eleven in all: an int, five strings, three
                // decimals, then two strings. Function.ReadXls uses these when it builds the
                // DataTables.
                Type[] arrayTypesFields = new Type[] { typeof(int), typeof(string), typeof(string), typeof(string),
                typeof(string), typeof(string), typeof(decimal), typeof(decimal), typeof(decimal), typeof(string), typeof(string) };
                listDatatable = Function.ReadXls(entryFile.Text, arrayTypesFields);
            }
            catch (Exception ex)
            {
                ControlButtons(true);
                MessageDG.ShowError(this, Constant.ApplicationName, ex.Message);
                return;
            }
            // Handles a null result and an empty list of tables the same way: it shows an error
            // and leaves the dialog open.
            if (listDatatable == null || listDatatable.Count <= 0)
            {
                ControlButtons(true);
                MessageDG.ShowError(this, Constant.ApplicationName, Language.Translate(20362));
                return;
            }

            string message = "";
            List<Stock> listStock = null;
            bool valid = false;
            // The action sets listStock, valid and message, and the code right after the call
            // reads them. UI updates inside the action go through Application.Invoke so that they
            // run on the GTK main loop.
            XDActionExtensions.RunAsTaskWithDialog(new System.Action(() => {
                int lineError = 0;
                listStock = Function.BuildStockListFromXls(listDatatable, out lineError);

                // A non-negative lineError marks a row that could not be converted. The user sees
                // lineError + 2, so index 0 is reported as row 2. Returning here skips validation,
                // so valid stays false.
                if (lineError >= 0)
                {
                    Application.Invoke((a, b) => {
                        ControlButtons(true);
                        MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(20363) + (lineError + 2).ToString() + " .");
                    });
                    return;
                }

                Application.Invoke((a, b) => {
                    labelProgress.Text = Language.Translate(20364);
                });
                // Fills message in both outcomes. On failure it is shown as the error. On success
                // it becomes the summary above the confirmation question.
                valid = itemProvider.ValidateStockListForInventory(listStock, out message);
            }), null);
            if (!valid)
            {
                ControlButtons(true);
                MessageDG.ShowExclamation(this, Constant.ApplicationName, message);
                return;
            }

            // Answering No leaves nothing changed, re-enables the inputs and keeps the dialog
            // open.
            if (MessageDG.ShowQuestionYesNo(this, Constant.ApplicationName, message + "\n\n" + Language.Translate(20365)) == MessageDG.MessageResponse.No)
            {
                ControlButtons(true);
                return;
            }

            Application.Invoke((a, b) => {
                labelProgress.Text = Language.Translate(125); //Aguarde...
            });
            // Pending GTK events are processed so the new label text is drawn before the long
            // synchronous work that follows on this thread. The same loop appears after each later
            // label update.
            while (Application.EventsPending())
            {
                Application.RunIteration();
            }

            // This must run before document generation, because
            // GenerateInventoryDocumentsFromStockList looks up every ProductCode in
            // GlobalDictionaryItems. If it fails, its own error dialog has already been shown.
            if (!CreateOrUpdateItems(listStock))
            {
                ControlButtons(true);
                return;
            }

            // Turns the selected combo indices into entries, relying on the combo-to-list index
            // alignment set up in MyBuild.
            XConfigDocumentsTypesBE listDocumentTypes = listEntranceDocuments[comboEntranceDocuments.Active];
            XConfigDocumentsSeriesBE documentSeries = listSeries[comboEntranceSeries.Active];

            Application.Invoke((a, b) => {
                labelProgress.Text = "";
            });

            buttonOk.Sensitive = false;
            buttonCancel.Sensitive = false;
            string result;
            string outerr = "";
            int savedCount = 0;
            MainWindow.FCONTA_FLAG = true;
            // This check comes after FCONTA_FLAG is set, so it clears the flag again before
            // returning.
            if (listStock == null || listStock.Count <= 0)
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(20367)); //Não foram enviados dados para a importação.
                MainWindow.FCONTA_FLAG = false;
                ControlButtons(true);
                return;
            }
            try
            {
                // Sorts by the full CheckDate so that rows within each day's group stay in
                // ascending time order.
                listStock = listStock.OrderBy(o => o.CheckDate).ToList();

                List<Stock> listStockAux = null;

                // Groups rows by the date part of CheckDate. For example, counts at 10:00 and
                // 18:00 on one day share a list, and a count on the next day starts a second list,
                // giving two documents.
                Dictionary<DateTime, List<Stock>> Familyes = new Dictionary<DateTime, List<Stock>>();

                for (int i = 0; i < listStock.Count; i++)
                {
                    Application.Invoke((a, b) =>
                    {
                labelProgress.Text = Language.Translate(20366) + " (" + (i + 1).ToString() + "/" + listStock.Count.ToString() + ")";
                    });
                    while (Application.EventsPending())
                    {
                        Application.RunIteration();
                    }

                    if (Familyes.ContainsKey(listStock[i].CheckDate.Date))
                        Familyes[listStock[i].CheckDate.Date].Add(listStock[i]);
                    else
                    {
                        listStockAux = new List<Stock>();

                        listStockAux.Add(listStock[i]);
                        Familyes.Add(listStock[i].CheckDate.Date, listStockAux);

                    }
                }

                // Each day's group becomes one document. An empty result counts as a success in
                // savedCount, and any other result is appended to outerr, so a failed day does not
                // stop the others.
                for (int i = 0; i < Familyes.Keys.Count; i++)
                {
                    GenerateInventoryDocumentsFromStockList(Familyes.ElementAt(i).Value, listDocumentTypes, documentSeries, out result);
                    if (result != "")
                    {
                        outerr += result + "\n";
                    }
                    else
                    {
                        savedCount++;
                    }
                }
                // Stock is recalculated only if at least one document was saved. When every day
                // failed, the collected messages are shown instead.
                if (savedCount > 0)
                {
                    Application.Invoke((a, b) =>
                    {
                        labelProgress.Text = Language.Translate(20361);
                    });
                    while (Application.EventsPending())
                    {
                        Application.RunIteration();
                    }

                    // Runs the stock recalculation off the UI thread. The dialog stays disabled
                    // until HandleRunWorkerCompleted closes it, whether the recalculation succeeds
                    // or fails.
                    BackgroundWorker bgw = new BackgroundWorker();
                    bgw.DoWork += HandleDoWork;
                    bgw.RunWorkerCompleted += HandleRunWorkerCompleted;
                    bgw.RunWorkerAsync();
                }
                else
                {
                    MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(14241) + "\n" + outerr);
                    MainWindow.FCONTA_FLAG = false;
                    ControlButtons(true);
                }

            }
            catch (Exception ex)
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, ex.Message);
                MainWindow.FCONTA_FLAG = false;
                ControlButtons(true);
            }
        }
        /// <summary>
        /// Chooses between two paths using bgwControl. If HandleDoWork did not reach its last line,
        /// the dialog shows a message and closes without touching the file. Otherwise the file is
        /// moved aside and a success message is shown. Both paths also close the ItemsSelectionWT
        /// instance.
        /// </summary>
        void HandleRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (!bgwControl)
            {
                Application.Invoke((a, b) =>
                {
                    MainWindow.FCONTA_FLAG = false;
                    ControlButtons(true);
                    MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(14241));

                    ItemsSelectionWT.GetInstance().DialogDestroy();
                    this.Destroy();
                });
                return;
            }
            //MoveFile
            try
            {
                // Builds a suffix from the current date and time without zero padding. For
                // example, 9:05 on day 3 of month 7 gives the year followed by "73_95".
                String data = DateTime.Now.Year.ToString();
                data += DateTime.Now.Month.ToString();
                data += DateTime.Now.Day.ToString();
                data += "_";
                data += DateTime.Now.Hour.ToString();
                data += DateTime.Now.Minute.ToString();

                // A copy followed by a delete acts as a move. File.Copy without overwrite throws
                // if the target name already exists, in which case the original stays in place and
                // the exception is only logged.
                File.Copy(entryFile.Text, entryFile.Text + "_" + data);

                File.Delete(entryFile.Text);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }

            // Runs on the GTK loop via Invoke. It clears the flag, re-enables the inputs, reports
            // success and closes both windows.
            Application.Invoke((a, b) =>
            {
                MainWindow.FCONTA_FLAG = false;
                ControlButtons(true);
                MessageDG.ShowSuccess(this, Constant.ApplicationName, Language.Translate(14390));

                ItemsSelectionWT.GetInstance().DialogDestroy();
                this.Destroy();
            });
        }

        /// <summary>
        /// Runs on the worker thread. Progress is reported through ItemStockProgress, which
        /// HandleItemStockProgress forwards to the label.
        /// </summary>
        void HandleDoWork(object sender, DoWorkEventArgs e)
        {
            bgwControl = false;
            ItemStockProvider provider = new ItemStockProvider();
            provider.ItemStockProgress += HandleItemStockProgress;
            provider.UpdateItemStockFromStockOrders();
            // Reached only if UpdateItemStockFromStockOrders returns without throwing. A thrown
            // exception leaves the flag false for the completion handler.
            bgwControl = true;
        }

        /// <summary>
        /// Raised from the worker thread, so the label update is marshalled onto the GTK loop with
        /// Application.Invoke.
        /// </summary>
        void HandleItemStockProgress(object sender, ItemStockProvider.ProgressInfoEvent e)
        {
            Application.Invoke((a, b) =>
            {
                labelProgress.Text = Language.Translate(20361) + " (" + e.CurrentValue.ToString() + "/" + e.MaxValue.ToString() + ")";
            });
        }

        /// <summary>
        /// Enables or disables the Ok, Cancel and Find buttons, both combos and the file entry
        /// together. Re-enabling also clears the progress label.
        /// </summary>
        private void ControlButtons(bool activate)
        {
            buttonOk.Sensitive = activate;
            buttonCancel.Sensitive = activate;
            buttonFind.Sensitive = activate;
            comboEntranceSeries.Sensitive = activate;
            comboEntranceDocuments.Sensitive = activate;
            entryFile.Sensitive = activate;
            if (activate)
            {
                Application.Invoke((a, b) =>
                {
                    labelProgress.Text = "";
                });
            }
        }

        /// <summary>
        /// Opens a single-selection file chooser filtered to *.xls. Only an Accept response writes
        /// the path into entryFile, and the dialog is destroyed on every outcome.
        /// </summary>
        private void OnButtonFindClicked(XDctrButtonWT button)
        {
            FileChooserDialog fc = new FileChooserDialog(Language.Translate(20174),
                                this,
                                FileChooserAction.Open);
            fc.Modal = true;
            fc.TransientFor = this;
            fc.TypeHint = Gdk.WindowTypeHint.Dialog;
            fc.AddButton(Gtk.Stock.Cancel, Gtk.ResponseType.Cancel);
            fc.AddButton(Gtk.Stock.Open, Gtk.ResponseType.Accept);
            fc.Filter = new Gtk.FileFilter();
            fc.Filter.AddPattern("*.xls");
            fc.SelectMultiple = false;
            if (fc.Run() == (int)ResponseType.Accept)
            {
                entryFile.Text = fc.Filename;
            }
            fc.Destroy();
         }

        private void OnButtonCancelClicked(object sender, EventArgs args)
        {
            this.Destroy();
        }


        /// <summary>
        /// Makes sure every ProductCode in the list exists as an item before documents reference
        /// it. Unknown codes are created and saved with the true flag. Known items are saved with
        /// false only when a field differs. It returns false at the first exception, and items
        /// saved before that point stay saved.
        /// </summary>
        private bool CreateOrUpdateItems(List<Stock> listStock)
        {
            ItemProvider provider = new ItemProvider();
            ItemBE currentItem = null;
            int i = 0;
            bool ok = false;
            // Rebuilds the item dictionary from current data so that the lookups below see every
            // existing item.
            GlobalVars.BuildItemsDictionary();
            try
            {
                for (i = 0; i < listStock.Count; i++)
                {
                    if (GlobalVars.GlobalDictionaryItems.ContainsKey(listStock[i].ProductCode))
                    {
                        currentItem = GlobalVars.GlobalDictionaryItems[listStock[i].ProductCode];
                    }
                    else
                    {
                        currentItem = null;
                    }

                    if (currentItem == null)
                    {
                        currentItem = new ItemBE();
                        currentItem.KeyId = listStock[i].ProductCode;
                        currentItem.GroupId = listStock[i].GroupId;
                        currentItem.Description = listStock[i].ProductDescription;
                        currentItem.StockType = (int)listStock[i].ProductCategory;
                        currentItem.PurchaseNetPrice = listStock[i].PurchaseNetPrice;
                        currentItem.StockControl = true;
                        currentItem.Barcode = listStock[i].ProductNumberCode;
                        provider.Save(currentItem, true);
                        GlobalVars.GlobalListItemBE.Add(currentItem);
                        GlobalVars.GlobalDictionaryItems[listStock[i].ProductCode] = currentItem;
                        // New items are added to GlobalListItemBE and GlobalDictionaryItems, so a
                        // ProductCode repeated in the file (e.g. counted on two dates) matches the
                        // item created for its first row.
                        DataOperationsManager.OnCreate(currentItem);
                    }
                    else
                    {
                        // Reset for each row so that a save happens only when this row changed at
                        // least one field.
                        ok = false;

                        if (currentItem.Discontinued != listStock[i].Discontinued)
                        {
                            currentItem.Discontinued = listStock[i].Discontinued;
                            ok = true;
                        }
                        // The price is replaced only when the file gives a positive value, so 0 or
                        // a negative price keeps the stored one. Discontinued, StockType and
                        // Barcode are overwritten whenever they differ.
                        if (listStock[i].PurchaseNetPrice > 0 && currentItem.PurchaseNetPrice != listStock[i].PurchaseNetPrice)
                        {
                            currentItem.PurchaseNetPrice = listStock[i].PurchaseNetPrice;
                            ok = true;
                        }
                        if (currentItem.StockType != (int)listStock[i].ProductCategory)
                        {
                            currentItem.StockType = (int)listStock[i].ProductCategory;
                            ok = true;
                        }
                        if (currentItem.Barcode != listStock[i].ProductNumberCode)
                        {
                            currentItem.Barcode = listStock[i].ProductNumberCode;
                            ok = true;
                        }

                        if (ok)
                        {
                            provider.Save(currentItem, false);
                            DataOperationsManager.OnUpdate(currentItem);
                        }
                    }
                }

                // A second rebuild after the loop, so the dictionary reflects the saved items
                // before documents are generated.
                GlobalVars.BuildItemsDictionary();
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                // Reports the failing row as i + 1, so the first list entry shows as 1.
                MessageDG.ShowError(this, Constant.ApplicationName, Language.Translate(20363) + (i + 1).ToString());
                return false;
            }
        }



        /// <summary>
        /// Builds and saves one inventory-in document from a day's rows. doneIn stays empty on
        /// success and otherwise holds a message for the caller. It throws when no entity with
        /// KeyId "0" exists, and the caller's catch handles that.
        /// </summary>
        public void GenerateInventoryDocumentsFromStockList(List<Stock> listStock, XConfigDocumentsTypesBE inDocumentType, XConfigDocumentsSeriesBE inSerie, out string doneIn)
        {
            doneIn = "";

            SalesDocumentManager business = new SalesDocumentManager(Db.CurrentDatabase.Clone(), EDocumentType.InventoryIn);
            SalesDocumentDetailManager salesDocumentDetailManager = new SalesDocumentDetailManager(business, true);

            // Init with the chosen type and series ids comes before the warehouse, creation date,
            // salesman and account are set on the manager.
            business.Init(inDocumentType.Id, inSerie.Id);

            business.DefaultWarehouseId = IniFile.TerminalConfiguration.DefaultWarehouseId;
            // The document's creation date is the session date, while each line's entry date and
            // tax point date come from the row's CheckDate.
            business.CurrentDocument.CreateDate = GlobalVars.SessionDate;
            business.SetSalesmanId(GlobalVars.GlobalEmployeeNumber);

            // The document account is built from the entity whose KeyId is "0". SingleOrDefault
            // also throws if more than one entity has that key.
            Entity _entity = GlobalVars.GlobalListEntity.SingleOrDefault(o => o.KeyId == "0");
            if (_entity == null)
                throw new Exception(Language.Translate(20377));

            Account account = new Account();

            account.KeyId = _entity.KeyId;
            account.Name = _entity.Name;

            business.SetAccount(account);

            ItemBE tmpItem = null;

            for (int i = 0; i < listStock.Count; i++)
            {
                Application.Invoke((a, b) =>
                {
                    labelProgress.Text = Language.Translate(20366) + " (" + (i + 1).ToString() + "/" + listStock.Count.ToString() + ")";
                });
                while (Application.EventsPending())
                {
                    Application.RunIteration();
                }

                try
                {
                    // The dictionary indexer throws for a code that is missing. The catch below
                    // logs the code and the exception, skips that row and carries on with the
                    // remaining lines.
                    tmpItem = GlobalVars.GlobalDictionaryItems[listStock[i].ProductCode];

                    if (tmpItem != null)
                    {
                        // Each line follows the same sequence: initialise the detail, set the
                        // item, quantity and price, stamp the count date, then commit it to the
                        // document.
                        salesDocumentDetailManager.Init(false, true);

                        salesDocumentDetailManager.SetItem(tmpItem, false, false, false, false, true, string.Empty, true);

                        salesDocumentDetailManager.SetQuantity(listStock[i].Quantity, true, true);

                        salesDocumentDetailManager.SetPrice(listStock[i].PurchaseNetPrice);
                        salesDocumentDetailManager.CurrentDetail.SystemEntryDate = listStock[i].CheckDate;

                        salesDocumentDetailManager.SetTaxPointDate(listStock[i].CheckDate);

                        salesDocumentDetailManager.Commit(false, true, true);
                    }
                }
                catch (Exception ex)
                {
                    Log.Write(listStock[i].ProductCode);
                    Log.Write(ex);
                }
            }

            Application.Invoke((a, b) =>
            {
                labelProgress.Text = Language.Translate(33490) + "...";
            });
            while (Application.EventsPending())
            {
                Application.RunIteration();
            }
            try
            {
                // Totals are calculated before validation and saving.
                business.Calculate();
                // When Validate returns false, Save is not called and doneIn holds a message.
                if (!business.Validate() || !business.Save())
                {
                    doneIn = Language.Translate(30392);
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                doneIn = ex.Message;
            }
        }
    }
}
