/*
 * Draws one table of a room layout as a widget: the table's image, a coloured availability marker
 * centred on it, and a label block with the table number and a line of extra text, plus a popup
 * menu to remove, renumber or rotate the table. The constructor calls Build first to create
 * tblMain, then loads and scales the image and stacks the other parts on it in a Fixed. The shared
 * RVCRoomBE.Table object holds state: its Width, Height, Rotation and IsRotated are written here,
 * and every placement is derived from them. RefreshDescription and SetAvailable let callers update
 * the text and the marker later.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Gdk;
using Gtk;
using FontDescription = Pango.FontDescription;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
    [System.ComponentModel.ToolboxItem(true)]
    public class RVCRoomTableWT : BinContainer
    {
        /// <summary>
        /// Position of the table in room.Tables, taken at construction and re-read only by the
        /// remove handler; it is also the fallback for the displayed number.
        /// </summary>
        private int selectedTableIndex;
        public RVCRoomBE room;
        public int SelectedTableIndex
        {
            get{return selectedTableIndex;}
            set {
                selectedTableIndex = value;
            }
        }

        private Gtk.Menu innerMenu;
        private Gtk.MenuItem btnRemoveTable;
        private Gtk.MenuItem btnChangeNumber;
        private Gtk.MenuItem btnRotate0;
        private Gtk.MenuItem btnRotate90;
        private Gtk.MenuItem btnRotate180;
        private Gtk.MenuItem btnRotate270;
        private RVCRoomBE.Table tableRoom;

        public RVCRoomBE.Table TableRoom
        {
            get { return tableRoom; }
            set { tableRoom = value; }
        }

        /// <summary>
        /// A Number of -1 or lower means no number was assigned, so the number comes from the list
        /// position offset by the room's start number; for example, index 2 with TableStartNumber 1
        /// shows 3.
        /// </summary>
        public int CurrentTableNumber
        {
            get { return (tableRoom.Number <= -1) ? selectedTableIndex + room.TableStartNumber : tableRoom.Number; }
        }        

        

        Gtk.Fixed fixedImage;
        Gtk.EventBox evtMiddleBox;
        Gtk.Image imgBackground;
        Gtk.Image availableImage;
        

        VBox vbText;
        Label lblTableId;
        Label lblTableDescription;

        private Gtk.Table tblMain;

        /// <summary>
        /// The order matters: Build must run before tblMain.Attach, and the image size must be
        /// known before the labels and marker are placed, because their offsets come from
        /// tableRoom.Width and Height.
        /// </summary>
        public RVCRoomTableWT(RVCRoomBE room, RVCRoomBE.Table table)
        {
            this.Build();
            availableImage = new Gtk.Image();


            selectedTableIndex = room.Tables.IndexOf(table);
            tableRoom = table;
            this.room = room;
            
            innerMenu = new Menu();
            btnRemoveTable = new MenuItem(Language.Translate(2016));
            btnChangeNumber = new MenuItem(Language.Translate(398));
            btnRotate0 = new MenuItem(Language.Translate(399)+" 0º");
            btnRotate90 = new MenuItem(Language.Translate(399)+" 90º");
            btnRotate180 = new MenuItem(Language.Translate(399)+" 180º");
            btnRotate270 = new MenuItem(Language.Translate(399)+" 270º");

            
            innerMenu.Add(btnRemoveTable);
            innerMenu.Add(btnChangeNumber);
            innerMenu.Add(btnRotate0);
            innerMenu.Add(btnRotate90);
            innerMenu.Add(btnRotate180);
            innerMenu.Add(btnRotate270);

            innerMenu.ActivateItem(btnRotate0, true);
            innerMenu.ActivateItem(btnRotate90, false);

            // Disables the menu entry for the rotation the table already has.
            RefreshMenuOptions(tableRoom.Rotation);

            // The index is looked up again when the item is clicked, so the row removed is the
            // table's current position rather than the one recorded at construction.
            btnRemoveTable.Activated += delegate
            {
                    selectedTableIndex = room.Tables.IndexOf(table);
                    room.Tables.RemoveAt(selectedTableIndex);
                    this.Destroy();
            };

            // Swaps the number and description block for an entry and an Ok button inside the same
            // event box; the labels come back only after a successful parse.
            btnChangeNumber.Activated += delegate
            {
                    evtMiddleBox.Remove(evtMiddleBox.Child as VBox);
                    HBox editionBox = new HBox();
                    Entry editionText = new Entry();
                    Button editionButton = new Button("Ok");
                    editionText.WidthRequest = ViewUtils.scale(40);
                    // An unnumbered table starts the entry at its raw list index, without
                    // TableStartNumber added.
                    editionText.Text = tableRoom.Number > -1 ? tableRoom.Number.ToString() : selectedTableIndex.ToString();
                    editionBox.PackStart(editionText);
                    editionBox.PackEnd(editionButton);
                    editionButton.Clicked += delegate {
                        try
                        {
                            table.Number = Int32.Parse(editionText.Text);        
                            // The description is copied from the board whose Id equals the new
                            // number.
                            var sa = GlobalVars.GlobalListBoardsBD.FirstOrDefault(o => o.Id == table.Number);
                            if (sa != null) {
                                table.Description = sa.Description;
                            } else {
                                // At the time of generating the number/description the app checks
                                // if the id already exist in the office type global variable. The
                                // office type variable does not reload after the office opens, so
                                // new devices may not exist in the variable thus its better to leave
                                // the field blank if no matching API is found.

                                table.Description = "";
                            }
                            editionBox.Destroy();
                            vbText = new VBox();
                            vbText.WidthRequest = tableRoom.Width;
                            evtMiddleBox.Add(vbText);
                            lblTableId = new Label(tableRoom.Number + "");
                            lblTableId.ModifyFg(StateType.Normal, new Gdk.Color(0, 0, 0));
                            lblTableId.ModifyFont(FontDescription.FromString("Sans Bold 15"));
                            vbText.PackStart(lblTableId);
                            
                            lblTableDescription = new Label(table.Description + "");
                            lblTableDescription.SetPadding(0, 7);
                            lblTableDescription.ModifyFont(FontDescription.FromString("Sans Bold "+(ViewUtils.scale(13))));
                            lblTableDescription.ModifyFg(StateType.Normal, new Gdk.Color(0, 0, 0));
                            vbText.PackStart(lblTableDescription);
                            (evtMiddleBox.Parent as Fixed).Put(evtMiddleBox, 0, tableRoom.Height / 2 - 7 - ViewUtils.scaleHeight(3));
                            lblTableId.Show();
                            vbText.ShowAll();
                        }
                        catch (FormatException ex){
                            MessageDG.ShowError(Constant.ApplicationName, Language.Translate(5009));
                        }
                    };
                    evtMiddleBox.Add(editionBox);
                    editionBox.ShowAll();
            };

            btnRotate0.Activated += (a, b) =>{
                RotateTable(PixbufRotation.None);
            };

            btnRotate90.Activated += (a, b) => {
                RotateTable(PixbufRotation.Counterclockwise);
            };

            btnRotate180.Activated += (a, b) => {
                RotateTable(PixbufRotation.Upsidedown);
            };
            
            btnRotate270.Activated += (a, b) => {
                RotateTable(PixbufRotation.Clockwise);
            };

            // When the image file is missing, the path is switched to a transparent image so that
            // the widget still gets a size and a Pixbuf.
            if (!System.IO.File.Exists(table.ImageUri)) {
                Log.Write("Image Missing:" + table.ImageUri);
                table.ImageUri = Constant.PathImageControls + "transparent.png";
            }

            imgBackground = GTKViewUtils.GenerateImage(table.ImageUri);
            // The image is loaded once to read its natural pixel size, and that size is scaled
            // through ViewUtils and stored on the table. It is then loaded again at the scaled
            // size, so the picture and the stored dimensions match.
            tableRoom.Width = ViewUtils.scale(imgBackground.Pixbuf.Width);
            tableRoom.Height = ViewUtils.scaleHeight(imgBackground.Pixbuf.Height);
            imgBackground = GTKViewUtils.GenerateImage(table.ImageUri, tableRoom.Width, tableRoom.Height);

            evtMiddleBox = new EventBox();
            evtMiddleBox.VisibleWindow = false;

            // BuildNumberAndDescription also assigns lblTableId and lblTableDescription, which the
            // Show calls below and RefreshDescription depend on.
            vbText = BuildNumberAndDescription();
            evtMiddleBox.Add(vbText);
            
            fixedImage = new Fixed();
            fixedImage.Add(imgBackground);

            availableImage = GTKViewUtils.GenerateImage(Constant.PathRVCImages + "program//green_ball.png",
                ViewUtils.scale(44), ViewUtils.scaleHeight(44));

            // The 44-unit marker is centred across the image by subtracting half its width, 22;
            // vertically it sits 20 above the middle.
            fixedImage.Put(availableImage, tableRoom.Width / 2 - ViewUtils.scale(22),
                tableRoom.Height / 2 - ViewUtils.scaleHeight(20));

            // The green ball loaded above stays in place unless the availability is one of the
            // three handled values.
            SetAvailable(table.Availability);

            fixedImage.Put(evtMiddleBox, 0, tableRoom.Height / 2 - ViewUtils.scaleHeight(7) - ViewUtils.scaleHeight(3));


            // The Fixed goes in the middle row of the three-row table, spanning column 0 to 1 and
            // row 1 to 2.
            tblMain.Attach(fixedImage, 0, 1, 1, 2);

            

            lblTableId.Show();
            lblTableDescription.Show();

            // Restores a stored orientation without saving it again. Here tableRoom.Rotation
            // already equals the argument, so the freshly loaded, unrotated image is turned by the
            // full stored angle.
            if (tableRoom.IsRotated) {
                RotateTable(tableRoom.Rotation, false);
            }
        }

        /// <summary>
        /// Creates new label objects and stores them in the fields, so references to earlier labels
        /// are no longer the ones that get updated. The block's width request is the current table
        /// width, which a rotation may have swapped.
        /// </summary>
        VBox BuildNumberAndDescription()
        {
            VBox buildingNumberAndDescription = new VBox();
            lblTableId = tableRoom.Number > -1 ? new Label(tableRoom.Number+"") : new Label(selectedTableIndex + room.TableStartNumber + "");
            lblTableId.ModifyFont(FontDescription.FromString("Sans Bold "+(ViewUtils.scale(15))));
            lblTableId.ModifyFg(StateType.Normal, new Gdk.Color(0, 0, 0));
            buildingNumberAndDescription.PackStart(lblTableId, true, true, 0);

            lblTableDescription = new Label(tableRoom.Description);
            lblTableDescription.SetPadding(0,7);
            lblTableDescription.ModifyFont(FontDescription.FromString("Sans Bold "+(ViewUtils.scale(13))));
            lblTableDescription.ModifyFg(StateType.Normal, new Gdk.Color(0, 0, 0));
            buildingNumberAndDescription.PackStart(lblTableDescription, true, true, 0);
            buildingNumberAndDescription.WidthRequest = tableRoom.Width;
            return buildingNumberAndDescription;
        }

        /// <summary>
        /// Disables only the menu item that matches the given rotation and enables the rest; for
        /// any of the four PixbufRotation values, exactly one item ends up unavailable.
        /// </summary>
        private void RefreshMenuOptions(PixbufRotation rotation)
        {
            if (rotation == PixbufRotation.None)
                btnRotate0.Sensitive = false;
            else
                btnRotate0.Sensitive = true;

            if (rotation == PixbufRotation.Counterclockwise)
                btnRotate90.Sensitive = false;
            else
                btnRotate90.Sensitive = true;

            if (rotation == PixbufRotation.Upsidedown)
                btnRotate180.Sensitive = false;
            else
                btnRotate180.Sensitive = true;

            if (rotation == PixbufRotation.Clockwise)
                btnRotate270.Sensitive = false;
            else
                btnRotate270.Sensitive = true;
        }

        /// <summary>
        /// Turns the image by the difference between the stored rotation and the requested one,
        /// using the degree values of PixbufRotation (0, 90, 180 and 270). The width and height are
        /// swapped on quarter turns, and the marker and labels are rebuilt and re-centred for the
        /// new size.
        /// </summary>
        private void RotateTable(PixbufRotation rotation, bool saveRotation = true)
        {
            
            PixbufRotation rotationDegrees = rotation;

            // The difference is wrapped into 0 to 359. For example, going from Counterclockwise
            // (90) to None (0) gives 0 - 90 + 360 = 270, which is Clockwise; going from 90 to
            // Clockwise (270) gives 180, which is Upsidedown.
            if (tableRoom.Rotation != rotation) {
                int numberOfRotations = 0;
                if (rotation > tableRoom.Rotation) {
                    numberOfRotations = (int)Math.Abs((int)rotation - (int)tableRoom.Rotation);
                }
                else {
                    numberOfRotations = (int)Math.Abs((int)rotation - (int)tableRoom.Rotation + 360);
                }
                rotationDegrees = (PixbufRotation)numberOfRotations;
            }

            imgBackground.Pixbuf.RotateSimple(rotationDegrees);
            imgBackground.Pixbuf = imgBackground.Pixbuf.RotateSimple(rotationDegrees);

            // Only a relative turn of 90 or 270 degrees swaps the dimensions; 0 and 180 keep them.
            // The stored Width and Height are swapped too, so later placement uses the turned
            // size.
            if (rotationDegrees == PixbufRotation.None || rotationDegrees == PixbufRotation.Upsidedown) {
                this.WidthRequest = tableRoom.Width;
                this.HeightRequest = tableRoom.Height;
            }
            else {
                this.WidthRequest = tableRoom.Height;
                this.HeightRequest = tableRoom.Width;
                var actualWidth = tableRoom.Height;
                tableRoom.Height = tableRoom.Width;
                tableRoom.Width = actualWidth;
            }
            // Removes every child except the first, the background image added at construction, so
            // the marker and the text box can be placed again at the new centre.
            while (fixedImage.Children.Count() > 1) {
                fixedImage.Remove(fixedImage.Children[fixedImage.Children.Count()-1]);
            }
            evtMiddleBox.Remove(vbText);
            vbText = BuildNumberAndDescription();
            evtMiddleBox.Add(vbText);
            fixedImage.Put(availableImage, tableRoom.Width / 2 - ViewUtils.scale(22),
                tableRoom.Height / 2 - ViewUtils.scaleHeight(20));
            fixedImage.Put(evtMiddleBox, 0, tableRoom.Height / 2 - ViewUtils.scaleHeight(7) - ViewUtils.scaleHeight(3));

            fixedImage.ShowAll();
            
            RefreshMenuOptions(rotation);
            Show();
            
            // IsRotated is set even when saveRotation is false. When saveRotation is false,
            // Rotation keeps its value, which is what the constructor needs when it restores a
            // stored orientation.
            tableRoom.IsRotated = true;
            if (saveRotation) {
                tableRoom.Rotation = rotation;
            }
            
        }
        
        private int extraPosition()
        {
            int extra = 5;
            if(tableRoom.Number == -1)
            {
                if(((this.selectedTableIndex + room.TableStartNumber)+"").Length == 2)
                    extra = 10;
                else if(((this.selectedTableIndex + room.TableStartNumber)+"").Length == 3)
                    extra = 15;
            }else
            {
                if((tableRoom.Number+"").Length == 2)
                    extra = 10;
                else if((tableRoom.Number+"").Length == 3)
                    extra = 15;
            }
            if(!String.IsNullOrEmpty(tableRoom.Description))
            {
                SizeF a;
                using (Graphics graphics = Graphics.FromImage(new System.Drawing.Bitmap(1, 1)))
                    a = graphics.MeasureString(tableRoom.Description, new System.Drawing.Font("sans",
                                                                               ViewUtils.scale(13),
                                                                               System.Drawing.FontStyle.Bold,
                                                                               GraphicsUnit.Point));
                int larguraText = (int)a.Width/2;
                extra = (larguraText > extra) ? larguraText - 5 : extra;

            }
            return extra;
        }

        /// <summary>
        /// Sets the marker to one of the images shared through MainWindow. Any availability value
        /// other than OPEN, OCCUPPIED and CONSULT leaves the current picture unchanged.
        /// </summary>
        public void SetAvailable(RVCRoomBE.Table.AvailabilityEnum availability)
        {

            if(availability == RVCRoomBE.Table.AvailabilityEnum.OPEN)
            {
                availableImage.Pixbuf = MainWindow.RvcGreenImage;
                availableImage.Show();
            }else
            if(availability == RVCRoomBE.Table.AvailabilityEnum.OCCUPPIED)
            {
                availableImage.Pixbuf = MainWindow.RvcRedImage;
                availableImage.Show();
            }else
            if(availability == RVCRoomBE.Table.AvailabilityEnum.CONSULT)
            {
                availableImage.Pixbuf = MainWindow.RvcYellowImage;
                availableImage.Show();
            }
        }

        /// <summary>
        /// Chooses the second label's text from the display mode. The default is the description
        /// for numbered tables and empty for unnumbered ones, and that default stays in place for
        /// any mode not handled below.
        /// </summary>
        public void RefreshDescription(RVCRoomBE.TableVisibleInfo visibleInfo)
        {
            var str = tableRoom.Number > -1 ? tableRoom.Description : "";
            if (visibleInfo == RVCRoomBE.TableVisibleInfo.Total) {
                if (tableRoom.Total > 0) {
                    if (tableRoom.Availability == RVCRoomBE.Table.AvailabilityEnum.CONSULT ||
                        tableRoom.Availability == RVCRoomBE.Table.AvailabilityEnum.OCCUPPIED) {
                        // The currency mask becomes a custom numeric format, and spaces are
                        // stripped from the result. A total is shown only when it is positive and
                        // the table is occupied or being consulted.
                        str = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", tableRoom.Total).Replace(" ", "");                        
                    }
                    else {
                        str = string.Empty;
                    }
                }
                else {
                    str = string.Empty;
                }
                
                
                
            } 
            else if (visibleInfo == RVCRoomBE.TableVisibleInfo.TimeElapsed) {
                if (tableRoom.Availability == RVCRoomBE.Table.AvailabilityEnum.CONSULT ||
                    tableRoom.Availability == RVCRoomBE.Table.AvailabilityEnum.OCCUPPIED) {
                    str = tableRoom.TimeElapse;
                }
                else {
                    str = string.Empty;
                }
            }
            else if (visibleInfo == RVCRoomBE.TableVisibleInfo.Employee) {
                UserBE user = null;
                if (tableRoom.InitialUser > 0) {
                    if (tableRoom.Availability == RVCRoomBE.Table.AvailabilityEnum.CONSULT ||
                        tableRoom.Availability == RVCRoomBE.Table.AvailabilityEnum.OCCUPPIED) {
                        // The employee is the one whose Id equals InitialUser, looked up only for
                        // a positive id on an occupied or consulted table; if no match is found,
                        // the text is empty.
                        user = GlobalVars.GlobalListEmployee.FirstOrDefault(o => o.Id == tableRoom.InitialUser);
                    }
                }
                
                if (user != null) {
                    var username = "";
                    // A name longer than 10 characters is cut to its first and last words, so "Ana
                    // Maria Sousa Lopes" becomes "Ana Lopes". A name with no spaces stays whole,
                    // because Split then returns one part.
                    if (user.Name.Length > 10) {
                        var nameParts = user.Name.Split(' ');
                        if (nameParts != null && nameParts.Length >= 2) {
                            username = username + (nameParts[0] + " " + nameParts[nameParts.Length - 1]);
                        } else if (nameParts != null && nameParts.Length == 1) {
                            username = username + nameParts[0];                            
                        }
                        else {
                            username = username + user.Name;
                        }
                    }
                    else {
                        username = user.Name;
                    }

                    str = username;
                }
                else {
                    str = String.Empty;
                }
            }
            else if (visibleInfo == RVCRoomBE.TableVisibleInfo.Description) {
                // In Description mode a purely numeric description is hidden, since it would only
                // repeat the number.
                if (Int32.TryParse(tableRoom.Description, out var temp)) {
                    str = "";
                }
                else {
                    str = tableRoom.Description;                    
                }
            }

            lblTableDescription.Text = str;
            lblTableId.Show();
            vbText.ShowAll();
        }

        /// <summary>
        /// Items are added to the menu but never shown on their own, so ShowAll after Popup is what
        /// makes the entries visible.
        /// </summary>
        public void ShowMenu()
        {
            if (innerMenu != null)
            {
                innerMenu.Popup();
                innerMenu.ShowAll();
            }
        }

        /// <summary>
        /// Creates the 3-row, 1-column layout table that the constructor attaches the image stack
        /// to, and leaves the widget hidden until its owner shows it.
        /// </summary>
        protected virtual void Build()
        {
            this.Name = "GtkControl.RVCRoomTableWT";
            tblMain = new Gtk.Table(3, 1, false);
            tblMain.Name = "tblMain";
            tblMain.RowSpacing = 6;
            tblMain.ColumnSpacing = 6;
            this.Add(tblMain);
            if (this.Child != null)
            {
                this.Child.ShowAll();
            }
            this.Hide();
        }

    }
}
