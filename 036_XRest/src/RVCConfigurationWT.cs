/*
 * Provides a GTK panel for editing the room that is currently selected in the main window. The
 * panel edits the room's name, its first table number and its background, and offers palettes of
 * table and object images read from image folders. Build creates the widget tree and wires the
 * handlers. The constructor then fills the entries from
 * windowContext.roomsPanels[selectedRoom].Room and packs one clickable image per file into each
 * palette. Clicking a palette image changes that Room and its panel directly. SaveChanges or
 * DeleteAndSave then persists through windowContext.controller, rebuilds the room panels and
 * leaves configuration mode.
 */
using System;
using System.IO;
using Gdk;
using GLib;
using Gtk;
using RalnoRa.License;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
	/// <summary>
	/// Composite widget whose properties, tables and objects sections show at most one at a time.
	/// Every action reads and writes the main window's room list at its selectedRoom index.
	/// </summary>
	[System.ComponentModel.ToolboxItem(true)]
	public class RVCConfigurationWT : BinContainer
	{
		/// <summary>
		/// Main window that owns roomsPanels, selectedRoom and controller. The constructor sets it,
		/// and ShowOptions can replace it.
		/// </summary>
		private RVCMainWindowUI windowContext;
		
		/// <summary>
		/// Section number understood by ShowForm: 1 is properties, 2 is tables and 3 is objects. It
		/// starts at 1 and is updated by the tables and objects buttons and by ShowOptions.
		/// </summary>
		private int savedSeparator;

		private Gtk.Table table3;
		private Gtk.Table table1;
		private Gtk.EventBox evtMoveBox;
		private Gtk.HBox hbox1;
		private Gtk.VBox vboxProperties;
		private Gtk.Table table2;
		private Gtk.Label label1;
		private Gtk.Entry txtRoomName;
		private Gtk.Table table4;
		private Gtk.Label label2;
		private Gtk.Entry txtRoomNumber;
		private Gtk.ScrolledWindow GtkScrolledWindow2;
		private Gtk.HBox hBoxRoomBackgrounds;
		private Gtk.Table table5;
		private Gtk.Button btnRemoveRoom;
		private Gtk.Button fileChooserBgRoomPath;
		private Gtk.ScrolledWindow GtkScrolledWindow;
		private Gtk.HBox hboxTables;
		private Gtk.ScrolledWindow GtkScrolledWindow1;
		private Gtk.HBox hboxObjects;
		private Gtk.EventBox evtSaveRoom;
		private Gtk.VBox vbox3;
		private Gtk.Button btnRoomProperties;
		private Gtk.Button btnRoomTables;
		private Gtk.Button btnRoomObjects;
		private Gtk.Button btnClose;

		/// <summary>
		/// Tells getImageBox which palette an image belongs to, which decides its size and what a
		/// click on it does. Inside this class, the name Type refers to this enum.
		/// </summary>
		private enum Type
		{
			Table,
			Object,
			Background
		}

		/// <summary>
		/// Build has to run first because every following line sizes or fills widgets that it
		/// creates. selectedRoom must be a valid index into roomsPanels when this runs.
		/// </summary>
		public RVCConfigurationWT(RVCMainWindowUI windowContext)
		{
			this.Build();

			this.windowContext=windowContext;
			this.savedSeparator=1;

			this.WidthRequest=ViewUtils.scale(800);
			this.HeightRequest=ViewUtils.scaleHeight(115);

			vboxProperties.WidthRequest=ViewUtils.scale(695);
			GtkScrolledWindow.WidthRequest=ViewUtils.scale(695);
			GtkScrolledWindow1.WidthRequest=ViewUtils.scale(695);
			
			// Copies the selected room's current values into the entries, which SaveChanges later
			// reads back.
			txtRoomName.Text=this.windowContext.roomsPanels[this.windowContext.selectedRoom].Room.Name;
			txtRoomNumber.Text=this.windowContext.roomsPanels[this.windowContext.selectedRoom].Room.TableStartNumber.ToString()??"";

			// Fills the three palettes once. ShowOptions refreshes only the entries, not the
			// palettes.
			AddRoomElements();

			// With VisibleWindow off, the event box still receives button presses but draws no
			// background of its own.
			evtSaveRoom.VisibleWindow=false;
			evtSaveRoom.WidthRequest=ViewUtils.scale(50);

			evtMoveBox.WidthRequest=ViewUtils.scale(75);
			evtMoveBox.VisibleWindow=false;

			txtRoomName.ModifyFont(Pango.FontDescription.FromString("Arial "+ViewUtils.scaleHeight(10)));
			txtRoomNumber.ModifyFont(Pango.FontDescription.FromString("Arial "+ViewUtils.scaleHeight(10)));

			// Rescales the button's own natural requested height rather than a fixed number.
			btnClose.HeightRequest=ViewUtils.scaleHeight(btnClose.SizeRequest().Height);
		}

		/// <summary>
		/// Toggles the properties section: a second click hides it and leaves no section shown.
		/// Unlike the tables and objects handlers, it does not change savedSeparator, so a later
		/// ShowOptions(-1) reopens the last tables or objects choice.
		/// </summary>
		protected void OnBtnRoomPropertiesClicked(object sender, EventArgs e)
		{
			if(vboxProperties.Visible)
			{
				vboxProperties.Hide();
			}
			else
			{
				hboxObjects.Hide();
				GtkScrolledWindow1.Hide();
				hboxTables.Hide();
				GtkScrolledWindow.Hide();

				vboxProperties.Show();
			}
		}

		/// <summary>
		/// Each palette is an hbox inside a scrolled window, so the hbox and its scroller are
		/// hidden or shown together.
		/// </summary>
		protected void OnBtnRoomTablesClicked(object sender, EventArgs e)
		{
			if(hboxTables.Visible)
			{
				hboxTables.Hide();
				GtkScrolledWindow.Hide();
			}
			else
			{
				vboxProperties.Hide();
				hboxObjects.Hide();
				GtkScrolledWindow1.Hide();

				savedSeparator=2;

				hboxTables.Show();
				GtkScrolledWindow.Show();
			}
		}

		protected void OnBtnRoomObjectsClicked(object sender, EventArgs e)
		{
			if(hboxObjects.Visible)
			{
				hboxObjects.Hide();
				GtkScrolledWindow1.Hide();
			}
			else
			{
				vboxProperties.Hide();
				hboxTables.Hide();
				GtkScrolledWindow.Hide();

				hboxObjects.Show();
				GtkScrolledWindow1.Show();
				savedSeparator=3;
			}
		}
		
		/// <summary>
		/// Shows only the requested section and hides the other two. Any value other than 1, 2 or 3
		/// leaves visibility as it is.
		/// </summary>
		public void ShowForm(int form)
		{
			switch (form) 
			{
				case 1:
					vboxProperties.Show();

					hboxObjects.Hide();
					GtkScrolledWindow1.Hide();
					hboxTables.Hide();
					GtkScrolledWindow.Hide();
				break;

				case 2:
					hboxTables.Show();
					GtkScrolledWindow.Show();

					vboxProperties.Hide();
					hboxObjects.Hide();
					GtkScrolledWindow1.Hide();
				break;

				case 3:
					hboxObjects.Show();
					GtkScrolledWindow1.Show();

					vboxProperties.Hide();
					hboxTables.Hide();
					GtkScrolledWindow.Hide();
				break;
			}
		}
		
		/// <summary>
		/// Searches the tables, objects and room subfolders of Constant.PathRVCImages, including
		/// nested folders, for .png files. Directory.GetFiles throws if a folder does not exist.
		/// </summary>
		private void AddRoomElements()
		{
			string [] tablesImages=Directory.GetFiles(Constant.PathRVCImages+"tables", "*.png", SearchOption.AllDirectories);
			string [] objectsImages=Directory.GetFiles(Constant.PathRVCImages+"objects", "*.png", SearchOption.AllDirectories);
			string [] backgroundImages=Directory.GetFiles(Constant.PathRVCImages+"room", "*.png", SearchOption.AllDirectories);
			
			foreach (string image in tablesImages)
			{
				this.hboxTables.PackStart(this.getImageBox(RVCConfigurationWT.Type.Table, image));
			}
			
			foreach (string image in objectsImages)
			{
				this.hboxObjects.PackStart(this.getImageBox(RVCConfigurationWT.Type.Object, image));
			}
			
			foreach (string image in backgroundImages)
			{
				this.hBoxRoomBackgrounds.PackStart(this.getImageBox(RVCConfigurationWT.Type.Background, image));
			}
		}
		
		/// <summary>
		/// Wraps one image in a clickable event box. Backgrounds get a 50×50 thumbnail, while
		/// tables and objects get 100×90, and tables use the NotStretch helper. The click handler
		/// captures type and imagePath.
		/// </summary>
		private EventBox getImageBox(RVCConfigurationWT.Type type, string imagePath)
		{
			EventBox rvcTable=new EventBox();
			// These starting values are always overwritten inside the handler before use.
			int xPosition=10;
			int yPosition=10;
			
			if(type == RVCConfigurationWT.Type.Background)
			{
				rvcTable.Add(GTKViewUtils.GenerateImage(imagePath, ViewUtils.scale(50), ViewUtils.scaleHeight(50)));
			}
			else if (type == RVCConfigurationWT.Type.Table)
			{
				rvcTable.Add(GTKViewUtils.GenerateImageNotStretch(imagePath, ViewUtils.scale(100), ViewUtils.scaleHeight(90)));
			}
			else
			{
				rvcTable.Add(GTKViewUtils.GenerateImage(imagePath, ViewUtils.scale(100), ViewUtils.scaleHeight(90)));
			}
			rvcTable.ButtonPressEvent+=delegate(object o, ButtonPressEventArgs args) {

				// The drop position follows where the configuration box currently sits: (700, 500)
				// when it has been moved, otherwise (10, 10), both passed through the scale
				// helpers.
				if(windowContext.IsConfigurationBoxMoved)			
				{
					xPosition=ViewUtils.scale(700);
					yPosition=ViewUtils.scaleHeight(500);
				}
				else
				{
					xPosition=ViewUtils.scale(10);
					yPosition=ViewUtils.scaleHeight(10);
				}

				if(type == RVCConfigurationWT.Type.Table)
				{
					// Adds the new table to the room model and to the panel as a movable widget,
					// then selects it. For example, with four existing tables the new one is
					// appended and CurrentSelected becomes its index in Tables.
					RVCRoomBE.Table newTableBE=new RVCRoomBE.Table(0f, xPosition, yPosition, imagePath, false);
					windowContext.roomsPanels[windowContext.selectedRoom].Room.Tables.Add(newTableBE);
					windowContext.roomsPanels[windowContext.selectedRoom].AddMovingTable(newTableBE);
					windowContext.roomsPanels[windowContext.selectedRoom].CurrentSelected=windowContext.roomsPanels[windowContext.selectedRoom].Room.Tables.IndexOf(newTableBE);
				}
				else if(type == RVCConfigurationWT.Type.Object)
				{
					// Objects are added the same way as tables, but no CurrentSelected is set for
					// them.
					RVCRoomBE.Object newObjectBE=new RVCRoomBE.Object("x", xPosition, yPosition, imagePath, false);
					windowContext.roomsPanels[windowContext.selectedRoom].Room.Objects.Add(newObjectBE);
					windowContext.roomsPanels[windowContext.selectedRoom].AddMovingObject(newObjectBE);
				}
				else if(type == RVCConfigurationWT.Type.Background)
				{
					// Only the room's ImageUri changes, and paintBackground redraws the main
					// window with it.
					windowContext.roomsPanels[windowContext.selectedRoom].Room.ImageUri=imagePath;
					windowContext.paintBackground();
				}
			};
			return rvcTable;
		}
		
		protected void OnEventbox1ButtonPressEvent (object o, ButtonPressEventArgs args)
		{
			// Saves only when the user answers Yes; any other answer leaves the edits unsaved.
			if(MessageDG.ShowQuestionYesNo(windowContext, Constant.ApplicationName, Language.Translate(393))==MessageDG.MessageResponse.Yes)
			{
				SaveChanges();
			}
		}
		
		protected void OnFileChouserButtonClicked (object sender, EventArgs e)
		{
			// Opens the image selector at the RVC image root. A null or empty result leaves the
			// background unchanged.
			ImageSelectorDG imageSelector=new ImageSelectorDG(windowContext);
			imageSelector.DefaultFolder=Constant.PathRVCImages;
			string imagePath=imageSelector.GetImagePath();

			if(!String.IsNullOrEmpty(imagePath))
			{
				windowContext.roomsPanels[windowContext.selectedRoom].Room.ImageUri=imagePath;
				windowContext.paintBackground();
			}
		}

		/// <summary>
		/// Copies the entries into the selected room, persists it, then swaps in a fresh panel and
		/// leaves configuration mode. The name is always copied. Entry problems only show a message
		/// and never stop the save.
		/// </summary>
		public void SaveChanges()
		{
			windowContext.roomsPanels[windowContext.selectedRoom].Room.Name=txtRoomName.Text;

			try
			{
				int firstTableNumber=int.Parse(txtRoomNumber.Text);
				// Accepts 0 to 949. For example, 950 or -1 shows message 44467 and keeps the
				// previous TableStartNumber.
				if(firstTableNumber < 950 && firstTableNumber >= 0)
				{
					windowContext.roomsPanels[windowContext.selectedRoom].Room.TableStartNumber=firstTableNumber;
				}
				else
				{
					GTKViewUtils.ShowMessageDialog(windowContext, Language.Translate(44467));
				}
			}
			catch(FormatException)
			{
				// Non-numeric or empty text shows message 44466 and resets the start number to 0.
				GTKViewUtils.ShowMessageDialog(windowContext, Language.Translate(44466));
				windowContext.roomsPanels[windowContext.selectedRoom].Room.TableStartNumber=0;
			}
			catch(OverflowException)
			{
				// A number too large for int, such as 99999999999, shows message 44467 and keeps
				// the previous value.
				GTKViewUtils.ShowMessageDialog(windowContext, Language.Translate(44467));
			}

			// The room is saved at its index first, and then the whole room set is written as XML.
			windowContext.controller.saveRoom(windowContext.roomsPanels[windowContext.selectedRoom].Room, windowContext.selectedRoom);

			windowContext.controller.saveRoomsInXml();
			
			// Replaces the list entry with a new panel built from the same Room, with editing
			// disabled. reSetRoomPanel is then called for that index.
			windowContext.roomsPanels[windowContext.selectedRoom]=new RVCRoomPanelWT(windowContext, windowContext.roomsPanels[windowContext.selectedRoom].Room);
			windowContext.roomsPanels[windowContext.selectedRoom].EditionEnabled=false;
			windowContext.reSetRoomPanel(windowContext.selectedRoom);

			windowContext.createVerticalButton();

			windowContext.HideConfigurationMode();
		}

		private void DeleteAndSave()
		{
			// A lone room cannot be deleted; the user gets message 44465 and nothing changes.
			if(windowContext.roomsPanels.Count == 1)
			{
				GTKViewUtils.ShowMessageDialog(windowContext, Language.Translate(44465));
				return;
			}
			
			// The panel widget is destroyed before its list entry is removed. deleteRoom receives
			// the same selectedRoom index, which still names the removed room at that point.
			windowContext.roomsPanels[windowContext.selectedRoom].Destroy();
			windowContext.roomsPanels.RemoveAt(windowContext.selectedRoom);
			windowContext.controller.deleteRoom(windowContext.selectedRoom);

			// Re-numbers Ids to match list positions. For example, with rooms 0, 1 and 2, deleting
			// 1 makes the former room 2 take Id 1.
			for(int i=0; i<windowContext.roomsPanels.Count; i++)
			{
				windowContext.roomsPanels[i].Room.Id=i;
			}

			// The selection moves to the first room before saving and redisplaying, because the
			// old index may now be out of range.
			windowContext.selectedRoom=0;
			windowContext.controller.saveRoomsInXml();
			
			windowContext.reSetRoomPanel(0);
			windowContext.createVerticalButton();
			
			windowContext.HideConfigurationMode();
		}
		
		protected void OnBtnRemoveRoomClicked(object sender, EventArgs e)
		{
			// Deletes only when the user confirms with Yes.
			if(MessageDG.ShowQuestionYesNo(windowContext, Constant.ApplicationName, Language.Translate(44464)) == MessageDG.MessageResponse.Yes)
			{
				DeleteAndSave();
			}
		}
		
		protected void OnEvtMoveBoxButtonPressEvent (object o, ButtonPressEventArgs args)
		{
			// Placement is handled entirely by the main window. getImageBox reads
			// windowContext.IsConfigurationBoxMoved when choosing where new items appear.
			windowContext.MoveConfigurationBox();
		}

		/// <summary>
		/// Re-shows the panel for a possibly different window and refreshes the entries from its
		/// selected room. ShowAll makes every child visible, including all three sections, and
		/// ShowForm then hides all but one. Passing -1 reuses savedSeparator; for example, after
		/// the tables button was used, ShowOptions(w, -1) opens tables.
		/// </summary>
		public void ShowOptions(RVCMainWindowUI window, int separator)
		{
			this.windowContext=window;
			txtRoomName.Text=this.windowContext.roomsPanels[this.windowContext.selectedRoom].Room.Name;
			txtRoomNumber.Text=this.windowContext.roomsPanels[this.windowContext.selectedRoom].Room.TableStartNumber.ToString()??"";

			this.ShowAll();

			if(separator != -1)
			{
				this.savedSeparator=separator;
			}

			ShowForm(this.savedSeparator);
		}
		
		public void HideShow()
		{
			// Makes the save box visible and hides the move box.
			evtSaveRoom.Show();
			evtMoveBox.Hide();
		}

		/// <summary>
		/// Builds the layout: table3 holds table1, whose columns are the move box, the vbox3 button
		/// column and hbox1. hbox1 packs properties, tables, objects and the save box. The panel
		/// ends hidden, and handlers are attached last.
		/// </summary>
		protected virtual void Build()
		{
			this.Name="GtkControl.RVCConfigurationWT";

			this.table3=new Gtk.Table(1u, 1u, false);
			this.table3.Name="table3";
			this.table3.RowSpacing=6u;
			this.table3.ColumnSpacing=6u;

			this.table1=new Gtk.Table(1u, 3u, false);
			this.table1.Name="table1";
			this.table1.RowSpacing=6u;
			this.table1.ColumnSpacing=6u;

			this.evtMoveBox=new Gtk.EventBox();
			this.evtMoveBox.Name="evtMoveBox";
			this.table1.Add(this.evtMoveBox);

			this.hbox1=new Gtk.HBox();
			this.hbox1.Name="hbox1";
			this.hbox1.Spacing=6;

			this.vboxProperties=new Gtk.VBox();
			this.vboxProperties.Name="vboxProperties";
			this.vboxProperties.Spacing=6;

			this.table2=new Gtk.Table(1u, 2u, false);
			this.table2.Name="table2";
			this.table2.RowSpacing=6u;
			this.table2.ColumnSpacing=6u;

			this.label1=new Gtk.Label();
			this.label1.Name="label1";
			// Label texts come from Language.Translate with a colon appended.
			this.label1.LabelProp=string.Format(Language.Translate(2501)+":");
			this.table2.Add(this.label1);
			Gtk.Table.TableChild label1Child=(Gtk.Table.TableChild)this.table2[this.label1];
			label1Child.XOptions=Gtk.AttachOptions.Fill;
			label1Child.YOptions=Gtk.AttachOptions.Fill;

			this.txtRoomName=new Gtk.Entry();
			this.txtRoomName.CanFocus=true;
			this.txtRoomName.Name="txtRoomName";
			this.txtRoomName.IsEditable=true;
			this.txtRoomName.InvisibleChar='●';
			// Limits room names to 11 characters at entry time.
			this.txtRoomName.MaxLength=11;
			this.table2.Add(this.txtRoomName);
			Gtk.Table.TableChild txtRoomNameChild=(Gtk.Table.TableChild)this.table2[this.txtRoomName];
			txtRoomNameChild.LeftAttach=1u;
			txtRoomNameChild.RightAttach=2u;
			txtRoomNameChild.YOptions=Gtk.AttachOptions.Fill;

			this.vboxProperties.Add(this.table2);
			Gtk.Box.BoxChild table2Child=(Gtk.Box.BoxChild)this.vboxProperties[this.table2];
			table2Child.Position=0;
			table2Child.Expand=false;
			table2Child.Fill=false;

			this.table4=new Gtk.Table(1u, 2u, false);
			this.table4.Name="table4";
			this.table4.RowSpacing=6u;
			this.table4.ColumnSpacing=6u;

			this.label2=new Gtk.Label();
			this.label2.Name="label2";
			this.label2.LabelProp=string.Format(Language.Translate(394)+":");
			this.table4.Add(this.label2);
			Gtk.Table.TableChild label2Child=(Gtk.Table.TableChild)this.table4[this.label2];
			label2Child.XOptions=Gtk.AttachOptions.Fill;
			label2Child.YOptions=Gtk.AttachOptions.Fill;

			this.txtRoomNumber=new Gtk.Entry();
			// Only the start number entry gets a fixed scaled width.
			this.txtRoomNumber.WidthRequest=ViewUtils.scale(30);
			this.txtRoomNumber.CanFocus=true;
			this.txtRoomNumber.Name="txtRoomNumber";
			this.txtRoomNumber.IsEditable=true;
			this.txtRoomNumber.InvisibleChar='●';
			this.table4.Add(this.txtRoomNumber);
			Gtk.Table.TableChild txtRoomNumberChild=(Gtk.Table.TableChild)this.table4[this.txtRoomNumber];
			txtRoomNumberChild.LeftAttach=1u;
			txtRoomNumberChild.RightAttach=2u;
			txtRoomNumberChild.YOptions=Gtk.AttachOptions.Fill;

			this.vboxProperties.Add(this.table4);
			Gtk.Box.BoxChild table4Child=(Gtk.Box.BoxChild)this.vboxProperties[this.table4];
			table4Child.Position=1;
			table4Child.Expand=false;
			table4Child.Fill=false;

			// The background palette sits inside the properties section at position 2, so it is
			// shown and hidden with that section.
			this.GtkScrolledWindow2=new Gtk.ScrolledWindow();
			this.GtkScrolledWindow2.HeightRequest=ViewUtils.scaleHeight(30);
			this.GtkScrolledWindow2.Name="GtkScrolledWindow2";
			this.GtkScrolledWindow2.ShadowType=Gtk.ShadowType.In;
			Gtk.Viewport backgroundsViewport=new Gtk.Viewport();
			backgroundsViewport.ShadowType=Gtk.ShadowType.None;

			this.hBoxRoomBackgrounds=new Gtk.HBox();
			this.hBoxRoomBackgrounds.HeightRequest=ViewUtils.scaleHeight(30);
			this.hBoxRoomBackgrounds.Name="hBoxRoomBackgrounds";
			this.hBoxRoomBackgrounds.Spacing=ViewUtils.scale(6);
			backgroundsViewport.Add(this.hBoxRoomBackgrounds);
			this.GtkScrolledWindow2.Add(backgroundsViewport);
			this.vboxProperties.Add(this.GtkScrolledWindow2);
			((Gtk.Box.BoxChild)this.vboxProperties[this.GtkScrolledWindow2]).Position=2;

			this.table5=new Gtk.Table(1u, 2u, false);
			this.table5.Name="table5";
			this.table5.RowSpacing=6u;
			this.table5.ColumnSpacing=6u;

			this.btnRemoveRoom=new Gtk.Button();
			this.btnRemoveRoom.CanFocus=true;
			this.btnRemoveRoom.Name="btnRemoveRoom";
			this.btnRemoveRoom.UseUnderline=true;
			this.btnRemoveRoom.Label=string.Format(Language.Translate(395));
			this.table5.Add(this.btnRemoveRoom);
			Gtk.Table.TableChild btnRemoveRoomChild=(Gtk.Table.TableChild)this.table5[this.btnRemoveRoom];
			btnRemoveRoomChild.LeftAttach=1u;
			btnRemoveRoomChild.RightAttach=2u;
			btnRemoveRoomChild.XOptions=Gtk.AttachOptions.Fill;
			btnRemoveRoomChild.YOptions=Gtk.AttachOptions.Fill;

			// This button opens the image selector through OnFileChouserButtonClicked and does not
			// use the background palette.
			this.fileChooserBgRoomPath=new Gtk.Button(Language.Translate(396));
			this.fileChooserBgRoomPath.Name="fileChooserBgRoomPath";
			this.table5.Add(this.fileChooserBgRoomPath);
			((Gtk.Table.TableChild)this.table5[this.fileChooserBgRoomPath]).YOptions=Gtk.AttachOptions.Fill;

			this.vboxProperties.Add(this.table5);
			Gtk.Box.BoxChild table5Child=(Gtk.Box.BoxChild)this.vboxProperties[this.table5];
			table5Child.Position=3;
			table5Child.Expand=false;
			table5Child.Fill=false;

			this.hbox1.Add(this.vboxProperties);
			((Gtk.Box.BoxChild)this.hbox1[this.vboxProperties]).Position=0;

			this.GtkScrolledWindow=new Gtk.ScrolledWindow();
			this.GtkScrolledWindow.Name="GtkScrolledWindow";
			this.GtkScrolledWindow.ShadowType=Gtk.ShadowType.In;
			Gtk.Viewport tablesViewport=new Gtk.Viewport();
			tablesViewport.ShadowType=Gtk.ShadowType.None;

			this.hboxTables=new Gtk.HBox();
			this.hboxTables.Name="hboxTables";
			this.hboxTables.Spacing=ViewUtils.scale(6);
			tablesViewport.Add(this.hboxTables);
			this.GtkScrolledWindow.Add(tablesViewport);
			this.hbox1.Add(this.GtkScrolledWindow);
			((Gtk.Box.BoxChild)this.hbox1[this.GtkScrolledWindow]).Position=1;

			this.GtkScrolledWindow1=new Gtk.ScrolledWindow();
			this.GtkScrolledWindow1.Name="GtkScrolledWindow1";
			this.GtkScrolledWindow1.ShadowType=Gtk.ShadowType.In;
			Gtk.Viewport objectsViewport=new Gtk.Viewport();
			objectsViewport.ShadowType=Gtk.ShadowType.None;

			this.hboxObjects=new Gtk.HBox();
			this.hboxObjects.Name="hboxObjects";
			this.hboxObjects.Spacing=ViewUtils.scale(6);
			objectsViewport.Add(this.hboxObjects);
			this.GtkScrolledWindow1.Add(objectsViewport);
			this.hbox1.Add(this.GtkScrolledWindow1);
			((Gtk.Box.BoxChild)this.hbox1[this.GtkScrolledWindow1]).Position=2;

			this.evtSaveRoom=new Gtk.EventBox();
			this.evtSaveRoom.Name="evtSaveRoom";
			this.hbox1.Add(this.evtSaveRoom);
			Gtk.Box.BoxChild evtSaveRoomChild=(Gtk.Box.BoxChild)this.hbox1[this.evtSaveRoom];
			// Packing from the end keeps the save box at the right edge of hbox1, whatever the
			// sections' widths.
			evtSaveRoomChild.PackType=Gtk.PackType.End;
			evtSaveRoomChild.Position=3;

			this.table1.Add(this.hbox1);
			Gtk.Table.TableChild hbox1Child=(Gtk.Table.TableChild)this.table1[this.hbox1];
			// hbox1 takes the third column of table1. The move box, added with default attachment,
			// takes the first.
			hbox1Child.LeftAttach=2u;
			hbox1Child.RightAttach=3u;

			this.vbox3=new Gtk.VBox();
			this.vbox3.Name="vbox3";
			this.vbox3.Spacing=ViewUtils.scaleHeight(6);

			this.btnRoomProperties=new Gtk.Button();
			this.btnRoomProperties.WidthRequest=ViewUtils.scale(100);
			this.btnRoomProperties.CanFocus=true;
			this.btnRoomProperties.Name="btnRoomProperties";
			this.btnRoomProperties.UseUnderline=true;
			this.btnRoomProperties.Label=string.Format(Language.Translate(2102));
			this.vbox3.Add(this.btnRoomProperties);
			Gtk.Box.BoxChild btnRoomPropertiesChild=(Gtk.Box.BoxChild)this.vbox3[this.btnRoomProperties];
			btnRoomPropertiesChild.Position=0;
			btnRoomPropertiesChild.Expand=false;
			btnRoomPropertiesChild.Fill=false;

			this.btnRoomTables=new Gtk.Button();
			this.btnRoomTables.WidthRequest=ViewUtils.scale(100);
			this.btnRoomTables.CanFocus=true;
			this.btnRoomTables.Name="btnRoomTables";
			this.btnRoomTables.UseUnderline=true;
			this.btnRoomTables.Label=string.Format(Language.Translate(4124));
			this.vbox3.Add(this.btnRoomTables);
			Gtk.Box.BoxChild btnRoomTablesChild=(Gtk.Box.BoxChild)this.vbox3[this.btnRoomTables];
			btnRoomTablesChild.Position=1;
			btnRoomTablesChild.Expand=false;
			btnRoomTablesChild.Fill=false;

			this.btnRoomObjects=new Gtk.Button();
			this.btnRoomObjects.WidthRequest=ViewUtils.scale(100);
			this.btnRoomObjects.CanFocus=true;
			this.btnRoomObjects.Name="btnRoomObjects";
			this.btnRoomObjects.UseUnderline=true;
			this.btnRoomObjects.Label=string.Format(Language.Translate(397));
			this.vbox3.Add(this.btnRoomObjects);
			Gtk.Box.BoxChild btnRoomObjectsChild=(Gtk.Box.BoxChild)this.vbox3[this.btnRoomObjects];
			btnRoomObjectsChild.Position=2;
			btnRoomObjectsChild.Expand=false;
			btnRoomObjectsChild.Fill=false;

			this.btnClose=new Gtk.Button();
			this.btnClose.WidthRequest=ViewUtils.scale(100);
			this.btnClose.CanFocus=true;
			this.btnClose.Name="btnRoomObjects";
			this.btnClose.UseUnderline=true;
			this.btnClose.Label=string.Format(Language.Translate(12228));
			this.btnClose.ModifyBg(Gtk.StateType.Normal, new Gdk.Color(255, 255, 255));
			// Only this handler is wired here rather than in the block at the end of Build. It
			// asks the main window for configuration mode 1.
			this.btnClose.Clicked+=delegate(object sender, EventArgs e) {
				windowContext.ShowConfigurationMode(1);
			};
			this.vbox3.Add(this.btnClose);
			Gtk.Box.BoxChild btnCloseChild=(Gtk.Box.BoxChild)this.vbox3[this.btnClose];
			btnCloseChild.Position=3;
			btnCloseChild.Expand=false;
			btnCloseChild.Fill=false;

			this.table1.Add(this.vbox3);
			Gtk.Table.TableChild vbox3Child=(Gtk.Table.TableChild)this.table1[this.vbox3];
			// The button column takes the middle column of table1 and only fills horizontally.
			vbox3Child.LeftAttach=1u;
			vbox3Child.RightAttach=2u;
			vbox3Child.XOptions=Gtk.AttachOptions.Fill;

			this.table3.Add(this.table1);
			this.Add(this.table3);

			// ShowAll realizes the whole tree first, and then the sections and the panel itself
			// are hidden. As a result, nothing appears until ShowOptions or another caller shows
			// it.
			if(this.Child != null)
			{
				this.Child.ShowAll();
			}

			this.vboxProperties.Hide();
			this.hboxTables.Hide();
			this.GtkScrolledWindow.Hide();
			this.hboxObjects.Hide();
			this.GtkScrolledWindow1.Hide();
			this.Hide();

			// The section buttons, remove button and background button use Clicked. The event
			// boxes use ButtonPressEvent because they are not buttons.
			this.btnRoomProperties.Clicked+=new EventHandler(this.OnBtnRoomPropertiesClicked);
			this.btnRoomTables.Clicked+=new EventHandler(this.OnBtnRoomTablesClicked);
			this.btnRoomObjects.Clicked+=new EventHandler(this.OnBtnRoomObjectsClicked);
			this.btnRemoveRoom.Clicked+=new EventHandler(this.OnBtnRemoveRoomClicked);
			this.fileChooserBgRoomPath.Clicked+=new EventHandler(this.OnFileChouserButtonClicked);
			this.evtSaveRoom.ButtonPressEvent+=new ButtonPressEventHandler(this.OnEventbox1ButtonPressEvent);
			this.evtMoveBox.ButtonPressEvent+=new ButtonPressEventHandler(this.OnEvtMoveBoxButtonPressEvent);
		}
	}
}
