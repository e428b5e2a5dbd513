/*
 * Holds the process-wide database settings and session dates, and prepares the database schema at
 * startup. The single instance is created on the first GetInstance call, and its private
 * constructor runs LoadPreferences. That method reads the ini keys into the static Db fields,
 * copies them into a PreferencesBE, picks a SQLite or MySQL Database and runs one combined script:
 * table creation, optional file text, then reporting views. It then asks the database for its
 * session date and falls back to the local clock if that fails. Other controllers, such as
 * SeriesOnlineIncomeController, read Database, SessionDate and CurrentSessionDate from this
 * instance, and their queries read the views created here.
 */
using System.Collections.Generic;
using DiscoCardVerification;
using VelteNex;

namespace VelteNex
{
    using System;
    using System.Data;
    using System.IO;
    using System.Windows.Forms;
    using Gtk;
    using Function = VelteNex.Common;

    /// <summary>
    /// Main application controller.
    /// </summary>
    public class MainController
    {
        /// <summary>
        /// The database type; 2 selects SQLite, any other value MySQL.
        /// </summary>
        public static int DbType = 1;

        /// <summary>
        /// The database server.
        /// </summary>
        public static string DbServer = "";
        
        /// <summary>
        /// The database port.
        /// </summary>
        public static int DbPort = 3306;

        /// <summary>
        /// The database name
        /// </summary>
        public static string DbName = "";

        /// <summary>
        /// The database user.
        /// </summary>
        public static string DbUser = "";

        /// <summary>
        /// The database password.
        /// </summary>
        public static string DbPassword = "";

        /// <summary>
        /// Filled from the DiscoOnlineInterval ini key by LoadPreferences; when that key does not
        /// parse as an integer, it is set to 3.
        /// </summary>
        public static int RefreshInterval = 3000;

        /// <summary>
        /// Document body data list.
        /// </summary>
        private List<DocumentBodyBE> _bodysDataList;

        /// <summary>
        /// Main controller view.
        /// </summary>
        private Window view;

        /// <summary>
        /// The main controller instance.
        /// </summary>
        public static MainController _instance;

        /// <summary>
        /// The database
        /// </summary>
        public Database Database;
        
        /// <summary>
        /// Preferences object
        /// </summary>
        public PreferencesBE Preferences;

        /// <summary>
        /// Session Date.
        /// </summary>
        public DateTime sessionDate;

        /// <summary>
        /// Current Session Date.
        /// </summary>
        public DateTime currentSessionDate;

        /// <summary>
        /// Gets the main controller singleton instance.
        /// </summary>
        public static MainController GetInstance()
        {
            // Lazy creation: the first call builds the controller, whose constructor loads
            // preferences and runs the database script, so that work falls on the first caller.
            // Later calls return the same object.
            if (_instance == null)
            {
                _instance = new MainController();
            }

            return _instance;
        }


        #region GETTERS AND SETTERS

        /// <summary>
        /// Drops the time of day by formatting the stored value as a short date and parsing it back
        /// with the current culture, so a stored 18:30 comes back as midnight of that day.
        /// Comparisons between SessionDate and CurrentSessionDate therefore compare whole days
        /// only.
        /// </summary>
        public DateTime SessionDate
        {
            get { return DateTime.Parse(sessionDate.ToShortDateString()); }
            set { sessionDate = value; }
        }

        /// <summary>
        /// Strips the time the same way as SessionDate. When the two are equal by day,
        /// SeriesOnlineIncomeController reads the live card table; otherwise it reads the history
        /// table.
        /// </summary>
        public DateTime CurrentSessionDate
        {
            get { return DateTime.Parse(currentSessionDate.ToShortDateString()); }
            set { currentSessionDate = value; }
        }

        /// <summary>
        /// Plain pass-through to _bodysDataList; nothing in this class fills it.
        /// </summary>
        public List<DocumentBodyBE> BodysDataList
        {
            get
            {
                return _bodysDataList;
            }
            set
            {
                _bodysDataList = value;
            }
        }

        /// <summary>
        /// Holds the last window assigned here or created by RetrieveNewView; the setter only
        /// stores the reference.
        /// </summary>
        public Window View
        {
            get
            {
                return view;
            }
            set
            {
                view = value;
            }
        }

