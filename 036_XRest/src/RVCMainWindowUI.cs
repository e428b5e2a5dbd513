/*
 * Runs a modal, undecorated dialog that lays out a restaurant's rooms on a Gtk.Fixed sized by
 * ViewUtils scaling, with one RVCRoomPanelWT per room and only the selected panel placed inside
 * roomHolder. A menu bar holds one button per room, and pressing one swaps the visible panel
 * through ShowRoom. A configuration box with configuration and new-room widgets toggles the
 * selected panel's edit mode and pauses or resumes the controller's refresh timer. Outside edit
 * mode, a click on the dialog cycles which table information is shown and redraws every table.
 * GetTableNumber reuses the same dialog as a modal picker that returns SelectedTableNumber once
 * Run ends.
 */
using System;
using System.Collections.Generic;
using Gtk;
using RalnoRa.Utils;
using System.Timers;

namespace XRest
{
	/// <summary>
	/// Widget que permite gerenciar as mesas de um restaurante
	/// </summary>
	public class RVCMainWindowUI : Gtk.Dialog
	{
		private MainWindow context;
		private int _selectedTableNumber;
		/// <summary>
		/// Set to true only by GetTableNumber and cleared by ResetTableRequest, so it tells whether
		/// the dialog is running as a table picker.
		/// </summary>
		private bool _returnTableNumberRequest;
		private RVCRoomBE.TableVisibleInfo _tableVisibleInfo;
		private Gtk.UIManager UIManager;
		private Gtk.HBox hbox1;
		private Gtk.Table tblFrontWindow;
		private Gtk.Fixed fixedMain;
		/// <summary>
		/// Index into roomsPanels and into the menu bar's room buttons, so both lists must stay in
		/// the same order.
		/// </summary>
		public int selectedRoom;
		public Gtk.VBox verticalTableButtons;
		public System.Collections.Generic.List<RVCRoomPanelWT> roomsPanels;
		public RVCControllerBO controller;
		private Gtk.Fixed roomHolder;
		private Gtk.Fixed fixedConfigurationBox;
		private RVCConfigurationWT configurationWidget;
		private RVCNewRoomWT newRoomWidget;
		private RVCMenuBarWT menuBar;
		/// <summary>
		/// Tracks which of the two vertical positions the configuration box is at;
		/// MoveConfigurationBox flips it.
		/// </summary>
		private bool isConfigurationBoxMoved;

		public int SelectedTableNumber
		{
			get { return _selectedTableNumber; }
			set { _selectedTableNumber = value; }
		}

		public bool ReturnTableNumberRequest
		{
			get { return _returnTableNumberRequest; }
			set { _returnTableNumberRequest = value; }
		}
		
		public RVCRoomBE.TableVisibleInfo TableVisibleInfo
		{
			get { return _tableVisibleInfo; }
			set { _tableVisibleInfo = value; }
		}
		

