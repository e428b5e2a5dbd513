/*
 * Runs an undecorated Gtk dialog for keeping delivery regions: a form for Id, description, value
 * and type sits above a grid of all regions, with New, Delete, Exit and Save buttons. While it is
 * built, the regions are loaded from DeliveryRegionProvider into
 * GlobalVars.GlobalListDeliveryRegion, sorted by description, and shown in the grid. Activating a
 * grid row copies that region into the form. Save inserts when the Id entry is empty and updates
 * otherwise. Each change, including Delete, goes to the provider first; the shared list is then
 * edited, re-sorted and pushed back into the grid so both stay in step.
 */
using System;
using Gdk;
using Gtk;
using RalnoRa.Utils;
using RalnoRa.Entities;
using RalnoRa.Data.Providers;
using System.Collections.Generic;
using System.Linq;
using static RalnoRa.Utils.Localization;

namespace XRest
{
	public class DeliveryRegionUI : Gtk.Dialog
	{
		private Fixed fixedBack;
		private VBox vboxMain;
		private Gtk.Window mainWindow;
		private Entry entryId;
		private Entry entryDescription;
		private Entry entryValue;
		private RadioButton rbValue;
		private RadioButton rbPorcent;
		public DataGridList<DeliveryRegionBE> gridRegion;
		private DeliveryRegionProvider _regionProvider;

		/// <summary>
		/// The provider must exist before MyBuild runs, because MyBuild ends by calling LoadData,
		/// which uses it. The parent window is kept as the owner of the message boxes.
		/// </summary>
		public DeliveryRegionUI (string title, Gtk.Window parent, Gtk.DialogFlags flags, params object[] button_data) : base (title, parent, flags, button_data) 
		{
			mainWindow = parent;
			Parent = parent;
			_regionProvider = new DeliveryRegionProvider ();
			MyBuild ();
			ShowAll ();
		}

		/// <summary>
		/// Builds a 500x450 layout: a fixed container with a skinned background holds vboxMain at
		/// its top-left corner, and AddComponents fills vboxMain with the form, grid and buttons.
		/// </summary>
		protected virtual void MyBuild ()
		{
			WidthRequest = 500;
			HeightRequest = 450;

			Name = "XRest.DeliveryRegionUI";
			WindowPosition = Gtk.WindowPosition.CenterAlways; 
			Decorated = false;

			Gtk.VBox dialog1_VBox = base.VBox;
			dialog1_VBox.Name = "dialog1_VBox";
			dialog1_VBox.BorderWidth = ((System.UInt32)(2));
			// Taking out the dialog's standard VBox leaves room for fixedBack to become the
			// dialog's content.
			Remove (dialog1_VBox);

			fixedBack = new Gtk.Fixed ();
			fixedBack.WidthRequest = 500;
			fixedBack.HeightRequest = 450;
			fixedBack.Name = "fixedBack";
			fixedBack.HasWindow = false;
			SkinUtilsUI.Background.SetFixedBackgroundColor (fixedBack, 500, 450);

			vboxMain = new Gtk.VBox ();
			vboxMain.Spacing = 6;
			vboxMain.BorderWidth = ((uint)(15));
			vboxMain.SetSizeRequest (500, 450);

			Add (fixedBack);
			fixedBack.Put (vboxMain, 0, 0);

			AddComponents();

			if (Child != null)
				Child.ShowAll ();

			Add(vboxMain);
			DefaultWidth = 500;
			DefaultHeight = 450;
			ShowAll();

			// LoadData comes last so that gridRegion, created in AddComponents, already exists
			// when the list is handed to it.
			LoadData ();
		}

