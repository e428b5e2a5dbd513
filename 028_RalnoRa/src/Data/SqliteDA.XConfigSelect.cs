/*
 * Maps rows of the XConfig and UsersGroups SQLite tables to and from XConfigBE and UserGroupBE
 * objects for the partial SqliteDA class. Most methods bind values through SqliteParameter arrays;
 * one splices them into the SQL text instead. Each method then runs the SQL through
 * ExecuteCommand, or through GetDataRow when it needs a single result row back. XConfigSelect
 * copies that row column by column into a new entity. XConfigIncrementCounter depends on
 * XConfigSelect: it bumps one counter inside SQL and then re-reads the whole row so the caller
 * receives current values. The database work in each method sits in a try block that logs any
 * exception through Log.Write and rethrows it.
 */
using System;
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public partial class SqliteDA
    {
        #region XDSystem

        #region XConfig

        /// <summary>
        /// Deletes the XConfig row whose Id equals xconf.Id; no other property of the entity is
        /// read. The result is whatever ExecuteCommand reports, and an Id that matches no row is
        /// not treated as an error here.
        /// </summary>
        public int XConfigDelete(XConfigBE xconf)
        {
            SqliteParameter[] parameters = new SqliteParameter[1];
            string commandText =
                   @"Delete from XConfig    
                     Where        
                       Id = @p_id;";
            int returnValue;

            try
            {
                parameters[0] = new SqliteParameter("@p_id", DbType.Int32);
                parameters[0].Value = xconf.Id;

                // The Id travels as a typed Int32 parameter rather than as part of the SQL text,
                // so the statement text stays constant.
                returnValue = ExecuteCommand(commandText, parameters);
            }
            catch (Exception ex)
            {
                // The exception is logged before it is rethrown, so the caller still receives the
                // failure and the log keeps a record of it.
                Log.Write(ex);
                throw ex;
            }

            return returnValue;
        }

        /// <summary>
        /// Loads the XConfig row with the given Id into a new XConfigBE, or returns null when no
        /// such row exists. Columns are converted one by one, and a column that holds NULL leaves
        /// the matching property at whatever XConfigBE sets by default.
        /// </summary>
        public XConfigBE XConfigSelect(int xconfId)
        {
            XConfigBE xconf;
            DataRow row;

            SqliteParameter[] parameters = new SqliteParameter[1];
            // Many columns are wrapped in ifnull, so a NULL stored value arrives as the default
            // shown here. For example, Shift becomes 1, OnlineStock becomes 1 and LastSessionClose
            // becomes '1900-01-01'. Columns without ifnull, such as Session, the Printer columns
            // or CompanyID, can still come back NULL and are then skipped by the IsNull guards
            // below.
            string commandText =
                   @"Select 
                        Session, SessionDate, OsDate, InvoiceCounter,SubTotalCounter, DefaultSerie, DefaultPaymentType, DefaultCurrency
                        , SalePoint1, SalePoint2, SalePoint3
                        , SalePoint4, SalePoint5, Printer1, Printer2, Printer3, Printer4, Printer5, Printer6, Printer7, Printer8
                        , Printer9, Printer10, Printer11, Printer12, Printer13, Printer14, Printer15, Printer16, Printer17, Printer18
                        , Printer19, Printer20, Language1, LanguageIcon1, Language2, LanguageIcon2, Language3, LanguageIcon3, Language4
                        , LanguageIcon4, Language5, LanguageIcon5, ifnull(SignatureHashPT,'') as SignatureHashPT, ifnull(SignatureVersionPT,0) as SignatureVersionPT, ifnull(OrderCounter,0) as OrderCounter, ifnull(SignatureHashSubPT,'') as SignatureHashSubPT 
                        , ifnull(UpdateScript,0) as UpdateScript, ifnull(Shift,1) as Shift 
                        , ifnull(ClosedMondays,0) as ClosedMondays, ifnull(ClosedTuesdays,0) as ClosedTuesdays, ifnull(ClosedWednesdays,0) as ClosedWednesdays 
                        , ifnull(ClosedThursdays,0) as ClosedThursdays, ifnull(ClosedFridays,0) as ClosedFridays, ifnull(ClosedSaturdays,0) as ClosedSaturdays, ifnull(ClosedSundays,0) as ClosedSundays 
                        , ifnull(CloseDayCashier,0) as CloseDayCashier, ifnull(CloseDaySendEmail,0) as CloseDaySendEmail, SignatureHashManualPT, ManualInvoiceCounter, ifnull(LastSessionClose,'1900-01-01') as LastSessionClose 
                        , ifnull(AutoCloseSession,0) as AutoCloseSession, ifnull(AutoCloseTime,'1900-01-01') as AutoCloseTime, ifnull(FamiXAlphaSort,0) as FamiXAlphaSort 
 
                        , ifnull(CustomerFields, 0) as CustomerFields
                        , ifnull(BusinessDataGlobal,'') as BusinessDataGlobal, ifnull(UserPasswordRequired, 0) as UserPasswordRequired, ifnull(ChangeCustomerData, 0) as ChangeCustomerData, ServiceTxtTax, ifnull(SalesManLine, 0) as SalesManLine 
                        , ifnull(CardPrefix,'') as CardPrefix, ifnull(ItemPrefix,'') as ItemPrefix, ifnull(TransactionHistory,0) as TransactionHistory 
                        , ifnull(OpenTablesOnce,0) as OpenTablesOnce, ifnull(InitializedCardsOnly,0) as InitializedCardsOnly, ifnull(SerieCardsOnly,0) as SerieCardsOnly 
                        , ifnull(CustomerLineDiscount,0) as CustomerLineDiscount, ifnull(FixOffer,0) as FixOffer,  ifnull(MaxOfferQty,0) as MaxOfferQty, ifnull(DeliveryTaxesGroupId, 0) AS DeliveryTaxesGroupId
                        , TaxCountryRegion, ifnull(ResetOrderCounter, 0) as ResetOrderCounter, ifnull(AskNumberPersons,0) as AskNumberPersons, ifnull(HoldingTax,0) as HoldingTax 
 
                        , ifnull(OrdersById,0) as OrdersById, ifnull(Version,0) as Version, ifnull(ExclusiveBoards,0) as ExclusiveBoards
                        , ifnull(SyncStamp,'1900-01-01') as SyncStamp, UsernameAT, PasswordAT, ifnull(UseTransportationWS,0) as UseTransportationWS 
 
                        , ifnull(LockAfterSCONTA,0) as LockAfterSCONTA, CompanyID, UpdateLocation, UpdateUser, UpdatePass 
 
                        , ifnull(CloakIni,0) as CloakIni, ifnull(CloakEnd,0) as CloakEnd, ifnull(CloakIsExtra,0) as CloakIsExtra
                        , ifnull(CancelRequestByBar,0) as CancelRequestByBar, ifnull(OnlineStock,1) as OnlineStock, SearchByGlassButton 
                        , ifnull(ServiceTxTaxesId,1) as ServiceTxTaxesId, ifnull(CashVatRegime,0) as CashVatRegime, ifnull(DeliveryServiceTax,0) as DeliveryServiceTax
                        , RegionId, ifnull(ServiceTaxAfterDiscount,1) as ServiceTaxAfterDiscount, ifnull(UsingServiceTax,1) as UsingServiceTax, ifnull(ServiceTaxType,0) as ServiceTaxType, ServiceTaxRule, ifnull(ICDocumentTypeId,0) as ICDocumentTypeId, ifnull(ICPriceLine,1) as ICPriceLine,ifnull(ICPaymentTypeId,0) as ICPaymentTypeId, UpdateNetwork
                        , ManualMovementsCashier, SecoundDefaultCurrency, ifnull(PrintByFiles,0) as PrintByFiles, OrderCounterDelivery, Printer21, Printer22, Printer23, ifnull(PrintFreePass,0) as PrintFreePass, DatabaseIdentifier
                    From XConfig    
                    Where        
                        Id = @p_id;";

            try
            {
                parameters[0] = new SqliteParameter("@p_id", DbType.Int32);
                parameters[0].Value = xconfId;

                // GetDataRow returns a single row here, because Id is matched for equality.
                row = GetDataRow(commandText, parameters);

                // A null row means no XConfig record has this Id, and the method returns null
                // instead of an empty entity, so callers must check for null.
                if (row != null)
                {
                    xconf = new XConfigBE();
                    // Id is not among the selected columns, so it is copied from the argument.
                    xconf.Id = xconfId;

                    // Numeric fields are read by turning the value into text and converting it. If
                    // the text is not a whole number, for example "12.5", Convert.ToInt32 throws a
                    // FormatException. The catch below logs and rethrows it, so a partly filled
                    // entity is never returned.
                    if(!row.IsNull("Session")) { xconf.Session = Convert.ToInt32(row["Session"].ToString()); }
                    if(!row.IsNull("SessionDate")) { xconf.SessionDate = Convert.ToDateTime(row["SessionDate"].ToString()); }
                    if(!row.IsNull("OsDate")) { xconf.OsDate = Convert.ToDateTime(row["OsDate"].ToString()); }
                    if(!row.IsNull("InvoiceCounter")) { xconf.InvoiceCounter = Convert.ToInt32(row["InvoiceCounter"].ToString()); }
                    if(!row.IsNull("DefaultSerie")) { xconf.DefaultSerie = Convert.ToInt32(row["DefaultSerie"].ToString()); }
                    if(!row.IsNull("DefaultPaymentType")) { xconf.DefaultPaymentType = Convert.ToInt32(row["DefaultPaymentType"].ToString()); }
                    if(!row.IsNull("DefaultCurrency")) { xconf.DefaultCurrency = Convert.ToInt32(row["DefaultCurrency"].ToString()); }
                    // Sale point, printer and language columns are copied as plain text with no
                    // parsing.
                    if(!row.IsNull("SalePoint1")) { xconf.SalePoint1 = row["SalePoint1"].ToString(); }
                    if(!row.IsNull("SalePoint2")) { xconf.SalePoint2 = row["SalePoint2"].ToString(); }
                    if(!row.IsNull("SalePoint3")) { xconf.SalePoint3 = row["SalePoint3"].ToString(); }
                    if(!row.IsNull("SalePoint4")) { xconf.SalePoint4 = row["SalePoint4"].ToString(); }
                    if(!row.IsNull("SalePoint5")) { xconf.SalePoint5 = row["SalePoint5"].ToString(); }
                    if(!row.IsNull("Printer1")) { xconf.Printer1 = row["Printer1"].ToString(); }
                    if(!row.IsNull("Printer2")) { xconf.Printer2 = row["Printer2"].ToString(); }
                    if(!row.IsNull("Printer3")) { xconf.Printer3 = row["Printer3"].ToString(); }
                    if(!row.IsNull("Printer4")) { xconf.Printer4 = row["Printer4"].ToString(); }
                    if(!row.IsNull("Printer5")) { xconf.Printer5 = row["Printer5"].ToString(); }
                    if(!row.IsNull("Printer6")) { xconf.Printer6 = row["Printer6"].ToString(); }
                    if(!row.IsNull("Printer7")) { xconf.Printer7 = row["Printer7"].ToString(); }
                    if(!row.IsNull("Printer8")) { xconf.Printer8 = row["Printer8"].ToString(); }
                    if(!row.IsNull("Printer9")) { xconf.Printer9 = row["Printer9"].ToString(); }
                    if(!row.IsNull("Printer10")) { xconf.Printer10 = row["Printer10"].ToString(); }
                    if(!row.IsNull("Printer11")) { xconf.Printer11 = row["Printer11"].ToString(); }
                    if(!row.IsNull("Printer12")) { xconf.Printer12 = row["Printer12"].ToString(); }
                    if(!row.IsNull("Printer13")) { xconf.Printer13 = row["Printer13"].ToString(); }
                    if(!row.IsNull("Printer14")) { xconf.Printer14 = row["Printer14"].ToString(); }
                    if(!row.IsNull("Printer15")) { xconf.Printer15 = row["Printer15"].ToString(); }
                    if(!row.IsNull("Printer16")) { xconf.Printer16 = row["Printer16"].ToString(); }
                    if(!row.IsNull("Printer17")) { xconf.Printer17 = row["Printer17"].ToString(); }
                    if(!row.IsNull("Printer18")) { xconf.Printer18 = row["Printer18"].ToString(); }
                    if(!row.IsNull("Printer19")) { xconf.Printer19 = row["Printer19"].ToString(); }
                    if(!row.IsNull("Printer20")) { xconf.Printer20 = row["Printer20"].ToString(); }
                    if(!row.IsNull("Language1")) { xconf.Language1 = row["Language1"].ToString(); }
                    if(!row.IsNull("LanguageIcon1")) { xconf.LanguageIcon1 = row["LanguageIcon1"].ToString(); }
                    if(!row.IsNull("Language2")) { xconf.Language2 = row["Language2"].ToString(); }
                    if(!row.IsNull("LanguageIcon2")) { xconf.LanguageIcon2 = row["LanguageIcon2"].ToString(); }
                    if(!row.IsNull("Language3")) { xconf.Language3 = row["Language3"].ToString(); }
                    if(!row.IsNull("LanguageIcon3")) { xconf.LanguageIcon3 = row["LanguageIcon3"].ToString(); }
                    if(!row.IsNull("Language4")) { xconf.Language4 = row["Language4"].ToString(); }
                    if(!row.IsNull("LanguageIcon4")) { xconf.LanguageIcon4 = row["LanguageIcon4"].ToString(); }
                    if(!row.IsNull("Language5")) { xconf.Language5 = row["Language5"].ToString(); }
                    if(!row.IsNull("LanguageIcon5")) { xconf.LanguageIcon5 = row["LanguageIcon5"].ToString(); }
                    // ifnull turns a NULL signature hash into an empty string, so this property
                    // receives an empty string rather than staying unset.
                    if(!row.IsNull("SignatureHashPT")) { xconf.SignatureHashPT = row["SignatureHashPT"].ToString(); }
                    if(!row.IsNull("SignatureVersionPT")) { xconf.SignatureVersionPT = Convert.ToInt32(row["SignatureVersionPT"].ToString()); }
                    if(!row.IsNull("OrderCounter")) { xconf.OrderCounter = Convert.ToInt32(row["OrderCounter"].ToString()); }
                    // The query names this column SubTotalCounter. DataRow lookup by name falls
                    // back to a case-insensitive match, so "SubtotalCounter" still finds it.
                    if(!row.IsNull("SubtotalCounter")) { xconf.SubTotalCounter = Convert.ToInt32(row["SubtotalCounter"].ToString()); }
                    if(!row.IsNull("UpdateScript")) { xconf.UpdateScript = Convert.ToInt32(row["UpdateScript"].ToString()); }
                    if(!row.IsNull("SignatureHashSubPT")) { xconf.SignatureHashSubPT = row["SignatureHashSubPT"].ToString(); }
                    if(!row.IsNull("Shift")) { xconf.Shift = Convert.ToInt32(row["Shift"].ToString()); }
                    // Flag rule used by most boolean columns: only the text "0" gives false, and
                    // any other text, such as "1" or "2", gives true. Because ifnull supplies 0, a
                    // NULL weekday column ends up false.
                    if(!row.IsNull("ClosedMondays")) { if(row["ClosedMondays"].ToString() == "0") 	{ xconf.ClosedMondays = false; } else { xconf.ClosedMondays = true; } }
                    if(!row.IsNull("ClosedTuesdays")) { if(row["ClosedTuesdays"].ToString() == "0") 	{ xconf.ClosedTuesdays = false; } else { xconf.ClosedTuesdays = true; } }
                    if(!row.IsNull("ClosedWednesdays")) { if(row["ClosedWednesdays"].ToString() == "0") 	{ xconf.ClosedWednesdays = false; } else { xconf.ClosedWednesdays = true; } }
                    if(!row.IsNull("ClosedThursdays")) { if(row["ClosedThursdays"].ToString() == "0") 	{ xconf.ClosedThursdays = false; } else { xconf.ClosedThursdays = true; } }
                    if(!row.IsNull("ClosedFridays")) { if(row["ClosedFridays"].ToString() == "0") 	{ xconf.ClosedFridays = false; } else { xconf.ClosedFridays = true; } }
                    if(!row.IsNull("ClosedSaturdays")) { if(row["ClosedSaturdays"].ToString() == "0") 	{ xconf.ClosedSaturdays = false; } else { xconf.ClosedSaturdays = true; } }
                    if(!row.IsNull("ClosedSundays")) { if(row["ClosedSundays"].ToString() == "0") 	{ xconf.ClosedSundays = false; } else { xconf.ClosedSundays = true; } }
                    if(!row.IsNull("CloseDayCashier")) { if(row["CloseDayCashier"].ToString() == "0") 	{ xconf.CloseDayCashier = false; } else { xconf.CloseDayCashier = true; } }
                    if(!row.IsNull("CloseDaySendEmail")) { if(row["CloseDaySendEmail"].ToString() == "0") 	{ xconf.CloseDaySendEmail = false; } else { xconf.CloseDaySendEmail = true; } }
                    if(!row.IsNull("SignatureHashManualPT")) { xconf.SignatureHashManualPT = row["SignatureHashManualPT"].ToString(); }
                    if(!row.IsNull("ManualInvoiceCounter")) { xconf.ManualInvoiceCounter = Convert.ToInt32(row["ManualInvoiceCounter"].ToString()); }
                    // This is the fallback for a NULL column. When TryParse fails, it sets its out
                    // value to DateTime.MinValue, so unparseable text such as "abc" yields
                    // MinValue, not 1900-01-01.
                    var lastSessionClose = Convert.ToDateTime("1900-01-01");
                    if(!row.IsNull("LastSessionClose")) { DateTime.TryParse(row["LastSessionClose"].ToString(), out lastSessionClose); }
                    xconf.LastSessionClose = lastSessionClose;
                    if(!row.IsNull("AutoCloseSession")) { if(row["AutoCloseSession"].ToString() == "0") 	{ xconf.AutoCloseSession = false; } else { xconf.AutoCloseSession = true; } }
                    // AutoCloseTime follows the same rule: 1900-01-01 when NULL, and
                    // DateTime.MinValue when the text cannot be parsed as a date.
                    var autoCloseTime = Convert.ToDateTime("1900-01-01");
                    if(!row.IsNull("AutoCloseTime")) { DateTime.TryParse(row["AutoCloseTime"].ToString(), out autoCloseTime); }
                    xconf.AutoCloseTime = autoCloseTime;
                    if(!row.IsNull("FamiXAlphaSort")) { if(row["FamiXAlphaSort"].ToString() == "0") { xconf.FamixAlphaSort = false; } else { xconf.FamixAlphaSort = true; } }
                    if(!row.IsNull("CustomerFields")) { if(row["CustomerFields"].ToString() == "0") { xconf.CustomerFields = false; } else { xconf.CustomerFields = true; } }
                    if(!row.IsNull("BusinessDataGlobal")) { xconf.BusinessDataGlobal = row["BusinessDataGlobal"].ToString(); }
                    if(!row.IsNull("UserPasswordRequired")) { if(row["UserPasswordRequired"].ToString() == "0") { xconf.UserPasswordRequired = false; } else { xconf.UserPasswordRequired = true; } }
                    if(!row.IsNull("ChangeCustomerData")) { if(row["ChangeCustomerData"].ToString() == "0") { xconf.ChangeCustomerData = false; } else { xconf.ChangeCustomerData = true; } }
                    // ServiceTxtTax and FixOffer are parsed as decimals by
                    // StringUtils.StringToDecimal instead of Convert.
                    if(!row.IsNull("ServiceTxtTax")) { xconf.ServiceTxtTax = StringUtils.StringToDecimal(row["ServiceTxtTax"].ToString()); }
                    if(!row.IsNull("SalesManLine")) { if(row["SalesManLine"].ToString() == "0") { xconf.SalesManLine = false; } else { xconf.SalesManLine = true; } }
                    if(!row.IsNull("CardPrefix")) { xconf.CardPrefix = row["CardPrefix"].ToString(); }
                    if(!row.IsNull("ItemPrefix")) { xconf.ItemPrefix = row["ItemPrefix"].ToString(); }
                    if(!row.IsNull("TransactionHistory")) { if(row["TransactionHistory"].ToString() == "0") { xconf.TransactionHistory = false; } else { xconf.TransactionHistory = true; } }
                    if(!row.IsNull("SerieCardsOnly")) { if(row["SerieCardsOnly"].ToString() == "0") { xconf.SerieCardsOnly = false; } else { xconf.SerieCardsOnly = true; } }
                    if(!row.IsNull("CustomerLineDiscount")) { if(row["CustomerLineDiscount"].ToString() == "0") { xconf.CustomerLineDiscount = false; } else { xconf.CustomerLineDiscount = true; } }
                    // int.Parse behaves like Convert.ToInt32 here, because the value is never null
                    // after the IsNull check.
                    if(!row.IsNull("DeliveryTaxesGroupId")) { xconf.DeliveryTaxesGroupId = int.Parse(row["DeliveryTaxesGroupId"].ToString()); }
                    if(!row.IsNull("FixOffer")) { xconf.FixOffer = StringUtils.StringToDecimal(row["FixOffer"].ToString()); }
                    if(!row.IsNull("MaxOfferQty")) { xconf.MaxOfferQty = Convert.ToInt32(row["MaxOfferQty"].ToString()); }
                    if(!row.IsNull("TaxCountryRegion")) { xconf.TaxCountryRegion = row["TaxCountryRegion"].ToString(); }
                    if(!row.IsNull("ResetOrderCounter")) { if(row["ResetOrderCounter"].ToString() == "0") { xconf.ResetOrderCounter = false; } else { xconf.ResetOrderCounter = true; } }
                    if(!row.IsNull("AskNumberPersons")) { if(row["AskNumberPersons"].ToString() == "0") 	{ xconf.AskNumberPersons = false; } else { xconf.AskNumberPersons = true; } }
                    if(!row.IsNull("HoldingTax")) { if(row["HoldingTax"].ToString() == "0") 	{ xconf.HoldingTax = false; } else { xconf.HoldingTax = true; } }
                    if(!row.IsNull("OrdersById")) { if(row["OrdersById"].ToString() == "0") 	{ xconf.OrdersById = false; } else { xconf.OrdersById = true; } }
                    // A Version text that TryGetDecimal cannot read gives 0 instead of an
                    // exception. Together with ifnull(Version,0), both NULL and unreadable values
                    // end as 0.
                    if(!row.IsNull("Version")) { decimal xconfVersion;
                               if(StringUtils.TryGetDecimal(row["Version"].ToString(), out xconfVersion)) {
                                   xconf.Version = xconfVersion;
                               } else {
                                   xconf.Version = 0;
                               }}
                    if(!row.IsNull("ExclusiveBoards")) { if(row["ExclusiveBoards"].ToString() == "0") { xconf.ExclusiveBoards = false; } else { xconf.ExclusiveBoards = true; } }
                    // A NULL stored stamp reaches this line as 1900-01-01 through the query's
                    // ifnull. The DateTime.Now branch applies only when the row value itself is
                    // DBNull.
                    if(!row.IsNull("SyncStamp")) { xconf.SyncStamp = Convert.ToDateTime(row["SyncStamp"].ToString()); } else { xconf.SyncStamp = DateTime.Now; }
                    if(!row.IsNull("UsernameAT")) { xconf.UsernameAT = row["UsernameAT"].ToString(); }
                    if(!row.IsNull("PasswordAT")) { xconf.PasswordAT = row["PasswordAT"].ToString(); }
                    if(!row.IsNull("UseTransportationWS")) { if(row["UseTransportationWS"].ToString() == "0") 	{ xconf.UseTransportationWS = false; } else { xconf.UseTransportationWS = true; } }
                    // Unlike the flags above, a DBNull value here sets the property to true rather
                    // than leaving it unset. Any text other than "0" also gives true.
                    if (!row.IsNull("LockAfterSCONTA")) { xconf.LockAfterSCONTA = row["LockAfterSCONTA"].ToString() != "0" ? true : false; } else { xconf.LockAfterSCONTA = true; }
                    if(!row.IsNull("CompanyID")) { xconf.CompanyID = row["CompanyID"].ToString(); }
                    if(!row.IsNull("UpdateLocation")) { xconf.UpdateLocation = row["UpdateLocation"].ToString(); }
                    if(!row.IsNull("UpdateUser")) { xconf.UpdateUser = row["UpdateUser"].ToString(); }
                    if(!row.IsNull("UpdatePass")) { xconf.UpdatePass = row["UpdatePass"].ToString(); }
                    if(!row.IsNull("CloakIni")) { xconf.CloakIni = Convert.ToInt32(row["CloakIni"].ToString()); }
                    if(!row.IsNull("CloakEnd")) { xconf.CloakEnd = Convert.ToInt32(row["CloakEnd"].ToString()); }
                    // These three flags also treat the word false in any letter case as false. For
                    // example, "False" and "FALSE" both give false, while "1" gives true.
                    if (!row.IsNull("CloakIsExtra")) { if (row["CloakIsExtra"].ToString() == "0" || row["CloakIsExtra"].ToString().ToUpper() == "FALSE") { xconf.CloakIsExtra = false; } else { xconf.CloakIsExtra = true; } }
                    if (!row.IsNull("SearchByGlassButton")) { if (row["SearchByGlassButton"].ToString() == "0" || row["SearchByGlassButton"].ToString().ToUpper() == "FALSE") { xconf.SearchByGlassButton = false; } else { xconf.SearchByGlassButton = true; } }
                    // A DBNull value explicitly sets CancelRequestByBar to false.
                    if (!row.IsNull("CancelRequestByBar")) { if (row["CancelRequestByBar"].ToString() == "0" || row["CancelRequestByBar"].ToString().ToUpper() == "FALSE") { xconf.CancelRequestByBar = false; } else { xconf.CancelRequestByBar = true; } } else { xconf.CancelRequestByBar = false; }
                    // There is no IsNull guard because ifnull(OnlineStock,1) already turns NULL
                    // into 1, which reads as true here.
                    if(row["OnlineStock"].ToString() == "0" || row["OnlineStock"].ToString().ToUpper() == "FALSE") { xconf.OnlineStock = false; } else { xconf.OnlineStock = true; }
                    if(!row.IsNull("ServiceTxTaxesId")) { xconf.ServiceTxTaxesId = Convert.ToInt32(row["ServiceTxTaxesId"].ToString()); }
                    // For CashVatRegime and DeliveryServiceTax, only "0" or exactly "FALSE" gives
                    // false; any other text gives true, and DBNull gives false.
                    if (!row.IsNull("CashVatRegime")) { if (row["CashVatRegime"].ToString() == "0" || row["CashVatRegime"].ToString() == "FALSE") { xconf.CashVatRegime = false; } else { xconf.CashVatRegime = true; } } else { xconf.CashVatRegime = false; }
                    if (!row.IsNull("DeliveryServiceTax")) { if (row["DeliveryServiceTax"].ToString() == "0" || row["DeliveryServiceTax"].ToString() == "FALSE") { xconf.DeliveryServiceTax = false; } else { xconf.DeliveryServiceTax = true; } } else { xconf.DeliveryServiceTax = false; }
                    // The first time a row with a RegionId is read, this also loads
                    // GlobalListRegions through GetXConfigRegionList. Later selects reuse that
                    // list for as long as it stays non-null.
                    if (!row.IsNull("RegionId")) { xconf.RegionId = Convert.ToInt32(row["RegionId"].ToString()); if (GlobalListRegions == null) { GlobalListRegions = GetXConfigRegionList(); } }
                    if (!row.IsNull("Printer21")) { xconf.Printer21 = row["Printer21"].ToString(); }
                    if (!row.IsNull("Printer22")) { xconf.Printer22 = row["Printer22"].ToString(); }
                    if (!row.IsNull("Printer23")) { xconf.Printer23 = row["Printer23"].ToString(); }
                    // ifnull makes ServiceTaxAfterDiscount and UsingServiceTax default to true,
                    // and ServiceTaxType default to false.
                    if (!row.IsNull("ServiceTaxAfterDiscount")) { if (row["ServiceTaxAfterDiscount"].ToString() == "0") { xconf.ServiceTaxAfterDiscount = false; } else { xconf.ServiceTaxAfterDiscount = true; } }
                    if (!row.IsNull("UsingServiceTax")) { if (row["UsingServiceTax"].ToString() == "0") { xconf.UsingServiceTax = false; } else { xconf.UsingServiceTax = true; } }
                    if (!row.IsNull("ServiceTaxType")) { if (row["ServiceTaxType"].ToString() == "0") { xconf.ServiceTaxType = false; } else { xconf.ServiceTaxType = true; } }
                    if (!row.IsNull("ServiceTaxRule")) { xconf.ServiceTaxRule = Convert.ToInt32(row["ServiceTaxRule"].ToString()); }
                    if (!row.IsNull("ICDocumentTypeId")) { xconf.ICDocumentTypeId = Convert.ToInt32(row["ICDocumentTypeId"].ToString()); }
                    if (!row.IsNull("ICPriceLine")) { xconf.ICPriceLine = Convert.ToInt32(row["ICPriceLine"].ToString()); }
                    if (!row.IsNull("ICPaymentTypeId")) { xconf.ICPaymentTypeId = Convert.ToInt32(row["ICPaymentTypeId"].ToString()); }
                    if (!row.IsNull("UpdateNetwork")) { xconf.UpdateNetwork = row["UpdateNetwork"].ToString(); }
                    // This flag works the other way round from the others: only "1" or true in any
                    // letter case gives true. Any other text, for example "2", gives false. The
                    // raw value is also written to the console on every read.
                    if (!row.IsNull("ManualMovementsCashier")) { Console.WriteLine(row["ManualMovementsCashier"].ToString()); if (row["ManualMovementsCashier"].ToString() == "1" || row["ManualMovementsCashier"].ToString().ToUpper() == "TRUE") { xconf.ManualMovementsCashier = true; } else { xconf.ManualMovementsCashier = false; } }
                    if (!row.IsNull("SecoundDefaultCurrency")) { xconf.SecoundDefaultCurrency = Convert.ToInt32(row["SecoundDefaultCurrency"].ToString()); }
                    if (!row.IsNull("PrintByFiles")) { if (row["PrintByFiles"].ToString() == "0") { xconf.PrintByFiles = false; } else { xconf.PrintByFiles = true; } }
                    if (!row.IsNull("OrderCounterDelivery")) { xconf.OrderCounterDelivery = Convert.ToInt32(row["OrderCounterDelivery"].ToString()); }
                    if (!row.IsNull("PrintFreePass")) { if (row["PrintFreePass"].ToString() == "0") { xconf.PrintFreePass = false; } else { xconf.PrintFreePass = true; } }
                    // new Guid throws a FormatException when the text is not in a GUID format, and
                    // that exception reaches the catch below like any other conversion failure.
                    if(!row.IsNullOrNotExists("DatabaseIdentifier")) { xconf.DatabaseIdentifier = new Guid(row["DatabaseIdentifier"].ToString()); }

                    return xconf;
                }
                else return  null;
            }
            catch(Exception ex)
            {
                // Any conversion or query exception ends the select at this point; it is logged
                // and rethrown, and no partly built entity is returned.
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Adds one to a single counter column of the XConfig row inside SQL, then returns a
        /// freshly read XConfigBE. The entity passed in is not updated with the new counter value;
        /// the caller must use the returned object instead.
        /// </summary>
        public XConfigBE XConfigIncrementCounter(XConfigBE xconf, CounterType counterType)
        {
            // An Id of 0 counts as unset and is replaced by IniFile.ConfigID. This assignment also
            // changes the caller's object.
            if(xconf.Id == 0)  { xconf.Id = IniFile.ConfigID; }
            
            // The column name and the Id are placed into this template by text replacement. ifnull
            // makes a NULL counter count as 0, so it becomes 1; a counter at 41 becomes 42.
            string commandText = 
                    @"update XConfig     set <<COUNTERTYPE>> = ifnull(<<COUNTERTYPE>>,0) + 1     where     Id = <<CONFIGID>>; ";

            // Only these four CounterType values map to a column name in the template.
            switch (counterType)
            {
                case CounterType.InvoiceCounter:
                    commandText = commandText.Replace("<<COUNTERTYPE>>", "InvoiceCounter");
                    break;
                case CounterType.ManualInvoiceCounter:
                    commandText = commandText.Replace("<<COUNTERTYPE>>", "ManualInvoiceCounter");
                    break;                        
                case CounterType.SubTotalCounter:
                    commandText = commandText.Replace("<<COUNTERTYPE>>", "SubTotalCounter");
                    break;
                case CounterType.OrderCounter:
                    commandText = commandText.Replace("<<COUNTERTYPE>>", "OrderCounter");
                    break;
            }
            
            // xconf.Id is an int, so the text inserted here consists only of digits and an
            // optional minus sign.
            commandText = commandText.Replace("<<CONFIGID>>", xconf.Id.ToString());

            try
            {
                // No parameters are passed, because every value is already written into
                // commandText.
                ExecuteCommand(commandText);  
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }

            // The whole row is re-read so the returned object carries the updated counter. If the
            // row no longer exists, XConfigSelect returns null and so does this method.
            xconf = XConfigSelect(xconf.Id);

            return xconf;
        }

        #endregion

        #region UsersGroups

        /// <summary>
        /// Inserts a UsersGroups row with the caller's Id and Description, and then writes an Id
        /// read back from the table into userGroup. Returns 0 when that read-back row is present
        /// and -1 otherwise.
        /// </summary>
        public int UserGroupInsert(UserGroupBE userGroup)
        {
            SqliteParameter[] parameters = new SqliteParameter[2];
            // The command holds two statements. The trailing select returns one value, the largest
            // Id in UsersGroups after the insert, and that value is the row GetDataRow hands back.
            string commandText =
                    @"Insert into 
                        UsersGroups(
                            Id, Description)
                        values(
                            @p_id, @p_description); 
                        select max(ifnull(id,0)) from UsersGroups;";

            try
            {
                parameters[0] = new SqliteParameter("@p_id", DbType.Int32);
                parameters[0].Value = userGroup.Id;
                parameters[1] = new SqliteParameter("@p_description", DbType.String);
                parameters[1].Value = userGroup.Description;
                // The description parameter is declared with a size of 40; the same size is used
                // in UserGroupUpdate.
                parameters[1].Size = 40;

                DataRow row = GetDataRow(commandText, parameters);

                if(row != null)
                {
                    // userGroup.Id is overwritten with the maximum Id value returned by the
                    // select, not necessarily the value that was passed in.
                    userGroup.Id = Convert.ToInt32(row[0]);
                    return 0;
                }
                else
                {
                    // With no row returned, the Id is reset to 0, so callers can detect the
                    // failure either from the return value of -1 or from the Id.
                    userGroup.Id = 0;
                    return -1;
                }
                
            }
            catch (Exception ex)
            {
                // The exception is logged and rethrown, so a failed insert never returns 0.
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Changes only the Description of the UsersGroups row with userGroup.Id, and returns
        /// ExecuteCommand's result. An Id that matches no row is not treated as an error here.
        /// </summary>
        public int UserGroupUpdate(UserGroupBE userGroup)
        {
            SqliteParameter[] parameters = new SqliteParameter[2];
            string commandText =
                    @"Update UsersGroups    
                        Set         
                            Description = @p_description    
                        Where         
                            Id = @p_id;";
            int returnValue;

            try
            {
                parameters[0] = new SqliteParameter("@p_id", DbType.Int32);
                parameters[0].Value = userGroup.Id;
                parameters[1] = new SqliteParameter("@p_description", DbType.String);
                parameters[1].Value = userGroup.Description;
                parameters[1].Size = 40;

                // The description uses the same parameter name and size as in UserGroupInsert, so
                // both methods write the column the same way.
                returnValue = ExecuteCommand(commandText, parameters);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }

            return returnValue;
        }

        #endregion

        #endregion
    }
}
