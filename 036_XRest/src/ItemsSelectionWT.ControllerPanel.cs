/*
 * Builds the order panel on the left of the item-selection screen: column labels, the order-lines
 * grid, the add, remove and confirm buttons, page number, working-date line, total, information
 * area and page arrows. All of these are placed at fixed, scaled coordinates on
 * mainWindow.fixedController. Each Load method creates its widgets and wires their events to
 * handlers elsewhere in the partial class. Most of them end with ShowAll, but only when the main
 * window is already visible. LoadController also subscribes to the shared document controller's
 * ItemAdded and ItemRemoved events. Terminal settings decide the grid's column set and which grid
 * buttons appear.
 */
using System;
using Gdk;
using Gtk;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.GC.Reports;
using RalnoRa.Service;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using Fixed = Gtk.Fixed;
using Image = Gtk.Image;
using Key = Gdk.Key;
using Window = Gtk.Window;

namespace XRest
{
	public partial class ItemsSelectionWT : BinContainer
	{
		//Atributes / Properties
		public decimal totalPriceValue = 0m;
		/// <summary>
		/// Page index for labelPageNumber, starting at 0. The label copies its string only when
		/// LoadControllerPageNumber creates it, so it does not follow later changes to this field
		/// by itself.
		/// </summary>
		public int pageNumber = 0;

