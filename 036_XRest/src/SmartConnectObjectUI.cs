/*
 * Builds a clickable GTK card for one TorveVoCredentials entry. The card has a colored title band
 * naming the connection type and active state, one detail line taken from the device alias, a user
 * caption or an expiration date, and the terminal number. The constructor builds the widget tree
 * once and calls ShowAll; after that only the selection background changes. A press on the content
 * toggles IsSelected, clears sibling cards when the parent is a Gtk.Table, and then raises Clicked
 * with this card.
 */
using System;
using Gdk;
using Gtk;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using Container = Gtk.Container;

namespace XRest
{
	public class SmartConnectObjectUI : BinContainer
	{
		private Gtk.Label _lbTitle;
		private Gtk.Label _lbDeviceAlias;
		private Gtk.Label _lbTerminal;
		private Gtk.Label _lbConnectionExpirationDate;
		private TorveVoCredentials _credential;
		private Gtk.EventBox _evContent;

		private bool _isSelected;

		/// <summary>
		/// Setting the value repaints _evContent at once: light grey (200 of 255 per channel) when
		/// selected, otherwise the same skin color the constructor applies, so selection here is
		/// only visual.
		/// </summary>
		public bool IsSelected {
			get {
				return _isSelected;
			}
			set {
				_isSelected = value;
				if (_isSelected) {
					_evContent.ModifyBg (Gtk.StateType.Normal, new Gdk.Color (200, 200, 200));
				} else {
					_evContent.ModifyBg (Gtk.StateType.Normal, SkinUtilsUI.LoadedSkin.SkinFontColor);
				}
			}
		}

		public TorveVoCredentials Credential {
			get {
				return _credential;
			}
		}