        #endregion

        /// <summary>
        /// Private, so instances come only from GetInstance; construction runs the full load of
        /// preferences, database and session dates.
        /// </summary>
        private MainController()
        {
            LoadPreferences();
        }

        /// <summary>
        /// Public, so it can run again after construction, and each call overwrites the static
        /// settings, Preferences, Database and both session dates. The two try blocks are
        /// independent: a failure in the first still lets the second set the session dates.
        /// </summary>
        public void LoadPreferences()
        {
            try
            {
                // TryParse writes 0 to DbType when it fails, so the fallback of 1 is set
                // explicitly. A missing or non-numeric DBTYPE therefore ends at 1, which
                // LoadDatabase compares with DbTypes.SQLITE.
                if(!Int32.TryParse(Function.LoadIni("DBTYPE"), out MainController.DbType))
                {
                    MainController.DbType = 1;
                }

                Console.WriteLine(MainController.DbType.ToString());

                if(!Int32.TryParse(Function.LoadIni("DiscoOnlineInterval"), out MainController.RefreshInterval))
                {
                    MainController.RefreshInterval = 3;
                }

                MainController.DbName = Function.LoadIni("DBNAME");

                // An empty DBNAME aborts the rest of this block. The server, port and credentials
                // are not read, LoadDatabase is not called, and Database keeps its previous value,
                // which is null on the first load.
                if (string.IsNullOrEmpty(MainController.DbName))
                {
                    throw new Exception("IniFile error");
                }

                MainController.DbServer = Function.LoadIni("DBSERVER");

                // Same pattern as DBTYPE: a failed parse leaves 0, which is replaced by 3306.
                if (!Int32.TryParse(Function.LoadIni("DBPORT"), out MainController.DbPort))
                {
                    MainController.DbPort = 3306;
                }

                MainController.DbUser = Function.LoadIni("DBUSER");
                MainController.DbPassword = Function.LoadIni("DBPASSWORD");

                // Load Preferences
                Preferences = new PreferencesBE();
                // Preferences mirrors the static settings. DatabaseURI also receives the database
                // name, and the integer DbType is cast straight to the enum with no range check.
                Preferences.MysqlDatabaseName = MainController.DbName;
                Preferences.MysqlPort = MainController.DbPort;
                Preferences.MysqlUsername = MainController.DbUser;
                Preferences.MysqlPassword = MainController.DbPassword;
                Preferences.MysqlHost = MainController.DbServer;
                Preferences.DatabaseType = (Enums.DatabaseType)MainController.DbType;
                Preferences.DatabaseURI = MainController.DbName;
                
                // Load Database
                LoadDatabase();
            }
            catch (Exception e)
            {
                // Any exception from reading the ini, the empty-name check or LoadDatabase ends
                // here. Preferences is replaced by a fresh PreferencesBE, so values copied above
                // are discarded, while the static fields keep whatever was already read.
                Function.Log("Error loading preferences or database: " + e.Message);
                Preferences = new PreferencesBE();
            }
            
            //Load DataTime System

            try
            {
                // Passes the Database chosen above, so this step depends on the first block having
                // run. The database date becomes both the viewed and the current session date, so
                // a fresh start shows the current session and SeriesOnlineIncomeController uses
                // the live table.
                SessionDate = new GeneralOnlineController(Database).RetrieveDatabaseDate();
                CurrentSessionDate = SessionDate;

                // Change Local Session Date
                new XCardOnlineStatusController(this).ChangeSessionDate(CurrentSessionDate);
            }
            catch (Exception e)
            {
                // Any failure in reading or applying the date falls back to the local clock for
                // both dates. The getters drop the time part, so the two dates still compare equal
                // by day.
                SessionDate = DateTime.Now;
                CurrentSessionDate = DateTime.Now;
            }
            
        }