		/// <summary>
		/// Creates the header labels and the order-lines grid, hooks grid and document events, and
		/// lays out the grid button bar. It must run before anything that uses dataGridListView or
		/// documentController.
		/// </summary>
		private void LoadController()
		{
			// Transparent hit area of 47x45 scaled units at (1,717). With VisibleWindow false it
			// receives button presses for ActionConfig without drawing a background.
			EventBox eventBox = new EventBox {
				WidthRequest = ViewUtils.scale(47),
				HeightRequest = ViewUtils.scaleHeight(45),
				VisibleWindow = false,
			};
			eventBox.ButtonPressEvent += ActionConfig;
			mainWindow.fixedController.Put(eventBox, ViewUtils.scale(1), ViewUtils.scaleHeight(717));

			Pango.FontDescription fondoLetra = Function.GetFont(11);
			lblProduct.ModifyFont(fondoLetra);
			lblProduct.LabelProp = Language.Translate(4288);
			lblProduct.UseMarkup = true;
			SkinUtilsUI.Font.SetLabelFontColor(lblProduct);

			lblQuantity.ModifyFont(fondoLetra);
			lblQuantity.LabelProp = Language.Translate(4289);
			lblQuantity.UseMarkup = true;
			SkinUtilsUI.Font.SetLabelFontColor(lblQuantity);

			lblDiscount.ModifyFont(fondoLetra);
			lblDiscount.LabelProp = Language.Translate(20502);
			lblDiscount.UseMarkup = true;
			SkinUtilsUI.Font.SetLabelFontColor(lblDiscount);

			lblPrice.ModifyFont(fondoLetra);
			lblPrice.Text = Language.Translate(4290);
			lblPrice.UseMarkup = true;
			SkinUtilsUI.Font.SetLabelFontColor(lblPrice);

			SkinUtilsUI.Font.SetLabelsFont(new[] { lblProduct, lblQuantity, lblDiscount, lblPrice }, false, SkinUtilsUI.Font.FontSize.Paragraph1);

			// Headers sit at height 113, just above the grid placed at 136. The x positions 0, 125
			// and 195 match the three-column layout; the discount branch moves them.
			mainWindow.fixedController.Put(lblProduct, 0, ViewUtils.scaleHeight(113));
			mainWindow.fixedController.Put(lblQuantity, ViewUtils.scale(125), ViewUtils.scaleHeight(113));
			mainWindow.fixedController.Put(lblPrice, ViewUtils.scale(195), ViewUtils.scaleHeight(113));

			// Grid refresh is driven by these two events on the shared document controller
			// instance.
			documentController = DocumentControllerBO.GetInstance();
			documentController.ItemAdded += DocumentController_ItemAdded;
			documentController.ItemRemoved += DocumentController_ItemRemoved;

			ItemsSelectionWT itemsSelectionWT = this;
			var list = new System.Collections.Generic.List<DocumentBodyBE>();
			// Each column spec is "header,property,alignment,width", naming a DocumentBodyBE
			// property. The widths are 115+40+60 = 215 scaled units.
			var tableColumns = new[] {
				Language.Translate(4291) + ",ItemDescription,left," + ViewUtils.scale(115),
				Language.Translate(4289) + ",QuantityHolder,right," + ViewUtils.scale(40),
				Language.Translate(4290) + ",StringTotal,right," + ViewUtils.scale(60)
			};
			itemsSelectionWT.dataGridListView = new DataGridList<DocumentBodyBE>(list, tableColumns);
			dataGridListView.SetTextWrapMeasures(ViewUtils.scale(100), Pango.WrapMode.Word);

			// With line discounts shown, the three-column grid just built is replaced before it is
			// placed. The new grid has four columns of 85+39+34+60 = 218 units, and a narrower
			// wrap width of 85. Quantity moves left to 95 so the discount header can take x 125.
			if (IniFile.TerminalConfiguration.TerminalMisc.ShowLineDiscount) {
				mainWindow.fixedController.Move(lblQuantity, ViewUtils.scale(95), ViewUtils.scaleHeight(113));
				mainWindow.fixedController.Put(lblDiscount, ViewUtils.scale(125), ViewUtils.scaleHeight(113));

				ItemsSelectionWT itemsSelectionWT1 = this;
				var list1 = new System.Collections.Generic.List<DocumentBodyBE>();
				var tableColumns1 = new[] {
					Language.Translate(4291) + ",ItemDescription,left," + ViewUtils.scale(85),
					Language.Translate(4289) + ",QuantityHolder,right," + ViewUtils.scale(39),
					Language.Translate(20502) + ",DiscountHolder,right," + ViewUtils.scale(34),
					Language.Translate(4290) + ",StringTotal,right," + ViewUtils.scale(60)
				};
				itemsSelectionWT1.dataGridListView = new DataGridList<DocumentBodyBE>(list1, tableColumns1);
				dataGridListView.SetTextWrapMeasures(ViewUtils.scale(85), Pango.WrapMode.Word);
			}

			// Long press for touch and right-click for mouse both open the same row popup menu.
			LongPressExtension.RowLongPress(dataGridListView.TreeView, dataGridListViewRowPopupMenu);

			dataGridListView.TreeView.ButtonRightPressedOnRowEvent += (a, b) => dataGridListViewRowPopupMenu();
			dataGridListView.TreeView.CursorChanged += OnDataGridCursorChanged;
			dataGridListView.TreeView.RowActivated += OnDataGridRowActivated;

			dataGridListView.WidthRequest = ViewUtils.scale(245);
			dataGridListView.HeightRequest = ViewUtils.scaleHeight(388);
			dataGridListView.HeadersVisible = false;
			dataGridListView.HeadersClickable = false;
			dataGridListView.SetSortableAndReordenable(false, false);
			dataGridListView.BrowsableChilds = true;
			var gridCell = IniFile.TerminalConfiguration.GridCellHeight;
			var gridText = IniFile.TerminalConfiguration.GridTextSize;
			// Row text margin is gridCell when scaleSizeHeight is 0, otherwise gridCell+10, then
			// scaled by height. For example, a GridCellHeight of 20 gives 20 or 30 before scaling.
			dataGridListView.SetTextMargin(ViewUtils.scaleHeight(ViewUtils.scaleSizeHeight == 0 ? gridCell : gridCell + 10));
			// Builds a Pango font description string such as "Bold 14" from the scaled text size.
			dataGridListView.SetTextFont("Bold " + ViewUtils.scaleHeight(gridText));

			dataGridListView.SetSelectedRowColor(new Gdk.Color(0, 0, 0));

			// When KeepTableArrowOrders is on, every column paints its row background. Lines whose
			// DocumentBodyBE has CreationDate equal to DateTime.MinValue are white; every other
			// row is light grey, including rows where no document is found. Only the first path
			// index is used, which is the top-level row.
			if (IniFile.TerminalConfiguration.TerminalMisc.KeepTableArrowOrders ) {
				foreach (var column in dataGridListView.Columns) {
					column.OnCellRendererFunc += (column_, cell, model, iter) => {
						TreePath path = model.GetPath(iter);
						if (path?.Indices != null) {
							DocumentBodyBE doc = dataGridListView.GetDocumentFromIndex(path.Indices[0]);
							if (doc != null && doc.CreationDate == DateTime.MinValue) {
								cell.CellBackgroundGdk = new Gdk.Color(255, 255, 255);
							}
							else {
								cell.CellBackgroundGdk = new Gdk.Color(224, 224, 224);
							}
						}
					};
				}
			}

			// Grid is 245x388 scaled units, directly under the headers at height 136.
			mainWindow.fixedController.Put(dataGridListView, ViewUtils.scale(0), ViewUtils.scaleHeight(136));

			// The final false disables aspect-ratio preservation, so the bar image is stretched to
			// exactly 245x50. The button images below keep their aspect ratio.
			Pixbuf pixbuf = new Pixbuf(Constant.PathImageSystem + "baritems.png", ViewUtils.scale(245), ViewUtils.scaleHeight(50), false);
			Image image = new Image {
				Pixbuf = pixbuf
			};
			fixedTableConfigLines.Put(image, 0, 0);

			// Each button is an image with a transparent event box of the same size put on top of
			// it at the same position. The event box catches the release that triggers the action.
			pixbuf = new Pixbuf(Constant.PathImageSystem + "add.png", ViewUtils.scale(81), ViewUtils.scaleHeight(50));
			image = new Image {
				Pixbuf = pixbuf
			};
			EventBox addEventBox = new EventBox {
				WidthRequest = ViewUtils.scale(81),
				HeightRequest = ViewUtils.scaleHeight(50),
				VisibleWindow = false,
			};
			addEventBox.ButtonReleaseEvent += new ButtonReleaseEventHandler(ActionGridAddQuantity);
			// && binds tighter than ||, so the hidden case reads (restaurant and card system) or
			// HideGridControls. Voucher control shifts add and remove 40 units right and gets no
			// confirm. The hidden case places none of the three. Otherwise add sits at 0, remove
			// at 81 and confirm at 162.
			if (SolroMex.XDProgram == RalnoRa.License.XDProg.VOUCHERCONTROL && !IniFile.TerminalConfiguration.TerminalMisc.HideGridControls) {
				fixedTableConfigLines.Put(image, ViewUtils.scale(40), 0);
				fixedTableConfigLines.Put(addEventBox, ViewUtils.scale(40), 0);
			}
			else if (SolroMex.XDProgram == RalnoRa.License.XDProg.XDRESTAURANT && IniFile.TerminalConfiguration.CardSystem || IniFile.TerminalConfiguration.TerminalMisc.HideGridControls) {
				System.Console.WriteLine("Hide all grid controls...");
			}
			else {
				fixedTableConfigLines.Put(image, 0, 0);
				fixedTableConfigLines.Put(addEventBox, 0, 0);
			}

			pixbuf = new Pixbuf(Constant.PathImageSystem + "remove.png", ViewUtils.scale(81), ViewUtils.scaleHeight(50));
			image = new Image {
				Pixbuf = pixbuf
			};
			EventBox removeEventBox = new EventBox {
				WidthRequest = ViewUtils.scale(81),
				HeightRequest = ViewUtils.scaleHeight(50),
				VisibleWindow = false,
			};
			removeEventBox.ButtonReleaseEvent += ActionGridRemoveQuantity;
			if (SolroMex.XDProgram == RalnoRa.License.XDProg.VOUCHERCONTROL && !IniFile.TerminalConfiguration.TerminalMisc.HideGridControls) {
				// In voucher control, remove goes at 81+40 = 121, one button width right of the
				// shifted add button.
				fixedTableConfigLines.Put(image, ViewUtils.scale(81) + ViewUtils.scale(40), 0);
				fixedTableConfigLines.Put(removeEventBox, ViewUtils.scale(81) + ViewUtils.scale(40), 0);
			}
			else if ((SolroMex.XDProgram == RalnoRa.License.XDProg.XDRESTAURANT) && (IniFile.TerminalConfiguration.CardSystem) || IniFile.TerminalConfiguration.TerminalMisc.HideGridControls) {
				System.Console.WriteLine("Hide all grid controls...");
			}
			else {
				fixedTableConfigLines.Put(image, ViewUtils.scale(81), 0);
				fixedTableConfigLines.Put(removeEventBox, ViewUtils.scale(81), 0);
			}

			pixbuf = new Pixbuf(Constant.PathImageSystem + "confirm.png", ViewUtils.scale(81), ViewUtils.scaleHeight(50));
			image = new Image {
				Pixbuf = pixbuf
			};
			EventBox confirmEventBox = new EventBox {
				WidthRequest = ViewUtils.scale(81),
				HeightRequest = ViewUtils.scaleHeight(50),
				VisibleWindow = false
			};
			confirmEventBox.ButtonReleaseEvent += ActionGridConfirm;
			// Confirm is placed only outside voucher control, and only when the grid controls are
			// not hidden.
			if (SolroMex.XDProgram == RalnoRa.License.XDProg.XDRESTAURANT && IniFile.TerminalConfiguration.CardSystem || IniFile.TerminalConfiguration.TerminalMisc.HideGridControls) {
				System.Console.WriteLine("Hide all grid controls");
			}
			else if (SolroMex.XDProgram != RalnoRa.License.XDProg.VOUCHERCONTROL && !IniFile.TerminalConfiguration.TerminalMisc.HideGridControls) {
				fixedTableConfigLines.Put(image, ViewUtils.scale(162), 0);
				fixedTableConfigLines.Put(confirmEventBox, ViewUtils.scale(162), 0);
			}

			// Children added after the window is shown would stay hidden, so ShowAll is needed
			// here. Before the window is shown, this step is skipped.
			if (mainWindow.Visible) {
				mainWindow.ShowAll();
			}
			ShowGridConfigurations(false);
		}

