/*
 * Provides an inline form for creating a room, with a name entry, a number entry, a
 * background-image chooser and a save event box. Build creates the widget tree and leaves both the
 * form and its property box hidden. The constructor then sets the default background path and
 * wires the chooser's FileSet event into imageUri. Pressing save parses the number, creates an
 * RVCRoomBE whose id is the current panel count, and adds its panel to windowContext.roomsPanels.
 * It then selects the new panel and tells the window to register, refresh and add a button for the
 * room before hiding the form. ResetValues restores the defaults between uses.
 */
using System;
using System.Collections.Generic;
using Gtk;
using RalnoRa.Utils;
using GLib;
using static RalnoRa.Utils.Localization;
using System.ComponentModel;

namespace XRest
{
	[ToolboxItem(true)]
	public class RVCNewRoomWT : BinContainer
	{
		private RVCMainWindowUI windowContext;
		
		/// <summary>
		/// Holds the background path used by the next save: either the default interior image or
		/// the file last picked in the chooser.
		/// </summary>
		private string imageUri;
		
		private Table table1;
		private HBox hbox1;
		private VBox vboxProperties;
		private Table table2;
		private Label label1;
		private Entry txtRoomName;
		private Table table4;
		private Label label2;
		private Entry txtRoomNumber;
		private Table table5;
		private FileChooserButton fileChooserBgRoomPath;
		private EventBox evtSaveRoom;
		
		public RVCNewRoomWT (RVCMainWindowUI windowContext)
		{
			// Build must run first, because every field configured below is created inside it.
			this.Build ();
			imageUri = Constant.PathRVCImages + "room//geral_interno.png";
			HeightRequest = ViewUtils.scaleHeight (115);
			
			table1.WidthRequest = RalnoRa.Utils.ViewUtils.scale(870);
			vboxProperties.WidthRequest = RalnoRa.Utils.ViewUtils.scale(780);
			
			fileChooserBgRoomPath.SetCurrentFolder (Constant.PathRVCImages +  "room//");
			fileChooserBgRoomPath.Name = "Background";
			// Only .png files are offered, and the filter's Name is the label shown in the
			// chooser.
			Gtk.FileFilter ff = new Gtk.FileFilter ();
			ff.Name = "*.png";
			ff.AddPattern ("*.png");
			fileChooserBgRoomPath.AddFilter (ff);
			fileChooserBgRoomPath.FileSet += new System.EventHandler (HandleFileChooserBgRoomPathFileSet);
			
			evtSaveRoom.VisibleWindow = false;
			// This overrides the width of 50 set in Build, because the constructor runs after it.
			evtSaveRoom.WidthRequest = RalnoRa.Utils.ViewUtils.scale(40);
			
			this.windowContext = windowContext;
		}
		
		private void HandleFileChooserBgRoomPathFileSet (object sender, EventArgs e)
		{
			// Filename gives the chosen file's full local path; the cast assumes the handler is
			// attached only to a FileChooserButton.
			imageUri = (sender as FileChooserButton).Filename;
			System.Console.WriteLine (imageUri);
		}
		
		public void ResetValues ()
		{
			imageUri = Constant.PathRVCImages + "room//geral_interno.png";
			txtRoomName.Text = "";
			// "0" keeps the number field parseable as an integer when the form is saved
			// untouched.
			txtRoomNumber.Text = "0";
		}

		protected void OnEvtSaveRoomButtonPressEvent (object o, ButtonPressEventArgs args)
		{
			// The new room's id is the panel count before adding; a number field that is empty,
			// non-numeric or too large leaves the form open without creating a room.
			int roomNumber;
			if (!Int32.TryParse (txtRoomNumber.Text, out roomNumber))
				return;
			RVCRoomBE room = new RVCRoomBE (windowContext.roomsPanels.Count, txtRoomName.Text, new List<RVCRoomBE.Table> (), new List<RVCRoomBE.Object> (), imageUri, roomNumber);
			RVCRoomPanelWT roomPanel = new RVCRoomPanelWT (windowContext, room);
			
			windowContext.roomsPanels.Add (roomPanel);

			// The previous index is captured before selectedRoom moves to the new last panel. With
			// 3 panels, the room gets id 3, the count becomes 4 and selectedRoom becomes 3,
			// matching the id.
			int previoudSelectedRoom = windowContext.selectedRoom;
			windowContext.selectedRoom = windowContext.roomsPanels.Count - 1;
			
			// The controller is told about the room only after the panel is already in
			// roomsPanels.
			windowContext.controller.addRoom (room);
			windowContext.refreshRoomPanel (previoudSelectedRoom);
			windowContext.createVerticalButton ();
			windowContext.HideVerticalEditionBox ();
			Hide ();
		}
		
