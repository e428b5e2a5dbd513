/*
 * Turns the point-of-sale data into lists of mobile entities for the handheld ordering app, and
 * builds the data for a single table (board). Get is the message entry point: it parses the
 * request, checks its token, sends it to one of the Get* list builders by the requested object
 * type, and wraps the result in a PostDataListMessage string. Most builders read the shared
 * GlobalVars caches; some query the NetworkSync database on each call. GetBoardInfo locks the
 * board for a mobile virtual terminal, uses GetSortedList to reorder the lines, and then builds
 * the content. GetMobileServerSettings fills a thread-static list through several Add* helpers, in
 * a fixed order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using RalnoRa.Business;
using RalnoRa.Business.Robots;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Entities.SyncServer;
using RalnoRa.License;
using RalnoRa.Utils;
using static RalnoRa.Utils.IniFile;

namespace XRest
{
    /// <summary>
    /// Classe que fornece entidades mobile para a aplicação mobile.
    /// </summary>
    public class MobileEntitiesProvider
    {
        /// <summary>
        /// Each thread has its own copy, and it is null until GetMobileServerSettings assigns a new
        /// list. The Add* helpers append to it, so they only work after that assignment on the same
        /// thread.
        /// </summary>
        [ThreadStatic]
        private static List<MobileServerSettings> _mobileServerSettings;

        /// <summary>
        /// Encodes the image as JPEG whatever its source format was. The result is the raw byte
        /// content of the memory stream.
        /// </summary>
        private static byte[] imageToByteArray(Image imageIn)
        {
            // converter a imagem em bytes para passar no postDataListMessage
            var ms = new MemoryStream();
            // Writes the JPEG bytes into the in-memory stream, and ToArray then copies out
            // everything that was written.
            imageIn.Save(ms, ImageFormat.Jpeg);
            return ms.ToArray();
        }

        /// <summary>
        /// Método geral para fornecer uma lista de entidades mobile para um pedido específico.
        /// </summary>
        /// <param name="msg">GetDataListMessage com o tipo de entidade a ser recebida</param>
        /// <returns>PostDataListMessage em string</returns>
        public static string Get(string msg)
        {
            // The request names the wanted entity type, carries a token, and says whether the
            // client supports compression.
            GetDataListMessage getMessage = GetDataListMessage.Parse(msg);
            // The token is checked before any data is gathered, so a request that fails this check
            // builds nothing.
            MobileOperations.Token.Validate(getMessage.Token);
            object obj = null;

            // This test stands on its own and is not part of the else-if chain below. A MobileItem
            // request still drops through that chain, but none of its type checks match, so obj
            // keeps the item list.
            if(getMessage.ObjectType == typeof(MobileItem))
            {
                obj = GetMobileItems();
            }

            // Each branch compares the exact runtime Type. A type that matches no branch leaves
            // obj null, and that null is still wrapped and returned.
            if (getMessage.ObjectType == typeof(MobileItemBarcode))
            {
                obj = GetMobileItemBarcodes();
            }
            else if (getMessage.ObjectType == typeof(MobileMenuComposition))
            {
                obj = GetMobileMenuComposition();
            }
            else if (getMessage.ObjectType == typeof(MobilePizzaConfig))
            {
                obj = GetMobilePizzaConfig();
            }
            else if (getMessage.ObjectType == typeof(MobilePizzaConfigItem))
            {
                obj = GetMobilePizzaConfigItem();
            }
            else if (getMessage.ObjectType == typeof(MobileItemComplement))
            {
                obj = GetMobileItemComplements();
            }
            else if (getMessage.ObjectType == typeof(MobileItemFamilyComplement))
            {
                obj = GetMobileItemFamilyComplements();
            }
            else if (getMessage.ObjectType == typeof(MobileItemFamily))
            {
                obj = GetMobileItemFamilies();
            }
            else if (getMessage.ObjectType == typeof(MobileUser))
            {
                obj = GetMobileUsers();
            }
            else if (getMessage.ObjectType == typeof(MobilePaymentType))
            {
                obj = GetMobilePaymentTypes();
            }
            else if (getMessage.ObjectType == typeof(MobileBoard))
            {
                obj = GetMobileBoards();
            }
            else if (getMessage.ObjectType == typeof(MobileBoardZone))
            {
                obj = GetMobileBoardZones();
            }
            else if (getMessage.ObjectType == typeof(MobileBoardStatus))
            {
                obj = GetMobileBoardStatus();
            }
            else if (getMessage.ObjectType == typeof(MobileServerSettings))
            {
                // Rebuilds the settings list from scratch on every request, including a full user
                // list, so this branch costs more than the others.
                obj = GetMobileServerSettings();
            }
            else if (getMessage.ObjectType == typeof(BarcodeMaskBE))
            {
                obj = GetBarcodeMask();
            }
            else if (getMessage.ObjectType == typeof(RobotConfiguration))
            {
                obj = GetRobotConfigurations();
            }

            // The payload is tagged with the terminal's configured sync version and honours the
            // client's compression flag. MakeDeliverable prepares the message, and PrepMessage
            // gives the text that goes back to the caller.
            return
                new PostDataListMessage(obj, getMessage.ObjectType, IniFile.TerminalConfiguration.TerminalMisc.XDOrdersSyncVersion,
                    getMessage.SupportForCompression).MakeDeliverable().PrepMessage;
        }

        /// <summary>
        /// Returns the global barcode mask list object itself, with no filtering or copying.
        /// </summary>
        private static List<BarcodeMaskBE> GetBarcodeMask()
        {
            // Whatever the global list holds is sent, including null if it has not been loaded.
            return GlobalVars.GlobalBarcodeMasksList;
        }

        /// <summary>
        /// Responsável por fornecer os artigos.
        /// </summary>
        /// <returns>Lista de artigos mobile</returns>
        public static List<MobileItem> GetMobileItems()
        {
            // Built from the in-memory item cache, so it reflects whatever was last loaded into
            // GlobalVars.GlobalListItemBE.
            List<MobileItem> retVal = new List<MobileItem>();

            MobileItem aux = null;
            // Items of these types are never sent to the mobile app. Every other type is passed to
            // MobileItem.Transform.
            List<ItemType> typesToDelete = new List<ItemType>() { ItemType.PriceNote, ItemType.InformationComponentAndPrice, ItemType.RecyclingComponentAndPrice, ItemType.OldGeneratedSubItemType, ItemType.OldSubItemType };
            foreach(ItemBE b in GlobalVars.GlobalListItemBE)
            {
                if (!typesToDelete.Contains((ItemType)b.ItemType))
                {
                    // Transform can return null for an item. That item is then skipped, so the
                    // result can be shorter than the list of kept types.
                    aux = MobileItem.Transform(b);
                    if (aux != null)
                    {
                        // ImageTag is used as a file path. If no file is there, Image keeps its
                        // default value and the item is still added.
                        if (File.Exists(b.ImageTag))
                        {
                            // Both images are disposed by the using blocks once the base64 text is
                            // built. The resize is always to 300 by 300 before JPEG encoding.
                            using (Image img = Image.FromFile(b.ImageTag))
                            using (Image resized = img.ResizeImage(300, 300))
                            {
                                // For example, a 300x300 JPEG of about 20 KB becomes a base64
                                // string of about 27 KB, because every 3 bytes turn into 4
                                // characters.
                                aux.Image = Convert.ToBase64String(imageToByteArray(resized));
                            }
                        }
                        retVal.Add(aux);
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Fornece os códigos de barras dos artigos.
        /// </summary>
        /// <returns>Lista de códigos de barras mobile</returns>
        public static List<MobileItemBarcode> GetMobileItemBarcodes()
        {
            // Maps every cached barcode with no filtering. Decimal quantity and retail price are
            // cast to double for the mobile model.
            List<MobileItemBarcode> retVal = new List<MobileItemBarcode>();
            foreach (ItemBarcodeBE barcode in GlobalVars.GlobalListItemBarcodeBE)
            {
                MobileItemBarcode aux = new MobileItemBarcode()
                {
                    BarCode = barcode.Barcode,
                    ItemId = barcode.ItemKeyId,
                    Quantity = (double)barcode.Quantity,
                    Type = barcode.BarcodeType,
                    Attributes = barcode.Attributes,
                    Price = (double)barcode.RetailPrice
                };
                retVal.Add(aux);
            }
            return retVal;
        }

        /// <summary>
        /// Fornece as composições dos menus.
        /// </summary>
        /// <returns>Lista de composições dos menus mobile</returns>
        public static List<MobileMenuComposition> GetMobileMenuComposition()
        {
            List<MobileMenuComposition> retVal = new List<MobileMenuComposition>();
            // Unlike the item lists, compositions are read from the NetworkSync database on every
            // call and not from a cache.
            MenuCompositionProvider menuCompositionProvider = new MenuCompositionProvider(DbContexts.NetworkSync);
            List<MenuCompositionBE> data = menuCompositionProvider.GetAll();
            MobileMenuComposition aux = null;
            foreach(MenuCompositionBE be in data)
            {
                // A new object per row, so rows never share state. Fields are copied one to one,
                // except MenuImage, which is converted below.
                aux = new MobileMenuComposition();
                aux.IsFamiN = be.IsFamiN;
                aux.IsFamiNZeroPrice = be.IsFamiNZeroPrice;
                aux.IsGroupable = be.IsGroupable;
                aux.ItemDescription = be.ItemDescription;
                aux.ItemId = be.ItemId;
                // ItemImage is copied as it stands, while MenuImage below is replaced by the
                // encoded file content.
                aux.ItemImage = be.ItemImage;
                aux.ItemOrder = be.ItemOrder;
                aux.ItemPrice = be.ItemPrice;
                aux.ItemRequired = be.ItemRequired;
                aux.LineHeader = be.LineHeader;
                aux.LineItems = be.LineItems;
                aux.LineLevel = be.LineLevel;
                aux.LinePosition = be.LinePosition;
                aux.MenuId = be.MenuId;
                // MenuImage holds a file path in the source row. If the file exists, the mobile
                // copy gets a 300x300 JPEG in base64; if not, MenuImage is left unset.
                if (File.Exists(be.MenuImage))
                {
                    using (Image img = Image.FromFile(be.MenuImage))
                    using (Image resized = img.ResizeImage(300, 300))
                    {
                        aux.MenuImage = Convert.ToBase64String(imageToByteArray(resized));
                    }
                }
                retVal.Add(aux);
            }

            return retVal;
        }

        /// <summary>
        /// Fornece as configurações das pizzas dos menus.
        /// </summary>
        /// <returns>Lista de configurações das pizzas dos menus mobile</returns>
        public static List<MobilePizzaConfig> GetMobilePizzaConfig()
        {
            List<MobilePizzaConfig> retVal = new List<MobilePizzaConfig>();
            MobilePizzaConfig aux = null;
            // Read from the database on each call. Every pizza configuration row is mapped, with
            // no filter on the item or on limits.
            PizzaConfigProvider prov = new PizzaConfigProvider(DbContexts.NetworkSync);
            foreach (PizzaConfigBE be in prov.GetAll())
            {
                aux = new MobilePizzaConfig();
                aux.Id = be.Id;
                aux.GroupIdForObservations = be.GroupIdForObservations;
                aux.ItemKeyId = be.ItemKeyId;
                aux.MaximumItems = be.MaximumItems;
                aux.MinimumPrice = be.MinimumPrice;
                aux.NumberFreeIngredients = be.NumberFreeIngredients;
                aux.NumberFreeItems = be.NumberFreeItems;
                aux.NumberItems = be.NumberItems;
                aux.PvpForObservations = be.PvpForObservations;
                retVal.Add(aux);
            }
            return retVal;
        }

        /// <summary>
        /// Fornece os items das pizzas dos menus.
        /// </summary>
        /// <returns>Lista de items das pizzas dos menus mobile</returns>
        public static List<MobilePizzaConfigItem> GetMobilePizzaConfigItem()
        {
            // Same pattern as GetMobilePizzaConfig. PizzaConfigId links each item row to a
            // configuration row returned by that method.
            PizzaConfigItemProvider prov = new PizzaConfigItemProvider(DbContexts.NetworkSync);
            List<MobilePizzaConfigItem> retVal = new List<MobilePizzaConfigItem>();
            MobilePizzaConfigItem aux = null;
            foreach (PizzaConfigItemBE be in prov.GetAll())
            {
                aux = new MobilePizzaConfigItem();
                aux.Description = be.Description;
                aux.Id = be.Id;
                aux.ItemKeyId = be.ItemKeyId;
                aux.PizzaConfigId = be.PizzaConfigId;
                aux.Type = be.Type;
                retVal.Add(aux);
            }
            return retVal;
        }

        /// <summary>
        /// Fornece as famílias de artigos.
        /// </summary>
        /// <returns>Lista de famílias de artigos mobile</returns>
        public static List<MobileItemFamily> GetMobileItemFamilies()
        {
            List<MobileItemFamily> retVal = new List<MobileItemFamily>();
            // count does not depend on the current group, so it is the same number for every group
            // in the loop.
            int count = 0;
            foreach (ItemGroupBE group in GlobalVars.GlobalListItemGroups)
            {
                // Counts items across the whole global item list that are flagged visible on
                // mobile (value 1) and not discontinued.
                count = GlobalVars.GlobalListItemBE.Where(o => o.VisibleOnMobile == 1 && !o.Discontinued).Count();
                // A family is sent when its own mobile flag is set or when count is above zero.
                // For example, with one visible, active item anywhere, every family is sent, and
                // Visible still carries each family's own flag.
                if (group.VisibleOnMobile || count > 0)
                {
                    MobileItemFamily aux = new MobileItemFamily();
                    aux.Id = group.Id;
                    aux.Name = group.Description;
                    aux.ParentId = group.IdParent;
                    aux.Visible = group.VisibleOnMobile;
                    retVal.Add(aux);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Fornece os complementos dos artigos.
        /// </summary>
        /// <returns>Lista de complementos dos artigos mobile</returns>
        public static List<MobileItemComplement> GetMobileItemComplements()
        {
            // Only the Required, AddonOptional and Standard complement types reach the mobile app.
            // Any other type is left out.
            List<MobileItemComplement> retVal = new List<MobileItemComplement>();
            foreach (ItemComplementBE complement in GlobalVars.GlobalListItemsComplements)
            {
                if (complement.ComplementType == ComplementType.Required || complement.ComplementType == ComplementType.AddonOptional || complement.ComplementType == ComplementType.Standard)
                {
                    MobileItemComplement aux = new MobileItemComplement();
                    aux.ItemId = complement.ItemKeyId;
                    aux.ComplementId = complement.ComplementKeyId;
                    // The enum is sent as its integer value, so the mobile side has to use the
                    // same numbering.
                    aux.Type = (int)complement.ComplementType;
                    aux.Quantity = (double)complement.Quantity;
                    retVal.Add(aux);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Fornece os complementos das famílias de artigos.
        /// </summary>
        /// <returns>Lista de complementos das famílias de artigos mobile</returns>
        public static List<MobileItemFamilyComplement> GetMobileItemFamilyComplements()
        {
            // Every family-complement link in the cache is sent, with no filter on the type.
            List<MobileItemFamilyComplement> retVal = new List<MobileItemFamilyComplement>();
            foreach (ItemGroupComplementBE complement in GlobalVars.GlobalListItemsGroupsComplements)
            {
                MobileItemFamilyComplement aux = new MobileItemFamilyComplement();
                aux.FamilyId = complement.GroupId;
                aux.ComplementId = complement.ComplementKeyId;
                retVal.Add(aux);
            }
            return retVal;
        }

        /// <summary>
        /// Fornece os utilizadores.
        /// </summary>
        /// <returns>Lista de utilizadores mobile</returns>
        public static List<MobileUser> GetMobileUsers()
        {
            // Also called by GetMobileServerSettings to compute limitsettingsaccess, so any change
            // to the filter here changes that setting too.
            List<MobileUser> retVal = new List<MobileUser>();
            foreach (UserBE u in GlobalVars.GlobalListEmployee)
            {
                // Inactive employees are never sent, whatever their permissions.
                if (!u.Inactive)
                {
                    /* exigência para um utilizador receber o seu registo em mobile */
                    if (u.Supervisor || u.CheckActionPermission("xdpos_mobile_visible"))
                    {
                        // Only supervisors, or users with the mobile-visible action permission,
                        // get this far.
                        MobileUser aux = new MobileUser();
                        aux.Id = u.Id;
                        aux.Name = u.Name;
                        aux.Password = u.Password;
                        aux.MobilePhone = u.MobilePhone;
                        aux.Phone = u.Phone;
                        aux.IsSupervisor = u.Supervisor;
                        // Each Can* flag is worked out here from the permission checks, so the
                        // mobile app gets a snapshot taken when this list is built.
                        aux.CanVoidOrders = Function.ValidatePermission(u.Id, Permission.CanVoidOrders);
                        // Closing an account needs both the general permission and the mobile
                        // close-account action. For example, a user with CanCloseAccount but
                        // without xdpos_mobile_closeaccount gets false.
                        aux.CanCloseAccount = Function.ValidatePermission(u.Id, Permission.CanCloseAccount) && u.CheckActionPermission("xdpos_mobile_closeaccount");
                        aux.CanTransfer = Function.ValidatePermission(u.Id, Permission.CanTransfer);
                        aux.CanMakeDiscounts = Function.ValidatePermission(u.Id, Permission.CanApplyDiscount);
                        // Partial payments are tied to the same close-account action permission as
                        // CanCloseAccount.
                        aux.CanMakePartialPayments = Function.ValidatePermission(u.Id, Permission.CanMakePartialPayments) && u.CheckActionPermission("xdpos_mobile_closeaccount");
                        aux.CanChangeSettings = u.CheckActionPermission("xdpos_mobile_modifysettings");
                        aux.CanRenameTable = u.CheckActionPermission("xdpos_mobile_renametable");
                        // ImagePath is added to the users' image folder path. If ImagePath is
                        // empty, this checks the folder path itself as a file.
                        if (File.Exists(Constant.PathImageUsers + u.ImagePath))
                        {
                            using (Image img = Image.FromFile(Constant.PathImageUsers + u.ImagePath))
                            using (Image resized = img.ResizeImage(300, 300))
                            {
                                aux.Image = Convert.ToBase64String(imageToByteArray(resized));
                            }
                        }
                        else if (File.Exists(Constant.PathImageUsers + "default.png"))
                        {
                            using (Image img = Image.FromFile(Constant.PathImageUsers + "default.png"))
                            using (Image resized = img.ResizeImage(300, 300))
                            {
                                aux.Image = Convert.ToBase64String(imageToByteArray(resized));
                            }
                        }

                        retVal.Add(aux);
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Fornece os tipos de pagamento.
        /// </summary>
        /// <returns>Lista de tipos de pagamento mobile</returns>
        public static List<MobilePaymentType> GetMobilePaymentTypes()
        {
            // Only payment types that pass IsPaymentTypeValidForXDOrders are mapped. The order of
            // the global list is kept.
            return GlobalVars.GlobalListPaymentType
                .Where(IsPaymentTypeValidForXDOrders)
                .Select(paymentType => new MobilePaymentType()
                {
                    Id = paymentType.Id,
                    Name = paymentType.Description,
                    PaymentMechanism = paymentType.PaymentMechanism,
                    RequiresExchange = paymentType.RequiresExchange
                })
                .ToList();
        }

        /// <summary>
        /// A payment type is valid only when all four conditions hold. The checks run in order and
        /// stop at the first false one.
        /// </summary>
        private static bool IsPaymentTypeValidForXDOrders(PaymentTypeBE paymentType)
        {
            // The mechanism is stored as text and has to parse into the PaymentMechanism enum and
            // also be in the supported set. A value that does not parse makes the type invalid.
            bool isSmartPosOrCasaPayPaymentMechanism = Enum.TryParse(paymentType.PaymentMechanism, out PaymentMechanism paymentMechanism)
                && MobileOrdersConfig.GetSupportedPaymentMechanisms().Contains(paymentMechanism);

            return !paymentType.Inactive
                && !paymentType.SendToCheckingAccount
                && isSmartPosOrCasaPayPaymentMechanism
                && paymentType.VisibleOnXDOrders;
        }

        /// <summary>
        /// Fornece os tabuleiros.
        /// </summary>
        /// <returns>Lista de tabuleiros mobile</returns>
        public static List<MobileBoard> GetMobileBoards()
        {
            // Boards are grouped by zone. Zones are read from the database on each call.
            List<MobileBoard> retVal = new List<MobileBoard>();

            BoardZoneProvider boardZoneProvider = new BoardZoneProvider(RalnoRa.Data.DbContexts.NetworkSync);
            List<BoardZoneBE> zones = boardZoneProvider.GetAll();

            foreach (BoardZoneBE boardzone in zones)
            {
                // A zone whose AuthorizedTerminals pattern does not pass the check for this
                // terminal contributes no boards.
                if (Function.ValidateBoardEmployeePatternString(boardzone.AuthorizedTerminals, IniFile.Terminal))
                {
                    List<SaleZoneAreaObjectBE> boards = BoardZoneBO.GetInstance().GetAllBoardsFromZone(boardzone);
                    foreach (SaleZoneAreaObjectBE board in boards)
                    {
                        // break, not continue: once a board id reaches the delivery board number,
                        // the rest of this zone's boards are skipped, but the next zones are still
                        // processed.
                        if (board.Id >= GlobalVars.GlobalDeliveryBoard)
                        {
                            break;
                        }

                        MobileBoard aux = new MobileBoard();
                        aux.Id = board.Id;
                        aux.Name = board.Description;
                        // The zone id comes from the loop, not from the board, so it always
                        // matches the zone that listed this board.
                        aux.ZoneId = boardzone.Id;

                        retVal.Add(aux);
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Fornece as zonas dos tabuleiros.
        /// </summary>
        /// <returns>Lista de zonas dos tabuleiros mobile</returns>
        public static List<MobileBoardZone> GetMobileBoardZones()
        {
            // Uses the same terminal check as GetMobileBoards, so the zones sent match the zones
            // whose boards are sent.
            List<MobileBoardZone> retVal = new List<MobileBoardZone>();

            BoardZoneProvider boardZoneProvider = new BoardZoneProvider(RalnoRa.Data.DbContexts.NetworkSync);
            List<BoardZoneBE> zones = boardZoneProvider.GetAll();

            foreach (BoardZoneBE boardzone in zones)
            {
                if (Function.ValidateBoardEmployeePatternString(boardzone.AuthorizedTerminals, IniFile.Terminal))
                {
                    MobileBoardZone aux = new MobileBoardZone();
                    aux.Id = boardzone.Id;
                    aux.Name = boardzone.Description;
                    // The zone's ItemPrice is sent as PriceRange. InitialValue and FinalValue
                    // bound the board numbers in the zone.
                    aux.PriceRange = boardzone.ItemPrice;
                    aux.InitialValue = boardzone.InitialValue;
                    aux.FinalValue = boardzone.FinalValue;
                    aux.AuthorizedEmployees = boardzone.AuthorizedEmployees;

                    retVal.Add(aux);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Fornece o estado dos tabuleiros.
        /// </summary>
        /// <returns>Lista de estados dos tabuleiros mobile</returns>
        public static List<MobileBoardStatus> GetMobileBoardStatus()
        {
            // Stays null when the status table cannot be read, so callers can get null here rather
            // than an empty list.
            List<MobileBoardStatus> retVal = null;

            BoardZoneProvider boardZoneProvider = new BoardZoneProvider(RalnoRa.Data.DbContexts.NetworkSync);
            List<BoardZoneBE> zones = boardZoneProvider.GetAll();

            SaleZoneAreaObjectBO prov = new SaleZoneAreaObjectBO(DbContexts.NetworkSync);
            // One row per board, with id, status, description, inactive, freetable and initialuser
            // columns, read by name below.
            DataTable table = prov.GetAllSaleZoneAreaObjectDataTable_ForMobileBoardStatus();

            if (table != null)
            {
                List<LockedCardsBE> lockCards = null;

                // Lock descriptions are loaded only when the running program is XDSpot. Otherwise
                // lockCards stays null and LockDescription is never set.
                if (SolroMex.XDProgram == XDProg.XDSpot)
                {
                    LockedCardsProvider lockCardsProv = new LockedCardsProvider(DbContexts.NetworkSync);
                    lockCards = lockCardsProv.GetAll();
                }

                retVal = new List<MobileBoardStatus>();

                for (int i = 0; i < table.Rows.Count; i++)
                {
                    MobileBoardStatus mItem = new MobileBoardStatus();
                    // Each value goes through ToString and then parsing, so a DBNull value (whose
                    // text is empty) makes Convert.ToInt32 throw.
                    mItem.Id = Convert.ToInt32(table.Rows[i]["id"].ToString());
                    mItem.Status = Convert.ToInt32(table.Rows[i]["status"].ToString());
                    mItem.Name = table.Rows[i]["description"].ToString();
                    // Convert.ToBoolean on a string accepts only the words true and false, in any
                    // letter case, and throws otherwise.
                    mItem.Inactive = Convert.ToBoolean(table.Rows[i]["inactive"].ToString());
                    mItem.FreeTable = Convert.ToBoolean(table.Rows[i]["freetable"].ToString());
                    mItem.InitialUser = Convert.ToInt32(table.Rows[i]["initialuser"].ToString());

                    if (lockCards != null)
                    {
                        foreach (LockedCardsBE lockcard in lockCards)
                        {
                            // KeyId is compared as text with the board id. The first matching
                            // locked card wins.
                            if (lockcard.KeyId == mItem.Id.ToString())
                            {
                                mItem.LockDescription = lockcard.Description;
                                break;
                            }
                        }
                    }

                    // Takes the first zone with InitialValue <= id <= FinalValue. For example,
                    // board 15 with zones 1–10 and 11–30 falls in the second zone.
                    BoardZoneBE belongingZone = zones.FirstOrDefault(x => x.InitialValue <= mItem.Id
                        && !(x.FinalValue < mItem.Id));

                    // Boards that fall in no zone are always included. Boards in a zone are
                    // included only when that zone passes the terminal check.
                    if (belongingZone == null ||
                        Function.ValidateBoardEmployeePatternString(belongingZone.AuthorizedTerminals, IniFile.Terminal))
                    {
                        retVal.Add(mItem);
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Obtém o subtotal da mesa com o número passado como argumento.
        /// </summary>
        /// <param name="tableNumber">Número da mesa</param>
        /// <returns>Valor do subtotal</returns>
        public static decimal GetSubtotal(int tableNumber)
        {
            // se tax service none, tira o ivarate do preço para o total ficar sem ivaservice

            bool removeTaxRate = !Function.VerifyServiceTax(DbContexts.NetworkSync, tableNumber);

            // removeTaxRate is true when VerifyServiceTax is false for this table. The true
            // argument is passed on along with it.
            DocumentBodyBO dbprov = new DocumentBodyBO(DbContexts.NetworkSync);
            return dbprov.GetTableTotalWithDiscounts(tableNumber, true, removeTaxRate);
        }

        /// <summary>
        /// Obtém o desconto global da mesa com o número passado como argumento.
        /// </summary>
        /// <param name="tableNumber">Número da mesa</param>
        /// <returns>Valor do desconto global</returns>
        public static decimal GetGlobalDiscount(int tableNumber)
        {
            // Reads only the header (global) discount amount of the table's open document,
            // separately from the line discounts.
            DocumentBodyBO dbprov = new DocumentBodyBO(DbContexts.NetworkSync);
            return dbprov.GetTableHeaderDiscountAmount(tableNumber);
        }

        /// <summary>
        /// Works out the service tax for the given lines using the global service tax setting. The
        /// discount types collected by reference are thrown away.
        /// </summary>
        public static decimal GetServiceTax(List<DocumentBodyBE> bodysList)
        {
            List<String> discountTypes = new List<string>();
            SalesDocumentProvider sprov = new SalesDocumentProvider(DbContexts.NetworkSync);
            return sprov.GetServiceTaxOnList(bodysList, GlobalVars.GlobalServiceTax, false, ref discountTypes, false);
        }

        /// <summary>
        /// Reorders a table's lines so each child follows its parent. First it collects the
        /// top-level lines, then it inserts complements and deeper-level lines after their parents.
        /// Lines whose parent cannot be found are left out of the result.
        /// </summary>
        public static List<DocumentBodyBE> GetSortedList(List<DocumentBodyBE> bodyList)
        {
            // A null list gives null back, and GetBoardInfo then leaves Content unset.
            if (bodyList == null)
            {
                return null;
            }

            List<DocumentBodyBE> sortedList = new List<DocumentBodyBE>();

            foreach (DocumentBodyBE body in bodyList)
            {
                // A ComplementScreen line is skipped here only when another line shares its
                // SortKey. A lone ComplementScreen is treated like an ordinary line.
                if (body.ItemType == (int)ItemType.Complement ||
                (body.ItemType == (int)ItemType.ComplementScreen && bodyList.Count(x => x.SortKey == body.SortKey) != 1))
                {
                    continue;
                }

                // The top level is menus, pizzas, and any line with SortLevel 0 or 1. The && binds
                // tighter than ||, so the level range applies on its own.
                if (body.ItemType == (int)ItemType.Menu ||
                    body.ItemType == (int)ItemType.Pizza ||
                    body.SortLevel <= 1 && body.SortLevel >= 0)
                {
                    sortedList.Add(body);
                }
            }

            // The second pass keeps the original order of the source list, so children are
            // attached in the order they were recorded.
            foreach (DocumentBodyBE body in bodyList)
            {
                if (body.ItemType == (int)ItemType.Complement || body.ItemType == (int)ItemType.ComplementScreen)
                {
                    // Finds the last line already placed with the same SortKey but a different
                    // item. Inserting after it keeps sibling complements in their original order.
                    // For example, [Menu k1] plus complements C1 and C2 give Menu, C1, C2.
                    int composition =
                        sortedList.FindLastIndex(
                            x => x.SortKey == body.SortKey && x.ItemKeyId != body.ItemKeyId);
                    // A complement with no matching parent is dropped. A lone ComplementScreen
                    // placed in the first pass finds only itself and is not added twice.
                    if (composition >= 0)
                    {
                        sortedList.Insert(composition + 1, body);
                    }
                    
                }
                else if (body.ItemType != (int)ItemType.Menu && body.ItemType != (int)ItemType.Pizza)
                {
                    // Only lines outside levels 0–1 are placed here. Lines in that range were
                    // already handled in the first pass.
                    if (body.SortLevel > 1 || body.SortLevel < 0)
                    {
                        int composition =
                            sortedList.FindLastIndex(x => x.SortLevel == body.SortLevel);
                        if (composition >= 0)
                        {
                            sortedList.Insert(composition + 1, body);
                        }
                    }
                }
            }

            return sortedList;
        }

        /// <summary>
        /// Obtém todas as informações sobre determinada mesa, sendo no formato BoardInfo e para ser divulgada no mobile.
        /// </summary>
        /// <param name="boardId">Número da mesa</param>
        /// <param name="requestType">Indica se é para o envio de cozinha ou o conteúdo da mesa</param>
        /// <returns>Conteúdo da mesa no formato BoardInfo</returns>
        public static BoardInfo GetBoardInfo(int boardId, RequestType requestType, bool releaseLock = true, bool allowReentrantLock = true)
        {
            // Asks for a mobile virtual terminal id, which identifies the board lock taken and
            // released in the overload below.
            int virtualTerminalId = VirtualTerminalBO.GetInstance().RequestVirtualTerminal(EnumVirtualTerminalType.Mobile);

            return GetBoardInfo(boardId, requestType, virtualTerminalId, releaseLock, allowReentrantLock);
        }

        /// <summary>
        /// Locks the board and reads its lines. With Cooking it also works out totals and the table
        /// location. The lock is released on failure, and on success unless releaseBoardLock is
        /// false; in that case the caller has to clear it for this virtual terminal.
        /// </summary>
        public static BoardInfo GetBoardInfo(int boardId, RequestType requestType, int virtualTerminalId, bool releaseBoardLock = true, bool allowReentrantLock = true)
        {
            // Board numbers above the configured maximum are rejected before any database access
            // or locking.
            if (boardId > GlobalVars.GlobalMaxBoardNumber)
            {
                throw new MobileException(700, boardId);
            }

            SaleZoneAreaObjectBO saleZoneProv = new SaleZoneAreaObjectBO(DbContexts.NetworkSync);
            var tableManager = new TableManager(DbContexts.NetworkSync);

            // An inactive board is rejected before a missing row is created, so TouchTable is
            // never called for it.
            if (saleZoneProv.IsBoardInactive(boardId))
            {
                throw new MobileException(820, boardId);
            }

            // Creates the board record on first access, so an unused table number within range can
            // still be opened.
            if (!saleZoneProv.Exists(boardId))
            {
                saleZoneProv.TouchTable(boardId);
            }

            // Taken outside the try, so if locking fails the finally block does not run and there
            // is nothing to release.
            Util.MobileOrders.MobileOperationsCommon.MarkBoardExclusivityIfLockAreEnabled(
                tableManager, boardId, virtualTerminalId, string.Empty, false, allowReentrantLock);

            BoardInfo aux;
            try
            {
                DocumentBodyBO docProv = new DocumentBodyBO(DbContexts.NetworkSync);
                OrderStatusBO statusProv = new OrderStatusBO(DbContexts.NetworkSync);
                SalesDocumentProvider sprov = new SalesDocumentProvider(DbContexts.NetworkSync);
                // Reads the open document lines from the TmpDocumentsTables table for this board,
                // already in parent-then-child order.
                List<DocumentBodyBE> bodyList =
                    GetSortedList(sprov.GetAllDocumentBody(
                        "TmpDocumentsTables",
                        boardId,
                        null));

                // Completion state is looked up line by line, and only for table-content requests
                // on MySQL.
                bool calculateIsComplete = requestType == RequestType.TableContent
                    && IniFile.DbType == DatabaseType.MySql;

                SaleZoneAreaObjectBE entity = saleZoneProv.DbSelect(boardId);

                aux = new BoardInfo();
                aux.Id = boardId;
                

                if (bodyList != null)
                {
                    aux.Content = new List<MobileOrder>();
                    // The service tax ratio is set only when the board has lines. An empty line
                    // list still gives a Content list with no entries.
                    aux.ServiceTaxRatio = docProv.GetServiceTaxRatio(entity, true);
                    
                    for (int i = 0; i < bodyList.Count; i++) // send the body list
                    {
                        DocumentBodyBE detail = bodyList[i];

                        // Eco-tax lines of the informative or undeductable kind are not sent.
                        // GetContentPosition has to skip exactly the same lines so that positions
                        // stay aligned.
                        if(GlobalVars.GlobalDictionaryItems.ContainsKey(detail.ItemKeyId) && (GlobalVars.GlobalDictionaryItems[detail.ItemKeyId].IsInformativeEcoTax() || GlobalVars.GlobalDictionaryItems[detail.ItemKeyId].IsUndeductableEcoTax())) 
                        {
                            continue;
                        }

                        MobileOrder bodyItem = new MobileOrder();
                        bodyItem.Quantity = detail.Quantity;
                        bodyItem.ItemType = detail.ItemType;
                        bodyItem.ItemId = detail.ItemKeyId;
                        bodyItem.Guid = detail.Guid.ToString();
                        bodyItem.ParentGuid = detail.ParentGuid.ToString();
                        bodyItem.Employee = detail.CreationUserId;
                        // CreationDate is given as both arguments to the Unix conversion.
                        bodyItem.Time = RalnoRa.Utils.Extensions.ToUnix(detail.CreationDate, detail.CreationDate);

                        

                        decimal retailPrice;
                        retailPrice = detail.RetailPrice;

                        decimal discount_Line;
                        // Discount is text. If it does not parse, the line discount is zero.
                        decimal.TryParse(detail.Discount, out discount_Line);

                        // A referenced credit note is sent with a negative price and no discount.
                        // For example, quantity 2 at 5.00 gives a price of -5.00 and a total of
                        // -10.00.
                        if (detail.ItemType == (int)ItemType.ReferencedCreditNote)
                        {
                            bodyItem.Price = -retailPrice;
                            bodyItem.LineDiscount = 0;
                            bodyItem.Total = bodyItem.Quantity * bodyItem.Price;
                        }
                        else
                        {
                            bodyItem.Price = retailPrice;
                            bodyItem.LineDiscount = discount_Line;
                            bodyItem.Total = detail.Total;
                        }

                        


                        // Each line with a positive DiscountValue overwrites the ratio, so the
                        // last such line wins.
                        if (detail.DiscountValue > 0)
                        {
                            aux.HeaderDiscountRatio = detail.DiscountValue;
                        }

                        if ((detail.ItemType == (int)ItemType.Composition || detail.ItemType == (int)ItemType.OldComposition)
                            && bodyList.Any(x => x.SortKey == detail.SortKey && x.ItemKeyId != detail.ItemKeyId))
                        {
                            // A composition points to the first line in the sorted list that
                            // shares its SortKey with a different item. That is the line it
                            // belongs to.
                            bodyItem.ParentPosition = bodyList.FindIndex(x => x.SortKey == detail.SortKey && x.ItemKeyId != detail.ItemKeyId);

                            // Old compositions whose key starts with an underscore are sent as
                            // free text, with no item id.
                            if (detail.ItemKeyId.StartsWith("_") && detail.ItemType == (int)ItemType.OldComposition)
                            {
                                bodyItem.ItemId = null;
                                bodyItem.AdditionalInfo = detail.ItemDescription;
                            }
                        }
                        else if (detail.ItemType != (int)ItemType.Quantity &&
                            detail.ItemType != (int)ItemType.OldSubQuantity &&
                            detail.ItemType != (int)ItemType.OldGeneratedSubItemQuantity)
                        {
                            // The second Any always matches the line itself, so in effect the test
                            // is: it shares a SortKey with another item, or its SortLevel is
                            // outside 0–1.
                            if (bodyList.Any(x => x.SortKey == detail.SortKey && x.ItemKeyId != detail.ItemKeyId) || bodyList.Any(x => x.SortLevel == detail.SortLevel) && (detail.SortLevel > 1 || detail.SortLevel < 0))
                            {
                                // The parent is the first quantity-type line at the same
                                // SortLevel. If there is none, FindIndex returns -1 and the line
                                // counts as having no parent.
                                bodyItem.ParentPosition = bodyList.FindIndex(x => x.SortLevel == detail.SortLevel && (x.ItemType == (int)ItemType.Quantity || x.ItemType == (int)ItemType.OldSubQuantity || x.ItemType == (int)ItemType.OldGeneratedSubItemQuantity));
                            }
                            else
                            {
                                bodyItem.ParentPosition = -1;
                            }
                        }
                        else
                        {
                            bodyItem.ParentPosition = -1;
                        }

                        if (bodyItem.ParentPosition != -1)
                        {
                            // Ratio is the child's quantity per parent unit, rounded. For example,
                            // 6 of a child under a parent of quantity 2 gives 3. It has to be
                            // worked out before the index is remapped below.
                            bodyItem.Ratio = (int)Math.Round(bodyItem.Quantity / bodyList[bodyItem.ParentPosition].Quantity);
                            // Converts the sorted-list index into an index in Content. For
                            // example, a parent at index 4 with one hidden eco-tax line before it
                            // becomes 3.
                            bodyItem.ParentPosition = GetContentPosition(bodyList, bodyItem.ParentPosition);
                        }

                        if (calculateIsComplete)
                        {
                            bodyItem.Completed = statusProv.IsCompleted(detail.Guid);
                        }

                        // An item missing from the cache counts as charged, because the null falls
                        // back to true and is then negated to false.
                        bodyItem.IsServiceTaxFree = !(GlobalVars.GlobalListItemBE.FirstOrDefault(x => x.KeyId == detail.ItemKeyId)
                            ?.ServiceTxAuto ?? true);

                        aux.Content.Add(bodyItem);
                    }
                }

                if (requestType == RequestType.Cooking)
                {
                    // Starts from the discounted subtotal and subtracts the totals of lines whose
                    // item key is the literal 9017.
                    decimal total = GetSubtotal(boardId);
                    total -= (bodyList ?? new List<DocumentBodyBE>()).Where(x => x.ItemKeyId == "9017").Sum(x => x.Total);
                    aux.Total = total;
                    aux.GlobalDiscount = GetGlobalDiscount(boardId);
                    // The credit value is capped at the current total. For example, a total of 10
                    // with credit notes worth 15 leaves 0, not -5.
                    decimal creditNoteValue = (bodyList ?? new List<DocumentBodyBE>()).Where(x => x.ItemType == (int)ItemType.ReferencedCreditNote)
                        .Sum(x => x.Quantity * x.RetailPrice);
                    if (creditNoteValue > aux.Total)
                    {
                        creditNoteValue = aux.Total;
                    }

                    aux.Total -= creditNoteValue;

                    // The location is filled only when the first phrase is required. The second
                    // slot is set only when the second phrase is required too, and stays 0
                    // otherwise.
                    if (GlobalVars.GlobalTranslateConfigLangBE.FirstPhraseRequired)
                    {
                        SaleZoneAreaObjectBE board = saleZoneProv.DbSelect(boardId);
                        if (board != null)
                        {
                            aux.TableLocation = new int[2];
                            aux.TableLocation[0] = board.SaleZoneAreaObjectId1;
                            if (GlobalVars.GlobalTranslateConfigLangBE.SecoundPhraseRequired)
                            {
                                aux.TableLocation[1] = board.SaleZoneAreaObjectId2;
                            }
                        }
                    }
                }
            }
            catch
            {
                // Any failure forces the lock to be released, even when the caller asked to keep
                // it, before the exception is rethrown.
                releaseBoardLock = true;
                throw;
            }
            finally
            {
                if (releaseBoardLock)
                {
                    tableManager.MarkBoardExclusivityClearLocksIfLocksAreEnabled(virtualTerminalId);
                }
            }

            return aux;
        }

        /// <summary>
        /// Counts the lines before bodyIndex that are sent to Content, using the same eco-tax test
        /// as the main loop. The count equals the position in Content.
        /// </summary>
        private static int GetContentPosition(List<DocumentBodyBE> bodyList, int bodyIndex)
        {
            return bodyList.Take(bodyIndex).Count(x => !(GlobalVars.GlobalDictionaryItems.ContainsKey(x.ItemKeyId)
                && (GlobalVars.GlobalDictionaryItems[x.ItemKeyId].IsInformativeEcoTax() || GlobalVars.GlobalDictionaryItems[x.ItemKeyId].IsUndeductableEcoTax())));
        }

        /// <summary>
        /// Protocol version 2 uses the client's search mode. Any other version falls back to the
        /// plain text search.
        /// </summary>
        public static List<MobileEntity> GetEntities(GetCustomerInfoMessage getCustomerInfoMessage)
        {
            int entitySearchProtocolVersionSupportByMobile = 2;

            if (getCustomerInfoMessage.ProtocolVersion == entitySearchProtocolVersionSupportByMobile)
            {
                return GetEntitiesFromSearchType(getCustomerInfoMessage);
            }
            else
            {
                return GetEntitiesFromText(getCustomerInfoMessage.Text);
            }
        }

        /// <summary>
        /// Matches the VAT number or the name against the text, ignoring case. It returns at most
        /// 20 entities in cache order. A null cache gives an empty list.
        /// </summary>
        private static List<MobileEntity> GetEntitiesFromText(string text)
        {
            return (GlobalVars.GlobalListEntity ?? new List<Entity>())
                            .Where(e =>
                            {
                                // VAT matching uses ordinal comparison, while name matching uses
                                // invariant-culture comparison.
                                var vatContainsText = StringUtils.Contains(e.Vat, text, StringComparison.OrdinalIgnoreCase);
                                var nameContainsText = StringUtils.Contains(e.Name, text, StringComparison.InvariantCultureIgnoreCase);
                                return vatContainsText || nameContainsText;
                            })
                            .Take(20)
                            .Select(MobileEntity.Transform)
                            .ToList();
        }

        private static List<MobileEntity> GetEntitiesFromSearchType(GetCustomerInfoMessage getCustomerInfoMessage)
        {
            string searchValue = getCustomerInfoMessage.Text;

            Func<Entity, bool> entityTextComparator;
            switch (getCustomerInfoMessage.SearchMode)
            {
                case CustomerDataSearchMode.Both:
                    // Both matches VAT or name, VatNumberOnly matches VAT only, and any other mode
                    // matches nothing, so it returns an empty list.
                    entityTextComparator = e =>
                    {
                        var vatContainsText = StringUtils.Contains(e.Vat, searchValue, StringComparison.InvariantCultureIgnoreCase);
                        var nameContainsText = StringUtils.Contains(e.Name, searchValue, StringComparison.InvariantCultureIgnoreCase);
                        return vatContainsText || nameContainsText;
                    };
                    break;
                case CustomerDataSearchMode.VatNumberOnly:
                    entityTextComparator = e => StringUtils.Contains(e.Vat, searchValue, StringComparison.InvariantCultureIgnoreCase);
                    break;
                default:
                    entityTextComparator = _ => false;
                    break;
            }

            // The result is capped at 20, like the text search.
            return (GlobalVars.GlobalListEntity ?? new List<Entity>())
                .Where(entityTextComparator)
                .Take(20)
                .Select(MobileEntity.Transform)
                .ToList();
        }

        public static List<MobileServerSettings> GetMobileServerSettings()
        {
            // A new list on every call, so settings never pile up across requests. The calls that
            // follow decide the order of the keys.
            _mobileServerSettings = new List<MobileServerSettings>();
            AddMobileCurrencySettings();
            AddTerminalConfigurationSettings();
            AddTranslateConfigurationSettings();

            // Optional flags are added only when they are on, so a missing key means the feature
            // is off.
            if (GlobalVars.GlobalInboxConfigBE.ActivateInbox)
            {
                _mobileServerSettings.Add(new MobileServerSettings("usemessagesystem", "1"));
            }

            AddOnlineOrderSettings();

            AddSuggestedTipSettings();
            bool limitSettings = false;

            // GetMobileUsers rebuilds the whole user list, images included, only to read
            // CanChangeSettings.
            foreach (MobileUser user in GetMobileUsers())
            {
                if (!user.CanChangeSettings)
                {
                    // A single listed user without the modify-settings permission turns on
                    // limitsettingsaccess. With no users listed, it stays 0.
                    limitSettings = true;
                }
            }

            _mobileServerSettings.Add(new MobileServerSettings(
                key: "limitsettingsaccess",
                value: limitSettings ? "1" : "0"));

            AddMobileDeviceColorSettings();
            AddBarcodeParametersSettings();

            return _mobileServerSettings;
        }

        /// <summary>
        /// Confirmation is needed if either source asks for it: digital-menu ordering with
        /// confirmation on, or QR-code orders that require confirmation. A null config counts as
        /// off.
        /// </summary>
        private static void AddOnlineOrderSettings()
        {
            var isCustomerOrderOnDigitalMenuWithConfirmation =
               GlobalVars.GlobalAirMenuConfig != null
               && GlobalVars.GlobalAirMenuConfig.AllowCustomerOrderOnDigitalMenu
               && GlobalVars.GlobalAirMenuConfig.CustomerOrderOnDigitalMenuConfirmation;

            var isPediZAPWithConfirmation =
                GlobalVars.GlobalPediZapConfig != null
                && GlobalVars.GlobalPediZapConfig.RequireConfirmationForQrCodeOrders;

            if (isCustomerOrderOnDigitalMenuWithConfirmation || isPediZAPWithConfirmation)
            {
                _mobileServerSettings.Add(new MobileServerSettings("customerorderondigitalmenuconfirmation", "1"));
            }
        }

        /// <summary>
        /// All nine weight, value and total-value barcode parameters are always sent, read from the
        /// terminal's ini values.
        /// </summary>
        private static void AddBarcodeParametersSettings()
        {
            _mobileServerSettings.Add(new MobileServerSettings("WeightBarcodeChars", IniFile.WBarcodeChars.ToString()));
            _mobileServerSettings.Add(new MobileServerSettings("WeightChars", IniFile.WeightChars.ToString()));
            _mobileServerSettings.Add(new MobileServerSettings("WeightDecimalPosition", IniFile.WDecimalPosition.ToString()));
            _mobileServerSettings.Add(new MobileServerSettings("ValueBarcodeChars", IniFile.VBarcodeChars.ToString()));
            _mobileServerSettings.Add(new MobileServerSettings("ValueChars", IniFile.ValueChars.ToString()));
            _mobileServerSettings.Add(new MobileServerSettings("ValueDecimalPosition", IniFile.VDecimalPosition.ToString()));
            _mobileServerSettings.Add(new MobileServerSettings("TotalValueBarcodeChars", IniFile.TVBarcodeChars.ToString()));
            _mobileServerSettings.Add(new MobileServerSettings("TotalValueChars", IniFile.TValueChars.ToString()));
            _mobileServerSettings.Add(new MobileServerSettings("TotalValueDecimalPosition", IniFile.TVDecimalPosition.ToString()));
        }

        private static void AddMobileDeviceColorSettings()
        {
            // Loads the general XDOrders configuration from the database on each call and sends
            // its five background colours.
            var config = new XDOrdersGeneralConfigBE();
            new ConfigProvider(DbContexts.NetworkSync).Get(config);

            _mobileServerSettings.Add(new MobileServerSettings("color1", config.BackgroundColor1));
            _mobileServerSettings.Add(new MobileServerSettings("color2", config.BackgroundColor2));
            _mobileServerSettings.Add(new MobileServerSettings("color3", config.BackgroundColor3));
            _mobileServerSettings.Add(new MobileServerSettings("color4", config.BackgroundColor4));
            _mobileServerSettings.Add(new MobileServerSettings("color5", config.BackgroundColor5));
        }
        /// <summary>
        /// The tip flag is sent whenever the feature can be used. The percentage is sent only when
        /// it is also above zero.
        /// </summary>
        private static void AddSuggestedTipSettings()
        {
            if (GlobalVars.CanUseSuggestedTip)
            {
                _mobileServerSettings.Add(new MobileServerSettings("canusesuggestedtip", "1"));
            }

            if (GlobalVars.CanUseSuggestedTip && GlobalVars.GlobalXConfigBE.OtherConfigurations.SuggestedTipPercent > 0)
            {
                // The decimal comma is turned into a dot so the client gets one format. For
                // example, 12,5 becomes 12.5.
                _mobileServerSettings.Add(new MobileServerSettings("suggestedtipvalue", GlobalVars.GlobalXConfigBE.OtherConfigurations.SuggestedTipPercent.ToString().Replace(",", ".")));
            }
        }

        /// <summary>
        /// Phrase texts are sent only when not empty. The required flags are sent only when true.
        /// </summary>
        private static void AddTranslateConfigurationSettings()
        {
            if (!string.IsNullOrEmpty(GlobalVars.GlobalTranslateConfigLangBE.OriginalPhrase))
            {
                _mobileServerSettings.Add(new MobileServerSettings("translateconfigoriginalphrase", GlobalVars.GlobalTranslateConfigLangBE.OriginalPhrase));
            }
            if (!string.IsNullOrEmpty(GlobalVars.GlobalTranslateConfigLangBE.FirstPhrase))
            {
                _mobileServerSettings.Add(new MobileServerSettings("translateconfigfirstphrase", GlobalVars.GlobalTranslateConfigLangBE.FirstPhrase));
            }
            if (!string.IsNullOrEmpty(GlobalVars.GlobalTranslateConfigLangBE.SecoundPhrase))
            {
                _mobileServerSettings.Add(new MobileServerSettings("translateconfigsecondtphrase", GlobalVars.GlobalTranslateConfigLangBE.SecoundPhrase));
            }

            if (GlobalVars.GlobalTranslateConfigLangBE.FirstPhraseRequired)
            {
                _mobileServerSettings.Add(new MobileServerSettings("translateconfigfirstphraserequired", "1"));
            }
            if (GlobalVars.GlobalTranslateConfigLangBE.SecoundPhraseRequired)
            {
                _mobileServerSettings.Add(new MobileServerSettings("translateconfigsecondtphraserequired", "1"));
            }
        }

        /// <summary>
        /// Per-terminal flags from the ini configuration, plus a licence check for SibsSmartPos
        /// integration.
        /// </summary>
        private static void AddTerminalConfigurationSettings()
        {
            if (IniFile.TerminalConfiguration.UnlimitedNumberTables)
            {
                _mobileServerSettings.Add(new MobileServerSettings("allowunknowntables", "1"));
            }

            if (IniFile.TerminalConfiguration.AskNumberPersons)
            {
                _mobileServerSettings.Add(new MobileServerSettings("asknumberpersons", "1"));
            }

            if (IniFile.TerminalConfiguration.TerminalMisc.AlwaysAskAlternativeTable)
            {
                _mobileServerSettings.Add(new MobileServerSettings("alwaysaskalternativetable", "1"));
            }

            if (IniFile.TerminalConfiguration.TerminalMisc.UseShortDescription)
            {
                _mobileServerSettings.Add(new MobileServerSettings("useshortdescription", "1"));
            }

            if (SolroMex.IsModuleActive(LicenseModules.SibsSmartPos))
            {
                _mobileServerSettings.Add(new MobileServerSettings("sibssmartposintegration", "1"));
            }

            // Always sent, as 1 or 0, so the client gets an explicit value either way.
            _mobileServerSettings.Add(new MobileServerSettings("assigntomenu", IniFile.TerminalConfiguration.TerminalMisc.AssignToMenu ? "1" : "0"));

            // Reloads the cancellation reasons from the database before the check below, so the
            // list sent is current.
            MainWindow.LoadGlobalListReasonsCancellation(DbContexts.NetworkSync);

            // Sent as a JSON array only when reasons are enabled for the terminal and at least one
            // exists.
            if (IniFile.TerminalConfiguration.ReasonsCancellation && GlobalVars.GlobalListReasonsCancellation.Any())
            {
                var mSetting = new MobileServerSettings("cancellationreasons", JsonConvert.SerializeObject(GlobalVars.GlobalListReasonsCancellation));
                _mobileServerSettings.Add(mSetting);
            }
        }

        /// <summary>
        /// Sent first in the list. The symbol position is sent as the text of its value.
        /// </summary>
        private static void AddMobileCurrencySettings()
        {
            _mobileServerSettings.Add(new MobileServerSettings("currencysymbol", GlobalVars.GlobalActualCurrency.Symbol));
            _mobileServerSettings.Add(new MobileServerSettings("currencyposition", GlobalVars.GlobalActualCurrency.SymbolPosition.ToString()));
        }

        /// <summary>
        /// Builds one unread UpdateNeeded inbox message per item that is unavailable for board
        /// documents. The messages are returned to the caller and not stored here.
        /// </summary>
        public static List<InboxBE> NotifyOfItemsChanges()
        {
            var retVal = new List<InboxBE>();

            foreach (ItemBE b in GlobalVars.GlobalListItemBE.Where(x => x.IsUnavailableTo(EDocumentType.BoardDocument)))
            {
                InboxBE aux = new InboxBE();
                aux.CreationDate = DateTime.Now;
                aux.MessageType = InboxBE.InboxMessageType.UpdateNeeded;
                aux.MessageStatus = InboxBE.InboxMessageStatus.Unread;

                // Only the availability fields are filled, so the client can update just those on
                // an item it already has.
                MobileItem itemAux = new MobileItem();
                itemAux.Id = b.KeyId;
                itemAux.RestrictedAvailability = b.RestrictedAvailability;
                itemAux.UnavailableUntil = b.UnavailableUntil.ToUnix();

                // The message text is the prefix MobileItem followed by indented JSON with
                // camelCase property names.
                aux.Message = "MobileItem" + JsonConvert.SerializeObject(itemAux, Newtonsoft.Json.Formatting.Indented, new JsonSerializerSettings { ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver() });

                retVal.Add(aux);
            }

            return retVal;
        }

        /// <summary>
        /// A new RobotManager reads all robot configurations from the database on each request.
        /// </summary>
        private static List<RobotConfiguration> GetRobotConfigurations()
        {
            return new RobotManager(DbContexts.NetworkSync).GetAll();
        }
    }
}
