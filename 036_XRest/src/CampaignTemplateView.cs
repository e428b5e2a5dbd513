/*
 * Provides a widget that edits the items of a CampaignTemplate in two notebook tabs, one for
 * single items and one for families, each with a grid and add and remove buttons. The constructor
 * builds the layout, then splits the template's existing CampaignItems by Type into the two grids.
 * Adding and editing run a SalesPromoAddItemUI dialog. On Accept, entries with the same Id and
 * Type are dropped from the grid and from the template list, and then the returned item is added
 * to both. The template's CampaignItems list is changed directly, so the caller's object holds
 * each edit as it is made.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
	public class CampaignTemplateView : BinContainer
	{
		private CampaignTemplate _campaignTemplate;
		
		private DateTime todayDate = Function.GetSessionDateTime();
		
		/// <summary>
		/// Parent window, used as the parent of every add or edit dialog.
		/// </summary>
		private Window container;
		private VBox mainVBox;
		private HBox itemButtons;
		private HBox familyButtons;
		private NotebookXD promoBook;
		private VBox itemVBox;
		private VBox familyVBox;
		private DataGridList<PromoItemBE> gridItems;
		private DataGridList<PromoItemBE> gridFamilies;
		private XDctrButtonWT btAddItem;
		private XDctrButtonWT btRemoveItem;
		private XDctrButtonWT btAddFamily;
		private XDctrButtonWT btRemoveFamily;

		public CampaignTemplateView(Window parentWindow, CampaignTemplate campaignTemplate)
		{
            _campaignTemplate = campaignTemplate;
            Build(parentWindow);
            // When the template has no item list, both grids are left empty.
            if (_campaignTemplate.CampaignItems != null)
            {
                gridItems.ModifyList(_campaignTemplate.CampaignItems.Where(i => i.Type == PromoType.Item).ToList());
                gridFamilies.ModifyList(_campaignTemplate.CampaignItems.Where(i => i.Type == PromoType.Family).ToList());
            }
		}

		private void Build(Window parent)
		{
            // Any exception while building is written to the log and not rethrown.
            try
            {
                container = parent;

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

                // Both grids use the same columns. The new-price column uses an N format with the
                // currency's item decimal places, so 2 places gives N2.
                gridItems = new DataGridList<PromoItemBE>(
                    new List<PromoItemBE>(),
                    new string[]
                    {
                        Language.Translate(13051) +",Id,right,100",
                        Language.Translate(70)    +",DescriptionHolder,left,350",
                        Language.Translate(37075) + ",DiscountType,left,100",
                        Language.Translate(10761) + ",PriceLine,left,100",
                        Language.Translate(10303) + ",NewPriceHolder,left,100,N" + GlobalVars.GlobalCurrency.DecimalItemPlaces.ToString(),
                        Language.Translate(10302) + ",Quantity,right,100,N3",
                        Language.Translate(13501) + ",Percentage,right,0,N2"
                    });
                // Activating a row reopens the add dialog, filled with that row's values, for
                // editing.
                gridItems.RowActivated += OnDataGridItemsRowActivated;
                itemVBox.PackStart(gridItems, true, true, 0);
                itemVBox.PackStart(itemButtons, false, false, 0);

                gridFamilies = new DataGridList<PromoItemBE>(
                    new List<PromoItemBE>(),
                    new string[]
                    {
                        Language.Translate(13051) +",Id,right,100",
                        Language.Translate(70)    +",DescriptionHolder,left,350",
                        Language.Translate(37075) + ",DiscountType,left,100",
                        Language.Translate(10761) + ",PriceLine,left,100",
                        Language.Translate(10303) + ",NewPriceHolder,left,100,N" + GlobalVars.GlobalCurrency.DecimalItemPlaces.ToString(),
                        Language.Translate(10302) + ",Quantity,right,100,N3",
                        Language.Translate(13501) + ",Percentage,right,0,N2"
                    });
                gridFamilies.RowActivated += OnGridFamiliesRowActivated;
                familyVBox.PackStart(gridFamilies, true, true, 0);
                familyVBox.PackStart(familyButtons, false, false, 0);

                // Tab order is items first, then families.
                promoBook = new NotebookXD();
                promoBook.AddNewTab(Language.Translate(900), null, itemVBox);
                promoBook.AddNewTab(Language.Translate(4142), null, familyVBox);
                mainVBox = new VBox(false, 5);
                mainVBox.HeightRequest = 330;
                mainVBox.WidthRequest = 990;
                mainVBox.PackStart(promoBook, true, true, 0);
                this.Add(mainVBox);
            } 
            catch(Exception e) { 
                Log.Write(e);
            }
        }

		protected void OnGridFamiliesRowActivated(object o, RowActivatedArgs args)
		{
			PromoItemBE selectedItem = gridFamilies.GetSelectedDocument();
			// Activation without a selection does nothing.
			if (selectedItem == null) return;
			// Family rows pass 0 as the last argument, where item rows pass their FixedPrice.
			var adItemdg = new SalesPromoAddItemUI(container,
			                                       PromoType.Family,
			                                       selectedItem.Id,
			                                       selectedItem.Percentage,
			                                       selectedItem.Quantity,
			                                       selectedItem.AfterQuantity,
			                                       selectedItem.DiscountType,
			                                       selectedItem.PriceLine,
			                                       0.0M);
			// The families grid is passed explicitly; without it, RunAddItem would use the item
			// grid.
			RunAddItem(adItemdg, gridFamilies);
		}

		protected void OnDataGridItemsRowActivated(object o, RowActivatedArgs args)
		{
			PromoItemBE selectedItem = gridItems.GetSelectedDocument();
			if (selectedItem == null) return;
			var adItemdg = new SalesPromoAddItemUI(container, 
			                     PromoType.Item, 
			                     selectedItem.Id,
			                     selectedItem.Percentage,
			                     selectedItem.Quantity,
			                     selectedItem.AfterQuantity,
			                     selectedItem.DiscountType,
			                     selectedItem.PriceLine,
			                     selectedItem.FixedPrice
			                     );
			RunAddItem(adItemdg);
		}

		protected void RemoveFamilyClicked (XDctrButtonWT button)
		{
			try {
				
				// The selection is read before RemoveDocument so the same object can then be taken
				// out of CampaignItems.
				var item = gridFamilies.GetSelectedDocument();
				gridFamilies.RemoveDocument ();
				if (item != null)
				{
					_campaignTemplate.CampaignItems.Remove(item);
				}
			}
			catch(Exception e) { 
				// Errors are logged, not rethrown.
				Log.Write(e);
			}
		}

		protected void AddFamilyClicked (XDctrButtonWT button)
		{
			// Same flow as RunAddItem on the families grid, but without the final ShowAll.
			var adItemdg = new SalesPromoAddItemUI (container, PromoType.Family, true);
            if (adItemdg.Run() == (int)ResponseType.Accept) {
                if (gridFamilies.DocumentList.Any(x => x.Id == adItemdg.PromoItem.Id && x.Type == adItemdg.PromoItem.Type))
                {
                    gridFamilies.DocumentList.RemoveAll(x => x.Id == adItemdg.PromoItem.Id && x.Type == adItemdg.PromoItem.Type);
                    // ToList copies the matches first, because removing from CampaignItems while
                    // enumerating it would throw.
                    foreach (var old in _campaignTemplate.CampaignItems.Where(x => x.Id == adItemdg.PromoItem.Id && x.Type == adItemdg.PromoItem.Type).ToList())
                        _campaignTemplate.CampaignItems.Remove(old);
                }
                gridFamilies.AddDocument (adItemdg.PromoItem);
                // The replaced entry is removed from both the grid and CampaignItems, so the
                // template list keeps only the new one.
                _campaignTemplate.CampaignItems.Add(adItemdg.PromoItem);
            }
			// The dialog is destroyed and disposed whatever its response.
			adItemdg.Destroy();
			adItemdg.Dispose();
		}

		protected void RemoveItemClicked (XDctrButtonWT button)
		{
            try
            {
                // Captured before removal so the matching CampaignItems entry can be removed as
                // well.
                var item = gridItems.GetSelectedDocument();
                gridItems.RemoveDocument ();
                if (item != null)
                {
                    _campaignTemplate.CampaignItems.Remove(item);
                }
            }
            catch (Exception e)
            {
                Log.Write(e);
            }
		}

		protected void AddItemClicked (XDctrButtonWT button)
		{
			// Opens an empty item dialog; RunAddItem then defaults to the item grid.
			var adItemdg = new SalesPromoAddItemUI (container, PromoType.Item, true);
			RunAddItem(adItemdg);
		}

		private void RunAddItem(SalesPromoAddItemUI adItemdg, DataGridList<PromoItemBE> grid = null)
		{
			// A null grid means the item grid.
			grid = grid ?? gridItems;
            if (adItemdg.Run() == (int)ResponseType.Accept)
            {
                // Replacing by Id and Type keeps one entry per pair. If the grid holds item 7 and
                // the dialog returns item 7, the old row and its CampaignItems entry are removed
                // before the new one is added.
                if (grid.DocumentList.Any(x => x.Id == adItemdg.PromoItem.Id && x.Type == adItemdg.PromoItem.Type))
                {
                    grid.DocumentList.RemoveAll(x => x.Id == adItemdg.PromoItem.Id && x.Type == adItemdg.PromoItem.Type);
                    // ToList materialises the matches so CampaignItems can be modified inside the
                    // loop.
                    foreach (var old in _campaignTemplate.CampaignItems.Where(x => x.Id == adItemdg.PromoItem.Id && x.Type == adItemdg.PromoItem.Type).ToList())
                        _campaignTemplate.CampaignItems.Remove(old);
                }

                grid.AddDocument(adItemdg.PromoItem);
                _campaignTemplate.CampaignItems.Add(adItemdg.PromoItem);
            }
			adItemdg.Destroy();
            adItemdg.Dispose();
			// ShowAll makes the view and any newly created children visible after the grid
			// changes.
			ShowAll();
		}
	}
}
