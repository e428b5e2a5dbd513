/*
 * Builds the two panels that fill the left controller column of the main window, each a
 * fixed-position layout of 250 by 768 base units scaled to the screen. LoadControllerButtonConfig
 * takes the data grid out of mainWindow.fixedController and puts in a panel of element and page
 * editing actions. LoadControllerButtonMovement takes that config panel out and puts in a panel of
 * move and resize actions. Each call destroys the panel its field held before, rebuilds every
 * widget, wires each button's ButtonClicked to an Action or OnButton handler, and places the
 * result at the container origin. The movement loader removes the widget held in
 * fixedControllerButtonConfig, so it relies on that panel being the one currently shown.
 */
using Gtk;
using Pango;

namespace XRest
{
	public partial class ItemsSelectionWT
	{
		/// <summary>
		/// Shows the editing panel; it replaces the data grid list in the shared controller
		/// container and ends by making the current page's CustomButtonCC children focusable.
		/// </summary>
		private void LoadControllerButtonConfig()
		{
			// The grid comes out first so the new panel, put later at the same origin, is the only
			// widget in that slot.
			this.mainWindow.fixedController.Remove(dataGridListView);

			// _famixContent can be null, and then the navigation bar and page clearing are skipped
			// entirely.
			if (_famixContent != null)
			{
				_famixContent.RemoveNavigationBar();
				_famixContent.ClearPage();

				// Only when this selection is on the FamixPlus page number are the table buttons
				// shown again after the page has been cleared.
				if (this.pageNumber == RalnoRa.Utils.GlobalVars.FamixPlus_PageNumber)
				{
                    this.tableButtons.ShowAll();                    
                }
            }

			// A rebuild on every call means the previous instance must be destroyed before the
			// field is overwritten, or its widgets would be left alive with handlers still
			// attached.
			if (this.fixedControllerButtonConfig != null) { fixedControllerButtonConfig.Destroy(); }

			// Widths pass through scale and heights through scaleHeight, so the 250 by 768 design
			// size follows the screen's horizontal and vertical factors separately.
			fixedControllerButtonConfig = new Fixed();
			fixedControllerButtonConfig.SetSizeRequest(RalnoRa.Utils.ViewUtils.scale(250), RalnoRa.Utils.ViewUtils.scaleHeight(768));

			// Put at 0,0 before anything else, this event box spans the whole panel; with
			// VisibleWindow false it paints nothing and still takes input over the panel area.
			EventBox eventBoxFixedControllerButtonConfig = new EventBox();
			eventBoxFixedControllerButtonConfig.SetSizeRequest(RalnoRa.Utils.ViewUtils.scale(250), RalnoRa.Utils.ViewUtils.scaleHeight(768));
			eventBoxFixedControllerButtonConfig.VisibleWindow = false;
			fixedControllerButtonConfig.Put(eventBoxFixedControllerButtonConfig, 0, 0);

			// Three images: a full-size background, a 72 by 48 logo and a 240 by 576 section image
			// that sits behind the two groups of buttons.
			Image imgControllerClean		= GTKViewUtils.GenerateImage(RalnoRa.Utils.Constant.PathImageSystem + "controllerclean.png", RalnoRa.Utils.ViewUtils.scale(250), RalnoRa.Utils.ViewUtils.scaleHeight(768));
			Image imgLogo					= GTKViewUtils.GenerateImage(RalnoRa.Utils.Constant.PathImageSystem + "logo.png", RalnoRa.Utils.ViewUtils.scale(72), RalnoRa.Utils.ViewUtils.scaleHeight(48));
			Image imgControllerButtonConfig = GTKViewUtils.GenerateImage(RalnoRa.Utils.Constant.PathImagePageConfig + "controller_config.png", RalnoRa.Utils.ViewUtils.scale(240), RalnoRa.Utils.ViewUtils.scaleHeight(576));

			// Fixed.Add places the background at 0,0, while the logo goes to the top right at x
			// 174 and the section image to x 5, y 113.
			fixedControllerButtonConfig.Add(imgControllerClean);
			fixedControllerButtonConfig.Put(imgLogo, RalnoRa.Utils.ViewUtils.scale(174), RalnoRa.Utils.ViewUtils.scaleHeight(9));
			fixedControllerButtonConfig.Put(imgControllerButtonConfig, RalnoRa.Utils.ViewUtils.scale(5), RalnoRa.Utils.ViewUtils.scaleHeight(113));

			// Panel title from translation key 13542, white 14 point text in a 240 by 40 box at y
			// 68.
			Label lblDescriptionName = new Label(RalnoRa.Utils.Localization.Language.Translate(13542));
			lblDescriptionName.ModifyFont(Pango.FontDescription.FromString("Cambria 14"));
			lblDescriptionName.ModifyFg(Gtk.StateType.Normal, new Gdk.Color(255, 255, 255));
			lblDescriptionName.SetSizeRequest(RalnoRa.Utils.ViewUtils.scale(240), RalnoRa.Utils.ViewUtils.scaleHeight(40));
			// Alignment 0 horizontally and 0.5 vertically keeps the text at the left edge and
			// centred in the box height.
			lblDescriptionName.SetAlignment(0, .5f);
			fixedControllerButtonConfig.Put(lblDescriptionName, RalnoRa.Utils.ViewUtils.scale(5), RalnoRa.Utils.ViewUtils.scaleHeight(68));

			// The variable is reused for each header; the earlier label stays in the layout
			// because Put already handed it over.
			lblDescriptionName = new Label(RalnoRa.Utils.Localization.Language.Translate(2036));
			lblDescriptionName.ModifyFont(Pango.FontDescription.FromString("Cambria Bold 12"));
			lblDescriptionName.ModifyFg(Gtk.StateType.Normal, new Gdk.Color(255, 255, 255));
			lblDescriptionName.SetSizeRequest(RalnoRa.Utils.ViewUtils.scale(220), RalnoRa.Utils.ViewUtils.scaleHeight(22));
			lblDescriptionName.SetAlignment(0, .5f);
			// Header at y 119 sits above the first group of seven buttons starting at y 147.
			fixedControllerButtonConfig.Put(lblDescriptionName, RalnoRa.Utils.ViewUtils.scale(15), RalnoRa.Utils.ViewUtils.scaleHeight(119));

			lblDescriptionName = new Label(RalnoRa.Utils.Localization.Language.Translate(2037));
			lblDescriptionName.ModifyFont(Pango.FontDescription.FromString("Cambria Bold 12"));
			lblDescriptionName.ModifyFg(Gtk.StateType.Normal, new Gdk.Color(255, 255, 255));
			lblDescriptionName.SetSizeRequest(RalnoRa.Utils.ViewUtils.scale(220), RalnoRa.Utils.ViewUtils.scaleHeight(22));
			lblDescriptionName.SetAlignment(0, .5f);
			// Header at y 507 sits above the page group starting at y 536.
			fixedControllerButtonConfig.Put(lblDescriptionName, RalnoRa.Utils.ViewUtils.scale(15), RalnoRa.Utils.ViewUtils.scaleHeight(507));

			// BUTTONS
			var myButtonAdd = new XDctrButtonWT(new Gdk.Pixbuf(RalnoRa.Utils.Constant.PathImagePageConfig + "add.png"), RalnoRa.Utils.Localization.Language.Translate(2015));
            // Every button in the column shares the 219 by 45 size at x 16; the first group steps
            // down 49 units each, 147, 196, 245, 294, 343, 392 and 441.
            myButtonAdd.UseSecondBorderLineColor = true;
			// Each click goes to its own handler; the panel does nothing with the result and keeps
			// no reference to the button.
			myButtonAdd.ButtonClicked += ActionNewButton;
			myButtonAdd.SetSizeRequest(RalnoRa.Utils.ViewUtils.scale(219), RalnoRa.Utils.ViewUtils.scaleHeight(45));
			fixedControllerButtonConfig.Put(myButtonAdd, RalnoRa.Utils.ViewUtils.scale(16), RalnoRa.Utils.ViewUtils.scaleHeight(147));

			var myButtonDel = new XDctrButtonWT(new Gdk.Pixbuf(RalnoRa.Utils.Constant.PathImagePageConfig + "remove.png"), RalnoRa.Utils.Localization.Language.Translate(2016));
			myButtonDel.UseSecondBorderLineColor = true;
			myButtonDel.ButtonClicked += ActionRemoveButton;
			myButtonDel.SetSizeRequest(RalnoRa.Utils.ViewUtils.scale(219), RalnoRa.Utils.ViewUtils.scaleHeight(45));
			fixedControllerButtonConfig.Put(myButtonDel, RalnoRa.Utils.ViewUtils.scale(16), RalnoRa.Utils.ViewUtils.scaleHeight(196));

			var myButtonAddAll = new XDctrButtonWT(new Gdk.Pixbuf(RalnoRa.Utils.Constant.PathImagePageConfig + "addall.png"), RalnoRa.Utils.Localization.Language.Translate(2017));
			myButtonAddAll.UseSecondBorderLineColor = true;
			myButtonAddAll.ButtonClicked += ActionAddAllButton;
			myButtonAddAll.SetSizeRequest(RalnoRa.Utils.ViewUtils.scale(219), RalnoRa.Utils.ViewUtils.scaleHeight(45));
			fixedControllerButtonConfig.Put(myButtonAddAll, RalnoRa.Utils.ViewUtils.scale(16), RalnoRa.Utils.ViewUtils.scaleHeight(245));

			var myButtonMoveResize = new XDctrButtonWT(new Gdk.Pixbuf(RalnoRa.Utils.Constant.PathImagePageConfig + "moveresize.png"), RalnoRa.Utils.Localization.Language.Translate(2018));
			myButtonMoveResize.UseSecondBorderLineColor = true;
			// This handler is the way into the movement panel, whose loader swaps this panel out
			// again.
			myButtonMoveResize.ButtonClicked += ActionButtonConfigMoveSize;
			myButtonMoveResize.SetSizeRequest(RalnoRa.Utils.ViewUtils.scale(219), RalnoRa.Utils.ViewUtils.scaleHeight(45));
			fixedControllerButtonConfig.Put(myButtonMoveResize, RalnoRa.Utils.ViewUtils.scale(16), RalnoRa.Utils.ViewUtils.scaleHeight(294));

			// The copy style button keeps the generic name myButton; it behaves like the others in
			// the group.
			var myButton = new XDctrButtonWT(new Gdk.Pixbuf(RalnoRa.Utils.Constant.PathImagePageConfig + "copystyle.png"), RalnoRa.Utils.Localization.Language.Translate(2032));
			myButton.UseSecondBorderLineColor = true;
			myButton.ButtonClicked += ActionCopyStyleButton;
			myButton.SetSizeRequest(RalnoRa.Utils.ViewUtils.scale(219), RalnoRa.Utils.ViewUtils.scaleHeight(45));
			fixedControllerButtonConfig.Put(myButton, RalnoRa.Utils.ViewUtils.scale(16), RalnoRa.Utils.ViewUtils.scaleHeight(343));

			var myButtonPasteStyle = new XDctrButtonWT(new Gdk.Pixbuf(RalnoRa.Utils.Constant.PathImagePageConfig + "pastestyle.png"), RalnoRa.Utils.Localization.Language.Translate(2033));
			myButtonPasteStyle.UseSecondBorderLineColor = true;
			myButtonPasteStyle.ButtonClicked += ActionPasteStyleButton;
			myButtonPasteStyle.SetSizeRequest(RalnoRa.Utils.ViewUtils.scale(219), RalnoRa.Utils.ViewUtils.scaleHeight(45));
			fixedControllerButtonConfig.Put(myButtonPasteStyle, RalnoRa.Utils.ViewUtils.scale(16), RalnoRa.Utils.ViewUtils.scaleHeight(392));

			var myButtonConfig = new XDctrButtonWT(new Gdk.Pixbuf(RalnoRa.Utils.Constant.PathImagePageConfig + "config.png"), RalnoRa.Utils.Localization.Language.Translate(2019));
			myButtonConfig.UseSecondBorderLineColor = true;
			myButtonConfig.ButtonClicked += ActionButtonConfig;
			myButtonConfig.SetSizeRequest(RalnoRa.Utils.ViewUtils.scale(219), RalnoRa.Utils.ViewUtils.scaleHeight(45));
			fixedControllerButtonConfig.Put(myButtonConfig, RalnoRa.Utils.ViewUtils.scale(16), RalnoRa.Utils.ViewUtils.scaleHeight(441));

			var myButtonNewPage = new XDctrButtonWT(new Gdk.Pixbuf(RalnoRa.Utils.Constant.PathImagePageConfig + "newpage.png"), RalnoRa.Utils.Localization.Language.Translate(2020));
			myButtonNewPage.UseSecondBorderLineColor = true;
			myButtonNewPage.ButtonClicked += ActionNewPage;
			myButtonNewPage.SetSizeRequest(RalnoRa.Utils.ViewUtils.scale(219), RalnoRa.Utils.ViewUtils.scaleHeight(45));
			// The page group starts at 536 and continues at 586 and 635, so its spacing is 50 then
			// 49 units.
			fixedControllerButtonConfig.Put(myButtonNewPage, RalnoRa.Utils.ViewUtils.scale(16), RalnoRa.Utils.ViewUtils.scaleHeight(536));

			var myButtonDelPage = new XDctrButtonWT(new Gdk.Pixbuf(RalnoRa.Utils.Constant.PathImagePageConfig + "removepage.png"), RalnoRa.Utils.Localization.Language.Translate(2021));
			myButtonDelPage.UseSecondBorderLineColor = true;
			myButtonDelPage.ButtonClicked += ActionRemovePage;
			myButtonDelPage.SetSizeRequest(RalnoRa.Utils.ViewUtils.scale(219), RalnoRa.Utils.ViewUtils.scaleHeight(45));
			fixedControllerButtonConfig.Put(myButtonDelPage, RalnoRa.Utils.ViewUtils.scale(16), RalnoRa.Utils.ViewUtils.scaleHeight(586));

			var myButtonDuplicatePage = new XDctrButtonWT(new Gdk.Pixbuf(RalnoRa.Utils.Constant.PathImagePageConfig + "duplicatepage.png"), RalnoRa.Utils.Localization.Language.Translate(2057));
			myButtonDuplicatePage.UseSecondBorderLineColor = true;
			myButtonDuplicatePage.ButtonClicked += ActionDuplicatePage;
			myButtonDuplicatePage.SetSizeRequest(RalnoRa.Utils.ViewUtils.scale(219), RalnoRa.Utils.ViewUtils.scaleHeight(45));
			fixedControllerButtonConfig.Put(myButtonDuplicatePage, RalnoRa.Utils.ViewUtils.scale(16), RalnoRa.Utils.ViewUtils.scaleHeight(635));

			var myButtonSave = new XDctrButtonWT(new Gdk.Pixbuf(RalnoRa.Utils.Constant.PathImagePageConfig + "save.png"), RalnoRa.Utils.Localization.Language.Translate(2022));
			// Save and exit lose the second border colour, marking them apart from the grouped
			// action buttons above.
			myButtonSave.UseSecondBorderLineColor = false;
			myButtonSave.ButtonClicked += ActionSavePage;
			// Save and exit share the bottom row at y 719: save spans x 5 to 122, exit spans x 129
			// to 245, leaving a 7 unit gap.
			myButtonSave.SetSizeRequest(RalnoRa.Utils.ViewUtils.scale(117), RalnoRa.Utils.ViewUtils.scaleHeight(45));
			fixedControllerButtonConfig.Put(myButtonSave, RalnoRa.Utils.ViewUtils.scale(5), RalnoRa.Utils.ViewUtils.scaleHeight(719));

			// Exit is built from the predefined close type instead of a pixbuf and translated
			// caption.
			var myButtonExit = new XDctrButtonWT(RalnoRa.Utils.ButtonType.CCbtnClose);
			myButtonExit.UseSecondBorderLineColor = false;
			myButtonExit.ButtonClicked += ActionExitButtonConfig;
			myButtonExit.SetSizeRequest(RalnoRa.Utils.ViewUtils.scale(116), RalnoRa.Utils.ViewUtils.scaleHeight(45));
			fixedControllerButtonConfig.Put(myButtonExit, RalnoRa.Utils.ViewUtils.scale(129), RalnoRa.Utils.ViewUtils.scaleHeight(719));

			//END OF BUTTONS

			this.mainWindow.fixedController.Put(fixedControllerButtonConfig, RalnoRa.Utils.ViewUtils.scale(0), RalnoRa.Utils.ViewUtils.scaleHeight(0));

			// GlobalPages is keyed by page number; if this page has no entry the focus step is
			// skipped and the panel is still shown.
			if (MainWindow.GlobalPages.ContainsKey(this.pageNumber))
			{
				// Only children that are CustomButtonCC get CanFocus set to true; every other
				// child is left as it was.
				foreach (var item in MainWindow.GlobalPages[pageNumber].AllChildren)
				{
					if (item is CustomButtonCC)
					{
						((CustomButtonCC)item).CanFocus = true;
					}
				}
			}

			// ShowAll is skipped while the window is hidden, so building the panel early never
			// makes the window appear on its own.
			if (this.mainWindow.Visible) { this.mainWindow.ShowAll(); }
		}