		private void AddComponents()
		{
			Fixed _Back = new Fixed ();
			_Back.WidthRequest = 500;
			_Back.HeightRequest = 450;

			VBox vbMainContainer = new VBox ();
			Label lbTitle = new Label (Language.Translate(363));
			lbTitle.SetAlignment (0f, 0.5f);
			lbTitle.HeightRequest = 40;
			lbTitle.ModifyFont (Pango.FontDescription.FromString ("Sans bold 12"));
			lbTitle.ModifyFg (Gtk.StateType.Normal, new global::Gdk.Color ((byte)0, (byte)00, (byte)0));

			HBox hContainer = new HBox ();
			Label lb = new Label ("ID:");
			lb.SetAlignment (0f, 0.5f);
			lb.SetSizeRequest (120, 35);
			lb.ModifyFont (Pango.FontDescription.FromString ("Sans 11"));
			hContainer.PackStart (lb, false, false, 3);
			entryId = new Entry ();
			entryId.SetSizeRequest (50, 30);
			// The Id entry can't be edited by the user; only row activation fills it and New or
			// Save clear it, and its text alone decides between insert and update on Save.
			entryId.Sensitive = false;
			hContainer.PackStart (entryId, false, false, 3);

			HBox hContainerDescr = new HBox ();
			lb = new Label (Language.Translate(70));
			lb.SetAlignment (0f, 0.5f);
			lb.SetSizeRequest (120, 35);
			lb.ModifyFont (Pango.FontDescription.FromString ("Sans 11"));
			hContainerDescr.PackStart (lb, false, false, 3);
			entryDescription = new Entry ();
			entryDescription.SetSizeRequest (240, 30);
			hContainerDescr.PackStart (entryDescription, false, false, 3);

			HBox hValue = new HBox ();
			lb = new Label (Language.Translate(10153));
			lb.SetAlignment (0f, 0.5f);
			lb.SetSizeRequest (120, 35);
			lb.ModifyFont (Pango.FontDescription.FromString ("Sans 11"));
			entryValue = new Entry ();
			entryValue.SetSizeRequest (120, 30);
			entryValue.Xalign = 1;
			hValue.PackStart (lb, false, false, 3);
			hValue.PackStart (entryValue, false, false, 3);

			HBox hType = new HBox ();
			lb = new Label (Language.Translate(14263));
			lb.SetAlignment (0f, 0.5f);
			lb.SetSizeRequest (120, 35);
			lb.ModifyFont (Pango.FontDescription.FromString ("Sans 11"));
			// Both radio buttons share one group, so selecting one clears the other; the first
			// option is stored as Type 0 and the second as Type 1.
			rbValue = new RadioButton ((RadioButton)null, "Valor [0]");
			rbPorcent = new RadioButton (rbValue, "Porcentagem [1]");
			rbValue.ModifyFont (Pango.FontDescription.FromString ("Sans 12"));
			rbPorcent.ModifyFont (Pango.FontDescription.FromString ("Sans 12"));
			hType.PackStart (lb, false, false, 3);
			hType.PackStart (rbValue, false, false, 3);
			hType.PackStart (rbPorcent, false, false, 3);

			// Each column spec is comma-separated: header text, a name that matches a
			// DeliveryRegionBE property, alignment and width; only the first header is translated.
			string[] region = new string[] { Language.Translate(70) + ",Description,left,250",
											 "Valor,Value,left,100",
											 "Tipo,Type,left,100"};

			gridRegion = new DataGridList<DeliveryRegionBE> (new List<DeliveryRegionBE> (), region);
			gridRegion.WidthRequest = 470;
			gridRegion.HeightRequest = 140;
			// Row activation, by double-click or Enter, is the only way a stored region gets into
			// the form for editing.
			gridRegion.TreeView.RowActivated += OnGridRegionRowActivated;

			Frame gridFrame = new Frame ();
			gridFrame.Add (gridRegion);
			gridFrame.WidthRequest = 470;
			gridFrame.HeightRequest = 140;

			HBox buttonContainer = new HBox ();
			XDctrButtonWT button = new XDctrButtonWT (ButtonType.New);
			button.Clicked += OnButtonNewClicked;
			buttonContainer.PackStart (button, false, false, 3);
			button = new XDctrButtonWT (ButtonType.Delete);
			button.Clicked += OnButtonDeleteClicked;
			buttonContainer.PackStart (button, false, false, 3);
			button = new XDctrButtonWT (ButtonType.Exit);
			button.Clicked += OnButtonExitClicked;
			buttonContainer.PackStart (button, false, false, 3);
			button = new XDctrButtonWT (ButtonType.Save);
			button.Clicked += OnButtonSaveClicked;
			buttonContainer.PackStart (button, false, false, 3);

			vbMainContainer.PackStart (lbTitle, false, false, 3);
			vbMainContainer.PackStart (hContainer, false, false, 3);
			vbMainContainer.PackStart (hContainerDescr, false, false, 3);
			vbMainContainer.PackStart (hValue, false, false, 3);
			vbMainContainer.PackStart (hType, false, false, 3);
			vbMainContainer.PackStart (gridFrame, false, false, 3);
			vbMainContainer.PackStart (buttonContainer, false, false, 3);
			_Back.Put (vbMainContainer, 0, 0);
			vboxMain.PackStart(_Back, true, true, 3);
		}

