/*
 * Loads and writes the XConfig settings row, user groups and sale points in MySQL for the MySqlDA
 * data-access class. XConfigSelect reads one XConfig row by Id into an XConfigBE.
 * XConfigIncrementCounter raises one counter column in the database, then calls XConfigSelect and
 * returns a newly loaded object. The user group methods pair each UsersGroups statement with a
 * save or delete of the group's extra data through ExtendableObjectDataProvider. The sale point
 * methods keep the SalePointN text column on XConfig and the matching XConfigSalePoints row in
 * step within one command. Each method wraps its database work in a try block that logs the
 * exception through Log.Write and rethrows it.
 */
using MySql.Data.MySqlClient;
using System;
using System.Data;
using System.Data.Common;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public partial class MySqlDA
    {
        #region XConfig
        /// <summary>
        /// Returns the settings for one XConfig Id as an XConfigBE, or null when no row has that
        /// Id. It runs one parameterised query through GetDataRow and then copies the columns onto
        /// the entity one by one. Each copy is skipped when the column is NULL, so that property
        /// keeps the value the XConfigBE constructor gave it. The method may also fill
        /// GlobalListRegions as a side effect when the row has a RegionId.
        /// </summary>
        public XConfigBE XConfigSelect(int xconfId)
        {
            XConfigBE xConfigBe;
            DataRow dr;

            // One slot, for the @p_id parameter bound to xconfId.
            MySqlParameter[] parameters = new MySqlParameter[1];

            // Many columns are wrapped in ifnull and cast(... as signed), so a NULL in the table
            // arrives as a fixed default and numeric flags arrive as integers. The defaults are 0,
            // 1 for Shift, OnlineStock, DeliveryTaxesGroupId and ServiceTxTaxesId, empty text, or
            // 1900-01-01, and for these columns the IsNull checks below always pass. Unwrapped
            // columns such as Session, SessionDate, the printer and language names,
            // TaxCountryRegion or RegionId can still be NULL, and their properties are then left
            // unset. Adding a property means adding its column here and a matching block below.
            string strCommand = @"Select 
        Session, SessionDate, OsDate, InvoiceCounter,SubTotalCounter, DefaultSerie, DefaultPaymentType, DefaultCurrency, SalePoint1, SalePoint2, SalePoint3
    , SalePoint4, SalePoint5, Printer1, Printer2, Printer3, Printer4, Printer5, Printer6, Printer7, Printer8
    , Printer9, Printer10, Printer11, Printer12, Printer13, Printer14, Printer15, Printer16, Printer17, Printer18
    , Printer19, Printer20, Language1, LanguageIcon1, Language2, LanguageIcon2, Language3, LanguageIcon3, Language4
    , LanguageIcon4, Language5, LanguageIcon5, ifnull(SignatureHashPT,'') as SignatureHashPT, cast(ifnull(SignatureVersionPT,0)as signed) as SignatureVersionPT, cast(ifnull(OrderCounter,0)as signed) as OrderCounter, ifnull(SignatureHashSubPT,'') as SignatureHashSubPT 
    , cast(ifnull(UpdateScript,0)as signed) as UpdateScript, cast(ifnull(Shift,1)as signed) as Shift 
    , cast(ifnull(ClosedMondays,0) as signed) as ClosedMondays, cast(ifnull(ClosedTuesdays,0) as signed) as ClosedTuesdays, cast(ifnull(ClosedWednesdays,0) as signed) as ClosedWednesdays 
    , cast(ifnull(ClosedThursdays,0) as signed) as ClosedThursdays, cast(ifnull(ClosedFridays,0) as signed) as ClosedFridays, cast(ifnull(ClosedSaturdays,0) as signed) as ClosedSaturdays, cast(ifnull(ClosedSundays,0) as signed) as ClosedSundays 
    , cast(ifnull(CloseDayCashier,0) as signed) as CloseDayCashier, cast(ifnull(CloseDaySendEmail,0) as signed) as CloseDaySendEmail, SignatureHashManualPT, ManualInvoiceCounter, ifnull(LastSessionClose,'1900-01-01') as LastSessionClose 
    , cast(ifnull(AutoCloseSession,0) as signed) as AutoCloseSession, ifnull(AutoCloseTime,'1900-01-01') as AutoCloseTime, cast(ifnull(FamiXAlphaSort,0) as signed) as FamiXAlphaSort 
    , cast(ifnull(CustomerFields, 0) as signed) as CustomerFields
    , cast(ifnull(BusinessDataGlobal,'') as char) as BusinessDataGlobal, cast(ifnull(UserPasswordRequired, 0) as signed) as UserPasswordRequired, cast(ifnull(ChangeCustomerData, 0) as signed) as ChangeCustomerData, ServiceTxtTax, cast(ifnull(SalesManLine, 0) as signed) as SalesManLine 
    , ifnull(CardPrefix,'') as CardPrefix, ifnull(ItemPrefix,'') as ItemPrefix, cast(ifnull(TransactionHistory,0) as signed) as TransactionHistory 
    , cast(ifnull(OpenTablesOnce,0) as signed) as OpenTablesOnce, cast(ifnull(InitializedCardsOnly,0) as signed) as InitializedCardsOnly, cast(ifnull(SerieCardsOnly,0) as signed) as SerieCardsOnly 
    , cast(ifnull(CustomerLineDiscount,0) as signed) as CustomerLineDiscount, cast(ifnull(FixOffer,0) as signed) as FixOffer,  cast(ifnull(MaxOfferQty,0) as signed) as MaxOfferQty,  cast(ifnull(DeliveryTaxesGroupId, 1) as signed) AS DeliveryTaxesGroupId 
    , TaxCountryRegion, cast(ifnull(BusinessModel,0) as signed) as BusinessModel, cast(ifnull(ResetOrderCounter, 0) as signed) as ResetOrderCounter 
    , cast(ifnull(AskNumberPersons,0) as signed) as AskNumberPersons, cast(ifnull(HoldingTax,0) as signed) as HoldingTax 
    , cast(ifnull(OrdersById,0)as signed) as OrdersById, ifnull(Version,0) as Version, ifnull(ExclusiveBoards,0) as ExclusiveBoards 
    , UsernameAT, PasswordAT, UseTransportationWS, ifnull(LockAfterSCONTA,0) as LockAfterSCONTA, CompanyID, UpdateLocation, UpdateUser, UpdatePass 
    , ifnull(CloakIni,0) as CloakIni, ifnull(CloakEnd,0) as CloakEnd, cast(ifnull(CloakIsExtra,0) as signed) as CloakIsExtra 
    , cast(ifnull(CancelRequestByBar,0) as signed) as CancelRequestByBar, cast(ifnull(OnlineStock,1) as signed) as OnlineStock,SearchByGlassButton, cast(ifnull(ServiceTxTaxesId,1) as signed) as ServiceTxTaxesId, cast(ifnull(CashVatRegime, 0) as signed) as CashVatRegime, cast(ifnull(DeliveryServiceTax, 0) as signed) as DeliveryServiceTax, RegionId, UpdateNetwork  
    , Printer21, Printer22, Printer23, ServiceTaxAfterDiscount, UsingServiceTax, ServiceTaxType, ServiceTaxRule, ICDocumentTypeId, ICPriceLine, ICPaymentTypeId, UpdateNetwork
    , cast(ifnull(ManualMovementsCashier,0) as signed) as ManualMovementsCashier, SecoundDefaultCurrency 
    , cast(ifnull(PrintByFiles,0) as signed) as PrintByFiles, OrderCounterDelivery, PrintFreePass 
    From XConfig
    Where
        Id = @p_id;";

            try
            {
                parameters[0] = new MySqlParameter("@p_id", xconfId);

                // GetDataRow returns null when the query yields no row, and the method then
                // returns null. Callers must be ready for a null result when the Id does not
                // exist.
                dr = GetDataRow(strCommand, parameters);
                if (dr != null)
                {
                    xConfigBe = new XConfigBE();

                    // Id is taken from the argument, not from the row, because the query does not
                    // select the Id column.
                    xConfigBe.Id = xconfId;
                    if (!dr.IsNull("Session"))
                    {
                        // Numeric columns are turned into text and then parsed with
                        // Convert.ToInt32. A value that is not integer text, such as 3.5, throws
                        // FormatException, and the catch block logs and rethrows it, so one bad
                        // column makes the whole load fail.
                        xConfigBe.Session = Convert.ToInt32(dr["Session"].ToString());
                    }

                    if (!dr.IsNull("SessionDate"))
                    {
                        // The DateTime value is formatted as text and parsed back with
                        // Convert.ToDateTime. Both steps use the current culture.
                        xConfigBe.SessionDate = Convert.ToDateTime(dr["SessionDate"].ToString());
                    }

                    if (!dr.IsNull("OsDate"))
                    {
                        xConfigBe.OsDate = Convert.ToDateTime(dr["OsDate"].ToString());
                    }

                    if (!dr.IsNull("InvoiceCounter"))
                    {
                        xConfigBe.InvoiceCounter = Convert.ToInt32(dr["InvoiceCounter"].ToString());
                    }


                    if (!dr.IsNull("DefaultSerie"))
                    {
                        xConfigBe.DefaultSerie = Convert.ToInt32(dr["DefaultSerie"].ToString());
                    }


                    if (!dr.IsNull("DefaultPaymentType"))
                    {
                        xConfigBe.DefaultPaymentType = Convert.ToInt32(dr["DefaultPaymentType"].ToString());
                    }

                    if (!dr.IsNull("DefaultCurrency"))
                    {
                        xConfigBe.DefaultCurrency = Convert.ToInt32(dr["DefaultCurrency"].ToString());
                    }

                    // Text settings are copied as the column's ToString(). An empty string in the
                    // table stays an empty string, while NULL leaves the property unset.
                    if (!dr.IsNull("SalePoint1"))
                    {
                        xConfigBe.SalePoint1 = dr["SalePoint1"].ToString();
                    }

                    if (!dr.IsNull("SalePoint2"))
                    {
                        xConfigBe.SalePoint2 = dr["SalePoint2"].ToString();
                    }

                    if (!dr.IsNull("SalePoint3"))
                    {
                        xConfigBe.SalePoint3 = dr["SalePoint3"].ToString();
                    }

                    if (!dr.IsNull("SalePoint4"))
                    {
                        xConfigBe.SalePoint4 = dr["SalePoint4"].ToString();
                    }

                    if (!dr.IsNull("SalePoint5"))
                    {
                        xConfigBe.SalePoint5 = dr["SalePoint5"].ToString();
                    }

                    if (!dr.IsNull("Printer1"))
                    {
                        xConfigBe.Printer1 = dr["Printer1"].ToString();
                    }

                    if (!dr.IsNull("Printer2"))
                    {
                        xConfigBe.Printer2 = dr["Printer2"].ToString();
                    }

                    if (!dr.IsNull("Printer3"))
                    {
                        xConfigBe.Printer3 = dr["Printer3"].ToString();
                    }

                    if (!dr.IsNull("Printer4"))
                    {
                        xConfigBe.Printer4 = dr["Printer4"].ToString();
                    }

                    if (!dr.IsNull("Printer5"))
                    {
                        xConfigBe.Printer5 = dr["Printer5"].ToString();
                    }

                    if (!dr.IsNull("Printer6"))
                    {
                        xConfigBe.Printer6 = dr["Printer6"].ToString();
                    }

                    if (!dr.IsNull("Printer7"))
                    {
                        xConfigBe.Printer7 = dr["Printer7"].ToString();
                    }

                    if (!dr.IsNull("Printer8"))
                    {
                        xConfigBe.Printer8 = dr["Printer8"].ToString();
                    }

                    if (!dr.IsNull("Printer9"))
                    {
                        xConfigBe.Printer9 = dr["Printer9"].ToString();
                    }

                    if (!dr.IsNull("Printer10"))
                    {
                        xConfigBe.Printer10 = dr["Printer10"].ToString();
                    }

                    if (!dr.IsNull("Printer11"))
                    {
                        xConfigBe.Printer11 = dr["Printer11"].ToString();
                    }

                    if (!dr.IsNull("Printer12"))
                    {
                        xConfigBe.Printer12 = dr["Printer12"].ToString();
                    }

                    if (!dr.IsNull("Printer13"))
                    {
                        xConfigBe.Printer13 = dr["Printer13"].ToString();
                    }

                    if (!dr.IsNull("Printer14"))
                    {
                        xConfigBe.Printer14 = dr["Printer14"].ToString();
                    }

                    if (!dr.IsNull("Printer15"))
                    {
                        xConfigBe.Printer15 = dr["Printer15"].ToString();
                    }

                    if (!dr.IsNull("Printer16"))
                    {
                        xConfigBe.Printer16 = dr["Printer16"].ToString();
                    }

                    if (!dr.IsNull("Printer17"))
                    {
                        xConfigBe.Printer17 = dr["Printer17"].ToString();
                    }

                    if (!dr.IsNull("Printer18"))
                    {
                        xConfigBe.Printer18 = dr["Printer18"].ToString();
                    }

                    if (!dr.IsNull("Printer19"))
                    {
                        xConfigBe.Printer19 = dr["Printer19"].ToString();
                    }

                    if (!dr.IsNull("Printer20"))
                    {
                        xConfigBe.Printer20 = dr["Printer20"].ToString();
                    }

                    if (!dr.IsNull("Language1"))
                    {
                        xConfigBe.Language1 = dr["Language1"].ToString();
                    }

                    if (!dr.IsNull("LanguageIcon1"))
                    {
                        xConfigBe.LanguageIcon1 = dr["LanguageIcon1"].ToString();
                    }

                    if (!dr.IsNull("Language2"))
                    {
                        xConfigBe.Language2 = dr["Language2"].ToString();
                    }

                    if (!dr.IsNull("LanguageIcon2"))
                    {
                        xConfigBe.LanguageIcon2 = dr["LanguageIcon2"].ToString();
                    }

                    if (!dr.IsNull("Language3"))
                    {
                        xConfigBe.Language3 = dr["Language3"].ToString();
                    }

                    if (!dr.IsNull("LanguageIcon3"))
                    {
                        xConfigBe.LanguageIcon3 = dr["LanguageIcon3"].ToString();
                    }

                    if (!dr.IsNull("Language4"))
                    {
                        xConfigBe.Language4 = dr["Language4"].ToString();
                    }

                    if (!dr.IsNull("LanguageIcon4"))
                    {
                        xConfigBe.LanguageIcon4 = dr["LanguageIcon4"].ToString();
                    }

                    if (!dr.IsNull("Language5"))
                    {
                        xConfigBe.Language5 = dr["Language5"].ToString();
                    }

                    if (!dr.IsNull("LanguageIcon5"))
                    {
                        xConfigBe.LanguageIcon5 = dr["LanguageIcon5"].ToString();
                    }

                    // The query turns a NULL SignatureHashPT into '', so this property receives an
                    // empty string rather than staying at its default.
                    if (!dr.IsNull("SignatureHashPT"))
                    {
                        xConfigBe.SignatureHashPT = dr["SignatureHashPT"].ToString();
                    }

                    // SignatureVersionPT and OrderCounter arrive as signed integers with NULL
                    // replaced by 0, so the Int32 parse receives digits.
                    if (!dr.IsNull("SignatureVersionPT"))
                    {
                        xConfigBe.SignatureVersionPT = Convert.ToInt32(dr["SignatureVersionPT"].ToString());
                    }

                    if (!dr.IsNull("OrderCounter"))
                    {
                        xConfigBe.OrderCounter = Convert.ToInt32(dr["OrderCounter"].ToString());
                    }

                    if (!dr.IsNull("SubtotalCounter"))
                    {
                        xConfigBe.SubTotalCounter = Convert.ToInt32(dr["SubtotalCounter"].ToString());
                    }

                    if (!dr.IsNull("UpdateScript"))
                    {
                        xConfigBe.UpdateScript = Convert.ToInt32(dr["UpdateScript"].ToString());
                    }

                    if (!dr.IsNull("SignatureHashSubPT"))
                    {
                        xConfigBe.SignatureHashSubPT = dr["SignatureHashSubPT"].ToString();
                    }

                    if (!dr.IsNull("Shift"))
                    {
                        xConfigBe.Shift = Convert.ToInt32(dr["Shift"].ToString());
                    }

                    // The seven ClosedXxx weekday flags are cast to signed integers in SQL, with
                    // NULL turned into 0. DbUtil.GetBoolean then converts each integer column
                    // value to the bool property.
                    if (!dr.IsNull("ClosedMondays"))
                    {
                        xConfigBe.ClosedMondays = DbUtil.GetBoolean(dr["ClosedMondays"]);
                    }

                    if (!dr.IsNull("ClosedTuesdays"))
                    {
                        xConfigBe.ClosedTuesdays = DbUtil.GetBoolean(dr["ClosedTuesdays"]);
                    }

                    if (!dr.IsNull("ClosedWednesdays"))
                    {
                        xConfigBe.ClosedWednesdays = DbUtil.GetBoolean(dr["ClosedWednesdays"]);
                    }

                    if (!dr.IsNull("ClosedThursdays"))
                    {
                        xConfigBe.ClosedThursdays = DbUtil.GetBoolean(dr["ClosedThursdays"]);
                    }

                    if (!dr.IsNull("ClosedFridays"))
                    {
                        xConfigBe.ClosedFridays = DbUtil.GetBoolean(dr["ClosedFridays"]);
                    }

                    if (!dr.IsNull("ClosedSaturdays"))
                    {
                        xConfigBe.ClosedSaturdays = DbUtil.GetBoolean(dr["ClosedSaturdays"]);
                    }

                    if (!dr.IsNull("ClosedSundays"))
                    {
                        xConfigBe.ClosedSundays = DbUtil.GetBoolean(dr["ClosedSundays"]);
                    }

                    if (!dr.IsNull("CloseDayCashier"))
                    {
                        xConfigBe.CloseDayCashier = DbUtil.GetBoolean(dr["CloseDayCashier"]);
                    }

                    if (!dr.IsNull("CloseDaySendEmail"))
                    {
                        xConfigBe.CloseDaySendEmail = DbUtil.GetBoolean(dr["CloseDaySendEmail"]);
                    }

                    // SignatureHashManualPT and ManualInvoiceCounter are not wrapped in ifnull, so
                    // a NULL leaves these properties unset, unlike SignatureHashPT above.
                    if (!dr.IsNull("SignatureHashManualPT"))
                    {
                        xConfigBe.SignatureHashManualPT = dr["SignatureHashManualPT"].ToString();
                    }

                    if (!dr.IsNull("ManualInvoiceCounter"))
                    {
                        xConfigBe.ManualInvoiceCounter = Convert.ToInt32(dr["ManualInvoiceCounter"].ToString());
                    }

                    // The variable starts at 1900-01-01 so the property gets a defined date when
                    // the column is NULL. Convert.ToDateTime reads this ISO-style text in the
                    // usual cultures.
                    var lastSessionClosed = Convert.ToDateTime("1900-01-01");
                    if (!dr.IsNull("LastSessionClose"))
                    {
                        // The query already swaps NULL for '1900-01-01', so this branch normally
                        // runs. If the text does not parse, TryParse sets the variable to
                        // DateTime.MinValue and the property receives that value, not 1900-01-01.
                        DateTime.TryParse(dr["LastSessionClose"].ToString(), out lastSessionClosed);
                    }
                    // The assignment sits outside the if, so LastSessionClose is written whether
                    // or not the column was NULL.
                    xConfigBe.LastSessionClose = lastSessionClosed;

                    if (!dr.IsNull("AutoCloseSession"))
                    {
                        xConfigBe.AutoCloseSession = DbUtil.GetBoolean(dr["AutoCloseSession"]);
                    }

                    // The same variable is reset to 1900-01-01 before it is reused, so a
                    // LastSessionClose value cannot carry over into AutoCloseTime when
                    // AutoCloseTime is NULL.
                    lastSessionClosed = Convert.ToDateTime("1900-01-01");
                    if (!dr.IsNull("AutoCloseTime"))
                    {
                        DateTime.TryParse(dr["AutoCloseTime"].ToString(), out lastSessionClosed);
                    }
                    xConfigBe.AutoCloseTime = lastSessionClosed;

                    if (!dr.IsNull("FamiXAlphaSort"))
                    {
                        xConfigBe.FamixAlphaSort = DbUtil.GetBoolean(dr["FamiXAlphaSort"]);
                    }

                    if (!dr.IsNull("CustomerFields"))
                    {
                        xConfigBe.CustomerFields = DbUtil.GetBoolean(dr["CustomerFields"]);
                    }

                    // BusinessDataGlobal is cast to char with NULL turned into '', so the property
                    // receives text even when the table has none.
                    if (!dr.IsNull("BusinessDataGlobal"))
                    {
                        xConfigBe.BusinessDataGlobal = dr["BusinessDataGlobal"].ToString();
                    }

                    if (!dr.IsNull("UserPasswordRequired"))
                    {
                        xConfigBe.UserPasswordRequired = DbUtil.GetBoolean(dr["UserPasswordRequired"]);
                    }

                    if (!dr.IsNull("ChangeCustomerData"))
                    {
                        xConfigBe.ChangeCustomerData = DbUtil.GetBoolean(dr["ChangeCustomerData"]);
                    }

                    // ServiceTxtTax is not wrapped in the query. Its raw text goes to
                    // StringUtils.StringToDecimal for the decimal property.
                    if (!dr.IsNull("ServiceTxtTax"))
                    {
                        xConfigBe.ServiceTxtTax = StringUtils.StringToDecimal(dr["ServiceTxtTax"].ToString());
                    }

                    if (!dr.IsNull("SalesManLine"))
                    {
                        xConfigBe.SalesManLine = DbUtil.GetBoolean(dr["SalesManLine"]);
                    }


                    if (!dr.IsNull("SearchByGlassButton"))
                    {
                        xConfigBe.SearchByGlassButton = DbUtil.GetBoolean(dr["SearchByGlassButton"]);
                    }

                    if (!dr.IsNull("CardPrefix"))
                    {
                        xConfigBe.CardPrefix = dr["CardPrefix"].ToString();
                    }

                    if (!dr.IsNull("ItemPrefix"))
                    {
                        xConfigBe.ItemPrefix = dr["ItemPrefix"].ToString();
                    }

                    if (!dr.IsNull("TransactionHistory"))
                    {
                        xConfigBe.TransactionHistory = DbUtil.GetBoolean(dr["TransactionHistory"]);
                    }

                    if (!dr.IsNull("SerieCardsOnly"))
                    {
                        xConfigBe.SerieCardsOnly = DbUtil.GetBoolean(dr["SerieCardsOnly"]);
                    }

                    if (!dr.IsNull("CustomerLineDiscount"))
                    {
                        xConfigBe.CustomerLineDiscount = DbUtil.GetBoolean(dr["CustomerLineDiscount"]);
                    }

                    // FixOffer is cast to a signed integer in SQL, so any fraction stored in the
                    // table is lost before StringToDecimal reads it as whole-number text.
                    if (!dr.IsNull("FixOffer"))
                    {
                        xConfigBe.FixOffer = StringUtils.StringToDecimal(dr["FixOffer"].ToString());
                    }

                    if (!dr.IsNull("MaxOfferQty"))
                    {
                        xConfigBe.MaxOfferQty = Convert.ToInt32(dr["MaxOfferQty"].ToString());
                    }

                    if (!dr.IsNull("DeliveryTaxesGroupId"))
                    {
                        xConfigBe.DeliveryTaxesGroupId = Convert.ToInt32(dr["DeliveryTaxesGroupId"].ToString());
                    }

                    if (!dr.IsNull("TaxCountryRegion"))
                    {
                        xConfigBe.TaxCountryRegion = dr["TaxCountryRegion"].ToString();
                    }

                    // The integer is cast straight to the BusinessModel enum. C# accepts any Int32
                    // here, including values that match no named member. NULL in the table arrives
                    // as 0.
                    if (!dr.IsNull("BusinessModel"))
                    {
                        xConfigBe.BizModel = (BusinessModel)Convert.ToInt32(dr["BusinessModel"].ToString());
                    }

                    if (!dr.IsNull("ResetOrderCounter"))
                    {
                        xConfigBe.ResetOrderCounter = DbUtil.GetBoolean(dr["ResetOrderCounter"]);
                    }

                    if (!dr.IsNull("AskNumberPersons"))
                    {
                        xConfigBe.AskNumberPersons = DbUtil.GetBoolean(dr["AskNumberPersons"]);
                    }

                    if (!dr.IsNull("HoldingTax"))
                    {
                        xConfigBe.HoldingTax = DbUtil.GetBoolean(dr["HoldingTax"]);
                    }

                    if (!dr.IsNull("OrdersById"))
                    {
                        xConfigBe.OrdersById = DbUtil.GetBoolean(dr["OrdersById"]);
                    }

                    // Version is wrapped in ifnull but not cast, so it is read as text through
                    // TryGetDecimal rather than Convert.ToInt32.
                    if (!dr.IsNull("Version"))
                    {
                        decimal outValue = 0;
                        // Text that does not parse as a decimal sets Version to 0 instead of
                        // throwing, unlike the integer columns above.
                        if (StringUtils.TryGetDecimal(dr["Version"].ToString(), out outValue))
                        {
                            xConfigBe.Version = outValue;
                        }
                        else
                        {
                            xConfigBe.Version = 0;
                        }
                    }

                    if (!dr.IsNull("ExclusiveBoards"))
                    {
                        xConfigBe.ExclusiveBoards = DbUtil.GetBoolean(dr["ExclusiveBoards"]);
                    }

                    if (!dr.IsNull("UsernameAT"))
                    {
                        xConfigBe.UsernameAT = dr["UsernameAT"].ToString();
                    }

                    if (!dr.IsNull("PasswordAT"))
                    {
                        xConfigBe.PasswordAT = dr["PasswordAT"].ToString();
                    }

                    if (!dr.IsNull("UseTransportationWS"))
                    {
                        xConfigBe.UseTransportationWS = DbUtil.GetBoolean(dr["UseTransportationWS"]);
                    }

                    if (!dr.IsNull("LockAfterSCONTA"))
                    {
                        xConfigBe.LockAfterSCONTA = DbUtil.GetBoolean(dr["LockAfterSCONTA"]);
                    }

                    if (!dr.IsNull("CompanyID"))
                    {
                        xConfigBe.CompanyID = dr["CompanyID"].ToString();
                    }

                    if (!dr.IsNull("UpdateLocation"))
                    {
                        xConfigBe.UpdateLocation = dr["UpdateLocation"].ToString();
                    }

                    if (!dr.IsNull("UpdateUser"))
                    {
                        xConfigBe.UpdateUser = dr["UpdateUser"].ToString();
                    }

                    if (!dr.IsNull("UpdatePass"))
                    {
                        xConfigBe.UpdatePass = dr["UpdatePass"].ToString();
                    }

                    if (!dr.IsNull("CloakIni"))
                    {
                        xConfigBe.CloakIni = Convert.ToInt32(dr["CloakIni"].ToString());
                    }

                    if (!dr.IsNull("CloakEnd"))
                    {
                        xConfigBe.CloakEnd = Convert.ToInt32(dr["CloakEnd"].ToString());
                    }

                    if (!dr.IsNull("CloakIsExtra"))
                    {
                        xConfigBe.CloakIsExtra = DbUtil.GetBoolean(dr["CloakIsExtra"]);
                    }

                    if (!dr.IsNull("CancelRequestByBar"))
                    {
                        xConfigBe.CancelRequestByBar = DbUtil.GetBoolean(dr["CancelRequestByBar"]);
                    }

                    if (!dr.IsNull("OnlineStock"))
                    {
                        xConfigBe.OnlineStock = DbUtil.GetBoolean(dr["OnlineStock"]);
                    }

                    if (!dr.IsNull("ServiceTxTaxesId"))
                    {
                        xConfigBe.ServiceTxTaxesId = Convert.ToInt32(dr["ServiceTxTaxesId"].ToString());
                    }

                    if (!dr.IsNull("CashVatRegime"))
                    {
                        xConfigBe.CashVatRegime = DbUtil.GetBoolean(dr["CashVatRegime"]);
                    }

                    if (!dr.IsNull("DeliveryServiceTax"))
                    {
                        xConfigBe.DeliveryServiceTax = DbUtil.GetBoolean(dr["DeliveryServiceTax"]);
                    }

                    // RegionId is unwrapped, so both the property and the region cache load below
                    // depend on the column being non-NULL.
                    if (!dr.IsNull("RegionId"))
                    {
                        xConfigBe.RegionId = Convert.ToInt32(dr["RegionId"].ToString());

                        // GlobalListRegions is a member shared across calls. It is filled by
                        // GetXConfigRegionList only on the first select that finds a RegionId
                        // while the list is still null. Later selects reuse the list and never
                        // refresh it.
                        if (GlobalListRegions == null)
                        {
                            GlobalListRegions = GetXConfigRegionList();
                        }
                    }

                    if (!dr.IsNull("UpdateNetwork"))
                    {
                        xConfigBe.UpdateNetwork = dr["UpdateNetwork"].ToString();
                    }

                    if (!dr.IsNull("Printer21"))
                    {
                        xConfigBe.Printer21 = dr["Printer21"].ToString();
                    }

                    if (!dr.IsNull("Printer22"))
                    {
                        xConfigBe.Printer22 = dr["Printer22"].ToString();
                    }

                    if (!dr.IsNull("Printer23"))
                    {
                        xConfigBe.Printer23 = dr["Printer23"].ToString();
                    }

                    // ServiceTaxAfterDiscount, UsingServiceTax and ServiceTaxType are unwrapped
                    // columns handed straight to DbUtil.GetBoolean. NULL leaves each property
                    // unset.
                    if (!dr.IsNull("ServiceTaxAfterDiscount"))
                    {
                        xConfigBe.ServiceTaxAfterDiscount = DbUtil.GetBoolean(dr["ServiceTaxAfterDiscount"]);
                    }

                    if (!dr.IsNull("UsingServiceTax"))
                    {
                        xConfigBe.UsingServiceTax = DbUtil.GetBoolean(dr["UsingServiceTax"]);
                    }

                    if (!dr.IsNull("ServiceTaxType"))
                    {
                        xConfigBe.ServiceTaxType = DbUtil.GetBoolean(dr["ServiceTaxType"]);
                    }

                    if (!dr.IsNull("ServiceTaxRule"))
                    {
                        xConfigBe.ServiceTaxRule = Convert.ToInt32(dr["ServiceTaxRule"].ToString());
                    }

                    if (!dr.IsNull("ICDocumentTypeId"))
                    {
                        xConfigBe.ICDocumentTypeId = Convert.ToInt32(dr["ICDocumentTypeId"].ToString());
                    }

                    if (!dr.IsNull("ICPriceLine"))
                    {
                        xConfigBe.ICPriceLine = Convert.ToInt32(dr["ICPriceLine"].ToString());
                    }

                    if (!dr.IsNull("ICPaymentTypeId"))
                    {
                        xConfigBe.ICPaymentTypeId = Convert.ToInt32(dr["ICPaymentTypeId"].ToString());
                    }

                    if (!dr.IsNull("UpdateNetwork"))
                    {
                        xConfigBe.UpdateNetwork = dr["UpdateNetwork"].ToString();
                    }

                    if (!dr.IsNull("ManualMovementsCashier"))
                    {
                        xConfigBe.ManualMovementsCashier = DbUtil.GetBoolean(dr["ManualMovementsCashier"]);
                    }

                    // SecoundDefaultCurrency is not wrapped, so a NULL leaves the property unset,
                    // while a non-integer value throws as for the other Int32 columns.
                    if (!dr.IsNull("SecoundDefaultCurrency"))
                    {
                        xConfigBe.SecoundDefaultCurrency = Convert.ToInt32(dr["SecoundDefaultCurrency"].ToString());
                    }

                    if (!dr.IsNull("PrintByFiles"))
                    {
                        xConfigBe.PrintByFiles = DbUtil.GetBoolean(dr["PrintByFiles"]);
                    }

                    if (!dr.IsNull("OrderCounterDelivery"))
                    {
                        xConfigBe.OrderCounterDelivery = Convert.ToInt32(dr["OrderCounterDelivery"].ToString());
                    }

                    if (!dr.IsNull("PrintFreePass"))
                    {
                        xConfigBe.PrintFreePass = DbUtil.GetBoolean(dr["PrintFreePass"]);
                    }

                    // The entity is returned only after every column has been mapped. Any
                    // conversion failure along the way ends in the catch block instead.
                    return xConfigBe;
                }

                // A missing row gives null here rather than an exception.
                return null;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                // The bare throw rethrows the logged exception with its original stack trace.
                throw;
            }
        }

        /// <summary>
        /// Adds 1 to one counter column of an XConfig row inside the database, then reloads the
        /// whole row. For example, an InvoiceCounter of 41 becomes 42, and the returned object
        /// reads 42. The caller's object is not updated except for its Id. The fresh XConfigBE that
        /// is returned, or null if the row is gone, replaces it.
        /// </summary>
        public XConfigBE XConfigIncrementCounter(XConfigBE xconf, CounterType counterType)
        {
            // An Id of 0 is replaced on the caller's object by IniFile.ConfigID before the SQL is
            // built, so the update and the reload both target that configuration.
            if (xconf.Id == 0) xconf.Id = IniFile.ConfigID;

            // ifnull(...,0) + 1 makes a NULL counter become 1 rather than staying NULL. Both
            // placeholders must be replaced before the text is sent to the database.
            var sqlCommand = @"update XConfig 
    set <<COUNTERTYPE>> = cast(ifnull(<<COUNTERTYPE>>,0) as signed) + 1 
    where 
    Id = <<CONFIGID>>; ";

            // The switch maps each handled CounterType to its column name. Any other value leaves
            // <<COUNTERTYPE>> in the text, so the statement fails in MySQL and the exception is
            // logged and rethrown below.
            switch (counterType)
            {
                case CounterType.InvoiceCounter:
                    sqlCommand = sqlCommand.Replace("<<COUNTERTYPE>>", "InvoiceCounter");
                    break;
                case CounterType.ManualInvoiceCounter:
                    sqlCommand = sqlCommand.Replace("<<COUNTERTYPE>>", "ManualInvoiceCounter");
                    break;
                case CounterType.SubTotalCounter:
                    sqlCommand = sqlCommand.Replace("<<COUNTERTYPE>>", "SubTotalCounter");
                    break;

                case CounterType.OrderCounter:
                    sqlCommand = sqlCommand.Replace("<<COUNTERTYPE>>", "OrderCounter");
                    break;

            }

            // The Id is inserted as the text of an Int32 rather than bound as a parameter, so only
            // digits and a possible minus sign can reach the SQL here.
            sqlCommand = sqlCommand.Replace("<<CONFIGID>>", xconf.Id.ToString());

            try
            {
                // Only the update runs inside this try block. Failures in the reload below are
                // logged by XConfigSelect itself.
                ExecuteCommand(sqlCommand);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }

            // The row is read back with a separate query after the update, so the returned object
            // shows the counter as stored at that moment.
            xconf = XConfigSelect(xconf.Id);
            return xconf;
        }
        #endregion

        #region UserGroup       

        ///<summary>Inserts a new line in UsersGroups table.</summary>
        public Int32 UserGroupInsert(UserGroupBE userGroup)
        {
            // Two slots, for the explicit Id and the Description.
            MySqlParameter[] parameters = new MySqlParameter[2];

            // The insert sets Id explicitly, and the second statement returns the largest Id in
            // the table. That value equals the new row's Id only when no higher Id already exists.
            // GetDataRow reads the first row returned, which is this max value.
            string sqlCommand = @"Insert into UsersGroups (
    Id, Description)
values(
    @p_id, @p_description); select max(ifnull(id,0)) from UsersGroups;";

            try
            {
                parameters[0] = new MySqlParameter("@p_id", userGroup.Id);
                parameters[1] = new MySqlParameter("@p_description", userGroup.Description);

                DataRow dr = GetDataRow(sqlCommand, parameters);

                // Prepare Extra Information and Insert or Update
                var extraPro = new RalnoRa.Data.Providers.ExtendableObjectDataProvider<UserGroupBE>();
                // Extra properties are saved through ExtendableObjectDataProvider after the
                // insert, but before Id is overwritten from the query result, so they are saved
                // under the Id the caller supplied.
                extraPro.Save(userGroup, false);

                // A returned row copies the max Id onto the group, and the method returns 0. With
                // no row, the Id is set to 0 and -1 is returned, so callers compare against 0 and
                // -1 rather than reading an affected-row count.
                if (dr != null)
                {
                    userGroup.Id = Convert.ToInt32(dr[0]);
                    return -0;
                }

                userGroup.Id = 0;
                return -1;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>Updates a existing line in UsersGroups table.</summary>
        public Int32 UserGroupUpdate(UserGroupBE userGroup)
        {
            // Two slots: @p_id selects the row and @p_description is the new text.
            MySqlParameter[] parameters = new MySqlParameter[2];

            string sqlCommand = @"Update UsersGroups
    Set 
        Description = @p_description
    Where 
        Id = @p_id;";

            try
            {
                parameters[0] = new MySqlParameter("@p_id", userGroup.Id);
                parameters[1] = new MySqlParameter("@p_description", userGroup.Description);

                // Prepare Extra Information and Insert or Update
                var extraPro = new RalnoRa.Data.Providers.ExtendableObjectDataProvider<UserGroupBE>();
                // Extra properties are saved before the UsersGroups update runs. If the update
                // then throws, the extra data has already been written.
                extraPro.Save(userGroup, false);

                // Returns whatever ExecuteCommand reports for the update. An Id that matches no
                // row changes nothing and raises no error.
                return ExecuteCommand(sqlCommand, parameters);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>Deletes a existing line in UsersGroups table.</summary>
        public Int32 UserGroupDelete(UserGroupBE userGroup)
        {
            MySqlParameter[] parameters = new MySqlParameter[1];

            string sqlCommand = @"Delete from UsersGroups
    Where
        Id = @p_id;";

            try
            {
                // Extra data is deleted first, then the UsersGroups row, with both keyed by the
                // group passed in.
                var extraPro = new RalnoRa.Data.Providers.ExtendableObjectDataProvider<UserGroupBE>();
                extraPro.Delete(userGroup);

                parameters[0] = new MySqlParameter("@p_id", userGroup.Id);

                // Returns ExecuteCommand's result for the delete. A missing Id raises no error.
                return ExecuteCommand(sqlCommand, parameters);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        ///<summary>Selects a existing line in UsersGroups table.</summary>
        public UserGroupBE UserGroupSelect(int userGroupId)
        {
            // Only Description is read from the table. Id is filled from the argument below.
            UserGroupBE userGroup;
            DataRow dr;

            MySqlParameter[] parameters = new MySqlParameter[1];

            string sqlCommand = @"Select 
        Description
    From UsersGroups
    Where
        Id = @p_id;";

            try
            {
                parameters[0] = new MySqlParameter("@p_id", userGroupId);

                // GetDataRow gives null when no group has this Id, and the method then returns
                // null.
                dr = GetDataRow(sqlCommand, parameters);

                if (dr != null)
                {
                    userGroup = new UserGroupBE();
                    userGroup.Id = userGroupId;

                    // A NULL Description leaves the property at the UserGroupBE default.
                    if (!dr.IsNull("Description"))
                    {
                        userGroup.Description = dr["Description"].ToString();
                    }

                    return userGroup;
                }

                return null;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        #endregion



        #region "SalePoints"
        /// <summary>
        /// Writes one sale point as three statements in a single command. It sets the XConfig
        /// column SalePointN to the description, removes any XConfigSalePoints row with the same Id
        /// and ConfigId, and inserts a new one. The delete followed by the insert makes the call
        /// work both for a new sale point and for an existing one.
        /// </summary>
        public int SalePointInsertOrUpdate(SalePointBE salePoint)
        {
            MySqlParameter[] parameters = new MySqlParameter[5];

            // The column name is built from salePoint.Id, so Id 3 targets XConfig.SalePoint3. The
            // Id must match an existing SalePointN column or the command fails. The same
            // @p_configId value selects the XConfig row and the detail row.
            string sqlCommand = @"Update XConfig set SalePoint" + salePoint.Id + @" = @p_description where Id = @p_configId; Delete from XConfigSalePoints Where Id = @p_id and ConfigId = @p_ConfigId; Insert into XConfigSalePoints(
    Id, ConfigId, DefaultRetailPrice, DefaultPaymentType)
values(
    @p_id, @p_configId, @p_defaultRetailPrice, @p_defaultPaymentType);";

            try
            {
                // Five parameters are shared across the three statements: Id and ConfigId for the
                // keys, Description for XConfig, and the retail price line and payment type for
                // the detail row.
                parameters[0] = new MySqlParameter("@p_id", salePoint.Id);
                parameters[1] = new MySqlParameter("@p_configId", salePoint.ConfigId);
                parameters[2] = new MySqlParameter("@p_description", salePoint.Description);
                parameters[3] = new MySqlParameter("@p_defaultRetailPrice", salePoint.DefaultRetailPrice);
                parameters[4] = new MySqlParameter("@p_defaultPaymentType", salePoint.DefaultPaymentType);

                // Returns ExecuteCommand's result for the combined command. Any statement that
                // fails raises the exception handled below.
                return ExecuteCommand(sqlCommand, parameters);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Clears one sale point by setting XConfig.SalePointN to NULL and deleting its
        /// XConfigSalePoints row, both in one command. After this, XConfigSelect skips the NULL
        /// column and leaves that SalePointN property unset.
        /// </summary>
        public int SalePointDelete(SalePointBE salePoint)
        {
            MySqlParameter[] parameters = new MySqlParameter[2];

            // As in SalePointInsertOrUpdate, salePoint.Id is spliced into the column name, so Id 2
            // clears SalePoint2. The Id must be the number of an existing SalePoint column.
            string sqlCommand = @"update XConfig 
    set SalePoint" + salePoint.Id + @" = NULL 
    where 
        Id = @p_configId; Delete from XConfigSalePoints
    Where
        Id = @p_id and 
    ConfigId = @p_configId ;";

            try
            {
                parameters[0] = new MySqlParameter("@p_id", salePoint.Id);
                parameters[1] = new MySqlParameter("@p_configId", salePoint.ConfigId);

                // Returns ExecuteCommand's result. A sale point with no detail row still has its
                // XConfig column cleared.
                return ExecuteCommand(sqlCommand, parameters);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        #endregion
    }
}
