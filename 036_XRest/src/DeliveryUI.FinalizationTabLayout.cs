/*
 * Builds the finalization tab of the delivery dialog and handles payment entry on it.
 * CreateInterface stacks three rows into the dialog's main box: order and delivery-person
 * summaries, then the payment-type grid beside the totals and cashier-account panel, then the
 * occurrence text box with the back and finish buttons. It stores the widgets it creates in fields
 * that the other methods read and write. OnButtonPaymentClickedTab5 opens a numeric keyboard for
 * one payment type, updates its entry in listT5Payment, redraws the grid and refreshes the change,
 * repique and difference figures. ClearFieldsT5 empties those widgets and rebuilds the payment
 * list, and the cashier helpers pick accounts from the online list or the single offline default.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;

using RalnoRa.Entities;
using RalnoRa.PosDevices;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

using Gtk;

namespace XRest
{
    public partial class DeliveryUI : Dialog, IIcBoxListener
    {
        /// <summary>
        /// Must run before ClearFieldsT5 or OnButtonPaymentClickedTab5, because both dereference
        /// label, entry, table and list fields that are only assigned here. Widgets are packed with
        /// expand and fill off almost everywhere, so sizes come from the scaled size requests
        /// rather than from the window.
        /// </summary>
        private void CreateInterface(VBox mainVBox)
        {
            // Top row: the delivery summary and the delivery-person summary sit side by side with
            // 20 pixels between them.
            HBox HBoxInfo3 = new HBox(false, 20);

            // label Entrega
            VBox VBoxDelivery = new VBox();
            Label labelTittleDelivery = new Label(Language.Translate(20044));
            labelTittleDelivery.SetAlignment(0.0f, 0.5f);
            labelTittleDelivery.ModifyFont(Pango.FontDescription.FromString("Sans 12"));
            VBoxDelivery.PackStart(labelTittleDelivery, false, false, 5);

            //Informações de Delivery
            VBox VBoxDeliveryInfo = new VBox();

            Label label;

            HBox HBoxOrderNumber = new HBox();
            label = new Label("   " + Language.Translate(20044) + ": ");
            // Caption labels pass false to FormatLabel and value labels pass true; every
            // caption/value pair below follows the same pattern.
            FormatLabel(ref label, false);
            HBoxOrderNumber.PackStart(label, false, false, 3);
            // Value labels start empty, and ClearFieldsT5 resets each of them to empty between
            // orders.
            labelT5OrderNumber = new Label("");
            FormatLabel(ref labelT5OrderNumber, true);
            HBoxOrderNumber.PackStart(labelT5OrderNumber, false, false, 3);
            VBoxDeliveryInfo.PackStart(HBoxOrderNumber, false, false, 0);

            HBox HBoxClientName = new HBox();
            label = new Label("   Cliente: ");
            FormatLabel(ref label, false);
            HBoxClientName.PackStart(label, false, false, 3);
            labelT5ClientName = new Label("");
            FormatLabel(ref labelT5ClientName, true);
            HBoxClientName.PackStart(labelT5ClientName, false, false, 3);
            VBoxDeliveryInfo.PackStart(HBoxClientName, false, false, 0);

            HBox HBoxClientAddress = new HBox();
            label = new Label("   " + Language.Translate(2504) + ": ");
            FormatLabel(ref label, false);
            HBoxClientAddress.PackStart(label, false, false, 3);
            labelT5ClientAddress = new Label("");
            FormatLabel(ref labelT5ClientAddress, true);
            HBoxClientAddress.PackStart(labelT5ClientAddress, false, false, 3);
            VBoxDeliveryInfo.PackStart(HBoxClientAddress, false, false, 0);

            #region Container de Delivery
            Frame FrameDeliveryInfo = new Frame();
            FrameDeliveryInfo.Add(VBoxDeliveryInfo);
            // Both summary frames request the same scaled 472 by 145 size, so the two columns line
            // up.
            FrameDeliveryInfo.SetSizeRequest(ViewUtils.scale(472), ViewUtils.scaleHeight(145));
            #endregion
            VBoxDelivery.PackStart(FrameDeliveryInfo, false, false, 0);



            // label Entregador
            VBox vboxDeliveryMan = new VBox();
            Label labelTittleDeliveryMan = new Label(Language.Translate(20221));
            labelTittleDeliveryMan.SetAlignment(0.0f, 0.5f);
            labelTittleDeliveryMan.ModifyFont(Pango.FontDescription.FromString("Sans 12"));
            vboxDeliveryMan.PackStart(labelTittleDeliveryMan, false, false, 5);


            //Informações onde vai ficar quem entregou pedido
            VBox VBoxT5DeliveryManInfo = new VBox();

            HBox HBoxDeliveryManName = new HBox();
            label = new Label("   " + Language.Translate(4291) + ": ");
            FormatLabel(ref label, false);
            HBoxDeliveryManName.PackStart(label, false, false, 3);
            labelT5DeliveryManName = new Label("");
            FormatLabel(ref labelT5DeliveryManName, true);
            HBoxDeliveryManName.PackStart(labelT5DeliveryManName, false, false, 3);
            VBoxT5DeliveryManInfo.PackStart(HBoxDeliveryManName, false, false, 0);

            HBox HBoxDeliveryManPhone = new HBox();
            label = new Label("   " + Language.Translate(4264) + ": ");
            FormatLabel(ref label, false);
            HBoxDeliveryManPhone.PackStart(label, false, false, 3);
            labelT5DeliveryManPhone = new Label("");
            FormatLabel(ref labelT5DeliveryManPhone, true);
            HBoxDeliveryManPhone.PackStart(labelT5DeliveryManPhone, false, false, 3);
            VBoxT5DeliveryManInfo.PackStart(HBoxDeliveryManPhone, false, false, 0);

            HBox HBoxdeliveryManTime = new HBox();
            label = new Label("   " + Language.Translate(20228) + ": ");
            FormatLabel(ref label, false);
            HBoxdeliveryManTime.PackStart(label, false, false, 3);
            labelT5DeliveryManTime = new Label("");
            FormatLabel(ref labelT5DeliveryManTime, true);
            HBoxdeliveryManTime.PackStart(labelT5DeliveryManTime, false, false, 3);
            VBoxT5DeliveryManInfo.PackStart(HBoxdeliveryManTime, false, false, 0);

            #region container de quem entregou pedido
            Frame FrameDeliveryMenInfo = new Frame();
            FrameDeliveryMenInfo.Add(VBoxT5DeliveryManInfo);
            FrameDeliveryMenInfo.SetSizeRequest(ViewUtils.scale(472), ViewUtils.scaleHeight(145));
            #endregion

            vboxDeliveryMan.PackStart(FrameDeliveryMenInfo, false, false, 0);


            //deixa label e informações do lado esquerda da tela
            HBoxInfo3.PackStart(VBoxDelivery, false, false, 0);
            HBoxInfo3.PackStart(vboxDeliveryMan, false, false, 0);

            HBox HBoxPrincipal = new HBox(false, 20);
            //Frame para o container do contas a pagar
            VBox VBoxPayment = new VBox();
            Label labelTittlePayment = new Label(Language.Translate(14024));
            labelTittlePayment.SetAlignment(0.0f, 0.5f);
            labelTittlePayment.ModifyFont(Pango.FontDescription.FromString("Sans 12"));
            VBoxPayment.PackStart(labelTittlePayment, false, false, 5);

            //Container onde receb as infomaçoes do contas a pagar
            tableT5Payment = new Table(3, 4, true);
            // Only payment types with VisibleDelivery set and a mechanism other than Deposit are
            // offered. Each starts unselected at zero, and its Id is kept as a string that
            // OnButtonPaymentClickedTab5 converts back with Convert.ToInt32. ClearFieldsT5 repeats
            // this loop, so a change to the filter has to be made in both places.
            listT5Payment = new List<DeliveryPaymentTypeBE>();
            foreach (PaymentTypeBE payment in GlobalVars.GlobalListPaymentType.FindAll(l => l.VisibleDelivery && !l.PaymentMechanism.Equals(PaymentMechanism.Deposit.ToString())))                
            {
                DeliveryPaymentTypeBE newPayment = new DeliveryPaymentTypeBE();
                newPayment.Id = payment.Id.ToString();
                newPayment.Description = payment.Description;
                newPayment.Type = payment.PaymentMechanism;
                newPayment.Price = 0m;
                newPayment.Selected = false;
                listT5Payment.Add(newPayment);
            }

            // Fills the grid from listT5Payment, the same call the payment handler and
            // ClearFieldsT5 make after changing the list.
            FillPaymentTable(tableT5Payment, listT5Payment, 5);

            #region container tableT5Payment
            Frame FramePayments = new Frame();
            FramePayments.Add(tableT5Payment);
            FramePayments.WidthRequest = ViewUtils.scale(472);
            FramePayments.HeightRequest = ViewUtils.scaleHeight(310);
            #endregion
            VBoxPayment.PackStart(FramePayments, false, false, 0);


            // Frame para o container das informaçoes da conta
            VBox VBoxInfoPayment = new VBox();
            HBox HBoxInfoSuperior = new HBox();
            // The totals panel holds delivery tax, total, change, an optional repique row and the
            // difference, each as a 90-wide caption beside an 80-wide right-aligned value.
            Label labelInfo = new Label(Language.Translate(20227));
            labelInfo.SetAlignment(0.0f, 0.5f);
            labelInfo.ModifyFont(Pango.FontDescription.FromString("Sans 12"));
            VBoxInfoPayment.PackStart(labelInfo, false, false, 5);


            //Container dos pagamentos
            VBox VBoxT5Payments = new VBox();
            HBox HBoxT5DeliveryTax = new HBox();
            label = new Label("   " + Language.Translate(20278) + ": ");
            FormatLabel(ref label, false);
            label.WidthRequest = ViewUtils.scale(90);
            HBoxT5DeliveryTax.PackStart(label, false, false, 3);
            labelT5DeliveryTax = new Label("");
            labelT5DeliveryTax.SetAlignment(1.0f, 0.5f);
            labelT5DeliveryTax.SetSizeRequest(ViewUtils.scale(80), ViewUtils.scaleHeight(35));
            labelT5DeliveryTax.ModifyFont(Pango.FontDescription.FromString("Sans bold 10"));
            HBoxT5DeliveryTax.PackStart(labelT5DeliveryTax, false, false, 3);
            VBoxT5Payments.PackStart(HBoxT5DeliveryTax, false, false, 5);

            HBox HBoxT5TotalValue = new HBox();
            label = new Label("   " + Language.Translate(10202) + ": ");
            FormatLabel(ref label, false);
            label.WidthRequest = ViewUtils.scale(90);
            HBoxT5TotalValue.PackStart(label, false, false, 3);
            labelT5TotalValue = new Label("");
            labelT5TotalValue.SetAlignment(1.0f, 0.5f);
            labelT5TotalValue.SetSizeRequest(ViewUtils.scale(80), ViewUtils.scaleHeight(35));
            labelT5TotalValue.ModifyFont(Pango.FontDescription.FromString("Sans bold 10"));
            HBoxT5TotalValue.PackStart(labelT5TotalValue, false, false, 3);
            VBoxT5Payments.PackStart(HBoxT5TotalValue, false, false, 5);

            HBox HBoxT5Exchange = new HBox();
            label = new Label("   " + Language.Translate(14238) + ": ");
            FormatLabel(ref label, false);
            label.WidthRequest = ViewUtils.scale(90);
            HBoxT5Exchange.PackStart(label, false, false, 3);
            // Change is an editable entry rather than a label. Key releases run
            // OnEntryT5ExchangeKey, and the payment handler also calls it directly with null
            // arguments after writing a computed change.
            entryT5Exchange = new Entry();
            entryT5Exchange.Xalign = 1;
            entryT5Exchange.SetSizeRequest(ViewUtils.scale(80), ViewUtils.scaleHeight(35));
            entryT5Exchange.ModifyFont(Pango.FontDescription.FromString("Sans bold 10"));
            entryT5Exchange.KeyReleaseEvent += OnEntryT5ExchangeKey;
            HBoxT5Exchange.PackStart(entryT5Exchange, false, false, 3);
            VBoxT5Payments.PackStart(HBoxT5Exchange, false, false, 5);
            // Created even when its row is not shown, because the payment handler always writes
            // its Text.
            labelT5Repique = new Label();


            // The repique row is added only when SolroMex.ClientCountryCode equals 55.
            if (SolroMex.ClientCountryCode == 55)
            {
                HBox HBoxRepique = new HBox();
                label = new Label("   Repique: ");
                FormatLabel(ref label, false);
                label.WidthRequest = ViewUtils.scale(90);
                HBoxRepique.PackStart(label, false, false, 3);
                labelT5Repique.Xalign = 1;
                labelT5Repique.SetSizeRequest(ViewUtils.scale(80), ViewUtils.scaleHeight(35));
                labelT5Repique.ModifyFont(Pango.FontDescription.FromString("Sans bold 10"));
                HBoxRepique.PackStart(labelT5Repique, false, false, 3);
                VBoxT5Payments.PackStart(HBoxRepique, false, false, 5);
            }

            HBox HBoxT5TotalDiferences = new HBox();
            label = new Label("   " + Language.Translate(5052) + ": ");
            FormatLabel(ref label, false);
            label.WidthRequest = ViewUtils.scale(90);
            HBoxT5TotalDiferences.PackStart(label, false, false, 3);
            // The difference uses a larger 15-point font, and the payment handler recolours it:
            // blue when change is due, green at zero, orange when money is still owed.
            labelT5TotalDiferences = new Label("");
            labelT5TotalDiferences.SetAlignment(1.0f, 0.5f);
            labelT5TotalDiferences.SetSizeRequest(ViewUtils.scale(80), ViewUtils.scaleHeight(35));
            labelT5TotalDiferences.ModifyFont(Pango.FontDescription.FromString("Sans bold 15"));
            HBoxT5TotalDiferences.PackStart(labelT5TotalDiferences, false, false, 3);
            VBoxT5Payments.PackStart(HBoxT5TotalDiferences, false, false, 5);

            HBoxInfoSuperior.PackStart(VBoxT5Payments, false, false, 5);

            #region Container de Informações de Pagamentos
            Frame FrameInformaçoesPagamento = new Frame();
            FrameInformaçoesPagamento.Add(HBoxInfoSuperior);
            FrameInformaçoesPagamento.HeightRequest = ViewUtils.scaleHeight(235);
            #endregion
            VBoxInfoPayment.PackStart(FrameInformaçoesPagamento, false, false, 0);

            //Container dos comentarios
            VBox VBoxT5Comentarios = new VBox();

            #region Container Cadastro de Comentarios
            Frame FrameComentarios = new Frame();
            Label labelT5Comentarios = new Label(Language.Translate(10169));
            labelT5Comentarios.SetAlignment(0.0f, 0.5f);
            labelT5Comentarios.ModifyFont(Pango.FontDescription.FromString("Sans 12"));
            VBoxT5Comentarios.PackStart(labelT5Comentarios, false, false, 5);


            HBox accountHbox = new HBox();
            Label accountLbl = new Label("   " + Language.Translate(41148));
            accountLbl.SetAlignment(0.0f, 0.5f);
            accountLbl.WidthRequest = ViewUtils.scale(90);
            accountLbl.ModifyFont(Pango.FontDescription.FromString("Sans 10"));            
            accountHbox.PackStart(accountLbl, false, false, 5);

            // The combo is built from the same source GetCashierAccountByIndex reads, so combo
            // position i maps to account i. Active is set to 0 before ManageCashierComboBox runs,
            // so the first account is selected.
            _destinationCashierComboBox = new ComboBox(ConstructDestinationCashierComboboxContent());
            _destinationCashierComboBox.Active = 0;
            ManageCashierComboBox();
            
            accountHbox.PackStart(_destinationCashierComboBox, true, true, 5);

            VBox vbox1 = new VBox();
            vbox1.PackStart(accountHbox, false, false, 10);            
            FrameComentarios.Add(vbox1);
            
            #endregion

            VBoxT5Comentarios.PackStart(FrameComentarios, false, false, 0);


            VBox VBoxT2A = new VBox();
            VBoxT2A.WidthRequest = ViewUtils.scale(472);
            VBoxT2A.PackStart(VBoxInfoPayment, false, false, 0);
            VBoxT2A.PackStart(VBoxT5Comentarios, false, false, 0);

            HBoxPrincipal.PackStart(VBoxPayment, false, false, 0);
            HBoxPrincipal.PackStart(VBoxT2A, false, false, 0);

            #region container de botões (acrescente qualquer outra informação aqui)
            HBox HBoxButtonContainer = new HBox(false, 20);

            VBox VBoxT5A = new VBox();
            Label labelT5Occurrence = new Label(Language.Translate(20229));
            labelT5Occurrence.SetAlignment(0.0f, 0.5f);
            labelT5Occurrence.ModifyFont(Pango.FontDescription.FromString("Sans 12"));
            VBoxT5A.PackStart(labelT5Occurrence, false, false, 0);
            textviewT5Occurrence = new TextView();
            // With AcceptsTab off, Tab moves focus out of the text view instead of inserting a tab
            // character.
            textviewT5Occurrence.AcceptsTab = false;
            textviewT5Occurrence.SetSizeRequest(ViewUtils.scale(472), ViewUtils.scaleHeight(70));
            #region Container de textview
            Frame FrameOccurrence = new Frame();
            FrameOccurrence.Add(textviewT5Occurrence);
            FrameOccurrence.WidthRequest = ViewUtils.scale(472);
            FrameOccurrence.HeightRequest = ViewUtils.scaleHeight(70);
            #endregion
            VBoxT5A.PackStart(FrameOccurrence, false, false, 5);

            VBox VBoxT5B = new VBox();
            HBox HBoxButtons = new HBox();
            HBoxButtons.HeightRequest = ViewUtils.scaleHeight(50);

            XDctrButtonWT buttonBack = new XDctrButtonWT(ButtonType.Back);
            buttonBack.Name = "TabFinalizationBtnT5Cancel";
            buttonBack.WidthRequest = ViewUtils.scale(buttonWidth);
            // Going back clears the screen and the current delivery status before returning to the
            // order list, so nothing from this order stays behind for the next one.
            buttonBack.Clicked += (XDctrButtonWT button) =>
            {
                ClearFieldsT5();
                ChangeTab(Tabs.LIST);
            };
            // 0xce, 0x62, 0x00 is 206, 98, 0, the same orange the payment handler uses for a
            // negative difference.
            buttonBack.LabelBackground = new Gdk.Color(0xce, 0x62, 0x00);
            

            XDctrButtonWT buttonNext = new XDctrButtonWT(ButtonType.Normal,Language.Translate(20225));
            buttonNext.Name = "TabFinalizationBtnT5Finish";
            buttonNext.WidthRequest = ViewUtils.scale(buttonWidth);
            // Finishing is handled by OnButtonT5FinishClicked, which reads the state this tab
            // collected.
            buttonNext.Clicked += OnButtonT5FinishClicked;
            


            // PackEnd fills from the right, so the finish button packed first ends up rightmost,
            // with back to its left and 5 pixels of padding.
            HBoxButtons.PackEnd(buttonNext, false, false, 0);
            HBoxButtons.PackEnd(buttonBack, false, false, 5);

            VBoxT5B.PackEnd(HBoxButtons, false, false, 0);

            #endregion

            HBoxButtonContainer.PackStart(VBoxT5A, false, false, 0);
            HBoxButtonContainer.PackStart(VBoxT5B, true, true, 0);
            #region container partTab
            // Final row order in mainVBox: the summaries and the payment area expand with the
            // window, while the button row keeps its natural height.
            mainVBox.PackStart(HBoxInfo3, true, true, 0);
            mainVBox.PackStart(HBoxPrincipal, true, true, 0);
            mainVBox.PackStart(HBoxButtonContainer, false, false, 0);
            #endregion
        }

        /// <summary>
        /// Online, returns the names of all online cashier accounts in list order. Offline, returns
        /// a one-element array holding the default account's name, or null if there is no default
        /// account.
        /// </summary>
        private string[] ConstructDestinationCashierComboboxContent()
        {
            if (!GlobalVars.IsOffline)
            {
                return _onlineCashierAccounts.Select(c => c.Name).ToArray();
            }
            else
            {
                return new[] { _offlineDefaultAccount?.Name };
            }            
        }

        /// <summary>
        /// Online, ElementAtOrDefault returns null for an index outside the list, for example -1
        /// when the combo has no active item. Offline, the index is ignored and the single default
        /// account is returned, matching the one-entry combo.
        /// </summary>
        private BusinessAccount GetCashierAccountByIndex(int index)
        {
            if (!GlobalVars.IsOffline)
            {
                return _onlineCashierAccounts.ElementAtOrDefault(index);
            }
            else
            {
                return _offlineDefaultAccount;
            }            
        }

        /// <summary>
        /// Online, returns the first account with a matching Id, or null if none matches. Offline,
        /// the id is ignored and the default account is returned.
        /// </summary>
        private BusinessAccount GetCashierAccountById(int id)
        {
            if (!GlobalVars.IsOffline)
            {
                return _onlineCashierAccounts.FirstOrDefault(o => o.Id == id);
            }
            return _offlineDefaultAccount;
        }

        /// <summary>
        /// Handles a press on one payment-type button in the grid.
        /// </summary>
        private void OnButtonPaymentClickedTab5(ButtonXD button)
        {
            // An empty total label is the cleared state left by ClearFieldsT5, so nothing happens
            // until an order's total has been shown.
            if (string.IsNullOrEmpty(labelT5TotalValue.Text))
                return;

            // The button's widget Name carries the payment Id after a "Payment_" prefix, so
            // "Payment_7" finds the list entry whose Id is "7".
            DeliveryPaymentTypeBE pay = listT5Payment.Find(l => l.Id == ((Widget)button).Name.Replace("Payment_", ""));

            PaymentTypeBE paymentType = GlobalVars.GlobalListPaymentType.FirstOrDefault(x => x.Id == Convert.ToInt32(pay.Id));
                     
            // A payment type with SendToCheckingAccount is refused with a message when the current
            // customer has KeyId "0".
            if (DeliveryHelper.Get().CurrentCustomer != null && DeliveryHelper.Get().CurrentCustomer.KeyId == "0"
                && paymentType.SendToCheckingAccount)
            {                
                MessageDG.ShowExclamation(this, Language.Translate(63), Language.Translate(42582, paymentType.Description));
                return;
            }

            decimal valorMin;

            try
            {
                // The difference label supplies the keyboard's starting value. A negative
                // difference means money is still owed, so "-12.50" opens the keyboard at 12.50,
                // while zero or a positive difference opens it at 0. A parse exception also falls
                // back to 0.
                RalnoRa.Utils.StringUtils.TryGetDecimal(labelT5TotalDiferences.LabelProp, out valorMin);
                if (valorMin < 0m)
                {
                    valorMin = Math.Abs(valorMin);
                }
                else
                {
                    valorMin = 0m;
                }
            }
            catch (Exception)
            {
                valorMin = 0m;
            }

            // When payments already exceed the total, only an already selected payment can still
            // be edited; pressing an unselected one is refused.
            decimal totalReceived = listT5Payment.Sum(l => l.Price);
            decimal total = StringUtils.StringToDecimal(labelT5TotalValue.Text);
                        
            if (totalReceived > total && !pay.Selected)
            {
                MessageDG.ShowExclamation(this, "Delivery", Language.Translate(42583));
                return;
            }

            // The keyboard starts at valorMin, and the callback below runs only when the user
            // confirms.
            MacEmployeeKeyboardWT keyb = new MacEmployeeKeyboardWT(this, RalnoRa.Utils.Localization.Language.Translate(20286), valorMin);

            // The entry is removed first so the sum leaves out its old price. Example: total 50,
            // other payments 30, this one previously 20, new value 25 gives 55, which is over 50.
            // Unless the type has RequiresExchange, the entry is put back unchanged, the grid is
            // redrawn and a message is shown. In both outcomes Remove followed by Add moves the
            // entry to the end of listT5Payment.
            keyb.OnOKClickedEvent += (double Value) =>
            {
                listT5Payment.Remove(pay);
                totalReceived = listT5Payment.Sum(l => l.Price) + StringUtils.StringToDecimal(Value);

                if(totalReceived > total && !paymentType.RequiresExchange)
                {                    
                    listT5Payment.Add(pay);
                    FillPaymentTable(tableT5Payment, listT5Payment, 5);

                    MessageDG.ShowExclamation(this, "Delivery", Language.Translate(42584));
                    return;
                }

                // A nonzero value selects the payment at that price. A zero value clears the price
                // and leaves the payment selected only when the order total itself is zero.
                if (Value != 0)
                {
                    pay.Price = StringUtils.StringToDecimal(Value);
                    pay.Selected = true;
                }
                else
                {
                    pay.Price = 0m;
                    pay.Selected = StringUtils.StringToDecimal(labelT5TotalValue.Text) == 0;
                }

                listT5Payment.Add(pay);
                FillPaymentTable(tableT5Payment, listT5Payment, 5);

                decimal exchange, repique;

                // Change and repique are both computed from the updated list and the total;
                // repique comes back through the out parameter.
                exchange = DeliveryTabPaymentHelper.GetExchangeValue(listT5Payment, total, out repique);

                labelT5Repique.Text = repique.ToString("0.00");
                

                // When change is due, it is written into the entry, the difference is coloured
                // blue, and OnEntryT5ExchangeKey is called with null sender and arguments so it
                // recomputes from the entry.
                if (exchange > 0)
                {
                    entryT5Exchange.Text = exchange.ToString("0.00");
                    labelT5TotalDiferences.ModifyFg(StateType.Normal, new Gdk.Color(0, 109, 151));
                    OnEntryT5ExchangeKey(null, null);

                }
                else
                {
                    // Otherwise the difference label shows the value itself and the change entry
                    // is reset to 0.00. The label turns green at exactly zero and orange when it
                    // is negative.
                    labelT5TotalDiferences.Text = exchange.ToString("0.00");
                    if (exchange <= 0)
                    {
                        entryT5Exchange.Text = 0d.ToString("0.00");
                    }

                    if (exchange == 0)
                    {
                        labelT5TotalDiferences.ModifyFg(StateType.Normal, new Gdk.Color(62, 145, 0));
                    }
                    else
                        labelT5TotalDiferences.ModifyFg(StateType.Normal, new Gdk.Color(206, 98, 0));
                }
            };

        }

        /// <summary>
        /// Resets the tab for the next order. It drops the current delivery status held by
        /// DeliveryHelper, empties every value label, the change entry and the occurrence text, and
        /// rebuilds listT5Payment with fresh zero-priced, unselected entries before redrawing the
        /// grid.
        /// </summary>
        private void ClearFieldsT5()
        {
            // The status is cleared globally, not only on this tab, so the back button leaves no
            // delivery status behind.
            DeliveryHelper.Get().CurrentDeliveryStatusBE = null;
            labelT5OrderNumber.Text = "";
            labelT5ClientName.Text = "";
            labelT5ClientAddress.Text = "";
            labelT5DeliveryManName.Text = "";
            labelT5DeliveryManPhone.Text = "";
            labelT5DeliveryManTime.Text = "";
            labelT5DeliveryTax.Text = "";
            labelT5TotalValue.Text = "";
            labelT5TotalDiferences.Text = "";
            entryT5Exchange.Text = "";
            textviewT5Occurrence.Buffer.Text = "";
            textviewT5Occurrence.Buffer.Text = "";

            // A new list is built instead of resetting prices, so entries edited earlier,
            // including ones moved to the end by the payment handler, return to the order the
            // filter produces.
            listT5Payment = new List<DeliveryPaymentTypeBE>();
            foreach (PaymentTypeBE payment in GlobalVars.GlobalListPaymentType.FindAll(l => l.VisibleDelivery && !l.PaymentMechanism.Equals(PaymentMechanism.Deposit.ToString())))                
            {
                DeliveryPaymentTypeBE newPayment = new DeliveryPaymentTypeBE();
                newPayment.Id = payment.Id.ToString();
                newPayment.Description = payment.Description;
                newPayment.Type = payment.PaymentMechanism;
                newPayment.Price = 0m;
                newPayment.Selected = false;
                listT5Payment.Add(newPayment);
            }

            FillPaymentTable(tableT5Payment, listT5Payment, 5);
        }
    }
}