		/// <summary>
		/// Page number box of 33x37 units at (36,537), between the back arrow hit area (0 to 31)
		/// and the next arrow (74 to 105) from LoadArrowChangePage. An invisible event box sends
		/// presses to ActionChangePage, and the label is put over it.
		/// </summary>
		private void LoadControllerPageNumber()
		{
			Fixed fixedPageNumber = new Fixed {
				WidthRequest = ViewUtils.scale(33),
				HeightRequest = ViewUtils.scaleHeight(37)
			};
			EventBox pageEventBox = new EventBox {
				WidthRequest = ViewUtils.scale(33),
				HeightRequest = ViewUtils.scaleHeight(37),
				VisibleWindow = false
			};
			pageEventBox.ButtonPressEvent += ActionChangePage;
			fixedPageNumber.Put(pageEventBox, 0, 0);

			Color letraCinza = new Color(255, 255, 255);
			Pango.FontDescription fontPageNumber = Function.GetFont(10);
			labelPageNumber = new Label();
			labelPageNumber.ModifyFg(StateType.Normal, letraCinza);
			labelPageNumber.ModifyFont(fontPageNumber);
			// Shows the current pageNumber, which is 0 unless it was changed before this call.
			labelPageNumber.LabelProp = pageNumber.ToString();
			labelPageNumber.SetAlignment(0.5f, 0.5f);
			labelPageNumber.WidthRequest = ViewUtils.scale(33);
			labelPageNumber.HeightRequest = ViewUtils.scaleHeight(37);
			SkinUtilsUI.Font.SetLabelFont(labelPageNumber, false, SkinUtilsUI.Font.FontSize.Paragraph2);

			fixedPageNumber.Put(labelPageNumber, 0, 0);
			mainWindow.fixedController.Put(fixedPageNumber, ViewUtils.scale(36), ViewUtils.scaleHeight(537));
			if (mainWindow.Visible) {
				mainWindow.ShowAll();
			}
		}

