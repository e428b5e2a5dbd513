/*
 * Handles the edit mode of a page of configurable buttons. It rebuilds the selected button's
 * widget from its stored style, text, image and alignment, and it copies one button's style onto
 * another. It swaps click handlers so that a click either selects a button for editing or runs its
 * normal action. It also shows or hides a configuration panel under the document grid and builds
 * the tray-icon menu that hides or shows the main window. The methods share buttonActivo,
 * matrixButtons, tableButtons and flagConfiguration. OpenMenuConfigPage sets flagConfiguration
 * before RemoveAllEvents, so later clicks reach GetActiveButton, and AddAllEvents switches the
 * buttons back to ButtonClicked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gtk;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace XRest
{
    public partial class ItemsSelectionWT : BinContainer
    {
        /// <summary>
        /// Rebuilds the CustomButtonCC of buttonActivo from its properties and puts it back in the
        /// same ButtonBE, the matrix and the table. It does nothing unless buttonActivo,
        /// tableButtons and matrixButtons are all set. The order is: take the old widget out of the
        /// table, build a new one, store it in the matrix, insert it into the table, then show it
        /// and mark it as selected.
        /// </summary>
        private void UpdateButtonActivo()
        {            
            if(buttonActivo != null && tableButtons != null && matrixButtons != null)
            {
                // Raised as soon as the guard passes, so any rebuild attempt counts as a change to
                // the page.
                FlagEditPage = true;
                                
                // The old widget has to leave the table first, because the same ButtonBE goes back
                // in below carrying a new Button.
                ButtonBO.GetInstance().RemoveFromTable(buttonActivo, ref tableButtons);
                                
                Gdk.Color fontColor = buttonActivo.FontColor;
                Pango.FontDescription fontDescription = Pango.FontDescription.FromString(buttonActivo.FontDescription);
                // Built even when Style is empty; in that case it is ignored, because the branch
                // below picks transparent.png.
                String stylePath = Constant.PathStyleImageColor + buttonActivo.Style + ".png";
                CustomButtonCC button;

                // A null or empty Style, or the "[ Select ]" placeholder, gives a transparent
                // background. Otherwise the style PNG is taken from PathStyleImageColor, and
                // unlike CopyStyle there is no File.Exists check first.
                if(buttonActivo.Style != null && !String.IsNullOrEmpty(buttonActivo.Style) && !buttonActivo.Style.Equals("[ Select ]"))
                {
                    button = new CustomButtonCC(stylePath, buttonActivo.Width, buttonActivo.Height);
                }
                else
                {
                    button = new CustomButtonCC(Constant.PathStyleImageColor + "transparent.png", buttonActivo.Width, buttonActivo.Height);
                }

                // Text defaults to BottomCenter and the image to TopCenter. Align is matched
                // against the enum names with ordinal, case-sensitive ==, so "CenterLeft" gives
                // CenterLeft, while "centerleft" or null keeps the default.
                CustomButtonCC.Position positionText = CustomButtonCC.Position.BottomCenter;
                CustomButtonCC.Position positionImage = CustomButtonCC.Position.TopCenter;

                if(buttonActivo.Align == CustomButtonCC.Position.BottomCenter.ToString())
                {
                    positionText = CustomButtonCC.Position.BottomCenter;
                }
                else if(buttonActivo.Align == CustomButtonCC.Position.CenterCenter.ToString())
                {
                    positionText = CustomButtonCC.Position.CenterCenter;
                }
                else if (buttonActivo.Align == CustomButtonCC.Position.TopCenter.ToString())
                {
                    positionText = CustomButtonCC.Position.TopCenter;
                }
                else if (buttonActivo.Align == CustomButtonCC.Position.BottomLeft.ToString())
                {
                    positionText = CustomButtonCC.Position.BottomLeft;
                }
                else if (buttonActivo.Align == CustomButtonCC.Position.CenterLeft.ToString())
                {
                    positionText = CustomButtonCC.Position.CenterLeft;
                }
                else if (buttonActivo.Align == CustomButtonCC.Position.TopLeft.ToString())
                {
                    positionText = CustomButtonCC.Position.TopLeft;
                }
                else if (buttonActivo.Align == CustomButtonCC.Position.BottomRight.ToString())
                {
                    positionText = CustomButtonCC.Position.BottomRight;
                }
                else if (buttonActivo.Align == CustomButtonCC.Position.CenterRight.ToString())
                {
                    positionText = CustomButtonCC.Position.CenterRight;
                }
                else if (buttonActivo.Align == CustomButtonCC.Position.TopRight.ToString())
                {
                    positionText = CustomButtonCC.Position.TopRight;
                }

                // Same mapping for AlignImage; any value that matches no position leaves
                // TopCenter.
                if (buttonActivo.AlignImage == CustomButtonCC.Position.BottomCenter.ToString())
                {
                    positionImage = CustomButtonCC.Position.BottomCenter;
                }
                else if (buttonActivo.AlignImage == CustomButtonCC.Position.CenterCenter.ToString())
                {
                    positionImage = CustomButtonCC.Position.CenterCenter;
                }
                else if (buttonActivo.AlignImage == CustomButtonCC.Position.TopCenter.ToString())
                {
                    positionImage = CustomButtonCC.Position.TopCenter;
                }
                else if (buttonActivo.AlignImage == CustomButtonCC.Position.BottomLeft.ToString())
                {
                    positionImage = CustomButtonCC.Position.BottomLeft;
                }
                else if (buttonActivo.AlignImage == CustomButtonCC.Position.CenterLeft.ToString())
                {
                    positionImage = CustomButtonCC.Position.CenterLeft;
                }
                else if (buttonActivo.AlignImage == CustomButtonCC.Position.TopLeft.ToString())
                {
                    positionImage = CustomButtonCC.Position.TopLeft;
                }
                else if (buttonActivo.AlignImage == CustomButtonCC.Position.BottomRight.ToString())
                {
                    positionImage = CustomButtonCC.Position.BottomRight;
                }
                else if (buttonActivo.AlignImage == CustomButtonCC.Position.CenterRight.ToString())
                {
                    positionImage = CustomButtonCC.Position.CenterRight;
                }
                else if (buttonActivo.AlignImage == CustomButtonCC.Position.TopRight.ToString())
                {
                    positionImage = CustomButtonCC.Position.TopRight;
                }

                // A text item is added every time, even when Text is empty.
                CustomButtonCC.ItemTextBE itemText = new CustomButtonCC.ItemTextBE(buttonActivo.Text, positionText, false, fontDescription, fontColor);
                button.AddItemTextBE(itemText);

                // The image item is added only when Image has a value.
                if (buttonActivo.Image != null && !String.IsNullOrEmpty(buttonActivo.Image))
                {
                    Int32 widthImage = 0;
                    Int32 heightImage = 0;

                    String imagePath;
                    // Lookup order: the placeholder maps to transparent.png, then the icon folder
                    // is tried, then the menu folder, and finally transparent.png. Only a path
                    // that exists, or the transparent image, reaches the Pixbuf constructor.
                    if (buttonActivo.Image.Equals("[ Select ]"))
                    {
                        imagePath = Constant.PathImageControls + "transparent.png";
                    }
                    else if(File.Exists(Constant.PathStyleImageIcon + buttonActivo.Image + ".png"))
                    {
                        imagePath = Constant.PathStyleImageIcon + buttonActivo.Image + ".png";
                    }
                    else if (File.Exists(Constant.PathImageMenu + buttonActivo.Image + ".png"))
                    {
                        imagePath = Constant.PathImageMenu + buttonActivo.Image + ".png";
                    }
                    else
                    {
                        imagePath = Constant.PathImageControls + "transparent.png";
                    }

                    Gdk.Pixbuf imageOriginal = new Gdk.Pixbuf(imagePath);

                    // The crop sizes depend on the button text and are taken off the button's
                    // width and height to get the space left for the image.
                    Int32 cropWidth = Function.GetCropSizeWidth(buttonActivo.Width, buttonActivo.Text);
                    Int32 cropHeight = Function.GetCropSizeHeight(buttonActivo.Height, buttonActivo.Text);

                    // The natural size is kept only when both dimensions are strictly below the
                    // scaled free space. For example, with Width 150 and cropWidth 30 the limit is
                    // scale(120); a 64×64 icon keeps its size when scale(120) is 120 and the
                    // height check also passes. Otherwise ButtonBO works out a size that fits the
                    // button.
                    if (imageOriginal.Width < ViewUtils.scale(buttonActivo.Width - cropWidth) &&
                        imageOriginal.Height < ViewUtils.scaleHeight(buttonActivo.Height - cropHeight))
                    {
                        widthImage = imageOriginal.Width;
                        heightImage = imageOriginal.Height;
                    }
                    else
                    {
                        ButtonBO.GetInstance().GetItemImageOnButtonSize(buttonActivo.Width, buttonActivo.Height, cropWidth, cropHeight, out widthImage, out heightImage);
                    }

                    // The placeholder overrides whatever size was chosen above with the button
                    // size less 50 and 100.
                    if (buttonActivo.Image.Equals("[ Select ]"))
                    {
                        widthImage = ViewUtils.scale(buttonActivo.Width - 50);
                        heightImage = ViewUtils.scaleHeight(buttonActivo.Height - 100);
                    }

                    CustomButtonCC.ItemImageBE itemImage = new CustomButtonCC.ItemImageBE(imagePath,
                                                                                            ViewUtils.scale(widthImage),
                                                                                            ViewUtils.scaleHeight(heightImage),
                                                                                            positionImage);                    
                    button.AddItemImageBE(itemImage);
                }

                button.SetSizeRequest(ViewUtils.scale(10), ViewUtils.scaleHeight(10));
                // The Id lets GetActiveButton find this ButtonBE again through FindById. Clicks go
                // to GetActiveButton rather than ButtonClicked because this rebuild runs while
                // editing.
                button.Id = buttonActivo.Id;
                button.Clicked += new EventHandler(GetActiveButton);
                buttonActivo.Button = button;
                
                // The matrix must hold the new widget, because RemoveAllEvents and AddAllEvents
                // reach the buttons through matrixButtons.Matrix.
                ButtonBO.GetInstance().UpdateById(buttonActivo, ref matrixButtons);
                ButtonBO.GetInstance().InsertIntoTable(buttonActivo, ref tableButtons);
                                
                // ShowAll makes the newly inserted widget visible; the selection mark is added
                // after that.
                tableButtons.ShowAll();
                buttonActivo.Button.AddSelection(false);
            }
        }
        
        /// <summary>
        /// Shows (true) or hides (false) fixedTableConfigLines under the grid by switching the grid
        /// height between 388 and 338 scaled units. The current HeightRequest serves as the state:
        /// showing acts only at 388 and hiding only at 338. A second show therefore finds 338 and
        /// does nothing, and a height other than these two makes both calls do nothing.
        /// </summary>
        private void ShowGridConfigurations(Boolean show)
        {
            if (show)
            {
                if (dataGridListView.HeightRequest == ViewUtils.scaleHeight(388))
                {
                    // The Contains check keeps the panel from being put a second time while it
                    // already has this parent.
                    if (!mainWindow.fixedController.Children.Contains(fixedTableConfigLines))
                    {
                        // Placed at x 0, y 474 in scaled units, in the 50 units freed by shrinking
                        // the grid.
                        mainWindow.fixedController.Put(fixedTableConfigLines, ViewUtils.scale(0), ViewUtils.scaleHeight(474));
                    }
                    mainWindow.fixedController.ShowAll();

                    dataGridListView.WidthRequest = ViewUtils.scale(245);
                    dataGridListView.HeightRequest = ViewUtils.scaleHeight(338);
                }
            }
            else
            {
                if (dataGridListView.HeightRequest == ViewUtils.scaleHeight(338))
                {
                    if (mainWindow.fixedController.Children.Contains(fixedTableConfigLines))
                    {
                        mainWindow.fixedController.Remove(fixedTableConfigLines);
                    }

                    dataGridListView.WidthRequest = ViewUtils.scale(245);
                    dataGridListView.HeightRequest = ViewUtils.scaleHeight(388);
                }
            }
        }

        public void OnSelectedItemChanged(object serder)
        {

        }
        
        /// <summary>
        /// Hides the main window when it is minimized, which leaves the tray menu as the way to
        /// bring it back. The state is read from GdkWindow with ==, so a state that combines
        /// Iconified with another flag, such as Maximized, does not match.
        /// </summary>
        protected void OnWindowStateEvent(object o, WindowStateEventArgs args)
        {
            if (GdkWindow.State == Gdk.WindowState.Iconified)
            {
                mainWindow.Hide();
            }
        }

        /// <summary>
        /// Builds a new menu on every popup. The quit item is always present, and it is followed by
        /// either a show item or a hide item, depending on whether mainWindow is visible right now.
        /// </summary>
        protected void OnTrayIconPopup(object o, EventArgs args)
        {
            Gtk.Menu menu = new Gtk.Menu();

            // Item labels come from Localization by numeric key.
            ImageMenuItem itemQuit = new ImageMenuItem(Localization.Language.Translate(44740));
            Gtk.Image imageQuit = new Gtk.Image(Stock.Quit, IconSize.Menu);
            itemQuit.Image = imageQuit;
            menu.Add(itemQuit);
            itemQuit.Activated += (a, b) =>
            {
                SAIR();
            };

            if (!mainWindow.Visible)
            {
                ImageMenuItem itemShow = new ImageMenuItem(Localization.Language.Translate(44741));
                Gtk.Image imageShow = new Gtk.Image(Stock.Open, IconSize.Menu);
                itemShow.Image = imageShow;
                menu.Add(itemShow);
                // famiXDG is shown again only when it exists and the current page is
                // FamixChargePage, and only after the main window is shown.
                itemShow.Activated += (a, b) =>
                {
                    mainWindow.Show();

                    if (famiXDG != null && pageNumber == (int)Pages.FamixChargePage)
                    {
                        famiXDG.ShowAll();
                    }
                };
            }
            else
            {
                ImageMenuItem itemHide = new ImageMenuItem(Localization.Language.Translate(44742));
                Gtk.Image imageHide = new Gtk.Image(Stock.Open, IconSize.Menu);
                itemHide.Image = imageHide;
                menu.Add(itemHide);
                // When hiding, famiXDG goes first, under the same condition, and then the main
                // window.
                itemHide.Activated += (a, b) =>
                {
                    if (famiXDG != null && pageNumber == (int)Pages.FamixChargePage)
                    {
                        famiXDG.HideAll();
                    }

                    mainWindow.Hide();
                };
            }

            
            menu.ShowAll();
            menu.Popup();                                  
        }

        /// <summary>
        /// Click handler for edit mode. It removes the highlight from the previous selection, looks
        /// up the clicked button's ButtonBE in matrixButtons by Id and highlights it. The sender
        /// must be a CustomButtonCC, or the cast throws. Highlights change only while
        /// flagConfiguration is set, but buttonActivo is replaced either way.
        /// </summary>
        public void GetActiveButton(object sender, EventArgs e)
        {
            if (buttonActivo != null && flagConfiguration)
            {
                buttonActivo.Button.RemoveSelection();
            }

            CustomButtonCC button = new CustomButtonCC();
            button = (CustomButtonCC)sender;
            buttonActivo = new ButtonBE();
            buttonActivo = ButtonBO.GetInstance().FindById(matrixButtons, button.Id);

            if (flagConfiguration)
            {
                buttonActivo.Button.AddSelection(false);
            }
        }

        /// <summary>
        /// Enters button edit mode. An employee number of 0 is refused with message 2004, and an
        /// employee without page-edit permission gets message 57. On success it destroys famiXDG,
        /// sets flagConfiguration, saves DirectBarcode and switches it off, and turns clicks into
        /// selection before the configuration controller loads.
        /// </summary>
        void OpenMenuConfigPage()
        {
            if (GlobalVars.GlobalEmployeeNumber == 0)
            {
                MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Localization.Language.Translate(2004));
            }
            else
            {
                if (Function.ValidatePermissionEditPages(GlobalVars.GlobalEmployeeNumber))
                {
                    if(famiXDG != null)
                    {
                        famiXDG.Destroy();
                        famiXDG = null;
                    }

                    // Set before the handlers are swapped, so the first click made in
                    // GetActiveButton already highlights.
                    flagConfiguration = true;
                    // The current DirectBarcode setting is kept in OrigilalDirectBarcode before it
                    // is switched off.
                    OrigilalDirectBarcode = IniFile.TerminalConfiguration.DirectBarcode;
                    IniFile.TerminalConfiguration.DirectBarcode = false;
                    RemoveAllEvents();
                                                        
                    LoadControllerButtonConfig();
                }
                else
                {
                    MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Localization.Language.Translate(57));
                }
            }
        }

        protected void ActionConfig(object sender, Gtk.ButtonPressEventArgs args)
        {
            OpenMenuConfigPage();
        }

        /// <summary>
        /// Every cursor move in the grid shows the configuration panel; repeated moves are no-ops
        /// because of the height check.
        /// </summary>
        protected void OnDataGridCursorChanged(object sender, EventArgs e)
        {
            ShowGridConfigurations(true);
        }

        /// <summary>
        /// For a DYNAMIC_MENU document whose child row (depth above 1) is activated, opens
        /// MenuSelectionDG on clones of the document and of the chosen child. Any other activation
        /// expands or collapses the row. Nothing happens when the grid has no documents.
        /// </summary>
        protected void OnDataGridRowActivated(object o, RowActivatedArgs args)
        {
            if(dataGridListView.DocumentList.Count > 0)
            {
                DocumentBodyBE document = dataGridListView.GetSelectedDocument().Clone();
                document.ChildrenMenu = dataGridListView.GetSelectedDocument().CloneChildrenMenu();

                if(document.ItemType == Convert.ToInt32(ItemType.DYNAMIC_MENU) && args.Path.Depth > 1)
                {
                    // Indices[1] is the child's position under the top-level row. For example,
                    // path "2:1" takes ChildrenMenu[1] of the selected document.
                    Int32 index0 = args.Path.Indices[0];
                    Int32 index1 = args.Path.Indices[1];

                    DocumentBodyBE selectedItem = document.ChildrenMenu[index1].Clone();

                    MenuSelectionDG menuSelection = new MenuSelectionDG(mainWindow, mainWindow.GetCurrentBoardNumber(), mainWindow.GetCurrentEmployeeNumber(), document, selectedItem);
                }
                else
                { 
                    dataGridListView.ExpandCollapse();
                 }
            }
        }

        /// <summary>
        /// Switches every matrix button from ButtonClicked to GetActiveButton. A button can fill
        /// several cells, so the Clicked list of Ids makes sure each one is changed only once. The
        /// first exception is logged and ends the walk, which leaves the remaining buttons as they
        /// were.
        /// </summary>
        private void RemoveAllEvents()
        {
            try
            {
                List<String> Clicked = new List<String>();
                if (matrixButtons != null)
                {
                    for (Int32 i = 0; i < matrixButtons.Rows; i++)
                    {
                        for (Int32 j = 0; j < matrixButtons.Columns; j++)
                        {
                            if (matrixButtons.Matrix[i, j] != null && !Clicked.Contains(matrixButtons.Matrix[i, j].Id))
                            {
                                // Removing with a new delegate works because delegate equality
                                // compares the target and the method, not the instance.
                                matrixButtons.Matrix[i, j].Button.Clicked -= new EventHandler(ButtonClicked);
                                matrixButtons.Matrix[i, j].Button.Clicked += new EventHandler(GetActiveButton);
                                Clicked.Add(matrixButtons.Matrix[i, j].Id);
                            }
                        }
                    }
                }
            }            
            catch (Exception ex) 
            {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Undoes RemoveAllEvents. For each distinct button it removes GetActiveButton,
        /// ButtonClicked and the key-press handler, then adds ButtonClicked exactly once. Removing
        /// first keeps a single ButtonClicked subscription even if this is called again. Any
        /// exception is logged and ends the walk.
        /// </summary>
        public void AddAllEvents()
        {
            try
            {
                List<String> Clicked = new List<String>();
                if (matrixButtons != null)
                {
                    for (Int32 i = 0; i < matrixButtons.Rows; i++)
                    {
                        for (Int32 j = 0; j < matrixButtons.Columns; j++)
                        {
                            if (matrixButtons.Matrix[i, j] != null && !Clicked.Contains(matrixButtons.Matrix[i, j].Id))
                            {
                                matrixButtons.Matrix[i, j].Button.Clicked -= new EventHandler(GetActiveButton);
                                // This also drops OnButtonBEKeyPress, which is not added back
                                // here.
                                RemoveButtonClickedEvent(matrixButtons.Matrix[i, j].Button);
                                matrixButtons.Matrix[i, j].Button.Clicked += new EventHandler(ButtonClicked);
                                Clicked.Add(matrixButtons.Matrix[i, j].Id);
                            }
                        }
                    }
                }
            }            
            catch (Exception ex) { Log.Write(ex); }
        }

        /// <summary>
        /// Unsubscribing a handler that is not attached is a no-op. Any exception is swallowed
        /// without logging.
        /// </summary>
        public void RemoveButtonClickedEvent(CustomButtonCC button)
        {
            try
            {
                button.Clicked -= new EventHandler(ButtonClicked);
                button.KeyPressEvent -= new KeyPressEventHandler(OnButtonBEKeyPress);
            }            
            catch (Exception) { }
        }

        /// <summary>
        /// Attaches ButtonClicked and OnButtonBEKeyPress to every CustomButtonCC listed in
        /// AllChildren of each page in GlobalPages. Nothing is removed first, so a second call
        /// subscribes everything twice. The exact-type test skips subclasses of CustomButtonCC.
        /// </summary>
        public void AddAllEventsTable()
        {
            foreach (Int32 key in MainWindow.GlobalPages.Keys)
            {
                foreach (object widget in MainWindow.GlobalPages[key].AllChildren)
                {
                    if (widget.GetType() == typeof(CustomButtonCC))
                    {
                       ((widget as CustomButtonCC)).Clicked += new EventHandler(ButtonClicked);
                       ((widget as CustomButtonCC)).KeyPressEvent += new KeyPressEventHandler(OnButtonBEKeyPress);
                    }
                }
            }
        }
                
        /// <summary>
        /// Gives buttonNew a fresh widget that has buttonBase's style, alignments, font and color,
        /// and buttonNew's own text, image, size and Id. The style fields are then copied onto
        /// buttonNew. The style file is looked up first under PathUserButtons, then under
        /// PathStyleImageColor, with transparent.png as the fallback. With no style,
        /// CustomButtonCC(false) is used. Tables and the matrix are left alone.
        /// </summary>
        private void CopyStyle(ButtonBE buttonBase, ref ButtonBE buttonNew)
        {
            CustomButtonCC buttonStyle;
            CustomButtonCC.Position alignText;
            CustomButtonCC.Position alignImage;

            if (buttonBase.Style != null && !String.IsNullOrEmpty(buttonBase.Style) && !buttonBase.Style.Equals("[ Select ]"))
            {
                String path;
                // The user folder wins. For example, if "Red.png" exists in both folders, the user
                // button file is used.
                if (File.Exists(Constant.PathUserButtons + buttonBase.Style + ".png"))
                {
                    path = Constant.PathUserButtons + buttonBase.Style + ".png";
                }
                else if (File.Exists(Constant.PathStyleImageColor + buttonBase.Style + ".png"))
                {
                    path = Constant.PathStyleImageColor + buttonBase.Style + ".png";
                }
                else
                {
                    path = Constant.PathImageControls + "transparent.png";
                }

                buttonStyle = new CustomButtonCC(path, buttonNew.Width, buttonNew.Height);
            }
            else
            {
                buttonStyle = new CustomButtonCC(false);
            }

            // Same defaults and case-sensitive name matching as in UpdateButtonActivo.
            alignText = CustomButtonCC.Position.BottomCenter;
            alignImage = CustomButtonCC.Position.TopCenter;

            if (buttonBase.Align == CustomButtonCC.Position.BottomCenter.ToString())
            {
                alignText = CustomButtonCC.Position.BottomCenter;
            }
            else if (buttonBase.Align == CustomButtonCC.Position.CenterCenter.ToString())
            {
                alignText = CustomButtonCC.Position.CenterCenter;
            }
            else if (buttonBase.Align == CustomButtonCC.Position.TopCenter.ToString())
            {
                alignText = CustomButtonCC.Position.TopCenter;
            }
            else if (buttonBase.Align == CustomButtonCC.Position.BottomLeft.ToString())
            {
                alignText = CustomButtonCC.Position.BottomLeft;
            }
            else if (buttonBase.Align == CustomButtonCC.Position.CenterLeft.ToString())
            {
                alignText = CustomButtonCC.Position.CenterLeft;
            }
            else if (buttonBase.Align == CustomButtonCC.Position.TopLeft.ToString())
            {
                alignText = CustomButtonCC.Position.TopLeft;
            }
            else if (buttonBase.Align == CustomButtonCC.Position.BottomRight.ToString())
            {
                alignText = CustomButtonCC.Position.BottomRight;
            }
            else if (buttonBase.Align == CustomButtonCC.Position.CenterRight.ToString())
            {
                alignText = CustomButtonCC.Position.CenterRight;
            }
            else if (buttonBase.Align == CustomButtonCC.Position.TopRight.ToString())
            {
                alignText = CustomButtonCC.Position.TopRight;
            }

            if (buttonBase.AlignImage == CustomButtonCC.Position.BottomCenter.ToString())
            {
                alignImage = CustomButtonCC.Position.BottomCenter;
            }
            else if (buttonBase.AlignImage == CustomButtonCC.Position.CenterCenter.ToString())
            {
                alignImage = CustomButtonCC.Position.CenterCenter;
            }
            else if (buttonBase.AlignImage == CustomButtonCC.Position.TopCenter.ToString())
            {
                alignImage = CustomButtonCC.Position.TopCenter;
            }
            else if (buttonBase.AlignImage == CustomButtonCC.Position.BottomLeft.ToString())
            {
                alignImage = CustomButtonCC.Position.BottomLeft;
            }
            else if (buttonBase.AlignImage == CustomButtonCC.Position.CenterLeft.ToString())
            {
                alignImage = CustomButtonCC.Position.CenterLeft;
            }
            else if (buttonBase.AlignImage == CustomButtonCC.Position.TopLeft.ToString())
            {
                alignImage = CustomButtonCC.Position.TopLeft;
            }
            else if (buttonBase.AlignImage == CustomButtonCC.Position.BottomRight.ToString())
            {
                alignImage = CustomButtonCC.Position.BottomRight;
            }
            else if (buttonBase.AlignImage == CustomButtonCC.Position.CenterRight.ToString())
            {
                alignImage = CustomButtonCC.Position.CenterRight;
            }
            else if (buttonBase.AlignImage == CustomButtonCC.Position.TopRight.ToString())
            {
                alignImage = CustomButtonCC.Position.TopRight;
            }

            // The label text is buttonNew's, while the font and color come from buttonBase.
            CustomButtonCC.ItemTextBE itemText = new CustomButtonCC.ItemTextBE(buttonNew.Text, 
                                                                                alignText, 
                                                                                false, 
                                                                                Pango.FontDescription.FromString(buttonBase.FontDescription),
                                                                                buttonBase.FontColor);
            buttonStyle.AddItemTextBE(itemText);

            if (buttonNew.Image != null && !String.IsNullOrEmpty(buttonNew.Image))
            {
                Int32 widthImage = 0;
                Int32 heightImage = 0;

                String imagePath;
                // Image lookup order is the placeholder, then user items, then style icons, then
                // transparent.png; the menu folder is not searched here.
                if (buttonNew.Image.Equals("[ Select ]"))
                {
                    imagePath = Constant.PathImageControls + "transparent.png";
                }
                else if (File.Exists(Constant.PathUserItems + buttonNew.Image + ".png"))
                {
                    imagePath = Constant.PathUserItems + buttonNew.Image + ".png";
                }
                else if (File.Exists(Constant.PathStyleImageIcon + buttonNew.Image + ".png"))
                {
                    imagePath = Constant.PathStyleImageIcon + buttonNew.Image + ".png";
                }
                else
                {
                    imagePath = Constant.PathImageControls + "transparent.png";
                }

                Gdk.Pixbuf imageOriginal = new Gdk.Pixbuf(imagePath);

                // An image smaller than the button less the margins keeps its natural size.
                if (imageOriginal.Width < (Int32)buttonNew.Width - ViewUtils.scale(20) &&
                    imageOriginal.Height < (Int32)buttonNew.Height - ViewUtils.scaleHeight(50))
                {
                    widthImage = imageOriginal.Width;
                    heightImage = imageOriginal.Height;
                }
                else
                {
                    // A large image is sized to the button less fixed margins, whatever its aspect
                    // ratio. For example, with Width 150 and scale(20) equal to 20, a
                    // 200-pixel-wide image gets width 130.
                    widthImage = (Int32)buttonNew.Width - ViewUtils.scale(20);
                    heightImage = (Int32)buttonNew.Height - ViewUtils.scaleHeight(50);
                }

                // As in UpdateButtonActivo, the placeholder overrides the size chosen above.
                if (buttonNew.Image.Equals("[ Select ]"))
                {
                    widthImage = (Int32)(buttonNew.Width - ViewUtils.scale(50));
                    heightImage = (Int32)(buttonNew.Height - ViewUtils.scaleHeight(100));
                }

                // These sizes are used as they stand, without the extra scale call made in
                // UpdateButtonActivo.
                CustomButtonCC.ItemImageBE itemImage = new CustomButtonCC.ItemImageBE(imagePath,
                                                                                        widthImage,
                                                                                        heightImage,
                                                                                        alignImage);
                buttonStyle.AddItemImageBE(itemImage);
            }

            // The Id and the GetActiveButton handler let the copied button be selected by
            // clicking, the same as a rebuilt one.
            buttonStyle.Id = buttonNew.Id;
            buttonStyle.Clicked += new EventHandler(GetActiveButton);

            // Only the style-related fields are copied across; buttonNew keeps its own Text,
            // Image, Width, Height and Id.
            buttonNew.Button = buttonStyle;
            buttonNew.Align = buttonBase.Align;
            buttonNew.AlignImage = buttonBase.AlignImage;
            buttonNew.FontColor = buttonBase.FontColor;
            buttonNew.FontDescription = buttonBase.FontDescription;
            buttonNew.Style = buttonBase.Style;
        }
    }
}