		private void LoadData()
		{
			// The shared list is replaced with a fresh read each time the dialog opens, and is
			// then ordered by Description for display.
			GlobalVars.GlobalListDeliveryRegion = _regionProvider.GetAll ();
			GlobalVars.GlobalListDeliveryRegion.Sort ((X, Y) => X.Description.CompareTo(Y.Description));
			gridRegion.ModifyList (GlobalVars.GlobalListDeliveryRegion);
		}

		void OnButtonNewClicked (XDctrButtonWT button)
		{
			// Clearing the Id is what sends the next Save down the insert path.
			entryId.Text = "";
			entryDescription.Text = "";
			entryValue.Text = "";
			rbValue.Active = true;
			rbPorcent.Active = false;
			entryDescription.GrabFocus ();
		}

		void OnButtonDeleteClicked (XDctrButtonWT button)
		{
			if (gridRegion.GetSelectedDocument () != null) {
				if (MessageDG.ShowQuestionYesNo (mainWindow, Language.Translate(12103), Language.Translate(42522)) == MessageDG.MessageResponse.Yes) {
					var listAddress = new List<EntityAddress> ();
					// Gathers the addresses of every entity in GlobalListEntity into one flat
					// list.
					GlobalVars.GlobalListEntity.Select (l => l.AllAddressList).ToList ().ForEach (l => l.ForEach (a=> listAddress.Add(a)));
					// A region still used by any address's DeliveryRegionId is not deleted; a
					// warning is shown and nothing is changed.
					if (listAddress != null && listAddress.FindAll(l => l.DeliveryRegionId == gridRegion.GetSelectedDocument().Id).Count > 0) {
						MessageDG.ShowExclamation (mainWindow, Language.Translate(12103), Language.Translate(42523));
						return;
					}
					// The row is removed through the provider first, then from the shared list,
					// which is re-sorted and shown again.
					_regionProvider.Delete (gridRegion.GetSelectedDocument ());
					GlobalVars.GlobalListDeliveryRegion.Remove (gridRegion.GetSelectedDocument ());
					GlobalVars.GlobalListDeliveryRegion.Sort ((X, Y) => X.Description.CompareTo(Y.Description));
					gridRegion.ModifyList (GlobalVars.GlobalListDeliveryRegion);
				}
			}
		}

		void OnButtonExitClicked (XDctrButtonWT button)
		{
			// Responding with Close before Destroy lets a caller waiting on the dialog get a Close
			// response.
			this.Respond (Gtk.ResponseType.Close);
			Destroy ();
		}