		/// <summary>
		/// Creates the empty working-date line at height 88, across the full 245-unit width.
		/// SetDisplayTypeSerie is called only after labelWorkingDate exists, using the global board
		/// and employee numbers and a null third argument.
		/// </summary>
		private void LoadControllerUser()
		{
			labelWorkingDate = new Label();
			SkinUtilsUI.Font.SetLabelFontColor(labelWorkingDate);
			labelWorkingDate.ModifyFont(Function.GetFont(10));
			labelWorkingDate.SetSizeRequest(ViewUtils.scale(245), ViewUtils.scaleHeight(19));
			labelWorkingDate.SetAlignment(0, 0.5f);
			labelWorkingDate.Text = "";
			
			labelWorkingDate.Markup = labelWorkingDate.Text;

			SetDisplayTypeSerie(GlobalVars.GlobalBoardNumber, GlobalVars.GlobalEmployeeNumber, null);

			SkinUtilsUI.Font.SetLabelsFont(new[] { labelWorkingDate }, false, SkinUtilsUI.Font.FontSize.Paragraph1);

			mainWindow.fixedController.Put(labelWorkingDate, ViewUtils.scale(0),  ViewUtils.scaleHeight(88));
		}

		/// <summary>
		/// Total display is right-aligned in a 141x50 box at (104,530), stacked with an event box
		/// that opens ActionInformation. The font is size 25 for Brazil and 30 otherwise.
		/// </summary>
		private void LoadControllerTotal()
		{
			Pango.FontDescription fondoLetra;
			if (GlobalVars.GlobalIsBrazil) {
				fondoLetra = Function.GetFont(25);
			}
			else {
				fondoLetra = Function.GetFont(30);
			}

			labelTotalValue = new Label();
			SkinUtilsUI.Font.SetLabelFontColor(labelTotalValue);
			labelTotalValue.ModifyFont(fondoLetra);
			labelTotalValue.SetSizeRequest(ViewUtils.scale(141), ViewUtils.scaleHeight(50));
			labelTotalValue.SetAlignment(1, 0.5f);
			// Wraps the currency mask in a composite format item and applies it to
			// totalPriceValue. For example, a mask of "#,##0.00" gives "{0:#,##0.00}", and 0m
			// becomes "0.00".
			labelTotalValue.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, false) + "}", totalPriceValue);

