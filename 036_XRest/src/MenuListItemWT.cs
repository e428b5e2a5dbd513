/*
 * Builds a fixed-size menu row from a MenuCompositionBE: a description label on top, a line with
 * quantity and price below it, and a one-pixel separator image at the bottom. The two-argument
 * constructor does all the work. It picks one of two layouts: a sub-item layout, which places the
 * column beside a 40-wide spacer inside a horizontal box, or a main-item layout, which adds the
 * column directly and pads its labels. Widths go through ViewUtils.scale and heights through
 * scaleHeight.
 */
using System.ComponentModel;
using Gdk;
using Gtk;
using RalnoRa.Entities;
using RalnoRa.GC;
using RalnoRa.Utils;

namespace XRest
{
	[System.ComponentModel.ToolboxItem(true)]
	public class MenuListItemWT : Gtk.EventBox
	{
		protected Gtk.VBox mainVBox;
		protected Gtk.HBox mainHBox;

		protected Gtk.HBox secondBox;

		protected Gtk.Label lbDesc;
		protected Gtk.Label lbQty;
		protected Gtk.Label lbPrice;

		protected Gtk.Fixed subSpacer;

		/// <summary>
		/// The entity shown by the row. The labels read it only once, in the constructor, so
		/// assigning Item later does not change their text.
		/// </summary>
		MenuCompositionBE item;

		/// <summary>
		/// These setters only replace the field. The label already packed in the layout stays where
		/// it is.
		/// </summary>
		public Gtk.Label Price
		{
			get { return lbPrice;  }
			set { lbPrice = value; }
		}

		public Gtk.Label Description
		{
			get { return lbDesc; }
			set { lbDesc = value; }
		}

		public Gtk.Label Quantity
		{
			get { return lbQty; }
			set { lbQty = value; }
		}

		public MenuCompositionBE Item
		{
			get { return item; }
			set { item = value; }
		}

		/// <summary>
		/// Creates no labels or boxes, so Price, Description and Quantity return null until they
		/// are assigned.
		/// </summary>
		public MenuListItemWT() : base()
		{ }

		private bool _isSubItem;

