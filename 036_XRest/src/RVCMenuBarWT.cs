/*
 * Builds a narrow vertical sidebar as a two-row Table: the top cell holds a Fixed with a VBox of
 * room buttons, and the bottom cell stacks the configuration, add-room and exit buttons plus a
 * spacer. AddButton appends each room button to roomButtons in the same order it packs them, so
 * GetRoomAtIndex indexes follow the order of AddButton calls. A room button is an EventBox over a
 * Fixed that holds an image first and then a label with one uppercase letter per line.
 * RoomBtn.SetSelected and SetDeselected later swap that image by reaching into this fixed child
 * layout.
 */
using System;
using System.Collections.Generic;
using Gtk;
using FontDescription = Pango.FontDescription;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
	public class RVCMenuBarWT : BinContainer
	{
		private Table table;
		private Fixed fixedRoomsBtns;
		private VBox topButtonBox;
		private VBox bottomButtomBox;
		private RVCMainWindowUI windowContext;
		/// <summary>
		/// Base sizes of 100 by 117 are scaled once per instance; the bottom buttons reuse the same
		/// width so the column lines up.
		/// </summary>
		private int ROOM_BUTTON_WIDTH = ViewUtils.scale (100);
		private int ROOM_BUTTON_HEIGHT = ViewUtils.scaleHeight (117);
		
		private EventBox configurationButton;

		public EventBox ConfigurationButton
		{
			get { return configurationButton; }
			set { configurationButton = value; }
		}

		private EventBox newRoomButton;

		public EventBox NewRoomButton
		{
			get { return newRoomButton; }
			set { newRoomButton = value; }
		}

		private List<RoomBtn> roomButtons;
		
		public RVCMenuBarWT (RVCMainWindowUI windowContext)
		{
			this.windowContext = windowContext;
			roomButtons = new List<RoomBtn> ();
			topButtonBox = new VBox ();
			bottomButtomBox = new VBox ();
			fixedRoomsBtns = new Fixed ();
			
			topButtonBox.HeightRequest = ViewUtils.scaleHeight(500);
			fixedRoomsBtns.HeightRequest = ViewUtils.scaleHeight(500);
			fixedRoomsBtns.WidthRequest = ROOM_BUTTON_WIDTH;
				
			// Two rows and one column, not homogeneous, so the room area keeps its 500 request and
			// the bottom box keeps its 100.
			table = new Table (2, 1, false);
						
			configurationButton = GetConfigurationButton();
			newRoomButton = GetAddRoomButton ();
			bottomButtomBox.PackStart (configurationButton);
			bottomButtomBox.PackStart (newRoomButton);
			bottomButtomBox.PackStart (GetExitButton ());
			Fixed padding = new Fixed();
			padding.WidthRequest = ViewUtils.scale(10);
			padding.HeightRequest = ViewUtils.scaleHeight(30);
			bottomButtomBox.PackStart (padding);
			bottomButtomBox.HeightRequest = ViewUtils.scaleHeight(100);
			
			table.HeightRequest = ViewUtils.scaleHeight (768);
			
			fixedRoomsBtns.Add (topButtonBox);
			table.Attach (fixedRoomsBtns, 0, 1, 0, 1);
			table.Attach (bottomButtomBox, 0, 1, 1, 2);
			
			// ShowAll makes every child visible, including the configuration and add-room buttons
			// that the HideShow methods toggle later.
			Add (table);
			ShowAll ();
			topButtonBox.Show ();
		}
		
		/// <summary>
		/// The button packed is the element just appended, which is roomButton itself. No check is
		/// made for a repeated id, so adding the same room twice gives two buttons.
		/// </summary>
		public RoomBtn AddButton (RVCRoomBE room)
		{
			RoomBtn roomButton = GetRoomButton(room.Name, room.Id);
			roomButtons.Add (roomButton);
			topButtonBox.PackStart(roomButtons[roomButtons.Count - 1]);
			return roomButton;
		}
		
		/// <summary>
		/// Throws ArgumentOutOfRangeException for an index outside 0 to Count-1.
		/// </summary>
		public RoomBtn GetRoomAtIndex (int index)
		{
			return roomButtons[index];
		}
		private RoomBtn GetRoomButton (string title, int id)
		{
			EventBox button = new EventBox ();
			Fixed fix = new Fixed();
			button.WidthRequest = ROOM_BUTTON_WIDTH;
			button.HeightRequest = ROOM_BUTTON_HEIGHT;
			button.Add(fix);
			button.VisibleWindow = false;
			Image img;
			
			// The selected image is chosen only once, from windowContext.selectedRoom at creation
			// time. Later changes go through RoomBtn.SetSelected and SetDeselected.
			if (id == windowContext.selectedRoom)
			img = GTKViewUtils.GenerateImage (Constant.PathRVCImages + "program//room_btn_selected.png", ViewUtils.scale(60), ViewUtils.scaleHeight (117));
			else
			img = GTKViewUtils.GenerateImage (Constant.PathRVCImages + "program//room_btn.png", ViewUtils.scale(60), ViewUtils.scaleHeight (117));
			// The image must be the Fixed's first child, because SetSelected and SetDeselected
			// replace Children[0] of this Fixed.
			fix.Add (img);
			title = title.ToUpper();
			string leptras= "";
			
			// Stacks the letters vertically, each followed by a newline: "Bar" becomes "BAR" and
			// then "B\nA\nR\n". An empty title gives an empty label.
			for (int i = 0; i < title.Length; i++) {
				leptras = leptras + title[i].ToString()+"\n";
			}
			Label lbl = new Label(leptras);
			int fontScale = 12;
			// Titles under 7 characters get 11, and every other length ends at 10.
			if(title.Length < 7){
				fontScale = 11;
			}
            else if(title.Length > 7 && title.Length < 10){
                fontScale = 10; 
            }
			else
			{
				fontScale = 10;
			}
			// The point size is the scaled value minus 3; for example, it is 8 when scale(11)
			// returns 11.
			lbl.ModifyFont(FontDescription.FromString("sans10 Bold "+((ViewUtils.scale(fontScale))-3).ToString()));
			lbl.ModifyFg (StateType.Normal,new Gdk.Color(0,0,0));
			fix.Put (lbl, ViewUtils.scale(13), ViewUtils.scaleHeight (15));

			fix.ShowAll ();
			button.VisibleWindow = false;			
			return new RoomBtn (button, id);
		}
		
		public void HideShowRoomsButtons ()
		{
			if(topButtonBox.Visible)
				topButtonBox.Hide();
			else
				topButtonBox.Show();
		}
		
		private EventBox GetConfigurationButton ()
		{
			EventBox ebox = new EventBox ();
			Fixed fix = new Fixed();
			
			// Configuration opens when either the program context's current employee has Configure
			// or the global employee has ConfigureSystem. Otherwise an exclamation dialog shows
			// the configuration page number.
			ebox.ButtonPressEvent += delegate(object o, ButtonPressEventArgs args) {
				if(!Function.ValidatePermission(windowContext.GetProgramMainContext().GetCurrentEmployeeNumber(), RalnoRa.Utils.Permission.Configure) &&
					!Function.ValidatePermission(GlobalVars.GlobalEmployeeNumber, RalnoRa.Utils.Permission.ConfigureSystem)){
					MessageDG.ShowExclamation(windowContext, Constant.ApplicationName, String.Format(Language.Translate(69), (GlobalVars.GlobalConfigurationPageNumber)));
				}
				else
					windowContext.ShowConfigurationMode(1);
				// Setting RetVal to true marks the press as handled so it goes no further.
				args.RetVal = true;
			};
			ebox.WidthRequest = ROOM_BUTTON_WIDTH;
			ebox.HeightRequest = ViewUtils.scaleHeight (54);
			ebox.Add (fix);
			ebox.VisibleWindow = false;
			fix.Add (GTKViewUtils.GenerateImage (Constant.PathRVCImages + "program//room_config_btn.png", ViewUtils.scale(60), ViewUtils.scaleHeight(54)));
			// AboveChild puts the event window over the image, so a click anywhere on the button
			// reaches the handler.
			ebox.AboveChild = true;
			return ebox;
		}
		
		private EventBox GetExitButton ()
		{
			EventBox ebox = new EventBox ();
			Fixed fix = new Fixed();
			
			ebox.ButtonPressEvent += delegate(object o, ButtonPressEventArgs args) {
				// The exit button hides the window without destroying it, after resetting the
				// table request.
				windowContext.ResetTableRequest();
				windowContext.Hide();
				args.RetVal = true;
			};
			ebox.WidthRequest = ROOM_BUTTON_WIDTH;
			ebox.HeightRequest = ViewUtils.scaleHeight (54);
			ebox.Add (fix);
			ebox.VisibleWindow = false;
			fix.Add (GTKViewUtils.GenerateImage (Constant.PathRVCImages + "program//room_sair.png", ViewUtils.scale(60), ViewUtils.scaleHeight(54)));
			ebox.AboveChild = true;
			return ebox;
		}
		
		public void HideShowConfigurationButton ()
		{
			if(configurationButton.Visible)
				configurationButton.Hide();
			else
				configurationButton.Show();
		}
		
		public void HideShowNewRoomButton ()
		{
			if(newRoomButton.Visible)
				newRoomButton.Hide();
			else
				newRoomButton.Show();
		}
		
		private EventBox GetAddRoomButton ()
		{
			EventBox ebox = new EventBox ();
			Fixed fix = new Fixed();
			
			ebox.ButtonPressEvent += delegate(object o, ButtonPressEventArgs args) {
				// Both permission checks here use the global employee number.
				if(!Function.ValidatePermission(GlobalVars.GlobalEmployeeNumber, RalnoRa.Utils.Permission.Configure) &&
					!Function.ValidatePermission(GlobalVars.GlobalEmployeeNumber, RalnoRa.Utils.Permission.ConfigureSystem)){
					MessageDG.ShowExclamation(windowContext, Constant.ApplicationName, String.Format(Language.Translate(69), (GlobalVars.GlobalConfigurationPageNumber)));
					return;  
				}
				
				windowContext.ShowHideAddRoomMode();
			};
			ebox.WidthRequest = ROOM_BUTTON_WIDTH;
			ebox.HeightRequest = ViewUtils.scaleHeight (54);
			ebox.Add (fix);
			ebox.VisibleWindow = false;
			fix.Add (GTKViewUtils.GenerateImage (Constant.PathRVCImages + "program//add_room_btn.png", ViewUtils.scale(60), ViewUtils.scaleHeight(54)));
			return ebox;
		}
		
		/// <summary>
		/// Wraps a room's EventBox together with its room id. It assumes the layout built by
		/// GetRoomButton: a Fixed as the first child, holding an Image as its own first child.
		/// </summary>
		public class RoomBtn : BinContainer
		{
			public RoomBtn (EventBox btn, int id)
			{
				Btn = btn;
				RoomId = id;
				Add (btn);
			}
			
			/// <summary>
			/// Any other child layout makes one of the as-casts yield null and throws.
			/// </summary>
			public void SetSelected ()
			{
				((((Btn.Children[0] as Fixed)).Children[0] as Image)).Pixbuf = GTKViewUtils.GeneratePixbuf(Constant.PathRVCImages + "program//room_btn_selected.png", ViewUtils.scale(60), ViewUtils.scaleHeight (117));
			}
			
			public void SetDeselected ()
			{	
				((((Btn.Children[0] as Fixed)).Children[0] as Image)).Pixbuf = new Gdk.Pixbuf(Constant.PathRVCImages + "program//room_btn.png", ViewUtils.scale(60), ViewUtils.scaleHeight (117));
			}
			
			private EventBox btn;
			
			public EventBox Btn
			{
				get { return btn; }
				set { btn = value; }
			}

			private int roomId;

			public int RoomId
			{
				get { return roomId; }
				set { roomId = value; }
			}
		}
	}
}
