/*
 * Shows order lines as a scrollable stack of row widgets with single-row highlight selection. The
 * adapter's List of row widgets and Data of MenuCompositionBE entries stay aligned by index, so
 * each insert or removal here changes both at the same position. Add either merges a groupable
 * item into an existing row's quantity or inserts a new row right after the last row with the same
 * ItemOrder, keeping complements under their item. The selected row is painted light blue and the
 * previous one white.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using Gdk;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace XRest
{
public partial class ListViewWT : Fixed	{
	public delegate void RowSelectionChangedHandler(MenuListItemWT selectedItem, EventArgs args);
	public event RowSelectionChangedHandler RowSelectionChanged;

	private MenuListAdapter adapter= new MenuListAdapter();
	EventBox selectedItem = new EventBox();
	public EventBox Selected{
		get{return selectedItem;}
		set{selectedItem = value;}
	}
	public MenuListAdapter Adapter{		
		get{return adapter;}
		set{adapter = value;}
	}

	ScrolledWindow theContainer = new ScrolledWindow();
	/// <summary>
	/// Static, so every list view shares it: the row most recently added or removed.
	/// </summary>
	public static EventBox pending = new EventBox();
	Viewport vScroll = new Viewport();
	VBox theList = new VBox();	
	int width, height;

	public ListViewWT(){
		width = 100;
		height = 100;
	}
	
	/// <summary>
	/// The scrolled area takes this widget's size request, with horizontal scrolling off.
	/// </summary>
	public void Fill(MenuListAdapter ma){
		this.adapter = ma;
		foreach(EventBox w in adapter.List){
			selectionWork(w);
			packRow(w);
		}
		
		vScroll.Add(theList);
		this.GetSizeRequest(out width, out height);
		vScroll.ModifyBg(StateType.Normal, new Gdk.Color(255,255,255));
		theContainer.Name = "ScroolBarLarge2";
		theContainer.VScrollbar.WidthRequest = ViewUtils.scale(40);
		theContainer.WidthRequest = width;
		theContainer.HeightRequest = height;
		theContainer.HscrollbarPolicy = PolicyType.Never;
		theContainer.Add(vScroll);
		Add(theContainer);		
		ShowAll();		

	}
	
	/// <summary>
	/// The click passes its own args on to RowSelectionChanged.
	/// </summary>
	private void selectionWork (EventBox w){
		((Widget)w).ButtonReleaseEvent+= delegate(object o, ButtonReleaseEventArgs args) {
			((Widget)((MenuListItemWT)o)).ModifyBg(StateType.Normal, new Gdk.Color(160,200,255));
			if(selectedItem!=((MenuListItemWT)o) && selectedItem!= null){
				((Widget)selectedItem).ModifyBg(StateType.Normal, new Gdk.Color(255,255,255));	
			}
			selectedItem =((MenuListItemWT)o);	
			if(RowSelectionChanged!= null){
				RowSelectionChanged(((MenuListItemWT)o), args);
			}
		};
	}

	private void packRow (EventBox w){
		theList.PackStart(w, false, true, 0);	
	}	
	
	public void Clear(){
		adapter.List.Clear();
		adapter.Data.Clear();
		foreach(Widget child in theList.AllChildren){
			theList.Remove(child);
			
		}
	}
	
	/// <summary>
	/// Merging needs a Data entry with the same ItemId and ItemOrder and an empty complements list,
	/// so the first such item still gets a new row.
	/// </summary>
	public void Add(MenuCompositionBE item, bool isSub){
		if (item != null && item.IsGroupable && !HasAssociatedComplements(item)) {
			UpdateExistingItem(item, item.MenuQuantity);
			return;
		}

    	AddNewItem(item, isSub);
	}

	private void UpdateExistingItem(MenuCompositionBE existingItem, int quantityToAdd)
	{
	    // If no row matches, the quantity is not added anywhere.
	    MenuListItemWT listItem = adapter.List.FirstOrDefault(i =>
	        i.Item.ItemId == existingItem.ItemId && 
	        i.Item.ItemOrder == existingItem.ItemOrder &&
	        i.Item.ComplementsList?.Count == 0);

	    if (listItem != null)
	    {
	        listItem.Item.MenuQuantity += quantityToAdd;
	        UpdateItemLabels(listItem);
	    }
	}

	public void AddNewItem(MenuCompositionBE item, bool isSub){
	    bool isLast = true;
	    // Example: ItemOrders [1,1,2] and a new order-1 item give index 1, so it goes in at 2 and
	    // isLast is false; with no match it is appended.
	    int lastComplementIndex = adapter.Data.FindLastIndex(i => i.ItemOrder == item.ItemOrder);

	    if(lastComplementIndex < 0){
	        lastComplementIndex = adapter.Data.Count - 1;
	    }

	    if(lastComplementIndex != (adapter.Data.Count-1)){
	        isLast = false;
	    }

	    adapter.Data.Insert(lastComplementIndex+1, item);

	    MenuListItemWT newItem;

	    if(item.IsItemObservation() || IsItemComplementFromSubItem(item, adapter.Data))
	    {
	        newItem = new UI_Widget.MenuListItemObservationWT(item);
	    }
	    else
	    {
	        newItem = new MenuListItemWT(isSub, item);
	        UpdateItemLabels(newItem);
	    }

	    adapter.List.Insert(lastComplementIndex+1, newItem);
	    pending = newItem;
	    selectionWork(pending);
	    packRow(pending);	

		// PackStart put the row at the end, so it is moved to match the adapter position.
		if(!isLast){
			((Box)theList).ReorderChild(pending, lastComplementIndex+1);
		}

		// The new row becomes the selection without RowSelectionChanged being raised.
		theContainer.Vadjustment.Value = theContainer.Vadjustment.Upper;
		((Widget)pending).ModifyBg(StateType.Normal, new Gdk.Color(160,200,255));
		if(selectedItem!=pending && selectedItem!= null){
			((Widget)selectedItem).ModifyBg(StateType.Normal, new Gdk.Color(255,255,255));
		}
		selectedItem = pending;
	}


	/// <summary>
	/// selectedItem may be null, for example just after Remove.
	/// </summary>
	public void SetSelected(int line){
		// Out-of-range lines are ignored.
		if(line >= 0 && line < adapter.List.Count){
			if(selectedItem != null){
				((Widget)selectedItem).ModifyBg(StateType.Normal, new Gdk.Color(255,255,255));
			}
			selectedItem = adapter.List[line];
			((Widget)selectedItem).ModifyBg(StateType.Normal, new Gdk.Color(160,200,255));
			if(RowSelectionChanged!= null){
				RowSelectionChanged((MenuListItemWT)selectedItem, new EventArgs());
			}						
		}
	}
	
	public void Remove(MenuListItemWT item){
		// The item must be listed, since an index of -1 makes RemoveAt throw.
		int index = adapter.List.FindIndex(p => p == item);
		adapter.List.RemoveAt(index);
		adapter.Data.RemoveAt(index);
		pending = item;
		theList.Remove(item);
		this.selectedItem = null;
	}
	
	public void Refresh(){
		ShowAll();	
	}	
}

public partial class ListViewWT
{
    /// <summary>
    /// Returns the nearest row above the observation row that is not an observation row: rows [A,
    /// obs, B, obs2] and obs2 give B; an unlisted observation gives null.
    /// </summary>
    public MenuListItemWT GetMenuItemFromComplement(UI_Widget.MenuListItemObservationWT observationItem)
    {
        int obsIndex = this.Adapter.List.FindIndex(x => x == observationItem); 
        
        for(int i = (adapter.List.Count-1); i >=0; i--)
        {
            MenuListItemWT tempItem = adapter.List[i];
            int tempItemIndex = this.Adapter.List.FindIndex(x => x == tempItem); 
            if(obsIndex > tempItemIndex && !(tempItem is UI_Widget.MenuListItemObservationWT))
                return tempItem;

        }
        return null;
    }

    /// <summary>
    /// Walks upward past observations and complement-type items to the first item with complements,
    /// and returns true when the item lies within that item's next ComplementsList.Count positions:
    /// index 3 and an item at 1 with 2 complements give 1 + 2 = 3 &gt;= 3. Any other item, or
    /// reaching the top, gives false.
    /// </summary>
    public bool IsItemComplementFromSubItem(MenuCompositionBE item, List<MenuCompositionBE> itemList)
    {
        int idx1 = itemList.IndexOf(item);
        if(idx1 <= 0) return false;

        for(int i = idx1 - 1; i >= 0; i--)
        {
            var previousItem = itemList[i];
            var previousItemInfo = GlobalVars.GlobalListItemBE.FirstOrDefault(x=>x.KeyId == previousItem.ItemId);
            var complements = previousItem.ComplementsList;
            
            if(complements != null && complements.Count > 0)
            {
                //complement group
                int idx2 = previousItem.ComplementsList.Count;
                if((i + idx2) >= idx1)
                {
                    return true; //contains
                }   
            }
            else if(previousItem.IsItemObservation() || previousItemInfo?.ItemType == (int)ItemType.Complement || previousItemInfo?.ItemType == (int)ItemType.ComplementScreen)
            {
                continue;//keep going
            }
            else
            {
                return false;//item is not any of the above
            }
        }
        return false;
    }

    // A helper to check if SubItem has Complements
    private bool HasAssociatedComplements(MenuCompositionBE subItem)
    {
        // First, check the item itself.
        if (subItem.ComplementsList?.Count > 0)
        {
            return true;
        }

        // False as soon as a matching entry has an empty complements list; true when none matches
        // or their lists are null.
        var itemsWithSameOrder = adapter.Data.Where(i => i.ItemOrder == subItem.ItemOrder && i.ItemId == subItem.ItemId);

        foreach (var item in itemsWithSameOrder)
        {
            if (item.ComplementsList?.Count == 0)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Example: quantity 3 at price 2.5 shows "3 x 2.50" and "7.50".
    /// </summary>
    public void UpdateItemLabels(MenuListItemWT item) {
        item.Quantity.LabelProp = string.Format("{0} x {1:0.00}",item.Item.MenuQuantity,item.Item.ItemPrice);
        item.Price.LabelProp = ((decimal)item.Item.MenuQuantity * item.Item.ItemPrice).ToString("0.00");
        Refresh();
    }

    /// <summary>
    /// GetRange throws before anything is removed when the range does not fit.
    /// </summary>
    public void RemoveRange(int index, int count){
        var subList = adapter.List.GetRange(index, count);

        foreach(MenuListItemWT item in subList){
            pending = item;
            theList.Remove(item);
            this.selectedItem = null;
        }
        adapter.List.RemoveRange(index,count);
        adapter.Data.RemoveRange(index,count);
        // The row above the removed range is selected when there is one.
        if(index >= 1){
            selectedItem = adapter.List[index - 1];
            SetSelected(index - 1);
        }
    }
}
}
