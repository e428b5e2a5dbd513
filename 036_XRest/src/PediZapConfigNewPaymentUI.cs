/*
 * A dialog that builds a new PediZap payment match from three cascading choices (where, method,
 * brand) plus a local payment type, and refuses a match already present in the list it was given.
 * The constructor builds, shows and runs the form, after which the caller reads PaymentMatch.
 * Choosing a type refills the method list, and that refills the brand list. Each list and its
 * default index come from PediZapPaymentMatchConfig, and any selection change hides the duplicate
 * error.
 */
using Gtk;
using System;
using System.Linq;
using System.Collections.Generic;
using RalnoRa.Entities.Brazil.PediZap;
using RalnoRa.Utils;
using Font = XRest.SkinUtilsUI.Font;
using FontSize = XRest.SkinUtilsUI.Font.FontSize;

namespace XRest
{
    /// <summary>
    /// See CommonFormUI.
    /// </summary>
    public class PediZapConfigNewPaymentUI : CommonFormUI
    {
        #region Attributes

        /// <summary>
        /// Wraps the existing matches; it supplies the option lists, their default indexes and the
        /// duplicate check.
        /// </summary>
        PediZapPaymentMatchConfig _config;
        ComboBoxXD _cbType;
        ComboBoxXD _cbMethod;
        ComboBoxXD _cbBrand;
        ComboBoxXD _cbPayment;
        Label _lbError;

        #endregion


        #region Constructors

        /// <summary>
        /// See CommonFormUI.
        /// </summary>
        public PediZapConfigNewPaymentUI(Window parentForm, List<PediZapPaymentMatch> paymentsMatch) :
            base(parentForm, 400, 380, "PediZapConfigNewPaymentUI", "Novo pagamento")
        {
            Initialize(FormType.OkCancelForm, true);

            _config = new PediZapPaymentMatchConfig(paymentsMatch);

            Build();

            ShowAll();

            Run();
        }


        #endregion Constructors


        #region Properties
        /// <summary>
        /// Set only when OK passes the duplicate check, so it stays null if the dialog is
        /// cancelled.
        /// </summary>
        public PediZapPaymentMatch PaymentMatch { get; set; }
        #endregion


        #region Methods

        #region Public Methods

        public override void FormButtonOK_Clicked(XDctrButtonWT button)
        {
            // A true result means this combination already exists: the error is shown and the
            // dialog stays open. On false, the out values become the new match.
            if (_config.ExistMatch(_cbType.ActiveText, _cbMethod.ActiveText, _cbBrand.ActiveText, out var type, out var method, out var brand))
            {
                _lbError.Visible = true;
                return;
            }

            PaymentMatch = new PediZapPaymentMatch
            {
                PaymentType = type,
                PaymentMethod = method,
                PaymentBrand = brand,
                PaymentId = _cbPayment.ActiveNode.Id
            };
            base.FormButtonExit_Clicked(button);
        }

        #endregion Public Methods


        #region Private Methods

