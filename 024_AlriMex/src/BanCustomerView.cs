using System;
using AlriMex.Controller;
using RalnoRa.Entities;
using RalnoRa.Utils;
using UIUtils = DiscoCardVerification.UIUtils;

namespace AlriMex.View
{
	/// <summary>Raised with the ban written, or with null when the window was cancelled.</summary>
	public delegate void UserBannedHandler(CustomerBlacklistBE customerBanned);

	/// <summary>
	/// Bans the loaded customer: the window names the customer and the card, takes the reason and
	/// writes the ban (in force from now, with no end) to the ban list. The main view is told
	/// through UserBanned and reloads its list.
	/// </summary>
	public class BanCustomerView : Gtk.Window
	{
		private readonly MainController controller;
		private readonly Entity customer;
		private readonly string card;
		private Gtk.Label lblCustomer;
		private TextWidget txtReason;
		private Gtk.Button btnBan;
		private Gtk.Button btnCancel;

		public event UserBannedHandler UserBanned;

		public BanCustomerView(Gtk.Window parent, MainController controller, Entity customer, string card)
			: base(Gtk.WindowType.Toplevel)
		{
			this.controller = controller;
			this.customer = customer;
			this.card = card;
			TransientFor = parent;
			Modal = true;
			WindowPosition = Gtk.WindowPosition.CenterOnParent;
			Title = "Bloquear cliente";
			Build();
		}

		/// <summary>The reason typed for the ban.</summary>
		public string Reason
		{
			get { return txtReason.Value; }
			set { txtReason.Value = value; }
		}

		private void Build()
		{
			var box = new Gtk.VBox(false, 6) { BorderWidth = 12 };
			lblCustomer = new Gtk.Label { UseMarkup = true, Xalign = 0F };
			lblCustomer.Markup = "<big><b>" + GLib.Markup.EscapeText(customer.KeyId + " - " + customer.Name) + "</b></big>"
				+ (string.IsNullOrEmpty(card) ? string.Empty : "\n" + GLib.Markup.EscapeText(Functions.Lang.Translate(13015) + " " + card));
			box.PackStart(lblCustomer, false, false, 0);
			box.PackStart(new Gtk.Label(Functions.Lang.Translate(14530)) { Xalign = 0F }, false, false, 0);
			txtReason = new TextWidget { HeightRequest = 120, WidthRequest = 420 };
			box.PackStart(txtReason, true, true, 0);
			var buttons = new Gtk.HButtonBox { Layout = Gtk.ButtonBoxStyle.End, Spacing = 6 };
			btnCancel = new Gtk.Button("Cancelar");
			btnCancel.Clicked += delegate { Cancel(); };
			btnBan = new Gtk.Button("Bloquear");
			btnBan.Clicked += delegate { Ban(); };
			buttons.Add(btnCancel);
			buttons.Add(btnBan);
			box.PackStart(buttons, false, false, 0);
			Add(box);
			DeleteEvent += (o, args) => { UserBanned?.Invoke(null); };
		}

		/// <summary>
		/// Writes the ban and closes the window. A customer already banned, or a failed write,
		/// is told and the window stays open.
		/// </summary>
		public void Ban()
		{
			var ban = new CustomerBlacklistBE
			{
				CustomerKeyId = customer.KeyId,
				CustomerName = customer.Name,
				SaleZoneAreaObjectId = string.IsNullOrWhiteSpace(card) ? null : card.Trim(),
				StartDate = DateTime.Now,
				EndDate = CustomerBlacklistBE.OpenEndDate,
				Reason = Reason
			};
			try
			{
				controller.Database.CustomersBlacklistModel.BanCustomer(ban);
			}
			catch (CustomerAlreadyBannedException)
			{
				UIUtils.ShowMessageDialog(this, "O cliente já está bloqueado.");
				return;
			}
			catch (InvalidCustomerKeyIdException)
			{
				UIUtils.ShowMessageDialog(this, Functions.Lang.Translate(14510));
				return;
			}
			catch (CustomerBlacklistOperationException)
			{
				UIUtils.ShowMessageDialog(this, Functions.Lang.Translate(14520));
				return;
			}
			UserBanned?.Invoke(ban);
			Destroy();
		}

		public void Cancel()
		{
			UserBanned?.Invoke(null);
			Destroy();
		}
	}
}
