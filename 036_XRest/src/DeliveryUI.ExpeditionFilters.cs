/*
 * Builds two parts of the delivery dialog's expedition area: an on-screen numeric keypad that
 * feeds a search entry, and a grid of order-status filter buttons. CreateFilterKeyboard creates
 * the entry and eleven keypad buttons. It wires every key to onKeyboardOrderClickEvent and the
 * magnifier button to ActionFilterByOrderOrPhone, then packs everything into the box it receives.
 * CreateFilterButtons creates eight buttons, each colored by GetOrderColor for one
 * DeliveryOrderStatus and passing that status to OnBtnT4FiltersClicked. It lays them out in a
 * 4-by-2 table whose order depends on GlobalVars.GlobalIsBrazil. Both methods assign fields of the
 * partial class (the entry and seven status buttons), and in the code shown those fields are only
 * set here.
 */
namespace XRest
{
	#region namespaces
	using System.Drawing;
	using Gtk;
	using Mono.Unix;
	using Gdk;
	using FontDescription = Pango.FontDescription;

	using RalnoRa.Utils;

	using static RalnoRa.Utils.Localization;

	using RalnoRa.PosDevices;
	using System.Net.NetworkInformation;
	using ICSharpCode.SharpZipLib.Core;
	using Newtonsoft.Json;
	using MessagingToolkit.QRCode.Codec;
#endregion namespaces

