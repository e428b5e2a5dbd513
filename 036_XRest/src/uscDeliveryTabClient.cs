using System;
using System.Collections.Generic;
using Gtk;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
	/// <summary>
	/// Client tab of the delivery screen: the phone entry with its keypad, the customers found for
	/// it and their addresses, the summary of the chosen customer and address, and the buttons of
	/// the client step. Widgets are public so DeliveryTabClientHelper can read and update them; the
	/// helper holds the behaviour and this class builds the layout, as the payment tab does.
	/// </summary>
	[System.ComponentModel.ToolboxItem(true)]
	public class uscDeliveryTabClient : BinContainer
	{
		public Gtk.Window parent;
		public DeliveryUI deliveryUI;
		public Entry entryT1Phone;
		public DataGridList<Entity> gridT1Client;
		public DataGridList<EntityAddress> gridT1Address;
		public Label labelT1Phone;
		public Label labelT1Name;
		public Label labelT1Observation;
		public Label labelT1Address;
		public Label labelT1Occurrence;
		public XDctrButtonWT btnT1BlackList;

		/// <summary>
		/// When the order is for: now, unless the order being edited says otherwise.
		/// </summary>
		public DateTime OrderDeliveryDate { get; private set; } = DateTime.Now;

		public uscDeliveryTabClient(Gtk.Window parent, DeliveryUI deliveryUI)
		{
			this.parent = parent;
			this.deliveryUI = deliveryUI;

			HBox hbox1 = new HBox();
			CreateContent(hbox1);
			ClearFields();
			Add(hbox1);
			ShowAll();
		}

		/// <summary>
		/// The left column holds the phone entry, the keypad and the client buttons; the right one
		/// the customers, their addresses and the summary of the choice.
		/// </summary>
		void CreateContent(HBox hBox)
		{
			VBox vboxLeft = new VBox();

			Label lbPhone = new Label("  " + Language.Translate(4264) + ":");
			lbPhone.SetAlignment(0f, 0.5f);
			lbPhone.ModifyFont(Pango.FontDescription.FromString("Sans 12"));
			entryT1Phone = new Entry();
			entryT1Phone.Name = "TabClientEntryT1Phone";
			entryT1Phone.ModifyFont(Pango.FontDescription.FromString("Sans 16"));
			entryT1Phone.SetSizeRequest(ViewUtils.scale(300), ViewUtils.scaleHeight(45));
			entryT1Phone.KeyReleaseEvent += (o, args) => DeliveryTabClientHelper.Get().EntryPhoneAction(args, this);
			vboxLeft.PackStart(lbPhone, false, false, 3);
			vboxLeft.PackStart(entryT1Phone, false, false, 3);

			// Digits 1 to 9, then DEL, 0 and the search key.
			Table keypad = new Table(4, 3, true);
			string[] keys = { "1", "2", "3", "4", "5", "6", "7", "8", "9", "DEL", "0" };
			for (uint i = 0; i < keys.Length; i++)
			{
				KeyBoardButton key = new KeyBoardButton((int)KeyBoardButtonType.TYPE_NUMBER);
				key.Caracter = keys[i];
				key.ShiftCaracter = keys[i];
				key.Label = keys[i];
				key.SetSizeRequest(ViewUtils.scale(95), ViewUtils.scaleHeight(60));
				key.Clicked += (button, args) => DeliveryTabClientHelper.Get().KeyboardT1Clicked(button, this);
				keypad.Attach(key, i % 3, i % 3 + 1, i / 3, i / 3 + 1);
			}
			XDctrButtonWT btnFind = new XDctrButtonWT(ButtonType.Search);
			btnFind.Name = "TabClientBtnT1FindByPhone";
			btnFind.Clicked += (button) => DeliveryTabClientHelper.Get().OnButtonFindByPhoneClicked(entryT1Phone.Text, this);
			keypad.Attach(btnFind, 2, 3, 3, 4);
			vboxLeft.PackStart(keypad, false, false, 3);

			XDctrButtonWT btnFindById = NewButton("TabClientBtnT1FindById", Language.Translate(4291) + " (Id)",
				() => DeliveryTabClientHelper.Get().OnButtonFindByIDClicked(entryT1Phone.Text, this));
			XDctrButtonWT btnAddClient = NewButton("TabClientBtnT1AddClient", Language.Translate(4235),
				() => DeliveryTabClientHelper.Get().OnButtonAddClientClicked(this));
			XDctrButtonWT btnModifyClient = NewButton("TabClientBtnT1ModifyClient", Language.Translate(4282),
				() => DeliveryTabClientHelper.Get().OnButtonModifyClientClicked(this));
			XDctrButtonWT btnDefaultCustomer = NewButton("TabClientBtnT1DefaultCustomer", "Take away",
				() => DeliveryTabClientHelper.Get().OnButtonDefaultCustumerClicked(this));
			btnT1BlackList = NewButton("TabClientBtnT1BlackList", Language.Translate(20263),
				() => DeliveryTabClientHelper.Get().BlackList(this));
			btnT1BlackList.LabelBackground = new Gdk.Color(62, 145, 0);
			XDctrButtonWT btnNext = NewButton("TabClientBtnT1Next", Language.Translate(20303),
				() => deliveryUI.GoToTab2());
			btnNext.LabelBackground = new Gdk.Color(0x3e, 0x91, 0x00);
			foreach (XDctrButtonWT button in new[] { btnFindById, btnAddClient, btnModifyClient, btnDefaultCustomer, btnT1BlackList, btnNext })
			{
				vboxLeft.PackStart(button, false, false, 3);
			}

			VBox vboxRight = new VBox();

			gridT1Client = new DataGridList<Entity>(new List<Entity>(), new string[] {
				Language.Translate(4291) + ",Name",
				Language.Translate(4264) + ",Phone1",
				"Mobile,MobilePhone1",
				Language.Translate(2504) + ",Address" });
			gridT1Client.HeightRequest = ViewUtils.scaleHeight(220);
			gridT1Client.TreeView.CursorChanged += (o, args) => DeliveryTabClientHelper.Get().OnGridClienteCursorChanged(this);

			gridT1Address = new DataGridList<EntityAddress>(new List<EntityAddress>(), new string[] {
				Language.Translate(2504) + ",Address",
				"N.,PortNumber",
				"Bairro,Neighborhood",
				"CEP,PostalCode",
				"Cidade,City" });
			gridT1Address.HeightRequest = ViewUtils.scaleHeight(160);
			gridT1Address.TreeView.CursorChanged += (o, args) => DeliveryTabClientHelper.Get().OnGridAddressCursorChanged(this);

			labelT1Phone = NewSummaryLabel();
			labelT1Name = NewSummaryLabel();
			labelT1Observation = NewSummaryLabel();
			labelT1Address = NewSummaryLabel();
			labelT1Occurrence = NewSummaryLabel();

			vboxRight.PackStart(gridT1Client, false, false, 3);
			vboxRight.PackStart(gridT1Address, false, false, 3);
			foreach (Label label in new[] { labelT1Phone, labelT1Name, labelT1Observation, labelT1Address, labelT1Occurrence })
			{
				vboxRight.PackStart(label, false, false, 2);
			}

			hBox.PackStart(vboxLeft, false, false, 5);
			hBox.PackStart(vboxRight, true, true, 5);
		}

		private XDctrButtonWT NewButton(string name, string caption, System.Action click)
		{
			XDctrButtonWT button = new XDctrButtonWT(ButtonType.Normal, caption);
			button.Name = name;
			button.SetSizeRequest(ViewUtils.scale(300), ViewUtils.scaleHeight(45));
			button.Clicked += (b) => click();
			return button;
		}

		private static Label NewSummaryLabel()
		{
			Label label = new Label();
			label.SetAlignment(0f, 0.5f);
			label.ModifyFont(Pango.FontDescription.FromString("Sans 10"));
			return label;
		}

		/// <summary>
		/// Empties the phone, the grids and the summary for a new order.
		/// </summary>
		public void ClearFields()
		{
			entryT1Phone.Text = string.Empty;
			gridT1Client.ModifyList(new List<Entity>());
			gridT1Address.ModifyList(new List<EntityAddress>());
			labelT1Phone.Text = "  " + Language.Translate(4264) + ": ";
			labelT1Name.Text = "  " + Language.Translate(4291) + ": ";
			labelT1Observation.Text = "  " + Language.Translate(10154) + ": ";
			labelT1Address.Text = "  " + Language.Translate(2504) + ": ";
			labelT1Occurrence.Text = string.Empty;
			ResetOrderDate();
		}

		public void ResetOrderDate()
		{
			OrderDeliveryDate = DateTime.Now;
		}
	}
}
