/*
 * Builds and drives the client and order tabs of the delivery dialog, plus the path for leaving
 * it. Both tab notebooks put an empty-titled placeholder at index 0, and a SwitchPage handler
 * sends any selection of it to index 1, so ChangeTab adds one to its argument. GoToTab2 validates
 * the client tab, sets the delivery-tax labels from the address's region, moves to the order tab
 * and fills the last-order and most-requested grids through LoadProductsHistory. The tab-switch
 * handler reads the ResetMessager and dontShowQuestionNewOrder flags to decide whether returning
 * to the client tab asks about a new order. Exit asks for confirmation when deliveries are
 * pending, then restores global item-selection state and destroys the dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using Gdk;
using RalnoRa;
using RalnoRa.Entities;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using XRest.ViewModel;

namespace XRest
{
	public partial class DeliveryUI: Gtk.Dialog, RalnoRa.PosDevices.IIcBoxListener
	{
		/// <summary>
		/// Asks for confirmation only when pending deliveries exist. With none pending, the Count
		/// == 0 test short-circuits the question and the dialog closes at once. Answering No
		/// changes nothing and leaves the dialog open.
		/// </summary>
		public void Exit()
		{
			List<DeliveryStatusBE> pendingDeliverys = _deliveryProvider.GetAllPending();
			string origin = "";
			// The prefix names how many deliveries are pending. Exactly one uses text 20233 with a
			// literal "1", two or more use 40660 with the count, and zero leaves it empty. It goes
			// before question 20230, followed by a blank line.
			if (pendingDeliverys.Count == 1)
			{
				origin = string.Format(Language.Translate(20233), "1") + "\n\n";
			}
			else if (pendingDeliverys.Count > 1)
			{
				origin = string.Format(Language.Translate(40660), pendingDeliverys.Count) + "\n\n";
			}
			if (pendingDeliverys.Count == 0 || MessageDG.ShowQuestionYesNo(this, Language.Translate(37), origin + Language.Translate(20230)) == MessageDG.MessageResponse.Yes)
			{
				// From here the dialog undoes its global effects before Destroy ends this branch.
				// It leaves the notification manager and manager events, overwrites the shared
				// customer's VAT, re-applies the employee through item selection, clears
				// GlobalIsDelivery and reloads the initial page.
				NotificationManager.UnregisterClient(_notificationClientViewModel);
				ClearManagerEvents();
				if (GlobalVars.GlobalCustomer != null)
				{
					GlobalVars.GlobalCustomer.Vat = "999999990";
				}
				ItemsSelectionWT.GetInstance().APAGAT(false,false,_currentDb);
				// GlobalFixedEmployee decides which ItemsSelectionWT call receives the delivery
				// helper's employee number. Both calls get it as a string with false as the second
				// argument.
				if (GlobalVars.GlobalFixedEmployee)
				{
					ItemsSelectionWT.GetInstance().EMPRF_N(DeliveryHelper.Get().NumberEmployeeUser.ToString(), false);
				}
				else
				{
					ItemsSelectionWT.GetInstance().EMPR_N(DeliveryHelper.Get().NumberEmployeeUser.ToString(), false);
				}
				GlobalVars.GlobalIsDelivery = false;
				ItemsSelectionWT.GetInstance().LoadPage(GlobalVars.GlobalInitialPageNumber, "");
				Destroy();
			}
		}

		#region tabClient

		/// <summary>
		/// uscClient is always created, but tabs are added only for users that are not
		/// delivery-man-only. For those other users tabMain gets neither the placeholder nor the
		/// client tab.
		/// </summary>
		private void TabClient()
		{
			uscClient = new uscDeliveryTabClient(this, this);
			if (!currentUser.IsDeliveryManOnly())
			{
				// Index 0 is an empty-titled placeholder, and the handler below sends any
				// selection of it to index 1. Real tabs therefore start at 1, which is why
				// ChangeTab offsets by one.
				tabMain.AddNewTab("TAB_HACK", null, new VBox());
				tabMain.Tabs[0].TabTitle = "";
				// Selecting tab 1 while ResetMessager is true runs SelectTab1Action, which clears
				// the flag. Selecting any other real tab, or tab 1 while the flag is false, sets
				// it back to true. So the switch made by ResetTabForUnselectedCustomer only
				// re-arms the flag and asks nothing.
				tabMain.SwitchPage += delegate(object o, int page)
				{
					if (tabMain.CurrentTab == 0)
					{
						tabMain.CurrentTab = 1;
					}
					else if (tabMain.CurrentTab == 1 && ResetMessager)
					{
						SelectTab1Action();
					}
					else
					{
						ResetMessager = true;
					}
				};
				tabMain.AddNewTab(Language.Translate(4235), null, uscClient);
			}
		}

		/// <summary>
		/// Runs when the user comes back to the client tab. With dontShowQuestionNewOrder set,
		/// NewOrder starts without asking. Otherwise the yes/no question appears only if a customer
		/// is selected, the product list is non-empty or GlobalIsBrazil is true. Example: no
		/// customer, an empty list, not Brazil and the flag clear give no question and no new
		/// order.
		/// </summary>
		private void SelectTab1Action()
		{
			ResetMessager = false;
			bool existsItem = DeliveryHelper.Get().CurrentCustomer != null || (listT2Products.Count != 0);
			if (dontShowQuestionNewOrder || ((existsItem || GlobalVars.GlobalIsBrazil) && MessageDG.ShowQuestionYesNo(this, Language.Translate(20224), Language.Translate(40658)) == MessageDG.MessageResponse.Yes))
			{
				NewOrder();
				// The skip flag is one-shot and is cleared only after a new order has actually
				// started.
				dontShowQuestionNewOrder = false;
			}
			else
			{
				// When the current order is kept and is not being edited, only the client tab's
				// order date is reset.
				if (!DeliveryHelper.Get().EditOrder)
				{
					uscClient.ResetOrderDate();
				}
			}
		}

		/// <summary>
		/// i counts real tabs because index 0 is the placeholder. ChangeTab(0) selects the client
		/// tab at index 1, and ChangeTab(1) selects index 2, the next tab added after it.
		/// </summary>
		public void ChangeTab(int i)
		{
			tabMain.CurrentTab = i + 1;
		}

		/// <summary>
		/// Nothing happens unless ValidateTabClient accepts uscClient. The region warning below is
		/// only informational and does not stop the move to the order tab.
		/// </summary>
		public void GoToTab2()
		{
			if (DeliveryTabClientHelper.Get().ValidateTabClient(this.uscClient))
			{
                if (GlobalVars.GlobalListDeliveryRegion.Find(l => l.Id == DeliveryHelper.Get().CurrentAddress.DeliveryRegionId) == null)
                {
                    DeliveryConfigBE deliveryConfigBE = this._deliveryConfiguration;
                    // The warning needs a configuration with ForceUseDeliveryRegion on and a
                    // positive DefaultDeliveryRegion; if that id is not in
                    // GlobalListDeliveryRegion, the lookup below returns null and no warning
                    // is shown.
                    bool flag = deliveryConfigBE != null && deliveryConfigBE.ForceUseDeliveryRegion && _deliveryConfiguration.DefaultDeliveryRegion > 0;
                    if (flag)
                    {
                        DeliveryRegionBE deliveryRegionBE = GlobalVars.GlobalListDeliveryRegion.Find(l => l.Id == _deliveryConfiguration.DefaultDeliveryRegion);
                        if (deliveryRegionBE != null)
                        {
                            MessageDG.ShowInfo(this, Language.Translate(63), Language.Translate(46594, deliveryRegionBE.Description));
                        }
                    }
                }
                // Reaching the order tab through this path marks the order as delivery, not
                // take-away.
                DeliveryHelper.Get().TakeAway = false;
				// A customer with KeyId "0" gets the payment tab's delivery and tax buttons
				// locked.
				if (DeliveryHelper.Get().CurrentCustomer.KeyId == "0")
				{
					BlockPaymentButtons();
				}
                this.ChangeTab(1);

                // The delivery tax comes from the address's region only when its Type is 0, which
                // takes Value directly. Any other type, or no matching region, gives 0. Example: a
                // Type 0 region with Value 5 shows 5.00 as both tax and total, since the subtotal
                // is still 0.
                DeliveryRegionBE deliveryRegion = GlobalVars.GlobalListDeliveryRegion.Find(l => l.Id == DeliveryHelper.Get().CurrentAddress.DeliveryRegionId);
                decimal tax = 0;
                if (deliveryRegion != null)
                {
                    tax = deliveryRegion.Type == 0 ? deliveryRegion.Value : 0;
                }
                // The labels start as an empty order, with the total equal to the tax. The tax
                // uses plain 0.00 formatting, while the total uses the currency mask.
                this.labelT2Subtotal.Text = Language.Translate(10002) + ": 0.00";
                this.labelT2DeliveryTax.Text = Language.Translate(20063) + ": " + tax.ToString("0.00");
                this.labelT2Total.Text = Language.Translate(10202) + ": " + tax.ToString(GlobalVars.GlobalCurrency.MaskCurrency(false, true));
                this.LoadProductsHistory();

                // UpdateTotal runs only when products are already in the list, so an empty order
                // keeps the starting values above.
                if(listT2Products.Count > 0)
                {
                    UpdateTotal();
                }
				this.entryT2ProductName.GrabFocus();
			}
		}

		#endregion tabClient

		#region tabOrder

		/// <summary>
		/// Fills the last-order grid with the items of the customer's first returned order. It
		/// fills the request-more grid with up to ten of that order's items, summed per item key.
		/// Without a current customer it returns before touching either grid; with no orders it
		/// returns after emptying only the last-order grid.
		/// </summary>
		private void LoadProductsHistory()
		{
			if (DeliveryHelper.Get().CurrentCustomer == null)
			{
				return;
			}
			listT2LastOrder = new List<DeliveryItemBE>();
			gridT2LastOrder.ModifyList(listT2LastOrder);

			List<DeliveryStatusBE> customerOrders = _deliveryProvider.GetAll(DeliveryHelper.Get().CurrentCustomer.KeyId);
			if (customerOrders.Count == 0)
			{
				return;
			}

			// The first entry in the customer's orders is treated as the last order, so which
			// order appears depends on the order GetAll returns them in.
			DeliveryStatusBE lastOrder = customerOrders[0];
			string lastOrderFilter = "WHERE DeliveryStatusId = " + lastOrder.Id.ToString();
			listT2LastOrder = _deliveryItemProvider.GetAll("", lastOrderFilter);
			string discountText = "0 %";
			// Discount text appears only when subtotal and discount are both positive, which also
			// keeps the division off zero. Example: discount 5.00 on subtotal 40.00 gives 12.5,
			// shown as "$R 5.00 (12.50 %)". Otherwise every row shows "0 %".
			if (lastOrder.SubtotalValue > 0 && lastOrder.DiscountValue > 0)
			{
				decimal discountPercent = lastOrder.DiscountValue * 100 / lastOrder.SubtotalValue;
				discountText = "$R " + lastOrder.DiscountValue.ToString("0.00");
				discountText = discountText + " (" + Math.Round(discountPercent, 2, MidpointRounding.AwayFromZero).ToString("0.00") + " %)";
			}
			// Every line of the last order gets the same order date and the same order-wide
			// discount text.
			foreach (DeliveryItemBE item in listT2LastOrder)
			{
				item.StatusDh = lastOrder.OrderDate.ToString("yyyy-MM-dd HH:mm:ss");
				item.DiscountValueHolder = discountText;
			}
			// Columns 2 to 4 are StatusDh, Price and DiscountValueHolder. They are shown here and
			// hidden again below only when the grouped query returns rows.
			gridT2RequestMore.Columns[2].Visible = true;
			gridT2RequestMore.Columns[3].Visible = true;
			gridT2RequestMore.Columns[4].Visible = true;
			gridT2LastOrder.ModifyList(listT2LastOrder);

			listT2RequestMore = new List<DeliveryItemBE>();
			gridT2RequestMore.ModifyList(listT2RequestMore);
			// The query stays inside the same last order. It drops types [C] and [MP] and
			// descriptions containing "[S", "*", "+" or "-", then groups by ItemKeyId and sorts by
			// summed Quantity, exposed as TotalQuantity, highest first.
			string requestMoreFilter = "WHERE DeliveryStatusId = " + lastOrder.Id.ToString() + " AND Type <> '[C]' AND Type <> '[MP]' AND (Description not like '%[S%') AND (Description not like '%*%') AND (Description not like '%+%') AND (Description not like '%-%') GROUP BY ItemKeyId ORDER BY TotalQuantity DESC";
			List<DeliveryItemBE> mostRequested = _deliveryItemProvider.GetAll(",SUM(Quantity) as TotalQuantity", requestMoreFilter);
			if (mostRequested.Count != 0)
			{
				// At most ten rows are kept. Example: 14 grouped items yield the top 10, while 3
				// yield all 3.
				int count = Math.Min(mostRequested.Count, 10);
				for (int i = 0; i < count; i++)
				{
					listT2RequestMore.Add(mostRequested[i]);
				}
				// For the grouped rows only the item key and description stay visible.
				gridT2RequestMore.Columns[2].Visible = false;
				gridT2RequestMore.Columns[3].Visible = false;
				gridT2RequestMore.Columns[4].Visible = false;
				gridT2RequestMore.ModifyList(listT2RequestMore);
			}
		}

		/// <summary>
		/// Opens the blacklist dialog modally for the phone number currently typed in the client
		/// tab. Show does not wait for the dialog, so this method returns at once.
		/// </summary>
		private void BlackList()
		{
			Gtk.Dialog blackList = new DeliveryBlackListUI(uscClient.entryT1Phone.Text, this, DialogFlags.DestroyWithParent);
			blackList.Modal = true;
			blackList.Show();
		}

		/// <summary>
		/// Disables the payment tab's delivery, taxes and delivery-tax buttons. It gives the first
		/// two new labels and an orange background and shows a delivery tax of 0.00. Nothing in
		/// this method re-enables them.
		/// </summary>
		private void BlockPaymentButtons()
		{
			this.uscPayment.btnT3IsDelivery.Sensitive = false;
			this.uscPayment.btnT3IsDelivery.Text = Language.Translate(20277);
			this.uscPayment.btnT3IsDelivery.LabelBackground = new Color(206, 98, 0);
			this.uscPayment.btnT3Taxes.Text = Language.Translate(20279).ToUpper();
			this.uscPayment.btnT3Taxes.LabelBackground = new Color(206, 98, 0);
			this.uscPayment.btnT3Taxes.Sensitive = false;
			this.uscPayment.btnT3DeliveryTax.Sensitive = false;
			this.uscPayment.labelT3DeliveryTax.Text = "0.00";
		}

		/// <summary>
		/// Sends the user back to the client tab with a warning. Setting dontShowQuestionNewOrder
		/// makes the next SelectTab1Action start a new order without asking. Clearing ResetMessager
		/// makes the switch from ChangeTab(0) only re-arm the flag instead of running
		/// SelectTab1Action.
		/// </summary>
		private void ResetTabForUnselectedCustomer()
		{
			dontShowQuestionNewOrder = true;
			ResetMessager = false;
			FillTableProducts(0, "");
			ChangeTab(0);
			MessageDispatcher.Show(Language.Translate(20268), Language.Translate(63), MessageButton.OK, MessageImage.Warning);
		}

		/// <summary>
		/// Lays out the order tab: a fixed-width left column holding the product notebook, a right
		/// column with the product and observation boxes, and the order buttons below. The widgets
		/// are built for every user, but tabMain gets the tab only for users that are not
		/// delivery-man-only.
		/// </summary>
		private void TabOrdered()
		{
			VBox vbox1 = new VBox(false, 5);
			HBox hbox1 = new HBox();
			VBox vbox2 = new VBox();
			vbox2.WidthRequest = RalnoRa.Utils.ViewUtils.scale(290);

			CreateMyProducts(vbox2);                  // Caixa "Meus Produtos"

			VBox vbox3 = new VBox();
			this.CreateProducts(vbox3);                         // Caixa "Produtos"
			this.CreateObservations(vbox3);                 // Caixa "Observações"

			hbox1.PackStart(vbox2, true, true, 5);
			hbox1.PackStart(vbox3, true, true, 5);
			vbox1.PackStart(hbox1, true, true, 0);

			CreateOrderButtons(vbox1);
			if (!currentUser.IsDeliveryManOnly())
			{
				tabMain.AddNewTab(Language.Translate(20044), null, vbox1);
			}
		}

		/// <summary>
		/// Builds a notebook of three pages into vbox: the current order's products with quantity,
		/// fraction and delete buttons, the last order, and the most-requested items. Each page
		/// sits in its own frame. Column specs are comma-separated title, property, alignment and
		/// width strings.
		/// </summary>
		private void CreateMyProducts(VBox vbox)
		{
			VBox vbox2 = new VBox();
			// The last column shows the unit Price by default, or the line total from
			// TotalAmountHolder when LineTotalInsteadItemPrice is set.
			string strPrice = Language.Translate(6024) + ",Price,right,50";
			if (deliveryExtraConfig.LineTotalInsteadItemPrice)
			{
				strPrice = Language.Translate(10202) + ",TotalAmountHolder,right,50";
			}
			listT2Products = new List<DeliveryItemBE>();
			// The first column binds StatusDh under an empty title.
			gridT2Products = new DataGridList<DeliveryItemBE>(new List<DeliveryItemBE>(), ",StatusDh,left,20", Language.Translate(4294) + ",ItemKeyId,left,50", Language.Translate(4028) + ",Description,left,130", Language.Translate(4289) + ",QuantityHolder,right,50", strPrice);
			this.gridT2Products.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight(465);
			this.gridT2Products.SetTextMargin(30);
			gridT2Products.TreeView.CursorChanged += OnGridProductClicked;
			gridT2Products.SetSelectedRowColor(new Color(51, 102, 153));
			vbox2.PackStart(gridT2Products, true, true, 3);

			HBox hbox1 = new HBox();

			btnT2Increase = new XDctrButtonWT(new Pixbuf(RalnoRa.Utils.Constant.PathImagePageConfig + "add.png", RalnoRa.Utils.ViewUtils.scale(45), RalnoRa.Utils.ViewUtils.scaleHeight(30)), "");
            btnT2Increase.Name = "TabOrderBtnT2Increase";
            btnT2Increase.SetSizeRequest(RalnoRa.Utils.ViewUtils.scale(45), RalnoRa.Utils.ViewUtils.scaleHeight(30));
            btnT2Increase.ebImage.WidthRequest = RalnoRa.Utils.ViewUtils.scale(45);
			btnT2Increase.Clicked += OnButtonIncreaseQuantityClicked;
			// Increase, decrease and delete all start disabled, and nothing in this method enables
			// them.
			btnT2Increase.Sensitive = false;
			btnT2Increase.Text = string.Empty;
			hbox1.PackStart(btnT2Increase, false, false, 2);

			btnT2Decrease = new XDctrButtonWT(new Pixbuf(RalnoRa.Utils.Constant.PathImagePageConfig + "remove.png", RalnoRa.Utils.ViewUtils.scale(45), RalnoRa.Utils.ViewUtils.scaleHeight(30)), "");
            btnT2Decrease.Name = "TabOrderBtnT2Decrease";
            btnT2Decrease.SetSizeRequest(RalnoRa.Utils.ViewUtils.scale(45), RalnoRa.Utils.ViewUtils.scaleHeight(30));
            btnT2Decrease.ebImage.WidthRequest = RalnoRa.Utils.ViewUtils.scale(45);
			btnT2Decrease.Clicked += OnButtonDecreaseQuantityClicked;
			btnT2Decrease.Sensitive = false;
			btnT2Decrease.Text = string.Empty;
			hbox1.PackStart(btnT2Decrease, false, false, 2);

			btnT2Quantity = new XDctrButtonWT();
            btnT2Quantity.Name = "TabOrderBtnT2Quantity";
            btnT2Quantity.Text = Language.Translate(4289).ToUpper();
            btnT2Quantity.SetSizeRequest(RalnoRa.Utils.ViewUtils.scale(45), RalnoRa.Utils.ViewUtils.scaleHeight(30));
            btnT2Quantity.ebImage.WidthRequest = RalnoRa.Utils.ViewUtils.scale(45);
			btnT2Quantity.Clicked += (XDctrButtonWT button) => {
				SetQuantityProduct();
			};
			hbox1.PackStart(btnT2Quantity, false, false, 2);

			// The three fraction buttons use their Name as an on/off toggle, with "desativado" as
			// off and "ativado" as on. Turning one on sets newFractionated and makeFractionated
			// and sets itemsFractionated to its count of 2, 3 or 4. Turning it off clears both
			// flags but still sets the count. Example: turning on 1/2 and then 1/3 leaves both
			// named "ativado" and itemsFractionated at 3.
			btnT2MeiaPizza = new XDctrButtonWT(null, "1/2");
			btnT2MeiaPizza.SetSizeRequest(RalnoRa.Utils.ViewUtils.scale(49), RalnoRa.Utils.ViewUtils.scaleHeight(45));
			btnT2MeiaPizza.LabelBackground = new Color(232, 104, 80);
			btnT2MeiaPizza.Name = "desativado";
			hbox1.PackStart(btnT2MeiaPizza, false, false, 2);
			btnT2MeiaPizza.Clicked += (XDctrButtonWT button) => {
				if (btnT2MeiaPizza.Name == "desativado") {
                    newFractionated = true; //DELIVERY FRACIONADO #SD21
                    makeFractionated = true; //DELIVERY FRACIONADO #SD21
                    itemsFractionated = 2; //DELIVERY FRACIONADO #SD21
					ChangeColorFractionated(true, 2);
					btnT2MeiaPizza.Name = "ativado";
				} else {
                    newFractionated = false; //DELIVERY FRACIONADO #SD21
                    makeFractionated = false; //DELIVERY FRACIONADO #SD21
                    itemsFractionated = 2; //DELIVERY FRACIONADO #SD21
					ChangeColorFractionated(false, 2);
					btnT2MeiaPizza.Name = "desativado";
				}
			};

			btnT2TercoPizza = new XDctrButtonWT(null, "1/3");
			btnT2TercoPizza.LabelBackground = new Color(232, 104, 80);
			btnT2TercoPizza.SetSizeRequest(RalnoRa.Utils.ViewUtils.scale(49), RalnoRa.Utils.ViewUtils.scaleHeight(45));
			btnT2TercoPizza.Name = "desativado";
			hbox1.PackStart(btnT2TercoPizza, false, false, 2);
			btnT2TercoPizza.Clicked += (XDctrButtonWT button) => {
				if (btnT2TercoPizza.Name == "desativado") {
                    newFractionated = true; //DELIVERY FRACIONADO #SD21
                    makeFractionated = true; //DELIVERY FRACIONADO #SD21
                    itemsFractionated = 3; //DELIVERY FRACIONADO #SD21
					ChangeColorFractionated(true, 3);
					btnT2TercoPizza.Name = "ativado";
				} else {
                    newFractionated = false; //DELIVERY FRACIONADO #SD21
                    makeFractionated = false; //DELIVERY FRACIONADO #SD21
                    itemsFractionated = 3; //DELIVERY FRACIONADO #SD21
					ChangeColorFractionated(false, 3);
					btnT2TercoPizza.Name = "desativado";
				}
			};

			btnT2QuartoPizza = new XDctrButtonWT(null, "1/4");
			btnT2QuartoPizza.LabelBackground = new Color(232, 104, 80);
			btnT2QuartoPizza.SetSizeRequest(RalnoRa.Utils.ViewUtils.scale(49), RalnoRa.Utils.ViewUtils.scaleHeight(45));
			btnT2QuartoPizza.Name = "desativado";
			hbox1.PackStart(btnT2QuartoPizza, false, false, 2);
			btnT2QuartoPizza.Clicked += (XDctrButtonWT button) => {
				if (btnT2QuartoPizza.Name == "desativado") {
                    newFractionated = true; //DELIVERY FRACIONADO #SD21
                    makeFractionated = true; //DELIVERY FRACIONADO #SD21
                    itemsFractionated = 4; //DELIVERY FRACIONADO #SD21
					ChangeColorFractionated(true, 4);
					btnT2QuartoPizza.Name = "ativado";
				} else {
                    newFractionated = false; //DELIVERY FRACIONADO #SD21
                    makeFractionated = false; //DELIVERY FRACIONADO #SD21
                    itemsFractionated = 4; //DELIVERY FRACIONADO #SD21
					ChangeColorFractionated(false, 4);
					btnT2QuartoPizza.Name = "desativado";
				}
			};

			HBox hbox2 = new HBox();
			btnT2Delete = new XDctrButtonWT(ButtonType.Delete);
            btnT2Delete.Name = "TabOrderBtnT2Delete";
            btnT2Delete.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight(45);
			btnT2Delete.Clicked += OnButtonT2DeleteProductClicked;
			btnT2Delete.Sensitive = false;
			hbox2.PackStart(btnT2Delete, true, true, 2);

			vbox2.PackStart(hbox1, false, false, 3);
			vbox2.PackStart(hbox2, false, false, 3);

			Frame fr1 = new Frame();
			fr1.Add(vbox2);
			fr1.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight(350);

			VBox vbox3 = new VBox();

			listT2LastOrder = new List<DeliveryItemBE>();
			// The last-order and request-more grids allow multiple selection. Their Add buttons
			// pass true or false to AddToGridProducts respectively, and both start disabled.
			gridT2LastOrder = new DataGridList<DeliveryItemBE>(new List<DeliveryItemBE>(), Language.Translate(4251) + ",ItemKeyId,left,50", Language.Translate(4028) + ",Description,left,160", 
                                                               Language.Translate(10151) + ",StatusDh,left,100", Language.Translate(10153) + ",Price,right,100", Language.Translate(4287) + ",DiscountValueHolder,right,100");
			this.gridT2LastOrder.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight(465);
			this.gridT2LastOrder.SetTextMargin(30);
			gridT2LastOrder.TreeView.CursorChanged += OnGridLastOrderClicked;
			this.gridT2LastOrder.MultiSelect = true;
			this.gridT2LastOrder.SetSelectedRowColor(new Color(0, 153, 102));
			gridT2LastOrder.SetScrollBarPolicy(PolicyType.Automatic, PolicyType.Automatic);

			vbox3.PackStart(this.gridT2LastOrder, false, false, 3);

			Label lbl1 = new Label(Language.Translate(20210)); // Selecione os Produtos que Deseja e Clique em Adicionar
			lbl1.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight(45);
			lbl1.Yalign = 0.9f;
			vbox3.PackStart(lbl1, true, true, 2);

			btnT2AddToNewOrder = new XDctrButtonWT(ButtonType.Ok);
			btnT2AddToNewOrder.Text = Language.Translate(20209); // Adicionar
			btnT2AddToNewOrder.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight(45);
			btnT2AddToNewOrder.Clicked += (XDctrButtonWT button) => {
				AddToGridProducts(true);
			};
			btnT2AddToNewOrder.Sensitive = false;
			vbox3.PackStart(btnT2AddToNewOrder, true, true, 2);

			Frame fr2 = new Frame();
			fr2.Add(vbox3);
			fr2.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight(350);

			VBox vbox4 = new VBox();

			listT2RequestMore = new List<DeliveryItemBE>();
			gridT2RequestMore = new DataGridList<DeliveryItemBE>(new List<DeliveryItemBE>(), Language.Translate(4251) + ",ItemKeyId,left,50", Language.Translate(4028) + ",Description,left,160", 
                                                                Language.Translate(10151) + ",StatusDh,left,100", Language.Translate(10153) + ",Price,right,100", Language.Translate(4287) + ",DiscountValueHolder,right,100");
			this.gridT2RequestMore.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight(465);
			this.gridT2RequestMore.SetTextMargin(30);
			gridT2RequestMore.TreeView.CursorChanged += OnGridRequestMoreClicked;
			gridT2RequestMore.SetSelectedRowColor(new Color(0, 153, 102));
			this.gridT2RequestMore.MultiSelect = true;
			gridT2RequestMore.SetScrollBarPolicy(PolicyType.Automatic, PolicyType.Automatic);

			vbox4.PackStart(this.gridT2RequestMore, false, false, 3);

			Label lbl2 = new Label(Language.Translate(20210));
            lbl2.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight(45);
			lbl2.Yalign = 0.9f;
			vbox4.PackStart(lbl2, true, true, 2);

			btnT2AddToNewOrderRequest = new XDctrButtonWT(ButtonType.Ok);
			btnT2AddToNewOrderRequest.Text = Language.Translate(20209); // Adicionar
			btnT2AddToNewOrderRequest.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight(45);
			btnT2AddToNewOrderRequest.Clicked += (XDctrButtonWT button) => {
				AddToGridProducts(false);
			};
			btnT2AddToNewOrderRequest.Sensitive = false;
			vbox4.PackStart(btnT2AddToNewOrderRequest, true, true, 2);

			Frame fr3 = new Frame();
			fr3.Add(vbox4);
			fr3.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight(350);

			tabOrder = new NotebookXD();
			Frame fr = new Frame();
			fr.Add(tabOrder);

			// Uses the same placeholder trick as tabMain: page 0 is empty-titled and any switch to
			// it goes to page 1. The real pages are therefore 1 to 3, and page 1, the current
			// order, is selected first.
			tabOrder.AddNewTab("TAB_HACK", null, new VBox());
			tabOrder.Tabs[0].TabTitle = "";
			tabOrder.SwitchPage += delegate(object o, int page) {
				if (tabOrder.CurrentTab == 0)
				{
					tabOrder.CurrentTab = 1;
				}
			};

			tabOrder.AddNewTab(Language.Translate(20204), null, fr1);
			tabOrder.AddNewTab(Language.Translate(20205), null, fr2);
			tabOrder.AddNewTab(Language.Translate(20206), null, fr3);

			tabOrder.CurrentTab = 1;

			vbox.PackStart(fr, true, true, 3);
		}

		#endregion tabOrder
	}
}
