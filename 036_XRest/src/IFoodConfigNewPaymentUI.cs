/*
 * A modal OK/Cancel dialog that builds a new match between an IFood payment type, method and brand
 * and a local payment type, checked against the list of existing matches. Three combo boxes
 * cascade: picking a type refills the methods from the config, and picking a method refills the
 * brands. Any change to these choices hides the duplicate error label. On OK, the config reports
 * whether the chosen combination already exists. If it does, the error is shown and the dialog
 * stays open; otherwise PaymentMatch is filled and the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities.Brazil.IFood;
using RalnoRa.Utils;

namespace XRest {
	public class IFoodConfigNewPaymentUI : CommonFormUI {
		IFoodPaymentMatchConfig _config;

		ComboBoxXD _cbType;
		ComboBoxXD _cbMethod;
		ComboBoxXD _cbBrand;
		ComboBoxXD _cbPayment;

		Gtk.Label _lbError;

		public IFoodPaymentMatch PaymentMatch { get; set; }

		/// <summary>
		/// Build must run before ShowAll and Run so every widget exists when the dialog is shown.
		/// PaymentMatch stays null unless OK passes the duplicate check.
		/// </summary>
		public IFoodConfigNewPaymentUI (Gtk.Window parentForm, List<IFoodPaymentMatch> paymentsMatch) : base (parentForm, 400, 380, "IFoodConfigNewPaymentUI", "Novo pagamento") {
			Initialize (FormType.OkCancelForm, true);
			_config = new IFoodPaymentMatchConfig (paymentsMatch);
			Build ();
			this.ShowAll ();
			Run ();
		}

		void Build () {
			Gtk.Label lb1 = GetNewLabel ("Onde:");
			SkinUtilsUI.Font.SetLabelFont (lb1, false, SkinUtilsUI.Font.FontSize.Paragraph1);

			int type;
			// GetTypes gives the type list and, through type, the entry to select; that selection
			// is applied only at the end of Build, after the dependent combos exist.
			_cbType = new ComboBoxXD (_config.GetTypes (out type)) { HasEntry = false, WidthRequest = ViewUtils.scale (200) };
			_cbType.Changed += _cbType_Changed;

			Gtk.HBox hbox1 = new Gtk.HBox ();
			hbox1.PackStart (lb1, false, false, 10);
			hbox1.PackStart (_cbType, false, false, 10);

			Gtk.Label lb2 = GetNewLabel ("Forma:");
			SkinUtilsUI.Font.SetLabelFont (lb2, false, SkinUtilsUI.Font.FontSize.Paragraph1);

			_cbMethod = new ComboBoxXD { HasEntry = false, WidthRequest = ViewUtils.scale (200) };
			_cbMethod.Changed += _cbMethod_Changed;

			Gtk.HBox hbox2 = new Gtk.HBox ();
			hbox2.PackStart (lb2, false, false, 10);
			hbox2.PackStart (_cbMethod, false, false, 10);

			Gtk.Label lb = GetNewLabel ("Bandeira:");
			SkinUtilsUI.Font.SetLabelFont (lb, false, SkinUtilsUI.Font.FontSize.Paragraph1);

			_cbBrand = new ComboBoxXD { WidthRequest = ViewUtils.scale (200) };
			_cbBrand.Changed += _cbBrand_Changed;

			Gtk.HBox hbox = new Gtk.HBox ();
			hbox.PackStart (lb, false, false, 10);
			hbox.PackStart (_cbBrand, false, false, 10);

			Gtk.Label lb4 = GetNewLabel ("Pagamento:");
			SkinUtilsUI.Font.SetLabelFont (lb4, false, SkinUtilsUI.Font.FontSize.Paragraph1);

			// Payment types whose PaymentMechanism equals NA are left out, and each remaining one
			// is labelled as Id, a dash, then Description, for example Id 7 with description "X"
			// shows as "7-X".
			var paymentTypes = GlobalVars.GlobalListPaymentType.FindAll (pay => !pay.PaymentMechanism.Equals (PaymentMechanism.NA.ToString ())).Select (x => new Node (x.Id, 0, x.Id.ToString () + "-" + x.Description)).ToList ();
			// DefaultIfEmpty makes the Active value 0 when no payment types remain, instead of Min
			// throwing.
			_cbPayment = new ComboBoxXD (paymentTypes) { Active = paymentTypes.Select (x => x.Id).DefaultIfEmpty ().Min (), HasEntry = false, WidthRequest = ViewUtils.scale (200) };

			Gtk.HBox hbox3 = new Gtk.HBox ();
			hbox3.PackStart (lb4, false, false, 10);
			hbox3.PackStart (_cbPayment, false, false, 10);

			_lbError = GetNewLabel ("Já existe este pagamento na listagem.");
			// ShowAll makes the error label visible, so on its first draw this handler hides it
			// and unsubscribes, leaving later visibility to the code below.
			_lbError.ExposeEvent += _lbError_ExposeEvent;
			SkinUtilsUI.Font.SetLabelFont (_lbError, false, SkinUtilsUI.Font.FontSize.Paragraph1);
			SkinUtilsUI.Font.SetLabelFontColor (_lbError, "#FF0000");

			Content.PackStart (hbox1, false, false, 10);
			Content.PackStart (hbox2, false, false, 10);
			Content.PackStart (hbox, false, false, 10);
			Content.PackStart (hbox3, false, false, 10);
			Content.PackStart (_lbError, false, false, 5);

			// Setting the type here raises _cbType_Changed, which fills the methods and then the
			// brands.
			_cbType.Active = type;
		}

		void _cbType_Changed (object sender, EventArgs e) {
			bool exec;

			int method;
			_cbMethod.ModifyList (_config.GetMethods (_cbType.ActiveText, out method));
			// A method of -1 means the type has no methods, so the combo is locked on its first
			// entry.
			if (method == -1) {
				exec = _cbMethod.Active == 0;
				_cbMethod.Active = 0;
				_cbMethod.Sensitive = false;
			} else {
				exec = _cbMethod.Active == method;
				_cbMethod.Active = method;
				_cbMethod.Sensitive = true;
			}

			_lbError.Visible = false;
			// exec is taken before Active is assigned: when the value does not change, no Changed
			// event fires, so brands are refreshed by a direct call.
			if (exec) {
				_cbMethod_Changed (_cbMethod, new EventArgs ());
			}
		}

		void _cbMethod_Changed (object sender, EventArgs e) {
			int brand;
			_cbBrand.ModifyList (_config.GetBrands (_cbType.ActiveText, _cbMethod.ActiveText, out brand));
			if (brand == -1) {
				_cbBrand.Active = 0;
				_cbBrand.Sensitive = false;
			} else {
				_cbBrand.Active = brand;
				_cbBrand.Sensitive = true;
			}

			_lbError.Visible = false;
		}

		void _cbBrand_Changed (object sender, EventArgs e) {
			_lbError.Visible = false;
		}

		void _lbError_ExposeEvent (object o, Gtk.ExposeEventArgs args) {
			_lbError.ExposeEvent -= _lbError_ExposeEvent;
			_lbError.Visible = false;
		}

		public override void FormButtonOK_Clicked (XDctrButtonWT button) {
			// ExistMatch also returns, through out parameters, the type, method and brand values
			// that are stored in the new match.
			if (_config.ExistMatch (_cbType.ActiveText, _cbMethod.ActiveText, _cbBrand.ActiveText, out string type, out string method, out string brand)) {
				_lbError.Visible = true;
			} else {
				this.PaymentMatch = new IFoodPaymentMatch {
					IFoodPaymentType = type,
					IFoodPaymentMethod = method,
					IFoodPaymentBrand = brand,
					PaymentId = _cbPayment.ActiveNode.Id
				};

				// The dialog closes only when the match is new.
				base.FormButtonExit_Clicked (button);
			}
		}
	}
}