		/// <summary>
		/// Needs at least one room, because roomsPanels[0] is placed in roomHolder below.
		/// </summary>
		public RVCMainWindowUI (MainWindow context, List<RVCRoomBE> rooms, RVCControllerBO controller)
		{
			if (IniFile.ScreenMode.Trim ().ToUpper () == "FULLSCREEN")
				Fullscreen ();

			this.context = context;

			TransientFor = context;
			Modal = true;
			TypeHint = Gdk.WindowTypeHint.Dialog;
			WindowPosition = Gtk.WindowPosition.CenterAlways;

			Decorated = false;
			// Build must run before any use of fixedMain, and the menu bar must exist before
			// createVerticalButton, which destroys the current bar before building a new one.
			Behavoir ();
			Build ();
			Resize (ViewUtils.scale (1024), ViewUtils.scaleHeight (768));

			roomsPanels = new System.Collections.Generic.List<RVCRoomPanelWT> ();
			this.controller = controller;
			this.selectedRoom = 0;
			verticalTableButtons = new Gtk.VBox ();
					
			// Panels are added in the order of the rooms list, which fixes the index each room is
			// later reached by.
			for (int a = 0; a < rooms.Count; a++)
				AddRoom (rooms [a]);
			
			fixedMain.WidthRequest = ViewUtils.scale (1024);
			fixedMain.HeightRequest = ViewUtils.scaleHeight (768);
			// Monta o quadro de mesas
			roomHolder = new Fixed ();
			roomHolder.WidthRequest = ViewUtils.scale (1024);
			roomHolder.HeightRequest = ViewUtils.scaleHeight (768);
			roomHolder.Add (roomsPanels [selectedRoom]);
			fixedMain.Add (roomHolder);
			
			/*  criando horizontal bar */
			menuBar = new RVCMenuBarWT (this);
			createVerticalButton ();
			
			fixedConfigurationBox = new Fixed ();
			fixedConfigurationBox.WidthRequest = ViewUtils.scale (953);
			fixedConfigurationBox.HeightRequest = ViewUtils.scaleHeight (187);
			fixedConfigurationBox.Add(GTKViewUtils.GenerateImage(Constant.PathRVCImages + "program//configuration_box.png", ViewUtils.scale (953), ViewUtils.scale (187)));

			configurationWidget = new RVCConfigurationWT (this);
			newRoomWidget = new RVCNewRoomWT (this);
			
			fixedConfigurationBox.Put (configurationWidget, 0, ViewUtils.scale (45));
			fixedConfigurationBox.Put (newRoomWidget, ViewUtils.scale (80), ViewUtils.scaleHeight (45));
			
			fixedMain.Put (fixedConfigurationBox, ViewUtils.scale (25), ViewUtils.scaleHeight (570));
			
			// ShowAll also realizes the hidden parts, so the configuration box and new-room widget
			// are hidden again right after it.
			fixedMain.ShowAll ();
			
			fixedConfigurationBox.Hide ();
			newRoomWidget.Hide ();

			menuBar.Events = Gdk.EventMask.PointerMotionMask |
							 Gdk.EventMask.PointerMotionHintMask |
							 Gdk.EventMask.ButtonMotionMask |
							 Gdk.EventMask.Button1MotionMask |
							 Gdk.EventMask.Button2MotionMask |
							 Gdk.EventMask.Button3MotionMask;

			this.isConfigurationBoxMoved = false;
			// Ends construction with the table picker state cleared and every table showing its
			// current availability and description.
			ReSetAvailability ();
		}

		private void Behavoir ()
		{
			// Stops automatic refresh whenever the dialog is hidden, for example when Run returns.
			this.Hidden += delegate {
				if (controller.TimerRefresh != null) {
					controller.TimerRefresh.Enabled = false;
				}
			};
			this.AddEvents ((int)Gdk.EventMask.ButtonPressMask);
			this.ButtonPressEvent += RefreshTablesInfoHandler;
		}

		/// <summary>
		///     Atualiza a disponibilidade e descrição das mesas de todos as quadros
		/// </summary>
		public void ReSetAvailability ()
		{
			ResetTableRequest ();
			foreach (RVCRoomPanelWT room in roomsPanels) {
				foreach (RVCRoomTableWT table in room.listTablesWT) {
					table.SetAvailable (table.TableRoom.Availability);
					table.RefreshDescription (TableVisibleInfo);
				}
			}
		}
		
		/// <summary>
		///     Reinicializa as variáveis das janelas de requisição das mesas
		/// </summary>
		public void ResetTableRequest() {
			_selectedTableNumber = 0;
			_returnTableNumberRequest = false;
		}
		
		/// <summary>
		///     Atualiza a descrição das informações das mesas (nomes e/ou imprimir)
		/// </summary>
		/// <param name="tableId">
		///     id da mesa
		/// </param>
		public void RefreshDescription (int tableId)
		{
			foreach (RVCRoomPanelWT room in roomsPanels) {
				foreach (RVCRoomTableWT table in room.listTablesWT) {
					if (table.CurrentTableNumber == tableId)
						table.RefreshDescription (TableVisibleInfo);
				}
			}
		}

		/// <summary>
		///     returning program main context
		/// </summary>
		/// <returns>program main</returns>
		public MainWindow GetProgramMainContext ()
		{
			return context;
		}
		
		/// <summary>
		///     Retorna o número da mesa selecionada
		/// </summary>
		public int GetTableNumber ()
		{
			_returnTableNumberRequest = true;
			Run();
			
			return _selectedTableNumber;			
		}
		
		/// <summary>
		///   Adiciona o painel de uma sala
		/// </summary>
		private void AddRoom(RVCRoomBE room)
		{
			roomsPanels.Add(new RVCRoomPanelWT(this, room));
		}
		// create a horizontal bar for all rooms of restaurant
		public void createVerticalButton ()
		{
			// clean existing horrizontal bar
			menuBar.Destroy ();
			menuBar = null;

			menuBar = new RVCMenuBarWT (this);

			for (int a= 0; a< roomsPanels.Count; a++) {
				// get the selected button
				RVCMenuBarWT.RoomBtn btnRoom = menuBar.AddButton (roomsPanels [a].Room);

				// sending signal event for change room
				btnRoom.ButtonPressEvent += delegate(object o, ButtonPressEventArgs args) {
					ShowRoom ((o as RVCMenuBarWT.RoomBtn).RoomId);
					// Marks the press as handled, so it does not reach the dialog's handler that
					// cycles table information.
					args.RetVal = true;
				};
			}

			// create new horizontal bar on main window
			fixedMain.Put (menuBar, ViewUtils.scale (980), ViewUtils.scaleHeight (20));
			menuBar.ShowAll ();
		}

