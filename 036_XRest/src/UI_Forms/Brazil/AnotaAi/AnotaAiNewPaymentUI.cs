/*
 * Dialog for adding one payment mapping. The user picks where, how and which brand through three
 * chained combos fed by AnotaAiPaymentMatchConfig, then a local payment type to link to. Changing
 * the type refills the method list, and changing the method refills the brand list; each combo is
 * disabled when the config reports no choice. On OK the selection is checked against the existing
 * mappings given to the constructor. A new one is stored in PaymentMatch and the dialog closes; a
 * duplicate shows the error label instead.
 */
using Autofac;
using Gtk;
using static XRest.SkinUtilsUI.Font;
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil.AnotaAi;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest.UI_Forms.Brazil.AnotaAi
{
    public class AnotaAiNewPaymentUI : CommonFormUI
    {
        /// <summary>
        /// Stays null unless OK accepted a selection with no existing match; callers read it after
        /// the dialog closes.
        /// </summary>
        public AnotaAiPaymentMatch PaymentMatch { get; set; }
        private AnotaAiPaymentMatchConfig _config;
        private ComboBoxXD _cbType;
        private ComboBoxXD _cbMethod;
        private ComboBoxXD _cbBrand;
        private ComboBoxXD _cbPayment;
        private Label _lbError;

        /// <summary>
        /// Build, ShowAll and Run are all called from the constructor, so the form is displayed as
        /// soon as it is created.
        /// </summary>
        public AnotaAiNewPaymentUI(Window parentForm, List<AnotaAiPaymentMatch> paymentsMatch) : base(parentForm, 400, 380, "AnotaAiNewPaymentUI", "Novo pagamento")
        {
            Initialize(FormType.OkCancelForm, true);

            // Built before Build because Build reads the type list from it.
            _config = new AnotaAiPaymentMatchConfig(paymentsMatch);

            Build();

            ShowAll();
            Run();
        }

        #region Public Methods

        public override void FormButtonOK_Clicked(XDctrButtonWT button)
        {
            // ExistMatch returning false means no existing mapping has these values. The out
            // strings then fill the new match, and the payment id comes from the selected node.
            if (!_config.ExistMatch(_cbType.ActiveText, _cbMethod.ActiveText, _cbBrand.ActiveText,
                   out string paymentType, out string paymentMethod, out string paymentBrand))
            {
                PaymentMatch = new AnotaAiPaymentMatch
                {
                    PaymentType = paymentType,
                    PaymentMethod = paymentMethod,
                    PaymentBrand = paymentBrand,
                    PaymentId = _cbPayment.ActiveNode.Id
                };

                FormButtonExit_Clicked(button);
            }
            else
            {
                // A duplicate keeps the dialog open; any later combo change hides the label again.
                _lbError.Visible = true;
            }
        }

        #endregion

        #region Private Methods

        private void Build()
        {
            Label typeLabel = GetNewLabel("Onde:", -1, 0, true, FontSize.Paragraph1);
            typeLabel.SetLabelFont(false, FontSize.Paragraph1);

            _cbType = new ComboBoxXD(_config.GetTypes(out var activeTypeIndex))
            {
                HasEntry = false,
                WidthRequest = ViewUtils.scale(200)
            };
            _cbType.Changed += CBType_Changed;

            HBox typeBox = new HBox();
            typeBox.PackStart(typeLabel, false, false, 10);
            typeBox.PackStart(_cbType, false, false, 10);

            Label methodLabel = GetNewLabel("Forma:", -1, 0, true, FontSize.Paragraph1);
            methodLabel.SetLabelFont(false, FontSize.Paragraph1);

            _cbMethod = new ComboBoxXD
            {
                HasEntry = false,
                WidthRequest = ViewUtils.scale(200)
            };
            _cbMethod.Changed += CBMethod_Changed;

            HBox methodBox = new HBox();
            methodBox.PackStart(methodLabel, false, false, 10);
            methodBox.PackStart(_cbMethod, false, false, 10);

            Label brandLabel = GetNewLabel("Bandeira:", -1, 0, true, FontSize.Paragraph1);
            brandLabel.SetLabelFont(false, FontSize.Paragraph1);

            _cbBrand = new ComboBoxXD
            {
                WidthRequest = ViewUtils.scale(200)
            };
            _cbBrand.Changed += CBBrand_Changed;

            HBox brandBox = new HBox();
            brandBox.PackStart(brandLabel, false, false, 10);
            brandBox.PackStart(_cbBrand, false, false, 10);

            Label paymentTypeLabel = GetNewLabel("Pagamento:", -1, 0, true, FontSize.Paragraph1);
            paymentTypeLabel.SetLabelFont(false, FontSize.Paragraph1);

            // Payment types whose mechanism is NA are left out. Each node's text is the id and
            // description joined by a dash, for example 3-Cash.
            var paymentTypes = GlobalVars.GlobalListPaymentType.FindAll(pay => !pay.PaymentMechanism.Equals(PaymentMechanism.NA.ToString()))
                                                                         .Select(x => new Node(x.Id, 0, x.Id.ToString() + "-" + x.Description)).ToList();
            _cbPayment = new ComboBoxXD(paymentTypes)
            {
                // Active is a Node Id: the lowest listed payment id is preselected.
                Active = paymentTypes.Select(x => x.Id).DefaultIfEmpty().Min(),
                HasEntry = false,
                WidthRequest = ViewUtils.scale(200)
            };

            HBox paymentTypeBox = new HBox();
            paymentTypeBox.PackStart(paymentTypeLabel, false, false, 10);
            paymentTypeBox.PackStart(_cbPayment, false, false, 10);

            _lbError = GetNewLabel("Já existe este pagamento na listagem.", -1, 0, true, FontSize.Paragraph1);
            // The label must start hidden, but ShowAll in the constructor would make it visible.
            // This one-shot handler hides it on its first expose and then detaches.
            _lbError.ExposeEvent += LblError_ExposeEvent;
            _lbError.SetLabelFont(false, FontSize.Paragraph1);
            _lbError.SetLabelFontColor("#FF0000");

            Content.PackStart(typeBox, false, false, 10);
            Content.PackStart(methodBox, false, false, 10);
            Content.PackStart(brandBox, false, false, 10);
            Content.PackStart(paymentTypeBox, false, false, 10);
            Content.PackStart(_lbError, false, false, 5);

            // Selected last, once the method and brand combos and the error label exist, because
            // the Changed chain it starts uses all three.
            _cbType.Active = activeTypeIndex;
        }

        /// <summary>
        /// Refills the method list for the chosen type. A result of -1 from GetMethods means no
        /// method applies, so index 0 is selected and the combo is disabled.
        /// </summary>
        private void CBType_Changed(object sender, EventArgs e)
        {
            bool oldActive;

            _cbMethod.ModifyList(_config.GetMethods(_cbType.ActiveText, out var activeMethod));

            if (activeMethod == -1)
            {
                // oldActive is true when the index does not move. In that case the brand list is
                // refreshed by calling CBMethod_Changed directly; otherwise the method combo's own
                // Changed event is relied on.
                oldActive = _cbMethod.Active == 0;
                _cbMethod.Active = 0;
                _cbMethod.Sensitive = false;
            }
            else
            {
                oldActive = _cbMethod.Active == activeMethod;
                _cbMethod.Active = activeMethod;
                _cbMethod.Sensitive = true;
            }

            _lbError.Visible = false;

            if (oldActive)
                CBMethod_Changed(_cbMethod, new EventArgs());
        }

        /// <summary>
        /// Refills the brands for the current type and method; -1 selects index 0 and disables the
        /// brand combo.
        /// </summary>
        private void CBMethod_Changed(object sender, EventArgs e)
        {
            _cbBrand.ModifyList(_config.GetBrands(_cbType.ActiveText, _cbMethod.ActiveText, out var activeBrand));

            if (activeBrand == -1)
            {
                _cbBrand.Active = 0;
                _cbBrand.Sensitive = false;
            }
            else
            {
                _cbBrand.Active = activeBrand;
                _cbBrand.Sensitive = true;
            }

            _lbError.Visible = false;
        }

        /// <summary>
        /// Any edit to the selection clears an earlier duplicate warning.
        /// </summary>
        private void CBBrand_Changed(object sender, EventArgs e)
        {
            _lbError.Visible = false;
        }

        /// <summary>
        /// ConnectBefore runs this ahead of the label's default expose handling.
        /// </summary>
        [GLib.ConnectBefore]
        private void LblError_ExposeEvent(object o, ExposeEventArgs args)
        {
            _lbError.ExposeEvent -= LblError_ExposeEvent;
            _lbError.Visible = false;
        }

        #endregion
    }
}
