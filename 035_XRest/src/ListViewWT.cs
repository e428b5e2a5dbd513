/*
 * A scrollable, single-selection list of script rows built on a Gtk Fixed container. Fill packs
 * each row from a ScriptAdapter into a VBox, which sits inside a Viewport inside a ScrolledWindow.
 * Add, Remove and Clear keep the adapter's Data and List in step with the packed widgets, so the
 * same index refers to a record and its row. Clicking a row turns it light blue and resets the
 * previously selected row to white.
 */
using System.Collections.Generic;
using RalnoRa.Entities;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils;


using Gtk;
using Gdk;

namespace XRest
{
	public class ListViewWT : Fixed
	{
		
		ScriptAdapter adapter = new ScriptAdapter();
		EventBox selectedItem=new EventBox();
		ScrolledWindow theContainer=new ScrolledWindow();
		Viewport vScroll = new Gtk.Viewport();
		VBox theList =new VBox();
		int width;
		int height;
		/// <summary>
		/// Static, so it is shared by all instances; it holds the row most recently added or
		/// removed.
		/// </summary>
		public static  EventBox pending=new EventBox();

		public EventBox Selected {
			get{ return selectedItem; }
			set{ selectedItem = value; }
		}

		public ScriptAdapter Adapter {
			get {
				return adapter;
			}
			set {
				adapter = value;
			}
		}

		public ListViewWT ()
		{
			
			width = 100;
			height = 100;
			
		}

		public void Fill (ScriptAdapter ma)
		{
			adapter = ma;
			foreach (EventBox row in adapter.List) {
				selectionWork (row);
				packRow (row);
			}
			vScroll.Add (theList);
			// The scrolled window is sized to this widget's own size request at the time Fill
			// runs.
			this.GetSizeRequest (out width,out height);
			vScroll.ModifyBg(StateType.Normal, new Gdk.Color(255, 255, 255));
			theContainer.Name="ScroolBarLarge2";
			theContainer.VScrollbar.WidthRequest=ViewUtils.scale(40);
			theContainer.WidthRequest=width;
			theContainer.HeightRequest=height;
			theContainer.HscrollbarPolicy=PolicyType.Never;
			theContainer.Add (vScroll);
			this.Add (theContainer);
			ShowAll ();
		}

		void selectionWork (EventBox w)
		{	
			// The sender is cast to ScriptItemWT, so every row passed in must be a ScriptItemWT.
			w.ButtonReleaseEvent+=delegate(object o, ButtonReleaseEventArgs args) {
				((ScriptItemWT)o).ModifyBg(StateType.Normal, new Gdk.Color(160, 200, 255));
				if(selectedItem != o && selectedItem!=null)
					selectedItem.ModifyBg(StateType.Normal, new Gdk.Color(255, 255, 255));
				selectedItem = (ScriptItemWT)o;
			};
			
		}

		void packRow (EventBox w)
		{
			theList.PackStart (w, false, true, 0);

		}

		public void Clear ()
		{
			
			adapter.List.Clear ();
			adapter.Data.Clear ();
			// Both adapter lists are emptied before the widgets are removed, while selectedItem
			// keeps whatever it pointed to.
			foreach (Widget w in theList.AllChildren) {
				theList.Remove (w);
			}
		}
		   
		public void Add (TimedScriptBE item)
		{
			adapter.Data.Add(item);
			ScriptItemWT row=new ScriptItemWT(item);
			adapter.List.Add(row);
			pending=row;
			selectionWork (pending);
			packRow (pending);
			// Moving the adjustment to its upper bound scrolls toward the bottom, where the new
			// row was packed.
			theContainer.Vadjustment.Value =theContainer.Vadjustment.Upper;
			pending.ModifyBg(StateType.Normal, new Gdk.Color(160, 200, 255));
			if(selectedItem != pending && selectedItem!=null)
				selectedItem.ModifyBg(StateType.Normal, new Gdk.Color(255, 255, 255));
			selectedItem = pending;
		}

		public void Remove (ScriptItemWT item)
		{
			item.Item.RunThread.Dispose();
			// Finds the row by reference and uses the same index for Data and List, which relies
			// on the two lists staying parallel. If the row is absent the index is -1 and RemoveAt
			// throws.
			int index = adapter.List.FindIndex (row => row == item);
			adapter.Data.RemoveAt (index);
			adapter.List.RemoveAt (index);
			pending = item;
			theList.Remove (item);
			selectedItem = null;
		}

		public void Refresh(){
			ShowAll ();
		}



	}
}