		public void ShowRoom (int roomId)
		{
			// Removes the old panel and deselects its button before selectedRoom changes, because
			// both are looked up by the old index.
			roomHolder.Remove (roomsPanels [selectedRoom]);
			menuBar.GetRoomAtIndex (selectedRoom).SetDeselected ();
			selectedRoom = roomId;
			menuBar.GetRoomAtIndex (selectedRoom).SetSelected ();
			roomHolder.Add (roomsPanels [selectedRoom]);
			roomHolder.Show ();
			// redraw real time horrizontal bar
			// fix for mono
			menuBar.Hide ();
			menuBar.Show ();
		}

		// change the background picture from room
		public void paintBackground ()
		{
			roomsPanels [selectedRoom].paintBackgroundImage ();
		}

		// once created a new room, the fixed roompanel should be reset and add to refreash it
		public void refreshRoomPanel (int deleted)
		{
			roomHolder.Remove (roomsPanels [deleted]);

			roomHolder.Add (roomsPanels [selectedRoom]);
		}
		
		public RVCRoomPanelWT getSelectedPanel() 
		{
			return roomsPanels[selectedRoom];
		}

		public void verticalButtonRemove ()
		{
			verticalTableButtons.Children [selectedRoom].Destroy ();
		}

		public void ShowConfigurationMode(int separator)
		{
			// Visibility of the configuration box decides the direction: visible leaves edit mode
			// and restarts the timer, hidden enters edit mode and stops it.
			if (fixedConfigurationBox.Visible) 
			{
				roomsPanels[selectedRoom].EditionEnabled = false;
				fixedConfigurationBox.Hide ();
				menuBar.HideShowRoomsButtons ();
				menuBar.Show();
				controller.TimerRefresh.Enabled = true;
			} 
			else 
			{
				roomsPanels[selectedRoom].EditionEnabled = true;
				fixedConfigurationBox.Show();
				configurationWidget.ShowOptions(this, separator);
				menuBar.HideShowRoomsButtons ();
				controller.TimerRefresh.Enabled = false;
			}
			// Runs in both branches, so the new-room button flips visibility each time
			// configuration mode is toggled.
			menuBar.HideShowNewRoomButton();
		}

		public void reSetRoomPanel(int index)
		{
			roomHolder.Remove (roomsPanels[index]);
			// Replaces roomHolder with a fresh Fixed showing the panel at index, then redraws all
			// tables.
			roomHolder.Destroy ();
			roomHolder = new Fixed ();

			roomHolder.WidthRequest = ViewUtils.scale(1024);
			roomHolder.HeightRequest = ViewUtils.scaleHeight (768);
			roomHolder.Add (roomsPanels[index]);
			fixedMain.Add (roomHolder);
			roomHolder.ShowAll ();

			ReSetAvailability();
		}
				
		public void ShowHideAddRoomMode() 
		{
			// Works like ShowConfigurationMode but keyed on the new-room widget, hiding the
			// configuration widget while a room is being added.
			if (newRoomWidget.Visible) {
				roomsPanels[selectedRoom].EditionEnabled = false;
				configurationWidget.Show();
				fixedConfigurationBox.Hide();
				menuBar.HideShowRoomsButtons();
				newRoomWidget.Hide();
			} else {
				roomsPanels[selectedRoom].EditionEnabled = true;
				configurationWidget.Hide();
				fixedConfigurationBox.Show();
				menuBar.HideShowRoomsButtons();
				newRoomWidget.ResetValues();
				newRoomWidget.Show();
			}
			menuBar.HideShowConfigurationButton();
		}

		public void HideConfigurationMode() 
		{
			// Removing and putting the box again returns it to its default spot at scaled (25,
			// 570).
			fixedMain.Remove(fixedConfigurationBox);
			fixedMain.Put(fixedConfigurationBox, ViewUtils.scale (25), ViewUtils.scaleHeight (570));
			
			fixedConfigurationBox.Hide();

			configurationWidget.Hide();					
		}
		
