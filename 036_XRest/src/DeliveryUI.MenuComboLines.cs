/*
 * Builds the delivery dialog's product grid for one line of a menu (combo) and steps between the
 * menu's lines. FillTableProductsMenuCombo reads GlobalListMenuComposition for a menu id and line.
 * It turns group entries into "[MG]" tiles and mandatory product entries into "[MP]" tiles,
 * placing up to 18 of them six per row. It then adds a fixed control row with Up, Back, an
 * information label, Down and Finish. The Back and Down handlers move the shared menuComboLevel
 * within the menu's bounds. They also clear menuComboFamiId, lastMenuComboGroup and the search
 * entry, set countItensMenuCombo to 1, and then call FillTableProductsMenuCombo again.
 */
#region

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Gdk;
using Gtk;
using RalnoRa.Entities;
using RalnoRa.PosDevices;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using Color = Gdk.Color;
using Key = RalnoRa.Utils.Localization.Key;

#endregion



namespace XRest
{
	public partial class DeliveryUI : Gtk.Dialog, RalnoRa.PosDevices.IIcBoxListener
	{
        /// <summary>
        /// Back on the menu lines: the previous line (not below the first), with the family, group
        /// and search cleared, as the group selection does it.
        /// </summary>
        private void OnButtonProductBackPress(object o, ButtonReleaseEventArgs args)
        {
            // The guard keeps the level at 1 or above. For example, level 2 becomes 1 and the grid
            // is rebuilt, while a press at level 1 does nothing.
            if (menuComboLevel > 1)
            {
                // The selection state is reset before the refill, so the new line does not start
                // with the previous line's family, group or search text.
                menuComboFamiId = "";
                countItensMenuCombo = 1;
                lastMenuComboGroup = 0;
                entryT2ProductName.Text = "";
                menuComboLevel--;
                FillTableProductsMenuCombo(menuComboKeyId, menuComboLevel, "");
            }
        }

        /// <summary>
        /// Down the menu lines: the next line, up to the menu's last one.
        /// </summary>
        private void OnButtonProductNextPress(object o, ButtonReleaseEventArgs args)
        {
            // The upper bound is the highest LineLevel among this menu's composition entries. LINQ
            // Max throws InvalidOperationException if the menu has no entries.
            int maxLevel = GlobalVars.GlobalListMenuComposition.FindAll(l => l.MenuId == menuComboKeyId).Max(l => l.LineLevel);
            if (menuComboLevel < maxLevel)
            {
                menuComboFamiId = "";
                countItensMenuCombo = 1;
                lastMenuComboGroup = 0;
                entryT2ProductName.Text = "";
                menuComboLevel++;
                FillTableProductsMenuCombo(menuComboKeyId, menuComboLevel, "");
            }
        }

        /// <summary>
        /// Ends the menu: the order goes back to the item list, as the pizza's end does.
        /// </summary>
        private void FinishProductsMenuCombo(object o, ButtonReleaseEventArgs args)
        {
            // Finishing passes null event args, so btnT3ClearProductsClicked must not depend on
            // them here.
            btnT3ClearProductsClicked(null);
        }

