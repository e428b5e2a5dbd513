/*
 * Loads and edits a grid of menu composition entries: 8 lines, each with 9 item cells, 9 price
 * cells, a header and an item-count entry, all reached by field or widget name. AddEventsWidgets
 * wires focus handlers by reflection, LoadMenu fills the grid from stored compositions, and
 * ItemActionButton and EntryItemEvent react to user edits. ListController is the shared in-memory
 * list of MenuCompositionBE rows. LoadMenu replaces it, and the edit paths remove and add rows
 * keyed by line level and position, so the grid text and this list are kept in step by hand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Gtk;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
    public partial class MenuConfigDG : Gtk.Window
    {
        /// <summary>
        /// Hooks focus-in handlers on 72 item entries, 72 price entries and 8 quantity entries;
        /// calling it again attaches every handler a second time.
        /// </summary>
        void AddEventsWidgets()
        {
            // Instance fields of any visibility are matched, so the entry fields are found whether
            // they are public or private.
            const BindingFlags fieldFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

            // Every entryLine{1..8}Item{1..9} field must exist and hold a Widget; for a missing
            // name GetField returns null and the chained GetValue call throws.
            for (int line = 1; line <= 8; line++)
            {
                for (int ct = 1; ct <= 9; ct++)
                {
                    ((Widget)this.GetType().GetField($"entryLine{line}Item{ct}", fieldFlags).GetValue(this)).FocusInEvent += new FocusInEventHandler(EntryItemEvent);
                }
            }

            for (int line = 1; line <= 8; line++)
            {
                for (int ct = 1; ct <= 9; ct++)
                {
                    ((Widget)this.GetType().GetField($"entryLine{line}Price{ct}", fieldFlags).GetValue(this)).FocusInEvent += new FocusInEventHandler(EntryPriceEvent);
                }
            }

            // Quantity entries exist once per line, so only the line index varies here.
            for (int ct = 1; ct <= 8; ct++)
            {
                ((Widget)this.GetType().GetField($"entryLine{ct}Items", fieldFlags).GetValue(this)).FocusInEvent += new FocusInEventHandler(EntryItemQuantityEvent);
            }

        }

        void LoadMenu()
        {
            // Starting a fresh list means a reload discards any edits tracked only in memory.
            ListController = new List<MenuCompositionBE>();
            var listComposition = new RalnoRa.Business.MenuCompositionBO().SelectAll(this.MenuId);

            foreach (var item in listComposition)
            {
                // Each stored row picks its widgets by LineLevel and LinePosition; for example,
                // level 2, position 5 targets entryLine2Item5 and entryLine2Price5. Header and
                // item count are per line, so every row on that line rewrites them.
                string objContainerHeader = $"entryLine{item.LineLevel}Header";
                string objContainerItem = $"entryLine{item.LineLevel}Item{item.LinePosition}";
                string objContainerPrice = $"entryLine{item.LineLevel}Price{item.LinePosition}";
                string objContainerQuantity = $"entryLine{item.LineLevel}Items";

                FindTableOnEntry(objContainerHeader, item.LineHeader, true);
                FindTableOnEntry(objContainerItem, $"[{item.ItemId}] {item.ItemDescription}", true);
                // A family row flagged with a zeroed price shows translated text 15059 instead of
                // a number; other rows convert the stored base-currency price to the current
                // currency and show two decimals.
                if (item.IsFamiNZeroPrice && item.IsFamiN)
                {
                    FindTableOnEntry(objContainerPrice, Language.Translate(15059), true);
                }
                else
                {
                    FindTableOnEntry(objContainerPrice, GlobalVars.GlobalActualCurrency.FromBaseCurrencyToTarget(item.ItemPrice).ToString("0.00"), true);
                }
                FindTableOnEntry(objContainerQuantity, item.LineItems.ToString("0"), true);

                this.ListController.Add(item);
            }

            FillCheckButtonGroupable();
        }

        protected void ItemActionButton(XDctrButtonWT button)
        {
            string[] splitedName = button.Name.Split('_');

            switch (splitedName[0])
            {
                case "btDel":
                    // Deleting clears both the price and the item entry of the cell and drops its
                    // row from ListController.
                    FindEntryFromContainerByName($"entryLine{splitedName[1]}Price{Convert.ToInt32(splitedName[2])+1}", "", true, this.tableLinesRigth);
                    FindEntryFromContainerByName($"entryLine{splitedName[1]}Item{Convert.ToInt32(splitedName[2])+1}", "", true, this.tableLinesRigth);
                    int lineLevel = Convert.ToInt32(splitedName[1]);
                    int linePosition = Convert.ToInt32(splitedName[2]) + 1;
                    this.ListController.RemoveAll(x => x.LineLevel == lineLevel && 
                                                       x.LinePosition == linePosition);
                    break;
                case "btPlu":
                    // The target entry is looked up among the children of the button's grandparent
                    // table; SingleOrDefault throws if two children share the name.
                    var containerPriceSemPlus = button.Parent.Parent as Table;
                    Widget entryItemSemPlus = containerPriceSemPlus.Children.SingleOrDefault(x => x.Name == $"entryLine{splitedName[1]}Item{Convert.ToInt32(splitedName[2])+1}");
                    if (entryItemSemPlus != null)
                    {
                        // Reuses the focus handler to open the item search; the handler never
                        // reads its args, so null is passed.
                        EntryItemEvent(entryItemSemPlus, null);
                    }
                    break;
                case "btFam":
                    var containerPrice = button.Parent.Parent as Table;
                    Widget entryItem = containerPrice.Children.SingleOrDefault(x => x.Name == $"entryLine{splitedName[1]}Price{Convert.ToInt32(splitedName[2])+1}");
                    if (entryItem != null)
                    {
                        Entry entryPriceFamilies = (Entry)entryItem;
                        QuickListSearchUI<ItemGroupBE> quickFamilySearch = new QuickListSearchUI<ItemGroupBE>(this.parent, GlobalVars.GlobalListItemGroups, QuickSearchTypes.ItemGroups);
                        ItemGroupBE tmpItemGroup = quickFamilySearch.GetSelectedItem();
                        if (tmpItemGroup != null)
                        {
                            // Line and position are single characters of the price entry name; for
                            // example, entryLine3Price4 gives 3 at index 9 and 4 at index 15, so
                            // both are limited to one digit.
                            int line = Convert.ToInt32(entryPriceFamilies.Name.Substring(9, 1));
                            int position = Convert.ToInt32(entryPriceFamilies.Name.Substring(15, 1));
                            // The family pseudo item id embeds the cell, so group 12 at (3,4)
                            // becomes "(3,4)FAMI_12", and the duplicate test below compares this
                            // whole string.
                            string family = $"({line},{position})FAMI_" + tmpItemGroup.Id.ToString("0");

                            if (ListController.Find(m => m.MenuId == this.MenuId
                                                        && m.ItemId == family) != null)
                            {
                                this.Focus = entryFixEventFocus;
                                MessageDG.ShowInfo(this, Language.Translate(4194), Language.Translate(10469));
                                return;
                            }

                            // A group that is the parent of another group is refused, so only
                            // groups with no children can be placed.
                            if (GlobalVars.GlobalListItemGroups.Find(x => x.IdParent == tmpItemGroup.Id) != null)
                            {
                                this.Focus = entryFixEventFocus;
                                MessageDG.ShowInfo(this, Language.Translate(4194), Language.Translate(360));
                                return;
                            }

                            bool isZeroedPrice = false;
                            // The answer sets both the price text and the flag given to the new
                            // row: Yes gives the translated label and false, No gives 0.00 and
                            // true.
                            if (MessageDG.ShowQuestionYesNo(this, Constant.ApplicationName, Language.Translate(15060)) == MessageDG.MessageResponse.Yes)
                            {
                                entryPriceFamilies.Text = Language.Translate(15059);
                                entryPriceFamilies.Xalign = 0.5f;
                                isZeroedPrice = false;
                            } 
                            else
                            {
                                isZeroedPrice = true;
                                entryPriceFamilies.Text = "0.00";
                                entryPriceFamilies.Xalign = 1f;
                            }

                            // The item entry shows the pseudo id in brackets, for example
                            // [(3,4)FAMI_12], and the new row is appended without removing any
                            // earlier row for that cell.
                            FindEntryFromContainerByName(entryPriceFamilies.Name.Replace("Price","Item"), $"[{family}]", true, this.tableLinesRigth);
                            this.ListController.Add(new MenuCompositionBE(MenuId, family, line, position, isZeroedPrice));
                        }
                        else
                        {
                            // Closing the search without choosing a group only shows message 361.
                            this.Focus = entryFixEventFocus;
                            MessageDG.ShowInfo(this, Language.Translate(4194), Language.Translate(361));
                        }
                    }
                    break;                
            }
        }

        /// <summary>
        /// Opens an item search for the focused item entry, validates the choice, and on success
        /// updates the entry, resets the price entry and replaces that cell's row in
        /// ListController.
        /// </summary>
        protected void EntryItemEvent(object o, FocusInEventArgs args)
        {
            // The old text is kept for rollback and its bracketed key extracted, so "[A12] Soup"
            // gives "A12", and text without a bracket yields the whole text.
            string itemOldItemId = ((Gtk.Entry)o).Text;
            string oldKeyId = ((Gtk.Entry)o).Text.Split(']')[0].ToString().Replace("[","");
            // Discontinued items are never offered.
            List<ItemBE> listItems = GlobalVars.GlobalListItemBE.Where(x => !x.Discontinued).ToList();

            QuickListSearchUI<ItemBE> quickItemSearch = new QuickListSearchUI<ItemBE>(this, listItems, QuickSearchTypes.Items);
            ItemBE tmpItem = quickItemSearch.GetSelectedItem();
            ResponseType response = ResponseType.Close;
            if (tmpItem != null)
            {
                ((Gtk.Entry)o).Text = tmpItem.KeyId;
                response = ResponseType.Accept;
            }

            if (response == ResponseType.Accept && tmpItem != null)
            {
                int msgErrorTID = 0;
                int msgErrorParam = 0;

                // Checks run in order and the first match wins: hotel check-in items, a key
                // already in ListController (the cell's previous key excepted, so reselecting it
                // passes), family items, then payment fees, whose message takes a second text id.
                if (tmpItem.ItemType == (int)ItemType.CheckInHotel)
                {
                    msgErrorTID = 46791;
                }
                else if (this.ListController.Find(m => m.MenuId == this.MenuId && m.ItemId == tmpItem.KeyId && m.ItemId != oldKeyId) != null)
                {
                    msgErrorTID = 10469;
                }
                else if (tmpItem.ItemType == (int)ItemType.Family)
                {
                    msgErrorTID = 5059;
                }
                else if(tmpItem.ItemType.IsPaymentFee())
                {
                    msgErrorTID = 47201;
                    msgErrorParam = 47200;
                }

                if (msgErrorTID > 0)
                {
                    this.Focus = entryFixEventFocus;
                    if (msgErrorParam > 0)
                    {
                        MessageDG.ShowInfo(this, Language.Translate(4194), Language.Translate(msgErrorTID, msgErrorParam));
                    }
                    else
                    {
                        MessageDG.ShowInfo(this, Language.Translate(4194), Language.Translate(msgErrorTID));
                    }

                    ((Gtk.Entry)o).Text = (String.IsNullOrEmpty(itemOldItemId) == true ? "" : itemOldItemId);
                    this.Focus = entryFixEventFocus;
                    return;
                }

                ((Gtk.Entry)o).Text = $"[{tmpItem.KeyId}] {tmpItem.Description}";

                // Equipment items pass false as the last argument to FindTableOnEntry and all
                // others pass true; the price entry text is reset to 0.00 either way.
                bool isDiffPriceEquipament = tmpItem.ItemType != Convert.ToInt32(ItemType.Equipament);
                FindTableOnEntry(ConvertEntryItemToPrice((Gtk.Entry)o), "0.00", isDiffPriceEquipament);

                // Item entry names hold the line at index 9 and the position at index 14, so
                // entryLine3Item4 gives 3 and 4; any row already at that cell is replaced.
                int line = Convert.ToInt32(((Gtk.Entry)o).Name[9].ToString());
                int position = Convert.ToInt32(((Gtk.Entry)o).Name[14].ToString());
                this.ListController.RemoveAll(x => x.LineLevel == line && x.LinePosition == position);
                this.ListController.Add(new MenuCompositionBE(MenuId, tmpItem.KeyId, line, position));
            }

            // Reached after a cancelled search as well as after success, so focus ends on
            // entryFixEventFocus on every path except the error return above, which sets it
            // itself.
            this.Focus = entryFixEventFocus;
        }


    }
}