	public partial class DeliveryUI : Gtk.Dialog, IIcBoxListener
	{
		/// <summary>
		/// Builds a vertical stack inside vBoxExpedition: a title, the order-or-phone entry, then
		/// five button rows. Digits, DEL and the filter button are all created here, and each one
		/// is sized, wired and packed before the next is made.
		/// </summary>
		private void CreateFilterKeyboard (VBox vBoxExpedition)
		{
			// Every image path is made by appending a file name such as "numbutton.png" to this
			// prefix, so the prefix has to end with a directory separator for the files to
			// resolve.
			string pathImageKeyboard = Constant.PathImageKeyboard;

			VBox vboxKeyboard = new VBox ();

			// The rows are packed top to bottom in declaration order. Keys go into rows two to
			// five: 7-8-9, then 4-5-6, then 1-2-3, then 0, DEL and the filter button. The first
			// row is packed with no buttons, so it adds only its packing gap.
			HBox hboxKeyboardFirstRow = new HBox ();
			HBox hboxKeyboardSecondRow = new HBox ();
			HBox hboxKeyboardThirdRow = new HBox ();
			HBox hboxKeyboardFourthRow = new HBox ();
			HBox hboxKeyboardFifthRow = new HBox ();

			Label labelTitle = new Label (Language.Translate (20216));
			labelTitle.SetAlignment (0, .5f);
			labelTitle.ModifyFont (FontDescription.FromString ("Sans 12"));
			// The title has a fixed scaled size of 165 by 40 units and is left-aligned and
			// vertically centred by SetAlignment(0, .5f).
			labelTitle.SetSizeRequest (ViewUtils.scale (165), ViewUtils.scaleHeight (40));

			// Stored in a field so other members can read the typed order number or phone. Xalign
			// = 1 right-aligns the digits like a calculator display. Physical key presses reach
			// OnT4OrderOrPhoneKey on release, separately from the on-screen keys.
			entryT4OrderOrPhone = new Entry ();
			entryT4OrderOrPhone.SetSizeRequest (ViewUtils.scale (160), ViewUtils.scaleHeight (40));
			entryT4OrderOrPhone.Xalign = 1;
			entryT4OrderOrPhone.ModifyFont (FontDescription.FromString ("Sans 18"));
			entryT4OrderOrPhone.KeyReleaseEvent += OnT4OrderOrPhoneKey;

			//============================== Numeric keyboard ============================//
			KeyBoardButton buttonKeyboardOne = new KeyBoardButton ((int)KeyBoardButtonType.TYPE_NUMBER);
			// Each key below follows the same recipe: number type, visible label, image, the
			// character it stands for, a 60x60 scaled size, and the shared click handler.
			buttonKeyboardOne.ShowLabel = true;
			// Path1 and Path2 name the same file, so the key shows the same picture in both image
			// slots.
			buttonKeyboardOne.Path1 = pathImageKeyboard + "numbutton.png";
			buttonKeyboardOne.Path2 = pathImageKeyboard + "numbutton.png";
			buttonKeyboardOne.Caracter = "1";
			// ShiftCaracter equals Caracter, so the key yields "1" whichever of the two properties
			// is read.
			buttonKeyboardOne.ShiftCaracter = "1";
			// The image is scaled to the same 60x60 size the button requests, so the picture
			// covers the whole key.
			buttonKeyboardOne.SetImage (buttonKeyboardOne.Path1, ViewUtils.scale (60), ViewUtils.scaleHeight (60));
			// Each button subscribes its own changeImage method, so state changes are handled per
			// button rather than by the dialog.
			buttonKeyboardOne.StateChanged += buttonKeyboardOne.changeImage;
			buttonKeyboardOne.SetSizeRequest (ViewUtils.scale (60), ViewUtils.scaleHeight (60));
			// With expand and fill both false the key keeps its requested size. The scaled 5-unit
			// padding is the only horizontal gap between keys in a row.
			hboxKeyboardFourthRow.PackStart (buttonKeyboardOne, false, false, (uint)ViewUtils.scale (5));
			// All eleven keys share this handler. Only the Caracter value set above tells them
			// apart.
			buttonKeyboardOne.Clicked += onKeyboardOrderClickEvent;

			KeyBoardButton buttonKeyboardTwo = new KeyBoardButton ((int)KeyBoardButtonType.TYPE_NUMBER);
			buttonKeyboardTwo.ShowLabel = true;
			buttonKeyboardTwo.Path1 = pathImageKeyboard + "numbutton.png";
			buttonKeyboardTwo.Path2 = pathImageKeyboard + "numbutton.png";
			buttonKeyboardTwo.Caracter = "2";
			buttonKeyboardTwo.ShiftCaracter = "2";
			buttonKeyboardTwo.SetImage (buttonKeyboardTwo.Path1, ViewUtils.scale (60), ViewUtils.scaleHeight (60));
			buttonKeyboardTwo.StateChanged += buttonKeyboardTwo.changeImage;
			buttonKeyboardTwo.SetSizeRequest (ViewUtils.scale (60), ViewUtils.scaleHeight (60));
			hboxKeyboardFourthRow.PackStart (buttonKeyboardTwo, false, false, (uint)ViewUtils.scale (5));
			buttonKeyboardTwo.Clicked += onKeyboardOrderClickEvent;

			KeyBoardButton buttonKeyboardThree = new KeyBoardButton ((int)KeyBoardButtonType.TYPE_NUMBER);
			buttonKeyboardThree.ShowLabel = true;
			buttonKeyboardThree.Path1 = pathImageKeyboard + "numbutton.png";
			buttonKeyboardThree.Path2 = pathImageKeyboard + "numbutton.png";
			buttonKeyboardThree.Caracter = "3";
			buttonKeyboardThree.ShiftCaracter = "3";
			buttonKeyboardThree.SetImage (buttonKeyboardThree.Path1, ViewUtils.scale (60), ViewUtils.scaleHeight (60));
			buttonKeyboardThree.StateChanged += buttonKeyboardThree.changeImage;
			buttonKeyboardThree.SetSizeRequest (ViewUtils.scale (60), ViewUtils.scaleHeight (60));
			hboxKeyboardFourthRow.PackStart (buttonKeyboardThree, false, false, (uint)ViewUtils.scale (5));
			buttonKeyboardThree.Clicked += onKeyboardOrderClickEvent;

			//============================== Numeric keyboard ============================//
			KeyBoardButton buttonKeyboardFour = new KeyBoardButton ((int)KeyBoardButtonType.TYPE_NUMBER);
			buttonKeyboardFour.ShowLabel = true;
			buttonKeyboardFour.Path1 = pathImageKeyboard + "numbutton.png";
			buttonKeyboardFour.Path2 = pathImageKeyboard + "numbutton.png";
			buttonKeyboardFour.Caracter = "4";
			buttonKeyboardFour.ShiftCaracter = "4";
			buttonKeyboardFour.SetImage (buttonKeyboardFour.Path1, ViewUtils.scale (60), ViewUtils.scaleHeight (60));
			buttonKeyboardFour.StateChanged += buttonKeyboardFour.changeImage;
			buttonKeyboardFour.SetSizeRequest (ViewUtils.scale (60), ViewUtils.scaleHeight (60));
			// Keys 4 to 6 go into the third row, which sits above the 1-2-3 row, giving a
			// calculator-style layout.
			hboxKeyboardThirdRow.PackStart (buttonKeyboardFour, false, false, (uint)ViewUtils.scale (5));
			buttonKeyboardFour.Clicked += onKeyboardOrderClickEvent;

			KeyBoardButton buttonKeyboardFive = new KeyBoardButton ((int)KeyBoardButtonType.TYPE_NUMBER);
			buttonKeyboardFive.ShowLabel = true;
			buttonKeyboardFive.Path1 = pathImageKeyboard + "numbutton.png";
			buttonKeyboardFive.Path2 = pathImageKeyboard + "numbutton.png";
			buttonKeyboardFive.Caracter = "5";
			buttonKeyboardFive.ShiftCaracter = "5";
			buttonKeyboardFive.SetImage (buttonKeyboardFive.Path1, ViewUtils.scale (60), ViewUtils.scaleHeight (60));
			buttonKeyboardFive.StateChanged += buttonKeyboardFive.changeImage;
			buttonKeyboardFive.SetSizeRequest (ViewUtils.scale (60), ViewUtils.scaleHeight (60));
			hboxKeyboardThirdRow.PackStart (buttonKeyboardFive, false, false, (uint)ViewUtils.scale (5));
			buttonKeyboardFive.Clicked += onKeyboardOrderClickEvent;

			KeyBoardButton buttonKeyboardSix = new KeyBoardButton ((int)KeyBoardButtonType.TYPE_NUMBER);
			buttonKeyboardSix.ShowLabel = true;
			buttonKeyboardSix.Path1 = pathImageKeyboard + "numbutton.png";
			buttonKeyboardSix.Path2 = pathImageKeyboard + "numbutton.png";
			buttonKeyboardSix.Caracter = "6";
			buttonKeyboardSix.ShiftCaracter = "6";
			buttonKeyboardSix.SetImage (buttonKeyboardSix.Path1, ViewUtils.scale (60), ViewUtils.scaleHeight (60));
			buttonKeyboardSix.StateChanged += buttonKeyboardSix.changeImage;
			buttonKeyboardSix.SetSizeRequest (ViewUtils.scale (60), ViewUtils.scaleHeight (60));
			hboxKeyboardThirdRow.PackStart (buttonKeyboardSix, false, false, (uint)ViewUtils.scale (5));
			buttonKeyboardSix.Clicked += onKeyboardOrderClickEvent;

			KeyBoardButton buttonKeyboardSeven = new KeyBoardButton ((int)KeyBoardButtonType.TYPE_NUMBER);
			buttonKeyboardSeven.ShowLabel = true;
			buttonKeyboardSeven.Path1 = pathImageKeyboard + "numbutton.png";
			buttonKeyboardSeven.Path2 = pathImageKeyboard + "numbutton.png";
			buttonKeyboardSeven.Caracter = "7";
			buttonKeyboardSeven.ShiftCaracter = "7";
			buttonKeyboardSeven.SetImage (buttonKeyboardSeven.Path1, ViewUtils.scale (60), ViewUtils.scaleHeight (60));
			buttonKeyboardSeven.StateChanged += buttonKeyboardSeven.changeImage;
			buttonKeyboardSeven.SetSizeRequest (ViewUtils.scale (60), ViewUtils.scaleHeight (60));
			// Keys 7 to 9 go into the second row, the topmost row that holds keys.
			hboxKeyboardSecondRow.PackStart (buttonKeyboardSeven, false, false, (uint)ViewUtils.scale (5));
			buttonKeyboardSeven.Clicked += onKeyboardOrderClickEvent;

			KeyBoardButton buttonKeyboardEight = new KeyBoardButton ((int)KeyBoardButtonType.TYPE_NUMBER);
			buttonKeyboardEight.ShowLabel = true;
			buttonKeyboardEight.Path1 = pathImageKeyboard + "numbutton.png";
			buttonKeyboardEight.Path2 = pathImageKeyboard + "numbutton.png";
			buttonKeyboardEight.Caracter = "8";
			buttonKeyboardEight.ShiftCaracter = "8";
			buttonKeyboardEight.SetImage (buttonKeyboardEight.Path1, ViewUtils.scale (60), ViewUtils.scaleHeight (60));
			buttonKeyboardEight.StateChanged += buttonKeyboardEight.changeImage;
			buttonKeyboardEight.SetSizeRequest (ViewUtils.scale (60), ViewUtils.scaleHeight (60));
			hboxKeyboardSecondRow.PackStart (buttonKeyboardEight, false, false, (uint)ViewUtils.scale (5));
			buttonKeyboardEight.Clicked += onKeyboardOrderClickEvent;

			KeyBoardButton buttonKeyboardNine = new KeyBoardButton ((int)KeyBoardButtonType.TYPE_NUMBER);
			buttonKeyboardNine.ShowLabel = true;
			buttonKeyboardNine.Path1 = pathImageKeyboard + "numbutton.png";
			buttonKeyboardNine.Path2 = pathImageKeyboard + "numbutton.png";
			buttonKeyboardNine.Caracter = "9";
			buttonKeyboardNine.ShiftCaracter = "9";
			buttonKeyboardNine.SetImage (buttonKeyboardNine.Path1, ViewUtils.scale (60), ViewUtils.scaleHeight (60));
			buttonKeyboardNine.StateChanged += buttonKeyboardNine.changeImage;
			buttonKeyboardNine.SetSizeRequest (ViewUtils.scale (60), ViewUtils.scaleHeight (60));
			hboxKeyboardSecondRow.PackStart (buttonKeyboardNine, false, false, (uint)ViewUtils.scale (5));
			buttonKeyboardNine.Clicked += onKeyboardOrderClickEvent;

			KeyBoardButton buttonKeyboardZero = new KeyBoardButton ((int)KeyBoardButtonType.TYPE_NUMBER);
			buttonKeyboardZero.ShowLabel = true;
			buttonKeyboardZero.Path1 = pathImageKeyboard + "numbutton.png";
			buttonKeyboardZero.Path2 = pathImageKeyboard + "numbutton.png";
			buttonKeyboardZero.Caracter = "0";
			buttonKeyboardZero.ShiftCaracter = "0";
			buttonKeyboardZero.SetImage (buttonKeyboardZero.Path1, ViewUtils.scale (60), ViewUtils.scaleHeight (60));
			buttonKeyboardZero.StateChanged += buttonKeyboardZero.changeImage;
			buttonKeyboardZero.SetSizeRequest (ViewUtils.scale (60), ViewUtils.scaleHeight (60));
			// Zero sits in the bottom row with DEL and the filter button.
			hboxKeyboardFifthRow.PackStart (buttonKeyboardZero, false, false, (uint)ViewUtils.scale (5));
			buttonKeyboardZero.Clicked += onKeyboardOrderClickEvent;

			// The delete key is created with the same number type and image as the digits. Only
			// its Caracter "DEL" distinguishes it for the shared click handler.
			KeyBoardButton buttonKeyboardClear = new KeyBoardButton ((int)KeyBoardButtonType.TYPE_NUMBER);
			buttonKeyboardClear.ShowLabel = true;
			buttonKeyboardClear.Path1 = pathImageKeyboard + "numbutton.png";
			buttonKeyboardClear.Path2 = pathImageKeyboard + "numbutton.png";
			buttonKeyboardClear.Caracter = "DEL";
			buttonKeyboardClear.ShiftCaracter = "DEL";
			buttonKeyboardClear.SetImage (buttonKeyboardClear.Path1, ViewUtils.scale (60), ViewUtils.scaleHeight (60));
			buttonKeyboardClear.StateChanged += buttonKeyboardClear.changeImage;
			buttonKeyboardClear.SetSizeRequest (ViewUtils.scale (60), ViewUtils.scaleHeight (60));
			hboxKeyboardFifthRow.PackStart (buttonKeyboardClear, false, false, (uint)ViewUtils.scale (5));
			buttonKeyboardClear.Clicked += onKeyboardOrderClickEvent;

			XDctrButtonWT buttonFilter = new XDctrButtonWT (ButtonType.NormalButton);
			// The find icon is loaded at 50x50 scaled units inside a 60x60 button, which leaves a
			// margin around it.
			buttonFilter = new XDctrButtonWT(
				new Pixbuf(Constant.PathImageControls + "find.png", ViewUtils.scale(50), ViewUtils.scaleHeight(50)), "");
			buttonFilter.SetSizeRequest (ViewUtils.scale (60), ViewUtils.scaleHeight (60));
			// The image holder's width is forced to the button's 60 units so the icon area spans
			// the full key.
			buttonFilter.ebImage.WidthRequest = ViewUtils.scale (60);
			// The handler ignores the clicked button and runs ActionFilterByOrderOrPhone without
			// arguments.
			buttonFilter.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler((button) => {
				ActionFilterByOrderOrPhone ();
			});
			hboxKeyboardFifthRow.PackStart (buttonFilter, false, false, (uint)ViewUtils.scale (5));

			// Only the title is packed with expand and fill true, so it absorbs any extra vertical
			// space. The entry and rows keep their natural height with an unscaled 5-pixel gap.
			vboxKeyboard.PackStart (labelTitle, true, true, 0);
			vboxKeyboard.PackStart (entryT4OrderOrPhone, false, false, 5);
			vboxKeyboard.PackStart (hboxKeyboardFirstRow, false, false, 5);
			vboxKeyboard.PackStart (hboxKeyboardSecondRow, false, false, 5);
			vboxKeyboard.PackStart (hboxKeyboardThirdRow, false, false, 5);
			vboxKeyboard.PackStart (hboxKeyboardFourthRow, false, false, 5);
			vboxKeyboard.PackStart (hboxKeyboardFifthRow, false, false, 5);
			// The whole keypad is packed without expanding, so it keeps its natural size inside
			// vBoxExpedition.
			vBoxExpedition.PackStart (vboxKeyboard, false, false, 0);
		}

