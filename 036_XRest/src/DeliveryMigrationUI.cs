/*
 * A borderless dialog that copies every item of one chosen source group into three target groups.
 * The copies get the description prefixes GRD, MED and PEQ, each with its own fraction maximum and
 * one of the source item's three retail prices. Group ids come only from a quick-search picker
 * that fills read-only entries. The radio pair decides whether GRD or PEQ takes RetailPrice1. OK
 * runs CreateNewItens, then responds -5 and destroys the dialog, and Cancel responds -7. After a
 * full run the global item list is reloaded from the provider.
 */
using System;
using System.Collections.Generic;
using Gtk;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
    public class DeliveryMigrationUI : Gtk.Dialog
    {
		private Fixed fixedBack;
		private Gtk.VBox vboxMain;

		/// <summary>
		/// Parent window, used as owner for the group search list and for the result message boxes.
		/// </summary>
		private Window mainWindow;

        /// <summary>
        /// Read by CreateNewItens: the source group id, three target group ids and three fraction
        /// maximums, all parsed with Convert.ToInt32.
        /// </summary>
        private Entry entFamFlavorId, entFamFlavorDesc, entNewFamBig, entNewFamMed, entNewFamPeq, 
            entNewMaxBig, entNewMaxMed, entNewMaxPeq;

        private RadioButton rdbCresOrder, rdbDecrOrder;

		/// <summary>
		/// One size shared by the dialog, its Fixed background and the main box, so they stay
		/// aligned.
		/// </summary>
		int winWidth = 530, winHeight = 550;
        
		public DeliveryMigrationUI (String title, Gtk.Window parent, Gtk.DialogFlags flags, params object[] button_data)
			: base (title, parent, flags, button_data)
        {
            mainWindow = parent;
            Parent = parent;
			// The form is built and shown inside the constructor, so the caller only has to run
			// the dialog.
			MyBuild ();
			ShowAll ();
		}
		
        protected virtual void MyBuild()
        {
			// dialog
			WidthRequest = winWidth;
			HeightRequest = winHeight;
			Name = "XRest.DeliveryMigrationUI";
			WindowPosition = Gtk.WindowPosition.CenterAlways;
			Decorated = false;

			Gtk.VBox dialogVBox = VBox;
			dialogVBox.Name = "dialog1_VBox";
			dialogVBox.BorderWidth = 2;
			// The stock dialog VBox is taken out so the custom Fixed background can become the
			// dialog's content.
			Remove(dialogVBox);

			fixedBack = new Gtk.Fixed();
			fixedBack.WidthRequest = winWidth;
			fixedBack.HeightRequest = winHeight;
			fixedBack.Name = "fixedBack";
			fixedBack.HasWindow = false;
			SkinUtilsUI.Background.SetFixedBackgroundColor(fixedBack, winWidth, winHeight);

			vboxMain = new Gtk.VBox();
			vboxMain.Spacing = 6;
			vboxMain.BorderWidth = 15;
			vboxMain.SetSizeRequest(winWidth, winHeight);

			Add(fixedBack);
			fixedBack.Put(vboxMain, 0, 0);

			// AddComponents packs into the vboxMain field, so it must run after that box is
			// created here.
			AddComponents();

			// Child is fixedBack, added above.
			if (Child != null)
			{
				Child.ShowAll();
			}

			Add(vboxMain);
			DefaultWidth = winWidth;
			DefaultHeight = winHeight;
			ShowAll();
		}

        private void AddComponents()
        {
			Fixed fixProduct = new Fixed();
			fixProduct.WidthRequest = winWidth;
			fixProduct.HeightRequest = winHeight;
			// This local shadows the field; the whole form is built into it, placed in fixProduct,
			// and fixProduct is finally packed into the field.
			VBox vboxMain = new VBox();

            // Menu --------------------------------------------------
			Label labelProductMenu = new Label(Language.Translate(20410));
			labelProductMenu.SetAlignment(0, 0.5f);
			labelProductMenu.HeightRequest = 40;
            labelProductMenu.ModifyFont(Pango.FontDescription.FromString("Cambria bold 14"));
			labelProductMenu.ModifyFg(StateType.Normal, new Gdk.Color(0, 0, 0));

            // Select Family Flavors --------------------------------
            VBox vboxSelFamFlav = new VBox();
            HBox hboxSelFamFlav = new HBox();

            Label labelFamFlavor = new Label(Language.Translate(20411));
            labelFamFlavor.SetAlignment(0, 0.5f);
            labelFamFlavor.SetSizeRequest(120, 35);
            labelFamFlavor.ModifyFont(Pango.FontDescription.FromString("Sans 11"));
            vboxSelFamFlav.PackStart(labelFamFlavor, false, false, 3);

            XDctrButtonWT btnFamFlavor = new XDctrButtonWT(ButtonType.ENTER);
            btnFamFlavor.Text = Language.Translate(12322);
            // Each picker button passes a one-letter code to ActionSelectFamily, which decides the
            // entry that receives the picked group.
            btnFamFlavor.Clicked += delegate { ActionSelectFamily("F"); };
            hboxSelFamFlav.PackStart(btnFamFlavor, false, false, 3);

            entFamFlavorId = new Entry();
            // Made insensitive so the group id can only be set through the picker, not typed.
            entFamFlavorId.Sensitive = false;
            entFamFlavorId.SetSizeRequest(50, 40);
            hboxSelFamFlav.PackStart(entFamFlavorId, false, false, 3);

            entFamFlavorDesc = new Entry();
            entFamFlavorDesc.Sensitive = false;
            entFamFlavorDesc.SetSizeRequest(150, 40);
            hboxSelFamFlav.PackStart(entFamFlavorDesc, false, false, 3);

            vboxSelFamFlav.PackStart(hboxSelFamFlav, false, false, 3);

            // Select order ------------------------------------------
            VBox vboxOrderFilter = new VBox();
            HBox hboxOrderFilter = new HBox();
            HBox hboxOrderFilter2 = new HBox();

            labelFamFlavor = new Label(Language.Translate(20412));
            labelFamFlavor.SetAlignment(0, 0.5f);
            labelFamFlavor.SetSizeRequest(120, 35);
            labelFamFlavor.ModifyFont(Pango.FontDescription.FromString("Sans 11"));
            vboxOrderFilter.PackStart(labelFamFlavor, false, false, 3);

            // rdbDecrOrder starts the radio group and rdbCresOrder joins it below, so exactly one
            // is active. As the first button in the group it starts active, which makes "D" the
            // default order.
            rdbDecrOrder = new RadioButton((RadioButton)null, (string)null);
            hboxOrderFilter2.PackStart(rdbDecrOrder, false, false, 3);
            labelFamFlavor = new Label(Language.Translate(20413));
            labelFamFlavor.SetAlignment(0, 0.5f);
            labelFamFlavor.SetSizeRequest(winWidth - 20, 35);
            labelFamFlavor.ModifyFont(Pango.FontDescription.FromString("Sans 11"));
            hboxOrderFilter2.PackStart(labelFamFlavor, false, false, 3);
            vboxOrderFilter.PackStart(hboxOrderFilter2, false, false, 3);

            rdbCresOrder = new RadioButton(rdbDecrOrder);
            hboxOrderFilter.PackStart(rdbCresOrder, false, false, 3);
            labelFamFlavor = new Label(Language.Translate(20414));
            labelFamFlavor.SetAlignment(0, 0.5f);
            labelFamFlavor.SetSizeRequest(winWidth - 20, 35);
            labelFamFlavor.ModifyFont(Pango.FontDescription.FromString("Sans 11"));
            hboxOrderFilter.PackStart(labelFamFlavor, false, false, 3);
            vboxOrderFilter.PackStart(hboxOrderFilter, false, false, 3);

            // New Products Families
            VBox vboxNewFamily = new VBox();
            HBox hboxNewFamily = new HBox();
            HBox hboxNewFamilyMax = new HBox();

            labelFamFlavor = new Label(Language.Translate(20415));
            labelFamFlavor.SetAlignment(0, 0.5f);
            labelFamFlavor.SetSizeRequest(120, 35);
            labelFamFlavor.ModifyFont(Pango.FontDescription.FromString("Sans 11"));
            vboxNewFamily.PackStart(labelFamFlavor, false, false, 3);

            XDctrButtonWT btnFamGrande = new XDctrButtonWT(ButtonType.ENTER);
            btnFamGrande.Text = Language.Translate(20416);
            btnFamGrande.Clicked += delegate { ActionSelectFamily("G"); };
            hboxNewFamily.PackStart(btnFamGrande, false, false, 3);

            entNewFamBig = new Entry();
            entNewFamBig.Sensitive = false;
            entNewFamBig.SetSizeRequest(50, 40);
            hboxNewFamily.PackStart(entNewFamBig, false, false, 3);

            XDctrButtonWT btnFamMedia = new XDctrButtonWT(ButtonType.ENTER);
            btnFamMedia.Text = Language.Translate(20417);
            btnFamMedia.Clicked += delegate { ActionSelectFamily("M"); };
            hboxNewFamily.PackStart(btnFamMedia, false, false, 3);

            entNewFamMed = new Entry();
            entNewFamMed.Sensitive = false;
            entNewFamMed.SetSizeRequest(50, 40);
			hboxNewFamily.PackStart(entNewFamMed, false, false, 3);

            XDctrButtonWT btnFamPequena = new XDctrButtonWT(ButtonType.ENTER);
            btnFamPequena.Text = Language.Translate(20418);
            btnFamPequena.Clicked += delegate { ActionSelectFamily("P"); };
            hboxNewFamily.PackStart(btnFamPequena, false, false, 3);

            entNewFamPeq = new Entry();
            entNewFamPeq.Sensitive = false;
            entNewFamPeq.SetSizeRequest(50, 40);
            hboxNewFamily.PackStart(entNewFamPeq, false, false, 3);

            vboxNewFamily.PackStart(hboxNewFamily, false, false, 3);

            // Fracoes
            labelFamFlavor = new Label(Language.Translate(20419));
            labelFamFlavor.SetAlignment(0, 0.5f);
            labelFamFlavor.SetSizeRequest(103, 35);
            labelFamFlavor.ModifyFont(Pango.FontDescription.FromString("Sans 11"));
            hboxNewFamilyMax.PackStart(labelFamFlavor, false, false, 3);

            entNewMaxBig = new Entry();
            // Default fraction maximums 4, 2 and 1 for the GRD, MED and PEQ copies. Unlike the
            // group id entries these stay editable.
            entNewMaxBig.Text = "4";
            entNewMaxBig.SetSizeRequest(50, 40);
            hboxNewFamilyMax.PackStart(entNewMaxBig, false, false, 3);

            labelFamFlavor = new Label(Language.Translate(20419));
            labelFamFlavor.SetAlignment(0, 0.5f);
            labelFamFlavor.SetSizeRequest(95, 35);
            labelFamFlavor.ModifyFont(Pango.FontDescription.FromString("Sans 11"));
            hboxNewFamilyMax.PackStart(labelFamFlavor, false, false, 3);

            entNewMaxMed = new Entry();
            entNewMaxMed.Text = "2";
            entNewMaxMed.SetSizeRequest(50, 40);
            hboxNewFamilyMax.PackStart(entNewMaxMed, false, false, 3);

            labelFamFlavor = new Label(Language.Translate(20419));
            labelFamFlavor.SetAlignment(0, 0.5f);
            labelFamFlavor.SetSizeRequest(110, 35);
            labelFamFlavor.ModifyFont(Pango.FontDescription.FromString("Sans 11"));

            hboxNewFamilyMax.PackStart(labelFamFlavor, false, false, 3);

            entNewMaxPeq = new Entry();
            entNewMaxPeq.Text = "1";
            entNewMaxPeq.SetSizeRequest(50, 40);
            hboxNewFamilyMax.PackStart(entNewMaxPeq, false, false, 3);
            vboxNewFamily.PackStart(hboxNewFamilyMax, false, false, 3);

            // Buttons
            HBox hboxButtons = new HBox();
			XDctrButtonWT button = new XDctrButtonWT(ButtonType.CANCEL);
            button.Clicked += OnButtonExitClicked;
			hboxButtons.PackStart(button, false, false, 3);
            button = new XDctrButtonWT(ButtonType.OK);
            button.Clicked += OnButtonOkClicked;
            button.Text = Language.Translate(20420);
			hboxButtons.PackStart(button, false, false, 3);

            vboxMain.PackStart(labelProductMenu, false, false, 3);
            vboxMain.PackStart(new HSeparator(), false, false, 0);

            vboxMain.PackStart(vboxSelFamFlav, false, false, 3);
            vboxMain.PackStart(vboxOrderFilter, false, false, 3);
            vboxMain.PackStart(vboxNewFamily, false, false, 3);
            vboxMain.PackStart(new Label(), false, false, 3);
            vboxMain.PackStart(hboxButtons, false, false, 3);

			fixProduct.Put(vboxMain, 0, 0);
			this.vboxMain.PackStart(fixProduct, true, true, 3);
		}

        private void OnButtonExitClicked(XDctrButtonWT button)
        {
            // -7 is Gtk.ResponseType.Close.
            this.Respond((ResponseType)(-7));
			this.Destroy();
        }

        private void OnButtonOkClicked(XDctrButtonWT button)
        {
            // CreateNewItens catches its own exceptions, so the dialog still responds -5 (Ok) and
            // closes after a failed run; the outcome shows only in its message box.
            CreateNewItens();
            this.Respond((ResponseType)(-5));
            this.Destroy();
        }

        private void ActionSelectFamily(string type)
        {
            // Lists GlobalListItemGroups for picking. A null selection leaves every entry
            // unchanged.
            QuickListSearchUI<ItemGroupBE> quick = new QuickListSearchUI<ItemGroupBE>
                (mainWindow, GlobalVars.GlobalListItemGroups, QuickSearchTypes.ItemGroups, 800);
            ItemGroupBE itemGroup = quick.GetSelectedItem();

            if (itemGroup == null)
                return;

            // F fills both the id and description entries. G and M fill the GRD and MED id
            // entries, and any other code fills the PEQ id entry.
            if (type == "F")
            {
                this.entFamFlavorId.Text = itemGroup.Id.ToString();
                this.entFamFlavorDesc.Text = itemGroup.Description;
            }
            else if(type == "G")
                this.entNewFamBig.Text = itemGroup.Id.ToString();
            else if (type == "M")
                this.entNewFamMed.Text = itemGroup.Id.ToString();
            else
                this.entNewFamPeq.Text = itemGroup.Id.ToString();
        }

        private void CreateNewItens()
        {
            var itemProv = new RalnoRa.Data.ItemProvider();

            try
            {
                // In "D" mode GRD takes RetailPrice1 and PEQ takes RetailPrice3; in "C" mode the
                // two are swapped. MED always takes RetailPrice2.
                string apply = "D";
                if (this.rdbCresOrder.Active)
                    apply = "C";

                // An entry that is not an integer makes Convert.ToInt32 throw here, before any
                // item is saved, and the catch below reports it.
                int familyId = Convert.ToInt32(this.entFamFlavorId.Text);
                int big = Convert.ToInt32(this.entNewFamBig.Text);
                int med = Convert.ToInt32(this.entNewFamMed.Text);
                int peq = Convert.ToInt32(this.entNewFamPeq.Text);

                bool apply2 = true;

                // Only items whose GroupId equals the source group are copied. If none match,
                // nothing is saved, but the list is still reloaded and success is shown.
                List<ItemBE> itens = GlobalVars.GlobalListItemBE.FindAll(p => p.GroupId == familyId);
                foreach (ItemBE item in itens)
                {
                    // Each copy gets Id 0 and a newly suggested KeyId, so it does not carry the
                    // source item's identifiers; everything else starts as the source's values.
                    ItemBE iBig = item.Clone();
                    iBig.Id = 0;
                    iBig.KeyId = itemProv.GetNewSugestedKeyId();
                    iBig.GroupId = big;
                    iBig.Description = "GRD " + item.Description;
                    // The last four characters of ShortName1 are dropped before prefixing, so
                    // "CALAB1234" becomes "GRD CALAB". A name shorter than four characters throws
                    // inside the loop; copies saved for earlier items stay saved.
                    iBig.ShortName1 = "GRD " + item.ShortName1.Substring(0, item.ShortName1.Length - 4);
                    iBig.ItemType = 11;
                    // Parsed once per item and per size. A non-integer maximum throws mid-loop,
                    // after earlier items may already be saved.
                    iBig.MaxQuantityFractionated = Convert.ToInt32(this.entNewMaxBig.Text);

                    if (apply == "D")
                    {
                        // A zero source price skips saving this copy. For example, RetailPrice1 =
                        // 0 in "D" mode creates no GRD item, while MED and PEQ may still be
                        // created. Only the copy's RetailPrice1 is set; prices 2 and 3 are zeroed.
                        apply2 = item.RetailPrice1 != 0;
                        iBig.RetailPrice1 = item.RetailPrice1;
                        iBig.RetailPrice2 = 0;
                        iBig.RetailPrice3 = 0;
                    }
                    else
                    {
                        apply2 = item.RetailPrice3 != 0;
                        iBig.RetailPrice1 = item.RetailPrice3;
                        iBig.RetailPrice2 = 0;
                        iBig.RetailPrice3 = 0;
                    }

                    if (apply2)
                        itemProv.Save(iBig, true);

                    ItemBE iMed = item.Clone();
                    iMed.Id = 0;
                    iMed.KeyId = itemProv.GetNewSugestedKeyId();
                    iMed.GroupId = med;
                    iMed.Description = "MED " + item.Description;
                    iMed.ShortName1 = "MED " + item.ShortName1.Substring(0, item.ShortName1.Length - 4);
                    iMed.ItemType = 11;
                    iMed.MaxQuantityFractionated = Convert.ToInt32(this.entNewMaxMed.Text);
                    // MED takes RetailPrice2 whatever the order choice is, and is saved only when
                    // that price is non-zero.
                    iMed.RetailPrice1 = item.RetailPrice2;
                    iMed.RetailPrice2 = 0;
                    iMed.RetailPrice3 = 0;
                    apply2 = item.RetailPrice2 != 0;

                    if (apply2)
                        itemProv.Save(iMed, true);

                    ItemBE iPeq = item.Clone();
                    iPeq.Id = 0;
                    iPeq.KeyId = itemProv.GetNewSugestedKeyId();
                    iPeq.GroupId = peq;
                    iPeq.Description = "PEQ " + item.Description;
                    iPeq.ShortName1 = "PEQ " + item.ShortName1.Substring(0, item.ShortName1.Length - 4);
                    iPeq.ItemType = 11;
                    iPeq.MaxQuantityFractionated = Convert.ToInt32(this.entNewMaxPeq.Text);
                    // Mirrors the GRD branch: "D" uses RetailPrice3, and "C" uses RetailPrice1.
                    if (apply == "D")
                    {
                        apply2 = item.RetailPrice3 != 0;
                        iPeq.RetailPrice1 = item.RetailPrice3;
                        iPeq.RetailPrice2 = 0;
                        iPeq.RetailPrice3 = 0;
                    }
                    else
                    {
                        apply2 = item.RetailPrice1 != 0;
                        iPeq.RetailPrice1 = item.RetailPrice1;
                        iPeq.RetailPrice2 = 0;
                        iPeq.RetailPrice3 = 0;
                    }

                    if (apply2)
                        itemProv.Save(iPeq, true);
                }

                // Reached only when every item was processed without an exception; it replaces the
                // global list so the new copies become visible to the rest of the program.
                GlobalVars.GlobalListItemBE = itemProv.GetAll();
                MessageDG.ShowSuccess(this.mainWindow, Language.Translate(67), Language.Translate(10473));
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, and the user sees a generic translated
                // error. Items saved before the failure are not removed.
                Log.Write(ex.Message);
                MessageDG.ShowError(this.mainWindow, Language.Translate(65), Language.Translate(42521));
            }
        }
    }
}
