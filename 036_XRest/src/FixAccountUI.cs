/*
 * Provides a modal maintenance window where the user ticks repair tasks and then runs them on a
 * worker thread. MyBuild lays out four option checkboxes and two date pickers in one notebook tab,
 * and the toggle handlers enable Execute when the checking account, VAT or index option is ticked.
 * After a yes/no confirmation, OnButtonExecuteClicked disables both buttons, shows the spinner
 * dialog and starts a thread. That thread runs each ticked task in a fixed order: checking
 * accounts, VAT, Id renumbering, stock. Widget changes from the thread go through
 * Gtk.Application.Invoke, and the last queued call closes the spinner and re-enables the buttons.
 */
using System;
using System.Data;
using Gtk;
using Gdk;
using RalnoRa.Data;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
    public class FixAccountUI : Gtk.Window
    {
        private Gtk.Fixed mainFixed;
        private Gtk.VBox mainVbox;
        /// <summary>
        /// Spinner dialog created by ShowSpin; it is null whenever no spinner is open, and
        /// DestroySpin relies on that.
        /// </summary>
        private Gtk.Dialog dialog;
        private Gtk.CheckButton chkCheckingAccount;
        private Gtk.CheckButton chkVat;
        private Gtk.CheckButton chkIndex;
        private Gtk.CheckButton chkStock;
        /// <summary>
        /// Start day for Id renumbering: rows created on or after this day are renumbered.
        /// </summary>
        private XDctrDateCalendarWT txtDate;
        private XDctrButtonWT buttonClose;
        private XDctrButtonWT buttonExecute;
        /// <summary>
        /// Date passed to the VAT repair.
        /// </summary>
        private XDctrDateCalendarWT txtTaxDate;
        private Gtk.Window parentWindow;

        /// <summary>
        /// Builds the widgets before setting the window properties, so ShowAll at the end shows the
        /// whole tree. The window is modal, transient for the parent, undecorated and kept centred.
        /// </summary>
        public FixAccountUI(Gtk.Window parent) : base(Gtk.WindowType.Toplevel)
        {
            MyBuild();
            parentWindow = parent;
            Modal = true;
            TypeHint = WindowTypeHint.Dialog;
            TransientFor = parentWindow;
            Decorated = false;
            WindowPosition = WindowPosition.CenterAlways;
            ShowAll();
        }

        /// <summary>
        /// Builds a Fixed that holds a padded VBox, with a notebook tab of options above a row of
        /// OK and Cancel buttons, then wires the handlers. Both date pickers start at the session
        /// date.
        /// </summary>
        private void MyBuild()
        {
            // These requests are replaced near the end of MyBuild, so the window ends up 550 wide
            // by 260 tall.
            HeightRequest = 550;
            WidthRequest = 260;

            mainFixed = new Gtk.Fixed();
            SkinUtilsUI.Background.SetFixedBackgroundColor(mainFixed, 550, 260);
            mainFixed.Name = "mainFixed";

            mainVbox = new VBox();
            mainVbox.WidthRequest = 550;
            mainVbox.HeightRequest = 260;
            mainVbox.Spacing = 10;
            mainVbox.BorderWidth = 15;
            mainVbox.Name = "mainVBox";

            mainFixed.Put(mainVbox, 0, 0);

            // All four options sit in this single notebook tab.
            var notebookWindows = new NotebookXD();
            notebookWindows.CanFocus = true;

            Gtk.VBox vbox1 = new VBox();
            vbox1.Name = "vbox1";

            chkCheckingAccount = new CheckButton();
            chkCheckingAccount.Label = Language.Translate(14318);
            vbox1.PackStart(chkCheckingAccount, false, false, 3);

            chkVat = new CheckButton();
            chkVat.Label = Language.Translate(14324);

            // Each dated option shares a row with its picker: the checkbox is packed from the left
            // and the date picker from the right.
            HBox hboxTax = new HBox();
            txtTaxDate = new XDctrDateCalendarWT();
            txtTaxDate.CalendarSize = XDctrDateCalendarWT.CalendarSizes.Normal;
            txtTaxDate.Value = GlobalVars.SessionDate;

            hboxTax.PackStart(chkVat, false, false, 0);
            hboxTax.PackEnd(txtTaxDate, false, false, 2);
            vbox1.PackStart(hboxTax, false, false, 0);

            HBox hboxDate = new HBox();
            chkIndex = new CheckButton();
            chkIndex.Label = Language.Translate(14319);
            hboxDate.PackStart(chkIndex, false, false, 0);
            txtDate = new XDctrDateCalendarWT();
            txtDate.CalendarSize = XDctrDateCalendarWT.CalendarSizes.Normal;
            txtDate.Value = GlobalVars.SessionDate;
            hboxDate.PackEnd(txtDate, false, false, 0);
            vbox1.PackStart(hboxDate, false, false, 2);

            chkStock = new CheckButton();
            chkStock.Label = Language.Translate(14323);
            vbox1.PackStart(chkStock, false, false, 3);

            notebookWindows.AddNewTab(Language.Translate(14320), null, vbox1);

            mainVbox.PackStart(notebookWindows, false, false, 3);

            HBox hbox3 = new HBox();

            buttonClose = new XDctrButtonWT(ButtonType.Cancel);

            buttonExecute = new XDctrButtonWT(ButtonType.Ok);

            // PackEnd fills from the right, so Cancel ends up rightmost with OK to its left.
            hbox3.PackEnd(buttonClose, false, false, 3);
            hbox3.PackEnd(buttonExecute, false, false, 3);

            // Packed with expand and fill, so the button row takes the leftover height below the
            // notebook.
            mainVbox.PackStart(hbox3, true, true, 3);

            // Checkbox toggles recompute Execute's state; the buttons use their own clicked
            // delegate type.
            this.chkCheckingAccount.Toggled += new System.EventHandler(this.OnChkCheckingAccountToggled);
            this.chkVat.Toggled += new System.EventHandler(this.OnChkVatToggled);
            this.chkIndex.Toggled += new System.EventHandler(this.OnChkIndexToggled);
            this.buttonClose.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(this.OnButtonCloseClicked);
            this.buttonExecute.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(this.OnButtonExecuteClicked);

            this.WidthRequest = 550;
            this.HeightRequest = 260;
            this.Add(mainFixed);
        }

        /// <summary>
        /// Rebuilds the customer checking account rows and balances. Databases other than SQLite
        /// delegate to CheckingAccountCustomerProvider on a cloned connection, while SQLite runs
        /// the scripts below. Errors are logged and the spinner closed, but the calling thread
        /// still goes on to the other ticked tasks.
        /// </summary>
        private void VerifyCustomersCheckingAccount()
        {
            try
            {
                if (IniFile.DbType != DbTypes.SQLITE)
                {
                    new CheckingAccountCustomerProvider(Db.CurrentDatabase.Clone()).RebuildEntityCheckingAccount();
                }
                else
                {
                    // Single quotes in the translated suffix are doubled so it stays inside a
                    // valid SQL literal; for example, O'X becomes O''X. A null translation becomes
                    // an empty suffix.
                    string descriptionSuffix = (Language.Translate(40064) ?? string.Empty).Replace("'", "''");
                    // Deletes generated rows (InternalNumber 0 or NULL) and then reinserts them
                    // with InternalNumber 0, so a rerun replaces them instead of adding
                    // duplicates; rows with other InternalNumber values stay. The three sources
                    // are document headers with one row per matching payment line, manual headers
                    // using the header's payment type, and non-deleted receipts. Only document
                    // types with a nonzero CheckingAccountFlow and entities other than '0' are
                    // taken. Flow 1 gives type 'D' and flow 2 gives 'C'.
                    string script = @"DELETE
												  FROM CheckingAccountCustomers
												 WHERE InternalNumber = 0 
												       OR
												       InternalNumber IS NULL;

										INSERT INTO CheckingAccountCustomers ( 
											    CustomerKeyId,
											    CustomerName,
											    RegisterDate,
											    ExpirationDate,
											    DocNumber,
											    Description,
											    Total,
											    SerieId,
											    CurrencyId,
											    CurrencyRate,
											    DocumentTypeId,
											    InternalNumber,
											    Type,
                                                MovementType
											) 
											SELECT DH.EntityKeyId,
											       DH.EntityDescription,
											       DH.CloseDate,
											       DH.DueDate,
											       DH.Number,
											       Case When XDT.InvoiceType = 'RE' or XDT.InvoiceType = 'PF' Then " +
                                           (IniFile.DbType == DbTypes.MYSQL ? " Concat(XDT.Description," + "'" + descriptionSuffix + "')": 
										   "XDT.Description||'" + 
                                           descriptionSuffix +
                                           "'") +
										  @"    Else XDT.Description 
                                                   End AS Description,
											       IPD.Total as Total,
											       DH.SerieId,
											       DH.CurrencyId,
											       DH.CurrencyRate,
											       DH.DocumentTypeId,
											       0,
											       ( CASE
											                WHEN XDT.CheckingAccountFlow = 1 THEN( 'D' ) 
											                WHEN XDT.CheckingAccountFlow = 2 THEN( 'C' ) 
											                ELSE '' 
											       END ) AS Type,
                                                   Case When XDT.InvoiceType = 'RE' or XDT.InvoiceType = 'PF' Then 1
                                                         Else 0
                                                    End AS MovementType
											  FROM documentsheaders AS DH
												   LEFT JOIN InvoicePaymentDetails as IPD ON DH.Number = IPD.InvoiceNumber 
												   			and DH.SerieId = IPD.SerieId 
												   			and DH.DocumentTypeId = IPD.DocumentTypeId 
											       LEFT JOIN XConfigDocumentsTypes AS XDT
											              ON DH.DocumentTypeId = XDT.Id
											       LEFT JOIN XConfigPaymentTypes
											              ON IPD.PaymentTypeId = XConfigPaymentTypes.Id
											 WHERE XDT.CheckingAccountFlow != 0 
											       AND
											       DH.EntityKeyId != '0' 
											       AND
											       XConfigPaymentTypes.SendToCheckingAccount = 1;

											INSERT INTO CheckingAccountCustomers ( 
											    CustomerKeyId,
											    CustomerName,
											    RegisterDate,
											    ExpirationDate,
											    DocNumber,
											    Description,
											    Total,
											    SerieId,
											    CurrencyId,
											    CurrencyRate,
											    DocumentTypeId,
											    InternalNumber,
											    Type 
											) 
											SELECT DH.EntityKeyId,
											       DH.EntityDescription,
											       DH.CloseDate,
											       DH.DueDate,
											       DH.Number,
											       XDT.Description AS Description,
											       IPD.Total as Total,
											       DH.SerieId,
											       DH.CurrencyId,
											       DH.CurrencyRate,
											       DH.DocumentTypeId,
											       0,
											       ( CASE
											                WHEN XDT.CheckingAccountFlow = 1 THEN( 'D' ) 
											                WHEN XDT.CheckingAccountFlow = 2 THEN( 'C' ) 
											                ELSE '' 
											       END ) AS Type
											  FROM docheadersManual AS DH
												   LEFT JOIN InvoicePaymentDetails as IPD ON DH.Number = IPD.InvoiceNumber 
												   			and DH.SerieId = IPD.SerieId 
												   			and DH.DocumentTypeId = IPD.DocumentTypeId 
											       LEFT JOIN XConfigDocumentsTypes AS XDT
											              ON DH.DocumentTypeId = XDT.Id
											       LEFT JOIN XConfigPaymentTypes
											              ON DH.PaymentType = XConfigPaymentTypes.Id
											 WHERE XDT.CheckingAccountFlow != 0 
											       AND
											       DH.EntityKeyId != '0' 
											       AND
											       XConfigPaymentTypes.SendToCheckingAccount = 1;

											INSERT INTO CheckingAccountCustomers ( 
											    CustomerKeyId,
											    CustomerName,
											    RegisterDate,
											    ExpirationDate,
											    DocNumber,
											    Description,
											    Total,
											    SerieId,
											    CurrencyId,
											    CurrencyRate,
											    DocumentTypeId,
											    InternalNumber,
											    Type 
											) 
											SELECT EntityKeyId,
											       EntityDescription,
											       CreationDate AS CloseDate,
											       CreationDate AS DueDate,
											       Number,
											       XDT.Description AS Description,
											       ( Total + DiscountValue ) AS Total,
											       SerieId,
											       CurrencyId,
											       CurrencyRate,
											       DocumentTypeId,
											       0,
											       ( CASE
											                WHEN XDT.CheckingAccountFlow = 1 THEN( 'D' ) 
											                WHEN XDT.CheckingAccountFlow = 2 THEN( 'C' ) 
											                ELSE '' 
											       END ) AS Type
											  FROM receiptsheaders AS DR
											       LEFT JOIN XConfigDocumentsTypes AS XDT
											              ON DR.DocumentTypeId = XDT.Id
											 WHERE XDT.CheckingAccountFlow != 0 
											       AND
											       DR.EntityKeyId != '0' and DR.Deleted = 0;";

                    // Runs the delete and all three inserts as one command string.
                    Db.CurrentDatabase.ExecuteCommand(script);

                    // Recomputes each entity's balance as the sum of its rows: rounded 'C' totals
                    // are added and rounded 'D' totals are subtracted. For example, C 100.00 and D
                    // 30.004 give 100.00 - 30.00 = 70.00. An entity with no rows gets the SUM of
                    // an empty set, which SQL returns as NULL.
                    script = @"UPDATE Entities
                                                   SET balance =( 
                                                           SELECT sum( CASE
                                                                       WHEN Type = 'C' THEN( (Round((Total + 0.000000),2) )) 
                                                                       WHEN Type = 'D' THEN( ( -1 ) * ( Round((Total + 0.000000),2) )  )  
                                                                       ELSE 0.000000 
                                                                  END )  AS TotalAccountCredit
                                                             FROM CheckingAccountCustomers AS CAC
                                                            WHERE CAC.CustomerKeyId = Entities.KeyId 
                                                       );";

                    Db.CurrentDatabase.ExecuteCommand(script);
                }
            }
            catch(Exception ex)
            {
                // DestroySpin is queued to the GTK thread. Because it nulls the dialog field, the
                // worker's final call to it later does nothing.
                Gtk.Application.Invoke(delegate (object sender, EventArgs e) { DestroySpin(); });
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Runs the VAT repair from the chosen tax date. Failures are logged and the spinner
        /// closed, and the worker continues with the next task.
        /// </summary>
        private void VerifyDocumentsVat()
        {
            DateTime date = txtTaxDate.Value;
            try
            {
                Function.FixDocumentsVat(date, 0, 0, 0);
            }
            catch (Exception ex)
            {
                Gtk.Application.Invoke(delegate (object sender, EventArgs e) { DestroySpin(); });
                Log.Write(ex);
            }
        }
        /// <summary>
        /// Renumbers Id in each listed table so that rows created on or after txtDate get
        /// consecutive Ids, starting from the smallest Id in that range. For example, Ids 5, 9 and
        /// 12 become 5, 6 and 7. On SQLite a VACUUM follows to compact the file. A failure stops
        /// the remaining tables and shows an error.
        /// </summary>
        private void VerifyDatabaseIds()
        {
            System.Collections.Generic.List<string> tables = new System.Collections.Generic.List<string>();
            tables.Add("DocumentsHeaders");
            tables.Add("DocumentsBodys");
            tables.Add("DocumentsHeadersSub");
            tables.Add("DocumentsBodysSub");
            tables.Add("DocBodysManual");
            tables.Add("DocHeadersCanceled");
            tables.Add("DocBodysCanceled");
            try
            {
                foreach (string table in tables)
                {
                    // The date literal is a zero-padded four-digit year with two-digit month and
                    // day plus a midnight time, which date() reduces to the day for the
                    // comparison. Ordering by Id keeps the new numbers in the old order.
                    string script = @"select id from " + table +
                        @" where date(CreationDate) >= date('" + 
                        txtDate.Value.Year.ToString("0000")+"-"+
                        txtDate.Value.Month.ToString("00")+"-"+
                        txtDate.Value.Day.ToString("00")+" 00:00:00') order by Id";

                    DataTable dtDocs = Db.CurrentDatabase.GetDataTable(script);
                    if (dtDocs != null)
                    {
                        string sql = "";
                        int rowId = 0;
                        if (dtDocs.Rows.Count > 0)
                        {
                            // The first row holds the smallest Id and serves as the base. With no
                            // rows the base stays 0 and the loop below does not run.
                            rowId = Convert.ToInt32(dtDocs.Rows[0][0].ToString());
                        }

                        for (int i = 0; i < dtDocs.Rows.Count; i++)
                        {
                            // Each row gets the base plus its position. Because the old Ids
                            // ascend, row i's new Id is never above its old one, and each update
                            // is sent on its own.
                            sql = "update " + table + " set Id = " + (i + rowId).ToString() +
                                " where Id= " + dtDocs.Rows[i][0].ToString() + ";";
                            Db.CurrentDatabase.ExecuteCommand(sql);
                        }
                    }
                }
                
                if (IniFile.DbType == DbTypes.SQLITE)
                {
                    Db.CurrentDatabase.ExecuteCommand("VACUUM;");
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                // The spinner removal and the error message are queued to the GTK thread because
                // this method runs on the worker.
                Gtk.Application.Invoke(delegate (object sender, EventArgs e)
                {
                    DestroySpin();
                    MessageDG.ShowError(this, Constant.ApplicationName, Language.Translate(14322));
                });
            }
        }

        protected void OnChkIndexToggled(object sender, EventArgs e)
        {
            VerifyButtonExecuteState();
        }

        protected void OnChkVatToggled(object sender, EventArgs e)
        {
            VerifyButtonExecuteState();
        }

        protected void OnChkCheckingAccountToggled(object sender, EventArgs e)
        {
            VerifyButtonExecuteState();
        }
        
        /// <summary>
        /// Enables Execute when at least one of the checking account, index or VAT options is
        /// ticked. The stock option has no toggle handler, so it does not change this state.
        /// </summary>
        private void VerifyButtonExecuteState()
        {
            if (chkCheckingAccount.Active || chkIndex.Active || chkVat.Active)
            {
                buttonExecute.Sensitive = true; 
            }
            else
            {
                buttonExecute.Sensitive = false;
            }
        }

        protected void OnButtonCloseClicked(XDctrButtonWT button)
        {
            Destroy();
        }

        /// <summary>
        /// Asks for confirmation first. It then disables both buttons and shows the spinner before
        /// starting the worker, so neither button can be pressed during the run.
        /// </summary>
        protected void OnButtonExecuteClicked(XDctrButtonWT button)
        {
            if (MessageDG.ShowQuestionYesNo(this, Constant.ApplicationName, Language.Translate(14321)) == MessageDG.MessageResponse.No) return;
            buttonClose.Sensitive = false;
            buttonExecute.Sensitive = false;
            ShowSpin();
            // The worker reads each checkbox and runs the ticked tasks in sequence. After each
            // task, its checkbox is cleared through Application.Invoke so the widget is changed on
            // the GTK main loop.
            System.Threading.Thread thread = new System.Threading.Thread(delegate (object o)
            {
                if (this.chkCheckingAccount.Active)
                {
                    this.VerifyCustomersCheckingAccount();
                    Gtk.Application.Invoke(delegate (object sender, EventArgs e)
                    {
                        this.chkCheckingAccount.Active = false;
                    });
                }
                if (this.chkVat.Active)
                {
                    this.VerifyDocumentsVat();
                    Gtk.Application.Invoke(delegate (object sender, EventArgs e)
                    {
                        this.chkVat.Active = false;
                    });
                }
                if (this.chkIndex.Active)
                {
                    this.VerifyDatabaseIds();
                    Gtk.Application.Invoke(delegate (object sender, EventArgs e)
                    {
                        this.chkIndex.Active = false;
                    });
                }
                if (this.chkStock.Active)
                {
                    // Stock rebuild errors are only logged, with no spinner change or message.
                    try
                    {
                        new ItemStockProvider().RebuildItemStockOrders(DateTime.MinValue);
                    }
                    catch (Exception ex)
                    {
                        Log.Write(ex);
                    }
                    Gtk.Application.Invoke(delegate (object sender, EventArgs e)
                    {
                        this.chkStock.Active = false;
                    });
                }
                // Queued after every task's checkbox update, this closes the spinner and
                // re-enables both buttons whether or not any task failed.
                Gtk.Application.Invoke(delegate (object sender, EventArgs e)
                {
                    DestroySpin();
                    buttonClose.Sensitive = true;
                    buttonExecute.Sensitive = true;
                });
            });
            thread.Start();
        }
        /// <summary>
        /// Opens a modal, undecorated dialog over this window, with an animated spinner image and a
        /// translated label, sized and placed through ViewUtils scaling. The dialog is kept in the
        /// field so DestroySpin can close it.
        /// </summary>
        public void ShowSpin()
        {
            dialog = new Gtk.Dialog();
            dialog.Modal = true;
            dialog.TransientFor = this;
            dialog.TypeHint = WindowTypeHint.Dialog;
            dialog.SetSizeRequest(ViewUtils.scale(300), ViewUtils.scaleHeight(149));
            Gtk.Fixed fixedT = new Gtk.Fixed();
            dialog.VBox.Add(fixedT);
            SkinUtilsUI.Background.SetFixedBackgroundColor(fixedT, ViewUtils.scale(300), ViewUtils.scaleHeight(150));
            Gtk.Image image = new Gtk.Image();
            image.PixbufAnimation = new Gdk.PixbufAnimation(Constant.PathImageControls + "spinner.gif");
            image.Show();
            dialog.Decorated = false;
            dialog.Modal = true;
            dialog.Opacity = 50;
            dialog.WindowPosition = WindowPosition.CenterAlways;
            fixedT.Put(image, ViewUtils.scale(112), ViewUtils.scaleHeight(30));
            fixedT.ShowAll();
            Pango.FontDescription fdesc = Pango.FontDescription.FromString("Sans " + ViewUtils.scale(10));
            Gtk.Label lbl = new Gtk.Label();
            lbl.ModifyFont(fdesc);
            lbl.Text = Language.Translate(2044);
            fixedT.Put(lbl, ViewUtils.scale(30), ViewUtils.scaleHeight(110));
            dialog.ShowAll();
        }
        /// <summary>
        /// Destroys and disposes the spinner dialog and clears the field. Calling it again, as the
        /// catch blocks and the worker's final step may do, then does nothing.
        /// </summary>
        public void DestroySpin()
        {
            if (dialog != null)
            {
                dialog.Destroy();
                dialog.Dispose();
                dialog = null;
            }
        }
    }
}
