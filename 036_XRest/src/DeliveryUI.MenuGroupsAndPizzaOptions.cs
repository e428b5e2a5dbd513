/*
 * Builds the touch-button grids in the shared products table of the delivery dialog, for two
 * cases: the items of one menu group inside a multi-level menu combo, and the option buttons of a
 * pizza. Each fill first empties tableT2Products and then attaches item buttons six to a row along
 * with a row of fixed control buttons. Item buttons carry a type tag plus item key in their widget
 * Name and all share the OnButtonProductRelase handler. The menu-group grid's navigation buttons
 * change the shared fields menuComboLevel, menuComboFamiId, lastMenuComboGroup and
 * countItensMenuCombo and then rebuild through FillTableProductsMenuCombo. The pizza grid loads
 * PizzaConfig and ListPizzaConfigItem first, and its finish button ends the selection through
 * BtnConcluirPizza.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Gtk;
using RalnoRa.Entities;
using RalnoRa.PosDevices;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
    public partial class DeliveryUI : Gtk.Dialog, IIcBoxListener
    {
        /// <summary>
        /// Shows the items of groupId for the current menu combo (menuComboKeyId / menuComboLevel),
        /// optionally narrowed by filter, followed by a navigation row with more, back, group
        /// title, next and clear buttons.
        /// </summary>
        private void FillTableProductsMenuGroup(string idMenu, int groupId, string filter, bool showPrice = false)
        {
            // contador is the column (0 to 5) and linha the row of the next item button; both are
            // later used to place the navigation row.
            uint contador = 0, linha = 0;

            List<ItemBE> ListItemBEMenu = new();
            List<DeliveryItemBE> ListItemTable = new();
            DeliveryItemBE item;
            string groupDescription = "";

            // The delivery configuration can only force prices on; a caller passing true still
            // shows them when the setting is off.
            if (_deliveryConfiguration.IsShowPrice)
            {
                showPrice = true;
            }

            // Highest menu level of this combo, captured now and used by the next button's handler
            // to stop at the last level.
            var maxLivel = GlobalVars.GlobalListMenuComposition
                        .FindAll(l => l.MenuId == menuComboKeyId).Max(l => l.LineLevel);
            foreach (Widget child in tableT2Products.Children)
            {
                tableT2Products.Remove(child);
            }

            labelT2TitleProducts.Text = Language.Translate(20074); // Selecione os produtos

            // With a filter, an item matches on a case-insensitive substring of its description,
            // or on an exact case-insensitive key or barcode. Items whose key starts with "_" are
            // excluded only on this path.
            if (!string.IsNullOrEmpty(filter))
            {
                ListItemBEMenu = GlobalVars.GlobalListItemBE
                                .FindAll(l => (l.Description ?? "").Contains(filter, StringComparison.InvariantCultureIgnoreCase)
                                                || (l.KeyId ?? "").Equals(filter, StringComparison.InvariantCultureIgnoreCase)
                                                || (l.Barcode ?? "").Equals(filter, StringComparison.InvariantCultureIgnoreCase))
                                .Where(l => l.GroupId == groupId && l.GroupId != 0)
                                .Where(l => (!(l.KeyId ?? "").StartsWith("_"))
                                )?.ToList();
            }
            else
            {
                // Group 0 never matches on either path, so groupId 0 produces an empty grid with
                // only the control row.
                ListItemBEMenu = GlobalVars.GlobalListItemBE
                                .FindAll(l => l.GroupId == groupId && l.GroupId != 0);
            }
            // Drops discontinued items and items whose group is not visible as MENUBIG on this
            // terminal, then orders by description.
            ListItemBEMenu = FilterAndSortMenuItems(ListItemBEMenu);
            foreach (var itemBEMenu in ListItemBEMenu)
            {
                item = new()
                {
                    ItemKeyId = itemBEMenu.KeyId,
                    Description = itemBEMenu.Description,
                    Price = GetRetailPrice(itemBEMenu).ToString("0.00"),
                    Type = "[MP]" // cuidado ao modificar, este tipo "[MP]" é utilizado para identificar, depois, o tipo do movimento na entrega
                };
                ListItemTable.Add(item);
            }


            // Items fill row 0 left to right, six per row. With 14 items rows 0 and 1 are full and
            // row 2 holds two, leaving linha = 2 and contador = 2.
            for (int i = 0; i < ListItemTable.Count; i++)
            {
                EventBox ev = new EventBox();
                Label label = new Label();
                label.UseMarkup = true;
                label.WidthRequest = ViewUtils.scale(80);
                label.ModifyFg(StateType.Normal, new Gdk.Color(0xFF, 0xFF, 0xFF));
                if (!showPrice)
                    label.LabelProp = "<span font_desc=\"9\"><b>" + GLib.Markup.EscapeText(ListItemTable[i].Description) + "</b></span>";
                else
                    label.LabelProp = "<span font_desc=\"9\"><b>" + GLib.Markup.EscapeText(ListItemTable[i].Description) + "\n" + '[' + ListItemTable[i].Price + "] " + "</b></span>";


                // Wraps the description using an Arial font at the same scaled 9-point size as the
                // markup, so text fits the 80-unit label width.
                Function.StringWraper(label, new Font("Arial", (float)ViewUtils.scaleHeight(9), FontStyle.Regular, GraphicsUnit.Point));
                label.Justify = Justification.Center;
                ev.Add(label);
                // The widget carries no other reference to its item; its Name is the type tag
                // followed by the key, e.g. "[MP]" plus the item key.
                ev.Name = ListItemTable[i].Type + ListItemTable[i].ItemKeyId;

                // Press shows the skin's mouse-over colour; the release delegate below restores
                // the item colour before OnButtonProductRelase runs, because handlers fire in the
                // order they were added.
                ev.ButtonPressEvent += delegate
                {
                    ev.ModifyBg(StateType.Normal, SkinUtilsUI.LoadedSkin.SkinButton.ImageBackgroundColorMouseOver);
                };
                ev.ButtonReleaseEvent += delegate
                {
                    ev.ModifyBg(StateType.Normal, new Gdk.Color(88, 112, 88));
                };

                ev.ButtonReleaseEvent += OnButtonProductRelase;

                ev.SetSizeRequest(ViewUtils.scale(90), ViewUtils.scaleHeight(75));
                ev.ModifyBg(StateType.Normal, new Gdk.Color(88, 112, 88));

                tableT2Products.Attach(ev, contador, contador + 1, linha, linha + 1);

                contador++;
                if (contador == 6)
                {
                    contador = 0;
                    linha++;
                }
            }

            EventBox buttonUp = new EventBox();
            Label labelUp = new Label();
            labelUp.UseMarkup = true;

            labelUp.ModifyFg(StateType.Normal, new Gdk.Color(0xFF, 0xFF, 0xFF));
            labelUp.LabelProp = "<span font_desc=\"9\"><b>" + Language.Translate(20305) + "</b></span>"; // ver mais
            buttonUp.Add(labelUp);
            buttonUp.Name = "Botao";

            buttonUp.ButtonPressEvent += delegate
            {
                buttonUp.ModifyBg(StateType.Normal, SkinUtilsUI.LoadedSkin.SkinButton.ImageBackgroundColorMouseOver);
            };
            buttonUp.ButtonReleaseEvent += delegate
            {
                buttonUp.ModifyBg(StateType.Normal, new Gdk.Color(206, 98, 0));
            };

            buttonUp.SetSizeRequest(ViewUtils.scale(90), ViewUtils.scaleHeight(75));
            buttonUp.ModifyBg(StateType.Normal, new Gdk.Color(206, 98, 0));
            buttonUp.ButtonReleaseEvent += delegate (object o, ButtonReleaseEventArgs args)
            {
                // "More" clears the family and group selection and the search text, then redraws
                // the combo at the same level without changing it.
                menuComboFamiId = "";
                lastMenuComboGroup = 0;
                entryT2ProductName.Text = "";
                FillTableProductsMenuCombo(menuComboKeyId, menuComboLevel, "", false);

            };
            // contador is reset on reaching 6, so the second condition always holds and the row
            // depends on linha alone. Up to three item rows (linha up to 2) put the control row at
            // row 3; otherwise it goes right after the last item row, e.g. 20 items give linha 3
            // and row 4.
            if (linha <= 2 && contador <= 6)
            {
                tableT2Products.Attach(buttonUp, 0, 1, 3, 4);
            }
            else
            {
                tableT2Products.Attach(buttonUp, 0, 1, linha + 1, linha + 2);
            }

            EventBox buttonBack = new EventBox();
            Label labelBack = new Label();
            labelBack.UseMarkup = true;

            labelBack.ModifyFg(StateType.Normal, new Gdk.Color(0xFF, 0xFF, 0xFF));
            labelBack.LabelProp = "<span font_desc=\"9\"><b>" + Language.Translate(20304) + "</b></span>"; //Voltar
            buttonBack.Add(labelBack);
            buttonBack.Name = "Botao";

            buttonBack.ButtonPressEvent += delegate
            {
                buttonBack.ModifyBg(StateType.Normal, SkinUtilsUI.LoadedSkin.SkinButton.ImageBackgroundColorMouseOver);
            };
            buttonBack.ButtonReleaseEvent += delegate
           {
               buttonBack.ModifyBg(StateType.Normal, new Gdk.Color(0, 147, 204));
           };

            buttonBack.SetSizeRequest(ViewUtils.scale(90), ViewUtils.scaleHeight(75));
            buttonBack.ModifyBg(StateType.Normal, new Gdk.Color(0, 147, 204));

            // Back works only above level 1. It moves one level down, resets countItensMenuCombo
            // to 1 along with the selection fields, and rebuilds the combo view.
            buttonBack.ButtonReleaseEvent += delegate (object o, ButtonReleaseEventArgs args)
            {
                if (menuComboLevel > 1)
                {
                    menuComboFamiId = "";
                    countItensMenuCombo = 1;
                    lastMenuComboGroup = 0;
                    entryT2ProductName.Text = "";
                    menuComboLevel--;
                    FillTableProductsMenuCombo(menuComboKeyId, menuComboLevel, "", false); //se clicou botao voltar

                }
            };


            if (linha <= 2 && contador <= 6)
            {
                tableT2Products.Attach(buttonBack, 1, 2, 3, 4);
            }
            else
            {
                tableT2Products.Attach(buttonBack, 1, 2, linha + 1, linha + 2);
            }

            // The title cell shows the group's description and spans columns 2 to 4, between the
            // back and next buttons.
            groupDescription = GlobalVars.GlobalListItemGroups.Find(g => g.Id == groupId).Description;
            EventBox buttonInformation = new EventBox();
            Label labelInfo = new Label();
            labelInfo.UseMarkup = true;

            labelInfo.ModifyFg(StateType.Normal, new Gdk.Color(0x00, 0x00, 0x00));
            labelInfo.LabelProp = "<span font_desc=\"11\"><b>" + GLib.Markup.EscapeText(groupDescription) + @"</b></span>";
            buttonInformation.Add(labelInfo);
            buttonInformation.Name = "Botao";

            buttonInformation.ButtonPressEvent += delegate
            {
                buttonInformation.ModifyBg(StateType.Normal, SkinUtilsUI.LoadedSkin.SkinButton.ImageBackgroundColorMouseOver);
            };
            buttonInformation.ButtonReleaseEvent += delegate
            {
                buttonInformation.ModifyBg(StateType.Normal, new Gdk.Color(0xFF, 0xFF, 0xFF));
            };

            buttonInformation.SetSizeRequest(ViewUtils.scale(90), ViewUtils.scaleHeight(75));
            buttonInformation.ModifyBg(StateType.Normal, new Gdk.Color(0xFF, 0xFF, 0xFF));

            if (linha <= 2 && contador <= 6)
            {
                tableT2Products.Attach(buttonInformation, 2, 4, 3, 4);
            }
            else
            {
                tableT2Products.Attach(buttonInformation, 2, 4, linha + 1, linha + 2);
            }

            EventBox buttonNext = new EventBox();
            Label labelNext = new Label();
            labelNext.UseMarkup = true;

            labelNext.ModifyFg(StateType.Normal, new Gdk.Color(0xFF, 0xFF, 0xFF));
            labelNext.LabelProp = "<span font_desc=\"9\"><b>" + Language.Translate(20303) + "</b></span>"; // próximo
            buttonNext.Add(labelNext);
            buttonNext.Name = "Botao";

            buttonNext.ButtonPressEvent += delegate
            {
                buttonNext.ModifyBg(StateType.Normal, SkinUtilsUI.LoadedSkin.SkinButton.ImageBackgroundColorMouseOver);
            };
            buttonNext.ButtonReleaseEvent += delegate
           {
               buttonNext.ModifyBg(StateType.Normal, new Gdk.Color(0, 147, 204));
           };

            buttonNext.SetSizeRequest(ViewUtils.scale(90), ViewUtils.scaleHeight(75));
            buttonNext.ModifyBg(StateType.Normal, new Gdk.Color(0, 147, 204));

            // Next works only while the level is below maxLivel as it was when this grid was
            // built, and resets the same fields as back before redrawing one level up.
            buttonNext.ButtonReleaseEvent += delegate (object o, ButtonReleaseEventArgs args)
            {
                if (menuComboLevel < maxLivel)
                {
                    menuComboFamiId = "";
                    countItensMenuCombo = 1;
                    lastMenuComboGroup = 0;
                    entryT2ProductName.Text = "";
                    menuComboLevel++;
                    FillTableProductsMenuCombo(menuComboKeyId, menuComboLevel, "", false);

                }
            };


            if (linha <= 2 && contador <= 6)
            {
                tableT2Products.Attach(buttonNext, 4, 5, 3, 4);
            }
            else
            {
                tableT2Products.Attach(buttonNext, 4, 5, linha + 1, linha + 2);
            }

            EventBox buttonFinish = new EventBox();
            Label labelFinish = new Label();
            labelFinish.UseMarkup = true;

            labelFinish.ModifyFg(StateType.Normal, new Gdk.Color(0xFF, 0xFF, 0xFF));
            labelFinish.LabelProp = "<span font_desc=\"9\"><b>" + Language.Translate(20306) + "</b></span>"; // limpar
            buttonFinish.Add(labelFinish);
            buttonFinish.Name = "Botao";

            buttonFinish.ButtonPressEvent += delegate
            {
                buttonFinish.ModifyBg(StateType.Normal, SkinUtilsUI.LoadedSkin.SkinButton.ImageBackgroundColorMouseOver);
            };
            buttonFinish.ButtonReleaseEvent += delegate
            {
                buttonFinish.ModifyBg(StateType.Normal, new Gdk.Color(0x3E, 0x91, 0x00));
            };

            buttonFinish.SetSizeRequest(ViewUtils.scale(90), ViewUtils.scaleHeight(75));
            buttonFinish.ModifyBg(StateType.Normal, new Gdk.Color(0x3E, 0x91, 0x00));

            // Clearing calls the same routine as the clear-products button and passes no sender.
            buttonFinish.ButtonReleaseEvent += delegate (object o, ButtonReleaseEventArgs args)
            {
                btnT3ClearProductsClicked(null);
            };

            if (linha <= 2 && contador <= 6)
            {
                tableT2Products.Attach(buttonFinish, 5, 6, 3, 4);
            }
            else
            {
                tableT2Products.Attach(buttonFinish, 5, 6, linha + 1, linha + 2);
            }

            // Height is 120 scaled units per row for linha + 2 rows, with a minimum of three rows:
            // linha 0 or 1 gives 360 and linha 3 gives 600 before scaling.
            if (linha == 0) { linha = 1; }
            tableT2Products.HeightRequest = ViewUtils.scaleHeight(120 * Convert.ToInt32(linha + 2));
            tableT2Products.ShowAll();
        }

        /// <summary>
        /// Inner-joins items with their groups, so items whose GroupId has no entry in
        /// GlobalListItemGroups are also dropped. The result is a new list ordered by description.
        /// </summary>
        private List<ItemBE> FilterAndSortMenuItems(List<ItemBE> listItems)
        {
            listItems = (from c in listItems
                         join familia in GlobalVars.GlobalListItemGroups on c.GroupId equals familia.Id
                         where familia.IsVisibleOnCurrentTerminal(ItemGroupVisibilityType.MENUBIG) && !c.Discontinued
                         orderby c.Description
                         select c).ToList();
            return listItems;
        }

        /// <summary>
        /// Rebuilds the products table with the option buttons of the pizza keyPizza under a header
        /// row, and loads the pizza's configuration into PizzaConfig and ListPizzaConfigItem for
        /// later steps.
        /// </summary>
        private void FillTableProductsPizzaButtons(string keyPizza)
        {
            // linha starts at 1 because row 0 holds the header: the more button, the pizza name
            // and the finish button.
            uint contador = 0, linha = 1;
            int maxItens = 0;

            List<DeliveryItemBE> ListItemTable = new List<DeliveryItemBE>();
            ItemBE pizzaItem = GlobalVars.GlobalListItemBE.Find(l => l.KeyId == keyPizza);

            // The configuration is read fresh on every call, so each opening of the pizza grid
            // reflects the stored setup for this key.
            PizzaConfig = _pizzaConfigProvider.DbSelect(keyPizza, true);
            ListPizzaConfigItem = PizzaConfig.ListConfigItems;

            // Each child is unsubscribed from OnButtonProductRelase, whether it is a ButtonXD or
            // an EventBox, before it is removed and destroyed, so discarded widgets keep no link
            // to the shared handler.
            foreach (Widget child in tableT2Products.Children)
            {
                if (child is ButtonXD button)
                {
                    button.ButtonReleaseEvent -= OnButtonProductRelase;
                }
                else if (child is EventBox eventBox)
                {
                    eventBox.ButtonReleaseEvent -= OnButtonProductRelase;
                }

                tableT2Products.Remove(child);
                child.Dispose();
                child.Destroy();
            }

            // AddPizzaButtons appends to ListItemTable through the reference; the count it
            // produces decides how many buttons are drawn.
            AddPizzaButtons(PizzaConfig, ListPizzaConfigItem, ref ListItemTable);
            // At most 18 option buttons are drawn, which is three full rows (rows 1 to 3) of six;
            // any entries beyond 18 are not shown.
            maxItens = ListItemTable.Count > 18 ? 18 : ListItemTable.Count;
            labelT2TitleProducts.Text = Language.Translate(20074); // Selecione os produtos

            for (int i = 0; i < maxItens; i++)
            {
                EventBox ev = new EventBox();
                Label label = new Label();
                label.UseMarkup = true;
                label.WidthRequest = ViewUtils.scale(80);
                label.ModifyFg(StateType.Normal, new Gdk.Color(0xFF, 0xFF, 0xFF));
                label.LabelProp = "<span font_desc=\"9\"><b>" + GLib.Markup.EscapeText(ListItemTable[i].Description) + "</b></span>";

                Function.StringWraper(label, new Font("Arial", (float)ViewUtils.scaleHeight(9), FontStyle.Regular, GraphicsUnit.Point));
                label.Justify = Justification.Center;
                ev.Add(label);
                ev.Name = ListItemTable[i].Type + ListItemTable[i].ItemKeyId;

                ev.ButtonPressEvent += delegate
                {
                    ev.ModifyBg(StateType.Normal, SkinUtilsUI.LoadedSkin.SkinButton.ImageBackgroundColorMouseOver);
                };
                ev.ButtonReleaseEvent += delegate
                {
                    ev.ModifyBg(StateType.Normal, new Gdk.Color(88, 116, 152));
                };

                ev.ButtonReleaseEvent += OnButtonProductRelase;

                ev.SetSizeRequest(ViewUtils.scale(90), ViewUtils.scaleHeight(75));
                ev.ModifyBg(StateType.Normal, new Gdk.Color(88, 116, 152));

                // Options start in row 1, column 0. The seventh option wraps to row 2, column 0.
                tableT2Products.Attach(ev, contador, contador + 1, linha, linha + 1);

                contador++;
                if (contador == 6)
                {
                    contador = 0;
                    linha++;
                }
            }

            // Only the press and release colour handlers are attached to this button, so a click
            // changes its colour and nothing else.
            EventBox buttonUp = new EventBox();
            Label labelUp = new Label();
            labelUp.UseMarkup = true;

            labelUp.ModifyFg(StateType.Normal, new Gdk.Color(0xFF, 0xFF, 0xFF));
            labelUp.LabelProp = "<span font_desc=\"9\"><b>" + Language.Translate(20305) + "</b></span>"; // mais
            buttonUp.Add(labelUp);
            buttonUp.Name = "Botao";

            buttonUp.ButtonPressEvent += delegate
            {
                buttonUp.ModifyBg(StateType.Normal, SkinUtilsUI.LoadedSkin.SkinButton.ImageBackgroundColorMouseOver);
            };

            buttonUp.ButtonReleaseEvent += delegate
            {
                buttonUp.ModifyBg(StateType.Normal, new Gdk.Color(206, 98, 0));
            };
            buttonUp.SetSizeRequest(ViewUtils.scale(90), ViewUtils.scaleHeight(75));
            buttonUp.ModifyBg(StateType.Normal, new Gdk.Color(206, 98, 0));
            tableT2Products.Attach(buttonUp, 0, 1, 0, 1);

            EventBox buttonInformation = new EventBox();
            Label labelInfo = new Label();
            labelInfo.UseMarkup = true;

            labelInfo.ModifyFg(StateType.Normal, new Gdk.Color(0x00, 0x00, 0x00));
            // The header centre spans columns 1 to 4 and shows the description of the ItemBE whose
            // KeyId equals keyPizza.
            labelInfo.LabelProp = "<span font_desc=\"11\"><b>" + GLib.Markup.EscapeText(pizzaItem.Description) + @"</b></span>";
            buttonInformation.Add(labelInfo);
            buttonInformation.Name = "Botao";

            buttonInformation.ButtonPressEvent += delegate
            {
                buttonInformation.ModifyBg(StateType.Normal, SkinUtilsUI.LoadedSkin.SkinButton.ImageBackgroundColorMouseOver);
            };
            buttonInformation.ButtonReleaseEvent += delegate
            {
                buttonInformation.ModifyBg(StateType.Normal, new Gdk.Color(0xFF, 0xFF, 0xFF));
            };
            buttonInformation.SetSizeRequest(ViewUtils.scale(90), ViewUtils.scaleHeight(75));
            buttonInformation.ModifyBg(StateType.Normal, new Gdk.Color(0xFF, 0xFF, 0xFF));
            tableT2Products.Attach(buttonInformation, 1, 5, 0, 1);

            EventBox buttonFinish = new EventBox();
            Label labelFinish = new Label();
            labelFinish.UseMarkup = true;

            labelFinish.ModifyFg(StateType.Normal, new Gdk.Color(0xFF, 0xFF, 0xFF));
            labelFinish.LabelProp = "<span font_desc=\"9\"><b>" + Language.Translate(42539) + "</b></span>";
            buttonFinish.Add(labelFinish);
            buttonFinish.Name = "Botao";

            buttonFinish.ButtonPressEvent += delegate
            {
                buttonFinish.ModifyBg(StateType.Normal, SkinUtilsUI.LoadedSkin.SkinButton.ImageBackgroundColorMouseOver);
            };
            buttonFinish.ButtonReleaseEvent += delegate
            {
                buttonFinish.ModifyBg(StateType.Normal, new Gdk.Color(0x3E, 0x91, 0x00));
            };

            buttonFinish.SetSizeRequest(ViewUtils.scale(90), ViewUtils.scaleHeight(75));
            buttonFinish.ModifyBg(StateType.Normal, new Gdk.Color(0x3E, 0x91, 0x00));

            // Finishing the pizza is delegated to BtnConcluirPizza, which runs after the
            // colour-restore delegate added above.
            buttonFinish.ButtonReleaseEvent += delegate (object o, ButtonReleaseEventArgs args)
            {
                BtnConcluirPizza();
            };

            tableT2Products.Attach(buttonFinish, 5, 6, 0, 1);

            // ShowAll is required because newly attached GTK widgets stay hidden until shown.
            tableT2Products.ShowAll();
        }

    }

}
