/*
 * Shows a modal grid of pizza configuration items as buttons so the user can pick one item,
 * several items, or type a free-text comment, and hands the result back to the caller. The
 * constructor stores the list and mode, MyBuild lays out a filter bar above a scrolled table, and
 * DrawWidgets fills that table from the current filter text. Typing restarts a one-second timer
 * whose callback redraws the grid. A button click either toggles the item in ListItemsReturn or
 * sets ItemReturn and closes the dialog. NumberFlavor picks the mode: 7 matches by Id and
 * Description and shows a comment entry, and 10 or more shows extra toggle buttons that rewrite
 * the chosen item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using Gdk;
using Gtk;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using GLib;

namespace XRest
{
    public class PizzaSelectItemUI : Dialog
    {
		private ScrolledWindow sWProducts;
        private VBox _MainVBox;
        private Fixed _MainFixed;

		private Table TableItems;
		private HBox hboxFilter;
		private Entry entryFilter;
		private Entry entryComment;
		private bool isTablet;
		private int NumberFlavor;
		private string PizzaName;
		private XDctrButtonWT btnComOuSem;
		private XDctrButtonWT btnPrecoOuSemPreco;
		private PizzaConfigBE PizzaConfig;
		 

		/// <summary>
		/// One-shot debounce timer. Each filter change stops and restarts it, so the grid is
		/// redrawn once, one second after the last change.
		/// </summary>
		private Timer _delay = new Timer(1000) { AutoReset = false };
		private string _filterText = "";
		private int winWidth = RalnoRa.Utils.ViewUtils.scale(1024);
		private int winHeight = RalnoRa.Utils.ViewUtils.scaleHeight(768);

		/// <summary>
		/// Source items shown in the grid. When no filter is set, DrawWidgets sorts this list in
		/// place.
		/// </summary>
		private List<PizzaConfigItemBE> ListPizza;
		/// <summary>
		/// Single-item result. It stays null unless a click, a comment or the exit button sets it.
		/// </summary>
		public PizzaConfigItemBE ItemReturn;
		/// <summary>
		/// Multi-select result, filled only when NumberFlavor is 4 or less and the config's
		/// SellingRules is 3.
		/// </summary>
		public List<PizzaConfigItemBE> ListItemsReturn;
		


		/// <summary>
		/// The fields are assigned before MyBuild, because MyBuild calls DrawWidgets, which reads
		/// ListPizza, NumberFlavor and isTablet.
		/// </summary>
		public PizzaSelectItemUI(Gtk.Window parent, List<PizzaConfigItemBE> listPizza, bool isTablet,  int number, string pizzaName = "", PizzaConfigBE pizzaConfig = null)
        {
			ListItemsReturn = new List<PizzaConfigItemBE>();

			// System.Timers raises Elapsed on a worker thread, so the redraw is posted to the GTK
			// main loop through Application.Invoke.
			_delay.Elapsed += (a, b) =>
			{
				Application.Invoke(delegate
				{
					DrawWidgets();
				}
				   );
			};

            this.Parent = parent;
            this.TransientFor = parent;
            this.TypeHint = Gdk.WindowTypeHint.Dialog;

			ListPizza = listPizza;
			this.isTablet = isTablet;
			NumberFlavor = number;
			PizzaName = pizzaName;
			PizzaConfig = pizzaConfig; 


            SetSizeRequest(winWidth, winHeight);
            MyBuild();
            this.DeleteEvent += (a, b) => { Destroy(); };

			if (IniFile.ScreenMode.Trim().ToUpper() == "FULLSCREEN")
			{
				Fullscreen();
			}
        }

        private void MyBuild()
        {
            Name = "XRest.PizzaSelecItemUI";
            Title = Language.Translate(44129);
            TypeHint = WindowTypeHint.Utility;
            WindowPosition = WindowPosition.CenterAlways;
            Decorated = false;

            WidthRequest = Convert.ToInt32(winWidth);
            HeightRequest = Convert.ToInt32(winHeight);
            // The dialog's default VBox is taken out so the Fixed container below becomes the only
            // child added at the end of MyBuild.
            Remove(this.VBox);
            
            this._MainFixed = new Fixed();

            SkinUtilsUI.Background.SetFixedBackgroundColor(this._MainFixed,
                                                           Convert.ToInt32(winWidth),
                                                           Convert.ToInt32(winHeight));

            this._MainFixed.WidthRequest = Convert.ToInt32(winWidth);
            this._MainFixed.HeightRequest = Convert.ToInt32(winHeight);


            this._MainVBox = new VBox();
            this._MainVBox.Spacing = 10;
            this._MainVBox.BorderWidth = 15;
            this._MainVBox.WidthRequest = Convert.ToInt32(winWidth);
            this._MainVBox.HeightRequest = Convert.ToInt32(winHeight);
            this._MainFixed.Put(this._MainVBox, 0, 0);

			hboxFilter = new HBox();
	        AddFilters();

			_MainVBox.PackStart(hboxFilter, false, false, 3);

			// The column count matches the wrap count in DrawWidgets: 4 on a tablet, 8 otherwise.
			TableItems = new Table(6, isTablet? Convert.ToUInt32(4) : Convert.ToUInt32(8), false);
			TableItems.BorderWidth = 6;
			TableItems.ColumnSpacing = 6;
			TableItems.RowSpacing = 6;
			TableItems.WidthRequest = winWidth - 100;

			sWProducts = new ScrolledWindow();
			sWProducts.CanFocus = true;
			sWProducts.Name = "ScroolBarLarge2";
            // Only vertical scrolling is allowed, so extra rows scroll instead of widening the
            // window.
            sWProducts.SetPolicy(PolicyType.Never, PolicyType.Automatic);

			Viewport vp = new Viewport();
			vp.ModifyBg(StateType.Normal, SkinUtilsUI.LoadedSkin.SkinBox.BackgroundColor);
			vp.ShadowType = ShadowType.None;
			vp.Add(TableItems);
			sWProducts.Add(vp);

			_MainVBox.PackStart(sWProducts, true, true, 3);

			DrawWidgets();

            Add(this._MainFixed);

            if (Child != null)
                Child.ShowAll();
            this.Show();
        }

		/// <summary>
		/// Rebuilds every grid cell from ListPizza and _filterText. _filterText is already
		/// uppercase, so only the item text is uppercased before comparing.
		/// </summary>
		private void DrawWidgets()
		{
			List<PizzaConfigItemBE> tmp;
			if (!String.IsNullOrEmpty(_filterText))
			{
				// In comment mode items are matched on Description. In other modes they match on
				// an ItemDescription substring or on an exact ItemKeyId.
				if (NumberFlavor == 7)
				{
					tmp = ListPizza.FindAll(l => l.Description.ToUpper().Contains(_filterText));
				}
				else
				{
					tmp = ListPizza.FindAll(l => l.ItemDescription.ToUpper().Contains(_filterText) || l.ItemKeyId.ToUpper().Equals(_filterText));
				}
			}
			else
			{
				tmp = ListPizza;
			}

			// An empty match only clears the table, so no dummy cells are drawn.
			if (tmp != null)
			{
				if (tmp.Count > 0)
				{
					int count = 0;
					uint left = 0, right = 1, top = 0, bottom = 1;

					//apaga antigos
					foreach (Widget item in TableItems.Children)
					{
						TableItems.Remove(item);
					}

					// Items are sorted by ItemDescription before placement, so grid order is
					// alphabetical by that field.
					tmp.Sort((X, Y) => X.ItemDescription.CompareTo(Y.ItemDescription));

					foreach (var item in tmp)
					{
						string descripition = item.ItemDescription;

						// Falls back to Description when ItemDescription is empty.
						if (descripition == "")
						{
							descripition = item.Description;
						}

						// Escaped because the label is built as Pango markup below.
						descripition = Markup.EscapeText(descripition);

						ButtonXD btnItem = new ButtonXD();
						btnItem.WidthRequest = ViewUtils.scale(110);
						btnItem.HeightRequest = ViewUtils.scaleHeight(110);
						btnItem.ButtonBorder = 2;
						btnItem.Colors.Border = new Gdk.Color(0, 0, 0);
						btnItem.Colors.Text = new Gdk.Color(0, 0, 0);
						// White for odd values and for 5 and above, light blue otherwise. For
						// example, 2 gives 2 % 2 = 0 and 2 < 5, so the button is blue, while 3
						// gives white.
						if (NumberFlavor % 2 > 0 || NumberFlavor >= 5)
						{
							btnItem.Colors.Background = new Gdk.Color(255, 255, 255);
						}
						else 
						{
							btnItem.Colors.Background = new Gdk.Color(209, 215, 255);
						}
						// Items already picked in multi-select mode are redrawn highlighted, so a
						// selection stays visible after the filter changes.
						if (ListItemsReturn.Contains(item))
						{
							btnItem.Colors.Border = new Gdk.Color(255, 0, 0);
							btnItem.Colors.Background = new Gdk.Color(247, 192, 190);
						}
						btnItem.LabelPosition = ButtonXD.Position.Center;
						btnItem.IsToggleButton = true;
						btnItem.ToggleValue = false;
						// The button name is the lookup key used later by ActionButtonItem:
						// ItemKeyId normally, Id as text in comment mode.
						btnItem.Name = item.ItemKeyId;
						if (NumberFlavor == 7)
						{
							btnItem.Name = "" + item.Id;
						}

						btnItem.Label = "<span font_desc=\"" + (ViewUtils.scaleHeight(isTablet ? 15 : IniFile.TerminalConfiguration.FontSizePizzaItems)) + "\"><b>" + descripition + "</b></span>";

						btnItem.Clicked += ActionButtonItem;

						TableItems.Attach(btnItem, left, right, top, bottom);

						left++;
						right++;
						count++;
						// Wraps to the next row after 4 or 8 cells. With 8 columns, the ninth item
						// lands at left 0, top 1.
						if (count == (isTablet ? 4 : 8))
						{
							left = 0;
							right = 1;
							top++;
							bottom++;
							count = 0;
						}
					}

					// Insere todos os dummies restantes.
					int totalItems = (isTablet ? 24 : 48);
					// Fills the remaining cells with Dummie widgets, continuing from the last
					// item's position. The loop is inclusive, so 10 items on desktop add 39
					// dummies, for 49 cells.
					if (tmp.Count < totalItems)
					{
						for (int i = tmp.Count; i <= totalItems; i++)
						{
							//insere na grid o dummy
							TableItems.Attach(new Dummie(), left, right, top, bottom);

							//Incrementa os contadores
							left++;
							right++;
							count++;
							if (count == (isTablet ? 4 : 8))
							{
								left = 0;
								right = 1;
								top++;
								bottom++;
								count = 0;
							}
						}
					}

					this.TableItems.ShowAll();
				}
				else
				{
					// Retira todos os items.
					foreach (Widget item in TableItems.Children)
					{
						TableItems.Remove(item);
					}
				}
			}
		}

		/// <summary>
		/// Builds the top bar. The widget set depends on whether NumberFlavor is below 10.
		/// </summary>
		private void AddFilters()
		{
			XDctrButtonWT btnHideShowKeyboard = new XDctrButtonWT(new
				Gdk.Pixbuf(Constant.PathImageKeyboard + "quertyhide.png", RalnoRa.Utils.ViewUtils.scale(40), RalnoRa.Utils.ViewUtils.scaleHeight(40)), Language.Translate(10432));
			btnHideShowKeyboard.SetSizeRequest(ViewUtils.scale(120), ViewUtils.scaleHeight(50));
			btnHideShowKeyboard.Clicked += OpenKeyboard;

			entryFilter = new Entry();
			entryFilter.SetSizeRequest(RalnoRa.Utils.ViewUtils.scale(200), RalnoRa.Utils.ViewUtils.scaleHeight(50));
			entryFilter.ModifyFont(Pango.FontDescription.FromString("Calibri 12"));
			entryFilter.Changed += OnFilterChanged;
			entryFilter.KeyReleaseEvent += OnFilterKeyReleaseEvent;

			Gtk.Label lblObs = new Gtk.Label();
			lblObs.Text = "     OBS:";
			lblObs.ModifyFont(Pango.FontDescription.FromString("Calibri 18"));
			lblObs.ModifyFg(Gtk.StateType.Normal, new Gdk.Color(255, 255, 255));
			lblObs.Markup = "<b>" + lblObs.Text + "</b>";

			XDctrButtonWT btnObsKeyboard = new XDctrButtonWT(ButtonType.Keyboard);
			btnObsKeyboard.SetSizeRequest(ViewUtils.scale(40), ViewUtils.scaleHeight(50));
			btnObsKeyboard.Clicked += OpenObsKeyboard;

			entryComment = new Entry();
			entryComment.SetSizeRequest(RalnoRa.Utils.ViewUtils.scale(250), RalnoRa.Utils.ViewUtils.scaleHeight(50));
			entryComment.ModifyFont(Pango.FontDescription.FromString("Calibri 12"));
			entryComment.KeyReleaseEvent += OnObsKeyReleaseEvent;

			Gtk.Label lblProductor = new Gtk.Label();
			lblProductor.Text = PizzaName;
			lblProductor.SetAlignment(0, (float)0.5);
			lblProductor.ModifyFont(Pango.FontDescription.FromString("Cambria 18"));
			lblProductor.ModifyFg(Gtk.StateType.Normal, new Gdk.Color(255, 255, 255));
			// The pizza name is escaped before it is wrapped in markup. The flavor label text is
			// fixed and is not escaped.
			lblProductor.Markup = "<b>" + GLib.Markup.EscapeText(lblProductor.Text) + "</b>";

			Gtk.Label lbl = new Gtk.Label();
			lbl.Text = "Sabor " + NumberFlavor + "       ";
			if (NumberFlavor == 5)
			{
				lbl.Text = "Borda       ";
			}
			if (NumberFlavor == 6)
			{
				lbl.Text = "Extra       ";
			}
			if (NumberFlavor == 7)
			{
				lbl.Text = "Comentário       ";
			}
			lbl.SetAlignment(1, (float)0.5);
			lbl.ModifyFont(Pango.FontDescription.FromString("Cambria 20"));
			lbl.ModifyFg(Gtk.StateType.Normal, new Gdk.Color(255, 255, 255));
			lbl.Markup = "<b>" + lbl.Text + "</b>";


			// Cancel button: replaces ItemReturn with an empty item and empties ListItemsReturn,
			// so callers get an empty result rather than the partial selection.
			XDctrButtonWT btnHideKeyboard = new XDctrButtonWT(ButtonType.ExitWindow);
			btnHideKeyboard.Clicked += delegate(XDctrButtonWT button)
			{
				ItemReturn = new PizzaConfigItemBE();
				ListItemsReturn = new List<PizzaConfigItemBE>();
				this.Destroy();
			};


			// Closes the dialog and keeps whatever ItemReturn or ListItemsReturn already holds.
			XDctrButtonWT btnFinaliza = new XDctrButtonWT(ButtonType.OK);
			btnFinaliza.Clicked += delegate(XDctrButtonWT button)
            {
				this.Destroy();
			};


			if (NumberFlavor < 10)
			{
				hboxFilter.PackStart(new Label(""), false, false, 2);
				hboxFilter.PackStart(btnHideShowKeyboard, false, false, 3);
				hboxFilter.PackStart(entryFilter, false, false, 3);
				hboxFilter.PackStart(lblProductor, false, false, 3);
				if (NumberFlavor == 7)
				{
					hboxFilter.PackStart(lblObs, false, false, 3);
				}
				if (NumberFlavor == 7)
				{
					hboxFilter.PackStart(entryComment, false, false, 3);
				}
				if (NumberFlavor == 7)
				{
					hboxFilter.PackStart(btnObsKeyboard, false, false, 3);
				}
				hboxFilter.PackStart(lbl, true, true, 3);
				hboxFilter.PackStart(btnFinaliza, false, false, 3);
			}
			else
			{
				// Special mode replaces the comment entry created above, so Return here submits
				// through AddCommentOnProduct instead of AddCommentOnList.
				entryComment = new Entry();
				entryComment.SetSizeRequest(ViewUtils.scale(250), ViewUtils.scaleHeight(50));
				entryComment.ModifyFont(Pango.FontDescription.FromString("Calibri 12"));
				entryComment.KeyReleaseEvent += OnObsSpecialKeyReleaseEvent;

				entryFilter.WidthRequest = ViewUtils.scale(150);
				entryComment.WidthRequest = ViewUtils.scale(200);

				// Both toggles start green with texts 2015 and 20327. ActionButtonItem reads their
				// current text to decide how to rewrite the item.
				btnComOuSem = new XDctrButtonWT(null, Language.Translate(2015).ToUpper());
				btnComOuSem.SetSizeRequest(ViewUtils.scale(120), ViewUtils.scaleHeight(35));
				btnComOuSem.LabelBackground = new Gdk.Color(62, 145, 0);
				btnComOuSem.Clicked += OnButtonComOuSemClicked;

				btnPrecoOuSemPreco = new XDctrButtonWT(null, Language.Translate(20327).ToUpper());
				btnPrecoOuSemPreco.SetSizeRequest(ViewUtils.scale(120), ViewUtils.scaleHeight(35));
				btnPrecoOuSemPreco.LabelBackground = new Gdk.Color(62, 145, 0);
				btnPrecoOuSemPreco.Clicked += OnButtonPrecoOuSemPrecoClicked;

				hboxFilter.PackStart(btnHideShowKeyboard, false, false, 3);
				hboxFilter.PackStart(entryFilter, false, false, 3);
				hboxFilter.PackStart(lblObs, false, false, 3);
				hboxFilter.PackStart(entryComment, false, false, 3);
				hboxFilter.PackStart(btnObsKeyboard, false, false, 3);
				hboxFilter.PackStart(btnComOuSem, false, false, 5);
				hboxFilter.PackStart(btnPrecoOuSemPreco, false, false, 3);
				hboxFilter.PackStart(new Label(""), true, true, 3);
				hboxFilter.PackStart(btnFinaliza, false, false, 3);
			}

			// Same condition that puts ActionButtonItem into multi-select mode, so the cancel
			// button appears only when several items can be picked.
			if (NumberFlavor <= 4 && PizzaConfig != null && PizzaConfig.SellingRules == 3)
			{
				hboxFilter.PackStart(btnHideKeyboard, false, false, 3);
			}
		}


		protected void OpenKeyboard(XDctrButtonWT sender)
		{
			// The on-screen keyboard gets the filter entry by reference and is shown modally over
			// this dialog.
			var kb = new KeyboardWT(this, ref entryFilter, false, true);
			kb.Modal = true;
			this.ShowAll();
		}
		private void OpenObsKeyboard(XDctrButtonWT button)
		{
			var kb = new KeyboardWT(this, ref entryComment, false, true);
			kb.Modal = true;
			this.ShowAll();
			entryComment.GrabFocus();
			// After the keyboard closes, a non-empty comment is submitted right away. The
			// submitting method closes this dialog.
			kb.Destroyed += delegate
			{
				if (!String.IsNullOrEmpty(entryComment.Text))
				{
					if (NumberFlavor >= 10)
					{
						AddCommentOnProduct(entryComment.Text);
					}
					else
					{
						AddCommentOnList(entryComment.Text);
					}
				}
			};
		}

		/// <summary>
		/// Uppercases the text and writes it back into the entry. That raises Changed again, but
		/// the text then equals _filterText, so nothing repeats.
		/// </summary>
		protected void OnFilterChanged(object sender, EventArgs e)
		{
			string s = ((Entry)sender).Text.ToUpper(); 

			if (_filterText != s) 
			{ 
				_filterText = s;
				entryFilter.Text = _filterText;
				if (_delay.Enabled)
					_delay.Stop();
				_delay.Start();
			}
		}

		private void OnFilterKeyReleaseEvent(object o, KeyReleaseEventArgs args)
		{
			if (args.Event.Key == Gdk.Key.Return)
			{
				// Return picks the item directly when exactly one real button remains, skipping
				// Dummie padding cells.
				var items = TableItems.Children.Where(x => !(x is Dummie));
				if (items.Count() == 1)
				{
					ActionButtonItem((ButtonXD)items.First()); 
                }
            }
        }

		private void OnObsKeyReleaseEvent(object o, KeyReleaseEventArgs args)
		{
			if (args.Event.Key == Gdk.Key.Return && !String.IsNullOrEmpty(entryComment.Text))
			{
				AddCommentOnList(entryComment.Text);
			}
		}
		private void OnObsSpecialKeyReleaseEvent(object o, KeyReleaseEventArgs args)
		{
			if (args.Event.Key == Gdk.Key.Return && !String.IsNullOrEmpty(entryComment.Text))
			{
				AddCommentOnProduct(entryComment.Text);
			}
		}

		/// <summary>
		/// Builds a comment item from a clone of the first list item, with Id 999, Price 0 and Type
		/// 4. An empty ListPizza makes the indexer throw.
		/// </summary>
		private void AddCommentOnList(string description)
		{
			ItemReturn = ListPizza[0].Clone();
			ItemReturn.Id = 999;
			ItemReturn.Description = description;
			ItemReturn.Price = 0;
			ItemReturn.Type = 4;
			this.Destroy();
		}

		/// <summary>
		/// Like AddCommentOnList, but it also sets ItemDescription and maps NumberFlavor 11 to 14
		/// onto Type 1 to 4. Other values keep the cloned Type.
		/// </summary>
		private void AddCommentOnProduct(string description)
		{
			ItemReturn = ListPizza[0].Clone();
			ItemReturn.Id = 999;
			ItemReturn.Description = description;
			ItemReturn.ItemDescription = description;
			ItemReturn.Price = 0;
			if (NumberFlavor == 11)
			{
				ItemReturn.Type = 1;
			}
			if (NumberFlavor == 12)
			{
				ItemReturn.Type = 2;
			}
			if (NumberFlavor == 13)
			{
				ItemReturn.Type = 3;
			}
			if (NumberFlavor == 14)
			{
				ItemReturn.Type = 4;
			}
			this.Destroy();
		}

		/// <summary>
		/// Run blocks until the dialog ends. The result is null if the window is closed without a
		/// choice.
		/// </summary>
		public PizzaConfigItemBE SelectItem() 
        {
            this.Modal = true;
            this.Run();
            this.Destroy();

            return ItemReturn;
        }

		/// <summary>
		/// Same modal run as SelectItem, but returns the multi-select list. It is empty unless
		/// items were toggled on.
		/// </summary>
		public List<PizzaConfigItemBE> SelectListItems()
		{
			this.Modal = true;
			this.Run();
			this.Destroy();

			return ListItemsReturn;
		}

		/// <summary>
		/// Handles a grid button click. Multi-select mode toggles membership and keeps the dialog
		/// open, while every other mode looks up one item and closes.
		/// </summary>
		private void ActionButtonItem(ButtonXD button)
		{
			if (NumberFlavor <= 4 && PizzaConfig != null && PizzaConfig.SellingRules == 3)
			{
				var items = ListPizza.Find(l => l.ItemKeyId == button.Name);
				if (ListItemsReturn.Contains(items))
				{
					if (NumberFlavor % 2 > 0 || NumberFlavor >= 5)
					{
						button.Colors.Background = new Gdk.Color(255, 255, 255);
					}
					else
					{
						button.Colors.Background = new Gdk.Color(209, 215, 255);
					}
					button.Colors.Border = new Gdk.Color(0, 0, 0);
					ListItemsReturn.Remove(items);
				}
				else
				{
					// At the MaximumItems limit the click adds nothing and the button is repainted
					// white. With a maximum of 2 and two items picked, a third click is ignored.
					if (PizzaConfig.MaximumItems <= ListItemsReturn.Count)
					{
						button.Colors.Background = new Gdk.Color(255, 255, 255);
						button.Colors.Border = new Gdk.Color(0, 0, 0);
					}
					else
					{
						button.Colors.Border = new Gdk.Color(255, 0, 0);
						button.Colors.Background = new Gdk.Color(247, 192, 190);
						ListItemsReturn.Add(items);
					}
				}
				return;
			}
			else if (NumberFlavor == 7)
			{
				// Comment mode stores the Id in the button name, so the lookup compares against Id
				// as text.
				ItemReturn = ListPizza.Find(l => l.Id.ToString() == button.Name);
			}
			else if (NumberFlavor != 7 && NumberFlavor < 10)
			{
				ItemReturn = ListPizza.Find(l => l.ItemKeyId == button.Name);
			}
			else
			{
				ItemReturn = ListPizza.Find(l => l.ItemKeyId == button.Name);
				// Prefixes ItemDescription with the 20324 text while the first toggle shows 2015,
				// and with the 20325 text otherwise.
				if (btnComOuSem.Text.Trim() == Language.Translate(2015).ToUpper())
				{
					ItemReturn.ItemDescription = Language.Translate(20324).ToUpper() + " " + ItemReturn.ItemDescription;
				}
				else
				{
					ItemReturn.ItemDescription = Language.Translate(20325).ToUpper() + " " + ItemReturn.ItemDescription;
				}

				// Price is zeroed when the price toggle shows 20326. It is negated when that
				// toggle shows 20327 and the first one shows 2016, so a price of 5 becomes -5.
				if (btnPrecoOuSemPreco.Text.Trim() == Language.Translate(20326).ToUpper())
				{
					ItemReturn.Price = 0;
				}
				else if (btnPrecoOuSemPreco.Text.Trim() == Language.Translate(20327).ToUpper() && btnComOuSem.Text.Trim() == Language.Translate(2016).ToUpper())
				{
					ItemReturn.Price = ItemReturn.Price * -1;
				}
			}
			this.Destroy();
		}

		/// <summary>
		/// Flips between 2015 (green) and 2016 (orange), and also resets the price toggle: 2016
		/// forces 20326, and 2015 restores 20327.
		/// </summary>
		private void OnButtonComOuSemClicked(XDctrButtonWT button)
		{
			if (button.Text.Trim() == Language.Translate(2015).ToUpper())
			{
				button.Text = Language.Translate(2016).ToUpper();
				button.LabelBackground = new Gdk.Color(206, 98, 0);
				btnPrecoOuSemPreco.Text = Language.Translate(20326).ToUpper();
				btnPrecoOuSemPreco.LabelBackground = new Gdk.Color(206, 98, 0);
			}
			else
			{
				button.Text = Language.Translate(2015).ToUpper();
				button.LabelBackground = new Gdk.Color(62, 145, 0);
				btnPrecoOuSemPreco.Text = Language.Translate(20327).ToUpper();
				btnPrecoOuSemPreco.LabelBackground = new Gdk.Color(62, 145, 0);
			}
		}

		/// <summary>
		/// Flips the price toggle between 20326 (orange) and 20327 (green), independently of the
		/// other toggle.
		/// </summary>
		private void OnButtonPrecoOuSemPrecoClicked(XDctrButtonWT button)
		{
			if (button.Text.Trim() == Language.Translate(20326).ToUpper())
			{
				button.Text = Language.Translate(20327).ToUpper();
				button.LabelBackground = new Gdk.Color(62, 145, 0);
			}
			else
			{
				button.Text = Language.Translate(20326).ToUpper();
				button.LabelBackground = new Gdk.Color(206, 98, 0);
			}
		}

	}
}
