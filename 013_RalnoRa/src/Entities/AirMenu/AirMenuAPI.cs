#region Namespaces

using IcBoxClassLibrary;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities.AirMenu;
using RalnoRa.Entities.AirMenu.Payment;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

#endregion Namespaces

namespace RalnoRa.Entities.AirMenu
{
    /// <summary>
    /// Holds one session (SessionId) and the enterprise it acts for (EnterpriseId). Export state
    /// such as _itemsToExport, Families, Items and the description maps lives on the instance
    /// between StartExport and the writer methods, so two exports on one instance would overwrite
    /// each other's state. Several methods build further instances with other credentials, and each
    /// of those logs in inside its constructor.
    /// </summary>
    public class AirMenuAPI
    {
        /// <summary>
        /// This is a field initializer, so it is set before the constructor body reads it to build
        /// the default URL. When IniFile.AirmenuForceHttp is true the default URL uses http; a
        /// sandbox URL or a custom URL is used exactly as configured and ignores this value.
        /// </summary>
        private readonly string protocol = IniFile.AirmenuForceHttp ? "http" : "https";

        /// <summary>
        /// Flag to indicate AirMenu service Status
        /// </summary>
        public int ErrorInternalCode { get; private set; } = -1;

        /// <summary>
        /// Informations for a problem of AirMenu service
        /// </summary>
        public string ErrorDescription { get; private set; } = string.Empty;

        /// <summary>
        /// Informations for a problem of AirMenu service
        /// </summary>
        public string ErrorMessage { get; private set; } = string.Empty;

        /// <summary>
        /// Enterprise Id used by AirMenuAPI
        /// </summary>
        public string EnterpriseId { get; set; } = string.Empty;

        /// <summary>
        /// Enterprise Id List used by AirMenuAPI
        /// the name of the enterprise will be paired with the correspondent enterpriseId
        /// </summary>
        public List<KeyValuePair<string, string>> EnterpriseList { get; set; } = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// Raised by UpdateExport with the running count from _exportItemProgress. When no handler
        /// is attached, UpdateExport skips the event. Compare the count with ExportItemCount to get
        /// a ratio.
        /// </summary>
        public event ExportProgressHandler OnExportUpdate;

        /// <summary>
        /// JSON property names shared by the request bodies built below. The server reads the
        /// session and the enterprise from these keys in almost every action.
        /// </summary>
        private const string JSON_SESSION_ID = "sessionId";
        private const string JSON_ENTERPRISE_ID = "enterpriseId";

        /// <summary>
        /// Keys used by GetDralanoLocationDivisionEnterprises for the address lookup, and by
        /// DownloadMenu and ConfigureDralanoPayments for the division.
        /// </summary>
        private const string JSON_DIVISON_ID = "divisionId";
        private const string JSON_ADDRESS = "address";
        private const string JSON_POSTALCODE = "postalCode";
        private const string JSON_COUNTRY = "country";
        /// <summary>
        /// Base URL that every request posts to. It is readonly and set once in the constructor,
        /// taken in order of precedence from the AirMenuSandBox app setting, then
        /// IniFile.AirMenuCustomUrl, then a default built from protocol.
        /// </summary>
        private readonly string _airMenuUrl;

        /// <summary>
        /// Top-level families of the menu tree. StartExport rebuilds this list and the two below on
        /// each run, and WriteFamily, WriteDralanoMenu and WriteDralanoMenuHeaders read them, so
        /// StartExport must run before any menu is written.
        /// </summary>
        private List<AmJSONFamily> Families { get; set; } = new List<AmJSONFamily>();
        /// <summary>
        /// Families whose parent is in the visible family list. WriteFamily nests each one under
        /// the family whose id equals its parentid.
        /// </summary>
        private List<AmJSONFamily> SubFamilies { get; set; } = new List<AmJSONFamily>();
        /// <summary>
        /// One entry per exported item. WriteFamily writes the entries whose family equals the
        /// family being written, and StartExport sets ExportItemCount to four times the size of
        /// this list.
        /// </summary>
        private List<AmJSONItem> Items { get; set; } = new List<AmJSONItem>();

        /// <summary>
        /// Key for the elapsed-week value that DownloadMenu sends, in milliseconds.
        /// </summary>
        private const string JSON_WEEKTIME = "weekTime";

        /// <summary>
        /// Set by Authenticate from the server reply. It is replaced whenever
        /// ConnectAPIManageSession logs in again, and when SetUnavailableRestaurant takes the
        /// Dralano account's session. Most requests copy it into their JSON body, so before the
        /// first login it is sent as JSON null.
        /// </summary>
        public string SessionId { get; set; }

        /// <summary>
        /// Overload that logs in at once and throws AirMenuException when the credentials are
        /// rejected.
        /// </summary>
        public AirMenuAPI(string user, string password) : this(user, password, true) { }

        /// <summary>
        /// Placeholder in requestString. Each call replaces it with the server action name, for
        /// example Authenticate, SaveMenu or GetOrders.
        /// </summary>
        private const string API_METHOD_IDENTIFIER = "#METHOD_NAME";

        /// <summary>
        /// Prefix of every form body. Callers substitute the action and append the JSON payload
        /// after DATA=. Some callers URL-encode the payload; others, including every
        /// ConnectAPIManageSession caller and the division lookups, append the JSON text as it is.
        /// </summary>
        private const string requestString = "ACTION=#METHOD_NAME&VERSION=1.0.0&KEY=<AIRMENU_API_KEY>&DATA=";
        /// <summary>
        /// Builds an image data URI such as data:image/png;base64,&lt;data&gt;. The first argument
        /// is the file extension without its dot, and it becomes the MIME subtype.
        /// </summary>
        private const string JSON_IMAGE_DATA_BASE64 = "data:image/{0};base64,{1}";
        /// <summary>
        /// The same data URI shape for application content; UploadPDF fills the subtype with pdf.
        /// </summary>
        private const string JSON_APP_DATA_BASE64 = "data:application/{0};base64,{1}";

        /// <summary>
        /// Order id key, used by UpdateOrderState, GetOrder and UploadPDF; UploadPDF also sends the
        /// POS id key below it.
        /// </summary>
        private const string JSON_ORDER_ID = "orderId";
        private const string JSON_POS_ID = "posId";

        /// <summary>
        /// Picks the base URL first and stores the credentials after it. With connect false no
        /// request is made, and SessionId stays null until Authenticate is called.
        /// </summary>
        public AirMenuAPI(string user, string password, bool connect)
        {
            // ConfigurationManager returns null for a missing key, and IsNullOrWhiteSpace treats
            // null the same as a blank value, so the sandbox branch needs a non-blank setting.
            string setValue = ConfigurationManager.AppSettings.Get("AirMenuSandBox");
            if (string.IsNullOrWhiteSpace(setValue))
            {
                if (string.IsNullOrWhiteSpace(IniFile.AirMenuCustomUrl))
                {
                    _airMenuUrl = $"{protocol}://www.airmenu.com/AirMenuAPI";
                }
                else
                {
                    _airMenuUrl = IniFile.AirMenuCustomUrl.Trim();
                }
            }
            else
            {
                // The sandbox value is used untrimmed, whereas the custom URL above is trimmed.
                _airMenuUrl = setValue;
            }
            _airMenuUser = user;
            _airMenuPassword = password;

            // A rejected login is logged with the user name and surfaces as AirMenuException; by
            // then LogError has filled ErrorInternalCode, ErrorDescription and ErrorMessage. A
            // network failure inside ConnectAPI is not caught here and propagates unchanged.
            if (connect)
            {
                if (!Authenticate())
                {
                    Log.Write($"AIRMENU: AUTH ERROR username:{user}");
                    throw new AirMenuException("Wrong AirMenu credentials");
                }
            }
        }

        /// <summary>
        /// It does authentication in the AirMenu service
        /// </summary>
        /// <returns></returns>
        public bool Authenticate()
        {
            // Posts the stored user name and password to the Authenticate action. A reply without
            // SUCCESS is recorded through LogError, and the method returns false. Otherwise it
            // stores the new SessionId and rebuilds EnterpriseList from the reply. Exceptions from
            // ConnectAPI are rethrown rather than turned into false.
            AirMenuManager.AirMenuDebug("AIRMENU: Authenticate.");
            AmJSONLogin l = new AmJSONLogin
            {
                username = _airMenuUser,
                password = _airMenuPassword
            };

            // SerializeObject turns the login object into JSON, which is then URL-encoded so that
            // it arrives intact inside the form body after DATA=.
            string responseFromServer = ConnectAPI(requestString.Replace(API_METHOD_IDENTIFIER, "Authenticate") + HttpUtility.UrlEncode(JsonConvert.SerializeObject(l)));

            // This is a plain substring search over the whole reply text, so SUCCESS appearing
            // anywhere in it counts as success. The same test is used throughout the class.
            if (!responseFromServer.Contains("SUCCESS"))
            {
                LogError(responseFromServer);
                return false;
            }

            JObject jsonResponse = JObject.Parse(responseFromServer);
            // Replaces any earlier session. ConnectAPIManageSession depends on this assignment to
            // retry a request with the fresh id.
            SessionId = (string)jsonResponse[JSON_SESSION_ID];

            AirMenuManager.AirMenuDebug("AIRMENU: Authenticate: New SessionId=" + SessionId);


            // The two arrays are paired by index, so enterpriseIds[i] belongs with
            // enterpriseNames[i].
            JArray enterpriseIds = (JArray)jsonResponse["enterpriseIds"];
            JArray enterpriseNames = (JArray)jsonResponse["enterpriseNames"];

            // Any failure while pairing is caught and logged, for example a missing array (null)
            // or fewer names than ids. Pairs added before the failure stay in the list, and
            // Authenticate still returns true. With ids ["12","15"] and names ["A"], the list ends
            // with only (12, A). Quotes are stripped from every value.
            try
            {
                // Cleared first, so that logging in again replaces the list from the previous
                // login instead of appending to it.
                EnterpriseList.Clear();
                for (int i = 0; i < enterpriseIds.Count; i++)
                {
                    string eid = enterpriseIds[i].ToString().Replace("\"", "");
                    string eName = enterpriseNames[i].ToString().Replace("\"", "");
                    KeyValuePair<string, string> kv = new KeyValuePair<string, string>(eid, eName);
                    EnterpriseList.Add(kv);
                }
            }
            catch (Exception) { Log.Write("AIRMENU: Não existem restaurantes"); }

            return true;
        }

        /// <summary>
        /// Copies errorCode, description and message from an error reply into the public error
        /// properties and into the log. The reply must be JSON text, because JObject.Parse throws
        /// on anything else.
        /// </summary>
        private void LogError(string responseFromServer)
        {
            JObject jsonResponse = JObject.Parse(responseFromServer);
            string jsonResponseDescription = (string)jsonResponse["description"];
            int jsonResponseErrorCode = (int)jsonResponse["errorCode"];
            string jsonResponseErrorMsg = (string)jsonResponse["message"];

            ErrorInternalCode = jsonResponseErrorCode;
            ErrorDescription = jsonResponseDescription;
            ErrorMessage = jsonResponseErrorMsg;

            Log.Write("Error information:\nError Code - " + jsonResponseErrorCode + "\nDescription - " + jsonResponseDescription + "\nMessage - " + jsonResponseErrorMsg);
        }

