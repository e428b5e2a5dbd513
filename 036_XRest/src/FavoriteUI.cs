/*
 * Edits the set of favorite items in a dialog. LoadData fills listFavorites with the items flagged
 * IsFavorite in GlobalListItemBE and binds it to the grid. Add picks a KeyId through ItemSearchUI
 * and appends it unless it is already present; Delete removes the selected row through the grid;
 * both raise ListChanged. Nothing is stored until OK, which first clears and saves the flag on
 * every current global favorite and then sets and saves it for each item in listFavorites. Two
 * more buttons edit the stored favorites visibility settings and open the display settings window.
 */
using System;
using System.Linq;
using Gtk;

using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Data;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using System.Collections.Generic;


namespace XRest
{
	public class FavoriteUI : Gtk.Dialog
	{	
		private int width;
		private int height;
		
		private Gtk.Fixed 	fixedBack;
		private Gtk.VBox 		vboxMain;
		
		private Window mainWindow = null;
		
		private Entry entryId;
		private Entry entryPhone;
		private Entry entryDescription;
		
		/// <summary>
		/// Raised with a null argument after each add or delete, before anything is saved.
		/// </summary>
		public EventHandler ListChanged = null;
		
		public List<RalnoRa.Entities.ItemBE> listFavorites = null;

        public XDctrGridView<RalnoRa.Entities.ItemBE> gridFavorites;
		
		public FavoriteUI (string title, Window parent, DialogFlags flags, params object[] button_data) : base(title, parent, flags, button_data)
		{
			mainWindow = parent;
			Parent = parent;
	
			width = ViewUtils.scale(695);
			height = ViewUtils.scaleHeight(460);
			
			
			
			MyBuild();
			ShowAll();	
			KeyReleaseEvent += DeliveryBlackListUI_KeyReleaseEvent;
		}
		
		/// <summary>
		/// Enter moves focus to the next widget, so the fields can be stepped through from the
		/// keyboard.
		/// </summary>
		void DeliveryBlackListUI_KeyReleaseEvent (object o, KeyReleaseEventArgs args)
		{
			// troca foco entre as caixas de texto
			if(args.Event.Key == Gdk.Key.Return)
				Focus = WidgetUtil.GetNextFocusObject(this);	
		}
		
     		
		protected virtual void MyBuild ()
		{
			WidthRequest = width;
			HeightRequest = height;
			
			Name = "XRest.FavoriteUI";
			WindowPosition = WindowPosition.CenterAlways;
			Decorated = false;
				
			// The dialog's built-in VBox is renamed and then removed, and a Fixed with a painted
			// background takes its place as the content.
			Gtk.VBox dialog1_VBox = VBox;
			dialog1_VBox.Name = "dialog1_VBox";
			dialog1_VBox.BorderWidth = 2;
			Remove (dialog1_VBox);
			
			fixedBack = new Fixed();
			fixedBack.WidthRequest = width;
			fixedBack.HeightRequest = height;
			fixedBack.Name = "fixedBack";
			fixedBack.HasWindow = false;
			
			SkinUtilsUI.Background.SetFixedBackgroundColor(fixedBack, width, height);
						
			vboxMain =  new Gtk.VBox();
			vboxMain.Spacing = 6;
			vboxMain.BorderWidth = 15;
			vboxMain.SetSizeRequest(width, height);
			
			Add (fixedBack);
			
			fixedBack.Put (vboxMain, 0, 0);
			
			
			AddComponents();
			
			
			if(Child != null)
				Child.ShowAll();

			Add (vboxMain);
			
			DefaultWidth = width;
			DefaultHeight = height;
			
			ShowAll();
			// The data loads last, after the grid exists and the dialog has been shown.
			LoadData();
		}
		
		private void AddComponents()
		{
			Fixed fixedComponents = new Fixed();
			fixedComponents.WidthRequest = width;
			fixedComponents.HeightRequest = height;
			
			VBox vBox = new VBox();
			
			Label title = new Label(Language.Translate(40715));
			title.SetAlignment(0.0f, 0.5f);
			title.HeightRequest = 40;
			
			title.ModifyFont(Pango.FontDescription.FromString("Sans bold 12"));
			title.ModifyFg (Gtk.StateType.Normal, new Gdk.Color(255, 255, 255));
			
            // This empty list only seeds the grid; LoadData replaces it with the current
            // favorites.
            listFavorites = new List<ItemBE>();


            // CanFilter turns on the grid's own filtering, and the column captions come from
            // translated text.
            XDctrGridView.settings settings = new XDctrGridView.settings { CanFilter = true };
            List<XDctrGridViewColumn.Settings> columns = new List<XDctrGridViewColumn.Settings>();
            columns.Add(new XDctrGridViewColumn.Settings("Id", null, null, true, false) { Caption = Language.Translate(37029) });
            columns.Add(new XDctrGridViewColumn.Settings("Description", null, null, true, false) { Caption = Language.Translate(4028) });

            gridFavorites = new XDctrGridView<ItemBE>(this.listFavorites, settings, columns);

            Frame frame = new Frame();
            frame.Add(gridFavorites);
            frame.HeightRequest = ViewUtils.scaleHeight(330);
            frame.WidthRequest = ViewUtils.scale(620);

            HBox hBoxButtons = new HBox();

            XDctrButtonWT button = new XDctrButtonWT(ButtonType.Add);
            button.Clicked += OnButtonAddClicked;
            hBoxButtons.PackStart(button, false, false, 0);

            button = new XDctrButtonWT(ButtonType.Delete);
            button.Clicked += OnButtonDeleteClicked;
            hBoxButtons.PackStart(button, false, false, 5);

			//Button Visibilidade 
            XDctrButtonWT visButton = new XDctrButtonWT(ButtonType.TextButtonM);
            visButton.Text = "Visibilidade";
            visButton.Clicked += VisButton_Clicked;
            hBoxButtons.PackStart(visButton, false, false, 0);

			XDctrButtonWT skinButton = new XDctrButtonWT(ButtonType.TextButtonM);
			skinButton.Text = Language.Translate(2036);
			skinButton.Clicked += SkinButton_Clicked;
			hBoxButtons.PackStart(skinButton, false, false, 5);

			button = new XDctrButtonWT(ButtonType.Cancel);
            button.Clicked += this.OnButtonExitClicked;
            hBoxButtons.PackEnd(button, false, false, 0);

            button = new XDctrButtonWT(ButtonType.Ok);
            button.Clicked += OnButtonSaveClicked;
            hBoxButtons.PackEnd(button, false, false, 5);

            vBox.PackStart(title, false, false, 3);
            vBox.PackStart(frame, false, false, 3);
            vBox.PackStart(hBoxButtons, false, false, 3);
            fixedComponents.Put(vBox, 0, 0);
            vboxMain.PackStart(fixedComponents, true, true, 0);
		}