		/// <summary>
		/// Creates one button per order status, colors each by GetOrderColor, and routes each click
		/// to OnBtnT4FiltersClicked with its status captured as a constant in the lambda. It then
		/// attaches all eight buttons to a table packed into vBoxFilter.
		/// </summary>
		private void CreateFilterButtons (VBox vBoxFilter)
		{
			// The table has 4 rows and 2 columns, exactly enough for the eight buttons.
			// Homogeneous is false, so cells are sized from their content rather than forced
			// equal. The 5-pixel spacings are not scaled.
			Table tableStatus = new Table (4, 2, false);
			tableStatus.RowSpacing = 5;
			tableStatus.ColumnSpacing = 5;

			// Created with no image and no text. The field keeps the button reachable from other
			// members of the class.
			btnT4TakeAway = new XDctrButtonWT (null, null);
			btnT4TakeAway.Name = "TabExpeditionBtnT4TakeAway";
			btnT4TakeAway.SetSizeRequest (ViewUtils.scale (100), ViewUtils.scaleHeight (70));
			// The background comes from the same status-to-color mapping used for orders, so each
			// filter matches the color of the orders it selects. Text is drawn in black.
			btnT4TakeAway.LabelBackground = this.GetOrderColor (DeliveryOrderStatus.TAKEAWAY_READY);
			btnT4TakeAway.FontColor = new Gdk.Color (0, 0, 0);
			btnT4TakeAway.UseSecondBorderLineColor = false;
			// The lambda hard-codes the status, so the click argument is not needed to know which
			// filter was pressed.
			btnT4TakeAway.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler ((button) => {
				this.OnBtnT4FiltersClicked (DeliveryOrderStatus.TAKEAWAY_READY);
			});

			// This is the only status button that gets a translated caption here. It lives in a
			// local, so after this method it is reachable only through the table.
			XDctrButtonWT btnT4DeliveryMan = new XDctrButtonWT (null, Language.Translate (20221));
			btnT4DeliveryMan.Name = "TabExpeditionBtnT4DeliveryMan";
			btnT4DeliveryMan.SetSizeRequest (ViewUtils.scale (100), ViewUtils.scaleHeight (70));
			btnT4DeliveryMan.LabelBackground = this.GetOrderColor (DeliveryOrderStatus.SESSION_PICK);
			btnT4DeliveryMan.FontColor = new Gdk.Color (0, 0, 0);
			btnT4DeliveryMan.UseSecondBorderLineColor = false;
			btnT4DeliveryMan.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler ((button) => {
				this.OnBtnT4FiltersClicked (DeliveryOrderStatus.SESSION_PICK);
			});

			btnT4OnProduction = new XDctrButtonWT (null, null);
			btnT4OnProduction.Name = "TabExpeditionBtnT4OnProduction";
			btnT4OnProduction.SetSizeRequest (ViewUtils.scale (100), ViewUtils.scaleHeight (70));
			btnT4OnProduction.LabelBackground = this.GetOrderColor (DeliveryOrderStatus.ON_PRODUCTION);
			btnT4OnProduction.FontColor = new Gdk.Color (0, 0, 0);
			btnT4OnProduction.UseSecondBorderLineColor = false;
			btnT4OnProduction.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler ((button) => {
				this.OnBtnT4FiltersClicked (DeliveryOrderStatus.ON_PRODUCTION);
			});

			btnT4ReadyToDelivery = new XDctrButtonWT (null, null);
			btnT4ReadyToDelivery.Name = "TabExpeditionBtnT4ReadyToDelivery";
			btnT4ReadyToDelivery.SetSizeRequest (ViewUtils.scale (100), ViewUtils.scaleHeight (70));
			btnT4ReadyToDelivery.LabelBackground = this.GetOrderColor (DeliveryOrderStatus.READY_TO_DELIVERY);
			btnT4ReadyToDelivery.FontColor = new Gdk.Color (0, 0, 0);
			btnT4ReadyToDelivery.UseSecondBorderLineColor = false;
			btnT4ReadyToDelivery.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler ((button) => {
				this.OnBtnT4FiltersClicked (DeliveryOrderStatus.READY_TO_DELIVERY);
			});

			btnT4OnDelivery = new XDctrButtonWT (null, null);
			btnT4OnDelivery.Name = "TabExpeditionBtnT4OnDelivery";
			btnT4OnDelivery.SetSizeRequest (ViewUtils.scale (100), ViewUtils.scaleHeight (70));
			btnT4OnDelivery.LabelBackground = this.GetOrderColor (DeliveryOrderStatus.ON_DELIVERY);
			btnT4OnDelivery.FontColor = new Gdk.Color (0, 0, 0);
			btnT4OnDelivery.UseSecondBorderLineColor = false;
			btnT4OnDelivery.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler ((button) => {
				this.OnBtnT4FiltersClicked (DeliveryOrderStatus.ON_DELIVERY);
			});

			btnT4ReadyToClose = new XDctrButtonWT (null, null);
			btnT4ReadyToClose.Name = "TabExpeditionBtnT4ReadyToClose";
			btnT4ReadyToClose.SetSizeRequest (ViewUtils.scale (100), ViewUtils.scaleHeight (70));
			btnT4ReadyToClose.LabelBackground = this.GetOrderColor (DeliveryOrderStatus.READY_TO_CLOSE);
			btnT4ReadyToClose.FontColor = new Gdk.Color (0, 0, 0);
			btnT4ReadyToClose.UseSecondBorderLineColor = false;
			btnT4ReadyToClose.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler ((button) => {
				this.OnBtnT4FiltersClicked (DeliveryOrderStatus.READY_TO_CLOSE);
			});

			btnT4Closed = new XDctrButtonWT (null, null);
			btnT4Closed.Name = "TabExpeditionBtnT4Closed";
			btnT4Closed.SetSizeRequest (ViewUtils.scale (100), ViewUtils.scaleHeight (70));
			btnT4Closed.LabelBackground = this.GetOrderColor (DeliveryOrderStatus.CLOSED);
			btnT4Closed.FontColor = new Gdk.Color (0, 0, 0);
			btnT4Closed.UseSecondBorderLineColor = false;
			btnT4Closed.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler ((button) => {
				this.OnBtnT4FiltersClicked (DeliveryOrderStatus.CLOSED);
			});

			btnT4Canceled = new XDctrButtonWT (null, null);
			btnT4Canceled.Name = "TabExpeditionBtnT4Canceled";
			btnT4Canceled.SetSizeRequest (ViewUtils.scale (100), ViewUtils.scaleHeight (70));
			btnT4Canceled.LabelBackground = this.GetOrderColor (DeliveryOrderStatus.CANCEL);
			btnT4Canceled.FontColor = new Gdk.Color (0, 0, 0);
			btnT4Canceled.UseSecondBorderLineColor = false;
			btnT4Canceled.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler ((button) => {
				this.OnBtnT4FiltersClicked (DeliveryOrderStatus.CANCEL);
			});

			// Attach takes left, right, top and bottom cell edges. For example, (0, 1, 0, 1) is
			// the top-left cell and (1, 2, 3, 4) the bottom-right. In this branch the grid starts
			// with production and ready-to-deliver, and take-away and delivery-man share the
			// bottom row.
			if (GlobalVars.GlobalIsBrazil) {
				tableStatus.Attach (btnT4OnProduction, 0, 1, 0, 1);
				tableStatus.Attach (btnT4ReadyToDelivery, 1, 2, 0, 1);
				tableStatus.Attach (btnT4OnDelivery, 0, 1, 1, 2);
				tableStatus.Attach (btnT4ReadyToClose, 1, 2, 1, 2);
				tableStatus.Attach (btnT4Closed, 0, 1, 2, 3);
				tableStatus.Attach (btnT4Canceled, 1, 2, 2, 3);
				tableStatus.Attach (btnT4TakeAway, 0, 1, 3, 4);
				tableStatus.Attach (btnT4DeliveryMan, 1, 2, 3, 4);
			} else {
				tableStatus.Attach (btnT4TakeAway, 0, 1, 0, 1);
				tableStatus.Attach (btnT4OnProduction, 1, 2, 0, 1);
				tableStatus.Attach (btnT4ReadyToDelivery, 0, 1, 1, 2);
				tableStatus.Attach (btnT4DeliveryMan, 1, 2, 1, 2);
				tableStatus.Attach (btnT4OnDelivery, 0, 1, 2, 3);
				tableStatus.Attach (btnT4ReadyToClose, 1, 2, 2, 3);
				tableStatus.Attach (btnT4Closed, 0, 1, 3, 4);
				tableStatus.Attach (btnT4Canceled, 1, 2, 3, 4);
			}

			// Expand and fill are true, so the status table takes whatever space vBoxFilter has
			// left, with 5 pixels of padding.
			vBoxFilter.PackStart (tableStatus, true, true, 5);
		}
	}
}
