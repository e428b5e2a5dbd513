/*
 * Builds the product half of the delivery dialog: a search bar with a price toggle, a scrollable
 * tile grid of product groups and products, an observations strip, and a bottom row with totals
 * and the cancel and payment buttons. FillTableProducts rebuilds the grid from the global item and
 * group lists. It either browses the children of one group or filters by text, and a filter that
 * resolves through GetItemFromValuedBarcodeType adds that item straight to listT2Products. The
 * price toggle refills the grid in whichever mode is active, chosen from menuComboKeyId,
 * menuComboFamiId and pizzaKeyId, and flips showPriceProduct. CreateProducts must build
 * labelT2TitleProducts and tableT2Products before its first FillTableProducts call, because that
 * call writes to both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.PosDevices;
using Action = System.Action;

namespace XRest
{
    public partial class DeliveryUI : Dialog, IIcBoxListener
    {
        /// <summary>
        /// Builds the title, search entry, find, clear and price buttons and the product grid, then
        /// packs the search row (fixed height) and the grid row (expanding) into the given vbox.
        /// </summary>
        private void CreateProducts(VBox vbox)
        {
            //Root
            this.labelT2TitleProducts = new Label(Language.Translate(20074));
            this.labelT2TitleProducts.SetAlignment(0, 0.5f);
            this.labelT2TitleProducts.ModifyFont(Pango.FontDescription.FromString("Sans 12"));

            //Search bar
            this.entryT2ProductName = new Entry();
            // Focusing the entry calls ActivateKeyboard; each key release goes to
            // OnEntryProductKeyRelease.
            this.entryT2ProductName.FocusInEvent += this.ActivateKeyboard;
            this.entryT2ProductName.HeightRequest = ViewUtils.scaleHeight(40);
            this.entryT2ProductName.KeyReleaseEvent += this.OnEntryProductKeyRelease;

            XDctrButtonWT btnT2FindProduct = new XDctrButtonWT(ButtonType.Pencil);
            btnT2FindProduct.Name = "TabOrderBtnFind";
            btnT2FindProduct.HeightRequest = ViewUtils.scaleHeight(30);
            btnT2FindProduct.Text = "";
            btnT2FindProduct.Clicked += delegate
            {
                this.ActionFindProduct();
            };

            btnT2ClearProducts = new XDctrButtonWT(ButtonType.Delete);
            btnT2ClearProducts.Name = "TabOrderBtnT2ClearProducts";
            btnT2ClearProducts.Text = Language.Translate(20208);
            // The clear button is wired to the handler named btnT3ClearProductsClicked.
            btnT2ClearProducts.Clicked += this.btnT3ClearProductsClicked;

            // The price toggle shows the current currency symbol. Its starting colour reflects
            // showPriceProduct at creation time: green when prices are shown, grey when not.
            XDctrButtonWT xdBtnShowPrice = new XDctrButtonWT(null, GlobalVars.GlobalActualCurrency.Symbol);
            xdBtnShowPrice.Name = "TabOrderBtnShowPrice";

            xdBtnShowPrice.ModifyFont(Pango.FontDescription.FromString("Sans 25"));
            if (this.showPriceProduct == true)
            {
                xdBtnShowPrice.LabelBackground = new Gdk.Color(62, 145, 0);
            }
            else
            {
                xdBtnShowPrice.LabelBackground = new Gdk.Color(150, 150, 150);
            }

            xdBtnShowPrice.WidthRequest = ViewUtils.scale(50);
            // Reads the current flag, refills the grid in the opposite mode, and only then updates
            // the colour and flag. The branch follows what the grid currently shows: a
            // menuComboKeyId other than "0" with an empty menuComboFamiId means menu combo groups;
            // with a non-empty menuComboFamiId it means products of a menu group; a pizzaKeyId
            // other than "0" means pizza groups; otherwise it is the plain product grid.
            xdBtnShowPrice.Clicked += delegate (XDctrButtonWT button)
            {
                if (this.showPriceProduct == true)
                {
                    if (this.menuComboKeyId != "0" && this.menuComboFamiId == "") //// BUSCANDO GRUPOS DE MENU
                    {
                        this.FillTableProductsMenuCombo(this.menuComboKeyId, this.menuComboLevel, this.entryT2ProductName.Text);
                    }
                    else if (this.menuComboKeyId != "0" && this.menuComboFamiId != "") //// BUSCANDO PRODUCTOS DE LOS GRUPOS DEL MENU
                    {
                        this.FillTableProductsMenuGroup(this.menuComboKeyId, this.lastMenuComboGroup, this.entryT2ProductName.Text);
                    }
                    else if (this.pizzaKeyId != "0")
                    {
                        this.FillTableProductsPizzaGroups(this.pizzaType, this.entryT2ProductName.Text, false);
                    }
                    else
                    {
                        // Turning prices off here still shows them if
                        // _deliveryConfiguration.IsShowPrice is set, because FillTableProducts
                        // forces showPrice to true in that case.
                        this.FillTableProducts(this.lastProductGroup, this.lastProductFilter);
                    }
                    xdBtnShowPrice.LabelBackground = new Gdk.Color(150, 150, 150);
                    this.showPriceProduct = false;
                }
                else
                {
                    if (this.menuComboKeyId != "0" && this.menuComboFamiId == "") //// BUSCANDO GRUPOS DE MENU
                    {
                        this.FillTableProductsMenuCombo(this.menuComboKeyId, this.menuComboLevel, this.entryT2ProductName.Text, true);
                    }
                    else if (this.menuComboKeyId != "0" && this.menuComboFamiId != "") //// BUSCANDO PRODUCTOS DE LOS GRUPOS DEL MENU
                    {
                        this.FillTableProductsMenuGroup(this.menuComboKeyId, this.lastMenuComboGroup, this.entryT2ProductName.Text, true);
                    }
                    else if (this.pizzaKeyId != "0")
                    {
                        this.FillTableProductsPizzaGroups(this.pizzaType, this.entryT2ProductName.Text, true);
                    }
                    else
                    {
                        this.FillTableProducts(this.lastProductGroup, this.lastProductFilter, true);
                    }
                    xdBtnShowPrice.LabelBackground = new Gdk.Color(62, 145, 0);
                    this.showPriceProduct = true;
                }
            };

            //Products Grid
            this.tableT2Products = new Gtk.Table(4, 6, true);
            this.tableT2Products.RowSpacing = 1;
            this.tableT2Products.ColumnSpacing = 1;

            // The grid scrolls vertically only, since its width is fixed at six columns.
            Gtk.ScrolledWindow scrolled2 = new Gtk.ScrolledWindow();
            scrolled2.AddWithViewport(this.tableT2Products);
            scrolled2.HscrollbarPolicy = PolicyType.Never;
            scrolled2.VscrollbarPolicy = PolicyType.Automatic;

            // The initial fill uses idParent 0 with no filter, so it shows only groups whose
            // IdParent is 0. The product condition needs GroupId 0 and GroupId not 0 at once, so
            // no products appear and the fractionated controls start disabled.
            this.FillTableProducts(0, "");

            //Search Fields
            HBox hBoxSearchBar = new HBox();
            hBoxSearchBar.PackStart(this.labelT2TitleProducts, false, false, 3);
            hBoxSearchBar.PackStart(this.entryT2ProductName, true, true, 3);
            hBoxSearchBar.PackStart(btnT2FindProduct, false, false, 3);
            hBoxSearchBar.PackStart(btnT2ClearProducts, false, false, 3);
            hBoxSearchBar.PackStart(xdBtnShowPrice, false, false, 0);

            //Products Grid
            HBox hBoxTableProdutcs = new HBox();
            Frame frame = new Frame();
            frame.Add(scrolled2);
            // The empty labels on each side of the frame act as non-expanding spacers, while the
            // frame takes the remaining width.
            hBoxTableProdutcs.PackStart(new Label(), false, false, 0);
            hBoxTableProdutcs.PackStart(frame, true, true, 0);
            hBoxTableProdutcs.PackStart(new Label(), false, false, 0);

            //Finish
            vbox.PackStart(hBoxSearchBar, false, false, 5);
            vbox.PackStart(hBoxTableProdutcs, true, true, 0);
        }

        /// <summary>
        /// Builds the observations search row and a one-row grid of observations for the last added
        /// item, and packs both without vertical expansion.
        /// </summary>
        void CreateObservations(VBox vbox)
        {
            //Root
            Gtk.Label labelTitleObservations = new Label(Language.Translate(827));
            labelTitleObservations.SetAlignment(0, 0.5f);
            labelTitleObservations.ModifyFont(Pango.FontDescription.FromString("Sans 12"));

            //Search bar
            this.entryT2Observation = new Entry();
            this.entryT2Observation.FocusInEvent += this.ActivateKeyboard;
            this.entryT2Observation.HeightRequest = ViewUtils.scaleHeight(40);
            this.entryT2Observation.KeyReleaseEvent += this.OnEntryObservationKeyRelease;
            // Observation text is limited to 200 characters.
            this.entryT2Observation.MaxLength = 200;

            // The add button loads add.png from the page configuration image path at the scaled
            // size and hands clicks to AddObservationToMyProducts.
            XDctrButtonWT but = new XDctrButtonWT(new Gdk.Pixbuf(Constant.PathImagePageConfig + "add.png", ViewUtils.scale(45), ViewUtils.scaleHeight(30)), "");
            but.Name = "btnAddObs";
            but.SetSizeRequest(ViewUtils.scale(45), ViewUtils.scaleHeight(30));
            but.ebImage.WidthRequest = ViewUtils.scale(45);
            but.Clicked += this.AddObservationToMyProducts;
            but.Sensitive = true;
            but.Text = string.Empty;

            // This button opens the virtual keyboard through OpenKeyboard.
            XDctrButtonWT tn = new XDctrButtonWT(ButtonType.VirtualKeyboard);
            tn.Clicked += this.OpenKeyboard;

            XDctrButtonWT btnAddObservation = new XDctrButtonWT(ButtonType.Pencil);
            btnAddObservation.Text = "";
            // Refreshes the observation grid for lastItemAdded, filtered by the entry text. An
            // empty entry leaves the grid as it is.
            btnAddObservation.Clicked += delegate (XDctrButtonWT button)
            {
                if (!string.IsNullOrEmpty(entryT2Observation.Text))
                {
                    this.FillTableObservations(this.lastItemAdded, entryT2Observation.Text);
                }
            };

            //Products Grid
            this.tableT2Observations = new Gtk.Table(1, 6, true);
            this.tableT2Observations.RowSpacing = 0;
            this.tableT2Observations.ColumnSpacing = 1;

            XDctrButtonWT btnClearObservations = new XDctrButtonWT(ButtonType.Cancel);
            btnClearObservations.Name = "TabOrderBtnClearObservations";
            btnClearObservations.Text = Language.Translate(10751);
            // Clearing refills the grid unfiltered for the same item and then empties the entry.
            btnClearObservations.Clicked += delegate (XDctrButtonWT button)
            {
                this.FillTableObservations(this.lastItemAdded, "");
                this.entryT2Observation.Text = "";
            };

            // The first fill has no item selected and no filter.
            this.FillTableObservations(null, "");

            //Search Fields
            HBox hBoxSearchBar = new HBox();
            hBoxSearchBar.PackStart(labelTitleObservations, false, false, 3);
            hBoxSearchBar.PackStart(this.entryT2Observation, true, true, 3);
            hBoxSearchBar.PackStart(but, false, false, 3);
            hBoxSearchBar.PackStart(tn, false, false, 3);
            hBoxSearchBar.PackStart(btnAddObservation, false, false, 5);
            hBoxSearchBar.PackStart(btnClearObservations, false, false, 0);

            //Observations Grid
            HBox hBoxTableProdutcs = new HBox();
            ScrolledWindow scrolled1 = new ScrolledWindow();
            scrolled1.AddWithViewport(this.tableT2Observations);
            scrolled1.HscrollbarPolicy = PolicyType.Automatic;
            scrolled1.VscrollbarPolicy = PolicyType.Never;
            Frame frame = new Frame();
            frame.Add(scrolled1);
            frame.WidthRequest = ViewUtils.scale(635);
            frame.HeightRequest = ViewUtils.scaleHeight(100);
            hBoxTableProdutcs.PackStart(new Label(), false, false, 0);
            hBoxTableProdutcs.PackStart(frame, true, true, 0);
            hBoxTableProdutcs.PackStart(new Label(), false, false, 0);

            vbox.PackStart(hBoxSearchBar, false, false, 5);
            vbox.PackStart(hBoxTableProdutcs, false, false, 0);
        }

        /// <summary>
        /// Builds the bottom row: subtotal and delivery tax stacked on the left, a large total
        /// label, then the cancel and go-to-payment buttons, each scaled to buttonWidth.
        /// </summary>
        void CreateOrderButtons(VBox vbox)
        {
            HBox hbox = new HBox();
            hbox.HeightRequest = ViewUtils.scaleHeight(50);

            //Cancel Order
            this.btnT2CancelOrder = new XDctrButtonWT(ButtonType.Cancel);
            this.btnT2CancelOrder.Name = "TabOrderBtnT2CancelOrder";
            this.btnT2CancelOrder.Text = Language.Translate(13515);
            this.btnT2CancelOrder.LabelBackground = new Gdk.Color(206, 98, 0);
            // The cancel button uses an orange background to set it apart and calls CancelOrder.
            this.btnT2CancelOrder.Clicked += delegate
            {
                this.CancelOrder();
            };
            this.btnT2CancelOrder.WidthRequest = ViewUtils.scale(buttonWidth);

            //Go to payment
            XDctrButtonWT btnT2GoToPayment = new XDctrButtonWT(ButtonType.Save);
            btnT2GoToPayment.Name = "TabOrderBtnT2GoToPayment";
            btnT2GoToPayment.Text = Language.Translate(4352);
            btnT2GoToPayment.Clicked += this.OnButtonT2NextClicked;
            btnT2GoToPayment.WidthRequest = ViewUtils.scale(buttonWidth);

            //Totals
            VBox boxTotals = new VBox();

            // Subtotal and delivery tax start with the literal text "0.00". The total at 251
            // instead formats 0.0 with the global currency mask.
            this.labelT2Subtotal = new Label(Language.Translate(10002) + ": 0.00");
            this.labelT2Subtotal.SetAlignment(0, 1);
            this.labelT2Subtotal.ModifyFont(Pango.FontDescription.FromString("Sans 12"));
            this.labelT2Subtotal.WidthRequest = ViewUtils.scale(180);
            boxTotals.PackStart(this.labelT2Subtotal, true, true, 3);

            this.labelT2DeliveryTax = new Label(Language.Translate(20063) + ": 0.00");
            this.labelT2DeliveryTax.SetAlignment(0, 0);
            this.labelT2DeliveryTax.ModifyFont(Pango.FontDescription.FromString("Sans 12"));
            boxTotals.PackStart(this.labelT2DeliveryTax, true, true, 3);

            this.labelT2Total = new Label(Language.Translate(10202) + ": " + (0.0).ToString(GlobalVars.GlobalCurrency.MaskCurrency(false, true)));
            this.labelT2Total.SetAlignment(0, 0.5f);
            this.labelT2Total.ModifyFont(Pango.FontDescription.FromString("Sans 20"));
            this.labelT2Total.WidthRequest = ViewUtils.scale(468);

            HBox hboxPriceLabels = new HBox();
            hboxPriceLabels.PackStart(boxTotals, true, true, 3);
            hboxPriceLabels.PackStart(this.labelT2Total, false, false, 3);

            hbox.PackStart(hboxPriceLabels, false, false, 0);

            // The totals box expands within the row, while the two buttons keep their requested
            // widths.
            HBox hboxOrders = new HBox();
            hboxOrders.HeightRequest = ViewUtils.scaleHeight(50);
            hboxOrders.PackStart(hbox, true, true, 5);
            hboxOrders.PackStart(btnT2CancelOrder, false, false, 0);
            hboxOrders.PackStart(btnT2GoToPayment, false, false, 5);

            vbox.PackStart(hboxOrders, false, false, 5);
        }

        /// <summary>
        /// Preenche a tabela que contém os produtos
        /// </summary>
        /// <param name="idParent">Id do grupo dos produtos que queremos exibidor na interface</param>
        void FillTableProducts(int idParent, string filter, bool showPrice = false)
        {
            // When either global list is null, the method returns before clearing, so the previous
            // tiles stay on screen.
            if (GlobalVars.GlobalListItemBE == null)
            {
                return;
            }

            if (GlobalVars.GlobalListItemGroups == null)
            {
                return;
            }
            try
            {
                uint line = 0, column = 0;
                int count = 0;

                // The delivery configuration overrides the caller: with IsShowPrice set, prices
                // are always shown.
                if (this._deliveryConfiguration.IsShowPrice)
                {
                    showPrice = true;
                }

                List<ItemGroupBE > listGroups = new List<ItemGroupBE>();
                List<ItemBE > listProducts = new List<ItemBE>();
                List<DeliveryItemBE > List = new List<DeliveryItemBE>();
                DeliveryItemBE e;

                //Limpar Tabela
                foreach (Widget widget in this.tableT2Products.Children)
                {
                    // Each old tile is detached from OnButtonProductRelase, removed, disposed and
                    // destroyed before new tiles are added, so handlers from earlier fills are not
                    // left attached.
                    if (widget is EventBox)
                        (widget as EventBox).ButtonReleaseEvent -= this.OnButtonProductRelase;

                    this.tableT2Products.Remove(widget);
                    widget.Dispose();
                    widget.Destroy();
                }

                this.labelT2TitleProducts.Text = Language.Translate(20074);

                BarcodeTypeEnum outType = 0;
                ItemBE item = null;
                decimal valorFraPesavel, qtdFraPesavel;
                valorFraPesavel = qtdFraPesavel = 0;

                // A non-empty filter is first tried as a valued barcode, which can return an item
                // plus a price and a quantity. A quantity of zero or less becomes 1.
                if (!string.IsNullOrEmpty(filter))
                {
                    item = this.GetItemFromValuedBarcodeType(filter, out outType, out valorFraPesavel, out qtdFraPesavel);
                    if (qtdFraPesavel <= 0)
                    {
                        qtdFraPesavel = 1;
                    }
                }

                // When the filter resolves to an item, fractionated, menu combo and pizza modes
                // are reset and the item is added as a "[P]" line. The line uses the barcode price
                // and the quantity rounded to three places away from zero, so 1.2345 gives 1.235.
                // The filter is then cleared, so the grid falls through to browsing idParent, and
                // the observations reset to the new item.
                if (!string.IsNullOrEmpty(filter) && item != null)
                {
                    this.NewFractionated();
                    this.NewMenuCombo("");
                    this.NewPizza("");
                    this.lastItemAdded = item;
                    DeliveryItemBE product = new DeliveryItemBE()
                    {
                        Price = valorFraPesavel.ToString("0.00"),
                        ItemKeyId = item.KeyId,
                        Description = item.Description,
                        Quantity = qtdFraPesavel.ToString("0.000"),
                        QuantityDecimal = Math.Round(qtdFraPesavel, 3, MidpointRounding.AwayFromZero),
                        Type = "[P]"
                    };
                    product.OrderNumber = this.GetProductOrder(product);
                    product.GroupNumber = this.GetProductGroup(product);
                    product.Status = this.GetProductStatus(true);
                    product.StatusDh = this.GetProductStatusDh(true);
                    this.listT2Products.Add(product);
                    this._globalQuantity = product.QuantityDecimal;
                    filter = string.Empty;
                    this.UpdateProductGrid(ref this.listT2Products, ref this.gridT2Products, product);
                    this.entryT2Observation.Text = "";
                    this.FillTableObservations(this.lastItemAdded, "");
                }

                // In fractionated mode the filter is limited to fractionatedGroupId. Groups must
                // match by description. Products match by description substring, or by exact KeyId
                // or Barcode, ignoring case, and must also be in that group (or be favourites when
                // the id is Int32.MaxValue), have a key not starting with "_", and not be
                // discontinued.
                if (!string.IsNullOrEmpty(filter) && this.makeFractionated)
                {
                    int selectedItemGroupId = this.fractionatedGroupId;
                    listGroups = GlobalVars.GlobalListItemGroups.FindAll(l => l.IsVisibleOnCurrentTerminal(ItemGroupVisibilityType.ShowOnFastFood) && l.Description.ToUpper().Contains(filter.ToUpper()) && l.Id == selectedItemGroupId);
                    listProducts = GlobalVars.GlobalListItemBE.FindAll(l => (l.Description ?? "").Contains(filter, System.StringComparison.InvariantCultureIgnoreCase) || (l.KeyId ?? "").Equals(filter, System.StringComparison.InvariantCultureIgnoreCase) || (l.Barcode ?? "").Equals(filter, System.StringComparison.InvariantCultureIgnoreCase) ? ((l.GroupId != 0 && (l.GroupId == selectedItemGroupId || (selectedItemGroupId == Int32.MaxValue && l.IsFavorite)) && (!(l.KeyId ?? "").StartsWith("_")) && !l.Discontinued)) : false);
                }
                else if (!string.IsNullOrEmpty(filter))
                {
                    // A plain filter searches all groups visible on fast food and all
                    // non-discontinued products that have a group, using the same text rules.
                    listGroups = GlobalVars.GlobalListItemGroups.FindAll(l => l.IsVisibleOnCurrentTerminal(ItemGroupVisibilityType.ShowOnFastFood) && l.Description.ToUpper().Contains(filter.ToUpper()));
                    listProducts = GlobalVars.GlobalListItemBE.FindAll(l => (l.Description ?? "").Contains(filter, System.StringComparison.InvariantCultureIgnoreCase) || (l.KeyId ?? "").Equals(filter, System.StringComparison.InvariantCultureIgnoreCase) || (l.Barcode ?? "").Equals(filter, System.StringComparison.InvariantCultureIgnoreCase) ? ((l.GroupId != 0 && !(l.KeyId ?? "").StartsWith("_") && !l.Discontinued)) : false);
                }
                else
                {
                    // With no filter the grid browses the children of idParent. An idParent of
                    // Int32.MaxValue acts as the favourites group and pulls in every product
                    // flagged IsFavorite.
                    listGroups = GlobalVars.GlobalListItemGroups.FindAll(l => l.IdParent == idParent && l.IsVisibleOnCurrentTerminal(ItemGroupVisibilityType.ShowOnFastFood));
                    listProducts = GlobalVars.GlobalListItemBE.FindAll(l => ((l.GroupId == idParent || (idParent == Int32.MaxValue && l.IsFavorite)) && l.GroupId != 0 && !l.Discontinued));
                }
                // Every branch then joins products to their group, keeping only groups visible on
                // this terminal. It drops KeyId "9018" and keys starting with "_", keeps items
                // visible on delivery (Ambos or Delivery), and sorts by description.
                listProducts = (from c in listProducts join familia in GlobalVars.GlobalListItemGroups on c.GroupId equals familia.Id where familia.IsVisibleOnCurrentTerminal(ItemGroupVisibilityType.ShowOnFastFood) && !c.KeyId.Equals("9018") && !c.KeyId.StartsWith("_") && (c.VisibleOnDelivery == (int)ItemVisibilityDelivery.Ambos || c.VisibleOnDelivery == (int)ItemVisibilityDelivery.Delivery) select c).OrderBy(a => a.Description).Select(c => c).ToList();

                // Groups are sorted by description with culture-sensitive string comparison.
                listGroups.Sort((X, Y) => X.Description.CompareTo(Y.Description));

                // The group with Id int.MaxValue is the favourites group. It is removed when
                // favourites are hidden for delivery, and otherwise moved to the front; an index
                // of 0 means it is already first.
                int indice = listGroups.FindIndex(o => o.Id == int.MaxValue);
                if (!this.favoritesVisibility.DeliveryVisibility)
                {
                    if (indice > -1)
                        listGroups.RemoveAt(indice);
                }
                else
                {
                    if (indice > 0)
                    {
                        ItemGroupBE tempGroups = listGroups[indice];
                        listGroups.RemoveAt(indice);
                        listGroups.Insert(0, tempGroups);
                    }
                }

                // Groups come first in the tile list as "[G]" entries whose ItemKeyId is the group
                // Id as text. Products follow, tagged by ItemType as "[F]", "[M]", "[PZ]" or
                // "[P]".
                foreach (ItemGroupBE itemGroup in listGroups)
                {
                    e = new DeliveryItemBE();
                    e.ItemKeyId = itemGroup.Id.ToString();
                    e.Description = itemGroup.Description;
                    e.Type = "[G]";

                    List.Add(e);
                }

                foreach (ItemBE iteBE in listProducts)
                {
                    e = new DeliveryItemBE();

                    e.ItemKeyId = iteBE.KeyId;
                    e.Description = iteBE.Description;
                    e.Price = this.GetRetailPrice(iteBE).ToString("0.00");

                    if (iteBE.ItemType == Convert.ToInt32(RalnoRa.Utils.ItemType.Fractionated))
                    {
                        e.Type = "[F]";
                    }
                    else if (iteBE.ItemType == Convert.ToInt32(RalnoRa.Utils.ItemType.MenuCombo))
                    {
                        e.Type = "[M]";
                    }
                    else if (iteBE.ItemType == Convert.ToInt32(RalnoRa.Utils.ItemType.Pizza))
                    {
                        e.Type = "[PZ]";
                    }
                    else
                    {
                        e.Type = "[P]";
                    }

                    List.Add(e);
                }
                // The fractionated controls are enabled with the largest MaxQuantityFractionated
                // among the shown products, or disabled with 0 when no product is shown, even if
                // groups are.
                if (listProducts.Count > 0)
                {
                    var maxQtd = listProducts.Max(l => l.MaxQuantityFractionated);
                    this.ChangeSensitiveFractionated(true, maxQtd);
                }
                else
                {
                    this.ChangeSensitiveFractionated(false, 0);
                }
                count = List.Count;

                for (int i = 0; i < count; i++)
                {
                    // The font size scales with screen width using integer division: a ScaleWidth
                    // of 1920 gives 1920*9/1200 = 14.
                    int fontHeigthProduct = (IniFile.ScaleWidth * 9) / 1200;

                    RalnoRa.Entities.DeliveryItemBE entityBanner = List[i];

                    EventBox eventBox = new EventBox();
                    Label label = new Label();

                    label.UseMarkup = true;
                    label.WidthRequest = ViewUtils.scale(80);

                    label.ModifyFg(StateType.Normal, new Gdk.Color((255), (255), (255)));
                    // Groups never show a price. Products show the price in brackets on a second
                    // line only when showPrice is true.
                    if (showPrice == false || entityBanner.Type == "[G]")
                    {
                        // Descriptions are escaped before going into Pango markup.
                        label.LabelProp = "<span font_desc=\"" + fontHeigthProduct + "\"><b>" + GLib.Markup.EscapeText(List[i].Description ?? "") + "</b></span>";
                    }
                    else
                    {
                        label.LabelProp = "<span font_desc=\"" + fontHeigthProduct + "\"><b>" + GLib.Markup.EscapeText(List[i].Description ?? "") + "\n[" + List[i].Price + "] </b></span>";
                    }

                    Function.StringWraper(label, new System.Drawing.Font("Arial", ViewUtils.scaleHeight(fontHeigthProduct), System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point));

                    label.Justify = Justification.Center;

                    eventBox.Add(label);
                    // The widget name carries both the type tag and the key; for example, a group
                    // with Id 12 becomes "[G]12".
                    eventBox.Name = List[i].Type + List[i].ItemKeyId;

                    // A press paints the skin's mouse-over colour, and the release handler below
                    // restores the tile's type colour.
                    eventBox.ButtonPressEvent += delegate (object o, ButtonPressEventArgs args)
                    {
                        eventBox.ModifyBg(StateType.Normal, SkinUtilsUI.LoadedSkin.SkinButton.ImageBackgroundColorMouseOver);
                    };

                    // The blue-grey default is used for groups. Pizza and menu combo tiles share
                    // the same red.
                    Gdk.Color m_itemColour = new Gdk.Color(88, 116, 152);
                    if (List[i].Type == "[P]")
                    {
                        m_itemColour = new Gdk.Color(88, 112, 88);
                    }
                    else if (List[i].Type == "[F]")
                    {
                        m_itemColour = new Gdk.Color(232, 104, 80);
                    }
                    else if (List[i].Type == "[PZ]")
                    {
                        m_itemColour = new Gdk.Color(204, 0, 0);
                    }
                    else if (List[i].Type == "[M]")
                    {
                        m_itemColour = new Gdk.Color(204, 0, 0);

                    }

                    eventBox.ButtonReleaseEvent += delegate (object o, ButtonReleaseEventArgs args)
                    {
                        eventBox.ModifyBg(StateType.Normal, m_itemColour);
                    };
                    // This is the handler that the clearing loop unsubscribes before a tile is
                    // destroyed.
                    eventBox.ButtonReleaseEvent += this.OnButtonProductRelase;
                    eventBox.SetSizeRequest(ViewUtils.scale(90), ViewUtils.scaleHeight(75));
                    eventBox.ModifyBg(StateType.Normal, m_itemColour);

                    this.tableT2Products.Attach(eventBox, column, column + 1, line, line + 1);

                    column++;
                    if (column == 6)
                    {
                        column = 0;
                        line++;
                    }
                }

                // After the loop, line is the index of the next row: 14 tiles leave it at 2, and
                // 12 tiles also leave it at 2. Fewer than six tiles leave it at 0, which is raised
                // to 1 so the grid keeps a one-row height.
                if (line == 0)
                {
                    line = 1;
                }

                // The height request is 120 scaled units per counted row, and NRows is set two
                // rows past that count.
                this.tableT2Products.HeightRequest = ViewUtils.scaleHeight(120 * Convert.ToInt32(line));
                this.tableT2Products.NRows = (line + 2);
                this.tableT2Products.ShowAll();
            }
            catch (Exception ex)
            {
                // Any exception shows an info dialog with the message and is logged, leaving
                // whatever tiles were already attached.
                MessageDG.ShowInfo(this, Language.Translate(65), Language.Translate(42532) + " " + ex.Message);
                RalnoRa.Utils.Log.Write(@"Delivery | FillTableProducts: " + ex);
            }
        }
    }
}