        private void VisButton_Clicked(XDctrButtonWT button)
        {
            FavoritesVisibility favoritesVisibility = new FavoritesVisibility();
            ConfigProvider configurationProvider = new ConfigProvider();
            // Get fills the settings object from stored configuration, so both prompts start from
            // the saved values.
            configurationProvider.Get(favoritesVisibility);

            RequestItem<bool> famixVisibility = new RequestItem<bool>(Language.Translate(38299), favoritesVisibility.FamixVisibility);
            RequestItem<bool> delivery = new RequestItem<bool>(Language.Translate(38301), favoritesVisibility.DeliveryVisibility);

            // Only on confirmation are the two answers copied back, saved and acknowledged; if the
            // prompt is cancelled, the stored settings stay unchanged.
            if (MessageDispatcher.RequestData(Language.Translate(38238), ViewUtils.scale(400), ViewUtils.scaleHeight(250), famixVisibility, delivery))
            {
                favoritesVisibility.DeliveryVisibility = delivery.Value;
                favoritesVisibility.FamixVisibility = famixVisibility.Value;

                configurationProvider.Save(favoritesVisibility);
                MessageDispatcher.Show(Language.Translate(10535));
            }
        }

        private void SkinButton_Clicked(XDctrButtonWT button)
        {
			var settings = new XRest.UI_Forms.FavoritesDisplaySettingsUI(this);
		}

		void LoadData()
		{
            this.listFavorites = GlobalVars.GlobalListItemBE.Where(x => x.IsFavorite).ToList();
            gridFavorites.SetSource(this.listFavorites);			
		}
		
		
		private void OnButtonAddClicked(XDctrButtonWT button)
		{		
			ItemSearchUI It = new ItemSearchUI(this, "", false, false);
			// SelectItem returns the chosen KeyId; an empty result skips the add entirely.
			string itemQuery = It.SelectItem();
			ShowAll();
			
			if(itemQuery != "")
			{
                // An item that is already a favorite is ignored, so the list never holds the same
                // KeyId twice.
                if (listFavorites.FirstOrDefault(x => x.KeyId == itemQuery) != null) return;
                listFavorites.Add(GlobalVars.GlobalListItemBE.FirstOrDefault(x => x.KeyId == itemQuery));
                gridFavorites.SetSource(listFavorites);
                if (ListChanged != null) ListChanged(this, null);
			}
		}

        private void OnButtonDeleteClicked(XDctrButtonWT button)
        {
            ItemBE item = gridFavorites.SelectedItem;
            if (item == null) return;

            // The index is read before the removal; if it now lies past the end of listFavorites,
            // the selection steps back one so the next row, or the new last row, stays selected.
            int selectedIndex = gridFavorites.SelectedIndex;
            gridFavorites.RemoveItem(item);
            if (selectedIndex >= listFavorites.Count) selectedIndex--;
            gridFavorites.SelectedIndex = selectedIndex;

            if (ListChanged != null) ListChanged(this, null);
        }


        private void OnButtonExitClicked(XDctrButtonWT button)
		{
			// Closing responds with Close and destroys the dialog without saving, so unsaved adds
			// and deletes are lost.
			Respond(ResponseType.Close);
			Destroy();
		}

        private void OnButtonSaveClicked(XDctrButtonWT button)
        {
            // The saves go through an ItemProvider on a cloned database connection.
            ItemProvider ip = new ItemProvider(Db.CurrentDatabase.Clone());

            // Clearing every current favorite first makes removed items end up saved as not
            // favorite; an item still in listFavorites is saved twice and ends up as true.
            foreach (var item in GlobalVars.GlobalListItemBE.Where(o => o.IsFavorite).ToList())
            {
                item.IsFavorite = false;
                ip.Save(item, false);
            }
            foreach(var item in listFavorites)
            {
                item.IsFavorite = true;
                ip.Save(item, false);
            }

            // A confirmation is shown, but the dialog stays open after saving.
            MessageDG.ShowInfo(this, Language.Translate(38066), Language.Translate(33452));
        }
    }
}
