/*
 * Holds a list of menu compositions and, when built from one, creates a MenuListItemWT row for
 * each item in order, showing its quantity.
 */
using RalnoRa.Entities;
using System.Collections.Generic;
using Gtk;
using XRest;
namespace XRest
{
	public class MenuListAdapter
	{
		public List<MenuCompositionBE> Data{
			get {
				return data;
			}
			set {
				data = value;
			}
		}

		public List<MenuListItemWT> List{
			get {
				return itemList;
			}
			set {
				itemList = value;
			}
		}

		private List<MenuCompositionBE> data = new List<MenuCompositionBE> ();
		private List<MenuListItemWT> itemList = new List<MenuListItemWT>();

		public MenuListAdapter ()
		{

		}

		public MenuListAdapter (List<MenuCompositionBE> mData)
		{
			this.data = mData;
			int index = 0;
			foreach (MenuCompositionBE item in data) {
				index++;
				MenuListItemWT itemWT;
				// With the 1-based index, the first and tenth items get false as the row's first
				// constructor argument; every other item gets true.
				if(index == 1 || index == 10)
					itemWT = new MenuListItemWT (false,item);
                else
				    itemWT = new MenuListItemWT (true,item);
				// Each row shows its composition's quantity, set as text on the row's Quantity
				// widget.
				itemWT.Quantity.Text = item.MenuQuantity.ToString();
				itemList.Add (itemWT);
			}
		}
	}
}