			EventBox totalEvent = new EventBox {
				WidthRequest = ViewUtils.scale(141),
				HeightRequest = ViewUtils.scaleHeight(50),
				VisibleWindow = false
			};
			totalEvent.ButtonPressEvent += ActionInformation;
			mainWindow.fixedController.Put(totalEvent, ViewUtils.scale(104), ViewUtils.scaleHeight(530));
			mainWindow.fixedController.Put(labelTotalValue, ViewUtils.scale(104), ViewUtils.scaleHeight(530));
		}

		/// <summary>
		/// Builds the 245x125 information area placed at (0,586). Its layers are stacked at the
		/// same origin in this order: an ActionInformation event box, the series label at height
		/// 65, a clock label, a wrapping message label, and a 5x2 table of labels on top.
		/// </summary>
		public void LoadControllerInformation()
		{
			fixedInformation.WidthRequest = ViewUtils.scale(245);
			fixedInformation.HeightRequest = ViewUtils.scaleHeight(125);

			EventBox informationEvent = new EventBox {
				WidthRequest = ViewUtils.scale(245),
				HeightRequest = ViewUtils.scaleHeight(125),
				VisibleWindow = false
			};
			informationEvent.ButtonPressEvent += ActionInformation;
			fixedInformation.Put(informationEvent, 0, 0);

			//Fixed Serie
			Color letraBranca = new Color(255, 255, 255);
			Pango.FontDescription fontEntry = Pango.FontDescription.FromString("Sans " + ViewUtils.scale(10));
			labelSeries = new Label();
			labelSeries.ModifyFg(StateType.Normal, letraBranca);
			labelSeries.ModifyFont(fontEntry);
			labelSeries.SetSizeRequest(ViewUtils.scale(215), ViewUtils.scaleHeight(12));
			labelSeries.SetAlignment(1, 0.5f);
			labelSeries.Text = "";

			fixedInformation.Put(labelSeries, 0, ViewUtils.scaleHeight(65));

			//Table Message
			tableMessage = new Table(5, 2, false);
			Color sfc = SkinUtilsUI.LoadedSkin.SkinFontColor;
			tableMessage.SetSizeRequest(ViewUtils.scale(245), ViewUtils.scaleHeight(125));
			tableMessage.Visible = true;
			// Border comes from the skin's LabelOffset after scaling. Convert.ToUInt32 throws
			// OverflowException if that value is negative.
			tableMessage.BorderWidth = Convert.ToUInt32(ViewUtils.scale(SkinUtilsUI.LoadedSkin.LabelOffset));

			labelTime = new Label();
			Color color = SkinUtilsUI.LoadedSkin.SkinButton.LabelBackgroundColorMouseOut;
			labelTime.ModifyFg(StateType.Normal, color);
			labelTime.SetSizeRequest(ViewUtils.scale(245), ViewUtils.scaleHeight(125));
			labelTime.SetAlignment(0.5f, 0.5f);
			labelTime.ModifyFont(Pango.FontDescription.FromString("Cambria 40"));
			// The time is formatted once when the label is created, as 24-hour HH:mm.
			labelTime.Text = DateTime.Now.ToString("HH:mm");

			labelTime.Visible = true;
			// ShowAll runs at this point, before the message label and table exist. The widgets
			// created later set Visible themselves before they are added.
			GetInstance().fixedInformation.Put(labelTime, 0, 0);
			GetInstance().ShowAll();

			labelMessage = new Label();
			Gdk.Color lwc = new Gdk.Color(255, 255, 255);
			labelMessage.ModifyFg(StateType.Normal, lwc);
			labelMessage.SetSizeRequest(ViewUtils.scale(245), ViewUtils.scaleHeight(125));
			labelMessage.SetAlignment(0, 0);
			labelMessage.ModifyFont(Function.GetFont(12));
			labelMessage.Text = "";
			labelMessage.Wrap = true;

			labelMessage.Visible = true;
			GetInstance().fixedInformation.Put(labelMessage, 0, 0);

			// Labels A1 to A10 fill the table row by row. Odd-numbered labels are left-aligned in
			// column 0, and even-numbered ones are right-aligned in column 1. Attach takes left,
			// right, top and bottom cell edges, so A1 occupies column 0, row 0.
			labelA1 = new Label();
			labelA1.ModifyFg(StateType.Normal, sfc);
			labelA1.HeightRequest = ViewUtils.scaleHeight(25);
			labelA1.SetAlignment(0, 0.5f);
			labelA1.ModifyFont(Function.GetFont(12));
			labelA1.Text = "";
			labelA1.Visible = true;
			tableMessage.Attach(labelA1, 0, 1, 0, 1);

			labelA2 = new Label();
			labelA2.ModifyFg(StateType.Normal, sfc);
			labelA2.HeightRequest = ViewUtils.scaleHeight(25);
			labelA2.SetAlignment(1, 0.5f);
			labelA2.ModifyFont(Function.GetFont(12));
			labelA2.Text = "";
			labelA2.Visible = true;
			tableMessage.Attach(labelA2, 1, 2, 0, 1);

			labelA3 = new Label();
			labelA3.ModifyFg(StateType.Normal, sfc);
			labelA3.HeightRequest = ViewUtils.scaleHeight(25);
			labelA3.SetAlignment(0, 0.5f);
			labelA3.ModifyFont(Function.GetFont(12));
			labelA3.Text = "";
			labelA3.Visible = true;
			tableMessage.Attach(labelA3, 0, 1, 1, 2);

			labelA4 = new Label();
			labelA4.ModifyFg(StateType.Normal, sfc);
			labelA4.HeightRequest = ViewUtils.scaleHeight(25);
			labelA4.SetAlignment(1, 0.5f);
			labelA4.ModifyFont(Function.GetFont(12));
			labelA4.Text = "";
			labelA4.Visible = true;
			tableMessage.Attach(labelA4, 1, 2, 1, 2);

			labelA5 = new Label();
			labelA5.ModifyFg(StateType.Normal, sfc);
			labelA5.HeightRequest = ViewUtils.scaleHeight(25);
			labelA5.SetAlignment(0, 0.5f);
			labelA5.ModifyFont(Function.GetFont(12));
			labelA5.Text = "";
			tableMessage.Attach(labelA5, 0, 1, 2, 3);

			labelA6 = new Label();
			labelA6.ModifyFg(StateType.Normal, sfc);
			labelA6.HeightRequest = ViewUtils.scaleHeight(25);
			labelA6.SetAlignment(1, 0.5f);
			labelA6.ModifyFont(Function.GetFont(12));
			labelA6.Text = "";
			tableMessage.Attach(labelA6, 1, 2, 2, 3);

			labelA7 = new Label();
			labelA7.ModifyFg(StateType.Normal, sfc);
			labelA7.HeightRequest = ViewUtils.scaleHeight(25);
			labelA7.SetAlignment(0, 0.5f);
			labelA7.ModifyFont(Function.GetFont(12));
			labelA7.Text = "";
			tableMessage.Attach(labelA7, 0, 1, 3, 4);

			labelA8 = new Label();
			labelA8.ModifyFg(StateType.Normal, sfc);
			labelA8.HeightRequest = ViewUtils.scaleHeight(25);
			labelA8.SetAlignment(1, 0.5f);
			labelA8.ModifyFont(Function.GetFont(12));
			labelA8.Text = "";
			tableMessage.Attach(labelA8, 1, 2, 3, 4);

			labelA9 = new Label();
			labelA9.ModifyFg(StateType.Normal, sfc);
			labelA9.HeightRequest = ViewUtils.scaleHeight(25);
			labelA9.SetAlignment(0, 0.5f);
			labelA9.ModifyFont(Function.GetFont(12));
			labelA9.Text = "";
			tableMessage.Attach(labelA9, 0, 1, 4, 5);

			labelA10 = new Label();
			labelA10.ModifyFg(StateType.Normal, sfc);
			labelA10.HeightRequest = ViewUtils.scaleHeight(25);
			labelA10.SetAlignment(1, 0.5f);
			labelA10.ModifyFont(Function.GetFont(12));
			labelA10.Text = "";
			tableMessage.Attach(labelA10, 1, 2, 4, 5);

			// The skin's H3 size is applied after the per-label size-12 fonts.
			SkinUtilsUI.Font.SetLabelsFont(new[] { labelA1, labelA2, labelA3, labelA4, labelA5, labelA6, labelA7, labelA8, labelA9, labelA10 }, false, SkinUtilsUI.Font.FontSize.H3);

			// The table is added last, so it lies above the clock and message labels in the same
			// area.
			GetInstance().fixedInformation.Put(tableMessage, 0, 0);
			mainWindow.fixedController.Put(fixedInformation, ViewUtils.scale(0), ViewUtils.scaleHeight(586));
			if (mainWindow.Visible) {
				mainWindow.ShowAll();
			}
		}

		/// <summary>
		/// Two invisible 31x50 hit areas at height 530 for previous-page (x 0) and next-page (x
		/// 74). No image is created for them here.
		/// </summary>
		private void LoadArrowChangePage()
		{
			EventBox backArrowEventBox = new EventBox {
				WidthRequest = ViewUtils.scale(31),
				HeightRequest = ViewUtils.scaleHeight(50),
				VisibleWindow = false
			};
			backArrowEventBox.ButtonPressEvent += ActionPreviousPage;
			mainWindow.fixedController.Put(backArrowEventBox, ViewUtils.scale(0), ViewUtils.scaleHeight(530));

			EventBox nextArrowEventBox = new EventBox {
				WidthRequest = ViewUtils.scale(31),
				HeightRequest = ViewUtils.scaleHeight(50),
				VisibleWindow = false
			};
			nextArrowEventBox.ButtonPressEvent += ActionNextPage;
			mainWindow.fixedController.Put(nextArrowEventBox, ViewUtils.scale(74), ViewUtils.scaleHeight(530));
			if (mainWindow.Visible) {
				mainWindow.ShowAll();
			}
		}
	}
}