        /// <summary>
        /// Registers the stored user and password through the CreateUser action, without a session.
        /// On failure the error properties are filled through LogError, and the method returns
        /// false.
        /// </summary>
        public bool CreateUser()
        {
            AmJSONLogin l = new AmJSONLogin
            {
                username = _airMenuUser,
                password = _airMenuPassword
            };

            string responseFromServer = ConnectAPI(requestString.Replace(API_METHOD_IDENTIFIER, "CreateUser") + HttpUtility.UrlEncode(JsonConvert.SerializeObject(l)));

            if (!responseFromServer.Contains("SUCCESS"))
            {
                LogError(responseFromServer);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sends the enterprise data as URL-encoded JSON. Errors are reported inside the returned
        /// FunctionResponse, which starts as success and receives the formatted error text, and not
        /// through the public error properties. On success, the returned enterpriseId is kept only
        /// when EnterpriseId is still empty.
        /// </summary>
        public FunctionResponse SaveEnterprise(AmJSONEnterprise se)
        {
            FunctionResponse resp = new FunctionResponse(true);
            string responseFromServer = ConnectAPI(requestString.Replace(API_METHOD_IDENTIFIER, "SaveEnterprise") + HttpUtility.UrlEncode(JsonConvert.SerializeObject(se)));

            if (!responseFromServer.Contains("SUCCESS"))
            {
                JObject jsonResponse = JObject.Parse(responseFromServer);
                string jsonResponseDescription = (string)jsonResponse["description"];
                int jsonResponseErrorCode = (int)jsonResponse["errorCode"];
                string jsonResponseMessage = (string)jsonResponse["message"];
                // property and value name the field the server rejected and the value it received.
                // Both are added to the log line and to the response text.
                string jsonResponseField = (string)jsonResponse["property"];
                string jsonResponseValue = (string)jsonResponse["value"];

                string logtext = string.Format("Error information:\nError Code - {0}\nDescription - {1}\nMessage - {2}\nField - {3}\nValue - {4}",
                    jsonResponseErrorCode, jsonResponseDescription, jsonResponseMessage, jsonResponseField, jsonResponseValue);

                Log.Write(logtext);
                resp.AppendError(logtext);
            }
            else
            {
                JObject jsonResponse = JObject.Parse(responseFromServer);

                // Persist EnterpriseId on call back, so it could be fetch later.
                if (string.IsNullOrEmpty(EnterpriseId))
                    EnterpriseId = (string)jsonResponse[JSON_ENTERPRISE_ID];
                // When findLocation is set, the server's coordinates are written back into the
                // same se object, and the caller reads them from there.
                if (se.findLocation)
                {
                    se.latitude = (string)jsonResponse["latitude"];
                    se.longitude = (string)jsonResponse["longitude"];
                }
            }
            return resp;
        }

        private readonly string _airMenuUser;
        private readonly string _airMenuPassword;

        /// <summary>
        /// Filled by LoadItemsToExport, which StartExport calls when this is still null, and reused
        /// by UploadImage. It keeps the selection from the last load until LoadItemsToExport runs
        /// again.
        /// </summary>
        private List<ItemBE> _itemsToExport;
        /// <summary>
        /// Item translations keyed by PLU, compared case-insensitively. StartExport builds the map
        /// and WriteItem reads it.
        /// </summary>
        private Dictionary<string, List<ItemDescription>> _itemDescriptions;
        /// <summary>
        /// Family translations keyed by the family id as text. StartExport builds the map and
        /// WriteFamily reads it.
        /// </summary>
        private Dictionary<string, List<ItemDescription>> _familyDescriptions;
        /// <summary>
        /// Language codes used for cultureTitles in BuildDralanoTree. SaveDralano loads them before
        /// writing anything.
        /// </summary>
        private List<string> _languages;
        /// <summary>
        /// Set by StartExport, ConfigureDralanoPayments and SaveDralano. SetUnavailableRestaurant
        /// takes GlobalVars.GlobalAirMenuConfig when it is still null. The writer methods read
        /// price lines, the schedule and the channel flags from it.
        /// </summary>
        private AirMenuConfig _config;

        /// <summary>
        /// Running count passed to OnExportUpdate. It is reset at the start of StartExport and of
        /// UploadImage.
        /// </summary>
        private int _exportItemProgress;

        /// <summary>
        /// Target for the progress count: Items.Count * 4 after StartExport, and the number of
        /// items plus families during UploadImage.
        /// </summary>
        public int ExportItemCount { get; private set; }

        public string AirMenuUser
        {
            get { return _airMenuUser; }
        }

        /// <summary>
        /// Chooses the items to export from the global catalogue, caches them in _itemsToExport and
        /// returns how many there are. An item qualifies when it is not discontinued, not reserved,
        /// has a description of at least two characters, a non-zero GroupId and a valid type. It
        /// must also be on the digital menu or online, either by its own flag set to 1 or, with
        /// that flag at 0, through its family.
        /// </summary>
        public int LoadItemsToExport()
        {
            // Ids of families that are active and also online or on the digital menu. A HashSet
            // keeps each per-item lookup constant-time.
            var availableFamilies = new HashSet<int>(GlobalVars.GlobalListItemGroups.Where(x => !x.Inactive && (x.AvailableOnline || x.OnDigitalMenu)).Select(x => x.Id));
            // With OnDigitalMenu 0 and AvailableOnline 0 in family 7, an item passes only when 7
            // is in availableFamilies. Flag values other than 0 and 1 never inherit from the
            // family, so an item with both flags at 2 fails whatever its family is.
            _itemsToExport = GlobalVars.GlobalListItemBE.Where(item => !item.Discontinued &&
                                                                        !ItemBE.Reserved.ReservedItems.Contains(item.KeyId) &&
                                                                        !string.IsNullOrEmpty(item.Description) && item.GroupId != 0 && IsValidItemType(item.ItemType) &&
                                                                        item.Description.Length > 1 &&
                                                                        (item.OnDigitalMenu == 1 ||
                                                                        (item.OnDigitalMenu == 0 && availableFamilies.Contains(item.GroupId)) ||
                                                                        (item.AvailableOnline == 1 || (item.AvailableOnline == 0 && availableFamilies.Contains(item.GroupId))))).ToList();

            return _itemsToExport.Count;
        }

        /// <summary>
        /// Returns false for the listed item types, which are never exported, and true for every
        /// other value, including numbers that match no named member. PaymentFee is declared in
        /// ItemTypeEnum and cast so it can sit in the same switch.
        /// </summary>
        private static bool IsValidItemType(int itemType)
        {
            ItemType type = (ItemType)itemType;
            switch (type)
            {
                case ItemType.PizzaSubtitle:
                case ItemType.ComplementScreen:
                case ItemType.Advance:
                case ItemType.ShipmentCosts:
                case ItemType.Fractionated:
                case ItemType.comment:
                case ItemType.ReturnablePackage:
                case ItemType.InsuranceDeductible:
                case ItemType.EcoTax:
                case ItemType.CashIn:
                case ItemType.CashOut:
                case ItemType.TaxFreeSurety:
                case (ItemType)ItemTypeEnum.PaymentFee:
                    return false;
                default: return true;
            }

        }
        /// <summary>
        /// Check if item has to be exported
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        internal static bool MustExportItem(ItemBE item)
        {
            // Applies the same rules as LoadItemsToExport to a single item, except for the
            // description checks. Family availability comes from item.ItemGroup here instead of
            // the global family list, so item.ItemGroup must be set.
            bool availableOnAnyFamiliy = item.ItemGroup.Inactive == false && (item.ItemGroup.AvailableOnline || item.ItemGroup.OnDigitalMenu);
            return item.Discontinued == false &&                                                                        // not discontinued
                                                                        !ItemBE.Reserved.ReservedItems.Contains(item.KeyId) &&  // not an autoplu item
                                                                        item.GroupId != 0 &&                            // has a family
                                                                        IsValidItemType(item.ItemType) &&               // has a valid ItemType
                                                                        (item.OnDigitalMenu == 1 ||                     // is available on digital menu
                                                                        (item.OnDigitalMenu == 0 && availableOnAnyFamiliy) || // Inherited
                                                                        (item.AvailableOnline == 1 || (item.AvailableOnline == 0 && availableOnAnyFamiliy))); // is available on delivery
        }
        /// <summary>
        /// Prepares the whole menu and sends it in one SaveMenu call. The order matters: it resets
        /// progress and _config, loads complements and the groups to skip, fills Items, splits the
        /// visible families, groups the translations, and only then writes JSON, because
        /// WriteMenuHeader and every writer below it read that state. It returns SaveMenu's result.
        /// </summary>
        public bool StartExport(AirMenuConfig config)
        {
            _exportItemProgress = 0;
            _config = config;
            HashSet<int> itemsGroup = new HashSet<int>();

            // One cloned database context serves every provider in this export and is passed down
            // to the writers.
            DbUniversal dbContext = Db.CurrentDatabase.Clone();
            // Collects the ids of groups this query returns; the query leaves out groups
            // referenced as an item's GroupId or as another group's parent. These ids are skipped
            // when families are built below.
            DataTable dt = dbContext.GetDataTable("SELECT ItemsGroups.Id " +
                                    "FROM ItemsGroups WHERE ItemsGroups.Id NOT IN (" +
                                    "select GroupId from Items) and ItemsGroups.Id NOT IN (select IdParent from ItemsGroups where IdParent)");

            ItemProvider ip = new ItemProvider(dbContext);
            // itemcomplementList must be loaded before WriteItem runs, because WriteItem joins
            // every item against it to find its direct complements.
            itemcomplementList = ip.GetAllItemsComplementsForOnlineIntegration();

            if (dt != null)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    itemsGroup.Add(Convert.ToInt32(dt.Rows[i]["Id"]));
                }
            }

            // A list loaded earlier by LoadItemsToExport is reused as it is, without reloading.
            if (_itemsToExport == null) { LoadItemsToExport(); }
            Families = new List<AmJSONFamily>();
            SubFamilies = new List<AmJSONFamily>();
            Items = new List<AmJSONItem>();

            TaxCodeProvider taxCodeProvider = new TaxCodeProvider(dbContext);
            string titlex = string.Empty;

            // Each selected item becomes one AmJSONItem, priced from config.PriceLine and titled
            // from ExtraDescription when UseObservationAsDescription is set. Menu items become
            // complexItem with tax 0; other items carry the primary tax value of Tax1 for the
            // current region. Items with a negative GroupId are filed under family 0.
            foreach (ItemBE itembe in _itemsToExport)
            {
                if (itembe.GroupId > -1)
                {
                    decimal tmpPrice = itembe.RetailPrice(config.PriceLine);
                    titlex = config.UseObservationAsDescription ? itembe.ExtraDescription : itembe.Description;
                    if (itembe.ItemType == (int)ItemType.Menu)
                    { this.Items.Add(new AmJSONItem(itembe.KeyId, itembe.GroupId, itembe.Description, titlex, tmpPrice, "complexItem", 0, itembe)); }
                    else
                    { this.Items.Add(new AmJSONItem(itembe.KeyId, itembe.GroupId, itembe.Description, titlex, tmpPrice, "item", taxCodeProvider.GetPrimaryTaxValue(itembe.Tax1, GlobalVars.GlobalXConfigBE.RegionId), itembe)); }
                }
                else
                {
                    decimal tmpPrice = itembe.RetailPrice(config.PriceLine);
                    titlex = config.UseObservationAsDescription ? itembe.ExtraDescription : itembe.Description;
                    this.Items.Add(new AmJSONItem(itembe.KeyId, 0, itembe.Description, titlex, tmpPrice, "item", taxCodeProvider.GetPrimaryTaxValue(itembe.Tax1, GlobalVars.GlobalXConfigBE.RegionId), itembe));
                }
            }

            // For 50 items the target is 200. WriteFamily adds one for each item it writes. The
            // Dralano path writes the family tree in up to four menus (Delivery, TakeAway,
            // DigitalMenu and the reservation consultation), while the plain menu writes it once,
            // so the plain path reaches a quarter of the target.
            ExportItemCount = (this.Items.Count * 4);

            // Visible families are those shown on this terminal for the online platform or the
            // digital menu. They are ordered by DocumentsPrintingOrder, then by name or by id
            // depending on FamixSortItemGroupsByName, and this order is the order in which they
            // appear in the menu.
            List<ItemGroupBE> familyList = new List<ItemGroupBE>();
            if (GlobalVars.GlobalListItemGroups != null)
            {
                if (IniFile.TerminalConfiguration.TerminalMisc.FamixSortItemGroupsByName)
                {
                    familyList = GlobalVars.GlobalListItemGroups.Where(f => f.IsVisibleOnCurrentTerminal(ItemGroupVisibilityType.ONLINE_PLATFORM) || f.IsVisibleOnCurrentTerminal(ItemGroupVisibilityType.DIGITAL_MENU)).OrderBy(f => f.DocumentsPrintingOrder).ThenBy(f => f.Description).ToList();
                }
                else
                {
                    familyList = GlobalVars.GlobalListItemGroups.Where(f => f.IsVisibleOnCurrentTerminal(ItemGroupVisibilityType.ONLINE_PLATFORM) || f.IsVisibleOnCurrentTerminal(ItemGroupVisibilityType.DIGITAL_MENU)).OrderBy(f => f.DocumentsPrintingOrder).ThenBy(f => f.Id).ToList();
                }
            }

            // IdParent 0 goes to Families, and a family whose parent is in familyList goes to
            // SubFamilies. A family whose parent is not visible is promoted to top level with
            // parentid 0. For example, family 12 with parent 3 becomes a subfamily when 3 is
            // visible and a top-level family otherwise.
            foreach (ItemGroupBE itemg in familyList)
            {
                // Groups collected by the query above are not written as families.
                if (itemsGroup.Contains(itemg.Id))
                    continue;

                if (itemg.IdParent == 0)
                { Families.Add(new AmJSONFamily(itemg)); }
                else
                {
                    ItemGroupBE FamilyPai = familyList.Find(x => x.Id == itemg.IdParent);

                    if (FamilyPai == null)
                    {
                        AmJSONFamily tempFamily = new AmJSONFamily(itemg);
                        tempFamily.parentid = 0;
                        Families.Add(tempFamily);
                    }
                    else
                        SubFamilies.Add(new AmJSONFamily(itemg));
                }
            }

            // The menu JSON is written into sb. WriteMenuHeader's final calls close the root
            // object before SaveMenu reads sb.
            StringBuilder sb = new StringBuilder();
            JsonWriter jwrite = new JsonTextWriter(new StringWriter(sb));

            ItemDescriptionProvider tip = new ItemDescriptionProvider(dbContext);
            List<ItemDescription> itDescriptions = tip.GetAllItemDescriptions(ExtraDescriptionType.Item);
            List<ItemDescription> familyDescriptions = tip.GetAllItemDescriptions(ExtraDescriptionType.Family);

            // Translations are grouped per KeyId with a case-insensitive comparer, so the keys abc
            // and ABC share one list. The family map below is built the same way and is keyed by
            // the family id as text.
            _itemDescriptions = new Dictionary<string, List<ItemDescription>>(StringComparer.InvariantCultureIgnoreCase);
            foreach (ItemDescription itemDescription in itDescriptions)
            {
                if (!_itemDescriptions.ContainsKey(itemDescription.KeyId))
                {
                    _itemDescriptions[itemDescription.KeyId] = new List<ItemDescription>();
                }
                _itemDescriptions[itemDescription.KeyId].Add(itemDescription);
            }

            _familyDescriptions = new Dictionary<string, List<ItemDescription>>(StringComparer.InvariantCultureIgnoreCase);
            foreach (ItemDescription familyDescription in familyDescriptions)
            {
                if (!_familyDescriptions.ContainsKey(familyDescription.KeyId))
                {
                    _familyDescriptions[familyDescription.KeyId] = new List<ItemDescription>();
                }
                _familyDescriptions[familyDescription.KeyId].Add(familyDescription);
            }

            // isDralano chooses between the single plain menu and the Dralano layout with
            // schedules and per-channel menus. The Dralano path also reads the _config assigned
            // above.
            WriteMenuHeader(dbContext, jwrite, SessionId, EnterpriseId, config.IsDralano);
            return SaveMenu(sb);
        }

        /// <summary>
        /// Complement links loaded by StartExport. WriteItem joins against this list, so writing a
        /// menu without running StartExport first leaves nothing to join with.
        /// </summary>
        private List<ItemComplementBE> itemcomplementList;

        /// <summary>
        /// Forwards the running count to OnExportUpdate handlers. The event is invoked
        /// synchronously, so work done in a handler delays the export.
        /// </summary>
        private void UpdateExport(int status)
        {
            if (OnExportUpdate == null) { return; }

            ProgressEventArgs args = new ProgressEventArgs(status);
            OnExportUpdate(this, args);
        }

        /// <summary>
        /// Uploads one picture for each exported item and for each online or digital-menu family,
        /// counting progress on every entry whether or not a picture is found. It reads
        /// _itemsToExport, so LoadItemsToExport or StartExport must have run first. The results of
        /// the single uploads are not combined, and the method returns true once both loops end.
        /// </summary>
        public bool UploadImage()
        {
            _exportItemProgress = 0;
            List<ItemBE> itemsWithPicture = _itemsToExport;
            // Families are taken from the whole global list by their two flags, without the
            // Inactive check or the terminal visibility test that StartExport applies.
            List<ItemGroupBE> familyWithPicture = GlobalVars.GlobalListItemGroups.Where(x => x.OnDigitalMenu || x.AvailableOnline).ToList();

            // With 40 items and 6 families, progress runs from 1 to 46.
            ExportItemCount = itemsWithPicture.Count + familyWithPicture.Count;

            PictureResourceManager manager = new PictureResourceManager(Db.CurrentDatabase.Clone());

            foreach (ItemBE itembe in itemsWithPicture)
            {
                _exportItemProgress++;
                UpdateExport(_exportItemProgress);

                string imgExtension = "png";
                string base64ImageData = string.Empty;

                // Picture sources are tried in order, and the first that yields data wins. First a
                // stored picture when ThumbId is set, sent as jpg; then the file named in Image;
                // then a display-settings icon. When none yields data, nothing is uploaded for the
                // item.
                if (itembe.ThumbId != Guid.Empty)
                {
                    imgExtension = "jpg";

                    // When the stream is null, base64ImageData stays empty and the item is
                    // skipped.
                    var resourceStream = manager.GetImageStream(itembe.PictureId);
                    if (resourceStream != null)
                    {
                        base64ImageData = Convert.ToBase64String(resourceStream.ToArray());
                    }
                }
                else if (!string.IsNullOrEmpty(itembe.Image))
                {
                    string imageName = Path.GetFileName(itembe.Image);
                    string imageFullPath = Path.Combine(Constant.PathUserItems, imageName);

                    // The file name is looked up in the user items folder first, and the stored
                    // full path is tried only when that file is missing. The extension of the file
                    // found, without its dot, becomes the MIME subtype, so photo.jpeg gives
                    // data:image/jpeg.
                    if (!File.Exists(imageFullPath) && File.Exists(itembe.Image))
                    {
                        imageFullPath = itembe.Image;
                    }

                    if (File.Exists(imageFullPath))
                    {
                        imgExtension = Path.GetExtension(imageFullPath).Replace(".", "");
                        base64ImageData = Convert.ToBase64String(File.ReadAllBytes(imageFullPath));
                    }
                }
                else if (GlobalVars.GlobalItemDisplaySettings.ContainsKey(itembe.KeyId))
                {
                    DisplaySettings displaySettings = GlobalVars.GlobalItemDisplaySettings[itembe.KeyId];
                    // The value [ Select ] means no icon was chosen. Otherwise ImagePath names a
                    // png, looked up first in the user items folder and then among the style
                    // icons.
                    if (displaySettings.ImagePath != "[ Select ]")
                    {
                        string fileName = Path.Combine(Constant.PathUserItems, displaySettings.ImagePath + ".png");
                        if (!File.Exists(fileName))
                            fileName = Path.Combine(Constant.PathStyleImageIcon, displaySettings.ImagePath + ".png");

                        if (File.Exists(fileName))
                        {
                            imgExtension = Path.GetExtension(fileName).Replace(".", "");
                            base64ImageData = Convert.ToBase64String(File.ReadAllBytes(fileName));
                        }
                    }
                }

                if (!string.IsNullOrEmpty(base64ImageData))
                {
                    string airMenuImageFormat = string.Format(JSON_IMAGE_DATA_BASE64, imgExtension, base64ImageData);
                    // The item's KeyId is the PLU the picture is attached to on the server, the
                    // same value WriteItem writes as the item's plu.
                    UploadImage(SessionId, EnterpriseId, itembe.KeyId, airMenuImageFormat);
                }
            }

            foreach (ItemGroupBE itembe in familyWithPicture)
            {
                _exportItemProgress++;
                UpdateExport(_exportItemProgress);
                string imgExtension = "png";
                string base64ImageData = string.Empty;

                if (GlobalVars.GlobalItemGroupDisplaySettings.ContainsKey(itembe.Id))
                {
                    DisplaySettings displaySettings = GlobalVars.GlobalItemGroupDisplaySettings[itembe.Id];
                    if (displaySettings.ImagePath != "[ Select ]")
                    {
                        string fileName = Path.Combine(Constant.PathUserItems, displaySettings.ImagePath + ".png");
                        if (!File.Exists(fileName))
                            fileName = Path.Combine(Constant.PathStyleImageIcon, displaySettings.ImagePath + ".png");

                        if (File.Exists(fileName))
                        {
                            imgExtension = Path.GetExtension(fileName).Replace(".", "");
                            base64ImageData = Convert.ToBase64String(File.ReadAllBytes(fileName));
                        }
                    }
                }

                if (!string.IsNullOrEmpty(base64ImageData))
                {
                    string airMenuImageFormat = string.Format(JSON_IMAGE_DATA_BASE64, imgExtension, base64ImageData);
                    // Families are addressed through GetAirMenuFamilyPLU, the same F_{id} value
                    // WriteFamily writes as their plu, so family 7's image goes to node F_7.
                    UploadImage(SessionId, EnterpriseId, GetAirMenuFamilyPLU(itembe.Id), airMenuImageFormat);
                }
            }

            return true;
        }

        /// <summary>
        /// Sends one data-URI image to the node with the given plu, under the given session and
        /// enterprise. It returns false after logging the error fields when the reply lacks
        /// SUCCESS. Network errors from ConnectAPI propagate to the caller.
        /// </summary>
        public bool UploadImage(string mSessionId, string mEnterpriseId, string plu, string base64Image)
        {
            StringBuilder sb = new StringBuilder();
            JsonWriter jwriter = new JsonTextWriter(new StringWriter(sb));
            jwriter.Formatting = Formatting.Indented;

            jwriter.WriteStartObject();

            jwriter.WritePropertyName(JSON_SESSION_ID);
            jwriter.WriteValue(mSessionId);

            jwriter.WritePropertyName(JSON_ENTERPRISE_ID);
            jwriter.WriteValue(mEnterpriseId);

            jwriter.WritePropertyName("plu");
            jwriter.WriteValue(plu);

            jwriter.WritePropertyName("imageData");
            jwriter.WriteValue(base64Image);

            jwriter.WriteEndObject();

            string request = requestString.Replace(API_METHOD_IDENTIFIER, "UploadImage") + HttpUtility.UrlEncode(sb.ToString());
            string info = ConnectAPI(request);

            // ConnectAPI has already cut the reply after its first '='. This second cut removes
            // text up to the next '=' when there is one; when there is none, IndexOf returns -1
            // and Substring(0) keeps the whole text. Later methods repeat the same pattern.
            string responseFromServer = info.Substring(info.IndexOf("=") + 1);

            if (!responseFromServer.Contains("SUCCESS"))
            {
                JObject jsonResponse = JObject.Parse(responseFromServer);
                string jsonResponseDescription = (string)jsonResponse["description"];
                int jsonResponseErrorCode = (int)jsonResponse["errorCode"];
                string jsonResponseMessage = (string)jsonResponse["message"];

                Log.Write("Error information:\nError Code - " + jsonResponseErrorCode + "\nDescription - " + jsonResponseDescription + "\nMessage - " + jsonResponseMessage);
                return false;
            }
            return true;
        }

        #region Menu Export

        /// <summary>
        /// Builds the PLU for a family node; id 7 gives F_7. WriteFamily and the family image
        /// upload must produce the same value for a picture to reach its family.
        /// </summary>
        private string GetAirMenuFamilyPLU(int id)
        {
            return string.Format("F_{0}", id);
        }

        /// <summary>
        /// Posts the JSON written into sb to the SaveMenu action, URL-encoded. It returns false
        /// after logging when the reply lacks SUCCESS; SaveDralano does not check this result.
        /// </summary>
        private bool SaveMenu(StringBuilder sb)
        {
            string request = requestString.Replace(API_METHOD_IDENTIFIER, "SaveMenu") + HttpUtility.UrlEncode(sb.ToString());

            string info = ConnectAPI(request);

            string responseFromServer = info.Substring(info.IndexOf("=") + 1);

            if (!responseFromServer.Contains("SUCCESS"))
            {
                JObject jsonResponse = JObject.Parse(responseFromServer);
                string jsonResponseDescription = (string)jsonResponse["description"];
                int jsonResponseErrorCode = (int)jsonResponse["errorCode"];
                string jsonResponseMessage = (string)jsonResponse["message"];

                Log.Write("Error information:\nError Code - " + jsonResponseErrorCode + "\nDescription - " + jsonResponseDescription + "\nMessage - " + jsonResponseMessage);
                return false;
            }

            return true;
        }

        #endregion Menu Export

        #region Notifying AirMenu methods

        /// <summary>
        /// Goes through ConnectAPIManageSession, so an expired session is renewed once and
        /// mSessionId in the body is replaced by the new SessionId. The message text is URL-encoded
        /// before it is placed in the JSON, while the JSON itself is appended to the form as it is.
        /// </summary>
        public bool SendMessage(string mSessionId, string username, string bodyMessage)
        {
            string request = requestString.Replace(API_METHOD_IDENTIFIER, "SendMessage");

            string info = ConnectAPIManageSession(request, new JObject(new JProperty(JSON_SESSION_ID, mSessionId),
                                new JProperty("username", username),
                                new JProperty("message", HttpUtility.UrlEncode(bodyMessage))));

            string responseFromServer = info.Substring(info.IndexOf("=") + 1);

            if (!responseFromServer.Contains("SUCCESS"))
            {
                JObject jsonResponse = JObject.Parse(responseFromServer);
                string jsonResponseDescription = (string)jsonResponse["description"];
                int jsonResponseErrorCode = (int)jsonResponse["errorCode"];
                string jsonResponseMessage = (string)jsonResponse["message"];

                Log.Write("Error information:\nError Code - " + jsonResponseErrorCode + "\nDescription - " + jsonResponseDescription + "\nMessage - " + jsonResponseMessage);

                return false;
            }
            return true;
        }

