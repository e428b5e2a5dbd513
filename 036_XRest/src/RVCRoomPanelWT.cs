/*
 * Shows a room as a fixed-size canvas with a background image and one widget per room object and
 * table, each wrapped in an event box. Users can either pick a table or, in edition mode, drag
 * items and open their menus with a right click. The constructor builds the container, resolves
 * the background image path and places objects, then tables, at stored positions converted with
 * ViewUtils.scale. A left press either hands a table number to the main window or starts a drag.
 * Motion events move a temporary clone, and the release moves the real widget and writes its
 * position back into the room entity. The three handlers share the drag state kept in currCtrl,
 * currClone and the origin and pointer fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;

using RalnoRa.Utils;
using RalnoRa.Entities;
using System.IO;

namespace XRest
{
	public class RVCRoomPanelWT : BinContainer
	{

		#region UI Start

		private  global::Gtk.Image imgBackground;

		private  global::Gtk.Fixed fixedRoomContainer;

		/// <summary>
		/// Creates the Fixed that holds the background and every item, and hooks its motion
		/// handler, which drives the drag clone.
		/// </summary>
		protected virtual void Build ()
		{
		this.Name = "RVCRoomPanel";

		// Container child RVCRoomPanel.Gtk.Container+ContainerChild
		this.fixedRoomContainer = new global::Gtk.Fixed();
		this.fixedRoomContainer.Events = ((global::Gdk.EventMask)(252));
		this.fixedRoomContainer.Name = "fixedRoomContainer";
		this.fixedRoomContainer.HasWindow = false;
		this.Add (this.fixedRoomContainer);
		if ((this.Child != null)) {
			this.Child.ShowAll ();
		}
		this.Show ();
		this.fixedRoomContainer.MotionNotifyEvent += new Gtk.MotionNotifyEventHandler (this.OnFixed1MotionNotifyEvent);
		}

		#endregion UI End

		#region Variables

		/// <summary>
		/// Availability of persons in the table.
		/// </summary>
		public enum Availability
		{
			/// <summary>
			/// The open.
			/// </summary>
			OPEN, 
			/// <summary>
			/// The occuppied.
			/// </summary>
			OCCUPPIED, 
			/// <summary>
			/// The consult.
			/// </summary>
			CONSULT
		}

		/// <summary>
		/// Event box pressed to start the current drag; null when no drag is active.
		/// </summary>
		private Widget currCtrl;
		/// <summary>
		/// Temporary copy of the dragged widget that follows the pointer; created on the first
		/// motion event and destroyed on release.
		/// </summary>
		private Widget currClone;
		/// <summary>
		/// Origin of the pressed widget in fixedRoomContainer coordinates, taken at press time.
		/// </summary>
		private int origX;
		private int origY;
		/// <summary>
		/// Pointer position inside fixedRoomContainer at press time, used as the drag offset.
		/// </summary>
		private int pointX;
		private int pointY;
		/// <summary>
		/// Set on a left press in edition mode and cleared on release; motion events move the clone
		/// only while it is set.
		/// </summary>
		private bool isDragged;

		/// <summary>
		/// The list tablesw.
		/// </summary>
		public List<RVCRoomTableWT> listTablesWT;

		private RVCMainWindowUI window;

		private RVCRoomBE room;
		/// <summary>
		/// Gets or sets the room.
		/// </summary>
		/// <value>The room.</value>
		public RVCRoomBE Room {
			get {
				return this.room;
			}
			set {
				this.room = value;
			}
		}

		private bool editionEnabled;
		/// <summary>
		/// Index into room.Tables or room.Objects, depending on whether the last pressed widget
		/// wraps a table or an object; MoveControl writes the new position at this index.
		/// </summary>
		private int currentSelected = 0;
		/// <summary>
		/// Gets or sets the index of the current selected.
		/// </summary>
		/// <value>The index of the current selected.</value>
		public int CurrentSelected {
			get {
				return this.currentSelected;
			}
			set {
				this.currentSelected = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="RVCRoomPanelWT"/> edition enabled.
		/// </summary>
		/// <value><c>true</c> if edition enabled; otherwise, <c>false</c>.</value>
		public bool EditionEnabled {
			get {
				return this.editionEnabled;
			}
			set {
				this.editionEnabled = value;
			}
		}
		#endregion Variables

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="RVCRoomPanelWT"/> class.
		/// </summary>
		/// <param name="window">Window.</param>
		/// <param name="room">Room.</param>
		public RVCRoomPanelWT (RVCMainWindowUI window, RVCRoomBE room)
		{
			this.room = room;
			this.window = window;
			// Build must run before anything is put into fixedRoomContainer, because it creates
			// that container.
			this.Build ();
			GTKViewUtils.RecursiveSet (this.AllChildren);

			GTKViewUtils.RecursiveSet (this.AllChildren);

            editionEnabled = false;

			this.WidthRequest = ViewUtils.scale(1024);
			this.HeightRequest = ViewUtils.scaleHeight(768);
			// Every call to GetMovingTable appends here, including the calls CloneCurrCtrl makes
			// for drag clones.
			listTablesWT = new List<RVCRoomTableWT> ();
			// Draws the room's background image.
			try {
				// A missing image path is rewritten on the room entity itself: first to the same
				// file name under Constant.PathRVCImages, otherwise to transparent.png under the
				// style images path. Later calls to paintBackgroundImage therefore use the
				// resolved path.
				if (!File.Exists (room.ImageUri))
				{
					Log.Write ("Image missing:" + room.ImageUri);
					if (File.Exists (Constant.PathRVCImages + System.IO.Path.GetFileName (room.ImageUri)))
					{
						room.ImageUri = Constant.PathRVCImages + System.IO.Path.GetFileName (room.ImageUri);
					}
					else
					{
						room.ImageUri = Constant.PathStyleImageColor + "transparent.png";
					}
				}
				// The background is added before any item, so it is the first child of the
				// container.
				imgBackground = GTKViewUtils.GenerateImage (room.ImageUri, ViewUtils.scale(1024), ViewUtils.scaleHeight(768));
				fixedRoomContainer.Add (imgBackground);
				imgBackground.Show ();
			} catch (Exception e) {
				Log.Write (e);
			}

		    // Objects are placed before tables, and each item is put at its scaled stored
		    // position.
		    foreach (var roomObject in room.Objects)
		    {
		        AddMovingObject (roomObject);
		    }

		    for (int i = 0; i < room.Tables.Count; i++) {
				AddMovingTable (room.Tables [i]);
			}
		}
		#endregion Constructor

		/// <summary>
		/// Paints the background image.
		/// </summary>
		public void paintBackgroundImage ()
		{
		    #region Update the background

			// Swaps the background widget for a freshly generated one from room.ImageUri. Only
			// FileNotFoundException is caught; any other exception propagates to the caller.
			try {
					this.fixedRoomContainer.Remove (this.imgBackground);
					this.imgBackground = GTKViewUtils.GenerateImage (this.room.ImageUri, ViewUtils.scale(1024), ViewUtils.scaleHeight(768));
					this.fixedRoomContainer.Add (this.imgBackground);
					this.imgBackground.Show ();

			} catch (FileNotFoundException) {
				Console.WriteLine ("Error.: 001 [File NotFound]");
			}

            #endregion Update the background
		}

		#region Moving Object

		/// <summary>
		/// Adds the moving object.
		/// </summary>
		/// <param name="roomObject">Room object.</param>
		public void AddMovingObject (RVCRoomBE.Object roomObject)
		{
			// Negative stored coordinates are clamped to zero on the entity itself before placing;
			// for example, -15 becomes 0.
			if (roomObject.XPosition < 0) {
				roomObject.XPosition = 0;
			}
			if (roomObject.YPosition < 0) {
				roomObject.YPosition = 0;
			}
			// VisibleWindow false keeps the event box from painting its own window, while it still
			// receives the press and release events wired below.
			var movingObject = GetMovingObject (roomObject);
			movingObject.VisibleWindow = false;
			movingObject.ButtonPressEvent += OnButtonPressed;
			movingObject.ButtonReleaseEvent += OnButtonReleased;
			this.fixedRoomContainer.Put (movingObject, ViewUtils.scale(roomObject.XPosition), ViewUtils.scaleHeight(roomObject.YPosition));
			this.ShowAll ();
		}

		/// <summary>
		/// Adds the moving table.
		/// </summary>
		/// <param name="table">Table.</param>
		public void AddMovingTable (RVCRoomBE.Table table)
		{
			// Same clamping and wiring as AddMovingObject. The table's event box is created
			// hidden, so the ShowAll on the container is what makes it visible.
			if (table.XPosition < 0) {
				table.XPosition = 0;
			}
			if (table.YPosition < 0) {
				table.YPosition = 0;
			}
			var movingTable = GetMovingTable (table);
			movingTable.VisibleWindow = false;
			movingTable.ButtonPressEvent += OnButtonPressed;
			movingTable.ButtonReleaseEvent += OnButtonReleased;
			this.fixedRoomContainer.Put (movingTable, ViewUtils.scale(table.XPosition), ViewUtils.scaleHeight(table.YPosition));
			fixedRoomContainer.ShowAll ();
		}

		/// <summary>
		/// Gets the moving object.
		/// </summary>
		/// <returns>The moving object.</returns>
		/// <param name="roomObject">Room object.</param>
		private EventBox GetMovingObject (RVCRoomBE.Object roomObject)
		{
			// The object widget gets a reference to this panel; the event box adds nothing but
			// event handling around it.
			var obj = new RVCRoomObjectWT (roomObject, this);
			var eventBox = new EventBox {
				Name = "Object"
			};
			eventBox.Add (obj);
			return eventBox;
		}

		/// <summary>
		/// Gets the moving table.
		/// </summary>
		/// <returns>The moving table.</returns>
		/// <param name="table">Table.</param>
		private EventBox GetMovingTable (RVCRoomBE.Table table)
		{
			// Availability is applied after the table widget is wrapped, using the value stored on
			// the table entity.
			var tempTable = new RVCRoomTableWT (this.room, table);
			this.listTablesWT.Add (tempTable);
			var eventBox = new EventBox {
				Visible = false,
				Name = "Table Xpto"
			};
			eventBox.Add (tempTable);
			tempTable.SetAvailable (table.Availability);
			return eventBox;
		}
		#endregion Moving Object

		/// <summary>
		/// Clones the current ctrl.
		/// </summary>
		/// <returns>The current ctrl.</returns>
		private Widget CloneCurrCtrl ()
		{
			// The clone is built from the same entity as the pressed widget, so it shows the same
			// item. When currCtrl is null, the clone falls back to a new default table entity.
			Widget widget = null;
			if (this.currCtrl != null && this.currCtrl is EventBox) {
				if ((this.currCtrl as EventBox).Child.GetType ().Equals (typeof(RVCRoomTableWT))) {
					widget = GetMovingTable (((this.currCtrl as EventBox).Child as RVCRoomTableWT).TableRoom);
				} else if ((this.currCtrl as EventBox).Child.GetType ().Equals (typeof(RVCRoomObjectWT))) {
					widget = GetMovingObject (((this.currCtrl as EventBox).Child as RVCRoomObjectWT).ObjectRoom);
				}
				(widget as EventBox).VisibleWindow = false;
			}
			if (widget == null) {
				widget = GetMovingTable (new RVCRoomBE.Table (0, 100, 100, "m2.png", false));
			}
			return widget;
		}

		/// <summary>
		/// Moves the clone.
		/// </summary>
		/// <param name="wdg">Wdg.</param>
		/// <param name="eventX">Event x.</param>
		/// <param name="eventY">Event y.</param>
		private void MoveClone (ref Widget wdg, object eventX, object eventY)
		{
			// On the first motion event of a drag, the clone is created and added to the
			// container. The ref parameter stores it in currClone, and later events only move it.
			if (wdg == null) {
				wdg = CloneCurrCtrl ();
				fixedRoomContainer.Add (wdg);
				ShowAll ();
			}
			MoveControl (wdg, eventX, eventY, true);
		}

		/// <summary>
		/// Moves the control.
		/// </summary>
		/// <param name="wdg">Wdg.</param>
		/// <param name="eventX">Event x.</param>
		/// <param name="eventY">Event y.</param>
		/// <param name="isClone">If set to <c>true</c> is clone.</param>
		private void MoveControl (Widget wdg, object eventX, object eventY, bool isClone)
		{

			// Works out to 2*origX + eventX - pointX. For example, origX 100, eventX 40 and pointX
			// 130 give 200 + 40 - 130 = 110.
			int posX = origX + Convert.ToInt32 (eventX) + origX - pointX;
			int posY = origY + Convert.ToInt32 (eventY) + origY - pointY;

			if (posX < 0) {
				posX = 0;
			}
			if (posY < 0) {
				posY = 0;
			}
			// The right limit subtracts the widget width after scaling 984. The bottom limit
			// subtracts the height before scaling 768.
			if (posX > ViewUtils.scale (984) - (wdg as EventBox).Allocation.Width) {
				posX = ViewUtils.scale (984) - (wdg as EventBox).Allocation.Width;
			}
			if (posY > ViewUtils.scaleHeight (768 - (wdg as EventBox).Allocation.Height)) {
				posY = ViewUtils.scaleHeight (768 - (wdg as EventBox).Allocation.Height);
			}
			fixedRoomContainer.Move (wdg, posX, posY);
			// Only the real move on release writes back to the entity, converting the position
			// back to stored units with scaleBase. Clone moves never touch the room data. A
			// NullReferenceException here is swallowed and the widget stays where it was moved.
			if (!isClone) {
				try {
					if ((wdg as EventBox).Child.GetType ().Equals (typeof(RVCRoomTableWT))) {
						this.room.Tables [currentSelected].XPosition = ViewUtils.scaleBase (posX);
						this.room.Tables [currentSelected].YPosition = ViewUtils.scaleBaseHeight (posY);
					} else if ((wdg as EventBox).Child.GetType ().Equals (typeof(RVCRoomObjectWT))) {
						this.room.Objects [currentSelected].XPosition = ViewUtils.scaleBase (posX);
						this.room.Objects [currentSelected].YPosition = ViewUtils.scaleBaseHeight (posY);
					}
				} catch (System.NullReferenceException) {
				}
			}

			fixedRoomContainer.QueueDraw ();
		}

		#region Events

		/// <summary>
		/// Raises the button pressed event.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="a">Arguments.</param>
		protected void OnButtonPressed (object sender, ButtonPressEventArgs a)
		{
            // add validation to access menu
            UserBE logUser = GlobalVars.GlobalListEmployee.FirstOrDefault(x => x.Id == GlobalVars.GlobalEmployeeNumber);
            // If no employee matches GlobalEmployeeNumber, the permission check is skipped and the
            // press is handled. A user lacking both permissions gets message 57 and nothing else
            // happens.
            if (logUser != null)
            {
                if (!Function.ValidatePermission(logUser, "xdpos_operations_tableselection") && !Function.ValidatePermission(logUser, Permission.AppGeneralPermission))
                {
                    MessageDG.ShowExclamation(window, Constant.ApplicationName, Localization.Language.Translate(57));
                    return;
                }
            }

            if (a.Event.Button == 1) {
				if (!this.editionEnabled) {
					if ((sender as EventBox).Child.GetType ().Equals (typeof(RVCRoomTableWT))) {
						int initialTableNumber;
						try {
							// A table number of -1 means the number is derived as
							// SelectedTableIndex plus the room's TableStartNumber. For example,
							// index 3 with start 10 gives 13.
							initialTableNumber = ((sender as EventBox).Child as RVCRoomTableWT).TableRoom.Number == -1 ? 
								((sender as EventBox).Child as RVCRoomTableWT).SelectedTableIndex + ((sender as EventBox).Child as RVCRoomTableWT).room.TableStartNumber : 
								((sender as EventBox).Child as RVCRoomTableWT).TableRoom.Number;

							if (initialTableNumber <= GlobalVars.GlobalMaxBoardNumber) {
								// The window is hidden first. Then the number is either stored for
								// a caller that requested it or set as the board number on the
								// main context. Finally the panel is refreshed.
								window.Hide ();

								if (window.ReturnTableNumberRequest)
								{
									window.SelectedTableNumber = initialTableNumber;
								}
								else
								{
									window.GetProgramMainContext().SetBoardNumber (initialTableNumber, false, true);
								}
								window.refreshRoomPanel (0);
							} else {
								MessageDG.ShowInfo (this.window, Constant.ApplicationName, string.Format (Localization.Language.Translate (12113), GlobalVars.GlobalMaxBoardNumber));
							}
						} catch (Exception) {
						}
					}
				} else {
					// Outside edition mode a left press on an object does nothing; this branch
					// starts a drag in edition mode.
					if (editionEnabled) {
						window.ShowConfigurationMode (-1);
						window.ShowConfigurationMode (-1);
					}
					isDragged = true;
					currCtrl = sender as Widget;
					currCtrl.TranslateCoordinates (fixedRoomContainer, 0, 0, out origX, out origY);
					//define index of the selected object. For ensure feature working.
					if ((currCtrl as EventBox).Child.GetType ().Equals (typeof(RVCRoomTableWT))) {
						RVCRoomTableWT currentTable = ((currCtrl as EventBox).Child as RVCRoomTableWT);
						// If the entity is not found in the room list, IndexOf returns -1 and the
						// previous currentSelected is kept.
						currentSelected = room.Tables.IndexOf (currentTable.TableRoom) == -1 ? currentSelected : room.Tables.IndexOf (currentTable.TableRoom);
					} else {
						RVCRoomObjectWT currentObj = ((currCtrl as EventBox).Child as RVCRoomObjectWT);
						currentSelected = room.Objects.IndexOf (currentObj.ObjectRoom) == -1 ? currentSelected : room.Objects.IndexOf (currentObj.ObjectRoom); 

					}
					// The pointer position is captured last, in the same coordinates as origX and
					// origY, so MoveControl can compute the offset.
					fixedRoomContainer.GetPointer (out pointX, out pointY);
				}
			} else if (a.Event.Button == 3) {
				// A right click opens the item's own context menu, but only in edition mode.
				if (this.editionEnabled) {
					if (sender is EventBox) {
						if ((sender as EventBox).Child.GetType ().Equals (typeof(RVCRoomTableWT))) {
							((sender as EventBox).Child as RVCRoomTableWT).ShowMenu ();
						} else if ((sender as EventBox).Child.GetType ().Equals (typeof(RVCRoomObjectWT))) {
							((sender as EventBox).Child as RVCRoomObjectWT).ShowMenu ();
						}
					}
				}
			}
		}

		/// <summary>
		/// Raises the button released event.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="a">Arguments.</param>
		protected void OnButtonReleased (object sender, ButtonReleaseEventArgs a)
		{
			// Only a left release during an edition-mode drag commits the move. The clone is
			// removed and destroyed so that only the real widget remains.
			if (a.Event.Button == 1 && editionEnabled && currCtrl != null) {
				MoveControl (currCtrl, a.Event.X, a.Event.Y, false);
				isDragged = false;
				currCtrl = null;
				if (currClone != null) {
					fixedRoomContainer.Remove (currClone);
					currClone.Destroy ();
					currClone = null;
				}
			}
		}

		/// <summary>
		/// Raises the fixed 1 motion notify event event.
		/// </summary>
		/// <param name="o">O.</param>
		/// <param name="args">Arguments.</param>
		protected virtual void OnFixed1MotionNotifyEvent (object o, Gtk.MotionNotifyEventArgs args)
		{
			// The pressed widget stays put while dragging, and only the clone follows the pointer
			// until release.
			if (isDragged && currCtrl != null) {
				this.MoveClone (ref currClone, args.Event.X, args.Event.Y);
			}
		}
		#endregion Events
	}
}