		public void HideVerticalEditionBox() {
			
			roomsPanels[selectedRoom].EditionEnabled = false;
			fixedConfigurationBox.Hide();
			
		}
		
		protected void OnDeleteEvent (object o, DeleteEventArgs args)
		{
			// Returning true stops the default delete handling, so closing from the window manager
			// does not destroy the dialog.
			args.RetVal = true;
		}

		public RVCMenuBarWT MenuBar {
			get {
				return menuBar;
			}
			set {
				menuBar = value;
			}
		}

		public bool IsConfigurationBoxMoved {
			get {
				return isConfigurationBoxMoved;
			}
			set {
				isConfigurationBoxMoved = value;
			}
		}

		public void MoveConfigurationBox ()
		{
			// Flips the box between scaled y 570 and y 10, keeping x at 25.
			if (isConfigurationBoxMoved) 
			{
				fixedMain.Move (fixedConfigurationBox, ViewUtils.scale (25), ViewUtils.scaleHeight (570));
				isConfigurationBoxMoved = false;
			} 
			else 
			{
				fixedMain.Move(fixedConfigurationBox, ViewUtils.scale (25), ViewUtils.scaleHeight (10));
				isConfigurationBoxMoved = true;
			}
		}

		/// <summary>
		///   Efetua um refresh das informações de uma mesa
		/// </summary>
		private void RefreshTablesInfoHandler (object sender, ButtonPressEventArgs args)
		{
			// Only acts outside edit mode. With ShowTableTime equal to 1 and ShowUserOnBoards on,
			// clicks cycle Description, Total, TimeElapsed, Employee and back to Description; with
			// both off they alternate between Description and Total.
			if (!roomsPanels [selectedRoom].EditionEnabled) {
				if (TableVisibleInfo == RVCRoomBE.TableVisibleInfo.Description)
					TableVisibleInfo = RVCRoomBE.TableVisibleInfo.Total;
				else if (TableVisibleInfo == RVCRoomBE.TableVisibleInfo.Total && IniFile.TerminalConfiguration.ShowTableTime == 1)
					TableVisibleInfo = RVCRoomBE.TableVisibleInfo.TimeElapsed;
				else if ((TableVisibleInfo == RVCRoomBE.TableVisibleInfo.TimeElapsed || TableVisibleInfo == RVCRoomBE.TableVisibleInfo.Total) && IniFile.TerminalConfiguration.TerminalMisc.ShowUserOnBoards)
					TableVisibleInfo = RVCRoomBE.TableVisibleInfo.Employee;
				else
					TableVisibleInfo = RVCRoomBE.TableVisibleInfo.Description;

				ReSetAvailability ();
			}
		}

		protected virtual void Build ()
		{
			UIManager = new Gtk.UIManager ();
			Gtk.ActionGroup defaultGroup = new Gtk.ActionGroup ("Default");
			UIManager.InsertActionGroup (defaultGroup, 0);
			AddAccelGroup (UIManager.AccelGroup);
			Name = "GtkControl.RVCMainWindowUI";
			Title = "Rooms Board";
			WindowPosition = Gtk.WindowPosition.CenterOnParent;
			AllowShrink = true;
			hbox1 = new Gtk.HBox ();
			hbox1.Name = "hbox1";
			hbox1.Spacing = 6;
			tblFrontWindow = new Gtk.Table (1, 1, false);
			tblFrontWindow.Name = "tblFrontWindow";
			fixedMain = new Gtk.Fixed ();
			fixedMain.Name = "fixedMain";
			// Without its own GDK window, fixedMain lets its parent receive the clicks that
			// RefreshTablesInfoHandler listens for.
			fixedMain.HasWindow = false;
			tblFrontWindow.Add (fixedMain);
			Gtk.Table.TableChild fixedMainChild = (Gtk.Table.TableChild)tblFrontWindow [fixedMain];
			fixedMainChild.YOptions = Gtk.AttachOptions.Fill;
			hbox1.Add (tblFrontWindow);
			Gtk.Box.BoxChild tableChild = (Gtk.Box.BoxChild)hbox1 [tblFrontWindow];
			tableChild.Position = 0;
			VBox.Add (hbox1);
			if (Child != null)
				Child.ShowAll ();
			// These small defaults are overridden by the Resize to scaled 1024 by 768 in the
			// constructor.
			DefaultWidth = ViewUtils.scale (498);
			DefaultHeight = ViewUtils.scaleHeight (211);
			DeleteEvent += OnDeleteEvent;
		}
	}
}
