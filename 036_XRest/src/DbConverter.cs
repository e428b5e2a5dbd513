/*
 * Copies the SQLite database in use into a new MySQL database from a modal Gtk window.
 * HandleClicked drives the whole run. It tidies and stamps the SQLite data and keeps configuration
 * rows in memory. InitializeMySql then recreates the MySQL database and writes those rows,
 * ReadSchema builds one SELECT per table from the MySQL column lists, RestartSqlite reconnects to
 * SQLite, CreateCsvForCurrentDatabase dumps each table to a CSV file in the working folder, and
 * BulkSqlFromCsv loads those files into MySQL. The steps must run in that order, because each one
 * switches or relies on the global IniFile connection settings left by the step before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Gtk;
using RalnoRa;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.License;
using RalnoRa.GC.Widgets;
using RalnoRa.Exceptions;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;

namespace XRest 
{
    public class DbConverter : Gtk.Window
    {
		
		/// <summary>
		/// Progress dialog created by ShowSpin. Each ShowSpin call replaces this reference with a
		/// new dialog, and HandleClicked destroys it as soon as the step it covers returns.
		/// </summary>
		private Gtk.Dialog dialog;
		private Fixed fxMain;
		/// <summary>
		/// Text shown by the next ShowSpin call. HandleClicked sets it before each step so that the
		/// spinner names the step in progress.
		/// </summary>
		string functionStatus = "";
        Label lbTitle = new Label("SQLite -> MySQL");
        

        Label lbServer = new Label("MySQL Server: ");

        EntryXD txServer = new EntryXD();

        Label lbPort = new Label("MySQL Port: ");
        EntryXD txPort = new EntryXD();

        Label lbUser = new Label("MySQL Username: ");
        EntryXD txUser = new EntryXD();

        Label lbPass = new Label("MySQL Password: ");
        EntryXD txPass = new EntryXD();


        Label lbDatabase = new Label("MySQL Database name: ");
        EntryXD txDatabase = new EntryXD();


        XDctrButtonWT btStart = new XDctrButtonWT();
        XDctrButtonWT btExit = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Cancel);

        /// <summary>
        /// Connection values for the target MySQL server. HandleClicked replaces these initial
        /// values with the entry contents before any connection is made, and ConnectMySql copies
        /// them into IniFile.
        /// </summary>
        string MysqlServer = "localhost";
        int MysqlPort = 3306;

        /// <summary>
        /// Name of the SQLite database, read from IniFile.DbName before the switch to MySQL.
        /// RestartSqlite and every failure branch of HandleClicked write it back into IniFile so
        /// that the program reopens the SQLite data.
        /// </summary>
        string SqliteDatabase = "";
        string MysqlUser = "root";
        string MysqlPass = "";
        string MysqlDatabase = "xdimport";

        /// <summary>
        /// Configuration rows and their providers. HandleClicked reads the rows from SQLite into
        /// these fields, and InitializeMySql writes them into the recreated MySQL database after
        /// replacing several of the provider instances.
        /// </summary>
        XConfigBE xConfigEntity = new XConfigBE();
        XConfigMemoryHelper xConfigObject = new XConfigMemoryHelper();
        List<XConfigDocumentsTypesBE> xConfigDTList = new List<XConfigDocumentsTypesBE>();
        DocumentTypeProvider xConfigDTObject = new DocumentTypeProvider();
        List<PaymentTypeBE> paymentTypeList = new List<PaymentTypeBE>();
        PaymentTypeProvider ptProvider = new PaymentTypeProvider();
        TaxProvider xConfigTaxesObject = new TaxProvider();
        List<XConfigTaxesBE> taxesList = new List<XConfigTaxesBE>();
        TerminalBE terminalEntity = new TerminalBE();
        TerminalProvider terminalProvider = new TerminalProvider();
        List<ReportBE> reportList = new List<ReportBE>();
        DocumentCurrencyBE currencyEntity = new DocumentCurrencyBE();
        CurrencyProvider currencyProvider = new CurrencyProvider();
        ReportProvider reportObject = new ReportProvider();

        /// <summary>
        /// Builds a borderless modal window over the parent with a fixed layout: five labels on the
        /// left, five entries on the right at 40-unit vertical steps from 70 to 230, and Start and
        /// Exit buttons at 280. Widths and x positions go through ViewUtils.scale, and heights and
        /// y positions go through ViewUtils.scaleHeight.
        /// </summary>
        public DbConverter(Window parent) : base (WindowType.Toplevel)
        {

            WidthRequest = ViewUtils.scale(500);
            HeightRequest = ViewUtils.scaleHeight(350);

            WindowPosition = WindowPosition.CenterAlways;
            Modal = true;
            TypeHint = Gdk.WindowTypeHint.Dialog;
            this.TransientFor = parent;
            Decorated = false;

            fxMain = new Gtk.Fixed();
            fxMain.WidthRequest = ViewUtils.scale(500);
            fxMain.HeightRequest = ViewUtils.scaleHeight(350);
            SkinUtilsUI.Background.SetFixedBackgroundColor(fxMain, ViewUtils.scale(500), ViewUtils.scaleHeight(350)); 
            Add(fxMain);

            lbTitle.WidthRequest = ViewUtils.scale(440);
            lbTitle.HeightRequest = ViewUtils.scaleHeight(30);
            lbTitle.Xalign = 0.5f;
            SkinUtilsUI.Font.SetLabelFont(lbTitle);
            SkinUtilsUI.Font.SetLabelFontColor(lbTitle);
            fxMain.Put(lbTitle, ViewUtils.scale(20), ViewUtils.scaleHeight(20));

            lbServer.WidthRequest = ViewUtils.scale(225);
            lbServer.HeightRequest = ViewUtils.scaleHeight(30);
            lbServer.Xalign = 0f;
            SkinUtilsUI.Font.SetLabelFont(lbServer);
            SkinUtilsUI.Font.SetLabelFontColor(lbServer);
            fxMain.Put(lbServer, ViewUtils.scale(20), ViewUtils.scaleHeight(70));


            lbPort.WidthRequest = ViewUtils.scale(225);
            lbPort.HeightRequest = ViewUtils.scaleHeight(30);
            lbPort.Xalign = 0f;
            SkinUtilsUI.Font.SetLabelFont(lbPort);
            SkinUtilsUI.Font.SetLabelFontColor(lbPort);
            fxMain.Put(lbPort, ViewUtils.scale(20), ViewUtils.scaleHeight(110));

            lbUser.WidthRequest = ViewUtils.scale(225);
            lbUser.HeightRequest = ViewUtils.scaleHeight(30);
            lbUser.Xalign = 0f;
            SkinUtilsUI.Font.SetLabelFont(lbUser);
            SkinUtilsUI.Font.SetLabelFontColor(lbUser);
            fxMain.Put(lbUser, ViewUtils.scale(20), ViewUtils.scaleHeight(150));


            lbPass.WidthRequest = ViewUtils.scale(225);
            lbPass.HeightRequest = ViewUtils.scaleHeight(30);
            lbPass.Xalign = 0f;
            SkinUtilsUI.Font.SetLabelFont(lbPass);
            SkinUtilsUI.Font.SetLabelFontColor(lbPass);
            fxMain.Put(lbPass, ViewUtils.scale(20), ViewUtils.scaleHeight(190));

            lbDatabase.WidthRequest = ViewUtils.scale(225);
            lbDatabase.HeightRequest = ViewUtils.scaleHeight(30);
            lbDatabase.Xalign = 0f;
            SkinUtilsUI.Font.SetLabelFont(lbDatabase);
            SkinUtilsUI.Font.SetLabelFontColor(lbDatabase);
            fxMain.Put(lbDatabase, ViewUtils.scale(20), ViewUtils.scaleHeight(230));

            txServer.WidthRequest = ViewUtils.scale(225);
            txServer.HeightRequest = ViewUtils.scaleHeight(30);
            // The entries start with the same defaults as the MySQL fields, except the password
            // and database name, which come from Branding.CurrentBrand when one is set.
            txServer.Text = "localhost";
            fxMain.Put(txServer, ViewUtils.scale(255), ViewUtils.scaleHeight(70));

            txPort.WidthRequest = ViewUtils.scale(225);
            txPort.HeightRequest = ViewUtils.scaleHeight(30);
            txPort.Text = "3306";
            fxMain.Put(txPort, ViewUtils.scale(255), ViewUtils.scaleHeight(110));

            txUser.WidthRequest = ViewUtils.scale(225);
            txUser.HeightRequest = ViewUtils.scaleHeight(30);
            txUser.Text = "root";
            fxMain.Put(txUser, ViewUtils.scale(255), ViewUtils.scaleHeight(150));


            txPass.WidthRequest = ViewUtils.scale(225);
            txPass.HeightRequest = ViewUtils.scaleHeight(30);
            // Visibility false masks the typed characters of the password entry.
            txPass.Visibility = false;
            txPass.Text = (Branding.CurrentBrand == null ? "xd" : Branding.CurrentBrand.DefaultPassword);
            fxMain.Put(txPass, ViewUtils.scale(255), ViewUtils.scaleHeight(190));

            txDatabase.WidthRequest = ViewUtils.scale(225);
            txDatabase.HeightRequest = ViewUtils.scaleHeight(30);
            txDatabase.Text = (Branding.CurrentBrand == null ? "xd" : Branding.CurrentBrand.DefaultDbName);
            fxMain.Put(txDatabase, ViewUtils.scale(255),  ViewUtils.scaleHeight(230));

            btStart.WidthRequest = ViewUtils.scale(150);
            btStart.HeightRequest = ViewUtils.scaleHeight(50);
            btStart.Text = "Start";
            // Start runs the whole conversion inside HandleClicked on the UI thread. Exit only
            // closes this window.
            btStart.Clicked += HandleClicked;
            fxMain.Put(btStart, ViewUtils.scale(80), ViewUtils.scaleHeight(280));

            btExit.WidthRequest = ViewUtils.scale(150);
            btExit.HeightRequest = ViewUtils.scaleHeight(50);            
            btExit.Text = "Exit";
            btExit.Clicked += HandleExit;
            fxMain.Put(btExit, ViewUtils.scale(255), ViewUtils.scaleHeight(280));

            ShowAll();

        }

        /// <summary>
        /// Closes the window without changing IniFile or either database.
        /// </summary>
        void HandleExit(XDctrButtonWT button)
        {
            this.Destroy();
        }

        /// <summary>
        /// Runs the conversion end to end on the UI thread. It refuses to run unless the configured
        /// database is SQLite and the stored version is not above the threshold. It then validates
        /// the form and prepares the SQLite data in place. Next it chains InitializeMySql,
        /// ReadSchema, RestartSqlite, CreateCsvForCurrentDatabase and BulkSqlFromCsv, starting each
        /// one only after the previous one returned 1. A failing step shows a message and writes
        /// the SQLite settings back to IniFile. Success saves the MySQL settings and quits the
        /// application.
        /// </summary>
        void HandleClicked(XDctrButtonWT button)
        {
            if (IniFile.DbType != DbTypes.SQLITE)
            {
                MessageDG.ShowInfo(this, "XD", "Este conversor não suporta o tipo de base de dados configurado no seu sistema.");
                this.Destroy();
                return;
            }

            // A stored version above this value aborts with a translated exclamation and closes
            // the window before any database is changed.
            if (GlobalVars.GlobalXConfigBE.Version > 2.437m)
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(20353));
                this.Destroy();
                return;
            }
            int port = 3306;

            // All five entries must be filled and the port must parse as an int. Otherwise nothing
            // is changed and only the message in the final else is shown; for example, a port of
            // 33o6 fails TryParse and the form stays open. Because the password entry is also
            // checked for length, an empty MySQL password cannot be used from this form.
            if (
                int.TryParse(txPort.Text, out port) &&
                txServer.Text.Length > 0 &&
                txUser.Text.Length > 0 &&
                txPass.Text.Length > 0 &&
               txDatabase.Text.Length > 0
                )
            {
                MysqlServer = txServer.Text;
                MysqlPort = port;
                MysqlUser = txUser.Text;
                MysqlPass = txPass.Text;
                MysqlDatabase = txDatabase.Text;                
                // Read before ConnectMySql overwrites IniFile.DbName, so the SQLite name can be
                // restored after the switch or after a failure.
                SqliteDatabase = IniFile.DbName;

                // migrar info do Config e das taxas
                // config 
                xConfigEntity = xConfigObject.Get(IniFile.ConfigID);

                // Chooses the business model stored with the configuration copied to MySQL, based
                // on SolroMex.ClientCountryCode. Each listed country maps to one model, and GB and
                // every unlisted country both end up with EN_UK. For example, a code equal to
                // CountryCode.BR gives BR_SPAULO.
                if (SolroMex.ClientCountryCode == (uint)CountryCode.PT)
                {
                    xConfigEntity.BizModel = BusinessModel.PT_AT;
                }
                else if (SolroMex.ClientCountryCode == (uint)CountryCode.BR)
                {
                    xConfigEntity.BizModel = BusinessModel.BR_SPAULO;
                }
                else if (SolroMex.ClientCountryCode == (uint)CountryCode.ES)
                {
                    xConfigEntity.BizModel = BusinessModel.ES_ES;
                }
                else if (SolroMex.ClientCountryCode == (uint)CountryCode.AO)
                {
                    xConfigEntity.BizModel = BusinessModel.PT_AO;
                }
                else if (SolroMex.ClientCountryCode == (uint)CountryCode.IT)
                {
                    xConfigEntity.BizModel = BusinessModel.IT_IT;
                }
                else if (SolroMex.ClientCountryCode == (uint)CountryCode.GB)
                {
                    xConfigEntity.BizModel = BusinessModel.EN_UK;
                }
                else if (SolroMex.ClientCountryCode == (uint)CountryCode.MZ)
                {
                    xConfigEntity.BizModel = BusinessModel.PT_MZ;
                }
                else
                {
                    xConfigEntity.BizModel = BusinessModel.EN_UK;
                }


                // The terminal description is shortened in SQLite before the terminal row is read
                // on the next line, so the in-memory copy saved to MySQL already holds the
                // shortened text.
                Db.CurrentDatabase.ExecuteCommand(@"
                        update xconfigterminals 
                            set
                                Description = (select substr(ifnull(Description,''),0,15) from xconfigterminals);
                    ");
                // These rows are read while the connection is still SQLite, and InitializeMySql
                // writes them into MySQL after the database is recreated. Because they are read
                // now, the cleanup statements further down change only what goes into the CSV
                // export, not these copies.
                terminalEntity = terminalProvider.Get(IniFile.Terminal);

                xConfigDTList = xConfigDTObject.GetAll();
                paymentTypeList = ptProvider.GetAll();
                // Only the currency with id 1 is carried across through currencyEntity.
                currencyEntity = currencyProvider.Get(1);

                reportList = reportObject.GetDicAllReports().Values.ToList();
                taxesList = xConfigTaxesObject.GetAll();

                // Body rows with a null or zero currency rate get a rate of 1 before export.
                Db.CurrentDatabase.ExecuteCommand("update DocumentsBodys set CurrencyRate = 1 where CurrencyRate is null or CurrencyRate = 0;");
                // A date earlier than the cutoff is replaced by the other date of the same row.
                // CreationDate takes CloseDate first, and then CloseDate takes the possibly
                // repaired CreationDate. If both dates were below the cutoff, both stay below it
                // after these two statements.
                Db.CurrentDatabase.ExecuteCommand("update DocumentsBodys set CreationDate = CloseDate where date(CreationDate) < date('1900-01-01');");
                Db.CurrentDatabase.ExecuteCommand("update DocumentsBodys set CloseDate = CreationDate where date(CloseDate) < date('1900-01-01');");
                // Date columns in several tables are filled with one fixed default timestamp
                // wherever date() returns NULL, which in SQLite covers both NULL and text it
                // cannot read as a date. In Entities, LastPurchase and DateOfBirth are filled only
                // for EntityType 0 rows, while CustomercardExpirationDate is filled for every row.
                Db.CurrentDatabase.ExecuteCommand("update DocumentsBodysDeleted set DeletedDate = '2013-01-01 00:00:00' where date(DeletedDate) is NULL");
                Db.CurrentDatabase.ExecuteCommand("update XConfigTerminalVersion set VersionDate = '2013-01-01 00:00:00' where date(VersionDate) is NULL");
                Db.CurrentDatabase.ExecuteCommand("update Users set LastLogin = '2013-01-01 00:00:00' where date(LastLogin) is NULL");
                Db.CurrentDatabase.ExecuteCommand("update Entities set LastPurchase = '2013-01-01 00:00:00' where date(LastPurchase) is NULL and EntityType = 0");                
                Db.CurrentDatabase.ExecuteCommand("update Entities set DateOfBirth = '2013-01-01 00:00:00' where date(DateOfBirth) is NULL and EntityType = 0");
                Db.CurrentDatabase.ExecuteCommand("update XConfigDocumentsCounters set LastIncrementDate = '2013-01-01 00:00:00' where date(LastIncrementDate) is NULL");
                Db.CurrentDatabase.ExecuteCommand("update DocumentsBodysDeleted set DeletedDate = '2013-01-01 00:00:00' where date(DeletedDate) is NULL");
                Db.CurrentDatabase.ExecuteCommand("update DocHeadersCanceled set DueDate = '2013-01-01 00:00:00' where date(DueDate) is NULL");
                Db.CurrentDatabase.ExecuteCommand("update DocHeadersCanceled set LoadPlaceDate = '2013-01-01 00:00:00' where date(LoadPlaceDate) is NULL");
                Db.CurrentDatabase.ExecuteCommand("update DocHeadersCanceled set UnloadPlaceDate = '2013-01-01 00:00:00' where date(UnloadPlaceDate) is NULL");
                Db.CurrentDatabase.ExecuteCommand("update DocumentsHeaders set DueDate = '2013-01-01 00:00:00' where date(DueDate) is NULL");
                Db.CurrentDatabase.ExecuteCommand("update DocumentsHeaders set LoadPlaceDate = '2013-01-01 00:00:00' where date(LoadPlaceDate) is NULL");
                Db.CurrentDatabase.ExecuteCommand("update DocumentsHeaders set UnloadPlaceDate = '2013-01-01 00:00:00' where date(UnloadPlaceDate) is NULL");
                Db.CurrentDatabase.ExecuteCommand("update DocumentsHeadersSub set DueDate = '2013-01-01 00:00:00' where date(DueDate) is NULL");
                Db.CurrentDatabase.ExecuteCommand("update DocumentsHeadersSub set LoadPlaceDate = '2013-01-01 00:00:00' where date(LoadPlaceDate) is NULL");
                Db.CurrentDatabase.ExecuteCommand("update DocumentsHeadersSub set UnloadPlaceDate = '2013-01-01 00:00:00' where date(UnloadPlaceDate) is NULL");
                Db.CurrentDatabase.ExecuteCommand("update XConfigSaleZonesAreaObjects set LoginDate = '2013-01-01 00:00:00' where date(LoginDate) is NULL");
                Db.CurrentDatabase.ExecuteCommand("update XConfigSaleZonesAreaObjects set LogoutDate = '2013-01-01 00:00:00' where date(LogoutDate) is NULL");
                Db.CurrentDatabase.ExecuteCommand("update Entities set CustomercardExpirationDate = '2013-01-01 00:00:00' where date(CustomercardExpirationDate) is NULL");
                // The Entities row with KeyId 0 is removed here. The insert ignore in
                // BulkSqlFromCsv later adds a KeyId 0 row on the MySQL side.
                Db.CurrentDatabase.ExecuteCommand("delete from Entities where KeyId = 0");
                // Each listed configuration and master table gets today's date from the local
                // clock as SyncStamp, formatted yyyy-MM-dd, so every copied row carries the
                // conversion day.
                Db.CurrentDatabase.ExecuteCommand("update XConfig set SyncStamp = '" + DateTime.Now.ToString("yyyy-MM-dd") + "';");
                Db.CurrentDatabase.ExecuteCommand("update XConfigTaxes set SyncStamp = '" + DateTime.Now.ToString("yyyy-MM-dd") + "';");
                Db.CurrentDatabase.ExecuteCommand("update XConfigTerminals set SyncStamp = '" + DateTime.Now.ToString("yyyy-MM-dd") + "';");
                Db.CurrentDatabase.ExecuteCommand("update XConfigSaleZonesAreaObjects set SyncStamp = '" + DateTime.Now.ToString("yyyy-MM-dd") + "';");
                Db.CurrentDatabase.ExecuteCommand("update XConfigPaymentTypes set SyncStamp = '" + DateTime.Now.ToString("yyyy-MM-dd") + "';");
                Db.CurrentDatabase.ExecuteCommand("update XConfigCurrency set SyncStamp = '" + DateTime.Now.ToString("yyyy-MM-dd") + "';");
                Db.CurrentDatabase.ExecuteCommand("update XConfigDocumentsSeries set SyncStamp = '" + DateTime.Now.ToString("yyyy-MM-dd") + "';");
                Db.CurrentDatabase.ExecuteCommand("update XConfigDocumentsTypes set SyncStamp = '" + DateTime.Now.ToString("yyyy-MM-dd") + "';");
                Db.CurrentDatabase.ExecuteCommand("update XConfigPaymentMode set SyncStamp = '" + DateTime.Now.ToString("yyyy-MM-dd") + "';");
                Db.CurrentDatabase.ExecuteCommand("update XConfigDocumentsPrinters set SyncStamp = '" + DateTime.Now.ToString("yyyy-MM-dd") + "';");
                Db.CurrentDatabase.ExecuteCommand("update XConfigPrinters set SyncStamp = '" + DateTime.Now.ToString("yyyy-MM-dd") + "';");
                Db.CurrentDatabase.ExecuteCommand("update Users set SyncStamp = '" + DateTime.Now.ToString("yyyy-MM-dd") + "';");
                Db.CurrentDatabase.ExecuteCommand("update LoadUnloadPlace set SyncStamp = '" + DateTime.Now.ToString("yyyy-MM-dd") + "';");
                Db.CurrentDatabase.ExecuteCommand("update ItemsGroups set SyncStamp = '" + DateTime.Now.ToString("yyyy-MM-dd") + "';");
                Db.CurrentDatabase.ExecuteCommand("update ItemsExtraFields set SyncStamp = '" + DateTime.Now.ToString("yyyy-MM-dd") + "';");
                Db.CurrentDatabase.ExecuteCommand("update ItemsBarcodes set SyncStamp = '" + DateTime.Now.ToString("yyyy-MM-dd") + "';");
                Db.CurrentDatabase.ExecuteCommand("update Items set SyncStamp = '" + DateTime.Now.ToString("yyyy-MM-dd") + "';");
                Db.CurrentDatabase.ExecuteCommand("update HappyHour set SyncStamp = '" + DateTime.Now.ToString("yyyy-MM-dd") + "';");
                Db.CurrentDatabase.ExecuteCommand("update EmployeeChecking set SyncStamp = '" + DateTime.Now.ToString("yyyy-MM-dd") + "';");
                Db.CurrentDatabase.ExecuteCommand("update EmailConfiguration set SyncStamp = '" + DateTime.Now.ToString("yyyy-MM-dd") + "';");
                Db.CurrentDatabase.ExecuteCommand("update CustomersContacts set SyncStamp = '" + DateTime.Now.ToString("yyyy-MM-dd") + "';");
                Db.CurrentDatabase.ExecuteCommand("update Entities set SyncStamp = '" + DateTime.Now.ToString("yyyy-MM-dd") + "';");
                Db.CurrentDatabase.ExecuteCommand("update CheckingAccountCustomers set SyncStamp = '" + DateTime.Now.ToString("yyyy-MM-dd") + "';");
                Db.CurrentDatabase.ExecuteCommand("update BoardZones set SyncStamp = '" + DateTime.Now.ToString("yyyy-MM-dd") + "';");
                // Removes document types with Id above 13 that no header, manual header, subtotal
                // header, canceled header or receipt header refers to. Each left join yields a
                // null Id exactly when no row references the type. Types with Id 13 or less are
                // kept even when unused.
                Db.CurrentDatabase.ExecuteCommand(@"
						delete from xconfigdocumentstypes where id in (
						select
						    dt.id
						    from XConfigDocumentsTypes dt
						    left join DocumentsHeaders dh on
						        dt.Id = dh.DocumentTypeId
						    left join DocHeadersManual dhm on
						        dt.Id = dhm.DocumentTypeId
						    left join DocumentsHeadersSub dhs on
						        dt.Id = dhs.DocumentTypeId
						    left join DocHeadersCanceled dhc on
						        dt.Id = dhc.DocumentTypeId
                            left join ReceiptsHeaders rh on
						        dt.Id = rh.DocumentTypeId
						    where
						        dh.Id is null and
						        dhm.Id is null and
						        dhs.Id is null and
						        dhc.Id is null and
                                rh.Id is null and
						        dt.Id > 13
						);
					");
                // Tax descriptions are shortened in SQLite only; the taxesList copy read above
                // keeps its text as it was.
                Db.CurrentDatabase.ExecuteCommand("update xconfigtaxes set description = substr(description, 0, 15);");

                // Bodies with origin warehouse 0 are moved to warehouse 1, and both stock tables
                // are emptied in SQLite.
                Db.CurrentDatabase.ExecuteCommand(@"						
						update documentsbodys set originwarehouse = 1 where originwarehouse = 0;
						delete from itemstock;
						delete from itemstockorders;
					");

                // Empty or all-zero parent GUIDs become NULL, which CreateCSVfile then writes as
                // the NULL marker. BulkSqlFromCsv repeats the same nulling on the MySQL side after
                // loading.
                Db.CurrentDatabase.ExecuteCommand(@"
						update documentsbodys set ParentGuid = null where ParentGuid = '' or ParentGuid = '00000000-0000-0000-0000-000000000000';
						update docbodyscanceled set ParentGuid = null where ParentGuid = '' or ParentGuid = '00000000-0000-0000-0000-000000000000';
					");

                // All twenty printer name columns of xconfig are shortened in one statement, in
                // the same way as the terminal description.
                Db.CurrentDatabase.ExecuteCommand(@"
                        update xconfig 
                            set
                                printer1 = (select substr(ifnull(printer1,''),0,15) from xconfig),
                                printer2 = (select substr(ifnull(printer2,''),0,15) from xconfig),
                                printer3 = (select substr(ifnull(printer3,''),0,15) from xconfig),
                                printer4 = (select substr(ifnull(printer4,''),0,15) from xconfig),
                                printer5 = (select substr(ifnull(printer5,''),0,15) from xconfig),
                                printer6 = (select substr(ifnull(printer6,''),0,15) from xconfig),
                                printer7 = (select substr(ifnull(printer7,''),0,15) from xconfig),
                                printer8 = (select substr(ifnull(printer8,''),0,15) from xconfig),
                                printer9 = (select substr(ifnull(printer9,''),0,15) from xconfig),
                                printer10 = (select substr(ifnull(printer10,''),0,15) from xconfig),
                                printer11 = (select substr(ifnull(printer11,''),0,15) from xconfig),
                                printer12 = (select substr(ifnull(printer12,''),0,15) from xconfig),
                                printer13 = (select substr(ifnull(printer13,''),0,15) from xconfig),
                                printer14 = (select substr(ifnull(printer14,''),0,15) from xconfig),
                                printer15 = (select substr(ifnull(printer15,''),0,15) from xconfig),
                                printer16 = (select substr(ifnull(printer16,''),0,15) from xconfig),
                                printer17 = (select substr(ifnull(printer17,''),0,15) from xconfig),
                                printer18 = (select substr(ifnull(printer18,''),0,15) from xconfig),
                                printer19 = (select substr(ifnull(printer19,''),0,15) from xconfig),
                                printer20 = (select substr(ifnull(printer20,''),0,15) from xconfig);
                    ");
                // preencher as guids na tabela Entities
                DataTable entities = Db.CurrentDatabase.GetDataTable(@"
                        SELECT KeyId FROM Entities WHERE EntityGuid = '00000000-0000-0000-0000-000000000000'
                    ");
                // Builds one UPDATE for each entity whose EntityGuid is all zeros, each with a new
                // Guid, and joins them with newlines into a single batch. For three such rows the
                // batch holds three statements. Quotes in KeyId are doubled so the value stays
                // inside its literal.
                var updateQuery = "UPDATE Entities SET EntityGuid = '{0}' WHERE KeyId = '{1}';";
                var finalUpdate = "";
                foreach (DataRow efetch in entities.Rows)
                {
                    finalUpdate += string.Format(updateQuery, Guid.NewGuid().ToString(), efetch[0].ToString().Replace("'", "''")) + "\n";
                }

                if (! string.IsNullOrEmpty(finalUpdate))
                {
                    // When no entity needed a GUID, finalUpdate is empty and neither statement
                    // runs. The unique index is created only when the batch changed at least one
                    // row.
                    if(Db.CurrentDatabase.ExecuteCommand(finalUpdate)>0)
                    {
                        // inserir a key única na tabela Entities
                            Db.CurrentDatabase.ExecuteCommand(@"
                            CREATE UNIQUE INDEX IF NOT EXISTS UK_Entities_EntityGuid ON Entities (EntityGuid);
                        ");
                    }
                }

                functionStatus = "A inicializar a base de dados MySQL";

                // The form is hidden before InitializeMySql, which shows its own splash window
                // rather than a ShowSpin dialog. Each later step gets a ShowSpin dialog that is
                // destroyed as soon as the step returns.
                Hide();
                if (InitializeMySql() == 1)
                {
                    functionStatus = "A ler estrutura da base de dados MySQL";
                    ShowSpin();
                    // ReadSchema relies on IniFile still holding the MySQL settings left by
                    // InitializeMySql, so it must run before RestartSqlite switches back.
                    List<KeyValuePair<string, string>> queries =  ReadSchema();
                    if(dialog != null)
                    {
                        dialog.Destroy();
                    }
                    if(queries.Count > 0)
                    {
                        functionStatus = "A reestabelecar a ligação com o SQLite";
                        ShowSpin();
                        // CreateCsvForCurrentDatabase runs its SELECTs against the current
                        // connection, so SQLite has to be reconnected before the export.
                        int restartResult = RestartSqlite();
                        if(dialog != null)
                        {
                            dialog.Destroy();
                        }
                        if(restartResult == 1)
                        {
                            functionStatus = "A exportar dados do SQLite";
                            ShowSpin();
                            // The column lists come from MySQL but the queries run on SQLite. Each
                            // CSV therefore has its fields in MySQL column order, which is the
                            // order the bulk loader fills them in.
                            int exportResult = CreateCsvForCurrentDatabase(queries);
                            if(dialog != null)
                            {
                                dialog.Destroy();
                            }
                            if(exportResult == 1)
                            {
                                functionStatus = "A importar dados para o MySQL";
                                ShowSpin();
                                // BulkSqlFromCsv reconnects to MySQL itself, so after success
                                // IniFile holds the MySQL settings again.
                                int importResult = BulkSqlFromCsv();
                                if(dialog != null)
                                {
                                    dialog.Destroy();
                                }
                                if(importResult == 1)
                                {
                                    functionStatus = "Importação terminada com sucesso!";
                                    MessageDG.ShowInfo(this,"XD", Language.Translate(20165));

                                    // Saves the MySQL connection settings left in IniFile by
                                    // BulkSqlFromCsv, so the next start uses the converted
                                    // database.
                                    IniFile.Save();
                                    // limpeza ficheiros csv
                                    try
                                    {
                                        // Every *.csv in the working folder except the NCM and CEST
                                        // data files is deleted, including other files this run did not create.
                                        string[] files = Directory.GetFiles(".", "*.csv").Where(name =>
                                            !Regex.IsMatch(System.IO.Path.GetFileName(name),@"^NCM_?([a-zA-Z]+)?[0-9]{0,2}\.csv",RegexOptions.IgnoreCase)
                                            && !System.IO.Path.GetFileName(name).Equals("CEST.csv",StringComparison.CurrentCultureIgnoreCase)).ToArray();
                                        foreach(string fp in files)
                                        {
                                            File.Delete(fp);
                                        }
                                    }
                                    catch(Exception e)
                                    {
                                        Log.Write(e);
                                    }
                                    
                                    // The application shuts down after a successful import. Quit
                                    // is queued through Application.Invoke, so it runs on the main
                                    // loop after this handler returns.
                                    RalnoRa.Framework.DataOperationsManager.Dispose();
                                    MobileOrdersServer.Stop();
                                    Application.Invoke(delegate {
                                        Gtk.Application.Quit ();
                                    });
                                }
                                else
                                {
                                    // Every failure branch rolls back the settings in the same
                                    // way: DbType 2 and the captured SQLite name (the pair
                                    // RestartSqlite also uses), plus both database check switches
                                    // set to ON, then IniFile is saved. The SQLite changes made
                                    // earlier in this method are not undone.
                                    MessageDG.ShowExclamation(this,"XD", "Erro a inserir dados no MySQL" );
                                    IniFile.DbType = 2;
                                    IniFile.DbName = SqliteDatabase;
                                    IniFile.CheckDatabase = "ON";
                                    IniFile.VerifyDatabase = "ON";
                                    IniFile.Save();
                                }
                            }
                            else
                            {
                                MessageDG.ShowExclamation(this,"XD", "Erro a exportar dados do SQLite" );
                                IniFile.DbType = 2;
                                IniFile.DbName = SqliteDatabase;
                                IniFile.CheckDatabase = "ON";
                                IniFile.VerifyDatabase = "ON";
                                IniFile.Save();
                            }
                        }
                        else
                        {
                            MessageDG.ShowExclamation(this,"XD", "Erro a ligar ao SQLite" );
                            IniFile.DbType = 2;
                            IniFile.DbName = SqliteDatabase;
                            IniFile.CheckDatabase = "ON";
                            IniFile.VerifyDatabase = "ON";
                            IniFile.Save();
                        }
                    }
                    else
                    {
                        MessageDG.ShowExclamation(this, "XD", "Erro a ler a estrutura do MySQL");
                        IniFile.DbType = 2;
                        IniFile.DbName = SqliteDatabase;
                        IniFile.CheckDatabase = "ON";
                        IniFile.VerifyDatabase = "ON";
                        IniFile.Save();
                    }
                }
                else
                {
                    MessageDG.ShowExclamation(this, "XD", "Erro a inicializar a base de dados MySQL");
                    IniFile.DbType = 2;
                    IniFile.DbName = SqliteDatabase;
                    IniFile.CheckDatabase = "ON";
                    IniFile.VerifyDatabase = "ON";
                    IniFile.Save();
                }
            }
            else
            {
                // Reached when validation fails; the window stays open so the entries can be
                // corrected.
                MessageDG.ShowExclamation(this, "XD", "Por favor preencha todos os campos de forma correcta");
            }
        }

        /// <summary>
        /// Points IniFile at the MySQL server from the form and connects, treating a Db.Connect
        /// result of 0 as connected. After a failed first attempt it waits one second and then
        /// tries up to three more times with no pause, so at most four attempts are made. On
        /// failure the six saved settings are restored, the previous database is configured and
        /// connected again, an error is shown and -1 is returned. On success IniFile keeps the
        /// MySQL values and 1 is returned.
        /// </summary>
        int ConnectMySql()
        {
            var oldDbType = IniFile.DbType; 
            var oldDbServer = IniFile.DbServer;
            var oldDbPort = IniFile.DbPort;
            var oldDbName = IniFile.DbName;
            var oldDbUser = IniFile.DbUser;
            var oldDbPass = IniFile.DbPassword;

            // DbType 1 is the value this class sets for MySQL; RestartSqlite and the failure
            // branches set 2 for SQLite.
            IniFile.DbType = 1; 
            IniFile.DbServer = MysqlServer;
            IniFile.DbPort = MysqlPort;
            IniFile.DbName = MysqlDatabase;
            IniFile.DbUser = MysqlUser;
            IniFile.DbPassword = MysqlPass;
            Db.Configure();

            var connectionStatus = Db.Connect();
            if (connectionStatus != 0)
            {
                Thread.Sleep(1000);
                for (int i = 0; i < 3; i++)
                {
                    connectionStatus = Db.Connect();
                    if (connectionStatus == 0)
                        break;
                }
            }
            if ( connectionStatus != 0 )
            {
                IniFile.DbType = oldDbType; 
                IniFile.DbServer = oldDbServer;
                IniFile.DbPort = oldDbPort;
                IniFile.DbName = oldDbName;
                IniFile.DbUser = oldDbUser;
                IniFile.DbPassword = oldDbPass;


                Db.Configure();
                Db.Connect();
                MessageDG.ShowError("XD", "Impossivel ligar à base de dados XDRest");
                return -1;
            }
            else
            {
                return 1;
            }
        }

        /// <summary>
        /// Connects to MySQL, drops and recreates the target database, writes the configuration
        /// rows captured from SQLite by HandleClicked, and empties the tables the CSV import will
        /// refill. Returns 1 on success. A failed connection, or any exception outside the inner
        /// handlers, gives -1, and the exception is logged.
        /// </summary>
        int InitializeMySql()
        {
            if (ConnectMySql() != 1)
            {
                return -1;
            }

            try
            {
                // The splash window gets an icon chosen from SolroMex.XDProgram and is published
                // through MainWindow.splashWindow. It is destroyed at the end of the successful
                // path.
                SplashDG splashWindow = new SplashDG();

                splashWindow.Title = Constant.ApplicationName;

                if (SolroMex.XDProgram == XDProg.PointOfSale)
                {
                    splashWindow.Icon = ResourceManagerUtil.GetPixbuf("icon.xdpos.ico");
                }
                else if (SolroMex.XDProgram == XDProg.Disco)
                {
                    splashWindow.Icon = ResourceManagerUtil.GetPixbuf("icon.nordemex.ico");
                }
                else if (SolroMex.XDProgram == XDProg.XDSpa)
                {
                    splashWindow.Icon = ResourceManagerUtil.GetPixbuf("icon.xdspa.ico");
                }
                else
                {
                    splashWindow.Icon = ResourceManagerUtil.GetPixbuf("icon.xdrest.ico");
                }

                MainWindow.splashWindow = splashWindow;

                try
                {
                    GlobalVars.GlobalShownCountersMessage = true;
                    
                    try
                    {

                        // Dropping the existing database makes the conversion start from an empty
                        // schema. Backticks in the name are doubled so the name stays quoted; for
                        // example, a`b becomes a``b. Any error from the drop, such as the database
                        // not existing yet, is ignored.
                        Db.CurrentDatabase.ExecuteCommand("DROP DATABASE `" + IniFile.DbName.Replace("`", "``") + "`");
                    }
                    catch
                    {

                    }
                    // If initialization throws one of the three exception types caught below, the
                    // exception is swallowed and the rest of this method still runs.
                    RalnoRa.Data.Db.InitializeDatabase(null, true);

                }
                catch (CountersNotSignedException)
                {

                }
                catch (MustUpdateVersionException)
                {

                }
                catch (ApplicationIsAlreadyUpdatingException)
                {
                }

                // New provider instances replace the ones used to read from SQLite before anything
                // is written. reportObject and xConfigObject are reused as they are.
                ptProvider = new PaymentTypeProvider();
                xConfigTaxesObject = new TaxProvider();
                terminalProvider = new TerminalProvider();
                xConfigDTObject = new DocumentTypeProvider();
                currencyProvider = new CurrencyProvider();
                
                
                // The configuration, terminal and currency rows captured from SQLite are saved
                // with the false flag, while the document types and payment types below are saved
                // with true.
                xConfigObject.Save(xConfigEntity, false);
                terminalProvider.Save(terminalEntity, false);
                currencyProvider.Save(currencyEntity, false);

                // Document types and series are emptied and the auto-increment counter is reset,
                // so the captured types are inserted into an empty table.
                Db.CurrentDatabase.ExecuteCommand(@"
					delete from xconfigdocumentstypes; 
					alter table xconfigdocumentstypes AUTO_INCREMENT = 1;
				");

                Db.CurrentDatabase.ExecuteCommand(@"
                    delete from xconfigdocumentsseries;
                ");
                // having the table paymenttypes , taxes and documentstypes updated we go with the sql of all tables
                int lastDocTypeID = 0;
                // Each document type is saved and then its id is forced back to the SQLite value
                // by matching keyid, so DocumentTypeId values in the exported documents still name
                // the same type. For a type with Id 20, the update sets id = 20 whatever id the
                // insert produced. A failing item is skipped and the loop goes on.
                foreach (var item in xConfigDTList)
                {
                    lastDocTypeID = item.Id;
                    try
                    {
                        xConfigDTObject.Save(item, true);
                        Db.CurrentDatabase.ExecuteCommand("update xconfigdocumentstypes set id = " + lastDocTypeID.ToString() + " where keyid = '" + item.KeyId.ToString().Replace("'", "''") + "';");
                    }
                    catch
                    {
                        continue;
                    }
                }
                // Payment types are cleared and saved again from the SQLite copy. Taxes go through
                // InsertOrUpdate without a prior delete, and reports are cleared and inserted
                // again.
                Db.CurrentDatabase.ExecuteCommand("delete from xconfigpaymenttypes");
                foreach (var item in paymentTypeList)
                {
                    ptProvider.Save(item, true);
                }
                foreach (var item in taxesList)
                {
                    xConfigTaxesObject.InsertOrUpdate(item);
                }
                Db.CurrentDatabase.ExecuteCommand("delete from reports");
                foreach (var item in reportList)
                {
                    reportObject.Insert(item);
                }

                // Every table emptied here appears in ReadSchema's list, so BulkSqlFromCsv refills
                // it from its CSV file and it ends up holding the rows exported from SQLite.
                Db.CurrentDatabase.ExecuteCommand("delete from entities");
                Db.CurrentDatabase.ExecuteCommand("delete from users");
                Db.CurrentDatabase.ExecuteCommand("Delete from XconfigTaxesGroups");
                Db.CurrentDatabase.ExecuteCommand("Delete from XconfigTaxes");
                Db.CurrentDatabase.ExecuteCommand("Delete from XconfigRegions");
                Db.CurrentDatabase.ExecuteCommand("Delete from XconfigCountries");
                Db.CurrentDatabase.ExecuteCommand("delete from items");
                Db.CurrentDatabase.ExecuteCommand("delete from xconfigprinters");
                Db.CurrentDatabase.ExecuteCommand("delete from xconfigdocumentsprinters");

                Db.CurrentDatabase.ExecuteCommand(@"
                    delete from entitiestypes;
                    insert into entitiestypes (EntityKeyId,EntityTypeId) select KeyId,EntityType from entities;
                ");

                MainWindow.splashWindow.Destroy();

                return 1;
            }
            catch (Exception e)
            {
                Log.Write(e);
                return -1;
            }
        }

        /// <summary>
        /// For each listed table, builds a SELECT that names the table's MySQL columns in ordinal
        /// order, using the MySQL settings currently in IniFile. Returns one pair per table, in
        /// list order, with the table name as key and the query as value. Connection failures are
        /// retried per table and rethrown after the third attempt.
        /// </summary>
        List<KeyValuePair<string, string>> ReadSchema()
        {
            // Filled from IniFile, which at this point holds the values ConnectMySql set during
            // InitializeMySql.
            string connection = "Server=<<SERVER>>;Port=<<PORT>>;Database=<<DATABASENAME>>;User ID=<<USERNAME>>;Password=<<PASSWORD>>;Pooling=true;convertzerodatetime=true;";
            connection = connection.Replace("<<SERVER>>", IniFile.DbServer);
            connection = connection.Replace("<<DATABASENAME>>", IniFile.DbName);
            connection = connection.Replace("<<USERNAME>>", IniFile.DbUser);
            connection = connection.Replace("<<PASSWORD>>", IniFile.DbPassword);
            connection = connection.Replace("<<PORT>>", IniFile.DbPort.ToString());

            List<string> tablesToRead = new List<string>();
            List<KeyValuePair<string, string>> tablesSql = new List<KeyValuePair<string, string>>();

            // Only these tables are exported and imported; a table not listed is left as
            // InitializeMySql created it. Each name is also used as the CSV file name and, through
            // BulkInserts, as the MySQL table name.
            tablesToRead.Add("BarPrices");
            tablesToRead.Add("BoardZones");
            tablesToRead.Add("CRM_History");
            tablesToRead.Add("CRM_Task");
            tablesToRead.Add("CXLog");
            tablesToRead.Add("CXMov");
            tablesToRead.Add("CXMovType");
            tablesToRead.Add("CheckingAccountCustomers");
            tablesToRead.Add("Entities");
            tablesToRead.Add("CustomersContacts");
            tablesToRead.Add("Delivery");
            tablesToRead.Add("DocBodysCanceled");
            tablesToRead.Add("DocBodysManual");
            tablesToRead.Add("DocHeadersCanceled");
            tablesToRead.Add("DocHeadersManual");
            tablesToRead.Add("DocumentsBodys");
            tablesToRead.Add("DocumentsBodysDeleted");
            tablesToRead.Add("DocumentsBodysOpen");
            tablesToRead.Add("DocumentsBodysSub");
            tablesToRead.Add("DocumentsHeaders");
            tablesToRead.Add("DocumentsHeadersSub");
            tablesToRead.Add("EmailConfiguration");
            tablesToRead.Add("HappyHour");
            tablesToRead.Add("Items");
            tablesToRead.Add("ItemsBarcodes");
            tablesToRead.Add("ItemsGroups");
            tablesToRead.Add("LoadUnloadPlace");
            tablesToRead.Add("LockedCards");
            tablesToRead.Add("MenuComposition");
            tablesToRead.Add("PrinterOrder");
            tablesToRead.Add("PrinterQueue");
            tablesToRead.Add("ReasonsCancellation");
            tablesToRead.Add("Reservations");
            tablesToRead.Add("SeriesDiscount");
            tablesToRead.Add("TmpDocumentsTables");
            tablesToRead.Add("TransactionHistory");
            tablesToRead.Add("Users");
            tablesToRead.Add("UsersActions");
            tablesToRead.Add("UsersActionsConfig");
            tablesToRead.Add("UsersGroups");
            tablesToRead.Add("X64Conections");
            tablesToRead.Add("XConfigCurrency");
            tablesToRead.Add("XConfigDocumentsCounters");
            tablesToRead.Add("XConfigDocumentsPrinters");
            tablesToRead.Add("XConfigDocumentsSeries");
            tablesToRead.Add("XConfigDocumentsTypes");
            tablesToRead.Add("XConfigExtraPrinters");
            tablesToRead.Add("XConfigFunctionPasswords");
            tablesToRead.Add("XConfigItemsTypes");
            tablesToRead.Add("XConfigItemsUnits");
            tablesToRead.Add("XConfigOfferSystem");
            tablesToRead.Add("XConfigPaymentMode");
            tablesToRead.Add("XConfigPrinterBr");
            tablesToRead.Add("XConfigPrinters");
            tablesToRead.Add("XConfigSalePoints");
            tablesToRead.Add("XConfigSaleZones");
            tablesToRead.Add("XConfigSaleZonesAreaObjects");
            tablesToRead.Add("XConfigSaleZonesAreas");
            tablesToRead.Add("XConfigTables");
            tablesToRead.Add("XConfigTaxes");
            tablesToRead.Add("XConfigTerminalVersion");
            tablesToRead.Add("XConfigTerminals");
            tablesToRead.Add("XConfigWarehouses");
            tablesToRead.Add("ItemsExtraFields");
            tablesToRead.Add("Receiptsheaders");
            tablesToRead.Add("Receiptsbodys");
            tablesToRead.Add("ReceiptsPaymentDetails");
            tablesToRead.Add("ReceiptsTaxDetails");
            tablesToRead.Add("ItemsComposition");
            tablesToRead.Add("PizzaConfig");
            tablesToRead.Add("PizzaConfigItem");
            tablesToRead.Add("DocumentsRelations");
            tablesToRead.Add("DocumentsReferences");
            tablesToRead.Add("InvoicePaymentDetails");
            tablesToRead.Add("XConfigCountries");
            tablesToRead.Add("XConfigRegions");
            tablesToRead.Add("XConfigTaxesTypes");
            tablesToRead.Add("XConfigTaxesCodes");
            tablesToRead.Add("XConfigTaxesExemptions");
            tablesToRead.Add("XConfigTaxesGroups");
            tablesToRead.Add("ItemsComplements");

            tablesToRead.Add("Config");

            // event log for icbox start
            tablesToRead.Add("IcBoxEventLog");

            // retryCounter
            int rCount = 0;
            foreach (string table in tablesToRead)
            {
                // A new connection is opened for every table. rCount counts attempts: a failure
                // sleeps 500 ms and retries, and the third failure rethrows, so at most three
                // attempts are made.
                MySqlConnector.MySqlConnection mysqlConnection = new MySqlConnector.MySqlConnection(connection);
                rCount = 0;
                while (true)
                {
                    try
                    {
                        rCount++;
                        mysqlConnection.Open();
                        break;
                    }
                    catch (Exception)
                    {
                        // Tentar 3x antes de relançar mysqlconnection exception
                        if (rCount >= 3) throw;

                        System.Threading.Thread.Sleep(500);
                    }
                }
                
                mysqlConnection.ChangeDatabase(IniFile.DbName);

                // Columns are read from information_schema, with the schema and table bound as
                // parameters and ordered by ordinal_position, so the SELECT lists them in the
                // MySQL column order.
                MySqlConnector.MySqlCommand sqlCommand = new MySqlConnector.MySqlCommand("select col.column_name from information_schema.Columns col where col.table_schema = @schema and col.table_name = @table order by table_name, ordinal_position", mysqlConnection);
                sqlCommand.Parameters.AddWithValue("@schema", MysqlDatabase);
                sqlCommand.Parameters.AddWithValue("@table", table);

                MySqlConnector.MySqlDataReader mysqlDataReader = sqlCommand.ExecuteReader();
                string sql = "select ";
                while (mysqlDataReader.Read())
                {
                    sql += mysqlDataReader.GetString(0) + ", ";
                }
                // Cuts the trailing comma and space. For columns Id and Name the text "select Id,
                // Name, " becomes "select Id, Name" and then "select Id, Name from Items".
                sql = sql.Substring(0, sql.Length - 2);
                sql += " from " + table;

                tablesSql.Add(new KeyValuePair<string, string>(table, sql));

                mysqlConnection.Close();
            }

            return tablesSql;
        }

        /// <summary>
        /// Switches IniFile back to SQLite by setting only the type and the database name, then
        /// configures and connects. Returns 1 when Db.Connect gives 0; otherwise it shows an error
        /// and returns -1. Server, port, user and password keep the MySQL values, which
        /// ConnectMySql sets again in BulkSqlFromCsv.
        /// </summary>
        int RestartSqlite()
        {
            IniFile.DbType = 2;
            IniFile.DbName = SqliteDatabase;
            Db.Configure();

            if (Db.Connect() != 0)
            {
                MessageDG.ShowError("XD", "Impossivel ligar à base de dados XDRest");
                return -1;
            }
            
            return 1;
        }

        /// <summary>
        /// Connects to MySQL again and loads every CSV file in the working folder except the NCM
        /// and CEST data files, with one BulkInserts call per file, returning -1 at the first
        /// failure. After all files load it adds the default entity, sets printer driver fields to
        /// NULL where there is no function parameter, and fills missing document GUIDs. An
        /// exception is logged and gives -1.
        /// </summary>
        int BulkSqlFromCsv()
        {
            if (ConnectMySql() != 1)
            {
                return -1;
            }

            try
            {
                foreach (var csvFile in Directory.GetFiles(".", "*.csv").Where(name => { 
                                                                                        return
                                                                                            !Regex.IsMatch(System.IO.Path.GetFileName(name),@"^NCM_?([a-zA-Z]+)?[0-9]{0,2}\.csv",RegexOptions.IgnoreCase) 
                                                                                            && !System.IO.Path.GetFileName(name).Equals("CEST.csv",StringComparison.CurrentCultureIgnoreCase);
                                                                                        }).ToArray())
                {

                    // Files load in the order Directory.GetFiles returns them. BulkInserts turns
                    // foreign key checks off for each load, so this order need not follow the
                    // dependencies between tables.
                    if (BulkInserts(csvFile) == -1)
                    {
                        return -1;
                    }
                }
                // insert ignore skips the row without an error when KeyId 0 already exists, and
                // otherwise adds this fixed row in place of the one deleted from SQLite in
                // HandleClicked.
                Db.CurrentDatabase.ExecuteCommand(@"insert ignore INTO Entities ( KeyId, Name, Address, PostalCode, City, State, Country, Vat, BankName, BankIdentifierCode, BankIBAN, BankCardNumber, Phone1, Phone2, MobilePhone1, MobilePhone2, Fax1, Fax2, Email1, Email2, ContactName, ContactPhone, ContactEmail, Obs, LimitCredit, LastPurchase, Balance, Discount, DateOfBirth, Password, DefaultRetailPrice, DefaultPaymentType, EntityGuid) VALUES (0, 'Consumidor Final', '', '', null, null, null, 999999990, null, null, '', null, '', '', '', '', '', '', '', '', '', null, '', '', 0, null, 0, 0, null, null, 0, 1, 'da3ac71a-5abf-11e8-9a3b-1bb63f1ac48b');");
                
                // Printer assignments whose FunctionParameter is null or empty have their driver,
                // port and driver id set to NULL.
                Db.CurrentDatabase.ExecuteCommand(@"
                    update xconfigdocumentsprinters
                        set
                            FunctionParameter = null,
                            Driver = null,
                            Port = null,
                            DriverId = null
                        where
                            ifnull(functionparameter,'') = '';
                ");

                // Collect the old random UUID generated in the exportation procedure and nullify so that we can replace them

                Db.CurrentDatabase.ExecuteCommand(@"
                    
                /* Base Documents*/
                update documentsheaders
                    set
                        guid = (select uuid())
                    where
                        ifnull(guid,'') = '' or
                        guid = '00000000-0000-0000-0000-000000000000';
                        
                update documentsbodys
                left join documentsheaders on
                    documentsbodys.documenttypeid = documentsheaders.documenttypeid and 
                    documentsbodys.serieid = documentsheaders.serieid and
                    documentsbodys.number = documentsheaders.number
                    set
                        documentsbodys.documentguid = documentsheaders.guid,
                        documentsbodys.guid = (select uuid())
                    where
                        ifnull(documentsbodys.guid,'') = '' or
                        documentsbodys.guid = '00000000-0000-0000-0000-000000000000';

                /* Deleted Documents*/
                update docheaderscanceled
                    set
                        guid = (select uuid())
                    where
                        ifnull(guid,'') = '' or
                        guid = '00000000-0000-0000-0000-000000000000';
                        
                update docbodyscanceled
                left join docheaderscanceled on
                    docbodyscanceled.documenttypeid = docheaderscanceled.documenttypeid and 
                    docbodyscanceled.serieid = docheaderscanceled.serieid and
                    docbodyscanceled.number = docheaderscanceled.number
                    set
                        docbodyscanceled.documentguid = docheaderscanceled.guid,
                        docbodyscanceled.guid = (select uuid())
                    where
                        ifnull(docbodyscanceled.guid,'') = '' or
                        docbodyscanceled.guid = '00000000-0000-0000-0000-000000000000';
                        
                /* SubTotal Documents */        
                update documentsheaderssub
                    set
                        guid = (select uuid())
                    where
                        ifnull(guid,'') = '' or
                        guid = '00000000-0000-0000-0000-000000000000';
                        
                update documentsbodyssub
                left join documentsheaderssub on
                    documentsbodyssub.documenttypeid = documentsheaderssub.documenttypeid and   
                    documentsbodyssub.serieid = documentsheaderssub.serieid and
                    documentsbodyssub.number = documentsheaderssub.number
                    set
                        documentsbodyssub.documentguid = documentsheaderssub.guid,
                        documentsbodyssub.guid = (select uuid())
                    where
                        ifnull(documentsbodyssub.guid,'') = '' or
                        documentsbodyssub.guid = '00000000-0000-0000-0000-000000000000';
                        
                /* ParentGuids */
                
                update documentsbodys 
                set
                    parentguid = null
                    where
                        parentguid = '' or parentguid = '00000000-0000-0000-0000-000000000000';
                        
                update docbodyscanceled
                set
                    parentguid = null
                    where
                        parentguid = '' or parentguid = '00000000-0000-0000-0000-000000000000';
                ");


                // Returning 1 means every file loaded and every statement above ran. In the GUID
                // statements each header table gets its GUIDs before its body table, so the body
                // update can copy the header GUID through the join on document type, series and
                // number. A body with no matching header gets a NULL documentguid from the left
                // join.
                return 1;
            }
            catch (Exception e)
            {
                Log.Write(e);
                return -1;
            }
        }

        /// <summary>
        /// Loads one CSV file into the MySQL table of the same name through a new connection that
        /// allows local file loading. The path comes from Directory.GetFiles(".") and starts with a
        /// two-character folder prefix: for ./Items.csv (11 characters) the table name is
        /// Substring(2, 5) = Items and the file name is Items.csv. Returns 1 on success; otherwise
        /// it logs the file and the exception and returns -1.
        /// </summary>
        int BulkInserts( string fp )
        {
            try{
                string connectionC = "Server=<<SERVER>>;Port=<<PORT>>;Database=<<DATABASENAME>>;User ID=<<USERNAME>>;Password=<<PASSWORD>>;Pooling=true;convertzerodatetime=true; ConnectionReset=false; IgnoreCommandTransaction = true; AllowLoadLocalInfile=true;";
                connectionC = connectionC.Replace("<<SERVER>>", IniFile.DbServer);
                connectionC = connectionC.Replace("<<DATABASENAME>>", IniFile.DbName);
                connectionC = connectionC.Replace("<<USERNAME>>", IniFile.DbUser);
                connectionC = connectionC.Replace("<<PASSWORD>>", IniFile.DbPassword);
                connectionC = connectionC.Replace("<<PORT>>", IniFile.DbPort.ToString());

                MySqlConnector.MySqlConnection connection = new MySqlConnector.MySqlConnection(connectionC);
                
                connection.Open();
                
                connection.ChangeDatabase(IniFile.DbName);

                // Foreign key checks are turned off for the load and turned back on afterwards on
                // the same connection.
                MySqlConnector.MySqlCommand cmd = new MySqlConnector.MySqlCommand("SET foreign_key_checks = 0", connection);
                cmd.ExecuteNonQuery();


                MySqlConnector.MySqlBulkLoader bulk = new MySqlConnector.MySqlBulkLoader(connection);
                bulk.TableName = fp.Substring(2,fp.Length-6);
                // These terminators match what CreateCSVfile writes: (|) between fields, and
                // Environment.NewLine from StreamWriter.WriteLine at the end of each row. No
                // column list is given, so values fill the table columns in order, which matches
                // because the export SELECT used the MySQL column order.
                bulk.FieldTerminator = "(|)";
                bulk.LineTerminator = Environment.NewLine;
                bulk.FileName = fp.Substring(2);
                // CreateCSVfile writes no header line, so no line is skipped.
                bulk.NumberOfLinesToSkip = 0;
                int count = bulk.Load();
                Console.WriteLine(count.ToString() + " rows inserted into " + bulk.TableName + ". ");
                

                cmd = new MySqlConnector.MySqlCommand("SET foreign_key_checks = 1", connection);
                cmd.ExecuteNonQuery();

                connection.Close();
                return 1;
            } 
            catch(Exception e)
            {
                Log.Write("Erro ao importar o ficheiro : " + fp);
                Log.Write(e);
                return -1;
            }
        }

        /// <summary>
        /// Runs each ReadSchema query against the current connection, which is SQLite at this
        /// point, and writes the rows to a file named after the table with a .csv extension in the
        /// working folder, in pages of 25000 rows. Returns 1 when all tables were processed. An
        /// exception outside the count query is logged and gives -1.
        /// </summary>
        int CreateCsvForCurrentDatabase( List<KeyValuePair<string,string>> queries )
        {
            try {
                foreach (KeyValuePair<string, string> row in queries)
                {
                    Console.WriteLine("Reading table: " + row.Key);
                    string countQuery = "select count(*) from " + row.Key;
                    int fullCount = 0;
                    try
                    {
                        // If the count fails, for example because the table does not exist in
                        // SQLite, the table is skipped and no CSV is written for it. A count of 0
                        // also writes no file, because the loop below never runs.
                        fullCount = Convert.ToInt32(Db.CurrentDatabase.GetDataRow( countQuery )[0].ToString());
                    }
                    catch (Exception) 
                    {
                        continue;
                    }

                    // Paging uses LIMIT and OFFSET: 60000 rows give offsets 0, 25000 and 50000,
                    // which is three queries. The first page passes firstTable, so an older file
                    // of the same name is replaced instead of appended to.
                    for(int aux = 0;aux < fullCount;aux+=25000)
                    {
                        string query = row.Value + " LIMIT " + 25000 + " OFFSET " + aux;
                        using (DataTable table = Db.CurrentDatabase.GetDataTable(query))
                        {
                            if (aux == 0)
                            {
                                CreateCSVfile(row.Key + ".csv", table,true);
                            }
                            else
                            {
                                CreateCSVfile(row.Key + ".csv", table);
                            }
                        }
                    }
                }
                return 1;
            }
            catch (Exception e)
            {
                Log.Write(e);
                return -1;
            }
        }

        /// <summary>
        /// Appends the rows of one DataTable to a CSV file in the format BulkInserts reads: fields
        /// separated by (|), one row per line and no header. With firstTable set, an existing file
        /// is deleted first; otherwise rows are added at the end, which is how later pages join the
        /// first.
        /// </summary>
        public static void CreateCSVfile(string strFilePath, DataTable dtable, bool firstTable = false)
        {

            Console.WriteLine("Dumping table: " + strFilePath);
            if (firstTable && System.IO.File.Exists(strFilePath))
            {
                System.IO.File.Delete(strFilePath);
            }
            StringBuilder sb = new StringBuilder();

            int iColCount = dtable.Columns.Count;

            using (StreamWriter sw = new StreamWriter(strFilePath, true))
            {
                foreach (DataRow dr in dtable.Rows)
                {
                    for (int i = 0; i < iColCount; i++)
                    {
                        // Each value is checked in this order: DBNull, DateTime, the text False,
                        // the text True, decimal, double or float, and finally anything else as
                        // trimmed text.
                        if (!Convert.IsDBNull(dr[i]))
                        {
                            if (dr[i] is DateTime)
                            {
                                // Dates are written as yyyy-MM-dd HH:mm:ss, the layout MySQL reads
                                // for date-time values; fractions of a second are dropped.
                                sb.Append(((DateTime)dr[i]).ToString("yyyy-MM-dd HH:mm:ss").Trim());
                            }
                            else if(dr[i].ToString().Equals("False"))
                            {
                                // false is written as an empty field
                            }
                            else if(dr[i].ToString().Equals("True"))
                            {
                                // True is written as 1.
                                sb.Append(1);
                            }
                            // 16-03-2016
                            // corrigido bug que não insere os decimais em formato correcto para o mysql
                            else if(dr[i] is decimal || dr[i].GetType().Equals(typeof(double)) || dr[i].GetType().Equals(typeof(float)))
                            {
                                // The current culture's currency decimal separator is replaced by
                                // a dot; with a comma as separator, 12,5 is written as 12.5.
                                sb.Append(dr[i].ToString().Replace(CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator.ToString(),"."));
                            }
                            else
                            {
                                // Text is trimmed, and each Environment.NewLine becomes # so a
                                // value cannot split its row across two lines. Backslashes are
                                // doubled because MySQL LOAD DATA treats the backslash as its
                                // default escape character; for example, a\b is written as a\\b.
                                sb.Append(dr[i].ToString().Trim().Replace(Environment.NewLine,"#").Replace("\\","\\\\"));
                            }
                        }
                        else
                        {
                            // LOAD DATA reads \N as NULL, which keeps null values apart from empty
                            // strings.
                            sb.Append("\\N");
                        }
                        // The separator goes only between fields: three columns give a(|)b(|)c,
                        // with nothing after the last field.
                        if (i < iColCount - 1)
                        {
                            sb.Append("(|)");
                        }

                    }
                    // Writes one line per row and clears the builder for the next row.
                    sw.WriteLine(sb.ToString());
                    sb.Clear();
                }
            }
        }

        /// <summary>
        /// Shows a small borderless modal dialog with the current functionStatus text over this
        /// window, and stores it in the dialog field for the caller to destroy. The conversion runs
        /// on the UI thread, so the loop at the end processes pending Gtk events to get the dialog
        /// drawn before the blocking step starts.
        /// </summary>
        public void ShowSpin()
        {
            dialog = new Gtk.Dialog();
            dialog.Decorated = false;
            dialog.Modal = true;

            dialog.Opacity = 50.0;
            dialog.WindowPosition = WindowPosition.CenterAlways;
            dialog.TransientFor = this;
            dialog.TypeHint = Gdk.WindowTypeHint.Dialog;

            dialog.SetSizeRequest( RalnoRa.Utils.ViewUtils.scale(300), RalnoRa.Utils.ViewUtils.scaleHeight(150));

            Gtk.Fixed fixed1 = new Gtk.Fixed();
            dialog.VBox.Add(fixed1);
            SkinUtilsUI.Background.SetFixedBackgroundColor(fixed1, RalnoRa.Utils.ViewUtils.scale(300), RalnoRa.Utils.ViewUtils.scaleHeight(150));

            Label lbSpinMessage = new Label();
            lbSpinMessage.WidthRequest = RalnoRa.Utils.ViewUtils.scale(260);
            lbSpinMessage.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight(30);
            lbSpinMessage.Text = functionStatus;
            lbSpinMessage.Xalign = 0.5f;
            SkinUtilsUI.Font.SetLabelFont(lbSpinMessage);
            SkinUtilsUI.Font.SetLabelFontColor(lbSpinMessage);
            fixed1.Put(lbSpinMessage, RalnoRa.Utils.ViewUtils.scale(20), RalnoRa.Utils.ViewUtils.scaleHeight(60));
            
            dialog.ShowAll();

            while (Gtk.Application.EventsPending())
            {
                Gtk.Application.RunIteration();                    
            }
            
        }
    }
}