        /// <summary>
        /// Chooses the engine by DbType, then opens a connection, sends the whole initialization
        /// script in one ExecuteCommand call and closes the connection. The same script is sent
        /// whichever engine was chosen.
        /// </summary>
        private void LoadDatabase()
        {
            Console.WriteLine(MainController.DbName);

            // For SQLite, DbName is the only constructor argument; server, port and credentials
            // are not passed.
            if (MainController.DbType == RalnoRa.Utils.DbTypes.SQLITE)
            {
                Database = new SQLite(MainController.DbName);
            }
            else
            {
                Console.WriteLine(MainController.DbServer);
                Console.WriteLine(MainController.DbPort.ToString());
                Console.WriteLine(MainController.DbUser);
                Database = new MySQL(MainController.DbServer, MainController.DbPort, MainController.DbUser, MainController.DbPassword, MainController.DbName);
            }

            // Errors from opening the connection or running the script are logged and not
            // rethrown, so LoadPreferences still goes on to read the session date.
            try
            {
                Database.OpenConnection();

                Console.WriteLine("Running MySQL Creation Query!");
                
                Database.ExecuteCommand( GetMySQLInitializationString() );

                Database.CloseConnection();
            }
            catch (Exception ex)
            {
                Function.Log(ex.Message);
            }
        }

        /// <summary>
        /// Gets a new main window view.
        /// </summary>
        public Gtk.Window RetrieveNewView()
        {
            // Each call builds a new MainWindow bound to this controller and replaces the stored
            // view; no earlier window is closed here.
            view = new MainWindow(this);
            return view;
        }

        /// <summary>
        /// Returns the text that LoadDatabase sends as a single command. The table text ends with a
        /// semicolon and a newline, so the file text starts on a fresh statement.
        /// </summary>
        public string GetMySQLInitializationString()
        {
            // The veltenexsession table must come before the views, because several views read it
            // in subqueries. File text sits between the two, so it can create or change tables
            // before the views are defined.
            return GetInitialTableCreationQuery() + AppendQueryFromFile(Constants.QueryFile) + GetViewCreationQuery();
        }

        /// <summary>
        /// The if not exists clause lets the script run at every start without failing on an
        /// existing table. The views compare dates against the row with id 1, but this method adds
        /// no rows. Until such a row exists, those subqueries yield null, and the view branches
        /// that use them return no rows.
        /// </summary>
        private string GetInitialTableCreationQuery()
        {
            return @"
        create table if not exists veltenexsession
        (
            id int not null,
            session datetime
        );
    ";
        }

        /// <summary>
        /// A missing file and a read error both yield an empty string, so the script still creates
        /// the table and the views; only a read error is logged.
        /// </summary>
        private string AppendQueryFromFile( string filePath )
        {
            try
            {
                if (File.Exists(filePath))
                {
                    Console.WriteLine("Read from file!");
                    return File.ReadAllText( filePath );
                }
            }
            catch (Exception e)
            {
                Function.Log("Error reading query from file: " + e.Message);
                Function.Log("Continuing with the default queries.");
            }

            return string.Empty;
        }

