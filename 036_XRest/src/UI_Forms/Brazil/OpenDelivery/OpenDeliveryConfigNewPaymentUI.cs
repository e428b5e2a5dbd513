/*
 * A modal Gtk form that maps an OpenDelivery payment (type, method and brand) to a local payment
 * type and exposes the result as PaymentMatch. The combos cascade: the chosen type picks the
 * method list, and the chosen method picks the brand list, all taken from an
 * OpenDeliveryPaymentMatchConfig built from the existing matches. On OK, the config rejects a
 * combination that already exists by showing a red label. Otherwise a new match is built and the
 * form closes.
 */
using System.Collections.Generic;
using System.Linq;
using Gtk;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil.OpenDelivery;
using RalnoRa.Utils;

namespace XRest.UI_Forms.Brazil.OpenDelivery
{
    public class OpenDeliveryConfigNewPaymentUI : CommonFormUI
    {
        /// <summary>
        /// Built from the caller's existing matches. It supplies every combo list and its default
        /// index, and detects duplicates on OK.
        /// </summary>
        private readonly OpenDeliveryPaymentMatchConfig _config;

        private ComboBoxXD _cbType;
        private ComboBoxXD _cbMethod;
        private ComboBoxXD _cbBrand;
        private ComboBoxXD _cbPayment;
        private Label _lbError;
        
        public OpenDeliveryPaymentMatch PaymentMatch { get; private set; }

        public OpenDeliveryConfigNewPaymentUI(Window parent, List<OpenDeliveryPaymentMatch> existing, string formName, string formTitle)
            : base(parent, 400, 380, formName, formTitle)
        {
            Initialize(FormType.OkCancelForm, true);

            // Must run before Build, which reads the type, method and brand lists from it.
            _config = new OpenDeliveryPaymentMatchConfig(existing);

            Build();

            base.ShowAll();
            // Shows the form from within the constructor. PaymentMatch stays null unless OK passes
            // the duplicate check.
            base.Run();
        }
        
        private void Build()
        {
            Label type = GetNewLabel("Onde:");
            _cbType = new ComboBoxXD(_config.GetTypes(out int typeIndex)) { HasEntry = false, WidthRequest = ViewUtils.scale(200) };
            _cbType.Active = typeIndex;
            _cbType.Changed += OnTypeChanged;

            Label method = GetNewLabel("Forma:");
            _cbMethod = new ComboBoxXD() { HasEntry = false, WidthRequest = ViewUtils.scale(200) };
            _cbMethod.Changed += OnMethodChanged;

            Label brand = GetNewLabel("Bandeira:");
            _cbBrand = new ComboBoxXD() { HasEntry = true, WidthRequest = ViewUtils.scale(200) };

            Label identifier = GetNewLabel("Pagamento XD:");
            var paymentTypes = GlobalVars.GlobalListPaymentType.FindAll(x => !x.PaymentMechanism.Equals("NA")).Select(x => new Node (x.Id, 0, new []{$"{x.Id}-{x.Description}" })).ToList();
            // DefaultIfEmpty makes this 0 when no payment type qualifies, instead of Min throwing
            // on an empty sequence.
            var minPaymentId = paymentTypes.Select(x => x.Id).DefaultIfEmpty().Min();
            _cbPayment = new ComboBoxXD(paymentTypes) { Active = minPaymentId, HasEntry = false, WidthRequest = ViewUtils.scale(200) };

            _lbError = GetNewLabel($"Este mapeamento já existe.");
            _lbError.SetLabelFontColor("#FF0000");
            // ShowAll also shows this label, so this one-shot handler hides it on its first draw.
            _lbError.ExposeEvent += HandleErrorExpose;
            _lbError.Visible = false;

            VBox vBox = new VBox { BorderWidth = 10 };
            vBox.PackStart(HBoxBuilder(type, _cbType), false, false, 5);
            vBox.PackStart(HBoxBuilder(method, _cbMethod), false, false, 5);
            vBox.PackStart(HBoxBuilder(brand, _cbBrand), false, false, 5);
            vBox.PackStart(HBoxBuilder(identifier, _cbPayment), false, false, 5);
            vBox.PackStart(_lbError, false, false, 5);
            Content.PackStart(vBox, true, true, 5);

            string[] methods = _config.GetMethods(_cbType.ActiveText, out int index);
            _cbMethod.ModifyList(methods);
            _cbMethod.Active = index;
            // Calling this directly fills the brand list for the initial method, whether or not
            // setting Active raised Changed.
            OnMethodChanged(_cbMethod, System.EventArgs.Empty);
        }

        private HBox HBoxBuilder(Widget label, Widget field)
        {
            HBox hBox = new HBox();
            hBox.PackStart(label, false, false, 5);
            hBox.PackStart(field, false, false, 5);
            return hBox;
        }

        private void HandleErrorExpose(object o, ExposeEventArgs args)
        {
            // Unsubscribes first, so later draws of the label, after OK makes it visible, leave it
            // shown.
            _lbError.ExposeEvent -= HandleErrorExpose;
            _lbError.Visible = false;
        }

        private void OnTypeChanged(object sender, System.EventArgs e)
        {
            string[] methods = _config.GetMethods(_cbType.ActiveText, out int index);
            _cbMethod.ModifyList(methods);
            _cbMethod.Active = index;
            _lbError.Hide();
            // Refreshes the brands for the newly selected method, so the brand list never belongs
            // to the previous type.
            OnMethodChanged(_cbMethod, System.EventArgs.Empty);
        }

        private void OnMethodChanged(object sender, System.EventArgs e)
        {
            string[] brands = _config.GetBrands(_cbType.ActiveText, _cbMethod.ActiveText, out int index);
            _cbBrand.ModifyList(brands);
            _cbBrand.Active = index;

            string method = _cbMethod.ActiveText?.ToUpperInvariant() ?? string.Empty;
            // Comparing in upper case makes the test case-insensitive. A null method text becomes
            // empty, which leaves the brand combo enabled.
            _cbBrand.Sensitive = !method.Contains("PIX") && !method.Contains("COUPOM");
            _lbError.Hide();
        }

        public override void FormButtonOK_Clicked(XDctrButtonWT button)
        {
            // The out values, not the raw combo texts, are what the new match stores.
            if (_config.ExistMatch(_cbType.ActiveText, _cbMethod.ActiveText, _cbBrand.ActiveText,
                out string type, out string method, out string brand))
            {
                // Keeps the form open so the user can change the selection. The type and method
                // handlers hide the label again.
                _lbError.Visible = true;
                return;
            }
            PaymentMatch = new OpenDeliveryPaymentMatch{ PaymentType = type, PaymentMethod = method, PaymentBrand = brand, PaymentId = _cbPayment.ActiveNode.Id };
            base.FormButtonExit_Clicked(button);
        }
    }
}