		public MenuListItemWT(bool mSubItem, MenuCompositionBE mItem)
		{
			item = mItem;

			this.WidthRequest = RalnoRa.Utils.ViewUtils.scale(240);
			this.HeightRequest = ViewUtils.scaleHeight(60);

			lbDesc = new Gtk.Label();
			lbQty = new Gtk.Label();
			lbPrice = new Gtk.Label();

			mainVBox = new Gtk.VBox();

			secondBox = new Gtk.HBox();
			secondBox.WidthRequest = ViewUtils.scale(200);
			secondBox.HeightRequest = ViewUtils.scaleHeight(29);

			if (mSubItem) // Monta o item como um de lista
			{
				mainHBox = new Gtk.HBox();
				subSpacer = new Gtk.Fixed();

				mainHBox.WidthRequest = ViewUtils.scale(240);
				mainHBox.HeightRequest = ViewUtils.scaleHeight(60);

				mainVBox.WidthRequest = ViewUtils.scale(200);
				mainVBox.HeightRequest = ViewUtils.scaleHeight(60);

				lbDesc.WidthRequest = ViewUtils.scale(200);
				lbDesc.HeightRequest = ViewUtils.scaleHeight(30);
				lbDesc.LabelProp = item.ItemDescription;
				lbDesc.Xalign = 0;
				mainVBox.PackStart(lbDesc, true, false, 0);

				// Quantity (50) and price (150) together fill the 200-wide second line. Price is
				// right-aligned so its digits end at the edge.
				lbQty.WidthRequest = ViewUtils.scale(50);
				lbQty.HeightRequest = ViewUtils.scaleHeight(29);
				lbQty.LabelProp = item != null ? item.MenuQuantity.ToString() : "1";
				lbQty.Xalign = 0;
				secondBox.PackStart(lbQty, true, false, 0);

				lbPrice.WidthRequest = ViewUtils.scale(150);
				lbPrice.HeightRequest = ViewUtils.scaleHeight(29);
				// The price is converted from the base currency by the global current currency and
				// formatted with two decimals. For example, 12.5 shows as 12.50, with the current
				// culture's decimal separator.
				lbPrice.LabelProp = GlobalVars.GlobalActualCurrency.FromBaseCurrencyToTarget(item.ItemPrice).ToString("0.00");
				lbPrice.Xalign = 1;
				secondBox.PackStart(lbPrice, true, false, 0);

				secondBox.WidthRequest = ViewUtils.scale(200);
				secondBox.HeightRequest = ViewUtils.scaleHeight(29);
			   
				mainVBox.PackStart(secondBox, true, false, 0);

				Gtk.Image sp = new Gtk.Image();
				sp.WidthRequest = ViewUtils.scale(300);
				sp.HeightRequest = 1;
				// The separator image is loaded from spacer.png and stretched to 300 by 1. The
				// Pixbuf constructor throws if the file cannot be read.
				sp.Pixbuf= new Gdk.Pixbuf(Constant.PathImageControls + "spacer.png", ViewUtils.scale(300), 1, false);

				mainVBox.PackStart(sp, true, false, 0);

				// The 40-wide spacer plus the 200-wide column make up the 240-wide row.
				subSpacer.WidthRequest = ViewUtils.scale(40);
				subSpacer.HeightRequest = ViewUtils.scaleHeight(60);
				subSpacer.Visible = false;
				mainHBox.PackStart(subSpacer,true, true, 0);

				mainHBox.PackStart(mainVBox, true, false, 0);

				this.Add(mainHBox);
			}
			else // Monta como se fosse um item principal
			{
				// The main item uses the full 240 width and adds a horizontal pad of 5 to the
				// left-aligned labels.
				mainVBox.WidthRequest = ViewUtils.scale(240);
				mainVBox.HeightRequest = ViewUtils.scaleHeight(60);

				lbDesc.WidthRequest = ViewUtils.scale(240);
				lbDesc.HeightRequest = ViewUtils.scaleHeight(30);
				lbDesc.LabelProp = item.ItemDescription;
				lbDesc.Xalign = 0;
				lbDesc.Xpad = ViewUtils.scale(5);
				mainVBox.PackStart(lbDesc, true, false, 0);

				lbQty.WidthRequest = ViewUtils.scale(60);
				lbQty.HeightRequest = ViewUtils.scaleHeight(29);
				lbQty.LabelProp = item != null ? item.MenuQuantity.ToString() : "1";
				lbQty.Xalign = 0;
				lbQty.Xpad = ViewUtils.scale(5);
				// Unlike the sub-item layout, quantity fills its space here. Its 60 plus 180 for
				// price fill the 240-wide line.
				secondBox.PackStart(lbQty, true, true, 0);

				lbPrice.WidthRequest = ViewUtils.scale(180);
				lbPrice.HeightRequest = ViewUtils.scaleHeight(29);
				lbPrice.LabelProp = GlobalVars.GlobalActualCurrency.FromBaseCurrencyToTarget(item.ItemPrice).ToString("0.00");
				lbPrice.Xalign = 1;
				secondBox.PackStart(lbPrice, true, false, 0);

				secondBox.WidthRequest = ViewUtils.scale(240);
				secondBox.HeightRequest = ViewUtils.scaleHeight(29);

				mainVBox.PackStart(secondBox, true, false, 0);

				Gtk.Image sp = new Gtk.Image();
				sp.WidthRequest = ViewUtils.scale(300);
				sp.HeightRequest = 1;
				sp.Pixbuf = new Gdk.Pixbuf(Constant.PathImageControls + "spacer.png", ViewUtils.scale(300), 1, false);
				
				mainVBox.PackStart(sp, true, false, 0);

				this.Add(mainVBox);
			}
			
			// Cor de fundo do item
			this.ModifyBg(StateType.Normal, new Gdk.Color(255, 255, 255));

			// Gtk widgets start hidden. ShowAll recursively shows every child packed above.
			this.ShowAll();
		}
	}
}
