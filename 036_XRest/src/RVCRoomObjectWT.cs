/*
 * Shows one room object as an image inside a room panel, with a popup menu for removing or
 * rotating it. The constructor resolves the image path, trying the stored path first, then the
 * same file name under PathRVCImages, then a transparent placeholder, and writes the resolved path
 * back into the object. It then scales the image, builds the menu and reapplies any stored
 * rotation. Each rotate item first undoes the stored rotation and then applies the chosen one.
 */
using System;
using Gtk;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils;
using System.ComponentModel;
using System.IO;

namespace XRest
{
	[ToolboxItem(true)]
	public class RVCRoomObjectWT : BinContainer
	{
		/// <summary>
		/// This is the same object held in roomPanel.Room.Objects, so the width, height and
		/// rotation changes made here change the room's data.
		/// </summary>
		private RVCRoomBE.Object objectRoom;
		private RVCRoomPanelWT roomPanel;
		private Image imgObject;
		
		public RVCRoomBE.Object ObjectRoom
		{
			get { return objectRoom; }
			set { objectRoom = value; }
		}
		
		public RVCRoomPanelWT RoomPanel
		{
			get { return roomPanel; }
			set { roomPanel = value; }
		}
		
		private Menu innerMenu;
		
		/// <summary>
		/// A quarter turn swaps the object's stored width and height and the widget's size request.
		/// Passing saveRotation as false rotates only the view, which is used to undo the current
		/// rotation and to replay a stored one.
		/// </summary>
		private void RotateObject (Gdk.PixbufRotation rotation, bool saveRotation = true)
		{
			imgObject.Pixbuf.RotateSimple (rotation);
			imgObject.Pixbuf = imgObject.Pixbuf.RotateSimple (rotation);
			
			// Only a quarter turn swaps width and height.
			if(rotation == Gdk.PixbufRotation.Clockwise || rotation == Gdk.PixbufRotation.Counterclockwise)
			{
				this.WidthRequest = ObjectRoom.Height;
				this.HeightRequest = ObjectRoom.Width;
				var aux = ObjectRoom.Height;
				ObjectRoom.Height = ObjectRoom.Width;
				ObjectRoom.Width = aux;
			}
			
			this.Show ();
			
			if(saveRotation)
			{
				ObjectRoom.IsRotated = true;
				objectRoom.Rotation = rotation;
			}
		}
		
		public RVCRoomObjectWT (RVCRoomBE.Object objectRoom, RVCRoomPanelWT roomPanel)
		{
			this.Build ();
			ObjectRoom = objectRoom;
			RoomPanel = roomPanel;
			
			if(File.Exists(ObjectRoom.ImageUri))
				imgObject.File = ObjectRoom.ImageUri;
			else
			{
				string imageFileName = "";
				// A path that cannot be parsed is logged and treated as having no file name.
				try {
					imageFileName = System.IO.Path.GetFileName (ObjectRoom.ImageUri);
				} catch (Exception ex) {
					Log.Write (ex);
					imageFileName = "";
				}
				
				if(imageFileName != "" && File.Exists(Constant.PathRVCImages + imageFileName))
				{
					imgObject.File = Constant.PathRVCImages + System.IO.Path.GetFileName (ObjectRoom.ImageUri);
					objectRoom.ImageUri = imgObject.File;
				}
				else
				{
					Log.Write ("Image Missing:" + ObjectRoom.ImageUri);
					imgObject.File = Constant.PathImageControls + "transparent.png";
					objectRoom.ImageUri = Constant.PathImageControls + "transparent.png";
				}
			}

			// Reloads the resolved file at the scaled size of its natural width and height,
			// without preserving the aspect ratio.
			imgObject.Pixbuf = new Gdk.Pixbuf (objectRoom.ImageUri, ViewUtils.scale(imgObject.Pixbuf.Width), ViewUtils.scaleHeight(imgObject.Pixbuf.Height), false);
			
			innerMenu = new Menu ();
			
			MenuItem removeFromTableItem = new MenuItem (Language.Translate(33681));
			MenuItem rotatedBy90 = new MenuItem (Language.Translate(44463,  "90º"));
			MenuItem rotatedBy180 = new MenuItem (Language.Translate(44463,  "180º"));
			MenuItem rotatedBy270 = new MenuItem (Language.Translate(44463,  "270º"));
			
			removeFromTableItem.Activated += delegate(object sender, EventArgs e) {
					roomPanel.Room.Objects.Remove (ObjectRoom);
					Destroy ();
				};
			
			rotatedBy90.Activated += delegate(object sender, EventArgs e) {
				// Applying (360 - r) % 360 undoes the stored rotation: Clockwise (270) becomes 90,
				// None stays 0 and Upsidedown stays 180. The second call then stores the new
				// rotation.
				RotateObject ((Gdk.PixbufRotation)((360 - (int)objectRoom.Rotation) % 360), false);
				RotateObject (Gdk.PixbufRotation.Counterclockwise, true);
			};
			
			rotatedBy180.Activated += delegate(object sender, EventArgs e) {
				RotateObject ((Gdk.PixbufRotation)((360 - (int)objectRoom.Rotation) % 360), false);
				RotateObject (Gdk.PixbufRotation.Upsidedown, true);
			};
			
			rotatedBy270.Activated += delegate(object sender, EventArgs e) {
				RotateObject ((Gdk.PixbufRotation)((360 - (int)objectRoom.Rotation) % 360), false);
				RotateObject (Gdk.PixbufRotation.Clockwise, true);
			};
			
			innerMenu.Add (removeFromTableItem);
			
			// The entry matching the current rotation is left out, and this choice is made only
			// once, at construction.
			if(this.objectRoom.Rotation != Gdk.PixbufRotation.Counterclockwise)
				innerMenu.Add (rotatedBy90);
			
			if(this.objectRoom.Rotation != Gdk.PixbufRotation.Upsidedown)
				innerMenu.Add (rotatedBy180);
			
			if(this.objectRoom.Rotation != Gdk.PixbufRotation.Clockwise)
				innerMenu.Add (rotatedBy270);
			
			if(ObjectRoom.IsRotated)
			{
				// A rotated flag with no angle is treated as a 90-degree counterclockwise turn and
				// saved. Otherwise the stored angle is replayed without being recorded again.
				if(ObjectRoom.Rotation == Gdk.PixbufRotation.None)
					RotateObject(Gdk.PixbufRotation.Counterclockwise, true);
				else
					RotateObject(this.objectRoom.Rotation, false);
			}
			
			ShowAll ();
		}
		
		public void ShowMenu ()
		{
			if(innerMenu != null)
			{
				// Pops the menu up with no parent and no position arguments.
				innerMenu.Popup ();
				innerMenu.ShowAll ();
			}
		}
		
		protected virtual void Build ()
		{
			Name = "GtkControl.RVCRoomObjectWT";
			imgObject = new Image ();
			imgObject.Name = "imgObject";
			Add (imgObject);
			if (Child != null)
				Child.ShowAll ();
			// Starts hidden; the constructor's final ShowAll makes it visible.
			Hide ();
		}
	}
}