		public SmartConnectObjectUI (TorveVoCredentials credential)
		{
			_credential = credential;

			_lbTitle = new Gtk.Label ();
			SkinUtilsUI.Font.SetLabelFont (_lbTitle, true, SkinUtilsUI.Font.FontSize.Paragraph1);
			_lbTitle.Yalign = 0.5f;
			_lbTitle.Ypad = 5;

			Gtk.VBox vbox = new Gtk.VBox ();

			Gtk.EventBox evbTitle = new Gtk.EventBox ();
			evbTitle.Add (_lbTitle);
			vbox.PackStart (evbTitle, false, true, 0);

			// Exactly one detail label is created. A device alias takes priority over the type, a
			// user without a device gets a fixed caption, and every other case gets the expiration
			// label, so _lbDeviceAlias or _lbConnectionExpirationDate stays null.
			if (credential.Device != null) {
				_lbDeviceAlias = new Gtk.Label ();
				_lbDeviceAlias.LabelProp = credential.Device.Alias;
				vbox.PackStart (_lbDeviceAlias, false, true, 5);
			} else if (credential.Type == SmartConnectionType.USER) {
				_lbDeviceAlias = new Gtk.Label (Language.Translate (40723)); //Usuário
				vbox.PackStart (_lbDeviceAlias, false, true, 5);
			} else {
				_lbConnectionExpirationDate = new Gtk.Label ();
				// The expiration text is filled only for inactive credentials, while an active one
				// still gets an empty label packed. A failure in conversion or formatting is
				// logged and leaves the label empty instead of aborting construction.
				if (!credential.Active) {
					try {
						_lbConnectionExpirationDate.LabelProp = Language.Translate (41397) + " " + default (DateTime).FromUnix (credential.ExpirationDate).ToString ("yyyy-MM-dd HH:mm");
					} catch (Exception ex) {
						Log.Write (ex);
					}
				}
				vbox.PackStart (_lbConnectionExpirationDate, false, false, 5);
			}

			_lbTerminal = new Gtk.Label ();
			_lbTerminal.LabelProp = Language.Translate (32998) + " " + credential.Terminal.ToString ();
			vbox.PackStart (_lbTerminal, false, true, 5);

			_evContent = new Gtk.EventBox ();
			_evContent.ModifyBg (Gtk.StateType.Normal, SkinUtilsUI.LoadedSkin.SkinFontColor);
			_evContent.ButtonPressEvent += EvContent_ButtonPressEvent;
			// The 2-pixel border leaves a frame of evbToAdd visible around the content, and the
			// switch below paints that frame in the type color.
			_evContent.BorderWidth = 2;
			_evContent.Add (vbox);

			Gtk.EventBox evbToAdd = new Gtk.EventBox ();
			evbToAdd.Add (_evContent);
			Add (evbToAdd);

			// Types outside these four cases keep an empty title and default backgrounds.
			switch (credential.Type) {
			case SmartConnectionType.COMPANY:
				_lbTitle.LabelProp = Language.Translate (40721) + " - " + (credential.Active ? Language.Translate (312) : Language.Translate (39654));
				evbTitle.ModifyBg (Gtk.StateType.Normal, new Gdk.Color (0x42, 0xaa, 0xe0)); //Cor 42aae0
				evbToAdd.ModifyBg (Gtk.StateType.Normal, new Gdk.Color (0x42, 0xaa, 0xe0)); //Cor 42aae0
				break;
			case SmartConnectionType.BRANCH:
				_lbTitle.LabelProp = Language.Translate (40722) + " - " + (credential.Active ? Language.Translate (312) : Language.Translate (39654));
				evbTitle.ModifyBg (Gtk.StateType.Normal, new Gdk.Color (0x4F, 0xb0, 0x57)); //Cor 4fb057
				evbToAdd.ModifyBg (Gtk.StateType.Normal, new Gdk.Color (0x4F, 0xb0, 0x57)); //Cor 4fb057
				break;
			case SmartConnectionType.GROUP:
				_lbTitle.LabelProp = Language.Translate (39518) + " - " + (credential.Active ? Language.Translate (312) : Language.Translate (39654));
				evbTitle.ModifyBg (Gtk.StateType.Normal, new Gdk.Color (0xc5, 0x8e, 0x50)); //Cor c58e50
				evbToAdd.ModifyBg (Gtk.StateType.Normal, new Gdk.Color (0xc5, 0x8e, 0x50)); //Cor c58e50
				break;
			case SmartConnectionType.USER:
				_lbTitle.LabelProp = Language.Translate (40723) + " - " + (credential.Active ? Language.Translate (312) : Language.Translate (39654));
				evbTitle.ModifyBg (Gtk.StateType.Normal, new Gdk.Color (0x79, 0x86, 0xcb)); //Cor 7986CB
				evbToAdd.ModifyBg (Gtk.StateType.Normal, new Gdk.Color (0x79, 0x86, 0xcb)); //Cor 7986CB
				break;
			}

			ShowAll ();
		}

		/// <summary>
		/// Both branches raise Clicked after the state change, so subscribers read IsSelected to
		/// tell a selection from a deselection.
		/// </summary>
		protected void EvContent_ButtonPressEvent (object o, Gtk.ButtonPressEventArgs args)
		{
			if (_isSelected) {
				IsSelected = false;
				if (Clicked != null) {
					Clicked (this);
				}
			} else {
				IsSelected = true;
				DeselectOthers ();
				if (Clicked != null) {
					Clicked (this);
				}
			}
		}

		private void DeselectOthers ()
		{
			// The exact-type check means any other parent, including a subclass of Gtk.Table,
			// skips clearing siblings, so several cards can then be selected at once.
			if (this.Parent != null && this.Parent.GetType ().Equals (typeof (Gtk.Table))) {
				foreach (SmartConnectObjectUI sc in (this.Parent as Gtk.Table)) {
					if (!sc.Equals (this)) {
						sc.IsSelected = false;
						sc.ShowAll ();
					}
				}
			}
		}

		public delegate void OnOkClick(SmartConnectObjectUI smartConnectObjectUI);

		public event OnOkClick Clicked;

	}
}
