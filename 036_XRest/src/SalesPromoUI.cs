/*
 * Gtk modal window for creating, editing and deleting sales promotions, each with a numeric id, a
 * description, a date range, a terminal list and two sets of lines: single items and families. The
 * constructor loads every campaign from CampaignProvider into GlobalVars.GlobalListCampaign and
 * lays out a header, the dates, a two-tab notebook of grids and a footer of buttons. Changing the
 * id entry drives loading: OnEntryPromoIdChanged finds the campaign in the global list, fetches
 * its lines from the provider and fills both grids, or else blanks the form. currentSale holds the
 * promotion on screen, and the terminal dialog receives it by reference. SaveClicked builds a
 * fresh object from the form plus currentSale's terminals, checks it with CanSave, writes it and
 * its lines, and replaces the matching global entry.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Gtk;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
	// ============================================================================================
	// Promotions
	public class SalesPromoUI : Gtk.Window
	{		
		/// <summary>
		/// Read once when the window is built; every reset of the form puts both calendars back to
		/// this value.
		/// </summary>
		private DateTime todayDate = Function.GetSessionDateTime();
		
		/// <summary>
		/// Both properties read the calendar controls directly, so they return unsaved edits rather
		/// than the stored promotion's dates.
		/// </summary>
		public DateTime InitialDate
		{
			get { return clPromoInitialDate.Value; }
		}	
		public DateTime EndDate
		{
			get { return clPromoEndDate.Value; }
		}

		private Gtk.Fixed mainFixed;
		private Gtk.Fixed footerSpacer;
		private Gtk.VBox mainVBox;
		private Gtk.HBox promoHeader;
		private Gtk.HBox promoDuration;
		private Gtk.HBox windowFooter;
		private Gtk.HBox itemButtons, familyButtons;
		private NotebookXD promoBook;
		private Gtk.VBox itemVBox, familyVBox;
		private EntryXD txPromoId, txPromoDescription;
		private XDctrDateCalendarWT clPromoInitialDate, clPromoEndDate;
		private Gtk.Label lbInitialDate, lbEndDate, lbPromoId, lbPromoDescription;
		private DataGridList<PromoItemBE> gridItems, gridFamilies;
		private XDctrButtonWT btExit, btSave, btAddPromo, btRemovePromo, btAddItem, btRemoveItem, btAddFamily, btRemoveFamily, btConfigTerminals, btKeyboard;
		
		// Control variables
		private Gtk.Window _paentWin;
		private object currentEntry; //Check which Entry receives the focus
		private CampaignProvider campaignProvider;
		private List<PromoItemBE> promoList;
		/// <summary>
		/// The promotion currently on screen: the campaign found by OnEntryPromoIdChanged, or a
		/// blank SalesPromoBE when the id matches none. SaveClicked takes ShopDescription and
		/// TerminalList from it, and RemovePromoClicked deletes it.
		/// </summary>
		private SalesPromoBE currentSale;
		
		
		
		/// <summary>
		/// Any exception here stops construction at that point and is only logged, so the window
		/// can be left with some widgets missing.
		/// </summary>
		public SalesPromoUI (Gtk.Window parent) : base (Gtk.WindowType.Toplevel)
		{
			try 
			{
				this.Decorated = false;
				this.WidthRequest = ViewUtils.scale(1024);
				this.HeightRequest = ViewUtils.scaleHeight(768);
				this.WindowPosition = WindowPosition.Center;
				this.TypeHint = Gdk.WindowTypeHint.Dialog;
				this.Modal = true;
				this.TransientFor = parent;
				this.Resizable = false;
				_paentWin = parent;
				
				mainFixed = new Gtk.Fixed();
				SkinUtilsUI.Background.SetFixedBackgroundColor(mainFixed, ViewUtils.scale(1024), ViewUtils.scaleHeight(768));
				this.Add(mainFixed);
				
				// Create database connection
				campaignProvider = new CampaignProvider(Db.CurrentDatabase.Clone());
				
				// Load promo list from database
				GlobalVars.GlobalListCampaign = campaignProvider.GetAll();
                
                // Blank starting promotion, so the terminal dialog and the add-line dialogs have
                // an object to work on before any id is loaded.
                currentSale = new SalesPromoBE();
				
				///////////// HEADER /////////////
				// Sales Id label
				lbPromoId = new Label();
				lbPromoId.Text = Language.Translate(13051) + ": ";
				SkinUtilsUI.Font.SetLabelFont(lbPromoId);
				SkinUtilsUI.Font.SetLabelFontColor(lbPromoId);
				
				// Sales Id entry
				txPromoId = new EntryXD();
				// The text is set before Changed is hooked, so OnEntryPromoIdChanged does not run
				// yet; that handler touches gridItems and gridFamilies, which are only created
				// further down.
				txPromoId.Text = (campaignProvider.GetNextFreePromoId()).ToString();
				txPromoId.WidthRequest = ViewUtils.scale(100);
				txPromoId.Xalign = 1;
				txPromoId.Changed += OnEntryPromoIdChanged;
				txPromoId.Format = EntryXD.FormatType.Integer;
				// Only the two text entries report focus, so they are the only targets the
				// keyboard button can act on.
				txPromoId.FocusInEvent += ActivateKeyboard;
				
				// Sales Desciption entry
				lbPromoDescription = new Label();
				lbPromoDescription.Text = Language.Translate(70) + ": ";
				SkinUtilsUI.Font.SetLabelFont(lbPromoDescription);
				SkinUtilsUI.Font.SetLabelFontColor(lbPromoDescription);
				
				txPromoDescription = new EntryXD();
				txPromoDescription.Text = "";
				txPromoDescription.Xalign = 0.0f;
				txPromoDescription.FocusInEvent += ActivateKeyboard;
				
				btConfigTerminals = new XDctrButtonWT();
				btConfigTerminals.Text = Language.Translate(1007);
				btConfigTerminals.Clicked += ConfigTerminalsClicked;

				// Sale promo id entry
				promoHeader = new HBox();
				promoHeader.PackStart(lbPromoId, false, false, 0);
				promoHeader.PackStart(txPromoId, false, false, 10);
				promoHeader.PackStart(lbPromoDescription, false, false, 10);
				promoHeader.PackStart(txPromoDescription, false, false, 10);
				
				///////////// DURATION /////////////
				// Promo initial date entry
				lbInitialDate = new Label();
				lbInitialDate.Text = Language.Translate(10369);
				lbInitialDate.Xalign = 0;
				SkinUtilsUI.Font.SetLabelFont(lbInitialDate);
				SkinUtilsUI.Font.SetLabelFontColor(lbInitialDate);
				
				// Promo end date entry
				lbEndDate = new Label();
				lbEndDate.Text = Language.Translate(10370);
				lbEndDate.Xalign = 0;
				SkinUtilsUI.Font.SetLabelFont(lbEndDate);
				SkinUtilsUI.Font.SetLabelFontColor(lbEndDate);
				
				// Initial date
				clPromoInitialDate = new XDctrDateCalendarWT();
                clPromoInitialDate.Value = todayDate;
				
				// End date
				clPromoEndDate = new XDctrDateCalendarWT();
                clPromoEndDate.Value = todayDate;
				
				// Duration 
				promoDuration = new HBox();
				promoDuration.PackStart(lbInitialDate, false, false, 0);
				promoDuration.PackStart(clPromoInitialDate, false, false, 10);
				promoDuration.PackStart(lbEndDate, false, false, 10);
				promoDuration.PackStart(clPromoEndDate, false, false, 10);
				promoDuration.PackStart(btConfigTerminals, false, false, 10);
				
				///////////// ITEMS LIST /////////////
				btAddItem = new XDctrButtonWT(ButtonType.Add);
				btAddItem.Clicked += AddItemClicked;
				btRemoveItem = new XDctrButtonWT(ButtonType.Remove);
				btRemoveItem.Clicked += RemoveItemClicked;
				
                itemButtons = new HBox();
                itemButtons.PackEnd(btRemoveItem, false, false, 0);
                itemButtons.PackEnd(btAddItem, false, false, 0);
			
                btAddFamily = new XDctrButtonWT(ButtonType.Add);
				btAddFamily.Clicked += AddFamilyClicked;
				btRemoveFamily = new XDctrButtonWT(ButtonType.Remove);
				btRemoveFamily.Clicked += RemoveFamilyClicked;
				
                familyButtons = new HBox();
                familyButtons.PackEnd(btRemoveFamily, false, false, 0);
                familyButtons.PackEnd(btAddFamily, false, false, 0);
				
				itemVBox = new VBox();
				familyVBox = new VBox();
				
				// List of promo items
				promoList = new List<PromoItemBE>();

				// Create Grid Promo Item
				gridItems = new DataGridList<PromoItemBE>(new List<PromoItemBE>(),
                                                          new string[] { Language.Translate(13051) + ",Id,right,100",
                                                                         Language.Translate(70) + ",DescriptionHolder,left,550",
                                                                         Language.Translate(37075) + ",DiscountType,left,100",
                                                                         Language.Translate(10761) + ",PriceLine,left,100",
                                                                         Language.Translate(10303) + ",NewPriceHolder,left,100,N" + GlobalVars.GlobalCurrency.DecimalItemPlaces.ToString(),
                                                                         Language.Translate(10302) + ",Quantity,right,150,N3",
                                                                         Language.Translate(20196) + ",AfterQuantityHolder,left,150",
                                                                         Language.Translate(13501) + ",Percentage,right,0,N2"});
				// Each spec string joins a translated header and the settings that follow it with
				// commas; the price column's format is built from
				// GlobalCurrency.DecimalItemPlaces, so with 2 places it reads N2.
				gridItems.RowActivated += OnDataGridItemsRowActivated;
				itemVBox.PackStart(gridItems, true, true, 0);
                itemVBox.PackStart(itemButtons, false, false, 0);
				
				// Create Grid Promo Familiy
				gridFamilies = new DataGridList<PromoItemBE>(new List<PromoItemBE>(),
				                                             new string[] {Language.Translate(13051) + ",Id,right,100",
                                                                         Language.Translate(70) + ",DescriptionHolder,left,550",
                                                                         Language.Translate(37075) + ",DiscountType,left,100",
                                                                         Language.Translate(10761) + ",PriceLine,left,100",
                                                                         Language.Translate(10303) + ",NewPriceHolder,left,100,N" + GlobalVars.GlobalCurrency.DecimalItemPlaces.ToString(),
                                                                         Language.Translate(10302) + ",Quantity,right,150,N3",
                                                                         Language.Translate(13501) + ",Percentage,right,0,N2"});
				// The family grid has the same columns as the item grid except
				// AfterQuantityHolder.
				gridFamilies.RowActivated += new RowActivatedHandler(OnGridFamiliesRowActivated);
			    familyVBox.PackStart(gridFamilies, true, true, 0);
                familyVBox.PackStart(familyButtons, false, false, 0);
				
				///////////// NOTEBOOK /////////////
				promoBook = new NotebookXD();
				promoBook.AddNewTab(Language.Translate(900), null, itemVBox);
				promoBook.AddNewTab(Language.Translate(4142), null, familyVBox); 
				
				///////////// BUTTONS /////////////
				btAddPromo = new XDctrButtonWT(ButtonType.New);
				btAddPromo.Clicked += AddPromoClicked;
				
				btRemovePromo = new XDctrButtonWT(ButtonType.Delete);
				btRemovePromo.Clicked += RemovePromoClicked;
				
				btSave = new XDctrButtonWT(ButtonType.Save);
				btSave.Clicked += SaveClicked;
				
				// Exit button
				btExit = new XDctrButtonWT(ButtonType.Exit);
				btExit.Clicked += ExitClicked;
				
				///////////// KEYBOARD /////////////
				btKeyboard = new XDctrButtonWT(ButtonType.Keyboard);
				btKeyboard.Clicked += OpenKeyboard;
				
				///////////// FOOTER /////////////
				footerSpacer = new Fixed();
				
				windowFooter = new HBox();
				windowFooter.PackStart(btKeyboard, false, false, 5);
				windowFooter.PackStart(btAddPromo, false, false, 0);
				windowFooter.PackStart(btRemovePromo, false, false, 5);
				windowFooter.PackStart(footerSpacer, true, true, 0);
				windowFooter.PackStart(btExit, false, false, 5);
				windowFooter.PackStart(btSave, false, false, 0);
				

				mainVBox = new Gtk.VBox(false, 5);
				mainVBox.WidthRequest = ViewUtils.scale(1024);
				mainVBox.HeightRequest = ViewUtils.scaleHeight(768);
				mainVBox.BorderWidth = (uint)(ViewUtils.scale(15));
				
				mainVBox.PackStart(promoHeader, false, false, 0);
				mainVBox.PackStart(promoDuration, false, false, 0);
				mainVBox.PackStart(promoBook, true, true, 0);
				mainVBox.PackStart(windowFooter, false, false, 0);
				
				mainFixed.Put(mainVBox, 0, 0);
				
				ShowAll();
				this.DeleteEvent += new DeleteEventHandler(onDeleteEvent);
				
				// Trimmed and upper-cased first, so " fullscreen" in the ini file also matches.
				if (IniFile.ScreenMode.Trim().ToUpper() == "FULLSCREEN")
				    this.Fullscreen();
			}
			catch (Exception ex)
			{
				Log.Write(ex);
			}			
		}
		
		#region Eventos
		/// <summary>
		/// Opens the line dialog prefilled with the selected family line, passing decimal.Zero
		/// where the item version passes FixedPrice.
		/// </summary>
		protected void OnGridFamiliesRowActivated(object o, RowActivatedArgs args)
		{
			PromoItemBE promoItem = gridFamilies.GetSelectedDocument();
			if (promoItem == null)
				return;
			
			SalesPromoAddItemUI adItemdg = new SalesPromoAddItemUI(this, PromoType.Family, promoItem.Id, promoItem.Percentage, promoItem.Quantity, promoItem.AfterQuantity, promoItem.DiscountType, promoItem.PriceLine, decimal.Zero);
			if (adItemdg.Run() == (int) ResponseType.Ok)
			{
				// Lines are matched on the Id and Type of the line the dialog returns, and that
				// line replaces them in the grid.
				gridFamilies.DocumentList.RemoveAll(x => x.Id == adItemdg.PromoItem.Id && x.Type == adItemdg.PromoItem.Type);
				gridFamilies.AddDocument(adItemdg.PromoItem);
			}
			adItemdg.Destroy();
			adItemdg.Dispose();
		}

		/// <summary>
		/// Item rows go through RunAddItem, which also mirrors the edited line into the in-memory
		/// campaign.
		/// </summary>
		protected void OnDataGridItemsRowActivated(object o, RowActivatedArgs args)
		{
			PromoItemBE promoItem = gridItems.GetSelectedDocument();
			if (promoItem == null)
				return;
			
			SalesPromoAddItemUI adItemdg = new SalesPromoAddItemUI(this, PromoType.Item, promoItem.Id, promoItem.Percentage, promoItem.Quantity, promoItem.AfterQuantity, promoItem.DiscountType, promoItem.PriceLine, promoItem.FixedPrice);
			RunAddItem(adItemdg);
		}

		protected void OpenKeyboard(XDctrButtonWT sender)
		{
			// The focus may be in different components
			if (currentEntry != null)
			{
				// It's an EntryXD
				if (currentEntry.GetType() == typeof(EntryXD))
				{
					EntryXD entry = (currentEntry as EntryXD);
					
					// For an Integer entry the numeric keyboard's Run result is cast to decimal
					// and written back as text; for txPromoId that write fires
					// OnEntryPromoIdChanged and loads the promotion with that id.
					if (entry.Format == EntryXD.FormatType.Integer)
					{
						XDctrNumericKeyboardWT numericKeyboard = new XDctrNumericKeyboardWT(this, "");
						decimal value = (decimal)numericKeyboard.Run();
						entry.Text = value.ToString();
					}
					else
					{
						// Other entries get the full keyboard, which is handed the entry by ref so
						// it can type into it.
						EntryXD entryKb = (currentEntry as EntryXD);
						KeyboardWT keyboard = new KeyboardWT(this, ref entryKb, true);
						ShowAll();
					}
				}
				// It's a TextView
				else if (currentEntry.GetType() == typeof(Gtk.TextView))
				{
					Gtk.TextView textViewKb = (currentEntry as Gtk.TextView);
					KeyboardWT keyboard = new KeyboardWT(this, ref textViewKb, true, true);
					keyboard.Modal = true;
				}
			}	
		}
		
		/// <summary>
		/// The button is disabled first and turned back on only when the sender has focus and its
		/// exact type, compared with ==, is Gtk.Entry, Gtk.TextView or EntryXD. currentEntry is
		/// never cleared, so it keeps the last matching sender.
		/// </summary>
		protected void ActivateKeyboard(object sender, FocusInEventArgs args)
		{
			btKeyboard.Sensitive = false;
			
			if ((sender.GetType() == typeof(Gtk.Entry)) && (sender as Gtk.Entry).IsFocus)
			{
				currentEntry = sender;
                btKeyboard.Sensitive = true;
			}
			if ((sender.GetType() == typeof(Gtk.TextView)) && (sender as Gtk.TextView).IsFocus)
			{
				currentEntry = sender;
                btKeyboard.Sensitive = true;
			}
			if ((sender.GetType() == typeof(EntryXD)) && (sender as EntryXD).IsFocus)
			{
				currentEntry = sender;
                btKeyboard.Sensitive = true;
			}
		}
		
		protected void OnEntryPromoIdChanged(object o, EventArgs e)
		{
			// An empty id clears the description and both grids, but it leaves the dates and
			// currentSale as they were.
			if (String.IsNullOrEmpty(txPromoId.Text))
			{
				txPromoDescription.Text = "";
				gridItems.ModifyList(new List<PromoItemBE>());
				gridFamilies.ModifyList(new List<PromoItemBE>());
				return;
			}
			
			// SingleOrDefault throws if two campaigns in the global list share the id; with no
			// match it returns null and the else branch resets the form.
			currentSale = GlobalVars.GlobalListCampaign.SingleOrDefault(x => x.Id == txPromoId.GetInteger());
			
			if (currentSale != null)
			{
				txPromoDescription.Text = currentSale.Description;
				// Lines come from the provider instead of the global entry's PromoItems and are
				// split between the grids by Type.
				promoList = campaignProvider.GetAllForPromo(currentSale.Id);
				clPromoInitialDate.Value = currentSale.InitialDate;
				clPromoEndDate.Value = currentSale.EndDate;
				gridItems.ModifyList(promoList.FindAll(i => i.Type == PromoType.Item));
				gridFamilies.ModifyList(promoList.FindAll(i => i.Type == PromoType.Family));
				ShowAll();
			}
			else
			{
				// A fresh object replaces the previous one, so terminals chosen for a previously
				// loaded promotion are not carried over to a new id.
				currentSale = new SalesPromoBE();
				txPromoDescription.Text = "";
				clPromoInitialDate.Value = todayDate;
				clPromoEndDate.Value = todayDate;
				gridItems.ModifyList(new List<PromoItemBE>());
				gridFamilies.ModifyList(new List<PromoItemBE>());
			}
		}

		/// <summary>
		/// The args are not read, which lets ExitClicked pass null for both. Promotions are
		/// reloaded globally before the window goes away.
		/// </summary>
		protected void onDeleteEvent(object o, DeleteEventArgs args)
		{
			MainWindow.InitializePrintSystem(null);
			GlobalVars.LoadListPromos();
			
			this.Destroy();
		}
		
		protected void ConfigTerminalsClicked(XDctrButtonWT button)
		{
			// currentSale is passed by ref, so the dialog may replace the object as well as change
			// it; SaveClicked reads ShopDescription and TerminalList from whatever currentSale
			// then refers to.
			new SalesPromoTerminalUI(this, ref currentSale);			
		}		
		
		protected void SaveClicked(XDctrButtonWT button)
		{
			try
			{
                SalesPromoBE salesPromo = new SalesPromoBE();
				
                // Convert.ToInt32 throws on empty or non-numeric text; the catch below logs it and
                // shows the failure message.
                salesPromo.Id = Convert.ToInt32(txPromoId.Text);
                salesPromo.Description = txPromoDescription.Text;
                salesPromo.InitialDate = clPromoInitialDate.Value;
                salesPromo.EndDate = clPromoEndDate.Value;
                salesPromo.PromoItems = new List<PromoItemBE>();
                // Family lines are added before item lines, and both come straight from the grids'
                // DocumentList.
                salesPromo.PromoItems.AddRange(gridFamilies.DocumentList);
                salesPromo.PromoItems.AddRange(gridItems.DocumentList);
                salesPromo.ShopDescription = currentSale.ShopDescription;
                salesPromo.TerminalList = currentSale.TerminalList;
				
                // CanSave shows its own message when it refuses, so this branch just returns.
                if (!CanSave(salesPromo))
                {
                    return;
                }
                
                // An existing promotion is deleted and then saved again, which replaces its stored
                // header.
                if (campaignProvider.Get(salesPromo.Id.ToString()) == null)
                    campaignProvider.Save(salesPromo, true);
                else
                {
					campaignProvider.Delete(salesPromo);
                    campaignProvider.Save(salesPromo, true);
                }
				foreach (var item in salesPromo.PromoItems)
                {
					// Each line is stamped with the promotion id before the lookup, so
					// GetPromoItem searches under the right promotion; the second argument to
					// SavePromoItem is true only when no stored line was found.
					item.PromoId = salesPromo.Id;
					if (campaignProvider.GetPromoItem(item.PromoId, item.Id, (int)item.Type) == null)
					{
						campaignProvider.SavePromoItem(item, true);
					}
					else
					{
						campaignProvider.SavePromoItem(item, false);
					}
                }
								
				// The global entry is swapped for the saved object, so later id lookups and
				// CanSave checks see the saved lines and terminals.
				if (GlobalVars.GlobalListCampaign.Any(x => x.Id == salesPromo.Id))
				{
                    GlobalVars.GlobalListCampaign.RemoveAll(z => z.Id == salesPromo.Id);
				}
				GlobalVars.GlobalListCampaign.Add(salesPromo);

				// OnCreate is called for updates as well as for new promotions.
				DataOperationsManager.OnCreate(salesPromo);
				MessageDG.ShowSuccess(this, Constant.ApplicationName, Language.Translate(14253));
				// Clicking Add runs AddPromoClicked, which fetches a new id and blanks the form
				// after each successful save.
				this.btAddPromo.Click();
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(14254));
			}
		}
		
		protected void RemovePromoClicked(XDctrButtonWT button)
		{
			try
			{
				// The lambda below reads currentSale when RemoveAll runs, which is still before
				// the id change replaces it.
				campaignProvider.Delete(currentSale, true);
				SalesPromoBE deletedSale = currentSale;
				
				GlobalVars.GlobalListCampaign.RemoveAll(z => z.Id == currentSale.Id);
				
                // Setting the text fires OnEntryPromoIdChanged, which replaces currentSale.
                txPromoId.Text = (campaignProvider.GetNextFreePromoId()).ToString();
                txPromoDescription.Text = "";
				clPromoInitialDate.Value = todayDate;
				clPromoEndDate.Value = todayDate;
				gridItems.ModifyList(new List<PromoItemBE>());
				gridFamilies.ModifyList(new List<PromoItemBE>());

				// OnDelete receives the deleted promotion, kept aside before the form reset above
				// replaces currentSale.
				DataOperationsManager.OnDelete(deletedSale);
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(14255));
			}
		}
		
		protected void AddPromoClicked(XDctrButtonWT button)
		{
			try
			{
                // Setting the text fires OnEntryPromoIdChanged, which may load a campaign if that
                // id is already in the global list; the lines below blank the fields and
                // currentSale afterwards in either case.
                txPromoId.Text = (campaignProvider.GetNextFreePromoId()).ToString();
                txPromoDescription.Text = "";
				clPromoInitialDate.Value = todayDate;
				clPromoEndDate.Value = todayDate;
				gridItems.ModifyList(new List<PromoItemBE>());
				gridFamilies.ModifyList(new List<PromoItemBE>());
				
				currentSale = new SalesPromoBE();
			}
			catch (Exception ex)
			{
				Log.Write(ex);
			}
		}
		
		/// <summary>
		/// Only the grid changes here; the stored promotion keeps the line until the next save,
		/// which deletes and rewrites the promotion.
		/// </summary>
		protected void RemoveFamilyClicked(XDctrButtonWT button)
		{
			try
			{
				gridFamilies.RemoveDocument();
			}
			catch (Exception ex)
			{
				Log.Write(ex);
			}
		}
		
		protected void AddFamilyClicked(XDctrButtonWT button)
		{
			// Unlike RunAddItem, this path changes only the grid; GlobalListCampaign gets the
			// family line when the promotion is saved.
			SalesPromoAddItemUI adItemdg = new SalesPromoAddItemUI(this, PromoType.Family, currentSale);
			if (adItemdg.Run() == (int) ResponseType.Ok)
			{
				if (gridFamilies.DocumentList.Any(x => x.Id == adItemdg.PromoItem.Id &&  x.Type == adItemdg.PromoItem.Type))
				{
					gridFamilies.DocumentList.RemoveAll(x => x.Id == adItemdg.PromoItem.Id && x.Type == adItemdg.PromoItem.Type);
				}
				gridFamilies.AddDocument(adItemdg.PromoItem);
			}
			adItemdg.Destroy();
			adItemdg.Dispose();
		}
		
		protected void RemoveItemClicked(XDctrButtonWT button)
		{
			try
			{
				// The selected line is removed both from the in-memory campaign with currentSale's
				// id and from the grid, matched by Id and Type.
				PromoItemBE promoItem = gridItems.GetSelectedDocument();
				if (GlobalVars.GlobalListCampaign.Any(x => x.Id == currentSale.Id))
				{
					GlobalVars.GlobalListCampaign.SingleOrDefault(x => x.Id == currentSale.Id).PromoItems.RemoveAll(y => y.Id == promoItem.Id && y.Type == promoItem.Type);
				}
				gridItems.RemoveDocument();
			}
			catch (Exception ex)
			{
				Log.Write(ex);
			}
		}
		
		protected void AddItemClicked(XDctrButtonWT button)
		{
			SalesPromoAddItemUI adItemdg = new SalesPromoAddItemUI(this, PromoType.Item, currentSale);
			RunAddItem(adItemdg);
		}
		
		protected void ExitClicked(XDctrButtonWT button)
		{
            // Goes through the same path as closing the window, so promotions are reloaded before
            // it is destroyed.
            this.onDeleteEvent(null, null);
		}
		#endregion
		
		/// <summary>
		/// Refuses the save when another promotion still running at the session date, other than
		/// this one, starts on or before this promotion's end and ends on or after its start, shares
		/// at least one terminal, and
		/// lists the same product or group (same Id and Type). Promotions ending on or before the
		/// session date skip the check entirely. Returns true when an exception is thrown, so a
		/// failed check never blocks the save.
		/// </summary>
		private bool CanSave(SalesPromoBE currentPromo)
		{
			// Example: session day 10, this promotion days 5 to 20. Another promotion on days 1 to
			// 12 is checked, but one on days 1 to 9 is not, because it ended before the session
			// day.
			var result = true;
			PromoType? conflictType = null;
            try
            {
                // Reads the calendar, which holds the same value SaveClicked copied into
                // currentPromo.EndDate.
                if (clPromoEndDate.Value > GlobalVars.GlobalXConfigBE.SessionDate)
                {
                    // The other promotion must still be running at the session date and its dates
                    // must overlap this promotion's dates.
                    var items = GlobalVars.GlobalListCampaign.Where(x => x.EndDate >= GlobalVars.GlobalXConfigBE.SessionDate &&
                                                                         x.EndDate >= currentPromo.InitialDate &&
                                                                         x.InitialDate <= currentPromo.EndDate &&
                                                                        !x.Id.Equals(currentPromo.Id)).ToList();
                    foreach (var item in items)
                    {
                        // Terminals are compared with the element type's default equality;
                        // promotions with no shared terminal never conflict, even with identical
                        // lines.
                        if (currentPromo.TerminalList.Intersect(item.TerminalList).Any())
                        {
                            // The first shared line stops both loops, so conflictType records only
                            // that one line's Type.
                            foreach (var i in item.PromoItems)
                            {
                                if (currentPromo.PromoItems.Any(x => x.Id == i.Id && x.Type == i.Type))
                                {
                                    conflictType = i.Type;
                                    result = false;
                                    break;
                                }
                            }
                            if (result == false)
                            {
                                break;
                            }
                        }
                    }
                    if (result == false)
                    {
                        // The warning is shown only for Family or Item; for any other Type the
                        // save is still refused, but with no message.
                        if (conflictType == PromoType.Family || conflictType == PromoType.Item)
                        {
                            MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(224));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
			return result;
		}
		
		/// <summary>
		/// Adding a line whose Id and Type already exist replaces it rather than adding a
		/// duplicate. Item row editing and Add Item route here, so lines go to the item grid.
		/// </summary>
		private void RunAddItem(SalesPromoAddItemUI adItemdg)
		{
			if (adItemdg.Run() == (int) ResponseType.Ok)
			{
				// The grid is searched before the new line is added, so an edited line keeps one
				// row instead of two.
				if (gridItems.DocumentList.Any(x => x.Id == adItemdg.PromoItem.Id && x.Type == adItemdg.PromoItem.Type))
				{
					gridItems.DocumentList.RemoveAll(x => x.Id == adItemdg.PromoItem.Id && x.Type == adItemdg.PromoItem.Type);
				}
				gridItems.AddDocument(adItemdg.PromoItem);
				// When the promotion is already in the global list, its in-memory PromoItems
				// receive the same replacement before any save.
				if (GlobalVars.GlobalListCampaign.Any(x => x.Id == currentSale.Id ))
				{
					if (GlobalVars.GlobalListCampaign.SingleOrDefault(x => x.Id == currentSale.Id).PromoItems.Any(x => x.Id == adItemdg.PromoItem.Id && x.Type == adItemdg.PromoItem.Type))
					{
						GlobalVars.GlobalListCampaign.SingleOrDefault(x => x.Id == currentSale.Id).PromoItems.RemoveAll(x => x.Id == adItemdg.PromoItem.Id && x.Type == adItemdg.PromoItem.Type);
					}
					GlobalVars.GlobalListCampaign.SingleOrDefault(x => x.Id == currentSale.Id).PromoItems.Add(adItemdg.PromoItem);
				}
			}
			adItemdg.Destroy();
			adItemdg.Dispose();
			// Redraws the window after the dialog is destroyed so the updated grid is shown.
			ShowAll();
		}
	}
}
