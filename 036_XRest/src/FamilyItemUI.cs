/*
 * Shows a modal, undecorated item picker for one group, for a given complement list, or for
 * favorites when the group is int.MaxValue, and hands the chosen item on for entry. The
 * constructor fills ListItem, and then MyBuild lays out a search row, the grid and the buttons.
 * Typing in the search box refilters the grid from ListItem. Activating a row or pressing Add runs
 * SelectItem, which records the item and calls ItemsSelectionWT.ITEM_N with the quantity scaled by
 * any complement. Nested pickers work together through HoldForChild and SelectOnce, so that
 * cancelling a child can also close its parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gdk;
using Gtk;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Data;
using RalnoRa.Framework;

namespace XRest
{
	public class FamilyItemUI : Gtk.Window
	{
		/// <summary>
		/// The scaled width and height are used for the window, the main VBox and the painted
		/// background, so all three stay the same size.
		/// </summary>
		private int _winWidth = ViewUtils.scale(770);
		private int _winHeight = ViewUtils.scaleHeight(768);
		/// <summary>
		/// Set to true by any FamilyItemUI that is opened with this window as its parent; while
		/// true, SelectItem leaves this window open even when SelectOnce is set.
		/// </summary>
		public bool HoldForChild;
		/// <summary>
		/// When true, the window closes after one valid selection, and cancelling a child picker
		/// also destroys this window.
		/// </summary>
		public bool SelectOnce;

		private VBox vbox1;
		private HBox hbox1;
		private HBox hboxSearch;

		private XDctrButtonWT keyboardButton;
		private XDctrButtonWT buttonQuantity;

		private DataGridList<tmpItemStruct> dataGridItem;
		private Label labelSearch;
		private EntryXD entrySearch;
		List<tmpItemStruct> ListItem;

		private object currentFocusedObject;

		private XDctrButtonWT buttonCancel;
		private XDctrButtonWT buttonOK;
		/// <summary>
		/// Collects the ItemBE of each validated selection found in GlobalListItemBE; this happens
		/// even when _getListOnly is true.
		/// </summary>
		public List<ItemBE> SelectedItemsList = new List<ItemBE>();
		private Gtk.Window _parentWin;
		private Gtk.Window _mainWindow;

		private ItemsSelectionWT itemsSelectionWT;

		/// <summary>
		/// When true, selections are only added to SelectedItemsList, and ITEM_N and the complement
		/// quantity logic are skipped.
		/// </summary>
		private bool _getListOnly = false;
		private ItemComplementProvider _icProvider;
		/// <summary>
		/// The key of the item being complemented; SelectItem pairs it with the chosen key to look
		/// up a complement.
		/// </summary>
		private string _currentItemKeyId = "";
		private double _currentQuantity = 1.0;

		internal object DocumentBody { get; private set; }

		public FamilyItemUI(ItemsSelectionWT itemsSelectionWT, List<RalnoRa.Entities.ItemBE> listItem, Gtk.Window parent, Gtk.Window mainWindow,
			int groupId, bool onlyComplements, bool selectOnce, bool getListOnly = false, string currentItemKeyId = "", double currentQuantity = 1, object documentBody = null)
			: base(Gtk.WindowType.Toplevel)
		{
			// The exact type check marks only a parent whose runtime type is FamilyItemUI, not a
			// subclass, as holding a child.
			if (parent?.GetType() == typeof(FamilyItemUI))
				((FamilyItemUI)parent).HoldForChild = true;

			this._parentWin = parent;
			this._mainWindow = mainWindow;

			this._getListOnly = getListOnly;
			this._currentItemKeyId = currentItemKeyId;
			this._currentQuantity = currentQuantity;

			this.itemsSelectionWT = itemsSelectionWT;
			this.SelectOnce = selectOnce;

			_icProvider = new ItemComplementProvider();

			try
			{
				if (onlyComplements)
				{
					// For complements, listItem is used without group filtering; Description falls
					// back to ShortName1 only when it is exactly "", so a null Description stays
					// null.
					this.ListItem = listItem.Select(item => new tmpItemStruct
					{
						KeyId = item.KeyId,
						GroupId = item.GroupId.ToString(),
						Description = item.Description != "" ? item.Description : item.ShortName1,
						RetailPrice = item.RetailPrice1ActualCurrency,
						BarCode = item.Barcode
					}).ToList();
				}
				else
				{
					this.ListItem = listItem.Where(item => item.GroupId == groupId).Select(item => new tmpItemStruct
					{
						KeyId = item.KeyId,
						GroupId = item.GroupId.ToString(),
						Description = item.Description != "" ? item.Description : item.ShortName1,
						RetailPrice = item.RetailPrice1ActualCurrency,
						BarCode = item.Barcode
					}).ToList();

					// The group int.MaxValue discards the group-filtered list and shows every
					// favorite from GlobalListItemBE instead; here a null or empty Description
					// falls back to ShortName1.
					if (groupId == int.MaxValue)
					{
						ListItem = GlobalVars.GlobalListItemBE.Where(x => x.IsFavorite).Select(y => new tmpItemStruct
						{
							KeyId = y.KeyId,
							GroupId = y.GroupId.ToString(),
							Description = string.IsNullOrEmpty(y.Description) ? y.ShortName1 : y.Description,
							RetailPrice = y.RetailPrice1ActualCurrency,
							BarCode = y.Barcode
						}).ToList();
					}
				}
			}
			catch (Exception ex) { }

			// MyBuild needs ListItem, _parentWin and _mainWindow to be set already, so it must run
			// after the assignments above.
			MyBuild();

			this.KeyReleaseEvent += HandleKeyReleaseEvent;

			// DocumentBody is assigned after MyBuild, so it is still null while the widgets are
			// being built.
			this.DocumentBody = documentBody;
		}

		public void MyBuild()
		{
			TransientFor = _parentWin;

			WidthRequest = _winWidth;
			HeightRequest = _winHeight;
			TypeHint = WindowTypeHint.Dialog;
			SetSizeRequest(_winWidth, _winHeight);
			Fixed fixedBack = new Fixed();

			SkinUtilsUI.Background.SetFixedBackgroundColor(fixedBack, _winWidth, _winHeight);

			Add(fixedBack);
			vbox1 = new VBox(false, 6);
			vbox1.WidthRequest = _winWidth;
			vbox1.HeightRequest = _winHeight;
			vbox1.BorderWidth = 15;
			fixedBack.Put(vbox1, 0, 0);

			{
				// hbox com o filtro, o campo de busca e o teclado para utilizacao em touch
				hboxSearch = new HBox();
				vbox1.PackStart(hboxSearch, false, false, 0);
				labelSearch = new Label(Language.Translate(29));
				SkinUtilsUI.Font.SetLabelFont(labelSearch);
				labelSearch.Xalign = 0;
				hboxSearch.PackStart(labelSearch, false, false, 2);
				entrySearch = new EntryXD();
				entrySearch.HeightRequest = ViewUtils.scaleHeight(40);
				hboxSearch.PackStart(entrySearch, true, true, 2);
				entrySearch.FocusInEvent += ActivateKeyboard;
				entrySearch.Changed += OnTextChange;
				// Giving the search entry initial focus sends typed text straight to the filter
				// and also turns on the keyboard button through ActivateKeyboard.
				Focus = entrySearch;

				keyboardButton = new XDctrButtonWT(ButtonType.SmallKeyboard);
				keyboardButton.Clicked += OpenKeyboard;
				hboxSearch.PackStart(keyboardButton, false, false, 2);
			}

			// linha demarcatoria
			{
				vbox1.PackStart(new HSeparator(), false, false, 0);
			}

			// datagrid para mostrar os itens do combo
			{
				// Each header is caption, tmpItemStruct property name and alignment; the price
				// column also adds an N2 format, which shows two decimals.
				string[] headerList = new string[]
			{
				Language.Translate(10312) + ",KeyId,left",
				Language.Translate(70) + ",Description,left",
				Language.Translate(71) + ",RetailPrice,right,0,N2"
			};

				// The grid gets a copy of the list, and ListItem stays the unfiltered source that
				// OnTextChange filters again each time.
				dataGridItem = new DataGridList<tmpItemStruct>(new List<tmpItemStruct>(ListItem), headerList);
				dataGridItem.SetSortableAndReordenable(true, true);
				dataGridItem.SetScrollBarPolicy(Gtk.PolicyType.Automatic, Gtk.PolicyType.Automatic);
				dataGridItem.SetColumnsResizable(true);

				dataGridItem.SetTextMargin(30);

				dataGridItem.SetSelectedRowColor(SkinUtilsUI.LoadedSkin.SkinButton.LabelBackgroundColorMouseOut);
				dataGridItem.SetTextFont("Arial " + ViewUtils.scaleHeight(16));
				dataGridItem.TreeView.ModifyText(Gtk.StateType.Normal, new Color(0, 0, 0));
				// A row activation, such as a double-click or Enter, selects the item at once,
				// just like the Add button.
				dataGridItem.TreeView.RowActivated += OnDataGridCursorChanged;
				vbox1.PackStart(dataGridItem, true, true, 0);

				// linha demarcatoria
				vbox1.PackStart(new HSeparator(), false, false, 0);
			}

			// barra com os botoes cancelar e ok
			hbox1 = new HBox(false, 6);

			buttonQuantity = new XDctrButtonWT(ButtonType.Quantity);
			buttonQuantity.Text = Language.Translate(40830);
			buttonQuantity.HeightRequest = ViewUtils.scaleHeight(40);
			buttonQuantity.Clicked += OnbuttonQuantityClicked;
			hbox1.PackStart(buttonQuantity, false, false, 0);

			hbox1.PackStart(new Fixed(), true, true, 0);

			this.vbox1.PackStart(hbox1, false, false, 0);

			buttonCancel = new XDctrButtonWT(ButtonType.Cancel);
			buttonCancel.HeightRequest = ViewUtils.scaleHeight(40);
			buttonCancel.Clicked += OnButtonCancelClicked;
			hbox1.PackStart(buttonCancel, false, false, 0);

			buttonOK = new XDctrButtonWT(ButtonType.Add);
			buttonOK.HeightRequest = ViewUtils.scaleHeight(40);
			buttonOK.Clicked += a => { SelectItem(); };
			hbox1.PackStart(buttonOK, false, false, 0);

			// The widgets are shown before the window is made undecorated, moved and made modal.
			ShowAll();

			Decorated = false;

			int x, y;
			// The picker is placed at the screen origin of the main window's top-left corner, not
			// centred on its parent.
			this._mainWindow.GdkWindow.GetOrigin(out x, out y);
			Move(x, y);

			Modal = true;
		}

		void OnbuttonQuantityClicked(XDctrButtonWT button)
		{
			// The quantity prompt belongs to ItemsSelectionWT; this window only forwards the
			// click.
			itemsSelectionWT.QNT();
		}


		protected void OnButtonCancelClicked(object sender)
		{
			// After the window is destroyed, InLoop is reset to an empty ItemBE; if the parent is
			// a SelectOnce FamilyItemUI, the parent is destroyed too, which closes a chain of
			// nested pickers.
			this.Destroy();
			Dispose();

			this.itemsSelectionWT.InLoop = new ItemBE();

			if (this._parentWin?.GetType() == typeof(FamilyItemUI) && ((FamilyItemUI)this._parentWin).SelectOnce)
			{
				((FamilyItemUI)_parentWin).Destroy();
				((FamilyItemUI)_parentWin).Dispose();
			}
		}

		void SelectItem()
		{
			tmpItemStruct item;

			if (!ValidateSelection(out item))
				return;

			// The pattern match skips the add when no global item has that KeyId.
			if (GlobalVars.GlobalListItemBE.Find(o => o.KeyId == item.KeyId) is ItemBE selectedItem)
			{
				SelectedItemsList.Add(selectedItem);
			}

			if (!this._getListOnly)
			{
				var complement = _icProvider.Get(this._currentItemKeyId, item.KeyId);

				try
				{
					// For example, a current quantity of 2 and a complement quantity of 3 set
					// GlobalQuantity to 6 for ITEM_N; with no complement, or with either value at
					// 0 or below, the global quantity is left as it is.
					if (complement != null && complement.Quantity > 0 && this._currentQuantity > 0)
					{
						GlobalVars.GlobalQuantity = this._currentQuantity * (double)(complement.Quantity);
					}

					itemsSelectionWT.ITEM_N(GlobalVars.GlobalBoardNumber, GlobalVars.GlobalEmployeeNumber, item.KeyId, this, item.Description);
				}
				catch (Exception ex)
				{
					Log.Write(ex);

					throw ex;
				}
				finally
				{
					// The quantity is reset to 1 whether ITEM_N succeeds or throws, so later
					// entries do not inherit a scaled amount; exceptions are logged and then
					// rethrown.
					GlobalVars.GlobalQuantity = 1;
				}
			}

			// HoldForChild keeps a parent picker open after it has spawned a child, even when
			// SelectOnce is set.
			if (SelectOnce && HoldForChild == false)
				OnButtonCancelClicked(null);
		}

		bool ValidateSelection(out tmpItemStruct item)
		{
			// A default struct is assigned first so that the out parameter has a value on every
			// early return.
			item = new tmpItemStruct();

			//Not selecting
			if (dataGridItem.SelectedRow == -1)
				return false;

			item = dataGridItem.GetSelectedDocument();

			//Item in use
			if (ItemBE.Reserved.ReservedItems.Contains(item.KeyId))
			{
				MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(14214).Replace("|BR|", "\n"));

				return false;
			}


			return true;
		}

		protected void OnDataGridCursorChanged(object sender, EventArgs e)
		{
			SelectItem();
		}

		// metodos abaixos para a busca na datagrid de produtos
		// entao tem a funcao de filtrar os itens pela busca
		protected void OnTextChange(object sender, EventArgs args)
		{
			// An empty or whitespace-only search restores the full list.
			if (entrySearch.Text.Trim().Equals(""))
			{
				dataGridItem.ModifyList(ListItem);
				return;
			}

			List<tmpItemStruct> itemsFiltered = new List<tmpItemStruct>();

			// filtra os itens, pesquisando nos ItemDocument o texto digitado, verificando na descricao e no KeyId
			try
			{
				// Case-insensitive match on the description or KeyId; a null description is
				// searched as empty text.
				string text = entrySearch.Text.ToLower();
				itemsFiltered = ListItem.Where(item =>
					(item.Description ?? "").ToLower().Contains(text) || item.KeyId.ToLower().Contains(text)).ToList();
			}
			catch (Exception ex) { }

			// aplica o filtro na datagrid
			if (itemsFiltered == null)
			{
				dataGridItem.ModifyList(ListItem);
				return;
			}

			dataGridItem.ModifyList(itemsFiltered);
		}
		// termina os filtros do teclado


		// abaixo os principais metodos utilizados no teclado
		protected void ActivateKeyboard(object sender, FocusInEventArgs args)
		{
			// The keyboard button is enabled only while an EntryXD has focus, and that entry is
			// remembered for OpenKeyboard.
			keyboardButton.Sensitive = false;

			if (sender.GetType() == typeof(EntryXD) && (sender as EntryXD).IsFocus)
			{
				currentFocusedObject = sender;
				keyboardButton.Sensitive = true;
			}
		}


		protected void OpenKeyboard(object sender)
		{
			// pega o objeto passado no evento para passar como parametro
			if (currentFocusedObject != null && currentFocusedObject.GetType() == typeof(EntryXD))
			{
				EntryXD entry = currentFocusedObject as EntryXD;
				new KeyboardWT(this, ref entry, false);

				// mostra a janela novamente apos a fechar o teclado
				ShowAll();
			}
		}
		// termina os principais metodos do teclado


		// captura tecla apertada
		protected void HandleKeyReleaseEvent(object o, KeyReleaseEventArgs args)
		{
			EventKey key = args.Event;

			// Escape only destroys the window; unlike Cancel, it neither resets InLoop nor closes
			// a SelectOnce parent.
			if (key.Key == Gdk.Key.Escape)
				Destroy();
		}

		// estrutura de dados para os itens da datagrid
		private struct tmpItemStruct
		{
			/// <summary>
			/// As a struct, each grid row is a value; GetSelectedDocument hands SelectItem a row
			/// whose fields are all strings, including the price.
			/// </summary>
			public string KeyId { get; set; }
			public string GroupId { get; set; }
			public string Description { get; set; }
			public string RetailPrice { get; set; }
			public string BarCode { get; set; }
		}
	}
}