		void OnGridRegionRowActivated (object o, RowActivatedArgs args)
		{
			DeliveryRegionBE select = gridRegion.GetSelectedDocument ();
			entryId.Text = select.Id.ToString ();
			entryDescription.Text = select.Description;
			// Shown with two decimals, so a stored 5 appears as 5.00, using the current culture's
			// separator.
			entryValue.Text = select.Value.ToString ("0.00");
			// Type 0 selects the value option; any other number selects percentage.
			if (select.Type == 0) {
				rbValue.Active = true;
				rbPorcent.Active = false;
			} else {
				rbValue.Active = false;
				rbPorcent.Active = true;
			}
		}

		void OnButtonSaveClicked (XDctrButtonWT button)
		{
			// The checks run in order: description present, value present, value parses. The first
			// failure shows a message and returns before anything is saved.
			decimal decValueCalc = 0;

			if (string.IsNullOrEmpty(entryDescription.Text)) {
				MessageDG.ShowExclamation (mainWindow, Language.Translate(14317), Language.Translate(42524));
				return;
			}  

			if (string.IsNullOrEmpty(entryValue.Text)) {
				MessageDG.ShowExclamation(mainWindow, Language.Translate(14317), Language.Translate(42525));
				return;
			} else {
				if (!StringUtils.TryGetDecimal(entryValue.Text, out decValueCalc)) {
					MessageDG.ShowExclamation(mainWindow,Language.Translate(63), Language.Translate(42526));
					return;
				}
			}   

			if (string.IsNullOrEmpty (entryId.Text)) {
				// INSERT
				DeliveryRegionBE regBE = new DeliveryRegionBE();
				regBE.Description = StringUtils.GetClearString (entryDescription.Text);
				// Commas become dots before conversion, and the result is rounded to two places
				// away from zero, so a value that converts to 2.345 is stored as 2.35.
				regBE.Value = StringUtils.StringToDecimal (entryValue.Text.Replace(",", "."));
				regBE.Value = Math.Round (regBE.Value, 2, MidpointRounding.AwayFromZero);
				regBE.Type = rbValue.Active?0:1;
				_regionProvider.Insert (regBE);
				// The new record's Id is read back from the provider after the insert so that the
				// cached entry carries it.
				int lastId = _regionProvider.GetLastId ();
				regBE.Id = lastId;
				GlobalVars.GlobalListDeliveryRegion.Add (regBE);
			} else {
				// Edit path: the old entry is dropped by the Id loaded into the form and a new
				// object is added, so the cache keeps one entry per Id whatever row is selected.
				GlobalVars.GlobalListDeliveryRegion.RemoveAll(l => l.Id == Convert.ToInt32 (entryId.Text));
				DeliveryRegionBE regBE = new DeliveryRegionBE();
				// The Id comes from the read-only Id entry, which row activation filled from a
				// stored region.
				regBE.Id = Convert.ToInt32 (entryId.Text);
				regBE.Description = StringUtils.GetClearString (entryDescription.Text);
				regBE.Value = StringUtils.StringToDecimal (entryValue.Text.Replace(",", "."));
				regBE.Value = Math.Round (regBE.Value, 2, MidpointRounding.AwayFromZero);
				regBE.Type = rbValue.Active?0:1;
				_regionProvider.Update (regBE);
				GlobalVars.GlobalListDeliveryRegion.Add (regBE);
			}

			// Both paths end the same way: re-sort the shared list by description and hand it back
			// to the grid.
			GlobalVars.GlobalListDeliveryRegion.Sort ((X, Y) => X.Description.CompareTo(Y.Description));
			gridRegion.ModifyList (GlobalVars.GlobalListDeliveryRegion);
			// The form is reset after saving, so the next Save inserts a new region unless another
			// row is activated first.
			entryId.Text = "";
			entryDescription.Text = "";
			entryValue.Text = "";
			rbValue.Active = true;
			rbPorcent.Active = false;
			entryDescription.GrabFocus ();
		}

	}
}