        /// <summary>
        /// Rebuilds tableT2Products for one menu line. A non-empty filter keeps only the product
        /// entry whose ItemId equals it exactly, and group tiles are not filtered. showPrice is
        /// forced to true when the delivery configuration has IsShowPrice set.
        /// </summary>
        private void FillTableProductsMenuCombo(string idMenu, int lineLevel, string filter, bool showPrice = false)
        {
            //Recebe o valor do nivel mais alto de Produtos possíveis.
            int maxLivel = GlobalVars.GlobalListMenuComposition.FindAll(delegate(MenuCompositionBE _group)
            {
                return _group.MenuId.Equals(idMenu);
            }).Max(_group => _group.ProductLineLevel);

            // Caps the tiles at 18, which is three rows of six. Row 3 is then left for the control
            // buttons.
            int countT2 = 18;
            uint j = 0;
            uint u = 0;
            string title_menu = "";
            int count = 0;
            List<ItemGroupBE> groups = new List<ItemGroupBE>();
            List<ItemBE> itens = new List<ItemBE>();
            List<RalnoRa.Entities.DeliveryItemBE> itemsList = new List<RalnoRa.Entities.DeliveryItemBE>();


            RalnoRa.Entities.DeliveryItemBE deliveryItem;


            // Builds a caption such as "(Line: 2)", where the first word is the translated
            // MENU_LINE_TABLE text.
            string MenuLine = string.Format("({0}: {1})", Language.Translate((int)Key.MENU_LINE_TABLE), lineLevel);

            if (this._deliveryConfiguration.IsShowPrice == true)
            {
                showPrice = true;
            }

            // All children are removed first, so repeated calls replace the grid instead of
            // stacking tiles on it.
            foreach (Widget w in this.tableT2Products.Children)
            {
                this.tableT2Products.Remove(w);
            }

            this.labelT2TitleProducts.Text = Language.Translate((int)Key.LBL_PRODUCTS_DELIVERY);

            List<string> ids = new List<string>();


            // Group entries are those of this menu and line whose ItemGroupId contains "G". Their
            // ItemId carries the group key after the first underscore.
            foreach (var _group in GlobalVars.GlobalListMenuComposition.FindAll(delegate(MenuCompositionBE _group)
            {
                return _group.MenuId.Equals(idMenu) && _group.ProductLineId.Equals(lineLevel.ToString()) &&
                       !String.IsNullOrEmpty(_group.ItemGroupId) && _group.ItemGroupId.Contains("G");
            }))
            {
                // ids is filled for every matching group, visible or not, and before sorting.
                // Groups are matched to ids further down by the group key in each id.
                ids.Add(_group.ItemId);

                // The ItemId must contain an underscore, or _g[1] throws. For example, "A_7" looks
                // up the group whose KeyId is "7".
                var _g = _group.ItemId.Split('_');


                // This assumes every referenced group key exists in GlobalListItemGroups, because
                // the result is used without a null check.
                ItemGroupBE itemGroup =
                    GlobalVars.GlobalListItemGroups.Find(delegate(ItemGroupBE _grup)
                    {
                        return _grup.KeyId.Equals(_g[1]);
                    });

                // Only groups visible for delivery on this terminal become tiles.
                if (itemGroup.IsVisibleOnCurrentTerminal(ItemGroupVisibilityType.DELIVERY))
                {
                    groups.Add(itemGroup);
                }
            }

            List<MenuCompositionBE> listMenuComposition;


            // Products are the mandatory, non-group entries of this menu and line. Without a
            // filter, all of them are listed.
            if (String.IsNullOrEmpty(filter))
            {
                listMenuComposition = GlobalVars.GlobalListMenuComposition.FindAll(delegate(MenuCompositionBE _group)
                {
                    return _group.MenuId.Equals(idMenu) && _group.ProductLineId.Equals(lineLevel.ToString()) &&
                           !_group.ItemGroupId.Contains("G") && _group.IsMandatory == YesOrNoEnum.YES;
                });
            }
            else
            {
                listMenuComposition = GlobalVars.GlobalListMenuComposition.FindAll(delegate(MenuCompositionBE _group)
                {
                    if (_group.MenuId.Equals(idMenu) && _group.ProductLineId.Equals(lineLevel.ToString()) &&
                        !_group.ItemGroupId.Contains("G") && _group.IsMandatory == YesOrNoEnum.YES)
                    {
                        // The filter is an exact ItemId match, not a substring search, so at most
                        // the entries with that one item survive.
                        if (_group.ItemId.Equals(filter))
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }

                    return false;
                });
            }

            foreach (MenuCompositionBE menu in listMenuComposition)
            {
                // title_menu ends up as the LineHeader of the last product entry. It stays empty
                // when the line has no product entries.
                title_menu = menu.LineHeader;

                // SingleOrDefault gives null when no item has this key and throws if more than one
                // item shares it.
                itens.Add(
                    GlobalVars.GlobalListItemBE.SingleOrDefault(
                        delegate(ItemBE _itembe) { return _itembe.KeyId.Equals(menu.ItemId); }));
            }


            // The item list is handed to FilterAndSortMenuItems before tiles are made, so its
            // result decides which products appear and in what order.
            itens = FilterAndSortMenuItems(itens);
            // Groups are ordered by description using culture-sensitive string.Compare.
            groups.Sort((a, b) => string.Compare(a.Description, b.Description));


            // Groups are added before products, so they take the first tile positions.
            for (int i = 0; i < groups.Count; i++)
            {
                deliveryItem = new RalnoRa.Entities.DeliveryItemBE();
                deliveryItem.ItemKeyId = groups[i].Id.ToString();
                deliveryItem.Description = groups[i].Description;
                deliveryItem.Type = "[MG]";
                // FamiItemIdDH gets the composition ItemId whose key matches this group's KeyId,
                // while ItemKeyId holds the group's Id. Both end up in the tile's Name.
                deliveryItem.FamiItemIdDH = ids.Find(id => groups[i].KeyId.Equals(id.Split('_')[1]));
                itemsList.Add(deliveryItem);
            }

            foreach (var item in itens)
            {
                // The composition entry is looked up again by menu, line and item key to get the
                // menu-specific price. The first match wins.
                var _menu = GlobalVars.GlobalListMenuComposition.Find(delegate(MenuCompositionBE _men)
                {
                    return _men.MenuId.Equals(idMenu) && _men.ProductLineId.Equals(lineLevel.ToString()) &&
                           _men.ItemId.Equals(item.KeyId);
                });

                // Items that have no composition entry on this line produce no tile.
                if (_menu != null)
                {
                    deliveryItem = new RalnoRa.Entities.DeliveryItemBE();
                    deliveryItem.ItemKeyId = item.KeyId;
                    deliveryItem.Description = item.Description;

                    // The price uses the current culture's separator. For example, 3.5 becomes
                    // "3.50" or "3,50".
                    deliveryItem.Price = _menu.ItemPrice.ToString("0.00");
                    deliveryItem.Type = "[MP]";
                    itemsList.Add(deliveryItem);
                }
            }


            // Entries beyond the 18th are not shown at all, because there is no paging here.
            count = itemsList.Count > countT2 ? countT2 : itemsList.Count;

            for (int i = 0; i < count; i++)
            {
                var _ev = new EventBox();

                var _label = new Label();
                _label.UseMarkup = true;
                _label.WidthRequest = ViewUtils.scale(80);
                _label.ModifyFg(Gtk.StateType.Normal, new Color(255, 255, 255));

                // Group tiles never show a price, even when showPrice is true.
                if (showPrice == false || itemsList[i].Type == "[MG]")
                    _label.LabelProp = "<span font_desc=\"9\"><b>" + GLib.Markup.EscapeText(itemsList[i].Description) + "</b></span>";
                else
                    _label.LabelProp = "<span font_desc=\"9\"><b>" + GLib.Markup.EscapeText(itemsList[i].Description) + "\n[" +
                                       itemsList[i].Price + "] </b></span>";


                Function.StringWraper(_label,
                    new System.Drawing.Font("Arial", ViewUtils.scaleHeight(9), FontStyle.Regular, GraphicsUnit.Point));

                _label.Justify = Justification.Center;
                _ev.Add(_label);

                if (itemsList[i].Type == "[MG]")
                {
                    // A group tile's Name is the tag, the Id, a pipe and the composition ItemId,
                    // for example "[MG]5|A_7". Product tiles carry only the tag and the item key.
                    _ev.Name = itemsList[i].Type + itemsList[i].ItemKeyId + "|" + itemsList[i].FamiItemIdDH;
                }
                else
                {
                    _ev.Name = itemsList[i].Type + itemsList[i].ItemKeyId;
                }

                // The press and release handlers only toggle the Selected state for visual
                // feedback. The action itself is handled by OnButtonProductRelase.
                _ev.ButtonPressEvent += new ButtonPressEventHandler(delegate { _ev.State = StateType.Selected; });

                // Groups are drawn in blue and products in green.
                Color color = new Color(88, 116, 152);

                if (itemsList[i].Type == "[MP]")
                {
                    color = new Color(88, 112, 88);
                }

                _ev.ButtonReleaseEvent += new ButtonReleaseEventHandler(delegate { _ev.State = StateType.Normal; });
                _ev.ButtonReleaseEvent += new ButtonReleaseEventHandler(OnButtonProductRelase);

                _ev.SetSizeRequest(ViewUtils.scale(90), ViewUtils.scaleHeight(75));
                _ev.ModifyBg(Gtk.StateType.Normal, color);

                // Tiles fill columns 0 to 5 and then wrap to the next row. For example, the eighth
                // tile (i = 7) lands at column 1, row 1. After 18 tiles, j is 0 and u is 3.
                this.tableT2Products.Attach(_ev, j, j + 1, u, u + 1);
                j++;
                if (j == 6)
                {
                    j = 0;
                    u++;
                }
            }

            var buttonUp = new Gtk.EventBox();
            var labelUp = new Gtk.Label();

            labelUp.UseMarkup = true;
            labelUp.ModifyFg(Gtk.StateType.Normal, new Gdk.Color(255, 255, 255));
            labelUp.LabelProp = "<span font_desc=\"9\"><b>" + Language.Translate((int)Key.UP) + "</b></span>";
            buttonUp.Add(labelUp);

            buttonUp.Name = "Botao";
            buttonUp.ButtonPressEvent +=
                new Gtk.ButtonPressEventHandler(delegate { buttonUp.State = Gtk.StateType.Selected; });
            buttonUp.ButtonReleaseEvent +=
                new Gtk.ButtonReleaseEventHandler(delegate { buttonUp.State = Gtk.StateType.Normal; });
            buttonUp.SetSizeRequest(ViewUtils.scale(90), ViewUtils.scaleHeight(75));

            buttonUp.ModifyBg(Gtk.StateType.Normal, new Gdk.Color(206, 98, 0));

            // With at most 18 tiles, u ends at 3 or below and j below 6. Up is therefore placed at
            // column 0 of row 3, the control row.
            if (u <= 3 && j <= 6)
            {
                this.tableT2Products.Attach(buttonUp, 0, 1, 3, 4);
            }
            else
            {
                this.tableT2Products.Attach(buttonUp, 0, 1, u, u + 1);
            }


            var buttonBack = new Gtk.EventBox();
            var labelBack = new Gtk.Label();

            labelBack.UseMarkup = true;
            labelBack.ModifyFg(Gtk.StateType.Normal, new Gdk.Color(255, 255, 255));
            labelBack.LabelProp = "<span font_desc=\"9\"><b>" + Language.Translate((int)Key.BACK) + "</b></span>";
            buttonBack.Add(labelBack);

            buttonBack.Name = "Botao";
            buttonBack.ButtonPressEvent +=
                new Gtk.ButtonPressEventHandler(delegate { buttonBack.State = Gtk.StateType.Selected; });
            buttonBack.ButtonReleaseEvent +=
                new Gtk.ButtonReleaseEventHandler(delegate { buttonBack.State = Gtk.StateType.Normal; });
            buttonBack.SetSizeRequest(ViewUtils.scale(90), ViewUtils.scaleHeight(75));
            buttonBack.ModifyBg(Gtk.StateType.Normal, new Gdk.Color(0, 147, 204));
            // Only Back is wired to level navigation, through OnButtonProductBackPress.
            buttonBack.ButtonReleaseEvent += new Gtk.ButtonReleaseEventHandler(this.OnButtonProductBackPress);
            tableT2Products.Attach(buttonBack, 1, 2, 3, 4);

            var buttonInformation = new Gtk.EventBox();
            var labelInformation = new Gtk.Label();

            labelInformation.UseMarkup = true;
            labelInformation.ModifyFg(Gtk.StateType.Normal, new Gdk.Color(0, 0, 0));
            // The information cell shows the menu line header above the line caption.
            labelInformation.LabelProp = "<span font_desc=\"9\"><b>" + GLib.Markup.EscapeText(title_menu) + "\n" + MenuLine + "</b></span>";
            buttonInformation.Add(labelInformation);

            buttonInformation.Name = "Botao";
            buttonInformation.ButtonPressEvent +=
                new Gtk.ButtonPressEventHandler(delegate { buttonInformation.State = Gtk.StateType.Selected; });
            buttonInformation.ButtonReleaseEvent +=
                new Gtk.ButtonReleaseEventHandler(delegate { buttonInformation.State = Gtk.StateType.Normal; });
            buttonInformation.SetSizeRequest(ViewUtils.scale(90), ViewUtils.scaleHeight(75));
            buttonInformation.ModifyBg(Gtk.StateType.Normal, new Gdk.Color(255, 255, 255));
            // The information cell spans columns 2 and 3 of the control row.
            tableT2Products.Attach(buttonInformation, 2, 4, 3, 4);


            var buttonNext = new Gtk.EventBox();
            var labelNext = new Gtk.Label();

            labelNext.UseMarkup = true;
            labelNext.ModifyFg(Gtk.StateType.Normal, new Gdk.Color(255, 255, 255));
            labelNext.LabelProp = "<span font_desc=\"9\"><b>" + Language.Translate((int)Key.DOWN) + "</b></span>";
            buttonNext.Add(labelNext);

            buttonNext.Name = "Botao";
            buttonNext.ButtonPressEvent +=
                new Gtk.ButtonPressEventHandler(delegate { buttonNext.State = Gtk.StateType.Selected; });
            buttonNext.ButtonReleaseEvent +=
                new Gtk.ButtonReleaseEventHandler(delegate { buttonNext.State = Gtk.StateType.Normal; });
            buttonNext.SetSizeRequest(ViewUtils.scale(90), ViewUtils.scaleHeight(75));
            buttonNext.ModifyBg(Gtk.StateType.Normal, new Gdk.Color(0, 147, 204));
            tableT2Products.Attach(buttonNext, 4, 5, 3, 4);


            // Down moves to the next line through OnButtonProductNextPress.
            buttonNext.ButtonReleaseEvent += new Gtk.ButtonReleaseEventHandler(OnButtonProductNextPress);

            var buttonFinish = new Gtk.EventBox();
            var labelFinish = new Gtk.Label();

            labelFinish.UseMarkup = true;
            labelFinish.ModifyFg(Gtk.StateType.Normal, new Gdk.Color(255, 255, 255));
            labelFinish.LabelProp = "<span font_desc=\"9\"><b>" + Language.Translate((int)Key.FINISH) + "</b></span>";
            buttonFinish.Add(labelFinish);

            buttonFinish.Name = "Botao";
            buttonFinish.ButtonPressEvent +=
                new Gtk.ButtonPressEventHandler(delegate { buttonFinish.State = Gtk.StateType.Selected; });
            buttonFinish.ButtonReleaseEvent +=
                new Gtk.ButtonReleaseEventHandler(delegate { buttonFinish.State = Gtk.StateType.Normal; });
            buttonFinish.SetSizeRequest(ViewUtils.scale(90), ViewUtils.scaleHeight(75));
            buttonFinish.ModifyBg(Gtk.StateType.Normal, new Gdk.Color(62, 145, 0));
            buttonFinish.ButtonReleaseEvent += new Gtk.ButtonReleaseEventHandler(this.FinishProductsMenuCombo);
            tableT2Products.Attach(buttonFinish, 5, 6, 3, 4);


            // u is the row of the last tile, or 3 when the grid is full, and is raised to at least
            // 1. For example, 0 tiles give 3 rows and a scaled height of 360, while 18 tiles give
            // 5 rows and 600.
            if (u == 0)
                u = 1;

            tableT2Products.HeightRequest = ViewUtils.scaleHeight(120 * Convert.ToInt32(u + 2));
            tableT2Products.NRows = u + 2;
            tableT2Products.ShowAll();
        }
	}
}