		/// <summary>
		/// Lays out two label-and-entry rows and the file chooser in vboxProperties, with the save
		/// box packed at the end of hbox1. Labels use Fill only, so they do not take extra width
		/// from the entries.
		/// </summary>
		protected virtual void Build ()
		{
			Name = "GtkControl.RVCNewRoomWT";
			table1 = new Table (1, 1, false);
			table1.Name = "table1";
			table1.RowSpacing = 6;
			table1.ColumnSpacing = 6;
			hbox1 = new HBox ();
			hbox1.Name = "hbox1";
			hbox1.Spacing = 6;
			vboxProperties = new VBox ();
			vboxProperties.Name = "vboxProperties";
			vboxProperties.Spacing = 6;
			table2 = new Table (1, 2, false);
			table2.Name = "table2";
			table2.RowSpacing = 6;
			table2.ColumnSpacing = 6;
			label1 = new Label ();
			label1.Name = "label1";
			label1.LabelProp = string.Format (Language.Translate (2501) + ":");
			table2.Add (label1);
			Table.TableChild labelChild1 = (Table.TableChild)table2 [label1];
			labelChild1.XOptions = AttachOptions.Fill;
			labelChild1.YOptions = AttachOptions.Fill;
			txtRoomName = new Entry ();
			txtRoomName.CanFocus = true;
			txtRoomName.Name = "txtRoomName";
			txtRoomName.IsEditable = true;
			txtRoomName.InvisibleChar = '●';
			table2.Add (txtRoomName);
			Table.TableChild nameChild = (Table.TableChild)table2 [txtRoomName];
			nameChild.LeftAttach = 1;
			nameChild.RightAttach = 2;
			nameChild.YOptions = AttachOptions.Fill;
			vboxProperties.Add (table2);
			Box.BoxChild table2Child = (Box.BoxChild)vboxProperties [table2];
			table2Child.Position = 0;
			table2Child.Expand = false;
			table2Child.Fill = false;
			table4 = new Table (1, 2, false);
			table4.Name = "table4";
			table4.RowSpacing = 6;
			table4.ColumnSpacing = 6;
			label2 = new Label ();
			label2.Name = "label2";
			label2.LabelProp = string.Format (Language.Translate (394) + ":");
			table4.Add (label2);
			Table.TableChild labelChild2 = (Table.TableChild)table4 [label2];
			labelChild2.XOptions = AttachOptions.Fill;
			labelChild2.YOptions = AttachOptions.Fill;
			txtRoomNumber = new Entry ();
			txtRoomNumber.WidthRequest = ViewUtils.scale (30);
			txtRoomNumber.CanFocus = true;
			txtRoomNumber.Name = "txtRoomNumber";
			txtRoomNumber.Text = string.Format ("0");
			txtRoomNumber.IsEditable = true;
			txtRoomNumber.InvisibleChar = '●';
			table4.Add (txtRoomNumber);
			Table.TableChild numberChild = (Table.TableChild)table4 [txtRoomNumber];
			numberChild.LeftAttach = 1;
			numberChild.RightAttach = 2;
			numberChild.YOptions = AttachOptions.Fill;
			vboxProperties.Add (table4);
			Box.BoxChild table4Child = (Box.BoxChild)vboxProperties [table4];
			table4Child.Position = 1;
			table4Child.Expand = false;
			table4Child.Fill = false;
			table5 = new Table (1, 1, false);
			table5.Name = "table5";
			table5.RowSpacing = 6;
			table5.ColumnSpacing = 6;
			fileChooserBgRoomPath = new FileChooserButton (string.Format ("Select A File"), FileChooserAction.Open);
			fileChooserBgRoomPath.WidthRequest = ViewUtils.scale (100);
			fileChooserBgRoomPath.Name = "fileChooserBgRoomPath";
			table5.Add (fileChooserBgRoomPath);
			((Table.TableChild)table5 [fileChooserBgRoomPath]).YOptions = AttachOptions.Fill;
			vboxProperties.Add (table5);
			Box.BoxChild table5Child = (Box.BoxChild)vboxProperties [table5];
			table5Child.Position = 3;
			table5Child.Expand = false;
			table5Child.Fill = false;
			hbox1.Add (vboxProperties);
			((Box.BoxChild)hbox1 [vboxProperties]).Position = 0;
			evtSaveRoom = new EventBox ();
			evtSaveRoom.WidthRequest = ViewUtils.scale (50);
			evtSaveRoom.Name = "evtSaveRoom";
			hbox1.Add (evtSaveRoom);
			Box.BoxChild saveChild = (Box.BoxChild)hbox1 [evtSaveRoom];
			saveChild.PackType = PackType.End;
			saveChild.Position = 1;
			table1.Add (hbox1);
			Add (table1);
			// ShowAll realises the children as visible before the property box and the form itself
			// are hidden, so the form starts hidden until a caller shows it.
			if (Child != null)
				Child.ShowAll ();
			vboxProperties.Hide ();
			Hide ();
			// The save handler is attached only after evtSaveRoom exists.
			evtSaveRoom.ButtonPressEvent += new ButtonPressEventHandler (OnEvtSaveRoomButtonPressEvent);
		}
	}
}
