/*
 * Builds a centered pager with one numbered button per page, getting the page count by rounding
 * quantity divided by rows upward. Each page number maps to a first-row offset and a row count in
 * a dictionary. Clicking a button parses its label, looks that page up, and raises OnButtonClick
 * with those values. With more than five pages, arrow buttons scroll the strip by 60 units.
 * Refresh destroys the layout and rebuilds it from new totals.
 */
using System;
using System.Collections.Generic;
using Gtk;
using Pango;
using RalnoRa.Utils;

namespace XRest
{
	[System.ComponentModel.ToolboxItem(true)]
	public class PaginatorWT : BinContainer
	{
		Gtk.HBox HBoxButtons;
		public delegate void ButtonClickEvent(int first, int rows);
		public event ButtonClickEvent OnButtonClick;

		Dictionary<int, Struct> Dictionary;
		Gtk.HBox hboxAll;

		bool _isVisible;
		public bool IsVisible { get { return _isVisible; } }


		#region Estrutura local
		/// <summary>
		/// Row offset and row count for one page, stored by page number.
		/// </summary>
		private struct  Struct
		{
			public int First { get; set; }
			public int Rows { get; set; }

		}
		#endregion

		public PaginatorWT(int rows, int quantity)
		{

			CreatePaginator(rows, quantity);

			ShowAll();
		}

		void CreatePaginator(int rows, int quantity)
		{
			hboxAll = new Gtk.HBox();
			HBoxButtons = new Gtk.HBox();

			// Ceiling division, so a partial last page still gets a button: rows 10 and quantity
			// 25 give (25 + 9) / 10 = 3 pages.
			int totalPaginas = (quantity + rows - 1) / rows;

			Pango.FontDescription font = Pango.FontDescription.FromString("Sans " + ViewUtils.scale(14));

			// Expanding empty Fixed spacers at both ends keep the page buttons centered.
			HBoxButtons.PackStart(new Fixed(), true, true, 0);
			for (int w = 1; w <= totalPaginas; w++)
			{
				Button button = new Button(w.ToString());
				button.ModifyFont(font);
				button.SetSizeRequest(ViewUtils.scale(50), ViewUtils.scaleHeight(50));
				button.Clicked += new System.EventHandler(this.OnButtonClicked);
				HBoxButtons.PackStart(button, false, false, (uint)ViewUtils.scale(5));

			}
			HBoxButtons.PackEnd(new Fixed(), true, true, 0);

			Gtk.ScrolledWindow sw = new Gtk.ScrolledWindow();
			Gtk.Viewport sw2 = new Gtk.Viewport();
			sw2.Add(HBoxButtons);
			sw2.ShadowType = ShadowType.None;
			sw.Add(sw2);
			sw.SetSizeRequest(ViewUtils.scale(300), ViewUtils.scaleHeight(50));
			sw.SetPolicy(Gtk.PolicyType.Never, Gtk.PolicyType.Never);
			sw.ShadowType = ShadowType.None;




			Gdk.Pixbuf pixbuf;

			pixbuf = new Gdk.Pixbuf(Constant.PathImageControls + "arrow_right.png", ViewUtils.scale(40), ViewUtils.scaleHeight(40));
			var arrow_right = new Button(new Image { Pixbuf = pixbuf });
			arrow_right.SetSizeRequest(ViewUtils.scale(50), ViewUtils.scaleHeight(50));

			arrow_right.Pressed += (sender, e) => {
				// Scrolling right stops once the next step would pass Upper minus 300.
				if (sw.Hadjustment.Value + 60 <= sw.Hadjustment.Upper - 300)
					sw.Hadjustment.Value = sw.Hadjustment.Value + 60;
				ShowAll();
			};

			pixbuf = new Gdk.Pixbuf(Constant.PathImageControls + "arrow_left.png", ViewUtils.scale(40), ViewUtils.scaleHeight(40));
			var arrow_left = new Button(new Image { Pixbuf = pixbuf });
			arrow_left.SetSizeRequest(ViewUtils.scale(50), ViewUtils.scaleHeight(50));

			arrow_left.Pressed += (sender, e) => {
				sw.Hadjustment.Value = sw.Hadjustment.Value - 60;
				ShowAll();
			};

			hboxAll.PackStart(new Fixed(), true, true, 0);
			if (totalPaginas > 5)
				hboxAll.PackStart(arrow_left, false, false, (uint)ViewUtils.scale(5));
			hboxAll.PackStart(sw, false, false, (uint)ViewUtils.scale(5));
			if (totalPaginas > 5)
				hboxAll.PackStart(arrow_right, false, false, (uint)ViewUtils.scale(5));
			hboxAll.PackStart(new Fixed(), true, true, 0);

			int first = 0;
			int quantityRows = first + rows - 1;
			Dictionary = new Dictionary<int, Struct>();
			// With rows 10, pages 1, 2 and 3 start at rows 0, 10 and 20, and every entry's Rows is
			// 10, including the last page.
			for (int w = 1; w <= totalPaginas; w++)
			{
				Struct paginatorRows = new Struct();
				paginatorRows.First = first;
				paginatorRows.Rows = rows;
				Dictionary.Add(w, paginatorRows);
				first = quantityRows + 1; // inicio de linha
				quantityRows = first + rows - 1;
			}
			// With one page or none, nothing is added and IsVisible stays false.
			if (totalPaginas > 1)
			{
				this.Add(hboxAll);
				_isVisible = true;
			}


		}
		protected void OnButtonClicked(object sender, System.EventArgs e)
		{
			// The label is the page number, which is also the dictionary key.
			int key = Convert.ToInt32(((Button)sender).Label);
			OnButtonClick.Invoke(Dictionary[key].First, Dictionary[key].Rows);
		}

		public void Refresh(int rows, int quantity)
		{
			// Only the old layout is destroyed; CreatePaginator then replaces the buttons, the
			// dictionary and hboxAll.
			hboxAll.Destroy();
			hboxAll.Dispose();
			CreatePaginator(rows, quantity);
			ShowAll();
		}

	}
}