		/// <summary>
		/// Shows the move and resize panel in place of the editing panel, following the same
		/// teardown, rebuild and placement steps.
		/// </summary>
		private void LoadControllerButtonMovement()
		{
			// Removing the config panel from the container does not destroy it; its field still
			// holds it until the next LoadControllerButtonConfig destroys it.
			this.mainWindow.fixedController.Remove(fixedControllerButtonConfig);

			// As with the editing panel, the previous movement panel is destroyed before a fresh
			// one is assigned to the field.
			if (this.fixedControllerButtonMovement != null) { fixedControllerButtonMovement.Destroy(); }

			fixedControllerButtonMovement = new Fixed();
			// The same 250 by 768 scaled size keeps both panels the same shape in the controller
			// slot.
			fixedControllerButtonMovement.SetSizeRequest(RalnoRa.Utils.ViewUtils.scale(250), RalnoRa.Utils.ViewUtils.scaleHeight(768));

			// Full-size invisible event box placed first, matching the editing panel's layout.
			EventBox eventBoxFixedControllerButtonMovement = new EventBox();
			eventBoxFixedControllerButtonMovement.SetSizeRequest(RalnoRa.Utils.ViewUtils.scale(250), RalnoRa.Utils.ViewUtils.scaleHeight(768));
			eventBoxFixedControllerButtonMovement.VisibleWindow = false;
			fixedControllerButtonMovement.Put(eventBoxFixedControllerButtonMovement, 0, 0);

			Image imgControllerClean		= GTKViewUtils.GenerateImage(RalnoRa.Utils.Constant.PathImageSystem + "controllerclean.png", RalnoRa.Utils.ViewUtils.scale(250), RalnoRa.Utils.ViewUtils.scaleHeight(768));
			// The logo here is loaded from the page config image path, while the editing panel
			// loads it from the system image path; both are drawn at 72 by 48.
			Image imgLogo					= GTKViewUtils.GenerateImage(RalnoRa.Utils.Constant.PathImagePageConfig + "logo.png", RalnoRa.Utils.ViewUtils.scale(72), RalnoRa.Utils.ViewUtils.scaleHeight(48));
			// The section image here is 506 units high instead of 576, covering the two groups of
			// four buttons.
			Image imgControllerButtonMovement = GTKViewUtils.GenerateImage(RalnoRa.Utils.Constant.PathImagePageConfig + "controller_move.png", RalnoRa.Utils.ViewUtils.scale(240), RalnoRa.Utils.ViewUtils.scaleHeight(506));

			fixedControllerButtonMovement.Add(imgControllerClean);
			fixedControllerButtonMovement.Put(imgLogo, RalnoRa.Utils.ViewUtils.scale(174), RalnoRa.Utils.ViewUtils.scaleHeight(9));
			fixedControllerButtonMovement.Put(imgControllerButtonMovement, RalnoRa.Utils.ViewUtils.scale(5), RalnoRa.Utils.ViewUtils.scaleHeight(113));

			// Same title key, font and position as the editing panel, so the heading does not move
			// when the panels swap.
			Label lblDescriptionName = new Label(RalnoRa.Utils.Localization.Language.Translate(13542));
			lblDescriptionName.ModifyFont(Pango.FontDescription.FromString("Cambria 14"));
			lblDescriptionName.ModifyFg(Gtk.StateType.Normal, new Gdk.Color(255, 255, 255));
			lblDescriptionName.SetSizeRequest(RalnoRa.Utils.ViewUtils.scale(240), RalnoRa.Utils.ViewUtils.scaleHeight(40));
			lblDescriptionName.SetAlignment(0, .5f);
			fixedControllerButtonMovement.Put(lblDescriptionName, RalnoRa.Utils.ViewUtils.scale(5), RalnoRa.Utils.ViewUtils.scaleHeight(68));

			// Header at y 119 sits above the four position buttons.
			lblDescriptionName = new Label(RalnoRa.Utils.Localization.Language.Translate(2038));
			lblDescriptionName.ModifyFont(Pango.FontDescription.FromString("Cambria Bold 12"));
			lblDescriptionName.ModifyFg(Gtk.StateType.Normal, new Gdk.Color(255, 255, 255));
			lblDescriptionName.SetSizeRequest(RalnoRa.Utils.ViewUtils.scale(220), RalnoRa.Utils.ViewUtils.scaleHeight(22));
			lblDescriptionName.SetAlignment(0, .5f);
			fixedControllerButtonMovement.Put(lblDescriptionName, RalnoRa.Utils.ViewUtils.scale(15), RalnoRa.Utils.ViewUtils.scaleHeight(119));

			lblDescriptionName = new Label(RalnoRa.Utils.Localization.Language.Translate(2039));
			lblDescriptionName.ModifyFont(Pango.FontDescription.FromString("Cambria Bold 12"));
			lblDescriptionName.ModifyFg(Gtk.StateType.Normal, new Gdk.Color(255, 255, 255));
			lblDescriptionName.SetSizeRequest(RalnoRa.Utils.ViewUtils.scale(220), RalnoRa.Utils.ViewUtils.scaleHeight(22));
			lblDescriptionName.SetAlignment(0, .5f);
			// Header at y 375 sits above the four size buttons starting at y 409.
			fixedControllerButtonMovement.Put(lblDescriptionName, RalnoRa.Utils.ViewUtils.scale(15), RalnoRa.Utils.ViewUtils.scaleHeight(375));

			// BUTTONS
			var myButtonMoveLeft = new XDctrButtonWT(new Gdk.Pixbuf(RalnoRa.Utils.Constant.PathImagePageConfig + "move_left.png"), RalnoRa.Utils.Localization.Language.Translate(2024));
			myButtonMoveLeft.UseSecondBorderLineColor = true;
			myButtonMoveLeft.ButtonClicked += OnButtonMoveLeftClicked;
			myButtonMoveLeft.SetSizeRequest(RalnoRa.Utils.ViewUtils.scale(219), RalnoRa.Utils.ViewUtils.scaleHeight(45));
			// Position buttons step down 51 units: 154, 205, 256 and 307.
			fixedControllerButtonMovement.Put(myButtonMoveLeft, RalnoRa.Utils.ViewUtils.scale(16), RalnoRa.Utils.ViewUtils.scaleHeight(154));

			var myButtonMoveRight = new XDctrButtonWT(new Gdk.Pixbuf(RalnoRa.Utils.Constant.PathImagePageConfig + "move_right.png"), RalnoRa.Utils.Localization.Language.Translate(2025));
			myButtonMoveRight.UseSecondBorderLineColor = true;
			myButtonMoveRight.ButtonClicked += OnButtonMoveRightClicked;
			myButtonMoveRight.SetSizeRequest(RalnoRa.Utils.ViewUtils.scale(219), RalnoRa.Utils.ViewUtils.scaleHeight(45));
			fixedControllerButtonMovement.Put(myButtonMoveRight, RalnoRa.Utils.ViewUtils.scale(16), RalnoRa.Utils.ViewUtils.scaleHeight(205));

			var myButtonMoveUp = new XDctrButtonWT(new Gdk.Pixbuf(RalnoRa.Utils.Constant.PathImagePageConfig + "move_up.png"), RalnoRa.Utils.Localization.Language.Translate(2026));
			myButtonMoveUp.UseSecondBorderLineColor = true;
			myButtonMoveUp.ButtonClicked += OnButtonMoveUpClicked;
			myButtonMoveUp.SetSizeRequest(RalnoRa.Utils.ViewUtils.scale(219), RalnoRa.Utils.ViewUtils.scaleHeight(45));
			fixedControllerButtonMovement.Put(myButtonMoveUp, RalnoRa.Utils.ViewUtils.scale(16), RalnoRa.Utils.ViewUtils.scaleHeight(256));

			var myButtonMoveDown = new XDctrButtonWT(new Gdk.Pixbuf(RalnoRa.Utils.Constant.PathImagePageConfig + "move_down.png"), RalnoRa.Utils.Localization.Language.Translate(2027));
			myButtonMoveDown.UseSecondBorderLineColor = true;
			myButtonMoveDown.ButtonClicked += OnButtonMoveDownClicked;
			myButtonMoveDown.SetSizeRequest(RalnoRa.Utils.ViewUtils.scale(219), RalnoRa.Utils.ViewUtils.scaleHeight(45));
			fixedControllerButtonMovement.Put(myButtonMoveDown, RalnoRa.Utils.ViewUtils.scale(16), RalnoRa.Utils.ViewUtils.scaleHeight(307));

			var myButtonWidthIncrease = new XDctrButtonWT(new Gdk.Pixbuf(RalnoRa.Utils.Constant.PathImagePageConfig + "increase_width.png"), RalnoRa.Utils.Localization.Language.Translate(2028));
			myButtonWidthIncrease.UseSecondBorderLineColor = true;
			myButtonWidthIncrease.ButtonClicked += OnButtonIncreaseWidthClicked;
			myButtonWidthIncrease.SetSizeRequest(RalnoRa.Utils.ViewUtils.scale(219), RalnoRa.Utils.ViewUtils.scaleHeight(45));
			// Size buttons use the same 51 unit step: 409, 460, 511 and 562.
			fixedControllerButtonMovement.Put(myButtonWidthIncrease, RalnoRa.Utils.ViewUtils.scale(16), RalnoRa.Utils.ViewUtils.scaleHeight(409));

			var myButtonWidthDecrease = new XDctrButtonWT(new Gdk.Pixbuf(RalnoRa.Utils.Constant.PathImagePageConfig + "decrease_width.png"), RalnoRa.Utils.Localization.Language.Translate(2029));
			myButtonWidthDecrease.UseSecondBorderLineColor = true;
			myButtonWidthDecrease.ButtonClicked += OnButtonDecreaseWidthClicked;
			myButtonWidthDecrease.SetSizeRequest(RalnoRa.Utils.ViewUtils.scale(219), RalnoRa.Utils.ViewUtils.scaleHeight(45));
			fixedControllerButtonMovement.Put(myButtonWidthDecrease, RalnoRa.Utils.ViewUtils.scale(16), RalnoRa.Utils.ViewUtils.scaleHeight(460));

			var myButtonHeightIncrease = new XDctrButtonWT(new Gdk.Pixbuf(RalnoRa.Utils.Constant.PathImagePageConfig + "increase_height.png"), RalnoRa.Utils.Localization.Language.Translate(2030));
			myButtonHeightIncrease.UseSecondBorderLineColor = true;
			myButtonHeightIncrease.ButtonClicked += OnButtonIncreaseHeightClicked;
			myButtonHeightIncrease.SetSizeRequest(RalnoRa.Utils.ViewUtils.scale(219), RalnoRa.Utils.ViewUtils.scaleHeight(45));
			fixedControllerButtonMovement.Put(myButtonHeightIncrease, RalnoRa.Utils.ViewUtils.scale(16), RalnoRa.Utils.ViewUtils.scaleHeight(511));

			var myButtonHeightDecrease = new XDctrButtonWT(new Gdk.Pixbuf(RalnoRa.Utils.Constant.PathImagePageConfig + "decrease_height.png"), RalnoRa.Utils.Localization.Language.Translate(2031));
			myButtonHeightDecrease.UseSecondBorderLineColor = true;
			myButtonHeightDecrease.ButtonClicked += OnButtonDecreaseHeightClicked;
			myButtonHeightDecrease.SetSizeRequest(RalnoRa.Utils.ViewUtils.scale(219), RalnoRa.Utils.ViewUtils.scaleHeight(45));
			fixedControllerButtonMovement.Put(myButtonHeightDecrease, RalnoRa.Utils.ViewUtils.scale(16), RalnoRa.Utils.ViewUtils.scaleHeight(562));

			// A single close button replaces the save and exit pair, spanning 240 units from x 5
			// on the bottom row at y 719.
			var myButtonExit = new XDctrButtonWT(RalnoRa.Utils.ButtonType.CCbtnClose);
			myButtonExit.UseSecondBorderLineColor = false;
			// This close handler is separate from the editing panel's exit handler,
			// ActionExitButtonConfig.
			myButtonExit.ButtonClicked += ActionButtonMovementClose;
			myButtonExit.SetSizeRequest(RalnoRa.Utils.ViewUtils.scale(240), RalnoRa.Utils.ViewUtils.scaleHeight(45));
			fixedControllerButtonMovement.Put(myButtonExit, RalnoRa.Utils.ViewUtils.scale(5), RalnoRa.Utils.ViewUtils.scaleHeight(719));
		
			//END OF BUTTONS

			this.mainWindow.fixedController.Put(fixedControllerButtonMovement, RalnoRa.Utils.ViewUtils.scale(0), RalnoRa.Utils.ViewUtils.scaleHeight(0));

			// Unlike the editing panel, no focus change is made on page children here; the panel
			// is shown only when the window is already visible.
			if (this.mainWindow.Visible) { this.mainWindow.ShowAll(); }
		}        
	}
}
