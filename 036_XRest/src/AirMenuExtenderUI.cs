/*
 * Builds the GTK tiles and detail panels for AirMenu orders and handles their accept, discard and
 * reject callbacks. The constructor creates one AirMenuManager and attaches a submission handler,
 * which drops requests for other extenders and passes the rest to the base class. GetWidget and
 * GetInfoWidget pick reservation or regular builders from IsTableReservation. The detail and
 * reservation builders rebuild document lines from the table's AmFamilyList, link menu children
 * and sum totals or person counts. The accept, discard and reject callbacks go through the manager
 * and DeliveryExtenderManager to remove orders, clear the info panel and, when no orders remain,
 * move the main window.
 */
namespace XRest
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Gdk;
    using Gtk;
    using RalnoRa.Business;
    using RalnoRa.Entities;
    using RalnoRa.Entities.AirMenu;
    using static RalnoRa.Entities.AirMenu.AirMenuAPI;
    using RalnoRa.Data;
    using RalnoRa.Utils;
    using static RalnoRa.Utils.Localization;
    using Color = Gdk.Color;
    using Label = Gtk.Label;

    /// <summary>
    /// Air Menu extender UI.
    /// </summary>
    internal class AirMenuExtenderUI : DeliveryExtenderUIBase, IDeliveryExtenderUI
    {
        /// <summary>
        /// The extender manager.
        /// </summary>
        private readonly AirMenuManager _manager;

        /// <summary>
        /// Initializes a new instance of the <see cref="XRest.AirMenuExtenderUI"/> class.
        /// </summary>
        public AirMenuExtenderUI()
        {
            // The same manager instance backs Extender, Confirmation, RedirectTo and
            // RequestCancellation for the life of this object. The handler is attached per
            // instance through the DeliveryExtenderManager type, so every instance sees every
            // submission request and relies on the ExtenderId check in the handler to ignore
            // foreign ones.
            this._manager = new AirMenuManager(new AirMenuOperations());
            DeliveryExtenderManager.OrderSubmissionRequest += this.DeliveryExtenderOrderSubmissionRequest;
        }

        #region Implementation of IDeliveryExtenderUI

        /// <summary>
        /// Gets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        public string ExtenderId
        {
            get
            {
                // This id is compared with e.DeliveryStatus.ExtenderType in the submission
                // handler, so changing it changes which requests this class forwards to the base
                // class.
                return "AirMenu";
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="T:XRest.DeliveryExtenderUIBase"/> allow discard orders.
        /// </summary>
        /// <value><c>true</c> if allow discard orders; otherwise, <c>false</c>.</value>
        public bool AllowDiscardOrders
        {
            get
            {
                // Constant true: discarding is always offered, and CanDiscardOrder decides per
                // order whether it may go ahead.
                return true;
            }
        }

        /// <summary>
        /// Animations the icon.
        /// </summary>
        /// <returns>The icon.</returns>
        public string AnimationIcon(IDeliveryOrder order)
        {
            // Dralano (take-away) orders get their own animated icon and every other delivery type shares
            // the default one.
            return Constant.PathImageControls
            + (order.DeliveryType == AirMenuMode.Dralano.ToString() ? "dralano.gif" : "airmenu.gif");
        }

        /// <summary>
        /// Gets the delivery management.
        /// </summary>
        /// <returns>The delivery management.</returns>
        public IDeliveryExtender Extender
        {
            get
            {
                // Returns the manager built in the constructor rather than a new one, so state
                // held by the manager is shared across calls.
                return _manager;
            }
        }

        /// <summary>
        /// Gets the widget.
        /// </summary>
        /// <returns>The widget.</returns>
        public object GetWidget(IDeliveryOrder order)
        {
            // The as-cast makes non-Order inputs yield null instead of throwing, and callers
            // receive null as "no widget".
            Order airMenuOrder = order as Order;
            if (airMenuOrder == null)
            {
                return null;
            }
            // Reservations get the fixed orange reservation tile; every other Order gets the tile
            // whose colour and labels depend on table name, cancellation and MenuRelation.
            if (airMenuOrder.IsTableReservation)
            {
                return this.GetTableReservationWidget(airMenuOrder);
            }
            return this.GetMainWidget(airMenuOrder);
        }

        /// <summary>
        /// Gets the information widget.
        /// </summary>
        /// <returns>The information widget.</returns>
        /// <param name="order">Order.</param>
        public object GetInfoWidget(IDeliveryOrder order)
        {
            // Same dispatch as GetWidget, but for the larger detail panel: reservations get the
            // plain detail rows, other orders get the rows plus the item grid and totals.
            Order airMenuOrder = order as Order;
            if (airMenuOrder == null)
            {
                return null;
            }
            if (airMenuOrder.IsTableReservation)
            {
                return this.GetTableReservationInfoWidget(airMenuOrder);
            }
            return this.GetMainInfoWidget(airMenuOrder);
        }
        
        /// <summary>
        /// Handles the menu composition.
        /// </summary>
        /// <param name="documentsBodysList">Documents bodys list.</param>
        private void HandleMenuComposition(List<DocumentBodyBE> documentsBodysList)
        {
            // Walks the flat list in order. A Menu item opens a group at its SortLevel, and each
            // following item at that same level is added to the group: its Total goes into the
            // menu's Total and its ParentGuid is set to the menu's Guid. The first item at any
            // other level closes the group. Example: Menu(level 1, Total 0), A(level 1, 3),
            // B(level 1, 2), C(level 2, 4) gives Menu.Total 5 with A and B as children, while C
            // stays unparented. Totals accumulate in place, so the method must run once per
            // freshly built list.
            int level = 0;
            DocumentBodyBE parent = null;
            foreach (DocumentBodyBE item in documentsBodysList)
            {
                if (item.ItemType == (int)ItemType.Menu)
                {
                    // A second Menu item replaces the current parent even while a group is open,
                    // so consecutive menus each own only the items that follow them.
                    parent = item;
                    level = item.SortLevel;
                }
                else if (item.SortLevel == level && parent != null)
                {
                    // The items are changed in place, and GetMainInfoWidget hands this same list
                    // to the grid, so the menu row shows the summed Total and its children carry
                    // the link the grid is given.
                    parent.Total += item.Total;
                    item.ParentGuid = parent.Guid;
                }
                else
                {
                    // An item at another level resets the level and ends the last menu item's
                    // children.
                    level = 0;
                    // Once reset, later non-menu items at level 0 still do not attach, because
                    // parent is null until another Menu item appears.
                    parent = null;
                }
            }
        }

        #region Manager

        /// <summary>
        /// Determines whether this instance can be loaded.
        /// </summary>
        /// <returns><c>true</c> if this instance can be loaded; otherwise, <c>false</c>.</returns>
        public bool CanBeLoaded()
        {
            // Fills currec from the NetworkSync database context. The extender loads only when a
            // non-blank username is stored and the stored terminal equals IniFile.Terminal, so
            // other terminals sharing the same configuration skip it. A null LoginData counts as
            // blank through the ?. operator.
            AirMenuConfig currec = new AirMenuConfig();
            ConfigProvider provider = new ConfigProvider(DbContexts.NetworkSync);
            provider.Get(currec);

            if (string.IsNullOrWhiteSpace(currec.LoginData?.username) || currec.Terminal != IniFile.Terminal)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Determines whether this instance can accept order.
        /// </summary>
        /// <returns><c>true</c> if this instance can accept order; otherwise, <c>false</c>.</returns>
        /// <param name="order">Order.</param>
        /// <param name="message">Message.</param>
        public bool CanAcceptOrder(IDeliveryOrder order, out string message)
        {
            // Accepting is allowed only while the order is not cancelled. The translated message
            // is assigned on both outcomes.
            Order ord = (Order)order;
            message = Language.Translate(42484);

            return !ord.IsCanceled();
        }

        /// <summary>
        /// Called on accept order.
        /// </summary>
        /// <returns><c>true</c>, if on accept order was called, <c>false</c> otherwise.</returns>
        /// <param name="order">Order.</param>
        public bool OnAcceptOrder(IDeliveryOrder order, bool autoAccept)
        {
            Order deliveryOrder = order as Order;
            if (deliveryOrder == null)
            {
                return false;
            }

            // Confirmation is sent before any navigation, and its result is the return value
            // whatever the UI steps below do; a failed confirmation still clears the panel and may
            // still navigate.
            bool result = this._manager.Confirmation(deliveryOrder.Id, false);
            // Navigation runs only when DeliveryExtenderManager.Orders is empty at this point, so
            // the screen moves only once no orders are left.
            if (DeliveryExtenderManager.Orders.Count == 0)
            {
                DeliveryOrderRedirect redirectResult;

                // On-site orders skip the manager's RedirectTo call and go straight to the table
                // screen.
                if (deliveryOrder.OnSiteOrder)
                {
                    redirectResult = DeliveryOrderRedirect.ROOM_SET;
                }
                else
                {
                    redirectResult = this._manager.RedirectTo(deliveryOrder.Id);
                }


                // MENU_SET opens the delivery UI and ROOM_SET goes to tables; any other redirect
                // result leaves the screen as it is.
                if (redirectResult == DeliveryOrderRedirect.MENU_SET)
                {
                    DeliveryExtenderManager.OnShowDeliveryUI();
                }
                else if (redirectResult == DeliveryOrderRedirect.ROOM_SET)
                {
                    // With more than one confirmation counted, the panel for the zone matching
                    // GlobalAirMenuConfig.ZoneId opens instead of a single table; if no zone in
                    // GlobalListBoardZone matches, nothing opens.
                    if (DeliveryExtenderManager.ConfirmationCount > 1)
                    {
                        BoardZoneBE zone = GlobalVars.GlobalListBoardZone.Find(x => x.Id == GlobalVars.GlobalAirMenuConfig.ZoneId);
                        if (zone != null)
                        {
                            ItemsSelectionWT.GetInstance().MESA_PNL(zone.Description);
                        }
                    }
                    else
                    {
                        // With at most one confirmation, the main window jumps straight to this
                        // order's table number.
                        ItemsSelectionWT.GetInstance().mainWindow.SetBoardNumber(deliveryOrder.Table.Number, false, true, null);
                    }
                }
            }

            // The info panel is cleared on every path past the null check, whatever Confirmation
            // returned.
            DeliveryExtenderManager.OnClearUpInfoWidget();

            // Checked again after the steps above; when the list is empty the order request UI is
            // hidden with false.
            if (DeliveryExtenderManager.Orders.Count == 0)
            {
                DeliveryExtenderManager.OnShowOrderRequestUI(false);
            }

            return result;
        }

        /// <summary>
        /// Determines whether this instance can discard order the specified order.
        /// </summary>
        /// <returns><c>true</c> if this instance can discard order the specified order; otherwise, <c>false</c>.</returns>
        /// <param name="order">Order.</param>
        /// <param name="message">Message.</param>
        public bool CanDiscardOrder(IDeliveryOrder order, out string message)
        {
            // This mirrors CanAcceptOrder: discarding is allowed only for cancelled orders, so for
            // any Order exactly one of accept or discard is permitted.
            Order ord = (Order)order;
            message = Language.Translate(42485);

            return ord.IsCanceled();
        }

        /// <summary>
        /// Called on discard order the specified order.
        /// </summary>
        /// <returns><c>true</c> if on discard order the specified order; otherwise, <c>false</c>.</returns>
        /// <param name="order">Order.</param>
        public bool OnDiscardOrder(IDeliveryOrder order)
        {
            Order deliveryOrder = order as Order;
            if (deliveryOrder == null)
            {
                return false;
            }

            try
            {
                // Cancellation is checked again so a direct call on a live order returns false and
                // leaves it listed.
                if (!deliveryOrder.IsCanceled())
                {
                    return false;
                }

                // Removal here goes through DeliveryExtenderManager, while OnRejectOrder uses
                // AirMenuManager.RemoveOrder.
                DeliveryExtenderManager.RemoveOrder(deliveryOrder);
                DeliveryExtenderManager.OnClearUpInfoWidget();

                return true;
            }
            catch (Exception e)
            {
                // Exceptions from removal or panel clearing are logged and reported as false
                // rather than passed to the caller.
                Log.Write(e);
                return false;
            }
        }

        /// <summary>
        /// Determines whether this instance can reject order the specified order.
        /// </summary>
        /// <returns><c>true</c> if this instance can reject order the specified order; otherwise, <c>false</c>.</returns>
        /// <param name="order">Order.</param>
        /// <param name="message">Message.</param>
        public bool CanRejectOrder(IDeliveryOrder order, out string message)
        {
            // Rejection is never blocked, so no explanation text is needed.
            message = string.Empty;

            return true;
        }

        /// <summary>
        /// Called on reject order the specified order.
        /// </summary>
        /// <returns><c>true</c> if on reject order the specified order; otherwise, <c>false</c>.</returns>
        /// <param name="order">Order.</param>
        /// <param name="fromExternalDevice">If set to <c>true</c> from external device.</param>
        public bool OnRejectOrder(IDeliveryOrder order, bool fromExternalDevice)
        {
            Order deliveryOrder = order as Order;
            if (deliveryOrder == null)
            {
                return false;
            }

            MessageDG.MessageResponse result;
            // Only rejections started on this terminal ask the operator to confirm, with the order
            // counter shown in the question. Rejections from an external device go straight to
            // cancellation.
            if (!fromExternalDevice)
            {
                result = MessageDG.ShowQuestionYesNo(ItemsSelectionWT.GetInstance().mainWindow, Language.Translate(63), string.Format(Language.Translate(42486), deliveryOrder.OrderCounter));
                if (result != MessageDG.MessageResponse.Yes)
                {
                    // Any answer other than Yes returns true without cancelling, so true here
                    // means the call was handled, not that the order was rejected.
                    return true;
                }
            }

            // The order is removed and the panel cleared only when the manager reports the
            // cancellation request succeeded. On failure the order stays listed, but the method
            // still returns true.
            if (this._manager.RequestCancellation(deliveryOrder.Id, null))
            {
                AirMenuManager.RemoveOrder(deliveryOrder);
                DeliveryExtenderManager.OnClearUpInfoWidget();
            }

            return true;
        }

        /// <summary>
        /// Gets the client order phone number.
        /// </summary>
        /// <returns>The client order phone.</returns>
        /// <param name="order">Delivery order.</param>
        public string GetClientOrderPhone(IDeliveryOrder order)
        {
            Order deliveryOrder = order as Order;
            if (deliveryOrder != null && deliveryOrder.ExtraInfo != null)
            {
                // MobilePhone1 is preferred. When it is empty, MobilePhone2 is returned as it is,
                // which may itself be null or empty. Null is returned when the order is not an
                // Order or has no ExtraInfo.
                if (!String.IsNullOrEmpty(deliveryOrder.ExtraInfo.MobilePhone1))
                {
                    return deliveryOrder.ExtraInfo.MobilePhone1;
                }

                return deliveryOrder.ExtraInfo.MobilePhone2;
            }

            return null;
        }

        #endregion

        #endregion

        /// <summary>
        /// Deliveries the extender order submission request.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        private void DeliveryExtenderOrderSubmissionRequest(object sender, OrderSubmissionRequesEventArgs e)
        {
            // The event is shared by all extenders, so requests whose ExtenderType is not
            // "AirMenu" are ignored and only this extender's requests reach the base handler.
            if (ExtenderId != e.DeliveryStatus.ExtenderType)
            {
                return;
            }

            base.DeliveryExtenderOrderSubmissionRequest(e, false);
        }

        /// <summary>
        /// Gets the main widget.
        /// </summary>
        /// <returns>The main widget.</returns>
        /// <param name="order">Order.</param>
        private object GetMainWidget(Order order)
        {
            // Row: 1.
            Label labelRoom = new Label
            {
                WidthRequest = ViewUtils.scale(120)
            };
            // Five labels share the scaled 120 width of the tile. Their texts are filled at the
            // end from the MenuRelation branch, so the layout is fixed before any content is
            // known.
            SkinUtilsUI.Font.SetLabelFont(labelRoom, true, SkinUtilsUI.Font.FontSize.H3);

            // Row: 2.
            Label labelActionName = new Label
            {
                WidthRequest = ViewUtils.scale(120)
            };
            SkinUtilsUI.Font.SetLabelFont(labelActionName, true, SkinUtilsUI.Font.FontSize.H3);

            // Row: 3.
            Label labelHour = new Label
            {
                WidthRequest = ViewUtils.scale(120)
            };
            SkinUtilsUI.Font.SetLabelFont(labelHour, true, SkinUtilsUI.Font.FontSize.H4);

            // Row: 4.
            Label labelOrderCounter = new Label
            {
                WidthRequest = ViewUtils.scale(120)
            };
            SkinUtilsUI.Font.SetLabelFont(labelOrderCounter, true, SkinUtilsUI.Font.FontSize.Paragraph2);

            // Row: 6.
            Label labelUsername = new Label
            {
                WidthRequest = ViewUtils.scale(120)
            };
            SkinUtilsUI.Font.SetLabelFont(labelUsername, true, SkinUtilsUI.Font.FontSize.Paragraph4);

            // Final pack.
            VBox vbox = new VBox
            {
                WidthRequest = ViewUtils.scale(120),
                HeightRequest = ViewUtils.scaleHeight(120)
            };
            vbox.PackStart(labelRoom, true, true, 4);
            vbox.PackStart(labelActionName, true, true, 2);
            vbox.PackStart(labelHour, true, true, 2);
            vbox.PackStart(labelOrderCounter, true, true, 2);
            // PackEnd keeps the username at the bottom edge. A delivery label packed later with
            // PackEnd sits just above it.
            vbox.PackEnd(labelUsername, true, true, 2);
            Gtk.Fixed boxFixedBackground = new Gtk.Fixed();

            Gtk.Fixed fixedContainer = new Gtk.Fixed();
            // The background Fixed is placed first and the label box second at the same origin, so
            // the coloured area is drawn behind the labels; reversing the two Put calls would hide
            // the text.
            fixedContainer.Put(boxFixedBackground, 0, 0);
            fixedContainer.Put(vbox, 0, 0);

            Color mainColor, separatorColor;

            // The first match wins: a table name equal to the PIZZERIA enum name, then CAFETERIA,
            // then reservations, then the default. The reservation pair is the same orange used by
            // GetTableReservationWidget.
            if (order.Table.Name.Equals(DralanoEnterpriseType.PIZZERIA.ToString()))
            {
                mainColor = new Color(62, 145, 0);
                separatorColor = new Color(40, 94, 0);
            }
            else if (order.Table.Name.Equals(DralanoEnterpriseType.CAFETERIA.ToString()))
            {
                mainColor = new Color(0, 147, 204);
                separatorColor = new Color(0, 108, 150);
            }
            else if (order.IsTableReservation)
            {
                mainColor = new Color(255, 159, 0);
                separatorColor = new Color(191, 119, 0);
            }
            else
            {
                mainColor = new Color(53, 204, 159);
                separatorColor = new Color(0, 148, 104);
            }

            // Cancellation overrides only the main colour. The separator colour is unused in that
            // case because the separator is skipped for cancelled orders.
            if (order.IsCanceled())
            {
                mainColor = new Color(255, 0, 0);
            }

            SkinUtilsUI.Background.SetFixedBackgroundColor(boxFixedBackground, ViewUtils.scale(120), ViewUtils.scaleHeight(120), mainColor);

            // A DeliveryDate later than 1900-01-01 counts as set, while default or older values
            // mean no delivery time. The separator is put at unscaled y 115, so at scale 1 it
            // covers the last 5 pixels of the 120-high tile.
            if (!order.IsCanceled() && order.ExtraInfo.DeliveryDate > new DateTime(1900, 1, 1))
            {
                // Separator w/ delivery date.
                EventBox separator = new EventBox
                {
                    HeightRequest = ViewUtils.scaleHeight(5),
                    WidthRequest = ViewUtils.scale(120)
                };
                WidgetUtil.SetBackgroundColor(separator, separatorColor);

                fixedContainer.Put(separator, 0, 115);

                string deliveryDate = Language.Translate(42487) + "\n" + order.ExtraInfo.DeliveryDate.ToString("HH:mm");

                // Same-day deliveries show only HH:mm under one caption. Deliveries on another day
                // switch to a different caption with day, full month name and time.
                if (order.ExtraInfo.DeliveryDate.Date != DateTime.Now.Date)
                {
                    deliveryDate = Language.Translate(42488) + "\n" + order.ExtraInfo.DeliveryDate.ToString("dd MMMM HH:mm");
                }
                
                Label labelDelivery = new Label(deliveryDate)
                {
                    Xalign = 0.5f,
                    Justify = Justification.Center
                };

                SkinUtilsUI.Font.SetLabelFont(labelDelivery, true, SkinUtilsUI.Font.FontSize.Paragraph3);

                vbox.PackEnd(labelDelivery, true, true, 0);
            }

            // The "bill" and "waiter" relations show the table number, delivery type and time with
            // seconds. Every other relation uses the branch below, which adds the order counter
            // and provider name, so row 4 stays blank for bill and waiter.
            if (order.MenuRelation == "bill")
            {
                labelRoom.Text = Language.Translate(4124) + ":" + order.Table.Number.ToString();
                labelActionName.Text = order.DeliveryType;
                labelHour.Text = order.OrderDate.ToString("HH:mm:ss");

                int employeeNumber;
                // The employee id must parse as an int to be looked up in GlobalListEmployee. If
                // it is empty or not numeric, UserName is shown; if it parses but no employee
                // matches, the username label stays empty.
                if (!string.IsNullOrEmpty(order.EmployeeId) && int.TryParse(order.EmployeeId, out employeeNumber))
                {
                    if (GlobalVars.GlobalListEmployee.FirstOrDefault(x => x.Id == employeeNumber) != null)
                    {
                        labelUsername.Text = GlobalVars.GlobalListEmployee.FirstOrDefault(x => x.Id == employeeNumber)?.Name;
                    }
                }
                else
                {
                    labelUsername.Text = order.UserName;
                }
            }
            else if (order.MenuRelation == "waiter")
            {
                labelRoom.Text = Language.Translate(4124) + ":" + order.Table.Number.ToString();
                labelActionName.Text = order.DeliveryType;
                labelHour.Text = order.OrderDate.ToString("HH:mm:ss");
                labelUsername.Text = order.UserName;
            }
            else
            {
                // On-site orders show the caption plus the table number. Others show the table
                // name, which is also what the PIZZERIA/CAFETERIA colour check reads.
                if (order.OnSiteOrder)
                {
                    labelRoom.Text = $"{Language.Translate(4124)} {order.Table.Number}";
                }
                else
                {
                    labelRoom.Text = order.Table.Name;
                }

                labelActionName.Text = order.DeliveryType;
                // The date part appears only for orders placed on an earlier or later day, in
                // dd-MM form before the time.
                if (order.OrderDate.Date != DateTime.Now.Date)
                {
                    labelHour.Text = order.OrderDate.ToString("dd-MM HH:mm"); 
                }
                else
                {
                    labelHour.Text = order.OrderDate.ToString("HH:mm");
                }
                labelOrderCounter.Text = Language.Translate(523) + ": " + order.OrderCounter;

                // A non-empty provider name takes precedence over UserName, the same rule
                // GetInfoWidget applies in the detail panel.
                if (!String.IsNullOrEmpty(order.ExtraInfo.AM_PROVIDER_NAME)) {
                    labelUsername.Text = order.ExtraInfo.AM_PROVIDER_NAME;
                }
                else {
                    labelUsername.Text = order.UserName;
                }
            }

            return fixedContainer;
        }

        /// <summary>
        /// Gets the table reservation widget.
        /// </summary>
        /// <returns>The table reservation widget.</returns>
        /// <param name="order">Order.</param>
        private object GetTableReservationWidget(Order order)
        {
            // The lines are rebuilt on every call, each time with a new DeliveryManagerContext
            // over a clone of the current database, and are used here only to count persons.
            List<DocumentBodyBE> docBodies = new List<DocumentBodyBE>();

            if (order.Table.AmFamilyList != null && order.Table.AmFamilyList.Count > 0)
            {
                DeliveryManagerContext invoker = new DeliveryManagerContext(Db.CurrentDatabase.Clone());

                foreach (AmRelation amRelation in order.Table.AmFamilyList)
                {
                    AirMenuManager.ProcessIMenuRelation(invoker, amRelation, docBodies, order.Table.Number, 1, 0);
                }
            }

            // Persons are the summed Quantity of lines with key "9020", cast to int, for example
            // lines of 2 and 3 give 5. The count is written back onto ExtraInfo, which the
            // reservation detail panel later displays. With no relations the count is reset to 0.
            order.ExtraInfo.PersonCount = (int)docBodies.Where(x => x.ItemKeyId == "9020").Sum(x => x.Quantity);

            Label labelReservation = new Label(Language.Translate(42489));
            labelReservation.WidthRequest = ViewUtils.scale(120);
            SkinUtilsUI.Font.SetLabelFont(labelReservation, true, SkinUtilsUI.Font.FontSize.H4);

            // Today's reservations show only the time; other days show day, month and two-digit
            // year before it.
            string reservationDate = (order.ExtraInfo.DeliveryDate.Date == DateTime.Now.Date) ? order.ExtraInfo.DeliveryDate.ToString("HH:mm") : order.ExtraInfo.DeliveryDate.ToString("dd-MM-yy HH:mm");
            Label labelDeliveryDate = new Label(reservationDate);
            labelDeliveryDate.WidthRequest = ViewUtils.scale(120);
            SkinUtilsUI.Font.SetLabelFont(labelDeliveryDate, true, SkinUtilsUI.Font.FontSize.Paragraph1);

            Label labelOrderCounter = new Label($"{Language.Translate(523)}: {order.OrderCounter}");
            labelOrderCounter.WidthRequest = ViewUtils.scale(120);
            SkinUtilsUI.Font.SetLabelFont(labelOrderCounter, true, SkinUtilsUI.Font.FontSize.Paragraph2);

            Label labelAdultsCount = new Label($"{Language.Translate(20042)}: {order.ExtraInfo.PersonCount}");
            labelAdultsCount.WidthRequest = ViewUtils.scale(120);
            SkinUtilsUI.Font.SetLabelFont(labelAdultsCount, true, SkinUtilsUI.Font.FontSize.Paragraph2);

            Label labelUsername = new Label(order.UserName);
            labelUsername.WidthRequest = ViewUtils.scale(120);
            SkinUtilsUI.Font.SetLabelFont(labelUsername, true, SkinUtilsUI.Font.FontSize.Paragraph4);

            // Final pack.
            VBox vbox = new VBox();
            vbox.SetSizeRequest(ViewUtils.scale(120), ViewUtils.scaleHeight(120));
            // Top-down order is title, time, persons, counter, with the username pinned to the
            // bottom by PackEnd.
            vbox.PackStart(labelReservation, true, true, 5);
            vbox.PackStart(labelDeliveryDate, true, true, 3);
            vbox.PackStart(labelAdultsCount, true, true, 3);
            vbox.PackStart(labelOrderCounter, true, true, 3);
            vbox.PackEnd(labelUsername, true, true, 3);

            Gtk.Fixed boxFixedBackground = new Gtk.Fixed();
            Gtk.Fixed fixedContainer = new Gtk.Fixed();
            fixedContainer.Put(boxFixedBackground, 0, 0);
            fixedContainer.Put(vbox, 0, 0);

            // The orange background is fixed here. Unlike the main tile, cancellation does not
            // turn it red.
            SkinUtilsUI.Background.SetFixedBackgroundColor(boxFixedBackground, ViewUtils.scale(120), ViewUtils.scaleHeight(120), new Color(255, 159, 0));
            Color separatorColor = new Color(191, 119, 0);

            // Same set-date threshold as the main tile, but only the separator is drawn, with no
            // delivery caption.
            if (order.ExtraInfo.DeliveryDate > new DateTime(1900, 1, 1))
            {
                // Separator w/ delivery date.
                EventBox separator = new EventBox
                {
                    HeightRequest = ViewUtils.scaleHeight(5),
                    WidthRequest = ViewUtils.scale(120)
                };
                WidgetUtil.SetBackgroundColor(separator, separatorColor);

                fixedContainer.Put(separator, 0, 115);
            }

            return fixedContainer;
        }

        /// <summary>
        /// Gets the main information widget.
        /// </summary>
        /// <returns>The main information widget.</returns>
        /// <param name="deliveryOrder">Delivery order.</param>
        private object GetMainInfoWidget(Order deliveryOrder)
        {
            VBox vbox = new VBox();
            HBox hbox = new HBox();
            // The argument's static type is Order, so overload resolution picks the private VBox
            // GetInfoWidget(Order); the grid and totals are appended below its rows.
            vbox = (VBox)GetInfoWidget(deliveryOrder);
            List<XDctrGridViewColumn.Settings> columns = new List<XDctrGridViewColumn.Settings>() 
            {
                new XDctrGridViewColumn.Settings(nameof(DocumentBodyBE.ItemDescription), null, null, true, false) { Caption = Language.Translate(4291) },
                new XDctrGridViewColumn.Settings(nameof(DocumentBodyBE.QuantityHolder), null, null, true, false) { Caption = Language.Translate(4289) },
                new XDctrGridViewColumn.Settings(nameof(DocumentBodyBE.StringTotal), null, null, true, false) { Caption = Language.Translate(4290) }
            };

            // Columns bind to DocumentBodyBE properties by name. The tuple passes Guid and
            // ParentGuid, the same link HandleMenuComposition fills in for menu children.
            XDctrGridView<DocumentBodyBE> itemsGrid = new XDctrGridView<DocumentBodyBE>(null, null, columns, new Tuple<String, String>(nameof(DocumentBodyBE.Guid), nameof(DocumentBodyBE.ParentGuid)));
            itemsGrid.WidthRequest = ViewUtils.scale(330);
            // The grid is shown again whenever its visible data changes, so rows created after the
            // first ShowAll are also displayed.
            itemsGrid.VisibleDataChanged += (a, b) => { itemsGrid.ShowAll(); };

            vbox.PackStart(itemsGrid, true, true, 2);

            // Three rows follow: total, totalIVA and the amount to pay in a larger font. Their
            // texts are set only after the lines are built below.
            Label labelTotal = new Label(Language.Translate(10002) + ":");
            labelTotal.Xalign = 0;
            labelTotal.WidthRequest = ViewUtils.scale(110);
            SkinUtilsUI.Font.SetLabelFont(labelTotal, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            Label total = new Label();
            total.Xalign = 1;
            SkinUtilsUI.Font.SetLabelFont(total, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            hbox = new HBox();
            hbox.PackStart(labelTotal, false, false, 2);
            hbox.PackStart(total, true, true, 2);
            vbox.PackStart(hbox, false, false, 2);

            Label labelTotalIVA = new Label(Language.Translate(363) + ":");
            labelTotalIVA.Xalign = 0;
            labelTotalIVA.WidthRequest = ViewUtils.scale(110);
            SkinUtilsUI.Font.SetLabelFont(labelTotalIVA, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            Label totalIVA = new Label();
            totalIVA.Xalign = 1;
            SkinUtilsUI.Font.SetLabelFont(totalIVA, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            hbox = new HBox();
            hbox.PackStart(labelTotalIVA, false, false, 2);
            hbox.PackStart(totalIVA, true, true, 2);
            vbox.PackStart(hbox, false, false, 2);

            Label labelTotalPagar = new Label(Language.Translate(33319));
            labelTotalPagar.Xalign = 0;
            labelTotalPagar.WidthRequest = ViewUtils.scale(110);
            SkinUtilsUI.Font.SetLabelFont(labelTotalPagar, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            Label totalPagar = new Label();
            totalPagar.Xalign = 1;
            SkinUtilsUI.Font.SetLabelFont(totalPagar, true, SkinUtilsUI.Font.FontSize.H1);
            hbox = new HBox();
            hbox.PackStart(labelTotalPagar, false, false, 2);
            hbox.PackStart(totalPagar, true, true, 2);
            vbox.PackStart(hbox, false, false, 2);

            List<DocumentBodyBE> docBodies = new List<DocumentBodyBE>();

            // The lines are rebuilt only when the table has relations; otherwise the grid keeps no
            // source and all three totals come out 0.
            if (deliveryOrder.Table.AmFamilyList != null && deliveryOrder.Table.AmFamilyList.Count > 0)
            {
                DeliveryManagerContext invoker = new DeliveryManagerContext(Db.CurrentDatabase.Clone());

                foreach (AmRelation amRelation in deliveryOrder.Table.AmFamilyList)
                {
                    AirMenuManager.ProcessIMenuRelation(invoker, amRelation, docBodies, deliveryOrder.Table.Number, 1, 0);
                }

                // Composition runs only when at least one Menu line exists, so plain orders are
                // left unlinked.
                if (docBodies.Any(x => x.ItemType == (int)ItemType.Menu))
                {
                    HandleMenuComposition(docBodies);
                }

                itemsGrid.SetSource(docBodies);
            }

            // total sums TotalAmount over lines whose key is not "9019" plus Composite lines,
            // totalIVA sums "9019" lines plus Composite lines, and totalPagar sums every line.
            // Example: A(other key, 10), B("9019", 2), C(Composite, 3) gives total 13, totalIVA 5,
            // totalPagar 15.
            total.Text = docBodies.Where(x => (x.ItemKeyId != "9019" || x.ItemType == (int)ItemType.Composite)).Sum(x => x.TotalAmount).ToString(GlobalVars.GlobalCurrency.MaskCurrency(false, true));
            totalIVA.Text = docBodies.Where(x => x.ItemKeyId == "9019" || x.ItemType == (int)ItemType.Composite).Sum(x => x.TotalAmount).ToString(GlobalVars.GlobalCurrency.MaskCurrency(false, true));
            totalPagar.Text = docBodies.Sum(x => x.TotalAmount).ToString(GlobalVars.GlobalCurrency.MaskCurrency(false, true));

            // Packed at the end so the separator closes the panel below the totals.
            vbox.PackEnd(new HSeparator(), false, false, 0);

            return vbox;
        }

        /// <summary>
        /// Gets the table reservation information widget.
        /// </summary>
        /// <returns>The table reservation information widget.</returns>
        /// <param name="deliveryOrder">Delivery order.</param>
        private object GetTableReservationInfoWidget(Order deliveryOrder)
        {
            // The argument's static type is Order, so this calls the private VBox overload, and
            // reservation details get no item grid or totals.
            return this.GetInfoWidget(deliveryOrder);
        }

        /// <summary>
        /// Gets the information widget.
        /// </summary>
        /// <returns>The information widget.</returns>
        /// <param name="deliveryOrder">Delivery order.</param>
        private VBox GetInfoWidget(Order deliveryOrder)
        {
            VBox vbox = new VBox();
            HBox hbox = new HBox();

            Label labelOrderCounter, labelData, labelDeliveryDate, labelOrderDate, labelPersonCount, labelUsername, labelName, labelAddress, labelPhone, labelVat, labelPayment, labelObservations;
            Label counter, date, personCount, username, name, address, phone, vat, payment, observations;

            // A null order returns null before any widget is built.
            Order ord;
            if (deliveryOrder != null)
            {
                ord = deliveryOrder;
            }
            else
            {
                return null;
            }

            // Row: 1.
            labelOrderCounter = new Label(Language.Translate(523) + ":");
            labelOrderCounter.Xalign = 0;
            labelOrderCounter.WidthRequest = ViewUtils.scale(80);

            counter = new Label();
            counter.Xalign = 0;

            hbox.PackStart(labelOrderCounter, false, false, 2);
            hbox.PackStart(counter, false, true, 2);
            vbox.PackStart(hbox, false, false, 2);

            // Row: 2.
            labelData = new Label(Language.Translate(42492));
            labelData.Xalign = 0;
            labelData.WidthRequest = ViewUtils.scale(80);

            date = new Label();
            date.Xalign = 0;

            hbox = new HBox();
            hbox.PackStart(labelData, false, false, 2);
            hbox.PackStart(date, false, true, 2);
            vbox.PackStart(hbox, false, false, 2);

            // The reservation rows read ExtraInfo.PersonCount, which GetTableReservationWidget
            // sets. If that tile was never built for this order, whatever value ExtraInfo already
            // held is shown.
            if (deliveryOrder.IsTableReservation && deliveryOrder.ExtraInfo != null)
            {
                labelDeliveryDate = new Label(Language.Translate(42493));
                labelDeliveryDate.Xalign = 0;
                labelDeliveryDate.WidthRequest = ViewUtils.scale(80);

                labelOrderDate = new Label();
                labelOrderDate.Xalign = 0;

                hbox = new HBox();
                hbox.PackStart(labelDeliveryDate, false, false, 2);
                hbox.PackStart(labelOrderDate, false, true, 2);
                vbox.PackStart(hbox, false, false, 2);

                // Row: 6.
                labelPersonCount = new Label(Language.Translate(10313) + ":");
                labelPersonCount.Xalign = 0;
                labelPersonCount.WidthRequest = ViewUtils.scale(80);

                personCount = new Label();
                personCount.Xalign = 0;

                hbox = new HBox();
                hbox.PackStart(labelPersonCount, false, false, 2);
                hbox.PackStart(personCount, false, true, 2);
                vbox.PackStart(hbox, false, false, 2);

                // These fonts are applied only inside the reservation branch because these labels
                // exist only here.
                SkinUtilsUI.Font.SetLabelsFont(new[] { labelDeliveryDate, labelPersonCount }, false, SkinUtilsUI.Font.FontSize.Paragraph3);
                SkinUtilsUI.Font.SetLabelsFont(new[] { labelOrderDate, personCount }, false, SkinUtilsUI.Font.FontSize.Paragraph1);

                labelOrderDate.Text = deliveryOrder.ExtraInfo.DeliveryDate.ToString("yyyy-MM-dd HH:mm");
                personCount.Text = deliveryOrder.ExtraInfo.PersonCount.ToString();
            }
            else
            {
                labelDeliveryDate = new Label(Language.Translate(42488));
                labelDeliveryDate.Xalign = 0;
                labelDeliveryDate.WidthRequest = ViewUtils.scale(80);
                
                labelOrderDate = new Label(deliveryOrder.ExtraInfo.DeliveryDate.ToString("dd MMMM HH:mm"));

                // The delivery-date label is always created, but its row is packed only when
                // DeliveryDate is above DateTime.MinValue.
                if (deliveryOrder.ExtraInfo?.DeliveryDate != DateTime.MinValue && deliveryOrder.ExtraInfo?.DeliveryDate > DateTime.MinValue)
                {
                    hbox = new HBox();
                    hbox.PackStart(labelDeliveryDate, false, false, 2);
                    hbox.PackStart(labelOrderDate, false, true, 2);
                    vbox.PackStart(hbox, false, false, 2);
                }
            }

            // Row: 3.
            labelUsername = new Label("Username:");
            labelUsername.Xalign = 0;
            labelUsername.WidthRequest = ViewUtils.scale(80);

            username = new Label();
            username.Xalign = 0;

            hbox = new HBox();
            hbox.PackStart(labelUsername, false, false, 2);
            hbox.PackStart(username, false, true, 2);
            vbox.PackStart(hbox, false, false, 2);

            // Row: 5.
            if (!string.IsNullOrWhiteSpace(deliveryOrder.ExtraInfo?.Name))
            {
                labelName = new Label(Language.Translate(30444));
                labelName.Xalign = 0;
                labelName.WidthRequest = ViewUtils.scale(80);

                name = new Label();
                name.Xalign = 0;

                hbox = new HBox();
                hbox.PackStart(labelName, false, false, 2);
                hbox.PackStart(name, false, true, 2);
                vbox.PackStart(hbox, false, false, 2);

                SkinUtilsUI.Font.SetLabelFont(labelName, false, SkinUtilsUI.Font.FontSize.Paragraph3);
                SkinUtilsUI.Font.SetLabelFont(name, false, SkinUtilsUI.Font.FontSize.Paragraph1);

                name.Text = deliveryOrder.ExtraInfo.Name;
            }

            // Row: 7.
            labelVat = new Label(Language.Translate(30470));
            labelVat.Xalign = 0;
            labelVat.WidthRequest = ViewUtils.scale(80);

            vat = new Label();
            vat.Xalign = 0;

            hbox = new HBox();
            hbox.PackStart(labelVat, false, false, 2);
            hbox.PackStart(vat, false, true, 2);
            vbox.PackStart(hbox, false, false, 2);

            labelPhone = new Label(Language.Translate(42490));
            labelPhone.Xalign = 0;
            labelPhone.WidthRequest = ViewUtils.scale(80);

            phone = new Label();
            phone.Xalign = 0;

            hbox = new HBox();
            hbox.PackStart(labelPhone, false, false, 2);
            hbox.PackStart(phone, false, true, 2);
            vbox.PackStart(hbox, false, false, 2);

            // Row: 4.
            labelAddress = new Label(Language.Translate(30448));
            labelAddress.Xalign = 0;
            labelAddress.WidthRequest = ViewUtils.scale(80);

            address = new Label();
            address.Xalign = 0;
            address.Wrap = true;

            hbox = new HBox();
            hbox.PackStart(labelAddress, false, false, 2);
            hbox.PackStart(address, false, true, 2);
            vbox.PackStart(hbox, false, false, 2);

            // Row: 9.
            if (!deliveryOrder.IsTableReservation)
            {
                labelPayment = new Label(Language.Translate(31328));
                labelPayment.Xalign = 0;
                labelPayment.WidthRequest = ViewUtils.scale(80);

                payment = new Label();
                payment.Xalign = 0;

                hbox = new HBox();
                hbox.PackStart(labelPayment, false, false, 2);
                hbox.PackStart(payment, false, true, 2);
                vbox.PackStart(hbox, false, false, 2);

                SkinUtilsUI.Font.SetLabelFont(labelPayment, false, SkinUtilsUI.Font.FontSize.Paragraph3);
                SkinUtilsUI.Font.SetLabelFont(payment, false, SkinUtilsUI.Font.FontSize.Paragraph1);

                decimal parsedPayment;
                if (decimal.TryParse(deliveryOrder.ExtraInfo.Payment, out parsedPayment))
                {
                    payment.Text = $"{deliveryOrder.PaymentMethod ?? string.Empty} ({parsedPayment}{GlobalVars.GlobalActualCurrency.Symbol})"; 
                }
                else
                {
                    payment.Text = deliveryOrder.PaymentMethod ?? string.Empty;
                }
            }

            // Row: 10.
            if (!string.IsNullOrWhiteSpace(deliveryOrder.ExtraInfo?.Obs))
            {
                labelObservations = new Label(Language.Translate(36118));
                labelObservations.Xalign = 0;
                labelObservations.WidthRequest = ViewUtils.scale(80);

                observations = new Label();
                observations.Xalign = 0;
                observations.Wrap = true;

                hbox = new HBox();
                hbox.PackStart(labelObservations, false, false, 2);
                hbox.PackStart(observations, false, true, 2);

                vbox.PackStart(hbox, false, false, 2);

                SkinUtilsUI.Font.SetLabelFont(labelObservations, false, SkinUtilsUI.Font.FontSize.Paragraph3);
                SkinUtilsUI.Font.SetLabelFont(observations, false, SkinUtilsUI.Font.FontSize.Paragraph1);

                observations.Text = deliveryOrder.ExtraInfo.Obs;
            }

            // Bulk styling covers only the rows that are always present. Conditional rows were
            // styled inside their own blocks.
            SkinUtilsUI.Font.SetLabelsFont(new[] { labelOrderCounter, labelData, labelUsername, labelVat, labelPhone, labelAddress }, false, SkinUtilsUI.Font.FontSize.Paragraph3);
            SkinUtilsUI.Font.SetLabelsFont(new[] { counter, date, username, vat, phone, address }, false, SkinUtilsUI.Font.FontSize.Paragraph1);

            counter.Text = deliveryOrder.OrderCounter.ToString();
            date.Text = deliveryOrder.OrderDate.ToString("yyyy-MM-dd HH:mm");
            username.Text = deliveryOrder.UserName;

            // VAT, phone and address are filled only when ExtraInfo exists. The phone shows both
            // numbers on two lines with nulls as empty text, so a missing number leaves one blank
            // line.
            if (deliveryOrder.ExtraInfo != null)
            {
                vat.Text = deliveryOrder.ExtraInfo.Vat ?? string.Empty;
                phone.Text = (deliveryOrder.ExtraInfo.MobilePhone1 ?? string.Empty) + "\n" + (deliveryOrder.ExtraInfo.MobilePhone2 ?? string.Empty);
                address.Text = deliveryOrder.ExtraInfo.GetAddress();

                // A non-empty provider name replaces the UserName set earlier, matching the tile's
                // username rule.
                if (!String.IsNullOrEmpty(deliveryOrder.ExtraInfo.AM_PROVIDER_NAME)) {
                    username.Text = deliveryOrder.ExtraInfo.AM_PROVIDER_NAME;
                }
            }

            return vbox;
        }
    }
}