        /// <summary>
        /// Local order states. UpdateOrderState translates them into the flags the server expects,
        /// and the display attributes carry the names used for display.
        /// </summary>
        public enum OrderStatus
        {
            [EnumDisplayName("Em Preparação")]
            Preparing = 0,
            [EnumDisplayName("Pronto")]
            Ready = 1,
            [EnumDisplayName("Em expedição")]
            Delivered = 2,
            [EnumDisplayName("Entregue")]
            Customer = 3,
            [EnumDisplayName("Cancelado")]
            Cancel = 4
        }

        /// <summary>
        /// When order.ExtraInfo.AM_PROVIDER_NAME is blank, the member name is sent unchanged, so
        /// Ready sends "Ready". Otherwise Preparing, Ready, Delivered and Cancel map to ACCEPT,
        /// READY, PICKED and DENY, and Customer, which has no case of its own, is sent as
        /// "Customer".
        /// </summary>
        public bool UpdateOrderState(Order order, OrderStatus status)
        {
            if (string.IsNullOrWhiteSpace(order.ExtraInfo.AM_PROVIDER_NAME))
            {
                return UpdateOrderState(order.OrderId.ToString(), status.ToString());
            }

            string airMenuStatus;

            switch (status)
            {
                case OrderStatus.Preparing:
                    airMenuStatus = "ACCEPT";
                    break;
                case OrderStatus.Ready:
                    airMenuStatus = "READY";
                    break;
                case OrderStatus.Delivered:
                    airMenuStatus = "PICKED";
                    break;
                case OrderStatus.Cancel:
                    airMenuStatus = "DENY";
                    break;
                default:
                    airMenuStatus = status.ToString();
                    break;
            }

            return UpdateOrderState(order.OrderId.ToString(), airMenuStatus);
        }

        /// <summary>
        /// Sends an ActivateFlag request with the given flag text for the order, using this
        /// instance's SessionId and EnterpriseId. An expired session is renewed once by
        /// ConnectAPIManageSession.
        /// </summary>
        public bool UpdateOrderState(string orderid, string status)
        {
            string request = requestString.Replace(API_METHOD_IDENTIFIER, "ActivateFlag");

            string info = ConnectAPIManageSession(request, new JObject { new JProperty(JSON_SESSION_ID, SessionId), new JProperty(JSON_ENTERPRISE_ID, EnterpriseId),
                                            new JProperty(JSON_ORDER_ID, orderid),
                                            new JProperty("flagKey", status)});
            string responseFromServer = info.Substring(info.IndexOf("=") + 1);

            if (!responseFromServer.Contains("SUCCESS"))
            {
                JObject jsonResponse = JObject.Parse(responseFromServer);
                string jsonResponseDescription = (string)jsonResponse["description"];
                int jsonResponseErrorCode = (int)jsonResponse["errorCode"];
                string jsonResponseMessage = (string)jsonResponse["message"];

                Log.Write("AIRMENU: Error information:\nError Code - " + jsonResponseErrorCode + "\nDescription - " + jsonResponseDescription + "\nMessage - " + jsonResponseMessage);
                return false;
            }
            return true;
        }

        #endregion Notifying AirMenu methods

        #region DRALANO

        /// <summary>
        /// Names shared by the Dralano menu writers. The string constants become node titles and
        /// schedule names, and ReservedTitles collects all ten of them in one set.
        /// </summary>
        public static class DralanoConstants
        {
            
            public const string RESERVATION = "Reservation";
            public const string DELIVERY = "Delivery";
            public const string TAKEAWAY = "TakeAway";
            public const string DIGITALMENU = "DigitalMenu";
            public const string DRALANO = "Dralano";
            public const string TABLE_RESERVATION = "Table Reservation";
            public const string CONSULTATION = "Consultation";
            public const string TAKEAWAY_SCHEDULE = "TakeAway_schedule";
            public const string DELIVERY_SCHEDULE = "Delivery_schedule";
            public const string RESERVATION_SCHEDULE = "Reservation_schedule";

            /// <summary>
            /// User, TestUser, Password and DralanoMainEnterprise each pick their value by
            /// SolroMex.ClientCountryCode. All four test the same four codes in the same order and
            /// have one fallback for any other code. Each access reads the code again, so a
            /// different code changes the result on the next read.
            /// </summary>
            public static string User
            {
                get
                {
                    if (SolroMex.ClientCountryCode == 55) { return "delivery.br@mail.example"; }
                    if (SolroMex.ClientCountryCode == 244) { return "delivery.ao@mail.example"; }
                    if (SolroMex.ClientCountryCode == 258) { return "delivery.mz@mail.example"; }
                    if (SolroMex.ClientCountryCode == 352) { return "delivery.lu@mail.example"; }
                    return "delivery@mail.example";
                }
            }

            public static string TestUser
            {
                get
                {
                    if (SolroMex.ClientCountryCode == 55) { return "delivery.br.test@mail.example"; }
                    if (SolroMex.ClientCountryCode == 244) { return "delivery.ao.test@mail.example"; }
                    if (SolroMex.ClientCountryCode == 258) { return "delivery.mz.test@mail.example"; }
                    if (SolroMex.ClientCountryCode == 352) { return "delivery.lu.test@mail.example"; }
                    return "delivery.test@mail.example";
                }
            }

            /// <summary>
            /// Used by the Dralano methods, together with User, to log in the Dralano account
            /// through the constructor.
            /// </summary>
            internal static string Password
            {
                get
                {
                    if (SolroMex.ClientCountryCode == 55) { return "<PASSWORD_BR>"; }
                    if (SolroMex.ClientCountryCode == 244) { return "<PASSWORD_AO>"; }
                    if (SolroMex.ClientCountryCode == 258) { return "<PASSWORD_MZ>"; }
                    if (SolroMex.ClientCountryCode == 352) { return "<PASSWORD_LU>"; }
                    return "<PASSWORD>";
                }

            }
            /// <summary>
            /// Name of the enterprise in the Dralano account's EnterpriseList whose id
            /// GetDralanoLocationDivisionEnterprises uses. It is compared with ==, so it must match
            /// the returned name exactly, including case.
            /// </summary>
            internal static string DralanoMainEnterprise
            {
                get
                {
                    if (SolroMex.ClientCountryCode == 55) { return "Ambrósio Delivery_BR"; }
                    if (SolroMex.ClientCountryCode == 244) { return "Ambrósio Delivery_AO"; }
                    if (SolroMex.ClientCountryCode == 258) { return "Ambrósio Delivery_MZ"; }
                    if (SolroMex.ClientCountryCode == 352) { return "Ambrósio Delivery_LU"; }
                    return "Ambrósio Delivery";
                }
            }

            /// <summary>
            /// Static set, built once when the class is first used.
            /// </summary>
            public static HashSet<string> ReservedTitles = new HashSet<string>() {
                    DralanoConstants.DRALANO,
                    DralanoConstants.RESERVATION,
                    DralanoConstants.DELIVERY,
                    DralanoConstants.TAKEAWAY,
                    DralanoConstants.DIGITALMENU,
                    DralanoConstants.TABLE_RESERVATION,
                    DralanoConstants.CONSULTATION,
                    DralanoConstants.TAKEAWAY_SCHEDULE,
                    DralanoConstants.DELIVERY_SCHEDULE,
                    DralanoConstants.RESERVATION_SCHEDULE
            };
        }

        /// <summary>
        /// ToString() of a member such as TakeAway gives "TakeAway". That text is searched for
        /// inside location names, and it is also written as a schedule name and as a schedulePrices
        /// key, so renaming a member changes what is sent and what is matched.
        /// </summary>
        public enum DralanoEnterpriseType
        {
            Delivery,
            TakeAway,
            DigitalMenu,
            Reservation,
            PIZZERIA,
            CAFETERIA
        }

        /// <summary>
        /// Restaurant categories that BuildDralanoTree writes as family nodes, titled with each
        /// member's display name. Apart from Test (-1) and Pizzerias (0), the values are powers of
        /// two from 1 to 256. WriteMenuDralano casts each int in config.DralanoCategories to this
        /// enum.
        /// </summary>
        public enum DralanoCategory
        {
            [EnumDisplayName(44113)]
            [EnumValueDescription(44113)]
            Test = -1,

            [EnumDisplayName(44114)]
            [EnumValueDescription(44114)]
            Pizzerias = 0,

            [EnumDisplayName(44115)]
            [EnumValueDescription(44115)]
            Hamburger_Shop = 1,

            [EnumDisplayName(44116)]
            [EnumValueDescription(44116)]
            Barbecue_Restaurant = 2,

            [EnumDisplayName(44117)]
            [EnumValueDescription(44117)]
            Seafood = 4,

            [EnumDisplayName(44118)]
            [EnumValueDescription(44118)]
            Regional = 8,

            [EnumDisplayName(44119)]
            [EnumValueDescription(44119)]
            Urban_Kitchen = 16,

            [EnumDisplayName(44120)]
            [EnumValueDescription(44120)]
            Asian = 32,

            [EnumDisplayName(44121)]
            [EnumValueDescription(44121)]
            Vegetarian = 64,

            [EnumDisplayName(44122)]
            [EnumValueDescription(44122)]
            Ethnic = 128,

            [EnumDisplayName(44123)]
            [EnumValueDescription(44123)]
            BakeryAndPastry = 256,
        }

        /// <summary>
        /// Logs in the Dralano account in a new instance, whose constructor throws on rejected
        /// credentials. It then finds the enterprise named DralanoMainEnterprise and asks the
        /// server for location enterprises matching the restaurant's address. It returns (id, name)
        /// pairs, or null when the account has no enterprises, the main one is missing, or the
        /// reply is an error.
        /// </summary>
        public static List<KeyValuePair<string, string>> GetDralanoLocationDivisionEnterprises(AmJSONEnterprise enterpriseData)
        {
            AirMenuAPI api = new AirMenuAPI(DralanoConstants.User, DralanoConstants.Password, true);

            if (api.EnterpriseList.Count == 0)
            {
                return null;
            }

            // FirstOrDefault on KeyValuePair items returns default(KeyValuePair) when nothing
            // matches. Its Key is null, which the next test uses as the not-found signal.
            KeyValuePair<string, string> keyValuePair = api.EnterpriseList.FirstOrDefault(x => x.Value == DralanoConstants.DralanoMainEnterprise);

            if (keyValuePair.Key == null)
            {
                return null;
            }

            List<KeyValuePair<string, string>> locations = new List<KeyValuePair<string, string>>();

            string request = requestString.Replace(API_METHOD_IDENTIFIER, "GetLocationDivisionEnterprises");

            // The address is sent as one string: address, postal code, city and
            // SolroMex.ClientCountry joined with ", ". The postal code and the country are also
            // sent as fields of their own.
            var extraData = new JObject(new JProperty(JSON_SESSION_ID, api.SessionId),
                                new JProperty(JSON_ENTERPRISE_ID, keyValuePair.Key),
                                new JProperty(JSON_ADDRESS, enterpriseData.address + ", " + enterpriseData.postalCode + ", " + enterpriseData.city + ", " + SolroMex.ClientCountry),
                                new JProperty(JSON_POSTALCODE, enterpriseData.postalCode),
                                new JProperty(JSON_COUNTRY, SolroMex.ClientCountry));
            // The JSON text is appended after DATA= without URL encoding.
            request += extraData?.ToString();

            // The request uses the Dralano-account instance api, so it carries that instance's URL
            // and the session used in the body.
            string info = api.ConnectAPI(request);
            string responseFromServer = info.Substring(info.IndexOf("=") + 1);

            if (!responseFromServer.Contains("SUCCESS"))
            {
                JObject jsonResponse = JObject.Parse(responseFromServer);
                string jsonResponseDescription = (string)jsonResponse["description"];
                int jsonResponseErrorCode = (int)jsonResponse["errorCode"];
                string jsonResponseMessage = (string)jsonResponse["message"];

                Log.Write("Error information:\nError Code - " + jsonResponseErrorCode + "\nDescription - " + jsonResponseDescription + "\nMessage - " + jsonResponseMessage);

                return null;
            }
            else
            {
                JObject jsonResponse = JObject.Parse(responseFromServer);
                // Entries without values are skipped. Each kept entry becomes (id, name) with the
                // id as Key, the reverse of the order GetEnterpriseDivisionIds uses.
                foreach (var foundEnterprise in jsonResponse["foundEnterprises"])
                {
                    if (foundEnterprise.HasValues)
                    {
                        locations.Add(new KeyValuePair<string, string>(((JValue)foundEnterprise["id"]).ToString(), ((JValue)foundEnterprise["name"]).ToString()));
                    }
                }
            }

            return locations;
        }
        /// <summary>
        /// Get all restaurants divisions available
        /// </summary>
        /// <param name="mSessionId"></param>
        /// <param name="mEnterpriseId"></param>
        /// <returns>The key is the division name, the value is the division ID</returns>
        public List<KeyValuePair<string, string>> GetEnterpriseDivisionIds(string mSessionId, string mEnterpriseId)
        {
            // Each pair holds the name first and the id second, so callers read the division id
            // from Value. The method returns null on an error reply, and callers must check for
            // that before iterating.
            List<KeyValuePair<string, string>> divisions = new List<KeyValuePair<string, string>>();

            string request = requestString.Replace(API_METHOD_IDENTIFIER, "GetEnterpriseDivisionIds");

            var extraData = new JObject(new JProperty(JSON_SESSION_ID, mSessionId),
                                new JProperty(JSON_ENTERPRISE_ID, mEnterpriseId));
            request += extraData?.ToString();

            string info = ConnectAPI(request);

            string responseFromServer = info.Substring(info.IndexOf("=") + 1);

            if (!responseFromServer.Contains("SUCCESS"))
            {
                JObject jsonResponse = JObject.Parse(responseFromServer);
                string jsonResponseDescription = (string)jsonResponse["description"];
                int jsonResponseErrorCode = (int)jsonResponse["errorCode"];
                string jsonResponseMessage = (string)jsonResponse["message"];

                Log.Write("Error information:\nError Code - " + jsonResponseErrorCode + "\nDescription - " + jsonResponseDescription + "\nMessage - " + jsonResponseMessage);

                return null;
            }
            else
            {
                JObject jsonResponse = JObject.Parse(responseFromServer);
                // Only the top level of divisionTree is read, and entries without values are
                // skipped.
                foreach (var jsonValue in jsonResponse["divisionTree"])
                {
                    if (jsonValue.HasValues)
                    {
                        divisions.Add(new KeyValuePair<string, string>(((JValue)jsonValue["name"]).ToString(), ((JValue)jsonValue["id"]).ToString()));
                    }
                }
            }

            return divisions;
        }

        /// <summary>
        /// Fetches the menu of one division of an enterprise, sending weekTime in milliseconds. It
        /// returns the whole parsed reply, whose childs tree RecursiveSaveMenu consumes, or null
        /// after logging an error reply.
        /// </summary>
        public JObject DownloadMenu(string mSessionId, string mEnterpriseId, string divisionId)
        {
            string request = requestString.Replace(API_METHOD_IDENTIFIER, "GetMenu");

            // roll counts the days back to the most recent Sunday and is 0 on a Sunday. On a
            // Wednesday roll is 3, and elapsedSunday is the gap between now and the same clock
            // time three days earlier, about 259,200,000 ms; on a Sunday it is close to 0.
            int roll = 0;
            while (DateTime.Now.AddDays(-roll).DayOfWeek != DayOfWeek.Sunday)
            {
                roll++;
            }

            TimeSpan elapsedSunday = DateTime.Now.Subtract(DateTime.Now.AddDays(-roll));

            var extraData = new JObject(new JProperty(JSON_SESSION_ID, mSessionId),
                                new JProperty(JSON_ENTERPRISE_ID, mEnterpriseId),
                                new JProperty(JSON_DIVISON_ID, divisionId),
                                new JProperty(JSON_WEEKTIME, elapsedSunday.TotalMilliseconds));
            request += extraData?.ToString();

            string info = ConnectAPI(request);

            string responseFromServer = info.Substring(info.IndexOf("=") + 1);

            if (!responseFromServer.Contains("SUCCESS"))
            {
                JObject jsonResponse = JObject.Parse(responseFromServer);
                string jsonResponseDescription = (string)jsonResponse["description"];
                int jsonResponseErrorCode = (int)jsonResponse["errorCode"];
                string jsonResponseMessage = (string)jsonResponse["message"];

                Log.Write("Error information:\nError Code - " + jsonResponseErrorCode + "\nDescription - " + jsonResponseDescription + "\nMessage - " + jsonResponseMessage);

                return null;
            }
            return JObject.Parse(responseFromServer);
        }

        /// <summary>
        /// Walks a downloaded menu tree and creates the local families and items that are missing.
        /// Each child is dispatched on menuRelation by substring tests in a fixed order: enterprise
        /// or division, complexItem, family, item, complement. complexItem is tested before item
        /// because it contains "item", and a relation such as complementItem takes the item branch.
        /// Families pass down the family they found or created, enterprise and division nodes reset
        /// the parent to null, and item-like nodes pass it on unchanged.
        /// </summary>
        public void RecursiveSaveMenu(DbUniversal dbContext, JObject jsonResponse, ItemGroupBE family = null)
        {
            // A node without a childs key ends the recursion.
            if (jsonResponse["childs"] == null) { return; }
            foreach (var child in jsonResponse["childs"])
            {
                if (((JValue)child["menuRelation"]).ToString().Contains("enterprise") || ((JValue)child["menuRelation"]).ToString().Contains("division"))
                {
                    // This tests the whole childs array of the current node for a nested childs
                    // key, not just this one child. When the test is true, every child at this
                    // level is recursed into, and children without their own childs return at the
                    // null check above.
                    if (jsonResponse["childs"].ToString().Contains("childs"))
                    {
                        RecursiveSaveMenu(dbContext, JObject.Parse(child.ToString()), null);
                    }
                }
                else if (((JValue)child["menuRelation"]).ToString().Contains("complexItem"))
                {
                    // A complexItem whose plu starts with M, in either case, is created as a Menu
                    // item; any other complexItem is created as a Normal item.
                    if (((JValue)child["plu"]).ToString().StartsWith("M", StringComparison.InvariantCultureIgnoreCase))
                    {
                        CreateUpdateItem(dbContext, JObject.Parse(child.ToString()), ItemType.Menu, family);
                    }
                    else
                    {
                        CreateUpdateItem(dbContext, JObject.Parse(child.ToString()), ItemType.Normal, family);
                    }
                    if (jsonResponse["childs"].ToString().Contains("childs"))
                    {
                        RecursiveSaveMenu(dbContext, JObject.Parse(child.ToString()), family);
                    }
                }
                else if (((JValue)child["menuRelation"]).ToString().Contains("family"))
                {
                    ItemGroupBE newFamily = CreateUpdateFamily(dbContext, JObject.Parse(child.ToString()), family);
                    if (jsonResponse["childs"].ToString().Contains("childs"))
                    {
                        RecursiveSaveMenu(dbContext, JObject.Parse(child.ToString()), newFamily);
                    }
                }
                else if (((JValue)child["menuRelation"]).ToString().Contains("item"))
                {
                    CreateUpdateItem(dbContext, JObject.Parse(child.ToString()), ItemType.Normal, family);
                    if (jsonResponse["childs"].ToString().Contains("childs"))
                    {
                        RecursiveSaveMenu(dbContext, JObject.Parse(child.ToString()), family);
                    }
                }
                else if (((JValue)child["menuRelation"]).ToString().Contains("complement"))
                {
                    CreateUpdateItem(dbContext, JObject.Parse(child.ToString()), ItemType.Complement, family);
                    if (jsonResponse["childs"].ToString().Contains("childs"))
                    {
                        RecursiveSaveMenu(dbContext, JObject.Parse(child.ToString()), family);
                    }
                }
            }
        }

