/*
 * Builds the touch-button grids for two panels of the delivery dialog: the pizza build step and
 * the observations (complements) of an item. FillTableProductsPizzaGroups finds a config item type
 * from bracket markers in its type string and filters the pizza config items of the current
 * PizzaConfig. It lays them out six per row below a header row of back, title and finish buttons.
 * FillTableObservations loads active complements through ItemComplementProvider and places them in
 * one row. Each button's Name encodes what InsertProduct receives on release, and the back and
 * finish buttons reset or finish the pizza state held in the dialog's fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using RalnoRa.Entities;
using static RalnoRa.Utils.Localization;
using RalnoRa.Data;
using RalnoRa.PosDevices;
using RalnoRa.Utils;
using Gdk;

namespace XRest
{
	public partial class DeliveryUI : Gtk.Dialog, IIcBoxListener
	{
		/// <summary>
		/// Rebuilds tableT2Products with the pizza config items of one type, so each call replaces
		/// the previous contents of the grid.
		/// </summary>
		private void FillTableProductsPizzaGroups(string type, string filter = "", bool showPrice = false)
		{
			// i is the column and j the grid row; items start at row 1 because row 0 holds the
			// back, title and finish buttons.
			uint i = 0;
			uint j = 1;
			int count = 0;
			DeliveryItemBE newDeliveryItemBE;
			List<DeliveryItemBE> _deliveryItems = new List<DeliveryItemBE>();

			if (_deliveryConfiguration.IsShowPrice) {
				showPrice = true;
			}

			// Every existing child is removed and destroyed before new buttons are attached, so
			// repeated calls do not stack widgets.
			foreach (Widget w in tableT2Products.Children)
			{
				tableT2Products.Remove(w);
				w.Dispose();
				w.Destroy();
			}

			string typeTitle = "";

			int typeInt = 0;

			List<PizzaConfigItemBE> listPizzaConfigItem;

			// "[PS" is matched without its closing bracket and is tested first, so a type holding
			// both "[PS" and "[PB]" becomes type 1; any type without the three markers becomes
			// type 4.
			if (type.Contains("[PS"))
			{
				typeTitle = Language.Translate(20129);
				typeInt = 1;
			}
			else if (type.Contains("[PB]"))
			{
				typeTitle = Language.Translate(14030);
				typeInt = 2;
			}
			else if (type.Contains("[PE]"))
			{
				typeTitle = Language.Translate(124);
				typeInt = 3;
			}
            else
            {
				typeTitle = Language.Translate(40657);
				typeInt = 4;
			}

			listPizzaConfigItem = null;
			// The filter is case-insensitive because both sides are upper-cased, and it matches
			// either Description or ItemDescription, with null treated as empty.
			if (!String.IsNullOrEmpty(filter))
			{
				listPizzaConfigItem = ListPizzaConfigItem.FindAll(
				l => (l.Type == typeInt && l.PizzaConfigId == this.PizzaConfig.Id)
					&& ((l.Description ?? "").ToUpper().Contains(filter.ToUpper()) || (l.ItemDescription ?? "").ToUpper().Contains(filter.ToUpper())));
			}
			else
			{
				listPizzaConfigItem = ListPizzaConfigItem.FindAll(l => l.Type == typeInt && l.PizzaConfigId == this.PizzaConfig.Id);
			}

			foreach (PizzaConfigItemBE l in listPizzaConfigItem)
			{
				newDeliveryItemBE = new DeliveryItemBE();

				// Types 1 to 3 become "[PP]" products with a key and a price formatted to two
				// decimals, for example 12.5 becomes "12.50"; type 4 becomes a "[PC]" entry that
				// carries only its description.
				if (typeInt < 4)
				{
                    newDeliveryItemBE.ItemKeyId = l.ItemKeyId;
                    newDeliveryItemBE.Description = l.ItemDescription;
                    newDeliveryItemBE.Price = l.Price.ToString("0.00");
                    newDeliveryItemBE.Type = "[PP]";
                }
                else
                {
					newDeliveryItemBE.ItemKeyId = "";
					newDeliveryItemBE.Description = l.Description;
					newDeliveryItemBE.Price = "";
					newDeliveryItemBE.Type = "[PC]";
				}

				_deliveryItems.Add(newDeliveryItemBE);
			}

			count = _deliveryItems.Count;
			labelT2TitleProducts.Text = Language.Translate(20074);

			for (int c = 0; c < count; c++)
			{
				var ev = new Gtk.EventBox();

				Gtk.Label l = new Gtk.Label();
				l.UseMarkup = true;
				l.WidthRequest = ViewUtils.scale(80);
				l.ModifyFg(Gtk.StateType.Normal, new Gdk.Color(255, 255, 255));

				// With showPrice the price is shown in brackets on a second line; the
				// configuration flag can force it on but never off.
				if (!showPrice)
				{
					l.LabelProp = "<span font_desc=\"9\"><b>" + GLib.Markup.EscapeText(_deliveryItems[c].Description ?? "") + "</b></span>";
				}
				else
				{
					l.LabelProp = "<span font_desc=\"9\"><b>" + GLib.Markup.EscapeText(_deliveryItems[c].Description ?? "") + "\n[" + _deliveryItems[c].Price + "] </b></span>";
				}
				Function.StringWraper(l, new System.Drawing.Font("Arial", ViewUtils.scaleHeight(9), System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point));
				l.Justify = Gtk.Justification.Center;

				ev.Add(l);

				// The Name drives the release handler: type 4 gives "[PC]" plus the description,
				// the others give "[PP]", the key, "|" and the price, for example "[PP]123|12.50".
				if (typeInt == 4)
				{
					ev.Name = _deliveryItems[c].Type + _deliveryItems[c].Description;
				}
				else
				{
					ev.Name = _deliveryItems[c].Type + _deliveryItems[c].ItemKeyId + "|" + _deliveryItems[c].Price;
				}

				ev.ButtonPressEvent += new Gtk.ButtonPressEventHandler((a, b) => {
					ev.ModifyBg(StateType.Normal, SkinUtilsUI.LoadedSkin.SkinButton.ImageBackgroundColorMouseOver);
				});

				ev.ButtonReleaseEvent += new Gtk.ButtonReleaseEventHandler((a, b) => {
					ev.ModifyBg(StateType.Normal, new Gdk.Color(88, 112, 88));
				});

				// A Name holding "|" is split so that InsertProduct gets "[PP]123" and the price
				// "12.50" separately; any other Name is passed whole.
				ev.ButtonReleaseEvent += new Gtk.ButtonReleaseEventHandler((o, args) => {
					if (((EventBox)o).Name.Contains("|")) {
						string[] t = ((EventBox)o).Name.Split('|');
						InsertProduct(t[0], 0, t[1]);
					} else {
						InsertProduct(ev.Name, 0);
					}
				});

				ev.SetSizeRequest(ViewUtils.scale(90), ViewUtils.scaleHeight(75));
				ev.ModifyBg(StateType.Normal, new Gdk.Color(88, 112, 88));

				tableT2Products.Attach(ev, i, i + 1, j, j + 1);

				// After six columns the next item wraps to the next row, so the seventh item lands
				// at column 0, row 2.
				i++;
				if (i == 6)
				{
					i = 0;
					j++;
				}
            }

			var buttonUp = new Gtk.EventBox();
			Gtk.Label labelButtonUp = new Gtk.Label();

			labelButtonUp.UseMarkup = true;
			labelButtonUp.ModifyFg(Gtk.StateType.Normal, new Gdk.Color(255, 255, 255));
			labelButtonUp.LabelProp = "<span font_desc=\"9\"><b>" + Language.Translate(20305) + "</b></span>";

			buttonUp.Add(labelButtonUp);
			buttonUp.Name = "Botao";
			buttonUp.ButtonPressEvent += new Gtk.ButtonPressEventHandler((a, b) => {
				buttonUp.ModifyBg(StateType.Normal, SkinUtilsUI.LoadedSkin.SkinButton.ImageBackgroundColorMouseOver);
			});
			buttonUp.ButtonReleaseEvent += new Gtk.ButtonReleaseEventHandler((a, b) => {
				buttonUp.ModifyBg(StateType.Normal, new Gdk.Color(206, 98, 0));
			});
			buttonUp.SetSizeRequest(ViewUtils.scale(90), ViewUtils.scaleHeight(75));
			buttonUp.ModifyBg(StateType.Normal, new Gdk.Color(206, 98, 0));
			// Header layout: back at column 0, the title spanning columns 1 to 5, finish at column
			// 5.
			tableT2Products.Attach(buttonUp, 0, 1, 0, 1);

			buttonUp.ButtonReleaseEvent += new Gtk.ButtonReleaseEventHandler((o, args) =>
			{
				BtnVoltarFamiliaPizzas();
			});

			var buttonInformation = new Gtk.EventBox();
			Gtk.Label labelButtonInfo = new Gtk.Label();

			labelButtonInfo.UseMarkup = true;
			labelButtonInfo.ModifyFg(Gtk.StateType.Normal, new Gdk.Color(0, 0, 0));
			labelButtonInfo.LabelProp = "<span font_desc=\"11\"><b>" + typeTitle + "</b></span>";

			buttonInformation.Add(labelButtonInfo);
			buttonInformation.Name = "Botao";
			buttonInformation.ButtonPressEvent += new Gtk.ButtonPressEventHandler((a, b) => {
				buttonInformation.ModifyBg(StateType.Normal, SkinUtilsUI.LoadedSkin.SkinButton.ImageBackgroundColorMouseOver);
			});
			buttonInformation.ButtonReleaseEvent += new Gtk.ButtonReleaseEventHandler((a, b) => {
				buttonInformation.ModifyBg(StateType.Normal, new Gdk.Color(255, 255, 255));
			});
			buttonInformation.SetSizeRequest(ViewUtils.scale(90), ViewUtils.scaleHeight(75));
			buttonInformation.ModifyBg(StateType.Normal, new Gdk.Color(255, 255, 255));
			tableT2Products.Attach(buttonInformation, 1, 5, 0, 1);

			var buttonFinish = new Gtk.EventBox();
			Gtk.Label labelButtonFin = new Gtk.Label();

			labelButtonFin.UseMarkup = true;
			labelButtonFin.ModifyFg(Gtk.StateType.Normal, new Gdk.Color(255, 255, 255));
			labelButtonFin.LabelProp = "<span font_desc=\"9\"><b>" + Language.Translate(42539) + "</b></span>";

			buttonFinish.Add(labelButtonFin);
			buttonFinish.Name = "Botao";
			buttonFinish.ButtonPressEvent += new Gtk.ButtonPressEventHandler((a, b) => {
				buttonFinish.ModifyBg(StateType.Normal, SkinUtilsUI.LoadedSkin.SkinButton.ImageBackgroundColorMouseOver);
			});
			buttonFinish.ButtonReleaseEvent += new Gtk.ButtonReleaseEventHandler((a, b) => {
				buttonFinish.ModifyBg(StateType.Normal, new Gdk.Color(62, 145, 0));
			});
			buttonFinish.SetSizeRequest(ViewUtils.scale(90), ViewUtils.scaleHeight(75));
			buttonFinish.ModifyBg(StateType.Normal, new Gdk.Color(62, 145, 0));

			buttonFinish.ButtonReleaseEvent += new Gtk.ButtonReleaseEventHandler((o, args) =>
			{
				BtnConcluirPizza();
			});

			tableT2Products.Attach(buttonFinish, 5, 6, 0, 1);

			if (j == 0)
			{
				j = 1;
			}

			// Height grows by a scaled 120 per item row, and NRows is j plus two; for example
			// seven items leave j at 2, which gives four rows.
			tableT2Products.HeightRequest = ViewUtils.scaleHeight(120 * Convert.ToInt32(j));
			tableT2Products.NRows = j + 2;
			tableT2Products.ShowAll();
			return;
		}

		/// <summary>
		/// Resets flavour count, type and flavour and clears the product search before showing the
		/// pizza buttons of pizzaKeyId again.
		/// </summary>
		void BtnVoltarFamiliaPizzas()
		{
			pizzaCountFlavors = 1;
			pizzaType = "";
			pizzaFlavor = "";
			entryT2ProductName.Text = "";
			FillTableProductsPizzaButtons(pizzaKeyId);
		}

		/// <summary>
		/// The pizza is calculated before the product panel is cleared, so the calculation still
		/// sees the current selection.
		/// </summary>
		void BtnConcluirPizza()
		{
			CalculatePizza();

			btnT3ClearProductsClicked(null);
		}
		/// <summary>
		/// Rebuilds tableT2Observations with the active complements of itemBE, optionally filtered
		/// by description.
		/// </summary>
		private void FillTableObservations(ItemBE itemBE, string filter)
		{

			uint i = 0;
			int count = 0;


			ItemComplementProvider iProvider = new ItemComplementProvider(_currentDb);

			// The shared OnButtonProductRelase handler is detached before each EventBox is
			// destroyed.
			foreach (Widget w in tableT2Observations.Children)
			{
				if (w is EventBox)
				{
					(w as EventBox).ButtonReleaseEvent -= OnButtonProductRelase;
				}
				tableT2Observations.Remove(w);
				w.Dispose();
				w.Destroy();
			}

			// A null item leaves the panel empty, since the old buttons are already gone.
			if (itemBE == null)
			{
				return;
			}

			List<ItemBE> _itemBEs = iProvider.GetAllActiveComplements(itemBE, false, ComplementType.TabItem, true);

			// A null result from the provider is replaced by an empty list so the additions and
			// the filter below can run.
			if (_itemBEs == null)
				_itemBEs = new List<ItemBE>();

			// Pizza-type complements are appended only when both menuComboKeyId and pizzaKeyId are
			// "0"; inside a combo or pizza flow they are left out.
			List<ItemBE> comboPizzaAdd = iProvider.GetAllActiveComplements(itemBE, false, ComplementType.TabPizza, false);
			bool showPizzaButton = menuComboKeyId != "0" || pizzaKeyId != "0";
			if (comboPizzaAdd?.Count > 0 && !showPizzaButton)
				_itemBEs.AddRange(comboPizzaAdd);
			
			if (!String.IsNullOrEmpty(filter))
			{
				// Here the filter is case-insensitive through the comparison option and checks
				// only Description.
				_itemBEs = _itemBEs.FindAll(l => (l.Description ?? "").Contains(filter, StringComparison.InvariantCultureIgnoreCase));
			}

			// Sorting compares Descriptions with String.Compare, which orders a null description
			// first.
			_itemBEs.Sort((X, Y) => String.Compare(X.Description, Y.Description));
			count = _itemBEs.Count;
			for (int c = 0; c < count; c++)
			{
				var ev = new Gtk.EventBox();

				Gtk.Label l = new Gtk.Label();
				l.UseMarkup = true;
				l.WidthRequest = ViewUtils.scale(80);
				l.ModifyFg(Gtk.StateType.Normal, new Gdk.Color(255, 255, 255));
				l.LabelProp = "<span font_desc=\"9\"><b>" + GLib.Markup.EscapeText(_itemBEs[c].Description ?? "") + "</b></span>";
				Function.StringWraper(l, new System.Drawing.Font("Arial", ViewUtils.scaleHeight(9), System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point));
				l.Justify = Gtk.Justification.Center;

				ev.Add(l);

				// Pizza complements are named "[P]" plus KeyId and all others "[C]" plus KeyId,
				// which lets InsertProduct tell them apart.
				if (_itemBEs[c].ComplementTypeHolder == RalnoRa.Utils.ComplementType.TabPizza)
				{
					ev.Name = "[P]" + _itemBEs[c].KeyId;
				}
				else
				{
					ev.Name = "[C]" + _itemBEs[c].KeyId;
				}

				ev.ButtonPressEvent += new Gtk.ButtonPressEventHandler((a, b) => {
					ev.ModifyBg(StateType.Normal, SkinUtilsUI.LoadedSkin.SkinButton.ImageBackgroundColorMouseOver);
				});

				ev.ButtonReleaseEvent += new Gtk.ButtonReleaseEventHandler((a, b) => {
					ev.ModifyBg(StateType.Normal, new Gdk.Color(60, 179, 113));
				});

				ev.ButtonReleaseEvent += OnButtonProductRelase;
				ev.SetSizeRequest(ViewUtils.scale(90), ViewUtils.scaleHeight(75));
				ev.ModifyBg(StateType.Normal, new Gdk.Color(60, 179, 113));

				// Every complement goes into row 0 at the next column; this panel never wraps to a
				// second row.
				tableT2Observations.Attach(ev, i, i + 1, 0, 1);

				i++;
			}
			tableT2Observations.ShowAll();
		}

		/// <summary>
		/// Passes the clicked widget's Name and the mouse button number to InsertProduct, for both
		/// ButtonXD and EventBox senders; any other sender is ignored.
		/// </summary>
		private void OnButtonProductRelase(object o, ButtonReleaseEventArgs args){

			if (o is ButtonXD)
			{
				InsertProduct(((ButtonXD)o).Name , args.Event.Button);
			}
			else if (o is EventBox)
			{
				InsertProduct(((EventBox)o).Name, args.Event.Button);
			}
		}
	}
}
