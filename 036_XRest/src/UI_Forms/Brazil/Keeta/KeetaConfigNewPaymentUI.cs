/*
 * A modal dialog that maps a Keeta payment (where, method, brand) to one local payment type,
 * refusing combinations that already exist. A KeetaPaymentMatchConfig built from the existing
 * matches supplies every option list and performs the duplicate check. The combos cascade:
 * changing the type reloads the methods, and changing the method reloads the brands. The
 * constructor runs the dialog to completion, and PaymentMatch is set only when OK passes the
 * duplicate check, so it stays null when the dialog is cancelled.
 */
using Gtk;
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil.Keeta;
using RalnoRa.Utils;

namespace XRest.UI_Forms.Brazil.Keeta
{
    public class KeetaConfigNewPaymentUI : CommonFormUI
    {
        private readonly KeetaPaymentMatchConfig _config;

        private ComboBoxXD _cbType;
        private ComboBoxXD _cbMethod;
        private ComboBoxXD _cbBrand;
        private ComboBoxXD _cbPayment;
        private Label _lbError;

        public KeetaPaymentMatch PaymentMatch { get; private set; }

        /// <summary>
        /// Construction blocks until the dialog closes, because Build, ShowAll and Run all happen
        /// here; read PaymentMatch afterwards.
        /// </summary>
        public KeetaConfigNewPaymentUI(Window parent, List<KeetaPaymentMatch> existing)
            : base(parent, 400, 380, "KeetaConfigNewPaymentUI", "Novo Pagamento (Keeta)")
        {
            Initialize(FormType.OkCancelForm, withScroll: true);
            _config = new KeetaPaymentMatchConfig(existing);
            Build();
            ShowAll();
            Run();
        }

        private void Build()
        {
            var lbWhere = GetNewLabel("Onde:");
            int activeType;
            // GetTypes returns the type options and reports which index to preselect.
            _cbType = new ComboBoxXD(_config.GetTypes(out activeType))
            {
                HasEntry = false,
                WidthRequest = ViewUtils.scale(200)
            };
            _cbType.Active = activeType;
            _cbType.Changed += OnTypeChanged;

            var lbForma = GetNewLabel("Forma:");
            _cbMethod = new ComboBoxXD { HasEntry = false, WidthRequest = ViewUtils.scale(200) };
            _cbMethod.Changed += OnMethodChanged;

            var lbBrand = GetNewLabel("Bandeira:");
            // Only the brand combo allows typing, so a brand outside the offered list can be
            // entered.
            _cbBrand = new ComboBoxXD { HasEntry = true, WidthRequest = ViewUtils.scale(200) };

            var lbPayment = GetNewLabel("Pagamento XD:");
            // Payment types with mechanism "NA" are excluded, and each node is labelled
            // "Id-Description"; id 3 described as "Cartão" shows "3-Cartão".
            var paymentTypes = GlobalVars.GlobalListPaymentType
                    .FindAll(x => !x.PaymentMechanism.Equals("NA"))
                    .Select(x => new Node(x.Id, 0, string.Format("{0}-{1}", x.Id, x.Description)))
                    .ToList();
            // If no payment type qualifies, DefaultIfEmpty makes the preselected id 0.
            _cbPayment = new ComboBoxXD(paymentTypes)
            {
                // Active is a Node Id: the lowest listed payment id is preselected.
                Active = paymentTypes.Select(x => x.Id).DefaultIfEmpty().Min(),
                HasEntry = false,
                WidthRequest = ViewUtils.scale(200)
            };

            _lbError = GetNewLabel("Este mapeamento já existe.", fontSize: SkinUtilsUI.Font.FontSize.Paragraph1);
            SkinUtilsUI.Font.SetLabelFontColor(_lbError, "#FF0000");
            // ShowAll in the constructor would make the error label visible, so this one-shot
            // expose handler hides it on its first draw.
            _lbError.ExposeEvent += HandleErrorExpose;
            _lbError.Visible = false;

            var vBoxMain = new VBox { BorderWidth = 10 };
            vBoxMain.PackStart(HBoxBuilder(lbWhere, _cbType), false, false, 5);
            vBoxMain.PackStart(HBoxBuilder(lbForma, _cbMethod), false, false, 5);
            vBoxMain.PackStart(HBoxBuilder(lbBrand, _cbBrand), false, false, 5);
            vBoxMain.PackStart(HBoxBuilder(lbPayment, _cbPayment), false, false, 5);
            vBoxMain.PackStart(_lbError, false, false, 5);
            Content.PackStart(vBoxMain, true, true, 5);

            string[] methods;
            int activeMethod;
            // Fills methods and then brands the same way a type change does, because setting
            // Active here runs before any user interaction.
            methods = _config.GetMethods(_cbType.ActiveText, out activeMethod);
            _cbMethod.ModifyList(methods);
            _cbMethod.Active = activeMethod;
            OnMethodChanged(_cbMethod, EventArgs.Empty);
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
            // Unsubscribes first, so later Visible = true from the OK handler is not undone on the
            // next redraw.
            _lbError.ExposeEvent -= HandleErrorExpose;
            _lbError.Visible = false;
        }

        private void OnTypeChanged(object sender, EventArgs e)
        {
            string[] methods;
            int activeMethod;
            methods = _config.GetMethods(_cbType.ActiveText, out activeMethod);
            _cbMethod.ModifyList(methods);
            _cbMethod.Active = activeMethod;
            // Any change of selection clears a stale duplicate warning.
            _lbError.Hide();
            OnMethodChanged(_cbMethod, EventArgs.Empty);
        }

        private void OnMethodChanged(object sender, EventArgs e)
        {
            string[] brands;
            int activeBrand;
            brands = _config.GetBrands(_cbType.ActiveText, _cbMethod.ActiveText, out activeBrand);
            _cbBrand.ModifyList(brands);
            _cbBrand.Active = activeBrand;
            string sMethod = _cbMethod.ActiveText?.ToUpperInvariant() ?? string.Empty;
            // The brand is disabled when the method contains PIX or COUPOM, matched without case
            // by uppercasing; a null method becomes empty and leaves the brand enabled.
            _cbBrand.Sensitive = (!sMethod.Contains("PIX") && !sMethod.Contains("COUPOM"));
            _lbError.Hide();
        }

        public override void FormButtonOK_Clicked(XDctrButtonWT button)
        {
            string type;
            string method;
            string brand;

            // ExistMatch supplies through its out parameters the type, method and brand values
            // that are stored in the new match; a duplicate shows the error and keeps the dialog
            // open.
            if (_config.ExistMatch(_cbType.ActiveText, _cbMethod.ActiveText, _cbBrand.ActiveText, out type, out method, out brand))
            {
                _lbError.Visible = true;
                return;
            }
            PaymentMatch = new KeetaPaymentMatch
            {
                PaymentType = type,
                PaymentMethod = method,
                PaymentBrand = brand,
                PaymentId = _cbPayment.ActiveNode.Id
            };
            // Closes through the base exit handler only after PaymentMatch has been assigned.
            base.FormButtonExit_Clicked(button);
        }
    }
}