        /// <summary>
        /// Returns an existing family whose description starts with the title, compared
        /// case-insensitively; "Desserts" finds "Desserts and Cakes". If none matches, it creates a
        /// family with the next suggested id, visible on all four channels, under family when one
        /// is given. Because StartsWith("") is true, an empty title matches the first family in the
        /// global list.
        /// </summary>
        private ItemGroupBE CreateUpdateFamily(DbUniversal dbContext, JObject jsonChild, ItemGroupBE family)
        {
            string title = (string)jsonChild["title"];

            // Titles are cut to 30 characters before matching and saving, so a 45-character title
            // is stored as its first 30.
            if (!string.IsNullOrEmpty(title) && title.Length > 30)
                title = title.Substring(0, 30);

            ItemGroupBE retFamily = GlobalVars.GlobalListItemGroups.Find(ig => ig.Description.StartsWith(title, StringComparison.InvariantCultureIgnoreCase));
            if (retFamily != null)
            {
                return retFamily;
            }
            else
            {
                ItemGroupProvider ip = new ItemGroupProvider(dbContext);
                int newFamilyId = ip.GetNextSugestedId();

                retFamily = new ItemGroupBE
                {
                    Id = newFamilyId,
                    Description = title,
                    VisibleOnFAMIX = true,
                    VisibleOnMobile = true,
                    VisibleOnAUTOPLU = true,
                    VisibleOnDELIVERY = true
                };

                if (family != null)
                    retFamily.IdParent = family.Id;
                // A failed save is logged, and the unsaved family is still returned, so its
                // children receive its id.
                try
                {
                    DataOperationsManager.Save<ItemGroupBE>(ip, retFamily);
                }
                catch (Exception e)
                {
                    Log.Write(e);
                }
            }

            return retFamily;
        }

        /// <summary>
        /// Looks the PLU up in the global item list. SingleOrDefault throws when two items share
        /// the PLU. A new item gets the title as description and short name, the price on all five
        /// price lines with AskingPrice set, a tax code resolved from the tax value, net prices
        /// derived from that tax, and the current family.
        /// </summary>
        private void CreateUpdateItem(DbUniversal dbContext, JObject jsonChild, ItemType itemType, ItemGroupBE family)
        {
            TaxCodeProvider taxCodeProvider = new TaxCodeProvider(dbContext);
            ItemProvider itemProvider = new ItemProvider(dbContext);

            string _plu = (string)jsonChild["plu"];
            ItemBE retItem = GlobalVars.GlobalListItemBE.SingleOrDefault(x => x.KeyId == _plu);

            if (retItem != null)
            {
                // An existing item is left unchanged except for RetailPrice1, which is updated and
                // saved when UsePriceItem is on and the downloaded price differs; its net prices
                // are not recalculated here.
                if (GlobalVars.GlobalAirMenuConfig.UsePriceItem)
                {
                    decimal price = (decimal)jsonChild["price"];
                    if (price != retItem.RetailPrice1)
                    {
                        retItem.RetailPrice1 = price;
                        DataOperationsManager.Save<ItemBE>(itemProvider, retItem, false);
                    }
                }
                return;
            }

            decimal currentPrice = (decimal)jsonChild["price"];
            retItem = new ItemBE
            {
                KeyId = (string)jsonChild["plu"],
                ItemType = (int)itemType,
                Description = (string)jsonChild["title"],
                ShortName1 = (string)jsonChild["title"],
                RetailPrice1 = currentPrice,
                RetailPrice2 = currentPrice,
                RetailPrice3 = currentPrice,
                RetailPrice4 = currentPrice,
                RetailPrice5 = currentPrice,
                GroupOnOrders = true,
                AskingPrice = true
            };

            // A missing tax key leaves Tax1 at its default. A value above -1 is matched against
            // the region's tax rates, and Tax1 stays unset when no rate matches. A value of -1 or
            // below takes DefaultTax from the global configuration.
            if (jsonChild["tax"] != null)
            {
                decimal tax = (decimal)jsonChild["tax"];
                if (tax > -1)
                {
                    XConfigTaxesBE xTax = taxCodeProvider.GetTaxByValue(tax, GlobalVars.GlobalXConfigBE.RegionId);
                    if (xTax != null)
                    {
                        retItem.Tax1 = taxCodeProvider.GetTaxCodeId(xTax.Id);
                    }
                }
                else
                {
                    retItem.Tax1 = GlobalVars.GlobalAirMenuConfig.DefaultTax;
                }
            }

            retItem.AlternativeTaxId = GlobalVars.GlobalAirMenuConfig.AlternativeTaxId;
            decimal taxValue = taxCodeProvider.GetPrimaryTaxValue(retItem.Tax1, GlobalVars.GlobalXConfigBE.RegionId);
            // A tax value of 23 gives a divisor of 1.23, so a retail price of 12.30 becomes a net
            // 10.00 at two decimal places. A tax value of zero or below gives 1, leaving net equal
            // to retail. Rounding is away from zero at the currency's item decimal places.
            if (taxValue > 0)
                taxValue = (taxValue / 100) + 1;
            else
                taxValue = 1;

            retItem.AlternativeTaxId = GlobalVars.GlobalAirMenuConfig.AlternativeTaxId;
            retItem.NetPrice1 = Math.Round(retItem.RetailPrice1 / taxValue, GlobalVars.GlobalActualCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero);
            retItem.NetPrice2 = Math.Round(retItem.RetailPrice2 / taxValue, GlobalVars.GlobalActualCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero);
            retItem.NetPrice3 = Math.Round(retItem.RetailPrice3 / taxValue, GlobalVars.GlobalActualCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero);
            retItem.NetPrice4 = Math.Round(retItem.RetailPrice4 / taxValue, GlobalVars.GlobalActualCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero);
            retItem.NetPrice5 = Math.Round(retItem.RetailPrice5 / taxValue, GlobalVars.GlobalActualCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero);

            if (family != null)
                retItem.GroupId = family.Id;

            // A failed save is logged and swallowed, so RecursiveSaveMenu goes on with the next
            // node.
            try
            {
                DataOperationsManager.Save<ItemBE>(itemProvider, retItem);
            }
            catch (Exception e)
            {
                Log.Write(e);
            }
        }
        #endregion DRALANO

        #region MY SETTINGS