        /// <summary>
        /// Each statement uses create or replace view, so rerunning the script redefines views in
        /// place. Order matters, because later views select from earlier ones: the unique-series
        /// view precedes zenvevel_cardstatus, which precedes zenvevel_cardstatus_count, and
        /// zenvevel_carddetails precedes the bar totals. TotalOffers is list value minus line
        /// total: 2 units at 5.00 with a line Total of 8.00 give Total 10.00 and TotalOffers 2.00,
        /// so zenvevel_barstotal reports 8.00. The zenvevel_cardstatus branches that set Cashier to
        /// 0 never reach zenvevel_totalsbycashier.
        /// </summary>
        private string GetViewCreationQuery()
        {
            // zenvevel_cardstatus unions three sources. The first is live cards dated by XConfig row
            // 1, dropping status 0 and zero-total status 2 cards that are not prepaid. The second
            // is closed documents whose CloseDate is the veltenexsession date. The third is
            // history cards for that date with no document created on it. CashierFlow 2 documents
            // enter negated, so a Total of 15 counts as -15. zenvevel_cardstatus_count forces
            // prepaid cards to Status 2 and counts a prepaid or internal-consumption card as 1.
            // ItemKeyId values 9002, 9014, 9015 and 9016 are left out of bar totals, and 9002,
            // 9014 and 9016 get their own views.
            return @"
-- VIEW : Get Series Discount History Unique by Card and Serie
create or replace view zenvevel_seriesdiscounthistory_unique_by_card_and_serie as 
select 
	distinct
	sessionDate,
	serieId,
	name,
	salezoneareaobjectid,
	prepaidcards,
	internalconsumption
	from seriesdiscounthistory;

-- VIEW CARD STATUS 
create or replace view zenvevel_cardstatus as
select distinct
	c.Id as Id,
	ifnull(sd.serieid, ifnull(sdRealTime.Id, 0)) as SerieId,
	c.Status as Status,
	date(XConfig.SessionDate) as SessionDate,
	0 as Cashier,
	c.Total,
	ifnull(sd.PrepaidCards, ifnull(sdRealTime.PrepaidCards, 0)) as PrepaidCards,
	ifnull(sd.InternalConsumption, ifnull(sdRealTime.InternalConsumption, 0)) as InternalConsumption,
	case when sd.InternalConsumption or sdRealTime.InternalConsumption then
		c.Total
	else
		0
	end as InternalConsumptionValue,
	0 as Signed,
	0 as SignedValue,
	case when lc.KeyId is null then
		0
	else
		1
	end as Locked,
    case when lc.KeyId is null then
		0
	else
		c.Total
	end as LockedValue,
	ifnull(sd.name, ifnull(sdRealTime.name, '')) as SerieName
	from XConfigSaleZonesAreaObjects c
	left join XConfig on
		XConfig.Id = 1
	left join LockedCards lc on
		c.Id = lc.KeyId
	left join documentsheaders dh on
		c.Id = dh.SaleZoneAreaObjectId and
		date(dh.creationdate) = date(XConfig.SessionDate)
	left join seriesdiscounthistory sd on
		sd.documentguid =  dh.Guid
	left join SeriesDiscount sdRealTime on c.Id >= sdRealTime.StartSerie and c.Id <= sdRealTime.EndSerie and sdRealTime.Active = 1
	where
		not 
		( 
			( c.status = 2 and c.total = 0 and ( (sd.PrepaidCards is not null and sd.PrepaidCards = 0) or (sd.PrepaidCards is null and sdRealTime.PrepaidCards = 0 )) )	
			or c.status = 0
		)
union all
select
	h.SaleZoneAreaObjectId as Id,
	ifnull(sd.serieid, 0) as SerieId,
	2 as Status,
	date(h.CloseDate) as SessionDate,
	h.Terminal as Cashier,
	case when dt.cashierflow = 2 then -1 * h.Total else h.total end as Total,
	ifnull(sd.PrepaidCards, 0) as PrepaidCards,
	ifnull(sd.InternalConsumption, 0) as InternalConsumption,
	case when sd.InternalConsumption = 1 then
		case when dt.cashierflow = 2 then -1 * h.Total else h.total end
	else
		0
	end as InternalConsumptionValue,
	case when h.DiscountValue = 100 and ifnull(sd.PrepaidCards, 0) = 0 then
		1
	else
		0
	end as Signed,
	case when h.DiscountValue = 100 and ifnull(sd.PrepaidCards, 0) = 0 then
		case when dt.cashierflow = 2 then -1 * (round(h.TotalIncome + h.TotalTaxes,2)) else (round(h.TotalIncome + h.TotalTaxes,2)) end
	else
		0
	end as SignedValue,
	case when lc.KeyId is null then
		0
	else
		1
	end as Locked,
	case when lc.KeyId is null then
		0
	else
		case when dt.cashierflow = 2 then -1 * h.Total else h.total end
	end as LockedValue,
	ifnull(sd.name, '') as SerieName
	from DocumentsHeaders h	
	left join XConfigDocumentsTypes dt on
		h.DocumentTypeId = dt.Id
	left join seriesdiscounthistory sd on
		h.Guid = sd.documentguid
	left join LockedCards lc on
		h.SaleZoneAreaObjectId = lc.KeyId
	where
		(dt.CashierFlow = 1 or dt.CashierFlow = 2 or
		sd.InternalConsumption = 1 ) and
		date(h.CloseDate) = (select date(session) from veltenexsession where id=1)
union all
	select
		c.Id as Id,
		ifnull(sd.serieid, ifnull(sdRealTime.Id, 0)) as SerieId,
		c.Status as Status,
		date(c.SessionDate) as SessionDate,
		0 as Cashier,
		c.Total,
		ifnull(sd.PrepaidCards, ifnull(sdRealTime.PrepaidCards, 0)) as PrepaidCards,
		ifnull(sd.InternalConsumption, ifnull(sdRealTime.InternalConsumption, 0)) as InternalConsumption,
		case when sd.InternalConsumption or sdRealTime.InternalConsumption then
			c.Total
		else
			0
		end as InternalConsumptionValue,
		0 as Signed,
		0 as SignedValue,
		case when lc.KeyId is null then
			0
		else
			1
		end as Locked,
		case when lc.KeyId is null then
			0
		else
			c.Total
		end as LockedValue,
		ifnull(sd.name, ifnull(sdRealTime.name, '')) as SerieName
		from XConfigSaleZonesAreaObjectsHistory c
		left join LockedCards lc on
			c.Id = lc.KeyId
		left join documentsheaders h on
			c.Id = h.SaleZoneAreaObjectId and
			date(c.SessionDate) = date(h.CreationDate)
		left join zenvevel_seriesdiscounthistory_unique_by_card_and_serie sd on
			c.Id = sd.salezoneareaobjectid and c.SessionDate = sd.sessiondate
		left join SeriesDiscount sdRealTime on c.Id >= sdRealTime.StartSerie and c.Id <= sdRealTime.EndSerie and sdRealTime.Active = 1
		where
			h.Id is null and
			date(c.SessionDate) = (select date(session) from veltenexsession where id=1);
		
-- VIEW CARD STATUS COUNT
create or replace view zenvevel_cardstatus_count as
select
	Id,
	SerieId,
	case when (PrepaidCards = 1) then
		2
	else
		Status
	end as Status,
	SessionDate,
	sum(Total) as Total,
	case when (PrepaidCards = 1 or InternalConsumption = 1) 
		then 
			1 
		else 
			count(id)
	end as CardCount,
	max(cast(PrepaidCards as signed)) as PrepaidCards,
	max(cast(InternalConsumption as signed)) as InternalConsumption,
	sum(InternalConsumptionValue) as InternalConsumptionValue,
	max(cast(Signed as signed)) as Signed,
	sum(cast(Signed as signed)) as SignedCount,
	sum(SignedValue) as SignedValue,
	max(cast(Locked as signed)) as Locked,
	sum(LockedValue) as LockedValue,
	SerieName
	from zenvevel_cardstatus
	group by
		Id, 
		case when PrepaidCards = 1 then 2 else Status end, 
		SessionDate;

-- VIEW DETAILS
create or replace view zenvevel_carddetails as
select
	db.SaleZoneAreaObjectId,
	ifnull(sd.Id, 0) as SerieId,
	db.Bar as Bar,
	1 as Status,
	date(XConfig.SessionDate) as SessionDate,
	cast(0 as signed) as DocumentTypeId,
	cast(0 as signed) as DocumentSerieId,
	cast(0 as signed) as DocumentNumber,
	cast(0 as signed) as Cashier,
	cast(0 as signed) as CashierFlow,
	db.ItemKeyId,
	db.Quantity as Quantity,
	db.Quantity * db.RetailPrice as Total,
	(db.quantity * db.retailprice) - db.Total as TotalOffers,
	ifnull(sd.PrepaidCards, 0) as PrepaidCards,
	ifnull(sd.InternalConsumption, 0) as InternalConsumption,
	case when db.DiscountValue = 100 and ifnull(sd.PrepaidCards, 0) = 0 then
		1
	else
		0
	end as Signed,
	case when lc.KeyId is null then
		0
	else
		1
	end as Locked	
	from TmpDocumentsTables db
	left join SeriesDiscount sd on
		db.SaleZoneAreaObjectId >= sd.StartSerie and db.SaleZoneAreaObjectId <= sd.EndSerie and sd.Active = 1
	left join LockedCards lc on
		db.SaleZoneAreaObjectId = lc.KeyId
	left join XConfig on
		XConfig.Id = 1
union all
select
	db.SaleZoneAreaObjectId,
	ifnull(sd.Id,0) as SerieId,
	db.Bar as Bar,
	1 as Status,
	date(SessionDate) as SessionDate,
	cast(0 as signed) as DocumentTypeId,
	cast(0 as signed) as DocumentSerieId,
	cast(0 as signed) as DocumentNumber,
	cast(0 as signed) as Cashier,
	cast(0 as signed) as CashierFlow,
	db.ItemKeyId,
	db.Quantity as Quantity,
	db.Quantity * db.RetailPrice as Total,
	( db.quantity *  db.retailprice) - db.Total as TotalOffers,
	ifnull(sd.PrepaidCards, 0) as PrepaidCards,
	ifnull(sd.InternalConsumption, 0) as InternalConsumption,
	case when db.DiscountValue = 100 and ifnull(sd.PrepaidCards, 0) = 0 then
		1
	else
		0
	end as Signed,
	case when lc.KeyId is null then
		0
	else
		1
	end as Locked
	from DocumentsBodysOpen db
	left join SeriesDiscount sd on
		db.SaleZoneAreaObjectId >= sd.StartSerie and db.SaleZoneAreaObjectId <= sd.EndSerie and sd.Active = 1
	left join LockedCards lc on
		db.SaleZoneAreaObjectId = lc.KeyId
	where
		date(SessionDate) = (select date(session) from veltenexsession where id=1)
union all
select
	db.SaleZoneAreaObjectId,
	ifnull(sd.serieid, 0) as SerieId,
	db.Bar as Bar,
	2 as Status,
	date(db.SessionDate) as SessionDate,
	db.DocumentTypeId as DocumentTypeId,
	db.SerieId as DocumentSerieId,
	db.Number as DocumentNumber,
	dh.Terminal as Cashier,
	dt.CashierFlow as CashierFlow,
	db.ItemKeyId,
	db.Quantity as Quantity,
	db.Quantity * db.RetailPrice as Total,
	(db.quantity *  db.retailprice) - db.Total as TotalOffers,
	ifnull(sd.PrepaidCards, 0) as PrepaidCards,
	ifnull(sd.InternalConsumption, 0) as InternalConsumption,
	case when db.DiscountValue = 100 and ifnull(sd.PrepaidCards, 0) = 0 then
		1
	else
		0
	end as Signed,
	case when lc.KeyId is null then
		0
	else
		1
	end as Locked
	from DocumentsBodys db
	left join seriesdiscounthistory sd on
		db.documentguid = sd.documentguid
	left join LockedCards lc on
		db.SaleZoneAreaObjectId = lc.KeyId
	left join XConfigDocumentsTypes dt on
		db.DocumentTypeId = dt.Id
	left join documentsheaders dh on
		db.documenttypeid = dh.documenttypeid and
		db.serieid = dh.serieid and
		db.number = dh.number
	where
		date(db.SessionDate) = (select date(session) from veltenexsession where id=1);
		
-- VIEW TOTALS BY BAR
create or replace view zenvevel_totalsbybar as
select
	SessionDate,
	Bar,
	sum(case when InternalConsumption = 1 then Total else cast(0 as decimal(18,6)) end) as TotalInternal,
	sum(case when InternalConsumption = 1 then cast(0 as decimal(18,6)) else TotalOffers end) as TotalOffers,
	sum(case when InternalConsumption = 1 then cast(0 as decimal(18,6)) else Total	end) as Total,
	sum(case when InternalConsumption = 0 and Signed = 1 then Total else cast(0 as decimal(18,6)) end) as TotalSigned
	from zenvevel_carddetails
	where
		itemkeyid not in ('9002','9014','9015','9016')
	group by bar, SessionDate;
	
-- VIEW ALL BARS TOTAL
create or replace view zenvevel_allbarstotals as
select
	sessiondate,
	sum(TotalInternal) as TotalInternal,
	sum(TotalOffers) as TotalOffers,
	sum(Total) as Total
	from zenvevel_totalsbybar
	group by SessionDate;
	

-- VIEW BARS TOTAL
create or replace view zenvevel_barstotal as
select
	SessionDate,
	Total - TotalOffers as Total
	from zenvevel_allbarstotals
	group by SessionDate;
	
	
-- VIEW TOTALS BY CASHIER
create or replace view zenvevel_totalsbycashier as
select 
	SessionDate,
	Cashier,
	sum(Total) as Total
	from zenvevel_cardstatus
	where
		Cashier > 0 and
		InternalConsumption = 0
	group by
		SessionDate, Cashier;
		
-- VIEW TOTAL CASHIERS
create or replace view zenvevel_totalcashiers as
select
	SessionDate,
	sum(Total) as Total
	from zenvevel_totalsbycashier;

-- VIEW TOTAL BY SERIES
create or replace view zenvevel_totalbyseries as
select 
	v.SessionDate as SessionDate,
	v.SerieName as Name,
	sum(v.cardcount) as CardCount,
	sum(v.Total) as Total
	from zenvevel_cardstatus_count v
	group by
		v.sessiondate, v.SerieId;
		
-- VIEW TOTAL SERIES
create or replace view zenvevel_totalseries as
select
	v.SessionDate as SessionDate,
	sum(v.cardcount) as CardCount,
	sum(v.total) as Total
	from zenvevel_cardstatus_count v
	group by v.sessiondate;
	
-- VIEW TOTALENTRANCE
create or replace view zenvevel_totalentrance as
select 
	SessionDate,
	ifnull(sum(cardcount),0) as cardcount,
	ifnull(sum(total),0) as total
	from zenvevel_cardstatus_count
	where
		SerieId is not null and
		IFNULL(InternalConsumption, 0) = 0
	group by
		SessionDate;
		
-- VIEW TOTALPAID
create or replace view zenvevel_totalpaid as 
select
	SessionDate,
	ifnull(sum(cardcount),0) as cardcount,
	ifnull(sum(total),0) as total
	from zenvevel_cardstatus_count
	where
		SerieId is not null and
		status = 2 and
		InternalConsumption = 0
	group by
		SessionDate;
		
-- VIEW TOTALNOTPAID
create or replace view zenvevel_totalnotpaid as 
select
	SessionDate,
	ifnull(sum(cardcount),0) as cardcount,
	ifnull(sum(total),0) as total
	from zenvevel_cardstatus_count
	where
		SerieId is not null and
	(status IS NULL OR STATUS <> 2)  and
	IFNULL(InternalConsumption, 0) = 0
	group by
		SessionDate;
		
-- VIEW TOTALLOCKED
create or replace view zenvevel_totallocked as
select
	SessionDate,
	ifnull(sum(cardcount),0) as cardcount,
	ifnull(sum(lockedvalue),0) as total
	from zenvevel_cardstatus_count
	where
		SerieId is not null and
		Locked = 1
	group by
		SessionDate;
		
-- VIEW TOTALSIGNED
create or replace view zenvevel_totalsigned as
select
	SessionDate,
	ifnull(sum(signedcount),0) as cardcount,
	ifnull(sum(signedvalue),0) as total
	from zenvevel_cardstatus_count
	where
		SerieId is not null and
		signed = 1
	group by
		SessionDate;

-- VIEW TOTALINTERNAL
create or replace view zenvevel_totalinternals as
select
	SessionDate,
	ifnull(sum(cardcount),0) as cardcount,
	ifnull(sum(internalconsumptionvalue),0) as total
	from zenvevel_cardstatus_count
	where
		SerieId is not null and
		InternalConsumption = 1
	group by
		SessionDate;		
		
-- VIEW TOTAL MINCOSUMPTIONS
create or replace view zenvevel_totalminconsumptions as
select
	SessionDate,
	ifnull(count(itemkeyid),0) as cardcount,
	ifnull(sum(total),0) as total
	from zenvevel_carddetails
	where
		ItemKeyId = '9002' and
		InternalConsumption = 0
	group by
		SessionDate;
		
-- VIEW TOTAL PAIDENTRANCES
create or replace view zenvevel_totalpaidentrances as
select
	SessionDate,
	ifnull(count(itemkeyid),0) as cardcount,
	ifnull(sum(total),0) as total
	from zenvevel_carddetails
	where
		ItemKeyId = '9016'
	group by
		SessionDate;
		
-- VIEW TOTAL 
create or replace view zenvevel_totalcloaks as
select
	SessionDate,
	ifnull(count(itemkeyid),0) as cardcount,
	ifnull(sum(total),0) as total
	from zenvevel_carddetails
	where
		ItemKeyId = '9014'
	group by
		SessionDate;";
        }
    }
}