        private void Build()
        {
            var lbType = GetNewLabel("Onde:", -1, 0f, true, FontSize.Paragraph1);
            Font.SetLabelFont(lbType, false, FontSize.Paragraph1);

            // GetTypes also returns the index to preselect. It is applied only at the end of
            // Build, because setting Active fires _cbType_Changed, which uses _cbMethod, _cbBrand
            // and _lbError.
            _cbType = new ComboBoxXD(_config.GetTypes(out var selected))
            {
                HasEntry = false,
                WidthRequest = ViewUtils.scale(200)
            };
            _cbType.Changed += _cbType_Changed;

            var container1 = new HBox();
            container1.PackStart(lbType, false, false, 10);
            container1.PackStart(_cbType, false, false, 10);


            var lbMethod = GetNewLabel("Forma:", -1, 0f, true, FontSize.Paragraph1);
            Font.SetLabelFont(lbMethod, false, FontSize.Paragraph1);
            _cbMethod = new ComboBoxXD
            {
                HasEntry = false,
                WidthRequest = ViewUtils.scale(200)
            };
            _cbMethod.Changed += _cbMethod_Changed;

            var container2 = new HBox();
            container2.PackStart(lbMethod, false, false, 10);
            container2.PackStart(_cbMethod, false, false, 10);


            var lbBrand = GetNewLabel("Bandeira:", -1, 0f, true, FontSize.Paragraph1);
            Font.SetLabelFont(lbBrand, false, FontSize.Paragraph1);
            _cbBrand = new ComboBoxXD
            {
                WidthRequest = ViewUtils.scale(200)
            };
            _cbBrand.Changed += _cbBrand_Changed;

            var container3 = new HBox();
            container3.PackStart(lbBrand, false, false, 10);
            container3.PackStart(_cbBrand, false, false, 10);


            var lbPayment = GetNewLabel("Pagamento:", -1, 0f, true, FontSize.Paragraph1);
            Font.SetLabelFont(lbPayment, false, FontSize.Paragraph1);
            // Gift card payment types are excluded, and each entry is labelled "Id-Description".
            var paymentTypes = GlobalVars.GlobalListPaymentType.FindAll(pay => !pay.PaymentMechanism.Equals(PaymentMechanism.GiftCard.ToString()))
                                            .Select(x => new Node(x.Id, 0, $"{x.Id}-{x.Description}")).ToList();
            _cbPayment = new ComboBoxXD(paymentTypes)
            {
                // The lowest payment id among the listed (non gift-card) payments is preselected.
                Active = paymentTypes.Select(x => x.Id).DefaultIfEmpty(GlobalVars.GlobalListPaymentType.Min(x => x.Id)).Min(),
                HasEntry = false,
                WidthRequest = ViewUtils.scale(200)
            };

            var container4 = new HBox();
            container4.PackStart(lbPayment, false, false, 10);
            container4.PackStart(_cbPayment, false, false, 10);


            _lbError = GetNewLabel("Já existe este pagamento na listagem.", -1, 0f, true, FontSize.Paragraph1);
            // The handler hides the label on its first draw and then unsubscribes itself, so
            // ShowAll does not leave the error visible; later draws keep whatever visibility OK
            // set.
            _lbError.ExposeEvent += _lbError_ExposeEvent;
            Font.SetLabelFont(_lbError, false, FontSize.Paragraph1);
            Font.SetLabelFontColor(_lbError, "#FF0000");

            Content.PackStart(container1, false, false, 10);
            Content.PackStart(container2, false, false, 10);
            Content.PackStart(container3, false, false, 10);
            Content.PackStart(container4, false, false, 10);
            Content.PackStart(_lbError, false, false, 5);

            _cbType.Active = selected;
        }


        private void _cbType_Changed(object sender, EventArgs e)
        {
            bool selectMethod;
            // The method list and its default index depend on the currently selected type text.
            _cbMethod.ModifyList(_config.GetMethods(_cbType.ActiveText, out var selected));
            // An index of -1 means the type has no methods: position 0 is shown and the combo is
            // disabled.
            if (selected == -1)
            {
                // selectMethod records whether Active already equals the target index. In that
                // case the assignment may raise no Changed event, so the brand list is refreshed
                // by the direct call below.
                selectMethod = _cbMethod.Active == 0;
                _cbMethod.Active = 0;
                _cbMethod.Sensitive = false;
            }
            else
            {
                selectMethod = _cbMethod.Active == selected;
                _cbMethod.Active = selected;
                _cbMethod.Sensitive = true;
            }

            _lbError.Visible = false;

            if(selectMethod)
                _cbMethod_Changed(_cbMethod, new EventArgs());
        }

        private void _cbMethod_Changed(object sender, EventArgs e)
        {
            _cbBrand.ModifyList(_config.GetBrands(_cbType.ActiveText, _cbMethod.ActiveText, out var selected));
            // As with methods, an index of -1 means no brands apply, so position 0 is shown and
            // the combo is disabled.
            if (selected == -1)
            {
                _cbBrand.Active = 0;
                _cbBrand.Sensitive = false;
            }
            else
            {
                _cbBrand.Active = selected;
                _cbBrand.Sensitive = true;
            }

            _lbError.Visible = false;
        }

        private void _cbBrand_Changed(object sender, EventArgs e)
        {
            // Any new brand choice may remove the duplicate, so the error is hidden until OK
            // checks again.
            _lbError.Visible = false;
        }

        private void _lbError_ExposeEvent(object o, ExposeEventArgs args)
        {
            _lbError.ExposeEvent -= _lbError_ExposeEvent;
            _lbError.Visible = false;
        }

        #endregion Private Methods


        #endregion Methods
    }
}