        /// <summary>
        /// For each configured payment method, sends the setting to every division of each TakeAway
        /// or Delivery location enterprise. Money and DebitCard go through SaveEnterpriseForm with
        /// fixed form fields; any other method goes through ConfigurePayment with its own
        /// serialized parameters. Errors are logged and the loops continue, and nothing is
        /// returned.
        /// </summary>
        public void ConfigureDralanoPayments(AirMenuConfig config)
        {
            _config = config;
            string request;

            // Opens two sessions. The Dralano session is used to list divisions, and the
            // restaurant's own session goes into each request body. Both constructors throw on
            // rejected credentials.
            AirMenuAPI mainEnterpriseAPI = new AirMenuAPI(DralanoConstants.User, DralanoConstants.Password, true);
            AirMenuAPI localApi = new AirMenuAPI(_config.LoginData.username, _config.LoginData.password, true);

            foreach (AirMenuPayment paymentMethod in _config.Payments)
            {
                StringBuilder sb = new StringBuilder();
                JsonWriter jwriter = new JsonTextWriter(new StringWriter(sb));
                string action = string.Empty;

                // Locations are fetched again for every payment method, and each fetch logs in the
                // Dralano account once more inside GetDralanoLocationDivisionEnterprises.
                List<KeyValuePair<string, string>> locations = GetDralanoLocationDivisionEnterprises(_config.EnterpriseData);

                // When the location list is null or empty, the method is skipped without any log
                // entry.
                if (locations != null && locations.Count > 0)
                {
                    foreach (KeyValuePair<string, string> item in locations)
                    {
                        // Location names are matched by substring. A name containing TakeAway or
                        // Delivery is kept, and any other location is skipped.
                        if (!item.Value.Contains(DralanoEnterpriseType.TakeAway.ToString()) && !item.Value.Contains(DralanoEnterpriseType.Delivery.ToString()))
                        {
                            continue;
                        }

                        // Divisions are requested over localApi's connection, but with the Dralano
                        // session and the location's enterprise id. Each pair's Value is a
                        // division id.
                        List<KeyValuePair<string, string>> subs = localApi.GetEnterpriseDivisionIds(mainEnterpriseAPI.SessionId, item.Key);

                        // The builder is cleared per location and per division, while the writer over it is reused.
                        sb.Clear();

                        foreach (KeyValuePair<string, string> subItem in subs)
                        {
                            sb.Clear();
                            // A form body holds session, division, enterprise and action, then a
                            // form object with formFields, cultureTitles in pt and en, location
                            // Payment, a thumbnail and a key that names the form: money or mb.
                            if (paymentMethod is Money || paymentMethod is DebitCard)
                            {
                                if (paymentMethod is Money)
                                {
                                    action = "SaveEnterpriseForm";
                                    jwriter.Formatting = Formatting.Indented;
                                    jwriter.WriteStartObject();

                                    jwriter.WritePropertyName(JSON_SESSION_ID);
                                    jwriter.WriteValue(localApi.SessionId);

                                    jwriter.WritePropertyName(JSON_DIVISON_ID);
                                    jwriter.WriteValue(subItem.Value);

                                    jwriter.WritePropertyName(JSON_ENTERPRISE_ID);
                                    jwriter.WriteValue(_config.EnterpriseData.enterpriseId);

                                    jwriter.WritePropertyName("action");
                                    // An active method sends configure; an inactive one sends
                                    // delete for this form.
                                    jwriter.WriteValue((paymentMethod.Active ? "configure" : "delete"));

                                    jwriter.WritePropertyName("form");
                                    jwriter.WriteStartObject();

                                    // The cash form has three fields: the order total shown as a
                                    // label, the amount the customer will pay (decimalPayment,
                                    // required, maxLength 100) and the change shown as a label.
                                    jwriter.WritePropertyName("formFields");
                                    jwriter.WriteStartArray();
                                    jwriter.WriteStartObject();

                                    jwriter.WritePropertyName("cultureTitles");
                                    jwriter.WriteStartObject();

                                    jwriter.WritePropertyName("pt");
                                    jwriter.WriteValue("Valor total a pagar");

                                    jwriter.WritePropertyName("en");
                                    jwriter.WriteValue("Total amount payable");

                                    jwriter.WriteEndObject();

                                    jwriter.WritePropertyName("key");
                                    jwriter.WriteValue("quanto");

                                    jwriter.WritePropertyName("defaultValue");
                                    jwriter.WriteValue("");

                                    jwriter.WritePropertyName("fieldType");
                                    jwriter.WriteValue("orderTotalValueLabel");

                                    jwriter.WritePropertyName("minLength");
                                    jwriter.WriteValue(0);

                                    jwriter.WritePropertyName("maxLength");
                                    jwriter.WriteValue(1000);

                                    jwriter.WritePropertyName("required");
                                    jwriter.WriteValue(false);

                                    jwriter.WritePropertyName("availableValues");
                                    jwriter.WriteStartArray();
                                    jwriter.WriteEndArray();

                                    jwriter.WriteEndObject();
                                    jwriter.WriteStartObject();

                                    jwriter.WritePropertyName("cultureTitles");
                                    jwriter.WriteStartObject();

                                    jwriter.WritePropertyName("pt");
                                    jwriter.WriteValue("Com quanto vai pagar?");

                                    jwriter.WritePropertyName("en");
                                    jwriter.WriteValue("How much will you pay?");

                                    jwriter.WriteEndObject();

                                    jwriter.WritePropertyName("key");
                                    jwriter.WriteValue("pagamento");

                                    jwriter.WritePropertyName("defaultValue");
                                    jwriter.WriteValue("");

                                    jwriter.WritePropertyName("fieldType");
                                    jwriter.WriteValue("decimalPayment");

                                    jwriter.WritePropertyName("minLength");
                                    jwriter.WriteValue(0);

                                    jwriter.WritePropertyName("maxLength");
                                    jwriter.WriteValue(100);

                                    jwriter.WritePropertyName("required");
                                    jwriter.WriteValue(true);

                                    jwriter.WritePropertyName("availableValues");
                                    jwriter.WriteStartArray();
                                    jwriter.WriteEndArray();

                                    jwriter.WriteEndObject();
                                    jwriter.WriteStartObject();

                                    jwriter.WritePropertyName("cultureTitles");
                                    jwriter.WriteStartObject();

                                    jwriter.WritePropertyName("pt");
                                    jwriter.WriteValue("Troco?");

                                    jwriter.WritePropertyName("en");
                                    jwriter.WriteValue("Change");

                                    jwriter.WriteEndObject();

                                    jwriter.WritePropertyName("key");
                                    jwriter.WriteValue("troco");

                                    jwriter.WritePropertyName("defaultValue");
                                    jwriter.WriteValue("");

                                    jwriter.WritePropertyName("fieldType");
                                    jwriter.WriteValue("orderExchangeValueLabel");

                                    jwriter.WritePropertyName("minLength");
                                    jwriter.WriteValue(0);

                                    jwriter.WritePropertyName("maxLength");
                                    jwriter.WriteValue(1000);

                                    jwriter.WritePropertyName("required");
                                    jwriter.WriteValue(false);

                                    jwriter.WritePropertyName("availableValues");
                                    jwriter.WriteStartArray();
                                    jwriter.WriteEndArray();

                                    jwriter.WriteEndObject();
                                    jwriter.WriteEndArray();

                                    jwriter.WritePropertyName("cultureTitles");
                                    jwriter.WriteStartObject();

                                    jwriter.WritePropertyName("pt");
                                    jwriter.WriteValue("Pagamento com dinheiro");

                                    jwriter.WritePropertyName("en");
                                    jwriter.WriteValue("Cash payment");

                                    jwriter.WriteEndObject();

                                    jwriter.WritePropertyName("location");
                                    jwriter.WriteValue("Payment");

                                    jwriter.WritePropertyName("thumbnail");
                                    jwriter.WriteValue("https://lh3.googleusercontent.com/JE0mYzpiTNKVUX0IrWz-zhnA0iJK_3S1z6mf2VKkRW-Bwgo979EsDbQ-63q_-fts-6Fb3JsMFEwqIbddtk4C");

                                    jwriter.WritePropertyName("key");
                                    jwriter.WriteValue("money");

                                    jwriter.WriteEndObject();

                                    jwriter.WriteEndObject();

                                }
                                else if (paymentMethod is DebitCard)
                                {
                                    // The debit card form has a single label field showing the
                                    // order total under key pmb, and the form itself is keyed mb.
                                    action = "SaveEnterpriseForm";
                                    jwriter.Formatting = Formatting.Indented;
                                    jwriter.WriteStartObject();

                                    jwriter.WritePropertyName(JSON_SESSION_ID);
                                    jwriter.WriteValue(localApi.SessionId);

                                    jwriter.WritePropertyName(JSON_DIVISON_ID);
                                    jwriter.WriteValue(subItem.Value);

                                    jwriter.WritePropertyName(JSON_ENTERPRISE_ID);
                                    jwriter.WriteValue(_config.EnterpriseData.enterpriseId);

                                    jwriter.WritePropertyName("action");
                                    jwriter.WriteValue((paymentMethod.Active ? "configure" : "delete"));

                                    jwriter.WritePropertyName("form");
                                    jwriter.WriteStartObject();

                                    jwriter.WritePropertyName("formFields");

                                    jwriter.WriteStartArray();
                                    jwriter.WriteStartObject();

                                    jwriter.WritePropertyName("cultureTitles");
                                    jwriter.WriteStartObject();

                                    jwriter.WritePropertyName("pt");
                                    jwriter.WriteValue("Pagamento com MB");

                                    jwriter.WritePropertyName("en");
                                    jwriter.WriteValue("MB payment");

                                    jwriter.WriteEndObject();

                                    jwriter.WritePropertyName("key");
                                    jwriter.WriteValue("pmb");

                                    jwriter.WritePropertyName("defaultValue");
                                    jwriter.WriteValue("");

                                    jwriter.WritePropertyName("fieldType");
                                    jwriter.WriteValue("orderTotalValueLabel");

                                    jwriter.WritePropertyName("minLength");
                                    jwriter.WriteValue(0);

                                    jwriter.WritePropertyName("maxLength");
                                    jwriter.WriteValue(1000);

                                    jwriter.WritePropertyName("required");
                                    jwriter.WriteValue(false);

                                    jwriter.WritePropertyName("availableValues");
                                    jwriter.WriteStartArray();
                                    jwriter.WriteEndArray();

                                    jwriter.WriteEndObject();
                                    jwriter.WriteEndArray();

                                    jwriter.WritePropertyName("cultureTitles");
                                    jwriter.WriteStartObject();

                                    jwriter.WritePropertyName("pt");
                                    jwriter.WriteValue("MB na entrega");

                                    jwriter.WritePropertyName("en");
                                    jwriter.WriteValue("MB ");

                                    jwriter.WriteEndObject();
                                    jwriter.WritePropertyName("location");
                                    jwriter.WriteValue("Payment");


                                    jwriter.WritePropertyName("thumbnail");
                                    jwriter.WriteValue("https://lh3.googleusercontent.com/ZLWFXl-ULkpWOdpAkmpfQa4h44s4lBeQ-aaHoTA3QBQLsl7HNXEi8ybJmJP0IM-tilR1g-K1GJSDmGPOgmkh");


                                    jwriter.WritePropertyName("key");
                                    jwriter.WriteValue("mb");

                                    jwriter.WriteEndObject();

                                    jwriter.WriteEndObject();

                                }

                                // Each division gets its own request, sent with the action chosen
                                // in the branch above.
                                request = requestString.Replace(API_METHOD_IDENTIFIER, action) + HttpUtility.UrlEncode(sb.ToString());
                                string info = ConnectAPI(request);

                                string responseFromServer = info.Substring(info.IndexOf("=") + 1);

                                if (!responseFromServer.Contains("SUCCESS"))
                                {
                                    JObject jsonResponse = JObject.Parse(responseFromServer);
                                    string jsonResponseDescription = (string)jsonResponse["description"];
                                    int jsonResponseErrorCode = (int)jsonResponse["errorCode"];
                                    string jsonResponseMessage = (string)jsonResponse["message"];

                                    Log.Write("Error information:\nError Code - " + jsonResponseErrorCode + "\nDescription - " + jsonResponseDescription + "\nMessage - " + jsonResponseMessage);
                                }
                            }
                            else
                            {
                                // Any other payment method is sent through ConfigurePayment,
                                // naming the method by PaymentMethodName and including the
                                // division id.
                                action = "ConfigurePayment";
                                jwriter.Formatting = Formatting.Indented;
                                jwriter.WriteStartObject();

                                jwriter.WritePropertyName(JSON_SESSION_ID);
                                jwriter.WriteValue(localApi.SessionId);

                                jwriter.WritePropertyName(JSON_ENTERPRISE_ID);
                                jwriter.WriteValue(_config.EnterpriseData.enterpriseId);

                                jwriter.WritePropertyName("action");
                                // For ConfigurePayment, an inactive method sends disable instead
                                // of delete.
                                jwriter.WriteValue((paymentMethod.Active ? "configure" : "disable"));

                                jwriter.WritePropertyName("paymentMethod");
                                jwriter.WriteValue(paymentMethod.PaymentMethodName);

                                jwriter.WritePropertyName("overrideParentPayment");
                                jwriter.WriteValue(true);

                                jwriter.WritePropertyName(JSON_DIVISON_ID);
                                jwriter.WriteValue(subItem.Value);

                                jwriter.WritePropertyName("parameters");
                                // The payment object itself is written as parameters by a
                                // JsonSerializer that uses DerivedClassContractResolver built for
                                // AirMenuPayment.
                                JsonSerializer serializer = new JsonSerializer();
                                DerivedClassContractResolver contractResolver = new DerivedClassContractResolver(typeof(AirMenuPayment));
                                serializer.ContractResolver = contractResolver;
                                serializer.Serialize(jwriter, paymentMethod);

                                jwriter.WriteEndObject();

                                request = requestString.Replace(API_METHOD_IDENTIFIER, action) + HttpUtility.UrlEncode(sb.ToString());
                                string info = ConnectAPI(request);

                                string responseFromServer = info.Substring(info.IndexOf("=") + 1);

                                if (!responseFromServer.Contains("SUCCESS"))
                                {
                                    JObject jsonResponse = JObject.Parse(responseFromServer);
                                    string jsonResponseDescription = (string)jsonResponse["description"];
                                    int jsonResponseErrorCode = (int)jsonResponse["errorCode"];
                                    string jsonResponseMessage = (string)jsonResponse["message"];

                                    Log.Write("Error information:\nError Code - " + jsonResponseErrorCode + "\nDescription - " + jsonResponseDescription + "\nMessage - " + jsonResponseMessage);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Logs in the Dralano account and asks DeleteMenuNode to remove, from the given location
        /// enterprise, the enterprise node whose plu is the restaurant's enterprise id. SaveDralano
        /// calls it before writing the restaurant again under the same plu. Errors are only logged.
        /// </summary>
        private void DeleteDralanoEnterpriseNodes(string enterpriseId, string plu)
        {
            AirMenuAPI mainEnterpriseAPI = new AirMenuAPI(DralanoConstants.User, DralanoConstants.Password, true);

            StringBuilder sb = new StringBuilder();
            JsonWriter jwriter = new JsonTextWriter(new StringWriter(sb));

            jwriter.Formatting = Formatting.Indented;

            jwriter.WriteStartObject();
            jwriter.WritePropertyName(JSON_SESSION_ID);
            jwriter.WriteValue(mainEnterpriseAPI.SessionId);

            jwriter.WritePropertyName(JSON_ENTERPRISE_ID);
            jwriter.WriteValue(enterpriseId);

            jwriter.WritePropertyName("nodesToDelete");
            jwriter.WriteStartArray();

            jwriter.WriteStartObject();
            jwriter.WritePropertyName("menuRelation");
            jwriter.WriteValue("enterprise");

            jwriter.WritePropertyName("plu");
            jwriter.WriteValue(plu);

            jwriter.WriteEndObject();

            jwriter.WriteEndArray();
            jwriter.WriteEndObject();

            string request = requestString.Replace(API_METHOD_IDENTIFIER, "DeleteMenuNode") + HttpUtility.UrlEncode(sb.ToString());

            string info = ConnectAPI(request);

            string responseFromServer = info.Substring(info.IndexOf("=") + 1);

            if (!responseFromServer.Contains("SUCCESS"))
            {
                JObject jsonResponse = JObject.Parse(responseFromServer);
                string jsonResponseDescription = (string)jsonResponse["description"];
                int jsonResponseErrorCode = (int)jsonResponse["errorCode"];
                string jsonResponseMessage = (string)jsonResponse["message"];

                Log.Write("Error information:\nError Code - " + jsonResponseErrorCode + "\nDescription - " + jsonResponseDescription + "\nMessage - " + jsonResponseMessage);
            }
        }

        /// <summary>
        /// Writes the SaveMenu body that places the restaurant under a location enterprise: a
        /// Restaurantes family holding an Escolha por Restaurante family, followed by one family
        /// per category. In Real mode the restaurant node goes under Escolha por Restaurante, when
        /// at least one category is set, and under every category. In any other mode the categories
        /// are written empty and a Test category holds the restaurant.
        /// </summary>
        private void WriteMenuDralano(JsonWriter jwrite, string mSessionId, string mEnterpriseId, AmJSONEnterprise enterpriseData,
                                       List<int> categories)
        {
            jwrite.Formatting = Formatting.Indented;

            jwrite.WriteStartObject();

            jwrite.WritePropertyName(JSON_SESSION_ID);
            jwrite.WriteValue(mSessionId);

            jwrite.WritePropertyName(JSON_ENTERPRISE_ID);
            jwrite.WriteValue(mEnterpriseId);

            jwrite.WritePropertyName("deleteAllFirst");
            jwrite.WriteValue(false);

            jwrite.WritePropertyName("menuInstance");
            jwrite.WriteStartObject();
            {
                jwrite.WritePropertyName("title");
                jwrite.WriteValue("Restaurantes");
                jwrite.WritePropertyName("menuRelation");
                jwrite.WriteValue("family");
                jwrite.WritePropertyName("plu");
                jwrite.WriteValue("Restaurantes");

                jwrite.WritePropertyName("childs");
                jwrite.WriteStartArray();
                {
                    jwrite.WriteStartObject();
                    {

                        jwrite.WritePropertyName("title");
                        jwrite.WriteValue("Escolha por Restaurante");
                        jwrite.WritePropertyName("menuRelation");
                        jwrite.WriteValue("family");
                        jwrite.WritePropertyName("plu");
                        jwrite.WriteValue("Escolha por Restaurante");

                        jwrite.WritePropertyName("childs");
                        jwrite.WriteStartArray();
                        {

                            // Write the restaurant itself when real
                            if (_config.RestaurantMode == RestaurantMode.Real && categories.Count > 0)
                            {
                                jwrite.WriteStartObject();
                                {
                                    jwrite.WritePropertyName("title");
                                    jwrite.WriteValue(enterpriseData.name);
                                    jwrite.WritePropertyName("menuRelation");
                                    jwrite.WriteValue("enterprise");
                                    jwrite.WritePropertyName("plu");
                                    // plu and referencedEnterpriseId both carry the restaurant's
                                    // enterprise id; DeleteDralanoEnterpriseNodes finds the node
                                    // again by this plu.
                                    jwrite.WriteValue(enterpriseData.enterpriseId);
                                    jwrite.WritePropertyName("referencedEnterpriseId");
                                    jwrite.WriteValue(enterpriseData.enterpriseId);
                                }
                                jwrite.WriteEndObject();
                            }
                        }
                        jwrite.WriteEndArray();
                    }
                    jwrite.WriteEndObject();

                    if (_config.RestaurantMode == RestaurantMode.Real)
                    {
                        for (int i = 0; i < categories.Count; i++)
                        {
                            BuildDralanoTree(jwrite, (DralanoCategory)categories[i], enterpriseData.enterpriseId, enterpriseData.name);
                        }
                    }
                    else
                    {
                        for (int i = 0; i < categories.Count; i++)
                        {
                            BuildDralanoTree(jwrite, (DralanoCategory)categories[i], enterpriseData.enterpriseId, enterpriseData.name, false);
                        }
                        BuildDralanoTree(jwrite, DralanoCategory.Test, enterpriseData.enterpriseId, enterpriseData.name);
                    }
                }
                jwrite.WriteEndArray();
            }
            jwrite.WriteEndObject();
        }

        /// <summary>
        /// Writes one category family whose title and plu are both the category display name. With
        /// addEnterprise, it holds one enterprise node for the restaurant, with cultureTitles
        /// giving the restaurant name under every loaded language code in lower case. Without it,
        /// the childs array is empty.
        /// </summary>
        private void BuildDralanoTree(JsonWriter jwrite, DralanoCategory category, string enterpriseId, string enterpriseName, bool addEnterprise = true)
        {
            jwrite.WriteStartObject();
            jwrite.WritePropertyName("title");
            jwrite.WriteValue(category.GetEnumDisplayName());
            jwrite.WritePropertyName("menuRelation");
            jwrite.WriteValue("family");
            jwrite.WritePropertyName("plu");
            jwrite.WriteValue(category.GetEnumDisplayName());

            jwrite.WritePropertyName("childs");
            jwrite.WriteStartArray();
            if (addEnterprise)
            {
                jwrite.WriteStartObject();
                {
                    jwrite.WritePropertyName("title");
                    jwrite.WriteValue(enterpriseName);
                    jwrite.WritePropertyName("menuRelation");
                    jwrite.WriteValue("enterprise");
                    jwrite.WritePropertyName("plu");
                    jwrite.WriteValue(enterpriseId);

                    jwrite.WritePropertyName("referencedEnterpriseId");
                    jwrite.WriteValue(enterpriseId);

                    if (_languages.Count > 0)
                    {
                        jwrite.WritePropertyName("cultureTitles");
                        jwrite.WriteStartObject();
                        foreach (string lang in _languages)
                        {
                            jwrite.WritePropertyName(lang.ToLower());
                            jwrite.WriteValue(enterpriseName);
                        }
                        jwrite.WriteEndObject();
                    }

                }
                jwrite.WriteEndObject();
            }
            jwrite.WriteEndArray();

            jwrite.WriteEndObject();
        }

        /// <summary>
        /// Registers the restaurant in each matching location enterprise of the Dralano account.
        /// For each location it first deletes the old restaurant node, then writes a new node tree
        /// when the location's type is in the business model and uploads the restaurant image under
        /// the restaurant's enterprise id. It throws a translated message when no locations are
        /// found; otherwise it returns true, even if some requests failed.
        /// </summary>
        public bool SaveDralano(AirMenuConfig config)
        {
            _config = config;

            // Fetch lang info
            ItemDescriptionProvider provider = new ItemDescriptionProvider(Db.CurrentDatabase.Clone());
            // _languages must be loaded before WriteMenuDralano, because BuildDralanoTree reads
            // it.
            _languages = provider.GetAllLanguages();

            AirMenuAPI mainEnterpriseAPI = new AirMenuAPI(DralanoConstants.User, DralanoConstants.Password, true);
            List<KeyValuePair<string, string>> locations = GetDralanoLocationDivisionEnterprises(config.EnterpriseData);

            if (locations != null && locations.Count > 0)
            {
                foreach (KeyValuePair<string, string> item in locations)
                {
                    // The Dralano instance's EnterpriseId is switched to each location in turn,
                    // and the JSON body and the image upload read it.
                    mainEnterpriseAPI.EnterpriseId = item.Key;

                    // The delete runs for every location with an id, including those the condition
                    // below skips, so a location no longer in the business model loses the
                    // restaurant node.
                    if (!string.IsNullOrEmpty(mainEnterpriseAPI.EnterpriseId))
                    {
                        DeleteDralanoEnterpriseNodes(mainEnterpriseAPI.EnterpriseId, config.EnterpriseData.enterpriseId);
                    }

                    // Reservation locations are recognised by the substring Reservas rather than
                    // by an enum name, and they also require AllowTableReservation.
                    if ((item.Value.Contains(DralanoEnterpriseType.TakeAway.ToString()) && config.DralanoBusinessModel.Contains(DralanoEnterpriseType.TakeAway.ToString()))
                        || (item.Value.Contains(DralanoEnterpriseType.Delivery.ToString()) && config.DralanoBusinessModel.Contains(DralanoEnterpriseType.Delivery.ToString()))
                        || (item.Value.Contains("Reservas") && _config.AllowTableReservation))
                    {

                        StringBuilder sb = new StringBuilder();
                        JsonWriter jwriter = new JsonTextWriter(new StringWriter(sb));

                        WriteMenuDralano(jwriter, mainEnterpriseAPI.SessionId, mainEnterpriseAPI.EnterpriseId, config.EnterpriseData, config.DralanoCategories);

                        // SaveMenu posts over this instance's connection, while the session and
                        // enterprise inside the body belong to the Dralano account.
                        SaveMenu(sb);

                        if (!string.IsNullOrEmpty(config.EnterpriseImageBase64))
                        {
                            // The image is sent as a png data URI whatever the format of the
                            // stored data.
                            UploadImage(mainEnterpriseAPI.SessionId, mainEnterpriseAPI.EnterpriseId, config.EnterpriseData.enterpriseId, $"data:image/png;base64,{config.EnterpriseImageBase64}");
                        }
                    }
                }
            }
            else
            {
                throw new Exception(Language.Translate(44132));
            }

            return true;
        }

        #endregion MY SETTINGS

        #region AIRMENU MENU SAVE

        // Writes main menu Header
        private void WriteMenuHeader(DbUniversal dbContext, JsonWriter jwrite, string mSessionId, string mEnterpriseId, bool isDralano)
        {
            // Writes the root SaveMenu object: session, enterprise, deleteAllFirst, and a
            // menuInstance family titled Menu or Dralano. In the Dralano case the menu instance
            // also gets an empty nodeMessages list and a scheduleList, and WriteDralanoMenuHeaders
            // writes the channel menus; otherwise each top-level family is written directly.
            jwrite.Formatting = Formatting.Indented;

            jwrite.WriteStartObject();

            jwrite.WritePropertyName(JSON_SESSION_ID);
            jwrite.WriteValue(mSessionId);

            jwrite.WritePropertyName(JSON_ENTERPRISE_ID);
            jwrite.WriteValue(mEnterpriseId);

            jwrite.WritePropertyName("deleteAllFirst");
            // Only the marketplace export asks the server to clear the menu first.
            // WriteMenuDralano sends false.
            jwrite.WriteValue(isDralano);

            jwrite.WritePropertyName("menuInstance");
            jwrite.WriteStartObject();
            {
                jwrite.WritePropertyName("title");
                jwrite.WriteValue(isDralano ? "Dralano" : "Menu");

                jwrite.WritePropertyName("plu");
                jwrite.WriteValue(isDralano ? "Dralano" : "Menu");

                jwrite.WritePropertyName("menuRelation");
                jwrite.WriteValue("family");

                if (isDralano)
                {
                    jwrite.WritePropertyName("nodeMessages");
                    jwrite.WriteStartArray();
                    jwrite.WriteEndArray();

                    jwrite.WritePropertyName("scheduleList");
                    jwrite.WriteStartArray();
                    // The Dralano account is logged in here, and
                    // GetDralanoLocationDivisionEnterprises logs it in once more internally.
                    AirMenuAPI mainEnterpriseAPI = new AirMenuAPI(DralanoConstants.User, DralanoConstants.Password, true);
                    List<KeyValuePair<string, string>> locations = GetDralanoLocationDivisionEnterprises(_config.EnterpriseData);
                    if (locations != null && locations.Count > 0)
                    {
                        foreach (KeyValuePair<string, string> item in locations)
                        {
                            string locationType;
                            // The first match in this order sets the type, so a name containing
                            // both TakeAway and Delivery counts as TakeAway. Names that match none
                            // of the four are left out of the schedule list.
                            if (item.Value.Contains(DralanoEnterpriseType.TakeAway.ToString()))
                            {
                                locationType = DralanoEnterpriseType.TakeAway.ToString();
                            }
                            else if (item.Value.Contains(DralanoEnterpriseType.Delivery.ToString()))
                            {
                                locationType = DralanoEnterpriseType.Delivery.ToString();
                            }
                            else if (item.Value.Contains(DralanoEnterpriseType.DigitalMenu.ToString()))
                            {
                                locationType = DralanoEnterpriseType.DigitalMenu.ToString();
                            }
                            else if (item.Value.Contains("Reservas"))
                            {
                                locationType = DralanoEnterpriseType.Reservation.ToString();
                            }
                            else
                            {
                                continue;
                            }

                            List<KeyValuePair<string, string>> subs = mainEnterpriseAPI.GetEnterpriseDivisionIds(mainEnterpriseAPI.SessionId, item.Key);
                            if (subs != null)
                            {
                                foreach (KeyValuePair<string, string> subItem in subs)
                                {
                                    // One schedule entry per division: title is the channel name
                                    // and division is the division id, taken from the pair's
                                    // Value.
                                    jwrite.WriteStartObject();
                                    jwrite.WritePropertyName("title");
                                    jwrite.WriteValue(locationType);
                                    jwrite.WritePropertyName("division");
                                    jwrite.WriteValue(subItem.Value);
                                    jwrite.WriteEndObject();
                                }
                            }
                        }
                    }

                    // Digital menu divisions come from the restaurant's own enterprise,
                    // _config.EnterpriseId, and are requested with a session of the restaurant's
                    // account.
                    if (_config.AllowDigitalMenu)
                    {
                        AirMenuAPI localApi = new AirMenuAPI(this._config.LoginData.username, this._config.LoginData.password, true);
                        var subs = mainEnterpriseAPI.GetEnterpriseDivisionIds(localApi.SessionId, _config.EnterpriseId);
                        foreach (KeyValuePair<string, string> subItem in subs)
                        {
                            jwrite.WriteStartObject();
                            jwrite.WritePropertyName("title");
                            jwrite.WriteValue(DralanoEnterpriseType.DigitalMenu.ToString());
                            jwrite.WritePropertyName("division");
                            jwrite.WriteValue(subItem.Value);
                            jwrite.WriteEndObject();
                        }
                    }

                    // Each booking interval becomes a schedule entry with the day, start and
                    // duration stored in the configuration.
                    for (int i = 0; i < _config.Schedule.BookingIntervals.Count; i++)
                    {
                        AirMenuBookingInterval interval = _config.Schedule.BookingIntervals[i];
                        jwrite.WriteStartObject();
                        jwrite.WritePropertyName("title");
                        // Intervals are named interval0, interval1 and so on. WriteDralanoMenu
                        // refers to them by the same names and index order.
                        jwrite.WriteValue($"interval{i}");
                        jwrite.WritePropertyName("day");
                        jwrite.WriteValue((object)interval.Day);
                        jwrite.WritePropertyName("start");
                        jwrite.WriteValue(interval.Start);
                        jwrite.WritePropertyName("duration");
                        jwrite.WriteValue(interval.Duration);
                        jwrite.WriteEndObject();
                    }

                    jwrite.WriteEndArray();
                }

                jwrite.WritePropertyName("childs");
                jwrite.WriteStartArray();
                {
                    if (isDralano)
                    {
                        WriteDralanoMenuHeaders(dbContext, jwrite);
                    }
                    else
                    {
                        foreach (var family in Families)
                        {
                            WriteFamily(dbContext, jwrite, family, isDralano, false, false);
                        }
                    }
                }
                jwrite.WriteEndArray();
            }
            jwrite.WriteEndObject();
            jwrite.WriteEndObject();
        }

        /// <summary>
        /// Writes the channel menus in this order: Delivery with the delivery fee node, TakeAway,
        /// DigitalMenu when it is allowed, and the reservation family when table reservation is
        /// allowed. With SendFavoritesAsDayMenu on, the favorites are chosen first for the online
        /// channels and chosen again for the digital menu before DigitalMenu and the reservation
        /// consultation; with it off the list stays empty.
        /// </summary>
        private void WriteDralanoMenuHeaders(DbUniversal dbContext, JsonWriter jwrite)
        {
            List<ItemBE> favorites = new List<ItemBE>();
            if (_config.SendFavoritesAsDayMenu)
            {
                // A favorite counts for the online channels when its AvailableOnline flag is 1, or
                // when the flag is 0 and its family is active and online.
                var availableFamilies = new HashSet<int>(GlobalVars.GlobalListItemGroups.Where(x => !x.Inactive && x.AvailableOnline).Select(x => x.Id));
                favorites = GlobalVars.GlobalListItemBE.Where(x => x.IsFavorite && (x.AvailableOnline == 1 || (x.AvailableOnline == 0 && availableFamilies.Contains(x.GroupId)))).ToList();
            }
            WriteDralanoMenu(dbContext, jwrite, DralanoEnterpriseType.Delivery.ToString(), true, false, favorites);
            WriteDralanoMenu(dbContext, jwrite, DralanoEnterpriseType.TakeAway.ToString(), false, false, favorites);
            if (_config.SendFavoritesAsDayMenu)
            {
                favorites = new List<ItemBE>();
                var availableFamilies = new HashSet<int>(GlobalVars.GlobalListItemGroups.Where(x => !x.Inactive && x.OnDigitalMenu).Select(x => x.Id));
                favorites = GlobalVars.GlobalListItemBE.Where(x => x.IsFavorite && (x.OnDigitalMenu == 1 || (x.OnDigitalMenu == 0 && availableFamilies.Contains(x.GroupId)))).ToList();
            }
            if (_config.AllowDigitalMenu)
            {
                WriteDralanoMenu(dbContext, jwrite, DralanoEnterpriseType.DigitalMenu.ToString(), false, true, favorites);
            }
            if (_config.AllowTableReservation)
            {
                jwrite.WriteStartObject();
                jwrite.WritePropertyName("title");
                jwrite.WriteValue(DralanoConstants.RESERVATION);
                jwrite.WritePropertyName("menuRelation");
                jwrite.WriteValue("family");
                jwrite.WritePropertyName("allowReadOnly");
                jwrite.WriteValue("false");
                jwrite.WritePropertyName("cssClass");
                jwrite.WriteValue("ReservationMenu");
                jwrite.WritePropertyName("nodeMessages");
                jwrite.WriteStartArray();
                jwrite.WriteStartObject();
                jwrite.WritePropertyName("messageType");
                jwrite.WriteValue("keyboard");
                jwrite.WritePropertyName("value");
                jwrite.WriteValue("API");
                jwrite.WritePropertyName("parameters");
                jwrite.WriteValue("{\"script\":\"1386848763465#1406146232816\",\"multipleExportation\":false,\"holdOrder\":false}");
                jwrite.WritePropertyName("executionTime");
                jwrite.WriteValue("whenBooking");
                jwrite.WriteEndObject();
                jwrite.WriteEndArray();
                jwrite.WritePropertyName("scheduleNames");
                jwrite.WriteStartArray();
                jwrite.WriteValue(DralanoConstants.RESERVATION);
                jwrite.WriteEndArray();
                jwrite.WritePropertyName("childs");
                jwrite.WriteStartArray();
                jwrite.WriteStartObject();
                jwrite.WritePropertyName("title");
                jwrite.WriteValue(DralanoConstants.TABLE_RESERVATION);
                jwrite.WritePropertyName("menuRelation");
                jwrite.WriteValue("family");
                jwrite.WritePropertyName("cssClass");
                jwrite.WriteValue("Reservation");
                // OnlyAllowBooking is set on the object Clone returns, not on _config.Schedule,
                // which the other channel menus keep using.
                var bookingSchedule = _config.Schedule.Clone();
                bookingSchedule.OnlyAllowBooking = true;
                WriteSchedule(jwrite, bookingSchedule);
                jwrite.WritePropertyName("childs");
                jwrite.WriteStartArray();
                jwrite.WriteStartObject();
                jwrite.WritePropertyName("title");
                jwrite.WriteValue(DralanoConstants.RESERVATION);
                jwrite.WritePropertyName("plu");
                jwrite.WriteValue("9020");
                jwrite.WritePropertyName("menuRelation");
                jwrite.WriteValue("item");
                jwrite.WritePropertyName("oneClick");
                jwrite.WriteValue(true);
                jwrite.WritePropertyName("cssClass");
                jwrite.WriteValue("Reservation");
                jwrite.WriteEndObject();
                jwrite.WriteEndArray();
                jwrite.WriteEndObject();
                jwrite.WriteStartObject();
                jwrite.WritePropertyName("title");
                jwrite.WriteValue(DralanoConstants.CONSULTATION);
                jwrite.WritePropertyName("menuRelation");
                jwrite.WriteValue("family");
                jwrite.WritePropertyName("cssClass");
                jwrite.WriteValue("ReadOnly");
                jwrite.WritePropertyName("childs");
                jwrite.WriteStartArray();
                // The consultation family repeats the favorites and the full family tree under the
                // ReadOnly css class. At this point favorites holds the digital-menu selection
                // when SendFavoritesAsDayMenu is on.
                WriteFavorites(dbContext, jwrite, favorites);
                foreach (var family in Families)
                {
                    WriteFamily(dbContext, jwrite, family, true, false, true);
                }
                jwrite.WriteEndArray();
                jwrite.WriteEndObject();
                // WriteEnd closes the innermost open container, here the Reservation node's childs
                // array, before the Reservation object itself is ended.
                jwrite.WriteEnd();
                jwrite.WriteEndObject();
            }
        }

        /// <summary>
        /// Writes one channel: a family titled with the channel name and bound to the schedule of
        /// the same name, holding a single _schedule family. That inner family carries two keyboard
        /// API node messages, one when ordering and one when waking up. It also carries the booking
        /// intervals as schedule names, or a css class for the digital menu, followed by the
        /// delivery fee, the favorites and all families.
        /// </summary>
        private void WriteDralanoMenu(DbUniversal dbContext, JsonWriter jwrite, string enterpriseType, bool sendDeliveryTax, bool isDigitalMenu, List<ItemBE> favorites)
        {
            jwrite.WriteStartObject();
            jwrite.WritePropertyName("title");
            jwrite.WriteValue(enterpriseType);
            jwrite.WritePropertyName("menuRelation");
            jwrite.WriteValue("family");
            jwrite.WritePropertyName("allowReadOnly");
            // allowReadOnly is written as the string "false" here and "true" on the inner family,
            // not as JSON booleans.
            jwrite.WriteValue("false");

            // The digital menu gets no booking schedule of its own.
            if (!isDigitalMenu)
            {
                WriteSchedule(jwrite, _config.Schedule);
            }

            jwrite.WritePropertyName("scheduleNames");
            jwrite.WriteStartArray();
            jwrite.WriteValue(enterpriseType);
            jwrite.WriteEndArray();
            jwrite.WritePropertyName("childs");
            jwrite.WriteStartArray();
            {
                jwrite.WriteStartObject();

                jwrite.WritePropertyName("title");
                // The "_schedule" suffix yields names listed in DralanoConstants.ReservedTitles.
                jwrite.WriteValue(enterpriseType + "_schedule");
                jwrite.WritePropertyName("menuRelation");
                jwrite.WriteValue("family");
                jwrite.WritePropertyName("allowReadOnly");
                jwrite.WriteValue("true");

                jwrite.WritePropertyName("nodeMessages");
                jwrite.WriteStartArray();
                jwrite.WriteStartObject();
                jwrite.WritePropertyName("messageType");
                jwrite.WriteValue("keyboard");
                jwrite.WritePropertyName("value");
                jwrite.WriteValue("API");
                jwrite.WritePropertyName("parameters");
                jwrite.WriteValue("{\"script\":\"1386848763465#1406146232816\",\"multipleExportation\":false,\"holdOrder\":false}");
                jwrite.WritePropertyName("executionTime");
                jwrite.WriteValue("whenOrdering");
                jwrite.WriteEndObject();

                jwrite.WriteStartObject();
                jwrite.WritePropertyName("messageType");
                jwrite.WriteValue("keyboard");
                jwrite.WritePropertyName("value");
                jwrite.WriteValue("API");
                jwrite.WritePropertyName("parameters");
                jwrite.WriteValue("{\"script\":\"1386848763465#1406146232816\",\"multipleExportation\":false,\"holdOrder\":false}");
                jwrite.WritePropertyName("executionTime");
                jwrite.WriteValue("whenWakingUp");
                jwrite.WriteEndObject();
                jwrite.WriteEndArray();
                if (isDigitalMenu)
                {
                    jwrite.WritePropertyName("cssClass");
                    // NO_CLASS when customers may order from the digital menu, ReadOnly otherwise.
                    if (_config.AllowCustomerOrderOnDigitalMenu)
                    {
                        jwrite.WriteValue("NO_CLASS");
                    }
                    else
                    {
                        jwrite.WriteValue("ReadOnly");
                    }
                }
                if (!isDigitalMenu)
                {
                    jwrite.WritePropertyName("scheduleNames");
                    jwrite.WriteStartArray();
                    for (int i = 0; i < _config.Schedule.BookingIntervals.Count; i++)
                    {
                        jwrite.WriteValue($"interval{i}");
                    }
                    jwrite.WriteEndArray();
                }
                jwrite.WritePropertyName("childs");
                jwrite.WriteStartArray();
                {
                    if (sendDeliveryTax)
                    {
                        WriteDeliveryTax(jwrite);
                    }
                    WriteFavorites(dbContext, jwrite, favorites);
                    foreach (var family in Families)
                    {
                        WriteFamily(dbContext, jwrite, family, true, false, false);
                    }
                }
                jwrite.WriteEndArray();
                jwrite.WriteEndObject();
            }
            jwrite.WriteEndArray();
            jwrite.WriteEndObject();
        }

        /// <summary>
        /// Writes a booking property into the caller's open object, holding the schedule serialized
        /// with default JsonSerializer settings.
        /// </summary>
        private static void WriteSchedule(JsonWriter writer, AirMenuBooking schedule)
        {
            writer.WritePropertyName("booking");
            JsonSerializer serializer = new JsonSerializer();
            serializer.Serialize(writer, schedule);
        }

        // Write Family
        private void WriteFamily(DbUniversal dbContext, JsonWriter jwrite, AmJSONFamily f, bool isDralano, bool readOnly, bool useBasePrice)
        {
            // Writes a family node, then its subfamilies depth first, then its items. The family
            // plu is F_{id}, matching the family image upload. Each item written adds one to the
            // progress count, so a tree written in four channel menus counts every item four
            // times.
            jwrite.WriteStartObject();
            {
                jwrite.WritePropertyName("title");
                jwrite.WriteValue(f.title);
                jwrite.WritePropertyName("plu");
                jwrite.WriteValue(GetAirMenuFamilyPLU(f.id));
                jwrite.WritePropertyName("menuRelation");
                jwrite.WriteValue("family");
                // opened is the string false for top-level families (parentid 0) and true for
                // subfamilies.
                jwrite.WritePropertyName("opened");
                if (f.parentid == 0)
                {
                    jwrite.WriteValue("false");
                }
                else
                {
                    jwrite.WriteValue("true");
                }
                // Dralano families list the schedules they belong to: Delivery and TakeAway when
                // the family is visible on the online platform, DigitalMenu and Reservation when
                // the digital menu is allowed and the family is visible there.
                if (isDralano)
                {
                    jwrite.WritePropertyName("scheduleNames");
                    jwrite.WriteStartArray();
                    if (f.Family.IsVisibleOnCurrentTerminal(ItemGroupVisibilityType.ONLINE_PLATFORM))
                    {
                        jwrite.WriteValue("Delivery");
                        jwrite.WriteValue("TakeAway");
                    }
                    if (_config.AllowDigitalMenu && f.Family.IsVisibleOnCurrentTerminal(ItemGroupVisibilityType.DIGITAL_MENU))
                    {
                        jwrite.WriteValue("DigitalMenu");
                        jwrite.WriteValue("Reservation");
                    }
                    jwrite.WriteEndArray();
                }
                // ADD TRANSLATIONS HERE
                if (_familyDescriptions.ContainsKey(f.id.ToString()))
                {
                    jwrite.WritePropertyName("cultureTitles");
                    jwrite.WriteStartObject();
                    // When there is no translation for IniFile.Lang, or it has an empty title, the
                    // family's own title is written under that language first. Every translation
                    // with a title is then added under its lowercased ISO code. With Lang pt and
                    // only an en translation, the output is pt = family title and en = translated
                    // title.
                    ItemDescription itemDescription = _familyDescriptions[f.id.ToString()].FirstOrDefault(x => x.IsoCode.Equals(IniFile.Lang, System.StringComparison.InvariantCultureIgnoreCase));
                    if (itemDescription == null || string.IsNullOrEmpty(itemDescription.Title))
                    {
                        jwrite.WritePropertyName(IniFile.Lang.ToLower());
                        jwrite.WriteValue(f.title);
                    }
                    foreach (var desc in _familyDescriptions[f.id.ToString()])
                    {
                        if (!string.IsNullOrEmpty(desc.Title))
                        {
                            jwrite.WritePropertyName(desc.IsoCode.ToLower());
                            jwrite.WriteValue(desc.Title);
                        }
                    }
                    jwrite.WriteEndObject();
                }

                jwrite.WritePropertyName("childs");
                jwrite.WriteStartArray();
                {
                    // Subfamilies are found by scanning SubFamilies for a parentid equal to this
                    // family's id, so the nesting depth follows the data.
                    foreach (var subF in SubFamilies)
                    {
                        if (subF.parentid == f.id)
                        {
                            WriteFamily(dbContext, jwrite, subF, isDralano, readOnly, useBasePrice);
                        }
                    }

                    // Only items whose family equals this id are written here, and each written
                    // item advances the progress count.
                    foreach (var item in Items)
                    {
                        if (item.family == f.id)
                        {
                            WriteItem(dbContext, jwrite, item, isDralano, true);
                            _exportItemProgress++;
                            UpdateExport(_exportItemProgress);

                        }
                    }

                }
                jwrite.WriteEndArray();
            }
            jwrite.WriteEndObject();
        }

        // Write item with information
        private void WriteItem(DbUniversal dbContext, JsonWriter jwrite, AmJSONItem i, bool isDralano, bool scheduledPrices)
        {
            // Writes one product node. Common fields come first; Dralano adds referencePrice,
            // per-channel schedulePrices and scheduleNames. Menu items then get their composition
            // lines as childs, and other items their direct complements. scheduledPrices is false
            // for items nested in menus or family lists, so those carry no schedulePrices object.
            jwrite.WriteStartObject();
            {
                jwrite.WritePropertyName("plu");
                jwrite.WriteValue(i.Item.KeyId);

                // A complexItem node accepts between 1 and 99 choices, priced with fixedAndSum.
                if (i.menuRelation.Equals("complexItem"))
                {
                    jwrite.WritePropertyName("min");
                    jwrite.WriteValue(1);
                    jwrite.WritePropertyName("max");
                    jwrite.WriteValue(99);
                    jwrite.WritePropertyName("priceCalculation");
                    jwrite.WriteValue("fixedAndSum");
                }
                jwrite.WritePropertyName("tax");
                jwrite.WriteValue(i.tax);
                jwrite.WritePropertyName("title");
                jwrite.WriteValue(i.title);
                // A description equal to the title is sent as empty text; a null or different
                // description is sent unchanged.
                if (!string.IsNullOrEmpty(i.description) && i.description.Equals(i.title))
                {
                    jwrite.WritePropertyName("description");
                    jwrite.WriteValue(string.Empty);
                }
                else
                {
                    jwrite.WritePropertyName("description");
                    jwrite.WriteValue(i.description);
                }
                jwrite.WritePropertyName("price");
                jwrite.WriteValue(i.price);

                // auxPrice is sent only when it is above zero. Composition entries set it to the
                // item's own retail price.
                if (i.auxPrice > 0.0m)
                {
                    jwrite.WritePropertyName("auxPrice");
                    jwrite.WriteValue(i.auxPrice);
                }

                jwrite.WritePropertyName("menuRelation");
                jwrite.WriteValue(i.menuRelation);

                if (isDralano)
                {
                    jwrite.WritePropertyName("referencePrice");
                    jwrite.WriteValue(i.referencePrice);
                }
                // ADD TRANSLATIONS HERE
                if (_itemDescriptions.ContainsKey(i.plu))
                {
                    jwrite.WritePropertyName("cultureTitles");
                    jwrite.WriteStartObject();
                    // The same fallback as in WriteFamily, applied separately to titles and to
                    // descriptions: the item's own title or description is written under
                    // IniFile.Lang when that language's translation is missing or has that text
                    // empty.
                    ItemDescription itemDescription = _itemDescriptions[i.plu].FirstOrDefault(x => x.IsoCode.Equals(IniFile.Lang, System.StringComparison.InvariantCultureIgnoreCase));
                    if (itemDescription == null || string.IsNullOrEmpty(itemDescription.Title))
                    {
                        jwrite.WritePropertyName(IniFile.Lang.ToLower());
                        jwrite.WriteValue(i.title);
                    }
                    foreach (var desc in _itemDescriptions[i.plu])
                    {
                        if (!string.IsNullOrEmpty(desc.Title))
                        {
                            jwrite.WritePropertyName(desc.IsoCode.ToLower());
                            jwrite.WriteValue(desc.Title);
                        }
                    }
                    jwrite.WriteEndObject();
                    jwrite.WritePropertyName("cultureDescriptions");
                    jwrite.WriteStartObject();

                    if (itemDescription == null || string.IsNullOrEmpty(itemDescription.Description))
                    {
                        jwrite.WritePropertyName(IniFile.Lang.ToLower());
                        jwrite.WriteValue(i.description);
                    }
                    foreach (var desc in _itemDescriptions[i.plu])
                    {
                        if (!string.IsNullOrEmpty(desc.Description))
                        {
                            jwrite.WritePropertyName(desc.IsoCode.ToLower());
                            jwrite.WriteValue(desc.Description);
                        }
                    }
                    jwrite.WriteEndObject();
                }

                if (isDralano)
                {
                    if (scheduledPrices)
                    {
                        jwrite.WritePropertyName("schedulePrices");
                        jwrite.WriteStartObject();

                        // Delivery and TakeAway prices come from PriceLine, and DigitalMenu and
                        // Reservation prices from MenuPriceLine. A channel applies when the item
                        // flag is 1, or when it is 0 and the family flag is set, so
                        // i.Item.ItemGroup must not be null.
                        if (i.Item.AvailableOnline == 1 || (i.Item.AvailableOnline == 0 && i.Item.ItemGroup.AvailableOnline))
                        {
                            jwrite.WritePropertyName(DralanoEnterpriseType.Delivery.ToString());
                            jwrite.WriteValue(i.Item.RetailPrice(_config.PriceLine));
                            jwrite.WritePropertyName(DralanoEnterpriseType.TakeAway.ToString());
                            jwrite.WriteValue(i.Item.RetailPrice(_config.PriceLine));
                        }

                        if (_config.AllowDigitalMenu)
                        {
                            if (i.Item.OnDigitalMenu == 1 || (i.Item.OnDigitalMenu == 0 && i.Item.ItemGroup.OnDigitalMenu))
                            {
                                jwrite.WritePropertyName(DralanoEnterpriseType.DigitalMenu.ToString());
                                jwrite.WriteValue(i.Item.RetailPrice(_config.MenuPriceLine));
                                jwrite.WritePropertyName(DralanoEnterpriseType.Reservation.ToString());
                                jwrite.WriteValue(i.Item.RetailPrice(_config.MenuPriceLine));
                            }
                        }
                        jwrite.WriteEndObject();
                    }
                    jwrite.WritePropertyName("scheduleNames");
                    jwrite.WriteStartArray();
                    if (i.Item.AvailableOnline == 1 || (i.Item.AvailableOnline == 0 && i.Item.ItemGroup.AvailableOnline))
                    {
                        jwrite.WriteValue("Delivery");
                        jwrite.WriteValue("TakeAway");
                    }

                    if (_config.AllowDigitalMenu)
                    {
                        if (i.Item.OnDigitalMenu == 1 || (i.Item.OnDigitalMenu == 0 && i.Item.ItemGroup.OnDigitalMenu))
                        {
                            jwrite.WriteValue("DigitalMenu");
                            jwrite.WriteValue("Reservation");
                        }
                    }
                    jwrite.WriteEndArray();
                }

                if (i.menuRelation.Equals("complexItem"))
                {
                    if (i.Item.ItemType == (int)ItemType.Menu)
                    {
                        MenuCompositionProvider provider = new MenuCompositionProvider(dbContext);
                        // Composition lines are ordered and grouped by LineLevel, and each group
                        // becomes one complexItem choice whose settings come from its first line.
                        // Its plu joins the menu plu and the header with an underscore, for
                        // example M10_Drinks. min is 1 unless ItemRequired is false; max is
                        // LineItems, or 1 when LineItems is 0.
                        List<MenuCompositionBE> resItems = provider.GetAll(i.plu).OrderBy(x => x.LineLevel).ToList();
                        try
                        {
                            if (resItems != null && resItems.Count > 0)
                            {
                                var list = resItems.GroupBy(x => x.LineLevel);

                                jwrite.WritePropertyName("childs");
                                jwrite.WriteStartArray();
                                {
                                    foreach (var res in list)
                                    {
                                        MenuCompositionBE first = res.First();
                                        jwrite.WriteStartObject();
                                        {
                                            jwrite.WritePropertyName("title");
                                            // A blank header is shown as Desconhecido, while the
                                            // plu below still uses the blank header.
                                            jwrite.WriteValue(string.IsNullOrWhiteSpace(first.LineHeader) ? "Desconhecido" : first.LineHeader);
                                            jwrite.WritePropertyName("description");
                                            jwrite.WriteValue(string.IsNullOrWhiteSpace(first.LineHeader) ? "Desconhecido" : first.LineHeader);
                                            jwrite.WritePropertyName("menuRelation");
                                            jwrite.WriteValue("complexItem");
                                            jwrite.WritePropertyName("plu");
                                            jwrite.WriteValue(i.plu + "_" + first.LineHeader);
                                            jwrite.WritePropertyName("min");
                                            jwrite.WriteValue(first.ItemRequired != false ? 1 : 0);
                                            jwrite.WritePropertyName("max");
                                            jwrite.WriteValue(first.LineItems == 0 ? 1 : first.LineItems);
                                            jwrite.WritePropertyName("priceCalculation");
                                            jwrite.WriteValue("sum");

                                            jwrite.WritePropertyName("childs");
                                            jwrite.WriteStartArray();
                                            {
                                                foreach (var c in res)
                                                {
                                                    // Lines marked IsFamiN stand for a whole family and
                                                    // are expanded by WriteMenuFamilyItems. Other lines
                                                    // are single items, written only when they exist in
                                                    // GlobalDictionaryItems.
                                                    if (c.IsFamiN)
                                                    {
                                                        WriteMenuFamilyItems(dbContext, jwrite, c, isDralano);
                                                    }
                                                    else
                                                    {
                                                        if (GlobalVars.GlobalDictionaryItems.ContainsKey(c.ItemId))
                                                        {
                                                            ItemBE itemBE = GlobalVars.GlobalDictionaryItems[c.ItemId];
                                                            // The composition price becomes price and the item's
                                                            // own retail price becomes auxPrice. Because the
                                                            // relation is item, the nested WriteItem writes no
                                                            // composition of its own.
                                                            var item = new AmJSONItem(c.ItemId, 0, c.ItemId, c.ItemDescription, c.ItemPrice, "item", 0, itemBE)
                                                            {
                                                                description = c.ItemDescription,
                                                                plu = c.ItemId,
                                                                price = c.ItemPrice,
                                                                title = c.ItemDescription,
                                                                menuRelation = "item",
                                                                tax = new TaxCodeProvider(dbContext).GetPrimaryTaxValue(itemBE.Tax1, GlobalVars.GlobalXConfigBE.RegionId),
                                                                auxPrice = itemBE.RetailPrice(_config.PriceLine)
                                                            };
                                                            // Recursive write item
                                                            WriteItem(dbContext, jwrite, item, isDralano, false);
                                                        }
                                                    }
                                                }
                                            }
                                            jwrite.WriteEndArray();
                                        }
                                        jwrite.WriteEndObject();
                                    }
                                }
                                jwrite.WriteEndArray();
                            }
                        }
                        catch (Exception excpt)
                        {
                            // An error while writing the composition is logged, and the rest of
                            // the item is still written.
                            Log.Write(excpt);
                        }
                    }
                    else if (i.Item.ItemType == (int)ItemType.Pizza)
                    {
                        PizzaConfigProvider provider = new PizzaConfigProvider(dbContext);
                        provider.DbSelect(i.plu, false);
                    }
                }
                // DIRECT COMPLEMENTS
                var itemscomple = GlobalVars.GlobalListItemBE.Join(itemcomplementList,
                                         item => item.KeyId,
                                       c => c.ComplementKeyId,
                                (item, c) => new { item, c })
                            .Where(a => a.c.ComplementType == ComplementType.Direct && a.c.ItemKeyId.Equals(i.plu))
                            .Select(a => a.item).Distinct();

                // ToList runs the join: it finds the global items whose KeyId is the
                // ComplementKeyId of a Direct link from this plu, without duplicates. The join
                // needs itemcomplementList from StartExport.
                List<ItemBE> items = itemscomple.ToList();
                // complexItem nodes are skipped here, because a Menu item may already have written
                // childs above, and a second childs key would repeat the property.
                if (items != null && items.Count > 0 && !i.menuRelation.Equals("complexItem"))
                {
                    // Write item complements
                    jwrite.WritePropertyName("childs");
                    jwrite.WriteStartArray();
                    // A single complement group. Its plu reuses the item's own KeyId, its min is
                    // the string "0" and its max is the number of complements, and it lists each
                    // complement priced from PriceLine.
                    jwrite.WriteStartObject();
                    jwrite.WritePropertyName("plu");
                    jwrite.WriteValue(i.Item.KeyId);
                    jwrite.WritePropertyName("title");
                    jwrite.WriteValue("Complementos");
                    jwrite.WritePropertyName("description");
                    jwrite.WriteValue("Complementos");
                    jwrite.WritePropertyName("menuRelation");
                    jwrite.WriteValue("complement");
                    jwrite.WritePropertyName("min");
                    jwrite.WriteValue("0");
                    jwrite.WritePropertyName("max");
                    jwrite.WriteValue(items.Count);

                    jwrite.WritePropertyName("childs");
                    jwrite.WriteStartArray();
                    foreach (var c in items)
                    {
                        AmJSONItem complem = new AmJSONItem(c.KeyId, c.GroupId, c.Description, c.Description, c.RetailPrice(_config.PriceLine), "complementItem", 0, c);
                        WriteComplement(jwrite, complem, isDralano);
                    }
                    // The first WriteEnd closes the complement list, WriteEndObject closes the
                    // group, and the second WriteEnd closes the outer childs array.
                    jwrite.WriteEnd();
                    jwrite.WriteEndObject();
                    jwrite.WriteEnd();
                }
            }
            jwrite.WriteEndObject();
        }

        // Writes the tax for delivery if applicable

        private void WriteDeliveryTax(JsonWriter jwrite)
        {
            // Writes the delivery fee as a complexItem with plu 9019 made of up to four distance
            // intervals, listed only under the Delivery schedule. Nothing is written when
            // TaxCount() is 0. min and max both equal TaxCount(), and the node is available only
            // when TotalTax() is positive.
            if (_config.DeliveryRanges.TaxCount() == 0) { return; }

            jwrite.WriteStartObject();
            {
                jwrite.WritePropertyName("plu");
                jwrite.WriteValue("9019");

                jwrite.WritePropertyName("tax");
                jwrite.WriteValue(23m);

                jwrite.WritePropertyName("title");
                jwrite.WriteValue("Taxa de Entrega");

                jwrite.WritePropertyName("description");
                jwrite.WriteValue("Taxa de Entrega");

                jwrite.WritePropertyName("priceCalculation");
                jwrite.WriteValue("sum");
                jwrite.WritePropertyName("cssClass");
                jwrite.WriteValue("DistanceTax");

                jwrite.WritePropertyName("min");
                jwrite.WriteValue(_config.DeliveryRanges.TaxCount());

                jwrite.WritePropertyName("max");
                jwrite.WriteValue(_config.DeliveryRanges.TaxCount());

                jwrite.WritePropertyName("menuRelation");
                jwrite.WriteValue("complexItem");

                jwrite.WritePropertyName("automaticType");
                jwrite.WriteValue("group");

                jwrite.WritePropertyName("available");
                jwrite.WriteValue(_config.DeliveryRanges.TotalTax() > 0);

                jwrite.WritePropertyName("childs");
                jwrite.WriteStartArray();
                // The first interval is written when either its base tax or its radius is set.
                // Each interval is a linearDistanceLargerThanSum group whose price is the radius
                // times 1000 (2.5 gives 2500), and whose single child item carries the fee.
                if (_config.DeliveryRanges.BaseTax > 0 || _config.DeliveryRanges.BaseKmRadius > 0)
                {
                    jwrite.WriteStartObject();
                    jwrite.WritePropertyName("plu");
                    jwrite.WriteValue("FirstInterval");
                    jwrite.WritePropertyName("menuRelation");
                    jwrite.WriteValue("complexItem");
                    jwrite.WritePropertyName("title");
                    jwrite.WriteValue("Taxa de Entrega");
                    jwrite.WritePropertyName("priceCalculation");
                    jwrite.WriteValue("linearDistanceLargerThanSum");
                    jwrite.WritePropertyName("min");
                    jwrite.WriteValue(1);
                    jwrite.WritePropertyName("max");
                    jwrite.WriteValue(1);
                    jwrite.WritePropertyName("price");
                    jwrite.WriteValue(_config.DeliveryRanges.BaseKmRadius * 1000);

                    jwrite.WritePropertyName("childs");
                    jwrite.WriteStartArray();
                    jwrite.WriteStartObject();
                    jwrite.WritePropertyName("plu");
                    jwrite.WriteValue("FirstIntervalItem");
                    jwrite.WritePropertyName("menuRelation");
                    jwrite.WriteValue("item");
                    jwrite.WritePropertyName("title");
                    jwrite.WriteValue("Taxa de Entrega");
                    jwrite.WritePropertyName("price");
                    jwrite.WriteValue(_config.DeliveryRanges.BaseTax);
                    jwrite.WriteEndObject();
                    jwrite.WriteEndArray();
                    jwrite.WriteEndObject();
                }

                // The later intervals need both their tax addition and their radius extension
                // above 0. TaxAddition1 with RadiusExtension1 gives SecondInterval, and the same
                // pattern gives ThirdInterval and ForthInterval.
                if (_config.DeliveryRanges.TaxAddition1 > 0)
                {
                    if (_config.DeliveryRanges.RadiusExtension1 > 0)
                    {
                        jwrite.WriteStartObject();
                        jwrite.WritePropertyName("plu");
                        jwrite.WriteValue("SecondInterval");
                        jwrite.WritePropertyName("menuRelation");
                        jwrite.WriteValue("complexItem");
                        jwrite.WritePropertyName("title");
                        jwrite.WriteValue("Taxa de Entrega");
                        jwrite.WritePropertyName("priceCalculation");
                        jwrite.WriteValue("linearDistanceLargerThanSum");
                        jwrite.WritePropertyName("min");
                        jwrite.WriteValue(1);
                        jwrite.WritePropertyName("max");
                        jwrite.WriteValue(1);
                        jwrite.WritePropertyName("price");
                        jwrite.WriteValue(_config.DeliveryRanges.RadiusExtension1 * 1000);

                        jwrite.WritePropertyName("childs");
                        jwrite.WriteStartArray();
                        jwrite.WriteStartObject();
                        jwrite.WritePropertyName("plu");
                        jwrite.WriteValue("SecondIntervalItem");
                        jwrite.WritePropertyName("menuRelation");
                        jwrite.WriteValue("item");
                        jwrite.WritePropertyName("title");
                        jwrite.WriteValue("Taxa de Entrega");
                        jwrite.WritePropertyName("price");
                        jwrite.WriteValue(_config.DeliveryRanges.TaxAddition1);
                        jwrite.WriteEndObject();
                        jwrite.WriteEndArray();
                        jwrite.WriteEndObject();
                    }
                }
                if (_config.DeliveryRanges.TaxAddition2 > 0)
                {
                    if (_config.DeliveryRanges.RadiusExtension2 > 0)
                    {
                        jwrite.WriteStartObject();
                        jwrite.WritePropertyName("plu");
                        jwrite.WriteValue("ThirdInterval");
                        jwrite.WritePropertyName("menuRelation");
                        jwrite.WriteValue("complexItem");
                        jwrite.WritePropertyName("title");
                        jwrite.WriteValue("Taxa de Entrega");
                        jwrite.WritePropertyName("priceCalculation");
                        jwrite.WriteValue("linearDistanceLargerThanSum");
                        jwrite.WritePropertyName("min");
                        jwrite.WriteValue(1);
                        jwrite.WritePropertyName("max");
                        jwrite.WriteValue(1);
                        jwrite.WritePropertyName("price");
                        jwrite.WriteValue(_config.DeliveryRanges.RadiusExtension2 * 1000);

                        jwrite.WritePropertyName("childs");
                        jwrite.WriteStartArray();
                        jwrite.WriteStartObject();
                        jwrite.WritePropertyName("plu");
                        jwrite.WriteValue("ThirdIntervalItem");
                        jwrite.WritePropertyName("menuRelation");
                        jwrite.WriteValue("item");
                        jwrite.WritePropertyName("title");
                        jwrite.WriteValue("Taxa de Entrega");
                        jwrite.WritePropertyName("price");
                        jwrite.WriteValue(_config.DeliveryRanges.TaxAddition2);
                        jwrite.WriteEndObject();
                        jwrite.WriteEndArray();
                        jwrite.WriteEndObject();
                    }
                }
                if (_config.DeliveryRanges.TaxAddition3 > 0)
                {
                    if (_config.DeliveryRanges.RadiusExtension3 > 0)
                    {
                        jwrite.WriteStartObject();
                        jwrite.WritePropertyName("plu");
                        jwrite.WriteValue("ForthInterval");
                        jwrite.WritePropertyName("menuRelation");
                        jwrite.WriteValue("complexItem");
                        jwrite.WritePropertyName("title");
                        jwrite.WriteValue("Taxa de Entrega");
                        jwrite.WritePropertyName("priceCalculation");
                        jwrite.WriteValue("linearDistanceLargerThanSum");
                        jwrite.WritePropertyName("min");
                        jwrite.WriteValue(1);
                        jwrite.WritePropertyName("max");
                        jwrite.WriteValue(1);
                        jwrite.WritePropertyName("price");
                        jwrite.WriteValue(_config.DeliveryRanges.RadiusExtension3 * 1000);

                        jwrite.WritePropertyName("childs");
                        jwrite.WriteStartArray();
                        jwrite.WriteStartObject();
                        jwrite.WritePropertyName("plu");
                        jwrite.WriteValue("ForthIntervalItem");
                        jwrite.WritePropertyName("menuRelation");
                        jwrite.WriteValue("item");
                        jwrite.WritePropertyName("title");
                        jwrite.WriteValue("Taxa de Entrega");
                        jwrite.WritePropertyName("price");
                        jwrite.WriteValue(_config.DeliveryRanges.TaxAddition3);
                        jwrite.WriteEndObject();
                        jwrite.WriteEndArray();
                        jwrite.WriteEndObject();
                    }
                }
                jwrite.WriteEndArray();

                jwrite.WritePropertyName("scheduleNames");
                jwrite.WriteStartArray();
                {
                    jwrite.WriteValue("Delivery");
                }
                jwrite.WriteEndArray();
            }
            jwrite.WriteEndObject();
        }
        // Write Favorites as day menu
        private void WriteFavorites(DbUniversal dbContext, JsonWriter jwrite, List<ItemBE> favorites)
        {
            // Writes a Pratos do dia family holding the favorites as full items with schedule
            // prices; nothing is written for a null or empty list. The family lists Delivery and
            // TakeAway, plus DigitalMenu and Reservation when the digital menu is allowed,
            // regardless of each item's own flags.
            if (favorites == null || favorites.Count == 0) { return; }

            jwrite.WriteStartObject();
            jwrite.WritePropertyName("title");
            jwrite.WriteValue("Pratos do dia");

            jwrite.WritePropertyName("menuRelation");
            jwrite.WriteValue("family");

            jwrite.WritePropertyName("opened");
            jwrite.WriteValue("false");
            jwrite.WritePropertyName("scheduleNames");
            jwrite.WriteStartArray();
            jwrite.WriteValue("Delivery");
            jwrite.WriteValue("TakeAway");
            if (_config.AllowDigitalMenu)
            {
                jwrite.WriteValue("DigitalMenu");
                jwrite.WriteValue("Reservation");
            }
            jwrite.WriteEndArray();
            jwrite.WritePropertyName("childs");
            jwrite.WriteStartArray();
            TaxCodeProvider taxProvider = new TaxCodeProvider(dbContext);
            foreach (ItemBE i in favorites)
            {
                string titlex = _config.UseObservationAsDescription ? i.ExtraDescription : i.Description;
                AmJSONItem item = new AmJSONItem(i.KeyId, i.GroupId, i.Description, titlex, i.RetailPrice(_config.PriceLine), "item", taxProvider.GetPrimaryTaxValue(i.Tax1, GlobalVars.GlobalXConfigBE.RegionId), i);
                WriteItem(dbContext, jwrite, item, true, true);
            }
            // WriteEnd closes the childs array opened above.
            jwrite.WriteEnd();

            jwrite.WriteEndObject();
        }

        // Menu family items
        private void WriteMenuFamilyItems(DbUniversal dbContext, JsonWriter jwrite, MenuCompositionBE item, bool isDralano)
        {
            // Expands a composition line that refers to a whole family. The family id is the text
            // after the last FAMI_ in ItemId, so X_FAMI_12 gives 12. When FAMI_ is missing or sits
            // at position 0, index is not above 0 and nothing is written.
            string familyId = null;
            int index = item.ItemId.LastIndexOf("FAMI_");
            if (index > 0)
            {
                familyId = item.ItemId.Substring(index + 5);
            }
            if (!string.IsNullOrEmpty(familyId))
            {
                int xFamilyId = StringUtils.StringToIntIgnoreErrors(familyId, 0);
                // All items with that GroupId are used, without the export filters of
                // LoadItemsToExport. Each child is priced at its own PriceLine price when
                // IsFamiNZeroPrice is set, and at the line's ItemPrice otherwise.
                var items = GlobalVars.GlobalListItemBE.Where(x => x.GroupId == xFamilyId).ToList();
                if (items.Count > 0)
                {
                    string itemLineHeader = item.LineHeader;
                    if (string.IsNullOrWhiteSpace(item.LineHeader))
                    {
                        itemLineHeader = "Desconhecido";
                    }
                    jwrite.WriteStartObject();
                    jwrite.WritePropertyName("title");
                    jwrite.WriteValue(itemLineHeader);
                    jwrite.WritePropertyName("description");
                    jwrite.WriteValue(itemLineHeader);
                    jwrite.WritePropertyName("menuRelation");
                    jwrite.WriteValue("family");
                    jwrite.WritePropertyName("childs");
                    jwrite.WriteStartArray();
                    foreach (ItemBE dbItem in items)
                    {
                        var amItem = new AmJSONItem(dbItem.KeyId, 0, dbItem.Description, dbItem.Description, (item.IsFamiNZeroPrice ? dbItem.RetailPrice(_config.PriceLine) : item.ItemPrice), "item", new TaxCodeProvider(dbContext).GetPrimaryTaxValue(dbItem.Tax1, GlobalVars.GlobalXConfigBE.RegionId), dbItem)
                        {
                            auxPrice = dbItem.RetailPrice(_config.PriceLine)
                        };
                        WriteItem(dbContext, jwrite, amItem, isDralano, false);
                    }
                    jwrite.WriteEndArray();
                    jwrite.WriteEndObject();
                }
            }
        }

        /// <summary>
        /// Writes one complement item. Being static, it cannot read _config, so its digital-menu
        /// schedule names depend only on the item and family flags, whereas WriteItem also checks
        /// AllowDigitalMenu.
        /// </summary>
        private static void WriteComplement(JsonWriter jwrite, AmJSONItem i, bool isDralano)
        {
            jwrite.WriteStartObject();
            {
                jwrite.WritePropertyName("plu");
                jwrite.WriteValue(i.Item.KeyId);
                jwrite.WritePropertyName("title");
                jwrite.WriteValue(i.title);
                jwrite.WritePropertyName("description");
                jwrite.WriteValue(i.description);
                jwrite.WritePropertyName("price");
                jwrite.WriteValue(i.price);

                if (isDralano)
                {
                    jwrite.WritePropertyName("scheduleNames");
                    jwrite.WriteStartArray();
                    if (i.Item.AvailableOnline == 1 || (i.Item.AvailableOnline == 0 && i.Item.ItemGroup.AvailableOnline))
                    {
                        jwrite.WriteValue("Delivery");
                        jwrite.WriteValue("TakeAway");
                    }
                    if (i.Item.OnDigitalMenu == 1 || (i.Item.OnDigitalMenu == 0 && i.Item.ItemGroup.OnDigitalMenu))
                    {
                        jwrite.WriteValue("DigitalMenu");
                        jwrite.WriteValue("Reservation");
                    }
                    jwrite.WriteEndArray();
                }

                jwrite.WritePropertyName("menuRelation");
                jwrite.WriteValue("complementItem");
            }
            jwrite.WriteEndObject();
        }

        #endregion AIRMENU MENU SAVE


        #region AIRMENU REST COMMUNICATION

        /// <summary>
        /// Posts to this instance's _airMenuUrl with no extra data.
        /// </summary>
        private string ConnectAPI(string finalUri)
        {
            return ConnectAPI(finalUri, null, _airMenuUrl);
        }

        /// <summary>
        /// Posts finalUri followed by the JSON text of extraData (nothing when it is null) as an
        /// application/x-www-form-urlencoded body, then reads the whole reply. A reply x=abc gives
        /// abc, and a reply without '=' is returned whole. Any exception, including the
        /// WebException that GetResponse throws for HTTP error statuses, is logged through
        /// AirMenuDebug and rethrown.
        /// </summary>
        private static string ConnectAPI(string finalUri, JObject extraData, string airMenuBaseUrl)
        {
            try
            {
                WebRequest webRequest = WebRequest.Create(airMenuBaseUrl);
                webRequest.Method = "POST";

                // String concatenation calls JObject.ToString(), so extraData is added as indented
                // JSON text without URL encoding.
                string data = finalUri + extraData;
                // ContentLength must be the byte count of the UTF-8 data, not the string length,
                // because non-ASCII characters take more than one byte.
                byte[] byteArray = Encoding.UTF8.GetBytes(data);
                webRequest.ContentType = "application/x-www-form-urlencoded";
                webRequest.ContentLength = byteArray.Length;
                Stream dataStream = webRequest.GetRequestStream();
                dataStream.Write(byteArray, 0, byteArray.Length);
                dataStream.Close();

                WebResponse response = webRequest.GetResponse();
                Stream stream = response.GetResponseStream();
                // The reply is decoded as ISO-8859-1.
                StreamReader sr = new StreamReader(stream, Encoding.GetEncoding("iso-8859-1"));
                string responseFromServer;
                responseFromServer = sr.ReadToEnd();
                sr.Close();
                stream.Close();
                response.Close();

                return responseFromServer.Substring(responseFromServer.IndexOf("=") + 1);
            }
            catch (Exception e)
            {
                AirMenuManager.AirMenuDebug("AIRMENU: ConnectAPI Exception: {0}", e.Message);
                throw;
            }
        }

        // Retries once with a new session when the server reports an expired session (error 104)
        private string ConnectAPIManageSession(string finalUri, JObject extraData)
        {
            // Makes at most two posts. The last reply is returned whether it succeeded or not, and
            // every reply must be JSON, because each one is parsed. extraData must not be null,
            // since its sessionId property is rewritten before a retry.
            string partialResult = string.Empty;
            int retryTimes = 0;
            while (retryTimes < 2)
            {
                partialResult = ConnectAPI(finalUri, extraData, _airMenuUrl);
                var result = JObject.Parse(partialResult);

                // Because && stops at the first false operand, errorCode is read only when status
                // is not SUCCESS.
                if (result.Value<string>("status") != "SUCCESS" && result.Value<int>("errorCode") == 104)
                {
                    AirMenuManager.AirMenuDebug("AIRMENU: ConnectAPI: Session " + SessionId + " expired. Login Again.");
                    // Authenticate's result is not checked. When the new login fails, SessionId
                    // keeps its old value and the second post uses it.
                    Authenticate();
                    retryTimes++;
                    // The caller's JObject is changed in place, so after the call it holds the new
                    // session id.
                    var sessionId = extraData.Property(JSON_SESSION_ID);
                    if (sessionId != null)
                    {
                        sessionId.Value = SessionId;
                    }
                }
                else
                {
                    break;
                }
            }
            return partialResult;
        }

        /// <summary>
        /// Requires a session; without one it logs and throws AirMenuNotificationServiceException.
        /// The reply, after a possible session renewal, is deserialized into the notification
        /// entity.
        /// </summary>
        public AmJSONResponseEntity.AirMenuNotificationServiceEntity GetNotificationAccess()
        {
            if (!string.IsNullOrEmpty(SessionId))
            {
                return JsonConvert.DeserializeObject<AmJSONResponseEntity.AirMenuNotificationServiceEntity>(
                            ConnectAPIManageSession(requestString.Replace(API_METHOD_IDENTIFIER, "GetNotificationAccess"),
                                    new JObject(new JProperty(JSON_SESSION_ID, SessionId), new JProperty(JSON_ENTERPRISE_ID, EnterpriseId))));
            }
            AirMenuManager.AirMenuDebug("AIRMENU: Getting Notification Service Exception! No Session ID");
            throw new AirMenuException.AirMenuNotificationServiceException("Could not retreive notification access.");
        }

        public string GetOrders()
        {
            AirMenuManager.AirMenuDebug("AIRMENU: GetOrders()");
            if (string.IsNullOrEmpty(SessionId))
            {
                throw new AirMenuException.AirMenuNotificationServiceException("Could not retrieve notification access.");
            }

            AirMenuManager.AirMenuDebug("AIRMENU: GetOrders(): Session {0}", SessionId);

            // exportMode is sent as automatic, manual or disabled according to the configured
            // ExportMode. In Dralano mode it is disabled whatever the setting.
            string exportMode = "disabled";

            if (!GlobalVars.GlobalAirMenuConfig.IsDralano)
            {
                switch (GlobalVars.GlobalAirMenuConfig.ExportMode)
                {
                    case ExportModes.Automatic:
                        exportMode = "automatic";
                        break;

                    case ExportModes.Manual:
                        exportMode = "manual";
                        break;

                    case ExportModes.Disabled:
                        exportMode = "disabled";
                        break;
                    default:
                        exportMode = "disabled";
                        break;
                }
            }

            AirMenuManager.AirMenuDebug("AIRMENU: exportMode: {0}  enterpriseId: {1} sessionId: {2}", exportMode, EnterpriseId, SessionId);
            // singleOrder is sent as true, and the raw reply text is returned for the caller to
            // parse.
            string result = ConnectAPIManageSession(requestString.Replace(API_METHOD_IDENTIFIER, "GetOrders"),
                        new JObject(new JProperty(JSON_SESSION_ID, SessionId),
                                new JProperty(JSON_ENTERPRISE_ID, EnterpriseId),
                                new JProperty("exportMode", exportMode),
                                new JProperty("singleOrder", true)));
            AirMenuManager.AirMenuDebug(result);
            return result;
        }

        /// <summary>
        /// Uses the same GetOrders action to ask for one order by orderId, without exportMode. It
        /// throws when there is no session.
        /// </summary>
        public string GetOrder(int orderId)
        {
            AirMenuManager.AirMenuDebug("AIRMENU: GetOrder()");
            if (!string.IsNullOrEmpty(SessionId))
            {
                string result = ConnectAPIManageSession(requestString.Replace(API_METHOD_IDENTIFIER, "GetOrders"),
                            new JObject(new JProperty(JSON_SESSION_ID, SessionId),
                                    new JProperty(JSON_ENTERPRISE_ID, EnterpriseId),
                                    new JProperty(JSON_ORDER_ID, orderId)));
                AirMenuManager.AirMenuDebug(result);
                return result;
            }
            throw new AirMenuException.AirMenuNotificationServiceException("Could not retrieve notification access.");
        }

        /// <summary>
        /// Sends GetQRCodeIdentifier with qrCodeDesignPos 0. On an error reply, the public error
        /// properties are set and logged the same way LogError does.
        /// </summary>
        public List<AirMenuTableUrl> GetQRCodeIdentifiers()
        {
            List<AirMenuTableUrl> ret = new List<AirMenuTableUrl>();
            string result = ConnectAPIManageSession(requestString.Replace(API_METHOD_IDENTIFIER, "GetQRCodeIdentifier"),
                                new JObject(
                                new JProperty(JSON_SESSION_ID, SessionId), new JProperty(JSON_ENTERPRISE_ID, EnterpriseId), new JProperty("qrCodeDesignPos", 0)));
            if (!result.Contains("SUCCESS"))
            {
                JObject jsonResponse = JObject.Parse(result);
                string jsonResponseDescription = (string)jsonResponse["description"];
                int jsonResponseErrorCode = (int)jsonResponse["errorCode"];
                string jsonResponseMessage = (string)jsonResponse["message"];

                ErrorInternalCode = jsonResponseErrorCode;
                ErrorDescription = jsonResponseDescription;
                ErrorMessage = jsonResponseMessage;

                Log.Write("Error information:\nError Code - " + jsonResponseErrorCode + "\nDescription - " + jsonResponseDescription + "\nMessage - " + jsonResponseMessage);
            }
            else
            {
                JObject json_response = JObject.Parse(result);

            }
            return ret;
        }

        /// <summary>
        /// Marks an item as sold out for the given number of minutes in this instance's enterprise.
        /// </summary>
        internal bool SetUnavailableItem(string itemKeyId, int minutes)
        {
            return SetUnavailableItem(EnterpriseId, itemKeyId, minutes);
        }

        /// <summary>
        /// Sends UpdateStock with soldOutPlu and soldOutTime, appending the JSON as plain text, and
        /// returns true when the reply contains SUCCESS. It does not go through
        /// ConnectAPIManageSession, so an expired session is not renewed here.
        /// </summary>
        private bool SetUnavailableItem(string enterprise, string itemKeyId, int minutes)
        {
            string result = ConnectAPI(requestString.Replace(API_METHOD_IDENTIFIER, "UpdateStock") + new JObject(
                new JProperty(JSON_SESSION_ID, SessionId),
                new JProperty(JSON_ENTERPRISE_ID, enterprise),
                new JProperty("soldOutPlu", itemKeyId),
                new JProperty("soldOutTime", minutes)).ToString());
            return result.Contains("SUCCESS");
        }

        /// <summary>
        /// Replaces this instance's SessionId with a fresh Dralano-account session, and falls back
        /// to the global configuration when _config is unset. It then sends a sold-out request for
        /// each TakeAway or Delivery location that is in the business model. It returns false when
        /// no locations are found or any request fails, and true when every request succeeds or no
        /// location matched.
        /// </summary>
        public bool SetUnavailableRestaurant(int minutes)
        {
            bool ret = true;
            AirMenuAPI mainEnterpriseAPI = new AirMenuAPI(DralanoConstants.User, DralanoConstants.Password, true);
            SessionId = mainEnterpriseAPI.SessionId;

            if (_config == null)
                _config = GlobalVars.GlobalAirMenuConfig;

            List<KeyValuePair<string, string>> divisions = GetDralanoLocationDivisionEnterprises(_config.EnterpriseData);
            if (divisions != null && divisions.Count > 0)
            {
                foreach (KeyValuePair<string, string> item in divisions)
                {
                    if ((item.Value.Contains(DralanoEnterpriseType.TakeAway.ToString()) && _config.DralanoBusinessModel.Contains(DralanoEnterpriseType.TakeAway.ToString()))
                        || (item.Value.Contains(DralanoEnterpriseType.Delivery.ToString()) && _config.DralanoBusinessModel.Contains(DralanoEnterpriseType.Delivery.ToString())))
                    {
                        // &= evaluates every call, so a failure does not stop the requests for
                        // later locations.
                        ret &= SetUnavailableItem(item.Key, EnterpriseId, minutes);
                    }
                }
            }
            else
            {
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Sends the PDF in fileURL as a data:application/pdf;base64 value, together with the order
        /// and POS ids, URL-encoded. It returns whether the reply contains SUCCESS, and it does not
        /// renew an expired session.
        /// </summary>
        public bool UploadPDF(int airmenuOrderId, string base64Data, string posID)
        {/*
            NotifyPOS(Session_Id:String, Enterprise_Id:String, orderId:Int, posId:String, fileURL:String):

        WHERE:
        - file URL is similar to a OnlineMedia or a photo data:application/pdf;base64,DATA_PDF_HERE
            */
            return ConnectAPI(requestString.Replace(API_METHOD_IDENTIFIER, "NotifyPOS") + HttpUtility.UrlEncode(
                new JObject(new JProperty(JSON_SESSION_ID, SessionId), new JProperty(JSON_ENTERPRISE_ID, EnterpriseId), new JProperty(JSON_ORDER_ID, airmenuOrderId),
                            new JProperty(JSON_POS_ID, posID), new JProperty("fileURL", string.Format(JSON_APP_DATA_BASE64, "pdf", base64Data))).ToString())).Contains("SUCCESS");
        }

        #endregion AIRMENU REST COMMUNICATION

        /// <summary>
        /// Handler type for OnExportUpdate. sender is the exporting AirMenuAPI, and the args carry
        /// the progress count.
        /// </summary>
        public delegate void ExportProgressHandler(object sender, ProgressEventArgs e);
    }
}
